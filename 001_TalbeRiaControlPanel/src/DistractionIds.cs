namespace TalbeRia.ControlPanel;

/// <summary>
/// The automation ids the Distraction help page and its guided paragraph
/// share, one place instead of scattered string literals.
///
/// Two surfaces use them: the Help sheet's own page, which has no prefix, and
/// the setup wizard's guided paragraph, which prefixes every id
/// (see <see cref="Setup"/>).
/// </summary>
public sealed record DistractionIds
{
    /// <summary>
    /// The page as the Help sheet sees it: no prefix.
    /// </summary>
    public static DistractionIds Page { get; } = new(string.Empty, "about");

    /// <summary>
    /// The page as the setup wizard's guided paragraph sees it. Prefixed so
    /// the paragraph's ids stay distinct from the Help sheet's.
    /// </summary>
    public static DistractionIds Setup { get; } = new("wz-", "wz-about");

    /// <summary>
    /// Added to the front of every id except About, so one key gives both surfaces' ids, for
    /// example Switch("news") is "cat-news" on Page and "wz-cat-news" in Setup. No unprefixed id
    /// starts with "wz-", so the two surfaces' ids never collide.
    /// </summary>
    private readonly string _prefix;

    /// <summary>
    /// Private, so Page and Setup are the only instances. About is passed whole rather than built
    /// from the prefix. Both instances keep it equal to prefix + "about", and a new instance has to
    /// keep that match by hand.
    /// </summary>
    private DistractionIds(string prefix, string about) => (_prefix, About) = (prefix, about);

    /// <summary>The first line.</summary>
    public string About { get; }

    /// <summary>The card, checkbox and button as one group.</summary>
    public string Card => _prefix + "card-di";

    /// <summary>The description.</summary>
    public string Description => _prefix + "di-desc";

    /// <summary>The whole way (source &gt; sink &gt; purpose).</summary>
    public string Way => _prefix + "di-way";

    /// <summary>One of the way's words, by its key.</summary>
    public string Segment(string key) => _prefix + "di-way-" + key;

    /// <summary>The way as written.</summary>
    public string WayLine => _prefix + "di-way-line";

    /// <summary>The tag shown while a category is held.</summary>
    public string HeldTag => _prefix + "di-held-tag";

    /// <summary>The held line under the card.</summary>
    public string HeldLine => _prefix + "di-held";

    /// <summary>The lock glyph.</summary>
    public string Badge => _prefix + "di-lock";

    /// <summary>The note under the filter section.</summary>
    public string PendingNote => _prefix + "cat-note";

    /// <summary>The card holding the held categories.</summary>
    public string CategoriesHeld => _prefix + "cat-held";

    /// <summary>The card the open checkboxes sit in.</summary>
    public string CategoriesOpen => _prefix + "cat-open";

    /// <summary>The summary line of a categories card.</summary>
    public string CategoriesSummary => _prefix + "cat-summary";

    /// <summary>The count the summary leads with.</summary>
    public string CategoriesCount => _prefix + "cat-count";

    /// <summary>The badge of the held card's summary.</summary>
    public string CategoriesBadge => _prefix + "cat-badge";

    /// <summary>The grid of checkboxes under the open card's summary.</summary>
    public string CategoriesGrid => _prefix + "cat-grid";

    /// <summary>One category's own checkbox, by its scope key.</summary>
    public string Switch(string key) => _prefix + "cat-" + key;

    /// <summary>The held tag of one category, by its scope key.</summary>
    public string HeldTagOf(string key) => _prefix + "cat-" + key + "-held";
}
