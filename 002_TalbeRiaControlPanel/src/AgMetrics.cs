namespace TalbeRia.ControlPanel;

/// <summary>The spacing steps of code-built layouts, so they keep to the same 4 DIP grid as the markup.</summary>
internal static class AgMetrics
{
    public const double Gap4 = 4;
    public const double Gap8 = 8;
    public const double Gap16 = 16;
}
