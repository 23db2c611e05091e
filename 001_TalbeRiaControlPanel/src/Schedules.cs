using System;
using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

// Schedules: whether a rule is running, and the data behind the week
// view and the schedule log.
public readonly record struct ScheduleRun(
    bool Active, DateTimeOffset? EndsAt,
    DateTimeOffset? NextStart, bool Finished);

// One colored run across the day, in percent of the 24 hours.
public sealed record WeekBar(int Start, int End, string Tip);

// One rule's runs, with the text a screen reader reads instead of
// the colors.
public sealed record WeekRow(string Name, bool Locked,
    IReadOnlyList<WeekBar> Bars, string AccessibleName);

// The selected rule's week, marked now, with where the parent's and
// the child's schedules run at the same time: the data behind the Week
// tab and the On the screen line.
public sealed record WeekView
{
    public string Description { get; init; } = string.Empty;
    public bool AnyRunning { get; init; }
    public int TodayIndex { get; init; }
    public int NowMinute { get; init; }
    /// <summary>
    /// Rows and Overlaps default to empty lists, not null, when left unset.
    /// </summary>
    public IReadOnlyList<WeekRow> Rows { get; init; } = [];
    public IReadOnlyList<WeekBar> Overlaps { get; init; } = [];
    public IReadOnlyList<string> OverlapPairs { get; init; } = [];
    public bool KeyLocked { get; init; }
    /// <summary>
    /// Computed from Overlaps rather than set, so it is true exactly when at least one overlap bar
    /// exists and cannot disagree with the bars.
    /// </summary>
    public bool KeyBoth => Overlaps.Count > 0;
    public string OverlapLine { get; init; } = string.Empty;

    // What a screen reader reads instead of the colors above.
    public string AccessibleName =>
        "This week, Monday to Sunday, in this PC's time";

    /// <summary>
    /// With no pairs this reads just "Overlaps: ". Pairs "a" and "b" give "Overlaps: a; b".
    /// </summary>
    public string OverlapName => "Overlaps: "+string.Join("; ", OverlapPairs);
}

// One line of the schedule log: the text, and whether a shield shows at
// the start of the line.
public sealed record ScheduleTag(string Text, bool Shield);
