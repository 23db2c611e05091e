/*
 * Builds the English sentences the Control Panel shows for protection tiers, the commitment delay,
 * master-password recovery, support codes, partner invites, silence and page alerts, Ulysses
 * Contract timing, updates and unlock sessions. Most methods take a nullable ServiceStatus and
 * branch on its Tier. A null status or a tier below 2 gets the recovery-email wording, while tier
 * 2 and above names the accountability partner through PartnerOrDefault. Small helpers are reused
 * across sections: CmDelayText and CmSilenceDays turn counts into phrases, CmWho picks who is
 * notified, When renders a local date and time, and Capital uppercases a name that opens a
 * sentence. The methods here write no fields and work only from their arguments, so they can be
 * called in any order.
 */
using System.Globalization;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Pure formatting for protection tiers, master-password recovery, support codes, and time to end.
/// Thread-safe.
/// </summary>
public static partial class CustomerCopy
{
    /// <summary>
    /// Formats with the invariant culture, so counts in the copy come out the same whatever the
    /// user's regional settings are.
    /// </summary>
    private static string Num(ulong value) =>
        value.ToString(CultureInfo.InvariantCulture);

    // ── Protection tier ──────────────────────────────────────────────────────────

    public static string CmSubtitleLocked(string need) =>
        "Raising protection applies at once. Lowering it needs " + need + ".";

    /// <summary>
    /// Returns the phrase that follows "needs" in sentences such as CmSubtitleLocked, CmTakesLower
    /// and CmBadgeTip. Checks run in priority order: partner-code-only wins over a wait, and a null
    /// status falls through to the master password.
    /// </summary>
    public static string CmNeed(ServiceStatus? status)
    {
        if (status is not null && status.PartnerCodeOnly)
        {
            return "a code from " + PartnerOrDefault(status.PartnerName) + ", your accountability partner";
        }

        // The delay rounds up to whole minutes, with a floor of one. DelayMs 90,000 gives (90,000
        // + 59,999) / 60,000 = 2, so "a 2-minute wait". DelayMs 0 gives 0, which Math.Max raises
        // to 1.
        return status is not null && status.WaitsToUnlock
            ? "an unlock request and a " + Num(Math.Max(1ul, (status.DelayMs + 59999ul) / 60000ul)) + "-minute wait"
            : "your master password";
    }

    /// <summary>
    /// With no status or a tier below 2, this defers to CmNeed, which can still return the partner
    /// wording when PartnerCodeOnly is set. At tier 2 and above, the partner code is the answer
    /// whatever the delay flags say.
    /// </summary>
    public static string CmPartnerNeed(ServiceStatus? status) =>
        status is null || status.Tier < 2
            ? CmNeed(status)
            : "a code from " + PartnerOrDefault(status.PartnerName) + ", your accountability partner";

    /// <summary>
    /// Only tiers 1 and 2 have their own text. Any other value, including 0 and anything above 2,
    /// gets the no-password description.
    /// </summary>
    public static string CmTierWhat(int tier) => tier switch
    {
        1 => "Your master password, and a wait if you set one, stand between you and a change that lowers your protection.",
        2 => CmTier2What,
        _ => "No password. Every setting stays editable. Best while you learn how the shields feel.",
    };

    public static string CmRaiseTo(int tier) => "Raise to Tier " + Num((ulong)tier);
    public static string CmLowerTo(int tier) => "Lower to Tier " + Num((ulong)tier);

    /// <summary>
    /// Arms are tried top to bottom on the (target tier, needs password) pair. Any target of 2 or
    /// more mentions naming a partner. A lower target that needs a password mentions only setting
    /// it. A lower target with no password need yields an empty string.
    /// </summary>
    public static string CmTakesRaise(int to, bool needsPassword) => (to, needsPassword) switch
    {
        (>= 2, true) => "You name your partner and set a master password in this step.",
        (>= 2, false) => "You name your partner in this step.",
        (_, true) => "Raising needs a master password. You set it as part of this step.",
        _ => string.Empty,
    };

    public static string CmTakesLower(string need) =>
        "Lowering your tier lowers protection, so it needs " + need + ".";

    public static string CmLowerLabel(int tier) => "Lower your tier to " + Tier(tier);

    /// <summary>
    /// Zero minutes is the option that means no wait; every other value reads the same as
    /// CmDelayText.
    /// </summary>
    public static string CmDelayOption(ulong minutes) =>
        minutes == 0 ? "Off, no wait" : CmDelayText(minutes);

    /// <summary>
    /// Whole hours above one hour are shown as hours, and everything else as minutes. For example,
    /// 60 gives "1 hour" and 120 gives "2 hours", while 90 gives "90 minutes" because 90 % 60 is
    /// 30.
    /// </summary>
    public static string CmDelayText(ulong minutes) => minutes switch
    {
        0 => "off",
        60 => "1 hour",
        _ when minutes > 60 && minutes % 60 == 0 => Num(minutes / 60) + " hours",
        _ => Num(minutes) + " minutes",
    };

    /// <summary>
    /// A target of zero minutes is worded as turning the delay off. Any other target is a
    /// shortening, with both ends rendered through CmDelayText.
    /// </summary>
    public static string CmDelayShortenLabel(ulong fromMinutes, ulong toMinutes) =>
        toMinutes == 0
            ? "Turn off the commitment delay: " + CmDelayText(fromMinutes) + " to off"
            : "Shorten the commitment delay: " + CmDelayText(fromMinutes) + " to " + CmDelayText(toMinutes);

    /// <summary>
    /// Uses the same zero test as CmDelayShortenLabel, so for the same pair the consequence always
    /// matches the label.
    /// </summary>
    public static string CmDelayShortenConsequence(ulong fromMinutes, ulong toMinutes) =>
        toMinutes == 0
            ? "Your master password will unlock settings at once, with no wait."
            : $"An unlock request will wait {CmDelayText(toMinutes)} instead of {CmDelayText(fromMinutes)}.";

    public static string CmTierDialogTitle(int to, bool raising) =>
        raising ? "Raise to " + Tier(to) + "?" : "Lower to " + Tier(to) + "?";

    /// <summary>
    /// Builds the consequence lines for the tier-change dialog. Targets 0 and 1 return from inside
    /// the switch. Any other target falls through to the partner-code lines built after it. The
    /// source tier changes the wording only when it is 2, where the current partner is told and
    /// released.
    /// </summary>
    public static IReadOnlyList<string> CmTierLines(int from, int to, ServiceStatus? status, bool youthArmed)
    {
        // Resolved once up front, because several branches below name the same partner.
        string partner = PartnerOrDefault(status?.PartnerName);
        switch (to)
        {
            // The second line depends on youthArmed: an armed Youth profile is disarmed, and
            // otherwise the line says Youth profiles can't be armed.
            case 0:
                {
                    var loweringLines = new List<string>
                    {
                        "At Tier 0 there is no password and no wait. Anyone at this PC can change any setting, at once.",
                        youthArmed
                            ? "System Lockdown turns off, and the armed Youth profile is disarmed."
                            : "System Lockdown turns off, and Youth profiles can't be armed.",
                    };
                    // Leaving Tier 2 also ends the partnership, so only that source tier adds the
                    // line about the partner being told.
                    if (from == 2)
                    {
                        loweringLines.Add(partner + " is told, and stops being your partner.");
                    }
                    return loweringLines;
                }
            // This guarded case has to stay above the plain case 1. A plain case 1 placed first
            // would subsume it, and a drop from Tier 2 would lose the partner notice.
            case 1 when from == 2:
                return ["Protected changes will need your master password, with no second person. " + partner + " is told, and stops being your partner."];
            case 1:
                return ["Your master password will open the Control Panel and unlock settings.", "You can add a wait afterwards with the commitment delay."];
        }

        // The first line always appears for this fall-through target; the checks below add at most
        // two more.
        var lines = new List<string> { "Lowering protection will take a 6-digit code from your partner. Choose someone you trust, who will ask why." };
        // Only a Tier 1 source with a nonzero delay mentions the delay being dropped. Here DelayMs
        // / 60,000 truncates instead of rounding up as CmNeed does, so 7,200,000 ms gives 120
        // minutes, which reads "2 hours".
        if (status?.Tier == 1 && status.DelayMs > 0)
        {
            lines.Add("Your " + CmDelayText(status.DelayMs / 60_000) + " commitment delay is dropped. Your partner's code replaces it.");
        }

        // An invite that is pending but not confirmed is named by the pending person's name. The
        // else branch covers no saved partner and no pending invite, including a null status. When
        // a partner is already saved, neither line is added.
        if (status is not null && !status.PartnerSaved && status.PartnerPending is { } pending)
        {
            lines.Add(PartnerOrDefault(pending.Name) + " has been asked and has not confirmed yet. Tier 2 starts when they do. Until then you stay at " + Tier(from) + ".");
        }
        else if (status is null || !status.PartnerSaved)
        {
            lines.Add("They get an email asking them to confirm. Tier 2 starts when they do. Until then you stay at " + Tier(from) + ".");
        }

        return lines;
    }

    public static string CmTierNeedsPassword(int to) => "Tier " + Num((ulong)to) + " needs a master password.";
    public static string CmTierStay(int tier) => "Stay at Tier " + Num((ulong)tier);

    public static string CmTierDone(int tier, string newPartner, string oldPartner, bool sessionEnded)
    {
        // The message starts from the shared CmSubtitleLead text plus the tier name, and at most
        // two further sentences are appended.
        string message = CmSubtitleLead + Tier(tier) + ".";
        // At most one partner sentence is added. A named new partner at Tier 2 takes precedence;
        // otherwise a named previous partner gets the notice. Blank or whitespace names add
        // nothing.
        if (tier == 2 && !string.IsNullOrWhiteSpace(newPartner))
        {
            message += " Lowering protection now takes a code from " + newPartner + ".";
        }
        else if (!string.IsNullOrWhiteSpace(oldPartner))
        {
            message += " " + oldPartner + " has been told.";
        }

        // When the tier change ended the unlock session, one more sentence explains why settings
        // locked again.
        if (!sessionEnded)
        {
            return message;
        }

        return message + " Settings are locked again, because the rules just changed.";
    }

    // ── Master password and partner codes ────────────────────────────────────────

    public static string CmPasswordHelp(ServiceStatus? status) => status switch
    {
        null or { PasswordSet: false } => "Not set. Tier 1 and Tier 2 need one.",
        _ when status.Tier == 0 => "Saved. Tier 0 never asks for it.",
        _ when status.Tier == 1 && status.DelayMs == 0 => "Opens the Control Panel and unlocks settings for 15 minutes.",
        _ when status.Tier == 1 => "Opens the Control Panel to view, and starts an unlock request.",
        _ => "Opens the Control Panel and allows Youth edits. Other protected changes need a code from " + PartnerOrDefault(status.PartnerName) + ".",
    };

    /// <summary>
    /// With no status or a tier below 2, the reset code goes to the recovery email; tier 2 and
    /// above send it to the partner. CmForgotWhere, CmForgotSend and CmForgotSent use the same
    /// test, so all four name the same recipient.
    /// </summary>
    public static string CmForgotHelp(ServiceStatus? status) =>
        status is null || status.Tier < 2
            ? "We email a 6-digit reset code to your recovery email. A reset changes the password only."
            : "We email a 6-digit reset code to " + PartnerOrDefault(status.PartnerName) + ", your accountability partner. A reset changes the password only.";

    /// <summary>
    /// In the recovery branch, the null-conditional chain passes null to EmailMask.Of when the
    /// status or its Recovery record is missing.
    /// </summary>
    public static string CmForgotWhere(ServiceStatus? status) =>
        status is null || status.Tier < 2
            ? "We email a 6-digit reset code to your recovery email (" + EmailMask.Of(status?.Recovery?.EmailMasked) + "). It works for one hour."
            : $"We email a 6-digit reset code to {PartnerOrDefault(status.PartnerName)}, your accountability partner ({EmailMask.Of(status.PartnerMasked)}). It works for one hour.";

    public static string CmForgotSend(ServiceStatus? status) =>
        status is null || status.Tier < 2
            ? "Email a reset code"
            : "Email a reset code to " + PartnerOrDefault(status.PartnerName);

    public static string CmForgotSent(ServiceStatus? status, DateTimeOffset at)
    {
        // Picks the masked address with the same tier split as the other recovery methods. On the
        // recovery path the result is null when the status or its recovery record is absent.
        string? masked = status is null || status.Tier < 2
            ? status?.Recovery?.EmailMasked
            : status.PartnerMasked;
        string to = EmailMask.Of(masked);
        // TimeOfDay renders the send moment. Only tier 2 and above add the prompt to ask the
        // partner, because the code went to them.
        string message = $"Code sent to {to} at {TimeOfDay(at)}.";
        return status is null || status.Tier < 2
            ? message
            : message + " Ask " + PartnerOrDefault(status.PartnerName) + " for it.";
    }

    /// <summary>
    /// Uses the present-tense form of CmWho, since it describes what happens on a future use.
    /// </summary>
    public static string CmSupportNote(ServiceStatus? status) =>
        "A support code resets the master password. It does not end a commitment delay, a Ulysses Contract or a lock. Every use is recorded, and "
        + CmWho(status, false) + ".";

    /// <summary>
    /// The past flag switches both verbs: "went"/"goes" for the recovery email and "was"/"is" for
    /// the partner. The tier split matches the recovery methods, so the notice names the same
    /// recipient they do.
    /// </summary>
    public static string CmWho(ServiceStatus? status, bool past) => status is null || status.Tier < 2
        ? past ? "a notice went to your recovery email" : "a notice goes to your recovery email"
        : PartnerOrDefault(status.PartnerName) + ", your accountability partner, " + (past ? "was" : "is") + " told";

    // ── People and contacts ──────────────────────────────────────────────────────

    public static string CmPeopleTitle(int tier) => tier switch
    {
        0 => "People and contacts",
        1 => "Recovery and contacts",
        _ => DashPartnerFallback,
    };

    /// <summary>
    /// At tier 2 and above, the display name is quoted inside a sample email line as the partner
    /// would read it. Below tier 2, a generic line is returned.
    /// </summary>
    public static string CmDisplayNameDesc(int tier, string? partner, string name) =>
        tier >= 2
            ? $"How {PartnerOrDefault(partner)} sees you in emails, as in “{name} asked to unlock settings.”"
            : "The name on emails TalbeRia sends about this PC.";

    public static string CmPartnerDialogBody(string? partner)
    {
        // The current partner stays in place until the new one confirms, so the body names them
        // rather than the invitee.
        string current = PartnerOrDefault(partner);
        return "The new partner gets an email asking them to confirm. "
            + current + " stays your partner until they do, and is told when they are replaced.";
    }

    public static string CmPartnerDialogKeep(string? partner) =>
        "Keep " + PartnerOrDefault(partner);

    public static string CmPartnerChanged(string? newPartner, string? oldPartner) =>
        $"{newPartner} is your accountability partner now. {PartnerOrDefault(oldPartner)} and {newPartner} were both emailed.";

    // ── Ulysses Contract ─────────────────────────────────────────────────────────

    public static string CmUlyssesSealedUntil(DateTimeOffset when) =>
        "Sealed until " + When(when);

    public static string CmUlyssesPausedChip(ulong leftMs) =>
        "Paused · " + Left(leftMs);

    public static string CmUlyssesExtendBody(DateTimeOffset when) =>
        "It ends " + When(when) + " now. You can add time, never take it off.";

    /// <summary>
    /// Extending reuses the shared ShieldsAboutAdd label, while a new contract reads "Hold for".
    /// </summary>
    public static string CmUlyssesLengthLabel(bool extend) => extend ? ShieldsAboutAdd : "Hold for";

    public static string CmUlyssesUnit(UlyssesUnit unit) => unit switch
    {
        UlyssesUnit.Minutes => "minutes",
        UlyssesUnit.Hours => "hours",
        _ => "days",
    };

    /// <summary>
    /// Both wordings state the one-week limit. Nothing here enforces it; the date shown is whatever
    /// the caller passes.
    /// </summary>
    public static string CmUlyssesEnds(DateTimeOffset when, bool extend) =>
        extend
            ? "New end: " + When(when) + ". The longest contract is one week."
            : "Ends " + When(when) + ". The longest contract is one week.";

    /// <summary>
    /// Formats the numeric length and unit through CmUlyssesLengthText, then delegates to the
    /// string overload. Extending callers that need the capped remainder pass a preformatted span
    /// instead.
    /// </summary>
    public static string CmUlyssesConfirmBody(bool extending, DateTimeOffset end, double length, UlyssesUnit unit, DateTimeOffset now) =>
        CmUlyssesConfirmBody(extending, end, CmUlyssesLengthText(length, unit), now);

    /// <summary>
    /// The confirm dialog's length is <paramref name="span"/>: a plain <c>value unit</c>
    /// string for a hold being set, and the capped <b>remainder</b> to add when
    /// extending, which is not simply the number typed.
    /// </summary>
    public static string CmUlyssesConfirmBody(bool extending, DateTimeOffset end, string span, DateTimeOffset now)
    {
        // The end is phrased relative to now: a time today, or a weekday and date. The
        // irreversibility sentence is appended in both branches.
        string at = CmUlyssesUntil(end, now);
        string detail = extending
            ? $"Settings stay unchangeable until {at}, {span} longer than now."
            : $"Settings stay unchangeable until {at} ({span}).";
        return detail + " Once you confirm, nothing can reverse it or end it early: not you, not a partner, not support.";
    }

    public static string CmUlyssesLengthText(double length, UlyssesUnit unit)
    {
        // The "0.##" format keeps at most two decimals and drops trailing zeros, so 1.50 prints
        // "1.5" and 2.0 prints "2". The invariant culture keeps the decimal separator a dot.
        string text = length.ToString("0.##", CultureInfo.InvariantCulture);
        string noun = unit switch { UlyssesUnit.Minutes => "minute", UlyssesUnit.Hours => "hour", _ => "day" };
        // The noun is singular only when the raw value equals exactly 1, so 0.5 reads "0.5 hours"
        // and 2 reads "2 hours".
        return length == 1 ? text + " " + noun : text + " " + noun + "s";
    }

    /// <summary>
    /// A duration in whole minutes as units: <c>2 days, 1 hour, 5 minutes</c>, and
    /// <c>21 days</c> where there is no remainder.
    /// </summary>
    public static string CmUlyssesSpanText(TimeSpan span)
    {
        // Rounds half minutes away from zero, so a span of 90 seconds (1.5 minutes) counts as 2
        // minutes.
        long minutes = (long)Math.Round(span.TotalMinutes, MidpointRounding.AwayFromZero);
        var parts = new List<string>();
        // Each unit is carved from the same total. For 2,945 minutes: 2,945 / 1,440 = 2 days;
        // 2,945 % 1,440 = 65, and 65 / 60 = 1 hour; 2,945 % 60 = 5 minutes. That gives "2 days, 1
        // hour, 5 minutes".
        foreach ((long amount, string unit) in new[]
        {
            (minutes / 1440, "day"), (minutes % 1440 / 60, "hour"), (minutes % 60, "minute"),
        })
        {
            // Zero parts are skipped, so 30,240 minutes reads just "21 days". A negative total
            // yields no positive part, because C# integer division and remainder keep the
            // dividend's sign.
            if (amount > 0)
            {
                parts.Add(amount == 1 ? "1 " + unit : amount.ToString(CultureInfo.InvariantCulture) + " " + unit + "s");
            }
        }

        // When no part is kept, as with a zero or negative span, the text falls back to "0
        // minutes" rather than an empty string.
        return parts.Count == 0 ? "0 minutes" : string.Join(", ", parts);
    }

    public static string CmUlyssesUntil(DateTimeOffset end, DateTimeOffset now)
    {
        // Both moments are converted to local time before their dates are compared, so "today"
        // follows the PC's time zone.
        DateTimeOffset localEnd = end.ToLocalTime();
        // An end on the same local day gives the short time followed by "today". Any other day,
        // earlier or later, gives the weekday, abbreviated month and day, then the time, all in
        // the current culture.
        return localEnd.Date == now.ToLocalTime().Date
            ? string.Create(CultureInfo.CurrentCulture, $"{localEnd:t} today")
            : string.Create(CultureInfo.CurrentCulture, $"{localEnd:dddd, MMM d} at {localEnd:t}");
    }

    /// <summary>
    /// Items are joined with plain commas; CmUlyssesHoldsPlatforms builds one such item with
    /// DashJoinAnd.
    /// </summary>
    public static string CmUlyssesHolds(IReadOnlyList<string> held) =>
        "Can't be turned off until then: " + string.Join(", ", held) + ".";

    /// <summary>
    /// <c>platform blocks for <paramref name="platforms"/></c>, the platforms joined into one phrase.
    /// </summary>
    public static string CmUlyssesHoldsPlatforms(IReadOnlyList<string> platforms) =>
        "platform blocks for " + DashJoinAnd(platforms);

    public static string CmUlyssesSealed(DateTimeOffset when) =>
        "Ulysses Contract sealed until " + When(when) + ". That is the call that stands.";

    public static string CmUlyssesExtended(DateTimeOffset when) =>
        "Contract extended. It now ends " + When(when) + ".";

    /// <summary>
    /// Shared renderer for contract ends, freezes and the last support use. It converts the moment
    /// to local time and prints the month, day and short time in the current culture, with no year
    /// or weekday.
    /// </summary>
    public static string When(DateTimeOffset moment)
    {
        DateTimeOffset m = moment.ToLocalTime();
        return string.Create(CultureInfo.CurrentCulture, $"{m:MMM d} at {m:t}");
    }

    // ── Status panel details and support ─────────────────────────────────────────

    public static string? CmResetDetail(ServiceStatus? status) => status is { Tier: var t }
        ? (t >= 2
            ? PartnerOrDefault(status.PartnerName) + " is told."
            : t == 1
                ? "After the reset this PC is at Tier 0 until you choose a tier in setup."
                : null)
        : null;

    /// <summary>
    /// Only tier 2 and above add a detail; a null status or a lower tier returns null.
    /// </summary>
    public static string? CmQuitDetail(ServiceStatus? status) =>
        status is null || status.Tier < 2 ? null : PartnerOrDefault(status.PartnerName) + " is told when protection stops.";

    public static string CmBadgeTip(string need) => "This needs " + need + ".";

    // ── Frozen hours ─────────────────────────────────────────────────────────────

    public static string CmRefusedUntil(DateTimeOffset when) => "Frozen until " + When(when);

    /// <summary>
    /// A sealed contract gets its own refusal text, which says no password or partner code opens
    /// it. Any other freeze reuses FreezeLockedHoursRefused.
    /// </summary>
    public static string CmRefusedBody(bool ulysses) => ulysses
        ? "A Ulysses Contract is sealed, so changes that lower protection are refused until it ends. No password or partner code opens it. Nothing was changed."
        : FreezeLockedHoursRefused;

    // ── Support codes ────────────────────────────────────────────────────────────

    public static string CmSupportStopWarning(ServiceStatus? status) =>
        "If support sent you a stop code, using it stops TalbeRia on this PC: no shield checks or closes anything until protection is started again. It is recorded, and "
        + CmWho(status, false)
        + ". It does not change your tier, your password or your schedules. Only use it with the support person who sent it.";

    /// <summary>
    /// Present tense through CmWho(status, false), for a use that hasn't happened yet.
    /// </summary>
    public static string CmSupportRecorded(ServiceStatus? status) =>
        "Using it is recorded, and " + CmWho(status, false) + ".";

    /// <summary>
    /// Past tense through CmWho(status, true), because the reset has already been done.
    /// </summary>
    public static string CmSupportResetDone(ServiceStatus? status) =>
        "Master password reset with a support code. This was recorded, and " + CmWho(status, true)
        + ". Your tier, your delay and every lock are unchanged.";

    public static string CmSupportStopDone(ServiceStatus? status) =>
        "Protection was stopped with a support code. This was recorded, and " + CmWho(status, true)
        + ". Reply to the support email when the fix is in, or choose Activate on the Dashboard.";

    /// <summary>
    /// AtUnixMs is milliseconds since the Unix epoch. FromUnixTimeMilliseconds turns it into a UTC
    /// moment, which When then shows in local time. Only Stop reads "stop" and only Online reads
    /// "redeemed online"; any other kind or channel reads "reset" and "pasted offline".
    /// </summary>
    public static string CmSupportLast(SupportEvent last) =>
        $"The last support code used here was a {(last.Kind == SupportKind.Stop ? "stop" : "reset")} code, "
        + $"{(last.Via == SupportVia.Online ? "redeemed online" : "pasted offline")}, "
        + $"on {When(DateTimeOffset.FromUnixTimeMilliseconds(last.AtUnixMs))}.";

    /// <summary>
    /// Exactly 1 takes the singular. Zero and larger counts use the plural, so 0 reads "0 support
    /// code uses".
    /// </summary>
    public static string CmSupportReportsPending(uint count) => count == 1
        ? "1 support code use will be reported to TalbeRia when this PC is online."
        : Num(count) + " support code uses will be reported to TalbeRia when this PC is online.";

    // ── Partner invite and new partner ──────────────────────────────────────────

    public static string CmInviteTitle(string? name, InviteState state = InviteState.Waiting) =>
        state == InviteState.Replacing
            ? "Switching your partner to " + PartnerOrDefault(name)
            : "Waiting for " + PartnerOrDefault(name) + " to confirm";

    /// <summary>
    /// Replacing shows "Confirmed" because in that state the new partner has already confirmed.
    /// Waiting and any unlisted state show "Link sent".
    /// </summary>
    public static string CmInviteTag(InviteState state) => state switch
    {
        InviteState.Sending => "Sending",
        InviteState.Expired => "Link expired",
        InviteState.Replacing => "Confirmed",
        _ => "Link sent",
    };

    public static string CmInviteStateLine(InviteState state, string? masked)
    {
        // The address goes through EmailMask.Of once, and the result is reused in whichever state
        // sentence is chosen.
        string to = EmailMask.Of(masked);
        return state switch
        {
            InviteState.Sending => "The email to " + to + " has not gone out yet. TalbeRia keeps trying while this PC is online.",
            InviteState.Expired => "The link we sent to " + to + " has expired. Send a new one when you are ready.",
            InviteState.Replacing => "They confirmed at " + to + ". TalbeRia is finishing the change. That usually takes a few minutes while this PC is online.",
            _ => $"We emailed a link to {to}. It works once, for {Num(7)} days.",
        };
    }

    /// <summary>
    /// Checks run in order: a confirmed replacement first, then an existing partner, then whether
    /// the invite brings Tier 2 with it. Only the last case mentions the queued tier.
    /// </summary>
    public static string CmInviteMeaning(
        string? name,
        int tier,
        bool tierOnConfirm,
        string? current,
        InviteState state = InviteState.Waiting)
    {
        string partner = PartnerOrDefault(name);
        if (state == InviteState.Replacing)
        {
            string old = PartnerOrDefault(current);
            // Capital is applied because the name opens the sentence; the later mention of the
            // same name keeps its case.
            return $"{Capital(old)} stays your partner until the change is accepted, and unlock codes keep going to {old}. Nothing is sent to {partner} before then.";
        }

        if (!string.IsNullOrWhiteSpace(current))
        {
            // current is used as given here, because the check above has already proved it is not
            // blank.
            return $"{current} stays your partner until {partner} confirms, and unlock codes keep going to {current}. Nothing is sent to {partner} before then.";
        }

        if (!tierOnConfirm)
        {
            return partner + " becomes your partner when they confirm. Until then your tier stays as it is, and no codes or alerts go to " + partner + ".";
        }

        return $"Tier 2 is queued. It starts when {partner} confirms. Until then you stay at {Tier(tier)}, and no codes or alerts go to {partner}.";
    }

    public static string CmTakesRaisePending(string? name) =>
        "Raising needs no unlock. Tier 2 starts when " + PartnerOrDefault(name) + " confirms by email.";

    public static string CmTakesQueued(string? name, int tier) =>
        $"Starts when {PartnerOrDefault(name)} confirms by email. Until then you stay at {Tier(tier)}.";

    // ── Invite cancel/switch ────────────────────────────────────────────────────

    public static string CmInviteCancelChangeTitle(string? name) =>
        "Cancel the change to " + PartnerOrDefault(name) + "?";

    public static string CmInviteCancelChangeBody(string? name) =>
        PartnerOrDefault(name) + " confirmed, but will not become your partner.";

    public static string CmPartnerHint(PartnerHint hint)
    {
        ArgumentNullException.ThrowIfNull(hint);

        // The with expression makes a copy of the hint whose masked address has gone through
        // EmailMask.Of, leaving the caller's hint unchanged, and PartnerHintPrompt renders that
        // copy.
        return PartnerHintPrompt(hint with { Masked = EmailMask.Of(hint.Masked) });
    }

    public static string CmHintSaved(string? name) =>
        "Address saved. TalbeRia is checking it, and " + PartnerOrDefault(name) + " shows as your partner here once it matches.";

    /// <summary>
    /// A blank name switches to the generic "your partner's" wording instead of using
    /// PartnerOrDefault.
    /// </summary>
    public static string CmHintCheckingTitle(string? name) =>
        string.IsNullOrWhiteSpace(name)
            ? "Checking your partner's address"
            : "Checking " + name + "'s address";

    public static string CmHintCheckingState(string? masked) =>
        "TalbeRia is checking " + EmailMask.Of(masked) + " against the partner on file. That usually takes a few minutes while this PC is online.";

    public static string CmHintCheckingMeaning(string? name) =>
        "If it matches, " + PartnerOrDefault(name) + " shows here as your partner. If it does not, nothing changes and you are asked for the address again.";

    public static string CmInviteResent(string? masked) =>
        $"A new link is on its way to {EmailMask.Of(masked)}. It works once, for {Num(7)} days.";

    public static string CmChangeAlreadyDone(string? name)
    {
        string partner = PartnerOrDefault(name);
        // Capital is applied because the name opens the sentence. The text also says that
        // reversing the change needs a code from the same partner.
        return Capital(partner) + " is already your partner. To go back, change your partner again, which takes a code from " + partner + ".";
    }

    public static string CmChangeCancelled(string? current) =>
        "Change cancelled. " + Capital(PartnerOrDefault(current)) + " stays your partner.";

    /// <summary>
    /// Mail and licence reasons get invite-specific wording. Every other reason falls through to
    /// the shared ReasonText, which also receives the status.
    /// </summary>
    public static string CmInviteReason(Reason reason, ServiceStatus status) => reason switch
    {
        Reason.BadPayload => "No invite is waiting any more. If your partner just confirmed, this page shows it in a moment.",
        Reason.MailRateLimited => "Too many emails were asked for. Try again in a few minutes.",
        Reason.MailUnavailable => ReasonMailUnavailable,
        Reason.MailNotSent => "Something went wrong on the way. Try again in a few minutes.",
        Reason.NoLicenseKey => "This PC is not signed in, so no email can be sent. Sign in on the Account page.",
        Reason.LicenseMoved => "This PC is no longer signed in, so no email can be sent from it. Sign in on the Account page.",
        _ => ReasonText(reason, status),
    };

    public static string CmInviteCancelTitle(string? name) =>
        "Cancel the invite to " + PartnerOrDefault(name) + "?";

    public static string CmInviteCancelBody(string? name) =>
        PartnerOrDefault(name) + " will not become your partner, and the link in their email stops working.";

    /// <summary>
    /// An existing partner takes precedence. Otherwise the text depends on whether cancelling also
    /// drops a queued Tier 2.
    /// </summary>
    public static string CmInviteCancelDetail(int tier, bool tierOnConfirm, string? current)
    {
        if (!string.IsNullOrWhiteSpace(current))
        {
            return current + " stays your partner.";
        }

        return !tierOnConfirm
            ? "You stay at " + Tier(tier) + "."
            : "Tier 2 will not start. You stay at " + Tier(tier) + ".";
    }

    /// <summary>
    /// Follows the same precedence as CmInviteCancelDetail: an existing partner is named first, and
    /// otherwise the invitee and the unchanged tier are.
    /// </summary>
    public static string CmInviteCancelled(string? name, int tier, string? current)
    {
        if (!string.IsNullOrWhiteSpace(current))
        {
            return "Invite cancelled. " + current + " stays your partner.";
        }

        return $"Invite cancelled. {PartnerOrDefault(name)} will not become your partner, and you stay at {Tier(tier)}.";
    }

    /// <summary>
    /// With a current partner, the message says they stay until the invitee confirms; otherwise the
    /// invitee becomes the partner on confirming.
    /// </summary>
    public static string CmPartnerInvited(string? name, string? masked, string? current)
    {
        string to = EmailMask.Of(masked);
        string message = PartnerOrDefault(name) + " has been emailed a link to confirm (" + to + ").";
        if (!string.IsNullOrWhiteSpace(current))
        {
            return message + " " + current + " stays your partner until they do.";
        }
        return message + " They become your partner when they do.";
    }

    public static string CmTierQueued(string? name, int tier) =>
        PartnerOrDefault(name) + " has been emailed a link to confirm. Tier 2 starts when they do. Until then you are at " + Tier(tier) + ".";

    // ── Silence alert ────────────────────────────────────────────────────────────

    public static string CmSilenceLabel(string? partner, bool inUse) =>
        !inUse ? MoveRowSilence : "Tell " + PartnerOrDefault(partner) + " if this PC goes quiet";

    public static string CmSilenceHelp(string? partner) =>
        "If this PC has no contact with TalbeRia for this many days, " + PartnerOrDefault(partner)
        + " gets one email. A short time can send it after a weekend away.";

    /// <summary>
    /// Only a pending invite that brings Tier 2 gets the personalised text. Days of 0 means the
    /// alert is off, and any other value names the count through CmSilenceDays. Without such an
    /// invite, a generic Tier 2 sentence is returned.
    /// </summary>
    public static string CmSilenceHelpNotUsed(PartnerPending? pending, byte days)
    {
        if (pending is { TierOnConfirm: true })
        {
            string who = PartnerOrDefault(pending.Name);
            return days == 0
                ? $"Starts with Tier 2, when {who} confirms. It is off now, so {who} would not be told if this PC goes quiet. You can turn it on then."
                : $"Starts with Tier 2, when {who} confirms. {who} is then told if this PC has no contact with TalbeRia for {CmSilenceDays(days)}. You can change that then.";
        }

        return "At Tier 2, your partner is told if this PC goes quiet for a number of days you choose.";
    }

    /// <summary>
    /// 0 is the off option; every other count reads as days.
    /// </summary>
    public static string CmSilenceOption(byte days) =>
        days == 0 ? "Off" : CmSilenceDays(days);

    /// <summary>
    /// Only 1 is singular. CmSilenceOption, CmSilenceSaved and CmSilenceHelpNotUsed test for 0
    /// before calling this.
    /// </summary>
    public static string CmSilenceDays(byte days) =>
        days == 1 ? "1 day" : Num(days) + " days";

    public static string CmSilenceLengthenLabel(byte from, byte to) =>
        "Lengthen the silence alert: " + CmSilenceDays(from) + " to " + CmSilenceDays(to);

    public static string CmSilenceOffLabel(byte from) =>
        "Turn off the silence alert: " + CmSilenceDays(from) + " to off";

    /// <summary>
    /// The partner's name opens the sentence, so it goes through Capital.
    /// </summary>
    public static string CmSilenceLengthenConsequence(string? partner, byte from, byte to) =>
        Capital(PartnerOrDefault(partner)) + " will be told after " + CmSilenceDays(to) + " without contact, instead of " + CmSilenceDays(from) + ".";

    public static string CmSilenceOffConsequence(string? partner) =>
        Capital(PartnerOrDefault(partner)) + " will not be told if this PC goes quiet.";

    /// <summary>
    /// Zero days means the alert is off, which gets its own sentence instead of "0 days".
    /// </summary>
    public static string CmSilenceSaved(string? partner, byte days) =>
        days == 0
            ? "The silence alert is off. " + Capital(PartnerOrDefault(partner)) + " is not told if this PC goes quiet."
            : Capital(PartnerOrDefault(partner)) + " is told after " + CmSilenceDays(days) + " without contact.";

    // ── Alert sharing ──────────────────────────────────────────────────────────

    public static string CmAlertsHelp(string? partner) =>
        "Tell " + PartnerOrDefault(partner) + " when the Pornography or Early Intent Shield closes a page, so they can check in.";

    public static string CmAlertsWaiting(string? partner) =>
        "Waiting for " + PartnerOrDefault(partner) + " to agree";

    public static string CmAlertsDeclined(string? partner) =>
        Capital(PartnerOrDefault(partner)) + " didn't agree to alerts.";

    public static string CmAlertsOffConsequence(string? partner) =>
        Capital(PartnerOrDefault(partner)) + " will not be told when a page is closed.";

    public static string CmAlertsAsked(string? partner) =>
        Capital(PartnerOrDefault(partner)) + " was emailed to ask. Alerts start when they agree.";

    public static string CmAlertsDetailsSaved(bool on) =>
        on ? "Alerts now include the app and a one-line reason." : "Alerts no longer include details.";

    /// <summary>
    /// Uppercases only the first character, using the current culture, and keeps the rest as it is,
    /// so "partner" becomes "Partner". Null and empty input are returned unchanged, and
    /// concatenating a null adds nothing.
    /// </summary>
    private static string? Capital(string? text)
    {
        if (text is not { Length: > 0 })
        {
            return text;
        }

        char first = char.ToUpper(text[0], CultureInfo.CurrentCulture);
        return new string(first, 1) + text[1..];
    }

    // ── Updates and unlock session ──────────────────────────────────────────────

    public static string DisplayVersion(string? informationalVersion)
    {
        // Null becomes an empty string, and surrounding whitespace is trimmed before the search.
        string text = informationalVersion?.Trim() ?? string.Empty;
        // Everything from the first '+' onward is dropped, which removes the SemVer build metadata
        // that can follow an informational version. Text without a '+' is returned whole.
        int plus = text.IndexOf('+', StringComparison.Ordinal);
        return plus < 0 ? text : text[..plus];
    }

    public static string UpdatePhaseText(ServiceStatus? status)
    {
        UpdateStatus? u = status?.Update;
        // No status, or a status with no update record, yields an empty string.
        if (u is null)
        {
            return string.Empty;
        }

        // Phases that show a version fall back to a generic sentence when AvailableVersion is
        // empty. Failed uses whether a version is present to choose between two shared strings.
        // Unlisted phases read as up to date.
        string version = u.AvailableVersion;
        return u.Phase switch
        {
            UpdatePhase.Checking => UpdateChecking,
            UpdatePhase.Downloading => string.IsNullOrEmpty(version)
                                            ? "Downloading an update."
                                            : string.Create(CultureInfo.CurrentCulture, $"Downloading version {version}."),
            UpdatePhase.Verifying => SubscriptionVerifyingTitle,
            UpdatePhase.Ready => string.IsNullOrEmpty(version)
                                            ? "An update is ready."
                                            : string.Create(CultureInfo.CurrentCulture, $"Version {version} is available."),
            UpdatePhase.Installing => string.IsNullOrEmpty(version)
                                            ? "Installing an update."
                                            : string.Create(CultureInfo.CurrentCulture, $"Installing version {version}."),
            UpdatePhase.Failed => string.IsNullOrEmpty(version) ? SubscriptionCheckFailedTitle : UpdateFailed,
            _ => UpdateUpToDate,
        };
    }

    public static string SessionRemaining(SessionInfo session)
    {
        ArgumentNullException.ThrowIfNull(session);
        // Never render "0 minutes left" to a person who is about to use the grant.
        ulong minutes = Math.Max(1, (session.RemainingMs + 59_999) / 60_000);
        // Rounding up at work: RemainingMs 61,000 gives (61,000 + 59,999) / 60,000 = 2, so "2 more
        // minutes". RemainingMs 30,000 gives 1, so "1 more minute".
        string unit = minutes == 1 ? "minute" : "minutes";
        string left = string.Create(CultureInfo.InvariantCulture, $"{minutes} more {unit}");
        // General scope is worded as a full unlock; every other scope is worded as the Youth-only
        // unlock.
        return session.Scope == SessionScope.General
            ? "Unlocked for " + left + "."
            : "Youth settings unlocked for " + left + ".";
    }

    public static string SessionOpened(ServiceStatus? status)
    {
        // Without session details, the fallback sentence gives no time. With them, the
        // remaining-time sentence comes from SessionRemaining.
        SessionInfo? session = status?.Session;
        return session is null ? "Settings are unlocked. Make your changes now." : SessionRemaining(session) + " Make your changes now.";
    }
}
