using List = System.Collections.Generic.IReadOnlyList<string>;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using TalbeRia.ControlPanel.Themes;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// A stack of one-line explanations, each with its own bullet.
/// </summary>
/// <remarks>
/// <para>
/// The bullet is a dot, so a row whose text opens with a dash is still unambiguous.
/// </para>
/// <para>
/// The group is exposed as a list; each row is a list item that carries its text as its name and its
/// position in the set. Neither the dot nor the text block joins the tree, so neither is announced on
/// its own.
/// </para>
/// </remarks>
public sealed class BulletList : UserControl
{
    private readonly StackPanel lines = new() { Spacing = 4 };

    public BulletList(string id)
    {
        Content = lines;
        // The list itself takes no keyboard focus. Readers reach the rows through the automation
        // tree.
        IsTabStop = false;
        AutomationProperties.SetAutomationId(this, id);
    }

    public void SetRows(List rows)
    {
        ArgumentNullException.ThrowIfNull(rows);
        // Clearing first makes each call replace the rows rather than append to them. An empty
        // list leaves no rows.
        lines.Children.Clear();
        for (var i = 0; i < rows.Count; i++)
        {
            // Positions are one-based. Three rows are announced as 1 of 3, 2 of 3 and 3 of 3.
            lines.Children.Add(new Item(rows[i], i + 1, rows.Count));
        }
    }

    /// <summary>
    /// Without this peer the control would not report itself as a list, and its items would have no
    /// list to belong to.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new ListPeer(this);

    private sealed class ListPeer(BulletList owner) : FrameworkElementAutomationPeer(owner)
    {
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.List;
    }

    /// <summary>
    /// A 6px dot in the first column, with the text in the second column.
    /// </summary>
    private sealed class Item : UserControl
    {
        public Item(string text, int position, int size)
        {
            // Top alignment plus a fixed top margin keeps the dot beside the first line when the
            // text wraps, instead of centring it on the whole block.
            var dot = new Ellipse
            {
                Height = 6,
                Width = 6,
                Fill = Brushes.Get("AgGoldInkBrush"),
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 7, 0, 0),
            };

            var line = new TextBlock { Text = text, Style = AgResources.Style("AgBody"), TextWrapping = TextWrapping.Wrap };
            // Raw keeps the dot and text out of the control and content views, so only the item's
            // name is read.
            AutomationProperties.SetAccessibilityView(dot, AccessibilityView.Raw);
            AutomationProperties.SetAccessibilityView(line, AccessibilityView.Raw);
            Grid.SetColumn(line, 1);

            Content = new Grid
            {
                ColumnSpacing = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
                Children = { dot, line },
            };
            IsTabStop = false;
            // The text block is hidden from automation, so the item carries the text as its own
            // name.
            AutomationProperties.SetName(this, text);
            AutomationProperties.SetPositionInSet(this, position);
            AutomationProperties.SetSizeOfSet(this, size);
        }

        protected override AutomationPeer OnCreateAutomationPeer() => new ItemPeer(this);
    }

    private sealed class ItemPeer(Item owner) : FrameworkElementAutomationPeer(owner)
    {
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ListItem;
    }
}
