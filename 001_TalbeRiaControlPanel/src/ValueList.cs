/*
 * Copies the given items into a private array once, then compares and hashes by element sequence,
 * so two snapshots holding equal items in the same order count as equal.
 */
using System.Collections;
using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

/// <summary>Immutable, value-equal snapshot collection for UI refresh paths.</summary>
public sealed class ValueList<T> : IReadOnlyList<T>, IEquatable<ValueList<T>>
{
    public static ValueList<T> Empty { get; } = new([]);

    private readonly T[] _items;

    public ValueList(IEnumerable<T> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        // ToArray takes a copy, so later changes to the source do not reach this list.
        _items = items.ToArray();
    }

    public int Count => _items.Length;

    public T this[int index] => _items[index];

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

    /// <summary>
    /// Order matters: [a, b] is not equal to [b, a].
    /// </summary>
    public bool Equals(ValueList<T>? other) => other is not null && _items.AsSpan().SequenceEqual(other._items);

    public override bool Equals(object? obj) => obj is ValueList<T> other && Equals(other);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        // Adding items in order keeps the hash consistent with Equals.
        foreach (var item in _items) hash.Add(item);
        return hash.ToHashCode();
    }
}
