namespace TalbeRia.ControlPanel;

/// <summary>
/// Everything the device status card shows for one agent status, chosen here so the window
/// only renders it.
/// </summary>
public sealed record DeviceCardView
{
    public bool Frozen { get; init; }

    public int Tier { get; init; }

    public bool ChangeOpen { get; init; }

    public bool Sealed { get; init; }

    /// <summary>
    /// Unsigned, so the time left on the seal can never go negative.
    /// </summary>
    public ulong SealedLeftMs { get; init; }

    public CommitmentBadgeView Badge { get; init; }

    public string ResetDetail { get; init; }

    public string QuitDetail { get; init; }

    public bool ShowUninstall { get; init; }

    public CommitmentBadgeView UninstallBadge { get; init; }
}
