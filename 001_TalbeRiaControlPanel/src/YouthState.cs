namespace TalbeRia.ControlPanel;

/// <summary>Whether the helper is out right now. It goes quiet after the daily cap (20/day).</summary>
/// <param name="State">Ready or the daily cap reached.</param>
/// <param name="OpensAt">When a paused helper opens again; null when ready.</param>
public sealed record YouthHelperInfo(YouthHelperState State, DateTimeOffset? OpensAt = null)
{
    /// <summary>
    /// One shared instance, built once and reused by YouthState.Today. OpensAt is left null because
    /// a ready helper has no reopening time. Positional record properties are init-only, so this
    /// instance can't be changed after it is built, and a `with` expression on it gives a new copy.
    /// Records compare by value, so any YouthHelperInfo with State Ready and no OpensAt equals this
    /// one under ==. A Ready state that carries an OpensAt does not equal it.
    /// </summary>
    public static YouthHelperInfo Ready { get; } = new(YouthHelperState.Ready);

    /// <summary>The most requests the helper makes in one day.</summary>
    public const int DailyLimit = 20;
}

/// <summary>One account's in-progress edit: the wording being drafted and where the helper is with it.</summary>
/// <param name="Name">The on-screen name being typed, or null when not editing it.</param>
/// <param name="Allowed">The Accepted-list draft as typed, one per line, or null.</param>
/// <param name="Forbidden">The Not-Allowed-list draft as typed, one per line, or null.</param>
/// <param name="Phase">Where the edit is (idle, checking, needing a nudge, applying…).</param>
/// <param name="Base">The wording the helper was shown, kept while a reply is checked.</param>
/// <param name="Reply">The wording as the helper's reply has it.</param>
/// <param name="Against">The wording the draft is checked against, or null when not checked yet.</param>
/// <param name="Refusal">Why a re-check gave up, or null.</param>
public sealed record YouthEdit(
    string? Name = null,
    string? Allowed = null,
    string? Forbidden = null,
    YouthPhase Phase = YouthPhase.Idle,
    YouthWording? Base = null,
    YouthWording? Reply = null,
    YouthWording? Against = null,
    WordingRefusal? Refusal = null);

/// <summary>Everything the Youth tab screen shows, in one place: the helper, the open account and
/// its edits, the first-run parent questions, and who is signed in.</summary>
/// <param name="OpenId">The open account's id, or null when Youth is at its front door.</param>
/// <param name="Edits">Account id to its in-progress edit.</param>
/// <param name="Helper">Whether the helper is out right now.</param>
/// <param name="SignedInSid">The kid on this computer, or null while the parent is signed in.</param>
/// <param name="FirstRunDismissed">True once the first-run parent questions have been put away.</param>
public sealed record YouthState(string? OpenId, IReadOnlyDictionary<string, YouthEdit> Edits,
    YouthHelperInfo Helper, string? SignedInSid, bool FirstRunDismissed)
{
    /// <summary>A fresh tab: helper Ready, nothing open, nothing signed in.</summary>
    public static YouthState Today { get; } = new(
        null, new Dictionary<string, YouthEdit>(), YouthHelperInfo.Ready, null, false);
}

/// <summary>Something the parent still needs to come to grips with. The checklist line and the
/// front-door banner both read the same one of these.</summary>
/// <param name="Met">True once the parent has done it.</param>
/// <param name="Text">The prompt as it reads without its Done/Still prefix.</param>
public sealed record YouthNeed(bool Met, string Text)
{
    /// <summary>The exact checklist line, prefix and all.</summary>
    public string Line => (Met ? "Done: " : "Still needed: ") + Text;
}

/// <summary>One Youth accounts-table line already turned into what the screen shows, so the
/// table's wording never gets built two places.</summary>
/// <param name="Id">Opaque account id</param>
/// <param name="Sid">The account's SID on the machine.</param>
/// <param name="Name">The account name shown in the line.</param>
/// <param name="Picked">True when the account is picked.</param>
/// <param name="Disabled">True when Windows has switched this account off.</param>
/// <param name="Tag">Trailing context, like whose work account it is, or null.</param>
public sealed record YouthAccountView(string Id, string? Sid, string Name, bool Picked, bool Disabled, string? Tag);

/// <summary>One platform the open account's table has a line for.</summary>
/// <param name="Id">Opaque account id</param>
/// <param name="Key">The key of the line.</param>
/// <param name="Platform">The platform named in the line.</param>
/// <param name="Label">The platform name shown.</param>
/// <param name="Ticked">True when the line is ticked.</param>
public sealed record YouthPlatformView(string Id, string Key, PlatformId Platform, string Label, bool Ticked);
