namespace TalbeRia.ControlPanel.Controls;

/// <summary>The button kinds: secondary, primary, gold, quiet, danger and quiet danger.</summary>
public enum AgButtonKind { Secondary, Primary, Gold, Quiet, Danger, DangerQuiet }
