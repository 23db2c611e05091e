using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TalbeRia.ControlPanel;

// What the Shields page's about row shows. Kept here rather than in the view so it can be
// tested against the Core assembly.
public sealed record AboutChip(string Text, bool Broad, bool Leisure = false);

// One entry per preset, in the order the buttons are offered.
public sealed record AboutPreset(string Key, string Label, IReadOnlyList<string> Items)
{
    public static IReadOnlyList<AboutPreset> All { get; } =
    [
        new("developer", "Software developer", CustomerCopy.ShieldsAboutPresetDeveloperItems),
        new("construction", "Construction", CustomerCopy.ShieldsAboutPresetConstructionItems),
        new("scientist", "Scientist", CustomerCopy.ShieldsAboutPresetScientistItems),
        new("student", "Student", CustomerCopy.ShieldsAboutPresetStudentItems),
        new("designer", "Designer", CustomerCopy.ShieldsAboutPresetDesignerItems),
        new("healthcare", "Healthcare", CustomerCopy.ShieldsAboutPresetHealthcareItems)
    ];
}

// The page-side answer to adding a phrase or a preset.
public sealed record AboutOutcome(
    AboutOutcomeKind Kind,
    string Message = "",
    int Added = 0,
    int Skipped = 0,
    string Suggestion = "")
{
    public bool Applied => Kind == AboutOutcomeKind.Done;
}

// What the about row shows, and the rules for the phrases it holds.
public sealed partial record AboutView
{
    /// <summary>
    /// The help text states this cap as the number 7, so changing it means changing that wording
    /// too.
    /// </summary>
    public const int MaxItems = 7;
    public const int MaxItemLength = 40;
    public const int MaxTypedLength = 200;
    public const int MaxWords = 3;

    // The longest the listed phrases get before the surplus is counted rather than printed.
    public const int LineBudget = 44;

    public bool Show { get; init; }
    public ValueList<AboutChip> Items { get; init; } = ValueList<AboutChip>.Empty;

    /// <summary>
    /// At or above the cap, so a list loaded with more than seven items still counts as full and
    /// blocks input.
    /// </summary>
    public bool Full => Items.Count >= MaxItems;

    // The heading names an empty row and a filled one differently.
    public bool ShowRow => Show;

    public string Title => Items.Count == 0
        ? "Tell TalbeRia about your work"
        : "About your work";

    public string Line => Items.Count == 0
        ? "Add a few keywords, like your job and the apps you use, so pages for your work stay open."
        : ListLine(Items.Select(item => item.Text).ToList());

    /// <summary>
    /// Blank for an empty list, unlike Summary, which always produces text.
    /// </summary>
    public string Count => Items.Count == 0 ? string.Empty : CustomerCopy.ShieldsAboutSummary(Items.Count);

    public string Summary => CustomerCopy.ShieldsAboutSummary(Items.Count);

    /// <summary>
    /// An item flagged both broad and leisure is counted once.
    /// </summary>
    public int ReviewCount => Items.Count(item => item.Broad || item.Leisure);
    public string ReviewTag => ReviewCount == 0 ? string.Empty : CustomerCopy.ShieldsAboutReviewTag(ReviewCount);

    public string OpenName => Items.Count == 0
        ? "Tell TalbeRia about your work"
        : CustomerCopy.ShieldsAboutOpenName(Items.Count);

    public bool CanAdd => Show && !Full;

    public string Help => Full
        ? "You can add up to 7. Remove one to add another."
        : "Short keywords, one at a time: your job, a subject, an app or a site.";
    public bool InputEnabled => Show && !Full;

    public static AboutView From(PanelSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        // Hidden pages are treated like a missing status. The row stays hidden, as it does under
        // youth shields or with no distraction setting.
        var status = snapshot.ShowPages ? snapshot.Status : null;
        if (status is null || status.Shields.Youth || status.DistractionWay is null)
        {
            return new AboutView();
        }

        return new AboutView
        {
            Show = true,
            Items = new ValueList<AboutChip>(status.About.Select(
                item => new AboutChip(item.Text, item.Broad, item.Leisure)))
        };
    }

    // Items are joined with a comma, so a screen reader speaks each one once. Past the budget the
    // surplus is said as a number instead of printed, so it is never clipped and the hidden
    // items still count.
    public static string ListLine(IReadOnlyList<string> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        var whole = string.Join(", ", items);
        if (whole.Length <= LineBudget)
        {
            return CustomerCopy.ShieldsAboutListLine(whole);
        }

        // At least one item is always printed, even past the budget, and with two or more items at
        // least one is left to the count. For example, Nursing, Electronic health records,
        // Pharmacology, Anatomy joins to 57. The first two make 34 and adding Pharmacology makes
        // 48, so two are shown and 2 are counted. The budget counts UTF-16 units, not runes.
        var shown = 1;
        while (shown < items.Count - 1 && string.Join(", ", items.Take(shown + 1)).Length <= LineBudget)
        {
            shown++;
        }

        return CustomerCopy.ShieldsAboutListLineMore(
            string.Join(", ", items.Take(shown)),
            items.Count - shown);
    }

    // What the person means by a phrase. Trimmed, internal whitespace collapsed to one space,
    // and no comma anywhere: a list is saved joined with them, and a comma inside an item would
    // read back as two items. A semicolon or a brace is treated the same way, and a control
    // character becomes a space rather than being stripped, so text typed in error never runs
    // into itself.
    //
    // A full stop between two ASCII letters or digits survives, so a site name keeps its shape.
    // Any other full stop is a sentence break and becomes a space.
    public static string Normalize(string? typed)
    {
        if (string.IsNullOrEmpty(typed))
        {
            return string.Empty;
        }

        // Format runes are removed before the full-stop test below, so one sitting beside a dot
        // does not hide the letters on either side.
        var runes = typed.EnumerateRunes()
            // Format runes, such as a zero-width joiner, take no room and are dropped.
            .Where(rune => Rune.GetUnicodeCategory(rune) != UnicodeCategory.Format)
            .ToList();
        var sb = new StringBuilder(typed.Length);
        for (var i = 0; i < runes.Count; i++)
        {
            var rune = runes[i];
            var dotInsideTheWord = rune.Value == '.' && i > 0 && i + 1 < runes.Count
                && IsAsciiAlphanumeric(runes[i - 1]) && IsAsciiAlphanumeric(runes[i + 1]);
            var separator = Rune.IsControl(rune)
                || rune.Value is ',' or ';' or '{' or '}'
                || (rune.Value == '.' && !dotInsideTheWord);
            sb.Append(separator ? ' ' : rune.ToString());
        }

        // Runs are collapsed after the replacement, so a separator followed by a space leaves one
        // space: "Ward 3; nights." becomes "Ward 3 nights".
        return Spaces().Replace(sb.ToString(), " ").Trim();
    }

    // An ordinal letter-or-digit test, so it does not depend on the current culture.
    private static bool IsAsciiAlphanumeric(Rune rune) => rune.IsAscii && char.IsAsciiLetterOrDigit((char)rune.Value);

    [GeneratedRegex(@"\s+")]
    private static partial Regex Spaces();

    // Length is counted in runes, not UTF-16 units.
    public static int Length(string item)
    {
        ArgumentNullException.ThrowIfNull(item);
        return item.EnumerateRunes().Count();
    }

    // More words than allowed, or more runes than an item may hold.
    public static bool IsLong(string? typed)
    {
        var normalized = Normalize(typed);
        // An item that normalizes to nothing is never long. Words are counted on the single spaces
        // Normalize leaves.
        return normalized.Length > 0
            && (normalized.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length > MaxWords
                || Length(normalized) > MaxItemLength);
    }

    public static bool Fits(string? typed)
    {
        var normalized = Normalize(typed);
        return normalized.Length > 0 && Length(normalized) <= MaxItemLength;
    }

    /// <summary>
    /// The comparison follows the current culture, so whether two spellings match can depend on the
    /// user's settings.
    /// </summary>
    public static bool Same(string a, string b) =>
        string.Equals(a, b, StringComparison.CurrentCultureIgnoreCase);

    // The list with the item added, or null where nothing should be appended: already there, or
    // at the cap.
    public static IReadOnlyList<string>? WithItem(IReadOnlyList<string> items, string item)
    {
        // The item is compared as given, without Normalize. The duplicate test comes before the
        // cap.
        if (items.Any(kept => Same(kept, item)) || items.Count >= MaxItems)
        {
            return null;
        }

        return [.. items, item];
    }

    // What a preset adds: its items fitted into whatever is already there. Items already on the
    // list are passed over, and those that no longer fit under the cap are counted as skipped.
    // Nothing already typed is reworded.
    public static (IReadOnlyList<string> Items, int Added, int Skipped) WithPreset(
        IReadOnlyList<string> items,
        AboutPreset preset)
    {
        ArgumentNullException.ThrowIfNull(preset);
        var kept = new List<string>(items);
        var added = 0;
        var trimmed = 0;
        foreach (var wanted in preset.Items)
        {
            var item = Normalize(wanted);
            // Duplicates are passed over before the cap is checked, so Skipped counts only items
            // that would have been new.
            if (item.Length == 0 || kept.Any(k => Same(k, item)))
            {
                continue;
            }

            // Once the list is full, the loop still runs to the end so every remaining new item is
            // counted.
            if (kept.Count >= MaxItems)
            {
                trimmed++;
                continue;
            }

            kept.Add(item);
            added++;
        }

        return (kept, added, trimmed);
    }

    // What the confirmation says, kept apart from the page so a test can fix the words rather
    // than read them back out of a button.
    public static string PresetMessage(int added, int skipped) => added == 0
        ? (skipped == 0
            ? "Everything in that set is already on your list."
            : CustomerCopy.ShieldsAboutPresetSkipped(added, skipped))
        : skipped == 0
            ? CustomerCopy.ShieldsAboutPresetAdded(added)
            : CustomerCopy.ShieldsAboutPresetSkipped(added, skipped);
}
