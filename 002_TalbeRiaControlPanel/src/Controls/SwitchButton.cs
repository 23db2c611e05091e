using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// The row's toggle. Its own automation type (switch), since ToggleButton would say check box.
/// </summary>
internal class SwitchButton : ToggleButton
{
  internal const string RoleName = "switch";

  public SwitchButton(string style = "AgRowToggleStyle")
  {
    Style = AgResources.Style(style);
    // Only on and off. A third, indeterminate state means nothing for a switch.
    IsThreeState = false;
  }

  protected override AutomationPeer OnCreateAutomationPeer() => new SwitchButtonPeer(this);

  private sealed class SwitchButtonPeer : ToggleButtonAutomationPeer
  {
    public SwitchButtonPeer(SwitchButton owner) : base(owner) { }
    /// <summary>
    /// Screen readers announce this role text instead of the check box type a ToggleButton reports.
    /// </summary>
    protected override string GetLocalizedControlTypeCore() => RoleName;
  }
}
