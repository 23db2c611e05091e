/*
 * Validates the property names of protocol JSON bodies, and turns request bodies into typed
 * ProtocolBody values. The Check methods return null when a body passes. Otherwise they return a
 * string: either one returned by Unknown, or one of the Malformed and UnknownKind values. Each
 * stops at the first non-null result, so a single reason travels back to the caller. Allowed
 * property lists are fixed per message kind, and nested objects such as shields, scopes, platforms
 * and schedules get further Unknown calls or helpers like UnknownPlatforms. ParseRequest picks a
 * parser by the caller-supplied kind string and wraps the outcome in DecodeResult.
 */
using System.Text.Json;

namespace TalbeRia.ControlPanel;

public static partial class ProtocolCodec {
    /// <summary>
    /// Checks an intent request. The outer body may hold only type and intent, and the intent
    /// object's allowed fields depend on its kind string.
    /// </summary>
    private static string CheckIntent(JsonElement body) {
        string name = Unknown(body, ["type", "intent"]);
        // A body without an intent property is accepted here, because name is null in that case.
        // When the outer check finds something, that result is returned before intent is looked
        // at.
        if (name is not null || !body.TryGetProperty("intent", out JsonElement intent)) return name;
        // Once present, intent must be a JSON object carrying a string kind. A number, an array,
        // or a kind of any other JSON type yields Malformed rather than an Unknown result.
        if (intent.ValueKind != JsonValueKind.Object) return Malformed;
        if (!intent.TryGetProperty("kind", out JsonElement kindProp) ||
            kindProp.ValueKind != JsonValueKind.String) return Malformed;
        string kind = kindProp.GetString();
        // Each arm names the properties allowed next to kind, so kinds with no payload, such as
        // stop or quit, permit kind alone. Kinds with nested payloads go to helpers, and helpers
        // serving several kinds get the kind string to choose their own list. An unlisted kind
        // gives Malformed, not UnknownKind, so an unrecognised intent is reported as a bad body
        // rather than an unknown message type. A new intent needs its own arm here or it is
        // refused.
        return kind switch {
            "set_toggle" => Unknown(intent, ["kind", "shield", "enabled"]),
            "set_ocr" or "set_monitoring" or "set_autostart" => Unknown(intent, ["kind", "enabled"]),
            "set_channel" => Unknown(intent, ["kind", "channel"]),
            "set_scope" => Unknown(intent, ["kind", "scope", "enabled"]),
            "set_distraction" => Unknown(intent, ["kind", "main", "scopes", "restore_scopes"]),
            "clear_history" or "setup_reset" or "prepare_upgrade" or "stop" or "quit"
                or "full_detail_export" or "check_for_updates" or "prepare_uninstall" =>
                Unknown(intent, ["kind"]),
            "set_tier" => Unknown(intent, ["kind", "tier", "partner_mode"]),
            "set_delay" => Unknown(intent, ["kind", "delay_ms"]),
            "set_cool_off" => Unknown(intent, ["kind", "enabled", "trigger_count", "window_ms", "block_ms"]),
            "upsert_schedule" => CheckUpsert(intent),
            "delete_schedule" => Unknown(intent, ["kind", "id"]),
            "set_platform" => Unknown(intent, ["kind", "platform", "enabled"]),
            "set_trip_line" => Unknown(intent, ["kind", "shield", "milli"]),
            "set_follow_recommended" => Unknown(intent, ["kind", "shield", "follow"]),
            "set_preferences" => CheckSetPreferences(intent),
            "set_system_lockdown" => Unknown(intent, ["kind", "enabled"]),
            "set_safe_reveal" => Unknown(intent, ["kind", "enabled"]),
            "upsert_youth" => CheckYouth(intent),
            "set_youth_armed" => Unknown(intent, ["kind", "id", "armed"]),
            "delete_youth" => Unknown(intent, ["kind", "id"]),
            "export_support_bundle" => Unknown(intent, ["kind", "full", "password"]),
            "complete_setup" => Unknown(intent, ["kind"]),
            "set_silence_alert" => Unknown(intent, ["kind", "days"]),
            "set_partner_alerts" => Unknown(intent, ["kind", "on", "details"]),
            "set_about" => Unknown(intent, ["kind", "items"]),
            "remove_excluded_app" or "add_excluded_app" => CheckExcludedAppIntent(intent),
            "sign_in_cancel" or "rename_device" or "remove_device" or "import_settings"
                or "sign_in_resolve" or "sign_out" or "sign_in_code" =>
                CheckSignInIntent(intent, kind),
            "apply_web_request" or "dismiss_web_request" or "apply_restore_pending"
                or "dismiss_restore_pending" =>
                CheckWebSettingsIntent(intent, kind),
            _ => Malformed,
        };
    }

    /// <summary>
    /// Checks an outgoing message body by its type name. Flat messages are matched against their
    /// lists directly, while those with nested or outcome-dependent shapes go to dedicated helpers.
    /// A type name missing from the switch yields UnknownKind, which lets the caller tell an
    /// unknown message type apart from a known type with a bad body.
    /// </summary>
    static string CheckResponse(JsonElement body, string kind) => kind switch {
        "welcome" => Unknown(body, [
            "type", "session_sid", "protocol", "service_version"]),
        "status" => CheckStatus(body),
        "policy" => Unknown(body, ["type", "bundle"]),
        "ack" => Unknown(body, ["type"]),
        "unlock_wait" => CheckUnlockWait(body),
        "session_result" => CheckSessionResult(body),
        "mail_result" => Unknown(body, ["type", "sent", "reason"]),
        "intent_result" => CheckOutcome(body),
        "session" => CheckSession(body),
        "error" => Unknown(body, ["type", "code", "reason"]),
        "uninstall_authorization" => Unknown(body, ["type", "outcome", "token"]),
        "support_code_result" => CheckSupportCodeResult(body),
        "youth_wording_result" => CheckWordingResult(body),
        "about_tidy_result" => CheckTidyResult(body),
        "feedback_hold_view" => Unknown(body, [
            "type", "hold_id", "shield", "score_pct", "line_pct", "sensitivity_milli",
            "title", "url", "browser", "engine", "question_set_id", "second_look",
            "app_version", "image_available", "image_seconds_left", "problem",
            "youth", "also_shields", "reason"]),
        "report_sent" => Unknown(body, ["type", "code"]),
        "report_preview" => Unknown(body, [
            "type", "hold_id", "jpeg_base64", "width", "height", "blurred",
            "can_reveal", "reveal_blocked"]),
        "activity" => CheckActivity(body),
        "activity_unchanged" => Unknown(body, ["type", "revision"]),
        "sign_in_started" => Unknown(body, [
            "type", "words", "email_masked", "expires_in_s"]),
        "account" => CheckAccount(body),
        "pairing_code" => Unknown(body, ["type", "code", "expires_in_s"]),
        "settings_file" => Unknown(body, ["type", "contents"]),
        "platform_apps" => Unknown(body, ["type", "platforms"]),
        _ => UnknownKind,
    };

    /// <summary>
    /// Checks an activity message. The top-level fields are checked first, then each row against
    /// the row field list, returning on the first row that gives a non-null result so later rows
    /// are not examined.
    /// </summary>
    static string CheckActivity(JsonElement body) {
        string name = Unknown(body, [
            "type", "rows", "cleared_through_ms", "revision", "more"]);
        if (name is not null) return name;
        // rows may be absent, but if present it has to be an array. For example,
        // {"type":"activity","rows":{}} gives Malformed.
        if (!body.TryGetProperty("rows", out JsonElement rows)) return null;
        if (rows.ValueKind != JsonValueKind.Array) return Malformed;
        foreach (JsonElement row in rows.EnumerateArray()) {
            name = Unknown(row, [
                "at_ms", "shield", "title", "score_percent", "note", "account_sid",
                "tag", "confidence"]);
            if (name is not null) return name;
        }
        return null;
    }

    /// <summary>
    /// Checks a status message, the largest body here, and the order decides which reason is
    /// reported. The top-level list runs first, then the list helpers, then each nested object in
    /// turn, and the first non-null result is returned. Most nested objects are only checked when
    /// present, but settings is required. Because settings is looked at after enforced, a status
    /// that lacks settings and also has an unexpected name in shields returns the shields result
    /// rather than Malformed.
    /// </summary>
    static string CheckStatus(JsonElement body) {
        string name = Unknown(body, [
            "type", "monitoring", "health", "shields", "lock", "tier",
            "policy_version", "channel", "settings", "scopes", "distraction",
            "distraction_score",
            "delay_ms", "partner_mode", "tamper_lock", "settings_freeze",
            "youth_armed", "session", "unlock_wait", "password_lockout_remaining_ms",
            "ulysses_remaining_ms", "ulysses_paused", "holds", "password_set",
            "password_reset_pending", "partner_saved", "partner_name",
            "partner_masked", "recovery", "partner_pending",
            "partner_change_refused", "recovery_change_refused", "partner_hint",
            "silence_alert_days", "partner_alerts", "ulysses_cap_days",
            "caller_is_admin", "schedules", "update", "platforms",
            "enforced", "recommended_lines", "system_lockdown", "autostart",
            "youth", "accounts", "first_run", "license_moved", "support_event",
            "support_reports_pending", "support_id", "support_token_pending",
            "question_set", "permissions", "youth_missing", "youth_no_profile",
            "youth_offered", "kept_offline", "early_intent_strict_left_ms",
            "about", "excluded_apps", "sign_in", "plan_ended_at",
            "web_requests", "restore_pending", "cool_off"]);
        if (name is not null) return name;
        // Each helper examines its own part of the body. The excluded app and permission helpers
        // receive the property name, which lets the excluded app one be reused on the enforced
        // object below.
        name = CheckStatusWebSettings(body);
        if (name is not null) return name;
        name = CheckStatusSignIn(body);
        if (name is not null) return name;
        name = CheckAboutList(body);
        if (name is not null) return name;
        name = CheckExcludedAppList(body, "excluded_apps");
        if (name is not null) return name;
        name = CheckPermissionList(body, "permissions");
        if (name is not null) return name;
        name ??= CheckYouthMissingList(body);
        if (name is not null) return name;
        // The shields object may only carry the four shield names pornography, early_intent,
        // distraction and youth.
        if (body.TryGetProperty("shields", out JsonElement shields)) {
            name = Unknown(shields, ["pornography", "early_intent", "distraction", "youth"]);
            if (name is not null) return name;
        }
        if (body.TryGetProperty("scopes", out JsonElement scopes)) {
            name = Unknown(scopes, ["news", "shopping", "finance", "video", "forums", "gaming", "social_media"]);
            if (name is not null) return name;
        }
        if (body.TryGetProperty("distraction", out JsonElement distraction)) {
            name = Unknown(distraction, ["mode", "main", "remembered", "main_held", "held"]);
            if (name is not null) return name;
            // remembered and held are scope sets, so they share the seven scope names used for the
            // top-level scopes object. mode, main and main_held are not looked into at this depth.
            foreach (string group in new[] { "remembered", "held" }) {
                if (distraction.TryGetProperty(group, out JsonElement set)) {
                    name = Unknown(set, ["news", "shopping", "finance", "video", "forums", "gaming", "social_media"]);
                    if (name is not null) return name;
                }
            }
        }
        if (body.TryGetProperty("distraction_score", out JsonElement score)) {
            name = Unknown(score, ["work", "leisure", "idle", "score"]);
            if (name is not null) return name;
        }
        if (body.TryGetProperty("session", out JsonElement session)) {
            name = Unknown(session, ["scope", "remaining_ms"]);
            if (name is not null) return name;
        }
        if (body.TryGetProperty("unlock_wait", out JsonElement wait)) {
            name = UnknownWait(wait);
            if (name is not null) return name;
        }
        // holds is handled leniently: a non-array value is skipped, and within the array only
        // object entries are checked, so [1, {"starts_in_ms":0}] gets past the loop. schedules,
        // youth and accounts, by contrast, return Malformed when they are not arrays.
        if (body.TryGetProperty("holds", out JsonElement holds) &&
            holds.ValueKind == JsonValueKind.Array) {
            foreach (JsonElement hold in holds.EnumerateArray()) {
                if (hold.ValueKind == JsonValueKind.Object) {
                    name = Unknown(hold, ["starts_in_ms", "ends_in_ms"]);
                    if (name is not null) return name;
                }
            }
        }
        if (body.TryGetProperty("cool_off", out JsonElement cool)) {
            name = Unknown(cool, ["trigger_count", "window_ms", "block_ms"]);
            if (name is not null) return name;
        }
        // Each schedule entry is checked for its own fields and then, when present, for its scopes
        // set and its per-schedule platforms map.
        if (body.TryGetProperty("schedules", out JsonElement schedules)) {
            if (schedules.ValueKind != JsonValueKind.Array) return Malformed;
            foreach (JsonElement schedule in schedules.EnumerateArray()) {
                name = Unknown(schedule, ["id", "name", "weekly", "days", "date",
                    "start_minute", "end_minute", "zone_name", "zone_offset_minutes",
                    "force_distraction", "ulysses", "strict", "scopes", "platforms"]);
                if (name is not null) return name;
                if (schedule.TryGetProperty("scopes", out JsonElement set)) {
                    name = Unknown(set, ["news", "shopping", "finance", "video",
                        "forums", "gaming", "social_media"]);
                    if (name is not null) return name;
                }
                if (schedule.TryGetProperty("platforms", out JsonElement mute)) {
                    name = UnknownPlatforms(mute);
                    if (name is not null) return name;
                }
            }
        }
        // The top-level platforms map uses the same seven names as the schedule, youth and
        // enforced platform maps.
        if (body.TryGetProperty("platforms", out JsonElement platforms)) {
            name = UnknownPlatforms(platforms);
            if (name is not null) return name;
        }
        // enforced is checked as a whole first, then in turn its excluded apps list, its
        // second_look object, the youth block with its platform blocks, its effective platforms,
        // the blocklist summary and its scope set.
        if (body.TryGetProperty("enforced", out JsonElement enforced)) {
            name = Unknown(enforced, ["platforms", "blocklist", "youth", "scopes",
                "about", "second_look", "early_intent_grace", "excluded_apps"]);
            if (name is not null) return name;
            name = CheckExcludedAppList(enforced, "excluded_apps");
            if (name is not null) return name;
            // NestedUnknown is given enforced, the property name second_look, and the allowed
            // names early_intent and distraction.
            name = NestedUnknown(enforced, "second_look", [
                "early_intent", "distraction"]);
            if (name is not null) return name;
            if (enforced.TryGetProperty("youth", out JsonElement youth)) {
                name = Unknown(youth, ["allowed", "forbidden", "threshold_milli",
                    "grace_ms", "blocks", "second_look", "safe_reveal"]);
                if (name is not null) return name;
                if (youth.TryGetProperty("blocks", out JsonElement blocks)) {
                    name = UnknownPlatforms(blocks);
                    if (name is not null) return name;
                }
            }
            if (enforced.TryGetProperty("platforms", out JsonElement effective)) {
                name = UnknownPlatforms(effective);
                if (name is not null) return name;
            }
            if (enforced.TryGetProperty("blocklist", out JsonElement blocklist)) {
                name = Unknown(blocklist, ["sha256", "count", "fetched_at"]);
                if (name is not null) return name;
            }
            if (enforced.TryGetProperty("scopes", out JsonElement enforcedScopes)) {
                name = Unknown(enforcedScopes, ["news", "shopping", "finance", "video",
                    "forums", "gaming", "social_media"]);
                if (name is not null) return name;
            }
        }
        // A status without settings is refused outright as Malformed. The settings object itself
        // is judged by CheckSettings.
        if (!body.TryGetProperty("settings", out JsonElement settings)) return Malformed;
        name = CheckSettings(settings);
        if (name is not null) return name;
        if (body.TryGetProperty("recommended_lines", out JsonElement lines)) {
            name = Unknown(lines, ["early_intent_milli", "distraction_milli"]);
            if (name is not null) return name;
        }
        // Youth profiles in a status use YouthStatusFields, a different list from the
        // YouthUpsertFields applied to a profile submitted in an intent. Each profile's platforms
        // map is then checked.
        if (body.TryGetProperty("youth", out JsonElement youths)) {
            if (youths.ValueKind != JsonValueKind.Array) return Malformed;
            foreach (JsonElement profile in youths.EnumerateArray()) {
                name = Unknown(profile, YouthStatusFields);
                if (name is not null) return name;
                if (profile.TryGetProperty("platforms", out JsonElement platformsList)) {
                    name = UnknownPlatforms(platformsList);
                    if (name is not null) return name;
                }
            }
        }
        if (body.TryGetProperty("accounts", out JsonElement accounts)) {
            if (accounts.ValueKind != JsonValueKind.Array) return Malformed;
            foreach (JsonElement account in accounts.EnumerateArray()) {
                name = Unknown(account, ["sid", "name", "admin"]);
                if (name is not null) return name;
            }
        }
        if (body.TryGetProperty("update", out JsonElement update)) {
            name = Unknown(update, ["current_version", "available_version", "phase",
                "downloaded_bytes", "total_bytes"]);
            if (name is not null) return name;
        }
        if (body.TryGetProperty("support_event", out JsonElement supportEvent)) {
            name = Unknown(supportEvent, [
                "kind", "via", "at_unix_ms"]);
            if (name is not null) return name;
        }
        if (body.TryGetProperty("partner_pending", out JsonElement pending)) {
            name = Unknown(pending, [
                "name", "masked", "state", "tier_on_confirm", "partner_mode"]);
            if (name is not null) return name;
        }
        if (body.TryGetProperty("partner_alerts", out JsonElement partnerAlerts)) {
            name = Unknown(partnerAlerts, ["on", "details", "state"]);
            if (name is not null) return name;
        }
        if (body.TryGetProperty("partner_hint", out JsonElement hint)) {
            name = Unknown(hint, ["masked", "name"]);
            if (name is not null) return name;
        }
        if (body.TryGetProperty("recovery", out JsonElement recovery)) {
            name = Unknown(recovery, ["email_masked", "is_account"]);
            if (name is not null) return name;
        }
        return null;
    }

    /// <summary>
    /// Checks the result of tidying an about item. A missing result passes. Otherwise result must
    /// be an object with a string outcome, and the outcome decides which fields are allowed.
    /// </summary>
    static string CheckTidyResult(JsonElement body) {
        string name = Unknown(body, ["type", "result"]);
        if (name is not null ||
            !body.TryGetProperty("result", out JsonElement result)) {
            return name;
        }
        if (result.ValueKind != JsonValueKind.Object ||
            !result.TryGetProperty("outcome", out JsonElement outcomeProp) ||
            outcomeProp.ValueKind != JsonValueKind.String) return Malformed;
        string outcome = outcomeProp.GetString();
        name = outcome switch {
            "suggested" => Unknown(result, ["outcome", "text"]),
            "no_suggestion" => Unknown(result, ["outcome"]),
            "refused" => Unknown(result, ["outcome", "reason", "retry_after_s"]),
            _ => Malformed,
        };
        if (name is not null) return name;
        // rateLimited is true only when reason is the string rate_limited. Any other value or JSON
        // type leaves it false.
        bool rateLimited = result.TryGetProperty("reason", out JsonElement reason) &&
            reason.ValueKind == JsonValueKind.String &&
            reason.GetString() == "rate_limited";
        // retry_after_s is accepted only alongside a rate_limited reason. For example,
        // {"outcome":"refused","reason":"rate_limited","retry_after_s":30} passes, while the same
        // body with reason "busy" returns Malformed, and so does a retry_after_s with no reason at
        // all.
        return result.TryGetProperty("retry_after_s", out _) && !rateLimited
            ? Malformed
            : null;
    }

    /// <summary>
    /// Follows the same shape and rules as CheckTidyResult, except that a suggested outcome carries
    /// allowed and forbidden instead of text.
    /// </summary>
    static string CheckWordingResult(JsonElement body) {
        string name = Unknown(body, ["type", "result"]);
        if (name is not null ||
            !body.TryGetProperty("result", out JsonElement result)) {
            return name;
        }
        if (result.ValueKind != JsonValueKind.Object ||
            !result.TryGetProperty("outcome", out JsonElement outcomeProp) ||
            outcomeProp.ValueKind != JsonValueKind.String) return Malformed;
        string outcome = outcomeProp.GetString();
        name = outcome switch {
            "suggested" => Unknown(result, ["outcome", "allowed", "forbidden"]),
            "no_suggestion" => Unknown(result, ["outcome"]),
            "refused" => Unknown(result, ["outcome", "reason", "retry_after_s"]),
            _ => Malformed,
        };
        if (name is not null) return name;
        bool rateLimited = result.TryGetProperty("reason", out JsonElement reason) &&
            reason.ValueKind == JsonValueKind.String &&
            reason.GetString() == "rate_limited";
        return result.TryGetProperty("retry_after_s", out _) && !rateLimited
            ? Malformed
            : null;
    }

    /// <summary>
    /// Checks a support code result. result is optional, but when present its outcome must be
    /// applied or refused, each with its own field list. Unlike the tidy and wording results, there
    /// is no retry_after_s rule.
    /// </summary>
    static string CheckSupportCodeResult(JsonElement body) {
        string name = Unknown(body, ["type", "result"]);
        if (name is not null ||
            !body.TryGetProperty("result", out JsonElement result)) {
            return name;
        }
        if (result.ValueKind != JsonValueKind.Object ||
            !result.TryGetProperty("outcome", out JsonElement outcomeProp) ||
            outcomeProp.ValueKind != JsonValueKind.String) return Malformed;
        return outcomeProp.GetString() switch {
            "applied" => Unknown(result, ["outcome", "kind"]),
            "refused" => Unknown(result, ["outcome", "reason"]),
            _ => Malformed,
        };
    }

    /// <summary>
    /// These seven platform names are shared by every platform map in status, schedules, enforced
    /// settings and youth profiles, so a new platform is added in this one place.
    /// </summary>
    private static string UnknownPlatforms(JsonElement platforms) =>
        Unknown(platforms, ["x", "facebook", "instagram", "reddit",
            "tiktok", "youtube", "linkedin"]);

    /// <summary>
    /// Checks an upsert_schedule intent: only kind and schedule are allowed at the top, then the
    /// schedule's own field list is checked. A missing schedule is accepted with null.
    /// </summary>
    private static string CheckUpsert(JsonElement intent) {
        string name = Unknown(intent, ["kind", "schedule"]);
        if (name is not null || !intent.TryGetProperty("schedule", out JsonElement schedule)) {
            return name;
        }
        // This field list is identical to the one CheckStatus applies to each schedule in a
        // status.
        return Unknown(schedule, ["id", "name", "weekly", "days", "date", "start_minute",
            "end_minute", "zone_name", "zone_offset_minutes", "force_distraction",
            "ulysses", "strict", "scopes", "platforms"]);
    }

    /// <summary>
    /// Checks an upsert_youth intent: kind and profile at the top, then the profile against
    /// YouthUpsertFields, then its optional platforms map. A missing profile is accepted.
    /// </summary>
    private static string CheckYouth(JsonElement intent) {
        string name = Unknown(intent, ["kind", "profile"]);
        if (name is not null || !intent.TryGetProperty("profile", out JsonElement profile)) {
            return name;
        }
        name = Unknown(profile, YouthUpsertFields);
        if (name is not null) return name;
        if (profile.TryGetProperty("platforms", out JsonElement platforms)) {
            name = UnknownPlatforms(platforms);
            if (name is not null) return name;
        }
        return null;
    }

    static string CheckOutcome(JsonElement body) {
        // The ?? means CheckSkipped runs only when the top-level names pass, so at most one of the
        // two reasons is returned.
        string unknown = Unknown(body, ["type", "result", "path", "imported", "skipped"]) ??
            CheckSkipped(body);
        // result is optional. When present, it must be an object with a string outcome of applied,
        // needs_unlock or refused, each allowing just the listed fields; for example, needs_unlock
        // may also carry purpose.
        if (unknown is not null || !body.TryGetProperty("result", out JsonElement result)) return unknown;
        if (result.ValueKind != JsonValueKind.Object) return Malformed;
        if (!result.TryGetProperty("outcome", out JsonElement outcome) ||
            outcome.ValueKind != JsonValueKind.String) return Malformed;
        return outcome.GetString() switch {
            "applied" => Unknown(result, ["outcome"]),
            "needs_unlock" => Unknown(result, ["outcome", "purpose"]),
            "refused" => Unknown(result, ["outcome", "reason"]),
            _ => Malformed,
        };
    }

    /// <summary>
    /// Turns a request body into a ProtocolBody chosen by kind. Requests with no payload, such as
    /// get_status or relock, return a shared Instance without reading the body. Others read named
    /// fields through TryString, TryUInt64 and TryOptionalText, or through helpers such as
    /// ParseSecret and ParsePair, which take the field names and a lambda that builds the body. A
    /// failed inline field read gives a Fail with Malformed, and an unlisted kind fails with
    /// UnknownKind.
    /// </summary>
    static DecodeResult<ProtocolBody> ParseRequest(JsonElement body, string kind) {
        // put_report_preview needs both reads to succeed, and because of && the picture is read
        // only after hold_id has been read. The sign-in group passes kind on so one helper can
        // build the matching body. report_early_intent_strict keeps ends_at_ms as an unsigned
        // 64-bit value.
        return kind switch {
            "hello" => ParseHello(body),
            "get_status" => DecodeResult<ProtocolBody>.Ok(ProtocolBody.GetStatus.Instance),
            "get_policy" => DecodeResult<ProtocolBody>.Ok(ProtocolBody.GetPolicy.Instance),
            "get_session" => DecodeResult<ProtocolBody>.Ok(ProtocolBody.GetSession.Instance),
            "agent_event" => ParseAgent(body),
            "usage_report" => ParseUsage(body),
            "intent" => ParseIntent(body),
            "open_session" => ParseOpenSession(body),
            "relock" => DecodeResult<ProtocolBody>.Ok(ProtocolBody.Relock.Instance),
            "start_unlock_wait" => ParseSecret(body, "password",
                value => new ProtocolBody.StartUnlockWait(value)),
            "activate_unlock_wait" => DecodeResult<ProtocolBody>.Ok(ProtocolBody.ActivateUnlockWait.Instance),
            "cancel_unlock_wait" => DecodeResult<ProtocolBody>.Ok(ProtocolBody.CancelUnlockWait.Instance),
            "request_partner_code" => DecodeResult<ProtocolBody>.Ok(ProtocolBody.RequestPartnerCode.Instance),
            "request_recovery_code" => DecodeResult<ProtocolBody>.Ok(ProtocolBody.RequestRecoveryCode.Instance),
            "set_password" => ParseSecret(body, "password", value => new ProtocolBody.SetPassword(value)),
            "change_password" => ParsePair(body, "current", "new_password",
                (left, right) => new ProtocolBody.ChangePassword(left, right)),
            "reset_password" => ParsePair(body, "code", "new_password",
                (left, right) => new ProtocolBody.ResetPassword(left, right)),
            "set_partner" => ParseSetPartner(body),
            "remove_partner" => TryOptionalText(body, "password", out string removal)
                ? DecodeResult<ProtocolBody>.Ok(new ProtocolBody.RemovePartner(removal))
                : DecodeResult<ProtocolBody>.Fail(Malformed),
            "switch_recovery_to_account" => TryOptionalText(body, "password", out string switchPassword)
                ? DecodeResult<ProtocolBody>.Ok(new ProtocolBody.SwitchRecoveryToAccount(switchPassword))
                : DecodeResult<ProtocolBody>.Fail(Malformed),
            "arm_ulysses" => ParseArm(body),
            "uninstall_authorization" => DecodeResult<ProtocolBody>.Ok(ProtocolBody.UninstallAuthorization.Instance),
            "redeem_support_code" => ParseSecret(body, "code", value => new ProtocolBody.RedeemSupportCode(value)),
            "prepare_update" => ParsePrepareUpdate(body),
            "confirm_upgrade" => ParseSecret(body, "product_code", value => new ProtocolBody.ConfirmUpgrade(value)),
            "check_youth_wording" => ParseCheckWording(body),
            "tidy_about_item" => TryString(body, "text", out string tidyText)
                ? DecodeResult<ProtocolBody>.Ok(new ProtocolBody.TidyAboutItem(tidyText))
                : DecodeResult<ProtocolBody>.Fail(Malformed),
            "force_quit_browser" => ParseForceQuit(body),
            "get_feedback_hold" => TryString(body, "hold_id", out string previewHold)
                ? DecodeResult<ProtocolBody>.Ok(new ProtocolBody.GetFeedbackHold(previewHold))
                : DecodeResult<ProtocolBody>.Fail(Malformed),
            "cancel_report" => TryString(body, "hold_id", out string cancelledHold)
                ? DecodeResult<ProtocolBody>.Ok(new ProtocolBody.CancelReport(cancelledHold))
                : DecodeResult<ProtocolBody>.Fail(Malformed),
            "submit_report" => ParseSubmitReport(body),
            "get_report_preview" => ParseGetReportPreview(body),
            "put_report_preview" => TryString(body, "hold_id", out string uploadedHold) &&
                TryPreviewPicture(body, out string jpeg)
                ? DecodeResult<ProtocolBody>.Ok(new ProtocolBody.PutReportPreview(
                    uploadedHold, jpeg))
                : DecodeResult<ProtocolBody>.Fail(Malformed),
            "record_activity" => ParseRecordActivity(body),
            "attach_activity_reason" => ParseAttachActivityReason(body),
            "report_permissions" => ParseReportPermissions(body),
            "report_early_intent_strict" => TryUInt64(body, "ends_at_ms", out ulong until)
                ? DecodeResult<ProtocolBody>.Ok(new ProtocolBody.ReportEarlyIntentStrict(until))
                : DecodeResult<ProtocolBody>.Fail(Malformed),
            "get_platform_apps" => ParseGetPlatformApps(body),
            "get_activity" => ParseGetActivity(body),
            "resend_partner_invite" => DecodeResult<ProtocolBody>.Ok(
                ProtocolBody.ResendPartnerInvite.Instance),
            "cancel_partner_invite" => DecodeResult<ProtocolBody>.Ok(
                ProtocolBody.CancelPartnerInvite.Instance),
            "get_account" or "sign_in_pair" or "export_settings"
                or "create_pairing_code" or "sign_in_start" =>
                ParseSignInRequest(body, kind),
            _ => DecodeResult<ProtocolBody>.Fail(UnknownKind),
        };
    }
}
