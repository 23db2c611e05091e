namespace TalbeRia.ControlPanel;

/// <summary>
/// The named glyphs the panel resolves to drawn vectors.
///
/// A name rather than an emoji: a platform font decides what an emoji looks
/// like, so it arrives double coloured on a monochrome screen and unlike
/// anywhere on another one. The shield is the mark the website and the
/// certificate use, so the control panel shows the same one.
/// </summary>
public static class IconGlyphs
{
    /// <summary>The name the code passes for the shield.</summary>
    public const string Shield = "ag:shield";

    /// <summary>
    /// Ordinal and case-sensitive, so "AG:shield" is not the shield. A null glyph gives false.
    /// </summary>
    public static bool IsShield(string glyph) =>
        string.Equals(glyph, Shield, StringComparison.Ordinal);
}
