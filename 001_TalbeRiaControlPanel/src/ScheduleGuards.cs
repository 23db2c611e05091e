/*
 * Decides whether a schedule may be changed, returning an Allowed guard or a refusal with
 * customer-facing title and body. Only strict or locked-row schedules can be refused, and one
 * whose own window is active now is refused until that window ends. Otherwise a settings freeze on
 * the status becomes a Frozen refusal, whose end and cause come from Freeze. Freeze combines the
 * latest-ending running strict schedule, an unpaused Ulysses countdown and Holds.LockedUntil into
 * one end time and one reason. Windows are read in each schedule's own zone and shown in the PC's
 * zone.
 */
using System.Linq;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The refusals a schedule meets before it may change: running strict or
/// locked hours, and held settings freezes.
/// </summary>
public static class ScheduleGuards
{
    /// <summary>A schedule that holds firm: strict hours or a locked row.</summary>
    public static bool HasContract(ScheduleDraft schedule)
    {
        ArgumentNullException.ThrowIfNull(schedule);
        return schedule.Strict || schedule.LockedRow;
    }

    /// <summary>May this schedule go? Null status means nothing could be read.</summary>
    public static ScheduleGuard For(ServiceStatus status, ScheduleDraft schedule, TimeZoneInfo pc, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(schedule);
        ArgumentNullException.ThrowIfNull(pc);
        var allowed = new ScheduleGuard { Kind = ScheduleGuardKind.Allowed, Name = schedule.Name };
        // Null status means nothing could be read, so the change is allowed; a schedule that is
        // neither strict nor a locked row is allowed even while settings are frozen.
        if (status is null || !HasContract(schedule)) return allowed;
        var run = ScheduleTime.Run(schedule, ScheduleTime.ZoneOf(schedule), now);
        if (run.Active)
        {
            // The end is read in the PC's zone: a clock alone when it falls on the PC's today,
            // otherwise with weekday and date.
            var ends = ScheduleTime.When(run.EndsAt ?? now, now, pc);
            return allowed with
            {
                Kind = ScheduleGuardKind.RefusedRunning,
                Ends = run.EndsAt,
                What = schedule.Strict ? "Locked hours are on" : string.Empty,
                Title = schedule.Strict ? CustomerCopy.CmLockedRefusedTitle(ends) : CustomerCopy.SchRunningRefusedTitle(ends),
                Body = schedule.Strict
                    ? "These locked hours are running, so they can't be changed or removed until they end. No password or partner code opens them. Nothing was changed."
                    : CustomerCopy.SchRunningRefusedBody(schedule.Name)
            };
        }
        // A held schedule that isn't running now is still refused while the status holds a
        // settings freeze.
        return status.SettingsFreeze ? Frozen(status, schedule.Name, pc, now) : allowed;
    }

    /// <summary>The held settings freeze's refusal sentence. Status is required.</summary>
    public static ScheduleGuard Frozen(ServiceStatus status, string name, TimeZoneInfo pc, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(status);
        ArgumentNullException.ThrowIfNull(pc);
        var (ends, what) = Freeze(status, now);
        return new ScheduleGuard
        {
            Kind = ScheduleGuardKind.RefusedFrozen,
            Name = name,
            Ends = ends,
            What = what,
            Title = ends is { } ends0 ? CustomerCopy.SchRunningRefusedTitle(ScheduleTime.When(ends0, now, pc)) : "Frozen",
            Body = CustomerCopy.SchFreezeRefusedBody(what)
        };
    }

    /// <summary>Until when settings are frozen and what is freezing them. Status is required.</summary>
    public static (DateTimeOffset? Ends, string What) Freeze(ServiceStatus status, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(status);
        DateTimeOffset? ends = null;
        string? what = null;
        var hours = RunningLockedHours(status, now);
        if (hours is { } running) { ends = running.EndsAt; what = "Locked hours are on"; }
        if (status.UlyssesRemainingMs is { } ms && !status.UlyssesPaused)
        {
            var end = now.AddMilliseconds(ms);
            // Paused countdowns are skipped; the later end wins and names the reason, e.g. locked
            // hours ending 5:00 PM and a countdown ending 6:00 PM give 6:00 PM and the Ulysses
            // reason.
            if (ends is not { } existing || end > existing) { ends = end; what = "A Ulysses Contract is sealed"; }
        }
        // A hold's lock time replaces the end outright, later or earlier, but leaves the reason
        // chosen above.
        if (Holds.LockedUntil(status, now) is { } until) ends = until;
        // With no reason set, a paused Ulysses countdown still names the contract; otherwise the
        // generic freeze wording is used.
        return (ends, what ?? (status.UlyssesRemainingMs is not null ? "A Ulysses Contract is sealed" : "Settings are frozen"));
    }

    /// <summary>The locked-hours schedule holding right now and when it ends. Status is required.</summary>
    public static (ScheduleDraft Schedule, DateTimeOffset EndsAt)? RunningLockedHours(ServiceStatus status, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(status);
        (ScheduleDraft Schedule, DateTimeOffset EndsAt)? found = null;
        foreach (var schedule in status.Schedules.Where(item => item.Strict))
        {
            var run = ScheduleTime.Run(schedule, ScheduleTime.ZoneOf(schedule), now);
            if (!run.Active || run.EndsAt is not { } ends) continue;
            // Among overlapping strict schedules the one ending last is kept, so the freeze lasts
            // until all of them are over.
            if (found is null || ends > found.Value.EndsAt) found = (schedule, ends);
        }
        return found;
    }
}
