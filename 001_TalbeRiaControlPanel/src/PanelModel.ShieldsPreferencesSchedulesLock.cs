/*
 * Handles the panel's Shields page (distraction steps, excluded apps, sensitivity proposals,
 * platform naming of installed programs), Preferences saves, schedules, the lock screen and launch
 * hand-offs. Many actions follow one pattern: read the current status from `_session` or
 * `Snapshot()`, optionally ask an `IConfirmPrompt`, send an intent through `_session.SaveAsync`
 * with a section and disposition, then call `Publish`. Page-local state lives on the model and is
 * reset when the user leaves the page or consumed once it is used. This state is
 * `_categoriesOpen`, `_distractionPending`, `_shieldsTarget`, `_proposal` and `_handOff`. A
 * hand-off is stored by `HandOff`, checked by `PendingHandOff` and taken once by `TakeHandOff`.
 */
namespace TalbeRia.ControlPanel;

public sealed partial class PanelModel
{
    /// <summary>Remembered between the renders of one visit and lost when
    /// the user leaves Shields.</summary>
    public void SetCategoriesOpen(bool open)
    {
        // Returns early when the value is unchanged, so a repeated call does not publish again.
        if (_categoriesOpen == open)
        {
            return;
        }
        _categoriesOpen = open;
        Publish(false);
    }

    public void OpenShields(string card)
    {
        ArgumentNullException.ThrowIfNull(card);
        // Stored before either branch runs, so the target is in place whether the page switches or
        // not; `LeaveShields` resets it to an empty string.
        _shieldsTarget = card;
        if (_page != PanelPage.Shields)
        {
            Select(PanelPage.Shields);
        }
        else
        {
            Publish(false);
        }
    }

    /// <summary>One distraction change from a button; the plan's
    /// confirmation is asked first when the page confirms changes.</summary>
    private async Task<SaveResult> ChangeDistractionAsync(
        Func<DistractionState, DistractionPlan?> plan,
        IConfirmPrompt confirm,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(confirm);
        // A fresh `ShieldsView` is built from the snapshot on each call; when its `Way` is not
        // available nothing is sent and `Unchanged` is returned.
        ShieldsView view = ShieldsView.From(Snapshot());
        if (!view.Way.Available)
        {
            return new SaveResult(SaveResultKind.Unchanged);
        }
        // The plan maps the current distraction state to a change; null means the button has
        // nothing to do in that state.
        DistractionPlan? change = plan(view.Way.State);
        if (change is null)
        {
            return new SaveResult(SaveResultKind.Unchanged);
        }
        // A plan without a request only moves the local pending step and saves nothing, so
        // `Unchanged` is returned even though the page is republished.
        if (change.Request is null)
        {
            _distractionPending = change.NextPending;
            Publish(false);
            return new SaveResult(SaveResultKind.Unchanged);
        }
        ConfirmRequest? confirmation = change.Confirm;
        // The prompt is shown only when the plan carries a confirmation and the page confirms
        // changes first; any answer other than `Confirmed` abandons the change and leaves the
        // pending step untouched.
        if (confirmation is not null
            && view.ConfirmFirst
            && await confirm.ConfirmAsync(confirmation, cancellationToken).ConfigureAwait(true) != ConfirmResult.Confirmed)
        {
            Publish(true);
            return new SaveResult(SaveResultKind.Abandoned);
        }
        // The save goes through `TrackShieldsAsync` with `RetryAfterUnlock`, passing the plan's
        // `Note` along with the request.
        SaveResult result = await TrackShieldsAsync(
            () => _session.SaveAsync(change.Request, SettingSection.Shields, SaveDisposition.RetryAfterUnlock, cancellationToken, change.Note));
        // The pending step advances only after an `Applied` or `Retried` save; any other result
        // leaves it as it was.
        if (result.Kind is SaveResultKind.Applied or SaveResultKind.Retried)
        {
            _distractionPending = change.NextPending;
        }
        Publish(true);
        return result;
    }

    /// <summary>Follows the distraction choice the service reports: the
    /// pending step clears once categories are chosen or no choice is
    /// left, and the category list takes its starting state the first
    /// time it is shown.</summary>
    private void AdvanceDistractionPage()
    {
        // Reads the distraction choice from the session status; with no choice, all category-page
        // state is cleared.
        DistractionChoice? choice = DistractionChoice.Of(_session.Status);
        if (choice is null)
        {
            _distractionPending = DistractionPending.None;
            _categoriesShown = false;
            return;
        }
        if (choice.Mode == DistractionMode.Categories)
        {
            _distractionPending = DistractionPending.None;
        }
        // The category page counts as shown while a step is pending or `Categories` mode is
        // chosen. Example: pending `None` with mode `Categories` gives true; pending `None` with
        // another mode gives false, which resets `_categoriesShown` so a later showing seeds the
        // open state again.
        bool categoriesPage = _distractionPending != DistractionPending.None || choice.Mode == DistractionMode.Categories;
        // Only the change from not shown to shown seeds `_categoriesOpen` from
        // `CategoriesStartOpen`; later renders keep whatever `SetCategoriesOpen` set.
        if (categoriesPage && !_categoriesShown)
        {
            _categoriesOpen = DistractionView.CategoriesStartOpen(choice);
        }
        _categoriesShown = categoriesPage;
    }

    /// <summary>Back to the page a visit lands on.</summary>
    private void LeaveShields()
    {
        // Clears every piece of Shields visit state, so the next visit starts with categories
        // closed, no pending step and no target card.
        _distractionPending = DistractionPending.None;
        _categoriesOpen = false;
        _categoriesShown = false;
        _shieldsTarget = string.Empty;
    }

    /// <summary>Asks before keeping an app while changes are confirmed
    /// first; otherwise the app is saved straight away.</summary>
    public async Task<SaveResult> AddExcludedAppAsync(ExcludedApp app, IConfirmPrompt confirm, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(app);
        ArgumentNullException.ThrowIfNull(confirm);
        // Whether to ask is read from `ShieldsView.ConfirmFirst` on the current snapshot.
        bool protectedPath = ShieldsView.From(Snapshot()).ConfirmFirst;
        if (protectedPath && await confirm.ConfirmAsync(ExcludedAppsView.Confirm(app.Name), cancellationToken).ConfigureAwait(true) != ConfirmResult.Confirmed)
        {
            Publish(true);
            return new SaveResult(SaveResultKind.Abandoned);
        }
        // `Claim` clears `Standing` and `Platform` on a copy, so those two fields are always sent
        // as null.
        return await SaveShieldAsync(new Intent.AddExcludedApp(Claim(app)), cancellationToken);
    }

    public Task<SaveResult> RemoveExcludedAppAsync(ExcludedApp app, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(app);
        // Removal never asks, unlike adding, and sends the same cleared copy through the Shields
        // save path.
        return SaveShieldAsync(new Intent.RemoveExcludedApp(Claim(app)), cancellationToken);
    }

    public async Task<IReadOnlyList<InstalledProgram>> NamePlatformsAsync(IReadOnlyList<InstalledProgram> programs, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(programs);
        // Works on a copy of the list; entries in the copy are replaced as replies arrive, so the
        // caller's list is not changed.
        InstalledProgram[] named = programs.ToArray();
        // Programs whose `Path` or `Name` is longer than 1024 characters are never sent and keep
        // their existing `Platform`.
        IEnumerable<int> all = Enumerable.Range(0, named.Length)
            .Where(index => named[index].Path.Length <= 1024 && named[index].Name.Length <= 1024);
        // Indexes are batched by `Pieces` using each entry's protocol weight from
        // `ProtocolCodec.PlatformAppWeight`.
        foreach (List<int> piece in Pieces(all, index => ProtocolCodec.PlatformAppWeight(named[index].Path, named[index].Name)))
        {
            var apps = new List<PickerApp>();
            apps.AddRange(piece.Select(index => new PickerApp(named[index].Path, named[index].Name)));
            var body = new ProtocolBody.GetPlatformApps(apps);
            ProtocolBody reply;
            try
            {
                reply = await _session.AskAsync(body, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Cancellation stops the loop instead of throwing; pieces already marked keep
                // their platforms and the copy is still returned.
                break;
            }
            // An unexpected reply type or a count mismatch also stops batching, because marks are
            // matched to programs only by position.
            if (reply is not ProtocolBody.PlatformApps result)
            {
                break;
            }
            IReadOnlyList<PlatformId?> marks = result.Platforms;
            if (marks.Count != piece.Count)
            {
                break;
            }
            for (int i = 0; i < piece.Count; i++)
            {
                // `marks[i]` belongs to `piece[i]`; a null mark sets `Platform` to null on that
                // entry.
                named[piece[i]] = named[piece[i]] with { Platform = marks[i] };
            }
        }
        // The result holds every input program in input order, whether or not it was named.
        return named;
    }

    /// <summary>Splits the indexes, in order, into pieces of at most 64
    /// apps and 48 KiB of request weight.</summary>
    private static List<List<int>> Pieces(IEnumerable<int> indexes, Func<int, int> weight)
    {
        var pieces = new List<List<int>>();
        List<int> current = new();
        int used = 0;
        foreach (int index in indexes)
        {
            int size = weight(index);
            // A new piece starts when the current one already holds 64 indexes or the next weight
            // would push it past 49152 (48 KiB). The `Count > 0` test lets one entry heavier than
            // 49152 form a piece alone. Example: weights 30000, 20000, 10000 give pieces [0] and
            // [1, 2], since 50000 exceeds 49152 but 30000 does not.
            if (current.Count == 64
                || (current.Count > 0 && used + size > 49152))
            {
                pieces.Add(current);
                current = new List<int>();
                used = 0;
            }
            current.Add(index);
            used += size;
        }
        // The last partial piece is added here; an empty input yields no pieces at all.
        if (current.Count > 0)
        {
            pieces.Add(current);
        }
        return pieces;
    }

    /// <summary>
    /// Returns a copy made with `with`, so the caller's app keeps its `Standing` and `Platform`.
    /// </summary>
    private static ExcludedApp Claim(ExcludedApp app) => app with { Standing = null, Platform = null };

    /// <summary>The words of an excluded-app refusal, or null for any
    /// other refusal.</summary>
    public string? ExcludedRefusalText() =>
        _session.Refusal is >= Reason.ExcludedBrowser and <= Reason.ExcludedNotFound
            ? CustomerCopy.ReasonText(_session.Refusal!.Value, _session.Status)
            : null;

    /// <summary>Hands the panel one launch to present once its page shows;
    /// a launch without a page, or one that is blocked, is dropped.</summary>
    public void HandOff(LaunchIntent intent)
    {
        // Any earlier hand-off is cleared first, so a launch that is dropped also drops the one
        // held before it.
        _handOff = LaunchIntent.None;
        PanelPage? page = LaunchIntents.PageOf(intent);
        // `HandOffBlocked` is read after the reset, so its age test sees no hand-off and only the
        // session conditions can block here.
        if (page is null || HandOffBlocked)
        {
            return;
        }
        _handOff = intent;
        // The time is kept so `HandOffBlocked` can expire the hand-off once `HandOffLife` has
        // passed.
        _handOffAt = _clock();
        // `changed` is taken before `ShowPage` switches the page; when the page was already
        // showing, `Publish(false)` is called here instead.
        bool changed = _page != page.Value;
        ShowPage(page.Value, false);
        if (!changed)
        {
            Publish(false);
        }
    }

    /// <summary>The pending hand-off if presenting it at <paramref name="page"/>
    /// is owed now: it names that page, the page is showing, the service
    /// has reported, the panel is open and the hand-off is not blocked.</summary>
    public LaunchIntent PendingHandOff(PanelPage page) =>
        !LaunchIntents.PageOf(_handOff).HasValue || LaunchIntents.PageOf(_handOff) != page || _page != page || Reported is null || !_panelOpen || HandOffBlocked
            ? LaunchIntent.None
            : _handOff;

    /// <summary>Takes <see cref="PendingHandOff"/> once, so a re-render
    /// does not replay it.</summary>
    public LaunchIntent TakeHandOff(PanelPage page)
    {
        // Clears `_handOff` only when something is owed, so a call for another page, or before the
        // panel is open, leaves it waiting for a later call.
        LaunchIntent intent = PendingHandOff(page);
        if (intent != LaunchIntent.None)
        {
            _handOff = LaunchIntent.None;
        }
        return intent;
    }

    /// <summary>
    /// `&amp;&amp;` binds tighter than `||`. It is blocked once the session has refreshed and the
    /// pipe is down, there is no status, or it is a first run. It is also blocked when a hand-off
    /// has been held longer than `HandOffLife`. Before the first refresh, the session part never
    /// blocks.
    /// </summary>
    private bool HandOffBlocked => _session.HasRefreshed && (!_session.PipeUp || _session.Status is null or { FirstRun: true }) || _handOff != LaunchIntent.None && _clock() - _handOffAt > HandOffLife;

    private void ExpireHandOff()
    {
        // Drops the held hand-off once `HandOffBlocked` is true, whether through session state or
        // age.
        if (HandOffBlocked)
        {
            _handOff = LaunchIntent.None;
        }
    }

    /// <summary>The UI platform's probe of the OCR engine, fixed at
    /// start.</summary>
    public Func<bool>? OcrEngineProbe
    {
        get => _ocrEngineProbe;
        // `init` only sets the probe; unlike `UseOcrEngineProbe` it does not clear a cached
        // reading.
        init => _ocrEngineProbe = value;
    }

    /// <summary>Takes the UI platform's probe and forgets the last
    /// reading, so the next use asks the probe again.</summary>
    public void UseOcrEngineProbe(Func<bool> probe)
    {
        _ocrEngineProbe = probe ?? throw new ArgumentNullException(nameof(probe));
        // Clearing the cached reading makes `OcrEngineAvailable` call the new probe on its next
        // read.
        _ocrEngineAvailable = null;
    }

    /// <summary>Whether OCR can read at all on this machine, probed once
    /// and kept until a new probe is taken.</summary>
    public bool OcrEngineAvailable =>
        _ocrEngineAvailable ??= ProbeOcrEngine();

    /// <summary>The Preferences page's save indicator.</summary>
    public SaveIndicatorModel PreferencesIndicator => _saveIndicators[PanelPage.Preferences];

    /// <summary>Turning OCR off asks first when protected changes are
    /// confirmed; turning it on saves straight away.</summary>
    public async Task SetOcrAsync(bool enabled, IConfirmPrompt confirm, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(confirm);
        // When the reported setting already matches, nothing is saved, but `Publish(true)` still
        // runs; with no report yet, the save goes ahead.
        if (Reported is { } status && status.Settings.Ocr == enabled)
        {
            Publish(true);
            return;
        }
        // Only turning OCR off goes through `ConfirmedAsync`, which skips the prompt itself when
        // Preferences does not confirm protected changes.
        if (!enabled && !await ConfirmedAsync(confirm, PreferencesView.RedactOffConfirm(), cancellationToken))
        {
            return;
        }
        await SavePreferenceAsync(new Intent.SetOcr(enabled), cancellationToken);
    }

    public async Task SetChannelAsync(Channel channel, CancellationToken cancellationToken)
    {
        // A channel equal to the reported one only publishes; otherwise it saves with no prompt.
        if (Reported is { } status && status.Channel == channel)
        {
            Publish(true);
            return;
        }
        await SavePreferenceAsync(new Intent.SetChannel(channel), cancellationToken);
    }

    /// <summary>Checks the retention choice against the catalogue's seven,
    /// thirty or ninety days and asks before a shorter one.</summary>
    public async Task<bool> SetRetentionAsync(int current, int days, IConfirmPrompt confirm, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(confirm);
        // The choice is checked before any prompt, so an invalid value throws
        // `ArgumentOutOfRangeException` even when no prompt would be shown.
        if (!PreferencesView.RetentionChoices.Contains(days))
        {
            throw new ArgumentOutOfRangeException(nameof(days), days, "Recent activity is kept for 7, 30 or 90 days.");
        }
        // Only a shorter period asks; an equal or longer one passes straight through. Example:
        // current 30 and days 7 asks, current 7 and days 90 does not.
        if (days < current && !await ConfirmedAsync(confirm, PreferencesView.RetentionConfirm(current, days), cancellationToken))
        {
            return false;
        }
        Publish(true);
        return false;
    }

    public async Task<SaveResult> ExportSupportAsync(bool full, CancellationToken cancellationToken)
    {
        // A full bundle is sent with `RetryAfterUnlock`, a partial one with `ApplyWhenConfirmed`.
        SaveResult result = await _session.SaveAsync(new Intent.ExportSupportBundle(full, ""), SettingSection.Preferences, full ? SaveDisposition.RetryAfterUnlock : SaveDisposition.ApplyWhenConfirmed, cancellationToken).ConfigureAwait(true);
        Publish(true);
        return result;
    }

    private async Task<bool> ConfirmedAsync(IConfirmPrompt confirm, ConfirmRequest request, CancellationToken cancellationToken)
    {
        // Returns true without prompting when the Preferences view does not confirm protected
        // changes; a declined prompt publishes and returns false, so callers simply return.
        if (!PreferencesView.From(Snapshot()).ConfirmsProtectedChange)
        {
            return true;
        }
        if (await confirm.ConfirmAsync(request, cancellationToken).ConfigureAwait(true) == ConfirmResult.Confirmed)
        {
            return true;
        }
        Publish(true);
        return false;
    }

    /// <summary>Preferences' one save: the indicator marks the page
    /// saving, settles on the outcome, and an unchanged or waiting save
    /// reads Idle again.</summary>
    private async Task SavePreferenceAsync(Intent intent, CancellationToken cancellationToken)
    {
        SaveIndicatorModel indicator = PreferencesIndicator;
        indicator.Begin();
        SaveResult result;
        try
        {
            result = await _session.SaveAsync(intent, SettingSection.Preferences, SaveDisposition.ApplyWhenConfirmed, cancellationToken);
        }
        catch
        {
            // A thrown save settles the indicator on a failure before rethrowing, so it does not
            // stay in its saving state.
            indicator.End(SaveOutcome.Failure(null), _clock());
            throw;
        }
        switch (result.Kind)
        {
            case SaveResultKind.Applied:
            case SaveResultKind.Retried:
                indicator.End(SaveOutcome.Success, _clock());
                break;
            case SaveResultKind.Unchanged:
            // `Unchanged` and `Waiting` reset the indicator instead of ending it with an outcome.
            case SaveResultKind.Waiting:
                indicator.Reset();
                break;
            // Every other kind is turned into a not-applied outcome by `NotApplied`.
            default:
                indicator.End(NotApplied(result), _clock());
                break;
        }
        Publish(true);
    }

    private bool ProbeOcrEngine()
    {
        try
        {
            // Reached through `OcrEngineAvailable`; its result is cached there by `??=`.
            return _ocrEngineProbe!();
        }
        catch (Exception exception) when (exception is InvalidOperationException or ArgumentException or NotSupportedException or System.Runtime.InteropServices.COMException)
        {
            return false;
        }
    }

    public SensitivityProposal? Proposal => _proposal;

    /// <summary>A proposed sensitivity change, held on the Shields page
    /// until the user applies or drops it; a shield without a sensitivity
    /// clears it.</summary>
    public void Propose(ShieldId shield, int percent)
    {
        // `Sensitivity.Snap` adjusts the percent before it is stored; a shield without a
        // sensitivity sets the proposal to null but still moves to Shields.
        _proposal = Sensitivity.Has(shield) ? new SensitivityProposal(shield, Sensitivity.Snap(percent), false) : null;
        // When the page is not Shields, `Select` moves there and `Publish(false)` is not called
        // here.
        if (_page != PanelPage.Shields)
        {
            Select(PanelPage.Shields);
            return;
        }
        Publish(false);
    }

    public void DropProposal()
    {
        // Publishes only when a proposal existed, so dropping nothing causes no render.
        if (_proposal is not null)
        {
            _proposal = null;
            Publish(false);
        }
    }

    /// <summary>The Apply button of the proposal card: goes through the
    /// sensitivity path. Returns a refusal's wording for the card; empty
    /// means it applied or there was nothing to apply.</summary>
    public async Task<string> ApplyProposalAsync(CancellationToken cancellationToken)
    {
        // Read once into a local; an already applied proposal is not sent again and returns empty.
        SensitivityProposal? proposal = _proposal;
        if (proposal is null || proposal.Applied)
        {
            return string.Empty;
        }
        // `_proposal` may change while awaiting. The check below compares the live sensitivity
        // with the proposed value and needs a proposal still held.
        string error = await SetSensitivityAsync(proposal.Shield, proposal.To, cancellationToken);
        // The card stays withdrawn only when the change really applied;
        // a refused confirmation leaves it up to retry.
        if (error.Length == 0 && SensitivityOf(proposal.Shield) == proposal.To && _proposal is not null)
        {
            _proposal = proposal with { Applied = true };
            Publish(false);
        }
        return error;
    }

    public async Task<SaveResult> SaveScheduleAsync(ScheduleDraft schedule, CancellationToken cancellationToken)
    {
        // Schedules save under the Preferences section with `RetryAfterUnlock`; the result is
        // returned as is after publishing.
        SaveResult result = await _session.SaveAsync(new Intent.UpsertSchedule(schedule), SettingSection.Preferences, SaveDisposition.RetryAfterUnlock, cancellationToken);
        Publish(true);
        return result;
    }

    public async Task<SaveResult> DeleteScheduleAsync(string id, CancellationToken cancellationToken)
    {
        SaveResult result = await _session.SaveAsync(new Intent.DeleteSchedule(id), SettingSection.Preferences, SaveDisposition.RetryAfterUnlock, cancellationToken);
        Publish(true);
        return result;
    }

    /// <summary>Removes a schedule after its guard allows it, asking first
    /// unless the unlock that a contract needs will ask anyway.</summary>
    public async Task<ScheduleOutcome> RemoveScheduleAsync(string id, IConfirmPrompt confirm, CancellationToken cancellationToken, Action? sending = null)
    {
        ArgumentNullException.ThrowIfNull(id);
        ArgumentNullException.ThrowIfNull(confirm);
        // With no status nothing can be sent, and `NotSaved` carries the generic send-failure
        // wording.
        ServiceStatus? status = _session.Status;
        if (status is null)
        {
            return new ScheduleOutcome { Kind = ScheduleOutcomeKind.NotSaved, Notice = SendFailure() };
        }
        // An id missing from the reported schedules returns `Declined` without a prompt or save.
        ScheduleDraft? schedule = status.Schedules.FirstOrDefault(item => item.Id == id);
        if (schedule is null)
        {
            return new ScheduleOutcome { Kind = ScheduleOutcomeKind.Declined };
        }
        // A guard that exists and disallows the removal returns `Refused` with that guard; a null
        // guard counts as allowed.
        ScheduleGuard? guard = ScheduleGuards.For(status, schedule, Zone, _clock());
        if (guard is not null && !guard.Allowed)
        {
            return new ScheduleOutcome { Kind = ScheduleOutcomeKind.Refused, Refusal = guard };
        }
        bool contract = ScheduleGuards.HasContract(schedule);
        // The unlock is taken to ask when the tier is above zero and there is no session of
        // `General` scope.
        bool unlockAsks = status.Tier > 0 && status.Session is not { Scope: SessionScope.General };
        // The prompt runs unless the schedule has a contract and the unlock will ask. Example: a
        // contract schedule at tier 0 still gets the prompt, and a schedule without a contract
        // always does.
        if (!(contract && unlockAsks))
        {
            // Strict schedules get the locked-hours wording built from their rules text; others
            // get the removal wording with the schedule's name.
            ConfirmRequest request = schedule.Strict
                ? ConfirmRequest.Danger("Remove these locked hours?", CustomerCopy.CmLockedRemoveBody(LockedHoursRules.Text(schedule)), "Remove", null, "Keep them", null)
                : ConfirmRequest.Danger(CustomerCopy.SchRemoveTitle(schedule.Name), "It stops adding protection at those times.", "Remove", null, "Keep it", null);
            if (await confirm.ConfirmAsync(request, cancellationToken) != ConfirmResult.Confirmed)
            {
                return new ScheduleOutcome { Kind = ScheduleOutcomeKind.Declined };
            }
        }
        // `sending` runs after every check and prompt, only once the delete is about to be sent.
        sending?.Invoke();
        SaveResult result = await DeleteScheduleAsync(id, cancellationToken);
        // `OutcomeOf` maps the save result and uses the schedule's name if a settings freeze
        // refused it.
        return OutcomeOf(result, schedule.Name);
    }

    public IReadOnlyList<ScheduleError> CheckSchedule(ScheduleForm form)
    {
        ArgumentNullException.ThrowIfNull(form);
        ServiceStatus? status = _session.Status;
        // The name is normalised before checking, and with no status the form is checked against
        // an empty schedule list.
        return ScheduleRules.Check(form with { Name = ScheduleRules.NormaliseName(form.Name) }, status?.Schedules ?? Array.Empty<ScheduleDraft>());
    }

    public ScheduleGuard? GuardSchedule(string id)
    {
        ServiceStatus? status = _session.Status;
        ScheduleDraft? schedule = status?.Schedules.FirstOrDefault(item => item.Id == id);
        // An unknown id or missing status yields an `Allowed` guard, whereas `RemoveScheduleAsync`
        // declines or fails in those cases.
        if (status is null || schedule is null)
        {
            return new ScheduleGuard { Kind = ScheduleGuardKind.Allowed };
        }
        return ScheduleGuards.For(status, schedule, Zone, _clock());
    }

    private ScheduleOutcome OutcomeOf(SaveResult result, string name)
    {
        switch (result.Kind)
        {
            // `Unchanged` counts as `Saved` along with `Applied` and `Retried`; `Waiting` reads as
            // `Declined`.
            case SaveResultKind.Unchanged:
            case SaveResultKind.Applied:
            case SaveResultKind.Retried:
                return new ScheduleOutcome { Kind = ScheduleOutcomeKind.Saved };
            case SaveResultKind.Waiting:
                return new ScheduleOutcome { Kind = ScheduleOutcomeKind.Declined };
            case SaveResultKind.Abandoned:
            case SaveResultKind.WaitCancelled:
                return new ScheduleOutcome { Kind = ScheduleOutcomeKind.NotSaved };
            // Other kinds: a settings-freeze refusal with a known status becomes `Refused` with a
            // `Frozen` guard, and anything else is `NotSaved` with the trimmed outcome wording.
            default:
                if (_session.Refusal == Reason.SettingsFreeze && _session.Status is { } status)
                {
                    return new ScheduleOutcome { Kind = ScheduleOutcomeKind.Refused, Refusal = ScheduleGuards.Frozen(status, name, Zone, _clock()) };
                }
                return new ScheduleOutcome { Kind = ScheduleOutcomeKind.NotSaved, Notice = Outcome(string.Empty, result).Trim() };
        }
    }

    /// <summary>
    /// Builds the wording for a `Down` result with an empty prefix and trims it.
    /// </summary>
    private static string SendFailure() =>
        CustomerCopy.Outcome(string.Empty, new SaveResult(SaveResultKind.Down), null, null).Trim();

    public bool PanelOpen => _panelOpen;

    public async Task<UnlockResult> OpenPanelAsync(string password, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(password);
        // An empty password sets a local error and returns `Abandoned` without contacting the
        // service.
        if (password.Length == 0)
        {
            _lockError = "Enter your master password.";
            Publish(false);
            return new UnlockResult(UnlockResultKind.Abandoned, null, "", null, null);
        }
        UnlockResult result = await OpenSessionWithPasswordAsync(password, cancellationToken);
        // The lock error is recomputed from each result, so a result that opens the panel clears
        // an earlier message.
        _lockError = LockErrorFor(result);
        // `OpensPanel` also accepts some `Failed` results; `_panelOpen` is never set back to false
        // here.
        if (OpensPanel(result))
        {
            _panelOpen = true;
        }
        Publish(false);
        return result;
    }

    public async Task<UnlockResult> SetPasswordAndOpenAsync(string password, string confirm, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(password);
        ArgumentNullException.ThrowIfNull(confirm);
        // `NewPassword` is checked before `NewPasswordAgain`, and the first non-null message is
        // the one shown.
        string? error = CommitmentForms.NewPassword(password) ?? CommitmentForms.NewPasswordAgain(password, confirm);
        if (error is not null)
        {
            _lockError = error;
            Publish(false);
            return new UnlockResult(UnlockResultKind.Abandoned, null, "", null, null);
        }
        CommitmentResult commitment = await FinishSupportResetAsync(password, confirm, cancellationToken);
        if (!commitment.Applied)
        {
            // A known reason is appended to the fixed prefix; with no reason, the prefix shows
            // only while the pipe is up, and otherwise the error is empty.
            _lockError = commitment.Reason is { } reason
                ? "The master password was not saved. " + CustomerCopy.ReasonText(reason, Reported)
                : _session.PipeUp ? "The master password was not saved." : string.Empty;
            Publish(false);
            return new UnlockResult(UnlockResultKind.Failed, commitment.Reason, "", null, null);
        }
        // After the password is saved, the panel opens through `OpenPanelAsync` with that same
        // password.
        return await OpenPanelAsync(password, cancellationToken);
    }

    /// <summary>
    /// Example: `Failed` with `PasswordRejected` keeps the panel closed, while `Failed` with
    /// `SessionInUse` opens it.
    /// </summary>
    private static bool OpensPanel(UnlockResult result) =>
        result.Kind == UnlockResultKind.Opened
        || result.Kind == UnlockResultKind.Failed && result.Reason is Reason.SettingsFreeze or Reason.SessionInUse or Reason.SessionNotRequired;

    private string LockErrorFor(UnlockResult result)
    {
        // Results that open the panel, and any kind other than `Failed`, give no message.
        if (OpensPanel(result) || result.Kind != UnlockResultKind.Failed)
        {
            return string.Empty;
        }
        // A rejected password gets a fixed line; `TooManyAttempts` and a null reason give none;
        // every other reason uses the `CustomerCopy` wording for the reported status.
        return result.Reason switch
        {
            null => string.Empty,
            Reason.PasswordRejected => "That master password is not right.",
            Reason.TooManyAttempts => string.Empty,
            Reason reason => CustomerCopy.ReasonText(reason, Reported),
        };
    }

    private void TrackShell(ServiceStatus? status)
    {
        // Compares by reference, so the rest runs once per new status object and repeat calls with
        // the same one do nothing.
        if (ReferenceEquals(status, _trackedStatus))
        {
            return;
        }
        _trackedStatus = status;
        DateTimeOffset now = _clock();
        // A status that needs no lock screen opens the panel without a password and clears any
        // lock error; this path never closes the panel.
        if (status is not null && !_panelOpen && !LockScreenView.Needed(status))
        {
            _panelOpen = true;
            _lockError = string.Empty;
        }
        // `SessionEnd` compares the previous session and its time with the new status; any notice
        // it returns is shown as `Info`.
        string? notice = SessionEnd.Notice(_lastSession, _lastSessionAt, status, now);
        if (notice is not null)
        {
            Say(notice, NoticeSeverity.Info);
        }
        // The last session and its time are updated for each new status, including null.
        _lastSession = status?.Session;
        _lastSessionAt = now;
    }

    /// <summary>
    /// Created once and cached; it runs without cancellation and is enabled only while the session
    /// bar is visible.
    /// </summary>
    public AsyncCommand RelockCommand =>
        _relock ??= new AsyncCommand(() => RelockAsync(CancellationToken.None), () => Views.Shell.SessionBar.Visible);

    public async Task SetMonitoringAsync(bool enabled, CancellationToken cancellationToken)
    {
        // The save result is not returned; monitoring saves under Shields with `RetryAfterUnlock`.
        await _session.SaveAsync(new Intent.SetMonitoring(enabled), SettingSection.Shields, SaveDisposition.RetryAfterUnlock, cancellationToken);
        Publish(true);
    }

    public async Task<UnlockResult> OpenSessionWithPasswordAsync(string password, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(password);
        if (password.Length == 0)
        {
            // An empty password returns `Abandoned` before anything is sent.
            return new UnlockResult(UnlockResultKind.Abandoned, null, "", null, null);
        }
        ProtocolBody reply = await _session.SendSessionAsync(new ProtocolBody.OpenSession(new Credential.Password(password)), cancellationToken);
        Publish(true);
        // `UnlockFlow.Session` turns the session reply into the result after publishing.
        return UnlockFlow.Session(reply);
    }

    public async Task RelockAsync(CancellationToken cancellationToken)
    {
        ProtocolBody reply = await _session.SendSessionAsync(ProtocolBody.Relock.Instance, cancellationToken);
        // The last session is forgotten before the reply is judged, so `TrackShell`'s session-end
        // check starts from nothing.
        _lastSession = null;
        // Only a `SessionResult` of `Closed` counts as relocked; any other reply gives the error
        // wording, which is also kept in `_commitmentNotice`.
        bool closed = reply is ProtocolBody.SessionResult { Result: SessionOutcome.Closed };
        _commitmentNotice = closed ? "Settings are locked again." : "Settings could not be relocked. Try again in a moment.";
        Say(_commitmentNotice, closed ? NoticeSeverity.Info : NoticeSeverity.Error);
        Publish(true);
    }

    public async Task OpenUnlockAsync(CancellationToken cancellationToken)
    {
        ServiceStatus? status = Reported;
        // With no reported status, no unlock is requested.
        if (status is null)
        {
            return;
        }
        UnlockResult result = await _session.OpenUnlockAsync(cancellationToken, Purpose.Weaken, null);
        // Kinds not listed here show no notice; the `Waiting` notice is flagged as also shown by
        // the wait bar.
        switch (result.Kind)
        {
            case UnlockResultKind.Waiting:
                Say("Unlock requested. Nothing has changed yet. Make your change after you activate.", NoticeSeverity.Info, true);
                break;
            case UnlockResultKind.WaitCancelled:
                Say("Unlock request cancelled. Settings stay locked, and a new request starts the full wait again.", NoticeSeverity.Info);
                break;
            case UnlockResultKind.Failed:
                // A `Failed` result without a session refusal shows no notice.
                if (_session.Refusal is { } reason)
                {
                    Say("Settings were not unlocked. " + CustomerCopy.ReasonText(reason, status), NoticeSeverity.Error);
                }
                break;
        }
        Publish(true);
    }

    /// <summary>
    /// Cached after the first read; enabled only when the reported status allows activation.
    /// </summary>
    public AsyncCommand ActivateCommand =>
        _activate ??= new AsyncCommand(() => ActivatePendingAsync(CancellationToken.None), () => Reported?.ActivateEnabled ?? false);

    /// <summary>
    /// Cached after the first read; enabled only while the reported status has an unlock wait.
    /// </summary>
    public AsyncCommand CancelRequestCommand =>
        _cancelRequest ??= new AsyncCommand(() => CancelPendingAsync(CancellationToken.None), () => Reported?.UnlockWait is not null);

    public SaveIndicatorModel SaveIndicatorFor(PanelPage page) => _saveIndicators[page];

    /// <summary>Marks setup as just finished, or not; finishing forgets
    /// which first-run notes were visited or dismissed.</summary>
    public void MarkSetupFinished(bool finished = true)
    {
        // Passing false only clears the flag; the first-run visited and dismissed sets are kept.
        _setupJustFinished = finished;
        if (finished)
        {
            _firstRunDismissed.Clear();
            _firstRunVisited.Clear();
        }
        Publish(false);
    }

    /// <summary>The one local notice, kept for the notice's life.</summary>
    private void Say(string body, NoticeSeverity severity, bool waitBarSaysIt = false)
    {
        // Replaces any earlier notice, which is then kept until `ShellNoticeLife` from now.
        _shellNotice = (body, severity, _clock(), waitBarSaysIt);
        _shellNoticeKeepsUntil = _clock() + ShellNoticeLife;
    }

    /// <summary>The Shields page's save indicator.</summary>
    public SaveIndicatorModel ShieldsSaving => _saveIndicators[PanelPage.Shields];

    /// <summary>Flips one shield through the Shields save path.</summary>
    public Task<SaveResult> SetShieldAsync(ShieldId shield, bool enabled, CancellationToken cancellationToken)
    {
        // `RejectDistraction` is called with the shield before any intent is built or saved.
        RejectDistraction(shield);
        return SaveShieldAsync(new Intent.SetToggle(shield, enabled), cancellationToken);
    }
}
