/*
 * Lays out children in a grid of equal-width cells, with the column count chosen by the ColumnsFor
 * callback from the width. Measure offers each child one cell's width and unbounded height, and
 * keeps each row's tallest child. Arrange works out columns and cell width again from the final
 * width, then places rows at those heights, reading the DesiredSize values left by measure.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Controls;
using System.Linq;namespace TalbeRia.ControlPanel.Controls;/// <summary>ROWS ALIGN: children fill a row-major grid of equal-width cells, and every row takes
/// the height of its tallest child.</summary>
internal sealed class ColumnGrid : Panel{    public double ColumnSpacing { get; set; }    public double RowSpacing { get; set; }
    /// <summary>Columns for an available width. Defaults to one.</summary>
    public Func<double, int> ColumnsFor { get; set; } = static _ => 1;

        protected override Windows.Foundation.Size MeasureOverride(Windows.Foundation.Size availableSize) {
        int columns = Columns(availableSize.Width);
        double cell = CellWidth(availableSize.Width, columns);
        var rowHeights = new List<double>();
        for (int i = 0; i < Children.Count; i++) {
            Children[i].Measure(new Windows.Foundation.Size(cell, double.PositiveInfinity));
            // A row starts at each index divisible by columns: with 3 columns, children 0, 3 and 6
            // each open one.
            if (i % columns == 0) rowHeights.Add(0);
            rowHeights[rowHeights.Count - 1] = Math.Max(rowHeights[rowHeights.Count - 1], Children[i].DesiredSize.Height);
        }
        // Spacing falls only between rows, so with no children the height is 0.
        double height = rowHeights.Sum() + Math.Max(rowHeights.Count - 1, 0) * RowSpacing;
        // Under infinite width the 280 fallback cell is used: 2 columns with spacing 10 give 570.
        double width = double.IsInfinity(availableSize.Width) ? columns * cell + (columns - 1) * ColumnSpacing : availableSize.Width;
        return new Windows.Foundation.Size(width, height);
    }

        protected override Windows.Foundation.Size ArrangeOverride(Windows.Foundation.Size finalSize) {
        int columns = Columns(finalSize.Width);
        double cell = CellWidth(finalSize.Width, columns);
        double top = 0;
        for (int start = 0; start < Children.Count; start += columns) {
            var row = Enumerable.Range(start, Math.Min(columns, Children.Count - start)).ToList();
            double h = row.Max(i => Children[i].DesiredSize.Height); // the row's tallest child
            // With cell 192 and spacing 12, the third child in a row starts at 408.
            foreach (int i in row)
                Children[i].Arrange(new Windows.Foundation.Rect((i - start) * (cell + ColumnSpacing), top, cell, h));
            top += h + RowSpacing;
        }
        return finalSize;
    }

        /// <summary>
        /// Infinite width reaches ColumnsFor as 10000, and the result is clamped to at least one
        /// column.
        /// </summary>
        private int Columns(double width) => Math.Max(1, ColumnsFor(double.IsInfinity(width) ? 10000 : width));

    /// <summary>
    /// For example, width 600, 3 columns and spacing 12 give (600 - 24) / 3 = 192.
    /// </summary>
    private double CellWidth(double width, int columns) =>
        double.IsInfinity(width) ? 280d : (width - (columns - 1) * ColumnSpacing) / columns;
}
