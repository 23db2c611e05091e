/*
 * Runs the setup wizard's apply step and the Youth profile page. The wizard compares what the
 * service reports with the local draft and sends one intent for each setting that differs, in a
 * fixed order. It stops at the first failure and returns that message; an empty string means every
 * step succeeded. The Youth part keeps per-profile edits in a concurrent dictionary, along with
 * the open profile, a helper rate-limit state and a lazily probed signed-in SID, and raises
 * YouthChanged after each change. Youth saves go through ChangeYouthAsync, which may ask for
 * confirmation depending on the lock state, saves with retry after unlock, and then publishes the
 * page again.
 */
using System.Collections.Concurrent;
using System.Security.Principal;

namespace TalbeRia.ControlPanel;

public sealed partial class PanelModel
{
    /// <summary>
    /// Shared confirmation for clearing recent activity. Because it is static, one instance serves
    /// every model.
    /// </summary>
    public static ConfirmRequest ClearRequest { get; } = ConfirmRequest.Danger(
        "Clear recent activity?",
        "The record of what your shields closed is erased from this PC. It cannot be brought back.",
        "Clear", null, "Keep it");

    public static readonly TimeSpan HandOffLife = TimeSpan.FromMinutes(2);
    private static readonly TimeSpan ShellNoticeLife = TimeSpan.FromSeconds(12);
    /// <summary>
    /// An update check polls once a second until the deadline, so at these values it gets about
    /// sixty polls before it gives up.
    /// </summary>
    public static readonly TimeSpan UpdateCheckDeadline = TimeSpan.FromSeconds(60);
    public static readonly TimeSpan UpdateCheckPoll = TimeSpan.FromSeconds(1);

    // ---- Setup ---------------------------------------------------------
    // Each step sends only what differs from what the service reports.

    private async Task<string?> ApplyWizardAsync(int tier, CancellationToken cancellationToken)
    {
        // Reported is read again at each step below, so this keeps the service state from before
        // any step ran. The delay step is judged against it, not against the state after the tier
        // changed.
        var serviceAtStart = Reported;
        // Monitoring is only sent when the service reports it off. When nothing is reported, the
        // step is skipped.
        if (Reported is { Monitoring: false })
        {
            // Every step uses the same pattern: a non-empty string is a failure, and the wizard
            // returns it at once, so no later step is sent.
            if (await SendWizardAsync(
                    new Intent.SetMonitoring(true), SettingSection.Preferences,
                    "Monitoring did not turn on.", cancellationToken).ConfigureAwait(true) is { Length: > 0 } off)
                return off;
        }
        // With no report, Reported?.Shields.EarlyIntent is null, which never equals a bool, so the
        // toggle is always sent in that case.
        if (Reported?.Shields.EarlyIntent != _draft.EarlyIntent
            && await SendWizardAsync(
                    new Intent.SetToggle(ShieldId.EarlyIntent, _draft.EarlyIntent), SettingSection.Shields,
                    "Your shield choices were not applied.", cancellationToken).ConfigureAwait(true) is
                { Length: > 0 } eot)
            return eot;
        // Grace only counts while early intent is on. For example, EarlyIntent false with
        // EarlyIntentGrace true is compared and sent as false.
        var grace = _draft.EarlyIntent && _draft.EarlyIntentGrace;
        // Unlike the toggle above, this step is skipped when nothing is reported.
        if (Reported is { } graceService && graceService.Settings.EarlyIntentGrace != grace
            && await SendWizardAsync(
                    new Intent.SetPreferences([PreferenceIds.Switch("early_intent_grace", grace)]),
                    SettingSection.Shields,
                    "Your shield choices were not applied.", cancellationToken).ConfigureAwait(true) is
                { Length: > 0 } egrace)
            return egrace;
        // When DistractionChoice.Of returns null, this step is skipped. Otherwise both the main
        // choice and its scopes are compared with the draft.
        var distraction = DistractionChoice.Of(Reported);
        if (distraction != null
            && (distraction.Main != _draft.Distraction || distraction.Scopes != _draft.Categories)
            && await SendWizardAsync(
                    new Intent.SetDistraction(_draft.Distraction, _draft.Categories),
                    SettingSection.Shields,
                    "Your shield choices were not applied.", cancellationToken).ConfigureAwait(true) is
                { Length: > 0 } distractionFailure)
            return distractionFailure;
        // Minutes become milliseconds. For example, a 5-minute window is sent as 300000.
        var cool = Reported?.Settings.CoolOff;
        var coolAsk = new Intent.SetCoolOff(
            _draft.CoolOff, (uint)_draft.CoolCount,
            (ulong)_draft.CoolWindowMinutes * 60000UL, (ulong)_draft.CoolBlockMinutes * 60000UL);
        // With the draft on, the intent is sent if the service is not enabled or if the count,
        // window or block differs. With the draft off, it is sent only if the service reports
        // cool-off enabled, so a missing report sends nothing.
        if ((_draft.CoolOff
                ? cool is not { Enabled: true } || cool.TriggerCount != coolAsk.TriggerCount
                  || cool.WindowMs != coolAsk.WindowMs || cool.BlockMs != coolAsk.BlockMs
                : cool is { Enabled: true })
            && await SendWizardAsync(coolAsk, SettingSection.Shields,
                    "Your shield choices were not applied.", cancellationToken).ConfigureAwait(true) is
                { Length: > 0 } cool1)
            return cool1;
        // A missing report reads as SafeReveal off, so a draft of false sends nothing.
        if ((Reported?.Settings.SafeReveal ?? false) != _draft.SafeReveal
            && await SendWizardAsync(
                    new Intent.SetSafeReveal(_draft.SafeReveal), SettingSection.Shields,
                    "Your shield choices were not applied.", cancellationToken).ConfigureAwait(true) is
                { Length: > 0 } fullB)
            return fullB;
        // The draft's Redact choice maps to the service's Ocr setting, saved under Preferences. A
        // missing report always sends it.
        if (Reported?.Settings.Ocr != _draft.Redact
            && await SendWizardAsync(
                    new Intent.SetOcr(_draft.Redact), SettingSection.Preferences,
                    "Your shield choices were not applied.", cancellationToken).ConfigureAwait(true) is
                { Length: > 0 } dimA)
            return dimA;
        // Password before tier, so the tier finds it already set.
        if (tier > 0 && Reported is not { PasswordSet: true })
        {
            // The password goes through ExchangeAsync rather than SaveAsync, so a refusal is read
            // from _session.Refusal straight after. It is only sent when the service does not
            // report a password already set.
            await _session.ExchangeAsync(new ProtocolBody.SetPassword(_wizardPassword), cancellationToken)
                .ConfigureAwait(true);
            if (_session.Refusal is { } r)
                return "The master password was not saved. " + CustomerCopy.ReasonText(r, Reported);
        }
        // Partner before tier too, from the second tier up.
        if (tier >= 2)
        {
            // The partner's name and email are trimmed before they are sent. The third value is
            // sent empty.
            await _session.ExchangeAsync(new ProtocolBody.SetPartner(
                    _draft.PartnerName.Trim(), _draft.PartnerEmail.Trim(), ""),
                cancellationToken).ConfigureAwait(true);
            if (_session.Refusal is { } refused)
                return "The partner was not saved. " + CustomerCopy.ReasonText(refused, Reported);
        }
        var how = WizardRules.HowFor(tier, _draft.PartnerMode, _draft.How);
        // Below the second tier the partner mode is always sent as Key.
        var asked = tier >= 2 ? _draft.PartnerMode : PartnerMode.Key;
        // TierToSend gives null when no tier change is needed. When it sends, the intent carries
        // the partner mode chosen above.
        if (WizardRules.TierToSend(tier, asked, Reported) is { } day
            && await SendWizardAsync(new Intent.SetTier(day, asked), SettingSection.Preferences,
                "The tier did not change.", cancellationToken)
            .ConfigureAwait(true) is { Length: > 0 } tie)
            return tie;
        // The delay is converted to milliseconds, so 30 minutes becomes 1800000. It is judged
        // against the service state captured at the start.
        if (WizardRules.WaitToSend(tier, asked, how, _draft.DelayMinutes * 60000UL, serviceAtStart) is
            { } ms
            && await SendWizardAsync(new Intent.SetDelay(ms), SettingSection.Preferences,
                "The commitment delay did not change.", cancellationToken).ConfigureAwait(true) is
            { Length: > 0 } dela)
            return dela;
        // A locked-hours schedule is only added for the Locked choice, when a report exists and an
        // equal schedule is not already present. EditingId is cleared before the draft is built
        // from it.
        if (how == WizardHow.Locked
            && Reported is { } lockedService
            && !WizardRules.LockedAlreadyAdded(_draft.Locked, lockedService.Schedules)
            && await SendWizardAsync(
                    new Intent.UpsertSchedule(LockedHoursRules.ToDraft(
                        _draft.Locked with { EditingId = null }, lockedService.Schedules,
                        Zone, _clock())),
                    SettingSection.Preferences,
                    "Your shield choices were not applied.", cancellationToken).ConfigureAwait(true) is
                { Length: > 0 } same)
            return same;
        // Finishing setup is the last step, and its result is returned as is: "" on success.
        return await SendWizardAsync(
                new Intent.CompleteSetup(), SettingSection.Preferences,
                "Setup did not finish.", cancellationToken).ConfigureAwait(true);
    }

    /// <summary>
    /// Saves never auto-apply. Unchanged, Applied and Retried count as success and give "". Any
    /// other result gives Outcome's text, or the caller's message when that text is empty, so a
    /// failure always returns a non-empty string.
    /// </summary>
    private async Task<string?> SendWizardAsync(
        Intent intent, SettingSection section, string failed, CancellationToken cancellationToken)
    {
        var result = await _session.SaveAsync(
                intent, section, SaveDisposition.NeverAutoApply, cancellationToken).ConfigureAwait(true);
        return result.Kind is
            SaveResultKind.Unchanged or SaveResultKind.Applied or SaveResultKind.Retried
            ? ""
            : Outcome(failed, result) is { Length: > 0 } to
                ? to
                : failed;
    }

    /// <summary>
    /// Setup stopped: shows the reason and publishes the page again.
    /// </summary>
    private void WizardStop(string notice)
    {
        // The notice is stored before publishing so the republished page carries it.
        _wizardNotice = notice;
        Publish(true);
    }

    // ---- Youth ---------------------------------------------------------

    public string? YouthSignedInSid
    {
        // The probe runs once, on the first read. The setter marks the value as read, so a value
        // set first, even null, means the probe never runs.
        get
        {
            if (!_youthSignedInRead)
            {
                _youthSignedInRead = true;
                _youthSignedIn = ProbeSignedIn();
            }
            return _youthSignedIn;
        }
        set
        {
            _youthSignedInRead = true;
            _youthSignedIn = value;
        }
    }

    /// <summary>
    /// Raised after every Youth state change. See RaiseYouth for which thread it runs on.
    /// </summary>
    public event EventHandler? YouthChanged;

    /// <summary>
    /// Rebuilt on each read. YouthNow also prunes stale edits as a side effect.
    /// </summary>
    public YouthView YouthPage => YouthView.From(Snapshot(), YouthNow());

    public YouthCardView? YouthCard(string id) => YouthPage.CardOf(id);

    /// <summary>
    /// Returns the first free id among "youth", "youth-2" … "youth-99". For example, the ids
    /// {"youth", "youth-2"} give "youth-3". The comparison is ordinal, so "Youth" does not count as
    /// taken.
    /// </summary>
    public static string NextYouthId(IEnumerable<YouthProfile> profiles)
    {
        ArgumentNullException.ThrowIfNull(profiles);
        var used = profiles.Select(static profile => profile.Id).ToHashSet(StringComparer.Ordinal);
        for (var number = 1; number < 100; number++)
        {
            var id = number == 1 ? "youth" : $"youth-{number}";
            if (!used.Contains(id)) return id;
        }
        // When all 99 ids are taken, the fallback is "youth-" plus the first ten hex digits of a
        // new GUID, 16 characters in all.
        return $"youth-{Guid.NewGuid():N}"[..16];
    }

    public void OpenYouth(string id)
    {
        ArgumentNullException.ThrowIfNull(id);
        _youthOpen = id;
        RaiseYouth();
    }

    public void CloseYouth()
    {
        // Closing stores an empty string, while removing the open profile stores null.
        _youthOpen = string.Empty;
        RaiseYouth();
    }

    public void DismissYouthFirstRun()
    {
        _youthFirstRunDismissed = true;
        RaiseYouth();
    }

    public void EditYouthAllowed(string id, string text) =>
        EditYouth(id, edit => edit with { Allowed = text });

    public void EditYouthForbidden(string id, string text) =>
        EditYouth(id, edit => edit with { Forbidden = text });

    /// <summary>
    /// Only a rename passes keepSuggestion, so a suggestion that is shown stays shown.
    /// </summary>
    public void EditYouthName(string id, string text) =>
        EditYouth(id, edit => edit with { Name = text }, keepSuggestion: true);

    public void DiscardYouthChanges(string id)
    {
        // Drops the whole edit, typed text included. The event is raised only when something was
        // actually removed.
        if (_youthEdits.TryRemove(id, out _)) RaiseYouth();
    }

    /// <summary>
    /// Keeps the typed wording but drops the suggestion. It does nothing when there is no edit.
    /// </summary>
    public void DiscardYouthSuggestion(string id)
    {
        if (!_youthEdits.TryGetValue(id, out var edit)) return;
        _youthEdits[id] = edit with { Phase = YouthPhase.Idle, Base = null };
        RaiseYouth();
    }

    public void AcceptYouthSuggestion(string id)
    {
        // Only acts while a suggestion with a reply is shown. The reply's words replace the
        // draft's Allowed and Forbidden.
        if (!_youthEdits.TryGetValue(id, out var edit)
            || edit is not { Phase: YouthPhase.Suggest, Reply: { } suggested })
            return;
        _youthEdits[id] = edit with
        {
            Allowed = suggested.Allowed,
            Forbidden = suggested.Forbidden,
            Phase = YouthPhase.Idle,
            Base = null
        };
        RaiseYouth();
    }

    public async Task<bool> UseYouthPresetAsync(
        string id, YouthPreset preset, IConfirmPrompt confirm,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(preset);
        ArgumentNullException.ThrowIfNull(confirm);
        var card = YouthCard(id);
        // Returns false without asking when presets are hidden or the boxes are disabled.
        if (card is not { PresetsVisible: true, BoxesEnabled: true })
            return false;
        // Confirmation is only asked when Allowed already has non-blank text. A blank box is
        // filled without asking. Only Allowed is taken from the preset.
        var replace = card.Draft.Allowed.Trim().Length > 0;
        if (replace
            && await confirm.ConfirmAsync(
                YouthChange.ReplaceWording(card, preset), cancellationToken)
                != ConfirmResult.Confirmed)
            return false;
        EditYouth(id, edit => edit with { Allowed = preset.Allowed });
        return true;
    }

    public async Task CheckYouthWordingAsync(
        string id, CancellationToken cancellationToken)
    {
        var card = YouthCard(id);
        // Before the wait, the edit moves to Checking, with Base set to the wording sent and
        // Against set to the saved wording. A new edit is created if none exists.
        if (card is not { CheckEnabled: true }) return;
        var sent = SentWording(card);
        _youthEdits[id] = _youthEdits.GetValueOrDefault(id) is { } current
            ? current with { Phase = YouthPhase.Checking, Base = sent, Against = card.Saved, Refusal = null }
            : new YouthEdit(
                null, null, null, YouthPhase.Checking, sent, null, card.Saved, null);
        RaiseYouth();

        WordingOutcome outcome;
        try
        {
            await _session.ExchangeAsync(
                    new ProtocolBody.CheckYouthWording(id, sent.Allowed, sent.Forbidden),
                    cancellationToken);
            // A down pipe, a reply of another kind, or a cancellation all read as an Offline
            // refusal.
            outcome = _session.PipeUp && _session.LastReply is ProtocolBody.YouthWordingResult result
                ? result.Result
                : new WordingOutcome.Refused(WordingRefusal.Offline, null);
        }
        catch (OperationCanceledException)
        {
            outcome = new WordingOutcome.Refused(WordingRefusal.Offline, null);
        }

        // The user may have walked away while the short wait was open.
        if (!_youthEdits.TryGetValue(id, out var latest) || latest.Phase != YouthPhase.Checking)
            return;
        // A rate-limited reply records when the helper opens again. For example, RetryAfterS 30
        // gives the clock plus 30 seconds, and YouthNow resets the helper once that time passes.
        // With no retry value it stays limited with no opening time. Any other outcome makes the
        // helper ready.
        _youthHelper = outcome is WordingOutcome.Refused { Reason: WordingRefusal.RateLimited } limited
            ? new YouthHelperInfo(YouthHelperState.LimitReached,
                limited.RetryAfterS is { } retry ? _clock().AddSeconds(retry) : null)
            : YouthHelperInfo.Ready;
        // Built from latest, not from the edit set at the start, so text typed during the check is
        // kept. An empty suggestion or none gives None. A suggestion equal to what was sent gives
        // Same. A different one gives Suggest, keeping Base.
        _youthEdits[id] = outcome switch
        {
            WordingOutcome.Suggested { Allowed: "" } or WordingOutcome.NoSuggestion
                => latest with { Phase = YouthPhase.None, Base = null },
            WordingOutcome.Suggested suggested
                => new YouthWording(suggested.Allowed, suggested.Forbidden) == sent
                    ? latest with { Phase = YouthPhase.Same, Base = null, Reply = sent }
                    : latest with
                    {
                        Phase = YouthPhase.Suggest,
                        Base = sent,
                        Reply = new YouthWording(suggested.Allowed, suggested.Forbidden)
                    },
            WordingOutcome.Refused refused
                => latest with { Phase = YouthPhase.Refused, Base = null, Refusal = refused.Reason },
            _ => latest with { Phase = YouthPhase.Idle, Base = null }
        };
        RaiseYouth();
    }

    public async Task<YouthOutcome> SaveYouthWordingAsync(
        string id, IConfirmPrompt confirm,
        CancellationToken cancellationToken)
    {
        var card = YouthCard(id);
        // Does nothing unless saving is enabled. The name is cleaned before it is sent.
        if (card is not { SaveEnabled: true }) return YouthOutcome.Nothing;
        var intended = SentWording(card);
        var result = await ChangeYouthAsync(
            YouthChange.Wording(card, intended, YouthWording.CleanName(card.Name)),
            confirm, cancellationToken);
        // The draft edit is dropped only when the change applied, so a declined or failed save
        // keeps the typed text.
        if (result.Applied)
        {
            _youthEdits.TryRemove(id, out _);
            RaiseYouth();
        }
        return result;
    }

    public async Task<YouthOutcome> ChangeYouthAsync(
        YouthChange change, IConfirmPrompt confirm,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(change);
        ArgumentNullException.ThrowIfNull(confirm);
        // With no report, the lock state is Unknown. AsksFirst decides from that state whether the
        // change's Confirm is shown.
        var lockState = Reported is { } status ? YouthView.LockOf(status) : YouthLock.Unknown;
        if (change.AsksFirst(lockState) && change.Confirm is { } ask
            && await confirm.ConfirmAsync(ask, cancellationToken)
                != ConfirmResult.Confirmed)
        {
            // A declined confirmation still publishes again and reports Nothing.
            Publish(true);
            return YouthOutcome.Nothing;
        }
        // Unlike the wizard, Youth changes are saved with retry after unlock, and they pass the
        // change's note.
        var result = await _session.SaveAsync(
                change.Intent, SettingSection.Shields,
                SaveDisposition.RetryAfterUnlock, cancellationToken, change.Note);
        // Abandoned, Waiting and WaitCancelled give Nothing without a message. Refused and
        // RetryFailed give Refused. Any other kind gives Failed, each with Outcome's text.
        var outcome = result.Kind switch
        {
            SaveResultKind.Unchanged or SaveResultKind.Applied or SaveResultKind.Retried
                => YouthOutcome.Done,
            SaveResultKind.Abandoned or SaveResultKind.Waiting or SaveResultKind.WaitCancelled
                => YouthOutcome.Nothing,
            SaveResultKind.Refused or SaveResultKind.RetryFailed
                => new YouthOutcome(YouthOutcomeKind.Refused, Outcome("That Youth change did not apply.", result)),
            _ => new YouthOutcome(YouthOutcomeKind.Failed, Outcome("That Youth change did not apply.", result))
        };
        Publish(true);
        return outcome;
    }

    public async Task<string?> CreateYouthAsync(CancellationToken cancellationToken)
    {
        // The next id is worked out from the reported profiles, or from none when nothing is
        // reported.
        var id = NextYouthId(Reported?.Youth ?? []);
        // NeverAsks answers Cancelled, so if the create change asks first, it is declined and null
        // is returned. On success the new profile is opened.
        var result = await ChangeYouthAsync(
            YouthChange.Create(id), new NeverAsks(), cancellationToken);
        if (!result.Applied) return null;
        _youthOpen = id;
        RaiseYouth();
        return id;
    }

    public async Task<YouthOutcome> RemoveYouthAsync(
        string id, IConfirmPrompt confirm, CancellationToken cancellationToken)
    {
        var card = YouthCard(id);
        // A card that cannot be found gives Nothing without asking.
        if (card is null) return YouthOutcome.Nothing;
        var result = await ChangeYouthAsync(
            YouthChange.Remove(card), confirm, cancellationToken);
        if (result.Applied)
        {
            _youthEdits.TryRemove(id, out _);
            // When the removed profile was the open one, it is closed, by setting the open id to
            // null.
            if (_youthOpen == id) _youthOpen = null;
            RaiseYouth();
        }
        return result;
    }

    public Task<YouthOutcome> TurnOffYouthLockAsync(
        IConfirmPrompt confirm, CancellationToken cancellationToken) =>
        ChangeYouthAsync(YouthChange.LockOff(), confirm, cancellationToken);

    public Task<YouthOutcome> TurnOffYouthOfferAsync(
        IConfirmPrompt confirm, CancellationToken cancellationToken) =>
        ChangeYouthAsync(YouthChange.OfferOff(), confirm, cancellationToken);

    // Direct save and delete of a whole Youth profile, through the shield save path.
    public async Task SaveYouthAsync(YouthProfile profile, CancellationToken cancellationToken) =>
        await SaveShieldAsync(new Intent.UpsertYouth(profile), cancellationToken);

    /// <summary>
    /// Unlike ChangeYouthAsync, no confirmation is asked and no YouthOutcome is returned.
    /// </summary>
    public async Task DeleteYouthAsync(string id, CancellationToken cancellationToken) =>
        await SaveShieldAsync(new Intent.DeleteYouth(id), cancellationToken);

    /// <summary>
    /// Both the check and the save send this cleaned form of the draft, so a suggestion is judged
    /// against the same words that would be saved.
    /// </summary>
    private static YouthWording SentWording(YouthCardView card) => card.Draft.Cleaned();

    private YouthState YouthNow()
    {
        var profiles = Reported?.Youth ?? [];
        // The keys are copied first because edits are removed inside the loop. When nothing is
        // reported, the profile list is empty, so every edit is dropped.
        foreach (var id in _youthEdits.Keys.ToList())
        {
            var saved = profiles.FirstOrDefault(candidate => candidate.Id == id);
            if (saved is not null
                && (_youthEdits[id].Against is not { } against
                    || against == new YouthWording(saved.Allowed, saved.Forbidden)))
                continue;
            // The profile is gone, or its saved wording is no longer the one
            // this edit was made against.
            _youthEdits.TryRemove(id, out _);
        }
        // The rate limit lifts once the clock reaches the recorded opening time.
        if (_youthHelper is { State: YouthHelperState.LimitReached, OpensAt: { } opens }
            && _clock() >= opens)
            _youthHelper = YouthHelperInfo.Ready;
        // The edits are copied into a new dictionary, so the view does not see later changes.
        return new YouthState(
            _youthOpen,
            new Dictionary<string, YouthEdit>(_youthEdits),
            _youthHelper, YouthSignedInSid, _youthFirstRunDismissed);
    }

    private void EditYouth(
        string id, Func<YouthEdit, YouthEdit> change, bool keepSuggestion = false)
    {
        // A new edit records the card's current saved wording in Against, so YouthNow can drop it
        // if the saved wording changes.
        var current = _youthEdits.GetValueOrDefault(id) ?? new YouthEdit(
            null, null, null, YouthPhase.Idle, null, null, YouthCard(id)?.Saved);
        var edit = change(current);
        // If the name and both wordings are unchanged, nothing is stored and no event is raised.
        if (edit.Name == current.Name && edit.Allowed == current.Allowed
            && edit.Forbidden == current.Forbidden)
            return;
        // A change to the words drops a shown suggestion. A rename keeps it,
        // and a check in flight keeps its Base for the reply to be judged
        // against.
        if (!keepSuggestion && edit.Phase is not YouthPhase.Checking)
            edit = edit with { Phase = YouthPhase.Idle, Base = null };
        if (edit == current)
            return;
        _youthEdits[id] = edit;
        RaiseYouth();
    }

    private void RaiseYouth()
    {
        // When a UI callback is set, the event is raised through it. Otherwise it runs on the
        // calling thread.
        if (_runOnUi is { } hop) hop(() => YouthChanged?.Invoke(this, EventArgs.Empty));
        else YouthChanged?.Invoke(this, EventArgs.Empty);
    }

    // The SID of the account this process runs as; none outside Windows.
    private static string? DefaultSignedIn()
    {
        // Returns null outside Windows. The identity is disposed once its SID is read.
        if (!OperatingSystem.IsWindows()) return null;
        using var identity = WindowsIdentity.GetCurrent();
        return identity.User?.Value;
    }

    // A probe that fails reads as "not signed in".
    private string? ProbeSignedIn()
    {
        try
        {
            // Only these four exception types read as "not signed in". Any other exception
            // propagates.
            return YouthSignedInProbe();
        }
        catch (Exception exception) when (exception is InvalidOperationException
            or ArgumentException or NotSupportedException or System.Security.SecurityException)
        {
            return null;
        }
    }

    // Declines every question, for changes that ask none.
    private sealed class NeverAsks : IConfirmPrompt
    {
        /// <summary>
        /// Returns Cancelled for every request, whatever is asked.
        /// </summary>
        public Task<ConfirmResult> ConfirmAsync(
            ConfirmRequest request, CancellationToken cancellationToken = default) =>
            Task.FromResult(ConfirmResult.Cancelled);
    }
}
