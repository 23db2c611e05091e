using System;
using System.Collections.Generic;
using System.Linq;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The Customer's commitment settings, described: how long you wait before a weakening change
/// applies, who to go through, emergency access and recovery. Observation only: the values shown are
/// the Service's, and a control that can't change right now says so in place instead of being hidden.
/// </summary>
public sealed record CommitmentView : PageView
{
    /// <summary>The standard delays offered, starting with the open mode's 0.</summary>
    public static IReadOnlyList<ulong> StandardDelays { get; } = [0, 5, 15, 30, 60, 120, 240, 480, 720, 1440];

    public int Tier { get; init; }
    public string TierName { get; init; } = string.Empty;

    /// <summary>How freely the commitment can change right now.</summary>
    public CommitmentLock Lock { get; init; }

    /// <summary>A General session is open on the Service right now.</summary>
    public bool GeneralSession { get; init; }

    /// <summary>Whether a change that lowers protection is accepted right now (see <see cref="ChangeOpenAt"/>).</summary>
    public bool ChangeOpen { get; init; }

    public bool Frozen => Lock == CommitmentLock.Frozen;

    /// <summary>The state of the commitment itself. Independent of the settings freeze, so a freeze can
    /// cover an unlocked session until the freeze ends.</summary>
    public CommitmentLock CommitLock { get; init; }

    /// <summary>One plain-words sentence about how the commitment changes now.</summary>
    public string When { get; init; } = string.Empty;

    public LockedHoursView LockedHours { get; init; } = new LockedHoursView();

    /// <summary>The Service waits to unlock and locked hours are set as well, so the card explains what
    /// each needs before it eases.</summary>
    public bool BothNote { get; init; }

    /// <summary>A Youth profile is armed.</summary>
    public bool YouthArmed { get; init; }

    /// <summary>What the subtitle says once the tier name is in place.</summary>
    public string SubtitleTail { get; init; } = string.Empty;

    /// <summary>Whether the subtitle is shown; it follows whether the pages are shown.</summary>
    public bool ShowSubtitle => ShowPages;

    /// <summary>The fixed lead before the tier name on the subtitle line.</summary>
    public string SubtitleLead => "You are at ";

    public IReadOnlyList<TierRowView> TierRows { get; init; } = [];
    public ModeView Mode { get; init; } = new ModeView();
    public DelayView Delay { get; init; } = new DelayView();
    public PasswordCardView Password { get; init; } = new PasswordCardView();
    public PeopleView People { get; init; } = new PeopleView();
    public UlyssesCardView Ulysses { get; init; } = new UlyssesCardView();
    public LockdownCardView Lockdown { get; init; } = new LockdownCardView();
    public SupportView Support { get; init; } = new SupportView();

    /// <summary>
    /// A one-off line about this page (a change that can't be made yet). Empty when all is well.
    /// </summary>
    public string Notice { get; init; } = string.Empty;

    /// <summary>
    /// <see cref="Notice"/> couldn't be delivered yet and is waiting on the service, so the header shows
    /// it here instead of on the overview.
    /// </summary>
    public bool NoticeIsWaiting { get; init; }

    /// <summary>The commitment delay currently set, in minutes; 0 is the open mode.</summary>
    public ulong DelayMinutes => Delay.Minutes;

    /// <summary>
    /// Builds the page from one snapshot. The notice, delay and page flags come first so they show
    /// even when the snapshot has no status yet.
    /// </summary>
    public static CommitmentView From(PanelSnapshot snapshot)
    {
        // A null snapshot throws here rather than yielding an empty page.
        ArgumentNullException.ThrowIfNull(snapshot);
        // A notice already delivered on the device is blanked here so it isn't shown twice.
        // NoticeIsWaiting also needs a non-empty notice, so it is never true with nothing to show.
        var head = new CommitmentView
        {
            ShowPages = snapshot.ShowPages,
            ShowDisconnected = snapshot.ShowDisconnected,
            ServiceNotice = snapshot.ServiceNotice,
            Notice = snapshot.CommitmentNoticeOnDevice ? string.Empty : snapshot.CommitmentNotice,
            NoticeIsWaiting = !snapshot.CommitmentNoticeOnDevice && snapshot.CommitmentNoticeWaiting && snapshot.CommitmentNotice.Length > 0,
            Delay = new DelayView { Minutes = snapshot.DelayMinutes }
        };

        var status = snapshot.Status;
        if (status is null)
        {
            // With no status, the page keeps tier 0, no tier rows and default cards. Only the
            // notice, the delay minutes and the page flags are filled in.
            return head;
        }

        var generalSession = status.GeneralSessionOpen;
        var commitState = CommitLockOf(status);
        var state = LockOf(status);
        // Both unlock descriptions are worked out once and passed to every row and card, so each
        // badge on the page describes the same requirement.
        var need = CustomerCopy.CmNeed(status);
        var partnerNeed = CustomerCopy.CmPartnerNeed(status);
        // Tier values outside 0 to 2 are pinned to the nearest end for the name and the rows. For
        // example, a status tier of 5 is shown as Tier 2.
        var tier = Math.Clamp(status.Tier, 0, 2);
        var zone = snapshot.Zone;
        // Locked hours are told only whether the commitment itself is Locked. A settings freeze
        // doesn't count here.
        var lockedHours = LockedHoursView.From(status, snapshot.Now, zone, commitState == CommitmentLock.Locked, need);
        var view = head with
        {
            Tier = tier,
            TierName = CustomerCopy.Tier(tier),
            Lock = state,
            CommitLock = commitState,
            When = Holds.When(status, snapshot.Now, zone),
            LockedHours = lockedHours,
            BothNote = status.WaitsToUnlock && lockedHours.Rows.Count > 0,
            GeneralSession = generalSession,
            ChangeOpen = ChangeOpenAt(status),
            YouthArmed = status.YouthArmed,
            SubtitleTail = state == CommitmentLock.Frozen
                    ? "Your protection is locked, so nothing that lowers it is accepted until the lock ends. Your tier, password and contacts still follow your tier's rules."
                    : status.Tier == 0
                        ? "Every change applies at once. Raise your tier when you want lowering protection to take more than a click."
                        : state == CommitmentLock.Session
                            ? "Settings are unlocked. Tier, password and contact changes still ask you to confirm, and each one ends the session."
                            : CustomerCopy.CmSubtitleLocked(need)
        };

        // Always three rows, tiers 0, 1 and 2. From Tier 2 upward every row describes the
        // partner's requirement instead of the general one.
        var rows = new List<TierRowView>();
        rows.AddRange(
            Enumerable.Range(0, 3).Select(
                t => TierRow(t, status, commitState, status.Tier >= 2 ? partnerNeed : need)));
        view = view with { TierRows = [.. rows] };

        // The cards read the same status, but the delay card uses the snapshot's draft minutes,
        // not the status delay.
        view = view with
        {
            Mode = ModeView.From(status),
            Delay = DelayRow(status, snapshot.DelayMinutes, commitState, need),
            Password = PasswordCard(status, commitState, need),
            People = PeopleCard(status, commitState, need, partnerNeed),
            Ulysses = UlyssesCard(status),
            Lockdown = LockdownCard(status, state, need),
            Support = SupportView.From(status),
        };
        return view;
    }

    /// <summary>
    /// The state of the commitment for the sentence about how it changes at any time but Ulysses: locked
    /// when the Service holds its own commitment, unlocked while it doesn't. A freeze is the settings;
    /// <see cref="LockOf"/> overlays it where the whole page is meant instead.
    /// </summary>
    public static CommitmentLock CommitLockOf(ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        // Tier 0 is checked before the session, so Tier 0 reads Free even while a General session
        // is open.
        if (status.Tier == 0)
        {
            return CommitmentLock.Free;
        }
        // An open General session isn't a commitment, so there is none to lock.
        if (status.GeneralSessionOpen)
        {
            return CommitmentLock.Session;
        }
        return CommitmentLock.Locked;
    }

    /// <summary>
    /// The whole-page state of the commitment: the freeze first, so a freeze covers an unlocked session
    /// until it ends, then the commitment itself.
    /// </summary>
    public static CommitmentLock LockOf(ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        // Either freeze flag is enough. It outranks Session and Locked, so an unlocked session
        // still shows as Frozen.
        return status.SettingsFreeze || status.Lock == LockState.SettingsFreeze
            ? CommitmentLock.Frozen
            : CommitLockOf(status);
    }

    /// <summary>
    /// Whether a change that lowers protection is accepted right now: during a General session, on
    /// Tier 2 while no partner is saved, and on Tier 1 without a password and without a delay.
    /// Advisory only: the Service re-checks and refuses.
    /// </summary>
    public static bool ChangeOpenAt(ServiceStatus status)
    {
        // The second test is true only at Tier 2 or above with no partner saved. The third needs
        // exactly Tier 1, no password and a delay of 0 ms. Without an open session, Tier 0 matches
        // none of the three.
        ArgumentNullException.ThrowIfNull(status);
        return status.GeneralSessionOpen
            || status is not null && !(status.Tier < 2 || status.PartnerSaved)
            || status is not null && status.Tier == 1 && !status.PasswordSet && status.DelayMs == 0;
    }

    /// <summary>
    /// The badge a locked control wears, or null once unlocked. <paramref name="direction"/>
    /// is what unlocking applies: lowering settings, shortening the delay, taking the password away.
    /// Freeze badges read Frozen instead.
    /// </summary>
    public static CommitmentBadgeView Badge(CommitmentLock state, string direction, string need) => state switch
    {
        CommitmentLock.Locked => new CommitmentBadgeView(direction, CustomerCopy.CmBadgeTip(need)),
        CommitmentLock.Frozen => new CommitmentBadgeView("Frozen", "Refused until the freeze ends."),
        _ => null
    };

    /// <summary>
    /// One row of the tier ladder. The current tier gets no action. Higher tiers offer Raise, and
    /// lower tiers offer Lower, which is the only action that can wear a badge.
    /// </summary>
    private static TierRowView TierRow(int tier, ServiceStatus status, CommitmentLock state, string need)
    {
        // Clamped so a status tier above 2 still marks row 2 as current, and rows 0 and 1 then
        // offer Lower.
        var current = Math.Clamp(status.Tier, 0, 2);
        var action = tier == current ? TierRowAction.None : tier > current ? TierRowAction.Raise : TierRowAction.Lower;
        // A pending partner change that raises to 2 on confirmation shows as queued instead of
        // offering Raise.
        if (tier == 2 && current < 2 && status.PartnerPending is { } pendingHere)
        {
            return pendingHere.TierOnConfirm
                ? new TierRowView
                {
                    Tier = tier,
                    Name = CustomerCopy.Tier(tier),
                    What = CustomerCopy.CmTierWhat(tier),
                    Takes = CustomerCopy.CmTakesQueued(pendingHere.Name, current),
                    QueuedTag = "Queued"
                }
                : new TierRowView
                {
                    Tier = tier,
                    Name = CustomerCopy.Tier(tier),
                    What = CustomerCopy.CmTierWhat(tier),
                    Action = TierRowAction.Raise,
                    ActionText = CustomerCopy.CmRaiseTo(tier),
                    Takes = CustomerCopy.CmTakesRaisePending(pendingHere.Name)
                };
        }
        return new TierRowView
        {
            Tier = tier,
            Name = CustomerCopy.Tier(tier),
            What = CustomerCopy.CmTierWhat(tier),
            IsCurrent = action == TierRowAction.None,
            Action = action,
            ActionText = action switch
            {
                TierRowAction.Raise => CustomerCopy.CmRaiseTo(tier),
                TierRowAction.Lower => CustomerCopy.CmLowerTo(tier),
                _ => string.Empty
            },
            Takes = action switch
            {
                TierRowAction.Raise => CustomerCopy.CmTakesRaise(tier, tier >= 1 && !status.PasswordSet),
                TierRowAction.Lower => state == CommitmentLock.Session
                    ? "Settings are unlocked, so you can lower it now."
                    : CustomerCopy.CmTakesLower(need),
                _ => string.Empty
            },
            Badge = action == TierRowAction.Lower ? Badge(state, "To lower", need) : null
        };
    }

    /// <summary>The commitment delay: a wait between asking and acting. It is not used with the
    /// partner's code. <paramref name="picked"/> is the delay the page's draft holds;
    /// <paramref name="state"/> and <paramref name="need"/> drive the badge on shortening.</summary>
    private static DelayView DelayRow(ServiceStatus status, ulong picked, CommitmentLock state, string need)
    {
        // Integer division drops partial minutes: 90000 ms gives 1 minute.
        var currentMinutes = status.DelayMs / 60000;
        // The current and draft delays are merged into the standard list so an off-list value
        // still appears. Duplicates are dropped and the list is sorted. For example, a current 45
        // and a draft of 5 give 0, 5, 15, 30, 45, 60 and so on.
        var options = StandardDelays
            .Append(currentMinutes)
            .Append(picked)
            .Distinct()
            .Order()
            .Select(minutes => new DelayOptionView(minutes, CustomerCopy.CmDelayOption(minutes)))
            .ToList();
        // Arm order matters. Tier 0 wins even with partner-code-only set. Partner-code-only then
        // forces Minutes to 0 whatever the draft holds. Tiers 2 and up differ from Tier 1 only in
        // the help text.
        return status switch
        {
            { Tier: 0 } => new DelayView
            {
                Mode = DelayMode.Unavailable,
                Help = "The commitment delay belongs to Tier 1. Raise to Tier 1 to set a wait of up to 24 hours.",
                Options = options,
                Minutes = picked
            },
            { PartnerCodeOnly: true } => new DelayView
            {
                Mode = DelayMode.NotUsed,
                Help = "Your partner's code takes the place of a wait.",
                Tag = "Not used with this mode",
                Options = options,
                Minutes = 0
            },
            { Tier: >= 2 } => new DelayView
            {
                Mode = DelayMode.Choose,
                Help = "A wait before a change you unlock applies.",
                Options = options,
                Minutes = picked,
                Badge = currentMinutes > 0 ? Badge(state, "To shorten", need) : null
            },
            _ => new DelayView
            {
                Mode = DelayMode.Choose,
                Help = "How long you wait between asking to unlock and choosing Activate. It can't be skipped.",
                Options = options,
                Minutes = picked,
                Badge = currentMinutes > 0 ? Badge(state, "To shorten", need) : null
            }
        };
    }

    /// <summary>
    /// The change, recovery and forgot controls need Tier 1 or higher. Below that, only the set
    /// field is shown.
    /// </summary>
    private static PasswordCardView PasswordCard(ServiceStatus status, CommitmentLock state, string need)
    {
        // When no lockout time is reported it counts as 0, so changing the password stays enabled.
        var lockout = status.PasswordLockoutRemainingMs ?? 0;
        var change = status.Tier >= 1;
        // A reset counts only while no password is saved. Once a new one is set, the card returns
        // to the normal path.
        var reset = status.PasswordResetPending && !status.PasswordSet;
        return new PasswordCardView
        {
            Saved = status.PasswordSet,
            Tag = status.PasswordSet ? "Saved" : "Not set",
            LockoutLeftMs = lockout,
            RowLabel = reset
                ? "Set a new master password"
                : status.PasswordSet ? "Your master password" : "No master password yet",
            RowHelp = reset
                ? "Your master password was reset with a support code. Set a new one to finish. Your tier, your delay and every lock stay as they are."
                : CustomerCopy.CmPasswordHelp(status),
            Badge = change && !reset ? Badge(state, "To change", need) : null,
            // The set field is shown below Tier 1, or when a support code has reset the password.
            ShowSet = !change || reset,
            SetText = status.PasswordSet ? "Set a new password" : "Set master password",
            SetIsPrimary = !status.PasswordSet,
            // Changing the saved password is disabled while its lockout runs.
            ShowChange = change && !reset,
            ChangeEnabled = lockout == 0,
            ShowRecovery = change,
            // Not offered on the reset path.
            ShowForgot = change && !reset,
            ResetPending = reset,
            ForgotHelp = CustomerCopy.CmForgotHelp(status)
        };
    }

    /// <summary>
    /// The badge is built once and shared by the Tier 1 and Tier 2 people views. From Tier 2 it
    /// describes the partner's requirement.
    /// </summary>
    private static PeopleView PeopleCard(ServiceStatus status, CommitmentLock state, string need, string partnerNeed)
    {
        var tier = Math.Clamp(status.Tier, 0, 2);
        var badge = Badge(state, "To change", tier >= 2 ? partnerNeed : need);
        // Keeps the tier-specific fields from PeopleByTier and layers on the messages and rows
        // common to every tier.
        return PeopleByTier(status, tier, badge) with
        {
            Invite = PartnerInviteView.From(status),
            ChangeRefused = status is not null && status.PartnerChangeRefused && status.PartnerHint is null
                ? "The partner change didn't go through. Ask your current partner for a new code and try again."
                : string.Empty,
            Hint = status is not null && status.PartnerHint is { } hint && status.PartnerPending is null
                ? CustomerCopy.CmPartnerHint(hint)
                : string.Empty,
            RecoveryRefused = status.RecoveryChangeRefused
                ? "The recovery email change didn't go through. Try again, or contact support if it keeps happening."
                : string.Empty,
            Silence = SilenceRow(status, tier, state, need),
            Alerts = AlertsRow(status, tier, state, partnerNeed)
        };
    }

    /// <summary>The partner alerts row. Tier 2 only; below it they are hidden.</summary>
    private static AlertsView AlertsRow(ServiceStatus status, int tier, CommitmentLock state, string need)
    {
        // Below Tier 2 an empty, hidden row is returned, even if alert settings exist.
        if (tier < 2)
        {
            return new AlertsView();
        }
        var alerts = status.PartnerAlerts;
        // When no alert settings are reported, alerts read as off, and Details falls back to true.
        var on = alerts is { On: true };
        return new AlertsView
        {
            Show = true,
            Help = CustomerCopy.CmAlertsHelp(status.PartnerName),
            On = on,
            // Turning them off lowers protection, so it wears the badge.
            Badge = on ? Badge(state, "To turn off", need) : null,
            Waiting = alerts is { On: true, State: AlertsState.Waiting }
                ? CustomerCopy.CmAlertsWaiting(status.PartnerName)
                : string.Empty,
            Declined = alerts is { On: false, State: AlertsState.Declined }
                ? CustomerCopy.CmAlertsDeclined(status.PartnerName)
                : string.Empty,
            ShowDetails = on,
            Details = alerts?.Details ?? true
        };
    }

    /// <summary>The silence-viewing row, by tier.</summary>
    private static SilenceView SilenceRow(ServiceStatus status, int tier, CommitmentLock state, string need)
    {
        // Capped at 30, so a stored 45 shows as 30. The same capped value feeds the help text and
        // the badge test.
        var value = Math.Min(status.SilenceAlertDays, (byte)30);
        return tier < 2
            ? new SilenceView
            {
                Mode = SilenceMode.NotUsed,
                Label = CustomerCopy.CmSilenceLabel(null, false),
                Help = CustomerCopy.CmSilenceHelpNotUsed(status.PartnerPending, value),
                Tag = "Used at Tier 2",
                Days = value
            }
            : new SilenceView
            {
                Mode = SilenceMode.Choose,
                Label = CustomerCopy.CmSilenceLabel(status.PartnerName, true),
                Help = CustomerCopy.CmSilenceHelp(status.PartnerName),
                Days = value,
                Options = SilenceView.AllOptions,
                Badge = value > 0 ? Badge(state, "To lengthen", need) : null
            };
    }

    /// <summary>
    /// The tier is already clamped, so the last arm covers exactly Tier 2.
    /// </summary>
    private static PeopleView PeopleByTier(ServiceStatus status, int tier, CommitmentBadgeView badge) => tier switch
    {
        0 => new PeopleView
        {
            Mode = PeopleMode.None,
            Title = CustomerCopy.CmPeopleTitle(0),
            Line = "Tier 0 needs no contacts. You add them when you raise your tier."
        },
        1 => new PeopleView
        {
            Mode = PeopleMode.Recovery,
            Title = CustomerCopy.CmPeopleTitle(1),
            RecoveryLine = status.Recovery is { } recovery ? CustomerCopy.RecoveryGoesTo(recovery) : string.Empty,
            OffersAccountSwitch = status.Recovery is { IsAccount: false },
            Badge = badge,
            DisplayNameDesc = CustomerCopy.CmDisplayNameDesc(1, null, null)
        },
        _ => new PeopleView
        {
            Mode = PeopleMode.Partner,
            Title = CustomerCopy.CmPeopleTitle(2),
            // Falls back to the hinted partner before one is saved.
            PartnerName = status.PartnerName ?? status.PartnerHint?.Name ?? string.Empty,
            PartnerMasked = EmailMask.Of(status.PartnerMasked ?? status.PartnerHint?.Masked),
            PartnerFacts = CustomerCopy.CmPartnerFacts(status.PartnerName ?? status.PartnerHint?.Name, status.PartnerMode),
            ModeTag = CustomerCopy.CmModeTitle(status.PartnerMode),
            Badge = badge,
            DisplayNameDesc = CustomerCopy.CmDisplayNameDesc(2, status.PartnerName ?? status.PartnerHint?.Name, null)
        }
    };

    private static UlyssesCardView UlyssesCard(ServiceStatus status)
    {
        // A cap of 0 means none is reported, and the card then uses 7 days.
        var capDays = status.UlyssesCapDays > 0 ? status.UlyssesCapDays : 7;
        // Any remaining value, including 0, shows the card as Sealed. Only a missing value shows
        // it as Not sealed.
        return status switch
        {
            { UlyssesRemainingMs: ulong left } => new UlyssesCardView
            {
                Sealed = true,
                Paused = status.UlyssesPaused,
                Tag = "Sealed",
                LeftMs = left,
                Facts = CustomerCopy.CmUlyssesFacts,
                CapDays = capDays
            },
            _ => new UlyssesCardView
            {
                Tag = "Not sealed",
                SealEnabled = true,
                Note = "No password is needed to start or extend one. It can never be shortened or ended early.",
                CapDays = capDays
            }
        };
    }

    private static LockdownCardView LockdownCard(ServiceStatus status, CommitmentLock state, string need)
    {
        // At Tier 0 the lockdown flag isn't read, so the card shows Off and stays disabled.
        if (status.Tier == 0)
        {
            return new LockdownCardView
            {
                Tag = "Needs Tier 1 or higher",
                Why = "Off. Tier 0 has no password for it to ask for."
            };
        }
        var on = status.SystemLockdown;
        return new LockdownCardView
        {
            On = on,
            Enabled = true,
            Heading = on ? "While it is on:" : "When you turn it on:",
            Facts = CustomerCopy.CmLockdownFacts,
            YouthNote = status.YouthArmed
                ? "A Youth profile is armed, so stopping and quitting already need an unlock, whatever this switch says."
                : string.Empty,
            Badge = on ? Badge(state, "To turn off", need) : null
        };
    }
}
