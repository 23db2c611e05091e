using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

using TalbeRia.ControlPanel.Themes;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>A 44 x 24 DIP switch glyph: a rounded track behind a knob. When off, the knob sits at the left on an outlined track. When on, the knob sits at the right on an accent-filled track.</summary>
internal sealed class SwitchPicture : UserControl
{
	private bool on;
	private readonly Border track = new();
	private readonly Ellipse knob = new() { Width = 14, Height = 14, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };

	public SwitchPicture()
	{
		Width = 44;
		Height = 24;
		track.CornerRadius = new CornerRadius(12);
		track.BorderThickness = new Thickness(1);
		track.Child = knob;
		Content = track;
		VerticalAlignment = VerticalAlignment.Center;
		// Clicks and focus pass through to the hosting button, which handles the toggle.
		IsHitTestVisible = false;
		IsTabStop = false;
		// The button that hosts this glyph carries the name; the glyph itself stays out of the reader's tree.
		AutomationProperties.SetAccessibilityView(this, AccessibilityView.Raw);
		AutomationProperties.SetAccessibilityView(knob, AccessibilityView.Raw);
		Paint();
	}

	public bool IsOn
	{
		get => on;
		set
		{
			on = value;
			Paint();
		}
	}

	private void Paint()
	{
		// Off clears the fill, so only the outline shows.
		track.Background = on ? Brushes.Get("AgAccentFillBrush") : Brushes.Clear();
		track.BorderBrush = Brushes.Get(on ? "AgAccentFillBrush" : "AgControlLineBrush");
		knob.Fill = Brushes.Get(on ? "AgKnobOnBrush" : "AgControlLineBrush");
		// The track is 44 wide with a 1 DIP border, leaving 42 inside. Off, the knob starts at 4.
		// On, it starts at 24 and ends at 38, leaving 4 on the right as well.
		knob.Margin = new Thickness(on ? 24 : 4, 0, 0, 0);
	}
}
