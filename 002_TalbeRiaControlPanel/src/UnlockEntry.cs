namespace TalbeRia.ControlPanel;

/// <summary>When an unlock dialog's submit button may be pressed.</summary>
internal static class UnlockEntry
{
    /// <summary>
    /// With a parent code to type: once a code is on its way (or the person has one) and one is
    /// typed. Otherwise: once a master password is typed.
    /// </summary>
    public static bool CanSubmit(bool parentPresent, bool feedbackInFlight, string? feedback, string? masterPw)
        => parentPresent ? feedbackInFlight && !string.IsNullOrWhiteSpace(feedback) : !string.IsNullOrEmpty(masterPw);
}
