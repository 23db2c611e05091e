
namespace TalbeRia.ControlPanel;

/// <summary>
/// What the window does with the answer Supervision gave it. Named cases instead of
/// booleans, so that different answers can be told apart.
/// </summary>
public static class UnlockAttempt
{
    /// <remarks>
    /// A locked-out <i>password</i> is reported separately from a wrong one, so the window
    /// can say why the button went away.
    /// </remarks>
    public static UnlockAttemptStep Judge(UnlockResult result) => result switch
    {
        { Kind: UnlockResultKind.Failed, Reason: Reason.PasswordRejected } password
            => password.LockoutRemainingMs is > 0
                ? UnlockAttemptStep.LockedOut
                : UnlockAttemptStep.WrongPassword,
        // Too many password guesses.
        { Kind: UnlockResultKind.Failed, Reason: Reason.TooManyAttempts } => UnlockAttemptStep.LockedOut,
        { Kind: UnlockResultKind.Failed, Reason: Reason.CodeMismatch } => UnlockAttemptStep.WrongCode,

        // A partner code that can no longer be used.
        { Kind: UnlockResultKind.Failed, Reason: Reason.CodeInvalidated or Reason.CodeAttemptsUsed or Reason.CodeExpired }
            => UnlockAttemptStep.CodeCancelled,

        _ => UnlockAttemptStep.Close,
    };

    /// <summary>Which field is emptied is the shell's job.</summary>
    public static string CodeMessage(UnlockAttemptStep step) => step is UnlockAttemptStep.CodeCancelled
        ? CustomerCopy.ReasonText(Reason.CodeAttemptsUsed)
        : CustomerCopy.ReasonText(Reason.CodeMismatch);
}
