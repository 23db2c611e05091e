/*
 * Tests for the Commitment page: tiers, the commitment delay, the master password, the partner and
 * its alerts, reset-code recovery, the Ulysses Contract, locked hours and System Lockdown. Each
 * test builds a status with AtTier, opens the model, runs one action and checks three places.
 * These are the outcome returned, the page's notice text (built with CustomerCopy where the
 * wording is shared), and the fake's status or recorded intents. Checking all three shows that a
 * refusal stops before anything is sent.
 */
namespace TalbeRia.ControlPanel.Tests;

public class CommitmentTests
{
    /// <summary>
    /// DelayMs is zeroed so that no change waits out a delay. partner true fills in a saved partner
    /// with a masked email. session true gives the status a General unlock of 600 000 ms, ten
    /// minutes, so tests that set it open the model without a scripted password.
    /// </summary>
    static FakeServiceClient AtTier(int tier, bool password = true, bool session = false, bool partner = false)
    {
        var fake = FakeServiceClient.Demo();
        fake.Status = fake.Status with
        {
            Tier = tier, PasswordSet = password, DelayMs = 0,
            PartnerSaved = partner, PartnerName = partner ? "Sam" : "", PartnerMasked = partner ? "s***@example.com" : "",
            Session = session ? new SessionInfo(SessionScope.General, 600_000) : null,
        };
        return fake;
    }

    [Fact]
    public async Task A_tier_is_raised_with_its_password_and_partner_then_lowered()
    {
        var fake = AtTier(0, password: false);
        var model = await Panel.OpenAsync(fake);
        // The partner name is entered with spaces around it; the fake's saved name has none, which
        // shows the model trims it before sending.
        var entry = new TierEntry { Password = "new-secret", PasswordAgain = "new-secret", PartnerName = " Sam ", PartnerEmail = "sam@example.com" };

        var raised = await model.RaiseTierAsync(2, entry, default);

        Assert.True(raised.Applied);
        Assert.True(fake.Status is { Tier: 2, PasswordSet: true, PartnerSaved: true, PartnerName: "Sam" });
        Assert.Equal(2, model.Views.Commitment.Tier);
        // CmTierDone is given the new partner when raising and the old partner when lowering, with
        // null! in the unused place.
        Assert.Equal(CustomerCopy.CmTierDone(2, "Sam", null!, false), model.Views.Commitment.Notice);

        Assert.True((await model.LowerTierAsync(1, default)).Applied);
        Assert.Equal(1, model.Views.Commitment.Tier);
        Assert.Equal(CustomerCopy.CmTierDone(1, null!, "Sam", false), model.Views.Commitment.Notice);
    }

    /// <summary>
    /// From tier 0 with no password, tier 1 is refused. From tier 1 with a password, tier 2 is
    /// refused for lacking a partner. Asking for tier 1 while already at tier 1 is refused too; its
    /// empty text matches any notice, so that case checks only the outcome, the missing SetTier
    /// intent and the unchanged tier.
    /// </summary>
    [Theory]
    [InlineData(0, false, 1, "Tier 1 and Tier 2 need a master password.")]
    [InlineData(1, true, 2, "Tier 2 needs an accountability partner email")]
    [InlineData(1, true, 1, "")]
    public async Task A_tier_the_pc_is_not_ready_for_is_refused_before_sending(int from, bool password, int to, string says)
    {
        var fake = AtTier(from, password);
        var model = await Panel.OpenAsync(fake);

        var result = await model.SetTierAsync(to, default);

        Assert.False(result.Applied);
        Assert.StartsWith(says, model.Views.Commitment.Notice);
        Assert.DoesNotContain(fake.Intents, intent => intent is Intent.SetTier);
        Assert.Equal(from, fake.Status.Tier);
    }

    /// <summary>
    /// Minutes are saved as milliseconds: at tier 1, 60 minutes × 60 000 = 3 600 000 ms. At tier 0
    /// the 5-minute SetDelay is still sent, because 5 ≤ 1440, but the delay stays 0 and the notice
    /// says so. At 1441 minutes, one past a day, no SetDelay is sent at all.
    /// </summary>
    [Theory]
    [InlineData(1, 60ul, 3_600_000ul, "")]
    [InlineData(0, 5ul, 0ul, "The commitment delay did not change.")]
    [InlineData(1, 1441ul, 0ul, "")]
    public async Task The_delay_is_saved_in_minutes_where_a_tier_allows_it(int tier, ulong minutes, ulong savedMs, string says)
    {
        var fake = AtTier(tier);
        var model = await Panel.OpenAsync(fake);

        model.EditDelay(minutes);
        Assert.Equal(minutes, model.Views.Commitment.DelayMinutes);
        await model.SaveDelayAsync(default);

        Assert.Equal(savedMs, fake.Status.DelayMs);
        Assert.StartsWith(says, model.Views.Commitment.Notice);
        Assert.Equal(minutes <= 1440, fake.Intents.Any(intent => intent is Intent.SetDelay));
    }

    [Fact]
    public async Task Changing_the_password_unlocks_first_and_the_second_press_applies()
    {
        var fake = AtTier(1);
        var model = await Panel.OpenAsync(fake, ScriptedUnlock.Password("fixture-secret"));

        // The first press only opens the unlock with the scripted password. The result reports
        // UnlockedNotApplied, the notice asks for a second press, and the fake still holds the old
        // password.
        var first = await model.ChangePasswordAsync("fixture-secret", "new-secret", "new-secret", default);
        Assert.True(first.UnlockedNotApplied);
        Assert.EndsWith("Press it again to apply it.", model.Views.Commitment.Notice);
        Assert.Equal("fixture-secret", fake.MasterPassword);

        var second = await model.ChangePasswordAsync("fixture-secret", "new-secret", "new-secret", default);
        Assert.True(second.Applied);
        Assert.StartsWith("Master password changed.", model.Views.Commitment.Notice);
        Assert.Equal("new-secret", fake.MasterPassword);
    }

    /// <summary>
    /// Mismatched new passwords are stopped by the model with no reason. A wrong current password,
    /// or a three-letter new one, gets the service's Reason. Its text follows a fixed lead sentence
    /// in the notice, and the old password stays in every case.
    /// </summary>
    [Theory]
    [InlineData("fixture-secret", "new-secret", "other", null)]
    [InlineData("wrong", "new-secret", "new-secret", Reason.PasswordRejected)]
    [InlineData("fixture-secret", "abc", "abc", Reason.TooShort)]
    public async Task A_password_change_that_fails_keeps_the_old_password_and_says_why(
        string current, string next, string again, Reason? reason)
    {
        var fake = AtTier(1, session: true);
        var model = await Panel.OpenAsync(fake);

        var result = await model.ChangePasswordAsync(current, next, again, default);

        Assert.False(result.Applied);
        Assert.Equal("fixture-secret", fake.MasterPassword);
        Assert.Equal(reason is { } why
            ? "The master password was not changed. " + CustomerCopy.ReasonText(why, fake.Status)
            : "The two passwords do not match.", model.Views.Commitment.Notice);
    }

    [Fact]
    public async Task A_partner_is_invited_the_link_resent_and_the_invite_cancelled()
    {
        var fake = AtTier(1);
        // This makes the fake hold a new partner as pending rather than saved, so the invite,
        // resend and cancel steps can all run.
        fake.PartnerMustConfirm = true;
        var model = await Panel.OpenAsync(fake);

        await model.SavePartnerAsync("Sam", "Sam@Example.com", "", default);
        Assert.Equal("Sam", fake.Status.PartnerPending?.Name);
        Assert.Equal(CustomerCopy.CmPartnerInvited("Sam", "s***@example.com", null), model.Views.Commitment.Notice);

        await model.ResendPartnerInviteAsync(default);
        // Two mails were sent: one when the partner was saved and one for the resend.
        Assert.Equal(2, fake.InvitesMailed);
        Assert.Equal(CustomerCopy.CmInviteResent("s***@example.com"), model.Views.Commitment.Notice);

        Assert.True((await model.CancelPartnerInviteAsync(default)).Applied);
        Assert.Null(fake.Status.PartnerPending);
        Assert.False(fake.Status.PartnerSaved);
    }

    /// <summary>
    /// An empty name, an email with nothing after the at sign, and a valid partner on a PC with no
    /// master password are each refused with their own Reason. Nothing is saved, and the notice is
    /// a fixed lead plus that reason's text.
    /// </summary>
    [Theory]
    [InlineData("", "sam@example.com", true, Reason.InvalidName)]
    [InlineData("Sam", "sam@", true, Reason.InvalidEmail)]
    [InlineData("Sam", "sam@example.com", false, Reason.PasswordRequired)]
    public async Task A_partner_the_service_refuses_is_not_saved(string name, string email, bool password, Reason reason)
    {
        var fake = AtTier(0, password);
        var model = await Panel.OpenAsync(fake);

        var result = await model.SavePartnerAsync(name, email, "", default);

        Assert.Equal(reason, result.Reason);
        Assert.False(fake.Status.PartnerSaved);
        Assert.Equal("The partner was not saved. " + CustomerCopy.ReasonText(reason, fake.Status), model.Views.Commitment.Notice);
    }

    [Fact]
    public async Task At_tier_two_the_mode_alerts_and_silence_alert_are_set()
    {
        var fake = AtTier(2, partner: true);
        var prompt = ScriptedUnlock.Password("fixture-secret");
        var model = await Panel.OpenAsync(fake, prompt);

        await model.SwitchPartnerModeAsync(PartnerMode.Informed, default);
        Assert.Equal(PartnerMode.Informed, fake.Status.PartnerMode);

        // The second argument is false, yet the fake records both flags true with a Waiting state,
        // and the notice says the partner was asked.
        await model.SetPartnerAlertsAsync(true, false, default);
        Assert.Equal(new PartnerAlerts(true, true, AlertsState.Waiting), fake.Status.PartnerAlerts);
        Assert.Equal(CustomerCopy.CmAlertsAsked("Sam"), model.Views.Commitment.Notice);

        // A longer silence loosens the alert, so it takes the master password first.
        await model.SetSilenceAlertAsync(7, default);
        Assert.Single(prompt.Asked);
        Assert.Equal(7, fake.Status.SilenceAlertDays);
        Assert.Equal(CustomerCopy.CmSilenceSaved("Sam", 7), model.Views.Commitment.Notice);
    }

    /// <summary>
    /// At tier 1 with no partner, turning alerts on is refused with PartnerRequired, and a 31-day
    /// silence is refused with SilenceOutOfBounds. In both cases the alerts stay null and the
    /// silence stays at 3 days.
    /// </summary>
    [Theory]
    [InlineData(true, Reason.PartnerRequired)]
    [InlineData(false, Reason.SilenceOutOfBounds)]
    public async Task Alerts_without_a_partner_and_an_overlong_silence_are_refused(bool alerts, Reason reason)
    {
        var fake = AtTier(1);
        var model = await Panel.OpenAsync(fake);

        var result = alerts
            ? await model.SetPartnerAlertsAsync(true, true, default)
            : await model.SetSilenceAlertAsync(31, default);

        Assert.False(result.Applied);
        Assert.EndsWith(CustomerCopy.ReasonText(reason, fake.Status), model.Views.Commitment.Notice);
        Assert.Null(fake.Status.PartnerAlerts);
        Assert.Equal(3, fake.Status.SilenceAlertDays);
    }

    /// <summary>
    /// The right password moves reset codes to the account email. A wrong password, or a PC with
    /// YouthArmed set, is refused, and the notice is then a fixed lead plus the reason text.
    /// </summary>
    [Theory]
    [InlineData("fixture-secret", false, null)]
    [InlineData("wrong", false, Reason.PasswordRejected)]
    [InlineData("fixture-secret", true, Reason.RecoveryEmailYouthArmed)]
    public async Task Reset_codes_move_to_the_account_email_with_the_password(string password, bool youthArmed, Reason? reason)
    {
        var fake = AtTier(0);
        fake.Status = fake.Status with { Recovery = new RecoveryStatus("p***@example.com", false), YouthArmed = youthArmed };
        var model = await Panel.OpenAsync(fake);

        await model.SwitchRecoveryToAccountAsync(password, default);

        Assert.Equal(reason is null, fake.Status.Recovery.IsAccount);
        Assert.Equal(reason is { } why
            ? "Reset codes still go to the old address. " + CustomerCopy.ReasonText(why, fake.Status)
            : "Reset codes now go to your account email.", model.Views.Commitment.Notice);
    }

    [Fact]
    public async Task A_sealed_contract_is_extended_after_its_own_confirmation()
    {
        var fake = AtTier(1, session: true);
        // One hour (3 600 000 ms) is left on a sealed contract with settings frozen. After the
        // one-day extension the fake reports 86 400 000 ms, one day. The notice's end time is
        // Panel.Now plus 25 hours, which is the hour that was left plus the added day.
        fake.Status = fake.Status with { UlyssesRemainingMs = 3_600_000, SettingsFreeze = true };
        var model = await Panel.OpenAsync(fake);
        Assert.True(model.Views.Commitment.Ulysses.Sealed);
        var confirm = ScriptedConfirm.Yes;

        var result = await model.ArmUlyssesAsync(1, UlyssesUnit.Days, confirm, default);

        Assert.True(result.Applied);
        Assert.Equal("Extend your Ulysses Contract?", Assert.Single(confirm.Asked).Title);
        Assert.Equal(86_400_000ul, fake.Status.UlyssesRemainingMs);
        Assert.Equal(CustomerCopy.CmUlyssesExtended(Panel.Now.AddHours(25)), model.Views.Commitment.Notice);
    }

    [Fact]
    public async Task Sealing_while_locked_behind_a_delay_starts_the_wait_and_says_so()
    {
        var fake = AtTier(1);
        // A 45-minute delay (2 700 000 ms), a wait that is not ready and one NeedsUnlock reply
        // make the arm stop at the delay. The model starts the wait, seals nothing and shows
        // WaitStarted for the fake's status.
        fake.Status = fake.Status with { DelayMs = 2_700_000 };
        fake.WaitReady = false;
        fake.NeedsUnlockRemaining = 1;
        var model = await Panel.OpenAsync(fake, ScriptedUnlock.Password("fixture-secret"));

        var result = await model.ArmUlyssesAsync(1, UlyssesUnit.Days, ScriptedConfirm.Yes, default);

        Assert.False(result.Applied);
        Assert.Null(fake.Status.UlyssesRemainingMs);
        Assert.Equal(CustomerCopy.WaitStarted(fake.Status), model.Views.Commitment.Notice);
    }

    /// <summary>
    /// Starts fromNow minutes after Panel.Now's minute of the day and runs for length minutes.
    /// Adding 1440 before the modulo keeps a negative offset inside 0 to 1439. For example, at
    /// 23:00 (minute 1380), Hours(120, 60) gives a start of (1380 + 120 + 1440) % 1440 = 60 and an
    /// end of 120.
    /// </summary>
    static LockedHoursForm Hours(int fromNow, int length)
    {
        var minute = (int)Panel.Now.TimeOfDay.TotalMinutes;
        return new LockedHoursForm { StartMinute = (minute + fromNow + 1440) % 1440, EndMinute = (minute + fromNow + length + 1440) % 1440 };
    }

    [Fact]
    public async Task Locked_hours_are_added_and_removed_after_a_confirmation()
    {
        var fake = AtTier(1, session: true);
        var model = await Panel.OpenAsync(fake);

        // The window starts two hours ahead, and the save succeeds even with a confirmer that
        // answers No; the saved row is not yet running.
        var saved = await model.SaveScheduleAsync(Hours(120, 60), ScriptedConfirm.No);

        Assert.Equal(ScheduleOutcomeKind.Saved, saved.Kind);
        var row = Assert.Single(model.Views.Commitment.LockedHours.Rows);
        Assert.False(row.Running);
        var confirm = ScriptedConfirm.Yes;
        await model.RemoveScheduleAsync(row.Id, confirm, default);
        Assert.Equal("Remove these locked hours?", Assert.Single(confirm.Asked).Title);
        Assert.Empty(model.Views.Commitment.LockedHours.Rows);
    }

    /// <summary>
    /// Starting 30 minutes ago means the window is already running, so the model asks, and the
    /// cancel yields Declined. A 1420-minute window leaves 1440 − 1420 = 20 free minutes a day,
    /// under the 30-minute minimum, so it is Invalid and no question is asked.
    /// </summary>
    [Theory]
    [InlineData(-30, 60, ConfirmResult.Cancelled, ScheduleOutcomeKind.Declined, 1)]
    [InlineData(120, 1420, ConfirmResult.Confirmed, ScheduleOutcomeKind.Invalid, 0)]
    public async Task Locked_hours_that_start_at_once_ask_and_too_long_ones_are_refused(
        int fromNow, int length, ConfirmResult answer, ScheduleOutcomeKind kind, int asked)
    {
        var fake = AtTier(1, session: true);
        var model = await Panel.OpenAsync(fake);
        var confirm = new ScriptedConfirm(answer);

        var outcome = await model.SaveScheduleAsync(Hours(fromNow, length), confirm);

        Assert.Equal(kind, outcome.Kind);
        Assert.Equal(asked, confirm.Asked.Count);
        if (kind == ScheduleOutcomeKind.Invalid)
            Assert.Equal(["Locked hours must leave at least 30 minutes each day when changes are possible."], outcome.Errors);
        Assert.Empty(fake.Status.Schedules.Where(schedule => schedule.Strict));
    }

    [Fact]
    public async Task System_lockdown_turns_on_and_off()
    {
        var fake = AtTier(1, session: true);
        var model = await Panel.OpenAsync(fake);

        // Turning lockdown on also sets TamperLock in the fake's status.
        await model.SetLockdownAsync(true, default);
        Assert.True(fake.Status is { SystemLockdown: true, TamperLock: true });
        Assert.True(model.Views.Commitment.Lockdown.On);
        Assert.Equal("System Lockdown is on.", model.Views.Commitment.Notice);

        await model.SetLockdownAsync(false, default);
        Assert.False(model.Views.Commitment.Lockdown.On);
        Assert.Equal("System Lockdown is off.", model.Views.Commitment.Notice);
    }
}
