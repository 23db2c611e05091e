using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>One input of a form dialog with its error line. The input is a text box or a password box; Text reads either.</summary>
public sealed class DialogField(StackPanel host, Control input, TextBlock error, StackPanel errorRow)
{
    /// <summary>The input with its description and error line, shown or hidden as one.</summary>
    public StackPanel Host => host;

    public Control Box => input;

    public string Text
    {
        get => input is PasswordBox password ? password.Password : ((TextBox)input).Text;
        set
        {
            if (input is PasswordBox password) password.Password = value;
            else ((TextBox)input).Text = value;
        }
    }

    public bool HasError => errorRow.Visibility == Visibility.Visible;

    public bool Focus() => input.Focus(FocusState.Programmatic);

    /// <summary>Null or empty clears the error line.</summary>
    public void SetError(string? message)
    {
        error.Text = message ?? string.Empty;
        errorRow.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
    }
}
