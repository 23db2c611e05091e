namespace TalbeRia.ControlPanel;

/// <summary>
/// What the control panel asks before a change runs: the label of the change and, where there
/// is one, what it means.
///
/// <see cref="ProtectedChanges"/> says which changes ask.
/// </summary>
public sealed record ChangeNote(string Label, string Consequence = "")
{
    /// <summary>
    /// A shared note with no label and no consequence.
    /// </summary>
    public static ChangeNote None { get; } = new ChangeNote(string.Empty);
}
