/*
 * Writes PNG files in two ways. SaveAsync renders one element through RenderTargetBitmap, at an
 * optional scale, and keeps premultiplied alpha. SaveWindowAsync copies the window's client area
 * through GDI with PrintWindow and ignores alpha. Both hand BGRA bytes to WriteAsync, which
 * creates the folder and encodes the PNG at 96 DPI.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;
using WinRT.Interop;

namespace TalbeRia.ControlPanel;

/// <summary>
/// PNG captures for the -smoke run. An element renders itself; the whole window is read back
/// from Windows, because open dialogs and popups are drawn outside the element tree.
/// </summary>
internal static partial class ShotCapture
{
    public static async Task SaveAsync(UIElement root, string path, double scale = 1)
    {
        var bitmap = new RenderTargetBitmap();
        // The pixel size is the element's layout size times scale, truncated: 400.6 wide at scale
        // 2 gives 801.
        await bitmap.RenderAsync(root, (int)(root.ActualSize.X * scale), (int)(root.ActualSize.Y * scale));
        var pixels = await bitmap.GetPixelsAsync();
        await WriteAsync(path, bitmap.PixelWidth, bitmap.PixelHeight, pixels.ToArray(), BitmapAlphaMode.Premultiplied);
    }

    /// <summary>PrintWindow with PW_RENDERFULLCONTENT also reads composition content.</summary>
    public static Task SaveWindowAsync(Window window, string path)
    {
        var hwnd = WindowNative.GetWindowHandle(window);
        GetClientRect(hwnd, out var rect);
        // 40 is this header's size in bytes, and 32 bits make 4 bytes a pixel; the negative height
        // asks for a top-down image, so the first row in the buffer is the top row, as the encoder
        // expects.
        var header = new BitmapInfoHeader { Size = 40, Width = rect.Right, Height = -rect.Bottom, Planes = 1, BitCount = 32 };
        // A client rect starts at 0,0, so Right and Bottom are width and height: an 800 by 600
        // client needs 800*600*4 = 1,920,000 bytes.
        var pixels = new byte[rect.Right * rect.Bottom * 4];
        var screen = GetDC(hwnd);
        var dc = CreateCompatibleDC(screen);
        var bitmap = CreateCompatibleBitmap(screen, rect.Right, rect.Bottom);
        var old = SelectObject(dc, bitmap);
        PrintWindow(hwnd, dc, 3);
        // The bitmap is put back out of the memory DC before GetDIBits reads it, since GDI reads a
        // bitmap that is not selected into a DC.
        SelectObject(dc, old);
        GetDIBits(dc, bitmap, 0, (uint)rect.Bottom, pixels, ref header, 0);
        // The bitmap and memory DC are deleted; the window DC from GetDC goes back through
        // ReleaseDC instead.
        DeleteObject(bitmap);
        DeleteDC(dc);
        ReleaseDC(hwnd, screen);
        return WriteAsync(path, rect.Right, rect.Bottom, pixels, BitmapAlphaMode.Ignore);
    }

    private static async Task WriteAsync(string path, int width, int height, byte[] bgra, BitmapAlphaMode alpha)
    {
        // GetFullPath comes first, so a bare file name still gives a folder to create.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        using var file = File.Create(path);
        var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, file.AsRandomAccessStream());
        encoder.SetPixelData(BitmapPixelFormat.Bgra8, alpha, (uint)width, (uint)height, 96, 96, bgra);
        await encoder.FlushAsync();
    }

    /// <summary>
    /// Fields in Win32 RECT order, so GetClientRect can fill it.
    /// </summary>
    private struct Rect { public int Left, Top, Right, Bottom; }

    /// <summary>
    /// Fields in BITMAPINFOHEADER order and sizes, so it can pass by ref to GetDIBits.
    /// </summary>
    private struct BitmapInfoHeader
    {
        public int Size, Width, Height;
        public short Planes, BitCount;
        public int Compression, SizeImage, XPelsPerMeter, YPelsPerMeter, ClrUsed, ClrImportant;
    }

    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool GetClientRect(nint hwnd, out Rect rect);

    [LibraryImport("user32.dll")]
    private static partial nint GetDC(nint hwnd);

    [LibraryImport("user32.dll")]
    private static partial int ReleaseDC(nint hwnd, nint dc);

    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool PrintWindow(nint hwnd, nint dc, uint flags);

    [LibraryImport("gdi32.dll")]
    private static partial nint CreateCompatibleDC(nint dc);

    [LibraryImport("gdi32.dll")]
    private static partial nint CreateCompatibleBitmap(nint dc, int width, int height);

    [LibraryImport("gdi32.dll")]
    private static partial nint SelectObject(nint dc, nint obj);

    [LibraryImport("gdi32.dll")]
    private static partial int GetDIBits(nint dc, nint bitmap, uint start, uint lines, [Out] byte[] bits, ref BitmapInfoHeader info, uint usage);

    [LibraryImport("gdi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool DeleteObject(nint obj);

    [LibraryImport("gdi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool DeleteDC(nint dc);
}
