namespace TalbeRia.ControlPanel;
/// <summary>
/// A partner-facing item the panel renders from supervised
/// server data: a naming in flight (offline, awaiting the
/// hardware key) or an email proposal (awaiting the partner's
/// click). This is what turns the old silent stateless invite
/// into an explained, cancellable surface.
/// </summary>
/// <param name="Name">The partner's display name.</param>
/// <param name="Masked">The partner's masked email, empty for
/// a naming awaiting a key.</param>
/// <param name="State">Where the invitation stands.</param>
/// <param name="TierOnConfirm">True when confirming this
/// partner must survive a TIER_RESET_REQUIRED restart, so the
/// plan is persisted.</param>
/// <param name="Mode">Key or email naming (0030 R9).</param>
public sealed record PartnerPending(
    string Name,
    string Masked,
    InviteState State,
    bool TierOnConfirm = false,
    PartnerMode Mode = PartnerMode.Key);
