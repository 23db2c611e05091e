namespace TalbeRia.ControlPanel;

/// <summary>
/// Where the customer's turn to keep or release a permanent lock has come to.
/// </summary>
public enum RestoreChoiceStage
{
    /// <summary>No choice is showing.</summary>
    Idle,
    /// <summary>Waiting on the customer.</summary>
    Choosing,
    /// <summary>The key is holding; the service restores on its next tick.</summary>
    Moving
}

/// <summary>The one inline message a keep or release attempt can show.</summary>
public enum RestoreChoiceError
{
    /// <summary>
    /// No inline message is shown.
    /// </summary>
    None,
    /// <summary>The account password had no matching token.</summary>
    WrongPassword,
    /// <summary>The service refused; <see cref="RestoreChoiceState.Refusal"/> names why.</summary>
    Refused,
    /// <summary>
    /// The command wrote but no answer came. The key is still in force, so
    /// the copy reads as "still in force", not "could not be kept".
    /// </summary>
    NoAnswer
}

/// <summary>
/// Whether a protected account could keep or release a marked permanent lock.
/// </summary>
public enum SignInResolution { Keep, Release }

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
