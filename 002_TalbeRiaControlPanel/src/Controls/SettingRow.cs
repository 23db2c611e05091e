using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TalbeRia.ControlPanel.Controls;

// A setting row's label, help line, badge and control id, shared by
// every row host.  Each host draws them through its own RowText.

public abstract class SettingRow : UserControl
{
    // Any change to these properties refreshes the row.
    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register(nameof(Label), typeof(string), typeof(SettingRow), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty HelpProperty =
        DependencyProperty.Register(nameof(Help), typeof(string), typeof(SettingRow), new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty BadgeProperty =
        DependencyProperty.Register(nameof(Badge), typeof(UIElement), typeof(SettingRow), new PropertyMetadata(null, Changed));

    public static readonly DependencyProperty ControlIdProperty =
        DependencyProperty.Register(nameof(ControlId), typeof(string), typeof(SettingRow), new PropertyMetadata(string.Empty, Changed));

    public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

    public string Help { get => (string)GetValue(HelpProperty); set => SetValue(HelpProperty, value); }

    /// <summary>
    /// Null by default, meaning the row shows no badge.
    /// </summary>
    public UIElement? Badge { get => (UIElement?)GetValue(BadgeProperty); set => SetValue(BadgeProperty, value); }

    public string ControlId { get => (string)GetValue(ControlIdProperty); set => SetValue(ControlIdProperty, value); }

    // Hands the row's text to the host's view and names the row for
    // automation.
    protected void ShowText(RowText text)
    {
        // Throws on a null view. Label, Help and ControlId default to empty strings, not null.
        ArgumentNullException.ThrowIfNull(text);
        text.Show(Label, Help, Badge, ControlId);
        Ids.Name(this, ControlId, "row");
    }

    /// <summary>
    /// Raised only when a value actually changes, never for the registered defaults, so a host
    /// draws its initial state itself.
    /// </summary>
    protected static void Changed(DependencyObject row, DependencyPropertyChangedEventArgs e)
        => ((SettingRow)row).Refresh();

    /// <summary>
    /// Runs on every change to any of the four properties, possibly several times in a row, so it
    /// must tolerate repeated calls.
    /// </summary>
    protected abstract void Refresh();
}
