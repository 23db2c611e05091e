namespace TalbeRia.ControlPanel;

/// <summary>The result of a control panel request — applied, needing an unlock, or refused with a reason.</summary>
public abstract record IntentOutcome
{
    /// <summary>
    /// The private constructor closes the hierarchy, so only the nested records here can be
    /// outcomes.
    /// </summary>
    private IntentOutcome() { }

    public sealed record Applied : IntentOutcome
    {
        /// <summary>
        /// The private constructor makes Instance the only Applied value callers can get.
        /// </summary>
        private Applied() { }

        public static Applied Instance { get; } = new();
    }

    public sealed record NeedsUnlock(Purpose Purpose) : IntentOutcome;

    public sealed record Refused(Reason Reason, string? SettingId = null) : IntentOutcome;
}

/// <summary>The Support result — applied, or refused.</summary>
public abstract record SupportOutcome
{
    /// <summary>
    /// Closed the same way, so Applied and Refused are the only Support outcomes.
    /// </summary>
    private SupportOutcome() { }

    public sealed record Applied(SupportKind Kind) : SupportOutcome;

    public sealed record Refused(Reason Reason) : SupportOutcome;
}

/// <summary>A record of a Support (recovery) action.</summary>
public sealed record SupportEvent(SupportKind Kind, SupportVia Via, long AtUnixMs);

/// <summary>How Alerts are set toward a partner, as the panel renders it.</summary>
public sealed record PartnerAlerts(bool On, bool Details, AlertsState State);

/// <summary>A masked hint of a partner's address, as the panel shows it.</summary>
public sealed record PartnerHint(string Masked, string? Name = null);
