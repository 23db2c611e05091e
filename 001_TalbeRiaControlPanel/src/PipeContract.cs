namespace TalbeRia.ControlPanel;

/// The fixed facts of the pipe between the panel and the service: its name,
/// the access a client asks for, and how long a reply may take.
public static class PipeContract
{
    /// <summary>
    /// The "." server part names the local machine.
    /// </summary>
    public const string Name = @"\\.\pipe\TalbeRia.Service";

    public const uint ClientAccess = 0x12008Bu;

    public const string LocalSystemSid = "S-1-5-18";
    /// <summary>
    /// Sign-in, rename, remove and sign-out intents use the 120-second account timeout. All other
    /// intents use the 5-second default.
    /// </summary>
    public static TimeSpan ReplyTimeout(Intent intent) => intent is Intent.SignInCode or
        Intent.SignInResolve or Intent.RenameDevice or Intent.RemoveDevice or Intent.SignOut
        ? AccountIoTimeout
        : IoTimeout;

    /// A submitted report may take longer than other requests; account calls
    /// get the account timeouts.
    public static TimeSpan ReplyTimeout(ProtocolBody body)
        => body switch
        {
            ProtocolBody.SubmitReport => ReportIoTimeout,
            ProtocolBody.SignInStart or ProtocolBody.SignInPair => AccountIoTimeout,
            ProtocolBody.GetAccount or ProtocolBody.CreatePairingCode => AccountReadTimeout,
            ProtocolBody.IntentBody intent => ReplyTimeout(intent.Intent),
            _ => IoTimeout
        };

    /// <summary>
    /// Applies to opening the pipe. Reply waits use the timeouts below.
    /// </summary>
    public static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(2);
    public static readonly TimeSpan IoTimeout = TimeSpan.FromSeconds(5);

    // Service-serialized work (account calls) holds the service's HTTP
    // client while the pipe waits behind it, so the panel allows it longer.
    public static readonly TimeSpan AccountIoTimeout = TimeSpan.FromSeconds(120);

    /// <summary>
    /// Account reads and pairing-code creation get 10 seconds instead of the full account timeout.
    /// </summary>
    public static readonly TimeSpan AccountReadTimeout = TimeSpan.FromSeconds(10);
    public static readonly TimeSpan ReportIoTimeout = TimeSpan.FromSeconds(45);

    /// <summary>
    /// An exact ordinal match, so any other spelling of the SID is not treated as LocalSystem.
    /// </summary>
    public static bool IsLocalSystem(string sid) =>
        string.Equals(sid, LocalSystemSid, StringComparison.Ordinal);
}
