/*
 * Drives PanelModel's lock screen against a FakeServiceClient. Each test sets the status on the
 * fake first, through Panel.Protected or ResetPending. It then opens the model with
 * Panel.OpenAsync, which refreshes once. The first view assertions read what that refresh
 * produced. Next the test calls an open, password-reset or support-code method on the model.
 * Finally it checks the lock screen or commitment views against the state and exchanges the fake
 * recorded. Support-code tests wrap the fake in SupportDesk, so a redeem request gets a scripted
 * outcome while every other call passes through to the fake.
 */
namespace TalbeRia.ControlPanel.Tests;

public class LockScreenTests
{
    [Fact]
    public async Task The_master_password_opens_the_panel_and_unlocks_settings()
    {
        // Protected means tier 1 with a password set and no delay, so the model must come up
        // showing the password lock screen.
        var fake = Panel.Protected();
        var model = await Panel.OpenAsync(fake);
        Assert.Equal(LockScreenMode.Password, model.Views.Shell.LockScreen.Mode);
        Assert.True(model.Views.Shell.LockScreen.Visible);

        // Opening with the fake's master password also opens a general session on the service,
        // which the last assertion reads back from the fake's status.
        await model.OpenPanelAsync("fixture-secret", default);

        Assert.True(model.PanelOpen);
        Assert.False(model.Views.Shell.LockScreen.Visible);
        Assert.True(fake.Status.GeneralSessionOpen);
    }

    [Fact]
    public async Task A_panel_without_a_tier_opens_without_the_lock_screen()
    {
        // The demo status is used without Protected's changes, so there is no tier to enforce and
        // the panel opens with no lock screen at all.
        var model = await Panel.OpenAsync(FakeServiceClient.Demo());

        Assert.True(model.PanelOpen);
        Assert.False(model.Views.Shell.LockScreen.Visible);
    }

    [Theory]
    [InlineData("", "Enter your master password.", 0)]
    [InlineData("wrong", "That master password is not right.", 1)]
    public async Task A_wrong_or_empty_password_keeps_the_screen_up_with_its_error(string password, string error, int sent)
    {
        // The sent count is the number of OpenSession exchanges. An empty password is refused by
        // the panel before any request goes out, giving 0. A wrong one reaches the service once
        // and comes back refused, giving 1.
        var fake = Panel.Protected();
        var model = await Panel.OpenAsync(fake);

        await model.OpenPanelAsync(password, default);

        Assert.False(model.PanelOpen);
        Assert.Equal(error, model.Views.Shell.LockScreen.Error);
        Assert.Equal(sent, fake.Exchanges.Count(body => body is ProtocolBody.OpenSession));
    }

    [Fact]
    public async Task Five_wrong_passwords_lock_the_screen_out_and_the_right_one_waits()
    {
        var fake = Panel.Protected();
        var model = await Panel.OpenAsync(fake);
        // Five refused attempts put the screen in lockout. Typing is disabled and the forgot link
        // stays on. The error line is cleared, so only the lockout countdown shows.
        for (var i = 0; i < 5; i++) await model.OpenPanelAsync("wrong", default);

        var screen = model.Views.Shell.LockScreen;
        Assert.True(screen.ShowLockout);
        Assert.True(screen.LockoutRemainingMs > 0);
        Assert.Equal("", screen.Error);
        Assert.False(screen.CanType);
        Assert.True(screen.CanForgot);

        // The call itself is refused with TooManyAttempts during lockout, not only the disabled
        // input, so even the right password cannot open the panel.
        var result = await model.OpenPanelAsync("fixture-secret", default);
        Assert.Equal(Reason.TooManyAttempts, result.Reason);
        Assert.False(model.PanelOpen);
    }

    /// <summary>
    /// After a support reset, no password is set and a reset is pending. Protected's tier 1 keeps
    /// the lock screen up, which now asks for a new password.
    /// </summary>
    static FakeServiceClient ResetPending()
    {
        var fake = Panel.Protected();
        fake.Status = fake.Status with { PasswordSet = false, PasswordResetPending = true };
        return fake;
    }

    [Fact]
    public async Task After_a_support_reset_the_screen_asks_for_a_new_password_and_opens_with_it()
    {
        var fake = ResetPending();
        var model = await Panel.OpenAsync(fake);
        Assert.True(model.Views.Shell.LockScreen.AsksNewPassword);
        Assert.Equal("Set password and open", model.Views.Shell.LockScreen.OpenText);

        // Both fields match, so the password is sent, the fake keeps it as its master password,
        // and the same call opens the panel with it.
        await model.SetPasswordAndOpenAsync("new-secret", "new-secret", default);

        Assert.True(fake.Status.PasswordSet);
        Assert.Equal("new-secret", fake.MasterPassword);
        Assert.True(model.PanelOpen);
    }

    [Theory]
    [InlineData("abc", "abc", "Use at least 4 characters.")]
    [InlineData("abcd", "abce", "The two passwords don't match. Type the new one again.")]
    public async Task A_new_password_the_form_refuses_is_never_sent(string password, string again, string error)
    {
        // Both cases are refused in the form. "abc" is under the 4-character minimum, and "abcd"
        // against "abce" do not match. So no SetPassword exchange is ever recorded.
        var fake = ResetPending();
        var model = await Panel.OpenAsync(fake);

        await model.SetPasswordAndOpenAsync(password, again, default);

        Assert.Equal(error, model.Views.Shell.LockScreen.Error);
        Assert.DoesNotContain(fake.Exchanges, body => body is ProtocolBody.SetPassword);
        Assert.False(model.PanelOpen);
    }

    [Fact]
    public async Task Forgot_password_mails_a_reset_code_that_sets_a_new_password()
    {
        var fake = Panel.Protected();
        // A recovery address on the status is what lets the reset code be mailed. Without one the
        // request fails, as the next theory shows.
        fake.Status = fake.Status with { Recovery = new RecoveryStatus("a***@example.com", false) };
        var model = await Panel.OpenAsync(fake);

        Assert.True(await model.RequestResetCodeAsync(default));
        Assert.Equal("Reset code sent to your recovery email.", model.Views.Commitment.Notice);
        Assert.True(model.Views.Commitment.NoticeIsWaiting);

        // The fake accepts this code. After the reset, the new password opens the panel like any
        // master password.
        var reset = await model.ResetPasswordAsync("654321", "new-secret", "new-secret", default);
        Assert.True(reset.Applied);
        await model.OpenPanelAsync("new-secret", default);
        Assert.True(model.PanelOpen);
    }

    [Theory]
    [InlineData(false, "654321", Reason.RecoveryEmailRequired)]
    [InlineData(true, "111111", Reason.CodeWrong)]
    public async Task A_reset_that_cannot_go_through_names_its_reason(bool recovery, string code, Reason reason)
    {
        // Without a recovery address the code request returns false, and the reset that follows
        // reports CodeInvalid. Asking for a code again then shows RecoveryEmailRequired. With an
        // address, the code 111111 is refused as CodeWrong.
        var fake = Panel.Protected();
        if (recovery) fake.Status = fake.Status with { Recovery = new RecoveryStatus("a***@example.com", false) };
        var model = await Panel.OpenAsync(fake);

        var sent = await model.RequestResetCodeAsync(default);
        var reset = await model.ResetPasswordAsync(code, "new-secret", "new-secret", default);

        Assert.Equal(recovery, sent);
        Assert.False(reset.Applied);
        Assert.Equal(recovery ? reason : Reason.CodeInvalid, reset.Reason);
        // The notice ends with the customer text for the reason, so the refusal reaches the
        // screen. The fake's master password stays "fixture-secret" in both cases.
        Assert.EndsWith(CustomerCopy.ReasonText(reset.Reason!.Value, fake.Status), model.Views.Commitment.Notice);
        Assert.Equal("fixture-secret", fake.MasterPassword);
        if (!recovery)
        {
            await model.RequestResetCodeAsync(default);
            Assert.EndsWith(CustomerCopy.ReasonText(reason, fake.Status), model.Views.Commitment.Notice);
        }
    }

    [Fact]
    public async Task A_stop_support_code_is_recorded_in_a_notice_that_waits()
    {
        var fake = Panel.Protected();
        // SupportDesk answers the redeem with an applied Stop, so the notice must say protection
        // stopped and wait to be acknowledged.
        var model = await Panel.OpenAsync(new SupportDesk(fake, new SupportOutcome.Applied(SupportKind.Stop)));

        var result = await model.RedeemSupportCodeAsync("ABCD-EFGH", default);

        Assert.Equal(SupportKind.Stop, result.Kind);
        Assert.StartsWith("Protection was stopped with a support code.", model.Views.Commitment.Notice);
        Assert.True(model.Views.Commitment.NoticeIsWaiting);
    }

    [Theory]
    [InlineData(true, false, Reason.SupportCodeNotReady)]
    [InlineData(false, true, null)]
    public async Task A_support_code_refused_or_unsent_says_so(bool up, bool down, Reason? reason)
    {
        // With the pipe up, SupportDesk returns the scripted refusal and its reason. With the pipe
        // down, the call falls through to the fake, and the result is marked Down with no reason.
        // Neither case yields a kind.
        var fake = Panel.Protected();
        var model = await Panel.OpenAsync(new SupportDesk(fake, new SupportOutcome.Refused(Reason.SupportCodeNotReady)));
        // The pipe is switched only after OpenAsync, so the panel opened normally and just the
        // redeem call sees the changed state.
        fake.PipeUp = up;

        var result = await model.RedeemSupportCodeAsync("ABCD-EFGH", default);

        Assert.Null(result.Kind);
        Assert.Equal(down, result.Down);
        Assert.Equal(reason, result.Reason);
    }
}
