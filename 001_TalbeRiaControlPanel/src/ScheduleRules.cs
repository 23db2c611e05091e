using System.Globalization;
using System.Linq;
using System.Text;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The first-run outcome: whether something was applied, and the sentence to show for it.
/// </summary>
public sealed record YouthOutcome(YouthOutcomeKind Kind, string Message)
{
    /// <summary>
    /// Both shared outcomes carry an empty message.
    /// </summary>
    public static YouthOutcome Done { get; } = new(YouthOutcomeKind.Applied, string.Empty);

    public static YouthOutcome Nothing { get; } = new(YouthOutcomeKind.Cancelled, string.Empty);

    public bool Applied => Kind == YouthOutcomeKind.Applied;
}

/// <summary>
/// What saving a schedule came back as. Built only by the window's own save path, so tests cover what
/// is written and what is refused, not this wrapper.
/// </summary>
public sealed record ScheduleOutcome
{
    /// <summary>What the service said.</summary>
    public ScheduleOutcomeKind Kind { get; init; }

    /// <summary>The whole-card sentences, when validation refused.</summary>
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();

    /// <summary>The same refusals with the box each belongs above (<see cref="ScheduleField"/>).</summary>
    public IReadOnlyList<ScheduleError> FieldErrors { get; init; } = Array.Empty<ScheduleError>();

    /// <summary>Why the service refused this build, when that is the answer.</summary>
    public ScheduleGuard? Refusal { get; init; }

    /// <summary>The one sentence the indicator says.</summary>
    public string Notice { get; init; } = string.Empty;

    /// <summary>
    /// True only when something was actually saved — the one case the form closes. Validation refusing
    /// to send is not this: nothing happened yet.
    /// </summary>
    public bool Saved => Kind == ScheduleOutcomeKind.Saved;

    /// <summary>
    /// The indicator's answer, and null, which means say nothing at all, for the outcome that did not
    /// attempt anything.
    /// </summary>
    public SaveOutcome? ForIndicator => Kind switch
    {
        ScheduleOutcomeKind.Saved => SaveOutcome.Success,
        ScheduleOutcomeKind.NotSaved => SaveOutcome.Failure(Notice.Length > 0 ? Notice : null),
        _ => null
    };
}

/// <summary>
/// The act of creating a schedule. Pure, like <see cref="ParentRules"/>: no form, no WPF, no service.
/// The window only reads what a person typed, asks here what is written, and shows the answer.
/// </summary>
public static class ScheduleRules
{
    /// <summary>The longest name, counted in Unicode scalars.</summary>
    public const int MaxName = 40;

    /// <summary>
    /// A blank schedule: the PC's own zone, nothing else set.
    /// </summary>
    /// <param name="pc">This PC. What <see cref="ScheduleForm.ZoneId"/> starts as until someone picks another.</param>
    public static ScheduleForm Blank(System.TimeZoneInfo pc)
    {
        ArgumentNullException.ThrowIfNull(pc);
        return new ScheduleForm { ZoneId = pc.Id };
    }

    /// <summary>
    /// One of the three starter schedules. Every value is plain and editable before Save.
    /// </summary>
    /// <param name="index">0 = evening wind-down, 1 = workday focus, anything else = Sunday rest.</param>
    /// <param name="pc">This PC's zone, passed through to <see cref="Blank"/> rather than repeated.</param>
    public static ScheduleForm Starter(int index, System.TimeZoneInfo pc)
    {
        // Each starter starts from Blank, so it gets the same null check and the PC's zone.
        var blank = Blank(pc);
        return index switch
        {
            0 => blank with
            {
                Name = "Evening wind-down",
                StartMinute = 1260,
                EndMinute = 360,
                Scopes = ScopeFlags.AllOff.With(ScopeId.Video, true).With(ScopeId.SocialMedia, true)
            },
            1 => blank with
            {
                Name = "Workday focus",
                Days = [true, true, true, true, true, false, false],
                Distraction = true,
                Scopes = ScopeFlags.AllOff.With(ScopeId.News, true).With(ScopeId.SocialMedia, true)
            },
            _ => blank with
            {
                Name = "Sunday rest",
                Days = [false, false, false, false, false, false, true],
                StartMinute = 0,
                EndMinute = 1439,
                Scopes = ScopeFlags.AllOff.With(ScopeId.Shopping, true).With(ScopeId.News, true)
            }
        };
    }

    /// <summary>Re-opens a saved schedule, so Save means "change this one", not "make another".</summary>
    public static ScheduleForm FromDraft(ScheduleDraft schedule)
    {
        ArgumentNullException.ThrowIfNull(schedule);
        return new ScheduleForm
        {
            EditingId = schedule.Id,
            Name = schedule.Name,
            Weekly = schedule.Weekly,
            Days = Enumerable.Range(0, 7).Select(index => schedule.Days.Contains(index)).ToArray(),
            Date = ScheduleTime.ParseDate(schedule.Date),
            StartMinute = schedule.StartMinute,
            EndMinute = schedule.EndMinute,
            ZoneId = schedule.ZoneName,
            Distraction = schedule.ForceDistraction,
            Scopes = schedule.Scopes ?? ScopeFlags.AllOff,
            Platforms = schedule.Platforms ?? PlatformFlags.None,
            // Never a checkbox - copied through so FromDraft->ToDraft round-trips it.
            Locked = schedule.LockedRow
        };
    }

    /// <summary>How many characters a name is: Unicode scalars, so an emoji is 1.</summary>
    public static int NameLength(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        return text.EnumerateRunes().Count();
    }

    /// <summary>
    /// Caps a name at <see cref="MaxName"/> scalars whole, never splitting an emoji across what is
    /// stored.
    /// </summary>
    public static string ClampName(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        var scalars = 0;
        var chars = 0;
        foreach (var rune in text.EnumerateRunes())
        {
            // The loop stops before counting scalar 41, so chars only ever covers whole runes.
            if (scalars == MaxName)
            {
                break;
            }
            scalars++;
            chars += rune.Utf16SequenceLength;
        }
        // chars is counted in UTF-16 units, so a surrogate pair is never cut in half. Forty emoji
        // of two units each give chars = 80.
        return text[..chars];
    }

    /// <summary>
    /// What a name is actually stored as: trimmed, with every run of whitespace flattened to a
    /// single space, and capped at <see cref="MaxName"/>.
    /// </summary>
    public static string NormaliseName(string name)
    {
        // Split with no separators splits on any Unicode whitespace, and dropping empty entries
        // trims and flattens runs in one step. For example "  Sunday\t\trest " becomes "Sunday
        // rest". A null name becomes empty.
        var normalised = string.Join(' ', (name ?? string.Empty).Split(
            default(char[]), StringSplitOptions.RemoveEmptyEntries));
        return NameLength(normalised) <= MaxName
            ? normalised
            : ClampName(normalised).TrimEnd();
    }

    /// <summary>
    /// Does the schedule have anything a person would call a rule: a distraction block, a scope or a
    /// platform?
    /// </summary>
    public static bool AddsAnything(ScheduleForm form)
    {
        ArgumentNullException.ThrowIfNull(form);
        // Days, hours and zone alone do not count; at least one of these must be set.
        return form.Distraction || !form.Scopes.IsUnset || !form.Platforms.IsUnset;
    }

    /// <summary>
    /// Every sentence the form needs before Save - what <see cref="Check"/> already figured out, for
    /// the callers and the tests that only want the words.
    /// </summary>
    /// <param name="form">What the person has typed.</param>
    /// <param name="existing">What this PC's own list already holds; empty when nothing has loaded yet.</param>
    public static IReadOnlyList<string> Validate(ScheduleForm form, IEnumerable<ScheduleDraft> existing) =>
        [.. Check(form, existing).Select(error => error.Text)];

    /// <summary>
    /// Which part of the form cannot be saved, with the <see cref="ScheduleField"/> each sentence
    /// belongs above.
    /// </summary>
    /// <param name="form">What the person has typed.</param>
    /// <param name="existing">What this PC's own list already holds; empty when nothing has loaded yet.</param>
    public static IReadOnlyList<ScheduleError> Check(ScheduleForm form, IEnumerable<ScheduleDraft> existing)
    {
        ArgumentNullException.ThrowIfNull(form);
        ArgumentNullException.ThrowIfNull(existing);

        var errors = new List<ScheduleError>();
        var name = NormaliseName(form.Name);

        // Normalising first means a name of only whitespace counts as empty.
        if (name.Length == 0)
        {
            errors.Add(new ScheduleError(ScheduleField.Name, "Give the schedule a name."));
        }
        else if (existing.Any(other => other.Id != form.EditingId
            && string.Equals(NormaliseName(other.Name), name, StringComparison.OrdinalIgnoreCase)))
        {
            // The schedule being edited is skipped by Id, so keeping its own name is not a clash.
            // Names are compared after normalising and ignoring case, so "Sunday  Rest" clashes
            // with "sunday rest".
            errors.Add(new ScheduleError(ScheduleField.Name, "Another schedule already uses that name."));
        }

        if (form.Weekly && !form.Days.Any(day => day))
        {
            errors.Add(new ScheduleError(ScheduleField.Days, "Choose at least one day."));
        }

        if (!form.Weekly && form.Date is null)
        {
            errors.Add(new ScheduleError(ScheduleField.Date, "Choose a date."));
        }

        // Only equal minutes are refused. A start later than the end is allowed and is read as
        // crossing midnight.
        if (form.StartMinute == form.EndMinute)
        {
            errors.Add(new ScheduleError(ScheduleField.Hours,
                "The start and end are the same minute. Choose a different end time."));
        }

        if (!AddsAnything(form))
        {
            errors.Add(new ScheduleError(ScheduleField.Adds,
                "Tick at least one thing for this schedule to add."));
        }

        return errors;
    }

    /// <summary>
    /// Which outline a sentence belongs with, read back from the sentence itself. A sentence not
    /// listed here reads as the whole card.
    /// </summary>
    /// <param name="sentence">One of the strings <see cref="Check"/> produces.</param>
    public static ScheduleField FieldOf(string sentence)
    {
        // These strings must match Check's sentences exactly. If a sentence in Check is edited and
        // not here, it falls through to Adds.
        return sentence switch
        {
            "Give the schedule a name."
                or "Another schedule already uses that name." => ScheduleField.Name,
            "Choose at least one day." => ScheduleField.Days,
            "Choose a date." => ScheduleField.Date,
            "The start and end are the same minute. Choose a different end time." => ScheduleField.Hours,
            _ => ScheduleField.Adds,
        };
    }

    /// <summary>
    /// The plain sentence for a form's own times, drawn from exactly what the person typed.
    /// </summary>
    public static string Summary(ScheduleForm form)
    {
        ArgumentNullException.ThrowIfNull(form);
        if (form.StartMinute == form.EndMinute)
        {
            return "The start and end are the same minute.";
        }

        var hours = ScheduleTime.HoursText(form.StartMinute, form.EndMinute);
        // "All day" is lowercased because it goes mid-sentence.
        if (hours == "All day")
        {
            hours = hours.ToLowerInvariant();
        }
        // The end minute is inclusive, so the block lifts one minute later: 1439 gives 0,
        // midnight. The last argument is true when the window crosses midnight.
        return CustomerCopy.SchSum(hours, ScheduleTime.Clock((form.EndMinute + 1) % ScheduleTime.Day),
            form.EndMinute < form.StartMinute);
    }

    /// <summary>
    /// The zone a draft is written in: the saved schedule's own zone when the choice is unchanged,
    /// otherwise the chosen one, or the PC's own when that cannot be found.
    /// </summary>
    /// <param name="form">What the person has typed.</param>
    /// <param name="previous">The saved version of this same schedule, when there is one.</param>
    /// <param name="pc">This PC, which the form starts in.</param>
    public static TimeZoneInfo ZoneOf(ScheduleForm form, ScheduleDraft? previous, TimeZoneInfo pc)
    {
        ArgumentNullException.ThrowIfNull(form);
        ArgumentNullException.ThrowIfNull(pc);

        // If the zone choice is unchanged, the zone is read back from the saved draft rather than
        // looked up again.
        if (previous is not null && previous.ZoneName == form.ZoneId)
        {
            // The same choice as last time: keep that schedule's own zone.
            return ScheduleTime.ZoneOf(previous);
        }
        try
        {
            // A null ZoneId throws ArgumentNullException, which is an ArgumentException, so it
            // also falls back to the PC's zone.
            return TimeZoneInfo.FindSystemTimeZoneById(form.ZoneId!);
        }
        catch (Exception error) when (error is TimeZoneNotFoundException or InvalidTimeZoneException or ArgumentException)
        {
            return pc;
        }
    }

    /// <summary>
    /// The draft to send to the service for this form. <paramref name="id"/> is the schedule's own
    /// identity: the one it is being edited under, or the one <see cref="NewId"/> made.
    /// </summary>
    /// <param name="form">What the person has typed.</param>
    /// <param name="id">The identity to save under.</param>
    /// <param name="zone">From <see cref="ZoneOf"/>.</param>
    /// <param name="now">This moment, for the offset the draft records.</param>
    public static ScheduleDraft ToDraft(ScheduleForm form, string id, TimeZoneInfo zone, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(form);
        ArgumentNullException.ThrowIfNull(zone);
        // A weekly draft carries day indexes and an empty date, and a one-off draft carries no
        // days. The offset is the one in force at now, so the same zone can record different
        // offsets across the year.
        return new ScheduleDraft(
            id,
            NormaliseName(form.Name),
            form.Weekly,
            form.Weekly ? Enumerable.Range(0, 7).Where(index => form.Days[index]).ToArray() : Array.Empty<int>(),
            form.Weekly || form.Date is null ? string.Empty : ScheduleTime.FormatDate(form.Date.Value),
            (ushort)form.StartMinute,
            (ushort)form.EndMinute,
            zone.Id,
            (int)zone.GetUtcOffset(now).TotalMinutes,
            form.Distraction,
            false,
            form.Scopes,
            form.Platforms,
            form.Locked);
    }

    /// <summary>
    /// The identity a new schedule is saved under: its name in lower-case ASCII letters, digits and
    /// dashes, uniquified against what already exists.
    /// </summary>
    /// <param name="name">As typed, before normalisation.</param>
    /// <param name="taken">Every identity already on this PC.</param>
    public static string NewId(string name, IEnumerable<string> taken)
    {
        ArgumentNullException.ThrowIfNull(taken);

        var readable = new StringBuilder();
        foreach (var character in NormaliseName(name))
        {
            // ASCII letters and digits are kept lower-cased. Any other run becomes one dash, never
            // at the start.
            if (char.IsAsciiLetterOrDigit(character))
            {
                readable.Append(char.ToLowerInvariant(character));
            }
            else if (readable.Length > 0 && readable[^1] != '-')
            {
                readable.Append('-');
            }
        }

        var stem = readable.ToString().Trim('-');
        // A name with no ASCII letters or digits gets "schedule". For example, "Workday focus!"
        // gives "workday-focus".
        stem = stem.Length == 0 ? "schedule" : stem[..Math.Min(stem.Length, 56)];

        var held = new HashSet<string>(taken, StringComparer.OrdinalIgnoreCase);
        var candidate = stem;
        // Identities are compared ignoring case, and numbering starts at 2: "workday-focus"
        // becomes "workday-focus-2", then "-3". The invariant culture keeps the digits ASCII.
        for (var number = 2; held.Contains(candidate); number++)
        {
            candidate = $"{stem}-{number.ToString(CultureInfo.InvariantCulture)}";
        }
        return candidate;
    }
}
