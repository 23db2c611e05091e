using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Themes;

namespace TalbeRia.ControlPanel.Pages;

/// <summary>Shared look for the protection commitment dialogs.</summary>
internal static class CommitmentParts
{
    /// <summary>
    /// Each glyph constant is a value handed to Style, which draws it with AgResources.GlyphElement,
    /// so the shield name becomes the drawn shield.
    /// </summary>
    public const string GlyphShieldCheck = "ag:shield";
    public const string GlyphKey = "\uE192";
    public const string GlyphPeople = "\uE716";
    public const string GlyphPlus = "\uE710";
    public const string GlyphWarning = "\uE7BA";
    public const string GlyphDash = "\uE738";

    /// <summary>
    /// The facts turned into a compact list, one row each, with a mark before each sentence.
    /// </summary>
    /// <param name="host">The panel the list is built into.</param>
    /// <param name="facts">The facts, already sentences.</param>
    /// <param name="checks">A check mark each when true, a dash when false.</param>
    public static void Facts(StackPanel host, IReadOnlyList<string> facts, bool checks)
    {
        ArgumentNullException.ThrowIfNull(host);
        ArgumentNullException.ThrowIfNull(facts);
        // Clearing first makes a repeat call replace the rows instead of appending; an empty list
        // leaves the host empty.
        host.Children.Clear();
        foreach (string fact in facts)
        {
            var row = new Grid { ColumnSpacing = 10 };
            // The mark's column sizes to the icon and the star column gives the sentence the rest
            // of the row.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var mark = AgResources.Icon(checks ? "\uE73E" : CommitmentParts.GlyphDash, 13, checks ? "AgAccentInkBrush" : "AgMutedBrush");
            mark.VerticalAlignment = VerticalAlignment.Top;
            // With the mark pinned to the top, the 3-pixel top margin lines it up with the
            // sentence's first line.
            mark.Margin = new Thickness(0, 3, 0, 0);
            var text = new TextBlock { Text = fact, Style = AgResources.Style("AgBody"), MaxWidth = 640, HorizontalAlignment = HorizontalAlignment.Left };
            Grid.SetColumn(text, 1);
            row.Children.Add(mark);
            row.Children.Add(text);
            host.Children.Add(row);
        }
    }

    /// <summary>
    /// Gives a dialog button its style and content: a plain label, or an icon followed by the label.
    /// </summary>
    /// <param name="button">A fresh Button.</param>
    /// <param name="text">The visible label (also the name for assistive technologies when a glyph leads it).</param>
    /// <param name="kind">The semantic color role of the button.</param>
    /// <param name="glyph">A Segoe Fluent Icons glyph, or the shield name, to lead the label.</param>
    public static void Style(Button button, string text, AgButtonKind kind, string? glyph = null)
    {
        ArgumentNullException.ThrowIfNull(button);
        button.Style = AgResources.ButtonStyle(kind);
        // With no glyph, the label string itself is the content and nothing else is built.
        if (glyph is null)
        {
            button.Content = text;
            return;
        }

        // The icon brush follows the button kind: on-accent for Primary, danger ink for both
        // danger kinds, strong text for the rest.
        var iconKey = kind is AgButtonKind.Primary
            ? "AgOnAccentBrush"
            : kind is AgButtonKind.Danger or AgButtonKind.DangerQuiet ? "AgDangerInkBrush" : "AgTextStrongBrush";
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        row.Children.Add(AgResources.GlyphElement(glyph, 14, iconKey));
        row.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
        button.Content = row;
        // Content here is a panel rather than a string, so the label is set as the automation name
        // explicitly.
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(button, text);
    }

    /// <summary>A hairline for separating a dialog's body from its links and footer.</summary>
    public static Border Rule() => new() { Height = 1, Background = Brushes.Get("AgLineBrush") };
}
