namespace TalbeRia.ControlPanel;

/// <summary>Service states the -smoke capture run shows every page in, besides the demo's own.</summary>
public static class ServicePresets
{
    /// <summary>
    /// The demo service with the distraction shield reading the gaming category alone, the
    /// capture's "-game" set.
    /// </summary>
    public static ServiceStatus GameMode { get; } = FakeServiceClient.Demo().Status with
    {
        Shields = new ShieldFlags(true, true, false, false),
        Scopes = ScopeFlags.AllOff with { Gaming = true },
        DistractionWay = new DistractionStatus(
            DistractionMode.Categories, false, ScopeFlags.AllOff, false, ScopeFlags.AllOff),
    };
}
