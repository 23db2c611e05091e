using System.Globalization;

namespace TalbeRia.ControlPanel;

/// <summary>
///     The report in progress: which picture is visible and who may change that,
///     the words typed, whether to send the screenshot, and the answer to
///     whatever was asked.
/// </summary>
public sealed class ReportModel
{
    public const int CommentLimit = 1000;

    readonly IServiceClient _client;
    readonly ReportHistory _history;
    readonly Func<DateTimeOffset> _clock;
    readonly Func<ServiceStatus?> _status;
    bool _cancelled;
    bool _includeImage;
    bool _didNotClose;
    DateTimeOffset _imageUntil;
    bool _forcePassword;
    bool _sentWithImage;
    public const int PreviewRevealSeconds = 5;
    PreviewPicture? _blurredPicture;
    PreviewPicture? _clearAtOnce;
    PreviewPicture? _clearPicture;
    bool _previewCanReveal;
    RevealBlocked? _revealBlocked;
    bool _previewAsked;
    bool _previewLoading;
    DateTimeOffset _revealUntil;
    string _comment = string.Empty;

    /// <summary>What went wrong, in words for the customer; empty when nothing did.</summary>
    public string Error { get; private set; } = string.Empty;

    /// <summary>The number, once sent.</summary>
    public string Code { get; private set; } = string.Empty;
    /// <summary>Why the picture was not shown, once it has been looked for and was not.</summary>
    public string PreviewError { get; private set; } = string.Empty;

    public ReportModel(
        string holdId,
        IServiceClient client,
        ReportHistory history,
        Func<DateTimeOffset> clock,
        Func<ServiceStatus?>? status = null)
    {
        HoldId = holdId ?? throw new ArgumentNullException(nameof(holdId));
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _history = history ?? throw new ArgumentNullException(nameof(history));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        // With no status source, Suggestion is built with a null status.
        _status = status ?? (() => null);
    }

    public event EventHandler? Changed;

    public string HoldId { get; }
    public ReportPhase Phase { get; private set; }
    public ProtocolBody.FeedbackHoldView? Hold { get; private set; }

    /// <summary>Which shield closed it, read out of what the service said — strings
    /// a new service may send, not a fixed set.</summary>
    public ReportShield Shield => ReportShields.Parse(Hold?.Shield);

    /// <summary>The service's own account of which indicator tripped, when it sent one.
    /// <c>null</c> when it is absent or blank.</summary>
    public string? CloseReason
    {
        get
        {
            var reason = Hold?.Reason;
            // Whitespace-only counts as no reason. The text is returned trimmed.
            return reason is { } text && text.Trim().Length > 0 ? text.Trim() : null;
        }
    }

    /// <summary>Whether this window is still waiting for the account of the close: a close is
    /// on screen and the service has not given a reason for it.</summary>
    public bool WaitingForReason => Phase == ReportPhase.Ready && Hold is not null && CloseReason is null;

    /// <summary>
    /// Asks the service again for a hold this window is still showing without a reason, and keeps
    /// the account it gives back. Returns whether it is worth asking again later.
    /// </summary>
    public async Task<bool> RefreshReasonAsync(CancellationToken cancellationToken)
    {
        if (!WaitingForReason)
        {
            return false;
        }
        var body =
            await _client.ExchangeAsync(new ProtocolBody.GetFeedbackHold(HoldId), cancellationToken).ConfigureAwait(true);
        // Checked again after the await, because the window may have sent, failed or reloaded
        // while the request was out. A late answer must not overwrite that.
        if (!WaitingForReason)
        {
            return false;
        }
        if (body is ProtocolBody.FeedbackHoldView refreshed)
        {
            if (refreshed.Reason is { } given && given.Trim().Length > 0)
            {
                // Hold is non-null here because WaitingForReason required it. Only Reason is taken
                // from the new answer, untrimmed, and CloseReason trims it when read.
                Hold = Hold! with { Reason = refreshed.Reason };
                Raise();
                return false;
            }
            return true;
        }
        // A service that did not answer may answer later; anything else will not change.
        return body is null;
    }

    /// <summary>Whether the close was this computer's own block list.</summary>
    public bool IsLocal => Hold is not null && (Shield is ReportShield.Unknown or ReportShield.Local);

    /// <summary>Whether sending asks for the master password — always for the youth profile,
    /// and after the service has asked for one.</summary>
    public bool NeedsPassword => Hold is { } hold && hold.Youth || _forcePassword;

    /// <summary>The words typed, cut at <see cref="CommentLimit" />.</summary>
    public string Comment
    {
        get => _comment;
        set
        {
            var text = value ?? string.Empty;
            // The limit counts UTF-16 chars: 1200 typed keeps the first 1000. Null is read as
            // empty.
            text = text.Length > CommentLimit ? text.Substring(0, CommentLimit) : text;
            // Only a real change raises Changed, so setting the same text again redraws nothing.
            if (text != _comment)
            {
                _comment = text;
                Raise();
            }
        }
    }

    public string CommentCount => CustomerCopy.ReportCommentCount(_comment.Length);

    public bool DidNotClose
    {
        get => _didNotClose;
        set
        {
            if (value != _didNotClose)
            {
                _didNotClose = value;
                Raise();
            }
        }
    }

    /// <summary>Whether to send the screenshot. Only while one is available; turning it off
    /// drops any preview.</summary>
    public bool IncludeImage
    {
        get => _includeImage;
        set
        {
            // Asking for the screenshot when none is held leaves this false, and no change is
            // raised.
            var include = value && ImageAvailable;
            if (include != _includeImage)
            {
                _includeImage = include;
                if (!include)
                {
                    DropPreview();
                }
                Raise();
            }
        }
    }

    public bool ImageAvailable => Hold is { } hold && hold.ImageAvailable && ImageSecondsLeft > 0;

    /// <summary>Seconds until the screenshot is no longer held; zero when there is none.</summary>
    public int ImageSecondsLeft
    {
        get
        {
            if (Hold is not { ImageAvailable: true })
            {
                return 0;
            }
            var left = (_imageUntil - _clock()).TotalSeconds;
            // Rounded up, so 0.2 seconds left shows as 1, and ImageAvailable stays true until the
            // time has fully passed.
            return left <= 0 ? 0 : (int)Math.Ceiling(left);
        }
    }

    public bool SentWithImage => _sentWithImage;

    public bool CanEdit => Phase == ReportPhase.Ready;

    /// <summary>What is said about the screenshot beside the choice to send it.</summary>
    public string ShotStatus
    {
        get
        {
            if (IsLocal)
            {
                return "No screenshot: Local Guard did not look at the screen.";
            }
            if (ImageAvailable)
            {
                return CustomerCopy.ReportShotLeft(ImageSecondsLeft);
            }
            return ImageWasHeld ? "The screenshot is no longer available" : "No screenshot is available for this close";
        }
    }

    public bool ImageWasHeld => Hold is { } hold && hold.ImageAvailable;

    public string SendText
    {
        get
        {
            if (Phase == ReportPhase.Sending)
            {
                return "Sending…";
            }
            return Error.Length > 0 ? "Try again" : "Send report";
        }
    }

    public ReportSuggestion? Suggestion => Hold is not null ? ReportSuggestion.For(Hold, _status()) : null;

    public string SentLine => CustomerCopy.ReportSentLine(Code);

    public IReadOnlyList<ReportHistoryEntry> History => _history.Load();

    /// <summary>The heading: what was closed, and by which shield.</summary>
    public string CloseTitle
    {
        get
        {
            // A non-empty browser name means a tab was closed, not a window.
            var closed = Hold?.Browser is { Length: > 0 } ? "Tab closed" : "Window closed";
            return IsLocal
                ? closed + " by " + ReportShields.Name(Shield)
                : closed + " by the " + ReportShields.Name(Shield);
        }
    }

    /// <summary>The sensitivity the close was judged at, as text; <c>null</c> until the hold
    /// has arrived and for a local close.</summary>
    public string? SensitivityText
        => Hold is not null && !IsLocal ? SensitivityValue(Hold) : null;

    /// <summary>Which thing the sensitivity belongs to — the profile's own, or the youth
    /// profile's fixed one.</summary>
    public string SensitivityLabel => Shield == ReportShield.Youth ? "Profile's sensitivity" : "Your sensitivity";

    /// <summary>The figures that identify the close. Ordered, and empty until the hold
    /// has arrived.</summary>
    public IReadOnlyList<(string Name, string Value)> Facts()
    {
        if (Hold is null)
        {
            return Array.Empty<(string, string)>();
        }
        var facts = new List<(string, string)>
        {
            ("Closed by", ReportShields.Name(Shield)),
        };
        if (IsLocal)
        {
            // A list, not a line — there is nothing to report about how close it came.
            facts.Add(("Why", "The address is on a block list on this computer"));
            return facts;
        }
        if (Score is { } score)
        {
            facts.Add(("Page score", score.ToString(CultureInfo.InvariantCulture)));
        }
        if (Line is { } line)
        {
            facts.Add(("Line used", line.ToString(CultureInfo.InvariantCulture)));
        }
        if (SensitivityText is { } sensitivity)
        {
            facts.Add((SensitivityLabel, sensitivity));
        }
        return facts;
    }

    /// <summary>The page's score, whole percent, if a model had given one.</summary>
    public int? Score => Hold?.ScorePct is { } pct ? ReportSuggestion.ShownScore(pct) : null;

    /// <summary>The line actually used, whole percent, if this close ever had one. Clamped
    /// to 0–100 and rounded.</summary>
    public int? Line => Hold?.LinePct is { } pct
        ? (int)Math.Round(Math.Clamp(pct, 0, 100), MidpointRounding.AwayFromZero)
        : null;

    /// <summary>The caption over the meter's tick — a different sentence per shield.
    /// Empty when there is no line to drop the tick on.</summary>
    public string MeterLineCaption => Line is { } pct
        ? Shield switch
        {
            ReportShield.Pornography => CustomerCopy.ReportMeterLineFixed(pct),
            ReportShield.Youth => CustomerCopy.ReportMeterLineYouth(pct),
            _ => CustomerCopy.ReportMeterLine(pct),
        }
        : string.Empty;

    /// <summary>Where the suggestion's pass mark sits on the meter, and what to call it. Only
    /// when there is a number to put there.</summary>
    public (int At, string Name)? MeterPass => Suggestion switch
    {
        { Kind: SuggestionKind.Propose, Proposed: { } proposed } => (proposed, CustomerCopy.ReportMeterPass(proposed)),
        { Kind: SuggestionKind.NoneAllowed } => (80, CustomerCopy.ReportMeterMost(80)),
        _ => null,
    };

    /// <summary>Fetches the hold. A window that opens after the close may find it gone,
    /// and that is said plainly.</summary>
    public async Task LoadAsync(CancellationToken cancellationToken)
    {
        var body =
            await _client.ExchangeAsync(new ProtocolBody.GetFeedbackHold(HoldId), cancellationToken)
                .ConfigureAwait(true);
        switch (body)
        {
            case ProtocolBody.FeedbackHoldView view:
                Hold = view;
                // The expiry is fixed on this computer's clock when the hold arrives. For example,
                // 30 seconds left at 10:00:00 runs out at 10:00:30.
                _imageUntil = _clock().AddSeconds(view.ImageSecondsLeft);
                // Seeded by what the child chose when this was reported.
                _didNotClose = view.Problem;
                // Every load starts with the screenshot not included. DidNotClose is set directly,
                // so there is a single Raise at the end.
                _includeImage = false;
                Phase = ReportPhase.Ready;
                break;

            case ProtocolBody.ErrorBody { Reason: Reason.FeedbackHoldGone }:
                Phase = ReportPhase.Gone;
                break;

            case null:
                Phase = ReportPhase.ServiceDown;
                break;

            default:
                Phase = ReportPhase.Failed;
                Error = "TalbeRia could not send this report. Nothing was sent.";
                break;
        }
        Raise();
    }

    /// <summary>Once a second. Keeps the clocks on screen running, withdraws a screenshot
    /// that is no longer held, and takes the picture's preview down when its time is up.</summary>
    public void Tick()
    {
        // Ticks before the hold arrives, and after sending or failure, do nothing.
        if (Phase is not (ReportPhase.Ready or ReportPhase.Sending))
        {
            return;
        }
        if (_includeImage && !ImageAvailable)
        {
            _includeImage = false;
        }
        TickPreview();
        // Raised on every tick so the countdowns on screen move even when nothing else changed.
        Raise();
    }

    /// <summary>
    /// Sends it. A refused password asks again, and says so.
    /// </summary>
    public async Task<ReportOutcome> SendAsync(IReportPasswordPrompt prompt, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        if (Phase != ReportPhase.Ready || Hold is null)
        {
            return ReportOutcome.NotSent;
        }

        var refused = false;
        Error = string.Empty;
        // The clear picture is taken off the screen before the report goes.
        HidePreview();
        while (true)
        {
            // This is worked out again on every pass, because the screenshot can run out while the
            // password prompt is open. The request then goes without it.
            var withImage = _includeImage && ImageAvailable;
            string? password = null;
            if (NeedsPassword)
            {
                password = await prompt.AskAsync(withImage, refused, cancellationToken).ConfigureAwait(true);
                if (password is null)
                {
                    return ReportOutcome.Abandoned;
                }
            }

            // Tells the service whether this window had the reason on screen when the child sent.
            var clientConfirmed = CloseReason is not null;
            // Sending is set before the await, so CanEdit turns false and a second SendAsync
            // returns NotSent until this one settles.
            Phase = ReportPhase.Sending;
            Raise();
            var body =
                await _client.ExchangeAsync(
                        new ProtocolBody.SubmitReport(
                            HoldId,
                            _comment.Trim(),
                            withImage,
                            _didNotClose,
                            password,
                            clientConfirmed),
                        cancellationToken)
                    .ConfigureAwait(true);
            // Drops this method's reference to the password before the answer is handled.
            password = null;

            // A refused password goes back to Ready and asks again with refused set, so the prompt
            // can say so. _forcePassword keeps NeedsPassword true even for a hold that is not
            // youth.
            if (body is ProtocolBody.ErrorBody { Reason: Reason.MasterPasswordWrong })
            {
                Phase = ReportPhase.Ready;
                refused = true;
                _forcePassword = true;
                Raise();
                continue;
            }
            return Finish(body, withImage);
        }
    }

    /// <summary>Closing the window. Tells the service the report was dropped, unless it
    /// was already sent or is gone.</summary>
    public async Task CancelAsync(CancellationToken cancellationToken)
    {
        DropPreview();
        // _cancelled lets CancelReport go at most once. The preview is dropped above whether or
        // not the service is told. A Failed load still sends the cancel.
        if (_cancelled || Phase is ReportPhase.Sent or ReportPhase.Gone or ReportPhase.ServiceDown)
        {
            return;
        }
        _cancelled = true;
        // Nothing follows the await, so the continuation does not need to return to the caller's
        // context.
        await _client.ExchangeAsync(new ProtocolBody.CancelReport(HoldId), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>What would be sent, row by row.</summary>
    public IReadOnlyList<ReportRow> SendRows()
    {
        var hold = Hold;
        if (hold is null)
        {
            return Array.Empty<ReportRow>();
        }
        var rows = new List<ReportRow>();
        if (hold.Title.Length > 0)
        {
            rows.Add(new ReportRow("Window title", hold.Title, "", false, false));
        }
        if (!string.IsNullOrEmpty(hold.Url))
        {
            rows.Add(new ReportRow(
                "Address",
                hold.Url,
                "Sign-in codes and tracking tags were removed.",
                true,
                false));
        }
        if (hold.Browser.Length > 0)
        {
            rows.Add(new ReportRow("Browser", hold.Browser, "", false, false));
        }
        rows.Add(new ReportRow("Shield", ReportShields.Name(Shield), "", false, false));
        if (Score is { } score)
        {
            rows.Add(new ReportRow(
                "Page score",
                score.ToString(CultureInfo.InvariantCulture),
                "",
                false,
                false));
        }
        if (Line is { } line)
        {
            rows.Add(new ReportRow(
                "Line used",
                line.ToString(CultureInfo.InvariantCulture),
                "",
                false,
                false));
        }
        // Not for a local list: there is no number to report.
        if (!IsLocal)
        {
            rows.Add(new ReportRow("Your sensitivity", SensitivityValue(hold), "", false, false));
            // Says which engine answered.
            rows.Add(new ReportRow(
                "Decision Engine",
                hold.Engine == "backup" ? "Decision Engine · backup" : "Decision Engine · primary",
                "",
                false,
                false));
            if (hold.QuestionSetId.Length > 0)
            {
                rows.Add(new ReportRow("Question set", hold.QuestionSetId, "", true, false));
            }
        }
        if (CloseReason is { } reason)
        {
            rows.Add(new ReportRow("Why it closed", reason, "", false, false));
        }
        rows.Add(new ReportRow("App version", hold.AppVersion, "", true, false));
        rows.Add(new ReportRow("It didn't close", _didNotClose ? "Yes" : "No", "", false, false));
        rows.Add(new ReportRow("Your comment", _comment.Trim().Length == 0 ? "None" : "As written above", "", false, false));
        // This is the same test SendAsync makes, so the row matches what a send at this moment
        // would carry.
        var bytes = _includeImage && ImageAvailable;
        rows.Add(new ReportRow(
            "Screenshot",
            bytes ? "Included" : "Not included",
            bytes ? string.Empty : "No screenshot will be sent.",
            false,
            PreviewShown));
        return rows;
    }

    static string SensitivityValue(ProtocolBody.FeedbackHoldView hold)
    {
        if (ReportShields.Parse(hold.Shield) != ReportShield.Pornography && hold.SensitivityMilli is { } milli)
        {
            // Milli values are capped at 65535 before the ushort cast, so 70000 becomes 65535
            // rather than wrapping. The pornography shield always reads "Not adjustable".
            return Sensitivity.ValueText(Sensitivity.FromMilli((ushort)Math.Min(milli, 65535u)));
        }
        return "Not adjustable";
    }

    ReportOutcome Finish(ProtocolBody? answer, bool withImage)
    {
        switch (answer)
        {
            case ProtocolBody.ReportSent sent:
                DropPreview();
                Code = sent.Code;
                _sentWithImage = withImage;
                Phase = ReportPhase.Sent;
                // History is written only for a report the service accepted, stamped with this
                // computer's clock.
                _history.Add(sent.Code, Shield, _clock());
                Raise();
                return ReportOutcome.Sent;

            case ProtocolBody.ErrorBody { Reason: Reason.FeedbackHoldGone }:
                DropPreview();
                Phase = ReportPhase.Gone;
                Raise();
                return ReportOutcome.Gone;

            case ProtocolBody.ErrorBody { Reason: Reason.MasterPasswordRequired }:
                // After the service asks for a password, every later send in this window asks for
                // one. NotSent puts the phase back to Ready.
                _forcePassword = true;
                return NotSent(CustomerCopy.ReasonText(Reason.MasterPasswordRequired));

            case ProtocolBody.ErrorBody
            {
                // The matched reason is captured, so each of these four gets its own text.
                Reason: { } reason and (Reason.TooManyAttempts or Reason.ReportRateLimited
                    or Reason.QuestionSetChanged or Reason.ReportSendFailed)
            }:
                return NotSent(CustomerCopy.ReasonText(reason));

            case null:
                return NotSent(
                    "TalbeRia is not running, so this report cannot be read or sent. Nothing was sent.");

            default:
                return NotSent("TalbeRia could not send this report. Nothing was sent.");
        }
    }

    ReportOutcome NotSent(string message)
    {
        Error = message;
        Phase = ReportPhase.Ready;
        Raise();
        return ReportOutcome.NotSent;
    }

    void Raise()
    {
        Changed?.Invoke(this, EventArgs.Empty);
    }

    // -- The report's picture ------------------------------------------------
    //
    // Two pictures can come back. What comes back first is the blurred one; the
    // plain screenshot behind it is fetched only on request and taken down five
    // seconds later. A plain picture that comes back to the first request and may
    // not be revealed is shown as it is, without the wait.

    /// <summary>Whether a picture is on screen right now, and Hide applies.</summary>
    public bool PreviewShown => _includeImage && ImageAvailable && (_blurredPicture is not null || _clearAtOnce is not null);

    /// <summary>Whether the picture behind the blur is on screen.</summary>
    public bool PreviewRevealed => PreviewShown && _clearPicture is not null;

    /// <summary>Whether a clear picture is on screen in any form — the one revealed behind the
    /// blur, or one that came back without a blur.</summary>
    public bool PreviewClearOnScreen => PreviewShown && (_clearAtOnce is not null || _clearPicture is not null);

    /// <summary>The picture as drawn — the clear one while it is on screen, otherwise the blurred one, and none at all when nothing is shown.</summary>
    public PreviewPicture? PreviewPixels => PreviewShown ? _clearPicture ?? _clearAtOnce ?? _blurredPicture : null;

    /// <summary>Whether they may reveal it — the blurred one has arrived and was not refused.</summary>
    public bool PreviewCanReveal =>
        PreviewShown && _previewCanReveal && _clearPicture is null && _clearAtOnce is null;

    /// <summary>Why they cannot reveal it, when they cannot and the service said why. Empty when
    /// a password would settle it — that is what <see cref="PreviewNeedsPassword" /> is for —
    /// and when there is no blurred picture at all.</summary>
    public RevealBlocked? PreviewRevealBlocked => PreviewShown && _blurredPicture is not null
        && !_previewCanReveal && _clearPicture is null && _clearAtOnce is null ? _revealBlocked : null;

    /// <summary>Whether a password would let them — they may, the service just asks for one.</summary>
    public bool PreviewNeedsPassword => PreviewShown && _blurredPicture is not null && !_previewCanReveal
        && _revealBlocked is null && _clearPicture is null && _clearAtOnce is null;

    /// <summary>The name of the picture on screen — blurred unless
    /// <see cref="PreviewClearOnScreen" />.</summary>
    public string PreviewName => PreviewClearOnScreen ? "Screenshot preview" : "Screenshot preview, blurred";

    /// <summary>Seconds until the clear picture comes down; zero when it is not on screen.</summary>
    public int PreviewSecondsLeft
    {
        get
        {
            // Only a revealed picture counts down. A picture shown clear at once has no timer.
            if (_clearPicture is null)
            {
                return 0;
            }
            var left = (_revealUntil - _clock()).TotalSeconds;
            return left <= 0 ? 0 : (int)Math.Ceiling(left);
        }
    }

    /// <summary>What the preview box says — what it is, and what happens to it.</summary>
    public string PreviewNote
    {
        get
        {
            if (PreviewShown)
            {
                if (!PreviewRevealed)
                {
                    if (PreviewError.Length > 0)
                    {
                        return PreviewError;
                    }
                    if (_clearAtOnce is not null)
                    {
                        return "It is held in memory only, and dropped when you leave.";
                    }
                    return PreviewRevealBlocked is { } blocked ? CustomerCopy.ReportPreviewBlocked(blocked)
                        : PreviewNeedsPassword
                            ? "Set a master password to see the screenshot before you send it."
                            : "It is blurred so the page can't be made out. It is held in memory only, and dropped when you leave.";
                }
                return CustomerCopy.ReportPreviewShown(PreviewSecondsLeft);
            }
            return string.Empty;
        }
    }

    /// <summary>Asks once for the picture to show and keeps it when it checks out: a blurred one,
    /// with whether it may be revealed, or a plain one that may not be revealed.</summary>
    public async Task LoadPreviewAsync(CancellationToken cancellationToken)
    {
        // _previewLoading stops two overlapping requests, and _previewAsked limits this to one
        // answer per DropPreview cycle.
        if (!_includeImage || !ImageAvailable || _previewAsked || _previewLoading || Phase != ReportPhase.Ready)
        {
            return;
        }
        _previewLoading = true;
        try
        {
            var body =
                await _client.ExchangeAsync(new ProtocolBody.GetReportPreview(HoldId, false), cancellationToken)
                    .ConfigureAwait(true);
            // This is set even when the answer is unusable, so a bad answer is not asked for
            // again. Only DropPreview resets it, after the screenshot is turned off and back on.
            _previewAsked = true;
            // If the screenshot was turned off or the report moved on while waiting, the answer is
            // not kept.
            if (!_includeImage || Phase != ReportPhase.Ready)
            {
                return;
            }

            if (body is ProtocolBody.ReportPreview answer && ToPicture(answer) is { } preview)
            {
                if (answer.Blurred)
                {
                    _blurredPicture = preview;
                    _clearAtOnce = null;
                    _previewCanReveal = answer.CanReveal;
                    // A blocked reason is kept only when a reveal is refused.
                    _revealBlocked = answer.CanReveal ? null : answer.RevealBlocked;
                    Raise();
                    return;
                }
                if (!answer.CanReveal)
                {
                    _clearAtOnce = preview;
                    _blurredPicture = null;
                    _previewCanReveal = false;
                    _revealBlocked = null;
                    Raise();
                    return;
                }
                // A plain picture that could be revealed is never shown on the first request,
                // because the blurred one must come first. Its bytes are cleared here and nothing
                // is kept, so the box stays empty.
                Array.Clear(preview.Jpeg);
            }
        }
        finally
        {
            _previewLoading = false;
        }
    }

    /// <summary>What happens when their settings forbid revealing it — asks for the blurred one
    /// again to learn why.</summary>
    async Task<ReportPreviewOutcome> PreviewLockedAsync(CancellationToken cancellationToken)
    {
        // These are reset before asking, so a re-ask that fails or comes back unblurred leaves the
        // reveal off.
        _previewCanReveal = false;
        _revealBlocked = null;
        if (await _client.ExchangeAsync(new ProtocolBody.GetReportPreview(HoldId, false), cancellationToken).ConfigureAwait(true) is
            ProtocolBody.ReportPreview refresh && refresh.Blurred)
        {
            _previewCanReveal = refresh.CanReveal;
            _revealBlocked = refresh.CanReveal ? null : refresh.RevealBlocked;
        }
        // With no blocked reason, the error is empty when a reveal is allowed again and the locked
        // text otherwise. When a reason came back, PreviewNote shows it through
        // PreviewRevealBlocked.
        if (_revealBlocked is null)
        {
            return NotShown(_previewCanReveal ? string.Empty : CustomerCopy.ReasonText(Reason.PreviewLocked));
        }
        Raise();
        return ReportPreviewOutcome.NotShown;
    }

    /// <summary>Fetches the plain picture behind the blur, with the password the child gives.
    /// Asks again when the password is refused, and says so when the hold has gone.</summary>
    public async Task<ReportPreviewOutcome> RevealAsync(
        IReportPreviewPasswordPrompt prompt,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        if (!PreviewCanReveal || Phase != ReportPhase.Ready)
        {
            return ReportPreviewOutcome.NotShown;
        }
        PreviewError = string.Empty;
        var refused = false;
        while (true)
        {
            var password = await prompt.AskAsync(refused, cancellationToken).ConfigureAwait(true);
            if (password is null)
            {
                return ReportPreviewOutcome.Abandoned;
            }
            var body =
                await _client.ExchangeAsync(
                        new ProtocolBody.GetReportPreview(HoldId, true, password),
                        cancellationToken)
                    .ConfigureAwait(true);
            password = null;
            // Checked after the await: the screenshot may have been turned off or the report sent
            // meanwhile.
            if (!_includeImage || Phase != ReportPhase.Ready)
            {
                return ReportPreviewOutcome.NotShown;
            }
            switch (body)
            {
                // If the picture fails ToPicture, this case does not match and the answer falls to
                // the generic failure.
                case ProtocolBody.ReportPreview { Blurred: false } clear when ToPicture(clear) is { } preview:
                    _clearPicture = preview;
                    // The reveal lasts PreviewRevealSeconds from now. TickPreview drops the clear
                    // picture once the clock reaches this.
                    _revealUntil = _clock().AddSeconds(PreviewRevealSeconds);
                    Raise();
                    return ReportPreviewOutcome.Revealed;

                case ProtocolBody.ErrorBody { Reason: Reason.MasterPasswordWrong }:
                    refused = true;
                    // Asks again with refused set. Nothing on screen changes in between, so there
                    // is no Raise.
                    continue;

                case ProtocolBody.ErrorBody { Reason: Reason.MasterPasswordRequired }:
                    // With the reveal right gone and no blocked reason, PreviewNeedsPassword
                    // becomes true.
                    _previewCanReveal = false;
                    Raise();
                    return ReportPreviewOutcome.NotShown;

                case ProtocolBody.ErrorBody { Reason: Reason.FeedbackHoldGone }:
                    DropPreview();
                    Raise();
                    return ReportPreviewOutcome.NotShown;

                // Their settings moved between the two questions — ask once more, and
                // leave the blurred preview in place rather than claim it failed.
                case ProtocolBody.ErrorBody { Reason: Reason.PreviewLocked }:
                    return await PreviewLockedAsync(cancellationToken).ConfigureAwait(true);

                case ProtocolBody.ErrorBody { Reason: Reason.TooManyAttempts }:
                    return NotShown(CustomerCopy.ReasonText(Reason.TooManyAttempts));

                case null:
                    return NotShown(
                        "TalbeRia is not running, so this report cannot be read or sent. Nothing was sent.");

                default:
                    return NotShown("TalbeRia could not send this report. Nothing was sent.");
            }
        }
    }

    /// <summary>Takes the plain picture off the screen without dropping the blurred
    /// one.</summary>
    public void HidePreview()
    {
        // Raises only when a clear picture was actually taken down.
        if (_clearPicture is not null)
        {
            DropClear();
            Raise();
        }
    }

    /// <summary>Takes both pictures off the screen and clears them out of memory.</summary>
    public void DropPreview()
    {
        DropClear();
        Wipe(ref _blurredPicture);
        Wipe(ref _clearAtOnce);
        _revealBlocked = null;
        // Lets LoadPreviewAsync ask again if the screenshot is included again later.
        _previewAsked = false;
    }

    static void Wipe(ref PreviewPicture? picture)
    {
        if (picture is { } wiped)
        {
            Array.Clear(wiped.Jpeg);
            picture = null;
        }
    }

    void DropClear()
    {
        if (_clearPicture is { } picture)
        {
            Array.Clear(picture.Jpeg);
            _clearPicture = null;
        }
    }

    void TickPreview()
    {
        if (_clearPicture is not null && _clock() >= _revealUntil)
        {
            DropClear();
        }
        // This runs on every tick while the screenshot is off or expired. DropPreview does nothing
        // more once everything is already cleared.
        if (!_includeImage || !ImageAvailable)
        {
            DropPreview();
        }
    }

    ReportPreviewOutcome NotShown(string message)
    {
        PreviewError = message;
        Raise();
        return ReportPreviewOutcome.NotShown;
    }

    static PreviewPicture? ToPicture(ProtocolBody.ReportPreview preview)
    {
        // Each side must be 1 to 300 pixels, or the answer is ignored.
        if (preview.Width is < 1 or > 300 || preview.Height is < 1 or > 300)
        {
            return null;
        }
        // Decoded into a scratch buffer, copied out at exactly the size it decoded
        // to, and the scratch buffer cleared.
        var bytes = new byte[preview.JpegBase64.Length / 4 * 3 + 3];
        try
        {
            // An undecodable string, or one that decodes to nothing, gives no picture at all.
            if (!Convert.TryFromBase64String(preview.JpegBase64, bytes, out var written) || written == 0)
            {
                return null;
            }
            return new PreviewPicture(bytes.AsSpan(0, written).ToArray(), preview.Width, preview.Height);
        }
        finally
        {
            // The scratch buffer is cleared on both paths. Only the exact-length copy leaves this
            // method.
            Array.Clear(bytes);
        }
    }

    /// <summary>A picture this process is holding, with the size the service gave for it.</summary>
    public sealed record PreviewPicture(byte[] Jpeg, int Width, int Height);
}
