namespace TalbeRia.ControlPanel;

/// <summary>What the settings-file card shows after an import, already shaped for the screen: one lead line, and, when some settings were left exactly as they are, the names of those settings.</summary>
public sealed record SettingsImportDisplay(string Lead, IReadOnlyList<string> Skipped)
{
    /// <summary>The line above the names in <see cref="NotSet"/>. Empty when that list is.</summary>
    public string NotSetLead { get; init; } = string.Empty;
    /// <summary>The names of the settings not set for a reason other than loosening, when some were also skipped for loosening. Empty otherwise.</summary>
    public IReadOnlyList<string> NotSet { get; init; } = Array.Empty<string>();

    /// <summary>The screen's state from the import's outcome. One seam with no UI in it.</summary>
    public static SettingsImportDisplay? From(SettingsImportResult result)
    {
        switch (result)
        {
            // This arm must stay above the general Imported arm. Otherwise a clean import would go
            // through Split and get the skipped-count lead with an empty list.
            case SettingsImportResult.Imported { Skipped.Count: 0 } saved:
                return new SettingsImportDisplay(CustomerCopy.SettingsFileImported(saved.Count), Array.Empty<string>());
            case SettingsImportResult.Imported saved:
                return Split(saved);
            case SettingsImportResult.Refused:
                return new SettingsImportDisplay("This file can't be imported. It is damaged, from a newer version of TalbeRia, or not a settings file.", Array.Empty<string>());
            // A Failed whose text is null or empty falls to default and shows nothing, as if no
            // file had been chosen.
            case SettingsImportResult.Failed { Text: { Length: > 0 } } text:
                return new SettingsImportDisplay(text.Text, Array.Empty<string>());
            default:
                return null; // Nothing chosen: the card says nothing at all.
        }
    }

    private static SettingsImportDisplay Split(SettingsImportResult.Imported some)
    {
        // The two queries split Skipped by reason, so every skipped entry lands in exactly one
        // list.
        var names = (from skipped in some.Skipped where skipped.Reason is SkipReason.WouldLoosen select CustomerCopy.SettingsFileSkippedName(skipped)).ToList();
        var extra = (from skipped in some.Skipped where skipped.Reason is not SkipReason.WouldLoosen select CustomerCopy.SettingsFileSkippedName(skipped)).ToList();
        // Either list can be empty alone but not both, and the one that is empty says nothing.
        if (extra.Count is 0) return new SettingsImportDisplay(CustomerCopy.SettingsFileSkipped(some.Count, names.Count), names);
        if (names.Count is 0) return new SettingsImportDisplay(CustomerCopy.SettingsFileNotSet(some.Count, extra.Count), extra);
        // Both lists have entries, so the loosening names lead and the rest go under the second
        // lead.
        return new SettingsImportDisplay(CustomerCopy.SettingsFileSkipped(some.Count, names.Count), names)
        {
            NotSetLead = CustomerCopy.SettingsFileAlsoNotSet(extra.Count),
            NotSet = extra,
        };
    }
}
