/*
 * Screenshot preparation for the panel: each capture routine pushes a scripted state into the page
 * or the view model, lets layout settle with UpdateLayout and short delays, and saves PNGs of the
 * window root through ShotCapture. Update states go straight to the preferences page through
 * ShowUpdates, while wizard and youth states are driven through the FakeServiceClient's status and
 * a model refresh. The capture routines that change the fake read its status first and write it
 * back at the end, so later code sees the service as before. ScaleText enlarges text in a visual
 * tree and returns undo actions, and WatchClipboard hooks window activation.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Foundation;

namespace TalbeRia.ControlPanel;

/// <summary>The panel's main window.</summary>
public sealed partial class MainWindow : Window
{
    /// <summary>Scales the font of every text element in the tree that honours text scaling
    /// and whose local value, if any, is a plain number (for a text block its line height too).
    /// Returns the undo actions (restore each one's local value) so the caller can put the
    /// tree back afterward.</summary>
    private static List<Action> ScaleText(DependencyObject root, double factor)
    {
        // Closures below append to this list in visit order; each entry restores one property of
        // one element, so the list can be replayed in any order.
        List<Action> undo = [];
        // Only an unset local value or a plain double may be scaled, so a binding, resource
        // reference or other expression set locally is never overwritten with a literal.
        bool Settable(DependencyObject element, DependencyProperty property)
        {
            object local = element.ReadLocalValue(property);
            return local == DependencyProperty.UnsetValue || local is double;
        }
        // Reads the local value before any change, so undo returns exactly that value or, if none
        // was set locally, clears the property back to inheritance or the default.
        void Remember(DependencyObject element, DependencyProperty property)
        {
            object local = element.ReadLocalValue(property);
            undo.Add(() =>
            {
                if (ReferenceEquals(local, DependencyProperty.UnsetValue))
                {
                    element.ClearValue(property);
                }
                else
                {
                    element.SetValue(property, local);
                }
            });
        }
        // A depth-first recursion over visual children; a break inside the switch skips only this
        // node's scaling, so children are still visited.
        void Walk(DependencyObject node)
        {
            switch (node)
            {
                case TextBlock t when t.IsTextScaleFactorEnabled:
                    // A text block is scaled only when both properties can be restored, so font
                    // size and line height never end up out of step.
                    if (!(Settable(t, TextBlock.FontSizeProperty) && Settable(t, TextBlock.LineHeightProperty)))
                    {
                        break;
                    }
                    Remember(t, TextBlock.FontSizeProperty);
                    Remember(t, TextBlock.LineHeightProperty);
                    // LineHeight is read before FontSize changes; 0 is the XAML automatic line
                    // height, which follows the font by itself and is left alone.
                    var lineHeight = t.LineHeight;
                    // Multiplies the effective (possibly inherited) size and writes it as a local
                    // value, e.g. 14 with factor 1.5 becomes 21 and a line height of 20 becomes
                    // 30.
                    t.FontSize *= factor;
                    if (lineHeight > 0)
                    {
                        t.LineHeight = lineHeight * factor;
                    }

                    break;
                // Text and password boxes get only their font size scaled, under the same settable
                // check.
                case TextBox box when box.IsTextScaleFactorEnabled:
                    if (Settable(box, Control.FontSizeProperty))
                    {
                        Remember(box, Control.FontSizeProperty);
                        box.FontSize *= factor;
                    }
                    break;
                case PasswordBox box when box.IsTextScaleFactorEnabled:
                    if (Settable(box, Control.FontSizeProperty))
                    {
                        Remember(box, Control.FontSizeProperty);
                        box.FontSize *= factor;
                    }

                    break;
            }

            // Children come from the visual tree, so templated parts of controls are reached too,
            // not just logical content.
            var count = VisualTreeHelper.GetChildrenCount(node);
            for (var i = 0; i < count; i++)
            {
                Walk(VisualTreeHelper.GetChild(node, i));
            }
        }

        Walk(root);
        return undo;
    }

    // Screenshot preparation only: walks every update state through the live page that shows
    // updates, writes each as <state>.png and, when the page scrolls, <state>-rest.png at the
    // bottom, and finally restores the service status.
    internal async Task CaptureUpdatesAsync(string directory, FakeServiceClient fake)
    {
        // The fake is required up front; its status is read before anything else so it can be
        // written back at the end.
        ArgumentNullException.ThrowIfNull(fake);
        var saved = fake.Status;
        // One real refresh so the model holds the fake's current status before the updates page
        // opens.
        await Run(Model.RefreshAsync(CancellationToken.None));
        Model.OpenUpdates();
        // Jump to the top with animation disabled, then force layout and wait so the page's
        // content exists before it is looked up.
        PageScroll.ChangeView(null, 0, null, true);
        Root.UpdateLayout();
        await Task.Delay(400);
        // Without a preferences page in the frame no pictures are taken and the method returns
        // before restoring the status.
        if (PageFrame.Content is not Pages.PreferencesPage page)
        {
            return;
        }

        // A single timestamp is passed to every view, so relative times such as the last check
        // three hours ago are computed from the same instant.
        var now = DateTimeOffset.Now;
        var noExtras = UpdatesExtras.None;
        // A neutral baseline: a running service with no session and no wait.
        var baseline = saved with { Health = Health.Ok, Tier = 0, Session = null, UnlockWait = null };
        (string Name, PanelSnapshot Snapshot, UpdatesExtras Extras)[] states =
        [
            ("updates-checking", Snap(baseline with { Update = Update(UpdatePhase.Checking) }), noExtras),
            ("updates-uptodate", Snap(baseline), noExtras with { LastCheckedAt = now.AddHours(-3) }),
            ("updates-downloading", Snap(baseline with { Update = Update(UpdatePhase.Downloading, "2.0.0-beta.16") with { DownloadedBytes = 20272640, TotalBytes = 54790919 } }), noExtras),
            ("updates-verifying", Snap(baseline with { Update = Update(UpdatePhase.Verifying, "2.0.0-beta.16") }), noExtras),
            ("updates-ready", Snap(baseline with { Update = Update(UpdatePhase.Ready, "2.0.0-beta.16") }), noExtras with { InstallOnRequest = true }),
            ("updates-installing", Snap(baseline with { Update = Update(UpdatePhase.Installing, "2.0.0-beta.16") }), noExtras),
            ("updates-failed", Snap(baseline with { Update = Update(UpdatePhase.Failed, "2.0.0-beta.16") }), noExtras),
            ("updates-check-failed", Snap(baseline with { Update = Update(UpdatePhase.Failed) }), noExtras),
            ("updates-manual-tier0", Snap(baseline with { Update = Manual() }), noExtras),
            ("updates-manual-tier1", Snap(baseline with { Tier = 1, Update = Manual() }), noExtras),
            ("updates-manual-delay", Snap(baseline with { Tier = 1, DelayMs = 1800000, Update = Manual() }), noExtras),
            ("updates-manual-waiting", Snap(baseline with { Tier = 1, DelayMs = 1800000, Update = Manual(), UnlockWait = new UnlockWait(540000, WaitPhase.Waiting, false, null) }), noExtras),
            ("updates-manual-ready", Snap(baseline with { Tier = 1, DelayMs = 1800000, Update = Manual(), UnlockWait = new UnlockWait(0, WaitPhase.Ready, false, 86400000) }), noExtras),
            ("updates-manual-tier2", Snap(baseline with { Tier = 2, PartnerSaved = true, PartnerName = "Dana", Update = Manual() }), noExtras),
            ("updates-manual-session", Snap(baseline with { Tier = 1, Update = Manual(), Session = new SessionInfo(SessionScope.General, 725000) }), noExtras),
            ("updates-manual-frozen", Snap(baseline with { Tier = 1, SettingsFreeze = true, Lock = LockState.SettingsFreeze, UlyssesRemainingMs = 259200000, Update = Manual() }), noExtras),
        ];
        // Each state is rendered directly from its snapshot and extras via ShowUpdates, not
        // through the fake client; ShotWholeAsync then saves it and, for a tall page, a second
        // bottom picture.
        foreach (var state in states)
        {
            page.ShowUpdates(UpdatesView.From(state.Snapshot, state.Extras, now));
            await ShotWholeAsync(directory, state.Name + ".png");
        }

        // Writes the saved status back and refreshes so the model matches the fake again.
        fake.Status = saved;
        await Run(Model.RefreshAsync(CancellationToken.None));
    }

    private async Task ShotWholeAsync(string directory, string file)
    {
        // Wait until the page's scrollable height settles: a single fixed delay could catch
        // the page while it was still measuring.
        double extra = -1;
        // At most six passes of 300 ms; extra starts at -1 so, since the scrollable height is
        // never negative, at least two passes run. Readings of 820, 900, 900 stop on the third
        // pass with extra at 900.
        for (var pass = 0; pass < 6; pass++)
        {
            Root.UpdateLayout();
            await Task.Delay(300);
            var extent = PageScroll.ScrollableHeight;
            // Two readings within one pixel count as settled; if six passes never settle, the last
            // reading is used.
            if (Math.Abs(extent - extra) < 1)
            {
                break;
            }

            extra = extent;
        }

        // The first picture is always taken at the current scroll offset, which callers set to the
        // top.
        await ShotCapture.SaveAsync(Root, Path.Combine(directory, file));
        // Only when more than 40 pixels remain hidden below is a second picture worth taking.
        if (extra > 40)
        {
            PageScroll.ChangeView(null, extra, null, true);
            await Task.Delay(250);
            // ChangeExtension with null strips ".png", so "updates-ready.png" becomes
            // "updates-ready-rest.png"; the view is then scrolled back to the top for the next
            // state.
            await ShotCapture.SaveAsync(Root, Path.Combine(directory, Path.ChangeExtension(file, null) + "-rest.png"));
            PageScroll.ChangeView(null, 0, null, true);
            await Task.Delay(150);
        }
    }

    /// <summary>A refreshed, connected snapshot around the given status.</summary>
    private static PanelSnapshot Snap(ServiceStatus status, Reason? refusal = null) => new()
    {
        HasRefreshed = true,
        PipeUp = true,
        Status = status,
        Display = DisplayComputer.Active,
        Refusal = refusal,
    };

    /// <summary>
    /// The installed version is fixed; leaving available null gives a status with no newer version,
    /// which is how "updates-check-failed" differs from "updates-failed".
    /// </summary>
    private static UpdateStatus Update(UpdatePhase phase, string? available = null) =>
        new("2.0.0-beta.0", available, phase, null, null);

    /// <summary>An idle status with a newer version available.</summary>
    private static UpdateStatus Manual() => new("2.0.0-beta.0", "2.0.0-beta.16", UpdatePhase.Idle, null, null);

    /// <summary>Screenshot preparation only: walks the onboarding wizard through its states
    /// and saves a picture of each, then restores the service status.</summary>
    internal async Task CaptureWizardStatesAsync(string directory, FakeServiceClient fake)
    {
        ArgumentNullException.ThrowIfNull(fake);
        var saved = fake.Status;
        // A first-run status with no password, partner, recovery or tier, so the wizard starts
        // from an empty setup.
        var fresh = saved with { FirstRun = true, PasswordSet = false, PartnerSaved = false, Recovery = null, Tier = 0 };
        fake.Status = fresh;
        await Run(Model.RefreshAsync(CancellationToken.None));
        // Each ShowWizardAsync call sets the wizard to the given step and tier, runs the arrange
        // callback, then saves one picture; calls run in this order and share the model and the
        // fake.
        await ShowWizardAsync(directory, "wizard-tier1", 5, 1, () => Task.CompletedTask);
        // The error pictures enter a value and press next, so the picture shows the model's
        // reaction to that input.
        await ShowWizardAsync(directory, "wizard-tier1-error", 5, 1, async () =>
        {
            Model.SetWizardText(WizardField.Password, "short");
            await Run(Model.WizardNextAsync(CancellationToken.None));
        });
        await ShowWizardAsync(directory, "wizard-partner", 6, 2, () => Task.CompletedTask);
        await ShowWizardAsync(directory, "wizard-partner-error", 6, 2, async () =>
        {
            Model.SetWizardText(WizardField.PartnerEmail, "pat");
            await Run(Model.WizardNextAsync(CancellationToken.None));
        });
        // From here on the status reports a saved password, so the tier 2 pictures show the
        // kept-password path.
        fake.Status = fresh with { PasswordSet = true };
        await Run(Model.RefreshAsync(CancellationToken.None));
        await ShowWizardAsync(directory, "wizard-tier2-kept", 5, 2, () => Task.CompletedTask);
        await ShowWizardAsync(directory, "wizard-done-tier2", 7, 2, () =>
        {
            Model.SetWizardText(WizardField.PartnerName, "Pat");
            Model.SetWizardText(WizardField.PartnerEmail, "pat@example.com");
            return Task.CompletedTask;
        });
        await ShowWizardAsync(directory, "wizard-done-tier1", 7, 1, () => Task.CompletedTask);
        // The fake is primed so the next setting request is refused with PartnerRequired, and
        // FinishWizardAsync then meets that refusal.
        await ShowWizardAsync(directory, "wizard-done-refused", 7, 0, async () =>
        {
            fake.NextSettingReply = new IntentReply.Refused(Reason.PartnerRequired, null);
            await Run(Model.FinishWizardAsync(CancellationToken.None));
        });
        await ShowWizardAsync(directory, "wizard-cool-on", 3, 0, () =>
        {
            Model.SetWizardSwitch(WizardSwitch.CoolOff, true);
            Model.SetWizardCoolNumber(CoolOffNumber.Block, 30);
            return Task.CompletedTask;
        });
        // Category and way choices go through the model's async methods, each given a new AutoYes
        // instance.
        await ShowWizardAsync(directory, "wizard-distraction-categories", 4, 0, async () =>
        {
            await Model.ChooseWizardCategoryAsync(ScopeId.Gaming, true, new AutoYes(), CancellationToken.None);
            await Model.ChooseWizardCategoryAsync(ScopeId.SocialMedia, true, new AutoYes(), CancellationToken.None);
        });
        await ShowWizardAsync(directory, "wizard-distraction-main", 4, 0, async () =>
        {
            await Model.ChooseWizardWayAsync(DistractionMode.Main, new AutoYes(), CancellationToken.None);
        });
        await ShowWizardAsync(directory, "wizard-distraction-pending", 4, 0, async () =>
        {
            await Model.ChooseWizardWayAsync(DistractionMode.Categories, new AutoYes(), CancellationToken.None);
        });
        await ShowWizardAsync(directory, "wizard-done-distraction", 7, 0, async () =>
        {
            await Model.ChooseWizardWayAsync(DistractionMode.Main, new AutoYes(), CancellationToken.None);
            Model.SetWizardSwitch(WizardSwitch.CoolOff, true);
        });
        // Dropping the pipe and refreshing puts the model in its disconnected state for this
        // picture.
        await ShowWizardAsync(directory, "wizard-down", 3, 0, async () =>
        {
            fake.PipeUp = false;
            await Run(Model.RefreshAsync(CancellationToken.None));
        });
        // The pipe is restored before the final refresh; the status returns with FirstRun off and
        // the wizard progress is reset to a fresh WizardProgress.
        fake.PipeUp = true;
        fake.Status = saved with { FirstRun = false };
        Model.ResumeWizard(new WizardProgress());
        await Run(Model.RefreshAsync(CancellationToken.None));
    }

    private async Task ShowWizardAsync(string directory, string name, int step, int tier, Func<Task> arrange)
    {
        // A fresh progress with the wanted step and tier replaces whatever an earlier picture left
        // behind.
        Model.ResumeWizard(new WizardProgress { Step = step, Tier = tier });
        // The resume clamps a relaunch's late step back to 5; the picture shows its own step.
        Model.SetWizardStep(step);
        // Runs after the step is set, so any text or switch it changes applies to the step being
        // shown.
        await arrange();
        Root.UpdateLayout();
        await Task.Delay(300);
        await ShotCapture.SaveAsync(Root, Path.Combine(directory, name + ".png"));
    }

    private async Task YouthShotAsync(string directory, FakeServiceClient fake, string name, ServiceStatus status, string? open = null, bool expand = false)
    {
        // Published keeps YouthArmed in line with the profiles before the fake serves the status.
        fake.Status = Published(status);
        await Run(Model.RefreshAsync(CancellationToken.None));
        // Null leaves the open profile as it is, an empty string closes it, and any other value
        // opens that profile id.
        if (open is not null)
        {
            if (open.Length == 0)
            {
                Model.CloseYouth();
            }
            else
            {
                Model.OpenYouth(open);
            }
        }

        Model.Select(PanelPage.Youth);
        Root.UpdateLayout();
        await Task.Delay(400);
        // Expanders are found by name, the prefix plus the profile id; a profile whose expander is
        // not found is skipped.
        if (expand && PageFrame.Content is DependencyObject youth)
        {
            // Open the expanders of every armed profile.
            foreach (var id in status.Youth.Where(profile => profile.Armed).Select(profile => profile.Id))
            {
                foreach (var part in new[] { "yo-exp-tune-", "yo-exp-plat-" })
                {
                    if (Find(youth, part + id) is Microsoft.UI.Xaml.Controls.Expander expander)
                    {
                        expander.IsExpanded = true;
                    }
                }
            }

            Root.UpdateLayout();
            await Task.Delay(300);
        }

        // No scroll target is given, so the page is captured in viewport-sized pages.
        await YouthPictureAsync(directory, name, null);
    }

    private async Task YouthPictureAsync(string directory, string name, string? scrollTo)
    {
        Model.Select(PanelPage.Youth);
        Root.UpdateLayout();
        await Task.Delay(400);
        // Start at the top: the page may still be scrolled from an earlier picture.
        PageScroll.ChangeView(null, 0, null, true);
        await Task.Delay(150);
        // If the named element is missing, the method falls back to paged pictures instead.
        if (scrollTo is not null && PageFrame.Content is DependencyObject youth)
        {
            if (Find(youth, scrollTo) is FrameworkElement target)
            {
                // One picture, with the target brought into the middle of the view.
                target.StartBringIntoView(new BringIntoViewOptions { VerticalAlignmentRatio = 0.5, AnimationDesired = false });
                await Task.Delay(300);
                await ShotCapture.SaveAsync(Root, Path.Combine(directory, name + ".png"));
                PageScroll.ChangeView(null, 0, null, true);
                return;
            }
        }

        // The number of pictures is the extent divided by the viewport, rounded up and at least 1;
        // the inner Max avoids division by zero. An extent of 2300 with a viewport of 900 gives 3
        // pictures at offsets 0, 900 and 1800.
        var step = Math.Max(1, (int)Math.Ceiling(PageScroll.ExtentHeight / Math.Max(1, PageScroll.ViewportHeight)));
        for (var i = 0; i < step; i++)
        {
            PageScroll.ChangeView(null, i * PageScroll.ViewportHeight, null, true);
            await Task.Delay(250);
            // A single page is saved as name.png, more pages as name-1.png, name-2.png and so on.
            await ShotCapture.SaveAsync(Root, Path.Combine(directory, step == 1 ? name + ".png" : $"{name}-{i + 1}.png"));
        }

        PageScroll.ChangeView(null, 0, null, true);
    }

    private async Task YouthDialogsAsync(string directory, FakeServiceClient fake, ServiceStatus tier1)
    {
        // A tier 1 status with a running general session, published and refreshed before the
        // dialogs are built.
        fake.Status = Published(tier1 with { Session = new SessionInfo(SessionScope.General, 840000) });
        await Run(Model.RefreshAsync(CancellationToken.None));
        Model.Select(PanelPage.Youth);
        Root.UpdateLayout();
        await Task.Delay(300);

        // Cards are looked up by profile id; the dialogs below take them as the subject of each
        // change.
        var school = Model.YouthCard("school");
        var weekend = Model.YouthCard("weekend");
        (string Name, ConfirmRequest Request)[] dialogues =
        [
            ("youth-dlg-arm", YouthChange.Arm(weekend).Confirm),
            ("youth-dlg-disarm", YouthChange.Disarm(school).Confirm),
            ("youth-dlg-remove", YouthChange.Remove(school).Confirm),
            ("youth-dlg-remove-draft", YouthChange.Remove(weekend).Confirm),
            ("youth-dlg-preset", YouthChange.ReplaceWording(weekend, YouthPreset.All[1])),
        ];
        // Each confirmation dialog is built on the root's XamlRoot, shown through DialogGate and
        // captured by ShowAndCaptureAsync.
        foreach (var (name, request) in dialogues)
        {
            await ShowAndCaptureAsync(directory, name, async () =>
                await Controls.DialogGate.ShowAsync(Controls.ConfirmDialog.Build(Root.XamlRoot, request), default));
        }

        // The tips the page shows when a save is refused.
        Model.OpenYouth("school");
        Root.UpdateLayout();
        await Task.Delay(300);
        if (PageFrame.Content is Pages.YouthPage youth)
        {
            // Both tips point at the same element, the armed control of the school profile, and
            // are shown one at a time.
            if (Find(youth, "yo-armed-school") is { } anchor)
            {
                ((Pages.IYouthHost)youth).Tip(anchor, "Not saved", "A settings freeze is in effect.");
                await Task.Delay(700);
                // These pictures use SaveWindowAsync on the whole window instead of SaveAsync on
                // Root.
                await ShotCapture.SaveWindowAsync(this, Path.Combine(directory, "youth-tip.png"));
                // Closing the open popups between the two tips keeps the first from appearing in
                // the second picture.
                CloseTips();
                ((Pages.IYouthHost)youth).Tip(anchor, "Not saved", "This wording has not been checked. Press Check wording first, then save the wording the helper gives you.");
                await Task.Delay(700);
                await ShotCapture.SaveWindowAsync(this, Path.Combine(directory, "youth-tip-unchecked.png"));
                CloseTips();
            }
        }
    }

    /// <summary>Recomputes <see cref="ServiceStatus.YouthArmed"/> from the profiles, as a
    /// published status carries it.</summary>
    private static ServiceStatus Published(ServiceStatus status) =>
        status with { YouthArmed = status.Youth.Any(profile => profile.Armed) };

    private void CloseTips()
    {
        // Closes every popup open for this root, not just tips.
        foreach (var popup in VisualTreeHelper.GetOpenPopupsForXamlRoot(Root.XamlRoot))
        {
            popup.IsOpen = false;
        }
    }

    /// <summary>Checks the clipboard for an offer each time the window is activated.</summary>
    private void WatchClipboard()
    {
        // Each call adds another handler, so it is meant to be called once.
        Activated += (sender, args) =>
        {
            // Every activation except a deactivation.
            if (args.WindowActivationState != WindowActivationState.Deactivated)
            {
                // The check runs on any activation state except Deactivated; the returned task is
                // discarded and handed to Run.
                _ = Run(OfferClipboardCodeAsync());
            }
        };
    }
}
