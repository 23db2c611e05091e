namespace TalbeRia.ControlPanel;

/// <summary>
/// Everything the shell decides before it touches the WebView: the left-rail
/// indicators, the navigation and the one message, with its severity. Pure, so
/// what the customer reads is provable under <c>dotnet test</c> rather than only
/// by launching the panel.
/// </summary>
public sealed record ShellView
{
    /// <summary>
    /// Page decides which nav item is marked current.
    /// </summary>
    public PanelPage Page { get; init; }

    /// <summary>
    /// These defaults describe the checking state shown before any status arrives. The banner and
    /// notice texts match so the rail and the notice read the same while checking.
    /// </summary>
    public string Badge { get; init; } = "CHECKING";
    public Tone Tone { get; init; } = Tone.Gold;
    public PillTone Pill { get; init; } = PillTone.Neutral;
    public BannerKind Kind { get; init; } = BannerKind.Checking;
    public string BannerTitle { get; init; } = "CHECKING YOUR SHIELDS";
    public string BannerBody { get; init; }
        = "Connecting to the local service and checking whether shields are raised.";
    public bool ShowBanner { get; init; } = true;

    public string NoticeTitle { get; init; } = "CHECKING YOUR SHIELDS";
    public string NoticeBody { get; init; }
        = "Connecting to the local service and checking whether shields are raised.";
    public Tone NoticeTone { get; init; } = Tone.Gold;

    /// <summary>
    /// Up while pages are served and the service reports first run.
    /// </summary>
    public bool ShowWizard { get; init; }

    /// <summary>
    /// Whether the sending wizard stays up: it is shown, or it was up and
    /// sending is not possible.
    /// </summary>
    public bool WizardStays(bool wasUp) => ShowWizard || (wasUp && !CanSend);

    /// <summary>
    /// Whether a wizard that was up comes down now.
    /// </summary>
    public bool WizardEnds(bool wasUp) => wasUp && !WizardStays(wasUp);

    /// <summary>
    /// Whether pages are being served, so a send can go through.
    /// </summary>
    public bool CanSend { get; init; }

    public bool Monitoring { get; init; }

    public string ActivateLabel { get; init; } = "Activate";
    public bool HasSession { get; init; }
    public string SessionText { get; init; } = "";

    /// <summary>
    /// The session countdown bar; hidden until a session is shown.
    /// </summary>
    public SessionBarView SessionBar { get; init; } = SessionBarView.Hidden;

    public string RelockLabel { get; init; } = "Relock now";

    /// <summary>
    /// The state bars shown on the page, in one place so the webview paints the
    /// same message the left rail announces.
    /// </summary>
    public Items<StateBarView> Bars { get; init; } = Items<StateBarView>.None;

    /// <summary>
    /// The page's own heading and status lead line.
    /// </summary>
    public PageHeaderView Header { get; init; } = new();

    /// <summary>
    /// The message the last action left, or <see cref="NoticeView.Hidden"/>
    /// when the last action said nothing.
    /// </summary>
    public NoticeView ActionNotice { get; init; } = NoticeView.Hidden;

    /// <summary>
    /// Whether the action notice is told by the wait bar rather than on its own.
    /// </summary>
    public bool ActionNoticeInWaitBar { get; init; }

    /// <summary>
    /// True only when a wait bar is actually among the bars. A notice flagged for the wait bar with
    /// no wait bar present still reaches the rail through Notice.
    /// </summary>
    public bool WaitBarSaysIt =>
        ActionNotice.Visible && ActionNoticeInWaitBar && Bars.Any(bar => bar.Kind == StateBarKind.Wait);

    public LockRowView LockRow { get; init; } = new();

    /// <summary>
    /// The customer's Unlock card.
    /// </summary>
    public UnlockCardView UnlockCard { get; init; }

    /// <summary>
    /// The Youth card, a separate card from <see cref="UnlockCard"/>.
    /// </summary>
    public UnlockCardView YouthCard { get; init; }

    /// <summary>
    /// Whether any Youth protector is enrolled, as reported while pages are served.
    /// </summary>
    public bool YouthArmed { get; init; }

    public string Version { get; init; } = "";

    /// <summary>
    /// The slim lock screen; <see cref="LockScreenView.Hidden"/> unless the launch
    /// calls for it.
    /// </summary>
    public LockScreenView LockScreen { get; init; } = LockScreenView.Hidden;

    /// <summary>True until the first status has arrived.</summary>
    public bool Starting { get; init; } = true;

    /// <summary>
    /// The version line under the rail.
    /// </summary>
    public string VersionLine => CustomerCopy.ShellVersion(Version);

    public string VersionTip => "Updates and release channel";

    /// <summary>
    /// Where the version badge leads.
    /// </summary>
    public static PanelPage VersionOpens => PanelPage.Preferences;

    /// <summary>
    /// The tone pill sends the customer to Dashboard while shields are down.
    /// </summary>
    public bool PillOpensDashboard => Kind == BannerKind.ShieldsDown;

    /// <summary>
    /// The service bar is shown while the service is not running.
    /// </summary>
    public bool ShowServiceBar => Kind == BannerKind.NotRunning;

    /// <summary>
    /// Whether the sections are there to act on. They are still painted while
    /// the rail explains why nothing works.
    /// </summary>
    public bool PageInert => ShowServiceBar;

    /// <summary>
    /// Dashboard, Shields, Schedules, Youth, Commitment, Preferences, Account.
    /// Youth carries the armed marker.
    /// </summary>
    public IReadOnlyList<NavItemView> Nav => new[]
    {
        Item(PanelPage.Dashboard, "nav-dashboard", "Dashboard"),
        Item(PanelPage.Shields, "nav-shields", "Shields"),
        Item(PanelPage.Schedules, "nav-schedules", "Schedules"),
        Item(PanelPage.Youth, "nav-youth", "Youth"),
        Item(PanelPage.Commitment, "nav-commitment", "Commitment"),
        Item(PanelPage.Preferences, "nav-preferences", "Preferences"),
        Item(PanelPage.Account, "nav-account", "Account"),
    };

    /// <summary>
    /// The current item is found by page equality, so at most one item is marked. The Armed marker
    /// only goes on Youth, and YouthArmed is already false unless pages are served.
    /// </summary>
    private NavItemView Item(PanelPage page, string id, string label)
        => new(
            page,
            id,
            label,
            Page == page,
            page == PanelPage.Youth && YouthArmed ? "Armed" : "");

    /// <summary>
    /// The one notice the rail will paint: <c>flash</c> first while the service
    /// is not running, then the live message from <see cref="ActionNotice"/>
    /// unless the wait bar already says it, then the condition banner otherwise.
    /// A notice whose key matches <c>closedKey</c> is hidden.
    /// </summary>
    public NoticeView Notice(string? flash = null, string? closedKey = null)
    {
        NoticeView notice;
        // A flash is used only while the service is not running. At any other time it is ignored
        // and the usual order applies.
        if (ShowServiceBar && !string.IsNullOrEmpty(flash))
        {
            notice = new NoticeView
            {
                Visible = true,
                Body = flash!,
                Severity = NoticeSeverity.Info,
            };
        }
        else if (ActionNotice.Visible && !ShowServiceBar && !WaitBarSaysIt)
        {
            // The action notice never shows while the service is not running. Then the flash or
            // the not-running banner takes its place.
            notice = ActionNotice;
        }
        else if (ShowBanner)
        {
            // Emerald maps to success and Gold to warning; every other tone is an error. Only
            // shields down offers the follow-through action, matching PillOpensDashboard.
            notice = new NoticeView
            {
                Visible = true,
                Title = NoticeTitle,
                Body = NoticeBody,
                Severity = NoticeTone switch
                {
                    Tone.Emerald => NoticeSeverity.Success,
                    Tone.Gold => NoticeSeverity.Warning,
                    _ => NoticeSeverity.Error,
                },
                Action = Kind == BannerKind.ShieldsDown ? NoticeAction.OpenDashboard : NoticeAction.None,
            };
        }
        else
        {
            // There is nothing to show here, so closedKey is never consulted.
            return NoticeView.Hidden;
        }

        // Don't repaint what the customer just closed.
        return closedKey is not null && closedKey == notice.Key ? NoticeView.Hidden : notice;
    }

    /// <summary>Builds the view from a snapshot. Built whenever the status has
    /// arrived, including during service loss.</summary>
    public static ShellView From(PanelSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        var display = snapshot.Display;
        var decision = BannerNotice.Decide(display, snapshot.Page, snapshot.Status);
        // A missing status counts as not monitoring, which also makes the label read Activate.
        var monitoring = snapshot.Status?.Monitoring == true;
        var session = snapshot.Status?.Session;

        // The wizard, session presence, session bar, Youth marker, lock row and cards are all
        // built with ShowPages, so they follow whether pages are served and not just whether a
        // status exists. An empty ShellNotice means the last action said nothing and yields the
        // hidden notice. Starting stays true until the first refresh.
        var view = new ShellView
        {
            Page = snapshot.Page,
            Badge = display.Badge,
            Tone = display.Tone,
            Pill = PillFor(display),
            Kind = display.Kind,
            BannerTitle = display.Title,
            BannerBody = display.Body,
            ShowBanner = decision.Visible,
            NoticeTitle = decision.Title,
            NoticeBody = decision.Body,
            NoticeTone = decision.Tone,

            ShowWizard = snapshot.ShowPages && snapshot.Status is { } s && s.FirstRun,
            CanSend = snapshot.ShowPages,
            Monitoring = monitoring,
            ActivateLabel = monitoring ? "Deactivate" : "Activate",
            HasSession = snapshot.ShowPages && session is not null,
            SessionBar = SessionBarView.From(session, snapshot.ShowPages),
            Bars = StateBarView.For(snapshot.Status, snapshot.ShowPages, snapshot.Now, snapshot.Zone),
            ActionNotice = snapshot.ShellNotice.Length > 0
                ? new NoticeView
                {
                    Visible = true,
                    Body = snapshot.ShellNotice,
                    Severity = snapshot.ShellNoticeSeverity,
                }
                : NoticeView.Hidden,
            ActionNoticeInWaitBar = snapshot.ShellNoticeInWaitBar,
            SessionText = session is not null ? CustomerCopy.SessionRemaining(session) : "",
            RelockLabel = "Relock now",
            LockRow = LockRowView.From(snapshot.Status, snapshot.ShowPages),
            UnlockCard = UnlockCardView.General(snapshot.Status, snapshot.ShowPages),
            YouthCard = UnlockCardView.Youth(snapshot.Status, snapshot.ShowPages),
            YouthArmed = snapshot.ShowPages && snapshot.Status?.YouthArmed == true,
            Version = VersionFor(snapshot),
            LockScreen = LockScreenView.From(snapshot),
            Starting = !snapshot.HasRefreshed,
        };

        return view;
    }

    /// <summary>
    /// The version the service reports while pages are served, otherwise the
    /// build's own version.
    /// </summary>
    public static string VersionFor(PanelSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        // The service is the source once it is being served, and only then;
        // before that the running build is the only version there is.
        return snapshot.ShowPages
        && snapshot.Status?.Update?.CurrentVersion is { Length: > 0 } reported
            ? CustomerCopy.DisplayVersion(reported)
            : CustomerCopy.DisplayVersion(snapshot.BuildVersion);
    }

    /// <summary>
    /// Checking and NotRunning give a neutral pill whatever their tone. For every other kind the
    /// tone picks Ok or Caution, and any tone other than Emerald or Gold counts as down.
    /// </summary>
    private static PillTone PillFor(DisplayState display) => display.Kind switch
    {
        BannerKind.Checking or BannerKind.NotRunning => PillTone.Neutral,
        _ => display.Tone switch
        {
            Tone.Emerald => PillTone.Ok,
            Tone.Gold => PillTone.Caution,
            _ => PillTone.Down,
        },
    };
}
