namespace TalbeRia.ControlPanel;

/// <summary>Pure matching for the Dashboard activity search: no UI types, no clock reads.</summary>
/// <remarks>
/// Every search word must appear in a row's search text. An account or shield
/// selection matches an exact canonical <see cref="FeedRowView.AccountKey"/> /
/// <see cref="FeedRowView.ShieldKey"/>.
/// </remarks>
public sealed class ActivityFilter
{
    private readonly IReadOnlyList<FeedRowView> rows;
    /// <summary>
    /// For each row, the position of its account in Accounts, or -1 when the row has no account
    /// key; such a row never matches a chosen account.
    /// </summary>
    private readonly int[] accountOf;
    /// <summary>
    /// For each row, the position of its shield in Shields. Every row has one, because Shields is
    /// built from every row's key, including an empty one.
    /// </summary>
    private readonly int[] shieldOf;

    /// <summary>Shields sort in feature order; shields outside it follow, by key.</summary>
    private static readonly string[] ShieldOrder =
    {
        "Pornography", "Early Intent", "Distraction",
        "Youth", "Local Guard", "Cool Off",
    };

    public ActivityFilter(IReadOnlyList<FeedRowView> rows)
    {
        ArgumentNullException.ThrowIfNull(rows);
        this.rows = rows;
        // Rows with an empty account key get no option. The label comes from the first row with
        // that key, and the key breaks ties between equal labels.
        Accounts = rows.Where(static r => r.AccountKey.Length > 0)
            .GroupBy(static r => r.AccountKey, StringComparer.Ordinal)
            .Select(static g => new ActivityFilterItem(g.Key, g.First().AccountName, g.First().AccountKind))
            .OrderBy(static item => item.Label, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(static item => item.Key, StringComparer.Ordinal).ToArray();
        // Keys in ShieldOrder take their feature position and other keys sort after them by key,
        // so "Youth" comes before any key outside the list.
        Shields = rows.Select(static r => r.ShieldKey).Distinct(StringComparer.Ordinal)
            .Select(static key => (key, index: Array.IndexOf(ShieldOrder, key)))
            .OrderBy(static item => item.index < 0 ? int.MaxValue : item.index)
            .ThenBy(static item => item.key, StringComparer.Ordinal)
            .Select(static item => new ActivityFilterItem(item.key, DashboardView.ShieldTag(item.key).Tag, "")).ToArray();
        var accountIndex = Accounts.Select(static (item, index) => (item.Key, index))
            .ToDictionary(static pair => pair.Key, static pair => pair.index, StringComparer.Ordinal);
        var shieldIndex = Shields.Select(static (item, index) => (item.Key, index))
            .ToDictionary(static pair => pair.Key, static pair => pair.index, StringComparer.Ordinal);
        accountOf = rows.Select(row => accountIndex.TryGetValue(row.AccountKey, out var value) ? value : -1).ToArray();
        // The indexer cannot miss here, since every row's shield key went into Shields above.
        shieldOf = rows.Select(row => shieldIndex[row.ShieldKey]).ToArray();
    }

    /// <summary>How many rows this instance filters over.</summary>
    public int Count => rows.Count;

    /// <summary>The backing rows, in projection order.</summary>
    public IReadOnlyList<FeedRowView> Rows => rows;

    public IReadOnlyList<ActivityFilterItem> Accounts { get; }
    public IReadOnlyList<ActivityFilterItem> Shields { get; }

    /// <summary>The filter row appears from the household's tenth close.</summary>
    public bool ShowsFilterRow => Count >= 10;

    /// <summary>A dropdown of fewer than two choices is worthless: accounts need a second account.</summary>
    public bool ShowsAccountFilter => ShowsFilterRow && Accounts.Count >= 2;

    public bool ShowsShieldFilter => ShowsFilterRow && Shields.Count >= 2;

    /// <summary>Drops a selection whose option vanished, so the view never filters by a ghost.</summary>
    public ActivityFilterState Reconcile(ActivityFilterState state)
    {
        ArgumentNullException.ThrowIfNull(state);
        var account = state.Account is not null && Accounts.Any(item => item.Key == state.Account) ? state.Account : null;
        var shield = state.Shield is not null && Shields.Any(item => item.Key == state.Shield) ? state.Shield : null;
        // The same instance comes back when no selection was dropped.
        return state.Account == account && state.Shield == shield ? state : state with { Account = account, Shield = shield };
    }

    /// <summary>Matching stays O(rows × words): the account and shield counts are kept as rows qualify,
    /// so no count repeats the row scan. The result holds indices into this snapshot, not a second copy of the rows.</summary>
    public ActivityFilterResult Apply(ActivityFilterState state)
    {
        ArgumentNullException.ThrowIfNull(state);
        var words = ActivityText.Words(state.Query);
        // -2 means no selection. A selected key that is not an option gives -3, which matches no
        // row, because row positions are never below -1.
        var requiredAccount = state.Account is null ? -2 : IndexOf(Accounts, state.Account);
        var requiredShield = state.Shield is null ? -2 : IndexOf(Shields, state.Shield);
        var accounts = new int[Accounts.Count];
        var shields = new int[Shields.Count];
        var indices = new List<int>(rows.Count);
        for (var row = 0; row < rows.Count; row++)
        {
            // With no words, every row passes this check.
            if (!HasEvery(rows[row].SearchText, words))
            {
                continue;
            }
            var inAccount = requiredAccount == -2 || requiredAccount == accountOf[row];
            var inShield = requiredShield == -2 || requiredShield == shieldOf[row];
            // An account's count keeps the word and shield checks but ignores the account
            // selection, so each option shows what picking it would yield. Rows without an account
            // are not counted.
            if (inShield && accountOf[row] is var account && account >= 0)
            {
                accounts[account]++;
            }
            if (inAccount)
            {
                // In the same way, shield counts keep the account selection and ignore the shield
                // selection.
                shields[shieldOf[row]]++;
            }
            if (inAccount && inShield)
            {
                indices.Add(row);
            }
        }
        return new ActivityFilterResult(indices.ToArray(), accounts, shields, words);
    }

    /// <summary>The total with no narrowing, the shown count of the total once one is set.</summary>
    public string CountLine(ActivityFilterState state, ActivityFilterResult result)
    {
        ArgumentNullException.ThrowIfNull(state);
        ArgumentNullException.ThrowIfNull(result);
        return state.IsSet ? CustomerCopy.DashFeedCountOf(result.Shown, Count) : CustomerCopy.DashFeedCount(Count);
    }

    /// <summary>The empty-state line, built only when the feed has nothing to show.</summary>
    public static string NoMatchText(ActivityFilterState state)
    {
        ArgumentNullException.ThrowIfNull(state);
        // With no words, an empty result can only come from the account and shield selections.
        if (!state.HasWords)
        {
            return "No close here fits both filters. Change one, or show all activity.";
        }
        var echo = ActivityText.Echo(state.Query);
        return state.HasQuick ? CustomerCopy.DashFeedNoMatchTextFiltered(echo) : CustomerCopy.DashFeedNoMatchText(echo);
    }

    /// <summary>Day groups over the first <paramref name="limit"/> matching rows.</summary>
    public Items<FeedDayView> Days(ActivityFilterResult result, int limit) => Group(rows, result.Indices, limit);

    /// <summary>Groups every row by day in projection order.</summary>
    public static Items<FeedDayView> Group(IReadOnlyList<FeedRowView> rows) => Group(rows, null, int.MaxValue);

    private static Items<FeedDayView> Group(
        IReadOnlyList<FeedRowView> rows, IReadOnlyList<int>? indices, int limit)
    {
        var days = new List<(string Day, List<FeedRowView> Rows)>();
        var count = indices?.Count ?? rows.Count;
        // The limit caps rows across all days, not the number of days.
        for (var position = 0; position < count && position < limit; position++)
        {
            var row = rows[indices?[position] ?? position];
            // A group starts whenever the day differs from the previous row's day. Rows must
            // already be ordered by day, or one day splits into several groups.
            if (days.Count == 0 || days[^1].Day != row.Day)
            {
                days.Add((row.Day, new List<FeedRowView>()));
            }
            days[^1].Rows.Add(row);
        }
        // Every day except the first is ruled off from the one above it.
        return new Items<FeedDayView>(days.Select(static (day, index) =>
            new FeedDayView(day.Day, new Items<FeedRowView>(day.Rows), RuleAbove: index > 0)));
    }

    private static bool HasEvery(string text, string[] words)
    {
        foreach (var word in words)
        {
            // The match is ordinal and case-sensitive, so a word only matches when its casing
            // agrees with the search text.
            if (!text.Contains(word, StringComparison.Ordinal))
            {
                return false;
            }
        }
        return true;
    }

    private static int IndexOf(IReadOnlyList<ActivityFilterItem> items, string key)
    {
        for (var index = 0; index < items.Count; index++)
        {
            if (items[index].Key == key)
            {
                return index;
            }
        }
        // Kept apart from -1 (no account) and -2 (no selection), so an unknown key matches
        // nothing.
        return -3;
    }
}
