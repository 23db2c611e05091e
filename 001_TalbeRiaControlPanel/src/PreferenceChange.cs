namespace TalbeRia.ControlPanel;

/// <summary>
/// One edit from the panel: the setting's id and its new value.
/// </summary>
public sealed record PreferenceChange(string Id, PreferenceValue Value);

/// <summary>
/// The written form of a setting: a yes-or-no, a whole number, or a word.
/// </summary>
public abstract record PreferenceValue
{
    /// <summary>
    /// The private constructor means only the nested records below can derive, so a value is always
    /// one of these three.
    /// </summary>
    private PreferenceValue()
    {
    }

    public sealed record Switch(bool On) : PreferenceValue;
    public sealed record Number(ulong Value) : PreferenceValue;
    public sealed record Choice(string Word) : PreferenceValue;
}
