using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using TalbeRia.ControlPanel.Controls;
using WinRT.Interop;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The control panel window: sidebar navigation (REDESIGN-PLAN §4) over the
/// page frame, with the lock screen as an overlay.
/// </summary>
public sealed partial class MainWindow : Window
{
    async Task CaptureDashboardCoreAsync(string directory, FakeServiceClient fake)
    {
        ArgumentNullException.ThrowIfNull(fake);
        Directory.CreateDirectory(directory);
        // Every scripted state is built from this baseline with `with`, so each differs only in
        // the fields it names. The same value is put back at the end.
        var saved = fake.Status;

        // Tier 2 with a saved partner, reused by the pending-partner, frozen and tier-2 deactivate
        // shots.
        var partner = saved with
        {
            Tier = 2, DelayMs = 0, PasswordSet = true,
            PartnerSaved = true, PartnerName = "Morgan",
            PartnerMasked = "m•••••@example.com",
        };
        // Needs at least one entry in the baseline's Youth list; an empty list throws here.
        var armed = saved.Youth[0] with { Armed = true };

        // The schedule rule the Dashboard pictures: already running with its
        // platforms enforced (§7 f.4).
        var focus = new ScheduleDraft(
            "focus", "Focus block", true, [0, 1, 2, 3, 4], string.Empty,
            9 * 60, 17 * 60, "UTC",
            0, false, true, ScopeFlags.AllOff.With(ScopeId.Video, true),
            PlatformFlags.None with { Youtube = true }, false);

        // The feed first, both clocks: absolute in the today list, relative in the
        // Ulysses card below (REDESIGN-PLAN §11 · decision 5).
        Model.PinFeed(ShotsFeed.Demo(DateTimeOffset.Now, count: 7));
        await ShotDashboardAsync(fake, directory, "dashboard-feed", saved);

        await ShotDashboardAsync(fake, directory, "dashboard-tier0",
            saved with { Tier = 0, DelayMs = 0 });
        await ShotDashboardAsync(fake, directory, "dashboard-tier1",
            saved with { DelayMs = 0, PasswordSet = true });
        await ShotDashboardAsync(fake, directory, "dashboard-tier2", partner);

        // A pending partner is named and alive (§6.2).
        await ShotDashboardAsync(fake, directory, "dashboard-partner-pending",
            partner with
            {
                Tier = 1, PartnerSaved = false, PartnerName = null,
                PartnerMasked = null,
                PartnerPending = new PartnerPending(
                    "Sam", "s***@example.com", InviteState.Waiting, true, PartnerMode.Key)
            });

        // 872_000 ms is 14 min 32 s left on the unlock session.
        await ShotDashboardAsync(fake, directory, "dashboard-session",
            saved with { Session = new SessionInfo(SessionScope.General, 872_000) });
        // 540_000 ms is a 9-minute wait. The 86_400_000 ms in the ready shot below is 24 hours.
        await ShotDashboardAsync(fake, directory, "dashboard-waiting",
            saved with
            {
                UnlockWait = new UnlockWait(540_000, WaitPhase.Waiting, false, null),
            });
        await ShotDashboardAsync(fake, directory, "dashboard-ready",
            saved with
            {
                UnlockWait = new UnlockWait(0, WaitPhase.Ready, false, 86_400_000),
            });

        // Ulysses has the Dashboard's biggest surface — under Shields down, named
        // not buried (REDESIGN-PLAN §12 · decision 6).
        await ShotDashboardAsync(fake, directory, "dashboard-frozen-ulysses",
            partner with
            {
                Lock = LockState.SettingsFreeze, SettingsFreeze = true,
                UlyssesRemainingMs = 196_200_000,
            });
        // YouTube is enforced on top of the baseline platforms, matching the focus rule's own
        // platform.
        await ShotDashboardAsync(fake, directory, "dashboard-frozen-schedule",
            saved with
            {
                Lock = LockState.SettingsFreeze, SettingsFreeze = true,
                Schedules = [focus],
                Enforced = new Enforced { Platforms = saved.Platforms with { Youtube = true } },
            });
        // 196_200_000 ms is 54.5 hours (2 days, 6 h 30 min) left on the contract, the same figure
        // as the frozen Ulysses shot. This state is reused for the running, paused and
        // minimum-size shots.
        var contract = saved with
        {
            Lock = LockState.SettingsFreeze, SettingsFreeze = true,
            UlyssesRemainingMs = 196_200_000,
        };

        // The settled floor still says Ulysses exists — open, asking to be
        // started (REDESIGN-PLAN §11 · decision 8).
        await ShotDashboardAsync(fake, directory, "dashboard-ulysses-open",
            saved with { Tier = 0, DelayMs = 0 });
        // The contract running, and paused under delay.
        await ShotDashboardAsync(fake, directory, "dashboard-ulysses-running", contract);
        // Paused is the running contract with only UlyssesPaused changed.
        await ShotDashboardAsync(fake, directory, "dashboard-ulysses-paused",
            contract with { UlyssesPaused = true });

        await ShotDashboardAsync(fake, directory, "dashboard-youth",
            saved with
            {
                YouthArmed = true,
                Shields = saved.Shields with { Youth = true },
                Youth = [armed],
            });

        await ShotDashboardAsync(fake, directory, "dashboard-shields-down",
            saved with { Monitoring = false });
        // Everything off with the diversion lines kept — the past sentence.
        await ShotDashboardAsync(fake, directory, "dashboard-shields-off",
            saved with
            {
                Shields = saved.Shields with { EarlyIntent = false, Distraction = false },
                Scopes = saved.Scopes,
                Settings = saved.Settings with
                {
                    TripLines = new TripLines(500, 600, 400),
                },
            });

        // Changes pending (REDESIGN-PLAN §4 · decision 9): a knob ask waiting on
        // the cool-off and a reset kept back when removal was ended — each its own
        // card, each with its verb.
        var webRequest = new WebRequestStatus(
            Id: "srq_0123456789abcdef0123456789abcdef",
            CreatedAt: "2026-12-01T10:00:00.000Z",
            Loosenings: ["distraction.main", "schedules[0].ulysses", "platforms.youtube"],
            Wait: null);
        var keptBack = new RestorePending(
        [
            "grace_ms", "early_intent", "trip_lines.distraction",
            "cool_off", "safe_reveal", "channel", "second_look.early_intent",
        ]);
        // A password set and no delay. It is shared by the changes-pending shots and the web-apply
        // presses.
        var locked = saved with { DelayMs = 0, PasswordSet = true };
        await ShotDashboardAsync(fake, directory, "dashboard-web-request",
            locked with { WebRequests = [webRequest] });
        await ShotDashboardAsync(fake, directory, "dashboard-restore-pending",
            locked with { RestorePending = keptBack });
        await ShotDashboardAsync(fake, directory, "dashboard-changes-both",
            locked with { WebRequests = [webRequest], RestorePending = keptBack });

        // Nobody's first look at what the panel watches: the opening says so
        // and the empty list carries the same sentence.
        Model.PinFeed([]);
        // The first-run flag stays set only for the two first-run shots. It is cleared before the
        // long feed.
        Model.MarkSetupFinished(true);
        await ShotDashboardAsync(fake, directory, "dashboard-first-run-tier0",
            saved with { Tier = 0, DelayMs = 0, Scopes = ScopeFlags.AllOff, Platforms = PlatformFlags.None });
        await ShotDashboardAsync(fake, directory, "dashboard-first-run",
            saved with { Scopes = ScopeFlags.AllOff, Platforms = PlatformFlags.None });

        // After a glance the first look is over and the empty copy says the
        // other true thing — nothing was blocked. Reset for what the
        // walkthrough shows next.
        Model.MarkSetupFinished(false);
        // This longer feed stays pinned until the size shots pin the short one again.
        Model.PinFeed(ShotsFeed.Demo(DateTimeOffset.Now, count: 40));

        // The feed, full: a week of days, overall and per-case sticky dates,
        // the count footer — and searched: an instant narrowing over the same
        // rows. Last, because later dashboard emulations would else scroll it
        // away (REDESIGN-PLAN §11 · decision 7).
        await ShotDashboardAsync(fake, directory, "dashboard-feed-long", saved);
        Model.Select(PanelPage.Dashboard);
        Root.UpdateLayout();
        // The search box is looked up only after the layout pass; if it is absent, the filtered
        // shot is skipped. The text is cleared afterward so later shots show the whole feed.
        if (Find(Root, "dash-feed-search") is TextBox search)
        {
            search.Text = "sam video";
            await Task.Delay(300); // the typing pause before narrowing (§11)
            await ShotDashboardAsync(fake, directory, "dashboard-feed-filtered", saved);
            search.Text = string.Empty;
        }

        // Narrower, minimum, target height (REDESIGN-PLAN §12 · decision 6).
        Model.PinFeed(ShotsFeed.Demo(DateTimeOffset.Now, count: 7));
        // Both smaller sizes are taken in proportion to the current client area, multiplying
        // before dividing so integer division truncates only once. A 1100 × 720 client becomes 920
        // × 720, then 900 × 600.
        var full = AppWindow.ClientSize;
        AppWindow.ResizeClient(new Windows.Graphics.SizeInt32(
            full.Width * 920 / 1100, full.Height));
        await ShotDashboardAsync(fake, directory, "dashboard-narrow", saved);
        AppWindow.ResizeClient(new Windows.Graphics.SizeInt32(
            full.Width * 900 / 1100, full.Height * 600 / 720));
        await ShotDashboardAsync(fake, directory, "dashboard-min", saved);
        // The Ulysses card at the floor, running — the most self-help it draws.
        await ShotDashboardAsync(fake, directory, "dashboard-min-ulysses-running", contract);
        // The full size must be back before the press shots below, which save the whole window.
        AppWindow.ResizeClient(full);

        var tier0 = saved with { Tier = 0, DelayMs = 0 };

        // The Ulysses explainer, the length ladder, and the start confirmation
        // (REDESIGN-PLAN §11 · decision 8).
        await ShotPressAsync(fake, directory, "dashboard-ulysses-why",
            saved, "dash-ulysses-info", null);
        await ShotPressAsync(fake, directory, "dashboard-ulysses-length",
            saved, "dash-ulysses-start", null);
        // The same start button, this time also pressing the confirmation it opens.
        await ShotPressAsync(fake, directory, "dashboard-ulysses-confirm",
            saved, "dash-ulysses-start", null, dialogId: "dlg-ulysses-go");
        await ShotPressAsync(fake, directory, "dashboard-ulysses-extend",
            contract, "dash-ulysses-extend", null, dialogId: "dlg-ulysses-go");

        // Host-owned confirmations over the calm floor (§4 · floor rule).
        await ShotPressAsync(fake, directory, "dashboard-confirm-deactivate", tier0, "dash-deactivate", null);
        // Tier 2's dialog names the other lock directly (REDESIGN-PLAN §11 ·
        // decision 8) — the same deactivate, the partner's words.
        await ShotPressAsync(fake, directory, "dashboard-confirm-deactivate-tier2",
            partner with { Session = new SessionInfo(SessionScope.General, 600_000) },
            "dash-deactivate", null);
        await ShotPressAsync(fake, directory, "dashboard-confirm-clear", tier0, "dash-clear", null);

        // The service's refusals, each wording on the host's main thread
        // (REDESIGN-PLAN §11 · decision 2): a frozen floor refuses both the
        // wholesale deactivation and the wholesale clear.
        var frozen = saved with
        {
            Lock = LockState.SettingsFreeze, SettingsFreeze = true,
            UlyssesRemainingMs = 7_200_000,
        };
        // Each refusal is scripted as the reply to the press, so the frame shows the service's
        // wording for SettingsFreeze. The frozen state above has 7_200_000 ms (2 hours) left.
        await ShotPressAsync(fake, directory, "dashboard-refused-deactivate",
            frozen, "dash-deactivate", new IntentReply.Refused(Reason.SettingsFreeze, null));
        await ShotPressAsync(fake, directory, "dashboard-refused-clear",
            frozen, "dash-clear", new IntentReply.Refused(Reason.SettingsFreeze, null));
        // The web request's apply on a frozen panel, then the same apply when
        // an unlock is asked for first.
        var gone = locked with { WebRequests = [webRequest] };
        // The pending request is kept in this state so the apply button exists to press.
        await ShotPressAsync(fake, directory, "dashboard-refused-web-apply",
            locked with
            {
                Lock = LockState.SettingsFreeze, SettingsFreeze = true,
                UlyssesRemainingMs = 7_200_000,
                WebRequests = [webRequest],
            },
            "dash-web-apply", null);
        // The next web apply is scripted to ask for an unlock first. It is set back to 0 right
        // after, so no later press inherits it.
        fake.NeedsUnlockRemaining = 1;
        await ShotPressAsync(fake, directory, "dashboard-unlock-web-apply",
            gone, "dash-web-apply", null);
        fake.NeedsUnlockRemaining = 0;

        // Review and the three reconnecting states (demoted to text).
        await ShotDashboardAsync(fake, directory, "dashboard-review-down",
            saved with { Health = Health.ReviewDown }, settle: true);
        await ShotDashboardAsync(fake, directory, "dashboard-reconnecting",
            saved with { Health = Health.Degraded }, settle: true);
        await ShotDashboardAsync(fake, directory, "dashboard-signed-out",
            saved with { Health = Health.LicenseGap }, settle: true);

        // Leave the instance as the model built it.
        Model.PinFeed(null);
        // Status restored, then one refresh so the model matches the baseline again.
        fake.Status = saved;
        await Run(Model.RefreshAsync(CancellationToken.None));
    }

    async Task ShotDashboardAsync(
        FakeServiceClient fake, string directory, string name, ServiceStatus status,
        bool settle = false)
    {
        var saved = fake.Status;
        fake.Status = status;
        await Run(Model.RefreshAsync(CancellationToken.None));
        // A single refresh would picture the health before the hold-off has run. Waiting past
        // DisplayComputer.HealthSettle, with 500 ms to spare, and refreshing again shows the
        // settled result.
        if (settle)
        {
            // Demonstrate the hold-off's behavior, not the panel's mood.
            await Task.Delay(DisplayComputer.HealthSettle + TimeSpan.FromMilliseconds(500));
            await Run(Model.RefreshAsync(CancellationToken.None));
        }
        Model.Select(PanelPage.Dashboard);
        Root.UpdateLayout();
        await Task.Delay(500);
        await ShotCapture.SaveAsync(Root, Path.Combine(directory, name + ".png"), 1);

        // A page that scrolls gets a second frame of its rest position, named
        // plainly so nobody mistakes the smaller frame for an empty card — the
        // same rule as Preferences below (REDESIGN-PLAN §12 · decision 6).
        if (PageScroll.ScrollableHeight > 40)
        {
            // Pages with 40 pixels of scroll or less get no second frame.
            PageScroll.ChangeView(null, PageScroll.ScrollableHeight, null, disableAnimation: true);
            await Task.Delay(300);
            await ShotCapture.SaveAsync(Root, Path.Combine(directory, name + "-rest.png"), 1);
            // Back to the top, so the next shot does not start scrolled.
            PageScroll.ChangeView(null, 0, null, disableAnimation: true);
            await Task.Delay(200);
        }
        // Only the service's status is put back. The model keeps this shot's state until its next
        // refresh, which the caller makes at the end.
        fake.Status = saved;
    }

    /// <summary>
    /// Presses the button <paramref name="buttonId"/> exactly as a click does —
    /// automation Invoke — optionally scripting its service reply, then presses
    /// the confirmation the click opened when <paramref name="dialogId"/> names
    /// it (REDESIGN-PLAN §11).
    /// </summary>
    async Task ShotPressAsync(
        FakeServiceClient fake, string directory, string name, ServiceStatus status,
        string buttonId, IntentReply? reply, string? dialogId = null)
    {
        var saved = fake.Status;
        fake.Status = status;
        await Run(Model.RefreshAsync(CancellationToken.None));
        Model.Select(PanelPage.Dashboard);
        Root.UpdateLayout();
        await Task.Delay(500);

        // Scripted before the press so the service call the click makes receives this reply. It is
        // cleared after the shot so later presses get the default again.
        fake.NextSettingReply = reply;
        // Invoking through the button's automation peer raises its Click, so the page runs the
        // same handler a click would. If no Button carries this id, nothing is pressed and the
        // frame shows the page as it stood.
        if (Find(PageFrame, buttonId) is Button button &&
            Microsoft.UI.Xaml.Automation.Peers.FrameworkElementAutomationPeer.FromElement(button)
            is Microsoft.UI.Xaml.Automation.Peers.ButtonAutomationPeer peer &&
            peer.GetPattern(Microsoft.UI.Xaml.Automation.Peers.PatternInterface.Invoke)
                is Microsoft.UI.Xaml.Automation.Provider.IInvokeProvider invoke)
        {
            invoke.Invoke();
        }
        await Task.Delay(900);

        // The confirmation the click opened, pressed the way a user would.
        if (dialogId != null)
        {
            PressPopup(dialogId);
            await Task.Delay(900);
        }

        // The whole window is saved here rather than Root, because an opened dialog or popup is
        // drawn in the popup layer, outside Root's tree.
        await ShotCapture.SaveWindowAsync(this, Path.Combine(directory, name + ".png"));

        // Leave no dialog open behind for the next shot (REDESIGN-PLAN §11).
        foreach (var child in VisualTreeHelper.GetOpenPopupsForXamlRoot(Root.XamlRoot))
        {
            // Every popup left open is closed so it cannot cover the next shot. A ContentDialog is
            // closed through Hide so its pending ShowAsync returns; any other popup is simply
            // closed.
            if (child.Child is ContentDialog dialog)
            {
                dialog.Hide();
            }
            else
            {
                child.IsOpen = false;
            }
        }
        await Task.Delay(300);

        fake.NextSettingReply = null;
        fake.Status = saved;
        await Run(Model.RefreshAsync(CancellationToken.None));
    }

    /// <summary>
    /// Every lock-screen state starts from tier1, which clears the session, wait, freeze and
    /// contract so only the named changes show. The finally block restores the pipe, status and
    /// page even when a shot fails.
    /// </summary>
    internal async Task CaptureLockScreenAsync(string directory, FakeServiceClient fake)
    {
        ArgumentNullException.ThrowIfNull(fake);
        var saved = fake.Status;
        // Read before any status change; it opens the lock in the two opened shots.
        var secret = fake.MasterPassword;
        var tier1 = saved with
        {
            Monitoring = true, Health = Health.Ok,
            Tier = 1, DelayMs = 0, PasswordSet = true, PasswordResetPending = false,
            Recovery = new RecoveryStatus("m***@example.com", true),
            Session = null, UnlockWait = null,
            SettingsFreeze = false, UlyssesRemainingMs = null,
        };
        // 1_800_000 ms is a 30-minute delay.
        var delay = tier1 with { DelayMs = 1_800_000 };
        var tier2 = tier1 with { Tier = 2, PartnerSaved = true, PartnerName = "Morgan", PartnerMasked = "m***@example.com" };

        try
        {
            await LockShotAsync(directory, fake, "lock-tier1", tier1, both: true);
            await LockShotAsync(directory, fake, "lock-tier1-delay", delay);
            await LockShotAsync(directory, fake, "lock-tier2", tier2, both: true);
            // 259_200_000 ms is 72 hours left on the contract.
            await LockShotAsync(directory, fake, "lock-frozen",
                tier2 with { SettingsFreeze = true, Lock = LockState.SettingsFreeze, UlyssesRemainingMs = 259_200_000 });
            await LockShotAsync(directory, fake, "lock-waiting",
                delay with { UnlockWait = new UnlockWait(540_000, WaitPhase.Waiting, false, null) });
            await LockShotAsync(directory, fake, "lock-ready",
                delay with { UnlockWait = new UnlockWait(0, WaitPhase.Ready, false, 86_400_000) });
            await LockShotAsync(directory, fake, "lock-reset",
                tier1 with { PasswordSet = false, PasswordResetPending = true });

            // The forgot dialog is saved with the window capture and closed before the next lock
            // shot.
            await ShowLockAsync(fake, tier1);
            await SettleAsync();
            Press(Find(Root, "lock-forgot"));
            await Task.Delay(900);
            await ShotCapture.SaveWindowAsync(this, Path.Combine(directory, "lock-forgot.png"));
            CloseDialogs();
            await Task.Delay(300);

            await ShowLockAsync(fake, tier1);
            await TypeAndOpenAsync("not-the-password");
            await ShotCapture.SaveAsync(Root, Path.Combine(directory, "lock-wrong.png"), 1);

            // Selected before unlocking, so the opened frames show the Dashboard behind the lock.
            Model.Select(PanelPage.Dashboard); // what the window shows once unlocked
            await ShowLockAsync(fake, tier1);
            await TypeAndOpenAsync(secret);
            await ShotCapture.SaveAsync(Root, Path.Combine(directory, "lock-opened-tier1.png"), 1);

            await ShowLockAsync(fake, tier2);
            await TypeAndOpenAsync(secret);
            await ShotCapture.SaveAsync(Root, Path.Combine(directory, "lock-opened-tier2.png"), 1);

            await ShowLockAsync(fake, tier1);
            // With the pipe down, the refresh pictures the lock screen with no service. The pipe
            // is raised again before the lockout run.
            fake.PipeUp = false;
            await Run(Model.RefreshAsync(CancellationToken.None));
            await SettleAsync();
            await ShotCapture.SaveAsync(Root, Path.Combine(directory, "lock-down.png"), 1);

            fake.PipeUp = true;
            await ShowLockAsync(fake, tier1);
            // Five wrong tries back to back, then both a scale 1 and a scale 2 frame of the
            // result.
            for (var i = 0; i < 5; i++)
            {
                await TypeAndOpenAsync("not-the-password");
            }
            await ShotCapture.SaveAsync(Root, Path.Combine(directory, "lock-lockout.png"), 1);
            await ShotCapture.SaveAsync(Root, Path.Combine(directory, "lock-lockout-200.png"), 2);
        }
        finally
        {
            fake.PipeUp = true;
            fake.Status = saved;
            await Run(Model.RefreshAsync(CancellationToken.None));
            Model.Select(PanelPage.Dashboard);
        }
    }

    async Task LockShotAsync(
        string directory, FakeServiceClient fake, string name, ServiceStatus status, bool both = false)
    {
        await ShowLockAsync(fake, status);
        await ShotCapture.SaveAsync(Root, Path.Combine(directory, name + ".png"), 1);
        // The "-200" frame is saved at scale 2 beside the scale 1 frame.
        if (both)
        {
            await ShotCapture.SaveAsync(Root, Path.Combine(directory, name + "-200.png"), 2);
        }
    }

    /// <summary>
    /// Refreshing before showing the lock screen makes it draw the new status, not the previous
    /// one.
    /// </summary>
    async Task ShowLockAsync(FakeServiceClient fake, ServiceStatus status)
    {
        fake.Status = status;
        await Run(Model.RefreshAsync(CancellationToken.None));
        Model.ShowLockScreenForShots();
        await SettleAsync();
    }

    async Task TypeAndOpenAsync(string password)
    {
        // Sets the box's contents directly, then presses the open button the way InvokeAsync does.
        LockPassword.Password = password;
        await Task.Delay(150);
        await InvokeAsync("lock-open");
        await Task.Delay(700); // the failure banner after a wrong try
        await SettleAsync();
    }

    async Task SettleAsync()
    {
        Root.UpdateLayout();
        await Task.Delay(400);
    }

    async Task CapturePreferencesStatesAsync(string directory, FakeServiceClient fake)
    {
        var saved = fake.Status;

        var demo = saved with { Settings = saved.Settings with { Ocr = true } };
        // (file, status, language probe) — drilled with the probe before the
        // state is in it, so each shot shows its own readiness word
        // (REDESIGN-PLAN §11 · decision 7). The service owns the truth.
        (string File, ServiceStatus Status, bool Language)[] states =
        [
            ("preferences-tier0", demo with { Tier = 0 }, true),
            ("preferences-session", demo with { Session = new SessionInfo(SessionScope.General, 872_000) }, true),
            ("preferences-frozen", demo with { Lock = LockState.SettingsFreeze, SettingsFreeze = true }, true),
            ("preferences-nolang-off", saved with { Settings = saved.Settings with { Ocr = false } }, false),
            ("preferences-nolang-on", demo, false),
        ];

        // Each iteration's lambda captures that iteration's own probe, so every state keeps its
        // own language answer.
        foreach (var probe in states)
        {
            fake.Status = probe.Status;
            Model.UseOcrEngineProbe(() => probe.Language);
            await ShowPreferencesAsync(directory, probe.File);
        }

        // The support bundle exported without saving, then the page that
        // confirms it (REDESIGN-PLAN §11 · decision 7).
        Model.UseOcrEngineProbe(() => true);
        // The probe was set back to true on the line before, since the last state leaves it
        // answering false.
        fake.Status = demo with { Tier = 0 };
        await Run(Model.RefreshAsync(CancellationToken.None));
        // Runs before ShowPreferencesAsync so the page it opens shows the finished export.
        await Run(Model.ExportSupportAsync(full: false, CancellationToken.None));
        await ShowPreferencesAsync(directory, "preferences-bundle-done");

        // The one consequence word before screening picture text drops out
        // (REDESIGN-PLAN §12 · decision 7): a confirmation named beside the
        // page, never a disclosure under a control.
        var confirm = Controls.ConfirmDialog.Build(Root.XamlRoot, PreferencesView.RedactOffConfirm());
        await ShowAndCaptureAsync(directory, "preferences-confirm-redact",
            () => DialogGate.ShowAsync(confirm));

        fake.Status = saved;
        await Run(Model.RefreshAsync(CancellationToken.None));
    }

    /// <summary>
    /// Opens Preferences and saves a frame of it, plus a middle and an end
    /// frame when the page scrolls.
    /// </summary>
    async Task ShowPreferencesAsync(string directory, string name)
    {
        await Run(Model.RefreshAsync(CancellationToken.None));
        Model.Select(PanelPage.Preferences);
        Root.UpdateLayout();
        await Task.Delay(500);
        await ShotCapture.SaveAsync(Root, Path.Combine(directory, name + ".png"), 1);

        // For example, 800 pixels of scroll gives frames at offsets 400 and 800. The 40-pixel
        // threshold is the same as on the Dashboard.
        var extra = PageScroll.ScrollableHeight;
        if (extra > 40)
        {
            foreach (var (part, fraction) in new[] { ("mid", 0.5), ("end", 1.0) })
            {
                PageScroll.ChangeView(null, extra * fraction, null, disableAnimation: true);
                await Task.Delay(250);
                await ShotCapture.SaveAsync(Root, Path.Combine(directory, name + "-" + part + ".png"), 1);
            }
            PageScroll.ChangeView(null, 0, null, disableAnimation: true);
        }
    }

    /// <summary>
    /// Emulates the Schedules page over fake rule lists: the week with one of
    /// every decided thing, the locked 403, the session card, the fresh install's
    /// empty week, the new-rule path, and the running-and-still-locked second
    /// path where Schedule is the only place that can still say so.
    /// </summary>
    public async Task CaptureSchedulesAsync(string directory, FakeServiceClient fake)
    {
        ArgumentNullException.ThrowIfNull(fake);
        Directory.CreateDirectory(directory);
        Model.Select(PanelPage.Schedules);
        // A fresh SchedulesPage replaces the page frame as the scroll content. The frame goes back
        // at the end, before DriveSchedulesAsync runs.
        var page = new Pages.SchedulesPage();
        PageScroll.Content = page;

        var saved = fake.Status;
        // week[0] and week[2] are read below, so the seed needs at least three rules.
        var week = Seed();
        var thursday = ScheduleMoment.AddDays(1).AddMinutes(29);

        // The five states of a settled week.
        await ShotAsync(directory, "sch-week", page, fake, State(Status(2, week, 30), ScheduleMoment, false));
        await ShotAsync(directory, "sch-locked-tier1", page, fake, State(Status(1, week, 0), ScheduleMoment, false));
        await ShotAsync(directory, "sch-session", page, fake,
            State(Status(2, week, 30) with { Session = new SessionInfo(SessionScope.General, 872_000) },
                ScheduleMoment, false));
        await ShotAsync(directory, "sch-tier0", page, fake, State(Status(0, week, 30), ScheduleMoment, false));
        await ShotAsync(directory, "sch-empty", page, fake,
            State(Status(2, [], 30), ScheduleMoment, false));

        // The fresh install's week is the list's own promise: nothing runs until
        // the person picks one up (REDESIGN-PLAN §4 · decision 7).
        await ShotAsync(directory, "sch-empty-first", page, fake,
            State(Status(2, [], 30), ScheduleMoment, firstRun: true));

        // The first look at the week is the list's own — the sentence beside
        // the empty state, the adoption line with the rules to adopt, each
        // gone the minute it was answered (§11).
        await ShotAsync(directory, "sch-first-run-list", page, fake,
            State(Status(2, week, 30), ScheduleMoment, firstRun: true));

        // Running and still locked — the only place it can be said. And the
        // locked card's Edit: asking opens nothing, its own words say so
        // (REDESIGN-PLAN §11 · decision 7).
        var running = State(Status(2, week, 30), thursday, false);
        await ShotAsync(directory, "sch-running-locked", page, fake, running);
        await ScrollToAsync(page, "sch-edit-homework");
        // The refusal tip is opened directly and saved with the window capture. Cancel closes it
        // before the editor shots.
        page.ShowRefusalFor("homework");
        await Task.Delay(900);
        await ShotCapture.SaveWindowAsync(this, Path.Combine(directory, "sch-running-locked-tip.png"));
        page.Cancel();

        // The editor's own pictures: a blank form, its date view, each starter,
        // an existing rule locked, refused first words, the tone change it
        // draws, and the footer with a live number (§12 · decision 3).
        var calm = State(Status(2, week, 30), ScheduleMoment, false);
        await ShotAsync(directory, "sch-editor-new", page, fake, calm,
            p => p.Edit(ScheduleRules.Blank(TimeZoneInfo.Utc)));
        await ShotAsync(directory, "sch-editor-date", page, fake, calm,
            p => p.Edit(ScheduleRules.Blank(TimeZoneInfo.Utc) with
                { Name = "Exam day", Weekly = false, Date = new DateOnly(2026, 11, 13), Distraction = true }));
        await ShotAsync(directory, "sch-editor-starter", page, fake, calm,
            p => p.Edit(ScheduleRules.Starter(0, TimeZoneInfo.Utc)));
        await ShotAsync(directory, "sch-editor-edit-locked", page, fake, calm,
            p => p.Edit(ScheduleRules.FromDraft(week[2])));
        // The form shows a blank one-off rule, while the errors come from validating a one-off
        // rule that starts and ends at minute 0.
        await ShotAsync(directory, "sch-editor-errors", page, fake, calm,
            p => { p.Edit(ScheduleRules.Blank(TimeZoneInfo.Utc) with { Weekly = false });
                   p.ShowErrors(ScheduleRules.Validate(ScheduleRules.Blank(TimeZoneInfo.Utc) with
                       { Weekly = false, StartMinute = 0, EndMinute = 0 }, [])); });
        await ShotAsync(directory, "sch-editor-tier1", page, fake, State(Status(1, week, 0), ScheduleMoment, false),
            p => p.Edit(ScheduleRules.Blank(TimeZoneInfo.Utc)));
        await ShotAsync(directory, "sch-editor-tier0", page, fake, State(Status(0, week, 30), ScheduleMoment, false),
            p => p.Edit(ScheduleRules.Blank(TimeZoneInfo.Utc)));
        // A copy of week[0] with no EditingId, locked at once.
        await ShotAsync(directory, "sch-editor-lock-now", page, fake, calm,
            p => p.Edit(ScheduleRules.FromDraft(week[0]) with { EditingId = null, Name = "Focus too", Locked = true }));

        // The page frame must be back as the content before the model refresh and
        // DriveSchedulesAsync.
        PageScroll.Content = PageFrame;
        fake.Status = saved;
        await Run(Model.RefreshAsync(CancellationToken.None));
        Root.UpdateLayout();
        await DriveSchedulesAsync(directory, fake);
    }
}
