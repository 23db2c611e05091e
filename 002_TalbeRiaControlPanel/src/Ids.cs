using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;

namespace TalbeRia.ControlPanel;

/// <summary>Stamps the stable AutomationIds that tests and the capture run find elements by.</summary>
internal static class Ids
{
    public static void Name(DependencyObject element, string id) => AutomationProperties.SetAutomationId(element, id);

    /// <summary>"prefix-suffix"; an empty suffix gives the prefix alone, so a control's own element carries its bare id.</summary>
    public static void Name(DependencyObject element, string prefix, string suffix)
        => Name(element, suffix.Length == 0 ? prefix : prefix + "-" + suffix);
}
