/*
 * Builds the Commitment page's tier rows once and then repaints the tier rows, the delay picker,
 * the password card and the People card from `view`. User clicks, picks and toggles are sent to
 * the model through `Run` and `ActAsync`. Several fields are shared across these methods. The
 * `painting` flag is raised whenever code sets a picker or switch, so the matching handlers ignore
 * the events that causes. Cached strings and button `Tag` values let a repaint skip rebuilding or
 * restyling controls whose content has not changed. `BuildTierRows` has to fill `tierRows` before
 * `RenderTiers` looks parts up by tier, and the `Set*Async` helpers await the model before putting
 * controls back to whatever the model now holds.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace TalbeRia.ControlPanel.Pages;

/// <summary>The Commitment page: the level tiers, the delay, the password
/// and partner, the alerts and the screen-time silence. This file turns the
/// view model's intents into model calls and repaints whatever comes back.</summary>
public sealed partial class CommitmentPage
{
    /// <summary>The tier rows are built once; rendering only updates their
    /// text, tags, colours, action and badge.</summary>
    private void BuildTierRows()
    {
        // Exactly three rows are built, for indexes 0 to 2. `RenderTiers` looks the parts up by
        // `row.Tier`, so the tiers coming from the view are expected to fall in that range.
        for (var index = 0; index < 3; index++)
        {
            // The numeral shows the loop index as invariant-culture text, so the first row reads
            // "0", not "1".
            var numeralText = new TextBlock
            {
                FontFamily = (FontFamily)Application.Current.Resources["AgFontMono"],
                FontSize = 14,
                FontWeight = Microsoft.UI.Text.FontWeights.Bold,
                Text = index.ToString(System.Globalization.CultureInfo.InvariantCulture),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // No brushes are set here. `RenderTiers` sets the background and border on every
            // paint, according to whether the tier is current.
            var numeral = new Border
            {
                Width = 32,
                Height = 32,
                CornerRadius = new CornerRadius(4),
                BorderThickness = new Thickness(1),
                VerticalAlignment = VerticalAlignment.Top,
                Child = numeralText,
            };

            // The name, what and takes blocks start empty and get their text from `RenderTiers`.
            var name = new TextBlock
            {
                Style = Controls.AgResources.Style("AgLabel"),
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Both tags exist on every row and `RenderTiers` only switches their visibility. Their
            // automation ids carry the index, for example "cm-tier-2-tag".
            var yourTier = new Controls.Tag("Your tier", TagTone.Ok, "\uE73E",
                $"cm-tier-{index}-tag");
            var queued = new Controls.Tag("Queued", TagTone.Gold, "\uE121",
                $"cm-tier-{index}-queued");
            var what = new TextBlock
            {
                Style = Controls.AgResources.Style("AgBody"),
                FontSize = 13,
                LineHeight = 19,
            };
            var takes = new TextBlock
            {
                Style = Controls.AgResources.Style("AgHelp"),
                FontSize = 12.5,
                LineHeight = 18,
            };
            var title = new StackPanel
            {
                Spacing = 2,
                Children =
                {
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        Children = { name, yourTier, queued },
                    },
                    what,
                    takes,
                },
            };

            // The button has no content yet. Its text and style come from `CommitmentParts.Style`
            // the first time `RenderTiers` gives it a visible action.
            var action = new Button { HorizontalAlignment = HorizontalAlignment.Right };
            AutomationProperties.SetAutomationId(action, $"cm-tier-{index}");
            // A C# `for` loop shares one variable across iterations, so the lambda needs its own
            // copy. Without it, every click would see the final value 3.
            var tier = index;
            action.Click += (_, _) => OnTier(tier);
            // This presenter receives a freshly built badge element from `Badge` on each render.
            var badge = new ContentPresenter
            {
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            var right = new StackPanel
            {
                Spacing = 6,
                VerticalAlignment = VerticalAlignment.Center,
                Children = { action, badge },
            };

            // The columns are: numeral at auto width in column 0 by default, title in the star
            // column, and action plus badge at auto width on the right.
            var grid = new Grid { ColumnSpacing = 14 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(title, 1);
            Grid.SetColumn(right, 2);
            grid.Children.Add(numeral); grid.Children.Add(title); grid.Children.Add(right);

            var row = new Border
            {
                CornerRadius = new CornerRadius(4),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(14, 12, 14, 12),
                Child = grid,
            };
            AutomationProperties.SetAutomationId(row, $"cm-tierrow-{index}");

            // The parts are kept so that a repaint only changes properties and never rebuilds the
            // visual tree.
            tierRows[index] = new TierRowParts(
                row, numeral, numeralText, name, yourTier, queued, what, takes, action, badge);
            TierRows.Children.Add(row);
        }
    }

    /// <summary>Paints the three tier rows.</summary>
    private void RenderTiers()
    {
        // Rows are matched to their parts by `row.Tier`, not by where they fall in the
        // enumeration.
        foreach (var row in view.TierRows)
        {
            var parts = tierRows[row.Tier];
            parts.Name.Text = row.Name;
            parts.What.Text = row.What;
            parts.Takes.Text = row.Takes;
            // An empty "takes" line is collapsed so it leaves no gap under the description.
            parts.Takes.Visibility = Visible(row.Takes.Length > 0);

            parts.YourTier.Visibility = Visible(row.IsCurrent);
            // The Queued tag's text is fixed. Only whether `QueuedTag` is non-empty decides if it
            // shows.
            parts.Queued.Visibility = Visible(row.QueuedTag.Length > 0);

            // The current tier gets the accent wash and accent line, and the number ink turns
            // accent too. Other tiers get the raised background with plain lines and muted ink.
            parts.Row.Background = Themes.Brushes.Get(
                row.IsCurrent ? "AgAccentWashBrush" : "AgRaisedBrush");
            parts.Row.BorderBrush = Themes.Brushes.Get(
                row.IsCurrent ? "AgAccentLineBrush" : "AgLineBrush");
            parts.Numeral.Background = Themes.Brushes.Get("AgCardBrush");
            parts.Numeral.BorderBrush = Themes.Brushes.Get(
                row.IsCurrent ? "AgAccentLineBrush" : "AgLineBrush");
            parts.NumeralText.Foreground = Themes.Brushes.Get(
                row.IsCurrent ? "AgAccentInkBrush" : "AgMutedBrush");

            parts.Action.Visibility = Visible(row.Action != TierRowAction.None);
            // The button's `Tag` caches the last text it was styled with, so the style is applied
            // again only when the text changes. For example, going from "Raise" to "Lower"
            // restyles the button, while repainting "Lower" does nothing.
            if (row.Action != TierRowAction.None
                && parts.Action.Tag as string != row.ActionText)
            {
                parts.Action.Tag = row.ActionText;
                // Lowering gets the danger style; every other visible action gets quiet.
                CommitmentParts.Style(
                    parts.Action,
                    row.ActionText,
                    row.Action == TierRowAction.Lower
                        ? Controls.AgButtonKind.Danger
                        : Controls.AgButtonKind.Quiet);
            }
            // The badge visibility follows whether `row.Badge` is null.
            parts.Badge.Content = Badge($"cm-tier-{row.Tier}", row.Badge);
            parts.Badge.Visibility = Visible(row.Badge is not null);
        }
    }

    /// <summary>Paints the delay picker; its options are rebuilt only when
    /// the offered minutes change, and repainting never raises a pick.</summary>
    private void RenderDelay()
    {
        var delay = view.Delay;
        // Exactly one of `DelayBox` and `DelayTag` is visible: the tag in `NotUsed` mode and the
        // picker otherwise.
        DelayText.Show("Commitment delay", delay.Help, Badge("cm-delay", delay.Badge), "cm-delay");
        DelayBox.Visibility = Visible(delay.Mode != DelayMode.NotUsed);
        DelayTag.Visibility = Visible(delay.Mode == DelayMode.NotUsed);
        DelayBox.IsEnabled = delay.Enabled;

        // The offered minutes are joined into a fingerprint such as "5,15,60". The items are
        // rebuilt only when this string differs from the last one shown.
        var optionsShown = string.Join(',', delay.Options.Select(option => option.Minutes));
        // `painting` is set before the items are cleared or reselected, because both raise
        // `SelectionChanged`. `OnDelayPicked` returns early while it is set.
        painting = true;
        if (optionsShown != shownDelayOptions)
        {
            shownDelayOptions = optionsShown;
            DelayBox.Items.Clear();
            foreach (var option in delay.Options)
            {
                DelayBox.Items.Add(new ComboBoxItem { Content = option.Text, Tag = option.Minutes });
            }
        }
        // The selection is touched only when it differs from the model. If no item carries
        // `delay.Minutes`, `FirstOrDefault` returns null and the selection is cleared.
        if (PickedDelay() != delay.Minutes)
        {
            // The cast relies on every item `Tag` being the `ulong` minutes stored when the items
            // were built above.
            DelayBox.SelectedItem = DelayBox.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(item => (ulong)item.Tag! == delay.Minutes);
        }
        painting = false;
    }

    /// <summary>
    /// This returns null when nothing is selected or the selected item's `Tag` is not a `ulong`.
    /// </summary>
    private ulong? PickedDelay() =>
        DelayBox.SelectedItem is ComboBoxItem { Tag: ulong minutes } ? minutes : null;

    private void OnDelayPicked(object sender, SelectionChangedEventArgs e)
    {
        // The handler sends nothing for selections made while painting, for an empty selection, or
        // for a value the model already holds.
        if (painting
            || PickedDelay() is not { } minutes
            || minutes == view.Delay.Minutes)
        {
            return;
        }
        // The picker works in minutes and the model call takes milliseconds, so 15 minutes is sent
        // as 900000.
        Run(ActAsync(model => model.SetDelayAsync(minutes * 60_000UL, CancellationToken.None), track: true));
    }

    /// <summary>Lowering a tier, or any tier change while the session is
    /// unlocked, goes through the dialog; otherwise the tier is set at once.</summary>
    private void OnTier(int tier)
    {
        // A row whose action is `Lower` always opens the dialog. Other changes open it only when
        // `ChangeOpen` is set, and otherwise go straight to `SetTierAsync` without tracking.
        if (view.TierRows[tier].Action == TierRowAction.Lower)
        {
            Run(ShowTierDialogAsync(tier));
            return;
        }
        if (view.ChangeOpen)
        {
            Run(ShowTierDialogAsync(tier));
            return;
        }
        Run(ActAsync(model => model.SetTierAsync(tier, CancellationToken.None), track: false));
    }

    /// <summary>The password card: its state, the set and change actions,
    /// recovery, and the lockout countdown.</summary>
    private void RenderPassword()
    {
        var pw = view.Password;
        // `Saved` chooses between the two prebuilt tag sets and unmutes the icon.
        PasswordCard.Tags = pw.Saved ? passwordTagSaved : passwordTagNone;
        PasswordCard.IconMuted = !pw.Saved;

        PasswordText.Show(pw.RowLabel, pw.RowHelp, Badge("cm-pw", pw.Badge), "cm-pw");

        SetPasswordButton.Visibility = Visible(pw.ShowSet);
        ChangePasswordButton.Visibility = Visible(pw.ShowChange);
        ChangePasswordButton.IsEnabled = pw.ChangeEnabled;
        // This uses the same `Tag` text cache as the tier buttons, so the set button is restyled
        // only when its label changes. `SetIsPrimary` decides between the Primary and Quiet kinds.
        if (pw.ShowSet && SetPasswordButton.Tag as string != pw.SetText)
        {
            SetPasswordButton.Tag = pw.SetText;
            CommitmentParts.Style(
                SetPasswordButton,
                pw.SetText,
                pw.SetIsPrimary ? Controls.AgButtonKind.Primary : Controls.AgButtonKind.Quiet,
                "\uE192");
        }

        PasswordRecovery.Visibility = Visible(pw.ShowRecovery);
        ForgotRow.Visibility = Visible(pw.ShowForgot);
        ForgotText.Show("Forgot it?", pw.ForgotHelp, null, "cm-pw-forgot");

        // The release time is recomputed from now plus the remaining milliseconds on every render.
        // For example, 90000 ms left puts `releaseAt` 90 seconds from now, and the chip counts
        // down to that moment.
        PasswordLockout.IsOpen = pw.IsLockedOut;
        PasswordLockout.Visibility = Visible(pw.IsLockedOut);
        if (pw.IsLockedOut)
        {
            var releaseAt = DateTimeOffset.UtcNow.AddMilliseconds(pw.LockoutLeftMs);
            PasswordLockout.Content = lockoutChip;
            lockoutChip.Start(releaseAt, CustomerCopy.UnlockLockoutChip);
            var body = CustomerCopy.UnlockLockoutBody(releaseAt);
            // The message is written only when the body text differs from the last one shown, so
            // repaints that produce the same text leave the bar alone.
            if (shownLockout != body)
            {
                shownLockout = body;
                PasswordLockout.Message = body;
            }
        }
        else
        {
            // The countdown is stopped as soon as the view no longer reports a lockout.
            lockoutChip.Stop();
        }
    }

    /// <summary>Change asks for the current password first unless the
    /// session is already unlocked.</summary>
    private void OnSetPassword(object sender, RoutedEventArgs e) => Run(ShowSetPasswordDialogAsync());

    /// <summary>
    /// This goes through `ChangeAfterUnlock`, so the password dialog opens only when `ChangeOpen`
    /// is already set.
    /// </summary>
    private void OnChangePassword(object sender, RoutedEventArgs e) =>
        ChangeAfterUnlock(ShowChangePasswordDialogAsync, CredentialChange.Password);

    private void OnForgot(object sender, RoutedEventArgs e) => Run(ShowForgotDialogAsync());

    private void OnSupport(object sender, RoutedEventArgs e) => Run(ShowSupportDialogAsync());

    /// <summary>With the session unlocked the change goes straight to the
    /// dialog; without it the session is unlocked first.</summary>
    private void ChangeAfterUnlock(
        Func<Task> dialog,
        CredentialChange change)
    {
        // When `ChangeOpen` is set, the dialog runs at once. Otherwise this call only asks the
        // model to unlock, with a note built from the change kind, and does not open the dialog
        // afterwards.
        if (view.ChangeOpen)
        {
            Run(dialog());
            return;
        }
        Run(ActAsync(
            model => model.UnlockForCredentialChangeAsync(
                CancellationToken.None, CommitmentChanges.UnlockNote(change)),
            track: false));
    }

    /// <summary>The People card owns the recovery email, the partner and
    /// the alerts.</summary>
    private void RenderPeople()
    {
        var people = view.People;
        PeopleCard.Title = people.Title;
        PeopleCard.Glyph = "\uE716";
        // The icon is muted when nobody is set up (`PeopleMode.None`), which is also the only mode
        // that shows `PeopleLine`.
        PeopleCard.IconMuted = people.Mode == PeopleMode.None;
        RenderModeTag();

        PeopleLine.Text = people.Line;
        PeopleLine.Visibility = Visible(people.Mode == PeopleMode.None);

        // At most one of the recovery and partner rows is visible, chosen by `Mode`. The partner
        // facts follow the partner row.
        RecoveryRow.Visibility = Visible(people.Mode == PeopleMode.Recovery);
        PartnerRow.Visibility = Visible(people.Mode == PeopleMode.Partner);
        PartnerFacts.Visibility = Visible(people.Mode == PeopleMode.Partner);

        if (people.Mode == PeopleMode.Recovery)
        {
            RecoveryLabel.Text = "Recovery email";
            RecoveryLine.Text = people.RecoveryLine;
            RecoveryLine.Visibility = Visible(people.RecoveryLine.Length > 0);
            RecoveryHelp.Text =
                "Where a password reset code goes. A code sent here never unlocks settings.";
            // The recovery badge and the switch button appear only when `OffersAccountSwitch` is
            // true. Otherwise the badge content is cleared.
            RecoveryBadge.Content = people.OffersAccountSwitch
                ? Badge("cm-recovery", people.Badge)
                : null;
            RecoveryButton.Visibility = Visible(people.OffersAccountSwitch);
        }
        else if (people.Mode == PeopleMode.Partner)
        {
            PartnerName.Text = people.PartnerName;
            PartnerMasked.Text = people.PartnerMasked;
            PartnerBadge.Content = Badge("cm-partner", people.Badge);
            // The facts are joined with '|' into a fingerprint, and the fact list is rebuilt only
            // when it changes.
            var factsShown = string.Join('|', people.PartnerFacts);
            if (factsShown != shownFacts)
            {
                shownFacts = factsShown;
                CommitmentParts.Facts(PartnerFacts, people.PartnerFacts, true);
            }
        }

        // The invite, the refusal bars, the alerts and the silence picker are painted whatever the
        // mode is.
        RenderInvite(people.Invite);

        // Each message is written only when it differs, while `IsOpen` follows its own flag. A bar
        // can therefore keep old text while it is closed.
        if (PartnerRefused.Message != people.ChangeRefused)
        {
            PartnerRefused.Message = people.ChangeRefused;
        }
        PartnerRefused.IsOpen = people.ShowChangeRefused;
        if (PartnerHintBar.Message != people.Hint)
        {
            PartnerHintBar.Message = people.Hint;
        }
        PartnerHintBar.IsOpen = people.ShowHint;

        // The recovery refusal bar opens whenever its text is non-empty.
        RecoveryRefusedBar.Message = people.RecoveryRefused;
        RecoveryRefusedBar.IsOpen = people.RecoveryRefused.Length > 0;

        RenderAlerts(people.Alerts);
        RenderSilence(people.Silence);

        NameBlock.Visibility = Visible(people.ShowDisplayName);
        if (people.ShowDisplayName)
        {
            NameDesc.Text = people.DisplayNameDesc;
            // `shownName` is the last name pushed into `NameBox`. The box is overwritten only when
            // the model's name changes, so text the user is typing survives other repaints.
            if (people.DisplayName != shownName)
            {
                shownName = people.DisplayName;
                NameBox.Text = people.DisplayName ?? string.Empty;
            }
            // Save is enabled only when the trimmed box text differs from the stored name. For
            // example, "  abc " against a stored "abc" leaves it disabled.
            NameSave.IsEnabled = NameBox.Text.Trim() != (people.DisplayName ?? string.Empty);
        }
    }

    /// <summary>Switching the reset email to the account's is a credential
    /// change of its own.</summary>
    private void OnRecoverySwitch(object sender, RoutedEventArgs e) =>
        ChangeAfterUnlock(
            () => ActAsync(
                model => model.SwitchRecoveryToAccountAsync(string.Empty, CancellationToken.None),
                track: false),
            CredentialChange.RecoveryEmail);

    private void OnPartnerChange(object sender, RoutedEventArgs e)
    {
        // When the view offers a hint, the hint dialog takes the place of the change flow.
        if (view.People.ShowHint)
        {
            Run(ShowPartnerHintDialogAsync());
            return;
        }
        ChangeAfterUnlock(ShowPartnerDialogAsync, CredentialChange.Partner);
    }

    /// <summary>No invitation right now: show a path that can succeed
    /// instead of repeating Set / Change.</summary>
    private void OnPartnerHint(object sender, RoutedEventArgs e) =>
        Run(ShowPartnerHintDialogAsync());

    /// <summary>The invitation block: its state, what it means, and the
    /// resend and cancel actions.</summary>
    private void RenderInvite(PartnerInviteView? invite)
    {
        // A null invite hides the whole block, and nothing else in it is updated.
        InviteBlock.Visibility = Visible(invite is not null);
        if (invite is null)
        {
            return;
        }
        InviteTitle.Text = invite.Title;
        InviteStateLine.Text = invite.StateLine;
        InviteMeaning.Text = invite.Meaning;
        // The tag text is the change key, so tone and glyph are recomputed only when the text
        // changes. `Replacing` while checking gets the plain tone and the waiting glyph, and
        // `Replacing` otherwise gets Ok. Any state not listed gets gold.
        if (inviteTag.Text != invite.Tag)
        {
            inviteTag.Text = invite.Tag;
            inviteTag.Tone = invite.State switch
            {
                InviteState.Waiting => TagTone.Plain,
                InviteState.Replacing => invite.Checking
                    ? TagTone.Plain
                    : TagTone.Ok,
                InviteState.Sending => TagTone.Plain,
                _ => TagTone.Gold,
            };
            inviteTag.Glyph = invite.State switch
            {
                InviteState.Waiting => "\uE121",
                InviteState.Replacing => invite.Checking ? "\uE121" : "\uE73E",
                InviteState.Sending => null,
                _ => "\uE715",
            };
        }
        InviteResend.Visibility = Visible(invite.ShowResend);
        InviteCancel.Visibility = Visible(invite.ShowCancel);
        // The cancel button is restyled only when its text changes, using the same `Tag` cache as
        // the other buttons.
        if (InviteCancel.Tag as string != invite.CancelText)
        {
            InviteCancel.Tag = invite.CancelText;
            CommitmentParts.Style(InviteCancel, invite.CancelText, Controls.AgButtonKind.Secondary);
        }
        var resendKind = invite.ResendIsPrimary
            ? Controls.AgButtonKind.Primary
            : Controls.AgButtonKind.Quiet;
        // The resend button's `Tag` holds the last applied button kind. On the first render `Tag`
        // is null, which never equals a kind, so the button is styled.
        if (InviteResend.Tag as Controls.AgButtonKind? != resendKind)
        {
            InviteResend.Tag = resendKind;
            CommitmentParts.Style(InviteResend, "Resend link", resendKind, "\uE715");
        }
    }

    private void OnInviteResend(object sender, RoutedEventArgs e) =>
        Run(ActAsync(model => model.ResendPartnerInviteAsync(CancellationToken.None), track: false));

    private void OnInviteCancel(object sender, RoutedEventArgs e) =>
        Run(CancelInviteAfterConfirmAsync());

    /// <summary>Cancel removes the link: the consequence text precedes the
    /// click, and declining costs nothing.</summary>
    private async Task CancelInviteAfterConfirmAsync()
    {
        // The invite is read at click time. If it has gone, or the user declines the confirmation,
        // no model call is made.
        var invite = view.People.Invite;
        if (invite is null || !await Confirm(CommitmentChanges.InviteCancelConfirm(invite)))
        {
            return;
        }
        await ActAsync(model => model.CancelPartnerInviteAsync(CancellationToken.None), track: false);
    }

    /// <summary>The alerts block: the switch, the waiting tag, the declined
    /// note and the optional details switch.</summary>
    private void RenderAlerts(AlertsView alerts)
    {
        // When the alerts block is hidden, the method returns before touching the switches.
        AlertsBlock.Visibility = Visible(alerts.Show);
        if (!alerts.Show)
        {
            return;
        }

        AlertsText.Show(alerts.Label, alerts.Help, Badge("cm-alerts", alerts.Badge), "cm-alerts");
        // The same switch instances are placed in their hosts on every render, so their `Toggled`
        // handlers stay attached.
        AlertsActionHost.Content = alertsSwitch;
        AlertsWaitingHost.Visibility = Visible(alerts.Waiting.Length > 0);
        alertsWaitingTag.Text = alerts.Waiting;
        AlertsDeclined.Text = alerts.Declined;
        AlertsDeclined.Visibility = Visible(alerts.Declined.Length > 0);

        AlertsDetailsRow.Visibility = Visible(alerts.ShowDetails);
        AlertsDetailsActionHost.Content = alertsDetailsSwitch;

        // Setting `IsOn` raises `Toggled`, and `painting` makes both handlers ignore it.
        painting = true;
        alertsSwitch.IsOn = alerts.On;
        alertsDetailsSwitch.IsOn = alerts.Details;
        painting = false;
    }

    private void OnAlertsToggled(object sender, RoutedEventArgs e)
    {
        // A toggle that matches the model's value, or one caused by painting, sends nothing.
        if (painting || alertsSwitch.IsOn == view.People.Alerts.On)
        {
            return;
        }
        Run(SetAlertsAsync(alertsSwitch.IsOn, view.People.Alerts.Details));
    }

    private void OnAlertsDetailsToggled(object sender, RoutedEventArgs e)
    {
        if (painting || alertsDetailsSwitch.IsOn == view.People.Alerts.Details)
        {
            return;
        }
        // Changing details always sends alerts as on, together with the new details value.
        Run(SetAlertsAsync(true, alertsDetailsSwitch.IsOn));
    }

    /// <summary>Awaited before the repaint so an already-delivered toggle
    /// cannot be stomped by acks that landed before it.</summary>
    private async Task SetAlertsAsync(bool on, bool details)
    {
        // The call is tracked, and afterwards both switches are set back to the model's values
        // with `painting` raised. A refused change therefore flips back without sending again.
        await ActAsync(model => model.SetPartnerAlertsAsync(on, details, CancellationToken.None), track: true);
        painting = true;
        alertsSwitch.IsOn = view.People.Alerts.On;
        alertsDetailsSwitch.IsOn = view.People.Alerts.Details;
        painting = false;
    }

    private void RenderSilence(SilenceView silence)
    {
        SilenceText.Show(silence.Label, silence.Help, Badge("cm-silence", silence.Badge), "cm-silence");
        // Exactly one of the silence picker and its tag is visible, chosen by `Enabled`.
        SilenceBox.Visibility = Visible(silence.Enabled);
        SilenceTagHost.Visibility = Visible(!silence.Enabled);
        // The picker's automation name follows the current label text.
        AutomationProperties.SetName(SilenceBox, silence.Label);
        ShowSilence(silence.Days);
    }

    /// <summary>
    /// This returns null when nothing is selected or the selected item's `Tag` is not a `byte`.
    /// </summary>
    private byte? PickedSilence() =>
        SilenceBox.SelectedItem is ComboBoxItem { Tag: byte days } ? days : null;

    /// <summary>Repaints without raising SelectionChanged, so a reply to an
    /// earlier change cannot re-send the stale value nor stomp a newer pick.</summary>
    private void ShowSilence(byte days)
    {
        // The early return avoids a selection change when the picker already shows `days`. If no
        // item carries `days`, the selection becomes null.
        if (PickedSilence() == days)
        {
            return;
        }
        painting = true;
        SilenceBox.SelectedItem = SilenceBox.Items.OfType<ComboBoxItem>()
            .FirstOrDefault(item => (byte)item.Tag! == days);
        painting = false;
    }

    private void OnSilencePicked(object sender, SelectionChangedEventArgs e)
    {
        // A pick is compared with the model's current days, so reselecting the held value sends
        // nothing.
        var days = view.People.Silence.Days;
        if (painting
            || PickedSilence() is not { } picked
            || picked == days)
        {
            return;
        }
        Run(SetSilenceAsync(picked));
    }

    /// <summary>After the reply the picker shows the value the model holds,
    /// so a refused pick is put back.</summary>
    private async Task SetSilenceAsync(byte days)
    {
        // After the tracked call, the picker is reset to whatever the model holds now.
        await ActAsync(model => model.SetSilenceAlertAsync(days, CancellationToken.None), track: true);
        ShowSilence(view.People.Silence.Days);
    }

    /// <summary>
    /// Any edit hides the name error. Save then follows the same trimmed comparison used in
    /// `RenderPeople`.
    /// </summary>
    private void OnNameChanged(object sender, Microsoft.UI.Xaml.Controls.TextChangedEventArgs e)
    {
        NameError.Visibility = Visibility.Collapsed;
        NameSave.IsEnabled = view.People.ShowDisplayName
            && NameBox.Text.Trim() != (view.People.DisplayName ?? string.Empty);
    }

    private void OnNameKey(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        // Enter saves only while Save is enabled, passing the key event through as the routed
        // event args.
        if (e.Key == Windows.System.VirtualKey.Enter && NameSave.IsEnabled)
        {
            OnNameSave(sender, e);
        }
    }
}
