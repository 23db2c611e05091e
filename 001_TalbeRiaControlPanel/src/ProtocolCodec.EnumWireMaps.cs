/*
 * Converts between the snake_case strings carried in JSON messages and the codec's enum types, and
 * provides small helpers for reading typed fields and rejecting unexpected properties. Parsing
 * goes through TryEnum or TryEnumValue, which read a string field and look it up with one of the
 * *Wire maps. Each TryEnum call overwrites the shared LastEnumError: Malformed when the field is
 * missing or not a string, UnknownKind when the string has no mapping, and null on success.
 * Because every call overwrites it, a caller must read it straight after the failing call.
 * Encoding uses the *Name functions, each of which sends every value without its own arm to one
 * fixed string.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace TalbeRia.ControlPanel;

public static partial class ProtocolCodec
{
    /// <summary>
    /// Returns false when the field is absent, is not a JSON number, or does not fit an unsigned
    /// 16-bit integer, such as 70000, -1 or 1.5; value is then 0.
    /// </summary>
    static bool TryUInt16(JsonElement obj, string name, out ushort value)
    {
        value = 0;
        // The ValueKind test has to come first, because TryGetUInt16 throws on an element that is
        // not a number instead of returning false.
        if (!obj.TryGetProperty(name, out var element) || element.ValueKind != JsonValueKind.Number) return false;
        return element.TryGetUInt16(out value);
    }
    /// <summary>
    /// obj must be a JSON object, since TryGetProperty throws on any other kind. Callers can check
    /// this first with Unknown. For example, {"shield":"youth"} succeeds, {"shield":5} or a missing
    /// "shield" gives Malformed, and {"shield":"adult"} gives UnknownKind.
    /// </summary>
    static bool TryEnum<T>(JsonElement obj, string name,
        Func<string, T?> map, out T? value) where T : struct
    {
        value = null;
        if (!obj.TryGetProperty(name, out var element)) { LastEnumError = Malformed; return false; }
        // A JSON null has ValueKind Null, so it is reported here as Malformed and never reaches
        // the map.
        if (element.ValueKind != JsonValueKind.String) { LastEnumError = Malformed; return false; }
        var text = element.GetString();
        if (text is null) { LastEnumError = Malformed; return false; }
        value = map(text);
        // Only this branch means the field was well formed but carried a string the map does not
        // know. That is why it is the one place that reports UnknownKind.
        if (value is null) { LastEnumError = UnknownKind; return false; }
        // Clearing the error on success stops an earlier failure from being blamed on this field.
        LastEnumError = null;
        return true;
    }
    /// <summary>
    /// Unwraps the nullable result of TryEnum. On failure, value is default(T), which is the enum's
    /// zero value and may be a real member, so callers must act on the returned bool and not on
    /// value.
    /// </summary>
    static bool TryEnumValue<T>(JsonElement obj, string name, Func<string, T?> map, out T value) where T : struct
    {
        if (!TryEnum(obj, name, map, out var maybe) || maybe is null) { value = default; return false; }
        value = maybe.Value;
        return true;
    }
    /// <summary>
    /// The comparison is exact and case-sensitive, so "Role" is not accepted in place of "role".
    /// Every property is checked, repeated names included. An empty object returns false.
    /// </summary>
    static bool HasUnknown(JsonElement obj, params string[] allowed)
    {
        foreach (var property in obj.EnumerateObject())
            if (!allowed.Contains(property.Name)) return true;
        return false;
    }
    /// <summary>
    /// Returns an error string rather than a bool, so a parser can pass the result straight
    /// through. For example, {"role":"agent","x":1} with only "role" allowed gives UnknownField,
    /// and a JSON array gives Malformed.
    /// </summary>
    static string? Unknown(JsonElement obj, params string[] allowed)
    {
        // Checking the kind first also keeps EnumerateObject, which throws on anything that is not
        // an object, from being reached.
        if (obj.ValueKind != JsonValueKind.Object) return Malformed;
        return HasUnknown(obj, allowed) ? UnknownField : null;
    }
    /// <summary>
    /// Counts Unicode scalar values rather than UTF-16 units. An emoji stored as a surrogate pair
    /// counts 1 where Length gives 2. Each ill-formed lone surrogate is enumerated as a replacement
    /// character and counts 1.
    /// </summary>
    static int RuneCount(string value) => value.EnumerateRunes().Count();
    /// <summary>
    /// Matching is exact and case-sensitive, so "Agent" maps to null, which TryEnum reports as
    /// UnknownKind.
    /// </summary>
    static ClientRole? ClientRoleWire(string value) => value switch
    {
        "agent" => ClientRole.Agent,
        "panel" => ClientRole.Panel,
        _ => null };
    /// <summary>
    /// Each *Wire map and its *Name counterpart must be kept in step. A new enum member without an
    /// arm here is rejected on input as UnknownKind, and without an arm in the Name function it is
    /// written out under that function's fallback string.
    /// </summary>
    static ShieldId? ShieldWire(string value) => value switch
    {
        "pornography" => ShieldId.Pornography,
        "early_intent" => ShieldId.EarlyIntent,
        "distraction" => ShieldId.Distraction,
        "youth" => ShieldId.Youth,
        _ => null };
    static ScopeId? ScopeWire(string value) => value switch
    {
        "news" => ScopeId.News,
        "shopping" => ScopeId.Shopping,
        "finance" => ScopeId.Finance,
        "video" => ScopeId.Video,
        "forums" => ScopeId.Forums,
        "gaming" => ScopeId.Gaming,
        "social_media" => ScopeId.SocialMedia,
        _ => null };
    static Health? HealthWire(string value) => value switch
    {
        "ok" => Health.Ok,
        "degraded" => Health.Degraded,
        "review_down" => Health.ReviewDown,
        "license_gap" => Health.LicenseGap,
        _ => null };
    static LockState? LockWire(string value) => value switch
    {
        "none" => LockState.None,
        "tamper_lock" => LockState.TamperLock,
        "settings_freeze" => LockState.SettingsFreeze,
        _ => null };
    static Channel? ChannelWire(string value) => value switch
    {
        "beta" => Channel.Beta,
        "early" => Channel.Early,
        "stable" => Channel.Stable,
        _ => null };
    static QuitReason? QuitReasonWire(string value) => value switch
    {
        "close_vetoed" => QuitReason.CloseVetoed,
        "hung" => QuitReason.Hung,
        "still_showing" => QuitReason.StillShowing,
        _ => null };
    static EventKind? EventKindWire(string value) => value switch
    {
        "closed" => EventKind.Closed,
        "tamper" => EventKind.Tamper,
        "scan_health" => EventKind.ScanHealth,
        _ => null };
    /// <summary>
    /// These fourteen strings round-trip through PurposeName. YouthEdit has no explicit arm there
    /// and is produced by its fallback.
    /// </summary>
    static Purpose? PurposeWire(string value) => value switch
    {
        "weaken" => Purpose.Weaken,
        "stop" => Purpose.Stop,
        "quit" => Purpose.Quit,
        "autostart_off" => Purpose.AutostartOff,
        "setup_reset" => Purpose.SetupReset,
        "full_detail_export" => Purpose.FullDetailExport,
        "clear_history" => Purpose.ClearHistory,
        "tier_change" => Purpose.TierChange,
        "delay_change" => Purpose.DelayChange,
        "credential_change" => Purpose.CredentialChange,
        "youth_edit" => Purpose.YouthEdit,
        "uninstall" => Purpose.Uninstall,
        "upgrade" => Purpose.Upgrade,
        "partner_code" => Purpose.PartnerCode,
        _ => null };
    static WaitPhase? WaitPhaseWire(string value) => value switch
    {
        "waiting" => WaitPhase.Waiting,
        "ready" => WaitPhase.Ready,
        "lapsed" => WaitPhase.Lapsed,
        _ => null };
    /// <summary>
    /// The wire names are the same strings ScopeWireName writes, so General and YouthOnly
    /// round-trip.
    /// </summary>
    static SessionScope? ScopeWireOf(string value) => value switch
    {
        "general" => SessionScope.General,
        "youth_only" => SessionScope.YouthOnly,
        _ => null };
    /// <summary>
    /// Lapsed, and any value outside the listed arms, such as an integer cast to WaitPhase, is
    /// written as "lapsed", so encoding never fails.
    /// </summary>
    static string WaitPhaseName(WaitPhase phase) => phase switch
    {
        WaitPhase.Waiting => "waiting",
        WaitPhase.Ready => "ready",
        _ => "lapsed" };
    /// <summary>
    /// Any value other than General, not only YouthOnly, is written as "youth_only".
    /// </summary>
    static string ScopeWireName(SessionScope scope) => scope == SessionScope.General ? "general" : "youth_only";
    static SupportKind? SupportKindWire(string value) => value switch
    {
        "reset" => SupportKind.Reset,
        "stop" => SupportKind.Stop,
        _ => null };
    /// <summary>
    /// Any value other than Reset is written as "stop".
    /// </summary>
    static string SupportKindName(SupportKind kind) => kind == SupportKind.Reset ? "reset" : "stop";
    static SupportVia? SupportViaWire(string value) => value switch
    {
        "online" => SupportVia.Online,
        "offline" => SupportVia.Offline,
        _ => null };
    static PartnerMode? PartnerModeWire(string value) => value switch
    {
        "key" => PartnerMode.Key,
        "informed" => PartnerMode.Informed,
        _ => null };
    /// <summary>
    /// Any value other than Informed is written as "key".
    /// </summary>
    static string PartnerModeName(PartnerMode mode) => mode == PartnerMode.Informed ? "informed" : "key";
    static AlertsState? AlertsStateWire(string value) => value switch
    {
        "off" => AlertsState.Off,
        "waiting" => AlertsState.Waiting,
        "agreed" => AlertsState.Agreed,
        "declined" => AlertsState.Declined,
        _ => null };
    /// <summary>
    /// Off has no explicit arm and is produced, with any unlisted value, by the fallback.
    /// </summary>
    static string AlertsStateName(AlertsState state) => state switch
    {
        AlertsState.Waiting => "waiting",
        AlertsState.Agreed => "agreed",
        AlertsState.Declined => "declined",
        _ => "off" };
    static InviteState? InviteStateWire(string value) => value switch
    {
        "sending" => InviteState.Sending,
        "waiting" => InviteState.Waiting,
        "expired" => InviteState.Expired,
        "replacing" => InviteState.Replacing,
        _ => null };
    /// <summary>
    /// Expired is the fallback here, so any unlisted value is also sent as "expired".
    /// </summary>
    static string InviteStateName(InviteState state) => state switch
    {
        InviteState.Sending => "sending",
        InviteState.Waiting => "waiting",
        InviteState.Replacing => "replacing",
        _ => "expired" };
    /// <summary>
    /// "unknown" maps to the real member Reason.Unknown. This differs from the null returned for an
    /// unrecognized string, which TryEnum turns into UnknownKind. Every listed string is lowercase
    /// snake_case and must match exactly.
    /// </summary>
    static Reason? ReasonWire(string value) => value switch
    {
        "settings_freeze" => Reason.SettingsFreeze,
        "tamper_lock" => Reason.TamperLock,
        "not_authorized" => Reason.NotAuthorized,
        "youth_only" => Reason.YouthOnly,
        "bad_payload" => Reason.BadPayload,
        "not_configured" => Reason.NotConfigured,
        "autostart_forced" => Reason.AutostartForced,
        "history_locked" => Reason.HistoryLocked,
        "activity_not_cleared" => Reason.ActivityNotCleared,
        "security_field" => Reason.SecurityField,
        "strict_needs_daily_gap" => Reason.StrictNeedsDailyGap,
        "strict_needs_pc_time_zone" => Reason.StrictNeedsPcTimeZone,
        "delay_out_of_bounds" => Reason.DelayOutOfBounds,
        "delay_requires_tier" => Reason.DelayRequiresTier,
        "tier2_has_no_delay" => Reason.Tier2HasNoDelay,
        "cool_off_out_of_bounds" => Reason.CoolOffOutOfBounds,
        "bad_schedule" => Reason.BadSchedule,
        "distraction_both_ways" => Reason.DistractionBothWays,
        "arming_rules" => Reason.ArmingRules,
        "no_license_key" => Reason.NoLicenseKey,
        "license_moved" => Reason.LicenseMoved,
        "mail_not_sent" => Reason.MailNotSent,
        "code_mismatch" => Reason.CodeMismatch,
        "code_invalidated" => Reason.CodeInvalidated,
        "code_attempts_used" => Reason.CodeAttemptsUsed,
        "code_expired" => Reason.CodeExpired,
        "wrong_kind" => Reason.WrongKind,
        "password_rejected" => Reason.PasswordRejected,
        "too_short" => Reason.TooShort,
        "not_finished" => Reason.NotFinished,
        "paused" => Reason.Paused,
        "unverified_time" => Reason.UnverifiedTime,
        "longer_than_one_year" => Reason.LongerThanOneYear,
        "shortens" => Reason.Shortens,
        "confirmation_required" => Reason.ConfirmationRequired,
        "not_positive" => Reason.NotPositive,
        "wait_not_needed" => Reason.WaitNotNeeded,
        "wait_lapsed" => Reason.WaitLapsed,
        "session_not_required" => Reason.SessionNotRequired,
        "session_in_use" => Reason.SessionInUse,
        "wait_in_use" => Reason.WaitInUse,
        "too_many_attempts" => Reason.TooManyAttempts,
        "unknown_account" => Reason.UnknownAccount,
        "license_unreachable" => Reason.LicenseUnreachable,
        "subscription_lapsed" => Reason.SubscriptionLapsed,
        "password_required" => Reason.PasswordRequired,
        "recovery_email_required" => Reason.RecoveryEmailRequired,
        "partner_required" => Reason.PartnerRequired,
        "mail_rate_limited" => Reason.MailRateLimited,
        "mail_unavailable" => Reason.MailUnavailable,
        "mail_undeliverable" => Reason.MailUndeliverable,
        "invalid_email" => Reason.InvalidEmail,
        "invalid_name" => Reason.InvalidName,
        "support_code_invalid" => Reason.SupportCodeInvalid,
        "support_code_expired" => Reason.SupportCodeExpired,
        "support_code_used" => Reason.SupportCodeUsed,
        "support_code_wrong_pc" => Reason.SupportCodeWrongPc,
        "support_code_unverified_time" => Reason.SupportCodeUnverifiedTime,
        "support_code_offline" => Reason.SupportCodeOffline,
        "wording_not_checked" => Reason.WordingNotChecked,
        "partner_pending" => Reason.PartnerPending,
        "silence_out_of_bounds" => Reason.SilenceOutOfBounds,
        "update_offline" => Reason.UpdateOffline,
        "too_many_schedules" => Reason.TooManySchedules,
        "partner_change_in_progress" => Reason.PartnerChangeInProgress,
        "recovery_email_youth_armed" => Reason.RecoveryEmailYouthArmed,
        "summary_changed" => Reason.SummaryChanged,
        "choice_needed" => Reason.ChoiceNeeded,
        "key_frozen" => Reason.KeyFrozen,
        "feedback_hold_gone" => Reason.FeedbackHoldGone,
        "master_password_required" => Reason.MasterPasswordRequired,
        "master_password_wrong" => Reason.MasterPasswordWrong,
        "preview_locked" => Reason.PreviewLocked,
        "report_rate_limited" => Reason.ReportRateLimited,
        "question_set_changed" => Reason.QuestionSetChanged,
        "report_send_failed" => Reason.ReportSendFailed,
        "about_time_item" => Reason.AboutTimeItem,
        "about_not_allowed" => Reason.AboutNotAllowed,
        "excluded_browser" => Reason.ExcludedBrowser,
        "excluded_platform" => Reason.ExcludedPlatform,
        "excluded_duplicate" => Reason.ExcludedDuplicate,
        "excluded_full" => Reason.ExcludedFull,
        "excluded_unsigned" => Reason.ExcludedUnsigned,
        "excluded_user_writable" => Reason.ExcludedUserWritable,
        "excluded_open_to_code" => Reason.ExcludedOpenToCode,
        "excluded_not_found" => Reason.ExcludedNotFound,
        "offline" => Reason.Offline,
        "server_error" => Reason.ServerError,
        "rate_limited" => Reason.RateLimited,
        "code_wrong" => Reason.CodeWrong,
        "expired" => Reason.Expired,
        "denied" => Reason.Denied,
        "no_account" => Reason.NoAccount,
        "plan_full" => Reason.PlanFull,
        "pairing_invalid" => Reason.PairingInvalid,
        "pairing_attempts_used" => Reason.PairingAttemptsUsed,
        "device_protected" => Reason.DeviceProtected,
        "not_removable" => Reason.NotRemovable,
        "device_locked" => Reason.DeviceLocked,
        "settings_file_invalid" => Reason.SettingsFileInvalid,
        "signed_in_elsewhere" => Reason.SignedInElsewhere,
        "terms_needed" => Reason.TermsNeeded,
        "code_invalid" => Reason.CodeInvalid,
        "sign_in_code_wrong" => Reason.SignInCodeWrong,
        "unknown" => Reason.Unknown,
        _ => null };
    /// <summary>
    /// The first five arms match on the same constants that TryEnum writes into LastEnumError and
    /// that Unknown returns. An error code produced while parsing therefore maps back to the
    /// matching ErrorCode. Because they are used as switch patterns, these names must be
    /// compile-time constant strings.
    /// </summary>
    static ErrorCode? ErrorWire(string value) => value switch
    {
        Malformed => ErrorCode.Malformed,
        UnknownField => ErrorCode.UnknownField,
        UnknownKind => ErrorCode.UnknownKind,
        WrongVersion => ErrorCode.WrongVersion,
        Oversize => ErrorCode.Oversize,
        "refused" => ErrorCode.Refused,
        _ => null };
    /// <summary>
    /// Youth comes from the fallback, so an unlisted value is also written as "youth".
    /// </summary>
    static string ShieldName(ShieldId shield) => shield switch
    {
        ShieldId.Pornography => "pornography",
        ShieldId.EarlyIntent => "early_intent",
        ShieldId.Distraction => "distraction",
        _ => "youth" };
    /// <summary>
    /// SocialMedia comes from the fallback. The other six members, and "social_media" itself,
    /// round-trip through ScopeWire.
    /// </summary>
    static string ScopeName(ScopeId scope) => scope switch
    {
        ScopeId.News => "news",
        ScopeId.Shopping => "shopping",
        ScopeId.Finance => "finance",
        ScopeId.Video => "video",
        ScopeId.Forums => "forums",
        ScopeId.Gaming => "gaming",
        _ => "social_media" };
    /// <summary>
    /// LicenseGap, and any unlisted value, is written as "license_gap".
    /// </summary>
    static string HealthName(Health health) => health switch
    {
        Health.Ok => "ok",
        Health.Degraded => "degraded",
        Health.ReviewDown => "review_down",
        _ => "license_gap" };
    /// <summary>
    /// SettingsFreeze, and any unlisted value, is written as "settings_freeze".
    /// </summary>
    static string LockName(LockState lockState) => lockState switch
    {
        LockState.None => "none",
        LockState.TamperLock => "tamper_lock",
        _ => "settings_freeze" };
    /// <summary>
    /// Stable, and any unlisted value, is written as "stable".
    /// </summary>
    static string ChannelName(Channel channel) => channel switch
    {
        Channel.Beta => "beta",
        Channel.Early => "early",
        _ => "stable" };
    /// <summary>
    /// StillShowing, and any unlisted value, is written as "still_showing".
    /// </summary>
    static string QuitReasonName(QuitReason reason) => reason switch
    {
        QuitReason.CloseVetoed => "close_vetoed",
        QuitReason.Hung => "hung",
        _ => "still_showing" };
    /// <summary>
    /// ScanHealth, and any unlisted value, is written as "scan_health".
    /// </summary>
    static string EventName(EventKind kind) => kind switch
    {
        EventKind.Closed => "closed",
        EventKind.Tamper => "tamper",
        _ => "scan_health" };
    /// <summary>
    /// YouthEdit and any unlisted value fall to "youth_edit". A new Purpose member therefore needs
    /// an arm here, or it will be sent as "youth_edit".
    /// </summary>
    static string PurposeName(Purpose purpose) => purpose switch
    {
        Purpose.Weaken => "weaken",
        Purpose.Stop => "stop",
        Purpose.Quit => "quit",
        Purpose.AutostartOff => "autostart_off",
        Purpose.SetupReset => "setup_reset",
        Purpose.FullDetailExport => "full_detail_export",
        Purpose.ClearHistory => "clear_history",
        Purpose.TierChange => "tier_change",
        Purpose.DelayChange => "delay_change",
        Purpose.CredentialChange => "credential_change",
        Purpose.Uninstall => "uninstall",
        Purpose.Upgrade => "upgrade",
        Purpose.PartnerCode => "partner_code",
        _ => "youth_edit" };
}
