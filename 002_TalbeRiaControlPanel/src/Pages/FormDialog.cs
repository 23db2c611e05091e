/*
 * Builds one modal ContentDialog step by step. A caller creates it, appends text, fields, info
 * bars or any element to Body in display order, sets the captions with Buttons and may set Submit,
 * then awaits ShowAsync, which runs through DialogGate. When the primary button is clicked,
 * OnPrimary holds a deferral while Submit runs, and a false result or an exception cancels the
 * close. Fields can route Enter to PressPrimary, which finds the templated primary button and
 * invokes it through its automation peer, so Enter takes the same click path and Submit.
 */
using System;
using System.Threading.Tasks;
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;

namespace TalbeRia.ControlPanel.Pages;

/// <summary>
/// One modal form on the shared dialog appearance. A dialog that must reveal further controls
/// on submit keeps itself open: the submit callback returns false and the form adapts in place.
/// </summary>
internal sealed class FormDialog
{
    private readonly ContentDialog dialog;
    private readonly string id;

    public FormDialog(XamlRoot root, string id, string glyph, string title)
    {
        // The id is kept because Buttons derives the button automation ids from it.
        this.id = id;
        Body = new StackPanel { Spacing = 14 };
        TitleText = new TextBlock
        {
            Text = title,
            Style = AgResources.Style("AgDialogTitle"),
            VerticalAlignment = VerticalAlignment.Center,
        };

        dialog = new ContentDialog
        {
            XamlRoot = root,
            Style = AgResources.Style("AgContentDialogStyle"),
            Title = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                Children = { AgResources.GlyphElement(glyph, 20, "AgGoldInkBrush"), TitleText },
            },
            Content = Body,
        };
        AutomationProperties.SetAutomationId(dialog, id);
        // A single handler, attached once here, so Submit can be set or replaced at any time
        // before the click.
        dialog.PrimaryButtonClick += OnPrimary;
    }

    public StackPanel Body { get; }

    public TextBlock TitleText { get; }

    public ContentDialog Dialog => dialog;

    public Func<Task<bool>>? Submit { get; set; }

    public TextBlock Text(string text, bool help = false)
    {
        // Help text gets the AgHelp style, and plain text gets AgBody.
        var block = new TextBlock { Text = text, Style = AgResources.Style(help ? "AgHelp" : "AgBody") };
        Body.Children.Add(block);
        return block;
    }

    public DialogField Password(string fieldId, string header, string? description = null, bool enterSubmits = false)
    {
        var box = new PasswordBox { Header = header };
        return Field(box, fieldId, enterSubmits, description);
    }

    public DialogField TextBox(string fieldId, string header, string? placeholder = null,
        string? description = null, int maxLength = 0, bool mono = false, bool numeric = false,
        bool enterSubmits = false)
    {
        var box = new TextBox { Header = header, PlaceholderText = placeholder ?? string.Empty };
        // A maxLength of zero or less leaves the TextBox's own default limit.
        if (maxLength > 0)
        {
            box.MaxLength = maxLength;
        }

        if (mono)
        {
            box.FontFamily = (FontFamily)Microsoft.UI.Xaml.Application.Current.Resources["AgFontMono"];
            // CharacterSpacing is in thousandths of an em, so 300 adds 0.3 em between characters.
            box.CharacterSpacing = 300;
        }

        if (numeric)
        {
            box.InputScope = new InputScope { Names = { new InputScopeName(InputScopeNameValue.Number) } };
        }

        return Field(box, fieldId, enterSubmits, description);
    }

    /// <summary>
    /// Stacks the input, an optional description and a collapsed error row, in that order, then
    /// appends the stack to Body.
    /// </summary>
    private DialogField Field(Control input, string fieldId, bool enterSubmits, string? description)
    {
        AutomationProperties.SetAutomationId(input, fieldId);

        var error = new TextBlock
        {
            Style = AgResources.Style("AgHelp"),
            Foreground = Brushes.Get("AgDangerInkBrush"),
            VerticalAlignment = VerticalAlignment.Center,
        };
        var errorRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Visibility = Visibility.Collapsed,
            Children = { AgResources.Icon("\uEA39", 13, "AgDangerInkBrush"), error },
        };
        // For a fieldId of "pin", the error row's automation id is "pin-error".
        AutomationProperties.SetAutomationId(errorRow, fieldId + "-error");

        var surface = new StackPanel { Spacing = 4, Children = { input } };
        // A null or empty description adds no line.
        if (!string.IsNullOrEmpty(description))
        {
            surface.Children.Add(new TextBlock { Text = description, Style = AgResources.Style("AgHelp") });
        }

        surface.Children.Add(errorRow);

        if (enterSubmits)
        {
            // Each call attaches its own handler to this input only, so only fields created with
            // enterSubmits react to Enter.
            input.KeyDown += (_, e) =>
            {
                if (e.Key == VirtualKey.Enter)
                {
                    // Marking the key handled stops it from reaching other handlers on its route
                    // once the primary press has been requested.
                    e.Handled = true;
                    PressPrimary();
                }
            };
        }

        Body.Children.Add(surface);
        return new DialogField(surface, input, error, errorRow);
    }

    /// <summary>
    /// The bar starts open and has no close button, so it stays visible until the caller changes
    /// it.
    /// </summary>
    public InfoBar Bar(string barId, InfoBarSeverity severity, string? title = null, string message = "", string? glyph = null)
    {
        var bar = new InfoBar
        {
            Severity = severity,
            IsOpen = true,
            IsClosable = false,
            Title = title ?? string.Empty,
            Message = message,
        };
        // With no glyph, the bar keeps the icon that matches its severity.
        if (glyph is not null)
        {
            bar.IconSource = new FontIconSource
            {
                Glyph = glyph,
                FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets"),
            };
        }

        AutomationProperties.SetAutomationId(bar, barId);
        Body.Children.Add(bar);
        return bar;
    }

    /// <summary>
    /// Returns the same element so that a caller can add it and keep a reference in one expression.
    /// </summary>
    public T Add<T>(T element) where T : UIElement
    {
        Body.Children.Add(element);
        return element;
    }

    public void Buttons(string primary, AgButtonKind kind, string close, bool safeIsDefault = false, string? closeId = null)
    {
        dialog.PrimaryButtonText = primary;
        dialog.PrimaryButtonStyle = AgResources.ButtonStyle(kind);
        dialog.CloseButtonText = close;
        // With safeIsDefault, the close button becomes the default instead of the primary.
        dialog.DefaultButton = safeIsDefault ? ContentDialogButton.Close : ContentDialogButton.Primary;
        // With id "reset", the buttons are named "reset-go" and "reset-cancel", unless closeId
        // supplies the second name.
        DialogGate.NameButtons(dialog, id + "-go", closeId ?? id + "-cancel");
    }

    public bool PrimaryEnabled
    {
        get => dialog.IsPrimaryButtonEnabled;
        set => dialog.IsPrimaryButtonEnabled = value;
    }

    public Task<ContentDialogResult> ShowAsync(Action? opened = null)
    {
        if (opened is not null)
        {
            // Each call subscribes another handler, so a second ShowAsync would also rerun earlier
            // opened callbacks.
            dialog.Opened += (_, _) => opened();
        }

        return DialogGate.ShowAsync(dialog);
    }

    public void Close() => dialog.Hide();

    /// <summary>Invokes the dialog's primary button through automation, the path an assistive
    /// client uses.</summary>
    public void PressPrimary()
    {
        // A disabled primary button is never invoked, so Enter on a field cannot get around it.
        if (!dialog.IsPrimaryButtonEnabled)
        {
            return;
        }

        // If the template has no element named PrimaryButton yet, or it exposes no invoke pattern,
        // nothing happens.
        if (Find(dialog, "PrimaryButton") is Button button
            && FrameworkElementAutomationPeer.FromElement(button) is ButtonAutomationPeer peer
            && peer.GetPattern(PatternInterface.Invoke) is IInvokeProvider provider)
        {
            provider.Invoke();
        }
    }

    private async void OnPrimary(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // With no Submit, the click proceeds and the dialog closes with the Primary result.
        if (Submit is null)
        {
            return;
        }

        // The deferral makes the dialog wait for the awaited Submit before it acts on args.Cancel.
        var deferral = args.GetDeferral();
        try
        {
            // True lets the dialog close, and false keeps it open.
            args.Cancel = !await Submit();
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // A throwing Submit keeps the dialog open, as a false result does, and the exception is
            // not rethrown. Only OutOfMemoryException escapes.
            args.Cancel = true;
        }
        finally
        {
            // Completing in finally releases the dialog on every path, including the caught
            // exception.
            deferral.Complete();
        }
    }

    /// <summary>
    /// Depth-first search in child order that returns the first FrameworkElement with the given
    /// Name, or null if there is none.
    /// </summary>
    private static FrameworkElement? Find(DependencyObject parent, string name)
    {
        int count = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is FrameworkElement element && element.Name == name)
            {
                return element;
            }

            if (Find(child, name) is { } nested)
            {
                return nested;
            }
        }

        return null;
    }
}
