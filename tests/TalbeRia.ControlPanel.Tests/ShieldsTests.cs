/*
 * Exercises the Shields page: shield switches and their confirmations, sensitivity and grace
 * values, cool-off, safe reveal, platform boxes, excluded apps, the distraction way and its
 * category cards, the about list, and proposals. Most tests start from Open(), the demo at tier 0
 * where lowering protection is confirmed. They act through PanelModel methods and then compare
 * Views.Shields and ShieldsSaving with the fake's Status and sent Intents.
 */
namespace TalbeRia.ControlPanel.Tests;

public class ShieldsTests
{
    /// <summary>The demo at tier 0, where a change that lowers protection is confirmed first.</summary>
    static FakeServiceClient Open()
    {
        var fake = FakeServiceClient.Demo();
        fake.Status = fake.Status with { Tier = 0 };
        return fake;
    }

    [Fact]
    public async Task A_shield_is_turned_off_after_its_confirmation_and_on_again_at_once()
    {
        var fake = Open();
        var model = await Panel.OpenAsync(fake);
        var confirm = ScriptedConfirm.Yes;

        // Turning a shield off asks first, with a title that names the shield.
        await model.SetShieldAsync(ShieldId.EarlyIntent, false, confirm, default);

        Assert.Equal("Turn off the Early Intent Shield?", Assert.Single(confirm.Asked).Title);
        Assert.False(model.Views.Shields.EarlyIntent);
        Assert.Equal(SaveIndicator.Saved, model.ShieldsSaving.State);

        // Turning it back on does not ask again, so the confirm still holds only the first
        // question.
        await model.SetShieldAsync(ShieldId.EarlyIntent, true, confirm, default);

        Assert.Single(confirm.Asked);
        Assert.True(fake.Status.Shields.EarlyIntent);
    }

    /// <summary>
    /// Names which of the three switches a theory row targets, since each is set through a
    /// different model method.
    /// </summary>
    public enum Switch { EarlyIntent, CoolOff, SafeReveal }

    [Theory]
    [InlineData(Switch.EarlyIntent)]
    [InlineData(Switch.CoolOff)]
    [InlineData(Switch.SafeReveal)]
    public async Task Declining_the_confirmation_leaves_the_switch_on_and_sends_nothing(Switch which)
    {
        var fake = Open();
        // Safe reveal and cool-off start on, so that each switch has something to turn off. The
        // cool-off values are a count of 3, a 180 000 ms (3-minute) window and a 600 000 ms
        // (10-minute) block.
        fake.Status = fake.Status with
        {
            Settings = fake.Status.Settings with { SafeReveal = true, CoolOff = new CoolOffSettings(true, 3, 180_000, 600_000) },
        };
        var model = await Panel.OpenAsync(fake);
        // Intents counted before the attempt, to prove the declined change sent nothing.
        var sent = fake.Intents.Count;

        var result = which switch
        {
            Switch.EarlyIntent => await model.SetShieldAsync(ShieldId.EarlyIntent, false, ScriptedConfirm.No, default),
            Switch.CoolOff => await model.SetCoolOffAsync(false, ScriptedConfirm.No, default),
            _ => await model.SetSafeRevealAsync(false, ScriptedConfirm.No, default),
        };

        Assert.Equal(SaveResultKind.Abandoned, result.Kind);
        Assert.Equal(sent, fake.Intents.Count);
        var view = model.Views.Shields;
        // The declined switch must still show as on in the view.
        Assert.True(which switch { Switch.EarlyIntent => view.EarlyIntent, Switch.CoolOff => view.CoolOff, _ => view.Reveal });
    }

    [Fact]
    public async Task Without_an_open_session_a_protected_pc_sends_the_change_unasked()
    {
        // No session is open and the confirm is never consulted, yet both changes reach the fake,
        // so the last value, off, is what it holds.
        var fake = Panel.Protected();
        var model = await Panel.OpenAsync(fake);
        var confirm = ScriptedConfirm.Yes;

        await model.SetSafeRevealAsync(true, confirm, default);
        await model.SetSafeRevealAsync(false, confirm, default);

        Assert.Empty(confirm.Asked);
        Assert.False(fake.Status.Settings.SafeReveal);
    }

    [Fact]
    public async Task Sensitivity_moves_the_line_and_recommended_brings_it_back()
    {
        var fake = Open();
        var model = await Panel.OpenAsync(fake);

        // An empty return means no message. A sensitivity of 35 is stored as a trip line of 350
        // milli, ten times the slider value, and the line stops following the recommendation.
        Assert.Equal("", await model.SetSensitivityAsync(ShieldId.EarlyIntent, 35, default));
        Assert.Equal(35, model.Views.Shields.EarlyIntentSensitivity);
        Assert.Equal(350, fake.Status.Settings.TripLines.EarlyIntentMilli);
        Assert.False(model.Views.Shields.EarlyIntentLine.Follows);

        // Recommended puts the slider back at 50 and the line follows again.
        Assert.Equal("", await model.UseRecommendedAsync(ShieldId.EarlyIntent, default));
        Assert.Equal(50, model.Views.Shields.EarlyIntentSensitivity);
        Assert.True(model.Views.Shields.EarlyIntentLine.Follows);
    }

    [Fact]
    public async Task A_refused_sensitivity_puts_the_slider_back_and_says_why()
    {
        var fake = Open();
        var model = await Panel.OpenAsync(fake);
        // The edit moves the slider in the view before anything is saved.
        model.EditSensitivity(ShieldId.Distraction, 30);
        Assert.Equal(30, model.Views.Shields.DistractionSensitivity);
        // The fake refuses the next setting change.
        fake.NextSettingReply = new IntentReply.Refused(Reason.TooManyAttempts);

        var said = await model.SetSensitivityAsync(ShieldId.Distraction, 30, default);

        Assert.StartsWith("Sensitivity did not change.", said);
        // After the refusal the slider returns to 70, the demo's stored value, and the save
        // indicator shows an error.
        Assert.Equal(70, model.Views.Shields.DistractionSensitivity);
        Assert.Equal(SaveIndicator.Error, model.ShieldsSaving.State);
    }

    /// <summary>
    /// 5.0 s becomes 5 000 ms, and 2.5 s becomes 3 000 ms, so a half second rounds up to a whole
    /// second. 61, -1 and NaN are dropped.
    /// </summary>
    [Theory]
    [InlineData(5.0, 5_000ul)]
    [InlineData(2.5, 3_000ul)]
    [InlineData(61.0, null)]
    [InlineData(-1.0, null)]
    [InlineData(double.NaN, null)]
    public async Task Grace_is_saved_in_whole_seconds_and_out_of_range_values_are_dropped(double seconds, ulong? savedMs)
    {
        var fake = Open();
        var model = await Panel.OpenAsync(fake);
        var before = fake.Status.Settings.GraceMs;
        // The typed value goes into the view first, so the assertion can check that a dropped
        // value is put back to the stored one.
        model.EditGrace(seconds);

        await model.SetGraceSecondsAsync(seconds, default);

        Assert.Equal(savedMs ?? before, fake.Status.Settings.GraceMs);
        Assert.Equal((savedMs ?? before) / 1000.0, model.Views.Shields.GraceSeconds);
        // A preferences intent is sent only for accepted values.
        Assert.Equal(savedMs is not null, fake.Intents.Any(intent => intent is Intent.SetPreferences));
    }

    [Fact]
    public async Task Cool_off_and_safe_reveal_turn_on_with_their_numbers()
    {
        var fake = Open();
        var model = await Panel.OpenAsync(fake);

        // Minutes are saved as milliseconds: 5 becomes 300 000 and 15 becomes 900 000.
        await model.ApplyCoolOffAsync(true, 4, 5, 15, default);
        // Turning safe reveal on applies even though the confirm answers no.
        await model.SetSafeRevealAsync(true, ScriptedConfirm.No, default);

        var view = model.Views.Shields;
        Assert.True(view.CoolOff);
        Assert.Equal((4, 5, 15), (view.CoolCount, view.CoolWindowMinutes, view.CoolBlockMinutes));
        Assert.Equal(new CoolOffSettings(true, 4, 300_000, 900_000), fake.Status.Settings.CoolOff);
        Assert.True(view.Reveal);
    }

    [Fact]
    public async Task A_platform_box_follows_its_checkbox()
    {
        var fake = Open();
        var model = await Panel.OpenAsync(fake);

        await model.SetPlatformAsync(PlatformId.Youtube, true, default);
        await model.SetPlatformAsync(PlatformId.Tiktok, false, default);

        var boxes = model.Views.Shields.PlatformBoxes;
        Assert.True(boxes.Single(box => box.Platform == PlatformId.Youtube).On);
        Assert.False(boxes.Single(box => box.Platform == PlatformId.Tiktok).On);
        Assert.True(fake.Status.Platforms.Youtube);
    }

    /// <summary>
    /// An app with a path and a thumbprint, reused by the excluded-app tests.
    /// </summary>
    static ExcludedApp Editor => new("windows", "Editor") { Path = @"C:\Apps\editor.exe", Thumbprint = "AB12" };

    [Fact]
    public async Task An_excluded_app_is_added_once_asked_refused_twice_and_removed()
    {
        var fake = Open();
        var model = await Panel.OpenAsync(fake);
        var confirm = ScriptedConfirm.Yes;

        await model.AddExcludedAppAsync(Editor, confirm, default);
        Assert.Single(confirm.Asked);
        Assert.Equal("Editor", Assert.Single(model.Views.Shields.ExcludedRows).Name);
        Assert.Null(model.ExcludedRefusalText());

        // The same app with its path in other letter case and with forward slashes is still
        // refused as a duplicate. The refusal text is that of the duplicate reason.
        var again = await model.AddExcludedAppAsync(Editor with { Path = @"c:/apps/EDITOR.exe" }, confirm, default);
        Assert.Equal(SaveResultKind.Refused, again.Kind);
        Assert.Equal(CustomerCopy.ReasonText(Reason.ExcludedDuplicate, fake.Status), model.ExcludedRefusalText());
        Assert.Single(model.Views.Shields.ExcludedRows);

        // Removal takes no confirm and empties the list.
        await model.RemoveExcludedAppAsync(Editor, default);
        Assert.Empty(model.Views.Shields.ExcludedRows);
    }

    [Fact]
    public async Task An_excluded_app_is_not_kept_when_its_confirmation_is_declined()
    {
        var fake = Open();
        var model = await Panel.OpenAsync(fake);

        var result = await model.AddExcludedAppAsync(Editor, ScriptedConfirm.No, default);

        Assert.Equal(SaveResultKind.Abandoned, result.Kind);
        Assert.Empty(fake.Status.ExcludedApps);
    }

    [Fact]
    public async Task Switching_to_categories_restores_the_remembered_ones_and_a_card_turns_off()
    {
        var fake = Open();
        var model = await Panel.OpenAsync(fake);
        // The demo starts in Main mode.
        Assert.Equal(DistractionMode.Main, model.Views.Shields.Way.Mode);
        var confirm = ScriptedConfirm.Yes;

        // Switching asks first, restores the 3 remembered categories, and turns the main
        // distraction shield off in the fake.
        await model.ChooseWayAsync(DistractionMode.Categories, confirm, default);

        Assert.Equal("Switch to categories?", Assert.Single(confirm.Asked).Title);
        Assert.Equal(DistractionMode.Categories, model.Views.Shields.Way.Mode);
        Assert.Equal(3, model.Views.Shields.Way.CategoriesOn);
        Assert.False(fake.Status.Shields.Distraction);

        await model.ToggleCategoryAsync(ScopeId.News, false, confirm, default);

        Assert.Equal(2, model.Views.Shields.Way.CategoriesOn);
        Assert.False(fake.Status.Scopes.News);
    }

    [Fact]
    public async Task Categories_from_off_wait_for_a_first_card_before_anything_is_sent()
    {
        var fake = Open();
        // Distraction is off and no categories are remembered, so switching to categories has no
        // card to turn on.
        fake.Status = fake.Status with
        {
            Shields = fake.Status.Shields with { Distraction = false },
            DistractionWay = new DistractionStatus(DistractionMode.None, false, ScopeFlags.AllOff, false, ScopeFlags.AllOff),
        };
        var model = await Panel.OpenAsync(fake);
        var sent = fake.Intents.Count;

        // The choice is only marked as selected in the view; no intent is sent until a card is on.
        await model.ChooseWayAsync(DistractionMode.Categories, ScriptedConfirm.Yes, default);
        Assert.Equal(DistractionMode.Categories, model.Views.Shields.Way.Selected);
        Assert.Equal(sent, fake.Intents.Count);

        // Turning on the first card applies even with a no answer, and clears the pending state.
        await model.ToggleCategoryAsync(ScopeId.Video, true, ScriptedConfirm.No, default);
        Assert.True(fake.Status.Scopes.Video);
        Assert.Equal(DistractionPending.None, model.Views.Shields.Way.Pending);
    }

    [Fact]
    public async Task The_about_list_takes_a_keyword_and_gives_it_back()
    {
        var fake = Open();
        var model = await Panel.OpenAsync(fake);

        // Surrounding spaces are trimmed before the item is stored.
        var added = await model.AddAboutItemAsync("  Spreadsheets ", default);

        Assert.Equal(AboutOutcomeKind.Done, added.Kind);
        Assert.Equal("Spreadsheets", Assert.Single(model.Views.Shields.Way.About.Items).Text);

        // Removal matches the stored "Spreadsheets" without regard to case.
        var removed = await model.RemoveFromAboutAsync("spreadsheets", default);
        Assert.True(removed.Applied);
        Assert.Empty(model.Views.Shields.Way.About.Items);
    }

    [Theory]
    [InlineData("30 minutes", AboutOutcomeKind.TimeRefused)]
    [InlineData("ignore the rules", AboutOutcomeKind.NotAllowed)]
    [InlineData("budget", AboutOutcomeKind.Duplicate)]
    [InlineData("an unusually long phrase about my work", AboutOutcomeKind.Suggest)]
    [InlineData("   ", AboutOutcomeKind.Nothing)]
    public async Task An_about_item_the_rules_refuse_is_not_saved(string typed, AboutOutcomeKind kind)
    {
        var fake = Open();
        // One stored item, "Budget", and a tidy answer that always suggests "work phrase".
        fake.Status = fake.Status with { About = [new AboutItem("Budget", false, false)] };
        fake.TidyAnswer = tidy => new TidyOutcome.Suggested("work phrase");
        var model = await Panel.OpenAsync(fake);

        var outcome = await model.AddAboutItemAsync(typed, default);

        Assert.Equal(kind, outcome.Kind);
        // Whatever the refusal, the fake still holds only "Budget".
        Assert.Equal("Budget", Assert.Single(fake.Status.About).Text);
        if (kind == AboutOutcomeKind.Suggest) Assert.Equal("work phrase", outcome.Suggestion);
    }

    [Fact]
    public async Task A_proposal_takes_the_panel_to_shields_and_applies_there()
    {
        var fake = Open();
        var model = await Panel.OpenAsync(fake);
        model.Select(PanelPage.Dashboard);

        // A proposal moves the panel to the Shields page and is shown as not yet done.
        model.Propose(ShieldId.EarlyIntent, 42);

        Assert.Equal(PanelPage.Shields, model.Views.Shell.Page);
        Assert.False(model.Views.Shields.EarlyIntentProposal!.Done);

        // Applying it stores 42 as a trip line of 420 milli.
        Assert.Equal("", await model.ApplyProposalAsync(default));

        Assert.True(model.Views.Shields.EarlyIntentProposal!.Done);
        Assert.Equal(420, fake.Status.Settings.TripLines.EarlyIntentMilli);

        // Leaving the page clears the proposal.
        model.Select(PanelPage.Dashboard);
        Assert.Null(model.Proposal);
    }
}
