namespace TalbeRia.ControlPanel;

/// <summary>
/// A span of time from <see cref="Start"/> to <see cref="End"/>.
/// </summary>
public readonly record struct ScheduleWindow(DateTimeOffset Start, DateTimeOffset End);
