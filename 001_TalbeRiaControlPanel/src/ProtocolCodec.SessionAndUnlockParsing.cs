using System.Text.Json;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Decoders for the bodies <see cref="ProtocolEnvelope.Decode"/> leaves
/// untouched. <see cref="Decode"/> resolves <see cref="ProtocolBody.Known"/>
/// kinds and nothing beyond; every other kind comes from here. The frame owns
/// kind dispatch, never body shape, so adding a frame is an edit to
/// <see cref="ProtocolKindRegistry"/> and the model alone.
///
/// The reasoned outcomes this codec produces are declared once in
/// <see cref="ProtocolOutcomes"/>; this file only maps a wire <c>result</c>
/// object onto the declared constructor, so a new reason is an edit there and
/// in <see cref="ProtocolReasonRegistry"/> and nothing here.
/// </summary>
public static partial class ProtocolCodec
{
    /// <summary>
    /// A reasoned outcome's <c>result</c> object carries a stated boolean, an
    /// optional <c>reason</c>, and an optional text field its declared
    /// constructor takes. The constructors enforce the stated-reason contract,
    /// so a wire that states a success without its business value lands here
    /// as nothing and the decode fails as malformed.
    /// </summary>
    /// <param name="result">The wire <c>result</c> object.</param>
    /// <param name="create">
    /// The declared constructor: the reason, then the optional value. The
    /// envelope takes <see cref="ProtocolOutcomes.Create"/>, which is the
    /// construction dispatch.
    /// </param>
    private static IntentOutcome? ParseReasoned(
        JsonElement result,
        Func<Reason, string?, IntentOutcome?> create)
    {
        // Cleared first so a reason left by an earlier decode cannot be reported as this one's
        // failure.
        LastEnumError = null;

        return TryRefusal(result, out Reason reason, out string? value)
            ? create(reason, value)
            : null;
    }

    private static DecodeResult<ProtocolBody> ParseError(JsonElement body)
    {
        if (!TryEnumValue(body, "code", ErrorWire, out ErrorCode code))
            return DecodeResult<ProtocolBody>.Fail(LastEnumError ?? Malformed);

        Reason? reason = null;

        if (body.TryGetProperty("reason", out JsonElement reasonElement))
        {
            // A reason that is not a string, or does not map through ReasonWire, fails the frame.
            // An absent reason leaves it null.
            if (reasonElement.ValueKind != JsonValueKind.String
                || ReasonWire(reasonElement.GetString() ?? string.Empty) is not Reason r)
                return DecodeResult<ProtocolBody>.Fail(LastEnumError ?? UnknownKind);

            reason = r;
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.ErrorBody(code, reason));
    }

    private static string? CheckUsage(JsonElement body)
    {
        string? shapeError = Unknown(body, "type", "calls");
        if (shapeError is not null) return shapeError;

        if (!body.TryGetProperty("calls", out JsonElement callsElement)
            || callsElement.ValueKind != JsonValueKind.Array)
        {
            return Malformed;
        }

        foreach (JsonElement call in callsElement.EnumerateArray())
        {
            string? nested = Unknown(
                call,
                "provider",
                "input_tokens",
                "estimated_cost_micro_usd",
                "ts");

            if (nested is not null) return nested;
        }

        return null;
    }

    /// <summary>
    /// A <see cref="ProtocolBody.UsageReport"/> frame's body. An unknown
    /// <c>provider</c> is <see cref="UnknownKind"/>, telling a peer one build
    /// back to drop this usage line rather than call the stream broken.
    /// </summary>
    private static DecodeResult<ProtocolBody> ParseUsage(JsonElement body)
    {
        if (!body.TryGetProperty("calls", out JsonElement callsElement)
            || callsElement.ValueKind != JsonValueKind.Array)
            return DecodeResult<ProtocolBody>.Fail(Malformed);

        var calls = new List<ProtocolBody.UsageCall>();

        foreach (JsonElement call in callsElement.EnumerateArray())
        {
            string? provider = StringOrNull(call, "provider");

            // One unrecognized or null provider fails the whole report with UnknownKind, even when
            // every other line is known. No partial list is returned.
            if (provider is null || !KnownProvider(provider))
                return DecodeResult<ProtocolBody>.Fail(UnknownKind);

            if (!TryUInt64(call, "input_tokens", out ulong tokens)
                || !TryUInt64(call, "estimated_cost_micro_usd", out ulong cost)
                || !TryUInt64(call, "ts", out ulong ts))
            {
                return DecodeResult<ProtocolBody>.Fail(Malformed);
            }

            calls.Add(new ProtocolBody.UsageCall(provider, tokens, cost, ts));
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.UsageReport(calls));
    }

    private static string? CheckSession(JsonElement body)
    {
        string? shapeError = Unknown(body, "type", "ticket", "deepinfra_jwt", "expires_at", "provider");
        if (shapeError is not null) return shapeError;

        if (!body.TryGetProperty("provider", out JsonElement providerElement)
            || providerElement.ValueKind != JsonValueKind.Object)
        {
            return Malformed;
        }

        // The nested provider object gets the same unknown-key check as the body.
        return Unknown(providerElement, "kind", "base_url", "fallback");
    }

    /// <summary>
    /// A <see cref="ProtocolBody.SessionBody"/> frame's body. An unknown
    /// provider or fallback is <see cref="UnknownKind"/>, telling a peer one
    /// build back to drop that field rather than call the stream broken.
    /// </summary>
    private static DecodeResult<ProtocolBody> ParseSession(JsonElement body)
    {
        string? ticket = StringOrNull(body, "ticket");

        // An empty ticket is treated as unset, so it is malformed.
        if (ticket is null || ticket.Length == 0)
            return DecodeResult<ProtocolBody>.Fail(Malformed);

        string? jwt = null;

        // The JWT is optional. Absent stays null, but present and empty is malformed.
        if (body.TryGetProperty("deepinfra_jwt", out JsonElement jwtElement))
        {
            jwt = jwtElement.ValueKind == JsonValueKind.String ? jwtElement.GetString() : null;

            if (string.IsNullOrEmpty(jwt))
                return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        if (!TryUInt64(body, "expires_at", out ulong expiresAt))
            return DecodeResult<ProtocolBody>.Fail(Malformed);

        JsonElement providerElement = body.GetProperty("provider");

        string? provider = StringOrNull(providerElement, "kind");
        string? fallback = StringOrNull(providerElement, "fallback");
        string? baseUrl = StringOrNull(providerElement, "base_url");

        // The failure reason depends only on the kind. Any kind other than inference_worker is
        // UnknownKind. Under that kind, a null base_url or a fallback outside none and deepinfra
        // is Malformed.
        if (provider != "inference_worker" || baseUrl is null || !KnownFallback(fallback))
        {
            return DecodeResult<ProtocolBody>.Fail(
                provider == "inference_worker" ? Malformed : UnknownKind);
        }

        // The null-forgiving fallback holds because KnownFallback has already returned true, and a
        // null never matches its two values.
        return DecodeResult<ProtocolBody>.Ok(
            new ProtocolBody.SessionBody(
                ticket,
                jwt,
                expiresAt,
                new ProtocolBody.SessionProvider(provider, baseUrl, fallback!)));
    }

    private static bool KnownProvider(string provider) => provider is "workers-ai" or "deepinfra";

    private static bool KnownFallback(string? fallback) => fallback is "none" or "deepinfra";

    private static string? StringOrNull(JsonElement element, string name) =>
        element.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    private static string DirectName() => "deepinfra";

    private static DecodeResult<ProtocolBody> ParseOpenSession(JsonElement body)
    {
        if (!body.TryGetProperty("credential", out JsonElement credential))
            return DecodeResult<ProtocolBody>.Fail(Malformed);

        // An unrecognized credential kind is malformed here, not UnknownKind. A recognized kind
        // whose text field is absent or empty also falls through to null.
        Credential? sum = credential.GetProperty("kind").GetString() switch
        {
            "password" when TryText(credential, "password", out string password) =>
                new Credential.Password(password),
            "partner_code" when TryText(credential, "code", out string code) =>
                new Credential.PartnerCode(code),
            _ => null,
        };

        return sum is null
            ? DecodeResult<ProtocolBody>.Fail(Malformed)
            : DecodeResult<ProtocolBody>.Ok(new ProtocolBody.OpenSession(sum));
    }
    /// <summary>
    /// The opaque secrets open, close, passphrase, and pair all carry one
    /// named text field wide, so each parses through this and nothing per
    /// frame. An absent or empty field is malformed; what the value means is
    /// one layer up.
    /// </summary>
    private static DecodeResult<ProtocolBody> ParseSecret(
        JsonElement body,
        string name,
        Func<string, ProtocolBody> create)
    {
        if (!TryText(body, name, out string value))
            return DecodeResult<ProtocolBody>.Fail(Malformed);

        return DecodeResult<ProtocolBody>.Ok(create(value));
    }

    /// <summary>
    /// Two required named text fields, each read as <see cref="ParseSecret"/>
    /// reads its one: an absent or empty field on either side is malformed.
    /// </summary>
    private static DecodeResult<ProtocolBody> ParsePair(
        JsonElement body,
        string leftName,
        string rightName,
        Func<string, string, ProtocolBody> create)
    {
        // If the left field fails, the right is never read. Either side absent or empty gives the
        // same result.
        if (!TryText(body, leftName, out string left) || !TryText(body, rightName, out string right))
            return DecodeResult<ProtocolBody>.Fail(Malformed);

        return DecodeResult<ProtocolBody>.Ok(create(left, right));
    }

    private static DecodeResult<ProtocolBody> ParseSetPartner(JsonElement body)
    {
        // The password is optional. When absent it reaches SetPartner as an empty string.
        if (!TryText(body, "name", out string name)
            || !TryText(body, "email", out string email)
            || !TryOptionalText(body, "password", out string password))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.SetPartner(name, email, password));
    }

    /// <summary>
    /// An optional secret field: <see cref="string.Empty"/> when the field is
    /// wholly absent, its text otherwise. A field that is present but not text
    /// is not "absent", it is wrong, so it fails rather than reading as unset.
    /// </summary>
    private static bool TryOptionalText(JsonElement body, string name, out string value)
    {
        value = string.Empty;

        // Short-circuits: an absent field returns true with value left empty. A present field goes
        // through TryText, which also rejects an explicit empty string, so empty can only ever
        // mean absent.
        return !body.TryGetProperty(name, out _) || TryText(body, name, out value);
    }

    private static DecodeResult<ProtocolBody> ParseArm(JsonElement body)
    {
        // The ValueKind check comes first because TryGetInt64 throws on a non-number. A fractional
        // or out-of-range number still fails. Negative values pass, since the field is signed.
        if (!body.TryGetProperty("end_unix_ms", out JsonElement end)
            || end.ValueKind != JsonValueKind.Number
            || !end.TryGetInt64(out long endMs))
        {
            return DecodeResult<ProtocolBody>.Fail(Malformed);
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.ArmUlysses(endMs));
    }

    /// <summary>
    /// The unlock countdown. A status that has no countdown to speak of carries
    /// no <c>wait</c> at all, which decodes as <see langword="null"/> rather
    /// than as a malformed frame, so the field is optional.
    /// </summary>
    private static DecodeResult<ProtocolBody> ParseUnlockWait(JsonElement body)
    {
        // Only a wholly absent wait decodes as null. An explicit JSON null reaches TryWait, which
        // is not an object, so it fails as malformed.
        if (!body.TryGetProperty("wait", out JsonElement element))
            return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.UnlockWaitBody(null));

        string? shape = TryWait(element, out UnlockWait? wait);
        if (shape is not null) return DecodeResult<ProtocolBody>.Fail(shape);

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.UnlockWaitBody(wait));
    }

    /// <summary>
    /// One countdown object. Kept beside <see cref="ParseUnlockWait"/> so the
    /// status frame decodes through the same rules as a frame whose whole body
    /// is the countdown.
    /// </summary>
    private static string? TryWait(JsonElement element, out UnlockWait? wait)
    {
        // The out value is assigned before any return, so every failure path hands back null.
        wait = null;

        if (element.ValueKind != JsonValueKind.Object
            || !TryUInt64(element, "remaining_ms", out ulong remaining))
        {
            return Malformed;
        }

        if (!TryEnumValue(element, "phase", WaitPhaseWire, out WaitPhase phase))
            return LastEnumError ?? Malformed;

        // Starts false, and TryOptionalBool takes it by ref. A false return from that call fails
        // the countdown as malformed.
        bool paused = false;

        if (!TryOptionalBool(element, "paused", ref paused))
            return Malformed;

        ulong? lapsesIn = null;

        // Absent means no lapse time (null), which stays distinct from a present zero. When
        // present, the field must pass TryUInt64 or the whole countdown is malformed.
        if (element.TryGetProperty("lapses_in_ms", out JsonElement lapsesInElement))
        {
            if (!TryUInt64(element, "lapses_in_ms", out ulong value))
                return Malformed;

            lapsesIn = value;
        }

        wait = new UnlockWait(remaining, phase, paused, lapsesIn);
        return null;
    }

    /// <summary>
    /// A session request's outcome: <c>{"type":"session_result","id":N,
    /// "result":{"outcome":"opened","scope":…,"remaining_ms":N}}</c>,
    /// <c>{"outcome":"closed"}</c>, or <c>{"outcome":"refused","reason":…}</c>.
    /// </summary>
    private static DecodeResult<ProtocolBody> ParseSessionResult(JsonElement body)
    {
        if (!body.TryGetProperty("result", out JsonElement result))
            return DecodeResult<ProtocolBody>.Fail(Malformed);

        // An outcome string outside the three yields null, as does a failing when-guard. "closed"
        // reads no other fields.
        SessionOutcome? outcome = result.GetProperty("outcome").GetString() switch
        {
            "opened" when TryEnumValue(result, "scope", ScopeWireOf, out SessionScope scope)
                && TryUInt64(result, "remaining_ms", out ulong remainingMs) =>
                new SessionOutcome.Opened(scope, remainingMs),
            "closed" => SessionOutcome.Closed.Instance,
            "refused" when TryEnumValue(result, "reason", ReasonWire, out Reason reason) =>
                new SessionOutcome.Refused(reason),
            _ => null,
        };

        // The enum reason left by a failed scope or reason lookup is preferred. Otherwise the
        // result is malformed.
        return outcome is null
            ? DecodeResult<ProtocolBody>.Fail(LastEnumError ?? Malformed)
            : DecodeResult<ProtocolBody>.Ok(new ProtocolBody.SessionResult(outcome));
    }

    /// <summary>
    /// A support message's outcome: <c>{"type":"mail_result","id":N,
    /// "sent":false,"reason":…}</c>. The reason is optional; when present it
    /// must be a known one.
    /// </summary>
    private static DecodeResult<ProtocolBody> ParseMail(JsonElement body)
    {
        // "sent" is required and must be a boolean.
        if (!TryBool(body, "sent", out bool sent))
            return DecodeResult<ProtocolBody>.Fail(Malformed);

        Reason? reason = null;

        if (body.TryGetProperty("reason", out JsonElement reasonElement))
        {
            // When present, the reason must map to a known value. An unknown one reports the
            // enum's failure reason.
            if (!TryEnumValue(body, "reason", ReasonWire, out Reason stated))
                return DecodeResult<ProtocolBody>.Fail(LastEnumError ?? Malformed);

            reason = stated;
        }

        return DecodeResult<ProtocolBody>.Ok(new ProtocolBody.MailResult(sent, reason));
    }

    /// <summary>
    /// A required text field, which must also be non-empty: an empty value is
    /// how a peer writes "not set", so accepting it would conceal three
    /// different requests as one.
    /// </summary>
    private static bool TryText(JsonElement body, string name, out string value)
    {
        value = string.Empty;

        if (!body.TryGetProperty(name, out JsonElement element) || element.ValueKind != JsonValueKind.String)
            return false;

        // The ValueKind check already excludes JSON null, so the fallback only satisfies
        // nullability.
        value = element.GetString() ?? string.Empty;
        // The value is still assigned when empty, but callers treat false as failure.
        return value.Length > 0;
    }
}
