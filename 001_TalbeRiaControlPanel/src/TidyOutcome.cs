namespace TalbeRia.ControlPanel;

/// <summary>
/// The outcome of suggesting a tidied text for one place — the suggested
/// text, a refusal, or neither.
/// </summary>
public abstract record TidyOutcome
{
    private TidyOutcome()
    {
    }

    public sealed record Suggested(string Text) : TidyOutcome;

    public sealed record NoSuggestion : TidyOutcome;

    /// <summary>
    /// RetryAfterS stays null when the refusal carries no retry delay.
    /// </summary>
    public sealed record Refused(WordingRefusal Reason, ulong? RetryAfterS = null)
        : TidyOutcome;
}
