namespace TalbeRia.ControlPanel;

/// <summary>What the settings window's settings-file card shows, shaped the way <see cref="AddDeviceView"/> is: one seam with no UI in it.</summary>
public sealed record SettingsFileView
{
    /// <summary>The card's buttons can be pressed: the pages show and the card is not busy.</summary>
    public bool Enabled { get; init; }
    /// <summary>The saved marker the card shows. Empty when there is nothing to report.</summary>
    public string Saved { get; init; } = string.Empty;
    /// <summary>The failure the card shows. Empty when the card has nothing to say.</summary>
    public string Error { get; init; } = string.Empty;

    /// <summary>The card's state from the snapshot.</summary>
    public static SettingsFileView From(PanelSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        var busy = snapshot.SettingsFile;
        // The buttons go dead while the pages are hidden or the card is busy. Saved and Error are
        // set independently, so both can show at once.
        return new SettingsFileView
        {
            Enabled = snapshot.ShowPages && !busy.Busy,
            Saved = busy.Saved ? "Settings saved." : string.Empty,
            Error = busy.Error,
        };
    }
}
