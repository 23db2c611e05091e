namespace TalbeRia.ControlPanel;

/// <summary>
/// Decides whether a 15 minute session that has ended is owed a message.
/// </summary>
public static class SessionEnd
{
    /// <summary>
    /// The allowance between the session's remaining time and the time that has
    /// passed since it was read.
    /// </summary>
    public static readonly TimeSpan Slack = TimeSpan.FromSeconds(3);

    /// <summary>
    /// The customer-facing line for an observed session-to-locked transition, or
    /// <c>null</c> when none is owed. A session still running in the same scope
    /// owes nothing, and neither does one that had more time left than has passed
    /// since <paramref name="readAt"/> (plus <see cref="Slack"/>).
    /// </summary>
    public static string? Notice(
        SessionInfo? before, DateTimeOffset readAt,
        ServiceStatus? after, DateTimeOffset now)
    {
        // Without both readings there is nothing to compare. A session still present in the same
        // scope is running; one now absent or in another scope counts as ended.
        if (before is null || after is null || after.Session?.Scope == before.Scope)
        {
            return null;
        }

        // With 60 000 ms left, a locked status seen 56 s after the read owes nothing, since 60 s
        // is more than 59 s. One seen 57 s after owes the message, since 60 s is not more than 60
        // s.
        if (TimeSpan.FromMilliseconds(before.RemainingMs) > (now - readAt) + Slack)
        {
            return null;
        }

        // Only a Youth-only session gets the Youth wording; every other scope gets the settings
        // wording.
        return before.Scope == SessionScope.YouthOnly
            ? "15 minutes are up, so Youth edits are locked again."
            : "15 minutes are up, so settings are locked again.";
    }
}
