using Microsoft.UI.Xaml;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The window's icon. The project ships no .ico, so the window keeps the icon Windows gives the
/// executable unless an app.ico sits beside it.
/// </summary>
internal static class WindowIcon
{
    public static void Apply(Window window)
    {
        var path = Path.Combine(AppContext.BaseDirectory, "app.ico");
        if (File.Exists(path)) window.AppWindow.SetIcon(path);
    }
}
