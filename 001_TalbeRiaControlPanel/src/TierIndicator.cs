namespace TalbeRia.ControlPanel;

/// <summary>
/// What the dialog for moving to another Commitment tier shows and asks for.
/// </summary>
public sealed record TierDialogView
{
    /// <summary>The tier being moved to, 0 to 2.</summary>
    public int To { get; init; }

    /// <summary>True when <see cref="To"/> is above the current tier.</summary>
    public bool Raising { get; init; }

    public string Title { get; init; } = string.Empty;
    public IReadOnlyList<string> Lines { get; init; } = Array.Empty<string>();

    /// <summary>Why a password is asked for, or empty when it is not.</summary>
    public string PasswordWhy { get; init; } = string.Empty;

    /// <summary>True when the raise needs a password and none is set yet.</summary>
    public bool AsksPassword { get; init; }

    /// <summary>True when raising to tier 2 with no partner saved or waiting, so one has to be given.</summary>
    public bool AsksPartner { get; init; }
    /// <summary>
    /// The mode cards are shown only on a raise to tier 2.
    /// </summary>
    public bool AsksMode => To == 2 && Raising;
    public IReadOnlyList<ModeCardView> ModeCards => ModeView.CardsFor(PartnerMode.Key);

    /// <summary>The confirming button, worded for raising or for lowering.</summary>
    public string GoText { get; init; } = string.Empty;

    /// <summary>The confirming button is dressed as dangerous when lowering.</summary>
    public bool GoIsDanger => !Raising;

    /// <summary>The other button.</summary>
    public string SafeText { get; init; } = string.Empty;

    /// <summary>
    /// The warning icon shows for a move to the same tier as well as for a lowering.
    /// </summary>
    public bool WarningIcon => !Raising;

    /// <summary>What this dialog says for a tier and whether <paramref name="to"/> raises it.</summary>
    public static TierDialogView From(ServiceStatus? status, int to)
    {
        // A missing status reads as tier 0, and a tier outside 0 to 2 is held to that range.
        var current = Math.Clamp(status?.Tier ?? 0, 0, 2);
        // Moving to the current tier counts as not raising, so the dialog is worded and styled as
        // a lowering.
        var raising = to > current;
        // A password is asked for only on a raise to tier 1 or 2, and a missing status counts as
        // having none set.
        var needsPassword = to >= 1 && raising && status?.PasswordSet != true;
        return new TierDialogView
        {
            To = to,
            Raising = raising,
            Title = CustomerCopy.CmTierDialogTitle(to, raising),
            Lines = CustomerCopy.CmTierLines(current, to, status, status?.YouthArmed == true),
            AsksPassword = needsPassword,
            PasswordWhy = needsPassword ? CustomerCopy.CmTierNeedsPassword(to) : string.Empty,
            AsksPartner = to == 2 && raising && status?.PartnerSaved != true && status?.PartnerPending is null,
            GoText = raising ? CustomerCopy.CmRaiseTo(to) : CustomerCopy.CmLowerTo(to),
            SafeText = raising ? "Cancel" : CustomerCopy.CmTierStay(current),
        };
    }

    public TierErrors Check(TierEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        // A null result means the entry has no error.
        string? password = AsksPassword ? CommitmentForms.NewPassword(entry.Password) : null;
        return new TierErrors(
            Password: password,
            PasswordAgain: AsksPassword && password is null ? CommitmentForms.NewPasswordAgain(entry.Password, entry.PasswordAgain) : null,
            PartnerName: AsksPartner ? CommitmentForms.Name(entry.PartnerName) : null,
            PartnerEmail: AsksPartner ? CommitmentForms.Email(entry.PartnerEmail) : null);
    }
}

/// <summary>
/// Ulysses, both ways: sealing a new Contract and lengthening one already sealed.
/// </summary>
public sealed record UlyssesDialogView
{
    /// <summary>Kept back from the cap so an end right at it is not refused on the daemon's side.</summary>
    public static readonly TimeSpan ClockMargin = TimeSpan.FromMinutes(2);

    /// <summary>True when a Contract is already sealed, so this dialog is adding time to it.</summary>
    public bool Extend { get; init; }

    /// <summary>When the Contract sealed now runs out; set only when <see cref="Extend"/>.</summary>
    public DateTimeOffset? CurrentEnd { get; init; }

    /// <summary>The most a Contract may last, from now.</summary>
    public int CapDays { get; init; } = 7;

    /// <summary>What the length box starts on: a week to ask for, a day to add to.</summary>
    public int StartLength => Extend ? 1 : 7;

    public string Title => Extend ? "Extend your Ulysses Contract" : "Seal a Ulysses Contract";

    /// <summary>
    /// When extending but CurrentEnd is not known, the dialog falls back to the sealing wording.
    /// </summary>
    public string Body => Extend && CurrentEnd is { } current
        ? CustomerCopy.CmUlyssesExtendBody(current)
        : "Until it ends, nothing that lowers protection is accepted: not with your password, not with a partner code, not by closing the app, not by stopping the service.";

    public string LengthLabel => CustomerCopy.CmUlyssesLengthLabel(Extend);

    public string Warning => Extend
        ? "Adding time can't be undone or ended early by anyone. Check the new end before you go on."
        : "A contract can't be undone, shortened or ended early by anyone. Check the end time before you go on.";

    public string GoText => Extend ? "Extend contract" : "Start contract";
    public string SafeText => Extend ? "Leave it as it is" : "Not now";
    public string ContinueText => "Continue";

    public static UlyssesDialogView From(UlyssesCardView card, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(card);
        var extend = card.Sealed;
        return new UlyssesDialogView
        {
            Extend = extend,
            CurrentEnd = extend ? now.AddMilliseconds(card.LeftMs) : null,
            CapDays = card.CapDays,
        };
    }

    /// <summary>
    /// One week in each unit: 7 × 24 × 60 = 10,080 minutes, 7 × 24 = 168 hours, 7 days. Any other
    /// unit is treated as days.
    /// </summary>
    public static int MaxLength(UlyssesUnit unit) => unit switch
    {
        UlyssesUnit.Minutes => 7 * 24 * 60,
        UlyssesUnit.Hours => 7 * 24,
        _ => 7,
    };

    /// <summary>
    /// Any unit other than minutes or hours counts as days, as in MaxLength.
    /// </summary>
    public static TimeSpan Span(double length, UlyssesUnit unit) => unit switch
    {
        UlyssesUnit.Minutes => TimeSpan.FromMinutes(length),
        UlyssesUnit.Hours => TimeSpan.FromHours(length),
        _ => TimeSpan.FromDays(length),
    };

    /// <summary>When a Contract runs out once <paramref name="length"/> <paramref name="unit"/>s are added to the end sealed now, or to now when none is.</summary>
    public DateTimeOffset EndFor(double length, UlyssesUnit unit, DateTimeOffset now) =>
        (CurrentEnd ?? now) + Span(length, unit);

    /// <summary>The same end, held to the <see cref="CapDays"/> cap less <see cref="ClockMargin"/>, so a Contract never just misses the cap daemon-side.</summary>
    public DateTimeOffset EndToArm(double length, UlyssesUnit unit, DateTimeOffset now)
    {
        var raw = EndFor(length, unit, now);
        // Example: arming at 12:00 with CapDays 7 caps the end at 11:58 seven days later.
        var cap = now.AddDays(CapDays) - ClockMargin;
        return raw > cap ? cap : raw;
    }

    /// <summary>Why a length can't be taken, or null when it can: the daemon will not take a Contract that runs out more than a week from today, nor one that adds nothing.</summary>
    public string? CheckLength(double length, UlyssesUnit unit, DateTimeOffset now)
    {
        // NaN is false against every comparison, so it needs its own test to be refused.
        if (double.IsNaN(length) || length <= 0)
        {
            return "Choose a length greater than zero.";
        }
        // MaxLength is checked first so that huge or infinite lengths are refused before Span
        // builds a TimeSpan from them. The second test then keeps an extension within CapDays of
        // now and not of its current end.
        if (length > MaxLength(unit) || EndFor(length, unit, now) > now.AddDays(CapDays))
        {
            return "A contract can be at most one week from today.";
        }
        // When the cap cuts the added time to nothing, the armed end would not move past the end
        // sealed now, so the length is refused with the same cap wording. With no sealed Contract
        // this compares against now.
        return EndToArm(length, unit, now) <= CurrentEnd.GetValueOrDefault(now) ? "A contract can be at most one week from today." : null;
    }

    /// <summary>What a Contract <paramref name="length"/> <paramref name="unit"/>s long reads like in a sentence: the length as asked, or the time actually added once the cap cuts it back.</summary>
    public string LengthText(double length, UlyssesUnit unit, DateTimeOffset now)
    {
        // A new seven-day Contract arms two minutes short of its raw end, so the sentence gives
        // that shorter span rather than the seven days asked for.
        var armed = EndToArm(length, unit, now);
        return armed == EndFor(length, unit, now)
            ? CustomerCopy.CmUlyssesLengthText(length, unit)
            : CustomerCopy.CmUlyssesSpanText(armed - CurrentEnd.GetValueOrDefault(now));
    }
}

public static class CommitmentChanges
{
    /// <summary>
    /// These bodies carry empty fields and serve only as input to ProtectedChanges.For. Any change
    /// other than password or recovery email is worded as setting a partner.
    /// </summary>
    public static ChangeNote UnlockNote(CredentialChange change) => change switch
    {
        CredentialChange.Password => ProtectedChanges.For(new ProtocolBody.ChangePassword(string.Empty, string.Empty)),
        CredentialChange.RecoveryEmail => ProtectedChanges.For(new ProtocolBody.SwitchRecoveryToAccount(string.Empty)),
        _ => ProtectedChanges.For(new ProtocolBody.SetPartner(string.Empty, string.Empty, string.Empty)),
    };

    /// <summary>How Ulysses shows up in a status note, which has to read the same as it does in the confirmation asked just before.</summary>
    public static ChangeNote UlyssesNote(bool extending) =>
        new(extending ? "Extend a Ulysses Contract" : "Start a Ulysses Contract", string.Empty);

    /// <summary>How lowering to a tier shows up in the note it is confirmed with.</summary>
    public static ChangeNote LowerTierNote(int tier) => new(CustomerCopy.CmLowerLabel(tier), string.Empty);

    /// <summary>
    /// This overload words the length as asked, even when EndToArm cuts it back. The string
    /// overload takes wording such as LengthText gives.
    /// </summary>
    public static ConfirmRequest UlyssesConfirm(ServiceStatus? status, bool extending, DateTimeOffset end, double length, UlyssesUnit unit, DateTimeOffset now) =>
        UlyssesConfirm(status, extending, end, CustomerCopy.CmUlyssesLengthText(length, unit), now);

    public static ConfirmRequest UlyssesConfirm(ServiceStatus? status, bool extending, DateTimeOffset end, string lengthText, DateTimeOffset now) =>
        ConfirmRequest.Danger(
            extending ? "Extend your Ulysses Contract?" : "Start your Ulysses Contract?",
            CustomerCopy.CmUlyssesConfirmBody(extending, end, lengthText, now),
            extending ? "Extend contract" : "Start contract",
            detail: UlyssesHolds(status),
            cancelText: "Not now",
            dialogId: extending ? "dlg-ulysses-extend" : "dlg-ulysses-seal");

    /// <summary>What the confirmation says Ulysses holds in place, against the shields and locks actually up right now.</summary>
    public static string UlyssesHolds(ServiceStatus? status)
    {
        var holds = new List<string>();
        // A missing status leaves the list empty, so the fallback sentence below is shown.
        if (status is not null)
        {
            var scopeNames = SchedulesView.ScopeNames;
            if (status.Shields.EarlyIntent)
            {
                holds.Add("Early Intent");
            }
            if (status.Shields.Distraction)
            {
                holds.Add("Distraction");
            }
            var watching = scopeNames.Where(item => status.Scopes.Has(item.Scope)).Select(static item => item.Name).ToList();
            // When every scope is watched, a single phrase stands in for the full list of names.
            holds.AddRange(watching.Count == scopeNames.Count ? ["every Distraction category"] : watching);
            var platforms = SchedulesView.PlatformNames.Where(item => status.Platforms.Has(item.Platform)).Select(static item => item.Name).ToList();
            // Platforms are mentioned only when at least one is blocked, and collapse to one
            // phrase when all are.
            if (platforms.Count > 0)
            {
                holds.Add(platforms.Count == SchedulesView.PlatformNames.Count ? "every platform block" : CustomerCopy.CmUlyssesHoldsPlatforms(platforms));
            }
            if (status.Settings.CoolOff.Enabled)
            {
                holds.Add("Cool Off");
            }
            if (status.SystemLockdown)
            {
                holds.Add("System Lockdown");
            }
            // Only tiers above 0 are listed as held.
            if (status.Tier >= 1)
            {
                holds.Add("your Commitment tier");
            }
        }
        // The fallback still tells the user that settings stay frozen, so the confirmation never
        // reads as if nothing changes.
        return holds.Count == 0
            ? "No shield or lock is on right now that it would hold in place, and settings stay frozen all the same."
            : CustomerCopy.CmUlyssesHolds(holds);
    }

    public static ConfirmRequest InviteCancelConfirm(PartnerInviteView invite)
    {
        ArgumentNullException.ThrowIfNull(invite);
        return ConfirmRequest.Danger(
            invite.Replacing ? CustomerCopy.CmInviteCancelChangeTitle(invite.Name) : CustomerCopy.CmInviteCancelTitle(invite.Name),
            invite.Replacing ? CustomerCopy.CmInviteCancelChangeBody(invite.Name) : CustomerCopy.CmInviteCancelBody(invite.Name),
            invite.CancelText,
            CustomerCopy.CmInviteCancelDetail(invite.Tier, invite.TierOnConfirm, invite.Current),
            invite.Replacing ? "Keep the change" : "Keep waiting",
            dialogId: "dlg-invite-cancel");
    }

    public static ConfirmRequest LockdownOffConfirm() => ConfirmRequest.Danger(
        "Turn off System Lockdown?",
        "Stopping and quitting will follow your tier alone, recent activity can be cleared again, and TalbeRia is no longer guarded against being ended from outside this window.",
        "Turn off",
        detail: null,
        cancelText: "Keep it on",
        dialogId: null);

    /// <summary>What resetting setup clears and what it leaves standing.</summary>
    public static ConfirmRequest ResetConfirm(DeviceCardView card)
    {
        ArgumentNullException.ThrowIfNull(card);
        return ConfirmRequest.Danger(
            "Reset setup?",
            "Clears your tier, the commitment delay, System Lockdown and any armed Youth profile, then starts setup again. Your password, contacts and schedules are kept, and your shields stay up.",
            "Reset setup",
            detail: card.ResetDetail,
            cancelText: "Keep my setup",
            dialogId: "dlg-reset");
    }

    public static ConfirmRequest QuitConfirm(DeviceCardView card)
    {
        ArgumentNullException.ThrowIfNull(card);
        return ConfirmRequest.Danger(
            "Quit TalbeRia?",
            "Every shield stops, including the Pornography Shield, and this window closes. Protection starts again when you open TalbeRia or Windows restarts.",
            "Quit",
            detail: card.QuitDetail,
            cancelText: "Keep shields up",
            dialogId: "dlg-quit");
    }
}

public sealed record CommitmentBadgeView(string Text, string Tip);
