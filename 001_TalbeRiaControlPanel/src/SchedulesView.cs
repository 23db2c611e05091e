/*
 * Builds the schedules page model from a panel snapshot, turning each schedule the service reports
 * into a card and a row in a seven-day strip. The one-argument From passes the snapshot's own
 * clock and zone to the three-argument From, which returns only the shared page fields when the
 * service gave no status. Otherwise Build drops strict schedules, works out each one's run state,
 * sorts them, and hands the same rows to CardOf and WeekOf. The page-level lock badge and frozen
 * tooltip come from the service status alone, and GuardFor later asks ScheduleGuards about any
 * card by id.
 */
namespace TalbeRia.ControlPanel;

/// <summary>Put a shield on a clock, so it runs on those hours on its own.</summary>
public sealed record SchedulesView : PageView
{
    public string Subtitle { get; init; } = string.Empty;
    public bool FirstRun { get; init; }
    public IReadOnlyList<ScheduleCard> Cards { get; init; } = Array.Empty<ScheduleCard>();
    public WeekView? Week { get; init; }
    public bool HasSchedules => Cards.Count > 0;
    public string CountText => CustomerCopy.SchCount(Cards.Count);
    /// <summary>
    /// This default matches the non-first-run empty title that From sets, so a view returned
    /// without a status still reads "No schedules".
    /// </summary>
    public string EmptyTitle { get; init; } = "No schedules";
    public string EmptyBody { get; init; } = "Your everyday settings on the Shields page apply all the time. Add a schedule when certain hours need more.";
    public string Need { get; init; } = string.Empty;
    public ScheduleBadge Lock { get; init; }
    public string FrozenTip { get; init; } = string.Empty;
    public DateTimeOffset Now { get; init; }
    /// <summary>
    /// The zone that every time shown on the page is converted into; it defaults to UTC only until
    /// From sets it.
    /// </summary>
    public TimeZoneInfo Pc { get; init; } = TimeZoneInfo.Utc;
    public ServiceStatus? Status { get; init; }

    /// <summary>The categories a clock can add, with the names the cards show.</summary>
    public static IReadOnlyList<(ScopeId Scope, string Name)> ScopeNames { get; } =
    [
        (ScopeId.News, "News"),
        (ScopeId.Shopping, "Shopping"),
        (ScopeId.Finance, "Finance"),
        (ScopeId.Video, "Video"),
        (ScopeId.Forums, "Forums"),
        (ScopeId.Gaming, "Gaming"),
        (ScopeId.SocialMedia, "Social media"),
    ];

    /// <summary>The platforms a clock can block, with the names the cards show.</summary>
    public static IReadOnlyList<(PlatformId Platform, string Name)> PlatformNames { get; } =
    [
        (PlatformId.X, "X"),
        (PlatformId.Facebook, "Facebook"),
        (PlatformId.Instagram, "Instagram"),
        (PlatformId.Reddit, "Reddit"),
        (PlatformId.Tiktok, "TikTok"),
        (PlatformId.Youtube, "YouTube"),
        (PlatformId.Linkedin, "LinkedIn"),
    ];

    /// <summary>The card for the clock with this id, if there is one.</summary>
    public ScheduleCard? CardFor(string id)
        => Cards.FirstOrDefault(card => card.Id == id);

    /// <summary>No card, so nothing is frozen.</summary>
    public ScheduleGuard GuardFor(string id)
        => CardFor(id) is { } card
            ? ScheduleGuards.For(Status!, card.Schedule!, Pc, Now)
            : new ScheduleGuard { Kind = ScheduleGuardKind.Allowed };

    /// <summary>The clock page, written out from what the service reports, on the snapshot's clock and zone.</summary>
    public static SchedulesView From(PanelSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // The snapshot's Now and Zone become the clock and zone for every status line, badge and
        // bar below.
        return From(snapshot, snapshot.Now, snapshot.Zone);
    }

    /// <summary>The clock page, working in the given zone and on the given day.</summary>
    public static SchedulesView From(PanelSnapshot snapshot, DateTimeOffset now, TimeZoneInfo pc)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(pc);

        var status = snapshot.Status;
        var offline = snapshot.ShowDisconnected;
        // These shared fields are filled before the status check, so even a page with no status
        // shows the offline flag and the service notice.
        var view = new SchedulesView
        {
            ShowPages = snapshot.ShowPages,
            ShowDisconnected = offline,
            ServiceNotice = snapshot.ServiceNotice,
            Subtitle = offline ? string.Empty : "Put a shield on a clock. A schedule only adds protection.",
            Now = now,
            Pc = pc,
            Status = status,
        };

        // With no status, the page keeps its empty card list, a null Week, FirstRun false and the
        // default empty texts.
        if (status is null)
        {
            return view;
        }

        // FirstRun changes only the empty-state wording below, giving advice to wait a few days
        // instead of pointing to the Shields page.
        var firstRun = snapshot.ShowsFirstRun(PanelPage.Schedules);
        var (cards, week) = Build(status, now, pc);
        var need = CustomerCopy.SchNeed(status);

        return view with
        {
            FirstRun = firstRun,
            Cards = cards,
            Week = week,

            EmptyTitle = firstRun ? "No schedules yet" : "No schedules",
            EmptyBody = firstRun
                ? "Use this PC for a few days first. When you know which hours are hardest, put a shield on a clock for them."
                : "Your everyday settings on the Shields page apply all the time. Add a schedule when certain hours need more.",

            Need = need,
            Lock = LockOf(status),
            FrozenTip = FrozenTipFor(status, pc, now),
        };
    }

    /// <summary>What the lock badge says at the top of the page, or nothing when every clock can be set.</summary>
    private static ScheduleBadge LockOf(ServiceStatus status)
    {
        if (status.SettingsFreeze && status.Tier > 0)
        {
            return ScheduleBadge.Frozen;
        }

        // With a nonzero Tier and no Session, the lifted comparison of null with 0 is true, so the
        // badge is Locked; a Tier of 0 always gives None.
        bool locked = status.Tier != 0 ? status.Session?.Scope != 0 : false;
        return locked ? ScheduleBadge.Locked : ScheduleBadge.None;
    }

    /// <summary>The lock badge's tooltip while settings are frozen, or nothing.</summary>
    private static string FrozenTipFor(ServiceStatus status, TimeZoneInfo pc, DateTimeOffset now)
        => status.SettingsFreeze
            ? (ScheduleGuards.Freeze(status, now).Item1 is { } until
                ? CustomerCopy.SchBadgeFrozenTip(ScheduleTime.When(until, now, pc))
                : "Refused while settings are frozen.")
            : string.Empty;

    /// <summary>Every clock the service has, written out, with the running ones first.</summary>
    private static (IReadOnlyList<ScheduleCard>, WeekView?) Build(ServiceStatus status, DateTimeOffset now, TimeZoneInfo pc)
    {
        // Strict schedules are removed before Select numbers the rows, so Index counts only the
        // schedules that get cards.
        var rows = status.Schedules
            .Where(schedule => !schedule.Strict)
            .Select((schedule, index) =>
            {
                var zone = ScheduleTime.ZoneOf(schedule);
                // The zone comes from the schedule itself, so the run state is computed in that
                // schedule's zone, not in the page zone.
                return (Schedule: schedule, Zone: zone, Run: ScheduleTime.Run(schedule, zone, now), Locked: schedule.LockedRow, Index: index);
            })
            .OrderBy(row => row.Run.Active ? 0 : 1) // running first
            .ThenBy(row => row.Run.Active ? row.Run.EndsAt ?? DateTimeOffset.MaxValue : row.Run.NextStart ?? DateTimeOffset.MaxValue)
            .ThenBy(row => row.Index)
            .ToArray();

        // Returning a null week when nothing is left makes the page hide the strip instead of
        // drawing an empty one.
        if (rows.Length == 0)
        {
            return (Array.Empty<ScheduleCard>(), null);
        }

        var cards = rows.Select(row => CardOf(status, row.Schedule, row.Zone, row.Run, row.Locked, now, pc)).ToArray();
        // Cards and week rows come from the same sorted array, so the strip's rows line up with
        // the card order.
        return (cards, WeekOf(rows.Select(row => (row.Schedule, row.Zone, row.Run, row.Locked)).ToArray(), now, pc));
    }

    private static ScheduleCard CardOf(ServiceStatus status, ScheduleDraft schedule, TimeZoneInfo zone, ScheduleRun run, bool locked, DateTimeOffset now, TimeZoneInfo pc)
    {
        // A clock counts as running-locked only while its window is open; a locked clock between
        // its hours is handled by the page-level lock rules instead.
        var runningLocked = locked && run.Active;
        var date = ScheduleTime.ParseDate(schedule.Date);

        // Seven chips, all false for a one-date clock because of the Weekly check, so only weekly
        // clocks light up any day.
        var dayChips = Enumerable.Range(0, 7).Select(index => schedule.Weekly && schedule.Days.Contains(index)).ToArray();

        // Tags keep a fixed order: the Distraction Shield tag first (the only one flagged true),
        // then categories in ScopeNames order, then platforms in PlatformNames order.
        var adds = new List<ScheduleTag>();
        if (schedule.ForceDistraction)
        {
            adds.Add(new("Distraction Shield", true));
        }
        foreach (var (id, name) in ScopeNames)
        {
            // The null-conditional makes a schedule with no scope set add no category tags.
            if (schedule.Scopes?.Has(id) == true)
            {
                adds.Add(new(CustomerCopy.SchAddsCategory(name), false));
            }
        }
        foreach (var (id, name) in PlatformNames)
        {
            if (schedule.Platforms?.Has(id) == true)
            {
                adds.Add(new(CustomerCopy.SchAddsBlock(name), false));
            }
        }

        var need = CustomerCopy.SchNeed(status);
        // An unlocked clock never shows a badge; a locked clock that is running shows
        // FrozenWhileRunning, and a locked idle clock takes the page-level Frozen, Locked or None.
        var badge = !locked
            ? ScheduleBadge.None
            : runningLocked ? ScheduleBadge.FrozenWhileRunning : LockOf(status);
        // The tooltip's end time is the window's end for a running locked clock, and otherwise the
        // freeze end the service reports, if it has one.
        var freeze = runningLocked ? run.EndsAt : ScheduleGuards.Freeze(status, now).Item1;

        return new ScheduleCard
        {
            Id = schedule.Id,
            Name = schedule.Name,
            Active = run.Active,
            Locked = locked,
            Status = StatusLine(run, now, pc),
            EndsAt = runningLocked ? run.EndsAt : null,

            ShowDays = schedule.Weekly,
            DayChips = dayChips,
            DaysText = schedule.Weekly ? ScheduleTime.DaysText(dayChips) : (date is { } one ? ScheduleTime.Long(one) : "No date chosen"),
            DateNote = schedule.Weekly ? string.Empty : "One date only. It does not repeat.",

            HoursText = ScheduleTime.HoursText(schedule.StartMinute, schedule.EndMinute),
            HoursNote = schedule.EndMinute < schedule.StartMinute
                ? "Runs past midnight. Each window belongs to the day it starts on."
                : string.Empty,

            ZoneText = ScheduleTime.ZoneName(zone),
            ZoneNote = zone.Id == pc.Id ? string.Empty : CustomerCopy.SchZoneOther(ScheduleTime.ZoneName(pc)),

            Adds = adds,

            LockedValue = locked ? (runningLocked ? CustomerCopy.SchLockedValueRunning(ScheduleTime.When(run.EndsAt ?? now, now, pc)) : "Can't be changed while it runs") : string.Empty,
            LockedNote = !locked ? string.Empty
                : runningLocked ? "It can be edited or removed once it ends. No password or partner code opens it sooner."
                : badge == ScheduleBadge.None ? "Between its hours it can be edited or removed at once."
                : CustomerCopy.SchLockedNote(need),

            Badge = badge,
            BadgeText = badge switch { ScheduleBadge.FrozenWhileRunning => "Frozen while it runs", ScheduleBadge.Frozen => "Frozen", ScheduleBadge.Locked => "To edit or remove", _ => string.Empty },
            BadgeTip = badge is ScheduleBadge.Locked ? CustomerCopy.SchBadgeTip(need)
                : badge is ScheduleBadge.FrozenWhileRunning or ScheduleBadge.Frozen
                    ? (freeze is { } until ? CustomerCopy.SchBadgeFrozenTip(ScheduleTime.When(until, now, pc)) : "Refused while settings are frozen.")
                : string.Empty,

            Schedule = schedule,
        };
    }

    private static string StatusLine(ScheduleRun run, DateTimeOffset now, TimeZoneInfo pc)
    {
        // A running clock reports its end minus one minute, the last minute inside the window,
        // e.g. an end of 17:00 is passed as 16:59.
        if (run.Active)
        {
            return CustomerCopy.SchStatusOn(ScheduleTime.When((run.EndsAt ?? now).AddMinutes(-1), now, pc));
        }

        if (run.NextStart is { } next)
        {
            // Both dates are taken in the page zone, so a start later the same local day uses the
            // shorter "starts today" wording.
            var today = TimeZoneInfo.ConvertTime(next, pc).Date == TimeZoneInfo.ConvertTime(now, pc).Date;
            return today ? CustomerCopy.SchStatusStartsToday(ScheduleTime.When(next, next, pc)) : CustomerCopy.SchStatusStarts(ScheduleTime.When(next, now, pc));
        }

        // With no next start, Finished separates a one-date clock whose day is past from a clock
        // that has no days chosen.
        return run.Finished ? "This date has passed, so it will not run again." : "No days are chosen, so it never runs.";
    }

    /// <summary>The seven day strip, one row per clock, with the stretches where two clocks overlap.</summary>
    private static WeekView WeekOf(IReadOnlyList<(ScheduleDraft Schedule, TimeZoneInfo Zone, ScheduleRun Run, bool Locked)> rows, DateTimeOffset now, TimeZoneInfo pc)
    {
        var weekRows = new List<WeekRow>();
        var bars = new List<IReadOnlyList<WeekBar>>();

        foreach (var (schedule, zone, run, isLocked) in rows)
        {
            // The bars are in the page zone, so rows for clocks set in other zones line up with
            // the same strip.
            var rowBars = ScheduleTime.Bars(schedule, zone, pc, now);
            bars.Add(rowBars);

            var dates = schedule.Weekly
                ? ScheduleTime.DaysText(Enumerable.Range(0, 7).Select(index => schedule.Days.Contains(index)).ToArray())
                : (ScheduleTime.ParseDate(schedule.Date) is { } one ? ScheduleTime.Long(one) : "No date chosen");
            // The locked marker goes only into the spoken or tooltip text; the row keeps the plain
            // name for display.
            var name = isLocked ? CustomerCopy.SchWeekLockedName(schedule.Name) : schedule.Name;

            weekRows.Add(new WeekRow(schedule.Name, isLocked, rowBars, $"{name}: {dates}, {ScheduleTime.HoursText(schedule.StartMinute, schedule.EndMinute)}"));
        }

        var overlaps = new List<WeekBar>();
        var pairs = new List<string>();

        // Every pair of rows is tested once, with second always after first, so each clashing pair
        // is named once however many bars overlap.
        for (var first = 0; first < rows.Count; first++)
        {
            for (var second = first + 1; second < rows.Count; second++)
            {
                var clash = false;
                foreach (var start in bars[first])
                {
                    foreach (var end in bars[second])
                    {
                        // The shared stretch runs from the later start to the earlier end, e.g.
                        // bars of 540 to 600 and 570 to 660 give 570 to 600.
                        var from = Math.Max(start.Start, end.Start);
                        var to = Math.Min(start.End, end.End);
                        // Bars that only touch, where one ends as the other starts, are not
                        // counted as an overlap.
                        if (to > from)
                        {
                            // Each clashing pair of bars adds its own stretch, so three clocks
                            // over the same hour add that hour three times.
                            overlaps.Add(new WeekBar(from, to, ScheduleTime.BarTip(from, to)));
                            clash = true;
                        }
                    }
                }

                if (clash)
                {
                    pairs.Add(CustomerCopy.SchWeekPair(rows[first].Schedule.Name, rows[second].Schedule.Name));
                }
            }
        }

        // The Monday of the current week in the page zone is the zero point that NowMinute is
        // counted from.
        var monday = ScheduleTime.MondayOf(now, pc);
        var active = rows.Where(row => row.Run.Active).Select(row => row.Schedule.Name).ToArray();

        return new WeekView
        {
            Description = CustomerCopy.SchWeekDescription(active),
            AnyRunning = active.Length > 0,
            TodayIndex = Math.Clamp(ScheduleTime.DayIndex(DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, pc).Date)), 0, 6),
            NowMinute = Math.Clamp(ScheduleTime.MinutesIn(now, monday, pc), 0, ScheduleTime.Week),
            Rows = weekRows,
            Overlaps = overlaps,
            OverlapPairs = pairs,
            KeyLocked = weekRows.Any(row => row.Locked),
            OverlapLine = pairs.Count > 0 ? CustomerCopy.SchWeekOverlap(pairs) : string.Empty,
        };
    }
}
