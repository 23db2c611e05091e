namespace TalbeRia.ControlPanel.Tests;

/// <summary>Answers each unlock prompt with the next scripted reply; null abandons.</summary>
sealed class ScriptedUnlock(params UnlockScript?[] replies) : IUnlockPrompt
{
    readonly Queue<UnlockScript?> _replies = new(replies);
    public List<UnlockPrompt> Asked { get; } = [];

    public Task<UnlockScript?> CollectAsync(UnlockPrompt prompt, CancellationToken cancellationToken)
    {
        Asked.Add(prompt);
        return Task.FromResult(_replies.Count > 0 ? _replies.Dequeue() : null);
    }

    /// <summary>The password as the dialog hands it back: typed, with Activate pressed.</summary>
    public static ScriptedUnlock Password(string password) => new(new UnlockScript { PressedActivate = true, Password = password });
}

/// <summary>Runs each typed answer through the prompt's attempt while the dialog stays open, as the
/// unlock dialog does, and keeps how each attempt was judged.</summary>
sealed class DialogUnlock(params UnlockScript[] typed) : IUnlockPrompt
{
    public List<UnlockAttemptStep> Steps { get; } = [];

    public async Task<UnlockScript?> CollectAsync(UnlockPrompt prompt, CancellationToken cancellationToken)
    {
        foreach (var script in typed)
        {
            var result = await prompt.Attempt!(script, cancellationToken);
            Steps.Add(UnlockAttempt.Judge(result));
            if (Steps[^1] is not (UnlockAttemptStep.WrongCode or UnlockAttemptStep.WrongPassword))
                return new UnlockScript { Completed = result };
        }
        return new UnlockScript { Abandon = true };
    }
}

/// <summary>Answers every confirmation the same way and keeps what it was asked.</summary>
sealed class ScriptedConfirm(ConfirmResult answer = ConfirmResult.Confirmed) : IConfirmPrompt
{
    public List<ConfirmRequest> Asked { get; } = [];

    public Task<ConfirmResult> ConfirmAsync(ConfirmRequest request, CancellationToken cancellationToken = default)
    {
        Asked.Add(request);
        return Task.FromResult(answer);
    }

    public static ScriptedConfirm Yes => new();
    public static ScriptedConfirm No => new(ConfirmResult.Cancelled);
}

/// <summary>The fake service with a support desk: a redeemed code gets the scripted answer.</summary>
sealed class SupportDesk(FakeServiceClient fake, SupportOutcome answer) : IServiceClient
{
    public Task<bool> TryConnectAsync(CancellationToken cancellationToken) => fake.TryConnectAsync(cancellationToken);
    public Task<ServiceStatus?> GetStatusAsync(CancellationToken cancellationToken) => fake.GetStatusAsync(cancellationToken);
    public Task<IntentReply> SendAsync(Intent intent, CancellationToken cancellationToken) => fake.SendAsync(intent, cancellationToken);

    public Task<ProtocolBody?> ExchangeAsync(ProtocolBody body, CancellationToken cancellationToken) =>
        body is ProtocolBody.RedeemSupportCode && fake.PipeUp
            ? Task.FromResult<ProtocolBody?>(new ProtocolBody.SupportCodeResult(answer))
            : fake.ExchangeAsync(body, cancellationToken);
}

static class Panel
{
    public static readonly DateTimeOffset Now = DateTimeOffset.UtcNow;

    /// <summary>The model as the app builds it, with a fixed clock and no local ledger file.</summary>
    public static async Task<PanelModel> OpenAsync(IServiceClient fake, IUnlockPrompt? prompt = null,
        Func<IReadOnlyList<ShieldActionView>>? feed = null, Action? clear = null)
    {
        var model = new PanelModel(fake, prompt ?? new ScriptedUnlock(), () => Now, feed ?? (() => []), clear)
        {
            Zone = TimeZoneInfo.Utc,
        };
        await model.RefreshAsync(default);
        return model;
    }

    /// <summary>A protected demo: tier 1, password set, no delay.</summary>
    public static FakeServiceClient Protected(ulong delayMs = 0)
    {
        var fake = FakeServiceClient.Demo();
        fake.Status = fake.Status with { Tier = 1, PasswordSet = true, DelayMs = delayMs };
        return fake;
    }
}

/// <summary>Answers each report password question with the next scripted reply; null cancels.</summary>
sealed class ScriptedReportPassword(params string?[] replies) : IReportPasswordPrompt
{
    readonly Queue<string?> _replies = new(replies);
    public List<(bool WithImage, bool Wrong)> Asked { get; } = [];

    public Task<string?> AskAsync(bool withImage, bool wrong, CancellationToken cancellationToken)
    {
        Asked.Add((withImage, wrong));
        return Task.FromResult(_replies.Count > 0 ? _replies.Dequeue() : null);
    }
}
