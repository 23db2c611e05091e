/*
 * Drives the control panel through scripted fake service states and saves images of it, plus one
 * text log, for review. Each capture writes a status onto the FakeServiceClient, refreshes the
 * model through Run, selects a page, lays out Root and waits before handing Root or the whole
 * window to ShotCapture. The fake's status and pipe flag and the model's selected page are shared
 * by all of these methods, so each capture sets what it needs first. The public and internal entry
 * points save the fake status on entry and write it, or a close variant, back at the end. Buttons
 * and toggle switches are pressed through UI Automation peers found by AutomationId, and long
 * pages are captured in overlapping scroll stops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TalbeRia.ControlPanel.Pages;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Offscreen captures made only from a -smoke run: the Schedules page in enough states to
/// review, then a real save-and-remove pass through its commands.
/// </summary>
public sealed partial class MainWindow
{
    /// <summary>
    /// Writes sch-flow.txt and three images. If the Schedules page is not the frame's content after
    /// selection, the log records "missing" and only the log is written. The fixed delays give the
    /// page and the fake time to apply each command before the fake's schedule list is read.
    /// </summary>
    private async Task DriveSchedulesAsync(string directory, FakeServiceClient fake)
    {
        // Lines gathered here are written at both exit points, so a run that stops early still
        // leaves a record.
        var log = new List<string>();
        // Refreshing first makes the model hold the fake's current status before the page is
        // chosen.
        await Run(Model.RefreshAsync(CancellationToken.None));
        Model.Select(PanelPage.Schedules);
        Root.UpdateLayout();
        // Gives the frame time to load the page before its Content is read.
        await Task.Delay(500);
        var page = PageFrame.Content as SchedulesPage;
        log.Add($"page: {(page is null ? "missing" : "found")}; " +
            $"schedules before: {fake.Status.Schedules.Count}");
        // Without the page none of the commands below can be found, so only the log is kept.
        if (page is null)
        {
            await File.WriteAllLinesAsync(Path.Combine(directory, "sch-flow.txt"), log);
            return;
        }
        // The record copy keeps the blank schedule for the local zone and overrides just the name
        // and the distraction flag.
        page.Edit(ScheduleRules.Blank(TimeZoneInfo.Local) with
        {
            Name = "Smoke test", Distraction = true
        });
        await Task.Delay(300);
        // Saving goes through the same automation Invoke a click would use, and the wait lets the
        // fake record the new row.
        await InvokeAsync("sch-save");
        await Task.Delay(900);
        // Reads ids straight from the fake, and also logs whether the editor element can still be
        // found after the save.
        log.Add($"after save: {string.Join(", ", fake.Status.Schedules.Select(row => row.Id))}; " +
            $"editor open: {page.Find("sch-editor") is not null}");
        await ShotCapture.SaveAsync(Root, Path.Combine(directory, "sch-flow-saved.png"));
        // Removal asks for confirmation, so the next shot takes the whole window to include the
        // dialog.
        await InvokeAsync("sch-remove-smoke-test");
        await Task.Delay(900);
        await ShotCapture.SaveWindowAsync(this, Path.Combine(directory, "sch-flow-remove.png"));
        // InvokeAsync also searches open popups, which is how the dialog's yes button is reached.
        await InvokeAsync("dlg-confirm-yes");
        await Task.Delay(900);
        // Comparing this id list with the one after save shows whether the row was removed.
        log.Add("after remove: " + string.Join(", ",
            fake.Status.Schedules.Select(row => row.Id)));
        await ShotCapture.SaveAsync(Root, Path.Combine(directory, "sch-flow-removed.png"));
        await File.WriteAllLinesAsync(Path.Combine(directory, "sch-flow.txt"), log);
    }

    /// <summary>Invoke a Button found by AutomationId, including inside an open dialog.</summary>
    private Task InvokeAsync(string automationId)
    {
        // Root is searched first, and ??= keeps the first match, so a Root hit wins over any popup
        // and an earlier popup wins over a later one.
        var found = Find(Root, automationId);
        foreach (var popup in VisualTreeHelper.GetOpenPopupsForXamlRoot(Root.XamlRoot))
        {
            found ??= Find(popup.Child, automationId);
        }
        // Anything that is not found, or is found but is not a button, is skipped without error.
        if (found is not null
            && FrameworkElementAutomationPeer.FromElement(found) is ButtonAutomationPeer peer
            && peer.GetPattern(PatternInterface.Invoke) is IInvokeProvider invoke)
        {
            invoke.Invoke();
        }
        // Invoke runs synchronously, so a completed task is returned; callers wait with Task.Delay
        // afterwards for the page to react.
        return Task.CompletedTask;
    }

    /// <summary>Render the page one fake status at a time, full page and every scroll stop.</summary>
    private async Task ShotAsync(
        string directory,
        string name,
        SchedulesPage page,
        FakeServiceClient fake,
        ScheduleState state,
        Action<SchedulesPage>? then = null)
    {
        // The fake must hold the status before the refresh so the model reads it.
        fake.Status = state.Status;
        await Run(Model.RefreshAsync(CancellationToken.None));
        // Cancel runs before Show, so the page is reset before the new view is applied.
        page.Cancel();
        page.Show(View(state.Status, state.Now, state.FirstRun));
        // The optional hook runs after Show, so it acts on the view just built.
        then?.Invoke(page);
        // Every capture set starts from the top so the first image is the full page head.
        PageScroll.ChangeView(null, 0, null, disableAnimation: true);
        Root.UpdateLayout();
        await Task.Delay(500);
        await ShotCapture.SaveAsync(Root, Path.Combine(directory, name + ".png"));
        // A viewport less 80 px, but never under 200: a 600 px viewport steps 520, a 250 px
        // viewport steps 200.
        double step = Math.Max(200, PageScroll.ViewportHeight - 80);
        // Stops once the offset is within 1 px of the scrollable height or after part 7, so at
        // most six extra images named name-2 to name-7.
        for (int part = 2; PageScroll.VerticalOffset + 1 < PageScroll.ScrollableHeight && part < 8; part++)
        {
            PageScroll.ChangeView(null, PageScroll.VerticalOffset + step, null, disableAnimation: true);
            await Task.Delay(250);
            await ShotCapture.SaveAsync(Root, Path.Combine(directory, $"{name}-{part}.png"));
        }
        // Returned to the top so the next capture does not start mid-page.
        PageScroll.ChangeView(null, 0, null, disableAnimation: true);
    }

    /// <summary>Bring an element near the top of the page before capturing it.</summary>
    private async Task ScrollToAsync(SchedulesPage page, string id)
    {
        // An id that is not on the page leaves the scroll where it is.
        if (page.Find(id) is not { } target)
        {
            return;
        }
        // The target's top-left corner measured against PageScroll, so spot.Y is its distance from
        // the viewport top.
        var spot = target.TransformToVisual(PageScroll).TransformPoint(new Windows.Foundation.Point(0, 0));
        // Current offset plus spot.Y is the target's offset in the content; less 160 leaves it 160
        // px below the top. Offset 300 and spot.Y 500 scroll to 640.
        PageScroll.ChangeView(null, PageScroll.VerticalOffset + spot.Y - 160, null, disableAnimation: true);
        await Task.Delay(300);
    }

    /// <summary>
    /// Bundles the values ShotAsync reads: the status for the fake and the clock and first-run flag
    /// for View.
    /// </summary>
    private static ScheduleState State(
        ServiceStatus status,
        DateTimeOffset now,
        bool firstRun = false) => new(status, now, firstRun);

    /// <summary>
    /// The snapshot is marked refreshed with the pipe up, so the view is built as if connected; UTC
    /// is passed as the zone, so the result does not depend on the machine's zone.
    /// </summary>
    private static SchedulesView View(ServiceStatus status, DateTimeOffset now, bool firstRun = false) =>
        SchedulesView.From(
            new PanelSnapshot
            {
                HasRefreshed = true,
                PipeUp = true,
                Status = status,
                Now = now,
                SetupJustFinished = firstRun
            },
            now,
            TimeZoneInfo.Utc);

    /// <summary>The committed server state the page copy is written for.</summary>
    private static ServiceStatus Status(
        int tier,
        IReadOnlyList<ScheduleDraft> schedules,
        ulong delayMinutes = 30) => new()
    {
        Monitoring = true,
        Health = Health.Ok,
        Shields = new ShieldFlags(true, true, true, false),
        Tier = tier,
        DelayMs = tier == 1 ? delayMinutes * 60_000 : 0,
        PasswordSet = tier > 0,
        PartnerSaved = tier == 2,
        PartnerName = tier == 2 ? "Morgan" : null,
        Schedules = schedules
    };

    /// <summary>
    /// An empty date makes the third argument true, and a non-empty date makes it false. Start and
    /// end are cast to ushort, and the eleventh argument is always false here.
    /// </summary>
    private static ScheduleDraft Sched(
        string id,
        string name,
        int[] days,
        int start,
        int end,
        bool distraction = false,
        ScopeFlags? scopes = null,
        PlatformFlags? platforms = null,
        bool locked = false,
        string zone = "UTC",
        int offset = 0,
        string date = "") => new(
            id, name, date.Length == 0, days, date, (ushort)start, (ushort)end,
            zone, offset, distraction, false, scopes, platforms, locked);

    /// <summary>
    /// Five drafts that vary the page's content: one whose start is later than its end, one locked,
    /// and one with no days but a date, a non-UTC zone and offset -480.
    /// </summary>
    private static IReadOnlyList<ScheduleDraft> Seed() =>
    [
        Sched("focus", "Focus block", [0, 1, 2, 3, 4], 765, 1005,
            distraction: true,
            scopes: ScopeFlags.AllOff.With(ScopeId.Video, true),
            platforms: PlatformFlags.None.With(PlatformId.Youtube, true)),
        Sched("wind", "Evening wind-down", [0, 1, 2, 3, 4, 5, 6], 1290, 360,
            scopes: ScopeFlags.AllOff.With(ScopeId.Video, true).With(ScopeId.News, true)),
        Sched("homework", "Homework hours", [0, 1, 3], 960, 1110,
            distraction: true,
            scopes: ScopeFlags.AllOff.With(ScopeId.Gaming, true).With(ScopeId.Video, true),
            platforms: PlatformFlags.None.With(PlatformId.Youtube, true),
            locked: true),
        Sched("sunday", "Sunday rest", [6], 0, 1439,
            scopes: ScopeFlags.AllOff.With(ScopeId.SocialMedia, true)),
        Sched("exam", "Exam day", [], 480, 720,
            distraction: true,
            zone: "Pacific Standard Time", offset: -480, date: "2026-11-13"),
    ];

    /// <summary>
    /// Capture the shell across health and lock states, then with the service down.
    /// Leaves the fake status and pipe as they were found.
    /// </summary>
    public async Task CaptureShellAsync(string directory, FakeServiceClient fake)
    {
        // A null fake throws before any state is changed.
        ArgumentNullException.ThrowIfNull(fake);
        Directory.CreateDirectory(directory);
        var saved = fake.Status;
        // The pipe flag is kept so it can be put back after the service-down shots.
        bool pipe = fake.PipeUp;
        // Forced up so every shot before the service-down one shows a connected shell.
        fake.PipeUp = true;
        Model.Select(PanelPage.Shields);
        await ShellShotAsync(fake, directory, "shell-active",
            saved with { Monitoring = true, Health = Health.Ok, Session = null }, settle: false);
        // Degraded health and the two states after it use settle, so the label is captured after
        // the health settle time has passed.
        await ShellShotAsync(fake, directory, "shell-reconnecting",
            saved with { Health = Health.Degraded }, settle: true);
        await ShellShotAsync(fake, directory, "shell-review-down",
            saved with { Health = Health.ReviewDown }, settle: true);
        await ShellShotAsync(fake, directory, "shell-signed-out",
            saved with { Health = Health.LicenseGap }, settle: true);
        await ShellShotAsync(fake, directory, "shell-shields-down",
            saved with { Monitoring = false, Health = Health.Ok }, settle: false);
        // Lock shots share this base; shell-lock-locked uses it unchanged, keeping whatever tier
        // the saved status had.
        var active = saved with { Monitoring = true, Health = Health.Ok, PasswordSet = true };
        await ShellShotAsync(fake, directory, "shell-lock-tier0",
            active with { Tier = 0 }, settle: false);
        await ShellShotAsync(fake, directory, "shell-lock-locked", active, settle: false);
        await ShellShotAsync(fake, directory, "shell-lock-tier2",
            active with { Tier = 2 }, settle: false);
        await ShellShotAsync(fake, directory, "shell-lock-session",
            active with { Session = new SessionInfo(SessionScope.General, 872_000) }, settle: false);
        await ShellShotAsync(fake, directory, "shell-lock-youth-session",
            active with { Tier = 2, Session = new SessionInfo(SessionScope.YouthOnly, 120_000) }, settle: false);
        await ShellShotAsync(fake, directory, "shell-lock-waiting",
            active with { UnlockWait = new UnlockWait(540_000, WaitPhase.Waiting, false, null) }, settle: false);
        await ShellShotAsync(fake, directory, "shell-lock-ready",
            active with { UnlockWait = new UnlockWait(0, WaitPhase.Ready, false, 86_400_000) }, settle: false);
        await ShellShotAsync(fake, directory, "shell-lock-frozen",
            active with { SettingsFreeze = true, UlyssesRemainingMs = 9_960_000 }, settle: false);
        await ShellShotAsync(fake, directory, "shell-youth-armed",
            active with { YouthArmed = true }, settle: false);
        // The service-down shot is taken on Dashboard with the pipe down, refreshed so the model
        // sees the lost connection.
        Model.Select(PanelPage.Dashboard);
        fake.PipeUp = false;
        await Run(Model.RefreshAsync(CancellationToken.None));
        Root.UpdateLayout();
        await Task.Delay(400);
        await ShotCapture.SaveAsync(Root, Path.Combine(directory, "shell-service-down.png"));
        // The same state saved again with a scale argument of 2.0.
        await ShotCapture.SaveAsync(Root, Path.Combine(directory, "shell-service-down-200.png"), 2.0);
        // Pipe and status are put back and refreshed, then Dashboard selected, so the model
        // matches what the caller had.
        fake.PipeUp = pipe;
        fake.Status = saved;
        await Run(Model.RefreshAsync(CancellationToken.None));
        Model.Select(PanelPage.Dashboard);
    }

    /// <summary>
    /// Every shell shot passes through here; with settle false it captures right after one refresh.
    /// </summary>
    private async Task ShellShotAsync(
        FakeServiceClient fake,
        string directory,
        string name,
        ServiceStatus status,
        bool settle)
    {
        fake.Status = status;
        await Run(Model.RefreshAsync(CancellationToken.None));
        if (settle)
        {
            // Let the grace and the settle lapse, then take a fresh snapshot so the label and
            // the availability are computed the way a user noticing would see them.
            await Task.Delay(DisplayComputer.HealthSettle + TimeSpan.FromMilliseconds(500));
            await Run(Model.RefreshAsync(CancellationToken.None));
        }
        // Layout and a short wait let the refreshed state reach the visuals before capture.
        Root.UpdateLayout();
        await Task.Delay(400);
        await ShotCapture.SaveAsync(Root, Path.Combine(directory, name + ".png"));
    }

    /// <summary>
    /// Shields in each status, then its about list open, a confirm dialog and a refusal tip.
    /// Leaves the fake status as it was found.
    /// </summary>
    internal async Task CaptureShieldsStatesAsync(string directory, FakeServiceClient fake)
    {
        // A null fake throws before the saved status is read.
        ArgumentNullException.ThrowIfNull(fake);
        var saved = fake.Status;
        // Base for most states: tier 1 with no delay and a password, so each entry below changes
        // only what it shows.
        var tier1 = saved with { Tier = 1, DelayMs = 0, PasswordSet = true };
        // A recurring weekday draft with gaming and YouTube on, reused by the held state.
        var focus = new ScheduleDraft(
            "focus", "Focus block", true, [0, 1, 2, 3, 4], string.Empty,
            540, 1020, "UTC", 0, true, false,
            ScopeFlags.AllOff with { Gaming = true },
            PlatformFlags.None with { Youtube = true }, false);
        // Same draft with scopes and platforms cleared but distraction forced, used by the
        // main-held state.
        var onePlace = focus with
        {
            ForceDistraction = true,
            Scopes = ScopeFlags.AllOff,
            Platforms = PlatformFlags.None
        };
        // Each name becomes the file prefix for that state's top shot and scroll shots.
        var states = new (string Name, ServiceStatus Status)[]
        {
            ("shields-tier0", saved with { Tier = 0, DelayMs = 0 }),
            ("shields-tier1", tier1),
            ("shields-tier1-delay", saved with { Tier = 1, DelayMs = 1_800_000, PasswordSet = true }),
            ("shields-tier2",
                saved with
                {
                    Tier = 2, DelayMs = 0, PasswordSet = true,
                    PartnerSaved = true, PartnerName = "Jordan", PartnerMasked = "j•••••@example.com"
                }),
            ("shields-session", tier1 with { Session = new SessionInfo(SessionScope.General, 840_000) }),
            ("shields-waiting",
                saved with
                {
                    Tier = 1, DelayMs = 1_800_000, PasswordSet = true,
                    UnlockWait = new UnlockWait(540_000, WaitPhase.Waiting, false, null)
                }),
            ("shields-ready",
                saved with
                {
                    Tier = 1, DelayMs = 1_800_000, PasswordSet = true,
                    UnlockWait = new UnlockWait(0, WaitPhase.Ready, false, 86_400_000)
                }),
            ("shields-frozen",
                tier1 with { SettingsFreeze = true, Lock = LockState.SettingsFreeze, UlyssesRemainingMs = 10_800_000 }),
            ("shields-youth-armed", tier1 with { YouthArmed = true, Youth = [saved.Youth[0] with { Armed = true }] }),
            ("shields-ei-off", tier1 with { Shields = saved.Shields with { EarlyIntent = false } }),
            ("shields-distraction-none",
                tier1 with
                {
                    Shields = saved.Shields with { Distraction = false },
                    Scopes = ScopeFlags.AllOff,
                    DistractionWay = Way(DistractionMode.None)
                }),
            ("shields-distraction-main",
                tier1 with
                {
                    About =
                    [
                        new AboutItem("software developer", false, false),
                        new AboutItem("IDE", false, false),
                        new AboutItem("Firefox", true, false)
                    ]
                }),
            ("shields-distraction-categories",
                tier1 with
                {
                    Shields = saved.Shields with { Distraction = false },
                    Scopes = ScopeFlags.AllOff with { News = true, Video = true },
                    DistractionWay = Way(DistractionMode.Categories),
                    About =
                    [
                        new AboutItem("software developer", false, false),
                        new AboutItem("IDE", false, false)
                    ]
                }),
            ("shields-distraction-main-held",
                tier1 with
                {
                    Shields = saved.Shields with { Distraction = false },
                    Scopes = ScopeFlags.AllOff,
                    DistractionWay = new DistractionStatus(
                        DistractionMode.None, false, ScopeFlags.AllOff, true, ScopeFlags.AllOff),
                    Schedules = [onePlace]
                }),
            ("shields-cool-on", tier1 with { Settings = tier1.Settings with { CoolOff = tier1.Settings.CoolOff with { Enabled = true } } }),
            ("shields-safe-reveal-on", tier1 with { Settings = tier1.Settings with { SafeReveal = true } }),
            ("shields-early-intent-grace", tier1 with { Settings = tier1.Settings with { EarlyIntentGrace = true } }),
            ("shields-early-intent-strict",
                tier1 with
                {
                    Settings = tier1.Settings with { EarlyIntentGrace = true },
                    Shields = tier1.Shields with { EarlyIntent = true },
                    EarlyIntentStrictLeftMs = 1_320_000
                }),
            ("shields-held",
                tier1 with
                {
                    Schedules = [focus],
                    DistractionWay = new DistractionStatus(
                        DistractionMode.Main, true, ScopeFlags.AllOff, false,
                        ScopeFlags.AllOff with { Gaming = true }),
                    Enforced = new Enforced
                    {
                        Platforms = PlatformFlags.None with { Youtube = true },
                        Scopes = ScopeFlags.AllOff with { Gaming = true }
                    }
                })
        };
        // Run in order; each call replaces the fake status, so the states do not build on one
        // another.
        foreach (var (name, status) in states)
        {
            await ShowShieldsAsync(directory, fake, name, status);
        }
        // The first panel visit right after Setup.
        Model.MarkSetupFinished(true);
        await ShowShieldsAsync(directory, fake, "shields-first-run", tier1);
        // Cleared again so the captures after this one are not shown as a first visit.
        Model.MarkSetupFinished(false);
        // The about list is captured with three items of mixed flags.
        await CaptureAboutOpenAsync(directory, fake, tier1 with
        {
            About =
            [
                new AboutItem("software developer", false, false),
                new AboutItem("Firefox", true, false),
                new AboutItem("YouTube", false, true)
            ]
        });
        // Tier 0 is used because flipping the EI switch there brings up the confirm dialog.
        await CaptureShieldsDialogAsync(directory, fake, tier1 with { Tier = 0, DelayMs = 0 });
        // A frozen status, matching shields-frozen, gives the refusal its reason.
        await CaptureShieldsRefusalAsync(
            directory, fake, tier1 with { SettingsFreeze = true, Lock = LockState.SettingsFreeze, UlyssesRemainingMs = 10_800_000 });
        // Restores the caller's status and refreshes so the model matches it.
        fake.Status = saved;
        await Run(Model.RefreshAsync(CancellationToken.None));
    }

    /// <summary>
    /// The second value is true only for Main.
    /// </summary>
    private static DistractionStatus Way(DistractionMode mode) => new(
        mode, mode == DistractionMode.Main, ScopeFlags.AllOff, false, ScopeFlags.AllOff);

    /// <summary>Open the about list on Shields, bring it into view, capture it and close it again.</summary>
    private async Task CaptureAboutOpenAsync(
        string directory,
        FakeServiceClient fake,
        ServiceStatus status)
    {
        // The status is applied before selecting Shields so the page opens with it.
        fake.Status = status;
        await Run(Model.RefreshAsync(CancellationToken.None));
        Model.Select(PanelPage.Shields);
        Root.UpdateLayout();
        await Task.Delay(500);
        // Pressing about-open opens the list; pressing it again below closes it, leaving the page
        // as it was.
        PressShieldsButton("about-open");
        await Task.Delay(500);
        // Skipped if the element is not found; otherwise it is scrolled into view before the shot.
        if (Find(PageFrame, "about-open") is { } open)
        {
            open.StartBringIntoView();
        }
        await Task.Delay(300);
        await ShotCapture.SaveAsync(Root, Path.Combine(directory, "shields-about-open.png"));
        PressShieldsButton("about-open");
        await Task.Delay(300);
    }

    /// <summary>Snap Shields at the top and every scroll stop.</summary>
    private async Task ShowShieldsAsync(string directory, FakeServiceClient fake, string name, ServiceStatus status)
    {
        // Sets the fake and refreshes before selecting Shields, so the page is drawn from this
        // status.
        fake.Status = status;
        await Run(Model.RefreshAsync(CancellationToken.None));
        Model.Select(PanelPage.Shields);
        Root.UpdateLayout();
        await Task.Delay(500);
        // Each state begins with a top-of-page image.
        PageScroll.ChangeView(null, 0.0, null, disableAnimation: true);
        await ShotCapture.SaveAsync(Root, Path.Combine(directory, name + ".png"));
        // A viewport less 60 px per step, so each shot overlaps the last. Stop once the
        // bottom is in view.
        double viewport = PageScroll.ViewportHeight;
        // At most four extra images, name-2 to name-5, and it stops once the offset is within 40
        // px of the scrollable height. viewport is read once, so a 700 px viewport steps 640 each
        // time.
        for (int part = 2; part <= 5 && PageScroll.VerticalOffset + 40 < PageScroll.ScrollableHeight; part++)
        {
            PageScroll.ChangeView(null, PageScroll.VerticalOffset + viewport - 60, null, disableAnimation: true);
            await Task.Delay(300);
            await ShotCapture.SaveAsync(Root, Path.Combine(directory, name + "-" + part + ".png"));
        }
        // Back to the top for the next state.
        PageScroll.ChangeView(null, 0.0, null, disableAnimation: true);
    }

    /// <summary>Open Shields's confirm by flipping the EI switch at Tier 0, snap the whole
    /// window with the dialog on it, then close the dialog.</summary>
    private async Task CaptureShieldsDialogAsync(string directory, FakeServiceClient fake, ServiceStatus tier0)
    {
        fake.Status = tier0;
        await Run(Model.RefreshAsync(CancellationToken.None));
        Model.Select(PanelPage.Shields);
        Root.UpdateLayout();
        await Task.Delay(500);
        // Toggling through the automation pattern triggers the same confirm a user would see.
        PressShieldsSwitch("ei-on");
        await Task.Delay(900);
        // The dialog is in a popup, so the whole window is captured rather than Root.
        await ShotCapture.SaveWindowAsync(this, Path.Combine(directory, "shields-confirm.png"));
        // Any open ContentDialog is hidden without answering it, so the setting is not applied and
        // later captures start without a dialog.
        foreach (var popup in VisualTreeHelper.GetOpenPopupsForXamlRoot(Root.XamlRoot))
        {
            if (popup.Child is ContentDialog dialog)
            {
                dialog.Hide();
            }
        }
        await Task.Delay(300);
    }

    /// <summary>The refusal when an option is held: the toggle snaps back and a tip says why.</summary>
    private async Task CaptureShieldsRefusalAsync(string directory, FakeServiceClient fake, ServiceStatus frozen)
    {
        fake.Status = frozen;
        await Run(Model.RefreshAsync(CancellationToken.None));
        Model.Select(PanelPage.Shields);
        Root.UpdateLayout();
        await Task.Delay(500);
        // The fake's next setting call is answered with a refusal, so flipping the switch below
        // gets refused.
        fake.NextSettingReply = new IntentReply.Refused(Reason.SettingsFreeze, null);
        PressShieldsSwitch("ei-on");
        await Task.Delay(900);
        await ShotCapture.SaveWindowAsync(this, Path.Combine(directory, "shields-refusal-tip.png"));
        // Cleared so later setting changes get the fake's ordinary reply.
        fake.NextSettingReply = null;
    }

    /// <summary>
    /// Searches PageFrame only, not popups, and does nothing if the match is not a Button.
    /// </summary>
    private void PressShieldsButton(string automationId)
    {
        if (Find(PageFrame, automationId) is Button button
            && FrameworkElementAutomationPeer.FromElement(button) is ButtonAutomationPeer peer
            && peer.GetPattern(PatternInterface.Invoke) is IInvokeProvider invoke)
        {
            invoke.Invoke();
        }
    }

    /// <summary>Invoke a ToggleSwitch found by AutomationId, the way a click would.</summary>
    private void PressShieldsSwitch(string automationId)
    {
        // Toggling through the automation pattern goes through the switch's own handlers, as a
        // click would; a missing or non-switch element is skipped.
        if (Find(PageFrame, automationId) is ToggleSwitch toggle
            && FrameworkElementAutomationPeer.FromElement(toggle) is ToggleSwitchAutomationPeer peer
            && peer.GetPattern(PatternInterface.Toggle) is IToggleProvider pattern)
        {
            pattern.Toggle();
        }
    }

    /// <summary>
    /// Pages, the lock screen and several Setup steps captured with every text size doubled.
    /// Leaves the fake status as it was found.
    /// </summary>
    internal async Task CaptureTextScaleAsync(string directory, FakeServiceClient fake)
    {
        // A null fake throws before anything is changed.
        ArgumentNullException.ThrowIfNull(fake);
        var saved = fake.Status;
        // The finally block resets the status and wizard even if a capture throws part way.
        try
        {
            // Tier 2 with a partner and youth armed, so the pages show their fullest content.
            fake.Status = saved with
            {
                Tier = 2, PasswordSet = true, PartnerSaved = true, PartnerName = "Morgan", YouthArmed = true
            };
            await Run(Model.RefreshAsync(CancellationToken.None));
            // Waits past the health settle time and refreshes, so health labels are shown as
            // settled.
            await Task.Delay(DisplayComputer.HealthSettle + TimeSpan.FromMilliseconds(500));
            await Run(Model.RefreshAsync(CancellationToken.None));
            foreach (var page in new[] { PanelPage.Dashboard, PanelPage.Shields, PanelPage.Preferences })
            {
                Model.Select(page);
                // File names come from the enum name lowercased, so Dashboard gives
                // dashboard-text200.
                await TextScaledShotAsync(directory, page.ToString().ToLowerInvariant() + "-text200");
            }
            Model.ShowLockScreenForShots();
            await TextScaledShotAsync(directory, "lock-text200");
            // Opening the panel with the fake's master password leaves the lock screen before the
            // wizard captures.
            await Run(Model.OpenPanelAsync(fake.MasterPassword, CancellationToken.None));
            // A first-run status with no password and tier 0 is what the wizard steps are shown
            // for.
            fake.Status = saved with { FirstRun = true, Tier = 0, PasswordSet = false };
            await Run(Model.RefreshAsync(CancellationToken.None));
            foreach (int step in new[] { 4, 5, 7 })
            {
                // Progress is resumed at the step with tier 1, then the step is set so the wizard
                // shows it.
                Model.ResumeWizard(new WizardProgress { Step = step, Tier = 1 });
                Model.SetWizardStep(step);
                await TextScaledShotAsync(directory, $"wizard-{step}-text200");
            }
        }
        finally
        {
            // Restores the saved status but with FirstRun cleared, so the panel does not return to
            // Setup.
            fake.Status = saved with { FirstRun = false };
            // An empty progress replaces the one set for the wizard captures.
            Model.ResumeWizard(new WizardProgress());
            await Run(Model.RefreshAsync(CancellationToken.None));
            Model.Select(PanelPage.Dashboard);
        }
    }

    /// <summary>
    /// Layout and a wait before scaling let the page settle at normal size first.
    /// </summary>
    private async Task TextScaledShotAsync(string directory, string name)
    {
        Root.UpdateLayout();
        await Task.Delay(400);
        // ScaleText returns undo actions that are run afterwards to put each text size back.
        var undo = ScaleText(Root, 2.0);
        try
        {
            Root.UpdateLayout();
            await Task.Delay(300);
            await ShotCapture.SaveAsync(Root, Path.Combine(directory, name + ".png"));
        }
        finally
        {
            // Run in finally, so text sizes are restored even if the capture throws.
            foreach (var revert in undo)
            {
                revert();
            }
            Root.UpdateLayout();
        }
    }
}
