namespace TalbeRia.ControlPanel;

/// <summary>
/// The outcome of suggesting wording for one place — the (allowed, forbidden)
/// pair, a refusal, or neither.
/// </summary>
public abstract record WordingOutcome
{
    /// <summary>
    /// Only the nested records can reach this constructor, so no other outcome kinds exist.
    /// </summary>
    private WordingOutcome()
    {
    }

    public sealed record Suggested(string Allowed, string Forbidden) : WordingOutcome;

    public sealed record NoSuggestion : WordingOutcome;

    public sealed record Refused(WordingRefusal Reason, ulong? RetryAfterS = null)
        : WordingOutcome;
}
