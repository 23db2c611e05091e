namespace TalbeRia.ControlPanel;

/// <summary>
/// What the panel wants the customer to confirm, carried up so the shell can
/// raise the one shared dialog.
/// </summary>
public sealed record ConfirmRequest
{
    /// <param name="title">Dialog title.</param>
    /// <param name="body">Dialog body copy.</param>
    /// <param name="primaryText">Primary action text.</param>
    /// <param name="kind">Dialog treatment (danger uses the red pair).</param>
    /// <param name="detail">Optional line under the body copy; blank becomes null.</param>
    /// <param name="cancelText">Override for the cancel label; defaults to "Cancel".</param>
    /// <param name="dialogId">Automation ID of the dialog root. Defaults to "dlg-confirm".</param>
    public ConfirmRequest(
        string title,
        string body,
        string primaryText,
        ConfirmKind kind = ConfirmKind.Important,
        string? detail = null,
        string? cancelText = null,
        string? dialogId = null)
    {
        // Null throws ArgumentNullException and blank or whitespace-only text throws
        // ArgumentException, both naming the parameter. Text that passes is kept exactly as given,
        // untrimmed.
        Title = Required(title, nameof(title));
        Body = Required(body, nameof(body));
        PrimaryText = Required(primaryText, nameof(primaryText));
        Kind = kind;
        // Whitespace-only detail counts as absent, so the dialog gets no empty line under the
        // body.
        Detail = string.IsNullOrWhiteSpace(detail) ? null : detail;
        CancelText = string.IsNullOrWhiteSpace(cancelText) ? "Cancel" : cancelText;
        // Blank IDs are stored as null rather than the default, so DialogId stays null and only
        // AutomationId falls back to "dlg-confirm".
        DialogId = string.IsNullOrWhiteSpace(dialogId) ? null : dialogId;
    }

    public string Title { get; }

    public string Body { get; }

    public string PrimaryText { get; }

    public ConfirmKind Kind { get; }

    public string? Detail { get; }

    /// <summary>
    /// Only an object initializer sets this; neither factory does, so it starts false.
    /// </summary>
    public bool DetailIsGold { get; init; }

    public string CancelText { get; }

    public string? DialogId { get; }

    public string AutomationId => DialogId ?? "dlg-confirm";

    /// <summary>True when the primary action is destructive (red).</summary>
    public bool IsDanger => Kind == ConfirmKind.Danger;

    /// <summary>Every confirm dialog focuses Cancel first. Fixed, not configurable.</summary>
    public bool FocusStartsOnCancel => true;

    /// <summary>A danger dialog. The Danger() factory pins Kind.</summary>
    public static ConfirmRequest Danger(
        string title,
        string body,
        string verb,
        string? detail = null,
        string? cancelText = null,
        string? dialogId = null) =>
        new(title, body, verb, ConfirmKind.Danger, detail, cancelText, dialogId);

    /// <summary>True for the gold-tone unlock variant.</summary>
    public bool IsUnlock => Kind == ConfirmKind.Unlock;

    /// <summary>
    /// An Important dialog, the same kind the constructor uses when none is passed.
    /// </summary>
    public static ConfirmRequest Important(
        string title,
        string body,
        string verb,
        string? detail = null,
        string? cancelText = null,
        string? dialogId = null) =>
        new(title, body, verb, ConfirmKind.Important, detail, cancelText, dialogId);

    private static string Required(string? value, string name)
    {
        ArgumentNullException.ThrowIfNull(value, name);
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("A confirm dialog needs text here.", name);
        }

        return value;
    }
}
