using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using TalbeRia.ControlPanel;
using Windows.Foundation;

namespace TalbeRia.ControlPanel.Controls;

public sealed partial class SliderRow : SettingRow
{
    public static readonly DependencyProperty ValueProperty        = DependencyProperty.Register(nameof(Value), typeof(double), typeof(SliderRow), new PropertyMetadata(0.0, SettingRow.Changed));
    public static readonly DependencyProperty MinimumProperty      = DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(SliderRow), new PropertyMetadata(0.0, SettingRow.Changed));
    public static readonly DependencyProperty MaximumProperty      = DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(SliderRow), new PropertyMetadata(100.0, SettingRow.Changed));
    public static readonly DependencyProperty StepProperty         = DependencyProperty.Register(nameof(Step), typeof(double), typeof(SliderRow), new PropertyMetadata(5.0, SettingRow.Changed));
    public static readonly DependencyProperty TickEveryProperty    = DependencyProperty.Register(nameof(TickEvery), typeof(double), typeof(SliderRow), new PropertyMetadata(0.0, SettingRow.Changed));
    public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(nameof(DefaultValue), typeof(double), typeof(SliderRow), new PropertyMetadata(double.NaN, SettingRow.Changed));
    public static readonly DependencyProperty ValueTextProperty    = DependencyProperty.Register(nameof(ValueText), typeof(string), typeof(SliderRow), new PropertyMetadata(string.Empty, SettingRow.Changed));
    public static readonly DependencyProperty LeftLabelProperty    = DependencyProperty.Register(nameof(LeftLabel), typeof(string), typeof(SliderRow), new PropertyMetadata("Lenient", SettingRow.Changed));
    public static readonly DependencyProperty RightLabelProperty   = DependencyProperty.Register(nameof(RightLabel), typeof(string), typeof(SliderRow), new PropertyMetadata("Strict", SettingRow.Changed));

    private Func<double, string>? thumbText;
    /// <summary>
    /// painting mutes OnValueChanged while Refresh writes to Track; held spans a press or key-down
    /// until release; moved records a change not yet committed.
    /// </summary>
    private bool painting, held, moved;

    // Fires while the slider is being dragged and once at the end — a save on every tick
    // of a drag would be a write per frame. Arrow keys read as one end-to-end gesture too.
    public event EventHandler<double>? ValueChanging;
    public event EventHandler<double>? ValueCommitted;

    public SliderRow()
    {
        InitializeComponent();

        // The last argument true lets these handlers run even when the Slider has already marked
        // the pointer or key event handled.
        Track.AddHandler(PointerPressedEvent,      new PointerEventHandler((_, _) => held = true),  true);
        Track.AddHandler(PointerReleasedEvent,     new PointerEventHandler((_, _) => Release()),    true);
        // Losing capture counts as a release, so a drag that ends off the control still commits.
        Track.AddHandler(PointerCaptureLostEvent,  new PointerEventHandler((_, _) => Release()),    true);
        // Any key sets held, not only arrows; a key-up with no change only clears held, because
        // moved is still false.
        Track.AddHandler(KeyDownEvent,             new KeyEventHandler((_, _) => held = true),      true);
        Track.AddHandler(KeyUpEvent,               new KeyEventHandler((_, _) => Release()),        true);
        // The base constructor's Refresh returned early, so the first real paint happens here,
        // once the XAML parts exist.
        Refresh();
    }

    public double Value       { get => (double)GetValue(ValueProperty);       set => SetValue(ValueProperty, value); }
    public double Minimum     { get => (double)GetValue(MinimumProperty);     set => SetValue(MinimumProperty, value); }
    public double Maximum     { get => (double)GetValue(MaximumProperty);     set => SetValue(MaximumProperty, value); }
    public double Step        { get => (double)GetValue(StepProperty);        set => SetValue(StepProperty, value); }
    public double TickEvery   { get => (double)GetValue(TickEveryProperty);   set => SetValue(TickEveryProperty, value); }

    /// NaN hides the marker lane entirely, which is right for a setting with no
    /// documented default — we do not invent one.
    public double DefaultValue { get => (double)GetValue(DefaultValueProperty); set => SetValue(DefaultValueProperty, value); }

    public string ValueText
    {
        get => (string)GetValue(ValueTextProperty);
        set => SetValue(ValueTextProperty, value);
    }

    public Func<double, string>? ThumbText
    {
        get => thumbText;
        set
        {
            thumbText = value;
            Track.ThumbToolTipValueConverter = value is null ? null : new ThumbTextConverter(value);
            Track.IsThumbToolTipEnabled = value is not null;
        }
    }

    public string LeftLabel  { get => (string)GetValue(LeftLabelProperty);  set => SetValue(LeftLabelProperty, value); }
    public string RightLabel { get => (string)GetValue(RightLabelProperty); set => SetValue(RightLabelProperty, value); }

    protected override void Refresh()
    {
        if (Track is null)
            return; // Refresh() runs from the base-class constructor, before XAML exists.

        ShowText(Text);

        // Track drives Value on every drag tick. Suppressing the echo here is what stops
        // a save and a rebuild chasing each other.
        painting = true;
        // Range goes in before Value, so Value is not coerced into the previous range. Coercion
        // from a new range can itself raise ValueChanged, which painting mutes.
        Track.Minimum            = Minimum;
        Track.Maximum            = Maximum;
        Track.StepFrequency      = Step;
        // With TickEvery at 0, ticks fall on every step and a large change is three steps: Step 5
        // gives ticks every 5 and a page move of 15.
        Track.TickFrequency      = TickEvery > 0 ? TickEvery : Step;
        Track.SmallChange        = Step;
        Track.LargeChange        = TickEvery > 0 ? TickEvery : Step * 3;
        if (Math.Abs(Track.Value - Value) > double.Epsilon)
            Track.Value = Value;
        painting = false;

        ValueBlock.Text = ValueText;
        LeftText.Text   = LeftLabel;
        RightText.Text  = RightLabel;
        MarkerText.Text = "Recommended".ToUpperInvariant();
        Ids.Name(Track, ControlId, string.Empty);
        Ids.Name(ValueBlock, ControlId, "value");
        AutomationProperties.SetName(Track, Label);
        PlaceMarker();
    }

    private void OnValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (painting)
            return;
        moved = true;
        Value = e.NewValue;
        ValueChanging?.Invoke(this, e.NewValue);

        // A change with no pointer or key held commits at once.
        if (!held)
            Release();
    }

    private void Release()
    {
        held = false;
        if (!moved)
            return;
        moved = false;
        // Commits the slider's final position, once per gesture, however many ValueChanging events
        // came before.
        ValueCommitted?.Invoke(this, Track.Value);
    }

    // SizeChanged on the slider and on the marker: either can resize first, and the
    // panel is laid out absolutely, so a missed call leaves the tick adrift.
    private void OnLayoutChanged(object sender, SizeChangedEventArgs e) => PlaceMarker();

    private void PlaceMarker()
    {
        // Maximum must exceed Minimum, or the fraction below divides by zero or flips sign.
        bool show = !double.IsNaN(DefaultValue) && Maximum > Minimum;
        MarkerLane.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        // Before the first layout the width is 0; the SizeChanged handlers call this again once it
        // is known.
        if (!show || Track.ActualWidth < 1)
            return;

        // Defaults outside the range pin to an end. Min 0, Max 100, default 25, track 218 wide: x
        // = 9 + 0.25 × 200 − half the marker width = 59 − half the marker width.
        double fraction = Math.Clamp((DefaultValue - Minimum) / (Maximum - Minimum), 0, 1);

        // The Slider insets its own track by half the thumb width at each end, so the
        // marker measures the same 9 DIP inset and centres on the tick.
        const double Inset = 9;
        double x = Inset + fraction * (Track.ActualWidth - Inset * 2) - Marker.ActualWidth / 2;
        Canvas.SetLeft(Marker, x);
    }

    /// <summary>
    /// Formats the thumb's tool tip through <see cref="ThumbText"/>.
    /// </summary>
    private sealed partial class ThumbTextConverter(Func<double, string> text) : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
            => value is double d ? text(d) : string.Empty;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
