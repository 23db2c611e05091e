namespace TalbeRia.ControlPanel;

/// <summary>
/// Which screen of the account flow is showing.
/// </summary>
public enum SignInCard
{
    /// <summary>The email box and Pair a device words.</summary>
    SignIn,
    /// <summary>Still deciding; the pages are not up yet.</summary>
    Loading,
    /// <summary>A code was asked for; waiting for it to be typed.</summary>
    CheckEmail,
    /// <summary>Just signed in; the confirmation shows for a while.</summary>
    SignedIn,
    /// <summary>Signed in; the account page.</summary>
    Account,
    /// <summary>The account is full; which device to remove is being asked.</summary>
    PlanFull,
    /// <summary>Keeping here or moving here is being asked.</summary>
    Choice,
}

/// <summary>
/// Everything the account pages draw, worked out from the service status and
/// the helper's draft without needing a screen.
/// </summary>
public sealed record SignInView
{
    /// <summary>Which screen should show.</summary>
    public SignInCard Card { get; init; } = SignInCard.Loading;

    /// <summary>Whether the pages answer at all.</summary>
    public bool ControlsEnabled { get; init; }

    /// <summary><see cref="SignInEntry.Email"/> or pairing, for the buttons.</summary>
    public SignInEntry Entry { get; init; }

    /// <summary>What is in the email box.</summary>
    public string Email { get; init; } = string.Empty;

    /// <summary>Whether the email button is clickable.</summary>
    public bool SendEnabled { get; init; }

    /// <summary>What is in the pairing box, dots and all.</summary>
    public string Pairing { get; init; } = string.Empty;

    /// <summary>Words under the pairing box when the page is pairing.</summary>
    public string PairingHelp { get; init; } = string.Empty;

    /// <summary>Whether the pairing button is clickable.</summary>
    public bool PairEnabled { get; init; }

    /// <summary>A sign-in is in flight.</summary>
    public bool Sending { get; init; }

    /// <summary>Customer words for the error under the box, or empty.</summary>
    public string Error { get; init; } = string.Empty;

    /// <summary>The "we sent an email to ***" body on the check card.</summary>
    public string CheckBody { get; init; } = string.Empty;

    /// <summary>The two words the helper picked, joined for display.</summary>
    public string Words { get; init; } = string.Empty;

    /// <summary>What is typed in the code box, as typed.</summary>
    public string Code { get; init; } = string.Empty;

    /// <summary>Whether the code box takes typing.</summary>
    public bool CodeEnabled { get; init; }

    /// <summary>Whether the check button is clickable.</summary>
    public bool SubmitEnabled { get; init; }

    /// <summary>Whether a code has been asked for and not answered.</summary>
    public bool ShowWaiting { get; init; }

    /// <summary>Customer words for an error under the code box, or empty.</summary>
    public string CodeError { get; init; } = string.Empty;

    /// <summary>Whether a fresh email can be asked for yet.</summary>
    public bool SendAgainEnabled { get; init; }

    /// <summary>The "or paste the code from that email" words, or empty.</summary>
    public string ClipboardOffer { get; init; } = string.Empty;

    /// <summary>The words on the plan-full card, or empty off it.</summary>
    public string PlanFullBody { get; init; } = string.Empty;

    /// <summary>The account's devices, this one first, then the most recently seen.</summary>
    public IReadOnlyList<DeviceRow> PlanFullDevices { get; init; } = Array.Empty<DeviceRow>();

    /// <summary>The keep-or-move prompt, laid out.</summary>
    public RestoreChoiceDisplay Choice { get; init; } = RestoreChoiceDisplay.From(RestoreChoiceState.Idle);

    /// <summary>The small "signed in — plan" line, or empty with no account.</summary>
    public string SignedInText { get; init; } = string.Empty;

    /// <summary>The account page.</summary>
    public AccountView Account { get; init; } = new AccountView();

    /// <summary>The words saying when the plan ended, or empty.</summary>
    public string PlanEnded { get; init; } = string.Empty;

    /// <summary>The add-a-device page, or null off it.</summary>
    public AddDeviceView? AddDevice { get; init; }

    /// <summary>
    /// Whether this PC has any protection set up: the service gives it a place,
    /// an account is signed in, or a sign-in has just finished.
    /// </summary>
    public bool Licensed { get; init; }

    /// <summary>Projects the draft into what the pages draw.</summary>
    /// <param name="snapshot">The helper's draft and the service's word.</param>
    public static SignInView From(PanelSnapshot snapshot)
    {
        // A null Status is allowed and reads as no reply from the service.
        ArgumentNullException.ThrowIfNull(snapshot);
        var draft = snapshot.SignIn;
        var status = snapshot.Status;
        var live = status?.SignIn;
        var now = snapshot.Now;
        var controls = snapshot.ShowPages;
        // The card is worked out before the view because Error below is only filled on the sign-in
        // card.
        var card = CardFor(draft, status, now);
        // CheckBody and Words prefer the service's values, a non-empty masked email and exactly
        // two words, over the draft's.
        var view = new SignInView
        {
            Card = card,
            ControlsEnabled = controls,
            Entry = draft.Entry,
            Email = draft.Email,
            SendEnabled = controls && !draft.Sending && SignInRules.EmailReady(draft.Email),
            Pairing = SignInRules.PairingShown(draft.Pairing),
            PairingHelp = draft.Entry == SignInEntry.Pairing
                ? "Get one from Add a device on the Account page of a device that's already signed in." : string.Empty,
            PairEnabled = controls && !draft.Sending && ProtocolCodec.IsPairingCode(draft.Pairing),
            Sending = draft.Sending,
            Error = card == SignInCard.SignIn ? ErrorText(draft.Error, live) : string.Empty,
            CheckBody = CustomerCopy.CheckEmailBody(live?.EmailMasked is { Length: > 0 } shown ? shown : draft.EmailMasked),
            Words = CustomerCopy.CheckEmailWords(live?.Words is { Count: 2 } code ? code : draft.Words),
            Code = draft.Code,
            CodeEnabled = controls && Awaits(live, draft),
            SubmitEnabled = controls && Awaits(live, draft) && !draft.Sending && ProtocolCodec.IsSignInCode(draft.Code),
            ShowWaiting = Awaits(live, draft),
            CodeError = CodeErrorText(live, draft),
            SendAgainEnabled = controls && !draft.Sending && SignInRules.EmailReady(draft.Email) && (Ended(live) || draft.SentAt is not { } sent || now >= sent + SignInRules.SendAgainAfter),
            ClipboardOffer = card == SignInCard.CheckEmail && Awaits(live, draft) && draft.Clipboard.Length > 0
                ? CustomerCopy.CheckEmailClipboard(draft.Clipboard) : string.Empty,
            PlanFullBody = live?.State == SignInState.PlanFull ? PlanFullText(live) : string.Empty,
            PlanFullDevices = live?.State == SignInState.PlanFull && live.Devices is { } devices
                ? Rows(devices, now) : Array.Empty<DeviceRow>(),
            Choice = RestoreChoiceDisplay.From(draft.Choice),
            SignedInText = draft.Account is null ? string.Empty : CustomerCopy.SignedInText(draft.Account.Plan),
            Account = AccountFor(draft, status, now, snapshot.Zone, controls),
            PlanEnded = PlanEndedText(status, draft, snapshot.Zone),
            AddDevice = draft.AddDevice is { } Adding ? AddDeviceView.From(Adding, now) : null,
            // A signed-out PC that had no place goes back to the sign-in box.
            Licensed = HasPlace(status) || draft.Account is not null || live?.State == SignInState.SignedIn,
        };
        return view;
    }

    /// <summary>Which card is showing, including the one that followed the code.</summary>
    /// <param name="draft">The draft.</param>
    /// <param name="status">The live status, or null.</param>
    /// <param name="now">When.</param>
    public static SignInCard CardFor(SignInDraft draft, ServiceStatus? status, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(draft);
        // Confirmation wins: the signed-in page shows for a while after a
        // sign-in, so the confirmation is there to be read before a refresh
        // decides otherwise.
        if (draft is { SignedInAt: { } signedInAt, Account: not null } && now < signedInAt + SignInRules.ConfirmationFor)
        {
            return SignInCard.SignedIn;
        }
        var live = status?.SignIn;
        if (live is not null)
        {
            // The first matching arm wins. A Choice state without choice details, a Failed state
            // whose Words are null or exactly two, and a SignedIn state before the account has
            // been read all fall to the check card rather than to a page with nothing to draw yet.
            return live.State switch
            {
                SignInState.PlanFull => SignInCard.PlanFull,
                SignInState.Choice when live.Choice is not null => SignInCard.Choice,
                SignInState.Waiting when draft.Choice.Kept => SignInCard.Choice,
                SignInState.Failed when live.Words is { Count: not 2 } => SignInCard.SignIn,
                SignInState.SignedIn when draft.Account is null => SignInCard.CheckEmail,
                SignInState.SignedIn => SignInCard.Account,
                _ => SignInCard.CheckEmail,
            };
        }
        // With no live status, a draft holding two words not yet marked seen keeps the check card
        // up. Awaits uses the same test, so the code box stays open on that card.
        if (draft is { Words.Count: 2, Seen: false })
        {
            return SignInCard.CheckEmail;
        }
        // Unknown or Loading with a recorded plan-end time skips the loading card and lands on the
        // sign-in box, where the plan-ended words can show. Loaded with no account also lands
        // there.
        return draft.Load switch
        {
            AccountLoad.Loaded when draft.Account is not null => SignInCard.Account,
            // An account read that could not reach the service still shows the
            // account page, which says so.
            AccountLoad.Offline => SignInCard.Account,
            AccountLoad.Unknown or AccountLoad.Loading
                when string.IsNullOrEmpty(status?.PlanEndedAt) => SignInCard.Loading,
            _ => SignInCard.SignIn,
        };
    }

    /// <summary>
    /// Whether this PC has a place: the service answered and did not report a
    /// licence gap.
    /// </summary>
    /// <param name="status">The service's last reply, or null if there was none.</param>
    public static bool HasPlace(ServiceStatus? status) => status is not null && status.Health != Health.LicenseGap;

    /// <summary>
    /// The devices with this one first, then the most recently seen.
    /// </summary>
    /// <param name="devices">The account's devices, as the service gave them.</param>
    /// <param name="now">When.</param>
    public static IReadOnlyList<DeviceRow> Rows(IReadOnlyList<AccountDevice> devices, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(devices);
        // True sorts before false, so this device comes first. A device never seen sorts as
        // MinValue and goes last. This device is never offered for removal, whatever the service
        // says.
        return devices
            .OrderByDescending(device => device.ThisDevice)
            .ThenByDescending(device => device.Seen ?? DateTimeOffset.MinValue)
            .Select(device => new DeviceRow(
                device.DeviceId,
                device.Name,
                device.Platform,
                Detail(device, now),
                device.ThisDevice,
                device.Protected,
                device.Removable && !device.ThisDevice))
            .ToList();
    }

    private static string Detail(AccountDevice device, DateTimeOffset now)
    {
        var parts = new List<string>();
        // This device shows "This PC" in place of its seen time.
        if (device.ThisDevice)
        {
            parts.Add("This PC");
        }
        else if (device.Seen is { } seen)
        {
            parts.Add(CustomerCopy.DevicesSeen(seen, now));
        }
        if (device.Protected)
        {
            // Named rather than implied: a missing Remove button gives no reason.
            parts.Add("Protected");
        }
        // For example "This PC · Protected". With no parts the detail is empty.
        return string.Join(" · ", parts);
    }

    /// <summary>Whether a code has been asked for and not answered.</summary>
    /// <param name="live">The service's word, or null.</param>
    /// <param name="draft">The draft.</param>
    private static bool Awaits(SignInStatus? live, SignInDraft? draft) =>
        live?.State is SignInState.Waiting or SignInState.CodeWrong
        || (live is null && draft is { Words.Count: 2, Seen: false });

    /// <summary>
    /// These states end a request. Any of them lifts the send-again wait at once; otherwise it
    /// opens SendAgainAfter past SentAt, or at once if nothing was sent.
    /// </summary>
    private static bool Ended(SignInStatus? live) =>
        live?.State is SignInState.Expired or SignInState.Denied or SignInState.Failed;

    private static string CodeErrorText(SignInStatus? live, SignInDraft draft)
    {
        // A CodeWrong with no attempts count falls to the draft's error, as do states with no
        // wording here. Failed passes no live status, so only its own code is used.
        return live?.State switch
        {
            SignInState.CodeWrong when live.AttemptsLeft is { } left
                => CustomerCopy.CheckEmailErrCodeWrong(left),
            SignInState.Expired when live.Code is "code_attempts_used"
                => "Too many wrong codes. Send a new email.",
            SignInState.Expired => "This request expired. Send a new email.",
            SignInState.Denied => "The request was turned down from the email. Send a new email if that was a mistake.",
            SignInState.Failed => ErrorText(live.Code, null),
            _ => ErrorText(draft.Error, null),
        };
    }

    private static string ErrorText(string token, SignInStatus? live)
    {
        // A token in the draft wins over the service's failure code. The service code is only read
        // when the draft has none and the live state is Failed.
        var code = token.Length > 0 ? token : live is { State: SignInState.Failed } failed ? failed.Code : string.Empty;
        if (code.Length == 0)
        {
            return string.Empty;
        }
        var text = CustomerCopy.SignInError(code);
        // A token with no sign-in wording of its own falls back to its reason text, and an
        // unrecognised token to the Unknown reason.
        return text.Length > 0 ? text : CustomerCopy.ReasonText(ProtocolCodec.ReasonOfToken(code) ?? Reason.Unknown);
    }

    private static string PlanFullText(SignInStatus full)
    {
        // A missing plan becomes the enum's default value.
        var plan = full.Plan.GetValueOrDefault();
        // With no place count, the number of listed devices is used; with neither, 0.
        var places = full.Places ?? (uint)(full.Devices?.Count ?? 0);
        var devices = full.Devices ?? Array.Empty<AccountDevice>();
        // Count is checked because All is true on an empty list, which would pick the protected
        // wording for an account with no devices.
        return devices.Count > 0 && devices.All(device => device.Protected && !device.Removable)
            ? CustomerCopy.PlanFullProtectedBody(plan, places)
            : CustomerCopy.PlanFullBody(plan, places);
    }

    private static AccountView AccountFor(
        SignInDraft draft,
        ServiceStatus? status,
        DateTimeOffset now,
        TimeZoneInfo? zone,
        bool controls)
    {
        var account = draft.Account;
        // While this PC is protected, sign-out stays off and the page says why.
        var blocked = SignInRules.Protected(status, account);
        var view = new AccountView
        {
            Offline = draft.Load == AccountLoad.Offline && account is null,
            Loading = draft.Load is AccountLoad.Unknown or AccountLoad.Loading && account is null,
            Renaming = draft.Renaming,
            RenameText = draft.RenameText,
            SaveEnabled = controls && !draft.Busy && SignInRules.NameReady(draft.RenameText),
            Error = ActionErrorText(draft.ActionError),
        };
        // With no account the page carries only load, rename and error state. Plan, devices and
        // buttons keep their defaults.
        if (account is null)
        {
            return view;
        }
        // The over-plan line needs both an overage and a parseable settle-by time. If either is
        // missing it stays empty.
        return view with
        {
            SignedInAs = CustomerCopy.AccountSignedInAs(account.EmailMasked),
            PlanLine = CustomerCopy.AccountPlanLine(account.Plan, account.Used, account.Places),
            OverPlan = account.OverBy is { } over && ProtocolCodec.ParseTime(account.SettleBy) is { } date
                ? CustomerCopy.AccountOverPlan(account.Places, over, CustomerCopy.AccountDate(date, zone))
                : string.Empty,
            ShowManage = true,
            AddDeviceEnabled = controls && !draft.Busy && draft.AddDevice is null,
            SignOutEnabled = controls && !draft.Busy && !blocked,
            SignOutOff = blocked ? "Signing out is off while this PC is protected." : string.Empty,
            Devices = Rows(account.Devices, now),
        };
    }

    /// <summary>
    /// An empty token means no error. An unrecognised token shows the Unknown reason.
    /// </summary>
    private static string ActionErrorText(string token) =>
        token.Length == 0 ? string.Empty
            : CustomerCopy.ReasonText(ProtocolCodec.ReasonOfToken(token) ?? Reason.Unknown);

    private static string PlanEndedText(ServiceStatus? status, SignInDraft draft, TimeZoneInfo? zone)
    {
        // Only for a PC that lost its place with nobody signed in.
        if (status?.PlanEndedAt is { Length: > 0 } at && !HasPlace(status) && draft.Account is null
            && ProtocolCodec.ParseTime(status.PlanEndedAt) is { } date)
        {
            return CustomerCopy.AccountPlanEnded(CustomerCopy.AccountDate(date, zone));
        }
        // Also reached when the plan-end time cannot be parsed.
        return string.Empty;
    }
}
