namespace TalbeRia.ControlPanel;

public sealed partial class PanelModel
{
}
