using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text;

namespace TalbeRia.ControlPanel;

/// <summary>A display-safe projection of one persisted TalbeRia action.</summary>
public sealed record ShieldActionView
{
    public long AtMs { get; init; }
    public string When { get; init; } = string.Empty;
    public int? ScorePercent { get; init; }
    public string? Confidence { get; init; }
    public string ScoreBadge { get; init; } = string.Empty;
    public string Shield { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string Note { get; init; } = string.Empty;
    public bool HasNote { get; init; }
    public string TabLabel { get; init; } = "Tab / Window";
    public string? AccountSid { get; init; } = string.Empty;
    public string? AccountName { get; init; } = string.Empty;
    public ActivityAccountKind AccountKind { get; init; } = ActivityAccountKind.Unknown;
    public bool IsYouthAccount => AccountKind == ActivityAccountKind.Youth;
    public string YouthProfile { get; init; } = string.Empty;
    public string WindowsUserName { get; init; } = string.Empty;
}

/// <summary>The bounded, watermarked materializer of persisted shield actions. It is safe to poll on a UI timer.</summary>
public static class ShieldActionFeed
{
    /// <summary>
    /// Parse keeps at most this many rows, the newest by at_ms, after cleared and malformed rows
    /// are dropped.
    /// </summary>
    public const int Cap = 1000;
    public const string FileName = "feed.json";

    /// <summary>Last good snapshot, returned unchanged when the file is missing or temporarily unreadable.</summary>
    private static IReadOnlyList<ShieldActionView> lastGood = Array.Empty<ShieldActionView>();

    public static string DefaultPath() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "TalbeRia", FileName);

    /// <summary>The deliberate optimistic clear: writes <c>{"cleared_through_ms": now_ms, "rows": []}</c>. Callers may also merely present the returned empty snapshot until a real newer row arrives.</summary>
    public static void ClearDefault()
    {
        // IO and access failures are swallowed, so a failed clear leaves both the file and the
        // last snapshot as they were.
        try
        {
            var path = DefaultPath();
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            // This becomes the watermark. Rows with at_ms at or below it are dropped on the next
            // parse, and later rows still show. Cleared at 1000 drops a row at 1000 and keeps one
            // at 1001.
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            File.WriteAllText(path,
                "{\"cleared_through_ms\":" + now.ToString(CultureInfo.InvariantCulture)
                + ",\"rows\":[]}");
            // The snapshot is reset only after the write succeeds, so a failed write keeps showing
            // the previous list.
            lastGood = Array.Empty<ShieldActionView>();
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    public static IReadOnlyList<ShieldActionView> LoadDefault()
    {
        try
        {
            var path = DefaultPath();
            // A missing file keeps the previous snapshot instead of going empty; only a successful
            // clear empties it.
            if (!File.Exists(path))
            {
                return lastGood;
            }
            // Sharing write and delete lets the writer rewrite or replace the file during the
            // read. A conflicting lock surfaces as IOException and returns the last snapshot.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete);
            using var reader = new StreamReader(stream);
            // Parse returns empty instead of throwing on bad JSON, so an unparsable file replaces
            // the snapshot with an empty list.
            lastGood = Parse(reader.ReadToEnd());
            return lastGood;
        }
        catch (IOException) { return lastGood; }
        catch (UnauthorizedAccessException) { return lastGood; }
    }

    /// <summary>Local system time; ties in <c>at_ms</c> accept delivery (file) order.</summary>
    public static IReadOnlyList<ShieldActionView> Parse(string json)
        => Parse(json, TimeZoneInfo.Local, CultureInfo.CurrentCulture);

    public static IReadOnlyList<ShieldActionView> Parse(string json, TimeZoneInfo zone, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(json);
        ArgumentNullException.ThrowIfNull(zone);
        ArgumentNullException.ThrowIfNull(culture);

        // Blank or whitespace-only input yields no actions and no JSON error.
        if (json.Trim().Length == 0) return Array.Empty<ShieldActionView>();

        try
        {
            using var document = JsonDocument.Parse(json);
            // Anything that is not an object (an array, a scalar) yields no actions.
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                return Array.Empty<ShieldActionView>();
            // A malformed watermark drops every row, not only rows near it.
            if (!TryWatermark(document.RootElement, out var watermark))
                return Array.Empty<ShieldActionView>();
            if (!document.RootElement.TryGetProperty("rows", out var rows) || rows.ValueKind != JsonValueKind.Array)
                return Array.Empty<ShieldActionView>();

            // Rows at or below the watermark are dropped by TryRow.
            var delivered = new List<(long AtMs, ShieldActionView View)>();
            foreach (var item in rows.EnumerateArray())
            {
                // Each row is judged alone, so one bad row never drops the others.
                if (TryRow(item, watermark, zone, culture, out var atMs, out var view))
                    delivered.Add((atMs, view));
            }

            // Newest first by at_ms, capped at 1000; a stably descending sort by timestamp alone keeps
            // equal keys in their original (delivery) order.
            return delivered
                .OrderByDescending(item => item.AtMs)
                .Take(Cap)
                .Select(item => item.View)
                .ToList();
        }
        catch (JsonException)
        {
            return Array.Empty<ShieldActionView>();
        }
    }

    public static ShieldActionView? FromActivity(ActivityRow row, TimeZoneInfo zone, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(row);
        ArgumentNullException.ThrowIfNull(zone);
        ArgumentNullException.ThrowIfNull(culture);

        // An at_ms beyond the long range, or one the local clock cannot render, is dropped exactly like an
        // unknown tag.
        if (row.AtMs > long.MaxValue || TagName(row.Tag) is not { } shield)
            return null;
        string when;
        try
        {
            // FromUnixTimeMilliseconds rejects instants past year 9999, and that rejection
            // surfaces here.
            when = FormatWhen((long)row.AtMs, zone, culture);
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }

        // A score outside 0..100 is shown as no score, not clamped.
        int? percent = row.ScorePercent is { } rounded && rounded is >= 0 and <= 100 ? row.ScorePercent : null;
        // A whitespace-only note trims to empty, so HasNote is false.
        var note = row.Note?.Trim() ?? string.Empty;
        return new ShieldActionView
        {
            AtMs = (long)row.AtMs,
            When = when,
            ScorePercent = percent,
            Confidence = row.Confidence,
            ScoreBadge = ScoreBadge(percent),
            Shield = shield,
            // Missing or blank renders its explicit safe title.
            Title = string.IsNullOrWhiteSpace(row.Title) ? "Unknown Window" : row.Title,
            Note = note,
            HasNote = note.Length > 0,
            TabLabel = "Tab / Window",
            AccountSid = row.AccountSid,
        };
    }

    /// <summary>
    /// An unscored row whose trimmed note is exactly one of these codes shows no note. Matching is
    /// ordinal and case-sensitive.
    /// </summary>
    private static readonly string[] CodesBeforeRules = { "self-defense", "cool-off", "pornography" };

    /// <summary>Watermark field: absent or null defaults to zero; negative, non-integral, or out-of-range fails the whole materialization closed.</summary>
    private static bool TryWatermark(JsonElement root, out long watermark)
    {
        watermark = 0;
        if (!root.TryGetProperty("cleared_through_ms", out var element))
            return true;
        if (element.ValueKind == JsonValueKind.Null)
            return true;
        // 1.5, -3 and 1e30 all fail. An absent or null watermark is zero, which still drops rows
        // with at_ms at or below zero.
        return element.ValueKind == JsonValueKind.Number
            && element.TryGetInt64(out watermark)
            && watermark >= 0;   // also rejects non-integral and out-of-range values TryGetInt64 refuses
    }

    /// <summary>A non-object row, unknown shield tag, missing/invalid at_ms, non-string title, and at_ms at or below the watermark each drop a row independently.</summary>
    private static bool TryRow(
        JsonElement item, long watermark, TimeZoneInfo zone, CultureInfo culture,
        out long atMs, out ShieldActionView view)
    {
        atMs = 0; view = new ShieldActionView();
        if (item.ValueKind != JsonValueKind.Object)
        {
            return false;
        }
        // A non-integral or out-of-range at_ms fails TryGetInt64 and drops the row. at_ms must be
        // strictly above the watermark.
        if (!item.TryGetProperty("at_ms", out var atMsElement)
            || atMsElement.ValueKind != JsonValueKind.Number || !atMsElement.TryGetInt64(out atMs)
            || atMs <= watermark)
        {
            return false;
        }
        // ShieldName maps hidden_screen to null, so rows with that tag are dropped here.
        if (!item.TryGetProperty("shield", out var shieldElement)
            || shieldElement.ValueKind != JsonValueKind.String
            || shieldElement.GetString() is not { } shield || ShieldName(shield) is null)
        {
            return false;
        }
        var title = string.Empty;
        // An absent title becomes empty and later shows as "Unknown Window". A present non-string
        // title, JSON null included, drops the row.
        if (item.TryGetProperty("title", out var titleElement))
        {
            if (titleElement.ValueKind != JsonValueKind.String) return false;
            title = titleElement.GetString() ?? string.Empty;
        }
        var percent = ReadPercent(item);
        var note = ReadNote(item);

        // The cast cannot lose the value, because atMs is above a non-negative watermark.
        var mapped = FromOldFile((ulong)atMs, shield, title, percent, note);
        if (FromActivity(mapped, zone, culture) is not { } shieldView)
            return false;
        view = shieldView;
        return true;
    }

    /// <summary>Adapts a file row: a scored row is sure and an unscored one is a local rule; an unscored reserved
    /// code or blank text carries no note, any other text stays a note.</summary>
    private static ActivityRow FromOldFile(
        ulong atMs, string shield, string title, int? percent, string note)
    {
        // Only unscored rows are matched against the codes, so a scored row keeps any note text.
        var recognizedCode = percent is null
            && CodesBeforeRules.Contains(note, StringComparer.Ordinal);
        return new ActivityRow(
            atMs,
            shield,
            title,
            percent,
            recognizedCode || note.Length == 0 ? null : note,
            string.Empty,
            shield,
            percent is null ? "local_rule" : "sure");
    }

    private static string? ShieldName(string wire) => wire == "hidden_screen" ? null : TagName(wire);

    private static string? TagName(string wire) => wire switch
    {
        "pornography" => "Pornography",
        "early_intent" => "Early Intent",
        "distraction" => "Distraction",
        "youth" => "Youth",
        "cool_off" => "Cool Off",
        "local_guard" => "Local Guard",
        "hidden_screen" => "Hidden screen",
        _ => null,
    };

    /// <summary>Validated score_percent: absent, null, non-number, non-finite, or a score outside the inclusive 0...100 range yields no score.</summary>
    private static int? ReadPercent(JsonElement item)
    {
        if (!item.TryGetProperty("score_percent", out var element)
            || element.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
        {
            return null;
        }

        if (element.ValueKind != JsonValueKind.Number || !element.TryGetDouble(out var value))
        {
            return null;
        }
        if (!double.IsFinite(value) || value < 0 || value > 100)
        {
            return null;
        }
        // Rounds half away from zero: 99.5 gives 100 and 0.4 gives 0. The range check above keeps
        // the result within 0..100.
        var rounded = (int)Math.Round(value, MidpointRounding.AwayFromZero);
        return rounded is >= 0 and <= 100 ? rounded : null;
    }

    /// <summary>
    /// Digits are invariant regardless of culture, as in "Score 87%". No score gives "Local Rule".
    /// </summary>
    private static string ScoreBadge(int? percent)
        => percent is { } value ? "Score " + value.ToString(CultureInfo.InvariantCulture) + "%" : "Local Rule";

    private static string ReadNote(JsonElement item)
    {
        if (!item.TryGetProperty("note", out var element) || element.ValueKind != JsonValueKind.String)
        {
            return string.Empty;
        }
        return element.GetString()?.Trim() ?? string.Empty;
    }

    /// <summary>Culture-aware month and day plus short time (e.g. &quot;May 15, 12:35 AM&quot;) in the given time zone.</summary>
    public static string FormatWhen(long unixMilliseconds, TimeZoneInfo zone, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(zone);
        ArgumentNullException.ThrowIfNull(culture);
        var converted = TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(unixMilliseconds), zone);
        var date = converted.ToString("MMM d", culture);
        var time = converted.ToString("t", culture);
        return date + ", " + time;
    }
}
