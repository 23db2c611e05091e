/*
 * Runs the panel's account and schedule actions by sending requests through _session and folding
 * the replies into the immutable _signIn record. Each action builds new `with` copies of _signIn,
 * awaits the session, reads its last reply, refusal or status, and then calls Publish. SetSignIn
 * records a pending state before the await. MoveAsync and SubmitAsync both finish with
 * TrackSignInAsync, which reconciles _signIn with the latest sign-in status. Both
 * SaveScheduleAsync form overloads validate, apply guards and confirm before passing a draft to
 * the draft-taking SaveScheduleAsync.
 */
using System.Text.Json;

namespace TalbeRia.ControlPanel;

/// <summary>The whole panel as one value.</summary>
public sealed partial class PanelModel
{
    public async Task AddDeviceAsync(CancellationToken cancellationToken = default)
    {
        // A placeholder draft with an empty code, zero expiry and a true flag stands for the
        // pending request, and clearing ActionError keeps an earlier failure from showing during
        // it.
        SetSignIn(_signIn with { AddDevice = new PairingDraft(string.Empty, _clock(), 0, true), ActionError = "" });
        await _session.ExchangeAsync(ProtocolBody.CreatePairingCode.Instance, cancellationToken, new ChangeNote("Add a device")).ConfigureAwait(true);
        // The draft is filled only when the reply is a PairingCode and LastUnlock is null.
        if (_session.LastReply is ProtocolBody.PairingCode code && _session.LastUnlock == null)
        {
            _signIn = _signIn with
            {
                AddDevice = new PairingDraft(code.Code, _clock(), code.ExpiresInS, false),
            };
        }
        else
        {
            // On failure the draft is dropped, and the reply's token becomes the error only when
            // LastUnlock is null; otherwise ActionError stays empty.
            _signIn = _signIn with { AddDevice = null, ActionError = _session.LastUnlock == null ? TokenOf(_session.LastReply) : "" };
        }
        Publish();
    }

    public async Task<AboutOutcome> RemoveFromAboutAsync(string item, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(item);
        var saved = SavedAbout();
        // Matching ignores case, so removing "games" also drops "Games" and every other casing of
        // it.
        var left = saved.Where(kept => !string.Equals(kept, item, StringComparison.OrdinalIgnoreCase)).ToList();
        // An unchanged count means nothing matched, so nothing is sent.
        if (left.Count == saved.Count) return new AboutOutcome(AboutOutcomeKind.Nothing, "", 0, 0, "");
        var result = await SaveAboutAsync(left, 0, 0, cancellationToken).ConfigureAwait(true);
        // The message names the first stored spelling, so removing "games" from a list that holds
        // "Games" reports "Games".
        return !result.Applied ? result
            : result with { Message = CustomerCopy.ShieldsAboutRemoved(saved.First(kept => string.Equals(kept, item, StringComparison.OrdinalIgnoreCase))) };
    }

    public async Task MoveAsync(SignInResolution resolution, CancellationToken cancellationToken = default)
    {
        SetSignIn(_signIn with
        {
            Choice = _signIn.Choice with { Stage = RestoreChoiceStage.Moving, Resolution = resolution, Error = RestoreChoiceError.None },
        });
        // The resolution is saved to the Account section with the RetryAfterUnlock disposition.
        var saved = await _session.SaveAsync(
            new Intent.SignInResolve(resolution),
            SettingSection.Account,
            SaveDisposition.RetryAfterUnlock,
            cancellationToken).ConfigureAwait(true);
        // Applied and Retried both count as moved, and any other kind returns the choice to
        // Summary.
        var moved = saved.Kind is SaveResultKind.Applied or SaveResultKind.Retried;
        // A failure is marked Refused only when the session holds a refusal, and that refusal is
        // kept on the choice; otherwise it is NotMoved.
        _signIn = _signIn with
        {
            Choice = moved
                ? RestoreChoiceState.Idle
                : _signIn.Choice with
                {
                    Stage = RestoreChoiceStage.Summary,
                    Error = _session.Refusal is not null ? RestoreChoiceError.Refused : RestoreChoiceError.NotMoved,
                    Refusal = _session.Refusal,
                },
        };
        // TrackSignInAsync replaces Choice through ChoiceFrom, so the choice set above can still
        // change before Publish.
        await TrackSignInAsync(cancellationToken).ConfigureAwait(true);
        Publish();
    }

    /// <summary>Sign in with the code from mail.</summary>
    public async Task SubmitAsync(CancellationToken cancellationToken = default)
    {
        // The code is read once, so the value stored as Submitted and the value sent are the same.
        var code = _signIn.Code;
        // A disabled submit returns without changing state or publishing.
        if (!Views.SignIn.SubmitEnabled) return;
        SetSignIn(_signIn with { Sending = true, Submitted = code, Clipboard = string.Empty, Error = string.Empty });
        var answered = await _session.SendQuietAsync(new Intent.SignInCode(code), cancellationToken).ConfigureAwait(true);
        // Only a Refused answer sets an error token, and any other answer clears it.
        _signIn = _signIn with { Sending = false, Error = answered is IntentReply.Refused refused ? ProtocolCodec.ReasonToken(refused.Reason) : "" };
        await TrackSignInAsync(cancellationToken).ConfigureAwait(true);
        Publish();
    }

    /// <summary>
    /// Check the form and its guards against the active service, ask before a
    /// lock that starts at once, then save the schedule.
    /// </summary>
    public async Task<ScheduleOutcome> SaveScheduleAsync(ScheduleForm form, IConfirmPrompt confirm, Action? sending = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(form);
        ArgumentNullException.ThrowIfNull(confirm);
        var status = _session.Status;
        // Without a status nothing is validated, and the outcome is NotSaved with the send-failure
        // notice.
        if (status is null) return new ScheduleOutcome { Kind = ScheduleOutcomeKind.NotSaved, Notice = SendFailure() };

        var zone = Zone;
        // Zone and time are read once, so the guard, draft, run check and dialog all use the same
        // instant.
        var now = _clock();
        // The name is normalised before checking, so validation and NewId both see the cleaned
        // name.
        var clean = form with { Name = ScheduleRules.NormaliseName(form.Name) };
        var errors = ScheduleRules.Check(clean, status.Schedules);
        if (errors.Count > 0) return new ScheduleOutcome { Kind = ScheduleOutcomeKind.Invalid, FieldErrors = errors, Errors = errors.Select(error => error.Text).ToArray() };

        // An EditingId that matches no schedule leaves prior null, which skips the guard and gives
        // the schedule a new id.
        var prior = clean.EditingId == null ? null : status.Schedules.FirstOrDefault(item => item.Id == clean.EditingId);
        if (prior != null)
        {
            var guard = ScheduleGuards.For(status, prior, zone, now);
            // A null guard passes, and only an explicit Allowed of false refuses.
            if (guard is { Allowed: false }) return new ScheduleOutcome { Kind = ScheduleOutcomeKind.Refused, Refusal = guard };
        }

        var saveZone = ScheduleRules.ZoneOf(clean, prior, zone);
        var id = prior?.Id ?? ScheduleRules.NewId(clean.Name, status.Schedules.Select(item => item.Id));
        var hours = ScheduleRules.ToDraft(clean, id, saveZone, now);
        // Confirmation is asked only for a locked row whose run is already active at now.
        if (hours.LockedRow && ScheduleTime.Run(hours, saveZone, now) is { Active: true } run)
        {
            // A run with no EndsAt is described as ending at now.
            var confirmed = await confirm.ConfirmAsync(ConfirmRequest.Important(
                "Lock it now?",
                CustomerCopy.SchLockNowBody(hours.Name, ScheduleTime.When(run.EndsAt ?? now, now, zone)),
                "Save and lock",
                "Until then, it can't be edited or removed. No password or partner code opens it.",
                "Go back",
                "dlg-sch-freeze"), cancellationToken).ConfigureAwait(true);
            // Any result other than Confirmed declines, and nothing is sent.
            if (confirmed != ConfirmResult.Confirmed) return new ScheduleOutcome { Kind = ScheduleOutcomeKind.Declined };
        }
        // The sending callback runs only after every check and the confirmation have passed.
        sending?.Invoke();
        return OutcomeOf(await SaveScheduleAsync(hours, cancellationToken).ConfigureAwait(true), hours.Name);
    }

    /// <summary>Save the whole locked-hours form, checking it against the last received schedules first.</summary>
    public async Task<ScheduleOutcome> SaveScheduleAsync(
        LockedHoursForm form,
        IConfirmPrompt confirm,
        Action? sending = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(form);
        ArgumentNullException.ThrowIfNull(confirm);
        var status = _session.Status;
        if (status is null) return new ScheduleOutcome { Kind = ScheduleOutcomeKind.NotSaved, Notice = SendFailure() };

        // Unlike the schedule form, these checks take only the form and not the existing
        // schedules.
        var errors = LockedHoursRules.Check(form);
        if (errors.Count > 0) return new ScheduleOutcome { Kind = ScheduleOutcomeKind.Invalid, Errors = errors };

        var zone = Zone;
        var now = _clock();
        var prior = form.EditingId == null ? null : status.Schedules.FirstOrDefault(item => item.Id == form.EditingId);
        if (prior != null)
        {
            var guard = ScheduleGuards.For(status, prior, zone, now);
            if (guard is { Allowed: false }) return new ScheduleOutcome { Kind = ScheduleOutcomeKind.Refused, Refusal = guard };
        }

        var draft = LockedHoursRules.ToDraft(form, status.Schedules, zone, now);
        // No LockedRow test is made here, so any run that is already active asks for confirmation.
        if (ScheduleTime.Run(draft, zone, now) is { Active: true } run)
        {
            var confirmed = await confirm.ConfirmAsync(ConfirmRequest.Important(
                "Start locked hours now?",
                CustomerCopy.CmLockedNowBody(ScheduleTime.When(run.EndsAt ?? now, now, zone)),
                "Save and lock",
                "Until then, nothing can be loosened. No password or partner code opens it.",
                "Go back",
                "dlg-sch-freeze"), cancellationToken).ConfigureAwait(true);
            if (confirmed != ConfirmResult.Confirmed) return new ScheduleOutcome { Kind = ScheduleOutcomeKind.Declined };
        }
        sending?.Invoke();
        var outcome = OutcomeOf(await SaveScheduleAsync(draft, cancellationToken).ConfigureAwait(true), draft.Name);
        // A StrictNeedsDailyGap refusal on a NotSaved outcome is turned into an Invalid outcome,
        // so the form shows it as a field error.
        return _session.Refusal is Reason.StrictNeedsDailyGap && outcome.Kind == ScheduleOutcomeKind.NotSaved
            ? new ScheduleOutcome
            {
                Kind = ScheduleOutcomeKind.Invalid,
                Errors = ["Locked hours must leave at least 30 minutes each day when changes are possible."],
            }
            : outcome;
    }

    /// <summary>Read back whether the current sign-in succeeded.</summary>
    public async Task TrackSignInAsync(CancellationToken cancellationToken = default)
    {
        // Status is null when the session has no status or no sign-in in progress.
        var status = _session.Status?.SignIn;
        PipeCameBack();
        PlaceEnded(status);
        // Seen is set the first time a status appears while two words are held, and a status that
        // disappears after being seen clears the words, mail, code and timestamps.
        if (status != null && !_signIn.Seen && _signIn.Words.Count == 2)
        {
            _signIn = _signIn with { Seen = true };
        }
        else if (status == null && _signIn.Seen)
        {
            _signIn = _signIn with { Words = [], EmailMasked = "", SentAt = null, Seen = false, Code = "", Submitted = "" };
        }
        // The clipboard value is kept only while the state is Waiting.
        if (status is not { State: SignInState.Waiting } && _signIn.Clipboard.Length > 0)
        {
            _signIn = _signIn with { Clipboard = "" };
        }
        _signIn = _signIn with { Choice = ChoiceFrom(status, _signIn.Choice) };
        // The account loads once per sign-in, when SignedInAt is unset and no load is running, and
        // SignedInAt is stamped only if an account came back.
        if (status is { State: SignInState.SignedIn } && _signIn.SignedInAt == null && _signIn.Load != AccountLoad.Loading)
        {
            await LoadAccountAsync(cancellationToken).ConfigureAwait(true);
            if (_signIn.Account != null) _signIn = _signIn with { SignedInAt = _clock(), Code = "", Submitted = "" };
        }
        else if ((_page == PanelPage.Account || _wizardFirstRun && _wizardStep == 2) && _accountStale && status == null && _session.PipeUp)
        {
            // Otherwise a stale account is reloaded on the Account page or on step 2 of the
            // first-run wizard, but only with no sign-in in progress and the pipe up (&& binds
            // tighter than ||).
            await LoadAccountAsync(cancellationToken).ConfigureAwait(true);
        }
    }
}
