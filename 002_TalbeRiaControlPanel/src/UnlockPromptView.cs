/*
 * Turns an unlock prompt into one of several content dialogs and returns an UnlockScript that says
 * what the person did. CollectAsync builds a view from the prompt, the current UTC time and the
 * local time zone. Build then lays out a shared content panel, and a kind-specific method finds
 * controls in that panel by type or Tag and wires their events. When the prompt carries an Attempt
 * callback, the password and partner forms run it inside the primary-button click, keep the dialog
 * open on a recoverable failure and otherwise keep the result. The form methods cast the panel and
 * its Tag to the shapes Build made, so Build must run first with a matching view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using TalbeRia.ControlPanel.Controls;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Shows the unlock dialogs. A waiting dialog counts down with a bar under the
/// text. A ready dialog asks for a confirmation. A partner dialog sends a 6-digit
/// code and then asks for it. A password dialog asks for the master password and
/// respects a lockout. Every dialog and button carries an automation id.
/// </summary>
public sealed class UnlockPromptView : IUnlockPrompt
{
    /// <summary>
    /// Only the window's content is used here, to reach the XamlRoot that every dialog is attached
    /// to.
    /// </summary>
    private readonly Window _window;

    /// <summary>
    /// A null window is rejected at construction, so CollectAsync can use the field without
    /// checking it.
    /// </summary>
    public UnlockPromptView(Window window)
        => _window = window ?? throw new ArgumentNullException(nameof(window));

    public async Task<UnlockScript> CollectAsync(UnlockPrompt prompt, CancellationToken cancellationToken)
    {
        // If the window has no content yet, or the content has no XamlRoot, no dialog can be shown
        // and the method returns Abandon without opening anything.
        ArgumentNullException.ThrowIfNull(prompt);
        var root = _window.Content?.XamlRoot;
        if (root is null)
            return new UnlockScript { Abandon = true };

        // The view depends on the current instant and the local zone, so the same prompt can read
        // differently depending on when and where it is shown.
        var view = UnlockDialogView.From(prompt, DateTimeOffset.UtcNow, TimeZoneInfo.Local);
        var dialog = Build(root, view, "dlg-" + IdStem(view.Kind));
        switch (view.Kind)
        {
            case UnlockDialogKind.Waiting:
                return await WaitingAsync(dialog, prompt, cancellationToken).ConfigureAwait(true);
            case UnlockDialogKind.Ready:
                // Only the primary button counts as confirmation; closing the dialog or any other
                // result becomes Abandon.
                return await DialogGate.ShowAsync(dialog, cancellationToken).ConfigureAwait(true) == ContentDialogResult.Primary
                    ? new UnlockScript { PressedActivate = true }
                    : new UnlockScript { Abandon = true };
            case UnlockDialogKind.Partner:
                return await PartnerAsync(dialog, view, prompt, cancellationToken).ConfigureAwait(true);
            // These two kinds only inform: whatever button closes the dialog, the outcome is
            // Abandon.
            case UnlockDialogKind.NoPassword:
            case UnlockDialogKind.NoPartner:
                await DialogGate.ShowAsync(dialog, cancellationToken).ConfigureAwait(true);
                return new UnlockScript { Abandon = true };
            default:
                // Every remaining kind, including Request and Youth, goes
                // through the password form.
                return await PasswordAsync(dialog, view, prompt, cancellationToken).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// The stem becomes the dialog's automation id, such as "dlg-waiting". NoPassword, NoPartner and
    /// any other kind share "unlock".
    /// </summary>
    private static string IdStem(UnlockDialogKind kind) => kind switch
    {
        UnlockDialogKind.Request => "request",
        UnlockDialogKind.Waiting => "waiting",
        UnlockDialogKind.Ready => "ready",
        UnlockDialogKind.Partner => "partner",
        UnlockDialogKind.Youth => "youth",
        _ => "unlock",
    };

    // ---- the forms -----------------------------------------------------------

    private static async Task<UnlockScript> PasswordAsync(ContentDialog dialog, UnlockDialogView view,
        UnlockPrompt prompt, CancellationToken cancellationToken)
    {
        // These casts assume Build ran with AsksPassword set: the panel holds a PasswordBox and a
        // StackPanel tagged "pw-error", and the panel's Tag holds the lockout bar.
        var panel = (StackPanel)dialog.Content!;
        var password = panel.Children.OfType<PasswordBox>().First();
        var error = (StackPanel)panel.Children.First(child => child is StackPanel s && s.Tag is "pw-error");
        var errorText = error.Children.OfType<TextBlock>().First();
        var lockout = (UnlockLockoutBar)panel.Tag!;

        // The primary button is enabled only while no lockout runs and CanSubmit accepts the typed
        // password; Build's lockout callback applies the same rule, so the two must be changed
        // together.
        void Check() => dialog.IsPrimaryButtonEnabled = !lockout.IsLocked
            && UnlockEntry.CanSubmit(false, false, null, password.Password);
        void Message(string? message)
        {
            errorText.Text = message ?? string.Empty;
            error.Visibility = message is null ? Visibility.Collapsed : Visibility.Visible;
        }

        // Typing clears any earlier error line and rechecks whether the primary button may be
        // enabled.
        password.PasswordChanged += (_, _) => { Message(null); Check(); };
        dialog.Opened += (_, _) => password.Focus(FocusState.Programmatic);
        // The lockout is tied to the dialog's closing and then started with the time left taken
        // from the view; the final Check sets the button state before the dialog opens.
        lockout.StopWhenClosed(dialog);
        lockout.Set(view.LockoutLeftMs);
        Check();

        // Set by the click handler and read once the dialog has closed, so a successful attempt is
        // reported as Completed instead of being run again by the caller.
        UnlockResult? done = null;
        // Without an Attempt callback the primary button simply closes the dialog, and the typed
        // password is returned for the caller to use.
        if (prompt.Attempt is { } attempt)
        {
            dialog.PrimaryButtonClick += async (_, args) =>
            {
                // The deferral holds the dialog open while the attempt is awaited; the finally
                // block completes it on every path.
                var deferral = args.GetDeferral();
                try
                {
                    // The attempt gets CancellationToken.None, so it is not tied to the token that
                    // controls showing the dialog.
                    var result = await attempt(new UnlockScript
                    {
                        PressedActivate = true,
                        Password = password.Password ?? string.Empty,
                    }, CancellationToken.None);
                    switch (UnlockAttempt.Judge(result))
                    {
                        // On a wrong password the text is selected so retyping replaces it, and
                        // setting Cancel keeps the dialog open for another try.
                        case UnlockAttemptStep.WrongPassword:
                            Message("That master password is not right.");
                            password.Focus(FocusState.Programmatic);
                            password.SelectAll();
                            args.Cancel = true;
                            break;
                        case UnlockAttemptStep.LockedOut:
                            Message(null);
                            password.Password = string.Empty;
                            // The box is emptied and the lockout restarted; if the result gives no
                            // remaining time, 30,000 ms is used.
                            lockout.Set(result.LockoutRemainingMs ?? 30_000);
                            args.Cancel = true;
                            break;
                        // Any other step closes the dialog as Primary and keeps the result.
                        default:
                            done = result;
                            break;
                    }
                }
                finally { deferral.Complete(); }
            };
        }

        // Three outcomes: a non-primary close is Abandon; a primary close after an attempt returns
        // Completed; a primary close without Attempt returns the password, or an empty string if
        // it is null.
        return await DialogGate.ShowAsync(dialog, cancellationToken).ConfigureAwait(true) != ContentDialogResult.Primary
            ? new UnlockScript { Abandon = true }
            : done is { } finished
                ? new UnlockScript { Completed = finished }
                : new UnlockScript
                {
                    PressedActivate = true,
                    Password = password.Password ?? string.Empty,
                };
    }

    /// <summary>
    /// The partner confirms with a 6-digit code. The dialog first offers to send
    /// the code and shows the code box once it has been sent or the person says
    /// they already have one; the code is then checked on the primary button.
    /// </summary>
    private static async Task<UnlockScript> PartnerAsync(ContentDialog dialog, UnlockDialogView view,
        UnlockPrompt prompt, CancellationToken cancellationToken)
    {
        // The partner controls are added after whatever Build already put in the panel, so they
        // appear below the lead lines and steps.
        var panel = (StackPanel)dialog.Content!;
        var send = new Button { Style = AgResources.ButtonStyle(AgButtonKind.Secondary), HorizontalAlignment = HorizontalAlignment.Left };
        var label = new TextBlock { Text = CustomerCopy.UnlockPartnerSend(view.PartnerName), VerticalAlignment = VerticalAlignment.Center };
        var sendRing = new ProgressRing { Width = 16, Height = 16, IsActive = false, Visibility = Visibility.Collapsed };
        send.Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children = { AgResources.Icon("\uE715", 14, "AgTextStrongBrush"), label, sendRing },
        };
        AutomationProperties.SetAutomationId(send, "dlg-partner-send");
        var @where = new TextBlock
        {
            Text = CustomerCopy.UnlockPartnerWhere(view.PartnerName, view.PartnerMasked),
            Style = AgResources.Style("AgHelp"),
        };
        var have = new Button { Content = "I already have a code", Style = AgResources.ButtonStyle(AgButtonKind.Quiet), HorizontalAlignment = HorizontalAlignment.Left };
        AutomationProperties.SetAutomationId(have, "dlg-partner-have");
        var notice = new InfoBar
        {
            Severity = InfoBarSeverity.Error,
            IsOpen = false,
            IsClosable = false,
            Visibility = Visibility.Collapsed,
        };
        AutomationProperties.SetAutomationId(notice, "dlg-partner-notice");
        var sent = new InfoBar { Severity = InfoBarSeverity.Success, IsOpen = false, IsClosable = false, Visibility = Visibility.Collapsed };
        AutomationProperties.SetAutomationId(sent, "dlg-partner-sent");
        var code = new TextBox
        {
            Header = new TextBlock { Text = "6-digit code", Style = AgResources.Style("AgBody") },
            PlaceholderText = "000000",
            MaxLength = 6,
            InputScope = new InputScope { Names = { new InputScopeName(InputScopeNameValue.Number) } },
            FontFamily = (FontFamily)Application.Current.Resources["AgFontMono"],
            CharacterSpacing = 300,
        };
        AutomationProperties.SetAutomationId(code, "dlg-partner-code");
        var again = new Button { Style = AgResources.ButtonStyle(AgButtonKind.Quiet), HorizontalAlignment = HorizontalAlignment.Left };
        AutomationProperties.SetAutomationId(again, "dlg-partner-again");
        var codeError = new TextBlock
        {
            Style = AgResources.Style("AgHelp"),
            Foreground = Themes.Brushes.Get("AgDangerInkBrush"),
            Visibility = Visibility.Collapsed,
        };
        AutomationProperties.SetAutomationId(codeError, "dlg-partner-code-error");
        // The code entry step appears once either flag is true: mailed after a send succeeds,
        // haveCode after the person says a code is already at hand.
        var mailed = false;
        var haveCode = false;
        void Show()
        {
            var code_ready = mailed || haveCode;
            send.Visibility = @where.Visibility = have.Visibility = code_ready ? Visibility.Collapsed : Visibility.Visible;
            sent.Visibility = mailed ? Visibility.Visible : Visibility.Collapsed;
            code.Visibility = again.Visibility = code_ready ? Visibility.Visible : Visibility.Collapsed;
            again.Content = mailed ? "Send the code again" : CustomerCopy.UnlockPartnerSend(view.PartnerName);
            Check();
        }
        // The primary button depends on whether the code step is reached and on the code text; no
        // password is involved here.
        void Check()
            => dialog.IsPrimaryButtonEnabled = UnlockEntry.CanSubmit(true, mailed || haveCode, code.Text, null);
        async System.Threading.Tasks.Task SendAsync()
        {
            // Both send buttons are disabled while a send runs, so a second click cannot start an
            // overlapping send, and the ring shows progress.
            send.IsEnabled = again.IsEnabled = false;
            sendRing.Visibility = Visibility.Visible;
            sendRing.IsActive = true;
            notice.IsOpen = false;
            notice.Visibility = Visibility.Collapsed;
            Reason? problem;
            try
            {
                // A prompt without SendCode counts as a failed send, and so does any exception
                // other than OutOfMemoryException.
                problem = prompt.SendCode is null ? Reason.UnlockCodeNotSent
                    : await prompt.SendCode(CancellationToken.None).ConfigureAwait(true);
            }
            catch (Exception exception) when (exception is not OutOfMemoryException)
            {
                problem = Reason.UnlockCodeNotSent;
            }
            sendRing.IsActive = false;
            sendRing.Visibility = Visibility.Collapsed;
            send.IsEnabled = again.IsEnabled = true;
            // A null reason means the code was sent; a reason opens the error notice and leaves
            // the person on the send step.
            if (problem is { } reason)
            {
                notice.Message = CustomerCopy.CodeNotSent(reason);
                notice.Visibility = Visibility.Visible;
                notice.IsOpen = true;
            }
            else
            {
                mailed = true;
                sent.Message = CustomerCopy.UnlockPartnerSent(view.PartnerName, view.PartnerMasked, DateTimeOffset.UtcNow);
                sent.IsOpen = true;
                Show();
                code.Focus(FocusState.Programmatic);
            }
        }
        send.Click += async (_, _) => await SendAsync();
        again.Click += async (_, _) => await SendAsync();
        have.Click += (_, _) => { haveCode = true; Show(); code.Focus(FocusState.Programmatic); };
        code.TextChanged += (_, _) => Check();
        // Order sets layout: the error notice sits on top, then the send step, then the success
        // bar and the code entry.
        foreach (UIElement child in new UIElement[] { notice, send, @where, have, sent, code, again })
            panel.Children.Add(child);
        // The code error is placed directly below the code box, so it appears above the send-again
        // button.
        panel.Children.Insert(panel.Children.IndexOf(code) + 1, codeError);
        // This second TextChanged handler runs alongside Check and hides a stale code error as
        // soon as the text changes.
        code.TextChanged += (_, _) => codeError.Visibility = Visibility.Collapsed;

        UnlockResult? done = null;
        if (prompt.Attempt is { } attempt)
        {
            dialog.PrimaryButtonClick += async (_, args) =>
            {
                var deferral = args.GetDeferral();
                try
                {
                    var result = await attempt(new UnlockScript
                    {
                        PressedActivate = true,
                        CodeSent = true,
                        Code = code.Text?.Trim() ?? string.Empty,
                    }, CancellationToken.None);
                    var step = UnlockAttempt.Judge(result);
                    switch (step)
                    {
                        // A wrong code shows the message under the box and keeps the dialog open
                        // for another try.
                        case UnlockAttemptStep.WrongCode:
                            codeError.Text = UnlockAttempt.CodeMessage(step)!;
                            codeError.Visibility = Visibility.Visible;
                            code.Focus(FocusState.Programmatic);
                            args.Cancel = true;
                            break;
                        case UnlockAttemptStep.CodeCancelled:
                            // A cancelled code resets both flags and empties the box, so the
                            // dialog goes back to the send step and shows the message in the error
                            // notice.
                            mailed = haveCode = false;
                            code.Text = string.Empty;
                            sent.IsOpen = false;
                            notice.Message = UnlockAttempt.CodeMessage(step)!;
                            notice.Visibility = Visibility.Visible;
                            notice.IsOpen = true;
                            Show();
                            args.Cancel = true;
                            break;
                        // Any other step closes the dialog as Primary and keeps the result.
                        default:
                            done = result;
                            break;
                    }
                }
                finally { deferral.Complete(); }
            };
        }
        // Called after all wiring so the first layout and the primary button match both flags
        // being false.
        Show();

        // Same three outcomes as the password form, with the trimmed code in place of a password
        // when no Attempt callback exists.
        return await DialogGate.ShowAsync(dialog, cancellationToken).ConfigureAwait(true) != ContentDialogResult.Primary
            ? new UnlockScript { Abandon = true }
            : done is { } finished
                ? new UnlockScript { Completed = finished }
                : new UnlockScript
                {
                    PressedActivate = true,
                    CodeSent = true,
                    Code = code.Text?.Trim() ?? string.Empty,
                };
    }

    private static async Task<UnlockScript> WaitingAsync(ContentDialog dialog, UnlockPrompt prompt,
        CancellationToken cancellationToken)
    {
        // Only the first TextBlock tagged "lead" is reworded each tick, although Build tags every
        // lead line.
        var panel = (StackPanel)dialog.Content!;
        var lead = (TextBlock)panel.Children.First(child => child is TextBlock t && t.Tag is "lead");
        var bar = (ProgressBar)panel.Children.First(child => child is ProgressBar);
        // The opening instant is fixed once from the remaining wait, so later ticks count down
        // against this one instant.
        var total = prompt.Status?.DelayMs ?? 0;
        var opens = DateTimeOffset.UtcNow.AddMilliseconds(prompt.Status?.UnlockWait?.RemainingMs ?? 0);

        // A one-second tick rewords the sentence and fills the bar.
        var tick = new Microsoft.UI.Xaml.DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        var cancelled = false;
        void Tick(object? sender, object e)
        {
            // Time left stops at zero once the opening instant has passed.
            var left = (ulong)Math.Max(0, (opens - DateTimeOffset.UtcNow).TotalMilliseconds);
            lead.Text = CustomerCopy.UnlockWaitingBody(opens, left);
            // Example: with a total of 60,000 ms and 15,000 ms left, the bar shows 0.75; a total
            // of zero shows a full bar.
            bar.Value = total == 0 ? 1 : Math.Clamp(1 - left / (double)total, 0, 1);
        }
        tick.Tick += Tick;
        // The cancel link exists only if Build added it for a cancellable request; clicking it
        // records the choice and hides the dialog.
        if (panel.Children.OfType<HyperlinkButton>().FirstOrDefault() is { } cancel)
            cancel.Click += (_, _) => { cancelled = true; dialog.Hide(); };
        // The first tick fires after one second; until then the bar shows the WaitProgress Build
        // set.
        tick.Start();
        // The timer is stopped in finally, so it also stops if showing the dialog throws or is
        // cancelled.
        try { await DialogGate.ShowAsync(dialog, cancellationToken).ConfigureAwait(true); }
        finally { tick.Stop(); }
        // Only the cancel link yields CancelWait; every other way of closing becomes Abandon.
        return cancelled ? new UnlockScript { CancelWait = true } : new UnlockScript { Abandon = true };
    }

    // ---- building ------------------------------------------------------------

    private static ContentDialog Build(XamlRoot root, UnlockDialogView view, string id)
    {
        // The order of children fixes the layout and what the form methods later find by type and
        // Tag.
        var content = new StackPanel { Spacing = 14 };
        if (view.HasChange)
            content.Children.Add(ChangeBlock(view));
        foreach (var line in view.Lead)
            content.Children.Add(new TextBlock { Text = line, Style = AgResources.Style("AgBody"), Tag = "lead" });
        if (view.Steps.Count > 0)
            content.Children.Add(Steps(view.Steps));
        if (view.Kind == UnlockDialogKind.Waiting)
            content.Children.Add(new ProgressBar
            {
                Minimum = 0,
                Maximum = 1,
                Value = view.WaitProgress,
                Height = 4,
                MinHeight = 4,
                CornerRadius = new CornerRadius(2),
                Foreground = Themes.Brushes.Get("AgGoldBrush"),
                Background = Themes.Brushes.Get("AgLineBrush"),
            });
        foreach (var line in view.Foot)
            content.Children.Add(new TextBlock { Text = line, Style = AgResources.Style("AgHelp") });
        // Declared before the lockout bar so its callback can reach the dialog; a callback that
        // runs before the dialog exists only toggles the password box.
        ContentDialog? dialog = null;
        if (view.CanCancelRequest)
        {
            var cancel = new HyperlinkButton
            {
                Content = view.CancelRequestText,
                Padding = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Left,
                Tag = "cancel-request",
            };
            AutomationProperties.SetAutomationId(cancel, id + "-cancel");
            content.Children.Add(cancel);
        }

        // While the lockout runs, the password box and the primary button stay disabled.
        if (view.AsksPassword)
        {
            var password = new PasswordBox { Header = "Master password" };
            AutomationProperties.SetAutomationId(password, id + "-pw");
            var lockout = new UnlockLockoutBar(id + "-lockout", locked =>
            {
                password.IsEnabled = !locked;
                if (dialog is not null)
                    dialog.IsPrimaryButtonEnabled = !locked
                        && UnlockEntry.CanSubmit(false, false, null, password.Password);
            });
            var errorText = new TextBlock { Style = AgResources.Style("AgHelp"), Foreground = Themes.Brushes.Get("AgDangerInkBrush"), VerticalAlignment = VerticalAlignment.Center };
            var error = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Visibility = Visibility.Collapsed,
                Tag = "pw-error",
                Children = { AgResources.Icon("\uEA39", 13, "AgDangerInkBrush"), errorText },
            };
            AutomationProperties.SetAutomationId(error, id + "-pw-error");
            // The panel's Tag carries the lockout bar so PasswordAsync can get it back without a
            // field.
            content.Tag = lockout;
            content.Children.Add(lockout.Bar);
            content.Children.Add(password);
            content.Children.Add(error);
        }

        // With no primary text, the close button becomes the default button, so Enter closes the
        // dialog.
        dialog = new ContentDialog
        {
            XamlRoot = root,
            Style = AgResources.Style("AgContentDialogStyle"),
            Title = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                Children =
                {
                    AgResources.Icon(AgResources.GlyphFor(view.Glyph), 20, "AgGoldInkBrush"),
                    new TextBlock { Text = view.Title, Style = AgResources.Style("AgDialogTitle"), VerticalAlignment = VerticalAlignment.Center },
                },
            },
            Content = content,
            PrimaryButtonText = view.PrimaryText,
            CloseButtonText = view.CloseText,
            DefaultButton = view.PrimaryText.Length == 0 ? ContentDialogButton.Close : ContentDialogButton.Primary,
        };
        // The dialog and its buttons get ids for UI automation.
        AutomationProperties.SetAutomationId(dialog, id);
        // Example with stem "dlg-ready": a dialog with primary text names its buttons
        // "dlg-ready-go" and "dlg-ready-cancel"; with no primary text the primary gets no id and
        // the close button gets "dlg-ready-ok".
        DialogGate.NameButtons(dialog,
            view.PrimaryText.Length == 0 ? null : id + "-go",
            id + (view.PrimaryText.Length == 0 ? "-ok" : "-cancel"));
        return dialog;
    }

    /// <summary>
    /// The eyebrow is uppercased with invariant rules, and the consequence line is added only when
    /// the view has one; the automation id is the same for every dialog kind.
    /// </summary>
    private static Border ChangeBlock(UnlockDialogView view)
    {
        var stack = new StackPanel
        {
            Spacing = 3,
            Children =
            {
                new TextBlock { Text = view.ChangeEyebrow.ToUpperInvariant(), Style = AgResources.Style("AgEyebrow") },
                new TextBlock { Text = view.ChangeLabel, Style = AgResources.Style("AgLabel") },
            },
        };
        if (view.HasConsequence)
            stack.Children.Add(new TextBlock { Text = view.ChangeConsequence, Style = AgResources.Style("AgHelp") });
        var border = new Border { Style = AgResources.Style("AgInset"), Child = stack };
        AutomationProperties.SetAutomationId(border, "dlg-change");
        return border;
    }

    /// <summary>
    /// Each step becomes a two-column grid: an auto-width number such as "1.", "2." counted from
    /// one, and the text filling the rest of the width.
    /// </summary>
    private static StackPanel Steps(IReadOnlyList<string> steps)
    {
        var list = new StackPanel { Spacing = 6 };
        for (var i = 0; i < steps.Count; i++)
        {
            var grid = new Grid { ColumnSpacing = 8 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var number = new TextBlock
            {
                Text = $"{i + 1}.",
                Style = AgResources.Style("AgMono"),
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Top,
                MinWidth = 18,
            };
            var text = new TextBlock { Text = steps[i], Style = AgResources.Style("AgBody") };
            Grid.SetColumn(text, 1);
            grid.Children.Add(number);
            grid.Children.Add(text);
            list.Children.Add(grid);
        }

        return list;
    }
}
