namespace TalbeRia.ControlPanel;

/// <summary>What the add-a-device page shows, already shaped for the screen. The page binds this and draws exactly what is in it.</summary>
public sealed record AddDeviceView
{
    /// <summary>The preauthorization code as shown, or empty when none exists yet or it expired.</summary>
    public string Code { get; init; } = string.Empty;
    /// <summary>A code is being asked for. The page shows a waiting control instead.</summary>
    public bool Making { get; init; }
    /// <summary>The code ran out.</summary>
    public bool Expired { get; init; }
    /// <summary>Time left, for the in-progress countdown only. Zero once expired or while there is no code.</summary>
    public TimeSpan Left { get; init; }

    /// <summary>The screen's state from the draft. One seam with no UI in it.</summary>
    public static AddDeviceView From(PairingDraft pairing, DateTimeOffset now)
    {
        // An expired code is blanked and its countdown zeroed even though the draft still holds
        // it, so a stale code is never shown as usable. Making passes through whatever the code's
        // state.
        ArgumentNullException.ThrowIfNull(pairing);
        var expired = pairing.ExpiredAt(now);
        var running = pairing.Code.Length > 0 && !expired;
        return new AddDeviceView
        {
            Code = running ? SignInRules.PairingShown(pairing.Code) : string.Empty,
            Making = pairing.Making,
            Expired = expired,
            Left = running ? pairing.ExpiresAt - now : TimeSpan.Zero,
        };
    }
}
