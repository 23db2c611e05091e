namespace TalbeRia.ControlPanel;

/// <summary>The in-process decoded frame: protocol revision, id and typed body.</summary>
public sealed record Envelope(uint V, ulong Id, ProtocolBody Body);
