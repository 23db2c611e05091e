using System.Runtime.InteropServices;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Keeps a window out of screenshots and screen sharing while it shows something private.
/// </summary>
internal static partial class CaptureAffinity
{
    private const uint WdaNone = 0;
    private const uint WdaExcludeFromCapture = 0x11;

    public static void Set(IntPtr hwnd, bool exclude) =>
        SetWindowDisplayAffinity(hwnd, exclude ? WdaExcludeFromCapture : WdaNone);

    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool SetWindowDisplayAffinity(IntPtr hwnd, uint affinity);
}
