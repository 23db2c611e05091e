/*
 * Builds in code a vertical stack 8 apart: a 32-unit glyph in the muted brush, the not-running
 * title, then the body as wrapping help text.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TalbeRia.ControlPanel.Controls;

namespace TalbeRia.ControlPanel;

/// <summary>The "service not running" block: what is down, and that protection is unchanged.</summary>
public sealed class DisconnectedNotice : UserControl
{
    public DisconnectedNotice()
    {
        // With IsTabStop false, Tab moves past the control itself; it only shows text.
        IsTabStop = false;
        Content = new StackPanel
        {
            Spacing = 8,
            Children =
            {
                AgResources.GlyphElement(PageIcons.DisconnectedNotice, 32, "AgMutedBrush"),
                new TextBlock { Text = CustomerCopy.NotRunningTitle, Style = AgResources.Style("AgCardTitle") },
                new TextBlock { Text = CustomerCopy.NotRunningBody, Style = AgResources.Style("AgHelp"), TextWrapping = TextWrapping.Wrap },
            },
        };
    }
}
