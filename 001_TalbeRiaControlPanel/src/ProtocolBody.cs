/*
 * Models the protocol's message bodies as records nested in one abstract base; requests that carry
 * no data are shared single instances.
 */
namespace TalbeRia.ControlPanel;

public abstract partial record ProtocolBody
{
    /// <summary>
    /// Private, so only records nested in ProtocolBody can derive from it.
    /// </summary>
    private ProtocolBody() { }

    public sealed record Hello(ClientRole Client, uint Version) : ProtocolBody;
    /// <summary>
    /// The constructor is private, so callers use Instance, the one shared value; GetPolicy and
    /// GetSession follow the same pattern.
    /// </summary>
    public sealed record GetStatus : ProtocolBody { private GetStatus() { } public static GetStatus Instance { get; } = new(); }
    public sealed record GetPolicy : ProtocolBody { private GetPolicy() { } public static GetPolicy Instance { get; } = new(); }
    public sealed record GetSession : ProtocolBody { private GetSession() { } public static GetSession Instance { get; } = new(); }
    // AI 利用量報告。トークン数と概算コストのみ。プロンプト・応答本文は含まない。
    public sealed record UsageCall(
        string Provider,
        ulong InputTokens,
        ulong EstimatedCostMicroUsd,
        ulong Ts);

    /// <summary>
    /// UsageCall does not derive from ProtocolBody, so usage entries travel only inside this
    /// report.
    /// </summary>
    public sealed record UsageReport(IReadOnlyList<UsageCall> Calls) : ProtocolBody;
    /// <summary>
    /// Plain data held by SessionBody, not a message body of its own.
    /// </summary>
    public sealed record SessionProvider(string Kind, string BaseUrl, string Fallback);
    public sealed record SessionBody(
        string Ticket,
        string Jwt,
        ulong ExpiresAt,
        SessionProvider Provider) : ProtocolBody;

    // daemon→client の通知。
    public sealed partial record AgentEvent(EventKind Kind, Counts Counts) : ProtocolBody;
}
