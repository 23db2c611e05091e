namespace TalbeRia.ControlPanel;

/// <summary>The Preferences page, and nothing else. Preferences used to share
/// one scroll with Protection and Update, which is where the long page came
/// from. Every line is derived from snapshot plus confirmed status; toggling
/// sends the setting to the service and the resulting status reflows the page.</summary>
public sealed record PreferencesView : PageView
{
    /// <summary>The id of the update card, the first section of the page.</summary>
    public const string UpdatesCardId = "sb-updates";

    /// <summary>The top of the page, in reading order.</summary>
    public new static IReadOnlyList<string> Order { get; } =
    [
        UpdatesCardId, "pf-privacy", "pf-support-title", "pf-help", "pf-bundle-card",
        "pf-device-title", "pf-settings-file", "pf-device",
    ];

    public UpdatesView Updates { get; init; } = new();

    /// <summary>The shortest time to keep anything. Below this the service
    /// refuses, so the buttons do not exist and the number never moves.</summary>
    public const int ShortestRetention = 7;

    /// <summary>
    /// The first choice equals ShortestRetention. RetentionBadge compares with a lifted &gt;, so a
    /// null RetentionDays gets no badge, 7 gets none, and 30 or 90 get "To shorten".
    /// </summary>
    public static readonly IReadOnlyList<int> RetentionChoices = [7, 30, 90];

    public DeviceCardView Device { get; init; } = new();

    /// <summary>The commitment notice kept on this device, or empty when there
    /// is none.</summary>
    public string Notice { get; init; } = string.Empty;

    /// <summary>The notice is still only the UI's intent: the service has not
    /// adopted it yet.</summary>
    public bool NoticeIsWaiting { get; init; }

    /// <summary>The element the result should take the eye.</summary>
    public string ScrollTarget { get; init; } = string.Empty;

    /// <summary>
    /// From sets this to None whenever the service is unreachable or has sent no status, so lock
    /// badges and the lock subtitle appear only with a live status.
    /// </summary>
    public PreferencesLock Lock { get; init; }

    /// <summary>Whether the second line under the heading applies: there is a
    /// service talking, and Connecting has its own page.</summary>
    public bool ShowSubtitle => ShowPages;

    /// <summary>Whether the line about the privacy settings being locked
    /// applies.</summary>
    public bool ShowSubtitleLock => ShowPages && Lock != PreferencesLock.None;

    /// <summary>Whether a protected change is confirmed on this page rather
    /// than held by a lock.</summary>
    public bool ConfirmsProtectedChange => ShowPages && Lock == PreferencesLock.None;

    /// <summary>Whether screen text is masked before it is checked.</summary>
    public bool Ocr { get; init; }

    /// <summary>Whether the switch is available. It is off where the PC cannot
    /// read its own screen, unless redaction is on: then it stays available so
    /// redaction can always be turned off.</summary>
    public bool OcrSwitchEnabled { get; init; }

    /// <summary>Whether the tradeoff is worth saying: redaction is on and works,
    /// so its extra work has a price.</summary>
    public bool ShowCpuNotice { get; init; }

    /// <summary>
    /// Holds one of four texts, picked by whether Windows can read the screen and whether redaction
    /// is on.
    /// </summary>
    public string RedactText { get; init; } = string.Empty;

    /// <summary>
    /// From sets Error when redaction is on but cannot work, Warning when it is off and cannot be
    /// turned on, and None when the engine is available. This makes ShowRedactLine and ShowOcrBar
    /// exclusive.
    /// </summary>
    public PreferencesBar OcrBar { get; init; }

    /// <summary>Whether the line on this setting is drawn at all. It is not
    /// where the capability banner stands in for one.</summary>
    public bool ShowRedactLine => ShowPages && OcrBar == PreferencesBar.None;

    /// <summary>Whether the banner is drawn over the redaction line.</summary>
    public bool ShowOcrBar => ShowPages && OcrBar != PreferencesBar.None;

    /// <summary>The caption of the banner over the redaction line.</summary>
    public string OcrBarTitle => OcrBar == PreferencesBar.Error
        ? "Redaction is on, but Windows can't read text on this PC"
        : "Windows has no text-recognition language yet";

    /// <summary>The word the redaction line wants, or null when it wants
    /// none.</summary>
    public string? RedactBadge => Ocr ? LockBadge("To turn off") : null;

    /// <summary>How long files are kept. Null until the service's first
    /// visit: an absent value never reads as a committed number of days.</summary>
    public int? RetentionDays { get; init; }

    /// <summary>The word the days-to-keep line wants, or null when it wants
    /// none. Turning redaction off can be walked back on the same page, and
    /// shortening the days to keep cannot be undone.</summary>
    public string? RetentionBadge => RetentionDays > ShortestRetention ? LockBadge("To shorten") : null;

    /// <summary>Where updates come from.</summary>
    public Channel Channel { get; init; }

    /// <summary>The word the update-channel line wants, or null when it wants
    /// none.</summary>
    public string? ChannelBadge => Channel != Channel.Stable ? LockBadge("Toward Beta") : null;

    /// <summary>The update channels to choose from, with the current one
    /// selected.</summary>
    public IReadOnlyList<ChannelChoice> Channels =>
    [
        Choice(Channel.Stable, "Stable", "Tested the longest. Recommended for most people."),
        Choice(Channel.Early, "Pre-release", "Changes a little sooner, once they have passed our testing."),
        Choice(Channel.Beta, "Beta", "Changes first, before they are tested. A shield can misjudge more often."),
    ];

    /// <summary>The question set the service reports.</summary>
    public string QuestionSet { get; init; } = string.Empty;

    /// <summary>
    /// An empty QuestionSet skips CustomerCopy entirely and yields an empty line, which ShowWording
    /// also hides.
    /// </summary>
    public string WordingLine => QuestionSet.Length != 0
        ? CustomerCopy.PreferencesWording(QuestionSet)
        : string.Empty;

    /// <summary>Whether the wording line is drawn at all.</summary>
    public bool ShowWording => ShowPages && QuestionSet.Length > 0;

    /// <summary>
    /// From prefers the service's current version and falls back to the display form of the build
    /// version. If both are empty, VersionText reads "Unavailable" and the attach line omits the
    /// version.
    /// </summary>
    public string Version { get; init; } = string.Empty;

    /// <summary>What Update reports.</summary>
    public string VersionText => Version.Length > 0 ? Version : "Unavailable";

    /// <summary>What the attach line names. A bundle attached to a support check
    /// is useless without the build and the channel it came from.</summary>
    public string IncludeVersion => CustomerCopy.PreferencesHelpInclude3(Version, CustomerCopy.PreferencesChannelName(Channel));

    /// <summary>Whether the version in the attach line is known.</summary>
    public bool ShowIncludeVersion => Version.Length > 0;

    /// <summary>The word the full-detail button carries, or null when it carries
    /// none.</summary>
    public string? BundleFullBadge => LockBadge("Needs the master password");

    /// <summary>Which bundle is being built, when one is.</summary>
    public BundleKind? Busy { get; init; }

    /// <summary>Whether a bundle can start: only one is built at a time.</summary>
    public bool BundleButtonsEnabled => ShowPages && Busy == null;

    /// <summary>
    /// These indicators are not gated on ShowPages, so a bundle being built still shows as saving
    /// while the service is away.
    /// </summary>
    public bool ShowRedactedSaving => Busy == BundleKind.Redacted;
    public bool ShowFullSaving => Busy == BundleKind.Full;

    /// <summary>Where the bundle landed.</summary>
    public string SupportPath { get; init; } = string.Empty;

    public bool HasSupportPath => SupportPath.Length > 0;

    /// <summary>Whether the result is worth saying: a bundle has landed and no
    /// other one is being built.</summary>
    public bool ShowBundleDone => HasSupportPath && Busy == null;

    /// <summary>Which kind the saved file is, read from its name.</summary>
    public BundleKind DoneKind =>
        Path.GetFileName(SupportPath).Contains("full", StringComparison.OrdinalIgnoreCase)
            ? BundleKind.Full
            : BundleKind.Redacted;

    /// <summary>
    /// Title and body follow DoneKind, which only looks for "full" in the file name, ignoring case.
    /// For example, "bundle-FULL.zip" reads as full detail and any other name reads as redacted.
    /// </summary>
    public string BundleDoneTitle => DoneKind == BundleKind.Full
        ? "Full detail bundle saved"
        : "Redacted bundle saved";

    public string BundleDoneBody => DoneKind == BundleKind.Full
        ? "It contains private details. Send it only to TalbeRia support, and delete it afterwards."
        : "Attach it to your message to support. Nothing was sent.";

    public PreferencesAnchor TipAnchor { get; init; }

    /// <summary>
    /// The notice shows at one anchor only. None never matches, and From leaves TipAnchor at None,
    /// so a view built there shows the tip nowhere.
    /// </summary>
    public string TipAt(PreferencesAnchor anchor) =>
        anchor != PreferencesAnchor.None && anchor == TipAnchor ? ServiceNotice : string.Empty;

    /// <summary>Turning redaction off.</summary>
    public static ConfirmRequest RedactOffConfirm() => ConfirmRequest.Danger(
        "Stop redacting text?",
        "Text on your screen, like numbers, codes and passwords, will no longer be covered before a check is sent.",
        "Turn off",
        null,
        "Keep redacting",
        null);

    /// <summary>Shortening how long files are kept.</summary>
    public static ConfirmRequest RetentionConfirm(int from, int to) => ConfirmRequest.Danger(
        CustomerCopy.PreferencesRetentionTitle(to),
        CustomerCopy.PreferencesRetentionConsequence(to),
        "Shorten",
        null,
        CustomerCopy.PreferencesRetentionKeep(from),
        null);

    /// <summary>
    /// Status may be null. Every field then falls back: redaction off, Stable channel, no question
    /// set and no lock.
    /// </summary>
    public static PreferencesView From(PanelSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        var status = snapshot.Status;
        var ocr = status?.Settings.Ocr ?? false;
        var available = snapshot.OcrEngineAvailable;
        // Reachability gates the lock, the switch, the CPU notice and the device card, which gets
        // a null status when the service is away.
        var reachable = snapshot.ShowPages;
        var currentVersion = status?.Update?.CurrentVersion;
        // NoticeIsWaiting also needs non-empty notice text, so an empty notice never reads as
        // waiting.
        var view = new PreferencesView
        {
            ShowPages = reachable,
            ShowDisconnected = snapshot.ShowDisconnected,
            ServiceNotice = snapshot.ServiceNotice,
            Lock = reachable && status is not null ? LockOf(status) : PreferencesLock.None,
            Ocr = ocr,
            OcrSwitchEnabled = reachable && (available || ocr),
            ShowCpuNotice = reachable && ocr && available,
            RedactText = !available ? ocr
                    ? "So nothing on screen is being sent for checking, and only Local Guard is working. Add a text-recognition language in Windows Settings, under Time & language, then Language & region, and reopen this window. Or turn redaction off."
                    : "Redaction reads the screen with Windows itself, so it needs one. Add a language in Windows Settings, under Time & language, then Language & region, and reopen this window. The switch turns on after that."
                : ocr
                    ? "On. It uses a little more CPU. If Windows can't read a screen in time, that screen is skipped: it is never sent uncovered."
                    : "Off. Turning it on uses a little more CPU.",
            OcrBar = !available
                ? ocr ? PreferencesBar.Error : PreferencesBar.Warning
                : PreferencesBar.None,
            Channel = status?.Channel ?? Channel.Stable,
            QuestionSet = status?.QuestionSet ?? string.Empty,
            Version = !string.IsNullOrEmpty(currentVersion)
                ? currentVersion
                : CustomerCopy.DisplayVersion(snapshot.BuildVersion),
            SupportPath = snapshot.SupportPath,
            Updates = UpdatesView.From(snapshot),
            Device = DeviceCardView.From(reachable ? status : null),
            Notice = snapshot.CommitmentNoticeOnDevice ? snapshot.CommitmentNotice : string.Empty,
            NoticeIsWaiting = snapshot.CommitmentNoticeOnDevice
                && snapshot.CommitmentNoticeWaiting
                && snapshot.CommitmentNotice.Length > 0,
            ScrollTarget = snapshot.PreferencesTarget,
        };

        return view;
    }

    /// <summary>What the service offers about a privacy setting. Frozen outranks
    /// Locked.</summary>
    public static PreferencesLock LockOf(ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);

        // This is checked first so that Frozen outranks Locked. Either the freeze flag or the
        // freeze lock state is enough.
        if (status.SettingsFreeze || status.Lock == LockState.SettingsFreeze)
        {
            return PreferencesLock.Frozen;
        }

        // The Offline tier never locks. Any other tier is locked until a general session is open.
        return status.Tier != 0 && !status.GeneralSessionOpen
            ? PreferencesLock.Locked
            : PreferencesLock.None;
    }

    /// <summary>
    /// Frozen replaces the caller's word with "Frozen", and no lock means no badge. So
    /// BundleFullBadge is null when nothing is locked.
    /// </summary>
    private string? LockBadge(string text) => Lock switch
    {
        PreferencesLock.Locked => text,
        PreferencesLock.Frozen => "Frozen",
        _ => null,
    };

    /// <summary>
    /// Marked selected when it equals the current Channel. A channel outside these three leaves
    /// every choice unselected.
    /// </summary>
    private ChannelChoice Choice(Channel channel, string name, string what) =>
        new(channel, name, what, channel == Channel);
}
