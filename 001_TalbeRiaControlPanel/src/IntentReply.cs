/*
 * Nested sealed records give each outcome its own data: a path when applied, a purpose when an
 * unlock is needed, a reason and an optional setting when refused, and a code when rejected.
 */
namespace TalbeRia.ControlPanel;

/// <summary>
/// What the service did with an intent.
/// </summary>
public abstract record IntentReply
{
    private IntentReply() { }

    public sealed record Applied(string Path) : IntentReply
    {
        /// <summary>
        /// The parameterless form leaves Path empty, and Instance keeps one such value for reuse.
        /// </summary>
        public Applied() : this(string.Empty) { }

        public static Applied Instance { get; } = new();
    }

    public sealed record NeedsUnlock(Purpose Purpose) : IntentReply;

    public sealed record Refused(Reason Reason, string? SettingId = null) : IntentReply;

    public sealed record Down : IntentReply
    {
        private Down() { }

        public static Down Instance { get; } = new();
    }

    public sealed record Rejected(string Code) : IntentReply;
}
