/*
 * Converts protocol messages between typed envelopes and JSON, and wraps the JSON in
 * length-prefixed frames. Decoding is strict and runs in layers. The byte size is checked first,
 * then the envelope shape and version, then the body `type` against the request or response kind
 * list. A per-kind member whitelist (`Check*`) runs next, and a typed parse runs last. Each
 * failure is reported as one of the short error codes declared below rather than thrown. Encoding
 * goes the other way through `Utf8JsonWriter`, and `EncodeFrame`/`SplitFrame` add and strip a
 * 4-byte little-endian length header on a byte stream.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.Json;

namespace TalbeRia.ControlPanel;

public static partial class ProtocolCodec
{
    /// <summary>
    /// Limits for excluded-app lists: at most this many entries, with names and other text fields
    /// capped in runes by `CleanExcludedText`.
    /// </summary>
    public const int ExcludedMaxApps = 50;
    public const int ExcludedNameMaxChars = 100;
    public const int ExcludedTextMaxChars = 1024;
    /// <summary>
    /// Every member an excluded-app object may carry. Any other member is reported by `Unknown`
    /// before parsing, while `TryExcludedApp` still rejects members that do not belong to the
    /// entry's `kind`.
    /// </summary>
    private static readonly string[] ExcludedAppMembers =
        ["kind", "name", "path", "signer", "thumbprint", "bundle_id", "team_id", "package", "cert_sha256", "standing", "platform"];
    /// <summary>
    /// The only envelope version accepted by `Decode` and allowed by `Encode`.
    /// </summary>
    public const uint Version = 2;
    /// <summary>
    /// Upper bound in bytes (65536) for one JSON payload, applied when decoding, encoding a frame
    /// and reading a frame header.
    /// </summary>
    public const int MaxFrameBytes = 64 * 1024;
    /// <summary>
    /// Error codes returned in `DecodeResult.Fail`. `Oversize` is also the message of the exception
    /// `EncodeFrame` throws.
    /// </summary>
    public const string Malformed = "malformed";
    public const string UnknownField = "unknown_field";
    public const string UnknownKind = "unknown_kind";
    public const string WrongVersion = "wrong_version";
    public const string Oversize = "oversize";
    /// <summary>
    /// Prefix of a mac account id, followed by a 36-character lowercase hex id with dashes, as
    /// checked in `IsMacAccountId`.
    /// </summary>
    public const string MacAccountPrefix = "mac:";
    public const int AboutMaxItems = 7;
    public const int AboutItemMaxChars = 40;
    public const int PreviewMaxSide = 300;
    public const int PreviewMaxBase64Chars = 53_336;
    public const int SetPreferencesMax = 64;
    public const int RefusedSettingIdMax = 64;
    public const int DeviceNameMax = 40;
    // Crockford: no I, L, O, U.
    public const string PairingAlphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";
    public const int WebRequestsMax = 1;
    public const int LooseningsMax = 64;
    public const int SettingIdMax = 64;
    public const int PlatformAppsMax = 64;
    public const int PlatformAppTextMax = 1024;
    public const int PlatformAppsWeightMax = 48 * 1024;
    /// <summary>
    /// One gibibyte, 1024 × 1024 × 1024 bytes.
    /// </summary>
    private const ulong MaxArtifactBytes = 1024UL * 1024 * 1024;

    /// <summary>
    /// Side channel for parse helpers that return a null `Intent`: the error code is stored here,
    /// one copy per thread, so concurrent decodes on other threads do not overwrite it.
    /// </summary>
    [ThreadStatic]
    private static string? LastEnumError;

    /// <summary>
    /// Member whitelists for the envelope and nested objects. `YouthStatusFields` is the upsert
    /// list plus `checked`.
    /// </summary>
    private static readonly string[] EnvelopeFields = ["v", "id", "body"];
    private static readonly string[] YouthUpsertFields =
        ["id", "accounts", "armed", "threshold_milli", "grace_ms", "platforms", "name", "allowed", "forbidden",
            "second_look", "safe_reveal"];
    private static readonly string[] YouthStatusFields = [.. YouthUpsertFields, "checked"];
    private static readonly string[] SummaryFields =
        ["tier", "delay_minutes", "partner", "youth_armed", "recovery_masked", "silence_alert_days", "frozen"];
    private static readonly string[] SettingsFields =
        ["early_intent", "distraction", "platforms", "trip_lines", "follow_recommended", "grace_ms",
            "early_intent_grace", "cool_off", "safe_reveal", "ocr", "channel", "second_look"];
    private static readonly string[] DeviceFields =
        ["device_id", "name", "platform", "last_seen", "protected", "this_device", "removable"];
    private static readonly string[] AccountFields =
        ["type", "email_masked", "plan", "places", "used", "over_by", "settle_by", "ended_at", "manage_url", "devices"];
    private static readonly string[] SignInFields =
        ["state", "words", "email_masked", "attempts_left", "plan", "places", "devices", "choice", "code"];
    /// <summary>
    /// Request `type` values `Decode` accepts when decoding a request. A kind missing here fails as
    /// `UnknownKind` before its `CheckRequest` case is reached.
    /// </summary>
    private static readonly string[] RequestKinds =
    [
        "hello", "get_status", "get_policy", "intent", "get_activity", "record_activity",
        "attach_activity_reason", "relock", "activate_unlock_wait", "report_permissions", "agent_event",
        "set_password", "change_password", "reset_password", "request_recovery_code", "set_partner",
        "switch_recovery_to_account", "remove_partner", "request_partner_code", "resend_partner_invite", "cancel_partner_invite", "arm_ulysses",
        "usage_report", "report_early_intent_strict", "start_unlock_wait", "cancel_unlock_wait",
        "prepare_update", "confirm_upgrade", "get_session", "open_session",
        "redeem_support_code", "check_youth_wording",
        "uninstall_authorization", "tidy_about_item", "force_quit_browser",
        "get_account", "sign_in_start", "sign_in_pair", "export_settings",
        "create_pairing_code", "capture_fed",
        "submit_report", "get_feedback_hold", "get_report_preview",
        "put_report_preview", "cancel_report", "get_platform_apps",
    ];
    /// <summary>
    /// Response `type` values, used in place of `RequestKinds` when decoding a response.
    /// </summary>
    private static readonly string[] ResponseKinds =
    [
        "welcome", "status", "policy", "ack", "intent_result", "session", "unlock_wait",
        "session_result", "mail_result", "uninstall_authorization", "support_code_result",
        "youth_wording_result", "about_tidy_result", "feedback_hold_view", "report_sent",
        "report_preview", "activity", "activity_unchanged",
        "account", "settings_file", "sign_in_started", "pairing_code", "platform_apps",
        "error",
    ];

    public static DecodeResult<Envelope> DecodeRequest(ReadOnlySpan<byte> json) => Decode(json, request: true);
    public static DecodeResult<Envelope> DecodeResponse(ReadOnlySpan<byte> json) => Decode(json, request: false);

    /// <summary>
    /// Serializes `{ "v", "id", "body" }` in that order. Any version other than `Version` throws
    /// instead of producing a frame the peer would reject as `WrongVersion`.
    /// </summary>
    public static byte[] Encode(Envelope message)
    {
        ArgumentNullException.ThrowIfNull(message);
        if (message.V != Version)
        {
            throw new InvalidOperationException("Protocol version must be 2.");
        }
        var writer = new ArrayBufferWriter<byte>();
        // The bytes are read only after this block, because disposing the `Utf8JsonWriter` flushes
        // any pending output into `writer`.
        using (var json = new Utf8JsonWriter(writer))
        {
            json.WriteStartObject();
            json.WriteNumber("v", message.V);
            json.WriteNumber("id", message.Id);
            json.WritePropertyName("body");
            WriteBody(json, message.Body);
            json.WriteEndObject();
        }
        return writer.WrittenSpan.ToArray();
    }

    /// The `kind` the codec writes for this intent.
    public static string IntentKind(Intent intent)
    {
        ArgumentNullException.ThrowIfNull(intent);
        var writer = new ArrayBufferWriter<byte>();
        using (var json = new Utf8JsonWriter(writer))
        {
            WriteIntent(json, intent);
        }
        using var document = JsonDocument.Parse(writer.WrittenMemory);
        return document.RootElement.GetProperty("kind").GetString() ?? string.Empty;
    }

    /// <summary>
    /// Prepends the payload length as a 4-byte little-endian header. For example, a 10-byte payload
    /// gives a 14-byte frame starting `0A 00 00 00`. Payloads over `MaxFrameBytes` throw rather
    /// than being framed.
    /// </summary>
    public static byte[] EncodeFrame(ReadOnlySpan<byte> payload)
    {
        if (payload.Length > MaxFrameBytes)
        {
            throw new InvalidOperationException(Oversize);
        }
        var frame = new byte[4 + payload.Length];
        BinaryPrimitives.WriteUInt32LittleEndian(frame, (uint)payload.Length);
        payload.CopyTo(frame.AsSpan(4));
        return frame;
    }

    /// <summary>
    /// Inspects the start of a receive buffer without consuming it. `Ready` and `NeedMore` carry
    /// the payload length, which excludes the header, so the caller takes `4 + length` bytes once
    /// `Ready`.
    /// </summary>
    public static FrameSplit SplitFrame(ReadOnlySpan<byte> buffer)
    {
        // With fewer than 4 bytes the header itself is incomplete, so the length is unknown and
        // reported as 0.
        if (buffer.Length < 4)
        {
            return new FrameSplit(FrameSplitKind.NeedMore, 0);
        }
        var declared = BinaryPrimitives.ReadUInt32LittleEndian(buffer);
        // Oversize is decided from the header alone, before any payload bytes arrive, so the
        // caller can drop the connection early.
        if (declared > MaxFrameBytes)
        {
            return new FrameSplit(FrameSplitKind.Oversize, 0);
        }
        // The cast cannot overflow, because `declared` is at most 65536 here.
        var length = (int)declared;
        if (buffer.Length < 4 + length)
        {
            // The header is complete but the payload is not. The declared length is returned so
            // the caller knows how much to wait for.
            return new FrameSplit(FrameSplitKind.NeedMore, length);
        }
        return new FrameSplit(FrameSplitKind.Ready, length);
    }

    /// <summary>
    /// True for either account form. The attribute lets callers use `value` as non-null after a
    /// true result.
    /// </summary>
    public static bool IsAccountId([NotNullWhen(true)] string? value) =>
        IsWindowsSid(value) || IsMacAccountId(value);

    public static bool IsMacAccountId([NotNullWhen(true)] string? value)
    {
        if (value is null || !value.StartsWith(MacAccountPrefix, StringComparison.Ordinal))
        {
            return false;
        }
        var id = value.AsSpan()[MacAccountPrefix.Length..];
        // The id must be exactly 36 characters, for example `mac:` followed by
        // `0123abcd-0000-1111-2222-333344445555`.
        if (id.Length != 36)
        {
            return false;
        }
        for (var index = 0; index < id.Length; ++index)
        {
            // Positions 8, 13, 18 and 23 must be dashes. Every other position must be a lowercase
            // hex digit, so uppercase `A`–`F` fails.
            var expected = index is 8 or 13 or 18 or 23 ? '-' : 'f';
            if (expected == '-' ? id[index] != '-' :
                (id[index] is not (>= '0' and <= '9' or >= 'a' and <= 'f')))
            {
                return false;
            }
        }
        return true;
    }

    // A Windows identity is a revision-1 SID of 1 to 16 subauthorities.
    public static bool IsWindowsSid([NotNullWhen(true)] string? value)
    {
        // A cheap prefix and length screen (at most 184 characters) runs before the split.
        if (string.IsNullOrEmpty(value) || value.Length > 184 || !value.StartsWith("S-1-", StringComparison.Ordinal))
        {
            return false;
        }
        // "S-1-5-18" splits into ["S", "1", "5", "18"], which gives 2 numeric groups after the
        // revision. Each group must be 1 to 10 ASCII digits, and there must be between 1 and 16 of
        // them.
        var parts = value.Split('-');
        if (parts.Length < 3 || parts[0] != "S" || parts[1] != "1")
        {
            return false;
        }
        var count = parts.Length - 2;
        if (count is < 1 or > 16)
        {
            return false;
        }
        for (var index = 2; index < parts.Length; ++index)
        {
            var part = parts[index];
            if (part.Length == 0 || part.Length > 10)
            {
                return false;
            }
            foreach (var character in part)
            {
                if (character is < '0' or > '9')
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// A thousandths value as the three-digit decimal it encodes.
    public static string FormatThousandths(ushort value) =>
        (value / 1000m).ToString("0.000", CultureInfo.InvariantCulture);

    /// <summary>
    /// Shared decoder for both directions. Checks run in a fixed order, and the first failure
    /// decides the error code. For example, an unknown envelope member is reported as
    /// `UnknownField` even when the version is also wrong.
    /// </summary>
    private static DecodeResult<Envelope> Decode(ReadOnlySpan<byte> json, bool request)
    {
        if (json.Length > MaxFrameBytes)
        {
            return DecodeResult<Envelope>.Fail(Oversize);
        }
        JsonDocument document;
        try
        {
            // `JsonDocument.Parse` has no span overload, so the bytes are copied into an array.
            // Invalid JSON becomes `Malformed` instead of an exception.
            document = JsonDocument.Parse(json.ToArray());
        }
        catch (JsonException)
        {
            return DecodeResult<Envelope>.Fail(Malformed);
        }
        using (document)
        {
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                return DecodeResult<Envelope>.Fail(Malformed);
            }
            // Only `v`, `id` and `body` are allowed at the top level.
            if (HasUnknown(root, EnvelopeFields))
            {
                return DecodeResult<Envelope>.Fail(UnknownField);
            }
            // `TryUInt32` supplies its own error code, so a bad `v` is not always reported as
            // `Malformed`.
            if (!TryUInt32(root, "v", out var version, out var versionError))
            {
                return DecodeResult<Envelope>.Fail(versionError);
            }
            if (version != Version)
            {
                return DecodeResult<Envelope>.Fail(WrongVersion);
            }
            if (!TryUInt64(root, "id", out var id))
            {
                return DecodeResult<Envelope>.Fail(Malformed);
            }
            if (!root.TryGetProperty("body", out var body) || body.ValueKind != JsonValueKind.Object)
            {
                return DecodeResult<Envelope>.Fail(Malformed);
            }
            // The body's discriminator is the string member `type`. Nested intents and apps use
            // `kind` instead.
            if (!body.TryGetProperty("type", out var kindElement) || kindElement.ValueKind != JsonValueKind.String)
            {
                return DecodeResult<Envelope>.Fail(Malformed);
            }
            var kind = kindElement.GetString();
            if (string.IsNullOrEmpty(kind))
            {
                return DecodeResult<Envelope>.Fail(Malformed);
            }
            // Requests and responses have separate kind lists: "intent" is valid only as a request,
            // "error" only as a response.
            var kinds = request ? RequestKinds : ResponseKinds;
            if (!kinds.Contains(kind))
            {
                return DecodeResult<Envelope>.Fail(UnknownKind);
            }
            // The member whitelist runs before the typed parse, so an extra member is reported as
            // `UnknownField`-style errors rather than being silently ignored by the parser.
            var structural = request ? CheckRequest(body, kind) : CheckResponse(body, kind);
            if (structural is not null)
            {
                return DecodeResult<Envelope>.Fail(structural);
            }
            var parsed = request ? ParseRequest(body, kind) : ParseResponse(body, kind);
            // A parse that reports success but returns no value is still treated as a failure, and
            // it falls back to `Malformed` when no error code is given.
            if (!parsed.IsOk || parsed.Value is null)
            {
                return DecodeResult<Envelope>.Fail(parsed.Error ?? Malformed);
            }
            return DecodeResult<Envelope>.Ok(new Envelope(version, id, parsed.Value));
        }
    }

    /// <summary>
    /// Per-kind whitelist of body members, with `type` always allowed. The result is an error code
    /// or null. Cases joined with `??` return the first error, and the nested list check runs only
    /// when the top level passes.
    /// </summary>
    private static string? CheckRequest(JsonElement body, string kind) => kind switch
    {
        "hello" => Unknown(body, "type", "client", "version"),
        "get_status" or "get_policy" or "get_session" or "relock" or "activate_unlock_wait"
            or "request_partner_code" or "cancel_unlock_wait" or "request_recovery_code"
            or "resend_partner_invite" or "cancel_partner_invite"
            or "uninstall_authorization" => Unknown(body, "type"),
        "get_activity" => Unknown(body, "type", "known_revision", "before_ms"),
        "record_activity" => Unknown(body, "type", "at_ms", "shield", "title", "score_percent", "note", "app"),
        "attach_activity_reason" => Unknown(body, "type", "at_ms", "shield", "title", "reason"),
        "report_permissions" => Unknown(body, "type", "readings") ?? CheckPermissionList(body, "readings"),
        "report_early_intent_strict" => Unknown(body, "type", "ends_at_ms"),
        "get_platform_apps" => Unknown(body, "type", "apps") ?? CheckPickerApps(body),
        "agent_event" => CheckAgent(body),
        "usage_report" => CheckUsage(body),
        "intent" => CheckIntent(body),
        "open_session" => CheckOpenSession(body),
        "set_password" or "start_unlock_wait" => Unknown(body, "type", "password"),
        "change_password" => Unknown(body, "type", "current", "new_password"),
        "reset_password" => Unknown(body, "type", "code", "new_password"),
        "set_partner" => Unknown(body, "type", "name", "email", "password"),
        "remove_partner" => Unknown(body, "type", "password"),
        "prepare_update" => Unknown(body, "type", "package", "transforms", "patch", "patch_remove", "install_folder", "auth_base_url", "inference_base_url"),
        "confirm_upgrade" => Unknown(body, "type", "product_code"),
        "switch_recovery_to_account" => Unknown(body, "type", "password"),
        "arm_ulysses" => Unknown(body, "type", "end_unix_ms"),
        "redeem_support_code" => Unknown(body, "type", "code"),
        "check_youth_wording" => Unknown(body, "type", "profile_id", "allowed", "forbidden"),
        "tidy_about_item" => Unknown(body, "type", "text"),
        "get_account" or "sign_in_pair" or "export_settings" or "create_pairing_code"
            or "sign_in_start" => CheckSignInRequest(body, kind),
        "force_quit_browser" => Unknown(body, "type", "pid", "process_start", "reason"),
        "get_feedback_hold" or "cancel_report" => Unknown(body, "type", "hold_id"),
        "get_report_preview" => Unknown(body, "type", "hold_id", "clear", "master_password"),
        "put_report_preview" => Unknown(body, "type", "hold_id", "jpeg_base64"),
        "submit_report" => Unknown(body, "type", "hold_id", "comment", "include_image",
            "did_not_close", "include_reason", "master_password"),
        _ => UnknownKind,
    };

    /// <summary>
    /// Allows `type`, `kind` and `counts` at the top level, and only `closed`, `tamper` and `scans`
    /// inside `counts`. When `counts` is present it must be a JSON object.
    /// </summary>
    private static string? CheckAgent(JsonElement body)
    {
        if (Unknown(body, "type", "kind", "counts") is { } top)
        {
            return top;
        }
        if (body.TryGetProperty("counts", out var counts))
        {
            if (Unknown(counts, "closed", "tamper", "scans") is { } inner)
            {
                return inner;
            }
            if (counts.ValueKind != JsonValueKind.Object)
            {
                return Malformed;
            }
        }
        return null;
    }

    private static string? CheckExcludedApp(JsonElement app)
        => Unknown(app, ExcludedAppMembers);

    /// <summary>
    /// An absent list passes. A present one must be an array, and each element is checked against
    /// `ExcludedAppMembers`, stopping at the first error.
    /// </summary>
    private static string? CheckExcludedAppList(JsonElement parent, string name)
    {
        if (!parent.TryGetProperty(name, out var apps))
        {
            return null;
        }
        if (apps.ValueKind != JsonValueKind.Array)
        {
            return Malformed;
        }
        foreach (var app in apps.EnumerateArray())
        {
            if (CheckExcludedApp(app) is { } error)
            {
                return error;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds one excluded app from JSON, or returns false with `app` set to an empty placeholder.
    /// `kind` and a cleaned `name` are required. The optional identity strings are read first and
    /// then validated according to `kind`.
    /// </summary>
    private static bool TryExcludedApp(
        JsonElement element,
        bool standingAllowed,
        out ExcludedApp app)
    {
        app = new ExcludedApp(string.Empty, string.Empty);
        if (element.ValueKind != JsonValueKind.Object ||
            !TryString(element, "kind", out var kind) ||
            !TryString(element, "name", out var rawName) ||
            CleanExcludedText(rawName, ExcludedNameMaxChars) is not { } name)
        {
            return false;
        }
        string? path = null;
        string? signer = null;
        string? thumbprint = null;
        string? bundle = null;
        string? team = null;
        string? packageName = null;
        string? certificate = null;
        if (!TryOptionalString(element, "path", ref path) ||
            !TryOptionalString(element, "signer", ref signer) ||
            !TryOptionalString(element, "thumbprint", ref thumbprint) ||
            !TryOptionalString(element, "bundle_id", ref bundle) ||
            !TryOptionalString(element, "team_id", ref team) ||
            !TryOptionalString(element, "package", ref packageName) ||
            !TryOptionalString(element, "cert_sha256", ref certificate))
        {
            return false;
        }
        ExcludedStanding? standing = null;
        if (element.TryGetProperty("standing", out var standingElement))
        {
            // `standing` is accepted only when the caller allows it, and only with one of the
            // three known string values.
            if (!standingAllowed || standingElement.ValueKind != JsonValueKind.String)
            {
                return false;
            }
            standing = standingElement.GetString() switch
            {
                "changed" => ExcludedStanding.Changed,
                "now_browser" => ExcludedStanding.NowBrowser,
                "platform_app" => ExcludedStanding.PlatformApp,
                _ => null,
            };
            if (standing is null)
            {
                return false;
            }
        }
        PlatformId? platform = null;
        if (element.TryGetProperty("platform", out var platformElement))
        {
            platform = platformElement.ValueKind == JsonValueKind.String
                ? PlatformWire(platformElement.GetString() ?? string.Empty)
                : null;
            if (platform is null)
            {
                return false;
            }
        }
        // `standing` of `platform_app` and a `platform` member must appear together. Either one
        // alone fails.
        if ((standing == ExcludedStanding.PlatformApp) != (platform is not null))
        {
            return false;
        }
        // Records which identity members were present before cleaning, because the cleaning steps
        // below overwrite the variables of the current kind.
        var provided = new Dictionary<string, bool>
        {
            ["path"] = path is not null,
            ["signer"] = signer is not null,
            ["thumbprint"] = thumbprint is not null,
            ["bundle_id"] = bundle is not null,
            ["team_id"] = team is not null,
            ["package"] = packageName is not null,
            ["cert_sha256"] = certificate is not null,
        };
        string[] own;
        switch (kind)
        {
            // Windows entries need a path, a signer and a thumbprint of 40 or 64 hex characters,
            // stored in lowercase.
            case "windows":
                own = ["path", "signer", "thumbprint"];
                path = CleanExcludedText(path, ExcludedTextMaxChars);
                signer = CleanExcludedText(signer, ExcludedTextMaxChars);
                thumbprint = ExcludedHex(thumbprint, 40, 64);
                if (path is null || signer is null || thumbprint is null)
                {
                    return false;
                }
                break;
            // Mac entries need a bundle id and a team id of exactly 10 ASCII letters or digits
            // after trimming, stored in uppercase.
            case "mac":
                own = ["bundle_id", "team_id"];
                bundle = CleanExcludedText(bundle, ExcludedTextMaxChars);
                if (bundle is null || team is null || team.Trim().Length != 10 ||
                    !team.Trim().All(char.IsAsciiLetterOrDigit))
                {
                    return false;
                }
                team = team.Trim().ToUpperInvariant();
                break;
            // Android entries need a package name and a 64-character hex certificate digest,
            // stored in lowercase.
            case "android":
                own = ["package", "cert_sha256"];
                packageName = CleanExcludedText(packageName, ExcludedTextMaxChars);
                certificate = ExcludedHex(certificate, 64);
                if (packageName is null || certificate is null)
                {
                    return false;
                }
                break;
            default:
                return false;
        }
        // A member belonging to another kind makes the entry invalid. For example, a `mac` entry
        // that also sets `path` fails here.
        if (provided.Any(entry => entry.Value && !own.Contains(entry.Key)))
        {
            return false;
        }
        app = new ExcludedApp(kind, name)
        {
            Path = path,
            Signer = signer,
            Thumbprint = thumbprint,
            BundleId = bundle,
            TeamId = team,
            Package = packageName,
            CertSha256 = certificate,
            Standing = standing,
            Platform = platform,
        };
        return true;
    }

    /// <summary>
    /// Trims the text, then returns null for null, empty, more than `limit` runs counted by
    /// `RuneCount`, or any control character.
    /// </summary>
    private static string? CleanExcludedText(string? text, int limit)
    {
        var value = text?.Trim();
        if (string.IsNullOrEmpty(value) || RuneCount(value) > limit || value.Any(char.IsControl))
        {
            return null;
        }
        return value;
    }

    /// <summary>
    /// `lengths` are character counts of the trimmed value. Every character must be an ASCII hex
    /// digit, and the result is lowercased so equal digests compare the same.
    /// </summary>
    private static string? ExcludedHex(string? text, params int[] lengths)
    {
        var value = text?.Trim();
        if (value is null || !lengths.Contains(value.Length) || !value.All(char.IsAsciiHexDigit))
        {
            return null;
        }
        return value.ToLowerInvariant();
    }

    /// <summary>
    /// Returns an error code or null. An absent list yields an empty list. Any invalid element, or
    /// one `IsSameApp` matches to an earlier entry, makes the whole list `Malformed`.
    /// </summary>
    private static string? TryExcludedAppList(
        JsonElement parent,
        string name,
        bool standingAllowed,
        out IReadOnlyList<ExcludedApp> apps)
    {
        apps = Array.Empty<ExcludedApp>();
        if (!parent.TryGetProperty(name, out var value))
        {
            return null;
        }
        if (value.ValueKind != JsonValueKind.Array)
        {
            return Malformed;
        }
        var list = new List<ExcludedApp>();
        foreach (var element in value.EnumerateArray())
        {
            if (!TryExcludedApp(element, standingAllowed, out var app) ||
                list.Any(kept => kept.IsSameApp(app)))
            {
                return Malformed;
            }
            list.Add(app);
        }
        // The count cap is applied after every element has been parsed, so a list of 51 valid
        // entries still fails.
        if (list.Count > ExcludedMaxApps)
        {
            return Malformed;
        }
        apps = list;
        return null;
    }

    /// <summary>
    /// Writes the members in a fixed order and omits null optional members, the same shape
    /// `TryExcludedApp` reads back.
    /// </summary>
    private static void WriteExcludedApp(Utf8JsonWriter writer, ExcludedApp app)
    {
        writer.WriteStartObject();
        writer.WriteString("kind", app.Kind);
        writer.WriteString("name", app.Name);
        WriteOptional(writer, "path", app.Path);
        WriteOptional(writer, "signer", app.Signer);
        WriteOptional(writer, "thumbprint", app.Thumbprint);
        WriteOptional(writer, "bundle_id", app.BundleId);
        WriteOptional(writer, "team_id", app.TeamId);
        WriteOptional(writer, "package", app.Package);
        WriteOptional(writer, "cert_sha256", app.CertSha256);
        if (app.Standing is { } standing)
        {
            // Any standing other than `Changed` or `NowBrowser` is written as `platform_app`.
            writer.WriteString("standing", standing switch
            {
                ExcludedStanding.Changed => "changed",
                ExcludedStanding.NowBrowser => "now_browser",
                _ => "platform_app",
            });
        }
        if (app.Platform is { } platform)
        {
            writer.WriteString("platform", PlatformName(platform));
        }
        writer.WriteEndObject();
    }

    private static void WriteExcludedAppList(
        Utf8JsonWriter writer,
        string name,
        IReadOnlyList<ExcludedApp> apps)
    {
        writer.WritePropertyName(name);
        writer.WriteStartArray();
        foreach (var app in apps)
        {
            WriteExcludedApp(writer, app);
        }
        writer.WriteEndArray();
    }

    private static void WriteOptional(Utf8JsonWriter writer, string name, string? value)
    {
        if (value is not null)
        {
            writer.WriteString(name, value);
        }
    }

    /// <summary>
    /// An add or remove intent may hold only `kind` and `app`, and the app object is checked for
    /// unknown members.
    /// </summary>
    private static string? CheckExcludedAppIntent(JsonElement intent)
    {
        if (Unknown(intent, "kind", "app") is { } error)
        {
            return error;
        }
        return intent.TryGetProperty("app", out var app) ? CheckExcludedApp(app) : null;
    }

    /// <summary>
    /// Excluded-app intents are parsed with `standing` disallowed. On failure the error is left in
    /// `LastEnumError`, because only a null `Intent` can be returned.
    /// </summary>
    private static Intent? ParseExcludedApp(JsonElement intent, bool add)
    {
        if (!intent.TryGetProperty("app", out var element) ||
            !TryExcludedApp(element, false, out var app))
        {
            LastEnumError = Malformed;
            return null;
        }
        return add ? new Intent.AddExcludedApp(app) : new Intent.RemoveExcludedApp(app);
    }

    /// <summary>
    /// Each picker entry may contain only `program` and `name`. An absent `apps` passes this check,
    /// but `ParseGetPlatformApps` then rejects it as `Malformed`.
    /// </summary>
    private static string? CheckPickerApps(JsonElement body)
    {
        if (!body.TryGetProperty("apps", out var apps))
        {
            return null;
        }
        if (apps.ValueKind != JsonValueKind.Array)
        {
            return Malformed;
        }
        foreach (var app in apps.EnumerateArray())
        {
            if (Unknown(app, "program", "name") is { } error)
            {
                return error;
            }
        }
        return null;
    }

    /// <summary>
    /// Weighs one picker entry as 6 per character plus 32. For example, a 10-character program with
    /// a 6-character name weighs 6 × 16 + 32 = 128.
    /// </summary>
    public static int PlatformAppWeight(string program, string name)
    {
        ArgumentNullException.ThrowIfNull(program);
        ArgumentNullException.ThrowIfNull(name);
        return 6 * (program.Length + name.Length) + 32;
    }

    /// <summary>
    /// Requires an `apps` array whose every element has string `program` and `name` members. Order
    /// is kept, and no length or count limit is applied here.
    /// </summary>
    private static DecodeResult<ProtocolBody> ParseGetPlatformApps(JsonElement body)
    {
        if (!body.TryGetProperty("apps", out var values) || values.ValueKind != JsonValueKind.Array)
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }
        var apps = new List<PickerApp>();
        foreach (var value in values.EnumerateArray())
        {
            if (!TryString(value, "program", out var program) ||
                !TryString(value, "name", out var name))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
            apps.Add(new PickerApp(program, name));
        }
        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.GetPlatformApps(apps));
    }

    /// <summary>
    /// Reads a positional platform list in which JSON null stands for no platform at that slot.
    /// </summary>
    private static DecodeResult<ProtocolBody> ParsePlatformApps(JsonElement body)
    {
        if (!body.TryGetProperty("platforms", out var values) || values.ValueKind != JsonValueKind.Array)
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }
        var platforms = new List<PlatformId?>();
        foreach (var value in values.EnumerateArray())
        {
            if (value.ValueKind == JsonValueKind.Null)
            {
                platforms.Add(null);
            }
            else if (value.ValueKind == JsonValueKind.String &&
                     PlatformWire(value.GetString() ?? string.Empty) is { } platform)
            {
                platforms.Add(platform);
            }
            else if (value.ValueKind == JsonValueKind.String)
            {
                return DecodeResult<ProtocolBody>.Fail(UnknownKind);
            }
            else
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }
        }
        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.PlatformApps(platforms));
    }

    private static void WritePickerApps(Utf8JsonWriter writer, IReadOnlyList<PickerApp> apps)
    {
        writer.WriteStartArray();
        foreach (var app in apps)
        {
            writer.WriteStartObject();
            writer.WriteString("program", app.Program);
            writer.WriteString("name", app.Name);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Writes the same positional list that `ParsePlatformApps` reads: null slots are written as
    /// JSON null so that later entries keep their positions.
    /// </summary>
    private static void WritePlatformList(Utf8JsonWriter writer, IReadOnlyList<PlatformId?> platforms)
    {
        writer.WriteStartArray();
        foreach (var platform in platforms)
        {
            if (platform is { } value)
            {
                writer.WriteStringValue(PlatformName(value));
            }
            else
            {
                writer.WriteNullValue();
            }
        }
        writer.WriteEndArray();
    }
}
