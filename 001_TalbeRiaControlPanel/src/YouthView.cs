namespace TalbeRia.ControlPanel;

/// <summary>
/// What the Youth Shields page states, as one immutable description.
///
/// <para>
/// The page is rebuilt from the service status together with what the customer has typed and not
/// saved yet, so a refresh cannot hide a wording somebody typed and had not saved.
/// </para>
/// </summary>
public sealed record YouthView : PageView
{
    /// <summary>The sensitivity line the page recommends.</summary>
    public const int RecommendedLine = 55;

    /// <summary>The ceiling for a grace window, in seconds.</summary>
    public const int MaxGraceSeconds = 60;

    /// <summary>The step of the grace control, in seconds.</summary>
    public const int GraceStep = 5;

    /// <summary>Whether the service has no password set yet.</summary>
    public bool AsksPassword { get; init; }

    /// <summary>The Windows accounts on this PC, for the gate's picker. Empty when the service has not said.</summary>
    public IReadOnlyList<AccountRow> Accounts { get; init; } = [];

    /// <summary>One row per profile, in the service's order. Empty while the page is gated.</summary>
    public IReadOnlyList<YouthRow> Profiles { get; init; } = [];

    /// <summary>The plan tier. Tier 0 gates the page.</summary>
    public int Tier { get; init; }

    /// <summary>Whether the page shows the padlock on changes that loosen an armed profile.</summary>
    public YouthLock Lock { get; init; }

    /// <summary>Why a loosening change is locked. Empty when nothing is.</summary>
    public string LockTip { get; init; } = string.Empty;

    /// <summary>Whether the plan tier is 0, so the page shows its gate instead.</summary>
    public bool ShowGate { get; init; }

    /// <summary>Whether the page shows its content, which it does unless gated.</summary>
    public bool ShowContent { get; init; }

    /// <summary>Whether the subtitle under the heading shows.</summary>
    public bool ShowSubtitle { get; init; }

    /// <summary>The subtitle's word every moment shares. "A guardrail for a child's Windows account, written in your own words."</summary>
    public string SubtitleBase { get; init; } = string.Empty;

    /// <summary>The lead in front of the base words. Empty when settings are unlocked or the page is gated.</summary>
    public string SubtitleLead { get; init; } = string.Empty;

    /// <summary>What the subtitle says about unlocking. Empty when the page is gated.</summary>
    public string SubtitleRest { get; init; } = string.Empty;

    /// <summary>The note about the browsers the video checks work best in. Empty when gated.</summary>
    public string BrowserNote { get; init; } = string.Empty;

    /// <summary>The note saying where Youth alerts go. Empty when gated.</summary>
    public string AlertsNote { get; init; } = string.Empty;

    /// <summary>Whether the account has no recovery details, so Youth alerts reach nobody.</summary>
    public bool AlertsNeedRecovery { get; init; }

    /// <summary>The line that Youth is armed but this PC has no armed profile. Empty when there is none.</summary>
    public string LostNote { get; init; } = string.Empty;

    /// <summary>The line that the device that used this place before had Youth Shields on. Empty when there is none.</summary>
    public string OfferNote { get; init; } = string.Empty;

    /// <summary>Whether the one-time first-run line shows, until the customer dismisses it.</summary>
    public bool ShowFirstRun { get; init; }

    /// <summary>Whether the page has no Youth profile at all.</summary>
    public bool ShowEmpty { get; init; }

    /// <summary>The "1 profile, none armed" count line the page wears in the masthead.</summary>
    public string CountLine { get; init; } = string.Empty;

    /// <summary>
    /// One bar per armed profile whose accounts have not all gone from this PC, saying it is running
    /// in place of the Distraction Shield.
    /// </summary>
    public IReadOnlyList<YouthArmedBar> ArmedBars { get; init; } = [];

    /// <summary>Where checking stands, or that the daily limit has been reached, and when it clears.</summary>
    public YouthHelperInfo Helper { get; init; } = YouthHelperInfo.Ready;

    /// <summary>The cards in page order. Visible output reads <see cref="Profiles"/>, which embed these.</summary>
    public IEnumerable<YouthCardView> Cards => Profiles.Select(row => row.Card);

    /// <summary>The card for a profile, by its id.</summary>
    public YouthCardView? CardOf(string id) => Cards.FirstOrDefault(card => card.Id == id);

    /// <summary>The page for a snapshot, with today's state.</summary>
    public static YouthView From(PanelSnapshot snapshot) => From(snapshot, YouthState.Today);

    /// <summary>The page, with what the customer has done before this snapshot arrived.</summary>
    public static YouthView From(PanelSnapshot snapshot, YouthState state)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(state);

        ServiceStatus? status = snapshot.Status;
        var view = new YouthView
        {
            ShowPages = snapshot.ShowPages,
            ShowDisconnected = snapshot.ShowDisconnected,
            ServiceNotice = snapshot.ServiceNotice,
            AsksPassword = status is not null && !status.PasswordSet,
            Accounts = status?.Accounts ?? [],
            Helper = state.Helper,
        };
        // Without a status, or while pages are hidden, only the shared fields and the account list
        // are filled in. Profiles stay empty and every note, subtitle part and flag keeps its
        // default, so ShowSubtitle and ShowContent are false.
        if (status is null || !snapshot.ShowPages)
        {
            return view;
        }

        bool gated = status.Tier == 0;
        YouthLock padlock = LockOf(status);
        // This is worked out once for the page, so at most one card is open unless profile ids
        // repeat.
        string? openId = OpenIdOf(status, state);
        // A gated page lists no profiles, so ShowEmpty, the count of armed rows and ArmedBars all
        // come out empty or false even when the service holds Youth profiles.
        List<YouthRow> profiles = gated
            ? []
            : [.. status.Youth.Select(profile => RowOf(profile, status, state, padlock, profile.Id == openId))];
        List<YouthRow> armed = [.. profiles.Where(row => row.Card.IsArmed)];
        (string lead, string rest) = SubtitleOf(status, padlock);

        view = view with
        {
            Tier = status.Tier,
            Lock = padlock,
            LockTip = padlock == YouthLock.Locked
                ? status.Tier >= 2
                    ? "This loosens an armed profile, so it needs your master password. No partner code is needed for Youth."
                    : "This loosens an armed profile, so it needs your master password."
                : string.Empty,
            ShowGate = gated,
            ShowContent = !gated,
            BrowserNote = gated
                ? string.Empty
                : "Works best in Chrome and Edge. Other browsers may close more videos by mistake.",
            AlertsNote = gated ? string.Empty : AlertsOf(status),
            AlertsNeedRecovery = !gated && status.Recovery is null,
            LostNote = !gated && status.YouthNoProfile
                ? "Youth is armed, but this PC has no armed profile. Make a new profile for the child's account. If no child uses this PC, turn the lock off."
                : string.Empty,
            OfferNote = !gated && status.YouthOffered
                ? "The device that used this place before had Youth Shields on. If a child uses this PC, make a profile for their account. If not, turn Youth off for this place."
                : string.Empty,
            ShowSubtitle = true,
            SubtitleBase = "A guardrail for a child's Windows account, written in your own words.",
            SubtitleLead = lead,
            SubtitleRest = rest,
            ShowFirstRun = status.FirstRun && !state.FirstRunDismissed,
            ShowEmpty = !gated && profiles.Count == 0,
            CountLine = CountOf(profiles.Count, armed.Count),
            Profiles = profiles,
            ArmedBars =
            [
                .. armed
                    .Where(row => GoneOf(status, row.Card.Profile) < row.Card.Profile.Accounts.Count)
                    .Select(row => new YouthArmedBar(
                        Id: $"yo-armed-bar-{row.Id}",
                        Title: CustomerCopy.YouthArmedBarTitle(row.Card.Title, row.Card.AccountNames),
                        Body: "Youth Shields are running for that account, in place of the Distraction Shield. The safety floor is on, and this PC is tamper locked.")),
            ],
        };
        return view;
    }

    /// <summary>Whether the padlock shows: only on a paid plan with no unlocked session.</summary>
    public static YouthLock LockOf(ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        if (status.Tier == 0)
        {
            return YouthLock.Hidden;
        }
        // The padlock shows only on a paid tier with no unlock session. Any session, including a
        // Youth-only one, hides it.
        return status.Session is null ? YouthLock.Locked : YouthLock.Hidden;
    }

    /// <summary>The subtitle's lead and rest, by plan and unlock session.</summary>
    private static (string Lead, string Remainder) SubtitleOf(ServiceStatus status, YouthLock padlock)
    {
        if (status.Tier == 0)
        {
            return (string.Empty, string.Empty);
        }
        SessionInfo? session = status.Session;
        if (session is not null)
        {
            return (string.Empty, session.Scope == SessionScope.YouthOnly
                ? "Youth edits unlocked: every change on this page applies at once. Other protected settings stay locked."
                : "Settings are unlocked, so every change applies at once.");
        }
        // On tier 2 and up the partner-code wording wins over the delay wording, even when DelayMs
        // is above zero.
        string need = status.Tier >= 2
            ? "It needs your master password. Your partner's code is not needed for Youth."
            : status.DelayMs > 0
                ? "It needs your master password, with no wait."
                : "It needs your master password.";
        // The lead only appears here, with no session on a paid tier. That is the same case in
        // which LockOf gives Locked.
        return ("A lock marks a change that loosens an armed profile.",
                need + " Drafts are free to edit.");
    }

    /// <summary>The masthead's "1 profile, none armed" line.</summary>
    private static string CountOf(int profiles, int armed) =>
        (profiles == 1 ? "1 profile" : CustomerCopy.YouthCountMany(profiles)) + ", "
        + (armed > 0 ? CustomerCopy.YouthCountArmed(armed) : "none armed");

    /// <summary>
    /// The profile open on the page: the customer's choice while it still exists, or an empty choice,
    /// else the first armed profile, else the first profile.
    /// </summary>
    private static string? OpenIdOf(ServiceStatus status, YouthState state)
    {
        // An empty choice is kept as it is and is not replaced by the armed-first fallback below.
        // A choice whose profile is no longer listed falls through to the fallback.
        string? chosen = state.OpenId;
        if (chosen is not null && (chosen.Length == 0 || status.Youth.Any(profile => profile.Id == chosen)))
        {
            return chosen;
        }
        // With no profiles at all this gives null, so no row is open.
        return (status.Youth.FirstOrDefault(profile => profile.Armed) ?? status.Youth.FirstOrDefault())?.Id;
    }

    /// <summary>
    /// The line saying where Youth alert mail goes, or that none is sent until the account has an email.
    /// </summary>
    public static string AlertsOf(ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        RecoveryStatus? recovery = status.Recovery;
        return recovery is null
            ? "Youth alerts go to your account's email. Sign in with an active plan so they reach you. Until then, no Youth alert is sent."
            : CustomerCopy.YouthAlertsTo(EmailMask.Of(recovery.EmailMasked));
    }

    /// <summary>How many of a profile's accounts have gone from this PC.</summary>
    private static int GoneOf(ServiceStatus status, YouthProfile profile)
    {
        YouthMissing? missing = status.YouthMissing.FirstOrDefault(row => row.Id == profile.Id);
        return missing?.Missing ?? 0;
    }

    /// <summary>The note that some of a profile's accounts are gone from this PC. Empty when none are.</summary>
    private static string GoneNoteOf(int gone) =>
        gone <= 0
            ? string.Empty
            : gone == 1
                ? "An account in this profile isn't available on this PC. Pick the child's account again."
                : CustomerCopy.YouthAccountGoneMany(gone);

    /// <summary>A profile's row: its card, with the title marked when the profile is armed.</summary>
    private static YouthRow RowOf(YouthProfile profile, ServiceStatus status, YouthState state, YouthLock padlock, bool open)
    {
        YouthCardView card = CardOf(profile, status, state, padlock, open);
        return new YouthRow(profile.Id, profile.Armed ? card.Title + " · armed" : card.Title, profile) { Card = card };
    }

    private static YouthCardView CardOf(YouthProfile profile, ServiceStatus status, YouthState state, YouthLock padlock, bool open)
    {
        bool armed = profile.Armed;
        string names = CustomerCopy.YouthAccountNames(AccountNamesOf(profile, status));
        // A missing entry leaves edit null, and the card then shows the saved profile unchanged.
        state.Edits.TryGetValue(profile.Id, out YouthEdit? edit);
        var saved = new YouthWording(profile.Allowed, profile.Forbidden);
        // A null field in the edit means the customer has not touched that box, so the saved text
        // is used for it.
        var draft = edit is null ? saved : new YouthWording(
            Allowed: edit.Allowed ?? saved.Allowed,
            Forbidden: edit.Forbidden ?? saved.Forbidden);
        // This compares the raw strings. Typing the saved text back clears the flag, but a
        // whitespace-only change still counts as changed wording.
        bool wording = edit is not null && (draft.Allowed != saved.Allowed || draft.Forbidden != saved.Forbidden);
        string name = edit?.Name ?? profile.Name;
        // The typed name is cleaned before it is compared with the saved name, so a change that
        // cleaning removes is not a rename. The displayed name on the line above stays raw.
        bool renamed = edit?.Name is { } typed && YouthWording.CleanName(typed) != profile.Name;
        // The wording is unchanged and was saved unchecked, but the checker's reply matches it.
        // Saving then records the check, so this counts as dirty and the Save button shows.
        bool affirmed = !wording && !profile.Checked && Matches(saved, edit?.Reply);
        bool dirty = wording || renamed || affirmed;
        // Raw length is used here, so whitespace-only Allowed text counts as saved. canCheck below
        // uses cleaned text instead.
        bool hasSaved = saved.Allowed.Length > 0;
        // With changed wording, only a reply that matches the current draft counts as checked.
        // Otherwise the saved check or an affirmation counts.
        bool wordsChecked = wording ? Matches(draft, edit?.Reply) : profile.Checked || affirmed;
        bool checking = edit?.Phase == YouthPhase.Checking;
        bool canCheck = YouthWording.Clean(draft.Allowed).Length > 0;
        bool canForbid = YouthWording.Clean(draft.Forbidden).Length > 0;
        YouthHelperInfo helper = state.Helper;
        bool limited = helper.State == YouthHelperState.LimitReached;
        int line = Sensitivity.FromMilli(profile.ThresholdMilli);
        // Whole seconds, truncated. For example, 7500 ms shows as 7.
        int grace = (int)(profile.GraceMs / 1000);

        // The third need is unmet while the wording has unsaved changes, even if the saved wording
        // was checked. Its label then says so.
        YouthNeed[] needs =
        [
            new(profile.Accounts.Count > 0, "at least one Windows account"),
            new(hasSaved, "something saved in Allowed"),
            new(profile.Checked && !wording, wording || affirmed ? "wording checked and saved (you have unsaved changes)" : "wording checked"),
        ];
        bool ready = needs.All(need => need.Met);

        // A rename alone does not change the status line, because only wording changes and
        // affirmations count as dirty here.
        var (glyph, tone, status_text) = StatusOf(armed, wording || affirmed, wordsChecked, hasSaved, profile.Checked);
        // A Suggest phase without both Base and Reply falls to None. No edit, or any other phase,
        // also gives None.
        YouthResultKind result = edit?.Phase switch
        {
            YouthPhase.Suggest when edit.Base is not null && edit.Reply is not null => YouthResultKind.Suggest,
            YouthPhase.Same => YouthResultKind.Same,
            YouthPhase.None => YouthResultKind.NoSuggestion,
            _ => YouthResultKind.None,
        };

        // Saving an armed profile with changed wording needs that wording checked first. Arming
        // needs every need met, while disarming is always offered. A gone-accounts note replaces
        // the card's usual description.
        return new YouthCardView
        {
            Id = profile.Id,
            Profile = profile,
            Title = TitleOf(profile, state),
            TagText = armed ? "Armed" : "Draft",
            IsArmed = armed,
            IsOpen = open,
            ToggleLabel = open ? "Close" : "Open",
            AccountNames = names,
            Description = GoneNoteOf(GoneOf(status, profile)) is { Length: > 0 } gone ? gone
                : open
                    ? armed
                        ? CustomerCopy.YouthOpenArmedDesc(names)
                        : "A draft. It does nothing until it is armed."
                    : $"{CustomerCopy.YouthClosedFor(names)} {ClosedWording(wording || affirmed, profile.Checked, hasSaved)}",
            AlertsNote = AlertsOf(status),
            ArmedHelp = armed
                ? "While this profile is armed, stopping, quitting or removing TalbeRia needs an unlock, and so does loosening the profile."
                : ready ? CustomerCopy.YouthArmedHelpReady(names) : "Three things are needed before this profile can be armed.",
            ArmedEnabled = armed || ready,
            ArmedBadge = LockBadge("To disarm", armed, padlock),
            ShowNeeds = !armed && !ready,
            Needs = needs,
            NameVisible = true,
            Name = name,
            NameCount = $"{name.Length} / {40}",
            NameNeeded = name.Length == 0,
            NameDesc = name.Length == 0
                ? "Give this profile a name, like your child's first name. It's how you'll know it on your account page."
                : "Only for you. It shows in this app.",
            AccountsBadge = LockBadge("To remove one", armed, padlock),
            Accounts = AccountsOf(profile, status, state),
            ShowSignedInNote = state.SignedInSid is { } signedIn && profile.Accounts.Contains(signedIn),
            GoneNote = GoneNoteOf(GoneOf(status, profile)),
            GuardrailBadge = LockBadge("To change", armed, padlock),
            PresetsVisible = true,
            ForbiddenVisible = true,
            ForbiddenInUse = canForbid,
            ForbiddenTag = canForbid ? "In use" : "Optional",
            ForbiddenBarName = CustomerCopy.YouthForbiddenBarName(canForbid),
            ForbiddenStartsOpen = YouthWording.Clean(saved.Forbidden).Length > 0,
            Draft = draft,
            Saved = saved,
            AllowedCount = $"{draft.Allowed.Length} / {400}",
            ForbiddenCount = $"{draft.Forbidden.Length} / {400}",
            BoxesEnabled = !checking,
            Dirty = dirty,
            WordingDirty = wording,
            Checked = wordsChecked,
            Checking = checking,
            StatusGlyph = glyph,
            StatusTone = tone,
            StatusText = status_text,
            CheckLabel = checking ? "Checking…" : limited ? "Daily limit reached" : wordsChecked ? "Wording checked" : "Check wording",
            CheckEnabled = !checking && !limited && !wordsChecked && canCheck,
            ShowSave = dirty,
            SaveLabel = armed ? "Save wording" : "Save draft",
            SaveEnabled = dirty && !checking && (!armed || !wording || wordsChecked),
            SaveBadge = wording ? LockBadge("To save", armed, padlock) : null,
            ShowRevert = dirty,
            RevertEnabled = !checking,
            HelperText = HelperLine(armed, helper, edit, hasAllowed: canCheck),
            Result = result,
            AllowedDiff = result == YouthResultKind.Suggest && edit?.Base is { } base_ && edit.Reply is { } reply
                ? YouthDiff.Compute(base_.Allowed, reply.Allowed)
                : null,
            ForbiddenDiff = result == YouthResultKind.Suggest && edit?.Base is { } base_f && edit.Reply is { } reply_f
                && HasForbidden(base_f, reply_f)
                    ? YouthDiff.Compute(base_f.Forbidden, reply_f.Forbidden)
                    : null,
            SameBody = wording || affirmed
                ? "Your wording is clear as written, and it now counts as checked. Save to keep it."
                : "Your wording is clear as written, and it now counts as checked.",
            TuneSummary = grace > 0
                ? CustomerCopy.YouthTuneSummaryGrace(Sensitivity.Word(line), line, grace)
                : CustomerCopy.YouthTuneSummaryNoGrace(Sensitivity.Word(line), line),
            Line = line,
            LinePosition = Sensitivity.PositionOf(line),
            LineValueText = Sensitivity.ValueText(line),
            LineExplain = CustomerCopy.YouthSensitivityExplain(line),
            ShowRecommended = line != RecommendedLine,
            LineBadge = LockBadge("To loosen", armed, padlock),
            GraceSeconds = grace,
            GraceBadge = LockBadge("To lengthen", armed, padlock),
            SecondLook = profile.SecondLook,
            SecondLookBadge = LockBadge("To turn on", armed, padlock),
            SafeReveal = profile.SafeReveal,
            SafeRevealBadge = profile.SafeReveal ? LockBadge("To turn off", armed, padlock) : null,
            BlocksSummary = BlocksSummaryOf(profile),
            BlocksBadge = LockBadge("To untick", armed, padlock),
            Platforms = PlatformsOf(profile),
            RemoveBadge = LockBadge("To remove", armed, padlock),
        };
    }

    /// <summary>
    /// The names of a profile's accounts, exactly as the service read them, in order. An account that does
    /// not resolve on this PC is left out.
    /// </summary>
    public static List<string> AccountNamesOf(YouthProfile profile, ServiceStatus status)
    {
        // A null status gives an empty list, because the whole lookup turns null. Duplicate
        // account ids are kept, each giving its name again.
        return [.. profile.Accounts.Select(sid => status?.Accounts.FirstOrDefault(account => account.Sid == sid)?.Name).OfType<string>()];
    }

    /// <summary>
    /// The Forbidden diff shows when either side has cleaned text, so both adding and clearing
    /// Forbidden wording are shown.
    /// </summary>
    private static bool HasForbidden(YouthWording sent, YouthWording reply) =>
        YouthWording.Clean(sent.Forbidden).Length > 0 || YouthWording.Clean(reply.Forbidden).Length > 0;

    /// <summary>Whether the draft is the wording the checker affirmed, after trimming.</summary>
    private static bool Matches(YouthWording wording, YouthWording? reply) =>
        reply is not null
        && YouthWording.Clean(wording.Allowed) == reply.Allowed
        && YouthWording.Clean(wording.Forbidden) == reply.Forbidden;

    /// <summary>
    /// Unsaved wording wins over the checked state, and an unchecked save is told apart from an
    /// empty one.
    /// </summary>
    private static string ClosedWording(bool dirty, bool savedChecked, bool hasSaved) =>
        !savedChecked || dirty
            ? dirty ? "Unsaved wording." : (hasSaved ? "Wording not checked yet." : "No wording yet.")
            : "Wording checked.";

    /// <summary>
    /// The dirty branch judges the draft's check and the clean branch judges the saved check. An
    /// armed profile keeps its saved wording in force in both branches.
    /// </summary>
    private static (YouthGlyph Glyph, YouthTone Tone, string Status) StatusOf(bool armed, bool dirty, bool wordsChecked, bool hasSaved, bool savedChecked) =>
        !dirty
            ? savedChecked
                ? (YouthGlyph.Check, YouthTone.Ok, "Checked wording. This is what Youth Shields compare each screen with.")
                : !hasSaved
                    ? (YouthGlyph.Info, YouthTone.Muted, "Nothing here yet. Start from an age, or describe what this account is for.")
                    : (YouthGlyph.Warning, YouthTone.Gold, armed
                        ? "This wording was saved before it could be checked. It stays in force, and any change to it must be checked first."
                        : "This wording has not been checked. The profile stays a draft until it is.")
            : wordsChecked
                ? (YouthGlyph.Check, YouthTone.Ok, armed ? "Checked. Save to put this wording in force." : "Checked. Save the draft to keep it.")
                : !armed
                    ? (YouthGlyph.Info, YouthTone.Gold, "Unsaved changes. You can save the draft now and check it later. Arming waits for checked wording.")
                    : (YouthGlyph.Warning, YouthTone.Gold, "You changed the wording. An armed profile only takes checked wording, so check it before you save. Until then the saved wording stays in force.");

    /// <summary>
    /// The daily limit wins over a refusal, and a refusal wins over the standing line.
    /// </summary>
    private static string HelperLine(bool armed, YouthHelperInfo helper, YouthEdit? edit, bool hasAllowed)
    {
        if (helper.State == YouthHelperState.LimitReached)
        {
            return CustomerCopy.YouthHelperLimit(armed, helper.OpensAt);
        }
        if (edit?.Phase == YouthPhase.Refused && edit.Refusal is { } refusal)
        {
            return CustomerCopy.YouthHelperRefused(refusal, armed);
        }
        return !hasAllowed
            ? "Write something in Allowed first. Each account gets 20 checks a day."
            : "Each account gets 20 checks a day.";
    }

    /// <summary>
    /// One row per account on this PC, in the service's order. Row ids use the position, so they
    /// change if that order changes.
    /// </summary>
    private static List<YouthAccountView> AccountsOf(YouthProfile profile, ServiceStatus status, YouthState state)
    {
        var views = new List<YouthAccountView>();
        for (int position = 0; position < status.Accounts.Count; position++)
        {
            AccountRow account = status.Accounts[position];
            bool selected = profile.Accounts.Contains(account.Sid);
            // Only the first other profile holding the account is named.
            YouthProfile? elsewhere = status.Youth.FirstOrDefault(
                candidate => candidate.Id != profile.Id && candidate.Accounts.Contains(account.Sid));
            // An account held by another profile is disabled and named after it, unless this
            // profile also includes it. That note takes the place of "Signed in now".
            string? note = elsewhere is not null && !selected
                ? CustomerCopy.YouthAccountInOther(TitleOf(elsewhere, state))
                : state.SignedInSid == account.Sid ? "Signed in now" : null;
            views.Add(new YouthAccountView(
                Id: $"yo-acct-{profile.Id}-{position}",
                Sid: account.Sid,
                Name: account.Name,
                Picked: selected,
                Disabled: elsewhere is not null && !selected,
                Tag: note));
        }
        return views;
    }

    /// <summary>The name a profile is filed under, with what the customer has typed but not saved.</summary>
    public static string NameOf(YouthProfile profile, string? typed = null)
    {
        ArgumentNullException.ThrowIfNull(profile);
        // A typed name overrides the saved one even when it cleans to nothing, so clearing the
        // name box shows "New profile".
        string name = YouthWording.CleanName(typed ?? profile.Name);
        return name.Length == 0 ? "New profile" : name;
    }

    /// <summary>
    /// The names of the distinct accounts given, with one more line counting those this PC cannot resolve.
    /// </summary>
    public static IReadOnlyList<string> AccountParts(IEnumerable<string> accounts, ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(accounts);
        ArgumentNullException.ThrowIfNull(status);
        // Ordinal comparison means ids that differ only in case stay separate.
        List<string> distinct = [.. accounts.Distinct(StringComparer.Ordinal)];
        if (distinct.Count == 0)
        {
            return [];
        }
        // With no account list from the service, nothing can be resolved, so only a count is
        // given.
        if (status.Accounts.Count == 0)
        {
            return [distinct.Count == 1 ? "an account on this PC" : CustomerCopy.YouthAccountsUnread(distinct.Count)];
        }
        List<string> parts = [.. distinct.Select(
                sid => status.Accounts.FirstOrDefault(row => row.Sid == sid)?.Name).OfType<string>()];
        // For example, three distinct ids with one resolved give one name and one line for the
        // other two.
        int missing = distinct.Count - parts.Count;
        if (missing > 0)
        {
            parts.Add(missing == 1 ? "an account that isn't available on this PC" : CustomerCopy.YouthAccountsUnavailable(missing));
        }
        return parts;
    }

    /// <summary>A profile's heading: the typed name, or the saved one, or "New profile" when there is none.</summary>
    private static string TitleOf(YouthProfile profile, YouthState state) =>
        NameOf(profile, state.Edits.GetValueOrDefault(profile.Id)?.Name);

    /// <summary>
    /// The order here is the order the platform rows appear in. Raw goes into the element ids.
    /// </summary>
    private static readonly (PlatformId Id, string Raw, string Label)[] PlatformList =
    [
        (PlatformId.X, "x", "X"),
        (PlatformId.Facebook, "facebook", "Facebook"),
        (PlatformId.Instagram, "instagram", "Instagram"),
        (PlatformId.Reddit, "reddit", "Reddit"),
        (PlatformId.Tiktok, "tiktok", "TikTok"),
        (PlatformId.Youtube, "youtube", "YouTube"),
        (PlatformId.Linkedin, "linkedin", "LinkedIn"),
    ];

    private static List<YouthPlatformView> PlatformsOf(YouthProfile profile)
    {
        return [.. PlatformList.Select(platform => new YouthPlatformView(
            "yo-plat-" + profile.Id + "-" + platform.Raw,
            platform.Raw,
            platform.Id,
            platform.Label,
            profile.Platforms.Has(platform.Id)))];
    }

    private static string BlocksSummaryOf(YouthProfile profile)
    {
        // Only the platforms listed above are counted. Any other flags set on the profile do not
        // count.
        int own = PlatformList.Count(platform => profile.Platforms.Has(platform.Id));
        return own <= 0 ? "None of its own" : CustomerCopy.YouthBlocksSummaryOwn(own);
    }

    /// <summary>
    /// Badges show only on an armed profile while the padlock is Locked. Drafts and unlocked
    /// sessions never show them.
    /// </summary>
    private static string? LockBadge(string text, bool armed, YouthLock padlock) =>
        armed && padlock == YouthLock.Locked ? text : null;
}
