namespace TalbeRia.ControlPanel;

/// <summary>
/// One box in the Distraction grid, ready to draw. State only: Core decided
/// the key, the title, the help text and the held marker; the surface lays
/// it out.
/// </summary>
/// <param name="Scope">Which list the switch belongs to.</param>
/// <param name="Key">The category's scope key, the part the surface adds to
/// its own id prefix to reach the control.</param>
/// <param name="Title">The category's title.</param>
/// <param name="Help">One line of help under the switch.</param>
/// <param name="On">The switch position.</param>
/// <param name="HeldBy">Who holds it, or <c>null</c> if nobody does.</param>
/// <param name="AccessibleName">What a screen reader announces for the box,
/// held or not.</param>
/// <param name="AccessibleHelp">The help text a screen reader announces for
/// the box.</param>
public sealed record DistractionTile(ScopeId Scope, string Key, string Title,
    string Help, bool On, string? HeldBy, string AccessibleName,
    string AccessibleHelp)
{
    /// <summary>True while somebody holds the category.</summary>
    public bool Held => HeldBy is not null;
}
