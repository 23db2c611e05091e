namespace TalbeRia.ControlPanel;

/// <summary>One browse row, already worked out, so the screen only draws and
/// picks from it. Only a pickable row can be picked.</summary>
public sealed record PickerRow(string Name, string Path, PickState State,
    string? Tag, string? Line)
{
    /// <summary>Only a pickable row picks.</summary>
    public bool Enabled => State == PickState.Pickable;
}

/// <summary>One collapsible browse group with its heading and rows.</summary>
/// <param name="Id">The screen's HTML id for the group card.</param>
public sealed record PickerGroup(string Id, string Heading, IReadOnlyList<PickerRow> Rows);

/// <summary>A program's trust facts, read from its signature. Null without one.</summary>
public sealed record ProgramFacts(string? Subject, string? Thumbprint);
