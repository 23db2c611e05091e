using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TalbeRia.ControlPanel.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace TalbeRia.ControlPanel.Pages;

/// <summary>
/// Everything Tier 1 is, because the console is no longer where it is
/// decided: changing it is the decision. Screen order:
/// your tier; if violence against you is admitted, what to do, ahead of
/// everything else; the two things you can shorten; the delay; your people.
/// The service enforces all of it -- sealing Ulysses, the appeal, the
/// offline alarm. This page is how you choose.
/// </summary>
public sealed partial class CommitmentPage : PanelPageBase
{
    private SegmentedChoice? modeCards;
    private TextBlock? modeNote;
    private readonly StackPanel lockdownAction = new();
    private bool painting;
    /// <summary>The notice below is the acknowledgment, not something to act on.</summary>
    private bool noticeApplied;
    /// <summary>What the console is showing right now, for the "changed from the dashboard" notice.</summary>
    private string? shownName;

    /// <summary>
    /// Null while the page has no XamlRoot, and every caller then returns without showing anything.
    /// </summary>
    private FormDialog? NewDialog(string id, string glyph, string title) =>
        XamlRoot is null ? null : new FormDialog(XamlRoot, id, glyph, title);

    private ulong? LockoutNow() => Model?.Reported?.PasswordLockoutRemainingMs;

    /// <summary>
    /// Fourth offense: the password may not even be guessed now, and nothing
    /// the person types is sent between attempts. Pinned above everything on
    /// the form, and the form's button answers to the same switch.
    /// </summary>
    private static UnlockLockoutBar Lockout(FormDialog form, string id, Action<bool> locked)
    {
        var bar = new UnlockLockoutBar(id, locked);
        form.Body.Children.Insert(0, bar.Bar);
        bar.StopWhenClosed(form.Dialog);
        return bar;
    }

    /// <summary>The guard's words, only where the small words can belong to a field.</summary>
    private static string? Inline(Reason? reason) => reason switch
    {
        Reason.PasswordRejected => "That master password is not right.",
        Reason.TooShort => "Use at least 4 characters.",
        Reason.InvalidEmail => "That email address does not look right.",
        Reason.InvalidName => "Use 1 to 40 letters, numbers, or spaces for the name.",
        _ => null,
    };

    /// <summary>The dialog is about a relationship that can change under it; nothing otherwise.</summary>
    private bool StillOpen() => view.ChangeOpen;

    /// <summary>The four that ask for this two-step setup are raising: the partner's link.</summary>
    private async Task ShowTierDialogAsync(int to)
    {
        var data = TierDialogView.From(Model?.Reported, to);
        var form = NewDialog("dlg-tier", data.WarningIcon ? "\uE7BA" : "ag:shield", data.Title);
        // A dialog is built but never shown when there is no model to act through.
        if (form is null || Model is null) return;

        foreach (var line in data.Lines) form.Text(line);

        DialogField? pw = null, pw2 = null, name = null, email = null;
        // Stays at Key unless the mode cards are shown, which replace it with their live
        // selection.
        var pickedMode = () => PartnerMode.Key;

        if (data.AsksMode)
        {
            form.Text("How your partner is involved");
            form.Add(ModeChoice(out pickedMode));
        }
        if (data.AsksPassword)
        {
            form.Text(data.PasswordWhy);
            pw = form.Password("dlg-tier-new", "New master password", "At least 4 characters. Pick one you will remember: TalbeRia can't show it to you later.");
            pw2 = form.Password("dlg-tier-new2", "Type it again", enterSubmits: !data.AsksPartner);
        }
        if (data.AsksPartner)
        {
            name = form.TextBox("dlg-tier-pname", "Partner's first name", maxLength: 40);
            email = form.TextBox("dlg-tier-pemail", "Partner's email", "partner@example.com", "We email them a link to confirm, with what a partner does. Once they confirm: a code each time you ask to unlock, your settings after each unlock session, and an alert if TalbeRia is tampered with or this PC goes quiet.", enterSubmits: true);
        }
        form.Buttons(data.GoText, data.GoIsDanger ? AgButtonKind.Danger : AgButtonKind.Primary, data.SafeText, safeIsDefault: true);

        form.Submit = async () =>
        {
            var entry = new TierEntry { Password = pw?.Text ?? "", PasswordAgain = pw2?.Text ?? "", PartnerName = name?.Text ?? "", PartnerEmail = email?.Text ?? "", Mode = data.AsksMode ? pickedMode() : PartnerMode.Key };
            // Only one password error shows at a time: the mismatch check on the second field runs
            // only when the first field has nothing to say.
            var typed = data.Check(entry);
            pw?.SetError(typed.Password);
            pw2?.SetError(typed.PasswordAgain);
            name?.SetError(typed.PartnerName);
            email?.SetError(typed.PartnerEmail);
            if (!typed.None)
            {
                new[] { pw, pw2, name, email }.FirstOrDefault(f => f?.HasError is true)?.Focus();
                return false;
            }
            // A raise saves the password and the partner first; a lowering names what it leaves.
            var result = data.Raising
                ? await ActAsync(m => m.RaiseTierAsync(to, entry, CancellationToken.None))
                : await ActAsync(m => m.LowerTierAsync(to, CancellationToken.None));
            // Only a policy refusal can keep the dialog open, and only when KeepOpen puts the
            // words on a field; every other outcome, applied or not, lets it close.
            return result.Applied || result.Reason != Reason.TooShort
                || !KeepOpen(result.Reason, pw, email, name);
        };
        await form.ShowAsync();
    }

    /// <summary>The three ways the tier dialog sends someone back to a field.</summary>
    private static bool KeepOpen(Reason? reason, DialogField? password, DialogField? email, DialogField? name)
    {
        var field = reason switch
        {
            Reason.TooShort => password,
            Reason.InvalidEmail => email,
            Reason.InvalidName => name,
            _ => null,
        };
        // False means there is no field to point at, so the caller lets the dialog close instead
        // of holding it open with no visible error.
        if (field is null) return false;
        var words = Inline(reason);
        if (words is null) return false;
        field.SetError(words);
        field.Focus();
        return true;
    }

    private async Task ShowSetPasswordDialogAsync()
    {
        var replacing = view.Password.Saved;
        var form = NewDialog("dlg-setpw", "\uE192", replacing ? "Set a new master password" : "Set a master password");
        if (form is null) return;

        form.Text(view.Password.ResetPending
            ? "Your master password was reset with a support code. Set a new one to finish. Your tier, your delay and every lock stay as they are."
            : "Tier 0 never asks for it. You need it to raise your tier.");
        var current = replacing ? form.Password("dlg-setpw-cur", "Current master password") : null;
        var pw = form.Password("dlg-setpw-new", "New master password", "At least 4 characters. Pick one you will remember: TalbeRia can't show it to you later.");
        var pw2 = form.Password("dlg-setpw-new2", "Type it again", enterSubmits: true);
        form.Buttons("Save password", AgButtonKind.Primary, "Cancel");

        form.Submit = async () =>
        {
            // An empty current password is caught here, so no attempt is sent for it.
            current?.SetError(current.Text.Length == 0 ? "Enter your master password." : null);
            pw.SetError(CommitmentForms.NewPassword(pw.Text));
            // The repeat is compared only once the new password passes policy, matching the
            // one-error-at-a-time rule of the tier dialog.
            pw2.SetError(pw.HasError ? null : CommitmentForms.NewPasswordAgain(pw.Text, pw2.Text));
            if (current?.HasError is true || pw.HasError || pw2.HasError)
            {
                // Focus goes to the first field in screen order that holds an error; when there is
                // no current field, its null entry is skipped.
                new[] { current, pw, pw2 }.FirstOrDefault(f => f?.HasError is true)?.Focus();
                return false;
            }
            // Replacing takes precedence over a pending support reset; the reset path and
            // first-time save never ask for the current password.
            var result = replacing
                ? await ActAsync(m => m.ChangePasswordAsync(current!.Text, pw.Text, pw2.Text, CancellationToken.None), false)
                : view.Password.ResetPending
                    ? await ActAsync(m => m.FinishSupportResetAsync(pw.Text, pw2.Text, CancellationToken.None), false)
                    : await ActAsync(m => m.SaveMasterPasswordAsync(pw.Text, pw2.Text, CancellationToken.None), false);
            // A wrong-password answer can only be pinned to a field when this dialog is asking for
            // the current one.
            if (!result.Applied && result.Reason == Reason.PasswordRejected && current is not null)
            {
                current.SetError("That master password is not right.");
                current.Focus();
                return false;
            }
            return result.Reason != Reason.TooShort || !KeepOpen(result.Reason, pw, null, null);
        };
        await form.ShowAsync(() => (current ?? pw).Focus());
    }

    private async Task ShowChangePasswordDialogAsync()
    {
        var form = NewDialog("dlg-changepw", "\uE192", "Change your master password");
        if (form is null) return;
        var current = form.Password("dlg-changepw-cur", "Current master password");
        var pw = form.Password("dlg-changepw-new", "New master password", "At least 4 characters. Pick one you will remember: TalbeRia can't show it to you later.");
        var pw2 = form.Password("dlg-changepw-new2", "Type it again", enterSubmits: true);
        form.Text("Changing it ends this unlock session.");
        form.Buttons("Change password", AgButtonKind.Primary, "Cancel");

        // Nothing is sent while it is being held, and the fourth disables what would send.
        var guard = Lockout(form, "dlg-changepw-lockout", locked => form.PrimaryEnabled = !locked);

        form.Submit = async () =>
        {
            // Nothing is checked here first; the service judges the current password, the policy
            // and the repeat, and answers with the lockout state.
            var result = await ActAsync(m => m.ChangePasswordAsync(current.Text, pw.Text, pw2.Text, CancellationToken.None), false);
            // Every answer carries the lockout state, including refusals, so a lockout started by
            // this very attempt is shown and disables the button at once.
            guard.Set(LockoutNow());
            if (!result.Applied)
            {
                if (result.Reason == Reason.PasswordRejected)
                {
                    current.SetError("That master password is not right.");
                    current.Focus();
                    return false;
                }
            }
            return result.Reason != Reason.TooShort || !KeepOpen(result.Reason, pw, null, null);
        };
        // Set before showing, so a lockout already running when the dialog opens disables the
        // button from the start.
        guard.Set(LockoutNow());
        await form.ShowAsync(() => current.Focus());
    }
}
