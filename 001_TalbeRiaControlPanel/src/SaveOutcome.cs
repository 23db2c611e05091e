namespace TalbeRia.ControlPanel;

/// <summary>
/// The outcome of one save: whether anything was written, why not, and whether
/// a failure should be kept quiet.
/// </summary>
public readonly record struct SaveOutcome(bool Applied, string? Reason = null, bool Quiet = false)
{
    /// <summary>
    /// A static property of a readonly struct hands back a copy on each read.
    /// </summary>
    public static SaveOutcome Success { get; } = new(true);

    /// <summary>
    /// A failure with no reason shows as plain "Not saved". Refused also gives this for a null
    /// refusal.
    /// </summary>
    public static SaveOutcome Failure(string? reason = null) => new(false, reason);

    /// <summary>Nothing written, and nothing to say about it.</summary>
    public static SaveOutcome Quieted { get; } = new(false, null, Quiet: true);

    /// <summary>
    /// Turns what the service said into a save outcome, the one place a
    /// <see cref="Reason"/> becomes the words a failed save is shown with.
    /// A frozen refusal is quiet.
    /// </summary>
    public static SaveOutcome Refused(Reason? refusal, ServiceStatus status) => refusal switch
    {
        null => Failure(),
        TalbeRia.ControlPanel.Reason.SettingsFreeze => Quieted,
        { } value => Failure(CustomerCopy.ReasonText(value, status)),
    };
}
