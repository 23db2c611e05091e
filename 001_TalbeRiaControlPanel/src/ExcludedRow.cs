namespace TalbeRia.ControlPanel;

/// <summary>One row of the excluded programs list, with the control to remove the row. The ids are keyed by the
/// row's index.</summary>
public sealed record ExcludedRow(
    int Index,
    string Name,
    string RemoveLabel,
    string Warning,
    ExcludedApp App)
{
    /// <summary>The container id of this row.</summary>
    public string RowId => $"excl-app-{Index}";

    /// <summary>The id of the row's remove button.</summary>
    public string RemoveId => $"excl-remove-{Index}";

    /// <summary>The id of the row's warning line, for the switch's description.</summary>
    public string WarningId => $"excl-app-{Index}-warn";
}
