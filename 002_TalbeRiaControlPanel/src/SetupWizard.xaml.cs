/*
 * Renders the first-run setup wizard from the WizardView that PanelModel publishes, and sends the
 * user's edits back to that model. Attach loads any saved progress so the model can resume the
 * wizard, subscribes to Published, and paints once. Each Render repaints the step panels, choices,
 * errors, sign-in panel and rail while the painting flag is set, so change events raised by that
 * repaint are not sent back to the model. After painting, Render saves progress while the wizard
 * shows, moves focus to the step title when the step changes, and moves focus to the first error
 * field when the view's FocusSerial changes. The Commitment and Distraction controls are built in
 * code once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Themes;
using static TalbeRia.ControlPanel.Controls.AgResources;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The first-run wizard: its rail step list, welcome ideas, and the bindings to
/// the wizard's Commitment and Distraction sections.
/// </summary>
public sealed partial class SetupWizard : UserControl
{
    // The bindings to the Commitment and Distraction sections inside the wizard.
    private TalbeRia.ControlPanel.Controls.SegmentedChoice? wizardModes;
    private TalbeRia.ControlPanel.Controls.SegmentedChoice? howCards;
    private ComboBox delayBox = null!;
    private StackPanel lockedBoxes = null!;
    private TimePicker lockedStart = null!;
    private TimePicker lockedEnd = null!;
    private TextBlock howError = null!;
    private InfoBar lockedNow = null!;
    /// <summary>
    /// Labels of the how cards last built, joined with '|'. It starts empty and is compared on each
    /// paint to decide whether the cards must be rebuilt.
    /// </summary>
    private string shownHowCards = string.Empty;
    /// <summary>
    /// Seven day chips indexed 0 to 6, in the same order as CustomerCopy's day names and the
    /// Locked.Days array they are synced with.
    /// </summary>
    private readonly ToggleButton[] lockedDays = new ToggleButton[7];
    private TextBlock howTitle = null!;
    private TextBlock lockedZone = null!;

    /// <summary>
    /// Null until Attach, so every input handler reaches the model through a null check.
    /// </summary>
    private PanelModel? model;
    /// <summary>
    /// Optional progress store. When it is null, KeepProgress saves nothing.
    /// </summary>
    private IWizardProgressStore? store;
    /// <summary>
    /// The progress last written to the store, kept so an unchanged value isn't saved again on
    /// every publish.
    /// </summary>
    private WizardProgress? stored;
    /// <summary>
    /// The step whose title last got focus. It starts at 0, so the first shown step (1 or higher)
    /// always counts as a change.
    /// </summary>
    private int shownStep;
    /// <summary>
    /// The last FocusSerial acted on, so each focus request from the model is handled once.
    /// </summary>
    private int focusSerial;
    /// <summary>
    /// True only while Render writes view values into controls. Handlers check it so a programmatic
    /// IsChecked, Text or Time change is not echoed to the model.
    /// </summary>
    private bool painting;
    /// <summary>
    /// Set once the store has been cleared after the wizard closed, so Clear runs only once until
    /// the wizard shows again.
    /// </summary>
    private bool cleared;

    private readonly TalbeRia.ControlPanel.Controls.Card coolCard = new TalbeRia.ControlPanel.Controls.Card();
    private readonly ToggleSwitch coolSwitch = new ToggleSwitch();
    private readonly CoolOffSentence coolSentence = new CoolOffSentence("wz-cool");
    private readonly TextBlock coolWhy = new TextBlock
    {
        Style = AgResources.Style("AgHelp"),
        TextWrapping = TextWrapping.Wrap,
        Text = "A site or app that keeps getting closed is one that keeps pulling you back. A pause breaks that run, so the next choice is made with a clear head.",
    };
    private readonly TextBlock coolOff = new TextBlock { Style = AgResources.Style("AgHelp"), TextWrapping = TextWrapping.Wrap };
    private readonly HyperlinkButton coolRecommended = new HyperlinkButton
    {
        Style = AgResources.Style("AgQuietLinkStyle"),
        HorizontalAlignment = HorizontalAlignment.Left,
    };
    private readonly TalbeRia.ControlPanel.Controls.Card revealCard = new TalbeRia.ControlPanel.Controls.Card();
    private readonly ToggleSwitch revealSwitch = new ToggleSwitch();
    private readonly TextBlock revealOff = new TextBlock { Style = AgResources.Style("AgHelp"), TextWrapping = TextWrapping.Wrap };
    private readonly List<StepItem> steps = new List<StepItem>();
    private WizardView view = new WizardView();
    private readonly DistractionSection section = new DistractionSection(DistractionIds.Setup);
    private readonly SignInPanel signInPanel = new SignInPanel(true);

    /// <summary>
    /// InitializeComponent must run before the Build methods, because they fill elements named in
    /// markup such as StepList, WelcomeIdeas, ModeHost, HowBlock and Step2. Nothing is painted
    /// until Attach supplies a model.
    /// </summary>
    public SetupWizard()
    {
        InitializeComponent();
        DoneMark.Data = BrandMark.CreateGeometry();
        BuildRail();
        BuildDistraction();
        BuildWelcomeIdeas();
        BuildCommitmentChoices();
        Step2.Children.Add(signInPanel);
    }

    /// <summary>
    /// Uses the default progress file as the store.
    /// </summary>
    public void Attach(PanelModel panel)
    {
        Attach(panel, WizardProgressFile.Default());
    }

    /// <summary>
    /// A null store turns off saving and resuming. Saved progress is handed to the model before the
    /// first Render, so that first paint already shows the resumed step.
    /// </summary>
    internal void Attach(PanelModel panel, IWizardProgressStore? progress)
    {
        model = panel ?? throw new ArgumentNullException(nameof(panel));
        section.Attach(model);
        signInPanel.Attach(model);
        store = progress;
        var saved = store?.Load();
        if (saved is not null)
        {
            model.ResumeWizard(saved);
        }
        // Every later publish repaints from the new wizard view. The handler is added on each call
        // to Attach.
        model.Published += (_, views) => Render(views.Wizard);
        Render(model.Views.Wizard);
    }

    /// <summary>
    /// DataContext is set for the markup bindings. The try/finally makes sure painting is reset
    /// even if a paint step throws. Without that reset, every later user edit would be ignored.
    /// </summary>
    private void Render(WizardView next)
    {
        view = next;
        DataContext = next;
        painting = true;
        try
        {
            PaintFrame(next);
            PaintChoices(next);
            PaintErrors(next);
            signInPanel.Visibility = next.ShowStep2 ? Visibility.Visible : Visibility.Collapsed;
            var panel = model;
            if (panel is not null)
            {
                signInPanel.Show(panel.Views.SignIn);
            }
            PaintRail(next);
            // When the wizard is hidden, both password boxes are emptied. The PasswordChanged
            // events this raises reach Typed while painting is still true, so they are ignored.
            if (!next.ShowWizard)
            {
                PasswordBox.Password = string.Empty;
                PasswordAgainBox.Password = string.Empty;
            }
        }
        finally
        {
            painting = false;
        }

        // Runs after painting, so the store sees the model's progress as it is for this view.
        KeepProgress(next);

        // On a new step the scroller jumps to the top without animation. Title focus is queued on
        // the dispatcher, so it runs after this render has finished.
        if (next.ShowWizard && next.Step != shownStep)
        {
            shownStep = next.Step;
            Scroll.ChangeView(null, 0d, null, true);
            DispatcherQueue.TryEnqueue(() => TitleHost.Focus(FocusState.Programmatic));
        }

        // The model raises FocusSerial to ask for focus on the first error. Focus is set first. A
        // second, low-priority dispatch then updates layout and scrolls the error into view
        // without animation, placing it toward the lower part of the viewport (ratio 0.8).
        if (next.FocusSerial != focusSerial)
        {
            focusSerial = next.FocusSerial;
            if (next.Errors.First is WizardField first)
            {
                DispatcherQueue.TryEnqueue(() =>
                {
                    FocusOf(first)?.Focus(FocusState.Programmatic);
                    DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, () =>
                    {
                        Scroll.UpdateLayout();
                        ErrorOf(first).StartBringIntoView(new BringIntoViewOptions
                        {
                            AnimationDesired = false,
                            VerticalAlignmentRatio = 0.8,
                        });
                    });
                });
            }
        }
    }

    /// <summary>
    /// Writes every choice control from the view. Text boxes, tier radios and switches are written
    /// only when they differ, which keeps carets in place and avoids raising change events.
    /// </summary>
    private void PaintChoices(WizardView next)
    {
        // The shield text is fixed and is shown again on every render.
        PornText.Show(
            "Pornography Shield",
            "Closes explicit sexual content the moment it is recognized, in every browser and every app.",
            null,
            "wz-porn");
        EarlyRow.IsOn = next.EarlyIntent;
        EarlyGraceRow.IsOn = next.EarlyIntentGrace;
        // The grace row and its divider share one visibility, so they appear and disappear
        // together.
        var graceShown = next.ShowEarlyIntentGrace ? Visibility.Visible : Visibility.Collapsed;
        EarlyGraceRow.Visibility = graceShown;
        EarlyGraceDivider.Visibility = graceShown;
        section.Show(next.Way);
        PaintCool(next);
        PaintReveal(next);
        RedactRow.IsOn = next.Redact;
        // At most one tile is marked chosen: the one whose index equals Tier. A Tier outside 0 to
        // 2 leaves all three unmarked.
        PaintTier(Tier0, Tier0Tile, next.Tier == 0);
        PaintTier(Tier1, Tier1Tile, next.Tier == 1);
        PaintTier(Tier2, Tier2Tile, next.Tier == 2);
        PaintCommitmentChoices(next);
        Put(PartnerNameBox, next.PartnerName);
        Put(PartnerEmailBox, next.PartnerEmail);
        Put(DisplayNameBox, next.DisplayName);
    }

    /// <summary>
    /// The markup's panels are not in the view's step order: Step3 holds the partner, Step4 the
    /// commitment, Step5 distraction and Step6 the shields. Each panel shows for the step whose
    /// content it holds, so a refused step's error shows on the panel that holds its field.
    /// </summary>
    private void PaintFrame(WizardView next)
    {
        Step1.Visibility = Visible(next.ShowStep1);
        Step2.Visibility = Visible(next.ShowStep2);
        Step6.Visibility = Visible(next.ShowStep3);
        Step5.Visibility = Visible(next.ShowStep4);
        Step4.Visibility = Visible(next.ShowStep5);
        Step3.Visibility = Visible(next.ShowStep6);
        Step7.Visibility = Visible(next.ShowStep7);
        BackButton.Visibility = Visible(next.ShowBack);
        NextButton.IsEnabled = next.CanProceed;
        // A finish the service refuses stays on step 7 and says why here.
        AlertBar.Message = next.Alert;
        AlertBar.IsOpen = next.HasAlert;
        DownBar.IsOpen = next.ServiceDown;
        DownBar.Visibility = Visible(next.ServiceDown);
        VersionText.Text = next.VersionLine;
        Tier0Note.Visibility = Visible(next.ShowTier0Note);
        PasswordKept.Message = next.PasswordKeptBody;
        PasswordKept.IsOpen = next.ShowPasswordKept;
        PasswordKept.Visibility = Visible(next.ShowPasswordKept);
        PasswordSection.Visibility = Visible(next.AsksPassword);
        DisplayNameBlock.Visibility = Visible(next.AsksDisplayName);
        SumPartnerRow.Visibility = Visible(next.ShowSumPartner);
        SumRecoveryRow.Visibility = Visible(next.ShowSumRecovery);
    }

    private static Visibility Visible(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Each field's message comes straight from the view's errors on every render, so an error
    /// clears when the view no longer carries it.
    /// </summary>
    private void PaintErrors(WizardView next)
    {
        PasswordError.Message = next.Errors.Password;
        PasswordAgainError.Message = next.Errors.PasswordAgain;
        PartnerNameError.Message = next.Errors.PartnerName;
        PartnerEmailError.Message = next.Errors.PartnerEmail;
        DisplayNameError.Message = next.Errors.DisplayName;
    }

    /// <summary>
    /// While the wizard shows, the model's Progress is saved whenever it differs from the last
    /// save. After the wizard is hidden, the store is cleared only once a report exists and says
    /// FirstRun is false. For example, a closed wizard with no report yet keeps its file until a
    /// later publish brings a report with FirstRun false.
    /// </summary>
    private void KeepProgress(WizardView next)
    {
        if (store is null || model is null)
        {
            return;
        }

        if (next.ShowWizard)
        {
            // Showing the wizard again re-arms the clear for its next exit.
            cleared = false;
            var progress = model.Progress;
            if (progress != stored)
            {
                stored = progress;
                store.Save(progress);
            }
        }
        else if (!cleared)
        {
            var reported = model.Reported;
            if (reported is not null && !reported.FirstRun)
            {
                cleared = true;
                stored = null;
                store.Clear();
            }
        }
    }

    /// <summary>
    /// Any field not listed, including DisplayName, maps to the display name box.
    /// </summary>
    private FrameworkElement FocusOf(WizardField field) => field switch
    {
        WizardField.Password => PasswordBox,
        WizardField.PasswordAgain => PasswordAgainBox,
        WizardField.PartnerName => PartnerNameBox,
        WizardField.PartnerEmail => PartnerEmailBox,
        _ => DisplayNameBox,
    };

    /// <summary>
    /// Uses the same mapping as FocusOf, so focus and scrolling land on the same field.
    /// </summary>
    private FieldError ErrorOf(WizardField field) => field switch
    {
        WizardField.Password => PasswordError,
        WizardField.PasswordAgain => PasswordAgainError,
        WizardField.PartnerName => PartnerNameError,
        WizardField.PartnerEmail => PartnerEmailError,
        _ => DisplayNameError,
    };

    /// <summary>
    /// Writes only when the text differs, so the caret is not reset and TextChanged is not raised
    /// for an unchanged value.
    /// </summary>
    private static void Put(TextBox box, string text)
    {
        if (box.Text != text)
        {
            box.Text = text;
        }
    }

    /// <summary>
    /// IsChecked is assigned only on a change, so a repaint does not raise Checked. The fill is
    /// painted as not hovered, so a tile under the pointer shows its hover again only when the
    /// pointer re-enters it.
    /// </summary>
    private static void PaintTier(RadioButton choice, Border tile, bool chosen)
    {
        if (choice.IsChecked != chosen)
        {
            choice.IsChecked = chosen;
        }
        tile.Background = Brushes.Get(TileFill(chosen, false));
        tile.BorderBrush = Brushes.Get(chosen ? "AgAccentFillBrush" : "AgLineBrush");
    }

    /// <summary>
    /// Chosen wins over hover. For example, (true, true) returns the accent wash, (false, true) the
    /// hover brush, and (false, false) the card brush.
    /// </summary>
    private static string TileFill(bool chosen, bool hovered)
    {
        if (chosen)
        {
            return "AgAccentWashBrush";
        }
        return hovered ? "AgHoverBrush" : "AgCardBrush";
    }

    /// <summary>
    /// A tier tile is a Border whose direct child is its RadioButton. Any other sender gives null.
    /// </summary>
    private static RadioButton? ChoiceIn(object sender) => (sender as Border)?.Child as RadioButton;

    /// <summary>
    /// Tapping anywhere on the tile checks its radio. That raises Checked, and OnTierChecked then
    /// passes the tier to the model. Disabled or already-checked choices are left alone.
    /// </summary>
    private void OnTierTileTapped(object sender, TappedRoutedEventArgs e)
    {
        var choice = ChoiceIn(sender);
        if (choice is not null && choice.IsEnabled && choice.IsChecked != true)
        {
            choice.IsChecked = true;
            choice.Focus(FocusState.Pointer);
        }
    }

    /// <summary>
    /// The hover fill follows the radio's current checked state, so a chosen tile keeps its accent
    /// wash under the pointer.
    /// </summary>
    private void OnTierTileEnter(object sender, PointerRoutedEventArgs e)
    {
        if (sender is Border tile && ChoiceIn(sender) is RadioButton choice)
        {
            tile.Background = Brushes.Get(TileFill(choice.IsChecked == true, true));
        }
    }

    private void OnTierTileExit(object sender, PointerRoutedEventArgs e)
    {
        if (sender is Border tile && ChoiceIn(sender) is RadioButton choice)
        {
            tile.Background = Brushes.Get(TileFill(choice.IsChecked == true, false));
        }
    }

    /// <summary>
    /// Adds one rail row per entry in CustomerCopy.WizardSteps, numbered from 1 in list order.
    /// </summary>
    private void BuildRail()
    {
        StepList.SetValue(AutomationProperties.NameProperty, "Setup steps");
        for (var number = 1; number <= CustomerCopy.WizardSteps.Length; number++)
        {
            var step = new StepItem(number, CustomerCopy.WizardSteps[number - 1]);
            steps.Add(step);
            StepList.Children.Add(step.Row);
        }
    }

    /// <summary>
    /// InSteps decides whether a step belongs to the current tier, and StepNumber gives the number
    /// it shows, so visible steps are renumbered per tier. States come from the fixed position:
    /// with Step 3, rows 1 and 2 are Done, row 3 is Current and the rest are Ahead.
    /// </summary>
    private void PaintRail(WizardView next)
    {
        foreach (var step in steps)
        {
            step.Show(WizardRules.InSteps(step.Number, next.Tier), WizardRules.StepNumber(step.Number, next.Tier));
            step.Paint(step.Number < next.Step
                ? StepState.Done
                : step.Number == next.Step ? StepState.Current : StepState.Ahead);
        }
    }

    /// <summary>
    /// The returned task is not awaited. The click handler returns at once and the model's next
    /// publish repaints the wizard.
    /// </summary>
    private void OnNext(object sender, RoutedEventArgs e)
    {
        model?.WizardNextAsync(CancellationToken.None);
    }

    private void OnBack(object sender, RoutedEventArgs e)
    {
        model?.WizardBack();
    }

    /// <summary>
    /// Enter in a wizard field acts like Next. Marking it handled stops further processing of the
    /// key.
    /// </summary>
    private void OnFieldKey(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VirtualKey.Enter)
        {
            e.Handled = true;
            model?.WizardNextAsync(CancellationToken.None);
        }
    }

    private void OnEarly(object? sender, bool on)
    {
        model?.SetWizardSwitch(WizardSwitch.EarlyIntent, on);
    }

    private void OnEarlyGrace(object? sender, bool on)
    {
        model?.SetWizardSwitch(WizardSwitch.EarlyIntentGrace, on);
    }

    private void OnRedact(object? sender, bool on)
    {
        model?.SetWizardSwitch(WizardSwitch.Redact, on);
    }

    /// <summary>
    /// A radio's Tag holds its tier number as text. Checks raised by painting, and a tier equal to
    /// the one shown, are not sent.
    /// </summary>
    private void OnTierChecked(object sender, RoutedEventArgs e)
    {
        if (painting)
        {
            return;
        }
        if (sender is RadioButton choice && choice.Tag is string text
            && int.TryParse(text, out var tier) && tier != view.Tier)
        {
            model?.ChooseWizardTier(tier);
        }
    }

    private void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        Typed(WizardField.Password, PasswordBox.Password);
    }

    private void OnPasswordAgainChanged(object sender, RoutedEventArgs e)
    {
        Typed(WizardField.PasswordAgain, PasswordAgainBox.Password);
    }

    private void OnPartnerNameChanged(object sender, TextChangedEventArgs e)
    {
        Typed(WizardField.PartnerName, PartnerNameBox.Text);
    }

    private void OnPartnerEmailChanged(object sender, TextChangedEventArgs e)
    {
        Typed(WizardField.PartnerEmail, PartnerEmailBox.Text);
    }

    private void OnDisplayNameChanged(object sender, TextChangedEventArgs e)
    {
        Typed(WizardField.DisplayName, DisplayNameBox.Text);
    }

    /// <summary>
    /// Single gate for all text and password edits. Writes made by Render arrive here while
    /// painting is true and are dropped.
    /// </summary>
    private void Typed(WizardField field, string text)
    {
        if (!painting)
        {
            model?.SetWizardText(field, text);
        }
    }

    /// <summary>
    /// Each idea becomes a two-column row: an auto-width icon and a star-width text stack. The
    /// row's automation name joins the title and the line, so it is read as one item.
    /// </summary>
    private void BuildWelcomeIdeas()
    {
        (string Glyph, string Ink, string Name, string Line)[] ideas =
        [
            ("\uEA18", "AgAccentInkBrush", "Shields",
                "Closes what you said you don't want, the moment it's on screen. Every browser, every app."),
            ("\uE72E", "AgAccentInkBrush", "Commitment",
                "You decide now how hard it is to undo later: a password, a wait, or locked hours. Raising protection always applies at once."),
            ("\uE716", "AgAccentInkBrush", "Accountability",
                "Bring in someone you trust. They can hold the key, or simply stay informed."),
            ("\uE7C1", "AgGoldInkBrush", "Ulysses Contract",
                "Ulysses had himself tied to the mast to sail past the sirens. Seal a stretch of time and nothing loosens early."),
        ];

        foreach (var (glyph, ink, name, line) in ideas)
        {
            var icon = Icon(glyph, 20, ink);
            icon.VerticalAlignment = VerticalAlignment.Top;

            var text = new StackPanel { Spacing = 2 };
            text.Children.Add(new TextBlock { Text = name, Style = AgResources.Style("AgLabel") });
            text.Children.Add(new TextBlock
            {
                Text = line,
                Style = AgResources.Style("AgHelp"),
                TextWrapping = TextWrapping.Wrap,
            });
            Grid.SetColumn(text, 1);

            var row = new Grid { ColumnSpacing = 12 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.Children.Add(icon);
            row.Children.Add(text);
            AutomationProperties.SetName(row, name + ". " + line);
            WelcomeIdeas.Children.Add(row);
        }
    }

    /// <summary>
    /// Mode cards use the values "informed" and "key". Any value other than "informed" maps back to
    /// Key.
    /// </summary>
    private void BuildCommitmentChoices()
    {
        // Cards come from ModeView.CardsFor(PartnerMode.Key), and each card's mode becomes the
        // string value "informed" or "key" used by the segmented control.
        wizardModes = new TalbeRia.ControlPanel.Controls.SegmentedChoice(
            "wz-tier2-mode",
            "How your partner is involved",
            ModeView.CardsFor(PartnerMode.Key)
                .Select(card => (card.Mode == PartnerMode.Informed ? "informed" : "key", card.Title, card.Line))
                .ToArray());
        // The reverse of the mapping above. Any value other than "informed" chooses Key.
        wizardModes.Chosen += (_, value) => model?.ChooseWizardMode(
            value == "informed" ? PartnerMode.Informed : PartnerMode.Key);
        ModeHost.Content = wizardModes;

        howTitle = new TextBlock { Style = AgResources.Style("AgLabel"), FontSize = 16, LineHeight = 22 };
        AutomationProperties.SetHeadingLevel(howTitle, Microsoft.UI.Xaml.Automation.Peers.AutomationHeadingLevel.Level2);
        AutomationProperties.SetAutomationId(howTitle, "wz-how-title");
        HowBlock.Children.Add(howTitle);

        delayBox = new ComboBox { Header = "Commitment delay", MinWidth = 200 };
        AutomationProperties.SetAutomationId(delayBox, "wz-how-delay");
        // Each item's Tag holds the option's minutes. The selection handler only acts on a ulong
        // Tag.
        foreach (var option in WizardView.DelayOptions)
        {
            delayBox.Items.Add(new ComboBoxItem { Content = option.Text, Tag = option.Minutes });
        }
        delayBox.SelectionChanged += (_, _) =>
        {
            if (!painting && delayBox.SelectedItem is ComboBoxItem chosen && chosen.Tag is ulong minutes)
            {
                model?.SetWizardDelay(minutes);
            }
        };

        var days = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        AutomationProperties.SetName(days, "Days");
        // Each chip click sends the whole schedule again, not just the day that changed.
        for (var day = 0; day < 7; day++)
        {
            var chip = new ToggleButton
            {
                Content = CustomerCopy.SchDayShort[day],
                MinWidth = 44,
            };
            AutomationProperties.SetAutomationId(chip, $"wz-how-day-{day}");
            AutomationProperties.SetName(chip, CustomerCopy.SchDayLong[day]);
            chip.Click += (_, _) => SendLocked();
            lockedDays[day] = chip;
            days.Children.Add(chip);
        }

        // A minute increment of 1 lets any minute be picked, so the picker times match the view's
        // StartMinute and EndMinute when they are synced back.
        lockedStart = new TimePicker { Header = "Start time", MinuteIncrement = 1 };
        lockedEnd = new TimePicker { Header = "End time", MinuteIncrement = 1 };
        AutomationProperties.SetAutomationId(lockedStart, "wz-how-start");
        AutomationProperties.SetAutomationId(lockedEnd, "wz-how-end");
        lockedStart.SelectedTimeChanged += (_, _) => SendLocked();
        lockedEnd.SelectedTimeChanged += (_, _) => SendLocked();
        // Start and end sit in two equal star columns, side by side.
        Grid.SetColumn(lockedEnd, 1);
        var hours = new Grid { ColumnSpacing = 12 };
        hours.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        hours.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        hours.Children.Add(lockedStart);
        hours.Children.Add(lockedEnd);

        howError = new TextBlock
        {
            Style = AgResources.Style("AgHelp"),
            Foreground = Brushes.Get("AgDangerInkBrush"),
            TextWrapping = TextWrapping.Wrap,
        };
        AutomationProperties.SetAutomationId(howError, "wz-how-error");
        // Assertive, so the schedule error is announced as soon as it changes. The locked-now bar
        // below is polite.
        AutomationProperties.SetLiveSetting(howError, Microsoft.UI.Xaml.Automation.Peers.AutomationLiveSetting.Assertive);

        lockedZone = new TextBlock { Style = AgResources.Style("AgHelp"), TextWrapping = TextWrapping.Wrap };
        lockedNow = new InfoBar
        {
            Severity = InfoBarSeverity.Warning,
            IsOpen = false,
            IsClosable = false,
            Visibility = Visibility.Collapsed,
            IconSource = new FontIconSource { Glyph = "\uE72E", FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets") },
        };
        AutomationProperties.SetAutomationId(lockedNow, "wz-locked-now");
        AutomationProperties.SetLiveSetting(lockedNow, Microsoft.UI.Xaml.Automation.Peers.AutomationLiveSetting.Polite);

        // The schedule block stays collapsed until the view's How is Locked.
        lockedBoxes = new StackPanel
        {
            Spacing = 10,
            Visibility = Visibility.Collapsed,
            Children =
            {
                lockedNow,
                new TextBlock { Text = "Days", Style = AgResources.Style("AgLabel") },
                days,
                hours,
                lockedZone,
                howError,
            },
        };

        // The delay box stays collapsed until the view's How is Wait. It is added after the title,
        // so the how cards are later inserted between the two.
        delayBox.Visibility = Visibility.Collapsed;
        HowBlock.Children.Add(delayBox);
        HowBlock.Children.Add(lockedBoxes);
    }

    /// <summary>
    /// Builds a copy of the view's Locked value with `with`, keeping its other members and
    /// replacing days, start and end. Times become minutes since midnight, so 21:30 sends 1290.
    /// Nothing is sent while painting or before both pickers exist.
    /// </summary>
    private void SendLocked()
    {
        if (painting || lockedStart is null || lockedEnd is null)
        {
            return;
        }

        model?.SetWizardLocked(view.Locked with
        {
            Days = lockedDays.Select(button => button.IsChecked == true).ToArray(),
            StartMinute = (int)lockedStart.Time.TotalMinutes,
            EndMinute = (int)lockedEnd.Time.TotalMinutes,
        });
    }

    /// <summary>
    /// Returns early when the mode control hasn't been built. The how cards and the delay or
    /// schedule inputs are painted only when ShowHow is true.
    /// </summary>
    private void PaintCommitmentChoices(WizardView next)
    {
        if (wizardModes is null)
        {
            return;
        }
        ModeHost.Visibility = next.ShowModeCards ? Visibility.Visible : Visibility.Collapsed;
        // The mode is written on every paint, mapped to the same two strings the cards were built
        // with.
        wizardModes.Value = next.PartnerMode == PartnerMode.Informed ? "informed" : "key";

        HowBlock.Visibility = next.ShowHow ? Visibility.Visible : Visibility.Collapsed;
        if (!next.ShowHow)
        {
            return;
        }

        howTitle.Text = next.HowTitle;
        // The cards are rebuilt only when the list of card ids changes. For example, "a|b" to
        // "a|b|c" replaces the control, while a change of title or text alone keeps it.
        var styleKey = string.Join('|', next.HowCards.Select(card => card.Label));
        // The old control is removed before a new one is made, so only one set of how cards is
        // ever in HowBlock.
        if (styleKey != shownHowCards)
        {
            shownHowCards = styleKey;
            if (howCards is not null)
            {
                HowBlock.Children.Remove(howCards);
            }
            howCards = new TalbeRia.ControlPanel.Controls.SegmentedChoice(
                "wz-how",
                "How you stay committed",
                next.HowCards.Select(card => (Value(card.How), card.Plain, card.Series)).ToArray());
            // Card values are lowercase enum names, so a case-insensitive parse maps them back to
            // WizardHow.
            howCards.Chosen += (_, value) => model?.ChooseWizardHow(Enum.Parse<WizardHow>(value, ignoreCase: true));
            // Index 1 places the cards right after the title and ahead of the delay box and
            // schedule block.
            HowBlock.Children.Insert(1, howCards);
        }

        // Set on every paint, including right after a rebuild. At most one of the delay box and
        // the schedule block is visible.
        howCards!.Value = Value(next.How);
        delayBox.Visibility = next.How == WizardHow.Wait ? Visibility.Visible : Visibility.Collapsed;
        lockedBoxes.Visibility = next.How == WizardHow.Locked ? Visibility.Visible : Visibility.Collapsed;
        if (next.How == WizardHow.Wait)
        {
            // Finds the item whose Tag equals DelayMinutes. If none matches, the result is null
            // and the selection is cleared.
            var option = delayBox.Items.OfType<ComboBoxItem>().FirstOrDefault(option => (ulong?)option.Tag == next.DelayMinutes);
            if (!Equals(delayBox.SelectedItem, option))
            {
                delayBox.SelectedItem = option;
            }
        }
        else if (next.How == WizardHow.Locked)
        {
            // Each chip is written only when it differs from Locked.Days, and the view's array is
            // read by index 0 to 6.
            for (var day = 0; day < 7; day++)
            {
                if (lockedDays[day].IsChecked != next.Locked.Days[day])
                {
                    lockedDays[day].IsChecked = next.Locked.Days[day];
                }
            }
            // Minutes since midnight become picker times, so 1290 shows as 21:30. Each picker is
            // written only on a change, which avoids extra time-changed events.
            var start = TimeSpan.FromMinutes(next.Locked.StartMinute);
            var end = TimeSpan.FromMinutes(next.Locked.EndMinute);
            if (lockedStart.Time != start)
            {
                lockedStart.Time = start;
            }
            if (lockedEnd.Time != end)
            {
                lockedEnd.Time = end;
            }
            lockedZone.Text = next.LockedZone;
            howError.Text = next.HowError;
            // The error line and the locked-now bar are shown only when their text is non-empty.
            howError.Visibility = next.HowError.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            lockedNow.Message = next.LockedNow;
            lockedNow.IsOpen = next.LockedNow.Length > 0;
            lockedNow.Visibility = next.LockedNow.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Lowercase enum name, so WizardHow.Locked gives "locked". This is the value format the how
    /// cards are built and parsed with.
    /// </summary>
    private static string Value(WizardHow how) => how.ToString().ToLowerInvariant();

    /// <summary>
    /// Builds the Cool Off and Safe Reveal cards once and puts the distraction section in its host.
    /// Section events are forwarded to the model.
    /// </summary>
    private void BuildDistraction()
    {
        coolCard.CardId = "wz-cool";
        coolCard.Glyph = "\uE916";
        coolCard.Title = "Cool Off";
        coolCard.Description = "Blocks a site or app for a while after repeated Pornography or Early Intent closes on it.";
        coolCard.Tags = new TalbeRia.ControlPanel.Controls.Tag("Recommended", TagTone.Plain, null, "wz-cool-tag");
        coolSwitch.MinWidth = 0;
        coolSwitch.VerticalAlignment = VerticalAlignment.Center;
        coolSwitch.OnContent = "On";
        coolSwitch.OffContent = "Off";
        AutomationProperties.SetAutomationId(coolSwitch, "wz-cool-on");
        AutomationProperties.SetName(coolSwitch, "Cool Off");
        coolSwitch.Toggled += OnCoolToggled;
        coolCard.Action = coolSwitch;
        AutomationProperties.SetAutomationId(coolWhy, "wz-cool-why");
        AutomationProperties.SetAutomationId(coolOff, "wz-cool-off");
        AutomationProperties.SetAutomationId(coolSentence, "wz-cool-sentence");
        AutomationProperties.SetAutomationId(coolRecommended, "wz-cool-rec");
        coolRecommended.Click += OnCoolRecommended;
        coolSentence.Changed += OnCoolNumber;
        coolCard.Rows.Add(coolWhy);
        coolCard.Rows.Add(coolSentence);
        coolCard.Rows.Add(coolOff);
        coolCard.Rows.Add(coolRecommended);
        CoolHost.Content = coolCard;

        revealCard.CardId = "wz-reveal";
        revealCard.Glyph = "\uED1A";
        revealCard.Title = "Safe Reveal";
        revealCard.Description = "Covers each new page and reveals it once it's been checked.";
        revealSwitch.MinWidth = 0;
        revealSwitch.VerticalAlignment = VerticalAlignment.Center;
        revealSwitch.OnContent = "On";
        revealSwitch.OffContent = "Off";
        AutomationProperties.SetAutomationId(revealSwitch, "wz-reveal-on");
        AutomationProperties.SetName(revealSwitch, "Safe Reveal");
        revealSwitch.Toggled += OnRevealToggled;
        revealCard.Action = revealSwitch;
        AutomationProperties.SetAutomationId(revealOff, "wz-reveal-off");
        revealCard.Rows.Add(revealOff);
        RevealHost.Content = revealCard;

        // The section is attached to the model in Attach. Here it is only placed in its host and
        // its events are wired.
        DistractionHost.Content = section;
        section.WayChosen += OnWayChosen;
        section.CategoryToggled += OnCategoryToggled;
        section.CategoriesOpenChanged += (_, open) => model?.SetWizardCategoriesOpen(open);
    }

    /// <summary>
    /// The count sentence and the off line take turns: the sentence shows when Cool Off is on, the
    /// off line when it is off. The sentence's numbers are refreshed either way.
    /// </summary>
    private void PaintCool(WizardView next)
    {
        coolCard.IconMuted = !next.CoolOff;
        if (coolSwitch.IsOn != next.CoolOff)
        {
            coolSwitch.IsOn = next.CoolOff;
        }
        coolSentence.Visibility = next.CoolOff ? Visibility.Visible : Visibility.Collapsed;
        // The sentence is given the count, the window in minutes and the block in minutes from the
        // view.
        coolSentence.Show(next.CoolCount, next.CoolWindowMinutes, next.CoolBlockMinutes);
        coolOff.Text = next.CoolOffLine;
        coolOff.Visibility = next.CoolOff ? Visibility.Collapsed : Visibility.Visible;
        coolRecommended.Content = next.CoolRecommendedText;
        AutomationProperties.SetName(coolRecommended, next.CoolRecommendedText);
        coolRecommended.Visibility = next.ShowCoolRecommended ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// The card icon is muted and the off explanation is shown whenever Safe Reveal is off.
    /// </summary>
    private void PaintReveal(WizardView next)
    {
        revealCard.IconMuted = !next.SafeReveal;
        if (revealSwitch.IsOn != next.SafeReveal)
        {
            revealSwitch.IsOn = next.SafeReveal;
        }
        revealOff.Text = next.SafeRevealOffLine;
        revealOff.Visibility = next.SafeReveal ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Toggles raised by painting, and toggles that already match the view, are not sent.
    /// </summary>
    private void OnRevealToggled(object sender, RoutedEventArgs e)
    {
        if (!painting && revealSwitch.IsOn != view.SafeReveal)
        {
            model?.SetWizardSwitch(WizardSwitch.SafeReveal, revealSwitch.IsOn);
        }
    }

    /// <summary>
    /// Uses the same guard as the reveal switch, so setting IsOn from the view does not send the
    /// value back.
    /// </summary>
    private void OnCoolToggled(object sender, RoutedEventArgs e)
    {
        if (!painting && coolSwitch.IsOn != view.CoolOff)
        {
            model?.SetWizardSwitch(WizardSwitch.CoolOff, coolSwitch.IsOn);
        }
    }

    /// <summary>
    /// Forwards which number changed and its new amount.
    /// </summary>
    private void OnCoolNumber(object? sender, (CoolOffNumber Number, int Amount) change)
    {
        model?.SetWizardCoolNumber(change.Number, change.Amount);
    }

    private void OnCoolRecommended(object sender, RoutedEventArgs e)
    {
        model?.UseRecommendedCoolOff();
    }

    /// <summary>
    /// The model is copied to a local so the awaited call uses the instance present at the start.
    /// The section is restored before the model's asynchronous choice, which is given a confirm
    /// dialog for this control. The next publish then repaints the section from the view.
    /// </summary>
    private async void OnWayChosen(object? sender, DistractionMode way)
    {
        var model = this.model;
        if (model is null)
        {
            return;
        }
        section.Restore();
        await model.ChooseWizardWayAsync(way, ConfirmDialog.For(this), CancellationToken.None);
    }

    /// <summary>
    /// Follows the same order as OnWayChosen: restore the section, then pass the category and its
    /// chosen state to the model with a confirm dialog.
    /// </summary>
    private async void OnCategoryToggled(object? sender, (ScopeId Category, bool Chosen) change)
    {
        var model = this.model;
        if (model is null)
        {
            return;
        }
        section.Restore();
        await model.ChooseWizardCategoryAsync(change.Category, change.Chosen, ConfirmDialog.For(this), CancellationToken.None);
    }

    /// <summary>
    /// One rail row: a 24-pixel circle holding the numeral or a check mark, then the step name.
    /// Number is the fixed position in the step list, while the numeral shows the per-tier number
    /// set by Show.
    /// </summary>
    private sealed class StepItem
    {
        private readonly string name;
        private readonly Border circle;
        private readonly TextBlock numeral;
        private readonly FontIcon check;
        private readonly TextBlock label;

        public StepItem(int number, string stepName)
        {
            Number = number;
            name = stepName;
            numeral = new TextBlock
            {
                Text = number.ToString(CultureInfo.InvariantCulture),
                FontFamily = new FontFamily("JetBrains Mono, Cascadia Mono, Consolas"),
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            check = Icon("\uE73E", 12, "AgOnAccentBrush");
            check.HorizontalAlignment = HorizontalAlignment.Center;
            circle = new Border
            {
                Width = 24,
                Height = 24,
                CornerRadius = new CornerRadius(12),
                BorderThickness = new Thickness(1),
                Child = new Grid { Children = { numeral, check } },
            };
            label = new TextBlock
            {
                Text = stepName,
                FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
                FontSize = 14,
                FontWeight = FontWeights.Medium,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Row = new Border
            {
                Height = 40,
                Padding = new Thickness(10, 0, 10, 0),
                CornerRadius = new CornerRadius(4),
                Child = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 12,
                    Children = { circle, label },
                },
            };
            AutomationProperties.SetAutomationId(Row, $"wz-step-{number}");
        }

        public int Number { get; }

        public Border Row { get; }

        /// <summary>
        /// Hides rows outside the tier and shows the renumbered value. The automation id follows
        /// the shown number, not the fixed position.
        /// </summary>
        public void Show(bool shown, int seen)
        {
            Row.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
            numeral.Text = seen.ToString(CultureInfo.InvariantCulture);
            AutomationProperties.SetAutomationId(Row, $"wz-step-{seen}");
        }

        /// <summary>
        /// Done swaps the numeral for the check and appends " (done)" to the automation name.
        /// Current gets the accent wash row and brand border. Ahead rows use muted colours.
        /// </summary>
        public void Paint(StepState state)
        {
            AutomationProperties.SetName(Row, state == StepState.Done ? name + " (done)" : name);
            numeral.Visibility = state == StepState.Done ? Visibility.Collapsed : Visibility.Visible;
            check.Visibility = state == StepState.Done ? Visibility.Visible : Visibility.Collapsed;
            Row.Background = state == StepState.Current ? Brushes.Get("AgAccentWashBrush") : Brushes.Clear();
            circle.Background = state == StepState.Done ? Brushes.Get("AgAccentFillBrush") : Brushes.Clear();
            circle.BorderBrush = Brushes.Get(state switch
            {
                StepState.Current => "AgBrandBrush",
                StepState.Done => "AgAccentFillBrush",
                _ => "AgControlLineBrush",
            });
            numeral.Foreground = Brushes.Get(state == StepState.Current ? "AgBrandBrush" : "AgMutedBrush");
            label.Foreground = Brushes.Get(state switch
            {
                StepState.Current => "AgTextStrongBrush",
                StepState.Done => "AgTextBrush",
                _ => "AgMutedBrush",
            });
        }
    }

    /// <summary>
    /// Relative to the view's current step: Ahead is after it, Current is the step itself, and Done
    /// is every step before it.
    /// </summary>
    private enum StepState
    {
        Ahead = 0,
        Current = 1,
        Done = 2,
    }
}
