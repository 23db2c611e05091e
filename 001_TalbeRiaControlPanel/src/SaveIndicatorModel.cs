namespace TalbeRia.ControlPanel;

/// <summary>
/// The save indicator without a timer or a window. <see cref="Tick"/> takes the
/// clock instead of holding one, so the caller drives the "Saved" timeout.
/// </summary>
public sealed class SaveIndicatorModel
{
    /// <summary>How long "Saved" dwells before the indicator clears.</summary>
    public static readonly TimeSpan SavedVisible = TimeSpan.FromMilliseconds(2300);

    /// <summary>
    /// Counts saves that overlap. The outcome flags below gather across all of them until the count
    /// returns to zero.
    /// </summary>
    private int _inFlight;
    private string? _failure;
    private bool _failed;
    private bool _applied;
    private DateTimeOffset _savedAt;

    /// <summary>Raised only when the state or the failure reason has changed.</summary>
    public event EventHandler? Changed;

    public SaveIndicator State { get; private set; } = SaveIndicator.Idle;

    public string? FailureReason { get; private set; }

    /// <summary>Idle is invisible.</summary>
    public bool IsVisible => State != SaveIndicator.Idle;

    /// <summary>One sentence for the current state.</summary>
    public string Text => State switch
    {
        SaveIndicator.Saving => "Saving…",
        SaveIndicator.Saved => "Saved",
        SaveIndicator.Error when FailureReason != null => CustomerCopy.SaveNotSavedBecause(FailureReason),
        SaveIndicator.Error => "Not saved",
        _ => string.Empty,
    };

    public void Begin()
    {
        // The flags clear only when a new batch starts, so an earlier failure in the batch still
        // shows after later saves succeed.
        if (_inFlight == 0)
        {
            _failed = false;
            _applied = false;
            _failure = null;
        }

        _inFlight++;
        Set(SaveIndicator.Saving, null);
    }

    public void End(SaveOutcome outcome, DateTimeOffset now)
    {
        // An End with no matching Begin, such as one after Reset, changes nothing.
        if (_inFlight == 0)
        {
            return;
        }

        _inFlight--;

        if (outcome.Applied)
        {
            _applied = true;
        }
        else if (!outcome.Quiet)
        {
            _failed = true;
            // A later failure without a reason keeps the earlier one's reason.
            _failure = outcome.Reason ?? _failure;
        }

        if (_inFlight > 0)
        {
            // Another save is still running; its End decides what is shown.
            return;
        }

        // Any failure in the batch wins over successes. A batch holding only quiet failures goes
        // back to Idle and never shows Saved.
        if (_failed)
        {
            Set(SaveIndicator.Error, _failure);
        }
        else if (!_applied)
        {
            Set(SaveIndicator.Idle, null);
        }
        else
        {
            // The dwell counts from the end of the whole batch. With a batch ending at time T, the
            // first tick at T + 2.3 s or later clears the indicator.
            _savedAt = now;
            Set(SaveIndicator.Saved, null);
        }
    }

    /// <summary>Called on every timer tick; only "Saved" has a timeout.</summary>
    public void Tick(DateTimeOffset now)
    {
        if (State == SaveIndicator.Saved && now - _savedAt >= SavedVisible)
        {
            Set(SaveIndicator.Idle, null);
        }
    }

    /// <summary>Forgets everything and goes back to idle.</summary>
    public void Reset()
    {
        _inFlight = 0;
        _failed = false;
        _applied = false;
        _failure = null;
        Set(SaveIndicator.Idle, null);
    }

    /// <summary>
    /// Runs one save through the indicator, pairing Begin and End. A fault ends
    /// the save as <c>Failure()</c> and still propagates.
    /// <para>Defaults to the UTC clock when none is given.</para>
    /// </summary>
    public async Task TrackAsync(Func<Task<SaveOutcome>> save, Func<DateTimeOffset>? clock = null)
    {
        ArgumentNullException.ThrowIfNull(save);
        clock ??= () => DateTimeOffset.UtcNow;

        Begin();
        SaveOutcome outcome;

        try
        {
            outcome = await save().ConfigureAwait(false);
        }
        catch
        {
            // This failure carries no reason, so the text is "Not saved" unless another save in
            // the batch gave one.
            End(SaveOutcome.Failure(), clock());
            throw;
        }

        End(outcome, clock());
    }

    private void Set(SaveIndicator state, string? reason)
    {
        // Changed is not raised again when nothing differs, for example when Begin runs while
        // already Saving.
        if (State == state && FailureReason == reason)
        {
            return;
        }

        State = state;
        FailureReason = reason;
        // Changed runs on the caller's thread. After ConfigureAwait(false) in TrackAsync, that may
        // not be the UI thread.
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
