using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using System.CodeDom.Compiler;
using Windows.UI.Text;
using VisualStateManager = Microsoft.UI.Xaml.VisualStateManager;

namespace TalbeRia.ControlPanel.Controls;
/// <summary>
/// The text half of a setting row - label, help line, optional badge. Badge is a slot the host fills.
/// </summary>
public sealed partial class RowText : UserControl
{
    private readonly WrapPanel labelWrap = new() { ColumnSpacing = 8, RowSpacing = AgMetrics.Gap4 };

    public RowText()
    {
        InitializeComponent();

        // In the markup the label and badge share one grid cell. Clearing that cell and moving the
        // label into a wrap panel lets a badge follow the label and wrap below it when space is
        // narrow.
        LabelRow.Children.Clear();
        labelWrap.Children.Add(LabelText);
        LabelRow.Children.Add(labelWrap);
    }

    /// <summary>
    /// Drop the control, the label, the help text and the badge host from the accessibility tree.
    /// </summary>
    public void HideFromReaders()
    {
        foreach (var element in new FrameworkElement[] { this, LabelText, HelpText, BadgeHost })
            AutomationProperties.SetAccessibilityView(element, AccessibilityView.Raw);
    }

    public void Show(string label, string help, UIElement? badge, string id)
    {
        LabelText.Text = label;
        HelpText.Text = help;
        // An empty help line collapses and leaves no gap under the label.
        HelpText.Visibility = help.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        BadgeHost.Content = badge;

        // Keep the badge host in the label wrap ONLY while it actually holds a badge.
        bool hasBadge = badge is not null;
        // A badge host already in the wrap must not be added again, since an element can have only
        // one parent.
        if (hasBadge != labelWrap.Children.Contains(BadgeHost))
        {
            if (hasBadge) labelWrap.Children.Add(BadgeHost);
            else labelWrap.Children.Remove(BadgeHost);
        }

        Ids.Name(LabelText, id, "label");
        Ids.Name(HelpText, id, "help");
    }
}
