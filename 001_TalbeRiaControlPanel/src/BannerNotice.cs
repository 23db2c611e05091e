namespace TalbeRia.ControlPanel;

/// <summary>
/// Which page shows the dashboard banner.
/// </summary>
public static class BannerNotice
{
    /// <summary>Whether the banner shows on this page, with its words.</summary>
    public static Decision Decide(DisplayState health, PanelPage page, ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(health);
        // Checking shows on every page, the default page included. Active and NotRunning never
        // show here. A license gap is kept off the Account page, and it and every other kind are
        // kept off the default page.
        if (ShowsHealth(health.Kind, page))
            return new Decision(true, health.Title, health.Body, health.Tone);
        // A hidden decision still carries the health words and tone.
        return new Decision(false, health.Title, health.Body, health.Tone);
    }

    /// <summary>Whether a service-health banner belongs on this page.</summary>
    public static bool ShowsHealth(BannerKind kind, PanelPage page) => kind switch
    {
        BannerKind.Checking => true,
        BannerKind.Active => false,
        BannerKind.NotRunning => false,
        BannerKind.LicenseGap => page != default && page != PanelPage.Account,
        _ => page != default,
    };

    /// <summary>What to show on a page, given the service state.</summary>
    public readonly record struct Decision(
        bool Visible,
        string Title,
        string Body,
        Tone Tone
    );
}
