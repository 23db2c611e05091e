namespace TalbeRia.ControlPanel;

/// <summary>
/// The TalbeRia brand mark, loaded from brand/shield.path.
/// 24x24, stroked, round-capped.
/// </summary>
public static class BrandShield
{
    private const string ResourceName = "TalbeRia.ControlPanel.Brand.shield.path";

    /// <summary>Side of the source grid the path is drawn against.</summary>
    public const double Box = 24;

    /// <summary>The raw path data, exactly as brand/shield.path holds it.</summary>
    public static string PathData {get;} = Read();

    /// <summary>The same shape with a space before every sign and unit, for use
    /// where the shield is placed as HTML rather than drawn as SVG.</summary>
    public static string MarkupData {get;} = Spaced(PathData);

    /// <summary>The check it carries when enabled.</summary>
    public const string CheckData = "M9 12l2 2 4-4";

    /// <summary>The same check, spaced for markup.</summary>
    public const string CheckMarkup = "M9,12 L11,14 L15,10";

    /// <summary>The stroke the brand uses at the given size: thicker at small sizes.</summary>
    public static double StrokeFor(double size) => size <= 20 ? 2.25 : 2;

    /// <summary>An SVG of the shield in the given colour, at the given size.</summary>
    public static string Svg(string colour, double size, bool check = false)
    {
        System.ArgumentException.ThrowIfNullOrWhiteSpace(colour);

        // Invariant culture keeps a '.' decimal separator in the attributes; "0.##" writes 2.25 as
        // "2.25" and 2 as "2".
        var stroke = StrokeFor(size).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        var span = size.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        var tick = check ? "<path d=\"" + CheckData + "\"/>" : string.Empty;

        // The viewBox stays at the 24-unit source grid, so width and height scale the path rather
        // than crop it.
        return
            $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{span}\" height=\"{span}\" viewBox=\"0 0 24 24\" fill=\"none\" " +
            $"stroke=\"{colour}\" stroke-width=\"{stroke}\" stroke-linecap=\"round\" stroke-linejoin=\"round\">" +
            $"<path d=\"{PathData}\"/>{tick}</svg>";
    }

    /// <summary>
    /// The path with a space before every new sign and unit.
    /// </summary>
    public static string Spaced(string data)
    {
        System.ArgumentNullException.ThrowIfNull(data);

        var spaced = new System.Text.StringBuilder(data.Length + 16);
        var prior = '\0';

        foreach (var current in data)
        {
            // A sign starts a new number only after a digit or a point; after a command letter,
            // space or comma it belongs to the number that follows. "4-4" becomes "4 -4".
            var newNumber = (current == '+' || current == '-') && (char.IsDigit(prior) || prior == '.');
            // The first character gets no leading space, so "M9 12l2 2 4-4" becomes "M9 12 l2 2 4
            // -4".
            var newUnit = char.IsLetter(current) && prior != '\0' && !char.IsWhiteSpace(prior);

            if (newNumber || newUnit)
            {
                spaced.Append(' ');
            }

            spaced.Append(current);
            prior = current;
        }

        return spaced.ToString();
    }

    private static string Read()
    {
        using var resource = typeof(BrandShield).Assembly.GetManifestResourceStream(ResourceName)
            ?? throw new System.InvalidOperationException("brand/shield.path is not embedded.");
        using var reader = new System.IO.StreamReader(resource);
        // Trim drops a trailing newline, and a whitespace-only resource counts as empty.
        var data = reader.ReadToEnd().Trim();

        return data.Length == 0 ? throw new System.InvalidOperationException("brand/shield.path is empty.") : data;
    }
}
