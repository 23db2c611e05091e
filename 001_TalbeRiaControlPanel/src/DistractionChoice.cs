namespace TalbeRia.ControlPanel;

/// <summary>
/// Which controls the dashboard draws for a device's 'Clear distracting web pages' card.
/// </summary>
public enum DistractionMode
{
    None,
    Main,
    Categories,
}

/// <summary>
/// The saved blocking way of a device: the main toggle, the categories that are on, and the
/// categories remembered for a switch back.
/// </summary>
public sealed record DistractionChoice(bool Main, ScopeFlags Scopes, ScopeFlags Remembered)
{
    public static DistractionChoice Nothing { get; } =
        new(false, ScopeFlags.AllOff, ScopeFlags.AllOff);

    /// <summary>The mode a device state draws as; ways can never be on together.</summary>
    public DistractionMode Mode => Main ? DistractionMode.Main :
        Scopes.IsUnset ? DistractionMode.None :
        DistractionMode.Categories;

    /// <summary>
    /// The choice a device status reports, or <c>null</c> when it reports no distraction way.
    /// </summary>
    public static DistractionChoice? Of(ServiceStatus? status)
    {
        var way = status?.DistractionWay;
        // Status is non-null here because the way is only non-null when status is. The categories
        // come from the status itself, not from the way.
        return way == null ? null : new(way.Main, status!.Scopes, way.Remembered);
    }

    /// <summary>'News, Videos', in scope order.</summary>
    public static string Names(ScopeFlags scopes)
    {
        ArgumentNullException.ThrowIfNull(scopes);
        // Order follows SchedulesView.ScopeNames, not the flags. A set with no listed card gives
        // an empty string.
        return string.Join(", ", SchedulesView.ScopeNames.Where(item => scopes.Has(item.Scope))
            .Select(item => item.Name));
    }

    /// <summary>How many cards are on.</summary>
    public static int Count(ScopeFlags scopes)
    {
        ArgumentNullException.ThrowIfNull(scopes);
        // Only cards listed in SchedulesView.ScopeNames are counted.
        return SchedulesView.ScopeNames.Count(item => scopes.Has(item.Scope));
    }

    /// <summary>
    /// Two sets of cards, merged: a card is on when it is on in either set.
    /// </summary>
    public static ScopeFlags Union(ScopeFlags a, ScopeFlags b)
    {
        ArgumentNullException.ThrowIfNull(a);
        ArgumentNullException.ThrowIfNull(b);
        var both = a;
        // Starting from a, each listed card is set explicitly, so a card missing from ScopeNames
        // keeps a's value. Example: a is News and b is Videos, so the result is News, Videos.
        foreach (var item in SchedulesView.ScopeNames) both = both.With(item.Scope, a.Has(item.Scope) || b.Has(item.Scope));
        return both;
    }
};
