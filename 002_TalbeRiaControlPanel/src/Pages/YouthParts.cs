/*
 * Holds icon glyph strings and two small helpers that the youth pages use to build icons and
 * toggle element visibility.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TalbeRia.ControlPanel.Pages;

/// <summary>
/// Shared glyph constants and WinUI helpers for the youth pages.
/// </summary>
internal static class YouthParts
{
    /// <summary>
    /// Each glyph is a one-character string that is meant to be passed as the glyph argument of
    /// Icon below.
    /// </summary>
    public const string GlyphPeople = "\uE716";
    public const string GlyphLock = "\uE72E";
    public const string GlyphCheck = "\uE73E";
    public const string GlyphInfo = "\uE946";
    public const string GlyphWarning = "\uE7BA";
    public const string GlyphChevronDown = "\uE70D";
    public const string GlyphChevronRight = "\uE76C";
    public const string GlyphPlus = "\uE710";
    public const string GlyphArrowRight = "\uE72A";
    public const string GlyphActivity = "\uE9D9";
    public const string GlyphBlock = "\uE733";
    public const string GlyphRefresh = "\uE72C";

    /// <summary>
    /// Passes all three arguments straight to AgResources.Icon and returns its result unchanged.
    /// </summary>
    public static FontIcon Icon(string glyph, double size, string brush)
        => TalbeRia.ControlPanel.Controls.AgResources.Icon(glyph, size, brush);

    /// <summary>
    /// False sets Collapsed rather than Hidden, so the element also gives up its layout space.
    /// </summary>
    public static void Show(UIElement element, bool visible)
        => element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
}
