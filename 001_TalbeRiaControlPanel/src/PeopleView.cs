using System;
using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The people page, whether it's run as control person or as whoever's being
/// protected.
/// </summary>
public sealed record PeopleView
{
    public PeopleMode Mode { get; init; }
    public string Title { get; init; } = "";
    public string Line { get; init; } = "";
    public string RecoveryLine { get; init; } = "";
    public bool OffersAccountSwitch { get; init; }
    public string RecoveryRefused { get; init; } = "";

    public string PartnerName { get; init; } = "";

    /// <summary>
    /// The control person's email in masked form. Empty until it is known.
    /// </summary>
    public string PartnerMasked { get; init; } = "";
    public IReadOnlyList<string> PartnerFacts { get; init; } = Array.Empty<string>();

    public string ModeTag { get; init; } = "";
    public CommitmentBadgeView? Badge { get; init; }

    public PartnerInviteView? Invite { get; init; }

    public string ChangeRefused { get; init; } = "";
    /// <summary>
    /// Visibility comes from the text itself: an empty message hides it, and there is no separate
    /// flag to set.
    /// </summary>
    public bool ShowChangeRefused => ChangeRefused.Length > 0;
    public string Hint { get; init; } = "";
    public bool ShowHint => Hint.Length > 0;

    /// <summary>
    /// Both default to fresh views rather than null.
    /// </summary>
    public SilenceView Silence { get; init; } = new();
    public AlertsView Alerts { get; init; } = new();

    /// <summary>
    /// How the control person appears on an alert email.
    /// </summary>
    public string? DisplayName { get; init; }
    /// <summary>
    /// Null hides the name but an empty string still shows it, and Local mode never shows it.
    /// </summary>
    public bool ShowDisplayName => DisplayName != null && Mode != PeopleMode.Local;
    public string DisplayNameDesc { get; init; } = "";
}
