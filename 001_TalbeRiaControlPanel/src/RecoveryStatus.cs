namespace TalbeRia.ControlPanel;
/// <summary>
/// Server-truth about whether any password recovery is in flight.
/// <c>HELLO</c> reports it above the round cap, so closing and
/// reopening the panel re-enters the recovery wait screen
/// instead of a rejected start (the master recovery bootstrap
/// spec's Server-truth re-entry rule).
/// <para>
/// <b>Email exposure:</b> <see cref="EmailMasked"/> is the same
/// redacted form partner records already carry (masked on
/// policy); no account verdict exists, and a missing control
/// row reports neither flag - no enumeration oracle.
/// </para>
/// </summary>
/// <param name="EmailMasked">The partner's masked recovery
/// email.</param>
/// <param name="IsAccount">Whether the account (Control) row is
/// in flight; false names a partner recovery.</param>
public sealed record RecoveryStatus(string EmailMasked, bool IsAccount);
