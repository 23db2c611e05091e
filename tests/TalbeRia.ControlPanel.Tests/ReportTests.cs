/*
 * Exercises ReportModel on held trips served by FakeServiceClient. OpenAsync seeds the fake with a
 * sample hold, builds the model over a history file in the temp folder, and loads it. Each test
 * then sends, cancels or inspects the loaded report. Sending may ask a ScriptedReportPassword for
 * the master password when the trip needs one. A report that goes through adds its code to the
 * history. The history file is unique to each test instance and is deleted by Dispose.
 */
namespace TalbeRia.ControlPanel.Tests;

public sealed class ReportTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own history file and
    /// none sees another's reports.
    /// </summary>
    readonly string _history = Path.Combine(Path.GetTempPath(), $"reports-{Guid.NewGuid():N}.json");

    public void Dispose() => File.Delete(_history);

    /// <summary>
    /// PipeUp is set before LoadAsync, so when up is false the load already meets a stopped
    /// service.
    /// </summary>
    async Task<(FakeServiceClient Fake, ReportModel Report)> OpenAsync(string holdId, bool up = true)
    {
        var fake = FakeServiceClient.Demo();
        fake.Hold = FakeServiceClient.SampleHold(holdId);
        fake.PipeUp = up;
        var report = new ReportModel(holdId, fake, new ReportHistory(_history), () => Panel.Now, () => fake.Status);
        await report.LoadAsync(default);
        return (fake, report);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task A_held_trip_is_loaded_and_reported_with_or_without_its_picture(bool picture)
    {
        var (fake, report) = await OpenAsync("trip-mid");
        Assert.Equal(ReportPhase.Ready, report.Phase);
        Assert.Equal(ReportShield.Distraction, report.Shield);
        Assert.True(report.ImageAvailable);

        report.IncludeImage = picture;
        // The comment is sent trimmed. This trip needs no password, so the prompt is never asked
        // and the report carries no master password.
        report.Comment = "  A work page  ";
        var prompt = new ScriptedReportPassword();
        var outcome = await report.SendAsync(prompt, default);

        Assert.Equal(ReportOutcome.Sent, outcome);
        Assert.Empty(prompt.Asked);
        Assert.Equal(ReportPhase.Sent, report.Phase);
        Assert.Equal(picture, report.SentWithImage);
        Assert.Contains("R-7K3Q", report.SentLine);
        var sent = Assert.Single(fake.Reports);
        Assert.Equal((picture, "A work page", (string?)null), (sent.IncludeImage, sent.Comment, sent.MasterPassword));
        Assert.Equal("R-7K3Q", Assert.Single(report.History).Code);
    }

    [Fact]
    public async Task A_trip_without_a_picture_cannot_include_one()
    {
        var (fake, report) = await OpenAsync("trip-noimage");

        // Asking for a picture on a trip without one is undone by the model, and the report that
        // goes out carries false.
        report.IncludeImage = true;
        await report.SendAsync(new ScriptedReportPassword(), default);

        Assert.False(report.IncludeImage);
        Assert.False(Assert.Single(fake.Reports).IncludeImage);
    }

    [Theory]
    [InlineData(new[] { "fixture-secret" }, ReportOutcome.Sent, 1)]
    [InlineData(new[] { "wrong", "fixture-secret" }, ReportOutcome.Sent, 2)]
    [InlineData(new[] { "wrong" }, ReportOutcome.Abandoned, 2)]
    public async Task A_youth_report_asks_for_the_password_and_again_when_it_is_wrong(
        string[] answers, ReportOutcome outcome, int asked)
    {
        var (fake, report) = await OpenAsync("trip-youth");
        Assert.True(report.NeedsPassword);
        var prompt = new ScriptedReportPassword(answers);

        Assert.Equal(outcome, await report.SendAsync(prompt, default));

        Assert.Equal(asked, prompt.Asked.Count);
        // Wrong is set on the last ask only after an earlier answer was refused, so a single ask
        // is never marked wrong.
        Assert.Equal(asked > 1, prompt.Asked[^1].Wrong);
        Assert.Equal(outcome == ReportOutcome.Sent, fake.Reports.Count == 1);
        if (outcome == ReportOutcome.Abandoned) Assert.Equal(ReportPhase.Ready, report.Phase);
    }

    [Theory]
    [InlineData(SessionScope.General, "Youth edits are unlocked, so the change applies at once.")]
    [InlineData(SessionScope.YouthOnly, "Youth edits are unlocked, so the change applies at once.")]
    [InlineData(null, "This needs the master password.")]
    public async Task A_youth_suggestion_applies_at_once_while_a_session_covers_youth_edits(SessionScope? scope, string need)
    {
        var fake = FakeServiceClient.Demo();
        fake.Status = fake.Status with { Session = scope is { } s ? new SessionInfo(s, 600_000) : null };
        fake.Hold = FakeServiceClient.SampleHold("trip-youth-mid");
        var report = new ReportModel("trip-youth-mid", fake, new ReportHistory(_history), () => Panel.Now, () => fake.Status);
        await report.LoadAsync(default);

        Assert.Equal(SuggestionTarget.Youth, report.Suggestion!.Target);
        Assert.Equal(need, report.Suggestion.Need);
    }

    [Theory]
    [InlineData("trip-gone", true, ReportPhase.Gone)]
    [InlineData("trip-mid", false, ReportPhase.ServiceDown)]
    public async Task A_trip_that_is_gone_or_a_stopped_service_says_so(string holdId, bool up, ReportPhase phase)
    {
        var (_, report) = await OpenAsync(holdId, up);

        Assert.Equal(phase, report.Phase);
        Assert.Equal(ReportOutcome.NotSent, await report.SendAsync(new ScriptedReportPassword(), default));
    }

    [Fact]
    public async Task A_refused_report_stays_open_with_the_reason()
    {
        var (fake, report) = await OpenAsync("trip-mid");
        // The refusal is set after loading, so only the send is refused. The reason's customer
        // text shows, editing stays possible and nothing enters the history.
        fake.ReportRefusal = Reason.ReportRateLimited;

        Assert.Equal(ReportOutcome.NotSent, await report.SendAsync(new ScriptedReportPassword(), default));

        Assert.Equal(CustomerCopy.ReasonText(Reason.ReportRateLimited), report.Error);
        Assert.True(report.CanEdit);
        Assert.Empty(report.History);
    }

    [Fact]
    public async Task Closing_the_window_drops_the_hold_once()
    {
        var (fake, report) = await OpenAsync("trip-mid");

        // The second cancel sends nothing more. There is one CancelReport exchange in total, and
        // the fake no longer holds the trip.
        await report.CancelAsync(default);
        await report.CancelAsync(default);

        Assert.Null(fake.Hold);
        Assert.Single(fake.Exchanges, body => body is ProtocolBody.CancelReport);
    }
}
