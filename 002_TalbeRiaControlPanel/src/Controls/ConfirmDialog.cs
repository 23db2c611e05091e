using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Brushes = TalbeRia.ControlPanel.Themes.Brushes;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// Two choices, confirm or cancel, shown over the window's content.
///
/// The `AgContentDialogStyle` gives it the panel surface. The body runs in the app's body style,
/// and "Cancel" is the default button so focus starts on the safe answer.
/// </summary>
public sealed class ConfirmDialog : IConfirmPrompt
{
    private readonly Window window;

    public ConfirmDialog(Window window)
    {
        this.window = window ?? throw new ArgumentNullException(nameof(window));
    }

    public Task<ConfirmResult> ConfirmAsync(ConfirmRequest request, CancellationToken cancellationToken = default)
    {
        XamlRoot? root = window.Content?.XamlRoot;
        // A window whose content is missing or not yet in a XAML tree has no root to show over, so
        // the prompt answers Cancelled instead of throwing.
        return root is null ? Task.FromResult(ConfirmResult.Cancelled) : ConfirmAsync(root, request, cancellationToken);
    }

    /// <summary>
    /// A prompt raised from inside a flyout, which cannot use its own `XamlRoot` because the flyout
    /// is about to close. Raise it over the element the flyout was opened from instead: the caller
    /// names it while the flyout is still open.
    /// </summary>
    public static IConfirmPrompt For(FrameworkElement owner) => new Owned(owner);

    /// <summary>
    /// Keeps the element rather than its root, and reads the root when asked.
    /// </summary>
    private sealed class Owned : IConfirmPrompt
    {
        private FrameworkElement owner;

        public Owned(FrameworkElement owner)
        {
            this.owner = owner;
        }

        public Task<ConfirmResult> ConfirmAsync(ConfirmRequest request, CancellationToken cancellationToken = default)
        {
            // Null once the owner has left the visual tree, which again counts as Cancelled.
            XamlRoot? root = owner.XamlRoot;
            return root is null ? Task.FromResult(ConfirmResult.Cancelled) : ConfirmDialog.ConfirmAsync(root, request, cancellationToken);
        }
    }

    public static async Task<ConfirmResult> ConfirmAsync(XamlRoot root, ConfirmRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(root);
        ArgumentNullException.ThrowIfNull(request);
        ContentDialog dialog = Build(root, request);
        // Goes through the gate so a second prompt waits instead of making ContentDialog throw. A
        // token cancelled during that wait throws OperationCanceledException rather than answering
        // Cancelled.
        ContentDialogResult answer = await DialogGate.ShowAsync(dialog, cancellationToken);
        // Close, Escape and a hide by cancellation (None) all count as Cancelled. Only the primary
        // button confirms.
        return answer == ContentDialogResult.Primary ? ConfirmResult.Confirmed : ConfirmResult.Cancelled;
    }

    /// <summary>
    /// The dialog, un-shown.
    /// </summary>
    internal static ContentDialog Build(XamlRoot root, ConfirmRequest request)
    {
        StackPanel body = new StackPanel { Spacing = 14 };
        body.Children.Add(new TextBlock
        {
            Text = request.Body,
            Style = AgResources.Style("AgBody"),
        });

        if (request.Detail is { } detail)
        {
            TextBlock text = new TextBlock
            {
                Text = detail,
                Style = AgResources.Style("AgHelp"),
            };
            if (request.DetailIsGold)
            {
                // Muted gold ink, not the bright gold: it is text on the dialog surface.
                text.Foreground = Brushes.Get("AgGoldInkBrush");
            }

            body.Children.Add(text);
        }

        ContentDialog dialog = new ContentDialog
        {
            XamlRoot = root,
            Style = AgResources.Style("AgContentDialogStyle"),
            Title = new TextBlock
            {
                Text = request.Title,
                Style = AgResources.Style("AgDialogTitle"),
            },
            Content = body,
            PrimaryButtonText = request.PrimaryText,
            PrimaryButtonStyle = AgResources.ButtonStyle(
                request.IsDanger ? AgButtonKind.Danger
                : request.IsUnlock ? AgButtonKind.Gold
                : AgButtonKind.Primary),
            CloseButtonText = request.CancelText,
            // Focus the safe answer, not the destructive one.
            DefaultButton = ContentDialogButton.Close,
        };

        AutomationProperties.SetAutomationId(dialog, request.AutomationId);
        // The button names are set on Opened, because the buttons only exist once the template is
        // applied.
        DialogGate.NameButtons(dialog, "dlg-confirm-yes", "dlg-confirm-no");
        return dialog;
    }
}
