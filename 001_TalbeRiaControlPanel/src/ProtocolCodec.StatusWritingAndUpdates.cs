/*
 * Serializes a ServiceStatus into the fields of a "status" frame, and parses and checks the
 * optional "update" object that the same frame carries. WriteStatus only writes properties, so the
 * caller must open the enclosing JSON object before calling it and close it afterwards. Most
 * fields are left out when they hold their default: false flags go through WriteFlag, empty text
 * through WriteOptionalText, and zero counts, empty lists and unset groups are skipped inline. A
 * reader must therefore fill in the defaults itself. On the reading side, TryUpdate uses
 * VersionLabel, UpdatePhaseWire and DownloadProgressValid, and any failure rejects the whole
 * update object.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace TalbeRia.ControlPanel;

public static partial class ProtocolCodec
{
    // ----------------------------------------------------------------------- serialization

    private static void WriteStatus(Utf8JsonWriter writer, ServiceStatus status)
    {
        // Writes property/value pairs straight into an object the caller has already started, with
        // no StartObject of its own. The order here sets the key order of the frame, and the
        // sign-in and web-settings helpers at the end append their keys after all of these.
        writer.WriteString("type", "status");
        writer.WriteBoolean("monitoring", status.Monitoring);
        writer.WriteString("health", HealthName(status.Health));
        // Unlike most groups below, shields is always written, with all four booleans present
        // whether true or false.
        writer.WritePropertyName("shields");
        writer.WriteStartObject();
        writer.WriteBoolean("pornography", status.Shields.Pornography);
        writer.WriteBoolean("early_intent", status.Shields.EarlyIntent);
        writer.WriteBoolean("distraction", status.Shields.Distraction);
        writer.WriteBoolean("youth", status.Shields.Youth);
        writer.WriteEndObject();
        writer.WriteString("lock", LockName(status.Lock));
        // tier and policy_version are written unconditionally, so a value of zero still appears on
        // the wire.
        writer.WriteNumber("tier", status.Tier);
        writer.WriteNumber("policy_version", status.PolicyVersion);
        writer.WriteString("channel", ChannelName(status.Channel));
        writer.WritePropertyName("settings");
        // The property name is already written here, so WriteSettings must emit exactly one
        // complete JSON value or the writer's structure breaks.
        WriteSettings(writer, status.Settings);
        // The whole group is skipped when unset. Once it is written, all seven booleans appear,
        // false ones included, so a reader can tell an unset group from one with every scope off.
        if (!status.Scopes.IsUnset)
        {
            writer.WritePropertyName("scopes");
            writer.WriteStartObject();
            writer.WriteBoolean("news", status.Scopes.News);
            writer.WriteBoolean("shopping", status.Scopes.Shopping);
            writer.WriteBoolean("finance", status.Scopes.Finance);
            writer.WriteBoolean("video", status.Scopes.Video);
            writer.WriteBoolean("forums", status.Scopes.Forums);
            writer.WriteBoolean("gaming", status.Scopes.Gaming);
            writer.WriteBoolean("social_media", status.Scopes.SocialMedia);
            writer.WriteEndObject();
        }
        if (status.DistractionWay is { } way)
        {
            writer.WritePropertyName("distraction");
            writer.WriteStartObject();
            // Only None and Main get their own words; every other mode value is sent as
            // "categories".
            writer.WriteString("mode", way.Mode == DistractionMode.None ? "none"
                : way.Mode == DistractionMode.Main ? "main" : "categories");
            writer.WriteBoolean("main", way.Main);
            // remembered and held are each left out when unset, and main_held appears only when
            // true, so a minimal distraction object carries just mode and main.
            if (!way.Remembered.IsUnset)
            {
                writer.WritePropertyName("remembered");
                WriteScopes(writer, way.Remembered);
            }
            WriteFlag(writer, "main_held", way.MainHeld);
            if (!way.Held.IsUnset)
            {
                writer.WritePropertyName("held");
                WriteScopes(writer, way.Held);
            }
            writer.WriteEndObject();
        }
        if (status.Distraction is { } score)
        {
            writer.WritePropertyName("distraction_score");
            writer.WriteStartObject();
            writer.WriteNumber("work", score.Work);
            writer.WriteNumber("leisure", score.Leisure);
            writer.WriteNumber("idle", score.Idle);
            writer.WriteNumber("score", score.Score);
            writer.WriteEndObject();
        }
        // A zero or negative delay is dropped, so a reader must treat a missing delay_ms as no
        // delay.
        if (status.DelayMs > 0)
        {
            writer.WriteNumber("delay_ms", status.DelayMs);
        }
        // Key is the default and is left out, so a reader must treat a missing
        // partner_mode as Key. The same rule applies inside partner_pending.
        if (status.PartnerMode != PartnerMode.Key)
        {
            writer.WriteString("partner_mode", PartnerModeName(status.PartnerMode));
        }
        WriteFlag(writer, "tamper_lock", status.TamperLock);
        WriteFlag(writer, "settings_freeze", status.SettingsFreeze);
        WriteFlag(writer, "youth_armed", status.YouthArmed);
        if (status.Session is { } session)
        {
            writer.WritePropertyName("session");
            writer.WriteStartObject();
            writer.WriteString("scope", ScopeWireName(session.Scope));
            writer.WriteNumber("remaining_ms", session.RemainingMs);
            writer.WriteEndObject();
        }
        if (status.UnlockWait is { } wait)
        {
            writer.WritePropertyName("unlock_wait");
            WriteWait(writer, wait);
        }
        // Presence comes from the nullable and not from the value, so a lockout of 0 ms is still
        // written as 0, while null leaves the key out.
        if (status.PasswordLockoutRemainingMs is { } lockout)
        {
            writer.WriteNumber("password_lockout_remaining_ms", lockout);
        }
        if (status.UlyssesRemainingMs is { } skipRemaining)
        {
            writer.WriteNumber("ulysses_remaining_ms", skipRemaining);
        }
        WriteFlag(writer, "ulysses_paused", status.UlyssesPaused);
        // holds appears only when at least one span exists; an empty list and a missing list look
        // the same on the wire.
        if (status.Holds.Count > 0)
        {
            writer.WritePropertyName("holds");
            writer.WriteStartArray();
            foreach (HoldSpan span in status.Holds)
            {
                writer.WriteStartObject();
                // A span that has already begun (StartsInMs 0 or less) carries only ends_in_ms.
                // For example, StartsInMs 0 and EndsInMs 60000 is written as {"ends_in_ms":60000}.
                if (span.StartsInMs > 0)
                {
                    writer.WriteNumber("starts_in_ms", span.StartsInMs);
                }
                writer.WriteNumber("ends_in_ms", span.EndsInMs);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }
        WriteFlag(writer, "password_set", status.PasswordSet);
        WriteFlag(writer, "password_reset_pending", status.PasswordResetPending);
        WriteFlag(writer, "partner_saved", status.PartnerSaved);
        // Null and empty strings are both omitted, so neither partner_name nor partner_masked can
        // be sent as an empty string.
        WriteOptionalText(writer, "partner_name", status.PartnerName);
        WriteOptionalText(writer, "partner_masked", status.PartnerMasked);
        if (status.Recovery is { } recoveryStatus)
        {
            writer.WritePropertyName("recovery");
            writer.WriteStartObject();
            writer.WriteString("email_masked", recoveryStatus.EmailMasked);
            writer.WriteBoolean("is_account", recoveryStatus.IsAccount);
            writer.WriteEndObject();
        }
        if (status.PartnerPending is { } pending)
        {
            writer.WritePropertyName("partner_pending");
            writer.WriteStartObject();
            writer.WriteString("name", pending.Name);
            writer.WriteString("masked", pending.Masked);
            writer.WriteString("state", InviteStateName(pending.State));
            WriteFlag(writer, "tier_on_confirm", pending.TierOnConfirm);
            // As at the top level, a pending invite in Key mode leaves out partner_mode.
            if (pending.Mode != PartnerMode.Key)
            {
                writer.WriteString("partner_mode", PartnerModeName(pending.Mode));
            }
            writer.WriteEndObject();
        }
        WriteFlag(writer, "partner_change_refused", status.PartnerChangeRefused);
        WriteFlag(writer, "recovery_change_refused", status.RecoveryChangeRefused);
        if (status.PartnerHint is { } hint)
        {
            writer.WritePropertyName("partner_hint");
            writer.WriteStartObject();
            writer.WriteString("masked", hint.Masked);
            WriteOptionalText(writer, "name", hint.Name);
            writer.WriteEndObject();
        }
        // 3 is the implied default, so a reader must treat a missing silence_alert_days as 3. Any
        // other value, 0 included, is written.
        if (status.SilenceAlertDays != 3)
        {
            writer.WriteNumber("silence_alert_days", status.SilenceAlertDays);
        }
        if (status.PartnerAlerts is { } alerts)
        {
            writer.WritePropertyName("partner_alerts");
            writer.WriteStartObject();
            writer.WriteBoolean("on", alerts.On);
            writer.WriteBoolean("details", alerts.Details);
            writer.WriteString("state", AlertsStateName(alerts.State));
            writer.WriteEndObject();
        }
        // A cap of zero or less is omitted, which a reader sees the same as no cap field at all.
        if (status.UlyssesCapDays > 0)
        {
            writer.WriteNumber("ulysses_cap_days", status.UlyssesCapDays);
        }
        WriteFlag(writer, "caller_is_admin", status.CallerIsAdmin);
        if (status.Schedules.Count > 0)
        {
            writer.WritePropertyName("schedules");
            writer.WriteStartArray();
            foreach (ScheduleDraft schedule in status.Schedules)
            {
                WriteSchedule(writer, schedule);
            }
            writer.WriteEndArray();
        }
        if (status.Update is { } update)
        {
            writer.WritePropertyName("update");
            writer.WriteStartObject();
            writer.WriteString("current_version", update.CurrentVersion);
            // available_version is dropped when null or empty; TryUpdate accepts its absence but
            // rejects an empty string if one is sent.
            if (!string.IsNullOrEmpty(update.AvailableVersion))
            {
                writer.WriteString("available_version", update.AvailableVersion);
            }
            writer.WriteString("phase", UpdatePhaseName(update.Phase));
            // The byte counts are written only when present. TryUpdate accepts them only during
            // the downloading phase and only within the rules of DownloadProgressValid.
            if (update.DownloadedBytes is { } downloaded)
            {
                writer.WriteNumber("downloaded_bytes", downloaded);
            }
            if (update.TotalBytes is { } totalBytes)
            {
                writer.WriteNumber("total_bytes", totalBytes);
            }
            writer.WriteEndObject();
        }
        if (!status.Platforms.IsUnset)
        {
            writer.WritePropertyName("platforms");
            WritePlatforms(writer, status.Platforms);
        }
        // The enforced object is gated on its own unset state, and each part inside is gated
        // separately, so any subset of platforms, blocklist, youth, scopes, about and the rest may
        // appear.
        if (!status.Enforced.IsUnset)
        {
            writer.WritePropertyName("enforced");
            writer.WriteStartObject();
            if (!status.Enforced.Platforms.IsUnset)
            {
                writer.WritePropertyName("platforms");
                WritePlatforms(writer, status.Enforced.Platforms);
            }
            if (status.Enforced.Blocklist is { } stamp)
            {
                writer.WritePropertyName("blocklist");
                writer.WriteStartObject();
                writer.WriteString("sha256", stamp.Sha256);
                writer.WriteNumber("count", stamp.Count);
                writer.WriteNumber("fetched_at", stamp.FetchedAt);
                writer.WriteEndObject();
            }
            if (status.Enforced.Youth is { } youth)
            {
                writer.WritePropertyName("youth");
                writer.WriteStartObject();
                writer.WriteString("allowed", youth.Allowed);
                writer.WriteString("forbidden", youth.Forbidden);
                writer.WriteNumber("threshold_milli", youth.ThresholdMilli);
                writer.WriteNumber("grace_ms", youth.GraceMs);
                writer.WritePropertyName("blocks");
                // Inside enforced youth, blocks is always written through WritePlatforms, even
                // when the group inside it may be unset.
                WritePlatforms(writer, youth.Blocks);
                // second_look and safe_reveal are written only as true; a missing key means false.
                if (youth.SecondLook)
                {
                    writer.WriteBoolean("second_look", true);
                }
                if (youth.SafeReveal)
                {
                    writer.WriteBoolean("safe_reveal", true);
                }
                writer.WriteEndObject();
            }
            if (!status.Enforced.Scopes.IsUnset)
            {
                writer.WritePropertyName("scopes");
                WriteScopes(writer, status.Enforced.Scopes);
            }
            if (status.Enforced.About.Count > 0)
            {
                writer.WritePropertyName("about");
                writer.WriteStartArray();
                foreach (string box in status.Enforced.About)
                {
                    writer.WriteStringValue(box);
                }
                writer.WriteEndArray();
            }
            if (status.Enforced.RetiredSecondLook is { } retired)
            {
                writer.WritePropertyName("second_look");
                // The stored text goes into the output as raw JSON. By default Utf8JsonWriter
                // checks that it is one valid JSON value and throws if it is not.
                writer.WriteRawValue(retired);
            }
            if (status.Enforced.EarlyIntentGrace)
            {
                writer.WriteBoolean("early_intent_grace", true);
            }
            if (status.Enforced.ExcludedApps.Count > 0)
            {
                // WriteExcludedAppList takes the property name itself. The same key is also used
                // at the top level, but in a different object, so the two do not collide.
                WriteExcludedAppList(writer, "excluded_apps", status.Enforced.ExcludedApps);
            }
            writer.WriteEndObject();
        }
        if (status.RecommendedLines is { } lines)
        {
            writer.WritePropertyName("recommended_lines");
            writer.WriteStartObject();
            writer.WriteNumber("early_intent_milli", lines.EarlyIntentMilli);
            writer.WriteNumber("distraction_milli", lines.DistractionMilli);
            writer.WriteEndObject();
        }
        WriteFlag(writer, "system_lockdown", status.SystemLockdown);
        // This is the opposite of WriteFlag: only false is written, so a reader must treat a
        // missing autostart as true.
        if (!status.Autostart)
        {
            writer.WriteBoolean("autostart", false);
        }
        if (status.Youth.Count > 0)
        {
            writer.WritePropertyName("youth");
            writer.WriteStartArray();
            foreach (YouthProfile profile in status.Youth)
            {
                // status: true is passed so that WriteYouth writes its status-frame form of each
                // profile.
                WriteYouth(writer, profile, status: true);
            }
            writer.WriteEndArray();
        }
        if (status.Accounts.Count > 0)
        {
            writer.WritePropertyName("accounts");
            writer.WriteStartArray();
            foreach (AccountRow account in status.Accounts)
            {
                writer.WriteStartObject();
                writer.WriteString("sid", account.Sid);
                writer.WriteString("name", account.Name);
                // admin is written only for admin accounts; other rows carry just sid and name.
                if (account.Admin)
                {
                    writer.WriteBoolean("admin", true);
                }
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }
        WriteFlag(writer, "first_run", status.FirstRun);
        WriteFlag(writer, "license_moved", status.LicenseMoved);
        if (status.SupportEvent is { } supportEvent)
        {
            writer.WritePropertyName("support_event");
            writer.WriteStartObject();
            writer.WriteString("kind", SupportKindName(supportEvent.Kind));
            // Every Via value other than Online is sent as "offline".
            writer.WriteString("via", supportEvent.Via == SupportVia.Online ? "online" : "offline");
            writer.WriteNumber("at_unix_ms", supportEvent.AtUnixMs);
            writer.WriteEndObject();
        }
        // The count appears only when positive; zero is conveyed by leaving the key out.
        if (status.SupportReportsPending > 0)
        {
            writer.WriteNumber("support_reports_pending", status.SupportReportsPending);
        }
        WriteOptionalText(writer, "support_id", status.SupportId);
        WriteFlag(writer, "support_token_pending", status.SupportTokenPending);
        WriteOptionalText(writer, "question_set", status.QuestionSet);
        if (status.Permissions.Count > 0)
        {
            writer.WritePropertyName("permissions");
            // WritePermissionList writes a bare array, which is why the property name is written
            // first here.
            WritePermissionList(writer, status.Permissions);
        }
        if (status.YouthMissing.Count > 0)
        {
            writer.WritePropertyName("youth_missing");
            writer.WriteStartArray();
            foreach (YouthMissing entry in status.YouthMissing)
            {
                writer.WriteStartObject();
                writer.WriteString("id", entry.Id);
                writer.WriteNumber("missing", entry.Missing);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }
        WriteFlag(writer, "youth_no_profile", status.YouthNoProfile);
        WriteFlag(writer, "youth_offered", status.YouthOffered);
        WriteFlag(writer, "kept_offline", status.KeptOffline);
        if (status.EarlyIntentStrictLeftMs > 0)
        {
            writer.WriteNumber("early_intent_strict_left_ms", status.EarlyIntentStrictLeftMs);
        }
        // Each item always carries its text, while broad and leisure appear only when true.
        if (status.About.Count > 0)
        {
            writer.WritePropertyName("about");
            writer.WriteStartArray();
            foreach (AboutItem item in status.About)
            {
                writer.WriteStartObject();
                writer.WriteString("text", item.Text);
                WriteFlag(writer, "broad", item.Broad);
                WriteFlag(writer, "leisure", item.Leisure);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }
        if (status.ExcludedApps.Count > 0)
        {
            WriteExcludedAppList(writer, "excluded_apps", status.ExcludedApps);
        }
        // These two run last, with the same writer and status, so their keys follow every key
        // above inside the same object.
        WriteStatusSignIn(writer, status);
        WriteStatusWebSettings(writer, status);
    }

    /// <summary>
    /// Emits a JSON array of {id, state} objects and nothing else. The caller must already have
    /// written the property name.
    /// </summary>
    private static void WritePermissionList(
        Utf8JsonWriter writer, IReadOnlyList<PermissionReading> readings)
    {
        writer.WriteStartArray();
        foreach (PermissionReading reading in readings)
        {
            writer.WriteStartObject();
            writer.WriteString("id", reading.Id);
            writer.WriteString("state", PermissionWordName(reading.State));
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Writes one complete schedule object, opening and closing it, for use as an array element.
    /// Unlike the status fields, id, name, date and the zone fields are always written, even when
    /// empty.
    /// </summary>
    private static void WriteSchedule(Utf8JsonWriter writer, ScheduleDraft schedule)
    {
        writer.WriteStartObject();
        writer.WriteString("id", schedule.Id);
        writer.WriteString("name", schedule.Name);
        writer.WriteBoolean("weekly", schedule.Weekly);
        writer.WritePropertyName("days");
        writer.WriteStartArray();
        // The days are written in list order, with no sorting or de-duplication.
        foreach (int day in schedule.Days)
        {
            writer.WriteNumberValue(day);
        }
        writer.WriteEndArray();
        writer.WriteString("date", schedule.Date);
        writer.WriteNumber("start_minute", schedule.StartMinute);
        writer.WriteNumber("end_minute", schedule.EndMinute);
        writer.WriteString("zone_name", schedule.ZoneName);
        writer.WriteNumber("zone_offset_minutes", schedule.ZoneOffsetMinutes);
        writer.WriteBoolean("force_distraction", schedule.ForceDistraction);
        // Only a non-strict row that is locked gets ulysses:"schedule". A strict row is described
        // by strict:true alone, and an unlocked non-strict row has neither marker.
        if (!schedule.Strict && schedule.LockedRow)
        {
            writer.WriteString("ulysses", "schedule");
        }
        writer.WriteBoolean("strict", schedule.Strict);
        // A null Scopes and an unset one are treated alike and both leave the key out. When the
        // key is written, all seven booleans appear.
        if (schedule.Scopes is { } scopes && !scopes.IsUnset)
        {
            writer.WritePropertyName("scopes");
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
        // platforms follows the same rule: it is written only when the value is non-null and not
        // unset.
        if (schedule.Platforms is { } platformFlags && !platformFlags.IsUnset)
        {
            writer.WritePropertyName("platforms");
            WritePlatforms(writer, platformFlags);
        }
        writer.WriteEndObject();
    }

    /// <summary>
    /// Parses the optional <c>update</c> object; false flags the whole frame malformed. Each
    /// version string is bounded to a display-safe charset, and the 64-character cap bounds
    /// memory.
    /// </summary>
    private static bool TryUpdate(JsonElement update, out UpdateStatus? parsed)
    {
        // parsed stays null on every false return, so callers only get a value when the whole
        // object passed.
        parsed = null;
        // Only current_version and phase are required, and both must be JSON strings. A missing
        // key or one of the wrong kind rejects the object.
        if (update.ValueKind != JsonValueKind.Object
            || !update.TryGetProperty("current_version", out JsonElement currentElement)
            || currentElement.ValueKind != JsonValueKind.String
            || !update.TryGetProperty("phase", out JsonElement phaseElement)
            || phaseElement.ValueKind != JsonValueKind.String)
        {
            return false;
        }
        // An empty string cannot slip through here, because VersionLabel rejects length 0.
        string current = currentElement.GetString() ?? string.Empty;
        if (!VersionLabel(current))
        {
            return false;
        }
        string? available = null;
        if (update.TryGetProperty("available_version", out JsonElement availableElement))
        {
            // A present but non-string available_version, including JSON null, rejects the frame
            // instead of being ignored.
            if (availableElement.ValueKind != JsonValueKind.String)
            {
                return false;
            }
            available = availableElement.GetString();
            if (!VersionLabel(available ?? string.Empty))
            {
                return false;
            }
        }
        UpdatePhase phase;
        // An unrecognised phase word rejects the frame. There is no fallback to idle on the
        // reading side, although UpdatePhaseName falls back to "idle" when writing.
        if (UpdatePhaseWire(phaseElement.GetString() ?? string.Empty) is { } known)
        {
            phase = known;
        }
        else
        {
            return false;
        }
        // Sizes are bounded by MaxArtifactBytes, so the long narrowing is lossless.
        long? downloaded = null;
        if (update.TryGetProperty("downloaded_bytes", out JsonElement downloadedElement))
        {
            // TryGetProperty only tests whether the key is present. TryUInt64 then reads the value
            // by name as an unsigned 64-bit number, and anything above MaxArtifactBytes is
            // rejected before the narrowing cast.
            if (!TryUInt64(update, "downloaded_bytes", out ulong wire)
                || wire > MaxArtifactBytes)
            {
                return false;
            }
            downloaded = (long)wire;
        }
        long? total = null;
        if (update.TryGetProperty("total_bytes", out JsonElement totalElement))
        {
            // A total of 0 is rejected, so any known total is at least 1. A downloaded count of 0
            // is allowed.
            if (!TryUInt64(update, "total_bytes", out ulong wire)
                || wire == 0 || wire > MaxArtifactBytes)
            {
                return false;
            }
            total = (long)wire;
        }
        // The per-field checks above cannot see how fields relate to each other, so the phase and
        // the two counts are checked together last.
        if (!DownloadProgressValid(phase, downloaded, total))
        {
            return false;
        }
        parsed = new UpdateStatus(current, available, phase, downloaded, total);
        return true;
    }

    /// <summary>
    /// Applies the wire's progress rules: sizes appear only while <c>downloading</c>, a total
    /// needs a downloaded count, and downloaded never exceeds total.
    /// </summary>
    private static bool DownloadProgressValid(
        UpdatePhase phase, long? downloaded, long? total)
    {
        // With no downloaded count, the object is valid only if total is also absent, whatever the
        // phase. Examples: Verifying with both absent is accepted, but a total of 400 with no
        // downloaded count is rejected.
        if (downloaded is null)
        {
            return total is null;
        }
        // Downloading with 500 downloaded and no total is accepted, and Downloading with 500 of
        // 400 is rejected. Any other phase that carries counts is rejected.
        return phase == UpdatePhase.Downloading
            && (total is null || downloaded.Value <= total.Value);
    }

    /// <summary>
    /// Display-safe version label: 1-64 characters of printable ASCII, no spaces.
    /// </summary>
    private static bool VersionLabel(string text)
    {
        // Length is counted in UTF-16 code units, so "1.4.2" (5) passes, and 65 characters or an
        // empty string fail.
        if (text.Length < 1 || text.Length > 64)
        {
            return false;
        }
        foreach (char ch in text)
        {
            // The range '!' to '~' rules out space, control characters and all non-ASCII text, so
            // "1.4.2-beta" passes and "1.4 beta" fails.
            if (ch is < '!' or > '~')
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The match is exact and case-sensitive: "Idle" or " idle" returns null, which makes TryUpdate
    /// reject the object.
    /// </summary>
    private static UpdatePhase? UpdatePhaseWire(string value) => value switch
    {
        "idle" => UpdatePhase.Idle,
        "checking" => UpdatePhase.Checking,
        "downloading" => UpdatePhase.Downloading,
        "verifying" => UpdatePhase.Verifying,
        "ready" => UpdatePhase.Ready,
        "installing" => UpdatePhase.Installing,
        "failed" => UpdatePhase.Failed,
        _ => null,
    };

    /// <summary>
    /// The default arm covers Idle and any enum value not listed, so an out-of-range phase is
    /// written as "idle". The seven named phases round-trip through UpdatePhaseWire.
    /// </summary>
    private static string UpdatePhaseName(UpdatePhase phase) => phase switch
    {
        UpdatePhase.Checking => "checking",
        UpdatePhase.Downloading => "downloading",
        UpdatePhase.Verifying => "verifying",
        UpdatePhase.Ready => "ready",
        UpdatePhase.Installing => "installing",
        UpdatePhase.Failed => "failed",
        _ => "idle",
    };

    /// <summary>
    /// Null and empty are handled the same way and both omit the key, so a reader cannot tell them
    /// apart.
    /// </summary>
    private static void WriteOptionalText(
        System.Text.Json.Utf8JsonWriter writer, string name, string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            writer.WriteString(name, value);
        }
    }

    /// <summary>
    /// Only true is ever written, so a missing key means false; there is no way to send an explicit
    /// false through this helper.
    /// </summary>
    private static void WriteFlag(
        System.Text.Json.Utf8JsonWriter writer, string name, bool value)
    {
        if (value)
        {
            writer.WriteBoolean(name, true);
        }
    }
}
