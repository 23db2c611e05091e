using System.Globalization;

namespace TalbeRia.ControlPanel;

/// <summary>One row of the customer management section, in the words it shows.</summary>
public sealed record LockedRowView
{
    /// <summary>The saved Id the row's Edit button opens.</summary>
    public string Id { get; init; } = string.Empty;

    /// <summary>The row text, the same four customer words as Locked until.</summary>
    public string Text { get; init; } = string.Empty;

    /// <summary>True while a machine span has started (schedules.md).</summary>
    public bool Running { get; init; }

    /// <summary>Locked until, when Running is true; null while it is not (spec 21).</summary>
    public DateTimeOffset? EndsAt { get; init; }

    /// <summary>"Locked until <time>" while Running is true, null otherwise (spec 6.7 rule 11).</summary>
    public string? RunningText { get; init; }

    /// <summary>The change that decided the hours belong to a Partner (spec 21).</summary>
    public CommitmentBadgeView? Badge { get; init; }

    /// <summary>False while another device runs the span or owns the change (spec 21).</summary>
    public bool CanEdit { get; init; } = true;

    /// <summary>A row held elsewhere says why instead of editing (spec 6.7 rule 11).</summary>
    public string Help { get; init; } = string.Empty;

    /// <summary>The saved row itself, so Edit and Turn on can work without another read.</summary>
    public ScheduleDraft Row { get; init; } = new(
        string.Empty, string.Empty, true, [], string.Empty, 0, 0, "UTC", 0, false, true,
        ScopeFlags.AllOff, PlatformFlags.None, false);
}

/// <summary>The last shape Settings used for this flow, kept only while Settings is running.</summary>
public sealed record LockedHoursForm
{
    /// <summary>The Id being edited, or null to create one.</summary>
    public string? EditingId { get; init; }

    private static readonly bool[] EveryDay = [true, true, true, true, true, true, true];

    /// <summary>Which days the span falls on, Monday first.</summary>
    public IReadOnlyList<bool> Days { get; init; } = EveryDay;

    /// <summary>Minutes from midnight for the start (1320 is 22:00).</summary>
    public int StartMinute { get; init; } = 22 * 60;

    /// <summary>Minutes from midnight for the end (360 is 06:00).</summary>
    public int EndMinute { get; init; } = 6 * 60;
}

/// <summary>
/// The customer management section as an application reads it: the rows in the family's own
/// terms, the set they reduce to, and the checks Settings runs before a row can be saved.
/// </summary>
public static class LockedHoursRules
{
    /// <summary>1410 minutes, the longest a span may run (LockedHours.md 5).</summary>
    public const int MaxRunMinutes = 1410;

    /// <summary>
    /// The strict rows, the only spans in every mode (LockedHours.md 6.7 rule 7).
    /// </summary>
    public static IEnumerable<ScheduleDraft> Rows(ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        // Rows that are not strict never appear here.
        return status.Schedules.Where(schedule => schedule.Strict);
    }

    /// <summary>The form a saved row opens with, so Edit keeps the Id the row had.</summary>
    public static LockedHoursForm FromDraft(ScheduleDraft row)
    {
        ArgumentNullException.ThrowIfNull(row);
        // A row that is not weekly opens with no day ticked, so Check refuses it until a day is
        // chosen.
        return new LockedHoursForm
        {
            EditingId = row.Id,
            Days = Enumerable.Range(0, 7)
                .Select(index => row.Weekly && row.Days.Contains(index))
                .ToList(),
            StartMinute = row.StartMinute,
            EndMinute = row.EndMinute,
        };
    }

    /// <summary>The reasons the form cannot be saved yet, empty when it can (spec 6.7 check).</summary>
    public static IReadOnlyList<string> Check(LockedHoursForm form)
    {
        ArgumentNullException.ThrowIfNull(form);
        List<string> reasons = [];
        // A Days list that is empty or all false gives the day reason.
        if (!form.Days.Any(day => day))
        {
            reasons.Add("Choose at least one day.");
        }

        // Only one length reason is ever given, because a zero-length span stops before Length is
        // asked. Length minus one may be at most 1410, so 1411 passes and 1412 fails. 1410 leaves
        // the 30 minutes out of 1440 that the message names.
        if (form.StartMinute == form.EndMinute)
        {
            reasons.Add("The start and end are the same minute. Choose a different end time.");
        }
        else if (ScheduleTime.Length(form.StartMinute, form.EndMinute) - 1 > MaxRunMinutes)
        {
            reasons.Add("Locked hours must leave at least 30 minutes each day when changes are possible.");
        }

        return reasons;
    }

    /// <summary>
    /// The customer words a row shows as, the same four names Locked until does.
    /// </summary>
    public static string Text(ScheduleDraft row)
    {
        ArgumentNullException.ThrowIfNull(row);
        // Rows that are not weekly show their date, or "No date chosen" when Date does not parse.
        string days = row.Weekly
            ? ScheduleTime.DaysText(Enumerable.Range(0, 7).Select(index => row.Days.Contains(index)).ToList())
            : ScheduleTime.ParseDate(row.Date) is { } date ? ScheduleTime.Long(date) : "No date chosen";
        return CustomerCopy.CmLockedRow(days, ScheduleTime.Clock(row.StartMinute), ScheduleTime.Clock(row.EndMinute));
    }

    /// <summary>
    /// The row the engine receives: the strict twin the product makes of a span, every
    /// platform column ticked and never outside the span (LockedHours.md 6.2).
    /// </summary>
    public static ScheduleDraft ToDraft(
        LockedHoursForm form,
        IReadOnlyList<ScheduleDraft> existing,
        TimeZoneInfo pc,
        DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(form);
        ArgumentNullException.ThrowIfNull(existing);
        ArgumentNullException.ThrowIfNull(pc);
        // An EditingId that matches no existing row is saved as a new row, with a fresh name and
        // Id.
        ScheduleDraft? previous = form.EditingId is null
            ? null
            : existing.FirstOrDefault(row => row.Id == form.EditingId);
        string name = previous?.Name ?? NewName(existing);
        string id = previous?.Id ?? ScheduleRules.NewId(name, existing.Select(row => row.Id));
        // Days come only from the form and Date is always emptied, so saving a dated row makes it
        // weekly. The UTC offset is taken at now, so it can differ from pc's offset on other
        // dates. form.Days needs at least seven entries.
        return new ScheduleDraft(
            id,
            name,
            Weekly: true,
            Days: Enumerable.Range(0, 7).Where(index => form.Days[index]).ToList(),
            Date: string.Empty,
            (ushort)form.StartMinute,
            (ushort)form.EndMinute,
            pc.Id,
            (int)pc.GetUtcOffset(now).TotalMinutes,
            ForceDistraction: false,
            Strict: true,
            ScopeFlags.All,
            PlatformFlags.All,
            false);
    }

    /// <summary>A name nobody's saved row already uses (spec 6.7).</summary>
    private static string NewName(IReadOnlyList<ScheduleDraft> existing)
    {
        // Names are compared after normalising and without regard to case. With "Locked hours" and
        // "Locked hours 2" taken, the loop returns "Locked hours 3".
        HashSet<string> taken = new(existing.Select(row => ScheduleRules.NormaliseName(row.Name)), StringComparer.OrdinalIgnoreCase);
        string basic = "Locked hours";
        string candidate = basic;
        int number = 2;
        while (taken.Contains(candidate))
        {
            candidate = basic + " " + number.ToString(CultureInfo.InvariantCulture);
            number++;
        }

        return candidate;
    }
}
