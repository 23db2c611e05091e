using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

using TalbeRia.ControlPanel.Themes;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>A status tag beside a setting. It has a wash background and a hairline border in its tone, a word in the tone's ink, and an optional leading glyph.</summary>
public sealed class Tag : UserControl
{
	private readonly TextBlock label;
	private readonly Border border;
	private readonly Grid row;
	private TagTone tone;
	/// <summary>
	/// Only null omits the glyph. An empty string still takes the glyph column and the 5 DIP gap.
	/// </summary>
	private string? glyph;

	public Tag(string text = "", TagTone tone = TagTone.Plain, string? glyph = null, string? id = null)
	{
		label = new TextBlock
		{
			FontFamily = (FontFamily)Application.Current.Resources["AgFontBody"],
			FontSize = 11.5,
			FontWeight = FontWeights.Medium,
			TextWrapping = TextWrapping.Wrap,
			VerticalAlignment = VerticalAlignment.Center,
		};
		border = new Border
		{
			BorderThickness = new Thickness(1),
			CornerRadius = (CornerRadius)Application.Current.Resources["AgControlRadius"],
			Padding = new Thickness(7, 4, 7, 4),
		};
		row = new Grid { VerticalAlignment = VerticalAlignment.Center };
		row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
		// The star column lets the word wrap in whatever width the glyph leaves.
		row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
		this.tone = tone;
		this.glyph = glyph;
		border.Child = row;
		Content = border;
		VerticalAlignment = VerticalAlignment.Center;
		HorizontalAlignment = HorizontalAlignment.Left;
		IsTabStop = false;
		if (id is not null)
		{
			AutomationProperties.SetAutomationId(this, id);
		}
		// Paint needs tone and glyph assigned and the row built. It is also what places the label
		// in the row.
		Paint();
		Text = text;
	}

	public string Text
	{
		get => label.Text;
		set
		{
			// Null becomes empty, and the accessible name always matches the shown word.
			label.Text = value ?? string.Empty;
			AutomationProperties.SetName(this, label.Text);
		}
	}

	/// <summary>Keeps the tag out of the reader's tree, for a host whose own name already states the tag's value.</summary>
	public void HideFromReaders()
	{
		AutomationProperties.SetAccessibilityView(this, AccessibilityView.Raw);
		AutomationProperties.SetAccessibilityView(label, AccessibilityView.Raw);
	}

	public TagTone Tone
	{
		get => tone;
		set
		{
			tone = value;
			Paint();
		}
	}

	public string? Glyph
	{
		get => glyph;
		set
		{
			glyph = value;
			Paint();
		}
	}

	private void Paint()
	{
		// Any tone not listed, Plain included, takes the raised surface, plain line and body
		// text.
		string wash, line, ink;
		(wash, line, ink) = tone switch
		{
			TagTone.Ok => ("AgAccentWashBrush", "AgAccentLineBrush", "AgAccentInkBrush"),
			TagTone.Gold => ("AgGoldWashBrush", "AgGoldLineBrush", "AgGoldInkBrush"),
			TagTone.Danger => ("AgDangerWashBrush", "AgDangerLineBrush", "AgDangerInkBrush"),
			TagTone.Info => ("AgInfoWashBrush", "AgInfoLineBrush", "AgInfoInkBrush"),
			_ => ("AgRaisedBrush", "AgLineBrush", "AgTextBrush"),
		};
		border.Background = Brushes.Get(wash);
		border.BorderBrush = Brushes.Get(line);
		label.Foreground = Brushes.Get(ink);

		// The glyph leads in the first column; the word always sits in the second.
		row.Children.Clear();
		// The empty Auto column is zero wide, but column spacing would still leave a 5 DIP gap, so
		// it drops to 0.
		row.ColumnSpacing = glyph is null ? 0 : 5;
		if (glyph is not null)
		{
			// The glyph is rebuilt on each paint because the row is cleared. It uses the tone's
			// ink, so it matches the word.
			row.Children.Add(AgResources.GlyphElement(glyph, 12, ink));
		}
		Grid.SetColumn(label, 1);
		row.Children.Add(label);
	}
}
