using System.Windows;

namespace TalbeRia.ControlPanel;

/// <summary>The fields the protected Tier forms can carry; every text field starts empty.</summary>
public sealed record TierEntry
{
    public string Password { get; init; } = "";
    public string PasswordAgain { get; init; } = "";
    public string PartnerName { get; init; } = "";
    public string PartnerEmail { get; init; } = "";
    /// <summary>
    /// When not set, Mode holds default(PartnerMode).
    /// </summary>
    public PartnerMode Mode { get; init; }
}

/// <summary>The per-field problems a protected Tier form reports; a line is null when its field is well formed.</summary>
public sealed record TierErrors(
    string? Password, string? PasswordAgain, string? PartnerName, string? PartnerEmail)
{
    /// <summary>Whether the whole form is well formed.</summary>
    public bool None =>
        Password is null
        && PasswordAgain is null
        && PartnerName is null
        && PartnerEmail is null;
}
