/*
 * Immutable value pairing a Channel with its Name, its What text and a Current flag.
 */
namespace TalbeRia.ControlPanel;


/// <summary>
/// Being a record, two choices with equal fields compare equal.
/// </summary>
public sealed record ChannelChoice(Channel Channel, string Name, string What, bool Current);
