/*
 * Covers the window shell: starting page, navigation rail, notices, the service bar, the lock row
 * with its unlock prompt, the freeze bar and the sign-in clipboard offer. Tests build a demo or
 * protected fake and open a PanelModel over it with a scripted unlock prompt. They act through
 * model methods or commands, then read model.Views.Shell or the fake's Status.
 */
namespace TalbeRia.ControlPanel.Tests;

public class ShellTests
{
    [Fact]
    public async Task The_panel_starts_on_the_dashboard_with_its_save_indicator()
    {
        // Built directly rather than through Panel.OpenAsync, so no page has been selected and the
        // header shows the model's starting page after the first refresh.
        var model = new PanelModel(FakeServiceClient.Demo(), new ScriptedUnlock());
        await model.RefreshAsync(default);

        var shell = model.Views.Shell;
        Assert.Equal(PanelPage.Dashboard, shell.Header.Page);
        Assert.NotNull(model.SaveIndicatorFor(shell.Header.Page));
        Assert.Equal("nav-dashboard", Assert.Single(shell.Nav, item => item.Selected).Id);
    }

    [Fact]
    public async Task Selecting_a_page_marks_it_in_the_rail_and_shows_the_service_version()
    {
        var model = await Panel.OpenAsync(FakeServiceClient.Demo());
        PanelViews? published = null;
        // Records the last views the model published, to check that Select publishes the same
        // object it exposes as Views.
        model.Published += (_, views) => published = views;

        model.Select(PanelPage.Shields);

        var shell = model.Views.Shell;
        Assert.Same(model.Views, published);
        Assert.False(shell.Starting);
        Assert.Equal(PillTone.Ok, shell.Pill);
        Assert.Equal("nav-shields", Assert.Single(shell.Nav, item => item.Selected).Id);
        // The demo service reports version 2.0.0, and the version line must include it.
        Assert.Contains("2.0.0", shell.VersionLine);
        Assert.Equal("Shields", shell.Header.Title);
    }

    [Fact]
    public async Task Shields_down_notice_offers_the_way_back_to_the_dashboard()
    {
        var fake = FakeServiceClient.Demo();
        // Monitoring off is what triggers the shields-down notice.
        fake.Status = fake.Status with { Monitoring = false };
        var model = await Panel.OpenAsync(fake);
        model.Select(PanelPage.Shields);

        var notice = model.Views.Shell.Notice();

        Assert.Equal("SHIELDS DOWN", notice.Title);
        Assert.Equal(NoticeSeverity.Error, notice.Severity);
        Assert.NotEqual(NoticeAction.None, notice.Action);
        // The app shows the button whenever Action is set, labelled with ActionText.
        Assert.Equal("Go to Dashboard", notice.ActionText);
    }

    [Fact]
    public async Task A_stopped_service_shows_the_service_bar_and_a_retry_brings_the_pages_back()
    {
        var fake = FakeServiceClient.Demo();
        // PipeUp false makes the fake behave as if the service cannot be reached.
        fake.PipeUp = false;
        var model = await Panel.OpenAsync(fake);

        Assert.True(model.Views.Shell.ShowServiceBar);
        // A flash text passed to Notice becomes the notice body while the service is down.
        Assert.Equal("Reconnecting", model.Views.Shell.Notice(flash: "Reconnecting").Body);
        Assert.True(model.Views.Shell.LockScreen.ShowDown);

        fake.PipeUp = true;
        // Restoring the pipe and refreshing must hide the bar and allow sending again.
        await model.RefreshAsync(default);

        Assert.False(model.Views.Shell.ShowServiceBar);
        Assert.True(model.Views.Shell.CanSend);
    }

    [Fact]
    public async Task An_action_notice_shows_in_the_rail_and_fades_after_its_life()
    {
        // The model reads the clock through the lambda below, which captures this local, so moving
        // `now` later moves the model's time.
        var now = Panel.Now;
        var fake = Panel.Protected();
        // An open general session of 600 000 ms (10 minutes) gives the relock something to close.
        fake.Status = fake.Status with { Session = new SessionInfo(SessionScope.General, 600_000) };
        var model = new PanelModel(fake, new ScriptedUnlock(), () => now, () => []);
        await model.RefreshAsync(default);

        await model.RelockAsync(default);

        var notice = model.Views.Shell.Notice();
        Assert.Equal("Settings are locked again.", notice.Body);
        Assert.Equal(NoticeSeverity.Info, notice.Severity);
        // Passing the notice's own key as closed hides it, as if the user dismissed it.
        Assert.True(model.Views.Shell.Notice(closedKey: notice.Key) is { Visible: false });

        // Thirteen seconds later the action notice has faded, so its life is at most that long.
        now += TimeSpan.FromSeconds(13);
        await model.RefreshAsync(default);
        Assert.False(model.Views.Shell.ActionNotice.Visible);
    }

    [Fact]
    public async Task Relock_from_the_session_bar_closes_the_session_and_the_row_locks()
    {
        var fake = Panel.Protected();
        fake.Status = fake.Status with { Session = new SessionInfo(SessionScope.General, 600_000) };
        var model = await Panel.OpenAsync(fake);
        Assert.Equal(LockRowKind.Unlocked, model.Views.Shell.LockRow.Kind);
        // Relock is available only while a session is open; after it runs, both the fake's session
        // and the session bar are gone.
        Assert.True(model.RelockCommand.CanExecute(null));

        await model.RelockCommand.ExecuteAsync();

        Assert.Equal(LockRowKind.Locked, model.Views.Shell.LockRow.Kind);
        Assert.Null(fake.Status.Session);
        Assert.False(model.Views.Shell.SessionBar.Visible);
        Assert.False(model.RelockCommand.CanExecute(null));
    }

    /// <summary>
    /// Columns: tier, partner mode, unlock delay in ms, what the prompt enters, and the lock row
    /// expected afterwards. A delay of 2 700 000 ms is 45 minutes.
    /// </summary>
    public static TheoryData<int, PartnerMode, ulong, UnlockScript, LockRowKind> Unlocks => new()
    {
        // Tier 1 without a delay: the password opens settings at once.
        { 1, PartnerMode.Key, 0, new UnlockScript { PressedActivate = true, Password = "fixture-secret" }, LockRowKind.Unlocked },
        // A delay: the password starts the wait instead.
        { 1, PartnerMode.Key, 2_700_000, new UnlockScript { PressedActivate = true, Password = "fixture-secret" }, LockRowKind.Waiting },
        // Tier 2 with the partner's key: the partner's code opens.
        { 2, PartnerMode.Key, 0, new UnlockScript { PressedActivate = true, CodeSent = true, Code = "ABC23456" }, LockRowKind.Unlocked },
    };

    [Theory, MemberData(nameof(Unlocks))]
    public async Task The_lock_row_opens_the_unlock_prompt_and_follows_what_was_entered(
        int tier, PartnerMode mode, ulong delayMs, UnlockScript script, LockRowKind row)
    {
        var fake = Panel.Protected(delayMs);
        // WaitReady false keeps any wait that the password starts from being ready yet.
        fake.WaitReady = false;
        // A partner is saved only at tier 2, the tier where the partner's code unlocks.
        fake.Status = fake.Status with { Tier = tier, PartnerMode = mode, PartnerSaved = tier == 2 };
        var prompt = new ScriptedUnlock(script);
        var model = await Panel.OpenAsync(fake, prompt);

        await model.OpenUnlockAsync(default);

        // Opening the unlock must show the prompt exactly once.
        Assert.Single(prompt.Asked);
        Assert.Equal(row, model.Views.Shell.LockRow.Kind);
        if (row == LockRowKind.Waiting)
            Assert.StartsWith("Unlock requested.", model.Views.Shell.ActionNotice.Body);
    }

    [Fact]
    public async Task A_wrong_partner_code_asks_again_and_the_right_one_opens()
    {
        var fake = Panel.Protected();
        fake.Status = fake.Status with { Tier = 2, PartnerSaved = true };
        // The dialog plays the wrong code first and the right one second.
        var prompt = new DialogUnlock(
            new UnlockScript { PressedActivate = true, CodeSent = true, Code = "WRONG000" },
            new UnlockScript { PressedActivate = true, CodeSent = true, Code = "ABC23456" });
        var model = await Panel.OpenAsync(fake, prompt);

        await model.OpenUnlockAsync(default);

        // The wrong code sends the dialog back with a WrongCode step, and the right code then
        // closes it.
        Assert.Equal([UnlockAttemptStep.WrongCode, UnlockAttemptStep.Close], prompt.Steps);
        Assert.Equal(LockRowKind.Unlocked, model.Views.Shell.LockRow.Kind);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task A_wait_cancelled_from_the_prompt_counts_only_when_the_service_cancels_it(bool pipeUp)
    {
        // A 60 000 ms delay with WaitReady false means the first open only starts the wait, and
        // the second open cancels it.
        var fake = Panel.Protected(60_000);
        fake.WaitReady = false;
        var model = await Panel.OpenAsync(fake, new ScriptedUnlock(
            new UnlockScript { PressedActivate = true, Password = "fixture-secret" }, new UnlockScript { CancelWait = true }));
        await model.OpenUnlockAsync(default);
        // The pipe state is set between the two opens, so only the cancellation meets a stopped or
        // running service.
        fake.PipeUp = pipeUp;

        await model.OpenUnlockAsync(default);

        // The cancellation notice appears only when the pipe is up, that is, only when the service
        // actually cancelled.
        Assert.Equal(pipeUp, model.Views.Shell.ActionNotice.Body.StartsWith("Unlock request cancelled", StringComparison.Ordinal));
    }

    [Fact]
    public async Task A_paused_freeze_bar_shows_its_time_without_counting_down()
    {
        var fake = Panel.Protected();
        // One hour (3 600 000 ms) is left, but it is paused.
        fake.Status = fake.Status with { SettingsFreeze = true, UlyssesRemainingMs = 3_600_000, UlyssesPaused = true };
        var model = await Panel.OpenAsync(fake);

        var bar = Assert.Single(model.Views.Shell.Bars);
        Assert.Equal(StateBarKind.Freeze, bar.Kind);
        Assert.NotEmpty(bar.TimeText);
        Assert.False(bar.Ticking);
        // While paused, the text ten minutes later must equal the text now.
        Assert.Equal(bar.TimeText, bar.TimeTextAfter(TimeSpan.FromMinutes(10)));
    }

    [Theory]
    [InlineData(true, LockRowKind.Unlocked)]
    [InlineData(false, LockRowKind.Locked)]
    public async Task A_ready_wait_is_activated_or_cancelled_from_the_bar(bool activate, LockRowKind row)
    {
        // WaitReady keeps the fake's default, and the lock row is expected to be Ready straight
        // after the password.
        var fake = Panel.Protected(60_000);
        var model = await Panel.OpenAsync(fake, ScriptedUnlock.Password("fixture-secret"));
        await model.OpenUnlockAsync(default);
        Assert.Equal(LockRowKind.Ready, model.Views.Shell.LockRow.Kind);
        Assert.True(model.ActivateCommand.CanExecute(null));
        Assert.True(model.CancelRequestCommand.CanExecute(null));

        // The theory row chooses between activating and cancelling the ready wait.
        await (activate ? model.ActivateCommand : model.CancelRequestCommand).ExecuteAsync();

        Assert.Equal(activate, fake.Status.GeneralSessionOpen);
        Assert.Null(fake.Status.UnlockWait);
        Assert.Equal(row, model.Views.Shell.LockRow.Kind);
        // Either way the wait is gone, so cancelling is no longer offered.
        Assert.False(model.CancelRequestCommand.CanExecute(null));
    }

    [Theory]
    [InlineData("wrong", "not right")]
    [InlineData(null, null)]
    public async Task A_failed_unlock_leaves_settings_locked_and_says_why(string? password, string? says)
    {
        var fake = Panel.Protected();
        // A null password means a prompt with no script, which enters nothing; in that case no
        // notice is expected.
        var model = await Panel.OpenAsync(fake, password is null ? new ScriptedUnlock() : ScriptedUnlock.Password(password));

        await model.OpenUnlockAsync(default);

        Assert.Null(fake.Status.Session);
        Assert.Equal(LockRowKind.Locked, model.Views.Shell.LockRow.Kind);
        if (says is null) Assert.False(model.Views.Shell.ActionNotice.Visible);
        else Assert.Contains(says, model.Views.Shell.ActionNotice.Body, StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public async Task A_locked_save_asks_for_the_password_and_applies_the_change_once_unlocked()
    {
        var fake = Panel.Protected();
        // The fake answers the next setting change once with a needs-unlock reply for a weakening
        // purpose.
        fake.NeedsUnlockRemaining = 1;
        fake.NeedsUnlockPurpose = Purpose.Weaken;
        var prompt = ScriptedUnlock.Password("fixture-secret");
        var model = await Panel.OpenAsync(fake, prompt);

        var result = await model.SetShieldAsync(ShieldId.EarlyIntent, false, ScriptedConfirm.Yes, default);

        Assert.Equal(SaveResultKind.Retried, result.Kind);
        // The prompt is told that unlocking will apply the pending change, and the retried save
        // then turns the shield off.
        Assert.True(Assert.Single(prompt.Asked).RetryWouldApply);
        Assert.False(fake.Status.Shields.EarlyIntent);
        Assert.Equal(LockRowKind.Unlocked, model.Views.Shell.LockRow.Kind);
    }

    [Fact]
    public async Task A_code_on_the_clipboard_is_offered_while_the_code_is_awaited_and_signs_in()
    {
        var fake = FakeServiceClient.Demo();
        var model = await Panel.OpenAsync(fake);
        // Before a sign-in is sent, a code on the clipboard is not offered.
        model.OfferClipboard("Your code: 482 913");
        Assert.Equal("", model.Views.SignIn.ClipboardOffer);

        model.SetSignInEmail("me@example.com");
        await model.SendSignInAsync(default);
        // Once the email is sent and the code is awaited, the same text is offered.
        model.OfferClipboard("Your code: 482 913");

        Assert.Equal(SignInCard.CheckEmail, model.Views.SignIn.Card);
        Assert.Contains("482 913", model.Views.SignIn.ClipboardOffer);

        // Using the offered code signs the fake in and clears the offer.
        await model.UseClipboardCodeAsync(default);

        Assert.Equal(SignInState.SignedIn, fake.Status.SignIn?.State);
        Assert.Equal("", model.Views.SignIn.ClipboardOffer);
        Assert.Equal(SignInCard.SignedIn, model.Views.SignIn.Card);
    }

    /// <summary>
    /// Rows hold two codes, a seven-digit run, and no text at all. None of them is offered.
    /// </summary>
    [Theory]
    [InlineData("482913 and 123456")]
    [InlineData("4829130")]
    [InlineData(null)]
    public async Task Text_without_exactly_one_code_is_not_offered(string? clipboard)
    {
        var model = await Panel.OpenAsync(FakeServiceClient.Demo());
        model.SetSignInEmail("me@example.com");
        await model.SendSignInAsync(default);

        model.OfferClipboard(clipboard);

        Assert.Equal("", model.Views.SignIn.ClipboardOffer);
    }
}
