/*
 * Immutable record holding three unsigned counters, compared by value.
 */
namespace TalbeRia.ControlPanel;

/// <summary>
/// Unsigned fields rule out negative counts.
/// </summary>
public sealed record Counts(uint Closed, uint Tamper, uint Scans);
