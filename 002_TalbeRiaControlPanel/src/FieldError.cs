using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Themes;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The error line under a field. It collapses while there is no message, so an empty error takes
/// no room.
/// </summary>
public sealed class FieldError : StackPanel
{
    private readonly TextBlock text = new()
    {
        Style = AgResources.Style("AgHelp"),
        Foreground = Brushes.Get("AgDangerInkBrush"),
        TextWrapping = TextWrapping.Wrap,
    };

    public FieldError()
    {
        Visibility = Visibility.Collapsed;
        Children.Add(text);
    }

    public string Message
    {
        get => text.Text;
        set
        {
            text.Text = value ?? string.Empty;
            Visibility = text.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
