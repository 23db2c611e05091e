/*
 * Holds customer-facing wording for the Control Panel as public constants, grouped under section
 * headers by page, dialog and shared control, along with a few numeric limits, link targets and a
 * file extension. There are no methods, fields or state. Each member is a compile-time value that
 * other code reads by name. Some strings are pieces meant to be shown together: a lead ending in a
 * space followed by a bold word and a tail, lowercase fragments that sit inside a longer sentence,
 * or text with a {0} format slot. Many limits a user reads, like 15 minutes or 6 digits, exist
 * here only as words repeated across several constants.
 */
namespace TalbeRia.ControlPanel;

/// <summary>The words the customer reads in the Control Panel.</summary>
public static partial class CustomerCopy
{
	// ---- Commitment ----
	public const string CmSubtitleLead = "You are at ";
	/// <summary>
	/// CmSubtitleLead, just above, ends in a trailing space, so whatever is placed straight after
	/// it needs no leading space of its own. Every member of the class is const, so the C# compiler
	/// copies each value into every assembly that reads it. A changed string therefore reaches
	/// another assembly only after that assembly is rebuilt.
	/// </summary>
	public const string CmSubtitleTier0 = "Every change applies at once. Raise your tier when you want lowering protection to take more than a click.";
	/// <summary>
	/// The frozen subtitle separates two kinds of change. Lowering protection is refused outright,
	/// while tier, password and contact changes keep following the tier's own rules.
	/// UnlockLockExtraFrozenOpen and CmWhenLockedOpen state the same split in shorter words, so a
	/// change to what a freeze blocks means editing all three texts.
	/// </summary>
	public const string CmSubtitleFrozen = "Your protection is locked, so nothing that lowers it is accepted until the lock ends. Your tier, password and contacts still follow your tier's rules.";
	/// <summary>
	/// Under an unlock session, tier, password and contact changes still ask for a confirm, and
	/// each one ends the session. CmSessionEnded and CmChangePasswordNote carry the ending half of
	/// that rule and need to stay in step with this sentence.
	/// </summary>
	public const string CmSubtitleSession = "Settings are unlocked. Tier, password and contact changes still ask you to confirm, and each one ends the session.";

	/// <summary>
	/// CmTiersTitle and CmTagYourTier hold the same two words as separate constants, so editing one
	/// leaves the other as it is. The same holds for many repeated words in this class, such as the
	/// several Cancel, Close and Frozen strings.
	/// </summary>
	public const string CmTiersTitle = "Your tier";
	public const string CmTiersDesc = "Higher tiers make it harder to lower your protection on impulse.";
	public const string CmTagYourTier = "Your tier";
	/// <summary>
	/// The badge strings that start with To (To lower, To shorten, To change and others further
	/// down) are bare infinitive phrases with no subject. They read as a label beside a control,
	/// not as a sentence, so a new badge in this family should keep that form.
	/// </summary>
	public const string CmBadgeToLower = "To lower";
	public const string CmTakesSession = "Settings are unlocked, so you can lower it now.";
	public const string CmDelayLabel = "Commitment delay";
	/// <summary>
	/// The 24-hour upper bound for the delay is written here only as words. ReasonWaitLapsed also
	/// speaks of 24 hours, but for how long a finished wait stays usable. That is a separate limit
	/// written with the same number, so changing one does not call for changing the other.
	/// </summary>
	public const string CmDelayHelpTier0 = "The commitment delay belongs to Tier 1. Raise to Tier 1 to set a wait of up to 24 hours.";
	/// <summary>
	/// This text says the wait can't be skipped. ReasonNotFinished and ReasonWaitPaused are the
	/// refusal texts for a wait that has not run out or is held, and UnlockRequestFootnote adds
	/// that cancelling and asking again starts the full wait over.
	/// </summary>
	public const string CmDelayHelpTier1 = "How long you wait between asking to unlock and choosing Activate. It can't be skipped.";
	public const string CmBadgeToShorten = "To shorten";
	public const string CmPartnerNameLabel = "Partner's first name";
	public const string CmPartnerEmailLabel = "Partner's email";
	/// <summary>
	/// This is a sample address for an empty field, not a recipient. WizardPartnerEmailPlaceholder
	/// holds the same text as a separate constant.
	/// </summary>
	public const string CmPartnerEmailPlaceholder = "partner@example.com";
	/// <summary>
	/// This text lists what a confirmed partner receives. The wizard's WizardPartnerEmailDesc gives
	/// a longer list that also names the reset code and says screen content is never sent. The two
	/// lists are not the same, so compare them before editing either one.
	/// </summary>
	public const string CmPartnerEmailDesc = "We email them a link to confirm, with what a partner does. Once they confirm: a code each time you ask to unlock, your settings after each unlock session, and an alert if TalbeRia is tampered with or this PC goes quiet.";
	public const string CmTierCancel = "Cancel";

	/// <summary>
	/// This reason is given after a rule change ends an unlock session. It matches the promise in
	/// CmSubtitleSession that each tier, password or contact change ends the session.
	/// </summary>
	public const string CmSessionEnded = "Settings are locked again, because the rules just changed.";
	/// <summary>
	/// The 1-to-40 name rule appears here word for word, and again in ReasonInvalidName and
	/// WizardNameRule. The three are independent constants, so a new limit means editing each of
	/// them.
	/// </summary>
	public const string CmNameRule = "Use 1 to 40 letters, numbers, or spaces for the name.";
	/// <summary>
	/// CmMailRule, ReasonInvalidEmail and WizardMailRule hold the same sentence as three separate
	/// constants.
	/// </summary>
	public const string CmMailRule = "That email address does not look right.";

	public const string CmPasswordTitle = "Master password";
	public const string CmPasswordTagSaved = "Saved";
	/// <summary>
	/// CmPasswordTagSaved and CmPasswordTagNotSet are the two states of one tag. CmPasswordRowSet
	/// and CmPasswordRowNone below are the matching row titles. CmPasswordRowResetPending adds a
	/// third row state for a password cleared by a support code.
	/// </summary>
	public const string CmPasswordTagNotSet = "Not set";
	public const string CmPasswordRowSet = "Your master password";
	public const string CmPasswordRowNone = "No master password yet";
	public const string CmPasswordSet = "Set master password";
	public const string CmPasswordSetNew = "Set a new password";
	/// <summary>
	/// CmPasswordChange and ChangePasswordButton hold the same text. CmPasswordSet and
	/// CmPasswordSetNew differ only in the word new, so the choice between them is made by whatever
	/// picks the label, not by these strings.
	/// </summary>
	public const string CmPasswordChange = "Change password";
	public const string CmBadgeToChange = "To change";
	public const string CmForgotLabel = "Forgot it?";
	public const string CmForgotButton = "Reset with a code";
	/// <summary>
	/// The text ends in a question mark followed by a space, so any link text placed straight after
	/// it joins without a space of its own.
	/// </summary>
	public const string CmNoCodeLead = "No way to get a code? ";
	public const string CmSupportLink = "Locked out? Contact support";

	public const string CmSetPasswordTitle = "Set a master password";
	public const string CmSetNewPasswordTitle = "Set a new master password";
	/// <summary>
	/// This says Tier 0 never asks for the password but raising the tier needs it.
	/// TierNeedsPassword and ReasonPasswordRequired are the refusal texts for the same rule.
	/// </summary>
	public const string CmSetPasswordBody = "Tier 0 never asks for it. You need it to raise your tier.";
	public const string CmSavePassword = "Save password";
	public const string CmPasswordSaved = "Master password saved.";
	public const string CmNewPasswordLabel = "New master password";
	/// <summary>
	/// The minimum of 4 characters is written as words here and in CmPasswordTooShort,
	/// ReasonTooShort, WizardPasswordDesc and WizardPasswordTooShort. Nothing ties these five
	/// constants together, so a new minimum means editing each one.
	/// </summary>
	public const string CmNewPasswordDesc = "At least 4 characters. Pick one you will remember: TalbeRia can't show it to you later.";
	public const string CmNewPasswordAgain = "Type it again";
	public const string CmPasswordTooShort = "Use at least 4 characters.";
	/// <summary>
	/// CmPasswordMismatch, WizardPasswordMismatch and PasswordsDiffer all report two entries that
	/// are not equal, in three different wordings. The wizard text says Type it again where this
	/// one says Type the new one again.
	/// </summary>
	public const string CmPasswordMismatch = "The two passwords don't match. Type the new one again.";
	public const string CmChangePasswordTitle = "Change your master password";
	public const string CmCurrentPasswordLabel = "Current master password";
	/// <summary>
	/// This note restates the rule from CmSubtitleSession for a password change: changing it ends
	/// the unlock session.
	/// </summary>
	public const string CmChangePasswordNote = "Changing it ends this unlock session.";
	public const string CmChangePasswordLabel = "Change the master password";
	public const string CmPasswordChanged = "Master password changed.";
	public const string CmForgotTitle = "Reset your master password";
	/// <summary>
	/// A reset changes only the password and leaves settings locked. CmForgotDone,
	/// CmSupportOnlyPassword, ForgotHelp and UnlockLockResetBody repeat that promise in their own
	/// words, so a change to what a reset touches must reach all of them.
	/// </summary>
	public const string CmForgotNote = "A reset changes the password only. Every lock, delay and contract stays, and settings stay locked.";
	public const string CmForgotHave = "I already have a reset code";
	/// <summary>
	/// The code length of 6 digits is written here and in CmCodeIncomplete, UnlockCodeLabel,
	/// UnlockCodeIncomplete, CheckEmailCodeName, CheckEmailHowTail and ForgotHelp.
	/// UnlockCodePlaceholder shows six zeros. Each is separate text.
	/// </summary>
	public const string CmForgotCodeLabel = "6-digit reset code";
	public const string CmForgotAgain = "Send the code again";
	public const string CmForgotSupport = "Can't get the code? Contact support";
	public const string CmForgotGo = "Reset password";
	public const string CmForgotDone = "Master password reset. Your tier, your delay and every lock are unchanged.";
	public const string CmCodeIncomplete = "Enter all 6 digits.";
	public const string CmCodeWrong = "That code is not right. Check the latest email from TalbeRia.";
	/// <summary>
	/// CmCodeWrong asks the user to check the latest email. This text instead says the code itself
	/// has stopped working after too many tries, so the user must ask for a new code rather than
	/// type the old one again.
	/// </summary>
	public const string CmCodeCancelled = "Too many wrong codes, so that code no longer works. Ask for a new one.";

	public const string CmSupportTitle = "Locked out? Support can help";
	public const string CmSupportIntro = "If you can't get a reset code, support can issue a one-time code for this PC.";
	/// <summary>
	/// The support address and help site are written inline in this step as words.
	/// PreferencesHelpEmail and PreferencesHelpSite hold the same places as separate constants, so
	/// a change of support contact means editing this step as well.
	/// </summary>
	public const string CmSupportStep1 = "Write to support@vendor.example, or start at vendor.example/help. Include this PC's support ID.";
	public const string CmSupportStep2 = "Support checks that you own the account. This is done by a person, so allow a day or two.";
	/// <summary>
	/// This step says a support code works only on this PC. CmSupportPaste and
	/// ReasonSupportCodeWrongPc state the same rule from the entry side and from the refusal side.
	/// </summary>
	public const string CmSupportStep3 = "You get a one-time code that works only on this PC. Enter it here.";
	public const string CmSupportIdLabel = "This PC's support ID";
	public const string CmSupportCopy = "Copy";
	/// <summary>
	/// Copy and Copied are a before-and-after pair for one button. PreferencesHelpEmailCopy with
	/// PreferencesHelpEmailCopied, and ReportCopy with ReportCopied, are two more such pairs, each
	/// kept separately.
	/// </summary>
	public const string CmSupportCopied = "Copied";
	public const string CmSupportHave = "I have a support code";
	public const string CmSupportClose = "Close";

	public const string CmPeopleTier0 = "Tier 0 needs no contacts. You add them when you raise your tier.";
	public const string CmRecoveryRowLabel = "Recovery email";
	/// <summary>
	/// This text draws a line between two kinds of code. A code sent to the recovery address only
	/// resets the password and never opens settings, in line with CmForgotNote.
	/// </summary>
	public const string CmRecoveryRowHelp = "Where a password reset code goes. A code sent here never unlocks settings.";
	public const string CmPartnerRowLabel = "Accountability partner";
	public const string CmPartnerChange = "Change partner";
	public const string CmDisplayNameLabel = "Your display name";
	public const string CmDisplayNameSave = "Save name";
	public const string CmRecoveryChangeLabel = "Change the recovery email";
	public const string CmPartnerDialogTitle = "Change your accountability partner";
	public const string CmPartnerDialogName = "New partner's first name";
	public const string CmPartnerDialogEmail = "New partner's email";
	/// <summary>
	/// Until then points back to a confirming step that this note does not itself name, so the
	/// sentence depends on the dialog text shown around it. It promises that unlock codes keep
	/// going to the current partner until the change is complete.
	/// </summary>
	public const string CmPartnerDialogNote = "Until then, unlock codes keep going to the partner you have now.";
	public const string CmPartnerChangeLabel = "Change the accountability partner";

	public const string CmUlyssesTitle = "Ulysses Contract";
	/// <summary>
	/// This states the one-way rule all the Ulysses strings share: lowering is refused while a
	/// contract holds, and raising always works. CmUlyssesNote, CmUlyssesLongerHelp and the two
	/// warnings below add that a contract can be extended but never shortened or ended early.
	/// </summary>
	public const string CmUlyssesDesc = "Nothing that lowers protection is accepted while it holds. Raising protection always works.";
	public const string CmUlyssesTagSealed = "Sealed";
	public const string CmUlyssesTagNotSealed = "Not sealed";
	public const string CmUlyssesSeal = "Seal a contract";
	public const string CmUlyssesNote = "No password is needed to start or extend one. It can never be shortened or ended early.";
	public const string CmUlyssesLongerLabel = "Want it to hold longer?";
	/// <summary>
	/// The ceiling of one week from today appears here and in CmUlyssesErrorTooLong. Because it is
	/// measured from today and not from when the contract began, an extension can never place the
	/// end more than a week after the current day.
	/// </summary>
	public const string CmUlyssesLongerHelp = "Extending needs no password and can't be undone. The longest contract is one week from today.";
	public const string CmUlyssesExtend = "Extend";
	public const string CmUlyssesSealTitle = "Seal a Ulysses Contract";
	public const string CmUlyssesExtendTitle = "Extend your Ulysses Contract";
	public const string CmUlyssesSealBody = "Until it ends, nothing that lowers protection is accepted: not with your password, not with a partner code, not by closing the app, not by stopping the service.";
	public const string CmUlyssesLengthName = "Length";
	public const string CmUlyssesUnitName = "Unit";
	/// <summary>
	/// CmUlyssesErrorZero and CmUlyssesErrorTooLong describe the two ends of the allowed length. A
	/// length of zero falls below the range. Any length whose end lands more than a week from today
	/// falls above it, so 8 days from today already does.
	/// </summary>
	public const string CmUlyssesErrorZero = "Choose a length greater than zero.";
	public const string CmUlyssesErrorTooLong = "A contract can be at most one week from today.";
	public const string CmUlyssesSealWarn = "A contract can't be undone, shortened or ended early by anyone. Check the end time before you go on.";
	/// <summary>
	/// The seal and extend warnings differ in what they forbid. Sealing can't be undone, shortened
	/// or ended early, while adding time can't be undone or ended early. Each warning pairs with
	/// its own title, Go label and confirm title in this group.
	/// </summary>
	public const string CmUlyssesExtendWarn = "Adding time can't be undone or ended early by anyone. Check the new end before you go on.";
	public const string CmUlyssesContinue = "Continue";
	public const string CmUlyssesSealGo = "Start contract";
	public const string CmUlyssesExtendGo = "Extend contract";
	public const string CmUlyssesNotNow = "Not now";
	/// <summary>
	/// CmUlyssesNotNow and CmUlyssesLeave are two separate decline labels, one for putting a
	/// contract off and one for leaving an existing contract unchanged.
	/// </summary>
	public const string CmUlyssesLeave = "Leave it as it is";
	public const string CmUlyssesStartLabel = "Start a Ulysses Contract";
	public const string CmUlyssesExtendLabel = "Extend a Ulysses Contract";
	public const string CmUlyssesConfirmSealTitle = "Start your Ulysses Contract?";
	public const string CmUlyssesConfirmExtendTitle = "Extend your Ulysses Contract?";
	/// <summary>
	/// This text is for when the contract would hold nothing in place, yet it still says settings
	/// stay frozen. The Holds constants after it are names and lowercase phrases that read as items
	/// in a list of what a contract holds.
	/// </summary>
	public const string CmUlyssesHoldsNothing = "No shield or lock is on right now that it would hold in place, and settings stay frozen all the same.";
	public const string CmUlyssesHoldsEarlyIntent = "Early Intent";
	public const string CmUlyssesHoldsDistraction = "Distraction";
	/// <summary>
	/// These two start in lowercase, so they read inside a sentence rather than at its start.
	/// CmUlyssesHoldsEarlyIntent, CmUlyssesHoldsDistraction and CmUlyssesHoldsCoolOff keep their
	/// capitals, as feature names.
	/// </summary>
	public const string CmUlyssesHoldsAllScopes = "every Distraction category";
	public const string CmUlyssesHoldsAllPlatforms = "every platform block";
	public const string CmUlyssesHoldsCoolOff = "Cool Off";
	public const string CmUlyssesHoldsTier = "your Commitment tier";

	public const string CmLockdownTitle = "System Lockdown";
	public const string CmLockdownDesc = "Keeps TalbeRia itself from being stopped, quit or removed on impulse. Your shield settings still follow your tier.";
	public const string CmLockdownTagTier0 = "Needs Tier 1 or higher";
	/// <summary>
	/// This text gives the reason Lockdown is off at Tier 0: there is no password for it to ask
	/// for. That matches CmLockdownTagTier0, which says Tier 1 or higher is needed.
	/// </summary>
	public const string CmLockdownTier0 = "Off. Tier 0 has no password for it to ask for.";
	public const string CmLockdownWhileOn = "While it is on:";
	/// <summary>
	/// CmLockdownWhileOn and CmLockdownWhenOn both end in a colon, so each one leads into whatever
	/// is listed after it. One fits the switch when it is on, the other when it is about to be
	/// turned on.
	/// </summary>
	public const string CmLockdownWhenOn = "When you turn it on:";
	/// <summary>
	/// An armed Youth profile already makes stopping and quitting need an unlock, whatever this
	/// switch says. YouthArmedHelpOn and YouthArmDetail state the same rule from the Youth page.
	/// </summary>
	public const string CmLockdownYouth = "A Youth profile is armed, so stopping and quitting already need an unlock, whatever this switch says.";
	public const string CmBadgeToTurnOff = "To turn off";
	public const string CmLockdownOffLabel = "Turn off System Lockdown";
	public const string CmLockdownOffTitle = "Turn off System Lockdown?";
	/// <summary>
	/// The consequence names three things that return when Lockdown goes off: stopping and quitting
	/// follow the tier alone, recent activity can be cleared, and there is no guard against being
	/// ended from outside. CmLockdownDesc above names the on side of the same things.
	/// </summary>
	public const string CmLockdownGone = "Stopping and quitting will follow your tier alone, recent activity can be cleared again, and TalbeRia is no longer guarded against being ended from outside this window.";
	public const string CmTurnOff = "Turn off";
	public const string CmLockdownKeep = "Keep it on";
	public const string CmLockdownIsOff = "System Lockdown is off.";
	public const string CmLockdownIsOn = "System Lockdown is on.";

	public const string CmResetLabel = "Setup Reset";
	/// <summary>
	/// CmResetHelp, CmResetConsequence and CmResetBody each list what a setup reset clears: the
	/// tier, the delay, System Lockdown and an armed Youth profile. They differ in what they say is
	/// kept. The consequence names the password and contacts, while the body adds schedules and
	/// says shields stay up. Keep the three lists in step.
	/// </summary>
	public const string CmResetHelp = "Clears your tier, the commitment delay, System Lockdown and any armed Youth profile, then runs setup again.";
	public const string CmResetButton = "Reset setup";
	public const string CmBadgeProtected = "Protected";
	public const string CmResetConsequence = "Your tier, the commitment delay, System Lockdown and any armed Youth profile are cleared. Your master password and your contacts are kept.";
	public const string CmResetTitle = "Reset setup?";
	public const string CmResetBody = "Clears your tier, the commitment delay, System Lockdown and any armed Youth profile, then starts setup again. Your password, contacts and schedules are kept, and your shields stay up.";
	public const string CmResetKeep = "Keep my setup";
	/// <summary>
	/// After a reset, this text names Tier 0 as the level until setup is finished again, in line
	/// with Tier 0 being where a cleared tier lands.
	/// </summary>
	public const string CmResetDone = "Setup was reset. This PC is at Tier 0 until you finish setup again.";

	public const string CmQuitLabel = "Quit TalbeRia";
	/// <summary>
	/// This draws the line between quitting and closing the window. CmQuitBody adds that protection
	/// returns when the app opens or Windows restarts, and PreferencesStartupTip says the app
	/// always starts with Windows.
	/// </summary>
	public const string CmQuitHelp = "Stops every shield until TalbeRia is started again. Closing this window is not quitting.";
	public const string CmQuitButton = "Quit";
	public const string CmQuitTitle = "Quit TalbeRia?";
	public const string CmQuitBody = "Every shield stops, including the Pornography Shield, and this window closes. Protection starts again when you open TalbeRia or Windows restarts.";
	public const string CmQuitKeep = "Keep shields up";

	public const string CmBadgeFrozen = "Frozen";
	public const string CmBadgeFrozenTip = "Refused until the freeze ends.";

	/// <summary>
	/// The refusal title is the single word Frozen, the same text as CmBadgeFrozen,
	/// DashBadgeFrozen, ShieldsBadgeFrozen and others. Each is defined on its own, so rewording one
	/// does not reword the rest.
	/// </summary>
	public const string CmRefusedTitle = "Frozen";
	public const string CmUnlockFailed = "Settings were not unlocked.";
	/// <summary>
	/// Each Failed string in this run names the one thing that did not change, in the past tense,
	/// so the reader knows the earlier state still holds.
	/// </summary>
	public const string CmLockdownFailed = "System Lockdown did not change.";
	public const string CmResetFailed = "Setup was not reset.";
	public const string CmQuitFailed = "TalbeRia did not quit.";
	public const string CmRequestCancelled = "Unlock request cancelled. Settings stay locked, and a new request starts the full wait again.";
	/// <summary>
	/// This names two accepted forms of a support code by their opening characters, one capitalised
	/// with a dash and one in lowercase. CmSupportCodePlaceholder shows the dashed form as a prefix
	/// followed by three groups of four.
	/// </summary>
	public const string CmSupportCodeShort = "Enter the whole code from the support email. It starts with AGS- or ags1.";
	public const string CmSupportPaste = "Paste the code from the support email. It works once, on this PC only.";
	public const string CmSupportCodeLabel = "Support code";
	public const string CmSupportCodePlaceholder = "AGS-XXXX-XXXX-XXXX";
	public const string CmSupportCheck = "Check code";
	public const string CmSupportBack = "Back";
	public const string CmSupportNewPasswordTitle = "Set a new master password";
	public const string CmSupportAccepted = "Code accepted. Set a new master password to finish.";
	public const string CmSupportOnlyPassword = "Only the password changes. Your tier, your delay and every lock stay as they are.";
	public const string CmSupportResetGo = "Reset password";
	public const string CmSupportTokenPending = "A support code is waiting to be applied. TalbeRia keeps trying on its own.";
	/// <summary>
	/// CmPasswordResetPending and CmSupportTokenPending describe two stages after a support code.
	/// In the first the code is still waiting to be applied. In the second it has cleared the
	/// password and a new one must be set.
	/// </summary>
	public const string CmPasswordResetPending = "Your master password was reset with a support code. Set a new one to finish. Your tier, your delay and every lock stay as they are.";
	public const string CmPasswordRowResetPending = "Set a new master password";
	public const string CmUninstallLabel = "Prepare to uninstall";
	/// <summary>
	/// The 10-minute window is written here and again in UninstallPrepared. UpgradePrepared and
	/// SubscriptionManualLocked also speak of 10 minutes, for the upgrade window. Each figure is
	/// separate text.
	/// </summary>
	public const string CmUninstallHelp = "Asks for your unlock, then lets one uninstall through for 10 minutes.";
	public const string CmUninstallButton = "Prepare to uninstall";
	/// <summary>
	/// This is the one int among these strings. Its value 7 is a number, not text, so any place
	/// that shows it has to turn it into text. DevicesNotRemovable also mentions 7 days, but as
	/// words inside a string, with no link to this constant.
	/// </summary>
	public const int InviteLinkDays = 7;
	public const string CmTagQueued = "Queued";
	public const string CmInviteResend = "Resend link";
	public const string CmInviteCancel = "Cancel invite";
	public const string CmInviteCancelChange = "Cancel change";
	/// <summary>
	/// CmInviteCancelChange and CmInviteKeepChange are the confirm and decline pair for dropping a
	/// partner change. CmInviteCancel with CmInviteKeep is the matching pair for a first invite.
	/// </summary>
	public const string CmInviteKeepChange = "Keep the change";
	public const string CmPartnerHintEnter = "Enter address";
	public const string CmHintDialogTitle = "Enter your partner's address";
	/// <summary>
	/// The note promises two things: the address is checked before anything changes, and a
	/// different address is refused. CmHintCheckingTag is the tag shown while that check runs.
	/// </summary>
	public const string CmHintDialogNote = "Use the address your partner already gets codes at. TalbeRia checks it before anything changes, and a different address is refused.";
	public const string CmHintDialogGo = "Save address";
	public const string CmHintCheckingTag = "Checking";
	public const string CmPartnerRefusedRetry = "Try again";
	public const string CmInviteNotSent = "The link was not sent.";
	public const string CmInviteNotCancelled = "The invite was not cancelled.";
	public const string CmChangeNotCancelled = "The change was not cancelled.";
	public const string CmInviteKeep = "Keep waiting";

	// ---- Silence alert (Tier 2) ----
	public const byte SilenceMinDays = 1;
	/// <summary>
	/// Together with SilenceMinDays above, this bounds a silence-alert length to 1 through 30 days.
	/// Both are typed byte, which holds 0 to 255, so the range fits. A value above 255 would not
	/// compile as a byte constant.
	/// </summary>
	public const byte SilenceMaxDays = 30;
	/// <summary>
	/// The tag reads Used at Tier 2, so it names the tier where the setting takes effect instead of
	/// calling the setting off.
	/// </summary>
	public const string CmSilenceTagNotUsed = "Used at Tier 2";
	public const string CmBadgeToLengthen = "To lengthen";
	public const string CmSilenceFailed = "The silence alert was not changed.";

	// ---- Closed-tab alerts ----
	public const string CmAlertsLabel = "Alerts when a page is closed";
	public const string CmAlertsDetailsLabel = "Include details";
	/// <summary>
	/// The help promises that details add the app and a one-line reason but never the site, so the
	/// wording has to change if what an alert carries changes.
	/// </summary>
	public const string CmAlertsDetailsHelp = "Add the app and a one-line reason. Never the site.";
	public const string CmAlertsOffLabel = "Turn off alerts when a page is closed";
	public const string CmAlertsOffSaved = "Alerts when a page is closed are off.";
	public const string CmAlertsFailed = "Alerts were not changed.";

	// ---- Page states and the bar under them ----
	public const string Product = "TalbeRia";
	/// <summary>
	/// Product and Wordmark spell the same name in two cases as separate constants. Kicker and
	/// Footer are in capitals too, and Footer repeats the Kicker wording after the name, followed
	/// by a period.
	/// </summary>
	public const string Wordmark = "TALBERIA";
	public const string Kicker = "INTELLIGENT WHOLE COMPUTER FILTER";
	public const string Footer = "© 2026 TALBERIA. INTELLIGENT WHOLE COMPUTER FILTER.";

	/// <summary>
	/// Each page state from here to ShieldsDownBadge comes as a Title, a Body and a short Badge.
	/// Active and ShieldsDown use the same text for title and badge. NotRunning uses sentence case
	/// for its title but capitals for its badge.
	/// </summary>
	public const string NotRunningTitle = "TalbeRia is not running";
	public const string NotRunningBody = "The Control Panel will show your shields when the service is available. Protection is unchanged.";
	/// <summary>
	/// NotRunningSafeguards stands apart from NotRunningBody, so the reassurance that local
	/// safeguards still run can be shown as its own line.
	/// </summary>
	public const string NotRunningSafeguards = "Local safeguards are still running.";
	public const string NotRunningBadge = "NOT RUNNING";
	public const string CheckingTitle = "CHECKING YOUR SHIELDS";
	public const string CheckingBody = "Connecting to the local service and checking whether shields are raised.";
	public const string CheckingBadge = "CHECKING";
	public const string ActiveTitle = "ACTIVE & DEFENDING";
	public const string ActiveBody = "TalbeRia is actively helping you maintain your focus and healthy habits. When it recognizes distracting or tempting patterns, it will close the tab or application to support your commitment.";
	public const string ActiveBadge = "ACTIVE & DEFENDING";
	/// <summary>
	/// The three states whose titles start with ACTIVE (reconnecting, review down, license needed)
	/// each say in the body that local safeguards are still running. The reader is thereby told
	/// that only visual review is affected.
	/// </summary>
	public const string ReconnectingTitle = "ACTIVE: VISUAL REVIEW RECONNECTING";
	public const string ReconnectingBody = "Shields are up, and local safeguards are still running. Visual review will resume when the connection returns.";
	public const string ReconnectingBadge = "RECONNECTING";
	public const string ReviewDownTitle = "ACTIVE: VISUAL REVIEW DOWN";
	public const string ReviewDownBody = "Visual review is down. Local safeguards are still running.";
	public const string ReviewDownBadge = "REVIEW DOWN";
	public const string KeptOfflineTitle = "TALBERIA CAN'T REACH THE INTERNET";
	/// <summary>
	/// Unlike the ACTIVE states, the kept-offline title does not say shields are active. The body
	/// ends by warning that, with a commitment on, this can be reported.
	/// </summary>
	public const string KeptOfflineBody = "Something on this computer is keeping TalbeRia offline, like a firewall or a network setting. Let TalbeRia through the firewall, or undo the setting. With a commitment on, this can be reported.";
	public const string KeptOfflineBadge = "KEPT OFFLINE";
	public const string LicenseGapTitle = "ACTIVE: LICENSE NEEDED";
	public const string LicenseGapBody = "Sign in to restore visual review. Local safeguards are still running.";
	public const string LicenseGapBadge = "LICENSE NEEDED";
	public const string ShieldsDownTitle = "SHIELDS DOWN";
	public const string ShieldsDownBody = "Protection is paused. Turn it back on from the Dashboard.";
	public const string ShieldsDownGoToDashboard = "Go to Dashboard";
	/// <summary>
	/// The pill name is one sentence joining the shields-down title, the body and the action, so a
	/// single control can say all three at once.
	/// </summary>
	public const string ShieldsDownPillName = "Shields down. Protection is paused. Go to the Dashboard to turn it back on.";
	public const string ShieldsDownBadge = "SHIELDS DOWN";

	public const string NavDashboard = "Dashboard";
	public const string NavShields = "Shields";
	public const string NavSchedules = "Schedules";
	public const string NavYouth = "Youth";
	public const string NavCommitment = "Commitment";
	public const string NavPreferences = "Preferences";
	/// <summary>
	/// NavSubscription holds the word Account, as do SubscriptionTitle and AccountTitle further
	/// down, so the user sees the page as Account whatever the constant names say.
	/// </summary>
	public const string NavSubscription = "Account";
	public const string OpenCommitment = "Open commitment";
	public const string Activate = "Activate";
	/// <summary>
	/// Activate is held by this constant and again, separately, by ActivateWord, DashActivate,
	/// DashNowReadyButton, LockReadySub and SubscriptionManualActivate.
	/// </summary>
	public const string Deactivate = "Deactivate";
	public const string Pornography = "Pornography";
	public const string EarlyIntent = "Early Intent";
	public const string Distraction = "Distraction";
	public const string YouthTitle = "Youth";
	public const string YouthBody = "A Youth profile names accounts on this PC. The service holds the guardrail. Loosening asks for the master password.";
	public const string ScopeNews = "News";
	public const string ScopeShopping = "Shopping";
	public const string ScopeFinance = "Finance";
	public const string ScopeVideo = "Video";
	public const string ScopeForums = "Forums";
	public const string ScopeGaming = "Gaming";
	/// <summary>
	/// The seven scope names are the category labels. Each has a help line from ShieldsNewsHelp to
	/// ShieldsSocialHelp further down, so a new category needs both a name and a help line.
	/// </summary>
	public const string ScopeSocial = "Social media";
	public const string Beta = "Beta";
	public const string ChannelStable = "Stable";
	public const string ChannelEarly = "Pre-release";
	/// <summary>
	/// Beta is held twice, by Beta and ChannelBeta, and Pre-release is held by ChannelEarly and
	/// PreferencesChannelEarly. The channel meant as Early is shown to users as Pre-release.
	/// </summary>
	public const string ChannelBeta = "Beta";
	public const string UpdatesLabel = "Updates";
	public const string CheckForUpdates = "Check for updates";
	public const string UpdateUpToDate = "TalbeRia is up to date.";
	public const string UpdateChecking = "Checking for updates.";
	public const string UpdateFailed = "The update did not finish. Protection is unchanged.";
	public const string Licensed = "This PC is signed in.";
	public const string LicenseNeededPage = "Sign in to restore visual review.";
	public const string Saving = "Saving…";
	public const string Saved = "Saved";
	/// <summary>
	/// Saving here and SaveSaving and PreferencesBundleSaving further down end in the single
	/// ellipsis character, not three periods, so a text search for three periods will not find
	/// them.
	/// </summary>
	public const string SaveError = "Error saving";
	public const string Cancel = "Cancel";
	public const string Close = "Close";
	public const string ShieldActionsTitle = "Shield Actions";
	public const string ShieldActionsEmpty = "No shield actions yet.";
	public const string ShieldActionsClear = "Clear";
	public const string LocalRule = "Local Rule";
	public const string UnknownWindow = "Unknown Window";
	public const string TabWindowLabel = "Tab / Window";
	/// <summary>
	/// LocalRule reads Local Rule while DashFeedLocalRule reads Local rule, so the two places
	/// differ in capitals. LocalGuard and ReportShieldLocal hold the same two words separately.
	/// </summary>
	public const string LocalGuard = "Local Guard";

	// ---- Service-reported refusals ----
	public const string CommitmentTitle = "Commitment";
	public const string Tier0 = "Tier 0, Frictionless";
	public const string Tier1 = "Tier 1, Self-Governance";
	/// <summary>
	/// Each tier name joins a number and a name with a comma. The numbers 0 to 2 are also written
	/// into many other strings as plain words, such as Tier 1 or higher, so renumbering the tiers
	/// means finding every one of them by text.
	/// </summary>
	public const string Tier2 = "Tier 2, Accountability";
	public const string LockNone = "No lock";
	public const string LockTamper = "Tamper lock";
	public const string LockFreeze = "Settings freeze";
	public const string ReasonFreeze = "A settings freeze is in effect.";
	public const string ReasonTamper = "A tamper lock is in effect.";
	public const string ReasonDenied = "The service did not authorize this change.";
	public const string ReasonYouth = "The service says this is a Youth-only change.";
	/// <summary>
	/// These five reasons name why the service turned a change down: a freeze, a tamper lock, no
	/// authorisation, a Youth-only change, or a payload it would not take. Each is a full sentence
	/// that can stand alone.
	/// </summary>
	public const string ReasonPayload = "The service rejected the change.";

	public const string ReasonNotConfigured = "This PC has no address to reach your account at.";
	public const string ReasonNoLicense = "This PC is not signed in, so the code was not sent.";
	public const string ReasonLicenseMoved = "This PC is no longer signed in, so the code was not sent.";
	public const string ReasonLicenseUnreachable = "Can't reach your account. Check the internet connection.";
	/// <summary>
	/// The license reasons differ in what they say cannot be reached. Unreachable speaks of the
	/// user's account, while Offline speaks of the product's own service, and ServerError says the
	/// service answered with a failure.
	/// </summary>
	public const string ReasonLicenseOffline = "Can't reach TalbeRia. Check your connection.";
	public const string ReasonLicenseServerError = "TalbeRia couldn't answer. Try again later.";
	public const string ReasonLicenseUnknown = "Something went wrong. Try again later.";

	/// <summary>
	/// This sentence carries the vendor domain in its own text, as do SubscriptionManualLead,
	/// SubscriptionManualStepDownload, SignInNoAccount and CmSupportStep1, so a domain change also
	/// means editing these sentences alongside the link constants.
	/// </summary>
	public const string ReasonUpdateOffline = "Can't reach vendor.example to check the installer. Connect to the internet and try again.";
	public const string ReasonSubscriptionLapsed = "This subscription has ended.";

	public const string ReasonPasswordRequired = "Save a master password first.";
	public const string ReasonMailNotSent = "The code was not sent.";
	/// <summary>
	/// Tier 1 codes go to the account's email, so a sign-in with an active plan is required first.
	/// YouthAlertsNoRecovery uses the same condition for Youth alerts.
	/// </summary>
	public const string ReasonRecoveryEmailRequired = "Sign in with an active plan first. Tier 1 codes go to your account's email.";
	public const string ReasonPartnerRequired = "Tier 2 needs a saved partner.";
	public const string ReasonMailRateLimited = "Too many emails were requested. Try again in a few minutes.";
	public const string ReasonMailUnavailable = "Email is not available right now. Try again later.";
	public const string ReasonMailUndeliverable = "That email address could not be reached.";
	public const string ReasonInvalidEmail = "That email address does not look right.";
	/// <summary>
	/// Both strict refusals end with Nothing was changed, telling the user the whole save was
	/// refused. The 30-minute daily gap here appears again in CmLockedErrorBreak.
	/// </summary>
	public const string ReasonStrictNeedsDailyGap = "Locked hours, and a schedule that can't be changed while it runs, must leave at least 30 minutes each day when changes are possible. Nothing was changed.";
	public const string ReasonStrictNeedsPcTimeZone = "Locked hours have to use this PC's time zone. Nothing was changed.";
	public const string ReasonInvalidName = "Use 1 to 40 letters, numbers, or spaces for the name.";
	/// <summary>
	/// This reason and UnlockLockoutTitle both describe too many wrong passwords. The reason gives
	/// a wait of a few minutes and the title names the state, as separate constants.
	/// </summary>
	public const string ReasonTooManyAttempts = "Too many wrong passwords. Try again in a few minutes.";

	// Words a support code can be refused with.
	public const string ReasonSupportCodeWrong = "That support code is not right for this PC, or it was already used. Reply to the support email for a new one.";
	public const string ReasonSupportCodeExpired = "That support code has expired. Reply to the support email for a new one.";
	public const string ReasonSupportCodeWrongPc = "That support code is for another PC. Check the support ID and ask support for a new one.";
	public const string ReasonSupportCodeUnverifiedTime = "This PC can't confirm the time yet. Connect to the internet once, then try the code again.";
	public const string ReasonSupportCodeTooManyAttempts = "Too many support codes were tried. Wait an hour, then enter the code from the support email again.";
	/// <summary>
	/// Wrong, Expired and WrongPc each tell the user how to get a new code. UnverifiedTime and
	/// Offline instead ask for an internet connection, and TooManyAttempts names a one-hour wait
	/// before trying again.
	/// </summary>
	public const string ReasonSupportCodeOffline = "Can't reach TalbeRia right now. Check the internet connection, or ask support for an offline paste code.";

	public const string SendCode = "Send code to partner";
	public const string PartnerCode = "Code from your partner";
	public const string MasterPassword = "Master password";
	public const string ActivateWord = "Activate";
	public const string RelockNow = "Relock now";
	public const string Relocked = "Settings are locked again.";
	public const string RelockFailed = "Settings could not be relocked. Try again in a moment.";
	/// <summary>
	/// UnlockNotApplied and PressAgain below say the same thing in two moments: unlocking alone
	/// does not carry the pending change through, so the user presses the control a second time.
	/// </summary>
	public const string UnlockNotApplied = "Unlocking does not apply this change by itself. Once settings are unlocked, press it again.";

	// The two words a switch's state is written as.
	public const string OnWord = "On";
	public const string OffWord = "Off";
	public const string PressAgain = "Settings are unlocked now. Press it again to apply it.";
	/// <summary>
	/// The text tells the user that the setting shown is what is in place now. It is accurate only
	/// where the control shows the stored value again after a failed change.
	/// </summary>
	public const string PanelActionFailed = "That change did not go through. The setting shown is what TalbeRia has now. Try again.";
	public const string ClearFailed = "Recent activity was not cleared.";
	public const string TierFailed = "The tier did not change.";
	public const string DelayFailed = "The commitment delay did not change.";
	public const string CoolOffFailed = "Cool Off did not change.";
	public const string UlyssesFailed = "The Ulysses Contract was not sealed.";
	public const string Tier2NeedsPartner = "Tier 2 needs an accountability partner email, and none is saved on this PC yet.";

	/// <summary>
	/// This names a way out for Tier 2 without a partner that needs no unlock: choosing Tier 0 or
	/// Tier 1 on the Commitment page. Tier2NeedsPartner above is the shorter refusal for the same
	/// missing partner.
	/// </summary>
	public const string NoPartnerUnlock = "Tier 2 needs a code from your partner, and no partner email is saved on this PC. Open Commitment and choose Tier 0 or Tier 1 first. That needs no unlock.";

	public const string CoolOffLabel = "Cool Off";
	public const string PartnerNameBox = "Partner's name";
	public const string PartnerEmailBox = "Partner's email";
	public const string RecoveryChangeRefused = "The recovery email change didn't go through. Try again, or contact support if it keeps happening.";
	public const string RecoveryUseAccount = "Use my account email";
	public const string RecoveryNotSwitched = "Reset codes still go to the old address.";
	/// <summary>
	/// RecoveryUseAccount, RecoveryNotSwitched and RecoverySwitched are the button and the two
	/// outcomes of pointing reset codes at the account email. RecoveryChangeRefused covers a change
	/// that did not go through.
	/// </summary>
	public const string RecoverySwitched = "Reset codes now go to your account email.";
	public const string ReasonPartnerChangeInProgress = "The partner change is still finishing. Try again in a few minutes.";
	/// <summary>
	/// The recovery address is fixed while a profile is armed because it receives the Youth alerts.
	/// The last sentence promises that the address is told when the profiles are disarmed.
	/// </summary>
	public const string ReasonRecoveryEmailYouthArmed = "The recovery email gets the Youth alerts, so it can't change while a Youth profile is armed. Disarm the profiles first. That address is told when you do.";
	public const string PartnerChangeRefused = "The partner change didn't go through. Ask your current partner for a new code and try again.";
	public const string RemovePartner = "Remove partner";
	public const string PartnerNotSaved = "The partner was not saved.";
	public const string PartnerNotRemoved = "The partner was not removed.";
	public const string PartnerRemoved = "The partner was removed and told by email.";
	public const string PasswordNotChanged = "The master password was not changed.";
	public const string PasswordChanged = "Master password changed.";
	public const string ResetCodeNotSent = "The reset code was not sent.";
	public const string CurrentPassword = "Current master password";
	public const string ChangePasswordButton = "Change password";
	/// <summary>
	/// ForgotHelp lists what a reset leaves in place (delays, the Ulysses Contract and locked
	/// hours), a longer list than CmForgotNote's locks, delays and contracts. Compare the two
	/// before editing either.
	/// </summary>
	public const string ForgotHelp = "We email a 6-digit code. Resetting the password does not end your commitment: delays, the Ulysses Contract, and locked hours stay in place.";
	public const string WaitCancelled = "The unlock wait was cancelled. Nothing was changed.";
	public const string WaitCancelFailed = "The unlock wait could not be cancelled.";
	public const string WaitActivateFailed = "Settings were not unlocked.";
	/// <summary>
	/// The session length of 15 minutes is written as words here, in ReasonSessionInUse, and in
	/// many Unlock strings such as UnlockPasswordBodyPlain and UnlockNoticeSessionExpired. They are
	/// separate texts, so a new session length means finding and editing each one.
	/// </summary>
	public const string UnlockWaitName = "When it finishes, Activate unlocks settings for 15 minutes.";
	public const string UnlockButton = "Unlock";

	// The reasons the service can refuse an unlock with.
	public const string ReasonTooShort = "Use at least 4 characters.";
	public const string ReasonPasswordRejected = "That master password is not right.";
	public const string ReasonNotFinished = "The commitment delay has not finished yet.";
	public const string ReasonWaitPaused = "The commitment delay is paused until the clock is verified.";
	public const string ReasonWaitNotNeeded = "There is no commitment delay, so your master password unlocks settings without a wait.";
	/// <summary>
	/// A finished wait stays usable for 24 hours. Once it lapses, the text asks for a new wait, so
	/// a lapsed wait is not resumed.
	/// </summary>
	public const string ReasonWaitLapsed = "The finished wait was not activated within 24 hours, so it has lapsed. Start a new wait.";
	public const string ReasonSessionNotRequired = "Nothing is locked at Tier 0, so there is nothing to unlock.";
	public const string ReasonWaitInUse = "An unlock wait is already running for another account. Cancel it first, then start a new one.";
	/// <summary>
	/// ReasonWaitInUse and ReasonSessionInUse cover a wait or session held by another account or
	/// window. The session text gives three ways out and ends with the 15-minute self-lock as a
	/// last resort.
	/// </summary>
	public const string ReasonSessionInUse = "Settings are already unlocked in another window. If that window is open in another account, switch to that account. Close TalbeRia there, or choose Relock now, then try again. It also locks itself 15 minutes after it was opened.";

	// The service has no password to match, so retrying is pointless.
	public const string UnlockNoPassword = "No master password is saved, so this cannot be unlocked here. Save a master password on the Commitment page, then try again.";

	/// <summary>
	/// This refusal names both tiers that need a password and points to the Master password section
	/// below on the same page. CmSetPasswordBody states the rule from the other side.
	/// </summary>
	public const string TierNeedsPassword = "Tier 1 and Tier 2 need a master password. Save one under Master password below, then choose the tier.";
	public const string PasswordsDiffer = "The two passwords do not match.";
	public const string PasswordNotSaved = "The master password was not saved.";

	// Youth profiles.
	public const string ReasonUnknownAccount = "Choose an account from this PC.";
	public const string ReasonArming = "Arming needs Tier 1 or higher, an account, and something in Allowed.";
	/// <summary>
	/// ReasonArming lists three needs for arming: Tier 1 or higher, an account, and something in
	/// Allowed. YouthArmedHelpNotReady and the YouthNeed fragments further down spell out three
	/// needs for the same step, with wording checked as the third.
	/// </summary>
	public const string ReasonWordingNotChecked = "This wording has not been checked. Press Check wording first, then save the wording the helper gives you.";
	public const string SensitivityLabel = "Sensitivity";
	public const string SensitivityLenientEnd = "Lenient";
	public const string SensitivityStrictEnd = "Strict";
	public const string SensitivityVeryStrict = "Very strict";
	public const string SensitivityStrict = "Strict";
	public const string SensitivityBalanced = "Balanced";
	public const string SensitivityRelaxed = "Relaxed";
	public const string SensitivityLenient = "Lenient";
	/// <summary>
	/// The sensitivity words come in two sets: the slider's two ends, and five named steps from
	/// Very strict to Lenient, with Recommended as a separate marker. Strict and Lenient each
	/// appear in both sets, and again as SliderStrict and SliderLenient, all as separate constants.
	/// </summary>
	public const string SensitivityRecommended = "Recommended";
	public const string SensitivityHelp = "Sets how strictly the shield judges a page. Stricter acts on milder pages.";
	/// <summary>
	/// This is a composite format string: {0} is the slot for the first argument. string.Format
	/// with 85 gives a sentence that reads at least 85% sure it is suggestive. The percent sign is
	/// literal text, so passing 0.85 would print 0.85%.
	/// </summary>
	public const string SensitivityExplainEarlyIntent = "Closes a page when the shield is at least {0}% sure it is suggestive.";
	/// <summary>
	/// This works the same way as the Early Intent line above: {0} takes a whole percent, so 60
	/// reads at least 60% sure. A literal brace added to either string would have to be doubled for
	/// string.Format.
	/// </summary>
	public const string SensitivityExplainDistraction = "Treats a page as a distraction when the shield is at least {0}% sure.";
	public const string SensitivityOffNote = "Turn this shield on to change its sensitivity.";
	public const string SensitivityFailed = "Sensitivity did not change.";
	/// <summary>
	/// GraceUnit, ShieldsGracePeriodUnit and YouthGraceUnit all hold the word seconds as separate
	/// constants.
	/// </summary>
	public const string GraceUnit = "seconds";
	public const string YouthArmedWord = "armed";
	public const string PlatformX = "X";
	public const string PlatformFacebook = "Facebook";
	public const string PlatformInstagram = "Instagram";
	public const string PlatformReddit = "Reddit";
	public const string PlatformTiktok = "TikTok";
	public const string PlatformYoutube = "YouTube";
	/// <summary>
	/// The seven platform names are brand spellings kept exactly as written, one of them a single
	/// letter. They are display text only, and no list of what a block covers is held in these
	/// strings.
	/// </summary>
	public const string PlatformLinkedin = "LinkedIn";
	/// <summary>
	/// This says where to uninstall in Windows Settings and repeats the 10-minute window from
	/// CmUninstallHelp. UninstallPrepareFailed is its failure counterpart.
	/// </summary>
	public const string UninstallPrepared = "Ready. Uninstall TalbeRia from Windows Settings, under Apps, within 10 minutes.";
	public const string UninstallPrepareFailed = "Uninstall is not ready.";

	// ---- Dashboard ----
	public const string DashSubtitle = "What TalbeRia is doing on this PC right now.";
	/// <summary>
	/// The Dash hero pairs repeat the page-state wording. DashHeroActiveTitle matches ActiveTitle,
	/// and DashHeroCheckingTitle and DashHeroCheckingBody match CheckingTitle and CheckingBody.
	/// DashHeroActiveBody keeps only the first sentence of ActiveBody. They are independent copies.
	/// </summary>
	public const string DashHeroActiveTitle = "ACTIVE & DEFENDING";
	public const string DashHeroActiveBody = "TalbeRia is actively helping you maintain your focus and healthy habits.";
	public const string DashHeroDownTitle = "SHIELDS DOWN";
	public const string DashHeroDownBody = "Monitoring is off. Nothing is checked or closed until you activate.";
	public const string DashHeroServiceTitle = "TalbeRia is not running";
	public const string DashHeroServiceBody = "Local safeguards are still running. Your shields show here again when the service is back.";
	public const string DashHeroCheckingTitle = "CHECKING YOUR SHIELDS";
	public const string DashHeroCheckingBody = "Connecting to the local service and checking whether shields are raised.";
	public const string DashActivate = "Activate";
	public const string DashDeactivate = "Deactivate";
	public const string DashBadgeProtected = "Protected";
	public const string DashAttentionReconnecting = "Check that this PC is online. Visual review resumes on its own.";
	public const string DashAttentionReviewDown = "Nothing is needed from you. Visual review comes back on its own.";
	public const string DashAttentionLicense = "Sign in on the Account page.";
	public const string DashAttentionLicenseOpen = "Open Account";
	/// <summary>
	/// The Youth attention lines are short forms of longer texts on the Youth page.
	/// DashAttentionYouthNone matches the first two sentences of YouthNoProfile, and
	/// DashAttentionYouthAccount matches YouthAccountGoneOne.
	/// </summary>
	public const string DashAttentionYouthAccount = "A Youth profile names an account that isn't available on this PC. Pick the child's account again.";
	public const string DashAttentionYouthNone = "Youth is armed, but this PC has no armed profile. Make a new profile for the child's account.";
	public const string DashAttentionYouthOffered = "The device that used this place before had Youth Shields on. Set them up on this PC, or turn them off.";
	public const string DashAttentionYouthOpen = "Open Youth";
	public const string DashServiceWaitTitle = "Waiting for the service";
	public const string DashServiceWaitBody = "Your shields, schedules, commitment and recent activity appear here as soon as TalbeRia answers. Nothing about your protection has changed.";
	public const string DashDeactivateLabel = "Deactivate TalbeRia";
	public const string DashDeactivateConsequence = "Every shield stops, including the Pornography Shield, until you activate again.";
	public const string DashDeactivateConfirmTitle = "Deactivate TalbeRia?";
	/// <summary>
	/// The confirm body repeats the consequence and adds that nothing is checked or closed until
	/// Activate is chosen. DashHeroDownBody uses the same idea for the shields-down hero.
	/// </summary>
	public const string DashDeactivateConfirmBody = "Every shield stops, including the Pornography Shield. Nothing is checked or closed until you choose Activate.";
	public const string DashPartnerFallback = "Your accountability partner";
	public const string DashDeactivateKeep = "Keep shields up";
	public const string DashClearLabel = "Clear recent activity";
	public const string DashClearConsequence = "The record of what your shields closed is erased from this PC.";
	public const string DashClearConfirmTitle = "Clear recent activity?";
	/// <summary>
	/// The confirm body adds that the record cannot be brought back. PreferencesRetentionHelp
	/// describes the other way records leave the list: shortening the retention erases older
	/// entries.
	/// </summary>
	public const string DashClearConfirmBody = "The record of what your shields closed is erased from this PC. It cannot be brought back.";
	public const string DashClear = "Clear";
	public const string DashClearKeep = "Keep it";
	public const string DashBadgeToClear = "To clear";
	public const string DashBadgeFrozen = "Frozen";
	public const string DashBadgeFrozenTipUnknown = "Refused while settings are frozen.";
	/// <summary>
	/// These are lowercase noun phrases that read as the end of a sentence naming what a change
	/// needs. ShieldsNeedPassword and SubscriptionNeedPassword hold the same text, and
	/// DashNeedPartnerUnnamed is the partner form.
	/// </summary>
	public const string DashNeedPassword = "your master password";
	public const string DashShieldsTitle = "Shields";
	public const string DashShieldsAdjust = "Adjust";
	public const string DashPornName = "Pornography Shield";
	/// <summary>
	/// Always on is held here and by ShieldsBadgeAlwaysOn, WizardAlwaysOn and PreferencesAlwaysOn.
	/// YouthFloorAlways is the same two words for the Youth safety floor.
	/// </summary>
	public const string DashTagAlwaysOn = "Always on";
	public const string DashEarlyIntentName = "Early Intent Shield";
	public const string DashTagOn = "On";
	public const string DashTagOff = "Off";
	public const string DashDistractionName = "Distraction Shield";
	public const string DashTagKeepProductive = "Keep me productive";
	public const string DashTagNone = "None";
	public const string DashYouthName = "Youth Shields";
	public const string DashTagArmed = "Armed";
	public const string DashTagNoneArmed = "None armed";
	public const string DashPlatformsName = "Platform blocks";
	public const string DashCommitmentTitle = "Commitment";
	public const string DashCommitmentOpen = "Open";
	public const string DashTier0What = "Nothing is locked. Every setting can be changed freely.";
	public const string DashTier1What = "The master password opens this panel and unlocks settings.";
	/// <summary>
	/// The three tier descriptions grow in steps: nothing locked, the password opens and unlocks,
	/// and the password opens but protected changes need a partner code. MoveTier1Note and
	/// UnlockLockWhatTier2 repeat parts of the last two.
	/// </summary>
	public const string DashTier2What = "The master password opens this panel. Protected changes need a code from your partner.";
	public const string DashPartnerLabel = "Partner";
	public const string DashPartnerToldLabel = "Is told about";
	public const string DashPartnerToldValue = "Unlocks and tampering";
	public const string DashPartnerToldHelp = "Gets a code each time you ask to unlock settings.";
	public const string DashUlyssesTitle = "Ulysses Contract";
	/// <summary>
	/// This is the only text here that explains a name instead of an action.
	/// WizardWelcomeUlyssesBody tells the same story in one sentence, using one form of the name
	/// where this text gives both.
	/// </summary>
	public const string DashUlyssesWhy = "In Homer's Odyssey, Ulysses (Odysseus) had his crew tie him to the mast, so he could hear the Sirens sing without steering the ship onto the rocks. He chose ahead of time, with a clear head, to make giving in impossible later.";
	public const string DashUlyssesWhyName = "Why it is called a Ulysses Contract";
	public const string DashUlyssesBody = "Choose a length. Until it ends, nobody can loosen your settings, not even you.";
	public const string DashUlyssesStart = "Start a Ulysses Contract";
	public const string DashUlyssesStartHelp = "You confirm the end time before anything is sealed.";
	public const string DashUlyssesTagSealed = "Sealed";
	/// <summary>
	/// A contract pauses while the PC is offline. DashNowWaitPausedDetail says the same of an
	/// unlock wait, and ReasonWaitPaused links that pause to a clock that is not yet verified.
	/// </summary>
	public const string DashUlyssesPaused = "Paused while this PC is offline";
	public const string DashUlyssesSealedBody = "Settings are frozen until it ends. Nobody can loosen them, you included.";
	public const string DashUlyssesExtend = "Extend";
	public const string DashUlyssesExtendHelp = "Add time with a confirm. A contract can never be shortened.";
	public const string DashUlyssesTagFrozen = "Frozen";
	public const string DashUlyssesHeld = "Locked by your locked hours";
	/// <summary>
	/// Locked hours can freeze settings without a contract. This body points to the Commitment page
	/// for holding settings past the locked hours, which is the step a sealed contract would take.
	/// </summary>
	public const string DashUlyssesHeldBody = "Your locked hours already hold your settings, so nothing can be loosened right now. To hold them past your locked hours, start a contract on the Commitment page.";
	public const string DashUlyssesOpenCommitment = "Open Commitment";
	public const string DashUlyssesRefused = "Nothing was changed";
	public const string DashNowTitle = "Active right now";
	public const string DashNowDesc = "Anything on a clock: schedules, Cool Off blocks, armed Youth profiles and unlocks.";
	public const string DashNowLockedTitle = "Locked hours";
	public const string DashNowCoolOffTitle = "Cool Off";
	public const string DashNowSessionTitle = "Settings unlocked";
	/// <summary>
	/// This says an unlock closes when time runs out or this window closes, the same two ends named
	/// in UnlockSessionBody. DashNowReadyDetail is for the step before, when the wait is over but
	/// not yet activated.
	/// </summary>
	public const string DashNowSessionDetail = "Protected changes are open. They lock again when the time runs out or this window closes.";
	public const string DashNowWaitTitle = "Unlock requested";
	public const string DashNowWaitPausedDetail = "The wait is paused while this PC is offline. Nothing has changed yet.";
	public const string DashNowReadyTitle = "Unlock ready";
	public const string DashNowReadyDetail = "The wait is over. Activate to open protected settings.";
	public const string DashNowReadyButton = "Activate";
	public const string DashNowEmptyTitle = "Nothing is on a clock";
	/// <summary>
	/// The empty state names the three things that would fill this list (a schedule starting, a
	/// Cool Off block, an unlock request), in line with DashNowDesc above.
	/// </summary>
	public const string DashNowEmptyBody = "When a schedule starts, a Cool Off block begins, or you ask for an unlock, it shows up here with the time left.";
	public const string DashFeedTitle = "Recent activity";
	public const string DashFeedDesc = "Everything your shields closed. It stays on this PC.";
	public const string DashFeedToday = "Today";
	/// <summary>
	/// Today and Yesterday are single words for grouping the feed by day. Older entries sit behind
	/// DashFeedOlder.
	/// </summary>
	public const string DashFeedYesterday = "Yesterday";
	public const string DashFeedLocalRule = "Local rule";
	public const string DashFeedOlder = "Show older activity";
	public const string DashFeedEmptyTitle = "No shield actions yet";
	public const string DashFeedEmptyBody = "When a shield closes a tab or an app, it shows up here with the time, the account and the shield that acted.";
	public const string DashFeedClosedUnknown = "A window closed";
	public const string DashFeedTagPornography = "Pornography Shield";
	public const string DashFeedTagEarlyIntent = "Early Intent Shield";
	public const string DashFeedTagDistraction = "Distraction Shield";
	/// <summary>
	/// The feed tags match the dashboard names for the same shields word for word, as with
	/// DashPornName and DashFeedTagPornography. Platform block is singular here, but plural in
	/// DashPlatformsName.
	/// </summary>
	public const string DashFeedTagPlatform = "Platform block";

	// ---- Shown when one PC has several accounts ----
	public const string DashFeedDescAccounts = "Everything your shields closed, on every account. It stays on this PC.";
	public const string DashFeedSearchPlaceholder = "Search activity";
	public const string DashFeedSearchName = "Search recent activity";
	/// <summary>
	/// The search help names three fields a search looks at: the page or app, the account, and the
	/// shield. It also says results change while typing.
	/// </summary>
	public const string DashFeedSearchHelp = "Looks at the page or app, the account and the shield. Results change as you type.";
	public const string DashFeedAllAccounts = "All accounts";
	public const string DashFeedAllShields = "All shields";
	public const string DashFeedAccountFilterName = "Account";
	public const string DashFeedShieldFilterName = "Shield";
	public const string DashFeedShowAll = "Show all activity";
	public const string DashFeedNoMatchTitle = "Nothing matches";
	/// <summary>
	/// Both filters means the account filter and the shield filter named just above.
	/// DashFeedShowAll is the way out that this text points to.
	/// </summary>
	public const string DashFeedNoMatchFilters = "No close here fits both filters. Change one, or show all activity.";
	public const string DashFeedKindAdministrator = "Administrator";
	public const string DashFeedKindStandard = "Standard account";
	/// <summary>
	/// The three account kinds and DashFeedAccountUnknown label who was signed in at the time of a
	/// close. The unknown form covers a close that was logged without an account.
	/// </summary>
	public const string DashFeedKindYouth = "Youth account";
	public const string DashFeedAccountUnknown = "Account not recorded";
	public const string DashFeedTagYouth = "Youth Shield";
	public const string DashFeedTagHiddenScreen = "Hidden screen";
	public const string DashDeactivateRefused = "Shields stay up";
	public const string DashDeactivateFailed = "TalbeRia was not deactivated.";
	public const string DashClearRefused = "Activity is kept";
	public const string DashNeedPartnerUnnamed = "a code from your accountability partner";
	public const string DashNowLapsedTitle = "Unlock wait lapsed";
	public const string DashFirstTitle = "Setup is done. Your shields are up.";
	/// <summary>
	/// DashFirstDescTier0 and DashFirstDesc, like DashFirstTierNameTier0 and DashFirstTierName
	/// below, are paired variants for Tier 0 and the higher tiers. The Tier 0 forms nudge toward
	/// raising the tier, and the others ask for a review.
	/// </summary>
	public const string DashFirstDescTier0 = "Start here: use this PC for a few days at Tier 0 and learn how the shields feel. Then make the commitment firmer.";
	public const string DashFirstDesc = "Use this PC for a few days and learn how the shields feel. These are good next steps.";
	public const string DashFirstShieldsName = "See what each shield does";
	public const string DashFirstShieldsHelp = "Adjust sensitivity, distraction categories and platform blocks.";
	public const string DashFirstShieldsOpen = "Open Shields";
	public const string DashFirstTierNameTier0 = "Raise your tier when you are ready";
	public const string DashFirstTierHelpTier0 = "A password, a wait, or an accountability partner stands between you and a change that lowers your protection.";
	public const string DashFirstTierName = "Review your commitment";
	public const string DashFirstTierHelp = "Check the tier, the delay, and who gets told.";
	public const string DashFirstTierOpen = "Open Commitment";
	public const string DashFirstSchedulesName = "Put a shield on a clock";
	/// <summary>
	/// The example time of 7:00 PM is text only, written in 12-hour form. A schedule's real hours
	/// come from its own settings, not from this line.
	/// </summary>
	public const string DashFirstSchedulesHelp = "Early Intent Shield after 7:00 PM, Distraction Shield on workdays, whatever fits your house.";
	public const string DashFirstSchedulesOpen = "Open Schedules";
	public const string DashFirstYouthName = "Cover a child's account";
	public const string DashFirstYouthHelp = "Youth profiles are added after setup. They need Tier 1 or higher.";
	public const string DashFirstYouthOpen = "Open Youth";
	public const string DashFirstClose = "Close";
	public const string DashWebRequestTitle = "A change from your account is waiting";
	public const string DashWebRequestListLabel = "What it loosens";
	public const string DashWebRequestDismiss = "Dismiss";
	public const string DashWebRequestHelp = "Dismiss turns the change down. Your account shows that this PC did.";
	public const string DashWebRequestChange = "Apply the change from your account";
	/// <summary>
	/// The web-request and restore-pending groups are built alike, each with a title, a list label,
	/// a dismiss label, a help line and a change label. The two dismiss words differ: Dismiss turns
	/// a change down, while Keep as restored drops the held changes.
	/// </summary>
	public const string DashWebRequestWaitHelp = "Dismiss turns the change down and stops the wait.";
	public const string DashRestorePendingTitle = "Your restore kept some changes back";
	public const string DashRestorePendingBody = "Restore kept these changes back because they loosen protection. They wait for an unlock.";
	public const string DashRestorePendingListLabel = "What they loosen";
	public const string DashRestorePendingDismiss = "Keep as restored";
	public const string DashRestorePendingHelp = "Keep as restored drops these changes. Your settings stay as they are now.";
	public const string DashRestorePendingChange = "Apply the changes your restore kept back";

	// ---- Applying changes from your account ----
	public const string DashApply = "Apply";
	/// <summary>
	/// Each DashLoosen line names one change that lowers protection, as a phrase with no verb, so a
	/// list of them reads as items. DashLoosenOther is the catch-all for anything not named.
	/// </summary>
	public const string DashChangesRefused = "Nothing was changed";
	public const string DashLoosenEarlyIntent = "Early Intent Shield off";
	public const string DashLoosenDistraction = "Distraction Shield off";
	public const string DashLoosenLinePornography = "Pornography Shield less sensitive";
	public const string DashLoosenLineEarlyIntent = "Early Intent Shield less sensitive";
	public const string DashLoosenLineDistraction = "Distraction Shield less sensitive";
	public const string DashLoosenGrace = "Longer grace period";
	public const string DashLoosenEarlyIntentGrace = "Grace period on for the Early Intent Shield";
	public const string DashLoosenCoolOff = "Cool Off weaker";
	public const string DashLoosenSafeReveal = "Safe Reveal off";
	/// <summary>
	/// The option name sits inside typographic quotation marks, which differ from a straight double
	/// quote. PreferencesRedactOffLabel uses the same marks.
	/// </summary>
	public const string DashLoosenOcr = "“Redact text before sending” off";
	public const string DashLoosenChannel = "Update channel with less testing";
	public const string DashLoosenScheduleRemoved = "Locked schedule removed";
	public const string DashLoosenScheduleUnlocked = "Schedule no longer locked while it runs";
	public const string DashLoosenScheduleChanged = "Locked schedule changed";
	public const string DashLoosenExcluded = "App added to Excluded apps";
	public const string DashLoosenYouthRemoved = "Youth profile removed";
	public const string DashLoosenYouthDisarmed = "Youth profile disarmed";
	public const string DashLoosenYouthAllowed = "Youth profile's Allowed text changed";
	public const string DashLoosenYouthForbidden = "Youth profile's Never allowed text changed";
	public const string DashLoosenYouthLine = "Youth profile less sensitive";
	public const string DashLoosenYouthGrace = "Longer grace period in a Youth profile";
	public const string DashLoosenYouthSecondLook = "Second look on in a Youth profile";
	public const string DashLoosenYouthSafeReveal = "Safe Reveal off in a Youth profile";
	public const string DashLoosenOther = "Other settings";

	// ---- Locked hours ----
	public const string CmSealNowTitle = "Seal now";
	public const string CmLockedTitle = "Locked hours";
	public const string CmLockedHelp = "Nothing can be loosened during these hours, every week. Youth profiles stay editable.";
	public const string CmLockedAdd = "Add locked hours";
	public const string CmLockedName = "Locked hours";
	public const string CmLockedEdit = "Edit";
	public const string CmLockedRemove = "Remove";
	public const string CmLockedBadge = "To edit or remove";
	/// <summary>
	/// A row for a single date can be removed but not edited, which limits the actions a one-date
	/// row offers.
	/// </summary>
	public const string CmLockedOnceHelp = "A one-date row can be removed, not edited.";
	public const string CmLockedAddTitle = "Add locked hours";
	public const string CmLockedEditTitle = "Edit locked hours";
	public const string CmLockedDialogBody = "Nothing that lowers protection is accepted during these hours, every week. Raising protection always works.";
	public const string CmLockedDaysLabel = "Days";
	public const string CmLockedStartLabel = "Start time";
	public const string CmLockedEndLabel = "End time";
	/// <summary>
	/// The 30-minute rule here matches ReasonStrictNeedsDailyGap. This text is the shorter form,
	/// without the Nothing was changed ending.
	/// </summary>
	public const string CmLockedErrorBreak = "Locked hours must leave at least 30 minutes each day when changes are possible.";
	public const string CmLockedSave = "Save locked hours";
	public const string CmLockedCancel = "Cancel";
	/// <summary>
	/// With a wait and locked hours both set, a change is possible only when the wait ends outside
	/// the locked hours. For example, with locked hours from 9 PM to 6 AM, a wait ending at 11 PM
	/// opens nothing.
	/// </summary>
	public const string CmBothNote = "With a wait and locked hours together, a change to your protection can only be made when your wait ends outside your locked hours. Most people choose one.";
	public const string CmLockedNowTitle = "Start locked hours now?";
	public const string CmLockedNowDetail = "Until then, nothing can be loosened. No password or partner code opens it.";
	public const string CmLockedNowConfirm = "Save and lock";
	/// <summary>
	/// The start-now pair mirrors SchLockNowConfirm and SchLockNowBack for schedules, with the same
	/// Save and lock and Go back words held separately.
	/// </summary>
	public const string CmLockedNowBack = "Go back";
	public const string CmLockedRemoveTitle = "Remove these locked hours?";
	public const string CmLockedRemoveConfirm = "Remove";
	public const string CmLockedRemoveKeep = "Keep them";
	public const string CmLockedConsequence = "Protection can be loosened at times that were locked.";
	/// <summary>
	/// This gives the reason a running block can't be edited and closes with Nothing was changed,
	/// the same ending used by the strict refusals and FreezeLockedHoursRefused.
	/// </summary>
	public const string CmLockedRefusedBody = "These locked hours are running, so they can't be changed or removed until they end. No password or partner code opens them. Nothing was changed.";
	public const string CmLockedSaved = "Locked hours saved.";
	public const string CmLockedRemoved = "Locked hours removed.";
	public const string CmWhenAtOnce = "Changes to your protection apply at once.";
	public const string CmWhenSession = "Settings are unlocked for now.";
	public const string CmWhenPassword = "Changes to your protection: with your master password.";
	/// <summary>
	/// CmWhenAtOnce, CmWhenSession, CmWhenPassword and CmWhenLockedOpen are full sentences, one for
	/// each lock state. The password form uses a colon instead of a verb.
	/// </summary>
	public const string CmWhenLockedOpen = "Locked for now. Your commitment settings can still be changed.";
	public const string CmTier2What = "A person you trust is part of it. Choose how.";
	public const string CmModeGroupName = "How your partner is involved";
	public const string CmModeInfo = "In either mode, leaving accountability or uninstalling takes your partner's code.";
	public const string CmDelayHelpInformed = "A wait before a change you unlock applies.";
	public const string CmDelayHelpKey = "Your partner's code takes the place of a wait.";
	public const string CmDelayTagKey = "Not used with this mode";
	/// <summary>
	/// Tier 2 has two partner modes. In one the partner's code takes the place of a wait
	/// (CmDelayHelpKey and CmDelayTagKey). In the other a wait still applies (CmDelayHelpInformed).
	/// The escaped quotes make the label show the mode's name inside straight double quotes.
	/// </summary>
	public const string CmModeSwitchLabel = "Switch to \"Partner stays informed\"";

	// ---- Preferences ----
	public const string PreferencesTitle = "Preferences";
	public const string PreferencesSubtitle = "Updates, privacy, help and this PC's own controls. Changes save as you make them.";
	public const string PreferencesSubtitleLock = "A lock marks a change that lowers protection.";
	public const string PreferencesSectionSupport = "Help and support";
	public const string PreferencesSectionDevice = "This PC";
	public const string PreferencesBadgeFrozen = "Frozen";
	public const string PreferencesPrivacyTitle = "Privacy";
	/// <summary>
	/// PreferencesPrivacyDesc and WizardPrivacyLine hold the same three sentences as separate
	/// constants, so a change to the privacy promise must be made in both.
	/// </summary>
	public const string PreferencesPrivacyDesc = "What's on your screen is checked in memory and never saved. TalbeRia keeps nothing unless you choose to send a report, and nothing is used for training. The record of what closed stays on this PC.";
	public const string PreferencesRedactLabel = "Redact text before sending";
	public const string PreferencesTagRecommended = "Recommended";
	/// <summary>
	/// PreferencesRedactHelp and WizardRedactHelp share their first sentence. The wizard form adds
	/// the CPU note that RedactOff and RedactOn carry on this page.
	/// </summary>
	public const string PreferencesRedactHelp = "Covers numbers, codes, passwords and similar text on this PC before anything is checked. It is a best effort: it can only cover text Windows manages to read.";
	public const string RedactOff = "Off. Turning it on uses a little more CPU.";
	/// <summary>
	/// If text can't be read in time, the screen is skipped and never sent uncovered.
	/// RedactNoEngineOn covers the case where text can never be read: nothing is sent, and only
	/// Local Guard works.
	/// </summary>
	public const string RedactOn = "On. It uses a little more CPU. If Windows can't read a screen in time, that screen is skipped: it is never sent uncovered.";
	public const string PreferencesBadgeToTurnOff = "To turn off";
	public const string PreferencesRedactOffLabel = "Turn off “Redact text before sending”";
	public const string PreferencesRedactGone = "Text on your screen, like numbers, codes and passwords, will no longer be covered before a check is sent.";
	public const string PreferencesRedactOffTitle = "Stop redacting text?";
	public const string PreferencesRedactOffConfirm = "Turn off";
	public const string PreferencesRedactOffKeep = "Keep redacting";
	public const string PreferencesOcrNoneTitle = "Windows has no text-recognition language yet";
	public const string RedactNoEngineOff = "Redaction reads the screen with Windows itself, so it needs one. Add a language in Windows Settings, under Time & language, then Language & region, and reopen this window. The switch turns on after that.";
	public const string PreferencesOcrStuckTitle = "Redaction is on, but Windows can't read text on this PC";
	/// <summary>
	/// This state and RedactNoEngineOff both send the user to the same two-step path in Windows
	/// Settings. That path is written out in each string separately.
	/// </summary>
	public const string RedactNoEngineOn = "So nothing on screen is being sent for checking, and only Local Guard is working. Add a text-recognition language in Windows Settings, under Time & language, then Language & region, and reopen this window. Or turn redaction off.";
	public const string PreferencesOcrOpen = "Open language settings";
	public const string PreferencesRetentionLabel = "Keep recent activity for";
	/// <summary>
	/// Shortening the retention erases older entries, which is why a shortening confirm
	/// (PreferencesBadgeToShorten and PreferencesRetentionConfirm) follows.
	/// </summary>
	public const string PreferencesRetentionHelp = "The Dashboard's list of what your shields closed. It stays on this PC. Shortening erases older entries.";
	public const string PreferencesBadgeToShorten = "To shorten";
	public const string PreferencesRetentionConfirm = "Shorten";
	public const string ChannelLabel = "Release channel";
	public const string PreferencesChannelDesc = "Chooses how early this PC gets Decision Engine changes. Beta gets them first, before they are tested.";
	public const string PreferencesBadgeTowardBeta = "Toward Beta";
	public const string PreferencesChannelEarly = "Pre-release";
	public const string PreferencesChannelStableWhat = "Tested the longest. Recommended for most people.";
	public const string PreferencesChannelEarlyWhat = "Changes a little sooner, once they have passed our testing.";
	public const string PreferencesChannelBetaWhat = "Changes first, before they are tested. A shield can misjudge more often.";
	/// <summary>
	/// Moving toward Beta lowers testing, so it carries a badge and this consequence. The three
	/// What lines above rank the channels from longest tested to first and untested.
	/// </summary>
	public const string PreferencesChannelMoveConsequence = "This PC gets changes that are less tested, and a shield can misjudge more often.";
	public const string PreferencesStartupLabel = "Starts with Windows";
	public const string PreferencesStartupHelp = "Protection starts when Windows starts, before anyone signs in.";
	/// <summary>
	/// The tip says startup with Windows is always on. PreferencesAlwaysOn is the label paired with
	/// it, which marks the setting as fixed.
	/// </summary>
	public const string PreferencesStartupTip = "TalbeRia always starts with Windows.";
	public const string PreferencesAlwaysOn = "Always on";
	public const string PreferencesBundleTitle = "Support bundle";
	public const string PreferencesBundleDesc = "A zip file that helps support find a problem. It is saved to a folder on this PC. You decide whether to send it.";
	public const string PreferencesBundleRedacted = "Redacted";
	public const string PreferencesBundleRedactedTag = "No unlock needed";
	public const string PreferencesBundleRedactedSave = "Save redacted bundle";
	public const string PreferencesBundleFull = "Full detail";
	public const string PreferencesBundleFullBadge = "Needs the master password";
	public const string PreferencesBundleFullSave = "Save full detail bundle";
	public const string PreferencesBundleFullLabel = "Save a full detail support bundle";
	/// <summary>
	/// The full bundle differs from the redacted one by holding logs with nothing removed and crash
	/// memory snapshots. UnlockBundleBody makes clear that its password opens only this save.
	/// </summary>
	public const string PreferencesBundleFullConsequence = "The file holds logs with nothing removed: window titles, account names and partner details, plus memory snapshots from any crash.";
	public const string PreferencesBundleSaving = "Saving…";
	public const string PreferencesBundleRedactedDone = "Redacted bundle saved";
	public const string PreferencesBundleFullDone = "Full detail bundle saved";
	public const string PreferencesBundleRedactedDoneBody = "Attach it to your message to support. Nothing was sent.";
	public const string PreferencesBundleFullDoneBody = "It contains private details. Send it only to TalbeRia support, and delete it afterwards.";
	public const string PreferencesBundleOpenFolder = "Open folder";
	/// <summary>
	/// The note lists what neither bundle holds, and its advice matches PreferencesHelpInclude4:
	/// start with the redacted bundle.
	/// </summary>
	public const string PreferencesBundleNote = "Neither bundle includes your recent activity list, anything that was on screen, your master password or your account sign-in. Start with the redacted one. Save full detail only when support asks for it.";
	public const string PreferencesHelpTitle = "Help and contact";
	public const string PreferencesHelpDesc = "A person reads every message. The more exact you are, the faster we can help.";
	public const string PreferencesHelpSiteLabel = "Help site";
	public const string PreferencesHelpSite = "vendor.example/help";
	/// <summary>
	/// PreferencesHelpSite is the bare form without a scheme, and PreferencesHelpSiteUrl is the
	/// same place with a secure scheme in front. The two must name the same page, as must
	/// SignInPlansUrl, AccountPageUrl and SubscriptionDownloadUrl with the domain written in other
	/// texts.
	/// </summary>
	public const string PreferencesHelpSiteUrl = "https://vendor.example/help";
	public const string PreferencesHelpSiteOpen = "Open help site";
	public const string PreferencesHelpEmailLabel = "Email support";
	public const string PreferencesHelpEmail = "support@vendor.example";
	public const string PreferencesHelpEmailCopy = "Copy address";
	public const string PreferencesHelpEmailCopied = "Copied";
	public const string PreferencesHelpIncludeLabel = "What to include";
	public const string PreferencesHelpInclude1 = "What happened, and what you expected instead.";
	public const string PreferencesHelpInclude2 = "The day and time, as close as you can.";
	public const string PreferencesHelpInclude4 = "A redacted support bundle, from the card below.";
	/// <summary>
	/// The warning names three secrets never to send. ReportNeverSent and PreferencesBundleNote
	/// make matching promises about what leaves the PC.
	/// </summary>
	public const string PreferencesHelpNever = "Never send your master password, a partner code or a sign-in code. Support will never ask for them.";
	public const string PreferencesHelpLockedLabel = "Locked out of settings?";
	public const string PreferencesHelpLockedHelp = "If you forgot your master password and can't get a reset code, support can issue a one-time code for this PC.";
	public const string PreferencesHelpLockedOpen = "Open Commitment";

	// ---- Shield report ----
	public const string ReportTitle = "Was this close a mistake?";
	public const string ReportLead = "Send a report to help make the shield better. Reports are anonymous.";
	public const string ReportOpenPanel = "Open the Control Panel";
	public const string ReportGone = "This close is no longer available to report.";
	/// <summary>
	/// The 5-minute hold in memory is written here and in ReportShotGoneHelp.
	/// ReportPreviewPwBlockBody speaks of 5 seconds instead, for how long the screenshot shows
	/// clear.
	/// </summary>
	public const string ReportGoneHelp = "The details of a close are held for 5 minutes, in memory only, and then dropped. To report a close, choose the thumbs down on its notice.";
	public const string ReportClose = "Close";
	public const string ReportServiceDown = "TalbeRia is not running, so this report cannot be read or sent. Nothing was sent.";
	public const string ReportLoading = "Reading the details of this close…";
	public const string ReportWhatTab = "Tab closed";
	public const string ReportWhatApp = "App closed";
	public const string ReportWhatWindow = "Window closed";
	public const string ReportFactClosedBy = "Closed by";
	public const string ReportFactScore = "Page score";
	public const string ReportFactLine = "Line used";
	public const string ReportFactSensitivity = "Your sensitivity";
	public const string ReportFactSensitivityYouth = "Profile's sensitivity";
	public const string ReportFactNotAdjustable = "Not adjustable";
	public const string ReportFactWhy = "Why";
	public const string ReportLocalWhy = "The address is on a block list on this computer";
	/// <summary>
	/// Local Guard works from titles and addresses and gives no score. This is why
	/// ReportShotNoneLocal and SuggestLocal say there is no screenshot and no sensitivity for its
	/// closes.
	/// </summary>
	public const string ReportLocalWhyHelp = "Local Guard checks titles and addresses. It does not look at the screen and gives no score.";
	public const string ReportFactTitle = "Window title";
	public const string ReportFactAddress = "Address";
	public const string ReportFactBrowser = "Browser";
	public const string ReportShieldLocal = "Local Guard";
	public const string ReportShieldYouth = "Youth Shield";
	/// <summary>
	/// A page closes when its score is at or above the line, so a score equal to the line closes.
	/// With a line of 70, a score of 70 closes the page and a score of 69 leaves it open.
	/// SuggestAlreadyTitle is the case where the line is already above the score.
	/// </summary>
	public const string ReportMeterHelp = "The shield closes a page when its score is at or above the line.";
	public const string ReportSendTitle = "Send a report";
	public const string ReportCommentHeader = "What went wrong? (optional)";
	public const string ReportCommentPlaceholder = "For example: this was a page for work.";
	public const string ReportDidNotClose = "It didn't close";

	// The screenshot question and what it shows
	public const string ReportShot = "Include the screenshot. TalbeRia may keep it to improve detection.";
	/// <summary>
	/// The help says the screenshot lives in memory only and is dropped on send or leave. The
	/// typographic quotes around the option name match ReportShowAll's text.
	/// </summary>
	public const string ReportShotHelp = "The picture of the window that was checked. It is held in memory only, never saved to a file here, and dropped when you send or leave. A small copy is in “Show everything we'll send”.";
	public const string ReportPreviewShow = "Show screenshot";
	public const string ReportPreviewNoPassword = "Set a master password to see the screenshot before you send it.";
	public const string ReportPreviewBlockedDelay = "Your commitment delay is on, so the picture stays blurred here.";
	public const string ReportPreviewBlockedTier2 = "Your partner's code protects your settings, so the picture stays blurred here.";
	/// <summary>
	/// The preview stays blurred for different reasons by tier: no password, a delay, or a partner
	/// code. ReportPreviewLocked is the reason-free form of the same notice.
	/// </summary>
	public const string ReportPreviewLocked = "The picture stays blurred here.";
	public const string ReportPreviewHelp = "It is blurred so the page can't be made out. It is held in memory only, and dropped when you leave.";
	public const string ReportPreviewClear = "It is held in memory only, and dropped when you leave.";
	public const string ReportPreviewNotSent = "No screenshot will be sent.";
	public const string ReportPreviewNameBlurred = "Screenshot preview, blurred";
	public const string ReportPreviewName = "Screenshot preview";
	public const string ReportShotGone = "The screenshot is no longer available";
	public const string ReportShotGoneHelp = "It was held for 5 minutes and then dropped. Your report still sends without it.";
	public const string ReportShotNone = "No screenshot is available for this close";
	public const string ReportShotNoneHelp = "Your report still sends without it.";
	public const string ReportShotNoneLocal = "No screenshot: Local Guard did not look at the screen.";
	public const string ReportYouthNote = "This account has a Youth profile, so sending needs the master password.";
	/// <summary>
	/// A report from a Youth account needs the master password to send. ReportPwWhy gives the
	/// reason, that a parent sees what is sent, and ReportPwWhat says nothing else is unlocked.
	/// </summary>
	public const string ReportYouthBadge = "To send";
	public const string ReportSend = "Send report";
	public const string ReportSending = "Sending…";
	public const string ReportRetry = "Try again";
	public const string ReportCancel = "Don't send";
	public const string ReportShowAll = "Show everything we'll send";
	public const string ReportSendListTitle = "What we'll send";
	public const string ReportAddressCleaned = "Sign-in codes and tracking tags were removed.";
	/// <summary>
	/// The never-sent list names your name, your email, your account and anything that identifies
	/// the computer. ReportAddressCleaned adds that sign-in codes and tracking tags are stripped
	/// from the address.
	/// </summary>
	public const string ReportNeverSent = "Never sent: your name, your email, your account, or anything that identifies this computer.";
	public const string ReportRowShield = "Shield";
	public const string ReportRowEngine = "Decision Engine";
	public const string ReportRowQuestionSet = "Question set";
	public const string ReportRowAppVersion = "App version";
	public const string ReportReasonLabel = "Why it closed";
	public const string ReportReasonHelp = "The Decision Engine wrote this when it closed the page. It goes with your report.";
	public const string ReportRowComment = "Your comment";
	public const string ReportRowScreenshot = "Screenshot";
	public const string ReportRowDidNotClose = "It didn't close";
	public const string ReportEnginePrimary = "Decision Engine · primary";
	/// <summary>
	/// A middle dot separates the engine name from its role, primary or backup. The same dot joins
	/// the parts of LockTier0Title.
	/// </summary>
	public const string ReportEngineBackup = "Decision Engine · backup";
	public const string ReportCommentNone = "None";
	public const string ReportCommentWritten = "As written above";
	public const string ReportShotNotIncluded = "Not included";
	public const string ReportShotIncluded = "Included";
	public const string ReportYes = "Yes";
	public const string ReportNo = "No";
	public const string ReportErrorTitle = "The report was not sent";
	public const string ReportErrorOther = "TalbeRia could not send this report. Nothing was sent.";
	public const string ReportSentTitle = "Report sent";
	public const string ReportSentWithShot = "The screenshot was included.";
	public const string ReportSentNoShot = "It was sent without the screenshot.";
	public const string ReportCodeLabel = "Your report code";
	public const string ReportCodeHelp = "Quote this code to support to ask about or delete your report.";
	public const string ReportCodeOnlyLink = "The code is the only link to your report.";
	public const string ReportCopy = "Copy code";
	public const string ReportCopied = "Copied";
	public const string ReportDone = "Done";
	public const string ReportHistoryHelp = "Kept on this computer only.";
	public const string ReportPwTitle = "Enter the master password to send";
	public const string ReportPwBlockEyebrow = "Report";
	public const string ReportPwBlockLabel = "Send a report about a Youth Shield close";
	public const string ReportPwBlockBody = "It goes to TalbeRia with everything listed under “Show everything we'll send”.";

	/// <summary>
	/// ReportPwBlockBodyShot is ReportPwBlockBody with the screenshot added at the end. Choosing
	/// between them matches whether a screenshot goes with the report.
	/// </summary>
	public const string ReportPwBlockBodyShot = "It goes to TalbeRia with everything listed under “Show everything we'll send”, and the screenshot.";
	public const string ReportPwWhy = "This account has a Youth profile, so a report needs the master password. That way a parent sees what is sent.";
	public const string ReportPwWhat = "The password is used for this report only. No settings are unlocked.";
	public const string ReportPwHeader = "Master password";
	public const string ReportPreviewPwTitle = "Enter the master password to show the screenshot";
	public const string ReportPreviewPwBlockLabel = "Show the screenshot of this close";
	/// <summary>
	/// The clear view lasts 5 seconds and then blurs again. ReportPreviewPwWhat says the password
	/// serves this one view, the same limit ReportPwWhat sets for sending.
	/// </summary>
	public const string ReportPreviewPwBlockBody = "It shows clear for 5 seconds and then blurs again. It is not saved.";
	public const string ReportPreviewPwWhy = "The screenshot is often the page that was just closed, so showing it clear needs the master password. That way only someone who knows it can see it.";
	public const string ReportPreviewPwWhat = "The password is used for this one view only. No settings are unlocked.";
	public const string ReportPwGo = "Send report";
	public const string ReportPwCancel = "Cancel";

	// ---- Suggested change ----
	public const string SuggestTitle = "Allow pages like this";
	public const string SuggestChange = "Change sensitivity";
	public const string SuggestGraceLine = "Closed by an ad? The grace period gives you time to scroll past.";
	public const string SuggestGraceButton = "Turn on grace period";
	public const string SuggestNoneTitle = "No sensitivity setting would allow this page";
	public const string SuggestAlreadyTitle = "Your line is already above this page's score";
	/// <summary>
	/// A line already above the page's score means no sensitivity change would alter this close, so
	/// the only step left is the report. For example, with a score of 55, a line at 60 already
	/// allows the page.
	/// </summary>
	public const string SuggestAlreadyBody = "Changing the sensitivity would not change this close. If it was a mistake, send the report.";
	public const string SuggestFixedTitle = "This shield can't be adjusted";
	public const string SuggestFixedBody = "If this close was a mistake, send the report.";
	public const string SuggestClosedYouthPlain = "Closed by the Youth Shield.";
	public const string SuggestLocal = "Closed by Local Guard, which works from a list, so there is no sensitivity to change.";
	public const string SuggestLocalHelp = "If this address should not be on the list, send the report.";
	public const string SuggestNeedTier0 = "The change applies at once.";
	public const string SuggestNeedSession = "Settings are unlocked, so the change applies at once.";
	public const string SuggestNeedYouthSession = "Youth edits are unlocked, so the change applies at once.";
	public const string SuggestNeedYouth = "This needs the master password.";
	public const string SuggestNeedFrozen = "Settings are frozen, so changes that lower protection are refused until the freeze ends.";
	public const string SuggestBadgeLoosen = "To loosen";
	/// <summary>
	/// The SuggestNeed texts tell what a suggested change needs in each lock state: nothing at Tier
	/// 0 or under a session, the password for Youth, or nothing possible while frozen.
	/// </summary>
	public const string SuggestBadgeFrozen = "Frozen";
	public const string ShieldsProposedDoneBody = "Pages like the one you reported will stay open.";

	// ---- Moving an account to this PC ----
	public const string MoveTitle = "Your account has settings from another PC";
	public const string MoveEffectTitle = "Continuing moves your account to this PC";
	/// <summary>
	/// This warns that moving the account stops protection on the PC the settings came from,
	/// leaving only its local safeguards. MoveCancelHelp promises that cancelling emails no one.
	/// </summary>
	public const string MoveEffectOther = "If these settings were saved on another PC, not this one, it stops being protected. Only its local safeguards keep running.";
	public const string MoveRestore = "Restore these settings";
	public const string MoveFresh = "Start fresh";
	public const string MoveCancel = "Cancel";
	public const string MoveCancelHelp = "Nothing changes and no one is emailed.";
	public const string MoveMoving = "Moving your account to this PC…";
	public const string MoveDialogBack = "Go back";
	public const string MoveErrMoveTitle = "Your account was not moved";
	/// <summary>
	/// This failure and MoveErrRefusedTail both end by saying nothing was changed and no one was
	/// emailed, the same promise as MoveCancelHelp.
	/// </summary>
	public const string MoveErrMoveBody = "This PC lost its connection before the change was made. Nothing was changed and no one was emailed. Choose again when you are back online.";
	public const string MoveErrChangedTitle = "These settings changed while you were deciding";
	public const string MoveErrRefusedTail = "Nothing was changed and no one was emailed.";
	public const string MoveRowCommitment = "Commitment";
	public const string MoveRowPartner = "Partner";
	public const string MoveRowYouth = "Youth profile";
	public const string MoveRowSilence = "Silence alert";
	public const string MoveYouthOn = "On";
	public const string MoveYouthNone = "None";
	public const string MoveSilenceOff = "Off";
	public const string MoveTier0Note = "No partner is saved with your account.";
	public const string MoveTier1Note = "The master password unlocks settings.";
	public const string MoveRestoreScope = "Your saved shields and schedules come back on this PC.";
	/// <summary>
	/// This title uses a typographic apostrophe, while most strings here use the straight one, so a
	/// text search for the straight form won't find it.
	/// </summary>
	public const string MoveFrozenTitle = "Your account can’t move yet";
	public const string MoveFrozenLead = "Nothing has changed. This is what is saved with your account.";
	public const string MovePartnerUnnamed = "your partner";
	/// <summary>
	/// MovePartnerUnnamed and MovePartnerUnnamedStart are the same words in lowercase and
	/// capitalised, so an unnamed partner reads correctly mid-sentence or at the start.
	/// </summary>
	public const string MovePartnerUnnamedStart = "Your partner";
	public const string MoveLeadSaved = "Nothing has changed yet. This is what is saved with your account.";
	public const string MoveLeadInUse = "Nothing has changed yet. Your account is in use on another PC.";

	// ---- Schedules ----
	public const string SchTitle = "Schedules";
	public const string SchSubtitle = "Put a shield on a clock. A schedule only adds protection.";
	public const string SchFirstTitle = "Schedules are optional";
	public const string SchFirstBody = "Your shields already run all day. A schedule is for hours that need more, like evenings or homework time.";
	public const string SchDownTitle = "Waiting for the service";
	public const string SchDownBody = "Your schedules appear here as soon as TalbeRia answers. Nothing about them has changed.";
	public const string SchWeekTitle = "This week";
	public const string SchWeekRunningNone = "Nothing is running right now.";
	/// <summary>
	/// The week view runs midnight to midnight in the PC's own time. SchWeekName repeats this with
	/// Monday to Sunday for a label that must stand alone.
	/// </summary>
	public const string SchWeekDesc = "Midnight to midnight, in this PC's time.";
	public const string SchWeekName = "This week, Monday to Sunday, in this PC's time";
	public const string SchWeekTwoAtOnce = "Two at once";
	public const string SchWeekKeyAdds = "Adds protection";
	public const string SchWeekKeyLocked = "Locked while it runs";
	public const string SchWeekKeyBoth = "Two schedules at once";
	public const string SchWeekKeyNow = "Now";
	public const string SchNew = "New schedule";
	public const string SchNewDisabledTip = "Save or cancel the schedule you are editing first.";
	public const string SchTagActive = "Active now";
	public const string SchTagLocked = "Locked while it runs";
	public const string SchStatusPast = "This date has passed, so it will not run again.";
	public const string SchStatusNoDays = "No days are chosen, so it never runs.";
	public const string SchLabelDays = "Days";
	public const string SchLabelDate = "Date";
	public const string SchDateNote = "One date only. It does not repeat.";
	public const string SchLabelHours = "Hours";
	public const string SchHoursAllDay = "All day";
	/// <summary>
	/// This is the short form of SchRule5: a range past midnight counts toward the day it starts
	/// on. For example, 9:30 PM Friday to 6:00 AM belongs to Friday.
	/// </summary>
	public const string SchHoursPastMidnight = "Runs past midnight. Each window belongs to the day it starts on.";
	public const string SchLabelZone = "Time zone";
	public const string SchLabelAdds = "Adds";
	public const string SchAddsNote = "On top of your everyday settings.";
	public const string SchAddsEarlyIntent = "Early Intent Shield";
	public const string SchAddsDistraction = "Distraction Shield";
	public const string SchLabelLocked = "Locked";
	public const string SchLockedValue = "Can't be changed while it runs";
	public const string SchLockedNoteOpen = "Between its hours it can be edited or removed at once.";
	/// <summary>
	/// A locked schedule can be edited between its hours, but once running it waits until it ends.
	/// SchLockedNoteOpen and this note cover the two sides.
	/// </summary>
	public const string SchLockedNoteRunning = "It can be edited or removed once it ends. No password or partner code opens it sooner.";
	public const string SchEdit = "Edit";
	public const string SchRemove = "Remove";
	public const string SchBadgeEditOrRemove = "To edit or remove";
	public const string SchBadgeFrozenRunning = "Frozen while it runs";
	public const string SchBadgeFrozen = "Frozen";
	public const string SchBadgeFrozenTipOpen = "Refused while settings are frozen.";
	public const string SchDaysEvery = "Every day";
	public const string SchDaysWeekdaysShort = "Weekdays";
	public const string SchDaysWeekendsShort = "Weekends";
	public const string SchDaysNone = "No days chosen";
	public const string SchDaysWeekdays = "Weekdays, Monday to Friday";
	/// <summary>
	/// SchDaysWeekends and SchDaysWeekendsShort hold the same word. SchDaysWeekdays spells out
	/// Monday to Friday while SchDaysWeekdaysShort does not.
	/// </summary>
	public const string SchDaysWeekends = "Weekends";
	public const string SchDateNone = "No date chosen";
	public const string SchRemoveBody = "It stops adding protection at those times.";
	public const string SchRemoveConfirm = "Remove";
	public const string SchRemoveKeep = "Keep it";
	public const string SchRemoveLockedConsequence = "It will no longer add protection at the times it used to run.";

	public const string SchFreezeByUlysses = "A Ulysses Contract is sealed";
	public const string SchFreezeByLockedHours = "Locked hours are on";
	public const string FreezeLockedHoursBody = "Locked hours are on, so changes that lower protection are refused until they end. No password or partner code opens them.";
	public const string FreezeLockedHoursRefused = "Locked hours are on, so changes that lower protection are refused until they end. No password or partner code opens them. Nothing was changed.";
	/// <summary>
	/// The freeze causes (a Ulysses Contract, locked hours, other) mirror ShieldsFreezeByUlysses
	/// and ShieldsFreezeByLockedHours. FreezeLockedHoursRefused is FreezeLockedHoursBody with
	/// Nothing was changed added.
	/// </summary>
	public const string SchFreezeByOther = "Settings are frozen";
	public const string SchEditorNewTitle = "New schedule";
	public const string SchNameLabel = "Name";
	public const string SchNamePlaceholder = "For example: Evening wind-down";
	public const string SchRepeatsLabel = "Repeats";
	public const string SchRepeatsWeekly = "Every week";
	public const string SchRepeatsDate = "One date";
	public const string SchDaysLabel = "Days";
	public const string SchDaysName = "Days of the week";
	public const string SchDateLabel = "Date";
	public const string SchDatePlaceholder = "Choose a date";
	public const string SchStartLabel = "Start time";
	public const string SchEndLabel = "End time";
	public const string SchSumSame = "The start and end are the same minute.";
	public const string SchZoneLabel = "Time zone";
	/// <summary>
	/// Each schedule keeps its time zone by name, so its hours stay the same through daylight time.
	/// SchRule6 says the same in full.
	/// </summary>
	public const string SchZoneDesc = "The hours stay the same through daylight time.";
	public const string SchAddsHeading = "What it adds while it runs";
	public const string SchAddsHelp = "What it adds lifts again when it ends.";
	public const string SchAddsShields = "Shields to turn on";
	public const string SchAddsCategories = "Distraction categories to turn on";
	/// <summary>
	/// A category runs without the Distraction Shield. For example, ticking only News closes only
	/// news pages. SchRule2 states the same rule.
	/// </summary>
	public const string SchAddsCategoriesDesc = "A category works without the Distraction Shield: tick News alone and only news pages close.";
	public const string SchAddsPlatforms = "Platform blocks to add";
	public const string SchLockLabel = "Can't be changed while it runs";
	public const string SchLockHelp = "While it runs, this schedule can't be edited or removed.";
	public const string SchBadgeToTurnOff = "To turn off";
	public const string SchBadgeToSave = "To save";
	public const string SchErrorsTitle = "This schedule is not ready to save";
	public const string SchErrorName = "Give the schedule a name.";
	public const string SchErrorNameTaken = "Another schedule already uses that name.";
	public const string SchErrorDays = "Choose at least one day.";
	public const string SchErrorDate = "Choose a date.";
	/// <summary>
	/// The same-minute error repeats SchSumSame and adds the remedy. A start and end on the same
	/// minute gives no window.
	/// </summary>
	public const string SchErrorSameMinute = "The start and end are the same minute. Choose a different end time.";
	public const string SchErrorAdds = "Tick at least one thing for this schedule to add.";
	public const string SchSave = "Save schedule";
	public const string SchCancel = "Cancel";
	public const string SchSaveLabel = "Save a schedule";
	public const string SchEditLockedConsequence = "Its days, hours, or what it adds will change.";
	public const string SchLockOffConsequence = "It will keep adding protection, and it can be edited or removed while it runs.";
	public const string SchLockNowTitle = "Lock it now?";
	public const string SchLockNowDetail = "Until then, it can't be edited or removed. No password or partner code opens it.";
	public const string SchLockNowConfirm = "Save and lock";
	public const string SchLockNowBack = "Go back";
	public const string SchEmptyFirstTitle = "No schedules yet";
	public const string SchEmptyFirstBody = "Use this PC for a few days first. When you know which hours are hardest, put a shield on a clock for them.";
	public const string SchEmptyTitle = "No schedules";
	public const string SchEmptyBody = "Your everyday settings on the Shields page apply all the time. Add a schedule when certain hours need more.";
	public const string SchStartersLead = "Or start from an idea and adjust it:";
	public const string SchStarterEvening = "Evening wind-down";
	public const string SchStarterWorkday = "Workday focus";
	public const string SchStarterSunday = "Sunday rest";
	public const string SchRulesHeader = "How schedules work";
	public const string SchRulesSummary = "Only add, never remove";
	/// <summary>
	/// The rules are numbered by name from 1 to 7. SchRulesSummary condenses the first rule, that
	/// schedules only add protection.
	/// </summary>
	public const string SchRule1 = "A schedule only adds protection. It can turn on a shield, any distraction category, or platform blocks. It never turns anything off.";
	public const string SchRule2 = "A distraction category runs by itself. A schedule can turn on News or Finance without the Distraction Shield.";
	public const string SchRule3 = "When two schedules overlap, you get everything either one adds.";
	/// <summary>
	/// The end minute counts as inside the schedule. A schedule ending at 5:00 PM is still on
	/// during 5:00 and off at 5:01.
	/// </summary>
	public const string SchRule4 = "The end minute is included. A schedule that ends at 5:00 PM is still on during 5:00, and off at 5:01.";
	public const string SchRule5 = "A range like 9:30 PM through 6:00 AM runs past midnight. Each window belongs to the day it starts on.";
	public const string SchRule6 = "Each schedule keeps its own time zone by name, so its hours hold steady through daylight time.";
	/// <summary>
	/// Locked schedules and locked hours are told apart here. A locked schedule holds only itself,
	/// while locked hours hold every setting and live on the Commitment page.
	/// </summary>
	public const string SchRule7 = "A schedule that can't be changed while it runs can't be edited or removed until it ends. Locked hours, which hold every setting, are on the Commitment page.";

	// ---- Shared controls ----
	public const string SaveSaving = "Saving…";
	public const string SaveSaved = "Saved";
	public const string SaveNotSaved = "Not saved";
	public const string ToggleOn = "On";
	public const string ToggleOff = "Off";
	public const string SliderRecommended = "Recommended";
	public const string SliderLenient = "Lenient";
	public const string SliderStrict = "Strict";
	public const string ConfirmOk = "OK";
	/// <summary>
	/// These shared words duplicate many page-specific constants, such as Cancel, Close,
	/// SliderRecommended and SensitivityRecommended. Each is held separately.
	/// </summary>
	public const string ConfirmCancel = "Cancel";

	// ---- The navigation and the unlock session ----
	public const string NavYouthArmed = "Armed";
	public const string ServiceBarBody = "The Control Panel can't reach the service, so settings can't be shown or changed. Protection is unchanged, and local safeguards are still running. This window reconnects on its own.";
	public const string ServiceBarRetry = "Try again";
	/// <summary>
	/// The bar's retry button leads to this text when the service still does not answer. It repeats
	/// the promise in ServiceBarBody that the window keeps trying on its own.
	/// </summary>
	public const string ServiceStillDown = "Still not running. TalbeRia keeps trying on its own.";
	public const string LockUnknownTitle = "Lock state unknown";
	public const string LockUnknownSub = "Waiting for the service";
	public const string LockTier0Title = "Tier 0 · No lock";
	public const string LockTier0Sub = "Changes apply at once";
	public const string LockFrozenSubOpen = "Settings are frozen";
	public const string LockReadySub = "Activate";
	public const string LockLockedSub = "Unlock settings";
	public const string LockLockedYouthSub = "Youth edits unlocked";
	/// <summary>
	/// The lock subtitles name the next action in each state: Activate when ready, Unlock settings
	/// when locked. LockLockedYouthSub reports a Youth-only unlock instead.
	/// </summary>
	public const string ShellVersionTip = "Updates and release channel";

	public const string LockWordFrozen = "Frozen";
	public const string LockWordUnlocked = "Unlocked";
	public const string LockWordWaiting = "Unlock requested";
	public const string LockWordReady = "Unlock ready";
	public const string LockWordLocked = "Locked";
	/// <summary>
	/// The lock words name the five main states of the settings lock. LockYouthUnlockedTitle covers
	/// the Youth-only unlock as its own title.
	/// </summary>
	public const string LockYouthUnlockedTitle = "Youth unlocked";

	// ---- Shields ----
	public const string ShieldsTitle = "Shields";
	public const string ShieldsSubtitleTier0 = "Tier 0: every change applies at once.";
	public const string ShieldsSubtitleSession = "Settings are unlocked. Every change applies at once.";
	public const string ShieldsSubtitleLockLead = "A lock marks a change that lowers protection. ";
	public const string ShieldsSubtitleFrozen = "Those changes are refused until the freeze ends. Raising protection still applies at once.";
	public const string ShieldsSubtitleWaiting = "Your unlock request is waiting. Those changes open after you activate. Raising protection applies at once.";
	/// <summary>
	/// The Shields subtitle comes in forms for Tier 0, a session, frozen, waiting and ready.
	/// ShieldsSubtitleLockLead ends in a space so one of the later forms can follow it.
	/// </summary>
	public const string ShieldsSubtitleReady = "Your wait is over: choose Activate to open them. Raising protection applies at once.";
	public const string ShieldsFirstTitle = "These are the choices you made in setup";
	public const string ShieldsFirstBody = "Try them for a few days, then tune them here.";
	public const string ShieldsSectionSexual = "Sexual content";
	public const string ShieldsSectionDistraction = "Distraction";
	public const string ShieldsSectionYouth = "Youth";
	public const string ShieldsSectionExtra = "Extra boundaries";
	public const string ShieldsNeedPassword = "your master password";
	public const string ShieldsBadgeFrozen = "Frozen";
	public const string ShieldsTipClose = "Close";
	public const string ShieldsBadgeAlwaysOn = "Always on";
	public const string ShieldsFreezeByUlysses = "A Ulysses Contract is sealed";
	public const string ShieldsFreezeByLockedHours = "Locked hours are on";
	public const string ShieldsPornTitle = "Pornography Shield";
	public const string ShieldsPornDesc = "Closes explicit sexual content at once, in every browser and app.";
	public const string ShieldsPornAlwaysTip = "The Pornography Shield cannot be turned off.";
	public const string ShieldsEarlyIntentTitle = "Early Intent Shield";
	public const string ShieldsEarlyIntentDesc = "Closes a page heading toward sexual content, before it turns explicit.";
	public const string ShieldsEarlyIntentGone = "Pages heading toward sexually suggestive content will stay open. The Pornography Shield stays on.";
	public const string ShieldsEarlyIntentOff = "Off. The Pornography Shield stays on.";
	public const string ShieldsEarlyIntentOffLabel = "Turn off the Early Intent Shield";
	public const string ShieldsEarlyIntentOffConfirm = "Turn off the Early Intent Shield?";
	public const string ShieldsTurnOff = "Turn off";
	public const string ShieldsKeepOn = "Keep it on";
	public const string ShieldsBadgeToTurnOff = "To turn off";
	public const string ShieldsSensitivity = "Sensitivity";
	public const string ShieldsBadgeToLoosen = "To loosen";
	public const string ShieldsNameEarlyIntent = "Early Intent Shield";
	public const string ShieldsNameDistraction = "Distraction Shield";
	public const string ShieldsBadgeToTurnOn = "To turn on";
	/// <summary>
	/// Repeats close at once for 30 minutes, a separate limit from the grace period's own 5-second
	/// floor and its 3-minute regrowth in ShieldsGracePeriodHelp.
	/// </summary>
	public const string ShieldsEarlyIntentGraceHelp = "Time to scroll past a suggestive ad. Repeats close at once for 30 minutes.";
	public const string ShieldsEarlyIntentGraceLabel = "Turn on the grace period for the Early Intent Shield";
	public const string ShieldsEarlyIntentGraceConsequence = "A suggestive page can stay open a few seconds before it closes.";
	public const string ShieldsEarlyIntentGraceName = "Grace period for the Early Intent Shield";
	public const string ShieldsDistractionTitle = "Distraction Shield";
	public const string ShieldsDistractionDesc = "Closes distracting pages after a grace period. It runs one way at a time.";
	public const string ShieldsWayGroupName = "Distraction Shield way";
	public const string ShieldsMainTitle = "Keep me productive";
	public const string ShieldsCategoriesTitle = "Categories";
	public const string ShieldsWayOff = "Off";
	public const string ShieldsWayMainLine = "Closes pages that are only for fun. Work, study and everyday tasks stay open.";
	public const string ShieldsWayCategoriesLine = "Closes every page of the kinds you turn on, for work or for fun.";
	public const string ShieldsWayOffLine = "Off. Distracting pages stay open. Your platform blocks still apply.";
	public const string ShieldsBadgeToSwitchOrTurnOff = "To switch or turn off";
	public const string ShieldsCategoriesNone = "Turn on at least one kind. Until then, nothing closes.";
	/// <summary>
	/// Switching to categories waits until one category is on. Until then Keep me productive stays
	/// on, so the shield is never left with nothing to close.
	/// </summary>
	public const string ShieldsCategoriesPendingNote = "Turn a category on to switch. Keep me productive stays on until then.";
	public const string ShieldsBadgeToTurnOneOff = "To turn one off";
	public const string ShieldsNewsHelp = "Headlines and live coverage, like CNN and BBC News.";
	public const string ShieldsShoppingHelp = "Stores, deals and carts, like Amazon and eBay.";
	public const string ShieldsFinanceHelp = "Markets, trading and crypto. Banking and bills stay open.";
	public const string ShieldsVideoHelp = "Streaming and video feeds, like YouTube and Netflix. Video calls stay open.";
	public const string ShieldsForumsHelp = "Boards and threads, like Reddit and Quora.";
	public const string ShieldsGamingHelp = "Games, launchers and game streams, like Steam and Roblox.";
	public const string ShieldsSocialHelp = "Feeds and profiles, like Facebook, Instagram, X and TikTok.";
	public const string ShieldsDistractionOffLabel = "Turn off the Distraction Shield";
	public const string ShieldsDistractionOffConfirm = "Turn off the Distraction Shield?";
	public const string ShieldsDistractionGone = "Distracting pages will stay open. Your platform blocks stay on.";
	public const string ShieldsSwapToCategoriesLabel = "Switch to categories";
	public const string ShieldsSwapToCategoriesConfirm = "Switch to categories?";
	public const string ShieldsSwapToCategoriesLine = "Categories close every page of the kinds you turn on, like News or Video, for work or for fun.";
	public const string ShieldsSwapToMainLabel = "Switch to Keep me productive";
	public const string ShieldsSwapToMainConfirm = "Switch to Keep me productive?";
	public const string ShieldsSwapToMainLine = "Keep me productive closes pages that are only for fun. Work, study and everyday tasks stay open.";
	public const string ShieldsSwitch = "Switch";
	public const string ShieldsKeepCategories = "Keep my categories";
	public const string ShieldsGracePeriod = "Grace period";
	/// <summary>
	/// ShieldsGracePeriodHelp and YouthGraceHelp hold identical text, including the 5-second floor
	/// and one step back for every 3 minutes without a countdown. They must be edited together.
	/// </summary>
	public const string ShieldsGracePeriodHelp = "How long the shield counts down before the page closes. Leave in time and nothing closes. Each countdown makes the next one shorter, down to 5 seconds. It grows back a step for every 3 minutes without one.";
	public const string ShieldsGracePeriodUnit = "seconds";
	public const string ShieldsGracePeriodName = "Grace period in seconds";
	public const string ShieldsBadgeToLengthen = "To lengthen";
	public const string ShieldsGracePeriodConsequence = "A distracting page stays open longer before it closes.";
	public const string ShieldsAboutHeader = "About your work";
	public const string ShieldsAboutCta = "Tell TalbeRia about your work";
	public const string ShieldsAboutCtaHelp = "Add a few keywords, like your job and the apps you use, so pages for your work stay open.";
	public const string ShieldsAboutHelp = "Short keywords, one at a time: your job, a subject, an app or a site.";
	public const string ShieldsAboutListTitle = "Your list";
	public const string ShieldsAboutEmptyTitle = "Nothing on your list yet";
	public const string ShieldsAboutEmptyBody = "Add a keyword below, or start from your kind of work. Your items show here.";
	public const string ShieldsAboutNewLabel = "Add an item";
	public const string ShieldsAboutNewPlaceholder = "For example: Visual Studio";
	public const string ShieldsAboutAdd = "Add";
	public const string ShieldsAboutChecking = "Checking…";
	public const string ShieldsAboutSuggestUse = "Use it";
	public const string ShieldsAboutSuggestKeep = "Keep mine";
	public const string ShieldsAboutSuggestKeepOver = "Yours is over 40 characters, so it cannot be kept.";
	public const string ShieldsAboutTooLong = "An item can be up to 40 characters. Shorten it and add it again.";
	/// <summary>
	/// The About list limits are written as words: 40 characters per item here and in
	/// ShieldsAboutSuggestKeepOver, and 7 items in ShieldsAboutFull.
	/// </summary>
	public const string ShieldsAboutFull = "You can add up to 7. Remove one to add another.";
	public const string ShieldsAboutRemove = "Remove";
	public const string ShieldsAboutBroadTag = "Too broad";
	public const string ShieldsAboutBroadReason = "A browser shows everything, so this would allow too much. Name the tool or site instead.";
	public const string ShieldsAboutLeisureTag = "Pass-time site";
	public const string ShieldsAboutLeisureReason = "People go here to pass time, so allowing it can keep distractions open. Keep it only if it is part of your work.";
	public const string ShieldsAboutNotAllowed = "That is not a keyword about your work. Use a job title, a tool or a site.";
	/// <summary>
	/// The refusals for a broad term, a pass-time site, a non-keyword and a time rule each end by
	/// telling the user what to write instead. The time rule matches YouthAllowedDesc, since
	/// checking looks at the screen, not the clock.
	/// </summary>
	public const string ShieldsAboutTimeRefused = "TalbeRia checks what is on screen, not the clock. Use a keyword.";
	public const string ShieldsAboutDuplicate = "That item is already on the list.";
	public const string ShieldsAboutPresetsLabel = "Or start from your kind of work";
	public const string ShieldsAboutPresetDeveloper = "Software developer";
	public const string ShieldsAboutPresetConstruction = "Construction";
	public const string ShieldsAboutPresetScientist = "Scientist";
	public const string ShieldsAboutPresetStudent = "Student";
	public const string ShieldsAboutPresetDesigner = "Designer";
	public const string ShieldsAboutPresetHealthcare = "Healthcare";
	public const string ShieldsAboutPresetNothing = "Everything in that set is already on your list.";
	public const string ShieldsBadgeToAdd = "To add";
	public const string ShieldsAboutFailed = "Your list was not saved. Nothing was changed.";
	public const string ShieldsAboutAddConsequence = "Pages about this will stay open while Keep me productive is on.";
	public const string ShieldsYouthTitle = "Youth Shields";
	public const string ShieldsYouthDesc = "For a child's account. You write what they should be doing; anything else closes.";
	public const string ShieldsYouthOpen = "Open Youth";
	public const string ShieldsYouthSee = "See Youth";
	public const string ShieldsYouthSetUp = "Set up Youth";
	public const string ShieldsYouthNoneTier0 = "No profile is armed. Youth profiles need Tier 1 or higher.";
	public const string ShieldsYouthNone = "No profile is armed.";
	public const string ShieldsCoolOffTitle = "Cool Off";
	public const string ShieldsCoolOffDesc = "Blocks a site or app for a while after repeated Pornography or Early Intent closes on it.";
	public const string ShieldsCoolOffPartAfter = "After";
	public const string ShieldsCoolOffPartWithin = "closes within";
	public const string ShieldsCoolOffPartBlock = "minutes, block that site or app for";
	/// <summary>
	/// The four parts read as one sentence once a number stands after each of the first three. With
	/// 3, 10 and 30 they read: After 3 closes within 10 minutes, block that site or app for 30
	/// minutes.
	/// </summary>
	public const string ShieldsCoolOffPartEnd = "minutes.";
	public const string ShieldsCoolOffGone = "Repeated closes on one site or app will no longer block it. A block already running still finishes.";
	public const string ShieldsCoolOffOffLabel = "Turn off Cool Off";
	public const string ShieldsCoolOffOffConfirm = "Turn off Cool Off?";
	public const string ShieldsCoolOffLoosenConsequence = "Cool Off will start later or end sooner than it does now.";
	public const string ShieldsSafeRevealTitle = "Safe Reveal";
	public const string ShieldsSafeRevealDesc = "Covers each new page and reveals it once it's been checked.";
	public const string ShieldsSafeRevealOff = "Off. When on, each new page stays behind frosted glass until it's been checked.";
	public const string ShieldsSafeRevealGone = "New pages will show at once, before they're checked.";
	public const string ShieldsSafeRevealOffLabel = "Turn off Safe Reveal";
	public const string ShieldsSafeRevealOffConfirm = "Turn off Safe Reveal?";
	public const string ShieldsCoolOffCountName = "Closes before a block";
	public const string ShieldsCoolOffWindowName = "Minutes the closes must fall within";
	/// <summary>
	/// The three names label the three numbers in the Cool Off sentence, one per input: the count,
	/// the window in minutes, and the block length in minutes.
	/// </summary>
	public const string ShieldsCoolOffBlockName = "Minutes the block lasts";
	public const string ShieldsPlatformsTitle = "Platform blocks";
	public const string ShieldsPlatformsDesc = "Closes each ticked app or site the moment it opens, with no grace period.";
	public const string ShieldsBadgeToUntick = "To untick";
	public const string ShieldsSectionExceptions = "Exceptions";
	public const string ShieldsExcludedTitle = "Excluded apps";
	public const string ShieldsExcludedDesc = "Apps on this list are never checked or filtered. Nothing in them is covered or closed.";
	public const string ShieldsExcludedNote = "For apps with no way into other content, like banking apps and password managers. Browsers and apps like YouTube or TikTok can't be added.";
	public const string ShieldsExcludedYouth = "Youth accounts are checked in every app, whatever this list holds.";
	public const string ShieldsExcludedEmpty = "No apps are excluded.";
	public const string ShieldsExcludedAdd = "Add an app";
	/// <summary>
	/// The 50-app limit is written only as words. The Excluded refusals below cover browsers,
	/// platform apps, unsigned apps, per-user installs and apps that run outside code.
	/// </summary>
	public const string ShieldsExcludedFull = "You can exclude up to 50 apps.";
	public const string ShieldsExcludedRemove = "Remove";
	public const string ShieldsExcludedPickTitle = "Exclude an app";
	public const string ShieldsExcludedPickSearch = "Search apps";
	public const string ShieldsExcludedPickBrowse = "Browse…";
	public const string ShieldsExcludedBrowserTag = "Browser";
	public const string ShieldsExcludedBrowser = "Browsers can't be excluded.";
	public const string ShieldsExcludedPlatformTag = "Platform";
	public const string ShieldsExcludedPlatformRefused = "Apps like YouTube or TikTok can't be excluded.";
	public const string ShieldsExcludedAlreadyTag = "Excluded";
	public const string ShieldsExcludedUnsigned = "This app isn't signed by its developer, so it can't be excluded.";
	public const string ShieldsExcludedSuggested = "Suggested";
	public const string ShieldsExcludedAllApps = "All apps";
	public const string ShieldsExcludedUserInstalled = "This app is installed only for your account, so it can't be excluded.";
	public const string ShieldsExcludedOpenToCode = "This app can run code that isn't its own, so it can't be excluded.";
	public const string ShieldsExcludedConfirmButton = "Exclude";
	public const string ShieldsExcludedChanged = "This app changed since it was added, so it's checked again. Remove it and add it again to exclude it.";
	public const string ShieldsExcludedNowBrowser = "This app is now a browser, so it's checked again.";
	public const string ShieldsExcludedDuplicate = "This app is already excluded.";
	/// <summary>
	/// These texts cover an app whose state changed after it was excluded: it changed, it became a
	/// browser, it is a duplicate, or it is no longer installed as picked. Each tells whether it is
	/// checked again.
	/// </summary>
	public const string ShieldsExcludedNotFound = "That app isn't installed as it was picked. Pick it again.";

	// ---- Sign-in, both in the page and in the setup wizard ----
	public const string SignInPlansUrl = "https://vendor.example/buy";
	public const string AccountPageUrl = "https://vendor.example/account";
	public const string SignInTitle = "Sign in";
	public const string SignInBody = "Enter the email you bought TalbeRia with, or the email your beta or free access was sent to.";
	public const string SignInEmailLabel = "Email";
	public const string SignInSend = "Send";
	public const string SignInUsePairing = "Use a pairing code";
	public const string SignInSeePlans = "See plans";
	public const string SignInPairingLabel = "Pairing code";
	public const string SignInPairingHelp = "Get one from Add a device on the Account page of a device that's already signed in.";
	public const string SignInUseEmail = "Use my email instead";
	public const string SignInErrInvalidEmail = "Enter a full email address.";
	public const string SignInErrRateLimited = "Too many requests. Try again in a few minutes.";
	public const string SignInErrOffline = "Can't reach TalbeRia. Check the internet connection and try again.";
	public const string SignInErrPairingInvalid = "That pairing code isn't right or has expired. Make a new one on your other device.";
	public const string SignInErrPairingAttemptsUsed = "Too many wrong pairing codes. Make a new one on your other device.";
	public const string SignInErrTermsNeeded = "Your account hasn't agreed to the Terms yet. Choose Use my email instead to sign in with your email this time.";
	public const string SignInErrSignedInElsewhere = "This device is signed in to another account. Sign out there first.";
	/// <summary>
	/// The sign-in errors each give the user a next step. The pairing errors both point to making a
	/// new code on the other device.
	/// </summary>
	public const string SignInErrDeviceProtected = "This device is protected, so it can only sign in to the account it was set up with.";
	public const string CheckEmailTitle = "Check your email";
	public const string CheckEmailHowLead = "Tap ";
	public const string CheckEmailHowBold = "Approve";
	/// <summary>
	/// Lead, bold part and tail read as one sentence: Tap, then Approve in bold, then the tail. The
	/// lead ends in a space and the tail starts with one, so the bold word needs neither.
	/// </summary>
	public const string CheckEmailHowTail = " in the email if it shows these same two words. Or type the 6-digit code from the email.";
	public const string CheckEmailCodeName = "6-digit code";
	public const string CheckEmailWaiting = "Waiting for approval…";
	public const string CheckEmailSendAgain = "Send again";
	public const string CheckEmailDifferent = "Use a different email";
	public const string CheckEmailNoEmail = "No email? Check spam or junk, and make sure it's the email you bought with. The email can take a minute.";
	public const string CheckEmailUseIt = "Use it";
	public const string CheckEmailErrAttemptsUsed = "Too many wrong codes. Send a new email.";
	public const string CheckEmailErrExpired = "This request expired. Send a new email.";
	public const string CheckEmailErrDenied = "The request was turned down from the email. Send a new email if that was a mistake.";
	public const string SignInCodeWrongShort = "That code isn't right.";
	public const string SignInNoAccount = "Check the email you bought with, or see the plans at vendor.example/buy.";

	// ---- Devices on your account ----
	public const string DevicesNotRemovable = "That device can't be removed yet. A device can be removed once it has not been seen for 7 days, or 30 days when protected.";
	/// <summary>
	/// DevicesNotRemovable, just above, writes 7 and 30 days as words with no link to
	/// InviteLinkDays. PlanFullTitle and PlanFullWaiting cover adding a device to a full plan.
	/// </summary>
	public const string PlanFullTitle = "Your plan is full";
	public const string PlanFullWaiting = "Waiting for a free place…";
	public const string AccountTitle = "Account";
	public const string AccountManageAccount = "Manage account";
	public const string AccountManageAccountHelp = "Your plan, devices and settings. You'll sign in with your email there.";
	public const string AccountAddDevice = "Add a device";
	public const string AccountSignOut = "Sign out of this PC";
	/// <summary>
	/// While the PC is protected, signing out is off. SignInErrDeviceProtected is the matching rule
	/// at sign-in.
	/// </summary>
	public const string AccountSignOutOff = "Signing out is off while this PC is protected.";
	public const string DevicesTitle = "Devices";
	public const string DevicesThisPc = "This PC";
	public const string DevicesProtected = "Protected";
	public const string DevicesRename = "Rename";
	public const string DevicesSave = "Save";
	public const string DevicesRemove = "Remove";
	/// <summary>
	/// Removing a device tells its partner, in line with PartnerRemoved, which says a removed
	/// partner is told by email.
	/// </summary>
	public const string DevicesRemovePartner = "Its partner will be told.";
	public const string DevicesOffline = "Can't load your devices right now.";
	public const string DevicesTryAgain = "Try again";
	public const string AddDeviceTitle = "Add a device";
	/// <summary>
	/// Lead, bold part and tail read "On the new device, open TalbeRia, choose Use a pairing code,
	/// and type:", and the pairing code follows the colon. The lead ends in a space and the tail
	/// starts with its comma, so the bold part needs neither.
	/// </summary>
	public const string AddDeviceBodyLead = "On the new device, open TalbeRia, choose ";
	public const string AddDeviceBodyBold = "Use a pairing code";
	public const string AddDeviceBodyTail = ", and type:";
	/// <summary>
	/// The pairing code works once, for 5 minutes. AddDeviceExpired and AddDeviceMakeNew are the
	/// texts for after that time.
	/// </summary>
	public const string AddDeviceOnce = "This code works once, for 5 minutes.";
	public const string AddDeviceDone = "Done";
	public const string AddDeviceExpired = "This code expired.";
	public const string AddDeviceMakeNew = "Make a new code";

	// ---- Settings file ----
	public const string SettingsFileTitle = "Settings file";
	/// <summary>
	/// The file never holds the tier, lock, partner or Youth settings, so importing can't change
	/// them. SettingsFileRefused names three reasons a file is turned down.
	/// </summary>
	public const string SettingsFileBody = "Save your shields, schedules, allowed sites and apps, and preferences to a file, or load them from one. Your tier, lock, partner and Youth settings are never in the file.";
	public const string SettingsFileExport = "Export settings…";
	public const string SettingsFileImport = "Import settings…";
	public const string SettingsFileSaved = "Settings saved.";
	/// <summary>
	/// The extension begins with its dot, the form a file dialog filter or a path ending uses.
	/// Adding another dot would double it.
	/// </summary>
	public const string SettingsFileExtension = ".agsettings";
	public const string SettingsFileRefused = "This file can't be imported. It is damaged, from a newer version of TalbeRia, or not a settings file.";

	// ---- Account ----
	public const string SubscriptionTitle = "Account";
	public const string SubscriptionSubtitle = "Your account and the devices on it.";
	public const string SubscriptionBrowserTip = "Opens in your browser";
	public const string SubscriptionUpdatesDesc = "An update never changes your settings or your commitment.";
	public const string SubscriptionInstalledLabel = "Installed version";
	public const string SubscriptionVersionUnknown = "Unavailable";
	public const string SubscriptionCheckingTitle = "Checking for updates…";
	public const string SubscriptionCheckFailedTitle = "Couldn't check for updates. Try again later.";
	public const string SubscriptionCheckFailedBody = "Protection is unchanged. TalbeRia also checks by itself.";
	public const string SubscriptionUpToDateTitle = "TalbeRia is up to date";
	public const string SubscriptionUpToDateBodyNoTime = "TalbeRia also checks by itself.";
	public const string SubscriptionDownloadingBody = "Your shields stay up while it downloads.";
	/// <summary>
	/// This says the window closes and reopens by itself during install. SubscriptionInstallingBody
	/// and SubscriptionReadyNote are the later and earlier states of the same install.
	/// </summary>
	public const string SubscriptionReadyBody = "Installing takes a minute or two. This window closes and opens again by itself.";
	public const string SubscriptionInstallNow = "Install now";
	public const string SubscriptionReadyNote = "Your shields stay up until you do.";
	public const string SubscriptionVerifyingTitle = "Checking the download…";
	public const string SubscriptionVerifyingBody = "TalbeRia makes sure it is the signed release before it installs it. Your shields stay up.";
	public const string SubscriptionInstallingBody = "TalbeRia will close and reopen in a moment.";
	public const string SubscriptionFailedTitle = "The update did not finish";
	public const string SubscriptionManualLead = "This update must be downloaded from vendor.example.";
	/// <summary>
	/// The manual path is written as Lead and body pairs for unlock, prepare, download and run.
	/// SubscriptionManualStepDownload gives the download place as text, beside
	/// SubscriptionDownloadUrl.
	/// </summary>
	public const string SubscriptionManualWhy = "Our installers are not signed yet, so TalbeRia can't install this one for you. Until they are, an update takes these steps:";
	public const string SubscriptionManualStepUnlockLead = "Unlock settings first.";
	public const string SubscriptionManualStepPrepareLead = "Press Install a downloaded update.";
	public const string SubscriptionManualStepDownloadLead = "Download the installer";
	public const string SubscriptionManualStepDownload = "from vendor.example/download.";
	public const string SubscriptionManualStepRunLead = "Run it.";
	public const string SubscriptionManualStepRun = "Your settings, your schedules and your commitment are kept.";
	public const string SubscriptionManualStepRunCloses = "Setup closes this window, and the update carries on.";

	/// <summary>
	/// This is a lowercase fragment used when no freeze end time is known, so it reads in place of
	/// a time inside a sentence.
	/// </summary>
	public const string SubscriptionFreezeEndsUnknown = "it ends";
	/// <summary>
	/// Like UpgradePrepared, this names the 10-minute window and adds that the window works once,
	/// only with the official installer, and needs a connection to check it.
	/// </summary>
	public const string SubscriptionManualLocked = "Install a downloaded update keeps one update ready for 10 minutes. It works once, only with the installer from vendor.example, and the PC needs an internet connection to check it. If the installer says to unlock first, come back here and press it again.";
	public const string SubscriptionManualTier0 = "At Tier 0 there is nothing to unlock: download it and run it.";
	public const string SubscriptionManualUnlock = "Unlock settings";
	public const string SubscriptionManualInstall = "Install a downloaded update";
	public const string UpgradePrepared = "Ready. Run the installer you downloaded within 10 minutes. Setup closes this window, and that is fine.";
	public const string UpgradePrepareFailed = "The update is not ready.";
	public const string SubscriptionManualRequest = "Request unlock";
	public const string SubscriptionManualSeeWait = "See the wait";
	public const string SubscriptionManualActivate = "Activate";
	public const string SubscriptionDownloadUrl = "https://vendor.example/download";
	public const string SubscriptionManualDownload = "Open the download page";
	public const string SubscriptionNeedPassword = "your master password";

	// ---- Unlock sessions, pickers, and the unlock chooser ----
	public const string UnlockSessionTitle = "Settings are unlocked";
	public const string UnlockSessionBody = "Protected changes are open until the time runs out or you close this window.";
	public const string UnlockSessionTimeTip = "Time left in this unlock";
	public const string UnlockYouthBarTitle = "Youth edits unlocked";
	public const string UnlockYouthBarBody = "Changes to Youth profiles are open until the time runs out or you close this window. Every other protected setting stays locked.";
	public const string UnlockYouthTimeTip = "Time left for Youth edits";
	public const string UnlockChangeEyebrow = "The change";
	public const string UnlockChangeEyebrowNotChanged = "Not changed";
	public const string UnlockPasswordTitle = "Unlock settings";
	/// <summary>
	/// UnlockPasswordBodyChange and UnlockPasswordBodyPlain differ in whether a pending change is
	/// named. Both promise 15 minutes or until the window closes.
	/// </summary>
	public const string UnlockPasswordBodyChange = "This lowers protection, so it needs your master password. Settings then stay open for 15 minutes, or until you close this window.";
	public const string UnlockBundleTitle = "Save the full bundle";
	public const string UnlockBundleBody = "Enter the master password to save the full bundle. Nothing else is unlocked.";
	public const string UnlockBundleSave = "Save";
	public const string UnlockPasswordBodyPlain = "Enter your master password to open protected settings for 15 minutes, or until you close this window.";
	public const string UnlockAndApply = "Unlock and apply";
	public const string UnlockRequestTitle = "Request an unlock";
	public const string UnlockRequestBody = "This lowers protection, so you ask first and wait.";
	public const string UnlockRequestStep1 = "Request the unlock. Nothing changes yet.";
	/// <summary>
	/// Step 3 opens settings for 15 minutes after Activate. UnlockRequestFootnote adds that
	/// cancelling and asking again starts the full wait over.
	/// </summary>
	public const string UnlockRequestStep3 = "Choose Activate. Protected settings open for 15 minutes, and you make your change then.";
	public const string UnlockRequestFootnote = "You can cancel at any time. A new request starts the full wait again.";
	public const string UnlockRequestGo = "Request unlock";
	public const string UnlockWaitingTitle = "The wait is still running";
	public const string UnlockWaitingFootnote = "Make this change after you activate.";
	public const string UnlockOk = "OK";
	public const string UnlockReadyTitle = "Your wait is over";
	public const string UnlockReadyDialogBody = "Activate opens protected settings for 15 minutes, or until you close this window.";
	public const string UnlockActivateAndApply = "Activate and apply";
	public const string UnlockNotNow = "Not now";
	public const string UnlockPartnerTitle = "Ask your partner for a code";
	public const string UnlockPartnerHave = "I already have a code";
	public const string UnlockCodeLabel = "6-digit code";
	public const string UnlockCodePlaceholder = "000000";
	public const string UnlockCodeIncomplete = "Enter all 6 digits.";
	public const string UnlockPartnerAgain = "Send the code again";
	public const string UnlockYouthTitle = "Unlock Youth edits";
	public const string UnlockYouthLead = "This loosens an armed profile.";
	public const string UnlockYouthWhyTier2 = "At Tier 2 a Youth change needs your master password only. No partner code is needed.";
	/// <summary>
	/// At Tier 2 a Youth change needs only the password, and no delay applies. UnlockYouthWhatOpens
	/// limits the unlock to Youth edits.
	/// </summary>
	public const string UnlockYouthWhyDelay = "A Youth change needs your master password only. It does not wait for the commitment delay.";
	public const string UnlockYouthWhatOpens = "Youth edits then stay open for 15 minutes, or until you close this window. Every other protected setting stays locked.";
	public const string UnlockPasswordEmpty = "Enter your master password.";
	public const string UnlockPasswordWrong = "That master password is not right.";
	public const string UnlockLockoutTitle = "Too many wrong passwords";
	public const string UnlockCancelRequest = "Cancel request";
	public const string UnlockWaitBarTitle = "Unlock requested";
	public const string UnlockWaitTimeTip = "Time left in the wait";
	public const string UnlockReadyBarBody = "Activate to open protected settings for 15 minutes.";
	public const string UnlockFreezeTitleOpen = "Settings are frozen";
	public const string UnlockFreezeTimeTip = "Time left in the freeze";
	public const string UnlockNoticeRequested = "Unlock requested. Nothing has changed yet. Make your change after you activate.";
	public const string UnlockNoticeCancelled = "Unlock request cancelled. Settings stay locked, and a new request starts the full wait again.";
	public const string UnlockNoticeSessionExpired = "15 minutes are up, so settings are locked again.";
	public const string UnlockNoticeYouthExpired = "15 minutes are up, so Youth edits are locked again.";
	public const string UnlockLockHeading = "Enter your master password";
	public const string UnlockLockWhatTier1 = "It opens the Control Panel and unlocks settings for 15 minutes.";
	/// <summary>
	/// At Tier 2 the password opens the panel to view and opens Youth edits. Any other protected
	/// change needs a partner code, the split DashTier2What gives in short.
	/// </summary>
	public const string UnlockLockWhatTier2 = "It opens the Control Panel to view, and opens Youth profile edits for 15 minutes. Any other protected change needs a code from your accountability partner.";
	public const string UnlockLockExtraFrozenOpen = "Your protection is locked, so changes that lower it stay refused after you open it. Your commitment settings can still be changed.";
	public const string UnlockLockExtraReady = "Your unlock request is ready. Activate it after you open the panel.";
	public const string UnlockPasswordLabel = "Master password";
	public const string UnlockLockOpen = "Open Control Panel";
	public const string UnlockLockForgot = "Forgot your password?";
	public const string UnlockLockDownTitle = "TalbeRia is not running";
	public const string UnlockLockDownBody = "The Control Panel can't reach the service, so it can't check your password. Protection is unchanged, and local safeguards are still running. This window reconnects when the service is back.";
	public const string UnlockLockResetHeading = "Set a new master password";
	/// <summary>
	/// After a support reset a new password is set before the panel opens. UnlockLockResetGo does
	/// both in one step, while CmPasswordResetPending shows the same need inside the panel.
	/// </summary>
	public const string UnlockLockResetBody = "Your master password was reset with a support code. Set a new one to open the Control Panel. Your tier, your delay and every lock stay as they are.";
	public const string UnlockNewPasswordLabel = "New master password";
	public const string UnlockNewPasswordAgain = "Type it again";
	public const string UnlockLockResetGo = "Set password and open";

	// ---- Setup ----
	public const string WizardStepWelcome = "Welcome";
	public const string WizardStepLicense = "Sign in";
	public const string WizardStepShields = "Shields";
	public const string WizardStepDistraction = "Distraction";
	public const string WizardStepCommitment = "Commitment";
	public const string WizardStepPartner = "Partner";
	public const string WizardStepDone = "Done";
	public const string WizardStepsName = "Setup steps";
	public const string WizardStepDoneSuffix = "(done)";
	/// <summary>
	/// The rail footer promises that setup resumes where it stopped, and WizardCloseTip repeats
	/// that progress is kept.
	/// </summary>
	public const string WizardRailFoot = "You can close setup and come back. It picks up where you left off.";
	public const string WizardCloseName = "Close setup";
	public const string WizardCloseTip = "Close setup. Your progress is kept.";
	public const string WizardDownTitle = "TalbeRia is not running";
	public const string WizardDownBody = "Setup waits here until the service is back. Your choices so far are kept, and nothing has been changed.";
	public const string WizardBack = "Back";
	public const string WizardNext = "Next";
	public const string WizardNameRule = "Use 1 to 40 letters, numbers, or spaces for the name.";
	/// <summary>
	/// WizardNameRule and WizardMailRule repeat CmNameRule and CmMailRule word for word as separate
	/// constants.
	/// </summary>
	public const string WizardMailRule = "That email address does not look right.";
	public const string WizardWelcomeTitle = "Welcome to TalbeRia";
	public const string WizardWelcomeLead = "Most filters work off a list of bad sites. The internet isn't that simple.";
	public const string WizardWelcomeMission = "You set the line in a clear moment. TalbeRia holds it in the moments that aren't.";
	public const string WizardWelcomeShieldsName = "Shields";
	public const string WizardWelcomeShieldsBody = "Closes what you said you don't want, the moment it's on screen. Every browser, every app.";
	public const string WizardWelcomeCommitName = "Commitment";
	public const string WizardWelcomeCommitBody = "You decide now how hard it is to undo later: a password, a wait, or locked hours. Raising protection always applies at once.";
	public const string WizardWelcomeAccountName = "Accountability";
	public const string WizardWelcomeAccountBody = "Bring in someone you trust. They can hold the key, or simply stay informed.";
	public const string WizardWelcomeUlyssesName = "Ulysses Contract";
	/// <summary>
	/// This retells DashUlyssesWhy in one sentence, and ends with the rule that nothing loosens
	/// early.
	/// </summary>
	public const string WizardWelcomeUlyssesBody = "Ulysses had himself tied to the mast to sail past the sirens. Seal a stretch of time and nothing loosens early.";
	public const string WizardWelcomeReadyTitle = "Are you ready to commit?";
	public const string WizardWelcomeReadyBody = "Next you'll choose your shields and how firmly they're held. You can start gently and raise it any time.";
	public const string WizardWelcomeNext = "Get started";
	public const string WizardShieldsTitle = "Choose your shields";
	public const string WizardShieldsLead = "These are good defaults. Use them for a few days, then tune each one on the Shields page.";
	public const string WizardPornLabel = "Pornography Shield";
	public const string WizardPornHelp = "Closes explicit sexual content the moment it is recognized, in every browser and every app.";
	public const string WizardAlwaysOn = "Always on";
	public const string WizardPornAlwaysTip = "The Pornography Shield cannot be turned off.";
	public const string WizardEarlyIntentLabel = "Early Intent Shield";
	public const string WizardEarlyIntentHelp = "Closes a page that is heading toward sexually suggestive content, before it turns explicit.";
	public const string WizardCoolOffTag = "Recommended";
	public const string WizardCoolOffWhy = "A site or app that keeps getting closed is one that keeps pulling you back. A pause breaks that run, so the next choice is made with a clear head.";
	public const string WizardDistractionTitle = "Choose how to handle distraction";
	public const string WizardDistractionLead = "The Distraction Shield runs one of two ways. Keep me productive closes what is only for fun. Categories close whole kinds of pages. Choose one, or leave it off for now.";
	public const string WizardDistractionSettings = "It warns before it closes, so leaving in time closes nothing. Sensitivity and the grace period start at the recommended settings. Tune them on the Shields page.";
	public const string WizardRedactLabel = "Redact text before sending";
	public const string WizardRedactTag = "Recommended";
	public const string WizardRedactHelp = "Covers numbers, codes, passwords and similar text on this PC before anything is checked. It uses a little more CPU, and it is a best effort: it covers the text Windows manages to read.";
	public const string WizardPrivacyLine = "What's on your screen is checked in memory and never saved. TalbeRia keeps nothing unless you choose to send a report, and nothing is used for training. The record of what closed stays on this PC.";
	public const string WizardYouthLater = "Youth Shields for a child's Windows account are set up after this, on the Youth page.";
	public const string WizardTierTitle = "How firm should this be?";
	public const string WizardTierLead = "Choose how firmly TalbeRia holds its own settings. You can raise this any time. Raising it never needs an unlock.";
	public const string WizardTierName = "Commitment tier";
	public const string WizardTier0Tag = "Recommended to start";
	public const string WizardHowTitle = "How do you want to stay committed?";
	/// <summary>
	/// WizardHowTitleKey is the shorter question for a setup where the partner's code already
	/// replaces a wait, so only locked hours are offered.
	/// </summary>
	public const string WizardHowTitleKey = "Add locked hours?";
	public const string WizardHowWaitTitle = "A wait";
	public const string WizardHowWaitBody = "Every change that lowers protection waits first. Good when urges can come at any time.";
	public const string WizardHowLockedTitle = "Locked hours";
	public const string WizardHowLockedBody = "Nothing can be loosened at set times. Good when you know the risky hours.";
	public const string WizardHowNone = "Not now";
	public const string WizardHowName = "How you stay committed";
	/// <summary>
	/// Starting at Tier 0 is recommended here, in line with WizardTier0Tag and DashFirstDescTier0.
	/// </summary>
	public const string WizardTier0Note = "A good way in: start at Tier 0, learn how the shields feel, then raise your tier on the Commitment page.";
	public const string WizardPasswordKeptTitle = "Your master password is kept";
	public const string WizardPasswordKeptChange = "To change it, use the Commitment page after setup.";
	public const string WizardPasswordHeading = "Create your master password";
	public const string WizardPasswordWhatTier2 = "It opens the Control Panel. Lowering protection will also need a code from your partner, who you name on the next step.";
	public const string WizardPasswordLabel = "Master password";
	public const string WizardPasswordDesc = "At least 4 characters. Pick one you will remember: TalbeRia can't show it to you later.";
	public const string WizardPasswordAgain = "Type it again";
	public const string WizardPasswordTooShort = "Use at least 4 characters.";
	public const string WizardPasswordMismatch = "The two passwords don't match. Type it again.";
	public const string WizardContactsTitleTier2 = "Who holds the key?";
	public const string WizardContactsLeadTier2 = "Name your accountability partner: someone you trust, who will ask why when you want to loosen something.";
	public const string WizardPartnerNameLabel = "Partner's first name";
	public const string WizardPartnerEmailLabel = "Partner's email";
	public const string WizardPartnerEmailPlaceholder = "partner@example.com";
	/// <summary>
	/// The wizard's partner list is longer than CmPartnerEmailDesc. It adds the reset code and that
	/// screen content is never sent.
	/// </summary>
	public const string WizardPartnerEmailDesc = "When setup finishes they get an email asking them to confirm, and Tier 2 starts once they do. After that: a code each time you ask to unlock, the reset code if you forget your master password, your settings after each unlock session, and an alert if TalbeRia is tampered with or this PC goes quiet. Never what was on screen.";
	public const string WizardDisplayNameLabel = "Your display name";
	public const string WizardDisplayNameDescTier2 = "How your partner sees you in those emails.";
	public const string WizardDoneTitle = "Your shields are ready";
	/// <summary>
	/// The wizard promises that nothing is saved until the Dashboard opens, so the Done step holds
	/// the choices without applying them.
	/// </summary>
	public const string WizardDoneLead = "Here is what you chose. Nothing is saved until you open the Dashboard, and all of it can be changed later.";
	public const string WizardSumLicense = "Account";
	public const string WizardSumSignedIn = "Signed in";
	public const string WizardSumSignedOut = "Not signed in";
	public const string WizardSumSignedOutNote = "Sign in on the Account page to turn on visual review.";
	public const string WizardSumShields = "Shields";
	public const string WizardSumDistraction = "Distraction";
	public const string WizardSumDistractionMain = "Keep me productive";
	public const string WizardSumDistractionOff = "Off";
	public const string WizardSumAboutNone = "Nothing in About your work yet. Add to it on the Shields page.";
	public const string WizardSumCoolOff = "Cool Off";
	public const string WizardSumCoolOffOn = "On";
	public const string WizardSumCoolOffOff = "Off";
	public const string WizardSumCoolOffOffNote = "Turn it on any time on the Shields page.";
	public const string WizardSumSafeReveal = "Safe Reveal";
	public const string WizardSumSafeRevealOn = "On";
	public const string WizardSumSafeRevealOff = "Off";
	public const string WizardSumSafeRevealOnNote = "Each new page stays behind frosted glass until it's been checked.";
	public const string WizardSumSafeRevealOffNote = "Turn it on any time on the Shields page.";
	public const string WizardSumRedacted = "Text is redacted before sending.";
	public const string WizardSumNotRedacted = "Text is not redacted before sending. You can turn that on in Preferences.";
	public const string WizardSumCommitment = "Commitment";
	public const string WizardSumPartner = "Partner";
	public const string WizardSumRecovery = "Recovery email";
	public const string WizardDoneNext = "Protection starts with Windows from now on.";
	public const string WizardDoneOpen = "Open Dashboard";
	public const string WizardChoicesFailed = "Your shield choices were not applied.";
	public const string WizardMonitoringFailed = "Monitoring did not turn on.";
	/// <summary>
	/// The three setup failures name what did not happen: choices not applied, monitoring not on,
	/// setup not finished.
	/// </summary>
	public const string WizardNotFinished = "Setup did not finish.";

	// ---- Youth profiles ----
	public const string YouthSubtitleBase = "A guardrail for a child's Windows account, written in your own words.";
	public const string YouthSubtitleYouthSession = "Youth edits unlocked: every change on this page applies at once. Other protected settings stay locked.";
	public const string YouthSubtitleSession = "Settings are unlocked, so every change applies at once.";
	public const string YouthSubtitleLockLead = "A lock marks a change that loosens an armed profile.";
	public const string YouthSubtitleTier2 = "It needs your master password. Your partner's code is not needed for Youth.";
	public const string YouthSubtitleDelay = "It needs your master password, with no wait.";
	public const string YouthSubtitleTier1 = "It needs your master password.";
	/// <summary>
	/// The Youth subtitle is built from parts. YouthSubtitleLockLead is followed by one of the Tier
	/// 2, Delay or Tier 1 forms, with YouthSubtitleDrafts for drafts.
	/// </summary>
	public const string YouthSubtitleDrafts = "Drafts are free to edit.";
	public const string YouthFirstTitle = "Youth comes after setup";
	public const string YouthFirstBody = "It helps to use the shields on your own account for a few days first, so you know what a close looks like before a child sees one.";
	/// <summary>
	/// The armed bar lists three effects: Youth Shields replace the Distraction Shield, the safety
	/// floor is on, and the PC is tamper locked.
	/// </summary>
	public const string YouthArmedBarBody = "Youth Shields are running for that account, in place of the Distraction Shield. The safety floor is on, and this PC is tamper locked.";
	public const string YouthDownTitle = "Waiting for the service";
	public const string YouthDownBody = "Your Youth profiles appear here as soon as TalbeRia answers. Nothing about them has changed.";
	public const string YouthCountOne = "1 profile";
	public const string YouthCountNoneArmed = "none armed";
	public const string YouthBrowserNote = "Works best in Chrome and Edge. Other browsers may close more videos by mistake.";
	public const string YouthNew = "New profile";
	public const string YouthEmptyTitle = "No Youth profiles yet";
	public const string YouthEmptyBody = "A profile covers a child's Windows account. You describe what the account is for, and anything that does not fit gets closed.";
	public const string YouthChangeFailed = "That Youth change did not apply.";
	public const string YouthLockTip = "This loosens an armed profile, so it needs your master password.";
	public const string YouthLockTipTier2 = "No partner code is needed for Youth.";
	public const string YouthGateTitle = "Youth profiles need Tier 1 or higher";
	/// <summary>
	/// A Youth profile needs Tier 1 because at Tier 0 a child could open the page and switch it
	/// off. ReasonArming and ShieldsYouthNoneTier0 state the same gate.
	/// </summary>
	public const string YouthGateDesc = "A Youth profile is only as strong as the lock on this Control Panel. At Tier 0 there is no password, so a child could open this page and switch the profile off.";
	public const string YouthGateStep1 = "On the Commitment page, set a master password (Tier 1) or add an accountability partner (Tier 2).";
	public const string YouthGateStep2 = "Come back here and create a profile for the child's Windows account.";
	public const string YouthGateStep3 = "Describe what the account is for, check the wording, and arm it.";
	public const string YouthGateOpen = "Open Commitment";
	public const string YouthGateAboutTitle = "What a Youth profile does";
	public const string YouthGateAboutDesc = "You write the guardrail in your own words, not a list of approved sites. Whatever is on the child's screen either fits what you described or it gets closed.";
	public const string YouthTagArmed = "Armed";
	public const string YouthTagDraft = "Draft";
	public const string YouthOpen = "Open";
	public const string YouthClose = "Close";
	public const string YouthClosedChecked = "Wording checked.";
	public const string YouthClosedUnsaved = "Unsaved wording.";
	public const string YouthClosedUnchecked = "Wording not checked yet.";
	public const string YouthClosedNone = "No wording yet.";
	public const string YouthOpenDraftDesc = "A draft. It does nothing until it is armed.";
	public const string YouthArmedLabel = "Armed";
	public const string YouthArmedHelpOn = "While this profile is armed, stopping, quitting or removing TalbeRia needs an unlock, and so does loosening the profile.";
	/// <summary>
	/// Three needs are listed before arming. They match the three YouthNeed fragments below, which
	/// follow the YouthDonePrefix or YouthStillNeededPrefix.
	/// </summary>
	public const string YouthArmedHelpNotReady = "Three things are needed before this profile can be armed.";
	public const string YouthNeedAccount = "at least one Windows account";
	public const string YouthNeedAllowed = "something saved in Allowed";
	public const string YouthNeedChecked = "wording checked";
	public const string YouthNeedCheckedUnsaved = "wording checked and saved (you have unsaved changes)";
	public const string YouthDonePrefix = "Done: ";
	/// <summary>
	/// Both prefixes end in a colon and a space, so a YouthNeed fragment placed after them needs no
	/// leading space.
	/// </summary>
	public const string YouthStillNeededPrefix = "Still needed: ";
	public const string YouthBadgeToDisarm = "To disarm";
	public const string YouthNameLabel = "Profile name";
	public const string YouthNamePlaceholder = "For example: Sam, school nights";
	public const string YouthNameDesc = "Only for you. It shows in this app.";
	public const string YouthNameFallback = "New profile";
	/// <summary>
	/// A profile name is required. YouthNameFallback is the text used before one is given.
	/// </summary>
	public const string YouthNameNeeded = "Give this profile a name, like your child's first name. It's how you'll know it on your account page.";
	public const string YouthRemove = "Remove profile";
	public const string YouthBadgeToRemove = "To remove";
	public const string YouthArmDetail = "While it is armed, stopping, quitting or removing TalbeRia needs an unlock, and so does loosening this profile.";

	// Youth alerts go to the recovery email, so this shows only when there is not one.
	public const string YouthAlertsNoRecovery = "Youth alerts go to your account's email. Sign in with an active plan so they reach you. Until then, no Youth alert is sent.";
	public const string YouthArmConfirm = "Arm profile";
	public const string YouthArmCancel = "Not yet";
	public const string YouthDisarmConfirm = "Disarm";
	public const string YouthDisarmKeep = "Keep it armed";
	public const string YouthRemoveBodyDraft = "This draft and its wording are deleted. This cannot be undone.";
	public const string YouthRemoveConfirm = "Remove";
	public const string YouthRemoveKeep = "Keep it";
	public const string YouthLockOffLabel = "Turn off the Youth lock on this PC";
	/// <summary>
	/// Turning the lock off leaves no account with Youth Shields. Stopping, quitting or removing no
	/// longer needs the Youth unlock, the reverse of YouthArmedHelpOn.
	/// </summary>
	public const string YouthLockOffConsequence = "No account on this PC has Youth Shields. Stopping, quitting or removing TalbeRia will no longer need the Youth unlock.";
	public const string YouthLockOffTitle = "Turn off the Youth lock?";
	public const string YouthLockOffConfirm = "Turn off";
	public const string YouthLockOffKeep = "Keep it";
	public const string YouthOfferOffLabel = "Turn off Youth for this place";
	/// <summary>
	/// Turning Youth off for this place tells the parent and changes no account. YouthOffered and
	/// DashAttentionYouthOffered raise the question.
	/// </summary>
	public const string YouthOfferOffConsequence = "The place stops saying Youth is on, and the parent is told. No account on this PC has Youth Shields now, and none is changed.";
	public const string YouthOfferOffTitle = "Turn off Youth for this place?";
	public const string YouthAccountsTitle = "Windows accounts";
	public const string YouthBadgeToRemoveOne = "To remove one";
	/// <summary>
	/// An account can be in one profile at a time, and the profile runs only while one of its
	/// accounts is signed in. YouthAccountsSignedInNote warns when that account is the current one.
	/// </summary>
	public const string YouthAccountsHelp = "Pick the child's account, not your own. The profile runs only while one of these accounts is signed in, and an account can be in one profile at a time.";
	public const string YouthAccountSignedIn = "Signed in now";
	public const string YouthAccountsSignedInNote = "One of these is the account signed in right now. Arming applies Youth Shields to it too.";
	public const string YouthAccountGoneOne = "An account in this profile isn't available on this PC. Pick the child's account again.";
	public const string YouthAccountUnavailable = "an account that isn't available on this PC";
	public const string YouthAccountUnread = "an account on this PC";
	public const string YouthNoProfile = "Youth is armed, but this PC has no armed profile. Make a new profile for the child's account. If no child uses this PC, turn the lock off.";
	public const string YouthNoProfileOff = "Turn off the lock";
	public const string YouthOffered = "The device that used this place before had Youth Shields on. If a child uses this PC, make a profile for their account. If not, turn Youth off for this place.";
	public const string YouthOfferedOff = "Not for this PC";
	public const string YouthAccountsNone = "no account yet";
	public const string YouthLastAccountTitle = "An armed profile needs an account";
	public const string YouthAccountRemoveConsequence = "Youth Shields stop on that account. Your everyday shields apply there instead.";
	public const string YouthAccountReplaceConsequence = "The profile stops naming the account that isn't available on this PC. Youth Shields run on the account you picked.";
	public const string YouthGuardrailTitle = "The guardrail";
	public const string YouthBadgeToChange = "To change";
	/// <summary>
	/// Allowed is a description, not a list. Anything that does not fit it is treated as off-task
	/// and closed, which is why YouthForbiddenDesc calls Never allowed typically not needed.
	/// </summary>
	public const string YouthGuardrailHelp = "Describe this account in ordinary words. A screen that fits Allowed stays open. Anything else is treated as off-task and closed. This is a description, not a list of approved sites.";
	public const string YouthPresetsLead = "Start from an age:";
	public const string YouthPreset6 = "Ages 6 to 9";
	public const string YouthPreset10 = "Ages 10 to 13";
	/// <summary>
	/// The three age presets pair with YouthPreset6Allowed, YouthPreset10Allowed and
	/// YouthPreset14Allowed below. Choosing one replaces Allowed, as YouthPresetReplaceBody says.
	/// </summary>
	public const string YouthPreset14 = "Ages 14 to 17";
	public const string YouthAllowedLabel = "Allowed";
	public const string YouthAllowedPlaceholder = "For example: schoolwork in Google Classroom, assigned readings, typing practice";
	public const string YouthAllowedDesc = "What this account is for: subjects, assignments and kinds of activity. Name a site only when you mean that site. Leave out time limits. TalbeRia checks what is on screen, not the clock.";
	public const string YouthForbiddenLabel = "Never allowed";
	public const string YouthForbiddenPlaceholder = "For example: AI chatbots";
	/// <summary>
	/// Never allowed is optional, since anything outside Allowed already closes.
	/// YouthForbiddenInUse marks it when it holds text.
	/// </summary>
	public const string YouthForbiddenDesc = "Typically not needed, but useful to exclude specific content, such as AI chatbots. Anything that doesn't fit Allowed already closes.";
	public const string YouthForbiddenOptional = "Optional";
	public const string YouthForbiddenInUse = "In use";
	public const string YouthPresetReplaceBody = "Allowed is replaced with the starter text. Never allowed stays as it is.";
	public const string YouthPresetReplaceArmed = "The armed profile keeps its current wording until you check and save.";
	/// <summary>
	/// The armed and draft notes state different save rules. An armed profile keeps its current
	/// wording until checked and saved, while a draft saves nothing until Save draft.
	/// </summary>
	public const string YouthPresetReplaceDraft = "Nothing is saved until you choose Save draft.";
	public const string YouthPresetReplaceConfirm = "Replace";
	public const string YouthPresetReplaceKeep = "Keep mine";
	public const string YouthPreset6Allowed = "Schoolwork in Google Classroom, Canvas, Schoology or the school's class pages, reading and phonics practice, picture books and read-aloud stories, spelling practice, counting and simple math practice, learning games for school subjects, assigned lesson videos, drawing and coloring, typing practice";
	public const string YouthPreset10Allowed = "Schoolwork in Google Classroom, Canvas, Schoology or the school's class pages, assigned readings and lesson videos, research and reference articles for a school project, writing reports and slides, math and science practice, learning games for school subjects, coding lessons, typing practice";
	/// <summary>
	/// The preset texts are comma lists of activities, each a description for the Allowed box. They
	/// are long, so the 400-character cap named in YouthHelperBadRequest applies to them as well.
	/// </summary>
	public const string YouthPreset14Allowed = "Schoolwork in Google Classroom, Canvas, Schoology or the school's class pages, assigned readings and lesson videos, research and reference articles for a class topic, essays, papers and slides, math and science practice, coding lessons, language learning, college and career planning, school email";
	public const string YouthFloorTitle = "The safety floor";
	public const string YouthFloorAlways = "Always on";
	public const string YouthFloorAlwaysTip = "The safety floor cannot be edited or switched off.";
	public const string YouthFloorHelp = "This applies on every armed account, whatever the wording says. You don't need to repeat it.";
	public const string YouthFloorPorn = "The Pornography Shield stays on.";
	public const string YouthFloorEarlyIntent = "The Early Intent Shield stays on.";
	/// <summary>
	/// The safety floor keeps both sexual-content shields on, and unsafe content closes with no
	/// countdown, whatever the wording says.
	/// </summary>
	public const string YouthFloorUnsafe = "Unsafe content closes at once, with no countdown:";
	public const string YouthStatusChecked = "Checked wording. This is what Youth Shields compare each screen with.";
	public const string YouthStatusEmpty = "Nothing here yet. Start from an age, or describe what this account is for.";
	public const string YouthStatusUnchecked = "This wording has not been checked. The profile stays a draft until it is.";

	public const string YouthStatusUncheckedArmed = "This wording was saved before it could be checked. It stays in force, and any change to it must be checked first.";
	public const string YouthStatusCheckedSaveArmed = "Checked. Save to put this wording in force.";
	public const string YouthStatusCheckedSaveDraft = "Checked. Save the draft to keep it.";
	public const string YouthStatusEditedArmed = "You changed the wording. An armed profile only takes checked wording, so check it before you save. Until then the saved wording stays in force.";
	/// <summary>
	/// The status texts follow the wording through its states: checked, empty, unchecked, unchecked
	/// but armed, checked awaiting save, and edited. The armed forms keep the saved wording in
	/// force until new checked wording is saved.
	/// </summary>
	public const string YouthStatusEditedDraft = "Unsaved changes. You can save the draft now and check it later. Arming waits for checked wording.";
	public const string YouthCheck = "Check wording";
	public const string YouthChecking = "Checking…";
	public const string YouthCheckingName = "Checking the wording";
	public const string YouthCheckLimit = "Daily limit reached";
	public const string YouthCheckDone = "Wording checked";
	public const string YouthSaveWording = "Save wording";
	public const string YouthSaveDraft = "Save draft";
	public const string YouthBadgeToSave = "To save";
	public const string YouthDiscardChanges = "Discard changes";
	public const string YouthHelperReady = "Each account gets 20 checks a day.";
	public const string YouthHelperWriteFirst = "Write something in Allowed first.";
	public const string YouthHelperOfflineDraft = "The wording helper can't be reached. Check your connection and try again. You can still save a draft.";
	public const string YouthHelperOfflineArmed = "The wording helper can't be reached right now. Check your internet connection and try again. You can keep typing, and the armed profile keeps its saved wording.";
	public const string YouthHelperUnavailable = "The wording helper is not working right now. Try again in a few minutes. Nothing was changed.";
	public const string YouthHelperBadRequest = "The wording helper could not take these words. Make sure Allowed has something in it and each box has at most 400 characters, then check again.";
	/// <summary>
	/// The daily check limit of 20 is written here and in YouthHelperReady. The Limit tails split
	/// by draft or armed, like the Offline helper texts.
	/// </summary>
	public const string YouthHelperLimitBase = "All 20 checks for today are used.";
	public const string YouthHelperOpensTomorrow = "Checking opens again tomorrow.";
	public const string YouthHelperLimitDraftTail = "You can keep typing and save a draft. Arming waits until then.";
	public const string YouthHelperLimitArmedTail = "You can keep typing, and the armed profile keeps its saved wording.";
	public const string YouthSuggestTitle = "Suggested wording";
	public const string YouthSuggestHelp = "Read each change. The helper names things that can be seen on a screen and drops rules a screen check can't follow, like time limits.";
	public const string YouthSuggestKeyRemovedMark = "struck through";
	public const string YouthSuggestKeyRemoved = "is removed";
	public const string YouthSuggestKeyAddedMark = "underlined";
	/// <summary>
	/// The suggestion key explains the marks: struck-through text is removed and underlined text is
	/// added. Each mark is held in a Mark constant next to its meaning.
	/// </summary>
	public const string YouthSuggestKeyAdded = "is added";
	public const string YouthSuggestAllowed = "Allowed";
	public const string YouthSuggestForbidden = "Never allowed";
	public const string YouthSuggestNoChange = "No change";
	public const string YouthSuggestAccept = "Accept suggestion";
	public const string YouthSuggestDiscard = "Discard suggestion";
	public const string YouthSuggestFoot = "Discard keeps what you typed, which stays unchecked.";
	public const string YouthSuggestEmpty = "Left empty.";
	public const string YouthSameTitle = "Nothing needed to change";
	public const string YouthSameBody = "Your wording is clear as written, and it now counts as checked.";
	/// <summary>
	/// When the helper finds nothing to change, the wording counts as checked. YouthSameBodySave
	/// adds that it still has to be saved.
	/// </summary>
	public const string YouthSameBodySave = "Save to keep it.";
	public const string YouthNoneTitle = "No suggestion this time";
	public const string YouthNoneBody = "The helper had nothing to offer for this wording. Name things someone could see on the screen, like a site, an app or a school subject, then check again.";
	public const string YouthTuneHeader = "Sensitivity and grace period";
	public const string YouthSensitivity = "Sensitivity";
	public const string YouthSensitivityName = "Youth Shields sensitivity";
	public const string YouthSensitivityHelp = "Sets how strictly Youth Shields judge how severe or off-task a page is. Stricter closes milder content.";
	public const string YouthBadgeToLoosen = "To loosen";
	public const string YouthGrace = "Grace period";
	public const string YouthGraceName = "Grace period in seconds";
	public const string YouthGraceHelp = "How long the shield counts down before the page closes. Leave in time and nothing closes. Each countdown makes the next one shorter, down to 5 seconds. It grows back a step for every 3 minutes without one.";
	public const string YouthGraceUnit = "seconds";
	public const string YouthBadgeToLengthen = "To lengthen";
	public const string YouthGraceConsequence = "An off-task page stays open longer before it closes. Unsafe content still closes at once.";
	public const string YouthSecondLook = "Second look";
	public const string YouthSecondLookHelp = "Look once more before closing a page that is only just off the allowed list.";
	public const string YouthBadgeToTurnOn = "To turn on";
	/// <summary>
	/// Second look and the grace period both keep a page open longer. Each consequence ends by
	/// saying unsafe content still closes at once, in line with the safety floor.
	/// </summary>
	public const string YouthSecondLookConsequence = "A page that is only just off the allowed list can stay open a few seconds longer. Unsafe content still closes at once.";
	public const string YouthSafeReveal = "Safe Reveal";
	public const string YouthSafeRevealHelp = "Covers each new page and reveals it once it's been checked.";
	public const string YouthBadgeToTurnOff = "To turn off";
	public const string YouthBlocksHeader = "Platform blocks";
	public const string YouthBlocksSummaryNone = "None of its own";
	/// <summary>
	/// Youth platform blocks stand alone. Blocks from the Shields page and schedules don't apply on
	/// the profile's accounts.
	/// </summary>
	public const string YouthBlocksHelp = "A ticked app or site closes the moment it opens on this profile's accounts. Blocks from the Shields page and schedules don't apply there.";
	public const string YouthBadgeToUntick = "To untick";
	public const string YouthAboutHeader = "How Youth Shields work";
	/// <summary>
	/// YouthAboutHeader and YouthAboutSummary are the heading and summary for an explanation of how
	/// Youth Shields compare the wording with the screen.
	/// </summary>
	public const string YouthAboutSummary = "Your words, checked against the screen";
}
