namespace TalbeRia.ControlPanel;

/// <summary>
/// One item's measured size, ready for <see cref="WrapLayout.Place"/>. The UI projects its
/// controls onto this so the arithmetic stays out of them and is unit-tested.
/// </summary>
public readonly record struct WrapItem(double Width, double Height);

/// <summary>
/// Where one item sits within the settled panel: its offset and its own size. Offsets and
/// widths differ now - every item is measured at its full content width.
/// </summary>
public readonly record struct WrapSlot(double X, double Y, double Width, double Height);

/// <summary>
/// The panel's extent together with where every item sits. <see cref="Slots" /> is index-aligned
/// with the items it was given; a null entry is an item with no measurable width (the empty
/// placeholder in <c>ContentPanel</c>), which takes no place.
/// </summary>
public sealed record WrapPlacement(
	double Width,
	double Height,
	IReadOnlyList<WrapSlot?> Slots);

/// <summary>
/// The pure arithmetic behind the wrap panels, kept out of Avalonia so the settled geometry and
/// the animated travel read from the same numbers and both are unit-tested.
///
/// The plan runs on measured <c>Visual.DesiredSize</c>, which is the content's ideal
/// width and never its arranged extent: nothing it produces feeds back into itself, so no width
/// notification can re-enter it. Each item is measured at its own full content width rather than
/// a shared one, so the button rows do not have to reach down to the description text.
///
/// Items move on top of their settled position with <c>CompositeTransform</c>, which
/// composes onto `RenderTransform`, so the travel is the difference between this geometry at the
/// outgoing and incoming width.
/// </summary>
public static class WrapLayout
{
	/// <summary>
	/// Places <paramref name="items" /> in order: each keeps its own width and the ones on a
	/// row share its height. An item moves to the next row when it will not fit; it never
	/// shrinks back to the panel's own line.
	/// </summary>
	public static WrapPlacement Place(
		IReadOnlyList<WrapItem?> items,
		double available,
		double columnSpacing,
		double rowSpacing)
	{
		// An empty list gives a zero-by-zero placement with no slots.
		ArgumentNullException.ThrowIfNull(items);

		var slots = new WrapSlot?[items.Count];

		var rowStart = 0;
		var row = 0.0;
		var rowTop = 0.0;
		var height = 0.0;
		var width = 0.0;

		for (var index = 0; index < items.Count; index++)
		{
			var item = items[index];
			// A null item, or one whose width is zero, negative or NaN, keeps a null slot and
			// never advances the row or starts a new one.
			if (item is not { Width: > 0 } measured)
			{
				continue;
			}

			// An item that already wouldn't fit on its own line still takes a line of its own
			// at its own width: there is nothing to wrap an outer margin down to, so the panel
			// is simply as wide as it has to be.
			if (WrapRule.Wraps(row, columnSpacing, measured.Width, available))
			{
				// Wraps is false while the row is empty, so a row is never closed with nothing on
				// it. The row being closed runs from rowStart up to this item.
				Centre(slots, rowStart, index, rowTop, height);
				width = Math.Max(width, row);
				// Spacing goes only between rows, so the final height has none trailing.
				rowTop += height + rowSpacing;
				row = 0;
				height = 0;
				// Null items inside the range left behind are passed over by Centre.
				rowStart = index;
			}

			// The first item on a row sits at x 0 and each later one after the spacing. With
			// widths 100 and 50, spacing 8 and 200 available, the second lands at 108 and the row
			// reaches 158. A third item of 50 would need 216, which is more than 201, so it wraps.
			var x = row > 0 ? row + columnSpacing : 0;
			slots[index] = new WrapSlot(x, 0, measured.Width, measured.Height);
			row = x + measured.Width;
			height = Math.Max(height, measured.Height);
		}

		Centre(slots, rowStart, items.Count, rowTop, height);

		// The width is the widest row, which can exceed available when one item is wider on its
		// own.
		return new WrapPlacement(Math.Max(width, row), rowTop + height, slots);
	}

	// A row's slots are recorded as it fills up, but its height is only known once its last
	// child is measured, so each row is settled when the next one begins and again at the end.
	private static void Centre(WrapSlot?[] slots, int from, int to, double top, double rowHeight)
	{
		for (var index = from; index < to; index++)
		{
			if (slots[index] is not { } slot)
			{
				continue;
			}

			// A shorter item is centred in its row's slack: a 30-high item in a 40-high row at top
			// 0 gets Y 5.
			slots[index] = slot with { Y = top + ((rowHeight - slot.Height) / 2) };
		}
	}
}

/// <summary>
/// The one rule both the settled positions and the animated travel wrap on, so the two cannot
/// drift apart.
/// </summary>
public static class WrapRule
{
	/// <summary>
	/// What a wide card means in terms of the rule below. The window's own draggable region can
	/// be a printed pixel narrower than the client area, because that number crosses from
	/// logical to device pixels and rounds once each way the panel's content does not, so a
	/// strict comparison wrapped cards the parent could read.
	///
	/// Measured widths are logical units while the window grows in whole device pixels, so a card
	/// within a pixel of the line reads the same as one over it until the window has passed a full
	/// pixel: the wrap then lands one device pixel late, well inside a gap that is tens of logical
	/// units wide, and the panel settles on the right answer the next frame.
	/// </summary>
	public const double RoundingSlack = 1;

	/// <summary>
	/// Whether an item of <paramref name="childWidth" /> will not fit beside the <paramref name="rowWidth" />
	/// already on the row. The one place the settled geometry and the animated travel both ask
	/// it, so the two cannot disagree about where a row breaks.
	/// </summary>
	public static bool Wraps(double rowWidth, double spacing, double childWidth, double available) =>
		rowWidth > 0 && (rowWidth + spacing) + childWidth > available + RoundingSlack;
}
