using System;
using System.Globalization;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace TalbeRia.ControlPanel.Controls;

// Sizes a NumberBox to the number of digits it has to hold.
public static class NumberBoxes
{
    /// <summary>
    /// Width the box needs apart from its digits; WidthFor adds Digit for each digit on top of
    /// this.
    /// </summary>
    private const double Chrome = 36.0 + 36.0 + 8.0 + 28.0;
    private const double Digit = 10.0;

    /// <summary>
    /// Makes the box exactly wide enough for the widest digit run it will hold.
    /// </summary>
    public static readonly DependencyProperty DigitsProperty =
        DependencyProperty.RegisterAttached("Digits", typeof(int), typeof(NumberBoxes),
            new PropertyMetadata(0, OnDigitsChanged));

    public static int GetDigits(NumberBox box)
    {
        ArgumentNullException.ThrowIfNull(box);
        return (int)box.GetValue(DigitsProperty);
    }

    public static void SetDigits(NumberBox box, int value)
    {
        ArgumentNullException.ThrowIfNull(box);
        box.SetValue(DigitsProperty, value);
    }

    /// <summary>
    /// Sign and fraction are dropped: -1234.7 gives "1234", so 4 digits, and 0 still gives 1.
    /// </summary>
    public static int DigitsOf(double maximum) =>
        Math.Max(1, Math.Floor(Math.Abs(maximum)).ToString("0", CultureInfo.InvariantCulture).Length);

    /// <summary>
    /// Three digits give Chrome + 30; zero or negative counts are sized as one digit.
    /// </summary>
    public static double WidthFor(int digits) => Chrome + Digit * Math.Max(1, digits);

    private static void OnDigitsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Zero or negative counts leave the width and the clear button as they are.
        if (d is not NumberBox box || e.NewValue is not int digits || digits <= 0) return;
        box.Width = WidthFor(digits);
        // Removing first keeps one handler however often Digits changes.
        box.Loaded -= OnLoaded;
        box.Loaded += OnLoaded;
        // Template parts may not be reachable yet, so the removal runs again on every Loaded.
        RemoveClearButton(box);
    }

    private static void OnLoaded(object sender, RoutedEventArgs e) => RemoveClearButton((NumberBox)sender);

    /// <summary>
    /// The clear × stands over the digits and is never wanted here. It is shrunk to nothing,
    /// made invisible and taken out of hit testing and tab order.
    /// </summary>
    private static void RemoveClearButton(NumberBox box)
    {
        // Templates must be applied before their named parts can be found in the visual tree.
        box.ApplyTemplate();
        if (Find(box, "InputBox") is not TextBox input) return;
        input.ApplyTemplate();
        if (Find(input, "DeleteButton") is not Control clear) return;
        clear.Width = 0;
        clear.MinWidth = 0;
        clear.Margin = new Thickness(0);
        clear.Opacity = 0;
        clear.IsHitTestVisible = false;
        clear.IsTabStop = false;
    }

    /// <summary>
    /// Depth-first search returning the first element with the name, or null when none has it.
    /// </summary>
    private static FrameworkElement? Find(DependencyObject parent, string name)
    {
        int count = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < count; i++)
        {
            DependencyObject child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is FrameworkElement element && element.Name == name) return element;
            if (Find(child, name) is { } deeper) return deeper;
        }
        return null;
    }
}
