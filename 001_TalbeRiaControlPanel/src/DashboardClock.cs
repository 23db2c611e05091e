/*
 * Formats dashboard timestamps in one time zone and culture; Current and At capture Now with the
 * machine's local zone and current culture.
 */
using System.Globalization;

namespace TalbeRia.ControlPanel;

public sealed record DashboardClock(
    DateTimeOffset Now,
    TimeZoneInfo Zone,
    CultureInfo Culture)
{
    public static DashboardClock Current => At(DateTimeOffset.Now);

    public static DashboardClock At(DateTimeOffset now) =>
        new(now, TimeZoneInfo.Local, CultureInfo.CurrentCulture);

    public string Day(DateTimeOffset moment) => Local(moment).ToString("MMM d", Culture);

    public string Time(DateTimeOffset moment) => Local(moment).ToString("t", Culture);

    public string When(DateTimeOffset moment)
    {
        var day = Day(moment);
        // Both dates are compared after conversion to Zone, so only moments on Now's local day
        // drop the month-day prefix.
        return Local(moment).Date == Local(Now).Date ? Time(moment) : $"{day}, {Time(moment)}";
    }

    private DateTimeOffset Local(DateTimeOffset moment) => TimeZoneInfo.ConvertTime(moment, Zone);
}
