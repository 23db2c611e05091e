namespace TalbeRia.ControlPanel;

/// <summary>
/// The one change a Youth Shields action makes, once.
///
/// The list asks <see cref="AsksFirst"/> and turns a yes/no into <see cref="Intent"/> and
/// <see cref="Note"/>; a place that must not lock cannot ask and sends the intent itself. Either
/// way the same fields leave and the same receipt comes back, and weakening an armed profile asks
/// before every one of those places. There is no second opinion to drift from the list's, because
/// there is no second place that decides.
/// </summary>
public sealed record YouthChange(
	Intent Intent,
	bool Weakens,
	string Label,
	string Consequence,
	ConfirmRequest? Confirm,
	string Anchor)
{
	/// <summary>What the activity list reads back, or <c>null</c> when nothing was meant to happen.</summary>
	public ChangeNote? Note => Label.Length == 0 ? null : new ChangeNote(Label, Consequence);

	/// <summary>
	/// Whether this change asks before it happens. An armed profile is held closed: while it stands
	/// as saved on this PC, loosening it is never a done deal and a place cannot sneak one past
	/// (the row's "locked by Youth Shields" contract). Once the padlock is off, the notice under
	/// the profile is what governs and this step goes.
	/// </summary>
	public bool AsksFirst(YouthLock padlock) => Confirm is not null && (!Weakens || padlock == YouthLock.Hidden);

	/// <summary>Arms the profile. <see cref="Weakens"/> off: nothing a parent did is undone.</summary>
	public static YouthChange Arm(YouthCardView card)
	{
		ArgumentNullException.ThrowIfNull(card);
		// The empty Label makes Note null, so arming writes nothing to the activity list. With
		// Weakens false and a dialog present, AsksFirst is true whatever the padlock is.
		return new(
			new Intent.SetYouthArmed(card.Id, true),
			Weakens: false,
			string.Empty,
			string.Empty,
			ConfirmRequest.Important(
				CustomerCopy.YouthArmTitle(card.Title),
				CustomerCopy.YouthArmBody(card.AccountNames),
				verb: "Arm profile",
				detail: $"While it is armed, stopping, quitting or removing TalbeRia needs an unlock, and so does loosening this profile. {card.AlertsNote}".TrimEnd(),
				cancelText: "Not yet",
				dialogId: "dlg-yo-arm"),
			Anchor: $"yo-armed-{card.Id}");
	}

	/// <summary>The pair's only customer-side door, behind a dialog that names what relaxes.</summary>
	public static YouthChange Disarm(YouthCardView card)
	{
		ArgumentNullException.ThrowIfNull(card);
		// One string serves as both the logged consequence and the dialog body, so the two read
		// alike.
		var gone = CustomerCopy.YouthDisarmGone(card.AccountNames);
		return new(
			new Intent.SetYouthArmed(card.Id, false),
			Weakens: card.IsArmed,
			CustomerCopy.YouthDisarmLabel(card.Title),
			Consequence: gone,
			ConfirmRequest.Danger(
				CustomerCopy.YouthDisarmTitle(card.Title),
				gone,
				verb: "Disarm",
				detail: null,
				cancelText: "Keep it armed",
				dialogId: "dlg-yo-disarm"),
			Anchor: $"yo-armed-{card.Id}");
	}

	/// <summary>
	/// Draft wording. The stew fires per keystroke, so the note rides in even when it is blank and
	/// a place that drops an empty note is fine.
	/// </summary>
	public static YouthChange Wording(YouthCardView card, YouthWording wording, string name)
	{
		ArgumentNullException.ThrowIfNull(card);
		ArgumentNullException.ThrowIfNull(wording);
		ArgumentNullException.ThrowIfNull(name);
		// Only the Allowed and Forbidden text count as a change, so a rename alone never weakens.
		var changed = wording.Allowed != card.Profile.Allowed || wording.Forbidden != card.Profile.Forbidden;
		return new(
			new Intent.UpsertYouth(card.Profile with { Name = name, Allowed = wording.Allowed, Forbidden = wording.Forbidden, Checked = false }),
			Weakens: card.IsArmed && changed,
			CustomerCopy.YouthWordingLabel(card.Title),
			CustomerCopy.YouthWordingConsequence(card.AccountNames),
			Confirm: null,
			Anchor: $"yo-save-{card.Id}");
	}

	/// <summary>Picks or drops an account. On an armed profile, dropping one or replacing one it names weakens it.</summary>
	public static YouthChange Account(YouthCardView card, YouthAccountView account, bool picked)
	{
		ArgumentNullException.ThrowIfNull(card);
		ArgumentNullException.ThrowIfNull(account);
		// This set is ordinal and holds only the accounts this PC lists.
		var listed = card.Accounts.Select(static view => view.Sid).ToHashSet(StringComparer.Ordinal);
		// An account on the profile that this PC cannot see is not in the list at all. Offering the
		// account beside it must not empty the profile: doing so would replace an account that is still
		// there with nobody, which is exactly the case this note exists to explain.
		var remembered = picked && card.Profile.Accounts.Any(sid => !listed.Contains(sid));
		// Picking keeps only the listed accounts plus the new one, so an unseen account is
		// dropped. Distinct stops a re-pick from doubling an entry. For a profile of [A, X] with X
		// unseen, picking B gives [A, B]. Unpicking removes only that one SID and keeps any unseen
		// ones.
		var accounts = picked
			? [.. card.Profile.Accounts.Where(listed.Contains).Append(account.Sid).Distinct()]
			: card.Profile.Accounts.Where(sid => sid != account.Sid).ToArray();
		return new(
			new Intent.UpsertYouth(card.Profile with { Accounts = accounts }),
			Weakens: card.IsArmed && (!picked || remembered),
			remembered
				? CustomerCopy.YouthAccountReplaceLabel(card.Title)
				: CustomerCopy.YouthAccountRemoveLabel(account.Name, card.Title),
			remembered
				? "The profile stops naming the account that isn't available on this PC. Youth Shields run on the account you picked."
				: "Youth Shields stop on that account. Your everyday shields apply there instead.",
			Confirm: null,
			Anchor: account.Id);
	}

	/// <summary>
	/// Whether this offer would leave an armed profile with no account at all. The service refuses
	/// that save for everyone, parent included, so the place asks once before it happens rather than
	/// refusing a step the parent did until the page reloaded.
	/// </summary>
	public static bool IsLastAccount(YouthCardView card, bool picked)
	{
		ArgumentNullException.ThrowIfNull(card);
		// The count comes from the visible rows' Picked flags, not from Profile.Accounts.
		return card.IsArmed && !picked && card.Accounts.Count(view => view.Picked) == 1;
	}

	/// <summary>
	/// The slider's latch: it moves as the parent drags, persists only here, and is the whole reason
	/// the editor would otherwise have to push back the number it is mid-drag.
	/// </summary>
	public static YouthChange Line(YouthCardView card, int line)
	{
		ArgumentNullException.ThrowIfNull(card);
		// The value is snapped before it is stored or compared, so Weakens and the label see the
		// snapped steps. A step count above card.Line counts as looser.
		var steps = Sensitivity.Snap(line);
		var intent = new Intent.UpsertYouth(card.Profile with { ThresholdMilli = Sensitivity.ToMilli(steps) });
		return new(
			intent,
			Weakens: card.IsArmed && steps > card.Line,
			CustomerCopy.YouthLoosenLabel(card.Title, card.Line, steps),
			CustomerCopy.YouthLoosenConsequence(steps),
			Confirm: null,
			Anchor: $"yo-line-{card.Id}");
	}

	/// <summary>The slider's latch, for the grace in seconds. Clamped to the store's own ceiling.</summary>
	public static YouthChange Grace(YouthCardView card, int seconds)
	{
		ArgumentNullException.ThrowIfNull(card);
		// The value is clamped before the cast, so the ulong is never negative and 90 is stored as
		// 60000 ms. Weakens compares the clamped seconds.
		var sec = Math.Clamp(seconds, 0, 60);
		var intent = new Intent.UpsertYouth(card.Profile with { GraceMs = (ulong)sec * 1000UL });
		return new(
			intent,
			Weakens: card.IsArmed && sec > card.GraceSeconds,
			CustomerCopy.YouthGraceLabel(card.Title, card.GraceSeconds, sec),
			"An off-task page stays open longer before it closes. Unsafe content still closes at once.",
			Confirm: null,
			Anchor: $"yo-grace-{card.Id}");
	}

	/// <summary>Second Look. Turning it on is the whole weakening; turning it off loosens nothing.</summary>
	public static YouthChange SecondLook(YouthCardView card, bool on)
	{
		ArgumentNullException.ThrowIfNull(card);
		var intent = new Intent.UpsertYouth(card.Profile with { SecondLook = on });
		return new(
			intent,
			Weakens: card.IsArmed && on && !card.SecondLook,
			CustomerCopy.YouthSecondLookLabel(card.Title),
			"A page that is only just off the allowed list can stay open a few seconds longer. Unsafe content still closes at once.",
			Confirm: null,
			Anchor: $"yo-second-{card.Id}");
	}

	/// <summary>
	/// Safe Reveal. Turning it off on an armed profile widens what the Home tile may show, so that
	/// is the weakening; turning it on loosens nothing.
	/// </summary>
	public static YouthChange SafeReveal(YouthCardView card, bool on)
	{
		ArgumentNullException.ThrowIfNull(card);
		var intent = new Intent.UpsertYouth(card.Profile with { SafeReveal = on });
		return new(
			intent,
			Weakens: card.IsArmed && !on && card.SafeReveal,
			CustomerCopy.YouthSafeRevealOffLabel(card.Title),
			CustomerCopy.YouthSafeRevealOffConsequence(card.AccountNames),
			Confirm: null,
			Anchor: $"yo-reveal-{card.Id}");
	}

	/// <summary>One class of block. Adding it tightens; removing it loosens and needs the padlock.</summary>
	public static YouthChange Platform(YouthCardView card, YouthPlatformView platform, bool ticked)
	{
		ArgumentNullException.ThrowIfNull(card);
		ArgumentNullException.ThrowIfNull(platform);
		var intent = new Intent.UpsertYouth(card.Profile with { Platforms = card.Profile.Platforms.With(platform.Platform, ticked) });
		return new(
			intent,
			Weakens: card.IsArmed && !ticked,
			CustomerCopy.YouthBlockRemoveLabel(platform.Label, card.Title),
			CustomerCopy.YouthBlockRemoveConsequence(platform.Label, card.AccountNames),
			Confirm: null,
			Anchor: platform.Id);
	}

	/// <summary>
	/// Remove, behind a dialog. Once the padlock is off, removal stands as asked for.
	/// </summary>
	public static YouthChange Remove(YouthCardView card)
	{
		ArgumentNullException.ThrowIfNull(card);
		var body = card.IsArmed
			? CustomerCopy.YouthRemoveBodyArmed(card.AccountNames)
			: "This draft and its wording are deleted. This cannot be undone.";
		return new(
			new Intent.DeleteYouth(card.Id),
			Weakens: card.IsArmed,
			CustomerCopy.YouthRemoveLabel(card.Title),
			CustomerCopy.YouthRemoveConsequence(card.AccountNames),
			ConfirmRequest.Danger(
				CustomerCopy.YouthRemoveTitle(card.Title),
				body,
				verb: "Remove",
				detail: null,
				cancelText: "Keep it",
				dialogId: "dlg-yo-remove"),
			Anchor: $"yo-remove-{card.Id}");
	}

	/// <summary>
	/// Lost its padlock. The service keeps the apply running for an armed profile, so without this
	/// dialog the parent could tick away with no way back; it is the parent's door, taken once.
	/// </summary>
	public static YouthChange LockOff()
	{
		const string Body = "No account on this PC has Youth Shields. Stopping, quitting or removing TalbeRia will no longer need the Youth unlock.";
		// LockOff and OfferOff send the same intent and differ only in wording and anchor. Weakens
		// is always true, so each asks only when the padlock is Hidden. Neither passes a dialog
		// identifier.
		return new(
			new Intent.SetToggle(ShieldId.Youth, false),
			Weakens: true,
			"Turn off the Youth lock on this PC",
			Body,
			ConfirmRequest.Danger("Turn off the Youth lock?", Body, verb: "Turn off", detail: null, cancelText: "Keep it"),
			Anchor: "yo-lost-off");
	}

	/// <summary>Turns Youth off for this place, behind a dialog.</summary>
	public static YouthChange OfferOff()
	{
		const string Body = "The place stops saying Youth is on, and the parent is told. No account on this PC has Youth Shields now, and none is changed.";
		return new(
			new Intent.SetToggle(ShieldId.Youth, false),
			Weakens: true,
			"Turn off Youth for this place",
			Body,
			ConfirmRequest.Danger("Turn off Youth for this place?", Body, verb: "Turn off", detail: null, cancelText: "Keep it"),
			Anchor: "yo-offer-off");
	}

	/// <summary>New Youth Shields off the starter wording. Nothing is saved until its first Save.</summary>
	public static YouthChange Create(string id) => new(
		new Intent.UpsertYouth(new(id, [], Armed: false, Sensitivity.ToMilli(55), 0, PlatformFlags.None, string.Empty, string.Empty, string.Empty, Checked: false, false, false)),
		Weakens: false,
		string.Empty,
		string.Empty,
		Confirm: null,
		Anchor: "yo-new");

	/// <summary>The one confirm in the editor: the preset would discard wording the parent typed.</summary>
	public static ConfirmRequest ReplaceWording(YouthCardView card, YouthPreset preset)
	{
		ArgumentNullException.ThrowIfNull(card);
		ArgumentNullException.ThrowIfNull(preset);
		// This returns only a dialog and no change, so it carries no intent and writes no note.
		return ConfirmRequest.Important(
			CustomerCopy.YouthPresetReplaceTitle(preset.Label),
			"Allowed is replaced with the starter text. Never allowed stays as it is.",
			verb: "Replace",
			detail: card.IsArmed
				? "The armed profile keeps its current wording until you check and save."
				: "Nothing is saved until you choose Save draft.",
			cancelText: "Keep mine",
			dialogId: "dlg-yo-preset");
	}
}
