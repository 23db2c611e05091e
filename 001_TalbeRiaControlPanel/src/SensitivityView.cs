/*
 * Turns a raw sensitivity line into everything a shield's slider shows. It snaps the line once,
 * then takes the word, copy texts, slider positions and the recommended-value offer from that
 * snapped value, so they all agree.
 */
namespace TalbeRia.ControlPanel;

/// <summary>The shield's one number as seen by a customer. Hermetic: no filesystem, no process state,
/// no clock besides a <c>follows</c> the caller computes.</summary>
public sealed record SensitivityView(
    int Line,
    string Word,
    string ValueText,
    string Explain,
    double Position,
    double DefaultPosition,
    bool ShowRecommended,
    string RecommendedText,
    int RecommendedLine,
    bool Follows,
    string AccessibleName,
    string AccessibleValue)
{
    /// <summary>The single word for a line, taken after snapping it.</summary>
    public static string WordFor(int line)
    {
        // Snaps on its own, so unsnapped lines may be passed; each bound is inclusive, so a
        // snapped 45 reads "Strict".
        int snapped = Sensitivity.Snap(line);
        return snapped <= 30 ? "Very strict"
             : snapped <= 45 ? "Strict"
             : snapped <= 60 ? "Balanced"
             : snapped <= 70 ? "Relaxed"
             : "Lenient";
    }

    public static SensitivityView From(
        ShieldId shield, int line, RecommendedLines? recommended, bool follows, bool categories = false)
    {
        int snapped = Sensitivity.Snap(line);
        string word = WordFor(snapped);
        bool early = shield == ShieldId.EarlyIntent;

        // With no recommended lines, rec stays null: DefaultPosition becomes NaN, ShowRecommended
        // false, RecommendedText empty and RecommendedLine 0.
        int? rec = recommended is null ? null : Sensitivity.Recommended(shield, recommended);

        // The recommended offer is hidden only when following and already at it. With rec 50 and
        // snapped 50, it hides if follows is true and shows if false.
        return new SensitivityView(
            Line: snapped,
            Word: word,
            ValueText: CustomerCopy.ShieldsSensitivityValue(word, snapped),
            Explain: early ? CustomerCopy.ShieldsEarlyIntentExplain(snapped)
                : categories ? CustomerCopy.ShieldsDistractionExplainCategories(snapped)
                : CustomerCopy.ShieldsDistractionExplainMain(snapped),
            Position: Sensitivity.PositionOf(snapped),
            DefaultPosition: rec is int r ? Sensitivity.PositionOf(r) : double.NaN,
            ShowRecommended: rec is int m && !(follows && snapped == m),
            RecommendedText: rec is int n ? CustomerCopy.ShieldsUseRecommended(n) : string.Empty,
            RecommendedLine: rec.GetValueOrDefault(),
            Follows: follows,
            AccessibleName: CustomerCopy.ShieldsSliderName(early ? "Early Intent Shield" : "Distraction Shield"),
            AccessibleValue: CustomerCopy.ShieldsSensitivityAccessibleValue(word, snapped));
    }
}
