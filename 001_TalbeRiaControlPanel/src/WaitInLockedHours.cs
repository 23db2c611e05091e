namespace TalbeRia.ControlPanel;

/// <summary>
/// The two ways the 24 hour countdown behind an unlock waits that finish inside locked
/// hours (LockedHours.md 21).
/// </summary>
public sealed record WaitInLockedHours(
    DateTimeOffset Ends,
    DateTimeOffset? From,
    DateTimeOffset? To,
    DateTimeOffset LockEnds)
{
    /// <summary>
    /// The words to show. Spec 6.3 rules 2 and 27.1.
    /// </summary>
    public string Line(DateTimeOffset now, TimeZoneInfo pc) =>
        From is { } start && To is { } end
            ? CustomerCopy.UnlockWaitEndsLocked(ScheduleTime.When(Ends, now, pc), ScheduleTime.When(start, now, pc), ScheduleTime.When(end, now, pc))
            : CustomerCopy.UnlockWaitEndsLockedAgain(ScheduleTime.When(Ends, now, pc), ScheduleTime.When(LockEnds, now, pc));
}

/// <summary>
/// The Service status half of spec 6.7: turn the holds list into dates and the single
/// customer facing line the customer sees.
/// </summary>
public static class Holds
{
    /// <summary>How long a wait and its sealed delay take together (spec 6.3 rule 1).</summary>
    public static readonly TimeSpan ReadyFor = TimeSpan.FromHours(24);

    /// <summary>
    /// The holds as real dates from relative milliseconds, an end never before its start.
    /// </summary>
    public static IReadOnlyList<HoldWindow> Of(ServiceStatus status, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(status);
        return [.. status.Holds.Select(hold => new HoldWindow(
            now.AddMilliseconds(hold.StartsInMs),
            now.AddMilliseconds(Math.Max(hold.EndsInMs, hold.StartsInMs))))];
    }

    /// <summary>
    /// The date Service status shows from the moment of the read: the end of the first hold
    /// when it is already running (spec 6.7).
    /// </summary>
    public static DateTimeOffset? LockedUntil(ServiceStatus status, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(status);
        // Only a first hold starting at offset zero counts as running. Its end is taken as is,
        // without the clamp to its start that Of applies.
        return status.Holds.Count > 0 && status.Holds[0].StartsInMs == 0
            ? now.AddMilliseconds(status.Holds[0].EndsInMs)
            : null;
    }

    /// <summary>
    /// The wait shown in Commitment when it meets the locked hours (LockedHours.md 21),
    /// or null when it ends outside every hold.
    /// </summary>
    public static WaitInLockedHours? ForWait(ServiceStatus status, DateTimeOffset now, DateTimeOffset ends)
    {
        ArgumentNullException.ThrowIfNull(status);
        IReadOnlyList<HoldWindow> all = Of(status, now);
        for (int index = 0; index < all.Count; index++)
        {
            HoldWindow window = all[index];
            // Windows are half-open. A wait ending exactly at Start counts, one ending exactly at
            // End does not, and a zero-length window never matches.
            if (ends < window.Start || ends >= window.End)
            {
                continue;
            }

            DateTimeOffset earliest = ends + ReadyFor;
            // A hold lasting the full 24 hours or longer leaves From and To null, so Line only
            // says when the locking ends again.
            if (window.End >= earliest)
            {
                return new WaitInLockedHours(ends, null, null, window.End);
            }

            // When another hold follows in the list, To is that hold's start, capped at 24 hours
            // after the wait ends. When none follows, To is that cap. For example, a wait ends at
            // 10:00 and its hold ends at 20:00; if the next hold starts at 22:00, From is 20:00
            // and To is 22:00.
            DateTimeOffset stillLocked = index + 1 < all.Count ? all[index + 1].Start : earliest;
            return new WaitInLockedHours(ends, window.End, stillLocked < earliest ? stillLocked : earliest, window.End);
        }

        return null;
    }

    /// <summary>
    /// The single customer facing line, never a minute figure.
    /// </summary>
    public static string When(ServiceStatus status, DateTimeOffset now, TimeZoneInfo pc)
    {
        ArgumentNullException.ThrowIfNull(status);
        ArgumentNullException.ThrowIfNull(pc);
        // Rounds DelayMs up to whole minutes, with a minimum of 1 while WaitsToUnlock: 90000 gives
        // 2 and 0 gives 1. Without WaitsToUnlock the result is 0.
        ulong delayMs = status.WaitsToUnlock ? Math.Max(1UL, (status.DelayMs + 59999UL) / 60000UL) : 0UL;
        string wait = CustomerCopy.CmDelayAdjective(delayMs);

        if (status.SettingsFreeze || status.Lock == LockState.SettingsFreeze)
        {
            DateTimeOffset? locked = LockedUntil(status, now);
            if (locked is not { } until)
            {
                return "Locked for now. Your commitment settings can still be changed.";
            }

            string stops = ScheduleTime.When(until, now, pc);
            return delayMs <= 0
                ? CustomerCopy.CmWhenLocked(stops)
                : CustomerCopy.CmWhenLockedThenWait(stops, wait);
        }

        // The arms are tried in order, so Tier 0 wins over an open session, a Partner code or a
        // wait.
        return status switch
        {
            { Tier: 0 } => "Changes to your protection apply at once.",
            { GeneralSessionOpen: true } => "Settings are unlocked for now.",
            { PartnerCodeOnly: true } => CustomerCopy.CmWhenPartner(status.PartnerName),
            _ when delayMs > 0 => CustomerCopy.CmWhenWait(wait),
            _ => "Changes to your protection: with your master password.",
        };
    }
}
