namespace TalbeRia.ControlPanel;

// The enums from A to P; Enums.cs holds the rest. Where the wire or a default relies on a value,
// the zero member is first.

public enum AboutOutcomeKind
{
    Nothing,
    Done,
    Duplicate,
    TooLong,
    Full,
    Skipped,
    Waiting,
    TimeRefused,
    NotAllowed,
    Refused,
    Suggest,
}

public enum AccountLoad
{
    Idle,
    Unknown,
    Loading,
    Loaded,
    Offline,
    NeverLoaded,
    SignedOut,
}

/// <summary>A missing plan reads as Personal.</summary>
public enum AccountPlan
{
    Personal,
    Family,
    Beta,
    Comp,
}

public enum ActivityAccountKind
{
    Unknown,
    NotRecorded,
    Standard,
    Youth,
    Administrator,
}

public enum AlertsState
{
    Off,
    Waiting,
    Agreed,
    Declined,
}

public enum BannerKind
{
    Checking,
    Active,
    NotRunning,
    Reconnecting,
    ReviewDown,
    LicenseGap,
    KeptOffline,
    ShieldsDown,
}

public enum BundleKind
{
    Redacted,
    Full,
}

public enum Channel
{
    Stable,
    Early,
    Beta,
}

public enum ClientRole
{
    Agent,
    Panel,
}

public enum CommitmentLock
{
    Free,
    Session,
    Locked,
    Frozen,
}

public enum ConfirmKind
{
    Important,
    Danger,
    Unlock,
    GateOnly,
    GateThenCode,
}

public enum ConfirmResult
{
    Confirmed,
    Cancelled,
}

/// <summary>Which number of the cool-off sentence is meant: close count, window or block minutes.</summary>
public enum CoolOffNumber
{
    Count,
    Window,
    Block,
}

public enum CredentialChange
{
    Password,
    RecoveryEmail,
    Partner,
}

public enum DashUlyssesState
{
    Start,
    Sealed,
    HeldBySchedule,
}

public enum DelayMode
{
    Unavailable,
    NotUsed,
    Choose,
}

public enum DevicePlatform
{
    Windows,
    Macos,
    Android,
}

public enum DiffKind
{
    Same,
    Removed,
    Added,
}

/// <summary>None must stay zero: drafts and snapshots rely on default meaning "nothing pending".</summary>
public enum DistractionPending
{
    None,
    FromNothing,
    FromMain,
}

public enum ErrorCode
{
    Malformed,
    UnknownField,
    UnknownKind,
    WrongVersion,
    Oversize,
    Refused,
}

public enum EventKind
{
    Closed,
    Tamper,
    ScanHealth,
}

public enum ExcludedStanding
{
    Changed,
    NowBrowser,
    PlatformApp,
}

public enum FrameSplitKind
{
    NeedMore,
    Oversize,
    Ready,
}

public enum FrozenReason
{
    Ulysses,
}

/// <summary>Any health not listed in DisplayComputer shows Active.</summary>
public enum Health
{
    Ok,
    Degraded,
    ReviewDown,
    LicenseGap,
}

public enum HeroTone
{
    Muted,
    Emerald,
    Gold,
    Danger,
}

public enum InviteState
{
    Sending,
    Waiting,
    Expired,
    Replacing,
}

/// <summary>None must stay zero: default means "no intent".</summary>
public enum LaunchIntent
{
    None,
    Activate,
    Deactivate,
    Quit,
    Report,
}

public enum LockRowKind
{
    NoLock,
    Locked,
    Waiting,
    Ready,
    Unlocked,
    Frozen,
}

public enum LockScreenMode
{
    Password,
    SetPassword,
    Lockout,
    Down,
}

public enum LockState
{
    None,
    TamperLock,
    SettingsFreeze,
}

/// <summary>None must stay zero: default means "no button".</summary>
public enum NoticeAction
{
    None,
    OpenDashboard,
}

/// <summary>None is the "no notice" value.</summary>
public enum NoticeSeverity
{
    None,
    Info,
    Success,
    Warning,
    Error,
    Problem,
    Lock,
}

public enum NowKind
{
    LockedHours,
    Youth,
    Session,
    Wait,
    Ready,
    Lapsed,
}

/// <summary>
/// Closed is zero ("no page"). The rail pages follow in the order the rail shows them; FirstRun
/// comes after them.
/// </summary>
public enum PanelPage
{
    Closed,
    Dashboard,
    Shields,
    Schedules,
    Youth,
    Commitment,
    Preferences,
    Account,
    FirstRun,
}

/// <summary>
/// The wire knows two modes, "key" and "informed". Key is zero and the default.
/// </summary>
public enum PartnerMode
{
    Key,
    Informed,
}

public enum PeopleMode
{
    None,
    Local,
    Recovery,
    Partner,
}

public enum PermissionWord
{
    On,
    Off,
    NotAsked,
    Unknown,
}

public enum PhaseIcon
{
    Success,
    Info,
    Ring,
    Refresh,
    Error,
}

public enum PickState
{
    Pickable,
    Browser,
    Platform,
    Excluded,
    Unsigned,
    UserInstalled,
}

public enum PillTone
{
    Neutral,
    Ok,
    Caution,
    Down,
}

public enum PlaceChoice
{
    HalfFinishedSignIn,
    Frozen,
}

/// <summary>The order matches the PlatformFlags fields.</summary>
public enum PlatformId
{
    X,
    Facebook,
    Instagram,
    Reddit,
    Tiktok,
    Youtube,
    Linkedin,
}

/// <summary>None (zero) is "no anchor"; the others are the places a tip can point at.</summary>
public enum PreferencesAnchor
{
    None,
    Redact,
    Retention,
    Channel,
    BundleRedacted,
    BundleFull,
}
