namespace TalbeRia.ControlPanel;

/// <summary>One device on the account, as the service lists it.</summary>
public sealed record AccountDevice(string DeviceId, string Name, DevicePlatform Platform, string LastSeen,
    bool Protected, bool ThisDevice, bool Removable)
{
    /// <summary>LastSeen parsed, or null when the service sent none.</summary>
    public DateTimeOffset? Seen => ProtocolCodec.ParseTime(LastSeen);
}

/// <summary>The signed-in account: plan, places and devices.</summary>
public sealed record AccountInfo
{
    public static AccountInfo Empty { get; } = new();
    public string EmailMasked { get; init; } = string.Empty;
    public AccountPlan Plan { get; init; }
    public uint Places { get; init; }
    public uint Used { get; init; }
    public uint? OverBy { get; init; }
    public string SettleBy { get; init; } = string.Empty;
    public string EndedAt { get; init; } = string.Empty;
    public string ManageUrl { get; init; } = string.Empty;
    public IReadOnlyList<AccountDevice> Devices { get; init; } = [];
}

/// <summary>What a sign-in must ask before it goes on: the place it would restore.</summary>
public sealed record SignInChoice(PlaceChoice Kind, PlaceSummary Place);

/// <summary>The status block of a sign-in under way.</summary>
public sealed record SignInStatus
{
    public SignInState State { get; init; }
    public IReadOnlyList<string> Words { get; init; } = [];
    public string EmailMasked { get; init; } = string.Empty;
    public byte? AttemptsLeft { get; init; }
    public AccountPlan? Plan { get; init; }
    public uint? Places { get; init; }
    public IReadOnlyList<AccountDevice>? Devices { get; init; }
    public SignInChoice? Choice { get; init; }
    /// <summary>A reason's wire token, or empty.</summary>
    public string Code { get; init; } = string.Empty;
}

/// <summary>A setting an import left alone, and why.</summary>
public sealed record SkippedSetting(string Setting, SkipReason Reason, string Name = "");

/// <summary>How an unlock ended; LockoutRemainingMs is set when a wrong password started a lockout.</summary>
public sealed record UnlockResult(UnlockResultKind Kind, Reason? Reason, string Path, SessionScope? Scope = null,
    ulong? LockoutRemainingMs = null);

/// <summary>What the person did in the unlock prompt.</summary>
public sealed record UnlockScript
{
    public bool Abandon { get; init; }
    public string Password { get; init; } = string.Empty;
    /// <summary>An attempt the prompt already finished; the caller returns it as is.</summary>
    public UnlockResult? Completed { get; init; }
    public bool PressedActivate { get; init; }
    public bool CancelWait { get; init; }
    public bool CodeSent { get; init; }
    public string Code { get; init; } = string.Empty;
}

/// <summary>The bar a Youth profile shows while it is armed.</summary>
public sealed record YouthArmedBar(string Id, string Title, string Body);
