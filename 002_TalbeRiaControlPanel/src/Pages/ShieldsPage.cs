/*
 * Builds a settings page for several shields and repaints it from a ShieldsView snapshot each time
 * Render runs. The constructor assembles the controls once, some from markup and some in code, and
 * wires their events. Render sets a painting flag while the Paint methods run, so the toggle and
 * number handlers skip values the page writes itself. Only user edits that differ from the
 * published view reach the PanelModel, through SendAsync or a call that returns a refusal string.
 * A refused change while the view is frozen opens RefusalTip beside the control that made it.
 * After painting, a requested scroll target is queued on the dispatcher and brought into view once
 * the page is loaded and measured.
 */
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace TalbeRia.ControlPanel.Pages;

/// <summary>The Shields page.</summary>
public sealed partial class ShieldsPage : PanelPageBase
{
    // Whether a proposal was showing at the last paint.
    private bool proposalShown;

    /// <summary>
    /// The arrow glyph sits at the end of the youth button, and the calendar glyph marks each
    /// platform's held tag.
    /// </summary>
    private const string GlyphArrow = "\uE72A";
    private const string GlyphCalendar = "\uE787";

    /// <summary>
    /// True while Render paints and while RestoreSwitch puts a switch back. Handlers that check it
    /// treat value changes made during that time as coming from the page, not the user.
    /// </summary>
    private bool painting;

    /// <summary>
    /// One bar sits above the Early Intent body and one above the distraction settings.
    /// PaintProposals fills each from its own entry in the view.
    /// </summary>
    private readonly ProposalBar earlyIntentProposal = new();
    private readonly ProposalBar distractionProposal = new();

    /// <summary>
    /// The only badge built with fixed text. PaintLocks never repaints it, so it shows on every
    /// render.
    /// </summary>
    private readonly LockBadge alwaysBadge =
        new("Always on", "The Pornography Shield cannot be turned off.", true, "porn-always");
    /// <summary>
    /// These badges start empty. On every render, PaintLocks gives each one its text and tip, or
    /// hides it.
    /// </summary>
    private readonly LockBadge earlyIntentOffBadge = new("", "", false, "ei-on-lock");
    private readonly LockBadge earlyIntentLoosenBadge = new("", "", false, "ei-line-lock");
    private readonly LockBadge earlyIntentGraceBadge = new("", "", false, "ei-grace-lock");
    /// <summary>
    /// Hidden in ComposeRows. PaintEarlyIntent shows it only when the view's strict chip text is
    /// non-empty.
    /// </summary>
    private readonly Tag earlyIntentStrictTag = new(string.Empty, TagTone.Plain, "\uE121", "ei-strict");
    private readonly LockBadge distractionLoosenBadge = new("", "", false, "di-line-lock");
    private readonly LockBadge graceBadge = new("", "", false, "di-grace-lock");
    private readonly LockBadge coolOffBadge = new("", "", false, "cool-on-lock");
    private readonly LockBadge coolLoosenBadge = new("", "", false, "cool-loosen-lock");
    private readonly LockBadge revealOffBadge = new("", "", false, "reveal-on-lock");
    private readonly LockBadge platformsBadge = new("", "", false, "plat-lock");

    /// <summary>
    /// The distraction section control. ComposeSection hosts it and moves DistractionSettings into
    /// it, and PaintLocks and PaintSection drive its card badge, categories badge and About panel.
    /// </summary>
    private readonly DistractionSection section = new(DistractionIds.Page);

    /// <summary>
    /// Built in code and placed beside their lock badges in the card action rows by
    /// ComposeCardActions.
    /// </summary>
    private readonly ToggleSwitch earlyIntentSwitch = new();
    private readonly ToggleSwitch coolSwitch = new();
    private readonly ToggleSwitch revealSwitch = new();

    /// <summary>
    /// Pieces of the youth card. ComposeYouth assembles them into a single button, and PaintYouth
    /// changes their colours and text from the view.
    /// </summary>
    private readonly Tag youthTag = new(string.Empty, TagTone.Ok, null, "sh-youth-tag");
    private readonly Button youthButton = new();
    private readonly Border youthCard = new();
    private readonly Border youthTile = new()
    {
        Width = 36,
        Height = 36,
        CornerRadius = new(8),
        BorderThickness = new(1),
        VerticalAlignment = VerticalAlignment.Top
    };
    private readonly FontIcon youthGlyph = AgResources.Icon("\uE716", 18, "AgMutedBrush");
    private readonly TextBlock youthLine = new()
    {
        Style = AgResources.Style("AgHelp"),
        TextWrapping = TextWrapping.Wrap
    };
    private readonly TextBlock youthButtonText = new()
    {
        Style = AgResources.Style("AgLabel"),
        Foreground = Brushes.Get("AgAccentInkBrush"),
        FontWeight = FontWeights.SemiBold,
        VerticalAlignment = VerticalAlignment.Center
    };

    /// <summary>
    /// Holds one item per platform box, in the order ShieldsView.From(new()) returns them.
    /// PaintPlatforms pairs them by index with the live view's boxes, so both lists must keep the
    /// same order.
    /// </summary>
    private readonly List<PlatformItem> platformItems = new();
    /// <summary>
    /// Below 640 pixels of width the platforms take 2 columns, and from 640 up they take 4. For
    /// example, 700 gives 4 columns and 500 gives 2.
    /// </summary>
    private readonly ColumnGrid platformsGrid = new()
    {
        ColumnSpacing = 16,
        RowSpacing = 4,
        ColumnsFor = width => width >= 640 ? 4 : 2
    };

    /// <summary>
    /// The close count runs from 2 to 10, the window from 1 to 30 minutes and the block from 1 to
    /// 120 minutes. The NumberBox enforces these bounds.
    /// </summary>
    private readonly NumberBox coolCount = CoolBox("cool-count", "Closes before a block", 2, 10);
    private readonly NumberBox coolWindow = CoolBox("cool-window", "Minutes the closes must fall within", 1, 30);
    private readonly NumberBox coolBlock = CoolBox("cool-block", "Minutes the block lasts", 1, 120);

    /// <summary>
    /// Starts as an empty view, so BadgeTipNow and the handlers have a value before the first
    /// Render. Each Render replaces it.
    /// </summary>
    private ShieldsView view = new();

    public ShieldsPage()
    {
        // Must run first, because every Compose method uses named elements from the markup.
        // ComposeProposals inserts the distraction proposal bar into DistractionSettings before
        // ComposeSection moves that panel, so the bar moves along with it.
        InitializeComponent();
        ComposeHeadings();
        ComposeCardActions();
        ComposeRows();
        ComposeProposals();
        ComposeCool();
        ComposeSection();
        ComposeYouth();
        ComposePlatforms();

        // The picker and the remove call are async. Run starts them from these synchronous event
        // handlers.
        ExcludedBody.AddClicked += anchor => Run(AddExcludedAppAsync(anchor));
        ExcludedBody.RemoveClicked += (anchor, app) => Run(RemoveExcludedAppAsync(anchor, app));

        RefusalTip.CloseButtonContent = "Close";
        // Both sliders label the thumb position with the same text function, so they read the same
        // for the same position.
        EarlyIntentSlider.ThumbText = Sensitivity.ValueTextAt;
        DistractionSlider.ThumbText = Sensitivity.ValueTextAt;
    }

    protected override void Attach(PanelModel model) => section.Attach(model);

    /// <summary>
    /// Closes the section's About panel when the user leaves the page, so it isn't still open on
    /// return.
    /// </summary>
    protected override void OnLeft() => section.About.SetOpen(false);

    protected override void Render(PanelViews views)
    {
        ArgumentNullException.ThrowIfNull(views);

        // DataContext points at the new view, so markup bindings follow each render.
        view = views.Shields;
        DataContext = view;

        // The finally block clears the flag even if a paint throws. Otherwise every later user
        // edit would be taken for painting and ignored.
        painting = true;
        try
        {
            PaintLocks();
            PaintEarlyIntent();
            PaintCoolOff();
            PaintSafeReveal();
            PaintSection();
            PaintSettings();
            PaintYouth();
            PaintPlatforms();
            PaintExcluded();
            PaintProposals();
        }
        finally { painting = false; }

        // Runs outside the painting block. It only queues the scroll, which happens later on the
        // dispatcher.
        ScrollToTarget();
    }

    /// <summary>
    /// Makes one Cool Off number box with inline spin buttons that step by 1. With
    /// InvalidInputOverwritten, input the box rejects is replaced by its last valid value.
    /// </summary>
    private static NumberBox CoolBox(string id, string name, double minimum, double maximum)
    {
        var box = new NumberBox
        {
            Minimum = minimum,
            Maximum = maximum,
            SmallChange = 1,
            LargeChange = 1,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline,
            ValidationMode = NumberBoxValidationMode.InvalidInputOverwritten,
            VerticalAlignment = VerticalAlignment.Center
        };
        NumberBoxes.SetDigits(box, NumberBoxes.DigitsOf(maximum));

        // The automation id finds the box in automation, and the name is what screen readers
        // announce, because there is no visible label.
        AutomationProperties.SetAutomationId(box, id);
        AutomationProperties.SetName(box, name);

        return box;
    }

    // ----- Composition -----

    private void ComposeHeadings()
    {
        // ToUpperInvariant keeps the result the same whatever the user's culture.
        SectionSexual.Text = "Sexual content".ToUpperInvariant();
        SectionDistraction.Text = "Distraction".ToUpperInvariant();
        SectionYouth.Text = "Youth".ToUpperInvariant();
        SectionExtra.Text = "Extra boundaries".ToUpperInvariant();
        SectionExceptions.Text = "Exceptions".ToUpperInvariant();

        // Each heading is marked as level 2, so screen reader users can jump between the page's
        // sections.
        foreach (var heading in new[]
        {
            SectionSexual, SectionDistraction, SectionYouth, SectionExtra, SectionExceptions
        })
            AutomationProperties.SetHeadingLevel(heading, AutomationHeadingLevel.Level2);
    }

    private void ComposeCardActions()
    {
        // The pornography card gets the fixed badge and no switch.
        PornCard.Action = alwaysBadge;

        // The remaining cards each get a row with a lock badge followed by a switch.
        ConfigureSwitch(earlyIntentSwitch, "ei-on", "Early Intent Shield", OnEarlyIntentToggled);
        EarlyIntentCard.Action = Row(earlyIntentOffBadge, earlyIntentSwitch);

        ConfigureSwitch(coolSwitch, "cool-on", "Cool Off", OnCoolToggled);
        CoolCard.Action = Row(coolOffBadge, coolSwitch);

        ConfigureSwitch(revealSwitch, "reveal-on", "Safe Reveal", OnRevealToggled);
        RevealCard.Action = Row(revealOffBadge, revealSwitch);

        PlatformCard.Action = platformsBadge;
    }

    private void ComposeYouth()
    {
        youthButton.Style = AgResources.Style("AgRowButtonStyle");
        youthButton.MinHeight = 76;
        youthButton.Padding = new(20, 18, 20, 18);
        // A direct cast from the resource dictionary, so this throws if AgCardRadius is missing or
        // isn't a CornerRadius.
        youthButton.CornerRadius = (CornerRadius)Application.Current.Resources["AgCardRadius"];
        AutomationProperties.SetAutomationId(youthButton, "sh-youth-open");
        youthButton.Click += OnYouthOpen;

        youthTile.Child = youthGlyph;
        youthGlyph.HorizontalAlignment = HorizontalAlignment.Center;

        var title = new TextBlock
        {
            Text = "Youth Shields",
            Style = AgResources.Style("AgCardTitle"),
            VerticalAlignment = VerticalAlignment.Center
        };
        var heading = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10
        };
        heading.Children.Add(title);
        heading.Children.Add(youthTag);

        // Its own paragraph, on its own line, below the title and the tag.
        var tagline = new TextBlock
        {
            Text = "For a child's account. You write what they should be doing; "
                 + "anything else closes.",
            Style = AgResources.Style("AgBody"),
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = (double)Application.Current.Resources["AgHelpMaxWidth"],
            HorizontalAlignment = HorizontalAlignment.Left
        };

        var text = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Top };
        text.Children.Add(heading);
        text.Children.Add(tagline);
        text.Children.Add(youthLine);

        AutomationProperties.SetAutomationId(youthLine, "sh-youth-line");

        var open = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Top
        };
        open.Children.Add(youthButtonText);
        open.Children.Add(AgResources.Icon(GlyphArrow, 16, "AgAccentInkBrush"));

        // The tile and the "open" text take their natural width, and the middle text column takes
        // the rest and wraps.
        var row = new Grid { ColumnSpacing = 14 };
        row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        row.Children.Add(youthTile);
        Grid.SetColumn(text, 1);
        row.Children.Add(text);
        Grid.SetColumn(open, 2);
        row.Children.Add(open);

        youthButton.Content = row;

        // What is drawn on the button is read once, as the button's own name and help
        // text, set in PaintYouth.
        foreach (var drawn in new FrameworkElement[]
            { youthTile, youthGlyph, title, heading, tagline, text, youthLine,
              youthButtonText, open, row })
            AutomationProperties.SetAccessibilityView(drawn, AccessibilityView.Raw);

        // The tag is hidden from screen readers for the same reason as the elements above.
        youthTag.HideFromReaders();

        // The padding is zero because the button inside carries the padding. The card only draws
        // the frame.
        youthCard.Style = AgResources.Style("AgCard");
        youthCard.Padding = new(0);
        youthCard.Child = youthButton;
        AutomationProperties.SetAutomationId(youthCard, "card-youth");

        YouthHost.Content = youthCard;
    }

    /// <summary>
    /// Puts two elements side by side, centred vertically. ComposeCardActions uses it to pair a
    /// badge with a switch.
    /// </summary>
    private static StackPanel Row(UIElement first, UIElement second, double spacing = 10)
        => new()
        {
            Orientation = Orientation.Horizontal,
            Spacing = spacing,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { first, second }
        };

    /// <summary>
    /// Setting MinWidth to 0 removes the ToggleSwitch template's default minimum width, so the
    /// switch fits beside its badge in a card header. The id and name give the switch its
    /// automation identity.
    /// </summary>
    private static void ConfigureSwitch(
        ToggleSwitch toggle, string id, string name, RoutedEventHandler toggled)
    {
        toggle.MinWidth = 0;
        toggle.VerticalAlignment = VerticalAlignment.Center;
        toggle.OnContent = "On";
        toggle.OffContent = "Off";
        AutomationProperties.SetAutomationId(toggle, id);
        AutomationProperties.SetName(toggle, name);
        toggle.Toggled += toggled;
    }

    /// <summary>
    /// Gives the slider and grace rows their lock badges. The strict tag starts hidden until
    /// PaintEarlyIntent has chip text for it.
    /// </summary>
    private void ComposeRows()
    {
        EarlyIntentSlider.Badge = earlyIntentLoosenBadge;
        EarlyIntentGrace.Badge = earlyIntentGraceBadge;
        EarlyIntentGrace.AccessibleName = "Grace period for the Early Intent Shield";
        EarlyIntentCard.Tags = earlyIntentStrictTag;
        earlyIntentStrictTag.Visibility = Visibility.Collapsed;

        DistractionSlider.Badge = distractionLoosenBadge;

        // The help text passed here describes the grace countdown. OnGraceChanged enforces the 0
        // to 60 second range for the value.
        GraceText.Show(
            "Grace period",
            "How long the shield counts down before the page closes. Leave in time and "
            + "nothing closes. Each countdown makes the next one shorter, down to 5 seconds. "
            + "It grows back a step for every 3 minutes without one.",
            graceBadge, "di-grace");
        AutomationProperties.SetAutomationId(GraceRow, "di-grace-row");
    }

    /// <summary>
    /// Apply sends the proposal and anchors any refusal on the slider it concerns. Keep only asks
    /// the model to drop the proposal. Insert(0) puts each bar above the controls it speaks about.
    /// </summary>
    private void ComposeProposals()
    {
        earlyIntentProposal.Apply.Click += (_, _) => Run(ApplyProposalAsync(EarlyIntentSlider));
        distractionProposal.Apply.Click += (_, _) => Run(ApplyProposalAsync(DistractionSlider));

        earlyIntentProposal.Keep.Click += (_, _) => Model?.DropProposal();
        distractionProposal.Keep.Click += (_, _) => Model?.DropProposal();

        EarlyIntentBody.Children.Insert(0, earlyIntentProposal.Bar);
        DistractionSettings.Children.Insert(0, distractionProposal.Bar);
    }

    /// <summary>Builds an InfoBar once and hosts it above the control it speaks about.</summary>
    private sealed class ProposalBar
    {
        /// <summary>
        /// The Apply and Keep buttons go in the bar's Content, not its ActionButton. This lets Show
        /// remove both at once by clearing Content.
        /// </summary>
        public ProposalBar()
        {
            Apply = new() { Style = AgResources.ButtonStyle(AgButtonKind.Secondary) };
            Keep = new();
            AutomationProperties.SetAutomationId(Apply, "sh-proposed-apply");
            AutomationProperties.SetAutomationId(Keep, "sh-proposed-keep");

            Actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Margin = AgResources.InfoBarContentMargin,
                Children = { Apply, Keep }
            };

            // The bar starts closed and collapsed, and can't be closed by the user. Only Show
            // opens it.
            Bar = new()
            {
                IsOpen = false,
                IsClosable = false,
                Severity = InfoBarSeverity.Informational,
                ActionButton = null,
                Visibility = Visibility.Collapsed
            };
            AutomationProperties.SetAutomationId(Bar, "sh-proposed");
        }

        public InfoBar Bar { get; }

        public Button Apply { get; }

        public HyperlinkButton Keep { get; }

        private StackPanel Actions { get; }

        /// <summary>
        /// A null view hides the bar by both collapsing and closing it, so it takes no space. A
        /// Done view turns the bar green and removes Apply and Keep, so only the message remains.
        /// The screen reader name joins the title and body.
        /// </summary>
        public void Show(ProposalView? view)
        {
            Bar.Visibility = view is null ? Visibility.Collapsed : Visibility.Visible;
            Bar.IsOpen = view is not null;

            if (view is null) return;

            Bar.Title = view.Title;
            Bar.Message = view.Body;
            AutomationProperties.SetName(Bar, view.Title + " " + view.Body);
            Bar.Severity = view.Done ? InfoBarSeverity.Success : InfoBarSeverity.Informational;
            Bar.Content = view.Done ? null : Actions;

            Apply.Content = view.ApplyText;
            Keep.Content = view.KeepText;
        }
    }

    /// <summary>
    /// The model returns a refusal string, and an empty string raises nothing here. A refusal is
    /// shown at the slider only when the view is frozen.
    /// </summary>
    private async Task ApplyProposalAsync(FrameworkElement anchor)
    {
        var model = Model;
        if (model is null) return;

        var refusal = await model.ApplyProposalAsync(CancellationToken.None);

        if (refusal.Length > 0 && view.Lock == ShieldsLock.Frozen) ShowRefusal(anchor);
    }

    /// <summary>
    /// Scrolls only when proposals go from none to some, not on every render that still shows one.
    /// If both are present, the Early Intent card is brought into view. If only the distraction
    /// proposal is present, the section card is.
    /// </summary>
    private void PaintProposals()
    {
        earlyIntentProposal.Show(view.EarlyIntentProposal);
        distractionProposal.Show(view.DistractionProposal);

        var showing = view.EarlyIntentProposal is not null ||
                      view.DistractionProposal is not null;

        if (showing && !proposalShown)
            (view.EarlyIntentProposal is not null ? EarlyIntentCard : section.Card)
                .StartBringIntoView();

        proposalShown = showing;
    }

    /// <summary>
    /// The three boxes sit inside a sentence in a wrap panel, so the sentence reflows on narrow
    /// widths. All three share one change handler.
    /// </summary>
    private void ComposeCool()
    {
        coolLoosenBadge.Margin = new(8, 0, 0, 0);

        // Reads as "After [count] closes within [window] minutes, block that site or app for
        // [block] minutes.", with the loosen badge at the end.
        CoolSentence.Children.Add(Wrapped(
            8, 8,
            Word("After"), coolCount,
            Word("closes within"), coolWindow,
            Word("minutes, block that site or app for"), coolBlock,
            Word("minutes."), coolLoosenBadge));

        foreach (var number in new[] { coolCount, coolWindow, coolBlock })
            number.ValueChanged += OnCoolNumberChanged;
    }

    private static WrapPanel Wrapped(double columnSpacing, double rowSpacing, params UIElement[] items)
    {
        var panel = new WrapPanel { ColumnSpacing = columnSpacing, RowSpacing = rowSpacing };
        foreach (var item in items) panel.Children.Add(item);
        return panel;
    }

    /// <summary>
    /// Gives each phrase at least 32 pixels of height, with the text centred vertically, so it sits
    /// level with the neighbouring number boxes. NoWrap keeps each phrase whole, and the panel
    /// wraps only between items.
    /// </summary>
    private static Grid Word(string text)
        => new()
        {
            MinHeight = 32,
            Children =
            {
                new TextBlock
                {
                    Text = text,
                    Style = AgResources.Style("AgBody"),
                    Foreground = Brushes.Get("AgTextStrongBrush"),
                    VerticalAlignment = VerticalAlignment.Center,
                    TextWrapping = TextWrapping.NoWrap
                }
            }
        };

    /// <summary>
    /// DistractionSettings is removed from Staging before being added to the section. A XAML
    /// element can have only one parent, so adding it while still in Staging would throw.
    /// </summary>
    private void ComposeSection()
    {
        DistractionHost.Content = section;

        section.WayChosen += OnWayChosen;
        section.CategoryToggled += OnCategoryToggled;
        section.CategoriesOpenChanged += OnCategoriesOpenChanged;

        Staging.Children.Remove(DistractionSettings);
        section.SettingsHost.Children.Add(DistractionSettings);
    }

    /// <summary>
    /// The list of platforms comes from a view built from a default input, so the items are made
    /// once and never added or removed. Click is used instead of Checked, so the IsChecked changes
    /// in PlatformItem.Show send nothing.
    /// </summary>
    private void ComposePlatforms()
    {
        var boxes = ShieldsView.From(new()).PlatformBoxes;

        foreach (var box in boxes)
        {
            var item = new PlatformItem(box);
            item.Box.Click += OnPlatformClicked;
            platformItems.Add(item);
        }

        foreach (var item in platformItems) platformsGrid.Children.Add(item);
        PlatformGrid.Children.Add(platformsGrid);
    }

    // ----- Settings and locks -----
    //
    // The painting flag keeps painting the switches from also saving them.

    // Worked out when something is drawn with it, from the time left on the freeze.
    private string BadgeTipNow()
    {
        // Now is read once, so the deadline and the "when" text use the same instant. For example,
        // 90000 ms left gives now plus 90 seconds. When the view is frozen but has no remaining
        // time, the tip is empty.
        var now = DateTimeOffset.Now;

        var frozenTip = view.FreezeRemainingMs is { } remaining
            ? CustomerCopy.ShieldsBadgeFrozenTip(
                CustomerCopy.ShieldsWhen(now.AddMilliseconds(remaining), now))
            : string.Empty;

        return view.Lock == ShieldsLock.Frozen ? frozenTip : view.BadgeTip;
    }

    /// <summary>
    /// A badge shows only when the view shows badges and the change would go in the guarded
    /// direction. The off badges show only while their shield is on. The grace badge shows only
    /// while Early Intent grace is off. The loosen badges show whenever badges are shown.
    /// </summary>
    private void PaintLocks()
    {
        var tip = BadgeTipNow();
        var frozen = view.ShowBadges;

        Lock(earlyIntentOffBadge, "To turn off", tip, frozen && view.EarlyIntent);
        Lock(earlyIntentLoosenBadge, "To loosen", tip, frozen);
        Lock(earlyIntentGraceBadge, "To turn on", tip, frozen && !view.EarlyIntentGrace);

        // The section's badge text comes from the view. An empty string hides it even when badges
        // are shown.
        Lock(section.CardBadge, view.Way.Badge, tip, frozen && view.Way.Badge.Length > 0);
        Lock(section.CategoriesBadge, view.Way.CategoriesBadge, tip,
             frozen && view.Way.CategoriesBadge.Length > 0);
        Lock(distractionLoosenBadge, "To loosen", tip, frozen);
        Lock(graceBadge, "To lengthen", tip, frozen);

        Lock(coolOffBadge, "To turn off", tip, frozen && view.CoolOff);
        Lock(coolLoosenBadge, "To loosen", tip, frozen);
        Lock(revealOffBadge, "To turn off", tip, frozen && view.Reveal);
        Lock(platformsBadge, "To untick", tip, frozen);

        // Closing the bar here counts as a programmatic close, which OnFirstRunClosed ignores.
        FirstRunBar.IsOpen = view.ShowFirstRun;
    }

    /// <summary>
    /// When shown, the badge reads "Frozen" if the view is frozen and the given direction
    /// otherwise. When not shown, null is passed. For example, if badges are shown and the view
    /// isn't frozen, direction "To loosen" gives "To loosen"; if frozen, it gives "Frozen".
    /// </summary>
    private void Lock(LockBadge badge, string direction, string tip, bool show)
        => badge.Apply(show ? (view.Lock == ShieldsLock.Frozen ? "Frozen" : direction) : null, tip);

    /// <summary>
    /// The switch is only set when it differs from the view, so no Toggled event fires for an
    /// unchanged value. The body hides while the shield is off.
    /// </summary>
    private void PaintEarlyIntent()
    {
        EarlyIntentCard.IconOn = view.EarlyIntent;
        EarlyIntentCard.Description = view.EarlyIntentDescription;

        if (earlyIntentSwitch.IsOn != view.EarlyIntent)
            earlyIntentSwitch.IsOn = view.EarlyIntent;

        EarlyIntentBody.Visibility = view.EarlyIntent ? Visibility.Visible : Visibility.Collapsed;

        PaintSensitivity(EarlyIntentSlider, EarlyIntentExplain,
                         EarlyIntentRecommended, view.EarlyIntentLine);

        // Set without comparing first. OnEarlyIntentGrace ignores changes while painting.
        EarlyIntentGrace.IsOn = view.EarlyIntentGrace;

        var chip = view.EarlyIntentStrictChip;
        earlyIntentStrictTag.Text = chip;
        earlyIntentStrictTag.Visibility = chip.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Shared by both sliders. The default position, current position, text, explanation and the
    /// visibility of the recommended link all come from one SensitivityView.
    /// </summary>
    private static void PaintSensitivity(SliderRow slider, TextBlock explain,
        HyperlinkButton recommended, SensitivityView line)
    {
        slider.DefaultValue = line.DefaultPosition;
        slider.Value = line.Position;
        slider.ValueText = line.ValueText;

        explain.Text = line.Explain;
        recommended.Content = line.RecommendedText;
        recommended.Visibility = line.ShowRecommended ? Visibility.Visible : Visibility.Collapsed;

        AutomationProperties.SetName(slider, line.AccessibleName);
        AutomationProperties.SetName(recommended, line.RecommendedText);
    }

    /// <summary>
    /// The section's About panel gets "To add" while badges are shown, "Frozen" while frozen, and
    /// null otherwise.
    /// </summary>
    private void PaintSection()
    {
        section.Show(view.Way);

        var badge = view.ShowBadges ? (view.Lock == ShieldsLock.Frozen ? "Frozen" : "To add") : null;
        section.About.ApplyLock(badge, BadgeTipNow());
    }

    /// <summary>
    /// The grace box is written only when its value differs. SameNumber treats two empty (NaN)
    /// values as equal.
    /// </summary>
    private void PaintSettings()
    {
        PaintSensitivity(DistractionSlider, DistractionExplain,
                         DistractionRecommended, view.DistractionLine);

        if (!SameNumber(GraceBox.Value, view.GraceSeconds))
            GraceBox.Value = view.GraceSeconds;
    }

    /// <summary>
    /// When armed, the youth tile and glyph use the accent brushes and the tag shows. Otherwise
    /// they use muted brushes and the tag is collapsed. The button's screen reader name and help
    /// text come from the view, because its drawn parts are hidden from readers.
    /// </summary>
    private void PaintYouth()
    {
        youthTile.Background = Brushes.Get("AgRaisedBrush");
        youthTile.BorderBrush = Brushes.Get(view.YouthArmed ? "AgAccentLineBrush" : "AgLineBrush");
        youthGlyph.Foreground = Brushes.Get(view.YouthArmed ? "AgAccentInkBrush" : "AgMutedBrush");

        youthTag.Visibility = view.YouthArmed ? Visibility.Visible : Visibility.Collapsed;
        youthTag.Text = view.YouthTag;

        youthButtonText.Text = view.YouthButton;
        youthLine.Text = view.YouthLine;

        AutomationProperties.SetName(youthButton, view.YouthName);
        AutomationProperties.SetHelpText(youthButton, view.YouthLine);
    }

    /// <summary>
    /// The body and the off line are mutually exclusive: the body shows while Cool Off is on, and
    /// the off line shows while it is off.
    /// </summary>
    private void PaintCoolOff()
    {
        CoolCard.IconOn = view.CoolOff;

        if (coolSwitch.IsOn != view.CoolOff) coolSwitch.IsOn = view.CoolOff;

        CoolBody.Visibility = view.CoolOff ? Visibility.Visible : Visibility.Collapsed;
        CoolOffLine.Visibility = view.CoolOff ? Visibility.Collapsed : Visibility.Visible;
        CoolOffLine.Text = view.CoolOffOffLine;

        // Written while painting, so OnCoolNumberChanged returns at once and these writes send
        // nothing.
        SetNumber(coolCount, view.CoolCount);
        SetNumber(coolWindow, view.CoolWindowMinutes);
        SetNumber(coolBlock, view.CoolBlockMinutes);
    }

    private void PaintSafeReveal()
    {
        RevealCard.IconOn = view.Reveal;

        if (revealSwitch.IsOn != view.Reveal) revealSwitch.IsOn = view.Reveal;

        RevealOffLine.Visibility = view.Reveal ? Visibility.Collapsed : Visibility.Visible;
        RevealOffLine.Text = view.RevealOffLine;
    }

    /// <summary>
    /// Skips the write when the value is already the same, including when both are NaN.
    /// </summary>
    private static void SetNumber(NumberBox box, double value)
    {
        if (!SameNumber(box.Value, value)) box.Value = value;
    }

    /// <summary>
    /// The loop stops at the shorter list, so a view with more or fewer boxes than items paints the
    /// common part and doesn't throw.
    /// </summary>
    private void PaintPlatforms()
    {
        PlatformCard.IconOn = view.PlatformsTileOn;

        for (var index = 0; index < platformItems.Count && index < view.PlatformBoxes.Count; index++)
            platformItems[index].Show(view.PlatformBoxes[index]);

        // The held line collapses when the view gives null for it.
        PlatformsHeldLine.Text = view.PlatformsHeldLine ?? string.Empty;
        PlatformsHeldLine.Visibility = view.PlatformsHeldLine is null
            ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>One platform's checkbox, with its held tag in the cell beside it.</summary>
    private sealed class PlatformItem : WrapPanel
    {
        /// <summary>
        /// Shows who holds the platform, next to the checkbox.
        /// </summary>
        private readonly Tag held;

        public PlatformItem(PlatformBox platform)
        {
            ColumnSpacing = 8;

            held = new(string.Empty, TagTone.Plain, GlyphCalendar,
                       platform.Id + "-held") { Visibility = Visibility.Collapsed };

            // The PlatformId stored in Tag is how OnPlatformClicked tells which platform was
            // clicked.
            Box = new()
            {
                Tag = platform.Platform,
                Content = platform.Name,
                MinWidth = 0,
                MinHeight = 40,
                Padding = new(8, 0, 6, 0)
            };

            AutomationProperties.SetAutomationId(Box, platform.Id);

            Children.Add(Box);
            Children.Add(held);
        }

        public CheckBox Box { get; }

        public void Show(PlatformBox platform)
        {
            // A held platform's checkbox is disabled and shows its held tag. Its checked state is
            // still painted from the view.
            Box.IsEnabled = !platform.Held;

            held.Visibility = platform.Held ? Visibility.Visible : Visibility.Collapsed;
            held.Text = platform.HeldBy ?? string.Empty;

            if ((Box.IsChecked == true) != platform.On) Box.IsChecked = platform.On;
        }
    }

    /// <summary>
    /// Uses the same badge rule as PaintSection: "To add", "Frozen" when frozen, or null.
    /// </summary>
    private void PaintExcluded()
    {
        var badge = view.ShowBadges ? (view.Lock == ShieldsLock.Frozen ? "Frozen" : "To add") : null;
        ExcludedBody.Show(view, badge, BadgeTipNow());
    }

    /// <summary>
    /// Counts two NaN values (empty boxes) as the same number, which == would not.
    /// </summary>
    private static bool SameNumber(double left, double right)
        => left.Equals(right) || (double.IsNaN(left) && double.IsNaN(right));

    /// <summary>
    /// Returns without doing anything when there is no model or no XamlRoot, because the picker
    /// needs a root to show its dialog in. Any earlier failure text is cleared first, and the
    /// picker gets the apps already listed. A null pick means the user chose nothing.
    /// </summary>
    private async Task AddExcludedAppAsync(FrameworkElement anchor)
    {
        var model = Model;
        if (model is null || XamlRoot is not { } xamlRoot) return;

        ExcludedBody.ShowFailure(null);

        var picked = await ExcludedPicker.PickAsync(
            xamlRoot, view.ExcludedRows.Select(row => row.App).ToList(),
            model.NamePlatformsAsync);
        if (picked is null) return;

        // Read from disk here; an app that can no longer be found is refused before
        // anything is sent.
        var app = ExcludedAppsView.Claim(picked.Name, picked.Path,
                                         ExcludedAppsView.Read(picked.Path));

        // Claim returned null for the picked name, path and what was read from disk. The user sees
        // a message and nothing is sent.
        if (app is null)
        {
            ExcludedBody.ShowFailure("That app isn't installed as it was picked. Pick it again.");
            return;
        }

        await SendAsync(anchor, model.AddExcludedAppAsync(app, ConfirmDialog.For(this),
                                                          CancellationToken.None));

        // After the save, the failure line shows the model's refusal text for excluded apps.
        ExcludedBody.ShowFailure(model.ExcludedRefusalText());
    }

    /// <summary>
    /// Clears any earlier failure, then sends the removal. A refusal on a frozen view is shown by
    /// SendAsync.
    /// </summary>
    private async Task RemoveExcludedAppAsync(FrameworkElement anchor, ExcludedApp app)
    {
        var model = Model;
        if (model is null) return;

        ExcludedBody.ShowFailure(null);
        await SendAsync(anchor, model.RemoveExcludedAppAsync(app, CancellationToken.None));
    }

    // ----- Going to a target on this page -----
    //
    // The bringing-into-view waits until the page is shown and laid out.

    private string handledTarget = string.Empty;

    /// <summary>
    /// Waits while ShowPages is false and leaves handledTarget unchanged, so a later render can
    /// still queue the target. The scroll is queued at low priority, so normal priority work
    /// already waiting runs first.
    /// </summary>
    private void ScrollToTarget()
    {
        var target = view.ScrollTarget;

        if (target.Length == 0)
        {
            handledTarget = string.Empty;
            return;
        }

        if (target == handledTarget || !view.ShowPages) return;

        handledTarget = target;

        DispatcherQueue.TryEnqueue(
            Microsoft.UI.Dispatching.DispatcherQueuePriority.Low,
            () => ScrollTo(target));
    }

    /// <summary>
    /// An unknown target finds no card and does nothing.
    /// </summary>
    private void ScrollTo(string target)
    {
        var card = CardOf(target);
        if (card is null) return;

        if (!IsLoaded || card.ActualHeight <= 0)
        {
            // Not laid out yet, and a scroll to an element with nothing measured scrolls
            // nowhere.
            RoutedEventHandler retry = null!;
            // The handler removes itself first, so it runs once. It scrolls only if this target is
            // still the one handled, so a newer target wins. The null! start value is needed
            // because the lambda refers to its own variable.
            retry = (_, _) =>
            {
                Loaded -= retry;
                if (target == handledTarget) ScrollTo(target);
            };
            Loaded += retry;
            return;
        }

        // Brought to the top edge, with some room left showing above the card.
        card.StartBringIntoView(new BringIntoViewOptions
        {
            AnimationDesired = false,
            VerticalAlignmentRatio = 0,
            TargetRect = new Rect(0, -16, card.ActualWidth, card.ActualHeight + 16)
        });

        // After the scroll, focus moves to the card's first control. The pornography card has
        // none, so focus stays where it was.
        FirstControlOf(target)?.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Maps target ids to elements. "ei-grace" maps to the grace row inside the Early Intent card,
    /// not to a card.
    /// </summary>
    private FrameworkElement? CardOf(string target) => target switch
    {
        "card-porn" => PornCard,
        "card-ei" => EarlyIntentCard,
        "ei-grace" => EarlyIntentGrace,
        "card-cool" => CoolCard,
        "card-reveal" => RevealCard,
        "card-di" => section.Card,
        "card-youth" => youthCard,
        "card-plat" => PlatformCard,
        "card-excluded" => ExcludedCard,
        _ => null
    };

    /// <summary>
    /// For platforms, this is the first enabled checkbox. If every platform is held, it is null and
    /// nothing gets focus.
    /// </summary>
    private Control? FirstControlOf(string target) => target switch
    {
        "card-ei" => earlyIntentSwitch,
        "ei-grace" => EarlyIntentGrace,
        "card-cool" => coolSwitch,
        "card-reveal" => revealSwitch,
        "card-di" => section.FirstControl as Control,
        "card-youth" => youthButton,
        "card-plat" => platformItems.FirstOrDefault(item => item.Box.IsEnabled)?.Box,
        "card-excluded" => ExcludedBody.AddButton as Control,
        _ => null
    };

    // ----- Handlers -----

    private void OnFirstRunClosed(InfoBar sender, InfoBarClosedEventArgs args)
    {
        // Only the close button dismisses the first-run bar for good. Closes made by PaintLocks
        // setting IsOpen have a different reason and are ignored.
        if (args.Reason == InfoBarCloseReason.CloseButton)
            Model?.DismissFirstRun(PanelPage.Shields);
    }

    /// <summary>
    /// Opening the youth card asks the model to switch to the Youth page. This page does nothing
    /// more itself.
    /// </summary>
    private void OnYouthOpen(object sender, RoutedEventArgs e) => Model?.Select(PanelPage.Youth);

    private void OnEarlyIntentToggled(object sender, RoutedEventArgs e)
    {
        // Sends only a user move that differs from the published state. Writes made while
        // painting, and switches already matching the view, are ignored.
        if (!painting && earlyIntentSwitch.IsOn != view.EarlyIntent)
            Run(SetShieldAsync(earlyIntentSwitch, ShieldId.EarlyIntent, earlyIntentSwitch.IsOn));
    }

    private void OnWayChosen(object? sender, DistractionMode way)
    {
        // A null plan from DistractionPlan counts as not protected. The chosen way's segment
        // becomes the anchor for any refusal.
        var protectedChange = DistractionPlan.ForWay(view.Way.State, way)?.Protected == true;

        Run(SendWayAsync(section.SegmentOf(way), protectedChange,
                         model => model.ChooseWayAsync(way, ConfirmDialog.For(this),
                                                       CancellationToken.None)));
    }

    private void OnCategoryToggled(object? sender, (ScopeId Id, bool On) change)
    {
        // Same rule as OnWayChosen, for one category. The category's switch is the anchor.
        var protectedChange = DistractionPlan.ForCategory(view.Way.State, change.Id,
                                                          change.On)?.Protected == true;

        Run(SendWayAsync(section.SwitchOf(change.Id), protectedChange,
                         model => model.ToggleCategoryAsync(change.Id, change.On,
                                                            ConfirmDialog.For(this),
                                                            CancellationToken.None)));
    }

    private void OnCategoriesOpenChanged(object? sender, bool open) => Model?.SetCategoriesOpen(open);

    /// <summary>
    /// Used by both way and category changes. The model is checked before Restore, so a missing
    /// model leaves the section untouched.
    /// </summary>
    private async Task SendWayAsync(
        FrameworkElement anchor,
        bool protectedChange,
        Func<PanelModel, Task<SaveResult>> send)
    {
        var model = Model;
        if (model is null) return;

        // A protected change puts the section back before it is sent.
        if (protectedChange) section.Restore();

        await SendAsync(anchor, send(model));
    }

    /// <summary>
    /// Same rule as OnEarlyIntentToggled, compared against the published Cool Off state.
    /// </summary>
    private void OnCoolToggled(object sender, RoutedEventArgs e)
    {
        if (!painting && coolSwitch.IsOn != view.CoolOff)
            Run(SetCoolAsync(coolSwitch, coolSwitch.IsOn));
    }

    /// <summary>
    /// Same rule, compared against the published Safe Reveal state.
    /// </summary>
    private void OnRevealToggled(object sender, RoutedEventArgs e)
    {
        if (!painting && revealSwitch.IsOn != view.Reveal)
            Run(SetRevealAsync(revealSwitch, revealSwitch.IsOn));
    }

    private void OnCoolNumberChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
    {
        // Edits are ignored while Cool Off is off, because the numbers are only sent with Cool Off
        // on.
        if (painting || !view.CoolOff) return;

        // Cleared mid-edit. Restored from what is published, and no save.
        if (double.IsNaN(args.NewValue))
        {
            SetNumber(sender, sender == coolCount ? view.CoolCount
                                   : sender == coolWindow ? view.CoolWindowMinutes
                                   : view.CoolBlockMinutes);
            return;
        }

        // All three values are read together and compared as one tuple with the published ones. A
        // change that lands back on the published values sends nothing.
        var (count, window, block) = (coolCount.Value, coolWindow.Value, coolBlock.Value);
        if ((view.CoolCount, view.CoolWindowMinutes, view.CoolBlockMinutes)
            == (count, window, block)) return;

        // The three values are always sent together, with Cool Off on. The int casts drop any
        // fraction, for example 2.7 becomes 2. With no model, SendAsync receives null and returns.
        Run(SendAsync(sender, Model?.ApplyCoolOffAsync(true, (int)count, (int)window, (int)block,
                                                       CancellationToken.None)));
    }

    private void OnPlatformClicked(object sender, RoutedEventArgs e)
    {
        // Ignores senders that aren't a checkbox carrying a PlatformId in Tag.
        if (sender is not CheckBox { Tag: PlatformId platform }) return;

        var item = view.PlatformBoxes.FirstOrDefault(item => item.Platform == platform);
        var on = ((CheckBox)sender).IsChecked == true;

        // Nothing is sent for an unknown platform, a held one, or a click that leaves it matching
        // the view.
        if (item is null || item.Held || on == item.On) return;

        Run(SendAsync(((CheckBox)sender), Model?.SetPlatformAsync(platform, on, CancellationToken.None)));
    }

    private void OnEarlyIntentGrace(object? sender, bool on)
    {
        // Sends only a user change that differs from the published grace setting.
        if (!painting && on != view.EarlyIntentGrace)
            Run(SendAsync(EarlyIntentGrace, Model?.SetEarlyIntentGraceAsync(on, CancellationToken.None)));
    }

    private void OnGraceChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
    {
        // A value equal to the published one, including both being NaN, sends nothing.
        if (painting || SameNumber(args.NewValue, view.GraceSeconds)) return;

        if (double.IsNaN(args.NewValue))
        {
            SetNumber(sender, view.GraceSeconds);
            return;
        }

        // Only whole seconds from 0 to 60 are sent; anything else is put right in the
        // box first, and that change sends.
        var seconds = Math.Clamp(Math.Round(args.NewValue, MidpointRounding.AwayFromZero), 0, 60);

        // Worked example: 7.5 rounds to 8 and is written back. That write runs this handler again
        // with 8, which then sends. 75 clamps to 60 and -3 clamps to 0 the same way. If the
        // corrected value equals the published one, the second pass stops at the first check.
        if (!SameNumber(seconds, args.NewValue))
        {
            SetNumber(sender, seconds);
            return;
        }

        Run(SendAsync(sender, Model?.SetGraceSecondsAsync(seconds, CancellationToken.None)));
    }

    /// <summary>
    /// While the slider is being dragged, the model only gets the edited percent. The save comes
    /// from OnEarlyIntentMoved when the drag ends.
    /// </summary>
    private void OnEarlyIntentMoving(object? sender, double position)
        => Model?.EditSensitivity(ShieldId.EarlyIntent, Sensitivity.PercentAt(position));

    /// <summary>
    /// The position is turned into a percent by Sensitivity.PercentAt before saving. A refusal on a
    /// frozen view is anchored on the slider.
    /// </summary>
    private void OnEarlyIntentMoved(object? sender, double position)
        => Run(SetSensitivityAsync(EarlyIntentSlider, ShieldId.EarlyIntent,
                                   Sensitivity.PercentAt(position)));

    private void OnEarlyIntentRecommended(object sender, RoutedEventArgs e)
        => UseRecommended(EarlyIntentSlider, ShieldId.EarlyIntent);

    /// <summary>
    /// Same pattern as the Early Intent slider: live edits while dragging, and a save when the drag
    /// ends.
    /// </summary>
    private void OnDistractionMoving(object? sender, double position)
        => Model?.EditSensitivity(ShieldId.Distraction, Sensitivity.PercentAt(position));

    private void OnDistractionMoved(object? sender, double position)
        => Run(SetSensitivityAsync(DistractionSlider, ShieldId.Distraction,
                                   Sensitivity.PercentAt(position)));

    private void OnDistractionRecommended(object sender, RoutedEventArgs e)
        => UseRecommended(DistractionSlider, ShieldId.Distraction);

    /// <summary>Saves the recommended sensitivity for the shield.</summary>
    private void UseRecommended(SliderRow anchor, ShieldId shield)
        => Run(UseRecommendedAsync(anchor, shield));

    /// <summary>
    /// Like SetSensitivityAsync, the model returns a refusal string, and it is shown only when the
    /// view is frozen.
    /// </summary>
    private async Task UseRecommendedAsync(FrameworkElement anchor, ShieldId shield)
    {
        var model = Model;
        if (model is null) return;

        var refusal = await model.UseRecommendedAsync(shield, CancellationToken.None);

        if (refusal.Length > 0 && view.Lock == ShieldsLock.Frozen) ShowRefusal(anchor);
    }

    /// <summary>
    /// The refusal string is empty when nothing was refused. A non-empty one is shown beside the
    /// slider only while the view is frozen.
    /// </summary>
    private async Task SetSensitivityAsync(FrameworkElement anchor, ShieldId shield, int percent)
    {
        var model = Model;
        if (model is null) return;

        var refusal = await model.SetSensitivityAsync(shield, percent, CancellationToken.None);

        if (refusal.Length > 0 && view.Lock == ShieldsLock.Frozen) ShowRefusal(anchor);
    }

    /// <summary>
    /// Used only for Early Intent, which is why it restores against view.EarlyIntent. The switch
    /// moves again when a later render publishes the change.
    /// </summary>
    private async Task SetShieldAsync(FrameworkElement anchor, ShieldId shield, bool on)
    {
        var model = Model;
        if (model is null) return;

        // With confirm-first on, turning off puts the switch back until the change is
        // confirmed and published.
        if (!on && view.ConfirmFirst) RestoreSwitch(anchor, view.EarlyIntent);

        await SendAsync(anchor, model.SetShieldAsync(shield, on, ConfirmDialog.For(this),
                                                     CancellationToken.None));
    }

    private async Task SetCoolAsync(FrameworkElement anchor, bool on)
    {
        var model = Model;
        if (model is null) return;

        // Same confirm-first rule as SetShieldAsync, restoring against the published Cool Off
        // state.
        if (!on && view.ConfirmFirst) RestoreSwitch(anchor, view.CoolOff);

        await SendAsync(anchor, model.SetCoolOffAsync(on, ConfirmDialog.For(this),
                                                      CancellationToken.None));
    }

    private async Task SetRevealAsync(FrameworkElement anchor, bool on)
    {
        var model = Model;
        if (model is null) return;

        // Same confirm-first rule, restoring against the published Safe Reveal state.
        if (!on && view.ConfirmFirst) RestoreSwitch(anchor, view.Reveal);

        await SendAsync(anchor, model.SetSafeRevealAsync(on, ConfirmDialog.For(this),
                                                         CancellationToken.None));
    }

    /// <summary>
    /// A null save means the caller had no model, so there is nothing to wait for. Refusals on
    /// settings that aren't frozen are not shown here.
    /// </summary>
    private async Task SendAsync(FrameworkElement anchor, Task<SaveResult>? save)
    {
        if (save is null) return;

        var result = await save;

        // A refused save on a frozen setting shows why, beside the control.
        if (result.Kind == SaveResultKind.Refused && view.Lock == ShieldsLock.Frozen)
            ShowRefusal(anchor);
    }

    /// <summary>
    /// Puts a switch back to what is published. Painted rather than toggled, so the move
    /// is not saved, and only when the switch has actually moved.
    /// </summary>
    private void RestoreSwitch(FrameworkElement anchor, bool published)
    {
        // Only a ToggleSwitch that differs from the published value is touched. The painting flag
        // is held around that single write, so its Toggled handler sends nothing.
        if (anchor is ToggleSwitch toggle && toggle.IsOn != published)
        {
            painting = true;
            toggle.IsOn = published;
            painting = false;
        }
    }

    private void ShowRefusal(FrameworkElement anchor)
    {
        var now = DateTimeOffset.Now;

        // The title gives the time left on the freeze when the view has it, and plain "Frozen"
        // otherwise. The body says what is frozen.
        RefusalTip.Title = view.FreezeRemainingMs is { } remaining
            ? CustomerCopy.ShieldsFrozenTipTitle(CustomerCopy.ShieldsWhen(
                now.AddMilliseconds(remaining), now))
            : "Frozen";
        RefusalTip.Subtitle = CustomerCopy.ShieldsFrozenTipBody(view.FreezeWhat);
        RefusalTip.Target = anchor;
        // The anchor is brought into view before the tip opens against it.
        anchor.StartBringIntoView();
        RefusalTip.IsOpen = true;
    }
}
