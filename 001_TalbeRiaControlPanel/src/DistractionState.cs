namespace TalbeRia.ControlPanel;

/// <summary>
/// The dashboard's whole idea of the blocking, on one device: the saved choice and any pending
/// selection. <c>Selected</c> is what the switch draws ON for: categories while a selection is
/// pending, the saved way otherwise.
/// </summary>
public sealed record DistractionState(
    DistractionChoice Choice,
    DistractionPending Pending = DistractionPending.None)
{
    /// <summary>
    /// Any pending selection draws Categories, even while the saved way is still Main or None.
    /// </summary>
    public DistractionMode Selected => Pending == DistractionPending.None ? Choice.Mode : DistractionMode.Categories;
};
