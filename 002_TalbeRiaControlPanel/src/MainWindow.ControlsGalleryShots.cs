/*
 * Builds a throwaway gallery of the shared controls in several states and saves screenshots of it
 * and of two sample confirmation dialogs into a given folder. The method takes over the page
 * scroller by swapping its content for the gallery, then swaps the page frame back at the end.
 * Layout is forced and short delays are awaited before each capture so the visuals have settled.
 * The gallery is captured at scales 1 and 2, then scrolled to the bottom for one more shot when it
 * is tall enough. The two dialogs are then shown and captured one after another.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Input;
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading.Tasks;
using WinRT.Interop;
using TalbeRia.ControlPanel.Pages;
using TalbeRia.ControlPanel.Controls;

namespace TalbeRia.ControlPanel;

public sealed partial class MainWindow : Window
{
    // Builds a gallery of the shared controls, saves screenshots of it at 100% and 200%,
    // then captures the sample confirmation dialogs and restores the page frame.
    private async Task CaptureControlsGalleryAsync(string directory)
    {
        // The three models are left at different points: one begun and never ended, one ended with
        // success, and one ended with a failure message. This lets the three indicators placed
        // side by side show separate states.
        var saving = new SaveIndicatorModel();
        saving.Begin();
        var saved = new SaveIndicatorModel();
        saved.Begin();
        saved.End(SaveOutcome.Success, DateTimeOffset.UtcNow);
        var failed = new SaveIndicatorModel();
        failed.Begin();
        failed.End(SaveOutcome.Failure("A settings freeze is in effect."), DateTimeOffset.UtcNow);

        // Spacing reuses NavIconSize as its value, and MaxWidth 840 keeps the left-aligned column
        // from stretching across a wide window.
        var gallery = new StackPanel
        {
            Spacing = NavIconSize,
            MaxWidth = 840,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        gallery.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 24,
            Children =
            {
                new SaveIndicatorControl { Model = saving },
                new SaveIndicatorControl { Model = saved },
                new SaveIndicatorControl { Model = failed },
            },
        });

        // The main card pairs a secondary-styled action button with one row of each row type, so a
        // single shot covers switches both on and off, a value, a slider and two button kinds.
        var card = new Card
        {
            CardId = "gal-card",
            Title = "Distraction Shield",
            Description = "Closes a page that pulls you away from what you chose to do. One or two sentences say what the card is for.",
            Glyph = "\uE7B3",
            Action = new Button
            {
                Content = "Adjust",
                Style = AgResources.ButtonStyle(AgButtonKind.Secondary),
            },
        };
        card.Rows.Add(new SwitchRow
        {
            ControlId = "gal-on",
            Label = "Distraction",
            Help = "Checks pages and apps against your focus rules.",
            IsOn = true,
        });
        card.Rows.Add(new SwitchRow
        {
            ControlId = "gal-off",
            Label = "Shopping",
            Help = "Treats shopping pages as a distraction.",
            IsOn = false,
        });
        card.Rows.Add(new ValueRow
        {
            ControlId = "gal-value",
            Label = "Grace",
            Help = "How long a page may stay open before it is closed.",
            Value = "30 s",
        });
        // The slider spans 20 to 80 in steps of 5, with both its value and its default at 50.
        // ValueText is a fixed string, while ThumbText is computed from the live value cast to
        // int; for example, dragging to 55 shows Sensitivity.ValueText(55).
        card.Rows.Add(new SliderRow
        {
            ControlId = "gal-slider",
            Label = "Sensitivity",
            Help = "Closes a page when the shield is at least 50% sure it is suggestive.",
            Minimum = 20,
            Maximum = 80,
            Step = 5,
            Value = 50,
            DefaultValue = 50,
            ValueText = "Balanced · 50",
            ThumbText = value => Sensitivity.ValueText((int)value),
        });
        // The two ButtonRows differ only in Kind, DangerQuiet and Gold, so both button styles
        // appear in the capture.
        card.Rows.Add(new ButtonRow
        {
            ControlId = "gal-quiet",
            Label = "Clear history",
            Help = "Erases the list of actions on this PC.",
            ButtonText = "Clear history",
            Kind = AgButtonKind.DangerQuiet,
        });
        card.Rows.Add(new ButtonRow
        {
            ControlId = "gal-gold",
            Label = "Unlock",
            Help = "Opens protected settings.",
            ButtonText = "Unlock",
            Kind = AgButtonKind.Gold,
        });
        gallery.Children.Add(card);

        // This second card shows the remaining parts: a row of tags in every tone beside the
        // title, and a muted icon.
        var parts = new Card
        {
            CardId = "gal-parts",
            Title = "Locked schedule",
            Description = "A card with its tags beside the title and a muted icon.",
            Glyph = "\uE72E",
            IconMuted = true,
            Tags = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children =
                {
                    new Tag("Active now", TagTone.Ok, null, "gal-tag-ok"),
                    new Tag("Locked while it runs", TagTone.Gold, "\uE72E", "gal-tag-gold"),
                    new Tag("Draft", TagTone.Plain, null, "gal-tag-plain"),
                    new Tag("Not running", TagTone.Danger, null, "gal-tag-danger"),
                },
            },
        };

        // The gold chip is started with a deadline 14 min 32 s ahead so it shows a live countdown.
        // The plain chip is never started and only gets fixed text.
        var goldChip = new CountdownChip(true, null, "gal-chip-gold");
        goldChip.Start(DateTimeOffset.UtcNow.AddMinutes(14).AddSeconds(32), null);
        var plainChip = new CountdownChip(false, "\uE121", "gal-chip-plain");
        plainChip.Text = "2 h 46 min";

        // Value is set to "stable", the first string of the first pair, so the first option
        // appears selected.
        var channel = new SegmentedChoice(
            "gal-seg",
            "Release channel",
            new (string, string)[] { ("stable", "Stable"), ("early", "Pre-release"), ("beta", "Beta") },
            SegmentedLook.Standard,
            null)
        {
            Value = "stable",
        };

        parts.Rows.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            Children =
            {
                new LockBadge("To turn off", "This lowers protection, so it needs your master password.", false, "gal-lock"),
                new LockBadge("Frozen", "Refused until 9:00 PM.", false, "gal-lock-frozen"),
                new LockBadge("Always on", "This shield has no off switch.", true, "gal-lock-always"),
                goldChip,
                plainChip,
            },
        });
        parts.Rows.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            Children =
            {
                new Pill("gal-pill-ok") { Text = "Active & defending", Tone = PillTone.Ok },
                new Pill("gal-pill-caution") { Text = "Reconnecting", Tone = PillTone.Caution },
                new Pill("gal-pill-down") { Text = "Shields down", Tone = PillTone.Down },
                new Pill("gal-pill-neutral") { Text = "Not running", Tone = PillTone.Neutral },
            },
        });
        parts.Rows.Add(new ControlRow(channel)
        {
            ControlId = "gal-seg-row",
            Label = "Release channel",
            Help = "How early this PC gets new versions.",
        });
        parts.Rows.Add(new HyperlinkButton
        {
            Content = "A quiet link",
            Style = AgResources.QuietLinkStyle(),
        });
        // The HyperlinkButton initializer sets no automation id, so it is attached here through
        // the last row. This index is correct only because the link was the last row added.
        AutomationProperties.SetAutomationId(parts.Rows[parts.Rows.Count - 1], "gal-link");
        gallery.Children.Add(parts);

        // PageFrame is taken out of the scroller here and put back at the end of the method.
        // UpdateLayout forces a layout pass, and the 600 ms wait lets rendering catch up before
        // the first capture.
        PageScroll.Content = gallery;
        Root.UpdateLayout();
        await Task.Delay(600);

        // The last argument is the scale: 1 for the normal shot and 2 for the file ending in -200.
        await ShotCapture.SaveAsync(Root, Path.Combine(directory, "controls-gallery.png"), 1);
        await ShotCapture.SaveAsync(Root, Path.Combine(directory, "controls-gallery-200.png"), 2);

        // The extra shot is taken only when the gallery overflows by more than 40 pixels. The
        // final true turns off the scroll animation, and the 300 ms wait gives the view time to
        // settle at the bottom.
        if (PageScroll.ScrollableHeight > 40)
        {
            PageScroll.ChangeView(null, PageScroll.ScrollableHeight, null, true);
            await Task.Delay(300);
            await ShotCapture.SaveAsync(Root, Path.Combine(directory, "controls-gallery-rest.png"), 1);
            // Scrolling back to the top means the dialog shots and the restored page do not start
            // from the bottom offset.
            PageScroll.ChangeView(null, 0, null, true);
        }

        // Each Name is passed on to ShowAndCaptureAsync together with the request that builds the
        // dialog.
        var dialogs = new (string Name, ConfirmRequest Request)[]
        {
            ("confirm-danger", ConfirmRequest.Danger(
                "Remove this schedule?",
                "Focus block stops running. Nothing else changes.",
                "Remove",
                "You can add it again later.",
                null,
                null)),
            ("confirm-important", ConfirmRequest.Important(
                "Turn on System Lockdown?",
                "Windows settings that could end a shield are blocked until you turn it off.",
                "Turn on",
                null,
                null,
                null)),
        };
        // Awaiting each dialog in turn keeps only one confirmation dialog open at a time.
        foreach (var (name, request) in dialogs)
        {
            // A delegate is passed rather than a started task, so the dialog opens only when
            // ShowAndCaptureAsync invokes it. The default token means no cancellation is
            // requested.
            await ShowAndCaptureAsync(
                directory,
                name,
                () => ConfirmDialog.ConfirmAsync(Root.XamlRoot, request, default),
                null);
        }

        // Putting PageFrame back and forcing layout returns the window to its normal page after
        // the gallery shots.
        PageScroll.Content = PageFrame;
        Root.UpdateLayout();
    }
}
