/*
 * Builds a report screen entirely in code and paints it from a bound ReportModel, which holds all
 * report state. Bind attaches the model and a password prompt. The model's Changed event, moved
 * onto the UI thread, triggers Paint. Paint picks the panel for the model's Phase and then fills
 * the close card, send card, sent card and suggestion card in turn. User edits flow back into the
 * model through control handlers, which are muted by the painting flag so Paint's own writes do
 * not echo. A one-second timer drives model ticks and reason polling, and a 250 ms timer runs
 * while a screenshot is revealed. String keys skip rebuilding the facts grid, send list and
 * suggestion body when their content is unchanged. The host acts on outcomes through events:
 * Finished, OpenPanelRequested, ChangeSensitivityRequested, TurnOnGraceRequested and
 * ClearPictureShown.
 */
using System.Runtime.InteropServices;
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI.Core;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The one screen that sends a report: what was judged, how to send, what we will send, and a
/// code to quote afterwards. It can also suggest a change in sensitivity or a Grace Window.
/// </summary>
public sealed partial class ReportView : UserControl
{
    /// <summary>
    /// Caps the column through MaxWidth, and is also the width BuildFrame first lays out for,
    /// before any SizeChanged has arrived.
    /// </summary>
    private const double ColumnWidth = 980;
    /// <summary>
    /// Widths at or above this count as wide: 760 keeps the cards side by side, while 759 stacks
    /// them and puts the facts two to a row.
    /// </summary>
    private const double WideBreak = 760;

    /// <summary>
    /// Horizontal scrolling is off, so the column wraps to the view's width and only vertical
    /// overflow scrolls; this ScrollViewer becomes the control's Content.
    /// </summary>
    private readonly ScrollViewer scroll = new()
    {
        HorizontalScrollMode = ScrollMode.Disabled,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        Padding = new Thickness(32, 40, 32, 28),
    };

    /// <summary>
    /// Stretches with the view but never grows past ColumnWidth, so on a wide window the content
    /// stays at 980 and the ScrollViewer padding surrounds it.
    /// </summary>
    private readonly StackPanel column = new() { Spacing = 16, MaxWidth = ColumnWidth, HorizontalAlignment = HorizontalAlignment.Stretch };
    private readonly TextBlock title = new()
    {
        Style = AgResources.Style("AgPageTitle"),
        Text = "Was this close a mistake?",
    };
    private readonly TextBlock lead = new()
    {
        Style = AgResources.Style("AgHelp"),
        Text = "Send a report to help make the shield better. Reports are anonymous.",
        TextWrapping = TextWrapping.Wrap,
    };
    /// <summary>
    /// Clicking only raises OpenPanelRequested; what it opens is up to the host.
    /// </summary>
    private readonly HyperlinkButton openPanel = new() { Content = "Open the Control Panel", VerticalAlignment = VerticalAlignment.Center };

    /// <summary>
    /// Visible only while the model's Phase is Loading.
    /// </summary>
    private readonly TextBlock loading = new()
    {
        Style = AgResources.Style("AgBody"),
        Text = "Reading the details of this close…",
    };
    /// <summary>
    /// Shown for ServiceDown, and Paint reuses this same bar for Failed by writing the model's
    /// Error into its Message.
    /// </summary>
    private readonly InfoBar down = new()
    {
        IsOpen = true,
        IsClosable = false,
        Severity = InfoBarSeverity.Informational,
        Message = "TalbeRia is not running, so this report cannot be read or sent. Nothing was sent.",
    };
    /// <summary>
    /// Shown only in the Gone phase; BuildFrame fills it with two explanatory lines and the
    /// goneClose button.
    /// </summary>
    private readonly StackPanel gone = new() { Spacing = 10, HorizontalAlignment = HorizontalAlignment.Left };
    /// <summary>
    /// Raises Finished, the same event as Done and Don't send.
    /// </summary>
    private readonly Button goneClose = new() { Content = "Close", Style = AgResources.ButtonStyle(AgButtonKind.Secondary) };

    /// <summary>Everything under this appears together, and together disappears.</summary>
    private readonly StackPanel form = new() { Spacing = 16 };

    /// <summary>
    /// Holds the facts grid, meter, local help line and reason box in that row order; its Title is
    /// rewritten from CloseTitle on every paint.
    /// </summary>
    private readonly Card closeCard = new() { CardId = "rep-close", Glyph = "ag:shield" };
    /// <summary>
    /// Rebuilt by PaintFacts only when the joined facts text differs from factsKey, or after
    /// Relayout clears that key.
    /// </summary>
    private readonly Grid facts = new() { ColumnSpacing = 16, RowSpacing = 14 };
    /// <summary>
    /// Hidden unless the model has both a Score and a Line; Set receives those numbers and redraws.
    /// </summary>
    private readonly MeterBar meter = new();
    /// <summary>
    /// Shown only for local reports, which have no score for the meter.
    /// </summary>
    private readonly TextBlock localHelp = new()
    {
        Style = AgResources.Style("AgHelp"),
        TextWrapping = TextWrapping.Wrap,
        Text = "Local Guard checks titles and addresses. It does not look at the screen and gives no score.",
    };
    /// <summary>
    /// Stays collapsed until the model supplies a CloseReason, which PaintClose checks on every
    /// paint.
    /// </summary>
    private readonly StackPanel reasonBox = new() { Spacing = 4 };
    /// <summary>
    /// Selectable, so the reason can be copied; it is labelled for automation by the eyebrow above
    /// it.
    /// </summary>
    private readonly TextBlock reasonText = new()
    {
        Style = AgResources.Style("AgLabel"),
        TextWrapping = TextWrapping.Wrap,
        IsTextSelectionEnabled = true,
    };

    /// <summary>
    /// Two star columns. Relayout puts the send and sent cards in the first column and the
    /// suggestion in the second when wide, or stacks them when narrow.
    /// </summary>
    private readonly Grid cards = new() { ColumnSpacing = 16, RowSpacing = 16 };
    /// <summary>
    /// Shown while the phase is Ready or Sending; it shares its grid cell with sentCard.
    /// </summary>
    private readonly Card sendCard = new() { CardId = "rep-send-card", Title = "Send a report" };
    /// <summary>
    /// Shown only once the phase is Sent, so it takes sendCard's place in the same cell.
    /// </summary>
    private readonly Card sentCard = new() { CardId = "rep-sent-card", Title = "Report sent" };

    private readonly StackPanel sendBody = new() { Spacing = 14 };
    /// <summary>
    /// Typing is capped at 1000 characters by MaxLength; each change is written to model.Comment
    /// unless Paint is writing, and Control+Enter sends through OnCommentKey.
    /// </summary>
    private readonly TextBox comment = new()
    {
        AcceptsReturn = true,
        TextWrapping = TextWrapping.Wrap,
        MaxLength = 1000,
        MinHeight = 96,
        Header = "What went wrong? (optional)",
        PlaceholderText = "For example: this was a page for work.",
    };
    /// <summary>
    /// Text comes from the model's CommentCount, not from counting here.
    /// </summary>
    private readonly TextBlock count = new()
    {
        Style = AgResources.Style("AgHelp"),
        HorizontalAlignment = HorizontalAlignment.Right,
    };
    /// <summary>
    /// Mirrors model.DidNotClose in both directions, guarded by the painting flag.
    /// </summary>
    private readonly CheckBox didNotClose = new() { Content = "It didn't close" };
    /// <summary>
    /// Checking it sets model.IncludeImage and starts loading the preview; it is hidden for local
    /// reports and disabled when no image is available.
    /// </summary>
    private readonly CheckBox shot = new()
    {
        Content = new TextBlock
        {
            Text = "Include the screenshot. TalbeRia may keep it to improve detection.",
            TextWrapping = TextWrapping.Wrap,
        },
    };
    /// <summary>
    /// Shown only while an image is available; when there is none, shotGone and shotGoneHelp take
    /// its place.
    /// </summary>
    private readonly TextBlock shotHelp = new()
    {
        Style = AgResources.Style("AgHelp"),
        TextWrapping = TextWrapping.Wrap,
        Text = "The picture of the window that was checked. It is held in memory only, never saved to a file here, and dropped when you send or leave. A small copy is in “Show everything we'll send”.",
    };
    /// <summary>
    /// Shows the shot status with its last word in bold mono (see PaintShotLeft), and serves as the
    /// automation label of the shot checkbox.
    /// </summary>
    private readonly TextBlock shotLeft = new()
    {
        Style = AgResources.Style("AgHelp"),
        FontSize = 12,
    };
    /// <summary>
    /// A small bordered chip around shotLeft, shown under the same condition as shotHelp.
    /// </summary>
    private readonly Border shotChip = new()
    {
        BorderBrush = Brushes.Get("AgLineBrush"),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(4),
        Padding = new Thickness(8, 1, 8, 2),
        Margin = new Thickness(0, 4, 0, 0),
        HorizontalAlignment = HorizontalAlignment.Left,
    };
    /// <summary>
    /// Its text is replaced in PaintSend by the model's ShotStatus whenever no image is available.
    /// </summary>
    private readonly TextBlock shotGone = new()
    {
        Style = AgResources.Style("AgBody"),
        Text = "The screenshot is no longer available",
        TextWrapping = TextWrapping.Wrap,
    };
    /// <summary>
    /// PaintSend swaps this text according to ImageWasHeld, and hides it for local reports.
    /// </summary>
    private readonly TextBlock shotGoneHelp = new()
    {
        Style = AgResources.Style("AgHelp"),
        Text = "It was held for 5 minutes and then dropped. Your report still sends without it.",
        TextWrapping = TextWrapping.Wrap,
    };
    /// <summary>
    /// Indented 28 px under the checkbox's text for ordinary reports, and flush left for local ones
    /// where the checkbox is hidden.
    /// </summary>
    private readonly StackPanel shotUnder = new() { Spacing = 4 };
    /// <summary>
    /// Holds the send list and the never-sent line; the preview box is moved into whichever of its
    /// rows carries the picture.
    /// </summary>
    private readonly Expander showAll = new() { Header = "Show everything we'll send", HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch };
    /// <summary>
    /// A 130 px label column and a star value column; BuildSendList rebuilds it only when the rows'
    /// key changes.
    /// </summary>
    private readonly Grid sendList = new() { ColumnSpacing = 14, RowSpacing = 8 };
    private readonly TextBlock neverSent = new()
    {
        Style = AgResources.Style("AgHelp"),
        Text = "Never sent: your name, your email, your account, or anything that identifies this computer.",
        TextWrapping = TextWrapping.Wrap,
    };
    /// <summary>
    /// Opened only when the model has an Error and the phase is Ready or Sending. Its automation
    /// peer also speaks every announcement in Announce, open or not.
    /// </summary>
    private readonly InfoBar error = new() { IsOpen = false, IsClosable = false, Severity = InfoBarSeverity.Error, Title = "The report was not sent" };
    /// <summary>
    /// Visible only when the model reports NeedsPassword.
    /// </summary>
    private readonly StackPanel youthNote = new() { Spacing = 6, Orientation = Orientation.Vertical };
    /// <summary>
    /// Its content is the progress ring beside sendLabel; IsEnabled follows CanEdit, and SendAsync
    /// also checks IsEnabled so Control+Enter obeys the same gate.
    /// </summary>
    private readonly Button send = new() { Style = AgResources.ButtonStyle(AgButtonKind.Primary) };
    private readonly TextBlock sendLabel = new() { VerticalAlignment = VerticalAlignment.Center };
    /// <summary>
    /// Always IsActive, so it spins whenever PaintSend makes it visible, which happens only in the
    /// Sending phase.
    /// </summary>
    private readonly ProgressRing ring = new() { Width = 16, Height = 16, IsActive = true, Visibility = Visibility.Collapsed };
    /// <summary>
    /// Awaits the model's cancel, then raises Finished.
    /// </summary>
    private readonly Button cancel = new()
    {
        Content = "Don't send",
        Style = AgResources.ButtonStyle(AgButtonKind.Secondary),
    };

    // The preview is part of the send card's own text, not of its buttons, so it reads as part
    // of what is about to be sent.
    private readonly Image previewImage = new()
    {
        Stretch = Stretch.Uniform,
        HorizontalAlignment = HorizontalAlignment.Left,
    };
    /// <summary>
    /// Frames previewImage with a one-pixel line; the image inside is sized to the picture's own
    /// pixels.
    /// </summary>
    private readonly Border previewFrame = new()
    {
        BorderBrush = Brushes.Get("AgLineBrush"),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(4),
        HorizontalAlignment = HorizontalAlignment.Left,
    };
    /// <summary>
    /// Text and the image's automation help come from the model's PreviewNote.
    /// </summary>
    private readonly TextBlock previewNote = new()
    {
        Style = AgResources.Style("AgHelp"),
        TextWrapping = TextWrapping.Wrap,
    };
    /// <summary>
    /// Visible only when the model says the preview can be revealed; RevealAsync disables it for
    /// the length of a reveal, so a second click in that time does nothing.
    /// </summary>
    private readonly Button previewShow = new()
    {
        Content = "Show screenshot",
        Style = AgResources.ButtonStyle(AgButtonKind.Secondary),
        HorizontalAlignment = HorizontalAlignment.Left,
    };
    /// <summary>
    /// Starts unparented. BuildSendList places it inside the cell of the row whose Preview flag is
    /// set, and PaintPreview shows it only when PreviewShown is true.
    /// </summary>
    private readonly StackPanel previewBox = new() { Spacing = 6, Visibility = Visibility.Collapsed };
    /// <summary>
    /// Runs only while the preview is revealed, calling model.Tick four times a second on top of
    /// the one-second tick.
    /// </summary>
    private readonly DispatcherTimer previewTick = new() { Interval = TimeSpan.FromMilliseconds(250) };
    /// <summary>
    /// The picture object last handed to DrawPreviewAsync. It is compared by reference to the
    /// model's PreviewPixels so the same picture is not decoded twice, and DrawPreviewAsync checks
    /// it to drop results that are out of date.
    /// </summary>
    private ReportModel.PreviewPicture previewShown;

    /// <summary>Whether a clear picture is on screen; the dialog is told each time this changes.</summary>
    private bool clearPictureShown;

    /// <summary>Each load gets its own number, and only the newest one paints.</summary>
    private int previewVersion;

    /// <summary>
    /// Its Message is built in PaintSent from SentLine plus a sentence about the screenshot.
    /// </summary>
    private readonly InfoBar sent = new() { IsOpen = true, IsClosable = false, Severity = InfoBarSeverity.Success };
    /// <summary>
    /// Text and automation name are both set from model.Code; it is large, bold and selectable so
    /// the code can be read or copied by hand.
    /// </summary>
    private readonly TextBlock code = new()
    {
        Style = AgResources.Style("AgMono"),
        FontSize = 28,
        FontWeight = FontWeights.Bold,
        IsTextSelectionEnabled = true,
        Foreground = Brushes.Get("AgTextStrongBrush"),
    };
    /// <summary>
    /// OnCopy puts the code on the clipboard and shows Copied for two seconds.
    /// </summary>
    private readonly Button copy = new()
    {
        Content = "Copy code",
        Style = AgResources.ButtonStyle(AgButtonKind.Secondary),
    };
    private readonly Button done = new()
    {
        Content = "Done",
        Style = AgResources.ButtonStyle(AgButtonKind.Primary),
    };
    /// <summary>
    /// The header is worded by CustomerCopy from the number of entries; its rows are rebuilt on
    /// every paint in the Sent phase.
    /// </summary>
    private readonly Expander history = new() { HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch };
    private readonly StackPanel historyRows = new() { Spacing = 4 };

    /// <summary>
    /// Its body is cleared and refilled by PaintSuggestion whenever suggestKey changes.
    /// </summary>
    private readonly Card suggestCard = new() { CardId = "sug-card", Title = "Allow pages like this" };
    private readonly StackPanel suggestBody = new() { Spacing = 10 };
    /// <summary>
    /// Holds the change button and, when the suggestion has a badge text, a LockBadge; it is
    /// refilled on each rebuild.
    /// </summary>
    private readonly StackPanel changeRow = new() { Orientation = Orientation.Horizontal, Spacing = 10 };
    /// <summary>
    /// Made once and reused across rebuilds, so the Click handler wired in BuildFrame stays
    /// attached.
    /// </summary>
    private readonly Button change = new()
    {
        Content = "Change sensitivity",
        Style = AgResources.ButtonStyle(AgButtonKind.Secondary),
    };
    /// <summary>
    /// Content and IsEnabled are taken from the suggestion's GraceButton and GraceEnabled.
    /// </summary>
    private readonly Button graceButton = new() { Style = AgResources.ButtonStyle(AgButtonKind.Secondary) };

    /// <summary>
    /// Started by Bind and stopped on Unloaded. Only Bind starts it, so a view that is loaded again
    /// without a new Bind stays without ticks.
    /// </summary>
    private readonly DispatcherTimer tick = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// Starts true to match the first Relayout(ColumnWidth), where 980 is wide; after that, only a
    /// crossing of WideBreak changes it.
    /// </summary>
    private bool wide = true;
    /// <summary>
    /// True while Paint writes into controls. TextChanged, Checked and Unchecked handlers test it,
    /// so values written from the model are not written back into it.
    /// </summary>
    private bool painting;
    /// <summary>
    /// Zero until PaintSend first meets a non-local report with no image available; it is then set
    /// to one and reset by Bind, so each bound model gets that check once.
    /// </summary>
    private int announcedGone;
    /// <summary>
    /// Set while a RefreshReasonAsync call is awaited, so a tick arriving meanwhile does not start
    /// a second call.
    /// </summary>
    private bool reasonPolling;
    /// <summary>
    /// Counts ticks between reason requests; PollReasonAsync acts only on even counts.
    /// </summary>
    private int reasonTicks;
    /// <summary>
    /// Last painted content as joined text. An empty value forces the next paint to rebuild, which
    /// Relayout uses after a width change and PaintSuggestion uses after a null suggestion.
    /// </summary>
    private string factsKey = string.Empty;
    private string listKey = string.Empty;
    private string suggestKey = string.Empty;

    /// <summary>Raised when a clear screenshot appears on screen or goes.</summary>
    public event EventHandler<bool>? ClearPictureShown;

    /// <summary>
    /// Raised by the header link; this view does nothing else with it.
    /// </summary>
    public event EventHandler? OpenPanelRequested;

    /// <summary>The window to take down once a report has been sent or let go.</summary>
    public event EventHandler? Finished;

    /// <summary>Asks for the sensitivity to be changed as suggested.</summary>
    public event EventHandler<ReportSuggestion>? ChangeSensitivityRequested;

    /// <summary>Asks for the Grace Window to be turned on.</summary>
    public event EventHandler? TurnOnGraceRequested;

    /// <summary>
    /// Null until Bind; every handler and paint step checks it first and does nothing without it.
    /// </summary>
    private ReportModel? model;
    /// <summary>
    /// The prompt handed to model.SendAsync, which may ask for the master password.
    /// </summary>
    private IReportPasswordPrompt? prompt;
    /// <summary>
    /// The same object as prompt, cast. It is null when that object does not implement the preview
    /// interface, and RevealAsync then returns without acting.
    /// </summary>
    private IReportPreviewPasswordPrompt? previewPrompt;

    public ReportView()
    {
        // Every part that is read or clicked gets its own id, so it is reached without guessing a label.
        Ids.Name(this, "rep-root");
        Ids.Name(title, "rep-title");
        AutomationProperties.SetHeadingLevel(title, AutomationHeadingLevel.Level1);
        Ids.Name(lead, "rep-lead");
        Ids.Name(openPanel, "rep-open-panel");
        Ids.Name(loading, "rep-loading");
        Ids.Name(down, "rep-down");
        Ids.Name(goneClose, "rep-gone-close");
        Ids.Name(facts, "rep-facts");
        AutomationProperties.SetName(facts, "Closed by");
        Ids.Name(meter, "rep-meter");
        Ids.Name(comment, "rep-comment");
        Ids.Name(count, "rep-count");
        Ids.Name(didNotClose, "rep-did-not-close");
        Ids.Name(shot, "rep-shot");
        Ids.Name(shotLeft, "rep-shot-left");
        Ids.Name(shotGone, "rep-shot-gone");
        Ids.Name(showAll, "rep-show-all");
        Ids.Name(previewImage, "report-preview");
        Ids.Name(previewShow, "report-preview-show");
        Ids.Name(previewNote, "report-preview-note");
        Ids.Name(previewBox, "report-preview-box");
        // The preview pieces are assembled here, but previewBox is not placed yet; BuildSendList
        // puts it into a send-list row.
        previewFrame.Child = previewImage;
        previewBox.Children.Add(previewFrame);
        previewBox.Children.Add(previewNote);
        previewBox.Children.Add(previewShow);
        // RevealAsync catches its own InvalidOperationException and COMException, so the awaited
        // lambda lets neither out.
        previewShow.Click += async (_, _) => await RevealAsync();
        Ids.Name(sendList, "rep-send-list");
        AutomationProperties.SetName(sendList, "What we'll send");
        Ids.Name(error, "rep-error");
        Ids.Name(youthNote, "rep-youth-note");
        AutomationProperties.SetName(youthNote, "This account has a Youth profile, so sending needs the master password.");
        Ids.Name(send, "rep-send");
        Ids.Name(cancel, "rep-cancel");
        Ids.Name(sent, "rep-sent");
        AutomationProperties.SetName(sent, "Report sent");
        Ids.Name(code, "rep-code");
        Ids.Name(copy, "rep-copy");
        Ids.Name(done, "rep-done");
        Ids.Name(history, "rep-history");
        Ids.Name(change, "sug-change");
        Ids.Name(graceButton, "sug-grace");

        // A screen reader reads the status text in shotLeft as the checkbox's label, rather than
        // the checkbox's own wrapped text.
        AutomationProperties.SetLabeledBy(shot, shotLeft);
        // Builds the whole tree and wires the handlers. Its closing Relayout runs before any model
        // exists, so the Paint it may trigger returns at once.
        BuildFrame();

        Content = scroll;
        // Starts collapsed, and the class never makes itself visible, so showing it is left to
        // whoever hosts it.
        Visibility = Visibility.Collapsed;
        Background = Brushes.Get("AgGroundBrush");
        // Passes the new width to Relayout, which repaints only when that width crosses WideBreak.
        SizeChanged += (_, e) => Relayout(e.NewSize.Width);

        // Each second ticks the model, then starts a reason poll without awaiting it;
        // PollReasonAsync guards against overlap on its own.
        tick.Tick += (_, _) =>
        {
            model?.Tick();
            _ = PollReasonAsync();
        };
        // The faster timer only ticks the model; the reason is still polled on the one-second tick
        // alone.
        previewTick.Tick += (_, _) => model?.Tick();

        // On unload, both timers stop, the model drops its preview and the image is cleared.
        // Clearing the image also reports that no clear picture is on screen if one had been.
        Unloaded += (_, _) =>
        {
            tick.Stop();
            previewTick.Stop();
            model?.DropPreview();
            ClearPreviewImage();
        };
    }

    /// <summary>Follows the report, painting as it changes.</summary>
    public void Bind(ReportModel next, IReportPasswordPrompt passwordPrompt)
    {
        // Both arguments are required; a null throws before any state changes.
        ArgumentNullException.ThrowIfNull(next);
        ArgumentNullException.ThrowIfNull(passwordPrompt);
        // Unsubscribes from the previous model so its later changes no longer repaint this view.
        if (model is not null)
            model.Changed -= OnChanged;
        model = next;
        prompt = passwordPrompt;
        // A cast that gives null when the prompt lacks the preview interface, which disables
        // revealing.
        previewPrompt = passwordPrompt as IReportPreviewPasswordPrompt;
        // Lets the new model have its own one-time screenshot-gone announcement.
        announcedGone = 0;
        model.Changed += OnChanged;
        // The tick is started here and nowhere else, so timed updates begin only once a model is
        // bound.
        tick.Start();
        // Paints at once, so the view matches the new model without waiting for its first Changed.
        Paint();
    }

    /// <summary>
    /// Moves focus to the comment box, but only when the form is on screen and the box is enabled;
    /// in any other phase it does nothing.
    /// </summary>
    public void FocusStart()
    {
        if (comment.IsEnabled && form.Visibility == Visibility.Visible)
            comment.Focus(FocusState.Programmatic);
    }

    private void BuildFrame()
    {
        // A star column for the brand on the left and an auto column for the link on the right.
        var top = new Grid { ColumnSpacing = 16 };
        top.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        top.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // The Viewbox scales the brand lockup to a fixed 26.9 px height, whatever its natural
        // size.
        top.Children.Add(new Viewbox
        {
            Height = 26.9,
            HorizontalAlignment = HorizontalAlignment.Left,
            Child = new BrandLockup(),
        });
        Grid.SetColumn(openPanel, 1);
        top.Children.Add(openPanel);
        openPanel.Click += (_, _) => OpenPanelRequested?.Invoke(this, EventArgs.Empty);
        column.Children.Add(top);

        column.Children.Add(new StackPanel
        {
            Spacing = 4,
            Children = { title, lead },
        });

        // The loading line and the down bar sit above the form in the column, and Paint toggles
        // each by phase.
        column.Children.Add(loading);
        column.Children.Add(down);

        gone.Children.Add(new TextBlock
        {
            Text = "This close is no longer available to report.",
            Style = AgResources.Style("AgCardTitle"),
            TextWrapping = TextWrapping.Wrap,
        });
        gone.Children.Add(new TextBlock
        {
            Text = "The details of a close are held for 5 minutes, in memory only, and then dropped. To report a close, choose the thumbs down on its notice.",
            Style = AgResources.Style("AgHelp"),
            TextWrapping = TextWrapping.Wrap,
        });
        gone.Children.Add(goneClose);
        Ids.Name(gone, "rep-gone");
        AutomationProperties.SetName(gone, "This close is no longer available to report.");
        // Closing the gone notice ends the window through Finished, the same as Done.
        goneClose.Click += (_, _) => Finished?.Invoke(this, EventArgs.Empty);
        column.Children.Add(gone);

        closeCard.Rows.Add(facts);
        closeCard.Rows.Add(meter);
        closeCard.Rows.Add(localHelp);

        // Upper-cased in code, as the facts labels are, rather than written in capitals.
        var reasonLabel = new TextBlock
        {
            Text = "Why it closed".ToUpperInvariant(),
            Style = AgResources.Style("AgEyebrow"),
        };
        reasonBox.Children.Add(reasonLabel);
        reasonBox.Children.Add(reasonText);
        // The reason text is announced under the eyebrow label above it.
        AutomationProperties.SetLabeledBy(reasonText, reasonLabel);
        AutomationProperties.SetName(reasonBox, "Why it closed");
        reasonBox.Children.Add(new TextBlock
        {
            Text = "The Decision Engine wrote this when it closed the page. It goes with your report.",
            Style = AgResources.Style("AgHelp"),
            TextWrapping = TextWrapping.Wrap,
        });
        Ids.Name(reasonBox, "rep-reason");
        Ids.Name(reasonText, "rep-reason-text");
        // Hidden until PaintClose finds a CloseReason.
        reasonBox.Visibility = Visibility.Collapsed;
        closeCard.Rows.Add(reasonBox);
        form.Children.Add(closeCard);

        // One handler serves both events and reads IsChecked, so it sees the new state either way.
        shot.Checked += OnShot;
        shot.Unchecked += OnShot;
        didNotClose.Checked += OnDidNotClose;
        didNotClose.Unchecked += OnDidNotClose;
        // Skipped while painting, so Paint's own write to the text does not echo. If the model
        // raises Changed in return, the repaint finds the same text and leaves the box, and its
        // cursor, alone.
        comment.TextChanged += (_, _) =>
        {
            if (!painting && model is not null)
                model.Comment = comment.Text;
        };
        comment.KeyDown += OnCommentKey;

        // What is sent and what is never sent are kept together behind one expander.
        showAll.Content = new StackPanel
        {
            Spacing = 10,
            Children = { sendList, neverSent },
        };

        // The ring stays collapsed beside the label until the Sending phase.
        send.Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children = { ring, sendLabel },
        };
        // Each click starts SendAsync; its own checks stop a send while the button should be
        // inactive.
        send.Click += async (_, _) => await SendAsync();
        cancel.Click += async (_, _) => await CancelAsync();

        // Order under the checkbox: help, status chip, then the no-longer-available caption and
        // its help. PaintSend shows the first two or the last two.
        shotChip.Child = shotLeft;
        shotUnder.Children.Add(shotHelp);
        shotUnder.Children.Add(shotChip);
        shotUnder.Children.Add(shotGone);
        shotUnder.Children.Add(shotGoneHelp);
        var imageLine = new StackPanel
        {
            Spacing = 4,
            Children = { shot, shotUnder },
        };

        youthNote.Children.Add(new LockBadge("To send"));
        youthNote.Children.Add(new TextBlock
        {
            Text = "This account has a Youth profile, so sending needs the master password.",
            Style = AgResources.Style("AgHelp"),
            TextWrapping = TextWrapping.Wrap,
        });

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            Children = { send, cancel },
        };

        // A one-cell Grid, so the count's right alignment places it at the right edge under the
        // comment box.
        var countRow = new Grid { Children = { count } };
        var field = new StackPanel
        {
            Spacing = 4,
            Children = { comment, countRow },
        };

        // Send card order: comment, did-not-close, screenshot line, show-everything, error, youth
        // note and buttons.
        sendBody.Children.Add(field);
        sendBody.Children.Add(didNotClose);
        sendBody.Children.Add(imageLine);
        sendBody.Children.Add(showAll);
        sendBody.Children.Add(error);
        sendBody.Children.Add(youthNote);
        sendBody.Children.Add(buttons);
        sendCard.Rows.Add(sendBody);

        var codeRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 14,
            Children = { code, copy },
        };
        copy.Click += OnCopy;

        // Done only raises Finished; the model is not told anything more here.
        done.Click += (_, _) => Finished?.Invoke(this, EventArgs.Empty);
        history.Content = new StackPanel
        {
            Spacing = 8,
            Children =
            {
                new TextBlock
                {
                    Text = "Kept on this computer only.",
                    Style = AgResources.Style("AgHelp"),
                    TextWrapping = TextWrapping.Wrap,
                },
                historyRows,
            },
        };

        // The sent card: success bar, the report code with its copy button, two lines about the
        // code, the local history, then Done.
        sentCard.Rows.Add(new StackPanel
        {
            Spacing = 12,
            Children =
            {
                sent,
                new TextBlock { Text = "Your report code", Style = AgResources.Style("AgLabel") },
                codeRow,
                new TextBlock
                {
                    Text = "Quote this code to support to ask about or delete your report.",
                    Style = AgResources.Style("AgHelp"),
                    TextWrapping = TextWrapping.Wrap,
                },
                new TextBlock
                {
                    Text = "The code is the only link to your report.",
                    Style = AgResources.Style("AgHelp"),
                    TextWrapping = TextWrapping.Wrap,
                },
                history,
                done,
            },
        });

        // Reads the suggestion at click time rather than at paint time, and raises the request
        // only if that suggestion still has a button.
        change.Click += (_, _) =>
        {
            var suggestion = model?.Suggestion;
            if (suggestion is not null && suggestion.HasButton)
                ChangeSensitivityRequested?.Invoke(this, suggestion);
        };
        // Also reads the suggestion at click time, and asks for the Grace Window only if it still
        // offers it.
        graceButton.Click += (_, _) =>
        {
            var suggestion = model?.Suggestion;
            if (suggestion is not null && suggestion.OffersGrace)
                TurnOnGraceRequested?.Invoke(this, EventArgs.Empty);
        };

        suggestCard.Rows.Add(suggestBody);

        // Two equal star columns: side by side when wide, and spanned by each card when narrow.
        cards.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        cards.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // The send and sent cards share a cell; Paint makes only one of them visible at a time.
        cards.Children.Add(sendCard);
        cards.Children.Add(sentCard);
        cards.Children.Add(suggestCard);
        form.Children.Add(cards);

        column.Children.Add(form);
        scroll.Content = column;
        // 980 is at or above WideBreak and matches wide's start value, so this call only places
        // the cards and triggers no Paint.
        Relayout(ColumnWidth);
    }

    private void Relayout(double width)
    {
        // Wide or not decides both the card layout and the number of facts columns.
        var next = width >= WideBreak;
        // Acts only on a crossing of the break. Clearing factsKey makes the next PaintFacts
        // rebuild with the other column count.
        if (next != wide)
        {
            wide = next;
            factsKey = string.Empty; // the grid needs different rows for the new width
            Paint();
        }

        // Wide, the cards sit side by side; narrower, they stack.
        cards.RowDefinitions.Clear();
        // When narrow, two auto rows put the suggestion under the send card. When wide, the grid
        // has no row definitions and so one implicit row.
        if (!wide)
        {
            cards.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cards.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
        // The send and sent cards are always at row 0, column 0. For example, at width 700 the
        // suggestion goes to row 1, column 0, and every card spans both columns.
        Grid.SetRow(sendCard, 0);
        Grid.SetColumn(sendCard, 0);
        Grid.SetRow(sentCard, 0);
        Grid.SetColumn(sentCard, 0);
        Grid.SetRow(suggestCard, wide ? 0 : 1);
        Grid.SetColumn(suggestCard, wide ? 1 : 0);
        Grid.SetColumnSpan(sendCard, wide ? 1 : 2);
        Grid.SetColumnSpan(sentCard, wide ? 1 : 2);
        Grid.SetColumnSpan(suggestCard, wide ? 1 : 2);
    }

    private void OnChanged(object? sender, EventArgs e)
    {
        // Paint touches controls, so it runs directly when already on the UI thread and is queued
        // otherwise, since the model may raise Changed from another thread.
        if (DispatcherQueue.HasThreadAccess) { Paint(); return; }
        DispatcherQueue.TryEnqueue(Paint);
    }

    private void OnShot(object sender, RoutedEventArgs e)
    {
        // Paint sets shot.IsChecked, which raises Checked or Unchecked; the painting test stops
        // that from being written back.
        if (painting || model is null)
            return;
        model.IncludeImage = shot.IsChecked == true;
        // Loading starts only when the image is turned on. The task is not awaited, so the
        // checkbox responds at once.
        if (model.IncludeImage)
            _ = LoadPreviewAsync(model);
    }

    /// <summary>
    /// Takes the model as an argument, so a Bind during the await does not change which model
    /// loads.
    /// </summary>
    private async Task LoadPreviewAsync(ReportModel m)
    {
        try
        {
            // Uses no cancellation token, so the load runs to the end once begun; only the two
            // exception types below are caught here.
            await m.LoadPreviewAsync(CancellationToken.None);
        }
        catch (Exception ex) when (ex is InvalidOperationException or COMException)
        {
            // The preview is a courtesy; a report still sends without it.
        }
    }

    private async Task RevealAsync()
    {
        // A local copy, so a Bind while awaiting does not switch models in the middle of a reveal.
        var m = model;
        // All four must hold. The enabled check keeps a click or call during a reveal already
        // under way from starting another.
        if (m is null || !m.PreviewCanReveal || previewPrompt is null || !previewShow.IsEnabled)
            return;

        previewShow.IsEnabled = false;
        try
        {
            var outcome = await m.RevealAsync(previewPrompt, CancellationToken.None);
            // When the model declines to show the picture and gives a reason, that reason is
            // spoken.
            if (outcome == ReportPreviewOutcome.NotShown && m.PreviewError.Length > 0)
                Announce(m.PreviewError);
        }
        catch (Exception ex) when (ex is InvalidOperationException or COMException)
        {
            // Ends with no announcement; the finally block still turns the button back on.
            return;
        }
        finally
        {
            // Runs on every exit, including the two caught exceptions and any error that escapes.
            previewShow.IsEnabled = true;
        }

        // Once the screenshot is shown, its note is said aloud.
        if (m.PreviewRevealed)
            Announce(m.PreviewNote);
    }

    /// <summary>
    /// Like OnShot, this ignores the change events that Paint's own writes cause.
    /// </summary>
    private void OnDidNotClose(object sender, RoutedEventArgs e)
    {
        if (!painting && model is not null)
            model.DidNotClose = didNotClose.IsChecked == true;
    }

    /// <summary>
    /// An async void event handler. The Control key's state is read for the current thread at the
    /// moment Enter arrives.
    /// </summary>
    private async void OnCommentKey(object sender, KeyRoutedEventArgs e)
    {
        // Control+Enter sends; plain Enter makes a new line, the way a comment box reads.
        bool ctrl = InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Control)
            .HasFlag(CoreVirtualKeyStates.Down);
        if (e.Key == VirtualKey.Enter && ctrl)
        {
            // Marked handled before the await, since setting Handled after an await would be too
            // late for the event route.
            e.Handled = true;
            await SendAsync();
        }
    }

    private void OnCopy(object sender, RoutedEventArgs e)
    {
        // With no code yet, or an empty one, nothing is copied and the label stays.
        var c = model?.Code;
        if (c is null || c.Length == 0)
            return;
        try
        {
            // The code goes onto the clipboard as plain text. A COMException from the clipboard
            // leaves the button label unchanged.
            var data = new DataPackage();
            data.SetText(c);
            Clipboard.SetContent(data);
        }
        catch (COMException)
        {
            return;
        }
        copy.Content = "Copied";
        // A fresh two-second timer on each copy stops itself after its first tick and restores the
        // label.
        var again = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        again.Tick += (_, _) => { again.Stop(); copy.Content = "Copy code"; };
        again.Start();
    }

    /// <summary>
    /// Asks for Why it closed on every other tick while the report still waits for it, one
    /// request at a time.
    /// </summary>
    private async Task PollReasonAsync()
    {
        // Nothing is asked while a request is in flight, when no model is bound, or once the model
        // no longer waits for the reason.
        if (reasonPolling || model is null || !model.WaitingForReason)
            return;
        // Pre-incremented, so with the one-second tick, ticks 1 and 3 return while ticks 2 and 4
        // ask: one request every two seconds.
        if (++reasonTicks % 2 != 0)
            return;
        reasonPolling = true;
        try
        {
            // A false result sets the counter back to zero, so counting starts over; a true one
            // leaves it as it is.
            if (!await model.RefreshReasonAsync(CancellationToken.None))
                reasonTicks = 0;
        }
        finally
        {
            // Cleared even when the refresh throws, so later ticks can poll again.
            reasonPolling = false;
        }
    }

    private async Task SendAsync()
    {
        // A local copy, so the checks after the await read the same model that sent.
        var m = model;
        // The same gates as the button, so Control+Enter sends only when a click could.
        if (m is null || !m.CanEdit || prompt is null || !send.IsEnabled)
            return;
        try
        {
            // The model runs the send and may ask the prompt for the master password first; no
            // cancellation is passed.
            await m.SendAsync(prompt, CancellationToken.None);
        }
        catch (Exception ex) when (ex is InvalidOperationException or COMException)
        {
            // These exceptions end the attempt with no focus move and no announcement.
            return;
        }

        // On success, focus moves to the code and it is announced. On failure with a message,
        // focus returns to Send and the message is spoken. With neither, nothing moves.
        if (m.Phase == ReportPhase.Sent)
        {
            code.Focus(FocusState.Programmatic);
            Announce("Report sent");
        }
        else if (m.Error.Length > 0)
        {
            send.Focus(FocusState.Programmatic);
            Announce(m.Error);
        }
    }

    private async Task CancelAsync()
    {
        // The model's cancel is awaited before Finished, and Finished is raised even when no model
        // is bound.
        if (model is not null)
            await model.CancelAsync(CancellationToken.None);
        Finished?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Speaks a message through the error bar's automation peer.</summary>
    private void Announce(string text)
    {
        // Uses the error bar's peer whether or not the bar is open; if no peer is found, nothing
        // is said. ImportantMostRecent lets a newer message replace one still queued.
        FrameworkElementAutomationPeer.FromElement(error)?.RaiseNotificationEvent(
            AutomationNotificationKind.ActionCompleted,
            AutomationNotificationProcessing.ImportantMostRecent,
            text,
            "rep-announce");
    }

    private void Paint()
    {
        // With no model there is nothing to paint.
        var m = model;
        if (m is null)
            return;

        // Set before any control is touched and cleared in finally, so an early return or an
        // exception never leaves handlers muted.
        painting = true;
        try
        {
            // Ready counts with Sending, so the form stays up while a send is in flight.
            bool sending = m.Phase is ReportPhase.Ready or ReportPhase.Sending;
            bool sentNow = m.Phase == ReportPhase.Sent;

            // Each status panel matches exactly one phase, so at most one of loading, down and
            // gone shows at a time.
            loading.Visibility = Show(m.Phase == ReportPhase.Loading);
            down.Visibility = Show(m.Phase == ReportPhase.ServiceDown);
            gone.Visibility = Show(m.Phase == ReportPhase.Gone);
            // Failed has no panel of its own; it borrows the down bar and overwrites its message
            // with the model's error.
            if (m.Phase == ReportPhase.Failed)
            {
                down.Message = m.Error;
                down.Visibility = Visibility.Visible;
            }
            // The form shows for Ready, Sending and Sent, and hides in every other phase.
            form.Visibility = Show(sending || sentNow);

            // Outside those phases the form's contents are left as last painted, hidden and
            // untouched.
            if (!sending && !sentNow)
                return;

            // PaintSend runs even in the Sent phase, keeping the hidden send card current; the
            // sent card is filled only once the report is sent.
            PaintClose(m);
            PaintSend(m, sending);

            sendCard.Visibility = Show(sending);
            sentCard.Visibility = Show(sentNow);
            if (sentNow)
                PaintSent(m);

            // The suggestion card is painted in every phase that shows the form.
            PaintSuggestion(m);
        }
        finally
        {
            painting = false;
        }
    }

    private static Visibility Show(bool on) => on ? Visibility.Visible : Visibility.Collapsed;

    private void PaintClose(ReportModel m)
    {
        // The card title follows the model on each paint, even when the facts are unchanged.
        closeCard.Title = m.CloseTitle;

        // The facts grid is rebuilt only when the facts change, so ticks do not redraw it.
        var list = m.Facts();
        // Each pair joins through its tuple text, for example "(Shield, Web)|(Score, 72)", so any
        // change to a label or value changes the key.
        string key = string.Join('|', list);
        if (key != factsKey)
        {
            factsKey = key;
            PaintFacts(list);
        }

        // A local close has no score to place on the meter; its help line says why.
        meter.Visibility = Show(m.Score is not null && m.Line is not null);
        if (m.Score is { } score && m.Line is { } line)
            meter.Set(score, line, m.MeterLineCaption, m.MeterPass);
        localHelp.Visibility = Show(m.IsLocal);

        // A null reason empties the text and hides the whole box.
        reasonText.Text = m.CloseReason ?? string.Empty;
        reasonBox.Visibility = Show(m.CloseReason is not null);
    }

    private void PaintFacts(IReadOnlyList<(string Label, string Value)> list)
    {
        facts.Children.Clear();
        facts.RowDefinitions.Clear();
        facts.ColumnDefinitions.Clear();
        // Across when there is room to read them that way; two to a row otherwise.
        int columns = wide ? Math.Max(list.Count, 1) : 2;
        for (int i = 0; i < columns; i++)
            facts.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        for (int i = 0; i < list.Count; i++)
        {
            // A new row starts at each multiple of columns. Five facts when narrow go to (row 0,
            // col 0), (0, 1), (1, 0), (1, 1), (2, 0); when wide, all five share row 0.
            if (i % columns == 0)
                facts.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Labels are upper-cased and values stay selectable, so a value can be copied from the
            // card.
            var label = new TextBlock { Text = list[i].Label.ToUpperInvariant(), Style = AgResources.Style("AgEyebrow") };
            var value = new TextBlock
            {
                Text = list[i].Value,
                Style = AgResources.Style("AgLabel"),
                TextWrapping = TextWrapping.Wrap,
                IsTextSelectionEnabled = true,
            };
            var pair = new StackPanel { Spacing = 4, Children = { label, value } };
            Grid.SetColumn(pair, i % columns);
            Grid.SetRow(pair, i / columns);
            facts.Children.Add(pair);
        }
    }

    private void PaintSend(ReportModel m, bool ready)
    {
        // Only write the text when it differs, or typing moves the cursor back to the start.
        if (comment.Text != m.Comment)
            comment.Text = m.Comment;
        // The count text is written on every paint, since the model words it.
        count.Text = m.CommentCount;
        comment.IsEnabled = m.CanEdit;

        didNotClose.IsChecked = m.DidNotClose;
        didNotClose.IsEnabled = m.CanEdit;

        // Writing IsChecked raises Checked or Unchecked, which OnShot ignores while painting.
        shot.IsChecked = m.IncludeImage;
        bool available = m.ImageAvailable;
        // The box can be ticked only when there is an image and the report is still editable.
        shot.IsEnabled = available && m.CanEdit;
        shotHelp.Visibility = Show(available);
        shotChip.Visibility = Show(available);
        // A local report has no such checkbox to tick, so it is hidden rather than greyed.
        shot.Visibility = Show(!m.IsLocal);
        // 28 px lines the text under the checkbox's label; a local report, with the checkbox
        // hidden, uses no indent.
        shotUnder.Margin = new Thickness(m.IsLocal ? 0 : 28, 0, 0, 0);
        shotGone.Style = AgResources.Style(m.IsLocal ? "AgHelp" : "AgBody");
        shotGone.Visibility = Show(!available);
        shotGoneHelp.Visibility = Show(!available && !m.IsLocal);
        // When an image is available this caption is hidden anyway, so the fixed text only stands
        // in; when none is, it shows the model's status.
        shotGone.Text = available ? "The screenshot is no longer available" : m.ShotStatus;
        // Mentions the five-minute hold only if the model says an image had been held.
        shotGoneHelp.Text = m.ImageWasHeld
            ? "It was held for 5 minutes and then dropped. Your report still sends without it."
            : "Your report still sends without it.";
        // The status goes to both the visible chip and the checkbox's automation help.
        if (available)
        {
            PaintShotLeft(m.ShotStatus);
            // The checkbox also carries the status as its help text.
            AutomationProperties.SetHelpText(shot, m.ShotStatus);
        }
        else
        {
            // Without a picture, the checkbox carries the caption instead.
            AutomationProperties.SetHelpText(shot, shotGone.Text);
            // Set to one even when nothing is said, so later paints do not check again for this
            // model.
            if (!m.IsLocal && announcedGone == 0)
            {
                announcedGone = 1;
                // Said once, and only when the held close had a picture.
                if (m.Hold is { ImageAvailable: true })
                    Announce("The screenshot is no longer available");
            }
        }

        // The send list is rebuilt first, so previewBox is already in its row when PaintPreview
        // shows or hides it.
        BuildSendList(m);
        PaintPreview(m);

        // The message is always written, but the bar opens only while the report is Ready or
        // Sending.
        error.IsOpen = m.Error.Length > 0 && ready;
        error.Message = m.Error;

        youthNote.Visibility = Show(m.NeedsPassword);

        // The send button's words come from the report.
        sendLabel.Text = m.SendText;
        // The ring shows only during Sending, while Send and Don't send are both governed by
        // CanEdit.
        ring.Visibility = Show(m.Phase == ReportPhase.Sending);
        send.IsEnabled = m.CanEdit;
        cancel.IsEnabled = m.CanEdit;
    }

    /// <summary>
    /// Shows the screenshot that would be sent, and what is said about who can see it.
    /// </summary>
    private void PaintPreview(ReportModel m)
    {
        // When the model says no preview is shown, the box hides, the fast tick stops and the
        // image is released.
        bool on = m.PreviewShown;
        previewBox.Visibility = Show(on);
        if (!on)
        {
            previewTick.Stop();
            ClearPreviewImage();
            return;
        }

        previewNote.Text = m.PreviewNote;
        // The reveal button shows only when the model allows a reveal; the note and automation
        // text are always refreshed.
        previewShow.Visibility = Show(m.PreviewCanReveal);
        AutomationProperties.SetName(previewImage, m.PreviewName);
        AutomationProperties.SetHelpText(previewImage, m.PreviewNote);
        // The fast tick runs only while revealed; IsEnabled is checked so that a running timer is
        // left as it is.
        if (m.PreviewRevealed)
        {
            if (!previewTick.IsEnabled)
                previewTick.Start();
        }
        else
        {
            previewTick.Stop();
        }

        // Acts only on a different picture object. The same object is not decoded again, and a
        // null PreviewPixels leaves the current image in place.
        if (!ReferenceEquals(previewShown, m.PreviewPixels) && m.PreviewPixels is { } p)
        {
            previewShown = p;
            // A clear picture is reported as shown as soon as it is chosen, before decoding. A
            // non-clear one reports false only after it has been drawn.
            if (m.PreviewClearOnScreen)
                SetClearPicture(true);
            // The incremented version numbers this draw, so any draw started earlier is dropped
            // when it finishes.
            _ = DrawPreviewAsync(p, ++previewVersion, m.PreviewClearOnScreen);
        }
    }

    private async Task DrawPreviewAsync(ReportModel.PreviewPicture picture, int version, bool clear)
    {
        try
        {
            // The JPEG bytes are copied into a memory stream for BitmapImage to decode.
            using var stream = new InMemoryRandomAccessStream();
            using (var writer = new DataWriter(stream))
            {
                writer.WriteBytes(picture.Jpeg);
                await writer.StoreAsync();
                // Detaching keeps the stream open when the writer is disposed at the end of this
                // block.
                writer.DetachStream();
            }
            // Rewound so decoding starts from the first byte, not from where writing ended.
            stream.Seek(0);

            var image = new BitmapImage();
            await image.SetSourceAsync(stream);

            // Dropped when a newer draw or a ClearPreviewImage has bumped the version, or when the
            // picture shown has changed since this draw began.
            if (version != previewVersion || !ReferenceEquals(previewShown, picture))
                return;

            // Drawn in the shot's own pixels, so the frame is the shot and no more.
            previewImage.Width = picture.Width;
            previewImage.Height = picture.Height;
            previewImage.Source = image;

            // Unless the picture is a clear one, the dialog is told none is on screen.
            if (!clear)
                SetClearPicture(false);
        }
        catch (Exception ex) when (ex is InvalidOperationException or COMException or ArgumentException)
        {
            // Only the newest draw clears on failure, so an older draw that fails cannot remove a
            // newer picture.
            if (version == previewVersion)
                ClearPreviewImage();
        }
    }

    /// <summary>Takes the picture down, including the one that had already been shown.</summary>
    private void ClearPreviewImage()
    {
        // Bumping the version makes every draw still in flight discard its result.
        previewVersion++;
        // Forgetting the picture lets a later PaintPreview draw the same object again.
        previewShown = null;
        previewImage.Source = null;
        // Tells the host that no clear picture is on screen, but only if it had been told one was.
        SetClearPicture(false);
    }

    private void SetClearPicture(bool shown)
    {
        // Raises the event only on a real change; two true calls in a row raise it once.
        if (clearPictureShown == shown)
            return;
        clearPictureShown = shown;
        ClearPictureShown?.Invoke(this, shown);
    }

    /// <summary>The checkbox line: the state in plain words, its last word set in bold mono.</summary>
    private void PaintShotLeft(string status)
    {
        // The split falls after the last space: "Held for 4:12" becomes "Held for " and a bold
        // "4:12". A status with no space gives 0, so the whole text is bold.
        int at = status.LastIndexOf(' ') + 1;
        shotLeft.Inlines.Clear();
        shotLeft.Inlines.Add(new Run { Text = status[..at] });
        shotLeft.Inlines.Add(new Run
        {
            Text = status[at..],
            FontFamily = (FontFamily)Application.Current.Resources["AgFontMono"],
            FontWeight = FontWeights.Bold,
            Foreground = Brushes.Get("AgTextBrush"),
        });
    }

    /// <summary>The same rows the send is built from, so this list is what is actually sent.</summary>
    private void BuildSendList(ReportModel m)
    {
        // The rows come from the model's SendRows, and the key covers every field that is drawn.
        var rows = m.SendRows();
        string key = string.Join('|', rows.Select(r => r.Label + "=" + r.Value + "/" + r.Note + "/" + r.Preview));
        if (key == listKey)
            return;
        listKey = key;

        // The preview moves to whichever row carries the picture.
        if (previewBox.Parent is Panel previous)
            previous.Children.Remove(previewBox);

        sendList.Children.Clear();
        sendList.RowDefinitions.Clear();
        sendList.ColumnDefinitions.Clear();
        // A fixed 130 px label column keeps the values aligned from row to row.
        sendList.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(130) });
        sendList.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        for (int i = 0; i < rows.Count; i++)
        {
            sendList.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var label = new TextBlock
            {
                Text = rows[i].Label,
                Style = AgResources.Style("AgHelp"),
                TextWrapping = TextWrapping.Wrap,
            };
            var value = new TextBlock
            {
                Text = rows[i].Value,
                Style = AgResources.Style(rows[i].Mono ? "AgMono" : "AgBody"),
                FontSize = rows[i].Mono ? 12 : 13,
                Foreground = Brushes.Get("AgTextStrongBrush"),
                TextWrapping = TextWrapping.Wrap,
                IsTextSelectionEnabled = true,
            };

            // The value and what is said about it share one cell.
            var cell = new StackPanel { Spacing = 2, Children = { value } };
            // An empty note adds nothing, so the value stands alone in its cell.
            if (rows[i].Note.Length > 0)
            {
                cell.Children.Add(new TextBlock
                {
                    Text = rows[i].Note,
                    Style = AgResources.Style("AgHelp"),
                    TextWrapping = TextWrapping.Wrap,
                });
            }
            // The row flagged as carrying the picture takes the preview box under its value.
            if (rows[i].Preview)
                cell.Children.Add(previewBox);

            Grid.SetRow(label, i);
            Grid.SetRow(cell, i);
            Grid.SetColumn(cell, 1);
            sendList.Children.Add(label);
            sendList.Children.Add(cell);
        }
    }

    private void PaintSent(ReportModel m)
    {
        code.Text = m.Code;
        AutomationProperties.SetName(code, m.Code);
        // The success message ends with one of two sentences chosen by SentWithImage; the
        // automation name uses SentLine alone.
        sent.Message = m.SentLine + " " + (m.SentWithImage
            ? "The screenshot was included."
            : "It was sent without the screenshot.");
        AutomationProperties.SetName(sent, m.SentLine);

        var rows = m.History;
        // Rebuilt in full on every paint in the Sent phase, since it has no key.
        history.Header = CustomerCopy.ReportHistoryHeader(rows.Count);
        historyRows.Children.Clear();
        foreach (var entry in rows)
        {
            historyRows.Children.Add(new TextBlock
            {
                Text = entry.Code + "  ·  " + entry.Shield + "  ·  " + entry.Date,
                Style = AgResources.Style("AgMono"),
                FontSize = 12,
                Foreground = Brushes.Get("AgTextBrush"),
                TextWrapping = TextWrapping.Wrap,
                IsTextSelectionEnabled = true,
            });
        }
    }

    private void PaintSuggestion(ReportModel m)
    {
        var suggestion = m.Suggestion;
        // With no suggestion the body empties and the key resets, so a later suggestion is built
        // afresh.
        if (suggestion is null)
        {
            suggestBody.Children.Clear();
            suggestKey = string.Empty;
            return;
        }

        // Only these fields make up the key; the body is rebuilt when any one of them differs from
        // the last paint.
        string key = string.Join('|', suggestion.Kind, suggestion.Closed, suggestion.Set,
            suggestion.Need, suggestion.Badge, suggestion.ButtonEnabled, suggestion.NoteBody,
            suggestion.OffersGrace, suggestion.GraceEnabled);
        if (key == suggestKey)
            return;
        suggestKey = key;

        // Clearing also detaches the reused changeRow and graceButton, so both can be added again
        // below.
        suggestBody.Children.Clear();

        // Why it closed leads.
        suggestBody.Children.Add(Body(suggestion.Closed, strong: true));

        // A note title marks the kind that is shown as an InfoBar; without one, the note is plain
        // text.
        bool waiting = suggestion.NoteTitle.Length > 0;

        // What the setting would become, and what that costs, when there is one.
        if (suggestion.Set.Length > 0)
        {
            suggestBody.Children.Add(Body(suggestion.Set));
            suggestBody.Children.Add(new TextBlock
            {
                Text = suggestion.Tradeoff,
                Style = AgResources.Style("AgHelp"),
                TextWrapping = TextWrapping.Wrap,
            });
        }

        // A body with no title is shown as plain help text under the id sug-local.
        if (!waiting && suggestion.NoteBody.Length > 0)
        {
            // A note without a title stands as plain text.
            var noExplanation = new TextBlock
            {
                Text = suggestion.NoteBody,
                Style = AgResources.Style("AgHelp"),
                TextWrapping = TextWrapping.Wrap,
            };
            Ids.Name(noExplanation, "sug-local");
            suggestBody.Children.Add(noExplanation);
        }
        else if (waiting)
        {
            var note = new InfoBar
            {
                IsOpen = true,
                IsClosable = false,
                Severity = InfoBarSeverity.Informational,
                Title = suggestion.NoteTitle,
                Message = suggestion.NoteBody,
            };
            // The InfoBar's automation id follows the suggestion kind, and any other kind falls
            // back to sug-local.
            Ids.Name(note, suggestion.Kind switch
            {
                SuggestionKind.NoneAllowed => "sug-none",
                SuggestionKind.Fixed => "sug-fixed",
                SuggestionKind.AlreadyAbove => "sug-already",
                _ => "sug-local",
            });
            suggestBody.Children.Add(note);
        }

        // The change button, its badge, the need line and the opens line appear only when the
        // suggestion has a button.
        if (suggestion.HasButton)
        {
            changeRow.Children.Clear();
            // The button stays in the card when disabled, so its badge and need line can still
            // explain why.
            change.IsEnabled = suggestion.ButtonEnabled;
            changeRow.Children.Add(change);
            if (suggestion.Badge.Length > 0)
                changeRow.Children.Add(new LockBadge(suggestion.Badge));
            suggestBody.Children.Add(changeRow);

            if (suggestion.Need.Length > 0)
            {
                var need = new TextBlock
                {
                    Text = suggestion.Need,
                    Style = AgResources.Style("AgHelp"),
                    TextWrapping = TextWrapping.Wrap,
                };
                Ids.Name(need, "sug-need");
                suggestBody.Children.Add(need);
            }
            if (suggestion.Opens.Length > 0)
            {
                suggestBody.Children.Add(new TextBlock
                {
                    Text = suggestion.Opens,
                    Style = AgResources.Style("AgHelp"),
                    TextWrapping = TextWrapping.Wrap,
                });
            }
        }

        // The grace line and button appear whenever grace is offered; GraceEnabled decides whether
        // the button can be clicked.
        if (suggestion.OffersGrace)
        {
            var line = new TextBlock
            {
                Text = suggestion.GraceLine,
                Style = AgResources.Style("AgHelp"),
                TextWrapping = TextWrapping.Wrap,
            };
            Ids.Name(line, "sug-grace-line");
            suggestBody.Children.Add(line);
            graceButton.Content = suggestion.GraceButton;
            graceButton.IsEnabled = suggestion.GraceEnabled;
            suggestBody.Children.Add(graceButton);
        }
    }

    /// <summary>
    /// Strong body text uses the strong brush and ordinary body text the normal one; both wrap.
    /// </summary>
    private static TextBlock Body(string text, bool strong = false) => new()
    {
        Text = text,
        Style = AgResources.Style("AgBody"),
        TextWrapping = TextWrapping.Wrap,
        Foreground = Brushes.Get(strong ? "AgTextStrongBrush" : "AgTextBrush"),
    };

    /// <summary>
    /// One score bar with the whole mechanism on it: where the page was judged, where the
    /// shield closes a page, and for local reports the pass line that was climbed toward.
    ///
    /// The pass line is drawn only when it lies above the used line.
    /// </summary>
    private sealed class MeterBar : UserControl
    {
        /// <summary>
        /// The rail's top in the 62 px track; the fill and markers are placed around it.
        /// </summary>
        private const double TrackTop = 24;
        /// <summary>
        /// The y offset of the line and pass captions, below the rail; the page caption sits at 0.
        /// </summary>
        private const double CaptionTop = 44;
        /// <summary>
        /// The space between a caption and the mark it belongs to, and between the line and pass
        /// captions.
        /// </summary>
        private const double CaptionGap = 6;

        /// <summary>
        /// The track is a single-cell grid. Every part sits at its top left and is moved into place
        /// by Place.
        /// </summary>
        private readonly Grid track = new() { Height = 62 };
        private readonly Border rail = new()
        {
            Height = 10,
            CornerRadius = new CornerRadius(4),
            Background = Brushes.Get("AgRaisedBrush"),
            BorderBrush = Brushes.Get("AgLineBrush"),
            BorderThickness = new Thickness(1),
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, TrackTop, 0, 0),
        };
        /// <summary>
        /// Runs from the line to the right end, shading the range of scores at which a page is
        /// closed.
        /// </summary>
        private readonly Border fill = Mark<Border>(new Border
        {
            Height = 10,
            CornerRadius = new CornerRadius(0, 4, 4, 0),
            Background = Brushes.Get("AgAccentLineBrush"),
        });
        /// <summary>
        /// Top 18 with height 22 spans 18 to 40, across the rail that runs from 24 to 34.
        /// </summary>
        private readonly Border lineMark = Mark<Border>(new Border
        {
            Width = 2,
            Height = 22,
            Background = Brushes.Get("AgTextStrongBrush"),
        });
        /// <summary>
        /// A dashed two-pixel vertical line for the pass score, drawn only when that score is above
        /// the line.
        /// </summary>
        private readonly Line passMark = Mark<Line>(new Line
        {
            X1 = 1,
            X2 = 1,
            Y2 = 22,
            Width = 2,
            Height = 22,
            Stroke = Brushes.Get("AgControlLineBrush"),
            StrokeThickness = 2,
            StrokeDashArray = new DoubleCollection { 2, 2 },
        });
        /// <summary>
        /// Top 21 with height 16 centres the dot at 29, the middle of the rail.
        /// </summary>
        private readonly Ellipse pageMark = Mark<Ellipse>(new Ellipse
        {
            Width = 16,
            Height = 16,
            Fill = Brushes.Get("AgTextStrongBrush"),
            Stroke = Brushes.Get("AgCardBrush"),
            StrokeThickness = 3,
        });
        /// <summary>
        /// No wrapping, so WidthOf gives each caption's full one-line width for placement.
        /// </summary>
        private readonly TextBlock pageCaption = Mark<TextBlock>(Caption());
        private readonly TextBlock lineCaption = Mark<TextBlock>(Caption());
        private readonly TextBlock passCaption = Mark<TextBlock>(Caption());
        private readonly TextBlock help = new()
        {
            Style = AgResources.Style("AgHelp"),
            Text = "The shield closes a page when its score is at or above the line.",
            TextWrapping = TextWrapping.Wrap,
        };

        /// <summary>
        /// Kept so Place can run again on resize with the last numbers.
        /// </summary>
        private int score;
        private int line;
        /// <summary>
        /// Null when there is no pass line to draw.
        /// </summary>
        private int? pass;

        public MeterBar()
        {
            // Children later in the list draw on top, so the page dot covers the line and pass
            // marks, and the captions lie above all of them.
            track.Children.Add(rail);
            track.Children.Add(fill);
            track.Children.Add(passMark);
            track.Children.Add(lineMark);
            track.Children.Add(pageMark);
            track.Children.Add(pageCaption);
            track.Children.Add(lineCaption);
            track.Children.Add(passCaption);

            Content = new StackPanel { Spacing = 4, Children = { track, help } };
            // Each size change moves the marks, since their positions are fractions of the track's
            // width.
            track.SizeChanged += (_, _) => Place();
            // The meter is read through its automation name and takes no keyboard focus.
            IsTabStop = false;
        }

        /// <summary>
        /// Stores the numbers, sets the caption texts and the automation name, then places
        /// everything. A null passLine empties the pass caption.
        /// </summary>
        public void Set(int pageScore, int usedLine, string lineText, (int Score, string Text)? passLine)
        {
            score = pageScore;
            line = usedLine;
            pass = passLine?.Score;
            pageCaption.Text = CustomerCopy.ReportMeterPage(pageScore);
            lineCaption.Text = lineText;
            passCaption.Text = passLine?.Text ?? string.Empty;
            AutomationProperties.SetName(this, CustomerCopy.ReportMeterName(pageScore, usedLine));
            Place();
        }

        private static TextBlock Caption() => new()
        {
            Style = AgResources.Style("AgHelp"),
            FontSize = 12,
            TextWrapping = TextWrapping.NoWrap,
        };

        private static T Mark<T>(T part) where T : FrameworkElement
        {
            // Marks sit at the left edge and are carried to their numbers, rather than being
            // stretched across a track that does not exist yet the first time this is painted.
            part.HorizontalAlignment = HorizontalAlignment.Left;
            part.VerticalAlignment = VerticalAlignment.Top;
            return part;
        }

        /// <summary>
        /// A render transform moves the caption without changing its layout slot, which stays at
        /// the top left.
        /// </summary>
        private static void Move(TextBlock caption, double x, double y)
        {
            caption.RenderTransform = new TranslateTransform { X = x, Y = y };
        }

        /// <summary>
        /// Measured with unbounded space, so the width is the caption's natural one-line width.
        /// </summary>
        private static double WidthOf(TextBlock caption)
        {
            caption.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return caption.DesiredSize.Width;
        }

        private void Place()
        {
            // Before the track has been laid out its width is zero, so this returns and the
            // SizeChanged handler places everything later.
            double width = track.ActualWidth;
            if (width <= 0)
                return;

            // Maps a 0 to 100 score to pixels and clamps outside values: at a width of 400, 72
            // gives 288 and 130 gives 400.
            double X(int value) => Math.Clamp(value, 0, 100) / 100.0 * width;
            // Keeps an element of the given size inside the track: its left edge stays between 0
            // and width minus size.
            double Held(double left, double size) => Math.Clamp(left, 0, Math.Max(width - size, 0));

            // Every caption is carried to its own number and held on the track; the pass line's
            // caption is hidden when it would run off the end or clash with the line's caption.
            fill.Margin = new Thickness(X(line), TrackTop, 0, 0);
            // The fill covers from the line's x to the end; Math.Max prevents a negative width.
            fill.Width = Math.Max(width - X(line), 0);

            // Centred on the line, less half its 2 px width, and held inside the track at the
            // edges.
            lineMark.Margin = new Thickness(Held(X(line) - 1, 2), 18, 0, 0);
            // Centred on the score, less half the dot's 16 px.
            pageMark.Margin = new Thickness(Held(X(score) - 8, 16), 21, 0, 0);

            double pageWidth = WidthOf(pageCaption);
            // Centred above the dot at y 0, and held inside the track so it does not spill off
            // either end.
            Move(pageCaption, Held(X(score) - pageWidth / 2, pageWidth), 0);

            double lineWidth = WidthOf(lineCaption);
            double lineCaptionX = Held(X(line) - CaptionGap - lineWidth, lineWidth);
            Move(lineCaption, lineCaptionX, CaptionTop);

            // The pass line counts only when it exists and is above the used line.
            bool ahead = pass is { } met && met > line;
            // With no pass score this gives 0, but the mark is hidden and the caption made
            // transparent below in that case.
            double passX = X(pass.GetValueOrDefault());
            double passCaptionX = passX + CaptionGap;
            // The pass caption must end inside the track and start at least CaptionGap after the
            // line caption. Pass 75 at width 400 gives 306; 306 + 60 = 366 fits, and 306 is at
            // least 154 + 80 + 6 = 240.
            bool fits = ahead && passCaptionX + WidthOf(passCaption) <= width && passCaptionX >= lineCaptionX + lineWidth + CaptionGap;

            // The dashed mark shows whenever the pass line is ahead, even when its caption does
            // not fit.
            passMark.Visibility = ahead ? Visibility.Visible : Visibility.Collapsed;
            passMark.Margin = new Thickness(Held(passX - 1, 2), 18, 0, 0);
            // A caption that does not fit goes transparent rather than collapsed, so it keeps its
            // size for the next measurement.
            passCaption.Opacity = fits ? 1 : 0;
            Move(passCaption, passCaptionX, CaptionTop);
        }
    }
}
