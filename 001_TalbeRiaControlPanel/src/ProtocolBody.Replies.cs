/*
 * Nested sealed records each derive from ProtocolBody, so a body is exactly one of these variants
 * and code reading it tells them apart by type.
 */
using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

/// <summary>The body variants, one per message type.</summary>
public abstract partial record ProtocolBody
{
    public sealed record Welcome(string SessionSid, uint Protocol, string ServiceVersion) : ProtocolBody;
    public sealed record StatusBody(ServiceStatus Status) : ProtocolBody;
    public sealed record PolicyBody(string Bundle) : ProtocolBody;

    /// <summary>Empty body.</summary>
    public sealed record Ack : ProtocolBody
    {
        /// <summary>
        /// With no fields and a private constructor, callers use this shared instance, and since
        /// record equality compares fields, any two Ack values compare equal.
        /// </summary>
        public static Ack Instance { get; } = new();
        private Ack() { }
    }

    /// <summary>Result body variant.</summary>
    public sealed record IntentResult(IntentOutcome Result, string Path = "", uint? Imported = null, IReadOnlyList<SkippedSetting>? Skipped = null) : ProtocolBody;

    /// <summary>Error body variant.</summary>
    public sealed record ErrorBody(ErrorCode Code, Reason? Reason = null) : ProtocolBody;

    public sealed record UninstallAuthorization : ProtocolBody
    {
        /// <summary>
        /// Carries no data, so its type alone is the content, and this single shared instance is
        /// used the same way as Ack's.
        /// </summary>
        public static UninstallAuthorization Instance { get; } = new();
        private UninstallAuthorization() { }
    }

    /// <summary>Result body variant for an uninstall authorization.</summary>
    public sealed partial record UninstallAuthorizationResult(UninstallOutcome Outcome, string? Token = null) : ProtocolBody;

    public sealed partial record MailResult : ProtocolBody;
}
