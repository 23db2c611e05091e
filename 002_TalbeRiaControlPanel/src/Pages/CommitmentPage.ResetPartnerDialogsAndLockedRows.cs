using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Windows.System;

namespace TalbeRia.ControlPanel.Pages;

public sealed partial class CommitmentPage : PanelPageBase
{
    #region Forgot the master password

    /// <summary>Reset a forgotten master password with a reset code.</summary>
    private async Task ShowForgotDialogAsync()
    {
        // The status is read once, when the dialog opens. The copy built from it and the support
        // button's choice below don't follow later changes while the dialog is up.
        var status = Model?.Reported;
        var form = NewDialog("dlg-forgot", "\uE715", "Reset your master password");
        var model = Model;
        if (form is null || model is null)
        {
            return;
        }

        form.Text(CustomerCopy.CmForgotWhere(status), false);
        form.Text(
            "A reset changes the password only. Every lock, delay and contract stays, and settings stay locked.",
            true);

        var notice = form.Bar("dlg-forgot-notice", InfoBarSeverity.Error);
        // The notice is both closed and collapsed, so it takes no room until a request reports
        // back.
        notice.IsOpen = false;
        notice.Visibility = Visibility.Collapsed;

        var send = new Button { HorizontalAlignment = HorizontalAlignment.Left };
        CommitmentParts.Style(send, CustomerCopy.CmForgotSend(status), AgButtonKind.Secondary, "\uE715");
        AutomationProperties.SetAutomationId(send, "dlg-forgot-send");

        var have = new Button
        {
            Content = "I already have a reset code",
            Style = AgResources.ButtonStyle(AgButtonKind.Quiet),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        AutomationProperties.SetAutomationId(have, "dlg-forgot-have");

        form.Add(send);
        form.Add(have);

        // The code step, hidden until it is needed.
        var sent = form.Bar("dlg-forgot-sent", InfoBarSeverity.Success);
        sent.IsOpen = false;
        sent.Visibility = Visibility.Collapsed;

        var code = form.TextBox("dlg-forgot-code", "6-digit reset code", "000000", null, 6, true, true, false);
        var pw = form.Password("dlg-forgot-new", "New master password",
            "At least 4 characters. Pick one you will remember: TalbeRia can't show it to you later.", false);
        var pw2 = form.Password("dlg-forgot-new2", "Type it again", null, true);

        var again = new Button
        {
            Style = AgResources.ButtonStyle(AgButtonKind.Quiet),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        AutomationProperties.SetAutomationId(again, "dlg-forgot-again");
        form.Add(again);

        // Shown on the code step, for a user who never gets the code.
        var support = new Button
        {
            Content = "Can't get the code? Contact support",
            Style = AgResources.ButtonStyle(AgButtonKind.Quiet),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        AutomationProperties.SetAutomationId(support, "dlg-forgot-support");
        form.Add(support);

        form.Buttons("Reset password", AgButtonKind.Primary, "Cancel", false, null);

        var codeStep = false;
        var mailed = false;
        void ShowStep()
        {
            // This latches. The first call made with codeStep set turns mailed on, and it stays on
            // for the life of the dialog. The hint line and the again button then keep the "sent"
            // wording.
            mailed = mailed || codeStep;
            send.Visibility = codeStep ? Visibility.Collapsed : Visibility.Visible;
            have.Visibility = codeStep ? Visibility.Collapsed : Visibility.Visible;
            sent.Visibility = codeStep ? Visibility.Visible : Visibility.Collapsed;
            code.Host.Visibility = codeStep ? Visibility.Visible : Visibility.Collapsed;
            pw.Host.Visibility = codeStep ? Visibility.Visible : Visibility.Collapsed;
            pw2.Host.Visibility = codeStep ? Visibility.Visible : Visibility.Collapsed;
            support.Visibility = codeStep ? Visibility.Visible : Visibility.Collapsed;
            sent.Message = mailed
                ? "The code is on its way. Enter it here, with the new password."
                : "Enter the code from the email, with the new password.";
            again.Content = mailed ? "Send another code" : "I already have a code";
        }

        send.Click += async (s, e) =>
        {
            // The button is disabled while the request runs, so a second click can't ask for a
            // second code. The finally block turns it back on even if the request throws.
            send.IsEnabled = false;
            try
            {
                // A code that went out moves the dialog to the code step. Otherwise the first step
                // stays and the notice says why, in the model's words.
                if (await model.RequestResetCodeAsync(CancellationToken.None))
                {
                    codeStep = true;
                    ShowStep();
                }
                else
                {
                    notice.Message = model.Views.Commitment.Notice;
                    notice.Severity = InfoBarSeverity.Error;
                    notice.Visibility = Visibility.Visible;
                    notice.IsOpen = true;
                }
            }
            finally
            {
                send.IsEnabled = true;
            }
        };

        support.Click += async (s, e) =>
        {
            support.IsEnabled = false;
            try
            {
                // This form closes before the support dialog opens: the gate shows one dialog at a
                // time, so the support dialog would otherwise wait for this one.
                form.Close();

                // This is awaited, so the support button stays disabled until the support dialog
                // has closed.
                await ShowSupportDialogAsync();
            }
            finally
            {
                support.IsEnabled = true;
            }
        };

        // The "I already have a code" path goes straight to the code step.
        have.Click += (s, e) =>
        {
            codeStep = true;
            ShowStep();
        };

        again.Click += async (s, e) =>
        {
            again.IsEnabled = false;
            // A stale notice from an earlier attempt is hidden before asking again.
            notice.IsOpen = false;
            notice.Visibility = Visibility.Collapsed;
            try
            {
                if (await model.RequestResetCodeAsync(CancellationToken.None))
                {
                    codeStep = true;
                    ShowStep();
                    // A new code replaces the old one, so the box is emptied only when the dialog
                    // is on the code step.
                    code.Text = string.Empty;
                }
                else
                {
                    notice.Message = model.Views.Commitment.Notice;
                    notice.Severity = InfoBarSeverity.Error;
                    notice.Visibility = Visibility.Visible;
                    notice.IsOpen = true;
                }
            }
            finally
            {
                again.IsEnabled = true;
            }
        };

        form.Submit = async () =>
        {
            // The primary button does two jobs. On the first step it only asks for a code, and it
            // never closes the dialog.
            if (!codeStep)
            {
                // Still on the first step: the primary button sends a code rather
                // than trying to set a password.
                if (await model.RequestResetCodeAsync(CancellationToken.None))
                {
                    codeStep = true;
                    ShowStep();
                }
                else
                {
                    notice.Message = model.Views.Commitment.Notice;
                    notice.Severity = InfoBarSeverity.Informational;
                    notice.Visibility = Visibility.Visible;
                    notice.IsOpen = true;
                }
                return false;
            }

            // This returns true only when the password changed. Every other outcome leaves the
            // dialog open with its error.
            var result = await ActAsync(m => m.ResetPasswordAsync(
                CommitmentForms.Digits(code.Text), pw.Text, pw2.Text, CancellationToken.None));
            if (result.Applied)
            {
                return true;
            }
            // Wrong code and crossing the two new passwords both belong on the dialog that asked,
            // so the user fixes them without losing either. Each attempt replaces the last error.
            var mismatch = pw.Text != pw2.Text;
            pw2.SetError(mismatch ? model.Views.Commitment.Notice : null);
            code.SetError(mismatch ? null : model.Views.Commitment.Notice);
            return false;
        };

        // This runs before the dialog shows, so the code-step controls start collapsed and the
        // labels start with the not-yet-sent wording.
        ShowStep();
        await form.ShowAsync(null);
    }
    /// <summary>
    /// The support path: a one-time code from support lets the user set a new
    /// master password on this PC.
    /// </summary>
    private async Task ShowSupportDialogAsync()
    {
        // The support view is read once, and its texts stay fixed while the dialog is open.
        var support = view.Support;
        var form = NewDialog("dlg-support", "\uE192", "Locked out? Support can help");
        var model = Model;
        if (form is null || model is null)
        {
            return;
        }

        var intro = new StackPanel { Spacing = 14 };
        var steps = new StackPanel { Spacing = 6 };
        string[] body =
        [
            "Write to support@helpdesk.example, or start at helpdesk.example/help. Include this PC's support ID.",
            "Support checks that you own the account. This is done by a person, so allow a day or two.",
            "You get a one-time code that works only on this PC. Enter it here.",
        ];
        for (var i = 0; i < body.Length; i++)
        {
            var row = new Grid { ColumnSpacing = 8 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The number sits in an Auto column and the text in a Star column, so wrapped lines
            // stay aligned past the number.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var number = new TextBlock
            {
                Text = $"{i + 1}.",
                Style = AgResources.Style("AgMono"),
                FontSize = 14,
                MinWidth = 18,
                VerticalAlignment = VerticalAlignment.Top,
            };
            var text = new TextBlock { Text = body[i], Style = AgResources.Style("AgBody") };
            Grid.SetColumn(text, 1);
            row.Children.Add(number);
            row.Children.Add(text);
            steps.Children.Add(row);
        }

        intro.Children.Add(new TextBlock
        {
            Text = "If you can't get a reset code, support can issue a one-time code for this PC.",
            Style = AgResources.Style("AgBody"),
        });
        intro.Children.Add(steps);

        // This PC's support ID, shown only once it is known.
        if (support.HasId)
        {
            var idText = new TextBlock
            {
                Text = support.Id,
                Style = AgResources.Style("AgMono"),
                FontSize = 16,
                Foreground = Brushes.Get("AgTextStrongBrush"),
                VerticalAlignment = VerticalAlignment.Center,
            };
            AutomationProperties.SetAutomationId(idText, "dlg-support-id");

            var copy = new HyperlinkButton
            {
                Content = "Copy",
                Padding = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            AutomationProperties.SetAutomationId(copy, "dlg-support-copy");
            copy.Click += (s, e) =>
            {
                var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
                package.SetText(support.Id);
                Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
            };

            var idRow = new Grid();
            idRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            idRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(copy, 1);
            idRow.Children.Add(idText);
            idRow.Children.Add(copy);

            intro.Children.Add(new Border
            {
                Style = AgResources.Style("AgInset"),
                Child = new StackPanel
                {
                    Spacing = 3,
                    Children =
                    {
                        new TextBlock
                        {
                            // The invariant culture keeps the casing the same whatever the user's
                            // culture is.
                            Text = "This PC's support ID".ToUpperInvariant(),
                            Style = AgResources.Style("AgEyebrow"),
                        },
                        idRow,
                    },
                },
            });
        }

        intro.Children.Add(new TextBlock
        {
            Text = support.Note,
            Style = AgResources.Style("AgHelp"),
        });

        // Status lines, each shown only when it has something to say.
        foreach (var worth in new[]
        {
            support.TokenPending
                ? "A support code is waiting to be applied. TalbeRia keeps trying on its own."
                : string.Empty,
            support.LastUse,
            support.ReportsPending,
        })
        {
            if (worth.Length > 0)
            {
                intro.Children.Add(new TextBlock { Text = worth, Style = AgResources.Style("AgHelp") });
            }
        }

        var have = new Button
        {
            Content = "I have a support code",
            Style = AgResources.ButtonStyle(AgButtonKind.Secondary),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        AutomationProperties.SetAutomationId(have, "dlg-support-have");
        intro.Children.Add(have);

        var codeStep = new StackPanel { Spacing = 14, Visibility = Visibility.Collapsed };
        codeStep.Children.Add(new TextBlock
        {
            Text = "Paste the code from the support email. It works once, on this PC only.",
            Style = AgResources.Style("AgBody"),
        });
        var code = new TextBox { Header = "Support code", PlaceholderText = "AGS-XXXX-XXXX-XXXX" };
        AutomationProperties.SetAutomationId(code, "dlg-support-code");
        var codeError = new TextBlock
        {
            Style = AgResources.Style("AgHelp"),
            Foreground = Brushes.Get("AgDangerInkBrush"),
            Visibility = Visibility.Collapsed,
        };
        AutomationProperties.SetAutomationId(codeError, "dlg-support-code-error");
        codeStep.Children.Add(code);
        codeStep.Children.Add(codeError);

        codeStep.Children.Add(new TextBlock
        {
            Text = support.Recorded,
            Style = AgResources.Style("AgHelp"),
        });
        var stopWarning = new TextBlock
        {
            Text = support.StopWarning,
            Style = AgResources.Style("AgHelp"),
        };
        AutomationProperties.SetAutomationId(stopWarning, "dlg-support-stop-warning");
        codeStep.Children.Add(stopWarning);
        var back = new Button
        {
            Content = "Back",
            Style = AgResources.ButtonStyle(AgButtonKind.Quiet),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        AutomationProperties.SetAutomationId(back, "dlg-support-back");
        codeStep.Children.Add(back);

        var passwordStep = new StackPanel { Spacing = 14, Visibility = Visibility.Collapsed };
        var accepted = new InfoBar
        {
            Severity = InfoBarSeverity.Success,
            IsOpen = true,
            IsClosable = false,
            Message = "Code accepted. Set a new master password to finish.",
        };
        AutomationProperties.SetAutomationId(accepted, "dlg-support-ok");
        passwordStep.Children.Add(accepted);
        var pw = form.Password("dlg-support-new", "New master password",
            "At least 4 characters. Pick one you will remember: TalbeRia can't show it to you later.", false);
        var pw2 = form.Password("dlg-support-new2", "Type it again", null, true);

        // The boxes are built into the form body and moved into the password step
        // rather than rebuilt.
        form.Body.Children.Remove(pw.Host);
        form.Body.Children.Remove(pw2.Host);
        passwordStep.Children.Add(pw.Host);
        passwordStep.Children.Add(pw2.Host);
        passwordStep.Children.Add(new TextBlock
        {
            Text = "Only the password changes. Your tier, your delay and every lock stay as they are.",
            Style = AgResources.Style("AgHelp"),
        });

        // Only one of these three panes is visible at a time, and ShowStep decides which.
        form.Body.Children.Add(intro);
        form.Body.Children.Add(codeStep);
        form.Body.Children.Add(passwordStep);

        form.Buttons(string.Empty, AgButtonKind.Primary, "Close", true, "dlg-support-close");

        // One dialog walks three panes; each pane gives the dialog its own title.
        var step = "intro";
        var dialog = form.Dialog;
        void ShowStep(string name)
        {
            step = name;
            intro.Visibility = name == "intro" ? Visibility.Visible : Visibility.Collapsed;
            codeStep.Visibility = name == "code" ? Visibility.Visible : Visibility.Collapsed;
            passwordStep.Visibility = name == "password" ? Visibility.Visible : Visibility.Collapsed;
            var stageName = name switch
            {
                "code" => "Use support's code",
                "password" => "Set a new master password",
                _ => "Locked out? Support can help",
            };
            // Announce the page change even though focus stays put: without this a
            // screen-reader user is talking to controls that aren't the ones they
            // last used.
            AutomationProperties.SetName(dialog, stageName);
            // The title and the automation name are set together, so what is shown and what is
            // announced always match.
            dialog.Title = stageName;
            // The intro has its own "I have a support code" button; the code and password steps
            // each get the primary button that submits them.
            dialog.PrimaryButtonText = name switch { "code" => "Check code", "password" => "Set password", _ => string.Empty };
        }

        have.Click += (s, e) => ShowStep("code");
        back.Click += (s, e) =>
        {
            ShowStep("intro");
            // Going back clears both the error and the code, so the next visit starts empty.
            codeError.Visibility = Visibility.Collapsed;
            code.Text = string.Empty;
        };
        // Any edit hides the old rejection.
        code.TextChanged += (s, e) =>
        {
            // Clear the old message as soon as the user starts a new attempt.
            codeError.Visibility = Visibility.Collapsed;
        };
        code.KeyDown += (s, e) =>
        {
            if (e.Key == VirtualKey.Enter)
            {
                codeError.Visibility = Visibility.Collapsed;
            }
        };

        form.Submit = async () =>
        {
            if (step == "intro")
            {
                ShowStep("code");
                return false;
            }

            if (step == "code")
            {
                // No format check is made here. The service alone decides whether the code is
                // accepted.
                var checking = await model.RedeemSupportCodeAsync(CommitmentForms.NormalSupportCode(code.Text), CancellationToken.None);
                if (checking.Kind is null)
                {
                    // The service's reason is used when there is one; a missing one reads as an
                    // invalid code.
                    codeError.Text = CustomerCopy.ReasonText(checking.Reason ?? Reason.SupportCodeInvalid, model.Reported);
                    codeError.Visibility = Visibility.Visible;
                    return false;
                }

                // A stop code is done once applied; only a reset code asks for a new password.
                if (checking.Kind == SupportKind.Stop)
                {
                    return true;
                }

                ShowStep("password");
                // The pane that held focus has just collapsed, so focus moves to the first new
                // password box.
                pw.Box.Focus(FocusState.Programmatic);
                return false;
            }

            var saved = await ActAsync(m => m.FinishSupportResetAsync(pw.Text, pw2.Text, CancellationToken.None));
            // The dialog closes only when the password changed; the page notice says so.
            return saved.Applied;
        };

        ShowStep("intro");
        await form.ShowAsync(null);
    }

    #endregion

    #region Partner and hold

    /// <summary>
    /// Change the accountability partner to a new name and email address.
    /// </summary>
    private async Task ShowPartnerDialogAsync()
    {
        var staying = view.People.PartnerName;
        var change = NewDialog("dlg-partner-change", "\uE716", "Change your accountability partner");
        if (change is null)
        {
            return;
        }

        // The current partner's name is read once. It is used for the body text and for the label
        // of the keep button.
        change.Text(CustomerCopy.CmPartnerDialogBody(staying), false);
        var partnerName = change.TextBox("dlg-partner-name", "New partner's first name", null, null, 40, false, false, false);
        var partnerEmail = change.TextBox("dlg-partner-email", "New partner's email",
            "partner@example.com", null, 0, false, false, true);
        change.Text("Until then, unlock codes keep going to the partner you have now.", true);
        change.Buttons("Change partner", AgButtonKind.Primary, CustomerCopy.CmPartnerDialogKeep(staying), true,
            "dlg-partner-keep");

        change.Submit = async () =>
        {
            var outcome = await ActAsync(m => m.SavePartnerAsync(
                partnerName.Text, partnerEmail.Text, string.Empty, CancellationToken.None));
            // A refusal that belongs to a field keeps the dialog open with the words under it;
            // anything else closes it and the page notice says what happened.
            return outcome.Applied || !KeepOpen(outcome.Reason, null, partnerEmail, partnerName);
        };

        // Once the dialog is shown, focus goes to the name box.
        await change.ShowAsync(() => partnerName.Box.Focus(FocusState.Programmatic));
    }
    /// <summary>
    /// Confirm the partner already on record by entering the exact address that
    /// partner already has.
    /// </summary>
    private async Task ShowPartnerHintDialogAsync()
    {
        var identify = NewDialog("dlg-partner-hint", "\uE716", "Enter your partner's address");
        if (identify is null)
        {
            return;
        }

        identify.Text(view.People.Hint, false);
        var hintName = identify.TextBox("dlg-partner-hint-name", "Partner's first name", null, null, 40, false, false, false);
        var hintEmail = identify.TextBox("dlg-partner-hint-email", "Partner's email",
            "partner@example.com", null, 0, false, false, true);
        identify.Text(
            "Use the address your partner already gets codes at. TalbeRia checks it before anything changes, and a different address is refused.",
            true);
        identify.Buttons("Save address", AgButtonKind.Primary, "Cancel", true, "dlg-partner-hint-cancel");

        identify.Submit = async () =>
        {
            var known = await ActAsync(m => m.SavePartnerAsync(
                hintName.Text, hintEmail.Text, string.Empty, CancellationToken.None));
            // This uses the same pattern as the change dialog.
            return known.Applied || !KeepOpen(known.Reason, null, hintEmail, hintName);
        };

        await identify.ShowAsync(() => hintName.Box.Focus(FocusState.Programmatic));
    }
    /// <summary>
    /// Ask for a length and a unit, then ask the helper to arm the hold.
    /// </summary>
    private async Task ShowUlyssesDialogAsync()
    {
        // The view is built against the moment the dialog opens. It isn't recomputed while the
        // user chooses.
        var dialog = UlyssesDialogView.From(view.Ulysses, DateTimeOffset.Now);
        var chosen = await UlyssesLengthDialog.AskAsync(XamlRoot, dialog);
        // Null means the user cancelled, so nothing is armed.
        if (chosen is null)
        {
            return;
        }

        var (length, unit) = chosen.Value;
        // Arming goes through ActAsync. It passes the chosen length and unit and a confirm dialog
        // for this page.
        await ActAsync(m => m.ArmUlyssesAsync(length, unit,
            ConfirmDialog.For(this), CancellationToken.None), false);
    }

    #endregion

    #region Rendering

    /// <summary>The hold line and the note under it.</summary>
    private void RenderWhen()
    {
        // The line is written only when it changed, so an unchanged line isn't reassigned on every
        // render.
        if (WhenLine.Text != view.When)
        {
            WhenLine.Text = view.When;
        }
        BothNote.Visibility = Visible(view.BothNote);
    }
    #endregion

    #region Locked hours

    /// <summary>
    /// The Locked hours rows, built from the view.
    /// </summary>
    private void RenderLockedHours()
    {
        // This local hides the field of the same name for the rest of the method.
        var view = this.view.LockedHours;
        // This is set before the early return, so the Add button follows the view even when no row
        // changed.
        LockedAddButton.IsEnabled = view.AddEnabled;

        // Rebuilt only when a row changed.
        var rendered = string.Join('|', view.Rows.Select(row =>
            $"{row.Id}:{row.Text}:{row.RunningText}:{row.Badge?.Text}:{row.Badge?.Tip}:{row.CanEdit}"));
        if (rendered == shownLockedRows)
        {
            return;
        }
        shownLockedRows = rendered;

        // When anything changed, every row is rebuilt, not patched.
        LockedRows.Children.Clear();
        foreach (var row in view.Rows)
        {
            LockedRows.Children.Add(LockedRow(row));
        }
    }

    /// <summary>
    /// One row: the hours, a countdown while it runs, its badge, with Edit and Remove.
    /// </summary>
    /// <remarks>
    /// Edit is offered only when the row can be edited. When the row carries help
    /// text, it is shown under the row and also set as Remove's accessible help text.
    /// </remarks>
    private Grid LockedRow(LockedRowView row)
    {
        // Every id in the row derives from this prefix. Row 7 gives "cm-locked-7",
        // "cm-locked-7-until", "cm-locked-7-badge" and "cm-locked-7-help".
        var prefix = "cm-locked-" + row.Id;

        var text = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
        // The icon and the countdown appear only while the hold is running.
        if (row.Running)
        {
            text.Children.Add(AgResources.Icon("\uE72E", 12, "AgGoldInkBrush"));
        }
        text.Children.Add(new TextBlock
        {
            Text = row.Text,
            Style = AgResources.Style("AgBody"),
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
        });
        if (row.Running)
        {
            text.Children.Add(new CountdownChip(true, "\uE72E", prefix + "-until")
            {
                Text = row.RunningText,
            });
        }

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
        if (row.Badge is { } badge)
        {
            actions.Children.Add(new LockBadge(badge.Text, badge.Tip, false, prefix + "-badge"));
        }
        if (row.CanEdit)
        {
            var edit = new Button();
            CommitmentParts.Style(edit, "Edit", AgButtonKind.Secondary);
            AutomationProperties.SetAutomationId(edit, "cm-locked-edit-" + row.Id);
            // Adding the row's text makes each Edit and Remove button distinct to a screen reader
            // when there are many rows.
            AutomationProperties.SetName(edit, "Edit: " + row.Text);
            // The button is passed as the anchor, so a refusal appears beside the Edit button that
            // was clicked.
            edit.Click += (_, __) => OnLockedEdit(row, edit);
            actions.Children.Add(edit);
        }
        var remove = new Button();
        CommitmentParts.Style(remove, "Remove", AgButtonKind.DangerQuiet);
        AutomationProperties.SetAutomationId(remove, "cm-locked-remove-" + row.Id);
        AutomationProperties.SetName(remove, "Remove: " + row.Text);
        // Empty help is skipped, so Remove gets no blank help text.
        if (row.Help.Length > 0)
        {
            AutomationProperties.SetHelpText(remove, row.Help);
        }
        remove.Click += (_, __) => OnLockedRemove(row, remove);
        actions.Children.Add(remove);

        var labels = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center, Children = { text } };
        if (row.Help.Length > 0)
        {
            // The row's help text is also shown on screen as its own line.
            var why = new TextBlock
            {
                Text = row.Help,
                Style = AgResources.Style("AgHelp"),
                TextWrapping = TextWrapping.Wrap,
            };
            AutomationProperties.SetAutomationId(why, prefix + "-help");
            labels.Children.Add(why);
        }

        var grid = new Grid { ColumnSpacing = 12 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(actions, 1);
        grid.Children.Add(labels);
        grid.Children.Add(actions);
        // The whole row carries the bare prefix as its automation id.
        AutomationProperties.SetAutomationId(grid, prefix);
        return grid;
    }

    /// <summary>
    /// "+ Add" beside the heading: add a new hold, starting from an empty form.
    /// </summary>
    private void OnLockedAdd(object sender, RoutedEventArgs e) =>
        Run(ShowLockedHoursDialogAsync(new LockedHoursForm()));

    /// <summary>
    /// Edit one existing hold: the dialog opens with this hold's own schedule. When
    /// the schedule guard refuses the change, the refusal is shown next to the Edit
    /// button instead of opening the dialog.
    /// </summary>
    private void OnLockedEdit(LockedRowView row, FrameworkElement anchor)
    {
        var guard = Model?.GuardSchedule(row.Id);
        // The edit is refused only when a guard was returned and it disallows the change.
        if (guard is not null && !guard.Allowed)
        {
            RefuseLocked(anchor, guard);
            return;
        }
        // The dialog starts from this row's own schedule.
        Run(ShowLockedHoursDialogAsync(LockedHoursRules.FromDraft(row.Row)));
    }

    /// <summary>
    /// Remove one hold.
    /// </summary>
    private void OnLockedRemove(LockedRowView row, FrameworkElement anchor) => Run(RemoveLockedHoursAsync(row.Id, anchor));
    #endregion
}
