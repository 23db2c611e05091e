namespace TalbeRia.ControlPanel;

/// <summary>The request bar, as one record the page binds and draws: a wait's face, activation's face, or the freeze's face. One shape for all three instead of a visibility flag per row in the page.</summary>
public sealed record StateBarView
{
    public StateBarKind Kind { get; init; }
    /// <summary>
    /// Any kind without its own arm, Freeze included, gets the freeze id.
    /// </summary>
    public string BarId => Kind switch
    {
        StateBarKind.Wait => "bar-wait",
        StateBarKind.Ready => "bar-ready",
        _ => "bar-freeze",
    };
    /// <summary>
    /// Ready, and any kind without its own arm, gets the unlock glyph.
    /// </summary>
    public UnlockGlyph Glyph => Kind switch
    {
        StateBarKind.Wait => UnlockGlyph.Clock,
        StateBarKind.Freeze => UnlockGlyph.Lock,
        _ => UnlockGlyph.Unlock,
    };
    public string Title { get; init; } = string.Empty;
    /// <summary>The sentence under the title.</summary>
    public string Body { get; init; } = string.Empty;
    /// <summary>Live remaining, for the page's countdown. Zero when the bar carries no live count.</summary>
    public ulong RemainingMs { get; init; }
    /// <summary>The countdown is running right now: time remains and the bar is the wait's or the freeze's. The page's timer follows this, so the clock stops at zero.</summary>
    public bool Ticking => RemainingMs > 0 && (Kind is StateBarKind.Wait || Kind is StateBarKind.Freeze);
    /// <summary>The remaining time as the bar shows it. Empty when there is none.</summary>
    public string TimeText { get; init; } = string.Empty;
    /// <summary>What the time means, in words.</summary>
    public string TimeTip { get; init; } = string.Empty;
    /// <summary>The time shows as a quiet chip rather than the wait's big figure. Set only by the freeze.</summary>
    public bool TimeIsChip => Kind is StateBarKind.Freeze;
    public double Progress { get; init; }
    public bool ShowProgress => Kind is StateBarKind.Wait;
    public StateBarAction Action { get; init; }
    public string ActionText { get; init; } = string.Empty;
    /// <summary>
    /// Only Activate carries an id. Every other action has an empty one.
    /// </summary>
    public string ActionId => Action is StateBarAction.Activate ? "bar-activate" : string.Empty;
    public bool ActionEnabled { get; init; } = true;
    /// <summary>The bar's cancel control: shown under the wait and under Ready.</summary>
    public bool CanCancel => Kind is StateBarKind.Wait || Kind is StateBarKind.Ready;
    public string CancelText => "Cancel request";
    public string CancelId => "bar-cancel";

    /// <summary>The countdown's reading at this moment, for the page's clock.</summary>
    /// <param name="elapsed">Since the snapshot this bar came from was taken</param>
    public string TimeTextAfter(TimeSpan elapsed)
    {
        // Bars that are not ticking never count down, so Ready and a freeze with no end keep their
        // stored text.
        if (!Ticking) return TimeText;
        // A negative span (a clock stepped back) never reads more remaining than the snapshot said
        var spent = elapsed <= TimeSpan.Zero ? 0ul : (ulong)elapsed.TotalMilliseconds;
        // Spent is clamped so the reading stops at zero. With 90000 ms remaining, 30 s elapsed
        // reads 60000 ms and 120 s reads zero.
        return CustomerCopy.Left(spent >= RemainingMs ? 0ul : RemainingMs - spent);
    }

    /// <summary>Which bar the state calls for. One seam with no UI in it, so the bar is tested directly rather than only under the page's live ticks.</summary>
    /// <param name="pc">Where the freeze's end is phrased for the clock</param>
    public static Items<StateBarView> For(ServiceStatus status, bool serviceUp, DateTimeOffset now, TimeZoneInfo pc)
    {
        // The bar frames the service's state, so it is never drawn while the service is down or has not answered
        if (!serviceUp || status is null || status.Tier <= 0) return Items<StateBarView>.None;
        // The freeze first: the wait must never stack on it.
        if (status.SettingsFreeze || status.Lock == LockState.SettingsFreeze) return new Items<StateBarView>([Freeze(status, now, pc)]);
        // A system-owned session gets no bar.
        if (status.Session is { Scope: SessionScope.System }) return Items<StateBarView>.None;
        // Activation is checked before the wait's phase, so a wait that can activate shows the
        // prompt, never a countdown.
        if (status.UnlockWait is { CanActivate: true })
            return new Items<StateBarView>([new StateBarView { Kind = StateBarKind.Ready, Title = "Your wait is over", Body = "Activate to open protected settings for 15 minutes.", Action = StateBarAction.Activate, ActionText = "Activate" }]);
        // No wait, or a wait in any other phase, draws no bar.
        if (status.UnlockWait is not { Phase: WaitPhase.Waiting } wait) return Items<StateBarView>.None;
        // Progress is the share of the delay already spent. With a delay of 600000 and 150000
        // remaining it is 0.75. A zero delay reads as full rather than dividing by zero.
        var delay = status.DelayMs;
        var line = CustomerCopy.UnlockWaitBarBody(now.AddMilliseconds(wait.RemainingMs));
        // A hold over the wait is named after the wait's own line
        var hold = Holds.ForWait(status, now, now.AddMilliseconds(wait.RemainingMs));
        if (hold is not null) line = line + " " + hold.Line(now, pc);
        return new Items<StateBarView>([new StateBarView
            {
                Kind = StateBarKind.Wait,
                Title = "Unlock requested",
                Body = line,
                RemainingMs = wait.RemainingMs,
                TimeText = CustomerCopy.Left(wait.RemainingMs),
                TimeTip = "Time left in the wait",
                Progress = delay == 0 ? 1 : Math.Clamp(1 - (double)wait.RemainingMs / delay, 0, 1),
            }]);
    }

    /// <summary>The freeze's bar: its end when one is known, otherwise a plain title without a countdown.</summary>
    private static StateBarView Freeze(ServiceStatus status, DateTimeOffset now, TimeZoneInfo pc)
    {
        // The end and its wording come from ScheduleGuards
        var known = ScheduleGuards.Freeze(status, now);
        DateTimeOffset? until = known.Item1; string when = known.Item2;
        // A paused freeze shows the remaining time it reports. Otherwise the time runs to the
        // known end. With no end, or one already past, this is zero, so there is no countdown and
        // no time text.
        var remaining = status.UlyssesRemainingMs is { } frozen && status.UlyssesPaused
            ? frozen : until is { } end && end > now ? (ulong)(end - now).TotalMilliseconds : 0UL;
        // When it carries no end, say what it is without a guessed time
        return new StateBarView
        {
            Kind = StateBarKind.Freeze,
            Title = until is { } ends ? CustomerCopy.UnlockFreezeTitle(ScheduleTime.When(ends, now, pc)) : "Settings are frozen",
            Body = CustomerCopy.UnlockFreezeBody(when),
            RemainingMs = status.UlyssesRemainingMs is not null && status.UlyssesPaused ? 0UL : remaining,
            TimeText = remaining > 0 ? CustomerCopy.Left(remaining) : string.Empty,
            TimeTip = "Time left in the freeze",
        };
    }
}
