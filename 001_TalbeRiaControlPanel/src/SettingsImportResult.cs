// How a settings file comes back in. Three outcomes: imported (with a count
// and the settings it skipped), refused, or failed (with a text).

using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

public abstract record SettingsImportResult
{
    /// <summary>
    /// Only the three nested records can derive, so a switch over them covers every outcome.
    /// </summary>
    private SettingsImportResult()
    {
    }

    public sealed record Imported(uint Count, IReadOnlyList<SkippedSetting> Skipped) : SettingsImportResult;
    public sealed record Refused : SettingsImportResult;
    public sealed record Failed(string Text) : SettingsImportResult;
}
