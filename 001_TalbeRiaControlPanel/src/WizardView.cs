using System;
using System.Collections.Generic;
using System.Linq;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Everything the guided setup renders, computed on the client from a
/// <see cref="PanelSnapshot"/> and the view's own transient
/// <see cref="WizardDraft"/>.
/// </summary>
public sealed record WizardView {
    /// <summary>True while the guided setup is showing.</summary>
    public bool ShowWizard { get; init; }

    /// <summary>True when the local service is unreachable.</summary>
    public bool ServiceDown { get; init; }

    /// <summary>
    /// The current step, clamped to 1..7. It drives which step and title
    /// are rendered.
    /// </summary>
    public int Step { get; init; } = 1;

    /// <summary>
    /// From clamps Step to 1..7, so while the wizard shows exactly one of these is true. With
    /// ShowWizard false all seven are false.
    /// </summary>
    public bool ShowStep1 => ShowWizard && Step == 1;
    public bool ShowStep2 => ShowWizard && Step == 2;
    public bool ShowStep3 => ShowWizard && Step == 3;
    public bool ShowStep4 => ShowWizard && Step == 4;
    public bool ShowStep5 => ShowWizard && Step == 5;
    public bool ShowStep6 => ShowWizard && Step == 6;
    public bool ShowStep7 => ShowWizard && Step == 7;

    /// <summary>The current step's name, for the progress marker.</summary>
    public string StepName =>
        CustomerCopy.WizardSteps[Math.Clamp(Step, 1, CustomerCopy.WizardSteps.Length) - 1];

    /// <summary>
    /// The step names shown across the progress bar for this commitment level.
    /// </summary>
    public IReadOnlyList<string> Steps => CustomerCopy.WizardStepsFor(Tier);

    /// <summary>
    /// The visible step's number for the progress marker.
    /// </summary>
    public int StepNumber => WizardRules.StepNumber(Step, Tier);

    /// <summary>
    /// The count and the visible number depend on the level, so "Step N of M" need not read "of 7".
    /// </summary>
    public int StepCount => WizardRules.StepCount(Tier);

    /// <summary>The small "Step N of M · Name" line above the title.</summary>
    public string Eyebrow => CustomerCopy.WizardEyebrow(StepNumber, StepCount, StepName);

    /// <summary>
    /// <see cref="Eyebrow"/> in caps.
    /// </summary>
    public string EyebrowCaps => Eyebrow.ToUpperInvariant();

    /// <summary>
    /// The current step's title.
    /// </summary>
    public string Title { get; init; } = "Welcome to TalbeRia";

    /// <summary>
    /// The primary button's verb.
    /// </summary>
    public string NextLabel { get; init; } = "Get started";

    /// <summary>
    /// Whether the Back link shows: hidden on step 1 only, shown on
    /// every later step.
    /// </summary>
    public bool ShowBack => Step > 1;

    /// <summary>
    /// Whether the current step's primary action is enabled. The view
    /// decides; the XAML never carries the rule.
    /// </summary>
    public bool CanProceed { get; init; } = true;

    /// <summary>
    /// Whether the primary button shows its trailing arrow: on step 7 only.
    /// </summary>
    public bool NextHasArrow => Step == 7;

    /// <summary>
    /// The chosen commitment level, clamped to 0..2.
    /// </summary>
    public int Tier { get; init; }

    /// <summary>
    /// Whether step 5 shows its partner welcome as choices: at level 2.
    /// </summary>
    public bool ShowModeCards => Tier >= 2;

    /// <summary>
    /// The draft's partner-welcome choice, exactly as given.
    /// </summary>
    public PartnerMode PartnerMode { get; init; }

    /// <summary>
    /// Whether step 5 has anything to ask at all: any level above 0.
    /// </summary>
    public bool ShowHow => Tier >= 1;

    /// <summary>
    /// The question step 5 asks.
    /// </summary>
    public string HowTitle => Tier >= 2 && PartnerMode == PartnerMode.Key
        ? "Add locked hours?"
        : "How do you want to stay committed?";

    /// <summary>
    /// The cards step 5 shows, in order, for this commitment level and
    /// partner-welcome choice.
    /// </summary>
    public IReadOnlyList<(WizardHow How, string Label, string Plain, string Series)> HowCards =>
        WizardRules.HowCards(Tier, PartnerMode);

    /// <summary>The chosen option.</summary>
    public WizardHow How { get; init; }

    /// <summary>
    /// The chosen stop-and-think delay in minutes.
    /// </summary>
    public ulong DelayMinutes { get; init; } = 60;

    /// <summary>
    /// The delays step 5 offers, one per standard delay other than zero.
    /// </summary>
    public static IReadOnlyList<DelayOptionView> DelayOptions { get; } =
        [.. CommitmentView.StandardDelays
            .Where(minutes => minutes != 0)
            .Select(minutes => new DelayOptionView(minutes, CustomerCopy.CmDelayOption(minutes)))];

    /// <summary>
    /// The chosen locked-hours window.
    /// </summary>
    public LockedHoursForm Locked { get; init; } = new();

    /// <summary>
    /// The inline message shown on step 5 when locked hours is chosen
    /// but not finished, "" otherwise.
    /// </summary>
    public string HowError { get; init; } = string.Empty;

    /// <summary>
    /// What is locked right now in the schedule zone, for step 5's clock line.
    /// </summary>
    public string LockedNow { get; init; } = string.Empty;

    /// <summary>
    /// The schedule zone's name, for step 5's clock line.
    /// </summary>
    public string LockedZone { get; init; } = string.Empty;

    /// <summary>
    /// Whether step 4 asks for a password: any level but 0, unless one is
    /// already set.
    /// </summary>
    public bool AsksPassword => Tier > 0 && !PasswordKept;

    /// <summary>
    /// Whether the service reports that a password is already set.
    /// </summary>
    public bool PasswordKept { get; init; }

    /// <summary>
    /// Whether step 4 says a password is already set instead of asking
    /// for one.
    /// </summary>
    public bool ShowPasswordKept => Tier > 0 && PasswordKept;

    /// <summary>
    /// The text step 4 shows when a password is already set.
    /// </summary>
    public string PasswordKeptBody => CustomerCopy.WizardPasswordKeptBody(Tier);

    /// <summary>
    /// What to call the password out loud at this level.
    /// </summary>
    public string PasswordWhat => CustomerCopy.WizardPasswordWhat(Tier);

    /// <summary>
    /// Whether the level-0 note shows.
    /// </summary>
    public bool ShowTier0Note => Tier == 0;

    /// <summary>
    /// Whether step 4 says where recovery goes: at level 1, when the
    /// service reported a recovery address.
    /// </summary>
    public bool ShowsRecovery => Tier == 1 && !string.IsNullOrEmpty(RecoveryLine);

    /// <summary>
    /// The "goes to" sentence for the recovery address, empty when there
    /// is none.
    /// </summary>
    public string RecoveryLine { get; init; } = string.Empty;

    /// <summary>
    /// Whether a partner is asked for at all.
    /// </summary>
    public bool AsksPartner => Tier >= 2;

    /// <summary>
    /// The wizard never asks for a display name.
    /// </summary>
    public bool AsksDisplayName => false;

    /// <summary>
    /// Whether sign-in is available here or an account is signed in.
    /// </summary>
    public bool Licensed { get; init; }

    /// <summary>
    /// Whether the sign-in surface shows: on step 2.
    /// </summary>
    public bool ShowSignIn => ShowStep2;

    /// <summary>
    /// Whether an account is signed in right now.
    /// </summary>
    public bool SignedIn { get; init; }

    /// <summary>
    /// The signed-in account's masked email line. Empty with nobody
    /// signed in.
    /// </summary>
    public string SignedInAs { get; init; } = string.Empty;

    /// <summary>
    /// Whether the Early Intent Shield is on, from the draft's own
    /// checkbox.
    /// </summary>
    public bool EarlyIntent { get; init; } = true;

    /// <summary>
    /// The Early Intent Shield's grace window.
    /// </summary>
    public bool EarlyIntentGrace { get; init; }

    /// <summary>
    /// Whether step 3 shows the grace window's checkbox: only while the
    /// Early Intent Shield's own checkbox is on.
    /// </summary>
    public bool ShowEarlyIntentGrace => EarlyIntent;

    /// <summary>
    /// Step 4's distraction choice.
    /// </summary>
    public DistractionView Way { get; init; } = new() { Setup = true };

    /// <summary>
    /// Whether the participant asked for the typing cool-off.
    /// </summary>
    public bool CoolOff { get; init; }

    /// <summary>
    /// The cool-off's numbers: attempts, window and block, defaulting to
    /// 3, 3 and 10.
    /// </summary>
    public int CoolCount { get; init; } = 3;
    /// <summary>
    /// These defaults must match the literal 3, 3 and 10 in ShowCoolRecommended and
    /// CoolRecommendedText. Otherwise a fresh cool-off would offer the recommendation straight
    /// away.
    /// </summary>
    public int CoolWindowMinutes { get; init; } = 3;
    public int CoolBlockMinutes { get; init; } = 10;

    /// <summary>
    /// Whether the cool-off row offers the recommended numbers, once the
    /// participant has moved any of the three away from its default.
    /// Always false at exactly 3 attempts, in 3 minutes, block for 10.
    /// </summary>
    public bool ShowCoolRecommended =>
        CoolOff && (CoolCount != 3 || CoolWindowMinutes != 3 || CoolBlockMinutes != 10);

    /// <summary>
    /// The cool-off row's recommended line.
    /// </summary>
    public string CoolRecommendedText =>
        CustomerCopy.WizardCoolOffUseRecommended(3, 3, 10);

    /// <summary>
    /// The cool-off line for step 5, stated in its numbers.
    /// </summary>
    public string CoolOffLine => CustomerCopy.ShieldsCoolOffOff(CoolCount, CoolWindowMinutes, CoolBlockMinutes);

    /// <summary>
    /// Whether each new page waits behind frosted glass until it's been
    /// checked. Off by default.
    /// </summary>
    public bool SafeReveal { get; init; }

    /// <summary>
    /// The line shown while frosted glass is off.
    /// </summary>
    public string SafeRevealOffLine =>
        "Off. When on, each new page stays behind frosted glass until it's been checked.";

    /// <summary>
    /// Whether text is redacted before sending. On by default.
    /// </summary>
    public bool Redact { get; init; } = true;

    /// <summary>
    /// The partner's name.
    /// </summary>
    public string PartnerName { get; init; } = string.Empty;

    /// <summary>
    /// The partner's address.
    /// </summary>
    public string PartnerEmail { get; init; } = string.Empty;

    /// <summary>
    /// The participant's own name.
    /// </summary>
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>The display name's character counter, against a limit of 40.</summary>
    public string DisplayNameCount => CustomerCopy.WizardCount(DisplayName.Length, 40);

    /// <summary>
    /// The messages shown under the fields they belong to.
    /// </summary>
    public WizardErrors Errors { get; init; } = WizardErrors.None;

    /// <summary>
    /// The draft's focus serial.
    /// </summary>
    public int FocusSerial { get; init; }

    /// <summary>
    /// Step 7 (review)'s summary, one line each.
    /// </summary>
    public string SumLicenseValue =>
        SignedInAs.Length > 0 ? SignedInAs : (Licensed ? "Signed in" : "Not signed in");

    /// <summary>
    /// Licensed holds the availability value from From, so this note is empty whenever sign-in has
    /// a place here, signed in or not.
    /// </summary>
    public string SumLicenseNote =>
        Licensed ? string.Empty : "Sign in on the Account page to turn on visual review.";

    /// <summary>
    /// Pornography Shield is always listed. The others become "" and are filtered out so no empty
    /// entries or stray commas appear. For example, Early Intent off with Main chosen gives
    /// "Pornography Shield, Distraction Shield".
    /// </summary>
    public string SumShieldsValue =>
        string.Join(", ", new[] {
            "Pornography Shield",
            EarlyIntent ? "Early Intent Shield" : string.Empty,
            Way.Choice.Mode != DistractionMode.None ? "Distraction Shield" : string.Empty,
        }.Where(name => name.Length > 0));

    /// <summary>
    /// None and any other mode read "Off", which matches the shields line leaving out Distraction
    /// Shield.
    /// </summary>
    public string SumDistractionValue => Way.Choice.Mode switch {
        DistractionMode.Main => "Keep me productive",
        DistractionMode.Categories =>
            CustomerCopy.WizardSumDistractionCategories(DistractionChoice.Names(Way.Choice.Scopes)),
        _ => "Off",
    };

    /// <summary>
    /// The distraction sentence's second line, only on the Main choice:
    /// how many items About your work holds right now.
    /// </summary>
    public string SumDistractionNote {
        get {
            // Only the Main choice gets a second line. Categories and Off return "".
            if (Way.Choice.Mode == DistractionMode.Main) {
                // With zero items the line invites adding some instead of stating a count of 0.
                return Way.About.Items.Count > 0
                    ? CustomerCopy.WizardSumAboutSome(Way.About.Items.Count)
                    : "Nothing in About your work yet. Add to it on the Shields page.";
            }
            return string.Empty;
        }
    }

    public string SumCoolOffValue => CoolOff ? "On" : "Off";

    /// <summary>
    /// The cool-off sentence's second line: its numbers, or the plain
    /// invitation to turn it on later on Shields.
    /// </summary>
    public string SumCoolOffNote => CoolOff
        ? CustomerCopy.WizardSumCoolOffNote(CoolCount, CoolWindowMinutes, CoolBlockMinutes)
        : "Turn it on any time on the Shields page.";

    public string SumSafeRevealValue => SafeReveal ? "On" : "Off";

    /// <summary>
    /// The frosted-glass sentence's second line: what it does, or the plain
    /// invitation to turn it on later on Shields.
    /// </summary>
    public string SumSafeRevealNote => SafeReveal
        ? "Each new page stays behind frosted glass until it's been checked."
        : "Turn it on any time on the Shields page.";

    /// <summary>
    /// This second line describes redaction, the only preference step 7 reports under the shields
    /// row.
    /// </summary>
    public string SumShieldsNote => Redact
        ? "Text is redacted before sending."
        : "Text is not redacted before sending. You can turn that on in Preferences.";

    public string SumCommitmentValue => CustomerCopy.Tier(Tier);

    /// <summary>
    /// The name is trimmed here and in SumPartnerValue, so leading or trailing spaces typed in the
    /// draft never reach the summary.
    /// </summary>
    public string SumCommitmentNote => CustomerCopy.WizardSumTier(Tier, PartnerName.Trim());

    /// <summary>
    /// The level is at most 2, so this holds only at level 2, the same rule as AsksPartner.
    /// </summary>
    public bool ShowSumPartner => Tier >= 2;

    public string SumPartnerValue => PartnerName.Trim();

    /// <summary>
    /// The partner line, with the partner's address masked.
    /// </summary>
    public string SumPartnerNote => CustomerCopy.WizardSumPartnerNote(WizardRules.Mask(PartnerEmail));

    /// <summary>
    /// Only at levels 0 and 1, and only when a recovery address is known.
    /// </summary>
    public bool ShowSumRecovery => Tier <= 1 && SumRecoveryValue.Length > 0;

    /// <summary>
    /// Only From fills this, with the masked recovery address. Left empty, ShowSumRecovery stays
    /// false at every level.
    /// </summary>
    public string SumRecoveryValue { get; init; } = string.Empty;

    public string Alert { get; init; } = string.Empty;
    public bool HasAlert => Alert.Length > 0;
    public string ServiceNotice { get; init; } = string.Empty;
    public string Version { get; init; } = string.Empty;

    /// <summary>
    /// The version line, built by the customer-copy helper from
    /// <see cref="Version"/>.
    /// </summary>
    public string VersionLine => CustomerCopy.WizardVersion(Version);

    /// <summary>
    /// Renders the snapshot with its own draft.
    /// </summary>
    public static WizardView From(PanelSnapshot snapshot) {
        // Checked before the draft is read off the snapshot.
        ArgumentNullException.ThrowIfNull(snapshot);
        return From(snapshot, snapshot.WizardDraft);
    }

    /// <summary>
    /// Like <see cref="From(PanelSnapshot)"/>, but renders <paramref name="draft"/>
    /// instead of the snapshot's own draft.
    /// </summary>
    public static WizardView From(PanelSnapshot snapshot, WizardDraft draft) {
        // Both arguments are checked up front, before any field is read.
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(draft);

        // Status is read with ?. throughout. A null status means no first run, no password set, no
        // recovery address and no schedules.
        var status = snapshot.Status;
        // A missing level counts as 0, and out-of-range values are pulled in, for example 5
        // becomes 2 and -1 becomes 0. Every level check and text lookup in this record relies on
        // 0..2.
        int tier = Math.Clamp(snapshot.WizardTier ?? 0, 0, 2);
        // For example 0 becomes 1 and 9 becomes 7, so TitleOf's fallback arm only ever serves step
        // 7.
        int step = Math.Clamp(snapshot.WizardStep, 1, 7);
        // Either source is enough to count as signed in. A present account wins even when the
        // status is null or reports another state.
        bool licensed = snapshot.SignIn.Account != null
            || (status?.SignIn is { } signInStatus && signInStatus.State == SignInState.SignedIn);
        // True when sign-in has a place here or an account is already signed in. It feeds both the
        // step-2 gate and Licensed, so Licensed can be true with nobody signed in.
        bool signIn = SignInView.HasPlace(status) || licensed;

        // With pages showing, the wizard follows the service's own first-run flag, and a null
        // status hides it. While disconnected it stays up only if the draft recorded an earlier
        // first run. With neither, it is hidden.
        bool show = snapshot.ShowPages
            ? status?.FirstRun == true
            : snapshot.ShowDisconnected && draft.WasFirstRun;

        // Only step 2 has its own gate here: sign-in must be available and no restore choice may
        // be pending. Every step is blocked while pages are hidden or the draft is busy. How goes
        // through HowFor with the level and partner mode, so it can differ from the draft's value.
        // HowError is only worked out when the draft has flagged locked hours. A null schedule
        // list becomes empty.
        var shell = new WizardView {
            ShowWizard = show,
            ServiceDown = snapshot.ShowDisconnected,
            Step = step,
            Title = TitleOf(step),
            NextLabel = NextOf(step),
            CanProceed = snapshot.ShowPages && !draft.Busy
                && (step != 2 || (signIn && snapshot.SignIn.Choice.Stage == RestoreChoiceStage.None)),
            SignedIn = licensed,
            SignedInAs = snapshot.SignIn.Account is { } account
                ? CustomerCopy.AccountSignedInAs(account.EmailMasked) : string.Empty,
            Tier = tier,
            PartnerMode = draft.PartnerMode,
            How = WizardRules.HowFor(tier, draft.PartnerMode, draft.How),
            DelayMinutes = draft.DelayMinutes,
            Locked = draft.Locked,
            HowError = draft.Errors.LockedHours ? WizardRules.HowError(tier, draft.PartnerMode, draft) : string.Empty,
            LockedNow = WizardRules.LockedNow(tier, draft, status?.Schedules ?? [], snapshot.Now, snapshot.Zone),
            LockedZone = CustomerCopy.CmLockedZone(ScheduleTime.ZoneName(snapshot.Zone)),
            PasswordKept = status?.PasswordSet == true,
            Licensed = signIn,
            EarlyIntent = draft.EarlyIntent,
            EarlyIntentGrace = draft.EarlyIntentGrace,
            Way = DistractionView.ForSetup(
                snapshot, draft.Way, draft.Pending, draft.CategoriesOpen),
            CoolOff = draft.CoolOff,
            CoolCount = draft.CoolCount,
            CoolWindowMinutes = draft.CoolWindowMinutes,
            CoolBlockMinutes = draft.CoolBlockMinutes,
            SafeReveal = draft.SafeReveal,
            Redact = draft.Redact,
            RecoveryLine = status?.Recovery is { } ra ? CustomerCopy.RecoveryGoesTo(ra) : string.Empty,
            SumRecoveryValue = status?.Recovery is { } rv ? EmailMask.Of(rv.EmailMasked) : string.Empty,
            PartnerName = draft.PartnerName,
            PartnerEmail = draft.PartnerEmail,
            DisplayName = draft.DisplayName,
            Errors = draft.Errors,
            FocusSerial = draft.FocusSerial,
            Alert = snapshot.WizardNotice,
            ServiceNotice = snapshot.ServiceNotice,
            Version = ShellView.VersionFor(snapshot),
        };
        return shell;
    }

    /// <summary>The step's own title.</summary>
    static string TitleOf(int step) => step switch {
        1 => "Welcome to TalbeRia",
        2 => "Sign in",
        3 => "Choose your shields",
        4 => "Choose how to handle distraction",
        5 => "How firm should this be?",
        6 => "Who holds the key?",
        _ => "Your shields are ready",
    };

    /// <summary>The primary button's verb; step seven's arrow comes from
    /// <see cref="NextHasArrow"/> alone, never built into the label.</summary>
    static string NextOf(int step) => step switch {
        1 => "Get started",
        7 => "Open Dashboard",
        _ => "Next",
    };
}
