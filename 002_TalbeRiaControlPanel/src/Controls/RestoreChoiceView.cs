/*
 * Builds the restore screen from a RestoreChoiceDisplay. A display that differs from the last one
 * clears the whole stack and repaints it. After painting, the same call opens, updates or hides a
 * single confirm dialog. User actions leave only as events: choice buttons and Escape raise
 * Chosen, the dialog's checkbox raises AckChanged, and its buttons raise ConfirmPressed or
 * ConfirmClosed. The host is expected to answer with a new display through Show. The shown and
 * confirm fields are shared by Show, the key handler and the dialog task.
 */
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using ContentDialog = Microsoft.UI.Xaml.Controls.ContentDialog;
using ContentDialogResult = Microsoft.UI.Xaml.Controls.ContentDialogResult;
using StackPanel = Microsoft.UI.Xaml.Controls.StackPanel;

namespace TalbeRia.ControlPanel.Controls;

// The restore flow's own body: notices, the summary, the choices and the confirm dialog.
public sealed class RestoreChoiceView : UserControl
{
    // The display that last painted; a display equal to it repaints nothing.
    private RestoreChoiceDisplay? shown;
    /// <summary>
    /// The control's only content; Paint empties and refills it on every repaint.
    /// </summary>
    private readonly StackPanel root = new() { Spacing = AgMetrics.Gap16 };
    /// <summary>
    /// The dialog now on screen. It is set before the dialog is awaited and cleared when it closes,
    /// so a non-null value tells Show to update or hide it rather than open a second one.
    /// </summary>
    private ContentDialog? confirm;

    public RestoreChoiceView()
    {
        Content = root;
        IsTabStop = false;
        AutomationProperties.SetAutomationId(this, "lm-root");
        KeyDown += OnKeyDown;
    }

    // A choice button, or Escape (null) while the choices are up and nothing is moving.
    public event EventHandler<SignInResolution?>? Chosen;
    // The dialog's acknowledgement box was ticked or cleared.
    public event EventHandler<bool>? AckChanged;
    // The dialog's own "Start fresh"; the page decides what that means.
    public event EventHandler? ConfirmPressed;
    // The dialog's own "Go back", or Escape.
    public event EventHandler? ConfirmClosed;

    /// <summary>
    /// Visibility is worked out before the SameAs check, so passing onScreen false collapses the
    /// control even when the display is unchanged. It stays collapsed while the display has neither
    /// choices nor a notice.
    /// </summary>
    public void Show(RestoreChoiceDisplay display, bool onScreen = true)
    {
        ArgumentNullException.ThrowIfNull(display);
        Visibility = onScreen && (display.ShowMove || display.Notice is not null)
            ? Visibility.Visible : Visibility.Collapsed;
        // An equal display keeps the existing controls, and the dialog is neither reopened nor
        // updated.
        if (display.SameAs(shown)) return;
        // Only a change of stage is announced.
        bool first = shown?.Stage != display.Stage;
        // Stored before painting and before any dialog opens, so OnKeyDown already judges Escape
        // by the new state.
        shown = display;

        Paint(display);

        // Not awaited. OpenConfirmAsync sets confirm before its first await, so a later Show in
        // the same turn already finds the dialog. While it is open, a new display either hides it
        // or changes only the primary button's enabled state; the body and checkbox are not
        // rebuilt.
        if (display.ShowConfirm && confirm is null) _ = OpenConfirmAsync(display);
        else if (confirm is not null)
        {
            if (!display.ShowConfirm) confirm.Hide();
            else confirm.IsPrimaryButtonEnabled = display.CanConfirm;
        }

        // Only on a stage change with the choices shown. The Count check always passes here,
        // because Paint adds the lead text whenever ShowMove is true.
        if (first && display.ShowMove && root.Children.Count > 0) Announce(display.Lead);
    }

    private void Paint(RestoreChoiceDisplay display)
    {
        // Every old element is dropped, including buttons whose Click handlers captured earlier
        // choices.
        root.Children.Clear();

        if (display.Notice is { } gate) root.Children.Add(Bar(gate));
        // Without the move, at most the notice bar remains.
        if (!display.ShowMove) return;

        root.Children.Add(new TextBlock
        {
            Text = display.Lead, Style = AgResources.Style("AgBody"),
            FontSize = 15, LineHeight = 23, TextWrapping = TextWrapping.Wrap,
        });

        foreach (var section in display.Sections)
        {
            // A section with an empty heading gets no label here, and its card gets no automation
            // name.
            if (section.Heading.Length > 0) root.Children.Add(new TextBlock
            {
                Text = section.Heading, Style = AgResources.Style("AgLabel"),
            });
            root.Children.Add(Summary(section));
        }

        if (display.Frozen is { } frozen) root.Children.Add(Bar(frozen));
        if (display.RestoreScope.Length > 0) root.Children.Add(new TextBlock
        {
            Text = display.RestoreScope, Style = AgResources.Style("AgHelp"), TextWrapping = TextWrapping.Wrap,
        });
        // The effect box appears only when there is at least one line; the choices card is always
        // added last.
        if (display.EffectLines.Count > 0) root.Children.Add(Effect(display));

        root.Children.Add(Choices(display));
    }

    // Key and value on one row, the note under the value.
    private static Border Summary(RestoreChoiceSection section)
    {
        // A fixed 132-pixel label column beside a star value column, with one Auto-height row per
        // summary row.
        var grid = new Grid { ColumnSpacing = AgMetrics.Gap16, RowSpacing = 8 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(132) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        for (int i = 0; i < section.Rows.Count; i++)
        {
            var row = section.Rows[i];
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var label = new TextBlock { Text = row.Label, Style = AgResources.Style("AgHelp"), LineHeight = 22 };
            Grid.SetRow(label, i);
            grid.Children.Add(label);

            var stack = new StackPanel();
            var value = new TextBlock { Text = row.Value, Style = AgResources.Style("AgBody"), TextWrapping = TextWrapping.Wrap };
            stack.Children.Add(value);
            if (row.Note.Length > 0) stack.Children.Add(new TextBlock
            {
                Text = row.Note, Style = AgResources.Style("AgHelp"), FontSize = 12.5, TextWrapping = TextWrapping.Wrap,
            });
            // Label, value and note are read as one name. Trim drops the trailing space when the
            // note is empty: Label "Size", Value "2 GB", Note "" gives "Size: 2 GB.".
            AutomationProperties.SetName(stack, $"{row.Label}: {row.Value}. {row.Note}".Trim());
            Grid.SetRow(stack, i);
            Grid.SetColumn(stack, 1);
            grid.Children.Add(stack);
        }

        var card = new Border
        {
            Background = Brushes.Get("AgCardBrush"), BorderBrush = Brushes.Get("AgLineBrush"), BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(20, AgMetrics.Gap16, 20, AgMetrics.Gap16),
            Child = grid,
        };
        // Each card is found by the section's own Id, so sections need distinct Ids for automation
        // lookups.
        AutomationProperties.SetAutomationId(card, section.Id);
        if (section.Heading.Length > 0) AutomationProperties.SetName(card, section.Heading);
        return card;
    }

    /// <summary>
    /// Each effect line becomes one bulleted text block inside a non-closable informational bar.
    /// </summary>
    private static InfoBar Effect(RestoreChoiceDisplay display)
    {
        var body = new StackPanel { Spacing = 3, Margin = AgResources.InfoBarContentMargin };
        foreach (var line in display.EffectLines) body.Children.Add(new TextBlock
        {
            Text = $"• {line}", Style = AgResources.Style("AgBody"), FontSize = 13, TextWrapping = TextWrapping.Wrap,
        });

        var bar = new InfoBar
        {
            Severity = InfoBarSeverity.Informational, IsOpen = true, IsClosable = false,
            Title = display.EffectTitle, Content = body,
        };
        AutomationProperties.SetAutomationId(bar, "lm-effect");
        return bar;
    }

    /// <summary>
    /// Builds one row per choice, with help text on the left and a button on the right, in a single
    /// card.
    /// </summary>
    private Border Choices(RestoreChoiceDisplay display)
    {
        var stack = new StackPanel { Spacing = 14 };

        foreach (var choice in display.Choices)
        {
            // A one-pixel rule goes between rows; no rule is added before the first, because the
            // stack is still empty then.
            if (stack.Children.Count > 0) stack.Children.Add(new Border
            {
                Height = 1, Background = Brushes.Get("AgLineSoftBrush"),
            });

            var row = new Grid { ColumnSpacing = 20 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var text = new StackPanel { Spacing = 2 };
            text.Children.Add(new TextBlock { Text = choice.Label, Style = AgResources.Style("AgLabel") });
            text.Children.Add(new TextBlock { Text = choice.Help, Style = AgResources.Style("AgHelp"), TextWrapping = TextWrapping.Wrap });
            row.Children.Add(text);

            var pair = new StackPanel { Orientation = Orientation.Horizontal, Spacing = AgMetrics.Gap8 };
            // The spinner appears only in the button whose resolution is the one being carried
            // out.
            if (display.Moving && display.MovingResolution == choice.Resolution)
                pair.Children.Add(new ProgressRing { Width = 16, Height = 16, IsActive = true });
            pair.Children.Add(new TextBlock { Text = choice.Label });

            // While anything is moving, every choice button is disabled, not just the busy one.
            var button = new Button
            {
                Content = pair, MinWidth = 170, VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = !display.Moving, Style = AgResources.ButtonStyle(choice.Accent ? AgButtonKind.Primary : AgButtonKind.Secondary),
            };
            AutomationProperties.SetAutomationId(button, choice.Id);
            AutomationProperties.SetName(button, choice.Label);
            AutomationProperties.SetHelpText(button, choice.Help);
            // Each button's handler holds its own choice's resolution and hands it to Chosen.
            var picked = choice.Resolution;
            button.Click += (_, _) => Chosen?.Invoke(this, picked);
            Grid.SetColumn(button, 1);
            row.Children.Add(button);

            stack.Children.Add(row);
        }

        // While moving, a status row with a spinner sits under the choices.
        if (display.Moving) stack.Children.Add(Busy("lm-moving", display.MovingText));

        return new Border
        {
            Background = Brushes.Get("AgCardBrush"), BorderBrush = Brushes.Get("AgLineBrush"), BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(20, AgMetrics.Gap16, 20, AgMetrics.Gap16),
            Child = stack,
        };
    }

    private static StackPanel Busy(string id, string text)
    {
        var stack = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        stack.Children.Add(new ProgressRing { Width = 16, Height = 16, IsActive = true });
        var label = new TextBlock { Text = text, Style = AgResources.Style("AgBody"), TextWrapping = TextWrapping.Wrap };
        stack.Children.Add(label);
        AutomationProperties.SetAutomationId(stack, id);
        // A polite live setting lets readers pick up the busy text without moving focus.
        AutomationProperties.SetLiveSetting(label, AutomationLiveSetting.Polite);
        return stack;
    }

    /// <summary>
    /// Maps notice severity to bar severity; any value besides Problem, Warning and Success shows
    /// as informational.
    /// </summary>
    private static InfoBar Bar(RestoreChoiceNotice notice)
    {
        var bar = new InfoBar
        {
            Severity = notice.Severity switch
            {
                NoticeSeverity.Problem => InfoBarSeverity.Error,
                NoticeSeverity.Warning => InfoBarSeverity.Warning,
                NoticeSeverity.Success => InfoBarSeverity.Success,
                _ => InfoBarSeverity.Informational,
            },
            IsOpen = true,
            IsClosable = false,
            Title = notice.Title,
            Message = notice.Body,
        };
        AutomationProperties.SetAutomationId(bar, notice.Id);
        // Problem notices interrupt the screen reader; every other severity waits its turn.
        AutomationProperties.SetLiveSetting(bar, notice.Severity == NoticeSeverity.Problem
            ? AutomationLiveSetting.Assertive : AutomationLiveSetting.Polite);
        return bar;
    }

    private async Task OpenConfirmAsync(RestoreChoiceDisplay display)
    {
        // Without a XamlRoot the dialog cannot be shown, so the host is told it closed at once.
        // Because confirm stays null, a later changed display that still asks for confirmation
        // tries again.
        if (XamlRoot is null) { ConfirmClosed?.Invoke(this, EventArgs.Empty); return; }

        var body = new StackPanel { Spacing = 14 };
        foreach (var line in display.DialogBody) body.Children.Add(new TextBlock
        {
            Text = line, Style = AgResources.Style("AgBody"), TextWrapping = TextWrapping.Wrap,
        });

        // The box starts from display.Ack and only raises AckChanged. The primary button follows
        // CanConfirm from whatever display the host sends next, not the box itself.
        var ack = new CheckBox { Content = display.DialogAck, IsChecked = display.Ack };
        AutomationProperties.SetAutomationId(ack, "lm-fresh-ack");
        ack.Checked += (_, _) => AckChanged?.Invoke(this, true);
        ack.Unchecked += (_, _) => AckChanged?.Invoke(this, false);
        body.Children.Add(ack);

        // Close is the default button, so Enter means "Go back" unless focus is elsewhere.
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Style = AgResources.Style("AgContentDialogStyle"),
            Title = new TextBlock { Text = display.DialogTitle, Style = AgResources.Style("AgDialogTitle"), TextWrapping = TextWrapping.Wrap },
            Content = body,
            PrimaryButtonText = "Start fresh",
            PrimaryButtonStyle = AgResources.ButtonStyle(AgButtonKind.Danger),
            IsPrimaryButtonEnabled = display.CanConfirm,
            CloseButtonText = "Go back",
            DefaultButton = ContentDialogButton.Close,
        };
        AutomationProperties.SetAutomationId(dialog, "lm-fresh-dialog");
        DialogGate.NameButtons(dialog, "lm-fresh-go", "lm-fresh-back");

        // Set before the await, so confirm is already set when control returns to Show.
        confirm = dialog;
        ContentDialogResult result;
        // The finally clears confirm even if showing throws, so a later display can open a fresh
        // dialog.
        try { result = await DialogGate.ShowAsync(dialog); }
        finally { confirm = null; }

        // Any result other than Primary, including a close caused by Show's Hide, is reported as
        // ConfirmClosed.
        if (result == ContentDialogResult.Primary) ConfirmPressed?.Invoke(this, EventArgs.Empty);
        else ConfirmClosed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The pattern reads as (not the allowed shape) or ShowConfirm true. For example, ShowMove
    /// true, Moving false and ShowConfirm true still returns without handling the key.
    /// </summary>
    private void OnKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Escape only while the choices are up, nothing is moving and no dialog is open.
        if (e.Key != Windows.System.VirtualKey.Escape || shown is not { ShowMove: true, Moving: false } or { ShowConfirm: true }) return;
        // Marking the key handled stops Escape from also reaching ancestor controls.
        e.Handled = true;
        Chosen?.Invoke(this, null);
    }

    private void Announce(string text)
    {
        // An empty lead, or an element with no automation peer, is skipped silently.
        if (text.Length == 0 || FrameworkElementAutomationPeer.FromElement(this) is not { } peer) return;
        // ImportantMostRecent with the fixed "lm-summary" id lets a newer stage's summary
        // supersede one still queued.
        peer.RaiseNotificationEvent(
            AutomationNotificationKind.Other, AutomationNotificationProcessing.ImportantMostRecent, text, "lm-summary");
    }
}
