using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>Lays out a row's two elements. The lead fills the leftover width and wraps. The trailing control keeps the width it asked for and stays at the right edge. If the measure finds the lead would fall below <see cref="MinLeadWidth"/>, or below the longest word in <see cref="KeepWhole"/>, the pair stacks instead. The lead then goes above and the control below it, both at the row's left edge.</summary>
/// <remarks>
/// Children[0] is the lead and Children[1] the control. A panel without children measures to zero. A lone lead, or a control with no width, is measured and arranged at full width.
/// </remarks>
internal sealed class TrailingPanel : Panel
{
	/// <summary>
	/// Set by MeasureOverride and read by ArrangeOverride, so arrange follows the last measure.
	/// </summary>
	private bool stacked;

	public double ColumnSpacing { get; set; }

	public double RowSpacing { get; set; }

	/// <summary>The narrowest the lead may get beside the control before the pair stacks.</summary>
	public double MinLeadWidth { get; set; }

	/// <summary>Text whose longest word must not break. When set, that word's width joins the MinLeadWidth floor, so the control stacks instead of the word breaking.</summary>
	public TextBlock? KeepWhole { get; set; }

	protected override Windows.Foundation.Size MeasureOverride(Windows.Foundation.Size availableSize)
	{
		if (Children.Count == 0)
		{
			return new Windows.Foundation.Size(0, 0);
		}
		var lead = Children[0];
		var trailing = Children.Count > 1 ? Children[1] : null;

		var infinite = new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity);
		// The control is measured first. Its width decides how much the lead gets.
		trailing?.Measure(new Windows.Foundation.Size(availableSize.Width, double.PositiveInfinity));
		var trailingSize = trailing?.DesiredSize ?? new Windows.Foundation.Size(0, 0);

		if (trailingSize.Width <= 0)
		{
			stacked = false;
			lead.Measure(new Windows.Foundation.Size(availableSize.Width, double.PositiveInfinity));
			return lead.DesiredSize;
		}

		// An unbounded measure gives the lead's natural single-line width.
		lead.Measure(infinite);
		var leadWidth = lead.DesiredSize.Width;
		// With unbounded width there is no shortage, so the pair sits side by side at natural
		// widths.
		if (double.IsInfinity(availableSize.Width))
		{
			stacked = false;
			return new Windows.Foundation.Size(leadWidth + ColumnSpacing + trailingSize.Width, Math.Max(lead.DesiredSize.Height, trailingSize.Height));
		}

		var words = KeepWhole is { } words_kept
			? TrailingRule.LongestWord(words_kept.Text, words_kept.DesiredSize.Width)
			: 0;
		// For example, width 300, control 80 and spacing 10 leave 210 for the lead. A wider
		// control clamps this at 0.
		var available = Math.Max(0, availableSize.Width - trailingSize.Width - ColumnSpacing);
		stacked = TrailingRule.Stacks(leadWidth, available, MinLeadWidth, words);

		// Measured again before the height is answered: the wrap the size reports has to be the wrap Arrange will place.
		lead.Measure(new Windows.Foundation.Size(stacked ? availableSize.Width : available, double.PositiveInfinity));

		var leadSize = lead.DesiredSize;
		if (!stacked)
		{
			return new Windows.Foundation.Size(leadSize.Width + ColumnSpacing + trailingSize.Width, Math.Max(leadSize.Height, trailingSize.Height));
		}

		// A control wider than the available width is capped at it.
		return new Windows.Foundation.Size(Math.Max(leadSize.Width, Math.Min(trailingSize.Width, availableSize.Width)), leadSize.Height + RowSpacing + trailingSize.Height);
	}

	protected override Windows.Foundation.Size ArrangeOverride(Windows.Foundation.Size finalSize)
	{
		if (Children.Count == 0)
		{
			return finalSize;
		}
		var lead = Children[0];
		var trailing = Children.Count > 1 ? Children[1] : null;
		var trailingSize = trailing?.DesiredSize ?? new Windows.Foundation.Size(0, 0);

		// A control left out still gets an empty arrange pass.
		if (trailing is null || trailingSize.Width <= 0)
		{
			lead.Arrange(new Windows.Foundation.Rect(0, 0, finalSize.Width, finalSize.Height));
			trailing?.Arrange(new Windows.Foundation.Rect(0, 0, 0, 0));
			return finalSize;
		}
		if (stacked)
		{
			var leadHeight = lead.DesiredSize.Height;
			lead.Arrange(new Windows.Foundation.Rect(0, 0, finalSize.Width, leadHeight));
			// The control gets the full width. Its own HorizontalAlignment decides where it sits
			// in the stack.
			trailing.Arrange(new Windows.Foundation.Rect(0, leadHeight + RowSpacing, finalSize.Width, trailingSize.Height));
			return finalSize;
		}
		// For example, width 300 and control 80 put the control at x 220 and give the lead 210
		// less the spacing.
		var at = Math.Max(0, finalSize.Width - trailingSize.Width);
		lead.Arrange(new Windows.Foundation.Rect(0, 0, Math.Max(0, at - ColumnSpacing), finalSize.Height));
		trailing.Arrange(new Windows.Foundation.Rect(at, 0, trailingSize.Width, finalSize.Height));
		return finalSize;
	}
}
