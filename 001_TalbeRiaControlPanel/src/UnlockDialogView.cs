using System;
using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The unlock window, complete. The shell draws the returned lines, in order, with nothing
/// inserted between them.
/// </summary>
public sealed record UnlockDialogView
{
    public UnlockDialogKind Kind { get; init; }

    public string Title { get; init; } = string.Empty;

    public UnlockGlyph Glyph { get; init; }

    /// <summary>Set only when a change rides along.</summary>
    public string ChangeEyebrow { get; init; } = string.Empty;

    public string ChangeLabel { get; init; } = string.Empty;

    public bool HasChange => ChangeLabel.Length > 0;

    public IReadOnlyList<string> Lead { get; init; } = [];

    public IReadOnlyList<string> Steps { get; init; } = [];

    public IReadOnlyList<string> Foot { get; init; } = [];

    public string PrimaryText { get; init; } = string.Empty;

    public string CloseText { get; init; } = "Cancel";

    public bool AsksPassword { get; init; }

    public bool AsksPartnerCode { get; init; }

    public bool IsInformation => Kind is UnlockDialogKind.NoPassword
        or UnlockDialogKind.NoPartner
        or UnlockDialogKind.Waiting;

    /// <summary>
    /// What the change costs the child, when it does cost something. Supervision owns the
    /// wording, because the answer does not depend on the screen drawing it.
    /// </summary>
    public string ChangeConsequence { get; init; } = string.Empty;

    public bool HasConsequence => HasChange && ChangeConsequence.Length > 0;

    /// <summary>
    /// True while the wait is running, and only then. A cancelled request starts the whole wait
    /// again from zero.
    /// </summary>
    public bool CanCancelRequest => Kind == UnlockDialogKind.Waiting;

    public string CancelRequestText => "Cancel request";

    // A password screen locks out repeated guessing; this carries the time left.
    public ulong LockoutLeftMs { get; init; }

    public bool IsLockedOut => AsksPassword && LockoutLeftMs != 0;

    /// <summary>0.0 to 1.0. Only while Kind is Waiting.</summary>
    public double WaitProgress { get; init; }

    public string? PartnerName { get; init; }

    public string? PartnerMasked { get; init; }

    /// <summary>
    /// Builds the whole window from one prompt. now and pc only shape the wait and locked-hours
    /// lines. A null status still gives a window: the Youth ask for a Youth edit, otherwise the
    /// plain password ask.
    /// </summary>
    public static UnlockDialogView From(UnlockPrompt prompt, DateTimeOffset now, TimeZoneInfo pc)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        ArgumentNullException.ThrowIfNull(pc);

        var view = Pick(prompt, now, pc);
        // The lockout is attached only after the shape is chosen, and only to a view that asks for
        // a password. Partner, wait and information views never carry it, even when Supervision
        // reports one.
        return view.AsksPassword && prompt.Status?.PasswordLockoutRemainingMs is { } lock0
            ? view with { LockoutLeftMs = lock0 }
            : view;
    }

    /// <summary>
    /// Gives zero or one line, spread into Lead. There is no line without a status, or when
    /// Holds.ForWait finds nothing between now and ends.
    /// </summary>
    private static string[] InLockedHours(
        ServiceStatus? status, DateTimeOffset now, DateTimeOffset ends, TimeZoneInfo pc) =>
        status is not null && Holds.ForWait(status, now, ends) is { } hold
            ? [hold.Line(now, pc)]
            : [];

    // ----- the choice of what to ask, and how

    private static UnlockDialogView Pick(UnlockPrompt prompt, DateTimeOffset now, TimeZoneInfo pc)
    {
        var status = prompt.Status;
        var youth = prompt.Purpose == Purpose.YouthEdit;
        var refuseExport = prompt.Purpose == Purpose.FullDetailExport && prompt.Export is not null;

        // A partner code is the whole of Tier 2's unlock. Where none is held the window must
        // say that: offering a code field that can then only say what is already known is the
        // kind of answer that made the app read as broken.
        var needsPartner = status is not null
            && status.Tier >= 2
            && !youth && !refuseExport
            && (status.PartnerMode == PartnerMode.Key
                || prompt.Purpose == Purpose.PartnerCode);

        // The wait never applies to Youth edits, a Tier 2 partner ask or the export refusal, which
        // take their own shapes below. When this is true, status is not null, and the later
        // status! uses rely on that.
        var waits = status is { WaitsToUnlock: true } && !youth && !needsPartner && !refuseExport;

        var hasChange = prompt.Change.Length > 0;
        // With a change, exactly one of these holds. Either the retry applies it and the buttons
        // say so, or the lead adds the press-again line.
        var applies = hasChange && prompt.RetryWouldApply;
        string[] pressAgain = hasChange && !prompt.RetryWouldApply
            ? ["Unlocking does not apply this change by itself. Once settings are unlocked, press it again."]
            : [];

        // This is the base for every shape below. Each return copies it with with, so the change
        // label, eyebrow and consequence carry through unless a shape overrides them.
        var it = new UnlockDialogView
        {
            ChangeEyebrow = hasChange ? "The change" : string.Empty,
            ChangeLabel = prompt.Change,
            ChangeConsequence = hasChange ? prompt.Consequence : string.Empty,
        };

        // Checked before the wait. needsPartner already rules out waiting, so without a saved
        // partner the window only explains what to do.
        if (needsPartner && status is not null && !status.PartnerSaved)
        {
            return Information(UnlockDialogKind.NoPartner,
                "Tier 2 needs a code from your partner, and no partner email is saved on this PC. "
                + "Open Commitment and choose Tier 0 or Tier 1 first. That needs no unlock.", it);
        }

        // ----- the wait

        if (waits)
        {
            var wait = status?.UnlockWait;
            if (wait is { Phase: WaitPhase.Waiting })
            {
                var left = wait.RemainingMs;
                // Example: a total of 600000 ms with 150000 left gives 0.75. A left larger than
                // the total clamps to 0.
                var total = status!.DelayMs;
                // No PrimaryText here, so the only way out is OK. The change is marked as not
                // made.
                var waiting = it with
                {
                    Kind = UnlockDialogKind.Waiting,
                    Title = "The wait is still running",
                    Glyph = UnlockGlyph.Clock,
                    ChangeEyebrow = hasChange ? "Not changed" : string.Empty,
                    Lead = [
                        CustomerCopy.UnlockWaitingBody(now.AddMilliseconds(left), left),
                        .. InLockedHours(status, now, now.AddMilliseconds(left), pc) ],
                    Foot = ["Make this change after you activate."],
                    CloseText = "OK",
                    // 0/0 is a finished wait, not an empty one: show it as finished rather than
                    // dividing by zero or leaving the bar at nothing.
                    WaitProgress = total == 0 ? 1 : Math.Clamp(1 - left / (double)total, 0, 1),
                };
                return waiting;
            }

            // Any other wait state, such as a lapsed or absent wait, falls through to the password
            // check and then to the request shape.
            if (wait is { CanActivate: true })
            {
                return it with
                {
                    Kind = UnlockDialogKind.Ready,
                    Title = "Your wait is over",
                    Glyph = UnlockGlyph.Unlock,
                    Lead = ["Activate opens protected settings for 15 minutes, or until you close this window."],
                    PrimaryText = applies ? "Activate and apply" : "Activate",
                    CloseText = "Not now",
                };
            }
        }

        // ----- needs a master password at all

        if (!needsPartner && status is not null && !status.PasswordSet)
        {
            // Skipped for a partner ask, which takes the code instead of a password.
            return Information(UnlockDialogKind.NoPassword,
                "No master password is saved, so this cannot be unlocked here. "
                + "Save a master password on the Commitment page, then try again.", it);
        }

        // What noun to put on the window's own buttons. With a change that the retry applies,
        // the button says what actually happens to it.
        var unlock = applies ? "Unlock and apply" : "Unlock";

        // ----- the four ask shapes

        if (needsPartner)
        {
            return it with
            {
                Kind = UnlockDialogKind.Partner,
                Title = "Ask your partner for a code",
                Glyph = UnlockGlyph.Mail,

                Lead = prompt.Change.Length is 0
                    ? [CustomerCopy.UnlockPartnerBodyPlain(status?.PartnerName)]
                    : [CustomerCopy.UnlockPartnerBodyChange(status?.PartnerName), .. pressAgain],

                PrimaryText = unlock,

                AsksPartnerCode = true,
                PartnerName = status?.PartnerName,

                PartnerMasked = status?.PartnerMasked is { } address ? EmailMask.Of(address) : null,
            };
        }

        // When the password alone unlocks with no delay, a Youth edit takes the plain password
        // shape instead. A null status does not match the pattern, so it lands here.
        if (youth && status is not { UnlocksByPassword: true, DelayMs: 0 })
        {
            // Youth edits ask for the master password. Tier 2 is stated first, where a partner
            // code would otherwise be expected.
            var want = status is { PartnerCodeOnly: true }
                ? "At Tier 2 a Youth change needs your master password only. No partner code is needed."
                : "A Youth change needs your master password only. It does not wait for the commitment delay.";

            return it with
            {
                Kind = UnlockDialogKind.Youth,
                Title = "Unlock Youth edits",

                Lead = prompt.Change.Length is 0
                    ? [want]
                    : ["This loosens an armed profile. " + want, .. pressAgain],

                Foot = ["Youth edits then stay open for 15 minutes, or until you close this window."
                    + " Every other protected setting stays locked."],
                PrimaryText = unlock,
                AsksPassword = true,
            };
        }

        // Reached only when the wait is neither running nor ready to activate, so this asks for a
        // new wait.
        if (waits)
        {
            string[] lapsed = status?.UnlockWait is { Phase: WaitPhase.Lapsed } wait
                ? [CustomerCopy.UnlockWaitText(wait)]
                : [];

            var phone = it with
            {
                Kind = UnlockDialogKind.Request,
                Title = "Request an unlock",
                Glyph = UnlockGlyph.Clock,

                Lead = [
                    "This lowers protection, so you ask first and wait.",
                    .. lapsed,
                    .. InLockedHours(status, now, now.AddMilliseconds(status!.DelayMs), pc),
                ],

                Steps = [
                    "Request the unlock. Nothing changes yet.",
                    CustomerCopy.UnlockRequestStep2(status!.DelayMs),
                    "Choose Activate. Protected settings open for 15 minutes, and you make your change then.",
                ],

                Foot = ["You can cancel at any time. A new request starts the full wait again."],
                PrimaryText = "Request unlock",
                AsksPassword = true,
            };

            return phone;
        }

        // Everything else lands here: a plain password ask, or saving a full-detail export, which
        // unlocks nothing else.
        return it with
        {
            Kind = UnlockDialogKind.Password,
            Title = refuseExport ? "Save the full bundle" : "Unlock settings",

            Lead = refuseExport
                ? ["Enter the master password to save the full bundle. Nothing else is unlocked."]
                : prompt.Change.Length is 0
                    ? ["Enter your master password to open protected settings"
                        + " for 15 minutes, or until you close this window."]
                    : [
                        "This lowers protection, so it needs your master password."
                        + " Settings then stay open for 15 minutes, or until you close this window.",
                        .. pressAgain,
                    ],

            PrimaryText = refuseExport ? "Save" : unlock,
            AsksPassword = true,
        };
    }

    /// <summary>
    /// Keeps the base view's change fields and asks for nothing. There is no input field and no
    /// primary button, only OK.
    /// </summary>
    private static UnlockDialogView Information(
        UnlockDialogKind kind, string text, UnlockDialogView change) =>
        change with
        {
            Kind = kind, Title = "Unlock settings",
            Lead = [text], CloseText = "OK",
        };
}
