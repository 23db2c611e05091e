using System;
using System.Diagnostics;
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using TalbeRia.ControlPanel;
using FontIcon = Microsoft.UI.Xaml.Controls.FontIcon;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// A full-width status band with a title, body, time, progress and an optional action.
/// It reads <see cref="StateBarView"/>; the text and the rules live in that view.
/// </summary>
public sealed partial class StateBar : UserControl
{
    // The narrowest the words may get beside the side panel.
    internal const double MinWordsWidth = 240;

    private readonly Stopwatch sinceRead = new();
    private readonly DispatcherTimer tick;
    private readonly CountdownChip chip = new(true);
    private StateBarView? view;
    private ICommand? activate, cancel;

    public StateBar()
    {
        InitializeComponent();
        ChipHost.Content = chip;

        // Words and Side move out of the XAML grid into a TrailingPanel.
        Body.Children.Clear();
        var fit = new TrailingPanel { ColumnSpacing = 12, RowSpacing = 10, MinLeadWidth = MinWordsWidth };
        fit.Children.Add(Words);
        fit.Children.Add(Side);
        Body.Children.Add(fit);

        // Each tick recomputes the text from the stopwatch instead of counting ticks, so a late
        // tick does not make the time drift.
        tick = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        tick.Tick += (_, _) => Tick();

        Unloaded += (_, _) => tick.Stop();
    }

    /// <summary>The caller supplies the commands behind the action and cancel buttons.</summary>
    public void SetCommands(ICommand activateWait, ICommand cancelRequest)
    {
        activate = activateWait;
        cancel = cancelRequest;
        // Paint calls Wire as well, so commands and view can arrive in either order.
        Wire();
    }

    public StateBarView? View
    {
        get => view;
        // Assigning even the same view repaints it and restarts the elapsed time.
        set { view = value; Paint(); }
    }

    /// <summary>
    /// Raises a screen-reader notification with the bar's title and body.
    /// </summary>
    public void Announce()
    {
        if (view is not { } bar)
            return;

        // The bar id serves as the activity id, so a newer announcement from the same bar
        // supersedes a pending one.
        FrameworkElementAutomationPeer.CreatePeerForElement(TitleText)?
            .RaiseNotificationEvent(AutomationNotificationKind.ActionCompleted,
                AutomationNotificationProcessing.ImportantMostRecent,
                $"{bar.Title}. {bar.Body}", bar.BarId);
    }

    private void Tick()
    {
        // A tick that arrives after the view stopped ticking or was cleared changes nothing.
        if (view is not { Ticking: true } bar)
            return;

        string text = bar.TimeTextAfter(sinceRead.Elapsed);
        TimeText.Text = text;
        NameTime(bar, text);
        if (bar.TimeIsChip)
            chip.Text = text;
    }

    // The time text's accessible name carries the tip as a prefix when there is one.
    private void NameTime(StateBarView bar, string text)
        => AutomationProperties.SetName(TimeText, bar.TimeTip.Length > 0 && text.Length > 0
            ? $"{bar.TimeTip}: {text}" : text);

    private void Wire()
    {
        // Only the Activate action gets a command; any other action kind leaves the button without
        // one.
        ActionButton.Command = view?.Action == StateBarAction.Activate ? activate : null;
        CancelButton.Command = cancel;
    }

    private void Paint()
    {
        // The caller passes null when there is nothing to show; collapsing here keeps
        // the XAML from needing to know the rule.
        if (view is null)
        {
            tick.Stop();
            sinceRead.Reset();
            Visibility = Visibility.Collapsed;
            return;
        }

        Icon.Glyph = AgResources.GlyphFor(view.Glyph);
        TitleText.Text = view.Title;
        BodyText.Text = view.Body;

        // Elapsed time counts from the latest paint, not from when the bar first appeared.
        sinceRead.Restart();
        bool hasTime = view.TimeText.Length > 0;
        TimeText.Text = view.TimeText;
        // With a time, exactly one of the text and the chip shows; with none, both collapse.
        TimeText.Visibility = hasTime && !view.TimeIsChip ? Visibility.Visible : Visibility.Collapsed;
        ChipHost.Visibility = hasTime && view.TimeIsChip ? Visibility.Visible : Visibility.Collapsed;
        chip.Text = view.TimeText;
        // The time text and the chip share the caller's tip.
        ToolTipService.SetToolTip(TimeText, view.TimeTip.Length > 0 ? view.TimeTip : null);
        ToolTipService.SetToolTip(chip, view.TimeTip.Length > 0 ? view.TimeTip : null);
        NameTime(view, view.TimeText);

        Progress.Visibility = view.ShowProgress ? Visibility.Visible : Visibility.Collapsed;
        // The XAML sets Maximum to 1, so Progress is a fraction between 0 and 1.
        Progress.Value = view.Progress;

        bool hasAction = view.Action != StateBarAction.None;
        ActionButton.Visibility = hasAction ? Visibility.Visible : Visibility.Collapsed;
        if (hasAction)
        {
            ActionButton.Style = AgResources.ButtonStyle(AgButtonKind.Gold);
            ActionIcon.Glyph = "\uE785";
            ActionLabel.Text = view.ActionText;
            ActionButton.IsEnabled = view.ActionEnabled;
            Ids.Name(ActionButton, view.ActionId);
            AutomationProperties.SetName(ActionButton, view.ActionText);
        }

        CancelButton.Visibility = view.CanCancel ? Visibility.Visible : Visibility.Collapsed;
        CancelButton.Content = view.CancelText;
        Ids.Name(CancelButton, view.CancelId);

        Ids.Name(Bar, view.BarId);
        Ids.Name(TitleText, view.BarId, "title");
        Ids.Name(BodyText, view.BarId, "body");
        Ids.Name(TimeText, view.BarId, "time");
        Ids.Name(Progress, view.BarId, "progress");
        Ids.Name(chip, view.BarId, "chip");
        Wire();

        Visibility = Visibility.Visible;
        // The timer runs only for ticking views and stops on every other paint.
        if (view.Ticking)
            tick.Start();
        else
            tick.Stop();
    }
}
