namespace TalbeRia.ControlPanel;

/// <summary>The settings file's import or recovery exchange with the UI service: idle, in flight, or settled with a word.</summary>
public sealed record SettingsFileDraft
{
    /// <summary>No exchange under way.</summary>
    public static SettingsFileDraft Idle { get; } = new();

    /// <summary>Whether an export, import, restore point, or recovery is waiting on the UI service's answer.</summary>
    public bool Busy { get; init; }

    /// <summary>Whether the last exchange saved.</summary>
    public bool Saved { get; init; }

    /// <summary>The panel's own last word on a settings file it could not read, set until the next try.</summary>
    public string Error { get; init; } = string.Empty;
}
