/*
 * Converts device platforms and sign-in states between their wire strings and enums, validates
 * web-request and setting ids, and reads and writes the web-settings intents and the web_requests
 * and restore_pending parts of a status body. Check methods return the first unknown field name
 * reported by Unknown, or null when there is none. Try methods build typed values and return false
 * on any bad shape, count or range. ParseWebSettingsIntent reports its failure through the shared
 * LastEnumError field, which it resets on each call.
 */
using System.Text.Json;

namespace TalbeRia.ControlPanel;

public static partial class ProtocolCodec
{
    /// Closed platform values; anything else is out of vocabulary.
    private static DevicePlatform? DevicePlatformWire(string value) => value switch
    {
        "windows" => DevicePlatform.Windows,
        "macos" => DevicePlatform.Macos,
        "android" => DevicePlatform.Android,
        _ => null
    };

    /// <summary>
    /// Any platform other than Windows and Macos is written as "android".
    /// </summary>
    private static string DevicePlatformName(DevicePlatform platform) => platform switch
    {
        DevicePlatform.Windows => "windows",
        DevicePlatform.Macos => "macos",
        _ => "android"
    };

    /// Closed values - an unknown one yields no state.
    private static SignInState? SignInStateWire(string value) => value switch
    {
        "waiting" => SignInState.Waiting,
        "code_wrong" => SignInState.CodeWrong,
        "plan_full" => SignInState.PlanFull,
        "choice" => SignInState.Choice,
        "signed_in" => SignInState.SignedIn,
        "expired" => SignInState.Expired,
        "denied" => SignInState.Denied,
        "failed" => SignInState.Failed,
        _ => null
    };

    /// <summary>
    /// Any state not listed, Failed included, is written as "failed".
    /// </summary>
    private static string SignInStateName(SignInState state) => state switch
    {
        SignInState.Waiting => "waiting",
        SignInState.CodeWrong => "code_wrong",
        SignInState.PlanFull => "plan_full",
        SignInState.Choice => "choice",
        SignInState.SignedIn => "signed_in",
        SignInState.Expired => "expired",
        SignInState.Denied => "denied",
        _ => "failed"
    };

    /// <summary>
    /// The id must be 36 characters: "srq_" plus 32 lowercase hex digits. Uppercase hex, a shorter
    /// tail or a null value fail.
    /// </summary>
    public static bool IsWebRequestId(string? value)
        => value is not null
            && value.Length == 36
            && value.StartsWith("srq_", StringComparison.Ordinal)
            && value[4..].All(c => (c is >= '0' and <= '9') || (c is >= 'a' and <= 'f'));

    /// <summary>
    /// Accepts 1 to 64 characters drawn from lowercase letters, digits, '.', '[', ']' and '_'. For
    /// example "a.b[0]" passes, while "" and "A" fail.
    /// </summary>
    public static bool IsSettingId(string? value)
        => value is { Length: > 0 and <= 64 }
            && value.All(c => c is (>= 'a' and <= 'z') or (>= '0' and <= '9') or
                '.' or '[' or ']' or '_');

    // Unknown fields are rejected per kind, not globally.
    private static string? CheckWebSettingsIntent(JsonElement intent, string kind)
        => kind is "apply_web_request" or "dismiss_web_request"
            ? Unknown(intent, "kind", "id")
            : Unknown(intent, "kind");

    /// <summary>
    /// Field names are checked separately by CheckWebSettingsIntent, so this only builds the
    /// intent. The two restore kinds carry no fields. A request kind whose id is missing or fails
    /// IsWebRequestId yields null.
    /// </summary>
    private static Intent? ParseWebSettingsIntent(JsonElement intent, string kind)
    {
        LastEnumError = null;
        Intent? item = kind switch
        {
            "apply_web_request" => TryString(intent, "id", out var id) && IsWebRequestId(id)
                ? new Intent.ApplyWebRequest(id!)
                : null,
            "dismiss_web_request" => TryString(intent, "id", out var id) && IsWebRequestId(id)
                ? new Intent.DismissWebRequest(id!)
                : null,
            "apply_restore_pending" => new Intent.ApplyRestorePending(),
            "dismiss_restore_pending" => new Intent.DismissRestorePending(),
            _ => null
        };

        // An error already set during the switch is kept. Only a bare failure falls back to
        // Malformed, so a null result always comes with an error.
        if (item is null && LastEnumError is null)
            LastEnumError = Malformed;
        return item;
    }

    /// <summary>
    /// Writes only kind, plus id for the two request intents. A false result means the intent is
    /// none of these four and nothing was written.
    /// </summary>
    private static bool WriteWebSettingsIntent(Utf8JsonWriter writer, Intent intent)
    {
        switch (intent)
        {
            case Intent.ApplyWebRequest apply:
                writer.WriteString("kind", "apply_web_request");
                writer.WriteString("id", apply.Id);
                return true;
            case Intent.DismissWebRequest dismiss:
                writer.WriteString("kind", "dismiss_web_request");
                writer.WriteString("id", dismiss.Id);
                return true;
            case Intent.ApplyRestorePending:
                writer.WriteString("kind", "apply_restore_pending");
                return true;
            case Intent.DismissRestorePending:
                writer.WriteString("kind", "dismiss_restore_pending");
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Only field names are checked here, and the first unknown one is returned. Values of the
    /// wrong type are skipped, so a non-array web_requests or a non-object wait is left for
    /// TryStatusWebSettings to reject.
    /// </summary>
    private static string? CheckStatusWebSettings(JsonElement body)
    {
        if (body.TryGetProperty("web_requests", out var requests) &&
            requests.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in requests.EnumerateArray())
            {
                var unknownItem = Unknown(item, "id", "created_at", "loosenings", "wait");
                if (unknownItem is not null) return unknownItem;
                if (item.ValueKind == JsonValueKind.Object &&
                    item.TryGetProperty("wait", out var wait))
                {
                    var unknownWait = Unknown(wait, "ends_at", "ready_until",
                        "from_web");
                    if (unknownWait is not null) return unknownWait;
                }
            }
        }

        return body.TryGetProperty("restore_pending", out var pending)
            ? Unknown(pending, "loosenings")
            : null;
    }

    /// <summary>
    /// Both outputs start empty, so an absent web_requests or restore_pending means none rather
    /// than a failure. A web_requests array with two or more rows is rejected outright.
    /// </summary>
    private static bool TryStatusWebSettings(
        JsonElement body,
        out IReadOnlyList<WebRequestStatus> requests,
        out RestorePending? pending)
    {
        requests = [];
        pending = null;
        if (body.TryGetProperty("web_requests", out var array))
        {
            if (array.ValueKind != JsonValueKind.Array || array.GetArrayLength() > 1)
                return false;
            var parsed = new List<WebRequestStatus>();
            foreach (var item in array.EnumerateArray())
            {
                var created = string.Empty;
                // created_at is tested for presence before TryTime, so a missing timestamp fails
                // whatever TryTime does with an absent field. Any single bad row fails the whole
                // status.
                if (item.ValueKind != JsonValueKind.Object ||
                    !TryString(item, "id", out var id) || !IsWebRequestId(id) ||
                    !item.TryGetProperty("created_at", out _) ||
                    !TryTime(item, "created_at", ref created) ||
                    !TrySettingIds(item, false, out var ids) ||
                    !TryWebRequestWait(item, out var wait))
                {
                    return false;
                }

                // id is non-null here because IsWebRequestId rejects null.
                parsed.Add(new WebRequestStatus(id!, created, ids!, wait));
            }

            requests = parsed;
        }

        // Unlike a web request, restore_pending must carry a non-empty loosenings list.
        if (body.TryGetProperty("restore_pending", out var restore))
        {
            if (restore.ValueKind != JsonValueKind.Object ||
                !TrySettingIds(restore, true, out var ids))
            {
                return false;
            }

            pending = new RestorePending(ids!);
        }

        return true;
    }

    /// <summary>
    /// An absent wait is valid and leaves wait null. A present wait needs all three fields and
    /// ends_at no later than ready_until. For example, ends_at 900 with ready_until 1000 passes,
    /// but the reverse fails. The assignment runs only after every check succeeds, and its null
    /// test is always true.
    /// </summary>
    private static bool TryWebRequestWait(JsonElement row, out WebRequestWait? wait)
    {
        wait = null;
        if (!row.TryGetProperty("wait", out var rowWait))
            return true;
        return rowWait.ValueKind == JsonValueKind.Object &&
            TryUInt64(rowWait, "ends_at", out var ends) &&
            TryUInt64(rowWait, "ready_until", out var readyUntil) &&
            TryBool(rowWait, "from_web", out var fromWeb) &&
            ends <= readyUntil &&
            (wait = new WebRequestWait(ends, readyUntil, fromWeb)) is not null;
    }

    /// <summary>
    /// A missing list is accepted only when not required, and then gives an empty list. A list must
    /// have at most 64 entries and, when required, at least one. Any non-string or invalid entry
    /// fails the whole list. Duplicate ids are not rejected.
    /// </summary>
    private static bool TrySettingIds(
        JsonElement owner,
        bool required,
        out IReadOnlyList<string>? ids)
    {
        ids = [];
        if (!owner.TryGetProperty("loosenings", out var list))
            return !required;
        if (list.ValueKind != JsonValueKind.Array || list.GetArrayLength() > 64 ||
            (required && list.GetArrayLength() == 0))
        {
            return false;
        }

        var parsed = new List<string>();
        foreach (var item in list.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.String ||
                item.GetString() is not { } id || !IsSettingId(id))
            {
                return false;
            }

            parsed.Add(id);
        }

        ids = parsed;
        return true;
    }

    /// <summary>
    /// An empty web_requests list is omitted entirely, which the reader treats the same as an empty
    /// list.
    /// </summary>
    private static void WriteStatusWebSettings(Utf8JsonWriter writer, ServiceStatus status)
    {
        if (status.WebRequests.Count > 0)
        {
            writer.WritePropertyName("web_requests");
            writer.WriteStartArray();
            foreach (var row in status.WebRequests)
            {
                writer.WriteStartObject();
                writer.WriteString("id", row.Id);
                writer.WriteString("created_at", row.CreatedAt);
                WriteSettingIds(writer, row.Loosenings);
                // The wait object is written only when present, matching the reader's optional
                // wait.
                if (row.Wait is { } wait)
                {
                    writer.WritePropertyName("wait");
                    writer.WriteStartObject();
                    writer.WriteNumber("ends_at", wait.EndsAtMs);
                    writer.WriteNumber("ready_until", wait.ReadyUntilMs);
                    writer.WriteBoolean("from_web", wait.FromWeb);
                    writer.WriteEndObject();
                }

                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        if (status.RestorePending is { } pending)
        {
            writer.WritePropertyName("restore_pending");
            writer.WriteStartObject();
            WriteSettingIds(writer, pending.Loosenings);
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// An empty list writes no loosenings property at all.
    /// </summary>
    private static void WriteSettingIds(Utf8JsonWriter writer,
        IReadOnlyList<string> ids)
    {
        if (ids.Count == 0)
            return;

        writer.WritePropertyName("loosenings");
        writer.WriteStartArray();
        foreach (var id in ids)
            writer.WriteStringValue(id);
        writer.WriteEndArray();
    }
}

public sealed record PickerApp(string Program, string Name);

/// <summary>
/// Paused and LapsesInMs default to false and null when not supplied.
/// </summary>
public sealed record UnlockWait(
    ulong RemainingMs,
    WaitPhase Phase,
    bool Paused = false,
    ulong? LapsesInMs = null)
{
    /// <summary>
    /// Activation requires the Ready phase and no pause. A Ready wait that is paused cannot
    /// activate.
    /// </summary>
    public bool CanActivate => Phase == WaitPhase.Ready && !Paused;
}

public sealed record HoldSpan(
    ulong StartsInMs,
    ulong EndsInMs);
