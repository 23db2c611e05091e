/*
 * Holds one zone choice as an identifier paired with its display label.
 */
namespace TalbeRia.ControlPanel;

public sealed record ZoneOption(string Id, string Label);
