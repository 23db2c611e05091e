/*
 * Pairs a label with a value, plus an optional note and two flags that default to false.
 */
namespace TalbeRia.ControlPanel
{
    public sealed record ReportRow(
        string Label,
        string Value,
        string Note = "",
        bool Mono = false,
        bool Preview = false);
}
