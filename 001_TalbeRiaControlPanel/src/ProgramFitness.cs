namespace TalbeRia.ControlPanel;

/// <summary>One entry of a directory's access list, reduced to what decides it:
/// who, the rights, whether it allows, and whether it applies only to
/// children.</summary>
public sealed record AccessEntry(string Sid, uint Mask, bool Allow, bool InheritOnly);

/// <summary>
/// Judges whether the program's install folder can be changed by anyone outside TrustedSids.
/// </summary>
public static class ProgramFitness
{
    private const uint Add = 0x0000_0006;
    private const uint Replace = 0x100D_0040;
    private const uint GenericWrite = 0x4000_0000;

    /// <summary>The owners and writers that count as trusted: SYSTEM, the
    /// built-in Administrators group, and TrustedInstaller.</summary>
    public static readonly IReadOnlyList<string> TrustedSids =
    [
        "S-1-5-18",
        "S-1-5-32-544",
        "S-1-5-80-956008885-3418522649-1831038044-1853292631-2271478464",
    ];

    /// <summary>The drive root of a plain absolute local path, such as C:\, or
    /// null for anything else: a path that is not drive-rooted, or that has an
    /// empty, dot or trailing-dot/space segment or a reserved character.</summary>
    public static string? PlainRoot(string path)
    {
        ArgumentNullException.ThrowIfNull(path);

        // At least one character must follow the drive root, so "C:\" on its own returns null.
        if (path.Length < 4 || !char.IsAsciiLetter(path[0]) || path[1] != ':' || path[2] != '\\')
        {
            return null;
        }

        // Every segment after the drive is checked. A doubled or trailing backslash makes an empty
        // segment, so "C:\Program Files\" returns null.
        if (!path[3..].Split('\\').All(name =>
                name.Length > 0
                && name is not ("." or "..")
                && !name.EndsWith('.')
                && !name.EndsWith(' ')
                && !name.Any(c => char.IsControl(c) || "/:*?\"<>|".Contains(c, StringComparison.Ordinal))))
        {
            return null;
        }

        // The letter is uppercased, so "c:\x" gives "C:\".
        var drive = char.ToUpperInvariant(path[0]);
        return $"{drive}:\\";
    }

    /// <summary>Whether anybody outside the trusted set can write to the
    /// directory, judged from its owner and access list. An untrusted owner or
    /// a missing access list counts as writable.</summary>
    public static bool WritableByOthers(string owner, IReadOnlyList<AccessEntry>? entries, bool own)
    {
        ArgumentNullException.ThrowIfNull(owner);

        // SIDs are compared ignoring case. A null access list answers true without reading it.
        if (!TrustedSids.Contains(owner, StringComparer.OrdinalIgnoreCase) || entries is null)
        {
            return true;
        }

        // Taking the directory over or deleting from it always counts; for the
        // panel's own directory, adding files or folders and generic write
        // count too.
        var watched = own
            ? Add | Replace | GenericWrite
            : Replace;

        // Only allow entries that apply to the directory itself are considered. One matching entry
        // for a SID outside the list is enough.
        return entries.Any(entry =>
            entry.Allow
            && !entry.InheritOnly
            && (entry.Mask & watched) != 0
            && !TrustedSids.Contains(entry.Sid, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>Fit needs all of: a plain local drive root, a directory only
    /// Administrators can write, and the program's own signature.</summary>
    public static ProgramFit Decide(bool plainLocalFixed, bool onlyAdministratorsWrite, bool signed) =>
        !plainLocalFixed || !onlyAdministratorsWrite
            ? ProgramFit.UserInstalled
            : !signed
                ? ProgramFit.Unsigned
                : ProgramFit.Fit;
}
