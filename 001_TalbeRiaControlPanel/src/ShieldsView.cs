/*
 * Turns a PanelSnapshot into an immutable, display-ready description of the Shields page. From
 * reads the snapshot's service status, which may be null, and its settings, falling back to
 * SettingsStatus.Initial. It fills each field through private helpers: LockOf for the lock badge
 * and subtitle, YouthOf for the Youth card, PlatformBoxesOf for the platform ticks and
 * StrictMinutesOf for the strict chip. Lock, confirm and freeze values are derived only when the
 * snapshot shows pages, while shield, platform and Youth values come from the status either way.
 * ConfirmRequestFor, FreezeWhatOf, NeedOf and IsFrozen are public and can be called without
 * building a view.
 */
namespace TalbeRia.ControlPanel;

/// <summary>The state of Shields.</summary>
public sealed record ShieldsView : PageView
{
   public ShieldsLock Lock { get; init; }

   /// <summary>
   /// True for the Frozen and Locked states; LockOf returns Hidden when pages are not shown, at
   /// Tier 0, or while a general session is open.
   /// </summary>
   public bool ShowBadges => Lock != ShieldsLock.Hidden;

   public string BadgeTip { get; init; } = string.Empty;

   public string SubtitleLead { get; init; } = string.Empty;

   public string Subtitle { get; init; } = string.Empty;

   public bool ConfirmFirst { get; init; }

   /// <summary>
   /// Set only while frozen, and copied from UlyssesRemainingMs, so it stays null during a freeze
   /// that has no Ulysses time, such as one caused by locked hours.
   /// </summary>
   public ulong? FreezeRemainingMs { get; init; }

   public string FreezeWhat { get; init; } = string.Empty;

   public bool ShowFirstRun { get; init; }

   public bool Pornography { get; init; }

   public bool EarlyIntent { get; init; }

   /// <summary>How the Early Intent Shield line reads, on or off.</summary>
   public string EarlyIntentDescription => !EarlyIntent
      ? "Off. The Pornography Shield stays on."
      : "Closes a page heading toward sexual content, before it turns explicit.";

   /// <summary>
   /// This default uses the built-in trip line, follows the recommendation and hides categories;
   /// From always replaces it with the snapshot's sensitivity and the service's recommended lines.
   /// </summary>
   public SensitivityView EarlyIntentLine { get; init; } = SensitivityView.From(ShieldId.EarlyIntent, Sensitivity.FromMilli(TripLines.Defaults.EarlyIntentMilli), null, true, false);

   public bool EarlyIntentGrace { get; init; }

   public int EarlyIntentStrictMinutes { get; init; }

   /// <summary>
   /// Yields an empty chip for zero or negative minutes, which is what StrictMinutesOf returns
   /// whenever the strict window is not running.
   /// </summary>
   public string EarlyIntentStrictChip => EarlyIntentStrictMinutes <= 0
      ? string.Empty
      : CustomerCopy.ShieldsEarlyIntentStrictChip(EarlyIntentStrictMinutes);

   public int EarlyIntentSensitivity { get; init; }

   /// <summary>Whether any platform box is ticked, by your own setting or by a schedule.</summary>
   public bool PlatformsTileOn => PlatformBoxes.Any(box => box.On);

   public string ScrollTarget { get; init; } = string.Empty;

   public ProposalView? EarlyIntentProposal { get; init; }

   public ProposalView? DistractionProposal { get; init; }

   public DistractionView Way { get; init; } = new DistractionView();

   public SensitivityView DistractionLine { get; init; } = SensitivityView.From(ShieldId.Distraction, Sensitivity.FromMilli(TripLines.Defaults.DistractionMilli), null, true, false);

   public int DistractionSensitivity { get; init; }

   public double GraceSeconds { get; init; }

   public string YouthTag { get; init; } = string.Empty;

   public bool YouthArmed { get; init; }

   public string YouthButton { get; init; } = "Set up Youth";

   public string YouthLine { get; init; } = string.Empty;

   public string YouthName => YouthButton + ", Youth Shields";

   public bool CoolOff { get; init; }

   public int CoolCount { get; init; }

   public int CoolWindowMinutes { get; init; }

   public int CoolBlockMinutes { get; init; }

   public string CoolOffOffLine { get; init; } = string.Empty;

   public bool Reveal { get; init; }

   public string RevealOffLine { get; init; } = "Off. When on, each new page stays behind frosted glass until it's been checked.";

   public PlatformFlags Platforms { get; init; } = PlatformFlags.None;

   public ValueList<PlatformBox> PlatformBoxes { get; init; } = ValueList<PlatformBox>.Empty;

   public string? PlatformsHeldLine { get; init; }

   public ValueList<ExcludedRow> ExcludedRows { get; init; } = ValueList<ExcludedRow>.Empty;

   /// <summary>
   /// Fullness is decided by ExcludedAppsView from the row count alone.
   /// </summary>
   public bool ExcludedFull => ExcludedAppsView.IsFull(ExcludedRows.Count);

   public static ShieldsView From(PanelSnapshot snapshot)
   {
      ArgumentNullException.ThrowIfNull(snapshot);

      ServiceStatus? status = snapshot.Status;
      // The lock helpers receive this value and not status, so a snapshot that hides pages yields
      // a Hidden lock, no confirm step and no freeze text.
      ServiceStatus? pages = snapshot.ShowPages ? status : null;
      SettingsStatus settings = status?.Settings ?? SettingsStatus.Initial;
      DistractionView distraction = DistractionView.ForPage(snapshot);
      // Window and block lengths are converted with integer division by 60,000 in From, so they
      // truncate: a 90,000 ms window shows as 1 minute.
      CoolOffSettings cool = settings.CoolOff;

      (ShieldsLock Lock, string LeadIn, string Subtitle, string BadgeTip) = LockOf(pages);
      (bool Armed, string Tag, string Button, string YouthLine) = YouthOf(status);
      // Computed once, because it gates ConfirmFirst, FreezeRemainingMs and FreezeWhat below.
      bool frozen = pages is not null && IsFrozen(pages);

      // ConfirmFirst is true in exactly the cases where LockOf says every change applies at once:
      // pages shown, no freeze, and either Tier 0 or an open general session. A locked or frozen
      // page leaves it false. Youth fields come from the tuple returned by YouthOf, and
      // PlatformBoxes wraps the list built by PlatformBoxesOf.
      return new ShieldsView()
      {
         ShowPages = snapshot.ShowPages,
         ShowDisconnected = snapshot.ShowDisconnected,
         ServiceNotice = snapshot.ServiceNotice,
         Lock = Lock,
         BadgeTip = BadgeTip,
         SubtitleLead = LeadIn,
         Subtitle = Subtitle,
         ConfirmFirst = pages is not null && !frozen && (pages.Tier == 0 || pages.GeneralSessionOpen),
         FreezeRemainingMs = frozen ? pages?.UlyssesRemainingMs : null,
         FreezeWhat = pages is not null && frozen ? FreezeWhatOf(pages) : string.Empty,
         ShowFirstRun = snapshot.ShowPages && snapshot.ShowsFirstRun(PanelPage.Shields),
         Pornography = status?.Shields.Pornography ?? false,
         EarlyIntent = status?.Shields.EarlyIntent ?? false,
         EarlyIntentLine = SensitivityView.From(ShieldId.EarlyIntent, snapshot.EarlyIntentSensitivity, status?.RecommendedLines, settings.FollowRecommended.EarlyIntent, categories: false),
         EarlyIntentGrace = settings.EarlyIntentGrace,
         EarlyIntentStrictMinutes = StrictMinutesOf(status, settings),
         EarlyIntentSensitivity = snapshot.EarlyIntentSensitivity,
         EarlyIntentProposal = ProposalView.For(snapshot.Proposal, ShieldId.EarlyIntent, snapshot.EarlyIntentSensitivity),
         DistractionProposal = ProposalView.For(snapshot.Proposal, ShieldId.Distraction, snapshot.DistractionSensitivity),
         Way = distraction,
         DistractionLine = SensitivityView.From(ShieldId.Distraction, snapshot.DistractionSensitivity, status?.RecommendedLines, settings.FollowRecommended.Distraction, distraction.ExplainsCategories),
         ScrollTarget = snapshot.ShieldsTarget,
         DistractionSensitivity = snapshot.DistractionSensitivity,
         GraceSeconds = snapshot.GraceSeconds,
         YouthTag = Tag,
         YouthArmed = Armed,
         YouthButton = Button,
         YouthLine = YouthLine,
         CoolOff = cool.Enabled,
         CoolCount = (int)cool.TriggerCount,
         CoolWindowMinutes = (int)(cool.WindowMs / 60_000),
         CoolBlockMinutes = (int)(cool.BlockMs / 60_000),
         CoolOffOffLine = CustomerCopy.ShieldsCoolOffOff(cool.TriggerCount, (long)(cool.WindowMs / 60_000), (long)(cool.BlockMs / 60_000)),
         Reveal = settings.SafeReveal,
         ExcludedRows = ExcludedAppsView.Rows(status?.ExcludedApps),
         Platforms = status?.Platforms ?? PlatformFlags.None,
         PlatformBoxes = new ValueList<PlatformBox>(PlatformBoxesOf(status))
      };
   }

   /// <summary>What the card confirms first: what that change unbinds.</summary>
   public static ConfirmRequest ConfirmRequestFor(ShieldsConfirm change) => change switch
   {
      ShieldsConfirm.EarlyIntentOff => ConfirmRequest.Danger(
         "Turn off the Early Intent Shield?",
         "Pages heading toward sexually suggestive content will stay open. The Pornography Shield stays on.",
         "Turn off", null, "Keep it on", null),
      ShieldsConfirm.DistractionOff => ConfirmRequest.Danger(
         "Turn off the Distraction Shield?",
         "Distracting pages will stay open. Your platform blocks stay on.",
         "Turn off", null, "Keep it on", null),
      ShieldsConfirm.SafeRevealOff => ConfirmRequest.Danger(
         "Turn off Safe Reveal?",
         "New pages will show at once, before they're checked.",
         "Turn off", null, "Keep it on", null),
      _ => ConfirmRequest.Danger(
         "Turn off Cool Off?",
         "Repeated closes on one site or app will no longer block it. A block already running still finishes.",
         "Turn off", null, "Keep it on", null)
   };

   /// <summary>What a running freeze comes from, for the lock drawing.</summary>
   public static string FreezeWhatOf(ServiceStatus status)
   {
      // A set UlyssesRemainingMs wins first; only without it does a strict schedule name locked
      // hours as the cause.
      ArgumentNullException.ThrowIfNull(status);

      if (status.UlyssesRemainingMs is not null)
      {
         return "A Ulysses Contract is sealed";
      }

      // With no remaining Ulysses time and no strict schedule, the text still falls back to the
      // Ulysses wording.
      return status.Schedules.Any(schedule => schedule.Strict) ? "Locked hours are on" : "A Ulysses Contract is sealed";
   }

   /// <summary>What it takes to unlock here: a delay, a partner code, or the master password.</summary>
   public static string NeedOf(ServiceStatus status)
   {
      ArgumentNullException.ThrowIfNull(status);

      // Partner-code-only is checked before the wait, so a status with both flags asks for the
      // partner's first name rather than a delay.
      if (status is { PartnerCodeOnly: true })
      {
         return CustomerCopy.ShieldsNeedPartner(FirstName(status.PartnerName));
      }

      // The delay is shown in minutes by dividing DelayMs by 60,000; with neither flag set, the
      // master password is the requirement.
      return status is { WaitsToUnlock: true }
         ? CustomerCopy.ShieldsNeedDelay(status.DelayMs / 60_000)
         : "your master password";
   }

   /// <summary>Higher tiers freeze the locked settings instead of unlocking them.</summary>
   /// <returns>True while a settings freeze is running.</returns>
   public static bool IsFrozen(ServiceStatus status) => status.SettingsFreeze || status.Lock == LockState.SettingsFreeze;

   /// <summary>
   /// A null separator array splits on whitespace and empty entries are dropped, so "  A B" gives
   /// "A"; a null or all-whitespace name gives null.
   /// </summary>
   private static string? FirstName(string? name) => name?.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

   /// <summary>
   /// The checks run in a fixed order: no status hides the lock, a freeze comes before the tier
   /// check, Tier 0 and an open session hide it, and everything else is Locked. Only the Locked
   /// results carry a badge tip.
   /// </summary>
   private static (ShieldsLock, string, string, string) LockOf(ServiceStatus? status)
   {
      if (status is null)
      {
         return (ShieldsLock.Hidden, string.Empty, string.Empty, string.Empty);
      }

      if (IsFrozen(status))
      {
         return (ShieldsLock.Frozen, "A lock marks a change that lowers protection. ", "Those changes are refused until the freeze ends. Raising protection still applies at once.", string.Empty);
      }

      if (status.Tier == 0)
      {
         return (ShieldsLock.Hidden, string.Empty, "Tier 0: every change applies at once.", string.Empty);
      }

      if (status.GeneralSessionOpen)
      {
         return (ShieldsLock.Hidden, string.Empty, "Settings are unlocked. Every change applies at once.", string.Empty);
      }

      // NeedOf is evaluated once and feeds both the badge tip and the default locked subtitle.
      string need = NeedOf(status);
      string badgeTip = CustomerCopy.ShieldsBadgeTip(need);

      // A pending unlock wait replaces the generic locked subtitle, but the badge tip still names
      // what unlocking needs.
      if (status.UnlockWait?.Phase is WaitPhase.Waiting)
      {
         return (ShieldsLock.Locked, "A lock marks a change that lowers protection. ", "Your unlock request is waiting. Those changes open after you activate. Raising protection applies at once.", badgeTip);
      }

      // Ready differs from Waiting only in the subtitle, which points the user at Activate.
      if (status.UnlockWait?.Phase is WaitPhase.Ready)
      {
         return (ShieldsLock.Locked, "A lock marks a change that lowers protection. ", "Your wait is over: choose Activate to open them. Raising protection applies at once.", badgeTip);
      }

      return (ShieldsLock.Locked, "A lock marks a change that lowers protection. ", CustomerCopy.ShieldsSubtitleLocked(need), badgeTip);
   }

   /// <summary>The platform candidates in page order.</summary>
   private static readonly (PlatformId Id, string Selector, string Name)[] PlatformList =
   [
      (PlatformId.X, "plat-x", "X"),
      (PlatformId.Facebook, "plat-facebook", "Facebook"),
      (PlatformId.Instagram, "plat-instagram", "Instagram"),
      (PlatformId.Reddit, "plat-reddit", "Reddit"),
      (PlatformId.Tiktok, "plat-tiktok", "TikTok"),
      (PlatformId.Youtube, "plat-youtube", "YouTube"),
      (PlatformId.Linkedin, "plat-linkedin", "LinkedIn")
   ];

   /// <summary>The platform boxes, with where each checked tick came from: your tick, or a schedule's own site.</summary>
   private static List<PlatformBox> PlatformBoxesOf(ServiceStatus? status)
   {
      // Platforms is the user's own choice, while Enforced.Platforms is what the service is
      // applying, including platforms added by schedules.
      PlatformFlags user = status?.Platforms ?? PlatformFlags.None;
      PlatformFlags enforced = status?.Enforced.Platforms ?? PlatformFlags.None;
      List<PlatformBox> boxes = [];

      foreach ((PlatformId platform, string selector, string name) in PlatformList)
      {
         // A schedule name is looked up only for a platform that is enforced but not ticked by the
         // user, using the first schedule whose Platforms includes it. If no schedule matches, the
         // name stays null.
         string? scheduled = !user.Has(platform) && enforced.Has(platform)
            ? status?.Schedules.FirstOrDefault(schedule => schedule.Platforms?.Has(platform) is true)?.Name
            : null;

         // A box is checked when the user ticked it or a named schedule supplies it. An enforced
         // platform with no matching schedule therefore shows unchecked.
         boxes.Add(new PlatformBox(platform, selector, name, user.Has(platform) || scheduled is not null, scheduled));
      }

      return boxes;
   }

   /// <summary>How the Youth card reads, and what its button does: open the card, or set the family up first.</summary>
   private static (bool Armed, string Tag, string Button, string Line) YouthOf(ServiceStatus? status)
   {
      // With a null status the list is empty, so the card falls through to the unarmed texts
      // below.
      List<YouthProfile> armed = status?.Youth.Where(profile => profile.Armed).ToList() ?? [];

      // Armed names and account parts are joined with commas, and the button opens the existing
      // Youth card.
      if (armed.Count > 0 && status is not null)
      {
         return (
            true,
            CustomerCopy.ShieldsYouthTagArmed(armed.Count),
            "Open Youth",
            CustomerCopy.ShieldsYouthArmedLine(
               string.Join(", ", armed.Select(profile => YouthView.NameOf(profile))),
               string.Join(", ", YouthView.AccountParts(armed.SelectMany(profile => profile.Accounts), status))));
      }

      // Tier 0 gets a See Youth button with the tier requirement spelled out. Any other tier, or a
      // null status, gets Set up Youth.
      return status is { Tier: 0 }
         ? (false, string.Empty, "See Youth", "No profile is armed. Youth profiles need Tier 1 or higher.")
         : (false, string.Empty, "Set up Youth", "No profile is armed.");
   }

   /// <summary>The schedule's remaining strict window, rounded up to whole minutes and capped to the greatest value an int can hold.</summary>
   /// <returns>Zero when Early Intent or its grace is off, or nothing is running.</returns>
   private static int StrictMinutesOf(ServiceStatus? status, SettingsStatus settings) =>
      status is null || !status.Shields.EarlyIntent || !settings.EarlyIntentGrace || status.EarlyIntentStrictLeftMs is 0U
         ? 0
         : (int)Math.Min(int.MaxValue, (status.EarlyIntentStrictLeftMs + 59_999UL) / 60_000UL);
}
