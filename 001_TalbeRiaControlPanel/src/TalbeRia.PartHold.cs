namespace TalbeRia.ControlPanel;

/// <summary>A support-report hold's window in wall-clock time: its start and its end.</summary>
public readonly record struct HoldWindow(DateTimeOffset Start, DateTimeOffset End);
