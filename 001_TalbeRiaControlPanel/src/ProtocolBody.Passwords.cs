/*
 * Declares nested ProtocolBody records. Each record that carries a password, code or new password
 * overrides PrintMembers, so its generated ToString shows a fixed placeholder instead of the
 * values.
 */
using System.Text;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Body types and DTOs for the protocol schema.
/// </summary>
public abstract partial record ProtocolBody
{
    public sealed partial record SetPartner : ProtocolBody;

    public sealed record RemovePartner(
        string Password = "") : ProtocolBody
    {
        protected override bool PrintMembers(StringBuilder builder)
        {
            // The generated ToString wraps this as "RemovePartner { redacted }". Returning true
            // adds the space before the closing brace, and not calling base keeps Password out of
            // the text.
            builder.Append("redacted");
            return true;
        }
    }

    /// <summary>
    /// Password defaults to the empty string, and equality still compares it even though ToString
    /// hides it.
    /// </summary>
    public sealed record SwitchRecoveryToAccount(
        string Password = "") : ProtocolBody
    {
        protected override bool PrintMembers(StringBuilder builder)
        {
            builder.Append("redacted");
            return true;
        }
    }

    public sealed record SetPassword(string Password) : ProtocolBody
    {
        /// <summary>
        /// Same redaction as RemovePartner.
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            builder.Append("redacted");
            return true;
        }
    }

    /// <summary>
    /// One override replaces the whole member list, so both Current and NewPassword are hidden.
    /// </summary>
    public sealed record ChangePassword(
        string Current,
        string NewPassword) : ProtocolBody
    {
        /// <summary>
        /// Same redaction as RemovePartner.
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            builder.Append("redacted");
            return true;
        }
    }

    public sealed record ResetPassword(
        string Code,
        string NewPassword) : ProtocolBody
    {
        /// <summary>
        /// Same redaction as RemovePartner.
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            builder.Append("redacted");
            return true;
        }
    }

    /// <summary>
    /// Records from here on keep the default ToString, so their values print in full.
    /// </summary>
    public sealed record ArmUlysses(long EndUnixMs) : ProtocolBody;

    public sealed record UnlockWaitBody(UnlockWait Wait) : ProtocolBody;

    public sealed record SessionResult(SessionOutcome Result) : ProtocolBody;

    public sealed partial record MailResult(
        bool Sent,
        Reason? Reason) : ProtocolBody;
}
