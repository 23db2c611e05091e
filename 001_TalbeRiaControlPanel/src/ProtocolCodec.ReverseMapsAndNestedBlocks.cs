using System.Text.Json;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The reverse word maps, and the nested blocks (place summary, settings, set_preferences,
/// refusal) the other parts of the codec read and write.
/// </summary>
public static partial class ProtocolCodec
{
    /// <summary>
    /// These are the field names allowed inside distraction.categories.
    /// </summary>
    private static readonly string[] ScopeNames =
        ["news", "shopping", "finance", "video", "forums", "gaming", "social_media"];

    /// <summary>
    /// Every word in the reason, error, choice and resolution maps is its member's name in snake
    /// case, so the writer derives the word and checks it against the reader's map. A member the
    /// map lacks is written as the fallback.
    /// </summary>
    private static string WireName<T>(T value, Func<string, T?> wire, string fallback) where T : struct, Enum
    {
        string word = JsonNamingPolicy.SnakeCaseLower.ConvertName(value.ToString());
        // The word is written only if the reader's map turns it back into the same member, so a
        // member renamed away from its word, or one the map lacks, goes out as the fallback.
        // Example: PlaceChoice.HalfFinishedSignIn becomes "half_finished_sign_in", ChoiceWire maps
        // that back, and the word is kept.
        return wire(word) is { } back && back.Equals(value) ? word : fallback;
    }

    /// <summary>
    /// A reason with no word is written as "unknown".
    /// </summary>
    private static string ReasonName(Reason reason) => WireName(reason, ReasonWire, "unknown");

    private static string ErrorName(ErrorCode code) => WireName(code, ErrorWire, Malformed);

    private static PlaceChoice? ChoiceWire(string value) => value switch
    {
        "half_finished_sign_in" => PlaceChoice.HalfFinishedSignIn,
        "frozen" => PlaceChoice.Frozen,
        _ => null,
    };

    /// <summary>
    /// A choice with no word is written as "frozen".
    /// </summary>
    private static string ChoiceName(PlaceChoice choice) => WireName(choice, ChoiceWire, "frozen");

    private static SignInResolution? ResolutionWire(string value) => value switch
    {
        "restore" => SignInResolution.Restore,
        "start_fresh" => SignInResolution.StartFresh,
        _ => null,
    };

    /// <summary>
    /// A resolution with no word is written as "start_fresh".
    /// </summary>
    private static string ResolutionName(SignInResolution resolution) =>
        WireName(resolution, ResolutionWire, "start_fresh");

    private static FrozenReason? FrozenWire(string value) => value == "ulysses" ? FrozenReason.Ulysses : null;

    /// <summary>An absent nested block passes; a present one may name only the allowed fields.</summary>
    private static string? NestedUnknown(JsonElement parent, string name, string[] allowed) =>
        parent.TryGetProperty(name, out JsonElement nested) ? Unknown(nested, allowed) : null;

    private static string? CheckSummary(JsonElement place) =>
        Unknown(place, SummaryFields)
            ?? NestedUnknown(place, "partner", ["first_name", "email_masked", "confirmed"])
            ?? NestedUnknown(place, "frozen", ["reason", "until_ms"]);

    /// <summary>
    /// Tier is required. Every other field reads absent as the record's default, but a present
    /// field that fails refuses the whole summary.
    /// </summary>
    private static PlaceSummary? ParseSummary(JsonElement place)
    {
        // Defaults for the ref reads. An absent field leaves them as they are.
        bool youthArmed = false;
        string? recovery = null;
        if (!TryTier(place, out int tier) || !TryOptionalUInt32(place, "delay_minutes", out uint? delay) ||
            !TryOptionalBool(place, "youth_armed", ref youthArmed) ||
            !TryOptionalString(place, "recovery_masked", ref recovery) ||
            !TryOptionalUInt32(place, "silence_alert_days", out uint? silence) || silence > byte.MaxValue)
        {
            return null;
        }
        PlacePartner? partner = null;
        if (place.TryGetProperty("partner", out JsonElement partnerElement))
        {
            if (!TryString(partnerElement, "first_name", out string firstName) ||
                !TryMasked(partnerElement, out string masked) ||
                !TryBool(partnerElement, "confirmed", out bool confirmed))
            {
                return null;
            }
            partner = new PlacePartner(firstName, masked, confirmed);
        }
        PlaceFrozen? frozen = null;
        if (place.TryGetProperty("frozen", out JsonElement frozenElement))
        {
            ulong until = 0;
            // until_ms is optional. Its absence must give null, not 0, so presence is tested apart
            // from the read.
            bool hasUntil = frozenElement.TryGetProperty("until_ms", out _);
            if (!TryEnumValue(frozenElement, "reason", FrozenWire, out FrozenReason reason) ||
                (hasUntil && !TryUInt64(frozenElement, "until_ms", out until)))
            {
                return null;
            }
            frozen = new PlaceFrozen(reason, hasUntil ? until : null);
        }
        // An absent delay reads as 0, matching WriteSummary, which leaves out a delay of 0.
        return new PlaceSummary(tier, delay ?? 0, partner, youthArmed, recovery, (byte?)silence, frozen);
    }

    private static void WriteSummary(Utf8JsonWriter writer, PlaceSummary place)
    {
        writer.WriteStartObject();
        writer.WriteNumber("tier", place.Tier);
        // Zero is left out, and ParseSummary reads absent as 0, so the value survives the round
        // trip.
        if (place.DelayMinutes > 0) writer.WriteNumber("delay_minutes", place.DelayMinutes);
        if (place.Partner is { } partner)
        {
            writer.WritePropertyName("partner");
            writer.WriteStartObject();
            writer.WriteString("first_name", partner.FirstName);
            writer.WriteString("email_masked", partner.EmailMasked);
            writer.WriteBoolean("confirmed", partner.Confirmed);
            writer.WriteEndObject();
        }
        WriteFlag(writer, "youth_armed", place.YouthArmed);
        WriteOptionalText(writer, "recovery_masked", place.RecoveryMasked ?? string.Empty);
        if (place.SilenceAlertDays is { } days) writer.WriteNumber("silence_alert_days", days);
        if (place.Frozen is { } frozen)
        {
            writer.WritePropertyName("frozen");
            writer.WriteStartObject();
            // FrozenWire reads only this word, so every PlaceFrozen goes out with it.
            writer.WriteString("reason", "ulysses");
            if (frozen.UntilMs is { } until) writer.WriteNumber("until_ms", until);
            writer.WriteEndObject();
        }
        writer.WriteEndObject();
    }

    private static string? CheckSettings(JsonElement settings) =>
        Unknown(settings, SettingsFields)
            ?? NestedUnknown(settings, "distraction", ["main", "categories"])
            ?? (settings.TryGetProperty("distraction", out JsonElement distraction)
                ? NestedUnknown(distraction, "categories", ScopeNames) : null)
            ?? (settings.TryGetProperty("platforms", out JsonElement platforms) ? UnknownPlatforms(platforms) : null)
            ?? NestedUnknown(settings, "trip_lines", ["pornography_milli", "early_intent_milli", "distraction_milli"])
            ?? NestedUnknown(settings, "follow_recommended", ["early_intent", "distraction"])
            ?? NestedUnknown(settings, "cool_off", ["enabled", "trigger_count", "window_ms", "block_ms"]);

    /// <summary>
    /// Every field but second_look is required, because WriteSettings always writes them. The
    /// nested blocks are known to be objects, as CheckSettings runs first.
    /// </summary>
    private static bool TrySettings(JsonElement settings, out SettingsStatus status)
    {
        // Assigned up front because status is an out parameter that must be set even on failure.
        status = SettingsStatus.Initial;
        if (!TryBool(settings, "early_intent", out bool earlyIntent) ||
            !settings.TryGetProperty("distraction", out JsonElement distraction) ||
            !TryBool(distraction, "main", out bool main) ||
            !distraction.TryGetProperty("categories", out JsonElement categories) ||
            !TryScopes(categories, out ScopeFlags scopes) ||
            !settings.TryGetProperty("platforms", out JsonElement platforms) ||
            !TryPlatforms(platforms, out PlatformFlags platformFlags) ||
            !settings.TryGetProperty("trip_lines", out JsonElement lines) ||
            !TryUInt16(lines, "pornography_milli", out ushort pornographyLine) ||
            !TryUInt16(lines, "early_intent_milli", out ushort earlyLine) ||
            !TryUInt16(lines, "distraction_milli", out ushort distractionLine) ||
            !settings.TryGetProperty("follow_recommended", out JsonElement follow) ||
            !TryBool(follow, "early_intent", out bool followEarly) ||
            !TryBool(follow, "distraction", out bool followDistraction) ||
            !TryUInt64(settings, "grace_ms", out ulong grace) ||
            !TryBool(settings, "early_intent_grace", out bool earlyGrace) ||
            !settings.TryGetProperty("cool_off", out JsonElement coolOff) ||
            !TryBool(coolOff, "enabled", out bool coolOn) ||
            !TryUInt32Value(coolOff, "trigger_count", out uint count) ||
            !TryUInt64(coolOff, "window_ms", out ulong window) ||
            !TryUInt64(coolOff, "block_ms", out ulong block) ||
            !TryBool(settings, "safe_reveal", out bool safeReveal) ||
            !TryBool(settings, "ocr", out bool ocr) ||
            !TryEnumValue(settings, "channel", ChannelWire, out Channel channel))
        {
            return false;
        }
        status = new SettingsStatus(earlyIntent, new DistractionSettings(main, scopes), platformFlags,
            new TripLines(pornographyLine, earlyLine, distractionLine),
            new FollowRecommended(followEarly, followDistraction), grace, earlyGrace,
            new CoolOffSettings(coolOn, count, window, block), safeReveal, ocr, channel,
            settings.TryGetProperty("second_look", out JsonElement retired) ? CompactJson(retired) : null);
        return true;
    }

    private static void WriteSettings(Utf8JsonWriter writer, SettingsStatus settings)
    {
        writer.WriteStartObject();
        writer.WriteBoolean("early_intent", settings.EarlyIntent);
        writer.WritePropertyName("distraction");
        writer.WriteStartObject();
        writer.WriteBoolean("main", settings.Distraction.Main);
        writer.WritePropertyName("categories");
        WriteScopes(writer, settings.Distraction.Categories);
        writer.WriteEndObject();
        writer.WritePropertyName("platforms");
        WritePlatforms(writer, settings.Platforms);
        writer.WritePropertyName("trip_lines");
        writer.WriteStartObject();
        writer.WriteNumber("pornography_milli", settings.TripLines.PornographyMilli);
        writer.WriteNumber("early_intent_milli", settings.TripLines.EarlyIntentMilli);
        writer.WriteNumber("distraction_milli", settings.TripLines.DistractionMilli);
        writer.WriteEndObject();
        writer.WritePropertyName("follow_recommended");
        writer.WriteStartObject();
        writer.WriteBoolean("early_intent", settings.FollowRecommended.EarlyIntent);
        writer.WriteBoolean("distraction", settings.FollowRecommended.Distraction);
        writer.WriteEndObject();
        writer.WriteNumber("grace_ms", settings.GraceMs);
        writer.WriteBoolean("early_intent_grace", settings.EarlyIntentGrace);
        writer.WritePropertyName("cool_off");
        writer.WriteStartObject();
        writer.WriteBoolean("enabled", settings.CoolOff.Enabled);
        writer.WriteNumber("trigger_count", settings.CoolOff.TriggerCount);
        writer.WriteNumber("window_ms", settings.CoolOff.WindowMs);
        writer.WriteNumber("block_ms", settings.CoolOff.BlockMs);
        writer.WriteEndObject();
        writer.WriteBoolean("safe_reveal", settings.SafeReveal);
        writer.WriteBoolean("ocr", settings.Ocr);
        writer.WriteString("channel", ChannelName(settings.Channel));
        // Kept as JSON text, so it goes back out as JSON, as enforced.second_look does.
        if (settings.RetiredSecondLook is { } retired)
        {
            writer.WritePropertyName("second_look");
            writer.WriteRawValue(retired);
        }
        writer.WriteEndObject();
    }

    private static string? CheckSetPreferences(JsonElement intent)
    {
        string? error = Unknown(intent, "kind", "changes");
        // A missing changes array passes here and is refused by ParseSetPreferences. Only a
        // present non-array is Malformed at this point.
        if (error is not null || !intent.TryGetProperty("changes", out JsonElement changes)) return error;
        if (changes.ValueKind != JsonValueKind.Array) return Malformed;
        foreach (JsonElement change in changes.EnumerateArray())
        {
            if (Unknown(change, "id", "value") is { } unknown) return unknown;
        }
        return null;
    }

    /// <summary>
    /// At most SetPreferencesMax changes, each an id of at most SettingIdMax characters and a value
    /// whose JSON kind is its form: true or false a switch, a whole number a number, a string a word.
    /// </summary>
    private static Intent? ParseSetPreferences(JsonElement intent)
    {
        // Set first so every early null return reports Malformed. It is cleared only once every
        // change has been read.
        LastEnumError = Malformed;
        // The length cap is checked before any change is read, so an oversized array costs no
        // per-item work.
        if (!intent.TryGetProperty("changes", out JsonElement changes) || changes.ValueKind != JsonValueKind.Array ||
            changes.GetArrayLength() > SetPreferencesMax)
        {
            return null;
        }
        List<PreferenceChange> parsed = [];
        foreach (JsonElement change in changes.EnumerateArray())
        {
            if (!TryText(change, "id", out string id) || id.Length > SettingIdMax ||
                !change.TryGetProperty("value", out JsonElement value))
            {
                return null;
            }
            PreferenceValue? read = value.ValueKind switch
            {
                JsonValueKind.True or JsonValueKind.False => new PreferenceValue.Switch(value.GetBoolean()),
                JsonValueKind.Number when value.TryGetUInt64(out ulong number) => new PreferenceValue.Number(number),
                JsonValueKind.String => new PreferenceValue.Choice(value.GetString() ?? string.Empty),
                _ => null,
            };
            if (read is null) return null;
            parsed.Add(new PreferenceChange(id, read));
        }
        LastEnumError = null;
        return new Intent.SetPreferences(parsed);
    }

    private static void WriteSetPreferences(Utf8JsonWriter writer, Intent.SetPreferences intent)
    {
        writer.WriteString("kind", "set_preferences");
        writer.WritePropertyName("changes");
        writer.WriteStartArray();
        foreach (PreferenceChange change in intent.Changes)
        {
            writer.WriteStartObject();
            writer.WriteString("id", change.Id);
            writer.WritePropertyName("value");
            switch (change.Value)
            {
                case PreferenceValue.Switch flag: writer.WriteBooleanValue(flag.On); break;
                case PreferenceValue.Number number: writer.WriteNumberValue(number.Value); break;
                case PreferenceValue.Choice choice: writer.WriteStringValue(choice.Word); break;
            }
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Reads what WriteRefusal writes: a reason word, or {"bad_setting"|"out_of_range":{"id":…}}
    /// with the setting id in settingId.
    /// </summary>
    private static bool TryRefusal(JsonElement result, out Reason reason, out string? settingId)
    {
        settingId = null;
        // An absent reason, or one that is not an object, is read as a plain reason word.
        if (!result.TryGetProperty("reason", out JsonElement nested) || nested.ValueKind != JsonValueKind.Object)
        {
            return TryEnumValue(result, "reason", ReasonWire, out reason);
        }
        // Copied to an array so the list patterns below can check that there is exactly one
        // property.
        JsonProperty[] inner = [.. nested.EnumerateObject()];
        // reason has to be set before the shape check because it is an out parameter. Its value
        // only counts when the method returns true.
        reason = inner is [{ Name: "bad_setting" }] ? Reason.BadSetting : Reason.OutOfRange;
        // The nested object must hold exactly one property, named bad_setting or out_of_range,
        // whose object has only an id of at most RefusedSettingIdMax characters. Anything else is
        // Malformed, not a reason.
        if (inner is not [{ Name: "bad_setting" or "out_of_range" } only] ||
            Unknown(only.Value, "id") is not null || !TryText(only.Value, "id", out string id) ||
            id.Length > RefusedSettingIdMax)
        {
            LastEnumError = Malformed;
            return false;
        }
        settingId = id;
        return true;
    }

    /// <summary>The element as JSON text without whitespace, ready for WriteRawValue.</summary>
    private static string CompactJson(JsonElement element) => JsonSerializer.Serialize(element);

    /// <summary>
    /// Like the ref overload, but starts from the given fallback, so an absent field yields the
    /// fallback.
    /// </summary>
    private static bool TryOptionalBool(JsonElement obj, string name, bool fallback, out bool value)
    {
        value = fallback;
        return TryOptionalBool(obj, name, ref value);
    }
}
