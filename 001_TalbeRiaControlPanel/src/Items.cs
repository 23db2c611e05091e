/*
 * Holds a sequence copied once into a private array and serves it through a read-only list
 * interface. Equality and hashing both walk the elements in order, so snapshots with equal
 * contents compare and hash alike.
 */
namespace TalbeRia.ControlPanel;

/// <summary>
/// A snapshot of a list, copied once, so nothing can mutate it. Two snapshots with equal
/// sequences compare equal.
/// </summary>
public sealed class Items<T> : IReadOnlyList<T>, IEquatable<Items<T>>
{
    public static Items<T> None { get; } = new(Array.Empty<T>());

    private readonly T[] items;

    public Items(IEnumerable<T> source)
    {
        ArgumentNullException.ThrowIfNull(source);
        // ToArray copies here, so later changes to source are not seen.
        items = source.ToArray();
    }

    public int Count => items.Length;

    public T this[int index] => items[index];

    /// <summary>
    /// Order matters, and a null other is unequal.
    /// </summary>
    public bool Equals(Items<T>? other) => other is not null && items.AsSpan().SequenceEqual(other.items);

    public override bool Equals(object? obj) => obj is Items<T> other && Equals(other);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var item in items)
        {
            hash.Add(item);
        }

        return hash.ToHashCode();
    }

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
