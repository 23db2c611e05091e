namespace TalbeRia.ControlPanel;

/// <summary>
/// The Windows account an Activity row names, resolved against the account
/// list, so that activity from different accounts can be told apart.
/// </summary>
public static class ActivityAccounts
{
    /// <summary>The label for a row whose account cannot be named. Never
    /// invented: a sentence about who acted has no business claiming a
    /// person it cannot name.</summary>
    public const string NotRecorded = "Account not recorded";

    /// <summary>
    /// The rows with their account resolved: the account's name, how Windows
    /// knows them, and which youth profile — if any — runs on that account.
    /// Two accounts can share a name; then the Windows user name
    /// disambiguates.
    /// </summary>
    public static IReadOnlyList<ShieldActionView> Resolve(
        IReadOnlyList<ShieldActionView> rows, ServiceStatus? status)
    {
        // Status may be null. Then no SID finds an account or a profile, and every row resolves to
        // NotRecorded.
        ArgumentNullException.ThrowIfNull(rows);

        // Each distinct non-empty SID is described once. An empty SID never becomes a key, so its
        // row falls through to NotRecorded below.
        var bySid = rows.Select(row => row.AccountSid)
            .Where(sid => sid.Length > 0).Distinct(StringComparer.Ordinal)
            .ToDictionary(sid => sid, sid => Describe(sid, status), StringComparer.Ordinal);
        // These are names held by more than one resolved account, with case ignored under the
        // current culture. NotRecorded labels are left out so they never gain a suffix.
        var sameName = bySid.Values.Where(account => account.Kind != ActivityAccountKind.NotRecorded)
            .GroupBy(account => account.Name, StringComparer.CurrentCultureIgnoreCase)
            .Where(group => group.Count() > 1).Select(group => group.Key)
            .ToHashSet(StringComparer.CurrentCultureIgnoreCase);

        var resolved = new List<ShieldActionView>();
        // One output row per input row, in input order.
        resolved.AddRange(rows.Select(row =>
        {
            if (!bySid.TryGetValue(row.AccountSid, out var account) ||
                account.Kind == ActivityAccountKind.NotRecorded)
            {
                // No account in the snapshot carries this SID. Never turn the row
                // into a different current person by matching a name instead.
                return row with
                {
                    AccountName = NotRecorded,
                    AccountKind = ActivityAccountKind.NotRecorded,
                    YouthProfile = string.Empty,
                    WindowsUserName = string.Empty,
                };
            }

            // For example, two youth profiles named "Sam" on Windows accounts "sam" and "sam2"
            // show as "Sam (sam)" and "Sam (sam2)". With no user name, the bare name stays even
            // when shared.
            var name = sameName.Contains(account.Name) && account.UserName.Length > 0
                ? account.Name + " (" + account.UserName + ")"
                : account.Name;
            return row with
            {
                AccountName = name,
                AccountKind = account.Kind,
                // Only a youth account names its profile.
                YouthProfile = account.Kind == ActivityAccountKind.Youth ? account.ProfileName : string.Empty,
                WindowsUserName = account.UserName,
            };
        }));

        return resolved.AsReadOnly();
    }

    /// <summary>
    /// A youth profile takes precedence: a SID assigned to a profile resolves as Youth even when
    /// the account list also holds it. Otherwise the account's Admin flag picks Admin or Standard.
    /// </summary>
    private static Described Describe(string sid, ServiceStatus? status)
    {
        var account = status?.Accounts.FirstOrDefault(candidate => candidate.Sid == sid);
        var userName = account?.Name ?? string.Empty;
        // If several profiles list this SID, the first one wins.
        var profile = status?.Youth.FirstOrDefault(candidate => candidate.Accounts.Contains(sid));
        if (profile is not null)
        {
            // A profile keeps its own identity even while its assigned account
            // is missing from the account list.
            var name = profile.Name.Trim().Length > 0 ? profile.Name.Trim()
                     : userName.Length > 0 ? userName : "New profile";
            // The profile label and the display name are the same string. It is the trimmed
            // profile name, else the Windows user name, else "New profile".
            return new Described(name, ActivityAccountKind.Youth, name, userName);
        }

        if (account is null)
        {
            // The ID may belong to an account since removed. That account is not
            // present in this snapshot; do not invent who made the action.
            return new Described(NotRecorded, ActivityAccountKind.NotRecorded, string.Empty, string.Empty);
        }
        // For a plain account the display name and the Windows user name are both the account's
        // Name.
        return new Described(account.Name,
            account.Admin ? ActivityAccountKind.Administrator : ActivityAccountKind.Standard, string.Empty, account.Name);
    }

    private sealed record Described(string Name, ActivityAccountKind Kind, string ProfileName, string UserName);
}
