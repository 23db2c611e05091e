using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The shield panel's backend TEA composition root: owns the session, the unlock
/// prompt (via Models/Unlock), the panel rules, and the Shields view function. UI
/// surfaces hold no logic; they forward view-model events here, run prior/post
/// confirmation UI, and render the freshly recomputed ShieldsView.
/// </summary>
public sealed partial class PanelModel
{
    /// <summary>
    /// One shield's keeper, through the service: the same authentication, snapshot,
    /// and resend of an answered intent as every other edit. Turning Early Intent
    /// off takes the confirmation first: a decline abandons, and a server refusal
    /// of a confirmed request comes back as the refusal itself.
    /// </summary>
    /// <param name="cancellationToken">
    /// Abandons the wait for the Unlock code. The service keeps the letter and
    /// nothing is reported as saved without its answer.
    /// </param>
    public async Task<SaveResult> SetShieldAsync(ShieldId shield, bool enabled, IConfirmPrompt confirm, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(confirm);
        // Checked before any snapshot or prompt, so a Distraction call never shows a confirmation.
        RejectDistraction(shield);
        var now = ShieldsView.From(Snapshot());
        // The prompt runs only when Early Intent is on and is being turned off. Turning it on, or
        // off when it is already off, goes straight to the save.
        if (!enabled && shield == ShieldId.EarlyIntent && now.EarlyIntent
            && !await ShieldsConfirmedAsync(confirm, now, ShieldsConfirm.EarlyIntentOff, cancellationToken))
        {
            return new SaveResult(SaveResultKind.Abandoned);
        }
        return await SetShieldAsync(shield, enabled, cancellationToken);
    }

    private static void RejectDistraction(ShieldId shield)
    {
        if (shield == ShieldId.Distraction)
        {
            throw new ArgumentOutOfRangeException(nameof(shield), shield,
                "The Distraction way is one request: use ChooseWayAsync or ToggleCategoryAsync.");
        }
    }

    /// <summary>
    /// The Cool Down switch. Turning a live one off is one press today, so that
    /// button - the service's only way off it - takes a confirmation first.
    /// </summary>
    public async Task<SaveResult> SetCoolOffAsync(bool enabled, IConfirmPrompt confirm, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(confirm);
        var now = ShieldsView.From(Snapshot());
        if (!enabled && now.CoolOff && !await ShieldsConfirmedAsync(confirm, now, ShieldsConfirm.CoolOffOff, cancellationToken))
        {
            return new SaveResult(SaveResultKind.Abandoned);
        }
        // Count, window and block are passed back as the snapshot reports them, so this switch
        // changes only the enabled flag.
        return await ApplyCoolOffAsync(enabled, now.CoolCount, now.CoolWindowMinutes, now.CoolBlockMinutes, cancellationToken);
    }

    /// <summary>
    /// Safe Reveal. Taking it back is the same one press, so off confirms too.
    /// </summary>
    public async Task<SaveResult> SetSafeRevealAsync(bool enabled, IConfirmPrompt confirm, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(confirm);
        var now = ShieldsView.From(Snapshot());
        if (!enabled && now.Reveal && !await ShieldsConfirmedAsync(confirm, now, ShieldsConfirm.SafeRevealOff, cancellationToken))
        {
            return new SaveResult(SaveResultKind.Abandoned);
        }
        return await SaveShieldAsync(new Intent.SetSafeReveal(enabled), cancellationToken);
    }

    /// <summary>
    /// One platform's checkbox: one intent through the same shield save - the
    /// spinner, the unlock prompt, retry-once-unlocked. Taking the last checked
    /// platform off is not this method's problem: the service refuses it, and that
    /// refusal comes back as the save's outcome.
    /// </summary>
    public Task<SaveResult> SetPlatformAsync(PlatformId platform, bool enabled, CancellationToken cancellationToken)
        => SaveShieldAsync(new Intent.SetPlatform(platform, enabled), cancellationToken);

    /// <summary>The Early Intent grace checkbox.</summary>
    public Task<SaveResult> SetEarlyIntentGraceAsync(bool on, CancellationToken cancellationToken)
        => SaveShieldAsync(new Intent.SetPreferences([PreferenceIds.Switch("early_intent_grace", on)]), cancellationToken);

    /// <summary>
    /// The grace period box, in whole seconds. A value out of range drops the
    /// draft; otherwise it is saved as one intent, in milliseconds.
    /// </summary>
    public async Task<SaveResult> SetGraceSecondsAsync(double seconds, CancellationToken cancellationToken)
    {
        // NaN fails every comparison, so it needs its own test. Out-of-range input (below 0, above
        // 60, NaN) never reaches the service: the draft is dropped and the result is Unchanged.
        if (double.IsNaN(seconds) || seconds < 0 || seconds > 60)
        {
            _grace.Cancel();
            Publish(recompute: false);
            return new SaveResult(SaveResultKind.Unchanged);
        }
        // Rounds half away from zero before the unsigned cast: 2.5 becomes 3 and then 3000 ms, 0.4
        // becomes 0. The range check above keeps the cast non-negative.
        var value = (ulong)Math.Round(seconds, MidpointRounding.AwayFromZero);
        var result = await SaveShieldAsync(GraceIntent(value * 1000), cancellationToken);
        // The draft is dropped whatever the save's outcome, so the box then shows the kept value,
        // not the typed one.
        _grace.Cancel();
        Publish(recompute: true);
        return result;
    }

    /// <summary>The Cool Down settings, with minutes sent as milliseconds.</summary>
    public Task<SaveResult> ApplyCoolOffAsync(bool enabled, int closes, int windowMinutes, int blockMinutes, CancellationToken cancellationToken)
    {
        // Negative inputs are clamped to 0 before the unsigned casts. Minutes widen to ulong
        // before multiplying, so even int.MaxValue minutes fits: 15 minutes sends 900_000 ms.
        var intent = new Intent.SetCoolOff(
            enabled,
            (uint)Math.Max(closes, 0),
            (ulong)Math.Max(windowMinutes, 0) * 60_000,
            (ulong)Math.Max(blockMinutes, 0) * 60_000);
        return SaveShieldAsync(intent, cancellationToken);
    }

    /// <summary>A sensitivity slider moved, not yet saved.</summary>
    public void EditSensitivity(ShieldId shield, int percent)
    {
        // Publishes only when the draft reports a change.
        if (LineOf(shield).Edit(percent))
        {
            Publish(recompute: false);
        }
    }

    /// <summary>Saves one shield's sensitivity and returns the customer's sentence for the outcome.</summary>
    public async Task<string> SetSensitivityAsync(ShieldId shield, int percent, CancellationToken cancellationToken)
    {
        var line = LineOf(shield);
        var result = await TrackShieldsAsync(() => _session.SaveAsync(new Intent.SetTripLine(shield, Sensitivity.ToMilli(percent)), SettingSection.Shields, SaveDisposition.RetryAfterUnlock, cancellationToken));
        // Only Applied or Retried keeps the slider at the new value. Any other outcome cancels the
        // draft back to the reported line.
        if (result.Kind is SaveResultKind.Applied or SaveResultKind.Retried)
        {
            line.Saved();
        }
        else
        {
            line.Cancel();
        }
        Publish(recompute: true);
        return CustomerCopy.Outcome("Sensitivity did not change.", result, _session.Refusal, Reported);
    }

    /// <summary>
    /// Moves the shield's sensitivity to the recommended line and asks the service
    /// to follow the recommendation from now on.
    /// </summary>
    public async Task<string> UseRecommendedAsync(ShieldId shield, CancellationToken cancellationToken)
    {
        var line = LineOf(shield);
        var recommended = Reported?.RecommendedLines;
        // Without reported recommendations nothing is edited or sent, and the empty string means
        // no sentence.
        if (recommended is null)
        {
            return string.Empty;
        }
        // The draft moves to the recommended value before the save, so the slider shows it while
        // the request runs. It is cancelled below if the save does not apply.
        line.Edit(Sensitivity.Recommended(shield, recommended));
        Publish(recompute: false);
        var result = await TrackShieldsAsync(() => _session.SaveAsync(new Intent.SetFollowRecommended(shield, true), SettingSection.Shields, SaveDisposition.RetryAfterUnlock, cancellationToken));
        if (result.Kind is SaveResultKind.Applied or SaveResultKind.Retried)
        {
            line.Saved();
        }
        else
        {
            line.Cancel();
        }
        Publish(recompute: true);
        return CustomerCopy.Outcome("Sensitivity did not change.", result, _session.Refusal, Reported);
    }

    /// <summary>The shield's kept sensitivity, in percent.</summary>
    public int SensitivityOf(ShieldId shield)
    {
        // Before the service has reported anything, the initial settings stand in.
        var lines = (Reported?.Settings ?? SettingsStatus.Initial).TripLines;
        return shield switch
        {
            ShieldId.EarlyIntent => Sensitivity.FromMilli(lines.EarlyIntentMilli),
            ShieldId.Distraction => Sensitivity.FromMilli(lines.DistractionMilli),
            _ => throw new ArgumentOutOfRangeException(nameof(shield), shield, "This shield has no sensitivity."),
        };
    }

    /// <summary>The grace period box's text changed, not yet saved.</summary>
    public void EditGrace(double seconds)
    {
        if (_grace.Edit(seconds))
        {
            Publish(recompute: false);
        }
    }

    /// <summary>
    /// The grace window, in milliseconds, saved through the shield keeper.
    /// </summary>
    /// <param name="graceMs">The whole window, in milliseconds, kept through the service.</param>
    public Task<SaveResult> SetGraceAsync(ulong graceMs, CancellationToken cancellationToken)
        => SaveShieldAsync(GraceIntent(graceMs), cancellationToken);

    private static Intent GraceIntent(ulong graceMs)
        => new Intent.SetPreferences([PreferenceIds.Number("grace_ms", graceMs)]);

    /// <summary>
    /// The Lock Down switch: one intent through the same shield save. Its outcome
    /// comes back as the save's result.
    /// </summary>
    public Task<SaveResult> SetSystemLockdownAsync(bool enabled, CancellationToken cancellationToken)
        => SaveShieldAsync(new Intent.SetSystemLockdown(enabled), cancellationToken);

    /// <summary>
    /// The confirmation a way off takes first: a decline abandons; a prompt that
    /// could not run leaves the way as it is and shows the block honestly.
    /// </summary>
    private async Task<bool> ShieldsConfirmedAsync(IConfirmPrompt confirm, ShieldsView now, ShieldsConfirm change, CancellationToken cancellationToken)
    {
        // When the view does not ask for confirmation first, the change goes ahead without a
        // prompt.
        if (!now.ConfirmFirst)
        {
            return true;
        }
        // ConfigureAwait(true) resumes on the caller's context, so the Publish and state writes
        // that follow stay there.
        if (await confirm.ConfirmAsync(ShieldsView.ConfirmRequestFor(change), cancellationToken).ConfigureAwait(true) == ConfirmResult.Confirmed)
        {
            return true;
        }
        // A decline, or any result other than Confirmed, publishes and returns false. The caller
        // then returns Abandoned without sending.
        Publish(recompute: true);
        return false;
    }

    // ---- Sensitivity lines -------------------------------------------------------

    private DraftField<int> LineOf(ShieldId shield) => shield switch
    {
        ShieldId.EarlyIntent => _earlyIntentLine,
        ShieldId.Distraction => _distractionLine,
        _ => throw new ArgumentOutOfRangeException(nameof(shield), shield, "This shield has no sensitivity."),
    };

    /// <summary>One shield save, reported on the Shields page the way every write there is.</summary>
    private async Task<SaveResult> SaveShieldAsync(Intent intent, CancellationToken cancellationToken)
    {
        // Every shield write uses RetryAfterUnlock, so a locked service prompts once and resends.
        var result = await TrackShieldsAsync(() => _session.SaveAsync(intent, SettingSection.Shields, SaveDisposition.RetryAfterUnlock, cancellationToken));
        Publish(recompute: true);
        return result;
    }

    /// <summary>
    /// Runs one Shields save with the indication on, and reports how it ended - but
    /// only where the service has actually answered. Someone declining the unlock
    /// prompt is a shrug the page does not repeat out loud. A save that failed in any
    /// other way is shown plainly - nothing had been saved, and the page says so
    /// rather than going quiet as if it had.
    /// </summary>
    private async Task<SaveResult> TrackShieldsAsync(Func<Task<SaveResult>> save)
    {
        // Begin comes before the save. Every path below ends or resets it, so the indicator is
        // never left running.
        ShieldsSaving.Begin();
        SaveResult outcome;
        try
        {
            outcome = await save();
        }
        catch
        {
            // A thrown save still ends the indicator as a failure before the exception is rethrown
            // to the caller.
            ShieldsSaving.End(SaveOutcome.Failure(), _clock());
            throw;
        }
        switch (outcome.Kind)
        {
            case SaveResultKind.Applied or SaveResultKind.Retried:
                ShieldsSaving.End(SaveOutcome.Success, _clock());
                return outcome;
            // The when guard covers both kinds. A Refused or RetryFailed for DistractionBothWays
            // clears the indicator silently. Any other refusal falls to default and is shown as
            // refused.
            case SaveResultKind.Refused or SaveResultKind.RetryFailed when _session.Refusal == Reason.DistractionBothWays:
                ShieldsSaving.Reset();
                return outcome;
            // These outcomes mean the service wrote nothing it needs to report, so the indicator
            // is reset rather than ended with a verdict.
            case SaveResultKind.Unchanged or SaveResultKind.Abandoned or SaveResultKind.Waiting or SaveResultKind.WaitCancelled or SaveResultKind.NotAutoApplied:
                ShieldsSaving.Reset();
                return outcome;
            default:
                // Default also catches any result kind not listed above, so an unexpected kind is
                // reported as a refusal rather than passed over.
                ShieldsSaving.End(SaveOutcome.Refused(_session.Refusal, _session.Status), _clock());
                return outcome;
        }
    }

    /// <summary>For the shot set: hides the started progress and Unlock panels.</summary>
    public void ShowLockScreenForShots()
    {
        _panelOpen = false;
        _lockError = string.Empty;
        _trackedStatus = null;
        Publish(recompute: true);
    }

    public static PanelModel ForShots(IServiceClient client, IUnlockPrompt prompt, ShotsFeed feed, string buildVersion = "", Func<bool>? ocrEngineProbe = null)
    {
        ArgumentNullException.ThrowIfNull(feed);
        // The shot build uses the UTC clock, and the OCR probe reports present unless one is
        // supplied.
        return new PanelModel(client, prompt, clock: () => DateTimeOffset.UtcNow, feed.Read, feed.Clear)
        {
            BuildVersion = buildVersion,
            OcrEngineProbe = ocrEngineProbe ?? (() => true),
        };
    }

    // ---- Account actions ---------------------------------------------------------

    /// <summary>The account's present state as the bar reads it.</summary>
    public SignInDraft SignIn => _signIn;

    /// <summary>The address field's text, up to its cap.</summary>
    public void SetSignInEmail(string text)
    {
        // Capped at 254 UTF-16 code units. The null-forgiving operator holds because a length
        // above 254 implies text is not null.
        var value = (text ?? string.Empty).Length > 254
            ? text![..254]
            : text ?? string.Empty;
        SetSignIn(_signIn with { Email = value, Error = string.Empty });
    }

    /// <summary>The pairing field's text: the canonical code's own characters only.</summary>
    public void SetPairingDraft(string text)
        => SetSignIn(_signIn with { Pairing = SignInRules.PairingCode(text), Error = string.Empty });

    /// <summary>One farther option of the web sign-in, chosen from the page's list.</summary>
    public void SetSignInEntry(SignInEntry entry)
    {
        if (_signIn.Entry != entry)
        {
            SetSignIn(_signIn with { Entry = entry, Error = string.Empty });
        }
    }

    /// <summary>
    /// Asks the account to send a sign-in link to the address in the field, and
    /// takes the reply's sentence as if it had been read out from the account's
    /// own email. Available before the unlock, same as every other way back in.
    /// </summary>
    /// <returns>Nothing returned: the panel reads <see cref="SignIn"/> to follow it.</returns>
    public async Task SendSignInAsync(CancellationToken cancellationToken)
    {
        var email = _signIn.Email.Trim();
        // Trimmed before the check. A send already in flight makes repeat presses no-ops.
        if (!SignInRules.EmailReady(email) || _signIn.Sending)
        {
            return;
        }
        SetSignIn(_signIn with { Sending = true, Error = string.Empty });
        var reply = await SendSignInBodyAsync(new ProtocolBody.SignInStart(email), cancellationToken).ConfigureAwait(true);
        if (reply is ProtocolBody.SignInStarted started)
        {
            // A fresh sentence clears any typed, submitted or offered code from the previous
            // attempt. Seen records whether the service already reported a sign-in at this moment.
            _signIn = _signIn with
            {
                Sending = false,
                Words = started.Words,
                EmailMasked = started.EmailMasked,
                SentAt = _clock(),
                Seen = _session.Status?.SignIn is not null,
                Code = string.Empty,
                Submitted = string.Empty,
                Clipboard = string.Empty,
            };
        }
        else
        {
            _signIn = _signIn with { Sending = false, Error = SignInErrorOf(reply) };
        }
        Publish(recompute: true);
    }

    /// <summary>
    /// Asks again afresh: a new sentence to the same address, while the view allows it.
    /// </summary>
    public Task SendSignInAgainAsync(CancellationToken cancellationToken)
        => !Views.SignIn.SendAgainEnabled
            ? Task.CompletedTask
            : SendSignInAsync(cancellationToken);

    /// <summary>
    /// The code box's text: normalized to the canonical code of the service while
    /// it is that code's own shape, the field's raw text otherwise. Any complete
    /// code travels to the service on its own, at once.
    /// </summary>
    public async Task SetSignInCodeAsync(string text, CancellationToken cancellationToken)
    {
        var field = SignInRules.CodeField(text);
        if (field != _signIn.Code)
        {
            SetSignIn(_signIn with { Code = field, Error = string.Empty });
        }
        // Only a complete code different from the last submitted one is sent, so retyping or
        // re-pasting the same code does not resend it.
        if (ProtocolCodec.IsSignInCode(field) && field != _signIn.Submitted)
        {
            await SubmitAsync(cancellationToken).ConfigureAwait(true);
        }
    }

    /// <summary>Signs this computer in with the pairing code from its owner's account.</summary>
    public async Task SignInWithPairingAsync(CancellationToken cancellationToken)
    {
        var code = _signIn.Pairing;
        if (!ProtocolCodec.IsPairingCode(code) || _signIn.Sending)
        {
            return;
        }
        SetSignIn(_signIn with { Sending = true, Error = string.Empty });
        var reply = await SendSignInBodyAsync(new ProtocolBody.SignInPair(code), cancellationToken).ConfigureAwait(true);
        // Only an Applied result counts as paired. The account is read again, and SignedInAt is
        // set only if that read produced an account.
        if (reply is ProtocolBody.IntentResult answered && answered.Result is IntentOutcome.Applied)
        {
            _signIn = _signIn with { Sending = false, Pairing = string.Empty };
            await LoadAccountAsync(cancellationToken).ConfigureAwait(true);
            if (_signIn.Account is not null)
            {
                _signIn = _signIn with { SignedInAt = _clock() };
            }
        }
        else
        {
            _signIn = _signIn with { Sending = false, Error = SignInErrorOf(reply) };
        }
        Publish(recompute: true);
    }

    private Task<ProtocolBody> SendSignInBodyAsync(ProtocolBody body, CancellationToken cancellationToken)
        => _session.ExchangeAfterUnlockAsync(body, new ChangeNote("Sign in", ""), cancellationToken);

    /// <summary>
    /// A NeedsUnlock reply leaves the error text empty. Every other reply becomes its token.
    /// </summary>
    private static string SignInErrorOf(ProtocolBody? reply)
        => reply is ProtocolBody.IntentResult { Result: IntentOutcome.NeedsUnlock } ? string.Empty : TokenOf(reply);

    /// <summary>
    /// A sign-in code found on the customer's clipboard, offered while the panel
    /// is asking for one.
    /// </summary>
    public void OfferClipboard(string? clipboard)
    {
        var view = Views.SignIn;
        // A clipboard probe runs only on the CheckEmail card while the code box is enabled.
        // Otherwise any standing offer is withdrawn.
        var probe = view.Card == SignInCard.CheckEmail && view.CodeEnabled
            ? SignInRules.ExtractCode(clipboard)
            : null;
        // A code equal to the one typed or already submitted is not offered again.
        var offer = probe is null || probe == _signIn.Code || probe == _signIn.Submitted
            ? string.Empty
            : probe;
        if (offer != _signIn.Clipboard)
        {
            SetSignIn(_signIn with { Clipboard = offer });
        }
    }

    /// <summary>Accepts the offered code: the normal set-typed path, the same clipboard chain.</summary>
    public Task UseClipboardCodeAsync(CancellationToken cancellationToken)
    {
        var found = _signIn.Clipboard;
        if (found.Length == 0)
        {
            return Task.CompletedTask;
        }
        // The offer is cleared before the code goes through the normal typed path, so it is not
        // offered a second time.
        _signIn = _signIn with { Clipboard = string.Empty };
        return SetSignInCodeAsync(found, cancellationToken);
    }

    /// <summary>The customer waved the offer away this time.</summary>
    public void DismissClipboard()
    {
        if (_signIn.Clipboard.Length > 0)
        {
            SetSignIn(_signIn with { Clipboard = string.Empty });
        }
    }

    /// <summary>
    /// Goes back to the start of the sign-in: the service's own cancel when a
    /// sign-in is in progress there, and the panel's story cleared.
    /// </summary>
    public async Task CancelSignInAsync(CancellationToken cancellationToken)
    {
        // The service's cancel is sent only when its status shows a sign-in. The panel's own
        // fields are cleared either way.
        if (_session.Status?.SignIn is not null)
        {
            await _session.SendQuietAsync(new Intent.SignInCancel(), cancellationToken).ConfigureAwait(true);
        }
        _signIn = _signIn with
        {
            Words = [],
            EmailMasked = string.Empty,
            SentAt = null,
            Seen = false,
            Code = string.Empty,
            Submitted = string.Empty,
            Clipboard = string.Empty,
            Error = string.Empty,
            Choice = RestoreChoiceState.Idle,
        };
        Publish(recompute: true);
    }

    // ---- The half-finished sign-in: a keep or a start fresh ----------------------

    /// <summary>The panel's reply to the Choice card; null cancels the sign-in.</summary>
    public Task ChooseSignInAsync(SignInResolution? resolution, CancellationToken cancellationToken)
    {
        var choice = _signIn.Choice;
        // Acts only on the Summary stage with a check present. Any other stage ignores the reply.
        if (choice.Stage != RestoreChoiceStage.Summary || choice.Check is not { } check)
        {
            return Task.CompletedTask;
        }
        if (resolution is not SignInResolution resolved)
        {
            return CancelSignInAsync(cancellationToken);
        }
        if (check.Kind != PlaceChoice.HalfFinishedSignIn)
        {
            return Task.CompletedTask;
        }
        // A start-fresh that needs confirmation moves to the Confirm stage with the tick cleared,
        // and nothing is sent yet.
        if (resolved == SignInResolution.StartFresh && RestoreChoiceDisplay.NeedsConfirm(check.Place))
        {
            SetSignIn(_signIn with { Choice = choice with { Stage = RestoreChoiceStage.Confirm, Ack = false, Error = RestoreChoiceError.None } });
            return Task.CompletedTask;
        }
        return MoveAsync(resolved, cancellationToken);
    }

    /// <summary>The start-fresh confirmation's acknowledgement tick.</summary>
    public void SetSignInFreshAck(bool ticked)
    {
        if (_signIn.Choice.Stage == RestoreChoiceStage.Confirm && _signIn.Choice.Ack != ticked)
        {
            SetSignIn(_signIn with { Choice = _signIn.Choice with { Ack = ticked } });
        }
    }

    /// <summary>The confirm step goes back to the summary, the sign-in untouched.</summary>
    public void CloseSignInFreshConfirm()
    {
        if (_signIn.Choice.Stage == RestoreChoiceStage.Confirm)
        {
            SetSignIn(_signIn with { Choice = _signIn.Choice with { Stage = RestoreChoiceStage.Summary, Ack = false } });
        }
    }

    /// <summary>The confirmed start-fresh: the whole chain, the keep choice never touched.</summary>
    public Task ConfirmSignInFreshAsync(CancellationToken cancellationToken)
    {
        var choice = _signIn.Choice;
        // Nothing is sent until the Confirm stage is showing with the acknowledgement ticked.
        if (choice is not { Stage: RestoreChoiceStage.Confirm, Ack: true })
        {
            return Task.CompletedTask;
        }
        return MoveAsync(SignInResolution.StartFresh, cancellationToken);
    }

    /// <summary>The panel's reload button: a fresh read, shown as it settles.</summary>
    public async Task ReloadAccountAsync(CancellationToken cancellationToken)
    {
        await LoadAccountAsync(cancellationToken).ConfigureAwait(true);
        Publish(recompute: true);
    }

    /// <summary>Starts renaming this computer: the card fills with its current name.</summary>
    public void StartRename()
    {
        var me = _signIn.Account?.Devices.FirstOrDefault(device => device.ThisDevice);
        if (me is not null && !_signIn.Renaming)
        {
            SetSignIn(_signIn with { Renaming = true, RenameText = me.Name, ActionError = string.Empty });
        }
    }

    /// <summary>The rename field's text, a forty-character cap.</summary>
    public void SetRenameText(string text)
    {
        var value = text ?? string.Empty;
        // Counts runes, not UTF-16 units, so a surrogate pair is one character and is never split
        // at the cap.
        var runes = value.EnumerateRunes().ToList();
        if (runes.Count > 40)
        {
            value = string.Concat(runes.Take(40).Select(rune => rune.ToString()));
        }
        SetSignIn(_signIn with { RenameText = value, ActionError = string.Empty });
    }

    /// <summary>Cancels the rename: the card is back to its static line.</summary>
    public void CancelRename()
    {
        if (_signIn.Renaming)
        {
            SetSignIn(_signIn with { Renaming = false, RenameText = string.Empty });
        }
    }

    /// <summary>
    /// Saves the new name through the service's own rename intent - the shield
    /// unlock rides the shared chain - and reads the account again, so the list
    /// shows what the service settled.
    /// </summary>
    public async Task SaveRenameAsync(CancellationToken cancellationToken)
    {
        var draft = _signIn.RenameText.Trim();
        if (!_signIn.Renaming || _signIn.Busy || !SignInRules.NameReady(draft))
        {
            return;
        }
        // The rename card closes only on success. The account is read again either way, so the
        // list shows the service's name.
        if (await AccountActionAsync(new Intent.RenameDevice(draft), cancellationToken).ConfigureAwait(true))
        {
            _signIn = _signIn with { Renaming = false, RenameText = string.Empty };
        }
        await LoadAccountAsync(cancellationToken).ConfigureAwait(true);
        Publish(recompute: true);
    }

    /// <summary>
    /// A removable row's remove button. The account's own offer decides: this
    /// computer's row carries none, and nothing is sent for one that does not.
    /// </summary>
    public async Task RemoveDeviceAsync(string deviceId, CancellationToken cancellationToken)
    {
        // Falls back to the devices in the service status when no account has been read. A row
        // must be removable and not this computer.
        var devices = _signIn.Account?.Devices ?? _session.Status?.SignIn?.Devices ?? Array.Empty<AccountDevice>();
        if (!devices.Any(device => device.DeviceId == deviceId && device.Removable && !device.ThisDevice) || _signIn.Busy)
        {
            return;
        }
        await AccountActionAsync(new Intent.RemoveDevice(deviceId), cancellationToken).ConfigureAwait(true);
        // Reads the account again only if one was loaded before the removal.
        if (_signIn.Account is not null)
        {
            await LoadAccountAsync(cancellationToken).ConfigureAwait(true);
        }
        Publish(recompute: true);
    }

    /// <summary>
    /// Signs this computer out: the cloud side clears, keeping the address the
    /// customer last signed in with.
    /// </summary>
    public async Task SignOutAsync(CancellationToken cancellationToken)
    {
        if (!Views.SignIn.Account.SignOutEnabled)
        {
            return;
        }
        if (await AccountActionAsync(new Intent.SignOut(), cancellationToken).ConfigureAwait(true))
        {
            // Resets to the idle draft, keeping only the typed address and marking the account
            // signed out.
            _signIn = SignInDraft.Idle with { Email = _signIn.Email, Load = AccountLoad.SignedOut };
        }
        Publish(recompute: true);
    }

    /// <summary>The bar's own door to a code: only while there is a paired account to mint it from.</summary>
    public async Task OpenAddDeviceAsync(CancellationToken cancellationToken)
    {
        if (Views.SignIn.Account.AddDeviceEnabled)
        {
            await AddDeviceAsync(cancellationToken).ConfigureAwait(true);
        }
    }

    /// <summary>MAKE NEW CODE: replaces the minted code in place while one is showing.</summary>
    public Task MakeNewPairingCodeAsync(CancellationToken cancellationToken)
        => _signIn.AddDevice is { Making: false }
            ? AddDeviceAsync(cancellationToken)
            : Task.CompletedTask;

    /// <summary>The minted code's LEAVE: back to the plain list, the code dropped.</summary>
    public void CloseAddDevice()
    {
        if (_signIn.AddDevice is not null)
        {
            SetSignIn(_signIn with { AddDevice = null });
        }
    }

    // ---- Save an appearance copy -------------------------------------------------

    /// <summary>
    /// Save an appearance copy: asks the service for the JSON text and hands it
    /// back to the shell, which writes the single file the customer chose.
    /// </summary>
    /// <returns>
    /// The copy's text, or null when the save failed: the reason is on view
    /// (<see cref="PanelViews.SettingsFile"/>) as the customer's sentence.
    /// </returns>
    public async Task<string?> ExportSettingsAsync(CancellationToken cancellationToken)
    {
        // Busy or a down pipe returns null without setting any error text.
        if (_settingsFile.Busy || !_session.PipeUp)
        {
            return null;
        }
        SetSettingsFile(_settingsFile with { Busy = true, Saved = false, Error = string.Empty });
        var reply = await _session.SendSessionAsync(ProtocolBody.ExportSettings.Instance, cancellationToken).ConfigureAwait(true);
        var copy = reply is ProtocolBody.SettingsFile file ? file.Contents : null;
        // Any reply other than a settings file becomes the customer's reason sentence, and null is
        // returned.
        _settingsFile = _settingsFile with { Busy = false, Error = copy is null ? CustomerCopy.ReasonText(ReasonOf(reply)) : string.Empty };
        Publish(recompute: true);
        return copy;
    }

    /// <summary>Shell feedback after the save dialog: the file written, or the choice dismissed.</summary>
    public void SettingsExported(bool written)
        => SetSettingsFile(_settingsFile with { Saved = written, Error = written ? string.Empty : CustomerCopy.ReasonText(Reason.Unknown) });

    /// <summary>
    /// Use an appearance copy: sends the service's own checked import and
    /// reports what it settled (or what it skipped, and why).
    /// </summary>
    /// <returns>The settlement; the panel's own caption follows it too.</returns>
    public async Task<SettingsImportResult> ImportSettingsAsync(string contents, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(contents);
        // The cap is in UTF-8 bytes, not characters: 61440 bytes is 60 KiB, and an "é" counts as
        // 2. Oversized text is refused locally, like an invalid file, and never sent.
        if (System.Text.Encoding.UTF8.GetByteCount(contents) > 61440)
        {
            return new SettingsImportResult.Refused();
        }
        // A transfer already running returns Failed with no sentence and changes no state.
        if (_settingsFile.Busy)
        {
            return new SettingsImportResult.Failed(string.Empty);
        }
        SetSettingsFile(_settingsFile with { Busy = true, Saved = false, Error = string.Empty });
        await _session.ExchangeAsync(new ProtocolBody.IntentBody(new Intent.ImportSettings(contents)), cancellationToken).ConfigureAwait(true);
        // The outcome is read from the session's last reply, not from the exchange's return value.
        var reply = _session.LastReply;
        _settingsFile = _settingsFile with { Busy = false };
        Publish(recompute: true);
        if (reply is ProtocolBody.IntentResult { Result: IntentOutcome.Applied } result)
        {
            return new SettingsImportResult.Imported(result.Imported ?? 0, result.Skipped ?? Array.Empty<SkippedSetting>());
        }
        if (reply is ProtocolBody.IntentResult { Result: IntentOutcome.Refused { Reason: Reason.SettingsFileInvalid } })
        {
            return new SettingsImportResult.Refused();
        }
        // When an unlock was recorded, the failure carries no sentence. Otherwise the reply's
        // reason is worded.
        return _session.LastUnlock.HasValue
            ? new SettingsImportResult.Failed(string.Empty)
            : new SettingsImportResult.Failed(CustomerCopy.ReasonText(ReasonOf(reply)));
    }

    /// <summary>The event shape's close rule, tracked poll-side: the server clears its own.</summary>
    private void PlaceEnded(SignInStatus? live)
    {
        // Runs only when a status exists and no live sign-in was passed. Otherwise the held place
        // is left unchanged.
        if (_session.Status is not { } status || live is not null)
        {
            return;
        }
        var hasPlace = SignInView.HasPlace(status);
        // Only a place that was held on the previous poll and is gone now, with an account loaded,
        // clears the account and marks it for re-reading.
        if (_heldPlace && !hasPlace && _signIn.Account is not null)
        {
            // The place vanished on its own: this sign-in is over, and the list reads that truth.
            _signIn = _signIn with { Account = null, Load = AccountLoad.Unknown, SignedInAt = null, Renaming = false, RenameText = string.Empty, AddDevice = null };
            _accountStale = true;
        }
        // Remembered so the next poll can tell a vanished place from one that never existed.
        _heldPlace = hasPlace;
    }

    /// <summary>The pipe loop's notice: a reconnect is when the account read is due again.</summary>
    private void PipeCameBack()
    {
        // A down pipe is remembered. The first poll that finds it up again marks the account stale
        // once.
        if (!_session.PipeUp)
        {
            _pipeWasDown = true;
        }
        else if (_pipeWasDown)
        {
            _pipeWasDown = false;
            _accountStale = true;
        }
    }

    private static RestoreChoiceState ChoiceFrom(SignInStatus? live, RestoreChoiceState current)
    {
        // A kept choice outlives the sign-in completing, so its state is not wiped when the
        // service reports SignedIn.
        if (live is not null && live.State == SignInState.SignedIn && current.Kept)
        {
            return current;
        }
        if (live is not { State: SignInState.Choice, Choice: { } fragment })
        {
            return RestoreChoiceState.Idle;
        }
        // The same fragment keeps its current stage, such as Confirm with its tick, across polls.
        if (current.Check == fragment && current.Stage != RestoreChoiceStage.None)
        {
            return current;
        }
        var summary = RestoreChoiceState.Idle with { Stage = RestoreChoiceStage.Summary, Check = fragment };
        // A new fragment starts at Summary. It carries over error and refusal only from a kept
        // choice that was at Summary.
        return current is { Kept: true, Stage: RestoreChoiceStage.Summary }
            ? summary with { Error = current.Error, Refusal = current.Refusal }
            : summary;
    }
}
