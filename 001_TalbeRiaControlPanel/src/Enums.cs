/*
 * Declares the control panel's enumerations as plain named value sets with no methods or fields.
 * No member sets an explicit number, so each member's value is its position counting from zero.
 * The first member of each enum is also the value an unassigned field or default(T) holds.
 * Inserting or reordering members changes the numbers of every member after it for any code that
 * stores, compares or casts them as integers. Several enums reuse the same member names at
 * different positions, so a cast from one to another does not keep the name.
 */
namespace TalbeRia.ControlPanel;

/// <summary>
/// None is zero, so a bar field that is never assigned reads as None.
/// </summary>
public enum PreferencesBar
{
    None,
    Warning,
    Error,
}

/// <summary>
/// Locked is 1 here, as in ShieldsLock and YouthLock. The zero member is None here but Hidden in
/// those two, and value 2 is Frozen here and in ShieldsLock but Unknown in YouthLock.
/// </summary>
public enum PreferencesLock
{
    None,
    Locked,
    Frozen,
}

/// <summary>
/// Fit is zero and therefore the default, so only Unsigned (1) and UserInstalled (2) differ from an
/// unset value.
/// </summary>
public enum ProgramFit
{
    Fit,
    Unsigned,
    UserInstalled,
}

/// <summary>
/// Has fourteen members, numbered from Weaken at 0 through PartnerCode at 13.
/// </summary>
public enum Purpose
{
    Weaken,
    Stop,
    Quit,
    AutostartOff,
    SetupReset,
    FullDetailExport,
    ClearHistory,
    TierChange,
    DelayChange,
    CredentialChange,
    Uninstall,
    Upgrade,
    YouthEdit,
    PartnerCode,
}

public enum QuitReason
{
    CloseVetoed,
    Hung,
    StillShowing,
}

/// <summary>
/// SettingsFreeze is zero, so a Reason that is never set reads as SettingsFreeze rather than
/// Unknown. Unknown is the last member, and its number grows whenever a member is added before it.
/// </summary>
public enum Reason
{
    SettingsFreeze,
    TamperLock,
    NotAuthorized,
    YouthOnly,
    BadPayload,
    NotConfigured,
    AutostartForced,
    HistoryLocked,
    ActivityNotCleared,
    SecurityField,
    StrictNeedsDailyGap,
    StrictNeedsPcTimeZone,
    DelayOutOfBounds,
    DelayRequiresTier,
    Tier2HasNoDelay,
    CoolOffOutOfBounds,
    BadSchedule,
    DistractionBothWays,
    ArmingRules,
    NoLicenseKey,
    LicenseMoved,
    MailNotSent,
    CodeMismatch,
    CodeInvalidated,
    CodeAttemptsUsed,
    CodeExpired,
    WrongKind,
    PasswordRejected,
    TooShort,
    NotFinished,
    Paused,
    UnverifiedTime,
    LongerThanOneYear,
    Shortens,
    ConfirmationRequired,
    NotPositive,
    WaitNotNeeded,
    WaitLapsed,
    SessionNotRequired,
    SessionInUse,
    WaitInUse,
    TooManyAttempts,
    UnknownAccount,
    LicenseUnreachable,
    SubscriptionLapsed,
    PasswordRequired,
    RecoveryEmailRequired,
    PartnerRequired,
    MailRateLimited,
    MailUnavailable,
    MailUndeliverable,
    InvalidEmail,
    InvalidName,
    SupportCodeInvalid,
    SupportCodeExpired,
    SupportCodeUsed,
    SupportCodeWrongPc,
    SupportCodeUnverifiedTime,
    SupportCodeOffline,
    WordingNotChecked,
    PartnerPending,
    SilenceOutOfBounds,
    UpdateOffline,
    TooManySchedules,
    PartnerChangeInProgress,
    RecoveryEmailYouthArmed,
    SummaryChanged,
    ChoiceNeeded,
    KeyFrozen,
    FeedbackHoldGone,
    MasterPasswordRequired,
    MasterPasswordWrong,
    PreviewLocked,
    ReportRateLimited,
    QuestionSetChanged,
    ReportSendFailed,
    AboutTimeItem,
    AboutNotAllowed,
    ExcludedBrowser,
    ExcludedPlatform,
    ExcludedDuplicate,
    ExcludedFull,
    ExcludedUnsigned,
    ExcludedUserWritable,
    ExcludedOpenToCode,
    ExcludedNotFound,
    Offline,
    ServerError,
    RateLimited,
    CodeWrong,
    Expired,
    Denied,
    NoAccount,
    PlanFull,
    PairingInvalid,
    PairingAttemptsUsed,
    DeviceProtected,
    NotRemovable,
    DeviceLocked,
    SettingsFileInvalid,
    SignedInElsewhere,
    TermsNeeded,
    CodeInvalid,
    SignInCodeWrong,
    BadSetting,
    OutOfRange,
    SupportCodeNotReady,
    ParentVerifyFailed,
    UnlockCodeNotSent,
    Unknown,
}

/// <summary>
/// Sent is 0 here but 3 in ReportPhase, and Gone is 3 here but 4 there.
/// </summary>
public enum ReportOutcome
{
    Sent,
    Abandoned,
    NotSent,
    Gone,
}

public enum ReportPhase
{
    Loading,
    Ready,
    Sending,
    Sent,
    Gone,
    ServiceDown,
    Failed,
}

public enum ReportPreviewOutcome
{
    Revealed,
    Abandoned,
    NotShown,
}

/// <summary>
/// Unknown is zero and Local is one. The other four members use ShieldId's names, but each sits two
/// places higher: Youth is 5 here and 3 in ShieldId.
/// </summary>
public enum ReportShield
{
    Unknown,
    Local,
    Pornography,
    EarlyIntent,
    Distraction,
    Youth,
}

public enum RestoreChoiceError
{
    None,
    NotMoved,
    Refused,
}

public enum RestoreChoiceStage
{
    None,
    Summary,
    Confirm,
    Moving,
}

public enum RevealBlocked
{
    Delay,
    Tier2,
}

/// <summary>
/// RetryAfterUnlock is zero, so a disposition that is never assigned takes that value.
/// </summary>
public enum SaveDisposition
{
    RetryAfterUnlock,
    NeverAutoApply,
    ApplyWhenConfirmed,
}

public enum SaveIndicator
{
    Idle,
    Saving,
    Saved,
    Error,
}

/// <summary>
/// Unchanged is zero and the default. The members run in order up to Rejected at 10.
/// </summary>
public enum SaveResultKind
{
    Unchanged,
    Applied,
    Refused,
    Abandoned,
    Retried,
    RetryFailed,
    Waiting,
    WaitCancelled,
    NotAutoApplied,
    Down,
    Rejected,
}

public enum ScheduleBadge
{
    None,
    Locked,
    Frozen,
    FrozenWhileRunning,
}

public enum ScheduleField
{
    Name,
    Days,
    Date,
    Hours,
    Adds,
}

public enum ScheduleGuardKind
{
    Allowed,
    RefusedRunning,
    RefusedFrozen,
}

public enum ScheduleOutcomeKind
{
    Saved,
    Invalid,
    Refused,
    Declined,
    NotSaved,
}

public enum ScopeId
{
    News,
    Shopping,
    Finance,
    Video,
    Forums,
    Gaming,
    SocialMedia,
}

/// <summary>System is the panel's word for a session the service opened for itself; it has no wire word.</summary>
public enum SessionScope
{
    General,
    YouthOnly,
    System,
}

public enum SettingSection
{
    Shields,
    Preferences,
    Account,
}

public enum ShieldId
{
    Pornography,
    EarlyIntent,
    Distraction,
    Youth,
}

public enum ShieldsConfirm
{
    EarlyIntentOff,
    DistractionOff,
    CoolOffOff,
    SafeRevealOff,
}

public enum ShieldsLock
{
    Hidden,
    Locked,
    Frozen,
}

public enum SignInEntry
{
    Email,
    Pairing,
}

public enum SignInResolution
{
    Restore,
    StartFresh,
}

/// <summary>
/// Waiting is zero, so a sign-in state that is never assigned starts as Waiting.
/// </summary>
public enum SignInState
{
    Waiting,
    CodeWrong,
    PlanFull,
    Choice,
    SignedIn,
    Expired,
    Denied,
    Failed,
}

public enum SilenceMode
{
    NotUsed,
    Choose,
}

public enum SkipReason
{
    WouldLoosen,
    Refused,
}

public enum StateBarAction
{
    None,
    Activate,
}

public enum StateBarKind
{
    Wait,
    Ready,
    Freeze,
}

public enum SuggestionKind
{
    Propose,
    NoneAllowed,
    AlreadyAbove,
    Fixed,
    Local,
}

public enum SuggestionTarget
{
    None,
    Shields,
    Youth,
}

public enum SupportKind
{
    Reset,
    Stop,
}

public enum SupportVia
{
    Online,
    Offline,
}

public enum TagTone
{
    Ok,
    Gold,
    Danger,
    Plain,
    Info,
}

public enum TierRowAction
{
    None,
    Raise,
    Lower,
}

public enum Tone
{
    Emerald,
    Gold,
    Danger,
}

/// <summary>
/// Minutes is zero and therefore the default unit.
/// </summary>
public enum UlyssesUnit
{
    Minutes,
    Hours,
    Days,
}

public enum UninstallOutcome
{
    Allowed,
    Locked,
}

public enum UnlockAction
{
    None,
    Prepare,
    Unlock,
    Request,
    SeeWait,
    Activate,
}

/// <summary>
/// Close is zero, so it is the step an unassigned field holds.
/// </summary>
public enum UnlockAttemptStep
{
    Close,
    WrongPassword,
    LockedOut,
    WrongCode,
    CodeCancelled,
}

public enum UnlockDialogKind
{
    NoPassword,
    NoPartner,
    Waiting,
    Ready,
    Request,
    Password,
    Partner,
    Youth,
}

public enum UnlockGlyph
{
    Lock,
    Unlock,
    Clock,
    Mail,
}

public enum UnlockResultKind
{
    Applied,
    Opened,
    Abandoned,
    Waiting,
    WaitCancelled,
    Failed,
}

/// <summary>
/// Members sharing a name with UpdatePhase have different numbers there. Verifying is 4 here but 6
/// there, and Ready is 5 here against 3, so a cast between the two enums does not keep the name.
/// </summary>
public enum UpdateKind
{
    Checking,
    UpToDate,
    Manual,
    Downloading,
    Verifying,
    Ready,
    Installing,
    Failed,
    CheckFailed,
}

/// <summary>
/// Idle is zero and the default. Verifying is placed last at 6, after Failed, unlike its position
/// in UpdateKind.
/// </summary>
public enum UpdatePhase
{
    Idle,
    Checking,
    Downloading,
    Ready,
    Installing,
    Failed,
    Verifying,
}

/// <summary>
/// Waiting is zero, so a phase that is never assigned reads as Waiting.
/// </summary>
public enum WaitPhase
{
    Waiting,
    Ready,
    Lapsed,
}

public enum WaitingKind
{
    WebRequest,
    RestorePending,
}

public enum WebWaitState
{
    None,
    Running,
    Ready,
}

public enum WizardField
{
    Password,
    PasswordAgain,
    PartnerName,
    PartnerEmail,
    DisplayName,
}

public enum WizardHow
{
    None,
    Wait,
    Locked,
}

public enum WizardSwitch
{
    EarlyIntent,
    EarlyIntentGrace,
    Redact,
    CoolOff,
    SafeReveal,
}

public enum WordingRefusal
{
    Offline,
    RateLimited,
    Unavailable,
    BadRequest,
}

public enum YouthGlyph
{
    Check,
    Info,
    Warning,
}

/// <summary>
/// Hidden is zero, so a lock that is never assigned reads as Hidden.
/// </summary>
public enum YouthLock
{
    Hidden,
    Locked,
    Unknown,
}

public enum YouthOutcomeKind
{
    Applied,
    Cancelled,
    Refused,
    Failed,
}

public enum YouthPhase
{
    Idle,
    Checking,
    Suggest,
    Same,
    None,
    Refused,
}

/// <summary>
/// Suggest and Same are 1 and 2 here but 2 and 3 in YouthPhase, where None is 4 instead of 0.
/// </summary>
public enum YouthResultKind
{
    None,
    Suggest,
    Same,
    NoSuggestion,
}

public enum YouthTone
{
    Muted,
    Ok,
    Gold,
}
