using System.Collections.Generic;
using System.Linq;

namespace TalbeRia.ControlPanel;

/// One night-hold length: 0-30 nights.
public sealed record SilenceOptionView(byte Days, string Text);

/// The silence picker's rendering: a deterministic function of the silence
/// state.
public sealed record SilenceView
{
    /// <summary>
    /// Only Choose enables the picker.
    /// </summary>
    public SilenceMode Mode { get; init; }

    public string Label { get; init; } = string.Empty;

    public string Help { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to 3 nights, inside the 0–30 range that AllOptions covers.
    /// </summary>
    public byte Days { get; init; } = 3;

    /// <summary>
    /// Empty by default; AllOptions holds all 31 lengths.
    /// </summary>
    public IReadOnlyList<SilenceOptionView> Options { get; init; } = [];

    public string Tag { get; init; } = string.Empty;

    public CommitmentBadgeView Badge { get; init; }

    // Only the Choose mode leaves a length to pick.
    public bool Enabled => Mode == SilenceMode.Choose;

    /// Every length from 0 to 30 nights, with its label.
    public static IReadOnlyList<SilenceOptionView> AllOptions { get; } =
        [.. Enumerable.Range(0, 31)
            .Select(days => new SilenceOptionView((byte)days, CustomerCopy.CmSilenceOption((byte)days)))];

    /// Whether moving from/to is a weakening -- the 0 nights floor included.
    /// Equal lengths are not a change.
    public static bool Weakens(byte from, byte to) => from != 0 && to != from && (to == 0 || to > from);
}
