namespace TalbeRia.ControlPanel;


/// <summary>
/// The read-only view of one place's settings.
/// </summary>
/// <param name="Tier">How tightly this place holds.</param>
/// <param name="DelayMinutes">The delay, in minutes.</param>
/// <param name="Partner">The channel of this place, if any.</param>
/// <param name="YouthArmed">Whether the boundary story is armed.</param>
/// <param name="RecoveryMasked">The masked recovery value, or <c>null</c>.</param>
/// <param name="SilenceAlertDays">The silence alert, days, or
/// <c>null</c> for Off.</param>
/// <param name="Frozen">Non-<c>null</c> when this place is frozen.</param>
public sealed record PlaceSummary(
    int Tier,
    uint DelayMinutes = 0,
    PlacePartner? Partner = null,
    bool YouthArmed = false,
    string? RecoveryMasked = null,
    byte? SilenceAlertDays = null,
    PlaceFrozen? Frozen = null)
{
}
