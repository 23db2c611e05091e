using System;
using System.Linq;

namespace TalbeRia.ControlPanel;

/// The pending-invite card's rendering, chosen by invite state.
/// One clear primary action per state; the state word always travels with a
/// tag.
public sealed record PartnerInviteView
{
    /// The invited partner's name.
    public string Name { get; init; } = string.Empty;

    /// The masked address -- never the full one; <see cref="EmailMask"/>.
    public string Masked { get; init; } = string.Empty;

    /// The invite state.
    public InviteState State { get; init; }

    /// The named heading for the invite, built from the partner's name and
    /// the invite state.
    public string Title { get; init; } = string.Empty;

    /// The state word travelling with the copy.
    public string Tag { get; init; } = string.Empty;

    /// The line describing the invite's state.
    public string StateLine { get; init; } = string.Empty;

    /// What this consent will mean, naming the current partner for a
    /// replacement so a wrong click is plain to refuse.
    public string Meaning { get; init; } = string.Empty;

    /// Whether this consent would raise the Tier 2 level.
    public bool TierOnConfirm { get; init; }

    /// <summary>
    /// Clamped to 0–2 from the service status, so a reported 5 shows as 2 and -1 as 0.
    /// </summary>
    public int Tier { get; init; }

    /// The active partner a replacement would put aside; empty otherwise.
    public string Current { get; init; } = string.Empty;

    /// Whether resending is the invite's primary action (expired).
    public bool ResendIsPrimary => State == InviteState.Expired;

    /// Replacement state: a re-invite over the active partner. The cancel
    /// control then means Cancel change.
    public bool Replacing => State == InviteState.Replacing;

    /// <summary>
    /// Set only when a replacement invite arrives with no partner saved.
    /// </summary>
    public bool Checking { get; init; }

    /// <summary>
    /// Cancel is withheld on the checking card.
    /// </summary>
    public bool ShowCancel => !Checking;
    /// <summary>
    /// A replacement never offers a resend.
    /// </summary>
    public bool ShowResend => !Replacing;

    public string CancelText => Replacing ? "Cancel change" : "Cancel invite";

    /// The invite's card content, or null when none is outstanding.
    public static PartnerInviteView? From(ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        var p = status.PartnerPending;
        if (p is null) return null;
        var tier = Math.Clamp(status.Tier, 0, 2);
        // Empty unless a partner is saved; a saved partner with a null name also gives empty.
        var current = status.PartnerSaved ? status.PartnerName ?? string.Empty : string.Empty;
        // A replacement with no saved partner has nothing to replace, so it gets the checking card
        // instead; TierOnConfirm and Current stay at their defaults.
        if (p.State == InviteState.Replacing && !status.PartnerSaved)
        {
            return new PartnerInviteView
            {
                Name = p.Name,
                Masked = EmailMask.Of(p.Masked),
                State = p.State,
                Title = CustomerCopy.CmHintCheckingTitle(p.Name),
                Tag = "Checking",
                StateLine = CustomerCopy.CmHintCheckingState(p.Masked),
                Meaning = CustomerCopy.CmHintCheckingMeaning(p.Name),
                Tier = tier,
                Checking = true,
            };
        }
        return new PartnerInviteView
        {
            Name = p.Name,
            Masked = EmailMask.Of(p.Masked),
            State = p.State,
            Title = CustomerCopy.CmInviteTitle(p.Name, p.State),
            Tag = CustomerCopy.CmInviteTag(p.State),
            StateLine = CustomerCopy.CmInviteStateLine(p.State, p.Masked),
            Meaning = CustomerCopy.CmInviteMeaning(p.Name, tier, p.TierOnConfirm, current, p.State),
            TierOnConfirm = p.TierOnConfirm,
            Tier = tier,
            Current = current,
        };
    }
}
