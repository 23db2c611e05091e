/*
 * Holds the setup wizard's state as immutable records. WizardDraft gathers the settings and text
 * inputs, and WizardErrors keeps one message per text field plus a locked-hours flag. Every change
 * is made by copying with `with`, so each edit yields a new record instead of altering one that
 * other code may hold.
 */
namespace TalbeRia.ControlPanel;

#region Errors & Focus

/// <summary>
/// Immutable value object representing errors that may be stored into the messages
/// for the error box region.
/// </summary>
public sealed record WizardErrors
{
    /// <summary>
    /// An empty string means no error; Any and First test Length, so even a whitespace-only message
    /// counts as an error.
    /// </summary>
    public string Password { get; init; } = "";

    public string PasswordAgain { get; init; } = "";

    public string PartnerName { get; init; } = "";

    public string PartnerEmail { get; init; } = "";

    public string DisplayName { get; init; } = "";

    /// <summary>
    /// Locked hours are a flag, not text, so Of, With and First never see it; only Any counts it.
    /// </summary>
    public bool LockedHours { get; init; }

    /// <summary>Empty of errors.</summary>
    public static WizardErrors None { get; } = new();

    /// <summary>True when any field carries a message or locked hours are in error.</summary>
    public bool Any => Password.Length > 0 || PasswordAgain.Length > 0 || PartnerName.Length > 0
        || PartnerEmail.Length > 0 || DisplayName.Length > 0 || LockedHours;

    /// <summary>
    /// Any WizardField value other than the four named ones reads DisplayName.
    /// </summary>
    public string Of(WizardField field) => field switch
    {
        WizardField.Password => Password,
        WizardField.PasswordAgain => PasswordAgain,
        WizardField.PartnerName => PartnerName,
        WizardField.PartnerEmail => PartnerEmail,
        _ => DisplayName
    };

    /// <summary>
    /// Returns a changed copy and leaves this instance as it is; it falls back to DisplayName in
    /// the same way as Of.
    /// </summary>
    public WizardErrors With(WizardField field, string message) => field switch
    {
        WizardField.Password => this with { Password = message },
        WizardField.PasswordAgain => this with { PasswordAgain = message },
        WizardField.PartnerName => this with { PartnerName = message },
        WizardField.PartnerEmail => this with { PartnerEmail = message },
        _ => this with { DisplayName = message }
    };

    /// <summary>
    /// Walks the WizardField values in declaration order. The nullable cast makes FirstOrDefault
    /// return null when no message is set, rather than the enum's zero value.
    /// </summary>
    public WizardField? First =>
        Enum.GetValues<WizardField>().Cast<WizardField?>().FirstOrDefault(name => Of(name!.Value).Length > 0);
}

public sealed record WizardDraft
{
    public bool EarlyIntent { get; init; }

    public bool EarlyIntentGrace { get; init; }

    public bool Distraction { get; init; }

    public ScopeFlags Categories { get; init; } = ScopeFlags.AllOff;

    public ScopeFlags Remembered { get; init; } = ScopeFlags.AllOff;

    public bool CoolOff { get; init; }

    public int CoolCount { get; init; } = 3;

    public int CoolWindowMinutes { get; init; } = 3;

    public int CoolBlockMinutes { get; init; } = 10;

    public bool SafeReveal { get; init; }

    /// <summary>The pick this window implies.</summary>
    public DistractionChoice Way => new(Distraction, Categories, Remembered);

    public DistractionPending Pending { get; init; }

    public bool CategoriesOpen { get; init; } = true;

    public bool CategoriesShown { get; init; }

    public bool Redact { get; init; } = true;

    public string PartnerName { get; init; } = "";

    public string PartnerEmail { get; init; } = "";

    public string DisplayName { get; init; } = "";

    /// <summary>
    /// Starts as the shared empty instance, so a new draft reports no errors until a message is
    /// added with With.
    /// </summary>
    public WizardErrors Errors { get; init; } = WizardErrors.None;

    public int FocusSerial { get; init; }

    public bool Busy { get; init; }

    public bool WasFirstRun { get; init; }

    public PartnerMode PartnerMode { get; init; }

    public WizardHow? How { get; init; }

    /// <summary>
    /// Starts at 60 minutes.
    /// </summary>
    public ulong DelayMinutes { get; init; } = 60;

    public LockedHoursForm Locked { get; init; } = new();
}
#endregion Errors & Focus
