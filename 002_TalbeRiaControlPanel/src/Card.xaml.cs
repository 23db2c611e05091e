using Microsoft.UI.Xaml;using Microsoft.UI.Xaml.Controls;using Microsoft.UI.Xaml.Markup;using TalbeRia.ControlPanel.Themes;namespace TalbeRia.ControlPanel.Controls;/// <summary>One cluster of the surface as a card: a header (icon + title + status + brand) over its rows.</summary>
/// <remarks>Every element carries a stable <c>AutomationId</c> derived from <see cref="CardId"/>, so a
/// test can find each card and read the text inside it.</remarks>
[ContentProperty(Name = "Rows")]
public sealed partial class Card : UserControl{
    /// <summary>
    /// Every property change re-runs Update, which repaints the whole card, so the order in which
    /// properties are set never matters.
    /// </summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(Card), new PropertyMetadata(string.Empty, static (d, _) => ((Card)d).Update()));    public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(nameof(Description), typeof(string), typeof(Card), new PropertyMetadata(string.Empty, static (d, _) => ((Card)d).Update()));
    public static readonly DependencyProperty ActionProperty = DependencyProperty.Register(nameof(Action), typeof(UIElement), typeof(Card), new PropertyMetadata(null, static (d, _) => ((Card)d).Update()));
    public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(Card), new PropertyMetadata(string.Empty, static (d, _) => ((Card)d).Update()));
    public static readonly DependencyProperty TagsProperty = DependencyProperty.Register(nameof(Tags), typeof(UIElement), typeof(Card), new PropertyMetadata(null, static (d, _) => ((Card)d).Update()));    
    public static readonly DependencyProperty BrandProperty = DependencyProperty.Register(nameof(Brand), typeof(UIElement), typeof(Card), new PropertyMetadata(null, static (d, _) => ((Card)d).Update()));
    public static readonly DependencyProperty AccentProperty = DependencyProperty.Register(nameof(Accent), typeof(bool), typeof(Card), new PropertyMetadata(false, static (d, _) => ((Card)d).Update()));
    public static readonly DependencyProperty IconSizeProperty = DependencyProperty.Register(nameof(IconSize), typeof(double), typeof(Card), new PropertyMetadata(32d, static (d, _) => ((Card)d).Update()));
    public static readonly DependencyProperty IconMutedProperty = DependencyProperty.Register(nameof(IconMuted), typeof(bool), typeof(Card), new PropertyMetadata(false, static (d, _) => ((Card)d).Update()));
    public static readonly DependencyProperty ShieldProperty = DependencyProperty.Register(nameof(Shield), typeof(bool), typeof(Card), new PropertyMetadata(false, static (d, _) => ((Card)d).Update()));
    public static readonly DependencyProperty IconOnProperty = DependencyProperty.Register(nameof(IconOn), typeof(bool), typeof(Card), new PropertyMetadata(false, static (d, _) => ((Card)d).Update()));
    public static readonly DependencyProperty DescriptionIdProperty = DependencyProperty.Register(nameof(DescriptionId), typeof(string), typeof(Card), new PropertyMetadata(string.Empty, static (d, _) => ((Card)d).Update()));
    public static readonly DependencyProperty CardIdProperty = DependencyProperty.Register(nameof(CardId), typeof(string), typeof(Card), new PropertyMetadata(string.Empty, static (d, _) => ((Card)d).Update()));
    public static readonly DependencyProperty GoldProperty = DependencyProperty.Register(nameof(Gold), typeof(bool), typeof(Card), new PropertyMetadata(false, static (d, _) => ((Card)d).Update()));
    public static readonly DependencyProperty IconGoldProperty = DependencyProperty.Register(nameof(IconGold), typeof(bool), typeof(Card), new PropertyMetadata(false, static (d, _) => ((Card)d).Update()));
    public static readonly DependencyProperty TitleTipProperty = DependencyProperty.Register(nameof(TitleTip), typeof(string), typeof(Card), new PropertyMetadata(string.Empty, static (d, _) => ((Card)d).Update()));
    /// <summary>
    /// Built on first use and reused afterwards; later glyph or kind changes only swap its brush
    /// key.
    /// </summary>
    private ShieldMark? shieldMark;
    private readonly WrapPanel titleWrap = new() { ColumnSpacing = 10, RowSpacing = 4 };

    public Card() {
        InitializeComponent();
        // The title moves into a WrapPanel so the tags can wrap under it instead of pushing the
        // brand off.
        TitleRow.Children.Clear();
        // TitleText can join the wrap panel only because the Clear above took it out of TitleRow,
        // since an element can have just one parent.
        titleWrap.Children.Add(TitleText);
        TitleRow.Children.Add(titleWrap);
        // Applies the defaults once the tree is rebuilt; property changes made before this point
        // returned early.
        Update();
        // Rows are added after construction, so the row area's visibility is decided once loaded.
        Loaded += (_, _) => RowsPanel.Visibility = RowsPanel.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // A shield header stacks its action under the text on a narrow column.
        Head.SizeChanged += (_, e) => PlaceCluster(e.NewSize.Width);
    }

    public bool Shield { get => (bool)GetValue(ShieldProperty); set => SetValue(ShieldProperty, value); }    public string DescriptionId { get => (string)GetValue(DescriptionIdProperty); set => SetValue(DescriptionIdProperty, value); }
    public bool IconOn { get => (bool)GetValue(IconOnProperty); set => SetValue(IconOnProperty, value); }
    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string Description { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }
    public UIElement? Action { get => (UIElement?)GetValue(ActionProperty); set => SetValue(ActionProperty, value); }
    public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
    public UIElement? Tags { get => (UIElement?)GetValue(TagsProperty); set => SetValue(TagsProperty, value); }    
    public UIElement? Brand { get => (UIElement?)GetValue(BrandProperty); set => SetValue(BrandProperty, value); }
    public bool Accent { get => (bool)GetValue(AccentProperty); set => SetValue(AccentProperty, value); }
    public double IconSize { get => (double)GetValue(IconSizeProperty); set => SetValue(IconSizeProperty, value); }
    public bool IconMuted { get => (bool)GetValue(IconMutedProperty); set => SetValue(IconMutedProperty, value); }
    public bool Gold { get => (bool)GetValue(GoldProperty); set => SetValue(GoldProperty, value); }
    public bool IconGold { get => (bool)GetValue(IconGoldProperty); set => SetValue(IconGoldProperty, value); }
    /// <summary>The title's tooltip — empty for none (<see cref="Update"/> clears the tooltip in
    /// that case).</summary>
    public string TitleTip { get => (string)GetValue(TitleTipProperty); set => SetValue(TitleTipProperty, value); }
    public string CardId { get => (string)GetValue(CardIdProperty); set => SetValue(CardIdProperty, value); }

    /// <summary>The cluster's content — placed in the row area under the cluster head.</summary>
    public UIElementCollection Rows => RowsPanel.Children;

    private void Update() {
        if (TitleText is null) return; // a property might be set before InitializeComponent
        TitleText.Text = Title;
        DescriptionText.Text = Description;
        DescriptionText.Visibility = Description.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        ActionHost.Content = Action;
        TagsHost.Content = Tags;
        // The tags follow the title inside its wrap panel only while there are any.
        bool want = Tags is not null;
        // The Contains check keeps TagsHost in the wrap panel at most once, because adding an
        // element that is already a child would fail.
        if (want != titleWrap.Children.Contains(TagsHost)) {
            if (want) titleWrap.Children.Add(TagsHost); else titleWrap.Children.Remove(TagsHost);
        }
        // The glyph ink and the line color follow the card's kind: shield (on or off), muted, gold
        // or accent; a shield card keeps the plain card background and line.
        bool shield = Shield;
        // Muted wins over gold on a plain card: IconMuted with Gold gives AgMutedBrush. A shield
        // card ignores Gold and IconMuted, and IconOn alone picks accent or muted.
        string iconKey = shield
            ? IconOn ? "AgAccentInkBrush" : "AgMutedBrush"
            : IconMuted ? "AgMutedBrush"
            : Gold || IconGold ? "AgGoldInkBrush" : "AgAccentInkBrush";
        string lineKey = shield
            ? IconOn ? "AgAccentLineBrush" : "AgLineBrush"
            : Gold ? "AgGoldLineBrush" : Accent ? "AgAccentLineBrush" : "AgLineBrush";
        CardBorder.Background = Brushes.Get(shield ? "AgCardBrush"
            : Gold ? "AgGoldWashBrush" : Accent ? "AgAccentWashBrush" : "AgCardBrush");
        // A shield card's own border always uses the plain line; lineKey still outlines its tile
        // below.
        CardBorder.BorderBrush = Brushes.Get(shield ? "AgLineBrush" : lineKey);
        // A prominent tile (shield, gold or a larger icon) is outlined in the card's line color;
        // a shield tile is a fixed 36px square.
        bool prominent = shield || Gold || IconSize > 32d;
        // With IconSize 40 a plain card gets a 40×40 tile and is prominent. At the default 32 it
        // is not. A shield card always gets a 36×36 tile.
        double tile = shield ? 36d : IconSize;
        IconTile.Width = tile;
        IconTile.Height = tile;
        IconTile.CornerRadius = shield ? new CornerRadius(8) : (CornerRadius)Application.Current.Resources["AgControlRadius"];
        // A prominent plain tile takes the card background so it stands out on a gold or accent
        // wash. Shield and ordinary tiles use the raised brush.
        IconTile.Background = Brushes.Get(prominent && !shield ? "AgCardBrush" : "AgRaisedBrush");
        IconTile.BorderBrush = prominent ? Brushes.Get(lineKey) : null;
        IconTile.BorderThickness = new Thickness(prominent ? 1 : 0);
        // PaintShape ends by re-placing the action, so toggling Shield moves it at once instead of
        // waiting for a resize.
        PaintShape(shield);

        BrandHost.Content = Brand;
        // An empty brand host collapses so it takes no room.
        BrandHost.Visibility = Brand is null ? Visibility.Collapsed : Visibility.Visible;
        // Empty = no tooltip.
        Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(TitleText, TitleTip.Length > 0 ? TitleTip : null);
        // A shield glyph is drawn by a ShieldMark instead of the font icon.
        bool isShield = IconGlyphs.IsShield(Glyph);
        // Clearing the glyph as well as collapsing it leaves the font icon with nothing to draw
        // while the mark is shown.
        IconGlyph.Glyph = isShield ? string.Empty : Glyph;
        IconGlyph.Foreground = Brushes.Get(iconKey);
        IconGlyph.Visibility = isShield ? Visibility.Collapsed : Visibility.Visible;
        if (isShield) {
            shieldMark ??= new ShieldMark(18, iconKey, false);
            shieldMark.BrushKey = iconKey;
        }
        // Removing the mark from the presenter keeps the instance for the next shield glyph.
        IconShield.Content = isShield ? shieldMark : null;
        // A card with no icon wastes no tile.
        IconTile.Visibility = Glyph.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        // An empty head collapses, removing its row height.
        Head.Visibility = (Title.Length > 0 || Action is not null || Tags is not null || Brand is not null)
            ? Visibility.Visible : Visibility.Collapsed;
        // Automation ids derive from CardId; DescriptionId, when set, overrides the description's.
        Ids.Name(CardBorder, CardId, string.Empty);
        Ids.Name(TitleText, CardId, "title");
        // A non-empty DescriptionId replaces the derived description id entirely; CardId plays no
        // part in it.
        if (DescriptionId.Length > 0) {
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(DescriptionText, DescriptionId);
        } else {
            Ids.Name(DescriptionText, CardId, "desc");
        }
    }

    private void PaintShape(bool shield) {
        // A shield card drops the card padding and pads its head instead; the others keep the
        // theme's card padding and row spacing.
        CardBorder.Padding = shield ? new Thickness(0)
            : (Thickness)Application.Current.Resources["AgCardPadding"];
        // Zero spacing and zero card padding let a shield head's own padding set the gap between
        // head and rows.
        Stack.Spacing = shield ? 0 : (double)Application.Current.Resources["AgSpaceRow"];
        Head.Padding = shield ? new Thickness(20, 18, 20, 18) : new Thickness(0);
        // A shield's text is top-aligned; any other is centred beside the icon.
        TextStack.Spacing = shield ? 2 : 3;
        TextStack.VerticalAlignment = shield ? VerticalAlignment.Top : VerticalAlignment.Center;
        TextStack.Margin = new Thickness(0, 0, shield ? 14 : 12, 0);
        IconTile.Margin = new Thickness(0, 0, shield ? 14 : 12, 0);
        DescriptionText.Style = AgResources.Style(shield ? "AgBody" : "AgHelp");
        // The help width cap applies to both kinds, whichever style was chosen above.
        DescriptionText.MaxWidth = (double)Application.Current.Resources["AgHelpMaxWidth"];
        ActionHost.VerticalAlignment = VerticalAlignment.Top;
        // A shield card's icon tile is decoration and is hidden from the automation views.
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetAccessibilityView(IconTile,
            shield ? Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw
                   : Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Content);
        // Only a shield card's title is a heading.
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetHeadingLevel(TitleText, shield
            ? Microsoft.UI.Xaml.Automation.Peers.AutomationHeadingLevel.Level2
            : Microsoft.UI.Xaml.Automation.Peers.AutomationHeadingLevel.None);
        // Head.ActualWidth is 0 before the first layout, so this call keeps the action in the
        // right column until SizeChanged reports a real width.
        PlaceCluster(Head.ActualWidth);
    }

    /// <summary>Places the action at the given width: on a shield card narrower than 640 it goes
    /// under the text, left-aligned; otherwise it sits right-aligned in the row's right column.</summary>
    private void PlaceCluster(double width) {
        // ActualWidth is 0 until the first arrange, so a zero width never stacks the action.
        bool under = Shield && width > 0 && width < 640;
        // Under the text means row 1, column 1. A 600px shield head puts the action there with a
        // 10px top gap, and an 800px head keeps it in row 0, column 2.
        Microsoft.UI.Xaml.Controls.Grid.SetRow(ActionHost, under ? 1 : 0);
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(ActionHost, under ? 1 : 2);
        // The span is reset every time so the action never covers the brand column.
        Microsoft.UI.Xaml.Controls.Grid.SetColumnSpan(ActionHost, 1);
        ActionHost.HorizontalAlignment = under ? HorizontalAlignment.Left : HorizontalAlignment.Right;
        ActionHost.Margin = new Thickness(0, under ? 10 : 0, 0, 0);
    }
}
