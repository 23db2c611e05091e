/*
 * Turns the service status into the rows of the locked-hours screen. Each row from
 * LockedHoursRules is checked against the current time in its own zone, and rows running now are
 * placed first. Each row becomes a LockedRowView with its text, end time, badge and edit rule, and
 * the page flags come from the status.
 */
using System.Collections.Generic;
using System.Linq;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Screen 5 in design. One weekly row is one plain line and one Edit button.
/// A single-date row is never editable and says to remove it.
/// </summary>
public sealed record LockedHoursView
{
    public IReadOnlyList<LockedRowView> Rows { get; init; } = System.Array.Empty<LockedRowView>();

    public bool AddEnabled { get; init; }

    public bool WaitSet { get; init; }

    public static LockedHoursView From(ServiceStatus status, System.DateTimeOffset now,
        System.TimeZoneInfo pc, bool locked, string need)
    {
        System.ArgumentNullException.ThrowIfNull(status);
        System.ArgumentNullException.ThrowIfNull(pc);

        // Rows keep their source order within each group: with rows A idle, B running and C idle,
        // the result is B, A, C. A running row's end is shown in the PC's zone, and the badge goes
        // only on idle rows, and only when locked.
        var rows = LockedHoursRules.Rows(status)
            .Select((row, index) => (Row: row, Run: ScheduleTime.Run(row, ScheduleTime.ZoneOf(row), now), Index: index))
            .OrderBy(item => item.Run.Active ? 0 : 1)
            .ThenBy(item => item.Index)
            .Select(item => new LockedRowView
            {
                Id = item.Row.Id,
                Text = LockedHoursRules.Text(item.Row),
                Running = item.Run.Active,
                EndsAt = item.Run.Active ? item.Run.EndsAt : null,
                RunningText = item.Run.Active && item.Run.EndsAt is { } ends
                    ? CustomerCopy.CmLockedRunning(ScheduleTime.When(ends, now, pc))
                    : string.Empty,
                Badge = !item.Run.Active && locked
                    ? new CommitmentBadgeView("To edit or remove", CustomerCopy.CmBadgeTip(need))
                    : null,
                CanEdit = item.Row.Weekly,
                Help = item.Row.Weekly
                    ? string.Empty
                    : "A one-date row can be removed, not edited.",
                Row = item.Row
            })
            .ToArray();

        // Adding is always enabled here; WaitSet just mirrors the status.
        return new LockedHoursView
        {
            Rows = rows,
            AddEnabled = true,
            WaitSet = status.WaitsToUnlock
        };
    }
}
