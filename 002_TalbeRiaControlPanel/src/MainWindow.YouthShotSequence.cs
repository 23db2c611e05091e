/*
 * Drives the youth-profile pages of the panel through a fixed series of states against a fake
 * service, passing each state to YouthShotAsync or YouthPictureAsync under its own name. The
 * method builds a base status from the fake's current one, with three accounts and two profiles,
 * then varies it per state. Later steps republish a status, refresh the model and edit one
 * profile's wording while the fake is told how to answer each wording check. A finally block
 * clears the fake's hooks, republishes the starting status and returns to the dashboard, whether
 * or not a step throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;

namespace TalbeRia.ControlPanel;

public sealed partial class MainWindow : Window
{
    private async Task ShotYouthAsync(string directory, FakeServiceClient fake)
    {
        ArgumentNullException.ThrowIfNull(fake);
        // Kept so the finally block can put the fake back to the status it had before the
        // sequence.
        var original = fake.Status;
        // Held in its own variable because the weekend profile and the accounts variant below both
        // use its Sid.
        var sam = new AccountRow("S-1-5-21-1-2-3-1003", "Sam", false);
        AccountRow[] accounts =
        [
            new AccountRow(KidSid, "Child", false),
            new AccountRow(ParentSid, "Parent", false),
            sam,
        ];
        // Built with ShotYouth and then copied with `with`, so only Platforms differs from what
        // ShotYouth returns.
        var school = ShotYouth("school", KidSid, true, "School nights",
            "Schoolwork on the school portal, Khan Academy, typing practice, reading on the library site, writing in Word",
            "Video games, video sites, chat with strangers", true) with
        {
            Platforms = PlatformFlags.None.With(PlatformId.Youtube, true).With(PlatformId.Tiktok, true),
        };
        var weekend = ShotYouth("weekend", sam.Sid, false, "Weekend reading",
            "Reading on the library site and Khan Academy for 30 minutes a day, drawing stuff, typing practice, etc.",
            "no games & no video sites, only after homework is done", false) with
        {
            GraceMs = 10000,
        };
        // Every later variant derives from this status, so fields not named here keep the values
        // the fake started with.
        var status = original with
        {
            Tier = 1,
            DelayMs = 0,
            PasswordSet = true,
            Accounts = accounts,
            Youth = new[] { school, weekend },
            Platforms = PlatformFlags.None.With(PlatformId.Youtube, true),
        };
        // Every state below is shown with the parent signed in; the finally block sets this back
        // to null.
        Model.YouthSignedInSid = ParentSid;

        try
        {
            // Replaces both profiles with one keyed "youth" whose fifth ShotYouth argument is
            // empty, unlike the two base profiles.
            await YouthShotAsync(directory, fake, "youth-migrated",
                status with
                {
                    Youth = new[] { ShotYouth("youth", KidSid, true, string.Empty, "Homework and reading", string.Empty, false) },
                },
                "youth", false);
            // Clears the profiles as well as setting Tier to 0, so this differs from the next
            // state only in Tier.
            await YouthShotAsync(directory, fake, "youth-tier0",
                status with { Tier = 0, Youth = Array.Empty<YouthProfile>() }, null, false);
            await YouthShotAsync(directory, fake, "youth-empty",
                status with { Youth = Array.Empty<YouthProfile>() }, null, false);
            await YouthShotAsync(directory, fake, "youth-armed", status, "school", true);
            await YouthShotAsync(directory, fake, "youth-draft", status, "weekend", false);
            // An empty key is passed where the other states name a profile.
            await YouthShotAsync(directory, fake, "youth-closed", status, string.Empty, false);
            await YouthShotAsync(directory, fake, "youth-tier2",
                status with { Tier = 2, PartnerSaved = true, PartnerName = "Morgan" }, "school", false);
            await YouthShotAsync(directory, fake, "youth-delay",
                status with { DelayMs = 1800000 }, "weekend", false);
            await YouthShotAsync(directory, fake, "youth-frozen",
                status with { SettingsFreeze = true, Lock = LockState.SettingsFreeze }, "school", false);
            await YouthShotAsync(directory, fake, "youth-session",
                status with { Session = new SessionInfo(SessionScope.YouthOnly, 840000) }, "school", false);

            // A suggestion, accepted and saved.
            fake.Status = Published(status);
            await Run(Model.RefreshAsync(CancellationToken.None));
            Model.OpenYouth("weekend");
            // The delegate makes the fake answer the next check with a suggestion; the two strings
            // are the suggested allowed and forbidden text.
            fake.WordingAnswer = _ => new WordingOutcome.Suggested(
                "Reading on the library site and Khan Academy, drawing, typing practice",
                "Games, video sites");
            await Run(Model.CheckYouthWordingAsync("weekend", CancellationToken.None));
            await YouthPictureAsync(directory, "youth-suggest", "yo-suggest-weekend");
            // The suggestion is accepted and pictured before the save, so the saved wording is the
            // accepted one.
            Model.AcceptYouthSuggestion("weekend");
            await YouthPictureAsync(directory, "youth-accepted", "yo-save-weekend");
            await Run(Model.SaveYouthWordingAsync("weekend", new ShotConfirm(), CancellationToken.None));
            await YouthPictureAsync(directory, "youth-checked", "yo-check-weekend");

            // The same wording back, and no suggestion at all.
            fake.Status = Published(status);
            await Run(Model.RefreshAsync(CancellationToken.None));
            Model.EditYouthAllowed("weekend", "Khan Academy and typing practice");
            Model.EditYouthForbidden("weekend", string.Empty);
            // With no answer delegate set, the check runs on whatever the fake does by default.
            fake.WordingAnswer = null;
            await Run(Model.CheckYouthWordingAsync("weekend", CancellationToken.None));
            await YouthPictureAsync(directory, "youth-same", "yo-same-weekend");

            // Each later check first discards the edits so it starts from the published wording.
            Model.DiscardYouthChanges("weekend");
            Model.EditYouthAllowed("weekend", "Stuff");
            fake.WordingAnswer = _ => new WordingOutcome.NoSuggestion();
            await Run(Model.CheckYouthWordingAsync("weekend", CancellationToken.None));
            await YouthPictureAsync(directory, "youth-none", "yo-none-weekend");

            // A check still in flight.
            Model.DiscardYouthChanges("weekend");
            Model.EditYouthAllowed("weekend", "Khan Academy for 20 minutes");
            // The check is started but not awaited, so the picture is taken while it waits on this
            // task; only after the picture is the result set and the check awaited.
            var pending = new TaskCompletionSource<WordingOutcome>();
            fake.WordingPending = pending.Task;
            var checking = Model.CheckYouthWordingAsync("weekend", CancellationToken.None);
            await YouthPictureAsync(directory, "youth-checking", "yo-check-weekend");
            pending.SetResult(new WordingOutcome.NoSuggestion());
            await Run(checking);
            // Cleared so the checks that follow do not wait on a completed task.
            fake.WordingPending = null;

            // Each refusal the helper can give.
            foreach (var (name, refusal) in new[]
            {
                ("youth-offline", WordingRefusal.Offline),
                ("youth-unavailable", WordingRefusal.Unavailable),
                ("youth-bad-request", WordingRefusal.BadRequest),
            })
            {
                Model.DiscardYouthChanges("weekend");
                Model.EditYouthAllowed("weekend", "Khan Academy and typing practice");
                // The loop variable is captured per pass, so each check returns the refusal named
                // with its picture; the second argument is null here.
                fake.WordingAnswer = _ => new WordingOutcome.Refused(refusal, null);
                await Run(Model.CheckYouthWordingAsync("weekend", CancellationToken.None));
                await YouthPictureAsync(directory, name, "yo-helper-weekend");
            }

            Model.DiscardYouthChanges("weekend");
            Model.EditYouthAllowed("weekend", "Khan Academy and typing practice");
            // Unlike the loop above, this refusal carries a number as its second argument.
            fake.WordingAnswer = _ => new WordingOutcome.Refused(WordingRefusal.RateLimited, 10800);
            await Run(Model.CheckYouthWordingAsync("weekend", CancellationToken.None));
            await YouthPictureAsync(directory, "youth-limit", "yo-check-weekend");
            fake.WordingAnswer = null;
            // Leaves the weekend profile unedited before the account variants.
            Model.DiscardYouthChanges("weekend");

            // Profiles assigned to accounts.
            await YouthShotAsync(directory, fake, "youth-accounts",
                status with
                {
                    Youth = new[]
                    {
                        school with { Accounts = new[] { KidSid, ParentSid } },
                        weekend with { Accounts = new[] { sam.Sid } },
                    },
                },
                "school", false);
            // The weekend profile is assigned to KidSid, the same sid passed when building the
            // school profile, and is the one opened.
            await YouthShotAsync(directory, fake, "youth-other",
                status with
                {
                    Youth = new[]
                    {
                        school,
                        weekend with { Accounts = new[] { KidSid } },
                    },
                },
                "weekend", false);
            await YouthDialogsAsync(directory, fake, status);
        }
        finally
        {
            // The fake's hooks are cleared first so the closing refresh is not answered by a
            // leftover delegate or pending task.
            fake.WordingAnswer = null;
            fake.WordingPending = null;
            Model.YouthSignedInSid = null;
            Model.CloseYouth();
            fake.Status = Published(original);
            await Run(Model.RefreshAsync(CancellationToken.None));
            Model.Select(PanelPage.Dashboard);
        }
    }
}
