using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>A SettingRow whose control is a <see cref="SwitchPicture"/>. The key takes the leftover width and wraps, and the switch stays at the right edge. In edge-to-edge mode, the badge sits beside the switch instead of with the key.</summary>
public sealed class SwitchRow : SettingRow
{
	public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(nameof(IsOn), typeof(bool), typeof(SwitchRow),
		new PropertyMetadata(false, Changed));

	public static readonly DependencyProperty AccessibleNameProperty = DependencyProperty.Register(nameof(AccessibleName), typeof(string), typeof(SwitchRow),
		new PropertyMetadata(string.Empty, Changed));

	public static readonly DependencyProperty EdgeToEdgeProperty = DependencyProperty.Register(nameof(EdgeToEdge), typeof(bool), typeof(SwitchRow),
		new PropertyMetadata(false, Changed));

	private readonly SwitchButton press = new("AgRowToggleStyle");
	private readonly RowText text = new() { VerticalAlignment = VerticalAlignment.Center };
	private readonly ContentPresenter badgeHost = new() { VerticalAlignment = VerticalAlignment.Center };
	private readonly SwitchPicture picture = new();
	private LockBadge? watched;

	public SwitchRow()
	{
		var row = new Grid { ColumnSpacing = (double)Application.Current.Resources["AgRowControlGap"] };
		row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
		row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
		row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

		row.Children.Add(text);
		Grid.SetColumn(badgeHost, 1);
		row.Children.Add(badgeHost);
		Grid.SetColumn(picture, 2);
		row.Children.Add(picture);

		press.Content = row;
		press.Click += OnClick;

		// The switch's own name and help text speak for the row; the key and the badge stay out of the reader's tree.
		text.HideFromReaders();
		AutomationProperties.SetAccessibilityView(badgeHost, AccessibilityView.Raw);

		IsEnabledChanged += OnEnabledChanged;
		Content = press;
		Refresh();
	}

	/// <summary>Fires with the new state after the user toggles the switch.</summary>
	public event EventHandler<bool>? Toggled;

	public bool IsOn
	{
		get => (bool)GetValue(IsOnProperty);
		set => SetValue(IsOnProperty, value);
	}

	public string AccessibleName
	{
		get => (string)GetValue(AccessibleNameProperty);
		set => SetValue(AccessibleNameProperty, value);
	}

	public bool EdgeToEdge
	{
		get => (bool)GetValue(EdgeToEdgeProperty);
		set => SetValue(EdgeToEdgeProperty, value);
	}

	/// <summary>The button that holds the whole row.</summary>
	public FrameworkElement Control => press;

	protected override void Refresh()
	{
		if (press is null)
		{
			return;
		}
		// In edge-to-edge mode the badge moves from the key to column 1. It is never shown in both
		// places.
		var whole = EdgeToEdge;

		// The key keeps whatever width the switch and its lock mark leave.
		text.Show(Label, Help, whole ? null : Badge, ControlId);
		Ids.Name(this, ControlId, "row");
		Ids.Name(press, ControlId, string.Empty);
		AutomationProperties.SetName(press, AccessibleName.Length > 0 ? AccessibleName : Label);
		// The -12 side margins cancel the 12 side padding. The key stays aligned with the row's
		// edge while the pressed area reaches 12 past it. Edge-to-edge rows take no bleed and pad
		// 20 instead.
		press.Padding = whole ? new Thickness(20, 14, 20, 14) : new Thickness(12, 8, 12, 8);
		press.Margin = whole ? new Thickness(0) : new Thickness(-12, 0, -12, 0);
		badgeHost.Content = whole ? Badge : null;
		// The badge's tip reaches readers through the button's help text, so the badge itself
		// stays out of the tree.
		if (Badge is LockBadge whole_badge)
		{
			AutomationProperties.SetAccessibilityView(whole_badge, AccessibilityView.Raw);
		}
		// Rewires only when the badge object changes, so repeated refreshes never stack handlers.
		Watch(Badge as LockBadge);

		if (press.IsChecked != IsOn)
		{
			press.IsChecked = IsOn;
		}
		picture.IsOn = IsOn;

		// Refresh covers property changes. OnEnabledChanged covers later changes to IsEnabled
		// alone.
		press.IsEnabled = IsEnabled;
		HelpText();
	}

	private void Watch(LockBadge? badge)
	{
		// The same badge, or null on both sides, leaves the subscription as it is.
		if (watched == badge)
		{
			return;
		}
		if (watched is not null)
		{
			watched.Changed -= OnBadgeChanged;
		}
		watched = badge;
		if (watched is not null)
		{
			watched.Changed += OnBadgeChanged;
		}
	}

	private void OnBadgeChanged(object? sender, EventArgs e) => HelpText();

	private void OnEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) => press.IsEnabled = IsEnabled;

	private void HelpText()
	{
		var tip = watched?.Tip ?? string.Empty;
		// For example, Help "Blocks apps." and tip "Locked." give "Blocks apps. Locked.". An empty
		// Help gives just the tip, since Trim drops the leading space.
		AutomationProperties.SetHelpText(press, tip.Length > 0 ? $"{Help} {tip}".Trim() : Help);
	}

	private void OnClick(object sender, RoutedEventArgs e)
	{
		// IsOn is stored before Toggled fires, so a handler that reads IsOn sees the new state.
		var state = press.IsChecked == true;
		IsOn = state;
		Toggled?.Invoke(this, state);
	}
}
