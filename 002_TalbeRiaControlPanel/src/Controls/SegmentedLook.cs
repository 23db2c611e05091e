namespace TalbeRia.ControlPanel.Controls;

/// <summary>The segmented look: the standard row, or the ways.</summary>
public enum SegmentedLook { Standard, Ways }
