using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace TalbeRia.ControlPanel.Themes;

/// <summary>
/// The palette of Themes/Controls.xaml for code. A key read here gets the brush of the app's
/// current Light or Dark theme, as a ThemeResource would at that moment.
/// </summary>
internal static class Brushes
{
    public static SolidColorBrush Get(string key) => (SolidColorBrush)Application.Current.Resources[key];

    /// <summary>A fill that is switched off but still takes pointer input.</summary>
    public static SolidColorBrush Clear() => new(Colors.Transparent);

    /// <summary>A new brush, so the shared one keeps its full strength.</summary>
    public static Brush Tinted(string key, double opacity) => new SolidColorBrush(Get(key).Color) { Opacity = opacity };
}
