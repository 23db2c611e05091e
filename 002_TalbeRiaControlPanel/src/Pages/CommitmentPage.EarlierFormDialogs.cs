using System;
using System.Linq;
using System.Threading.Tasks;
using TalbeRia.ControlPanel.Core;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.ApplicationModel.DataTransfer;

namespace TalbeRia.ControlPanel.Pages;

public sealed partial class CommitmentPage : PanelPageBase
{
    private async Task<bool> FinishReset()
    {
        // Each call handles only the current step. Returning false keeps the dialog open, and
        // returning true lets it close.
        if (step == "code")
        {
            var problem = CommitmentForms.SupportCode(code.Text);
            if (problem is not null)
            {
                codeError.Text = problem;
                codeError.Visibility = Visible(true);
                code.Focus(FocusState.Programmatic);
                return false;
            }

            // The code is checked in its raw form but redeemed in its normalised form, so both
            // CommitmentForms helpers must accept the same input.
            var redeemed = await Model.RedeemSupportCodeAsync(CommitmentForms.NormalSupportCode(code.Text));
            // A password-kind code is not finished yet. The dialog stays open and moves to the
            // password step instead of closing.
            if (redeemed.Kind is SupportKind.Password)
            {
                ShowStep("password");
                pw.Focus();
                return false;
            }

            // When the result is Applied or Down, the dialog closes without showing an error.
            if (redeemed.Applied || redeemed.Down)
            {
                return true;
            }

            // A failure with no reason still gets a message, using the unknown-code text.
            codeError.Text = CustomerCopy.SupportCodeReasonText(redeemed.Reason ?? Reason.SupportCodeUnknown);
            codeError.Visibility = Visible(true);
            code.Focus(FocusState.Programmatic);
            return false;
        }

        if (step == "password")
        {
            pw.SetError(CommitmentForms.NewPassword(pw.Text));
            // The second field is only compared once the first is valid, so at most one password
            // error shows at a time.
            pw2.SetError(pw.HasError ? null : CommitmentForms.NewPasswordAgain(pw.Text, pw2.Text));
            if (pw.HasError || pw2.HasError)
            {
                (pw.HasError ? pw : pw2).Focus();
                return false;
            }

            var result = await ActAsync(m => m.FinishSupportResetAsync(pw.Text, pw2.Text));
            // Only a too-short password keeps the dialog open here. Any other result falls through
            // and closes it.
            if (!result.Applied && result.Reason is Reason.MasterPasswordTooShort) { pw.SetError("Use at least 4 characters."); pw.Focus(); return false; }
        }

        return true;
    }

    // The copy button puts the support id on the clipboard and then says so on its own label.
    private void CopySupportIdOnClick(HyperlinkButton copy)
    {
        copy.Click += (_, _) =>
        {
            var package = new DataPackage();
            package.SetText(support.Id);
            Clipboard.SetContent(package);
            copy.Content = "Copied";
        };
    }

    internal void ShowPartnerForm(bool add)
    {
        var partner = Model.Protection.Partner;
        // Adding always starts with empty fields, even when a partner exists. Changing copes with
        // having no partner at all.
        var name = new DialogField { Header = "Partner name", Text = add ? string.Empty : partner?.Name ?? string.Empty };
        var email = new DialogField { Header = "Email", Text = add ? string.Empty : partner?.Email ?? string.Empty, InputScope = InputScope.EmailSmtpAddress };
        Editor(add ? "Add a partner" : "Change your partner", null, new[] { name, email }, null, "Save", async () =>
        {
            name.SetError(CommitmentForms.Name(name.Text));
            email.SetError(CommitmentForms.Email(email.Text));
            if (name.HasError || email.HasError) { (name.HasError ? name : email).Focus(); return false; }
            // If StillOpen says no, the dialog closes without saving anything.
            if (!StillOpen()) return true;
            // Only the name is normalised. The email is sent exactly as typed.
            var result = await ActAsync(m => m.SavePartnerAsync(CommitmentForms.NormalName(name.Text), email.Text, string.Empty));
            // The dialog closes on success, or when KeepOpen says this reason should not hold it
            // open.
            return result.Applied || !KeepOpen(result.Reason, null, email, name);
        }, name.Focus);
    }

    // The fallback from the flow above: this Windows does not offer the window, so the partner's name and
    // email are typed here.
    internal void ShowPartnerAddressForm()
    {
        var name = new DialogField { Header = "Partner name", Text = string.Empty };
        var email = new DialogField { Header = "Email", Text = string.Empty, InputScope = InputScope.EmailSmtpAddress };
        var panel = new StackPanel { Spacing = 10 };
        panel.Children.Add(CommitmentCopy.ExplainerText(CustomerCopy.PartnerAddressIntro));
        panel.Children.Add(CommitmentCopy.Calmtext(CustomerCopy.PartnerAddressNote));
        Editor("Add a partner", null, new[] { name, email }, panel, "Save", async () =>
        {
            name.SetError(CommitmentForms.Name(name.Text));
            email.SetError(CommitmentForms.Email(email.Text));
            if (name.HasError || email.HasError) { (name.HasError ? name : email).Focus(); return false; }
            if (!StillOpen()) return true;
            var result = await ActAsync(m => m.SavePartnerAsync(CommitmentForms.NormalName(name.Text), email.Text, string.Empty));
            return result.Applied || !KeepOpen(result.Reason, null, email, name);
        }, name.Focus);
    }

    // The days and the two times written into one LockedHoursForm. What gets built is checked here, and
    // the error reads under the choices, where the person is looking.
    private async Task<LockedHoursForm?> ChooseLockedHours(LockedHoursForm start)
    {
        using var form = new FormDialog("Choose a schedule", Presentation);
        var errors = new TextBlock { Text = string.Empty, TextWrapping = TextWrapping.Wrap, FontWeight = FontWeights.SemiBold, Visibility = Visibility.Collapsed };
        var days = new ToggleButton[7];
        for (var d = 0; d < 7; d++)
        {
            // Index d is the same day everywhere: the button label, start.Days[d] and the array
            // built in Read.
            days[d] = new ToggleButton { Content = CustomerCopy.LockedDayName(d), IsChecked = start.Days[d], MinWidth = 100, Margin = new Thickness(0, 5, 8, 5) };
        }
        var from = new TimePicker { Time = TimeSpan.FromMinutes(start.StartMinute), Header = "From" };
        var to = new TimePicker { Time = TimeSpan.FromMinutes(start.EndMinute), Header = "To" };
        LockedHoursForm? chosen = null;

        void ShowError(string? text)
        {
            errors.Text = text ?? string.Empty;
            errors.Visibility = Visible(text != null);
        }

        // `with` keeps every other field of start. Only the days and the two times are replaced.
        LockedHoursForm Read() => start with
        {
            Days = days.Select(button => button.IsChecked.GetValueOrDefault()).ToArray(),
            StartMinute = (int)from.Time.TotalMinutes,
            EndMinute = (int)to.Time.TotalMinutes,
        };

        Task<bool> Pick()
        {
            var picked = Read();
            var problems = LockedHoursRules.Check(picked);
            if (problems.Count > 0)
            {
                // All rule messages are shown at once, joined into one line, and the dialog stays
                // open.
                ShowError(string.Join(" ", problems));
                return Task.FromResult(false);
            }
            chosen = picked;
            return Task.FromResult(true);
        }

        form.Body(errors, new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { days[0], days[1], days[2], days[3], days[4], days[5], days[6], new StackPanel { Spacing = 8, Children = { from, to } } } }, new TextBlock { Text = CustomerCopy.LockedPauseHelp, TextWrapping = TextWrapping.Wrap, Foreground = (Microsoft.UI.Xaml.Media.Brush)Resources["TextFillColorSecondaryBrush"] });
        form.Primary("Use these hours", Pick);
        await form.ShowAsync(() => days[0].Focus(FocusState.Programmatic));
        // This stays null unless Pick succeeded, so closing the dialog any other way returns null.
        return chosen;
    }

    // Raising or lowering the tier from one dialog: everything typed is checked first, then the tier is
    // raised with what was typed, or lowered.
    private async Task<bool> SubmitTier(TierDialogView data, int to, DialogField? pw, DialogField? pw2, DialogField? name, DialogField? email, Func<PartnerMode> pickedMode)
    {
        var entry = new TierEntry
        {
            Password = pw?.Text ?? string.Empty,
            PasswordAgain = pw2?.Text ?? string.Empty,
            PartnerName = name?.Text ?? string.Empty,
            PartnerEmail = email?.Text ?? string.Empty,
            Mode = pickedMode(),
        };
        var errors = data.Check(entry);
        pw?.SetError(errors.Password);
        pw2?.SetError(errors.PasswordAgain);
        name?.SetError(errors.PartnerName);
        email?.SetError(errors.PartnerEmail);
        if (!errors.None)
        {
            // Focus goes to the first failing field in on-screen order.
            new[] { pw, pw2, name, email }.FirstOrDefault(field => field?.HasError ?? false)?.Focus();
            return false;
        }

        // Only lowering checks StillOpen first. Raising always goes ahead with what was typed.
        if (!data.Raising && !StillOpen()) return true;
        var result = data.Raising
            ? await ActAsync(m => m.RaiseTierAsync(to, entry), false)
            : await ActAsync(m => m.LowerTierAsync(to), false);
        return !KeepOpen(result.Reason, pw, email, name);
    }

    /// <summary>
    /// The password field wins. The name field is used only when there is no password field.
    /// </summary>
    private static void FocusTierField(DialogField? pw, DialogField? name) => (pw ?? name)?.Focus();

    private async Task ChangePassword()
    {
        using var form = new FormDialog("Change your master password", Presentation);
        var current = new DialogField { Header = "Current master password", Password = true };
        var pw = new DialogField { Header = "New master password", Password = true };
        var pw2 = new DialogField { Header = "Type it again", Password = true };
        var guard = new UnlockLockoutBar(this, Presentation);
        form.Body(current, guard.Panel, pw, pw2);

        async Task<bool> Submit()
        {
            pw.SetError(CommitmentForms.NewPassword(pw.Text));
            pw2.SetError(pw.HasError ? null : CommitmentForms.NewPasswordAgain(pw.Text, pw2.Text));
            // The current password is checked only after both new fields pass, so its error never
            // hides a mistake in the new password.
            current.SetError(pw.HasError || pw2.HasError ? null : CommitmentForms.CurrentPassword(current.Text));
            if (pw.HasError || pw2.HasError || current.HasError)
            {
                // Focus follows on-screen order, which differs from the order of the checks above.
                new[] { current, pw, pw2 }.FirstOrDefault(field => field.HasError)?.Focus();
                return false;
            }

            if (!StillOpen()) return true;
            var result = await ActAsync(m => m.ChangePasswordAsync(current.Text, pw.Text, pw2.Text), false);
            if (result.Applied) return true;

            // Only a wrong current password counts as a bad guess: the lockout prevents walking guessed
            // passwords through the account and must never punish changing the password normally.
            if (result.Reason is not (Reason.MasterPasswordInvalid or Reason.MasterPasswordLocked)) return !KeepOpen(result.Reason, pw);

            // The lockout state is refreshed after each bad guess. The error is shown only while
            // the account is not yet locked, because the guard explains the locked case.
            guard.Set(LockoutNow());
            if (!guard.IsLocked) { current.SetError("That master password is not right."); current.Focus(); }
            return false;
        }

        form.Primary("Save", Submit, 2);

        // The guard is the only way out while the account is locked: even the new password fields wait,
        // which removes the contradiction of two warnings pointing different ways.
        void Render(bool isLocked)
        {
            current.Enable(!isLocked);
            pw.Enable(!isLocked);
            pw2.Enable(!isLocked);
            form.PrimaryEnabled = !isLocked;
        }

        // The fields start enabled or disabled to match the lockout in force when the dialog
        // opens.
        Render(guard.IsLocked);
        await form.ShowAsync(() => { if (!guard.IsLocked) current.Focus(); });
    }

    // A code is sent by email, or the person already has one; either way the code and the new password
    // are typed on the same sheet.
    private async Task Forgot()
    {
        using var form = new FormDialog("Forgot the password", Presentation);
        var send = form.Button("Send a code", ToolkitButtonStyle.Secondary);
        var have = form.Button("I have my code", ToolkitButtonStyle.Secondary);
        var codeStep = false;
        var code = new DialogField { Header = CustomerCopy.CmForgotCodeHeader, InputScope = InputScope.Number, MaxLength = 8, Width = 200 };
        var pw = new DialogField { Header = "New master password", Password = true };
        var pw2 = new DialogField { Header = "Type it again", Password = true };
        var again = form.Button(CustomerCopy.CmForgotSend(Model.OpenSupport), ToolkitButtonStyle.ReviveStandard);
        var sent = new InfoBar { IsClosable = false, IsOpen = false, Visibility = Visibility.Collapsed };
        var notice = new InfoBar { IsClosable = false, IsOpen = false, Visibility = Visibility.Collapsed };
        var mailed = false;
        var link = new HyperlinkButton { Content = CustomerCopy.CmForgotLink };
        // This form closes before the support dialog opens, because WinUI allows only one
        // ContentDialog open at a time.
        link.Click += (_, _) => { form.Close(); PanelPageBase.Run(ShowSupportDialogAsync()); };
        form.Body(CommitmentCopy.ExplainerText(CustomerCopy.CmForgotIntro), notice, send, have, sent, code, pw, pw2, again, link);

        void Render()
        {
            send.Visibility = have.Visibility = codeStep ? Visibility.Collapsed : Visibility.Visible;
            code.Host.Visibility = pw.Host.Visibility = again.Visibility = pw2.Host.Visibility = codeStep ? Visibility.Visible : Visibility.Collapsed;
            sent.Visibility = codeStep && mailed ? Visibility.Visible : Visibility.Collapsed;
            sent.IsOpen = codeStep && mailed;
            again.Content = mailed ? "Send the code again" : CustomerCopy.CmForgotSend(Model.OpenSupport);
            // Save is only possible once the code step is showing.
            form.PrimaryEnabled = codeStep;
        }

        async Task Send()
        {
            // Both send buttons are disabled during the request so the code cannot be requested
            // twice at once. They are enabled again whatever the result.
            send.IsEnabled = again.IsEnabled = false;
            notice.IsOpen = false;
            notice.Visibility = Visibility.Collapsed;
            var ok = await Model.RequestResetCodeAsync();
            send.IsEnabled = again.IsEnabled = true;
            // On failure the person stays on the choice step, and the model's notice is shown
            // above the buttons.
            if (!ok) { notice.Message = Model.Views.Commitment.Notice; notice.Visibility = Visibility.Visible; notice.IsOpen = true; return; }
            Model.NoteCommitment(string.Empty);
            mailed = true;
            codeStep = true;
            sent.Message = CustomerCopy.CmForgotSent(Model.Reported, DateTimeOffset.Now);
            Render();
            code.Focus();
        }

        // The code and the new password typed on this sheet reset the password.
        async Task<bool> Reset()
        {
            code.SetError(CommitmentForms.ResetCode(code.Text));
            pw.SetError(CommitmentForms.NewPassword(pw.Text));
            pw2.SetError(pw.HasError ? null : CommitmentForms.NewPasswordAgain(pw.Text, pw2.Text));
            if (code.HasError || pw.HasError || pw2.HasError) { new[] { code, pw, pw2 }.First(field => field.HasError).Focus(); return false; }
            var result = await ActAsync(m => m.ResetPasswordAsync(CommitmentForms.Digits(code.Text), pw.Text, pw2.Text), false);
            if (result.Applied) return true;
            notice.Message = Model.Views.Commitment.Notice; notice.Visibility = Visibility.Visible; notice.IsOpen = true;
            return false;
        }

        form.Primary("Save", Reset, 2);
        send.Click += async (_, _) => await Send();
        again.Click += async (_, _) => await Send();
        have.Click += (_, _) => { codeStep = true; Render(); code.Focus(); };
        Render();
        await form.RunAsync();
    }
}
