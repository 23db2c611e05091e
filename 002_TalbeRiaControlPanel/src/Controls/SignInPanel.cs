/*
 * Builds every sign-in control once, in the constructor, and adds each card to one vertical stack.
 * After that it only shows, hides and refills those controls from each SignInView given to Show.
 * User input goes back through the attached PanelModel, and each returned task is handed to Send.
 * Call the constructor first, then Attach, then Show. Until Attach runs, every handler hits a null
 * model and does nothing. A shared painting flag is raised while Show writes into controls, so the
 * TextChanged and Closed handlers can tell those writes apart from the user's own.
 */
using TalbeRia.ControlPanel.Themes;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.System;
using Application = Microsoft.UI.Xaml.Application;

namespace TalbeRia.ControlPanel.Controls;

// The sign-in group: the Sign in cards while signed out (also as a setup step) and the
// Account and Devices cards when signed in. It paints a SignInView; every action is a model command.
public sealed class SignInPanel : UserControl
{
	/// <summary>
	/// Fixed at construction. In the setup step the panel hides the Plan Ended bar and the Account
	/// and Devices cards, and skips their painting. For the Account card it shows only the
	/// signed-in row.
	/// </summary>
	private readonly bool setup;
	/// <summary>
	/// Stays null until Attach runs. Handlers call it with ?., so a click before then yields a null
	/// task, and Send ignores null.
	/// </summary>
	private PanelModel? model;
	/// <summary>
	/// True for the whole of Show and inside Put. Text and Closed handlers check it so that
	/// programmatic writes are not sent back to the model as user edits.
	/// </summary>
	private bool painting;
	/// <summary>
	/// The Devices list instance last rendered into deviceRows. PaintDevices compares it by
	/// reference to decide whether to rebuild.
	/// </summary>
	private IReadOnlyList<DeviceRow>? shownRows;
	/// <summary>
	/// Whether the last rebuild of deviceRows drew this device's row in rename mode. It is compared
	/// with the model's Renaming flag.
	/// </summary>
	private bool shownRenaming;
	/// <summary>
	/// Points at the rename text box in the current device rows, or is null when no row is in
	/// rename mode. Repaints that skip a rebuild sync its text through this field.
	/// </summary>
	private TextBox? renameBox;
	/// <summary>
	/// The Save button of the current rename row, or null. Repaints that skip a rebuild refresh its
	/// enabled state through this field.
	/// </summary>
	private Button? renameSave;
	/// <summary>
	/// Holds the Add a device dialog while ShowAddDeviceAsync awaits it, and is null otherwise.
	/// PaintAddDevice reads it so that it never opens a second dialog, and so that it can hide the
	/// open one.
	/// </summary>
	private ContentDialog? addDialog;
	/// <summary>
	/// The last view passed to Show. It starts as a default view, so the first Show has a previous
	/// view to compare errors and flags against. FocusCard, DeviceLine and OpenAccount also read
	/// it.
	/// </summary>
	private SignInView view = new();
	/// <summary>
	/// Starts at -1, so the first Show treats its card as newly shown as long as that card's value
	/// differs from -1. That lets the focus and signed-in steps run on the first paint.
	/// </summary>
	private SignInCard shownCard = (SignInCard)(-1);

	/// <summary>
	/// DeviceLine chooses among these glyphs by platform. Macos gets the Mac glyph, Android gets
	/// the phone glyph, and every other platform gets the Windows glyph.
	/// </summary>
	private const string GlyphWindows = "\uE977";
	private const string GlyphMac = "\uE7F8";
	private const string GlyphPhone = "\uE8EA";

	/// <summary>
	/// Holds every card in constructor order. Cards are never added or removed after construction;
	/// Show only toggles their visibility.
	/// </summary>
	private readonly StackPanel root = new() { Spacing = 16 };

	// Plan Ended: above the card, outside the setup step only.
	private readonly InfoBar planEnded = new() { Severity = InfoBarSeverity.Warning, IsClosable = false, IsOpen = true };
	/// <summary>
	/// The email entry and the pairing entry both live in this card at once. PaintSignIn shows one
	/// of them, according to the view's Entry.
	/// </summary>
	private readonly Card signInCard = new();
	private readonly TextBox emailBox = new();
	private readonly Button sendButton = new();
	private readonly TextBox pairingBox = new();
	private readonly TextBlock pairingHelp = new();
	private readonly Button pairButton = new();
	private readonly StackPanel emailEntry = new() { Spacing = 12 };
	private readonly StackPanel pairingEntry = new() { Spacing = 12 };
	private readonly HyperlinkButton usePairing = new();
	private readonly HyperlinkButton useEmail = new();
	private readonly HyperlinkButton seePlans = new();
	private readonly TextBlock signInError = new();

	/// <summary>
	/// Shown after an email has been sent. It offers two ways to finish: approving in the email
	/// while waiting here, or typing the 6-digit code.
	/// </summary>
	private readonly Card checkCard = new();
	private readonly TextBlock checkBody = new();
	private readonly TextBlock words = new();
	private readonly InfoBar clipboardBar = new() { Severity = InfoBarSeverity.Informational, IsClosable = true };
	private readonly TextBox codeBox = new();
	private readonly Button submitButton = new();
	private readonly StackPanel waitingRow = new() { Orientation = Orientation.Horizontal, Spacing = 8 };
	private readonly TextBlock waitingText = new();
	private readonly TextBlock codeError = new();
	private readonly HyperlinkButton sendAgain = new();
	private readonly HyperlinkButton differentEmail = new();

	/// <summary>
	/// Its device rows are cleared and rebuilt read-only on every Show.
	/// </summary>
	private readonly Card planFullCard = new();
	private readonly TextBlock planFullBody = new();
	private readonly StackPanel planFullRows = new() { Spacing = 8 };

	/// <summary>
	/// Shows and hides itself through its own Show method. Its events are wired to model commands
	/// in BuildChoice.
	/// </summary>
	private readonly RestoreChoiceView choice = new();

	private readonly StackPanel signedIn = new() { Orientation = Orientation.Horizontal, Spacing = 12 };
	/// <summary>
	/// BuildSignedIn gives this mark a centred ScaleTransform, which PaintSignedIn animates.
	/// </summary>
	private readonly ShieldMark signedInMark = new(40, "AgAccentInkBrush", true);
	private readonly TextBlock signedInText = new();

	private readonly Card accountCard = new();
	private readonly InfoBar overPlan = new() { Severity = InfoBarSeverity.Warning, IsClosable = false, IsOpen = true };
	private readonly TextBlock signedInAs = new();
	private readonly TextBlock planLine = new();
	private readonly Button manageAccount = new();
	private readonly TextBlock manageHelp = new();
	private readonly Button addDevice = new();
	private readonly Button signOut = new();
	private readonly TextBlock signOutOff = new();
	private readonly TextBlock accountError = new();

	/// <summary>
	/// Holds three alternative rows: loading placeholders, the offline retry row and the real
	/// device rows. PaintDevices sets each one's visibility from the account flags.
	/// </summary>
	private readonly Card devicesCard = new();
	private readonly StackPanel deviceRows = new() { Spacing = 8 };
	private readonly StackPanel loadingRows = new() { Spacing = 8 };
	private readonly StackPanel offlineRow = new() { Spacing = 8 };

	/// <summary>
	/// These four elements start with no parent. ShowAddDeviceAsync places them in each new dialog,
	/// while PaintAddDevice keeps their text and visibility current.
	/// </summary>
	private readonly TextBlock addCode = new();
	private readonly ProgressRing addMaking = new() { IsActive = true, Width = 24, Height = 24, HorizontalAlignment = HorizontalAlignment.Left };
	private readonly TextBlock addOnce = new();
	private readonly StackPanel addExpired = new() { Spacing = 8 };

	/// <summary>
	/// Builds the groups in the same order they appear in root: plan ended, sign in, check email,
	/// plan full, choice, signed in, account, devices. The automation id differs between the setup
	/// step and the normal panel.
	/// </summary>
	public SignInPanel(bool setupStep = false)
	{
		setup = setupStep;
		Content = root;
		IsTabStop = false;
		AutomationProperties.SetAutomationId(this, setup ? "wz-signin" : "sb-signin");

		BuildPlanEnded();
		BuildSignIn();
		BuildCheck();
		BuildPlanFull();
		BuildChoice();
		BuildSignedIn();
		BuildAccount();
		BuildDevices();
	}

	/// <summary>
	/// Throws on null. Calling it again replaces the model that all handlers use from then on.
	/// </summary>
	public void Attach(PanelModel panel) => model = panel ?? throw new ArgumentNullException(nameof(panel));

	/// <summary>
	/// Throws on a null view. The previous view is kept so that errors, waiting and entry mode are
	/// announced or focused only when they change.
	/// </summary>
	public void Show(SignInView next)
	{
		ArgumentNullException.ThrowIfNull(next);
		var previous = view;
		view = next;
		// Read before any visibility changes, because collapsing the card that holds focus would
		// move focus out of the panel.
		var focusWasInside = FocusHelper.IsInside(XamlRoot, this);
		painting = true;
		// The finally block clears painting even if a paint step throws, so later user typing
		// still reaches the model.
		try
		{
			var card = next.Card;
			planEnded.Message = next.PlanEnded;
			// Hidden when the message is empty, and always hidden in the setup step.
			Visible(planEnded, next.PlanEnded.Length > 0 && !setup);
			Visible(signInCard, card == SignInCard.SignIn);
			Visible(checkCard, card == SignInCard.CheckEmail);
			Visible(planFullCard, card == SignInCard.PlanFull);
			choice.Show(next.Choice, card == SignInCard.Choice);
			// In the setup step the Account card is shown as the signed-in row alone.
			Visible(signedIn, card == SignInCard.SignedIn || (setup && card == SignInCard.Account));
			Visible(accountCard, !setup && card == SignInCard.Account);
			Visible(devicesCard, !setup && card == SignInCard.Account);
			PaintSignIn(next, previous);
			PaintCheck(next, previous);
			PaintPlanFull(next);
			// Passes the card-changed check before shownCard is updated below, so the signed-in
			// animation runs once per arrival at SignedIn.
			PaintSignedIn(next, card != shownCard);
			if (!setup)
			{
				PaintAccount(next);
				PaintDevices(next);
				PaintAddDevice(next);
			}
			// Focus moves only when the card changes, and only if focus was already inside this
			// panel. A repaint therefore never pulls focus from elsewhere in the window.
			if (card != shownCard)
			{
				shownCard = card;
				if (focusWasInside) FocusCard(card);
			}
		}
		finally
		{
			painting = false;
		}
	}

	// ---------- build ----------

	private void BuildPlanEnded()
	{
		// The bar is a polite live region, so a screen reader reads a new message when it appears.
		// Its action button opens the plans page.
		AutomationProperties.SetAutomationId(planEnded, "sb-plan-ended");
		AutomationProperties.SetLiveSetting(planEnded, AutomationLiveSetting.Polite);
		var plans = new Button { Content = "See plans", Style = AgResources.ButtonStyle(AgButtonKind.Primary) };
		Label(plans, "sb-plan-ended-plans", "See plans");
		plans.Click += (_, _) => OpenPlans();
		planEnded.ActionButton = plans;
		root.Children.Add(planEnded);
	}

	private void BuildSignIn()
	{
		signInCard.CardId = "si-card";
		signInCard.Title = "Sign in";
		signInCard.Description = "Enter the email you bought TalbeRia with, or the email your beta or free access was sent to.";
		signInCard.Glyph = "\uE77B";

		emailBox.Header = "Email";
		// Capped at 254 characters. Spell check and prediction are off so that the address is not
		// altered.
		emailBox.MaxLength = 254;
		emailBox.IsSpellCheckEnabled = false;
		emailBox.IsTextPredictionEnabled = false;
		emailBox.InputScope = Scope(InputScopeNameValue.EmailSmtpAddress);
		Label(emailBox, "si-email", "Email");
		// Pushes each user edit to the model. When the next view echoes the same text back, Put
		// sees it unchanged and leaves the caret alone.
		emailBox.TextChanged += (_, _) => { if (!painting) model?.SetSignInEmail(emailBox.Text); };
		// Enter in the box runs the same send command as the Send button.
		emailBox.KeyDown += (_, e) => OnEnter(e, () => Send(model?.SendSignInAsync(CancellationToken.None)));
		Primary(sendButton, "Send", "si-send", () => Send(model?.SendSignInAsync(CancellationToken.None)));
		emailEntry.Children.Add(emailBox);
		emailEntry.Children.Add(sendButton);

		pairingBox.Header = "Pairing code";
		pairingBox.PlaceholderText = "XXXX-XXXX";
		// Letters typed into this box become upper case before TextChanged passes them to the
		// model.
		pairingBox.CharacterCasing = CharacterCasing.Upper;
		pairingBox.IsSpellCheckEnabled = false;
		pairingBox.IsTextPredictionEnabled = false;
		pairingBox.FontFamily = (FontFamily)Application.Current.Resources["AgFontMono"];
		Label(pairingBox, "si-pairing", "Pairing code");
		pairingBox.TextChanged += (_, _) => { if (!painting) model?.SetPairingDraft(pairingBox.Text); };
		// Enter and the Sign in button both run the pairing sign-in command.
		pairingBox.KeyDown += (_, e) => OnEnter(e, () => Send(model?.SignInWithPairingAsync(CancellationToken.None)));
		Primary(pairButton, "Sign in", "si-pair", () => Send(model?.SignInWithPairingAsync(CancellationToken.None)));
		pairingHelp.Style = AgResources.Style("AgHelp");
		pairingHelp.TextWrapping = TextWrapping.Wrap;
		Ids.Name(pairingHelp, "si-pairing-help");
		pairingEntry.Children.Add(pairingBox);
		pairingEntry.Children.Add(pairingHelp);
		pairingEntry.Children.Add(pairButton);

		// Starts collapsed; Say shows it and announces it assertively when the view has an error.
		LiveLine(signInError, "si-error", "AgDangerInkBrush", assertive: true);
		// These links only switch the entry mode in the model. PaintSignIn then swaps which entry
		// is visible and moves focus.
		Link(usePairing, "Use a pairing code", "si-use-pairing", () => model?.SetSignInEntry(SignInEntry.Pairing));
		Link(useEmail, "Use my email instead", "si-use-email", () => model?.SetSignInEntry(SignInEntry.Email));
		Link(seePlans, "See plans", "si-plans", OpenPlans);
		var links = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16 };
		links.Children.Add(usePairing);
		links.Children.Add(useEmail);
		links.Children.Add(seePlans);

		signInCard.Rows.Add(emailEntry);
		signInCard.Rows.Add(pairingEntry);
		signInCard.Rows.Add(signInError);
		signInCard.Rows.Add(links);
		root.Children.Add(signInCard);
	}

	private void BuildCheck()
	{
		checkCard.CardId = "ce-card";
		checkCard.Title = "Check your email";
		checkCard.Glyph = "\uE715";

		checkBody.Style = AgResources.Style("AgBody");
		checkBody.TextWrapping = TextWrapping.Wrap;
		Ids.Name(checkBody, "ce-body");

		// The two words are large, in the accent colour and selectable. PaintCheck sets their
		// automation name to the same words.
		words.FontFamily = (FontFamily)Application.Current.Resources["AgFontDisplay"];
		words.FontSize = 28;
		words.FontWeight = FontWeights.SemiBold;
		words.Foreground = Brushes.Get("AgAccentInkBrush");
		words.IsTextSelectionEnabled = true;
		Ids.Name(words, "ce-words");

		// The sentence is built from runs so that "Approve" can be bold. Its automation name is
		// set explicitly as the same sentence in plain text.
		var verification = new TextBlock { Style = AgResources.Style("AgBody"), TextWrapping = TextWrapping.Wrap };
		verification.Inlines.Add(new Run { Text = "Tap " });
		verification.Inlines.Add(new Bold { Inlines = { new Run { Text = "Approve" } } });
		verification.Inlines.Add(new Run { Text = " in the email if it shows these same two words. Or type the 6-digit code from the email." });
		AutomationProperties.SetName(verification, "Tap Approve in the email if it shows these same two words. Or type the 6-digit code from the email.");

		Ids.Name(clipboardBar, "ce-clipboard");
		AutomationProperties.SetLiveSetting(clipboardBar, AutomationLiveSetting.Polite);
		var use = new Button { Content = "Use it", Style = AgResources.ButtonStyle(AgButtonKind.Primary) };
		Label(use, "ce-clipboard-use", "Use it");
		// Use it runs the model's clipboard-code command. PaintCheck hides the bar when the view
		// has no clipboard offer.
		use.Click += (_, _) => Send(model?.UseClipboardCodeAsync(CancellationToken.None));
		clipboardBar.ActionButton = use;
		// Hiding the bar inside PaintCheck happens while painting is true. The guard keeps that
		// close from being reported as the user dismissing the offer.
		clipboardBar.Closed += (_, _) => { if (!painting) model?.DismissClipboard(); };

		codeBox.Header = "6-digit code";
		codeBox.PlaceholderText = "000 000";
		codeBox.InputScope = Scope(InputScopeNameValue.Number);
		codeBox.IsSpellCheckEnabled = false;
		codeBox.IsTextPredictionEnabled = false;
		codeBox.Width = 160;
		codeBox.HorizontalAlignment = HorizontalAlignment.Left;
		codeBox.FontFamily = (FontFamily)Application.Current.Resources["AgFontMono"];
		Label(codeBox, "ce-code", "6-digit code");
		// Unlike the other boxes, each change here starts an asynchronous model call rather than a
		// plain setter.
		codeBox.TextChanged += (_, _) => { if (!painting) Send(model?.SetSignInCodeAsync(codeBox.Text, CancellationToken.None)); };
		codeBox.KeyDown += (_, e) => OnEnter(e, () => Send(model?.SubmitAsync(CancellationToken.None)));
		Primary(submitButton, "Sign in", "ce-submit", () => Send(model?.SubmitAsync(CancellationToken.None)));
		// Both are bottom-aligned so the button lines up with the text box, not with the box's
		// header.
		var entry = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, VerticalAlignment = VerticalAlignment.Bottom };
		entry.Children.Add(codeBox);
		submitButton.VerticalAlignment = VerticalAlignment.Bottom;
		entry.Children.Add(submitButton);

		LiveLine(codeError, "ce-error", "AgDangerInkBrush", assertive: true);
		// A polite live region. PaintCheck announces it only when waiting switches on.
		waitingText.Text = "Waiting for approval…";
		waitingText.Style = AgResources.Style("AgHelp");
		waitingText.VerticalAlignment = VerticalAlignment.Center;
		AutomationProperties.SetLiveSetting(waitingText, AutomationLiveSetting.Polite);
		waitingRow.Children.Add(new ProgressRing { IsActive = true, Width = 16, Height = 16 });
		waitingRow.Children.Add(waitingText);
		Ids.Name(waitingRow, "ce-waiting");

		Link(sendAgain, "Send again", "ce-send-again", () => Send(model?.SendSignInAgainAsync(CancellationToken.None)));
		// Leaving the check step runs the model's cancel command.
		Link(differentEmail, "Use a different email", "ce-different", () => Send(model?.CancelSignInAsync(CancellationToken.None)));
		var links = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16 };
		links.Children.Add(sendAgain);
		links.Children.Add(differentEmail);

		var spam = new TextBlock { Text = "No email? Check spam or junk, and make sure it's the email you bought with. The email can take a minute.", Style = AgResources.Style("AgHelp"), TextWrapping = TextWrapping.Wrap };
		Ids.Name(spam, "ce-no-email");

		checkCard.Rows.Add(checkBody);
		checkCard.Rows.Add(words);
		checkCard.Rows.Add(verification);
		checkCard.Rows.Add(clipboardBar);
		checkCard.Rows.Add(entry);
		checkCard.Rows.Add(codeError);
		checkCard.Rows.Add(waitingRow);
		checkCard.Rows.Add(links);
		checkCard.Rows.Add(spam);
		root.Children.Add(checkCard);
	}

	private void BuildPlanFull()
	{
		planFullCard.CardId = "plf-card";
		planFullCard.Title = "Your plan is full";
		planFullCard.Glyph = "\uE7BA";
		planFullBody.Style = AgResources.Style("AgBody");
		planFullBody.TextWrapping = TextWrapping.Wrap;
		AutomationProperties.SetLiveSetting(planFullBody, AutomationLiveSetting.Polite);
		Ids.Name(planFullBody, "plf-body");
		// This local waiting label is separate from the check card's waitingText field. It has no
		// dynamic text and is always visible within the card.
		var waiting = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
		waiting.Children.Add(new ProgressRing { IsActive = true, Width = 16, Height = 16 });
		var waitingText = new TextBlock { Text = "Waiting for a free place…", Style = AgResources.Style("AgHelp"), VerticalAlignment = VerticalAlignment.Center };
		AutomationProperties.SetLiveSetting(waitingText, AutomationLiveSetting.Polite);
		waiting.Children.Add(waitingText);
		Ids.Name(waiting, "plf-waiting");
		var plans = new Button();
		Primary(plans, "See plans", "plf-plans", OpenPlans);
		var cancel = new Button { Content = "Cancel", Style = AgResources.ButtonStyle(AgButtonKind.Secondary) };
		Label(cancel, "plf-cancel", "Cancel");
		// Cancel here runs the same cancel command as Use a different email.
		cancel.Click += (_, _) => Send(model?.CancelSignInAsync(CancellationToken.None));
		var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
		actions.Children.Add(plans);
		actions.Children.Add(cancel);

		planFullCard.Rows.Add(planFullBody);
		planFullCard.Rows.Add(planFullRows);
		planFullCard.Rows.Add(waiting);
		planFullCard.Rows.Add(actions);
		root.Children.Add(planFullCard);
	}

	private void BuildChoice()
	{
		// Chosen passes the picked resolution to the model. The acknowledgement tick, Confirm and
		// closing the confirm step each map to their own model call.
		choice.Chosen += (_, resolution) => Send(model?.ChooseSignInAsync(resolution, CancellationToken.None));
		choice.AckChanged += (_, ticked) => model?.SetSignInFreshAck(ticked);
		choice.ConfirmPressed += (_, _) => Send(model?.ConfirmSignInFreshAsync(CancellationToken.None));
		choice.ConfirmClosed += (_, _) => model?.CloseSignInFreshConfirm();
		root.Children.Add(choice);
	}

	private void BuildSignedIn()
	{
		// Centring the transform makes the scale animation grow from the mark's middle. The Raw
		// view keeps the decorative mark out of the control view that screen readers walk.
		signedInMark.RenderTransformOrigin = new Point(0.5, 0.5);
		signedInMark.RenderTransform = new ScaleTransform();
		AutomationProperties.SetAccessibilityView(signedInMark, AccessibilityView.Raw);
		signedInText.Style = AgResources.Style("AgBody");
		signedInText.FontSize = 16;
		signedInText.TextWrapping = TextWrapping.Wrap;
		signedInText.VerticalAlignment = VerticalAlignment.Center;
		// PaintSignedIn announces this text only on arrival at SignedIn.
		AutomationProperties.SetLiveSetting(signedInText, AutomationLiveSetting.Polite);
		Ids.Name(signedInText, "si-signed-in");
		signedIn.Children.Add(signedInMark);
		signedIn.Children.Add(signedInText);
		root.Children.Add(signedIn);
	}

	private void BuildAccount()
	{
		accountCard.CardId = "ac-card";
		accountCard.Title = "Account";
		accountCard.Glyph = "\uE77B";

		Ids.Name(overPlan, "ac-over-plan");
		AutomationProperties.SetLiveSetting(overPlan, AutomationLiveSetting.Polite);
		signedInAs.Style = AgResources.Style("AgBody");
		Ids.Name(signedInAs, "ac-signed-in-as");
		planLine.Style = AgResources.Style("AgHelp");
		Ids.Name(planLine, "ac-plan");

		manageAccount.Content = "Manage account";
		manageAccount.Style = AgResources.ButtonStyle(AgButtonKind.Secondary);
		Label(manageAccount, "ac-manage", "Manage account");
		// The tooltip repeats manageHelp's text. PaintAccount shows and hides both together with
		// the button.
		ToolTipService.SetToolTip(manageAccount, "Your plan, devices and settings. You'll sign in with your email there.");
		manageAccount.Click += (_, _) => OpenAccount();
		manageHelp.Text = "Your plan, devices and settings. You'll sign in with your email there.";
		manageHelp.Style = AgResources.Style("AgHelp");
		manageHelp.TextWrapping = TextWrapping.Wrap;
		addDevice.Content = "Add a device";
		addDevice.Style = AgResources.ButtonStyle(AgButtonKind.Secondary);
		Label(addDevice, "ac-add-device", "Add a device");
		addDevice.Click += (_, _) => Send(model?.OpenAddDeviceAsync(CancellationToken.None));
		signOut.Content = "Sign out of this PC";
		signOut.Style = AgResources.ButtonStyle(AgButtonKind.DangerQuiet);
		Label(signOut, "ac-sign-out", "Sign out of this PC");
		// Sign out runs a model command. PaintAccount controls whether it is enabled, from
		// SignOutEnabled.
		signOut.Click += (_, _) => Send(model?.SignOutAsync(CancellationToken.None));
		signOutOff.Text = "Signing out is off while this PC is protected.";
		signOutOff.Style = AgResources.Style("AgHelp");
		signOutOff.TextWrapping = TextWrapping.Wrap;
		Ids.Name(signOutOff, "ac-sign-out-off");
		// Links the explanation to the sign-out button, so a screen reader reads why the button is
		// disabled.
		AutomationProperties.GetDescribedBy(signOut).Add(signOutOff);
		LiveLine(accountError, "ac-error", "AgDangerInkBrush", assertive: true);
		var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
		actions.Children.Add(manageAccount);
		actions.Children.Add(addDevice);
		actions.Children.Add(signOut);

		accountCard.Rows.Add(overPlan);
		accountCard.Rows.Add(signedInAs);
		accountCard.Rows.Add(planLine);
		accountCard.Rows.Add(actions);
		accountCard.Rows.Add(manageHelp);
		accountCard.Rows.Add(signOutOff);
		accountCard.Rows.Add(accountError);
		root.Children.Add(accountCard);
	}

	private void BuildDevices()
	{
		devicesCard.CardId = "dv-card";
		devicesCard.Title = "Devices";
		devicesCard.Glyph = "\uE977";
		// Three 40-pixel rounded bars stand in for device rows while Loading is true.
		for (var placeholder = 0; placeholder < 3; placeholder++)
			loadingRows.Children.Add(new Border { Height = 40, CornerRadius = new CornerRadius(6), Background = Brushes.Get("AgRaisedBrush") });
		Ids.Name(loadingRows, "dv-loading");
		AutomationProperties.SetName(loadingRows, "Devices");
		var offline = new TextBlock { Text = "Can't load your devices right now.", Style = AgResources.Style("AgBody"), TextWrapping = TextWrapping.Wrap };
		AutomationProperties.SetLiveSetting(offline, AutomationLiveSetting.Polite);
		var retry = new Button { Content = "Try again", Style = AgResources.ButtonStyle(AgButtonKind.Secondary) };
		Label(retry, "dv-retry", "Try again");
		// Retry reloads the account, which is expected to replace the offline row with loading or
		// real rows.
		retry.Click += (_, _) => Send(model?.ReloadAccountAsync(CancellationToken.None));
		offlineRow.Children.Add(offline);
		offlineRow.Children.Add(retry);
		Ids.Name(offlineRow, "dv-offline");

		devicesCard.Rows.Add(loadingRows);
		devicesCard.Rows.Add(offlineRow);
		devicesCard.Rows.Add(deviceRows);
		root.Children.Add(devicesCard);
	}

	// ---------- paint ----------

	private void PaintSignIn(SignInView next, SignInView previous)
	{
		// Sets entry-mode visibility, the box texts, enabled states and the error line.
		var pairing = next.Entry == SignInEntry.Pairing;
		Visible(emailEntry, !pairing);
		Visible(pairingEntry, pairing);
		Visible(usePairing, !pairing);
		Visible(useEmail, pairing);
		Put(emailBox, next.Email);
		Put(pairingBox, next.Pairing);
		pairingHelp.Text = next.PairingHelp;
		Visible(pairingHelp, next.PairingHelp.Length > 0);
		// The text boxes lock while sending. The buttons follow the model's own SendEnabled and
		// PairEnabled flags.
		emailBox.IsEnabled = next.ControlsEnabled && !next.Sending;
		pairingBox.IsEnabled = next.ControlsEnabled && !next.Sending;
		sendButton.IsEnabled = next.SendEnabled;
		pairButton.IsEnabled = next.PairEnabled;
		// Passing the previous error means an unchanged error is redrawn but not announced again.
		Say(signInError, next.Error, previous.Error);
		// Focus follows a switch of entry mode only while the Sign in card is the one shown.
		// Clicking Use a pairing code, for example, lands in the pairing box.
		if (pairing != (previous.Entry == SignInEntry.Pairing) && next.Card == SignInCard.SignIn)
			(pairing ? (Control)pairingBox : emailBox).Focus(FocusState.Programmatic);
	}

	private void PaintCheck(SignInView next, SignInView previous)
	{
		checkBody.Text = next.CheckBody;
		words.Text = next.Words;
		AutomationProperties.SetName(words, next.Words);
		clipboardBar.Message = next.ClipboardOffer;
		// The bar is opened and made visible together from one condition, so an empty offer hides
		// it both ways.
		clipboardBar.IsOpen = next.ClipboardOffer.Length > 0;
		Visible(clipboardBar, next.ClipboardOffer.Length > 0);
		Put(codeBox, next.Code);
		codeBox.IsEnabled = next.CodeEnabled;
		submitButton.IsEnabled = next.SubmitEnabled;
		Visible(waitingRow, next.ShowWaiting);
		// Announced on the rising edge only. A repaint while already waiting stays silent.
		if (next.ShowWaiting && !previous.ShowWaiting) Announce(waitingText);
		// Compared with the previous view's code error, so a repeated identical error is shown
		// without being read out again.
		Say(codeError, next.CodeError, previous.CodeError);
		sendAgain.IsEnabled = next.SendAgainEnabled;
		// Use a different email follows the general ControlsEnabled flag, while Send again has its
		// own flag.
		differentEmail.IsEnabled = next.ControlsEnabled;
	}

	private void PaintPlanFull(SignInView next)
	{
		// Rows are cleared and rebuilt on every Show. readOnly removes only the Rename button; a
		// row whose CanRemove is true still gets Remove.
		planFullBody.Text = next.PlanFullBody;
		planFullRows.Children.Clear();
		foreach (var row in next.PlanFullDevices)
			planFullRows.Children.Add(DeviceLine(row, readOnly: true));
	}

	private void PaintSignedIn(SignInView next, bool cardChanged)
	{
		// The text is refreshed on every paint, before the early return below.
		signedInText.Text = next.SignedInText;
		// The mark is animated and the text announced only when the view has just moved to
		// SignedIn. Other repaints only refresh the text.
		if (!cardChanged || next.Card != SignInCard.SignedIn) return;
		Announce(signedInText);
		var scale = (ScaleTransform)signedInMark.RenderTransform;
		// With motion off, the mark is set straight to its final scale and opacity, so it never
		// stays small or faded.
		if (!Motion.Enabled)
		{
			scale.ScaleX = 1;
			scale.ScaleY = 1;
			signedInMark.Opacity = 1;
			return;
		}
		// Three 250 ms animations share one ease-out curve. They take the scale from 0.6 and the
		// opacity from 0 up to 1 together.
		var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
		var storyboard = new Storyboard();
		foreach (var (target, property, from) in new (DependencyObject, string, double)[]
		{
			(scale, "ScaleX", 0.6), (scale, "ScaleY", 0.6), (signedInMark, "Opacity", 0)
		})
		{
			var animation = new DoubleAnimation
			{
				From = from,
				To = 1,
				Duration = new Duration(TimeSpan.FromMilliseconds(250)),
				EasingFunction = ease,
			};
			Storyboard.SetTarget(animation, target);
			Storyboard.SetTargetProperty(animation, property);
			storyboard.Children.Add(animation);
		}
		storyboard.Begin();
	}

	private void PaintAccount(SignInView next)
	{
		var account = next.Account;
		// The over-plan warning, signed-in line and plan line each hide when their text is empty.
		overPlan.Message = account.OverPlan;
		Visible(overPlan, account.OverPlan.Length > 0);
		signedInAs.Text = account.SignedInAs;
		planLine.Text = account.PlanLine;
		Visible(signedInAs, account.SignedInAs.Length > 0);
		Visible(planLine, account.PlanLine.Length > 0);
		Visible(manageAccount, account.ShowManage);
		Visible(manageHelp, account.ShowManage);
		// Manage account follows the general ControlsEnabled flag, while Add a device and Sign out
		// use the account's own flags.
		manageAccount.IsEnabled = next.ControlsEnabled;
		addDevice.IsEnabled = account.AddDeviceEnabled;
		signOut.IsEnabled = account.SignOutEnabled;
		Visible(signOutOff, account.SignOutOff.Length > 0);
		// Without a signed-in name, Add a device and Sign out are hidden as well.
		Visible(addDevice, account.SignedInAs.Length > 0);
		Visible(signOut, account.SignedInAs.Length > 0);
		// Compares against the text the line shows right now, before Say overwrites it. The same
		// error on later paints is therefore not announced again.
		Say(accountError, account.Error, accountError.Text);
	}

	private void PaintDevices(SignInView next)
	{
		var account = next.Account;
		// Each of the three rows follows its own flag, so more than one can show at once if the
		// model sets them that way.
		Visible(loadingRows, account.Loading);
		Visible(offlineRow, account.Offline);
		Visible(deviceRows, account.Devices.Count > 0);
		// Rows are rebuilt only when the model hands a different list instance or renaming starts
		// or stops. A list changed in place is not repainted. Rebuilding during typing would
		// replace the rename box and lose its caret and focus, so otherwise only its text and the
		// Save button's enabled state are synced.
		if (ReferenceEquals(shownRows, account.Devices) && shownRenaming == account.Renaming)
		{
			// Put skips the write when the text already matches, so the caret stays where the user
			// is typing.
			if (renameBox is not null) Put(renameBox, account.RenameText);
			if (renameSave is not null) renameSave.IsEnabled = account.SaveEnabled;
			return;
		}
		shownRows = account.Devices;
		// True only on the transition into rename mode, which is the one time the new box should
		// take focus.
		var freshRename = account.Renaming && !shownRenaming;
		shownRenaming = account.Renaming;
		// RenameLine sets these again when it builds the row of this device in rename mode;
		// otherwise they stay null.
		renameBox = null;
		renameSave = null;
		deviceRows.Children.Clear();
		foreach (var row in account.Devices)
			deviceRows.Children.Add(row.ThisDevice && account.Renaming ? RenameLine(row, account) : DeviceLine(row, readOnly: false));
		if (freshRename && renameBox is { } box)
			_ = DispatcherQueue.TryEnqueue(() => box.Focus(FocusState.Programmatic));
	}

	private FrameworkElement DeviceLine(DeviceRow row, bool readOnly)
	{
		// The icon and action columns size to their content, while the names column takes the
		// remaining width.
		var grid = new Grid { ColumnSpacing = 12, MinHeight = 40 };
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
		var icon = AgResources.Icon(row.Platform switch
		{
			DevicePlatform.Macos => GlyphMac,
			DevicePlatform.Android => GlyphPhone,
			_ => GlyphWindows,
		}, 20, "AgMutedBrush");
		icon.VerticalAlignment = VerticalAlignment.Center;
		AutomationProperties.SetAccessibilityView(icon, AccessibilityView.Raw);
		grid.Children.Add(icon);
		var names = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
		names.Children.Add(new TextBlock { Text = row.Name, Style = AgResources.Style("AgBody"), TextWrapping = TextWrapping.Wrap });
		names.Children.Add(new TextBlock { Text = row.Detail, Style = AgResources.Style("AgHelp") });
		Grid.SetColumn(names, 1);
		grid.Children.Add(names);
		// The row reads as one automation name. A device "Laptop" with detail "Windows" gives
		// "Laptop. Windows"; with an empty detail it is just "Laptop".
		AutomationProperties.SetName(grid, row.Detail.Length > 0 ? row.Name + ". " + row.Detail : row.Name);
		Ids.Name(grid, "dv-row-" + row.DeviceId);
		var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
		if (row.ThisDevice && !readOnly)
		{
			var rename = new Button { Content = "Rename", Style = AgResources.ButtonStyle(AgButtonKind.Quiet) };
			Label(rename, "dv-rename", "Rename " + row.Name);
			// Enabled state is read from the current view when the row is built. Repaints that
			// keep the same list and rename state do not rebuild the row.
			rename.IsEnabled = view.ControlsEnabled;
			rename.Click += (_, _) => model?.StartRename();
			actions.Children.Add(rename);
		}
		if (row.CanRemove)
		{
			var remove = new Button { Content = "Remove", Style = AgResources.ButtonStyle(AgButtonKind.DangerQuiet) };
			Label(remove, "dv-remove-" + row.DeviceId, "Remove " + row.Name);
			remove.IsEnabled = view.ControlsEnabled;
			// Removal goes through a confirm dialog before any model call.
			remove.Click += (_, _) => Send(ConfirmRemoveAsync(row));
			actions.Children.Add(remove);
		}
		Grid.SetColumn(actions, 2);
		grid.Children.Add(actions);
		return grid;
	}

	private FrameworkElement RenameLine(DeviceRow row, AccountView account)
	{
		// Starts from the model's rename text, capped at 40 characters.
		var box = new TextBox { Text = account.RenameText, MaxLength = 40, IsSpellCheckEnabled = false };
		Label(box, "dv-rename-box", "Rename");
		box.TextChanged += (_, _) => { if (!painting) model?.SetRenameText(box.Text); };
		box.KeyDown += (_, e) =>
		{
			// Escape is marked handled and cancels the rename. Any other key falls through to the
			// Enter check, which saves.
			if (e.Key == VirtualKey.Escape) { e.Handled = true; model?.CancelRename(); return; }
			OnEnter(e, () => Send(model?.SaveRenameAsync(CancellationToken.None)));
		};
		// Remembered so that later repaints can update the box and the Save button without
		// rebuilding the row.
		renameBox = box;
		var save = new Button { Content = "Save", Style = AgResources.ButtonStyle(AgButtonKind.Primary), IsEnabled = account.SaveEnabled };
		renameSave = save;
		Label(save, "dv-rename-save", "Save");
		save.Click += (_, _) => Send(model?.SaveRenameAsync(CancellationToken.None));
		var cancel = new Button { Content = "Cancel", Style = AgResources.ButtonStyle(AgButtonKind.Secondary) };
		Label(cancel, "dv-rename-cancel", "Cancel");
		cancel.Click += (_, _) => model?.CancelRename();
		var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
		box.Width = 280;
		panel.Children.Add(box);
		panel.Children.Add(save);
		panel.Children.Add(cancel);
		Ids.Name(panel, "dv-row-" + row.DeviceId);
		return panel;
	}

	private async Task ConfirmRemoveAsync(DeviceRow row)
	{
		// Nothing happens while the panel has no XamlRoot, for example before it is in a window,
		// or while no model is attached.
		if (XamlRoot is null || model is null) return;
		var lines = new StackPanel { Spacing = 12 };
		foreach (var paragraph in row.RemoveConfirm)
			lines.Children.Add(new TextBlock { Text = paragraph, Style = AgResources.Style("AgBody"), TextWrapping = TextWrapping.Wrap });
		var dialog = new ContentDialog
		{
			XamlRoot = XamlRoot, Style = AgResources.Style("AgContentDialogStyle"), Content = lines,
			PrimaryButtonText = "Remove", PrimaryButtonStyle = AgResources.ButtonStyle(AgButtonKind.Danger),
			CloseButtonText = "Cancel", DefaultButton = ContentDialogButton.Close,
		};
		AutomationProperties.SetAutomationId(dialog, "dlg-dv-remove");
		// The first confirm paragraph names the dialog, so RemoveConfirm must hold at least one
		// entry.
		AutomationProperties.SetName(dialog, row.RemoveConfirm[0]);
		DialogGate.NameButtons(dialog, "dlg-dv-remove-yes", "dlg-dv-remove-no");
		// Only the primary Remove button removes the device. Cancel, which is the default button,
		// leaves everything as it was.
		if (await DialogGate.ShowAsync(dialog) == ContentDialogResult.Primary)
			await model.RemoveDeviceAsync(row.DeviceId, CancellationToken.None);
	}

	private void PaintAddDevice(SignInView next)
	{
		var add = next.AddDevice;
		// A null AddDevice closes any open dialog. The finally block in ShowAddDeviceAsync then
		// clears addDialog and tells the model it is closed.
		if (add is null)
		{
			addDialog?.Hide();
			return;
		}
		addCode.Text = add.Code;
		AutomationProperties.SetName(addCode, add.Code);
		// The code and its single-use note appear together, only once a code exists.
		Visible(addCode, add.Code.Length > 0);
		Visible(addOnce, add.Code.Length > 0);
		Visible(addMaking, add.Making);
		Visible(addExpired, add.Expired);
		if (add.Expired && addExpired.Children[0] is TextBlock expired) Announce(expired);
		// ShowAddDeviceAsync sets addDialog before its first await, so the field is already set
		// when this call returns. A repaint straight after does not start a second dialog.
		if (addDialog is null && XamlRoot is not null) Send(ShowAddDeviceAsync());
	}

	/// <summary>
	/// Builds a new dialog around the shared add-device elements. Their current state was already
	/// set by PaintAddDevice.
	/// </summary>
	private async Task ShowAddDeviceAsync()
	{
		var panel = new StackPanel { Spacing = 12 };
		var steps = new TextBlock { Style = AgResources.Style("AgBody"), TextWrapping = TextWrapping.Wrap };
		steps.Inlines.Add(new Run { Text = "On the new device, open TalbeRia, choose " });
		steps.Inlines.Add(new Bold { Inlines = { new Run { Text = "Use a pairing code" } } });
		steps.Inlines.Add(new Run { Text = ", and type:" });
		panel.Children.Add(steps);
		addCode.FontFamily = (FontFamily)Application.Current.Resources["AgFontMono"];
		addCode.FontSize = 32;
		addCode.IsTextSelectionEnabled = true;
		Ids.Name(addCode, "dlg-ad-code");
		addOnce.Text = "This code works once, for 5 minutes.";
		addOnce.Style = AgResources.Style("AgHelp");
		// The expired message and its Make a new code button are created once, on the first
		// dialog, and reused afterwards.
		if (addExpired.Children.Count == 0)
		{
			var text = new TextBlock { Text = "This code expired.", Style = AgResources.Style("AgBody") };
			AutomationProperties.SetLiveSetting(text, AutomationLiveSetting.Assertive);
			var again = new Button { Content = "Make a new code", Style = AgResources.ButtonStyle(AgButtonKind.Primary) };
			Label(again, "dlg-ad-new", "Make a new code");
			again.Click += (_, _) => Send(model?.MakeNewPairingCodeAsync(CancellationToken.None));
			addExpired.Children.Add(text);
			addExpired.Children.Add(again);
		}
		// A XAML element can have only one parent. The shared elements are taken out of the
		// previous dialog's panel before they join this one.
		Detach(addCode);
		Detach(addMaking);
		Detach(addOnce);
		Detach(addExpired);
		panel.Children.Add(addMaking);
		panel.Children.Add(addCode);
		panel.Children.Add(addOnce);
		panel.Children.Add(addExpired);
		var dialog = new ContentDialog
		{
			XamlRoot = XamlRoot, Style = AgResources.Style("AgContentDialogStyle"),
			Title = new TextBlock { Text = "Add a device", Style = AgResources.Style("AgDialogTitle") },
			Content = panel, CloseButtonText = "Done", DefaultButton = ContentDialogButton.Close,
		};
		AutomationProperties.SetAutomationId(dialog, "dlg-add-device");
		AutomationProperties.SetName(dialog, "Add a device");
		DialogGate.NameButtons(dialog, null, "dlg-ad-done");
		addDialog = dialog;
		// The finally block runs however the dialog ends, whether through Done, Escape or a Hide
		// from PaintAddDevice, so the model always learns that it closed.
		try { await DialogGate.ShowAsync(dialog); }
		finally { addDialog = null; model?.CloseAddDevice(); }
	}

	// ---------- helpers ----------

	private void FocusCard(SignInCard card)
	{
		// Only the Sign in and Check email cards have a box to focus. On Sign in, the box depends
		// on the current entry mode.
		Control? target = card switch
		{
			SignInCard.SignIn => view.Entry == SignInEntry.Pairing ? pairingBox : emailBox,
			SignInCard.CheckEmail => codeBox,
			_ => null,
		};
		// Queued so that focus lands after the newly visible card has been laid out.
		if (target is not null) _ = DispatcherQueue.TryEnqueue(() => target.Focus(FocusState.Programmatic));
	}

	// "See plans" opens the buying site (/buy).
	private void OpenPlans() => Send(Windows.System.Launcher.LaunchUriAsync(new Uri("https://talberia.example/buy"))
		.AsTask());

	/// <summary>
	/// Does nothing unless the last view allows managing. The address opened comes from that view's
	/// ManageUrl.
	/// </summary>
	private void OpenAccount()
	{
		if (view.Account.ShowManage)
			Send(Windows.System.Launcher.LaunchUriAsync(new Uri(view.Account.ManageUrl)).AsTask());
	}

	/// <summary>
	/// Gives a message line its help style, colour and live setting, and collapses it until Say
	/// gives it text.
	/// </summary>
	private static void LiveLine(TextBlock line, string id, string brush, bool assertive)
	{
		line.Style = AgResources.Style("AgHelp");
		line.Foreground = Brushes.Get(brush);
		line.TextWrapping = TextWrapping.Wrap;
		line.Visibility = Visibility.Collapsed;
		AutomationProperties.SetLiveSetting(line, assertive ? AutomationLiveSetting.Assertive : AutomationLiveSetting.Polite);
		Ids.Name(line, id);
	}

	// Writes a message into a line and announces it only when the text is new.
	private static void Say(TextBlock line, string text, string before)
	{
		line.Text = text;
		Visible(line, text.Length > 0);
		// For example, "Wrong code" shown twice in a row is announced once. Changing it to "Code
		// expired" announces again.
		if (text.Length > 0 && text != before) Announce(line);
	}

	/// <summary>
	/// Raises a live-region change so that screen readers read the element's current text. If no
	/// peer can be obtained, nothing is raised.
	/// </summary>
	private static void Announce(FrameworkElement element)
	{
		// Use the peer the element already has, else make one.
		var peer = FrameworkElementAutomationPeer.FromElement(element)
			?? FrameworkElementAutomationPeer.CreatePeerForElement(element);
		peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
	}

	private static void Detach(FrameworkElement element)
	{
		// Removes the element from a panel parent. Elements with no parent, or a non-panel parent,
		// are left where they are.
		if (element.Parent is Panel panel) panel.Children.Remove(element);
	}

	private static void Visible(UIElement element, bool on) => element.Visibility = on ? Visibility.Visible : Visibility.Collapsed;

	// Put the model's text into a box without echoing the change back as a keystroke.
	private void Put(TextBox box, string text)
	{
		// Equal text returns early so the caret stays where the user put it.
		if (box.Text == text) return;
		// Restores the earlier flag rather than clearing it, so a call made inside Show leaves
		// painting true for the rest of that paint.
		var woken = painting;
		painting = true;
		box.Text = text;
		// After a programmatic write, the caret moves to the end of the new text.
		box.SelectionStart = text.Length;
		painting = woken;
	}

	/// <summary>
	/// Only Enter is consumed; every other key goes on to the control.
	/// </summary>
	private static void OnEnter(KeyRoutedEventArgs e, Action act)
	{
		if (e.Key != VirtualKey.Enter) return;
		e.Handled = true;
		act();
	}

	private static void Label(FrameworkElement element, string id, string name)
	{
		Ids.Name(element, id);
		AutomationProperties.SetName(element, name);
	}

	/// <summary>
	/// Sets the text, primary style, automation id and name, and click handler in one step, with
	/// the name equal to the visible text.
	/// </summary>
	private static void Primary(Button button, string text, string id, Action click)
	{
		button.Content = text;
		button.Style = AgResources.ButtonStyle(AgButtonKind.Primary);
		Label(button, id, text);
		button.Click += (_, _) => click();
	}

	/// <summary>
	/// Links get a quiet style and 4 pixels of vertical padding, with the name equal to the visible
	/// text.
	/// </summary>
	private static void Link(HyperlinkButton link, string text, string id, Action click)
	{
		link.Content = text;
		link.Style = AgResources.QuietLinkStyle();
		link.Padding = new Thickness(0, 4, 0, 4);
		Label(link, id, text);
		link.Click += (_, _) => click();
	}

	private static InputScope Scope(InputScopeNameValue value) => new() { Names = { new InputScopeName(value) } };

	/// <summary>
	/// A null task, such as when no model is attached yet, is dropped. Every other task is passed
	/// to MainWindow.Run.
	/// </summary>
	private static void Send(Task? task)
	{
		if (task is not null) MainWindow.Run(task);
	}
}
