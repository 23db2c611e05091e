using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace TalbeRia.ControlPanel;

public static partial class ProtocolCodec
{
    /// <summary>
    /// Refusal's wire form, the activate_result encoding, one level shallower.
    /// </summary>
    private static void WriteRefusal(Utf8JsonWriter writer, Reason reason, string? settingId)
    {
        // BadSetting and OutOfRange carry the offending setting, so they nest as
        // {"reason":{"bad_setting":{"id":…}}}; a null settingId is written as "?" so the inner
        // object always has its id. Every other reason is a bare string.
        if (reason is Reason.BadSetting or Reason.OutOfRange)
        {
            writer.WritePropertyName("reason");
            writer.WriteStartObject();
            writer.WritePropertyName(reason == Reason.BadSetting ? "bad_setting" : "out_of_range");
            writer.WriteStartObject();
            writer.WriteString("id", settingId ?? "?");
            writer.WriteEndObject();
            writer.WriteEndObject();
        }
        else
        {
            writer.WriteString("reason", ReasonName(reason));
        }
    }

    /// <summary>
    /// Only two UTC shapes pass: 20 characters (yyyy-MM-ddTHH:mm:ssZ) or 24 with exactly three
    /// fraction digits. Offsets such as +00:00, lowercase z or six-digit fractions give null rather
    /// than an exception.
    /// </summary>
    public static DateTimeOffset? ParseTime(string value)
    {
        // rule 6's "…Z"; ISO's other spellings never leave the service.
        int fraction = value is { Length: 20 } or { Length: 24 } ? value.Length : 0;
        // Length alone is not enough: a 24-character value must also have its dot at index 19
        // before the exact format is tried.
        if (fraction == 0 || value[^1] != 'Z' || (fraction == 24 && value[19] != '.'))
        {
            return null;
        }
        // The pattern is picked from the length, and TryParseExact still checks every field and
        // that the date exists; AssumeUniversal with AdjustToUniversal makes the resulting offset
        // zero.
        string format = fraction == 24 ? "yyyy-MM-dd'T'HH:mm:ss.fff'Z'" : "yyyy-MM-dd'T'HH:mm:ss'Z'";
        return DateTimeOffset.TryParseExact(value, format, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTimeOffset parsed)
            ? parsed
            : null;
    }

    /// <summary>
    /// One to 40 runes as RuneCount counts them, no rune that HiddenInName flags, and no leading or
    /// trailing whitespace, since Trim must leave the value unchanged. Spaces inside the name are
    /// allowed, so "My laptop" passes and " My laptop" fails.
    /// </summary>
    public static bool IsDeviceName(string value) =>
        value is { Length: > 0 } && RuneCount(value) <= 40 &&
        !value.EnumerateRunes().Any(HiddenInName) && value.Trim() == value;

    // "No hidden characters" per Unicode: Zl, Zp, Cc and Cf (zero-width, bidi), never plain Zs spaces.
    public static bool HiddenInName(Rune rune) =>
        Rune.GetUnicodeCategory(rune) is UnicodeCategory.LineSeparator or UnicodeCategory.ParagraphSeparator or
            UnicodeCategory.Control or UnicodeCategory.Format;

    /// <summary>
    /// 1 to 64 characters from ASCII letters, digits, '-' and '_'; char.IsAsciiLetterOrDigit keeps
    /// non-ASCII letters and digits out.
    /// </summary>
    public static bool IsDeviceId(string value) =>
        value is { Length: >= 1 and <= 64 } && value.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_');

    /// <summary>
    /// A sign-in word is 1 to 20 ASCII letters, with no digits, spaces or punctuation.
    /// </summary>
    private static bool IsWord(string value) =>
        value is { Length: >= 1 and <= 20 } && value.All(char.IsAsciiLetter);

    /// <summary>
    /// At most 254 runes, exactly one '@' (so an empty string fails) and no control runes; the
    /// masking characters themselves are not inspected.
    /// </summary>
    private static bool IsMasked(string value) =>
        value is not null &&
        RuneCount(value) <= 254 &&
        value.Count(c => c == '@') == 1 &&
        !value.EnumerateRunes().Any(Rune.IsControl);

    /// <summary>
    /// Exactly six characters, each in the ASCII range '0' to '9'; the explicit range excludes
    /// other Unicode decimal digits that char.IsDigit would accept.
    /// </summary>
    public static bool IsSignInCode(string value) => value is { Length: 6 } && value.All(c => c is >= '0' and <= '9');
    /// <summary>
    /// Exactly eight characters, each found in PairingAlphabet by ordinal comparison, so case and
    /// culture do not widen the match.
    /// </summary>
    public static bool IsPairingCode(string value) => value is { Length: 8 } && value.All(c => PairingAlphabet.Contains(c, StringComparison.Ordinal));

    /// <summary>The sign-in service's reason word on the wire, shared with status's code.</summary>
    public static string ReasonToken(Reason reason) => ReasonName(reason);

    /// <summary>
    /// A null or empty token maps to null without consulting ReasonWire; otherwise ReasonWire's
    /// answer is returned, null for a word it does not know.
    /// </summary>
    public static Reason? ReasonOfToken(string token) =>
        token is { Length: > 0 } ? ReasonWire(token) : null;

    /// <summary>
    /// The sign-request bodies, which arrive over the account pipe (rule 8), the same
    /// strictness as every other request body: known kind, known fields, no extras.
    /// </summary>
    private static string? CheckSignInRequest(JsonElement body, string kind) => kind switch
    {
        "sign_in_start" => Unknown(body, "type", "email"),
        "sign_in_pair" => Unknown(body, "type", "code"),
        _ => Unknown(body, "type"),
    };

    /// <summary>
    /// The intent bodies, which arrive over the control pipe (rule 8).
    /// </summary>
    private static string? CheckSignInIntent(JsonElement intent, string kind) => kind switch
    {
        "sign_in_code" => Unknown(intent, "kind", "code"),
        "sign_in_resolve" => Unknown(intent, "kind", "resolution"),
        "rename_device" => Unknown(intent, "kind", "name"),
        "remove_device" => Unknown(intent, "kind", "device_id"),
        "import_settings" => Unknown(intent, "kind", "contents"),
        _ => Unknown(intent, "kind"),
    };

    /// <summary>
    /// The account body's known fields and the devices inside it.
    /// </summary>
    private static string? CheckAccount(JsonElement body)
    {
        // Unknown names at the top level are reported first; the devices are only examined once
        // the body itself passes.
        string? unknown = Unknown(body, AccountFields);
        return unknown ?? CheckDevices(body);
    }

    /// <summary>
    /// Absence passes here because the parse step decides whether devices are required. A present
    /// non-array is Malformed, and the first device with a field outside DeviceFields ends the scan
    /// with that result.
    /// </summary>
    private static string? CheckDevices(JsonElement owner)
    {
        if (!owner.TryGetProperty("devices", out JsonElement devices))
        {
            return null;
        }
        if (devices.ValueKind != JsonValueKind.Array)
        {
            return Malformed;
        }
        foreach (JsonElement device in devices.EnumerateArray())
        {
            string? unknown = Unknown(device, DeviceFields);
            if (unknown is not null)
            {
                return unknown;
            }
        }
        return null;
    }

    /// <summary>
    /// rule 6's sign_in block, the opaque fields included: which ones the service reads
    /// is its own reading of its own input (rule 3'''), so the wire keeps refusing
    /// anything the contract does not name, exactly as every other sole-writer field is.
    /// </summary>
    private static string? CheckStatusSignIn(JsonElement body)
    {
        // A status without a sign_in block passes this check.
        if (!body.TryGetProperty("sign_in", out JsonElement signIn))
        {
            return null;
        }
        // Block-level names are checked before the devices nested in it, so a stray field is
        // reported ahead of a device problem.
        string? unknown = Unknown(signIn, SignInFields) ?? CheckDevices(signIn);
        if (unknown is not null)
        {
            return unknown;
        }
        // choice is optional, but once present it may hold only choice and place, and place is
        // required: a choice without a place is Malformed, otherwise the place goes to
        // CheckSummary.
        if (!signIn.TryGetProperty("choice", out JsonElement choice))
        {
            return null;
        }
        unknown = Unknown(choice, "choice", "place");
        if (unknown is not null)
        {
            return unknown;
        }
        return choice.TryGetProperty("place", out JsonElement place) ? CheckSummary(place) : Malformed;
    }

    /// <summary>
    /// Same pattern as CheckDevices for the import result: no skipped passes, a non-array is
    /// Malformed, and each entry may carry only setting, reason and name.
    /// </summary>
    private static string? CheckSkipped(JsonElement body)
    {
        if (!body.TryGetProperty("skipped", out JsonElement skipped))
        {
            return null;
        }
        if (skipped.ValueKind != JsonValueKind.Array)
        {
            return Malformed;
        }
        foreach (JsonElement item in skipped.EnumerateArray())
        {
            string? unknown = Unknown(item, "setting", "reason", "name");
            if (unknown is not null)
            {
                return unknown;
            }
        }
        return null;
    }

    /// <summary>
    /// sign_in_start needs only a string email here, while sign_in_pair also requires the code to
    /// pass IsPairingCode. The three field-less kinds return shared Instance bodies, and an
    /// unrecognised kind fails as UnknownKind rather than Malformed.
    /// </summary>
    private static DecodeResult<ProtocolBody> ParseSignInRequest(JsonElement body, string kind) => kind switch
    {
        "sign_in_start" => TryString(body, "email", out string? email)
            ? DecodeResult<ProtocolBody>.Ok(new ProtocolBody.SignInStart(email))
            : DecodeResult<ProtocolBody>.Fail(Malformed),
        "sign_in_pair" => TryString(body, "code", out string? code) && IsPairingCode(code)
            ? DecodeResult<ProtocolBody>.Ok(new ProtocolBody.SignInPair(code))
            : DecodeResult<ProtocolBody>.Fail(Malformed),
        "get_account" => DecodeResult<ProtocolBody>.Ok(ProtocolBody.GetAccount.Instance),
        "create_pairing_code" => DecodeResult<ProtocolBody>.Ok(ProtocolBody.CreatePairingCode.Instance),
        "export_settings" => DecodeResult<ProtocolBody>.Ok(ProtocolBody.ExportSettings.Instance),
        _ => DecodeResult<ProtocolBody>.Fail(UnknownKind),
    };

    private static DecodeResult<ProtocolBody> ParseSignInResponse(JsonElement body, string kind)
    {
        // Only the two kinds whose helpers report through LastEnumError clear it, so FailBody sees
        // the error from this parse and not one left by an earlier call; pairing_code and
        // settings_file fail with Malformed directly.
        if (kind is "sign_in_started" or "account")
        {
            LastEnumError = null;
        }
        // Each && chain short-circuits, so the first failing helper is the one whose error reaches
        // FailBody; sign_in_started needs two words, a valid masked address and expires_in_s as a
        // uint.
        return kind switch
        {
            "sign_in_started" => TryWords(body, out IReadOnlyList<string>? words) &&
                TryMasked(body, out string? masked) && TryUInt32Value(body, "expires_in_s", out uint expires)
                    ? DecodeResult<ProtocolBody>.Ok(new ProtocolBody.SignInStarted(words, masked, expires))
                    : FailBody(LastEnumError),
            "account" => TryAccount(body, out AccountInfo? account)
                ? DecodeResult<ProtocolBody>.Ok(new ProtocolBody.Account(account))
                : FailBody(LastEnumError),
            "pairing_code" => TryString(body, "code", out string? pairingCode) && IsPairingCode(pairingCode) &&
                TryUInt32Value(body, "expires_in_s", out uint pairingTtl)
                    ? DecodeResult<ProtocolBody>.Ok(new ProtocolBody.PairingCode(pairingCode, pairingTtl))
                    : DecodeResult<ProtocolBody>.Fail(Malformed),
            "settings_file" => TryString(body, "contents", out string? contents)
                ? DecodeResult<ProtocolBody>.Ok(new ProtocolBody.SettingsFile(contents))
                : DecodeResult<ProtocolBody>.Fail(Malformed),
            _ => DecodeResult<ProtocolBody>.Fail(UnknownKind),
        };
    }

    /// <summary>
    /// Each kind validates its field with the matching predicate, so a sign_in_code of "12345"
    /// fails IsSignInCode and yields null; sign_in_cancel and sign_out carry nothing to check.
    /// </summary>
    private static Intent? ParseSignInIntent(JsonElement intent, string kind)
    {
        // Cleared first so the error read after a null result belongs to this intent.
        LastEnumError = null;
        Intent? result = kind switch
        {
            "sign_in_code" => TryString(intent, "code", out string? code) && IsSignInCode(code)
                ? new Intent.SignInCode(code) : null,
            "sign_in_cancel" => new Intent.SignInCancel(),
            "sign_in_resolve" => TryEnumValue(intent, "resolution", ResolutionWire, out SignInResolution resolution)
                ? new Intent.SignInResolve(resolution) : null,
            "rename_device" => TryString(intent, "name", out string? name) && IsDeviceName(name)
                ? new Intent.RenameDevice(name) : null,
            "remove_device" => TryString(intent, "device_id", out string? remove) && IsDeviceId(remove)
                ? new Intent.RemoveDevice(remove) : null,
            "sign_out" => new Intent.SignOut(),
            "import_settings" => TryString(intent, "contents", out string? imported)
                ? new Intent.ImportSettings(imported) : null,
            _ => null,
        };
        // ??= keeps an error a helper already recorded, for example while reading resolution;
        // otherwise, an unrecognised kind included, the error becomes Malformed.
        if (result is null)
        {
            LastEnumError ??= Malformed;
        }
        return result;
    }

    /// <summary>
    /// imported is null when absent and skipped stays null when the property is missing, while a
    /// present empty array gives an empty list.
    /// </summary>
    private static bool TryImportResult(JsonElement body, out uint? imported, out IReadOnlyList<SkippedSetting>? skipped)
    {
        LastEnumError = null;
        skipped = null;
        if (!TryOptionalUInt32(body, "imported", out imported))
        {
            return false;
        }
        if (!body.TryGetProperty("skipped", out JsonElement items))
        {
            return true;
        }
        List<SkippedSetting> parsed = [];
        // Any bad entry fails the whole result, leaving skipped null instead of a partial list.
        foreach (JsonElement item in items.EnumerateArray())
        {
            // name is optional: it stays empty when absent and must be a string when present.
            string name = string.Empty;
            if (!TryString(item, "setting", out string? setting) ||
                !TryEnumValue(item, "reason", SkipReasonWire, out SkipReason reason) ||
                (item.TryGetProperty("name", out _) && !TryString(item, "name", out name)))
            {
                LastEnumError ??= Malformed;
                return false;
            }
            parsed.Add(new SkippedSetting(setting, reason, name));
        }
        skipped = parsed;
        return true;
    }

    private static bool TryWords(JsonElement owner, out IReadOnlyList<string>? words)
    {
        // Set before any check so the out value is never null, even on failure.
        words = [];
        // Exactly two elements are required, so a three-word array is Malformed, and each element
        // must be a string that passes IsWord.
        if (!owner.TryGetProperty("words", out JsonElement array) || array.ValueKind != JsonValueKind.Array ||
            array.GetArrayLength() != 2)
        {
            LastEnumError = Malformed;
            return false;
        }
        List<string> parsed = new(2);
        foreach (JsonElement element in array.EnumerateArray())
        {
            if (element.ValueKind != JsonValueKind.String || element.GetString() is not string word || !IsWord(word))
            {
                LastEnumError = Malformed;
                return false;
            }
            parsed.Add(word);
        }
        words = parsed;
        return true;
    }

    /// <summary>
    /// An absent property succeeds and leaves value as the caller set it, usually empty. A present
    /// one must be a string ParseTime accepts; the raw text, not the parsed instant, is stored, and
    /// the cast-and-null test turns that assignment into true. Otherwise TimeFails records
    /// Malformed and gives false.
    /// </summary>
    private static bool TryTime(JsonElement owner, string name, ref string value) =>
        !owner.TryGetProperty(name, out JsonElement element) ||
        (TryString(owner, name, out string? time) && ParseTime(time) is not null
            ? (string?)(value = time) is not null
            : TimeFails());
    private static bool TimeFails() { LastEnumError = Malformed; return false; }

    /// <summary>
    /// Absent means success with a null value; present but rejected by TryUInt32Value records
    /// Malformed and returns false.
    /// </summary>
    private static bool TryOptionalUInt32(JsonElement owner, string name, out uint? value)
    {
        value = null;
        if (!owner.TryGetProperty(name, out _))
        {
            return true;
        }
        if (!TryUInt32Value(owner, name, out uint parsed))
        {
            LastEnumError = Malformed;
            return false;
        }
        value = parsed;
        return true;
    }

    /// <summary>
    /// Unlike CheckDevices, this requires the devices array: a missing or non-array value is
    /// Malformed. devices starts as an empty list so the out value is non-null on failure.
    /// </summary>
    private static bool TryDevices(JsonElement owner, out IReadOnlyList<AccountDevice>? devices)
    {
        devices = [];
        if (!owner.TryGetProperty("devices", out JsonElement array) || array.ValueKind != JsonValueKind.Array)
        {
            LastEnumError = Malformed;
            return false;
        }
        List<AccountDevice> parsed = [];
        foreach (JsonElement element in array.EnumerateArray())
        {
            // The TryGetProperty test makes last_seen mandatory, because TryTime alone treats
            // absence as success; the checks run left to right and stop at the first failure.
            string lastSeen = string.Empty;
            if (!TryString(element, "device_id", out string? deviceId) || !IsDeviceId(deviceId) ||
                !TryString(element, "name", out string? name) || !IsDeviceName(name) ||
                !TryEnumValue(element, "platform", DevicePlatformWire, out DevicePlatform platform) ||
                !element.TryGetProperty("last_seen", out _) || !TryTime(element, "last_seen", ref lastSeen) ||
                !TryBool(element, "protected", out bool protectedDevice) ||
                !TryBool(element, "this_device", out bool thisDevice) ||
                !TryBool(element, "removable", out bool removable))
            {
                // One bad device rejects the whole list; ??= keeps any error a helper already
                // recorded.
                LastEnumError ??= Malformed;
                return false;
            }
            parsed.Add(new AccountDevice(deviceId, name, platform, lastSeen, protectedDevice, thisDevice, removable));
        }
        devices = parsed;
        return true;
    }

    /// <summary>
    /// email_masked, plan, places, used and devices are required; over_by, settle_by, ended_at and
    /// manage_url are optional. Absent times and manage_url stay as the empty strings declared
    /// here, and account is preset so the out value is never null.
    /// </summary>
    private static bool TryAccount(JsonElement body, out AccountInfo account)
    {
        account = new AccountInfo();
        string settleBy = string.Empty, endedAt = string.Empty, manageUrl = string.Empty;
        if (!TryMasked(body, out string? masked) || !TryEnumValue(body, "plan", PlanWire, out AccountPlan plan) ||
            !TryUInt32Value(body, "places", out uint places) || !TryUInt32Value(body, "used", out uint used) ||
            !TryOptionalUInt32(body, "over_by", out uint? overBy) || !TryTime(body, "settle_by", ref settleBy) ||
            !TryTime(body, "ended_at", ref endedAt) ||
            (body.TryGetProperty("manage_url", out _) && !TryString(body, "manage_url", out manageUrl)) ||
            !TryDevices(body, out IReadOnlyList<AccountDevice>? devices))
        {
            LastEnumError ??= Malformed;
            return false;
        }
        account = new AccountInfo
        {
            EmailMasked = masked,
            Plan = plan,
            Places = places,
            Used = used,
            OverBy = overBy,
            SettleBy = settleBy,
            EndedAt = endedAt,
            ManageUrl = manageUrl,
            Devices = devices,
        };
        return true;
    }

    private static bool TryStatusSignIn(JsonElement body, out SignInStatus? signIn, out string planEndedAt)
    {
        signIn = null;
        planEndedAt = string.Empty;
        // plan_ended_at belongs to the status itself and is read even when there is no sign_in
        // block; a missing block then gives true with signIn null.
        if (!TryTime(body, "plan_ended_at", ref planEndedAt))
        {
            return false;
        }
        if (!body.TryGetProperty("sign_in", out JsonElement block))
        {
            return true;
        }
        // A present block must be an object with state, exactly two words and a masked address;
        // every other member is optional, but when present it must parse or the whole status
        // fails.
        if (block.ValueKind != JsonValueKind.Object || !TryEnumValue(block, "state", SignInStateWire, out SignInState state) ||
            !TryWords(block, out IReadOnlyList<string>? words) || !TryMasked(block, out string? masked))
        {
            return false;
        }
        byte? attemptsLeft = null;
        if (block.TryGetProperty("attempts_left", out JsonElement attempts))
        {
            // attempts_left must be a JSON number that fits a byte: 3 is kept, while 300 or 2.5
            // make TryGetByte fail and the status is rejected.
            if (attempts.ValueKind != JsonValueKind.Number || !attempts.TryGetByte(out byte left))
            {
                return false;
            }
            attemptsLeft = left;
        }
        AccountPlan? blockPlan = null;
        if (block.TryGetProperty("plan", out _))
        {
            if (!TryEnumValue(block, "plan", PlanWire, out AccountPlan parsed))
            {
                return false;
            }
            blockPlan = parsed;
        }
        if (!TryOptionalUInt32(block, "places", out uint? blockPlaces))
        {
            return false;
        }
        IReadOnlyList<AccountDevice>? blockDevices = null;
        // Optional inside the block, but once present it goes through TryDevices with all its
        // per-device rules; an empty array yields an empty list, not null.
        if (block.TryGetProperty("devices", out _))
        {
            if (!TryDevices(block, out IReadOnlyList<AccountDevice>? parsedDevices))
            {
                return false;
            }
            blockDevices = parsedDevices;
        }
        SignInChoice? choice = null;
        if (block.TryGetProperty("choice", out JsonElement choiceBlock))
        {
            // A choice needs both a known choice word and a place that ParseSummary accepts;
            // either missing fails the status.
            if (!TryEnumValue(choiceBlock, "choice", ChoiceWire, out PlaceChoice placeChoice) ||
                !choiceBlock.TryGetProperty("place", out JsonElement place) || ParseSummary(place) is not { } placeSummary)
            {
                return false;
            }
            choice = new SignInChoice(placeChoice, placeSummary);
        }
        string code = string.Empty;
        // code must be a known Reason word and is re-encoded through ReasonName, so the stored
        // string is that canonical name rather than the raw input.
        if (block.TryGetProperty("code", out _))
        {
            if (!TryEnumValue(block, "code", ReasonWire, out Reason reason))
            {
                return false;
            }
            // The reason's wire word stands for itself (rule 6); the message is the face's
            // own reading (TrayOutcomes), so the codec owns no product text.
            code = ReasonName(reason);
        }
        signIn = new SignInStatus
        {
            State = state,
            Words = words,
            EmailMasked = masked,
            AttemptsLeft = attemptsLeft,
            Plan = blockPlan,
            Places = blockPlaces,
            Devices = blockDevices,
            Choice = choice,
            Code = code,
        };
        return true;
    }

    /// <summary>
    /// Writes the type discriminator, then each body's fields. It returns false for any body
    /// outside the sign-in and account group so the caller can try another writer.
    /// </summary>
    private static bool WriteSignInBody(Utf8JsonWriter writer, ProtocolBody body)
    {
        switch (body)
        {
            case ProtocolBody.SignInStart start:
                writer.WriteString("type", "sign_in_start");
                writer.WriteString("email", start.Email);
                return true;
            case ProtocolBody.SignInStarted started:
                writer.WriteString("type", "sign_in_started");
                WriteWords(writer, started.Words);
                writer.WriteString("email_masked", started.EmailMasked);
                writer.WriteNumber("expires_in_s", started.ExpiresInS);
                return true;
            case ProtocolBody.SignInPair pair:
                writer.WriteString("type", "sign_in_pair");
                writer.WriteString("code", pair.Code);
                return true;
            case ProtocolBody.GetAccount:
                writer.WriteString("type", "get_account");
                return true;
            case ProtocolBody.Account account:
                writer.WriteString("type", "account");
                WriteAccount(writer, account.Info);
                return true;
            case ProtocolBody.CreatePairingCode:
                writer.WriteString("type", "create_pairing_code");
                return true;
            case ProtocolBody.PairingCode pairingCode:
                writer.WriteString("type", "pairing_code");
                writer.WriteString("code", pairingCode.Code);
                writer.WriteNumber("expires_in_s", pairingCode.ExpiresInS);
                return true;
            case ProtocolBody.ExportSettings:
                writer.WriteString("type", "export_settings");
                return true;
            case ProtocolBody.SettingsFile file:
                writer.WriteString("type", "settings_file");
                writer.WriteString("contents", file.Contents);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Same scheme as WriteSignInBody with "kind" as the discriminator; the values are not
    /// re-checked against the predicates the decoder applies.
    /// </summary>
    private static bool WriteSignInIntent(Utf8JsonWriter writer, Intent intent)
    {
        switch (intent)
        {
            case Intent.SignInCode code:
                writer.WriteString("kind", "sign_in_code");
                writer.WriteString("code", code.Code);
                return true;
            case Intent.SignInCancel:
                writer.WriteString("kind", "sign_in_cancel");
                return true;
            case Intent.SignInResolve resolve:
                writer.WriteString("kind", "sign_in_resolve");
                writer.WriteString("resolution", ResolutionName(resolve.Resolution));
                return true;
            case Intent.RenameDevice rename:
                writer.WriteString("kind", "rename_device");
                writer.WriteString("name", rename.Name);
                return true;
            case Intent.RemoveDevice remove:
                writer.WriteString("kind", "remove_device");
                writer.WriteString("device_id", remove.DeviceId);
                return true;
            case Intent.SignOut:
                writer.WriteString("kind", "sign_out");
                return true;
            case Intent.ImportSettings import:
                writer.WriteString("kind", "import_settings");
                writer.WriteString("contents", import.Contents);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// imported is written only when it has a value, and skipped only when it holds at least one
    /// entry, so an empty list and null both leave the property out and decode back as null.
    /// </summary>
    private static void WriteImportResult(Utf8JsonWriter writer, ProtocolBody.IntentResult result)
    {
        if (result.Imported is { } imported)
        {
            writer.WriteNumber("imported", imported);
        }
        if (result.Skipped is { Count: > 0 } skipped)
        {
            writer.WritePropertyName("skipped");
            writer.WriteStartArray();
            foreach (SkippedSetting item in skipped)
            {
                writer.WriteStartObject();
                writer.WriteString("setting", item.Setting);
                // Any reason other than WouldLoosen is written as refused, one of the two words
                // SkipReasonWire accepts.
                writer.WriteString("reason", item.Reason == SkipReason.WouldLoosen ? "would_loosen" : "refused");
                WriteOptionalText(writer, "name", item.Name);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }
    }

    /// <summary>
    /// state, words and email_masked are always in the block, the rest only when set; plan_ended_at
    /// is written after and outside the sign_in object, whether or not there is a sign-in.
    /// </summary>
    private static void WriteStatusSignIn(Utf8JsonWriter writer, ServiceStatus status)
    {
        if (status.SignIn is { } signIn)
        {
            writer.WritePropertyName("sign_in");
            writer.WriteStartObject();
            writer.WriteString("state", SignInStateName(signIn.State));
            WriteWords(writer, signIn.Words);
            writer.WriteString("email_masked", signIn.EmailMasked);
            if (signIn.AttemptsLeft is { } attempts)
            {
                writer.WriteNumber("attempts_left", attempts);
            }
            if (signIn.Plan is { } plan)
            {
                writer.WriteString("plan", PlanName(plan));
            }
            if (signIn.Places is { } places)
            {
                writer.WriteNumber("places", places);
            }
            // An empty devices list is left out, so it decodes as null rather than an empty list.
            if (signIn.Devices is { Count: > 0 } devices)
            {
                WriteDevices(writer, devices);
            }
            if (signIn.Choice is { } choice)
            {
                writer.WritePropertyName("choice");
                writer.WriteStartObject();
                writer.WriteString("choice", ChoiceName(choice.Kind));
                writer.WritePropertyName("place");
                WriteSummary(writer, choice.Place);
                writer.WriteEndObject();
            }
            WriteOptionalText(writer, "code", signIn.Code);
            writer.WriteEndObject();
        }
        WriteOptionalText(writer, "plan_ended_at", status.PlanEndedAt);
    }

    /// <summary>
    /// Writes every word given; the decoders accept exactly two, so a list of any other length will
    /// not read back.
    /// </summary>
    private static void WriteWords(Utf8JsonWriter writer, IReadOnlyList<string> words)
    {
        writer.WritePropertyName("words");
        writer.WriteStartArray();
        foreach (string word in words)
        {
            writer.WriteStringValue(word);
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Required members first, optional ones only when set, and devices always, even when empty,
    /// because TryDevices rejects an account without the array.
    /// </summary>
    private static void WriteAccount(Utf8JsonWriter writer, AccountInfo account)
    {
        writer.WriteString("email_masked", account.EmailMasked);
        writer.WriteString("plan", PlanName(account.Plan));
        writer.WriteNumber("places", account.Places);
        writer.WriteNumber("used", account.Used);
        if (account.OverBy is { } overBy)
        {
            writer.WriteNumber("over_by", overBy);
        }
        WriteOptionalText(writer, "settle_by", account.SettleBy);
        WriteOptionalText(writer, "ended_at", account.EndedAt);
        WriteOptionalText(writer, "manage_url", account.ManageUrl);
        WriteDevices(writer, account.Devices);
    }

    /// <summary>
    /// All seven device members are written for every device, since TryDevices requires each of
    /// them.
    /// </summary>
    private static void WriteDevices(Utf8JsonWriter writer, IReadOnlyList<AccountDevice> devices)
    {
        writer.WritePropertyName("devices");
        writer.WriteStartArray();
        foreach (AccountDevice device in devices)
        {
            writer.WriteStartObject();
            writer.WriteString("device_id", device.DeviceId);
            writer.WriteString("name", device.Name);
            writer.WriteString("platform", DevicePlatformName(device.Platform));
            writer.WriteString("last_seen", device.LastSeen);
            writer.WriteBoolean("protected", device.Protected);
            writer.WriteBoolean("this_device", device.ThisDevice);
            writer.WriteBoolean("removable", device.Removable);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// email_masked must be a string that passes IsMasked; on failure Malformed is recorded and the
    /// out value is whatever TryString left, so callers check the result before using it.
    /// </summary>
    private static bool TryMasked(JsonElement owner, out string masked)
    {
        if (TryString(owner, "email_masked", out masked!) && IsMasked(masked))
        {
            return true;
        }
        LastEnumError = Malformed;
        return false;
    }

    // The wire words of the import result, which live with their decoder exactly as the
    // choice and resolution words do (rule 4: unknowns fail loud).
    private static SkipReason? SkipReasonWire(string value) => value switch
    {
        "would_loosen" => SkipReason.WouldLoosen,
        "refused" => SkipReason.Refused,
        _ => null,
    };

    // The plan's wire words (specs/protocol.md), closed at their codec the way the returns
    // vocabulary is (rule 3''').
    private static AccountPlan? PlanWire(string value) => value switch
    {
        "personal" => AccountPlan.Personal,
        "family" => AccountPlan.Family,
        "beta" => AccountPlan.Beta,
        "comp" => AccountPlan.Comp,
        _ => null,
    };

    // Lowercase per protocol.md; the casing convention is the service's alone (rule 13).
    private static string PlanName(AccountPlan plan) => plan switch
    {
        AccountPlan.Personal => "personal",
        AccountPlan.Family => "family",
        AccountPlan.Beta => "beta",
        _ => "comp",
    };
}
