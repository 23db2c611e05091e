using System.Text.RegularExpressions;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The rules for the first-run wizard, kept pure so a test can check them
/// without a window, a timer or a disk: name and email checks, the password
/// commitment, cool-off clamping, restoring saved answers, the Wait/Locked
/// choice, what Save stages for the partner, and step numbering.
/// </summary>
public static partial class WizardRules
{
    /// <summary>
    /// Whether the partner's display name is sent. The display name is kept in
    /// the draft but nothing reads it yet.
    /// </summary>
    public const bool DisplayNameIsSent = false;

    /// <summary>
    /// NamePattern hard-codes this limit.
    /// </summary>
    public const int NameMax = 40;

    public const int PasswordMin = 4;

    /// <summary>
    /// These defaults sit inside the CoolClamp ranges.
    /// </summary>
    public const int CoolCountDefault = 3;
    public const int CoolWindowDefault = 3;
    public const int CoolBlockDefault = 10;

    /// <summary>The partner step: shown only at Tier 2 or 3.</summary>
    public const int PartnerStep = 6;
    /// <summary>
    /// Below Tier 2 this follows step 5 directly, because PartnerStep is skipped.
    /// </summary>
    public const int DoneStep = 7;

    /// <summary>
    /// The arms clamp Count to 2–10, Window to 1–30 minutes and Block to 1–120 minutes. Any value
    /// other than Count or Window takes the Block range.
    /// </summary>
    public static int CoolClamp(CoolOffNumber which, int value) => which switch
    {
        CoolOffNumber.Count => Math.Clamp(value, 2, 10),
        CoolOffNumber.Window => Math.Clamp(value, 1, 30),
        _                          => Math.Clamp(value, 1, 120),
    };

    /// <summary>
    /// The wizard's starting answers when settings already exist: the saved
    /// values replace the onboarding defaults, and any earlier errors are cleared.
    /// </summary>
    public static WizardDraft Restored(WizardDraft draft, ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(draft);
        ArgumentNullException.ThrowIfNull(status);
        // When Of gives null, the draft's own Way is kept.
        DistractionChoice distraction = DistractionChoice.Of(status) ?? draft.Way;
        CoolOffSettings cool = status.Settings.CoolOff;
        // Saved milliseconds are whole-divided into minutes, capped at int.MaxValue before the
        // cast, then clamped. For example, a WindowMs of 90_000 gives 1, and 30_000 gives 0, which
        // is clamped up to 1.
        return draft with
        {
            EarlyIntent = status.Shields.EarlyIntent,
            EarlyIntentGrace = status.Settings.EarlyIntentGrace,
            Distraction = distraction.Main,
            Categories = distraction.Scopes,
            Remembered = distraction.Remembered,
            Pending = DistractionPending.None,
            CoolOff = cool.Enabled,
            CoolCount = CoolClamp(CoolOffNumber.Count, (int)Math.Min(cool.TriggerCount, int.MaxValue)),
            CoolWindowMinutes = CoolClamp(CoolOffNumber.Window, (int)Math.Min(cool.WindowMs / 60_000UL, int.MaxValue)),
            CoolBlockMinutes = CoolClamp(CoolOffNumber.Block, (int)Math.Min(cool.BlockMs / 60_000UL, int.MaxValue)),
            SafeReveal = status.Settings.SafeReveal,
            Redact = status.Settings.Ocr,
            PartnerMode = status.Tier >= 2 ? status.PartnerMode : draft.PartnerMode,
            // Only a saved delay of at least one minute at Tier 1 or above is restored.
            DelayMinutes = status.Tier >= 1 && status.DelayMs >= 60_000UL
                ? status.DelayMs / 60_000UL : draft.DelayMinutes,
            Errors = WizardErrors.None,
        };
    }

    /// <summary>
    /// One to forty letters, numbers or spaces, checked on the trimmed value.
    /// </summary>
    public static bool NameOk(string value) => NamePattern().IsMatch(value.Trim());

    /// <summary>
    /// A plain address shape (something@something.something), checked on the
    /// trimmed value.
    /// </summary>
    public static bool EmailOk(string value) => EmailPattern().IsMatch(value.Trim());

    /// <summary>The password rule for the wizard. Tier 0 or a kept password
    /// needs nothing; otherwise the password must have at least
    /// <see cref="PasswordMin"/> characters and match its repeat exactly.</summary>
    public static WizardErrors Commitment(int tier, bool passwordKept, string password, string again)
    {
        ArgumentNullException.ThrowIfNull(password);
        ArgumentNullException.ThrowIfNull(again);
        // Tier 0 or a kept password skips the checks, so an empty password passes there.
        if (tier == 0 || passwordKept)
            return WizardErrors.None;
        // Length counts UTF-16 characters, untrimmed. The message states 4, so it must change with
        // PasswordMin.
        if (password.Length < PasswordMin)
            return new WizardErrors { Password = "Use at least 4 characters." };
        // Ordinal comparison, so case and every character must match.
        if (!string.Equals(password, again, StringComparison.Ordinal))
            return new WizardErrors { PasswordAgain = "The two passwords don't match. Type it again." };
        return WizardErrors.None;
    }

    /// <summary>Choice resolved without UI state: Tier 0 never chooses a method;
    /// in Key mode at Tier 2/3 the answer is Locked or None; otherwise it is
    /// Locked or Wait, defaulting to Wait.</summary>
    public static WizardHow HowFor(int tier, PartnerMode mode, WizardHow? picked)
    {
        if (tier == 0) return WizardHow.None;
        bool keyOnly = tier >= 2 && mode == PartnerMode.Key;
        // Locked is always kept. Wait is dropped in Key mode, and None is kept only in Key mode.
        // Null or any dropped pick falls back to the default.
        return picked switch
        {
            WizardHow.Locked => WizardHow.Locked,
            WizardHow.Wait when !keyOnly => WizardHow.Wait,
            WizardHow.None when keyOnly => WizardHow.None,
            _ => keyOnly ? WizardHow.None : WizardHow.Wait,
        };
    }

    /// <summary>The method cards: Wait and Locked hours, or at Tier 2/3 in
    /// Key mode, Locked hours and Not now.</summary>
    public static IReadOnlyList<(WizardHow Which, string Element, string Title, string Body)> HowCards(
        int tier, PartnerMode mode)
    {
        // Only Key mode at Tier 2 or 3 swaps the Wait card for Not now.
        if (tier < 2 || mode != PartnerMode.Key)
            return new[]
            {
                (WizardHow.Wait, "wz-how-wait", "A wait", "Every change that lowers protection waits first. Good when urges can come at any time."),
                (WizardHow.Locked, "wz-how-locked", "Locked hours", "Nothing can be loosened at set times. Good when you know the risky hours."),
            };
        return new[]
        {
            (WizardHow.Locked, "wz-how-locked", "Locked hours", "Nothing can be loosened at set times. Good when you know the risky hours."),
            (WizardHow.None, "wz-how-none", "Not now", string.Empty),
        };
    }

    /// <summary>Validate Locked hours only when Locked is selected.</summary>
    public static string HowError(int tier, PartnerMode mode, WizardDraft draft)
    {
        ArgumentNullException.ThrowIfNull(draft);
        return HowFor(tier, mode, draft.How) == WizardHow.Locked
            && LockedHoursRules.Check(draft.Locked) is { Count: > 0 } errors
                ? string.Join(" ", errors)
                : string.Empty;
    }

    /// <summary>The notice shown when the chosen Locked window is already
    /// active. Not an error: Save proceeds.</summary>
    public static string LockedNow(int tier, WizardDraft draft,
        IReadOnlyList<ScheduleDraft> existing, DateTimeOffset now, TimeZoneInfo pc)
    {
        ArgumentNullException.ThrowIfNull(draft);
        ArgumentNullException.ThrowIfNull(existing);
        ArgumentNullException.ThrowIfNull(pc);
        if (HowFor(tier, draft.PartnerMode, draft.How) != WizardHow.Locked) return string.Empty;
        // An invalid form gives no notice, since HowError already reports it.
        if (LockedHoursRules.Check(draft.Locked).Count > 0) return string.Empty;
        // Clearing EditingId builds the schedule without tying it to an existing item.
        var run = ScheduleTime.Run(LockedHoursRules.ToDraft(draft.Locked with { EditingId = null }, existing, pc, now), pc, now);
        return run.Active && run.EndsAt is { } end
            ? CustomerCopy.WizardLockedNow(ScheduleTime.When(end, now, pc))
            : string.Empty;
    }

    /// <summary>Whether a strict weekly item with the same days and the same
    /// time range already exists.</summary>
    public static bool LockedAlreadyAdded(LockedHoursForm locked,
        IReadOnlyList<ScheduleDraft> existing)
    {
        ArgumentNullException.ThrowIfNull(locked);
        ArgumentNullException.ThrowIfNull(existing);
        // Days must hold at least seven entries. The picked indexes come out ascending, so each
        // saved row's days are sorted before comparing. A row that repeats a day never matches.
        var days = Enumerable.Range(0, 7).Where(index => locked.Days[index]).ToArray();
        return existing.Any(row => row.Strict
            && row.Weekly
            && row.StartMinute == locked.StartMinute
            && row.EndMinute == locked.EndMinute
            && row.Days.Order().SequenceEqual(days));
    }
    /// <summary>
    /// The partner step's answer: the partner's name and email, and the display
    /// name when it is asked for. Returns the errors found.
    /// </summary>
    public static WizardErrors Partner(WizardDraft draft, bool asksDisplayName)
    {
        ArgumentNullException.ThrowIfNull(draft);
        var errors = WizardErrors.None;
        // Every check runs, so all bad fields are reported together. A null name or email throws
        // in Trim.
        if (!NameOk(draft.PartnerName)) errors = errors.With(WizardField.PartnerName, "Use 1 to 40 letters, numbers, or spaces for the name.");
        if (!EmailOk(draft.PartnerEmail)) errors = errors.With(WizardField.PartnerEmail, "That email address does not look right.");
        if (asksDisplayName && !NameOk(draft.DisplayName)) errors = errors.With(WizardField.DisplayName, "Use 1 to 40 letters, numbers, or spaces for the name.");
        return errors;
    }

    /// <summary>
    /// The wait to stage for the partner, or null when there is none: never at
    /// Tier 0 or in Key mode at Tier 2/3, and otherwise only when it is
    /// longer than the current delay.
    /// </summary>
    public static ulong? WaitToSend(int tier, PartnerMode mode, WizardHow how,
        ulong chosenMs, ServiceStatus? before)
    {
        if (tier == 0 || (tier >= 2 && mode == PartnerMode.Key))
            return null;
        // Any choice other than Wait counts as no wait.
        ulong chosen = how == WizardHow.Wait ? chosenMs : 0UL;
        // A missing status counts as Tier 0.
        int existing = before?.Tier ?? 0;
        ulong delayBefore;
        // When raising to Tier 2 or 3 from Tier 0 with no saved partner, there is no current delay
        // to beat. A zero wait is still staged when a tier change is already waiting for
        // confirmation.
        if (tier >= 2 && existing == 0)
        {
            bool tierWaits = before is not null
                && before.PartnerPending is { TierOnConfirm: true };
            if (before is null || !before.PartnerSaved)
            {
                if (chosen <= 0UL && !tierWaits)
                    return null;
                return chosen;
            }
        }
        // The current delay counts only at Tier 1 or above. Only a longer wait is staged: with a
        // current delay of 600_000, a choice of 300_000 gives null.
        delayBefore = existing >= 1 ? before?.DelayMs ?? 0UL : 0UL;
        if (chosen <= delayBefore)
            return null;
        return chosen;
    }

    /// <summary>
    /// The tier to stage this run: a higher tier, or a mode change at Tier 2/3.
    /// Returns null when there is no tier work to ask the partner to confirm.
    /// </summary>
    public static int? TierToSend(int tier, PartnerMode mode, ServiceStatus? before)
    {
        int existing = before?.Tier ?? 0;
        // With no status, PartnerMode is null and so differs from any mode, which means Tier 2 or
        // 3 is always staged.
        if (tier > existing || (tier >= 2 && before?.PartnerMode != mode))
            return tier;
        // A lower tier picked here never goes out. Max keeps the existing tier riding on the
        // pending confirmation.
        if ((tier < 2 && existing < 2)
            && before is { PartnerPending.TierOnConfirm: true })
        {
            // A staged tier change keeps riding on the same confirmation.
            return Math.Max(tier, existing);
        }
        return null;
    }

    /// <summary>The partner step exists only at Tier 2 or 3.</summary>
    public static bool InSteps(int step, int tier) => step != PartnerStep || tier >= 2;

    /// <summary>The next step, skipping one that is not in this tier's path.</summary>
    public static int NextStep(int step, int tier) => InSteps(step + 1, tier) ? step + 1 : step + 2;

    /// <summary>Stepping back follows the same rule.</summary>
    public static int PreviousStep(int step, int tier) => InSteps(step - 1, tier) ? step - 1 : step - 2;

    /// <summary>How many steps exist for this tier's path.</summary>
    public static int StepCount(int tier) => CustomerCopy.WizardStepsFor(tier).Count;

    /// <summary>The number the reader sees: below Tier 2, steps after the
    /// skipped partner step are numbered one lower.</summary>
    public static int StepNumber(int step, int tier)
        => step <= PartnerStep || tier >= 2 ? step : step - 1;

    /// <summary>
    /// Where a relaunch resumes: a step outside this tier's path, or past step 5
    /// above Tier 0, resumes at step 5.
    /// </summary>
    public static int ResumedStep(int step, int tier)
        => InSteps(step, tier) && (step <= 5 || tier == 0)
            ? step : 5;

    /// <summary>The masked form of an email address.</summary>
    public static string Mask(string email)
    {
        ArgumentNullException.ThrowIfNull(email);
        return EmailMask.Of(email);
    }

    [GeneratedRegex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.CultureInvariant)]
    private static partial Regex EmailPattern();

    /// <summary>
    /// Letters and digits of any script plus spaces. The value is trimmed first, so only inner
    /// spaces survive. The 40 here and in the messages must match NameMax.
    /// </summary>
    [GeneratedRegex(@"^[\p{L}\p{N} ]{1,40}$", RegexOptions.CultureInvariant)]
    private static partial Regex NamePattern();
}
