using System;
using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

/// <summary>
/// One user policy schedule, the row the Schedules page renders per policy.
/// </summary>
public sealed record ScheduleCard
{
    /// <summary>
    /// Record equality compares DayChips and Adds as list references, so two cards built from equal
    /// but separate lists are not equal.
    /// </summary>
    public required string Id { get; init; } = string.Empty;

    public required string Name { get; init; } = string.Empty;

    /// <summary>
    /// Active, Status and Badge are set independently; nothing in this record keeps them in step.
    /// </summary>
    public required bool Active { get; init; }

    /// <summary>Read-only schedules can be enforced, watched, or removed but not rewritten.</summary>
    public required bool Locked { get; init; }

    /// <summary>Idle, Active, Expired, or Inactive.</summary>
    public required string Status { get; init; } = string.Empty;

    public DateTimeOffset? EndsAt { get; init; }

    /// <summary>Whether the days row is part of this card. A dated window
    /// has no recurring weekdays, so the row is dropped there rather than
    /// shown empty.</summary>
    public required bool ShowDays { get; init; }

    /// <summary>Sun through Sat, true where the schedule arms.</summary>
    public required IReadOnlyList<bool> DayChips { get; init; } = Array.Empty<bool>();

    public required string DaysText { get; init; } = string.Empty;
    public required string DateNote { get; init; } = string.Empty;

    public required string HoursText { get; init; } = string.Empty;
    public required string HoursNote { get; init; } = string.Empty;

    public required string ZoneText { get; init; } = string.Empty;
    public required string ZoneNote { get; init; } = string.Empty;

    /// <summary>Every add-listed site and app, priority ordered.</summary>
    public required IReadOnlyList<ScheduleTag> Adds { get; init; } = Array.Empty<ScheduleTag>();

    /// <summary>
    /// Derived from Locked, so the row cannot be shown for an unlocked card or hidden for a locked
    /// one.
    /// </summary>
    public bool ShowLockedRow => Locked;

    /// <summary>
    /// These default to empty but accept null, so views must treat both as no value.
    /// </summary>
    public string? LockedValue { get; init; } = string.Empty;
    public string? LockedNote { get; init; } = string.Empty;

    public required ScheduleBadge Badge { get; init; }

    /// <summary>The badge label. The accent colour is the enforcing step's
    /// own accent; the console resolves it so the Core never hard-codes a
    /// brand colour.</summary>
    public required string BadgeText { get; init; } = string.Empty;

    /// <summary>The reason behind the badge.</summary>
    public string? BadgeTip { get; init; } = string.Empty;

    /// <summary>The schedule as a draft, so Edit can populate the form.</summary>
    public required ScheduleDraft Schedule { get; init; } = new ScheduleDraft(
        string.Empty, string.Empty, true, Array.Empty<int>(), string.Empty,
        0, 0, "UTC", 0, false, false, null, null, false);
}
