namespace TalbeRia.ControlPanel;

/// <summary>
/// The blocker that stands in front of the Control Panel until it is
/// opened with the master password. Design screen 7, "Screen Lock".
/// </summary>
public sealed record LockScreenView
{
    public const string PasswordId = "lock-pw";

    public const string OpenId = "lock-open";

    /// <summary>The view when no blocker stands.</summary>
    public static LockScreenView Hidden { get; } = new();

    public bool Visible { get; init; }

    public LockScreenMode Mode { get; init; } = LockScreenMode.Password;

    public string Heading { get; init; } = "Enter your master password";

    public string What { get; init; } = string.Empty;

    public string Extra { get; init; } = string.Empty;

    /// <summary>Blank when there is nothing to say.</summary>
    public string Error { get; init; } = string.Empty;

    /// <summary>
    /// Zero unless Mode is Lockout.
    /// </summary>
    public ulong LockoutRemainingMs { get; init; }

    /// <summary>
    /// "The service is down." The service is unreachable or its answer is
    /// not usable.
    /// </summary>
    public bool ShowDown => Mode == LockScreenMode.Down;

    /// <summary>
    /// "Too many tries." Show how long the wait is.
    /// </summary>
    public bool ShowLockout => Mode == LockScreenMode.Lockout;

    /// <summary>
    /// After a support reset: the same blocker, but it asks for a new password
    /// and opens.
    /// </summary>
    public bool AsksNewPassword => Mode == LockScreenMode.SetPassword;

    public bool CanType => Mode is LockScreenMode.Password or LockScreenMode.SetPassword;

    /// <summary>
    /// Forgot is not offered in SetPassword or Down.
    /// </summary>
    public bool CanForgot => Mode is LockScreenMode.Password or LockScreenMode.Lockout;

    public string OpenText => AsksNewPassword ? "Set password and open" : "Open Control Panel";

    public string PasswordLabel => AsksNewPassword ? "New master password" : "Master password";

    /// <summary>
    /// A blocker is needed once a master password guards a tier above the
    /// lowest, or when a support reset left a new password to set.
    /// </summary>
    public static bool Needed(ServiceStatus status)
    {
        System.ArgumentNullException.ThrowIfNull(status);
        // A first run never gets a blocker, even with a reset pending.
        if (status.FirstRun) return false;
        // A support reset left no password: the same blocker, but it asks for
        // the new password there and then.
        if (status.PasswordResetPending && !status.PasswordSet) return true;
        // Below Practice there is no blocker, even when a password is set.
        return status is { Tier: >= 1, PasswordSet: true };
    }

    public static LockScreenView From(PanelSnapshot snapshot)
    {
        System.ArgumentNullException.ThrowIfNull(snapshot);
        // Before the first refresh there is no status yet, so nothing shows rather than the "down"
        // blocker.
        if (snapshot.PanelOpen || !snapshot.HasRefreshed) return Hidden;
        // After a refresh, hidden pages or a missing status mean the service cannot be used, and
        // the panel stays covered.
        if (!snapshot.ShowPages || snapshot.Status is not { } status)
        {
            return new LockScreenView { Visible = true, Mode = LockScreenMode.Down };
        }
        if (!Needed(status)) return Hidden;

        // A support reset left this PC a new master password to set before the
        // panel opens: ask here, set it, open the panel.
        if (status.PasswordResetPending && !status.PasswordSet)
        {
            // The lockout wait and Extra are not filled in for this mode. Only the lock error
            // carries over.
            return new LockScreenView
            {
                Visible = true,
                Mode = LockScreenMode.SetPassword,
                Heading = "Set a new master password",
                What = "Your master password was reset with a support code. Set a new one to open the Control Panel. Your tier, your delay and every lock stay as they are.",
                Error = snapshot.LockError
            };
        }

        // A missing remaining time counts as no lockout.
        var lockout = status.PasswordLockoutRemainingMs ?? 0UL;
        return new LockScreenView
        {
            Visible = true,
            Mode = lockout > 0 ? LockScreenMode.Lockout : LockScreenMode.Password,
            What = WhatFor(status),
            Extra = ExtraFor(status, snapshot.Now, snapshot.Zone),
            Error = lockout > 0 ? string.Empty : snapshot.LockError,
            LockoutRemainingMs = lockout
        };
    }

    static string WhatFor(ServiceStatus status)
    {
        // Design: "It opens the Control Panel and unlocks settings for 15
        // minutes." The real window length is DelayMs, taken from the service
        // and simply read, so a delay the service is not using is never
        // invented here.
        if (status is null) return "It opens the Control Panel and unlocks settings for 15 minutes.";
        // Partner-code-only text wins whatever DelayMs says.
        if (status.PartnerCodeOnly)
        {
            return "It opens the Control Panel to view, and opens Youth profile edits for 15 minutes. Any other protected change needs a code from your accountability partner.";
        }
        // A zero or negative delay falls back to the design's 15-minute text.
        if (status.DelayMs <= 0) return "It opens the Control Panel and unlocks settings for 15 minutes.";
        return CustomerCopy.UnlockLockWhatDelay(status.DelayMs);
    }

    static string ExtraFor(ServiceStatus status, System.DateTimeOffset now, System.TimeZoneInfo pc)
    {
        // Freeze is checked first, so a pending unlock wait is not mentioned while frozen. With no
        // known end, the text names no time.
        if (status.SettingsFreeze || status.Lock == LockState.SettingsFreeze)
        {
            var ends = ScheduleGuards.Freeze(status, now).Ends;
            return ends is { } until
                ? CustomerCopy.UnlockLockExtraFrozen(ScheduleTime.When(until, now, pc))
                : "Your protection is locked, so changes that lower it stay refused after you open it. Your commitment settings can still be changed.";
        }

        if (status.UnlockWait is { } wait)
        {
            if (wait.CanActivate) return "Your unlock request is ready. Activate it after you open the panel.";
            // Only the default phase shows a wait. The end is now plus RemainingMs, so 90000 ms
            // means 90 seconds from now. Other phases say nothing.
            return wait.Phase == default
                ? CustomerCopy.UnlockLockExtraWaiting(now.AddMilliseconds(wait.RemainingMs))
                : string.Empty;
        }

        return string.Empty;
    }
}
