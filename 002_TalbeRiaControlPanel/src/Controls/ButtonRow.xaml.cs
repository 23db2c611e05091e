/*
 * A settings row whose one trailing button takes its text, style kind and command from dependency
 * properties, each registered with the Changed callback. Refresh copies all three onto the button
 * from the XAML, together with the row text and ControlId.
 */
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// A setting row whose trailing control is a single button.
/// </summary>
/// <remarks>
/// The button is named with ControlId, because there is no separate labelled thing for it to fall back to.
/// </remarks>
public sealed partial class ButtonRow : SettingRow
{
    public static readonly DependencyProperty ButtonTextProperty =
        DependencyProperty.Register(nameof(ButtonText), typeof(string), typeof(ButtonRow),
            new PropertyMetadata(string.Empty, Changed));

    public static readonly DependencyProperty KindProperty =
        DependencyProperty.Register(nameof(Kind), typeof(AgButtonKind), typeof(ButtonRow),
            new PropertyMetadata(AgButtonKind.Secondary, Changed));

    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(ButtonRow),
            new PropertyMetadata(null, Changed));

    public ButtonRow()
    {
        InitializeComponent();
        // Runs after InitializeComponent, so the button exists and shows the defaults: empty text,
        // Secondary style, no command.
        Refresh();
    }

    public string ButtonText
    {
        get => (string)GetValue(ButtonTextProperty);
        set => SetValue(ButtonTextProperty, value);
    }

    public AgButtonKind Kind
    {
        get => (AgButtonKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public event RoutedEventHandler? Click;

    protected override void Refresh()
    {
        // Refresh can run before the XAML has created the button, so it does nothing until then.
        if (PressButton is null)
        {
            return;
        }

        ShowText(Text);
        PressButton.Content = ButtonText;
        // The default Secondary kind has no case of its own and takes AgSecondaryButtonStyle. A
        // style missing from the resources throws KeyNotFoundException.
        PressButton.Style = AgResources.ButtonStyle(Kind);
        PressButton.Command = Command;
        Ids.Name(PressButton, ControlId);
    }

    /// <summary>
    /// Handlers get the row as sender, not the inner button.
    /// </summary>
    private void OnClick(object sender, RoutedEventArgs e) => Click?.Invoke(this, e);
}
