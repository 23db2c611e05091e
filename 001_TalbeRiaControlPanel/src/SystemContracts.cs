/*
 * Immutable records describe a restore-choice screen: headed sections of label-value rows, buttons
 * that may carry a sign-in resolution, and notices tagged with a severity.
 */
namespace TalbeRia.ControlPanel;

public sealed record RestoreChoiceRow(string Label, string Value, string Note = "");

public sealed record RestoreChoiceSection(
    string Id,
    string Heading,
    IReadOnlyList<RestoreChoiceRow> Rows);

/// <summary>
/// When omitted, Resolution defaults to null and Accent to false.
/// </summary>
public sealed record RestoreChoiceButton(
    string Id,
    string Label,
    string Help,
    SignInResolution? Resolution = null,
    bool Accent = false);

public sealed record RestoreChoiceNotice(
    string Id,
    NoticeSeverity Severity,
    string Title,
    string Body);
