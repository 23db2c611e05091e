namespace TalbeRia.ControlPanel;

/// <summary>
/// Carries out what the person did in the unlock prompt: a password opens a session, or starts
/// the wait where the status waits to unlock; a partner's code opens a session; a finished wait
/// is activated; a running wait is cancelled.
/// </summary>
public sealed class UnlockFlow(IServiceClient client)
{
    public async Task<UnlockResult> FinishAsync(Purpose purpose, ServiceStatus? status, UnlockScript script,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(script);
        // An attempt the prompt already finished is returned unchanged.
        if (script.Completed is { } finished) return finished;
        if (script.Abandon) return new UnlockResult(UnlockResultKind.Abandoned, null, string.Empty);
        // The wait counts as cancelled only once the service says so; a down pipe is a failure.
        if (script.CancelWait)
            return await client.ExchangeAsync(ProtocolBody.CancelUnlockWait.Instance, cancellationToken).ConfigureAwait(false)
                is ProtocolBody.UnlockWaitBody { Wait: null }
                ? new UnlockResult(UnlockResultKind.WaitCancelled, null, string.Empty)
                : new UnlockResult(UnlockResultKind.Failed, null, string.Empty);
        if (script.Code.Length > 0)
            return Session(await client.ExchangeAsync(
                new ProtocolBody.OpenSession(new Credential.PartnerCode(script.Code)), cancellationToken).ConfigureAwait(false));
        // The prompt presses Activate with every answer; with nothing typed it activates the finished wait.
        if (script.Password.Length == 0)
            return script.PressedActivate
                ? Session(await client.ExchangeAsync(ProtocolBody.ActivateUnlockWait.Instance, cancellationToken)
                    .ConfigureAwait(false))
                : new UnlockResult(UnlockResultKind.Abandoned, null, string.Empty);
        // Youth edits open with the password alone; anything else waits first where the status says so.
        ProtocolBody? reply = status is { WaitsToUnlock: true } && purpose != Purpose.YouthEdit
            ? await client.ExchangeAsync(new ProtocolBody.StartUnlockWait(script.Password), cancellationToken).ConfigureAwait(false)
            : await client.ExchangeAsync(new ProtocolBody.OpenSession(new Credential.Password(script.Password)), cancellationToken)
                .ConfigureAwait(false);
        var result = reply is ProtocolBody.UnlockWaitBody { Wait: not null }
            ? new UnlockResult(UnlockResultKind.Waiting, null, string.Empty)
            : Session(reply);
        // A wrong password may have started a lockout; the status says how long it lasts.
        if (result.Reason is Reason.PasswordRejected or Reason.TooManyAttempts)
            result = result with
            {
                LockoutRemainingMs = (await client.GetStatusAsync(cancellationToken).ConfigureAwait(false))?.PasswordLockoutRemainingMs,
            };
        return result;
    }

    /// <summary>Maps the service's answer to an unlock: an opened session, or the refusal and its reason.</summary>
    public static UnlockResult Session(ProtocolBody? reply) => reply switch
    {
        ProtocolBody.SessionResult { Result: SessionOutcome.Opened opened } =>
            new UnlockResult(UnlockResultKind.Opened, null, string.Empty, opened.Scope),
        ProtocolBody.SessionResult { Result: SessionOutcome.Refused refused } =>
            new UnlockResult(UnlockResultKind.Failed, refused.Reason, string.Empty),
        ProtocolBody.IntentResult { Result: IntentOutcome.Refused refused } =>
            new UnlockResult(UnlockResultKind.Failed, refused.Reason, string.Empty),
        _ => new UnlockResult(UnlockResultKind.Failed, null, string.Empty),
    };
}
