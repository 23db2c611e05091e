// === File: ControlPanelTypes.cs ===
namespace TalbeRia.ControlPanel;

public sealed record SessionInfo(SessionScope Scope, ulong RemainingMs);

public abstract record Credential
{
    /// <summary>
    /// The private constructor lets only the nested records derive from Credential, so a credential
    /// is always either a Password or a PartnerCode.
    /// </summary>
    private Credential() { }

    public sealed record Password(string Value) : Credential
    {
        /// <summary>
        /// Replacing the generated member list makes ToString print "Password { redacted }" rather
        /// than the secret value.
        /// </summary>
        protected override bool PrintMembers(System.Text.StringBuilder builder)
        {
            builder.Append("redacted");
            return true;
        }
    }

    public sealed record PartnerCode(string Value) : Credential
    {
        protected override bool PrintMembers(System.Text.StringBuilder builder)
        {
            builder.Append("redacted");
            return true;
        }
    }
}

public abstract record SessionOutcome
{
    /// <summary>
    /// The private constructor limits outcomes to the three nested kinds, so a switch over them can
    /// cover every case.
    /// </summary>
    private SessionOutcome() { }

    public sealed record Opened(SessionScope Scope, ulong RemainingMs) : SessionOutcome;
    public sealed record Closed : SessionOutcome           // nullary singleton, no parens
    {
        private Closed() { }

        /// <summary>
        /// With a private constructor, this instance is the only Closed value.
        /// </summary>
        public static Closed Instance { get; } = new();
    }
    public sealed record Refused(Reason Reason) : SessionOutcome;
}

public sealed record PlacePartner(string FirstName, string EmailMasked, bool Confirmed);

public sealed record PlaceFrozen(FrozenReason Reason, ulong? UntilMs = null);
