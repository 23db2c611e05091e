/*
 * Result and form records for the control panel. ProposalView.For turns a sensitivity proposal for
 * one shield into card text, and ScheduleForm carries the defaults for a schedule being edited.
 */
using System;
using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

public sealed record CommitmentResult(bool Applied, Reason? Reason = null, bool UnlockedNotApplied = false)
{
    /// <summary>
    /// Shared result for the case where nothing was applied and no reason is given.
    /// </summary>
    public static CommitmentResult Nothing { get; } = new(false);
}

public sealed record SupportRedeemResult(SupportKind? Kind, Reason? Reason, bool Down);

public sealed record SensitivityProposal(ShieldId Shield, int To, bool Applied = false);

public sealed record ProposalView(string Title, string Body, bool Done, int To, string ApplyText, string KeepText)
{
    public static ProposalView? For(SensitivityProposal? proposal, ShieldId shield, int saved)
    {
        // Yields null when there is no proposal or it targets another shield, so only the matching
        // shield's card shows it.
        if (proposal is null || proposal.Shield != shield)
            return null;
        string word = Sensitivity.Word(proposal.To);
        // An unapplied proposal offers apply and keep choices worded from the proposed and saved
        // levels. An applied one shows a done message with empty button texts.
        if (!proposal.Applied)
        {
            return new ProposalView(
                CustomerCopy.ShieldsProposedTitle(word, proposal.To),
                CustomerCopy.ShieldsProposedBody(saved),
                false, proposal.To,
                CustomerCopy.ShieldsProposedApply(proposal.To),
                CustomerCopy.ShieldsProposedKeep(saved));
        }
        return new ProposalView(
            CustomerCopy.ShieldsProposedDoneTitle(word, proposal.To),
            "Pages like the one you reported will stay open.",
            true, proposal.To, string.Empty, string.Empty);
    }
}

public sealed record ScheduleForm
{
    public string? EditingId { get; init; }
    public string Name { get; init; } = string.Empty;
    public bool Weekly { get; init; } = true;
    /// <summary>
    /// Seven entries, all selected by default.
    /// </summary>
    public IReadOnlyList<bool> Days { get; init; } = [true, true, true, true, true, true, true];
    public DateOnly? Date { get; init; }
    /// <summary>
    /// Minutes after midnight: 540 is 9:00 and 1020 is 17:00.
    /// </summary>
    public int StartMinute { get; init; } = 540;
    public int EndMinute { get; init; } = 1020;
    public string ZoneId { get; init; } = "UTC";
    public bool Distraction { get; init; } = false;
    public ScopeFlags Scopes { get; init; } = ScopeFlags.AllOff;
    public PlatformFlags Platforms { get; init; } = PlatformFlags.None;
    public bool Locked { get; init; } = false;
}

public sealed record ScheduleError(ScheduleField Field, string Text);
