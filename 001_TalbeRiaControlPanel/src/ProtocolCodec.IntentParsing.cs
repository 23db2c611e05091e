/*
 * Decodes JSON frame bodies into typed protocol values, covering client intents, the uninstall
 * authorization result and the welcome handshake. ParseIntent reads the nested "intent" object and
 * dispatches on its "kind" string to a per-kind parser. Each parser returns an Intent, or null
 * when a field is missing or invalid. A null is turned into a failed DecodeResult carrying the
 * error code held in the shared static LastEnumError, or Malformed when none is held. The Check*
 * methods return an error code string, or null when the body's keys pass the Unknown check.
 * Several parsers write LastEnumError before returning null, so a failure reports the code of the
 * step that rejected the frame.
 */
using System;
using System.Text.Json;

namespace TalbeRia.ControlPanel;

/// <summary>Maps a framed JSON payload to a typed protocol value.</summary>
public static partial class ProtocolCodec
{
    /// <summary>
    /// Entry point for intent bodies; only a JSON object under "intent" is dispatched, and anything
    /// else fails with Malformed before "kind" is read.
    /// </summary>
    private static DecodeResult<ProtocolBody> ParseIntent(JsonElement body)
    {
        if (!body.TryGetProperty("intent", out var intent) || intent.ValueKind != JsonValueKind.Object)
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }
        var kind = intent.GetProperty("kind").GetString();
        // Sign-in and web-settings kinds share sub-parsers that receive the kind string to pick
        // the variant. An unrecognised kind maps to null, and so does any parser that rejects its
        // fields.
        Intent? parsed = kind switch
        {
            "set_toggle" => ParseToggle(intent),
            "set_ocr" => ParseEnabled(intent, e => new Intent.SetOcr(e)),
            "set_channel" => ParseChannelIntent(intent),
            "set_scope" => ParseScope(intent),
            "set_distraction" => ParseDistraction(intent),
            "set_monitoring" => ParseEnabled(intent, e => new Intent.SetMonitoring(e)),
            "set_autostart" => ParseEnabled(intent, e => new Intent.SetAutostart(e)),
            "stop" => new Intent.Stop(),
            "quit" => new Intent.Quit(),
            "setup_reset" => new Intent.SetupReset(),
            "full_detail_export" => new Intent.FullDetailExport(),
            "clear_history" => new Intent.ClearHistory(),
            "set_tier" => ParseTierIntent(intent),
            "set_delay" => ParseDelay(intent),
            "set_cool_off" => ParseCoolOff(intent),
            "upsert_schedule" => ParseUpsert(intent),
            "delete_schedule" => ParseDeleteSchedule(intent),
            "check_for_updates" => new Intent.CheckForUpdates(),
            "prepare_uninstall" => new Intent.PrepareUninstall(),
            "prepare_upgrade" => new Intent.PrepareUpgrade(),
            "set_platform" => ParsePlatform(intent),
            "set_trip_line" => ParseTripLine(intent),
            "set_follow_recommended" => ParseFollowRecommended(intent),
            "set_preferences" => ParseSetPreferences(intent),
            "set_system_lockdown" => ParseEnabled(intent, e => new Intent.SetSystemLockdown(e)),
            "set_safe_reveal" => ParseEnabled(intent, e => new Intent.SetSafeReveal(e)),
            "upsert_youth" => ParseUpsertYouth(intent),
            "set_youth_armed" => ParseYouthArmed(intent),
            "delete_youth" => ParseDeleteYouth(intent),
            "export_support_bundle" => ParseExport(intent),
            "complete_setup" => new Intent.CompleteSetup(),
            "set_silence_alert" => ParseSilenceAlert(intent),
            "set_partner_alerts" => ParsePartnerAlerts(intent),
            "set_about" => ParseSetAbout(intent),
            "add_excluded_app" => ParseExcludedApp(intent, add: true),
            "remove_excluded_app" => ParseExcludedApp(intent, add: false),
            "sign_in_code" or "import_settings"
            or "sign_in_resolve" or "sign_in_cancel"
            or "rename_device" or "remove_device" or "sign_out" => ParseSignInIntent(intent, kind),
            "apply_web_request" or "dismiss_web_request"
            or "apply_restore_pending" or "dismiss_restore_pending" => ParseWebSettingsIntent(intent, kind),
            _ => null,
        };
        // LastEnumError takes priority so a specific code such as UnknownKind from
        // ParseDistraction is reported; Malformed is the fallback when no code is held.
        return parsed is null
            ? DecodeResult<ProtocolBody>.Fail(LastEnumError ?? Malformed)
            : DecodeResult<ProtocolBody>.Ok(new ProtocolBody.IntentBody(parsed));
    }

    /// <summary>
    /// Needs both a boolean "enabled" and a "shield" name; this method leaves LastEnumError as
    /// TryBool or TryEnumValue set it, so the reported code comes from those helpers.
    /// </summary>
    private static Intent? ParseToggle(JsonElement intent)
    {
        if (!TryBool(intent, "enabled", out var enabled)
            || !TryEnumValue(intent, "shield", ShieldWire, out var shield))
        {
            return null;
        }
        return new Intent.SetToggle(shield, enabled);
    }

    /// <summary>
    /// Shared by every intent that carries only an "enabled" flag; the create delegate builds the
    /// concrete Intent, so one validation path serves SetOcr, SetMonitoring, SetAutostart,
    /// SetSystemLockdown and SetSafeReveal.
    /// </summary>
    private static Intent? ParseEnabled(JsonElement intent, Func<bool, Intent> create)
    {
        if (!TryBool(intent, "enabled", out var enabled))
        {
            LastEnumError = Malformed;
            return null;
        }
        return create(enabled);
    }

    private static Intent? ParseChannelIntent(JsonElement intent)
    {
        if (!TryEnumValue(intent, "channel", ChannelWire, out var channel))
        {
            return null;
        }
        return new Intent.SetChannel(channel);
    }

    /// <summary>
    /// Same shape as ParseToggle, but the enum read is "scope" via ScopeWire and the intent built
    /// is SetScope.
    /// </summary>
    private static Intent? ParseScope(JsonElement intent)
    {
        if (!TryBool(intent, "enabled", out var enabled)
            || !TryEnumValue(intent, "scope", ScopeWire, out var scope))
        {
            return null;
        }
        return new Intent.SetScope(scope, enabled);
    }

    /// <summary>
    /// Requires "main" and a "scopes" array, while "restore_scopes" may be absent and then reads as
    /// false. Any of these failing is Malformed.
    /// </summary>
    private static Intent? ParseDistraction(JsonElement intent)
    {
        if (!TryBool(intent, "main", out var main)
            || !TryOptionalBool(intent, "restore_scopes", false, out var restoreScopes)
            || !intent.TryGetProperty("scopes", out var scopes) || scopes.ValueKind != JsonValueKind.Array)
        {
            LastEnumError = Malformed;
            return null;
        }
        // Starts from AllOff and turns on one flag per listed name, so an empty array produces a
        // set with every scope off.
        var set = ScopeFlags.AllOff;
        foreach (var item in scopes.EnumerateArray())
        {
            // A non-string element is a shape error (Malformed), while a string that ScopeWire
            // does not recognise is reported as UnknownKind; either one rejects the whole intent.
            if (item.ValueKind != JsonValueKind.String)
            {
                LastEnumError = Malformed;
                return null;
            }
            if (ScopeWire(item.GetString() ?? string.Empty) is { } s)
            {
                set = set.With(s, true);
                continue;
            }

            LastEnumError = UnknownKind;
            return null;
        }

        // Cleared on success so a code left over from an earlier failure is not carried forward.
        LastEnumError = null;
        return new Intent.SetDistraction(main, set, restoreScopes);
    }

    /// <summary>
    /// TryTier reads the tier; the partner mode is only parsed when the key is present.
    /// </summary>
    private static Intent? ParseTierIntent(JsonElement intent)
    {
        if (!TryTier(intent, out var tier))
        {
            return null;
        }
        // A malformed partner_mode fails the frame, an absent one defaults.
        var partner = PartnerMode.Key;
        if (intent.TryGetProperty("partner_mode", out _)
            && !TryEnumValue(intent, "partner_mode", PartnerModeWire, out partner))
        {
            return null;
        }
        return new Intent.SetTier(tier, partner);
    }

    /// <summary>
    /// Any value TryUInt64 rejects, such as a missing key, is Malformed; zero is not refused here.
    /// </summary>
    private static Intent? ParseDelay(JsonElement intent)
    {
        if (!TryUInt64(intent, "delay_ms", out var ms))
        {
            LastEnumError = Malformed;
            return null;
        }
        return new Intent.SetDelay(ms);
    }

    /// <summary>
    /// All four fields are required, and a failure in any of them rejects the intent as Malformed.
    /// trigger_count is read as 32-bit, while both durations are read as 64-bit milliseconds.
    /// </summary>
    private static Intent? ParseCoolOff(JsonElement intent)
    {
        if (!TryBool(intent, "enabled", out var enabled)
            || !TryUInt32Value(intent, "trigger_count", out var count)
            || !TryUInt64(intent, "window_ms", out var window)
            || !TryUInt64(intent, "block_ms", out var block))
        {
            LastEnumError = Malformed;
            return null;
        }
        return new Intent.SetCoolOff(enabled, count, window, block);
    }

    /// <summary>
    /// Only the JSON type is checked, so an empty string id is accepted and passed through
    /// unchanged.
    /// </summary>
    private static Intent? ParseDeleteSchedule(JsonElement intent)
    {
        if (!intent.TryGetProperty("id", out var id) || id.ValueKind != JsonValueKind.String)
        {
            LastEnumError = Malformed;
            return null;
        }
        return new Intent.DeleteSchedule(id.GetString() ?? string.Empty);
    }

    private static Intent? ParsePlatform(JsonElement intent)
    {
        if (!TryBool(intent, "enabled", out var enabled)
            || !TryEnumValue(intent, "platform", PlatformWire, out var platform))
        {
            return null;
        }
        return new Intent.SetPlatform(platform, enabled);
    }

    /// <summary>
    /// "milli" must lie in 1..1000: 1000 is accepted and 0 or 1001 fail. Because the range tops out
    /// at 1000, the ushort cast at the end keeps the value intact.
    /// </summary>
    private static Intent? ParseTripLine(JsonElement intent)
    {
        if (!TryEnumValue(intent, "shield", ShieldWire, out var shield)
            || !TryUInt64(intent, "milli", out var milli) || milli == 0 || milli > 1000)
        {
            LastEnumError = Malformed;
            return null;
        }
        return new Intent.SetTripLine(shield, (ushort)milli);
    }

    private static Intent? ParseFollowRecommended(JsonElement intent)
    {
        if (!TryEnumValue(intent, "shield", ShieldWire, out var shield)
            || !TryBool(intent, "follow", out var follow))
        {
            LastEnumError = Malformed;
            return null;
        }
        return new Intent.SetFollowRecommended(shield, follow);
    }

    /// <summary>
    /// TryStringList decides what counts as a valid "items" list; a missing key and a rejected list
    /// both fail as Malformed.
    /// </summary>
    private static Intent? ParseSetAbout(JsonElement intent)
    {
        if (!intent.TryGetProperty("items", out var items) || !TryStringList(items, out var list))
        {
            LastEnumError = Malformed;
            return null;
        }
        return new Intent.SetAbout(list);
    }

    /// <summary>
    /// Both "on" and "details" are required booleans; neither has a default.
    /// </summary>
    private static Intent? ParsePartnerAlerts(JsonElement intent)
    {
        if (!TryBool(intent, "on", out var on) || !TryBool(intent, "details", out var details))
        {
            LastEnumError = Malformed;
            return null;
        }
        return new Intent.SetPartnerAlerts(on, details);
    }

    private static Intent? ParseSilenceAlert(JsonElement intent)
    {
        // A `u8` on the wire (0 = alert instantly); a value past 255 fails the frame rather than wraps.
        if (!TryUInt64(intent, "days", out var days) || days > 255)
        {
            LastEnumError = Malformed;
            return null;
        }
        return new Intent.SetSilenceAlert((byte)days);
    }

    /// <summary>
    /// The nested "profile" object is validated by TryYouth; its failure is reported only as
    /// Malformed, not with a more specific code.
    /// </summary>
    private static Intent? ParseUpsertYouth(JsonElement intent)
    {
        if (!intent.TryGetProperty("profile", out var profile) || !TryYouth(profile, out var value))
        {
            LastEnumError = Malformed;
            return null;
        }
        return new Intent.UpsertYouth(value);
    }

    /// <summary>
    /// The wire order is armed then id, but the constructor takes id first, so a change to the
    /// argument order must keep them matched.
    /// </summary>
    private static Intent? ParseYouthArmed(JsonElement intent)
    {
        if (!TryBool(intent, "armed", out var armed) || !TryString(intent, "id", out var id))
        {
            LastEnumError = Malformed;
            return null;
        }
        return new Intent.SetYouthArmed(id, armed);
    }

    /// <summary>
    /// Unlike ParseDeleteSchedule, the id is read through TryString.
    /// </summary>
    private static Intent? ParseDeleteYouth(JsonElement intent)
    {
        if (!TryString(intent, "id", out var id))
        {
            LastEnumError = Malformed;
            return null;
        }
        return new Intent.DeleteYouth(id);
    }

    private static Intent? ParseExport(JsonElement intent)
    {
        if (!TryBool(intent, "full", out var full))
        {
            LastEnumError = Malformed;
            return null;
        }
        // `password` is optional free-form text; a value it cannot read fails the frame.
        if (!TryOptionalText(intent, "password", out var password))
        {
            LastEnumError = Malformed;
            return null;
        }
        return new Intent.ExportSupportBundle(full, password);
    }

    /// <summary>
    /// Decodes the uninstall authorization result as a body of its own rather than as an intent, so
    /// it never touches LastEnumError.
    /// </summary>
    private static DecodeResult<ProtocolBody> ParseUninstall(JsonElement body)
    {
        if (!body.TryGetProperty("outcome", out var outcomeElement)
            || outcomeElement.ValueKind != JsonValueKind.String)
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }
        switch (outcomeElement.GetString())
        {
            case "locked":
                return DecodeResult<ProtocolBody>.Ok(
                    new ProtocolBody.UninstallAuthorizationResult(UninstallOutcome.Locked, null));
            // An allowed outcome is only valid with a non-empty token, while locked carries a null
            // token; any other outcome string is Malformed.
            case "allowed":
            {
                if (!TryString(body, "token", out var token) || token.Length == 0)
                {
                    return DecodeResult<ProtocolBody>.Fail(Malformed);
                }
                return DecodeResult<ProtocolBody>.Ok(
                    new ProtocolBody.UninstallAuthorizationResult(UninstallOutcome.Allowed, token));
            }
            default:
                return DecodeResult<ProtocolBody>.Fail(Malformed);
        }
    }

    /// <summary>
    /// TrySchedule validates the nested "schedule" object; its failure becomes Malformed.
    /// </summary>
    private static Intent? ParseUpsert(JsonElement intent)
    {
        if (!intent.TryGetProperty("schedule", out var schedule) || !TrySchedule(schedule, out var value))
        {
            LastEnumError = Malformed;
            return null;
        }
        return new Intent.UpsertSchedule(value);
    }

    /// <summary>Open-session body: an exact key set, and a credential whose "kind" ("password" /
    /// "partner_code") selects its own exact key set.</summary>
    private static string? CheckOpenSession(JsonElement body)
    {
        // Unknown returns an error code when the body's keys do not pass its check against the
        // listed names, or null when they do. A null here with no "credential" present returns
        // null, with no error code.
        var missing = Unknown(body, "type", "credential");
        if (missing is not null || !body.TryGetProperty("credential", out var credential))
        {
            return missing;
        }

        if (credential.ValueKind != JsonValueKind.Object
            || !credential.TryGetProperty("kind", out var kindElement)
            || kindElement.ValueKind != JsonValueKind.String)
        {
            return Malformed;
        }

        // The credential kind picks the second key set: "password" for the password kind and
        // "code" for partner_code. Any other kind is Malformed.
        return kindElement.GetString() switch
        {
            "password" => Unknown(credential, "kind", "password"),
            "partner_code" => Unknown(credential, "kind", "code"),
            _ => Malformed,
        };
    }

    /// <summary>
    /// Checks the top-level keys first, then hands the nested "wait" object to UnknownWait.
    /// </summary>
    private static string? CheckUnlockWait(JsonElement body)
    {
        var missing = Unknown(body, "type", "wait");
        if (missing is not null || !body.TryGetProperty("wait", out var wait))
        {
            return missing;
        }

        return UnknownWait(wait);
    }

    /// <summary>
    /// Kept separate from CheckUnlockWait so the wait object's four-key set can be checked on its
    /// own.
    /// </summary>
    private static string? UnknownWait(JsonElement wait)
    {
        return Unknown(wait, "remaining_ms", "phase", "paused", "lapses_in_ms");
    }

    /// <summary>
    /// Follows the same two-stage pattern as CheckOpenSession, with "outcome" choosing which nested
    /// key set applies.
    /// </summary>
    private static string? CheckSessionResult(JsonElement body)
    {
        var missing = Unknown(body, "type", "result");
        if (missing is not null || !body.TryGetProperty("result", out var result))
        {
            return missing;
        }

        if (result.ValueKind != JsonValueKind.Object
            || !result.TryGetProperty("outcome", out var outcome)
            || outcome.ValueKind != JsonValueKind.String)
        {
            return Malformed;
        }

        // An opened result also carries scope and remaining_ms, a refused one carries a reason,
        // and a closed one carries only the outcome.
        return outcome.GetString() switch
        {
            "opened" => Unknown(result, "outcome", "scope", "remaining_ms"),
            "closed" => Unknown(result, "outcome"),
            "refused" => Unknown(result, "outcome", "reason"),
            _ => Malformed,
        };
    }

    /// <summary>`welcome` body: `protocol` must be exactly 2 (`wrong_version` rather than "malformed"
    /// for a non-2 value); `service_version` a non-empty string; the session sid must be an account id.</summary>
    private static DecodeResult<ProtocolBody> ParseWelcome(JsonElement body)
    {
        // The session sid is checked first, so a frame with both a bad sid and a wrong protocol
        // reports Malformed.
        if (!body.TryGetProperty("session_sid", out var sid) || sid.ValueKind != JsonValueKind.String)
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }
        var sessionSid = sid.GetString() ?? string.Empty;
        if (!IsAccountId(sessionSid))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }
        // The protocol must first parse as an unsigned 32-bit number, so only a readable number
        // can produce WrongVersion; for example, 3 fails as WrongVersion.
        if (!TryUInt32(body, "protocol", out var protocol, out _))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }
        if (protocol != 2)
        {
            return DecodeResult<ProtocolBody>.Fail(WrongVersion);
        }
        if (!body.TryGetProperty("service_version", out var version) || version.ValueKind != JsonValueKind.String)
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }
        // A null string is treated as empty and so fails the non-empty check below.
        var serviceVersion = version.GetString() ?? string.Empty;
        if (serviceVersion.Length == 0)
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        return DecodeResult<ProtocolBody>.Ok(
            new ProtocolBody.Welcome(sessionSid, protocol, serviceVersion));
    }
}
