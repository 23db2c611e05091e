namespace TalbeRia.ControlPanel;

/// <summary>
/// What the people page shows for the account's email alerts.
///
/// Off until the partner has accepted. After that this reflects the account's
/// own setting, not whatever the partner last picked on this device.
///
/// A hard refusal does not confirm: the account still refuses and
/// <see cref="Declined"/> names what it did.
/// </summary>
public sealed record AlertsView
{
    public bool Show { get; init; }
    public string Label { get; init; } = "Alerts when a page is closed";
    public string Help { get; init; } = "";
    public bool On { get; init; }
    public CommitmentBadgeView? Badge { get; init; }
    public string Waiting { get; init; } = "";
    public string Declined { get; init; } = "";
    public bool ShowDetails { get; init; }
    /// <summary>
    /// Defaults to true, unlike the other flags here, so a view built without setting it reports
    /// details included even while ShowDetails is false.
    /// </summary>
    public bool Details { get; init; } = true;
    public string DetailsLabel { get; init; } = "Include details";
    public string DetailsHelp { get; init; } = "Add the app and a one-line reason. Never the site.";
}
