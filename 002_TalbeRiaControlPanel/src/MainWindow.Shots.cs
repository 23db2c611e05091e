using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;

namespace TalbeRia.ControlPanel;

// Screenshot capture.
public sealed partial class MainWindow
{
    // One destructive page shot: open the commitment, press through, and take the window shot.
    // `-lockdown-off` turns the lockdown switch off; the rest press quit or reset.
    private async Task ConfirmShotAsync(string directory, FakeServiceClient fake, string name,
        ServiceStatus status)
    {
        // Names ending in "lockdown-off" open on Commitment and flip the switch. Every other name
        // opens on Preferences and presses a button. The match is ordinal and case-sensitive.
        bool lockdown = name.EndsWith("lockdown-off", StringComparison.Ordinal);
        await ShowCommitmentAsync(fake, status, lockedOut: false,
            page: lockdown ? PanelPage.Commitment : PanelPage.Preferences);
        if (lockdown)
        {
            // If the switch is not in the page's tree, the shot is still taken with the page
            // unchanged.
            if (Find(this.PageFrame, "cm-lockdown-on") is ToggleSwitch lockdownOn)
            {
                lockdownOn.IsOn = false;
            }
        }
        else
        {
            // Any name not ending in "quit" presses reset.
            this.PressPage(name.EndsWith("quit", StringComparison.Ordinal) ? "cm-quit" : "cm-reset");
        }

        await Task.Delay(900); // settle past the transition.
        await ShotCapture.SaveWindowAsync(this, Path.Combine(directory, name + ".png"));

        // Hides any dialog the press opened and waits, so the next shot starts without it.
        this.CloseDialogs();
        await Task.Delay(300);
    }

    // Unlock dialog states reached only through a wrong password or a lockout.
    private async Task CaptureUnlockGapsAsync(string directory, FakeServiceClient fake)
    {
        // Baseline for the gaps: no freeze, lock, wait, lockdown or session. Only the fields each
        // gap needs are set over it.
        ServiceStatus calm = fake.Status with
        {
            SettingsFreeze = false,
            Lock = LockState.None,
            UlyssesRemainingMs = null,
            SystemLockdown = false,
            Session = null,
        };
        // 900_000 ms is a 15-minute protection delay. The other status has no delay, so the plain
        // unlock dialog shows.
        ServiceStatus tier1 = calm with { Tier = 1, DelayMs = 900_000, PasswordSet = true };
        ServiceStatus tier2 = calm with { Tier = 1, DelayMs = 0, PasswordSet = true };
        ServiceStatus lockedOut = tier2 with { PasswordLockoutRemainingMs = 24_000 };

        (string Name, UnlockPrompt Prompt, Func<Task>? Then)[] gaps =
        [
            ("unlock-wrong-password", new UnlockPrompt(Purpose.Weaken, tier2, false, string.Empty,
                null, AnswerUnlockAsync(fake, tier2), string.Empty),
                async () =>
                {
                    this.SetPopupText("dlg-unlock-pw", "not-it-at-all");
                    await Task.Delay(300);
                    this.PressPopup("dlg-unlock-go");
                }),
            ("unlock-lockout", new UnlockPrompt(Purpose.Weaken,
                lockedOut, false, string.Empty, null,
                AnswerUnlockAsync(fake, lockedOut), string.Empty), null),
            // A protection delay in force, with a wrong password typed into the request dialog.
            ("unlock-request-wrong-password", new UnlockPrompt(Purpose.Weaken, tier1, false,
                string.Empty, null, AnswerUnlockAsync(fake, tier1), string.Empty),
                async () =>
                {
                    this.SetPopupText("dlg-request-pw", "not-it-at-all");
                    await Task.Delay(300);
                    this.PressPopup("dlg-request-go");
                }),
        ];

        foreach (var (name, prompt, then) in gaps)
        {
            // Clear the lockout so each gap starts from its prompt's status.
            fake.Status = (prompt.Status ?? calm) with { PasswordLockoutRemainingMs = null };
            // The refresh and layout come before the dialog opens, so it renders against the new
            // status.
            await Run(this.Model.RefreshAsync(CancellationToken.None));
            this.Root.UpdateLayout();
            var view = new UnlockPromptView(this);
            await this.ShowAndCaptureAsync(directory, name,
                () => view.CollectAsync(prompt, CancellationToken.None), then);
        }
    }

    private bool PressPage(string automationId)
        => MainWindow.Press(MainWindow.Find(this.PageFrame, automationId));

    // Invokes the named control in whichever popup is open, or does nothing if none is.
    private void PressPopup(string automationId)
    {
        // Stops at the first popup where a press succeeds. Later popups are not tried.
        foreach (var popup in VisualTreeHelper.GetOpenPopupsForXamlRoot(this.Root.XamlRoot))
        {
            if (MainWindow.Press(MainWindow.Find(popup.Child, automationId)))
            {
                return;
            }
        }
    }

    /// <summary>
    /// Returns false for a missing element, a disabled control, or an element with no Invoke
    /// pattern. A caller can then try the next popup.
    /// </summary>
    private static bool Press(FrameworkElement? element)
    {
        if (element is null || element is Control { IsEnabled: false })
        {
            return false;
        }

        if (FrameworkElementAutomationPeer.FromElement(element) is { } peer &&
            peer.GetPattern(PatternInterface.Invoke) is IInvokeProvider invoke)
        {
            invoke.Invoke();
            return true;
        }

        return false;
    }

    // Sets the named text control in whichever popup is open; the harness cannot type.
    private void SetPopupText(string automationId, string text)
    {
        foreach (var popup in VisualTreeHelper.GetOpenPopupsForXamlRoot(this.Root.XamlRoot))
        {
            // PasswordBox does not derive from TextBox, so each type needs its own check. The
            // first popup holding either one wins.
            if (MainWindow.Find(popup.Child, automationId) is PasswordBox password)
            {
                password.Password = text;
                return;
            }

            if (MainWindow.Find(popup.Child, automationId) is TextBox box)
            {
                box.Text = text;
                return;
            }
        }
    }

    // Hides every open content dialog.
    private void CloseDialogs()
    {
        foreach (var popup in VisualTreeHelper.GetOpenPopupsForXamlRoot(this.Root.XamlRoot))
        {
            if (popup.Child is ContentDialog dialog)
            {
                dialog.Hide();
            }
        }
    }

    // Shared controls that appear only behind decisions on a page: the session strip,
    // the gallery and the unlock dialogs.
    private async Task CaptureSharedControlsAsync(string directory, FakeServiceClient fake)
    {
        // The session bar goes first. It restores the status and refreshes before the dialogs run.
        await this.CaptureSessionBarAsync(directory, fake);
        await this.CaptureControlsGalleryAsync(directory);
        await this.CaptureUnlockDialogsAsync(directory, fake);
    }

    private async Task CaptureSessionBarAsync(string directory, FakeServiceClient fake)
    {
        ServiceStatus saved = fake.Status;
        this.Model.Select(PanelPage.Dashboard);

        foreach (var (name, scope) in new[]
        {
            ("session-bar", SessionScope.General),
            ("session-bar-youth", SessionScope.YouthOnly),
        })
        {
            // 872_000 ms is 14 min 32 s left on the session.
            fake.Status = saved with { Session = new SessionInfo(scope, 872_000) };
            await Run(this.Model.RefreshAsync(CancellationToken.None));
            this.Root.UpdateLayout();
            await Task.Delay(400);
            // Captured at 100 and 200 percent.
            await ShotCapture.SaveAsync(this.Root, Path.Combine(directory, name + ".png"));
            await ShotCapture.SaveAsync(this.Root, Path.Combine(directory, name + "-200.png"), 2);
        }

        // Restores the status and refreshes so later sets see the original state.
        fake.Status = saved;
        await Run(this.Model.RefreshAsync(CancellationToken.None));
    }

    private async Task CaptureUnlockDialogsAsync(string directory, FakeServiceClient fake)
    {
        // One change note supplies the label and consequence used by most prompts below.
        ChangeNote note = ProtectedChanges.For(new Intent.SetToggle(ShieldId.EarlyIntent, false), fake.Status);
        string label = note.Label, cost = note.Consequence;
        ServiceStatus password = new() { Tier = 1, PasswordSet = true };
        // 900_000 ms is a 15-minute delay. The waiting state below has 540_000 ms (9 min) left,
        // and the ready state expires after 86_400_000 ms (24 h).
        ServiceStatus delayed = new() { Tier = 1, DelayMs = 900_000, PasswordSet = true };
        ServiceStatus partner = new()
        {
            Tier = 2,
            PasswordSet = true,
            PartnerSaved = true,
            PartnerName = "Morgan",
            PartnerMasked = "m•••••@example.com",
        };

        (string Name, UnlockPrompt Prompt, Func<Task>? Then)[] prompts =
        [
            ("unlock-tier1", new UnlockPrompt(Purpose.Weaken, password, true, label, null, null, cost), null),
            ("unlock-tier1-lockrow", new UnlockPrompt(Purpose.Weaken, password, false, string.Empty, null, null, string.Empty), null),
            // A protection delay in force, before any request.
            ("unlock-delay-request", new UnlockPrompt(Purpose.Weaken,
                delayed, false, label, null, null, cost), null),
            // A request waiting out its delay.
            ("unlock-delay-waiting", new UnlockPrompt(Purpose.Weaken,
                delayed with { UnlockWait = new UnlockWait(540_000, WaitPhase.Waiting, false, null) },
                false, label, null, null, cost), null),
            // The delay served: the ready state, with its expiry.
            ("unlock-delay-ready", new UnlockPrompt(Purpose.Weaken,
                delayed with { UnlockWait = new UnlockWait(0, WaitPhase.Ready, false, 86_400_000) },
                true, label, null, null, cost), null),
            // Tier 2 asks first; the code entry follows pressing send.
            ("unlock-tier2-ask", new UnlockPrompt(Purpose.Weaken, partner, true, label,
                _ => Task.FromResult<Reason?>(null), null, cost), null),
            ("unlock-tier2-code", new UnlockPrompt(Purpose.Weaken, partner, true, label,
                _ => Task.FromResult<Reason?>(null), null, cost),
                () => this.PressAsync("dlg-partner-send")),
            ("unlock-youth", new UnlockPrompt(Purpose.YouthEdit, partner, true,
                CustomerCopy.YouthDisarmLabel("youth"), null, null,
                CustomerCopy.YouthDisarmGone("Child")), null),
        ];

        foreach (var (name, prompt, then) in prompts)
        {
            var view = new UnlockPromptView(this);
            await this.ShowAndCaptureAsync(directory, name, () => view.CollectAsync(prompt, CancellationToken.None), then);
        }
    }

    // Opens an unlock dialog, optionally presses one of its controls, captures the window,
    // then closes the dialog.
    private async Task ShowAndCaptureAsync(string directory, string name,
        Func<Task> show, Func<Task>? then = null)
    {
        // Started but not awaited here. The capture happens while the dialog is up, and the task
        // is awaited only after the dialogs are hidden.
        Task shown = show();
        await Task.Delay(900); // settle before the capture, as the neighbouring passes do.
        if (then is not null)
        {
            await then();
            await Task.Delay(600);
        }

        await ShotCapture.SaveWindowAsync(this, Path.Combine(directory, name + ".png"));

        foreach (var popup in VisualTreeHelper.GetOpenPopupsForXamlRoot(this.Root.XamlRoot))
        {
            if (popup.Child is ContentDialog dialog)
            {
                dialog.Hide();
            }
        }

        // Awaited last so the dialog's task finishes, and any exception it raises surfaces, before
        // the next shot opens a dialog.
        await shown;
    }

    /// <summary>
    /// Unlike PressPopup, this invokes a match in every open popup and only through a button peer.
    /// It does not check IsEnabled. It returns a completed task to fit the Func&lt;Task&gt; slot.
    /// </summary>
    private Task PressAsync(string automationId)
    {
        foreach (var popup in VisualTreeHelper.GetOpenPopupsForXamlRoot(this.Root.XamlRoot))
        {
            if (MainWindow.Find(popup.Child, automationId) is FrameworkElement el &&
                FrameworkElementAutomationPeer.FromElement(el) is ButtonAutomationPeer peer &&
                peer.GetPattern(PatternInterface.Invoke) is IInvokeProvider invoke)
            {
                invoke.Invoke();
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Depth-first, pre-order, descendants only. The first match wins and null means none. The
    /// parent itself is never tested.
    /// </summary>
    private static FrameworkElement? Find(DependencyObject parent, string automationId)
    {
        int children = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < children; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is FrameworkElement element &&
                AutomationProperties.GetAutomationId(element) == automationId)
            {
                return element;
            }

            if (MainWindow.Find(child, automationId) is FrameworkElement found)
            {
                return found;
            }
        }

        return null;
    }

    public async Task CaptureAsync(string directory, FakeServiceClient fake, ShotsFeed feed)
    {
        ArgumentNullException.ThrowIfNull(fake);
        ArgumentNullException.ThrowIfNull(feed);
        // Throws for a null or empty directory, so nothing is captured in that case.
        Directory.CreateDirectory(directory);
        // Placement is applied first so every shot shares one window size.
        WindowPlacement.Apply(this);
        this.Root.UpdateLayout();

        List<string> report = [];
        ServiceStatus saved = fake.Status;

        // AG_SHOTS_ONLY limits a run to the named sets, so a single screen can be
        // re-shot without repeating the rest. Unset (the default) runs every set.
        string[]? only = Environment.GetEnvironmentVariable("AG_SHOTS_ONLY")?.Split(
            ',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // Runs one named set, if AG_SHOTS_ONLY lets it, and logs how it ended into the report.
        async Task Try(string name, Func<Task> capture)
        {
            if (only is not null && !only.Contains(name))
            {
                return;
            }

            try
            {
                await capture();
                report.Add("ok " + name);
            }
            catch (Exception error)
            {
                report.Add($"FAILED {name}: {error.Message}");
            }
        }

        await Try("pages", async () =>
        {
            // Every shot page, then again in game mode.
            await this.CaptureSetAsync(directory, string.Empty);
            // Game mode is set on the fake service. It is undone to the saved status, so later
            // sets start from the original state.
            fake.Status = ServicePresets.GameMode;
            await Run(this.Model.RefreshAsync(CancellationToken.None));
            await this.CaptureSetAsync(directory, "-game");
            fake.Status = saved;
            await Run(this.Model.RefreshAsync(CancellationToken.None));
        });

        await Try("wizard", () => this.CaptureWizardAsync(directory, fake));
        await Try("wizard-states", () => this.CaptureWizardStatesAsync(directory, fake));
        await Try("shared-controls", () => this.CaptureSharedControlsAsync(directory, fake));

        await Try("shell", () => ShotCapture.SaveWindowAsync(this, Path.Combine(directory, "_shell.png")));
        await Try("dashboard", () => this.CaptureDashboardAsync(directory, fake));
        await Try("shields", () => this.CaptureShieldsStatesAsync(directory, fake));
        await Try("schedules", () => this.CaptureSchedulesAsync(directory, fake));
        await Try("youth", () => this.ShotYouthAsync(directory, fake));
        await Try("commitment", () => this.CaptureCommitmentAsync(directory, fake));
        await Try("preferences", () => this.CapturePreferencesStatesAsync(directory, fake));
        await Try("updates", () => this.CaptureUpdatesAsync(directory, fake));
        await Try("account-moved", () => this.CaptureMovedAwayAsync(directory, fake));
        await Try("text-scale", () => this.CaptureTextScaleAsync(directory, fake));
        await Try("lock-screen", () => this.CaptureLockScreenAsync(directory, fake));
        await Try("pages-down", () => this.CaptureShellAsync(directory, fake));

        await File.WriteAllLinesAsync(Path.Combine(directory, "shots-report.txt"), report);
        // Ordinal prefix match. Only lines beginning exactly with "FAILED" set the exit code to 1.
        if (report.Any(line => line.StartsWith("FAILED", StringComparison.Ordinal)))
        {
            Environment.ExitCode = 1;
        }
    }

    // The account-moved page: no account on record, a service problem and a moved licence.
    private async Task CaptureMovedAwayAsync(string directory, FakeServiceClient fake)
    {
        ServiceStatus saved = fake.Status;
        // Held and restored at the end, so later sets keep the account.
        AccountInfo account = fake.Account!;
        fake.Account = null;
        fake.Status = saved with { Health = Health.LicenseGap, LicenseMoved = true };
        await Run(this.Model.RefreshAsync(CancellationToken.None));
        // Waits HealthSettle plus a 500 ms margin, so the second refresh comes after that interval
        // has passed.
        await Task.Delay(DisplayComputer.HealthSettle + TimeSpan.FromMilliseconds(500));
        await Run(this.Model.RefreshAsync(CancellationToken.None));

        this.Model.Select(PanelPage.Account);
        this.Root.UpdateLayout();
        await Task.Delay(400);
        await ShotCapture.SaveAsync(this.Root, Path.Combine(directory, "account-moved.png"));

        // Account and status are both put back, then refreshed.
        fake.Account = account;
        fake.Status = saved;
        await Run(this.Model.RefreshAsync(CancellationToken.None));
    }

    // Captures each wizard step on a first-run status, records where the lockup sits in
    // the shell and in the wizard, then captures the Support page.
    private async Task CaptureWizardAsync(string directory, FakeServiceClient fake)
    {
        ServiceStatus saved = fake.Status;
        this.Root.UpdateLayout();
        // Measured before FirstRun is set, while the shell is in its normal state.
        string shellLockup = this.Where("rail-lockup");

        fake.Status = saved with { FirstRun = true };
        await Run(this.Model.RefreshAsync(CancellationToken.None));
        // Each step on the path, named by its position.
        for (int step = 1; step <= 7; step++)
        {
            // Only positions InSteps accepts are shot. Files are named by StepNumber, not by the
            // loop index.
            if (WizardRules.InSteps(step, 0))
            {
                this.Model.SetWizardStep(step);
                this.Root.UpdateLayout();
                await Task.Delay(250);
                await ShotCapture.SaveAsync(this.Root, Path.Combine(directory,
                    $"wizard-{WizardRules.StepNumber(step, 0)}.png"));
            }
        }

        await File.WriteAllLinesAsync(Path.Combine(directory, "lockup-positions.txt"),
        [
            "shell  " + shellLockup,
            "wizard " + this.Where("wz-lockup"),
        ]);

        // Preferences (the support page) needs the wizard clear.
        fake.Status = saved with { FirstRun = false };
        await Run(this.Model.RefreshAsync(CancellationToken.None));
        this.Model.Select(PanelPage.Preferences);
        this.Root.UpdateLayout();
        await Task.Delay(250);
        // A page longer than the window is captured scrolled to its end.
        if (this.PageScroll.ScrollableHeight > 40)
        {
            this.PageScroll.ChangeView(null, this.PageScroll.ScrollableHeight, null, disableAnimation: true);
            await Task.Delay(200);
        }

        await ShotCapture.SaveAsync(this.Root, Path.Combine(directory, "support.png"));
        // Scrolls back to the top so later shots do not start mid-page.
        this.PageScroll.ChangeView(null, 0, null, disableAnimation: true);
    }

    // One capture set: each shot page at 100 then 200 percent, with its overflow below it.
    private async Task CaptureSetAsync(string directory, string suffix)
    {
        await Run(this.Model.RefreshAsync(CancellationToken.None));
        foreach (PanelPage page in MainWindow.ShotPages)
        {
            this.Model.Select(page);
            this.Root.UpdateLayout();
            await Task.Delay(400);

            string stem = page.ToString().ToLowerInvariant();
            await ShotCapture.SaveAsync(this.Root, Path.Combine(directory, stem + suffix + ".png"));
            await ShotCapture.SaveAsync(this.Root, Path.Combine(directory, stem + suffix + "-200.png"), 2);

            // More than 40 DIP of scroll counts as overflowing.
            double extra = this.PageScroll.ScrollableHeight;
            if (extra > 40)
            {
                this.PageScroll.ChangeView(null, extra, null, disableAnimation: true);
                await Task.Delay(200);
                await ShotCapture.SaveAsync(this.Root,
                    Path.Combine(directory, stem + suffix + "-rest.png"));
                // Back at the top before the window grows, so the full shot starts at the page's
                // head.
                this.PageScroll.ChangeView(null, 0, null, disableAnimation: true);

                // Then the whole page in one shot.
                await this.CaptureFullAsync(directory, stem + suffix + "-full.png", extra);
            }
        }
    }

    // The same page end to end, from a window grown just enough to hold it.
    private async Task CaptureFullAsync(string directory, string name, double extra)
    {
        // With no XamlRoot there is no scale to convert by, so the full shot is skipped.
        if (this.Root.XamlRoot is not { } xamlRoot)
        {
            return;
        }

        SizeInt32 client = this.AppWindow.ClientSize;
        // Scroll extent is in DIPs, but the client size is in physical pixels. For example, 300.4
        // DIP at scale 1.5 gives 450.6, rounded up to 451 px.
        int grow = (int)Math.Ceiling(extra * xamlRoot.RasterizationScale);
        this.AppWindow.ResizeClient(new SizeInt32(client.Width, client.Height + grow));
        this.Root.UpdateLayout();
        await Task.Delay(200);
        await ShotCapture.SaveAsync(this.Root, Path.Combine(directory, name));
        // Restores the exact earlier client size so later shots keep the placed window.
        this.AppWindow.ResizeClient(client);
        this.Root.UpdateLayout();
    }

    // Where a child sits inside the main window, in device-independent pixels from its
    // top-left. A child the visual tree does not hold reads as "missing".
    private string Where(string automationId)
    {
        // A control under 1 DIP wide, such as one collapsed or not yet laid out, also reads as
        // "missing".
        if (MainWindow.Find(this.Root, automationId) is not FrameworkElement element ||
            element.ActualWidth < 1)
        {
            return "missing";
        }

        var point = element.TransformToVisual(this.Root).TransformPoint(new Windows.Foundation.Point(0, 0));
        // Invariant formatting keeps the decimal point culture-independent. "0.#" gives at most
        // one decimal.
        return FormattableString.Invariant($"x={point.X:0.#} y={point.Y:0.#} w={element.ActualWidth:0.#} h={element.ActualHeight:0.#}");
    }

    // Writes a failed dashboard capture's error beside the shots before rethrowing.
    internal async Task CaptureDashboardAsync(string directory, FakeServiceClient fake)
    {
        try
        {
            await this.CaptureDashboardCoreAsync(directory, fake);
        }
        catch (Exception error)
        {
            await File.WriteAllTextAsync(Path.Combine(directory, "dashboard-error.log"), error.ToString());
            // A bare throw keeps the original stack trace after the log is written.
            throw;
        }
    }
}
