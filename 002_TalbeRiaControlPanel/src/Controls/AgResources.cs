using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using TalbeRia.ControlPanel.Themes;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>Style lookup by name, so a control never hardcodes "AgPrimaryButtonStyle".</summary>
internal static class AgResources
{
    // The status marks, by their Segoe MDL2 code point.
    public const string GlyphLock = "\uE72E";
    public const string GlyphUnlock = "\uE785";
    public const string GlyphClock = "\uE121";
    public const string GlyphMail = "\uE715";
    public const string GlyphCheck = "\uE73E";
    public const string GlyphError = "\uEA39";

    /// <summary>A font icon for the given glyph, size and brush.</summary>
    public static FontIcon Icon(string glyph, double size, string brushKey)
    {
        return new FontIcon
        {
            Glyph = glyph,
            FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets"),
            FontSize = size,
            Foreground = Brushes.Get(brushKey),
            VerticalAlignment = VerticalAlignment.Center,
        };
    }

    /// <summary>
    /// What an icon code point renders as. The shield is drawn as a <see cref="ShieldMark"/> rather than a font glyph.
    /// </summary>
    public static FrameworkElement GlyphElement(string glyph, double size, string brushKey)
    {
        // Callers get a FrameworkElement because the shield is not a FontIcon, so they cannot rely
        // on Glyph or FontSize afterwards.
        return IconGlyphs.IsShield(glyph) ? new ShieldMark(size, brushKey) : Icon(glyph, size, brushKey);
    }

    /// <summary>The status glyph <see cref="Icon"/> draws for a value (lock / unlocked / recently / pending).</summary>
    public static string GlyphFor(UnlockGlyph glyph) => glyph switch
    {
        UnlockGlyph.Unlock => GlyphUnlock,
        UnlockGlyph.Clock => GlyphClock,
        UnlockGlyph.Mail => GlyphMail,
        _ => GlyphLock,
    };

    public static Style Style(string key)
    {
        // A key that exists but holds something other than a Style is treated like a missing key.
        if (Application.Current.Resources.TryGetValue(key, out var hit) && hit is Style style)
        {
            return style;
        }

        // Throwing here means a misspelled or removed key fails at lookup instead of quietly
        // leaving the control with its default style.
        throw new KeyNotFoundException($"No style named '{key}' in Themes/Controls.xaml.");
    }

    public static Style QuietLinkStyle() => Style("AgQuietLinkStyle");

    /// <summary>
    /// Any kind not listed, Secondary included, gets the secondary style.
    /// </summary>
    public static Style ButtonStyle(AgButtonKind kind) => kind switch
    {
        AgButtonKind.Primary => Style("AgPrimaryButtonStyle"),
        AgButtonKind.Gold => Style("AgGoldButtonStyle"),
        AgButtonKind.Quiet => Style("AgQuietButtonStyle"),
        AgButtonKind.Danger => Style("AgDangerButtonStyle"),
        AgButtonKind.DangerQuiet => Style("AgDangerQuietButtonStyle"),
        _ => Style("AgSecondaryButtonStyle"),
    };

    /// <summary>The content margin of the themed info bar, from the application resources.</summary>
    public static Thickness InfoBarContentMargin => (Thickness)Application.Current.Resources["AgInfoBarContentMargin"];
}
