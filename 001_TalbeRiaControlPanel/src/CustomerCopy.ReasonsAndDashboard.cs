namespace TalbeRia.ControlPanel;

/// <summary>
/// Words built from a value: tier names, refusal reasons, save outcomes, the dashboard's lines and
/// the locked hours. Kept apart so each view asks here instead of spelling its own.
/// </summary>
public static partial class CustomerCopy
{
    // ── Tiers, reasons and outcomes ──────────────────────────────────────────────

    public static string Tier(int tier) => tier <= 0 ? Tier0 : tier == 1 ? Tier1 : Tier2;

    /// <summary>Every refusal the service can give, in the customer's words; an unknown one reads as a plain failure.</summary>
    public static string ReasonText(Reason reason, ServiceStatus? status = null) => reason switch
    {
        Reason.SettingsFreeze => ReasonFreeze,
        Reason.TamperLock => ReasonTamper,
        Reason.NotAuthorized => ReasonDenied,
        Reason.YouthOnly => ReasonYouth,
        Reason.BadPayload => ReasonPayload,
        Reason.NotConfigured => ReasonNotConfigured,
        Reason.AutostartForced => PreferencesStartupTip,
        Reason.HistoryLocked => "Recent activity can't be changed while settings are locked.",
        Reason.ActivityNotCleared => ClearFailed,
        Reason.SecurityField => "This setting protects TalbeRia itself, so it can't be changed here.",
        Reason.StrictNeedsDailyGap => ReasonStrictNeedsDailyGap,
        Reason.StrictNeedsPcTimeZone => ReasonStrictNeedsPcTimeZone,
        Reason.DelayOutOfBounds => "The commitment delay can be off or up to 24 hours.",
        Reason.DelayRequiresTier => CmDelayHelpTier0,
        Reason.Tier2HasNoDelay => CmDelayHelpKey,
        Reason.CoolOffOutOfBounds => "Those Cool Off numbers are out of range.",
        Reason.BadSchedule => "That schedule can't be saved. Check its days and hours.",
        Reason.DistractionBothWays => "The Distraction Shield runs one way at a time: Keep me productive, or categories. Choose one.",
        Reason.ArmingRules => ReasonArming,
        Reason.NoLicenseKey => ReasonNoLicense,
        Reason.LicenseMoved => ReasonLicenseMoved,
        Reason.MailNotSent or Reason.UnlockCodeNotSent => ReasonMailNotSent,
        Reason.CodeMismatch => CmCodeWrong,
        Reason.CodeInvalidated => "That code no longer works. Ask for a new one.",
        Reason.CodeAttemptsUsed => CmCodeCancelled,
        Reason.CodeExpired => "That code has expired. Ask for a new one.",
        Reason.WrongKind => "That code is for something else. Check the latest email from TalbeRia.",
        Reason.PasswordRejected or Reason.ParentVerifyFailed => ReasonPasswordRejected,
        Reason.TooShort => ReasonTooShort,
        Reason.NotFinished => ReasonNotFinished,
        Reason.Paused => ReasonWaitPaused,
        Reason.UnverifiedTime => "This PC can't confirm the time yet. Connect to the internet, then try again.",
        Reason.LongerThanOneYear => "That is longer than TalbeRia allows. Choose a shorter time.",
        Reason.Shortens => "That would shorten it. It can only be made longer.",
        Reason.ConfirmationRequired => "Confirm this change first.",
        Reason.NotPositive => "Choose a length above zero.",
        Reason.WaitNotNeeded => ReasonWaitNotNeeded,
        Reason.WaitLapsed => ReasonWaitLapsed,
        Reason.SessionNotRequired => ReasonSessionNotRequired,
        Reason.SessionInUse => ReasonSessionInUse,
        Reason.WaitInUse => ReasonWaitInUse,
        Reason.TooManyAttempts => ReasonTooManyAttempts,
        Reason.UnknownAccount => ReasonUnknownAccount,
        Reason.LicenseUnreachable => ReasonLicenseUnreachable,
        Reason.SubscriptionLapsed => ReasonSubscriptionLapsed,
        Reason.PasswordRequired => ReasonPasswordRequired,
        Reason.RecoveryEmailRequired => ReasonRecoveryEmailRequired,
        Reason.PartnerRequired => ReasonPartnerRequired,
        Reason.MailRateLimited => ReasonMailRateLimited,
        Reason.MailUnavailable => ReasonMailUnavailable,
        Reason.MailUndeliverable => ReasonMailUndeliverable,
        Reason.InvalidEmail => ReasonInvalidEmail,
        Reason.InvalidName => ReasonInvalidName,
        Reason.SupportCodeInvalid or Reason.SupportCodeUsed => ReasonSupportCodeWrong,
        Reason.SupportCodeExpired => ReasonSupportCodeExpired,
        Reason.SupportCodeWrongPc => ReasonSupportCodeWrongPc,
        Reason.SupportCodeUnverifiedTime => ReasonSupportCodeUnverifiedTime,
        Reason.SupportCodeOffline => ReasonSupportCodeOffline,
        Reason.SupportCodeNotReady => "That support code can't be checked right now. Try again in a few minutes.",
        Reason.WordingNotChecked => ReasonWordingNotChecked,
        Reason.PartnerPending => $"Waiting for {PartnerOrDefault(status?.PartnerPending?.Name)} to confirm. Try again once they do.",
        Reason.SilenceOutOfBounds => "The silence alert can be off or up to 30 days.",
        Reason.UpdateOffline => ReasonUpdateOffline,
        Reason.TooManySchedules => "You have as many schedules as TalbeRia allows. Remove one to add another.",
        Reason.PartnerChangeInProgress => ReasonPartnerChangeInProgress,
        Reason.RecoveryEmailYouthArmed => ReasonRecoveryEmailYouthArmed,
        Reason.SummaryChanged => "These settings changed while you were deciding. Choose again.",
        Reason.ChoiceNeeded => "Choose one first.",
        Reason.KeyFrozen => "Your protection is locked, so this can't change until the lock ends.",
        Reason.FeedbackHoldGone => ReportGone,
        Reason.MasterPasswordRequired => UnlockPasswordEmpty,
        Reason.MasterPasswordWrong => UnlockPasswordWrong,
        Reason.PreviewLocked => ReportPreviewLocked,
        Reason.ReportRateLimited => "Too many reports were sent. Try again later.",
        Reason.QuestionSetChanged => "The Decision Engine changed while you were writing. Check your answers and send again.",
        Reason.ReportSendFailed => ReportErrorOther,
        Reason.AboutTimeItem => ShieldsAboutTimeRefused,
        Reason.AboutNotAllowed => ShieldsAboutNotAllowed,
        Reason.ExcludedBrowser => ShieldsExcludedBrowser,
        Reason.ExcludedPlatform => ShieldsExcludedPlatformRefused,
        Reason.ExcludedDuplicate => ShieldsExcludedDuplicate,
        Reason.ExcludedFull => ShieldsExcludedFull,
        Reason.ExcludedUnsigned => ShieldsExcludedUnsigned,
        Reason.ExcludedUserWritable => ShieldsExcludedUserInstalled,
        Reason.ExcludedOpenToCode => ShieldsExcludedOpenToCode,
        Reason.ExcludedNotFound => ShieldsExcludedNotFound,
        Reason.Offline => ReasonLicenseOffline,
        Reason.ServerError => ReasonLicenseServerError,
        Reason.RateLimited => SignInErrRateLimited,
        Reason.CodeWrong or Reason.SignInCodeWrong => SignInCodeWrongShort,
        Reason.CodeInvalid => "That code can't be used. Ask for a new one.",
        Reason.Expired => CheckEmailErrExpired,
        Reason.Denied => CheckEmailErrDenied,
        Reason.NoAccount => SignInNoAccount,
        Reason.PlanFull => PlanFullTitle + ".",
        Reason.PairingInvalid => SignInErrPairingInvalid,
        Reason.PairingAttemptsUsed => SignInErrPairingAttemptsUsed,
        Reason.DeviceProtected => SignInErrDeviceProtected,
        Reason.NotRemovable => DevicesNotRemovable,
        Reason.DeviceLocked => "That device is locked, so it can't be changed from here.",
        Reason.SettingsFileInvalid => SettingsFileRefused,
        Reason.SignedInElsewhere => SignInErrSignedInElsewhere,
        Reason.TermsNeeded => SignInErrTermsNeeded,
        Reason.BadSetting => "TalbeRia doesn't know that setting, so it was not changed.",
        Reason.OutOfRange => "That value is out of range.",
        _ => ReasonLicenseUnknown,
    };

    /// <summary>A support code's refusal: the general reasons a redeem can meet are said about the support code.</summary>
    public static string SupportCodeReasonText(Reason reason) => reason switch
    {
        Reason.Expired => ReasonSupportCodeExpired,
        Reason.UnverifiedTime => ReasonSupportCodeUnverifiedTime,
        Reason.TooManyAttempts or Reason.CodeAttemptsUsed => ReasonSupportCodeTooManyAttempts,
        Reason.Offline => ReasonSupportCodeOffline,
        _ => ReasonText(reason),
    };

    public static string CodeNotSent(Reason reason) => reason switch
    {
        Reason.UnlockCodeNotSent or Reason.MailNotSent => ReasonMailNotSent + " Try again in a few minutes.",
        Reason.NoLicenseKey or Reason.LicenseMoved => ReasonText(reason),
        _ => ReasonMailNotSent + " " + ReasonText(reason),
    };

    /// <summary>
    /// The notice a save leaves: nothing when it went through, <paramref name="what"/> and why
    /// when it did not. Callers that pass an empty <paramref name="what"/> trim the result.
    /// </summary>
    public static string Outcome(string what, SaveResult result, Reason? refusal, ServiceStatus? status) => result.Kind switch
    {
        SaveResultKind.Unchanged or SaveResultKind.Applied or SaveResultKind.Retried => string.Empty,
        SaveResultKind.Waiting => WaitStarted(status),
        SaveResultKind.WaitCancelled => UnlockNoticeCancelled,
        SaveResultKind.NotAutoApplied => PressAgain,
        SaveResultKind.Abandoned => what,
        SaveResultKind.Down => (what + " TalbeRia is not running. Nothing was changed.").Trim(),
        _ => (what + " " + (refusal is { } reason ? ReasonText(reason, status) : "Try again.")).Trim(),
    };

    public static string WaitStarted(ServiceStatus? status) => status?.UnlockWait is { Phase: WaitPhase.Waiting, Paused: false } wait
        ? "Unlock requested. It is ready in " + Left(wait.RemainingMs) + ". Nothing has changed yet."
        : UnlockNoticeRequested;

    public static string UnlockWaitText(UnlockWait wait) => wait switch
    {
        { Phase: WaitPhase.Lapsed } => ReasonWaitLapsed,
        { Paused: true } => DashNowWaitPausedDetail,
        { Phase: WaitPhase.Ready } => DashNowReadyDetail,
        _ => "The wait ends in " + Left(wait.RemainingMs) + ".",
    };

    public static string UnlockWaitEndsLocked(string ends, string lockStart, string lockEnd) =>
        $"Your wait ends {ends}, inside your locked hours. You can activate it between {lockStart} and {lockEnd}.";

    public static string UnlockWaitEndsLockedAgain(string ends, string lockEnds) =>
        $"Your wait ends {ends}, inside locked hours that last until {lockEnds}. It lapses before you could activate it.";

    // ── Contacts ────────────────────────────────────────────────────────────────

    public static string ContactNeedsCredential(ServiceStatus? status) => "It needs " + CmNeed(status) + ".";

    public static string PartnerSaved(ServiceStatus? status) =>
        Capital(PartnerOrDefault(status?.PartnerName)) + " is saved as your partner.";

    public static string ResetCodeSent(ServiceStatus? status) => status is null || status.Tier < 2
        ? "Reset code sent to your recovery email."
        : "Reset code sent to " + PartnerOrDefault(status.PartnerName) + ", your accountability partner. Ask them for it.";

    public static string RecoveryGoesTo(RecoveryStatus recovery) => recovery.IsAccount
        ? "Reset codes go to your account email, " + EmailMask.Of(recovery.EmailMasked) + "."
        : "Reset codes go to " + EmailMask.Of(recovery.EmailMasked) + ".";

    /// <summary>Asks for the partner's whole address; <paramref name="hint"/> arrives masked.</summary>
    public static string PartnerHintPrompt(PartnerHint hint) =>
        $"Type the full email address of {PartnerOrDefault(hint.Name)}, {hint.Masked}, so this PC can reach them.";

    // ── Partner modes ───────────────────────────────────────────────────────────

    public static string CmModeTitle(PartnerMode mode) =>
        mode == PartnerMode.Informed ? "Partner stays informed" : "Partner holds the key";

    public static string CmModeLine(PartnerMode mode) => mode == PartnerMode.Informed
        ? "You unlock changes with your master password, after your wait. Your partner is told about each one."
        : "Lowering protection takes a code from your partner.";

    public static string CmModeNote(PartnerMode mode) => mode == PartnerMode.Informed
        ? "Your partner can't stop a change. They are told once it applies."
        : "Without your partner's code, nothing that lowers protection applies.";

    public static string CmModeSwitchTitle(PartnerMode to) => "Switch to \"" + CmModeTitle(to) + "\"?";

    // ── When a change can be made ───────────────────────────────────────────────

    /// <summary>A wait as a word before a noun, "30-minute" or "2-hour"; under a minute reads as 1 minute.</summary>
    public static string CmDelayAdjective(ulong minutes) => minutes >= 60 && minutes % 60 == 0
        ? Num(minutes / 60) + "-hour"
        : Num(Math.Max(1ul, minutes)) + "-minute";

    public static string CmWhenWait(string wait) => "Changes to your protection: after a " + wait + " wait.";
    public static string CmWhenPartner(string? partnerName) =>
        "Changes to your protection: with a code from " + PartnerOrDefault(partnerName) + ".";
    public static string CmWhenLocked(string stops) => "Locked until " + stops + ". Your commitment settings can still be changed.";
    public static string CmWhenLockedThenWait(string stops, string wait) => "Locked until " + stops + ", then a " + wait + " wait.";

    // ── Locked hours ────────────────────────────────────────────────────────────

    public static string CmLockedRow(string days, string start, string end) => days + ", " + start + " to " + end;
    public static string CmLockedZone(string zone) => "Locked hours use this PC's time zone: " + zone + ".";
    public static string CmLockedRunning(string until) => "Locked now, until " + until;
    public static string CmLockedRefusedTitle(string ends) => "Locked until " + ends;
    public static string CmLockedNowBody(string until) =>
        "These hours include now. Saving locks your settings at once, until " + until + ".";
    public static string CmLockedEditLabel(string rows) => "Edit locked hours: " + rows;
    public static string CmLockedRemoveLabel(string rows) => "Remove locked hours: " + rows;
    public static string CmLockedRemoveBody(string rows) =>
        rows + " will no longer be locked. Protection can be loosened at those times.";

    // ── Dashboard ───────────────────────────────────────────────────────────────

    /// <summary>"A", "A and B", "A, B and C"; nothing for no parts.</summary>
    public static string DashJoinAnd(IReadOnlyList<string> parts) => parts.Count == 0 ? string.Empty : YouthAccountNames(parts);

    public static string DashTier1DelayWhat(ulong minutes) =>
        "The master password opens this panel. Unlocking settings takes a " + CmDelayAdjective(minutes) + " wait.";

    public static string DashPartnerPending(string name, InviteState state) => state switch
    {
        InviteState.Sending => "Sending an invite to " + PartnerOrDefault(name),
        InviteState.Expired => "The invite to " + PartnerOrDefault(name) + " has expired",
        InviteState.Replacing => "Switching your partner to " + PartnerOrDefault(name),
        _ => "Waiting for " + PartnerOrDefault(name) + " to confirm",
    };

    public static string DashPartnerPendingHelp(bool tierOnConfirm, bool partnerSaved, InviteState state) => state switch
    {
        InviteState.Sending => "The email has not gone out yet. TalbeRia keeps trying while this PC is online.",
        InviteState.Expired => "The link expired. Send a new one on the Commitment page.",
        _ when partnerSaved => "Your current partner stays until the change is done.",
        _ when tierOnConfirm => "Tier 2 starts when they confirm.",
        _ => "They become your partner when they confirm.",
    };

    public static string DashDeactivateConfirmPartner(string partnerName) => partnerName + " is told that TalbeRia was deactivated.";

    public static string DashShieldRowName(string name, string tag) => name + ", " + tag;
    public static string DashTagCountOn(int count) => Count(count) + " on";
    public static string DashTagCategoriesCount(int count) => count == 1 ? "1 category" : Count(count) + " categories";

    public static string DashUlyssesEnds(string when) => "Ends " + when;
    public static string DashUlyssesLockedUntil(string when) => "Locked by your locked hours until " + when;

    public static string DashNowLockedDetail(string until) => "Nothing can be loosened until " + until + ".";
    public static string DashNowWaitDetail(string at) => "Ready at " + at + ". Nothing has changed yet.";
    public static string DashNowYouthTitle(string name) => "“" + name + "” is armed";
    public static string DashNowYouthDetail(string accounts) => "Youth Shields run on " + accounts + ".";

    // ── Recent activity ─────────────────────────────────────────────────────────

    public static string DashFeedClosed(string title) => "Closed “" + title + "”";
    public static string DashFeedSure(int percent) => Count(percent) + "% sure";
    public static string DashFeedAccountTip(string windowsUserName) => "Windows user: " + windowsUserName;
    public static string DashFeedKept(int days) => days == 1 ? "Kept for 1 day." : "Kept for " + Count(days) + " days.";
    public static string DashFeedCount(int count) => count == 1 ? "1 close" : Count(count) + " closes";

    /// <summary>The shown number comes first: the page sets that word apart.</summary>
    public static string DashFeedCountOf(int shown, int count) => Count(shown) + " of " + DashFeedCount(count);

    public static string DashFeedFilterItemName(string label, int count) => label + ", " + DashFeedCount(count);
    public static string DashFeedNoMatchText(string echo) => "No close matches “" + echo + "”. Try other words, or show all activity.";
    public static string DashFeedNoMatchTextFiltered(string echo) =>
        "No close matches “" + echo + "” with these filters. Change a filter, or show all activity.";

    /// <summary>One row read aloud; empty parts are left out.</summary>
    public static string DashFeedRowName(string time, string day, string label, string account, string accountKind, string tag, string score, string note) =>
        string.Join(", ", new[] { label, tag, day + " " + time, account, accountKind, score, note }.Where(part => part.Trim().Length > 0));

    // ── Changes waiting for approval ────────────────────────────────────────────

    public static string DashLoosenCategory(string category) => category + " category off";
    public static string DashLoosenPlatform(string platform) => platform + " block removed";
    public static string DashLoosenYouthBlock(string platform) => platform + " block removed from a Youth profile";
    public static string DashChangesMore(int more) => Count(more) + " more";
    public static string DashChangesConsequence(string head) => "It loosens: " + head + ".";
    public static string DashChangesConsequenceMore(string head, int more) => "It loosens: " + head + ", and " + Count(more) + " more.";

    public static string DashWebRequestBody(string day) => "Your account asked for this change on " + day + ".";
    public static string DashWebRequestReadyBody(string until) => "The wait is over. Apply the change before " + until + ", or it lapses.";
    public static string DashWebRequestWaitBody(string wait, string ends) => "It applies after a " + wait + " wait, which ends " + ends + ".";
}
