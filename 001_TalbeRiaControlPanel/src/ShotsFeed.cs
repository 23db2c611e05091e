using System.Globalization;

namespace TalbeRia.ControlPanel;

/// <summary>The preview feed for the shield's own actions.</summary>
public sealed class ShotsFeed
{
    private IReadOnlyList<ShieldActionView> rows;

    /// <summary>Starts with the made-up demo rows so the screen has something to show.</summary>
    public ShotsFeed(DateTimeOffset now) : this(Demo(now))
    {
    }

    /// <summary>Starts with the given rows.</summary>
    public ShotsFeed(IReadOnlyList<ShieldActionView> rows)
    {
        this.rows = rows ?? throw new ArgumentNullException(nameof(rows));
    }

    /// <summary>Returns the feed's rows.</summary>
    public IReadOnlyList<ShieldActionView> Read() => rows;

    /// <summary>Empties the feed.</summary>
    public void Clear() => rows = Array.Empty<ShieldActionView>();

    /// <summary>Refills it with the demo rows.</summary>
    public void Reset(DateTimeOffset now) => rows = Demo(now);

    /// <summary>Plausible made-up rows: seven fixed ones over today and yesterday, then older video-site rows up to the count.</summary>
    public static IReadOnlyList<ShieldActionView> Demo(DateTimeOffset now, int count = 7)
    {
        TimeZoneInfo zone = TimeZoneInfo.Local;
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Today is the local calendar date, not the UTC one, so the rows match the clock on
        // screen.
        DateTime today = TimeZoneInfo.ConvertTime(now, zone).Date;

        // A count of seven or less still gives all seven fixed rows, because the loop below only
        // adds.
        List<ShieldActionView> made = new()
        {
            Row(today, 14, 14, "distraction", "YouTube", 84, string.Empty),
            Row(today, 13, 52, "distraction", "News site", 76, "Closed after a 10-second warning"),
            Row(today, 11, 7, "early_intent", "Search results", 62, string.Empty),
            Row(today, 10, 31, "local_guard", "Reddit", null, "This site is on the TalbeRia blocklist."),
            Row(today.AddDays(-1), 21, 49, "cool_off", "News site", null, string.Empty),
            Row(today.AddDays(-1), 21, 48, "pornography", "Image site", 91, string.Empty),
            Row(today.AddDays(-1), 16, 20, "distraction", "Game launcher", 88, string.Empty),
        };

        // Older days of video-site rows, so the feed can be longer than the fixed ones.
        for (int index = made.Count; index < count; index++)
        {
            // Index 7 lands three days back at 20:12 with 77 percent, and index 8 at 19:13 with
            // 78. Each further seven rows go one more day back, hours count down from 20, and
            // minutes past 59 roll into the next hour.
            made.Add(Row(today.AddDays(-2 - index / 7), 20 - index % 7, 5 + index, "distraction",
                "Video site", 70 + index % 20, string.Empty));
        }

        // Accounts go Clark, Dana, Sam and then repeat, so rows 0 and 3 are both Clark.
        return made.Select((row, index) => WithAccount(row, index)).ToList();

        ShieldActionView Row(DateTime day, int hour, int minute, string tag, string title, int? percent,
            string note)
        {
            // The wall-clock time is marked Unspecified so the zone's offset is taken for that
            // time of day itself, which keeps yesterday's rows right across a daylight-saving
            // change.
            DateTime local = DateTime.SpecifyKind(day.AddHours(hour).AddMinutes(minute), DateTimeKind.Unspecified);
            long ms = new DateTimeOffset(local, zone.GetUtcOffset(local)).ToUnixTimeMilliseconds();
            ActivityRow activity = new((ulong)ms, tag, title, percent, note.Length > 0 ? note : null, string.Empty,
                tag, percent is null ? "local_rule" : "sure");
            return ShieldActionFeed.FromActivity(activity, zone, culture)
                ?? throw new InvalidOperationException("Every made-up row has a tag the panel names.");
        }
    }

    /// <summary>Gives each made-up row one of three accounts in turn.</summary>
    internal static ShieldActionView WithAccount(ShieldActionView row, int index) => (index % 3) switch
    {
        0 => row with
        {
            AccountSid = "S-1-5-21-1-1-1-1001",
            AccountName = "Clark",
            AccountKind = ActivityAccountKind.Administrator,
            WindowsUserName = "clark",
        },
        1 => row with
        {
            AccountSid = "S-1-5-21-1-1-1-1002",
            AccountName = "Dana",
            AccountKind = ActivityAccountKind.Standard,
            WindowsUserName = "dana",
        },
        _ => row with
        {
            AccountSid = "S-1-5-21-1-1-1-1003",
            AccountName = "Sam",
            AccountKind = ActivityAccountKind.Youth,
            YouthProfile = "Sam",
            WindowsUserName = "samuel",
        },
    };
}
