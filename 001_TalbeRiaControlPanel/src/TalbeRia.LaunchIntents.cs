namespace TalbeRia.ControlPanel;

/// <summary>Reads the command line's launch switch: an intent word or a report
/// hold's id. A stray word reads as null or None, never an exception.</summary>
public static class LaunchIntents
{
    /// <summary>The launch switch; the word after it carries the intent.</summary>
    public const string Flag = "--intent";

    /// <summary>The longest report Id the parser will carry.</summary>
    public const int MaxHoldIdLength = 64;

    /// <summary>Reads the word after the switch, Deactivate included.</summary>
    public static LaunchIntent Parse(IReadOnlyList<string> args)
    {
        ArgumentNullException.ThrowIfNull(args);
        // Stops one short of the end, so a switch with no word after it is ignored. The first
        // switch wins.
        for (var i = 0; i + 1 < args.Count; i++)
            if (string.Equals(args[i], Flag, StringComparison.OrdinalIgnoreCase))
                return Word(args[i + 1]);
        return LaunchIntent.None;
    }

    /// <summary>Splits a command line on white space, then reads it.</summary>
    public static LaunchIntent ParseCommandLine(string? commandLine) =>
        string.IsNullOrWhiteSpace(commandLine)
            ? LaunchIntent.None
            : Parse(commandLine.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    /// <summary>Where an intent sends the window, if anywhere.</summary>
    public static PanelPage? PageOf(LaunchIntent intent) => intent switch
    {
        LaunchIntent.Activate or LaunchIntent.Deactivate => PanelPage.Dashboard,
        LaunchIntent.Quit => PanelPage.Preferences,
        _ => null,
    };

    /// <summary>The report hold's id carried by the switch, if any.</summary>
    public static string? ReportHoldId(IReadOnlyList<string> args)
    {
        ArgumentNullException.ThrowIfNull(args);
        // Scans the same way as Parse, so both read the same first switch.
        for (var i = 0; i + 1 < args.Count; i++)
            if (string.Equals(args[i], Flag, StringComparison.OrdinalIgnoreCase))
                return HoldIdOf(args[i + 1]);
        return null;
    }

    /// <summary>The command-line form of <see cref="ReportHoldId"/>.</summary>
    public static string? ReportHoldIdOfCommandLine(string? commandLine) =>
        string.IsNullOrWhiteSpace(commandLine)
            ? null
            : ReportHoldId(commandLine.Split((char[]?)null,
                StringSplitOptions.RemoveEmptyEntries));

    private static string? HoldIdOf(string word)
    {
        // Strips quotes at both ends only. Inner quotes stay and fail the id check.
        var trimmed = word.Trim('"');
        const string Prefix = "report:";
        if (!trimmed.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
            return null;
        var id = trimmed[Prefix.Length..];
        // An id is 1 to 64 ASCII letters, digits, '-' or '_'. For example, "report:ab_1" gives
        // "ab_1", while "report:" or a 65-character id gives null.
        return id.Length is > 0 and <= MaxHoldIdLength
            && id.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_')
            ? id
            : null;
    }

    private static LaunchIntent Word(string word)
    {
        // A "report:" word with a bad id is not a report and matches no other word, so it reads as
        // None.
        var trimmed = word.Trim('"');
        // A report id rides the same switch, with its id after a colon.
        if (HoldIdOf(trimmed) is not null)
            return LaunchIntent.Report;
        return string.Equals(trimmed, "activate", StringComparison.OrdinalIgnoreCase)
            ? LaunchIntent.Activate
            : string.Equals(trimmed, "deactivate", StringComparison.OrdinalIgnoreCase)
                ? LaunchIntent.Deactivate
                : string.Equals(trimmed, "quit", StringComparison.OrdinalIgnoreCase)
                    ? LaunchIntent.Quit
                    : LaunchIntent.None;
    }
}
