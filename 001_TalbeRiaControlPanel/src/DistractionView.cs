using System;
using System.Linq;

namespace TalbeRia.ControlPanel;

using static CustomerCopy;

/// <summary>
/// What the Distraction Shield group draws: the common toggle, the way picker, and a category row for each kind
/// of site the category way would close. Pure data, so the reasons it gives are tested without the operating
/// system and the screen only draws them.
/// </summary>
public sealed record DistractionView
{
    // Each kind of site the category way closes, with its key and a sample line.
    private static readonly (ScopeId Scope, string Name, string Sample)[] CategoryList =
    [
        (ScopeId.News, "news", "Headlines and live coverage, like CNN and BBC News."),
        (ScopeId.Shopping, "shopping", "Stores, deals and carts, like Amazon and eBay."),
        (ScopeId.Finance, "finance", "Markets, trading and crypto. Banking and bills stay open."),
        (ScopeId.Video, "video", "Streaming and video feeds, like YouTube and Netflix. Video calls stay open."),
        (ScopeId.Forums, "forums", "Boards and threads, like Reddit and Quora."),
        (ScopeId.Gaming, "gaming", "Games, launchers and game streams, like Steam and Roblox."),
        (ScopeId.SocialMedia, "social", "Feeds and profiles, like Facebook, Instagram, X and TikTok.")
    ];

    /// <summary>Whether the page is drawing its form: true on first-run setup, false on the settings page.</summary>
    public bool Setup { get; init; }

    /// <summary>Which element family the view draws in: the setup form's or the settings page's.</summary>
    public DistractionIds Ids => Setup ? DistractionIds.Setup : DistractionIds.Page;

    /// <summary>Whether any way can be drawn at all.</summary>
    public bool Available { get; init; }

    /// <summary>The chosen mode.</summary>
    public DistractionMode Mode { get; init; }

    /// <summary>The shown way and the kinds of site the category way closes: the draft on the setup form, the
    /// saved one on the settings page.</summary>
    public DistractionChoice Choice { get; init; } = DistractionChoice.Nothing;

    /// <summary>The choice that has been pressed and not heard back yet.</summary>
    public DistractionPending Pending { get; init; }

    /// <summary>The choice and the pending press together.</summary>
    public DistractionState State => new(Choice, Pending);

    /// <summary>The group's title.</summary>
    public string Title => "Distraction Shield";

    /// <summary>What the group does. Names no platform.</summary>
    public string Description => "Closes distracting pages after a grace period. It runs one way at a time.";

    /// <summary>
    /// Who holds the main way open, by name; null when nothing holds it.
    /// </summary>
    public string? MainHeldBy { get; init; }

    /// <summary>Whether the main way is held open.</summary>
    public bool MainHeld => MainHeldBy is not null;

    /// <summary>The line saying when the hold on the main way ends; null while there is no hold.</summary>
    public string? MainHeldLine
    {
        get;
        init => field = value;
    }

    /// <summary>Whether any category tile is held open.</summary>
    public bool CategoriesHeldAny => Tiles.Any(static tile => tile.Held);

    /// <summary>Whether a way is running for any reason: the mode is on, the main way is held, or a category
    /// is held.</summary>
    public bool TileOn => Mode != DistractionMode.None || MainHeld || CategoriesHeldAny;

    /// <summary>The way the dial shows: the category way while a press is pending, the main way while it is held
    /// with the mode off, otherwise the mode.</summary>
    public DistractionMode Selected => Pending == DistractionPending.None
        ? Mode == DistractionMode.None && MainHeld ? DistractionMode.Main : Mode
        : DistractionMode.Categories;

    /// <summary>
    /// Whether the main way is shown only because it is held while the mode is off.
    /// </summary>
    public bool MainSegmentHeld => MainHeld && Selected == DistractionMode.Main && Mode == DistractionMode.None;

    /// <summary>Whether the Off segment shows a hold.</summary>
    public bool OffSegmentHeld => MainSegmentHeld;

    /// <summary>The hold's line for the Off segment; null when it shows nothing held.</summary>
    public string? OffSegmentNote => OffSegmentHeld ? MainHeldLine : null;

    /// <summary>Whether the group can be used: whenever any way is available.</summary>
    public bool GroupEnabled => Available;

    /// <summary>The line under the dial, for the way it shows.</summary>
    public string WayLine => Selected switch
    {
        DistractionMode.Main => "Closes pages that are only for fun. Work, study and everyday tasks stay open.",
        DistractionMode.Categories => "Closes every page of the kinds you turn on, for work or for fun.",
        _ => "Off. Distracting pages stay open. Your platform blocks still apply."
    };

    /// <summary>Whether the dial's line is drawn: not while a held main way has its own line.</summary>
    public bool ShowWayLine => !MainHeld || MainHeldLine is null;

    /// <summary>True while leaving the main way waits for a category to be turned on.</summary>
    public bool ShowPendingNote => Pending == DistractionPending.FromMain;

    /// <summary>What it says in that state.</summary>
    public string PendingNote => "Turn a category on to switch. Keep me productive stays on until then.";

    /// <summary>
    /// The line saying until when held categories stay on. Set on the settings page only.
    /// Null when nothing is holding.
    /// </summary>
    public string? CategoriesHeldLine
    {
        get;
        init => field = value;
    }

    /// <summary>
    /// The badge beside the group on the settings page while a way is running; empty otherwise.
    /// </summary>
    public string Badge => !Setup && TileOn ? "To switch or turn off" : string.Empty;

    /// <summary>Whether the About row is drawn.</summary>
    public bool ShowAboutRow => About.ShowRow;

    /// <summary>Whether the category row is drawn: while the category way is shown.</summary>
    public bool ShowCategoriesRow => Selected == DistractionMode.Categories;

    /// <summary>Whether the page's own controls are drawn: on the settings page while a way is on or held.</summary>
    public bool ShowSettings => !Setup && Available
        && (Mode != DistractionMode.None || MainHeld || CategoriesHeldAny);

    /// <summary>Whether the category way is the chosen mode.</summary>
    public bool ExplainsCategories => Mode == DistractionMode.Categories;

    /// <summary>One row per kind the category way closes, in a fixed order, each with whether it is on.</summary>
    public ValueList<DistractionTile> Tiles { get; init; } = ValueList<DistractionTile>.Empty;

    /// <summary>How many kinds are turned on.</summary>
    public int CategoriesOn => DistractionChoice.Count(Choice.Scopes);

    /// <summary>How many kinds are on, as the page and the foldout name it.</summary>
    public string CountText => ShieldsCategoriesCount(CategoriesOn);

    /// <summary>The caption below the category way, naming the kinds turned on.</summary>
    public string Summary => CategoriesOn == 0
        ? "Turn on at least one kind. Until then, nothing closes."
        : ShieldsCategoriesSummary(DistractionChoice.Names(Choice.Scopes));

    /// <summary>The name of the category way's foldout.</summary>
    public string CategoriesOpenName => ShieldsCategoriesOpenName(CategoriesOn);

    /// <summary>The badge on the category way's foldout on the settings page while a kind is on; empty
    /// otherwise.</summary>
    public string CategoriesBadge => !Setup && CategoriesOn != 0 ? "To turn one off" : string.Empty;

    /// <summary>Whether the category way's foldout starts open: when the saved choice has not set its kinds.</summary>
    public static bool CategoriesStartOpen(DistractionChoice saved)
    {
        ArgumentNullException.ThrowIfNull(saved);
        // Only an unset choice of kinds opens the foldout at the start; any choice that has been
        // set starts it closed.
        return saved.Scopes.IsUnset;
    }

    /// <summary>Whether the category way's foldout is open.</summary>
    public bool CategoriesOpen { get; init; }

    /// <summary>The About disclosure, shown only while the main way is selected.</summary>
    public AboutView About { get; init; } = new();

    /// <summary>
    /// Builds the settings page's view from the snapshot.
    /// </summary>
    public static DistractionView ForPage(PanelSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // While pages are hidden the status is dropped, so way is null. Available is then false,
        // Pending is forced to None and no tile is held.
        ServiceStatus? status = snapshot.ShowPages ? snapshot.Status : null;
        DistractionStatus? way = status?.DistractionWay;

        // The chosen way and the kinds of site the category way closes.
        DistractionChoice choice = DistractionChoice.Of(status) ?? DistractionChoice.Nothing;

        // Which schedule is holding the main way right now.
        ScheduleDraft? mainHolder = way is { MainHeld: true }
            ? HolderOf(status, snapshot.Now, static schedule => schedule.ForceDistraction)
            : null;

        // Tiles follow CategoryList's order, whatever order the choice or the schedules hold.
        var tiles = CategoryList.Select(category =>
        {
            bool held = way is not null && way.Held.Has(category.Scope);
            // The holder lookup runs only for held kinds. It may name a schedule whose window is
            // not running now.
            string? heldBy = held
                ? HolderOf(status, snapshot.Now, schedule => schedule.Scopes?.Has(category.Scope) == true)?.Name
                : null;

            // A held kind shows as on even when the choice leaves it off. Its holder falls back to
            // an empty string, so a non-null value still marks the tile held when no schedule
            // names that kind.
            return Tile(category, choice.Scopes.Has(category.Scope) || held, held ? heldBy ?? string.Empty : null);
        }).ToList();

        // Only held kinds with a matching schedule and a known end count here. The latest end
        // wins, so kinds held until 14:00 and 17:30 give one line saying 17:30.
        var categoryEnds = CategoryList
            .Where(category => way is not null && way.Held.Has(category.Scope))
            .Select(category => HolderOf(
                status,
                snapshot.Now,
                schedule => schedule.Scopes?.Has(category.Scope) == true))
            .OfType<ScheduleDraft>()
            .Select(schedule => ScheduleTime.Run(schedule, ScheduleTime.ZoneOf(schedule), snapshot.Now).EndsAt)
            .OfType<DateTimeOffset>()
            .ToList();

        // Without a holder there is no end time, so a held main way keeps its name but gets no end
        // line. ShowWayLine then keeps the dial's own line drawn.
        DateTimeOffset? mainHoldEnds = mainHolder is not null
            ? ScheduleTime.Run(mainHolder, ScheduleTime.ZoneOf(mainHolder), snapshot.Now).EndsAt
            : default;

        // A hold on the main way is shown only while the choice is not already the main way. With
        // main chosen, the hold changes nothing the dial draws.
        bool mainHeld = way is { MainHeld: true } && !choice.Main;

        // A main-way hold with no matching schedule is named "Always-on shield". Pending is
        // dropped when no way is available, so the dial cannot show the category way for a group
        // that cannot run.
        DistractionView view = new()
        {
            Available = way is not null,
            Mode = choice.Mode,
            Choice = choice,
            Pending = way is null ? DistractionPending.None : snapshot.DistractionPending,
            MainHeldBy = mainHeld ? mainHolder?.Name ?? "Always-on shield" : null,
            MainHeldLine = mainHeld && mainHoldEnds is { } stopsAt
                ? ShieldsMainHeld(ScheduleTime.When(stopsAt, snapshot.Now, snapshot.Zone))
                : null,
            Tiles = new ValueList<DistractionTile>(tiles),
            CategoriesHeldLine = categoryEnds.Count == 0
                ? null
                : ShieldsCategoriesHeld(ScheduleTime.When(categoryEnds.Max(), snapshot.Now, snapshot.Zone)),
            CategoriesOpen = snapshot.CategoriesOpen
        };

        var about = AboutView.From(snapshot);
        // About shows only while the dial shows the main way. It is set after the view is built
        // because Selected reads Mode, Pending and MainHeld from that view.
        return view with
        {
            About = about with { Show = about.Show && view.Selected == DistractionMode.Main }
        };
    }

    /// <summary>
    /// Builds the first-run setup form's view from the draft choice.
    /// </summary>
    public static DistractionView ForSetup(
        PanelSnapshot snapshot,
        DistractionChoice draft,
        DistractionPending pending = DistractionPending.None,
        bool open = false)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(draft);

        // The form names what its own draft says.
        var tiles = CategoryList.Select(category =>
            Tile(category, draft.Scopes.Has(category.Scope), null)).ToList();

        // The setup form knows no holds. Available is always true, and neither the main way nor
        // any tile is held, so the view follows the draft alone.
        DistractionView view = new()
        {
            Setup = true,
            Available = true,
            Mode = draft.Mode,
            Choice = draft,
            Pending = pending,
            Tiles = new ValueList<DistractionTile>(tiles),
            CategoriesOpen = open
        };

        var about = AboutView.From(snapshot);
        // The same About rule as the settings page, so both screens hide About unless the dial
        // shows the main way.
        return view with
        {
            About = about with { Show = about.Show && view.Selected == DistractionMode.Main }
        };
    }

    private static DistractionTile Tile(
        (ScopeId Scope, string Name, string Sample) category,
        bool on,
        string? heldBy)
    {
        // Every scope in CategoryList must also appear in SchedulesView.ScopeNames, because First
        // throws InvalidOperationException when nothing matches.
        var kind = SchedulesView.ScopeNames.First(item => item.Scope == category.Scope);
        return new DistractionTile(category.Scope, category.Name, kind.Name, category.Sample, on, heldBy,
            ShieldsCategoryName(kind.Name), category.Sample);
    }

    // The matching schedule whose window is running now, otherwise the first matching one.
    private static ScheduleDraft? HolderOf(ServiceStatus? status, DateTimeOffset now,
        Func<ScheduleDraft, bool> names)
    {
        // Prefers a matching schedule whose window runs now, and otherwise returns the first match
        // even if it is idle, so a held way can still be named. A null status gives no schedules
        // and returns null.
        var named = status?.Schedules.Where(names).ToList() ?? [];
        return named.FirstOrDefault(schedule => ScheduleTime.Run(schedule, ScheduleTime.ZoneOf(schedule), now).Active)
            ?? named.FirstOrDefault();
    }
}
