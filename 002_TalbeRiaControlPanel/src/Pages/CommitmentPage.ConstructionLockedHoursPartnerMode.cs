using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace TalbeRia.ControlPanel.Pages;

public sealed partial class CommitmentPage : PanelPageBase
{
    public CommitmentPage()
    {
        this.InitializeComponent();
        this.BindCopy();

        // The invite and contract rows wrap their buttons on a narrow page.
        WrapRows.Wrap(this.InviteButtons, 8);
        WrapRows.Wrap(this.InviteHead, 4);
        WrapRows.Wrap(this.UlyssesWhenRow, 6);

        this.BuildTierRows();

        // The partner-mode picker under People, built once from the shared
        // card words.
        this.BuildModeBlock();

        this.DelayTag.Content = this.tier2Tag;
        this.InviteTagHost.Content = this.inviteTag;
        this.SilenceTagHost.Content = this.silenceTag;

        // The items follow the order of SilenceView.AllOptions.
        foreach (var option in SilenceView.AllOptions)
        {
            // Each item carries its day count in Tag, so the chosen option can be read back as a
            // number instead of its words.
            this.SilenceBox.Items.Add(new ComboBoxItem { Content = option.Text, Tag = option.Days });
        }

        CommitmentParts.Style(this.ChangePasswordButton, "Change password", AgButtonKind.Secondary, "\uE192");
        CommitmentParts.Style(this.ForgotButton, "Reset with a code", AgButtonKind.Secondary, "\uE715");
        CommitmentParts.Style(this.RecoveryButton, "Use my account email", AgButtonKind.Secondary);
        CommitmentParts.Style(this.PartnerButton, "Change partner", AgButtonKind.Secondary);
        CommitmentParts.Style(this.ExtendButton, "Extend", AgButtonKind.Secondary, "\uE710");
        CommitmentParts.Style(this.sealButton, "Seal a contract", AgButtonKind.Secondary, "\uE72E");
        CommitmentParts.Style(this.LockedAddButton, "Add locked hours", AgButtonKind.Secondary, "\uE710");
        this.SealButtonHost.Content = this.sealButton;
        // The seal button is made in code, not in markup, so its automation id and click handler
        // are attached here.
        AutomationProperties.SetAutomationId(this.sealButton, "cm-ulysses-seal");
        this.sealButton.Click += this.OnSeal;

        // "Want it to hold longer?" - the info row under the contract.
        this.UlyssesLonger.Show(
            "Want it to hold longer?",
            "Extending needs no password and can't be undone. The longest contract is one week from today.",
            null,
            "cm-ulysses-longer");

        this.lockdownSwitch.OnContent = "On";
        this.lockdownSwitch.OffContent = "Off";
        AutomationProperties.SetAutomationId(this.lockdownSwitch, "cm-lockdown-on");
        AutomationProperties.SetName(this.lockdownSwitch, "System Lockdown");
        this.lockdownSwitch.Toggled += this.OnLockdownToggled;
        this.lockdownAction = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            Children = { this.Badge("cm-lockdown", null), this.lockdownSwitch },
        };

        this.alertsSwitch.OnContent = "On";
        this.alertsSwitch.OffContent = "Off";
        AutomationProperties.SetAutomationId(this.alertsSwitch, "cm-alerts");
        AutomationProperties.SetName(this.alertsSwitch, "Alerts when a page is closed");
        this.alertsSwitch.Toggled += this.OnAlertsToggled;
        this.alertsDetailsSwitch.OnContent = "On";
        this.alertsDetailsSwitch.OffContent = "Off";
        AutomationProperties.SetAutomationId(this.alertsDetailsSwitch, "cm-alerts-details");
        AutomationProperties.SetName(this.alertsDetailsSwitch, "Include details");
        this.alertsDetailsSwitch.Toggled += this.OnAlertsDetailsToggled;
        // The waiting tag starts empty and gets its words on render.
        this.AlertsWaitingHost.Content = this.alertsWaitingTag;

        // What the details add to an alert, and what they never include.
        this.AlertsDetailsText.Show(
            "Include details",
            "Add the app and a one-line reason. Never the site.",
            null,
            "cm-alerts-details");
    }

    // ===== binding ================================================

    protected override void Render(PanelViews views)
    {
        ArgumentNullException.ThrowIfNull(views);

        this.view = views.Commitment;
        this.DataContext = this.view;
        this.RenderNotice();
        // With pages hidden, only the notice is rendered. Every other section keeps whatever it
        // showed last.
        if (!this.view.ShowPages)
        {
            return;
        }

        this.RenderWhen();
        this.RenderTiers();
        this.RenderMode();
        this.RenderDelay();
        this.RenderPassword();
        this.RenderPeople();
        this.RenderUlysses();
        this.RenderLockedHours();
        this.RenderLockdown();
    }

    /// <summary>
    /// These hold a key of what was last shown, so a re-render with equal content can be told apart
    /// from a changed one.
    /// </summary>
    private string shownLockedRows = string.Empty;

    // The People card's tag, naming the active mode.
    private readonly Tag modeTag = new(string.Empty, TagTone.Plain, id: "cm-people-mode-tag");

    private static Visibility Visible(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;

    private readonly Dictionary<string, (string? Key, LockBadge Badge)> badges = new();
    private readonly TierRowParts[] tierRows = new TierRowParts[3];

    // ===== Lockdown ==============================================

    private readonly ToggleSwitch lockdownSwitch = new() { MinWidth = 0, VerticalAlignment = VerticalAlignment.Center };
    private readonly Tag lockdownTag = new("Needs Tier 1 or higher", TagTone.Plain, id: "cm-lockdown-tag");

    // ===== Password ==============================================

    private readonly Tag passwordTagSaved = new("Saved", TagTone.Ok, "\uE73E", "cm-pw-tag");
    private readonly Tag passwordTagNone = new("Not set", TagTone.Plain, id: "cm-pw-tag");
    private readonly Tag ulyssesTagSealed = new("Sealed", TagTone.Ok, "\uE72E", "cm-ulysses-tag");
    private readonly Tag ulyssesTagOpen = new("Not sealed", TagTone.Plain, id: "cm-ulysses-tag");
    private readonly Button sealButton = new() { VerticalAlignment = VerticalAlignment.Center };
    private readonly CountdownChip lockoutChip = new(true, id: "cm-pw-lockout-chip");
    private readonly CountdownChip sealedChip = new(true, "\uE72E", "cm-ulysses-left");

    // ===== Tier 2 =================================================

    private readonly Tag tier2Tag = new("Not used with this mode", TagTone.Plain, id: "cm-delay-tag");
    private readonly Tag inviteTag = new(string.Empty, TagTone.Ok, id: "cm-invite-tag");
    private readonly Tag silenceTag = new("Used at Tier 2", TagTone.Plain, id: "cm-silence-tag");
    private readonly ToggleSwitch alertsSwitch = new() { MinWidth = 0, VerticalAlignment = VerticalAlignment.Center };
    private readonly ToggleSwitch alertsDetailsSwitch = new() { MinWidth = 0, VerticalAlignment = VerticalAlignment.Center };

    // The alerts row's waiting tag, filled in on render.
    private readonly Tag alertsWaitingTag = new(
        string.Empty,
        TagTone.Ok,
        glyph: "\uE121",
        id: "cm-alerts-waiting");

    // The view last rendered.
    private CommitmentView view = new();
    private string shownDelayOptions = string.Empty;
    private string shownFacts = string.Empty;
    private string shownLockout = string.Empty;
    private string lockdownFactsKey = string.Empty;

    // ===== Badges =================================================

    // One badge per slot, re-applied only when its words change.
    private LockBadge Badge(string slot, CommitmentBadgeView? badge)
    {
        // A missing badge gives an empty key. A new slot starts with a null key, so the first call
        // always applies, even for a missing badge.
        var key = badge is null ? string.Empty : badge.Text + "|" + badge.Tip;
        if (!this.badges.TryGetValue(slot, out var entry))
        {
            // Each slot keeps one badge instance for the page's life, so the same element is
            // returned wherever that slot is placed.
            entry = (null, new LockBadge(string.Empty, string.Empty, false, slot + "-badge"));
        }

        if (entry.Key != key)
        {
            entry.Badge.Apply(badge?.Text, badge?.Tip ?? string.Empty);
            entry = (key, entry.Badge);
        }

        this.badges[slot] = entry;
        return entry.Badge;
    }

    // ===== Global notice ==========================================

    private void RenderNotice()
    {
        if (this.view.Notice.Length == 0)
        {
            this.Notice.IsOpen = false;
            return;
        }

        // A waiting notice is always a warning. Otherwise noticeApplied decides between success
        // and error.
        this.Notice.Severity = this.view.NoticeIsWaiting
            ? InfoBarSeverity.Warning
            : this.noticeApplied
                ? InfoBarSeverity.Success
                : InfoBarSeverity.Error;
        // The text is assigned only when it differs, so a re-render with the same notice leaves
        // the message as it is.
        if (this.Notice.Message != this.view.Notice)
        {
            this.Notice.Message = this.view.Notice;
        }

        this.Notice.IsOpen = true;
    }

    // Closing the notice with its button clears it in the model.
    private void OnNoticeClosed(InfoBar sender, InfoBarClosedEventArgs args)
    {
        // Only the close button clears the model's notice. It is cleared only when the view holds
        // one, so closing a notice from ShowLockedNotice changes nothing in the model.
        if (args.Reason == InfoBarCloseReason.CloseButton && this.view.Notice.Length > 0)
        {
            this.Model?.NoteCommitment(string.Empty);
        }
    }

    // ===== Locked hours ==========================================

    private async Task RemoveLockedHoursAsync(string id, FrameworkElement anchor)
    {
        var model = this.Model;
        if (model is null)
        {
            return;
        }

        ScheduleOutcome? outcome = null;
        try
        {
            outcome = await model.RemoveScheduleAsync(id, ConfirmDialog.For(this), CancellationToken.None);
        }
        catch (Exception caught) when (caught is not OutOfMemoryException)
        {
        }

        this.ShowLockedOutcome(outcome, anchor, "Locked hours removed.");
    }

    private async Task ShowLockedHoursDialogAsync(LockedHoursForm start, string? error = null)
    {
        var form = start;
        var dialog = this.NewDialog("dlg-locked", "\uE72E", form.EditingId is null ? "Add locked hours" : "Edit locked hours");
        // Without a dialog or a model, nothing is shown and nothing is saved.
        if (dialog is null || this.Model is not { } model)
        {
            return;
        }

        dialog.Text("Nothing that lowers protection is accepted during these hours, every week. Raising protection always works.");

        // Seven toggle buttons: one per day.
        var days = new ToggleButton[7];
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        AutomationProperties.SetAutomationId(row, "dlg-locked-days");
        AutomationProperties.SetName(row, "Days");
        // Index 0 to 6 selects the same day in the short names, the long names and form.Days, so
        // each of those needs at least seven entries.
        for (var day = 0; day < 7; day++)
        {
            var toggle = new ToggleButton
            {
                Content = CustomerCopy.SchDayShort[day],
                MinWidth = 44,
                IsChecked = form.Days[day],
            };
            AutomationProperties.SetAutomationId(toggle, $"dlg-locked-day-{day}");
            AutomationProperties.SetName(toggle, CustomerCopy.SchDayLong[day]);
            days[day] = toggle;
            row.Children.Add(toggle);
        }

        dialog.Add(new StackPanel
        {
            Spacing = 6,
            Children = { new TextBlock { Text = "Days", Style = AgResources.Style("AgLabel") }, row },
        });

        // Native time pickers, formatted per locale.
        var from = new TimePicker { Header = "Start time", Time = TimeSpan.FromMinutes(form.StartMinute), MinuteIncrement = 1 };
        var to = new TimePicker { Header = "End time", Time = TimeSpan.FromMinutes(form.EndMinute), MinuteIncrement = 1 };
        AutomationProperties.SetAutomationId(from, "dlg-locked-start");
        AutomationProperties.SetAutomationId(to, "dlg-locked-end");
        Grid.SetColumn(to, 1);
        var times = new Grid { ColumnSpacing = 12, Children = { from, to } };
        times.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        times.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        dialog.Add(times);

        // The time zone the hours are read in.
        dialog.Text(CustomerCopy.CmLockedZone(ScheduleTime.ZoneName(TimeZoneInfo.Local)), help: true);

        var errors = new TextBlock
        {
            Style = AgResources.Style("AgHelp"),
            Foreground = Brushes.Get("AgDangerInkBrush"),
            TextWrapping = TextWrapping.Wrap,
        };
        AutomationProperties.SetAutomationId(errors, "dlg-locked-error");
        AutomationProperties.SetLiveSetting(errors, AutomationLiveSetting.Assertive);
        dialog.Add(errors);

        void Show(string? message)
        {
            errors.Text = message ?? string.Empty;
            errors.Visibility = message is null ? Visibility.Collapsed : Visibility.Visible;
        }

        Show(error);

        // With a wait in force, a new range gets the note on how a wait and
        // locked hours combine.
        if (this.view.Delay is { Minutes: > 0, Mode: DelayMode.Choose } && form.EditingId is null)
        {
            AutomationProperties.SetAutomationId(
                dialog.Text("With a wait and locked hours together, a change to your protection can only be made when your wait ends outside your locked hours. Most people choose one.", help: true),
                "cm-both-note");
        }

        dialog.Buttons("Save locked hours", AgButtonKind.Primary, "Cancel");

        void ReadForm()
        {
            // The toggles are read back in the same order, so day N of the form always matches
            // toggle N. The pickers step in whole minutes, so the cast drops nothing. For example,
            // 21:30 gives 1290 and 06:00 gives 360.
            form = form with
            {
                Days = days.Select(day => day.IsChecked == true).ToArray(),
                StartMinute = (int)from.Time.TotalMinutes,
                EndMinute = (int)to.Time.TotalMinutes,
            };
        }

        LockedHoursForm? chosen = null;
        dialog.Submit = () =>
        {
            ReadForm();
            Show(null);
            chosen = form;
            return Task.FromResult(true);
        };
        await dialog.ShowAsync(ReadForm);
        // chosen is set only inside Submit, so a cancelled or dismissed dialog ends here and
        // nothing is sent to the model.
        if (chosen is null)
        {
            return;
        }

        ScheduleOutcome? outcome = null;
        try
        {
            outcome = await model.SaveScheduleAsync(chosen, ConfirmDialog.For(this), null, CancellationToken.None);
        }
        catch (Exception caught) when (caught is not OutOfMemoryException)
        {
        }

        // A re-check that still rejects the hours reopens this dialog in place.
        if (outcome is { Kind: ScheduleOutcomeKind.Invalid } rejected)
        {
            // The same form object goes back in, so the dialog reopens with the person's last days
            // and times, and the joined errors show under them. Each rejection opens one more
            // dialog; the loop ends on cancel or on any outcome other than Rejected.
            await this.ShowLockedHoursDialogAsync(chosen, string.Join(" ", rejected.Errors));
            return;
        }

        this.ShowLockedOutcome(outcome, this.LockedAddButton, "Locked hours saved.");
    }

    /// <summary>
    /// Only three results show anything: Saved, Refused with a refusal, and NotSaved with a notice.
    /// Any other kind or combination leaves the page as it is.
    /// </summary>
    private void ShowLockedOutcome(ScheduleOutcome? outcome, FrameworkElement anchor, string done)
    {
        if (outcome is null)
        {
            this.ShowLockedNotice("That change did not go through. The setting shown is what TalbeRia has now. Try again.", InfoBarSeverity.Error);
            return;
        }

        switch (outcome.Kind)
        {
            case ScheduleOutcomeKind.Saved:
                this.ShowLockedNotice(done, InfoBarSeverity.Success);
                break;
            case ScheduleOutcomeKind.Refused when outcome.Refusal is { } warning:
                this.RefuseLocked(anchor, warning);
                break;
            case ScheduleOutcomeKind.NotSaved when !string.IsNullOrEmpty(outcome.Notice):
                this.ShowLockedNotice(outcome.Notice, InfoBarSeverity.Error);
                break;
        }
    }

    private void ShowLockedNotice(string message, InfoBarSeverity severity)
    {
        // This writes the InfoBar directly, not the model's notice, so the next RenderNotice
        // closes it when the view has no notice, or replaces it when the view has one.
        this.Notice.Message = message;
        this.Notice.Severity = severity;
        this.Notice.IsOpen = true;
    }

    // One tip per refused save, anchored where the weakening change was made.
    private void RefuseLocked(FrameworkElement anchor, ScheduleGuard refusal)
    {
        // The anchor is scrolled into view and the layout updated before the tip takes it as its
        // target, so the tip opens beside the control where it now sits.
        anchor.StartBringIntoView(new BringIntoViewOptions { AnimationDesired = false });
        this.UpdateLayout();
        this.RefusalTip.Target = anchor;
        this.RefusalTip.Title = refusal.Title;
        this.RefusalTip.Subtitle = refusal.Body;
        this.RefusalTip.IconSource = new FontIconSource
        {
            Glyph = "\uE72E",
            FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets"),
        };
        this.RefusalTip.IsOpen = true;
    }

    // ===== Partner mode ==========================================

    // The only values a card carries: stable ids, never words.
    private static string ValueOf(PartnerMode mode) => mode == PartnerMode.Informed ? "informed" : "key";

    /// <summary>
    /// Any value other than "informed" reads as Key.
    /// </summary>
    private static PartnerMode ModeOf(string value) => value == "informed" ? PartnerMode.Informed : PartnerMode.Key;

    // The same two cards wherever the mode is shown - one source of words
    // (ModeView.CardsFor).
    private static IReadOnlyList<(string Value, string Title, string Description)> ModeCardWords() =>
        ModeView.CardsFor(PartnerMode.Key).Select(card => (ValueOf(card.Mode), card.Title, card.Line)).ToArray();

    // The picker and its note, built once, under the People heading.
    private void BuildModeBlock()
    {
        this.modeCards = new SegmentedChoice("cm-tier2-mode", "How your partner is involved", ModeCardWords());
        this.modeCards.Chosen += (_, value) => this.OnModeChosen(ModeOf(value));

        // The note under the cards, filled in per mode on render.
        this.modeNote = new TextBlock
        {
            Style = AgResources.Style("AgHelp"),
            TextWrapping = TextWrapping.Wrap,
        };
        AutomationProperties.SetAutomationId(this.modeNote, "cm-tier2-mode-note");

        this.ModeBlock.Children.Add(this.modeCards);
        this.ModeBlock.Children.Add(this.modeNote);

        // The sentence that holds in either mode, once, as an info row.
        var info = new TextBlock
        {
            Text = "In either mode, leaving accountability or uninstalling takes your partner's code.",
            Style = AgResources.Style("AgBody"),
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var infoIcon = AgResources.GlyphElement("ag:shield", 16, "AgAccentInkBrush");
        Grid.SetColumn(info, 1);
        var infoRow = new Grid
        {
            ColumnSpacing = 10,
            Children = { infoIcon, info },
        };
        infoRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        infoRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var infoPanel = new Border
        {
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(16, 12, 16, 12),
            Background = Brushes.Get("AgCardBrush"),
            BorderBrush = Brushes.Get("AgLineBrush"),
            Child = infoRow,
        };
        AutomationProperties.SetAutomationId(infoPanel, "cm-tier2-info");
        this.ModeInfoHost.Content = infoPanel;
        this.PeopleCard.Tags = this.modeTag;
    }

    // The picker, for the choice dialog, starting on Key.
    private static SegmentedChoice ModeChoice(out Func<PartnerMode> read)
    {
        var choice = new SegmentedChoice("dlg-tier-mode", "How your partner is involved", ModeCardWords())
        {
            Value = ValueOf(PartnerMode.Key),
        };
        // A picker with no value counts as Key, the mode it starts on.
        read = () => ModeOf(choice.Value ?? ValueOf(PartnerMode.Key));
        return choice;
    }

    private void RenderMode()
    {
        var mode = this.view.Mode;
        this.ModeBlock.Visibility = Visible(mode.Visible);
        this.ModeInfoHost.Visibility = Visible(mode.Visible);
        if (!mode.Visible || this.modeCards is null)
        {
            return;
        }

        this.modeNote.Text = mode.Note;
        this.modeCards.Value = ValueOf(mode.Current);
    }

    // The tag names the active mode, once People is set up at all.
    private void RenderModeTag()
    {
        var tag = this.view.People.ModeTag;
        this.modeTag.Text = tag;
        this.modeTag.Visibility = Visible(tag.Length > 0);
    }

    // The picker's single job: a confirmed mode switch. The accepted switch
    // moves it on the next render; a declined or failed one leaves it where
    // it was.
    private void OnModeChosen(PartnerMode picked)
    {
        // A pick of the mode already in force returns here, so setting the picker to the current
        // mode during a render starts no switch. Nothing happens while the picker is hidden.
        if (!this.view.Mode.Visible || picked == this.view.Mode.Current)
        {
            return;
        }

        // Snap back first, so the picker shows the mode still in force.
        this.RenderMode();
        Run(this.SwitchModeAfterConfirmAsync(picked));
    }

    private async Task SwitchModeAfterConfirmAsync(PartnerMode to)
    {
        if (await this.Confirm(ModeSwitchView.For(to, this.view.GeneralSession).Request))
        {
            await this.ActAsync(model => model.SwitchPartnerModeAsync(to, CancellationToken.None), false);
        }
    }
}
