using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TalbeRia.ControlPanel.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace TalbeRia.ControlPanel.Pages;

/// <summary>The first page, the picture of the state of protection.</summary>
public sealed partial class DashboardPage : PanelPageBase
{
    /// <summary>The lead and stats grid collapses to one column under this width.</summary>
    private const double NarrowWidth = 640;

    /// <summary>Whether the hero and stats stack is in its one-column arrangement.</summary>
    private bool narrow;

    // The shield lines last put on screen; the ItemsRepeater is fed only when they differ.
    private Items<ShieldLineView>? paintedShields;

    /// <summary>The first-run steps last put on screen.</summary>
    private Items<FirstStepView>? paintedSteps;

    /// <summary>
    /// A single mark, kept so PaintHero can recolour it and set its check in place.
    /// </summary>
    private readonly ShieldMark heroMark = ShieldMark.FromGlyph("ag:shield", 30, "AgMutedBrush", true);

    // Moves the countdowns on once a second between readings.
    private readonly DispatcherTimer tick = new() { Interval = TimeSpan.FromSeconds(1) };

    // When the view was last read. The countdowns add this clock's elapsed time
    // to the figures of that reading.
    private readonly Stopwatch sinceRead = new();

    /// <summary>
    /// The countdown chips of the current "now" rows, in row order. They are cleared and refilled
    /// only when those rows are rebuilt.
    /// </summary>
    private readonly List<CountdownChip> chips = [];

    private readonly LockBadge deactivateBadge =
        new("", "", false, "dash-deactivate-badge") { HorizontalAlignment = HorizontalAlignment.Right };

    private readonly LockBadge clearBadge = new("", "", false, "dash-clear-badge");

    /// <summary>
    /// A single chip kept for the page's life, which PaintUlysses shows or hides.
    /// </summary>
    private readonly CountdownChip ulyssesChip = new(true, "\uE72E", "dash-ulysses-left");

    private readonly Tag ulyssesTag = new(string.Empty, TagTone.Gold, "\uE72E", "dash-ulysses-tag");

    private List<ChipView> chipViews = [];

    /// <summary>
    /// Starts as the empty view, so a tick or a handler that runs before the first Render reads no
    /// null.
    /// </summary>
    private DashboardView view = DashboardView.Empty;

    // The rows of the "now" list last built, as one signature string.
    private string paintedNow = string.Empty;

    public DashboardPage()
    {
        InitializeComponent();
        HeroMarkHost.Content = heroMark;
        ActivateMarkHost.Content =
            ShieldMark.FromGlyph("ag:shield", 16, "AgOnAccentBrush", false);
        FeedEmptyMarkHost.Content =
            ShieldMark.FromGlyph("ag:shield", 28, "AgMutedBrush", true);

        // Two rows, so the two stacks can sit one above the other on a narrow page.
        DashGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        DashGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        // The badges start empty until Render applies the view's badges.
        deactivateBadge.Apply(null, "");
        clearBadge.Apply(null, "");
        // The deactivate badge follows the hero's buttons; the clear badge leads
        // the feed's actions.
        HeroActions.Children.Add(deactivateBadge);
        FeedActions.Children.Insert(0, clearBadge);

        UlyssesChipHost.Content = ulyssesChip;
        UlyssesCard.Tags = UlyssesTags();

        InitWaiting();
        InitFeed();

        // Each tick writes the chips from the last reading plus the time since it, instead of
        // counting down step by step, so a late or skipped tick leaves no drift.
        tick.Tick += (_, _) => TickChips(sinceRead.Elapsed);
        Loaded += (_, _) =>
        {
            // The countdowns run only while the page is loaded, and loading it again restarts the
            // timer.
            tick.Start();
        };
        Unloaded += (_, _) =>
        {
            tick.Stop();
        };
    }

    /// <summary>
    ///     Paint what the service last reported onto the page.
    /// </summary>
    protected override void Render(PanelViews views)
    {
        ArgumentNullException.ThrowIfNull(views);

        // Set first, because every paint method and the tick read this field.
        view = views.Dashboard;
        DataContext = view;
        // Restarted before any paint, so both the TickChips(TimeSpan.Zero) in PaintNow and every
        // later tick measure from this reading.
        sinceRead.Restart();
        PaintHero();
        PaintUlysses();
        PaintFirstRun();
        PaintWaiting();
        PaintShields();
        PaintNow();
        PaintFeed();

        // Resume a launch hand-off now that the page has painted.
        ResumeHandOff(PanelPage.Dashboard, StartHandOff);
    }

    private void PaintHero()
    {
        ShieldMark mark = heroMark;
        // A tone outside the three named ones shows muted.
        mark.BrushKey = view.HeroTone switch
        {
            HeroTone.Emerald => "AgBrandBrush",
            HeroTone.Gold => "AgGoldInkBrush",
            HeroTone.Danger => "AgDangerInkBrush",
            _ => "AgMutedBrush"
        };
        mark.Check = view.HeroCheck;

        ActivateButton.Visibility = Show(view.CanActivate);
        DeactivateButton.Visibility = Show(view.CanDeactivate);
        deactivateBadge.Apply(view.DeactivateBadge?.Text, view.DeactivateBadge?.Tip ?? string.Empty);
        // The wait card shows only until the service has answered, which is when the hero is hidden.
        Hero.Visibility = Show(view.ShowHero);
        ServiceWait.Visibility = Show(!view.ShowHero);
        AttentionStrip.Visibility = Show(view.HasAttention);

        AttentionView? attention = view.Attention;
        if (attention != null)
        {
            FontIcon icon = AttentionIcon;
            switch (attention.Tone)
            {
                // Any tone but Gold and Danger, Emerald included, gets the muted brush here. This
                // differs from the hero mark, which gives Emerald the brand brush.
                default:
                    icon.Foreground =
                        Themes.Brushes.Get("AgMutedBrush");
                    break;

                case HeroTone.Gold:
                    icon.Foreground =
                        Themes.Brushes.Get("AgGoldInkBrush");
                    break;

                case HeroTone.Danger:
                    icon.Foreground =
                        Themes.Brushes.Get("AgDangerInkBrush");
                    break;
            }

            AttentionText.Text = attention.Text;
            AttentionButton.Content = attention.ActionText;
            AttentionButton.Visibility = Show(attention.HasAction);
        }
    }

    private StackPanel UlyssesTags()
    {
        // Why the contract has its name, behind an info button beside the tag.
        var why = new TextBlock
        {
            Text = CustomerCopy.DashUlyssesWhy,
            Style = AgResources.Style("AgBody"),
            MaxWidth = 300
        };
        AutomationProperties.SetAutomationId(why, "dash-ulysses-why");

        var info = new Button
        {
            Style = AgResources.ButtonStyle(AgButtonKind.Quiet),
            Content = AgResources.Icon("\uE946", 14, "AgGoldInkBrush"),
            Padding = new Thickness(0),
            Width = 32,
            Height = 32,
            VerticalAlignment = VerticalAlignment.Center,
            Flyout = new Flyout { Content = why }
        };
        AutomationProperties.SetAutomationId(info, "dash-ulysses-info");
        AutomationProperties.SetName(info, "Why it is called a Ulysses Contract");
        AutomationProperties.SetHelpText(info, CustomerCopy.DashUlyssesWhy);
        // A hover hint on top of the flyout.
        ToolTipService.SetToolTip(info, CustomerCopy.DashUlyssesWhy);

        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            // Pulls the 32 px target in, so the glyph lines up with the card's edge.
            Margin = new Thickness(-6, 0, 0, 0),
            Children = { info, ulyssesTag }
        };
    }

    private void PaintUlysses()
    {
        var ulysses = view.Ulysses;
        // With no tag, the old text stays but the tag is hidden.
        ulyssesTag.Visibility = Show(ulysses.Tag.Length > 0);

        if (ulysses.Tag.Length > 0)
        {
            ulyssesTag.Text = ulysses.Tag;
        }

        // The headline row, shown when a contract is in force; the chip sits in
        // it and counts down on the page's own clock.
        UlyssesHeadRow.Visibility = Show(ulysses.Headline.Length > 0);
        UlyssesHeadline.Text = ulysses.Headline;
        ulyssesChip.Visibility = Show(ulysses.Chip != null);
        // This is the reading's own figure. While a chip is shown, each tick rewrites it with the
        // elapsed time added.
        ulyssesChip.Text = ulysses.ChipText(TimeSpan.Zero);

        UlyssesBody.Text = ulysses.Body;
        // The start and extend rows follow the state. Start shows only the first, Sealed only the
        // second, and any other state shows neither.
        UlyssesStartRow.Visibility = Show(ulysses.State == DashUlyssesState.Start);
        UlyssesStartButton.IsEnabled = ulysses.CanStart;
        UlyssesExtendRow.Visibility = Show(ulysses.State == DashUlyssesState.Sealed);
        UlyssesExtendButton.IsEnabled = ulysses.CanExtend;
        UlyssesOpenButton.Visibility = Show(ulysses.ShowOpenCommitment);
    }

    private void PaintFirstRun()
    {
        // Visibility is set before the early return. A hidden card keeps its last steps and
        // paintedSteps, so the same steps showing again are not rebuilt.
        FirstCard.Visibility = Show(view.ShowFirstRun);
        if (!view.ShowFirstRun)
        {
            return;
        }

        FirstCard.Description = view.FirstDesc;

        if (view.FirstSteps.Equals(paintedSteps))
        {
            return;
        }

        paintedSteps = view.FirstSteps;
        FirstSteps.Children.Clear();
        for (int i = 0; i < view.FirstSteps.Count; i++)
        {
            FirstSteps.Children.Add(StepRow(view.FirstSteps[i]));
        }
    }

    private Grid StepRow(FirstStepView step)
    {
        // One signpost row: what to do, and a button that opens the page for it.
        var text = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(new TextBlock
        {
            Text = step.Name,
            Style = AgResources.Style("AgLabel")
        });
        text.Children.Add(new TextBlock
        {
            Text = step.Help,
            Style = AgResources.Style("AgHelp")
        });

        // OnOpenStep reads the button's Tag as the PanelPage to open. A Tag of any other type
        // makes the click do nothing.
        var button = new Button
        {
            Content = step.Button,
            Style = AgResources.ButtonStyle(AgButtonKind.Secondary),
            Tag = step.Opens,
            VerticalAlignment = VerticalAlignment.Center
        };
        AutomationProperties.SetAutomationId(button, step.Id);
        button.Click += OnOpenStep;
        Grid.SetColumn(button, 1);

        var row = new Grid { ColumnSpacing = 12 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.Children.Add(text);
        row.Children.Add(button);
        return row;
    }

    private void PaintShields()
    {
        // Setting ItemsSource makes the repeater prepare its rows again, so an unchanged list is
        // left alone.
        if (view.ShieldLines.Equals(paintedShields))
        {
            return;
        }

        paintedShields = view.ShieldLines;
        ShieldList.ItemsSource = view.ShieldLines;
    }

    /// <summary>
    /// Elements are recycled, so a prepared row either updates its existing tag in place or gets a
    /// new one. The count check skips an index past the current lines.
    /// </summary>
    private void OnShieldPrepared(ItemsRepeater sender, ItemsRepeaterElementPreparedEventArgs args)
    {
        // The dividers are drawn between rows, never above the first one.
        if (args.Element is Button { Content: Grid row } &&
            view.ShieldLines.Count > args.Index)
        {
            ((Control)args.Element).BorderThickness = args.Index == 0
                ? new Thickness(0)
                : new Thickness(0, 1, 0, 0);

            ShieldLineView line = view.ShieldLines[args.Index];
            // The shield template holds exactly one ContentPresenter, and Single throws on any
            // other count.
            ContentPresenter tagHost = row.Children.OfType<ContentPresenter>().Single();
            if (tagHost.Content is Tag tag)
            {
                tag.Text = line.Tag;
                tag.Tone = line.TagOn ? TagTone.Ok : TagTone.Plain;
            }
            else
            {
                tagHost.Content = new Tag(
                    line.Tag, line.TagOn ? TagTone.Ok : TagTone.Plain, null, null);
            }

            var tagControl = (Tag)tagHost.Content;
            AutomationProperties.SetAutomationId(tagControl, line.Id + "-tag");
            tagControl.HideFromReaders();
        }
    }

    private void OnShieldRowClick(object sender, RoutedEventArgs e)
    {
        // The Tag is bound to the line's Card, and an empty string opens nothing.
        if (sender is Button { Tag: string opens } && opens.Length > 0)
        {
            Model?.OpenShields(opens);
        }
    }

    private void PaintNow()
    {
        NowEmpty.Visibility = Show(view.NowEmpty);
        NowList.Visibility = Show(view.NowRows.Count > 0);

        // The chips count on a wall-clock tick, so the rows rebuild only when the
        // rows themselves changed.
        string signature = string.Join(
            '\n', view.NowRows.Select(row =>
                $"{row.Id}|{row.Title}|{row.Detail}|{row.Tag}|{row.HasButton}|" +
                $"{row.ButtonEnabled}|{row.Chip?.Gold}|{row.Chip?.Glyph}"));
        // Refreshed on every paint, even when the rows are kept, so kept chips count from the new
        // reading. Only rows with a chip are taken, in row order, which is also the order NowRow
        // adds chips. TickChips pairs the two lists by index.
        chipViews = view.NowRows
            .Where(row => row.Chip != null)
            .Select(row => row.Chip!)
            .ToList();

        // The signature leaves out the chip text, so a countdown that only moved keeps the rows.
        // Two rows give two lines joined by a newline, one field list per row.
        if (signature != paintedNow)
        {
            paintedNow = signature;
            NowList.Children.Clear();
            // The chips go with their rows, and NowRow adds the new ones back in order.
            chips.Clear();

            for (int i = 0; i < view.NowRows.Count; i++)
            {
                NowList.Children.Add(NowRow(view.NowRows[i], i));
            }
        }

        // Whether rebuilt or not, write the countdowns from the reading just taken.
        TickChips(TimeSpan.Zero);
    }

    private Grid NowRow(NowRowView data, int index)
    {
        FontIcon icon = AgResources.Icon(data.Glyph, 16, "AgGoldInkBrush");
        icon.VerticalAlignment = VerticalAlignment.Top;
        icon.Margin = new Thickness(0, 2, 0, 0);

        var text = new StackPanel { Spacing = 1, VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(new TextBlock
        {
            Text = data.Title,
            Style = AgResources.Style("AgLabel")
        });
        text.Children.Add(new TextBlock
        {
            Text = data.Detail,
            Style = AgResources.Style("AgHelp")
        });
        Grid.SetColumn(text, 1);

        // The index leaves the first row without a divider. With the icon column the columns are
        // icon, text and trailing, which is why text goes in 1 and the trailing control in 2.
        Grid row = Row(index, withIcon: true);
        AutomationProperties.SetAutomationId(row, data.Id);
        row.Children.Add(icon);
        row.Children.Add(text);

        // The trailing control is the chip if there is one, else the tag, else the button, so a
        // row never shows two.
        FrameworkElement? trailing = null;
        if (data.Chip is { } chipData)
        {
            var chip = new CountdownChip(chipData.Gold, chipData.Glyph, data.Id + "-time")
            {
                Text = chipData.Text
            };
            chips.Add(chip);
            trailing = chip;
        }
        else if (data.Tag is { } state)
        {
            trailing = new Tag(state, TagTone.Ok, null, data.Id + "-tag");
        }
        else if (data.HasButton)
        {
            var activate = new Button
            {
                Content = "Activate",
                Style = AgResources.ButtonStyle(AgButtonKind.Gold),
                IsEnabled = data.ButtonEnabled
            };
            AutomationProperties.SetAutomationId(activate, "dash-activate-unlock");
            activate.Click += OnActivateUnlock;
            trailing = activate;
        }

        if (trailing != null)
        {
            trailing.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(trailing, 2);
            row.Children.Add(trailing);
        }

        return row;
    }

    private void TickChips(TimeSpan elapsed)
    {
        if (view.Ulysses.Chip != null)
        {
            ulyssesChip.Text = view.Ulysses.ChipText(elapsed);
        }

        // The chips and their views are listed in the same order, so an index
        // pairs each chip with its own row.
        for (int i = 0; i < chips.Count && i < chipViews.Count; i++)
        {
            chips[i].Text = chipViews[i].TextAfter(elapsed);
        }
    }

    /// <summary>
    ///     A row for the side lists, divided from the one above it; the icon column is optional.
    /// </summary>
    private static Grid Row(int index, bool withIcon = false)
    {
        var row = new Grid
        {
            ColumnSpacing = 12,
            Padding = new Thickness(0, 9, 0, 9),
            BorderBrush = Themes.Brushes.Get("AgLineSoftBrush"),
            BorderThickness = index == 0 ? new Thickness(0) : new Thickness(0, 1, 0, 0)
        };

        // Without the icon column the columns are text and trailing only, so callers then use
        // columns 0 and 1.
        if (withIcon)
        {
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        }

        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        return row;
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // A width of exactly 640 counts as wide. The layout is redone only when the width crosses
        // that line, not on every resize.
        bool nowNarrow = e.NewSize.Width < NarrowWidth;
        if (nowNarrow == narrow)
        {
            return;
        }

        narrow = nowNarrow;

        // One column: the right stack goes on top and the left one moves under it.
        RightColumn.Width = narrow
            ? new GridLength(0)
            : new GridLength(1, GridUnitType.Star);
        // With the right column at zero width, a 16 px column spacing would leave a gap beside the
        // single stack.
        DashGrid.ColumnSpacing = narrow ? 0 : 16;
        Grid.SetColumn(RightStack, narrow ? 0 : 1);
        Grid.SetRow(LeftStack, narrow ? 1 : 0);
        // The top margin stands in for the gap between the stacked cards, as the grid sets no row
        // spacing.
        LeftStack.Margin = narrow ? new Thickness(0, 16, 0, 0) : new Thickness(0);
    }

    /// <summary>
    ///     Carry out an activate or deactivate the page was launched for, when it is allowed.
    /// </summary>
    private void StartHandOff(LaunchIntent intent)
    {
        // A hand-off acts only when the view offers the same button, so a launch cannot activate
        // or deactivate what the page itself would not.
        if (intent == LaunchIntent.Activate && view.CanActivate)
        {
            StartActivate();
        }
        else if (intent == LaunchIntent.Deactivate && view.CanDeactivate)
        {
            StartDeactivate();
        }
    }

    private void OnActivate(object sender, RoutedEventArgs e) =>
        StartActivate();

    private void StartActivate()
    {
        PanelModel? model = Model;
        if (model is not null)
        {
            // Activation goes through Run rather than PressAsync, so no refusal tip is shown for
            // it.
            Run(model.ActivateAsync(CancellationToken.None));
        }
    }

    private void OnDeactivate(object sender, RoutedEventArgs e) =>
        StartDeactivate();

    private void StartDeactivate()
    {
        // The refusal tip, if any, points at the deactivate button.
        _ = PressAsync(
            model => model.DeactivateAsync(ConfirmDialog.For(this), CancellationToken.None),
            DeactivateButton,
            "Shields stay up");
    }

    private void OnClear(object sender, RoutedEventArgs e) =>
        _ = PressAsync(
            model => model.ClearActivityAsync(ConfirmDialog.For(this), CancellationToken.None),
            ClearButton,
            "Activity is kept");

    private void OnActivateUnlock(object sender, RoutedEventArgs e)
    {
        PanelModel? model = Model;
        if (model is not null)
        {
            Run(model.ActivatePendingAsync(CancellationToken.None));
        }
    }

    private void OnAttention(object sender, RoutedEventArgs e)
    {
        if (view.Attention is { Opens: { } opens })
        {
            Model?.Select(opens);
        }
    }

    /// <summary>
    /// Both the start and extend buttons land here. The clicked button is the anchor, so a refusal
    /// points at it.
    /// </summary>
    private void OnUlysses(object sender, RoutedEventArgs e) =>
        Run(UlyssesAsync((FrameworkElement)sender));

    private async Task UlyssesAsync(FrameworkElement anchor)
    {
        PanelModel? model = Model;
        if (model is null)
        {
            return;
        }

        // Built from the commitment view and the local time now. The page is on screen when its
        // button is clicked, so the XamlRoot passed below is set.
        UlyssesDialogView shown = UlyssesDialogView.From(
            model.Views.Commitment.Ulysses, DateTimeOffset.Now);
        (double Value, UlyssesUnit Unit)? chosen = await UlyssesLengthDialog.AskAsync(
            XamlRoot!, shown);
        // With no length chosen, nothing is sent.
        if (chosen is { } start)
        {
            await PressAsync(
                picked => picked.ArmUlyssesFromDashboardAsync(
                    start.Value,
                    start.Unit,
                    ConfirmDialog.For(this),
                    CancellationToken.None),
                anchor,
                "Nothing was changed");
        }
    }

    private void OnOpenShields(object sender, RoutedEventArgs e) =>
        Model?.Select(PanelPage.Shields);

    private void OnOpenCommitment(object sender, RoutedEventArgs e) =>
        Model?.Select(PanelPage.Commitment);

    private void OnFirstClose(object sender, RoutedEventArgs e) =>
        Model?.DismissFirstRun(PanelPage.Dashboard);

    private void OnOpenStep(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: PanelPage opens })
        {
            Model?.Select(opens);
        }
    }

    /// <summary>
    ///     Send a change to the service and show what it refused, anchored to the control.
    /// </summary>
    private async Task PressAsync(Func<PanelModel, Task<string>> action,
        FrameworkElement anchor, string title)
    {
        // Read once, so the null check and the action see the same model.
        PanelModel? model = Model;

        if (model is null)
        {
            return;
        }

        string notice;
        try
        {
            // Resume on the UI thread, where the anchor and the tip live.
            notice = await action(model).ConfigureAwait(true);
        }
        catch (Exception)
        {
            // A thrown action ends the press with no tip, and the exception is not rethrown.
            return;
        }

        // An empty notice means nothing was refused, so no tip opens.
        if (notice.Length > 0)
        {
            // The tip opens on a later dispatcher turn rather than inside this continuation.
            DispatcherQueue.TryEnqueue(() => ShowRefusal(anchor, title, notice));
        }
    }

    private void ShowRefusal(FrameworkElement anchor, string title, string notice)
    {
        RefusalTip.Target = anchor;
        RefusalTip.Title = title;
        RefusalTip.Subtitle = notice;
        // The tip takes the anchor's automation id plus "-tip". An anchor with id "a" gives
        // "a-tip", and one with no id gives "-tip".
        AutomationProperties.SetAutomationId(RefusalTip,
            AutomationProperties.GetAutomationId(anchor) + "-tip");
        RefusalTip.IsOpen = true;
    }

    private static Visibility Show(bool visible) =>
        visible ? Visibility.Visible : Visibility.Collapsed;
}
