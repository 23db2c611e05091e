/*
 * Builds and shows a master-password prompt as a ContentDialog, worded either for sending a Youth
 * profile's report or for showing a close's screenshot clear. Each public AskAsync overload fills
 * a Words record with its wording and automation id and passes it to AskCoreAsync, which builds
 * the dialog, keeps the primary button off until UnlockEntry.CanSubmit accepts the typed password,
 * and shows it through DialogGate with the caller's cancellation token. The typed password comes
 * back only when the primary button closes the dialog; any other outcome returns null. The wrong
 * flag shows the failed-verification line, so a caller can ask again after a rejected password.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Two dialogs here. One asks for the master password before a Youth profile's report may be
/// sent. The other asks for it before the screenshot of a close is shown clear.
/// </summary>
public sealed class ReportPasswordDialog : IReportPasswordPrompt, IReportPreviewPasswordPrompt
{
    /// <summary>
    /// The window whose content's XamlRoot hosts the dialog; it is read at each ask, not at
    /// construction.
    /// </summary>
    private readonly Window _window;

    public ReportPasswordDialog(Window window)
    {
        _window = window ?? throw new ArgumentNullException(nameof(window));
    }

    /// <summary>
    /// withImage changes only the block body sentence, and wrong shows the error line from the
    /// start.
    /// </summary>
    public Task<string?> AskAsync(bool withImage, bool wrong, CancellationToken cancellationToken) => AskCoreAsync(
        new Words(
            Id: "dlg-report-pw",
            Title: "Enter the master password to send",
            BlockLabel: "Send a report about a Youth Shield close",
            BlockBody: withImage
                ? "It goes to TalbeRia with everything listed under “Show everything we'll send”, and the screenshot."
                : "It goes to TalbeRia with everything listed under “Show everything we'll send”.",
            Why: "This account has a Youth profile, so a report needs the master password. That way a parent sees what is sent.",
            What: "The password is used for this report only. No settings are unlocked.",
            Go: "Send report"),
        wrong, cancellationToken);

    /// <summary>
    /// The screenshot-preview prompt has no withImage choice, since the screenshot itself is what
    /// it unlocks.
    /// </summary>
    public Task<string?> AskAsync(bool wrong, CancellationToken cancellationToken) => AskCoreAsync(
        new Words(
            Id: "dlg-report-preview-pw",
            Title: "Enter the master password to show the screenshot",
            BlockLabel: "Show the screenshot of this close",
            BlockBody: "It shows clear for 5 seconds and then blurs again. It is not saved.",
            Why: "The screenshot is often the page that was just closed, so showing it clear needs the master password. That way only someone who knows it can see it.",
            What: "The password is used for this one view only. No settings are unlocked.",
            Go: "Show screenshot"),
        wrong, cancellationToken);

    private async Task<string?> AskCoreAsync(
        Words words, bool wrong, CancellationToken cancellationToken)
    {
        // With no window content, or content not yet in a XAML tree, there is nowhere to show a
        // ContentDialog, so null comes back just as it does for Cancel.
        XamlRoot? xamlRoot = _window.Content?.XamlRoot;
        if (xamlRoot is null)
            return null;

        var password = new PasswordBox
        {
            Header = "Master password",
        };
        // Automation ids are built from words.Id, for example "dlg-report-pw-box", so the two
        // prompts' controls stay distinct.
        AutomationProperties.SetAutomationId(password, words.Id + "-box");

        // Shown only when the caller passes wrong as true; it stays visible while the user types.
        var error = new TextBlock
        {
            Style = AgResources.Style("AgHelp"),
            Foreground = Brushes.Get("AgDangerInkBrush"),
            Text = CustomerCopy.ReasonText(Reason.ParentVerifyFailed),
            Visibility = wrong ? Visibility.Visible : Visibility.Collapsed,
            TextWrapping = TextWrapping.Wrap,
        };
        AutomationProperties.SetAutomationId(error, words.Id + "-error");

        var content = new StackPanel
        {
            Spacing = 12,
            Children =
            {
                new Border
                {
                    Background = Brushes.Get("AgRaisedBrush"),
                    BorderBrush = Brushes.Get("AgLineBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = (CornerRadius)Application.Current.Resources["AgControlRadius"],
                    Padding = new Thickness(12, 10, 12, 10),
                    Child = new StackPanel
                    {
                        Spacing = 2,
                        Children =
                        {
                            new TextBlock
                            {
                                Text = "Report",
                                Style = AgResources.Style("AgEyebrow"),
                            },
                            new TextBlock
                            {
                                Text = words.BlockLabel,
                                Style = AgResources.Style("AgLabel"),
                                TextWrapping = TextWrapping.Wrap,
                            },
                            new TextBlock
                            {
                                Text = words.BlockBody,
                                Style = AgResources.Style("AgHelp"),
                                TextWrapping = TextWrapping.Wrap,
                            },
                        },
                    },
                },
                new TextBlock
                {
                    Text = words.Why,
                    Style = AgResources.Style("AgBody"),
                    TextWrapping = TextWrapping.Wrap,
                },
                new TextBlock
                {
                    Text = words.What,
                    Style = AgResources.Style("AgHelp"),
                    TextWrapping = TextWrapping.Wrap,
                },
                password,
                error,
            },
        };

        // The primary button starts off, so an empty box cannot be submitted until the
        // PasswordChanged handler turns it on.
        var dialog = new ContentDialog
        {
            XamlRoot = xamlRoot,
            Style = AgResources.Style("AgContentDialogStyle"),
            Title = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                Children =
                {
                    AgResources.Icon("\uE72E", 20, "AgGoldInkBrush"),
                    new TextBlock
                    {
                        Text = words.Title,
                        Style = AgResources.Style("AgDialogTitle"),
                    },
                },
            },
            Content = content,
            PrimaryButtonText = words.Go,
            PrimaryButtonStyle = AgResources.ButtonStyle(AgButtonKind.Gold),
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
            IsPrimaryButtonEnabled = false,
        };
        AutomationProperties.SetAutomationId(dialog, words.Id);
        // The go and cancel ids follow the same pattern, for example "dlg-report-preview-pw-go"
        // and "dlg-report-preview-pw-cancel".
        DialogGate.NameButtons(dialog, words.Id + "-go", words.Id + "-cancel");

        // Runs on every change, with the parent and feedback arguments held fixed, so only the
        // master password text decides whether the primary button is on.
        password.PasswordChanged += (_, _) =>
            dialog.IsPrimaryButtonEnabled = UnlockEntry.CanSubmit(
                parentPresent: false, feedbackInFlight: false, feedback: null,
                masterPw: password.Password);
        // Focus is moved once the dialog is showing, so the user can type straight away.
        dialog.Opened += (_, _) => password.Focus(FocusState.Programmatic);

        // The caller's token is handed on with the dialog to DialogGate.
        ContentDialogResult result = await DialogGate.ShowAsync(dialog, cancellationToken);
        // The password is read before the box is cleared, because the next line empties it.
        string? entered = result == ContentDialogResult.Primary ? password.Password : null;
        // Clearing the box means the password is not left in the control after the dialog has
        // closed.
        password.Password = string.Empty;
        return entered;
    }

    /// <summary>
    /// Per-prompt wording plus Id, the base of every automation id the dialog sets.
    /// </summary>
    private sealed record Words(
        string Id, string Title, string BlockLabel, string BlockBody, string Why, string What, string Go);
}
