namespace TalbeRia.ControlPanel;

/// <summary>
/// What the dashboard banner shows: its kind, words, badge and tone.
/// </summary>
public sealed record DisplayState(
    BannerKind Kind,
    string Title,
    string Body,
    string Badge,
    Tone Tone
);

/// <summary>
/// Debounce state for the dashboard banner. Immutable; <see cref="DisplayComputer.Compute"/>
/// returns the next value rather than mutating it.
/// </summary>
public readonly record struct DebounceState(
    bool HasShown,
    Health Shown,
    bool HasPending,
    Health Pending,
    DateTimeOffset PendingSince
)
{
    /// <summary>The state before any snapshot has been seen.</summary>
    public static DebounceState Initial => default;
}

/// <summary>
/// Maps a pipe snapshot and the clock to the banner, with settling. Pure.
/// </summary>
public static class DisplayComputer
{
    /// <summary>
    /// A health change has to be seen in snapshots for 3 s before the banner follows it. It is only
    /// promoted when a snapshot arrives at or after that mark, so first seen at t and seen again at
    /// t + 4 s shows at t + 4 s.
    /// </summary>
    public static readonly TimeSpan HealthSettle = TimeSpan.FromSeconds(3);

    public static DisplayState NotRunning { get; } = new(
        BannerKind.NotRunning,
        "TalbeRia is not running",
        "The Control Panel will show your shields when the service is available. Protection is unchanged.",
        "NOT RUNNING",
        Tone.Danger);

    public static DisplayState Checking { get; } = new(
        BannerKind.Checking,
        "CHECKING YOUR SHIELDS",
        "Connecting to the local service and checking whether shields are raised.",
        "CHECKING",
        Tone.Gold);

    public static DisplayState Active { get; } = new(
        BannerKind.Active,
        "ACTIVE & DEFENDING",
        "TalbeRia is actively helping you maintain your focus and healthy habits. "
            + "When it recognizes distracting or tempting patterns, it will close the tab or "
            + "application to support your commitment.",
        "ACTIVE & DEFENDING",
        Tone.Emerald);

    public static DisplayState Reconnecting { get; } = new(
        BannerKind.Reconnecting,
        "ACTIVE: VISUAL REVIEW RECONNECTING",
        "Shields are up, and local safeguards are still running. Visual review will resume when the connection returns.",
        "RECONNECTING",
        Tone.Gold);

    public static DisplayState ReviewDown { get; } = new(
        BannerKind.ReviewDown,
        "ACTIVE: VISUAL REVIEW DOWN",
        "Visual review is down. Local safeguards are still running.",
        "REVIEW DOWN",
        Tone.Danger);

    public static DisplayState LicenseGap { get; } = new(
        BannerKind.LicenseGap,
        "ACTIVE: LICENSE NEEDED",
        "Sign in to restore visual review. Local safeguards are still running.",
        "LICENSE NEEDED",
        Tone.Danger);

    public static DisplayState KeptOffline { get; } = new(
        BannerKind.KeptOffline,
        "TALBERIA CAN'T REACH THE INTERNET",
        "Something on this computer is keeping TalbeRia offline, like a firewall or a "
            + "network setting. Let TalbeRia through the firewall, or undo the setting. "
            + "With a commitment on, this can be reported.",
        "KEPT OFFLINE",
        Tone.Danger);

    public static DisplayState ShieldsDown { get; } = new(
        BannerKind.ShieldsDown,
        "SHIELDS DOWN",
        "Protection is paused. Turn it back on from the Dashboard.",
        "SHIELDS DOWN",
        Tone.Danger);

    /// <summary>
    /// Computes the banner for a snapshot.
    /// </summary>
    /// <remarks>
    /// No snapshot yet is checking, not down: a flash of "TalbeRia is not
    /// running" when the control panel opens on a healthy service is the wrong
    /// message. The pipe is connected before the first read, so a disconnected
    /// pipe is not this case.
    ///
    /// Health and license state do not override protection being off: a user who
    /// typed a commitment password and wants their settings must not be told
    /// "sign in to restore protection" when protection is in fact off.
    /// </remarks>
    public static DisplayState Compute(
        ServiceStatus? status,
        bool pipeUp,
        DateTimeOffset now,
        DebounceState debounce,
        out DebounceState next)
    {
        if (!pipeUp)
        {
            // Losing the pipe resets settling, so the first health after a reconnect shows at
            // once.
            next = DebounceState.Initial;
            return NotRunning;
        }

        if (status is null)
        {
            // With no snapshot there is nothing to settle against, so the state carries over
            // unchanged.
            next = debounce;
            return Checking;
        }

        if (!status.Monitoring)
        {
            // The current health is stored as shown and any pending change is dropped. When
            // monitoring resumes, the same health shows at once and a different one must settle.
            next = new DebounceState(true, status.Health, false, status.Health, default);
            return ShieldsDown;
        }

        // Settling runs before the offline check, so the timer keeps counting while KeptOffline is
        // on screen.
        next = Advance(debounce, status.Health, now);

        // The drop wins over Reconnecting: a reconnect that never finishes is
        // still a drop, and calling it one stops the user waiting for
        // something that is not coming.
        if (status.KeptOffline)
            return KeptOffline;

        // The settled health, not the latest one, so the banner lags a change by HealthSettle.
        return FromHealth(next.Shown);
    }

    private static DebounceState Advance(
        DebounceState debounce,
        Health health,
        DateTimeOffset now)
    {
        // The first health seen shows at once, with no settle wait.
        if (!debounce.HasShown)
            return new DebounceState(true, health, false, health, default);

        // A return to the shown health drops the pending one, so a flap from A to B and back to A
        // never shows B.
        if (health == debounce.Shown)
            return new DebounceState(true, debounce.Shown, false, health, default);

        if (debounce.HasPending && debounce.Pending == health)
        {
            if (now - debounce.PendingSince >= HealthSettle)
                return new DebounceState(true, health, false, health, default);
            // PendingSince is kept as it was. Restamping it on every snapshot would stop a steady
            // change from ever settling.
            return debounce;
        }

        // A new health starts its clock now. A third value replaces the pending one and starts the
        // wait again.
        return new DebounceState(true, debounce.Shown, true, health, now);
    }

    /// <summary>
    /// Any health not listed, including values added later, shows Active.
    /// </summary>
    private static DisplayState FromHealth(Health health) => health switch
    {
        Health.Degraded => Reconnecting,
        Health.ReviewDown => ReviewDown,
        Health.LicenseGap => LicenseGap,
        _ => Active,
    };
}
