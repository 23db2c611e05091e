namespace TalbeRia.ControlPanel;

/// <summary>
/// The restore-your-settings choice as the screen draws it: the lead, the notice
/// cards, one row per kind of protection, what continuing will turn on, and what
/// the buttons say. <see cref="SameAs"/> lets the screen repaint only when the
/// words change.
/// </summary>
public sealed record RestoreChoiceDisplay
{
    /// <summary>Built by <see cref="From"/>.</summary>
    public RestoreChoiceStage Stage { get; init; }

    // The move's controls show while summarising, confirming and moving.
    public bool ShowMove =>
        Stage is RestoreChoiceStage.Summary or RestoreChoiceStage.Confirm or RestoreChoiceStage.Moving;

    /// <summary>
    /// The confirmation step shows only in the Confirm stage, not while moving.
    /// </summary>
    public bool ShowConfirm => Stage == RestoreChoiceStage.Confirm;

    public bool Moving => Stage == RestoreChoiceStage.Moving;

    /// <summary>The path being finished. <c>null</c> unless the stage is Moving.</summary>
    public SignInResolution? MovingResolution { get; init; }

    public string Title => "Your account has settings from another PC";

    public string MovingText => "Moving your account to this PC…";

    /// <summary>Why the last move did not happen, or <c>null</c>.</summary>
    public RestoreChoiceNotice? Notice { get; init; }

    /// <summary>The lead above the summary.</summary>
    public string Lead { get; init; } = string.Empty;

    /// <summary>What is saved with the account, as rows.</summary>
    public IReadOnlyList<RestoreChoiceSection> Sections { get; init; } = [];

    /// <summary>What restoring brings back.</summary>
    public string RestoreScope { get; init; } = string.Empty;

    /// <summary>Set when the account can't move yet; the only button is then Cancel.</summary>
    public RestoreChoiceNotice? Frozen { get; init; }

    /// <summary>What continuing will turn on, one line per effect.</summary>
    public IReadOnlyList<string> EffectLines { get; init; } = [];

    public string EffectTitle => "Continuing moves your account to this PC";

    /// <summary>Restore first, Start fresh second, Cancel last.</summary>
    public IReadOnlyList<RestoreChoiceButton> Choices { get; init; } = [];

    /// <summary>The confirmation dialog's title. Empty unless confirming is needed.</summary>
    public string DialogTitle { get; init; } = string.Empty;

    /// <summary>The confirmation dialog's lines.</summary>
    public IReadOnlyList<string> DialogBody { get; init; } = [];

    /// <summary>The line the acknowledgement checkbox carries.</summary>
    public string DialogAck { get; init; } = string.Empty;

    /// <summary>The "I understand" checkbox, and through it Confirm's Enabled.</summary>
    public bool Ack { get; init; }

    /// <summary>
    /// Ack is copied from the state in every stage, but it enables Confirm only in the Confirm
    /// stage.
    /// </summary>
    public bool CanConfirm => ShowConfirm && Ack;

    /// <summary>
    /// Whether <paramref name="other"/> draws the same screen; the screen is drawn
    /// again only when this is false.
    /// </summary>
    public bool SameAs(RestoreChoiceDisplay other) =>
        other != null
        && Stage == other.Stage
        && MovingResolution == other.MovingResolution
        && Notice == other.Notice
        && Frozen == other.Frozen
        && Lead == other.Lead
        && RestoreScope == other.RestoreScope
        && DialogTitle == other.DialogTitle
        && DialogAck == other.DialogAck
        && Ack == other.Ack
        && DialogBody.SequenceEqual(other.DialogBody)
        && EffectLines.SequenceEqual(other.EffectLines)
        && Choices.SequenceEqual(other.Choices)
        && Sections.Count == other.Sections.Count
        && Sections.Zip(other.Sections).All(pair =>
            pair.First.Id == pair.Second.Id
            && pair.First.Heading == pair.Second.Heading
            && pair.First.Rows.SequenceEqual(pair.Second.Rows));

    /// <summary>Builds what the screen shows for <paramref name="state"/>.</summary>
    public static RestoreChoiceDisplay From(RestoreChoiceState state)
    {
        // Throws ArgumentNullException when state is null.
        ArgumentNullException.ThrowIfNull(state);

        // The notice is built for every stage. MovingResolution is kept only while moving, so a
        // resolution left in the state in another stage does not make SameAs report a change.
        var display = new RestoreChoiceDisplay
        {
            Stage = state.Stage,
            MovingResolution = state.Stage == RestoreChoiceStage.Moving ? state.Resolution : null,
            Ack = state.Ack,
            Notice = NoticeFor(state),
        };

        // With no check, or in a stage outside Summary, Confirm and Moving, only the stage, ack
        // and notice are set. The lead, rows and buttons then stay empty.
        if (state.Check is not { } check || !display.ShowMove)
        {
            return display;
        }

        var place = check.Place;

        // The frozen path offers only Cancel and never fills the effects, restore scope or dialog,
        // so NeedsConfirm is not asked. A missing Frozen detail falls back to
        // FrozenReason.Ulysses. On the other path, an empty mail effect is dropped from
        // EffectLines, so no blank line is drawn.
        return check.Kind == PlaceChoice.Frozen
            ? display with
            {
                Lead = "Nothing has changed. This is what is saved with your account.",
                Sections = [new("lm-summary", string.Empty, Rows(place))],
                Frozen = new(
                    "lm-frozen",
                    NoticeSeverity.Lock,
                    "Your account can’t move yet",
                    CustomerCopy.MoveFrozenBody(place.Frozen ?? new PlaceFrozen(FrozenReason.Ulysses))),
                Choices = [Cancel()],
            }
            : display with
            {
                Lead = CustomerCopy.MoveLead(place),
                Sections = [new("lm-summary", string.Empty, Rows(place))],
                RestoreScope = "Your saved shields and schedules come back on this PC.",
                EffectLines = new[]
                    {
                        "If these settings were saved on another PC, not this one, it stops being protected. Only its local safeguards keep running.",
                        CustomerCopy.MoveEffectMail(place),
                    }
                    .Where(line => line.Length > 0)
                    .ToList(),
                Choices =
                [
                    new(
                        "lm-restore",
                        "Restore these settings",
                        CustomerCopy.MoveRestoreHelp(place),
                        SignInResolution.Restore,
                        Accent: true),
                    new(
                        "lm-fresh",
                        "Start fresh",
                        CustomerCopy.MoveFreshHelp(place),
                        SignInResolution.StartFresh),
                    Cancel(),
                ],
                DialogTitle = NeedsConfirm(place) ? CustomerCopy.MoveDialogTitle(place) : string.Empty,
                DialogBody = NeedsConfirm(place) ? CustomerCopy.MoveDialogBody(place) : [],
                DialogAck = NeedsConfirm(place) ? CustomerCopy.MoveDialogAck(place) : string.Empty,
            };
    }

    /// <summary>Whether continuing needs a confirmation: it does when the account
    /// carries a partner or an armed youth profile.</summary>
    public static bool NeedsConfirm(PlaceSummary place)
    {
        ArgumentNullException.ThrowIfNull(place);

        // When this is false, the dialog title, body and acknowledgement stay empty.
        return place.Partner != null || place.YouthArmed;
    }

    /// <summary>The summary rows: the commitment, the partner when there is one, the
    /// youth profile, and the silence alert when it is set.</summary>
    public static IReadOnlyList<RestoreChoiceRow> Rows(PlaceSummary summary)
    {
        ArgumentNullException.ThrowIfNull(summary);

        // The rows always come in this order: Commitment, Partner, Youth profile, Silence alert.
        // Commitment and Youth profile are always present.
        var rows = new List<RestoreChoiceRow>
        {
            new("Commitment", CustomerCopy.Tier(summary.Tier), CustomerCopy.MoveTierNote(summary)),
        };

        if (summary.Partner is { } partner)
        {
            rows.Add(new("Partner", CustomerCopy.MovePartnerName(partner, true), CustomerCopy.MovePartnerNote(partner)));
        }

        rows.Add(summary.YouthArmed
            ? new RestoreChoiceRow("Youth profile", "On", CustomerCopy.MoveYouthNote(summary))
            : new RestoreChoiceRow("Youth profile", "None", string.Empty));

        // A null SilenceAlertDays adds no row at all.
        if (summary.SilenceAlertDays is { } days)
        {
            // A zero-day alert shows its value with no note.
            if (days == 0)
            {
                rows.Add(new RestoreChoiceRow("Silence alert", CustomerCopy.MoveSilenceValue(days), string.Empty));
            }
            else
            {
                rows.Add(new RestoreChoiceRow("Silence alert", CustomerCopy.MoveSilenceValue(days), CustomerCopy.MoveSilenceNote(summary)));
            }
        }

        return rows;
    }

    /// <summary>
    /// Both paths use the same id and words for Cancel, so the button stays equal across repaints.
    /// </summary>
    private static RestoreChoiceButton Cancel() =>
        new("lm-cancel", "Cancel", "Nothing changes and no one is emailed.");

    /// <summary>The failure card for the last move, or <c>null</c> when there is none.</summary>
    private static RestoreChoiceNotice? NoticeFor(RestoreChoiceState state) =>
        state.Error switch
        {
            RestoreChoiceError.NotMoved => new(
                "lm-error",
                NoticeSeverity.Error,
                "Your account was not moved",
                "This PC lost its connection before the change was made. Nothing was changed and no one was emailed. Choose again when you are back online."),

            RestoreChoiceError.Refused => new(
                "lm-error",
                NoticeSeverity.Error,
                "Your account was not moved",
                CustomerCopy.ReasonText(state.Refusal ?? Reason.BadPayload, status: null)
                    + " Nothing was changed and no one was emailed."),

            _ => null,
        };
}
