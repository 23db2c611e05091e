/*
 * Holds one immutable snapshot of the service's state as init-only properties, so a new snapshot
 * is built with an object initializer or a with-expression instead of changing an existing one.
 * The list properties start as empty arrays and the string properties as empty strings, so readers
 * get an empty value rather than null unless a caller sets null explicitly. A few properties are
 * not stored but computed on each read: the unlock route comes from Tier, PartnerMode and DelayMs,
 * and two flags come from UnlockWait and Session.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace TalbeRia.ControlPanel;

public sealed record ServiceStatus
{
    public bool Monitoring { get; init; }
    public Health Health { get; init; }
    /// <summary>
    /// Shields starts with all four flags false instead of the type's default value.
    /// </summary>
    public ShieldFlags Shields { get; init; } = new(false, false, false, false);
    public LockState Lock { get; init; }
    public int Tier { get; init; }
    public ulong PolicyVersion { get; init; }
    public Channel Channel { get; init; }
    public SettingsStatus Settings { get; init; } = SettingsStatus.Initial;
    public ScopeFlags Scopes { get; init; } = ScopeFlags.AllOff;
    public DistractionStatus DistractionWay { get; init; }
    public DistractionScore Distraction { get; init; }
    public ulong DelayMs { get; init; }
    public PartnerMode PartnerMode { get; init; }
    /// <summary>
    /// True only at Tier 2 or higher with PartnerMode.Key, so Tier 0 and Tier 1 never give true
    /// here.
    /// </summary>
    public bool PartnerCodeOnly => Tier >= 2 && PartnerMode == PartnerMode.Key;
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this reads Tier == 1 || (Tier &gt;= 2 &amp;&amp;
    /// Informed). Tier 1 unlocks by password whatever the mode. Tier 3 with Key gives false here
    /// and true for PartnerCodeOnly, and Tier 0 gives false for both.
    /// </summary>
    public bool UnlocksByPassword => Tier == 1 || Tier >= 2 && PartnerMode == PartnerMode.Informed;
    /// <summary>
    /// A wait counts only on the password route. DelayMs 5000 at Tier 1 gives true, while the same
    /// delay at Tier 2 with PartnerMode.Key gives false.
    /// </summary>
    public bool WaitsToUnlock => DelayMs > 0 && UnlocksByPassword;
    public bool TamperLock { get; init; }
    public bool SettingsFreeze { get; init; }
    public bool YouthArmed { get; init; }
    public SessionInfo Session { get; init; }
    public UnlockWait UnlockWait { get; init; }
    public ulong? PasswordLockoutRemainingMs { get; init; }
    public ulong? UlyssesRemainingMs { get; init; }
    public bool UlyssesPaused { get; init; }
    public IReadOnlyList<HoldSpan> Holds { get; init; } = Array.Empty<HoldSpan>();
    public bool PasswordSet { get; init; }
    public bool PasswordResetPending { get; init; }
    public bool PartnerSaved { get; init; }
    public string PartnerName { get; init; } = string.Empty;
    public string PartnerMasked { get; init; } = string.Empty;
    public RecoveryStatus Recovery { get; init; }
    public PartnerPending PartnerPending { get; init; }
    public bool PartnerChangeRefused { get; init; }
    public bool RecoveryChangeRefused { get; init; }
    public PartnerHint PartnerHint { get; init; }
    /// <summary>
    /// Defaults to 3 when the initializer does not set it.
    /// </summary>
    public byte SilenceAlertDays { get; init; } = 3;
    public PartnerAlerts PartnerAlerts { get; init; }
    public ushort UlyssesCapDays { get; init; }
    public bool CallerIsAdmin { get; init; }
    public IReadOnlyList<ScheduleDraft> Schedules { get; init; } = Array.Empty<ScheduleDraft>();
    public UpdateStatus Update { get; init; }
    public PlatformFlags Platforms { get; init; } = PlatformFlags.None;
    public Enforced Enforced { get; init; } = Enforced.None;
    public RecommendedLines RecommendedLines { get; init; }
    public bool SystemLockdown { get; init; }
    /// <summary>
    /// Unlike the other stored bool properties, which default to false, Autostart defaults to true.
    /// </summary>
    public bool Autostart { get; init; } = true;
    public IReadOnlyList<YouthProfile> Youth { get; init; } = Array.Empty<YouthProfile>();
    public IReadOnlyList<AccountRow> Accounts { get; init; } = Array.Empty<AccountRow>();
    public IReadOnlyList<PermissionReading> Permissions { get; init; } = Array.Empty<PermissionReading>();
    public IReadOnlyList<YouthMissing> YouthMissing { get; init; } = Array.Empty<YouthMissing>();
    public bool YouthNoProfile { get; init; }
    public bool YouthOffered { get; init; }
    public bool KeptOffline { get; init; }
    public ulong EarlyIntentStrictLeftMs { get; init; }
    public IReadOnlyList<AboutItem> About { get; init; } = Array.Empty<AboutItem>();
    public IReadOnlyList<ExcludedApp> ExcludedApps { get; init; } = Array.Empty<ExcludedApp>();
    public bool FirstRun { get; init; }
    public bool LicenseMoved { get; init; }
    public SignInStatus SignIn { get; init; }
    public string PlanEndedAt { get; init; } = string.Empty;
    public IReadOnlyList<WebRequestStatus> WebRequests { get; init; } = Array.Empty<WebRequestStatus>();
    public RestorePending RestorePending { get; init; }
    public SupportEvent SupportEvent { get; init; }
    public uint SupportReportsPending { get; init; }
    public string SupportId { get; init; } = string.Empty;
    public bool SupportTokenPending { get; init; }
    public string QuestionSet { get; init; } = string.Empty;
    /// <summary>
    /// The property pattern matches only when UnlockWait holds a value and binds it to w to read
    /// CanActivate. Otherwise the result is false.
    /// </summary>
    public bool ActivateEnabled => UnlockWait is { } w && w.CanActivate;
    /// <summary>
    /// Uses the same pattern for Session. It is false when there is no session value and true only
    /// for SessionScope.General.
    /// </summary>
    public bool GeneralSessionOpen => Session is { } s && s.Scope == SessionScope.General;
}
