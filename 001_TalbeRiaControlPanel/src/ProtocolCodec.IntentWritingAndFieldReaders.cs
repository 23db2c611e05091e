/*
 * Turns control-panel intents and intent outcomes into JSON objects with Utf8JsonWriter, and reads
 * typed values back out of JsonElement trees: shields, scopes, distraction status, scores,
 * schedules, enforcement snapshots and youth profiles. Writers emit one object per value with
 * snake_case property names and a "kind" or "outcome" discriminator. Readers are Try methods that
 * return false on any missing or mistyped property. Composite readers are built from the small
 * field readers at the bottom (TryString, TryBool, TryUInt64 and others), so they inherit those
 * readers' type and range rules. TryBool, TryTier and TryShields also store Malformed in the
 * shared LastEnumError field when they fail.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace TalbeRia.ControlPanel;

public static partial class ProtocolCodec
{
    /// <summary>
    /// Writes one intent as a single JSON object whose "kind" string names the variant, followed by
    /// that variant's fields. Variants not matched here go first to WriteSignInIntent and then to
    /// WriteWebSettingsIntent. If neither reports success, an InvalidOperationException carrying
    /// Malformed is thrown, and the writer is left inside an open object.
    /// </summary>
    private static void WriteIntent(Utf8JsonWriter writer, Intent intent)
    {
        // The object is opened before the switch and closed after it, so every case, including the
        // ones delegated to other writers, only writes properties.
        writer.WriteStartObject();
        switch (intent)
        {
            case Intent.SetToggle intentValue:
                writer.WriteString("kind", "set_toggle");
                writer.WriteString("shield", ShieldName(intentValue.Shield));
                writer.WriteBoolean("enabled", intentValue.Enabled);
                break;
            case Intent.SetOcr intentValue:
                writer.WriteString("kind", "set_ocr");
                writer.WriteBoolean("enabled", intentValue.Enabled);
                break;
            case Intent.SetChannel intentValue:
                writer.WriteString("kind", "set_channel");
                writer.WriteString("channel", ChannelName(intentValue.Channel));
                break;
            case Intent.SetScope intentValue:
                writer.WriteString("kind", "set_scope");
                writer.WriteString("scope", ScopeName(intentValue.Scope));
                writer.WriteBoolean("enabled", intentValue.Enabled);
                break;
            case Intent.SetDistraction intentValue:
                writer.WriteString("kind", "set_distraction");
                writer.WriteBoolean("main", intentValue.Main);
                writer.WritePropertyName("scopes");
                writer.WriteStartArray();
                // Scopes are written as an array of names in the order Enum.GetValues returns, and
                // only the scopes set in the flags are included. If none are set, the array is
                // empty, e.g. [].
                foreach (ScopeId scope in Enum.GetValues<ScopeId>())
                {
                    if (intentValue.Scopes.Has(scope)) writer.WriteStringValue(ScopeName(scope));
                }
                writer.WriteEndArray();
                // The "restore_scopes" flag goes through WriteFlag rather than WriteBoolean,
                // unlike the other booleans in this switch.
                WriteFlag(writer, "restore_scopes", intentValue.RestoreScopes);
                break;
            case Intent.SetMonitoring intentValue:
                writer.WriteString("kind", "set_monitoring");
                writer.WriteBoolean("enabled", intentValue.Enabled);
                break;
            // Stop, Quit and the other parameterless intents carry nothing but their "kind".
            case Intent.Stop: writer.WriteString("kind", "stop"); break;
            case Intent.Quit: writer.WriteString("kind", "quit"); break;
            case Intent.SetAutostart intentValue:
                writer.WriteString("kind", "set_autostart");
                writer.WriteBoolean("enabled", intentValue.Enabled);
                break;
            case Intent.SetupReset: writer.WriteString("kind", "setup_reset"); break;
            case Intent.FullDetailExport: writer.WriteString("kind", "full_detail_export"); break;
            case Intent.ClearHistory: writer.WriteString("kind", "clear_history"); break;
            case Intent.SetTier intentValue:
                writer.WriteString("kind", "set_tier");
                // The tier is written as a raw number. TryTier on the reading side accepts only 0,
                // 1 or 2.
                writer.WriteNumber("tier", intentValue.Tier);
                // partner_mode is omitted for Key rather than written as a value.
                if (intentValue.Mode != PartnerMode.Key) writer.WriteString("partner_mode", PartnerModeName(intentValue.Mode));
                break;
            case Intent.SetDelay intentValue:
                writer.WriteString("kind", "set_delay");
                writer.WriteNumber("delay_ms", intentValue.DelayMs);
                break;
            case Intent.SetCoolOff intentValue:
                writer.WriteString("kind", "set_cool_off");
                writer.WriteBoolean("enabled", intentValue.Enabled);
                writer.WriteNumber("trigger_count", intentValue.TriggerCount);
                writer.WriteNumber("window_ms", intentValue.WindowMs);
                writer.WriteNumber("block_ms", intentValue.BlockMs);
                break;
            case Intent.UpsertSchedule intentValue:
                writer.WriteString("kind", "upsert_schedule");
                writer.WritePropertyName("schedule");
                WriteSchedule(writer, intentValue.Schedule);
                break;
            case Intent.DeleteSchedule intentValue:
                writer.WriteString("kind", "delete_schedule");
                writer.WriteString("id", intentValue.Id);
                break;
            case Intent.PrepareUninstall: writer.WriteString("kind", "prepare_uninstall"); break;
            case Intent.PrepareUpgrade: writer.WriteString("kind", "prepare_upgrade"); break;
            case Intent.CheckForUpdates: writer.WriteString("kind", "check_for_updates"); break;
            case Intent.SetPlatform intentValue:
                writer.WriteString("kind", "set_platform");
                writer.WriteString("platform", PlatformName(intentValue.Platform));
                writer.WriteBoolean("enabled", intentValue.Enabled);
                break;
            case Intent.SetTripLine intentValue:
                writer.WriteString("kind", "set_trip_line");
                writer.WriteString("shield", ShieldName(intentValue.Shield));
                writer.WriteNumber("milli", intentValue.Milli);
                break;
            case Intent.SetFollowRecommended intentValue:
                writer.WriteString("kind", "set_follow_recommended");
                writer.WriteString("shield", ShieldName(intentValue.Shield));
                writer.WriteBoolean("follow", intentValue.Follow);
                break;
            case Intent.SetPreferences intentValue:
                // SetPreferences is the only variant in this switch that writes no "kind" here;
                // WriteSetPreferences writes all of its properties.
                WriteSetPreferences(writer, intentValue);
                break;
            case Intent.SetSilenceAlert intentValue:
                writer.WriteString("kind", "set_silence_alert");
                writer.WriteNumber("days", intentValue.Days);
                break;
            case Intent.SetPartnerAlerts intentValue:
                writer.WriteString("kind", "set_partner_alerts");
                writer.WriteBoolean("on", intentValue.On);
                writer.WriteBoolean("details", intentValue.Details);
                break;
            case Intent.SetAbout intentValue:
                writer.WriteString("kind", "set_about");
                writer.WritePropertyName("items");
                writer.WriteStartArray();
                // Items are written in list order as plain strings, and an empty list gives an
                // empty array.
                foreach (string item in intentValue.Items) writer.WriteStringValue(item);
                writer.WriteEndArray();
                break;
            case Intent.AddExcludedApp intentValue:
                writer.WriteString("kind", "add_excluded_app");
                writer.WritePropertyName("app");
                // Add and remove share the same "app" payload shape, and only "kind" tells them
                // apart.
                WriteExcludedApp(writer, intentValue.App);
                break;
            case Intent.RemoveExcludedApp intentValue:
                writer.WriteString("kind", "remove_excluded_app");
                writer.WritePropertyName("app");
                WriteExcludedApp(writer, intentValue.App);
                break;
            case Intent.SetSystemLockdown intentValue:
                writer.WriteString("kind", "set_system_lockdown");
                writer.WriteBoolean("enabled", intentValue.Enabled);
                break;
            case Intent.SetSafeReveal intentValue:
                writer.WriteString("kind", "set_safe_reveal");
                writer.WriteBoolean("enabled", intentValue.Enabled);
                break;
            case Intent.UpsertYouth intentValue:
                writer.WriteString("kind", "upsert_youth");
                writer.WritePropertyName("profile");
                // status is false here, so an upsert never sends the "checked" flag even if the
                // profile has it set.
                WriteYouth(writer, intentValue.Profile, false);
                break;
            case Intent.SetYouthArmed intentValue:
                writer.WriteString("kind", "set_youth_armed");
                writer.WriteString("id", intentValue.Id);
                writer.WriteBoolean("armed", intentValue.Armed);
                break;
            case Intent.DeleteYouth intentValue:
                writer.WriteString("kind", "delete_youth");
                writer.WriteString("id", intentValue.Id);
                break;
            case Intent.ExportSupportBundle intentValue:
                writer.WriteString("kind", "export_support_bundle");
                writer.WriteBoolean("full", intentValue.Full);
                // The password goes through WriteOptionalText, so whether the property appears
                // depends on that helper rather than on this case.
                WriteOptionalText(writer, "password", intentValue.Password);
                break;
            case Intent.CompleteSetup:
                writer.WriteString("kind", "complete_setup");
                break;
            default:
                // Short-circuit order matters: the web-settings writer is tried only when the
                // sign-in writer declines the intent.
                if (!WriteSignInIntent(writer, intent) && !WriteWebSettingsIntent(writer, intent))
                    throw new InvalidOperationException(Malformed);
                break;
        }
        writer.WriteEndObject();
    }

    /// <summary>
    /// Writes an intent outcome as an object with an "outcome" string: "applied" alone,
    /// "needs_unlock" with a "purpose", or "refused" with fields from WriteRefusal. Any other
    /// outcome type throws with Malformed.
    /// </summary>
    private static void WriteOutcome(Utf8JsonWriter writer, IntentOutcome outcome)
    {
        writer.WriteStartObject();
        switch (outcome)
        {
            case IntentOutcome.Applied:
                writer.WriteString("outcome", "applied");
                break;
            case IntentOutcome.NeedsUnlock unlock:
                writer.WriteString("outcome", "needs_unlock");
                writer.WriteString("purpose", PurposeName(unlock.Purpose));
                break;
            case IntentOutcome.Refused refused:
                writer.WriteString("outcome", "refused");
                WriteRefusal(writer, refused.Reason, refused.SettingId);
                break;
            default:
                throw new InvalidOperationException(Malformed);
        }
        writer.WriteEndObject();
    }

    /// <summary>
    /// Wraps a decode failure and substitutes Malformed when the caller has no specific error text.
    /// </summary>
    private static DecodeResult<ProtocolBody> FailBody(string? error) =>
        DecodeResult<ProtocolBody>.Fail(error ?? Malformed);

    /// <summary>
    /// Needs all four booleans present. The wire name "early_intent" fills the second ShieldFlags
    /// slot. On any failure, flags is all false and LastEnumError is set to Malformed.
    /// </summary>
    private static bool TryShields(JsonElement element, out ShieldFlags flags)
    {
        flags = new ShieldFlags(false, false, false, false);
        if (element.ValueKind != JsonValueKind.Object ||
            !TryBool(element, "pornography", out bool porn) ||
            !TryBool(element, "early_intent", out bool suicide) ||
            !TryBool(element, "distraction", out bool distraction) ||
            !TryBool(element, "youth", out bool youth))
        {
            LastEnumError = Malformed;
            return false;
        }
        flags = new ShieldFlags(porn, suicide, distraction, youth);
        return true;
    }

    /// <summary>
    /// Always writes all seven scope booleans, matching what TryScopes requires on read.
    /// </summary>
    private static void WriteScopes(Utf8JsonWriter writer, ScopeFlags scopes)
    {
        writer.WriteStartObject();
        writer.WriteBoolean("news", scopes.News);
        writer.WriteBoolean("shopping", scopes.Shopping);
        writer.WriteBoolean("finance", scopes.Finance);
        writer.WriteBoolean("video", scopes.Video);
        writer.WriteBoolean("forums", scopes.Forums);
        writer.WriteBoolean("gaming", scopes.Gaming);
        writer.WriteBoolean("social_media", scopes.SocialMedia);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Decodes the distraction status and checks it against the saved category selection passed in
    /// by the caller. "main" is required. "main_held" defaults to false. "remembered" and "held"
    /// default to all off when absent, but must be full scope objects when present.
    /// </summary>
    private static bool TryDistractionStatus(
        JsonElement element,
        ScopeFlags saved,
        out DistractionStatus status)
    {
        status = null!;
        bool mainHeld = false;
        ScopeFlags remembered = ScopeFlags.AllOff;
        ScopeFlags held = ScopeFlags.AllOff;
        if (element.ValueKind != JsonValueKind.Object ||
            !TryBool(element, "main", out bool parentalMain) ||
            !TryOptionalBool(element, "main_held", ref mainHeld) ||
            !element.TryGetProperty("mode", out JsonElement modeElement) ||
            modeElement.ValueKind != JsonValueKind.String ||
            (element.TryGetProperty("remembered", out JsonElement rememberedElement) &&
                !TryScopes(rememberedElement, out remembered)) ||
            (element.TryGetProperty("held", out JsonElement heldElement) &&
                !TryScopes(heldElement, out held)))
        {
            return false;
        }
        // An unknown mode string becomes null and is rejected below instead of throwing.
        DistractionMode? mode = modeElement.GetString() switch
        {
            "none" => DistractionMode.None,
            "main" => DistractionMode.Main,
            "categories" => DistractionMode.Categories,
            _ => null
        };
        // The mode must agree with the other fields: Main when main is on, otherwise None when no
        // saved categories exist, otherwise Categories. For example, main false with saved {news}
        // requires "categories".
        var expectedMode = parentalMain ? DistractionMode.Main :
            saved.IsUnset ? DistractionMode.None : DistractionMode.Categories;
        // Groups count as distinct when main is not both on and held, and when no held scope is
        // also a saved one.
        var distinctGroups = !(mainHeld && parentalMain) && !held.Overlaps(saved);
        // Distinctness is enforced only when main is off or nothing is saved. For example, main
        // false, saved {news} and held {news} overlap, so decoding fails. With main on and saved
        // {news}, the same held set is accepted.
        if (!mode.HasValue || mode != expectedMode || ((!parentalMain || saved.IsUnset) && !distinctGroups))
            return false;
        status = new DistractionStatus(mode.Value, parentalMain, remembered, mainHeld, held);
        return true;
    }

    /// <summary>
    /// Requires an object with all seven scope booleans. A missing or non-boolean flag fails, and
    /// scopes stays AllOff.
    /// </summary>
    private static bool TryScopes(JsonElement element, out ScopeFlags scopes)
    {
        scopes = ScopeFlags.AllOff;
        if (element.ValueKind != JsonValueKind.Object ||
            !TryBool(element, "news", out bool news) ||
            !TryBool(element, "shopping", out bool shopping) ||
            !TryBool(element, "finance", out bool finance) ||
            !TryBool(element, "video", out bool video) ||
            !TryBool(element, "forums", out bool forums) ||
            !TryBool(element, "gaming", out bool gaming) ||
            !TryBool(element, "social_media", out bool socialMedia))
        {
            return false;
        }
        scopes = new ScopeFlags(news, shopping, finance, video, forums, gaming, socialMedia);
        return true;
    }

    /// <summary>
    /// All four fields must be present and fit in ushort (0 to 65535). Success then depends on
    /// DistractionScore.InRange, so a parsed but out-of-range score returns false while still
    /// leaving the parsed values in score.
    /// </summary>
    private static bool TryScore(JsonElement element, out DistractionScore score)
    {
        score = new DistractionScore(0, 0, 0, 0);
        if (element.ValueKind != JsonValueKind.Object ||
            !TryUInt16(element, "work", out ushort work) ||
            !TryUInt16(element, "leisure", out ushort leisure) ||
            !TryUInt16(element, "idle", out ushort idle) ||
            !TryUInt16(element, "score", out ushort composite))
        {
            return false;
        }
        score = new DistractionScore(work, leisure, idle, composite);
        return score.InRange;
    }

    /// <summary>
    /// Decodes a schedule draft. Minutes are range-checked against 65535 before the ushort casts
    /// further down. The zone offset must be a JSON number that fits an Int32, and may be negative.
    /// "days" must be an array.
    /// </summary>
    private static bool TrySchedule(JsonElement element, out ScheduleDraft schedule)
    {
        schedule = new ScheduleDraft(string.Empty, string.Empty, false, [], string.Empty, 0, 0, string.Empty, 0, false, false, null, null, false);
        if (element.ValueKind != JsonValueKind.Object ||
            !TryString(element, "id", out string id) ||
            !TryString(element, "name", out string name) ||
            !TryBool(element, "weekly", out bool weekly) ||
            !TryString(element, "date", out string date) ||
            !TryString(element, "zone_name", out string zone) ||
            !TryUInt64(element, "start_minute", out ulong start) ||
            !TryUInt64(element, "end_minute", out ulong end) ||
            start > 65535 ||
            end > 65535 ||
            !element.TryGetProperty("zone_offset_minutes", out JsonElement zoneElement) ||
            !zoneElement.TryGetInt32(out int zoneOffset) ||
            !TryBool(element, "force_distraction", out bool forceDistraction) ||
            !element.TryGetProperty("days", out JsonElement daysElement) ||
            daysElement.ValueKind != JsonValueKind.Array)
        {
            return false;
        }
        string ulysses = string.Empty;
        bool hasUlysses = element.TryGetProperty("ulysses", out _);
        // "ulysses" is optional, but when present it must be one of "off", "schedule" or "all".
        if (hasUlysses && (!TryString(element, "ulysses", out ulysses) ||
                ulysses is not ("off" or "schedule" or "all")))
            return false;
        bool hasStrict = element.TryGetProperty("strict", out _);
        bool strict = false;
        if (hasStrict && !TryBool(element, "strict", out strict)) return false;
        // At least one of "ulysses" or "strict" must be present. When both are present, strict
        // must be true exactly when ulysses is "all". For example, ulysses "schedule" with strict
        // true is rejected.
        if (!hasUlysses && !hasStrict) return false;
        if (hasUlysses && hasStrict && (ulysses == "all") != strict) return false;
        // With only "strict" present, the mode is derived from it: true gives "all" and false
        // gives "off". It can never be "schedule" this way.
        if (!hasUlysses) ulysses = strict ? "all" : "off";
        var days = new List<int>();
        foreach (JsonElement dayElement in daysElement.EnumerateArray())
        {
            // Each day must be an integer from 0 to 6. Duplicates and an empty array pass this
            // check.
            if (!dayElement.TryGetInt32(out int day) || day is < 0 or > 6) return false;
            days.Add(day);
        }
        ScopeFlags? scopes = null;
        if (element.TryGetProperty("scopes", out JsonElement scopeElement))
        {
            if (!TryScopeObject(scopeElement, out ScopeFlags decoded)) return false;
            scopes = decoded;
        }
        PlatformFlags? platforms = null;
        if (element.TryGetProperty("platforms", out JsonElement platformElement))
        {
            if (!TryPlatforms(platformElement, out PlatformFlags decoded)) return false;
            platforms = decoded;
        }
        // The strict argument is rebuilt as ulysses == "all", and the last flag marks the
        // "schedule" mode. For example, ulysses "schedule" gives strict false and the last flag
        // true.
        schedule = new ScheduleDraft(id, name, weekly, days, date, (ushort)start, (ushort)end, zone,
            zoneOffset, forceDistraction, ulysses == "all", scopes, platforms, ulysses == "schedule");
        return true;
    }

    /// <summary>
    /// Reads the same seven scope flags as TryScopes but does no ValueKind check of its own,
    /// leaving that to TryBool's property lookups.
    /// </summary>
    private static bool TryScopeObject(JsonElement element, out ScopeFlags scopes)
    {
        scopes = ScopeFlags.AllOff;
        if (!TryBool(element, "news", out bool news) ||
            !TryBool(element, "shopping", out bool shopping) ||
            !TryBool(element, "finance", out bool finance) ||
            !TryBool(element, "video", out bool video) ||
            !TryBool(element, "forums", out bool forums) ||
            !TryBool(element, "gaming", out bool gaming) ||
            !TryBool(element, "social_media", out bool socialMedia))
        {
            return false;
        }
        scopes = new ScopeFlags(news, shopping, finance, video, forums, gaming, socialMedia);
        return true;
    }

    /// <summary>
    /// Requires all seven platform booleans. Like TryScopeObject, it does not check ValueKind
    /// before the lookups.
    /// </summary>
    private static bool TryPlatforms(JsonElement element, out PlatformFlags flags)
    {
        flags = PlatformFlags.None;
        if (!TryBool(element, "x", out bool x) ||
            !TryBool(element, "facebook", out bool facebook) ||
            !TryBool(element, "instagram", out bool instagram) ||
            !TryBool(element, "reddit", out bool reddit) ||
            !TryBool(element, "tiktok", out bool tiktok) ||
            !TryBool(element, "youtube", out bool youtube) ||
            !TryBool(element, "linkedin", out bool linkedin))
        {
            return false;
        }
        flags = new PlatformFlags(x, facebook, instagram, reddit, tiktok, youtube, linkedin);
        return true;
    }

    /// <summary>
    /// Decodes the enforcement snapshot, in which every section is optional. Missing platforms and
    /// scopes stay at None and AllOff, missing blocklist and youth stay null, and missing "about"
    /// stays empty. Any section that is present must decode completely, or the whole snapshot
    /// fails.
    /// </summary>
    private static bool TryEnforced(JsonElement element, out Enforced enforced)
    {
        enforced = Enforced.None;
        if (element.ValueKind != JsonValueKind.Object) return false;
        PlatformFlags platforms = PlatformFlags.None;
        if (element.TryGetProperty("platforms", out JsonElement platformsElement) &&
            !TryPlatforms(platformsElement, out platforms)) return false;
        BlocklistStamp? blocklist = null;
        if (element.TryGetProperty("blocklist", out JsonElement stamp))
        {
            // The blocklist stamp needs a hash string plus non-negative integer count and
            // fetched_at values.
            if (stamp.ValueKind != JsonValueKind.Object ||
                !TryString(stamp, "sha256", out string hash) ||
                !TryUInt64(stamp, "count", out ulong count) ||
                !TryUInt64(stamp, "fetched_at", out ulong fetched))
            {
                return false;
            }
            blocklist = new BlocklistStamp(hash, count, fetched);
        }
        EnforcedYouth? youth = null;
        if (element.TryGetProperty("youth", out JsonElement youthElement))
        {
            bool secondLook = false;
            bool safeReveal = false;
            // The youth section requires allowed, forbidden, threshold (at most 65535, since it is
            // cast to ushort), grace and a full blocks object. second_look and safe_reveal default
            // to false.
            if (youthElement.ValueKind != JsonValueKind.Object ||
                !TryString(youthElement, "allowed", out string allowed) ||
                !TryString(youthElement, "forbidden", out string forbidden) ||
                !TryUInt64(youthElement, "threshold_milli", out ulong threshold) ||
                threshold > 65535 ||
                !TryUInt64(youthElement, "grace_ms", out ulong grace) ||
                !youthElement.TryGetProperty("blocks", out JsonElement blocksElement) ||
                !TryPlatforms(blocksElement, out PlatformFlags blocks) ||
                !TryOptionalBool(youthElement, "second_look", ref secondLook) ||
                !TryOptionalBool(youthElement, "safe_reveal", ref safeReveal))
            {
                return false;
            }
            youth = new EnforcedYouth(allowed, forbidden, (ushort)threshold, grace, blocks, secondLook, safeReveal);
        }
        ScopeFlags scopes = ScopeFlags.AllOff;
        if (element.TryGetProperty("scopes", out JsonElement scopeElement) &&
            !TryScopes(scopeElement, out scopes)) return false;
        IReadOnlyList<string> about = Array.Empty<string>();
        if (element.TryGetProperty("about", out JsonElement aboutElement))
        {
            // The about list must decode as strings and also pass AboutTextsValid.
            if (!TryStringList(aboutElement, out about) || !AboutTextsValid(about)) return false;
        }
        bool earlyIntent = false;
        bool distraction = false;
        if (element.TryGetProperty("second_look", out JsonElement secondLookElement))
        {
            if (secondLookElement.ValueKind != JsonValueKind.Object ||
                !TryOptionalBool(secondLookElement, "early_intent", ref earlyIntent) ||
                !TryOptionalBool(secondLookElement, "distraction", ref distraction))
                return false;
        }
        bool grace_ = false;
        if (!TryOptionalBool(element, "early_intent_grace", ref grace_)) return false;
        string? retired = null;
        // The raw "second_look" object is kept in compact JSON form as RetiredSecondLook, separate
        // from the boolean checks on it above.
        if (element.TryGetProperty("second_look", out JsonElement retiredElement))
            retired = CompactJson(retiredElement);
        // TryExcludedAppList returns an error value here: any non-null result rejects the whole
        // snapshot, and a null result means the list was accepted.
        if (TryExcludedAppList(element, "excluded_apps", standingAllowed: false,
            out IReadOnlyList<ExcludedApp> excludedApps) is not null)
            return false;
        enforced = new Enforced
        {
            Platforms = platforms,
            Blocklist = blocklist,
            Youth = youth,
            Scopes = scopes,
            About = about,
            RetiredSecondLook = retired,
            EarlyIntentGrace = grace_,
            ExcludedApps = excludedApps
        };
        return true;
    }

    /// <summary>
    /// Decodes a youth profile without checking that the element is an object. "checked",
    /// "second_look" and "safe_reveal" default to false, and every other field is required. The
    /// threshold is capped at 65535 before its ushort cast.
    /// </summary>
    private static bool TryYouth(JsonElement element, out YouthProfile profile)
    {
        profile = new YouthProfile(string.Empty, [], false, 0, 0, PlatformFlags.None, string.Empty, string.Empty, string.Empty, false, false, false);
        bool accountChecks = false;
        bool secondLook = false;
        bool safeReveal = false;
        if (!TryString(element, "id", out string id) ||
            !TryBool(element, "armed", out bool armed) ||
            !TryUInt64(element, "threshold_milli", out ulong threshold) ||
            threshold > 65535 ||
            !TryUInt64(element, "grace_ms", out ulong grace) ||
            !TryString(element, "name", out string name) ||
            !TryString(element, "allowed", out string allowed) ||
            !TryString(element, "forbidden", out string forbidden) ||
            !TryOptionalBool(element, "checked", ref accountChecks) ||
            !TryOptionalBool(element, "second_look", ref secondLook) ||
            !TryOptionalBool(element, "safe_reveal", ref safeReveal) ||
            !element.TryGetProperty("platforms", out JsonElement platformsElement) ||
            !TryPlatforms(platformsElement, out PlatformFlags platforms) ||
            !element.TryGetProperty("accounts", out JsonElement accountsElement) ||
            accountsElement.ValueKind != JsonValueKind.Array)
        {
            return false;
        }
        var accounts = new List<string>();
        foreach (JsonElement accountElement in accountsElement.EnumerateArray())
        {
            // Every account entry must be a string. A single number or null entry rejects the
            // whole profile.
            if (accountElement.ValueKind != JsonValueKind.String) return false;
            accounts.Add(accountElement.GetString() ?? string.Empty);
        }
        profile = new YouthProfile(id, accounts, armed, (ushort)threshold, grace, platforms, name, allowed, forbidden, accountChecks, secondLook, safeReveal);
        return true;
    }

    /// <summary>
    /// Always writes all seven platform flags, which is what TryPlatforms requires on read.
    /// </summary>
    private static void WritePlatforms(Utf8JsonWriter writer, PlatformFlags flags)
    {
        writer.WriteStartObject();
        writer.WriteBoolean("x", flags.X);
        writer.WriteBoolean("facebook", flags.Facebook);
        writer.WriteBoolean("instagram", flags.Instagram);
        writer.WriteBoolean("reddit", flags.Reddit);
        writer.WriteBoolean("tiktok", flags.Tiktok);
        writer.WriteBoolean("youtube", flags.Youtube);
        writer.WriteBoolean("linkedin", flags.Linkedin);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Optional flags are written only when true, so a false value is simply absent and reads back
    /// as false through TryOptionalBool. "checked" is also written only in status mode.
    /// </summary>
    private static void WriteYouth(Utf8JsonWriter writer, YouthProfile profile, bool status)
    {
        writer.WriteStartObject();
        writer.WriteString("id", profile.Id);
        writer.WritePropertyName("accounts");
        writer.WriteStartArray();
        foreach (string account in profile.Accounts) writer.WriteStringValue(account);
        writer.WriteEndArray();
        writer.WriteBoolean("armed", profile.Armed);
        writer.WriteNumber("threshold_milli", profile.ThresholdMilli);
        writer.WriteNumber("grace_ms", profile.GraceMs);
        writer.WritePropertyName("platforms");
        WritePlatforms(writer, profile.Platforms);
        writer.WriteString("name", profile.Name);
        writer.WriteString("allowed", profile.Allowed);
        writer.WriteString("forbidden", profile.Forbidden);
        if (status && profile.Checked) writer.WriteBoolean("checked", true);
        if (profile.SecondLook) writer.WriteBoolean("second_look", true);
        if (profile.SafeReveal) writer.WriteBoolean("safe_reveal", true);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Maps a wire name to a platform, returning null for any unrecognised string so the caller can
    /// reject it.
    /// </summary>
    private static PlatformId? PlatformWire(string value) => value switch
    {
        "x" => PlatformId.X,
        "facebook" => PlatformId.Facebook,
        "instagram" => PlatformId.Instagram,
        "reddit" => PlatformId.Reddit,
        "tiktok" => PlatformId.Tiktok,
        "youtube" => PlatformId.Youtube,
        "linkedin" => PlatformId.Linkedin,
        _ => null
    };

    /// <summary>
    /// The default arm sends every value not listed, including Linkedin, to "linkedin".
    /// </summary>
    private static string PlatformName(PlatformId platform) => platform switch
    {
        PlatformId.X => "x",
        PlatformId.Facebook => "facebook",
        PlatformId.Instagram => "instagram",
        PlatformId.Reddit => "reddit",
        PlatformId.Tiktok => "tiktok",
        PlatformId.Youtube => "youtube",
        _ => "linkedin"
    };

    /// <summary>
    /// Succeeds only when the property exists and is a JSON string. An empty string is accepted.
    /// </summary>
    private static bool TryString(JsonElement element, string name, out string value)
    {
        value = string.Empty;
        if (!element.TryGetProperty(name, out JsonElement property) ||
            property.ValueKind != JsonValueKind.String)
        {
            return false;
        }
        value = property.GetString() ?? string.Empty;
        return true;
    }

    /// <summary>
    /// Accepts only an integer tier from 0 to 2. For example, 3, -1 or 1.5 fail, tier is reset to
    /// 0, and LastEnumError is set to Malformed.
    /// </summary>
    private static bool TryTier(JsonElement body, out int tier)
    {
        tier = 0;
        if (!body.TryGetProperty("tier", out JsonElement element) ||
            !element.TryGetInt32(out tier) ||
            tier < 0 ||
            tier > 2)
        {
            LastEnumError = Malformed;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Only true or false literals are accepted, so "true" as a string, 1 or null fail and set
    /// LastEnumError to Malformed.
    /// </summary>
    private static bool TryBool(JsonElement obj, string name, out bool value)
    {
        value = false;
        if (!obj.TryGetProperty(name, out JsonElement element) ||
            (element.ValueKind != JsonValueKind.True &&
             element.ValueKind != JsonValueKind.False))
        {
            LastEnumError = Malformed;
            return false;
        }
        value = element.GetBoolean();
        return true;
    }

    /// <summary>
    /// An absent property succeeds and leaves the caller's current value, which is how the defaults
    /// set before these calls survive. A present property must be a real boolean.
    /// </summary>
    private static bool TryOptionalBool(JsonElement obj, string name, ref bool value)
    {
        if (!obj.TryGetProperty(name, out _))
        {
            return true;
        }
        return TryBool(obj, name, out value);
    }

    /// <summary>
    /// An absent property succeeds and keeps value unchanged. A present one must pass TryText
    /// before it is assigned.
    /// </summary>
    private static bool TryOptionalString(
        JsonElement obj,
        string name,
        ref string? value)
    {
        if (!obj.TryGetProperty(name, out _)) return true;
        if (!TryText(obj, name, out string text)) return false;
        value = text;
        return true;
    }

    /// <summary>
    /// Reports why reading an unsigned 32-bit value failed: the error stays Malformed for a
    /// missing, non-numeric, negative or fractional value. For example, 4294967298 fails
    /// TryGetUInt32 but passes TryGetUInt64, so the error becomes WrongVersion.
    /// </summary>
    private static bool TryUInt32(JsonElement obj, string name, out uint value, out string error)
    {
        value = 0;
        error = Malformed;
        if (!obj.TryGetProperty(name, out JsonElement element)) return false;
        if (element.ValueKind != JsonValueKind.Number) return false;
        if (!element.TryGetUInt32(out value))
        {
            // ~2^32+2 must not masquerade as a small accepted protocol version.
            if (element.TryGetUInt64(out ulong large) && large != 2)
                error = WrongVersion;
            return false;
        }
        return true;
    }

    /// <summary>
    /// The same read as TryUInt32 without the error detail. Any failure just returns false with
    /// value 0.
    /// </summary>
    private static bool TryUInt32Value(JsonElement obj, string name, out uint value)
    {
        value = 0;
        return obj.TryGetProperty(name, out JsonElement element) &&
            element.ValueKind == JsonValueKind.Number &&
            element.TryGetUInt32(out value);
    }

    /// <summary>
    /// Accepts only a non-negative integer that fits in 64 bits. Negative, fractional or
    /// non-numeric values return false.
    /// </summary>
    private static bool TryUInt64(JsonElement obj, string name, out ulong value)
    {
        value = 0;
        return obj.TryGetProperty(name, out JsonElement element) &&
            element.ValueKind == JsonValueKind.Number &&
            element.TryGetUInt64(out value);
    }
}
