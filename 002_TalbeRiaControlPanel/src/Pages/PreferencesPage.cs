/*
 * Shows the preferences view model in WinUI controls and sends the user's choices back to the
 * panel model. Render takes the model's views and overlays the page's own state, the running
 * bundle export and the tip anchor. It stores the result in `view` and calls one renderer per
 * section. Event handlers check `view` before acting, run a model call through Run, then call
 * Repaint to render again. The constructor must build every control before the first Render. The
 * fields busy, tipAnchor, tipShown, frozenTip and dismissedPath carry state between the renderers
 * and the handlers.
 */
using System.Globalization;
using TalbeRia.ControlPanel.Controls;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace TalbeRia.ControlPanel.Pages;

public sealed partial class PreferencesPage : PanelPageBase
{
    /// <summary>
    /// Width below which the bundle grid folds to one column: at 600 the full box moves to row 1,
    /// column 0; at 640 or more it stays beside the redacted box.
    /// </summary>
    private const double OneColumnBelow = 640;

    /// <summary>
    /// How long the copy button reads "Copied" before it switches back.
    /// </summary>
    private static readonly TimeSpan CopiedFor = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Last rendered view, replaced on every Render and by ShowUpdates; every handler reads its
    /// guards from here instead of from the model.
    /// </summary>
    private PreferencesView view = new();
    /// <summary>
    /// These badges are built once with empty text and kept, so each render only calls Apply on the
    /// same instance that already sits in the tree.
    /// </summary>
    private readonly Tag recommendedTag = new(string.Empty, TagTone.Plain, null, "pf-redact-tag");
    private readonly LockBadge redactLock = new(string.Empty, string.Empty, plain: false, "pf-redact-lock");
    private readonly LockBadge retentionLock = new(string.Empty, string.Empty, plain: false, "pf-retention-lock");
    private readonly LockBadge channelLock = new(string.Empty, string.Empty, plain: false, "pf-channel-lock");
    private readonly LockBadge fullLock = new(string.Empty, string.Empty, plain: false, "pf-bundle-full-lock");
    private readonly SegmentedChoice retentionChoice;
    private readonly SegmentedChoice channelChoice;
    private readonly ControlRow retentionRow;
    private readonly ControlRow channelRow;
    private readonly TextBlock includeVersion;
    private readonly DispatcherTimer copiedTimer = new() { Interval = CopiedFor };
    private readonly SettingsFileCard settingsFile = new();
    /// <summary>
    /// One cached LockBadge per device slot, with the "text|tip" key last applied to it, so Apply
    /// runs only when that text changes.
    /// </summary>
    private readonly Dictionary<string, (string Key, LockBadge Badge)> deviceBadges = new();

    /// <summary>
    /// Which bundle export is running, or null when none is; it blocks a second export and is
    /// copied into the view on each Render.
    /// </summary>
    private BundleKind? busy;
    /// <summary>
    /// Control the refusal tip should point at after a refused change; None means no service tip is
    /// wanted.
    /// </summary>
    private PreferencesAnchor tipAnchor;
    /// <summary>
    /// Tip text now on screen, so a render that brings the same text leaves the open tip alone.
    /// </summary>
    private string tipShown = string.Empty;
    /// <summary>
    /// Support path whose done bar the user closed; the bar stays hidden while the view reports
    /// this same path.
    /// </summary>
    private string dismissedPath = string.Empty;
    private bool narrow;
    /// <summary>
    /// Last manual-step list bound, so ItemsSource is reset only when the view supplies a different
    /// list.
    /// </summary>
    private ViewList<ManualStep> shownSteps;
    /// <summary>
    /// Whether the last device action reported Applied; RenderNotice uses it to pick Success or
    /// Error.
    /// </summary>
    private bool deviceNoticeApplied;
    /// <summary>
    /// True while the tip shows a frozen refusal, so RenderTip does not close it for lack of
    /// service text; cleared when the tip closes.
    /// </summary>
    private bool frozenTip;

    public PreferencesPage()
    {
        InitializeComponent();

        SectionSupport.Text = "Help and support".ToUpperInvariant();
        SectionDevice.Text = CustomerCopy.PreferencesSectionDevice.ToUpperInvariant();

        // Segment values are day counts in invariant digits, because OnRetentionChosen parses them
        // back with int.TryParse.
        retentionChoice = new SegmentedChoice(
            "pf-retention",
            "Keep recent activity for",
            PreferencesView.RetentionChoices
                .Select(days => (days.ToString(CultureInfo.InvariantCulture), CustomerCopy.PreferencesRetentionDays(days)))
                .ToList());
        retentionChoice.Chosen += OnRetentionChosen;
        retentionRow = new ControlRow(retentionChoice)
        {
            ControlId = "pf-retention",
            Label = "Keep recent activity for",
            Help = "The Dashboard's list of what your shields closed. It stays on this PC. Shortening erases older entries.",
            Badge = retentionLock,
        };
        RetentionSlot.Content = retentionRow;

        // The values "stable", "early" and "beta" must match ChannelValue and OnChannelChosen, or
        // the selection and the model will disagree.
        channelChoice = new SegmentedChoice(
            "pf-channel",
            "Release channel",
            [
                ("stable", "Stable"),
                ("early", "Pre-release"),
                ("beta", "Beta"),
            ]);
        channelChoice.Chosen += OnChannelChosen;
        channelRow = new ControlRow(channelChoice)
        {
            ControlId = "pf-channel-row-control",
            Label = "Release channel",
            Help = "Chooses how early this PC gets Decision Engine changes. Beta gets them first, before they are tested.",
            Badge = channelLock,
        };
        ChannelSlot.Content = channelRow;

        (string Name, string What, string Id)[] channelRows =
        {
            ("Stable", "Tested the longest. Recommended for most people.", "pf-channel-what-stable"),
            ("Pre-release", "Changes a little sooner, once they have passed our testing.", "pf-channel-what-early"),
            ("Beta", "Changes first, before they are tested. A shield can misjudge more often.", "pf-channel-what-beta"),
        };
        // Line order must follow v.Channels, because RenderChannel pairs these lines with it by
        // position.
        foreach ((string name, string what, string id) in channelRows)
        {
            ChannelList.Children.Add(ChannelLine(name, what, id));
        }

        LockBadge startupBadge = new(
            "Always on",
            "TalbeRia always starts with Windows.",
            plain: true, "pf-startup-badge");
        // The startup row holds only a plain badge, so there is nothing here the user can change.
        StartupSlot.Content = new ControlRow(startupBadge)
        {
            ControlId = "pf-startup-row-control",
            Label = "Starts with Windows",
            Help = "Protection starts when Windows starts, before anyone signs in.",
        };

        recommendedTag.Text = "Recommended";
        RedactRow.Badge = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children = { recommendedTag, redactLock },
        };
        RedactRow.Toggled += OnRedact;

        Tag bundleKind = new("No unlock needed", TagTone.Plain, null, "pf-bundle-redacted-tag");
        RedactedTagSlot.Content = bundleKind;
        FullBadgeSlot.Content = fullLock;

        Bullets(RedactedItems, CustomerCopy.PreferencesBundleRedactedItems);
        Bullets(FullItems, CustomerCopy.PreferencesBundleFullItems);

        // The third item is left empty on purpose; its text is filled from the view by RenderHelp.
        Bullets(HelpInclude,
        [
            "What happened, and what you expected instead.",
            "The day and time, as close as you can.",
            string.Empty,
            "A redacted support bundle, from the card below.",
        ]);
        // Bullets builds each item as a grid with the bullet at child 0 and the text at child 1,
        // so this is the third item's text; reordering the list breaks this cast.
        includeVersion = (TextBlock)((Grid)HelpInclude.Children[2]).Children[1];

        HelpCopy.Content = "Copy address";
        // One-shot timer: the tick stops it and restores the label.
        copiedTimer.Tick += (_, _) =>
        {
            copiedTimer.Stop();
            HelpCopy.Content = "Copy address";
        };
        // Stops the timer on unload so it does not fire while the page is off screen.
        Unloaded += (_, _) => copiedTimer.Stop();

        CommitmentParts.Style(UninstallButton, "Prepare to uninstall", AgButtonKind.Secondary);
        CommitmentParts.Style(
            ResetButton,
            "Reset setup",
            AgButtonKind.DangerQuiet);
        CommitmentParts.Style(
            QuitButton,
            "Quit",
            AgButtonKind.DangerQuiet);

        // Closing the tip by any means ends the frozen state, so later renders may close or
        // retarget it again.
        RefusalTip.Closed += (_, _) => frozenTip = false;

        // Puts the settings-file card just before the device card.
        Cards.Children.Insert(Cards.Children.IndexOf(DeviceCard), settingsFile);
    }

    protected override void Attach(PanelModel model) => settingsFile.Attach(model);

    protected override void Render(PanelViews views)
    {
        ArgumentNullException.ThrowIfNull(views);
        // Overlays busy and tipAnchor, which the model does not hold, so each section renderer
        // sees them in one record.
        PreferencesView current = views.Preferences with
        {
            Busy = busy,
            TipAnchor = tipAnchor,
        };
        view = current;

        Show(DownState, current.ShowDisconnected);
        Show(Cards, current.ShowPages);

        RenderUpdates(current);
        RenderPrivacy(current);
        RenderChannel(current);
        RenderBundle(current);
        RenderHelp(current);
        RenderDevice(current);
        RenderNotice(current);
        RenderTip(current);
        settingsFile.Show(views.SettingsFile);
        // Scrolling runs after all sections are rendered, so the updates card already has its
        // final content.
        ScrollToTarget(current);
        // StartHandOff is given to ResumeHandOff as the handler for this page's launch intent.
        ResumeHandOff(PanelPage.Preferences, StartHandOff);
    }

    private void StartHandOff(LaunchIntent intent)
    {
        // Only Quit acts; it takes the same frozen check and confirmation as the Quit button.
        if (intent == LaunchIntent.Quit)
        {
            StartQuit();
        }
    }

    /// <summary>
    /// Updates only the updates section and keeps the rest of the last view, without a full Render.
    /// </summary>
    internal void ShowUpdates(UpdatesView updates)
    {
        ArgumentNullException.ThrowIfNull(updates);
        view = view with { Updates = updates };
        RenderUpdates(view);
    }

    private void RenderUpdates(PreferencesView v)
    {
        VersionValue.Text = v.VersionText;
        UpdatesView updates = v.Updates;

        Phase.DataContext = updates;
        // The Ring icon shows the progress ring in place of the glyph; any icon not listed falls
        // to the default glyph with the accent brush.
        bool spinning = updates.PhaseIcon == PhaseIcon.Ring;
        PhaseRing.Visibility = spinning ? Visibility.Visible : Visibility.Collapsed;
        PhaseGlyph.Visibility = spinning ? Visibility.Collapsed : Visibility.Visible;
        (string phaseGlyph, string tone) = updates.PhaseIcon switch
        {
            PhaseIcon.Success => ("\uE72C", "AgAccentInkBrush"),
            PhaseIcon.Info => ("\uE946", "AgInfoInkBrush"),
            PhaseIcon.Error => ("\uE783", "AgDangerInkBrush"),
            _ => ("\uE930", "AgAccentInkBrush"),
        };
        PhaseGlyph.Glyph = phaseGlyph;
        PhaseGlyph.Foreground = Themes.Brushes.Get(tone);
        Phase.Background = Themes.Brushes.Get(updates.IsManual ? "AgInfoWashBrush" : "AgRaisedBrush");
        Phase.BorderBrush = Themes.Brushes.Get(updates.IsManual ? "AgInfoLineBrush" : "AgLineBrush");

        // object.Equals also handles null on either side; skipping an unchanged list keeps the
        // items control from rebuilding its items.
        if (!object.Equals(shownSteps, updates.ManualSteps))
        {
            shownSteps = updates.ManualSteps;
            ManualSteps.ItemsSource = updates.ManualSteps;
        }

        DownloadButton.Style = AgResources.ButtonStyle(
            updates.DownloadIsPrimary ? AgButtonKind.Primary : AgButtonKind.Secondary);
        // Primary wins over quiet; with neither flag set the button is Secondary.
        CheckUpdatesButton.Style = AgResources.ButtonStyle(
            updates.CheckUpdatesIsPrimary
                ? AgButtonKind.Primary
                : updates.CheckUpdatesIsQuiet ? AgButtonKind.Quiet : AgButtonKind.Secondary);
    }

    private void ScrollToTarget(PreferencesView v)
    {
        // Scrolls only for the "sb-updates" target, only when pages are shown, and only when
        // TakePreferencesTarget returns true; low priority lets layout finish first.
        if (v.ScrollTarget != "sb-updates"
            || !v.ShowPages
            || Model is not { } model
            || !model.TakePreferencesTarget())
        {
            return;
        }

        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, ShowUpdatesCard);
    }

    private void ShowUpdatesCard()
    {
        // Before load or layout the card has no height to scroll to, so the attempt waits for
        // Loaded.
        if (!IsLoaded || UpdatesCard.ActualHeight <= 0)
        {
            Loaded += OnLoadedOneShot;
            return;
        }

        // The target rectangle starts 16 above the card and ratio 0 aligns it to the top, leaving
        // a small gap above the card; then the first focusable control gets focus.
        UpdatesCard.StartBringIntoView(new BringIntoViewOptions
        {
            AnimationDesired = false,
            VerticalAlignmentRatio = 0,
            TargetRect = new Windows.Foundation.Rect(0, -16, UpdatesCard.ActualWidth, UpdatesCard.ActualHeight + 16),
        });
        (FocusManager.FindFirstFocusableElement(UpdatesCard) as Control)?.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Removes itself first so it runs once, then retries at low priority through the same checks.
    /// </summary>
    private void OnLoadedOneShot(object sender, RoutedEventArgs e)
    {
        Loaded -= OnLoadedOneShot;
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, ShowUpdatesCard);
    }

    private void OnCheckForUpdates(object sender, RoutedEventArgs e)
    {
        if (Model is not { } model || !view.Updates.ControlsEnabled || !view.Updates.UpdateCheckEnabled)
        {
            return;
        }

        // Both flags must be on; either off makes the click do nothing.
        Run(model.CheckForUpdatesAsync(CancellationToken.None));
    }

    private void OnUnlock(object sender, RoutedEventArgs e)
    {
        if (Model is not { } model || !view.Updates.ControlsEnabled)
        {
            return;
        }

        // Prepare runs the upgrade preparation; any other unlock action unlocks settings.
        Run(view.Updates.Unlock == UnlockAction.Prepare ? model.PrepareUpgradeAsync(CancellationToken.None) : model.UnlockSettingsAsync(CancellationToken.None));
    }

    private void OnDownload(object sender, RoutedEventArgs e)
    {
        if (!view.Updates.ControlsEnabled)
        {
            return;
        }

        // Needs no model, only enabled controls; the page opens in the system's default handler.
        Run(Windows.System.Launcher.LaunchUriAsync(new Uri("https://product-site.example/download")).AsTask());
    }

    private static void Show(UIElement element, bool visible) =>
        element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Each item becomes a grid with an auto-width bullet column and a star text column; empty
    /// items still get a line, which the help list relies on.
    /// </summary>
    private static void Bullets(StackPanel panel, IReadOnlyList<string> items)
    {
        foreach (string target in items)
        {
            Grid line = new() { ColumnSpacing = 8 };
            line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            TextBlock bullet = new() { Text = "\u2022", Style = AgResources.Style("AgBody") };
            TextBlock text = new()
            {
                Text = target,
                Style = AgResources.Style("AgBody"),
            };
            Grid.SetColumn(text, 1);

            line.Children.Add(bullet);
            line.Children.Add(text);
            panel.Children.Add(line);
        }
    }

    /// <summary>
    /// A fixed 64-wide name column lines up the descriptions; the automation id is set on the whole
    /// line.
    /// </summary>
    private static Grid ChannelLine(string name, string what, string id)
    {
        Grid line = new() { ColumnSpacing = 10 };
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64) });
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        TextBlock nameText = new() { Text = name, Style = AgResources.Style("AgHelp"), FontWeight = Microsoft.UI.Text.FontWeights.SemiBold };
        TextBlock whatText = new() { Text = what, Style = AgResources.Style("AgHelp") };
        Grid.SetColumn(whatText, 1);

        line.Children.Add(nameText);
        line.Children.Add(whatText);
        AutomationProperties.SetAutomationId(line, id);
        return line;
    }

    private void RenderPrivacy(PreferencesView v)
    {
        RedactRow.IsOn = v.Ocr;
        RedactRow.IsEnabled = v.OcrSwitchEnabled;
        redactLock.Apply(v.RedactBadge, string.Empty);

        RedactLine.Text = v.RedactText;
        Show(RedactLine, v.ShowRedactLine);
        Show(OcrNoneBar, v.OcrBar == PreferencesBar.Warning);
        Show(OcrStuckBar, v.OcrBar == PreferencesBar.Error);

        // A null day count hides the retention part and clears the segmented selection.
        Show(RetentionPart, v.RetentionDays is not null);
        retentionChoice.Value = v.RetentionDays?.ToString(CultureInfo.InvariantCulture);
        retentionChoice.IsEnabled = v.ShowPages;
        retentionLock.Apply(v.RetentionBadge, string.Empty);
    }

    private void RenderChannel(PreferencesView v)
    {
        channelChoice.Value = ChannelValue(v.Channel);
        channelChoice.IsEnabled = v.ShowPages;
        // The channel badge text is passed as its tip as well.
        channelLock.Apply(v.ChannelBadge, v.ChannelBadge ?? string.Empty);

        // Zip stops at the shorter sequence; the current channel's name gets the accent brush and
        // the others the strong text brush.
        foreach ((Grid line, ChannelChoice choice) in ChannelList.Children.Cast<Grid>().Zip(v.Channels))
        {
            ((TextBlock)line.Children[0]).Foreground =
                Themes.Brushes.Get(choice.Current ? "AgAccentInkBrush" : "AgTextStrongBrush");
        }

        WordingLine.Text = v.WordingLine;
        Show(WordingLine, v.ShowWording);
    }

    private void RenderBundle(PreferencesView v)
    {
        RedactedButton.IsEnabled = v.BundleButtonsEnabled;
        FullButton.IsEnabled = v.BundleButtonsEnabled;
        Show(RedactedSaving, v.ShowRedactedSaving);
        Show(FullSaving, v.ShowFullSaving);
        fullLock.Apply(v.BundleFullBadge, string.Empty);

        // Example: an export starts with dismissedPath set to the old path, so the bar hides; a
        // new file path differs and opens it again. IsOpen is written only when it changes.
        bool open = v.ShowBundleDone && v.SupportPath != dismissedPath;
        if (open)
        {
            BundleDone.Title = v.BundleDoneTitle;
            BundlePath.Text = v.SupportPath;
            BundleDoneBody.Text = v.BundleDoneBody;
        }

        if (BundleDone.IsOpen != open)
        {
            BundleDone.IsOpen = open;
        }
    }

    private void RenderHelp(PreferencesView v)
    {
        HelpOpen.IsEnabled = v.ShowPages;
        HelpCopy.IsEnabled = v.ShowPages;
        includeVersion.Text = v.IncludeVersion;
        // Child 2 is the third help bullet, shown only when the view has version text.
        Show(HelpInclude.Children[2], v.ShowIncludeVersion);
    }

    private void RenderTip(PreferencesView v)
    {
        // With no tip text the tip closes unless a frozen refusal holds it; with the same text as
        // before the open tip is kept as it is.
        string text = v.TipAt(tipAnchor);
        if (text.Length == 0)
        {
            tipShown = string.Empty;
            if (RefusalTip.IsOpen && !frozenTip)
            {
                RefusalTip.IsOpen = false;
            }

            return;
        }

        if (text == tipShown)
        {
            return;
        }

        tipShown = text;
        frozenTip = false;
        // Clears the title and icon RefuseFrozen may have set, so a service tip shows only its
        // text.
        RefusalTip.Title = string.Empty;
        RefusalTip.IconSource = null;
        RefusalTip.Target = tipAnchor switch
        {
            PreferencesAnchor.Redact => RedactRow,
            PreferencesAnchor.Retention => retentionRow,
            PreferencesAnchor.Channel => channelRow,
            PreferencesAnchor.BundleRedacted => RedactedButton,
            PreferencesAnchor.BundleFull => FullButton,
            _ => FullButton,
        };
        RefusalTip.Subtitle = text;
        RefusalTip.IsOpen = true;
    }

    private void RenderDevice(PreferencesView v)
    {
        DeviceCardView device = v.Device;
        Show(UninstallBlock, device.ShowUninstall);

        // Reset and Quit share device.Badge but use separate slots, so each row gets its own badge
        // instance.
        UninstallText.Show(
            "Prepare to uninstall",
            "Asks for your unlock, then lets one uninstall through for 10 minutes.",
            DeviceBadge("cm-uninstall", device.UninstallBadge),
            "cm-uninstall");
        ResetText.Show(
            "Setup Reset",
            "Clears your tier, the commitment delay, System Lockdown and any armed Youth profile, then runs setup again.",
            DeviceBadge("cm-reset", device.Badge),
            "cm-reset");
        QuitText.Show(
            "Quit TalbeRia",
            "Stops every shield until TalbeRia is started again. Closing this window is not quitting.",
            DeviceBadge("cm-quit", device.Badge),
            "cm-quit");

        UninstallButton.IsEnabled = v.ShowPages;
        ResetButton.IsEnabled = v.ShowPages;
        QuitButton.IsEnabled = v.ShowPages;
    }

    private LockBadge? DeviceBadge(string slot, CommitmentBadgeView? badge)
    {
        // Example: Text "Locked", Tip "Ask" gives "Locked|Ask"; the first call has a null key, so
        // Apply runs and the key is stored; the same key later skips Apply. A null badge gives an
        // empty key and still applies once.
        string key = badge is null ? string.Empty : badge.Text + "|" + badge.Tip;
        if (!deviceBadges.TryGetValue(slot, out (string Key, LockBadge Badge) cached))
        {
            cached = (Key: null!, new LockBadge(string.Empty, string.Empty, plain: false, slot + "-badge"));
        }

        if (!string.Equals(cached.Key, key, StringComparison.Ordinal))
        {
            cached.Badge.Apply(badge?.Text, badge?.Tip ?? string.Empty);
            cached = (key, cached.Badge);
        }

        deviceBadges[slot] = cached;
        return cached.Badge;
    }

    private void RenderNotice(PreferencesView v)
    {
        if (v.Notice.Length == 0)
        {
            DeviceNotice.IsOpen = false;
            return;
        }

        // Waiting shows Warning; otherwise the last action's result picks Success or Error. The
        // message is written only when it changes.
        DeviceNotice.Severity = v.NoticeIsWaiting
            ? InfoBarSeverity.Warning
            : deviceNoticeApplied ? InfoBarSeverity.Success : InfoBarSeverity.Error;
        if (DeviceNotice.Message != v.Notice)
        {
            DeviceNotice.Message = v.Notice;
        }

        DeviceNotice.IsOpen = true;
    }

    private void OnDeviceNoticeClosed(InfoBar sender, InfoBarClosedEventArgs args)
    {
        // Only a close by the user clears the notice in the model; closing by code, as
        // RenderNotice does, is ignored.
        if (args.Reason == InfoBarCloseReason.CloseButton && view.Notice.Length > 0)
        {
            Model?.NoteDevice(string.Empty);
        }
    }

    private void OnUninstall(object sender, RoutedEventArgs e)
    {
        // A frozen device shows the refusal tip at the button and makes no model call.
        if (view.Device.Frozen)
        {
            RefuseFrozen(UninstallButton);
            return;
        }

        Run(DeviceActAsync(model => model.PrepareUninstallAsync(CancellationToken.None)));
    }

    private void OnReset(object sender, RoutedEventArgs e)
    {
        DeviceCardView device = view.Device;
        if (device.Frozen)
        {
            RefuseFrozen(ResetButton);
            return;
        }

        // From tier 1 up with the change window closed, reset runs without asking; tier 0, or an
        // open window, asks first. Example: tier 2 with ChangeOpen true asks.
        if (device.Tier >= 1 && !device.ChangeOpen)
        {
            Run(DeviceActAsync(model => model.SetupResetAsync(CancellationToken.None)));
            return;
        }

        Run(ResetAfterConfirmAsync());
    }

    private async Task ResetAfterConfirmAsync()
    {
        if (await ConfirmDialog.For(this).ConfirmAsync(CommitmentChanges.ResetConfirm(view.Device)) == ConfirmResult.Confirmed)
        {
            await DeviceActAsync(model => model.SetupResetAsync(CancellationToken.None));
        }
    }

    private void OnQuit(object sender, RoutedEventArgs e) => StartQuit();

    private void StartQuit()
    {
        if (view.Device.Frozen)
        {
            RefuseFrozen(QuitButton);
            return;
        }

        Run(QuitAfterConfirmAsync());
    }

    private async Task QuitAfterConfirmAsync()
    {
        if (await ConfirmDialog.For(this).ConfirmAsync(CommitmentChanges.QuitConfirm(view.Device)) == ConfirmResult.Confirmed)
        {
            await DeviceActAsync(model => model.QuitAsync(CancellationToken.None));
        }
    }

    private async Task DeviceActAsync(Func<PanelModel, Task<CommitmentResult>> action)
    {
        if (Model is not { } model)
        {
            return;
        }

        // Cleared before awaiting, so a thrown error leaves the notice at Error severity.
        deviceNoticeApplied = false;
        try
        {
            deviceNoticeApplied = (await action(model)).Applied;
            // Renders the notice from the model's fresh views at once, without waiting for a full
            // Render.
            RenderNotice(model.Views.Preferences);
        }
        catch (Exception anyError) when (anyError is not OutOfMemoryException)
        {
            // Any error except out-of-memory becomes a device notice through the model, not a
            // crash.
            model.NoteDevice("That change did not go through. The setting shown is what TalbeRia has now. Try again.");
        }
    }

    private void RefuseFrozen(FrameworkElement anchor)
    {
        // Scrolls the button into view and runs layout first, so the tip is placed at the button's
        // new position.
        anchor.StartBringIntoView(new BringIntoViewOptions { AnimationDesired = false });
        UpdateLayout();
        DeviceCardView device = view.Device;
        // Clearing the anchor and shown text makes the next service tip count as new; frozenTip
        // keeps RenderTip from closing this one.
        tipAnchor = PreferencesAnchor.None;
        tipShown = string.Empty;
        frozenTip = true;
        RefusalTip.Target = anchor;
        // A sealed device shows when the seal ends, computed as the current UTC time plus
        // SealedLeftMs.
        RefusalTip.Title = device.Sealed
            ? CustomerCopy.CmRefusedUntil(DateTimeOffset.UtcNow.AddMilliseconds(device.SealedLeftMs))
            : "Frozen";
        RefusalTip.Subtitle = CustomerCopy.CmRefusedBody(device.Sealed);
        RefusalTip.IconSource = new FontIconSource { Glyph = "\uE72E", FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets") };
        RefusalTip.IsOpen = true;
    }

    /// <summary>
    /// Any channel other than Beta or Early shows as "stable".
    /// </summary>
    private static string ChannelValue(Channel channel) => channel switch
    {
        Channel.Beta => "beta",
        Channel.Early => "early",
        _ => "stable",
    };

    private void OnRedact(object sender, bool on)
    {
        // Ignores toggles that match the current state, such as the one RenderPrivacy sets, so
        // rendering never starts a change.
        if (Model is not { } model || !view.ShowPages || on == view.Ocr)
        {
            return;
        }

        Run(ChangeAsync(PreferencesAnchor.Redact, () => model.SetOcrAsync(on, ConfirmDialog.For(this), CancellationToken.None)));
    }

    private void OnRetentionChosen(object? sender, string value)
    {
        // Does nothing when the current retention is unknown; the old and new day counts are both
        // passed to the model.
        if (Model is not { } model || !view.ShowPages || view.RetentionDays is not { } current)
        {
            return;
        }

        // Unparsable text or the current value is ignored, e.g. choosing 30 when 30 is already
        // set.
        if (!int.TryParse(value, out int days) || days == current)
        {
            return;
        }

        Run(ChangeAsync(PreferencesAnchor.Retention, () => model.SetRetentionAsync(current, days, ConfirmDialog.For(this), CancellationToken.None)));
    }

    private void OnChannelChosen(object? sender, string value)
    {
        // Unknown values map to Stable, matching ChannelValue.
        Channel channel = value switch
        {
            "early" => Channel.Early,
            "beta" => Channel.Beta,
            _ => Channel.Stable,
        };

        if (Model is not { } model || !view.ShowPages || channel == view.Channel)
        {
            return;
        }

        Run(ChangeAsync(PreferencesAnchor.Channel, () => model.SetChannelAsync(channel, CancellationToken.None)));
    }

    private async Task ChangeAsync(PreferencesAnchor anchor, Func<Task> change)
    {
        // The tip is off while the change runs; afterwards it points at the changed control only
        // if the model has a service notice.
        tipAnchor = PreferencesAnchor.None;
        await change();
        if (Model is { } model)
        {
            tipAnchor = model.Views.Preferences.ServiceNotice.Length > 0 ? anchor : PreferencesAnchor.None;
        }

        Repaint();
    }

    private void Repaint()
    {
        if (Model is not { } model)
        {
            return;
        }

        // Renders directly on the UI thread; otherwise the render is queued there, since the code
        // after an await may run elsewhere.
        if (DispatcherQueue.HasThreadAccess)
        {
            Render(model.Views);
        }
        else
        {
            DispatcherQueue.TryEnqueue(() => Render(model.Views));
        }
    }

    private void OnRedactedBundle(object sender, RoutedEventArgs e) => Run(ExportBundleAsync(BundleKind.Redacted));

    private void OnFullBundle(object sender, RoutedEventArgs e) => Run(ExportBundleAsync(BundleKind.Full));

    private async Task ExportBundleAsync(BundleKind kind)
    {
        // A second click during an export is ignored.
        if (Model is not { } model || busy is not null)
        {
            return;
        }

        // Hides the done bar for the current file while the new export runs.
        dismissedPath = view.SupportPath;
        tipAnchor = PreferencesAnchor.None;
        busy = kind;
        Repaint();

        try
        {
            SaveResult saved = await model.ExportSupportAsync(kind == BundleKind.Full, CancellationToken.None);
            // Retried means it was written after an unlock, so it is treated as saved too.
            if (saved.Kind is SaveResultKind.Applied or SaveResultKind.Retried)
            {
                // Clearing the dismissed path lets the done bar show the new file; the finally
                // block still runs on this return.
                dismissedPath = string.Empty;
                return;
            }

            // A failed save with a service notice points the tip at the button that was used.
            if (model.Views.Preferences.ServiceNotice.Length > 0)
            {
                tipAnchor = kind == BundleKind.Full ? PreferencesAnchor.BundleFull : PreferencesAnchor.BundleRedacted;
            }
        }
        finally
        {
            // Always clears busy and renders again, whether the export succeeded, failed or threw.
            busy = null;
            Repaint();
        }
    }

    private void OnBundleDoneClosed(InfoBar sender, InfoBarClosedEventArgs args)
    {
        // Only the user's close records the path; closes by code leave it alone.
        if (args.Reason == InfoBarCloseReason.CloseButton)
        {
            dismissedPath = view.SupportPath;
        }
    }

    private void OnBundleGridSizeChanged(object sender, SizeChangedEventArgs e)
    {
        bool oneColumn = e.NewSize.Width < OneColumnBelow;
        // Acts only when the width crosses the threshold, not on every size change.
        if (oneColumn == narrow)
        {
            return;
        }

        narrow = oneColumn;
        BundleGrid.ColumnDefinitions[1].Width = narrow
            ? new GridLength(0)
            : new GridLength(1, GridUnitType.Star);
        Grid.SetColumn(FullBox, narrow ? 0 : 1);
        Grid.SetRow(FullBox, narrow ? 1 : 0);
    }

    private void OnOpenSupport(object sender, RoutedEventArgs e) => OpenSupportFolder(view.SupportPath);

    /// <summary>
    /// Opens the Windows region and language settings page.
    /// </summary>
    private void OnOpenLanguage(object sender, RoutedEventArgs e) => Launch("ms-settings:regionlanguage");

    private void OnOpenHelp(object sender, RoutedEventArgs e) => Launch("https://product-site.example/help");

    private void OnOpenCommitment(object sender, RoutedEventArgs e) => Model?.Select(PanelPage.Commitment);

    /// <summary>
    /// If the clipboard throws a COM or invalid-operation error, the label stays unchanged.
    /// </summary>
    private void OnCopyEmail(object sender, RoutedEventArgs e)
    {
        try
        {
            Windows.ApplicationModel.DataTransfer.DataPackage package = new();
            package.SetText(CustomerCopy.PreferencesHelpEmail);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
        }
        catch (Exception clipboardError) when (clipboardError is System.Runtime.InteropServices.COMException or InvalidOperationException)
        {
            return;
        }

        HelpCopy.Content = "Copied";
        // Restarting the timer makes repeated copies each get the full three seconds.
        copiedTimer.Stop();
        copiedTimer.Start();
    }

    /// <summary>
    /// Shell execute hands the URI or settings target to its registered handler; a Win32Exception,
    /// e.g. with no handler, leaves the click with no effect.
    /// </summary>
    private static void Launch(string target)
    {
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = target,
                UseShellExecute = true,
            });
        }
        catch (System.ComponentModel.Win32Exception)
        {
        }
    }

    private static void OpenSupportFolder(string path)
    {
        // Needs a path with a directory part; e.g. "C:\Logs\b.zip" opens Explorer with that file
        // selected.
        if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(Path.GetDirectoryName(path)))
        {
            return;
        }

        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = "/select,\"" + path + "\"",
                UseShellExecute = true,
            });
        }
        catch (System.ComponentModel.Win32Exception)
        {
        }
    }
}
