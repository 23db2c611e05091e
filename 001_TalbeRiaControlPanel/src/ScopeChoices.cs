namespace TalbeRia.ControlPanel;

public sealed record ScopeFlags(
    bool News, bool Shopping, bool Finance, bool Video, bool Forums, bool Gaming, bool SocialMedia)
{
    public static ScopeFlags AllOff { get; } = new(false, false, false, false, false, false, false);

    /// <summary>Every scope on, as locked hours block everything.</summary>
    public static ScopeFlags All { get; } = new(true, true, true, true, true, true, true);

    /// <summary>
    /// Non-empty "overlapping enabled flags" relation: two choices clash only
    /// when they block TOGETHER — an unset choice (no flags) never clashes.
    /// </summary>
    public bool Overlaps(ScopeFlags other) =>
        (News && other.News) || (Shopping && other.Shopping) || (Finance && other.Finance) ||
        (Video && other.Video) || (Forums && other.Forums) || (Gaming && other.Gaming) ||
        (SocialMedia && other.SocialMedia);

    /// <summary>
    /// True exactly for a value equal to AllOff, which never overlaps anything.
    /// </summary>
    public bool IsUnset => !News && !Shopping && !Finance && !Video && !Forums && !Gaming && !SocialMedia;

    /// <summary>
    /// Any ScopeId not named above, including an undefined cast value, writes SocialMedia; the
    /// original record is left unchanged.
    /// </summary>
    public ScopeFlags With(ScopeId scope, bool enabled) => scope switch
    {
        ScopeId.News => this with { News = enabled },
        ScopeId.Shopping => this with { Shopping = enabled },
        ScopeId.Finance => this with { Finance = enabled },
        ScopeId.Video => this with { Video = enabled },
        ScopeId.Forums => this with { Forums = enabled },
        ScopeId.Gaming => this with { Gaming = enabled },
        _ => this with { SocialMedia = enabled },
    };

    /// <summary>
    /// Reads fall back the same way, so an unmatched ScopeId reports SocialMedia.
    /// </summary>
    public bool Has(ScopeId scope) => scope switch
    {
        ScopeId.News => News,
        ScopeId.Shopping => Shopping,
        ScopeId.Finance => Finance,
        ScopeId.Video => Video,
        ScopeId.Forums => Forums,
        ScopeId.Gaming => Gaming,
        _ => SocialMedia,
    };
}

/// <summary>
/// One score block: work <= 1000, leisure <= 1000, idle <= 1000,
/// score <= 1000. Only RANGE is this type's business; any other construction
/// rules ride in the values a caller feeds it.
/// </summary>
public sealed record DistractionScore(ushort Work, ushort Leisure, ushort Idle, ushort Score)
{
    /// <summary>
    /// Each ushort can hold up to 65535, so 1001 fails this check while exactly 1000 passes.
    /// </summary>
    public bool InRange => Work <= 1000 && Leisure <= 1000 && Idle <= 1000 && Score <= 1000;
}
