using System;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// A row button that opens a detail view. It tells assistive technology whether that view is
/// expanded or collapsed, and announces when the state changes.
/// </summary>
internal sealed class DisclosureRow : Button
{
  private DisclosureRowPeer? peer;

  public DisclosureRow()
  {
    Style = AgResources.Style("AgRowButtonStyle");
  }

  /// <summary>true asks to expand the view, false to collapse it.</summary>
  public event EventHandler<bool>? OpenRequested;

  public bool Expanded { get; private set; }

  /// <summary>The view calls this when its own state changes.</summary>
  public void Announce(bool expanded)
  {
    bool was = Expanded;
    Expanded = expanded;
    // Only a real change raises the event, so repeated calls stay silent. The peer is null until
    // automation asks for one.
    if (was != expanded) peer?.Raise(was, expanded);
  }

  internal void Request(bool wanted) { OpenRequested?.Invoke(this, wanted); }

  /// <summary>
  /// The peer is kept so that Announce can raise state changes through it.
  /// </summary>
  protected override AutomationPeer OnCreateAutomationPeer() => peer = new DisclosureRowPeer(this);

  private sealed class DisclosureRowPeer : ButtonAutomationPeer, IExpandCollapseProvider
  {
    private DisclosureRow row;

    public DisclosureRowPeer(DisclosureRow owner) : base(owner) { row = owner; }

    public ExpandCollapseState ExpandCollapseState => row.Expanded ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;

    /// <summary>
    /// Automation clients only ask here. Expanded changes later, when the view calls Announce back.
    /// </summary>
    public void Expand() => row.Request(true);
    public void Collapse() => row.Request(false);

    public void Raise(bool was, bool now) => RaisePropertyChangedEvent(
      ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
      was ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed,
      now ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed);

    /// <summary>
    /// Returning this peer for the expand/collapse pattern lets clients read ExpandCollapseState
    /// and call Expand and Collapse.
    /// </summary>
    protected override object? GetPatternCore(PatternInterface patternInterface)
      => patternInterface == PatternInterface.ExpandCollapse ? this : base.GetPatternCore(patternInterface);
  }
}
