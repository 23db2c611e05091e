/*
 * Builds the brand lockup in code as one horizontal row: a 24-unit shield mark in the brand brush,
 * then the product name in 18-point semibold with the strong text brush.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Themes;

namespace TalbeRia.ControlPanel;

/// <summary>The brand mark beside the product name, as the rail and the report window head.</summary>
public sealed class BrandLockup : UserControl
{
    public BrandLockup()
    {
        // With IsTabStop false, Tab moves past the control itself; it only shows a mark and text.
        IsTabStop = false;
        // The mark and the name sit 8 apart, a step of the 4 DIP grid, and the name is centred
        // vertically against the mark.
        Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                new ShieldMark(24, "AgBrandBrush"),
                new TextBlock
                {
                    Text = CustomerCopy.Product,
                    FontSize = 18,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = Brushes.Get("AgTextStrongBrush"),
                    VerticalAlignment = VerticalAlignment.Center,
                },
            },
        };
    }
}
