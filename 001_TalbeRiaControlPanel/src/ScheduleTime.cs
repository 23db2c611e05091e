using System.Globalization;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Schedule time. A schedule is a clock, not a timer: its windows are
/// wall-clock times in the schedule's own zone.
/// </summary>
public static class ScheduleTime
{
    /// <summary>
    /// Minutes in a day; minute values run 0 to 1,439.
    /// </summary>
    public const int Day = 1440;
    /// <summary>
    /// 7 × 1,440 minutes, the width of the week bars.
    /// </summary>
    public const int Week = 10080;

    /// <summary>
    /// Wall-clock words are always spelled for this locale, independent of
    /// the machine's UI culture.
    /// </summary>
    public static readonly CultureInfo Words = CultureInfo.GetCultureInfo("en-US");

    /// <summary>1 to 1,440: start equal to end is one minute, not empty.</summary>
    public static int Length(int start, int end) =>
        end >= start ? end - start + 1 : Day - start + end + 1;

    /// <summary>The schedule's own clock, or the PC's when it doesn't name one.</summary>
    public static TimeZoneInfo ZoneOf(ScheduleDraft schedule)
    {
        ArgumentNullException.ThrowIfNull(schedule);
        try { return TimeZoneInfo.FindSystemTimeZoneById(schedule.ZoneName); }
        catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException or ArgumentException)
        {
            // An id this machine can't answer for: use its offset as its own zone.
            var name = string.IsNullOrWhiteSpace(schedule.ZoneName) ? "UTC offset" : schedule.ZoneName;
            // CreateCustomTimeZone only takes offsets within ±14 hours, so a stored offset outside
            // that is pulled to the edge.
            var offset = TimeSpan.FromMinutes(Math.Clamp(schedule.ZoneOffsetMinutes, -14 * 60, 14 * 60));
            return TimeZoneInfo.CreateCustomTimeZone(name, offset, name, name);
        }
    }

    /// <summary>
    /// Null, empty or any other shape gives null, never an exception.
    /// </summary>
    public static DateOnly? ParseDate(string text) =>
        DateOnly.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
            ? date
            : null;

    public static string FormatDate(DateOnly date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>A clock: a minute of the day as "3:30 PM", no leading zero.</summary>
    public static string Clock(int minute)
    {
        // Wraps any integer into the day: -30 gives 1,410 ("11:30 PM"), 1,500 gives 60 ("1:00
        // AM").
        var m = ((minute % Day) + Day) % Day;
        // The date only carries the time and never shows.
        return new DateTime(2000, 1, 3, m / 60, m % 60, 0, DateTimeKind.Unspecified).ToString("h:mm tt", Words);
    }

    public static string Long(DateOnly date) => date.ToString("dddd, MMMM d, yyyy", Words);

    /// <summary>"9:00 AM" when on today (this PC's), "Thu, Jun 4, 9:00 AM" otherwise.</summary>
    public static string When(DateTimeOffset moment, DateTimeOffset now, TimeZoneInfo pc)
    {
        ArgumentNullException.ThrowIfNull(pc);
        var at = TimeZoneInfo.ConvertTime(moment, pc);
        var today = TimeZoneInfo.ConvertTime(now, pc);
        var clock = at.DateTime.ToString("h:mm tt", Words);
        // "Today" follows this PC's midnight, not the schedule zone's.
        return at.Date == today.Date ? clock : at.DateTime.ToString("ddd, MMM d", Words) + ", " + clock;
    }

    /// <summary>A zone's display name without its UTC offset: "Eastern Time".</summary>
    public static string ZoneName(TimeZoneInfo zone)
    {
        ArgumentNullException.ThrowIfNull(zone);
        var display = zone.DisplayName; // "(UTC-05:00) Eastern Time (US & Canada)"
        if (display.StartsWith('('))
        {
            // Names without the "(UTC…) " prefix come back whole.
            var close = display.IndexOf(") ", StringComparison.Ordinal);
            if (close >= 0) return display[(close + 2)..];
        }
        return display;
    }

    /// <summary>"Every day" / "Weekdays, Monday to Friday" / "Weekends" / "Mon, Wed, Fri".</summary>
    public static string DaysText(IReadOnlyList<bool> days)
    {
        ArgumentNullException.ThrowIfNull(days);
        // Missing entries count as not chosen, and entries past the seventh are ignored.
        var chosen = Enumerable.Range(0, 7).Where(index => index < days.Count && days[index]).ToArray();
        if (chosen.Length == 7) return "Every day";
        if (chosen.Length == 0) return "No days chosen";
        if (chosen.SequenceEqual([0, 1, 2, 3, 4])) return "Weekdays, Monday to Friday";
        if (chosen.SequenceEqual([5, 6])) return "Weekends";
        if (chosen.Length == 1) return CustomerCopy.SchDaysOne(CustomerCopy.SchDayLong[chosen[0]]);
        // Only runs of three or more in week order become a range: [1,2,3] gives Tuesday to
        // Thursday. Two days are listed, and Saturday to Monday never counts as a run.
        if (chosen.Length > 2 && chosen[^1] - chosen[0] == chosen.Length - 1)
            return CustomerCopy.SchDaysRange(CustomerCopy.SchDayLong[chosen[0]], CustomerCopy.SchDayLong[chosen[^1]]);
        return string.Join(", ", chosen.Select(index => CustomerCopy.SchDayShort[index]));
    }

    /// <summary>"All day", or the hours from start to end.</summary>
    public static string HoursText(int start, int end)
    {
        // Only exactly 0 to 1,439 reads "All day"; equal start and end is one minute.
        if (start == 0 && end == 1439) return "All day";
        // The third argument is true when the hours cross midnight, the fourth when they end
        // before noon.
        return CustomerCopy.SchHoursRange(Clock(start), Clock(end), end < start, end < 720);
    }

    /// <summary>
    /// Every window of a rule inside [from, to): a weekly rule on each
    /// matching day, a one-off rule exactly once.
    /// </summary>
    public static IReadOnlyList<ScheduleWindow> Windows(ScheduleDraft schedule, TimeZoneInfo zone, DateTimeOffset from, DateTimeOffset to)
    {
        ArgumentNullException.ThrowIfNull(schedule);
        ArgumentNullException.ThrowIfNull(zone);
        var found = new List<ScheduleWindow>();
        // A window that starts before `from` may still reach into it.
        var floor = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(from, zone).Date).AddDays(-1);
        // Windows starting on the zone date of `to` are checked, then dropped if they start at or
        // after it.
        var ceiling = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(to, zone).Date);
        // An unreadable one-off date matches no day, so there is no window.
        var date = schedule.Weekly ? null : ParseDate(schedule.Date);
        var length = Length(schedule.StartMinute, schedule.EndMinute);
        for (var day = floor; day <= ceiling; day = day.AddDays(1))
        {
            var onDay = schedule.Weekly
                ? schedule.Days.Contains(DayIndex(day))
                : day == date;
            if (!onDay) continue;
            // The end is wall clock plus length, so across a clock change a window keeps its
            // wall-clock end: 1:00 to 3:59 on a spring-forward night lasts two real hours.
            var zoneStart = day.ToDateTime(TimeOnly.MinValue).AddMinutes(schedule.StartMinute);
            var start = ToInstant(zoneStart, zone);
            var end = ToInstant(zoneStart.AddMinutes(length), zone);
            // Half-open overlap: a window touching `from` or `to` exactly is left out.
            if (end <= from || start >= to) continue;
            found.Add(new ScheduleWindow(start, end));
        }
        return found;
    }

    /// <summary>Whether a schedule is holding right now, and until when / from when.</summary>
    public static ScheduleRun Run(ScheduleDraft schedule, TimeZoneInfo zone, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(schedule);
        ArgumentNullException.ThrowIfNull(zone);
        IReadOnlyList<ScheduleWindow> around;
        // Two days back catches a window already running; nine ahead always reaches the next
        // start, at most a week away.
        if (schedule.Weekly) around = Windows(schedule, zone, now.AddDays(-2), now.AddDays(9));
        else
        {
            var date = ParseDate(schedule.Date);
            // The last flag marks a one-off rule with no start left.
            if (date is null) return new ScheduleRun(false, null, null, true);
            // A one-off rule can start the evening before its date.
            var day = ToInstant(date.Value.ToDateTime(TimeOnly.MinValue), zone).AddDays(-1);
            around = Windows(schedule, zone, day, day.AddDays(4));
        }
        foreach (var window in around)
        {
            // Windows ascend by start, so the first holding one wins.
            if (window.Start <= now && now < window.End) return new ScheduleRun(true, window.End, null, false);
        }
        var next = around.Where(window => window.Start > now).Select(window => (DateTimeOffset?)window.Start).FirstOrDefault();
        return new ScheduleRun(false, null, next, !schedule.Weekly && next is null);
    }

    /// <summary>The week's bars: each window as minutes from this PC's Monday midnight.</summary>
    public static IReadOnlyList<WeekBar> Bars(ScheduleDraft schedule, TimeZoneInfo zone, TimeZoneInfo pc, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(schedule);
        ArgumentNullException.ThrowIfNull(zone);
        ArgumentNullException.ThrowIfNull(pc);
        var monday = MondayOf(now, pc);
        var begin = ToInstant(monday, pc);
        var week = Windows(schedule, zone, begin, ToInstant(monday.AddDays(7), pc));
        var bars = new List<WeekBar>();
        foreach (var window in week)
        {
            // Bars are cut at the week's edges. One cut to nothing, like a window wholly outside
            // the week, is dropped.
            var start = Math.Clamp(MinutesIn(window.Start, monday, pc), 0, Week);
            var end = Math.Clamp(MinutesIn(window.End, monday, pc), 0, Week);
            if (end > start) bars.Add(new WeekBar(start, end, BarTip(start, end)));
        }
        return bars;
    }

    public static string BarTip(int start, int end)
    {
        // The end is exclusive, so the tip shows the last covered minute: 540 to 1,020 gives "Mon
        // 9:00 AM through 4:59 PM".
        var last = Math.Max(start, end - 1);
        // Min keeps the index in the table when a minute is exactly 10,080.
        var from = CustomerCopy.SchDayShort[Math.Min(6, start / Day)] + " " + Clock(start % Day);
        var to = last / Day == start / Day
            ? Clock(last % Day)
            : CustomerCopy.SchDayShort[Math.Min(6, last / Day)] + " " + Clock(last % Day);
        return from + " through " + to;
    }

    /// <summary>Monday of this PC's current week, as a pc-local day.</summary>
    public static DateTime MondayOf(DateTimeOffset now, TimeZoneInfo pc)
    {
        var today = TimeZoneInfo.ConvertTime(now, pc);
        return today.Date.AddDays(-DayIndex(DateOnly.FromDateTime(today.Date)));
    }

    /// <summary>
    /// Counts pc wall-clock minutes, so a clock change inside the week doesn't shift later bars.
    /// </summary>
    public static int MinutesIn(DateTimeOffset moment, DateTime monday, TimeZoneInfo pc) =>
        (int)Math.Round((TimeZoneInfo.ConvertTime(moment, pc).DateTime - monday).TotalMinutes);

    /// <summary>Monday is 0 ... Sunday is 6 - the order the week is written in.</summary>
    public static int DayIndex(DateOnly day) => ((int)day.DayOfWeek + 6) % 7;

    /// <summary>
    /// Every zone this machine knows, this PC's first, with the saved zone
    /// added when this machine can no longer answer for it.
    /// </summary>
    public static IReadOnlyList<ZoneOption> Zones(TimeZoneInfo pc, string saved) =>
        Zones(pc, saved, TimeZoneInfo.GetSystemTimeZones());

    public static IReadOnlyList<ZoneOption> Zones(TimeZoneInfo pc, string saved, IEnumerable<TimeZoneInfo> known)
    {
        ArgumentNullException.ThrowIfNull(pc);
        ArgumentNullException.ThrowIfNull(known);
        // This PC's zone always comes first, then the rest by standard offset and name.
        var options = new List<ZoneOption> { new(pc.Id, CustomerCopy.SchZoneThisPc(pc.DisplayName)) };
        options.AddRange(known.Where(zone => zone.Id != pc.Id)
            .OrderBy(zone => zone.BaseUtcOffset).ThenBy(zone => zone.DisplayName, StringComparer.Ordinal)
            .Select(zone => new ZoneOption(zone.Id, zone.DisplayName)));
        // A saved id already listed, this PC's included, is not added twice. A saved id this
        // machine lacks shows under its id.
        if (!string.IsNullOrEmpty(saved) && options.All(option => option.Id != saved))
            options.Add(new ZoneOption(saved, saved));
        return options;
    }

    /// <summary>Wall-clock in this zone to the instant reached.</summary>
    public static DateTimeOffset ToInstant(DateTime local, TimeZoneInfo zone)
    {
        ArgumentNullException.ThrowIfNull(zone);
        // Unspecified makes the zone's rules read the time, not UTC or this PC's zone.
        var wall = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
        // A springing forward clock has no such minute: read it at the daylight hour.
        if (zone.IsInvalidTime(wall))
            wall += zone.GetUtcOffset(wall.AddDays(1)) - zone.GetUtcOffset(wall.AddDays(-1));
        // The larger offset is the earlier instant: 1:30 at UTC-4 is 5:30 UTC, not 6:30. So the
        // first pass through a repeated hour is taken.
        var offset = zone.IsAmbiguousTime(wall)
            ? zone.GetAmbiguousTimeOffsets(wall).Max()
            : zone.GetUtcOffset(wall);
        return new DateTimeOffset(wall, offset).ToUniversalTime();
    }
}
