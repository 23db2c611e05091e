using System.Globalization;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Text handling for the Activity page: what its rows show, and how its
/// find matches them. One place the two agree, because the search derives
/// its words from the same lines the page shows — a word that reads the
/// same on screen must match by the same rule.
/// </summary>
public static class ActivityText
{
    /// <summary>The longest query a caption echoes before it is cut — a mistyped
    /// paste must not stretch the page caption across the screen.</summary>
    public const int QueryEcho = 40;

    /// <summary>
    /// The comparison form of a line: compatibility-folded (ﬁ→fi, ²→2),
    /// combining marks removed (ä→a), upper-cased, every whitespace run
    /// collapsed to one space, and trimmed. A match is an ordinal substring
    /// test on this form.
    /// </summary>
    public static string Fold(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        return FoldCore(text, null);
    }

    /// <summary>The folded query split into the words a find matches.</summary>
    public static string[] Words(string query)
    {
        ArgumentNullException.ThrowIfNull(query);
        var folded = Fold(query);
        // Split on an empty string would yield one empty word. An empty or all-whitespace query
        // gives no words instead.
        return folded.Length == 0 ? [] : folded.Split(' ');
    }

    /// <summary>
    /// Where each word occurs in <paramref name="shown"/>, as spans of the exact
    /// text on screen — what a UI layer paints to show why a row matched.
    /// Folded in the same space a find is matched in: a plain substring search
    /// on the original text would miss a match the folding still found —
    /// "cafe" does not occur in a line that shows "café". Spans are
    /// non-overlapping; <paramref name="words"/> are already folded and split.
    /// A combining mark after a matched letter is drawn with the letter it
    /// changed.
    /// </summary>
    public static IReadOnlyList<(int At, int Length)> Marks(
        string shown, IReadOnlyList<string> words)
    {
        ArgumentNullException.ThrowIfNull(shown);
        ArgumentNullException.ThrowIfNull(words);
        if (words.Count == 0 || shown.Length == 0)
        {
            return [];
        }

        // map[i] is the index in shown that folded character i came from.
        var map = new List<int>(shown.Length);
        var folded = FoldCore(shown, map);
        var hits = new List<(int At, int End)>();
        foreach (var word in words)
        {
            // An empty word would match at every position without advancing the search, so the
            // loop below would never end.
            if (word.Length == 0)
            {
                continue;
            }

            var found = folded.IndexOf(word, StringComparison.Ordinal);
            while (found >= 0)
            {
                // The span runs from the source of the first folded character to one past the
                // source of the last. For "café" against "CAFE", map is [0,1,2,3], so the span is
                // 0 to 4.
                var start = map[found];
                var end = map[found + word.Length - 1] + 1;
                // For example, "cafe" followed by U+0301 folds to "CAFE" with map [0,1,2,3]. The
                // dropped mark at index 4 widens the span end to 5.
                while (end < shown.Length && FoldsToNothing(shown[end]))
                {
                    end++;
                }

                hits.Add((start, end));
                // The search resumes past the match, so one word's hits never overlap; overlaps
                // only come from different words.
                found = folded.IndexOf(word, found + word.Length, StringComparison.Ordinal);
            }
        }

        // Overlapping spans would paint a letter twice or half-decorate one.
        hits.Sort();
        // Hits are sorted by start and then end. A hit starting at or before the current span's
        // end merges into it, so touching spans also join: (0,4) and (4,6) become (0,6).
        var spans = new List<(int At, int Length)>();
        foreach (var (at, end) in hits)
        {
            if (spans.Count > 0 && at <= spans[^1].At + spans[^1].Length)
            {
                var last = spans[^1];
                spans[^1] = (last.At, Math.Max(last.At + last.Length, end) - last.At);
            }
            else
            {
                spans.Add((at, end - at));
            }
        }

        return spans;
    }

    /// <summary>
    /// A query as the page shows it back: trimmed, and cut at
    /// <see cref="QueryEcho"/> with an ellipsis so a long paste cannot push
    /// the empty-state hint off the page.
    /// </summary>
    public static string Echo(string query)
    {
        ArgumentNullException.ThrowIfNull(query);
        var trimmed = query.Trim();
        // A query over 40 characters is cut to 40, its trailing spaces are trimmed, and "…" is
        // added.
        return trimmed.Length <= QueryEcho ? trimmed : trimmed[..QueryEcho].TrimEnd() + "…";
    }

    /// <summary>
    /// Whether a character is a combining mark — what the fold drops without
    /// writing anything down.
    /// </summary>
    private static bool FoldsToNothing(char c)
        => char.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark;

    /// <summary>
    /// Folds <paramref name="text"/>, optionally keeping a map. When present,
    /// the folded text's length equals <c>map.Count</c> and character <c>i</c>
    /// of the folded text came from <c>text[map[i]]</c>. Characters written by
    /// one compatibility expansion share the source index.
    /// </summary>
    private static string FoldCore(string text, List<int>? map)
    {
        var output = new System.Text.StringBuilder(text.Length);
        // This is the source index of the first whitespace in a pending run, or -1. It is set only
        // once output has text, so leading whitespace is dropped. It is written only before the
        // next kept character, so trailing whitespace is dropped.
        int pendingSpace = -1;
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (char.IsWhiteSpace(c))
            {
                if (output.Length > 0 && pendingSpace < 0)
                {
                    pendingSpace = i;
                }

                continue;
            }

            // ASCII skips normalization; subtracting 32 upper-cases 'a'..'z' ('a' 97 to 'A' 65).
            if (c < 128)
            {
                Flush(output, map, ref pendingSpace);
                output.Append(c is >= 'a' and <= 'z' ? (char)(c - 32) : c);
                map?.Add(i);
            }
            else if (char.IsSurrogate(c))
            {
                // Half a pair: FormKD over the lone unit throws, so each code
                // unit is kept as it is.
                Flush(output, map, ref pendingSpace);
                output.Append(c);
                map?.Add(i);
            }
            else if (c is >= '\u2010' and <= '\u2015')
            {
                // All six dashes and hyphen-likes fold to a plain hyphen, so a
                // plain-hyphen find meets them.
                Flush(output, map, ref pendingSpace);
                output.Append('-');
                map?.Add(i);
            }
            else
            {
                // One character at a time: FormKD over the whole remainder would
                // re-scan every later character for each one.
                var decomposed = c.ToString().Normalize(System.Text.NormalizationForm.FormKD);
                foreach (var part in decomposed)
                {
                    if (FoldsToNothing(part))
                    {
                        continue;
                    }

                    if (char.IsWhiteSpace(part))
                    {
                        // Whitespace produced by a decomposition joins the pending run like typed
                        // whitespace.
                        if (output.Length > 0 && pendingSpace < 0)
                        {
                            pendingSpace = i;
                        }
                    }
                    else
                    {
                        Flush(output, map, ref pendingSpace);
                        // Dashes produced by a decomposition fold to a hyphen just like typed
                        // ones.
                        output.Append(part is >= '\u2010' and <= '\u2015' ? '-' : char.ToUpperInvariant(part));
                        map?.Add(i);
                    }
                }
            }
        }

        return output.ToString();
    }

    /// <summary>
    /// Writes the space that separated the characters just folded. Nothing is
    /// written at the end of a line, so a trailing space never decides a match
    /// and never pads a painted span.
    /// </summary>
    private static void Flush(System.Text.StringBuilder builder, List<int>? map, ref int pendingSpace)
    {
        if (pendingSpace < 0)
        {
            return;
        }

        builder.Append(' ');
        // The single space maps to the first whitespace of its run.
        map?.Add(pendingSpace);
        pendingSpace = -1;
    }
}
