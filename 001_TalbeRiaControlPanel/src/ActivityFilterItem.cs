namespace TalbeRia.ControlPanel;

/// <summary>An account or shield named in the Activity view's menus. Named items
/// rather than tuples, so assignments and comparisons read what they mean.</summary>
public sealed record ActivityFilterItem(string Key, string Label, string Kind = "");
