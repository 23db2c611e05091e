/*
 * Decides whether a requested change must be confirmed first, and with what wording: each overload
 * takes an intent or a protocol body and returns a ChangeNote, or null when the change runs
 * without asking. Most intents are judged against the ServiceStatus saved at request time, so a
 * note appears only when the new value weakens what is saved, such as a lower tier, a shorter
 * delay or a looser armed Youth profile. The per-intent helpers build labels through CustomerCopy
 * and the view helpers, or use fixed text. The class keeps no state, so calls can come in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalbeRia.ControlPanel;

/// <summary>
/// The intents that ask before they run, and what each one is saying, so the wording is one
/// place and not rebuilt by a caller.
///
/// An intent that isn't listed here runs without asking.
///
/// <see cref="For(Intent, ServiceStatus)"/> is given what is saved at the moment the change
/// is asked for.
/// </summary>
public static class ProtectedChanges
{
    /// <summary>
    /// The switch takes the first arm whose type and guard match. Guarded arms such as SetOcr or
    /// SetMonitoring only match when turning off. Turning one of them on fails its guard, matches
    /// no later type and reaches the final arm, so it returns null and runs without asking.
    /// </summary>
    public static ChangeNote For(Intent intent, ServiceStatus before)
    {
        // A null intent throws here instead of reaching the discard arm and returning null as if
        // nothing needed asking.
        ArgumentNullException.ThrowIfNull(intent);

        // Stop and SetMonitoring off share one note, as do FullDetailExport and a full
        // ExportSupportBundle. A SetDistraction change asks only when DistractionChoice.Of yields
        // a choice for the saved status; otherwise it is null.
        return intent switch
        {
            Intent.SetToggle toggle => Toggle(toggle),
            Intent.SetScope change => Scope(change),
            Intent.SetDistraction change => DistractionChoice.Of(before) is { } choice
                ? DistractionPlan.NoteFor(change, choice)
                : null,
            Intent.SetOcr turnOff when !turnOff.Enabled => new ChangeNote(
                "Turn off “Redact text before sending”",
                "Text on your screen, like numbers, codes and passwords, will no longer be covered before a check is sent."),
            Intent.SetChannel change => ChannelMove(change, before),
            Intent.SetMonitoring turnOff when !turnOff.Enabled => new ChangeNote(
                "Deactivate TalbeRia",
                "Every shield stops, including the Pornography Shield, until you activate again."),
            Intent.Stop => new ChangeNote(
                "Deactivate TalbeRia",
                "Every shield stops, including the Pornography Shield, until you activate again."),
            Intent.Quit => new ChangeNote(
                "Quit TalbeRia",
                "Every shield stops, including the Pornography Shield, and this window closes. Protection starts again when you open TalbeRia or Windows restarts."),
            Intent.SetupReset => new ChangeNote(
                "Reset setup",
                "Your tier, the commitment delay, System Lockdown and any armed Youth profile are cleared. Your master password and your contacts are kept."),
            Intent.FullDetailExport => new ChangeNote(
                "Save a full detail support bundle",
                "The file holds logs with nothing removed: window titles, account names and partner details, plus memory snapshots from any crash."),
            Intent.ExportSupportBundle full when full.Full => new ChangeNote(
                "Save a full detail support bundle",
                "The file holds logs with nothing removed: window titles, account names and partner details, plus memory snapshots from any crash."),
            Intent.ClearHistory => new ChangeNote(
                "Clear recent activity",
                "The record of what your shields closed is erased from this PC."),
            Intent.SetTier change => Tier(change, before),
            Intent.SetDelay change => Delay(change, before),
            Intent.SetSilenceAlert change => Silence(change, before),
            Intent.SetPartnerAlerts turnOff when !turnOff.On => new ChangeNote(
                "Turn off alerts when a page is closed",
                CustomerCopy.CmAlertsOffConsequence(before?.PartnerName)),
            Intent.SetAbout change => About(change, before),
            Intent.AddExcludedApp change => new ChangeNote(
                CustomerCopy.ShieldsExcludedAddLabel(change.App.Name),
                CustomerCopy.ShieldsExcludedConsequence(change.App.Name)),
            Intent.SetCoolOff change => CoolOff(change, before),
            Intent.SetSafeReveal turnOff when !turnOff.Enabled => new ChangeNote(
                "Turn off Safe Reveal",
                "New pages will show at once, before they're checked."),
            Intent.UpsertSchedule change => SaveSchedule(change.Schedule, before),
            Intent.DeleteSchedule change => RemoveSchedule(change.Id, before),
            Intent.PrepareUninstall => new ChangeNote("Prepare to uninstall"),
            Intent.PrepareUpgrade => new ChangeNote("Install a downloaded update"),
            Intent.SetPlatform turnOff when !turnOff.Enabled => Platform(turnOff.Platform),
            Intent.SetTripLine change => Line(change, before),
            Intent.SetFollowRecommended change => Follow(change, before),
            Intent.SetPreferences change => Preferences(change, before),
            Intent.SetSystemLockdown turnOff when !turnOff.Enabled => new ChangeNote(
                "Turn off System Lockdown",
                "Stopping and quitting will follow your tier alone, recent activity can be cleared again, and TalbeRia is no longer guarded against being ended from outside this window."),
            Intent.UpsertYouth change => YouthEdit(change.Profile, before),
            Intent.SetYouthArmed turnOff when !turnOff.Armed => Disarm(turnOff.Id, before),
            Intent.DeleteYouth change => RemoveYouth(change.Id, before),
            _ => null,
        };
    }

    /// <summary>
    /// The same question for a change of partner, of recovery email or of master password.
    /// </summary>
    public static ChangeNote For(ProtocolBody body)
    {
        // As in the intent overload, a null body throws rather than counting as a change that
        // needs no question.
        ArgumentNullException.ThrowIfNull(body);
        // SetPartner and RemovePartner share one label. Any body not listed returns null and runs
        // without asking.
        return body switch
        {
            ProtocolBody.SetPartner => new ChangeNote("Change the accountability partner"),
            ProtocolBody.RemovePartner => new ChangeNote("Change the accountability partner"),
            ProtocolBody.SwitchRecoveryToAccount => new ChangeNote("Change the recovery email"),
            ProtocolBody.ChangePassword => new ChangeNote("Change the master password"),
            _ => null,
        };
    }

    /// <summary>
    /// Only turning off the Early Intent or the Distraction Shield asks. Turning any shield on, or
    /// turning off one not named here, falls to the discard arm and returns null.
    /// </summary>
    private static ChangeNote Toggle(Intent.SetToggle toggle) => toggle.Shield switch
    {
        ShieldId.EarlyIntent when !toggle.Enabled => new ChangeNote(
            "Turn off the Early Intent Shield",
            "Pages heading toward sexually suggestive content will stay open. The Pornography Shield stays on."),
        ShieldId.Distraction when !toggle.Enabled => new ChangeNote(
            "Turn off the Distraction Shield",
            "Distracting pages will stay open. Your platform blocks stay on."),
        _ => null,
    };

    /// <summary>
    /// Turning a scope on never asks. Turning one off names it with the display name found for that
    /// scope.
    /// </summary>
    private static ChangeNote? Scope(Intent.SetScope change)
    {
        if (change.Enabled)
            return null;

        // First throws InvalidOperationException when the scope has no entry in ScopeNames, so
        // every scope that can be turned off needs a listed name.
        var name = SchedulesView.ScopeNames.First(scope => scope.Scope == change.Scope).Name;
        return new ChangeNote(
            CustomerCopy.ShieldsCategoryOffLabel(name),
            CustomerCopy.ShieldsCategoryOffShieldOff(name));
    }

    /// <summary>
    /// Always a question: moving to another update channel changes how tested the updates
    /// this PC gets are.
    /// </summary>
    private static ChangeNote ChannelMove(Intent.SetChannel change, ServiceStatus? before) =>
        new(CustomerCopy.PreferencesChannelMove(before?.Channel ?? Channel.Stable, change.Channel), "This PC gets changes that are less tested, and a shield can misjudge more often.");

    /// <summary>
    /// With no saved status there is no tier to compare against, so no question is asked.
    /// </summary>
    private static ChangeNote? Tier(Intent.SetTier change, ServiceStatus? before)
    {
        if (before is null)
            return null;

        // A lower tier number than the saved one asks with a label alone. For example, saved tier
        // 3 and requested tier 2 gives CmLowerLabel(2).
        if (change.Tier < before.Tier)
            return new ChangeNote(CustomerCopy.CmLowerLabel(change.Tier));

        // From Tier 2 up, leaving the default partner mode for "Partner stays informed" asks too.
        return before.Tier >= 2 && before.PartnerMode == default(PartnerMode) && change.Tier >= 2 && change.Mode == PartnerMode.Informed
            ? new ChangeNote("Switch to \"Partner stays informed\"")
            : null;
    }

    /// <summary>
    /// A missing saved status counts as a delay of 0. Both sides are turned into minutes with the
    /// same division before they are compared, and the note carries those minute values.
    /// </summary>
    private static ChangeNote? Delay(Intent.SetDelay change, ServiceStatus? before)
    {
        var current = (before?.DelayMs ?? 0) / 60_000;
        var next = change.DelayMs / 60_000;
        // Only a shorter delay asks. For example, 1_800_000 ms saved and 600_000 ms requested
        // gives current 30 and next 10, so the note says 30 to 10. A longer or equal delay returns
        // null.
        return next < current ? new ChangeNote(CustomerCopy.CmDelayShortenLabel(current, next), CustomerCopy.CmDelayShortenConsequence(current, next)) : null;
    }

    private static ChangeNote? Silence(Intent.SetSilenceAlert change, ServiceStatus? before)
    {
        // With no saved status the current value is taken as 3 days. SilenceView.Weakens alone
        // decides whether the new length asks.
        var current = before?.SilenceAlertDays ?? 3;
        if (!SilenceView.Weakens(current, change.Days))
            return null;

        // A new length of 0 gets the off wording. Any other weakening length gets the lengthen
        // wording with both values. Both pass the partner name when there is one.
        return change.Days == 0
            ? new ChangeNote(CustomerCopy.CmSilenceOffLabel(current), CustomerCopy.CmSilenceOffConsequence(before?.PartnerName))
            : new ChangeNote(CustomerCopy.CmSilenceLengthenLabel(current, change.Days), CustomerCopy.CmSilenceLengthenConsequence(before?.PartnerName, current, change.Days));
    }

    private static ChangeNote? About(Intent.SetAbout change, ServiceStatus? before)
    {
        // With no saved status the saved list is empty, so every requested phrase counts as added.
        var saved = before?.About.Select(item => item.Text).ToList() ?? new List<string>();
        // A phrase is new when AboutView.Same matches it against no saved phrase. Removing phrases
        // never asks, because only additions are collected.
        var added = change.Items
            .Where(item => !saved.Any(kept => AboutView.Same(kept, item)))
            .ToList();

        // A single added phrase is named in the label; several are counted.
        return added.Count switch
        {
            0 => null,
            1 => new ChangeNote(
                CustomerCopy.ShieldsAboutAddLabel(added[0]),
                "Pages about this will stay open while Keep me productive is on."),
            var n => new ChangeNote(
                CustomerCopy.ShieldsAboutAddManyLabel(n),
                "Pages about this will stay open while Keep me productive is on."),
        };
    }

    /// <summary>
    /// Turning Cool Off off asks, and so does making it start later or end sooner: more
    /// attempts before it blocks, a shorter window, or a shorter block.
    /// </summary>
    private static ChangeNote? CoolOff(Intent.SetCoolOff change, ServiceStatus? before)
    {
        // Turning Cool Off off always asks, even with no saved status to compare.
        if (!change.Enabled)
        {
            return new ChangeNote(
                "Turn off Cool Off",
                "Repeated closes on one site or app will no longer block it. A block already running still finishes.");
        }

        // When nothing is saved, or Cool Off is saved as off, turning it on or setting its values
        // does not ask.
        if (before is null || !before.Settings.CoolOff.Enabled)
            return null;

        var saved = before.Settings.CoolOff;
        const string entry = "Cool Off will start later or end sooner than it does now.";
        // Only the first loosening found is reported, checked in the order count, window, block.
        // For example, a count going from 3 to 5 together with a window going from 20 to 10
        // minutes gives the count note. Tightening any value returns null.
        if (change.TriggerCount > saved.TriggerCount)
            return new ChangeNote(CustomerCopy.ShieldsCoolOffLoosenCount(saved.TriggerCount, change.TriggerCount), entry);
        // Window and block lengths are passed to the wording as whole minutes, divided by 60_000
        // and cast to long.
        if (change.WindowMs < saved.WindowMs)
            return new ChangeNote(CustomerCopy.ShieldsCoolOffLoosenWindow((long)(saved.WindowMs / 60_000), (long)(change.WindowMs / 60_000)), entry);
        if (change.BlockMs < saved.BlockMs)
            return new ChangeNote(CustomerCopy.ShieldsCoolOffLoosenBlock((long)(saved.BlockMs / 60_000), (long)(change.BlockMs / 60_000)), entry);

        return null;
    }

    /// <summary>
    /// The note is about the one schedule being saved: editing a strict row, unlocking a
    /// locked row and editing a locked row each say so; any other save is a plain save.
    /// </summary>
    private static ChangeNote? SaveSchedule(ScheduleDraft saved, ServiceStatus? before)
    {
        // The saved row is matched by id. A schedule with no saved match, including a new one or
        // one saved with no status, falls through to the plain "Save a schedule" note, so every
        // schedule save asks.
        var current = before is not null ? before.Schedules.FirstOrDefault(schedule => schedule.Id == saved.Id) : null;
        // A strict row is checked first, so a row that is both strict and locked gets the strict
        // wording.
        if (current is not null && current.Strict)
            return new ChangeNote(CustomerCopy.CmLockedEditLabel(LockedHoursRules.Text(current)), "Protection can be loosened at times that were locked.");

        // A locked row saved as unlocked gets the unlock wording. Any other edit to a locked row
        // gets the locked-edit wording.
        return current is not null && current.LockedRow && !saved.LockedRow
            ? new ChangeNote(CustomerCopy.SchLockOffLabel(saved.Name), "It will keep adding protection, and it can be edited or removed while it runs.")
            : current is not null && current.LockedRow
                ? new ChangeNote(CustomerCopy.SchEditLockedLabel(saved.Name), "Its days, hours, or what it adds will change.")
                : new ChangeNote("Save a schedule");
    }

    /// <summary>Taking a strict or locked row away asks; taking an ordinary one away does not.</summary>
    private static ChangeNote? RemoveSchedule(string id, ServiceStatus? before)
    {
        // Removing a row with no saved match, or removing one when nothing is saved, returns null.
        // Strict again wins over locked.
        var current = before is not null ? before.Schedules.FirstOrDefault(schedule => schedule.Id == id) : null;
        return current is not null && current.Strict
            ? new ChangeNote(CustomerCopy.CmLockedRemoveLabel(LockedHoursRules.Text(current)), "Protection can be loosened at times that were locked.")
            : current is not null && current.LockedRow
                ? new ChangeNote(CustomerCopy.SchRemoveLockedLabel(current.Name), "It will no longer add protection at the times it used to run.")
                : null;
    }

    private static ChangeNote Platform(PlatformId platform)
    {
        // First throws InvalidOperationException for a platform with no entry in PlatformNames.
        // This helper is only reached when a platform is being turned off.
        var name = SchedulesView.PlatformNames.First(item => item.Platform == platform).Name;
        return new ChangeNote(
            CustomerCopy.ShieldsPlatformRemoveLabel(name),
            CustomerCopy.ShieldsPlatformRemoveConsequence(name));
    }

    /// <summary>Moving the line of the Early Intent or Distraction Shield asks.</summary>
    private static ChangeNote? Line(Intent.SetTripLine change, ServiceStatus? before)
    {
        // Lines of any other shield move without asking.
        if (change.Shield is not (ShieldId.EarlyIntent or ShieldId.Distraction))
            return null;

        // With no saved status the initial settings supply the current line. The note is built for
        // any new value, and current and next are not compared here.
        var saved = (before?.Settings ?? SettingsStatus.Initial).TripLines;
        var current = Sensitivity.FromMilli(change.Shield == ShieldId.EarlyIntent ? saved.EarlyIntentMilli : saved.DistractionMilli);
        var next = Sensitivity.FromMilli(change.Milli);
        var shieldName = change.Shield == ShieldId.EarlyIntent ? "Early Intent Shield" : "Distraction Shield";
        return new ChangeNote(CustomerCopy.ShieldsLoosenLabel(shieldName, current, next), CustomerCopy.ShieldsLoosenConsequence(next));
    }

    /// <summary>
    /// Taking up the recommended reading for the Early Intent or Distraction Shield asks,
    /// when there is a recommendation to take up.
    /// </summary>
    private static ChangeNote? Follow(Intent.SetFollowRecommended change, ServiceStatus? before)
    {
        var recommended = before?.RecommendedLines;
        // Not following, having no recommendation, or naming another shield each return null. The
        // recommendation comes from the saved status, so a missing status also returns null.
        if (!change.Follow || recommended is null || change.Shield is not (ShieldId.EarlyIntent or ShieldId.Distraction))
            return null;

        // The null-forgiving operator rests on the check above: recommended is only non-null when
        // before was non-null.
        var saved = before!.Settings.TripLines;
        var current = Sensitivity.FromMilli(change.Shield == ShieldId.EarlyIntent ? saved.EarlyIntentMilli : saved.DistractionMilli);
        var next = Sensitivity.Recommended(change.Shield, recommended);
        var shieldName = change.Shield == ShieldId.EarlyIntent ? "Early Intent Shield" : "Distraction Shield";
        return new ChangeNote(CustomerCopy.ShieldsLoosenLabel(shieldName, current, next), CustomerCopy.ShieldsLoosenConsequence(next));
    }

    // The first change that lengthens the grace period, or turns on the grace period for the
    // Early Intent Shield, is the one asked about.
    private static ChangeNote? Preferences(Intent.SetPreferences change, ServiceStatus? before)
    {
        // With no saved status the initial settings stand in for the saved grace values.
        var settings = before?.Settings ?? SettingsStatus.Initial;
        // Changes are checked in the order they were sent, and the first one that asks decides the
        // note. Ids other than the two grace preferences never ask.
        foreach (var preference in change.Changes)
        {
            ChangeNote? note = null;
            switch (preference.Id)
            {
                // Only a longer general grace period asks; the same or a shorter value does not.
                // The label shows seconds through division by 1000d, so 5000 ms to 15000 ms reads
                // as 5 and 15.
                case PreferenceIds.GraceMs when preference.Value is PreferenceValue.Number grace && grace.Value > settings.GraceMs:
                    note = new ChangeNote(
                        CustomerCopy.ShieldsGracePeriodLabel(settings.GraceMs / 1000d, grace.Value / 1000d),
                        "A distracting page stays open longer before it closes.");
                    break;
                // Only turning the Early Intent grace on while it is saved as off asks. Turning it
                // off, or sending on when already on, does not.
                case PreferenceIds.EarlyIntentGrace when preference.Value is PreferenceValue.Switch early && early.On && !settings.EarlyIntentGrace:
                    note = new ChangeNote(
                        "Turn on the grace period for the Early Intent Shield",
                        "A suggestive page can stay open a few seconds before it closes.");
                    break;
            }
            if (note is not null)
                return note;
        }
        return null;
    }

    /// <summary>The names of the accounts a profile applies to, as one phrase.</summary>
    private static string AccountsOf(YouthProfile profile, ServiceStatus? status) =>
        CustomerCopy.YouthAccountNames(YouthView.AccountNamesOf(profile, status));

    /// <summary>
    /// The edits that loosen an armed profile: its wording, an account taken off it, a higher
    /// threshold, a longer grace period, turning Second look on, turning Safe Reveal off, and
    /// taking a platform block away.
    /// </summary>
    private static ChangeNote? YouthEdit(YouthProfile next, ServiceStatus? before)
    {
        // Edits to a profile that is not saved or not armed, including a new profile, never ask.
        var saved = before is not null ? before.Youth.FirstOrDefault(profile => profile.Id == next.Id) : null;
        if (saved is null || !saved.Armed)
            return null;

        // The name and account phrase come from the saved profile, so the note describes what is
        // in force now, not the edited version.
        var name = YouthView.NameOf(saved);
        var accounts = AccountsOf(saved, before);
        // The checks below run in a fixed order and stop at the first loosening. A change to the
        // wording comes first, judged by inequality of Allowed or Forbidden.
        if (next.Allowed != saved.Allowed || next.Forbidden != saved.Forbidden)
        {
            return new ChangeNote(
                CustomerCopy.YouthWordingLabel(name),
                CustomerCopy.YouthWordingConsequence(accounts));
        }

        // The first saved account missing from the new list is reported; accounts that were added
        // do not ask.
        if (saved.Accounts.FirstOrDefault(sid => !next.Accounts.Contains(sid)) is { } removed)
        {
            // The account name is looked up in the saved status, with fixed wording when no
            // account with that id is found.
            var account = before?.Accounts.FirstOrDefault(account => account.Sid == removed)?.Name;
            account ??= "an account that isn't available on this PC";
            return new ChangeNote(
                CustomerCopy.YouthAccountRemoveLabel(account, name),
                "Youth Shields stop on that account. Your everyday shields apply there instead.");
        }

        // A higher threshold counts as a loosening, and the consequence wording is built from the
        // new sensitivity.
        if (next.ThresholdMilli > saved.ThresholdMilli)
        {
            var newThreshold = Sensitivity.FromMilli(next.ThresholdMilli);
            return new ChangeNote(
                CustomerCopy.YouthLoosenLabel(name, Sensitivity.FromMilli(saved.ThresholdMilli), newThreshold),
                CustomerCopy.YouthLoosenConsequence(newThreshold));
        }

        // Grace is shown in whole seconds after dividing by 1000 and casting to int, so 2500 ms
        // reads as 2.
        if (next.GraceMs > saved.GraceMs)
        {
            return new ChangeNote(
                CustomerCopy.YouthGraceLabel(name, (int)(saved.GraceMs / 1000), (int)(next.GraceMs / 1000)),
                "An off-task page stays open longer before it closes. Unsafe content still closes at once.");
        }

        // Turning Second look on asks; turning it off falls through to the next check.
        if (next.SecondLook && !saved.SecondLook)
        {
            return new ChangeNote(
                CustomerCopy.YouthSecondLookLabel(name),
                "A page that is only just off the allowed list can stay open a few seconds longer. Unsafe content still closes at once.");
        }

        // Turning Safe Reveal off asks; turning it on falls through.
        if (saved.SafeReveal && !next.SafeReveal)
        {
            return new ChangeNote(
                CustomerCopy.YouthSafeRevealOffLabel(name),
                CustomerCopy.YouthSafeRevealOffConsequence(accounts));
        }

        // A platform block the profile had and no longer has.
        foreach (var (platform, name2) in SchedulesView.PlatformNames)
        {
            // Platforms are checked in PlatformNames order, and only the first block that was
            // removed is named.
            if (saved.Platforms.Has(platform) && !next.Platforms.Has(platform))
            {
                return new ChangeNote(
                    CustomerCopy.YouthBlockRemoveLabel(name2, name),
                    CustomerCopy.YouthBlockRemoveConsequence(name2, accounts));
            }
        }

        // Tightening edits, added accounts and added blocks all reach here and run without asking.
        return null;
    }

    /// <summary>
    /// Disarming an armed profile is a loosening, and the note names the accounts it applies to.
    /// </summary>
    private static ChangeNote? Disarm(string id, ServiceStatus? before)
    {
        // Disarming a profile that is not saved or is already unarmed returns null.
        var saved = before is not null ? before.Youth.FirstOrDefault(profile => profile.Id == id) : null;
        if (saved is null || !saved.Armed)
            return null;

        var name = YouthView.NameOf(saved);
        return new ChangeNote(
            CustomerCopy.YouthDisarmLabel(name),
            CustomerCopy.YouthDisarmGone(AccountsOf(saved, before)));
    }

    private static ChangeNote? RemoveYouth(string id, ServiceStatus? before)
    {
        // Removing a profile that is unarmed, or that has no saved match, runs without asking.
        // Only removing an armed one asks, naming its accounts.
        var saved = before is not null ? before.Youth.FirstOrDefault(profile => profile.Id == id) : null;
        if (saved is null || !saved.Armed)
            return null;

        var name = YouthView.NameOf(saved);
        return new ChangeNote(
            CustomerCopy.YouthRemoveLabel(name),
            CustomerCopy.YouthRemoveConsequence(AccountsOf(saved, before)));
    }
}
