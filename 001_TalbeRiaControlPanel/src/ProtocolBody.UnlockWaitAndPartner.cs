using System.Text;

namespace TalbeRia.ControlPanel;

public abstract partial record ProtocolBody
{
    /// Discriminated union of events the agent emits toward the Control Panel.
    public sealed partial record AgentEvent : ProtocolBody;

    /// Open the session.
    public sealed record OpenSession(Credential Credential) : ProtocolBody;

    /// Submit one Intent.
    public sealed record IntentBody(Intent Intent) : ProtocolBody;

    /// Lock again.
    public sealed record Relock : ProtocolBody
    {
        /// <summary>
        /// The private constructor leaves Instance as the only way to get a value. The record has
        /// no members, so every Relock compares equal anyway.
        /// </summary>
        private Relock() { }

        public static Relock Instance { get; } = new();
    }

    /// Submit the password the household must type to release the Lock.
    public sealed record StartUnlockWait(string Password) : ProtocolBody
    {
        /// <summary>
        /// Replaces the generated member list so ToString on this record never prints the password;
        /// the result reads "StartUnlockWait { redacted }".
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            builder.Append("redacted");
            // Returning true tells the generated ToString that text was appended, so it adds the
            // space before the closing brace.
            return true;
        }
    }

    /// End a currently active Unlock Wait. No effect outside an Unlock Wait.
    public sealed record ActivateUnlockWait : ProtocolBody
    {
        private ActivateUnlockWait() { }

        public static ActivateUnlockWait Instance { get; } = new();
    }

    /// End a currently active Unlock Wait without unlocking.
    public sealed record CancelUnlockWait : ProtocolBody
    {
        private CancelUnlockWait() { }

        public static CancelUnlockWait Instance { get; } = new();
    }

    /// The Control Panel is requesting the partner code as a fallback to
    /// emailed delivery. Ignored when no partner is configured.
    public sealed record RequestPartnerCode : ProtocolBody
    {
        private RequestPartnerCode() { }

        public static RequestPartnerCode Instance { get; } = new();
    }

    /// Ask the agent for the recovery code. The next transition into Locked
    /// with reason RecoveryCode carries the code in its ReasonBody.
    public sealed record RequestRecoveryCode : ProtocolBody
    {
        private RequestRecoveryCode() { }

        public static RequestRecoveryCode Instance { get; } = new();
    }

    /// Re-deliver the download link to the configured partner. Ignored
    /// when no partner is configured.
    public sealed record ResendPartnerInvite : ProtocolBody
    {
        private ResendPartnerInvite() { }

        public static ResendPartnerInvite Instance { get; } = new();
    }

    /// Cancel a pending partner-onboarding invite.
    public sealed record CancelPartnerInvite : ProtocolBody
    {
        private CancelPartnerInvite() { }

        public static CancelPartnerInvite Instance { get; } = new();
    }

    /// Set or clear the partner.
    /// `Email = null` clears the partner; the Name and Password fields are ignored.
    /// `Password != ""` requires the household password.
    public sealed partial record SetPartner(string Name, string? Email, string Password = "") : ProtocolBody
    {
        /// <summary>
        /// Hides Name and Email as well as Password from ToString, so logging a SetPartner shows
        /// only "SetPartner { redacted }".
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            builder.Append("redacted");
            return true;
        }
    }
}
