using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// A button row that wraps instead of clipping: the buttons move into a WrapPanel with the
/// row's own spacing, and the row turns vertical to hold it, so the buttons may stack
/// rather than overflow sideways.
/// </summary>
internal static class WrapRows
{
  public static void Wrap(StackPanel row, double rowSpacing = 8)
  {
    ArgumentNullException.ThrowIfNull(row);
    // The children are copied first because an element can have only one parent, so each must
    // leave the row before joining the wrap panel.
    var children = row.Children.ToList();
    row.Children.Clear();
    // The row's own spacing becomes the gap between buttons on a line.
    WrapPanel wrap = new() { ColumnSpacing = row.Spacing, RowSpacing = rowSpacing };
    foreach (UIElement button in children) { wrap.Children.Add(button); }
    row.Orientation = Orientation.Vertical;
    row.Children.Add(wrap);
  }
}
