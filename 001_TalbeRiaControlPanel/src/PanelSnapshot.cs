namespace TalbeRia.ControlPanel;

/// <summary>
/// Everything the control panel could want to draw, condensed to values that never
/// change while nobody is touching anything.
/// </summary>
public sealed record PanelSnapshot
{
    /// <summary>False until the first refresh after the panel opened; draw a waiting
    /// state instead of showing last time's answer as though it were this one.</summary>
    public bool HasRefreshed { get; init; }

    /// <summary>True when the last read or any later write answered.</summary>
    public bool PipeUp { get; init; }

    /// <summary>The answer from the read; absent when the pipe is down.</summary>
    public ServiceStatus? Status { get; init; }

    /// <summary>What the main window shows.</summary>
    public DisplayState Display { get; init; } = DisplayComputer.Checking;

    /// <summary>True while update attempts keep failing.</summary>
    public bool UpdateCheckStalled { get; init; }

    /// <summary>The page in front.</summary>
    public PanelPage Page { get; init; } = PanelPage.Closed;

    /// <summary>How a pending distraction stands.</summary>
    public DistractionPending DistractionPending { get; init; }

    /// <summary>Whether the "Other kinds of pages" sub-page is in front (Settings).</summary>
    public bool CategoriesOpen { get; init; }

    /// <summary>The form's selection, when one is selected. An empty string draws none.</summary>
    public string ShieldsTarget { get; init; } = string.Empty;

    /// <summary>The catch-all form's selection, when one is selected. An empty string
    /// draws none.</summary>
    public string PreferencesTarget { get; init; } = string.Empty;

    /// <summary>How the Shields form's save is to be described.</summary>
    public SaveIndicator ShieldsSave { get; init; }

    /// <summary>How the Preferences form's save is to be described.</summary>
    public SaveIndicator PreferencesSave { get; init; }

    /// <summary>How the account form's save (clearing the code) is to be described.</summary>
    public SaveIndicator AccountSave { get; init; }

    /// <summary>The committing refusal; absence means nothing is being refused.</summary>
    public Reason? Refusal { get; init; }

    /// <summary>Why the last broad-rule confirmation was refused; shown only on its page.</summary>
    public string CommitmentNotice { get; init; } = string.Empty;

    /// <summary>True while the commitment is still waiting for an answer.</summary>
    public bool CommitmentNoticeWaiting { get; init; }

    /// <summary>Whether the commitment is to be confirmed on this device.</summary>
    public bool CommitmentNoticeOnDevice { get; init; }

    /// <summary>Why the last signing-in could not be done; shown only on that page.</summary>
    public string FeedNotice { get; init; } = string.Empty;

    /// <summary>The shields, most recent first.</summary>
    public IReadOnlyList<ShieldActionView> Actions { get; init; } = Array.Empty<ShieldActionView>();

    /// <summary>True while the four-digit answer entry holds the window.</summary>
    public bool WaitingAnswering { get; init; }

    /// <summary>The moment this snapshot was built; a count shown is a count of that.</summary>
    public DateTimeOffset Now { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>The zone calendar days are shown in; the device's own unless set.</summary>
    public TimeZoneInfo Zone { get; init; } = TimeZoneInfo.Local;

    /// <summary>What is worth saying about the shell rather than any one page.</summary>
    public string ShellNotice { get; init; } = string.Empty;

    /// <summary>How serious <see cref="ShellNotice"/> is.</summary>
    public NoticeSeverity ShellNoticeSeverity { get; init; }

    /// <summary>True while the shell notice is shown in the wait bar.</summary>
    public bool ShellNoticeInWaitBar { get; init; }

    /// <summary>True while the pages that came with basic protection are being introduced.</summary>
    public bool SetupJustFinished { get; init; }

    /// <summary>The introduction pages set aside for this visit.</summary>
    public IReadOnlyList<PanelPage> FirstRunDismissed { get; init; } = Array.Empty<PanelPage>();

    /// <summary>The introduction pages looked at this visit.</summary>
    public IReadOnlyList<PanelPage> FirstRunVisited { get; init; } = Array.Empty<PanelPage>();

    /// <summary>True while an introduction page has not been set aside this visit.</summary>
    public bool ShowsFirstRun(PanelPage page)
        => SetupJustFinished && !FirstRunDismissed.Contains(page);

    /// <summary>What the wizard has learned about this account so far.</summary>
    public WizardDraft WizardDraft { get; init; } = new();

    /// <summary>The wizard step in front, starting at 1.</summary>
    public int WizardStep { get; init; } = 1;

    /// <summary>The assurance level the last accepted step asked for, when one did.</summary>
    public int? WizardTier { get; init; }

    /// <summary>Why the wizard could not be finished; empty when nothing is wrong.</summary>
    public string WizardNotice { get; init; } = string.Empty;

    /// <summary>The written support file's path; empty when there is none.</summary>
    public string SupportPath { get; init; } = string.Empty;

    /// <summary>True when the PC can read text from a screenshot.</summary>
    public bool OcrEngineAvailable { get; init; } = true;

    /// <summary>The version running here.</summary>
    public string BuildVersion { get; init; } = string.Empty;

    /// <summary>What is being typed into the sign-in entry.</summary>
    public SignInDraft SignIn { get; init; } = SignInDraft.Idle;

    /// <summary>The chosen settings file's resolution.</summary>
    public SettingsFileDraft SettingsFile { get; init; } = SettingsFileDraft.Idle;

    /// <summary>The grace period's current length in seconds.</summary>
    public double GraceSeconds { get; init; } = 10d;

    /// <summary>How long an app may keep asking before being quit, in minutes.</summary>
    public ulong DelayMinutes { get; init; }

    /// <summary>The early-intent sensitivity as this device was last told.</summary>
    public int EarlyIntentSensitivity { get; init; } = Sensitivity.FromMilli(TripLines.Defaults.EarlyIntentMilli);

    /// <summary>The distraction sensitivity as this device was last told; see
    /// <see cref="EarlyIntentSensitivity"/>.</summary>
    public int DistractionSensitivity { get; init; } = Sensitivity.FromMilli(TripLines.Defaults.DistractionMilli);

    /// <summary>The change in front, when the panel was opened by one; absent otherwise.</summary>
    public SensitivityProposal? Proposal { get; init; }

    /// <summary>Whether the control panel window is open at all.</summary>
    public bool PanelOpen { get; init; } = true;

    /// <summary>The sign-in entry's own inline error; empty when there is nothing to say.</summary>
    public string LockError { get; init; } = string.Empty;

    /// <summary>True once a refresh has answered and the pipe is still there: the page
    /// named by <see cref="Page"/> is what to draw.</summary>
    public bool ShowPages => HasRefreshed && PipeUp && Status is not null;

    /// <summary>True once a refresh has answered and nothing is there.</summary>
    public bool ShowDisconnected => HasRefreshed && !PipeUp;

    /// <summary>The service's refusal reason as a sentence, when there is one to show.</summary>
    public string ServiceNotice
        => Refusal is { } reason ? CustomerCopy.ReasonText(reason, Status) : string.Empty;
}
