/*
 * A collapsible settings row whose header sums up the customer's list of work items and whose
 * panel, when open, shows that list with remove buttons, an input box with an Add button, a
 * suggestion offer with "Use it" and "Keep mine", and preset buttons. Content comes in as an
 * AboutView snapshot through Show, which repaints everything; ApplyLock then paints lock badges
 * over that snapshot. Every customer action goes through Do, which needs Attach to have supplied a
 * PanelModel, sets the shared busy flag, awaits one model call and then repaints from the latest
 * view. Suggestions live between Add and Choose, and edits that no longer match what was asked
 * withdraw them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.System;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// A collapsible settings row holding the customer's list of work items,
/// with an input for new ones, suggestions and presets.
/// </summary>
public sealed class AboutBox : UserControl
{
    // U+E821 Briefcase.
    private const string GlyphBriefcase = "\uE821";

    private const string GlyphChevronRight = "\uE76C";
    private const string GlyphChevronDown = "\uE70D";

    /// <summary>
    /// Prefix for every element id handed to Ids.Name and for both badge ids, so two instances on
    /// one page get distinct names.
    /// </summary>
    private readonly string id;

    /// <summary>
    /// Stays null until Attach; while null, Do returns at once and every action is silently
    /// ignored.
    /// </summary>
    private PanelModel? model;

    // Shared by both buttons, so a second press cannot overlap the first.
    private bool busy;

    /// <summary>
    /// Mirrors the panel's visibility; SetOpen is the only place that changes it.
    /// </summary>
    private bool open;

    /// <summary>
    /// Holds the header row and then the panel, in that order, as added by Build.
    /// </summary>
    private readonly StackPanel root = new() { Spacing = 0 };
    private readonly DisclosureRow row = new();
    private readonly TextBlock rowTitle = new() { Style = AgResources.Style("AgLabel"), VerticalAlignment = VerticalAlignment.Center };
    /// <summary>
    /// One line with an ellipsis, so a long summary never grows the header.
    /// </summary>
    private readonly TextBlock rowLine = new() { Style = AgResources.Style("AgHelp"), TextWrapping = TextWrapping.NoWrap, TextTrimming = TextTrimming.CharacterEllipsis, MaxLines = 1 };
    private readonly TextBlock rowCount = new() { FontFamily = (FontFamily)Application.Current.Resources["AgFontMono"], FontSize = 12, Foreground = Brushes.Get("AgMutedBrush"), VerticalAlignment = VerticalAlignment.Center };
    /// <summary>
    /// Starts with empty text; PaintRow shows it only when the view carries a review tag.
    /// </summary>
    private readonly Tag review = new(string.Empty, TagTone.Gold);
    private readonly FontIcon chevron = AgResources.Icon(GlyphChevronRight, 16, "AgMutedBrush");

    /// <summary>
    /// Collapsed until SetOpen(true) makes it visible.
    /// </summary>
    private readonly StackPanel panel = new() { Spacing = 12, Visibility = Visibility.Collapsed, Padding = new Thickness(66, 4, 20, 18) };
    private readonly TextBlock help = new() { Style = AgResources.Style("AgHelp"), TextWrapping = TextWrapping.Wrap };

    private readonly TextBlock listCount = new() { FontFamily = (FontFamily)Application.Current.Resources["AgFontMono"], FontSize = 12, Foreground = Brushes.Get("AgMutedBrush"), VerticalAlignment = VerticalAlignment.Center };
    // Hidden while the list is empty: a "Your list" heading over nothing
    // reads as a broken layout, and the empty state carries that heading.
    private readonly StackPanel listBlock = new() { Spacing = 8 };
    /// <summary>
    /// Gets one StackPanel per chip from Row on every Show; FocusAfterRemove relies on exactly that
    /// shape.
    /// </summary>
    private readonly StackPanel list = new() { Spacing = 8 };
    /// <summary>
    /// Shown only while the view has no items, in place of listBlock.
    /// </summary>
    private readonly StackPanel empty = new() { Orientation = Orientation.Horizontal, Spacing = 12 };

    /// <summary>
    /// MaxLength caps typing at 200 characters; the shorter limit for keeping one's own wording is
    /// checked separately through AboutView.Fits.
    /// </summary>
    private readonly TextBox box = new() { MaxLength = 200 };
    private readonly Button add = new() { Style = AgResources.ButtonStyle(AgButtonKind.Secondary), VerticalAlignment = VerticalAlignment.Bottom, MinWidth = 72 };
    private readonly TextBlock addText = new() { Text = "Add" };
    /// <summary>
    /// Shares a grid cell with addText and replaces it while busy, so the button keeps its size.
    /// </summary>
    private readonly ProgressRing checking = new() { Width = 16, Height = 16, IsActive = false, Visibility = Visibility.Collapsed };
    private readonly Border suggestion = new()
    {
        Visibility = Visibility.Collapsed,
        Background = Brushes.Get("AgInfoWashBrush"),
        BorderBrush = Brushes.Get("AgInfoLineBrush"),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(6),
        Padding = new Thickness(12, 10, 12, 10),
    };
    private readonly TextBlock suggestionText = new() { Style = AgResources.Style("AgBody"), TextWrapping = TextWrapping.Wrap, Foreground = Brushes.Get("AgInfoInkBrush"), VerticalAlignment = VerticalAlignment.Center };
    private readonly Button use = new() { Content = "Use it", Style = AgResources.ButtonStyle(AgButtonKind.Secondary) };
    private readonly Button keep = new() { Content = "Keep mine", Style = AgResources.ButtonStyle(AgButtonKind.Secondary) };
    /// <summary>
    /// PaintInput shows this only while a suggestion is visible and the box text does not pass
    /// AboutView.Fits.
    /// </summary>
    private readonly TextBlock keepWhy = new() { Style = AgResources.Style("AgHelp"), TextWrapping = TextWrapping.Wrap, Text = "Yours is over 40 characters, so it cannot be kept.", Visibility = Visibility.Collapsed };

    // Outcomes and input problems; the line is collapsed while it has no text.
    private readonly StackPanel statusLine = new() { Orientation = Orientation.Horizontal, Spacing = 6, Visibility = Visibility.Collapsed };
    /// <summary>
    /// Shown only for error messages; Say collapses it otherwise.
    /// </summary>
    private readonly FontIcon statusIcon = AgResources.Icon("\uEA39", 13, "AgDangerInkBrush");
    private readonly TextBlock status = new() { Style = AgResources.Style("AgHelp"), TextWrapping = TextWrapping.Wrap };
    private readonly WrapPanel presets = new() { ColumnSpacing = 8, RowSpacing = 8 };
    /// <summary>
    /// Kept beside the WrapPanel so PaintInput can enable or disable every preset in one loop.
    /// </summary>
    private readonly List<Button> presetButtons = [];

    /// <summary>
    /// Starts as an empty view so painting works before the first Show; Do's final repaint always
    /// uses whatever view was most recently stored here.
    /// </summary>
    private AboutView view = new();

    /// <summary>
    /// Text of the offer now on screen, empty when there is none; "Use it" adds exactly this
    /// string.
    /// </summary>
    private string suggested = string.Empty;

    /// <summary>
    /// The badges are made before Build because BuildRow and BuildPanel place them in the tree and
    /// subscribe to RowBadge.Changed.
    /// </summary>
    public AboutBox(string id)
    {
        this.id = id;
        RowBadge = new LockBadge(string.Empty, string.Empty, plain: false, id: id + "-badge");
        NewBadge = new LockBadge(string.Empty, string.Empty, plain: false, id: id + "-new-badge");
        Content = root;
        Build();
    }

    /// <summary>
    /// Lives in the header row; its tip is appended to the row's help text by RowHelp.
    /// </summary>
    public LockBadge RowBadge { get; }
    /// <summary>
    /// Lives in the input box header and always receives the same lock as RowBadge.
    /// </summary>
    public LockBadge NewBadge { get; }
    public bool IsOpen { get { return open; } }

    /// <summary>Where focus goes after a press that changes what the control means.</summary>
    public FrameworkElement RowButton { get { return row; } }

    /// <summary>
    /// Only stores the model, with no repaint; actions do nothing until this has been called.
    /// </summary>
    public void Attach(PanelModel panelModel) { model = panelModel; }

    /// <summary>
    /// Collapsing returns focus to the header row when focus was inside the panel.
    /// </summary>
    public void SetOpen(bool next)
    {
        // An unchanged state returns early, so nothing is re-announced and focus does not move.
        if (open == next) { return; }
        open = next;
        panel.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
        chevron.Glyph = open ? GlyphChevronDown : GlyphChevronRight;
        // Passes the new state to the disclosure row after the panel and chevron already reflect
        // it.
        row.Announce(open);
        // Collapsing a panel that holds focus would leave focus on a hidden element, so it is
        // moved to the header row.
        if (!open && FocusHelper.IsInside(XamlRoot, panel)) { row.Focus(FocusState.Programmatic); }
    }

    /// <summary>
    /// Replaces the stored view and repaints from it; a view that hides the row also collapses the
    /// panel, so the row is closed when it shows again.
    /// </summary>
    public void Show(AboutView next)
    {
        ArgumentNullException.ThrowIfNull(next);
        view = next;
        if (!view.ShowRow)
        {
            Visibility = Visibility.Collapsed;
            SetOpen(false);
            return;
        }
        Visibility = Visibility.Visible;
        PaintRow();
        help.Text = view.Help;
        listCount.Text = view.Summary;
        // The chips are rebuilt from scratch each time, which discards the old Remove buttons;
        // FocusAfterRemove works around that.
        list.Children.Clear();
        // Each chip gets its zero-based index and the total, which Row uses for its ids and
        // accessible names.
        for (var i = 0; i < view.Items.Count; i++) { list.Children.Add(Row(view.Items[i], i, view.Items.Count)); }
        listBlock.Visibility = view.Items.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        empty.Visibility = view.Items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        PaintInput();
        // When the view forbids adding, both badges are hidden here, matching ApplyLock, which
        // drops the lock in the same case.
        if (!view.CanAdd)
        {
            RowBadge.Visibility = Visibility.Collapsed;
            NewBadge.Visibility = Visibility.Collapsed;
        }
        // Runs after PaintRow, because the help text is built from the view's Line, which may have
        // just changed.
        RowHelp();
    }

    /// <summary>Locked state is painted over the freshest view, so it cannot be lost to a rebuild.</summary>
    public void ApplyLock(string? direction, string tip)
    {
        // The direction is kept only while the current view allows adding; otherwise both badges
        // get null with the same tip.
        var locked = view.CanAdd ? direction : null;
        RowBadge.Apply(locked, tip);
        NewBadge.Apply(locked, tip);
        RowHelp();
    }

    /// <summary>
    /// Derives every input control's enabled state from view.InputEnabled and the busy flag, and is
    /// re-run after anything that changes either one or the suggestion.
    /// </summary>
    private void PaintInput()
    {
        var can = view.InputEnabled && !busy;
        box.IsEnabled = view.InputEnabled;
        // Only InputEnabled disables the box; busy makes it read-only instead, so the text cannot
        // change under a running request.
        box.IsReadOnly = busy;
        add.IsEnabled = can;
        addText.Visibility = busy ? Visibility.Collapsed : Visibility.Visible;
        checking.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        checking.IsActive = busy;
        // While busy the visible word is collapsed, so the accessible name carries the checking
        // state.
        add.SetValue(AutomationProperties.NameProperty, busy ? "Checking…" : "Add");
        use.IsEnabled = can;
        // Keep mine needs the box text to pass AboutView.Fits; keepWhy's wording states the limit,
        // but Fits makes the actual check.
        var fitsForKeep = AboutView.Fits(box.Text);
        keep.IsEnabled = can && fitsForKeep;
        // The reason is shown only while an offer is on screen; without one there is no Keep mine
        // choice to explain.
        var whyKeep = suggestion.Visibility == Visibility.Visible && !fitsForKeep;
        keepWhy.Visibility = whyKeep ? Visibility.Visible : Visibility.Collapsed;
        keep.SetValue(AutomationProperties.HelpTextProperty, whyKeep ? keepWhy.Text : string.Empty);
        foreach (var button in presetButtons) { button.IsEnabled = can; }
    }

    /// <summary>
    /// Copies the header fields from the view; the count and the review tag collapse when their
    /// text is empty.
    /// </summary>
    private void PaintRow()
    {
        rowTitle.Text = view.Title;
        rowLine.Text = view.Line;
        rowCount.Text = view.Count;
        rowCount.Visibility = view.Count.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        review.Text = view.ReviewTag;
        review.Visibility = view.ReviewTag.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        // The row's accessible name comes from the view, separately from the visible title.
        row.SetValue(AutomationProperties.NameProperty, view.OpenName);
    }

    /// <summary>
    /// Called from Show, ApplyLock and RowBadge.Changed, so the help text follows both the view and
    /// the badge.
    /// </summary>
    private void RowHelp()
    {
        var tip = RowBadge.Tip;
        // HelpText, not a live region: the row's name is the header line and
        // keeps its place.
        row.SetValue(AutomationProperties.HelpTextProperty, tip.Length == 0 ? view.Line : view.Line + " " + tip);
    }

    /// <summary>
    /// Builds both halves once, from the constructor; later changes only repaint or rebuild the
    /// chips.
    /// </summary>
    private void Build()
    {
        BuildRow();
        BuildPanel();
        root.Children.Add(row);
        root.Children.Add(panel);
        panel.Transitions = new TransitionCollection { new EntranceThemeTransition { IsStaggeringEnabled = false } };
    }

    /// <summary>
    /// Click toggles the panel, while OpenRequested sets the exact state the row asks for.
    /// </summary>
    private void BuildRow()
    {
        row.Click += OnRowClick;
        row.OpenRequested += (_, wanted) => SetOpen(wanted);
        // Every element is named from the instance id plus a fixed suffix.
        Ids.Name(row, id, "open");

        var ico = AgResources.Icon(GlyphBriefcase, 16, "AgMutedBrush");
        ico.VerticalAlignment = VerticalAlignment.Center;
        ico.HorizontalAlignment = HorizontalAlignment.Center;
        // A 32 by 32 rounded tile framing the briefcase icon at the left of the header.
        var badge = new Border
        {
            Width = 32,
            Height = 32,
            CornerRadius = new CornerRadius(8),
            Background = Brushes.Get("AgRaisedBrush"),
            BorderBrush = Brushes.Get("AgLineBrush"),
            BorderThickness = new Thickness(1),
            Child = ico,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var titleLine = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        titleLine.Children.Add(rowTitle);
        var word = new StackPanel { Spacing = 1, VerticalAlignment = VerticalAlignment.Center };
        word.Children.Add(titleLine);
        word.Children.Add(rowLine);

        var right = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, VerticalAlignment = VerticalAlignment.Center };
        right.Children.Add(RowBadge);
        right.Children.Add(review);
        right.Children.Add(rowCount);
        right.Children.Add(chevron);
        Ids.Name(rowTitle, id, "title");
        Ids.Name(rowLine, id, "line");
        Ids.Name(rowCount, id, "count");
        Ids.Name(review, id, "review");

        // Auto, star, auto: the icon tile, the text taking the remaining width so rowLine's
        // ellipsis can apply, then the right-hand cluster.
        var grid = new Grid { ColumnSpacing = 14 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.Children.Add(badge);
        Grid.SetColumn(word, 1);
        grid.Children.Add(word);
        Grid.SetColumn(right, 2);
        grid.Children.Add(right);
        row.Content = grid;

        // Both start hidden; the badge appears through its lock state, the review tag through
        // PaintRow.
        RowBadge.Visibility = Visibility.Collapsed;
        review.Visibility = Visibility.Collapsed;
        // A change to the badge's tip is copied into the row's help text straight away.
        RowBadge.Changed += (_, _) => RowHelp();

        // Every visible child would otherwise become its own automation node.
        foreach (var child in new FrameworkElement[] { badge, ico, rowTitle, rowLine, rowCount, review, chevron, RowBadge, titleLine, word, right })
        {
            AutomationProperties.SetAccessibilityView(child, AccessibilityView.Raw);
        }
    }

    /// <summary>
    /// Lays the panel out top to bottom as help, list, empty state, input area and presets, and
    /// wires every input handler.
    /// </summary>
    private void BuildPanel()
    {
        Ids.Name(panel, id, "panel");
        Ids.Name(help, id, "help");

        // This heading sits inside listBlock, so it hides together with the list when the list is
        // empty.
        var title = new TextBlock { Text = "Your list", Style = AgResources.Style("AgLabel"), VerticalAlignment = VerticalAlignment.Center };
        Ids.Name(title, id, "list-title");
        Ids.Name(listCount, id, "list-count");
        var head = new Grid();
        head.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        head.Children.Add(title);
        Grid.SetColumn(listCount, 1);
        head.Children.Add(listCount);

        Ids.Name(list, id, "list");
        list.SetValue(AutomationProperties.NameProperty, "Your list"); // the chip row, named once
        listBlock.Children.Add(head);
        listBlock.Children.Add(list);

        var words = new StackPanel { Spacing = 2 };
        words.Children.Add(new TextBlock { Text = "Nothing on your list yet", Style = AgResources.Style("AgLabel") });
        words.Children.Add(new TextBlock { Text = "Add a keyword below, or start from your kind of work. Your items show here.", Style = AgResources.Style("AgHelp"), MaxWidth = 420, TextWrapping = TextWrapping.Wrap });
        var emptyIcon = AgResources.Icon(GlyphBriefcase, 20, "AgMutedBrush");
        emptyIcon.VerticalAlignment = VerticalAlignment.Top;
        empty.Children.Add(emptyIcon);
        empty.Children.Add(words);
        Ids.Name(empty, id, "empty");

        var hintLine = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        hintLine.Children.Add(new TextBlock { Text = "Add an item", Style = AgResources.Style("AgLabel"), VerticalAlignment = VerticalAlignment.Center });
        hintLine.Children.Add(NewBadge);
        // Hidden until a lock applies, like RowBadge.
        NewBadge.Visibility = Visibility.Collapsed;
        box.Header = hintLine;
        box.PlaceholderText = "For example: Visual Studio";
        var display = new Grid(); // the spinner draws over the words, no reflow
        display.Children.Add(addText);
        display.Children.Add(checking);
        add.Content = display;
        Ids.Name(box, id, "new");
        Ids.Name(add, id, "add");
        Ids.Name(checking, id, "checking");
        Ids.Name(suggestion, id, "suggestion");
        Ids.Name(status, id, "status");
        Ids.Name(use, id, "tidy-use");
        Ids.Name(keep, id, "tidy-keep");
        Ids.Name(keepWhy, id, "tidy-why");
        box.SetValue(AutomationProperties.NameProperty, "Add an item");
        // Hidden from automation; the busy state is carried by the Add button's name instead.
        AutomationProperties.SetAccessibilityView(checking, AccessibilityView.Raw);
        // Polite live regions, so outcomes and new suggestions are read out without breaking into
        // other speech.
        AutomationProperties.SetLiveSetting(status, AutomationLiveSetting.Polite);
        AutomationProperties.SetLiveSetting(suggestionText, AutomationLiveSetting.Polite);
        // Enter in the box adds; Escape withdraws an open suggestion.
        box.KeyDown += OnKeyDown;
        box.TextChanged += OnBoxChanged;
        add.Click += OnAdd;
        use.Click += OnUseSuggestion;
        keep.Click += OnKeepMine;

        var addLine = new Grid { ColumnSpacing = 10 };
        addLine.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        addLine.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        addLine.Children.Add(box);
        Grid.SetColumn(add, 1);
        addLine.Children.Add(add);

        var choice = new WrapPanel { ColumnSpacing = 8, RowSpacing = 8 };
        choice.Children.Add(use);
        choice.Children.Add(keep);
        var offer = new StackPanel { Spacing = 10 };
        offer.Children.Add(suggestionText);
        offer.Children.Add(choice);
        suggestion.Child = offer;

        statusIcon.VerticalAlignment = VerticalAlignment.Top;
        statusIcon.Margin = new Thickness(0, 3, 0, 0);
        statusLine.Children.Add(statusIcon);
        statusLine.Children.Add(status);

        // One button per AboutPreset.All entry; Tag carries the preset for OnPreset, and the
        // tooltip and help text list its items joined by ", ".
        foreach (var preset in AboutPreset.All)
        {
            var pre = new Button { Content = preset.Label, Tag = preset, Style = AgResources.ButtonStyle(AgButtonKind.Secondary) };
            Ids.Name(pre, id, "preset-" + preset.Key);
            var items = string.Join(", ", preset.Items);
            ToolTipService.SetToolTip(pre, items);
            pre.SetValue(AutomationProperties.HelpTextProperty, items);
            pre.Click += OnPreset;
            presets.Children.Add(pre);
            presetButtons.Add(pre);
        }
        var then = new StackPanel { Spacing = 8 };
        then.Children.Add(new TextBlock { Text = "Or start from your kind of work", Style = AgResources.Style("AgHelp") });
        then.Children.Add(presets);

        // Input line first, then the offer, the reason Keep mine is off, and the status line, all
        // directly under the box.
        var bottom = new StackPanel { Spacing = 6 };
        bottom.Children.Add(addLine);
        bottom.Children.Add(suggestion);
        bottom.Children.Add(keepWhy);
        bottom.Children.Add(statusLine);

        panel.Children.Add(help);
        panel.Children.Add(listBlock);
        panel.Children.Add(empty);
        panel.Children.Add(bottom);
        panel.Children.Add(then);
    }

    /// <summary>
    /// Builds one chip block: a grid with the chip and its Remove button, plus a warning note when
    /// the item is broad or leisure.
    /// </summary>
    private UIElement Row(AboutChip chip, int index, int count)
    {
        var line = new StackPanel { Spacing = 6 };
        var mine = new Grid { ColumnSpacing = 10 };
        mine.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        mine.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Ids follow the pattern id + "-item-" + index, so with id "about" the first chip is
        // "about-item-0".
        var tag = new Tag(chip.Text, TagTone.Plain, null, $"{id}-item-{index}");
        tag.SetValue(AutomationProperties.NameProperty, CustomerCopy.ShieldsAboutItemName(chip.Text, index + 1, count));
        mine.Children.Add(tag);

        // The chip's text travels in Tag, so OnRemove knows which item to remove without looking
        // up the view.
        var remove = new Button { Content = "Remove", Tag = chip.Text, Style = AgResources.ButtonStyle(AgButtonKind.Quiet) };
        Ids.Name(remove, id, "remove-" + index);
        remove.SetValue(AutomationProperties.NameProperty, CustomerCopy.ShieldsAboutRemoveName(chip.Text));
        remove.Click += OnRemove;
        Grid.SetColumn(remove, 1);
        mine.Children.Add(remove);
        line.Children.Add(mine);

        // When both flags are set, the else branch runs, so only the "Too broad" warning is shown.
        if (chip.Broad || chip.Leisure)
        {
            string tone, text, daylight;
            if (!chip.Broad)
            {
                tone = "Pass-time site";
                text = "People go here to pass time, so allowing it can keep distractions open. Keep it only if it is part of your work.";
                daylight = $"{id}-leisure-{index}";
            }
            else
            {
                tone = "Too broad";
                text = "A browser shows everything, so this would allow too much. Name the tool or site instead.";
                daylight = $"{id}-broad-{index}";
            }
            var note = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            note.Children.Add(new Tag(tone, TagTone.Gold, null, daylight) { VerticalAlignment = VerticalAlignment.Top });
            note.Children.Add(new TextBlock { Text = text, Style = AgResources.Style("AgHelp"), TextWrapping = TextWrapping.Wrap, MaxWidth = 460, VerticalAlignment = VerticalAlignment.Center });
            line.Children.Add(note);

            // The explanation is also the chip's help text.
            tag.SetValue(AutomationProperties.HelpTextProperty, text);
        }

        return line;
    }

    private void OnRowClick(object sender, RoutedEventArgs e) { SetOpen(!open); }

    /// <summary>
    /// Empty text collapses the whole line; the error flag picks the danger colour and shows the
    /// icon.
    /// </summary>
    private void Say(string text, bool error = false)
    {
        status.Text = text;
        status.Foreground = Brushes.Get(error ? "AgDangerInkBrush" : "AgMutedBrush");
        statusIcon.Visibility = error ? Visibility.Visible : Visibility.Collapsed;
        statusLine.Visibility = text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
    }

    private void Say(AboutOutcome outcome)
    {
        // Only refusals are painted as errors with the warning icon. Every other outcome is shown
        // in the muted colour.
        Say(outcome.Message, outcome.Kind is AboutOutcomeKind.Duplicate or AboutOutcomeKind.TooLong or AboutOutcomeKind.Full
            or AboutOutcomeKind.TimeRefused or AboutOutcomeKind.NotAllowed or AboutOutcomeKind.Refused);
    }

    /// <summary>
    /// Stores the offered text and renders the sentence with the offered word set apart in a
    /// strong, semi-bold run.
    /// </summary>
    private void OfferSuggestion(string text)
    {
        suggested = text;
        var sentence = CustomerCopy.ShieldsAboutSuggestLong(text);
        // The line always ends with the word; keeping it out of the sentence
        // first means it renders once, and all of it.
        var lead = sentence.EndsWith(text, StringComparison.Ordinal) ? sentence[..^text.Length] : sentence;
        suggestionText.Inlines.Clear();
        suggestionText.Inlines.Add(new Run { Text = lead });
        suggestionText.Inlines.Add(new Run { Text = text, Foreground = Brushes.Get("AgTextStrongBrush"), FontWeight = FontWeights.SemiBold });
        suggestion.Visibility = Visibility.Visible;
        // Any earlier outcome message is cleared so it does not sit beside the new offer.
        Say(string.Empty);
        PaintInput(); // Keep mine depends on whether this fits, and there is no TextChanged to say it
    }

    /// <summary>
    /// Does not repaint; callers follow with PaintInput, or Do's final Show does it.
    /// </summary>
    private void ClearSuggestion()
    {
        suggested = string.Empty;
        suggestion.Visibility = Visibility.Collapsed;
        keepWhy.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Runs one model call at a time: it captures the model, marks busy, repaints, awaits the work
    /// and always repaints from the stored view in finally.
    /// </summary>
    private async System.Threading.Tasks.Task Do(System.Func<PanelModel, System.Threading.Tasks.Task> work)
    {
        var current = model;
        // A press during a running call is dropped, not queued, and so is any press before Attach.
        if (current is null || busy) { return; }
        busy = true;
        PaintInput();
        try
        {
            await work(current);
        }
        catch (System.Exception)
        {
            // Swallowed; the view is repainted below.
        }
        finally
        {
            busy = false;
            // Repainting here re-enables the inputs and rebuilds the chips from the view.
            Show(view);
        }
    }

    /// <summary>
    /// Button and key handlers are async void and all funnel into Do.
    /// </summary>
    private async void OnAdd(object sender, RoutedEventArgs e) { await Add(); }
    private async void OnKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Handled is set before the await, since marking the event after the await would come too
        // late to stop its routing.
        if (e.Key == VirtualKey.Enter) { e.Handled = true; await Add(); return; }
        // Escape backs out of the suggestion only, and only when one is open.
        if (e.Key == VirtualKey.Escape && suggestion.Visibility == Visibility.Visible)
        {
            e.Handled = true;
            ClearSuggestion();
            PaintInput();
        }
    }

    // An edit after the machine has answered no longer matches what it
    // answered, so the answer is withdrawn rather than left to drive an action
    // on text the customer can no longer see.
    private void OnBoxChanged(object sender, TextChangedEventArgs e)
    {
        // Only while idle and an offer is showing: normalised box text that differs from what was
        // asked withdraws the offer, whereas busy-time edits, such as Finish clearing the box,
        // leave it.
        if (!busy && suggestion.Visibility == Visibility.Visible && !string.Equals(AboutView.Normalize(box.Text), typedForSuggestion, System.StringComparison.Ordinal))
        {
            ClearSuggestion();
        }
        PaintInput();
    }

    // What the machine was asked about, so an answer can be dropped the moment
    // it no longer applies.
    private string typedForSuggestion = string.Empty;

    /// <summary>
    /// Clears any old offer, records what is asked, then either shows a suggestion and leaves the
    /// text in the box, or finishes with the outcome.
    /// </summary>
    private async System.Threading.Tasks.Task Add()
    {
        await Do(async (current) =>
        {
            ClearSuggestion();
            typedForSuggestion = AboutView.Normalize(box.Text);
            var outcome = await current.AddAboutItemAsync(box.Text, CancellationToken.None);
            if (outcome.Kind == AboutOutcomeKind.Suggest) { OfferSuggestion(outcome.Suggestion); return; }
            Finish(outcome);
        });
    }

    /// <summary>
    /// Shared by Use it and Keep mine; the offer is cleared only when the choice is applied, so
    /// after a refusal it stays available.
    /// </summary>
    private async System.Threading.Tasks.Task Choose(string item)
    {
        await Do(async (current) =>
        {
            var outcome = await current.AddAboutChosenItemAsync(item, CancellationToken.None);
            if (outcome.Applied) { ClearSuggestion(); }
            Finish(outcome);
        });
    }

    /// <summary>
    /// On success the box is emptied and refocused for the next entry; the outcome message is shown
    /// either way.
    /// </summary>
    private void Finish(AboutOutcome outcome)
    {
        if (outcome.Applied)
        {
            box.Text = string.Empty;
            box.Focus(FocusState.Programmatic);
        }
        Say(outcome);
    }

    /// <summary>
    /// Removes the item named in the button's Tag and then moves focus to the chip now at that
    /// position.
    /// </summary>
    private async void OnRemove(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string item })
        {
            // Captured before removal, so focus can return to where this
            // customer was reading.
            var position = view.Items.ToList().FindIndex(chip => AboutView.Same(chip.Text, item));
            await Do(async (current) =>
            {
                var outcome = await current.RemoveFromAboutAsync(item, CancellationToken.None);
                Say(outcome);
                if (outcome.Applied) { FocusAfterRemove(System.Math.Max(position, 0)); }
            });
        }
    }

    /// <summary>
    /// Deferred a tick: the chips are rebuilt by the refresh that just ran,
    /// so the button the customer pressed no longer exists in the tree.
    /// Falls back to the box when the list is empty.
    /// </summary>
    private void FocusAfterRemove(int position)
    {
        // Queued so it runs after Do's finally has rebuilt the chips, when the new blocks exist.
        DispatcherQueue.TryEnqueue(() =>
        {
            var blocks = list.Children.OfType<StackPanel>().ToList();
            if (blocks.Count == 0) { box.Focus(FocusState.Programmatic); return; }
            // The position is clamped to the last block: removing the third of three leaves two
            // blocks, so index 2 becomes 1.
            var target = blocks[System.Math.Min(position, blocks.Count - 1)];
            // Takes the first Button in the block's first Grid, which is where Row puts the Remove
            // button.
            var button = target.Children.OfType<Grid>().FirstOrDefault()?.Children.OfType<Button>().FirstOrDefault();
            button?.Focus(FocusState.Programmatic);
        });
    }

    /// <summary>
    /// Adds every item of the preset named in the button's Tag, clearing any offer first; the box
    /// text is left as it is.
    /// </summary>
    private async void OnPreset(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: AboutPreset preset })
        {
            await Do(async (current) =>
            {
                ClearSuggestion();
                var outcome = await current.AddAboutPresetAsync(preset, CancellationToken.None);
                Say(outcome);
            });
        }
    }

    /// <summary>
    /// Use it adds the offered text; Keep mine adds the raw box text, and PaintInput enables it
    /// only when that text passes Fits.
    /// </summary>
    private async void OnUseSuggestion(object sender, RoutedEventArgs e) { await Choose(suggested); }
    private async void OnKeepMine(object sender, RoutedEventArgs e) { await Choose(box.Text); }
}
