/*
 * Shows a gold banner for a temporary unlock: a lock icon, a title and countdown line, and a
 * Relock button beside them. Setting View fills the text and automation ids, restarts a stopwatch,
 * makes the banner visible and starts a one-second timer. Each tick asks the view for the
 * countdown line from the time elapsed since that assignment. The timer stops when the card
 * unloads and restarts on load only while a view is set, and a null view hides the banner.
 */
using System;

using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;

using TalbeRia.ControlPanel.Themes;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>The temporary-unlock banner. It holds a gold lock, its title, a live countdown line and one Relock button, and its text comes from an <see cref="UnlockCardView"/>.</summary>
public sealed class UnlockCard : UserControl
{
	private readonly Border border = new()
	{
		BorderThickness = new Thickness(1),
		CornerRadius = (CornerRadius)Application.Current.Resources["AgControlRadius"],
		Background = Brushes.Get("AgGoldWashBrush"),
		BorderBrush = Brushes.Get("AgGoldLineBrush"),
		Padding = new Thickness(10, 8, 8, 8),
	};
	private readonly TextBlock title = new();
	private readonly TextBlock sub = new();
	private readonly Button relock = new();
	private readonly TextBlock relockLabel = new() { VerticalAlignment = VerticalAlignment.Center };
	/// <summary>
	/// A DispatcherTimer ticks on the UI thread, so Say can write to the text blocks and automation
	/// properties directly.
	/// </summary>
	private readonly DispatcherTimer tick = new() { Interval = TimeSpan.FromSeconds(1) };
	/// <summary>
	/// Counts time since View was last set. The countdown comes from this elapsed time, not from
	/// counting ticks, so a late or skipped tick does not make the shown time drift.
	/// </summary>
	private readonly System.Diagnostics.Stopwatch sinceRead = new();
	private UnlockCardView? view;

	public UnlockCard()
	{
		var font = (FontFamily)Application.Current.Resources["AgFontBody"];
		title.FontFamily = font;
		title.FontSize = 13;
		title.FontWeight = FontWeights.SemiBold;
		title.Foreground = Brushes.Get("AgTextStrongBrush");
		title.TextWrapping = TextWrapping.Wrap;

		sub.FontFamily = font;
		sub.FontSize = 12;
		sub.Foreground = Brushes.Get("AgGoldInkBrush");
		sub.TextWrapping = TextWrapping.Wrap;

		// A countdown needs figures of the same width.
		Typography.SetNumeralAlignment(sub, FontNumeralAlignment.Tabular);

		var row = new Grid { ColumnSpacing = 10 };
		row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
		row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

		var glyph = AgResources.Icon("\uE785", 16, "AgGoldInkBrush");

		var words = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Children = { title, sub } };
		// Setting the title as KeepWhole makes its longest word part of the stacking floor. When
		// that word would have to break beside the button, the Relock button moves below the text
		// instead.
		var pairing = new TrailingPanel { ColumnSpacing = 10, RowSpacing = 6, KeepWhole = title };
		pairing.Children.Add(words);
		pairing.Children.Add(relock);
		Grid.SetColumn(pairing, 1);

		row.Children.Add(glyph);
		row.Children.Add(pairing);
		relock.Style = AgResources.ButtonStyle(AgButtonKind.Secondary);
		relock.MinHeight = 28;
		relock.Padding = new Thickness(10, 3, 10, 3);
		relock.FontSize = 12;
		relock.VerticalAlignment = VerticalAlignment.Center;
		relock.HorizontalAlignment = HorizontalAlignment.Left;
		relock.Content = relockLabel;

		border.Child = row;
		Content = border;
		IsTabStop = false;
		Visibility = Visibility.Collapsed;

		tick.Tick += (_, _) => Say();
		Unloaded += (_, _) => tick.Stop();
		// Reload restarts the timer that Unloaded stopped, but only while a view is live. Say runs
		// first so the line is current at once rather than a second late.
		Loaded += (_, _) =>
		{
			if (view is not null)
			{
				Say();
				tick.Start();
			}
		};
	}

	/// <summary>The command run by the Relock button.</summary>
	public System.Windows.Input.ICommand? RelockCommand
	{
		get => relock.Command;
		set => relock.Command = value;
	}

	/// <summary>Shows the banner for a live unlock window; null hides it.</summary>
	public UnlockCardView? View
	{
		get => view;
		set
		{
			// True only when no view was set before. Swapping one view for another refreshes the
			// text without a second announcement.
			var entering = view is null && value is not null;
			view = value;
			if (value is null)
			{
				tick.Stop();
				sinceRead.Reset();
				Visibility = Visibility.Collapsed;
				return;
			}
			// Each new view restarts elapsed time at zero. Five seconds after assignment, for
			// example, SubAfter receives 00:00:05.
			sinceRead.Restart();
			title.Text = value.Title;
			relockLabel.Text = value.RelockLabel;
			AutomationProperties.SetAutomationId(border, value.Id);
			AutomationProperties.SetAutomationId(relock, value.RelockId);
			AutomationProperties.SetName(relock, value.RelockLabel);
			AutomationProperties.SetHelpText(border, value.Tip);
			ToolTipService.SetToolTip(border, value.Tip);
			Say();

			// Shown without moving focus: the countdown is glanceable state.
			Visibility = Visibility.Visible;
			tick.Start();

			// Announced only when the banner first appears.
			if (entering)
			{
				// The announcement goes through the title's automation peer. If no peer is
				// created, the null-conditional call skips it and the banner still shows.
				FrameworkElementAutomationPeer.CreatePeerForElement(title)?.RaiseNotificationEvent(AutomationNotificationKind.Other, AutomationNotificationProcessing.ImportantMostRecent, value.Announce, value.Id);
			}
		}
	}

	/// <summary>Updates the countdown line and repeats it in the banner's accessible name.</summary>
	private void Say()
	{
		var area = view;
		if (area is null)
		{
			return;
		}
		var said = area.SubAfter(sinceRead.Elapsed);
		sub.Text = said;
		// The border's name repeats the countdown after the view's name, as "Name. countdown", so
		// a reader hears the current time.
		AutomationProperties.SetName(border, $"{area.Name}. {said}");
	}
}
