namespace TalbeRia.ControlPanel;

/// <summary>
/// The family-permission side of a combined read: one field together
/// with what the household has agreed to, as last saved.
/// </summary>
/// <param name="Id">The short name of the field this permission is written for.</param>
/// <param name="State">What the household has agreed for this field.</param>
public sealed record PermissionReading(string Id, PermissionWord State);
