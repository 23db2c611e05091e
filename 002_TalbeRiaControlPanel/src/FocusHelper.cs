using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace TalbeRia.ControlPanel;

internal static class FocusHelper
{
    /// <summary>Whether keyboard focus sits in <paramref name="scope"/> or below it, so a caller that hides scope can move focus first.</summary>
    public static bool IsInside(XamlRoot? root, DependencyObject scope)
    {
        if (root is null) return false;
        for (var at = FocusManager.GetFocusedElement(root) as DependencyObject; at is not null; at = VisualTreeHelper.GetParent(at))
        {
            if (at == scope) return true;
        }
        return false;
    }
}
