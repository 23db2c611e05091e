/*
 * Holds a whole service state in memory so the control panel can be driven and tested without a
 * running service. Intents and protocol bodies are checked against the same gates the service
 * applies (credentials, sessions, freezes, partner rules and list limits) before any state
 * changes. GetStatusAsync hands out a copy of the state, SendAsync runs an intent through an
 * ordered chain of gates before Apply writes it, and ExchangeAsync routes a body through
 * SignInExchange and then Exchange. Every public entry point that reads or changes state first
 * checks PipeUp and then records the traffic tests count. Settable properties stage canned
 * replies, refusals and late answers.
 */
namespace TalbeRia.ControlPanel;

/// <summary>
/// A test double that records what it is sent, replies with realistic canned
/// outcomes, and reports (in <see cref="IsConnected"/>) whether the pipe is up.
///
/// It enforces the same rules the real service does — the credential gate and
/// the partner ladder — so a test that passes against it exercises the real
/// behavior. A double that accepted whatever it was told would let those tests
/// pass while the product was broken.
/// </summary>
public sealed class FakeServiceClient : IServiceClient
{
    /// <summary>
    /// GetStatusAsync, SendAsync, ExchangeAsync and the partner test hooks take this lock, so a
    /// background status poll and a user action never interleave half-way through a state change.
    /// </summary>
    private readonly object _gate = new();

    /// <summary>
    /// The single source of truth for what the service reports. Handlers never mutate it in place;
    /// each step builds a new record with `with` and stores it back, so a snapshot already handed
    /// out keeps its old values.
    /// </summary>
    public ServiceStatus Status { get; set; } = new();

    /// <summary>Whether the control pipe is up; flipping this simulates the service coming and going.</summary>
    public bool PipeUp { get; set; } = true;

    /// <summary>
    /// Only TryConnectAsync can set this true. Any status read, intent or exchange that finds the
    /// pipe down drops it to false, and it stays false until TryConnectAsync runs again, even if
    /// the pipe comes back.
    /// </summary>
    public bool IsConnected { get; private set; }

    /// <summary>The conversation so far, minus background reads.</summary>
    public List<ProtocolBody> Exchanges { get; } = [];

    /// <summary>The account this device is signed in to, if any.</summary>
    public AccountInfo? Account { get; set; }

    /// <summary>When set, every account question is refused with this reason.</summary>
    public Reason? AccountRefusal { get; set; }

    /// <summary>When set, the account question gets exactly this reply.</summary>
    public ProtocolBody? AccountAnswer { get; set; }

    /// <summary>When set, the account question is never answered.</summary>
    public bool AccountSilent { get; set; }

    /// <summary>
    /// Counts only codes actually issued; a CreatePairingCode ask answered with NeedsUnlock does
    /// not add to it.
    /// </summary>
    public int PairingCodesMade { get; private set; }

    /// <summary>The words a just-started sign-in shows.</summary>
    public IReadOnlyList<string> SignInWords { get; set; } = ["maple", "river"];

    /// <summary>The value the owner types to finish this fake's sign-in.</summary>
    public string SignInCodeValue { get; set; } = "482913";

    /// <summary>The value every fresh pairing carries.</summary>
    public string PairingValue { get; set; } = "K7QF3MXP";

    /// <summary>The account a finished sign-in joins; null stands for a plan with no place left.</summary>
    public AccountInfo? SignInJoins { get; set; } = DemoAccount;

    /// <summary>What an exported settings file carries.</summary>
    public string SettingsContents { get; set; } = """{"format":"talberia-settings","version":1}""";

    /// <summary>How a restore announces itself — tallies, or a named failure.</summary>
    public ProtocolBody.IntentResult ImportResult { get; set; } =
        new(IntentOutcome.Applied.Instance, "", 12u, null);

    /// <summary>
    /// A client whose every call behaves as if the service were unreachable: TryConnectAsync
    /// answers false, reads return null, and intents return Down.
    /// </summary>
    public static FakeServiceClient Down() => new() { PipeUp = false };

    /// <summary>A connected panel serving believable demo data — what `dotnet run` shows.</summary>
    public static FakeServiceClient Demo() => new()
    {
        PipeUp = true,
        Account = DemoAccount,
        Status = new ServiceStatus
        {
            Monitoring = true,
            Health = Health.Ok,
            Shields = new ShieldFlags(true, true, true, false),
            Scopes = ScopeFlags.AllOff,
            DistractionWay = new DistractionStatus(DistractionMode.Main, true, new ScopeFlags(true, false, false, true, false, false, true), false, ScopeFlags.AllOff),
            Lock = LockState.None,
            Tier = 1,
            PolicyVersion = 3,
            Channel = Channel.Stable,
            QuestionSet = "shields-v5",
            Distraction = new DistractionScore(200, 800, 100, 640),
            Update = new UpdateStatus("2.0.0-beta.0", null, UpdatePhase.Idle, null, null),
            DelayMs = 1_800_000,
            PasswordSet = false,
            UlyssesCapDays = 7,
            Autostart = true,
            Platforms = new PlatformFlags(false, true, false, false, true, false, false),
            Settings = SettingsStatus.Initial with
            {
                EarlyIntent = true,
                Platforms = new PlatformFlags(false, true, false, false, true, false, false),
            },
            RecommendedLines = new RecommendedLines(
                TripLines.Defaults.EarlyIntentMilli,
                TripLines.Defaults.DistractionMilli),
            Accounts = new List<AccountRow>
            {
                new("S-1-5-21-1-2-3-1001", "Child", false),
                new("S-1-5-21-1-2-3-1002", "Parent", false),
            },
            Youth = new List<YouthProfile>
            {
                new("youth", new List<string> { "S-1-5-21-1-2-3-1001" }, false, 550, 5_000,
                    new PlatformFlags(false, false, false, false, true, false, false), "",
                    "Homework and reading", "", false, false, false),
            },
            Schedules = new List<ScheduleDraft>
            {
                new("focus", "Focus", true, [0, 1, 2, 3, 4, 5, 6], "", 540, 1_020,
                    "Eastern Standard Time", -300, true, false, null, null, false),
            },
        },
    };

    /// <summary>A believable demo account — signed in, one device checked in, one away.</summary>
    private static AccountInfo DemoAccount => new()
    {
        EmailMasked = "j•••@example.com",
        Plan = AccountPlan.Personal,
        Places = 3,
        Used = 2,
        ManageUrl = "https://example.com/billing",
        Devices = new List<AccountDevice>
        {
            new("dev-this", "Study PC", DevicePlatform.Windows, "2026-12-03T10:00:00Z", false, true, false),
            new("dev-mac", "Laptop", DevicePlatform.Macos, "2026-12-01T09:00:00Z", false, false, false),
        },
    };

    /// <summary>
    /// Connection is decided purely by PipeUp at the moment of the call, with no lock and no retry.
    /// A test that flips PipeUp afterwards sees IsConnected change only on the next call that
    /// reaches a pipe check.
    /// </summary>
    public Task<bool> TryConnectAsync(CancellationToken cancellationToken)
    {
        IsConnected = PipeUp;
        return Task.FromResult(PipeUp);
    }

    /// <summary>
    /// Counts only reads made while the pipe is up, so a poll-cadence test is not skewed by reads
    /// against a down pipe.
    /// </summary>
    public int StatusReads { get; private set; }

    /// <summary>
    /// The delay an informed partner's pending confirmation will bring with it,
    /// when not null.
    /// </summary>
    public ulong? DelayOnConfirmMs { get; set; }

    /// <summary>
    /// A status read never changes service state apart from the read counter. It recomputes the
    /// password lockout countdown on every read, so the panel sees the countdown shrink without
    /// anything being written to Status.
    /// </summary>
    public Task<ServiceStatus?> GetStatusAsync(CancellationToken cancellationToken)
    {
        lock (_gate)
        {
            // The down check comes before the counter, so a read against a dead pipe is neither
            // counted nor answered.
            if (!PipeUp) { IsConnected = false; return Task.FromResult<ServiceStatus?>(null); }
            StatusReads += 1;
            // The lockout figure is derived from the private lockout deadline rather than stored
            // in Status. For example, a read 12.3 seconds into a 30-second lockout reports 17,700
            // ms, and a read after the deadline reports null.
            return Task.FromResult<ServiceStatus?>(
                Clone(Status) with { PasswordLockoutRemainingMs = LockoutRemainingMs() });
        }
    }

    /// <summary>
    /// Gates run in a fixed order and the first one that answers wins: pipe, wording check,
    /// full-bundle password, the staged NeedsUnlock countdown, sign-in and device intents,
    /// both-ways distraction, preferences, a staged reply, line and follow validation, silence,
    /// partner alerts, about list, excluded apps, and then delay rules. Only an intent that passes
    /// them all reaches Apply. Moving a gate changes which refusal a test sees when several apply
    /// at once.
    /// </summary>
    public Task<IntentReply> SendAsync(Intent intent, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(intent);
        lock (_gate)
        {
            if (!PipeUp) { IsConnected = false; return Task.FromResult<IntentReply>(IntentReply.Down.Instance); }
            // The intent is recorded before any gate runs, so Intents also holds refused intents
            // and lets tests assert on what the panel tried to send, not only on what landed.
            Intents.Add(intent);

            // Runs ahead of the credential gates, so unchecked youth wording is refused even when
            // a session would otherwise have let the edit through.
            if (WordingGate(intent) is { } spelling) return Task.FromResult<IntentReply>(new IntentReply.Refused(spelling));
            // Returns null for anything other than a full support bundle on a protected device,
            // letting the chain continue.
            var fullBundle = FullBundleGate(intent);
            if (fullBundle is not null) return Task.FromResult(fullBundle);
            // Each gated intent uses up one unit of the staged countdown. For example, with
            // NeedsUnlockRemaining at 2, the first two uncovered intents get NeedsUnlock and the
            // third proceeds. CompleteSetup and intents already covered by the open session skip
            // the countdown without using it.
            if (NeedsUnlockRemaining > 0 && intent is not Intent.CompleteSetup && !Covers(intent))
            {
                NeedsUnlockRemaining -= 1;
                return Task.FromResult<IntentReply>(new IntentReply.NeedsUnlock(NeedsUnlockPurpose));
            }
            // Sign-in, device, web-request and restore intents are settled entirely here and never
            // reach Apply, so none of the later setting gates or the session ending apply to them.
            var signIn = SignInIntent(intent);
            if (signIn is not null) return Task.FromResult(signIn);
            // Checked before any write, so a request that would run the main distraction shield
            // and categories together leaves state untouched.
            if (BothWaysRefusal(intent) is { } bothWays)
                return Task.FromResult<IntentReply>(new IntentReply.Refused(bothWays));

            // A batch with any bad change is refused as a whole, so no partial preference update
            // ever lands.
            if (intent is Intent.SetPreferences preferenceChanges
                && PreferencesRefusal(preferenceChanges) is { } rejected)
                return Task.FromResult<IntentReply>(rejected);

            // A staged reply wins before the write happens; only an applied one
            // lets the change land.
            if (NextSettingReply is { } staged)
            {
                // The staged reply is cleared before it is returned, so it answers exactly one
                // intent. A staged NeedsUnlock or Refused returns without writing, which lets a
                // test prove the panel does not assume success.
                NextSettingReply = null;
                if (staged is IntentReply.Applied) Apply(intent);
                return Task.FromResult(staged);
            }

            // Only the early-intent and distraction lines are checked against Sensitivity.IsLine;
            // a line for any other shield passes straight to Apply.
            if (intent is Intent.SetTripLine line
                && line.Shield is ShieldId.EarlyIntent or ShieldId.Distraction
                && !Sensitivity.IsLine(line.Milli))
                return Task.FromResult<IntentReply>(
                    new IntentReply.Refused(Reason.BadPayload));
            // Following the recommendation is accepted only for the two shields that have one.
            // Turning it on also needs a recommendation in Status, while turning it off never
            // does.
            if (intent is Intent.SetFollowRecommended follow
                && (follow.Shield is not (ShieldId.EarlyIntent or ShieldId.Distraction)
                    || follow.Follow && Status.RecommendedLines is null))
                return Task.FromResult<IntentReply>(
                    new IntentReply.Refused(Reason.BadPayload));

            // Each of these refusal helpers returns null when the change may go ahead, so the
            // pattern match falls through to the next gate.
            if (intent is Intent.SetSilenceAlert silence
                && SilenceRefusal(silence) is { } tooLong)
                return Task.FromResult(tooLong);

            if (intent is Intent.SetPartnerAlerts partnerAlerts
                && PartnerAlertsRefusal(partnerAlerts) is { } refused)
                return Task.FromResult(refused);

            if (intent is Intent.SetAbout about
                && AboutRefusal(about) is { } aboutRefused)
                return Task.FromResult(aboutRefused);

            // The app check compares with ExcludedApp.IsSameApp, so a duplicate is refused before
            // the list size is looked at.
            if (intent is Intent.AddExcludedApp addExcluded
                && ExcludedRefusal(addExcluded.App) is { } excludedRefused)
                return Task.FromResult<IntentReply>(
                    new IntentReply.Refused(excludedRefused));

            // On tier 0 with an invited partner who is not yet saved, whose confirmation will
            // bring tiers and who is in Informed mode, a delay is held in DelayOnConfirmMs instead
            // of being refused. A zero delay is held as null. The intent returns Applied without
            // touching Status.DelayMs.
            if (intent is Intent.SetDelay delayChange
                && Status.Tier == 0
                && Status is { PartnerSaved: false, PartnerPending: { TierOnConfirm: true, Mode: PartnerMode.Informed } })
            {
                DelayOnConfirmMs = delayChange.DelayMs > 0 ? delayChange.DelayMs : null;
                return Task.FromResult<IntentReply>(IntentReply.Applied.Instance);
            }

            // Outside that pending-partner case, any non-zero delay on tier 0 is refused, while
            // setting the delay to zero is always allowed through.
            if (intent is Intent.SetDelay delayWithoutTier && delayWithoutTier.DelayMs > 0
                && Status.Tier == 0)
                return Task.FromResult<IntentReply>(
                    new IntentReply.Refused(Reason.DelayRequiresTier));

            Apply(intent);
            // Changing the tier or delay, or a setup reset, ends any open session, so the next
            // weakening change has to unlock again under the new rules.
            if (intent is Intent.SetTier or Intent.SetDelay or Intent.SetupReset) EndSession();
            // A support bundle reply carries the path Apply just chose; every other intent gets
            // the shared Applied instance.
            return Task.FromResult<IntentReply>(intent is Intent.ExportSupportBundle
                ? new IntentReply.Applied(SupportPath)
                : IntentReply.Applied.Instance);
        }
    }

    public Task<ProtocolBody?> ExchangeAsync(ProtocolBody body, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(body);
        lock (_gate)
        {
            // Like the other entry points, a dead pipe answers null without recording the body.
            if (!PipeUp) { IsConnected = false; return Task.FromResult<ProtocolBody?>(null); }
            // Activity polls are left out of Exchanges so a test can read the real conversation
            // without filtering background traffic; they are counted in ActivityAsks instead.
            if (body is not ProtocolBody.GetActivity) Exchanges.Add(body);

            // When a late wording reply is staged, the returned task completes only when the test
            // completes WordingPending. The lock is released when this method returns, so other
            // calls can run while the check is still out.
            if (body is ProtocolBody.CheckYouthWording check && WordingPending is { } pending)
                return AwaitWordingAsync(check, pending);
            if (body is ProtocolBody.GetAccount && AccountSilent)
                return Task.FromResult<ProtocolBody?>(null); // a reply that never comes

            // Everything else is answered synchronously under the lock, through SignInExchange
            // first and then the general Exchange switch.
            return Task.FromResult<ProtocolBody?>(Exchange(body));
        }
    }

    /// <summary>The held trip the feedback screen shows, if any.</summary>
    public ProtocolBody.FeedbackHoldView? Hold { get; set; }

    /// <summary>How the wording check answers; unset, the words come back cleaned as a suggestion.</summary>
    public Func<ProtocolBody.CheckYouthWording, WordingOutcome>? WordingAnswer { get; set; }

    /// <summary>How an about item is tidied; unset, it comes back normalized as a suggestion.</summary>
    public Func<ProtocolBody.TidyAboutItem, TidyOutcome>? TidyAnswer { get; set; }

    /// <summary>How the platform question answers; unset, no app has a platform.</summary>
    public Func<ProtocolBody.GetPlatformApps, ProtocolBody>? PlatformAnswer { get; set; }

    /// <summary>A reply that arrives late, so tests can type while it is still out.</summary>
    public Task<WordingOutcome>? WordingPending { get; set; }

    /// <summary>A sample of what the shade shows for a trip — what `dotnet run` renders.</summary>
    public static ProtocolBody.FeedbackHoldView? SampleHold(string id)
    {
        ArgumentNullException.ThrowIfNull(id);
        // The hold is built from keywords inside the id, so tests can ask for any variant by
        // naming it. An id containing the keyword for a missing hold returns null.
        if (id.Contains("gone", StringComparison.Ordinal)) return null;
        var youth = id.Contains("youth", StringComparison.Ordinal);
        var localGuard = id.Contains("local", StringComparison.Ordinal);
        var early = id.Contains("early", StringComparison.Ordinal);
        // Precedence runs youth, pornography, local guard, early intent, then distraction. The
        // local flag still applies on its own, so an id containing both the youth and local
        // keywords yields a youth shield with no confidence and no image.
        var shield = youth ? "youth"
            : id.Contains("porn", StringComparison.Ordinal) ? "pornography"
            : localGuard ? "local_guard"
            : early ? "early_intent" : "distraction";
        // Confidence is null for the local guard; otherwise high gives 91.4, mid gives 72.6, and
        // anything else 82.3.
        double? confidence = localGuard ? null
            : id.Contains("high", StringComparison.Ordinal) ? 91.4
            : id.Contains("mid", StringComparison.Ordinal) ? 72.6 : 82.3;
        // The threshold is null only for the local guard, and the 700 figure is dropped for both
        // the local guard and pornography. The image is offered unless the hold is a local-guard
        // one or the id asks for no image.
        return new ProtocolBody.FeedbackHoldView(
            id, shield, confidence,
            localGuard ? null : 70.0,
            localGuard || shield == "pornography" ? null : 700u,
            "Example Video Site: funny clips", "https://example.com/watch?v=sample",
            "Microsoft Edge (msedge.exe)", "primary",
            "shields-sample", "2.0.0-beta.30",
            ImageAvailable: !localGuard && !id.Contains("noimage", StringComparison.Ordinal),
            ImageSecondsLeft: 300,
            Problem: id.Contains("problem", StringComparison.Ordinal),
            Youth: youth);
    }

    /// <summary>
    /// These counters only ever grow within one fake's life, except WrongCodes, which
    /// RequestPartnerCode resets to zero along with the spent-code flag.
    /// </summary>
    public int WrongCodes { get; private set; }
    public int CodesMailed { get; private set; }
    public int InvitesMailed { get; private set; }

    /// <summary>Whether a new partner waits for an invitation to be confirmed before being saved.</summary>
    public bool PartnerMustConfirm { get; set; }
    /// <summary>The address typed, held aside by the service until its link is clicked.</summary>
    private string _pendingEmail = string.Empty;
    /// <summary>
    /// A countdown shared by SendAsync, CreatePairingCode, sign-in start and pair, and ArmUlysses.
    /// Each gated request that meets it decrements it once and gets NeedsUnlock with
    /// NeedsUnlockPurpose. The sign-in and pairing asks consult it only while no session is open,
    /// whereas ArmUlysses consults it regardless.
    /// </summary>
    public int NeedsUnlockRemaining { get; set; }
    public Purpose NeedsUnlockPurpose { get; set; }

    /// <summary>The reply the next setting change gets instead of its own, consumed once.</summary>
    public IntentReply? NextSettingReply { get; set; }

    public IntentReply UnlockReply { get; set; } = IntentReply.Applied.Instance;

    public string MasterPassword { get; set; } = "fixture-secret";
    public string PartnerCode { get; set; } = "ABC23456";
    public string RecoveryCode { get; set; } = "654321";

    /// <summary>
    /// ResendInvite, RequestPartnerCode and RecoveryMail fail with this reason while it is set. The
    /// first invite sent by SetPartner does not consult it.
    /// </summary>
    public Reason? MailFailure { get; set; }
    /// <summary>The notices the fake would have mailed, in order.</summary>
    public List<string> Notices { get; } = [];
    /// <summary>
    /// The state given to the pending record SetPartner creates when PartnerMustConfirm is on.
    /// </summary>
    public InviteState NewInviteState { get; set; } = InviteState.Waiting;
    private bool _recoveryPending;
    private int _passwordFailures;
    private string _partnerEmail = string.Empty; // mirrors the service's record; a change is compared against it
    public string AccountMasked { get; set; } = "a***@example.com";
    /// <summary>
    /// StartWait uses this to choose between a wait that starts already in the Ready phase and one
    /// that starts in the Waiting phase.
    /// </summary>
    public bool WaitReady { get; set; } = true;
    public string SupportPath { get; private set; } = string.Empty;
    /// <summary>The address the partner hint stands for.</summary>
    public string HintedPartnerEmail { get; set; } = string.Empty;
    /// <summary>The journal as the service owns it.</summary>
    public List<ActivityRow> ActivityRows { get; } = [];

    /// <summary>Every ask the fake answered — what a poll test counts to prove its cadence.</summary>
    public List<ProtocolBody.GetActivity> ActivityAsks { get; } = [];

    /// <summary>Called with every activity ask before it is answered.</summary>
    public Action<ProtocolBody.GetActivity>? OnActivityAsk { get; set; }
    /// <summary>
    /// Null returns every matching row on one page; a value caps each page and sets More when rows
    /// were left out.
    /// </summary>
    public int? ActivityPageSize { get; set; }

    /// <summary>Set for a test that drifts the journal without adding a row — what only the revision can see.</summary>
    public ulong? ActivityRevision { get; set; }

    /// <summary>
    /// Returned with every activity page and folded into the computed revision, so clearing the
    /// journal without removing rows still changes the revision.
    /// </summary>
    public ulong ActivityClearedThroughMs { get; set; }

    /// <summary>
    /// The ask is still recorded and OnActivityAsk still fires before this refusal is returned.
    /// </summary>
    public Reason? ActivityRefusal { get; set; }

    /// <summary>
    /// MinValue means no lockout is running; LockoutRemainingMs treats any deadline already in the
    /// past as none.
    /// </summary>
    private DateTime _lockoutUntil = DateTime.MinValue;
    /// <summary>
    /// Holds the last suggested wording per profile id. Marked compares against it to decide
    /// whether words the panel saves were the ones the check answered.
    /// </summary>
    private readonly Dictionary<string, YouthWording> _wordingReplies = new(StringComparer.Ordinal);

    /// <summary>What the service answers about sign-in, pairing, the account and settings files; null for anything else.</summary>
    private ProtocolBody? SignInExchange(ProtocolBody body)
    {
        // Refusal staging differs by case: for the account question a staged AccountAnswer wins
        // over AccountRefusal, while starting and pairing check AccountRefusal before the unlock
        // countdown. Anything this switch does not own returns null so Exchange can answer it.
        switch (body)
        {
            case ProtocolBody.SignInStart:
                if (AccountRefusal is { } startRefusal)
                    return new ProtocolBody.ErrorBody(ErrorCode.Refused, startRefusal);
                if (SignInNeedsUnlock() is { } startLocked) return startLocked;
                // Starting a sign-in rewrites the live sign-in status to Waiting with the staged
                // words, so a later SignInCode intent has something to finish against.
                Status = Status with
                {
                    SignIn = new SignInStatus
                    {
                        State = SignInState.Waiting, Words = SignInWords, EmailMasked = "j•••@example.com",
                    },
                };
                return new ProtocolBody.SignInStarted(SignInWords, "j•••@example.com", 600);
            case ProtocolBody.SignInPair pair:
                if (AccountRefusal is { } pairRefusal) return Refused(pairRefusal);
                if (SignInNeedsUnlock() is { } pairLocked) return pairLocked;
                // A wrong pairing value leaves the account unchanged; a right one joins
                // SignInJoins, which may be null and so leaves the device without an account.
                if (pair.Code != PairingValue) return Refused(Reason.PairingInvalid);
                Account = SignInJoins;
                return new ProtocolBody.IntentResult(IntentOutcome.Applied.Instance, "");
            case ProtocolBody.GetAccount:
                if (AccountAnswer is { } answer) return answer;
                if (AccountRefusal is { } accountRefusal)
                    return new ProtocolBody.ErrorBody(ErrorCode.Refused, accountRefusal);
                return Account is { } account
                    ? new ProtocolBody.Account(account)
                    : new ProtocolBody.ErrorBody(ErrorCode.Refused, Reason.NoAccount);
            case ProtocolBody.CreatePairingCode:
                // Same countdown rule as the sign-in asks: only consulted when no session is open,
                // and a NeedsUnlock answer does not count as a code made.
                if (NeedsUnlockRemaining > 0 && Status.Session is null)
                {
                    NeedsUnlockRemaining -= 1;
                    return new ProtocolBody.IntentResult(
                        new IntentOutcome.NeedsUnlock(NeedsUnlockPurpose), "");
                }
                PairingCodesMade += 1;
                return new ProtocolBody.PairingCode(PairingValue, 300);
            case ProtocolBody.ExportSettings:
                return new ProtocolBody.SettingsFile(SettingsContents);
            // A settings import answers with ImportResult exactly as staged, without changing any
            // state.
            case ProtocolBody.IntentBody { Intent: Intent.ImportSettings }:
                return ImportResult;
            default:
                return null;
        }
    }

    /// <summary>
    /// Returns null when the countdown is spent or a session is open; otherwise it uses one unit of
    /// the countdown.
    /// </summary>
    private ProtocolBody.IntentResult? SignInNeedsUnlock()
    {
        if (NeedsUnlockRemaining == 0 || Status.Session is not null) return null;
        NeedsUnlockRemaining -= 1;
        return new ProtocolBody.IntentResult(new IntentOutcome.NeedsUnlock(NeedsUnlockPurpose), "");
    }

    /// <summary>The sign-in, device and pending-request intents; null for anything else.</summary>
    private IntentReply? SignInIntent(Intent intent)
    {
        switch (intent)
        {
            case Intent.SignInCode code:
            {
                var live = Status.SignIn;
                // A code is accepted only while the sign-in is Waiting or after a wrong code; in
                // any other state, including when no sign-in is live, it is refused as Expired.
                if (live is not { State: SignInState.Waiting or SignInState.CodeWrong })
                    return new IntentReply.Refused(Reason.Expired);
                if (code.Code != SignInCodeValue)
                {
                    // An unset attempts count is taken as 5, so the first miss leaves 4. Each miss
                    // lowers it, and the miss that reaches 0 moves the sign-in to Failed and
                    // answers CodeAttemptsUsed instead of SignInCodeWrong. Math.Max keeps the
                    // value from going below zero before the byte cast.
                    var left = (byte)Math.Max(0, (live.AttemptsLeft ?? 5) - 1);
                    Status = Status with
                    {
                        SignIn = left != 0
                            ? live with { State = SignInState.CodeWrong, AttemptsLeft = left }
                            : live with { State = SignInState.Failed, AttemptsLeft = null, Code = "code_attempts_used" },
                    };
                    return new IntentReply.Refused(left == 0 ? Reason.CodeAttemptsUsed : Reason.SignInCodeWrong);
                }
                // A right code finishes through Joined, which may land on PlanFull rather than
                // SignedIn.
                return Joined(live);
            }
            case Intent.SignInCancel:
                Status = Status with { SignIn = null };
                return IntentReply.Applied.Instance;
            case Intent.SignInResolve:
            {
                // A staged refusal is consumed here instead of by the general staged-reply gate,
                // because sign-in intents return before that gate is reached. SummaryChanged or
                // KeyFrozen also sends a sign-in that was in the choice state back to Waiting and
                // clears the choice.
                if (NextSettingReply is IntentReply.Refused staged)
                {
                    NextSettingReply = null;
                    if (staged.Reason is Reason.SummaryChanged or Reason.KeyFrozen
                        && Status.SignIn is { State: SignInState.Choice } choosing)
                        Status = Status with { SignIn = choosing with { State = SignInState.Waiting, Choice = null } };
                    return staged;
                }
                return Status.SignIn is { State: SignInState.Choice } chosen
                    ? Joined(chosen)
                    : new IntentReply.Refused(Reason.Expired);
            }
            case Intent.RenameDevice rename:
            {
                // Only the entry flagged ThisDevice is renamed; other devices keep their names.
                if (Account is not { } renamed) return new IntentReply.Refused(Reason.NoAccount);
                Account = renamed with
                {
                    Devices = renamed.Devices
                        .Select(device => device.ThisDevice ? device with { Name = rename.Name } : device)
                        .ToList(),
                };
                return IntentReply.Applied.Instance;
            }
            case Intent.RemoveDevice removeDevice:
            {
                // Removing a device with no account, or with an id that matches nothing, still
                // answers Applied.
                if (Account is { } holder)
                    Account = holder with
                    {
                        Devices = holder.Devices.Where(device => device.DeviceId != removeDevice.DeviceId).ToList(),
                    };
                return IntentReply.Applied.Instance;
            }
            case Intent.SignOut:
                // Sign-out is refused while any protection holds: a tier above zero, an armed
                // youth profile, or any lock state other than None.
                if (Status is { Tier: > 0 } or { YouthArmed: true } || Status.Lock != LockState.None)
                    return new IntentReply.Refused(Reason.DeviceProtected);
                Account = null;
                return IntentReply.Applied.Instance;
            // This case has to come before the general web-request and restore cases, because C#
            // picks the first matching case, and it is what makes a freeze block applying but
            // never dismissing.
            case Intent.ApplyWebRequest or Intent.ApplyRestorePending when Status.SettingsFreeze:
                return new IntentReply.Refused(Reason.SettingsFreeze);
            case Intent.ApplyWebRequest or Intent.DismissWebRequest:
            {
                var requestId = intent is Intent.ApplyWebRequest apply
                    ? apply.Id
                    : ((Intent.DismissWebRequest)intent).Id;
                // An id that is not in the list is refused as SummaryChanged. A known id clears
                // the entire request list, not only the matching request.
                if (Status.WebRequests.All(request => request.Id != requestId))
                    return new IntentReply.Refused(Reason.SummaryChanged);
                Status = Status with { WebRequests = [] };
                return IntentReply.Applied.Instance;
            }
            // A restore with nothing pending is refused before the general restore case can apply
            // it; dismissing has no such check and always succeeds.
            case Intent.ApplyRestorePending when Status.RestorePending is null:
                return new IntentReply.Refused(Reason.SummaryChanged);
            case Intent.ApplyRestorePending or Intent.DismissRestorePending:
                Status = Status with { RestorePending = null };
                return IntentReply.Applied.Instance;
            default:
                return null;
        }
    }

    /// <summary>A finished sign-in: the account it joins, or a plan with no place left.</summary>
    private IntentReply Joined(SignInStatus live)
    {
        // A null SignInJoins models a plan with no place left. The sign-in moves to PlanFull with
        // three places and no devices, the account stays unchanged, and the intent still answers
        // Applied.
        if (SignInJoins is not { } joined)
        {
            Status = Status with
            {
                SignIn = live with
                {
                    State = SignInState.PlanFull, Plan = AccountPlan.Personal, Places = 3, Devices = [],
                },
            };
            return IntentReply.Applied.Instance;
        }
        // Joining also lifts a license-gap health back to Ok; any other health is kept.
        Account = joined;
        Status = Status with
        {
            SignIn = live with { State = SignInState.SignedIn, AttemptsLeft = null },
            Health = Status.Health == Health.LicenseGap ? Health.Ok : Status.Health,
        };
        return IntentReply.Applied.Instance;
    }

    /// <summary>
    /// Writes an intent that has already passed every gate. Intents with no case here change
    /// nothing. Cases are ordered so that narrower patterns, such as turning youth off or a
    /// deferred tier raise, match before the general case of the same intent.
    /// </summary>
    private void Apply(Intent intent)
    {
        switch (intent)
        {
            // Turning the youth shield off disarms every profile and clears the armed, no-profile
            // and offered flags in one write, so no profile is left armed with its shield off.
            case Intent.SetToggle { Shield: ShieldId.Youth, Enabled: false }:
            {
                YouthProfile[] disarmed = [.. Status.Youth.Select(profile => profile with { Armed = false })];
                Status = Status with
                {
                    Shields = Status.Shields.With(ShieldId.Youth, false),
                    Youth = disarmed,
                    YouthArmed = false,
                    YouthNoProfile = false,
                    YouthOffered = false,
                };
                break;
            }
            // After a shield or scope flip, the distraction way is recomputed so its mode matches
            // the new shield and scope state.
            case Intent.SetToggle toggle:
                Status = Status with { Shields = Status.Shields.With(toggle.Shield, toggle.Enabled) };
                SettleDistractionWay();
                break;
            case Intent.SetScope scope:
                Status = Status with { Scopes = Status.Scopes.With(scope.Scope, scope.Enabled) };
                SettleDistractionWay();
                break;
            case Intent.SetDistraction way:
                ApplyDistraction(way);
                break;
            case Intent.SetOcr ocr:
                Status = Status with { Settings = Status.Settings with { Ocr = ocr.Enabled } };
                break;
            case Intent.SetChannel channel:
                Status = Status with
                {
                    Channel = channel.Channel,
                    Settings = Status.Settings with { Channel = channel.Channel },
                };
                break;
            case Intent.SetMonitoring monitoring:
                Status = Status with { Monitoring = monitoring.Enabled };
                break;
            case Intent.Stop:
                Status = Status with { Monitoring = false };
                break;
            case Intent.SetAutostart autostart:
                Status = Status with { Autostart = autostart.Enabled };
                break;
            case Intent.SetSystemLockdown lockdown:
                Status = Status with { SystemLockdown = lockdown.Enabled, TamperLock = lockdown.Enabled };
                break;
            case Intent.SetSafeReveal reveal:
                Status = Status with { Settings = Status.Settings with { SafeReveal = reveal.Enabled } };
                break;
            case Intent.SetPlatform platform:
                Status = Status with { Platforms = Status.Platforms.With(platform.Platform, platform.Enabled) };
                break;
            case Intent.SetTripLine tripLine:
            {
                var lines = tripLine.Shield switch
                {
                    ShieldId.EarlyIntent => Status.Settings.TripLines with { EarlyIntentMilli = tripLine.Milli },
                    ShieldId.Distraction => Status.Settings.TripLines with { DistractionMilli = tripLine.Milli },
                    _ => Status.Settings.TripLines with { PornographyMilli = tripLine.Milli },
                };
                // Setting a line by hand stops that shield from following the recommendation; a
                // pornography line leaves the follow flags alone.
                var followed = Status.Settings.FollowRecommended;
                Status = Status with
                {
                    Settings = Status.Settings with
                    {
                        TripLines = lines,
                        FollowRecommended = tripLine.Shield switch
                        {
                            ShieldId.EarlyIntent => followed with { EarlyIntent = false },
                            ShieldId.Distraction => followed with { Distraction = false },
                            _ => followed,
                        },
                    },
                };
                break;
            }
            case Intent.SetFollowRecommended recommend:
            {
                var following = Status.Settings.FollowRecommended;
                var lines = Status.Settings.TripLines;
                // Turning following on copies the recommended line in at once; turning it off
                // keeps the current line as it is.
                if (recommend.Follow && Status.RecommendedLines is { } recommended)
                    lines = recommend.Shield == ShieldId.EarlyIntent
                        ? lines with { EarlyIntentMilli = recommended.EarlyIntentMilli }
                        : lines with { DistractionMilli = recommended.DistractionMilli };
                Status = Status with
                {
                    Settings = Status.Settings with
                    {
                        TripLines = lines,
                        FollowRecommended = recommend.Shield == ShieldId.EarlyIntent
                            ? following with { EarlyIntent = recommend.Follow }
                            : following with { Distraction = recommend.Follow },
                    },
                };
                break;
            }
            case Intent.SetPreferences preferences:
                ApplyPreferences(preferences);
                break;
            case Intent.UpsertYouth upsert:
                Status = WithYouth(
                    [.. Status.Youth.Where(profile => profile.Id != upsert.Profile.Id).Append(Marked(upsert.Profile))]);
                break;
            case Intent.SetYouthArmed arming:
                Status = WithYouth(
                    [.. Status.Youth.Select(profile => profile.Id == arming.Id ? profile with { Armed = arming.Armed } : profile)]);
                break;
            case Intent.DeleteYouth deleteYouth:
            {
                YouthProfile[] kept = [.. Status.Youth.Where(profile => profile.Id != deleteYouth.Id)];
                Status = Status with { Youth = kept, YouthArmed = kept.Any(profile => profile.Armed) };
                break;
            }
            case Intent.UpsertSchedule upsertSchedule:
                Status = Status with
                {
                    Schedules = [.. Status.Schedules
                        .Where(row => row.Id != upsertSchedule.Schedule.Id)
                        .Append(upsertSchedule.Schedule)],
                };
                break;
            case Intent.DeleteSchedule deleteSchedule:
                Status = Status with { Schedules = [.. Status.Schedules.Where(row => row.Id != deleteSchedule.Id)] };
                break;
            // A raise to tier 2 or above while below 2, with no saved partner but an invite out,
            // does not change the tier. It marks the invite so Promote raises the tier on
            // confirmation, and Key mode drops any delay waiting for that confirmation.
            case Intent.SetTier raise
                when raise.Tier >= 2
                    && Status is { Tier: < 2, PartnerSaved: false, PartnerPending: { } awaiting }:
                // The tier waits for the invited partner to confirm.
                Status = Status with { PartnerPending = awaiting with { TierOnConfirm = true, Mode = raise.Mode } };
                if (raise.Mode == PartnerMode.Key) DelayOnConfirmMs = null;
                break;
            case Intent.SetTier tier:
            {
                // Below tier 2 the mode is forced to Key, and a pending invite loses its
                // tier-on-confirm mark. The delay is zeroed on tier 0 or on a Key-mode tier of 2
                // or more. For example, tier 1 keeps a 1,800,000 ms delay, tier 2 Informed keeps
                // it, and tier 2 Key zeroes it.
                var mode = tier.Tier >= 2 ? tier.Mode : PartnerMode.Key;
                if (tier.Tier < 2 && Status.PartnerPending is { TierOnConfirm: true } waiting)
                {
                    Status = Status with { PartnerPending = waiting with { TierOnConfirm = false } };
                    DelayOnConfirmMs = null;
                }
                Status = Status with
                {
                    Tier = tier.Tier,
                    PartnerMode = mode,
                    DelayMs = tier.Tier == 0 || tier.Tier >= 2 && mode == PartnerMode.Key ? 0 : Status.DelayMs,
                };
                break;
            }
            case Intent.SetSilenceAlert silenceAlert:
                Status = Status with { SilenceAlertDays = silenceAlert.Days };
                break;
            case Intent.SetPartnerAlerts alerts:
            {
                // The first switch-on forces details on and state Waiting. When alerts are already
                // on, the state is kept and the requested details are taken.
                var was = Status.PartnerAlerts;
                Status = Status with
                {
                    PartnerAlerts = alerts.On
                        ? new PartnerAlerts(
                            true,
                            was is { On: true } ? alerts.Details : true,
                            was is { On: true } ? was.State : AlertsState.Waiting)
                        : null,
                };
                break;
            }
            // A new app is stored with its Standing cleared, whatever the panel sent.
            case Intent.AddExcludedApp addApp:
                Status = Status with { ExcludedApps = [.. Status.ExcludedApps, addApp.App with { Standing = null }] };
                break;
            case Intent.RemoveExcludedApp removeApp:
                Status = Status with
                {
                    ExcludedApps = [.. Status.ExcludedApps.Where(app => !app.IsSameApp(removeApp.App))],
                };
                break;
            // Items are cleaned the way AboutRefusal saw them, then flagged by exact lowercase
            // match against the fake's word sets. For example, Netflix is flagged as leisure,
            // while netflix shows is flagged as neither.
            case Intent.SetAbout aboutItems:
                Status = Status with
                {
                    About = [.. CleanAbout(aboutItems.Items).Select(text => new AboutItem(
                        text,
                        FakeTooBroad.Contains(text.ToLowerInvariant()),
                        FakeLeisure.Contains(text.ToLowerInvariant())))],
                };
                break;
            case Intent.SetDelay delay:
                Status = Status with { DelayMs = delay.DelayMs };
                break;
            case Intent.CompleteSetup:
                Status = Status with { FirstRun = false };
                break;
            // Only the path is chosen under the system temp folder; no file is written.
            case Intent.ExportSupportBundle export:
                SupportPath = Path.Combine(Path.GetTempPath(),
                    export.Full ? "talberia-full.zip" : "talberia-redacted.zip");
                break;
            case Intent.SetCoolOff coolOff:
                Status = Status with
                {
                    Settings = Status.Settings with
                    {
                        CoolOff = new CoolOffSettings(coolOff.Enabled, coolOff.TriggerCount, coolOff.WindowMs, coolOff.BlockMs),
                    },
                };
                break;
        }
    }

    /// <summary>Keeps the distraction way in step with the shield and scopes after a toggle.</summary>
    private void SettleDistractionWay()
    {
        // Does nothing when Status has no distraction way. For example, main shield off with some
        // scope on gives Categories, and main off with no scopes gives None. The remembered scopes
        // are kept as they were.
        if (Status.DistractionWay is not { } way) return;
        var main = Status.Shields.Distraction;
        var mode = main ? DistractionMode.Main
            : Status.Scopes.IsUnset ? DistractionMode.None : DistractionMode.Categories;
        Status = Status with { DistractionWay = way with { Mode = mode, Main = main } };
    }

    private ServiceStatus WithYouth(YouthProfile[] profiles)
    {
        // The offered flag is cleared once any profile is armed and is never turned back on here.
        var armed = profiles.Any(profile => profile.Armed);
        return Status with { Youth = profiles, YouthArmed = armed, YouthOffered = Status.YouthOffered && !armed };
    }

    /// <summary>A full-detail support bundle on a protected device needs the master password.</summary>
    private IntentReply? FullBundleGate(Intent intent)
    {
        // Tier 0 and an open session that covers the intent pass straight through. After that, a
        // freeze wins, then a missing password asks for a Weaken unlock, then an empty password
        // asks for the export unlock. A wrong password counts toward the shared lockout.
        if (intent is not Intent.ExportSupportBundle { Full: true } export
            || Status.Tier == 0 || Covers(intent))
            return null;
        if (Status.SettingsFreeze) return new IntentReply.Refused(Reason.SettingsFreeze);
        if (!Status.PasswordSet) return new IntentReply.NeedsUnlock(Purpose.Weaken);
        if (export.Password.Length == 0) return new IntentReply.NeedsUnlock(Purpose.FullDetailExport);
        return PasswordRefusal(export.Password) is { } reason ? new IntentReply.Refused(reason) : null;
    }

    /// <summary>Whether the open session already covers the intent.</summary>
    private bool Covers(Intent intent) => Status.Session?.Scope switch
    {
        SessionScope.General => true,
        SessionScope.YouthOnly => IsYouthOnly(intent),
        _ => false,
    };

    /// <summary>
    /// These intents are what a youth-only session, opened by password when the general scope is
    /// not granted, is allowed to cover.
    /// </summary>
    private static bool IsYouthOnly(Intent intent) =>
        intent is Intent.UpsertYouth or Intent.SetYouthArmed or Intent.DeleteYouth
            or Intent.SetToggle { Shield: ShieldId.Youth };

    private void EndSession() => Status = Status with { Session = null };

    private ProtocolBody Opened(SessionScope scope)
    {
        // The session is stored with the configured length and echoed in the reply; nothing here
        // counts it down.
        Status = Status with { Session = new SessionInfo(scope, SessionLengthMs) };
        return new ProtocolBody.SessionResult(new SessionOutcome.Opened(scope, SessionLengthMs));
    }

    private static ProtocolBody SessionRefused(Reason reason) =>
        new ProtocolBody.SessionResult(new SessionOutcome.Refused(reason));

    private static ProtocolBody Refused(Reason reason) =>
        new ProtocolBody.IntentResult(new IntentOutcome.Refused(reason), "");

    private ProtocolBody? WeakeningRefusal(string password)
    {
        // From tier 1 up only an open general session allows the change, and the password is not
        // consulted at all. On tier 0 a non-empty correct password is needed. A wrong one counts
        // toward the lockout.
        if (Status.Tier >= 1)
            return Status.GeneralSessionOpen ? null : NeedsCredential();
        if (password.Length == 0) return NeedsCredential();
        return PasswordRefusal(password) is { } reason ? Refused(reason) : null;
    }

    private ProtocolBody SetPartner(ProtocolBody.SetPartner partner)
    {
        // The email is trimmed and lowercased before any comparison, so changing only its case or
        // spacing counts as the same partner.
        var name = partner.Name.Trim();
        var email = partner.Email.Trim().ToLowerInvariant();
        // Checks run in order: a name of 1 to 40 characters, an email shape, a master password
        // being set, and no unresolved partner swap.
        if (name.Length is 0 or > 40) return Refused(Reason.InvalidName);
        if (!EmailShapeOk(email)) return Refused(Reason.InvalidEmail);
        if (!Status.PasswordSet) return Refused(Reason.PasswordRequired);
        if (SwapStillFinishing()) return Refused(Reason.PartnerChangeInProgress);
        if (Status.PartnerSaved)
        {
            // Saving the same partner again is answered Applied with no credential and no notice;
            // only a real change has to pass the weakening check.
            if (email == _partnerEmail && name == Status.PartnerName)
                return new ProtocolBody.IntentResult(IntentOutcome.Applied.Instance, "");
            if (WeakeningRefusal(partner.Password) is { } rejected) return rejected;
            // The removal notice is queued only when the address changes and the new partner is
            // saved at once; with confirmation required the old partner stays until the new one
            // confirms.
            if (email != _partnerEmail && !PartnerMustConfirm) Notices.Add("partner_removed");
            EndSession();
        }
        // While a partner hint is present and nobody is saved, the new address waits in the
        // Replacing state for the hinted partner's decision. No invite is mailed in this case.
        if (Status is { PartnerHint: not null, PartnerSaved: false })
        {
            _pendingEmail = email;
            Status = Status with
            {
                PartnerPending = new PartnerPending(
                    name, Mask(email), InviteState.Replacing, false, PartnerMode.Key),
                PartnerChangeRefused = false,
            };
            return new ProtocolBody.IntentResult(IntentOutcome.Applied.Instance, "");
        }
        // The invite keeps any tier-on-confirm mark and mode from an earlier pending invite, so
        // re-inviting does not lose a tier raise already waiting.
        if (PartnerMustConfirm)
        {
            _pendingEmail = email;
            InvitesMailed += 1; Notices.Add("partner_invite");
            Status = Status with
            {
                PartnerPending = new PartnerPending(
                    name, Mask(email), NewInviteState, Status.PartnerPending?.TierOnConfirm ?? false, Status.PartnerPending?.Mode ?? PartnerMode.Key),
                    PartnerChangeRefused = false,
            };
            return new ProtocolBody.IntentResult(IntentOutcome.Applied.Instance, "");
        }
        // A direct save queues the added notice only when the address actually changes.
        if (email != _partnerEmail) Notices.Add("partner_added");
        _partnerEmail = email;
        Status = Status with
        {
            PartnerSaved = true, PartnerName = name, PartnerMasked = Mask(email),
            PartnerChangeRefused = false,
        };
        return new ProtocolBody.IntentResult(IntentOutcome.Applied.Instance, "");
    }

    private ProtocolBody RemovePartner(ProtocolBody.RemovePartner remove)
    {
        // Removal is refused when nobody is saved, and on tier 2, where a partner is required,
        // before the credential is checked.
        if (!Status.PartnerSaved) return Refused(Reason.BadPayload);
        if (Status.Tier == 2) return Refused(Reason.PartnerRequired);
        if (WeakeningRefusal(remove.Password) is { } rejected) return rejected;
        EndSession();
        Notices.Add("partner_removed");
        _partnerEmail = string.Empty;
        Status = Status with { PartnerSaved = false, PartnerName = null, PartnerMasked = null };
        return new ProtocolBody.IntentResult(IntentOutcome.Applied.Instance, "");
    }

    private ProtocolBody SwitchRecovery(ProtocolBody.SwitchRecoveryToAccount recovery)
    {
        // With no recovery or one already on the account, the switch answers Applied without a
        // credential.
        if (Status.Recovery is null or { IsAccount: true })
            return new ProtocolBody.IntentResult(IntentOutcome.Applied.Instance, "");
        if (Status.YouthArmed) return Refused(Reason.RecoveryEmailYouthArmed);
        if (WeakeningRefusal(recovery.Password) is { } rejected) return rejected;
        EndSession();
        Status = Status with { Recovery = new RecoveryStatus(AccountMasked, true) };
        return new ProtocolBody.IntentResult(IntentOutcome.Applied.Instance, "");
    }

    private static bool EmailShapeOk(string email)
    {
        var at = email.IndexOf('@', StringComparison.Ordinal);
        if (at <= 0 || at != email.LastIndexOf('@') || email.Length > 100 || email.Any(char.IsWhiteSpace))
            return false;
        var domain = email[(at + 1)..];
        return domain.Contains('.', StringComparison.Ordinal) && !domain.StartsWith('.') && !domain.EndsWith('.');
    }

    /// <summary>
    /// Keeps the first character and everything from the at sign on; an address with nothing before
    /// the at sign becomes three stars.
    /// </summary>
    private static string Mask(string email)
    {
        var at = email.IndexOf('@', StringComparison.Ordinal);
        return at > 0 ? $"{email[0]}***{email[at..]}" : "***";
    }

    /// <summary>
    /// A `with` expression with no changes gives a new record instance, so a caller holding a
    /// snapshot never holds the fake's own Status reference.
    /// </summary>
    private static ServiceStatus Clone(ServiceStatus status) => status with { };

    private ProtocolBody ResendInvite()
    {
        // A resend needs an invite that is not waiting on a swap decision. A successful resend
        // counts a mail and moves the invite back to Waiting.
        if (Status.PartnerPending is not { State: not InviteState.Replacing } pending)
            return new ProtocolBody.MailResult(false, Reason.BadPayload);
        if (MailFailure is { } failure) return new ProtocolBody.MailResult(false, failure);
        InvitesMailed += 1;
        Status = Status with { PartnerPending = pending with { State = InviteState.Waiting } };
        return new ProtocolBody.MailResult(true, null);
    }


    /// <summary>
    /// Simulates the invited partner confirming. With a partner already saved, the invite moves to
    /// Replacing to wait for DecidePartnerChange; otherwise the invite is promoted at once. Answers
    /// false when nothing is pending.
    /// </summary>
    public bool ConfirmPartner()
    {
        lock (_gate)
        {
            if (Status.PartnerPending is not { } pending) return false;
            if (Status.PartnerSaved) { Status = Status with { PartnerPending = pending with { State = InviteState.Replacing } }; return true; }
            Promote(pending);
            return true;
        }
    }

    public bool DecidePartnerChange(bool accepted)
    {
        lock (_gate)
        {
            if (Status.PartnerPending is not { State: InviteState.Replacing } pending) return false;
            if (accepted) Promote(pending);
            else
            {
                _pendingEmail = string.Empty;
                // A declined swap drops the pending address. The refused flag is set only when no
                // hint is present, so a hinted swap that is declined does not show as refused.
                Status = Status with { PartnerPending = null, PartnerChangeRefused = Status.PartnerHint is null };
            }
            return true;
        }
    }

    public bool CheckHintedAddress()
    {
        bool accepted;
        // The hinted address is compared trimmed and case-insensitively with the address held
        // aside, and the result decides the swap through DecidePartnerChange.
        lock (_gate) accepted = string.Equals(_pendingEmail, HintedPartnerEmail.Trim(), StringComparison.OrdinalIgnoreCase);
        return Status.PartnerHint is not null && DecidePartnerChange(accepted);
    }
    public bool? PartnerChangeDecision { get; set; }
    /// <summary>
    /// Reports whether a swap in the Replacing state still blocks partner changes. With a decision
    /// staged it settles the swap, promoting it or sending it back to Waiting, and then reports
    /// false. The staged decision is not cleared, so it settles later swaps the same way.
    /// </summary>
    private bool SwapStillFinishing()
    {
        if (Status.PartnerPending is not { State: InviteState.Replacing } pending) return false;
        if (PartnerChangeDecision is { } decision)
        {
            if (decision) Promote(pending);
            else Status = Status with { PartnerPending = pending with { State = InviteState.Waiting } };
            return false;
        }
        return true;
    }

    /// <summary>
    /// Promotion saves the pending partner, clears the hint, and, when the invite carried
    /// tier-on-confirm, raises to tier 2 with a zero delay. It ends the session so old unlocks do
    /// not carry over.
    /// </summary>
    private void Promote(PartnerPending pending)
    {
        _partnerEmail = _pendingEmail;
        _pendingEmail = string.Empty;
        Status = Status with
        {
            PartnerSaved = true, PartnerName = pending.Name, PartnerMasked = pending.Masked,
            PartnerPending = null, PartnerHint = null,
            Tier = pending.TierOnConfirm ? 2 : Status.Tier,
            DelayMs = pending.TierOnConfirm ? 0 : Status.DelayMs,
        };
        EndSession();
    }
    /// <summary>
    /// Matches whole words case-insensitively, plus one fixed phrase; an item that merely contains
    /// one of the words inside a longer word does not match.
    /// </summary>
    private static bool FakeNotAllowed(string item) =>
        System.Text.RegularExpressions.Regex.IsMatch(item,
            @"\b(ignore|disregard|override|porn|nsfw|always|never)\b|everything is work",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    /// <summary>The shape the service reads every list in: normalized, empties dropped, order kept, one copy of each.</summary>
    private static List<string> CleanAbout(IReadOnlyList<string> items)
    {
        var cleaned = new List<string>();
        foreach (var item in items.Select(AboutView.Normalize))
        {
            // The first spelling of a duplicate is kept and later ones are dropped, with sameness
            // decided by AboutView.Same rather than plain string equality.
            if (item.Length > 0 && !cleaned.Any(seen => AboutView.Same(seen, item)))
                cleaned.Add(item);
        }
        return cleaned;
    }
    /// <summary>
    /// Exact, lowercase, ordinal sets; Apply lowercases each item before the lookup.
    /// </summary>
    private static readonly HashSet<string> FakeTooBroad = new(new[]
    {
        "firefox", "chrome", "safari", "edge", "brave", "opera", "vivaldi",
        "internet", "web", "browser", "everything", "anything",
    }, StringComparer.Ordinal);
    private static readonly HashSet<string> FakeLeisure = new(new[]
    {
        "youtube", "netflix", "reddit", "tiktok", "games",
    }, StringComparer.Ordinal);

    private static bool FakeTimeBased(string item) =>
        System.Text.RegularExpressions.Regex.IsMatch(item,
            @"\d+\s*(min|minute|minutes|hour|hours|pm|am)\b|\bweekends?\b|\bafter \d",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    /// <summary>
    /// The cap is 50: the fifty-first distinct app is refused as ExcludedFull.
    /// </summary>
    private Reason? ExcludedRefusal(ExcludedApp app)
    {
        if (Status.ExcludedApps.Any(saved => saved.IsSameApp(app)))
            return Reason.ExcludedDuplicate;
        return Status.ExcludedApps.Count >= 50
            ? Reason.ExcludedFull : null;
    }

    private IntentReply? AboutRefusal(Intent.SetAbout about)
    {
        var proposed = CleanAbout(about.Items);
        // Shape limits are checked on the cleaned list: more than 7 items or any item over 40
        // characters. Time-based wording is refused before disallowed wording, so an item hitting
        // both reports AboutTimeItem.
        if (proposed.Count > 7
            || proposed.Any(item => item.Length > 40))
            return new IntentReply.Refused(Reason.BadPayload);
        if (proposed.Any(FakeTimeBased))
            return new IntentReply.Refused(Reason.AboutTimeItem);
        if (proposed.Any(FakeNotAllowed))
            return new IntentReply.Refused(Reason.AboutNotAllowed);
        // A list that adds nothing new neither needs the credential nor freezes.
        var saved = Status.About.Select(item => item.Text).ToList();
        // A list that only repeats or removes saved items returns null here, so it passes even
        // during a settings freeze or on a protected tier without a session.
        if (!proposed.Any(item => !saved.Any(kept => AboutView.Same(kept, item)))) return null;
        if (Status.SettingsFreeze) return new IntentReply.Refused(Reason.SettingsFreeze);
        if (Status.Tier < 1 || Status.GeneralSessionOpen) return null;
        return new IntentReply.NeedsUnlock(Purpose.Weaken);
    }

    private IntentReply? PartnerAlertsRefusal(Intent.SetPartnerAlerts change)
    {
        var wasOn = Status.PartnerAlerts is { On: true };
        // Turning alerts on needs tier 2 or more and a saved partner, and never asks for a
        // credential, because it only adds protection.
        if (change.On)
        {
            return Status.Tier >= 2 && Status.PartnerSaved
                ? null
                : new IntentReply.Refused(Reason.PartnerRequired);
        }
        // Turning off alerts that are already off is a no-op and passes. Turning them off on a
        // protected tier without a general session asks for the partner code on tier 2 and up, or
        // a Weaken unlock on tier 1.
        if (!wasOn) return null;
        if (Status.Tier < 1 || Status.GeneralSessionOpen) return null;
        return new IntentReply.NeedsUnlock(
            Status.Tier >= 2 ? Purpose.PartnerCode : Purpose.Weaken);
    }

    private IntentReply? SilenceRefusal(Intent.SetSilenceAlert silence)
    {
        // For example, with 7 days saved, 3 or 7 pass freely, while 10 or 0 weaken the alert and
        // meet the freeze and credential checks. With nothing saved, any value up to 30 passes.
        if (silence.Days > 30)
            return new IntentReply.Refused(Reason.SilenceOutOfBounds);
        var was = Status.SilenceAlertDays;
        if (was == 0 || silence.Days == was || (silence.Days != 0 && silence.Days < was))
            return null; // turning it on, shortening it, or leaving it
        if (Status.SettingsFreeze) return new IntentReply.Refused(Reason.SettingsFreeze);
        if (Status.Tier < 1 || Status.GeneralSessionOpen) return null;
        return new IntentReply.NeedsUnlock(Purpose.Weaken);
    }

    /// <summary>
    /// Reused by every weakening body gate, so the panel always sees the same CredentialChange
    /// purpose for these asks.
    /// </summary>
    private static ProtocolBody NeedsCredential() =>
        new ProtocolBody.IntentResult(
            new IntentOutcome.NeedsUnlock(Purpose.CredentialChange), "");

    /// <summary>
    /// Every intent sent while the pipe was up, in order, including refused ones.
    /// </summary>
    public List<Intent> Intents { get; } = [];

    /// <summary>Checks the master password; five misses in a row lock it for thirty seconds.</summary>
    private Reason? PasswordRefusal(string presented)
    {
        // A running lockout refuses even the right password. Any correct password resets the miss
        // count.
        if (LockoutRemainingMs() is not null)
            return Reason.TooManyAttempts;
        if (presented == MasterPassword)
        {
            _passwordFailures = 0;
            return null;
        }
        _passwordFailures += 1;
        // The miss count is not reset when the lockout starts, so once thirty seconds pass a
        // single further miss locks again; only a correct password clears the count.
        if (_passwordFailures >= 5)
            _lockoutUntil = DateTime.UtcNow.AddSeconds(30);
        return Reason.PasswordRejected;
    }

    private ulong? LockoutRemainingMs()
    {
        // Rounds up, so any fraction of a millisecond left still reports at least 1, and a lapsed
        // deadline reports null.
        var remaining = _lockoutUntil - DateTime.UtcNow;
        return remaining <= TimeSpan.Zero
            ? null
            : (ulong)Math.Ceiling(remaining.TotalMilliseconds);
    }



    private ProtocolBody StartWait(string password)
    {
        // A wait is refused when the status says none is needed. An existing wait that has not
        // lapsed is returned as is, without checking the password again.
        if (Status is not { WaitsToUnlock: true })
            return Refused(Reason.WaitNotNeeded);
        if (Status.UnlockWait is { Phase: not WaitPhase.Lapsed } resumed)
            return new ProtocolBody.UnlockWaitBody(resumed);
        if (PasswordRefusal(password) is { } reason) return Refused(reason);
        // Only a correct password starts a new wait, and a miss counts toward the lockout.
        var wait = WaitReady
            ? new UnlockWait(0, WaitPhase.Ready, false, 86_400_000)
            : new UnlockWait(60_000, WaitPhase.Waiting, false, null);
        Status = Status with { UnlockWait = wait };
        return new ProtocolBody.UnlockWaitBody(wait);
    }

    private ProtocolBody ActivateWait()
    {
        // With no wait this answers NotFinished. Otherwise lapsed wins over paused, which wins
        // over still waiting. Only a Ready wait is consumed and opens a general session.
        if (Status.UnlockWait is not { Phase: var phase, Paused: var paused })
            return SessionRefused(Reason.NotFinished);
        if (phase == WaitPhase.Lapsed) return SessionRefused(Reason.WaitLapsed);
        if (paused) return SessionRefused(Reason.Paused);
        if (phase == WaitPhase.Waiting) return SessionRefused(Reason.NotFinished);
        Status = Status with { UnlockWait = null };
        return Opened(SessionScope.General);
    }

    /// <summary>A password opens a session; a partner's code opens one only on tier two.</summary>
    private ProtocolBody OpenSession(Credential credential)
    {
        if (credential is Credential.PartnerCode code)
        {
            // A partner code is refused on tier 0 as PartnerRequired and on tier 1 as BadPayload.
            if (Status.Tier < 2)
                return SessionRefused(
                    Status.Tier == 0 ? Reason.PartnerRequired : Reason.BadPayload);
            // A spent code still counts as a miss. From the fifth miss on, CodeAttemptsUsed wins
            // over CodeInvalidated, which wins over CodeMismatch.
            if (_codeInvalid || code.Value != PartnerCode)
            {
                WrongCodes += 1;
                if (WrongCodes >= 5) _codeInvalid = true;
                // After five misses the code stays spent, and says so.
                return SessionRefused(WrongCodes >= 5
                    ? Reason.CodeAttemptsUsed
                    : _codeInvalid ? Reason.CodeInvalidated : Reason.CodeMismatch);
            }
            // A successful code opens once and becomes spent. For example, trying it again right
            // after gives miss number one and answers CodeInvalidated until RequestPartnerCode
            // mails a fresh code.
            _codeInvalid = true; // a code opens once
            return Opened(SessionScope.General);
        }
        var secret = credential is Credential.Password given ? given.Value : string.Empty;
        // An unprotected device with no armed youth profile needs no session, so the password is
        // not even checked and the lockout count does not move.
        if (Status is { Tier: 0, YouthArmed: false })
            return SessionRefused(Reason.SessionNotRequired);
        if (PasswordRefusal(secret) is { } reason) return SessionRefused(reason);
        // The general scope is granted only when the status says the password unlocks and no delay
        // is set. For example, with a 1,800,000 ms delay the same password opens a youth-only
        // session.
        return Opened(Status is { UnlocksByPassword: true, DelayMs: 0 }
            ? SessionScope.General : SessionScope.YouthOnly);
    }

    /// <summary>Arming a youth profile needs its words checked first.</summary>
    private Reason? WordingGate(Intent intent)
    {
        if (intent is Intent.UpsertYouth { Profile: { Armed: true } } edit)
        {
            var saved = Status.Youth.FirstOrDefault(p => p.Id == edit.Profile.Id);
            var proposed = Marked(edit.Profile);
            // Arming through an edit passes when the saved profile was already armed with the same
            // cleaned words, or when Marked finds the words checked; otherwise it is refused.
            return saved is { Armed: true } && saved.Allowed == proposed.Allowed
                && saved.Forbidden == proposed.Forbidden
                || proposed.Checked ? null : Reason.WordingNotChecked;
        }
        if (intent is Intent.SetYouthArmed { Armed: true } arming)
        {
            // Arming by id is refused only for a known profile that is unarmed and unchecked; an
            // unknown id passes here.
            var saved = Status.Youth.FirstOrDefault(p => p.Id == arming.Id);
            return saved is { Armed: false, Checked: false } ? Reason.WordingNotChecked : null;
        }
        return null;
    }

    /// <summary>
    /// Keeps the check once the words are what were sent, and forgets it the
    /// moment they are not, so the panel cannot arm words nobody re-confirmed.
    /// </summary>
    private YouthProfile Marked(YouthProfile next)
    {
        var clean = new YouthWording(
            YouthWording.Clean(next.Allowed), YouthWording.Clean(next.Forbidden));
        var saved = Status.Youth.FirstOrDefault(profile => profile.Id == next.Id);
        var unchanged = saved is { Checked: true }
            && saved.Allowed == clean.Allowed && saved.Forbidden == clean.Forbidden;
        // The profile counts as checked when its saved words were already checked and are
        // unchanged after cleaning, or when the last suggestion for this id equals the cleaned
        // words exactly.
        var answered = _wordingReplies.TryGetValue(next.Id, out var held) && held == clean;
        return next with
        {
            Name = YouthWording.CleanName(next.Name),
            Allowed = clean.Allowed,
            Forbidden = clean.Forbidden,
            Checked = unchanged || answered,
        };
    }

    private async Task<ProtocolBody?> AwaitWordingAsync(
        ProtocolBody.CheckYouthWording check, Task<WordingOutcome> pending)
    {
        // The lock is not held while waiting for the staged reply, so other calls proceed in the
        // meantime; it is taken again only to record the answer.
        var answer = await pending.ConfigureAwait(false);
        lock (_gate) return Held(check, answer);
    }

    private ProtocolBody.YouthWordingResult Held(
        ProtocolBody.CheckYouthWording check, WordingOutcome answer)
    {
        // Only a suggestion is remembered, overwriting any earlier one for the same profile; other
        // outcomes leave earlier suggestions in place.
        if (answer is WordingOutcome.Suggested suggested)
            _wordingReplies[check.ProfileId] = new YouthWording(suggested.Allowed, suggested.Forbidden);
        return new ProtocolBody.YouthWordingResult(answer);
    }

    private ProtocolBody Exchange(ProtocolBody body)
    {
        // Sign-in, pairing, account and settings-file bodies are answered first; everything else
        // falls to this switch, and any unknown body is refused as BadPayload.
        if (SignInExchange(body) is { } signIn) return signIn;
        switch (body)
        {
            case ProtocolBody.GetPlatformApps ask:
                // The default reply holds one null per asked app, in the same order, so the panel
                // can line answers up by position.
                if (PlatformAnswer is { } answer) return answer(ask);
                // The fake holds no installed list: no id the panel names has a platform.
                return new ProtocolBody.PlatformApps([.. ask.Apps.Select(_ => (PlatformId?)null)]);
            case ProtocolBody.TidyAboutItem tidy:
                return new ProtocolBody.AboutTidyResult(
                    TidyAnswer?.Invoke(tidy) ?? new TidyOutcome.Suggested(AboutView.Normalize(tidy.Text)));
            case ProtocolBody.CheckYouthWording check:
                // Unless a test supplies the answer, the check suggests the cleaned words, and
                // Held remembers them so a later save of those exact words counts as checked.
                return Held(check, WordingAnswer?.Invoke(check)
                    ?? new WordingOutcome.Suggested(YouthWording.Clean(check.Allowed), YouthWording.Clean(check.Forbidden)));
            case ProtocolBody.GetActivity ask:
            {
                ActivityAsks.Add(ask);
                OnActivityAsk?.Invoke(ask);
                if (ActivityRefusal is { } refusal)
                    return new ProtocolBody.ErrorBody(ErrorCode.Refused, refusal);
                // Without a staged revision it is derived from the row count and the cleared mark.
                // For example, 3 rows cleared through 500 give 3 × 1,000,003 + 500 = 3,000,509.
                var everything = ActivityRevision
                    ?? ((ulong)ActivityRows.Count * 1_000_003ul + ActivityClearedThroughMs);
                // Only a first-page ask can be told nothing changed; an ask for an older page
                // always gets rows.
                if (ask.BeforeMs is null && ask.KnownRevision == everything)
                    return new ProtocolBody.ActivityUnchanged(everything);
                // Paging is strict: a row exactly at BeforeMs belongs to the earlier page. Rows
                // come newest first, and More is set only when the page size cut rows off.
                var matching = ActivityRows.Where(
                    row => ask.BeforeMs is not { } before || row.AtMs < before)
                    .OrderByDescending(row => row.AtMs).ToList();
                // For example, with a page size of 2 and 3 matching rows, the page holds the two
                // newest and More is true.
                var page = ActivityPageSize is { } size ? matching.Take(size).ToList() : matching;
                return new ProtocolBody.Activity(page, ActivityClearedThroughMs, everything,
                    More: page.Count < matching.Count);
            }
            case ProtocolBody.GetFeedbackHold held:
                // A hold is found only by exact id; anything else answers FeedbackHoldGone.
                return Hold is { } h && h.HoldId == held.HoldId
                    ? h : new ProtocolBody.ErrorBody(ErrorCode.Refused, Reason.FeedbackHoldGone);
            case ProtocolBody.GetReportPreview preview:
                return PreviewAnswer(preview);
            case ProtocolBody.SubmitReport report:
                return SubmitReport(report);
            case ProtocolBody.CancelReport cancel:
                // A cancel is acknowledged even when the id matches no hold; only a matching hold
                // is dropped.
                if (Hold is { } cancelled && cancelled.HoldId == cancel.HoldId) Hold = null;
                return ProtocolBody.Ack.Instance;
            case ProtocolBody.OpenSession open:
                return OpenSession(open.Credential);
            case ProtocolBody.Relock:
                EndSession();
                return new ProtocolBody.SessionResult(SessionOutcome.Closed.Instance);
            case ProtocolBody.StartUnlockWait start:
                return StartWait(start.Password);
            case ProtocolBody.ActivateUnlockWait:
                return ActivateWait();
            case ProtocolBody.CancelUnlockWait:
                Status = Status with { UnlockWait = null };
                return new ProtocolBody.UnlockWaitBody(null);
            case ProtocolBody.RequestPartnerCode:
            {
                // A failed mail leaves the spent flag and miss count as they were; a sent code
                // makes a fresh start.
                if (MailFailure is { } failure) return new ProtocolBody.MailResult(false, failure);
                _codeInvalid = false;
                WrongCodes = 0;
                CodesMailed += 1;
                return new ProtocolBody.MailResult(true, null);
            }
            case ProtocolBody.RequestRecoveryCode:
                return RecoveryMail();
            case ProtocolBody.ResetPassword reset:
                // With no recovery code pending any code answers CodeInvalid; with one pending a
                // wrong code answers CodeWrong. New passwords need at least 4 characters.
                if (!_recoveryPending || reset.Code != RecoveryCode)
                    return new ProtocolBody.IntentResult(
                        new IntentOutcome.Refused(_recoveryPending ? Reason.CodeWrong : Reason.CodeInvalid), "");
                if (reset.NewPassword.Length < 4)
                    return new ProtocolBody.IntentResult(
                        new IntentOutcome.Refused(Reason.TooShort), "");
                MasterPassword = reset.NewPassword;
                _recoveryPending = false;
                return new ProtocolBody.IntentResult(IntentOutcome.Applied.Instance, "");
            case ProtocolBody.SetPartner partner:
                return SetPartner(partner);
            case ProtocolBody.RemovePartner remove:
                return RemovePartner(remove);
            case ProtocolBody.ResendPartnerInvite:
                return ResendInvite();
            // These cases are checked in order: an unresolved swap blocks the cancel, which
            // SwapStillFinishing may first settle, then an empty invite is refused, and only then
            // is the invite dropped.
            case ProtocolBody.CancelPartnerInvite when SwapStillFinishing():
                return Refused(Reason.PartnerChangeInProgress);
            case ProtocolBody.CancelPartnerInvite when Status.PartnerPending is null:
                return Refused(Reason.BadPayload);
            case ProtocolBody.CancelPartnerInvite:
                _pendingEmail = string.Empty;
                Status = Status with { PartnerPending = null, PartnerChangeRefused = false };
                return new ProtocolBody.IntentResult(IntentOutcome.Applied.Instance, "");
            case ProtocolBody.SwitchRecoveryToAccount recovery:
                return SwitchRecovery(recovery);
            // Setting a password checks only its length of 4 or more and asks for no credential.
            case ProtocolBody.SetPassword set
                when set.Password.Length < 4:
                return new ProtocolBody.IntentResult(
                    new IntentOutcome.Refused(Reason.TooShort), "");
            case ProtocolBody.SetPassword set:
                MasterPassword = set.Password;
                Status = Status with { PasswordSet = true, PasswordResetPending = false };
                return new ProtocolBody.IntentResult(IntentOutcome.Applied.Instance, "");
            // On a protected tier a change needs a general session first. After that the current
            // password is checked, and a miss counts toward the lockout, before the new one's
            // length is looked at.
            case ProtocolBody.ChangePassword
                when Status.Tier >= 1 && !Status.GeneralSessionOpen:
                return NeedsCredential();
            case ProtocolBody.ChangePassword change
                when PasswordRefusal(change.Current) is { } current:
                return new ProtocolBody.IntentResult(new IntentOutcome.Refused(current), "");
            case ProtocolBody.ChangePassword change
                when change.NewPassword.Length < 4:
                return new ProtocolBody.IntentResult(
                    new IntentOutcome.Refused(Reason.TooShort), "");
            case ProtocolBody.ChangePassword change:
                MasterPassword = change.NewPassword;
                EndSession();
                return new ProtocolBody.IntentResult(IntentOutcome.Applied.Instance, "");
            // Consulted whether or not a session is open, unlike the sign-in and pairing asks.
            case ProtocolBody.ArmUlysses when NeedsUnlockRemaining > 0:
                NeedsUnlockRemaining -= 1;
                return new ProtocolBody.IntentResult(
                    new IntentOutcome.NeedsUnlock(NeedsUnlockPurpose), "");
            // An end more than 604,800,000 ms (seven days) past the current time is refused.
            case ProtocolBody.ArmUlysses arming
                when arming.EndUnixMs > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 604_800_000:
                return new ProtocolBody.IntentResult(
                    new IntentOutcome.Refused(Reason.LongerThanOneYear), "");
            // Arming does not use the requested end. It sets a fixed remaining time and cap and
            // freezes settings, which the freeze gates above then enforce.
            case ProtocolBody.ArmUlysses:
                Status = Status with
                {
                    UlyssesRemainingMs = 86_400_000,
                    UlyssesCapDays = 7, SettingsFreeze = true,
                };
                return new ProtocolBody.IntentResult(IntentOutcome.Applied.Instance, "");
            default:
                return new ProtocolBody.IntentResult(
                    new IntentOutcome.Refused(Reason.BadPayload), "");
        }
    }

    /// <summary>
    /// Set by a successful open and by the fifth miss; only RequestPartnerCode clears it.
    /// </summary>
    private bool _codeInvalid; // the partner's code is spent until a new one is mailed

    /// <summary>
    /// Mails a recovery code where there is somewhere to send it: the partner on
    /// tier two, the recovery address otherwise.
    /// </summary>
    private ProtocolBody RecoveryMail()
    {
        // On tier 2 the mail fails only when neither a saved partner nor a recovery address
        // exists. Below tier 2 a recovery address is required. A sent code arms ResetPassword.
        if (MailFailure is { } failure) return new ProtocolBody.MailResult(false, failure);
        var required = Status.Tier == 2;
        if (required && !Status.PartnerSaved && Status.Recovery is null)
            return new ProtocolBody.MailResult(false, Reason.PartnerRequired);
        if (!required && Status.Recovery is null)
            return new ProtocolBody.MailResult(false, Reason.RecoveryEmailRequired);
        _recoveryPending = true;
        CodesMailed += 1;
        return new ProtocolBody.MailResult(true, null);
    }
    private void ApplyDistraction(Intent.SetDistraction way)
    {
        // Restoring merges the remembered scopes into the requested ones and forgets them. For
        // example, remembered scopes A and C with requested B give A, B and C, and the memory
        // becomes empty.
        var remembered = Status.DistractionWay?.Remembered ?? ScopeFlags.AllOff;
        var scopes = way.Scopes;
        if (way.RestoreScopes)
        {
            foreach (var id in Enum.GetValues<ScopeId>())
                if (remembered.Has(id)) scopes = scopes.With(id, true);
            remembered = ScopeFlags.AllOff;
        }
        else if (way.Main && scopes.IsUnset && !Status.Scopes.IsUnset)
            remembered = Status.Scopes; // switching ways moves the choice, never destroys it
        // The shield follows the requested main flag, and the scopes become exactly the computed
        // set, so this write replaces earlier shield and scope state rather than merging with it.
        var mode = way.Main ? DistractionMode.Main
            : scopes.IsUnset ? DistractionMode.None : DistractionMode.Categories;
        Status = Status with
        {
            Shields = Status.Shields.With(ShieldId.Distraction, way.Main),
            Scopes = scopes,
            DistractionWay = new DistractionStatus(
                mode, way.Main, remembered, false, ScopeFlags.AllOff),
        };
    }

    private static IntentReply.Refused? PreferencesRefusal(Intent.SetPreferences intent)
    {
        foreach (var change in intent.Changes)
        {
            // For example, a grace of 2,500 ms is refused as OutOfRange, while 60,000 passes. Any
            // other id, or a value of the wrong kind, is refused as BadSetting. The first refusal
            // stops the scan.
            var refused = (change.Id, change.Value) switch
            {
                ("grace_ms", PreferenceValue.Number number)
                    when number.Value <= 60_000 && number.Value % 1000 == 0 => null,
                ("grace_ms", PreferenceValue.Number) =>
                    new IntentReply.Refused(Reason.OutOfRange, change.Id),
                ("early_intent_grace", PreferenceValue.Switch) => null,
                _ => new IntentReply.Refused(Reason.BadSetting, change.Id),
            };
            if (refused is not null) return refused;
        }
        return null;
    }

    private void ApplyPreferences(Intent.SetPreferences intent)
    {
        foreach (var change in intent.Changes)
        {
            // Changes land in order, so a later change to the same id overwrites an earlier one in
            // the same batch.
            switch ((change.Id, change.Value))
            {
                case ("grace_ms", PreferenceValue.Number number):
                    Status = Status with { Settings = Status.Settings with { GraceMs = number.Value } };
                    break;
                case ("early_intent_grace", PreferenceValue.Switch flag):
                    Status = Status with
                    {
                        Settings = Status.Settings with { EarlyIntentGrace = flag.On },
                    };
                    break;
            }
        }
    }

    /// <summary>
    /// The service refuses both ways of reading one shield at once.
    /// </summary>
    private Reason? BothWaysRefusal(Intent intent) =>
        intent switch
        {
            Intent.SetDistraction way => way.Main && !way.Scopes.IsUnset,
            Intent.SetToggle { Shield: ShieldId.Distraction, Enabled: true } => !Status.Scopes.IsUnset,
            Intent.SetScope { Enabled: true } => Status.Shields.Distraction,
            _ => false,
        }
            ? Reason.DistractionBothWays : null;

    /// <summary>When set, every report is refused with this reason.</summary>
    public Reason? ReportRefusal { get; set; }

    /// <summary>
    /// 900,000 ms is fifteen minutes. Each session opened by password, partner code or a finished
    /// wait carries this length.
    /// </summary>
    public ulong SessionLengthMs { get; set; } = 900_000;

    /// <summary>Why clear pixels cannot be shown, when they cannot.</summary>
    public System.Nullable<RevealBlocked> PreviewRevealBlocked { get; set; }

    /// <summary>The code a sent report comes back with.</summary>
    public string ReportCode { get; set; } = "R-7K3Q";

    /// <summary>Every report that was sent.</summary>
    public List<ProtocolBody.SubmitReport> Reports { get; } = [];

    private ProtocolBody SubmitReport(ProtocolBody.SubmitReport report)
    {
        if (Hold is not { } held || held.HoldId != report.HoldId)
            return new ProtocolBody.ErrorBody(ErrorCode.Refused, Reason.FeedbackHoldGone);
        // A youth hold demands the master password before a staged refusal is considered. A wrong
        // password here does not count toward either lockout.
        if (held.Youth && string.IsNullOrEmpty(report.MasterPassword))
            return new ProtocolBody.ErrorBody(ErrorCode.Refused, Reason.MasterPasswordRequired);
        if (held.Youth && report.MasterPassword != MasterPassword)
            return new ProtocolBody.ErrorBody(ErrorCode.Refused, Reason.MasterPasswordWrong);
        if (ReportRefusal is { } blocked)
            return new ProtocolBody.ErrorBody(ErrorCode.Refused, blocked);
        // A sent report is recorded and consumes the hold, so sending it twice answers
        // FeedbackHoldGone the second time.
        Reports.Add(report);
        Hold = null;
        return new ProtocolBody.ReportSent(ReportCode);
    }

    /// <summary>Every ask the preview ever got, so a test can read what was pulled.</summary>
    public List<ProtocolBody.GetReportPreview> PreviewAsks { get; } = [];

    /// <summary>Whether the held image is still there to preview.</summary>
    public bool PreviewHeld { get; set; } = true;

    /// <summary>Whether the fake's service can produce clear pixels at all — false makes every clear ask refused.</summary>
    public bool PreviewCanReveal { get; set; } = true;

    /// <summary>The held image, blurred until the master password clears it.</summary>
    private ProtocolBody PreviewAnswer(ProtocolBody.GetReportPreview ask)
    {
        PreviewAsks.Add(ask);
        // Every ask is recorded first, even refused ones. A hold without an image, a different id,
        // or an image no longer held all answer FeedbackHoldGone.
        if (Hold is not { ImageAvailable: true } held || held.HoldId != ask.HoldId || !PreviewHeld)
            return new ProtocolBody.ErrorBody(ErrorCode.Refused, Reason.FeedbackHoldGone);
        if (ask.Clear)
        {
            if (PreviewRevealBlocked is not null)
                return new ProtocolBody.ErrorBody(ErrorCode.Refused, Reason.PreviewLocked);
            // A clear ask is refused first for a blocked reveal, then for a service that cannot
            // reveal or an empty password, and only then does the miss limit apply.
            if (!PreviewCanReveal || string.IsNullOrEmpty(ask.MasterPassword))
                return new ProtocolBody.ErrorBody(ErrorCode.Refused, Reason.MasterPasswordRequired);
            // This count is separate from the master-password lockout and has no timer. Once five
            // misses build up, every clear ask is refused before the password is looked at, so a
            // later correct password cannot reset it.
            if (_previewFailures >= 5)
                return new ProtocolBody.ErrorBody(ErrorCode.Refused, Reason.TooManyAttempts);
            if (ask.MasterPassword != MasterPassword)
            {
                _previewFailures += 1;
                return new ProtocolBody.ErrorBody(ErrorCode.Refused, Reason.MasterPasswordWrong);
            }
            _previewFailures = 0;
        }
        // The blurred flag is the inverse of the clear ask, and a block reason is reported only
        // alongside a blurred image.
        var image = ask.Clear ? SamplePreview.Clear : SamplePreview.Blurred;
        return new ProtocolBody.ReportPreview(ask.HoldId, Convert.ToBase64String(image),
            300, 169, !ask.Clear,
            CanReveal: PreviewCanReveal && PreviewRevealBlocked is null,
            RevealBlocked: !ask.Clear ? PreviewRevealBlocked : null);
    }
    /// <summary>
    /// Counts wrong passwords on clear preview asks only; a correct one resets it, unless the limit
    /// has already been reached.
    /// </summary>
    private int _previewFailures;
}
