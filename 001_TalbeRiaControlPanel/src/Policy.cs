namespace TalbeRia.ControlPanel;

/// <summary>Which platforms the rule covers (DANO §4.3). Unset means “not your decision.”</summary>
public sealed record PlatformFlags(
    bool X,
    bool Facebook,
    bool Instagram,
    bool Reddit,
    bool Tiktok,
    bool Youtube,
    bool Linkedin)
{
    public static PlatformFlags None { get; } = new(false, false, false, false, false, false, false);

    /// <summary>Every platform on, as locked hours block everything.</summary>
    public static PlatformFlags All { get; } = new(true, true, true, true, true, true, true);

    /// <summary>
    /// True only when all seven flags are false. Because records compare by value, this matches
    /// equality with None.
    /// </summary>
    public bool IsUnset => !X && !Facebook && !Instagram && !Reddit && !Tiktok && !Youtube && !Linkedin;

    /// <summary>
    /// Any id without its own arm, Linkedin included, falls to the last arm. A new platform
    /// therefore needs an arm here and in Has, or it silently writes and reads Linkedin.
    /// </summary>
    public PlatformFlags With(PlatformId platform, bool enabled) =>
        platform switch
        {
            PlatformId.X => this with { X = enabled },
            PlatformId.Facebook => this with { Facebook = enabled },
            PlatformId.Instagram => this with { Instagram = enabled },
            PlatformId.Reddit => this with { Reddit = enabled },
            PlatformId.Tiktok => this with { Tiktok = enabled },
            PlatformId.Youtube => this with { Youtube = enabled },
            _ => this with { Linkedin = enabled },
        };

    /// <summary>
    /// Must stay in step with With: an id's value is read from the same field that With sets for
    /// it.
    /// </summary>
    public bool Has(PlatformId platform) =>
        platform switch
        {
            PlatformId.X => X,
            PlatformId.Facebook => Facebook,
            PlatformId.Instagram => Instagram,
            PlatformId.Reddit => Reddit,
            PlatformId.Tiktok => Tiktok,
            PlatformId.Youtube => Youtube,
            _ => Linkedin,
        };
}

/// <summary>V1 enforced settings the panel widget exposes (half-baked fields are sealed in <c>nym/frozen/</c>, not shown here).</summary>
public sealed record Enforced
{
    /// <summary>
    /// One shared default instance. Its properties are init-only, so callers build changes with a
    /// with-expression instead of mutating it.
    /// </summary>
    public static Enforced None { get; } = new();

    public PlatformFlags Platforms { get; init; } = PlatformFlags.None;

    /// <summary>
    /// Null means no stamp was set here. IsUnset counts a non-null stamp as configured.
    /// </summary>
    public BlocklistStamp? Blocklist { get; init; }

    /// <summary>
    /// Null means no youth settings. Any non-null value, even one with default fields, makes
    /// IsUnset false.
    /// </summary>
    public EnforcedYouth? Youth { get; init; }

    /// <summary>
    /// Empty rather than null, so IsUnset can read Count with no null check. Any assigned list must
    /// be non-null for the same reason.
    /// </summary>
    public IReadOnlyList<string> About { get; init; } = Array.Empty<string>();

    public bool EarlyIntentGrace { get; init; }

    public string? RetiredSecondLook { get; init; }

    /// <summary>
    /// Empty rather than null for the same reason as About.
    /// </summary>
    public IReadOnlyList<ExcludedApp> ExcludedApps { get; init; } = Array.Empty<ExcludedApp>();

    public ScopeFlags Scopes { get; init; } = ScopeFlags.AllOff;

    /// <summary>
    /// True when there is no enforced intent at all. The shell and tray treat this as their “not
    /// yet configured” banner condition (DANO §9); the runtime owning a default local
    /// <c>local-default-blocklist@1</c> stamp is irrelevant here.
    /// </summary>
    public bool IsUnset =>
        Platforms.IsUnset
        && Blocklist is null
        && Youth is null
        && Scopes.IsUnset
        && About.Count == 0
        && RetiredSecondLook is null
        && !EarlyIntentGrace
        && ExcludedApps.Count == 0;
}

/// <summary>Child Youth Mode enforced form (DANO §4.4 / §5.1).</summary>
/// <remarks>
/// <para>The v1 rule is “who may decide, and what may it decide” — not a sharp age cutoff or
/// maturity measurement.</para>
/// <para>
/// <paramref name="SecondLook"/> and <paramref name="SafeReveal"/> are reserved v1.1 fields:
/// nothing in the shipping runtime reads them (on the wire <c>blur</c> means match only, and a
/// <c>safe_reveal</c> key is ignored by older builds).
/// </para>
/// </remarks>
public sealed record EnforcedYouth(
    string Allowed,
    string Forbidden,
    ushort ThresholdMilli,
    ulong GraceMs,
    PlatformFlags Blocks,
    bool SecondLook = false,
    bool SafeReveal = false);

/// <summary>The tamper-evident core half of the Block List (DANO §4.8): who it is and which version.</summary>
/// <param name="Sha256">64 lowercase hex chars.</param>
/// <param name="Count"><b>Active</b> blocked-domain count. Unit 7 rebinds this from the old
/// all-patterns count after a real catch.</param>
public sealed record BlocklistStamp(string Sha256, ulong Count, ulong FetchedAt);

/// <summary>The three classification <b>trip lines</b> (spec §11.1): per-category <c>grey_confidence</c> values in <c>1..1000</c>.</summary>
/// <remarks>
/// They gate the catch, never the question. Where one sits decides what gets witnessed — that is
/// what acts.
/// </remarks>
public sealed record TripLines(ushort PornographyMilli, ushort EarlyIntentMilli, ushort DistractionMilli)
{
    /// <summary>
    /// The floor: <c>1</c>, the very top of the runtime's band. The panel must never offer zero
    /// or negatives — a trip line <b>at</b> 0 is unreachable (spec §11.1).
    /// </summary>
    public const ushort MinMilli = 1;

    /// <summary>The ceiling: <c>1000</c>. Above this is not a stricter line, it is an off switch.</summary>
    public const ushort MaxMilli = 1000;

    /// <summary>
    /// The repo-documented <b>middle positions</b> — 500 / 500 / 700 — a safe anchor that
    /// deliberately errs inside the middle positions' own descriptive copy (rec. I lets that ship;
    /// spec §11.1).
    /// </summary>
    public static TripLines Defaults { get; } = new(500, 500, 700);
}
