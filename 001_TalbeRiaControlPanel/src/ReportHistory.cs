using System.Globalization;
using System.IO;
using System.Text.Json;

namespace TalbeRia.ControlPanel;

/// <summary>One submitted report as this machine remembers it: its code and the <b>shield</b> it was
/// filed under. <b>Date</b> is the local calendar day, <c>yyyy-MM-dd</c>.</summary>
public sealed record ReportHistoryEntry(string Code, string Shield, string Date);

/// <summary>The memory of what this machine has sent, newest first, bounded by <see cref="Cap"/>.
///
/// <para>A missing or damaged file is <b>never</b> an error – it is the empty list.</para></summary>
public sealed class ReportHistory
{
    /// <summary>The most codes this list will remember, so that it has a bound.</summary>
    public const int Cap = 100;

    /// <summary>The name it is kept under, in <c>%LOCALAPPDATA%\TalbeRia</c>.</summary>
    public const string FileName = "reports.json";

    private readonly string _path;
    /// <summary>
    /// Serialises each read-then-write within this instance only; other instances or processes
    /// sharing the file are not covered.
    /// </summary>
    private readonly object _gate = new();

    public ReportHistory(string path) { _path = path ?? throw new ArgumentNullException(nameof(path)); }

    /// <summary>The real one: <c>%LOCALAPPDATA%\TalbeRia\reports.json</c>.</summary>
    public static ReportHistory Default() => new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TalbeRia", FileName));

    /// <summary>The remembered reports, newest first. A missing, empty, or damaged file is the empty list.</summary>
    public IReadOnlyList<ReportHistoryEntry> Load()
    {
        lock (_gate) return Read();
    }

    /// <summary>Remembers one report at the top of the list. A code already on the list is taken off
    /// first, and the oldest entries beyond <see cref="Cap"/> are dropped. <b>False</b> only when the
    /// file could not be written.</summary>
    public bool Add(string code, ReportShield shield, DateTimeOffset when)
    {
        // A blank code throws rather than returning false, since false is kept for a failed write.
        ArgumentException.ThrowIfNullOrWhiteSpace(code);
        // Formatted with the invariant culture so the stored day is always yyyy-MM-dd, whatever
        // the user's culture.
        var entry = new ReportHistoryEntry(code, ReportShields.ShortName(shield),
            when.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        lock (_gate)
        {
            // Dropping the same code first keeps it once, at the top: [B, A, C] plus A gives [A,
            // B, C].
            var entries = new List<ReportHistoryEntry>(Read().Where(e => e.Code != code).Prepend(entry));
            // Trims from the tail, which holds the oldest: 101 entries lose the one at index 100.
            if (entries.Count > Cap) entries.RemoveRange(Cap, entries.Count - Cap);
            return Write(entries);
        }
    }

    /// <summary>Read leniently: a row with no <c>code</c>, <c>shield</c>, or <c>date</c> the reader
    /// understands is skipped – not the whole list.</summary>
    private List<ReportHistoryEntry> Read()
    {
        // Only I/O, access and JSON faults read as empty; any other exception still propagates.
        try
        {
            if (!File.Exists(_path)) return [];
            using var document = JsonDocument.Parse(File.ReadAllText(_path));
            if (document.RootElement.ValueKind != JsonValueKind.Object
                || !document.RootElement.TryGetProperty("reports", out var reports)
                || reports.ValueKind != JsonValueKind.Array) return [];
            var reported = new List<ReportHistoryEntry>();
            foreach (var row in reports.EnumerateArray())
            {
                if (row.ValueKind != JsonValueKind.Object) continue;
                var code = Text(row, "code");
                var shield = Text(row, "shield");
                var date = Text(row, "date");
                // The code must be non-empty, but an empty shield or date string is still kept.
                if (code is not { Length: > 0 } || shield is null || date is null) continue;
                reported.Add(new ReportHistoryEntry(code, shield, date));
            }
            return reported;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        { return []; }
    }

    /// <summary>A property as its text – <c>null</c> for a missing value, or one that is not text.</summary>
    private static string? Text(JsonElement row, string name) =>
        row.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    /// <summary>Atomic: written beside the file and moved over it, so a crash mid-write leaves the previous
    /// list whole rather than a half-written one that reads as empty.</summary>
    private bool Write(List<ReportHistoryEntry> entries)
    {
        try
        {
            var directory = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            using var buffer = new MemoryStream();
            // The writer must be disposed, and so flushed, before the buffer is copied, or the
            // bytes would be incomplete.
            using (var writer = new Utf8JsonWriter(buffer))
            {
                writer.WriteStartObject();
                writer.WriteStartArray("reports");
                foreach (var entry in entries)
                {
                    writer.WriteStartObject();
                    writer.WriteString("code", entry.Code);
                    writer.WriteString("shield", entry.Shield);
                    writer.WriteString("date", entry.Date);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            // The temporary file sits in the same folder, so the move replaces the list in one
            // step; a leftover one is overwritten next time.
            var temporary = _path + ".tmp";
            File.WriteAllBytes(temporary, buffer.ToArray());
            File.Move(temporary, _path, overwrite: true);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return false; }
    }
}
