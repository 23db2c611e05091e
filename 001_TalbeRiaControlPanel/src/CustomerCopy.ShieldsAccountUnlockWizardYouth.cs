/*
 * Builds the English text the Control Panel shows for shield settings, email code checks, plans
 * and devices, settings files, sign-in errors, updates, the unlock flow, the setup wizard and
 * youth profiles. Every member is a static method that splices its arguments into fixed sentences,
 * so nothing is kept between calls and callers may use them in any order. Shared helpers do the
 * repeated work: numbers pass through ShieldsNumber or Count, clock times through ShieldsWhen,
 * SubscriptionWhen or TimeOfDay, blank partner names fall back through PartnerOrDefault or
 * SubscriptionNeedPartner, and youth strings fill named {tokens} through Fill. Fixed wording used
 * in several places comes from constants elsewhere in the partial class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Customer-facing Control Panel copy. The panel is English-only.
/// </summary>
public static partial class CustomerCopy
{
    public static string ShieldsSubtitleLocked(string need)
    {
        // The need argument is a noun phrase such as the ones ShieldsNeedDelay or
        // ShieldsNeedPartner return, so it must read correctly after "It needs".
        return "It needs " + need + ". Raising protection always applies at once.";
    }

    public static string ShieldsNeedDelay(ulong minutes)
    {
        // Takes whole minutes, unlike SubscriptionNeedRequest and UnlockRequestStep2, which take
        // milliseconds and convert them themselves.
        return "an unlock request and a " + ShieldsNumber((long)minutes) + "-minute wait";
    }

    public static string ShieldsNeedPartner(string partner)
    {
        // A null, empty or whitespace-only partner is handed on as an empty string to
        // SubscriptionNeedPartner, which then returns DashNeedPartnerUnnamed. So both methods give
        // the same fallback for an unnamed partner.
        return string.IsNullOrWhiteSpace(partner)
            ? SubscriptionNeedPartner(string.Empty)
            : "a code from " + partner + ", your accountability partner";
    }

    public static string ShieldsBadgeTip(string need)
    {
        return "This lowers protection, so it needs " + need + ".";
    }

    public static string ShieldsBadgeFrozenTip(string when)
    {
        return "Refused until " + when + ".";
    }

    public static string ShieldsFrozenTipTitle(string when)
    {
        return "Frozen until " + when;
    }

    public static string ShieldsFrozenTipBody(string what)
    {
        // Only an exact, case-sensitive match on "Locked hours are on" gets the prewritten
        // sentence. The general template says "until it ends", which would not agree with the
        // plural "hours". Any other wording, even one that differs only in case, goes to the
        // general template.
        return what == "Locked hours are on"
            ? FreezeLockedHoursRefused
            : what + ", so changes that lower protection are refused until it ends. No password or partner code opens it. Nothing was changed.";
    }

    public static string ShieldsWhen(DateTimeOffset end, DateTimeOffset now)
    {
        // The end time is moved into now's offset first, so both dates are compared in the same
        // zone. Example: if now is 23:00 at +00:00 and end is 00:30 the next day at +02:00, then
        // end becomes 22:30 at +00:00 on the same date, and only the time "10:30 PM" is shown.
        DateTimeOffset local = end.ToOffset(now.Offset);
        // The invariant culture always gives an English AM/PM clock, whatever the machine's
        // regional settings are.
        string time = local.ToString("h:mm tt", CultureInfo.InvariantCulture);
        // A different calendar day, before or after today, gets the weekday and month
        // abbreviations in front of the time. No clock is read here, so the same inputs always
        // give the same text.
        return local.Date == now.Date
            ? time
            : local.ToString("ddd, MMM d, ", CultureInfo.InvariantCulture) + time;
    }

    public static string ShieldsEarlyIntentExplain(int line)
    {
        return "Closes a page when the shield is at least " + ShieldsNumber(line) + "% sure it is suggestive.";
    }

    public static string ShieldsSensitivityValue(string word, int line)
    {
        return word + " · " + ShieldsNumber(line);
    }

    public static string ShieldsSensitivityAccessibleValue(string word, int line)
    {
        return word + ", " + ShieldsNumber(line);
    }

    public static string ShieldsUseRecommended(int line)
    {
        return "Use recommended (" + ShieldsNumber(line) + ")";
    }

    public static string ShieldsLoosenLabel(string name, int from, int to)
    {
        // The from value comes before the to value, so the label describes the change in the order
        // the slider moves.
        return $"Make the {name} more lenient: {ShieldsNumber(from)} to {ShieldsNumber(to)}";
    }

    public static string ShieldsLoosenConsequence(int to)
    {
        // The sentence uses only the new value. For the leave-as-is direction, ShieldsLoosenLabel
        // shows both ends of the change.
        return "It will act only when it is at least " + ShieldsNumber(to) + "% sure, so it judges pages less strictly.";
    }

    public static string ShieldsSliderName(string name)
    {
        return name + " sensitivity";
    }

    // The Shield page's read-only chip while the early-intent lock holds.
    public static string ShieldsEarlyIntentStrictChip(long minutes)
    {
        // Minutes are written straight into the string and do not go through ShieldsNumber, unlike
        // the other Shields counts.
        return $"Closing at once · {minutes} min left";
    }

    public static string ShieldsMainHeld(string time)
    {
        return "A schedule holds Keep me productive on until " + time + ".";
    }

    public static string ShieldsCategoriesCount(int n)
    {
        // The total of 7 is fixed in the text, and n is not checked against it.
        return ShieldsNumber(n) + " of 7 on";
    }

    public static string ShieldsCategoriesSummary(string names)
    {
        // A null names value becomes an empty string rather than failing.
        return names ?? string.Empty;
    }

    public static string ShieldsCategoriesOpenName(int n)
    {
        return "Categories, " + ShieldsNumber(n) + " of 7 on";
    }

    public static string ShieldsCategoriesHeld(string time)
    {
        return "A schedule holds some categories on until " + time + ".";
    }

    public static string ShieldsCategoryOffLabel(string category)
    {
        return "Turn off the " + category + " category";
    }

    public static string ShieldsCategoryOffShieldOff(string category)
    {
        return category + " pages will stay open.";
    }

    public static string ShieldsCategoryName(string category)
    {
        return category + " category";
    }

    public static string ShieldsDistractionExplainMain(int line)
    {
        return "Acts when it is at least " + ShieldsNumber(line) + "% sure a page is only for fun.";
    }

    public static string ShieldsDistractionExplainCategories(int line)
    {
        return "Acts when it is at least " + ShieldsNumber(line) + "% sure a page belongs to a category you turned on.";
    }

    public static string ShieldsGracePeriodLabel(double from, double to)
    {
        // The double values are cast to long, which drops any fraction toward zero, so 2.9 seconds
        // is shown as 2.
        return $"Lengthen the grace period: {ShieldsNumber((long)from)} to {ShieldsNumber((long)to)} seconds";
    }

    public static string ShieldsAboutOpenName(int n)
    {
        return "About your work, " + ShieldsNumber(n) + " of 7 items";
    }

    public static string ShieldsAboutListLine(string items)
    {
        // A null list gives an empty line here, the same as in ShieldsCategoriesSummary.
        return items ?? string.Empty;
    }

    public static string ShieldsAboutListLineMore(string items, int n)
    {
        // No null guard is applied here. Concatenation treats a null items value as empty, which
        // leaves the text starting with " and".
        return items + " and " + ShieldsNumber(n) + " more";
    }

    public static string ShieldsAboutSummary(int n)
    {
        return ShieldsNumber(n) + " of 7";
    }

    public static string ShieldsAboutReviewTag(int n)
    {
        return ShieldsNumber(n) + " to review";
    }

    public static string ShieldsAboutItemName(string item, int position, int count)
    {
        return $"{item}, {ShieldsNumber(position)} of {ShieldsNumber(count)}";
    }

    public static string ShieldsAboutSuggestLong(string text)
    {
        return "That is long for a keyword. Suggested: " + text;
    }

    public static string ShieldsAboutRemoved(string item)
    {
        return "Removed " + item + ".";
    }

    public static string ShieldsAboutRemoveName(string item)
    {
        return "Remove " + item;
    }

    public static string ShieldsAboutPresetAdded(int added)
    {
        return "Added " + ShieldsNumber(added) + ".";
    }

    public static string ShieldsAboutPresetSkipped(int added, int skipped)
    {
        // The wording "up to 7" matches the fixed total used by ShieldsAboutSummary and
        // ShieldsAboutOpenName.
        return $"Added {ShieldsNumber(added)}. Skipped {ShieldsNumber(skipped)}: you can add up to 7.";
    }

    public static string ShieldsAboutAddLabel(string item)
    {
        return "Add “" + item + "” to About your work";
    }

    public static string ShieldsAboutAddManyLabel(int n)
    {
        return "Add " + ShieldsNumber(n) + " items to About your work";
    }

    public static string ShieldsYouthTagArmed(int n)
    {
        // Only exactly 1 is singular, so 0 reads as "profiles armed".
        return ShieldsNumber(n) + (n == 1 ? " profile armed" : " profiles armed");
    }

    public static string ShieldsYouthArmedLine(string profile, string accounts)
    {
        return profile + " is armed on " + accounts + ". There, Youth Shields replace the Distraction Shield.";
    }

    public static string ShieldsCoolOffSentence(long count, long window, long block)
    {
        return $"After {ShieldsNumber(count)} closes within {ShieldsNumber(window)} minutes, block that site or app for {ShieldsNumber(block)} minutes.";
    }

    public static string ShieldsCoolOffOff(long count, long window, long block)
    {
        // This is the same three values as ShieldsCoolOffSentence, phrased as a description for
        // when the feature is off.
        return $"Off. When on: {ShieldsNumber(count)} closes within {ShieldsNumber(window)} minutes block that site or app for {ShieldsNumber(block)} minutes.";
    }

    public static string ShieldsCoolOffLoosenCount(long from, long to)
    {
        return "Loosen Cool Off: closes " + ShieldsNumber(from) + " to " + ShieldsNumber(to);
    }

    public static string ShieldsCoolOffLoosenWindow(long from, long to)
    {
        return "Loosen Cool Off: window, minutes " + ShieldsNumber(from) + " to " + ShieldsNumber(to);
    }

    public static string ShieldsCoolOffLoosenBlock(long from, long to)
    {
        return "Loosen Cool Off: block, minutes " + ShieldsNumber(from) + " to " + ShieldsNumber(to);
    }

    public static string ShieldsPlatformsHeld(string time)
    {
        return "A schedule holds some blocks until " + time + ".";
    }

    public static string ShieldsPlatformRemoveLabel(string platform)
    {
        return "Remove the " + platform + " block";
    }

    public static string ShieldsPlatformRemoveConsequence(string platform)
    {
        return platform + " will open again. Your shields still judge what is on it.";
    }

    public static string ShieldsExcludedRemoveLabel(string app)
    {
        return "Remove " + app + " from Excluded apps";
    }

    public static string ShieldsExcludedPlatform(string platform)
    {
        // This is the refusal text for adding an app. ShieldsExcludedNowPlatform covers a platform
        // app that is already shown as checked.
        return platform + " apps can't be excluded.";
    }

    public static string ShieldsExcludedConfirm(string app)
    {
        return "Exclude " + app + "?";
    }

    public static string ShieldsExcludedConsequence(string app)
    {
        return "TalbeRia won't check or filter anything in " + app + ".";
    }

    public static string ShieldsExcludedAddLabel(string app)
    {
        return "Exclude " + app;
    }

    public static string ShieldsExcludedNowPlatform(string platform)
    {
        return platform + " apps can't be excluded, so it's checked.";
    }

    public static string CheckEmailBody(string maskedEmail)
    {
        return "We sent a message to " + maskedEmail + ".";
    }

    // One space between the words, with ONLY the first letter raised.
    public static string CheckEmailWords(IReadOnlyList<string> words)
    {
        // A null list throws at once. Each element is turned into a string by the lambda below.
        ArgumentNullException.ThrowIfNull(words);
        return string.Join(" ", words.Select(static word =>
        {
            // An empty word stays empty but still counts in the join. For example, ["", "code"]
            // becomes " Code", with a leading space.
            if (word.Length == 0)
            {
                return word;
            }
            // The invariant culture keeps 'i' as 'I' under any locale. The rest of the word is
            // copied as it is, so "check", "your", "inbox" becomes "Check Your Inbox", and "eMAIL"
            // becomes "EMAIL".
            char first = char.ToUpper(word[0], CultureInfo.InvariantCulture);
            return first + word[1..];
        }));
    }

    // The code reads better split: 251200 becomes 251 200. Anything that is not
    // six characters passes through unchanged.
    public static string GroupedCode(string code)
    {
        ArgumentNullException.ThrowIfNull(code);
        // Length is the only test, and characters are not checked to be digits, so "ab12cd"
        // becomes "ab1 2cd".
        return code.Length == 6
            ? code[..3] + " " + code[3..]
            : code;
    }

    public static string CheckEmailClipboard(string code)
    {
        return "Use code " + GroupedCode(code) + " from your clipboard?";
    }

    public static string CheckEmailErrCodeWrong(int n)
    {
        // Only n equal to 1 uses "try". Zero and negative values use the plural form.
        return n == 1 ? "That code isn't right. 1 try left." : $"That code isn't right. {n} tries left.";
    }

    public static string PlanName(AccountPlan plan)
    {
        // Any value not matched by the three named arms falls to "Free access", including a number
        // cast to the enum that has no name.
        return plan switch
        {
            AccountPlan.Personal => "Personal",
            AccountPlan.Family => "Family",
            AccountPlan.Beta => "Beta",
            _ => "Free access",
        };
    }

    public static string PlanFullBody(AccountPlan plan, uint places)
    {
        // The places count fills both slots, so the sentence always says every covered device is
        // signed in.
        return $"{PlanName(plan)} covers {places} devices, and all {places} are signed in. Sign out on one of them to free its place. This PC will finish signing in by itself.";
    }

    public static string PlanFullProtectedBody(AccountPlan plan, uint places)
    {
        return $"{PlanName(plan)} covers {places} devices, and all {places} are signed in and protected. To add this PC, move to a bigger plan.";
    }

    public static string SignedInText(AccountPlan plan)
    {
        return "You're signed in. This PC is protected under " + PlanName(plan) + ".";
    }

    public static string AccountSignedInAs(string maskedEmail)
    {
        return "Signed in as " + maskedEmail;
    }

    public static string AccountPlanLine(AccountPlan plan, uint used, uint places)
    {
        return $"{PlanName(plan)} · {used} of {places} devices";
    }

    public static string AccountOverPlan(uint places, uint n, string date)
    {
        // Here n is how many devices still have to sign out. The date arrives already formatted,
        // for example by AccountDate.
        return $"Your plan now covers {places} devices. Sign out on {n} more by {date}. After that, the devices used most recently keep protection, protected ones first.";
    }

    public static string AccountPlanEnded(string date)
    {
        return "Your plan ended on " + date + ". Protection is off on this PC.";
    }

    // Rendered in the given zone.
    public static string AccountDate(DateTimeOffset moment, TimeZoneInfo zone)
    {
        ArgumentNullException.ThrowIfNull(zone);
        // Converting into the zone before formatting matters: a moment at 01:00 UTC falls on the
        // previous day in any zone behind UTC. ConvertTime applies that zone's daylight-saving
        // rules for the moment it is given.
        return TimeZoneInfo.ConvertTime(moment, zone).ToString("MMMM d, yyyy", SignInEnglish);
    }

    // `now` is passed in for the same reason as ShieldsWhen.
    public static string DevicesSeen(DateTimeOffset seen, DateTimeOffset now)
    {
        // A seen time later than now gives a negative span. That is below one minute, so it reads
        // "just now".
        TimeSpan ago = now - seen;
        // Each branch is checked in order, and the cast to int drops fractions. For example, 59.9
        // minutes gives "59 minutes ago", 90 minutes gives "1 hour ago", 150 minutes gives "2
        // hours ago", and 47 hours gives "1 day ago".
        var when = ago.TotalMinutes < 1 ? "just now"
            : ago.TotalMinutes < 2 ? "1 minute ago"
            : ago.TotalHours < 1 ? $"{(int)ago.TotalMinutes} minutes ago"
            : ago.TotalHours < 2 ? "1 hour ago"
            : ago.TotalDays < 1 ? $"{(int)ago.TotalHours} hours ago"
            : ago.TotalDays < 2 ? "1 day ago"
            : $"{(int)ago.TotalDays} days ago";
        return "Seen " + when;
    }

    public static string DevicesRemoveConfirm(string name)
    {
        return "Remove " + name + "? It will be signed out the next time it connects.";
    }

    public static string SettingsFileName(DateOnly day)
    {
        // The year-month-day invariant format keeps separators fixed across locales and makes file
        // names sort by date. SettingsFileExtension is added at the end.
        return "TalbeRia settings " + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            + SettingsFileExtension;
    }

    public static string SettingsFileImported(uint n)
    {
        return $"Imported {n} settings.";
    }

    public static string SettingsFileSkipped(uint n, int m)
    {
        // The imported count n is a uint and the skipped count m is an int. Both are written with
        // default interpolation.
        return $"Imported {n} settings. {m} were skipped because they would loosen protection while this PC is protected:";
    }

    public static string SettingsFileNotSet(uint n, int m)
    {
        return $"Imported {n} settings. {m} could not be set on this PC:";
    }

    public static string SettingsFileAlsoNotSet(int m)
    {
        return $"{m} could not be set on this PC:";
    }

    // The name when the protection has one, the setting's own name with its
    // underscores turned to spaces otherwise.
    public static string SettingsFileSkippedName(SkippedSetting skipped)
    {
        ArgumentNullException.ThrowIfNull(skipped);
        // A non-empty display name always wins over the raw setting key.
        if (skipped.Name.Length > 0)
        {
            return skipped.Name;
        }
        // Underscores turn into spaces before trimming, so "_max_tabs_" becomes "max tabs" and
        // then "Max tabs" after the first letter is raised.
        string words = skipped.Setting.Replace('_', ' ').Trim();
        // A key made only of underscores or spaces trims to empty and is returned empty, so there
        // is no index into an empty string.
        return words.Length == 0
            ? words
            : char.ToUpper(words[0], CultureInfo.InvariantCulture) + words[1..];
    }

    public static string SignInError(string code)
    {
        // Matching is exact and case-sensitive. The last three codes map to CheckEmail messages,
        // so this covers both the email step and the code step. An unknown code returns an empty
        // string, which lets callers detect that no message matched.
        return code switch
        {
            "invalid_email" => SignInErrInvalidEmail,
            "rate_limited" => SignInErrRateLimited,
            "offline" => SignInErrOffline,
            "pairing_invalid" => SignInErrPairingInvalid,
            "pairing_attempts_used" => SignInErrPairingAttemptsUsed,
            "terms_needed" => SignInErrTermsNeeded,
            "signed_in_elsewhere" => SignInErrSignedInElsewhere,
            "device_protected" => SignInErrDeviceProtected,
            "code_attempts_used" => CheckEmailErrAttemptsUsed,
            "expired" => CheckEmailErrExpired,
            "denied" => CheckEmailErrDenied,
            _ => string.Empty,
        };
    }

    public static string SubscriptionWhen(DateTimeOffset moment, DateTimeOffset now)
    {
        // Unlike ShieldsWhen, neither value is converted to another offset. Each Date is taken in
        // that value's own offset, and the time is printed in moment's offset.
        return moment.Date == now.Date
            ? moment.ToString("h:mm tt", SubscriptionEnglish)
            : moment.ToString("MMMM d, h:mm tt", SubscriptionEnglish);
    }

    public static string SubscriptionUpToDateBody(DateTimeOffset checkedAt, DateTimeOffset now)
    {
        return "Last checked " + SubscriptionWhen(checkedAt, now) + ". TalbeRia also checks by itself.";
    }

    public static string SubscriptionDownloadingTitle(string version, int? percent)
    {
        // An empty version string switches to generic wording, and the same rule appears in the
        // Ready and Installing titles.
        string label = version.Length == 0 ? "Downloading an update…" : "Downloading " + version + "…";
        // A null percent leaves the number out. Otherwise the value is clamped, so 130 shows as
        // 100% and -5 shows as 0%.
        return percent is null ? label : $"{label} {Math.Clamp(percent.Value, 0, 100)}%";
    }

    public static string SubscriptionReadyTitle(string version)
    {
        return version.Length == 0 ? "An update is ready to install" : "Version " + version + " is ready to install";
    }

    public static string SubscriptionInstallingTitle(string version)
    {
        return version.Length == 0 ? "Installing an update" : "Installing " + version;
    }

    public static string SubscriptionFailedBody(string version)
    {
        // An empty version falls back to "your current version" so the sentence stays grammatical.
        string running = version.Length == 0 ? "your current version" : "version " + version;
        return "Protection is unchanged, and " + running + " is still running. This is usually a dropped connection. If it happens twice, save a redacted support bundle below and send it to support.";
    }

    public static string SubscriptionManualTitle(string version)
    {
        return "Version " + version + " is available";
    }

    public static string SubscriptionManualStepUnlock(string need)
    {
        // SubscriptionManualInstall is spliced in as the name of the button the user must press.
        return $"It needs {need}. Then press {SubscriptionManualInstall}, which keeps the update ready for 10 minutes.";
    }

    public static string SubscriptionManualStepPrepare(string need)
    {
        return "It asks for " + need + ", then keeps the update ready for 10 minutes.";
    }

    public static string SubscriptionManualStepPrepared(string left)
    {
        return "Settings are unlocked, so it is ready at once. Press it before the unlock ends, in " + left + ".";
    }

    public static string SubscriptionManualFrozen(string when)
    {
        return "Settings are frozen until " + when + ", so they can't be unlocked for the update. You can still run the installer. If Windows asks to close applications, choose “Do not close applications”. The update still installs, and your freeze stays in place.";
    }

    public static string SubscriptionNeedRequest(ulong delayMs)
    {
        // Integer division truncates to whole minutes.
        ulong minutes = delayMs / 60_000UL;
        // Whole multiples of 60 minutes are shown as hours. For example, 7,200,000 ms is 120
        // minutes and becomes "2-hour", while 5,400,000 ms is 90 minutes and stays "90-minute".
        // Anything under one minute, such as 30,000 ms, is raised to "1-minute".
        string span = minutes >= 60 && minutes % 60 == 0
            ? FormattableString.Invariant($"{minutes / 60}-hour")
            : FormattableString.Invariant($"{Math.Max(1UL, minutes)}-minute");
        return "an unlock request and a " + span + " wait";
    }

    public static string SubscriptionNeedPartner(string partner)
    {
        return string.IsNullOrWhiteSpace(partner)
            ? DashNeedPartnerUnnamed
            : "a code from " + partner + ", your accountability partner";
    }

    public static string UnlockRequestStep2(ulong delayMs)
    {
        // Adding 59,999 before dividing rounds up instead of truncating. For example, 90,000 ms
        // becomes 2 minutes here but 1 minute in SubscriptionNeedRequest, and 0 ms is raised to 1.
        ulong minutes = Math.Max(1UL, (delayMs + 59_999UL) / 60_000UL);
        return FormattableString.Invariant($"Wait {minutes} minutes. It keeps running if you close this window or restart, and it can't be skipped.");
    }

    public static string UnlockWaitingBody(DateTimeOffset opens, ulong leftMs)
    {
        // TimeOfDay formats the opening time. The remaining time is formatted separately by Left.
        return $"Protected settings open at {TimeOfDay(opens)}, when you choose Activate. Time left: {Left(leftMs)}.";
    }

    public static string UnlockPartnerBodyChange(string partner)
    {
        // A blank partner is replaced by PartnerOrDefault. The Plain variant below differs only in
        // its first clause.
        return "This lowers protection, so Tier 2 needs a 6-digit code from " + PartnerOrDefault(partner) + ", your accountability partner. Settings then stay open for 15 minutes.";
    }

    public static string UnlockPartnerBodyPlain(string partner)
    {
        return "Opening protected settings at Tier 2 needs a 6-digit code from " + PartnerOrDefault(partner) + ", your accountability partner. Settings then stay open for 15 minutes.";
    }

    public static string UnlockPartnerSend(string partner)
    {
        return "Email a code to " + PartnerOrDefault(partner);
    }

    public static string UnlockPartnerWhere(string partner, string maskedEmail)
    {
        return $"It goes to {maskedEmail} and works for one hour. {PartnerOrDefault(partner)} sees what you asked to change.";
    }

    public static string UnlockPartnerSent(string partner, string maskedEmail, DateTimeOffset at)
    {
        return $"Code sent to {maskedEmail} at {TimeOfDay(at)}. Ask {PartnerOrDefault(partner)} for it. It works for one hour.";
    }

    public static string UnlockLockoutBody(DateTimeOffset until)
    {
        return "No password is accepted until " + TimeOfDay(until) + ". Your shields stay up.";
    }

    public static string UnlockLockoutChip(ulong leftMs)
    {
        return "Try again in " + Left(leftMs);
    }

    public static string UnlockWaitBarBody(DateTimeOffset ends)
    {
        return "Nothing has changed yet. When the wait ends at " + TimeOfDay(ends) + ", choose Activate to open protected settings.";
    }

    public static string UnlockFreezeTitle(string when)
    {
        return "Settings are frozen until " + when;
    }

    public static string UnlockFreezeBody(string what)
    {
        // The locked-hours case is worded in the plural ("they end", "opens them"), and every
        // other reason uses "it ends".
        return what == "Locked hours are on"
            ? "Locked hours are on, so changes that lower protection are refused until they end. No password or partner code opens them. Raising protection still applies at once."
            : what + ". Changes that lower protection are refused until it ends. Raising protection still applies at once.";
    }

    public static string UnlockLockWhatDelay(ulong delayMs)
    {
        // This rounds up the same way as UnlockRequestStep2 but has no hour form, so 3,600,000 ms
        // reads "60-minute".
        ulong minutes = Math.Max(1UL, (delayMs + 59_999UL) / 60_000UL);
        return FormattableString.Invariant($"It opens the Control Panel to view, and opens Youth profile edits for 15 minutes. Any other protected change takes an unlock request and a {minutes}-minute wait.");
    }

    public static string UnlockLockExtraFrozen(string when)
    {
        return "Your protection is locked until " + when + ", so changes that lower it stay refused after you open it. Your commitment settings can still be changed.";
    }

    public static string UnlockLockExtraWaiting(DateTimeOffset ready)
    {
        return "Your unlock request is still waiting. It is ready at " + TimeOfDay(ready) + ".";
    }

    public static string TimeOfDay(DateTimeOffset moment)
    {
        // This converts to the PC's own time zone and uses the current culture's short-time
        // pattern. The output therefore follows the user's regional settings, unlike ShieldsWhen
        // and SubscriptionWhen, which keep an English AM/PM clock.
        return moment.ToLocalTime().ToString("t", CultureInfo.CurrentCulture);
    }

    // Partner is a string, null-capable at the bridge boundary.
    private static string PartnerOrDefault(string? partner)
    {
        // Null, empty or whitespace-only names become MovePartnerUnnamed. That is a different
        // fallback from the DashNeedPartnerUnnamed used by SubscriptionNeedPartner.
        return string.IsNullOrWhiteSpace(partner) ? MovePartnerUnnamed : partner;
    }

    /// <summary>
    /// Below Tier 2 the wizard never asks who the partner is, so it drops that step.
    /// </summary>
    public static IReadOnlyList<string> WizardStepsFor(int tier)
    {
        // At tier 2 or higher, the shared WizardSteps list itself is returned. Any lower tier,
        // including a negative one, gets a new array with every entry exactly equal to "Partner"
        // removed and the other steps kept in order.
        return tier >= 2 ? WizardSteps : WizardSteps.Where(step => step != "Partner").ToArray();
    }

    public static string WizardEyebrow(int step, int total, string name)
    {
        // The step and total values come from the caller and should match the count from
        // WizardStepsFor for the chosen tier.
        return $"Step {step} of {total} · {name}";
    }

    public static string WizardVersion(string version)
    {
        return "Version " + version;
    }

    public static string WizardCoolOffUseRecommended(long count, long window, long block)
    {
        return $"Use recommended ({count}, {window} and {block})";
    }

    public static string WizardLockedNow(string end)
    {
        return "These hours have already started. When you finish setup, nothing can be loosened until " + end + ".";
    }

    public static string WizardTierWhat(int tier)
    {
        // Only 0 and 1 have their own text. Every other value, including negatives and tiers above
        // 2, gets the partner description.
        return tier switch
        {
            0 => "No password. Every setting stays editable while you learn how the shields feel.",
            1 => "Your master password, and a wait if you add one later, stand between you and a change that lowers your protection.",
            _ => "A person you trust holds the key. Lowering protection takes a code they get by email.",
        };
    }

    public static string WizardPasswordKeptBody(int tier)
    {
        // Only tier 1 has its own first sentence. Any other tier uses WizardPasswordWhatTier2,
        // followed by the same closing sentence.
        return (tier == 1 ? "It opens the Control Panel and unlocks settings." : WizardPasswordWhatTier2)
            + " To change it, use the Commitment page after setup.";
    }

    public static string WizardPasswordWhat(int tier)
    {
        return tier == 1 ? "It opens the Control Panel and unlocks settings. Lowering this tier later will need it." : WizardPasswordWhatTier2;
    }

    public static string WizardCount(int length, int max)
    {
        // Invariant formatting keeps the counter in plain digits, for example "12 / 64".
        return FormattableString.Invariant($"{length} / {max}");
    }

    public static string WizardSumDistractionCategories(string categories)
    {
        return "Categories: " + categories;
    }

    public static string WizardSumAboutSome(int n)
    {
        return $"{n} About your work items saved.";
    }

    public static string WizardSumCoolOffNote(long count, long window, long block)
    {
        return $"{count} closes within {window} minutes block that site or app for {block} minutes.";
    }

    public static string WizardSumTier(int tier, string partner)
    {
        // The partner name appears twice and does not go through PartnerOrDefault, so the caller
        // must pass the name to show.
        return tier switch
        {
            0 => "Every setting stays editable. Raise your tier on the Commitment page when you are ready.",
            1 => "Your master password opens the Control Panel and unlocks settings.",
            _ => $"Tier 2 starts when {partner} confirms by email. From then on, lowering protection takes a code from {partner}.",
        };
    }

    public static string WizardSumPartnerNote(string maskedEmail)
    {
        return maskedEmail + ". They are emailed a link to confirm when you open the Dashboard.";
    }

    // ---------------------------------------------------------------- youth profiles

    private static string Fill(string template, params (string Token, string Value)[] values)
    {
        // Tokens are replaced in the order given, with ordinal matching, and every occurrence is
        // changed. A value added earlier is scanned again for later tokens, so an account value
        // containing "{profile}" would be filled in YouthAccountRemoveLabel. A token that is not
        // listed stays in the text with its braces.
        string text = template;
        foreach ((string token, string value) in values)
        {
            text = text.Replace("{" + token + "}", value, StringComparison.Ordinal);
        }
        return text;
    }

    private static string Count(int n)
    {
        // Invariant formatting with no grouping, so 1200 becomes "1200".
        return n.ToString(CultureInfo.InvariantCulture);
    }

    public static string YouthArmedBarTitle(string profile, string accounts)
    {
        return Fill("“{profile}” is armed on {accounts}", ("profile", profile), ("accounts", accounts));
    }

    public static string YouthCountMany(int n)
    {
        return Count(n) + " profiles";
    }

    public static string YouthCountArmed(int n)
    {
        return Count(n) + " armed";
    }

    /// <summary>Names joined the way the language joins them: "A", then "A and B",
    /// then "A, B and C".</summary>
    public static string YouthAccountNames(IReadOnlyList<string> names)
    {
        ArgumentNullException.ThrowIfNull(names);
        // There is no comma before "and". For example, ["A", "B", "C"] becomes "A, B and C", and
        // an empty list returns YouthAccountsNone.
        return names.Count switch
        {
            0 => YouthAccountsNone,
            1 => names[0],
            2 => names[0] + " and " + names[1],
            _ => string.Join(", ", names.Take(names.Count - 1)) + " and " + names[names.Count - 1],
        };
    }

    public static string YouthClosedFor(string accounts)
    {
        return Fill("For {accounts}.", ("accounts", accounts));
    }

    public static string YouthOpenArmedDesc(string accounts)
    {
        return Fill("Running on {accounts}.", ("accounts", accounts));
    }

    public static string YouthArmedHelpReady(string accounts)
    {
        return Fill("Ready. Arming starts Youth Shields on {accounts}.", ("accounts", accounts));
    }

    public static string YouthArmTitle(string profile)
    {
        return Fill("Arm “{profile}”?", ("profile", profile));
    }

    public static string YouthArmBody(string accounts)
    {
        return Fill("Youth Shields start on {accounts} at once. On that account they take the place of the Distraction Shield, and the safety floor is always on.", ("accounts", accounts));
    }

    public static string YouthAlertsTo(string masked)
    {
        return Fill("Youth alerts go to the recovery email, {masked}. While a profile is armed, that address cannot be changed.", ("masked", masked));
    }

    public static string YouthDisarmLabel(string profile)
    {
        return Fill("Disarm the Youth profile “{profile}”", ("profile", profile));
    }

    public static string YouthDisarmGone(string accounts)
    {
        return Fill("Youth Shields stop on {accounts}. Your everyday shields apply there instead, and the profile stays here as a draft.", ("accounts", accounts));
    }

    public static string YouthDisarmTitle(string profile)
    {
        return Fill("Disarm “{profile}”?", ("profile", profile));
    }

    public static string YouthRemoveTitle(string profile)
    {
        return Fill("Remove “{profile}”?", ("profile", profile));
    }

    public static string YouthRemoveBodyArmed(string accounts)
    {
        return Fill("Youth Shields stop on {accounts}, and the profile and its wording are deleted. This cannot be undone.", ("accounts", accounts));
    }

    public static string YouthRemoveLabel(string profile)
    {
        return Fill("Remove the armed profile “{profile}”", ("profile", profile));
    }

    public static string YouthRemoveConsequence(string accounts)
    {
        return Fill("Youth Shields stop on {accounts}, and the profile is deleted.", ("accounts", accounts));
    }

    public static string YouthAccountInOther(string profile)
    {
        return Fill("Already in “{profile}”", ("profile", profile));
    }

    /// <summary>"X accounts that aren't available on this PC".</summary>
    public static string YouthAccountsUnavailable(int n)
    {
        return Count(n) + " accounts that aren't available on this PC";
    }

    public static string YouthAccountsUnread(int n)
    {
        return Count(n) + " accounts on this PC";
    }

    public static string YouthAccountGoneMany(int n)
    {
        return Count(n) + " accounts in this profile aren't available on this PC. Pick the child's account again.";
    }

    public static string YouthLastAccountBody(string profile)
    {
        return Fill("This is the only account in “{profile}”. Add another account first, or disarm the profile.", ("profile", profile));
    }

    /// <summary>Taking an account out of an armed profile.</summary>
    public static string YouthAccountRemoveLabel(string account, string profile)
    {
        return Fill("Take {account} out of the armed profile “{profile}”", ("account", account), ("profile", profile));
    }

    public static string YouthAccountReplaceLabel(string profile)
    {
        return Fill("Replace the missing account in the armed profile “{profile}”", ("profile", profile));
    }

    public static string YouthForbiddenBarName(bool inUse)
    {
        // Both possible constants are lower-cased so they read as the second half of the sentence.
        return "Never allowed, " + (inUse ? YouthForbiddenInUse : YouthForbiddenOptional).ToLowerInvariant();
    }

    /// <summary>Loading a starter replaces the list. The ages are printed lower-cased.</summary>
    public static string YouthPresetReplaceTitle(string ages)
    {
        // Only the ages value is lower-cased, before it is filled in, and the rest of the template
        // keeps its capitals.
        return Fill("Replace Allowed with the starter for {ages}?", ("ages", ages.ToLowerInvariant()));
    }
}
