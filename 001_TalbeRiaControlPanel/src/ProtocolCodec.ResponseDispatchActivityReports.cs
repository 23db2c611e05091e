/*
 * Decodes the bodies of JSON protocol messages into ProtocolBody records, each result a
 * DecodeResult that is either Ok with the record or Fail with an error code. ParseResponse picks a
 * parser by the message's kind string; the parsers read members through shared helpers such as
 * TryString, TryUInt64 and the TryOptional family, and most failures collapse to Malformed. Check
 * functions here only test the shape of a list (which members an item may carry), Try functions
 * read its values, and the Valid functions apply count and length caps. When an enum helper fails,
 * the parser reports LastEnumError, so that value is read right after the failing call.
 */
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace TalbeRia.ControlPanel;

public static partial class ProtocolCodec
{
    /// <summary>Kind-dispatch for the response bodies.</summary>
    static DecodeResult<ProtocolBody> ParseResponse(JsonElement body, string kind)
    {
        // The switch compares kind ordinally and case-sensitively, so "Status" does not match
        // "status"; a kind not listed falls to the default and fails as UnknownKind, which keeps
        // an unrecognised message apart from a malformed one.
        switch (kind)
        {
            // Responses.
            case "welcome": return ParseWelcome(body);
            case "status": return ParseStatus(body);
            case "policy": return ParsePolicy(body);
            // An ack carries no members, so the body is not inspected and the shared Ack.Instance
            // is returned.
            case "ack": return DecodeResult<ProtocolBody>.Ok(ProtocolBody.Ack.Instance);
            case "intent_result": return ParseIntentResult(body);
            case "session": return ParseSession(body);
            case "error": return ParseError(body);
            case "unlock_wait": return ParseUnlockWait(body);
            case "session_result": return ParseSessionResult(body);
            case "mail_result": return ParseMail(body);
            case "uninstall_authorization": return ParseUninstall(body);
            case "support_code_result": return ParseSupportCodeResult(body);
            case "youth_wording_result": return ParseWordingResult(body);
            case "about_tidy_result": return ParseTidyResult(body);
            case "feedback_hold_view": return ParseFeedbackHoldView(body);
            case "report_sent":
                // The only member read is a required string "code"; if it is absent or not a
                // string, the whole body is Malformed.
                return TryString(body, "code", out var rsCode)
                    ? DecodeResult<ProtocolBody>.Ok(new ProtocolBody.ReportSent(rsCode))
                    : DecodeResult<ProtocolBody>.Fail(Malformed);

            case "report_preview": return ParseReportPreview(body);
            case "activity": return ParseActivity(body);
            case "activity_unchanged":
                // This reply carries only the revision, as an unsigned 64-bit number.
                return TryUInt64(body, "revision", out var revision)
                    ? DecodeResult<ProtocolBody>.Ok(new ProtocolBody.ActivityUnchanged(revision))
                    : DecodeResult<ProtocolBody>.Fail(Malformed);

            // These four kinds share one parser, which is passed kind to tell them apart.
            case "account":
            case "settings_file":
            case "sign_in_started":
            case "pairing_code":
                return ParseSignInResponse(body, kind);

            case "platform_apps": return ParsePlatformApps(body);

            default: return DecodeResult<ProtocolBody>.Fail(UnknownKind);
        }
    }

    /// <summary>One activity entry as a client records it.</summary>
    static DecodeResult<ProtocolBody> ParseRecordActivity(JsonElement body)
    {
        // The checks short-circuit in order, so the first missing or mistyped member ends parsing
        // and every such failure is reported as Malformed. at_ms, shield and title are required;
        // the percent is read from "score_percent", and note and app may be absent or JSON null.
        if (!TryUInt64(body, "at_ms", out var timestamp)
            || !TryString(body, "shield", out var shield)
            || !TryString(body, "title", out var title)
            || !TryOptionalPercent(body, out var percent)
            || !TryOptionalNote(body, "note", out var note)
            || !TryOptionalNote(body, "app", out var app))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        return DecodeResult<ProtocolBody>.Ok(
            new ProtocolBody.RecordActivity(timestamp, shield, title, percent, note, app));
    }

    /// <summary>A late reason for an entry identified by its millisecond,
    /// shield and title; the reason is at most 256 scalar values.</summary>
    static DecodeResult<ProtocolBody> ParseAttachActivityReason(JsonElement body)
    {
        // The Length test comes first because a string's UTF-16 length is never smaller than its
        // count of scalar values, so any reason of 256 or fewer code units passes without counting
        // runes. For example, 300 code units made entirely of surrogate pairs are 150 scalar
        // values and pass; 300 plain ASCII letters fail.
        if (!TryUInt64(body, "at_ms", out var timestamp)
            || !TryString(body, "shield", out var shield)
            || !TryString(body, "title", out var title)
            || !TryString(body, "reason", out var reason)
            || (reason.Length > 256 && reason.EnumerateRunes().Count() > 256))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.AttachActivityReason(
            timestamp, shield, title, reason));
    }

    /// <summary>A client's live OS-permission readings; no OS call is made
    /// here.</summary>
    static DecodeResult<ProtocolBody> ParseReportPermissions(JsonElement body)
    {
        // TryPermissionList returns null on success and an error code otherwise; the property
        // pattern captures any non-null code and fails with it unchanged.
        if (TryPermissionList(body, "readings", out var readings) is { } error)
        {
            return DecodeResult<ProtocolBody>.Fail(error);
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.ReportPermissions(readings));
    }

    /// <summary>An optional `about` list, shape only: each item may carry
    /// only the known members.</summary>
    static string? CheckAboutList(JsonElement body)
    {
        // When "about" is absent the list counts as valid and null is returned. When it is present
        // it must be an array, and each item goes to Unknown with the three allowed member names;
        // the first error it returns stops the scan.
        if (!body.TryGetProperty("about", out var element))
        {
            return null;
        }

        if (element.ValueKind != JsonValueKind.Array)
        {
            return Malformed;
        }

        foreach (var item in element.EnumerateArray())
        {
            if (Unknown(item, ["text", "broad", "leisure"]) is { } error)
            {
                return error;
            }
        }

        return null;
    }

    /// <summary>The cap and the item lengths: the list is at most 7 items,
    /// each nonempty and at most 40 scalar values.</summary>
    static bool AboutTextsValid(IReadOnlyList<string> texts)
    {
        // An empty list passes. Each text must be nonempty and at most 40 scalar values, so a
        // 40-emoji text passes although its Length is 80. An eighth item fails the whole list.
        return texts.Count <= 7
            && texts.All(text => text.Length > 0 && RuneCount(text) <= 40);
    }

    /// <summary>The about list with its flags, for responses.</summary>
    static string? TryAboutList(JsonElement body, out IReadOnlyList<AboutItem> rows)
    {
        // rows starts empty, so a caller sees an empty list both when "about" is absent and when
        // decoding fails.
        rows = Array.Empty<AboutItem>();
        if (!body.TryGetProperty("about", out var element))
        {
            return null;
        }

        if (element.ValueKind != JsonValueKind.Array)
        {
            return Malformed;
        }

        var list = new List<AboutItem>();
        foreach (var item in element.EnumerateArray())
        {
            var broad = false;
            var leisure = false;
            // text is required; broad and leisure are passed by ref, keep false when absent and
            // fail only when present with the wrong type.
            if (!TryString(item, "text", out var text)
                || !TryOptionalBool(item, "broad", ref broad)
                || !TryOptionalBool(item, "leisure", ref leisure))
            {
                return Malformed;
            }

            list.Add(new AboutItem(text, broad, leisure));
        }

        // The caps are applied only after every item has parsed, so eight well-formed items still
        // fail here as Malformed.
        if (!AboutTextsValid(list.Select(row => row.Text).ToList()))
        {
            return Malformed;
        }

        // rows is replaced only on success; every earlier return leaves the empty list.
        rows = list;
        return null;
    }

    /// <summary>A string list: exactly every item a string.</summary>
    static bool TryStringList(JsonElement element, out IReadOnlyList<string> items)
    {
        items = Array.Empty<string>();
        // Any non-array element fails, and items stays empty.
        if (element.ValueKind != JsonValueKind.Array)
        {
            return false;
        }

        var list = new List<string>();
        foreach (var item in element.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.String)
            {
                return false;
            }
            // GetString does not return null for a String-kind element, so the ?? fallback does
            // not change the result.
            list.Add(item.GetString() ?? string.Empty);
        }

        items = list;
        return true;
    }

    /// <summary>
    /// Shape check for the optional "youth_missing" list: absent is fine, a non-array is Malformed,
    /// and each item is passed to Unknown with "id" and "missing" as the allowed members.
    /// </summary>
    static string? CheckYouthMissingList(JsonElement body)
    {
        if (!body.TryGetProperty("youth_missing", out var element))
        {
            return null;
        }

        if (element.ValueKind != JsonValueKind.Array)
        {
            return Malformed;
        }

        foreach (var item in element.EnumerateArray())
        {
            if (Unknown(item, ["id", "missing"]) is { } error)
            {
                return error;
            }
        }

        return null;
    }

    static string? TryYouthMissingList(
        JsonElement body, out IReadOnlyList<YouthMissing> rows)
    {
        rows = Array.Empty<YouthMissing>();
        if (!body.TryGetProperty("youth_missing", out var element))
        {
            return null;
        }

        if (element.ValueKind != JsonValueKind.Array)
        {
            return Malformed;
        }

        var list = new List<YouthMissing>();
        foreach (var item in element.EnumerateArray())
        {
            // Each id must be a string that VersionLabel accepts, missing must read as an unsigned
            // 16-bit number of at least 1, and no id may repeat, compared ordinally against the
            // rows kept so far. For example, two items with id "a" fail on the second one even if
            // their counts differ.
            if (!TryString(item, "id", out var id) || !VersionLabel(id)
                || !TryUInt16(item, "missing", out var missing) || missing < 1
                || list.Any(before => string.Equals(before.Id, id, StringComparison.Ordinal)))
            {
                return Malformed;
            }

            list.Add(new YouthMissing(id, missing));
        }

        rows = list;
        return null;
    }

    /// <summary>An optional list of {id, state}, shape only.</summary>
    static string? CheckPermissionList(JsonElement body, string name)
    {
        // Shape-only counterpart of TryPermissionList for any named list: absent is valid, and
        // each item may carry only "id" and "state".
        if (!body.TryGetProperty(name, out var element))
        {
            return null;
        }

        if (element.ValueKind != JsonValueKind.Array)
        {
            return Malformed;
        }

        foreach (var item in element.EnumerateArray())
        {
            if (Unknown(item, ["id", "state"]) is { } error)
            {
                return error;
            }
        }

        return null;
    }

    /// <summary>A list of {id, state} readings, checked against the
    /// vocabulary; required only under the name `readings`. Returns the
    /// Decode error, or null with the readings in hand.</summary>
    static string? TryPermissionList(
        JsonElement body, string name, out IReadOnlyList<PermissionReading> readings)
    {
        readings = Array.Empty<PermissionReading>();
        if (!body.TryGetProperty(name, out var element))
        {
            // Absence is an error only when the list is named "readings"; under any other name a
            // missing list yields null with no readings.
            return name == "readings" ? Malformed : null;
        }

        if (element.ValueKind != JsonValueKind.Array)
        {
            return Malformed;
        }

        var list = new List<PermissionReading>();
        foreach (var item in element.EnumerateArray())
        {
            if (!TryString(item, "id", out var id))
            {
                return Malformed;
            }
            // The state word is mapped through PermissionWordWire. On failure the enum error
            // recorded by TryEnumValue is reported when there is one, and Malformed when there is
            // not.
            if (!TryEnumValue(item, "state", PermissionWordWire, out var word))
            {
                return LastEnumError ?? Malformed;
            }
            list.Add(new PermissionReading(id, word));
        }

        readings = list;
        return null;
    }

    /// <summary>The wire word for a reading.</summary>
    static PermissionWord? PermissionWordWire(string value)
    {
        // Matching is exact, so "On" or "NOT_ASKED" map to null just as any other unlisted string
        // does.
        return value switch
        {
            "on" => PermissionWord.On,
            "off" => PermissionWord.Off,
            "not_asked" => PermissionWord.NotAsked,
            "unknown" => PermissionWord.Unknown,
            _ => null,
        };
    }

    /// <summary>
    /// The inverse of PermissionWordWire: On, Off and NotAsked get their own words, and every other
    /// value, Unknown included, is written as "unknown", so all four wire words round-trip.
    /// </summary>
    static string PermissionWordName(PermissionWord word) => word switch
    {
        PermissionWord.On => "on",
        PermissionWord.Off => "off",
        PermissionWord.NotAsked => "not_asked",
        _ => "unknown",
    };

    /// <summary>The list checks: at most 32 readings, each id 1..32 chars
    /// of [a-z0-9-] that neither begins nor ends with a hyphen, and no
    /// duplicate ids.</summary>
    static bool PermissionReadingsValid(
        IReadOnlyList<PermissionReading> readings)
    {
        // More than 32 readings fails before any id is examined.
        if (readings.Count > 32)
        {
            return false;
        }

        // Ordinal comparison means ids differing only in case would be distinct, although the
        // character rule below already admits no uppercase.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var reading in readings)
        {
            var id = reading.Id;
            // The length test runs first so that id[0] and id[^1] are never read on an empty id.
            // Examples: "cam-1" passes, while "-cam", "cam-", "Cam" and a 33-character id fail,
            // and a repeated id fails when seen.Add returns false.
            if (id.Length is < 1 or > 32
                || id[0] == '-'
                || id[^1] == '-'
                || !id.All(character =>
                    (character >= 'a' && character <= 'z')
                    || (character >= '0' && character <= '9')
                    || character == '-')
                || !seen.Add(id))
            {
                return false;
            }
        }

        return true;
    }

    static DecodeResult<ProtocolBody> ParseActivity(JsonElement body)
    {
        // cleared_through_ms and an array "rows" are required before any row is read; a missing or
        // wrongly typed value fails as Malformed.
        if (!TryUInt64(body, "cleared_through_ms", out var cleared)
            || !body.TryGetProperty("rows", out var rows)
            || rows.ValueKind != JsonValueKind.Array)
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        var list = new List<ActivityRow>();
        foreach (var row in rows.EnumerateArray())
        {
            // A single bad row fails the whole response, so no partial list is returned. Each row
            // needs at_ms, shield, title, account_sid and tag, while score_percent, note and
            // confidence may be absent or JSON null.
            if (row.ValueKind != JsonValueKind.Object
                || !TryUInt64(row, "at_ms", out var timestamp)
                || !TryString(row, "shield", out var shield)
                || !TryString(row, "title", out var title)
                || !TryString(row, "account_sid", out var account)
                || !TryString(row, "tag", out var tag)
                || !TryOptionalPercent(row, out var percent)
                || !TryOptionalNote(row, "note", out var note)
                || !TryOptionalNote(row, "confidence", out var confidence))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }

            list.Add(new ActivityRow(timestamp, shield, title, percent, note, account, tag, confidence));
        }

        // revision is required and is read after the rows; more defaults to false when absent.
        var more = false;
        if (!TryUInt64(body, "revision", out var revision)
            || !TryOptionalBool(body, "more", ref more))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.Activity(
            list, cleared, revision, more));
    }

    /// <summary>
    /// Both members are optional. An absent member stays null and means not supplied, while a
    /// present one that TryUInt64 rejects fails the request as Malformed.
    /// </summary>
    static DecodeResult<ProtocolBody> ParseGetActivity(JsonElement body)
    {
        ulong? known = null;
        if (body.TryGetProperty("known_revision", out var knownElement))
        {
            if (!TryUInt64(body, "known_revision", out var value))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }

            known = value;
        }

        ulong? before = null;
        if (body.TryGetProperty("before_ms", out var beforeElement))
        {
            if (!TryUInt64(body, "before_ms", out var value))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }

            before = value;
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.GetActivity(known, before));
    }

    /// <summary>An absent/null optional number is valid; a supplied value
    /// must be an integer from 0 to 100.</summary>
    static bool TryOptionalPercent(JsonElement obj, out int? percent)
    {
        // Only the fixed member "score_percent" is read. TryGetInt32 rejects fractions such as
        // 50.5 and values beyond int, and the range test rejects -1 and 101; 0 and 100 pass.
        percent = null;
        if (!obj.TryGetProperty("score_percent", out var element) || element.ValueKind == JsonValueKind.Null)
        {
            return true;
        }

        if (element.ValueKind != JsonValueKind.Number
            || !element.TryGetInt32(out var value)
            || value is < 0 or > 100)
        {
            return false;
        }

        percent = value;
        return true;
    }

    /// <summary>An absent/null optional text is valid; a supplied value must
    /// be a string.</summary>
    static bool TryOptionalNote(JsonElement obj, string name, out string? text)
    {
        // Absent and JSON null both yield a null text and success; a present value of any other
        // kind must pass TryString or the whole read fails.
        text = null;
        if (!obj.TryGetProperty(name, out var element) || element.ValueKind == JsonValueKind.Null)
        {
            return true;
        }

        if (!TryString(obj, name, out var value))
        {
            return false;
        }

        text = value;
        return true;
    }

    static DecodeResult<ProtocolBody> ParseHello(JsonElement body)
    {
        // A failed or null role is reported through FailBody with the last enum error.
        if (!TryEnum(body, "client", ClientRoleWire, out var role) || role is null)
        {
            return FailBody(LastEnumError);
        }

        // The version must first parse as an unsigned 32-bit number; a value that does not parse
        // is Malformed.
        if (!TryUInt32(body, "version", out var version, out _))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        // Only version 2 is accepted. A well-formed 3 fails as WrongVersion, which keeps an
        // unsupported peer apart from a malformed body.
        if (version != 2)
        {
            return DecodeResult<ProtocolBody>.Fail(WrongVersion);
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.Hello(role.Value, version));
    }

    static DecodeResult<ProtocolBody> ParseAgent(JsonElement body)
    {
        if (!TryEnum(body, "kind", EventKindWire, out var kind) || kind is null)
        {
            return FailBody(LastEnumError);
        }

        // counts must be an object holding all three unsigned 32-bit members closed, tamper and
        // scans; any one missing fails the event.
        if (!body.TryGetProperty("counts", out var counts) || counts.ValueKind != JsonValueKind.Object)
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        if (!TryUInt32Value(counts, "closed", out var closed)
            || !TryUInt32Value(counts, "tamper", out var tamper)
            || !TryUInt32Value(counts, "scans", out var scans))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.AgentEvent(kind.Value, new Counts(closed, tamper, scans)));
    }

    static DecodeResult<ProtocolBody> ParseForceQuit(JsonElement body)
    {
        // The reason goes through QuitReasonWire first, so an unknown reason reports the enum
        // error before pid and process_start are checked.
        if (!TryEnum(body, "reason", QuitReasonWire, out var reason) || reason is null)
        {
            return FailBody(LastEnumError);
        }

        if (!TryUInt32Value(body, "pid", out var pid)
            || !TryUInt64(body, "process_start", out var start))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        return DecodeResult<ProtocolBody>.Ok(
            new ProtocolBody.ForceQuitBrowser(pid, start, reason.Value));
    }

    static DecodeResult<ProtocolBody> ParseSubmitReport(JsonElement body)
    {
        // hold_id, comment, include_image and did_not_close are required. master_password and
        // include_reason are optional but must have the right type when present.
        if (!TryString(body, "hold_id", out var holdId)
            || !TryString(body, "comment", out var comment)
            || !TryBool(body, "include_image", out var includeImage)
            || !TryBool(body, "did_not_close", out var notClosed))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        string? password = null;
        if (body.TryGetProperty("master_password", out var passwordElement))
        {
            if (!TryString(body, "master_password", out var p))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }

            password = p;
        }

        // Absent means no, while an explicit non-boolean is malformed.
        var includeReason = false;
        // TryBool runs only when the member exists, so includeReason stays false for an absent
        // member.
        if (body.TryGetProperty("include_reason", out _)
            && !TryBool(body, "include_reason", out includeReason))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.SubmitReport(
            holdId, comment, includeImage, notClosed, password, includeReason));
    }

    static DecodeResult<ProtocolBody> ParseGetReportPreview(JsonElement body)
    {
        // hold_id and clear are required; master_password stays null unless supplied as a string.
        if (!TryString(body, "hold_id", out var holdId)
            || !TryBool(body, "clear", out var clear))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        string? password = null;
        if (body.TryGetProperty("master_password", out var passwordElement))
        {
            if (!TryString(body, "master_password", out var text))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }

            password = text;
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.GetReportPreview(
            holdId, clear, password));
    }

    static DecodeResult<ProtocolBody> ParseReportPreview(JsonElement body)
    {
        // Checks run in order, so a bad picture is reported before the dimensions are read. width
        // and height must each be 1 to 300, which also makes the later casts to int exact.
        if (!TryString(body, "hold_id", out var holdId)
            || !TryPreviewPicture(body, out var picture)
            || !TryUInt32Value(body, "width", out var width)
            || !TryUInt32Value(body, "height", out var height)
            || !TryBool(body, "blurred", out var blurred)
            || !TryBool(body, "can_reveal", out var canReveal)
            || width is < 1 or > 300
            || height is < 1 or > 300)
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        RevealBlocked? introBlocked = null;
        // reveal_blocked is optional. A non-string value is Malformed, and a string other than
        // "delay" or "tier2" is UnknownKind.
        if (body.TryGetProperty("reveal_blocked", out var blockedElement))
        {
            if (blockedElement.ValueKind != JsonValueKind.String)
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }

            introBlocked = blockedElement.GetString() switch
            {
                "delay" => RevealBlocked.Delay,
                "tier2" => RevealBlocked.Tier2,
                _ => null,
            };

            if (introBlocked is null)
            {
                return DecodeResult<ProtocolBody>.Fail(UnknownKind);
            }

            // Only a blurred frame that cannot be revealed says why.
            if (!blurred || canReveal)
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.ReportPreview(
            holdId, picture, (int)width, (int)height, blurred, canReveal, introBlocked));
    }

    /// <summary>A nonempty base64 picture within the wire cap, in the
    /// base64 alphabet only.</summary>
    static bool TryPreviewPicture(JsonElement body, out string picture)
    {
        // The picture must be nonempty and no longer than PreviewMaxBase64Chars. Each character
        // must then be an ASCII letter, a digit, '+', '/' or '=', so whitespace or the URL-safe
        // '-' and '_' reject it.
        if (!TryString(body, "jpeg_base64", out picture)
            || picture.Length is 0 or > PreviewMaxBase64Chars)
        {
            return false;
        }

        foreach (var c in picture)
        {
            if (!(c is (>= 'A' and <= 'Z')
                or (>= 'a' and <= 'z')
                or (>= '0' and <= '9')
                or '+' or '/' or '='))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>An absent optional number is valid; a supplied value must
    /// be a number.</summary>
    static bool TryOptionalNumber(JsonElement obj, string name, out double? value)
    {
        // Unlike TryOptionalPercent and TryOptionalNote, a JSON null here is not treated as
        // absent: it fails the Number test and the read returns false.
        value = null;
        if (!obj.TryGetProperty(name, out var element))
        {
            return true;
        }

        if (element.ValueKind != JsonValueKind.Number || !element.TryGetDouble(out var number))
        {
            return false;
        }

        value = number;
        return true;
    }

    /// <summary>End-of-sheet message. `score_pct`, `line_pct`,
    /// `sensitivity_milli`, `url`, `reason`, `also_shields` and
    /// `second_look` are optional.</summary>
    static DecodeResult<ProtocolBody> ParseFeedbackHoldView(JsonElement body)
    {
        var second = false;
        // The required strings and booleans and image_seconds_left are read in one short-circuit
        // chain, so any failure there is Malformed. score_pct and line_pct may be any JSON number,
        // fractions included.
        if (!TryString(body, "hold_id", out var holdId)
            || !TryString(body, "shield", out var shield)
            || !TryString(body, "title", out var title)
            || !TryString(body, "browser", out var browser)
            || !TryString(body, "engine", out var engine)
            || !TryString(body, "question_set_id", out var setId)
            || !TryString(body, "app_version", out var appVersion)
            || !TryOptionalBool(body, "second_look", ref second)
            || !TryBool(body, "image_available", out var imageAvailable)
            || !TryBool(body, "problem", out var problem)
            || !TryBool(body, "youth", out var youth)
            || !TryUInt32Value(body, "image_seconds_left", out var imageSeconds)
            || !TryOptionalNumber(body, "score_pct", out var score)
            || !TryOptionalNumber(body, "line_pct", out var line))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        uint? sensitivity = null;
        // sensitivity_milli stays null when absent; when present it must read as an unsigned
        // 32-bit number.
        if (body.TryGetProperty("sensitivity_milli", out _))
        {
            if (!TryUInt32Value(body, "sensitivity_milli", out var value))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            sensitivity = value;
        }

        string? url = null;
        if (body.TryGetProperty("url", out _))
        {
            if (!TryString(body, "url", out var text))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }

            url = text;
        }

        // The reason is at most 256 scalar values.
        if (!TryOptionalNote(body, "reason", out var reason)
            || (reason is not null && reason.Length > 256 && reason.EnumerateRunes().Count() > 256))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        IReadOnlyList<string> also = Array.Empty<string>();
        // also_shields defaults to an empty list; when present every element must be a string, or
        // the whole message is Malformed.
        if (body.TryGetProperty("also_shields", out var alsoElement))
        {
            if (alsoElement.ValueKind != JsonValueKind.Array)
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }

            var apps = new List<string>();
            foreach (var app in alsoElement.EnumerateArray())
            {
                if (app.ValueKind != JsonValueKind.String)
                {
                    return DecodeResult<ProtocolBody>.Fail(Malformed);
                }

                apps.Add(app.GetString()!);
            }

            also = apps;
        }

        return DecodeResult<ProtocolBody>.Ok(
            new ProtocolBody.FeedbackHoldView(
                holdId, shield, score, line, sensitivity,
                title, url, browser, engine, setId, appVersion,
                imageAvailable, imageSeconds, problem, youth,
                reason, also,
                body.TryGetProperty("second_look", out _) ? second : null));
    }
}
