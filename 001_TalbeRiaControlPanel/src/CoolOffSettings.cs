namespace TalbeRia.ControlPanel;

/// <summary>
/// The pause that follows a number of triggers within a time window.
/// </summary>
public sealed record CoolOffSettings(
    bool Enabled,
    uint TriggerCount,
    ulong WindowMs,
    ulong BlockMs);
