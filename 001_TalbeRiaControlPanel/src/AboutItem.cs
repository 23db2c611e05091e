namespace TalbeRia.ControlPanel;

/// <summary>
/// One entry from the engine's register of scope statements, with two
/// indicators describing what the statement speaks of.
/// </summary>
/// <param name="Text">The statement itself.</param>
/// <param name="Broad">The statement speaks of broad monitoring.</param>
/// <param name="Leisure">The statement distinguishes leisure reading.</param>
public sealed record AboutItem(string Text, bool Broad = false, bool Leisure = false);
