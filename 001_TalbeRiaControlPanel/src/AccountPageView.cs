namespace TalbeRia.ControlPanel;

/// <summary>
/// What the Account page shows: its summary line, its subtitle, and whether
/// its controls and the service notice are live.
/// </summary>
public sealed record AccountPageView : PageView
{
    public string Summary { get; init; } = string.Empty;
    public string Subtitle { get; init; } = string.Empty;
    /// <summary>
    /// Empty means no subtitle; From leaves it empty while the panel is disconnected.
    /// </summary>
    public bool HasSubtitle => Subtitle.Length > 0;
    public bool ControlsEnabled { get; init; }
    public bool ShowNotice { get; init; }

    public static AccountPageView From(PanelSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        // The notice needs both shown pages and non-empty notice text, while the controls follow
        // ShowPages alone. A null status gives an empty summary line.
        return new AccountPageView
        {
            ShowPages = snapshot.ShowPages,
            ShowDisconnected = snapshot.ShowDisconnected,
            ServiceNotice = snapshot.ServiceNotice,
            ShowNotice = snapshot.ShowPages && snapshot.ServiceNotice.Length > 0,
            ControlsEnabled = snapshot.ShowPages,
            // Absent while the panel is disconnected: there is no account to show.
            Subtitle = snapshot.ShowDisconnected ? string.Empty : "Your account and the devices on it.",
            Summary = Line(snapshot.Status),
        };
    }

    /// <summary>The summary line: the subscription as the dashboard names it, or
    /// empty when there is no status.</summary>
    public static string Line(ServiceStatus? status)
        => status is null ? string.Empty : DashboardView.From(status, BannerKind.Active, string.Empty).Subscription;
}
