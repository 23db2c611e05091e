using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TalbeRia.ControlPanel;

public static class SignInRules
{
    public const int EmailMax = 254;
    /// <summary>
    /// 60 * 1024 = 61,440 bytes.
    /// </summary>
    public const int SettingsFileMaxBytes = 60 * 1024;
    public static readonly TimeSpan SendAgainAfter = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan ConfirmationFor = TimeSpan.FromSeconds(2);

    public static bool EmailReady(string? typed)
    {
        string email = (typed ?? string.Empty).Trim();
        // The limit applies to the trimmed text, so surrounding spaces never push an address over.
        if (email.Length is 0 or > EmailMax) return false;
        int at = email.IndexOf('@', StringComparison.Ordinal);
        // There must be exactly one '@' with at least one character on each side: "a@b" passes,
        // but "@b", "a@" and "a@b@c" fail.
        return at > 0 && at == email.LastIndexOf('@') && at < email.Length - 1;
    }

    // Pulls a six-digit code out of pasted text: a run of six digits on its
    // own, or two groups of three split by a space, a hyphen or a
    // non-breaking space. Anything but exactly one such code gives null.
    public static string? ExtractCode(string? text)
    {
        if (string.IsNullOrEmpty(text)) return null;
        // Runs of digits, as start and length.
        List<(int Start, int Length)> runs = [];
        for (int i = 0; i < text.Length;)
        {
            if (!char.IsAsciiDigit(text[i])) { i++; continue; }
            int start = i;
            while (i < text.Length && char.IsAsciiDigit(text[i])) i++;
            runs.Add((start, i - start));
        }
        string? code = null;
        int found = 0;
        for (int i = 0; i < runs.Count; i++)
        {
            (int start, int length) = runs[i];
            // Only a run of exactly six digits counts, so seven or more digits together never give
            // a code.
            if (length == 6) { code = text.Substring(start, 6); found++; continue; }
            if (length != 3 || i + 1 >= runs.Count) continue;
            (int next, int nextLength) = runs[i + 1];
            // The groups must be one character apart, so "123  456" with two spaces is not a code.
            if (nextLength != 3 || next != start + 4) continue;
            char gap = text[start + 3];
            if (gap is not (' ' or '-' or '\u00A0')) continue;
            code = string.Concat(text.AsSpan(start, 3), text.AsSpan(next, 3));
            found++;
            // Skipping stops the second group from pairing again with a group after it.
            i++; // the second group took part in this code
        }
        // Two codes in the text give null, even when they are identical.
        return found == 1 ? code : null;
    }

    // Digits typed, leading zero kept, six at most.
    public static string CodeDigits(string? typed)
    {
        StringBuilder digits = new(6);
        foreach (char c in typed ?? string.Empty)
            if (char.IsAsciiDigit(c) && digits.Length < 6) digits.Append(c);
        return digits.ToString();
    }

    // What the code box keeps for a string of whatever the clipboard held.
    public static string CodeField(string? text) => ExtractCode(text) ?? CodeDigits(text);

    // The pairing code as typed: the box folds to the protocol's own shape
    // (upper-case 32-character Crockford alphabet; I, L and O read as 1 and 0)
    // as it goes…
    public static string PairingCode(string? typed)
    {
        StringBuilder code = new(8);
        foreach (char typedChar in typed ?? string.Empty)
        {
            // Folding happens before the alphabet test, so I, L and O are kept as digits while U
            // is dropped.
            char c = char.ToUpperInvariant(typedChar) switch { 'I' or 'L' => '1', 'O' => '0', char upper => upper };
            // Characters after the eighth are dropped, not rejected.
            if ("0123456789ABCDEFGHJKMNPQRSTVWXYZ".Contains(c, StringComparison.Ordinal) && code.Length < 8) code.Append(c);
        }
        return code.ToString();
    }

    // …and the way it is read back: XXXX-XXXX.
    public static string PairingShown(string code)
    {
        ArgumentNullException.ThrowIfNull(code);
        // "ABCD1234" is shown as "ABCD-1234", and codes of four characters or fewer are shown
        // unchanged.
        return code.Length > 4 ? $"{code[..4]}-{code[4..]}" : code;
    }

    public static bool PairingReady(string? typed) => ProtocolCodec.IsPairingCode(PairingCode(typed));
    // Names the protocol will accept, after trimming.
    public static bool NameReady(string? typed) => ProtocolCodec.IsDeviceName(typed?.Trim());

    // Protected: the service reports a tier, youth mode, frozen settings, a
    // tamper lock or any pairing lock, or the account marks this device as
    // protected.
    public static bool Protected(ServiceStatus? status, AccountInfo? account = null)
    {
        AccountDevice? thisDevice = account?.Devices.FirstOrDefault(device => device.ThisDevice);
        // A null status passes none of these tests, which leaves only the account's own flag.
        return (status is { Tier: > 0 } or { YouthArmed: true } or { SettingsFreeze: true } or { TamperLock: true })
               || (status is not null && status.Lock != LockState.None)
               || thisDevice?.Protected == true;
    }
}

public sealed record DeviceRow(
    string DeviceId,
    string Name,
    DevicePlatform Platform,
    string Detail,
    bool ThisDevice,
    bool Protected,
    bool CanRemove)
{
    // A protected device gets a second line: "Its partner will be told."
    public IReadOnlyList<string> RemoveConfirm =>
        Protected
            ? [CustomerCopy.DevicesRemoveConfirm(Name), "Its partner will be told."]
            : [CustomerCopy.DevicesRemoveConfirm(Name)];
}
