using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace TalbeRia.ControlPanel
{
    /// <summary>What a child may and may not do, as two pieces of wording.</summary>
    public sealed partial record YouthWording(string Allowed, string Forbidden)
    {
        public const int MaxLength = 400;

        /// <summary>A screen name is short by nature.</summary>
        public const int MaxName = 40;

        /// <summary>For a setting or a preset being written.</summary>
        public static string Clean(string text) => Line(text, MaxLength, braces: true);

        /// <summary>For a screen name.</summary>
        public static string CleanName(string text) => Line(text, MaxName, braces: false);

        private static string Line(string text, int max, bool braces)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;

            // A control character becomes a space, and so do braces where asked.
            var clean = new string(text
                .Select(c => char.IsControl(c) || (braces && c is '{' or '}') ? ' ' : c)
                .ToArray());
            // Control characters are turned into spaces first, so a tab beside a space collapses
            // into a single space here.
            var line = Spaces().Replace(clean, " ").Trim();

            // The cut can land on a space, so the trim can leave a line shorter than max.
            return line.Length <= max ? line : line[..max].TrimEnd();
        }

        /// <summary>Both halves, each cleaned on its own.</summary>
        public YouthWording Cleaned() => new(Clean(Allowed), Clean(Forbidden));

        [GeneratedRegex(@"\s+")]
        private static partial Regex Spaces();

        public static YouthWording Empty { get; } = new(string.Empty, string.Empty);
    }

    /// <summary>
    /// A ready wording of what is allowed for an age range. The key is a stable
    /// identifier for it, not for what it contains.
    /// </summary>
    public sealed record YouthPreset(string Key, string Label, string Allowed)
    {
        /// <summary>
        /// Each key is the lowest age in its label. It stays the same when the wording changes.
        /// </summary>
        public static IReadOnlyList<YouthPreset> All { get; } =
        [
            new YouthPreset("6", "Ages 6 to 9",
                "Schoolwork in Google Classroom, Canvas, Schoology or the school's class pages, reading and phonics practice, picture books and read-aloud stories, spelling practice, counting and simple math practice, learning games for school subjects, assigned lesson videos, drawing and coloring, typing practice"),
            new YouthPreset("10", "Ages 10 to 13",
                "Schoolwork in Google Classroom, Canvas, Schoology or the school's class pages, assigned readings and lesson videos, research and reference articles for a school project, writing reports and slides, math and science practice, learning games for school subjects, coding lessons, typing practice"),
            new YouthPreset("14", "Ages 14 to 17",
                "Schoolwork in Google Classroom, Canvas, Schoology or the school's class pages, assigned readings and lesson videos, research and reference articles for a class topic, essays, papers and slides, math and science practice, coding lessons, language learning, college and career planning, school email"),
        ];
    }

    /// <summary>One run of connected text, unchanged, changed, or taken away.</summary>
    public sealed record DiffPart(DiffKind Kind, string Text, bool Tight);

    /// <summary>
    /// What changed between the last wording a parent approved and a new one.
    /// </summary>
    public sealed partial class YouthDiff
    {
        private YouthDiff(IReadOnlyList<DiffPart> parts) => Parts = parts;

        public IReadOnlyList<DiffPart> Parts { get; }

        /// <summary>No parts: nothing to show.</summary>
        public static YouthDiff Empty { get; } = new([]);

        public bool Changed => Parts.Any(part => part.Kind != DiffKind.Same);

        /// <summary>A key that is the same for the same change.</summary>
        public string Signature => string.Join('\x1f', Parts.Select(part => $"{part.Kind}:{part.Text}"));

        /// <summary>
        /// A space goes between parts unless the later part starts with punctuation. Spaces inside
        /// a part are already there.
        /// </summary>
        public override string ToString() => string.Concat(Parts.Select((part, i) =>
            (i > 0 && !part.Tight ? " " : string.Empty) + part.Text));

        public static YouthDiff Compute(string before, string after)
        {
            // Empty texts are allowed. Two empty texts give no parts, and Changed is then false.
            ArgumentNullException.ThrowIfNull(before);
            ArgumentNullException.ThrowIfNull(after);

            var left = Tokens(before);
            var right = Tokens(after);

            // The longest shared run, built from the end of each so it can be read forwards.
            var length = new int[left.Length + 1, right.Length + 1];
            // Rows and columns run backwards because each cell reads the ones at i + 1 and j + 1.
            // The extra last row and column stay zero.
            for (var i = left.Length - 1; i >= 0; i--)
            {
                for (var j = right.Length - 1; j >= 0; j--)
                {
                    // Cell [i, j] holds the length of the longest shared run of left from i and
                    // right from j. For "a b c" against "a c", [0, 0] is 2.
                    length[i, j] = left[i] == right[j] ? length[i + 1, j + 1] + 1 : Math.Max(length[i + 1, j], length[i, j + 1]);
                }
            }

            var parts = new List<DiffPart>();
            int a = 0, b = 0;

            while (a < left.Length && b < right.Length)
            {
                if (left[a] == right[b])
                {
                    Push(parts, DiffKind.Same, left[a]);
                    a++;
                    b++;
                }
                else if (length[a + 1, b] >= length[a, b + 1])
                {
                    // On a tie the removal is taken first, so a replaced word shows the old word
                    // before the new one.
                    Push(parts, DiffKind.Removed, left[a++]);
                }
                else
                {
                    Push(parts, DiffKind.Added, right[b++]);
                }
            }

            while (a < left.Length) Push(parts, DiffKind.Removed, left[a++]);
            while (b < right.Length) Push(parts, DiffKind.Added, right[b++]);

            return new YouthDiff(parts);
        }

        private static string[] Tokens(string text) => Token().Matches(text).Select(match => match.Value).ToArray();

        /// <summary>
        /// Keep this set the same as the marks in the Token pattern.
        /// </summary>
        private static bool IsPunctuation(string token) => token.Length == 1 && ",.;:!?".Contains(token[0], StringComparison.Ordinal);

        private static void Push(List<DiffPart> parts, DiffKind kind, string word)
        {
            // Punctuation sits against the word it follows.
            var tight = IsPunctuation(word);

            if (parts.Count > 0 && parts[^1].Kind == kind)
            {
                var last = parts[^1];
                // A run keeps the Tight flag of its first token. Punctuation inside the run joins
                // its word with no space.
                parts[^1] = last with { Text = last.Text + (tight ? string.Empty : " ") + word };
                return;
            }

            parts.Add(new DiffPart(kind, word, tight));
        }

        /// <summary>
        /// A word is any run without whitespace or these six marks, so "don't" stays whole and
        /// "e.g." splits into four tokens.
        /// </summary>
        [GeneratedRegex(@"[^\s,.;:!?]+|[,.;:!?]")]
        private static partial Regex Token();
    }

    /// <summary>
    /// One entry in the panel's exclusion list, recognized on Windows by its
    /// path and certificate thumbprint, on a Mac by its bundle id and team id,
    /// on Android by its package id and certificate.
    /// </summary>
    public sealed record ExcludedApp(string Kind, string Name)
    {
        public string Path { get; init; }
        public string Signer { get; init; }
        public string Thumbprint { get; init; }
        public string BundleId { get; init; }
        public string TeamId { get; init; }
        public string Package { get; init; }
        public string CertSha256 { get; init; }

        public ExcludedStanding? Standing { get; init; }

        public PlatformId? Platform { get; init; }

        /// <summary>
        /// Whether this entry is the same app as another, on the signature this
        /// entry's own kind checks.
        /// </summary>
        public bool IsSameApp(ExcludedApp other)
        {
            // The kind must match exactly and in case, so "Windows" never matches anything.
            // Neither does a kind the switch does not list.
            if (!string.Equals(Kind, other.Kind, StringComparison.Ordinal)) return false;

            return Kind switch
            {
                "windows" => SamePath(Path, other.Path) && Thumbprint?.Equals(other.Thumbprint, StringComparison.OrdinalIgnoreCase) == true,
                "mac" => string.Equals(BundleId, other.BundleId, StringComparison.OrdinalIgnoreCase) && string.Equals(TeamId, other.TeamId, StringComparison.OrdinalIgnoreCase),
                "android" => string.Equals(Package, other.Package, StringComparison.Ordinal) && string.Equals(CertSha256, other.CertSha256, StringComparison.OrdinalIgnoreCase),
                _ => false,
            };
        }

        /// <summary>Whether this Windows entry is the process at a given path.</summary>
        public bool HasPath(string? path) => string.Equals(Kind, "windows", StringComparison.Ordinal) && SamePath(Path, path);

        /// <summary>
        /// A blank path on this side never matches, even another blank one.
        /// </summary>
        private static bool SamePath(string? left, string? right) =>
            !string.IsNullOrWhiteSpace(left) && right is not null &&
            Normalize(left) == Normalize(right);

        internal static string Normalize(string path)
        {
            var trimmed = path.Trim();
            // Dropping the long-path prefix makes @"\\?\C:\App\a.exe" and "c:/app/a.exe" both
            // become "c:\app\a.exe".
            if (trimmed.StartsWith(@"\\?\", StringComparison.Ordinal))
                trimmed = trimmed[4..];
            // A forward slash and a backslash count as the same separator.
            return trimmed.Replace('/', '\\').ToLowerInvariant();
        }
    }
}
