using System;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Portable core of the <c>.SideNav</c> trailing-control measure.
///
/// The measure decides whether a row's trailing control sits beside the
/// text, or on a second line of its own.
/// </summary>
public static class TrailingRule
{
	/// <summary>Slack for what the widest word really takes — font kerning and rounding make the estimate short.</summary>
	public const double WordPadding = 1.15;

	/// <summary>True when the room beside the control is less than the text needs: its natural width, trimmed at
	/// most to <paramref name="minLead" />, but never below its widest word.</summary>
	public static bool Stacks(double natural, double beside, double minLead, double wholeWord) =>
		beside + 1 < Math.Max(wholeWord, Math.Min(natural, minLead));

	/// <summary>Estimated width of the widest word: the natural width scaled by the share of characters in the
	/// longest run without a space, padded by <see cref="WordPadding" /> and capped at the natural width. Zero
	/// where there is no text or no width.</summary>
	public static double LongestWord(string? text, double naturalWidth)
	{
		if (text is null || naturalWidth is <= 0) return 0;
		var trimmed = text.AsSpan().Trim();
		if (trimmed.Length == 0) return 0;

		var longest = 0;
		var length = 0;
		foreach (var character in trimmed)
		{
			// Only a plain space ends a word. Tabs and other inner whitespace count as word
			// characters.
			length = character == ' ' ? 0 : length + 1;
			longest = Math.Max(longest, length);
		}
		// "Open settings" at 130 wide: longest run 8 of 13 characters, 130*8/13 = 80, padded to
		// 92.
		if (longest != trimmed.Length) return Math.Min(naturalWidth, naturalWidth * longest / trimmed.Length * WordPadding);
		// Text without a space is one word, so it takes the full natural width, unpadded.
		return naturalWidth;
	}
}
