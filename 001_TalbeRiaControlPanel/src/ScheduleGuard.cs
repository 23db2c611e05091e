using System;

namespace TalbeRia.ControlPanel;

/// <summary>
/// One overlay shown atop the target pane.
/// </summary>
public sealed record ScheduleGuard
{
    /// <summary>
    /// Only Kind is required; omitted texts stay empty and Ends stays null.
    /// </summary>
    public required ScheduleGuardKind Kind { get; init; }

    /// <summary>The schedule name the message talks about.</summary>
    public string Name { get; init; } = string.Empty;

    public DateTimeOffset? Ends { get; init; }

    public string What { get; init; } = string.Empty;

    public string Title { get; init; } = string.Empty;
    public string Body { get; init; } = string.Empty;

    /// <summary>
    /// Computed from Kind, so it always agrees with it and cannot be set on its own.
    /// </summary>
    public bool Allowed => Kind == ScheduleGuardKind.Allowed;
}
