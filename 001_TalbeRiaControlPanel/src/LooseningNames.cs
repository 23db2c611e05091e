using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The plain name of a field somebody else's request would loosen, so the panel
/// never shows a private identifier. Any field this does not know is
/// <c>Other settings</c>, never its private identifier: unknown protection still
/// loosens, and a name the panel cannot say any better is still something it has to say.
/// </summary>
public static partial class LooseningNames
{
    /// <summary>What one card draws before it offers "Show N more".</summary>
    public const int MostRows = 6;

    /// <summary>How many fields a card shows before the list collapses.</summary>
    public const int ShownBeforeMore = MostRows - 1;

    /// <summary>How many fields the in-app prompts and the pause consequence name.</summary>
    public const int InConsequence = 3;

    private const string CategoryPrefix = "distraction.categories.";
    private const string PlatformPrefix = "platforms.";
    private const string BlockPrefix = "blocks.";
    private const string OtherSettings = "Other settings";

    private static readonly System.Collections.Generic.Dictionary<string, string> Plain = new(StringComparer.Ordinal)
    {
        ["early_intent"] = "Early Intent Shield off",
        ["distraction.main"] = "Distraction Shield off",
        ["trip_lines.pornography"] = "Pornography Shield less sensitive",
        ["trip_lines.early_intent"] = "Early Intent Shield less sensitive",
        ["trip_lines.distraction"] = "Distraction Shield less sensitive",
        ["grace_ms"] = "Longer grace period",
        ["early_intent_grace"] = "Grace period on for the Early Intent Shield",
        ["cool_off"] = "Cool Off weaker",
        ["safe_reveal"] = "Safe Reveal off",
        ["ocr"] = "“Redact text before sending” off",
        ["channel"] = "Update channel with less testing",
        ["excluded_apps"] = "App added to Excluded apps",
    };

    private static readonly System.Collections.Generic.Dictionary<string, string> Categories = new(StringComparer.Ordinal)
    {
        ["news"] = "News",
        ["shopping"] = "Shopping",
        ["finance"] = "Finance",
        ["video"] = "Video",
        ["forums"] = "Forums",
        ["gaming"] = "Gaming",
        ["social_media"] = "Social media",
    };

    private static readonly System.Collections.Generic.Dictionary<string, string> Platforms = new(StringComparer.Ordinal)
    {
        ["x"] = "X",
        ["facebook"] = "Facebook",
        ["instagram"] = "Instagram",
        ["reddit"] = "Reddit",
        ["tiktok"] = "TikTok",
        ["youtube"] = "YouTube",
        ["linkedin"] = "LinkedIn",
    };

    /// <summary>
    /// Group 1 is the list name and group 2 the field after the index, absent for a bare row. For
    /// example, "youth[2].blocks.tiktok" gives "youth" and "blocks.tiktok", while "schedules[0]"
    /// gives "schedules" with no field. The greedy tail keeps any further dots in the field.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("^(schedules|youth)\\[[0-9]+\\](?:\\.(.+))?$", System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    private static partial System.Text.RegularExpressions.Regex Row();

    public static string Name(string id)
    {
        ArgumentNullException.ThrowIfNull(id);
        // Exact ids are looked up before any prefix, so an id listed in Plain is never read as a
        // category, platform or row.
        if (Plain.TryGetValue(id, out var plain))
        {
            return plain;
        }
        if (id.StartsWith(CategoryPrefix, StringComparison.Ordinal))
        {
            // A category prefix with an unknown suffix stops here as Other settings; it is never
            // tried against the row pattern.
            return Categories.TryGetValue(id[CategoryPrefix.Length..], out var category)
                ? CustomerCopy.DashLoosenCategory(category)
                : OtherSettings;
        }
        if (id.StartsWith(PlatformPrefix, StringComparison.Ordinal))
        {
            return Platforms.TryGetValue(id[PlatformPrefix.Length..], out var platform)
                ? CustomerCopy.DashLoosenPlatform(platform)
                : OtherSettings;
        }
        // Anything that is neither a known id, a prefixed id nor a numbered row ends up as Other
        // settings, never as its raw id.
        Match match = Row().Match(id);
        if (!match.Success)
        {
            return OtherSettings;
        }
        // A null field means the whole row went, which Schedule and Youth word as a removal.
        string? field = match.Groups[2].Success ? match.Groups[2].Value : null;
        return match.Groups[1].Value == "schedules" ? Schedule(field) : Youth(field);
    }

    /// <summary>
    /// What a change of one locked schedule means in words.
    /// </summary>
    private static string Schedule(string? field) => field switch
    {
        null => "Locked schedule removed",
        "ulysses" => "Schedule no longer locked while it runs",
        "edited" => "Locked schedule changed",
        _ => OtherSettings,
    };

    /// <summary>
    /// A "blocks." field names a platform only through the same Platforms table; an unlisted
    /// platform is Other settings.
    /// </summary>
    private static string Youth(string? field) => field switch
    {
        null => "Youth profile removed",
        "armed" => "Youth profile disarmed",
        "allowed" => "Youth profile's Allowed text changed",
        "forbidden" => "Youth profile's Never allowed text changed",
        "threshold_milli" => "Youth profile less sensitive",
        "grace_ms" => "Longer grace period in a Youth profile",
        "second_look" => "Second look on in a Youth profile",
        "safe_reveal" => "Safe Reveal off in a Youth profile",
        _ when field.StartsWith(BlockPrefix, StringComparison.Ordinal)
            && Platforms.TryGetValue(field[BlockPrefix.Length..], out var platform)
            => CustomerCopy.DashLoosenYouthBlock(platform),
        _ => OtherSettings,
    };

    /// <summary>
    /// The names in first-seen order, one each however many times a request
    /// asks.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<string> Distinct(System.Collections.Generic.IEnumerable<string> ids)
    {
        ArgumentNullException.ThrowIfNull(ids);
        // Duplicates are dropped after naming, so two different unknown ids share one "Other
        // settings" row.
        return ids.Select(Name).Distinct(StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// A card's full list — <see cref="MostRows"/> at most. Past that, the first
    /// <see cref="ShownBeforeMore"/> names and a count of the hidden ones.
    /// </summary>
    public static WaitingList List(System.Collections.Generic.IEnumerable<string> ids)
    {
        System.Collections.Generic.IReadOnlyList<string> names = Distinct(ids);
        // A card never draws more than MostRows rows. Six names show all six. Seven names show
        // five plus a row for the two hidden.
        return names.Count <= MostRows
            ? new(new(names), More: 0)
            : new(new(names.Take(ShownBeforeMore)), More: names.Count - ShownBeforeMore);
    }

    /// <summary>
    /// What the named fields mean should the change be applied — the first
    /// <see cref="InConsequence"/> names, and how many more there are.
    /// </summary>
    public static string Consequence(System.Collections.Generic.IEnumerable<string> ids)
    {
        System.Collections.Generic.IReadOnlyList<string> names = Distinct(ids);
        // With nothing loosened there is no consequence sentence at all, rather than one with an
        // empty list.
        if (names.Count == 0)
        {
            return string.Empty;
        }
        // With five names, the first three are joined and the sentence reports 2 more.
        string head = string.Join(", ", names.Take(InConsequence));
        return names.Count <= InConsequence
            ? CustomerCopy.DashChangesConsequence(head)
            : CustomerCopy.DashChangesConsequenceMore(head, names.Count - InConsequence);
    }

    /// <summary>
    /// The day a request was recorded — <c>created_at</c> reformatted in the
    /// customer's own time zone and culture, and the string itself when it will
    /// not read.
    /// </summary>
    public static string Day(string createdAt, TimeZoneInfo zone, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(createdAt);
        ArgumentNullException.ThrowIfNull(zone);
        ArgumentNullException.ThrowIfNull(culture);
        // A time that will not parse is shown as received rather than dropped, so the card still
        // says something.
        if (ProtocolCodec.ParseTime(createdAt) is not { } when)
        {
            return createdAt;
        }
        // The instant is moved into the customer's zone before formatting, so the day is theirs
        // and not the recorded zone's.
        return TimeZoneInfo.ConvertTime(when, zone).ToString(DayPattern(culture), culture);
    }

    /// <summary>
    /// The culture's long date pattern with its weekday taken away, so the date
    /// is a part of the sentence instead of two of them. The weekday is the only
    /// thing removed; where the culture puts the year, and what its separator is,
    /// stay the culture's.
    /// </summary>
    public static string DayPattern(CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(culture);
        // Only the edges are trimmed. A pattern like "dddd, MMMM d, yyyy" becomes "MMMM d, yyyy".
        // Separators are the Latin, Arabic and ideographic commas and spaces, and the final Trim
        // removes any other whitespace left behind.
        return culture.DateTimeFormat.LongDatePattern
            .Replace("dddd", string.Empty, StringComparison.Ordinal)
            .Trim([' ', ',', '،', '、'])
            .Trim();
    }
}

/// <summary>
/// The names a card shows, and whatever it had to leave out.
///
/// The count is used only when it is positive: zero and a negative number are
/// not "three more", they are nothing hidden.
/// </summary>
public sealed record WaitingList(Items<string> Names, int More)
{
    /// <summary>
    /// The rows the card draws — the names, and the hidden count when the list
    /// was shortened.
    /// </summary>
    public Items<string> Rows => More > 0
        ? new(Names.Append(CustomerCopy.DashChangesMore(More)))
        : Names;
}

/// <summary>
/// What a request card shows, taken apart from the card itself.
/// </summary>
public sealed record WaitingCardView
{
    public WaitingKind Kind { get; init; }
    public string RequestId { get; init; } = string.Empty;

    /// <summary>The automation ids of the card and its parts.</summary>
    public string CardId => Kind == WaitingKind.WebRequest ? "dash-web-request" : "dash-restore-pending";
    public string Glyph => Kind == WaitingKind.WebRequest ? "\uE774" : "\uE81C";
    public string Title => Kind == WaitingKind.WebRequest ? "A change from your account is waiting" : "Your restore kept some changes back";
    public string Body { get; init; } = string.Empty;
    public string BodyId => CardId + "-body";
    public string ListLabel => Kind == WaitingKind.WebRequest ? "What it loosens" : "What they loosen";
    public WaitingList List { get; init; } = new(Items<string>.None, 0);
    public bool HasList => List.Names.Count > 0;
    public string ListId => CardId + "-list";
    public string ApplyId => Kind == WaitingKind.WebRequest ? "dash-web-apply" : "dash-restore-apply";
    public string DismissText => Kind == WaitingKind.WebRequest ? "Dismiss" : "Keep as restored";
    public string DismissId => Kind == WaitingKind.WebRequest ? "dash-web-dismiss" : "dash-restore-dismiss";
    public WebWaitState Wait { get; init; }
    public string Help => Kind == WaitingKind.RestorePending
        ? "Keep as restored drops these changes. Your settings stay as they are now."
        : Wait == WebWaitState.Running
            ? "Dismiss turns the change down and stops the wait."
            : "Dismiss turns the change down. Your account shows that this PC did.";
    public string HelpId => CardId + "-help";
    public bool ButtonsEnabled { get; init; } = true;

    /// <summary>
    /// While the wait is still running, Apply stays off even when the buttons are enabled; Dismiss
    /// is not held back.
    /// </summary>
    public bool ApplyEnabled => ButtonsEnabled && Wait != WebWaitState.Running;
    public LockBadgeView? ApplyBadge { get; init; }
    public ChangeNote Note { get; init; } = ChangeNote.None;

    public static WaitingCardView For(WebRequestStatus request, LockBadgeView? badge, DashboardClock clock, ulong delayMs)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(clock);
        // No timing means the request was never sent; otherwise it is Ready once the clock reaches
        // it and Running before that.
        WebWaitState wait = request.Wait is not { } timing ? WebWaitState.None :
            timing.IsReady(clock.Now) ? WebWaitState.Ready : WebWaitState.Running;
        return new()
        {
            Kind = WaitingKind.WebRequest,
            RequestId = request.Id,
            Body = request.Wait is { } moment
                ? wait == WebWaitState.Running
                    ? CustomerCopy.DashWebRequestWaitBody(CustomerCopy.CmDelayAdjective(delayMs / 60000), clock.When(moment.EndsAt))
                    : CustomerCopy.DashWebRequestReadyBody(clock.When(moment.ReadyUntil))
                : CustomerCopy.DashWebRequestBody(LooseningNames.Day(request.CreatedAt, clock.Zone, clock.Culture)),
            List = LooseningNames.List(request.Loosenings),
            ApplyBadge = wait == WebWaitState.None || badge is { Frozen: true } ? badge : null,
            Wait = wait,
            Note = NoteFor(request),
        };
    }

    public static WaitingCardView For(RestorePending pending, LockBadgeView? badge)
    {
        ArgumentNullException.ThrowIfNull(pending);
        return new()
        {
            Kind = WaitingKind.RestorePending,
            Body = "Restore kept these changes back because they loosen protection. They wait for an unlock.",
            List = LooseningNames.List(pending.Loosenings),
            ApplyBadge = badge,
            Note = NoteFor(pending),
        };
    }

    /// <summary>
    /// What Apply means for a request.
    /// </summary>
    public static ChangeNote NoteFor(WebRequestStatus request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return new("Apply the change from your account", LooseningNames.Consequence(request.Loosenings));
    }

    public static ChangeNote NoteFor(RestorePending pending)
    {
        ArgumentNullException.ThrowIfNull(pending);
        return new("Apply the changes your restore kept back", LooseningNames.Consequence(pending.Loosenings));
    }
}
