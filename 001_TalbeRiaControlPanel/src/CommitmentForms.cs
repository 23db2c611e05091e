namespace TalbeRia.ControlPanel;

/// <summary>
/// Pure validation and code handling for the protected Tier forms. Each check returns the message to
/// show, or null when the field is well formed.
/// </summary>
public static class CommitmentForms
{
    /// <summary>The shortest master password the Tier form accepts.</summary>
    public const int MinPasswordChars = 4;

    /// <summary>The longest partner name the form accepts.</summary>
    public const int MaxNameChars = 40;

    /// <summary>The prefix the Customer Service online support code starts with.</summary>
    public const string OnlineCodePrefix = "AGS-";

    /// <summary>The prefix the Customer Service offline support code starts with.</summary>
    public const string OfflineCodePrefix = "ags1.";

    /// <summary>Whether a new password is long enough; null when it is.</summary>
    public static string? NewPassword(string? password) =>
        (password ?? string.Empty).Length < MinPasswordChars
            ? "Use at least 4 characters."
            : null;

    /// <summary>Whether the confirmation field matches the new password it repeats; null when it does,
    /// or when the new password itself is not yet valid.</summary>
    public static string? NewPasswordAgain(string? password, string? again) =>
        NewPassword(password) is not null || string.Equals(password, again, StringComparison.Ordinal)
            ? null
            : "The two passwords don't match. Type the new one again.";

    /// <summary>
    /// Whether the current password is present; null when it is. It is not checked against the saved one here.
    /// </summary>
    public static string? CurrentPassword(string? password) =>
        string.IsNullOrEmpty(password)
            ? "Enter your master password."
            : null;

    /// <summary>Whether the partner name is of a usable form; null when it is. "1 to 40 characters:
    /// letters, numbers and spaces".</summary>
    public static string? Name(string? name)
    {
        // Outer spaces are trimmed before the length check. Inner runs of spaces pass here and are
        // collapsed by NormalName. Non-ASCII letters and digits are accepted.
        var candidate = (name ?? string.Empty).Trim();
        return candidate.Length is < 1 or > MaxNameChars
            || !candidate.All(static c => char.IsLetterOrDigit(c) || c == ' ')
            ? "Use 1 to 40 letters, numbers, or spaces for the name."
            : null;
    }

    /// <summary>The stored and signed partner name: trimmed and collapsed to single spaces.</summary>
    public static string NormalName(string? name) =>
        string.Join(' ', (name ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries));

    /// <summary>Whether the partner email has the one shape the product accepts; null when it does:
    /// 3 to 254 characters, one "@" with something before it, a dot not right after it, no spaces
    /// and no trailing full stop.
    /// </summary>
    public static string? Email(string? email)
    {
        var candidate = (email ?? string.Empty).Trim();
        var at = candidate.IndexOf('@', StringComparison.Ordinal);
        var length = candidate.Length;
        var valid = length is >= 3 and <= 254
            && at > 0
            && at == candidate.LastIndexOf('@')
            && candidate.IndexOf('.', at) > at + 1
            && !candidate.EndsWith('.')
            && !candidate.Any(char.IsWhiteSpace);
        return valid ? null : "That email address does not look right.";
    }

    /// <summary>Whether a 6-digit reset code has all of its digits; null when it does.</summary>
    public static string? ResetCode(string? code) =>
        Digits(code).Length != 6 ? "Enter all 6 digits." : null;

    /// <summary>Only the numbers from a typed code, so a stray letter never counts against anyone.</summary>
    public static string Digits(string? code) =>
        new((code ?? string.Empty).Where(char.IsAsciiDigit).ToArray());

    /// <summary>Whether a Customer Service code has a recognised shape: an <c>AGS-</c> code with at least four
    /// characters after the prefix, or an <c>ags1.</c> code with anything after it; null when it does.</summary>
    public static string? SupportCode(string? code)
    {
        var normal = NormalSupportCode(code);
        // The check runs on the normalised code, so "ags-ab12" passes as "AGS-AB12": four
        // characters after the prefix, eight in all.
        var online = normal.StartsWith(OnlineCodePrefix, StringComparison.Ordinal) && normal.Length >= OnlineCodePrefix.Length + 4;
        // The offline prefix alone, "ags1.", fails. One more character is enough.
        var local = normal.StartsWith(OfflineCodePrefix, StringComparison.Ordinal) && normal.Length > OfflineCodePrefix.Length;
        return online || local ? null : "Enter the whole code from the support email. It starts with AGS- or ags1.";
    }

    /// <summary>The code as it is submitted: whitespace removed and the online code put in upper case.
    /// The offline prefix is pinned to its exact lower case, which the check requires, so uppercasing
    /// it would turn a valid code into one that is rejected.
    /// </summary>
    public static string NormalSupportCode(string? code)
    {
        // Whitespace inside the code is removed too, so a code wrapped across lines in an email
        // joins back up.
        var stripped = new string((code ?? string.Empty).Where(static c => !char.IsWhiteSpace(c)).ToArray());
        return stripped.StartsWith(OfflineCodePrefix, StringComparison.OrdinalIgnoreCase)
            ? OfflineCodePrefix + stripped[OfflineCodePrefix.Length..]
            : stripped.ToUpperInvariant();
    }
}
