/*
 * Hosts the panel's window shell and repaints it from each ShellView the model publishes. The
 * constructor wires model commands into hosted controls, builds the page-to-item index and the
 * lock row, and gives the model a way to run actions on the UI thread; it also starts polling and
 * feed watching once the root loads. Render fans each view out to the paint methods, then
 * navigates the page frame. State carried between renders (wizardUp, reportUp, flash,
 * closedNotice, saidByBar, lockRow with lockClock) decides transitions, such as leaving setup or
 * keeping a closed notice down.
 */
using System.Diagnostics;
using System.IO;
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using static TalbeRia.ControlPanel.PanelModel;

namespace TalbeRia.ControlPanel;

public sealed partial class MainWindow : Window
{
    private readonly Pill lockPill = new("lock-health");
    private LockScreenView lockShown = LockScreenView.Hidden;
    /// <summary>
    /// Shown in PillHost. PaintPill gives it and pressPill the same tone and text, and visibility
    /// decides which host shows.
    /// </summary>
    private readonly Pill healthPill = new("rail-health");
    private readonly Pill pressPill = new(null) { Chevron = true };
    private readonly UnlockCard unlockCard = new();
    private readonly UnlockCard youthCard = new();

    /// <summary>
    /// Brush key the shield nav image was last tinted with. It starts as AgTextBrush to match the
    /// icon created in the constructor, so the first unselected paint does not retint it.
    /// </summary>
    private string shieldTone = "AgTextBrush";
    private readonly FontIcon lockIcon = AgResources.Icon("\uE72E", 16, "AgGoldInkBrush");
    private readonly TextBlock lockTitle = new();
    private readonly TextBlock lockSub = new();
    private readonly FontIcon lockChevron = AgResources.Icon("\uE76C", 14, "AgMutedBrush");
    private readonly Grid lockContent = new() { ColumnSpacing = 10 };
    /// <summary>
    /// Measures time since the last PaintLockRow. The one-second tick passes its elapsed time to
    /// the stored row.
    /// </summary>
    private readonly Stopwatch lockClock = new();
    private LockRowView lockRow = new();
    /// <summary>
    /// The notice currently in NoticeBar. OnNoticeClosed reads it to learn which key the X closed.
    /// </summary>
    private NoticeView shownNotice = NoticeView.Hidden;

    public MainWindow(PanelModel model)
    {
        // Checked first because every later step reads Model.
        Model = model ?? throw new ArgumentNullException(nameof(model));
        InitializeComponent();

        // Shell-owned chrome: one command pair for the whole panel.
        GeneralBar.SetCommands(Model.ActivateCommand, Model.CancelRequestCommand);
        PillHost.Content = healthPill;
        // Marked Raw so UI automation does not list the pill as its own element inside the pill
        // button.
        AutomationProperties.SetAccessibilityView(pressPill, AccessibilityView.Raw);
        PillButtonHost.Content = pressPill;

        // One unlock card on the Dashboard and a second on the Youth page; both relock through the model.
        unlockCard.RelockCommand = Model.RelockCommand;
        UnlockCardHost.Content = unlockCard;
        youthCard.RelockCommand = Model.RelockCommand;
        YouthCardHost.Content = youthCard;
        // The by-page container index, in PanelPage declaration order.
        navItems = new (PanelPage page, NavigationViewItem item)[]
        {
            (PanelPage.Dashboard, DashboardItem),
            (PanelPage.Shields, ShieldsItem),
            (PanelPage.Schedules, SchedulesItem),
            (PanelPage.Youth, YouthItem),
            (PanelPage.Commitment, CommitmentItem),
            (PanelPage.Preferences, PreferencesItem),
            (PanelPage.Account, AccountItem),
        }.ToDictionary(it => it.page, it => it.item);

        // Shields gets an image icon, so PaintNav retints it through ShieldMark.Tint instead of
        // setting Foreground.
        ShieldsItem.Icon = ShieldMark.CreateIcon("AgTextBrush", NavIconSize);

        // These build the hosted parts, including lockTimer and lockContent's columns, before the
        // Render at the end of the constructor paints them.
        BuildLockRow();
        BuildLockScreen();
        WireReport();

        WindowIcon.Apply(this);

        // One title bar: the content extends into it and TitleDrag is the drag region.
        ExtendIntoTitleBar();

        Wizard.Attach(Model);
        WatchClipboard();

        // The delegate handed to RunOnUi runs an action inline when already on the UI thread and
        // otherwise queues it on this window's queue.
        var queue = DispatcherQueue;
        Model.RunOnUi(action =>
        {
            if (queue.HasThreadAccess) action();
            else queue.TryEnqueue(() => action());
        });
        Title = "TalbeRia";
        WindowPlacement.Apply(this);
        // Every publish re-renders the shell from its Shell view.
        Model.Published += (_, views) => Render(views.Shell);

        // On load the minimum size is applied, and applied again whenever the XamlRoot changes.
        // One refresh is then awaited through Run, so a failed refresh cannot escape the handler.
        Root.Loaded += async (_, _) =>
        {
            WindowPlacement.UpdateMinimum(this);
            if (Root.XamlRoot is { } root)
                root.Changed += (_, _) => WindowPlacement.UpdateMinimum(this);

            await Run(Model.RefreshAsync(CancellationToken.None));

            // A capture neither polls nor watches.
            if (!CaptureMode)
            {
                refreshTimer = DispatcherQueue.CreateTimer();
                // Polls every two seconds, and each tick's refresh also goes through Run.
                refreshTimer.Interval = TimeSpan.FromSeconds(2);
                refreshTimer.Tick += async (_, _) => await Run(Model.RefreshAsync(CancellationToken.None));
                refreshTimer.Start();
                WatchFeed();
            }
        };

        // Null-conditional because a capture never creates refreshTimer or feedWatcher.
        Closed += (_, _) =>
        { feedWatcher?.Dispose(); lockTimer?.Stop(); refreshTimer?.Stop(); };

        // First paint from the model's current views, before any publish arrives.
        Render(Model.Views.Shell);
    }

    public PanelModel Model { get; }

    /// <summary>
    /// Set by the process that captures the panel, never by the live panel. A capture never starts the
    /// refresh timer or the feed watcher.
    /// </summary>
    public bool CaptureMode { get; set; }

    private void ExtendIntoTitleBar()
    {
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(TitleDrag);
        // Without customization support only the drag region applies, and the caption buttons keep
        // their default colors.
        if (!Microsoft.UI.Windowing.AppWindowTitleBar.IsCustomizationSupported()) return;

        var bar = AppWindow.TitleBar;
        // Caption button backgrounds are transparent at rest; hover uses the raised brush and
        // press uses the hover brush, both with strong text.
        var clear = Brushes.Clear().Color;
        var caption = Brushes.Get("AgMutedBrush").Color;
        var captionStrong = Brushes.Get("AgTextStrongBrush").Color;
        bar.ButtonBackgroundColor = clear;
        bar.ButtonInactiveBackgroundColor = clear;
        bar.ButtonForegroundColor = caption;
        bar.ButtonInactiveForegroundColor = caption;
        bar.ButtonHoverBackgroundColor = Brushes.Get("AgRaisedBrush").Color;
        bar.ButtonHoverForegroundColor = captionStrong;
        bar.ButtonPressedBackgroundColor = Brushes.Get("AgHoverBrush").Color;
        bar.ButtonPressedForegroundColor = captionStrong;
    }

    private void BuildLockRow()
    {
        var ink = (Microsoft.UI.Xaml.Media.FontFamily)Microsoft.UI.Xaml.Application.Current.Resources["AgFontBody"];
        // Three columns: the icon (auto, column 0 by default), the text (star, column 1) and the
        // chevron (auto, column 2).
        lockContent.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        lockContent.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        lockContent.ColumnDefinitions.Add(new() { Width = GridLength.Auto });

        lockTitle.FontFamily = ink; lockTitle.FontSize = 13;
        lockTitle.FontWeight = Microsoft.UI.Text.FontWeights.SemiBold;
        lockTitle.Foreground = Brushes.Get("AgTextStrongBrush");
        lockTitle.TextWrapping = TextWrapping.Wrap;
        lockSub.FontFamily = ink; lockSub.FontSize = 12;
        lockSub.Foreground = Brushes.Get("AgMutedBrush");
        lockSub.TextWrapping = TextWrapping.Wrap;
        // The countdown is figures: they must not ride a proportional run's width as the digits change.
        Typography.SetNumeralAlignment(lockSub, FontNumeralAlignment.Tabular);

        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Children = { lockTitle, lockSub } };
        Grid.SetColumn(text, 1);
        Grid.SetColumn(lockChevron, 2);
        lockContent.Children.Add(lockIcon);
        lockContent.Children.Add(text);
        lockContent.Children.Add(lockChevron);
        lockIcon.VerticalAlignment = VerticalAlignment.Center;
        lockChevron.VerticalAlignment = VerticalAlignment.Center;

        // One read a second.
        lockTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        // Only the subtitle is recomputed, from the last painted row and the time since that
        // paint, for example about three seconds after it. Title, icon and automation name stay as
        // painted.
        lockTimer.Tick += (_, _) => lockSub.Text = lockRow.SubAfter(lockClock.Elapsed);
    }

    private void Render(ShellView view)
    {
        // Set first so bindings see the new view before the imperative paints run.
        Root.DataContext = view;

        // The first Publish past the end of setup hands the window to the dashboard, once.
        var leaving = view.WizardEnds(wizardUp);
        wizardUp = view.WizardStays(wizardUp);
        if (leaving && Model.ShowDashboardAfterSetup())
            return;

        // The lock screen hides the nav pane and disables the page while it is up.
        var lockHides = view.LockScreen.Visible && !reportUp && !wizardUp;
        // Nav and page show only with no report, no wizard, no lock screen and no startup. While
        // the wizard is up, a visible lock screen does not count as hiding, because the wizard
        // owns the window.
        var showsChild = !reportUp && !wizardUp && !lockHides && !view.Starting;
        Nav.Visibility = showsChild ? Visibility.Visible : Visibility.Collapsed;

        // The report outranks the wizard: with both up, the wizard stays collapsed.
        Wizard.Visibility = wizardUp && !reportUp ? Visibility.Visible : Visibility.Collapsed;

        // The drag strip starts beside the nav pane while the pane shows.
        TitleDrag.Margin = new Thickness(showsChild ? RailWidth : 0, 0, 0, 0);

        PaintLockScreen(view, lockHides);

        PaintPill(view);

        PaintLockRow(view.LockRow);

        unlockCard.View = view.UnlockCard;
        youthCard.View = view.YouthCard;
        YouthCardHost.Visibility = view.YouthCard is null ? Visibility.Collapsed : Visibility.Visible;

        PaintNav(view);
        VersionText.Text = view.VersionLine;
        // An empty version line hides the footer link.
        VersionLink.Visibility = view.VersionLine.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        AutomationProperties.SetName(VersionLink, view.VersionLine);
        AutomationProperties.SetHelpText(VersionLink, view.VersionTip);
        PaintBars(view);

        PaintHeader(view.Header);

        PaintStateBar(view);

        // The page is disabled when the view marks it inert or when the page area is not showing.
        PageFrame.IsEnabled = !view.PageInert && showsChild;

        PageScroll.IsTabStop = false;

        // Closed and FirstRun have no screen of their own; the dashboard stands in.
        var pageType = PageTypes.GetValueOrDefault(view.Page, typeof(Pages.DashboardPage));
        // Navigates only when the type differs, so a re-render on the same page keeps the page
        // instance.
        if (PageFrame.CurrentSourcePageType != pageType)
            PageFrame.Navigate(pageType, Model, new SuppressNavigationTransitionInfo());
    }

    private void PaintPill(ShellView view)
    {
        healthPill.Tone = view.Pill;
        healthPill.Text = view.Badge;

        pressPill.Tone = view.Pill;
        pressPill.Text = view.Badge;
        // Exactly one of PillButton and PillFit is visible.
        PillButton.Visibility = view.PillOpensDashboard ? Visibility.Visible : Visibility.Collapsed;
        PillFit.Visibility = view.PillOpensDashboard ? Visibility.Collapsed : Visibility.Visible;
    }

    private void OpenDashboard()
    {
        Model.Select(PanelPage.Dashboard);
        // Scrolls to the top without animation; the null arguments keep the horizontal offset and
        // zoom.
        PageScroll.ChangeView(null, 0, null, disableAnimation: true);
    }

    private void OnPillPressed(object sender, RoutedEventArgs e) => OpenDashboard();
    private void OnVersionPressed(object sender, RoutedEventArgs e)
    {
        Model.OpenUpdates();
        PageScroll.ChangeView(null, 0, null, disableAnimation: true);
    }

    /// <summary>
    /// The footer link's underline on hover.
    /// </summary>
    private void OnVersionPointerEntered(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        => VersionText.TextDecorations = Windows.UI.Text.TextDecorations.Underline;
    private void OnVersionPointerExited(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        => VersionText.TextDecorations = Windows.UI.Text.TextDecorations.None;

    /// <summary>
    /// The notice's action sends the admin to the Dashboard.
    /// </summary>
    private void OnNoticeAction(object sender, RoutedEventArgs e) => OpenDashboard();

    private void PaintBars(ShellView view)
    {
        // Only the first bar is shown, and null clears it when there are none.
        GeneralBar.View = view.Bars.Count > 0 ? view.Bars[0] : null;
    }

    private void PaintHeader(PageHeaderView header)
    {
        PageTitle.Text = header.Title;

        // Rebuilt on each render. Strong runs get semi-bold weight and the text brush; the others
        // inherit the block's style.
        PageSubtitle.Inlines.Clear();
        foreach (var run in header.Subtitle)
            PageSubtitle.Inlines.Add(run.Strong
                ? new Microsoft.UI.Xaml.Documents.Run { Text = run.Text, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, Foreground = Brushes.Get("AgTextBrush") }
                : new Microsoft.UI.Xaml.Documents.Run { Text = run.Text });
        PageSubtitle.Visibility = header.ShowSubtitle ? Visibility.Visible : Visibility.Collapsed;

        var save = Model.SaveIndicatorFor(header.Page);
        // Assigned only for a different instance, so repeated renders with the same indicator
        // leave the control alone.
        if (!ReferenceEquals(PageSave.Model, save)) PageSave.Model = save;
    }

    private void PaintLockRow(LockRowView row)
    {
        lockRow = row;
        // Re-anchored on every paint: the tick computes "now" from here.
        lockClock.Restart();
        lockIcon.Glyph = AgResources.GlyphFor(row.Glyph);
        lockIcon.Foreground = Brushes.Get(row.Live ? "AgGoldInkBrush" : "AgMutedBrush");
        lockTitle.Text = row.Title;
        lockSub.Text = row.Sub;
        lockChevron.Visibility = row.Pressable ? Visibility.Visible : Visibility.Collapsed;

        // One sentence for assistive tech.
        var sentence = row.Title + ". " + row.Sub;
        AutomationProperties.SetName(LockPlain, sentence);
        AutomationProperties.SetName(LockButton, sentence);

        // lockContent can have only one parent, so it is detached from the other host before being
        // placed; WinUI rejects an element that is still the child of another.
        if (row.Pressable)
        {
            if (ReferenceEquals(LockPlain.Child, lockContent)) LockPlain.Child = null;
            LockButton.Content = lockContent;
        }
        else
        {
            if (ReferenceEquals(LockButton.Content, lockContent)) LockButton.Content = null;
            LockPlain.Child = lockContent;
        }
        LockButton.Visibility = row.Pressable ? Visibility.Visible : Visibility.Collapsed;
        // The plain host hides when the row is pressable or is an unlock card.
        LockPlain.Visibility = row.Pressable || row.IsUnlockCard ? Visibility.Collapsed : Visibility.Visible;

        // An unlock card counts on its own, so this row's timer runs only for a plain countdown.
        if (row.Counts && !row.IsUnlockCard) lockTimer?.Start();
        else lockTimer?.Stop();
    }

    // ---------- navigation states ----------

    private void PaintNav(ShellView view)
    {
        foreach (var item in view.Nav)
        {
            // Every nav entry's page must be in navItems, because the indexer has no fallback.
            var container = navItems[item.Page];
            var brush = item.Selected ? "AgBrandBrush" : "AgTextBrush";

            // The shield mark is an image and is re-tinted only when its tone changes.
            if (container.Icon is ImageIcon shield)
            {
                if (!string.Equals(shieldTone, brush, StringComparison.Ordinal))
                {
                    shieldTone = brush;
                    ShieldMark.Tint(shield, brush, NavIconSize);
                }
            }
            else if (container.Icon is { } icon)
                icon.Foreground = Brushes.Get(brush);

            // An equal SelectedItem still gets applied, repainting the row each time.
            if (item.Selected && !ReferenceEquals(Nav.SelectedItem, container)) Nav.SelectedItem = container;
        }

        YouthFlag.Text = "Armed".ToUpperInvariant();
        // The youth flag shows only while the view reports youth as armed.
        YouthFlag.Visibility = view.YouthArmed ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// The state bar (ShellView.Notice picks the ONE notice and its button). A notice closed with its
    /// button stays closed while its key stays the same; a new key opens it again.
    /// </summary>
    private void PaintStateBar(ShellView view)
    {
        ServiceBar.IsOpen = view.ShowServiceBar;
        // Clearing flash when the service bar closes keeps the retry message from returning with a
        // later outage.
        if (!view.ShowServiceBar) flash = null;

        var notice = view.Notice(flash, null);
        // A closure survives only while the same key stays visible. For example, after K is
        // closed, a render with K keeps it hidden; L resets closedNotice and shows; K later shows
        // again.
        closedNotice = notice.Visible && notice.Key == closedNotice ? closedNotice : null;
        if (closedNotice is not null) notice = NoticeView.Hidden;
        shownNotice = notice;
        if (notice.Visible)
        {
            NoticeBar.Severity = notice.Severity switch
            {
                NoticeSeverity.Error or NoticeSeverity.Problem => InfoBarSeverity.Error,
                NoticeSeverity.Success => InfoBarSeverity.Success,
                NoticeSeverity.Warning => InfoBarSeverity.Warning,
                _ => InfoBarSeverity.Informational,
            };
            NoticeBar.Title = notice.Title;
            NoticeBar.Message = notice.Body;
            NoticeAction.Content = notice.ActionText;
            // The action button shows only when the notice carries a non-default action.
            NoticeAction.Visibility = notice.Action == default(NoticeAction) ? Visibility.Collapsed : Visibility.Visible;
        }
        NoticeBar.IsOpen = notice.Visible;

        var anything = view.ShowServiceBar || view.Bars.Count > 0 || notice.Visible;
        StateBar.Visibility = anything ? Visibility.Visible : Visibility.Collapsed;

        // The wait bar announces once when it starts saying it, at low priority so other updates go first.
        if (view.WaitBarSaysIt && !saidByBar)
            _ = DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, GeneralBar.Announce);
        saidByBar = view.WaitBarSaysIt;
    }

    private void OnNoticeClosed(InfoBar sender, InfoBarClosedEventArgs args)
    {
        // Only the X leaves a closure behind: remember what was closed so the same notice stays down.
        if (args.Reason == InfoBarCloseReason.CloseButton && shownNotice.Visible)
        {
            closedNotice = shownNotice.Key;
            shownNotice = NoticeView.Hidden;
            // Recomputed without the notice. The general bar's current visibility stands in for
            // the view's bar count.
            StateBar.Visibility = ServiceBar.IsOpen || GeneralBar.Visibility == Visibility.Visible
                ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// The X's AutomationId. The lookup finds it by name rather than by child index.
    /// </summary>
    private void OnNoticeLoaded(object sender, RoutedEventArgs e)
    {
        // Applying the template first makes the close button exist in the visual tree so the
        // search can find it.
        NoticeBar.ApplyTemplate();
        if (FindNamed(NoticeBar, "CloseButton") is { } close)
            AutomationProperties.SetAutomationId(close, "bar-notice-close");
    }

    /// <summary>The descendant with that Name, or null.</summary>
    private static FrameworkElement? FindNamed(DependencyObject parent, string name)
    {
        // Depth-first and preorder: a child is tested before its descendants, and the first match
        // wins.
        var count = VisualTreeHelper.GetChildrenCount(parent);
        for (var index = 0; index < count; index++)
        {
            var child = VisualTreeHelper.GetChild(parent, index);
            if (child is FrameworkElement element && element.Name == name) return element;
            if (FindNamed(child, name) is { } found) return found;
        }
        return null;
    }

    private void WatchFeed()
    {
        // A null or empty directory leaves the feed unwatched.
        var directory = Path.GetDirectoryName(ShieldActionFeed.DefaultPath());
        if (string.IsNullOrEmpty(directory)) return;
        try
        {
            Directory.CreateDirectory(directory);
            // Watches only feed.json; change, create and rename each ask the model to refresh the
            // feed. FileSystemWatcher raises these events on a background thread.
            var watcher = new FileSystemWatcher(directory, "feed.json")
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
            };
            watcher.Changed += (_, _) => Model.RefreshFeed();
            watcher.Created += (_, _) => Model.RefreshFeed();
            watcher.Renamed += (_, _) => Model.RefreshFeed();
            watcher.EnableRaisingEvents = true;
            feedWatcher = watcher;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        { }
    }

    // ---------- handlers ----------

    private void OnNavInvoked(NavigationView sender, NavigationViewItemInvokedEventArgs args)
    {
        // The item's Tag must be a PanelPage name; anything else is ignored.
        if (args.InvokedItemContainer is { Tag: string tag } && Enum.TryParse<PanelPage>(tag, out var page))
            Model.Select(page);
    }

    /// <summary>
    /// Fire-and-forget through Run, so a failure in opening the unlock flow is swallowed.
    /// </summary>
    private void OnLockRow(object sender, RoutedEventArgs e) => _ = Run(Model.OpenUnlockAsync(CancellationToken.None));
    private void OnServiceRetry(object sender, RoutedEventArgs e) => _ = RetryAsync();

    private async Task RetryAsync()
    {
        await Run(Model.RefreshAsync(CancellationToken.None));
        // If a fresh read shows the service running, no message is added.
        if (!Model.Views.Shell.ShowServiceBar) return;

        // Still down after a fresh read: say so beside the bar.
        flash = "Still not running. TalbeRia keeps trying on its own.";
        Render(Model.Views.Shell);
    }

    /// <summary>
    /// Awaits the task and discards every exception, cancellation included, so callers can fire and
    /// forget.
    /// </summary>
    internal static async Task Run(Task task)
    {
        try
        {
            await task;
        }
        catch (Exception)
        {
        }
    }
}
