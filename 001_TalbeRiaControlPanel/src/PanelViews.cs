namespace TalbeRia.ControlPanel;


/// <summary>
/// Every view of one panel, each built from the same snapshot so all describe one state.
/// </summary>
public sealed record PanelViews
    {
    public required ShellView Shell { get; init; }
    public required DashboardView Dashboard { get; init; }
    public required ShieldsView Shields { get; init; }
    public required SchedulesView Schedules { get; init; }
    public required YouthView Youth { get; init; }
    public required CommitmentView Commitment { get; init; }
    public required PreferencesView Preferences { get; init; }
    public required AccountPageView Account { get; init; }
    /// <summary>
    /// SignIn and SettingsFile are optional and default to new instances, so initializers may omit
    /// them.
    /// </summary>
    public required WizardView Wizard { get; init; }    public SignInView SignIn { get; init; } = new();
    public SettingsFileView SettingsFile { get; init; } = new();
    /// <summary>Builds every view from one snapshot.</summary>
    /// <param name="snapshot">The state being rendered.</param>
    /// <returns>The complete set of views.</returns>
    public static PanelViews From(PanelSnapshot snapshot)
        {
        // A null snapshot throws before any view is built.
        ArgumentNullException.ThrowIfNull(snapshot);

        // The shell's header from ShellView.From is provisional; it is replaced below.
        PanelViews views = new()
            {
            Shell = ShellView.From(snapshot),
            Dashboard = DashboardView.From(snapshot),
            Shields = ShieldsView.From(snapshot),
            Schedules = SchedulesView.From(snapshot),
            Youth = YouthView.From(snapshot),
            Commitment = CommitmentView.From(snapshot),
            Preferences = PreferencesView.From(snapshot),
            Account = AccountPageView.From(snapshot),
            Wizard = WizardView.From(snapshot),
            SignIn = SignInView.From(snapshot),
            SettingsFile = SettingsFileView.From(snapshot)
            };

        // The page header sits on the shell, so it is built once every view
        // it refers to already exists.
        return views with { Shell = views.Shell with { Header = PageHeaderView.For(snapshot.Page, views) } };
        }
    }
