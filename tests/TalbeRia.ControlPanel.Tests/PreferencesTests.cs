/*
 * Covers the preferences page of PanelModel against FakeServiceClient: update checks, channel,
 * redaction, retention, support bundles, settings files and device actions. Open builds an
 * unprotected tier 0 status, so most changes need no unlock. The locked cases use Panel.Protected
 * with scripted unlock and confirm doubles instead. Each test acts through the model, then checks
 * the views together with the intents and exchanges the fake recorded. This catches both what the
 * user sees and what was actually sent.
 */
namespace TalbeRia.ControlPanel.Tests;

public class PreferencesTests
{
    /// <summary>
    /// Tier 0 lets settings change without unlocking. The ocr flag seeds the redaction setting for
    /// the tests that turn it on or off.
    /// </summary>
    static FakeServiceClient Open(bool ocr = false)
    {
        var fake = FakeServiceClient.Demo();
        fake.Status = fake.Status with { Tier = 0, Settings = fake.Status.Settings with { Ocr = ocr } };
        return fake;
    }

    [Theory]
    [InlineData(true, UpdateKind.Ready)]
    [InlineData(false, UpdateKind.CheckFailed)]
    public async Task A_check_for_updates_waits_for_the_service_and_gives_up_after_its_deadline(bool answers, UpdateKind shown)
    {
        var fake = Open();
        // The status starts in the Checking phase with no new version, so after sending
        // CheckForUpdates the model keeps polling through Delay.
        fake.Status = fake.Status with { Update = new UpdateStatus("2.0.0", "", UpdatePhase.Checking) };
        var now = Panel.Now;
        var polls = 0;
        // Delay does no real waiting; it only moves the model's clock forward by the span asked
        // for. When answers is true, the third poll finds a Ready update to 2.1.0. When answers is
        // false, the status stays Checking until the clock passes UpdateCheckDeadline, and the
        // view shows CheckFailed.
        var model = new PanelModel(fake, new ScriptedUnlock(), () => now, () => [])
        {
            Delay = (span, _) =>
            {
                now += span;
                if (answers && ++polls == 3) fake.Status = fake.Status with { Update = new UpdateStatus("2.0.0", "2.1.0", UpdatePhase.Ready) };
                return Task.CompletedTask;
            },
        };
        await model.RefreshAsync(default);
        model.OpenUpdates();

        await model.CheckForUpdatesAsync(default);

        Assert.Equal(PanelPage.Preferences, model.Views.Shell.Page);
        Assert.Contains(fake.Intents, intent => intent is Intent.CheckForUpdates);
        Assert.Equal(shown, model.Views.Preferences.Updates.Update);
        Assert.True(model.Views.Preferences.Updates.UpdateCheckEnabled);
        // Only Delay moves the clock, so this bounds the total time polled by the deadline in both
        // cases. The check button must also be enabled again once the check ends.
        Assert.True(now - Panel.Now <= PanelModel.UpdateCheckDeadline);
    }

    [Fact]
    public async Task The_release_channel_is_saved_once()
    {
        var fake = Open();
        var model = await Panel.OpenAsync(fake);

        // Setting the same channel twice records a single SetChannel intent, so an unchanged value
        // is not sent again.
        await model.SetChannelAsync(Channel.Beta, default);
        await model.SetChannelAsync(Channel.Beta, default);

        Assert.Equal(Channel.Beta, model.Views.Preferences.Channel);
        Assert.Equal(SaveIndicator.Saved, model.PreferencesIndicator.State);
        Assert.Single(fake.Intents, intent => intent is Intent.SetChannel);
    }

    [Theory]
    [InlineData(false, true, ConfirmResult.Cancelled, 0, true)]
    [InlineData(true, false, ConfirmResult.Cancelled, 1, true)]
    [InlineData(true, false, ConfirmResult.Confirmed, 1, false)]
    public async Task Redaction_turns_on_at_once_and_asks_before_it_turns_off(
        bool on, bool wanted, ConfirmResult answer, int asked, bool after)
    {
        // Turning redaction on asks nothing. Turning it off asks once, and only a Confirmed answer
        // applies it. A Cancelled answer leaves redaction on, both in the view and in the fake.
        var fake = Open(ocr: on);
        var model = await Panel.OpenAsync(fake);
        var confirm = new ScriptedConfirm(answer);

        await model.SetOcrAsync(wanted, confirm, default);

        Assert.Equal(asked, confirm.Asked.Count);
        Assert.Equal(after, model.Views.Preferences.Ocr);
        Assert.Equal(after, fake.Status.Settings.Ocr);
    }

    [Theory]
    [InlineData(30, 7, 1)]
    [InlineData(7, 90, 0)]
    public async Task A_shorter_retention_asks_first(int current, int days, int asked)
    {
        // Going from 30 to 7 days shortens retention and asks first; going from 7 to 90 lengthens
        // it and asks nothing. A value of 14 days throws ArgumentOutOfRangeException from either
        // current value.
        var model = await Panel.OpenAsync(Open());
        var confirm = ScriptedConfirm.No;

        await model.SetRetentionAsync(current, days, confirm, default);

        Assert.Equal(asked, confirm.Asked.Count);
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => model.SetRetentionAsync(current, 14, confirm, default));
    }

    [Theory]
    [InlineData(false, "", "talberia-redacted.zip", BundleKind.Redacted)]
    [InlineData(true, "fixture-secret", "talberia-full.zip", BundleKind.Full)]
    [InlineData(true, "wrong", null, BundleKind.Full)]
    public async Task A_support_bundle_is_written_and_a_full_one_takes_the_password(
        bool full, string password, string? file, BundleKind kind)
    {
        // A redacted bundle takes no password. A full one asks the unlock prompt once. With a
        // wrong password no bundle is written and the done banner stays hidden.
        var fake = Panel.Protected();
        var prompt = ScriptedUnlock.Password(password);
        var model = await Panel.OpenAsync(fake, prompt);

        await model.ExportSupportAsync(full, default);

        var view = model.Views.Preferences;
        Assert.Equal(full ? 1 : 0, prompt.Asked.Count);
        Assert.Equal(file is not null, view.ShowBundleDone);
        if (file is not null)
        {
            Assert.EndsWith(file, view.SupportPath);
            Assert.Equal(kind, view.DoneKind);
        }
    }

    [Fact]
    public async Task Settings_are_exported_to_a_file_and_imported_back()
    {
        var fake = Open();
        var model = await Panel.OpenAsync(fake);

        var copy = await model.ExportSettingsAsync(default);
        Assert.Equal(fake.SettingsContents, copy);
        // The model learns the save went through only from SettingsExported, which is what sets
        // the Saved line.
        model.SettingsExported(true);
        Assert.Equal("Settings saved.", model.Views.SettingsFile.Saved);

        var imported = await model.ImportSettingsAsync(copy!, default);

        Assert.Equal(12u, Assert.IsType<SettingsImportResult.Imported>(imported).Count);
        Assert.True(model.Views.SettingsFile.Enabled);
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, true)]
    public async Task A_settings_file_that_is_invalid_or_too_big_is_refused(bool big, bool neverSent)
    {
        // The fake refuses every import as invalid. Text of 61,441 characters is refused by the
        // model before any IntentBody goes out. "{}" is sent and comes back refused.
        var fake = Open();
        fake.ImportResult = new ProtocolBody.IntentResult(new IntentOutcome.Refused(Reason.SettingsFileInvalid), "", null, null);
        var model = await Panel.OpenAsync(fake);

        var result = await model.ImportSettingsAsync(big ? new string('x', 61_441) : "{}", default);

        Assert.IsType<SettingsImportResult.Refused>(result);
        Assert.Equal(neverSent, !fake.Exchanges.Any(body => body is ProtocolBody.IntentBody));
    }

    [Fact]
    public async Task An_export_while_the_service_is_down_sends_nothing()
    {
        var fake = Open();
        var model = await Panel.OpenAsync(fake);
        // Refreshing after the pipe drops is what lets the model see the service down. Export then
        // returns null and the settings-file controls are disabled.
        fake.PipeUp = false;
        await model.RefreshAsync(default);

        Assert.Null(await model.ExportSettingsAsync(default));
        Assert.False(model.Views.SettingsFile.Enabled);
    }

    /// <summary>
    /// Device names the three device actions so one theory can cover them all; Run maps each value
    /// to its model call.
    /// </summary>
    public enum Device { Uninstall, Reset, Quit }

    [Theory]
    [InlineData(Device.Uninstall, "Ready. Uninstall TalbeRia from Windows Settings")]
    [InlineData(Device.Reset, "Setup was reset.")]
    [InlineData(Device.Quit, "")]
    public async Task Uninstall_reset_and_quit_go_through_and_say_so_on_preferences(Device action, string says)
    {
        var fake = Open();
        var model = await Panel.OpenAsync(fake);

        var result = await Run(model, action);

        Assert.True(result.Applied);
        Assert.StartsWith(says, model.Views.Preferences.Notice);
        Assert.Equal("", model.Views.Commitment.Notice);
    }

    [Theory]
    [InlineData(Device.Uninstall, null, "Uninstall is not ready.")]
    [InlineData(Device.Quit, null, "TalbeRia did not quit.")]
    [InlineData(Device.Reset, "fixture-secret", "Settings are unlocked now. Press it again to apply it.")]
    public async Task A_locked_device_action_is_not_applied_by_the_unlock_alone(Device action, string? password, string says)
    {
        // NeedsUnlockRemaining of 1 makes the first attempt come back as needing a Weaken unlock.
        // With no password the prompt abandons, and the notice says the action did not happen.
        // With the right password, settings unlock but the action is still not applied and must be
        // pressed again. In each case exactly one action intent is sent.
        var fake = Panel.Protected();
        fake.NeedsUnlockRemaining = 1;
        fake.NeedsUnlockPurpose = Purpose.Weaken;
        var model = await Panel.OpenAsync(fake, password is null ? new ScriptedUnlock() : ScriptedUnlock.Password(password));

        var result = await Run(model, action);

        Assert.False(result.Applied);
        Assert.Equal(says, model.Views.Preferences.Notice);
        Assert.Single(fake.Intents, intent => intent is Intent.PrepareUninstall or Intent.SetupReset or Intent.Quit);
    }

    [Fact]
    public async Task Reset_and_quit_dialogs_say_what_the_partner_is_told()
    {
        var fake = Panel.Protected();
        // Tier 2 with a partner name makes the reset and quit texts name the partner who is told.
        fake.Status = fake.Status with { Tier = 2, PartnerName = "Morgan" };
        var model = await Panel.OpenAsync(fake);

        var device = model.Views.Preferences.Device;

        Assert.Equal("Morgan is told.", device.ResetDetail);
        Assert.Equal("Morgan is told when protection stops.", device.QuitDetail);
    }

    /// <summary>
    /// Quit is the default arm, so any Device value other than Uninstall and Reset runs QuitAsync.
    /// </summary>
    static Task<CommitmentResult> Run(PanelModel model, Device action) => action switch
    {
        Device.Uninstall => model.PrepareUninstallAsync(default),
        Device.Reset => model.SetupResetAsync(default),
        _ => model.QuitAsync(default),
    };
}
