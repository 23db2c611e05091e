using Windows.UI.ViewManagement;

namespace TalbeRia.ControlPanel;

/// <summary>Whether the system's animation effects are on; read each time, so a change in Settings applies at once.</summary>
internal static class Motion
{
    public static bool Enabled => new UISettings().AnimationsEnabled;
}
