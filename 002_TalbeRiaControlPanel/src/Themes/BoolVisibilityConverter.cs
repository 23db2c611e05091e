using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace TalbeRia.ControlPanel.Themes;

/// <summary>Lets XAML show an element while a flag is true and collapse it otherwise.</summary>
public sealed partial class BoolVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language) =>
        value is true ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object value, Type targetType, object parameter, string language) =>
        value is Visibility.Visible;
}
