/*
 * Holds the control panel's state and turns the service's reported status into the views every
 * page renders. Actions call the settings session, record the notice they leave in fields, and
 * then publish. Publishing runs on the UI thread when a poster was set, and inline otherwise. It
 * can first recompute the display, the drafts and the activity feed, then builds one snapshot,
 * caches its views, raises the commands' can-execute changes and raises Published. The activity
 * feed merges the service's ledger, read page by page on refresh, with a local feed, newest first.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Security;
using System.Security.Principal;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The screen's brain: the state every view is rendered from.
/// Clicks arrive as intents and leave as intents.
/// </summary>
public sealed partial class PanelModel
{
    /// <summary>
    /// Held in whole minutes: PublishDrafts divides the reported DelayMs by 60_000 with integer
    /// division, so 119_999 ms shows as 1.
    /// </summary>
    private readonly DraftField<ulong> _delay = new(0);
    /// <summary>
    /// NoteContact writes its notice into this field, while the other commitment actions write
    /// _commitmentNotice.
    /// </summary>
    private string _commitmentNoticeText = "";

    /// <summary>Cross-client smoothness state. Replace, don't mutate.</summary>
    private DebounceState _debounce = DebounceState.Initial;

    /// <summary>The one value every column is rendered from this pass.</summary>
    private DisplayState _display = DisplayComputer.Checking;

    /// <summary>The zone the service's activity rows are shown in. Local by
    /// default; tests pin it.</summary>
    public TimeZoneInfo Zone { get; init; } = TimeZoneInfo.Local;

    /// <summary>The running build's version, carried into every snapshot. Set
    /// by the host.</summary>
    public string BuildVersion { get; init; } = "";

    /// <summary>
    /// The feed rows last published. ReadActions hands back this same instance when a new read
    /// matches row for row, which lets ReloadActions detect "no change" by reference.
    /// </summary>
    private IReadOnlyList<ShieldActionView> _actions = Array.Empty<ShieldActionView>();

    /// <summary>The account a local row with no account belongs to. By default
    /// the process's own.</summary>
    public Func<string?> OwnAccountSid { get; init; } = SignedInSid;

    /// <summary>
    /// Set by ClearHistoryAsync for every result and returned to the caller by ClearActivityAsync.
    /// </summary>
    private string _feedNotice = "";
    private string _shieldsTarget = "";
    private Func<bool> _ocrEngineProbe = () => true;

    /// <summary>
    /// One save indicator for each of these seven pages; FirstRun has no entry here.
    /// </summary>
    private readonly Dictionary<PanelPage, SaveIndicatorModel> _saveIndicators = new()
    {
        [PanelPage.Dashboard] = new(),
        [PanelPage.Shields] = new(),
        [PanelPage.Schedules] = new(),
        [PanelPage.Youth] = new(),
        [PanelPage.Commitment] = new(),
        [PanelPage.Preferences] = new(),
        [PanelPage.Account] = new(),
    };

    private string _lockError = "";
    /// <summary>
    /// Held in seconds with 10 as the starting value until a status arrives; PublishDrafts turns
    /// GraceMs 2500 into 2.5.
    /// </summary>
    private readonly DraftField<double> _grace = new(10);
    /// <summary>
    /// Both trip lines start from the defaults, converted through Sensitivity.FromMilli the same
    /// way PublishDrafts converts the reported values.
    /// </summary>
    private readonly DraftField<int> _earlyIntentLine = new(Sensitivity.FromMilli(TripLines.Defaults.EarlyIntentMilli));
    private readonly DraftField<int> _distractionLine = new(Sensitivity.FromMilli(TripLines.Defaults.DistractionMilli));
    private SignInDraft _signIn = SignInDraft.Idle;
    private SettingsFileDraft _settingsFile = SettingsFileDraft.Idle;
    private bool _accountStale = true;
    private readonly object _checkGate = new();
    private string _preferencesTarget = "";

    /// <summary>
    /// Injectable wait; the default Task.Delay ends early with a cancellation when the token fires.
    /// </summary>
    public Func<TimeSpan, CancellationToken, Task> Delay { get; init; } = (span, token) => Task.Delay(span, token);

    private int _wizardStep = 1;
    private string _wizardNotice = "";
    private WizardDraft _draft = new();
    private string _wizardPassword = "";
    private string _wizardPasswordAgain = "";
    /// <summary>
    /// Snapshots copy these sets, so a view never holds the live set.
    /// </summary>
    private readonly HashSet<PanelPage> _firstRunDismissed = [];
    private readonly HashSet<PanelPage> _firstRunVisited = [];
    /// <summary>
    /// Youth edits are keyed with ordinal comparison, so keys that differ only in case are separate
    /// entries.
    /// </summary>
    private readonly ConcurrentDictionary<string, YouthEdit> _youthEdits = new(StringComparer.Ordinal);
    private YouthHelperInfo _youthHelper = YouthHelperInfo.Ready;

    public Func<string?> YouthSignedInProbe { get; init; } = DefaultSignedIn;

    /// <summary>
    /// Uses the system clock in UTC.
    /// </summary>
    public PanelModel(IServiceClient client, IUnlockPrompt prompt)
        : this(client, prompt, () => DateTimeOffset.UtcNow) { }

    /// <summary>
    /// Uses the default local feed loader and clearer.
    /// </summary>
    public PanelModel(IServiceClient client, IUnlockPrompt prompt, Func<DateTimeOffset> clock)
        : this(client, prompt, clock, ShieldActionFeed.LoadDefault,
            ShieldActionFeed.ClearDefault) { }

    /// <summary>
    /// The clock and the feed reader are required; clearFeed may be null, and then clearing history
    /// leaves the local feed as it is.
    /// </summary>
    public PanelModel(IServiceClient client, IUnlockPrompt prompt, Func<DateTimeOffset> clock,
        Func<IReadOnlyList<ShieldActionView>> readFeed, Action? clearFeed = null)
    {
        _session = new SettingsSession(client, prompt);
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _readFeed = readFeed ?? throw new ArgumentNullException(nameof(readFeed));
        _clearFeed = clearFeed;
    }

    /// <summary>
    /// Raised at the end of each PublishCore with the same views that were just cached.
    /// </summary>
    public event EventHandler<PanelViews>? Published;

    /// <summary>The current screen, built once and cached until the next
    /// publish replaces it.</summary>
    public PanelViews Views => _views ??= PanelViews.From(Snapshot());

    /// <summary>The service's last reported status.</summary>
    public ServiceStatus? Reported => _session.Status;

    /// <summary>Render callbacks must run on the UI thread. In headless tests
    /// this is unset — publishes happen inline and are asserted synchronously.
    /// Set before the first refresh if the host has a UI thread.</summary>
    public void RunOnUi(Action<Action> post) => _runOnUi = post
            ?? throw new ArgumentNullException(nameof(post));

    /// <summary>Shows the page the admin chose.</summary>
    public void Select(PanelPage page) => ShowPage(page, visit: true);

    /// <summary>Moves to the dashboard once setup is done, unless the
    /// first-run page is showing. True only when the page changed, and so published.</summary>
    public bool ShowDashboardAfterSetup()
    {
        // While the first-run page is showing, nothing moves and nothing is published.
        if (_page == PanelPage.FirstRun) return false;
        // Worked out before ShowPage, since ShowPage changes _page; when already on the dashboard
        // ShowPage publishes nothing and this returns false.
        var moves = _page != PanelPage.Dashboard;
        ShowPage(PanelPage.Dashboard, visit: false);
        return moves;
    }

    private void ShowPage(PanelPage page, bool visit)
    {
        // Runs before the same-page check, so a hand-off aimed at another page is dropped even
        // when the page does not change.
        if (LaunchIntents.PageOf(_handOff) != page) _handOff = LaunchIntent.None;
        // Reselecting the current page publishes nothing.
        if (_page == page) return;
        // Any move to a page other than Shields drops the pending proposal.
        if (page != PanelPage.Shields) _proposal = null;
        // LeaveShields runs only on a real exit from Shields, not on moves between other pages.
        if (_page == PanelPage.Shields && page != PanelPage.Shields) LeaveShields();
        if (page != PanelPage.Preferences) _preferencesTarget = "";
        _page = page;
        if (page == PanelPage.Account) AccountPageShown();
        if (visit) VisitFirstRun(page);
        // Only the page changed, so the display, drafts and feed are reused as they are.
        Publish(recompute: false);
    }

    public async Task RefreshAsync(CancellationToken cancellationToken)
    {
        // Status first, then the service's activity, then sign-in, so the single publish at the
        // end sees all three.
        await _session.RefreshAsync(cancellationToken);
        await ReadServiceActivityAsync(cancellationToken);
        await TrackSignInAsync(cancellationToken);
        Publish();
    }

    /// <summary>
    /// A refusal or a failed retry while settings are frozen is reported as Quieted with no
    /// message; anything else is a failure whose text becomes null when it is empty after trimming.
    /// </summary>
    private SaveOutcome NotApplied(SaveResult result)
    {
        if (result.Kind is SaveResultKind.Refused or SaveResultKind.RetryFailed
            && _session.Refusal == Reason.SettingsFreeze)
            return SaveOutcome.Quieted;

        var text = Outcome(string.Empty, result).Trim();
        return SaveOutcome.Failure(text.Length > 0 ? text : null);
    }

    private string Outcome(string what, SaveResult result) =>
        CustomerCopy.Outcome(what, result, _session.Refusal, _session.Status);

    /// <summary>
    /// With a UI poster set, the publish is queued through it; in headless use it runs inline.
    /// </summary>
    private void Publish(bool recompute = true)
    {
        if (_runOnUi is { } post) post(() => PublishCore(recompute));
        else PublishCore(recompute);
    }

    /// <param name="recompute">Recompute the display and the drafts and re-read
    /// the feed before the views are built.</param>
    private void PublishCore(bool recompute)
    {
        // Without recompute, views are built from the fields as they stand.
        if (recompute)
        {
            // Until the first refresh the display stays at Checking; each compute replaces the
            // debounce state through the out parameter.
            if (_session.HasRefreshed)
                _display = DisplayComputer.Compute(_session.Status, _session.PipeUp, _clock(),
                    _debounce, out _debounce);
            // Drafts follow the service only when a status exists.
            if (_session.Status is { } reported) PublishDrafts(reported);
            TrackShell(_session.Status);
            TrackUpdateCheck(_session.Status);
            ExpireHandOff();
            _actions = ReadActions();
        }
        // Built once and cached; the Views getter returns this instance until the next publish.
        var views = PanelViews.From(Snapshot());
        _views = views;
        // Handlers read Views off this event, so it is the same snapshot that
        // was cached.
        _relock?.RaiseCanExecuteChanged();
        _activate?.RaiseCanExecuteChanged();
        _cancelRequest?.RaiseCanExecuteChanged();
        Published?.Invoke(this, views);
    }

    private void PublishDrafts(ServiceStatus status)
    {
        // Milliseconds to seconds as a double, so fractions survive.
        _grace.Publish(status.Settings.GraceMs / 1000.0);
        _delay.Publish(status.DelayMs / 60_000);
        var lines = status.Settings.TripLines;
        _earlyIntentLine.Publish(Sensitivity.FromMilli(lines.EarlyIntentMilli));
        _distractionLine.Publish(Sensitivity.FromMilli(lines.DistractionMilli));
    }

    private PanelSnapshot Snapshot()
    {
        // Follows the reported first-run flag, and keeps its last value while no status is held.
        if (_session.Status is { } status) _wizardFirstRun = status.FirstRun;
        // Snapshot advances the distraction and wizard state before building, so reading Views for
        // the first time can change these fields too.
        AdvanceDistractionPage();
        AdvanceWizardSeat();
        AdvanceWizardRow();
        return SnapshotCore();
    }

    /// <summary>
    /// The clock is read several times. The shell notice text shows only while now is before its
    /// keep-until time, but its severity is reported even after that time, and the wait-bar flag
    /// also needs Kept.
    /// </summary>
    private PanelSnapshot SnapshotCore() => new()
    {
        HasRefreshed = _session.HasRefreshed,
        PipeUp = _session.PipeUp,
        UpdateCheckStalled = UpdateCheckStalled(),
        Status = _session.Status,
        Display = _display,
        Page = _page,
        DistractionPending = _distractionPending,
        CategoriesOpen = _categoriesOpen,
        ShieldsTarget = _shieldsTarget,
        PreferencesTarget = _preferencesTarget,
        ShieldsSave = _session.Shields,
        PreferencesSave = _session.Preferences,
        AccountSave = _session.Account,
        Refusal = _session.Refusal,
        CommitmentNotice = _commitmentNotice,
        CommitmentNoticeWaiting = _noticeWaiting,
        CommitmentNoticeOnDevice = _noticeOnDevice,
        FeedNotice = _feedNotice,
        Actions = _actions,
        WaitingAnswering = _waitingAnswering,
        Now = _clock(),
        Zone = Zone,
        ShellNotice = _shellNotice is { } notice && _clock() < _shellNoticeKeepsUntil ? notice.Text : "",
        ShellNoticeSeverity = _shellNotice?.Severity ?? NoticeSeverity.None,
        ShellNoticeInWaitBar = _shellNotice is { Kept: true } && _clock() < _shellNoticeKeepsUntil,
        SetupJustFinished = _setupJustFinished,
        FirstRunDismissed = [.. _firstRunDismissed], FirstRunVisited = [.. _firstRunVisited],
        WizardDraft = _draft with { WasFirstRun = _wizardFirstRun }, WizardStep = _wizardStep,
        WizardTier = _wizardTier,
        WizardNotice = _wizardNotice, SupportPath = _session.LastExportPath,
        OcrEngineAvailable = OcrEngineAvailable,
        BuildVersion = BuildVersion,
        PanelOpen = _panelOpen,
        LockError = _lockError,
        SignIn = _signIn,
        SettingsFile = _settingsFile,
        GraceSeconds = _grace.Value,
        DelayMinutes = _delay.Value,
        EarlyIntentSensitivity = _earlyIntentLine.Value,
        DistractionSensitivity = _distractionLine.Value,
        Proposal = _proposal,
    };

    public async Task<CommitmentResult> PrepareUninstallAsync(CancellationToken cancellationToken)
    {
        // Filed under Preferences and retried after an unlock.
        var result = await _session.SaveAsync(new Intent.PrepareUninstall(), SettingSection.Preferences,
            SaveDisposition.RetryAfterUnlock, cancellationToken);
        // Only Applied or Retried count as ready; any other result goes through NoteOutcome, which
        // may start a wait notice instead.
        if (result.Kind is SaveResultKind.Applied or SaveResultKind.Retried)
            _commitmentNotice = "Ready. Uninstall TalbeRia from Windows Settings, under Apps, within 10 minutes.";
        else
            NoteOutcome("Uninstall is not ready.", result);
        // Marked as a notice about this device whatever the result.
        _noticeOnDevice = true;
        Publish();
        return Of(result);
    }

    public async Task<SupportRedeemResult> RedeemSupportCodeAsync(string code, CancellationToken cancellationToken)
    {
        // A null code throws before any exchange.
        ArgumentNullException.ThrowIfNull(code);
        await _session.ExchangeAsync(new ProtocolBody.RedeemSupportCode(code), cancellationToken);
        // A down pipe gives only the third flag. Otherwise the first matching reply wins: applied
        // kind, refused reason, error reason, and anything else becomes BadPayload.
        var result = !_session.PipeUp
            ? new SupportRedeemResult(null, null, true)
            : _session.LastReply switch
            {
                ProtocolBody.SupportCodeResult { Result: SupportOutcome.Applied applied } =>
                    new SupportRedeemResult(applied.Kind, null, false),
                ProtocolBody.SupportCodeResult { Result: SupportOutcome.Refused refused } =>
                    new SupportRedeemResult(null, refused.Reason, false),
                ProtocolBody.ErrorBody { Reason: { } reason } =>
                    new SupportRedeemResult(null, reason, false),
                _ => new SupportRedeemResult(null, Reason.BadPayload, false),
            };
        // Only a Stop redemption leaves a commitment notice, marked as waiting.
        if (result.Kind == SupportKind.Stop)
        {
            _commitmentNotice = CustomerCopy.CmSupportStopDone(Reported);
            _noticeWaiting = true;
        }
        Publish();
        return result;
    }

    public async Task<CommitmentResult> FinishSupportResetAsync(string password, string confirm, CancellationToken cancellationToken)
    {
        // SaveMasterPasswordAsync already publishes; this publishes again only on success, to
        // replace that notice with the reset-done text.
        var result = await SaveMasterPasswordAsync(password, confirm, cancellationToken);
        if (result.Applied)
        {
            _commitmentNotice = CustomerCopy.CmSupportResetDone(Reported);
            Publish();
        }
        return result;
    }

    public async Task<CommitmentResult> QuitAsync(CancellationToken cancellationToken)
    {
        var result = await _session.SaveAsync(new Intent.Quit(), SettingSection.Preferences,
            SaveDisposition.RetryAfterUnlock, cancellationToken);
        // The outcome copy picks the text for every result kind, the success kinds included.
        NoteOutcome("TalbeRia did not quit.", result);
        _noticeOnDevice = true;
        Publish();
        return Of(result);
    }

    public async Task<CommitmentResult> SaveMasterPasswordAsync(string password, string confirm, CancellationToken cancellationToken)
    {
        // C# string equality is ordinal, so "Abc" and "abc" do not match; a mismatch never reaches
        // the service.
        if (password != confirm)
        {
            _commitmentNotice = "The two passwords do not match.";
            Publish();
            return CommitmentResult.Nothing;
        }
        await _session.ExchangeAsync(new ProtocolBody.SetPassword(password), cancellationToken);
        var refusal = _session.Refusal;
        // Three cases in order: pipe down, refused with a reason, and otherwise saved.
        _commitmentNotice = !_session.PipeUp
            ? Outcome("The master password was not saved.", new SaveResult(SaveResultKind.Down))
            : refusal is { } reason
                ? "The master password was not saved. " + CustomerCopy.ReasonText(reason, Reported)
                : "Master password saved.";
        Publish();
        // Applied only when the pipe is up and nothing was refused.
        return new CommitmentResult(_session.PipeUp && refusal is null, refusal, false);
    }

    public async Task<CommitmentResult> ArmUlyssesAsync(double length, UlyssesUnit unit, IConfirmPrompt confirm, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(confirm);
        var now = _clock();
        var dialog = UlyssesDialogView.From(Views.Commitment.Ulysses, now);
        // A length the dialog rejects returns Nothing without prompting.
        if (dialog.CheckLength(length, unit, now) is not null) return CommitmentResult.Nothing;
        var end = dialog.EndToArm(length, unit, now);
        var request = CommitmentChanges.UlyssesConfirm(Reported, dialog.Extend, end, dialog.LengthText(length, unit, now), now);
        // A declined confirmation also returns Nothing, so callers can tell it apart by reference
        // from a failed change.
        if (await confirm.ConfirmAsync(request, cancellationToken) != ConfirmResult.Confirmed)
            return CommitmentResult.Nothing;
        return await ArmUlyssesAsync(end.ToUnixTimeMilliseconds(), cancellationToken);
    }

    /// <summary>Seals or extends the Ulysses Contract to the given end; reported as the other
    /// contract changes are.</summary>
    public async Task<CommitmentResult> ArmUlyssesAsync(long endUnixMs, CancellationToken cancellationToken)
    {
        // Captured before the exchange, so whether the contract was sealed or extended is judged
        // on the status as it was.
        ServiceStatus? before = Reported;
        await _session.ExchangeAsync(new ProtocolBody.ArmUlysses(endUnixMs), cancellationToken);
        // A contract running before this call was extended; otherwise it was sealed.
        var end = DateTimeOffset.FromUnixTimeMilliseconds(endUnixMs);
        // No remaining time before the call means none was running, so it was sealed; any
        // remaining time means it was extended.
        var done = before?.UlyssesRemainingMs is null ? CustomerCopy.CmUlyssesSealed(end) : CustomerCopy.CmUlyssesExtended(end);
        CommitmentResult result = NoteContact("The Ulysses Contract did not change.", done, before);
        Publish(recompute: true);
        return result;
    }

    /// <summary>
    /// Refusal is always null here; the third flag is set only for NotAutoApplied.
    /// </summary>
    private static CommitmentResult Of(SaveResult result) => new(
        result.Kind is SaveResultKind.Applied or SaveResultKind.Retried,
        null,
        result.Kind == SaveResultKind.NotAutoApplied);

    /// <summary>
    /// Only a cancelled wait sets a notice; other kinds leave the current one.
    /// </summary>
    private void NoteCancelledWait(SaveResult result)
    {
        if (result.Kind == SaveResultKind.WaitCancelled)
            _commitmentNotice = "Unlock request cancelled. Settings stay locked, and a new request starts the full wait again.";
    }

    private void NoteOutcome(string failed, SaveResult result)
    {
        // A started wait replaces the failure text and marks the notice as waiting.
        if (result.Kind == SaveResultKind.Waiting)
        {
            _commitmentNotice = CustomerCopy.WaitStarted(Reported);
            _noticeWaiting = true;
            return;
        }
        _commitmentNotice = Outcome(failed, result);
        // Otherwise the notice waits only when the change was not auto-applied.
        _noticeWaiting = result.Kind == SaveResultKind.NotAutoApplied;
    }

    /// <summary>The notice a deactivate, activate or clear leaves, and whether
    /// it went through.</summary>
    private CommitmentResult NoteContact(string failed, string done, ServiceStatus? before)
    {
        (_commitmentNoticeText, _noticeWaiting, var applied) = _session switch
        {
            _ when !_session.PipeUp => (Outcome(failed, new SaveResult(SaveResultKind.Down)), false, false),
            _ when _session.UnlockedNotApplied =>
                ($"{failed} Settings are unlocked now. Press it again to apply it.", true, false),
            { Refusal: { } reason } =>
                ($"{failed} {CustomerCopy.ReasonText(reason, Reported)}", false, false),
            _ when _session.LastUnlock == UnlockResultKind.Waiting =>
                (CustomerCopy.WaitStarted(Reported), true, false),
            _ when _session.LastReply is ProtocolBody.IntentResult
                { Result: IntentOutcome.NeedsUnlock } =>
                ($"{failed} {CustomerCopy.ContactNeedsCredential(Reported)}", false, false),
            _ => (SessionEnded(before) ? $"{done} Settings are locked again, because the rules just changed." : done, false, true),
        };
        // The first matching case wins: pipe down, unlocked but not applied, refusal, a started
        // wait, a reply needing unlock, and then success. Success adds a locked-again sentence
        // when SessionEnded holds for the earlier status.
        _noticeOnDevice = false;
        // Applied is true only in the success case.
        return new CommitmentResult(applied, _session.Refusal, _session.UnlockedNotApplied);
    }

    public void RefreshFeed()
    {
        // Marshalled the same way as Publish.
        if (_runOnUi is { } post) post(ReloadActions);
        else ReloadActions();
    }

    public static ConfirmRequest DeactivateRequest(ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        // Below tier 2 there is no partner line; a null or empty partner name falls back to
        // generic wording.
        var partner = status.Tier < 2
            ? null
            : CustomerCopy.DashDeactivateConfirmPartner(
                status.PartnerName is { Length: > 0 } name ? name : "Your accountability partner");
        return ConfirmRequest.Danger("Deactivate TalbeRia?",
            "Every shield stops, including the Pornography Shield. Nothing is checked or closed until you choose Activate.",
            "Deactivate", partner, "Keep shields up", null);
    }

    /// <summary>Whether lowering the shields asks for a confirmation first.</summary>
    public static bool AsksBeforeLowering(ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        // Never asks while frozen; otherwise asks at tier 0 or while a general session is open.
        return !DashboardView.IsFrozen(status) && (status.Tier == 0 || status.GeneralSessionOpen);
    }

    public async Task ActivateAsync(CancellationToken cancellationToken)
    {
        // Activation asks nothing first, and its result is dropped; the published views carry the
        // outcome.
        await _session.SaveAsync(new Intent.SetMonitoring(true), SettingSection.Shields,
            SaveDisposition.RetryAfterUnlock, cancellationToken);
        Publish();
    }

    public async Task<string> DeactivateAsync(IConfirmPrompt confirm, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(confirm);
        // With no status, or shields already down, it returns an empty string without contacting
        // the service.
        if (Reported is not { Monitoring: true } status) return "";
        // A declined confirmation also returns an empty string.
        if (AsksBeforeLowering(status)
            && await confirm.ConfirmAsync(DeactivateRequest(status), cancellationToken) != ConfirmResult.Confirmed)
            return "";
        var result = await _session.SaveAsync(new Intent.SetMonitoring(false), SettingSection.Shields,
            SaveDisposition.RetryAfterUnlock, cancellationToken);
        // The text is worked out before publishing and handed back to the caller.
        var text = Outcome("TalbeRia was not deactivated.", result);
        Publish();
        return text;
    }

    public async Task<string> ClearActivityAsync(IConfirmPrompt confirm, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(confirm);
        // With no status held, the history is cleared without asking.
        if (Reported is { } status && AsksBeforeLowering(status)
            && await confirm.ConfirmAsync(ClearRequest, cancellationToken) != ConfirmResult.Confirmed)
            return "";
        await ClearHistoryAsync(cancellationToken);
        return _feedNotice;
    }

    public async Task ClearHistoryAsync(CancellationToken cancellationToken)
    {
        // Applied when confirmed, unlike the other actions here, which retry after an unlock.
        var result = await _session.SaveAsync(new Intent.ClearHistory(), SettingSection.Preferences,
            SaveDisposition.ApplyWhenConfirmed, cancellationToken);
        if (result.Kind is SaveResultKind.Applied or SaveResultKind.Retried)
        {
            // On success the local feed is cleared, and service rows already read become empty
            // while null stays null. The clear mark is set to now, clamped at zero so a clock
            // before 1970 is not cast to a huge ulong.
            _clearFeed?.Invoke();
            _service = _service is null ? null : Array.Empty<ShieldActionView>();
            _serviceCleared = (ulong)Math.Max(0L, _clock().ToUnixTimeMilliseconds());
        }
        _feedNotice = Outcome("Recent activity was not cleared.", result);
        Publish();
    }

    public async Task<string> ArmUlyssesFromDashboardAsync(double length, UlyssesUnit unit, IConfirmPrompt confirm, CancellationToken cancellationToken)
    {
        var result = await ArmUlyssesAsync(length, unit, confirm, cancellationToken);
        // Empty when the change applied or nothing was attempted; otherwise the failure notice.
        return result.Applied || ReferenceEquals(result, CommitmentResult.Nothing) ? "" : _commitmentNotice;
    }

    /// <summary>Rows already read off the local ledger, handed over so they
    /// are not read a second time.</summary>
    public void PinFeed(IReadOnlyList<ShieldActionView> rows)
    {
        // Pinned rows win over every later read in ReadActions, bypassing the merge and account
        // resolution.
        _pinnedFeed = rows;
        RefreshFeed();
    }

    /// <summary>Publish only when the rows changed, so a pass that changes
    /// nothing publishes nothing.</summary>
    private void ReloadActions()
    {
        var rows = ReadActions();
        // ReadActions returns _actions itself when nothing differs, so this reference test is
        // enough.
        if (ReferenceEquals(rows, _actions)) return;
        _actions = rows;
        // Already on the UI thread when reached through RefreshFeed, and recompute is false so the
        // feed is not read a second time.
        PublishCore(false);
    }

    private IReadOnlyList<ShieldActionView> ReadActions()
    {
        var rows = _pinnedFeed ?? ActivityAccounts.Resolve(Merged(_readFeed()), _session.Status);
        // Rows are compared with value equality, one by one.
        return SameActions(_actions, rows) ? _actions : rows;
    }

    /// <summary>Reads the service's ledger page by page. An answer that is not
    /// a ledger forgets what was read before; a ledger that changes while it
    /// is being read is read again next time.</summary>
    private async Task ReadServiceActivityAsync(CancellationToken cancellationToken)
    {
        // Sends the known revision; an unchanged reply keeps the rows from before.
        var reply = await _session.ReadActivityAsync(new ProtocolBody.GetActivity(_serviceRevision, null), cancellationToken);
        if (reply is ProtocolBody.ActivityUnchanged) return;
        // A reply that is not a ledger resets all three, so the next read asks without a revision.
        if (reply is not ProtocolBody.Activity page)
        {
            _service = null;
            _serviceCleared = 0;
            _serviceRevision = null;
            return;
        }

        var rows = new List<ShieldActionView>(page.Rows.Count);
        var revision = page.Revision;
        var pages = 1;
        ulong? previousCursor = null;
        while (true)
        {
            foreach (var row in page.Rows)
            {
                // Rows FromActivity cannot turn into a view are skipped.
                if (ShieldActionFeed.FromActivity(row, Zone, CultureInfo.CurrentCulture) is { } view)
                    rows.Add(view);
            }
            // Stops when the service has no more rows or sends an empty page.
            if (!page.More || page.Rows.Count == 0) break;
            // The next page is asked for from the timestamp of the last row read.
            var cursor = page.Rows[page.Rows.Count - 1].AtMs;
            // Reading stops after MaxActivityPages pages, keeping what was read.
            if (pages >= MaxActivityPages) break;
            // The cursor must fall strictly; for 500 then 500 the loop stops. On the first pass
            // previousCursor is null, the lifted comparison is false, and reading goes on.
            if (cursor >= previousCursor) break;
            previousCursor = cursor;
            // A reply that is not a ledger becomes null through the as cast.
            var next = await _session.ReadActivityAsync(new ProtocolBody.GetActivity(null, cursor), cancellationToken) as ProtocolBody.Activity;
            // A changed revision or a stray reply drops this read, keeps the previous rows and
            // clears the revision, so the next refresh reads every page again.
            if (next is null || next.Revision != revision)
            {
                _serviceRevision = null;
                return;
            }
            page = next;
            pages++;
        }
        _service = rows;
        // The clear mark comes from the last page read.
        _serviceCleared = page.ClearedThroughMs;
        _serviceRevision = revision;
    }

    /// <summary>The local ledger with the service's rows alongside it, newest
    /// first. Local rows from before the service's clear are dropped, a local
    /// row with no account is the own account's, and a row both hold shows
    /// once.</summary>
    private IReadOnlyList<ShieldActionView> Merged(IReadOnlyList<ShieldActionView> local)
    {
        // Falls back to an empty account when no own account is known.
        var own = OwnAccountSid() ?? "";
        // Keeps only local rows strictly newer than the service's clear; with a mark of 1000, a
        // row at 1000 is dropped and one at 1001 is kept. Min keeps a ulong mark above
        // long.MaxValue from wrapping.
        var kept = local
            .Where(row => row.AtMs > (long)Math.Min(_serviceCleared, long.MaxValue))
            .Select(row => row.AccountSid.Length > 0 ? row : row with { AccountSid = own });
        // Service rows come first, so DistinctBy keeps the service's copy of a shared row. The
        // result is sorted newest first and cut to MaxActivityPages rows.
        return [.. (_service ?? Array.Empty<ShieldActionView>())
            .Concat(kept)
            .DistinctBy(row => (row.AtMs, row.Shield, row.Title, row.AccountSid))
            .OrderByDescending(row => row.AtMs)
            .Take(MaxActivityPages)];
    }

    private static string? SignedInSid()
    {
        // Off Windows there is no account to report.
        if (!OperatingSystem.IsWindows()) return null;
        try
        {
            // A security exception while reading the identity also reports no account.
            return WindowsIdentity.GetCurrent().User?.Value;
        }
        catch (SecurityException)
        {
            return null;
        }
    }

    /// <summary>Whether two reads say the same thing, row for row.</summary>
    private static bool SameActions(IReadOnlyList<ShieldActionView> left, IReadOnlyList<ShieldActionView> right)
    {
        // Different lengths differ at once; otherwise the rows are compared in order.
        if (left.Count != right.Count) return false;
        for (var i = 0; i < left.Count; i++) if (left[i] != right[i]) return false;
        return true;
    }

    /// <summary>
    /// Both distraction changes share one path and differ only in the plan they build from the
    /// current state.
    /// </summary>
    public Task<SaveResult> ChooseWayAsync(DistractionMode way, IConfirmPrompt confirm, CancellationToken cancellationToken) =>
        ChangeDistractionAsync(state => DistractionPlan.ForWay(state, way), confirm, cancellationToken);

    public Task<SaveResult> ToggleCategoryAsync(ScopeId scope, bool on, IConfirmPrompt confirm, CancellationToken cancellationToken) =>
        ChangeDistractionAsync(state => DistractionPlan.ForCategory(state, scope, on), confirm, cancellationToken);
}
