namespace TalbeRia.ControlPanel;

/// <summary>
/// The dashboard's "Needs you" line. <see cref="Opens"/> is the panel that fixes the
/// thing named in <see cref="Text"/> and <see cref="ActionText"/> is its button.
/// </summary>
public sealed record AttentionView(string Text, HeroTone Tone, string ActionText = "", PanelPage? Opens = null)
{
    /// <summary>
    /// Whether this names somewhere to fix what it says. Both a destination and button text are required.
    /// </summary>
    public bool HasAction => Opens is not null && ActionText.Length > 0;
}
