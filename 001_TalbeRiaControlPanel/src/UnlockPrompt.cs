namespace TalbeRia.ControlPanel;

/// <summary>
/// What the alert offers when a change is refused for want of the password.
/// </summary>
public sealed record UnlockPrompt(
    Purpose Purpose,
    ServiceStatus Status,
    bool RetryWouldApply,
    string Change = "",
    Func<CancellationToken, Task<Reason?>>? SendCode = null,
    Func<UnlockScript, CancellationToken, Task<UnlockResult>>? Attempt = null,
    string Consequence = "",
    Intent.ExportSupportBundle? Export = null);
