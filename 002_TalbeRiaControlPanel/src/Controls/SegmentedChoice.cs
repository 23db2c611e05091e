/*
 * Builds a single-choice control whose segments are toggle buttons, either as a row of cards with
 * a title, caption and dot, or as compact text segments in the Standard or Ways look. Each
 * constructor records every segment in order with its value, paints the whole set once through
 * Paint(null), and wires click, automation selection and arrow keys into the shared Choose/OnKey
 * path. The selected value lives in one field; Paint re-checks every segment from it and decides
 * which segment is the keyboard tab stop. Chosen fires only when a user or automation choice
 * differs from the stored value, while callers set Value silently and gate segments through
 * SetEnabled or SetGroupEnabled.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.System;

namespace TalbeRia.ControlPanel.Controls;

// The segmented control has two shapes.  Ways hugs its segments at the
// left edge and wraps them.  Standard stretches its segments in equal
// columns across the row.  Both take their colours from the page's
// brushes as RESOURCES on the buttons, looked up by KEY.
public sealed class SegmentedChoice : UserControl
{
    /// <summary>
    /// The current value; it stays null until a choice is made or Value is set, and Choose compares
    /// against it to decide whether Chosen fires.
    /// </summary>
    private string? selected;
    /// <summary>
    /// Segments in the order they were built, which is also their visual order; OnKey wraps through
    /// this list and SegmentOf and FirstSegment read from it.
    /// </summary>
    private readonly List<(string Value, Segment Button)> items = [];
    /// <summary>
    /// Filled only by the card constructor, so Paint's dot styling never runs for Standard or Ways
    /// segments.
    /// </summary>
    private readonly Dictionary<string, Ellipse> dots = [];

    // Page-sized choices: one control for a few mutually exclusive cards.
    // It deliberately talks in value+presentation, not custom UI rows.
    public SegmentedChoice(
        string id,
        string label,
        IReadOnlyList<(string Value, string Label, string Caption)> cards)
    {
        ArgumentNullException.ThrowIfNull(cards);

        // One equal star column is added per card in the loop, so three cards split the row into
        // thirds.
        Grid groups = new() { ColumnSpacing = 10 };
        for (int i = 0; i < cards.Count; i++)
        {
            var (value, title, caption) = cards[i];
            Ellipse dot = new() { Width = 14, Height = 14, StrokeThickness = 1.5, VerticalAlignment = VerticalAlignment.Top, Margin = new(0, 2, 0, 0) };
            StackPanel stack = new()
            {
                Spacing = 2,
                Children =
                {
                    new TextBlock { Text = title, Style = AgResources.Style("AgLabel"), TextWrapping = TextWrapping.Wrap },
                    new TextBlock { Text = caption, Style = AgResources.Style("AgHelp"), TextWrapping = TextWrapping.Wrap },
                },
            };
            Grid.SetColumn(stack, 1);
            Grid content = new()
            {
                ColumnSpacing = 10,
                Children = { dot, stack },
            };
            // Auto column for the 14 px dot and a star column for the text, so titles and captions
            // wrap within the card's remaining width.
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Segment card = new()
            {
                Content = content,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Top,
                Padding = new(12, 10, 12, 10),
                CornerRadius = new(6),
                UseSystemFocusVisuals = true,
            };
            // Card colours are set per button rather than on the control, because this constructor
            // does not fill the control-level Keys brushes.
            CardResources(card);
            // Automation ids join the group id and the value, so id "theme" with value "dark"
            // gives "theme-dark"; the host below carries the bare id.
            AutomationProperties.SetAutomationId(card, $"{id}-{value}");
            AutomationProperties.SetName(card, title);
            AutomationProperties.SetHelpText(card, caption);
            // Position is one-based, so with 3 cards the second reads as 2 of 3.
            AutomationProperties.SetPositionInSet(card, i + 1);
            AutomationProperties.SetSizeOfSet(card, cards.Count);
            // Click, automation Select and AddToSelection all end in Choose with this card's
            // captured value.
            card.Click += (_, _) => Choose(value);
            card.ChooseRequested += (_, _) => Choose(value);
            card.KeyDown += (_, e) => OnKey(value, e);
            groups.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(card, i);
            groups.Children.Add(card);
            items.Add((value, card));
            dots[value] = dot;
        }

        Track host = new()
        {
            Content = groups,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
        };
        AutomationProperties.SetAutomationId(host, id);
        AutomationProperties.SetName(host, label);
        Content = host;
        // Starts with nothing selected, which leaves every card unchecked and makes only the first
        // card a tab stop.
        Paint(null);
    }

    public SegmentedChoice(
        string id,
        string label,
        IReadOnlyList<(string Value, string Label)> options,
        SegmentedLook look = SegmentedLook.Standard,
        IReadOnlyCollection<string>? neutralValues = null)
    {
        ArgumentNullException.ThrowIfNull(options);
        // Ways is the only look treated as pale; every other look takes the Standard path.
        bool pale = look == SegmentedLook.Ways;

        // Standard takes the page's brushes by slot, resolved once, on
        // the control's own resources.
        if (!pale)
        {
            foreach ((string key, string name) in Keys)
            {
                // Putting these brushes in the UserControl's own resources lets every ToggleButton
                // inside find them by key when its template looks up its theme brushes.
                Resources[key] = Microsoft.UI.Xaml.Application.Current.Resources[name];
            }
        }

        // The Segment, one theme style: Standard stretches a pair or
        // row of equals; Pale keeps its ways at their own width.
        Style style = new(typeof(ToggleButton));
        // One Style is shared by all segments of this control, so the look-dependent values here
        // apply to every segment alike.
        style.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, pale ? 36.0 : 28.0));
        style.Setters.Add(new Setter(Control.PaddingProperty, pale ? new Thickness(14, 8, 14, 8) : new Thickness(12, 4, 12, 4)));
        style.Setters.Add(new Setter(Control.FontFamilyProperty, Microsoft.UI.Xaml.Application.Current.Resources["AgFontBody"]));
        style.Setters.Add(new Setter(Control.FontSizeProperty, 13.0));
        style.Setters.Add(new Setter(Control.FontWeightProperty, pale ? FontWeights.SemiBold : FontWeights.Medium));
        style.Setters.Add(new Setter(Control.CornerRadiusProperty, new CornerRadius(pale ? 4 : 3)));
        style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, pale ? HorizontalAlignment.Left : HorizontalAlignment.Stretch));
        style.Setters.Add(new Setter(Microsoft.UI.Xaml.UIElement.UseSystemFocusVisualsProperty, true));
        style.Setters.Add(new Setter(FrameworkElement.FocusVisualPrimaryBrushProperty, Microsoft.UI.Xaml.Application.Current.Resources["AgFocusBrush"]));
        style.Setters.Add(new Setter(FrameworkElement.FocusVisualSecondaryBrushProperty, Microsoft.UI.Xaml.Application.Current.Resources["AgGroundBrush"]));

        Microsoft.UI.Xaml.Controls.Panel segments;
        if (pale)
        {
            // Ways — hugging, wrapping, left-aligned.  Standard (below)
            // keeps a Grid of equal columns.
            segments = new WrapPanel { ColumnSpacing = 3, RowSpacing = 3 };
        }
        else
        {
            // Standard uses a Grid so each segment gets an equal star column, filled in the loop
            // below.
            segments = new Grid { ColumnSpacing = 2 };
        }

        for (int i = 0; i < options.Count; i++)
        {
            (string value, string name) = options[i];
            Segment button = new()
            {
                Content = name,
                Style = style,
                MinWidth = pale ? 0 : 64,
            };

            // The ways: the hover fill for neutral values, else the
            // accent fill, and dimming for a disabled way.
            if (pale)
            {
                // A value counts as neutral only if neutralValues is given and contains it; a null
                // collection makes every value non-neutral.
                WaysResources(button, neutralValues?.Contains(value) ?? false);
                // Disabled Ways segments fade to 45% opacity instead of collapsing, and recover
                // full opacity when re-enabled.
                button.IsEnabledChanged += (_, _) => button.Opacity = button.IsEnabled ? 1 : 0.45;
            }

            AutomationProperties.SetAutomationId(button, $"{id}-{value}");
            AutomationProperties.SetName(button, name);
            AutomationProperties.SetPositionInSet(button, i + 1);
            AutomationProperties.SetSizeOfSet(button, options.Count);
            button.Click += (_, _) => Choose(value);
            button.ChooseRequested += (_, _) => Choose(value);
            button.KeyDown += (_, e) => OnKey(value, e);
            // Only the Grid needs explicit column placement; the WrapPanel lays children out in
            // the order they are added.
            if (segments is Grid grid)
            {
                // Equal `1*` columns, one per segment.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                Grid.SetColumn(button, i);
            }

            // Children and items are appended together, so index i in items matches the visual
            // position used for arrow-key wrapping.
            segments.Children.Add(button);
            items.Add((value, button));
        }

        // Ways sit on the ground brush with a 3 px gap; Standard on the
        // raised brush with a 2 px gap.
        Border border = new()
        {
            Background = Themes.Brushes.Get(pale ? "AgGroundBrush" : "AgRaisedBrush"),
            BorderBrush = Themes.Brushes.Get("AgLineBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = pale ? new CornerRadius(6) : (CornerRadius)Microsoft.UI.Xaml.Application.Current.Resources["AgControlRadius"],
            Padding = new Thickness(pale ? 3 : 2),
            Child = segments,
        };
        // The host is the accessible group: its peer reports Group and its name is the label,
        // while each segment reports a radio button.
        Track host = new()
        {
            Content = border,
            // Ways hug at their left; Standard stretches.
            HorizontalAlignment = pale ? HorizontalAlignment.Left : HorizontalAlignment.Stretch,
        };
        AutomationProperties.SetAutomationId(host, id);
        AutomationProperties.SetName(host, label);
        Content = host;

        // Centres the control vertically within a taller row.
        VerticalAlignment = VerticalAlignment.Center;
        // As in the card constructor, starts with no selection so only the first segment can be
        // tabbed to.
        Paint(null);
    }

    // Colors must name a slot — never literals.
    private static readonly (string Key, string Brush)[] Keys =
    [
        ("ToggleButtonBackground", "AgRaisedBrush"),
        ("ToggleButtonBackgroundPointerOver", "AgHoverBrush"),
        ("ToggleButtonBackgroundPressed", "AgHoverBrush"),
        ("ToggleButtonBackgroundDisabled", "AgRaisedBrush"),
        ("ToggleButtonBackgroundChecked", "AgCardBrush"),
        ("ToggleButtonBackgroundCheckedPointerOver", "AgCardBrush"),
        ("ToggleButtonBackgroundCheckedPressed", "AgCardBrush"),
        ("ToggleButtonBackgroundCheckedDisabled", "AgCardBrush"),
        ("ToggleButtonForeground", "AgTextBrush"),
        ("ToggleButtonForegroundPointerOver", "AgTextStrongBrush"),
        ("ToggleButtonForegroundPressed", "AgTextStrongBrush"),
        ("ToggleButtonForegroundDisabled", "AgMutedBrush"),
        ("ToggleButtonForegroundChecked", "AgTextStrongBrush"),
        ("ToggleButtonForegroundCheckedPointerOver", "AgTextStrongBrush"),
        ("ToggleButtonForegroundCheckedPressed", "AgTextStrongBrush"),
        ("ToggleButtonForegroundCheckedDisabled", "AgMutedBrush"),
        ("ToggleButtonBorderBrush", "AgRaisedBrush"),
        ("ToggleButtonBorderBrushPointerOver", "AgHoverBrush"),
        ("ToggleButtonBorderBrushPressed", "AgHoverBrush"),
        ("ToggleButtonBorderBrushDisabled", "AgRaisedBrush"),
        ("ToggleButtonBorderBrushChecked", "AgAccentLineBrush"),
        ("ToggleButtonBorderBrushCheckedPointerOver", "AgAccentLineBrush"),
        ("ToggleButtonBorderBrushCheckedPressed", "AgAccentLineBrush"),
        ("ToggleButtonBorderBrushCheckedDisabled", "AgLineBrush"),
    ];

    /// <summary>
    /// Raised with the new value only from Choose, and only when it differs from the stored value;
    /// setting Value never raises it.
    /// </summary>
    public event EventHandler<string>? Chosen;

    private sealed class Track : ContentControl
    {
        protected override AutomationPeer OnCreateAutomationPeer()
            => new TrackPeer(this);
    }

    private sealed class TrackPeer : FrameworkElementAutomationPeer
    {
        public TrackPeer(Track owner) : base(owner) { }
        /// <summary>
        /// Reporting Group lets assistive technology announce the segments as one named set.
        /// </summary>
        protected override AutomationControlType GetAutomationControlTypeCore()
            => AutomationControlType.Group;
    }

    private sealed class Segment : ToggleButton
    {
        public event EventHandler? ChooseRequested;

        /// <summary>
        /// Lets the automation peer trigger the same Choose path as a click, without toggling the
        /// button directly.
        /// </summary>
        internal void RequestChoose() => ChooseRequested?.Invoke(this, EventArgs.Empty);
        protected override AutomationPeer OnCreateAutomationPeer() => new SegmentPeer(this);
    }

    // Each segment announces as a radio button with a selection-item
    // pattern instead of a toggle.
    private sealed class SegmentPeer : ToggleButtonAutomationPeer, ISelectionItemProvider
    {
        /// <summary>
        /// Kept so the selection-item members can read IsChecked and forward choose requests to
        /// this segment.
        /// </summary>
        private Segment segment;

        public SegmentPeer(Segment owner) : base(owner)
        {
            segment = owner;
        }

        /// <summary>
        /// A null IsChecked counts as not selected; Paint only ever sets true or false.
        /// </summary>
        public bool IsSelected => segment.IsChecked == true;
        public IRawElementProviderSimple SelectionContainer => null!;

        public void AddToSelection() => segment.RequestChoose();
        public void RemoveFromSelection() { }
        public void Select() => segment.RequestChoose();
        protected override AutomationControlType GetAutomationControlTypeCore()
            => AutomationControlType.RadioButton;
        /// <summary>
        /// Returning null for Toggle hides the toggle pattern, so a screen reader offers selection
        /// rather than on/off toggling.
        /// </summary>
        protected override object? GetPatternCore(PatternInterface patternInterface)
            => patternInterface switch
            {
                PatternInterface.SelectionItem => this,
                PatternInterface.Toggle => null!,
                _ => base.GetPatternCore(patternInterface),
            };
    }

    /// <summary>
    /// Reading returns the stored value, which is null before any choice; writing repaints the
    /// segments without raising Chosen.
    /// </summary>
    public string Value
    {
        get => selected!;
        set => Paint(value);
    }

    // Gates.  IsEnabled disables a MEMBER — greys it, never collapses
    // it.  A caller with an explanation also states it — in the
    // member's help text and tooltip — while the member is disabled.
    public void SetEnabled(string value, bool enabled, string? explanation = null)
    {
        // Walks every item, so if several segments share a value, all of them are gated together.
        foreach ((string itemValue, Segment button) in items)
        {
            if (itemValue != value)
            {
                continue;
            }

            button.IsEnabled = enabled;
            // Help is null when the segment is enabled or no explanation is given, which clears
            // the tooltip and blanks the help text, so a re-enabled segment drops its earlier
            // explanation.
            string? help = enabled || string.IsNullOrEmpty(explanation) ? null : explanation;
            ToolTipService.SetToolTip(button, help);
            AutomationProperties.SetHelpText(button, help ?? string.Empty);
        }
    }

    // Every member of the set, as one.
    public void SetGroupEnabled(bool enabled)
    {
        // Changes only IsEnabled and leaves the tooltips and help text set by SetEnabled
        // untouched.
        foreach ((_, Segment button) in items)
        {
            button.IsEnabled = enabled;
        }
    }

    // One segment by value, for the pages that speak outside the control:
    // a link naming one way, a gate disabling one way.  THE METHOD, not field
    // reach-through — so callers don't each carry a private items walk.
    public FrameworkElement SegmentOf(string value)
        => items.First(item => item.Value == value).Button;

    // The leftmost member, for callers that address the choice by its
    // first segment.
    public FrameworkElement FirstSegment => items[0].Button;

    // Ways: the hover fill for neutral values, the accent fill otherwise.
    private static void WaysResources(Segment button, bool neutral)
    {
        // Neutral values use the hover fill with strong text when checked; others use the accent
        // fill with on-accent text.
        string fill = neutral ? "AgHoverBrush" : "AgAccentFillBrush";
        string text = neutral ? "AgTextStrongBrush" : "AgOnAccentBrush";
        foreach ((string key, string brush) in new[]
                 {
                     ("ToggleButtonBackground", "AgGroundBrush"),
                     ("ToggleButtonBackgroundPointerOver", "AgRaisedBrush"),
                     ("ToggleButtonBackgroundPressed", "AgHoverBrush"),
                     ("ToggleButtonBackgroundDisabled", "AgGroundBrush"),
                     ("ToggleButtonBackgroundChecked", fill),
                     ("ToggleButtonBackgroundCheckedPointerOver", fill),
                     ("ToggleButtonBackgroundCheckedPressed", fill),
                     ("ToggleButtonBackgroundCheckedDisabled", fill),
                     ("ToggleButtonForeground", "AgTextBrush"),
                     ("ToggleButtonForegroundPointerOver", "AgTextStrongBrush"),
                     ("ToggleButtonForegroundPressed", "AgTextStrongBrush"),
                     ("ToggleButtonForegroundDisabled", "AgTextBrush"),
                     ("ToggleButtonForegroundChecked", text),
                     ("ToggleButtonForegroundCheckedPointerOver", text),
                     ("ToggleButtonForegroundCheckedPressed", text),
                     ("ToggleButtonForegroundCheckedDisabled", text),
                     ("ToggleButtonBorderBrush", "AgGroundBrush"),
                     ("ToggleButtonBorderBrushPointerOver", "AgRaisedBrush"),
                     ("ToggleButtonBorderBrushPressed", "AgHoverBrush"),
                     ("ToggleButtonBorderBrushDisabled", "AgGroundBrush"),
                     ("ToggleButtonBorderBrushChecked", fill),
                     ("ToggleButtonBorderBrushCheckedPointerOver", fill),
                     ("ToggleButtonBorderBrushCheckedPressed", fill),
                     ("ToggleButtonBorderBrushCheckedDisabled", fill),
                 })
        {
            // Set on the individual button, so neutral and accent segments can differ within one
            // Ways control.
            button.Resources[key] = Microsoft.UI.Xaml.Application.Current.Resources[brush];
        }
    }

    // Cards: the card brush, the hover brush on pointer-over, and an
    // accent border once checked.
    private static void CardResources(Segment button)
    {
        // State suffixes are combined with three key prefixes; the empty suffix yields the plain
        // resting keys such as ToggleButtonBackground.
        foreach (string state in new[]
        {
            string.Empty, "PointerOver", "Pressed", "Disabled",
            "Checked", "CheckedPointerOver", "CheckedPressed", "CheckedDisabled",
        })
        {
            // For example "CheckedPointerOver" contains PointerOver, so it takes the hover brush;
            // it does not contain Disabled, so its text takes the text brush.
            button.Resources["ToggleButtonBackground" + state] = Microsoft.UI.Xaml.Application.Current.Resources[
                state.Contains("PointerOver", StringComparison.Ordinal) ? "AgHoverBrush" : "AgCardBrush"];
            button.Resources["ToggleButtonForeground" + state] = Microsoft.UI.Xaml.Application.Current.Resources[
                state.Contains("Disabled", StringComparison.Ordinal) ? "AgMutedBrush" : "AgTextBrush"];
            // Every state beginning with Checked gets the accent border, so "CheckedPointerOver"
            // does and "PointerOver" does not.
            button.Resources["ToggleButtonBorderBrush" + state] = Microsoft.UI.Xaml.Application.Current.Resources[
                state.StartsWith("Checked", StringComparison.Ordinal) ? "AgAccentFillBrush" : "AgLineBrush"];
        }
    }

    private void Paint(string? value)
    {
        // Stored before the loop, so selected already holds the new value when Choose later
        // compares or Value reads it.
        selected = value;

        // With no value, the FIRST member holds the tab stop, so the
        // group stays reachable by keyboard.
        bool unmatched = true;
        foreach ((string itemValue, Segment button) in items)
        {
            // Every segment is reset on each call, so at most the matching segments stay checked;
            // a value that matches none leaves all unchecked.
            button.IsChecked = itemValue == value;
            if (dots.TryGetValue(itemValue, out Ellipse? dot))
            {
                // Cards mark the selection with a thicker border and a
                // filled accent dot.
                bool isSelected = itemValue == value;
                // Only card segments reach this branch; the selected card gets a 2 px border and a
                // filled dot, the others 1 px and an outlined dot.
                button.BorderThickness = new Thickness(isSelected ? 2 : 1);
                dot.Stroke = Themes.Brushes.Get(isSelected ? "AgAccentFillBrush" : "AgMutedBrush");
                dot.Fill = isSelected ? Themes.Brushes.Get("AgAccentFillBrush") : null;
            }
            // The selected segment is the tab stop; with a null value only the first segment
            // qualifies, because unmatched is true only on the first pass.
            button.IsTabStop = itemValue == value || (value is null && unmatched);
            unmatched = false;
        }
    }

    private void Choose(string value)
    {
        // Compared before Paint, since Paint overwrites selected and the comparison would then
        // always be equal.
        bool changed = value != selected;
        Paint(value);
        if (changed)
        {
            Chosen?.Invoke(this, value);
        }
    }

    // Arrows move focus between members (roving tabindex).
    private void OnKey(string value, KeyRoutedEventArgs e)
    {
        // Left and Up step back, Right and Down step forward; any other key leaves focus and the
        // event untouched.
        int direction = e.Key switch
        {
            VirtualKey.Left or VirtualKey.Up => -1,
            VirtualKey.Right or VirtualKey.Down => 1,
            _ => 0,
        };
        if (direction == 0)
        {
            return;
        }

        // The index is found by value, so the move starts from the segment that received the key.
        int current = items.FindIndex(item => item.Value == value);
        (string nextValue, Segment next) = items[((current + direction) % items.Count + items.Count) % items.Count];
        // Marking the key handled keeps ancestor handlers from also acting on the arrow.
        e.Handled = true;

        // The next member takes a tab stop before focus moves to it.
        next.IsTabStop = true;
        // Focus moves without choosing; the value changes only when the focused segment is clicked
        // or activated.
        next.Focus(FocusState.Keyboard);
    }
}
