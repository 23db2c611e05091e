using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

/// <summary>
/// One profile, its accounts and its rule.
/// </summary>
public sealed record YouthProfile(
    string Id,
    IReadOnlyList<string> Accounts,
    bool Armed,
    ushort ThresholdMilli,
    ulong GraceMs,
    PlatformFlags Platforms,
    string Name,
    string Allowed,
    string Forbidden,
    bool Checked = false,
    bool SecondLook = false,
    bool SafeReveal = false);
