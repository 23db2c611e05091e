/*
 * Lays out visible children left to right and breaks them onto new lines when the width runs out.
 * Measure and Arrange each rebuild the placement from the children's desired sizes and the given
 * width, so both passes agree.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// StackPanel with wrap: children side by side, rows breaking to the next line when no
/// more fit. Column spacing applies within a line, row spacing between lines.
/// </summary>
internal class WrapPanel : Panel
{
  public double ColumnSpacing { get; set; }
  public double RowSpacing { get; set; }

  protected override Windows.Foundation.Size MeasureOverride(Windows.Foundation.Size availableSize)
  {
    foreach (UIElement child in Children)
    {
      // Each child is measured against the whole available size, so its desired size does not
      // reflect space shared with its line neighbours.
      child.Measure(new Windows.Foundation.Size(availableSize.Width, availableSize.Height));
    }
    // Lay reads DesiredSize, so it has to follow the measuring loop.
    WrapPlacement all = Lay(availableSize.Width);
    return new Windows.Foundation.Size(all.Width, all.Height);
  }

  protected override Windows.Foundation.Size ArrangeOverride(Windows.Foundation.Size finalSize)
  {
    WrapPlacement all = Lay(finalSize.Width);
    for (int index = 0; index < Children.Count; index++)
    {
      // Children with no slot get a default, empty rectangle.
      Children[index].Arrange(all.Slots[index] is WrapSlot slot
        ? new Windows.Foundation.Rect(slot.X, slot.Y, slot.Width, slot.Height)
        : default);
    }
    return finalSize;
  }

  private WrapPlacement Lay(double width)
  {
    WrapItem?[] items = new WrapItem?[Children.Count];
    for (int index = 0; index < items.Length; index++)
    {
      UIElement child = Children[index];
      // Hidden children are passed as null so they take up no place in the layout.
      items[index] = child.Visibility == Visibility.Visible ? new WrapItem(child.DesiredSize.Width, child.DesiredSize.Height) : null;
    }
    return WrapLayout.Place(items, width, ColumnSpacing, RowSpacing);
  }
}
