/*
 * Checks the reset form (code, new password, repeat) and asks the model to reset the password. If
 * the model refuses, each reason becomes an error on a field or a notice. It returns true only
 * when the reset is applied.
 */
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Models;
using TalbeRia.ControlPanel.Tray;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.UI.Text;

namespace TalbeRia.ControlPanel.Pages;

public sealed partial class CommitmentPage : PanelPageBase
{
    private async Task<bool> ResetPasswordAsync()
    {
        // Only the digits taken from the code text are sent to the model, while the raw text is
        // what gets validated.
        var digits = CommitmentForms.Digits(this.code.Text);
        this.code.SetError(CommitmentForms.ResetCode(this.code.Text));
        this.pw.SetError(CommitmentForms.NewPassword(this.pw.Text));
        // The repeat is compared only when the first password is valid, so a bad first entry
        // doesn't also flag the second field.
        this.pw2.SetError(this.pw.HasError ? null : CommitmentForms.NewPasswordAgain(this.pw.Text, this.pw2.Text));
        if (this.code.HasError || this.pw.HasError || this.pw2.HasError)
        {
            // Focus goes to the first faulty field in form order: code, then password, then
            // repeat.
            new[] { this.code, this.pw, this.pw2 }.FirstOrDefault(f => f.HasError)?.Focus();
            return false;
        }

        var result = await Model!.ActAsync(m => m.ResetPasswordAsync(digits, this.pw.Text, this.pw2.Text, CancellationToken.None), false);
        if (result.Applied)
        {
            return true;
        }

        switch (result.Reason)
        {
            case Reason.WrongCode:
                this.code.SetError("That code is not right. Check the latest email from TalbeRia.");
                this.code.Focus();
                return false;
            case Reason.CodeSpent:
            case Reason.CodeExpired:
            case Reason.NoCodeIssued:
                // Clearing both flags before ApplyMode sends the page back to asking for a fresh
                // code.
                this.codeStep = this.mailed = false;
                this.code.SetError(null);
                this.notice.Message = "Too many wrong codes, so that code no longer works. Ask for a new one.";
                this.notice.Visibility = Visibility.Visible;
                this.notice.IsOpen = true;
                this.ApplyMode();
                return false;
            case Reason.TooShort:
                this.pw.SetError("Use at least 4 characters.");
                this.pw.Focus();
                return false;
            default:
                // Any other reason shows the model's current commitment notice.
                this.notice.Message = Model!.Views.Commitment.Notice;
                this.notice.Visibility = Visibility.Visible;
                this.notice.IsOpen = true;
                return false;
        }
    }
}
