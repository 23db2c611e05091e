/*
 * Carries a save outcome as one SaveResultKind, compared by value.
 */
namespace TalbeRia.ControlPanel;

public readonly record struct SaveResult(SaveResultKind Kind);
