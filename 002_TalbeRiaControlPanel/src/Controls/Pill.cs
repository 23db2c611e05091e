/*
 * Builds a left-aligned chip from a dot, an uppercase label and an optional chevron inside a
 * one-pixel rounded border, and paints all four in one brush chosen by Tone. The constructor
 * assembles the tree and paints once. After that, setting Tone repaints, while Text and Chevron
 * change only the label or the chevron's visibility.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

using TalbeRia.ControlPanel.Themes;

namespace TalbeRia.ControlPanel.Controls;

// A labeled chip sized to its text: the outline, the dot and the label take the color of the
// state they name.
public sealed class Pill : UserControl
{
    /// <summary>
    /// The corner radius is read from application resources when the field is initialized, so an
    /// AgControlRadius resource must exist before any Pill is constructed.
    /// </summary>
    private readonly Border border = new()
    {
        BorderThickness = new Thickness(1),
        CornerRadius = (CornerRadius)Microsoft.UI.Xaml.Application.Current.Resources["AgControlRadius"],
        Padding = new Thickness(10, 6, 10, 6),
        HorizontalAlignment = HorizontalAlignment.Left,
    };

    private readonly Ellipse dot = new() { Width = 7, Height = 7, VerticalAlignment = VerticalAlignment.Center };
    private readonly TextBlock label = new()
    {
        Style = AgResources.Style("AgStateLabel"),
        TextWrapping = TextWrapping.NoWrap,
    };
    /// <summary>
    /// Collapsed by default, so the chevron takes no layout space until Chevron is set true.
    /// </summary>
    private readonly FontIcon chevron = new()
    {
        Glyph = "\uE76C",
        FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets"),
        FontSize = 9,
        VerticalAlignment = VerticalAlignment.Center,
        Visibility = Visibility.Collapsed,
    };

    private PillTone tone = PillTone.Neutral;

    public Pill(string? id = null)
    {
        StackPanel content = new() { Orientation = Orientation.Horizontal, Spacing = 8 };
        content.Children.Add(dot);
        content.Children.Add(label);
        content.Children.Add(chevron);

        border.Child = content;
        Content = border;
        IsTabStop = false;
        HorizontalAlignment = HorizontalAlignment.Left;

        if (id != null) AutomationProperties.SetAutomationId(this, id);
        // Painting here gives a new pill the muted Neutral colors before any Tone is assigned.
        Paint();
    }

    public string Text
    {
        get => label.Text;
        set
        {
            // A null value becomes empty, and assistive tools get the uppercased text as the name,
            // not the value passed in.
            label.Text = (value ?? string.Empty).ToUpperInvariant();
            AutomationProperties.SetName(this, label.Text);
        }
    }

    public bool Chevron
    {
        get => chevron.Visibility == Visibility.Visible;
        set => chevron.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    public PillTone Tone
    {
        get => tone;
        set { tone = value; Paint(); }
    }

    private void Paint()
    {
        // Any tone other than Ok, Caution and Down, Neutral included, falls back to the muted
        // brush.
        string key = tone switch
        {
            PillTone.Ok => "AgAccentInkBrush",
            PillTone.Caution => "AgGoldInkBrush",
            PillTone.Down => "AgDangerInkBrush",
            _ => "AgMutedBrush",
        };
        SolidColorBrush brush = Brushes.Get(key);
        border.BorderBrush = brush;
        dot.Fill = brush;
        label.Foreground = brush;
        chevron.Foreground = brush;
    }
}
