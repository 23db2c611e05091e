using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// A row whose whole control sits at the trailing edge: the name leads in the star column, the
/// control trails in an auto-sized second column.
/// </summary>
public sealed class ControlRow : SettingRow
{
    private readonly RowText text = new RowText { VerticalAlignment = VerticalAlignment.Center };

    public ControlRow(FrameworkElement control)
    {
        ArgumentNullException.ThrowIfNull(control);

        Grid grid = new Grid
        {
            ColumnSpacing = (double)Application.Current.Resources["AgRowControlGap"],
        };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // The auto column sizes to the control, and the name's star column gets whatever width is
        // left.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Centred so that a name taller than the control does not leave the control pinned to the
        // top.
        control.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(control, 1);

        grid.Children.Add(text);
        grid.Children.Add(control);

        Content = grid;
        // Paints the text now that both children are in the grid.
        Refresh();
    }

    protected override void Refresh()
    {
        if (text is not null)
        {
            ShowText(text);
        }
    }
}
