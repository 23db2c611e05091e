/*
 * Immutable data for one first-step entry and the PanelPage its button opens.
 */
namespace TalbeRia.ControlPanel;

public sealed record FirstStepView(
    string Id,
    string Name,
    string Help,
    string Button,
    PanelPage Opens);
