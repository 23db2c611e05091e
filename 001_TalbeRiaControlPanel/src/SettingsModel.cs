/*
 * Holds the settings status as immutable records, with DistractionSettings nested in
 * SettingsStatus and a shared default instance in SettingsStatus.Initial.
 */
namespace TalbeRia.ControlPanel;

// High-level settings status. Scope and external platform selection use flags.
public sealed record DistractionSettings(bool Main, ScopeFlags Categories);

/// <summary>
/// RetiredSecondLook is optional and stays null unless a caller passes it.
/// </summary>
public sealed record SettingsStatus(
    bool EarlyIntent,
    DistractionSettings Distraction,
    PlatformFlags Platforms,
    TripLines TripLines,
    FollowRecommended FollowRecommended,
    ulong GraceMs,
    bool EarlyIntentGrace,
    CoolOffSettings CoolOff,
    bool SafeReveal,
    bool Ocr,
    Channel Channel,
    string? RetiredSecondLook = null)
{
    /// <summary>
    /// Created once and shared by every reader, so changes are made as copies using `with`.
    /// </summary>
    public static SettingsStatus Initial { get; } = new(
        false,
        new DistractionSettings(true, ScopeFlags.AllOff),
        PlatformFlags.None,
        new TripLines(500, 500, 700),
        FollowRecommended.Both,
        10_000,
        false,
        new CoolOffSettings(false, 3, 180_000, 600_000),
        false,
        false,
        Channel.Stable);
}
