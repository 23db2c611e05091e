using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;

namespace TalbeRia.ControlPanel;

/// <summary>The shield outline as a XAML geometry, from the core's path data.</summary>
internal static class BrandMark
{
    /// <summary>A new geometry each call: one geometry cannot serve two paths.</summary>
    public static Geometry CreateGeometry() =>
        (Geometry)XamlBindingHelper.ConvertValue(typeof(Geometry), BrandShield.PathData);
}
