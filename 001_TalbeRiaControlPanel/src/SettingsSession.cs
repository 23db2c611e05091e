
namespace TalbeRia.ControlPanel;

/// <summary>
/// What the Settings sections need from the session: one protocol operation per entry point,
/// and the section a save belongs to decided by the caller, which alone knows what the action
/// changes.
/// </summary>
public sealed class SettingsSession
{
    /// <summary>
    /// Every public entry point takes _gate before touching the client, so one exchange runs at a
    /// time. SemaphoreSlim is not reentrant: a private helper that waits on _gate again, or a
    /// public method called from inside one, would deadlock.
    /// </summary>
    private readonly IServiceClient _client;
    private readonly IUnlockPrompt _prompt;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public SettingsSession(IServiceClient client, IUnlockPrompt prompt)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _prompt = prompt ?? throw new ArgumentNullException(nameof(prompt));
    }
    /// <summary>
    /// Null until a reload reaches the service, and cleared again whenever it is found down.
    /// </summary>
    public ServiceStatus? Status { get; private set; }
    public bool PipeUp { get; private set; }
    public bool HasRefreshed { get; private set; }
    public SaveIndicator Shields { get; private set; }
    public SaveIndicator Preferences { get; private set; }
    public SaveIndicator Account { get; private set; }

    /// <summary>
    /// Why the last recorded reply did not go through, or null when it did.
    /// </summary>
    public Reason? Refusal { get; private set; }

    /// <summary>
    /// The last reply an exchange recorded.
    /// </summary>
    public ProtocolBody? LastReply { get; private set; }
    /// <summary>
    /// Reads LastUnlock alone, so it is true whenever the last unlock opened, whether or not
    /// anything was resent afterwards.
    /// </summary>
    public bool UnlockedNotApplied => LastUnlock == UnlockResultKind.Opened;

    /// <summary>
    /// What ended the most recent unlock, or null when the last exchange needed none.
    /// </summary>
    public UnlockResultKind? LastUnlock { get; private set; }

    /// <summary>
    /// The path of the last export the service reported.
    /// </summary>
    public string LastExportPath { get; private set; } = string.Empty;

    /// <summary>Every transition the three indicators made — so tests assert a per-section sequence, not a final value.</summary>
    public List<(SettingSection Section, SaveIndicator Indicator)> IndicatorTrace { get; } = [];

    /// <summary>
    /// The purposes sent on their own streams rather than joining a password session — so
    /// callers and tests name the same set instead of restating it per case.
    /// </summary>
    public static bool IsDedicated(Purpose purpose) =>
        purpose is Purpose.SetupReset or Purpose.PartnerCode
            or Purpose.Uninstall;

    /// <summary>
    /// Whether a retry is worth sending once the unlock applies. A confirmation like a reset
    /// does nothing but repeat itself.
    /// </summary>
    public static bool ResendsAfterUnlock(SaveDisposition disposition, Purpose purpose) =>
        disposition != SaveDisposition.NeverAutoApply && !IsDedicated(purpose);

    /// <summary>The activity read.</summary>
    public async Task<ProtocolBody> ReadActivityAsync(ProtocolBody.GetActivity ask, CancellationToken cancellationToken)
    {
        // Neither this nor AskAsync records a reply or refusal, and neither reloads the status.
        ArgumentNullException.ThrowIfNull(ask);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try { return await _client.ExchangeAsync(ask, cancellationToken).ConfigureAwait(false);
        }
        finally { _gate.Release(); }
    }

    public async Task<ProtocolBody> AskAsync(ProtocolBody ask, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(ask);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try { return await _client.ExchangeAsync(ask, cancellationToken).ConfigureAwait(false);
        }
        finally { _gate.Release(); }
    }

    public async Task ExchangeAsync(ProtocolBody body, CancellationToken cancellationToken,
        ChangeNote? change = null)
    {
        ArgumentNullException.ThrowIfNull(body);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Cleared first so an unlock from an earlier exchange is not reported for one that
            // needed none.
            LastUnlock = null;
            var reply = await _client.ExchangeAsync(body, cancellationToken).ConfigureAwait(false);
            LastReply = reply;
            Refusal = ReasonOf(reply);
            if (reply is ProtocolBody.IntentResult { Result: IntentOutcome.NeedsUnlock needs })
            {
                // This path never resends the body, so the prompt is told a retry would not apply.
                var unlocked = await OpenSessionAsync(needs.Purpose,
                    change ?? ProtectedChanges.For(body),
                    retryWouldApply: false, cancellationToken).ConfigureAwait(false);
                LastUnlock = unlocked.Kind;
                // The unlock's reason replaces the first reply's, and a null reason clears the
                // refusal.
                Refusal = unlocked.Reason;
            }
            await ReloadAsync(cancellationToken).ConfigureAwait(false);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Sends one action and, on <c>NeedsUnlock</c>, collects the password and retries with it
    /// once the unlock opened. The caller states what the action changes, so the prompt can say
    /// it. <see cref="LastReply"/> then holds the service's answer to the retried action, while
    /// <see cref="LastUnlock"/> keeps what the unlock reported.
    /// </summary>
    public async Task<ProtocolBody> ExchangeAfterUnlockAsync(ProtocolBody body, ChangeNote change,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(body);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            LastUnlock = null;
            var reply = await _client.ExchangeAsync(body, cancellationToken).ConfigureAwait(false);
            Refusal = ReasonOf(reply);
            if (reply is ProtocolBody.IntentResult { Result: IntentOutcome.NeedsUnlock needs })
            {
                var unlocked = await OpenSessionAsync(needs.Purpose,
                    change ?? ProtectedChanges.For(body),
                    retryWouldApply: true, cancellationToken).ConfigureAwait(false);
                LastUnlock = unlocked.Kind;
                Refusal = unlocked.Reason;
                if (unlocked.Kind == UnlockResultKind.Opened)
                {
                    // Resent once only: a second NeedsUnlock is returned as the reply, not
                    // prompted again.
                    reply = await _client.ExchangeAsync(body, cancellationToken).ConfigureAwait(false);
                    Refusal = ReasonOf(reply);
                }
            }
            // Set after the retry so it holds the retried answer; when the unlock did not open, it
            // holds the NeedsUnlock reply.
            LastReply = reply;
            await ReloadAsync(cancellationToken).ConfigureAwait(false);
            return reply;
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Sends one body and reports the reply — it opens no unlock prompt and waits for nothing,
    /// so a signed-out or locked installation still answers the way the protocol says it should.
    /// </summary>
    public async Task<ProtocolBody> SendSessionAsync(ProtocolBody body, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(body);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            LastUnlock = null;
            var reply = await _client.ExchangeAsync(body, cancellationToken).ConfigureAwait(false);
            LastReply = reply;
            Refusal = ReasonOf(reply);
            await ReloadAsync(cancellationToken).ConfigureAwait(false);
            return reply;
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Why a reply did not go through: the service's typed refusals, a mail that was not sent,
    /// or the reason an error carries.
    /// </summary>
    private static Reason? ReasonOf(ProtocolBody reply) => reply switch
    {
        ProtocolBody.IntentResult { Result: IntentOutcome.Refused refused } => refused.Reason,
        ProtocolBody.SessionResult { Result: SessionOutcome.Refused refused } => refused.Reason,
        ProtocolBody.MailResult { Sent: false } mail => mail.Reason ?? Reason.MailNotSent,
        ProtocolBody.ErrorBody { Reason: { } reason } => reason,
        _ => null,
    };

    /// <summary>Reloads the service status the sections fill in from.</summary>
    public async Task RefreshAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await ReloadAsync(cancellationToken).ConfigureAwait(false);
            HasRefreshed = true;
        }
        finally { _gate.Release(); }
    }

    public async Task CheckForUpdatesAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var reply = await _client.SendAsync(new Intent.CheckForUpdates(), cancellationToken).ConfigureAwait(false);
            await ReloadAsync(cancellationToken).ConfigureAwait(false);
            // Only Applied and Refused change Refusal; any other reply leaves the previous one
            // standing.
            if (reply is IntentReply.Refused refused) Refusal = refused.Reason;
            else if (reply is IntentReply.Applied) Refusal = null;
        }
        finally { _gate.Release(); }
    }

    public async Task<SaveResult> SaveAsync(Intent intent, SettingSection section,
        SaveDisposition disposition, CancellationToken cancellationToken,
        ChangeNote? change = null)
    {
        ArgumentNullException.ThrowIfNull(intent);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Saving is recorded before the send, so each save's trace for a section starts with
            // Saving.
            SetIndicator(section, SaveIndicator.Saving);
            var reply = await _client.SendAsync(intent, cancellationToken).ConfigureAwait(false);
            switch (reply)
            {
                case IntentReply.Applied applied:
                    Refusal = null;
                    RememberExport(applied.Path);
                    // Reloaded before Saved is set, so by the time a section shows Saved the
                    // status already reflects the change.
                    await ReloadAsync(cancellationToken).ConfigureAwait(false);
                    SetIndicator(section, SaveIndicator.Saved);
                    return new SaveResult(SaveResultKind.Applied);
                case IntentReply.Refused refused:
                    Refusal = refused.Reason;
                    await ReloadAsync(cancellationToken).ConfigureAwait(false);
                    SetIndicator(section, SaveIndicator.Error);
                    return new SaveResult(SaveResultKind.Refused);
                case IntentReply.NeedsUnlock needs:
                    return await FinishUnlockAsync(intent, section, disposition, needs.Purpose,
                        change, cancellationToken).ConfigureAwait(false);
                // Neither reloads nor touches Refusal.
                case IntentReply.Rejected:
                    SetIndicator(section, SaveIndicator.Error);
                    return new SaveResult(SaveResultKind.Rejected);
                // Any other reply is taken to mean the service is gone: status is cleared without
                // a reload attempt.
                default:
                    PipeUp = false;
                    Status = null;
                    SetIndicator(section, SaveIndicator.Error);
                    return new SaveResult(SaveResultKind.Down);
            }
        }
        finally { _gate.Release(); }
    }

    private async Task<SaveResult> FinishUnlockAsync(Intent intent, SettingSection section,
        SaveDisposition disposition, Purpose purpose, ChangeNote? change, CancellationToken cancellationToken)
    {
        // Only a full export under FullDetailExport carries its password inside the intent; any
        // other pairing takes the session path below.
        if (purpose == Purpose.FullDetailExport && intent is Intent.ExportSupportBundle { Full: true } export)
        {
            // A full export is resent carrying the password the prompt collects.
            return await FinishExportAsync(export, section, change, cancellationToken).ConfigureAwait(false);
        }
        // Decided before the prompt opens, so the prompt can say whether the action will be
        // applied once unlocked.
        var resend = ResendsAfterUnlock(disposition, purpose);
        var opened = await OpenSessionAsync(purpose, change ?? ProtectedChanges.For(intent, Status),
            retryWouldApply: resend, cancellationToken).ConfigureAwait(false);
        Refusal = opened.Reason;
        switch (opened.Kind)
        {
            // Waiting and a cancelled wait end as Idle, not Error, because nothing was refused.
            case UnlockResultKind.Waiting:
                await ReloadAsync(cancellationToken).ConfigureAwait(false);
                SetIndicator(section, SaveIndicator.Idle);
                return new SaveResult(SaveResultKind.Waiting);
            case UnlockResultKind.WaitCancelled:
                await ReloadAsync(cancellationToken).ConfigureAwait(false);
                SetIndicator(section, SaveIndicator.Idle);
                return new SaveResult(SaveResultKind.WaitCancelled);
            case UnlockResultKind.Abandoned:
                await ReloadAsync(cancellationToken).ConfigureAwait(false);
                SetIndicator(section, SaveIndicator.Error);
                return new SaveResult(SaveResultKind.Abandoned);
            case UnlockResultKind.Opened:
                break;
            // Any other outcome, such as a rejected password, ends as RetryFailed.
            default:
                await ReloadAsync(cancellationToken).ConfigureAwait(false);
                SetIndicator(section, SaveIndicator.Error);
                return new SaveResult(SaveResultKind.RetryFailed);
        }
        // The unlock opened but the action is left for the user to send again; resending a
        // confirmation would only repeat it.
        if (!resend)
        {
            await ReloadAsync(cancellationToken).ConfigureAwait(false);
            SetIndicator(section, SaveIndicator.Idle);
            return new SaveResult(SaveResultKind.NotAutoApplied);
        }
        // One retry only; a second NeedsUnlock counts as a failure instead of prompting again.
        var retried = await _client.SendAsync(intent, cancellationToken).ConfigureAwait(false);
        switch (retried)
        {
            case IntentReply.Applied applied:
                Refusal = null;
                RememberExport(applied.Path);
                await ReloadAsync(cancellationToken).ConfigureAwait(false);
                SetIndicator(section, SaveIndicator.Saved);
                return new SaveResult(SaveResultKind.Retried);
            case IntentReply.Refused refused:
                Refusal = refused.Reason;
                await ReloadAsync(cancellationToken).ConfigureAwait(false);
                SetIndicator(section, SaveIndicator.Error);
                return new SaveResult(SaveResultKind.RetryFailed);
            case IntentReply.NeedsUnlock or IntentReply.Rejected:
                await ReloadAsync(cancellationToken).ConfigureAwait(false);
                SetIndicator(section, SaveIndicator.Error);
                return new SaveResult(SaveResultKind.RetryFailed);
            default:
                PipeUp = false;
                Status = null;
                SetIndicator(section, SaveIndicator.Error);
                return new SaveResult(SaveResultKind.Down);
        }
    }

    private async Task<SaveResult> FinishExportAsync(Intent.ExportSupportBundle export, SettingSection section,
        ChangeNote? change, CancellationToken cancellationToken)
    {
        // The prompt gets the attempt itself, so it can keep asking after a wrong password and
        // report the lockout while open.
        var script = await _prompt.CollectAsync(new UnlockPrompt(
            Purpose.FullDetailExport, Status, RetryWouldApply: true,
            Change: (change ?? ProtectedChanges.For(export, Status))?.Label ?? string.Empty,
            SendCode: null,
            Attempt: (script, token) => TryUnlockAsync(script, export, token),
            Consequence: (change ?? ProtectedChanges.For(export, Status))?.Consequence ?? string.Empty,
            export), cancellationToken)
            .ConfigureAwait(false);
        // When the prompt already finished the attempt, TryUnlockAsync returns that result as is,
        // so the export is not sent twice.
        var unlocked = script is null || script.Abandon
            ? new UnlockResult(UnlockResultKind.Abandoned, null, string.Empty)
            : await TryUnlockAsync(script, export, cancellationToken).ConfigureAwait(false);
        Refusal = unlocked.Reason;
        // Reloaded before the switch, so every outcome of a full export leaves the status fresh.
        await ReloadAsync(cancellationToken).ConfigureAwait(false);
        switch (unlocked.Kind)
        {
            case UnlockResultKind.Applied:
                Refusal = null;
                RememberExport(unlocked.Path);
                SetIndicator(section, SaveIndicator.Saved);
                return new SaveResult(SaveResultKind.Retried);
            case UnlockResultKind.Abandoned:
                SetIndicator(section, SaveIndicator.Error);
                return new SaveResult(SaveResultKind.Abandoned);
            default:
                SetIndicator(section, SaveIndicator.Error);
                return new SaveResult(SaveResultKind.RetryFailed);
        }
    }

    public async Task<UnlockResult> OpenUnlockAsync(CancellationToken cancellationToken,
        Purpose purpose = Purpose.Weaken, ChangeNote? change = null)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // With no status loaded, or the service unreachable at the last reload, no prompt
            // opens and the result is Abandoned.
            if (Status is null)
            {
                LastUnlock = null;
                return new UnlockResult(UnlockResultKind.Abandoned, null, string.Empty);
            }
            // A bare unlock has nothing to resend, so the prompt is told no retry will apply.
            var result = await OpenSessionAsync(purpose, change, retryWouldApply: false,
                cancellationToken: cancellationToken).ConfigureAwait(false);
            LastUnlock = result.Kind;
            Refusal = result.Reason;
            await ReloadAsync(cancellationToken).ConfigureAwait(false);
            return result;
        }
        finally { _gate.Release(); }
    }

    private async Task<UnlockResult> OpenSessionAsync(Purpose purpose, ChangeNote? change,
        bool retryWouldApply, CancellationToken cancellationToken)
    {
        var script = await _prompt.CollectAsync(new UnlockPrompt(
            purpose, Status, retryWouldApply,
            Change: change?.Label ?? string.Empty,
            SendCode: SendPartnerCodeAsync,
            Attempt: (script, token) => new UnlockFlow(_client).FinishAsync(purpose, Status, script, token),
            Consequence: change?.Consequence ?? string.Empty), cancellationToken).ConfigureAwait(false);
        if (script is null || script.Abandon)
        {
            return new UnlockResult(UnlockResultKind.Abandoned, null, string.Empty);
        }
        return await new UnlockFlow(_client).FinishAsync(purpose, Status, script, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Resends the purpose's partner-code request. Reports the reason when the service did not
    /// send: a mail reply that was not sent carries its own reason, and any other reply counts
    /// as mail not sent.
    /// </summary>
    private async Task<Reason?> SendPartnerCodeAsync(CancellationToken cancellationToken)
    {
        // Runs from inside the prompt while the calling method still holds _gate, so it goes to
        // the client directly and must never wait on the gate.
        var reply = await _client.ExchangeAsync(ProtocolBody.RequestPartnerCode.Instance, cancellationToken)
            .ConfigureAwait(false);
        return reply is ProtocolBody.MailResult mail
            ? (mail.Sent ? null : mail.Reason ?? Reason.MailNotSent)
            : Reason.MailNotSent;
    }

    /// <summary>
    /// Refreshes the status only where the service is reachable; when it is not, the status
    /// is cleared rather than filled with placeholders.
    /// </summary>
    private async Task ReloadAsync(CancellationToken cancellationToken)
    {
        // HasRefreshed becomes true in both branches, so it means a reload was attempted, not that
        // it succeeded.
        if (!await _client.TryConnectAsync(cancellationToken).ConfigureAwait(false))
        {
            PipeUp = false;
            Status = null;
            HasRefreshed = true;
            return;
        }
        var status = await _client.GetStatusAsync(cancellationToken).ConfigureAwait(false);
        // A reachable service that returns no status is treated as down as well.
        PipeUp = status is not null;
        Status = status;
        HasRefreshed = true;
    }

    private void RememberExport(string path)
    {
        // Applied replies without a path keep the last export path instead of blanking it.
        if (path.Length > 0)
        {
            LastExportPath = path;
        }
    }

    private async Task<UnlockResult> TryUnlockAsync(UnlockScript script,
        Intent.ExportSupportBundle export, CancellationToken token)
    {
        // An attempt the prompt already finished is returned unchanged.
        if (script.Completed is { } finished)
        {
            return finished;
        }
        // An empty password is treated as abandoning, and nothing is sent.
        if (script.Abandon || script.Password.Length == 0)
        {
            return new UnlockResult(UnlockResultKind.Abandoned, null, string.Empty);
        }
        // The export is resent carrying the password.
        var attempt = export with { Password = script.Password };
        var applied = await _client.SendAsync(attempt, token).ConfigureAwait(false);
        switch (applied)
        {
            case IntentReply.Applied applied_:
                return new UnlockResult(UnlockResultKind.Applied, null, applied_.Path);
            // Only these two refusals fetch the status, to report the lockout time; when the
            // status read returns null, LockoutRemainingMs is null.
            case IntentReply.Refused { Reason: Reason.PasswordRejected or Reason.TooManyAttempts } refused:
                var lockoutStatus = await _client.GetStatusAsync(token).ConfigureAwait(false);
                return new UnlockResult(UnlockResultKind.Failed, refused.Reason, string.Empty,
                    null, LockoutRemainingMs: lockoutStatus?.PasswordLockoutRemainingMs);
            case IntentReply.Refused refused:
                return new UnlockResult(UnlockResultKind.Failed, refused.Reason, string.Empty);
            // Any other reply, including another NeedsUnlock, counts as rejected with no reason.
            default:
                return new UnlockResult(UnlockResultKind.Failed, null, string.Empty);
        }
    }

    /// <summary>
    /// Sends an intent and reports the reply, leaving the save indicators untouched — unlike
    /// <see cref="SaveAsync"/>, which owns the sections' Save/Saved/Error indicators. A
    /// <see cref="IntentReply.NeedsUnlock"/> is returned as it came, without running an unlock flow.
    /// </summary>
    public async Task<IntentReply> SendQuietAsync(Intent intent, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(intent);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Refusal, LastReply and LastUnlock are left as they were; only the status is
            // reloaded.
            var reply = await _client.SendAsync(intent, cancellationToken).ConfigureAwait(false);
            await ReloadAsync(cancellationToken).ConfigureAwait(false);
            return reply;
        }
        finally { _gate.Release(); }
    }

    private void SetIndicator(SettingSection section, SaveIndicator indicator)
    {
        switch (section)
        {
            case SettingSection.Shields:
                Shields = indicator;
                break;
            case SettingSection.Preferences:
                Preferences = indicator;
                break;
            // Every section other than Shields and Preferences lands on Account.
            default:
                Account = indicator;
                break;
        }
        // Appended on every call, even when the value does not change, so repeated Error entries
        // stay visible.
        IndicatorTrace.Add((section, indicator));
    }
}
