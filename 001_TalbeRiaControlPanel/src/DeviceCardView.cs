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

    /// <summary>
    /// The card for a status, or the plain card when the service is not reachable. Quit and reset
    /// wear the page's lock badge; uninstall is offered from Tier 1 up, where it needs an unlock.
    /// </summary>
    public static DeviceCardView From(ServiceStatus? status)
    {
        if (status is null) return new() { ResetDetail = string.Empty, QuitDetail = string.Empty };
        var state = CommitmentView.LockOf(status);
        var need = CustomerCopy.CmNeed(status);
        var badge = CommitmentView.Badge(state, "To change", need);
        var sealedLeft = status.UlyssesRemainingMs ?? 0;
        return new()
        {
            Frozen = state == CommitmentLock.Frozen,
            Tier = status.Tier,
            ChangeOpen = CommitmentView.ChangeOpenAt(status),
            Sealed = sealedLeft > 0,
            SealedLeftMs = sealedLeft,
            Badge = badge,
            ResetDetail = CustomerCopy.CmResetDetail(status) ?? string.Empty,
            QuitDetail = CustomerCopy.CmQuitDetail(status) ?? string.Empty,
            ShowUninstall = status.Tier >= 1,
            UninstallBadge = badge,
        };
    }
}
