/*
 * Renders one youth profile as a WinUI card from a YouthCardView and turns the user's edits into
 * calls on the host's PanelModel. Apply is the entry point. It stores the view in current and
 * raises the painting flag so that events controls fire while values are written are ignored. It
 * always paints the header, and paints the sections only while the card is open. Toggles, sliders
 * and check boxes build a YouthChange from current and send it through host.Run with host.Confirm;
 * text boxes push each edit straight to the model. The needs, accounts, status icon, button styles
 * and suggestion diffs are rebuilt only when a string signature of their content differs from the
 * one last painted.
 */
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalbeRia.ControlPanel.Pages;

/// <summary>
/// One Youth Shields profile: header, arming, name, accounts,
/// guardrail and wording, tuning, blocks, and removal. Painted
/// from one <see cref="YouthCardView"/> at a time.
/// </summary>
public sealed partial class YouthProfileCard : UserControl
{
    /// <summary>
    /// Key of this profile: every automation id gets it as a suffix, and every model call passes
    /// it.
    /// </summary>
    readonly string id;
    readonly IYouthHost host;

    /// <summary>
    /// Created in the constructor through Badge and reapplied from the view on each paint with
    /// page.LockTip.
    /// </summary>
    readonly LockBadge armedBadge, accountsBadge, guardrailBadge, saveBadge, blocksBadge, removeBadge;
    readonly LockBadge lineBadge, graceBadge, secondLookBadge, safeRevealBadge;
    /// <summary>
    /// stateTag sits in the card header. The two NoChange tags are swapped into the diff view when
    /// a side is unchanged. forbiddenTag labels the Never allowed field.
    /// </summary>
    readonly Tag stateTag, allowedNoChange, forbiddenNoChange, forbiddenTag;
    /// <summary>
    /// Filled in InitWording in YouthPreset.All order, so their enabled state can be set on each
    /// paint.
    /// </summary>
    readonly List<Button> presetButtons = new();

    /// <summary>
    /// Caches of what was last applied. Each starts empty and every value compared with it is
    /// non-empty, so the first paint always applies; for example statusKey always holds a '|'.
    /// </summary>
    string statusKey = "";
    string checkKind = "", saveKind = "", diffKey = "";
    /// <summary>
    /// True while Apply or a handler writes control values; handlers return early while it is set,
    /// so painting never sends changes back to the model.
    /// </summary>
    bool painting;
    /// <summary>
    /// Open state at the previous Apply, used to detect the step from closed to open.
    /// </summary>
    bool wasOpen;
    /// <summary>
    /// An empty view until the first Apply, so handlers always have an object to read.
    /// </summary>
    YouthCardView current = new();

    /// <summary>
    /// Account boxes are rebuilt whenever the account signature changes. Platform boxes are built
    /// once and relabelled on each paint.
    /// </summary>
    readonly List<CheckBox> accountBoxes = new(), platformBoxes = new();
    /// <summary>
    /// Signatures of the account list and of the need lines as last built.
    /// </summary>
    string accountsSignature = "", needsSignature = "";

    internal YouthProfileCard(string id, IYouthHost host)
    {
        // The id must be set before the Init methods run, since they use it to build automation
        // ids.
        this.id = id;
        this.host = host;
        // Named XAML elements exist only after this call, so all wiring below must follow it.
        InitializeComponent();

        // Button groups wrap instead of truncating.
        WrapRows.Wrap(ActionRow, 8);
        WrapRows.Wrap(AccountsHead, 4);
        WrapRows.Wrap(GuardrailHead, 4);

        // Each slot name goes into the badge's id, for example "yo-badge-armed-" plus the profile
        // id.
        armedBadge = Badge("armed");
        lineBadge = Badge("line");
        graceBadge = Badge("grace");
        secondLookBadge = Badge("second");
        safeRevealBadge = Badge("reveal");
        accountsBadge = Badge("accts");
        guardrailBadge = Badge("guardrail");
        saveBadge = Badge("save");
        blocksBadge = Badge("plats");
        removeBadge = Badge("remove");

        ArmedRow.Badge = armedBadge;
        LineRow.Badge = lineBadge;
        // The grace label and its help are shown with graceBadge beside them; the text gets an id
        // of its own built from the profile id.
        GraceText.Show("Grace period",
            "How long the shield counts down before the page closes. Leave in time and nothing closes. Each countdown makes the next one shorter, down to 5 seconds. It grows back a step for every 3 minutes without one.",
            graceBadge, "yo-grace-" + id + "-text");
        SecondLookRow.Badge = secondLookBadge;
        SafeRevealRow.Badge = safeRevealBadge;

        AccountsBadgeHost.Content = accountsBadge;
        GuardrailBadgeHost.Content = guardrailBadge;
        SaveBadgeHost.Content = saveBadge;
        BlocksBadgeHost.Content = blocksBadge;
        RemoveBadgeHost.Content = removeBadge;

        // Starts with empty text; PaintHeader sets its text, tone and glyph on each Apply.
        stateTag = new Tag("", TagTone.Plain, null, "yo-card-" + id + "-tag");
        Root.Tags = stateTag;
        allowedNoChange = new Tag("No change", TagTone.Plain, null, "yo-nochange-allowed-" + id);
        forbiddenNoChange = new Tag("No change", TagTone.Plain, null, "yo-nochange-forbidden-" + id);
        forbiddenTag = new Tag("", TagTone.Plain, null, "yo-forbidden-bar-" + id + "-tag");
        ForbiddenTagHost.Content = forbiddenTag;

        NameAutomation();
        InitWording();
        InitStaticText();
    }

    public string ProfileId => id;

    /// <summary>
    /// Puts focus on the first editable field and brings it into view.
    /// </summary>
    public void FocusFirstBox()
    {
        // The name box takes focus only when its field is shown; otherwise the Allowed box is the
        // first editable field.
        UIElement box = NameField.Visibility == Visibility.Visible ? NameBox : AllowedBox;
        box.Focus(FocusState.Programmatic);
        box.StartBringIntoView();
    }

    /// <summary>Paint one card from the panel's view.</summary>
    internal void Apply(YouthCardView card, YouthView page)
    {
        ArgumentNullException.ThrowIfNull(card);
        ArgumentNullException.ThrowIfNull(page);
        // Stored before painting so later handler calls build changes from this view.
        current = card;
        painting = true;
        // The finally clears painting even if a paint step throws, so the card's handlers stay
        // live.
        try
        {
            PaintHeader(card);
            YouthParts.Show(Body, card.IsOpen);
            // The Never allowed field's expansion is set once, when the
            // card opens.
            if (card.IsOpen && !wasOpen)
            {
                // Set only on the step from closed to open, so a user who expands or collapses the
                // field is not overridden by later repaints.
                ForbiddenField.IsExpanded = card.ForbiddenStartsOpen;
            }
            wasOpen = card.IsOpen;
            // A closed card paints only its header; the hidden sections keep whatever they showed
            // last.
            if (!card.IsOpen) return;

            PaintArmed(card, page);
            PaintName(card);
            PaintAccounts(card, page);
            PaintWording(card, page);
            PaintTune(card, page);
            PaintBlocks(card, page);
            removeBadge.Apply(card.RemoveBadge, page.LockTip);
            RemoveButton.IsEnabled = true;
        }
        finally { painting = false; }
    }

    /// <summary>
    /// Each badge receives one Apply call with no state before its first paint.
    /// </summary>
    LockBadge Badge(string slot)
    {
        var badge = new LockBadge("", "", false, "yo-badge-" + slot + "-" + id);
        badge.Apply(null, "");
        return badge;
    }

    // --- identifiers and wording ----------------------------------

    void NameAutomation()
    {
        // Ids follow "yo-<part>-<profile id>", so they stay unique when several cards are on the
        // page; with id "p1" the name box becomes "yo-name-p1".
        Root.CardId = "yo-card-" + id;
        Ids.Name(ToggleButton, "yo-open-" + id);
        Ids.Name(NameBox, "yo-name-" + id);
        // Same base id as the name box, with the extra "count" part.
        Ids.Name(NameCount, "yo-name-" + id, "count");
        Ids.Name(AccountsGrid, "yo-accts-" + id);
        Ids.Name(SignedInNote, "yo-acct-note-" + id);
        Ids.Name(TuneExpander, "yo-exp-tune-" + id);
        Ids.Name(BlocksExpander, "yo-exp-plat-" + id);
        Ids.Name(PlatformGrid, "yo-plats-" + id);
        Ids.Name(RemoveButton, "yo-remove-" + id);
        ArmedRow.ControlId = "yo-armed-" + id;
        LineRow.ControlId = "yo-line-" + id;
        SecondLookRow.ControlId = "yo-second-" + id;
        SafeRevealRow.ControlId = "yo-reveal-" + id;
        AutomationProperties.SetName(NameBox, "Profile name");
        AutomationProperties.SetName(GraceBox, "Grace period in seconds");
    }

    void InitWording()
    {
        GuardrailTitle.Text = "The guardrail";
        GuardrailHelp.Text = "Describe this account in ordinary words. A screen that fits Allowed stays open. Anything else is treated as off-task and closed. This is a description, not a list of approved sites.";
        PresetsLead.Text = "Start from an age:";
        // One secondary button per preset. Its Tag holds the preset, and OnPreset reads it back
        // from there.
        foreach (YouthPreset preset in YouthPreset.All)
        {
            var button = new Button
            {
                Content = preset.Label,
                Tag = preset,
                Style = AgResources.ButtonStyle(AgButtonKind.Secondary),
            };
            Ids.Name(button, "yo-preset-" + preset.Key + "-" + id);
            button.Click += OnPreset;
            PresetsRow.Children.Add(button);
            presetButtons.Add(button);
        }
        AllowedLabel.Text = "Allowed";
        AllowedBox.PlaceholderText = "For example: schoolwork in Google Classroom, assigned readings, typing practice";
        AllowedDesc.Text = "What this account is for: subjects, assignments and kinds of activity. Name a site only when you mean that site. Leave out time limits. TalbeRia checks what is on screen, not the clock.";
        ForbiddenLabel.Text = "Never allowed";
        ForbiddenBox.PlaceholderText = "For example: AI chatbots";
        ForbiddenDesc.Text = "Typically not needed, but useful to exclude specific content, such as AI chatbots. Anything that doesn't fit Allowed already closes.";
        Ids.Name(AllowedBox, "yo-allowed-" + id);
        Ids.Name(ForbiddenBox, "yo-forbidden-" + id);
        Ids.Name(ForbiddenField, "yo-forbidden-bar-" + id);
        AutomationProperties.SetName(AllowedBox, "Allowed");
        AutomationProperties.SetName(ForbiddenBox, "Never allowed");
        Ids.Name(StatusRow, "yo-status-" + id);
        Ids.Name(HelperText, "yo-helper-" + id);
        Ids.Name(CheckButton, "yo-check-" + id);
        Ids.Name(SaveButton, "yo-save-" + id);
        Ids.Name(RevertButton, "yo-revert-" + id);
        Ids.Name(SuggestPanel, "yo-suggest-" + id);
        Ids.Name(AcceptButton, "yo-accept-" + id);
        Ids.Name(DiscardSuggestionButton, "yo-discard-" + id);
        Ids.Name(SameBar, "yo-same-" + id);
        Ids.Name(NoneBar, "yo-none-" + id);
        AutomationProperties.SetName(Ring, "Checking the wording");
        Ids.Name(Ring, "yo-ring-" + id);
        Ids.Name(PresetsRow, "yo-presets-" + id);
        Ids.Name(NeedsList, "yo-needs-" + id);
        Floor.FloorId = "yo-floor-" + id;
        RevertButton.Content = "Discard changes";
        SuggestTitle.Text = "Suggested wording";
        SuggestHelp.Text = "Read each change. The helper names things that can be seen on a screen and drops rules a screen check can't follow, like time limits.";
        KeyRemoved.Text = "struck through";
        KeyRemovedRest.Text = " is removed";
        KeyAdded.Text = "underlined";
        KeyAddedRest.Text = " is added";
        // The diff section reuses the field labels in upper case.
        AllowedDiffLabel.Text = "Allowed".ToUpperInvariant();
        ForbiddenDiffLabel.Text = "Never allowed".ToUpperInvariant();
        AcceptIcon.Glyph = "\uE73E";
        AcceptText.Text = "Accept suggestion";
        DiscardSuggestionButton.Content = "Discard suggestion";
        SuggestFoot.Text = "Discard keeps what you typed, which stays unchecked.";
        SameBar.Title = "Nothing needed to change";
        NoneBar.Title = "No suggestion this time";
        NoneBar.Message = "The helper had nothing to offer for this wording. Name things someone could see on the screen, like a site, an app or a school subject, then check again.";
    }

    void InitStaticText()
    {
        ArmedRow.Label = "Armed";
        NameLabel.Text = "Profile name";
        NameBox.PlaceholderText = "For example: Sam, school nights";
        NameDesc.Text = "Only for you. It shows in this app.";
        AccountsTitle.Text = "Windows accounts";
        AccountsHelp.Text = "Pick the child's account, not your own. The profile runs only while one of these accounts is signed in, and an account can be in one profile at a time.";
        SignedInNote.Message = "One of these is the account signed in right now. Arming applies Youth Shields to it too.";
        TuneHeader.Text = "Sensitivity and grace period";
        LineRow.Label = "Sensitivity";
        // 55 is the recommended sensitivity. The same value is given to the Recommended button
        // text and to OnRecommended, so the slider default and that button agree.
        LineRow.DefaultValue = Sensitivity.PositionOf(55);
        LineRow.ThumbText = Sensitivity.ValueTextAt;
        LineHelp.Text = "Sets how strictly Youth Shields judge how severe or off-task a page is. Stricter closes milder content.";
        RecommendedButton.Content = CustomerCopy.YouthUseRecommended(55);
        Ids.Name(RecommendedButton, "yo-line-" + id + "-rec");
        Ids.Name(LineExplain, "yo-line-" + id, "explain");
        GraceUnit.Text = "seconds";
        SecondLookRow.Label = "Second look";
        SecondLookRow.Help = "Look once more before closing a page that is only just off the allowed list.";
        SafeRevealRow.Label = "Safe Reveal";
        SafeRevealRow.Help = "Covers each new page and reveals it once it's been checked.";
        Ids.Name(GraceBox, "yo-grace-" + id);
        BlocksHeader.Text = "Platform blocks";
        BlocksHelp.Text = "A ticked app or site closes the moment it opens on this profile's accounts. Blocks from the Shields page and schedules don't apply there.";
        RemoveButton.Content = "Remove profile";
        ToggleButton.Padding = new Thickness(14, 5, 14, 5);
        // The platform boxes are built here without labels; PaintBlocks names and labels them.
        BuildPlatformBoxes();
    }

    void PaintHeader(YouthCardView card)
    {
        Root.Title = card.Title;
        Root.Description = card.Description;
        Root.Glyph = "\uE716";
        // Only an armed profile shows a full-colour icon and the shield on its tag.
        Root.IconMuted = !card.IsArmed;
        stateTag.Text = card.TagText;
        stateTag.Tone = card.IsArmed ? TagTone.Ok : TagTone.Plain;
        stateTag.Glyph = card.IsArmed ? "ag:shield" : null;
        // The toggle says what it does in words, not only with a glyph.
        ToggleText.Text = card.ToggleLabel;
        // The glyph follows IsOpen, next to the words from ToggleLabel.
        ToggleIcon.Glyph = card.IsOpen ? "\uE70D" : "\uE76C";
        // Screen readers hear the title and state together; for example title "Sam" with tag
        // "Armed" is read as "Sam, Armed".
        AutomationProperties.SetName(Root, card.Title + ", " + card.TagText);
    }

    void PaintArmed(YouthCardView card, YouthView page)
    {
        // Setting IsOn here can raise the toggled event; the painting flag keeps it from reaching
        // the model.
        ArmedRow.IsOn = card.IsArmed;
        ArmedRow.Help = card.ArmedHelp;
        ArmedRow.IsEnabled = card.ArmedEnabled;
        armedBadge.Apply(card.ArmedBadge, page.LockTip);
        YouthParts.Show(NeedsList, card.ShowNeeds);
        // Rebuilt only when the lines change.
        string rows = string.Join('|', card.Needs.Select(need => need.Line));
        if (rows != needsSignature)
        {
            needsSignature = rows;
            NeedsList.Children.Clear();
            foreach (YouthNeed need in card.Needs)
            {
                NeedsList.Children.Add(NeedLine(need));
            }
        }
    }

    /// <summary>One shield requirement, with an icon - met and unmet alike.</summary>
    static Grid NeedLine(YouthNeed need)
    {
        // Two columns: the icon at its natural width and the text taking the rest.
        Grid grid = new() { ColumnSpacing = 8 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // A met need gets the check glyph with accent ink and muted text; an unmet one gets the
        // other glyph, muted, with strong text.
        FontIcon icon = YouthParts.Icon(need.Met ? "\uE73E" : "\uE738", 14,
            need.Met ? "AgAccentInkBrush" : "AgMutedBrush");
        icon.VerticalAlignment = VerticalAlignment.Top;
        icon.Margin = new Thickness(0, 3, 0, 0);  // optical: align with the first line
        TextBlock text = new()
        {
            Text = need.Line,
            Style = AgResources.Style("AgHelp"),
            FontSize = 13,
            Foreground = Brushes.Get(need.Met ? "AgMutedBrush" : "AgTextStrongBrush"),
        };
        Grid.SetColumn(text, 1);
        grid.Children.Add(icon);
        grid.Children.Add(text);
        return grid;
    }

    void PaintName(YouthCardView card)
    {
        YouthParts.Show(NameField, card.NameVisible);
        // The box is overwritten only while it lacks focus, so the model's echo of each keystroke
        // never replaces text the user is typing.
        if (NameBox.Text != card.Name && NameBox.FocusState == FocusState.Unfocused)
        {
            NameBox.Text = card.Name;
        }
        NameCount.Text = card.NameCount;
        NameDesc.Text = card.NameDesc;
    }

    void OnToggleOpen(object sender, RoutedEventArgs e)
    {
        // Opening passes this card's id; closing passes none.
        PanelModel? model = host.Model;
        if (model == null) return;
        if (current.IsOpen)
            model.CloseYouth();
        else
            model.OpenYouth(id);
    }

    void OnArmedToggled(object? sender, bool on)
    {
        // Ignored during painting, and when there is no model to act on.
        if (painting || host.Model == null) return;
        YouthChange change = on ? YouthChange.Arm(current) : YouthChange.Disarm(current);
        host.Run(m => m.ChangeYouthAsync(change, host.Confirm, CancellationToken.None), ArmedRow);
    }

    void OnNameChanged(object sender, TextChangedEventArgs e)
    {
        // Each keystroke goes to the model unconfirmed; nothing reaches host.Run here.
        if (!painting) host.Model?.EditYouthName(id, NameBox.Text);
    }

    // --- accounts --------------------------------------------------

    void PaintAccounts(YouthCardView card, YouthView page)
    {
        accountsBadge.Apply(card.AccountsBadge, page.LockTip);
        // Rebuilt only when the account list changes - a Signed-in
        // Now tag can appear or clear - and painted in place after that.
        string signature = string.Join('|', card.Accounts
            .Select(account => $"{account.Id}:{account.Name}:{account.Tag}"));
        if (signature != accountsSignature)
        {
            accountsSignature = signature;
            BuildAccountBoxes(card);
        }
        // Checked and enabled states are repainted every time; the loop stops at the shorter of
        // the view and the built boxes.
        for (int i = 0; i < card.Accounts.Count && i < accountBoxes.Count; i++)
        {
            accountBoxes[i].IsChecked = card.Accounts[i].Picked;
            accountBoxes[i].IsEnabled = !card.Accounts[i].Disabled;
        }
        SignedInNote.IsOpen = card.ShowSignedInNote;
    }

    void BuildAccountBoxes(YouthCardView card)
    {
        AccountsGrid.Children.Clear();
        AccountsGrid.RowDefinitions.Clear();
        accountBoxes.Clear();
        for (int i = 0; i < card.Accounts.Count; i++)
        {
            YouthAccountView account = card.Accounts[i];
            // Two accounts per row, so a row is added on each even index; three accounts give rows
            // 0 and 1, with the third in row 1, column 0.
            if (i % 2 == 0)
                AccountsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            content.Children.Add(new TextBlock { Text = account.Name, VerticalAlignment = VerticalAlignment.Center });
            if (account.Tag != null)
            {
                content.Children.Add(new Tag(account.Tag,
                    account.Tag == "Signed in now" ? TagTone.Ok : TagTone.Plain,
                    null, account.Id + "-tag"));
            }
            // The Tag holds the index into the view's account list; OnAccountToggled uses it to
            // find the account.
            var box = new CheckBox { Content = content, Tag = i, MinHeight = 32 };
            Ids.Name(box, account.Id);
            AutomationProperties.SetName(box, account.Name);
            box.Checked += OnAccountToggled;
            box.Unchecked += OnAccountToggled;
            Grid.SetRow(box, i / 2);
            Grid.SetColumn(box, i % 2);
            AccountsGrid.Children.Add(box);
            accountBoxes.Add(box);
        }
    }

    void OnAccountToggled(object sender, RoutedEventArgs e)
    {
        if (painting || host.Model == null) return;
        // The index is checked against current, since a later Apply can shorten the list.
        if (sender is not CheckBox box || box.Tag is not int index
            || index >= current.Accounts.Count) return;
        YouthAccountView account = current.Accounts[index];
        // The state the user just chose: true means the account was ticked.
        bool again = box.IsChecked == true;
        // The last account cannot be cleared: an armed profile
        // with none selected would never run.
        if (YouthChange.IsLastAccount(current, again))
        {
            // Ticks the box again with painting raised, so the Checked event this fires returns
            // early instead of sending a change.
            painting = true;
            box.IsChecked = true;
            painting = false;
            host.Tip(box, "An armed profile needs an account",
                CustomerCopy.YouthLastAccountBody(current.Title));
            return;
        }
        // Only an accepted toggle becomes a change, confirmed through host.Confirm.
        YouthChange change = YouthChange.Account(current, account, again);
        host.Run(m => m.ChangeYouthAsync(change, host.Confirm, CancellationToken.None), box);
    }

    // --- wording ---------------------------------------------------

    /// <summary>The guardrail, presets, boxes, checks and suggestion.</summary>
    void PaintWording(YouthCardView card, YouthView page)
    {
        guardrailBadge.Apply(card.GuardrailBadge, page.LockTip);
        YouthParts.Show(PresetsRow, card.PresetsVisible);
        // Presets follow the same enabled state as the two wording boxes.
        foreach (Button button in presetButtons) button.IsEnabled = card.BoxesEnabled;

        // The same focus rule as the name box applies: the draft text replaces only an unfocused
        // box.
        PaintBox(AllowedBox, card.Draft.Allowed, AllowedCount, card.AllowedCount, card.BoxesEnabled);

        YouthParts.Show(ForbiddenField, card.ForbiddenVisible);
        forbiddenTag.Text = card.ForbiddenTag;
        // The Ok tone marks a Never allowed list that is in use.
        forbiddenTag.Tone = card.ForbiddenInUse ? TagTone.Ok : TagTone.Plain;
        AutomationProperties.SetName(ForbiddenField, card.ForbiddenBarName);
        PaintBox(ForbiddenBox, card.Draft.Forbidden, ForbiddenCount, card.ForbiddenCount, card.BoxesEnabled);

        // Glyph and brush are looked up again only when the glyph or tone changes.
        string s = $"{card.StatusGlyph}|{card.StatusTone}";
        if (s != statusKey)
        {
            statusKey = s;
            // Check and Warning have glyphs of their own; every other value shares a third.
            StatusIcon.Glyph = card.StatusGlyph switch
            {
                YouthGlyph.Check => "\uE73E",
                YouthGlyph.Warning => "\uE7BA",
                _ => "\uE946",
            };
            // Ok maps to accent ink and Gold to gold ink; any other tone is muted.
            StatusIcon.Foreground = Brushes.Get(
                card.StatusTone == YouthTone.Ok ? "AgAccentInkBrush"
                : card.StatusTone == YouthTone.Gold ? "AgGoldInkBrush"
                : "AgMutedBrush");
        }
        StatusText.Text = card.StatusText;
        // The progress ring spins and is shown only while a check runs.
        Ring.IsActive = card.Checking;
        YouthParts.Show(Ring, card.Checking);

        PaintCheck(card);
        PaintSave(card, page);
        HelperText.Text = card.HelperText;
        PaintResult(card);
    }

    static void PaintBox(TextBox box, string text, TextBlock count,
        string countText, bool enabled)
    {
        // An unfocused box takes the model's text; a focused one keeps what the user is typing.
        // Enabled state and count are always repainted.
        if (box.Text != text && box.FocusState == FocusState.Unfocused)
            box.Text = text;
        box.IsEnabled = enabled;
        count.Text = countText;
    }

    void PaintCheck(YouthCardView card)
    {
        CheckText.Text = card.CheckLabel;
        CheckButton.IsEnabled = card.CheckEnabled;
        CheckIcon.Glyph = "\uE73E";
        // The tick shows only once the wording is checked and no new check is running.
        YouthParts.Show(CheckIcon, card.Checked && !card.Checking);
        // One primary action: check before checked, save after.
        string kind = card.Checked ? "secondary" : "primary";
        if (kind != checkKind)
        {
            checkKind = kind;
            CheckButton.Style = AgResources.ButtonStyle(card.Checked
                ? AgButtonKind.Secondary : AgButtonKind.Primary);
        }
    }

    void PaintSave(YouthCardView card, YouthView page)
    {
        YouthParts.Show(SaveButton, card.ShowSave);
        SaveButton.Content = card.SaveLabel;
        SaveButton.IsEnabled = card.SaveEnabled;
        // Mirrors PaintCheck: Save becomes primary once the wording is checked.
        string kind = card.Checked ? "primary" : "secondary";
        if (kind != saveKind)
        {
            saveKind = kind;
            SaveButton.Style = AgResources.ButtonStyle(card.Checked
                ? AgButtonKind.Primary : AgButtonKind.Secondary);
        }
        saveBadge.Apply(card.SaveBadge, page.LockTip);
        YouthParts.Show(RevertButton, card.ShowRevert);
        RevertButton.IsEnabled = card.RevertEnabled;
    }

    void PaintResult(YouthCardView card)
    {
        // Result decides which of the three outcomes shows: the suggestion panel, the Same bar, or
        // the None bar.
        YouthParts.Show(SuggestPanel, card.Result == YouthResultKind.Suggest);
        SameBar.IsOpen = card.Result == YouthResultKind.Same;
        SameBar.Message = card.SameBody;
        NoneBar.IsOpen = card.Result == YouthResultKind.NoSuggestion;
        // A Suggest without an Allowed diff leaves any earlier diff text in place.
        if (card.Result != YouthResultKind.Suggest || card.AllowedDiff == null)
            return;
        // Joins both diff signatures. A missing Forbidden diff adds nothing after the '|', so "a|"
        // and "a|b" are told apart. An equal signature skips the rebuild.
        string signature = card.AllowedDiff.Signature + "|" + card.ForbiddenDiff?.Signature;
        if (signature == diffKey) return;
        diffKey = signature;
        Fill(AllowedDiff, card.AllowedDiff);
        // The "No change" tag shows only when the Allowed side is unchanged; otherwise the host is
        // emptied.
        AllowedNoChange.Content = card.AllowedDiff.Changed ? null : allowedNoChange;
        // The Never allowed diff group is hidden when there is no Forbidden diff.
        YouthParts.Show(ForbiddenDiffGroup, card.ForbiddenDiff != null);
        if (card.ForbiddenDiff != null)
        {
            Fill(ForbiddenDiff, card.ForbiddenDiff);
            ForbiddenNoChange.Content = card.ForbiddenDiff.Changed ? null : forbiddenNoChange;
        }
    }

    /// <summary>
    /// Rebuilds the block as one paragraph. With no parts it shows "Left empty." Otherwise a space
    /// goes between parts unless a part is Tight. Removed parts are struck through in danger ink,
    /// Added parts are underlined semibold in accent ink, and any other kind keeps the default
    /// style. For example ["read", removed "games", added "books"] reads "read games books", with
    /// "games" struck through and "books" underlined.
    /// </summary>
    static void Fill(RichTextBlock block, YouthDiff diff)
    {
        block.Blocks.Clear();
        var paragraph = new Paragraph();
        if (diff.Parts.Count == 0)
        {
            paragraph.Inlines.Add(new Run
            {
                Text = "Left empty.",
                Foreground = Brushes.Get("AgMutedBrush"),
            });
        }
        for (int i = 0; i < diff.Parts.Count; i++)
        {
            DiffPart part = diff.Parts[i];
            if (i > 0 && !part.Tight) paragraph.Inlines.Add(new Run { Text = " " });
            var run = new Run { Text = part.Text };
            switch (part.Kind)
            {
                case DiffKind.Removed:
                    run.Foreground = Brushes.Get("AgDangerInkBrush");
                    run.TextDecorations = Windows.UI.Text.TextDecorations.Strikethrough;
                    break;
                case DiffKind.Added:
                    run.Foreground = Brushes.Get("AgAccentInkBrush");
                    run.TextDecorations = Windows.UI.Text.TextDecorations.Underline;
                    run.FontWeight = Microsoft.UI.Text.FontWeights.SemiBold;
                    break;
            }
            paragraph.Inlines.Add(run);
        }
        block.Blocks.Add(paragraph);
    }

    void OnAllowedChanged(object sender, TextChangedEventArgs e)
    {
        // Draft text goes straight to the model on each change, the same way names do.
        if (!painting) host.Model?.EditYouthAllowed(id, AllowedBox.Text);
    }

    void OnForbiddenChanged(object sender, TextChangedEventArgs e)
    {
        // Same as Allowed, for the Never allowed draft.
        if (!painting) host.Model?.EditYouthForbidden(id, ForbiddenBox.Text);
    }

    async void OnPreset(object sender, RoutedEventArgs e)
    {
        // The preset is read back from the button's Tag. The call goes through MainWindow.Run
        // instead of host.Run and passes host.Confirm.
        if (host.Model is PanelModel model && sender is Button b && b.Tag is YouthPreset preset)
        {
            await MainWindow.Run(model.UseYouthPresetAsync(id, preset, host.Confirm, CancellationToken.None));
        }
    }

    async void OnCheck(object sender, RoutedEventArgs e)
    {
        // Only the wording check runs; any result reaches the card through a later Apply.
        if (host.Model is PanelModel model)
            await MainWindow.Run(model.CheckYouthWordingAsync(id, CancellationToken.None));
    }

    void OnSave(object sender, RoutedEventArgs e)
    {
        if (host.Model == null) return;
        // Saving passes host.Confirm and hands SaveButton to host.Run.
        host.Run(m => m.SaveYouthWordingAsync(id, host.Confirm, CancellationToken.None), SaveButton);
    }

    void OnRevert(object sender, RoutedEventArgs e) => host.Model?.DiscardYouthChanges(id);

    void OnAccept(object sender, RoutedEventArgs e)
    {
        // Focus goes to Save only when the last paint left it enabled.
        host.Model?.AcceptYouthSuggestion(id);
        // When Save is available it is the next move, so focus goes there.
        if (SaveButton.IsEnabled)
        {
            SaveButton.Focus(FocusState.Programmatic);
        }
    }

    void OnDiscardSuggestion(object sender, RoutedEventArgs e) => host.Model?.DiscardYouthSuggestion(id);

    // --- tuning ----------------------------------------------------

    void PaintTune(YouthCardView card, YouthView page)
    {
        TuneSummary.Text = card.TuneSummary;
        lineBadge.Apply(card.LineBadge, page.LockTip);
        // The slider is moved only when the view's position differs, so repaints do not disturb a
        // value that already matches.
        if (Math.Abs(LineRow.Value - card.LinePosition) > double.Epsilon)
            LineRow.Value = card.LinePosition;
        LineRow.ValueText = card.LineValueText;
        LineExplain.Text = card.LineExplain;
        YouthParts.Show(RecommendedButton, card.ShowRecommended);
        graceBadge.Apply(card.GraceBadge, page.LockTip);
        // An empty NumberBox holds NaN, which counts as a difference and refills it from the view.
        if (double.IsNaN(GraceBox.Value) || Math.Abs(GraceBox.Value - card.GraceSeconds) > double.Epsilon)
            GraceBox.Value = card.GraceSeconds;
        SecondLookRow.IsOn = card.SecondLook;
        secondLookBadge.Apply(card.SecondLookBadge, page.LockTip);
        SafeRevealRow.IsOn = card.SafeReveal;
        safeRevealBadge.Apply(card.SafeRevealBadge, page.LockTip);
    }

    /// <summary>
    /// While dragging, only the value text and explanation change; nothing reaches the model until
    /// the drag is committed.
    /// </summary>
    void OnLineMoving(object sender, double position)
    {
        int percent = Sensitivity.PercentAt(position);
        LineRow.ValueText = Sensitivity.ValueText(percent);
        LineExplain.Text = CustomerCopy.YouthSensitivityExplain(percent);
    }

    void OnLineCommitted(object sender, double position)
    {
        // Converts the slider position to a percent before committing.
        CommitLine(Sensitivity.PercentAt(position));
    }

    void OnRecommended(object sender, RoutedEventArgs e)
    {
        CommitLine(55);
    }

    void CommitLine(int line)
    {
        // No change is sent when there is no model or the line equals the current one.
        if (host.Model == null || line == current.Line) return;
        YouthChange change = YouthChange.Line(current, line);
        host.Run(m => m.ChangeYouthAsync(change, host.Confirm, CancellationToken.None), LineRow);
    }

    void OnGraceChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
    {
        if (painting || host.Model == null) return;
        // A cleared box (NaN) falls back to the current grace. Otherwise the value rounds away
        // from zero, so 2.5 becomes 3, and is clamped to 0-60, so 75 becomes 60.
        int seconds = double.IsNaN(args.NewValue) ? current.GraceSeconds
            : (int)Math.Round(args.NewValue, MidpointRounding.AwayFromZero);
        seconds = Math.Clamp(seconds, 0, 60);
        // A rounded or clamped value is written back with painting raised, so the write does not
        // re-enter. With NaN the comparison is false, so the box stays empty here and the next
        // PaintTune refills it.
        if (Math.Abs(seconds - args.NewValue) > double.Epsilon)
        {
            painting = true;
            sender.Value = seconds;
            painting = false;
        }
        // Unchanged seconds send nothing, including the NaN fallback.
        if (seconds == current.GraceSeconds) return;
        YouthChange change = YouthChange.Grace(current, seconds);
        host.Run(m => m.ChangeYouthAsync(change, host.Confirm, CancellationToken.None), GraceBox);
    }

    void OnSecondLookToggled(object? sender, bool on)
    {
        if (painting || host.Model == null) return;
        // Builds a change from the new toggle state and sends it with confirmation; it is ignored
        // while painting.
        YouthChange change = YouthChange.SecondLook(current, on);
        host.Run(m => m.ChangeYouthAsync(change, host.Confirm, CancellationToken.None), SecondLookRow);
    }

    void OnSafeRevealToggled(object? sender, bool on)
    {
        if (painting || host.Model == null) return;
        // Same pattern as Second look, for Safe Reveal.
        YouthChange change = YouthChange.SafeReveal(current, on);
        host.Run(m => m.ChangeYouthAsync(change, host.Confirm, CancellationToken.None), SafeRevealRow);
    }

    // --- platform blocks -------------------------------------------

    void BuildPlatformBoxes()
    {
        // Seven boxes in four columns take two rows: indexes 0-3 go in row 0 and 4-6 in row 1.
        PlatformGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        PlatformGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        for (int i = 0; i < 7; i++)
        {
            // The Tag holds the index into the view's platform list; OnPlatformToggled uses it to
            // look up the platform.
            var box = new CheckBox { Tag = i, MinHeight = 32 };
            box.Checked += OnPlatformToggled;
            box.Unchecked += OnPlatformToggled;
            Grid.SetRow(box, i / 4);
            Grid.SetColumn(box, i % 4);
            PlatformGrid.Children.Add(box);
            platformBoxes.Add(box);
        }
    }

    void PaintBlocks(YouthCardView card, YouthView page)
    {
        BlocksSummary.Text = card.BlocksSummary;
        blocksBadge.Apply(card.BlocksBadge, page.LockTip);
        // Ids, names and labels are assigned on each paint, for as many platforms as both the view
        // and the seven boxes allow.
        for (int i = 0; i < card.Platforms.Count && i < platformBoxes.Count; i++)
        {
            YouthPlatformView platform = card.Platforms[i];
            CheckBox box = platformBoxes[i];
            box.IsChecked = platform.Ticked;
            Ids.Name(box, platform.Id);
            AutomationProperties.SetName(box, platform.Label);
            box.Content = platform.Label;
        }
    }

    void OnPlatformToggled(object sender, RoutedEventArgs e)
    {
        if (painting || host.Model == null) return;
        // The index is checked against current before the platform is looked up.
        if (sender is not CheckBox box || box.Tag is not int index
            || index >= current.Platforms.Count) return;
        YouthChange change = YouthChange.Platform(current,
            current.Platforms[index], box.IsChecked == true);
        host.Run(m => m.ChangeYouthAsync(change, host.Confirm, CancellationToken.None), box);
    }

    void OnRemove(object sender, RoutedEventArgs e)
    {
        if (host.Model == null) return;
        // Removal passes host.Confirm and hands RemoveButton to host.Run.
        host.Run(m => m.RemoveYouthAsync(id, host.Confirm, CancellationToken.None), RemoveButton);
    }
}
