/*
 * Builds the plain-language suggestion shown after a page is reported. For parses the hold's
 * shield word. ForShield then returns fixed copy for list-based, unknown or Pornography closes and
 * hands the slider shields to ForSlider. ForSlider compares the page's score and the line in use
 * (LineUsed) with the next line clear of the page (ProposedLine), then picks NoneAllowed,
 * AlreadyAbove or Propose. NeedOf turns the customer's status into the unlock wording, badge and
 * whether the button works. For then adds a grace-period offer for some Early Intent closes.
 */
using System;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The plain-language suggestion given after a page is reported.
/// </summary>
public sealed record ReportSuggestion
{
    public SuggestionKind Kind { get; init; }
    public ShieldId? Shield { get; init; }
    public string Closed { get; init; } = string.Empty;
    public string Set { get; init; } = string.Empty;
    public string Tradeoff { get; init; } = string.Empty;
    public string NoteTitle { get; init; } = string.Empty;
    public string NoteBody { get; init; } = string.Empty;
    public int? Proposed { get; init; }
    public int? Line { get; init; }
    public SuggestionTarget Target { get; init; }
    /// <summary>
    /// Only the Propose case in ForSlider sets Target, so the button belongs to that case alone.
    /// </summary>
    public bool HasButton => Target != SuggestionTarget.None;
    public bool ButtonEnabled { get; init; }
    public string Need { get; init; } = string.Empty;
    public string Badge { get; init; } = string.Empty;
    public string Opens { get; init; } = string.Empty;
    public bool OffersGrace { get; init; }

    /// <summary>
    /// GraceLine and GraceButton stay empty unless For has set OffersGrace.
    /// </summary>
    public string GraceLine => OffersGrace
        ? "Closed by an ad? The grace period gives you time to scroll past."
        : string.Empty;

    public string GraceButton => OffersGrace
        ? "Turn on grace period"
        : string.Empty;

    public bool GraceEnabled { get; init; }

    /// <summary>
    /// The point the suggestion proposes, snapped up to the next 5 tick
    /// <i>above</i> the page's score. <c>null</c> when no point up to 80 can
    /// be clear of the page.
    /// </summary>
    /// <remarks>
    /// <para>A floor of the score over 5 plus 5 is strictly above the score for
    /// every score below 80.</para>
    /// <para><c>NaN</c> fails the <c>score &lt; 80</c> test and leaves no line.</para>
    /// </remarks>
    public static int? ProposedLine(double score) =>
        double.IsNaN(score) || score >= 80
            ? null
            : Sensitivity.Snap(Math.Floor(score / 5) * 5 + 5);

    /// <summary>The score the page itself reports, as a whole number.</summary>
    /// <remarks>
    /// The score is clamped to 0–100 and floored.
    /// </remarks>
    public static int ShownScore(double score) =>
        (int)Math.Floor(Math.Clamp(score, 0, 100));

    /// <summary>
    /// A null hold throws, but status may be null. The grace offer needs an Early Intent close that
    /// was not a youth hold, and settings that report EarlyIntentGrace as false. A null status or
    /// null settings means no offer. GraceEnabled reuses NeedOf's enabled flag for a non-youth
    /// change and drops its wording.
    /// </summary>
    public static ReportSuggestion For(ProtocolBody.FeedbackHoldView hold, ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(hold);
        // Any word Parse does not know becomes Unknown, which ForShield treats exactly like Local
        // Guard.
        var shield = ReportShields.Parse(hold.Shield);
        var suggestion = ForShield(hold, status, shield);
        return shield == ReportShield.EarlyIntent &&
               !hold.Youth &&
               status?.Settings is { EarlyIntentGrace: false }
            ? suggestion with
            {
                OffersGrace = true,
                GraceEnabled = NeedOf(status, false).Enabled
            }
            : suggestion;
    }

    static ReportSuggestion ForShield(
        ProtocolBody.FeedbackHoldView hold,
        ServiceStatus status,
        ReportShield shield)
    {
        // Of the values Parse can return, only Distraction reaches the default branch.
        switch (shield)
        {
            case ReportShield.Unknown:
            case ReportShield.Local:
                return new ReportSuggestion
                {
                    Kind = SuggestionKind.Local,
                    Closed =
                        "Closed by Local Guard, which works from a list, " +
                        "so there is no sensitivity to change.",
                    NoteBody =
                        "If this address should not be on the list, send the report."
                };

            // The Pornography copy gets the whole-number score when the hold carries one, and null
            // otherwise.
            case ReportShield.Pornography:
                return new ReportSuggestion
                {
                    Kind = SuggestionKind.Fixed,
                    Closed = CustomerCopy.SuggestClosedPorn(
                        hold.ScorePct is { } score ? ShownScore(score) : null),
                    NoteTitle = "This shield can't be adjusted",
                    NoteBody =
                        "If this close was a mistake, send the report."
                };

            case ReportShield.Youth:
                return ForSlider(hold, status, ShieldId.Youth);

            case ReportShield.EarlyIntent:
                return ForSlider(hold, status, ShieldId.EarlyIntent);

            default:
                return ForSlider(hold, status, ShieldId.Distraction);
        }
    }

    static ReportSuggestion ForSlider(
        ProtocolBody.FeedbackHoldView hold,
        ServiceStatus status,
        ShieldId shield)
    {
        // For Youth, word and shieldName fall back to the Distraction text, but the youth branches
        // below never use either value.
        var youth = shield == ShieldId.Youth;
        var word = shield == ShieldId.EarlyIntent ? "Early Intent" : "Distraction";
        var shieldName = shield == ShieldId.EarlyIntent
            ? "Early Intent Shield"
            : "Distraction Shield";
        // Without a page score there is nothing to compare a line against. The list-based close
        // copy is used instead, though Shield is still recorded.
        if (hold.ScorePct is not { } pageScore)
        {
            return new ReportSuggestion
            {
                Kind = SuggestionKind.Local,
                Shield = shield,
                Closed = youth
                    ? "Closed by the Youth Shield."
                    : "Closed by Local Guard, which works from a list, " +
                      "so there is no sensitivity to change.",
                NoteBody =
                    "If this address should not be on the list, send the report."
            };
        }
        // Worked example: a score of 63.7 shows as 63. ProposedLine computes floor(63.7 / 5) * 5 +
        // 5 = 65 before Sensitivity.Snap.
        var score = ShownScore(pageScore);
        var line = LineUsed(hold, status, shield);
        // For non-youth shields an unknown line falls back to ProductLine, the default.
        // ProductLine throws for Youth, but it is only reached when youth is false.
        var closed = youth
            ? line is { } ls
                ? CustomerCopy.SuggestClosedYouth(score, ls)
                : "Closed by the Youth Shield."
            : CustomerCopy.SuggestClosed(shieldName, score, line ?? ProductLine(shield));
        // No proposal exists when the score is 80 or more, or NaN.
        if (ProposedLine(pageScore) is not { } floor)
        {
            return new ReportSuggestion
            {
                Kind = SuggestionKind.NoneAllowed,
                Shield = shield,
                Line = line,
                Closed = closed,
                NoteTitle = "No sensitivity setting would allow this page",
                NoteBody = CustomerCopy.SuggestNoneBody(score)
            };
        }
        // With a known line of 70 and a score of 63, the floor 65 is at or below 70, so raising
        // the setting would not change the close. An unknown line skips this test and goes on to
        // propose.
        if (line is { } used && floor <= used)
        {
            return new ReportSuggestion
            {
                Kind = SuggestionKind.AlreadyAbove,
                Shield = shield,
                Line = line,
                Closed = closed,
                NoteTitle = "Your line is already above this page's score",
                NoteBody =
                    "Changing the sensitivity would not change this close. " +
                    "If it was a mistake, send the report."
            };
        }
        // A floor of exactly 80 gets the top-setting wording for non-youth shields instead of the
        // numbered wording.
        var named = Sensitivity.Word(floor);
        var set = youth
            ? CustomerCopy.SuggestSetYouth(floor, named)
            : floor == 80
                ? CustomerCopy.SuggestSetMost(word)
                : CustomerCopy.SuggestSet(word, floor, named);
        // Only a frozen status gives enabled = false. That also leaves Opens empty, so no text
        // promises a manager opening.
        var (need, badge, enabled) = NeedOf(status, youth);
        var manager = youth ? "Youth" : "Shields";
        return new ReportSuggestion
        {
            Kind = SuggestionKind.Propose,
            Shield = shield,
            Line = line,
            Proposed = floor,
            Closed = closed,
            Set = set,
            Tradeoff = CustomerCopy.SuggestTradeoff(shield, floor),
            Target = youth ? SuggestionTarget.Youth : SuggestionTarget.Shields,
            ButtonEnabled = enabled,
            Need = need,
            Badge = badge,
            Opens = enabled
                ? CustomerCopy.SuggestOpens(manager, floor)
                : string.Empty
        };
    }

    /// <summary>The line a shield has when nothing else names one.</summary>
    static int ProductLine(ShieldId shield) => shield switch
    {
        ShieldId.EarlyIntent => Sensitivity.FromMilli(TripLines.Defaults.EarlyIntentMilli),
        ShieldId.Distraction => Sensitivity.FromMilli(TripLines.Defaults.DistractionMilli),
        _ => throw new ArgumentOutOfRangeException(
            nameof(shield), shield, "This shield has no sensitivity.")
    };

    /// <summary>
    /// What the shield's line is now, from the line the page trip reports, the
    /// milli the trip carries, then the lines in the customer's own status.
    /// </summary>
    static int? LineUsed(ProtocolBody.FeedbackHoldView hold, ServiceStatus status, ShieldId shield)
    {
        // The sources are tried in order: the line the trip reports (snapped), then the trip's
        // milli, then the status trip lines. Youth has no status line, so it yields null unless
        // the hold supplies one.
        if (hold.LinePct is { } line)
        {
            return Sensitivity.Snap(line);
        }
        if (hold.SensitivityMilli is { } milli)
        {
            // A milli above ushort.MaxValue is capped there, so the cast cannot wrap it to a small
            // value.
            return Sensitivity.FromMilli((ushort)Math.Min(milli, ushort.MaxValue));
        }
        var lines = status?.Settings.TripLines;
        return shield switch
        {
            ShieldId.EarlyIntent when lines is not null =>
                Sensitivity.FromMilli(lines.EarlyIntentMilli),
            ShieldId.Distraction when lines is not null =>
                Sensitivity.FromMilli(lines.DistractionMilli),
            _ => null
        };
    }

    /// <returns>(needed, badge, enabled)</returns>
    static (string Need, string Badge, bool Enabled) NeedOf(ServiceStatus status, bool youth)
    {
        // With no status there is nothing to check, so the change is offered with no need text and
        // the button enabled.
        if (status is null)
        {
            return (string.Empty, string.Empty, true);
        }
        // Either the freeze flag or a SettingsFreeze lock disables the button. This is the only
        // disabled outcome.
        if (status.SettingsFreeze || status.Lock == LockState.SettingsFreeze)
        {
            return (
                "Settings are frozen, so changes that lower " +
                "protection are refused until the freeze ends.",
                "Frozen",
                false);
        }
        // Youth changes apply at once under a YouthOnly or General session. Without one they need
        // the master password, yet the button stays enabled and carries the "To loosen" badge.
        if (youth)
        {
            return status.Session?.Scope is SessionScope.YouthOnly or SessionScope.General
                ? ("Youth edits are unlocked, so the change applies at once.",
                    string.Empty,
                    true)
                : ("This needs the master password.", "To loosen", true);
        }
        // Tier 0 has nothing to unlock, so the change applies at once.
        if (status.Tier == 0)
        {
            return ("The change applies at once.", string.Empty, true);
        }
        // An open general session applies the change at once. Otherwise the need text comes from
        // ShieldsView.NeedOf, and the button stays enabled with the "To loosen" badge.
        return status.GeneralSessionOpen
            ? ("Settings are unlocked, so the change applies at once.",
                string.Empty,
                true)
            : (CustomerCopy.SuggestNeed(ShieldsView.NeedOf(status)),
                "To loosen",
                true);
    }
}
