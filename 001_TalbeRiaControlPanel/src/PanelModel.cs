/*
 * Commitment and About-list handling for the panel: each public method checks what it can against
 * the Reported status, sends one intent or protocol body through the shared _session, reads back
 * PipeUp, Refusal, LastReply and the new Reported status, and turns them into a result plus a line
 * of text in _commitmentNotice. Most methods end with Publish so the view picks up the new notice
 * and status. Assigning _commitmentNotice clears _noticeWaiting and _noticeOnDevice, so a method
 * that wants either flag set must set it after the notice. Some flows chain calls, such as a raise
 * that saves a password and a partner before the tier, or a save that is sent a second time after
 * an unlock.
 */
namespace TalbeRia.ControlPanel;

/// <summary>
/// Everything one connection to the service has to show or offer, behind a seam, so panel logic
/// is testable without a service, a pipe or a desktop.
/// The committal surface returns <see cref="CommitmentResult"/>, never a session or a copy, so
/// the panel stays dumb about commitments.
/// </summary>
public sealed partial class PanelModel
{
    /// <summary>
    /// Marks the current notice as describing something still under way, such as an unlock wait or
    /// a pending invite; reset whenever the notice text is replaced.
    /// </summary>
    private bool _noticeWaiting;
    /// <summary>
    /// Marks the current notice as the result of a device action; reset whenever the notice text is
    /// replaced.
    /// </summary>
    private bool _noticeOnDevice;

    /// <summary>
    /// The one connection every save and exchange in this file goes through; its PipeUp, Refusal,
    /// LastReply and UnlockedNotApplied are read right after each call, so they describe only the
    /// latest exchange.
    /// </summary>
    private readonly SettingsSession _session;
    private readonly Func<DateTimeOffset> _clock;

    private Action<Action> _runOnUi;
    private PanelPage _page = PanelPage.Dashboard;
    private PanelViews _views;
    private readonly Func<IReadOnlyList<ShieldActionView>> _readFeed;
    private readonly Action _clearFeed;
    private IReadOnlyList<ShieldActionView> _pinnedFeed;
    private IReadOnlyList<ShieldActionView> _service;
    private ulong _serviceCleared;
    private ulong? _serviceRevision;
    private const int MaxActivityPages = 1000;  // a backstop, not a limit most readers meet
    private DistractionPending _distractionPending;
    private bool _categoriesOpen;
    private bool _categoriesShown;
    private LaunchIntent _handOff;
    private DateTimeOffset _handOffAt;
    // Whether the OCR runtime is installed. Null until the answer is here.
    private bool? _ocrEngineAvailable;
    private SensitivityProposal _proposal;
    private AsyncCommand _relock;
    private AsyncCommand _activate;
    private AsyncCommand _cancelRequest;
    private (string Text, NoticeSeverity Severity, DateTimeOffset Asked, bool Kept)? _shellNotice;
    private DateTimeOffset _shellNoticeKeepsUntil;
    private bool _panelOpen;  // is the panel on screen
    private ServiceStatus _trackedStatus;
    private SessionInfo _lastSession;
    private DateTimeOffset _lastSessionAt;
    private bool _heldPlace;
    private bool _pipeWasDown;
    private DateTimeOffset? _checkingSince;
    private bool _waitingAnswering;
    private int? _wizardTier;
    private bool _wizardFirstRun;
    private bool _wizardSawNoPlace;
    private bool _setupJustFinished;
    private string _youthOpen;
    private bool _youthFirstRunDismissed;
    private string _youthSignedIn;
    private bool _youthSignedInRead;
    /// <summary>
    /// Setting the notice always clears both flags, so a stale "waiting" or "device" mark never
    /// outlives the text it belonged to.
    /// </summary>
    private string _commitmentNotice {
        get => _commitmentNoticeText;
        set
        {
            _commitmentNoticeText = value;
            _noticeWaiting = false;
            _noticeOnDevice = false;
        }
    }

    // Adds what somebody typed to About. A long item is offered in a tidied form first, unless the
    // shields are frozen; a short one is saved as typed.
    public async Task<AboutOutcome> AddAboutItemAsync(string typed, CancellationToken cancellationToken)
    {
        // Normalizing first means a blank or whitespace-only entry comes back as Nothing and never
        // reaches the service.
        string item = AboutView.Normalize(typed);
        if (item.Length == 0) return new AboutOutcome(AboutOutcomeKind.Nothing);
        System.Collections.Generic.List<string> saved = SavedAbout();
        // The duplicate check runs before the count check, so typing an existing item on a full
        // list reports Duplicate rather than Full.
        if (saved.Any(kept => AboutView.Same(kept, item)))
            return new AboutOutcome(AboutOutcomeKind.Duplicate,
                "That item is already on the list.");
        // Checking the cap here avoids a tidy round trip for an item that could not be added
        // anyway.
        if (saved.Count >= 7)
            return new AboutOutcome(AboutOutcomeKind.Full,
                "You can add up to 7. Remove one to add another.");
        // Short items and any item while the shields are frozen skip the tidy offer; if Reported
        // is null the shields are not treated as frozen, so a long item still goes to the service
        // for tidying.
        if (!AboutView.IsLong(item) || (Reported is { } status && ShieldsView.IsFrozen(status)))
            return await SaveAboutItemAsync(item, cancellationToken);
        // An empty suggestion, or one identical to the item, falls through to saving the item as
        // typed.
        string suggestion = await AskTidyAsync(item, cancellationToken);
        if (suggestion.Length > 0 && !string.Equals(suggestion, item, StringComparison.Ordinal))
            return saved.Any(kept => AboutView.Same(kept, suggestion))
                ? new AboutOutcome(AboutOutcomeKind.Duplicate, "That item is already on the list.")
                : new AboutOutcome(AboutOutcomeKind.Suggest, string.Empty, 0, 0, suggestion);
        return await SaveAboutItemAsync(item, cancellationToken);
    }

    // Adds the version the person chose after an offer. The choice is not tidied again.
    public async Task<AboutOutcome> AddAboutChosenItemAsync(string chosen, CancellationToken cancellationToken)
    {
        // No count check here: a full list is caught later when WithItem returns null in
        // SaveAboutItemAsync.
        string item = AboutView.Normalize(chosen);
        if (item.Length == 0) return new AboutOutcome(AboutOutcomeKind.Nothing);
        if (SavedAbout().Any(kept => AboutView.Same(kept, item)))
            return new AboutOutcome(AboutOutcomeKind.Duplicate,
                "That item is already on the list.");
        return await SaveAboutItemAsync(item, cancellationToken);
    }

    // The one road a phrase takes onto the list once any suggestion has been decided.
    private async Task<AboutOutcome> SaveAboutItemAsync(string item, CancellationToken cancellationToken)
    {
        // Length is checked only at this last step, so a long typed item can still be offered a
        // shorter tidied form before being rejected.
        if (!AboutView.Fits(item))
            return new AboutOutcome(AboutOutcomeKind.TooLong,
                "An item can be up to 40 characters. Shorten it and add it again.");
        // A null list from WithItem is taken to mean no room, and is reported as Full.
        IReadOnlyList<string> with = AboutView.WithItem(SavedAbout(), item);
        if (with is null)
            return new AboutOutcome(AboutOutcomeKind.Full,
                "You can add up to 7. Remove one to add another.");
        // Zero added and skipped means a successful single save carries an empty message rather
        // than a preset count.
        return await SaveAboutAsync(with, 0, 0, cancellationToken);
    }

    // Several items of a preset applied in one save; those already on the list are skipped.
    public async Task<AboutOutcome> AddAboutPresetAsync(
        AboutPreset preset, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(preset);
        (IReadOnlyList<string> items, int added, int skipped) = AboutView.WithPreset(SavedAbout(), preset);
        // When nothing is new no save is sent; all items already present gives Skipped, an empty
        // preset gives Nothing.
        if (added == 0)
        {
            AboutOutcomeKind kind = skipped > 0 ? AboutOutcomeKind.Skipped : AboutOutcomeKind.Nothing;
            return new AboutOutcome(kind, AboutView.PresetMessage(0, skipped), 0, skipped);
        }
        return await SaveAboutAsync(items, added, skipped, cancellationToken);
    }

    // Asks the service to tidy a phrase. No answer, or one that is not a suggestion, means an empty
    // suggestion, and the phrase is saved as typed.
    private async Task<string> AskTidyAsync(string phrase, CancellationToken cancellationToken)
    {
        // Only cancellation is caught and treated as "no suggestion"; any other exception goes up
        // to the caller.
        try
        {
            await _session.ExchangeAsync(new ProtocolBody.TidyAboutItem(phrase), cancellationToken);
            // A suggestion is used only if the pipe is still up and the last reply is a tidy
            // result holding Suggested; it is normalized so later comparisons with saved items are
            // like for like.
            return _session.PipeUp && _session.LastReply is ProtocolBody.AboutTidyResult { Result: TidyOutcome.Suggested suggested }
                ? AboutView.Normalize(suggested.Text)
                : string.Empty;
        }
        catch (OperationCanceledException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// With no Reported status the list is empty, so duplicate and count checks pass and the save
    /// goes to the service.
    /// </summary>
    private List<string> SavedAbout() =>
        Reported?.About.Select(item => item.Text).ToList() ?? [];

    // Saves the whole list as one replacement and turns the save result into an outcome.
    private async Task<AboutOutcome> SaveAboutAsync(
        IReadOnlyList<string> items, int added, int skipped, CancellationToken cancellationToken)
    {
        // The whole list is sent as one SetAbout replacement under the Shields section, so adding
        // one item and applying a preset use the same save.
        SaveResult result = await TrackShieldsAsync(
            () => _session.SaveAsync(new Intent.SetAbout(items), SettingSection.Shields,
                SaveDisposition.RetryAfterUnlock, cancellationToken));
        // Publishing before building the outcome lets the view show the post-save status whatever
        // the outcome is.
        Publish(recompute: true);
        // Applied and Retried both count as done; for a preset with, say, 2 added and 1 skipped,
        // the message comes from PresetMessage(2, 1). Any kind not listed falls to the last arm,
        // which picks a specific text from the session's Refusal.
        return result.Kind switch
        {
            SaveResultKind.Applied or SaveResultKind.Retried => new AboutOutcome(AboutOutcomeKind.Done,
                added > 0 || skipped > 0 ? AboutView.PresetMessage(added, skipped) : string.Empty,
                added, skipped),
            SaveResultKind.Unchanged => new AboutOutcome(AboutOutcomeKind.Nothing),
            SaveResultKind.Abandoned or SaveResultKind.Waiting or SaveResultKind.WaitCancelled or SaveResultKind.NotAutoApplied =>
                new AboutOutcome(AboutOutcomeKind.Waiting),
            _ => _session.Refusal == Reason.AboutTimeItem
                ? new AboutOutcome(AboutOutcomeKind.TimeRefused,
                    "TalbeRia checks what is on screen, not the clock. Use a keyword.")
                : _session.Refusal == Reason.AboutNotAllowed
                    ? new AboutOutcome(AboutOutcomeKind.NotAllowed,
                        "That is not a keyword about your work. Use a job title, a tool or a site.")
                    : new AboutOutcome(AboutOutcomeKind.Refused,
                        Outcome("Your list was not saved. Nothing was changed.", result)),
        };
    }

    /// <summary>
    /// Moves to <paramref name="tier"/>, keeping the password and the delay and every lock. A password is
    /// set with <see cref="SaveMasterPasswordAsync"/>, so this cannot set one.
    /// </summary>
    public async Task<CommitmentResult> SetTierAsync(
        int tier, CancellationToken cancellationToken, PartnerMode mode = PartnerMode.Key)
    {
        // An unchanged tier (and, at Tier 2, an unchanged mode) changes nothing.
        if (Reported is { } current && current.Tier == tier && (tier < 2 || current.PartnerMode == mode))
        {
            // Clearing the notice also clears both notice flags, so an unchanged tier leaves no
            // old message behind.
            _commitmentNotice = string.Empty;
            Publish(recompute: true);
            return CommitmentResult.Nothing;
        }
        // A caller already at Tier 2 or above passing the enum's default mode is treated as
        // already partnered, which lets it past the partner check below.
        bool alreadyPartnered = tier >= 2 && mode == default && Reported is { Tier: >= 2 };
        // Tier 2 is blocked only when no partner is saved and none is pending; a pending invite is
        // enough to go on.
        if (tier >= 2 && !alreadyPartnered && Reported is { PartnerSaved: false, PartnerPending: null })
        {
            _commitmentNotice = "Tier 2 needs an accountability partner email, and none is saved on this PC yet.";
            Publish(recompute: true);
            return CommitmentResult.Nothing;
        }
        // The password check applies only when raising: at Tier 2 with no password, asking for
        // Tier 1 passes, while at Tier 0 with no password, asking for Tier 1 is stopped here.
        if (tier >= 1 && Reported is { PasswordSet: false } unguarded && unguarded.Tier < tier)
        {
            _commitmentNotice = "Tier 1 and Tier 2 need a master password. Save one under Master password below, then choose the tier.";
            Publish(recompute: true);
            return CommitmentResult.Nothing;
        }
        // The partner mode means nothing below Tier 2 and is sent unset there.
        SaveResult result = await _session.SaveAsync(
            new Intent.SetTier(tier, tier >= 2 ? mode : default),
            SettingSection.Preferences, SaveDisposition.ApplyWhenConfirmed, cancellationToken);
        // The outcome and any cancelled wait are noted before Publish so the published notice
        // matches this result.
        NoteOutcome("The tier did not change.", result);
        NoteCancelledWait(result);
        Publish(recompute: true);
        return Of(result);
    }

    // Switches how a commitment partner is reached, which is a Tier 2 save with the new mode.
    public async Task<CommitmentResult> SwitchPartnerModeAsync(PartnerMode to, CancellationToken cancellationToken)
    {
        // Only a PC already at Tier 2 or above can switch modes; anything else returns Nothing
        // without a save.
        if (Reported is not { Tier: >= 2 } before) return CommitmentResult.Nothing;
        CommitmentResult result = await SetTierAsync(2, cancellationToken, mode: to);
        // When the first save only unlocked the settings, the same save is sent once more to apply
        // it; there is no further retry.
        if (result.UnlockedNotApplied)
            result = await SetTierAsync(2, cancellationToken, mode: to);
        return result;
    }

    /// <summary>
    /// Saves what the raise dialog asked for (a password, a partner) step by step and then switches
    /// to <paramref name="tier"/>. A step that fails stops the raise.
    /// </summary>
    public async Task<CommitmentResult> RaiseTierAsync(
        int tier, TierEntry entry, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(entry);
        if (Reported is not { } before) return CommitmentResult.Nothing;
        // The dialog is built from the status before any step runs, so which steps are asked for
        // does not change as Reported changes mid-raise.
        TierDialogView dialog = TierDialogView.From(before, tier);
        if (dialog.AsksPassword)
        {
            CommitmentResult step = await SaveMasterPasswordAsync(entry.Password, entry.PasswordAgain, cancellationToken);
            // A failed password step returns at once, so no partner or tier save is attempted.
            if (!step.Applied) return step;
        }
        if (dialog.AsksPartner)
        {
            // The name is normalized and the email trimmed before saving; an empty password string
            // is sent with the partner.
            CommitmentResult step = await SavePartnerAsync(
                CommitmentForms.NormalName(entry.PartnerName), entry.PartnerEmail.Trim(), string.Empty, cancellationToken);
            // A password saved in the step above stays saved even if this partner step fails.
            if (!step.Applied) return step;
        }
        CommitmentResult result = await SetTierAsync(tier, cancellationToken,
            mode: tier >= 2 ? entry.Mode : default);
        if (result.Applied)
        {
            // If a partner invite is still pending and the reported tier is still below the
            // target, the raise is described as queued behind the invite; the clamp keeps the
            // shown tier within 0 to 2.
            string message = Reported is { PartnerPending: { } invited } && Reported.Tier < tier
                ? CustomerCopy.CmTierQueued(invited.Name, Math.Clamp(Reported.Tier, 0, 2))
                : CustomerCopy.CmTierDone(
                    tier, tier == 2 ? Reported?.PartnerName : null, oldPartner: null, sessionEnded: false);
            // The notice is set before _noticeWaiting because assigning the notice clears that
            // flag.
            _commitmentNotice = message;
            _noticeWaiting = Reported is { PartnerPending: not null } && Reported.Tier < tier;
            Publish(recompute: true);
        }
        return result;
    }

    // Lowers the tier and names the partner that no longer backs it, if one was saved at Tier 2.
    public async Task<CommitmentResult> LowerTierAsync(int tier, CancellationToken cancellationToken)
    {
        // The status is captured first so the old partner and whether a session ended can be
        // judged after the change.
        ServiceStatus? before = Reported;
        CommitmentResult result = await SetTierAsync(tier, cancellationToken);
        if (result.Applied)
        {
            // The old partner is named only if the PC was at Tier 2 or above with a partner saved.
            string? about = before is { Tier: >= 2, PartnerSaved: true } ? before.PartnerName : null;
            _commitmentNotice = CustomerCopy.CmTierDone(tier, null, oldPartner: about, sessionEnded: SessionEnded(before));
            Publish(recompute: true);
        }
        return result;
    }

    /// <summary>
    /// True only when the earlier status had a session and the current one does not.
    /// </summary>
    private bool SessionEnded(ServiceStatus? before) =>
        before?.Session is not null && Reported?.Session is null;

    // Unlocks the settings ahead of a credential change, without changing anything yet.
    public async Task<CommitmentResult> UnlockForCredentialChangeAsync(
        CancellationToken cancellationToken, ChangeNote change)
    {
        ArgumentNullException.ThrowIfNull(change);
        // A ChangePassword with two empty strings, carrying the change note, is what asks for the
        // unlock here; no password is changed by this call.
        await _session.ExchangeAsync(new ProtocolBody.ChangePassword(string.Empty, string.Empty), cancellationToken, change);
        // Waits means the service unlocked the settings but did not apply anything, so pressing
        // again is needed.
        bool waits = _session.PipeUp && _session.UnlockedNotApplied;
        // Texts are chosen in order: pipe down, unlocked but not applied, a wait started, a named
        // refusal, otherwise empty.
        _commitmentNotice = !_session.PipeUp
            ? Outcome("Settings were not unlocked.", new SaveResult(SaveResultKind.Down))
            : waits
                ? "Settings are unlocked now. Press it again to apply it."
                : _session.LastUnlock == UnlockResultKind.Waiting
                    ? CustomerCopy.WaitStarted(Reported)
                    : _session.Refusal is { } refused
                        ? $"Settings were not unlocked. {CustomerCopy.ReasonText(refused, Reported)}"
                        : string.Empty;
        _noticeWaiting = _session.PipeUp && (waits || _session.LastUnlock == UnlockResultKind.Waiting);
        Publish(recompute: true);
        // Applied is always false from this call, since nothing is saved; the third value tells
        // the caller an unlock is waiting to be used.
        return new CommitmentResult(false, _session.Refusal, waits);
    }

    // Accepts the unlock the wait has answered.
    public async Task ActivatePendingAsync(CancellationToken cancellationToken)
    {
        await _session.SendSessionAsync(ProtocolBody.ActivateUnlockWait.Instance, cancellationToken);
        _commitmentNotice = !_session.PipeUp
            ? Outcome("Settings were not unlocked.", new SaveResult(SaveResultKind.Down))
            : _session.Refusal is { } refused
                ? $"Settings were not unlocked. {CustomerCopy.ReasonText(refused, Reported)}"
                : CustomerCopy.SessionOpened(Reported);
        // The notice stays marked as waiting only when the pipe is up and the service did not
        // refuse.
        _noticeWaiting = _session.PipeUp && _session.Refusal is null;
        Publish(recompute: true);
    }

    // Taking it off leaves what was changed unsaved and nothing touched.
    public async Task CancelPendingAsync(CancellationToken cancellationToken)
    {
        await _session.SendSessionAsync(ProtocolBody.CancelUnlockWait.Instance, cancellationToken);
        // The commitment notice gets the full result text, while the shell notice below uses a
        // frilier line on success and the same text otherwise.
        _commitmentNotice = _session.PipeUp
            ? _session.Refusal is { } refused
                ? $"The unlock wait could not be cancelled. {CustomerCopy.ReasonText(refused, Reported)}"
                : "The unlock wait was cancelled. Nothing was changed."
            : Outcome("The unlock wait could not be cancelled.", new SaveResult(SaveResultKind.Down));
        // Severity is chosen from the Refusal alone; waitBarSaysIt is false so the shell notice
        // itself carries the message.
        Say(_session.PipeUp && _session.Refusal is null
                ? "Unlock request cancelled. Settings stay locked, and a new request starts the full wait again."
                : _commitmentNotice,
            _session.Refusal is null ? NoticeSeverity.Info : NoticeSeverity.Problem, waitBarSaysIt: false);
        Publish(recompute: true);
    }

    public async Task<CommitmentResult> ChangePasswordAsync(
        string current, string next, string confirm, CancellationToken cancellationToken)
    {
        // A mismatch stops here, so nothing is sent to the service.
        if (next != confirm)
        {
            _commitmentNotice = "The two passwords do not match.";
            Publish(recompute: true);
            return CommitmentResult.Nothing;
        }
        // The status before the exchange is passed to NoteContact with the failure and success
        // texts.
        ServiceStatus? before = Reported;
        await _session.ExchangeAsync(new ProtocolBody.ChangePassword(current, next), cancellationToken);
        CommitmentResult result = NoteContact("The master password was not changed.", "Master password changed.", before);
        Publish(recompute: true);
        return result;
    }

    // Saves the accountability partner, and says whether it was a hint, an invite or a change.
    public async Task<CommitmentResult> SavePartnerAsync(
        string name, string email, string password, CancellationToken cancellationToken)
    {
        ServiceStatus? before = Reported;
        await _session.ExchangeAsync(new ProtocolBody.SetPartner(name, email, password), cancellationToken);
        // The old partner name is taken only when one was saved before this call.
        string? was = before is { PartnerSaved: true } hadPartner ? hadPartner.PartnerName : null;
        // Texts are chosen in order: a hint was held with no saved partner, then an invite now
        // pending (naming any old partner), then a change of saved partner, then a plain save. For
        // example, a saved partner plus a new pending invite gives the invited text with the old
        // name.
        string? message = before is { PartnerHint: not null, PartnerSaved: false }
            ? CustomerCopy.CmHintSaved(name)
            : Reported?.PartnerPending is { } invited
            ? CustomerCopy.CmPartnerInvited(invited.Name, invited.Masked, was)
            : before is { PartnerSaved: true } oldPartner
            ? CustomerCopy.CmPartnerChanged(newPartner: name, oldPartner: oldPartner.PartnerName)
            : CustomerCopy.PartnerSaved(Reported);
        CommitmentResult result = NoteContact("The partner was not saved.", message, before);
        Publish(recompute: true);
        return result;
    }

    // Sends the pending partner invite again, and names why when it was not sent.
    public async Task<CommitmentResult> ResendPartnerInviteAsync(CancellationToken cancellationToken)
    {
        // The masked address is read before the exchange, so the resent message still names an
        // address if the reply no longer reports a pending invite.
        string? masked = Reported?.PartnerPending?.Masked;
        await _session.ExchangeAsync(ProtocolBody.ResendPartnerInvite.Instance, cancellationToken);
        if (!_session.PipeUp)
        {
            _commitmentNotice = Outcome("The link was not sent.", new SaveResult(SaveResultKind.Down));
            Publish(recompute: true);
            return CommitmentResult.Nothing;
        }
        // Success needs a mail reply that says Sent; any other reply falls to the failure path
        // below.
        if (_session.LastReply is ProtocolBody.MailResult { Sent: true })
        {
            _commitmentNotice = CustomerCopy.CmInviteResent(Reported?.PartnerPending?.Masked ?? masked);
            Publish(recompute: true);
            return new CommitmentResult(true, null);
        }
        // The reason comes from the mail reply first, then from the session's refusal, and
        // MailNotSent if neither names one.
        Reason code = _session.LastReply is ProtocolBody.MailResult { Reason: { } named }
            ? named
            : _session.Refusal ?? Reason.MailNotSent;
        _commitmentNotice = "The link was not sent. " + CustomerCopy.CmInviteReason(code, Reported);
        Publish(recompute: true);
        return new CommitmentResult(false, code);
    }

    // Withdraws a pending partner invite or change.
    public async Task<CommitmentResult> CancelPartnerInviteAsync(CancellationToken cancellationToken)
    {
        ServiceStatus? before = Reported;
        await _session.ExchangeAsync(ProtocolBody.CancelPartnerInvite.Instance, cancellationToken);
        if (!_session.PipeUp)
        {
            _commitmentNotice = Outcome("The invite was not cancelled.", new SaveResult(SaveResultKind.Down));
            Publish(recompute: true);
            return CommitmentResult.Nothing;
        }
        // Whether a replacement was pending is judged from the status before the cancel.
        PartnerPending? held = before?.PartnerPending;
        bool replacing = held?.State == InviteState.Replacing;
        if (_session.Refusal is { } refused)
        {
            string cancelled = replacing ? "The change was not cancelled." : "The invite was not cancelled.";
            // A change that landed before the cancel arrived is reported as done, not as refused.
            bool landed = replacing && refused == Reason.BadPayload
                && Reported is { PartnerSaved: true, PartnerPending: null } now
                && now.PartnerName == held!.Name;
            _commitmentNotice = landed
                ? $"{cancelled} " + CustomerCopy.CmChangeAlreadyDone(held!.Name)
                : $"{cancelled} {CustomerCopy.CmInviteReason(refused, Reported)}";
            // Landed and PartnerChangeInProgress both leave the notice marked as waiting; other
            // refusals do not.
            _noticeWaiting = landed || refused == Reason.PartnerChangeInProgress;
            Publish(recompute: true);
            return new CommitmentResult(false, refused);
        }
        // A cancelled replacement names the partner that stays; a cancelled invite names the
        // invitee, the current tier clamped to 0 to 2, and any saved partner.
        _commitmentNotice = replacing
            ? CustomerCopy.CmChangeCancelled(before?.PartnerSaved == true ? before.PartnerName : null)
            : CustomerCopy.CmInviteCancelled(
                held?.Name, Math.Clamp(Reported?.Tier ?? 0, 0, 2),
                before?.PartnerSaved == true ? before.PartnerName : null);
        Publish(recompute: true);
        return new CommitmentResult(true, null);
    }

    public async Task<CommitmentResult> SetSilenceAlertAsync(
        byte days, CancellationToken cancellationToken)
    {
        // Days above 30 are refused here with the SilenceOutOfBounds reason, without contacting
        // the service.
        if (days > 30)
        {
            _commitmentNotice = "The silence alert was not changed. "
                + CustomerCopy.ReasonText(Reason.SilenceOutOfBounds, Reported);
            Publish(recompute: true);
            return new CommitmentResult(false, Reason.SilenceOutOfBounds);
        }
        var intent = new Intent.SetSilenceAlert(days);
        SaveResult result = await _session.SaveAsync(intent, SettingSection.Preferences,
            SaveDisposition.RetryAfterUnlock, cancellationToken);
        NoteOutcome("The silence alert was not changed.", result);
        NoteCancelledWait(result);
        // The success text replaces whatever NoteOutcome wrote, naming the partner and the saved
        // number of days.
        if (result.Kind is SaveResultKind.Applied or SaveResultKind.Retried)
            _commitmentNotice = CustomerCopy.CmSilenceSaved(Reported?.PartnerName, days);
        Publish(recompute: true);
        return Of(result);
    }

    /// <summary>
    /// Turns the partner alerts on or off. Turning them on from off always asks for details.
    /// </summary>
    public async Task<CommitmentResult> SetPartnerAlertsAsync(
        bool on, bool details, CancellationToken cancellationToken)
    {
        PartnerAlerts? before = Reported?.PartnerAlerts;
        // Details is forced on when alerts go from off to on; a missing status counts as off. For
        // example, on true, details false, previously off gives Details true.
        var intent = new Intent.SetPartnerAlerts(
            on, (on && !(before?.On ?? false)) || details);
        SaveResult result = await _session.SaveAsync(intent, SettingSection.Preferences,
            SaveDisposition.RetryAfterUnlock, cancellationToken);
        // A NotAutoApplied result gets one more identical save, so an unlock from the first
        // attempt can be used by the second.
        if (result.Kind == SaveResultKind.NotAutoApplied)
            result = await _session.SaveAsync(intent, SettingSection.Preferences,
                SaveDisposition.RetryAfterUnlock, cancellationToken);
        NoteOutcome("Alerts were not changed.", result);
        NoteCancelledWait(result);
        if (result.Kind is SaveResultKind.Applied or SaveResultKind.Retried)
            _commitmentNotice = !on
                ? "Alerts when a page is closed are off."
                : (before?.On ?? false)
                    ? CustomerCopy.CmAlertsDetailsSaved(intent.Details)
                    : CustomerCopy.CmAlertsAsked(Reported?.PartnerName);
        Publish(recompute: true);
        return Of(result);
    }

    public async Task<CommitmentResult> RemovePartnerAsync(string password, CancellationToken cancellationToken)
    {
        ServiceStatus? before = Reported;
        await _session.ExchangeAsync(new ProtocolBody.RemovePartner(password), cancellationToken);
        // The earlier status, failure text and success text go to NoteContact, which builds the
        // result.
        CommitmentResult result = NoteContact("The partner was not removed.", "The partner was removed and told by email.", before);
        Publish(recompute: true);
        return result;
    }

    // Switches where reset codes go from the partner's address to the account's own.
    public async Task<CommitmentResult> SwitchRecoveryToAccountAsync(string password, CancellationToken cancellationToken)
    {
        ServiceStatus? before = Reported;
        await _session.ExchangeAsync(new ProtocolBody.SwitchRecoveryToAccount(password), cancellationToken);
        // The earlier status, failure text and success text go to NoteContact, which builds the
        // result.
        CommitmentResult result = NoteContact(
            "Reset codes still go to the old address.",
            "Reset codes now go to your account email.", before);
        Publish(recompute: true);
        return result;
    }

    public async Task<bool> RequestResetCodeAsync(CancellationToken cancellationToken)
    {
        await _session.ExchangeAsync(ProtocolBody.RequestRecoveryCode.Instance, cancellationToken);
        // A code counts as sent only when the pipe is up, nothing was refused and the reply is a
        // mail result that says Sent.
        bool sent = _session.PipeUp && _session.Refusal is not { } && _session.LastReply is ProtocolBody.MailResult { Sent: true };
        _commitmentNotice = sent
            ? CustomerCopy.ResetCodeSent(Reported)
            : !_session.PipeUp
                ? Outcome("The reset code was not sent.", new SaveResult(SaveResultKind.Down))
                : "The reset code was not sent. " + CustomerCopy.ReasonText(_session.Refusal ?? Reason.MailNotSent, Reported);
        // While the code is out, the notice stays marked as waiting for it.
        _noticeWaiting = sent;
        Publish(recompute: true);
        return sent;
    }

    public async Task<CommitmentResult> ResetPasswordAsync(
        string code, string next, string confirm, CancellationToken cancellationToken)
    {
        if (next != confirm)
        {
            _commitmentNotice = "The two passwords do not match.";
            Publish(recompute: true);
            return CommitmentResult.Nothing;
        }
        await _session.ExchangeAsync(
            new ProtocolBody.ResetPassword(code, next), cancellationToken);
        // The refusal is read once so the notice and the returned result agree.
        Reason? reason = _session.Refusal;
        _commitmentNotice = _session.PipeUp
            ? reason is { } named
                ? "The master password was not changed. " + CustomerCopy.ReasonText(named, Reported)
                : "Master password reset. Your tier, your delay and every lock are unchanged."
            : Outcome("The master password was not changed.", new SaveResult(SaveResultKind.Down));
        Publish(recompute: true);
        // Applied only when the pipe is up and nothing was refused.
        return new CommitmentResult(_session.PipeUp && reason is null, reason);
    }

    /// <summary>
    /// Publishes without recomputing, and only when Edit reports the value changed.
    /// </summary>
    public void EditDelay(ulong minutes) { if (_delay.Edit(minutes)) Publish(recompute: false); }
    // Saves the delay the panel last showed, which is what pressing Save means.
    public async Task SaveDelayAsync(CancellationToken cancellationToken)
    {
        ulong minutes = _delay.Value;
        // Anything above 1440 minutes is dropped without a save or a notice.
        if (minutes > 1440) return;
        // Minutes become milliseconds here: 90 minutes is 5,400,000 ms.
        await SetDelayAsync(minutes * 60000, cancellationToken);
    }
    /// <summary>
    /// The one door an exact delay value goes through. Milliseconds is what the service's setter takes.
    /// </summary>
    public async Task<CommitmentResult> SetDelayAsync(ulong delayMs, CancellationToken cancellationToken)
    {
        SaveResult result = await _session.SaveAsync(new Intent.SetDelay(delayMs), SettingSection.Preferences,
            SaveDisposition.ApplyWhenConfirmed, cancellationToken);
        // The edited delay is marked saved only on Applied or Retried, so a failed save keeps the
        // edit pending.
        if (result.Kind is SaveResultKind.Applied or SaveResultKind.Retried) _delay.Saved();
        NoteOutcome("The commitment delay did not change.", result);
        NoteCancelledWait(result);
        Publish(recompute: true);
        return Of(result);
    }

    public async Task<CommitmentResult> SetLockdownAsync(bool enabled, CancellationToken cancellationToken)
    {
        // RetryAfterUnlock is passed, so this save can go through after an unlock rather than
        // waiting for confirmation as the tier and delay do.
        SaveResult result = await _session.SaveAsync(new Intent.SetSystemLockdown(enabled), SettingSection.Preferences,
            SaveDisposition.RetryAfterUnlock, cancellationToken);
        NoteOutcome("System Lockdown did not change.", result);
        if (result.Kind is SaveResultKind.Applied or SaveResultKind.Retried)
            _commitmentNotice = enabled ? "System Lockdown is on." : "System Lockdown is off.";
        Publish(recompute: true);
        return Of(result);
    }

    // Cool Off is saved under the preferences lock, same as System Lockdown.
    public async Task SetCoolOffAsync(
        bool enabled, uint triggerCount, ulong windowMs, ulong blockMs, CancellationToken cancellationToken)
    {
        // No success text is set and no result is returned; only failures reach the notice through
        // NoteOutcome.
        SaveResult result = await _session.SaveAsync(
            new Intent.SetCoolOff(enabled, triggerCount, windowMs, blockMs), SettingSection.Preferences,
            SaveDisposition.RetryAfterUnlock, cancellationToken);
        NoteOutcome("Cool Off did not change.", result);
        Publish(recompute: true);
    }

    // Shows a message about what was just done on the commitment screen.
    public void NoteCommitment(string text)
    {
        // A null text is stored as empty, and assigning it clears both notice flags.
        _commitmentNotice = text ?? string.Empty;
        Publish(recompute: false);
    }

    // A device action's result, same as NoteCommitment but marked as coming from the device.
    public void NoteDevice(string text)
    {
        _commitmentNotice = text ?? string.Empty;
        // The device flag is set after the text because assigning the notice clears it.
        _noticeOnDevice = true;
        Publish(recompute: false);
    }

    // Resets setup, which takes this PC back to Tier 0. Never applied without confirmation.
    public async Task<CommitmentResult> SetupResetAsync(CancellationToken cancellationToken)
    {
        // NeverAutoApply is passed so the reset only happens through explicit confirmation.
        SaveResult result = await _session.SaveAsync(new Intent.SetupReset(), SettingSection.Preferences,
            SaveDisposition.NeverAutoApply, cancellationToken);
        NoteOutcome("Setup was not reset.", result);
        NoteCancelledWait(result);
        if (result.Kind is SaveResultKind.Applied or SaveResultKind.Retried)
            _commitmentNotice = "Setup was reset. This PC is at Tier 0 until you finish setup again.";
        // The device flag is set whatever the result, so failure text is shown as a device result
        // too.
        _noticeOnDevice = true;
        Publish(recompute: true);
        return Of(result);
    }
}
