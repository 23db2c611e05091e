/*
 * Runs a three-step password reset on one FormDialog. The Ask step offers to email a reset code.
 * The Code step takes that code and a new password typed twice. The Support step takes a one-time
 * support code. The constructor builds every control once and wires the clicks, Show switches the
 * layout between steps, and the dialog's primary button calls SubmitAsync, which sends the current
 * step to ResetAsync or RedeemAsync. Field-level problems go on the fields themselves, while send
 * and service failures go to the notice bar.
 */
namespace TalbeRia.ControlPanel;

using System;
using System.Linq;
using System.Threading.Tasks;
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Pages;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

/// How a parent gets back in after forgetting their master password: ask for
/// a reset code by email, type it with a new password, and every lock, delay
/// and contract stays where it was. A parent who cannot get the email can
/// enter a one-time support code instead.
internal sealed class LockScreenForgot
{
    /// <summary>
    /// Passed to FormDialog as the dialog's id; every child control id below starts with the same
    /// prefix.
    /// </summary>
    private const string Id = "dlg-forgot";

    /// <summary>
    /// The current step decides both the layout and which submit path runs.
    /// </summary>
    private enum Step
    {
        Ask,
        Code,
        Support,
    }

    private readonly PanelModel model;
    private readonly FormDialog form;
    private readonly InfoBar notice;
    private readonly Button send;
    private readonly Button have;
    private readonly InfoBar sent;
    private readonly DialogField code;
    private readonly DialogField password;
    private readonly DialogField again;
    private readonly Button resend;
    private readonly Button support;
    private readonly DialogField supportCode;
    /// <summary>
    /// Written only by Show, so SubmitAsync always follows what is on screen.
    /// </summary>
    private Step step;
    /// <summary>
    /// True once a code was actually emailed, and cleared when the service says the code is spent.
    /// Show reads it to decide on the sent banner and the resend wording.
    /// </summary>
    private bool mailed;

    public LockScreenForgot(XamlRoot root, PanelModel model)
    {
        this.model = model;
        var service = model.Reported;
        this.form = new FormDialog(root, Id, "\uE715", "Reset your master password");
        this.form.Text(CustomerCopy.CmForgotWhere(service), help: true);
        this.form.Text(
            "A reset changes the password only. Every lock, delay and contract stays, and settings stay locked.");
        // Starts collapsed. Say opens it for failures, and SendAsync hides it again before each
        // new request.
        this.notice = Hidden(this.form.Bar("dlg-forgot-notice", InfoBarSeverity.Error));
        this.send = this.form.Add(
            Link("dlg-forgot-send", CustomerCopy.CmForgotSend(service), AgButtonKind.Secondary));
        this.have = this.form.Add(
            Link("dlg-forgot-have", "I already have a reset code", AgButtonKind.Quiet));
        this.sent = Hidden(this.form.Bar("dlg-forgot-sent", InfoBarSeverity.Success));
        this.code = this.form.TextBox(
            "dlg-forgot-code",
            "6-digit reset code",
            "000000",
            null,
            6,
            true,
            true,
            false);
        this.password = this.form.Password(
            "dlg-forgot-new",
            "New master password",
            "At least 4 characters. Pick one you will remember: TalbeRia can't show it to you later.",
            false);
        this.again = this.form.Password("dlg-forgot-new2", "Type it again", null, true);
        this.resend = this.form.Add(
            Link("dlg-forgot-again", "Send the code again", AgButtonKind.Quiet));
        this.support = this.form.Add(Link(
            "dlg-forgot-support",
            "Can't get the code? Contact support",
            AgButtonKind.Quiet));
        this.supportCode = this.form.TextBox(
            "dlg-forgot-support-code",
            "Support code",
            "AGS-XXXX-XXXX-XXXX",
            "Paste the code from the support email. It works once, on this PC only.",
            0,
            false,
            false,
            true);
        // Show rewrites the primary label per step ("Check code" on the Support step).
        this.form.Buttons("Reset password", AgButtonKind.Primary, "Cancel", safeIsDefault: false, null);

        // Send and resend share SendAsync, so both buttons get disabled together while a request
        // is in flight.
        this.send.Click += async (_, _) => await this.SendAsync();
        this.resend.Click += async (_, _) => await this.SendAsync();
        this.have.Click += (_, _) => this.Show(Step.Code);
        this.support.Click += (_, _) => this.Show(Step.Support);
        // Returns false whenever local checks or the service reject the input, and true only on an
        // applied reset or a redeemed support code.
        this.form.Submit = this.SubmitAsync;
    }

    public async Task ShowAsync()
    {
        // Every opening starts at Ask. The mailed flag is not reset here, so it carries over from
        // earlier sends made through this instance.
        this.Show(Step.Ask);
        await this.form.ShowAsync(() => this.send.Focus(FocusState.Programmatic));
    }

    // One panel, three states. Only the current state's controls are laid
    // out; the rest collapse.
    private void Show(Step next)
    {
        this.step = next;
        var ask = next == Step.Ask;
        var dig = next == Step.Code;
        var last = next == Step.Support;

        this.send.Visibility = ask ? Visibility.Visible : Visibility.Collapsed;
        this.have.Visibility = ask ? Visibility.Visible : Visibility.Collapsed;
        this.code.Host.Visibility = this.password.Host.Visibility =
            this.again.Host.Visibility = this.resend.Visibility = dig ? Visibility.Visible : Visibility.Collapsed;
        this.support.Visibility = last ? Visibility.Collapsed : Visibility.Visible;
        this.supportCode.Host.Visibility = last ? Visibility.Visible : Visibility.Collapsed;
        this.sent.IsOpen = dig && this.mailed;
        this.sent.Visibility = dig && this.mailed ? Visibility.Visible : Visibility.Collapsed;
        // Before any send, the resend link carries the same wording as the send link, since
        // nothing has been sent yet.
        this.resend.Content = this.mailed ? "Send the code again"
            : CustomerCopy.CmForgotSend(this.model.Reported);
        this.form.TitleText.Text = last ? "Locked out? Support can help" : "Reset your master password";
        this.form.Dialog.PrimaryButtonText = last ? "Check code" : "Reset password";
        // Ask has nothing to submit. SubmitAsync would also return false for it.
        this.form.PrimaryEnabled = !ask;

        // Ask focuses nothing here, because ShowAsync focuses the send link itself on open.
        var first = dig ? this.code : (last ? this.supportCode : null);
        first?.Focus();
    }

    private async Task SendAsync()
    {
        // Both buttons stay disabled until the request finishes, which blocks a second request
        // from a double click.
        this.send.IsEnabled = this.resend.IsEnabled = false;
        Hide(this.notice);
        var sent = await this.model.RequestResetCodeAsync(CancellationToken.None);
        // Re-enabled on failure as well, so the parent can retry.
        this.send.IsEnabled = this.resend.IsEnabled = true;
        if (!sent)
        {
            Say(this.notice, this.model.Views.Commitment.Notice);
            return;
        }

        this.model.NoteCommitment(string.Empty);
        this.mailed = true;
        // The success message is built with the local time of the send.
        this.sent.Message = CustomerCopy.CmForgotSent(this.model.Reported, DateTimeOffset.Now);
        this.Show(Step.Code);
    }

    /// <summary>
    /// Ask, or any other step, submits nothing and returns false.
    /// </summary>
    private async Task<bool> SubmitAsync()
        => this.step switch
        {
            Step.Code => await this.ResetAsync(),
            Step.Support => await this.RedeemAsync(),
            _ => false,
        };

    private async Task<bool> ResetAsync()
    {
        this.code.SetError(CommitmentForms.ResetCode(this.code.Text));
        this.password.SetError(CommitmentForms.NewPassword(this.password.Text));
        // Only checked when the first password passed, so a too-short password does not also get a
        // mismatch error on the repeat field.
        this.again.SetError(
            this.password.HasError ? null : CommitmentForms.NewPasswordAgain(this.password.Text, this.again.Text));
        // Focus goes to the first failing field in screen order. For example, a valid code with a
        // 3-character password focuses the password field, and the repeat field's error is cleared
        // to null.
        var first = new[] { this.code, this.password, this.again }.FirstOrDefault(f => f.HasError);
        if (first is not null)
        {
            first.Focus();
            return false;
        }

        // The code is sent through CommitmentForms.Digits, while both password texts are passed as
        // typed.
        var result = await this.model.ResetPasswordAsync(
            CommitmentForms.Digits(this.code.Text),
            this.password.Text,
            this.again.Text, CancellationToken.None);
        // Returning true is the only way this step reports success.
        if (result.Applied)
        {
            return true;
        }

        switch (result.Reason)
        {
            case Reason.CodeMismatch:
            case Reason.CodeWrong:
                this.code.SetError("That code is not right. Check the latest email from TalbeRia.");
                this.code.Focus();
                return false;

            case Reason.CodeExpired:
            case Reason.CodeAttemptsUsed:
            case Reason.CodeInvalidated:
            case Reason.CodeInvalid:
                // Spent or expired: go back to asking, so the parent gets
                // a route to a fresh code.
                this.mailed = false;
                this.code.SetError(null);
                Say(
                    this.notice,
                    "Too many wrong codes, so that code no longer works. Ask for a new one.");
                this.Show(Step.Ask);
                return false;

            // The service can still reject the length after the local check passed, so its answer
            // is mapped back onto the password field.
            case Reason.TooShort:
                this.password.SetError("Use at least 4 characters.");
                this.password.Focus();
                return false;

            // Any other reason shows the model's current commitment notice rather than a field
            // error.
            default:
                Say(this.notice, this.model.Views.Commitment.Notice);
                return false;
        }
    }

    private async Task<bool> RedeemAsync()
    {
        // Returns error text, or null when the shape is acceptable. The null also clears any
        // earlier error on the field.
        var faulty = CommitmentForms.SupportCode(this.supportCode.Text);
        this.supportCode.SetError(faulty);
        if (faulty is not null)
        {
            this.supportCode.Focus();
            return false;
        }

        var result = await this.model.RedeemSupportCodeAsync(CommitmentForms.NormalSupportCode(this.supportCode.Text), CancellationToken.None);
        // A returned Kind or a Down result both count as handled, so both return true.
        if (result.Kind is not null || result.Down)
        {
            return true;
        }

        // A result with no reason is reported as SupportCodeNotReady.
        this.supportCode.SetError(CustomerCopy.SupportCodeReasonText(result.Reason ?? Reason.SupportCodeNotReady));
        this.supportCode.Focus();
        return false;
    }

    /// <summary>
    /// Builds a left-aligned button in the given style, tagged with an automation id so it can be
    /// found by UI automation.
    /// </summary>
    private static Button Link(string id, string text, AgButtonKind kind)
    {
        var button = new Button
        {
            Content = text,
            Style = AgResources.ButtonStyle(kind),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        AutomationProperties.SetAutomationId(button, id);
        return button;
    }

    private static InfoBar Hidden(InfoBar bar)
    {
        Hide(bar);
        return bar;
    }

    /// <summary>
    /// Sets both properties so a closed bar also takes up no layout space.
    /// </summary>
    private static void Hide(InfoBar bar)
    {
        bar.IsOpen = false;
        bar.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// The message is set before the bar becomes visible and open.
    /// </summary>
    private static void Say(InfoBar bar, string message)
    {
        bar.Message = message;
        bar.Visibility = Visibility.Visible;
        bar.IsOpen = true;
    }
}
