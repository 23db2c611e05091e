namespace TalbeRia.ControlPanel;

/// <summary>One service surface (Roblox or YouTube) on the Shields page: its on/off value and its
/// reason.</summary>
/// <param name="Platform">Which service box this is.</param>
/// <param name="Id">Stable element id.</param>
/// <param name="Name">The customer-facing box heading.</param>
/// <param name="On">Whether this service is covered right now.</param>
/// <param name="HeldBy">Why the service is held off, or null when it is not held.</param>
public sealed record PlatformBox(PlatformId Platform, string Id, string Name, bool On, string? HeldBy)
{
    /// <summary>
    /// Held comes only from HeldBy, so no separate flag can disagree with the reason; the record
    /// does not tie it to On.
    /// </summary>
    public bool Held => HeldBy is not null;
}
