namespace TalbeRia.ControlPanel;

/// <summary>One installed program the picker can suggest, already classified.</summary>
/// <param name="Platform">The platform this program belongs to, if any.</param>
public sealed record InstalledProgram(string Name, string Path, bool IsBrowser,
    ProgramFit Fit = ProgramFit.Fit, bool IsSuggested = false,
    PlatformId? Platform = null);
