using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;

namespace TalbeRia.ControlPanel.Pages;

/// <summary>
/// Panel-provided services for the youth pages.
/// </summary>
internal interface IYouthHost
{
  PanelModel Model { get; }
  IConfirmPrompt Confirm { get; }
  /// <summary>
  /// The change receives the panel model and reports a YouthOutcome asynchronously.
  /// </summary>
  void Run(Func<PanelModel, Task<YouthOutcome>> change, FrameworkElement anchor);
  void Tip(FrameworkElement anchor, string title, string body);
}
