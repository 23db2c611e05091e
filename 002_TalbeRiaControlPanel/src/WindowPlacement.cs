using System.Runtime.InteropServices;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Windows.Graphics;
using WinRT.Interop;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The window's DPI awareness, first size and minimum size. <see cref="WindowSize"/> works in view
/// pixels; Windows sizes windows in physical pixels, so every size is scaled by the window's DPI.
/// </summary>
internal static partial class WindowPlacement
{
    /// <summary>DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2.</summary>
    private const nint PerMonitorV2 = -4;

    /// <summary>Fails harmlessly when a manifest has already set the awareness.</summary>
    public static void EnablePerMonitorV2() => SetProcessDpiAwarenessContext(PerMonitorV2);

    /// <summary>The fitted client size (1100 x 720 where there is room), centred in the work area.</summary>
    public static void Apply(Window window)
    {
        var (area, scale, size) = Fit(window);
        var app = window.AppWindow;
        app.ResizeClient(new SizeInt32((int)(size.Width * scale), (int)(size.Height * scale)));
        app.Move(new PointInt32(area.X + (area.Width - app.Size.Width) / 2, area.Y + (area.Height - app.Size.Height) / 2));
    }

    /// <summary>Re-run when the DPI or monitor changes, as the pixel minimum changes with them.</summary>
    public static void UpdateMinimum(Window window)
    {
        if (window.AppWindow.Presenter is not OverlappedPresenter presenter) return;
        var (_, scale, size) = Fit(window);
        presenter.PreferredMinimumWidth = (int)(size.MinimumWidth * scale);
        presenter.PreferredMinimumHeight = (int)(size.MinimumHeight * scale);
    }

    private static (RectInt32 Area, double Scale, WindowSize Size) Fit(Window window)
    {
        var area = DisplayArea.GetFromWindowId(window.AppWindow.Id, DisplayAreaFallback.Primary).WorkArea;
        var scale = GetDpiForWindow(WindowNative.GetWindowHandle(window)) / 96.0;
        return (area, scale, WindowSize.ForWorkArea(area.Width / scale, area.Height / scale));
    }

    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool SetProcessDpiAwarenessContext(nint value);

    [LibraryImport("user32.dll")]
    private static partial uint GetDpiForWindow(nint hwnd);
}
