using System.Linq;

namespace TalbeRia.ControlPanel;

/// <summary>
/// What the Your People page shows when the control person picks up the
/// device's key.
///
/// Three shapes, by where the person is coming from:
///
/// - They already hold a session → take them straight to it.
/// - They're a control person → confirm handing the device over, then ask
///   for a code.
/// - Nobody has claimed → open the two-way handshake and teach it.
/// </summary>
public sealed record ModeSwitchView
{
    /// <summary>
    /// Every text below is recomputed from To on each read, so a copy made with a different To gets
    /// that mode's texts.
    /// </summary>
    public PartnerMode To { get; init; }
    /// <summary>
    /// Only matters when To is Informed: an open session drops the code step.
    /// </summary>
    public bool SessionOpen { get; init; }

    /// <summary>
    /// Asks the control person for a code before anything goes online.
    /// Only the transfer does. Opening the session and the teaching flow
    /// ask for nothing.
    /// </summary>
    public bool TakesCode => To == PartnerMode.Informed && !SessionOpen;

    public string Title => CustomerCopy.CmModeSwitchTitle(To);
    public string Body => CustomerCopy.CmModeSwitchBody(To);
    public string Second => CustomerCopy.CmModeSwitchBack(To);

    /// <summary>
    /// When <see cref="TakesCode"/> is false the action is the key's own;
    /// otherwise it is the target mode's.
    /// </summary>
    public string PrimaryText =>
        TakesCode ? CustomerCopy.CmModeSwitchGo(To) : CustomerCopy.CmModeSwitchGo(PartnerMode.Key);
    /// <summary>
    /// Fixed for every mode, unlike the other texts.
    /// </summary>
    public string CancelText => "Cancel";

    /// <summary>
    /// <see cref="TakesCode"/> decides whether the dialog asks for a code
    /// after the confirmation.
    /// </summary>
    public ConfirmRequest Request => new(
        Title,
        Body,
        PrimaryText,
        TakesCode ? ConfirmKind.GateThenCode : ConfirmKind.GateOnly,
        Second,
        CancelText,
        "dlg-tier2-mode")
    { DetailIsGold = true };

    /// <summary>
    /// sessionOpen defaults to false, so omitting it gives the code step whenever the target is
    /// Informed.
    /// </summary>
    public static ModeSwitchView For(PartnerMode to, bool sessionOpen = false)
        => new() { To = to, SessionOpen = sessionOpen };
}
