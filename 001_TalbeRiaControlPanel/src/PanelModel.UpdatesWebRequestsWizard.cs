using System.Collections.Concurrent;
using System.Threading;

namespace TalbeRia.ControlPanel;

public sealed partial class PanelModel
{
    private async Task LoadAccountAsync(CancellationToken cancellationToken)
    {
        // Cleared before the request, so the dim state lasts only until this load runs.
        _accountStale = false;
        // Only an empty page shows Loading; a remembered account stays on screen while the servers
        // are asked.
        if (_signIn.Account is null)
        {
            _signIn = _signIn with { Load = AccountLoad.Loading };
        }

        var reply = await _session.SendSessionAsync(ProtocolBody.GetAccount.Instance, cancellationToken).ConfigureAwait(true);
        if (reply is ProtocolBody.Account account)
        {
            _signIn = _signIn with { Account = account.Info, Load = AccountLoad.Loaded };
        }
        else if (reply is ProtocolBody.ErrorBody
                 {
                     Reason: Reason.NoLicenseKey or Reason.SubscriptionLapsed or Reason.NoAccount
                         or Reason.LicenseMoved,
                 })
        {
            // A refusal that ends this chain: the sign-in is gone. LicenseMoved is one too: the
            // account service refused BEFORE contacting the account (Doc 07 §8.5(d)), so the old
            // account's data never left.
            _signIn = _signIn with { Account = null, Load = AccountLoad.SignedOut };
        }
        else if (reply is ProtocolBody.ErrorBody { Reason: Reason.LicenseUnreachable or Reason.Offline or Reason.ServerError })
        {
            // A transient refusal leaves the DISPLAY to the unreachable line now — D76: "transient
            // failures remain recoverable rather than silently disappearing", and what was on the
            // page stays on the page.
            _signIn = _signIn with { Load = AccountLoad.Offline };
        }
        else if (reply is null)
        {
            // No reply at all keeps whatever is remembered: Offline over a known account,
            // NeverLoaded when there never was one.
            _signIn = _signIn with { Load = _signIn.Account is null ? AccountLoad.NeverLoaded : AccountLoad.Offline };
        }
        else if (SignInView.HasPlace(_session.Status))
        {
            // Any other reply while the service still reports a place is treated like no reply,
            // not as a sign-out.
            _signIn = _signIn with { Load = _signIn.Account is null ? AccountLoad.NeverLoaded : AccountLoad.Offline };
        }
        else
        {
            // Any other reply with no place behind it clears the account.
            _signIn = _signIn with { Account = null, Load = AccountLoad.SignedOut };
        }

        // Noted after the exchange, so a pipe that dropped during the load is still recorded.
        if (!_session.PipeUp)
        {
            _pipeWasDown = true;
        }
    }

    /// <summary>
    /// The operator opened the page this session: what is remembered is dim for a moment while the
    /// servers are asked, not corrected.
    /// </summary>
    private void AccountPageShown()
    {
        _accountStale = true;
    }

    /// <summary>The token for a reply's reason — see
    /// <see cref="ProtocolCodec.ReasonToken"/>; no reply at all reads as offline.</summary>
    private static string TokenOf(ProtocolBody? reply)
    {
        var reason = ReasonOf(reply);
        // Only a missing reply reads as offline; an error that itself carries Unknown still goes
        // through ReasonToken.
        return reason == Reason.Unknown && reply is null ? "offline" : ProtocolCodec.ReasonToken(reason);
    }

    /// <summary>
    /// Anything that is neither an error nor a refused intent counts as BadPayload, a successful
    /// reply included. Only a missing reply maps to Unknown.
    /// </summary>
    private static Reason ReasonOf(ProtocolBody? reply) => reply switch
    {
        ProtocolBody.ErrorBody { Reason: { } err } => err,
        ProtocolBody.IntentResult { Result: IntentOutcome.Refused refused } => refused.Reason,
        null => Reason.Unknown,
        _ => Reason.BadPayload,
    };

    private void SetSignIn(SignInDraft next)
    {
        _signIn = next;
        Publish();
    }

    private void SetSettingsFile(SettingsFileDraft next)
    {
        _settingsFile = next;
        Publish();
    }

    /// <summary>
    /// Ask for a check and leave the drawer fresh when it is done.
    /// </summary>
    public async Task CheckForUpdatesAsync(CancellationToken cancellationToken)
    {
        // Taken before the request goes out, so the deadline counts from the ask and not from the
        // first poll.
        var started = _clock();
        // Clear any stamp left by an earlier check so this one is timed from scratch, not judged
        // stalled on arrival. The lock is shared with TrackUpdateCheck, which may stamp again
        // while this call waits.
        lock (_checkGate)
        {
            _checkingSince = null;
        }

        await _session.CheckForUpdatesAsync(cancellationToken);
        Publish(recompute: true);
        // Poll until the service leaves the Checking phase or the deadline passes, whichever comes
        // first.
        while (StillChecking() && _clock() - started < UpdateCheckDeadline)
        {
            await Delay(UpdateCheckPoll, cancellationToken);
            await _session.RefreshAsync(cancellationToken);
            Publish(recompute: true);
        }

        if (StillChecking())
        {
            lock (_checkGate)
            {
                // The stamp is pushed back to the earlier of a tracked start and this call's
                // start. The loop above has already run out the deadline, so UpdateCheckStalled
                // now reports true and the drawer stops waiting.
                _checkingSince = _checkingSince is { } since && since < started ? since : started;
            }

            Publish(recompute: true);
        }
    }

    /// <summary>
    /// Take the operator to the section that carries the updater, wherever the drawer happens to be.
    /// </summary>
    public void OpenUpdates()
    {
        _preferencesTarget = "sb-updates";
        // Already on Preferences, so a publish alone lets the host pick up the new target.
        if (_page is PanelPage.Preferences)
        {
            Publish();
        }
        else
        {
            Select(PanelPage.Preferences);
        }
    }

    /// <summary>
    /// Whether the host should put the requested section under the operator; true once per request.
    /// </summary>
    public bool TakePreferencesTarget()
    {
        // The target is kept while another page is showing, so it is consumed only once
        // Preferences is actually up.
        if (_page is not PanelPage.Preferences || _preferencesTarget.Length is 0)
        {
            return false;
        }

        _preferencesTarget = string.Empty;
        return true;
    }

    private bool StillChecking() =>
        _session.Status?.Update is { Phase: UpdatePhase.Checking };

    /// <summary>
    /// Make sure Settings can be opened: activate a pending request when activation is already
    /// enabled, else ask to open the unlock and refresh. Both ask the SERVICE; neither changes
    /// anything the service has not applied first (Doc 07 §3.5).
    /// </summary>
    public async Task UnlockSettingsAsync(CancellationToken cancellationToken)
    {
        var status = Reported;
        if (status is { ActivateEnabled: true })
        {
            await ActivatePendingAsync(cancellationToken);
        }
        else
        {
            await OpenUnlockAsync(cancellationToken);
            await RefreshAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Ask acceptance to download (and verify) the update for the recognised version. The panel never
    /// holds the package or runs it — acceptance does both, so the model asks and simply reports.
    /// </summary>
    public async Task PrepareUpgradeAsync(CancellationToken cancellationToken)
    {
        var result = await _session.SaveAsync(
            new Intent.PrepareUpgrade(),
            SettingSection.Preferences,
            SaveDisposition.RetryAfterUnlock,
            cancellationToken);

        switch (result.Kind)
        {
            case SaveResultKind.Applied or SaveResultKind.Retried:
                Say(
                    "Ready. Run the installer you downloaded within 10 minutes. Setup closes this window, and that is fine.",
                    NoticeSeverity.Success);
                break;
            case SaveResultKind.Waiting:
                Say("Unlock requested. Nothing has changed yet. Make your change after you activate.", NoticeSeverity.Info);
                break;
            case SaveResultKind.Abandoned or SaveResultKind.WaitCancelled:
                Say("Unlock request cancelled. Settings stay locked, and a new request starts the full wait again.", NoticeSeverity.Info);
                break;
            default:
                Say(Outcome("The update is not ready.", result), NoticeSeverity.Error);
                break;
        }

        Publish(recompute: true);
    }

    private void TrackUpdateCheck(ServiceStatus? status)
    {
        lock (_checkGate)
        {
            if (status?.Update is { Phase: UpdatePhase.Checking })
            {
                // ??= keeps the first sighting, so repeated Checking reports never push the stall
                // deadline later.
                _checkingSince ??= _clock();
            }
            else if (status is not null)
            {
                _checkingSince = null;
            }
        }
    }

    /// <summary>
    /// Whether a started check has lasted long enough that the drawer should stop waiting for it.
    /// </summary>
    private bool UpdateCheckStalled()
    {
        lock (_checkGate)
        {
            return _checkingSince is { } since && _clock() - since >= UpdateCheckDeadline;
        }
    }

    /// <summary>Outstanding and recent web requests the service reported.</summary>
    public IReadOnlyList<WebRequestStatus> WebRequests =>
        _session.Status?.WebRequests ?? Array.Empty<WebRequestStatus>();

    /// <summary>The one outstanding restore-from-backup decision, or null when there is none (Doc 07 §10).</summary>
    public RestorePending? RestorePending => _session.Status?.RestorePending;

    /// <summary>
    /// Apply a reported request through Acceptance - the panel never writes the rule itself
    /// (Doc 07 §3.5). Goes through the save path, so a locked change offers the unlock rather than
    /// failing silently.
    /// </summary>
    public Task<SaveResult> ApplyWebRequestAsync(WebRequestStatus request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        return SaveWebAsync(new Intent.ApplyWebRequest(request.Id), cancellationToken, WaitingCardView.NoteFor(request));
    }

    public Task<SaveResult> DismissWebRequestAsync(WebRequestStatus request, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        return SaveWebAsync(new Intent.DismissWebRequest(request.Id), cancellationToken);
    }

    /// <summary>
    /// Answer the one outstanding restore-from-backup choice as a setting. Goes through the save
    /// path like any setting: a locked choice offers the unlock and the answer retries.
    /// </summary>
    public Task<SaveResult> ApplyRestorePendingAsync(CancellationToken cancellationToken)
    {
        return SaveWebAsync(new Intent.ApplyRestorePending(), cancellationToken, RestorePending is { } rp ? WaitingCardView.NoteFor(rp) : null);
    }

    public Task<SaveResult> DismissRestorePendingAsync(CancellationToken cancellationToken)
    {
        return SaveWebAsync(new Intent.DismissRestorePending(), cancellationToken);
    }

    /// <summary>
    /// The state of the Saving row at the top of the Dashboard. The dashboard's answer is the
    /// model's to hold: a host holds no request state.
    /// </summary>
    public SaveIndicatorModel DashboardSaving => _saveIndicators[PanelPage.Dashboard];

    /// <summary>
    /// Apply the card's own rule (Doc 07 §10): a request through the ordinary save path — a locked
    /// rule offers the unlock and retries — or the restore-from-backup decision.
    /// </summary>
    public Task<string> ApplyWaitingAsync(WaitingCardView card, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(card);
        if (card.Kind == WaitingKind.RestorePending)
        {
            // The card may outlive the decision it shows, so RestorePending is read again; an
            // empty string means nothing was sent.
            return RestorePending is not null
                ? TrackWaitingAsync(() => ApplyRestorePendingAsync(cancellationToken))
                : Task.FromResult(string.Empty);
        }

        var request = WaitingRequest(card);
        // A card whose wait is not ready is shown, not offered: showing it is recognizing it.
        return request is null || request.Wait?.IsReady(_clock()) is false
            ? Task.FromResult(string.Empty)
            : TrackWaitingAsync(() => ApplyWebRequestAsync(request, cancellationToken));
    }

    public Task<string> DismissWaitingAsync(WaitingCardView card, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(card);
        if (card.Kind == WaitingKind.RestorePending)
        {
            return RestorePending is not null
                ? TrackWaitingAsync(() => DismissRestorePendingAsync(cancellationToken))
                : Task.FromResult(string.Empty);
        }

        var request = WaitingRequest(card);
        // Dismissing does not wait for readiness the way applying does.
        return request is null ? Task.FromResult(string.Empty) : TrackWaitingAsync(() => DismissWebRequestAsync(request, cancellationToken));
    }

    private WebRequestStatus? WaitingRequest(WaitingCardView card) =>
        WebRequests.FirstOrDefault(request => string.Equals(request.Id, card.RequestId, StringComparison.Ordinal));

    /// <summary>
    /// One answer at a time. A card that sits where the page below it can re-render would otherwise
    /// queue the same request twice.
    /// </summary>
    private async Task<string> TrackWaitingAsync(Func<Task<SaveResult>> answer)
    {
        // The flag is tested and set with no await between, so a second answer started on the same
        // context sees it and returns no notice.
        if (_waitingAnswering)
        {
            return string.Empty;
        }

        _waitingAnswering = true;
        // Published once the flag is up, so the host can show the answer as in progress before the
        // save starts.
        Publish();
        try
        {
            DashboardSaving.Begin();
            SaveResult result;
            try
            {
                result = await answer();
            }
            catch
            {
                // The Saving row is closed as failed before the exception goes on, so it is never
                // left spinning.
                DashboardSaving.End(SaveOutcome.Failure(), _clock());
                throw;
            }

            var notice = Outcome(string.Empty, result).Trim();
            switch (result.Kind)
            {
                case SaveResultKind.Applied or SaveResultKind.Retried:
                    DashboardSaving.End(SaveOutcome.Success, _clock());
                    break;
                // None of these applied or failed anything, so the row returns to rest instead of
                // showing an outcome.
                case SaveResultKind.Unchanged or SaveResultKind.Abandoned or SaveResultKind.Waiting or SaveResultKind.WaitCancelled:
                    DashboardSaving.Reset();
                    break;
                default:
                    // With no notice text, the row carries the failure itself; with a notice, the
                    // row stays quiet and the notice speaks.
                    DashboardSaving.End(notice.Length is 0 ? NotApplied(result) : SaveOutcome.Quieted, _clock());
                    break;
            }

            return notice;
        }
        finally
        {
            // Cleared in finally so an exception from the answer never leaves every later card
            // refused.
            _waitingAnswering = false;
            Publish();
        }
    }

    /// <summary>
    /// Answer a request and hand the rebuilt dashboard to whatever is showing it.
    /// </summary>
    private async Task<SaveResult> SaveWebAsync(Intent intent, CancellationToken cancellationToken, ChangeNote note = null)
    {
        var result = await _session.SaveAsync(
            intent,
            SettingSection.Shields,
            SaveDisposition.RetryAfterUnlock,
            cancellationToken,
            note).ConfigureAwait(true);

        // A changed answer shifts the Saving row's place in the dashboard, so it is re-read by full
        // replacement like every other status change.
        Publish(recompute: true);
        return result;
    }

    /// <summary>
    /// Whether the first-run setup wizard has just finished in this window.
    /// </summary>
    public bool SetupJustFinished => _setupJustFinished;

    /// <summary>
    /// Put away the Dashboard suggestion under <paramref name="page"/>. Only while the app runs,
    /// so a fresh start offers it again.
    /// </summary>
    public void DismissFirstRun(PanelPage page)
    {
        // Add reports false for a page already put away, so a repeat dismissal publishes nothing.
        if (_firstRunDismissed.Add(page))
        {
            Publish();
        }
    }

    private void VisitFirstRun(PanelPage page)
    {
        _firstRunVisited.Add(page);
    }

    /// <summary>
    /// The first-run setup wizard, or <c>null</c> when its rule is already in force and this is a
    /// repeat open (Doc 07 §12.3: later opens "show normal management instead").
    /// </summary>
    public WizardView? Wizard => WizardView.From(Snapshot());

    public WizardProgress Progress => new()
    {
        Step = _wizardStep,
        Tier = _wizardTier ?? 0,
        EarlyIntent = _draft.EarlyIntent,
        EarlyIntentGrace = _draft.EarlyIntentGrace,
        Distraction = _draft.Distraction,
        Categories = _draft.Categories,
        CoolOff = _draft.CoolOff,
        CoolCount = _draft.CoolCount,
        CoolWindowMinutes = _draft.CoolWindowMinutes,
        CoolBlockMinutes = _draft.CoolBlockMinutes,
        SafeReveal = _draft.SafeReveal,
        Redact = _draft.Redact,
    };

    /// <summary>
    /// Carry an earlier choice back in: the step it reached and the switches it kept, clamped where
    /// they can be hand-edited out of range — the same clamps the rules apply.
    /// </summary>
    public void ResumeWizard(WizardProgress progress)
    {
        ArgumentNullException.ThrowIfNull(progress);
        // The tier is clamped first because the resumed step depends on it.
        _wizardTier = Math.Clamp(progress.Tier, 0, 2);
        _wizardStep = WizardRules.ResumedStep(Math.Clamp(progress.Step, 1, 7), _wizardTier.Value);
        // A whole-distraction choice carries no per-category set, so categories are forced off;
        // missing categories also read as all off.
        var categories = progress.Distraction ? ScopeFlags.AllOff : progress.Categories ?? ScopeFlags.AllOff;
        _draft = _draft with
        {
            EarlyIntent = progress.EarlyIntent,
            EarlyIntentGrace = progress.EarlyIntentGrace,
            Distraction = progress.Distraction,
            Categories = categories,
            CoolOff = progress.CoolOff,
            CoolCount = WizardRules.CoolClamp(CoolOffNumber.Count, progress.CoolCount),
            CoolWindowMinutes = WizardRules.CoolClamp(CoolOffNumber.Window, progress.CoolWindowMinutes),
            CoolBlockMinutes = WizardRules.CoolClamp(CoolOffNumber.Block, progress.CoolBlockMinutes),
            SafeReveal = progress.SafeReveal,
            Redact = progress.Redact,
            Errors = WizardErrors.None,
        };
        Publish();
    }

    public void SetWizardStep(int step)
    {
        // Out-of-range steps and steps the current tier skips are ignored without a notice.
        if (step is < 1 or > 7 || !WizardRules.InSteps(step, _wizardTier ?? 0))
        {
            return;
        }

        _wizardStep = step;
        _wizardNotice = string.Empty;
        _draft = _draft with { Errors = WizardErrors.None };
        Publish();
    }

    public void WizardBack() => SetWizardStep(WizardRules.PreviousStep(_wizardStep, _wizardTier ?? 0));

    /// <summary>Choose the level that decides which steps and defaults apply (Doc 07 §12.3).</summary>
    public void ChooseWizardTier(int tier)
    {
        _wizardTier = Math.Clamp(tier, 0, 2);
        _wizardNotice = string.Empty;
        _draft = _draft with { Errors = WizardErrors.None };
        Publish();
    }

    /// <summary>Choose the commitment mode (Doc 07 §12.3's commitment screen).</summary>
    public void ChooseWizardMode(PartnerMode mode)
    {
        _draft = _draft with { PartnerMode = mode, Errors = WizardErrors.None };
        Publish();
    }

    public void ChooseWizardHow(WizardHow how)
    {
        _draft = _draft with { How = how, Errors = WizardErrors.None };
        Publish();
    }

    public void SetWizardDelay(ulong minutes)
    {
        // Zero is raised to one minute; the delay is never stored as zero.
        _draft = _draft with { DelayMinutes = Math.Max(1, minutes) };
        Publish();
    }

    public void SetWizardLocked(LockedHoursForm locked)
    {
        ArgumentNullException.ThrowIfNull(locked);
        _draft = _draft with { Locked = locked };
        Publish();
    }

    /// <summary>
    /// Any switch may be set directly — no confirmation.
    /// </summary>
    public void SetWizardSwitch(WizardSwitch choice, bool on)
    {
        var next = choice switch
        {
            WizardSwitch.EarlyIntent => _draft with { EarlyIntent = on },
            WizardSwitch.EarlyIntentGrace => _draft with { EarlyIntentGrace = on },
            WizardSwitch.CoolOff => _draft with { CoolOff = on },
            WizardSwitch.SafeReveal => _draft with { SafeReveal = on },
            _ => _draft with { Redact = on },
        };
        if (next == _draft)
        {
            return;
        }

        _draft = next;
        Publish();
    }

    /// <summary>Clamped before it is stored, so the setting is never a garbled value.</summary>
    public void SetWizardCoolNumber(CoolOffNumber which, int value)
    {
        var clamped = WizardRules.CoolClamp(which, value);
        var next = which switch
        {
            CoolOffNumber.Count => _draft with { CoolCount = clamped },
            CoolOffNumber.Window => _draft with { CoolWindowMinutes = clamped },
            _ => _draft with { CoolBlockMinutes = clamped },
        };
        if (next == _draft)
        {
            return;
        }

        _draft = next;
        Publish();
    }

    /// <summary>The recommended values, not the field floors (Doc 06 §3.9.5; §3.13).</summary>
    public void UseRecommendedCoolOff()
    {
        // Set directly rather than through CoolClamp, so these stay the recommended values and not
        // the floors.
        var next = _draft with
        {
            CoolCount = 3,
            CoolWindowMinutes = 3,
            CoolBlockMinutes = 10,
        };
        if (next == _draft)
        {
            return;
        }

        _draft = next;
        Publish();
    }

    /// <summary>
    /// Choose how distraction is reduced, asking the host to confirm when the plan carries a
    /// question.
    /// </summary>
    public Task<bool> ChooseWizardWayAsync(DistractionMode way, IConfirmPrompt confirm, CancellationToken cancellationToken)
    {
        return ChooseWizardAsync(DistractionPlan.ForWay(WizardState(), way), confirm, cancellationToken);
    }

    /// <summary>Toggle one shared category without removing the whole distraction.</summary>
    public Task<bool> ChooseWizardCategoryAsync(ScopeId scope, bool on, IConfirmPrompt confirm, CancellationToken cancellationToken)
    {
        return ChooseWizardAsync(DistractionPlan.ForCategory(WizardState(), scope, on), confirm, cancellationToken);
    }

    public void SetWizardCategoriesOpen(bool open)
    {
        if (_draft.CategoriesOpen == open)
        {
            return;
        }

        _draft = _draft with { CategoriesOpen = open };
        Publish();
    }

    private DistractionState WizardState() => new(_draft.Way, _draft.Pending);

    private void AdvanceWizardSeat()
    {
        if (!_wizardFirstRun || _session.Status is not { } status)
        {
            return;
        }

        if (!SignInView.HasPlace(status))
        {
            _wizardSawNoPlace = true;
            return;
        }

        // Nothing to adopt unless the place was seen missing earlier in this first run.
        if (!_wizardSawNoPlace)
        {
            return;
        }

        if (SignInRules.Protected(status, null))
        {
            // The place came back and the configuration already coheres with its own account:
            // record what it holds as the operator's own choice instead of invoking the restore
            // path, which would tear out the intended state and ask afterwards.
            _wizardSawNoPlace = false;
            // The tier follows the restored configuration so the steps and defaults match what was
            // adopted.
            _draft = WizardRules.Restored(_draft, status);
            _wizardTier = Math.Clamp(status.Tier, 0, 2);
            return;
        }

        // On step 2 the flag stays set, so a later status can still adopt the returned
        // configuration there.
        if (_wizardStep != 2)
        {
            _wizardSawNoPlace = false;
        }
    }

    private void AdvanceWizardRow()
    {
        // The categories row is shown while a delayed change is pending or categories are the
        // chosen way.
        var shown = _draft.Pending != DistractionPending.None || _draft.Way.Mode == DistractionMode.Categories;
        if (shown == _draft.CategoriesShown)
        {
            return;
        }

        _draft = _draft with
        {
            CategoriesShown = shown,
            CategoriesOpen = shown ? DistractionView.CategoriesStartOpen(_draft.Way) : _draft.CategoriesOpen,
        };
    }

    /// <summary>
    /// Returns whether the choice completed.
    /// </summary>
    private async Task<bool> ChooseWizardAsync(DistractionPlan? plan, IConfirmPrompt confirm, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(confirm);
        if (plan is null)
        {
            return false;
        }

        var question = plan.Confirm;
        var confirmed = question is null
            || await confirm.ConfirmAsync(question, cancellationToken).ConfigureAwait(true) is ConfirmResult.Confirmed;
        if (!confirmed)
        {
            // A declined confirmation still publishes so the host redraws the control the operator
            // touched, but the draft is left as it was.
            Publish();
            return false;
        }

        _draft = _draft with
        {
            Distraction = plan.Next.Main,
            Categories = plan.Next.Scopes,
            Remembered = plan.Next.Remembered,
            Pending = plan.NextPending,
        };
        Publish();
        return true;
    }

    /// <summary>
    /// Take typed text into the wizard. The passwords are kept aside and change nothing on screen.
    /// </summary>
    public void SetWizardText(WizardField field, string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        switch (field)
        {
            case WizardField.Password:
                // Passwords are kept out of _draft, so Progress never carries them and typing them
                // triggers no publish.
                _wizardPassword = text;
                return;
            case WizardField.PasswordAgain:
                _wizardPasswordAgain = text;
                return;
            default:
                var next = field switch
                {
                    WizardField.PartnerName => _draft with { PartnerName = text },
                    WizardField.PartnerEmail => _draft with { PartnerEmail = text },
                    _ => _draft with { DisplayName = text },
                };
                if (next == _draft)
                {
                    return;
                }

                _draft = next;
                Publish();
                return;
        }
    }

    /// <summary>
    /// Advance (Doc 07 §12.3). Gating steps validate against <see cref="WizardRules"/> before
    /// advancing; the last step finishes.
    /// </summary>
    public async Task WizardNextAsync(CancellationToken cancellationToken)
    {
        // Nothing advances while the pipe is down or a finish is in flight.
        if (!_session.PipeUp || _draft.Busy)
        {
            return;
        }

        var tier = _wizardTier ?? 0;
        switch (_wizardStep)
        {
            case 2:
                // Step 2 advances only when a licence is in place and no sign-in choice is under
                // way; otherwise the button does nothing.
                if (WizardLicensed && _signIn.Choice.Stage == default)
                {
                    break;
                }

                return;
            case 5:
            {
                var errors = WizardRules.Commitment(tier, Reported?.PasswordSet is true, _wizardPassword, _wizardPasswordAgain);
                // HowInvalid runs only when the commitment entries pass, so its error never hides
                // a password error.
                if (Invalid(errors) || HowInvalid(tier))
                {
                    return;
                }

                break;
            }
            case 6:
                if (Invalid(WizardRules.Partner(_draft, false)))
                {
                    return;
                }
                break;
        }

        // Step 7 is the last step; finishing replaces advancing there.
        if (_wizardStep == 7)
        {
            await FinishWizardAsync(cancellationToken).ConfigureAwait(true);
        }
        else
        {
            SetWizardStep(WizardRules.NextStep(_wizardStep, tier));
        }
    }

    /// <summary>
    /// Finish (Doc 07 §12.3 "Activate"): without a licence in place, go back to the licence step;
    /// otherwise apply the wizard's choices and stop with the notice when applying did not succeed.
    /// </summary>
    public async Task FinishWizardAsync(CancellationToken cancellationToken)
    {
        if (_draft.Busy)
        {
            return;
        }

        if (!WizardLicensed)
        {
            // Choosing a level is not finishing it.
            _wizardStep = 2;
            _wizardNotice = string.Empty;
            _draft = _draft with { Errors = WizardErrors.None, FocusSerial = _draft.FocusSerial + 1 };
            Publish();
            return;
        }

        _draft = _draft with { Busy = true };
        Publish();
        string notice;
        try
        {
            notice = await ApplyWizardAsync(_wizardTier ?? 0, cancellationToken).ConfigureAwait(true);
        }
        finally
        {
            _draft = _draft with { Busy = false };
        }

        // On failure the passwords are kept, so a retry does not need them typed again.
        if (notice.Length > 0)
        {
            WizardStop(notice);
            return;
        }

        _wizardNotice = string.Empty;
        _wizardPassword = string.Empty;
        _wizardPasswordAgain = string.Empty;
        // Set only on a successful apply.
        _setupJustFinished = true;
        Publish(recompute: true);
    }

    /// <summary>
    /// The wizard-shaped "Create password" + Activate (Doc 07 §12.2 item 2): both password entries
    /// and the partner are taken as the wizard's own draft, then the wizard finishes.
    /// </summary>
    public Task ActivateWizardAsync(
        string password,
        string confirm,
        string partnerName,
        string partnerEmail,
        CancellationToken cancellationToken)
    {
        // These overwrite whatever the wizard steps collected. Finishing may still send the
        // operator back to the licence step.
        _wizardPassword = password ?? throw new ArgumentNullException(nameof(password));
        _wizardPasswordAgain = confirm ?? throw new ArgumentNullException(nameof(confirm));
        _draft = _draft with
        {
            PartnerName = partnerName ?? throw new ArgumentNullException(nameof(partnerName)),
            PartnerEmail = partnerEmail ?? throw new ArgumentNullException(nameof(partnerEmail)),
        };
        return FinishWizardAsync(cancellationToken);
    }

    /// <summary>Record a new password as a setting (Doc 07 §9.2, §12.3).</summary>
    public async Task SetPasswordAsync(string password, CancellationToken cancellationToken)
    {
        // The reply is discarded; the refresh that follows shows whether the password took.
        await _session.ExchangeAsync(new ProtocolBody.SetPassword(password), cancellationToken)
            .ConfigureAwait(true);
        Publish(recompute: true);
    }

    private bool HowInvalid(int tier)
    {
        if (WizardRules.HowError(tier, _draft.PartnerMode, _draft).Length == 0)
        {
            return false;
        }

        // Any how-error is shown as a locked-hours error and replaces other errors on the step.
        _draft = _draft with { Errors = new WizardErrors { LockedHours = true }, FocusSerial = _draft.FocusSerial + 1 };
        Publish();
        return true;
    }

    private bool Invalid(WizardErrors errors)
    {
        if (!errors.Any)
        {
            // The valid path does not publish; the caller's step change does.
            _draft = _draft with { Errors = WizardErrors.None };
            return false;
        }

        // FocusSerial is bumped on every failed check so the host refocuses the first error, even
        // when the errors are unchanged.
        _draft = _draft with { Errors = errors, FocusSerial = _draft.FocusSerial + 1 };
        Publish();
        return true;
    }

    /// <summary>
    /// Whether the service's current licence state lets setup finish. The wizard does not create a
    /// local preflight verdict — its host still refuses a missing or rejected licence in the finish
    /// request (Doc 07 §3.5/§8.9/§9.3).
    /// </summary>
    private bool WizardLicensed =>
        SignInView.HasPlace(Reported) || _signIn.Account is not null
            || Reported?.SignIn is { State: SignInState.SignedIn };
}
