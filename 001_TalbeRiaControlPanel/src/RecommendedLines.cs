namespace TalbeRia.ControlPanel;

/// <summary>
/// Settings lines as recommended by the engine's own policy.
/// The GUI may choose whether to follow a recommendation.
/// </summary>
/// <param name="EarlyIntentMilli">Where on-screen notices start, in thousandths.</param>
/// <param name="DistractionMilli">Where distraction shields start, in thousandths.</param>
public sealed record RecommendedLines(ushort EarlyIntentMilli, ushort DistractionMilli);

/// <summary>
/// Which shield, if any, the family has chosen to follow the engine's
/// recommendation for.
/// </summary>
/// <param name="EarlyIntent">Follow the recommendation for Early Intent Shield.</param>
/// <param name="Distraction">Follow the recommendation for Distraction Shield.</param>
public sealed record FollowRecommended(bool EarlyIntent, bool Distraction)
{
    /// <summary>Both shields follow the recommendation.</summary>
    public static FollowRecommended Both { get; } = new(true, true);

    /// <summary>Whether the family has chosen to follow the recommendation for this shield.</summary>
    public bool Of(ShieldId shield) => shield switch
    {
        ShieldId.EarlyIntent => EarlyIntent,
        ShieldId.Distraction => Distraction,
        _ => false
    };
}
