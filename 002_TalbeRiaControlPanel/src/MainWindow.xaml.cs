using TalbeRia.ControlPanel.Controls;
using Microsoft.UI;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.IO;
using Windows.Graphics;
using System.Threading;
using System.Threading.Tasks;
using WinRT.Interop;

namespace TalbeRia.ControlPanel
{
    public sealed partial class MainWindow : Window
    {
        private const double ShotTextScale = 2.0;

        private const string KidSid = "S-1-5-21-1-2-3-1001";
        private const string ParentSid = "S-1-5-21-1-2-3-1002";

        private const double RailWidth = 264.0;
        private readonly Dictionary<PanelPage, NavigationViewItem> navItems;
        private const double NavIconSize = 16.0;

        private DispatcherTimer? lockTimer;
        private DispatcherQueueTimer? refreshTimer;
        private FileSystemWatcher? feedWatcher;
        private bool wizardUp;
        private string? flash;
        private string? closedNotice;
        private bool saidByBar;

        internal void HandOff(LaunchIntent intent) => Model.HandOff(TakesHandOff ? intent : default);

        /// <summary>
        /// An intent that arrives while the report, the wizard or a dialog is up is replaced by
        /// default, so it is dropped rather than held until they close.
        /// </summary>
        private bool TakesHandOff => !reportUp && !wizardUp && !DialogGate.IsOpen;

        private UnlockLockoutBar? lockoutBar;
        private bool lockBusy;

        // MARK: Lock screen — one screen, mode chosen by the gate.

        /// <summary>
        /// The lockup once: the pill and the lockout bar are built here and
        /// placed into their hosts.
        /// </summary>
        private void BuildLockScreen()
        {
            LockPillHost.Content = lockPill;
            lockoutBar = new UnlockLockoutBar("lock-lockout", busy => PaintLockInputs());
            LockLockoutHost.Content = lockoutBar.Bar;
        }

        /// <summary>
        /// Paint the lockup. Only a NEW arrival moves the keyboard to the
        /// password — the cues to come refresh the text and must leave focus
        /// alone, so a refresh never fights the user.
        /// </summary>
        private void PaintLockScreen(ShellView view, bool visible)
        {
            var screen = visible ? view.LockScreen : LockScreenView.Hidden;
            // Read before the visibility is set below, or a fresh arrival would look like a
            // refresh and the password box would never get focus.
            var arrived = visible && LockFace.Visibility != Visibility.Visible;
            LockFace.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            if (!visible)
            {
                // Leaving the lock screen empties both boxes and clears the lockout, so nothing
                // typed survives to the next arrival.
                LockPassword.Password = string.Empty;
                LockPasswordAgain.Password = string.Empty;
                lockoutBar?.Set(null);
                // Stored as Hidden, so a later PaintLockInputs works from the hidden mode and not
                // the last one shown.
                lockShown = screen;
                return;
            }

            lockPill.Tone = view.Pill;
            lockPill.Text = view.Badge;

            LockDown.IsOpen = screen.ShowDown;
            LockDown.Visibility = screen.ShowDown ? Visibility.Visible : Visibility.Collapsed;

            lockoutBar?.Set(screen.ShowLockout ? screen.LockoutRemainingMs : null);

            LockHeading.Text = screen.Heading;
            LockWhat.Text = screen.What;
            LockWhat.Visibility = screen.What.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            LockExtra.Text = screen.Extra;
            LockExtra.Visibility = screen.Extra.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

            LockPassword.Header = screen.PasswordLabel;
            LockPasswordAgain.Visibility = screen.AsksNewPassword ? Visibility.Visible : Visibility.Collapsed;

            LockError.Message = screen.Error;
            LockOpen.Content = screen.OpenText;
            LockForgot.Visibility = screen.AsksNewPassword ? Visibility.Collapsed : Visibility.Visible;

            // What can be done changes with the state even for the mode
            // already up — the same reasons (busy, locked out) gate both.
            lockShown = screen;
            PaintLockInputs();

            if (arrived) FocusLockPassword();
        }

        private void PaintLockInputs()
        {
            var locked = lockoutBar?.IsLocked ?? false;
            // A lockout screen keeps the boxes live even when its mode cannot type; the running
            // countdown and a pending submit are what disable them.
            var canType = (lockShown.CanType || lockShown.ShowLockout) && !locked && !lockBusy;
            LockPassword.IsEnabled = canType;
            LockPasswordAgain.IsEnabled = canType;
            LockOpen.IsEnabled = canType;
            // Forgot ignores the lockout and is gated only by a pending submit.
            LockForgot.IsEnabled = lockShown.CanForgot && !lockBusy;
        }

        private void FocusLockPassword()
        {
            // A disabled box is never given focus.
            if (LockPassword.IsEnabled) LockPassword.Focus(FocusState.Programmatic);
        }

        private void OnLockKey(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key != Windows.System.VirtualKey.Enter) return;
            // Enter is marked handled even when Open is disabled, so it goes no further.
            e.Handled = true;
            if (LockOpen.IsEnabled) _ = SubmitLockAsync();
        }

        private void OnLockOpen(object sender, RoutedEventArgs e) => _ = SubmitLockAsync();

        private async Task SubmitLockAsync()
        {
            // Re-entry guard: Enter and the Open button can both start a submit, and only the
            // first one runs.
            if (lockBusy) return;
            lockBusy = true;
            PaintLockInputs();
            // Both boxes are read before the await, so the values sent are the ones on screen at
            // submit time.
            var first = LockPassword.Password;
            var second = LockPasswordAgain.Password;
            try
            {
                // The question is chosen from the mode shown when the submit started, not the mode
                // after the reply.
                await Run(lockShown.AsksNewPassword
                    ? Model.SetPasswordAndOpenAsync(first, second, CancellationToken.None)
                    : Model.OpenPanelAsync(first, CancellationToken.None));
            }
            finally
            {
                // Cleared in finally, so a failed or throwing call never leaves the inputs
                // disabled.
                lockBusy = false;
                // The mode may have changed underneath — the two boxes are
                // emptied, so what was typed never travels to the wrong question.
                LockPassword.Password = string.Empty;
                LockPasswordAgain.Password = string.Empty;
                PaintLockInputs();
                FocusLockPassword();
            }
        }

        private void OnLockForgot(object sender, RoutedEventArgs e)
        {
            // Before the content has a XamlRoot there is nowhere to show the dialog, so the click
            // does nothing.
            if (Root.XamlRoot is { } root) _ = Run(new LockScreenForgot(root, Model).ShowAsync());
        }

        public bool ReportShowing => reportUp;

        public ReportModel? Report => report;

        private ReportModel? report;

        private bool reportUp;

        /// <summary>
        /// The report owns the window: it closes the window once its own work
        /// is over.
        /// </summary>
        private bool reportOwnsWindow;

        private void WireReport()
        {
            ReportFace.OpenPanelRequested += (_, _) =>
            {
                // Away before the panel shows.
                DropReport();
                HideReport();
            };
            ReportFace.Finished += (_, _) =>
            {
                HideReport();
                // Only a window opened for the report closes itself; otherwise the panel stays.
                if (reportOwnsWindow) Close();
            };

            // The finding's suggestion, surfaced as a button: a shield's
            // sensitivity is proposed, a youth one opens the Youth page.
            ReportFace.ChangeSensitivityRequested += (_, suggestion) =>
            {
                DropReport();
                HideReport();
                switch (suggestion.Target)
                {
                    // Taken only when both the shield and the proposed days are present; a
                    // suggestion missing either does nothing.
                    case SuggestionTarget.Shields when suggestion is
                    {
                        Shield: { } id,
                        Proposed: { } days,
                    }:
                        Model.Propose(id, days);
                        break;
                    case SuggestionTarget.Youth:
                        Model.Select(PanelPage.Youth);
                        break;
                }
            };

            // Closes the door the finding names, straight from its own card.
            ReportFace.TurnOnGraceRequested += (_, _) =>
            {
                DropReport();
                HideReport();
                Model.OpenShields("ei-grace");
            };

            // Keep the window out of captures while the clear picture is shown.
            ReportFace.ClearPictureShown += (_, shown) => CaptureAffinity.Set(WindowNative.GetWindowHandle(this), shown);

            // Closing the window cancels any report still running.
            Closed += (_, _) => DropReport();
        }

        public void OpenReport(string holdId, IServiceClient client, bool ownsWindow)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(holdId);
            ArgumentNullException.ThrowIfNull(client);
            // Only one report is held at a time; an earlier one is cancelled before the new one
            // replaces it.
            DropReport();
            reportOwnsWindow = ownsWindow;
            // The card is read against the wall clock now, not the model's.
            report = new ReportModel(
                holdId,
                client,
                App.ReportHistory,
                () => DateTimeOffset.UtcNow,
                () => Model.Reported);
            ReportFace.Bind(report, new ReportPasswordDialog(this));
            reportUp = true;
            ReportFace.Visibility = Visibility.Visible;
            // Rendered after reportUp is set, so the shell is drawn with the report up.
            Render(Model.Views.Shell);
            _ = RunReportLoadAsync(report);
        }

        private async Task RunReportLoadAsync(ReportModel loading)
        {
            await Run(loading.LoadAsync(CancellationToken.None));
            // Another report may have replaced this one, or it may have been dropped while
            // loading; focus moves only if this one is still current and shown.
            if (ReferenceEquals(report, loading) && reportUp) ReportFace.FocusStart();
        }

        private void HideReport()
        {
            reportUp = false;
            ReportFace.Visibility = Visibility.Collapsed;
            Render(Model.Views.Shell);
        }

        /// <summary>
        /// Release everything the report holds open. Cancelling is what stops
        /// it dialling on its own later; the bounded wait is so quit is never
        /// held up by a connection it cannot use.
        /// </summary>
        private void DropReport()
        {
            var dropping = report;
            if (dropping == null) return;
            // Cleared first, so a second call made during the wait returns at once.
            report = null;
            // The capture block is lifted even when the report never reported hiding its picture.
            CaptureAffinity.Set(WindowNative.GetWindowHandle(this), false);
            try
            {
                var cancelling = dropping.CancelAsync(CancellationToken.None);
                // Blocks the calling thread for at most 2 s; a cancel not done by then is left
                // running and the drop goes on.
                Task.WaitAny(cancelling, Task.Delay(TimeSpan.FromSeconds(2)));
            }
            catch (AggregateException) { }
        }

        /// <summary>
        /// SCREENSHOT-ONLY: seed every commitment state a screen is drawn from,
        /// open the popups those screens can call up, and capture the lot.
        /// The state is written straight into the fake as the service's reply.
        /// </summary>
        public async Task CaptureCommitmentAsync(string directory, FakeServiceClient fake)
        {
            ArgumentNullException.ThrowIfNull(fake);
            // Kept so the fake is put back at the end.
            var saved = fake.Status;
            var tier1 = saved with
            {
                Tier = 1, DelayMs = 0, PasswordSet = true,
                Recovery = new RecoveryStatus("m***@example.com", true), UlyssesCapDays = 7,
            };
            var tier2 = tier1 with
            {
                Tier = 2, PartnerSaved = true, PartnerName = "Jordan",
                PartnerMasked = "j*****@example.com", Recovery = null,
            };
            var session = new SessionInfo(SessionScope.General, 872_000);
            // The frozen override: a sealed contract under system lockdown.
            var sealedContract = tier1 with
            {
                SettingsFreeze = true, Lock = LockState.SettingsFreeze,
                UlyssesRemainingMs = 266_400_000, SystemLockdown = true,
            };
            var invite = new PartnerPending(
                "Sam", "s***@example.com", InviteState.Waiting, true, PartnerMode.Key);
            // Each frame is captured by name.
            var queued = tier1 with { PartnerPending = invite };
            // Each frame resets the window through ShowCommitmentAsync, so the order here changes
            // nothing but the run.
            var shots = new (string Name, ServiceStatus State)[]
            {
                ("commitment-invite-queued", queued),
                ("commitment-invite-sending", tier1 with { Tier = 0, Recovery = null, PartnerPending = invite with { State = InviteState.Sending } }),
                ("commitment-invite-expired", tier1 with { PartnerPending = invite with { State = InviteState.Expired } }),
                ("commitment-invite-replacing", tier2 with { PartnerPending = invite with { TierOnConfirm = false } }),
                ("commitment-tier2-silence-off", tier2 with { SilenceAlertDays = 0, Session = session }),
                ("commitment-tier0-nopassword", saved with { Tier = 0, DelayMs = 0, PasswordSet = false }),
                ("commitment-tier0", saved with { Tier = 0, DelayMs = 0, PasswordSet = true }),
                ("commitment-tier1", tier1),
                ("commitment-tier1-delay", tier1 with { DelayMs = 1_800_000 }),
                ("commitment-session", tier1 with { Session = session, DelayMs = 1_800_000 }),
                ("commitment-tier2", tier2),
                ("commitment-frozen", sealedContract),
                ("commitment-youth", tier1 with { YouthArmed = true, SystemLockdown = true }),
            };
            foreach (var (name, state) in shots)
            {
                await ShotAsync(name, state, false);
            }

            // The withdrawal confirm, from the queued frame above.
            await ShowCommitmentAsync(fake, queued, page: PanelPage.Commitment);
            PressPage("cm-invite-cancel");
            // A fixed wait for the confirm to open and draw before capture.
            await Task.Delay(900);
            await ShotCapture.SaveWindowAsync(
                this, Path.Combine(directory, "confirm-invite-cancel.png"));
            // Dialogs are closed between shots, so none is left over into the next frame.
            CloseDialogs();
            await Task.Delay(300);

            await DialogShotAsync(directory, fake, "dlg-tier-raise",
                saved with { Tier = 0, DelayMs = 0, PasswordSet = false }, "cm-tier-1");
            await DialogShotAsync(directory, fake, "dlg-tier-raise2",
                tier1 with { Tier = 1, PartnerSaved = false }, "cm-tier-2");
            await DialogShotAsync(directory, fake, "dlg-tier-lower",
                tier1 with { Session = session }, "cm-tier-0");
            await DialogShotAsync(directory, fake, "dlg-tier-lower2",
                tier2 with { Session = session }, "cm-tier-1");
            await DialogShotAsync(directory, fake, "dlg-setpw",
                saved with { Tier = 0, DelayMs = 0, PasswordSet = false }, "cm-pw-set");
            await DialogShotAsync(directory, fake, "dlg-changepw", tier1 with { Session = session }, "cm-pw-change");
            // The refusals the card shows, then the lockout shell.
            await DialogShotAsync(
                directory, fake, "dlg-changepw-errors", tier1 with { Session = session },
                "cm-pw-change", then: "dlg-changepw-go");
            await DialogShotAsync(
                directory, fake, "dlg-changepw-lockout", tier1 with { Session = session },
                "cm-pw-change", lockedOut: true);
            await DialogShotAsync(directory, fake, "dlg-forgot-ask", tier1, "cm-pw-forgot");
            await DialogShotAsync(
                directory, fake, "dlg-forgot-code", tier1, "cm-pw-forgot", then: "dlg-forgot-have");
            await DialogShotAsync(directory, fake, "dlg-support", tier1 with { SupportId = "AG-7K4M-92QX" }, "cm-pw-support");
            await DialogShotAsync(
                directory, fake, "dlg-support-code", tier1, "cm-pw-support", then: "dlg-support-have");
            await DialogShotAsync(
                directory, fake, "dlg-setpw-reset", tier1 with { PasswordSet = false, PasswordResetPending = true }, "cm-pw-set");
            await DialogShotAsync(directory, fake, "dlg-partner-change", tier2 with { Session = session }, "cm-partner-change");
            await DialogShotAsync(directory, fake, "dlg-ulysses-seal", tier1, "cm-ulysses-seal");
            await DialogShotAsync(
                directory, fake, "dlg-ulysses-extend", tier1 with { UlyssesRemainingMs = 432_000_000, SettingsFreeze = false }, "cm-ulysses-extend");

            // The confirms that may follow a save.
            await ConfirmShotAsync(
                directory, fake, "confirm-lockdown-off", tier1 with { SystemLockdown = true, Session = session });
            await ConfirmShotAsync(directory, fake, "confirm-reset", tier2 with { Session = session });
            await ConfirmShotAsync(directory, fake, "confirm-quit", tier2 with { Session = session });

            // The lockout shell, screenshotted while the service says so.
            await ShotAsync("commitment-lockout", tier1, true);

            // The Preferences page under a sealed contract, with the refusal
            // its reset button draws.
            await ShowCommitmentAsync(fake, sealedContract, false, PanelPage.Preferences);
            PressPage("cm-reset");
            await Task.Delay(700);
            await ShotCapture.SaveWindowAsync(this, Path.Combine(directory, "preferences-device-refused.png"));

            // The Unlock gaps.
            await CaptureUnlockGapsAsync(directory, fake);
            // The fake gets its own status back and the model is refreshed from it, so the window
            // does not stay on the last seeded frame.
            fake.Status = saved;
            await Run(Model.RefreshAsync(CancellationToken.None));

            async Task ShotAsync(string name, ServiceStatus state, bool lockedOut)
            {
                await ShowCommitmentAsync(fake, state, lockedOut);
                await ShotCapture.SaveWindowAsync(this, Path.Combine(directory, name + ".png"));
            }
        }

        /// <summary>
        /// Set a state, drive the window back to "fresh", open one page and
        /// give it time to draw.
        /// </summary>
        private async Task ShowCommitmentAsync(
            FakeServiceClient fake, ServiceStatus status, bool lockedOut = false, PanelPage page = PanelPage.Commitment)
        {
            fake.Status = status;
            if (lockedOut)
            {
                // Five wrong-password exchanges go straight to the fake, past the model; the
                // refresh below then reads whatever state they leave.
                for (var attempt = 0; attempt < 5; attempt++)
                {
                    await fake.ExchangeAsync(
                        new ProtocolBody.OpenSession(new Credential.Password("not-the-password")), CancellationToken.None);
                }
            }

            await Run(Model.RefreshAsync(CancellationToken.None));
            Model.Select(page);
            // Scrolled to the top with animation off, so no capture lands mid-scroll.
            PageScroll.ChangeView(null, 0, null, true);
            // Layout is forced now; the 450 ms wait gives rendering time to catch up.
            Root.UpdateLayout();
            await Task.Delay(450);
        }

        /// <summary>
        /// One dialog from the given state, opened by pressing
        /// <paramref name="opener"/>. <paramref name="then"/> presses a second
        /// button once the first one's dialog is up.
        /// </summary>
        private async Task DialogShotAsync(
            string directory, FakeServiceClient fake, string name, ServiceStatus status,
            string opener, string? then = null, bool lockedOut = false)
        {
            // Always opened on the Commitment page and never locked out here; a lockout in the
            // dialog comes from the presses below.
            await ShowCommitmentAsync(fake, status, false, PanelPage.Commitment);
            PressPage(opener);
            await Task.Delay(900);
            if (lockedOut)
            {
                for (var attempt = 0; attempt < 5; attempt++)
                {
                    // The two new-password fields match, so each refusal comes from the wrong
                    // current password alone.
                    SetPopupText("dlg-changepw-cur", "not-the-password");
                    SetPopupText("dlg-changepw-new", "long-enough-1");
                    SetPopupText("dlg-changepw-new2", "long-enough-1");
                    PressPopup("dlg-changepw-go");
                    // Each try gets time for its reply before the next press.
                    await Task.Delay(600);
                }
            }

            if (then != null)
            {
                // Pressed only after the first dialog has had its 900 ms to open.
                PressPopup(then);
                await Task.Delay(500);
            }

            await ShotCapture.SaveWindowAsync(this, Path.Combine(directory, name + ".png"));
            CloseDialogs();
            await Task.Delay(300);
        }
    }
}
