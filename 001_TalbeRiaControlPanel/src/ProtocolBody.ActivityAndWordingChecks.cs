/*
 * Defines protocol message records for fetching activity rows and for youth-wording and about-text
 * checks, nested in ProtocolBody. Several override PrintMembers so that record ToString output
 * omits free text, personal data or long lists.
 */
using System.Text;
using System.Text.Json;

namespace TalbeRia.ControlPanel;

public abstract partial record ProtocolBody
{
    public sealed partial record PlatformApps : ProtocolBody;

    /// <summary>
    /// Both filters default to null, and Instance is the request with neither set.
    /// </summary>
    public sealed record GetActivity(ulong? KnownRevision = null, ulong? BeforeMs = null) : ProtocolBody
    {
        public static GetActivity Instance { get; } = new(null, null);
    }

    public sealed record Activity(
        IReadOnlyList<ActivityRow> Rows, ulong ClearedThroughMs, ulong Revision = 0, bool More = false)
        : ProtocolBody
    {
        /// <summary>
        /// ToString shows only the row count, such as "Activity { Rows = 3 }".
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            builder.Append("Rows = ").Append(Rows.Count);
            return true;
        }
    }

    public sealed record ActivityUnchanged(ulong Revision) : ProtocolBody;

    public sealed record CheckYouthWording(
        string ProfileId, string Allowed, string Forbidden) : ProtocolBody
    {
        /// <summary>
        /// Only ProfileId is printed; the Allowed and Forbidden text stays out of ToString.
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            builder.Append("ProfileId = ").Append(ProfileId);
            return true;
        }
    }

    public sealed record YouthWordingResult(WordingOutcome Result) : ProtocolBody;

    public sealed record TidyAboutItem(string Text) : ProtocolBody
    {
        protected override bool PrintMembers(StringBuilder builder)
        {
            builder.Append("Text = (hidden)");
            return true;
        }
    }

    public sealed record AboutTidyResult(TidyOutcome Result) : ProtocolBody;

    public sealed record SignInStart(string Email) : ProtocolBody
    {
        /// <summary>
        /// Returning false appends nothing, so ToString gives "SignInStart { }" and never includes
        /// Email.
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder) => false;
    }

    public sealed partial record SignInStarted : ProtocolBody;
}
