/*
 * Builds immutable view records for a control panel's session bar, lock rail row, navigation items
 * and notice row from service status and session data. Each `From` factory turns nullable input
 * plus a service-up flag into a hidden or default view when data is missing. Countdown helpers
 * subtract elapsed time from a polled remaining time, clamped at zero, so a held view keeps
 * ticking between polls. All customer-facing time and lock text is formatted by `CustomerCopy`.
 */
namespace TalbeRia.ControlPanel;

/// <summary>Session-bar model.</summary>
public sealed record SessionBarView {
    public bool Visible { get; init; }
    public bool YouthOnly { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Body { get; init; } = string.Empty;
    /// <summary>
    /// A snapshot taken at poll time; `TimeTextAfter` counts down from this value rather than from
    /// a live clock.
    /// </summary>
    public ulong RemainingMs { get; init; }
    public string TimeText { get; init; } = string.Empty;
    public string TimeTip { get; init; } = string.Empty;
    public string RelockLabel { get; init; } = "Relock now";
    /// <summary>
    /// The element id depends on scope, so Youth and general bars expose different relock targets.
    /// </summary>
    public string RelockId => YouthOnly ? "bar-youth-relock" : "bar-relock";
    public static SessionBarView Hidden { get; } = new();

    public static SessionBarView From(SessionInfo? session, bool serviceUp) {
        // A missing session or a stopped service gives the shared hidden view, whose
        // `TimeTextAfter` then returns an empty string.
        if (session == null || !serviceUp) return Hidden;
        var youth = session.Scope == SessionScope.YouthOnly;
        return new SessionBarView {
            Visible = true, YouthOnly = youth,
            Title = youth ? "Youth edits unlocked" : "Settings are unlocked",
            Body = youth
                ? "Changes to Youth profiles are open until the time runs out or you close this window. Every other protected setting stays locked."
                : "Protected changes are open until the time runs out or you close this window.",
            RemainingMs = session.RemainingMs,
            TimeText = CustomerCopy.Left(session.RemainingMs),
            TimeTip = youth ? "Time left for Youth edits" : "Time left in this unlock"
        };
    }

    /// <summary>The countdown text after <paramref name="elapsed"/>, so a held view keeps
    /// ticking between polls.</summary>
    public string TimeTextAfter(TimeSpan elapsed) {
        if (!Visible) return string.Empty;
        // Negative elapsed counts as zero, and the cast drops fractional milliseconds: with 90000
        // ms left, 30.5 s elapsed gives 59500 ms, and 120 s gives 0.
        var e = elapsed <= TimeSpan.Zero ? 0ul : (ulong)elapsed.TotalMilliseconds;
        return CustomerCopy.Left(e >= RemainingMs ? 0ul : RemainingMs - e);
    }
}

/// <summary>Unlock/lock rail row. Countable states keep a live remaining time.</summary>
public sealed record LockRowView {
    public const string Id = "rail-lock";
    public LockRowKind Kind { get; init; }
    public UnlockGlyph Glyph { get; init; }
    public bool Live { get; init; }
    public string Title { get; init; } = "Lock state unknown";
    public string Sub { get; init; } = "Waiting for the service";
    public ulong RemainingMs { get; init; }
    public bool Pressable { get; init; }

    public bool IsUnlockCard => Kind == LockRowKind.Unlocked;
    /// <summary>
    /// The `or` patterns bind inside `is`, so only Frozen, Unlocked and Waiting rows with positive
    /// time count down; Ready, Locked and NoLock never do.
    /// </summary>
    public bool Counts => RemainingMs > 0 && Kind is LockRowKind.Frozen or LockRowKind.Unlocked or LockRowKind.Waiting;

    /// <summary>The countdown line after <paramref name="elapsed"/>, so a held view keeps
    /// ticking between polls.</summary>
    public string SubAfter(TimeSpan elapsed) {
        // Rows that don't count down keep their fixed subtitle.
        if (!Counts) return Sub;
        var e = elapsed <= TimeSpan.Zero ? 0ul : (ulong)elapsed.TotalMilliseconds;
        var left = e >= RemainingMs ? 0ul : RemainingMs - e;
        // The default arm covers only Waiting, because `Counts` has already excluded every other
        // kind.
        return Kind switch {
            LockRowKind.Frozen => CustomerCopy.LockFrozenSub(left),
            LockRowKind.Unlocked => CustomerCopy.LockUnlockedSub(left),
            _ => CustomerCopy.LockWaitingSub(left)
        };
    }

    public static LockRowView From(ServiceStatus? status, bool serviceUp) {
        // The default view carries the "unknown" title and subtitle, with no live state and no
        // press action.
        if (!serviceUp || status == null) return new LockRowView();
        // The tier check comes first, so at tier 0 a freeze, session or wait is never shown.
        if (status.Tier <= 0) return new LockRowView { Kind = LockRowKind.NoLock, Glyph = UnlockGlyph.Unlock,
            Title = "Tier 0 · No lock", Sub = "Changes apply at once" };
        var tier = status.Tier;
        // The order of the following checks sets priority: freeze, then general session, then
        // waiting, then ready, then locked.
        if (status.SettingsFreeze || status.Lock == LockState.SettingsFreeze) {
            // When no freeze time is reported, the row shows static text and `Counts` stays false.
            var left = status.UlyssesRemainingMs ?? 0;
            return new LockRowView { Kind = LockRowKind.Frozen, Glyph = UnlockGlyph.Lock, Live = true,
                Title = CustomerCopy.LockRowTitle(tier, "Frozen"),
                Sub = left > 0 ? CustomerCopy.LockFrozenSub(left) : "Settings are frozen", RemainingMs = left };
        }
        var session = status.Session;
        // A Youth-only session is not treated as unlocked here; it falls through to the Locked row
        // with a Youth subtitle.
        if (session?.Scope == SessionScope.General)
            return new LockRowView { Kind = LockRowKind.Unlocked, Glyph = UnlockGlyph.Unlock, Live = true,
                Title = CustomerCopy.LockRowTitle(tier, "Unlocked"),
                Sub = CustomerCopy.LockUnlockedSub(session.RemainingMs), RemainingMs = session.RemainingMs };
        var wait = status.UnlockWait;
        if (wait?.Phase == WaitPhase.Waiting)
            return new LockRowView { Kind = LockRowKind.Waiting, Glyph = UnlockGlyph.Clock, Live = true,
                Title = CustomerCopy.LockRowTitle(tier, "Unlock requested"),
                Sub = CustomerCopy.LockWaitingSub(wait.RemainingMs), RemainingMs = wait.RemainingMs };
        // Activation is offered only when the wait is not still in its waiting phase.
        if (wait?.CanActivate == true)
            return new LockRowView { Kind = LockRowKind.Ready, Glyph = UnlockGlyph.Unlock, Live = true,
                Title = CustomerCopy.LockRowTitle(tier, "Unlock ready"), Sub = "Activate", Pressable = true };
        return new LockRowView { Kind = LockRowKind.Locked, Glyph = UnlockGlyph.Lock, Live = true,
            Title = CustomerCopy.LockRowTitle(tier, "Locked"),
            Sub = session?.Scope == SessionScope.YouthOnly ? "Youth edits unlocked" : "Unlock settings",
            Pressable = true };
    }
}

public sealed record NavItemView(PanelPage Page, string Id, string Label, bool Selected, string Flag);

/// <summary>Dismissible notice row model. Carries its content key so a dismissal can be
/// remembered per notice.</summary>
public sealed record NoticeView {
    public const string Id = "bar-notice";
    public const string ActionId = "bar-notice-action";

    public NoticeAction Action { get; init; }
    /// <summary>
    /// Any action other than opening the dashboard has no button text.
    /// </summary>
    public string ActionText =>
        Action == NoticeAction.OpenDashboard ? "Go to Dashboard" : string.Empty;

    public bool Visible { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Body { get; init; } = string.Empty;
    public NoticeSeverity Severity { get; init; }
    /// <summary>
    /// Joining title and body makes the dismissal key content-based, so changing either text
    /// produces a new key and the notice shows again.
    /// </summary>
    public string Key => Title + "\n" + Body;
    /// <summary>
    /// Shared default instance with `Visible` false.
    /// </summary>
    public static NoticeView Hidden { get; } = new();
}
