using System;
using System.Threading;
using System.Threading.Tasks;
using TalbeRia.ControlPanel.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace TalbeRia.ControlPanel.Pages;

/// <summary>
/// The commitment page: the seal, the Stand down card, and the confirmation and
/// refusal that go with them.
/// </summary>
public sealed partial class CommitmentPage : PanelPageBase
{
    #region Actions

    /// <summary>
    /// Checks the adult's name in the box and shows what is wrong with it under the box.
    /// </summary>
    private void OnNameSave(object sender, RoutedEventArgs e)
    {
        string? error = CommitmentForms.Name(NameBox.Text);
        NameError.Text = error ?? string.Empty;
        NameError.Visibility = Visible(error is not null);
    }

    #endregion

    #region The seal

    /// <summary>
    /// Paints the seal card: the seal row while open, and while sealed the end time,
    /// the live countdown chip and the facts.
    /// </summary>
    private void RenderUlysses()
    {
        UlyssesCardView card = view.Ulysses;
        UlyssesNote.Text = card.Note;
        SealRow.Visibility = Visible(!card.Sealed);
        UlyssesSealed.Visibility = Visible(card.Sealed);
        sealButton.IsEnabled = card.SealEnabled;
        UlyssesCard.Tags = card.Sealed ? ulyssesTagSealed : ulyssesTagOpen;
        UlyssesCard.IconMuted = !card.Sealed;

        if (card.Sealed)
        {
            // LeftMs counts down from now, so 90000 gives an end time 90 seconds after this paint.
            DateTimeOffset until = DateTimeOffset.UtcNow.AddMilliseconds(card.LeftMs);
            UlyssesWhen.Text = CustomerCopy.CmUlyssesSealedUntil(until);
            UlyssesChip.Content = sealedChip;
            // The formatter reads view.Ulysses.Paused on every tick rather than the captured card,
            // so a pause shows without painting the card again.
            // A paused contract's time does not run, so its chip holds the reported time.
            if (card.Paused) sealedChip.Text = CustomerCopy.CmUlyssesPausedChip(card.LeftMs);
            else sealedChip.Start(until, left => view.Ulysses.Paused
                ? CustomerCopy.CmUlyssesPausedChip(left)
                : CustomerCopy.Left(left));

            // The facts are built only once, the first time the card paints sealed; later paints
            // keep the same rows.
            if (UlyssesFacts.Children.Count == 0)
            {
                CommitmentParts.Facts(UlyssesFacts, card.Facts, true);
            }
        }
        else
        {
            sealedChip.Stop();
        }
    }

    /// <summary>Opens the seal dialog.</summary>
    private void OnSeal(object sender, RoutedEventArgs e)
    {
        Run(ShowUlyssesDialogAsync());
    }

    /// <summary>Opens the seal dialog to make the seal longer.</summary>
    private void OnExtend(object sender, RoutedEventArgs e)
    {
        Run(ShowUlyssesDialogAsync());
    }

    #endregion

    #region Stand down

    /// <summary>
    /// Paints the Stand down card from the view: why, heading, facts, youth note, badge
    /// and the switch. The switch is set while <see cref="painting"/> holds, so its
    /// toggle handler leaves it alone.
    /// </summary>
    private void RenderLockdown()
    {
        LockdownCardView card = view.Lockdown;
        LockdownWhy.Text = card.Why;
        LockdownWhy.Visibility = Visible(card.Why.Length > 0);

        LockdownHeading.Text = card.Heading;
        LockdownHeading.Visibility = Visible(card.Heading.Length > 0);

        LockdownFacts.Visibility = Visible(card.Facts.Count > 0);
        // The facts are rebuilt only when their kind or count changes, for example "True|3" to
        // "False|3".
        string key = $"{card.FactsAreChecks}|{card.Facts.Count}";
        if (card.Facts.Count > 0 && key != lockdownFactsKey)
        {
            lockdownFactsKey = key;
            CommitmentParts.Facts(LockdownFacts, card.Facts, card.FactsAreChecks);
        }

        LockdownYouth.Text = card.YouthNote;
        LockdownYouth.Visibility = Visible(card.YouthNote.Length > 0);

        Badge("cm-lockdown", card.Badge);
        lockdownSwitch.IsEnabled = card.Enabled;
        // Held only around the assignment, so the handler ignores the change this paint makes.
        painting = true;
        if (lockdownSwitch.IsOn != card.On)
        {
            lockdownSwitch.IsOn = card.On;
        }
        painting = false;

        LockdownCard.IconMuted = !card.On;
        LockdownCard.Tags = card.Tag.Length > 0 ? lockdownTag : null;
        LockdownCard.Action = lockdownAction;
    }

    /// <summary>
    /// The Stand down card's switch. ON asks the model straight away; OFF confirms
    /// first, and is refused while the page is frozen.
    /// </summary>
    private void OnLockdownToggled(object sender, RoutedEventArgs e)
    {
        // Setting the switch from code raises this handler too; the painting flag and the match
        // with the model stop that echo from becoming a request.
        if (painting || lockdownSwitch.IsOn == view.Lockdown.On)
        {
            return;
        }

        if (lockdownSwitch.IsOn)
        {
            Run(ActAsync(
                model => model.SetLockdownAsync(true, CancellationToken.None),
                track: true));
            return;
        }

        // While frozen the switch goes back and the refusal says why.
        if (view.Frozen)
        {
            // The switch is put back on before the tip opens, so it never shows off while the
            // change is refused.
            RevertLockdown();
            Refuse(lockdownSwitch);
            return;
        }

        Run(TurnLockdownOffAsync());
    }

    /// <summary>Turns the stand down off after the confirmation.</summary>
    private async Task TurnLockdownOffAsync()
    {
        if (await Confirm(CommitmentChanges.LockdownOffConfirm()))
        {
            await ActAsync(model => model.SetLockdownAsync(false, CancellationToken.None), track: true);
        }

        // Runs whether the dialog was confirmed or cancelled, so the switch always ends on the
        // model's value: back to on after a cancel or a failure.
        RevertLockdown();
    }

    /// <summary>Puts the switch back to the model's face without painting it.</summary>
    private void RevertLockdown()
    {
        painting = true;
        lockdownSwitch.IsOn = view.Lockdown.On;
        painting = false;
    }

    #endregion

    #region The act

    /// <summary>
    /// Shows the confirmation dialog and answers whether its primary button was chosen.
    /// </summary>
    private async Task<bool> Confirm(ConfirmRequest request)
    {
        return await ConfirmDialog.For(this).ConfirmAsync(request) == ConfirmResult.Confirmed;
    }

    /// <summary>
    /// Runs the model's commitment call and takes its verdict. The notice is rendered
    /// afterwards, and a failure leaves a note on the model.
    /// </summary>
    /// <remarks>
    /// <paramref name="track"/> says whether this call owns the page's save indicator.
    /// </remarks>
    private async Task<CommitmentResult> ActAsync(Func<PanelModel, Task<CommitmentResult>> action, bool track = false)
    {
        PanelModel? model = Model;
        if (model is null)
        {
            // With no model, nothing is called and the save indicator is left untouched.
            return CommitmentResult.Nothing;
        }

        // Cleared before the call, so a throw or an early refusal leaves it false.
        noticeApplied = false;
        SaveIndicatorModel save = model.SaveIndicatorFor(PanelPage.Commitment);
        if (track)
        {
            // Only a tracked call starts the indicator, so it is ended below only when tracked.
            save.Begin();
        }

        try
        {
            CommitmentResult result = await action(model);
            noticeApplied = result.Applied;

            if (track)
            {
                if (result.Applied)
                {
                    save.End(SaveOutcome.Success, DateTimeOffset.UtcNow);
                }
                else if (result.UnlockedNotApplied)
                {
                    // Ended as a success and then reset at once, so the indicator does not keep
                    // showing a save that did not apply.
                    save.End(SaveOutcome.Success, DateTimeOffset.UtcNow);
                    save.Reset();
                }
                else
                {
                    save.End(SaveOutcome.Refused(
                        result.Reason, model.Reported), DateTimeOffset.UtcNow);
                }
            }

            RenderNotice();
            return result;
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            if (track)
            {
                save.End(SaveOutcome.Failure(), DateTimeOffset.UtcNow);
            }

            // The exception text is never shown; the note says what happened.
            model.NoteCommitment(
                "That change did not go through. The setting shown is what TalbeRia has now. Try again.");
            return CommitmentResult.Nothing;
        }
    }

    /// <summary>
    /// Opens the refusal tip on the control that was pressed. Brings the control into
    /// view and lays the page out first so the tip has somewhere to point.
    /// </summary>
    private void Refuse(FrameworkElement anchor)
    {
        // Scrolled into view and laid out first so the tip is placed against the control's current
        // position.
        anchor.StartBringIntoView(new BringIntoViewOptions { AnimationDesired = false });
        UpdateLayout();

        bool sealed_ = view.Ulysses.Sealed;
        RefusalTip.Target = anchor;
        // While sealed, the title gives the end time worked out from the time left; otherwise it
        // only says the page is frozen.
        RefusalTip.Title = sealed_
            ? CustomerCopy.CmRefusedUntil(DateTimeOffset.UtcNow.AddMilliseconds(view.Ulysses.LeftMs))
            : "Frozen";
        RefusalTip.Subtitle = CustomerCopy.CmRefusedBody(sealed_);
        RefusalTip.IconSource = new FontIconSource
        {
            Glyph = "\uE72E",
            FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets"),
        };
        RefusalTip.IsOpen = true;
    }
    #endregion
}
