namespace TalbeRia.ControlPanel;

// ════════════════════════════════════════════════════════════════════════════
// === ControlPanel Core Actions: Views ===
// ════════════════════════════════════════════════════════════════════════════

/// <summary>One tier row: its current state, the action it offers (if any), and a queued badge.</summary>
public sealed record TierRowView
{
    public int Tier { get; init; }
    public string Name { get; init; } = string.Empty;
    public string What { get; init; } = string.Empty;
    public bool IsCurrent { get; init; }
    public TierRowAction Action { get; init; }
    public string ActionText { get; init; } = string.Empty;
    public string Takes { get; init; } = string.Empty;
    /// <summary>The per-action commitment badge for this row's button.</summary>
    public CommitmentBadgeView Badge { get; init; } = null!;
    /// <summary>Machine tag (e.g. "queued") driving a theme-resolved colour; empty = theme Fg.</summary>
    public string QueuedTag { get; init; } = string.Empty;
    /// <summary>
    /// Both ids are built from Tier alone, so Tier 2 gives "cm-tierrow-2" and "cm-tier-2". Two rows
    /// with the same Tier would share element ids.
    /// </summary>
    public string RowId => $"cm-tierrow-{Tier}";
    public string ButtonId => $"cm-tier-{Tier}";
}

/// <summary>
/// Minutes is unsigned, so zero is the smallest delay an option can carry. Text is the label shown
/// for it.
/// </summary>
public sealed record DelayOptionView(ulong Minutes, string Text);

public sealed record DelayView
{
    public DelayMode Mode { get; init; }
    public string Help { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to an empty array rather than null, so a view built without options still
    /// enumerates as zero entries.
    /// </summary>
    public IReadOnlyList<DelayOptionView> Options { get; init; } = Array.Empty<DelayOptionView>();
    public ulong Minutes { get; init; }
    /// <summary>
    /// This is computed from Mode and has no setter, so it can never disagree with Mode. It is true
    /// only for DelayMode.Choose.
    /// </summary>
    public bool Enabled => Mode == DelayMode.Choose;
    public string Tag { get; init; } = string.Empty;
    /// <summary>The per-action commitment badge for the currently-selected delay.</summary>
    public CommitmentBadgeView Badge { get; init; } = null!;
}

/// <summary>
/// Everything the password card renders: the existing-password row plus the new-password flow.
/// Drive every label/enabled state from this — never UI state.
/// </summary>
public sealed record PasswordCardView
{
    /// <summary>Whether an existing password is set.</summary>
    public bool Saved { get; init; }
    /// <summary>Machine tag while unsaved ("muted") — drives a theme colour.</summary>
    public string Tag { get; init; } = string.Empty;

    /// <summary>Milliseconds of wrong-password lockout remaining; 0 = not locked out.</summary>
    public ulong LockoutLeftMs { get; init; }
    /// <summary>True while a wrong-password lockout is in force — drives the affordance lock.</summary>
    public bool IsLockedOut => LockoutLeftMs != 0;

    public string RowLabel { get; init; } = string.Empty;
    public string RowHelp { get; init; } = string.Empty;

    /// <summary>The per-action commitment badge for the existing-password Set/Change action.</summary>
    public CommitmentBadgeView Badge { get; init; } = null!;

    public bool ShowSet { get; init; }
    public string SetText { get; init; } = string.Empty;
    /// <summary>Primary (committed) vs neutral styling for the Set button.</summary>
    public bool SetIsPrimary { get; init; }

    public bool ShowChange { get; init; }
    /// <summary>Gated: a Change also tears the mouse down, so it stays grey + hover-only.</summary>
    public bool ChangeEnabled { get; init; }

    public bool ShowRecovery { get; init; }
    public bool ShowForgot { get; init; }

    /// <summary>A password reset is already queued — badge the forgot link.</summary>
    public bool ResetPending { get; init; }
    public string ForgotHelp { get; init; } = string.Empty;
}
