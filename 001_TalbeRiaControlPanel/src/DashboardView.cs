using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The dashboard like a person can read it, nothing but strings and flags.
/// The power cards, the raised-shields banner with its plain sentence, Ulysses
/// with its length buttons, the waiting card, the recent shield actions, the
/// first-run steps that are still needed, the subscription footer.
/// </summary>
public sealed partial record DashboardView : PageView
{
    /// <summary>One screen of rows on the dashboard's feed card.</summary>
    public const int FeedFirstScreen = 20;

    /// <summary>Under this many useful rows, the interface stops hiding rows by kind.</summary>
    public const int FeedFilterMinRows = 10;

    /// <summary>The dashboard with nothing to show.</summary>
    public static DashboardView Empty { get; } = new DashboardView();

    /// <summary>The window's explanation that appears under the wordmark, page by page.</summary>
    public string Subtitle { get; init; } = string.Empty;

    /// <summary>True when there is a subtitle to show.</summary>
    public bool HasSubtitle => Subtitle.Length > 0;

    /// <summary>The protection banner is shown.</summary>
    public bool ShowHero { get; init; }

    /// <summary>Which banner this is, the mark and colour are read off it.</summary>
    public BannerKind HeroKind { get; init; } = BannerKind.Checking;

    /// <summary>The banner's heading, "Active & Defending", "Shields Down", and so on.</summary>
    public string HeroTitle { get; init; } = string.Empty;

    /// <summary>The banner's sentence, always complete, always the whole truth.</summary>
    public string HeroLine { get; init; } = string.Empty;

    /// <summary>The colour the banner is drawn in.</summary>
    public HeroTone HeroTone { get; init; } = HeroTone.Muted;

    /// <summary>The round check of the mark is up, the banner means "active".</summary>
    public bool HeroCheck { get; init; }

    /// <summary>Activate is a real button right now (the interface adds the lock badge).</summary>
    public bool CanActivate { get; init; }

    /// <summary>Deactivate is a real button right now (the interface adds the lock badge).</summary>
    public bool CanDeactivate { get; init; }

    /// <summary>The lock badge beside a greyed Deactivate, <see langword="null"/> when none is needed.</summary>
    public LockBadgeView? DeactivateBadge { get; init; }

    /// <summary>
    /// The one thing that needs doing right now, with its own button, or
    /// <see langword="null"/> when nothing needs doing. Shown ahead of the rest of the
    /// banner, as its own amber panel.
    /// </summary>
    public AttentionView? Attention { get; init; }

    /// <summary><see cref="Attention"/> is non-<see langword="null"/>.</summary>
    public bool HasAttention => Attention is not null;

    /// <summary>The shield cards' lines.</summary>
    public Items<ShieldLineView> ShieldLines { get; init; } = Items<ShieldLineView>.None;

    /// <summary>The tier, 0, 1 or 2.</summary>
    public int TierNumber { get; init; }

    /// <summary>The tier's plain name.</summary>
    public string TierName { get; init; } = string.Empty;

    /// <summary>What holds a change on this tier, ending with a full stop.</summary>
    public string TierWhat { get; init; } = string.Empty;

    /// <summary>When a change into lower protection takes effect, or its no-go window.</summary>
    public string CommitWhen { get; init; } = string.Empty;

    /// <summary>Show an accountability-partner line (tier 2 only).</summary>
    public bool ShowPartner { get; init; }

    /// <summary>The partner's first name, or the clipped address, default "Your accountability partner".</summary>
    public string PartnerName { get; init; } = string.Empty;

    /// <summary>The partner's address clipped around the @.</summary>
    public string PartnerMasked { get; init; } = string.Empty;

    /// <summary>True when there is an address to show clipped.</summary>
    public bool HasPartnerMasked => PartnerMasked.Length > 0;

    /// <summary>A change of partner is on its way (see the state).</summary>
    public bool ShowPartnerPending => PartnerPendingText.Length > 0;

    /// <summary>The pending partner change's line.</summary>
    public string PartnerPendingText { get; init; } = string.Empty;

    /// <summary>The second line under it, who confirms (lower) or what happens next (stricter).</summary>
    public string PartnerPendingHelp { get; init; } = string.Empty;

    /// <summary>Ulysses, all of it, the length buttons included.</summary>
    public DashUlyssesView Ulysses { get; init; } = new();

    /// <summary>
    /// Everything that is on right now, rows of the "What is on right now" card.
    /// </summary>
    public Items<NowRowView> NowRows { get; init; } = Items<NowRowView>.None;

    /// <summary>At least one schedule exists.</summary>
    public bool HasSchedules { get; init; }

    /// <summary>
    /// The card says "Nothing else is on right now."
    /// </summary>
    public bool NowEmpty => NowRows.Count == 0 && !HasSchedules
                                               && Ulysses.State != DashUlyssesState.Sealed;

    /// <summary>Something here is still needed for the setup, <see cref="FirstSteps"/> is not empty there.</summary>
    public bool ShowFirstRun { get; init; }

    /// <summary>The first-run's opening sentence.</summary>
    public string FirstDesc { get; init; } = string.Empty;

    /// <summary>The setup's steps that are still open, from a real list.</summary>
    public Items<FirstStepView> FirstSteps { get; init; } = Items<FirstStepView>.None;

    /// <summary>The pending website request the user has to answer, <see langword="null"/> when there is none.</summary>
    public WaitingCardView? WebRequest { get; init; }

    /// <summary>The pending restore's card, <see langword="null"/> when there is nothing waiting.</summary>
    public WaitingCardView? RestorePending { get; init; }

    /// <summary>
    /// The recent shield actions, every page's worth of them, newest first.
    /// </summary>
    public IReadOnlyList<ShieldActionView> Actions { get; init; } = [];

    /// <summary><see cref="Actions"/> holds at least one record.</summary>
    public bool HasActions => Actions.Count > 0;

    /// <summary>The dashboard's "Recent shield actions" card has nothing to show.</summary>
    public bool FeedEmpty => Actions.Count == 0;

    /// <summary><see cref="Actions"/> as day groups, "Today" then "Yesterday" then the day itself.</summary>
    public Items<FeedDayView> FeedDays { get; init; } = Items<FeedDayView>.None;

    /// <summary>
    /// The same rows as a flat list, each carrying its day's label.
    /// </summary>
    public Items<FeedRowView> FeedRows { get; init; } = Items<FeedRowView>.None;

    /// <summary>
    /// The card's general sentence, one or many accounts. When only one account is
    /// shown, a sentence that says "on every account" names the wrong thing.
    /// </summary>
    public string FeedDesc
    {
        get
        {
            // Skip(1).Any() is true only with two or more distinct non-empty account keys. Rows
            // whose account was not recorded carry an empty key and never count. For keys "S-1",
            // "S-1" and "" there is one account, so the plain sentence is used.
            var accounts = FeedRows.Select(row => row.AccountKey)
                                         .Where(key => key.Length > 0)
                                         .Distinct(StringComparer.Ordinal)
                                         .Skip(1)
                                         .Any();
            return accounts
                ? "Everything your shields closed, on every account. It stays on this PC."
                : "Everything your shields closed. It stays on this PC.";
        }
    }

    /// <summary>There are rows behind the first screen.</summary>
    public bool HasOlderFeed => Actions.Count > FeedFirstScreen;

    /// <summary>How many days the history keeps, <see langword="null"/> while unknown.</summary>
    public int? FeedKeptDays { get; init; }

    /// <summary>
    /// "kept for N days", or the empty string while the history's limit is unknown.
    /// </summary>
    public string FeedKept
    {
        get
        {
            var days = FeedKeptDays;
            // Until the retention is known, the line is empty rather than showing a made-up
            // number.
            return days is int d ? CustomerCopy.DashFeedKept(d) : string.Empty;
        }
    }

    /// <summary>
    /// The dashboard shows activity and there is something in it.
    /// </summary>
    public bool CanClearActions { get; init; }

    /// <summary>"To clear" beside a greyed Clear activity, <see langword="null"/> when none is needed.</summary>
    public LockBadgeView? ClearBadge { get; init; }

    /// <summary>The status line under the card, normally empty.</summary>
    public string FeedNotice { get; init; } = string.Empty;

    /// <summary><see cref="FeedNotice"/> is non-empty.</summary>
    public bool HasFeedNotice => FeedNotice.Length > 0;

    /// <summary>The subscription footer's sentence.</summary>
    public string Subscription { get; init; } = string.Empty;

    /// <summary>
    /// <see cref="FeedDays"/> cut to the first <paramref name="rows"/> rows, the last
    /// day group cut where the rows run out.
    /// </summary>
    public Items<FeedDayView> FeedDaysFirst(int rows)
    {
        // Takes whole day groups until the row budget runs out, then cuts the last group. For
        // groups of 15 and 10 rows and a budget of 20, the first group is kept whole and the
        // second keeps 5. A budget of zero or less gives no groups.
        var left = rows;
        var kept = new List<FeedDayView>();
        foreach (var day in FeedDays)
        {
            if (left <= 0)
            {
                break;
            }
            var take = day.Rows.Take(left).ToList();
            left -= take.Count;
            // A group that survives uncut is reused as it is. Only a cut group is copied with the
            // shorter row list.
            kept.Add(take.Count == day.Rows.Count ? day : day with { Rows = new(take) });
        }
        return new(kept);
    }

    /// <summary>
    /// The dashboard from a snapshot, using the snapshot's time and time zone and the
    /// current culture.
    /// </summary>
    /// <param name="snapshot">The service snapshot from the last refresh.</param>
    public static DashboardView From(PanelSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        // The snapshot's own time and zone are used, so the day labels and remainders match the
        // moment the service reported.
        return From(snapshot, new(snapshot.Now, snapshot.Zone, CultureInfo.CurrentCulture));
    }

    /// <summary>The dashboard from a snapshot and an explicit clock (for tests).</summary>
    /// <param name="snapshot">The service snapshot from the last refresh.</param>
    /// <param name="clock">The day labels' clock, the same one as <paramref name="snapshot"/>.</param>
    public static DashboardView From(PanelSnapshot snapshot, DashboardClock clock)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(clock);
        var kind = snapshot.Display.Kind;
        var status = snapshot.Status;
        // Cards are built only with a status and pages to show. Otherwise the empty view is the
        // base, and only the banner and feed fields below are laid over it.
        var page = status is not null && snapshot.ShowPages
                       ? Cards(status, snapshot, clock)
                       : Empty;
        var showHero = snapshot.ShowPages || snapshot.ShowDisconnected;
        // HeroKind and HeroTone are set even when the banner is hidden. Title, line and attention
        // are filled only when it shows. A license gap's attention always beats the Youth
        // attention, and the Youth attention is looked at only while pages show.
        return page with
        {
            ShowPages = snapshot.ShowPages,
            ShowDisconnected = snapshot.ShowDisconnected,
            ServiceNotice = snapshot.ServiceNotice,
            Subtitle = snapshot.ShowPages ? "What TalbeRia is doing on this PC right now." : string.Empty,
            ShowHero = showHero,
            HeroKind = kind,
            HeroTitle = showHero ? TitleFor(kind) : string.Empty,
            HeroLine = showHero ? BodyFor(kind) : string.Empty,
            HeroTone = ToneFor(kind),
            HeroCheck = kind is BannerKind.Active or BannerKind.LicenseGap
                                           or BannerKind.ReviewDown or BannerKind.Reconnecting,
            Attention = showHero
                            ? kind == BannerKind.LicenseGap
                                  ? AttentionFor(kind)
                                  : YouthAttentionFor(snapshot.ShowPages ? snapshot.Status : null) ?? AttentionFor(kind)
                            : null,
            Actions = snapshot.Actions,
            FeedRows = snapshot.ShowPages ? BuildRows(snapshot.Actions, clock) : Items<FeedRowView>.None,
            FeedDays = snapshot.ShowPages ? BuildFeed(snapshot.Actions, clock) : Items<FeedDayView>.None,
            CanClearActions = snapshot.ShowPages && snapshot.Actions.Count > 0,
            FeedNotice = snapshot.FeedNotice,
        };
    }

    /// <summary>The dashboard for a status and a banner kind, with its heading replaced when one is given.</summary>
    /// <param name="status">The service status.</param>
    /// <param name="kind">Which banner to draw.</param>
    /// <param name="heroTitle">The banner's heading, empty to keep the kind's own.</param>
    public static DashboardView From(ServiceStatus status, BannerKind kind, string heroTitle)
    {
        ArgumentNullException.ThrowIfNull(status);
        ArgumentNullException.ThrowIfNull(heroTitle);
        var snapshot = new PanelSnapshot
        {
            HasRefreshed = true,
            PipeUp = true,
            Status = status,
            Display = DisplayFor(kind),
        };
        // The made-up snapshot is read with the current clock. An empty heroTitle keeps the kind's
        // own heading.
        var view = From(snapshot, DashboardClock.Current);
        return heroTitle.Length > 0 ? view with { HeroTitle = heroTitle } : view;
    }

    /// <summary>The banner's heading for a kind.</summary>
    /// <param name="kind">The banner.</param>
    public static string TitleFor(BannerKind kind) => kind switch
    {
        BannerKind.Active => "ACTIVE & DEFENDING",
        BannerKind.Reconnecting => "ACTIVE: VISUAL REVIEW RECONNECTING",
        BannerKind.ReviewDown => "ACTIVE: VISUAL REVIEW DOWN",
        BannerKind.LicenseGap => "ACTIVE: LICENSE NEEDED",
        BannerKind.KeptOffline => "TALBERIA CAN'T REACH THE INTERNET",
        BannerKind.ShieldsDown => "SHIELDS DOWN",
        BannerKind.NotRunning => "TalbeRia is not running",
        _ => "CHECKING YOUR SHIELDS",
    };

    /// <summary>The banner's sentence for a kind, plain and true.</summary>
    /// <param name="kind">The banner.</param>
    public static string BodyFor(BannerKind kind) => kind switch
    {
        BannerKind.Active => "TalbeRia is actively helping you maintain your focus and healthy habits.",
        BannerKind.Reconnecting => "Shields are up, and local safeguards are still running. Visual review will resume when the connection returns.",
        BannerKind.ReviewDown => "Visual review is down. Local safeguards are still running.",
        BannerKind.LicenseGap => "Sign in to restore visual review. Local safeguards are still running.",
        BannerKind.KeptOffline => "Something on this computer is keeping TalbeRia offline, like a firewall or a network setting. Let TalbeRia through the firewall, or undo the setting. With a commitment on, this can be reported.",
        BannerKind.ShieldsDown => "Monitoring is off. Nothing is checked or closed until you activate.",
        BannerKind.NotRunning => "Local safeguards are still running. Your shields show here again when the service is back.",
        _ => "Connecting to the local service and checking whether shields are raised.",
    };

    /// <summary>
    /// The banner's attention action for a kind, <see langword="null"/> when the
    /// sentence is the whole of what there is to do. The license gap's action is the
    /// account action.
    /// </summary>
    /// <param name="kind">The banner.</param>
    public static AttentionView? AttentionFor(BannerKind kind) => kind switch
    {
        BannerKind.Reconnecting => new(
            "Check that this PC is online. Visual review resumes on its own.",
            HeroTone.Gold,
            "", null),
        BannerKind.ReviewDown => new(
            "Nothing is needed from you. Visual review comes back on its own.",
            HeroTone.Danger,
            "", null),
        BannerKind.LicenseGap => new(
            "Sign in on the Account page.",
            HeroTone.Danger,
            "Open Account", PanelPage.Account),
        _ => null,
    };

    /// <summary>
    /// The Youth attention turn for an armed profile whose accounts differ from
    /// this PC, one profile with an account that is not there, armed on another
    /// device, or a non-blocking offer from an old device. Quiet
    /// natural-language copy, in the hero's amber panel.
    /// </summary>
    /// <param name="status">The snapshot's status, <see langword="null"/> when there is none.</param>
    public static AttentionView? YouthAttentionFor(ServiceStatus? status)
    {
        if (status is null)
        {
            return null;
        }
        var text = status.YouthMissing.Count > 0
                       ? "A Youth profile names an account that isn't available on " +
                         "this PC. Pick the child's account again."
                       : status.YouthNoProfile
                           ? "Youth is armed, but this PC has no armed profile. " +
                             "Make a new profile for the child's account."
                           : status.YouthOffered
                               ? "The device that used this place before had Youth Shields on. " +
                                 "Set them up on this PC, or turn them off."
                               : null;
        return text is null ? null : new(text, HeroTone.Gold, "Open Youth", PanelPage.Youth);
    }

    /// <summary>The enabled categories by their plain names, in the shield card's order.</summary>
    /// <param name="scopes">The flags.</param>
    public static IReadOnlyList<string> CategoryNames(ScopeFlags scopes)
    {
        ArgumentNullException.ThrowIfNull(scopes);
        var names = new List<string>(7);
        AddIf(names, scopes.News, "News");
        AddIf(names, scopes.Shopping, "Shopping");
        AddIf(names, scopes.Finance, "Finance");
        AddIf(names, scopes.Video, "Video");
        AddIf(names, scopes.Forums, "Forums");
        AddIf(names, scopes.Gaming, "Gaming");
        AddIf(names, scopes.SocialMedia, "Social media");
        return names;
    }

    /// <summary>The enabled platform blocks by their plain names, in the shield card's order.</summary>
    /// <param name="platforms">The flags.</param>
    public static IReadOnlyList<string> PlatformNames(PlatformFlags platforms)
    {
        ArgumentNullException.ThrowIfNull(platforms);
        var names = new List<string>(7);
        AddIf(names, platforms.X, "X");
        AddIf(names, platforms.Facebook, "Facebook");
        AddIf(names, platforms.Instagram, "Instagram");
        AddIf(names, platforms.Reddit, "Reddit");
        AddIf(names, platforms.Tiktok, "TikTok");
        AddIf(names, platforms.Youtube, "YouTube");
        AddIf(names, platforms.Linkedin, "LinkedIn");
        return names;
    }

    /// <summary>
    /// The recent shield actions sorted into dashboard/activity day groups, today
    /// and the day before named as such, older days by their date.
    /// </summary>
    /// <param name="actions">The records.</param>
    /// <param name="clock">Today, the days back, the time, and the culture.</param>
    public static Items<FeedDayView> BuildFeed(IReadOnlyList<ShieldActionView> actions, DashboardClock clock) =>
        ActivityFilter.Group(BuildRows(actions, clock));

    /// <summary>
    /// Keyed by reference for the list, zone and culture, and by the day text for today. The row
    /// times come from each record's own instant, so the current time of day is not part of the
    /// key.
    /// </summary>
    private sealed record RowCache(IReadOnlyList<ShieldActionView> Actions, string Today, TimeZoneInfo Zone,
                                   CultureInfo Culture, Items<FeedRowView> Rows);

    /// <summary>
    /// Each thread keeps its own single last result, so there is no locking, and a call on one
    /// thread never sees or replaces another thread's rows.
    /// </summary>
    [ThreadStatic]
    private static RowCache? lastRows;

    /// <summary>
    /// The recent shield actions as rows, newest first, labeled and cut to the
    /// shield tags and reasons the customer sees.
    /// </summary>
    /// <param name="actions">The records.</param>
    /// <param name="clock">Today, the days back, the time, and the culture.</param>
    public static Items<FeedRowView> BuildRows(IReadOnlyList<ShieldActionView> actions, DashboardClock clock)
    {
        ArgumentNullException.ThrowIfNull(actions);
        ArgumentNullException.ThrowIfNull(clock);
        var today = clock.Day(clock.Now);
        var cached = lastRows;
        // The cache answers only for the very same list instance, under the same zone and culture
        // objects, on the same "today". A list changed in place between calls gets its old rows
        // back, so callers pass a new list when the records change. A new day misses the cache, so
        // "Today" and "Yesterday" move on at midnight even when the list is unchanged.
        if (cached is not null && ReferenceEquals(cached.Actions, actions) && cached.Today == today
                               && ReferenceEquals(cached.Zone, clock.Zone)
                               && ReferenceEquals(cached.Culture, clock.Culture))
        {
            return cached.Rows;
        }
        var yesterday = clock.Day(clock.Now.AddDays(-1));
        var rows = new List<FeedRowView>(actions.Count);
        foreach (var action in actions)
        {
            // AtMs is milliseconds since the Unix epoch. The clock turns that instant into its own
            // zone's day and time.
            var moment = DateTimeOffset.FromUnixTimeMilliseconds(action.AtMs);
            var day = clock.Day(moment);
            // Days are compared as the clock's day strings. Anything older than yesterday keeps
            // that string as its label.
            var label = day == today ? "Today" : day == yesterday ? "Yesterday" : day;
            rows.Add(Row(action, clock.Time(moment), label));
        }
        var result = new Items<FeedRowView>(rows);
        lastRows = new(actions, today, clock.Zone, clock.Culture, result);
        return result;
    }

    private static FeedRowView Row(ShieldActionView action, string time, string day)
    {
        var (tag, orange) = ShieldTag(action.Shield);
        // Only the exact title "Unknown Window" gets the generic wording. Any other title, even an
        // empty one, goes through the closed-window sentence.
        var label = action.Title == "Unknown Window" ? "A window closed" : CustomerCopy.DashFeedClosed(action.Title);
        // "sure" shows a percentage only when one was recorded. A "sure" row without a percentage,
        // or any other confidence value, shows nothing.
        var score = action.Confidence switch
        {
            "sure" when action.ScorePercent is { } pct => CustomerCopy.DashFeedSure(pct),
            "local_rule" => "Local rule",
            _ => string.Empty,
        };
        // With no recorded account, the kind, Windows user name and key are blanked and the name
        // says so. The empty key keeps such rows out of the account count in FeedDesc.
        var accounted = action.AccountKind != ActivityAccountKind.NotRecorded;
        var checkableName = accounted && action.AccountName.Length > 0
                                ? action.AccountName
                                : "Account not recorded";
        var accountKind = accounted ? KindWords(action.AccountKind) : string.Empty;
        var windowsUserName = accounted ? action.WindowsUserName : string.Empty;
        return new(time, label, action.Note, tag, orange, score)
        {
            Day = day,
            ShieldKey = action.Shield,
            AccountKey = accounted ? action.AccountSid : string.Empty,
            AccountName = checkableName,
            AccountKind = accountKind,
            WindowsUserName = windowsUserName,
            SearchText = ActivityText.Fold(string.Join(
                ' ', label, checkableName, accountKind, windowsUserName, tag, score, action.Note)),
            AutomationName = CustomerCopy.DashFeedRowName(
                time, day, label, checkableName, accountKind, tag, score, action.Note),
        };
    }

    /// <summary>The plain account kind wording for one recorded row.</summary>
    /// <param name="kind">The account's recorded type.</param>
    private static string KindWords(ActivityAccountKind kind) => kind switch
    {
        ActivityAccountKind.Administrator => "Administrator",
        ActivityAccountKind.Standard => "Standard account",
        ActivityAccountKind.Youth => "Youth account",
        _ => string.Empty,
    };

    /// <summary>
    /// The tag a shield gets in the dashboard's feed and whether it is drawn orange;
    /// a name that is not one of the known shields is shown as it is.
    /// </summary>
    internal static (string Tag, bool Orange) ShieldTag(string shield) => shield switch
    {
        "Pornography" => ("Pornography Shield", true),
        "Early Intent" => ("Early Intent Shield", true),
        "Distraction" => ("Distraction Shield", false),
        "Local Guard" => ("Platform block", false),
        "Youth" => ("Youth Shield", false),
        "Hidden screen" => ("Hidden screen", false),
        _ => (shield, false),
    };

    private static DashboardView Cards(ServiceStatus status, PanelSnapshot snapshot, DashboardClock clock)
    {
        // A tier outside 0 to 2 is shown as the nearest end. The badge below still reads the raw
        // tier.
        var tier = Math.Clamp(status.Tier, 0, 2);
        // Integer division, so any part of a minute is dropped. 90,000 ms gives 1 minute, and
        // anything under 60,000 ms gives 0, which reads as no delay at all.
        var delayMinutes = status.DelayMs / 60000ul;
        var hasPartner = !string.IsNullOrEmpty(status.PartnerName);
        // Steps are built only where the first-run applies to the dashboard. Elsewhere the list
        // stays empty, which also hides the card.
        var firstSteps = snapshot.ShowsFirstRun(PanelPage.Dashboard) ? FirstStepsFor(tier, snapshot.FirstRunVisited) : Items<FirstStepView>.None;
        return new DashboardView
        {
            CanActivate = !status.Monitoring,
            CanDeactivate = status.Monitoring,
            DeactivateBadge = status.Monitoring ? Badge(status, "Protected", clock) : null,
            ShieldLines = ShieldLinesFor(status),
            TierNumber = tier,
            TierName = CustomerCopy.Tier(tier),
            TierWhat = tier switch
            {
                0 => "Nothing is locked. Every setting can be changed freely.",
                2 => "The master password opens this panel. Protected changes need a code from your partner.",
                _ => delayMinutes > 0ul
                         ? CustomerCopy.DashTier1DelayWhat(delayMinutes)
                         : "The master password opens this panel and unlocks settings.",
            },
            CommitWhen = Holds.When(status, clock.Now, clock.Zone),
            ShowPartner = tier == 2,
            PartnerName = hasPartner
                              ? status.PartnerName!
                              : status.PartnerMasked is { } masked
                                  ? EmailMask.Of(masked)
                                  : "Your accountability partner",
            PartnerMasked = hasPartner ? EmailMask.Of(status.PartnerMasked) : string.Empty,
            // A pending change to confirm text, then what happens when it lands,
            // with delay remaining if the row says so (spoken in the service).
            PartnerPendingText = status.PartnerPending is { } pending
                                     ? CustomerCopy.DashPartnerPending(pending.Name, pending.State)
                                     : string.Empty,
            PartnerPendingHelp = status.PartnerPending is { } change
                                     ? CustomerCopy.DashPartnerPendingHelp(change.TierOnConfirm, status.PartnerSaved, change.State)
                                     : string.Empty,
            Ulysses = UlyssesFor(status, clock),
            NowRows = NowRowsFor(status, clock),
            HasSchedules = status.Schedules.Count > 0,
            // The first-run card shows while a step on a page the user hasn't been to is left.
            ShowFirstRun = firstSteps.Count > 0,
            FirstDesc = tier == 0
                            ? "Start here: use this PC for a few days at Tier 0 and learn how the shields feel. Then make the commitment firmer."
                            : "Use this PC for a few days and learn how the shields feel. These are good next steps.",
            FirstSteps = firstSteps,
            WebRequest = status.WebRequests.Count > 0
                             ? WaitingCardView.For(
                                   status.WebRequests[0],
                                   Badge(status, "Protected", clock),
                                   clock,
                                   status.DelayMs) with
                             {
                                 ButtonsEnabled = !snapshot.WaitingAnswering,
                             }
                             : null,
            RestorePending = status.RestorePending is { } restore
                                 ? WaitingCardView.For(restore, Badge(status, "Protected", clock)) with
                                       {
                                           ButtonsEnabled = !snapshot.WaitingAnswering,
                                       }
                                 : null,
            // The card's own Clear button answers the same gesture the badge opens, so
            // it says "To clear" as a badge when Clear activity is closed
            ClearBadge = Badge(status, "To clear", clock),
            Subscription = SubscriptionLine(status),
        };
    }

    /// <summary>
    /// The lock badge beside a control that is right now refused by a lock, or
    /// <see langword="null"/> when there is nothing to ask for.
    /// </summary>
    /// <remarks>
    /// Two families:
    /// <list type="bullet">
    /// <item><description>
    /// A locked general session with nothing frozen: the badge says what the
    /// control does once it is open ("To clear", ...) and its tip names what
    /// unlocks it.
    /// </description></item>
    /// <item><description>
    /// Settings frozen (Ulysses or an Always-Strict schedule): the badge is a plain
    /// "Frozen" and its tip names the time from the service's own freeze
    /// remainder when there is one, otherwise from the locked hours' end.
    /// </description></item>
    /// </list>
    /// </remarks>
    /// <param name="status">The current contract.</param>
    /// <param name="direction">What the control does once it is open, "To clear" and the rest.</param>
    /// <param name="clock">The clock that computed the snapshot.</param>
    public static LockBadgeView? Badge(ServiceStatus status, string direction, DashboardClock clock)
    {
        ArgumentNullException.ThrowIfNull(status);
        ArgumentNullException.ThrowIfNull(direction);
        ArgumentNullException.ThrowIfNull(clock);
        // Order matters here. Tier 0 never badges, even when frozen. A freeze badges as "Frozen"
        // even while a general session is open. Only after both checks does the open session
        // remove the badge.
        if (status.Tier == 0)
        {
            return null; // Tier 0: no lock, the control is honest as it is
        }
        if (IsFrozen(status))
        {
            var until = FrozenUntil(status, clock);
            return new(
                "Frozen",
                until is { } end ? CustomerCopy.ShieldsBadgeFrozenTip(clock.When(end)) : "Refused while settings are frozen.",
                Frozen: true);
        }
        return status.GeneralSessionOpen
                   ? null
                   : new(direction, CustomerCopy.ShieldsBadgeTip(Need(status)), Frozen: false);
    }

    /// <summary>What unlocks the general lock, written into the badges' tips.</summary>
    /// <param name="status">The current contract.</param>
    public static string Need(ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        // A partner-code lock takes precedence over any delay, so the tip never names the wait
        // while a code is required.
        if (status.PartnerCodeOnly)
        {
            return string.IsNullOrEmpty(status.PartnerName)
                       ? "a code from your accountability partner"
                       : CustomerCopy.ShieldsNeedPartner(status.PartnerName);
        }
        // Same whole-minute rounding as the tier line. Under a minute of delay, the badge asks for
        // the master password instead of a wait.
        var minutes = status.DelayMs / 60000ul;
        return minutes > 0ul ? CustomerCopy.ShieldsNeedDelay(minutes) : "your master password";
    }

    /// <summary>A hard freeze is held, Ulysses or an Always-Strict schedule.</summary>
    /// <param name="status">The current contract.</param>
    public static bool IsFrozen(ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        // Either the lock state or the separate freeze flag is enough to count as frozen.
        return status.Lock == LockState.SettingsFreeze || status.SettingsFreeze;
    }

    /// <summary>
    /// The instant the freeze ends: the service's own freeze remainder when there is
    /// one (<paramref name="clock"/>'s "now" is the clock that computed the snapshot,
    /// so the same remainder lands on the same instant here), otherwise the locked
    /// hours' end, otherwise <see langword="null"/>.
    /// </summary>
    private static DateTimeOffset? FrozenUntil(ServiceStatus status, DashboardClock clock)
    {
        // The Ulysses remainder wins over the locked hours whenever both hold. Adding it to the
        // snapshot's own "now" gives the end instant the service meant.
        if (status.UlyssesRemainingMs is { } remaining)
        {
            return clock.Now.AddMilliseconds(remaining);
        }
        return Holds.LockedUntil(status, clock.Now);
    }

    /// <summary>True for a schedule hold (the freeze and nothing else).</summary>
    /// <param name="status">The status.</param>
    private static bool HeldByLockedHours(ServiceStatus status) =>
        IsFrozen(status) && status.UlyssesRemainingMs is null && status.Schedules.Any(s => s.Strict);

    private static Items<ShieldLineView> ShieldLinesFor(ServiceStatus status)
    {
        var platforms = BlockedPlatforms(status);
        // Youth counts as armed through the global flag or through any single armed profile.
        var youth = status.YouthArmed || status.Youth.Any(profile => profile.Armed);
        var (distractionTag, distractionOn) = DistractionTag(status);
        return new(
        [
            new("dash-shield-porn", "Pornography Shield", "Always on", true, "card-porn"),
        new("dash-shield-early", "Early Intent Shield", OnOff(status.Shields.EarlyIntent), status.Shields.EarlyIntent, "card-ei"),
            new("dash-shield-distraction", "Distraction Shield", distractionTag, distractionOn, "card-di"),
            new("dash-shield-youth", "Youth Shields", youth ? "Armed" : "None armed", youth, "card-youth"),
        new("dash-shield-platforms", "Platform blocks", Count(platforms), platforms > 0, "card-plat"),
        ]);
    }

    /// <summary>
    /// The Distraction Shield card's tag: "Off" under the Youth shield, "Keep me
    /// productive" while the plain strong version is on, which supersedes the
    /// categories entirely, otherwise a count of the categories the user may be
    /// blocked from today (their own union everyone's).
    /// </summary>
    /// <param name="status">The status.</param>
    public static (string Tag, bool Enabled) DistractionTag(ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        // The Youth shield forces this card to "Off" even when the strong Distraction setting is
        // on, so this check must stay first.
        if (status.Shields.Youth)
        {
            return ("Off", false);
        }
        if (status.Shields.Distraction)
        {
            return ("Keep me productive", true);
        }
        var count = CategoriesInForce(status);
        return count > 0
                   ? (CustomerCopy.DashTagCategoriesCount(count), true)
                   : ("Off", false);
    }

    /// <summary>
    /// A platform set both by the user and by enforcement is counted once. Every PlatformId is
    /// tested a single time.
    /// </summary>
    private static int BlockedPlatforms(ServiceStatus status) => Enum.GetValues<PlatformId>()
                                                                       .Count(id => status.Platforms.Has(id)
                                                                                        || status.Enforced.Platforms.Has(id));

    /// <summary>Distinct categories the user may be blocked from today: their own union everyone's.</summary>
    private static int CategoriesInForce(ServiceStatus status) => SchedulesView.ScopeNames.Count(scope =>
        status.Scopes.Has(scope.Scope) || status.Enforced.Scopes.Has(scope.Scope));

    private static DashUlyssesView UlyssesFor(ServiceStatus status, DashboardClock clock)
    {
        // Checked in this order: a running Ulysses remainder, then a freeze from elsewhere, then
        // the idle card. While paused, the chip stops ticking and the headline gives no end time.
        if (status.UlyssesRemainingMs is { } remaining)
        {
            return new()
            {
                State = DashUlyssesState.Sealed,
                Tag = "Sealed",
                Headline = status.UlyssesPaused
                               ? "Paused while this PC is offline"
                               : CustomerCopy.DashUlyssesEnds(clock.When(clock.Now.AddMilliseconds(remaining))),
                Body = "Settings are frozen until it ends. Nobody can loosen them, you included.",
                Chip = Chip(remaining, ticking: !status.UlyssesPaused, gold: true, Glyph.Lock),
                Paused = status.UlyssesPaused,
                CanExtend = true,
            };
        }
        if (IsFrozen(status))
        {
            return new()
            {
                State = DashUlyssesState.HeldBySchedule,
                Tag = "Frozen",
                Headline = Holds.LockedUntil(status, clock.Now) is { } end
                               ? CustomerCopy.DashUlyssesLockedUntil(clock.When(end))
                               : "Locked by your locked hours",
                Body = "Your locked hours already hold your settings, so nothing can " +
                       "be loosened right now. To hold them past your locked hours, " +
                       "start a contract on the Commitment page.",
            };
        }
        return new()
        {
            Body = "Choose a length. Until it ends, nobody can loosen your settings, not even you.",
            CanStart = true,
        };
    }

    private static Items<NowRowView> NowRowsFor(ServiceStatus status, DashboardClock clock)
    {
        var rows = new List<NowRowView>();
        // This row appears only for a freeze held by locked hours whose end can be worked out. A
        // Ulysses freeze shows on the Ulysses card instead.
        if (HeldByLockedHours(status) && Holds.LockedUntil(status, clock.Now) is { } lockedEnd)
        {
            // A locked-hours end already past becomes 0 rather than a negative span, which ulong
            // cannot hold.
            var remaining = lockedEnd <= clock.Now ? 0ul : (ulong)(lockedEnd - clock.Now).TotalMilliseconds;
            rows.Add(new(
                NowKind.LockedHours, "dash-now-locked", Glyph.Lock,
                "Locked hours", CustomerCopy.DashNowLockedDetail(clock.When(lockedEnd)),
                Chip(remaining, ticking: true, gold: true, Glyph.Lock)));
        }
        foreach (var profile in status.Youth.Where(profile => profile.Armed))
        {
            // The profile id keeps the automation key unique when several profiles are armed.
            rows.Add(new(
                NowKind.Youth, "dash-now-youth-" + profile.Id, Glyph.People,
                CustomerCopy.DashNowYouthTitle(YouthView.NameOf(profile, null)),
                CustomerCopy.DashNowYouthDetail(CustomerCopy.DashJoinAnd(YouthView.AccountParts(profile.Accounts, status))),
                Tag: "Armed"));
        }
        // Only a general session is listed here. Sessions of any other scope add no row.
        if (status.Session is { Scope: SessionScope.General } session)
        {
            rows.Add(new(
                NowKind.Session, "dash-now-session", Glyph.Unlock,
                "Settings unlocked",
                "Protected changes are open. They lock again when the time runs out or this window closes.",
                Chip(session.RemainingMs, ticking: true, gold: true, Glyph.Unlock)));
        }
        if (status.UnlockWait is { } wait)
        {
            // Any other phase adds no row.
            switch (wait.Phase)
            {
                case WaitPhase.Waiting:
                    // While paused, the chip stops and the detail gives no clock time, because the
                    // end cannot be known.
                    rows.Add(new(
                        NowKind.Wait, "dash-now-wait", Glyph.Clock,
                        "Unlock requested",
                        wait.Paused
                            ? "The wait is paused while this PC is offline. Nothing has changed yet."
                            : CustomerCopy.DashNowWaitDetail(clock.Time(clock.Now.AddMilliseconds(wait.RemainingMs))),
                        Chip(wait.RemainingMs, ticking: !wait.Paused, gold: true, Glyph.Clock)));
                    break;
                case WaitPhase.Ready:
                    rows.Add(new(
                        NowKind.Ready, "dash-now-ready", Glyph.Unlock,
                        "Unlock ready", "The wait is over. Activate to open protected settings.",
                        HasButton: true, ButtonEnabled: wait.CanActivate));
                    break;
                case WaitPhase.Lapsed:
                    rows.Add(new(
                        NowKind.Lapsed, "dash-now-lapsed", Glyph.Clock,
                        "Unlock wait lapsed", CustomerCopy.UnlockWaitText(wait)));
                    break;
            }
        }
        return new(rows);
    }

    private static ChipView Chip(ulong remainingMs, bool ticking, bool gold, string glyph) =>
        new(CustomerCopy.Left(remainingMs), remainingMs, ticking, gold, glyph);

    /// <summary>
    /// The steps stay in this fixed order, minus those whose page has been visited. With no pages
    /// visited, all four show.
    /// </summary>
    private static Items<FirstStepView> FirstStepsFor(int tier, IReadOnlyList<PanelPage> visited) => new(new FirstStepView[]
    {
        new(
            "dash-step-shields", "See what each shield does",
            "Adjust sensitivity, distraction categories and platform blocks.",
            "Open Shields", PanelPage.Shields),
        new(
            "dash-step-commitment", tier == 0 ? "Raise your tier when you are ready" : "Review your commitment",
            tier == 0
                ? "A password, a wait, or an accountability partner stands between you and a change that lowers your protection."
                : "Check the tier, the delay, and who gets told.",
            "Open Commitment", PanelPage.Commitment),
        new(
            "dash-step-schedules", "Put a shield on a clock",
            "Early Intent Shield after 7:00 PM, Distraction Shield on workdays, whatever fits your house.",
            "Open Schedules", PanelPage.Schedules),
        new(
            "dash-step-youth", "Cover a child's account",
            "Youth profiles are added after setup. They need Tier 1 or higher.",
            "Open Youth", PanelPage.Youth),
    }.Where(step => !visited.Contains(step.Opens)));

    /// <summary>
    /// Only the license-gap health changes this line. Every other health reads as signed in.
    /// </summary>
    private static string SubscriptionLine(ServiceStatus status) =>
        status.Health == Health.LicenseGap
            ? "Sign in to restore visual review."
            : "This PC is signed in.";

    private static DisplayState DisplayFor(BannerKind kind) => kind switch
    {
        BannerKind.NotRunning => DisplayComputer.NotRunning,
        BannerKind.Active => DisplayComputer.Active,
        BannerKind.Reconnecting => DisplayComputer.Reconnecting,
        BannerKind.ReviewDown => DisplayComputer.ReviewDown,
        BannerKind.LicenseGap => DisplayComputer.LicenseGap,
        BannerKind.KeptOffline => DisplayComputer.KeptOffline,
        BannerKind.ShieldsDown => DisplayComputer.ShieldsDown,
        _ => DisplayComputer.Checking,
    };

    /// <summary>
    /// Kinds with no tone of their own, including the checking state, are drawn muted.
    /// </summary>
    private static HeroTone ToneFor(BannerKind kind) => kind switch
    {
        BannerKind.Active => HeroTone.Emerald,
        BannerKind.Reconnecting => HeroTone.Gold,
        BannerKind.ReviewDown or BannerKind.LicenseGap or BannerKind.KeptOffline or BannerKind.ShieldsDown => HeroTone.Danger,
        _ => HeroTone.Muted,
    };

    private static string OnOff(bool on) => on ? "On" : "Off";

    /// <summary>
    /// Zero or a negative count reads "None" rather than a count.
    /// </summary>
    private static string Count(int count) => count <= 0 ? "None" : CustomerCopy.DashTagCountOn(count);

    private static void AddIf(List<string> list, bool on, string name)
    {
        if (on)
        {
            list.Add(name);
        }
    }
}
