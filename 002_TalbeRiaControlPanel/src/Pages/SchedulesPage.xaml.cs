/*
 * Runs the Schedules page, which shows timed protection as a week chart, a list of schedule cards
 * and an editor form. A SchedulesView snapshot arrives through Show or Render and goes to Paint.
 * Paint redraws the week grid and each card only when the JSON form of that content has changed.
 * editorOpen and editingId decide whether the editor sits at the top of the list or takes the
 * place of the card it edits. LoadForm and ReadForm move a ScheduleForm into and out of the
 * controls, and the painting flag stops change handlers from firing while code sets those
 * controls. Save and remove go through the model asynchronously and come back through OnUi, and a
 * one-second timer moves every countdown using a clock carried forward from the snapshot.
 */
using System.Text.Json;
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace TalbeRia.ControlPanel.Pages;

/// <summary>The Schedules page: timed protection on top of the everyday settings.</summary>
public sealed partial class SchedulesPage : PanelPageBase
{
    private const string IconFont = "Segoe Fluent Icons, Segoe MDL2 Assets";
    /// <summary>
    /// Icon glyph codes: the calendar code is each card's glyph and the timer code goes on an
    /// unlocked card's countdown chip.
    /// </summary>
    private const string GlyphCalendar = "\uE787";
    private const string GlyphTimer = "\uE916";

    /// <summary>
    /// Both badges start empty and unlocked. PaintEditor re-applies them on every paint, passing
    /// text while the edited card is locked and null otherwise.
    /// </summary>
    private readonly LockBadge lockBoxBadge = new(string.Empty, string.Empty, false, "sch-lock-badge");
    private readonly LockBadge saveLock = new(string.Empty, string.Empty, false, "sch-save-lock");
    private readonly SegmentedChoice kindChoice;
    /// <summary>
    /// All three arrays are indexed 0–6 in the same order as CustomerCopy.SchDayShort,
    /// SchedulesView.ScopeNames and SchedulesView.PlatformNames. LoadForm and ReadForm pair the
    /// entries purely by index, so the orders must stay aligned.
    /// </summary>
    private readonly ToggleButton[] dayButtons = new ToggleButton[7];
    private readonly CheckBox[] scopeBoxes = new CheckBox[7];
    private readonly CheckBox[] platformBoxes = new CheckBox[7];
    /// <summary>
    /// Built cards keyed by schedule id. Each CardParts keeps the JSON key it was built from, so
    /// PaintList can reuse a card whose content is unchanged. An entry is dropped once its id
    /// leaves the view.
    /// </summary>
    private readonly Dictionary<string, CardParts> cards = [];
    /// <summary>
    /// Rebuilt from the cached cards by CollectCountdowns after every paint, then walked by Tick.
    /// </summary>
    private readonly List<Countdown> countdowns = [];
    /// <summary>
    /// Started on Loaded and stopped on Unloaded, so it ticks only while the page is in the tree.
    /// </summary>
    private readonly DispatcherTimer clock = new() { Interval = TimeSpan.FromSeconds(1) };
    private readonly IConfirmPrompt confirm;
    /// <summary>
    /// Starts from an empty snapshot so that Now, view.Pc and the guards can be read before the
    /// first Show or Render.
    /// </summary>
    private SchedulesView view = SchedulesView.From(new PanelSnapshot());
    /// <summary>
    /// UTC time at which view was last assigned. Now adds the time elapsed since then to the
    /// snapshot's own clock.
    /// </summary>
    private DateTimeOffset paintedAt = DateTimeOffset.UtcNow;
    /// <summary>
    /// When the editor is open, a null editingId means a new schedule; otherwise editingId is the
    /// id of the card being edited.
    /// </summary>
    private bool editorOpen;
    private string? editingId;
    /// <summary>
    /// While true, PaintDerived returns at once. This lets code set several controls without each
    /// change recomputing the summary half-way through.
    /// </summary>
    private bool painting;
    /// <summary>
    /// Set once a list of errors is on screen. While it is set, PaintDerived re-runs the model
    /// check on every form change, and an empty result clears it.
    /// </summary>
    private bool errorsShown;
    /// <summary>
    /// JSON of the last WeekView drawn. An empty value forces the next non-null week to be rebuilt.
    /// </summary>
    private string weekKey = string.Empty;
    /// <summary>
    /// Countdown inside the refusal tip. ShowRefusal replaces it each time, and Tick updates it
    /// along with the card countdowns.
    /// </summary>
    private Countdown? tipCountdown;

    /// <summary>
    /// Automation-id suffixes for the scope boxes. BuildChecks pairs keys[i] with the label at
    /// ScopeNames[i], so this order must match that list; the same holds for PlatformKeys and
    /// PlatformNames.
    /// </summary>
    private static readonly string[] ScopeKeys = ["news", "shopping", "finance", "video", "forums", "gaming", "social"];

    private static readonly string[] PlatformKeys = ["x", "facebook", "instagram", "reddit", "tiktok", "youtube", "linkedin"];

    /// <summary>
    /// A throwaway until BuildRules swaps in the TextBlock of the last rule, which Paint then
    /// rewrites.
    /// </summary>
    private TextBlock Rule7 { get; set; } = new TextBlock();

    public SchedulesPage()
    {
        // Runs first because every named XAML element used below exists only after it.
        InitializeComponent();
        WrapRows.Wrap(EditorButtons, 8);
        confirm = ConfirmDialog.For(this);

        kindChoice = new SegmentedChoice(
            "sch-kind",
            "Repeats",
            [("weekly", "Every week"), ("date", "One date")],
            SegmentedLook.Standard,
            null);
        kindChoice.Chosen += OnKind;
        KindSlot.Content = kindChoice;

        lockBoxBadge.Apply(null, string.Empty);
        saveLock.Apply(null, string.Empty);
        LockBadgeSlot.Content = lockBoxBadge;
        SaveBadge.Content = saveLock;

        // The day buttons and check boxes have to exist before LoadForm, because LoadForm writes
        // into them by index. The final LoadForm fills the editor with a blank form in the
        // machine's local zone.
        BuildDayButtons();
        BuildChecks(
            ScopeGrid,
            scopeBoxes,
            ScopeKeys,
            "sch-scope-",
            SchedulesView.ScopeNames.Select(item => item.Name).ToArray());
        BuildChecks(
            PlatformGrid,
            platformBoxes,
            PlatformKeys,
            "sch-plat-",
            SchedulesView.PlatformNames.Select(item => item.Name).ToArray());
        BuildStarters();
        BuildRules();

        // Ticks once on load so the chips show their text straight away instead of a second later.
        Loaded += (_, _) => { clock.Start(); Tick(); };
        Unloaded += (_, _) => clock.Stop();
        clock.Tick += (_, _) => Tick();
        // Form in the local zone until a snapshot supplies view.Pc.
        LoadForm(ScheduleRules.Blank(TimeZoneInfo.Local));
    }

    internal void Show(SchedulesView schedules) => Paint(schedules);

    /// <summary>Closes the refusal tip and the editor.</summary>
    internal void Cancel()
    {
        RefusalTip.IsOpen = false;
        CloseEditor();
    }

    internal void Edit(ScheduleForm form) => OpenEditor(form);

    /// <summary>Looks a control up by its automation id.</summary>
    internal FrameworkElement? Find(string automationId) => FindById(this, automationId);

    /// <summary>Opens the refusal beside a card's own Edit button — the same path a real click takes.</summary>
    internal void ShowRefusalFor(string id)
    {
        // Does nothing if the guard allows the change or if the card's Edit button is not in the
        // visual tree.
        ScheduleGuard guard = view.GuardFor(id);
        if (!guard.Allowed && FindById(CardList, "sch-edit-" + id) is { } anchor)
        {
            ShowRefusal(guard, anchor);
        }
    }

    protected override void Render(PanelViews views)
    {
        // Render and Show both go to Paint with the same schedules view.
        ArgumentNullException.ThrowIfNull(views);
        Paint(views.Schedules);
    }

    /// <summary>
    /// Null when there is no model yet, so every caller uses the null-conditional form.
    /// </summary>
    private SaveIndicatorModel? Save => Model?.SaveIndicatorFor(PanelPage.Schedules);

    /// <summary>
    /// The snapshot's time moved forward by local elapsed time. For example, if view.Now is
    /// 10:00:00 and 2.5 s have passed since the paint, Now is 10:00:02.5.
    /// </summary>
    private DateTimeOffset Now => view.Now + (DateTimeOffset.UtcNow - paintedAt);

    private void OnUi(Action action)
    {
        // Runs the action inline on the UI thread and queues it onto the dispatcher otherwise, so
        // code after an awaited model call touches controls only from the dispatcher's thread.
        if (DispatcherQueue.HasThreadAccess)
        {
            action();
        }
        else
        {
            DispatcherQueue.TryEnqueue(() => action());
        }
    }

    private void Paint(SchedulesView next)
    {
        // Assigned first so that Now, the guards and the card lookups below all see the new
        // snapshot.
        view = next;
        paintedAt = DateTimeOffset.UtcNow;
        bool disconnected = next.ShowDisconnected;
        // The down card shows whenever the snapshot is disconnected. The body needs ShowPages and
        // a connection, and in the other cases nothing below is repainted.
        DownCard.Visibility = disconnected ? Visibility.Visible : Visibility.Collapsed;
        Body.Visibility = next.ShowPages && !disconnected ? Visibility.Visible : Visibility.Collapsed;
        if (!next.ShowPages || disconnected)
        {
            return;
        }

        // Banner shown while the snapshot marks this page's first run; OnFirstClosed reports its
        // dismissal.
        Open(FirstBanner, next.FirstRun);

        // A card that turned out off-limits while the editor was open drops back to the list.
        if (editorOpen && editingId is { } id && (next.CardFor(id) is null || !next.GuardFor(id).Allowed))
        {
            CloseEditor();
        }

        // The empty state needs both no schedules and no open editor. Opening a new schedule on an
        // empty page therefore hides the empty card and shows the bar.
        bool emptyState = !next.HasSchedules && !editorOpen;
        EmptyCard.Visibility = emptyState ? Visibility.Visible : Visibility.Collapsed;
        EmptyTitle.Text = next.EmptyTitle;
        EmptyBody.Text = next.EmptyBody;
        WeekCard.Visibility = next.HasSchedules ? Visibility.Visible : Visibility.Collapsed;
        Bar.Visibility = emptyState ? Visibility.Collapsed : Visibility.Visible;
        // Shown in upper case, while the automation name keeps the original casing for screen
        // readers.
        CountText.Text = next.CountText.ToUpperInvariant();
        AutomationProperties.SetName(CountText, next.CountText);
        // Only one editor at a time: New stays disabled, with a tooltip saying why, until the
        // current edit is saved or cancelled.
        NewButton.IsEnabled = !editorOpen;
        ToolTipService.SetToolTip(NewButton, editorOpen ? "Save or cancel the schedule you are editing first." : null);

        PaintWeek();
        PaintList();
        PaintEditor();
        Rule7.Text = "A schedule that can't be changed while it runs can't be edited or removed until it ends. Locked hours, which hold every setting, are on the Commitment page.";
        // Has to follow PaintList, which may have rebuilt cards and with them their Countdown
        // objects.
        CollectCountdowns();
        Tick();
    }

    /// <summary>
    /// Closing the first-run banner tells the model to stop showing it on this page.
    /// </summary>
    private void OnFirstClosed(InfoBar sender, object args) => Model?.DismissFirstRun(PanelPage.Schedules);

    private static void Open(InfoBar bar, bool open)
    {
        // Sets both IsOpen and Visibility, so a closed bar also takes no layout space.
        bar.IsOpen = open;
        bar.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
    }

    // The week view: a bar on its own row per schedule. Rebuilt only when the week actually
    // changed, so the once-a-second clock tick does not tear it out from under a cursor.
    private void PaintWeek()
    {
        WeekView? week = view.Week;
        if (week is null)
        {
            // Cleared so that the next non-null week is always rebuilt rather than matched against
            // a stale key.
            weekKey = string.Empty;
            return;
        }

        // The description and icon are cheap, so they are refreshed on every paint before the
        // change check.
        WeekCard.Description = week.Description;
        WeekCard.IconMuted = !week.AnyRunning;
        string key = JsonSerializer.Serialize(week);
        if (key == weekKey)
        {
            return;
        }

        weekKey = key;
        BuildWeekGrid(week);
        BuildWeekKey(week);
        WeekLine.Text = week.OverlapLine;
        WeekLine.Visibility = week.OverlapLine.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void BuildWeekGrid(WeekView week)
    {
        // Column 0 holds the labels and column 1 the tracks. Row 0 is the day header, then one row
        // per schedule, then an optional overlap row.
        Grid grid = WeekGrid;
        grid.Children.Clear();
        grid.RowDefinitions.Clear();
        grid.ColumnDefinitions.Clear();
        // Before the first layout ActualWidth is 0, which LabelWidth maps to the wide 132 px.
        // OnWeekResized corrects it once the real width is known.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(LabelWidth(grid.ActualWidth)) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // The label column tracks the grid's real width, so it never holds the track short of
        // the right edge when the card sits next to the at-a-glance column.
        grid.SizeChanged -= OnWeekResized;
        // Removed first so that repeated rebuilds leave exactly one handler attached.
        grid.SizeChanged += OnWeekResized;

        AutomationProperties.SetName(grid, week.AccessibleName);
        // Example: three schedules plus overlaps gives 3 + 1 header + 1 overlap = 5 rows.
        int rows = week.Rows.Count + 1 + (week.Overlaps.Count > 0 ? 1 : 0);
        for (int i = 0; i < rows; i++)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }

        // The day names, kept out of the automation tree.
        Grid header = new();
        // Raw view hides the header from the automation tree, because each track already carries
        // its own accessible name.
        AutomationProperties.SetAccessibilityView(header, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
        for (int day = 0; day < 7; day++)
        {
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bool today = day == week.TodayIndex;
            TextBlock dayName = new()
            {
                Text = CustomerCopy.SchDayShort[day].ToUpperInvariant(),
                Style = AgResources.Style("AgEyebrow"),
                Margin = new Thickness(5, 2, 0, 2),
                Foreground = Brushes.Get(today ? "AgTextStrongBrush" : "AgMutedBrush"),
                FontWeight = today ? FontWeights.Bold : FontWeights.Medium,
                TextDecorations = today ? Windows.UI.Text.TextDecorations.Underline : Windows.UI.Text.TextDecorations.None,
            };
            Grid.SetColumn(dayName, day);
            header.Children.Add(dayName);
        }

        Grid.SetColumn(header, 1);
        grid.Children.Add(header);

        // Schedule rows start under the header. The zero-based index goes into each track's
        // automation id as sch-week-{index}.
        int row = 1;
        foreach ((WeekRow item, int index) in week.Rows.Select((value, i) => (value, i)))
        {
            AddLabel(grid, row, item.Name, item.Locked, muted: false);
            // A locked schedule's bars draw with the gold edge and the others as plain added
            // protection.
            AddTrack(grid, row, item.Bars, item.Locked ? BarKind.Locked : BarKind.Adds, item.AccessibleName, $"sch-week-{index}");
            row++;
        }

        if (week.Overlaps.Count > 0)
        {
            AddLabel(grid, row, "Two at once", locked: false, muted: true);
            AddTrack(grid, row, week.Overlaps, BarKind.Both, week.OverlapName, "sch-week-overlap");
            row++;
        }

        // One faint vertical band behind today's column, and one line for the time right now.
        Grid strips = new() { IsHitTestVisible = false };
        // Seven equal columns, matching the header and the day guides, so the today band lines up
        // with its column.
        for (int day = 0; day < 7; day++)
        {
            strips.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        Border band = new()
        {
            Background = Brushes.Tinted("AgHoverBrush", 0.6),
            CornerRadius = new CornerRadius(3),
        };
        Grid.SetColumn(band, week.TodayIndex);
        strips.Children.Add(band);
        Grid.SetColumn(strips, 1);
        Grid.SetRow(strips, 1);
        // Spans every row below the header, including the overlap row. With hit testing off,
        // pointer input still reaches the bars and their tooltips.
        Grid.SetRowSpan(strips, rows - 1);
        grid.Children.Add(strips);

        // This local grid is separate from the clock timer field. Its two star columns place the
        // now line.
        Grid clock = new() { IsHitTestVisible = false };
        // A week is 10080 minutes (7 × 1440), and the star weights split the track at NowMinute.
        // For example, NowMinute 5040 puts the line halfway across. The clamps keep both widths
        // valid at either end of the week.
        clock.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(0, week.NowMinute), GridUnitType.Star) });
        clock.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(1, 10080 - week.NowMinute), GridUnitType.Star) });
        // Right-aligned in the first column with a −1 right margin, so the 2 px line straddles the
        // boundary at the current minute.
        clock.Children.Add(new Rectangle
        {
            Width = 2,
            Fill = Brushes.Get("AgTextStrongBrush"),
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 0, -1, 0),
        });
        Grid.SetColumn(clock, 1);
        Grid.SetRow(clock, 1);
        Grid.SetRowSpan(clock, rows - 1);
        grid.Children.Add(clock);
    }

    /// <summary>
    /// Uses the narrow 104 px label only when a real width below 600 is known. For example, 500
    /// gives 104, while 800 and an unmeasured 0 both give 132.
    /// </summary>
    private static double LabelWidth(double gridWidth) => gridWidth is > 0 and < 600 ? 104 : 132;

    private void OnWeekResized(object sender, SizeChangedEventArgs e)
    {
        // Writes the width only when it differs, and only after BuildWeekGrid has created the
        // columns.
        double label = LabelWidth(e.NewSize.Width);
        if (WeekGrid.ColumnDefinitions.Count > 0 && WeekGrid.ColumnDefinitions[0].Width.Value != label)
        {
            WeekGrid.ColumnDefinitions[0].Width = new GridLength(label);
        }
    }

    private static void AddLabel(Grid grid, int row, string name, bool locked, bool muted)
    {
        StackPanel label = new() { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        if (locked)
        {
            // A locked schedule's name gets an icon in front of it.
            label.Children.Add(AgResources.Icon("\uE72E", 12, "AgGoldInkBrush"));
        }

        TextBlock text = new()
        {
            Text = name,
            Style = AgResources.Style("AgBody"),
            FontSize = 13,
            LineHeight = 18,
            FontWeight = muted ? FontWeights.Normal : FontWeights.Medium,
            Foreground = Brushes.Get(muted ? "AgMutedBrush" : "AgTextStrongBrush"),
            TextTrimming = TextTrimming.CharacterEllipsis,
            TextWrapping = TextWrapping.NoWrap,
            VerticalAlignment = VerticalAlignment.Center,
        };

        // The name, not just its bar: the tooltip is how it shows when the words do not fit.
        ToolTipService.SetToolTip(text, name);
        label.Children.Add(text);
        Grid.SetRow(label, row);
        grid.Children.Add(label);
    }

    /// <summary>
    /// Every track goes into column 1 and carries the accessible name and automation id it is
    /// given.
    /// </summary>
    private static void AddTrack(Grid grid, int row, IReadOnlyList<WeekBar> bars, BarKind kind, string name, string id)
    {
        Border track = new()
        {
            Height = 20,
            Background = Brushes.Get("AgRaisedBrush"),
            BorderBrush = Brushes.Get("AgLineBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(3),
            Child = new TrackCanvas(bars, kind),
        };
        AutomationProperties.SetName(track, name);
        AutomationProperties.SetAutomationId(track, id);
        Grid.SetColumn(track, 1);
        Grid.SetRow(track, row);
        grid.Children.Add(track);
    }

    // Draws a track's bars; a locked bar gets a gold edge, an overlap its own fill.
    private sealed class TrackCanvas : Canvas
    {
        /// <summary>
        /// Draws its bars again on each size change, because the positions are fractions of the
        /// actual width.
        /// </summary>
        private readonly IReadOnlyList<WeekBar> bars;
        private readonly BarKind kind;

        public TrackCanvas(IReadOnlyList<WeekBar> bars, BarKind kind)
        {
            this.bars = bars;
            this.kind = kind;
            SizeChanged += (_, _) => Draw();
        }

        /// <summary>
        /// Vertical gap above and below the bars. The week key's swatch sets it to 0 so its single
        /// bar fills the whole swatch.
        /// </summary>
        public double Inset { get; init; } = 2;

        /// <summary>
        /// Set only on key swatches, where it turns off the day guides.
        /// </summary>
        public bool KeepWidth { get; init; }

        private void Draw()
        {
            // Everything is rebuilt on each draw, and nothing is drawn until the canvas has a
            // positive width and height.
            Children.Clear();
            double width = ActualWidth;
            double height = ActualHeight;
            if (width <= 0 || height <= 0)
            {
                return;
            }

            // Day guides: the flat track has to show the days somehow.
            if (!KeepWidth)
            {
                // Six guides at sevenths of the width. For example, a width of 700 puts them at
                // 100, 200, … 600.
                for (int i = 1; i < 7; i++)
                {
                    Rectangle guide = new()
                    {
                        Width = 1,
                        Height = height,
                        Fill = Brushes.Get("AgLineBrush"),
                    };
                    SetLeft(guide, width * i / 7);
                    Children.Add(guide);
                }
            }

            foreach (WeekBar item in bars)
            {
                // Start and End are minutes into the 10080-minute week. For example, width 700,
                // Start 1260 and End 1440 give left 87.5 and span 12.5. The span never drops below
                // 3 px, so short windows stay visible.
                double left = width * item.Start / 10080;
                double span = Math.Max(3, width * (item.End - item.Start) / 10080);
                // The bar's height is the canvas height minus the inset at both top and bottom.
                FrameworkElement plain = Plain(span, height - (2 * Inset));
                SetLeft(plain, left);
                SetTop(plain, Inset);
                if (item.Tip.Length > 0)
                {
                    ToolTipService.SetToolTip(plain, item.Tip);
                }

                Children.Add(plain);
            }
        }

        private FrameworkElement Plain(double span, double height) => new Rectangle
        {
            Width = span,
            Height = height,
            RadiusX = 2,
            RadiusY = 2,
            Fill = Brushes.Get(kind == BarKind.Both ? "AgInfoInkBrush" : "AgAccentFillBrush"),
            Stroke = kind == BarKind.Locked ? Brushes.Get("AgGoldBrush") : null,
            StrokeThickness = kind == BarKind.Locked ? 1.5 : 0,
        };
    }

    private void BuildWeekKey(WeekView week)
    {
        // The Adds entry is always shown; Locked and Both appear only when the week reports them,
        // and a Now marker matching the 2 px line comes last.
        WeekKey.Children.Clear();
        WeekKey.Children.Add(KeyItem("Adds protection", BarKind.Adds));
        if (week.KeyLocked)
        {
            WeekKey.Children.Add(KeyItem("Locked while it runs", BarKind.Locked));
        }

        if (week.KeyBoth)
        {
            WeekKey.Children.Add(KeyItem("Two schedules at once", BarKind.Both));
        }

        StackPanel marker = new() { Orientation = Orientation.Horizontal, Spacing = 6 };
        marker.Children.Add(new Rectangle { Width = 2, Height = 14, Fill = Brushes.Get("AgTextStrongBrush"), VerticalAlignment = VerticalAlignment.Center });
        marker.Children.Add(KeyText("Now"));
        WeekKey.Children.Add(marker);
    }

    private static StackPanel KeyItem(string text, BarKind kind)
    {
        StackPanel item = new() { Orientation = Orientation.Horizontal, Spacing = 6 };
        // The swatch is a one-bar TrackCanvas covering the whole week, so it uses exactly the same
        // fill and stroke as the chart.
        item.Children.Add(new Border
        {
            Width = 18,
            Height = 10,
            CornerRadius = new CornerRadius(2),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TrackCanvas([new WeekBar(0, 10080, string.Empty)], kind) { Inset = 0, KeepWidth = true },
        });
        item.Children.Add(KeyText(text));
        return item;
    }

    private static TextBlock KeyText(string text) => new()
    {
        Text = text,
        Style = AgResources.Style("AgHelp"),
        FontSize = 12.5,
        LineHeight = 18,
        VerticalAlignment = VerticalAlignment.Center,
    };

    // The cards: each is rebuilt only when its content changed, and the editor takes the
    // place of the card it edits until saved or cancelled.
    private void PaintList()
    {
        // The children list is built in display order: a new schedule's editor first, then each
        // card, or the editor in place of the card being edited.
        List<UIElement> items = [];
        if (editorOpen && editingId is null)
        {
            items.Add(Editor);
        }

        HashSet<string> live = [];
        foreach (ScheduleCard card in view.Cards)
        {
            live.Add(card.Id);
            if (editorOpen && editingId == card.Id)
            {
                // The editor panel itself stands in this card's slot until save or cancel.
                items.Add(Editor);
                continue;
            }

            string key = JsonSerializer.Serialize(card);
            // A card is rebuilt when it is not cached yet or when its serialized content differs
            // from the key it was built from.
            if (!cards.TryGetValue(card.Id, out CardParts? parts) || parts.Key != key)
            {
                parts = BuildCard(card, key);
                cards[card.Id] = parts;
            }

            items.Add(parts.Card);
        }

        // The ids are copied with ToArray before any removal, so the dictionary is not changed
        // while it is being enumerated.
        foreach (string id in cards.Keys.Where(id => !live.Contains(id)).ToArray())
        {
            cards.Remove(id);
        }

        CardList.Visibility = items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // A reference comparison. The panel's children are replaced only when the order or any
        // element changed.
        if (!CardList.Children.SequenceEqual(items))
        {
            CardList.Children.Clear();
            foreach (UIElement item in items)
            {
                CardList.Children.Add(item);
            }
        }
    }

    private CardParts BuildCard(ScheduleCard card, string key)
    {
        // Prefix shared by every automation id inside this card.
        string prefix = "sch-card-" + card.Id;

        StackPanel tags = new() { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        if (card.Active)
        {
            tags.Children.Add(new Tag("Active now", TagTone.Ok, null, prefix + "-tag-active"));
        }

        if (card.Locked)
        {
            tags.Children.Add(new Tag("Locked while it runs", TagTone.Gold, "\uE72E", prefix + "-tag-locked"));
        }

        Countdown? countdown = null;
        UIElement? action = null;
        // Only an active card with a known end gets a countdown, which doubles as the card's
        // action element. A locked card's chip gets no timer glyph.
        if (card.Active && card.EndsAt is { } ends)
        {
            CountdownChip chip = new(card.Locked, card.Locked ? null : GlyphTimer, prefix + "-ends");
            countdown = new Countdown(chip, ends, withLead: true);
            action = chip;
        }

        Card shell = new()
        {
            CardId = prefix,
            Glyph = GlyphCalendar,
            IconMuted = !card.Active,
            Title = card.Name,
            Description = card.Status,
            Tags = tags.Children.Count > 0 ? tags : null,
            Action = action,
        };

        shell.Rows.Add(Facts(card));
        shell.Rows.Add(Divider());
        shell.Rows.Add(Actions(card));
        // Keeps the key for the next comparison and the countdown for Tick.
        return new CardParts(key, shell, countdown);
    }

    private static Grid Facts(ScheduleCard card)
    {
        // Two columns: a 96 px label column and a star value column. Rows are appended by AddFact
        // in the order days or date, hours, time zone, adds, then locked.
        Grid grid = new() { ColumnSpacing = 16, RowSpacing = 8 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(96) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        string prefix = "sch-card-" + card.Id;

        if (card.ShowDays)
        {
            // The seven-day strip with the shown days filled, beside the word form.
            StackPanel strip = new() { Orientation = Orientation.Horizontal, Spacing = 3, VerticalAlignment = VerticalAlignment.Center };
            for (int i = 0; i < 7; i++)
            {
                // Each chip shows the first character of the short day name and is filled when
                // card.DayChips marks that day.
                strip.Children.Add(DayChip(CustomerCopy.SchDayShort[i][..1], card.DayChips[i]));
            }

            StackPanel days = new() { Orientation = Orientation.Horizontal, Spacing = 10 };
            days.Children.Add(strip);
            days.Children.Add(Value(card.DaysText, prefix + "-days"));
            AddFact(grid, "Days", days, string.Empty);
        }
        else
        {
            AddFact(grid, "Date", Value(card.DaysText, prefix + "-date"), card.DateNote);
        }

        AddFact(grid, "Hours", Value(card.HoursText, prefix + "-hours"), card.HoursNote);
        AddFact(grid, "Time zone", Value(card.ZoneText, prefix + "-zone"), card.ZoneNote);

        WrapRow adds = new()
        {
            HorizontalSpacing = 6,
            VerticalSpacing = 6,
        };
        // One tag per added item; shield items use the Ok tone, and the index keeps every
        // automation id unique.
        foreach ((ScheduleTag tag, int index) in card.Adds.Select((value, i) => (value, i)))
        {
            adds.Children.Add(new Tag(
                tag.Text,
                tag.Shield ? TagTone.Ok : TagTone.Plain,
                null,
                $"{prefix}-add-{index}"));
        }

        AutomationProperties.SetAutomationId(adds, prefix + "-adds");
        AddFact(grid, "Adds", adds, "On top of your everyday settings.");
        if (card.ShowLockedRow)
        {
            AddFact(grid, "Locked", Value(card.LockedValue, prefix + "-locked"), card.LockedNote);
        }

        return grid;
    }

    private static void AddFact(Grid grid, string label, FrameworkElement value, string small)
    {
        // The next free row is the current row count, so facts stack in the order they are added.
        int row = grid.RowDefinitions.Count;
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        TextBlock name = new()
        {
            Text = label,
            Style = AgResources.Style("AgHelp"),
            LineHeight = 22,
            VerticalAlignment = VerticalAlignment.Top,
        };
        Grid.SetRow(name, row);
        grid.Children.Add(name);

        StackPanel cell = new() { Spacing = 0 };
        cell.Children.Add(value);
        // The small note is added only when it is non-empty.
        if (small.Length > 0)
        {
            cell.Children.Add(new TextBlock
            {
                Text = small,
                Style = AgResources.Style("AgHelp"),
                FontSize = 12.5,
                LineHeight = 18,
            });
        }

        Grid.SetRow(cell, row);
        Grid.SetColumn(cell, 1);
        grid.Children.Add(cell);
    }

    private static TextBlock Value(string text, string id)
    {
        TextBlock block = new()
        {
            Text = text,
            Style = AgResources.Style("AgBody"),
            LineHeight = 22,
            Foreground = Brushes.Get("AgTextStrongBrush"),
        };
        AutomationProperties.SetAutomationId(block, id);
        return block;
    }

    private static Grid DayChip(string letter, bool on)
    {
        // A day that is on is filled with a solid outline; a day that is off is clear with a
        // dashed outline.
        Grid chip = new() { Width = 20, Height = 20 };
        chip.Children.Add(new Rectangle
        {
            RadiusX = 3,
            RadiusY = 3,
            Fill = on ? Brushes.Get("AgAccentWashBrush") : Brushes.Clear(),
            Stroke = Brushes.Get(on ? "AgAccentLineBrush" : "AgLineBrush"),
            StrokeThickness = 1,
            StrokeDashArray = on ? null : new DoubleCollection { 2, 2 },
        });
        chip.Children.Add(new TextBlock
        {
            Text = letter,
            Style = AgResources.Style("AgEyebrow"),
            FontSize = 10,
            FontWeight = on ? FontWeights.Bold : FontWeights.Medium,
            Foreground = Brushes.Get(on ? "AgAccentInkBrush" : "AgMutedBrush"),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        });
        return chip;
    }

    private StackPanel Actions(ScheduleCard card)
    {
        StackPanel panel = new() { Orientation = Orientation.Horizontal, Spacing = 8 };
        // Both handlers capture only the card id. The guard is read from the view current at click
        // time, so a cached card still honours a lock that arrived in a later snapshot.
        Button edit = new()
        {
            Content = "Edit",
            Style = AgResources.ButtonStyle(AgButtonKind.Secondary),
        };
        AutomationProperties.SetAutomationId(edit, "sch-edit-" + card.Id);
        edit.Click += (_, _) => OnEditCard(card.Id, edit);

        Button remove = new()
        {
            Content = "Remove",
            Style = AgResources.ButtonStyle(AgButtonKind.DangerQuiet),
        };
        AutomationProperties.SetAutomationId(remove, "sch-remove-" + card.Id);
        remove.Click += async (_, _) => await RemoveAsync(card.Id, remove);

        panel.Children.Add(edit);
        panel.Children.Add(remove);
        // The lock badge is added only when the card has one.
        if (card.Badge != ScheduleBadge.None)
        {
            panel.Children.Add(new LockBadge(card.BadgeText, card.BadgeTip, false, "sch-badge-" + card.Id));
        }

        return panel;
    }

    private static Rectangle Divider() => new()
    {
        Height = 1,
        Fill = Brushes.Get("AgLineSoftBrush"),
        HorizontalAlignment = HorizontalAlignment.Stretch,
    };

    private void OnEditCard(string id, FrameworkElement anchor)
    {
        // A refused edit opens the tip beside the clicked button and leaves the editor closed.
        ScheduleGuard guard = view.GuardFor(id);
        if (!guard.Allowed)
        {
            ShowRefusal(guard, anchor);
            return;
        }

        // Does nothing if the card has gone from the view since it was drawn.
        if (view.CardFor(id) is { } card)
        {
            OpenEditor(ScheduleRules.FromDraft(card.Schedule));
        }
    }

    private async Task RemoveAsync(string id, FrameworkElement anchor)
    {
        // Without a model nothing can be removed, so the click is ignored.
        if (Model is not { } model)
        {
            return;
        }

        // Checked here before any confirmation prompt, so a refused removal never asks.
        ScheduleGuard guard = view.GuardFor(id);
        if (!guard.Allowed)
        {
            ShowRefusal(guard, anchor);
            return;
        }

        // Set by the callback only when the model actually begins writing; the save indicator is
        // begun at that same moment.
        bool began = false;
        ScheduleOutcome outcome;
        try
        {
            outcome = await model.RemoveScheduleAsync(id, confirm, CancellationToken.None, () => { began = true; Save?.Begin(); });
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            // Any failure other than out-of-memory ends the indicator with the generic failure
            // message, and only if the write had begun.
            OnUi(() => EndSave(began, SaveOutcome.Failure("That change did not go through. The setting shown is what TalbeRia has now. Try again.")));
            return;
        }

        // The outcome is applied on the UI thread. A refusal that comes back from the model opens
        // the tip beside the Remove button.
        OnUi(() =>
        {
            EndSave(began, outcome.ForIndicator);
            if (outcome.Kind == ScheduleOutcomeKind.Refused && outcome.Refusal is { } refusal)
            {
                ShowRefusal(refusal, anchor);
            }
        });
    }

    private void EndSave(bool began, SaveOutcome? outcome)
    {
        // Nothing to end if the write never began, for example when the user declined the
        // confirmation.
        if (!began)
        {
            return;
        }

        if (outcome is { } state)
        {
            Save?.End(state, DateTimeOffset.UtcNow);
        }
        else
        {
            // A null outcome resets the indicator instead of ending it with a result.
            Save?.Reset();
        }
    }

    /// <summary>
    /// A new schedule starts blank in the zone taken from view.Pc.
    /// </summary>
    private void OnNew(object sender, RoutedEventArgs e) => OpenEditor(ScheduleRules.Blank(view.Pc));

    private void OpenEditor(ScheduleForm form)
    {
        // State is set before Paint, so PaintList places the editor and PaintEditor picks the
        // right title.
        editorOpen = true;
        editingId = form.EditingId;
        // Errors are cleared before LoadForm so that errorsShown is already false when LoadForm's
        // closing PaintDerived runs, and no check fires on the fresh form.
        ClearErrors();
        LoadForm(form);
        // After repainting, focus goes to the name box and the editor is scrolled into view.
        Paint(view);
        NameBox.Focus(FocusState.Programmatic);
        Editor.StartBringIntoView();
    }

    private void CloseEditor()
    {
        // Does not repaint by itself. OnCancel and a successful save call Paint afterwards, and
        // inside Paint the list is painted after this runs.
        editorOpen = false;
        editingId = null;
        ClearErrors();
        // The hidden form is reset to a blank one in view.Pc's zone.
        LoadForm(ScheduleRules.Blank(view.Pc));
    }

    private void OnCancel(object sender, RoutedEventArgs e)
    {
        CloseEditor();
        Paint(view);
    }

    private void PaintEditor()
    {
        // Null for a new schedule, or when the edited id is no longer in the view.
        ScheduleCard? card = editingId is null ? null : view.CardFor(editingId);
        Editor.Title = card is null ? "New schedule" : CustomerCopy.SchEditorEditTitle(card.Name);
        Editor.Description = card is not null && card.Locked && view.Lock != ScheduleBadge.None ? CustomerCopy.SchEditorLockedDesc(view.Need) : string.Empty;
        // Locked only when editing a locked card while the view reports a lock. Frozen depends on
        // the view alone.
        bool locked = card is not null && card.Locked && view.Lock != ScheduleBadge.None;
        // The tip text comes from FrozenTip when frozen, and otherwise from the badge copy for
        // view.Need.
        bool frozen = view.Lock == ScheduleBadge.Frozen;
        string tip = frozen ? view.FrozenTip! : CustomerCopy.SchBadgeTip(view.Need);
        // A locked editor shows "Frozen" or "To turn off" beside the lock box and "Frozen" or "To
        // save" beside Save; an unlocked one passes null.
        lockBoxBadge.Apply(locked ? frozen ? "Frozen" : "To turn off" : null, tip);
        saveLock.Apply(locked ? frozen ? "Frozen" : "To save" : null, tip);
        PaintDerived();
    }

    private void BuildDayButtons()
    {
        for (int day = 0; day < 7; day++)
        {
            // The short name is the button content and the long name is its accessible name. Each
            // click runs PaintDerived through OnFormChanged.
            ToggleButton button = new()
            {
                Content = CustomerCopy.SchDayShort[day],
                MinWidth = 44,
                MinHeight = 32,
                Padding = new Thickness(6, 4, 6, 4),
            };
            AutomationProperties.SetAutomationId(button, $"sch-day-{day}");
            AutomationProperties.SetName(button, CustomerCopy.SchDayLong[day]);
            button.Click += OnFormChanged;
            dayButtons[day] = button;
            DayButtons.Children.Add(button);
        }
    }

    private static void BuildChecks(Grid grid, CheckBox[] boxes, string[] keys, string prefix, string[] labels)
    {
        // A fixed four-column grid. Seven items fill row 0 with four boxes and row 1 with three.
        for (int column = 0; column < 4; column++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        for (int index = 0; index < keys.Length; index++)
        {
            // A new row is opened at every fourth item; for example, index 5 lands in row 1,
            // column 1.
            if (index % 4 == 0)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            CheckBox box = new()
            {
                Content = labels[index],
            };
            AutomationProperties.SetAutomationId(box, prefix + keys[index]);
            // Rows come from integer division and columns from the remainder.
            Grid.SetRow(box, index / 4);
            Grid.SetColumn(box, index % 4);
            grid.Children.Add(box);
            boxes[index] = box;
        }
    }

    private void BuildStarters()
    {
        string[] names = ["Evening wind-down", "Workday focus", "Sunday rest"];
        for (int index = 0; index < names.Length; index++)
        {
            // A copy of the loop index for each button, so each click handler keeps its own
            // starter number.
            int starter = index;
            Button button = new()
            {
                Content = names[index],
                Style = AgResources.ButtonStyle(AgButtonKind.Secondary),
            };
            AutomationProperties.SetAutomationId(button, $"sch-starter-{index}");
            // The zone is read from the view at click time, not when the button is built.
            button.Click += (_, _) => OpenEditor(ScheduleRules.Starter(starter, view.Pc));
            Starters.Children.Add(button);
        }
    }

    // The seven rules as one bulleted list; the last one is repainted with the page, so it
    // keeps its own TextBlock.
    private void BuildRules()
    {
        // These texts are fixed copy, and Rule7 is handed the last one's TextBlock at the end of
        // the loop.
        string[] rules =
        [
            "A schedule only adds protection. It can turn on a shield, any distraction category, or platform blocks. It never turns anything off.",
            "A distraction category runs by itself. A schedule can turn on News or Finance without the Distraction Shield.",
            "When two schedules overlap, you get everything either one adds.",
            "The end minute is included. A schedule that ends at 5:00 PM is still on during 5:00, and off at 5:01.",
            "A range like 9:30 PM through 6:00 AM runs past midnight. Each window belongs to the day it starts on.",
            "Each schedule keeps its own time zone by name, so its hours hold steady through daylight time.",
            "A schedule that can't be changed while it runs can't be edited or removed until it ends. Locked hours, which hold every setting, are on the Commitment page.",
        ];
        for (int index = 0; index < rules.Length; index++)
        {
            Grid row = new() { ColumnSpacing = 8 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.Children.Add(new TextBlock
            {
                Text = "•",
                Style = AgResources.Style("AgBody"),
                FontSize = 13,
            });
            TextBlock text = new()
            {
                Text = rules[index],
                Style = AgResources.Style("AgBody"),
                FontSize = 13,
                LineHeight = 19,
            };
            AutomationProperties.SetAutomationId(text, $"sch-rule-{index + 1}");
            Grid.SetColumn(text, 1);
            row.Children.Add(text);
            RuleList.Children.Add(row);
            // The last TextBlock replaces the placeholder held in Rule7.
            if (index == rules.Length - 1)
            {
                Rule7 = text;
            }
        }
    }

    private void LoadForm(ScheduleForm form)
    {
        // Suppresses PaintDerived while every control is set. The finally block clears the flag
        // even if a set throws, and a single PaintDerived then runs at the end.
        painting = true;
        try
        {
            NameBox.Text = form.Name;
            kindChoice.Value = form.Weekly ? "weekly" : "date";
            for (int day = 0; day < 7; day++)
            {
                dayButtons[day].IsChecked = form.Days[day];
            }

            // The DateOnly becomes midnight on that date. The absence of a date clears the picker.
            DateBox.Date = form.Date is { } date ? new DateTimeOffset(date.ToDateTime(TimeOnly.MinValue)) : null;
            StartBox.Time = TimeSpan.FromMinutes(form.StartMinute);
            EndBox.Time = TimeSpan.FromMinutes(form.EndMinute);
            // Selects the form's zone when the offered list contains it, and the first entry
            // otherwise.
            IReadOnlyList<ZoneOption> zones = ScheduleTime.Zones(view.Pc, form.ZoneId);
            ZoneBox.ItemsSource = zones;
            ZoneBox.SelectedValue = zones.Any(zone => zone.Id == form.ZoneId) ? form.ZoneId : zones[0].Id;
            DistractionBox.IsChecked = form.Distraction;
            for (int index = 0; index < 7; index++)
            {
                scopeBoxes[index].IsChecked = form.Scopes.Has(SchedulesView.ScopeNames[index].Scope);
                platformBoxes[index].IsChecked = form.Platforms.Has(SchedulesView.PlatformNames[index].Platform);
            }

            LockBox.IsChecked = form.Locked;
            ShowKind(form.Weekly);
        }
        finally
        {
            // Reset here so that the PaintDerived below actually runs.
            painting = false;
        }

        PaintDerived();
    }

    private ScheduleForm ReadForm()
    {
        // The mirror of LoadForm. An unchecked or indeterminate box reads as false, any kind other
        // than "date" counts as weekly, and a missing zone falls back to view.Pc. Scopes and
        // platforms are folded from all-off by setting each flag in list order.
        return new ScheduleForm
        {
            EditingId = editingId,
            Name = NameBox.Text,
            Weekly = kindChoice.Value != "date",
            Days = dayButtons.Select(button => button.IsChecked.GetValueOrDefault()).ToArray(),
            Date = DateBox.Date is { } date ? DateOnly.FromDateTime(date.Date) : null,
            StartMinute = (int)StartBox.Time.TotalMinutes,
            EndMinute = (int)EndBox.Time.TotalMinutes,
            ZoneId = ZoneBox.SelectedValue as string ?? view.Pc.Id,
            Distraction = DistractionBox.IsChecked.GetValueOrDefault(),
            Scopes = SchedulesView.ScopeNames.Select((item, index) => (Id: item.Scope, scopeBoxes[index].IsChecked.GetValueOrDefault()))
                .Aggregate(ScopeFlags.AllOff, (flags, item) => flags.With(item.Id, item.Item2)),
            Platforms = SchedulesView.PlatformNames.Select((item, index) => (Id: item.Platform, platformBoxes[index].IsChecked.GetValueOrDefault()))
                .Aggregate(PlatformFlags.None, (flags, item) => flags.With(item.Id, item.Item2)),
            Locked = LockBox.IsChecked.GetValueOrDefault(),
        };
    }

    private void ShowKind(bool weekly)
    {
        DaysGroup.Visibility = weekly ? Visibility.Visible : Visibility.Collapsed;
        DateGroup.Visibility = weekly ? Visibility.Collapsed : Visibility.Visible;
    }

    private void OnKind(object? sender, string value)
    {
        // Switching to a single date with no date chosen fills in today's date in the schedule's
        // own zone at Now. The painting flag stops the date-change handler from running mid-way.
        bool weekly = value == "weekly";
        painting = true;
        if (!weekly && DateBox.Date is null)
        {
            // The zone is resolved from the current form, with view.Pc as the fallback.
            TimeZoneInfo zone = ScheduleRules.ZoneOf(ReadForm(), null, view.Pc);
            DateBox.Date = new DateTimeOffset(TimeZoneInfo.ConvertTime(Now, zone).Date);
        }

        // PaintDerived runs once after the date and the visible group are both settled.
        painting = false;
        ShowKind(weekly);
        PaintDerived();
    }

    private void SetDays(Func<int, bool> on)
    {
        // Sets all seven buttons under the painting flag, then recomputes once.
        painting = true;
        for (int day = 0; day < 7; day++)
        {
            dayButtons[day].IsChecked = on(day);
        }

        painting = false;
        PaintDerived();
    }

    private void OnDaysAll(object sender, RoutedEventArgs e) => SetDays(_ => true);

    /// <summary>
    /// Weekdays are indices 0–4.
    /// </summary>
    private void OnDaysWeekdays(object sender, RoutedEventArgs e) => SetDays(day => day < 5);

    /// <summary>
    /// Weekends are indices 5 and 6.
    /// </summary>
    private void OnDaysWeekends(object sender, RoutedEventArgs e) => SetDays(day => day > 4);

    private void OnFormChanged(object sender, RoutedEventArgs e) => PaintDerived();

    private void OnDateChanged(CalendarDatePicker sender, CalendarDatePickerDateChangedEventArgs args) => PaintDerived();

    private void OnTimeChanged(TimePicker sender, TimePickerSelectedValueChangedEventArgs args) => PaintDerived();

    private void OnZoneChanged(object sender, SelectionChangedEventArgs e) => PaintDerived();

    // The count, the summary and the inline lock note are recomputed as the form changes; the
    // lock note shows when the schedule would already be running right now.
    private void PaintDerived()
    {
        // Skipped while code is filling controls; the code that set the flag calls it once
        // afterwards.
        if (painting)
        {
            return;
        }

        // A name longer than 40 characters is clamped back.
        if (ScheduleRules.NameLength(NameBox.Text) > 40)
        {
            // The clamped name is written under the painting flag so the write does not re-enter
            // this method through a change handler. The caret then moves to the end.
            painting = true;
            try
            {
                NameBox.Text = ScheduleRules.ClampName(NameBox.Text);
                NameBox.SelectionStart = NameBox.Text.Length;
            }
            finally
            {
                painting = false;
            }
        }

        // Read after any clamping, so everything derived below sees the stored name.
        ScheduleForm form = ReadForm();
        // Counter such as "12 / 40", formatted with the invariant culture.
        NameCount.Text = $"{ScheduleRules.NameLength(NameBox.Text).ToString(System.Globalization.CultureInfo.InvariantCulture)} / 40";
        DaysDesc.Text = CustomerCopy.SchDaysDesc(ScheduleTime.DaysText(form.Days));
        HoursSum.Text = ScheduleRules.Summary(form);
        // Live checking starts only after a failed save has shown errors, and it never scrolls the
        // view.
        if (errorsShown && Model is { } model)
        {
            ShowErrors(model.CheckSchedule(form), false);
        }

        bool warn = false;
        // For a locked form, a draft with the id "preview" is run at Now in the form's zone. The
        // note appears only if that draft would be active with a known end.
        if (form.Locked)
        {
            TimeZoneInfo zone = ScheduleRules.ZoneOf(form, null, view.Pc);
            ScheduleRun now = ScheduleTime.Run(ScheduleRules.ToDraft(form, "preview", zone, Now), zone, Now);
            if (now.Active && now.EndsAt is { } until)
            {
                LockNow.Message = CustomerCopy.SchLockNow(ScheduleTime.When(until, Now, view.Pc));
                warn = true;
            }
        }

        Open(LockNow, warn);
    }

    /// <summary>
    /// An async void event handler; SaveAsync catches the model's exceptions itself.
    /// </summary>
    private async void OnSave(object sender, RoutedEventArgs e) => await SaveAsync();

    private async Task SaveAsync()
    {
        // Without a model, Save does nothing and the button stays enabled.
        if (Model is not { } model)
        {
            return;
        }

        ScheduleForm form = ReadForm();
        // Disabled for the whole call and enabled again inside the UI callback.
        SaveButton.IsEnabled = false;
        // Stays null if the model call throws, which the callback below treats as the generic
        // failure.
        bool began = false;
        ScheduleOutcome? outcome = null;
        try
        {
            outcome = await model.SaveScheduleAsync(form, confirm, () => { began = true; Save?.Begin(); }, CancellationToken.None);
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            // Shown below as the generic write failure.
        }

        // A saved schedule closes and repaints the editor. An invalid one shows errors and scrolls
        // to them, and a refusal opens the tip at Save. Any other outcome only updates the
        // indicator.
        OnUi(() =>
        {
            SaveButton.IsEnabled = true;
            if (outcome is null)
            {
                EndSave(began, SaveOutcome.Failure("That change did not go through. The setting shown is what TalbeRia has now. Try again."));
                return;
            }

            EndSave(began, outcome.ForIndicator);
            switch (outcome.Kind)
            {
                case ScheduleOutcomeKind.Saved:
                    CloseEditor();
                    Paint(view);
                    break;
                case ScheduleOutcomeKind.Invalid:
                    ShowErrors(outcome.FieldErrors);
                    break;
                case ScheduleOutcomeKind.Refused when outcome.Refusal is { } refusal:
                    ShowRefusal(refusal, SaveButton);
                    break;
            }
        });
    }

    // The inline errors above Save. The view is brought to them only when a save attempt
    // produced them, never on the live check that reshows them as the user types.
    internal void ShowErrors(IReadOnlyList<string> sentences) => ShowErrors(
        sentences.Select(text => new ScheduleError(ScheduleRules.FieldOf(text), text)).ToArray());

    /// <summary>
    /// Also reached from the string overload, which tags each sentence with its field through
    /// ScheduleRules.FieldOf. errorsShown follows whether any error is present.
    /// </summary>
    internal void ShowErrors(IReadOnlyList<ScheduleError> errors, bool bringIntoView = true)
    {
        errorsShown = errors.Count > 0;
        ErrorList.Children.Clear();
        foreach (ScheduleError item in errors)
        {
            ErrorList.Children.Add(new TextBlock
            {
                Text = "• " + item.Text,
                Style = AgResources.Style("AgBody"),
                FontSize = 13,
                LineHeight = 19,
            });
        }

        FieldError(NameError, errors, ScheduleField.Name);
        FieldError(DaysError, errors, ScheduleField.Days);
        FieldError(DateError, errors, ScheduleField.Date);
        FieldError(HoursError, errors, ScheduleField.Hours);
        FieldError(AddsError, errors, ScheduleField.Adds);
        // The summary bar opens only when there are errors; passing an empty list closes it and
        // clears every field line.
        Open(Errors, errors.Count > 0);
        if (bringIntoView && errors.Count > 0)
        {
            Errors.StartBringIntoView();
        }
    }

    /// <summary>
    /// Also resets errorsShown, which stops the live rechecking in PaintDerived.
    /// </summary>
    private void ClearErrors() => ShowErrors([], bringIntoView: false);

    // Each problem also sits under the field it names.
    // The summary line above Save keeps every sentence for a screen reader.
    private static void FieldError(TextBlock box, IReadOnlyList<ScheduleError> errors, ScheduleField field)
    {
        // All sentences for the one field, joined with spaces. An empty result hides the line.
        string text = string.Join(' ', errors.Where(error => error.Field == field).Select(error => error.Text));
        box.Text = text;
        box.Visibility = text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    // The cannot-change-it-yet refusal, shown beside the control that asked. Its countdown
    // ticks through the page's own clock and drops the lead-in.
    private void ShowRefusal(ScheduleGuard guard, FrameworkElement anchor)
    {
        // Scrolls the anchor into view and then points the tip at it.
        anchor.StartBringIntoView();
        RefusalTip.Target = anchor;
        RefusalTip.Title = guard.Title;
        RefusalTip.Subtitle = guard.Body;
        // Drops any previous tip countdown, so an old refusal's end time stops updating.
        tipCountdown = null;
        RefusalTip.Content = null;
        // A chip is added only when the guard has an end time. It is created locked, with no timer
        // glyph and no lead-in text.
        if (guard.Ends is { } ends)
        {
            CountdownChip chip = new(true, null, "sch-refusal-ends");
            tipCountdown = new Countdown(chip, ends, withLead: false);
            RefusalTip.Content = chip;
        }

        RefusalTip.IsOpen = true;
        // Fills in the chip's text immediately instead of waiting for the next tick.
        Tick();
    }

    private void CollectCountdowns()
    {
        // Only cached cards that carry a countdown are collected.
        countdowns.Clear();
        foreach (CardParts parts in cards.Values)
        {
            if (parts.Countdown is { } countdown)
            {
                countdowns.Add(countdown);
            }
        }
    }

    private void Tick()
    {
        // Every chip updates against the same instant.
        DateTimeOffset now = Now;
        foreach (Countdown item in countdowns)
        {
            item.Update(now);
        }

        tipCountdown?.Update(now);
    }

    private sealed record CardParts(string Key, Card Card, Countdown? Countdown);

    // A countdown chip's text, rewritten only when it changes.
    private sealed class Countdown(CountdownChip chip, DateTimeOffset ends, bool withLead)
    {
        /// <summary>
        /// Remaining time in milliseconds, held at zero once the end has passed. For example, an
        /// end 90 s away passes 90000.
        /// </summary>
        public void Update(DateTimeOffset now)
        {
            // The lead-in wraps the time in the ends-in phrase; without it, the bare time remains.
            string left = CustomerCopy.Left((ulong)(ends > now ? (long)(ends - now).TotalMilliseconds : 0L));
            string text = withLead ? CustomerCopy.SchEndsIn(left) : left;
            // The text is written only when it has changed.
            if (chip.Text != text)
            {
                chip.Text = text;
            }
        }
    }

    // Lays its children out left to right, starting a new line when the row is full.
    private sealed class WrapRow : Panel
    {
        /// <summary>
        /// Gaps between items on a line and between lines.
        /// </summary>
        public double HorizontalSpacing { get; init; }

        public double VerticalSpacing { get; init; }

        protected override Windows.Foundation.Size MeasureOverride(Windows.Foundation.Size availableSize)
        {
            // Each child is measured against the full space. A new line starts when the next child
            // would pass the right edge, but the first child on a line never wraps, even if it is
            // wider.
            double x = 0;
            double top = 0;
            double lineHeight = 0;
            double widest = 0;
            foreach (UIElement child in Children)
            {
                child.Measure(availableSize);
                Windows.Foundation.Size size = child.DesiredSize;
                if (x > 0 && x + size.Width > availableSize.Width)
                {
                    top += lineHeight + VerticalSpacing;
                    x = 0;
                    lineHeight = 0;
                }

                x += size.Width + HorizontalSpacing;
                lineHeight = Math.Max(lineHeight, size.Height);
                // Tracks the widest line without its trailing spacing. For example, with an
                // available width of 100, spacing 6 and three 40 px items, the lines are 86 and 40
                // wide.
                widest = Math.Max(widest, x - HorizontalSpacing);
            }

            // Reports the widest line and the combined height of all lines.
            return new Windows.Foundation.Size(widest, top + lineHeight);
        }

        protected override Windows.Foundation.Size ArrangeOverride(Windows.Foundation.Size finalSize)
        {
            // Repeats Measure's break rule on the desired sizes, so the lines come out the same as
            // they were measured.
            double x = 0;
            double top = 0;
            double lineHeight = 0;
            foreach (UIElement child in Children)
            {
                Windows.Foundation.Size size = child.DesiredSize;
                // Uses finalSize rather than the available size, with the same "not first on the
                // line" condition.
                if (x > 0 && x + size.Width > finalSize.Width)
                {
                    top += lineHeight + VerticalSpacing;
                    x = 0;
                    lineHeight = 0;
                }

                child.Arrange(new Windows.Foundation.Rect(x, top, size.Width, size.Height));
                x += size.Width + HorizontalSpacing;
                lineHeight = Math.Max(lineHeight, size.Height);
            }

            // Claims the full final width and the stacked height of all lines.
            return new Windows.Foundation.Size(finalSize.Width, top + lineHeight);
        }
    }

    /// <summary>
    /// How a track's bars are drawn: plain, with a gold edge, or with the overlap fill.
    /// </summary>
    private enum BarKind
    {
        Adds = 0,
        Locked = 1,
        Both = 2,
    }

    /// <summary>
    /// A depth-first search of the visual tree under the parent. It returns the first element whose
    /// automation id matches, checking each child before its descendants, and null when nothing
    /// matches.
    /// </summary>
    private static FrameworkElement? FindById(DependencyObject parent, string id)
    {
        int count = VisualTreeHelper.GetChildrenCount(parent);
        for (int index = 0; index < count; index++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(parent, index);
            if (child is FrameworkElement element && AutomationProperties.GetAutomationId(element) == id)
            {
                return element;
            }

            // Searches the child's subtree before moving on to its next sibling.
            if (FindById(child, id) is { } found)
            {
                return found;
            }
        }

        return null;
    }
}
