namespace TalbeRia.ControlPanel;

/// <summary>Which registered programs are web browsers, and which program a recorded command starts.</summary>
/// <remarks>
/// The browser check compares the program's executable name only, without its folder or extension;
/// that name is compared in full - a known browser whose name continues is a different program.
/// A registered entry matches the whole path, ignoring case and slash direction.
/// </remarks>
public static class BrowserPrograms
{
    /// <summary>The browsers the product recognises by name.</summary>
    private static readonly string[] KnownNames =
        ["chrome", "msedge", "firefox", "brave", "vivaldi", "opera"];

    /// <summary>Whether a recorded program is a browser, by its executable name or a registered entry.</summary>
    public static bool IsBrowser(string path, IEnumerable<string> registered) =>
        IsKnown(path) || registered.Any(program =>
            string.Equals(program.Replace('/', '\\').Trim(), path.Replace('/', '\\').Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>Whether a program's executable name is one of the browsers recognised <see cref="KnownNames"/>.</summary>
    public static bool IsKnown(string path)
    {
        // Both slash directions split the path, so "C:/Apps/Chrome.EXE" yields "Chrome", which
        // matches ignoring case. "chrome_proxy.exe" does not match.
        var parts = path.Replace('/', '\\').Split('\\');
        var executable = Path.GetFileNameWithoutExtension(parts[^1]);
        return KnownNames.Contains(executable, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>The program a recorded command starts: its quoted first part, or everything up to and including ".exe".</summary>
    public static string? ProgramInCommand(string command)
    {
        var trimmed = command?.Trim() ?? string.Empty;
        if (trimmed.StartsWith('"'))
        {
            var closing = trimmed.IndexOf('"', 1);
            // This rejects both a missing closing quote (-1) and an empty pair of quotes (closing
            // at 1).
            if (closing <= 1)
            {
                return null;
            }
            return trimmed[1..closing].Trim();
        }
        // The cut is at the first ".exe", so an unquoted path with spaces survives: "C:\My
        // Apps\app.exe --x" gives "C:\My Apps\app.exe". A null command gives null.
        var exe = trimmed.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
        return exe < 0 ? null : trimmed[..(exe + 4)];
    }
}
