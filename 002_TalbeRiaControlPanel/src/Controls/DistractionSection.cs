/*
 * Builds the Distraction Shield card once in the constructor and then repaints every control from
 * whichever DistractionView was last given to Show, or from the same view on Restore. Paint copies
 * the view into the controls while the painting flag is set, so handlers drop any Chosen or Click
 * that those writes set off. User input never changes this section's state. Choosing a way,
 * flipping a category switch and opening or closing the chooser only raise events, and the screen
 * changes when a new view comes back through Show. The category tiles are made once from a
 * setup-shaped view and are later matched to each view's tiles by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Brushes = TalbeRia.ControlPanel.Themes.Brushes;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// The Distraction Shield card and everything that belongs to it: the summary
/// row, how it is delivered, its About box and the category chooser.
/// </summary>
/// <remarks>
/// <para>
/// It holds no model. It is painted again from one <see cref="DistractionView"/> on
/// every change of data, and <see cref="Restore"/> on revisit is nothing but a repaint.
/// </para>
/// <para>
/// Off and the per-category switches are one decision. The screen shows one answer
/// to it and <see cref="DistractionView"/> builds that answer, so the summary, this
/// choice and each switch cannot be rebuilt out of step with one another.
/// </para>
/// </remarks>
internal sealed class DistractionSection : UserControl
{
    /// <summary>
    /// Icon font code points, used only through these names; the two chevrons swap on the
    /// disclosure row according to whether the chooser is open.
    /// </summary>
    private const string GlyphEye = "\uE7B3";
    private const string GlyphInfo = "\uE946";
    private const string GlyphCalendar = "\uE787";
    private const string GlyphChevronRight = "\uE76C";
    private const string GlyphChevronDown = "\uE70D";

    /// <summary>
    /// The card is the control's only Content. Shield and Glyph are fixed here, while IconOn is
    /// rewritten on every paint.
    /// </summary>
    private readonly Card card = new() { Shield = true, Glyph = GlyphEye };
    private readonly DistractionIds ids;

    /// <summary>
    /// Its segment keys are "main", "cat" and "off", which KeyOf and WayOf translate to and from
    /// DistractionMode.
    /// </summary>
    private readonly SegmentedChoice ways;
    private readonly TextBlock wayLine = new()
    {
        Style = AgResources.Style("AgHelp"),
        TextWrapping = TextWrapping.Wrap,
    };
    /// <summary>
    /// The tag in the card header, shown only while view.MainHeld is true; heldLine below is the
    /// longer sentence for the same state.
    /// </summary>
    private readonly Tag heldTag;
    private readonly TextBlock heldLine = new()
    {
        Style = AgResources.Style("AgHelp"),
        TextWrapping = TextWrapping.Wrap,
        Visibility = Visibility.Collapsed,
    };
    /// <summary>
    /// Made by Note, so it starts collapsed and is announced politely when Paint makes it visible.
    /// </summary>
    private readonly StackPanel pendingNote;
    private readonly TextBlock categoriesHeld = new()
    {
        Style = AgResources.Style("AgHelp"),
        TextWrapping = TextWrapping.Wrap,
        Visibility = Visibility.Collapsed,
    };

    private readonly StackPanel aboutBlock = new();
    private readonly StackPanel categoriesBlock = new();
    private readonly DisclosureRow categoriesRow = new();
    private readonly TextBlock categoriesSummary;
    private readonly TextBlock categoriesCount;
    private readonly FontIcon chevron;

    /// <summary>
    /// Switches between one and two columns by width, for example 700 gives 2 columns and 600 gives
    /// 1.
    /// </summary>
    private readonly ColumnGrid grid = new()
    {
        ColumnSpacing = 8,
        RowSpacing = 8,
        ColumnsFor = width => width >= 620 ? 2 : 1,
    };
    /// <summary>
    /// Same order as the tiles of the setup view; PaintCategories pairs each one with view.Tiles by
    /// index.
    /// </summary>
    private readonly List<CategoryTile> tiles = new();

    private readonly StackPanel settingsBlock = new();

    /// <summary>
    /// A default view until the first Show, so Restore, Paint or FirstControl called earlier work
    /// from that default.
    /// </summary>
    private DistractionView view = new();
    /// <summary>
    /// True only while Paint runs; OnWayChosen and OnTileClick return early while it is set.
    /// </summary>
    private bool painting;

    /// <summary>Raised when another way is chosen.</summary>
    public event EventHandler<DistractionMode>? WayChosen;

    /// <summary>Raised when a category is switched on or off.</summary>
    public event EventHandler<(ScopeId Scope, bool On)>? CategoryToggled;

    /// <summary>Raised when the chooser is opened or put away.</summary>
    public event EventHandler<bool>? CategoriesOpenChanged;

    /// <summary>
    /// The controls read by BuildCard, BuildAbout and BuildCategories are created first, because
    /// those methods add them to panels. The rows are then added in display order: ways block,
    /// About, categories, settings.
    /// </summary>
    public DistractionSection(DistractionIds ids)
    {
        this.ids = ids;

        About = new AboutBox(ids.About);
        // Both badges begin with empty text and collapsed. This class only places them and reads
        // CategoriesBadge.Tip, and it listens for CategoriesBadge.Changed.
        CardBadge = new LockBadge("", "", false, ids.Badge);
        CategoriesBadge = new LockBadge("", "", false, ids.CategoriesBadge);
        CardBadge.Visibility = CategoriesBadge.Visibility = Visibility.Collapsed;

        heldTag = new Tag(string.Empty, TagTone.Info, GlyphCalendar, ids.HeldTag)
        {
            Visibility = Visibility.Collapsed,
        };

        // KeyOf(DistractionMode.None) is "off", the key passed in the last argument.
        ways = new SegmentedChoice(ids.Way, "Distraction Shield way",
            new[]
            {
                ("main", "Keep me productive"),
                ("cat", "Categories"),
                ("off", "Off"),
            },
            SegmentedLook.Ways,
            new[] { KeyOf(DistractionMode.None) });

        pendingNote = Note("Turn a category on to switch. Keep me productive stays on until then.",
            ids.PendingNote);

        categoriesSummary = new TextBlock
        {
            Style = AgResources.Style("AgHelp"),
            TextWrapping = TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxLines = 1,
        };
        categoriesCount = new TextBlock
        {
            FontFamily = (FontFamily)Application.Current.Resources["AgFontMono"],
            FontSize = 12,
            Foreground = Brushes.Get("AgMutedBrush"),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Starts pointing right, which matches the closed chooser that the default view describes.
        chevron = AgResources.Icon(GlyphChevronRight, 16, "AgMutedBrush");

        Content = card;
        BuildCard();

        BuildAbout();
        BuildCategories();

        // The divider goes in before anything is added through SettingsHost, so hosted settings
        // sit below a line.
        settingsBlock.Children.Add(Divider());

        card.Rows.Add(aboutBlock);
        card.Rows.Add(categoriesBlock);
        card.Rows.Add(settingsBlock);
    }

    public AboutBox About { get; }

    public LockBadge CardBadge { get; }
    public LockBadge CategoriesBadge { get; }

    /// <summary>Where the optional security settings go.</summary>
    public Panel SettingsHost => settingsBlock;

    /// <summary>A category's switch, for unlock to move focus onto.</summary>
    public FrameworkElement SwitchOf(ScopeId scope) => tiles.First(tile => tile.Scope == scope).Button;

    /// <summary>A way's radio, for unlock to move focus onto.</summary>
    public FrameworkElement SegmentOf(DistractionMode way) => ways.SegmentOf(KeyOf(way));

    public Card Card => card;
    /// <summary>
    /// Follows the selected way of the current view, so it moves to whichever segment the last Show
    /// selected.
    /// </summary>
    public FrameworkElement? FirstControl => ways.SegmentOf(KeyOf(view.Selected));

    public void Attach(PanelModel model) => About.Attach(model);

    /// <summary>Paint <paramref name="next"/>: a change of data the window has not
    /// taken an action for, so the section is brought up to date where it stands.</summary>
    public void Show(DistractionView next)
    {
        // A null view throws before the field is replaced, so the previous view and screen remain.
        ArgumentNullException.ThrowIfNull(next);
        view = next;
        Paint();
    }

    /// <summary>Return to the section: there is nothing to take back.</summary>
    public void Restore() => Paint();

    /// <summary>
    /// Every control that has to change together, painted from one view. Setting
    /// <see cref="painting"/> keeps a change made while painting from being
    /// mistaken for a user's choice.
    /// </summary>
    private void Paint()
    {
        // Set before the first write and cleared in finally, so an exception during painting
        // cannot leave later user choices ignored.
        painting = true;
        try
        {
            card.IconOn = view.TileOn;
            heldTag.Visibility = view.MainHeld ? Visibility.Visible : Visibility.Collapsed;
            heldTag.Text = view.MainHeldBy ?? string.Empty;

            // Setting Value can raise Chosen; the painting flag keeps that from being forwarded as
            // WayChosen.
            ways.Value = KeyOf(view.Selected);
            ways.SetGroupEnabled(view.GroupEnabled);
            if (view.MainSegmentHeld) ways.SetEnabled("main", false, null);
            // Off is enabled only when the group is enabled and the off segment is not held. For
            // example, GroupEnabled true with OffSegmentHeld true leaves it disabled, with
            // OffSegmentNote passed along.
            ways.SetEnabled("off", !view.OffSegmentHeld && view.GroupEnabled, view.OffSegmentNote);

            wayLine.Text = view.WayLine;
            wayLine.Visibility = view.ShowWayLine ? Visibility.Visible : Visibility.Collapsed;
            heldLine.Text = view.MainHeldLine ?? string.Empty;
            // Both conditions are needed. A held main way with no line text keeps the line hidden,
            // and a null line is written as an empty string.
            heldLine.Visibility = view.MainHeld && view.MainHeldLine is not null
                ? Visibility.Visible : Visibility.Collapsed;
            pendingNote.Visibility = view.ShowPendingNote ? Visibility.Visible : Visibility.Collapsed;
            categoriesHeld.Text = view.CategoriesHeldLine ?? string.Empty;
            // Visibility here depends only on whether the line is null, not on a separate flag.
            categoriesHeld.Visibility = view.CategoriesHeldLine is null
                ? Visibility.Collapsed : Visibility.Visible;

            aboutBlock.Visibility = view.ShowAboutRow ? Visibility.Visible : Visibility.Collapsed;
            // The About box is refreshed even while its block is collapsed, so it is current when
            // ShowAboutRow turns true.
            About.Show(view.About);

            // Runs inside the painting guard, so tile switches updated here cannot be taken for
            // clicks.
            PaintCategories();

            settingsBlock.Visibility = view.ShowSettings ? Visibility.Visible : Visibility.Collapsed;
        }
        finally
        {
            painting = false;
        }
    }

    private void PaintCategories()
    {
        // When the chooser is about to close while focus is on one of its tiles, focus moves to
        // the disclosure row first. Otherwise collapsing the grid would take the focused element
        // away.
        if (!view.CategoriesOpen && grid.Visibility == Visibility.Visible && FocusHelper.IsInside(XamlRoot, grid))
        {
            categoriesRow.Focus(FocusState.Programmatic);
        }

        categoriesBlock.Visibility = view.ShowCategoriesRow ? Visibility.Visible : Visibility.Collapsed;
        categoriesSummary.Text = view.Summary;
        categoriesCount.Text = view.CountText;
        // Name, help text and the open state are set on the row itself because its visible
        // children are marked Raw in BuildCategories.
        AutomationProperties.SetName(categoriesRow, view.CategoriesOpenName);
        categoriesRow.Announce(view.CategoriesOpen);

        chevron.Glyph = view.CategoriesOpen ? GlyphChevronDown : GlyphChevronRight;
        grid.Visibility = view.CategoriesOpen ? Visibility.Visible : Visibility.Collapsed;
        // Bounded by both counts. If the view has fewer tiles than were built, for example 4
        // against 5, the fifth control keeps its last paint.
        for (var i = 0; i < tiles.Count && i < view.Tiles.Count; i++)
        {
            tiles[i].Show(view.Tiles[i], view.Available);
        }
        CategoriesHelp();
    }

    private void CategoriesHelp()
    {
        // Help text is the summary with the badge tip appended when the tip is non-empty, for
        // example Summary "2 on" and Tip "Locked" give "2 on Locked". Otherwise it is the summary
        // alone.
        var lock_ = CategoriesBadge.Tip;
        AutomationProperties.SetHelpText(categoriesRow,
            lock_.Length > 0 ? view.Summary + " " + lock_ : view.Summary);
    }

    // ---- Card

    private void BuildCard()
    {
        // Only fixed text and ids are set here; everything that depends on data is left to Paint.
        card.CardId = ids.Card;
        card.DescriptionId = ids.Description;
        card.Title = "Distraction Shield";
        card.Description =
            "Closes distracting pages after a grace period. It runs one way at a time.";
        card.Tags = heldTag;
        card.Action = CardBadge;

        AutomationProperties.SetAutomationId(wayLine, ids.WayLine);
        AutomationProperties.SetAutomationId(heldLine, ids.HeldLine);
        AutomationProperties.SetAutomationId(categoriesHeld, ids.CategoriesHeld);

        // The way line is kept off as a live region, unlike the notes that Note marks Polite.
        AutomationProperties.SetLiveSetting(wayLine, AutomationLiveSetting.Off);

        ways.Chosen += OnWayChosen;

        // All status lines share this one block under the way chooser, and Paint shows or hides
        // each one on its own.
        var block = new StackPanel
        {
            Spacing = 8,
            Padding = new Thickness(70, 0, 20, 16),
        };
        block.Children.Add(ways);
        block.Children.Add(wayLine);
        block.Children.Add(heldLine);
        block.Children.Add(pendingNote);
        block.Children.Add(categoriesHeld);
        card.Rows.Add(block);
    }

    private void BuildAbout()
    {
        aboutBlock.Children.Add(Divider());
        aboutBlock.Children.Add(About);
        // Hidden until a paint sets ShowAboutRow.
        aboutBlock.Visibility = Visibility.Collapsed;
    }

    private void BuildCategories()
    {
        categoriesBlock.Children.Add(Divider());
        // Hidden until a paint sets ShowCategoriesRow.
        categoriesBlock.Visibility = Visibility.Collapsed;

        Ids.Name(categoriesRow, ids.CategoriesOpen, string.Empty);
        AutomationProperties.SetAutomationId(categoriesSummary, ids.CategoriesSummary);
        AutomationProperties.SetAutomationId(categoriesCount, ids.CategoriesCount);

        var heading = new TextBlock
        {
            Text = "Categories",
            Style = AgResources.Style("AgLabel"),
            VerticalAlignment = VerticalAlignment.Center,
        };
        var labels = new StackPanel
        {
            Spacing = 1,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                heading,
                categoriesSummary,
            },
        };

        var content = new Grid { ColumnSpacing = 14 };
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        content.Children.Add(chevron);
        Grid.SetColumn(labels, 1);
        content.Children.Add(labels);
        Grid.SetColumn(CategoriesBadge, 2);
        content.Children.Add(CategoriesBadge);
        Grid.SetColumn(categoriesCount, 3);
        content.Children.Add(categoriesCount);
        categoriesRow.Content = content;
        categoriesRow.Click += OnCategoriesRowClick;
        // A row click asks for the opposite of the current view's state, while OpenRequested
        // passes its wanted value through unchanged.
        categoriesRow.OpenRequested += (_, wanted) => CategoriesOpenChanged?.Invoke(this, wanted);

        // Keeps the row's help text in step with the badge between paints.
        CategoriesBadge.Changed += (_, _) => CategoriesHelp();
        // These children are hidden from readers so the row is read once, using the name and help
        // that Paint gives it.
        foreach (var child in new FrameworkElement[] { chevron, heading, categoriesSummary, categoriesCount, CategoriesBadge })
        {
            AutomationProperties.SetAccessibilityView(child, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
        }
        categoriesBlock.Children.Add(categoriesRow);

        // This view is built from an empty snapshot only to learn which tiles exist and in what
        // order. No tile is added or removed after this point.
        var shape = DistractionView.ForSetup(new PanelSnapshot(), DistractionChoice.Nothing,
            DistractionPending.None, open: false);
        foreach (var entry in shape.Tiles)
        {
            var tile = new CategoryTile(entry, ids);
            tile.Button.Click += OnTileClick;
            tiles.Add(tile);
            grid.Children.Add(tile);
        }

        // The grid starts visible here; the first PaintCategories hides it unless the view says
        // the chooser is open.
        grid.Margin = new Thickness(20, 0, 20, 16);
        AutomationProperties.SetAutomationId(grid, ids.CategoriesGrid);
        categoriesBlock.Children.Add(grid);
    }

    private static Border Divider() => new()
    {
        Height = 1,
        Background = Brushes.Get("AgLineSoftBrush"),
    };

    /// <summary>
    /// Builds a hidden info row with an icon hidden from readers and wrapping text. The row is
    /// marked as a polite live region.
    /// </summary>
    private static StackPanel Note(string text, string id)
    {
        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Visibility = Visibility.Collapsed,
        };
        var info = AgResources.Icon(GlyphInfo, 13, "AgInfoInkBrush");
        info.VerticalAlignment = VerticalAlignment.Top;
        info.Margin = new Thickness(0, 3, 0, 0);
        AutomationProperties.SetAccessibilityView(info,
            Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
        row.Children.Add(info);
        row.Children.Add(new TextBlock
        {
            Text = text,
            Style = AgResources.Style("AgHelp"),
            TextWrapping = TextWrapping.Wrap,
        });

        AutomationProperties.SetAutomationId(row, id);
        AutomationProperties.SetLiveSetting(row, AutomationLiveSetting.Polite);
        return row;
    }

    // ---- Events

    private void OnWayChosen(object? sender, string key)
    {
        // Selections that Paint causes are ignored; only user choices become WayChosen, mapped
        // through WayOf.
        if (painting) return;
        WayChosen?.Invoke(this, WayOf(key));
    }

    /// <summary>
    /// The section does not open or close the grid itself; that happens when a view with the new
    /// CategoriesOpen arrives.
    /// </summary>
    private void OnCategoriesRowClick(object? sender, RoutedEventArgs e) =>
        CategoriesOpenChanged?.Invoke(this, !view.CategoriesOpen);

    private void OnTileClick(object? sender, RoutedEventArgs e)
    {
        // The ScopeId comes from the Tag set in the CategoryTile constructor; a sender without it
        // is ignored.
        if (painting || sender is not SwitchButton { Tag: ScopeId scope } switchButton) return;
        var tile = view.Tiles.FirstOrDefault(item => item.Scope == scope);
        var wanted = switchButton.IsChecked == true;
        // A refused click has already flipped the switch, so repainting puts it back. For example,
        // tile On, click gives IsChecked false, but if the view marks it Held, Paint sets
        // IsChecked back to true.
        if (tile is null || tile.Held || wanted == tile.On)
        {
            Paint();
            return;
        }
        // Raised only for a real change of an unheld tile. The switch keeps its flipped state
        // until the next view is shown.
        CategoryToggled?.Invoke(this, (scope, wanted));
    }

    /// <summary>
    /// Every mode other than Main and Categories, None included, maps to "off".
    /// </summary>
    private static string KeyOf(DistractionMode way) => way switch
    {
        DistractionMode.Main => "main",
        DistractionMode.Categories => "cat",
        _ => "off",
    };

    /// <summary>
    /// Any unknown key maps to None, the same way as "off".
    /// </summary>
    private static DistractionMode WayOf(string key) => key switch
    {
        "main" => DistractionMode.Main,
        "cat" => DistractionMode.Categories,
        _ => DistractionMode.None,
    };

    /// <summary>
    /// One category switch with its picture, its name and its help line.
    /// </summary>
    private sealed class CategoryTile : UserControl
    {
    /// <summary>
    /// Mirrors the switch state through IsOn, which Show sets from tile.On.
    /// </summary>
    private readonly SwitchPicture picture = new();
    private readonly Tag held;

    private readonly TextBlock title = new()
    {
        Style = AgResources.Style("AgLabel"),
        VerticalAlignment = VerticalAlignment.Center,
    };

    private readonly TextBlock help = new()
    {
        Style = AgResources.Style("AgHelp"),
        FontSize = 12.5,
        LineHeight = 18,
        TextWrapping = TextWrapping.Wrap,
    };

        /// <summary>
        /// Builds the tile's layout once and gives it a first paint from the setup entry, with
        /// available set to true.
        /// </summary>
        public CategoryTile(DistractionTile tile, DistractionIds ids)
        {
            Scope = tile.Scope;
            // The scope stored in Tag is what OnTileClick reads to find the matching view tile.
            Button = new SwitchButton("AgTileToggleStyle") { Tag = tile.Scope };
            Ids.Name(Button, ids.Switch(tile.Key), string.Empty);

            held = new Tag(string.Empty, TagTone.Info, GlyphCalendar, ids.HeldTagOf(tile.Key))
            {
                Visibility = Visibility.Collapsed,
            };

            var titleLine = new WrapPanel { ColumnSpacing = 8, RowSpacing = 4 };
            titleLine.Children.Add(title);
            titleLine.Children.Add(held);

            var labels = new StackPanel
            {
                Spacing = 1,
                VerticalAlignment = VerticalAlignment.Center,
                Children = { titleLine, help },
            };

            var content = new Grid { ColumnSpacing = 12 };
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.Children.Add(labels);
            Grid.SetColumn(picture, 1);
            content.Children.Add(picture);
            Button.Content = content;
            Button.HorizontalContentAlignment = HorizontalAlignment.Stretch;

            Content = Button;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;

            // The switch carries the name; nothing inside it is announced twice.
            foreach (var child in new FrameworkElement[] { title, help, titleLine, labels })
            {
                AutomationProperties.SetAccessibilityView(child,
                    Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
            }
            held.HideFromReaders();

            Show(tile, available: true);
        }

        public ScopeId Scope { get; }
        public SwitchButton Button { get; }

        /// <summary>
        /// Every brush, including the hover and pressed resources, is chosen again from tile.On, so
        /// a tile switched on or off changes its look without being rebuilt.
        /// </summary>
        public void Show(DistractionTile tile, bool available)
        {
            title.Text = tile.Title;
            help.Text = tile.Help;
            help.Foreground = Brushes.Get(tile.On ? "AgTextBrush" : "AgMutedBrush");
            Button.Background = Brushes.Get(tile.On ? "AgAccentWashBrush" : "AgCardBrush");
            Button.BorderBrush = Brushes.Get(tile.On ? "AgAccentLineBrush" : "AgLineBrush");
            Button.Resources["AgTileHover"] = Brushes.Get(tile.On ? "AgAccentWashBrush" : "AgRaisedBrush");
            Button.Resources["AgTilePressed"] = Brushes.Get(tile.On ? "AgAccentWashBrush" : "AgHoverBrush");
            held.Visibility = tile.Held ? Visibility.Visible : Visibility.Collapsed;
            held.Text = tile.HeldBy ?? string.Empty;

            // A held category disables only its own switch, not the whole row.
            Button.IsEnabled = available && !tile.Held;
            AutomationProperties.SetName(Button, tile.AccessibleName);
            AutomationProperties.SetHelpText(Button, tile.AccessibleHelp);
            // Compared first so an unchanged state is not written again.
            if (Button.IsChecked != tile.On) Button.IsChecked = tile.On;
            picture.IsOn = tile.On;
        }
    }
}
