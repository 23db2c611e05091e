using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

/// <summary>A control panel setting held as committed, or held as unsaved.</summary>
/// <remarks>
/// A setting takes one of two states.
///
/// COMMITTED
///     What Service confirmed. A refresh moves it through <see cref="Publish"/>.
///
/// UNSAVED
///     An edit held until it is saved or taken back. While it is held, the screen shows it
///     in place of the committed value.
/// </remarks>
public sealed class DraftField<T>
{
    private readonly IEqualityComparer<T> _comparer;
    private T _published;
    /// <summary>
    /// Equals _published whenever IsDirty is false, because End resets it.
    /// </summary>
    private T _draft;

    public DraftField(T published, IEqualityComparer<T>? comparer = null)
    {
        // With no comparer, EqualityComparer<T>.Default decides what counts as unchanged.
        _comparer = comparer ?? EqualityComparer<T>.Default;
        _published = published;
        _draft = published;
    }

    /// <summary>What Service last confirmed.</summary>
    public T Published => _published;

    /// <summary>
    /// True only while a held value differs from the committed one by _comparer.
    /// </summary>
    public bool IsDirty { get; private set; }

    /// <summary>What the screen shows: while unsaved, the held value rather than the enforced one.</summary>
    public T Value => IsDirty ? _draft : _published;

    /// <summary>
    /// An automatic refresh replays what is committed. A committed value that differs from
    /// the one held so far replaces it and drops any held edit.
    /// </summary>
    /// <remarks>
    /// Returns true when what the screen shows changed.
    /// </remarks>
    public bool Publish(T value)
    {
        // A refresh that replays the same committed value returns here and keeps any held edit.
        if (_comparer.Equals(value, _published))
            return false;

        var before = Value;
        _published = value;
        // A different committed value drops the held edit.
        End();
        // If the held value was 5 and Service now confirms 5, the edit is dropped but the screen
        // shows no change, so this returns false.
        return !_comparer.Equals(before, Value);
    }

    /// <summary>
    /// The one path for a user edit: it records an intent and leaves the committed value alone.
    /// Returns true when what the screen shows changed.
    /// </summary>
    /// <remarks>
    /// Editing back to the committed value is the same gesture as cancelling: the person
    /// has decided not to change it, so there is nothing left to take back or save.
    /// </remarks>
    public bool Edit(T value)
    {
        var before = Value;
        // Editing back to the committed value ends the edit instead of holding an equal draft.
        if (_comparer.Equals(value, _published))
        {
            End();
        }
        else
        {
            _draft = value;
            IsDirty = true;
        }
        return !_comparer.Equals(before, Value);
    }

    /// <summary>Service accepted what was held: it is committed now.</summary>
    public void Saved() { _published = _draft; End(); }

    /// <summary>
    /// Throw the held value away. The committed value was never moved, so nothing is sent.
    /// </summary>
    public void Cancel() => End();

    private void End()
    {
        IsDirty = false;
        _draft = _published;
    }
}
