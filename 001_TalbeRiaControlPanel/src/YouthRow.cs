namespace TalbeRia.ControlPanel;

/// <summary>One row for the UI that combines the profile and its card view.</summary>
public sealed record YouthRow(string Id, string Label, YouthProfile Profile)
{
    /// <summary>
    /// Defaults to a new card and counts toward row equality.
    /// </summary>
    public YouthCardView Card { get; init; } = new();
}
