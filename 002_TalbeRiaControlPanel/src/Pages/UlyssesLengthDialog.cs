/*
 * Asks for a lock length and a time unit, then returns the pair if the primary button is pressed
 * and null otherwise. The number box and the unit list both call the local Refresh, which reads
 * the unit through Current, sets the box's upper limit for that unit, checks the value against the
 * current time with data.CheckLength, and shows either the error or the end time. Submit runs the
 * same check again before accepting. An empty box reads as NaN and is treated as 0 throughout.
 */
namespace TalbeRia.ControlPanel.Pages;

using TalbeRia.ControlPanel.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

// Ulysses locks your screen for a while: how long, in a chosen unit. This is the question, its
// limit shown as you pick, where the timer ends at the current length, and the warning.

/// <summary>Two questions: how long the lock lasts, and whether to start it.</summary>
internal static class UlyssesLengthDialog
{
	/// <summary>Ask the length and the unit; null when they leave.</summary>
	public static async Task<(double Length, UlyssesUnit Unit)?> AskAsync(XamlRoot? root,
		UlyssesDialogView data)
	{
		ArgumentNullException.ThrowIfNull(data);
		// A missing root returns null before any dialog is built, the same result as cancelling.
		if (root is null) return null;
		FormDialog dialog = new(root, "dlg-ulysses", "\uE72E", data.Title);
		dialog.Text(data.Body);
		// The first Maximum uses the Hours cap because Hours is selected first; Refresh replaces
		// it whenever the unit changes.
		NumberBox length = new()
		{
			Minimum = 1,
			Maximum = UlyssesDialogView.MaxLength(UlyssesUnit.Hours),
			Value = data.StartLength,
			SmallChange = 1,
			SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline
		};
		// The digit width comes from the Minutes cap rather than the selected unit, so it stays
		// fixed when the unit changes.
		NumberBoxes.SetDigits(length, NumberBoxes.DigitsOf(UlyssesDialogView.MaxLength(UlyssesUnit.Minutes)));
		AutomationProperties.SetAutomationId(length, "dlg-ulysses-n");
		AutomationProperties.SetName(length, "Length");
		ComboBox unit = new() { MinWidth = 130, VerticalAlignment = VerticalAlignment.Bottom };
		foreach (UlyssesUnit u in Enum.GetValues<UlyssesUnit>())
			unit.Items.Add(new ComboBoxItem { Content = CustomerCopy.CmUlyssesUnit(u), Tag = u });
		// First throws if no item is tagged Hours; the loop above adds every enum value, so that
		// item is present.
		unit.SelectedItem = unit.Items.OfType<ComboBoxItem>().First(item =>
			item.Tag is UlyssesUnit u && u == UlyssesUnit.Hours);
		AutomationProperties.SetAutomationId(unit, "dlg-ulysses-unit");
		AutomationProperties.SetName(unit, "Unit");
		TextBlock lengthError = new()
		{
			Style = AgResources.Style("AgHelp"),
			Foreground = TalbeRia.ControlPanel.Themes.Brushes.Get("AgDangerInkBrush"),
			Visibility = Microsoft.UI.Xaml.Visibility.Collapsed
		};
		TextBlock ends = new() { Style = AgResources.Style("AgHelp") };
		AutomationProperties.SetAutomationId(ends, "dlg-ulysses-ends");
		dialog.Add(new StackPanel
		{
			Spacing = 4,
			Children =
			{
				new TextBlock { Text = data.LengthLabel, Style = AgResources.Style("AgBody") },
				new StackPanel
				{
					Orientation = Orientation.Horizontal,
					Spacing = 10,
					Children = { length, unit }
				},
				lengthError,
				ends
			}
		});
		dialog.Bar("dlg-ulysses-warn", InfoBarSeverity.Warning, null, data.Warning, "\uE72E");
		dialog.Buttons(data.ContinueText, AgButtonKind.Primary, data.SafeText);

		void Refresh()
		{
			length.Maximum = UlyssesDialogView.MaxLength(Current());
			// A cleared box gives NaN, which becomes 0 so that CheckLength can reject it.
			double value = double.IsNaN(length.Value) ? 0 : length.Value;
			string? error = data.CheckLength(value, Current(), DateTimeOffset.Now);
			lengthError.Text = error ?? string.Empty;
			lengthError.Visibility = error is null
				? Microsoft.UI.Xaml.Visibility.Collapsed
				: Microsoft.UI.Xaml.Visibility.Visible;
			// The end time is blanked while an error shows, so the dialog never shows an end time
			// for an invalid value.
			ends.Text = error is null
				? CustomerCopy.CmUlyssesEnds(data.EndFor(value, Current(), DateTimeOffset.Now), data.Extend)
				: string.Empty;
		}

		// Falls back to Hours when nothing is selected.
		UlyssesUnit Current()
			=> unit.SelectedItem is ComboBoxItem item && item.Tag is UlyssesUnit u ? u : UlyssesUnit.Hours;

		length.ValueChanged += (_, _) => Refresh();
		unit.SelectionChanged += (_, _) => Refresh();
		// Runs once before showing, so the limit, the error and the end line match the start
		// value.
		Refresh();

		dialog.Submit = () =>
		{
			// Checks again at submit time, because the current time has moved since the last
			// Refresh; false is returned, with focus back on the box, while an error stands.
			double value = double.IsNaN(length.Value) ? 0 : length.Value;
			string? error = data.CheckLength(value, Current(), DateTimeOffset.Now);
			lengthError.Text = error ?? string.Empty;
			lengthError.Visibility = error is null
				? Microsoft.UI.Xaml.Visibility.Collapsed
				: Microsoft.UI.Xaml.Visibility.Visible;
			if (error is not null)
			{
				length.Focus(Microsoft.UI.Xaml.FocusState.Programmatic);
				return Task.FromResult(false);
			}
			return Task.FromResult(true);
		};

		Microsoft.UI.Xaml.Controls.ContentDialogResult result = await dialog.ShowAsync(
			() => length.Focus(Microsoft.UI.Xaml.FocusState.Programmatic));
		// The secondary button or a dismissal yields null.
		if (result != Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary) return null;
		return (double.IsNaN(length.Value) ? 0 : length.Value, Current());
	}
}
