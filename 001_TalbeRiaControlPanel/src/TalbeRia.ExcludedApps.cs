using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TalbeRia.ControlPanel;

/// <summary>The built-in applications page's data slice: the saved list laid
/// out, picker rows built from what is installed, and the facts a pick needs.</summary>
public static class ExcludedAppsView
{
    /// <summary>The saved list laid out as rows, each with its remove label
    /// and, where it no longer counts as excluded, the reason why.</summary>
    public static ValueList<ExcludedRow> Rows(IReadOnlyList<ExcludedApp> apps) =>
        new((apps ?? Array.Empty<ExcludedApp>()).Select((app, index) => new ExcludedRow(
            index,
            app.Name,
            CustomerCopy.ShieldsExcludedRemoveLabel(app.Name),
            app.Standing switch
            {
                ExcludedStanding.Changed => "This app changed since it was added, "
                    + "so it's checked again. Remove it and add it again to exclude it.",
                ExcludedStanding.NowBrowser => "This app is now a browser, "
                    + "so it's checked again.",
                ExcludedStanding.PlatformApp => CustomerCopy.ShieldsExcludedNowPlatform(
                    PlatformName(app.Platform)),
                _ => null,
            },
            app)));

    /// <summary>
    /// Returns the first matching label from the platform names. A null or unlisted platform gives
    /// an empty name.
    /// </summary>
    private static string PlatformName(PlatformId? platform)
    {
        foreach (var (id, label) in SchedulesView.PlatformNames)
            if (id == platform) return label;
        return string.Empty;
    }

    /// <summary>The cap is 50.</summary>
    public static bool IsFull(int count) =>
        count >= 50;

    /// <summary>Builds every exclude row with its state worked out, filtered by
    /// a case-insensitive search on the program's name (not its path).</summary>
    public static IReadOnlyList<PickerRow> Picker(
        IEnumerable<InstalledProgram> programs, IReadOnlyList<ExcludedApp> saved,
        string? search)
    {
        ArgumentNullException.ThrowIfNull(programs);
        ArgumentNullException.ThrowIfNull(saved);
        // A null or all-white-space search matches every program, because an empty needle skips
        // the name test.
        var needle = (search ?? string.Empty).Trim();
        var rows = new List<PickerRow>();
        // Names sort in the user's culture, ignoring case. The path tie-break keeps two programs
        // with the same name in a fixed order.
        rows.AddRange(programs
            .Where(program => needle.Length == 0
                || program.Name.Contains(needle, StringComparison.CurrentCultureIgnoreCase))
            .OrderBy(program => program.Name, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(program => program.Path, StringComparer.OrdinalIgnoreCase)
            .Select(program => RowFor(program, saved)));
        return rows.AsReadOnly();
    }

    /// <summary>The browse as collapsible groups: the suggested programs and
    /// all the rest, each filtered by the search, with empty groups left out.</summary>
    public static IReadOnlyList<PickerGroup> Groups(
        IEnumerable<InstalledProgram> programs,
        IReadOnlyList<ExcludedApp> saved, string? search)
    {
        ArgumentNullException.ThrowIfNull(programs);
        // Buffered once because the source is walked twice, once per group. Each program lands in
        // exactly one group, chosen by IsSuggested.
        var all = programs.ToArray();
        return new[]
        {
            new PickerGroup("excl-pick-suggested", "Suggested",
                Picker(all.Where(program => program.IsSuggested), saved, search)),
            new PickerGroup("excl-pick-all", "All apps",
                Picker(all.Where(program => !program.IsSuggested), saved, search)),
        }.Where(group => group.Rows.Count > 0).ToArray();
    }

    private static PickerRow RowFor(InstalledProgram program, IReadOnlyList<ExcludedApp> saved)
    {
        // The checks run in a fixed order and the first hit wins. A saved browser still shows as
        // Browser, and a saved app that is now unsigned still shows as Excluded.
        if (program.IsBrowser)
            return new PickerRow(program.Name, program.Path, PickState.Browser, "Browser",
                "Browsers can't be excluded.");
        if (program.Platform is { } platform)
            return new PickerRow(program.Name, program.Path, PickState.Platform, "Platform",
                CustomerCopy.ShieldsExcludedPlatform(PlatformName(platform)));
        // Only Windows claims count here, the same kind that Claim writes.
        if (saved.Any(app => app.Kind == "windows" && app.HasPath(program.Path)))
            return new PickerRow(program.Name, program.Path, PickState.Excluded, "Excluded",
                null);
        return program.Fit switch
        {
            ProgramFit.Unsigned => new PickerRow(program.Name, program.Path,
                PickState.Unsigned, null,
                "This app isn't signed by its developer, so it can't be excluded."),
            ProgramFit.UserInstalled => new PickerRow(program.Name, program.Path,
                PickState.UserInstalled, null,
                "This app is installed only for your account, so it can't be excluded."),
            _ => new PickerRow(program.Name, program.Path, PickState.Pickable, null, null),
        };
    }

    /// <summary>Turns a pick into a claim: its path, signer and thumbprint.
    /// No path or no thumbprint claims nothing.</summary>
    public static ExcludedApp? Claim(string name, string path, ProgramFacts facts)
    {
        ArgumentNullException.ThrowIfNull(facts);
        if (string.IsNullOrWhiteSpace(path)) return null;
        var thumbprint = facts.Thumbprint;
        if (thumbprint is not { Length: > 0 }) return null;
        // The signer falls back to the name when the subject is blank. The thumbprint is stored
        // lower-case, whatever case the facts gave.
        return new ExcludedApp("windows", name)
        {
            Path = path,
            Signer = string.IsNullOrWhiteSpace(facts.Subject) ? name : facts.Subject!,
            Thumbprint = thumbprint.ToLowerInvariant(),
        };
    }

    /// <summary>Reads a file's signer subject and SHA-1 thumbprint. No
    /// signature, or a read that failed, yields nulls, and the claim stops there.</summary>
    public static ProgramFacts Read(string path)
    {
        try
        {
            // Takes the certificate from the file's Authenticode signature. SimpleName with false
            // reads the subject, not the issuer.
            using var certificate =
                new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
            return new ProgramFacts(
                certificate.GetNameInfo(X509NameType.SimpleName, false),
                certificate.Thumbprint);
        }
        catch (Exception exception) when (exception is CryptographicException
            or PlatformNotSupportedException or IOException or UnauthorizedAccessException)
        {
            // Only these four failures become empty facts, and any other exception reaches the
            // caller. A file with no signature lands here as a CryptographicException.
            return new ProgramFacts(null, null);
        }
    }

    /// <summary>The confirm for excluding a named app.</summary>
    public static ConfirmRequest Confirm(string appName) =>
        ConfirmRequest.Danger(CustomerCopy.ShieldsExcludedConfirm(appName),
            CustomerCopy.ShieldsExcludedConsequence(appName), "Exclude");
}
