using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TalbeRia.ControlPanel;

/// <summary>
/// A read-only list with list equality. <c>record</c> compares its collection by reference,
/// so two renders offering the same headings would not count as the same view.
/// </summary>
public sealed class ViewList<T> : ReadOnlyCollection<T>, IEquatable<ViewList<T>>
{
    public static ViewList<T> Empty { get; } = new([]);

    /// <summary>
    /// Copies the items, so later edits to the caller's collection never reach a view built from
    /// it.
    /// </summary>
    public ViewList(IEnumerable<T> items) : base(Copy(items))
    {
    }

    private static List<T> Copy(IEnumerable<T> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        return items.ToList();
    }

    /// <summary>
    /// Equal when the items match in the same order, by each T's own equality.
    /// </summary>
    public bool Equals(ViewList<T>? other) => other is not null && this.SequenceEqual(other);

    public override bool Equals(object? obj) => obj is ViewList<T> other && Equals(other);

    /// <summary>
    /// The hash depends on order, matching Equals. Two empty lists hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var item in this)
        {
            hash.Add(item);
        }

        return hash.ToHashCode();
    }
}

// ----- the steps

/// <summary>One pairing step, carried whole so the view draws exactly what the browser did.</summary>
public sealed record ManualStep(int Number, string Lead, string Text)
{
    /// <summary>The step number and its period, exactly as drawn.</summary>
    public string Marker => $"{Number}.";
}
