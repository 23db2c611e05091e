using System.Text;

namespace TalbeRia.ControlPanel;

/// <summary>
/// One published activity row, as the consumer protection service's own
/// log keeps it. Its text form names only the shield; the title stays
/// redacted.
/// </summary>
/// <param name="AtMs">Producer-clock milliseconds.</param>
/// <param name="Shield">Which shield the row belongs to.</param>
/// <param name="Title">The row's title; never printed by ToString.</param>
/// <param name="ScorePercent">Whole percentage, or no reading.</param>
/// <param name="Note">A note when the row carries one.</param>
/// <param name="AccountSid">The opaque identifier of the account the row belongs to.</param>
/// <param name="Tag">The integrity tag.</param>
/// <param name="Confidence">The confidence word, or blank.</param>
public sealed record ActivityRow(
    ulong AtMs, string Shield, string Title,
    int? ScorePercent, string Note, string AccountSid,
    string Tag, string Confidence)
{
    /// <summary>
    /// Replaces the record's default member listing, so ToString shows only Shield and a fixed word
    /// for Title, and leaves out every other field.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Shield = ").Append(Shield).Append(", Title = redacted");
        // True tells ToString that members were written, so it spaces them inside the braces.
        return true;
    }
}
