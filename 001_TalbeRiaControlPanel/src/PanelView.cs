using System;
using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

/// <summary>What the seal card shows. Built once per refresh by the UI
/// and passed to the painter. The tag is the seconds left displayed to
/// the minute; the service's instant is what actually counts.</summary>
public sealed record UlyssesCardView
{
    public bool Sealed { get; init; }
    public bool Paused { get; init; }
    public string Tag { get; init; } = string.Empty;
    /// <summary>
    /// Unsigned, so the remainder can never be negative.
    /// </summary>
    public ulong LeftMs { get; init; }
    public bool SealEnabled { get; init; }
    public string Note { get; init; } = string.Empty;
    /// <summary>The sealed ladder, one line per rung, when the cap is
    /// jumped.</summary>
    public IReadOnlyList<string> Facts { get; init; } = Array.Empty<string>();
    /// <summary>
    /// Seven days applies when the UI does not set the cap.
    /// </summary>
    public int CapDays { get; init; } = 7;
}

/// <summary>What the Lockdown card shows: two states -- the switch and
/// the committed-under-way card -- built by the UI and painted by the
/// card.</summary>
public sealed record LockdownCardView
{
    public bool On { get; init; }
    public bool Enabled { get; init; }
    public string Tag { get; init; } = string.Empty;
    public string Why { get; init; } = string.Empty;
    public string Heading { get; init; } = string.Empty;
    public IReadOnlyList<string> Facts { get; init; } = Array.Empty<string>();
    /// <summary>
    /// Derived from On rather than stored, so the facts read as checks exactly when lockdown is on,
    /// and the two cannot disagree.
    /// </summary>
    public bool FactsAreChecks => On;
    public string YouthNote { get; init; } = string.Empty;
    // The genesis-signed grant behind protectUnderage, pending or active.
    public CommitmentBadgeView Badge { get; init; }
}

/// <summary>The support block: the bearer id, the note, and the
/// state-gated last use and pending reports.</summary>
public sealed record SupportView
{
    public string Id { get; init; } = string.Empty;
    /// <summary>
    /// Any non-empty id counts, whitespace included.
    /// </summary>
    public bool HasId => Id.Length > 0;
    public string Note { get; init; } = string.Empty;
    public string StopWarning { get; init; } = string.Empty;
    /// <summary>The owner's standing choice shown on the card.</summary>
    public string Recorded { get; init; } = string.Empty;
    public bool TokenPending { get; init; }
    public string LastUse { get; init; } = string.Empty;
    public string ReportsPending { get; init; } = string.Empty;

    /// <summary>
    /// A null status gives an empty view with no id, no pending token, and empty last use and
    /// reports. The copy helpers still receive the null status. Reports stay empty unless the count
    /// is above zero, so zero pending shows nothing.
    /// </summary>
    public static SupportView From(ServiceStatus? status) => new()
    {
        Id = status?.SupportId ?? string.Empty,
        Note = CustomerCopy.CmSupportNote(status),
        StopWarning = CustomerCopy.CmSupportStopWarning(status),
        Recorded = CustomerCopy.CmSupportRecorded(status),
        TokenPending = status?.SupportTokenPending ?? false,
        LastUse = status?.SupportEvent is { } use
            ? CustomerCopy.CmSupportLast(use) : string.Empty,
        ReportsPending = status is { SupportReportsPending: > 0 }
            ? CustomerCopy.CmSupportReportsPending(status.SupportReportsPending) : string.Empty,
    };
}
