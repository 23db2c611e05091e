namespace TalbeRia.ControlPanel;

/// <summary>
/// The ids of the grace period preferences as they are sent, with helpers that build a change
/// for them.
/// </summary>
public static class PreferenceIds
{
    /// <summary>
    /// The general grace period, in ms: how long a distracting page stays open before it
    /// closes. A whole-number value up to <see cref="GraceMaxMs"/>.
    /// </summary>
    public const string GraceMs = "grace_ms";

    /// <summary>Whether a suggestive page also stays open for the grace period.</summary>
    public const string EarlyIntentGrace = "early_intent_grace";

    /// <summary>The longest grace period, in seconds.</summary>
    public const int GraceMaxSeconds = 60;
    /// <summary>
    /// 60 seconds times 1000 gives 60,000 ms. The 1000UL suffix makes the product a ulong, the same
    /// type a Number change carries.
    /// </summary>
    public const ulong GraceMaxMs = GraceMaxSeconds * 1000UL;

    /// <summary>
    /// The youth grace period, in ms. A whole-number value up to <see cref="GraceMaxMs"/>.
    /// </summary>
    public const string YouthGraceMs = "youth.grace_ms";

    /// <summary>A switch change for the given id.</summary>
    public static PreferenceChange Switch(string id, bool on) => new(id, new PreferenceValue.Switch(on));

    /// <summary>A number change for the given id.</summary>
    public static PreferenceChange Number(string id, ulong value) => new(id, new PreferenceValue.Number(value));
}
