/*
 * Exercises the Youth page: creating, checking, saving, arming, filling from presets and removing
 * profiles through the panel model. Confirmations come from ScriptedConfirm, and wording checks
 * are answered by the fake's WordingAnswer. Each test starts from Unlocked. It reads YouthCard for
 * what the page shows and fake.Status.Youth for what the service holds. The profile already
 * present has the id "youth".
 */
namespace TalbeRia.ControlPanel.Tests;

public class YouthTests
{
    /// <summary>
    /// The account SID attached to the new profile, picked from the accounts the created card
    /// lists.
    /// </summary>
    const string Parent = "S-1-5-21-1-2-3-1002";

    /// <summary>Tier 1 with settings unlocked, so the Youth page lists its profiles unlocked.</summary>
    static FakeServiceClient Unlocked()
    {
        var fake = Panel.Protected();
        // A general session of 600,000 ms, ten minutes, is what leaves the settings unlocked.
        fake.Status = fake.Status with { Session = new SessionInfo(SessionScope.General, 600_000) };
        return fake;
    }

    [Fact]
    public async Task A_profile_is_created_given_an_account_checked_saved_and_armed()
    {
        var fake = Unlocked();
        var model = await Panel.OpenAsync(fake);

        var id = await model.CreateYouthAsync(default);

        // The new profile gets "youth-2" because "youth" already exists.
        Assert.Equal("youth-2", id);
        Assert.True(model.YouthCard(id)!.IsOpen);
        var card = model.YouthCard(id)!;
        await model.ChangeYouthAsync(YouthChange.Account(card, card.Accounts.Single(a => a.Sid == Parent), true), ScriptedConfirm.No, default);
        model.EditYouthAllowed(id, "Homework and reading");
        // Attaching an account and then editing Allowed leaves the wording unchecked, so it cannot
        // yet be saved and armed.
        Assert.False(model.YouthCard(id)!.Checked);

        await model.CheckYouthWordingAsync(id, default);
        // Same means the check proposed no change, which marks the card Checked.
        Assert.Equal(YouthResultKind.Same, model.YouthCard(id)!.Result);
        Assert.True(model.YouthCard(id)!.Checked);

        Assert.True((await model.SaveYouthWordingAsync(id, ScriptedConfirm.No, default)).Applied);
        card = model.YouthCard(id)!;
        Assert.False(card.Dirty);
        // Arming becomes available only once checked wording has been saved.
        Assert.True(card.ArmedEnabled);

        var confirm = ScriptedConfirm.Yes;
        Assert.True((await model.ChangeYouthAsync(YouthChange.Arm(card), confirm, default)).Applied);
        // Arming asks exactly one question, which the script answers Yes.
        Assert.Single(confirm.Asked);
        Assert.True(model.YouthCard(id)!.IsArmed);
        // The service copy must hold every part of the flow: armed, checked and the saved wording.
        Assert.True(fake.Status.Youth.Single(p => p.Id == id) is { Armed: true, Checked: true, Allowed: "Homework and reading" });
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task A_suggested_wording_is_shown_against_the_typed_one_and_taken_or_dropped(bool accept)
    {
        var fake = Unlocked();
        // Every check returns this suggestion, whatever text it is given.
        fake.WordingAnswer = check => new WordingOutcome.Suggested("Homework, reading and school videos", "");
        var model = await Panel.OpenAsync(fake);
        model.EditYouthAllowed("youth", "homework reading");

        await model.CheckYouthWordingAsync("youth", default);
        var card = model.YouthCard("youth")!;
        Assert.Equal(YouthResultKind.Suggest, card.Result);
        Assert.NotNull(card.AllowedDiff);

        if (accept) model.AcceptYouthSuggestion("youth");
        else model.DiscardYouthSuggestion("youth");

        card = model.YouthCard("youth")!;
        Assert.Equal(YouthResultKind.None, card.Result);
        Assert.Equal(accept ? "Homework, reading and school videos" : "homework reading", card.Draft.Allowed);
        // Both choices clear the result. Taking the suggestion also marks the wording checked,
        // while dropping it keeps the typed text unchecked.
        Assert.Equal(accept, card.Checked);
    }

    [Theory]
    [InlineData(WordingRefusal.RateLimited, "Daily limit reached")]
    [InlineData(WordingRefusal.Unavailable, "Check wording")]
    public async Task A_check_that_is_refused_says_why_under_the_box(WordingRefusal refusal, string label)
    {
        var fake = Unlocked();
        fake.WordingAnswer = check => new WordingOutcome.Refused(refusal, 3600);
        var model = await Panel.OpenAsync(fake);
        model.EditYouthAllowed("youth", "homework reading");

        await model.CheckYouthWordingAsync("youth", default);

        var card = model.YouthCard("youth")!;
        Assert.False(card.Checked);
        Assert.Equal(label, card.CheckLabel);
        // A rate-limit refusal disables the check button under the label "Daily limit reached". An
        // unavailable service keeps the button enabled with its usual label.
        Assert.Equal(refusal == WordingRefusal.Unavailable, card.CheckEnabled);
        if (refusal == WordingRefusal.Unavailable) Assert.Equal(CustomerCopy.YouthHelperRefused(refusal, false), card.HelperText);
        else Assert.StartsWith(CustomerCopy.YouthHelperLimitBase, card.HelperText);
    }

    [Fact]
    public async Task A_profile_with_unchecked_wording_is_refused_when_armed()
    {
        var fake = Unlocked();
        var model = await Panel.OpenAsync(fake);

        // Arming is refused even though the confirmation is scripted Yes, because the wording was
        // never checked.
        var outcome = await model.ChangeYouthAsync(YouthChange.Arm(model.YouthCard("youth")!), ScriptedConfirm.Yes, default);

        Assert.Equal(YouthOutcomeKind.Refused, outcome.Kind);
        // EndsWith lets the message carry a prefix before the reason text.
        Assert.EndsWith(CustomerCopy.ReasonText(Reason.WordingNotChecked, fake.Status), outcome.Message);
        Assert.False(model.YouthCard("youth")!.IsArmed);
    }

    /// <summary>
    /// With nothing typed, the preset fills the box without asking, so the Cancelled answer is
    /// never read. With words typed, one question is asked and only Confirmed replaces them.
    /// </summary>
    [Theory]
    [InlineData("", ConfirmResult.Cancelled, 0, true)]
    [InlineData("My own words", ConfirmResult.Confirmed, 1, true)]
    [InlineData("My own words", ConfirmResult.Cancelled, 1, false)]
    public async Task A_preset_fills_allowed_and_asks_before_replacing_typed_words(
        string typed, ConfirmResult answer, int asked, bool replaced)
    {
        var fake = Unlocked();
        // Emptying the existing profile's Allowed text lets the first row apply a preset to an
        // empty box.
        fake.Status = fake.Status with { Youth = [fake.Status.Youth[0] with { Allowed = "" }] };
        var model = await Panel.OpenAsync(fake);
        if (typed.Length > 0) model.EditYouthAllowed("youth", typed);
        var preset = YouthPreset.All[1];
        var confirm = new ScriptedConfirm(answer);

        Assert.Equal(replaced, await model.UseYouthPresetAsync("youth", preset, confirm, default));

        Assert.Equal(asked, confirm.Asked.Count);
        Assert.Equal(replaced ? preset.Allowed : typed, model.YouthCard("youth")!.Draft.Allowed);
        // A preset changes only the draft; the service copy stays empty until it is saved.
        Assert.Equal("", fake.Status.Youth[0].Allowed);
    }

    [Theory]
    [InlineData(ConfirmResult.Confirmed, false)]
    [InlineData(ConfirmResult.Cancelled, true)]
    public async Task Removing_a_profile_asks_first(ConfirmResult answer, bool kept)
    {
        var fake = Unlocked();
        var model = await Panel.OpenAsync(fake);
        model.OpenYouth("youth");
        var confirm = new ScriptedConfirm(answer);

        await model.RemoveYouthAsync("youth", confirm, default);

        // Exactly one question is asked whatever the answer, and it is identified by its
        // automation id.
        Assert.Equal("dlg-yo-remove", Assert.Single(confirm.Asked).AutomationId);
        Assert.Equal(kept, model.YouthCard("youth") is not null);
        Assert.Equal(kept, fake.Status.Youth.Count == 1);
    }
}
