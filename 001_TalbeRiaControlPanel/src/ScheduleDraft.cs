using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

// Editable schedule row.
public sealed record ScheduleDraft(
    string Id,
    string Name,
    bool Weekly,
    IReadOnlyList<int> Days,
    string Date,
    ushort StartMinute,
    ushort EndMinute,
    string ZoneName,
    int ZoneOffsetMinutes,
    bool ForceDistraction,
    bool Strict,
    ScopeFlags? Scopes = null,
    PlatformFlags? Platforms = null,
    bool LockedRow = false);
