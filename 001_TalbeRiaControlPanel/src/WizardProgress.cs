namespace TalbeRia.ControlPanel;

/// <summary>
/// The wizard's own progress, and only that - what lets a half-finished setup continue later
/// instead of starting again. Reading it back gives nothing for a file that is not valid JSON.
/// </summary>
public sealed record WizardProgress
{
    /// <summary>The position of the act that shows.</summary>
    public int Step { get; init; } = 1;

    /// <summary>The chosen protection level; 0 while not yet chosen.</summary>
    public int Tier { get; init; }

    /// <summary>Did the person tick the early-intent box?</summary>
    public bool EarlyIntent { get; init; }

    /// <summary>Whether the early-intent grace period applies.</summary>
    public bool EarlyIntentGrace { get; init; }

    /// <summary>Whether distraction blocking is on.</summary>
    public bool Distraction { get; init; }

    /// <summary>The ticked category set.</summary>
    public ScopeFlags Categories { get; init; } = ScopeFlags.AllOff;

    /// <summary>Did the person ask for the cooling-off step at all?</summary>
    public bool CoolOff { get; init; }

    /// <summary>
    /// The defaults 3, 3 and 10 are kept even while CoolOff is off, so ticking it later starts from
    /// them.
    /// </summary>
    public int CoolCount { get; init; } = 3;

    public int CoolWindowMinutes { get; init; } = 3;

    public int CoolBlockMinutes { get; init; } = 10;

    /// <summary>Whether the safe-reveal box is ticked.</summary>
    public bool SafeReveal { get; init; }

    /// <summary>Whether the journal is kept redacted; on by default.</summary>
    public bool Redact { get; init; } = true;

    public string ToJson()
    {
        // Default options write the property names as declared. Renaming a property means an older
        // file's value for it is not read back.
        return System.Text.Json.JsonSerializer.Serialize(this);
    }

    /// <summary>
    /// null on malformed JSON rather than a thrown exception, so the wizard simply starts fresh.
    /// </summary>
    public static WizardProgress? FromJson(string json)
    {
        ArgumentNullException.ThrowIfNull(json);
        try
        {
            // Missing properties keep their initialiser defaults, and unknown ones are ignored.
            // The JSON literal null returns null without throwing. Empty or mistyped input throws
            // JsonException.
            return System.Text.Json.JsonSerializer.Deserialize<WizardProgress>(json);
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }
}
