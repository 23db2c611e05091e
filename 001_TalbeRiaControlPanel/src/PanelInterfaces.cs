namespace TalbeRia.ControlPanel;

/// <summary>The service the panel talks to: the pipe client, or the in-process fake.</summary>
public interface IServiceClient
{
    Task<bool> TryConnectAsync(CancellationToken cancellationToken);
    Task<ServiceStatus?> GetStatusAsync(CancellationToken cancellationToken);
    Task<IntentReply> SendAsync(Intent intent, CancellationToken cancellationToken);
    Task<ProtocolBody?> ExchangeAsync(ProtocolBody body, CancellationToken cancellationToken);
}

/// <summary>Asks the person to confirm a change; the app shows a dialog.</summary>
public interface IConfirmPrompt
{
    Task<ConfirmResult> ConfirmAsync(ConfirmRequest request, CancellationToken cancellationToken = default);
}

/// <summary>Collects an unlock from the person; null means abandoned.</summary>
public interface IUnlockPrompt
{
    Task<UnlockScript?> CollectAsync(UnlockPrompt prompt, CancellationToken cancellationToken);
}

/// <summary>Asks for the password a report needs; null means cancelled.</summary>
public interface IReportPasswordPrompt
{
    Task<string?> AskAsync(bool withImage, bool wrong, CancellationToken cancellationToken);
}

/// <summary>Asks for the password the clear preview needs; null means cancelled.</summary>
public interface IReportPreviewPasswordPrompt
{
    Task<string?> AskAsync(bool wrong, CancellationToken cancellationToken);
}
