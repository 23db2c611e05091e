using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using TalbeRia.ControlPanel.Themes;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// Time running to a moment, made visible.
///
/// It ticks on its own once a second while loaded, and stops ticking when it is unloaded or stopped.
///
/// `gold` marks the chip as an unlock marker: gold wash, gold line and gold ink.
/// </summary>
public sealed class CountdownChip : UserControl
{
    private readonly TextBlock label;
    private readonly DispatcherTimer tick;
    private DateTimeOffset? ends;
    private Func<ulong, string> format;

    /// <summary>`id`, when given, is the chip's automation id.</summary>
    public CountdownChip(bool gold = true, string? glyph = null, string? id = null)
    {
        label = new TextBlock
        {
            Style = AgResources.Style("AgMono"),
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
        };

        tick = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        format = CustomerCopy.Left;
        Gold = gold;

        string inkKey = gold ? "AgGoldInkBrush" : "AgTextBrush";
        label.Foreground = Brushes.Get(inkKey);
        StackPanel row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // A gold chip gets the default glyph when none is given. A plain chip shows a glyph only
        // when one is passed.
        string? chipGlyph = glyph ?? (gold ? "\uE72E" : null);
        if (chipGlyph is not null)
        {
            row.Children.Add(AgResources.Icon(chipGlyph, 13, inkKey));
        }
        row.Children.Add(label);

        Content = new Border
        {
            Background = Brushes.Get(gold ? "AgGoldWashBrush" : "AgRaisedBrush"),
            BorderBrush = Brushes.Get(gold ? "AgGoldLineBrush" : "AgLineBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = (CornerRadius)Application.Current.Resources["AgControlRadius"],
            Padding = new Thickness(8, 4, 8, 4),
            Child = row,
        };

        VerticalAlignment = VerticalAlignment.Center;
        HorizontalAlignment = HorizontalAlignment.Left;
        IsTabStop = false;

        if (id is not null)
        {
            AutomationProperties.SetAutomationId(this, id);
        }

        // The timer runs only while the chip is loaded and a target is set.
        tick.Tick += (_, _) => Refresh();
        Loaded += (_, _) =>
        {
            // Start may have run before load. It painted once then, and the ticking begins here.
            if (ends is not null)
            {
                Refresh();
                tick.Start();
            }
        };
        // Stopped here so a chip taken out of the tree does not keep repainting.
        Unloaded += (_, _) => tick.Stop();
    }

    /// <summary>False for chrome that borrows the timer rendering: ink instead of gold, and no
    /// glyph unless one is given.</summary>
    public bool Gold { get; }

    public string Text
    {
        get => label.Text;
        set
        {
            // Stops the countdown first, or the next tick would overwrite the fixed text.
            Stop();
            label.Text = value ?? string.Empty;
            AutomationProperties.SetName(this, label.Text);
        }
    }

    /// <summary>
    /// Time running to `when`, counted down in `words`.
    /// </summary>
    public void Start(DateTimeOffset when, Func<ulong, string>? words = null)
    {
        ends = when;
        format = words ?? CustomerCopy.Left;
        // Paints at once rather than showing stale text for up to a second.
        Refresh();
        if (IsLoaded)
        {
            tick.Start();
        }
    }

    public void Stop()
    {
        ends = null;
        tick.Stop();
    }

    private void Refresh()
    {
        if (ends is not { } when)
        {
            // After Stop, the label keeps its last text.
            return;
        }

        DateTimeOffset now = DateTimeOffset.UtcNow;
        // Offsets do not matter because DateTimeOffset compares instants. A moment already passed
        // gives 0, never negative. The cast truncates, so 1500.9 ms gives 1500.
        ulong remaining = when <= now ? 0UL : (ulong)(when - now).TotalMilliseconds;

        label.Text = format(remaining);
        // Speech and UI Automation read the whole text as the chip's name.
        AutomationProperties.SetName(this, label.Text);
    }
}
