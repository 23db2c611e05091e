/*
 * Builds the English sentences the control panel shows for moving an account to this PC, for
 * weekly schedules, for lock and unlock timers, for shield reports and sensitivity suggestions,
 * and for preferences. Almost every method is a pure function from a PlaceSummary, PlacePartner,
 * ServiceStatus or plain numbers to a string or a list of lines, with no shared state. The move
 * helpers reuse private pieces (MovePartnerName, MoveRecovery, Names, Told, Emails, Unconfirmed,
 * Join), so the people named as emailed agree across the consequences line, the help text and the
 * dialog. Numbers are formatted with the invariant culture, except the frozen end date, which
 * follows the user's culture and local time.
 */
using System.Globalization;

using static System.Globalization.CultureInfo;
using System.Runtime.CompilerServices;

namespace TalbeRia.ControlPanel;

/// <summary>English wording for the adults the app speaks to.</summary>
public static partial class CustomerCopy
{
    /// <summary>
    /// Only RevealBlocked.Tier2 gets its own wording; every other value falls through to the delay
    /// wording.
    /// </summary>
    public static string ReportPreviewBlocked(RevealBlocked why) =>
        why == RevealBlocked.Tier2 ? ReportPreviewBlockedTier2 : ReportPreviewBlockedDelay;

    /// <summary>
    /// The sentence describes the mode being switched to: Informed keeps the master password and
    /// wait, with the partner told of each change, while any other target makes the partner's code
    /// the only way to lower protection.
    /// </summary>
    public static string CmModeSwitchBody(PartnerMode to) =>
        to == PartnerMode.Informed
            ? "You'll unlock changes with your master password, after your wait. Your partner is told about each one."
            : "Lowering protection will take a code from your partner. Your master password and wait won't be enough.";

    /// <summary>
    /// Any target other than Informed gets the shorter sentence.
    /// </summary>
    public static string CmModeSwitchBack(PartnerMode to) =>
        to == PartnerMode.Informed
            ? "This switch takes your partner's code. Switching back applies at once."
            : "Switching back takes your partner's code.";

    /// <summary>
    /// Only a switch to Informed asks for the partner's code on the button; every other target
    /// reuses the ShieldsSwitch label.
    /// </summary>
    public static string CmModeSwitchGo(PartnerMode to) =>
        to == PartnerMode.Informed ? "Enter partner's code" : ShieldsSwitch;

    /// <summary>
    /// Yields four lines for any mode other than Informed and three for Informed, because the
    /// opening line about lowering protection is added only when the partner's code is needed.
    /// </summary>
    public static IReadOnlyList<string> CmPartnerFacts(string partner, PartnerMode mode)
    {
        // Every fact uses this one name, and the sentences that open with it pass it through
        // Capital first.
        var name = PartnerOrDefault(partner);
        List<string> facts = [];
        if (mode != PartnerMode.Informed)
            facts.Add("Lowering protection takes a code from " + name + ".");
        facts.Add(Capital(name) + " is told about changes to your adult-content protection.");
        facts.Add(Capital(name) + " is told if TalbeRia is tampered with or this PC goes quiet.");
        facts.Add("Leaving accountability, changing your partner or uninstalling takes a code from " + name + ".");
        return facts;
    }

    /// <summary>
    /// Returns the trimmed first name, so a first name of only spaces falls back to the unnamed
    /// wording; start picks the fallback that can open a sentence.
    /// </summary>
    public static string MovePartnerName(PlacePartner partner, bool start = false)
    {
        ArgumentNullException.ThrowIfNull(partner);
        var trimmed = partner.FirstName.Trim();
        // With a blank name and start true the result is MovePartnerUnnamedStart, otherwise
        // MovePartnerUnnamed.
        return trimmed.Length > 0 ? trimmed : start ? MovePartnerUnnamedStart : MovePartnerUnnamed;
    }

    /// <summary>
    /// Gives the plain phrase when RecoveryMasked is null or empty; otherwise it appends a comma
    /// and the EmailMask.Of output, so the phrase reads "the recovery email, " followed by that
    /// output. start only capitalizes the phrase.
    /// </summary>
    public static string MoveRecovery(PlaceSummary summary, bool start = false)
    {
        ArgumentNullException.ThrowIfNull(summary);
        var named = start ? "The recovery email" : "the recovery email";
        var masked = summary.RecoveryMasked;
        return masked is { Length: > 0 } ? $"{named}, {EmailMask.Of(masked)}" : named;
    }

    /// <summary>
    /// MoveLeadInUse is chosen only when there is no partner and the Youth profile is not armed; a
    /// saved partner or an armed Youth profile picks MoveLeadSaved.
    /// </summary>
    public static string MoveLead(PlaceSummary place)
    {
        ArgumentNullException.ThrowIfNull(place);
        return place.Partner is null && !place.YouthArmed ? MoveLeadInUse : MoveLeadSaved;
    }

    public static string MoveFrozenBody(PlaceFrozen frozen)
    {
        ArgumentNullException.ThrowIfNull(frozen);
        // Clamping to the last instant a DateTimeOffset holds keeps a later end from throwing and a
        // ulong above long.MaxValue from turning into a negative time. The date is formatted in the
        // user's current culture and local time zone.
        var until = frozen.UntilMs is { } ms
            ? " on " + DateTimeOffset.FromUnixTimeMilliseconds(
                (long)Math.Min(ms, (ulong)DateTimeOffset.MaxValue.ToUnixTimeMilliseconds())).ToLocalTime()
                .ToString("dddd, MMMM d, yyyy 'at' h:mm tt", CurrentCulture)
            : string.Empty;
        // With no UntilMs the date part is empty and the sentence simply ends after "ends".
        return $"Your account can move after the Ulysses Contract ends{until}.";
    }

    /// <summary>
    /// Tier 0 and tier 1 without a delay use fixed notes; tier 1 with a delay names the wait, so
    /// DelayMinutes 90 reads "Changes wait 90 minutes first." and 120 reads "Changes wait 2 hours
    /// first."
    /// </summary>
    public static string MoveTierNote(PlaceSummary summary)
    {
        ArgumentNullException.ThrowIfNull(summary);
        // Any tier other than 0 and 1 falls to the last arm, which names the partner or, with no
        // partner saved, the unnamed fallback.
        return summary.Tier switch
        {
            0 => MoveTier0Note,
            1 when summary.DelayMinutes > 0 =>
                $"The master password unlocks settings. Changes wait {Minutes(summary.DelayMinutes)} first.",
            1 => MoveTier1Note,
            _ => $"Lowering protection takes a code from {(summary.Partner is { } p ? MovePartnerName(p) : MovePartnerUnnamed)}.",
        };
    }

    /// <summary>
    /// The address always passes through EmailMask.Of; an unconfirmed partner gets a second
    /// sentence after it.
    /// </summary>
    public static string MovePartnerNote(PlacePartner partner)
    {
        ArgumentNullException.ThrowIfNull(partner);
        var address = EmailMask.Of(partner.EmailMasked);
        return partner.Confirmed ? address : address + ". Has not confirmed yet.";
    }

    /// <summary>
    /// MoveRecovery is called without start, so the phrase stays lowercase in mid-sentence and a
    /// null summary throws there.
    /// </summary>
    public static string MoveYouthNote(PlaceSummary summary) =>
        $"Youth alerts go to {MoveRecovery(summary)}.";

    /// <summary>
    /// Zero days turns the setting off; only 1 takes the singular, and a byte caps the count at
    /// 255.
    /// </summary>
    public static string MoveSilenceValue(byte days) => days switch
    {
        0 => "Off",
        1 => "After 1 day without contact",
        _ => $"After {days} days without contact",
    };

    /// <summary>
    /// Without a partner the quiet-PC notice goes to the recovery email instead.
    /// </summary>
    public static string MoveSilenceNote(PlaceSummary summary)
    {
        ArgumentNullException.ThrowIfNull(summary);
        var partner = summary.Partner;
        return partner is null
            ? "Then the recovery email is told this PC went quiet."
            : $"Then {MovePartnerName(partner)} is told this PC went quiet.";
    }

    /// <summary>The consequences list: names exactly who the move emails.</summary>
    public static string MoveEffectMail(PlaceSummary place)
    {
        // Traced cases: a confirmed partner plus an armed Youth profile gives the partner's name,
        // "and", the recovery phrase, a comma and "are emailed"; a confirmed partner alone gives
        // "is emailed".
        ArgumentNullException.ThrowIfNull(place);
        // start: true lets the recovery phrase or the unnamed fallback open the sentence when no
        // confirmed partner comes first.
        var told = Told(place, start: true);
        // Join drops an empty half, so an unconfirmed partner with no Youth profile yields only
        // the "so no one is emailed" sentence, and no partner and no Youth profile yields an empty
        // string.
        return Join(
            told.Length > 0
                ? $"{told} {(Emails(place) > 1 ? "are" : "is")} emailed whichever you choose."
                : string.Empty,
            Unconfirmed(place, told.Length == 0));
    }

    /// <summary>Restore help: the closing line names who is told of the move.</summary>
    public static string MoveRestoreHelp(PlaceSummary place)
    {
        // Four cases by partner and Youth profile; a partner is said to be told of the move only
        // when confirmed, and with neither saved, a nonzero tier or an active freeze gives the
        // commitment line while Tier 0 keeps the saved settings.
        ArgumentNullException.ThrowIfNull(place);
        var partner = place.Partner;
        var youth = place.YouthArmed;
        // The name is built with start: true because it opens the sentence in each partner branch.
        var name = partner is null ? string.Empty : MovePartnerName(partner, start: true);
        var confirmed = partner is { Confirmed: true };
        // A partner plus the Youth profile is tested first, so the partner-only branch below can
        // assume the profile is off.
        return partner is not null && youth
            ? !confirmed
                ? $"This PC takes the commitment above, with the Youth profile on. {name} stays your partner. "
                  + "The recovery email is told your account moved to this PC."
                : $"This PC takes the commitment above, with the Youth profile on. {name} stays your partner. "
                  + $"{name} and the recovery email are told your account moved to this PC."
            : partner is not null
                ? !confirmed
                    ? $"This PC takes the commitment above. {name} stays your partner."
                    : $"This PC takes the commitment above. {name} stays your partner and is told your account moved to this PC."
                : youth
                    ? "This PC takes the commitment above, with the Youth profile on. "
                      + "The recovery email is told your account moved to this PC."
                    : place.Tier != 0 || place.Frozen is not null
                        ? "This PC takes the commitment above."
                        : "This PC takes the settings saved with your account and stays at Tier 0.";
    }

    /// <summary>Start fresh help, naming only the partner and profile that are saved.</summary>
    public static string MoveFreshHelp(PlaceSummary place)
    {
        // Mirrors MoveRestoreHelp for starting over: the partner sentence comes from
        // PartnerRemovedSentence, so the emailing claim again depends on confirmation.
        ArgumentNullException.ThrowIfNull(place);
        var partner = place.Partner;
        var youth = place.YouthArmed;
        // gone stays empty without a partner, and the branches that use it only run when a partner
        // exists.
        var gone = partner is null ? string.Empty : PartnerRemovedSentence(partner);
        return partner is not null && youth
            ? $"This PC starts at Tier 0 with none of these settings and no Youth profile. {gone} "
              + "The recovery email is told Youth alerts have stopped."
            : partner is not null
                ? $"This PC starts at Tier 0 with none of these settings. {gone}"
                : !youth
                    ? "This PC starts at Tier 0 with the default settings."
                    : "This PC starts at Tier 0 with none of these settings and no Youth profile. "
                      + "The recovery email is told Youth alerts have stopped.";
    }

    /// <summary>
    /// The partner plus Youth case is tested first; whenever no partner is saved the third title is
    /// used.
    /// </summary>
    public static string MoveDialogTitle(PlaceSummary place)
    {
        ArgumentNullException.ThrowIfNull(place);
        // Both partner branches use the mid-sentence form of the name, since the name follows
        // "without".
        return place.Partner is { } partner && place.YouthArmed
            ? "Start fresh without " + MovePartnerName(partner) + " and without the Youth profile?"
            : place.Partner is { } alone
                ? "Start fresh without " + MovePartnerName(alone) + " as your partner?"
                : "Start fresh without the Youth profile?";
    }

    /// <summary>
    /// The opening line is always present; a partner line and a Youth line follow only when each
    /// applies, so the list holds one to three lines.
    /// </summary>
    public static IReadOnlyList<string> MoveDialogBody(PlaceSummary place)
    {
        ArgumentNullException.ThrowIfNull(place);
        List<string> lines = ["This PC will start at Tier 0, with none of the settings saved with your account."];
        if (place.Partner is { } partner)
        {
            var name = MovePartnerName(partner, start: true);
            // The partner is said to be emailed only when confirmed, matching Emails and
            // PartnerRemovedSentence.
            lines.Add(partner.Confirmed
                ? $"{name} will be emailed and removed as your accountability partner."
                : $"{name} will be removed as your accountability partner.");
        }

        if (place.YouthArmed)
            lines.Add($"The Youth profile will not be on this PC, and Youth alerts stop. {MoveRecovery(place, start: true)}, is told.");
        return lines;
    }

    /// <summary>
    /// Follows the same branch order as MoveDialogTitle, so the acknowledgement always matches the
    /// title shown above it.
    /// </summary>
    public static string MoveDialogAck(PlaceSummary place)
    {
        ArgumentNullException.ThrowIfNull(place);
        return place.Partner is { } partner && place.YouthArmed
            ? "Remove " + MovePartnerName(partner) + " as my partner and start without the Youth profile"
            : place.Partner is { } alone
                ? "Remove " + MovePartnerName(alone) + " as my accountability partner"
                : "Start without the Youth profile";
    }

    /// <summary>
    /// Shared wording for MoveFreshHelp; as in the dialog, only a confirmed partner is said to be
    /// emailed.
    /// </summary>
    private static string PartnerRemovedSentence(PlacePartner partner)
    {
        var name = MovePartnerName(partner, start: true);
        return partner.Confirmed
            ? $"{name} will be emailed and removed as your partner."
            : $"{name} will be removed as your partner.";
    }

    /// <summary>
    /// Adds a trailing comma only when the Youth profile is armed and names is not empty, so the
    /// recovery address is set off before the verb.
    /// </summary>
    private static string Told(PlaceSummary summary, bool start)
    {
        var names = Names(summary, start);
        return !summary.YouthArmed || names.Length == 0 ? names : names + ",";
    }

    /// <summary>
    /// Only a confirmed partner is named; with the Youth profile armed and no confirmed partner the
    /// recovery phrase leads, capitalized when start is set, and after a partner it stays lowercase
    /// following "and".
    /// </summary>
    private static string Names(PlaceSummary summary, bool start)
    {
        var partner = summary.Partner is { Confirmed: true } p ? MovePartnerName(p, start) : string.Empty;
        // Without the Youth profile the result is just the partner name, or empty when there is no
        // confirmed partner.
        if (!summary.YouthArmed) return partner;
        return partner.Length > 0
            ? $"{partner} and {MoveRecovery(summary)}"
            : MoveRecovery(summary, start);
    }

    /// <summary>
    /// Counts the same people Names lists, from 0 to 2, so MoveEffectMail picks "is" for one and
    /// "are" for two.
    /// </summary>
    private static int Emails(PlaceSummary summary) =>
        (summary.Partner is { Confirmed: true } ? 1 : 0) + (summary.YouthArmed ? 1 : 0);

    /// <summary>
    /// Empty unless a partner exists and has not confirmed; alone says whether anyone else was
    /// named before this sentence.
    /// </summary>
    private static string Unconfirmed(PlaceSummary summary, bool alone)
    {
        if (summary.Partner is not { Confirmed: false } partner) return string.Empty;
        var name = MovePartnerName(partner, start: true);
        // When someone else is named the partner is mentioned a second time in the mid-sentence
        // form, after "so".
        return alone
            ? $"{name} has not confirmed as your partner yet, so no one is emailed."
            : $"{name} has not confirmed as your partner yet, so {MovePartnerName(partner)} is not emailed.";
    }

    /// <summary>
    /// Puts a single space between two non-empty parts and returns the other part unchanged when
    /// either is empty.
    /// </summary>
    private static string Join(string first, string second) => first.Length == 0
        ? second
        : second.Length == 0 ? first : $"{first} {second}";

    /// <summary>Whole minutes, or whole hours when the delay divides evenly into them.</summary>
    private static string Minutes(uint minutes) => minutes switch
    {
        < 60 when minutes == 1 => "1 minute",
        < 60 => $"{minutes} minutes",
        60 => "1 hour",
        _ when minutes % 60 != 0 => $"{minutes} minutes",
        _ => $"{minutes / 60} hours",
    };

    /// <summary>
    /// The caller supplies the display name; the suffix is appended as is.
    /// </summary>
    public static string SchWeekLockedName(string name) => $"{name}, can't be changed while it runs";

    /// <summary>Every running schedule is named outright.</summary>
    public static string SchWeekRunning(IReadOnlyList<string> names)
    {
        // Zero names use the fixed wording; two or more are joined with " and " throughout, so
        // three names read "A and B and C are running now."
        ArgumentNullException.ThrowIfNull(names);
        return names.Count switch
        {
            0 => SchWeekRunningNone,
            1 => names[0] + " is running now.",
            _ => string.Join(" and ", names) + " are running now.",
        };
    }

    /// <summary>The subtitle: what is running now, then how the week is drawn.</summary>
    public static string SchWeekDescription(IReadOnlyList<string> running) =>
        SchWeekRunning(running) + " Midnight to midnight, in this PC's time.";

    /// <summary>
    /// Builds one entry for SchWeekOverlap's list.
    /// </summary>
    public static string SchWeekPair(string first, string second) => first + " with " + second;
    /// <summary>
    /// Entries are separated by semicolons and the sentence always ends with a period, even when
    /// the list is empty.
    /// </summary>
    public static string SchWeekOverlap(IReadOnlyList<string> pairs)
    {
        ArgumentNullException.ThrowIfNull(pairs);
        return "Where schedules overlap, you get everything either one adds. This week: "
            + string.Join("; ", pairs) + ".";
    }

    /// <summary>"1 schedule" for exactly one, "N schedules" otherwise.</summary>
    public static string SchCount(int count) => count == 1
        ? "1 schedule"
        : count.ToString(InvariantCulture) + " schedules";

    /// <summary>
    /// The caller supplies the remaining-time text, such as the result of Left.
    /// </summary>
    public static string SchEndsIn(string left) => "Ends in " + left;

    /// <summary>A running schedule says when it ends, never when it starts.</summary>
    public static string SchStatusOn(string when) => "On now, through " + when + ".";
    /// <summary>
    /// Used for a schedule that starts later on the same day; SchStatusStarts carries the full day
    /// and time.
    /// </summary>
    public static string SchStatusStartsToday(string time) => "Starts today at " + time + ".";
    public static string SchStatusStarts(string when) => "Starts " + when + ".";
    /// <summary>
    /// Shown when a schedule's zone differs from this PC's.
    /// </summary>
    public static string SchZoneOther(string zone) =>
        "This PC is on " + zone + ". The week above shows this schedule in this PC's time.";
    public static string SchAddsCategory(string category) => "Category: " + category;
    public static string SchAddsBlock(string platform) => "Block: " + platform;
    public static string SchLockedValueRunning(string when) =>
        "Can't be changed until " + when;
    public static string SchLockedNote(string need) =>
        "Editing or removing it between its hours needs " + need + ".";
    public static string SchBadgeFrozenTip(string when) =>
        "Refused until " + when + ".";
    public static string SchBadgeTip(string need) =>
        "This lowers protection, so it needs " + need + ".";
    public static string SchDaysOne(string day) => "Every " + day;
    public static string SchDaysRange(string first, string last) => first + " to " + last;
    /// <summary>
    /// pastMidnight adds the next-day phrase, chosen by endsBeforeNoon: "10 PM", "6 AM", true, true
    /// reads "10 PM through 6 AM the next morning".
    /// </summary>
    public static string SchHoursRange(string start, string end,
                                       bool pastMidnight, bool endsBeforeNoon) =>
        start + " through " + end + (pastMidnight
            ? " " + (endsBeforeNoon ? "the next morning" : "the next day")
            : string.Empty);
    /// <summary>
    /// Curly quotes wrap the schedule name here and in the other title and label strings below.
    /// </summary>
    public static string SchRemoveTitle(string name) => "Remove “" + name + "”?";
    public static string SchRemoveLockedLabel(string name) =>
        "Remove the locked schedule “" + name + "”";
    public static string SchRunningRefusedTitle(string when) =>
        "Frozen until " + when;
    /// <summary>
    /// The body states that nothing was changed, so the refusal reads as complete.
    /// </summary>
    public static string SchRunningRefusedBody(string name) =>
        "“" + name + "” can't be changed while it runs, so it can't be edited or removed until it ends. "
        + "No password or partner code opens it. Nothing was changed.";
    /// <summary>
    /// Exactly "Locked hours are on" swaps in the FreezeLockedHoursRefused wording; any other text
    /// opens the sentence as given.
    /// </summary>
    public static string SchFreezeRefusedBody(string what) =>
        what == "Locked hours are on" ? FreezeLockedHoursRefused
        : what + ", so changes that lower protection are refused until it ends. "
          + "No password or partner code opens it. Nothing was changed.";
    public static string SchEditorEditTitle(string name) => "Edit “" + name + "”";
    /// <summary>This schedule's value stays readable, only saving it is held,
    /// so the card says so rather than saying it is frozen.</summary>
    public static string SchEditorLockedDesc(string need) =>
        "This schedule can't be changed while it runs, so saving a change needs " + need + ".";
    public static string SchDaysDesc(string days) => days + ".";
    /// <summary>
    /// The past-midnight sentence explains which day owns an overnight window; without it the line
    /// ends after the off time.
    /// </summary>
    public static string SchSum(string hours, string offTime, bool pastMidnight) =>
        $"Runs {hours}, and turns off at {offTime}." + (pastMidnight
            ? " It runs past midnight, and each window belongs to the day it starts on."
            : string.Empty);
    public static string SchZoneThisPc(string zone) => "This PC: " + zone;
    /// <summary>
    /// end is the caller's text for when the lock ends.
    /// </summary>
    public static string SchLockNow(string end) =>
        "It locks as soon as you save. Until " + end + ", this schedule can't be changed.";
    public static string SchEditLockedLabel(string name) =>
        "Edit the locked schedule “" + name + "”";
    public static string SchLockOffLabel(string name) =>
        "Let “" + name + "” be changed while it runs";
    public static string SchLockNowBody(string name, string when) =>
        $"“{name}” is inside its hours right now. Saving locks it at once, until {when}.";

    /// <summary>One sentence for what a change needs, from the master password
    /// and the partner's name rather than a bare tier.</summary>
    public static string SchNeed(ServiceStatus? status) =>
        status is null ? "your master password"
        : status.PartnerCodeOnly
            ? "a code from " + PartnerOrFallback(status.PartnerName) + ", your accountability partner"
        : status.WaitsToUnlock
            ? "an unlock request and a " + (status.DelayMs / 60000).ToString(InvariantCulture) + "-minute wait"
        : "your master password";

    /// <summary>
    /// Null, empty or whitespace-only names fall back to MovePartnerUnnamed; the null-forgiving
    /// operator only silences the compiler once the check has passed.
    /// </summary>
    private static string PartnerOrFallback(string? partner) =>
        string.IsNullOrWhiteSpace(partner) ? MovePartnerUnnamed : partner!;

    /// <summary>The reason line on a refused save.</summary>
    public static string SaveNotSavedBecause(string reason)
    {
        // A null reason throws rather than producing "Not saved. " with nothing after it.
        ArgumentNullException.ThrowIfNull(reason);
        return "Not saved. " + reason;
    }

    /// <summary>
    /// Rounds up to whole seconds, so 1 ms shows "0:01", 59,999 ms shows "1:00" and zero shows
    /// "0:00".
    /// </summary>
    public static string Left(ulong milliseconds)
    {
        // Adding 999 before dividing makes this a ceiling division, so any part of a second counts
        // as a full one.
        var seconds = (milliseconds + 999) / 1000;
        // At a day or more minutes are dropped: 90,000,000 ms is 90,000 s, which reads "1 day 1
        // h".
        if (seconds >= 86_400)
        {
            var days = seconds / 86_400;
            return string.Create(InvariantCulture,
                $"{days} {(days == 1 ? "day" : "days")} {seconds % 86_400 / 3_600} h");
        }
        // Under a day, hours and minutes are shown, such as 3,660 s as "1 h 1 min"; under an hour
        // the form is minutes and zero-padded seconds, such as 125 s as "2:05".
        return seconds >= 3_600
            ? string.Create(InvariantCulture, $"{seconds / 3_600} h {seconds % 3_600 / 60} min")
            : string.Create(InvariantCulture, $"{seconds / 60}:{seconds % 60:00}");
    }

    /// <summary>
    /// Null or empty input gives an empty string, so no bare "Version" label is shown.
    /// </summary>
    public static string ShellVersion(string version) =>
        string.IsNullOrEmpty(version) ? string.Empty : "Version " + version;

    /// <summary>
    /// The tier is clamped into 1 to 2, so 0 displays as Tier 1 and 3 as Tier 2.
    /// </summary>
    public static string LockRowTitle(int tier, string what) =>
        string.Create(InvariantCulture, $"Tier {Math.Clamp(tier, 1, 2)} · {what}");
    /// <summary>
    /// Shares Left's rounding up, so a lock never shows "0:00 left" while any time remains.
    /// </summary>
    public static string LockFrozenSub(ulong leftMs) => Left(leftMs) + " left";
    /// <summary>
    /// Uses the same clamp as LockRowTitle so the tooltip and the row agree.
    /// </summary>
    public static string LockUnlockedTip(int tier) =>
        string.Create(InvariantCulture, $"Tier {Math.Clamp(tier, 1, 2)}. {UnlockSessionBody}");
    /// <summary>
    /// Reuses LockUnlockedSub, so the announcement and the visible subtitle carry the same time.
    /// </summary>
    public static string LockUnlockedAnnounce(string what, ulong leftMs) =>
        what + ". " + LockUnlockedSub(leftMs) + ".";
    public static string LockUnlockedSub(ulong leftMs) => "Relocks in " + Left(leftMs);
    public static string LockWaitingSub(ulong leftMs) => "Ready in " + Left(leftMs);

    /// <summary>
    /// Each meter label passes the template and its named values to Fill, with numbers formatted by
    /// Count.
    /// </summary>
    public static string ReportMeterPage(int score) =>
        Fill("This page {score}", ("score", Count(score)));
    public static string ReportMeterLine(int line) =>
        Fill("Your line {line}", ("line", Count(line)));
    public static string ReportMeterLineYouth(int line) =>
        Fill("The profile's line {line}", ("line", Count(line)));
    public static string ReportMeterLineFixed(int line) =>
        Fill("The line {line}", ("line", Count(line)));
    public static string ReportMeterPass(int line) =>
        Fill("{line} would let it through", ("line", Count(line)));
    public static string ReportMeterMost(int line) =>
        Fill("Most lenient line {line}", ("line", Count(line)));
    /// <summary>
    /// Score and line go in as two named values in a single call.
    /// </summary>
    public static string ReportMeterName(int score, int line) =>
        Fill("Page score {score}, line {line}. The shield closes a page at or above the line.",
            ("score", Count(score)), ("line", Count(line)));

    /// <summary>
    /// N0 under the invariant culture groups thousands with commas, so 1234 reads "1,234 / 1,000".
    /// </summary>
    public static string ReportCommentCount(int n) =>
        string.Create(InvariantCulture, $"{n:N0} / 1,000");

    /// <summary>
    /// Exactly 1 takes the singular; every other value, zero included, takes the plural template.
    /// </summary>
    public static string ReportPreviewShown(int seconds) => seconds == 1
        ? "Shown for 1 second"
        : Fill("Shown for {n} seconds", ("n", Count(seconds)));

    /// <summary>
    /// The time goes through Clock, so a negative count shows as "0:00".
    /// </summary>
    public static string ReportShotLeft(int seconds) =>
        Fill("Screenshot available for {time}", ("time", Clock(seconds)));

    public static string ReportSentLine(string code) => Fill("Report {code} sent.", ("code", code));

    public static string ReportHistoryHeader(int n) => Fill("Reports you sent ({n})", ("n", Count(n)));

    /// <summary>
    /// shieldName is inserted as given, between "the" and the score.
    /// </summary>
    public static string SuggestClosed(string shieldName, int score, int line) =>
        Fill("Closed by the {shield}. Page score {score}; your line is {line}.",
            ("shield", shieldName), ("score", Count(score)), ("line", Count(line)));

    /// <summary>
    /// The same template serves every shield; name and word come from the caller.
    /// </summary>
    public static string SuggestSet(string name, int to, string word) =>
        Fill("Set {name} sensitivity to {to} ({word}) or more lenient to allow pages like this.",
            ("name", name), ("to", Count(to)), ("word", word));

    /// <summary>
    /// The value 80 and its word are fixed in the text, as the most lenient setting.
    /// </summary>
    public static string SuggestSetMost(string name) =>
        Fill("Set {name} sensitivity to 80 (Lenient), the most lenient setting, to allow pages like this.",
            ("name", name));

    /// <summary>
    /// EarlyIntent and Youth get their own sentences; every other ShieldId gets the for-fun
    /// wording, and the value is filled in only after a sentence is picked.
    /// </summary>
    public static string SuggestTradeoff(ShieldId shield, int to)
    {
        var sentence = shield switch
        {
            ShieldId.EarlyIntent =>
                "At {to} the shield judges how immodest a page is less strictly, so milder content stays open.",
            ShieldId.Youth =>
                "At {to} Youth Shields judge how severe or off-task a page is less strictly, so milder content stays open.",
            _ =>
                "At {to} a check judges whether a page is for fun less strictly, so pages that are less clearly for fun stay open.",
        };
        return Fill(sentence, ("to", Count(to)));
    }

    /// <summary>
    /// Used when no setting would let the page through, so 80 is fixed in the text.
    /// </summary>
    public static string SuggestNoneBody(int score) =>
        Fill("The most lenient line is 80, and this page scored {score}. If this close was a mistake, send the report.",
            ("score", Count(score)));

    /// <summary>
    /// A null score drops the score sentence and keeps only who closed the page.
    /// </summary>
    public static string SuggestClosedPorn(int? score) => score is { } s
        ? Fill("Closed by the Pornography Shield. Page score {score}.", ("score", Count(s)))
        : "Closed by the Pornography Shield.";

    /// <summary>
    /// Youth wording names "the profile's line" rather than "your line".
    /// </summary>
    public static string SuggestClosedYouth(int score, int line) =>
        Fill("Closed by the Youth Shield. Page score {score}; the profile's line is {line}.",
            ("score", Count(score)), ("line", Count(line)));

    public static string SuggestSetYouth(int to, string word) =>
        Fill("Set the profile's sensitivity to {to} ({word}) or more lenient to allow pages like this.",
            ("to", Count(to)), ("word", word));

    public static string SuggestNeed(string need) => Fill("This needs {need}.", ("need", need));

    /// <summary>
    /// States that nothing changes until the user applies the value on the other page.
    /// </summary>
    public static string SuggestOpens(string page, int to) =>
        Fill("It opens the {page} page with {to} proposed. Nothing changes until you apply it there.",
            ("page", page), ("to", Count(to)));

    public static string ShieldsProposedTitle(string word, int to) =>
        Fill("Proposed from your report: {word} · {to}", ("word", word), ("to", Count(to)));

    public static string ShieldsProposedBody(int from) =>
        Fill("Your line is still {from}.", ("from", Count(from)));

    /// <summary>
    /// The button labels carry the number so Apply and Keep are told apart.
    /// </summary>
    public static string ShieldsProposedApply(int to) => Fill("Apply {to}", ("to", Count(to)));

    public static string ShieldsProposedKeep(int from) => Fill("Keep {from}", ("from", Count(from)));

    public static string ShieldsProposedDoneTitle(string word, int to) =>
        Fill("Sensitivity is now {word} · {to}", ("word", word), ("to", Count(to)));

    /// <summary>A clock from seconds that never shows a negative one.</summary>
    private static string Clock(int seconds)
    {
        // Negative input is clamped to zero before splitting, so 125 reads "2:05" and -5 reads
        // "0:00".
        var elapsed = Math.Max(seconds, 0);
        return string.Create(InvariantCulture, $"{elapsed / 60}:{elapsed % 60:00}");
    }
    /// <summary>
    /// Invariant formatting of a long gives plain digits with no group separators.
    /// </summary>
    private static string ShieldsNumber(long value) => value.ToString(InvariantCulture);

    /// <summary>The retention choice, in days.</summary>
    public static string PreferencesRetentionDays(int days) =>
        string.Create(CultureInfo.InvariantCulture, $"{days} days");

    /// <summary>The confirm names the change from one retention to the other.</summary>
    public static string PreferencesRetentionChange(int from, int to) =>
        string.Create(CultureInfo.InvariantCulture,
            $"Keep recent activity for {to} days instead of {from} days");

    /// <summary>
    /// The warning names the new, shorter retention, the one that decides what is erased.
    /// </summary>
    public static string PreferencesRetentionConsequence(int to) =>
        string.Create(CultureInfo.InvariantCulture,
            $"Activity older than {to} days is erased from this PC. It cannot be brought back.");

    public static string PreferencesRetentionTitle(int to) =>
        string.Create(CultureInfo.InvariantCulture, $"Keep only {to} days?");

    /// <summary>
    /// Labels the cancel choice with the retention currently in place.
    /// </summary>
    public static string PreferencesRetentionKeep(int from) =>
        string.Create(CultureInfo.InvariantCulture, $"Keep {from} days");

    /// <summary>The chooser's own word for a channel, never the raw enum, so
    /// "Early" is not what a parent sees on a card.</summary>
    public static string PreferencesChannelName(Channel channel) => channel switch
    {
        Channel.Early => "Pre-release",
        Channel.Stable => ChannelStable,
        _ => Beta,
    };

    /// <summary>The switch names both channels, from first and to second.</summary>
    public static string PreferencesChannelMove(Channel from, Channel to) =>
        "Move from " + PreferencesChannelName(from) + " to " + PreferencesChannelName(to);

    /// <summary>The question set in use, named as it stands.</summary>
    public static string PreferencesWording(string questionSet) =>
        "Decision Engine: " + questionSet;

    /// <summary>The help affordance's wording, naming the version and channel.</summary>
    public static string PreferencesHelpInclude3(string version, string channel) =>
        $"Your version: {version}, {channel} channel.";
}
