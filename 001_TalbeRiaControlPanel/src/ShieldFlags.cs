/*
 * Holds four on/off shield switches as an immutable record; With returns a copy with one switch
 * changed and leaves the original untouched.
 */
namespace TalbeRia.ControlPanel;

public sealed record ShieldFlags(
    bool Pornography,
    bool EarlyIntent,
    bool Distraction,
    bool Youth)
{
    /// <summary>
    /// Any value the first three arms don't match, including an out-of-range enum value, falls to
    /// the discard arm and sets Youth.
    /// </summary>
    public ShieldFlags With(ShieldId shield, bool enabled) => shield switch
    {
        ShieldId.Pornography => this with { Pornography = enabled },
        ShieldId.EarlyIntent => this with { EarlyIntent = enabled },
        ShieldId.Distraction => this with { Distraction = enabled },
        _ => this with { Youth = enabled },
    };
}
