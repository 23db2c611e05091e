namespace TalbeRia.ControlPanel;

/// <summary>
/// What the customer is being asked about, and how it has gone.
/// </summary>
public sealed record RestoreChoiceState
{
    public RestoreChoiceStage Stage { get; init; }
    public SignInChoice? Check { get; init; }
    public RestoreChoiceError Error { get; init; }
    public Reason? Refusal { get; init; }

    public bool Ack { get; init; }

    /// <summary>
    /// How the service worked out the choice the customer made, from the
    /// same reply that confirmed it.
    /// </summary>
    public SignInResolution? Resolution { get; init; }

    /// <summary>
    /// A refusal still counts as kept, because the lock was not released. Without a Check nothing
    /// was asked, so nothing counts as kept.
    /// </summary>
    public bool Kept => Check is not null &&
        (Stage == RestoreChoiceStage.Moving || Error == RestoreChoiceError.Refused);

    /// <summary>
    /// This is one shared instance. It is immutable, so changes go through "with" copies.
    /// </summary>
    public static readonly RestoreChoiceState Idle = new();
}
