/*
 * Builds the wording the customer reads in the Youth, diagnostics, Schedule, Shields and Welcome
 * screens. Most methods put values into a template by passing name and value pairs to Fill, and
 * wrap numbers in Count first. The fixed lists are the rest of the wording. YouthHelperRefused
 * turns a helper refusal into a sentence. For RateLimited it calls YouthHelperLimit with no
 * reopening time, so that message ends with the tomorrow wording instead of a clock time.
 * YouthHelperOpensAt shows the time in the machine's local zone, using the current culture's short
 * time pattern. Sign-in and subscription text is fixed to US English.
 */
using System.Globalization;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The wording the customer reads, for draft labels, confirmations,
/// checklists and result lines.
/// </summary>
public static partial class CustomerCopy
{
    // ---- The wording helper's daily limit ----

    public static string YouthHelperOpensAt(DateTimeOffset at) =>
        Fill(
            "Checking opens again at {time}.",
            ("time", at.ToLocalTime().ToString("t", CultureInfo.CurrentCulture)));

    /// <summary>"All 20 checks for today are used. Checking opens again…".</summary>
    public static string YouthHelperLimit(bool armed, DateTimeOffset? opensAt) =>
        $"{YouthHelperLimitBase} "
        + $"{(opensAt is { } at ? YouthHelperOpensAt(at) : YouthHelperOpensTomorrow)} "
        + (armed ? YouthHelperLimitArmedTail : YouthHelperLimitDraftTail);

    /// <summary>The helper's refusal, in the customer's words.</summary>
    public static string YouthHelperRefused(WordingRefusal refusal, bool armed) =>
        refusal switch
        {
            WordingRefusal.Offline => armed ? YouthHelperOfflineArmed : YouthHelperOfflineDraft,
            WordingRefusal.RateLimited => YouthHelperLimit(armed, null),
            WordingRefusal.BadRequest => YouthHelperBadRequest,
            _ => YouthHelperUnavailable,
        };

    // ---- The What-to-change checklist ----

    public static string YouthWordingLabel(string profile) =>
        Fill(
            "Change the wording of the armed profile “{profile}”",
            ("profile", profile));

    /// <summary>
    /// The accounts text goes into the sentence exactly as the caller passes it. Joining several
    /// account names into one phrase is the caller's job.
    /// </summary>
    public static string YouthWordingConsequence(string accounts) =>
        Fill(
            "Youth Shields on {accounts} follow the new wording from the next check.",
            ("accounts", accounts));

    /// <summary>
    /// This summary is used when the profile has a countdown before a page closes.
    /// YouthTuneSummaryNoGrace below covers the case with no countdown, so the caller must choose
    /// between the two.
    /// </summary>
    public static string YouthTuneSummaryGrace(string word, int line, int seconds) =>
        Fill(
            "{word} · {line}, {seconds} s countdown",
            ("word", word), ("line", Count(line)), ("seconds", Count(seconds)));

    /// <summary>
    /// This version has no seconds placeholder and says the page closes at once. Use it when the
    /// grace period is zero or not set.
    /// </summary>
    public static string YouthTuneSummaryNoGrace(string word, int line) =>
        Fill(
            "{word} · {line}, closes at once",
            ("word", word), ("line", Count(line)));

    /// <summary>
    /// The line value is a certainty threshold in percent. Raising it makes Youth Shields close
    /// fewer pages, because they must be surer before they act.
    /// </summary>
    public static string YouthSensitivityExplain(int line) =>
        Fill(
            "Closes a page when Youth Shields are at least {line}% sure it is off-task.",
            ("line", Count(line)));

    /// <summary>
    /// This only labels the button with the recommended threshold. Applying the value is done
    /// elsewhere.
    /// </summary>
    public static string YouthUseRecommended(int line) =>
        Fill(
            "Use recommended ({line})",
            ("line", Count(line)));

    /// <summary>
    /// A higher threshold is more lenient, so a loosening is expected to run from a lower number to
    /// a higher one. The method does not check this and prints both numbers as given.
    /// </summary>
    public static string YouthLoosenLabel(string profile, int from, int to) =>
        Fill(
            "Make Youth Shields more lenient for “{profile}”: {from} to {to}",
            ("profile", profile), ("from", Count(from)), ("to", Count(to)));

    /// <summary>
    /// This names only the new threshold. The last sentence tells the customer that the safety
    /// floor is not affected by this change.
    /// </summary>
    public static string YouthLoosenConsequence(int to) =>
        Fill(
            "They will wait until they are at least {to}% sure a page is off-task, "
            + "so more can slip through. The safety floor does not move.",
            ("to", Count(to)));

    /// <summary>
    /// From and to are seconds and are printed as given, so the caller decides which direction
    /// counts as lengthening.
    /// </summary>
    public static string YouthGraceLabel(string profile, int from, int to) =>
        Fill(
            "Lengthen the grace period for “{profile}”: {from} to {to} seconds",
            ("profile", profile), ("from", Count(from)), ("to", Count(to)));

    /// <summary>
    /// This takes only the profile name. Second look has no numbers to show.
    /// </summary>
    public static string YouthSecondLookLabel(string profile) =>
        Fill(
            "Turn on second look for “{profile}”",
            ("profile", profile));

    /// <summary>
    /// This pairs with YouthSafeRevealOffConsequence below, which names the accounts the change
    /// affects.
    /// </summary>
    public static string YouthSafeRevealOffLabel(string profile) =>
        Fill(
            "Turn off Safe Reveal for “{profile}”",
            ("profile", profile));

    /// <summary>
    /// This explains that turning off Safe Reveal lets pages show before they are checked, on each
    /// account the caller lists.
    /// </summary>
    public static string YouthSafeRevealOffConsequence(string accounts) =>
        Fill(
            "New pages on {accounts} will show at once, before they're checked.",
            ("accounts", accounts));

    // ---- The platform blocks checklist ----

    public static string YouthBlocksSummaryOwn(int n) =>
        Fill(
            "{n} for this profile",
            ("n", Count(n)));

    /// <summary>
    /// "Remove the YouTube block from “Liz”". The block comes down on
    /// every account the profile runs on, so the consequence names them.
    /// </summary>
    public static string YouthBlockRemoveLabel(string platform, string profile) =>
        Fill(
            "Remove the {platform} block from “{profile}”",
            ("platform", platform), ("profile", profile));

    /// <summary>
    /// This pairs with YouthBlockRemoveLabel and uses the same platform name. It states that
    /// content on the unblocked platform is still judged by Youth Shields.
    /// </summary>
    public static string YouthBlockRemoveConsequence(string platform, string accounts) =>
        Fill(
            "{platform} will open again on {accounts}. "
            + "Youth Shields still judge what is on it.",
            ("platform", platform), ("accounts", accounts));

    // ---- The Ulysses section ----

    /// <summary>The Ulysses Contract's effects.</summary>
    public static IReadOnlyList<string> CmUlyssesFacts { get; } =
    [
        "It can't be loosened or ended early by anyone: not with your password, not with a partner "
            + "code, not by closing the app, not by stopping the service.",
        "Raising protection still applies at once.",
    ];

    /// <summary>The lock's effects.</summary>
    public static IReadOnlyList<string> CmLockdownFacts { get; } =
    [
        "Stopping or quitting TalbeRia needs an unlock.",
        "Recent activity can't be cleared, even while settings are unlocked.",
        "TalbeRia is guarded against being ended or removed from outside this window, "
            + "and tampering is reported.",
        "Uninstalling works only while settings are unlocked.",
    ];

    /// <summary>The duration presets: hours, and "Custom hours" for the rest.</summary>
    public static readonly (double Hours, string Label)[] UlyssesChoices =
    [
        (1, "1 hour (refocus)"),
        (6, "6 hours (deep workday)"),
        (24, "24 hours (full cleanse)"),
        (168, "7 days (ultimate fortitude)"),
        (0, "Custom hours"),
    ];

    // ---- The diagnostics bundles ----

    // What each bundle contains, as the customer reads it.
    public static readonly string[] PreferencesBundleRedactedItems =
    [
        "Version, channel and recent health events",
        "Settings, without passwords, codes or keys",
        "Logs with window titles, account names, the PC name, Youth text and partner details removed",
        "No memory snapshots",
    ];

    /// <summary>
    /// The first entry refers to the redacted bundle, so this list relies on
    /// PreferencesBundleRedactedItems being shown with it. The memory-snapshot line here contrasts
    /// with the redacted bundle's "No memory snapshots".
    /// </summary>
    public static readonly string[] PreferencesBundleFullItems =
    [
        "Everything in the redacted bundle",
        "Logs with nothing removed",
        "Memory snapshots from a crash, which can hold window titles",
    ];

    // ---- The Schedule day lists ----

    /// <summary>Long day names, Monday first.</summary>
    public static readonly string[] SchDayLong =
        ["Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday"];

    /// <summary>Short day labels, Monday first. Paired with <see cref="SchDayLong"/>.</summary>
    public static readonly string[] SchDayShort =
        ["Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun"];

    // ---- The Shields About sentence, per preset ----

    /// <summary>The preset's name, then six items for the sentence.</summary>
    public static readonly string[] ShieldsAboutPresetDeveloperItems =
        ["software developer", "IDE", "terminal", "GitHub", "Stack Overflow", "developer docs", "team chat"];

    /// <summary>
    /// Like the developer preset, this array has the preset name at index 0, followed by six items
    /// for the sentence. It has seven entries in total.
    /// </summary>
    public static readonly string[] ShieldsAboutPresetConstructionItems =
        ["construction", "AutoCAD", "Procore", "Bluebeam", "building codes", "supplier catalogs", "safety training"];

    /// <summary>
    /// This has the same seven-entry shape: the name first, then six items.
    /// </summary>
    public static readonly string[] ShieldsAboutPresetScientistItems =
        ["scientist", "research papers", "Google Scholar", "PubMed", "MATLAB", "Python", "Zotero"];

    /// <summary>
    /// This has the same seven-entry shape: the name first, then six items.
    /// </summary>
    public static readonly string[] ShieldsAboutPresetStudentItems =
        ["student", "online courses", "lecture videos", "Google Classroom", "Canvas", "Khan Academy", "study notes"];

    /// <summary>
    /// This has the same seven-entry shape: the name first, then six items.
    /// </summary>
    public static readonly string[] ShieldsAboutPresetDesignerItems =
        ["designer", "Figma", "Photoshop", "Illustrator", "Behance", "font libraries", "stock images"];

    /// <summary>
    /// This has the same seven-entry shape. PubMed also appears in the scientist preset, and each
    /// array is read on its own.
    /// </summary>
    public static readonly string[] ShieldsAboutPresetHealthcareItems =
        ["healthcare", "patient records", "UpToDate", "PubMed", "medical references", "clinical guidelines", "medical training"];

    // ---- Sign-in and subscription formatting, in US English ----

    private static readonly CultureInfo SignInEnglish = CultureInfo.GetCultureInfo("en-US");
    /// <summary>
    /// This is fixed to en-US, like SignInEnglish. Subscription text therefore formats the same way
    /// whatever the machine's culture, unlike the helper's reopening time, which follows
    /// CurrentCulture.
    /// </summary>
    private static readonly CultureInfo SubscriptionEnglish = CultureInfo.GetCultureInfo("en-US");

    // ---- The Welcome checklist and its step line ----

    /// <summary>The step line's names, in order.</summary>
    public static readonly string[] WizardSteps =
        [
            "Welcome", "Sign in", "Shields", "Distraction", "Commitment", "Partner", "Done",
        ];

    // ---- Youth Shields About page ----

    /// <summary>The bullets under "The safety floor is always on.", Pornography excepted.</summary>
    public static IReadOnlyList<string> YouthFloorTags { get; } =
    [
        "Gore and graphic violence",
        "Self-harm",
        "Gambling",
        "Drugs",
        "Explicit content",
    ];

    /// <summary>What the About page tells the customer, point by point.</summary>
    public static IReadOnlyList<string> YouthAboutPoints { get; } =
    [
        "A profile belongs to one or more Windows accounts. It runs only while one of them is "
            + "signed in. Every other account keeps the settings on the Shields page.",
        "On an armed account, Youth Shields take the place of the Distraction Shield. A screen "
            + "that fits Allowed stays open. Anything else is off-task and closes, after the grace "
            + "period if you set one.",
        "The safety floor is always on: the Pornography and Early Intent Shields, and unsafe "
            + "content that closes at once.",
        "An armed profile is a tamper lock for this PC. Stopping, quitting or removing Arrow "
            + "Guardian needs an unlock.",
        "Making a profile stricter applies at once. Loosening an armed profile needs your master "
            + "password. A Ulysses Contract or locked hours do not stop it.",
        "At Tier 1 with a delay and at Tier 2, entering your master password to open this panel "
            + "also unlocks Youth edits for 15 minutes. Nothing else opens with it.",
    ];
}
