namespace TalbeRia.ControlPanel;

public sealed partial class PanelModel
{
    /// <summary>
    /// One account action (rename, remove, sign out) through the shared save chain, so the
    /// unlock rides along; a refusal's token becomes the card's error.
    /// </summary>
    private async Task<bool> AccountActionAsync(Intent intent, CancellationToken cancellationToken)
    {
        SetSignIn(_signIn with { Busy = true, ActionError = string.Empty });
        var saved = await _session.SaveAsync(intent, SettingSection.Account, SaveDisposition.RetryAfterUnlock,
            cancellationToken).ConfigureAwait(true);
        var applied = saved.Kind is SaveResultKind.Applied or SaveResultKind.Retried;
        _signIn = _signIn with
        {
            Busy = false,
            ActionError = applied || _session.Refusal is not { } refusal ? string.Empty : ProtocolCodec.ReasonToken(refusal),
        };
        return applied;
    }
}
