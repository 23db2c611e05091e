namespace TalbeRia.ControlPanel;

/// <summary>
/// How much is missing right now, for one security field, against the
/// youth floor, in thousandths. Zero means the floor is met or passed.
/// </summary>
/// <param name="Id">The field's short name.</param>
/// <param name="Missing">How far the current strength is below the youth floor, in thousandths.</param>
public sealed record YouthMissing(string Id, ushort Missing);
