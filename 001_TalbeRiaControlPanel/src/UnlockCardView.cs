using System;

namespace TalbeRia.ControlPanel;

/// <summary>The card for an open unlock, or nothing while there is none.</summary>
public sealed record UnlockCardView
{
	/// <summary>
	/// These defaults belong to the General card. Youth overrides both ids.
	/// </summary>
	public string Id { get; init; } = "rail-lock";

	/// <summary>The relock button inside the bar.</summary>
	public string RelockId { get; init; } = "bar-relock";

	/// <summary>Set on cards that only unlock Youth profiles.</summary>
	public bool YouthOnly { get; init; }

	public string Title { get; init; } = string.Empty;

	public string Name { get; init; } = string.Empty;

	public string Tip { get; init; } = string.Empty;

	public string Announce { get; init; } = string.Empty;

	/// <summary>The time the service says is left at this moment.</summary>
	public ulong RemainingMs { get; init; }

	public string RelockLabel => "Relock now";

	/// <summary>What the second row says once <paramref name="elapsed" /> has passed since the card was built.</summary>
	public string SubAfter(TimeSpan elapsed)
	{
		// Zero or negative elapsed counts as nothing passed. The cast drops fractional
		// milliseconds.
		ulong passed = elapsed <= TimeSpan.Zero ? 0ul : (ulong)elapsed.TotalMilliseconds;
		// Clamps at zero rather than wrapping the unsigned subtraction. With 5000 ms left, 2 s
		// elapsed shows 3000 and 7 s shows 0.
		return CustomerCopy.LockUnlockedSub(passed >= RemainingMs ? 0ul : RemainingMs - passed);
	}

	/// <summary>The General card for this status: none while the service is down, the feature is off, settings
	/// are frozen, or no session over all settings is open.</summary>
	public static UnlockCardView? General(ServiceStatus status, bool serviceUp)
	{
		SessionInfo? session = Open(status, serviceUp);
		// A youth-only session gives no General card, and Youth rejects an all-settings session,
		// so a status yields at most one of the two.
		if (session is null || session.Scope != SessionScope.General) return null;
		return new UnlockCardView
		{
			Title = "Unlocked",
			Name = CustomerCopy.LockRowTitle(status.Tier, "Unlocked"),
			Tip = CustomerCopy.LockUnlockedTip(status.Tier),
			Announce = CustomerCopy.LockUnlockedAnnounce("Settings are unlocked", session.RemainingMs),
			RemainingMs = session.RemainingMs,
		};
	}

	/// <summary>The same for a session that only unlocks Youth profiles.</summary>
	public static UnlockCardView? Youth(ServiceStatus status, bool serviceUp)
	{
		SessionInfo? session = Open(status, serviceUp);
		if (session is null || session.Scope != SessionScope.YouthOnly) return null;
		return new UnlockCardView
		{
			Id = "bar-youth", RelockId = "bar-youth-relock", YouthOnly = true,
			Title = "Youth unlocked",
			Name = "Youth edits unlocked",
			Tip = "Changes to Youth profiles are open until the time runs out or you close this window. Every other protected setting stays locked.",
			Announce = CustomerCopy.LockUnlockedAnnounce("Youth edits unlocked", session.RemainingMs),
			RemainingMs = session.RemainingMs,
		};
	}

	/// <summary>
	/// A card needs all of these: the service up, a status, a tier above Off, and no freeze. The
	/// freeze is checked both as a flag and as a lock state.
	/// </summary>
	private static SessionInfo? Open(ServiceStatus status, bool serviceUp) =>
		serviceUp && status is not null && status.Tier > 0
		&& !status.SettingsFreeze && status.Lock is not LockState.SettingsFreeze
			? status.Session : null;
}
