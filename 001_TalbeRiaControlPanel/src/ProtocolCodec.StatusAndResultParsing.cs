/*
 * Decodes the JSON bodies of status and result messages into ProtocolBody values wrapped in
 * DecodeResult, which either carries the value or a failure text. ParseStatus first demands a core
 * set of status fields, then reads each later field, giving it a default when the key is absent
 * and failing the whole status when the key is present but its value does not parse. It then
 * cross-checks the youth flags and assembles one ServiceStatus. The result parsers switch on an
 * "outcome" string and hand each case to a small sub-parser that returns null on failure. Every
 * failure path reports the shared static LastEnumError when it is set and falls back to Malformed
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

#pragma warning disable CA1307, CA1865, IDE0079, IDE0046, IDE0060

namespace TalbeRia.ControlPanel;

public static partial class ProtocolCodec
{
    /// <summary>
    /// Builds a ServiceStatus from a status body. The checks run in a fixed order and the first
    /// failure returns at once, so no partial status is ever produced. Apart from the required
    /// core, each field follows one pattern: an absent key keeps the default set just before it,
    /// and a present key with a bad value fails the decode.
    /// </summary>
    private static DecodeResult<ProtocolBody> ParseStatus(JsonElement body)
    {
        // These fields have no default, so each must be present and valid. The || chain
        // short-circuits: if "monitoring" fails, nothing after it is read. "shields" is fetched as
        // an element first because TryShields works on that element rather than on the body.
        if (!TryBool(body, "monitoring", out var monitoring) ||
            !TryEnumValue<Health>(body, "health", HealthWire, out var health) ||
            !body.TryGetProperty("shields", out var shieldsElement) ||
            !TryShields(shieldsElement, out var shields) ||
            !TryEnumValue<LockState>(body, "lock", LockWire, out var lockState) ||
            !TryTier(body, out var tier) ||
            !TryUInt64(body, "policy_version", out var policyVersion) ||
            !TryEnumValue<Channel>(body, "channel", ChannelWire, out var channel))
        {
            // An enum helper may have left a specific text in LastEnumError; when it is null the
            // generic Malformed text is reported instead.
            return DecodeResult<ProtocolBody>.Fail(LastEnumError ?? Malformed);
        }

        // "settings" is also required and is read apart from the core block, but it fails in the
        // same way.
        if (!body.TryGetProperty("settings", out var settingsElement) ||
            !TrySettings(settingsElement, out var settings))
        {
            return DecodeResult<ProtocolBody>.Fail(LastEnumError ?? Malformed);
        }

        // Scopes must be read before "distraction", because TryDistractionStatus is given the
        // parsed scopes. An absent key leaves AllOff in place.
        var scopes = ScopeFlags.AllOff;
        if (body.TryGetProperty("scopes", out var scopesElement) && !TryScopes(scopesElement, out scopes))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        DistractionStatus? distractionWay = null;
        // Only a present "distraction" object is validated; the result ends up in DistractionWay,
        // not in Distraction.
        if (body.TryGetProperty("distraction", out var distractionElement) &&
            !TryDistractionStatus(distractionElement, scopes, out distractionWay))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        DistractionScore? distractionScore = null;
        // The "distraction_score" key feeds the Distraction property. The separate parsedScore
        // variable means distractionScore stays null unless parsing succeeds.
        if (body.TryGetProperty("distraction_score", out var scoreElement))
        {
            if (!TryScore(scoreElement, out var parsedScore))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            distractionScore = parsedScore;
        }

        var delayMs = 0UL;
        // Checking for the key first separates absent, which keeps 0, from present-but-invalid,
        // which fails. Calling TryUInt64 alone would not draw that line.
        if (body.TryGetProperty("delay_ms", out _) && !TryUInt64(body, "delay_ms", out delayMs))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        // An absent mode means a service that predates it, and it was always Key.
        var partnerMode = PartnerMode.Key;
        // The same presence-then-parse pattern is used here, but the failure reports LastEnumError
        // because an unknown mode string is an enum error.
        if (body.TryGetProperty("partner_mode", out _) &&
            !TryEnumValue<PartnerMode>(body, "partner_mode", PartnerModeWire, out partnerMode))
        {
            return DecodeResult<ProtocolBody>.Fail(LastEnumError ?? Malformed);
        }

        // Every field added since the panel first shipped reads absent as it did
        // before, so one that predates a flag still parses.
        var tamperLock = false;
        var settingsFreeze = false;
        var youthArmed = false;
        var ulyssesPaused = false;
        var passwordSet = false;
        var passwordResetPending = false;
        var partnerSaved = false;
        var firstRun = false;
        var licenseMoved = false;
        string? partnerName = null;
        string? partnerMasked = null;
        // Each optional helper gets its variable by ref, already set to the default above, and
        // returns false only to fail the decode. The chain stops at the first such failure.
        if (!TryOptionalBool(body, "tamper_lock", ref tamperLock) ||
            !TryOptionalBool(body, "settings_freeze", ref settingsFreeze) ||
            !TryOptionalBool(body, "youth_armed", ref youthArmed) ||
            !TryOptionalBool(body, "ulysses_paused", ref ulyssesPaused) ||
            !TryOptionalBool(body, "password_set", ref passwordSet) ||
            !TryOptionalBool(body, "password_reset_pending", ref passwordResetPending) ||
            !TryOptionalBool(body, "partner_saved", ref partnerSaved) ||
            !TryOptionalBool(body, "first_run", ref firstRun) ||
            !TryOptionalBool(body, "license_moved", ref licenseMoved) ||
            !TryOptionalString(body, "partner_name", ref partnerName) ||
            !TryOptionalString(body, "partner_masked", ref partnerMasked))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        PartnerPending? partnerPending = null;
        if (body.TryGetProperty("partner_pending", out var pendingElement))
        {
            // The helpers that return string? signal success with null and failure with the text
            // to report, which is passed on unchanged.
            var error = TryPartnerPending(pendingElement, out var pending);
            if (error is not null)
            {
                return DecodeResult<ProtocolBody>.Fail(error);
            }
            partnerPending = pending;
        }

        PartnerHint? partnerHint = null;
        if (body.TryGetProperty("partner_hint", out var hintElement))
        {
            // A hint must be a JSON object with a "masked" string. A missing "masked" fails the
            // hint even though "name" is optional.
            if (hintElement.ValueKind != JsonValueKind.Object ||
                !TryString(hintElement, "masked", out var hintMasked))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            string? hintName = null;
            if (!TryOptionalString(hintElement, "name", ref hintName))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            partnerHint = new PartnerHint(hintMasked, hintName);
        }

        RecoveryStatus? recovery = null;
        if (body.TryGetProperty("recovery", out var recoveryElement))
        {
            // A recovery block needs a masked email that also passes IsMasked, plus an
            // "is_account" bool. Any one missing or invalid fails the whole status.
            if (recoveryElement.ValueKind != JsonValueKind.Object ||
                !TryString(recoveryElement, "email_masked", out var emailMasked) ||
                !IsMasked(emailMasked) ||
                !TryBool(recoveryElement, "is_account", out var isAccount))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            recovery = new RecoveryStatus(emailMasked, isAccount);
        }

        var partnerChangeRefused = false;
        // When absent, both refusal flags read as false. When present, each must parse as a bool.
        if (body.TryGetProperty("partner_change_refused", out _) &&
            !TryBool(body, "partner_change_refused", out partnerChangeRefused))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        var recoveryChangeRefused = false;
        if (body.TryGetProperty("recovery_change_refused", out _) &&
            !TryBool(body, "recovery_change_refused", out recoveryChangeRefused))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        // The default is 3 days. A present value must be an unsigned integer of at most 255 so the
        // byte cast cannot wrap: 255 is kept, while 300 fails as Malformed.
        var silenceAlertDays = (byte)3;
        if (body.TryGetProperty("silence_alert_days", out _))
        {
            if (!TryUInt64(body, "silence_alert_days", out var denominator) || denominator > 255)
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            silenceAlertDays = (byte)denominator;
        }

        PartnerAlerts? partnerAlerts = null;
        if (body.TryGetProperty("partner_alerts", out var alertsElement))
        {
            // "on" and "details" are checked first and report Malformed. The "state" enum is
            // checked on its own so that its failure can report LastEnumError.
            if (alertsElement.ValueKind != JsonValueKind.Object ||
                !TryBool(alertsElement, "on", out var alertsOn) ||
                !TryBool(alertsElement, "details", out var details))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            if (!TryEnumValue<AlertsState>(alertsElement, "state", AlertsStateWire, out var alertsState))
            {
                return DecodeResult<ProtocolBody>.Fail(LastEnumError ?? Malformed);
            }
            partnerAlerts = new PartnerAlerts(alertsOn, details, alertsState);
        }

        SessionInfo? session = null;
        if (body.TryGetProperty("session", out var sessionElement))
        {
            // Inside a present session, "scope" is mapped through ScopeWireOf and "remaining_ms"
            // is required. Either failing rejects the status.
            if (!TryEnumValue<SessionScope>(sessionElement, "scope", ScopeWireOf, out var scope))
            {
                return DecodeResult<ProtocolBody>.Fail(LastEnumError ?? Malformed);
            }
            if (!TryUInt64(sessionElement, "remaining_ms", out var remaining))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            session = new SessionInfo(scope, remaining);
        }

        UnlockWait? unlockWait = null;
        if (body.TryGetProperty("unlock_wait", out var waitElement))
        {
            // The unlock wait goes through the error-string helper, so its specific failure text
            // is passed through unchanged.
            var error = TryWait(waitElement, out var wait);
            if (error is not null)
            {
                return DecodeResult<ProtocolBody>.Fail(error);
            }
            unlockWait = wait;
        }

        // Being nullable keeps absent apart from zero: an absent key gives null, while
        // {"password_lockout_remaining_ms":0} gives 0.
        ulong? passwordLockoutRemainingMs = null;
        if (body.TryGetProperty("password_lockout_remaining_ms", out _))
        {
            if (!TryUInt64(body, "password_lockout_remaining_ms", out var lockoutValue))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            passwordLockoutRemainingMs = lockoutValue;
        }

        ulong? ulyssesRemainingMs = null;
        // The same absent-is-null rule as the password lockout applies to the Ulysses countdown.
        if (body.TryGetProperty("ulysses_remaining_ms", out _))
        {
            if (!TryUInt64(body, "ulysses_remaining_ms", out var ulyssesValue))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            ulyssesRemainingMs = ulyssesValue;
        }

        // Holds is an empty list when absent, never null. A present "holds" must be a JSON array.
        var holds = new List<HoldSpan>();
        if (body.TryGetProperty("holds", out var holdsElement))
        {
            if (holdsElement.ValueKind != JsonValueKind.Array)
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            foreach (var hold in holdsElement.EnumerateArray())
            {
                // A service that predates the delayed start omits the offset.
                var startsInMs = 0UL;
                // Each hold must be an object with "ends_in_ms". "starts_in_ms" is optional, so
                // {"ends_in_ms":5000} becomes HoldSpan(0, 5000). A present start that does not
                // parse fails the whole status.
                if (hold.ValueKind != JsonValueKind.Object ||
                    (hold.TryGetProperty("starts_in_ms", out _) &&
                        !TryUInt64(hold, "starts_in_ms", out startsInMs)) ||
                    !TryUInt64(hold, "ends_in_ms", out var endsInMs))
                {
                    return DecodeResult<ProtocolBody>.Fail(Malformed);
                }
                holds.Add(new HoldSpan(startsInMs, endsInMs));
            }
        }

        var ulyssesCapDays = (ushort)0;
        // The cap defaults to 0. A present value above 65535 fails rather than being truncated by
        // the ushort cast.
        if (body.TryGetProperty("ulysses_cap_days", out _))
        {
            if (!TryUInt64(body, "ulysses_cap_days", out var cap) || cap > ushort.MaxValue)
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            ulyssesCapDays = (ushort)cap;
        }

        // Older services report nothing here; the panel then assumes the normal
        // account.
        var callerIsAdmin = false;
        if (!TryOptionalBool(body, "caller_is_admin", ref callerIsAdmin))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        // Schedules are all-or-nothing: one bad entry fails the whole status instead of being
        // skipped.
        var schedules = new List<ScheduleDraft>();
        if (body.TryGetProperty("schedules", out var schedulesElement))
        {
            if (schedulesElement.ValueKind != JsonValueKind.Array)
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            foreach (var entry in schedulesElement.EnumerateArray())
            {
                if (!TrySchedule(entry, out var schedule))
                {
                    return DecodeResult<ProtocolBody>.Fail(Malformed);
                }
                schedules.Add(schedule);
            }
        }

        UpdateStatus? updateStatus = null;
        if (body.TryGetProperty("update", out var updateElement))
        {
            // A present "update" must pass TryUpdate; an absent one leaves Update null.
            if (!TryUpdate(updateElement, out var update))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            updateStatus = update;
        }

        var platforms = PlatformFlags.None;
        // Platforms default to None when the key is absent.
        if (body.TryGetProperty("platforms", out var platformsElement) &&
            !TryPlatforms(platformsElement, out platforms))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        // Older services predate the block and protect nothing through it.
        var enforced = Enforced.None;
        if (body.TryGetProperty("enforced", out var enforcedElement) &&
            !TryEnforced(enforcedElement, out enforced))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        RecommendedLines? recommended = null;
        if (body.TryGetProperty("recommended_lines", out var recommendedElement))
        {
            // Both milli values are required and must pass Sensitivity.IsLine; only after that
            // check are they cast to ushort.
            if (!TryUInt64(recommendedElement, "early_intent_milli", out var early) ||
                !TryUInt64(recommendedElement, "distraction_milli", out var distraction) ||
                !Sensitivity.IsLine(early) || !Sensitivity.IsLine(distraction))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            recommended = new RecommendedLines((ushort)early, (ushort)distraction);
        }

        var systemLockdown = false;
        if (!TryOptionalBool(body, "system_lockdown", ref systemLockdown))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        // A service that never reported startup still survives a restart; absence
        // means on, the setting's neutral default.
        var autostart = true;
        // Unlike the other optional bools, autostart defaults to true. It uses TryBool after a
        // presence check rather than TryOptionalBool.
        if (body.TryGetProperty("autostart", out _) &&
            !TryBool(body, "autostart", out autostart))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        var youth = new List<YouthProfile>();
        if (body.TryGetProperty("youth", out var youthElement))
        {
            if (youthElement.ValueKind != JsonValueKind.Array)
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            // Youth profiles are all-or-nothing like schedules: one bad entry fails the whole
            // status.
            foreach (var entry in youthElement.EnumerateArray())
            {
                if (!TryYouth(entry, out var profile))
                {
                    return DecodeResult<ProtocolBody>.Fail(Malformed);
                }
                youth.Add(profile);
            }
        }

        var accounts = new List<AccountRow>();
        if (body.TryGetProperty("accounts", out var accountsElement))
        {
            if (accountsElement.ValueKind != JsonValueKind.Array)
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            foreach (var entry in accountsElement.EnumerateArray())
            {
                // Each account row needs "sid" and "name" strings. "admin" is optional and
                // defaults to false.
                if (!TryString(entry, "sid", out var rowSid) ||
                    !TryString(entry, "name", out var rowName))
                {
                    return DecodeResult<ProtocolBody>.Fail(Malformed);
                }
                var admin = false;
                if (!TryOptionalBool(entry, "admin", ref admin))
                {
                    return DecodeResult<ProtocolBody>.Fail(Malformed);
                }
                accounts.Add(new AccountRow(rowSid, rowName, admin));
            }
        }

        SupportEvent? supportEvent = null;
        if (body.TryGetProperty("support_event", out var eventElement))
        {
            // The support event uses the error-string helper, so its kind and via enum errors come
            // through as reported.
            var error = TrySupportEvent(eventElement, out var parsed);
            if (error is not null)
            {
                return DecodeResult<ProtocolBody>.Fail(error);
            }
            supportEvent = parsed;
        }

        var supportReportsPending = 0U;
        // The pending report count defaults to 0 and, when present, must parse through
        // TryUInt32Value.
        if (body.TryGetProperty("support_reports_pending", out _) &&
            !TryUInt32Value(body, "support_reports_pending", out supportReportsPending))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        var supportTokenPending = false;
        if (!TryOptionalBool(body, "support_token_pending", ref supportTokenPending))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        var supportId = string.Empty;
        // An absent key or an empty string both give an empty id, and empty is accepted as is. A
        // non-empty id must pass VersionLabel. A present non-string value fails.
        if (body.TryGetProperty("support_id", out var idElement))
        {
            if (idElement.ValueKind != JsonValueKind.String)
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            supportId = idElement.GetString() ?? string.Empty;
            if (supportId.Length > 0 && !VersionLabel(supportId))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
        }

        var questionSet = string.Empty;
        // The question set follows the same rule as the support id: an empty value is accepted,
        // and a non-empty one must pass VersionLabel.
        if (body.TryGetProperty("question_set", out var questionElement))
        {
            if (questionElement.ValueKind != JsonValueKind.String)
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            questionSet = questionElement.GetString() ?? string.Empty;
            if (questionSet.Length > 0 && !VersionLabel(questionSet))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
        }

        // A helper error is reported as given. A list that parses but fails
        // PermissionReadingsValid reports Malformed, since permissionsError is null in that case.
        var permissionsError = TryPermissionList(body, "permissions", out var permissions);
        if (permissionsError is not null || !PermissionReadingsValid(permissions))
        {
            return DecodeResult<ProtocolBody>.Fail(permissionsError ?? Malformed);
        }

        // The youth-missing list is read before the youth flags below, which check its Count.
        var youthMissingError = TryYouthMissingList(body, out var youthMissing);
        if (youthMissingError is not null)
        {
            return DecodeResult<ProtocolBody>.Fail(youthMissingError);
        }

        var aboutError = TryAboutList(body, out var about);
        if (aboutError is not null)
        {
            return DecodeResult<ProtocolBody>.Fail(aboutError);
        }

        // The excluded app list helper is given the key name and the flag true; its error text is
        // passed through unchanged.
        var excludedError = TryExcludedAppList(body, "excluded_apps", true, out var excluded);
        if (excludedError is not null)
        {
            return DecodeResult<ProtocolBody>.Fail(excludedError);
        }

        // LastEnumError is cleared here so that a failure in TryStatusSignIn can report only an
        // enum error raised during that call, and Malformed otherwise.
        LastEnumError = null;
        if (!TryStatusSignIn(body, out var signIn, out var planEndedAt))
        {
            return DecodeResult<ProtocolBody>.Fail(LastEnumError ?? Malformed);
        }

        // The web settings helper returns only a bool, so any failure there reports Malformed.
        if (!TryStatusWebSettings(body, out var webRequests, out var webRestorePending))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        var youthNoProfile = false;
        // A body that says there is no youth profile while also listing missing youth items
        // contradicts itself and is rejected.
        if (!TryOptionalBool(body, "youth_no_profile", ref youthNoProfile) ||
            (youthNoProfile && youthMissing.Count > 0))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        var youthOffered = false;
        if (!TryOptionalBool(body, "youth_offered", ref youthOffered))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }
        // An offer is valid only when neither "youth_no_profile" is true nor the missing list has
        // entries. For example, youth_offered true with one missing item fails.
        if (youthOffered && (youthNoProfile || youthMissing.Count > 0))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        var keptOffline = false;
        if (!TryOptionalBool(body, "kept_offline", ref keptOffline))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        // Absent from a service that cannot delay immediate remote blocks, which is
        // read as there being no wait rather than as a failure to read.
        var earlyStrictLeft = 0UL;
        // An absent value reads as 0, meaning no wait. A present value that does not parse still
        // fails.
        if (body.TryGetProperty("early_intent_strict_left_ms", out _) &&
            !TryUInt64(body, "early_intent_strict_left_ms", out earlyStrictLeft))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        // Every local above has already passed its checks or holds its default, so building the
        // status cannot fail. Note that distractionScore fills Distraction and distractionWay
        // fills DistractionWay.
        var decoded = new ServiceStatus
        {
            Monitoring = monitoring,
            Health = health,
            Shields = shields,
            Lock = lockState,
            Tier = tier,
            PolicyVersion = policyVersion,
            Channel = channel,
            Settings = settings,
            Scopes = scopes,
            Distraction = distractionScore,
            DelayMs = delayMs,
            PartnerMode = partnerMode,
            TamperLock = tamperLock,
            SettingsFreeze = settingsFreeze,
            YouthArmed = youthArmed,
            Session = session,
            UnlockWait = unlockWait,
            PasswordLockoutRemainingMs = passwordLockoutRemainingMs,
            UlyssesRemainingMs = ulyssesRemainingMs,
            UlyssesPaused = ulyssesPaused,
            Holds = holds,
            PasswordSet = passwordSet,
            PasswordResetPending = passwordResetPending,
            PartnerSaved = partnerSaved,
            PartnerName = partnerName,
            PartnerMasked = partnerMasked,
            Recovery = recovery,
            PartnerPending = partnerPending,
            PartnerChangeRefused = partnerChangeRefused,
            RecoveryChangeRefused = recoveryChangeRefused,
            PartnerHint = partnerHint,
            SilenceAlertDays = silenceAlertDays,
            PartnerAlerts = partnerAlerts,
            UlyssesCapDays = ulyssesCapDays,
            CallerIsAdmin = callerIsAdmin,
            DistractionWay = distractionWay,
            Schedules = schedules,
            Update = updateStatus,
            Platforms = platforms,
            Enforced = enforced,
            RecommendedLines = recommended,
            SystemLockdown = systemLockdown,
            Autostart = autostart,
            Youth = youth,
            Accounts = accounts,
            FirstRun = firstRun,
            LicenseMoved = licenseMoved,
            SupportEvent = supportEvent,
            SupportReportsPending = supportReportsPending,
            SupportId = supportId,
            SupportTokenPending = supportTokenPending,
            QuestionSet = questionSet,
            Permissions = permissions,
            YouthMissing = youthMissing,
            YouthNoProfile = youthNoProfile,
            YouthOffered = youthOffered,
            KeptOffline = keptOffline,
            EarlyIntentStrictLeftMs = earlyStrictLeft,
            About = about,
            ExcludedApps = excluded,
            SignIn = signIn,
            PlanEndedAt = planEndedAt,
            WebRequests = webRequests,
            RestorePending = webRestorePending,
        };
        // The status is wrapped in ProtocolBody.StatusBody so it shares one result type with the
        // other parsers.
        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.StatusBody(decoded));
    }

    /// <summary>
    /// Returns null and sets supportEvent on success, or returns the failure text with supportEvent
    /// left null. The kind enum is checked before via, so a bad kind is the error reported when
    /// both are wrong.
    /// </summary>
    private static string? TrySupportEvent(JsonElement element, out SupportEvent? supportEvent)
    {
        supportEvent = null;
        if (element.ValueKind != JsonValueKind.Object)
        {
            return Malformed;
        }
        if (!TryEnumValue<SupportKind>(element, "kind", SupportKindWire, out var kind) ||
            !TryEnumValue<SupportVia>(element, "via", SupportViaWire, out var via))
        {
            return LastEnumError ?? Malformed;
        }

        // "at_unix_ms" must be a JSON number that fits a signed 64-bit integer. A fractional value
        // such as 1.5, or a string, fails as Malformed.
        if (!element.TryGetProperty("at_unix_ms", out var atElement) ||
            atElement.ValueKind != JsonValueKind.Number ||
            !atElement.TryGetInt64(out var atUnixMs))
        {
            return Malformed;
        }

        supportEvent = new SupportEvent(kind, via, atUnixMs);
        return null;
    }

    /// <summary>
    /// Returns null on success, otherwise the failure text with pending left null. The name and
    /// masked strings are required, the state enum's error is reported over Malformed, and the
    /// remaining two fields are optional.
    /// </summary>
    private static string? TryPartnerPending(JsonElement element, out PartnerPending? pending)
    {
        pending = null;
        if (element.ValueKind != JsonValueKind.Object)
        {
            return Malformed;
        }
        if (!TryString(element, "name", out var name) ||
            !TryString(element, "masked", out var masked))
        {
            return Malformed;
        }
        if (!TryEnumValue<InviteState>(element, "state", InviteStateWire, out var state))
        {
            return LastEnumError ?? Malformed;
        }
        // The confirm flag defaults to false when absent.
        var tierOnConfirm = false;
        if (!TryOptionalBool(element, "tier_on_confirm", ref tierOnConfirm))
        {
            return Malformed;
        }
        // An invite predating the field asked for Key.
        var mode = PartnerMode.Key;
        if (element.TryGetProperty("partner_mode", out _) &&
            !TryEnumValue<PartnerMode>(element, "partner_mode", PartnerModeWire, out mode))
        {
            return LastEnumError ?? Malformed;
        }
        pending = new PartnerPending(name, masked, state, tierOnConfirm, mode);
        return null;
    }

    /// <summary>Decode an update preparation request, refusing any missing field.</summary>
    private static DecodeResult<ProtocolBody> ParsePrepareUpdate(JsonElement body)
    {
        // Every field is required, and the first one missing stops the chain. "package" is read
        // with TryText while the rest use TryString.
        if (!TryText(body, "package", out var package) ||
            !TryString(body, "transforms", out var transforms) ||
            !TryString(body, "patch", out var patch) ||
            !TryString(body, "patch_remove", out var patchRemove) ||
            !TryString(body, "install_folder", out var installFolder) ||
            !TryString(body, "auth_base_url", out var authBaseUrl) ||
            !TryString(body, "inference_base_url", out var inferenceBaseUrl))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.PrepareUpdate(
            package, transforms, patch, patchRemove, installFolder, authBaseUrl, inferenceBaseUrl));
    }

    /// <summary>Decode a wording check request.</summary>
    private static DecodeResult<ProtocolBody> ParseCheckWording(JsonElement body)
    {
        // The three strings are checked in order, and whichever is missing first fails the request
        // as Malformed.
        if (!TryString(body, "profile_id", out var profileId))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }
        if (!TryString(body, "allowed", out var allowed))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }
        if (!TryString(body, "forbidden", out var forbidden))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.CheckYouthWording(profileId, allowed, forbidden));
    }

    /// <summary>Decode a description prompt result.</summary>
    private static DecodeResult<ProtocolBody> ParseTidyResult(JsonElement body)
    {
        // The outer "result" key is required; without it the decode fails before the outcome is
        // read.
        if (!body.TryGetProperty("result", out var result))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        // The cast on the first arm gives the switch the type TidyOutcome?. If "suggested" arrives
        // without "text", its when clause fails and the value falls to the null arm, so the decode
        // fails.
        var outcome = result.GetProperty("outcome").GetString() switch
        {
            "suggested" when TryString(result, "text", out var text) => (TidyOutcome?)new TidyOutcome.Suggested(text),
            "no_suggestion" => new TidyOutcome.NoSuggestion(),
            "refused" => ParseTidyRefusal(result),
            _ => null,
        };

        // A null outcome comes from an unknown outcome string, a suggestion with no text, or a
        // refusal that ParseTidyRefusal rejected.
        return outcome is null
            ? DecodeResult<ProtocolBody>.Fail(LastEnumError ?? Malformed)
            : DecodeResult<ProtocolBody>.Ok(new ProtocolBody.AboutTidyResult(outcome));
    }

    /// <summary>
    /// The reason is required. An absent "retry_after_s" gives a refusal with a null wait. A
    /// present one must parse as an unsigned integer, or the whole refusal is rejected with null.
    /// </summary>
    private static TidyOutcome.Refused? ParseTidyRefusal(JsonElement result)
    {
        if (!TryEnumValue<WordingRefusal>(result, "reason", WordingRefusalWire, out var reason))
        {
            return null;
        }
        // A refusal without a wait omits it.
        if (!result.TryGetProperty("retry_after_s", out var retry))
        {
            return new TidyOutcome.Refused(reason, null);
        }
        return TryUInt64(result, "retry_after_s", out var seconds)
            ? new TidyOutcome.Refused(reason, seconds)
            : null;
    }

    /// <summary>Decode the wording-recovery service's suggestion or refusal.</summary>
    private static DecodeResult<ProtocolBody> ParseWordingResult(JsonElement body)
    {
        if (!body.TryGetProperty("result", out var result))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        // A suggestion needs both "allowed" and "forbidden". If either is missing, the when clause
        // fails and the value falls to the null arm.
        var outcome = result.GetProperty("outcome").GetString() switch
        {
            "suggested" when TryString(result, "allowed", out var allowed)
                && TryString(result, "forbidden", out var forbidden)
                => (WordingOutcome?)new WordingOutcome.Suggested(allowed, forbidden),
            "no_suggestion" => new WordingOutcome.NoSuggestion(),
            "refused" => ParseWordingRefusal(result),
            _ => null,
        };

        return outcome is null
            ? DecodeResult<ProtocolBody>.Fail(LastEnumError ?? Malformed)
            : DecodeResult<ProtocolBody>.Ok(new ProtocolBody.YouthWordingResult(outcome));
    }

    private static WordingOutcome.Refused? ParseWordingRefusal(JsonElement result)
    {
        // This follows the tidy refusal rules, with the enum type inferred from WordingRefusalWire
        // rather than written out.
        if (!TryEnumValue(result, "reason", WordingRefusalWire, out var reason))
        {
            return null;
        }
        // A refusal without a wait omits the field.
        if (!result.TryGetProperty("retry_after_s", out var retry))
        {
            return new WordingOutcome.Refused(reason, null);
        }
        return TryUInt64(result, "retry_after_s", out var seconds)
            ? new WordingOutcome.Refused(reason, seconds)
            : null;
    }

    /// <summary>
    /// Maps a wire string to WordingRefusal; any other string gives null, which TryEnumValue treats
    /// as a failure.
    /// </summary>
    private static WordingRefusal? WordingRefusalWire(string value) => value switch
    {
        "offline" => WordingRefusal.Offline,
        "rate_limited" => WordingRefusal.RateLimited,
        "unavailable" => WordingRefusal.Unavailable,
        "bad_request" => WordingRefusal.BadRequest,
        _ => null,
    };

    /// <summary>
    /// Works as the reverse of WordingRefusalWire. Any value not matched above, BadRequest
    /// included, is written as "bad_request".
    /// </summary>
    private static string WordingRefusalName(WordingRefusal reason) => reason switch
    {
        WordingRefusal.Offline => "offline",
        WordingRefusal.RateLimited => "rate_limited",
        WordingRefusal.Unavailable => "unavailable",
        _ => "bad_request",
    };

    /// <summary>Decode the support code response.</summary>
    private static DecodeResult<ProtocolBody> ParseSupportCodeResult(JsonElement body)
    {
        if (!body.TryGetProperty("result", out var result))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        // "applied" needs a known support kind and "refused" needs a known Reason. A failing when
        // clause or an unknown outcome gives null, which becomes a failure below.
        var value = result.GetProperty("outcome").GetString() switch
        {
            "applied" when TryEnumValue<SupportKind>(result, "kind", SupportKindWire, out var kind) =>
                (SupportOutcome?)new SupportOutcome.Applied(kind),
            "refused" when TryEnumValue<Reason>(result, "reason", ReasonWire, out var reason) =>
                new SupportOutcome.Refused(reason),
            _ => null,
        };

        return value is null
            ? DecodeResult<ProtocolBody>.Fail(LastEnumError ?? Malformed)
            : DecodeResult<ProtocolBody>.Ok(new ProtocolBody.SupportCodeResult(value));
    }

    /// <summary>
    /// Decode the outer shape of a signed policy bundle, and nothing more. Every
    /// field inside it stays the service's to judge.
    /// </summary>
    private static DecodeResult<ProtocolBody> ParsePolicy(JsonElement body)
    {
        // The bundle must be a JSON string; a missing key or any other value kind fails.
        if (!body.TryGetProperty("bundle", out var element) ||
            element.ValueKind != JsonValueKind.String)
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }
        var bundle = element.GetString() ?? string.Empty;
        // Splitting on '.' must give exactly three parts: the "agp1" tag and two non-empty
        // segments. "agp1.a.b" passes, while "agp1..b" and "agp1.a.b.c" both fail.
        var parts = bundle.Split('.');
        if (parts.Length != 3 || parts[0] != "agp1" || parts[1].Length == 0 || parts[2].Length == 0)
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }
        // The bundle is passed on whole, not split into its parts.
        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.PolicyBody(bundle));
    }

    private static DecodeResult<ProtocolBody> ParseIntentResult(JsonElement body)
    {
        if (!body.TryGetProperty("result", out var result))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        // "applied" reuses the shared Instance. An unknown outcome, or a sub-parser that returns
        // null, ends as a failure below.
        var outcome = result.GetProperty("outcome").GetString() switch
        {
            "applied" => IntentOutcome.Applied.Instance,
            "needs_unlock" => ParsePurposed(result),
            "refused" => ParseReasoned(result, (reason, setting) =>
                new IntentOutcome.Refused(reason, setting)),
            _ => null,
        };
        // This catches an unknown outcome as well as a rejected needs_unlock or refused case.
        if (outcome is null)
        {
            return DecodeResult<ProtocolBody>.Fail(LastEnumError ?? Malformed);
        }

        // An absent path reads as empty.
        var path = string.Empty;
        // A present "path" must be a string; any other kind fails instead of reading as empty.
        if (body.TryGetProperty("path", out var pathElement))
        {
            if (pathElement.ValueKind != JsonValueKind.String)
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            path = pathElement.GetString() ?? string.Empty;
        }

        // Restored and skipped are filled by TryImportResult; its failure reports LastEnumError
        // when one is set.
        if (!TryImportResult(body, out var restored, out var skipped))
        {
            return DecodeResult<ProtocolBody>.Fail(LastEnumError ?? Malformed);
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.IntentResult(outcome, path, restored, skipped));
    }

    /// <summary>
    /// Returns null when "purpose" is missing or unknown, and ParseIntentResult turns that null
    /// into a failure.
    /// </summary>
    private static IntentOutcome? ParsePurposed(JsonElement result)
    {
        if (!TryEnumValue<Purpose>(result, "purpose", PurposeWire, out var purpose))
        {
            return null;
        }
        return new IntentOutcome.NeedsUnlock(purpose);
    }
}
