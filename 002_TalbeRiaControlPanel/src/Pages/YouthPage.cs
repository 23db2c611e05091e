/*
 * Renders the Youth Shields page from the model's YouthPage view and runs the changes its buttons
 * and profile cards ask for. Paint shows one of the disconnected, gate or content sections, then
 * syncs the note bars, the armed-profile bars and the profile cards with the view. Bars and cards
 * are cached by ordinal id, so repaints update existing controls instead of replacing them.
 * Profile cards get this page as their IYouthHost, so their changes also go through RunAsync.
 * RunAsync starts the page's save indicator, awaits the change, then on the dispatcher ends or
 * resets the indicator or shows a tip at the control that asked.
 */
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace TalbeRia.ControlPanel.Pages;

/// <summary>Youth Shields.</summary>
public sealed partial class YouthPage : PanelPageBase, IYouthHost
{
    /// <summary>
    /// Cards keyed by profile id; PaintCards adds, drops and reorders from this cache, so a card
    /// lives as long as its id stays in the view.
    /// </summary>
    private readonly Dictionary<string, YouthProfileCard> cards = new(StringComparer.Ordinal);
    /// <summary>
    /// Armed bars keyed by bar id; PaintArmedBars drops bars whose id has gone and retitles the
    /// rest in place.
    /// </summary>
    private readonly Dictionary<string, InfoBar> armedBars = new(StringComparer.Ordinal);
    // A check that only produced the same list again does not rebuild it.
    private string cardOrder = string.Empty;

    public YouthPage()
    {
        InitializeComponent();

        GateFloor.FloorId = "yo-floor-gate";
        EmptyFloor.FloorId = "yo-floor-empty";

        DownIcon.Glyph = "\uE72C";
        DownTitle.Text = "Waiting for the service";
        DownBody.Text = "Your Youth profiles appear here as soon as TalbeRia answers. Nothing about them has changed.";

        GateCard.Title = "Youth profiles need Tier 1 or higher";
        GateCard.Description = "A Youth profile is only as strong as the lock on this Control Panel. At Tier 0 there is no password, so a child could open this page and switch the profile off.";
        GateCard.Glyph = "\uE72E";
        GateIcon.Glyph = "\uE72A";
        GateButtonText.Text = "Open Commitment";

        // Numbered numbers the steps from 1, so these three read as 1., 2., 3.
        GateSteps.Children.Add(Numbered(new[]
        {
            "On the Commitment page, set a master password (Tier 1) or add an accountability partner (Tier 2).",
            "Come back here and create a profile for the child's Windows account.",
            "Describe what the account is for, check the wording, and arm it."
        }));

        GateAboutCard.Title = "What a Youth profile does";
        GateAboutCard.Description = "You write the guardrail in your own words, not a list of approved sites. Whatever is on the child's screen either fits what you described or it gets closed.";
        GateAboutCard.Glyph = "\uE716";

        FirstBar.Title = "Youth comes after setup";
        FirstBar.Message = "It helps to use the shields on your own account for a few days first, so you know what a close looks like before a child sees one.";

        LostOffButton.Content = "Turn off the lock";
        OfferNewButton.Content = "New profile";
        OfferOffButton.Content = "Not for this PC";

        NewIcon.Glyph = NewEmptyIcon.Glyph = "\uE710";
        NewText.Text = NewEmptyText.Text = "New profile";

        EmptyIcon.Glyph = "\uE716";
        EmptyTitle.Text = "No Youth profiles yet";
        EmptyBody.Text = "A profile covers a child's Windows account. You describe what the account is for, and anything that does not fit gets closed.";

        AboutHeader.Text = "How Youth Shields work";
        AboutSummary.Text = "Your words, checked against the screen";
        AboutPoints.Children.Add(Numbered(CustomerCopy.YouthAboutPoints));
    }

    PanelModel? IYouthHost.Model => Model;

    /// <summary>
    /// Each read builds a new prompt for this page through ConfirmDialog.For.
    /// </summary>
    IConfirmPrompt IYouthHost.Confirm => ConfirmDialog.For(this);

    /// <summary>
    /// Dereferences Model directly, so callers read it only after checking that Model is set.
    /// </summary>
    private SaveIndicatorModel Save => Model.SaveIndicatorFor(PanelPage.Youth);

    protected override void Attach(PanelModel model)
    {
        ArgumentNullException.ThrowIfNull(model);
        // Every YouthChanged event repaints the whole page.
        model.YouthChanged += (_, _) => Paint();
    }

    protected override void Render(PanelViews views)
    {
        ArgumentNullException.ThrowIfNull(views);
        Paint();
    }

    void IYouthHost.Run(Func<PanelModel, Task<YouthOutcome>> change, FrameworkElement anchor)
    {
        // Without a model the request is dropped and nothing is shown.
        if (Model is { } model)
        {
            MainWindow.Run(RunAsync(model, change, anchor));
        }
    }

    void IYouthHost.Tip(FrameworkElement anchor, string title, string body) =>
        ShowTip(anchor, title, body);

    /// <summary>
    /// Each line becomes a two-column row: a fixed 20-pixel column for the muted "n." and a star
    /// column for the text, so wrapped text stays aligned past the number. An empty list gives an
    /// empty panel.
    /// </summary>
    private static StackPanel Numbered(IReadOnlyList<string> lines)
    {
        var stack = new StackPanel { Spacing = 6 };
        for (var index = 0; index < lines.Count; index++)
        {
            var our = AgResources.Style("AgBody");
            var row = new Grid { ColumnSpacing = 8 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var number = new TextBlock
            {
                Text = $"{index + 1}.",
                Style = our,
                FontSize = 13,
                LineHeight = 19,
                Foreground = Brushes.Get("AgMutedBrush")
            };

            var text = new TextBlock { Text = lines[index], Style = our, FontSize = 13, LineHeight = 19 };
            // Only the text is moved to column 1; the number stays in the default column 0.
            Grid.SetColumn(text, 1);

            row.Children.Add(number);
            row.Children.Add(text);
            stack.Children.Add(row);
        }
        return stack;
    }

    /// <summary>
    /// Does nothing until a model is attached; Attach and Render both call it.
    /// </summary>
    private void Paint()
    {
        if (Model is not { } model)
        {
            return;
        }

        var view = model.YouthPage;
        YouthParts.Show(DownCard, view.ShowDisconnected);
        YouthParts.Show(GateSection, view.ShowGate);
        YouthParts.Show(ContentSection, view.ShowContent);
        // With content hidden, the content controls keep whatever they showed last.
        if (!view.ShowContent)
        {
            return;
        }

        BrowserNote.Text = view.BrowserNote;
        AlertsBar.Message = view.AlertsNote;
        AlertsBar.Severity = view.AlertsNeedRecovery ? InfoBarSeverity.Warning : InfoBarSeverity.Informational;
        // An empty note closes its bar, so the view hides a bar by sending an empty string.
        AlertsBar.IsOpen = view.AlertsNote.Length > 0;

        FirstBar.IsOpen = view.ShowFirstRun;

        LostBar.Message = view.LostNote;
        LostBar.IsOpen = view.LostNote.Length > 0;
        OfferBar.Message = view.OfferNote;
        OfferBar.IsOpen = view.OfferNote.Length > 0;

        PaintArmedBars(view);

        CountText.Text = view.CountLine.ToUpperInvariant();
        // The count bar and the empty card are never shown together.
        YouthParts.Show(CountBar, !view.ShowEmpty);
        YouthParts.Show(EmptyCard, view.ShowEmpty);

        PaintCards(view);
    }

    private void PaintArmedBars(YouthView view)
    {
        YouthParts.Show(ArmedBars, view.ArmedBars.Count > 0);
        var wanted = view.ArmedBars.Select(bar => bar.Id).ToHashSet(StringComparer.Ordinal);
        // ToList snapshots the keys because the loop removes entries from armedBars.
        foreach (var key in armedBars.Keys.Where(key => !wanted.Contains(key)).ToList())
        {
            ArmedBars.Children.Remove(armedBars[key]);
            armedBars.Remove(key);
        }

        foreach (var bar in view.ArmedBars)
        {
            // A bar is created only once per id, with success severity and no close button; its id
            // doubles as its automation id.
            if (!armedBars.TryGetValue(bar.Id, out var bar_))
            {
                bar_ = new InfoBar
                {
                    Severity = InfoBarSeverity.Success,
                    IsOpen = true,
                    IsClosable = false,
                    IconSource = ShieldMark.CreateIconSource("AgAccentInkBrush", 20, check: false)
                };
                AutomationProperties.SetAutomationId(bar_, bar.Id);
                armedBars[bar.Id] = bar_;
                ArmedBars.Children.Add(bar_);
            }

            // Title and body are refreshed on every paint, for new and existing bars alike.
            bar_.Title = bar.Title;
            bar_.Message = bar.Body;
        }
    }

    private void PaintCards(YouthView view)
    {
        // The signature joins ids with '|', so profiles a and b give "a|b" and compare against
        // cardOrder.
        var order = string.Join('|', view.Profiles.Select(row => row.Id));
        // Cards whose id no longer appears in the view leave both the panel and the cache; ToList
        // lets the loop remove safely.
        foreach (var key in cards.Keys.Where(key => view.Profiles.All(row => row.Id != key)).ToList())
        {
            Cards.Children.Remove(cards[key]);
            cards.Remove(key);
        }

        // New cards get their id and this page as host but are not in Cards.Children yet; the
        // rebuild below adds them.
        foreach (var row in view.Profiles.Where(row => !cards.ContainsKey(row.Id)))
        {
            cards[row.Id] = new YouthProfileCard(row.Id, this);
        }

        // For example, going from [a,b] to [a,c] drops b, creates c, changes "a|b" to "a|c", and
        // the panel is refilled as a, c. The count test also refills when the panel and the cache
        // disagree.
        if (order != this.cardOrder || Cards.Children.Count != cards.Count)
        {
            this.cardOrder = order;
            Cards.Children.Clear();
            foreach (var row in view.Profiles)
            {
                Cards.Children.Add(cards[row.Id]);
            }
        }

        // Each card is given its own row data and the whole view on every paint.
        foreach (var row in view.Profiles)
        {
            cards[row.Id].Apply(row.Card, view);
        }
    }

    // ---------------------------------------------------------------------- //
    // Page actions
    // ---------------------------------------------------------------------- //

    private void OnOpenCommitment(object sender, RoutedEventArgs e) => Model?.Select(PanelPage.Commitment);

    private void OnLostOff(object sender, RoutedEventArgs e)
    {
        if (Model is not { } model)
        {
            return;
        }

        // The lost-lock button is the anchor, so a failure tip points at it.
        MainWindow.Run(RunAsync(model, change => change.TurnOffYouthLockAsync(ConfirmDialog.For(this), CancellationToken.None), LostOffButton));
    }

    private void OnOfferOff(object sender, RoutedEventArgs e)
    {
        if (Model is not { } model)
        {
            return;
        }

        MainWindow.Run(RunAsync(model, change => change.TurnOffYouthOfferAsync(ConfirmDialog.For(this), CancellationToken.None), OfferOffButton));
    }

    private void OnFirstClosed(InfoBar sender, InfoBarClosedEventArgs args)
    {
        // Paint also closes this bar when ShowFirstRun turns false; only the close button records
        // a dismissal in the model.
        if (args.Reason == InfoBarCloseReason.CloseButton)
        {
            Model?.DismissYouthFirstRun();
        }
    }

    /// <summary>Creates a profile, repaints, and puts the cursor in its first box.</summary>
    private async void OnNew(object sender, RoutedEventArgs e)
    {
        if (Model is not { } model)
        {
            return;
        }

        // The indicator is captured before the await so the same one is ended afterwards.
        var save = Save;
        save.Begin();
        string? created = null;
        try
        {
            // created holds the new profile id, which is later used to find its card.
            created = await model.CreateYouthAsync(CancellationToken.None);
        }
        catch (Exception error) when (error is not OutOfMemoryException)
        {
            // Suppressed: the failure shows the service notice instead.
        }

        DispatcherQueue.TryEnqueue(() =>
        {
            // On failure, the indicator shows whatever service notice the model holds at that
            // moment.
            save.End(created is null ? SaveOutcome.Failure(model.Views.Youth.ServiceNotice) : SaveOutcome.Success, DateTimeOffset.UtcNow);
            if (created is not null)
            {
                // Landing one pass later: the card has to exist before it can take the cursor,
                // and it only exists once this repaint has run.
                DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
                {
                    if (cards.TryGetValue(created, out var card))
                    {
                        card.FocusFirstBox();
                    }
                });
            }
        });
    }

    // ---------------------------------------------------------------------- //
    // Confirmations
    // ---------------------------------------------------------------------- //

    private async Task RunAsync(PanelModel model, Func<PanelModel, Task<YouthOutcome>> change, FrameworkElement anchor)
    {
        // The indicator shows busy from here until the dispatcher callback ends or resets it.
        var save = Save;
        save.Begin();

        YouthOutcome outcome;
        try
        {
            // change is whatever the caller supplied, from a page button or a profile card.
            outcome = await change(model);
        }
        catch (Exception error) when (error is not OutOfMemoryException)
        {
            // Every failure except running out of memory becomes the same Failed outcome, so
            // the exception text never reaches the user.
            outcome = new YouthOutcome(YouthOutcomeKind.Failed,
                "That change did not go through. The setting shown is what TalbeRia has now. Try again.");
        }

        // The outcome is handled on the UI thread because it updates the indicator and may open a
        // tip.
        DispatcherQueue.TryEnqueue(() =>
        {
            switch (outcome.Kind)
            {
                case YouthOutcomeKind.Applied:
                    save.End(SaveOutcome.Success, DateTimeOffset.UtcNow);
                    break;
                case YouthOutcomeKind.Cancelled:
                    // Nothing was asked for, so no pill.
                    save.Reset();
                    break;
                // Failed and any other kind land here: the indicator shows the failure and a tip
                // repeats the message at the anchor.
                default:
                    save.End(SaveOutcome.Failure(outcome.Message), DateTimeOffset.UtcNow);
                    ShowTip(anchor, "Not saved", outcome.Message);
                    break;
            }
        });
    }

    private void ShowTip(FrameworkElement anchor, string title, string body)
    {
        // Light dismiss lets a click elsewhere close the tip, which opens below the anchor.
        var tip = new TeachingTip
        {
            Title = title,
            Subtitle = body,
            Target = anchor,
            IsLightDismissEnabled = true,
            PreferredPlacement = TeachingTipPlacementMode.Bottom,
            IconSource = new FontIconSource
            {
                Glyph = "\uE946",
                FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets")
            }
        };
        AutomationProperties.SetAutomationId(tip, "yo-tip");
        // Each tip removes itself from TipHost when closed, so repeated failures do not pile up
        // controls.
        tip.Closed += (_, _) => TipHost.Children.Remove(tip);
        // The tip is put into the tree before IsOpen is set.
        TipHost.Children.Add(tip);
        tip.IsOpen = true;
    }
}
