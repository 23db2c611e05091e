/*
 * Drives schedule saving and removal through the panel model against a fake service, checking the
 * outcome kind and what reached the fake. Each test opens a fresh demo fake with Panel.OpenAsync
 * and answers confirmations with a scripted confirm. It then compares the model's schedule cards
 * with the fake's stored schedules and sent intents. Rejected, declined and refused saves must
 * leave the service's schedule list unchanged.
 */
namespace TalbeRia.ControlPanel.Tests;

public class SchedulesTests
{
    /// <summary>
    /// A property, so every read builds a new starter form; the assertions below expect a saved
    /// starter to appear as "Workday focus".
    /// </summary>
    static ScheduleForm Form => ScheduleRules.Starter(1, TimeZoneInfo.Utc);

    /// <summary>A locked form whose hours run right now.</summary>
    static ScheduleForm RunningLocked()
    {
        // Minute of the day, 0 to 1439, taken from the panel's clock.
        var minute = (int)Panel.Now.TimeOfDay.TotalMinutes;
        // Adding 1380 (1440 minus 60) starts the window an hour ago, and the end is an hour ahead,
        // so the current minute is always inside. For example, at 00:30 the minute is 30, giving a
        // start of 1410 (23:30) and an end of 90 (01:30), which wraps past midnight. All seven
        // days are on, so the weekday does not matter.
        return Form with { Name = "Lock now", Days = [.. Enumerable.Repeat(true, 7)],
            StartMinute = (minute + 1380) % 1440, EndMinute = (minute + 60) % 1440, Locked = true };
    }

    [Fact]
    public async Task A_schedule_is_added_edited_and_removed()
    {
        var fake = FakeServiceClient.Demo();
        var model = await Panel.OpenAsync(fake);

        // The confirm answers no, yet the outcome is Saved, so adding this unlocked schedule does
        // not depend on a confirmation.
        var added = await model.SaveScheduleAsync(Form, ScriptedConfirm.No);
        Assert.Equal(ScheduleOutcomeKind.Saved, added.Kind);
        var card = Assert.Single(model.Views.Schedules.Cards, card => card.Name == "Workday focus");

        // The edit starts from the row the fake stored, turned back into a form, so it keeps the
        // same Id.
        var saved = fake.Status.Schedules.Single(schedule => schedule.Id == card.Id);
        var edited = await model.SaveScheduleAsync(ScheduleRules.FromDraft(saved) with { Name = "Deep work" }, ScriptedConfirm.No);
        Assert.Equal(ScheduleOutcomeKind.Saved, edited.Kind);
        Assert.Equal("Deep work", model.Views.Schedules.CardFor(card.Id)?.Name);
        // Two cards: the demo's existing schedule plus the edited one, which shows the edit
        // replaced the card rather than adding a third.
        Assert.Equal(2, model.Views.Schedules.Cards.Count);

        // Kept in a variable so the questions it received can be counted: removal asks exactly
        // once.
        var confirm = ScriptedConfirm.Yes;
        var removed = await model.RemoveScheduleAsync(card.Id, confirm, default);
        Assert.Equal(ScheduleOutcomeKind.Saved, removed.Kind);
        Assert.Single(confirm.Asked);
        Assert.Null(model.Views.Schedules.CardFor(card.Id));
    }

    /// <summary>
    /// Each row makes one field invalid. "FOCUS" clashes with a schedule name already in the demo.
    /// A start of 1020 equals the starter form's end minute, so the start and end fall on the same
    /// minute.
    /// </summary>
    [Theory]
    [InlineData("", true, 540, ScheduleField.Name, "Give the schedule a name.")]
    [InlineData("   ", true, 540, ScheduleField.Name, "Give the schedule a name.")]
    [InlineData("FOCUS", true, 540, ScheduleField.Name, "Another schedule already uses that name.")]
    [InlineData("Quiet", false, 540, ScheduleField.Days, "Choose at least one day.")]
    [InlineData("Quiet", true, 1020, ScheduleField.Hours, "The start and end are the same minute. Choose a different end time.")]
    public async Task A_form_error_is_shown_above_its_box_and_nothing_is_sent(
        string name, bool anyDay, int start, ScheduleField field, string text)
    {
        var fake = FakeServiceClient.Demo();
        var model = await Panel.OpenAsync(fake);
        var form = Form with { Name = name, StartMinute = start, Days = [.. Enumerable.Repeat(anyDay, 7)] };

        // The confirm answers yes, so an Invalid outcome can only come from the form checks.
        var outcome = await model.SaveScheduleAsync(form, ScriptedConfirm.Yes);

        Assert.Equal(ScheduleOutcomeKind.Invalid, outcome.Kind);
        Assert.Contains(new ScheduleError(field, text), outcome.FieldErrors);
        // CheckSchedule must report the same errors that the save returned.
        Assert.Equal(outcome.FieldErrors, model.CheckSchedule(form));
        Assert.DoesNotContain(fake.Intents, intent => intent is Intent.UpsertSchedule);
    }

    [Theory]
    [InlineData(ConfirmResult.Cancelled, ScheduleOutcomeKind.Declined)]
    [InlineData(ConfirmResult.Confirmed, ScheduleOutcomeKind.Saved)]
    public async Task A_locked_schedule_that_starts_at_once_asks_first(ConfirmResult answer, ScheduleOutcomeKind kind)
    {
        var fake = FakeServiceClient.Demo();
        var model = await Panel.OpenAsync(fake);
        var confirm = new ScriptedConfirm(answer);

        var outcome = await model.SaveScheduleAsync(RunningLocked(), confirm);

        Assert.Equal("Lock it now?", Assert.Single(confirm.Asked).Title);
        Assert.Equal(kind, outcome.Kind);
        // The fake holds a locked row only when the save went through.
        Assert.Equal(kind == ScheduleOutcomeKind.Saved, fake.Status.Schedules.Any(schedule => schedule.LockedRow));
    }

    [Fact]
    public async Task A_running_locked_schedule_can_be_neither_removed_nor_edited()
    {
        var fake = FakeServiceClient.Demo();
        var model = await Panel.OpenAsync(fake);
        // A yes answer makes the running locked schedule get stored before the guards are tried.
        await model.SaveScheduleAsync(RunningLocked(), ScriptedConfirm.Yes);
        var locked = fake.Status.Schedules.Single(schedule => schedule.LockedRow);

        var removed = await model.RemoveScheduleAsync(locked.Id, ScriptedConfirm.Yes, default);
        var edited = await model.SaveScheduleAsync(ScheduleRules.FromDraft(locked) with { Name = "Open" }, ScriptedConfirm.Yes);

        // Removal reports the guard through Refusal, while the edit reports it as a Refused
        // outcome. The stored row keeps its name "Lock now".
        Assert.Equal(ScheduleGuardKind.RefusedRunning, removed.Refusal?.Kind);
        Assert.Equal(ScheduleOutcomeKind.Refused, edited.Kind);
        Assert.False(model.GuardSchedule(locked.Id)!.Allowed);
        Assert.Contains(fake.Status.Schedules, schedule => schedule.Id == locked.Id && schedule.Name == "Lock now");
    }

    /// <summary>
    /// "focus" exists but the removal is cancelled. "gone" is confirmed but unknown. Both must
    /// report Declined and send no delete.
    /// </summary>
    [Theory]
    [InlineData("focus", ConfirmResult.Cancelled)]
    [InlineData("gone", ConfirmResult.Confirmed)]
    public async Task A_removal_declined_or_of_an_unknown_schedule_keeps_the_list(string id, ConfirmResult answer)
    {
        var fake = FakeServiceClient.Demo();
        var model = await Panel.OpenAsync(fake);

        var outcome = await model.RemoveScheduleAsync(id, new ScriptedConfirm(answer), default);

        Assert.Equal(ScheduleOutcomeKind.Declined, outcome.Kind);
        Assert.NotNull(model.Views.Schedules.CardFor("focus"));
        Assert.DoesNotContain(fake.Intents, intent => intent is Intent.DeleteSchedule);
    }

    [Theory]
    [InlineData(Reason.SettingsFreeze, ScheduleOutcomeKind.Refused)]
    [InlineData(Reason.BadPayload, ScheduleOutcomeKind.NotSaved)]
    public async Task A_save_the_service_refuses_is_shown_as_a_guard_or_a_notice(Reason reason, ScheduleOutcomeKind kind)
    {
        var fake = FakeServiceClient.Demo();
        // The freeze flag is set only for the freeze row, so that row's refusal is shown as a
        // frozen guard.
        fake.Status = fake.Status with { SettingsFreeze = reason == Reason.SettingsFreeze };
        // The fake answers the next setting change with a refusal carrying the row's reason.
        fake.NextSettingReply = new IntentReply.Refused(reason);
        var model = await Panel.OpenAsync(fake);

        var outcome = await model.SaveScheduleAsync(Form, ScriptedConfirm.Yes);

        Assert.Equal(kind, outcome.Kind);
        // A freeze refusal becomes a RefusedFrozen guard. Any other reason becomes a NotSaved
        // notice that uses the customer text for that reason.
        if (kind == ScheduleOutcomeKind.Refused) Assert.Equal(ScheduleGuardKind.RefusedFrozen, outcome.Refusal?.Kind);
        else Assert.Equal(CustomerCopy.ReasonText(reason, fake.Status), outcome.Notice);
        Assert.DoesNotContain(fake.Status.Schedules, schedule => schedule.Name == "Workday focus");
    }
}
