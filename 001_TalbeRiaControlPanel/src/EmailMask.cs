namespace TalbeRia.ControlPanel;

/// <summary>
/// The signed-in email, masked for display.
///
/// The count is fixed rather than tied to the address length. A hidden
/// email must not reveal how long it is, which is exactly what a
/// length-preserving mask does.
/// </summary>
public static class EmailMask
{
    public const string Hidden = "•••••";

    public static string Of(string address)
    {
        // Null, empty or blank input gives an empty string, not the mask.
        if (string.IsNullOrWhiteSpace(address))
            return string.Empty;

        string s = address.Trim();
        int at = s.IndexOf('@', StringComparison.Ordinal);

        // First character, mask, then the domain. A single mark keeps the
        // address count-free: the count of marks is never the address length.
        if (at >= 1)
            return $"{s[0]}{Hidden}{s.Substring(at)}";

        // Already masked: keep it hidden at the fixed count.
        if (s.All(c => c is '*' or '•'))
            return Hidden;

        return s;
    }
}
