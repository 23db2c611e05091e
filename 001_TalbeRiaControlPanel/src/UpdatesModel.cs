/*
 * Turns a panel snapshot into the immutable view record that the Updates page binds to. From takes
 * the snapshot's status, together with extras the service does not supply and a single
 * caller-chosen time, and passes them to UpdateBody, which picks a card from the update phase.
 * When a version is available but no other card applies, Manual builds the hand-install card with
 * numbered steps and an unlock action taken from UnlockFor. Every card starts from a base view and
 * is refined through `with` copies, so any property a card leaves unset keeps its initializer
 * default.
 */
using System;
using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

/// <summary>The inputs the service does not carry: the date of the last check and whether an
/// update that is ready may be installed on request.</summary>
public sealed record UpdatesExtras
{
    /// <summary>
    /// When null, the up-to-date card falls back to its generic text instead of saying when the
    /// last check happened.
    /// </summary>
    public DateTimeOffset? LastCheckedAt { get; init; }
    /// <summary>
    /// Gates both ShowInstall and InstallNote on the Ready card; when false, the Ready card has no
    /// install button and an empty note.
    /// </summary>
    public bool InstallOnRequest { get; init; }

    /// <summary>
    /// One shared instance with a null date and false install flag, used by the single-argument
    /// From, so views built that way never offer an install button.
    /// </summary>
    public static UpdatesExtras None { get; } = new();
}

/// <summary>The Updates page's projection of a snapshot.</summary>
public sealed record UpdatesView
{
    public bool ControlsEnabled { get; init; }
    /// <summary>
    /// These defaults are what a view shows when From returns early on a null status: up to date,
    /// with a success icon.
    /// </summary>
    public UpdateKind Update { get; init; } = UpdateKind.UpToDate;
    public PhaseIcon PhaseIcon { get; init; } = PhaseIcon.Success;
    public string PhaseTitle { get; init; } = string.Empty;
    public string PhaseBody { get; init; } = string.Empty;

    /// <summary><c>HasPhaseBody</c> — an empty body is no body.</summary>
    public bool HasPhaseBody => PhaseBody.Length > 0;

    public bool ShowProgress { get; init; }
    /// <summary>
    /// Defaults to true; only the Downloading card with a known percent sets it to false.
    /// </summary>
    public bool ProgressIndeterminate { get; init; } = true;
    /// <summary>
    /// Holds the service's DownloadPercent as given, and stays 0 when the percent is unknown.
    /// </summary>
    public double ProgressValue { get; init; }
    public bool ShowCheckUpdates { get; init; }
    public bool CheckUpdatesIsPrimary { get; init; }
    public bool CheckUpdatesIsQuiet { get; init; }
    // False while a check, download, verification or install is already running.
    public bool UpdateCheckEnabled { get; init; } = true;
    public bool ShowInstall { get; init; }
    public string InstallNote { get; init; } = string.Empty;
    public bool IsManual => Update is UpdateKind.Manual;
    public string ManualLead { get; init; } = string.Empty;
    public string ManualWhy { get; init; } = string.Empty;
    public ViewList<ManualStep> ManualSteps { get; init; } = ViewList<ManualStep>.Empty;
    public string ManualParagraph { get; init; } = string.Empty;
    public UnlockAction Unlock { get; init; }

    /// <summary>Whether the manual card shows an unlock button.</summary>
    public bool ShowUnlock => Unlock != UnlockAction.None;

    public string UnlockText { get; init; } = string.Empty;
    /// <summary>
    /// Manual makes the download button primary only when it offers no unlock action.
    /// </summary>
    public bool DownloadIsPrimary { get; init; } = true;

    /// <summary>Project a snapshot at the snapshot's own time in its zone.</summary>
    public static UpdatesView From(PanelSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        // Converts the snapshot's own instant into its zone, so relative times on the card are
        // computed against the same clock the snapshot was taken on.
        return From(snapshot, UpdatesExtras.None, TimeZoneInfo.ConvertTime(snapshot.Now, snapshot.Zone));
    }

    /// <summary>Project a snapshot under one <paramref name="now"/>, the caller's.</summary>
    public static UpdatesView From(PanelSnapshot snapshot, UpdatesExtras extras, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(extras);
        // ControlsEnabled is set before the null check, so even the empty view returned for a
        // missing status carries it.
        var view = new UpdatesView { ControlsEnabled = snapshot.ShowPages };
        var status = snapshot.Status;
        if (status is null)
        {
            return view;
        }

        var stalled = snapshot.UpdateCheckStalled;
        return UpdateBody(view, status, extras, now, stalled);
    }

    /// <summary>The action that gets the customer past the lock, in the order the checks run.</summary>
    public static UnlockAction UnlockFor(ServiceStatus status)
    {
        ArgumentNullException.ThrowIfNull(status);
        // The checks run in priority order. For example, a status with both PartnerCodeOnly and
        // ActivateEnabled set yields Unlock, not Activate.
        if (status.PartnerCodeOnly)
        {
            return UnlockAction.Unlock;
        }

        if (status.ActivateEnabled)
        {
            return UnlockAction.Activate;
        }

        // Only a wait that is Waiting or Ready counts here; a null UnlockWait or any other phase
        // falls through to the delay check.
        if (status.UnlockWait is { Phase: WaitPhase.Waiting or WaitPhase.Ready })
        {
            return UnlockAction.SeeWait;
        }

        // A positive delay means the customer must request the unlock. DelayMs of 0 means they can
        // unlock directly.
        return status.DelayMs > 0 ? UnlockAction.Request : UnlockAction.Unlock;
    }

    private static UpdatesView UpdateBody(
        UpdatesView view, ServiceStatus status, UpdatesExtras extras, DateTimeOffset now, bool stalled)
    {
        var u = status.Update;
        // A null Update yields empty versions and Idle, which reaches the default branch with
        // nothing available, so the card shows as up to date.
        var available = u?.AvailableVersion ?? "";
        var current = u?.CurrentVersion ?? "";
        var download = u?.Phase ?? UpdatePhase.Idle;

        // A check that stalled is shown as a failed check.
        if (download is UpdatePhase.Checking && stalled)
        {
            // Clearing the available version sends the stalled check into the CheckFailed case
            // rather than the Failed-update case.
            download = UpdatePhase.Failed;
            available = "";
        }

        // Computed after the stall conversion, so a stalled check counts as idle and re-enables
        // the check button; only the four running phases disable it.
        var idle = download is not (UpdatePhase.Checking or UpdatePhase.Downloading
            or UpdatePhase.Verifying or UpdatePhase.Installing);
        view = view with { UpdateCheckEnabled = idle };

        switch (download)
        {
            // The guarded case must come before the plain Failed case. A failure with no available
            // version is a failed check; a failure with a version is a failed update.
            case UpdatePhase.Failed when available.Length == 0:
                return view with
                {
                    Update = UpdateKind.CheckFailed,
                    PhaseIcon = PhaseIcon.Error,
                    PhaseTitle = "Couldn't check for updates. Try again later.",
                    PhaseBody = "Protection is unchanged. TalbeRia also checks by itself.",
                    ShowCheckUpdates = true,
                    CheckUpdatesIsPrimary = true
                };

            case UpdatePhase.Failed:
                return view with
                {
                    Update = UpdateKind.Failed,
                    PhaseIcon = PhaseIcon.Error,
                    PhaseTitle = "The update did not finish",
                    PhaseBody = CustomerCopy.SubscriptionFailedBody(current),
                    ShowCheckUpdates = true,
                    CheckUpdatesIsPrimary = true
                };

            case UpdatePhase.Checking:
                return view with
                {
                    Update = UpdateKind.Checking,
                    PhaseIcon = PhaseIcon.Ring,
                    PhaseTitle = "Checking for updates…"
                };

            case UpdatePhase.Downloading:
                // A null percent gives an indeterminate bar with value 0; a known percent such as
                // 40 gives a determinate bar at 40.
                var percent = u?.DownloadPercent;
                return view with
                {
                    Update = UpdateKind.Downloading,
                    PhaseIcon = PhaseIcon.Refresh,
                    PhaseTitle = CustomerCopy.SubscriptionDownloadingTitle(available, percent),
                    PhaseBody = "Your shields stay up while it downloads.",
                    ShowProgress = true,
                    ProgressIndeterminate = percent is null,
                    ProgressValue = percent ?? 0
                };

            case UpdatePhase.Verifying:
                return view with
                {
                    Update = UpdateKind.Verifying,
                    PhaseIcon = PhaseIcon.Ring,
                    PhaseTitle = "Checking the download…",
                    PhaseBody = "TalbeRia makes sure it is the signed release before it installs it. Your shields stay up.",
                    ShowProgress = true,
                    ProgressIndeterminate = true
                };

            case UpdatePhase.Ready:
                return view with
                {
                    Update = UpdateKind.Ready,
                    PhaseIcon = PhaseIcon.Success,
                    PhaseTitle = CustomerCopy.SubscriptionReadyTitle(available),
                    PhaseBody = "Installing takes a minute or two. This window closes and opens again by itself.",
                    ShowInstall = extras.InstallOnRequest,
                    InstallNote = extras.InstallOnRequest ? "Your shields stay up until you do." : ""
                };

            case UpdatePhase.Installing:
                return view with
                {
                    Update = UpdateKind.Installing,
                    PhaseIcon = PhaseIcon.Ring,
                    PhaseTitle = CustomerCopy.SubscriptionInstallingTitle(available),
                    PhaseBody = "TalbeRia will close and reopen in a moment.",
                    ShowProgress = true,
                    ProgressIndeterminate = true
                };

            default:
            {
                // Reached for Idle and any phase not listed above. With no available version the
                // card is up to date; otherwise the update must be installed by hand.
                if (available.Length == 0)
                {
                    return view with
                    {
                        Update = UpdateKind.UpToDate,
                        PhaseIcon = PhaseIcon.Success,
                        PhaseTitle = "TalbeRia is up to date",
                        PhaseBody = extras.LastCheckedAt is { } at
                            ? CustomerCopy.SubscriptionUpToDateBody(at, now)
                            : "TalbeRia also checks by itself.",
                        ShowCheckUpdates = true
                    };
                }

                return Manual(view, status, available, now);
            }
        }
    }

    /// <summary>The card for an update the customer downloads and runs by hand, with the steps and
    /// the unlock or preparation it needs first.</summary>
    private static UpdatesView Manual(
        UpdatesView view, ServiceStatus status, string available, DateTimeOffset now)
    {
        // Either the explicit freeze flag or a SettingsFreeze lock counts as frozen.
        var frozen = status.SettingsFreeze || status.Lock == LockState.SettingsFreeze;
        var subscription = status.Tier >= 1;
        var sessionOpen = status.GeneralSessionOpen;
        var canPrepare = subscription && !frozen;

        // Without a subscription, or while frozen, there is nothing to unlock. An open session
        // goes straight to Prepare; otherwise UnlockFor decides. For example, at Tier 1 with no
        // session, DelayMs 0 and no other flags, UnlockFor returns Unlock, which the next step
        // turns into Prepare.
        var unlock = !canPrepare
            ? UnlockAction.None
            : sessionOpen ? UnlockAction.Prepare : UnlockFor(status);
        // On this card a plain unlock is presented as preparing the install, so the button reads
        // "Install a downloaded update".
        if (unlock == UnlockAction.Unlock)
        {
            unlock = UnlockAction.Prepare;
        }

        var steps = new List<ManualStep>
        {
            new(1, "Download the installer", "from talberia.com/download.")
        };
        if (canPrepare)
        {
            if (unlock == UnlockAction.Prepare)
            {
                // With a session open, the step shows the session's remaining time, using 0 when
                // Session is null. Without one, it says what unlocking will need.
                steps.Add(sessionOpen
                    ? new(2, "Press Install a downloaded update.",
                        CustomerCopy.SubscriptionManualStepPrepared(CustomerCopy.Left(status.Session?.RemainingMs ?? 0ul)))
                    : new(2, "Press Install a downloaded update.",
                        CustomerCopy.SubscriptionManualStepPrepare(Need(status))));
            }
            else
            {
                // Reached for Activate, Request or SeeWait: the customer has to get past the lock
                // before preparing.
                steps.Add(new(2, "Unlock settings first.", CustomerCopy.SubscriptionManualStepUnlock(Need(status))));
            }
        }

        // The last step number follows the list: 3 when a preparation step was added, 2 otherwise.
        steps.Add(new(steps.Count + 1, "Run it.",
            canPrepare
                ? "Your settings, your schedules and your commitment are kept. Setup closes this window, and the update carries on."
                : "Your settings, your schedules and your commitment are kept."));

        return view with
        {
            Update = UpdateKind.Manual,
            PhaseIcon = PhaseIcon.Info,
            PhaseTitle = CustomerCopy.SubscriptionManualTitle(available),
            ManualLead = "This update must be downloaded from talberia.com.",
            ManualWhy = "Our installers are not signed yet, so TalbeRia can't install this one for you. Until they are, an update takes these steps:",
            ManualSteps = new ViewList<ManualStep>(steps),
            ManualParagraph = frozen
                ? CustomerCopy.SubscriptionManualFrozen(FreezeEnds(status, now))
                : subscription
                    ? "Install a downloaded update keeps one update ready for 10 minutes. It works once, only with the installer from talberia.com, and the PC needs an internet connection to check it. If the installer says to unlock first, come back here and press it again."
                    : "At Tier 0 there is nothing to unlock: download it and run it.",
            Unlock = unlock,
            UnlockText = UnlockWords(unlock),
            DownloadIsPrimary = unlock == UnlockAction.None,
            ShowCheckUpdates = true,
            CheckUpdatesIsQuiet = true
        };
    }

    /// <summary>
    /// None, and any value not listed, yields an empty label.
    /// </summary>
    private static string UnlockWords(UnlockAction action) => action switch
    {
        UnlockAction.Prepare => "Install a downloaded update",
        UnlockAction.Unlock => "Unlock settings",
        UnlockAction.Request => "Request unlock",
        UnlockAction.SeeWait => "See the wait",
        UnlockAction.Activate => "Activate",
        _ => string.Empty
    };

    /// <summary>What the customer needs to unlock, in the words the sentence continues with: the
    /// partner from Tier 2 up, a request where Tier 1 has a delay, otherwise the master password.</summary>
    private static string Need(ServiceStatus? status) => status switch
    {
        { Tier: >= 2 } => CustomerCopy.SubscriptionNeedPartner(status.PartnerName),
        { Tier: 1, DelayMs: > 0 } => CustomerCopy.SubscriptionNeedRequest(status.DelayMs),
        _ => "your master password"
    };

    private static string FreezeEnds(ServiceStatus status, DateTimeOffset now)
    {
        // A null remaining time falls back to a phrase that still completes the freeze sentence.
        if (status.UlyssesRemainingMs is not { } remaining)
        {
            return "it ends";
        }

        // The end is now plus the remaining milliseconds, so 90000 ms gives an instant 90 seconds
        // after now, worded relative to now.
        return CustomerCopy.SubscriptionWhen(now.AddMilliseconds(remaining), now);
    }
}
