namespace TalbeRia.ControlPanel;

/// <summary>
/// An Activity filter as it stands — the things the page asks: the typed
/// query and the quick account and shield facets. Kept apart from
/// <see cref="ActivityFilterResult"/>, which holds the answer.
/// </summary>
public sealed record ActivityFilterState(
    string Query = "",
    string? Account = null,
    string? Shield = null)
{
    /// <summary>The unset filter: show everything.</summary>
    public static ActivityFilterState None { get; } = new();

    /// <summary>Whether the typed part names any search words at all — whitespace
    /// on its own filters nothing, so it is no filter.</summary>
    public bool HasWords => ActivityText.Words(Query).Length > 0;

    /// <summary>Whether a quick facet — not the typed words — is narrowing the list.</summary>
    public bool HasQuick => Account is not null || Shield is not null;

    /// <summary>Whether anything at all filters the list — decides whether an empty
    /// list is a clean day or a too-narrow find.</summary>
    public bool IsSet => HasQuick || HasWords;

    /// <summary>
    /// Escape's two-stage dismissal, as a pure function of the filter: drop the
    /// typed words if any, otherwise everything. Reports whether anything
    /// changed — keys repeat, and a second Escape must not recompute what is
    /// already shown.
    /// </summary>
    public ActivityFilterState Escape(out bool changed)
    {
        // First stage: the typed words go and the facets stay.
        if (HasWords)
        {
            changed = true;
            return this with { Query = string.Empty };
        }

        // Second stage: the facets go. A whitespace-only query also counts, so Query "  " with no
        // facet reports a change and ends empty.
        if (HasQuick || Query.Length > 0)
        {
            changed = true;
            return new();
        }

        // Nothing is set, so this same instance comes back with changed false and a repeated
        // Escape does no work.
        changed = false;
        return this;
    }

    /// <summary>
    /// Whether two filters name the same result — what a debounced search needs
    /// to know it may keep what it already shows. This compares the filter's
    /// folded words, account, and shield, not the raw query text: two spellings
    /// of the same words (extra spaces, different case) filter no differently.
    /// </summary>
    public bool SameResult(ActivityFilterState? other)
        => other is not null
           && Account == other.Account
           && Shield == other.Shield
           && ActivityText.Words(Query).AsSpan().SequenceEqual(ActivityText.Words(other.Query));
}
