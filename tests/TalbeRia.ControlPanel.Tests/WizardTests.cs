/*
 * Drives the first-run setup wizard against a fake service client. It checks what each step
 * accepts, where setup stops and what reaches the service when it finishes. Each test builds its
 * fake with FirstRun and opens a model with Panel.OpenAsync. It then picks a tier and moves
 * forward with WizardNextAsync, either directly or through StepToAsync. Results are read back from
 * the model's wizard view and from the fake's Status and MasterPassword. Saved progress is
 * round-tripped through JSON to check how resuming works.
 */
namespace TalbeRia.ControlPanel.Tests;

public class WizardTests
{
    static FakeServiceClient FirstRun()
    {
        var fake = FakeServiceClient.Demo();
        // Marks the demo status as a first run at tier 0 with no delay, so opening the panel shows
        // the wizard at step 1. Any delay seen after finishing therefore comes from the wizard.
        fake.Status = fake.Status with { FirstRun = true, Tier = 0, DelayMs = 0 };
        return fake;
    }

    /// <summary>
    /// Calls WizardNextAsync until the wizard reaches the given step. It never ends if a step
    /// refuses to advance, so callers must first fill in whatever the earlier steps require.
    /// </summary>
    static async Task StepToAsync(PanelModel model, int step)
    {
        while (model.Views.Wizard.Step < step) await model.WizardNextAsync(default);
    }

    [Fact]
    public async Task Setup_runs_from_the_first_step_to_finish_and_applies_the_choices()
    {
        var fake = FirstRun();
        var model = await Panel.OpenAsync(fake);
        Assert.True(model.Views.Wizard.ShowWizard);
        Assert.Equal(1, model.Views.Wizard.Step);

        model.ChooseWizardTier(1);
        await StepToAsync(model, 5);
        model.SetWizardSwitch(WizardSwitch.SafeReveal, true);
        model.SetWizardText(WizardField.Password, "new-secret");
        model.SetWizardText(WizardField.PasswordAgain, "new-secret");
        await model.WizardNextAsync(default);
        // At tier 1 the password step leads straight to step 7, skipping step 6, which tier 2
        // visits for the partner details. So the number shown counts one fewer.
        Assert.Equal(7, model.Views.Wizard.Step);
        Assert.Equal(6, model.Views.Wizard.StepNumber);

        await model.WizardNextAsync(default);

        // Finishing at tier 1 clears FirstRun, records the password and sets a delay of 3,600,000
        // ms, which is one hour.
        Assert.True(fake.Status is { FirstRun: false, Tier: 1, PasswordSet: true, DelayMs: 3_600_000 });
        Assert.True(fake.Status.Settings.SafeReveal);
        Assert.Equal("new-secret", fake.MasterPassword);
        Assert.False(model.Views.Wizard.ShowWizard);
        Assert.True(model.SetupJustFinished);
        // The model already shows the Dashboard, so nothing publishes and the window paints on.
        Assert.False(model.ShowDashboardAfterSetup());
        Assert.True(model.Views.Dashboard.ShowFirstRun);
    }

    [Theory]
    [InlineData("abc", "abc", "Use at least 4 characters.", "")]
    [InlineData("abcd", "abce", "", "The two passwords don't match. Type it again.")]
    public async Task A_password_the_step_refuses_keeps_setup_on_that_step(string password, string again, string error, string againError)
    {
        var fake = FirstRun();
        var model = await Panel.OpenAsync(fake);
        model.ChooseWizardTier(1);
        await StepToAsync(model, 5);
        model.SetWizardText(WizardField.Password, password);
        model.SetWizardText(WizardField.PasswordAgain, again);

        await model.WizardNextAsync(default);

        var view = model.Views.Wizard;
        Assert.Equal(5, view.Step);
        Assert.Equal((error, againError), (view.Errors.Password, view.Errors.PasswordAgain));
        // A FocusSerial of 1 shows that the refused attempt moved focus once, toward the box in
        // error.
        Assert.Equal(1, view.FocusSerial);
    }

    [Fact]
    public async Task A_bad_partner_address_holds_setup_on_the_partner_step()
    {
        var model = await Panel.OpenAsync(FirstRun());
        model.ChooseWizardTier(2);
        await StepToAsync(model, 5);
        model.SetWizardText(WizardField.Password, "new-secret");
        model.SetWizardText(WizardField.PasswordAgain, "new-secret");
        await model.WizardNextAsync(default);
        Assert.Equal(6, model.Views.Wizard.Step);
        model.SetWizardText(WizardField.PartnerName, "Sam");
        model.SetWizardText(WizardField.PartnerEmail, "sam@");

        await model.WizardNextAsync(default);

        Assert.Equal(6, model.Views.Wizard.Step);
        Assert.Equal("That email address does not look right.", model.Views.Wizard.Errors.PartnerEmail);
    }

    [Fact]
    public async Task A_finish_the_service_refuses_stays_on_the_summary_and_says_why()
    {
        var fake = FirstRun();
        var model = await Panel.OpenAsync(fake);
        await StepToAsync(model, 7);
        // The refusal is queued only after step 7 is reached, so the earlier steps advance
        // normally and only the finishing request is refused.
        fake.NextSettingReply = new IntentReply.Refused(Reason.BadPayload);

        await model.WizardNextAsync(default);

        Assert.True(model.Views.Wizard.ShowWizard);
        Assert.Equal(7, model.Views.Wizard.Step);
        Assert.NotEqual("", model.Views.Wizard.Alert);
        Assert.True(fake.Status.FirstRun);
        Assert.False(model.SetupJustFinished);
    }

    /// <summary>
    /// Each row gives the tier, the step saved and the step expected on resume. At tier 0 a saved
    /// step 4 or 7 comes back unchanged, while at tier 1 a saved step 7 comes back as step 5.
    /// </summary>
    [Theory]
    [InlineData(0, 4, 4)]
    [InlineData(1, 7, 5)]
    [InlineData(0, 7, 7)]
    public async Task Progress_saved_between_runs_resumes_where_it_may(int tier, int reached, int resumed)
    {
        var first = await Panel.OpenAsync(FirstRun());
        first.ChooseWizardTier(tier);
        first.SetWizardSwitch(WizardSwitch.CoolOff, true);
        first.SetWizardCoolNumber(CoolOffNumber.Block, 500);
        first.SetWizardStep(reached);
        var saved = first.Progress.ToJson();

        var again = await Panel.OpenAsync(FirstRun());
        again.ResumeWizard(WizardProgress.FromJson(saved)!);

        var view = again.Views.Wizard;
        Assert.Equal(resumed, view.Step);
        Assert.Equal(tier, view.Tier);
        Assert.True(view.CoolOff);
        // The 500 set before saving comes back as 120 minutes after resuming.
        Assert.Equal(120, view.CoolBlockMinutes);
    }
}
