/*
 * Shows a setting row's text with a read-only value beside it. The constructor and the Value
 * change handler both lead to Refresh, which copies Text and Value into the template's text parts.
 */
using Microsoft.UI.Xaml;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// A setting row that shows a read-only value beside its text.
/// </summary>
public sealed partial class ValueRow : SettingRow
{
  public static readonly DependencyProperty ValueProperty =
    DependencyProperty.Register(nameof(Value), typeof(string), typeof(ValueRow), new PropertyMetadata(string.Empty, Changed));

  public string Value { get => (string)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

  public ValueRow()
  {
    InitializeComponent();
    Refresh();
  }

  protected override void Refresh()
  {
    // ValueText only exists once InitializeComponent has run, so any earlier Refresh is skipped
    // rather than failing.
    if (ValueText is null) return;
    ShowText(Text);
    ValueText.Text = Value;
    Ids.Name(ValueText, ControlId, string.Empty);
  }
}
