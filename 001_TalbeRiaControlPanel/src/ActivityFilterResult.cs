using System.Text.Json;
using System.Text.Json.Serialization;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Result of applying a search filter: the row indices that match (in original order),
/// plus per-account and per-shield counts for the facet rows, and the words matched.
/// </summary>
public sealed class ActivityFilterResult
{
    /// <summary>
    /// The arrays are kept as passed in, without copies. The constructor is internal, so only this
    /// assembly builds a result.
    /// </summary>
    internal ActivityFilterResult(int[] indices, int[] accountCounts, int[] shieldCounts, string[] words)
    {
        Indices = indices;
        AccountCounts = accountCounts;
        ShieldCounts = shieldCounts;
        Words = words;
    }

    public IReadOnlyList<int> Indices { get; }

    /// <summary>
    /// Indices keep the original row order, and Shown is their count.
    /// </summary>
    public int Shown => Indices.Count;

    public IReadOnlyList<int> AccountCounts { get; }

    public IReadOnlyList<int> ShieldCounts { get; }

    public IReadOnlyList<string> Words { get; }
}
