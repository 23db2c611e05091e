using System;

namespace TalbeRia.ControlPanel;

/// <summary>
/// A window's client size and its minimum size, fitted to the desktop's working area.
/// </summary>
public readonly record struct WindowSize(
    double Width,
    double Height,
    double MinimumWidth,
    double MinimumHeight)
{
    /// <summary>The client size and minimum on a desktop with room for them.</summary>
    public static WindowSize Preferred { get; } = new(1_100, 720, 900, 600);

    /// <summary>
    /// These repeat the numbers in Preferred, which does not read them, so the two must be changed
    /// together.
    /// </summary>
    public const double PreferredClientWidth = 1_100;
    public const double PreferredClientHeight = 720;

    /// <summary>
    /// The minimum size on a desktop that has room for it.
    /// </summary>
    public const double FloorWidth = 900;
    public const double FloorHeight = 600;

    /// <summary>The share of the working area the window takes at most.</summary>
    public const double WorkAreaFraction = 0.9;

    /// <summary>A window that fits the desktop's working area.</summary>
    /// <remarks>
    /// A working area that is not a size — zero, negative, NaN, or infinite —
    /// answers the preferred size.
    /// </remarks>
    public static WindowSize ForWorkArea(double workWidth, double workHeight)
    {
        // A NaN compares false with zero, so the explicit NaN checks are what keep it from
        // reaching Math.Min.
        if (workWidth <= 0 || workHeight <= 0 || double.IsNaN(workWidth) || double.IsNaN(workHeight)
            || double.IsInfinity(workWidth) || double.IsInfinity(workHeight))
        {
            return Preferred;
        }
        // A 1000 by 700 work area gives 900 by 630, with minimums 900 by 600. An 800 by 600 area
        // gives 720 by 540, and the minimums shrink to match, so a minimum never exceeds the size.
        double width = Math.Min(PreferredClientWidth, workWidth * WorkAreaFraction);
        double height = Math.Min(PreferredClientHeight, workHeight * WorkAreaFraction);
        return new WindowSize(
            width,
            height,
            Math.Min(FloorWidth, width),
            Math.Min(FloorHeight, height));
    }
}
