using System;
using System.Globalization;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The dial that decides how strongly a guarded shield reacts. "Shields &amp; sensitivities" has a slider per
/// shield. It runs from 20% (strictest) to 80% (most lenient) in 1% steps, with a tick every 5% and a quoted value.
///
/// Sensitivity is <b>inverted</b>. A <em>low</em> number means the guard fires readily, so 20 is the strictest
/// setting and 80 is the most lenient. The label above the track names the effect: "Very strict" at 20 and
/// "Lenient" at 80.
///
/// A shield with no guard behind it does not get the slider at all; see <see cref="Has"/>.
/// </summary>
public static class Sensitivity
{
    /// <summary>The strictest end: a low number, so a page that is anything suggestive is dealt with.</summary>
    public const int Strictest = 20;

    /// <summary>The most lenient end: the least a page has to look suspect before the guard notices.</summary>
    public const int MostLenient = 80;

    /// <summary>Every value is a whole percent: 20 to 80 in 1% steps.</summary>
    public const int Step = 1;

    /// <summary>The track carries a tick at each 5% mark.</summary>
    public const int TickEvery = 5;

    /// <summary>Stored values are tenths of a percent.</summary>
    private const int MilliPerPoint = 10;

    /// <summary>The width of the track, from the strictest to the most lenient end.</summary>
    public const int Span = MostLenient - Strictest;

    /// <summary>Whether the slider exists for <paramref name="shield"/>. Only Early intent and Distraction have a guard.</summary>
    public static bool Has(ShieldId shield)
        => shield is ShieldId.EarlyIntent or ShieldId.Distraction;

    /// <summary>
    /// The recommended number for one guarded shield.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException"/>
    public static int Recommended(ShieldId shield, RecommendedLines lines) => shield switch
    {
        ShieldId.EarlyIntent => FromMilli(lines.EarlyIntentMilli),
        ShieldId.Distraction => FromMilli(lines.DistractionMilli),
        _ => throw new ArgumentOutOfRangeException(nameof(shield), shield, "This shield has no sensitivity.")
    };

    /// <summary>Whether <paramref name="milli"/> is a value the slider's track can land on: 200..800 in steps of 10.</summary>
    public static bool IsLine(ulong milli)
        => milli is >= (ulong)MilliPerPoint * Strictest and <= (ulong)MilliPerPoint * MostLenient
           && milli % MilliPerPoint == 0;

    /// <summary>
    /// Rounds to the nearest whole percent and keeps it in range. NaN becomes the strictest value, because a
    /// slider that holds no finite number still has to produce something.
    /// </summary>
    public static int Snap(double value)
    {
        // Math.Clamp would pass NaN straight through, so it is caught before clamping.
        if (double.IsNaN(value)) return Strictest;
        // Clamping first keeps infinities and huge values in 20..80, so the int cast below cannot
        // overflow.
        double clamped = Math.Clamp(value, Strictest, MostLenient);
        // Away-from-zero rounding sends halves up here, because the offset is never negative: 42.5
        // gives 43, where banker's rounding would give 42. Dividing by Step changes nothing while
        // Step is 1.
        double steps = Math.Round((clamped - Strictest) / Step, MidpointRounding.AwayFromZero);
        // steps is a whole number from 0 to Span (60), so the cast is exact.
        return Strictest + (int)steps;
    }

    /// <summary>A stored value turned into the whole percent the engine compares against.</summary>
    public static int FromMilli(ushort milli) => Snap(milli / (double)MilliPerPoint);

    /// <summary>A whole percent turned into the stored value the engine reads.</summary>
    public static ushort ToMilli(int percent) => (ushort)(Snap(percent) * MilliPerPoint);

    /// <summary>Where a percent belongs on the track: 0 at the most lenient end, <see cref="Span"/> at the strictest.</summary>
    public static double PositionOf(int percent) => MostLenient - Snap(percent);

    /// <summary>The percent a position works out to, after it has been snapped to a whole step.</summary>
    public static int PercentAt(double position) => Snap(MostLenient - position);

    /// <summary>The quoted value shown above the track.</summary>
    public static string ValueText(int percent) => CustomerCopy.ShieldsSensitivityValue(Word(percent), Snap(percent));

    /// <summary>The quoted value for wherever the thumb has been dragged to.</summary>
    public static string ValueTextAt(double position) => ValueText(PercentAt(position));

    /// <summary>
    /// The word for a percent. The word names the <em>effect</em>, so the lower the number the stronger the word.
    /// </summary>
    public static string Word(int percent)
    {
        // Out-of-range input is clamped before naming, so 5 reads "Very strict" and 95 reads
        // "Lenient".
        int p = Snap(percent);
        // The cut-offs are inclusive. Span is 60, so the bands are 20–30, 31–45, 46–60, 61–70 and
        // 71–80.
        return p <= 30 ? "Very strict"
             : p <= 45 ? "Strict"
             : p <= Span ? "Balanced"
             : p <= 70 ? "Relaxed"
             : "Lenient";
    }

    /// <summary>One line saying what the guard does with the number, rendered per shield.</summary>
    public static string Explain(ShieldId shield, int percent)
    {
        // The invariant culture keeps the number in plain digits whatever the user's locale.
        string n = Snap(percent).ToString(CultureInfo.InvariantCulture);
        // Unlike Recommended, an unguarded shield does not throw here; it gets an empty string.
        return shield switch
        {
            ShieldId.EarlyIntent => $"Closes a page when the shield is at least {n}% sure it is suggestive.",
            ShieldId.Distraction => $"Treats a page as a distraction when the shield is at least {n}% sure.",
            _ => string.Empty
        };
    }
}
