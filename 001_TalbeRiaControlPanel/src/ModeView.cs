using System;
using System.Collections.Generic;
using System.Linq;

namespace TalbeRia.ControlPanel;

/// One selectable partner mode at Tier 2 -- "Key" or "Informed" -- with the
/// line that names what it costs. UI-agnostic.
public sealed record ModeCardView(PartnerMode Mode, string Id, string Title, string Line, bool Checked);

/// The card group's rendering: two choices and the always-show note. Visible
/// only at Tier 2.
public sealed record ModeView
{
    /// Element ids for the radiogroup, its note and its info line.
    public const string GroupId = "cm-tier2-mode";
    public const string NoteId = "cm-tier2-mode-note";
    public const string InfoId = "cm-tier2-info";

    /// <summary>
    /// False unless From sees Tier 2 or higher.
    /// </summary>
    public bool Visible { get; init; }

    public PartnerMode Current { get; init; }

    public string GroupName => "How your partner is involved";

    /// The two choices with the active one checked.
    public IReadOnlyList<ModeCardView> Cards { get; init; } = [];

    /// The always-show note, naming the consequence of the active mode.
    public string Note { get; init; } = string.Empty;

    /// The group's info line -- what holds in either mode.
    public string Info => "In either mode, leaving accountability or uninstalling takes your partner's code.";

    /// <summary>
    /// Always two cards, Key then Informed. Only Informed gets the "informed" id suffix, and any
    /// other mode gets "key". At most one card is checked, and none when current is neither mode.
    /// </summary>
    public static IReadOnlyList<ModeCardView> CardsFor(PartnerMode current)
    {
        return [.. new[] { PartnerMode.Key, PartnerMode.Informed }
            .Select(mode => new ModeCardView(
                mode,
                "cm-tier2-mode-" + (mode == PartnerMode.Informed ? "informed" : "key"),
                CustomerCopy.CmModeTitle(mode),
                CustomerCopy.CmModeLine(mode),
                mode == current))];
    }

    /// The partner-mode presentation. Not applicable below Tier 2 (returns a non-visible view).
    public static ModeView From(ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        // Below Tier 2 the default record comes back: hidden, with no cards and an empty note.
        // Tiers above 2 are not clamped here and still show the group.
        if (status.Tier < 2) return new ModeView();

        return new ModeView
        {
            Visible = true,
            Current = status.PartnerMode,
            Cards = CardsFor(status.PartnerMode),
            Note = CustomerCopy.CmModeNote(status.PartnerMode),
        };
    }
}
