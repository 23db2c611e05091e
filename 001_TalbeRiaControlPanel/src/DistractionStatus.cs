namespace TalbeRia.ControlPanel;

/// <summary>
/// One distraction entry of a status response: the distraction mode, the main
/// flag and the remembered scope flags, plus the held main flag and the held
/// scope flags.
/// </summary>
public sealed record DistractionStatus(
    DistractionMode Mode,
    bool Main,
    ScopeFlags Remembered,
    bool MainHeld,
    ScopeFlags Held);
