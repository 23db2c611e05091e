namespace TalbeRia.ControlPanel;

/// <summary>
/// One account's record: an opaque identifier, the name given at
/// creation, and whether it carries administrator status.
/// </summary>
/// <param name="Sid">The account's opaque identifier.</param>
/// <param name="Name">The name given at creation; presented as given, never parsed into parts.</param>
/// <param name="Admin">Whether the account carries administrator status.</param>
public sealed record AccountRow(string Sid, string Name, bool Admin = false);
