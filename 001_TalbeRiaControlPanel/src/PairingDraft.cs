using System.Text;

namespace TalbeRia.ControlPanel;

/// <summary>What the panel knows about this household's pairing code.</summary>
public sealed record PairingDraft(string Code, DateTimeOffset IssuedAt, uint LifetimeS, bool Making = false)
{
    /// <summary>When the UI service stops calling the code active.</summary>
    public DateTimeOffset ExpiresAt => IssuedAt.AddSeconds(LifetimeS);

    /// <summary>Whether a code exists and its time has run out at the given moment.</summary>
    public bool ExpiredAt(DateTimeOffset now) => Code.Length > 0 && now >= ExpiresAt;

    /// <summary>Prints the draft without the code or when it was issued.</summary>
    private bool PrintMembers(StringBuilder builder)
    {
        // Code and IssuedAt stay out of ToString, also when a SignInDraft prints its AddDevice.
        builder.Append("LifetimeS = ").Append(LifetimeS).Append(", Making = ").Append(Making);
        return true;
    }
}
