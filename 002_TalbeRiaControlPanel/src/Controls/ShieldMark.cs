/*
 * Draws the brand shield either as a live vector control or as a rasterized SVG icon. The control
 * puts an outline path and an optional tick path on a 24-unit canvas inside a Viewbox, so one size
 * value scales the whole drawing. Paint reapplies brush and stroke width whenever Size or BrushKey
 * changes. The static helpers instead turn a brush colour into a hex string, build SVG text, and
 * start loading it into an SvgImageSource, returning the source before that load finishes.
 */
using System;
using System.Threading.Tasks;
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Shapes;
using Path = Microsoft.UI.Xaml.Shapes.Path;
using Windows.Storage.Streams;

namespace TalbeRia.ControlPanel.Controls;

public sealed class ShieldMark : UserControl
{
    private readonly Path outline = new Path
    {
        StrokeLineJoin = PenLineJoin.Round,
        StrokeStartLineCap = PenLineCap.Round,
        StrokeEndLineCap = PenLineCap.Round,
    };

    // The path is built as a string at runtime. Compiled XAML needs each one named
    // with x:Name, which is noise for two paths nothing else touches.
    private readonly Path tick = new Path
    {
        Data = ParseCheck(),
        StrokeLineJoin = PenLineJoin.Round,
        StrokeStartLineCap = PenLineCap.Round,
        StrokeEndLineCap = PenLineCap.Round,
        Visibility = Visibility.Collapsed,
    };

    private readonly Viewbox box = new Viewbox();
    private double size;
    private string brushKey;

    // It sits on a canvas in the artboard's own units, then gets blown up to size.
    public ShieldMark(double size = 20, string brushKey = "AgAccentInkBrush", bool check = false)
    {
        this.size = size;
        this.brushKey = brushKey;

        outline.Data = BrandMark.CreateGeometry();
        // The tick's initializer leaves it collapsed; this line applies the caller's choice.
        tick.Visibility = check ? Visibility.Visible : Visibility.Collapsed;

        box.Child = new Canvas
        {
            Width = 24,
            Height = 24,
            Children = { outline, tick },
        };

        Content = box;
        IsTabStop = false;
        VerticalAlignment = VerticalAlignment.Center;

        // The words around it call the product what it is.
        AutomationProperties.SetAccessibilityView(this, AccessibilityView.Raw);

        // Paint runs only after both fields are set, because it reads size and brushKey.
        Paint();
    }

    public double Size
    {
        get => size;
        // Each setter repaints at once. Check needs no repaint, since it only toggles visibility
        // of a path that already has its stroke.
        set { size = value; Paint(); }
    }

    public string BrushKey
    {
        get => brushKey;
        set { brushKey = value; Paint(); }
    }

    public bool Check
    {
        get => tick.Visibility == Visibility.Visible;
        set => tick.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    // The icon table asks for named glyphs, so naming the shield builds a real mark.
    public static ShieldMark FromGlyph(string glyph, double size,
        string brushKey, bool check = false)
    {
        // Any other glyph name throws rather than falling back to some other drawing.
        if (!IconGlyphs.IsShield(glyph))
        {
            throw new ArgumentException("This place draws the logo shield.", nameof(glyph));
        }

        return new ShieldMark(size, brushKey, check);
    }

    public static ImageIcon CreateIcon(string brushKey, double size)
    {
        var icon = new ImageIcon { Width = size, Height = size };
        Tint(icon, brushKey, size);
        return icon;
    }

    public static void Tint(ImageIcon icon, string brushKey, double size)
    {
        ArgumentNullException.ThrowIfNull(icon);

        // The tick argument is always false here, so icons from CreateIcon or Tint never show the
        // tick.
        icon.Source = SourceFor(brushKey, size, false);
    }

    public static ImageIconSource CreateIconSource(string brushKey,
        double size = 20, bool check = false)
    {
        return new ImageIconSource { ImageSource = SourceFor(brushKey, size, check) };
    }

    private static SvgImageSource SourceFor(string brushKey, double size, bool check)
    {
        var colour = Brushes.Get(brushKey).Color;
        // Only red, green and blue are used and alpha is dropped: for example, a colour with
        // R=255, G=128, B=0 gives "#FF8000".
        var svg = BrandShield.Svg($"#{colour.R:X2}{colour.G:X2}{colour.B:X2}", size, check);

        var source = new SvgImageSource
        {
            RasterizePixelWidth = size * 4,
            RasterizePixelHeight = size * 4,
        };

        // The load is not awaited, so the returned source may still be empty, and the caller never
        // sees a failure from the load.
        _ = LoadAsync(source, svg);

        return source;
    }

    private static async Task LoadAsync(SvgImageSource source, string svg)
    {
        using var stream = new InMemoryRandomAccessStream();

        var writer = new DataWriter(stream);
        try
        {
            writer.WriteString(svg);
            await writer.StoreAsync();
            // Detaching first keeps the stream open after the writer is disposed, which
            // SetSourceAsync still needs.
            writer.DetachStream();
        }
        finally
        {
            writer.Dispose();
        }

        // Writing left the position at the end, so the stream is rewound before it is read.
        stream.Seek(0);
        await source.SetSourceAsync(stream);
    }

    private static Geometry ParseCheck()
        => (Geometry)XamlBindingHelper.ConvertValue(typeof(Geometry), "M9,12 L11,14 L15,10");

    private void Paint()
    {
        box.Width = size;
        box.Height = size;

        var ink = Brushes.Get(brushKey);
        // Both paths get the same brush and width, so the tick matches the outline.
        var stroke = BrandShield.StrokeFor(size);

        outline.Stroke = ink;
        outline.StrokeThickness = stroke;
        tick.Stroke = ink;
        tick.StrokeThickness = stroke;
    }
}
