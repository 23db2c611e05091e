/*
 * Tests for the Dashboard page: deactivating and activating, the waiting web-request and restore
 * cards, the Ulysses card, the first-run steps, and the activity feed with its filters and its
 * clear action. Each test builds a FakeServiceClient demo, changes its status or feed rows, and
 * opens the model. It then checks the dashboard and shell views against what the fake recorded or
 * now holds.
 */
namespace TalbeRia.ControlPanel.Tests;

public class DashboardTests
{
    [Fact]
    public async Task Deactivate_asks_first_then_activate_raises_the_shields_again()
    {
        var fake = FakeServiceClient.Demo();
        fake.Status = fake.Status with { Tier = 0 };
        var model = await Panel.OpenAsync(fake);
        var confirm = ScriptedConfirm.Yes;

        // A confirmed deactivate turns monitoring off and changes the shell's button to Activate;
        // ActivateAsync takes no confirmer and turns monitoring back on.
        await model.DeactivateAsync(confirm, default);

        Assert.Equal("Deactivate TalbeRia?", Assert.Single(confirm.Asked).Title);
        Assert.False(fake.Status.Monitoring);
        Assert.True(model.Views.Dashboard.CanActivate);
        Assert.Equal("Activate", model.Views.Shell.ActivateLabel);

        await model.ActivateAsync(default);

        Assert.True(fake.Status.Monitoring);
        Assert.True(model.Views.Dashboard.CanDeactivate);
    }

    /// <summary>
    /// At tier 0 the model asks, and a cancel keeps monitoring on. At tier 2 with a session it asks
    /// with the partner's name in the detail, and a confirm turns monitoring off. At tier 2 without
    /// a session no question is asked, and the fake still ends with monitoring off.
    /// </summary>
    [Theory]
    [InlineData(0, false, ConfirmResult.Cancelled, 1, true)]
    [InlineData(2, true, ConfirmResult.Confirmed, 1, false)]
    [InlineData(2, false, ConfirmResult.Cancelled, 0, false)]
    public async Task Deactivate_asks_only_where_it_goes_straight_through(
        int tier, bool session, ConfirmResult answer, int asked, bool stillOn)
    {
        var fake = FakeServiceClient.Demo();
        fake.Status = fake.Status with
        {
            Tier = tier, PasswordSet = true, PartnerSaved = tier == 2, PartnerName = "Sam",
            Session = session ? new SessionInfo(SessionScope.General, 600_000) : null,
        };
        var model = await Panel.OpenAsync(fake);
        var confirm = new ScriptedConfirm(answer);

        await model.DeactivateAsync(confirm, default);

        Assert.Equal(asked, confirm.Asked.Count);
        if (tier == 2 && asked == 1) Assert.Contains("Sam", confirm.Asked[0].Detail);
        Assert.Equal(stillOn, fake.Status.Monitoring);
    }

    /// <summary>
    /// restore true gives a pending restore and no web request; false gives one web request and no
    /// restore. Both list one setting key, so either card has a list.
    /// </summary>
    static FakeServiceClient Waiting(bool restore, bool frozen = false)
    {
        var fake = FakeServiceClient.Demo();
        fake.Status = fake.Status with
        {
            SettingsFreeze = frozen,
            WebRequests = restore ? [] : [new("req-1", "2026-12-01T10:00:00Z", ["early_intent_off"])],
            RestorePending = restore ? new RestorePending(["early_intent_off"]) : null,
        };
        return fake;
    }

    /// <summary>
    /// All four pairs of card and action. Each returns an empty notice, removes the card and
    /// records one of the four apply or dismiss intents.
    /// </summary>
    [Theory]
    [InlineData(false, true)]
    [InlineData(false, false)]
    [InlineData(true, true)]
    [InlineData(true, false)]
    public async Task A_waiting_change_is_applied_or_dismissed_from_its_card(bool restore, bool apply)
    {
        var fake = Waiting(restore);
        var model = await Panel.OpenAsync(fake);
        var card = restore ? model.Views.Dashboard.RestorePending : model.Views.Dashboard.WebRequest;
        Assert.NotNull(card);
        Assert.True(card.HasList);

        var notice = apply ? await model.ApplyWaitingAsync(card, default) : await model.DismissWaitingAsync(card, default);

        Assert.Equal("", notice);
        Assert.Null(restore ? model.Views.Dashboard.RestorePending : model.Views.Dashboard.WebRequest);
        Assert.Contains(fake.Intents, intent => intent is Intent.ApplyWebRequest or Intent.DismissWebRequest
            or Intent.ApplyRestorePending or Intent.DismissRestorePending);
    }

    [Fact]
    public async Task Frozen_settings_refuse_the_apply_but_still_let_the_card_be_dismissed()
    {
        var fake = Waiting(restore: false, frozen: true);
        var model = await Panel.OpenAsync(fake);
        var card = model.Views.Dashboard.WebRequest!;

        // With settings frozen, applying returns a non-empty notice and keeps the card, but
        // dismissing still removes it.
        var refused = await model.ApplyWaitingAsync(card, default);
        Assert.NotEqual("", refused);
        Assert.NotNull(model.Views.Dashboard.WebRequest);

        await model.DismissWaitingAsync(card, default);
        Assert.Null(model.Views.Dashboard.WebRequest);
    }

    [Fact]
    public async Task A_request_still_in_its_wait_cannot_be_applied_yet()
    {
        var fake = FakeServiceClient.Demo();
        // The request's wait ends an hour after Panel.Now, so Apply is disabled. Calling apply
        // anyway returns an empty notice and sends no ApplyWebRequest.
        var ends = (ulong)Panel.Now.AddHours(1).ToUnixTimeMilliseconds();
        fake.Status = fake.Status with { WebRequests = [new("req-1", "2026-12-01T10:00:00Z", ["early_intent_off"], new(ends, ends + 3_600_000, true))] };
        var model = await Panel.OpenAsync(fake);
        var card = model.Views.Dashboard.WebRequest!;

        Assert.False(card.ApplyEnabled);
        Assert.Equal("", await model.ApplyWaitingAsync(card, default));
        Assert.DoesNotContain(fake.Intents, intent => intent is Intent.ApplyWebRequest);
    }

    [Fact]
    public async Task Ulysses_is_sealed_from_the_dashboard_after_its_confirmation()
    {
        var fake = FakeServiceClient.Demo();
        var model = await Panel.OpenAsync(fake);
        Assert.Equal(DashUlyssesState.Start, model.Views.Dashboard.Ulysses.State);
        var confirm = ScriptedConfirm.Yes;

        var notice = await model.ArmUlyssesFromDashboardAsync(1, UlyssesUnit.Days, confirm, default);

        Assert.Equal("", notice);
        Assert.Equal("Start your Ulysses Contract?", Assert.Single(confirm.Asked).Title);
        Assert.True(fake.Status.SettingsFreeze);
        Assert.Equal(DashUlyssesState.Sealed, model.Views.Dashboard.Ulysses.State);
    }

    /// <summary>
    /// Zero days and eight days are both rejected before any question. Two hours reaches the
    /// question and is cancelled. No case sends ArmUlysses or freezes settings, and each returns an
    /// empty notice.
    /// </summary>
    [Theory]
    [InlineData(0, UlyssesUnit.Days, ConfirmResult.Confirmed, 0)]
    [InlineData(8, UlyssesUnit.Days, ConfirmResult.Confirmed, 0)]
    [InlineData(2, UlyssesUnit.Hours, ConfirmResult.Cancelled, 1)]
    public async Task Ulysses_is_not_sent_for_a_bad_length_or_a_declined_confirmation(
        double length, UlyssesUnit unit, ConfirmResult answer, int asked)
    {
        var fake = FakeServiceClient.Demo();
        var model = await Panel.OpenAsync(fake);
        var confirm = new ScriptedConfirm(answer);

        Assert.Equal("", await model.ArmUlyssesFromDashboardAsync(length, unit, confirm, default));

        Assert.Equal(asked, confirm.Asked.Count);
        Assert.DoesNotContain(fake.Exchanges, body => body is ProtocolBody.ArmUlysses);
        Assert.False(fake.Status.SettingsFreeze);
    }

    [Fact]
    public async Task Ulysses_that_only_unlocked_settings_is_not_reported_as_sealed()
    {
        var fake = FakeServiceClient.Demo();
        // One NeedsUnlock reply for Weaken, at tier 1 with a password, makes the arm stop at an
        // unlock that the scripted password opens.
        fake.NeedsUnlockRemaining = 1;
        fake.NeedsUnlockPurpose = Purpose.Weaken;
        fake.Status = fake.Status with { Tier = 1, PasswordSet = true };
        var model = await Panel.OpenAsync(fake, ScriptedUnlock.Password("fixture-secret"));

        var notice = await model.ArmUlyssesFromDashboardAsync(1, UlyssesUnit.Days, ScriptedConfirm.Yes, default);

        // The unlock opened but nothing was resent, so no contract is sealed and the card must say so.
        Assert.False(fake.Status.SettingsFreeze);
        Assert.NotEqual("", notice);
    }

    [Fact]
    public async Task The_first_run_card_drops_visited_steps_and_goes_when_dismissed()
    {
        var model = await Panel.OpenAsync(FakeServiceClient.Demo());
        // The first-run card stays hidden until setup is marked finished. After that it lists four
        // steps, and opening Shields removes the step that opens that page.
        Assert.False(model.Views.Dashboard.ShowFirstRun);

        model.MarkSetupFinished();
        model.Select(PanelPage.Dashboard);
        Assert.Equal(4, model.Views.Dashboard.FirstSteps.Count);

        model.Select(PanelPage.Shields);
        model.Select(PanelPage.Dashboard);
        Assert.DoesNotContain(model.Views.Dashboard.FirstSteps, step => step.Opens == PanelPage.Shields);

        model.DismissFirstRun(PanelPage.Dashboard);
        Assert.False(model.Views.Dashboard.ShowFirstRun);
    }

    /// <summary>
    /// The two account ids the feed rows are split between.
    /// </summary>
    const string Child = "S-1-5-21-1-2-3-1001", Parent = "S-1-5-21-1-2-3-1002";

    static async Task<(FakeServiceClient Fake, PanelModel Model)> FeedAsync(int rows, Action? clear = null)
    {
        var fake = FakeServiceClient.Demo();
        fake.Status = fake.Status with { Tier = 0 };
        // Row i is i+1 minutes before now, so row 0 is the newest. Even rows are pornography and
        // odd rows are distraction. Rows whose i divides by 3 belong to Child and the rest to
        // Parent.
        var at = (ulong)Panel.Now.ToUnixTimeMilliseconds();
        for (var i = 0; i < rows; i++)
        {
            var shield = i % 2 == 0 ? "pornography" : "distraction";
            fake.ActivityRows.Add(new ActivityRow(at - (ulong)(i + 1) * 60_000, shield, $"Site {i}",
                90, "", i % 3 == 0 ? Child : Parent, shield, "sure"));
        }
        // The clear callback goes to OpenAsync, and the clear test counts its calls.
        return (fake, await Panel.OpenAsync(fake, clear: clear));
    }

    [Fact]
    public async Task The_feed_shows_the_service_rows_newest_first_with_older_rows_behind()
    {
        var (_, model) = await FeedAsync(25);
        var dash = model.Views.Dashboard;

        // All 25 rows reach the view, and row 0 is first. The first screen's day groups hold
        // exactly FeedFirstScreen rows, and HasOlderFeed is set because more rows remain.
        Assert.Equal(25, dash.FeedRows.Count);
        Assert.Contains("Site 0", dash.FeedRows[0].What);
        Assert.True(dash.HasOlderFeed);
        Assert.Equal(DashboardView.FeedFirstScreen, dash.FeedDaysFirst(DashboardView.FeedFirstScreen).Sum(day => day.Rows.Count));
        Assert.Contains("every account", dash.FeedDesc);
    }

    /// <summary>
    /// With 12 rows, "site 1" matches Site 1, Site 10 and Site 11, which is 3. Distraction is on
    /// the six odd rows. Child owns rows 0, 3, 6 and 9, which is 4, and Child rows that are also
    /// pornography (even) are 0 and 6, which is 2.
    /// </summary>
    [Theory]
    [InlineData("site 1", null, null, 3)]
    [InlineData("", "Distraction", null, 6)]
    [InlineData("", null, Child, 4)]
    [InlineData("", "Pornography", Child, 2)]
    [InlineData("no such page", null, null, 0)]
    public async Task Search_and_the_shield_and_account_filters_narrow_the_feed(
        string query, string? shield, string? account, int shown)
    {
        var (_, model) = await FeedAsync(12);
        var filter = new ActivityFilter(model.Views.Dashboard.FeedRows);
        Assert.True(filter.ShowsShieldFilter);
        Assert.True(filter.ShowsAccountFilter);

        var state = new ActivityFilterState(query, account, shield);
        var result = filter.Apply(state);

        Assert.Equal(shown, result.Shown);
        Assert.All(result.Indices, i => Assert.True(shield is null || filter.Rows[i].ShieldKey == shield));
        if (shown == 0) Assert.Contains("no such page", ActivityFilter.NoMatchText(state));
    }

    /// <summary>
    /// A confirm empties the feed, calls the clear hook once and sends ClearHistory; a cancel
    /// leaves all three rows and does neither.
    /// </summary>
    [Theory]
    [InlineData(ConfirmResult.Confirmed, 0)]
    [InlineData(ConfirmResult.Cancelled, 3)]
    public async Task Clear_activity_asks_first_and_empties_the_feed(ConfirmResult answer, int left)
    {
        var cleared = 0;
        var (fake, model) = await FeedAsync(3, () => cleared++);

        await model.ClearActivityAsync(new ScriptedConfirm(answer), default);

        Assert.Equal(left, model.Views.Dashboard.FeedRows.Count);
        Assert.Equal(left == 0 ? 1 : 0, cleared);
        Assert.Equal(left == 0, fake.Intents.Any(intent => intent is Intent.ClearHistory));
    }
}
