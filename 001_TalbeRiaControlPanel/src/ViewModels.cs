using System;

namespace TalbeRia.ControlPanel;

// The rows the panel renders. Feed rows are history, so nothing in them is timed; the now rows
// that count down carry a `ChipView` below.

/// <summary>
///     A countdown for one button, held as the time remaining when the report was received.
///     <see cref="TextAfter"/> is pure (an elapsed span in, a label out), so the label can be
///     refreshed on every tick without asking the helper again.
/// </summary>
public sealed record ChipView(string Text, ulong RemainingMs, bool Ticking, bool Gold, string Glyph)
{
    /// <summary>The label to show after <paramref name="elapsed"/> has passed since the report this was built from. Clamps at the finished label.</summary>
    public string TextAfter(TimeSpan elapsed)
    {
        // A chip that does not tick keeps the label it was reported with, however much time has
        // passed.
        if (!Ticking)
        {
            return Text;
        }

        // A negative span, such as a clock stepping backwards, counts as no time spent. The cast
        // drops the fractional millisecond, so 30.7 s becomes 30700.
        ulong spent = elapsed <= TimeSpan.Zero ? 0 : (ulong)elapsed.TotalMilliseconds;
        // Subtracting an unsigned value larger than RemainingMs would wrap to a huge count, so
        // once spent reaches it the label is pinned at zero. With 90000 ms remaining and 30700 ms
        // spent, the label is built from 59300 ms.
        return CustomerCopy.Left(spent >= RemainingMs ? 0 : RemainingMs - spent);
    }
}

/// <summary>One row in the now column. Kind fixes the shape; the rest are data.</summary>
/// <param name="Kind">Which display shape this row takes.</param>
/// <param name="Chip">The countdown, on the rows that count down and on none that does not.</param>
/// <param name="Tag">A short word kept at the right of a row beside its detail line.</param>
public sealed record NowRowView(
    NowKind Kind,
    string Id,
    string Glyph,
    string Title,
    string Detail,
    ChipView? Chip = null,
    string? Tag = null,
    bool HasButton = false,
    bool ButtonEnabled = false);

/// <summary>
///     One line in a day block: the time, the plain-English action, and an indented 'why' detail,
///     with the shield and confidence tags the row displays.
/// </summary>
public sealed record FeedRowView(
    string Time,
    string What,
    string Detail,
    string ShieldTag,
    bool ShieldTagOn,
    string ConfidenceTag)
{
    /// <summary>Whether the 'Why' line is rendered beneath the action.</summary>
    public bool HasDetail => Detail.Length > 0;

    /// <summary>The day the row's event belongs to, used to group the feed. Empty when unknown.</summary>
    public string Day { get; init; } = string.Empty;

    /// <summary>The key the feed groups rows by shield in use.</summary>
    public string ShieldKey { get; init; } = string.Empty;

    /// <summary>The account identity the helper encoded for the row. Empty when not encoded.</summary>
    public string AccountKey { get; init; } = string.Empty;

    /// <summary>The account name shown for the row.</summary>
    public string AccountName { get; init; } = "Account not recorded";

    /// <summary>The account's kind word. Empty when not captured.</summary>
    public string AccountKind { get; init; } = string.Empty;

    /// <summary>The Windows user name the helper attributed. Empty when not per-account.</summary>
    public string WindowsUserName { get; init; } = string.Empty;

    /// <summary>
    /// The kind word is drawn only when the helper captured one.
    /// </summary>
    public bool HasAccountKind => AccountKind.Length > 0;

    /// <summary>The account tip line, shown only when the helper named the Windows user.</summary>
    public string AccountTip
        => WindowsUserName.Length > 0 ? CustomerCopy.DashFeedAccountTip(WindowsUserName) : string.Empty;

    /// <summary>The text the feed search matches against.</summary>
    public string SearchText { get; init; } = string.Empty;

    /// <summary>The row's spoken summary for assistive technology.</summary>
    public string AutomationName { get; init; } = string.Empty;
}

/// <summary>One feed day: its banner and its events. RuleAbove marks the divider.</summary>
/// <param name="Label">The day's banner text.</param>
/// <param name="Rows">The day's events.</param>
/// <param name="RuleAbove">Whether a quiet divider draws above this banner.</param>
public sealed record FeedDayView(string Label, Items<FeedRowView> Rows, bool RuleAbove = true)
{
    /// <summary>The banner in upper case.</summary>
    public string Header => Label.ToUpperInvariant();

    /// <summary>
    /// A record's generated ToString lists its members, so this returns the banner for anything
    /// that renders the day as plain text.
    /// </summary>
    public override string ToString() => Label;
}
