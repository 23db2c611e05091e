namespace TalbeRia.ControlPanel;

/// <summary>
/// What the Ulysses card on the dashboard is showing, as one value.
/// </summary>
public sealed record DashUlyssesView
{
    public DashUlyssesState State { get; init; }

    /// <summary>The fixed title of the card.</summary>
    public string Title => "Ulysses Contract";

    /// <summary>Why the card carries this name, in a few sentences.</summary>
    public string Why => "In Homer's Odyssey, Ulysses (Odysseus) had his crew tie him to the mast, so he could hear the Sirens sing without steering the ship onto the rocks. He chose ahead of time, with a clear head, to make giving in impossible later.";

    /// <summary>Status word over the portrait.</summary>
    public string Tag { get; init; } = string.Empty;

    public string Headline { get; init; } = string.Empty;

    public string Body { get; init; } = string.Empty;

    /// <summary>What ends the hold and when. Null when it ends nothing.</summary>
    public ChipView? Chip { get; init; }

    public bool Paused { get; init; }

    public bool CanStart { get; init; }

    public bool CanExtend { get; init; }

    /// <summary>
    /// The commitment link is shown only while a schedule holds the card, never in any other state.
    /// </summary>
    public bool ShowOpenCommitment => State == DashUlyssesState.HeldBySchedule;

    /// <summary>
    /// The chip as text after the given elapsed time; a paused countdown shows its frozen remainder instead.
    /// </summary>
    public string ChipText(TimeSpan elapsed)
    {
        // With no chip the text is empty, whether or not the countdown is paused.
        if (Chip is null)
        {
            return string.Empty;
        }

        // A paused countdown ignores elapsed, so the chip keeps showing the remainder captured at
        // pause.
        if (!Paused)
        {
            return Chip.TextAfter(elapsed);
        }

        return CustomerCopy.CmUlyssesPausedChip(Chip.RemainingMs);
    }

    public DashUlyssesView()
    {
    }
}

/// <summary>
/// One row of the dashboard's Shield card.
/// </summary>
public sealed record ShieldLineView(string Id, string Name, string Tag, bool TagOn, string Card = "")
{
    /// <summary>
    /// The row's accessible name, built by <c>CustomerCopy.DashShieldRowName</c> from its name and tag.
    /// </summary>
    public string AccessibleName => CustomerCopy.DashShieldRowName(Name, Tag);
}

public sealed record LockBadgeView(string Text, string Tip, bool Frozen);
