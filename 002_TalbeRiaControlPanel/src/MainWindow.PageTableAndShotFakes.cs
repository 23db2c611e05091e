using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TalbeRia.ControlPanel.Controls;
using TalbeRia.ControlPanel.Pages;
using Microsoft.UI.Xaml;

namespace TalbeRia.ControlPanel
{
    /// <summary>
    /// The window itself - the navigation, the page area, the state bar, and the lock in front of it.
    /// </summary>
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// The pages the page table shows, in its order; a property, so the table is built first.
        /// </summary>
        private static PanelPage[] ShotPages => [.. PageTypes.Keys];

        /// <summary>
        /// The fixed instant the schedule views are rendered against: a Wednesday afternoon,
        /// rather than the live clock.
        /// </summary>
        private static readonly DateTimeOffset ScheduleMoment =
            new DateTimeOffset(2026, 11, 11, 16, 31, 0, TimeSpan.Zero);

        /// <summary>
        /// The screen for each page.
        /// </summary>
        private static readonly Dictionary<PanelPage, Type> PageTypes = new()
        {
            [PanelPage.Dashboard] = typeof(DashboardPage),
            [PanelPage.Shields] = typeof(ShieldsPage),
            [PanelPage.Schedules] = typeof(SchedulesPage),
            [PanelPage.Youth] = typeof(YouthPage),
            [PanelPage.Commitment] = typeof(CommitmentPage),
            [PanelPage.Preferences] = typeof(PreferencesPage),
            [PanelPage.Account] = typeof(AccountPage),
        };

        /// <summary>
        /// An unlock that always fails, with no message, session scope or attempt count.
        /// </summary>
        internal static Task<UnlockResult> ShotUnlockAsync(UnlockScript script, CancellationToken token) =>
            Task.FromResult(new UnlockResult(
                UnlockResultKind.Failed,
                Reason.Offline,
                "",
                default(SessionScope?),
                default(ulong?)));

        /// <summary>
        /// An unlock answered the way the service would: the typed script goes through the core's
        /// own UnlockFlow over the capture's fake, read against that prompt's status, so a wrong
        /// password comes back PasswordRejected.
        /// </summary>
        internal static Func<UnlockScript, CancellationToken, Task<UnlockResult>> AnswerUnlockAsync(
            FakeServiceClient fake, ServiceStatus status) =>
            (script, token) => new UnlockFlow(fake).FinishAsync(Purpose.Weaken, status, script, token);

        /// <summary>
        /// A youth profile with a single account and the default settings.
        /// </summary>
        internal static YouthProfile ShotYouth(
            string id,
            string sid,
            bool armed,
            string name,
            string allowed,
            string forbidden,
            bool isChecked) =>
            new YouthProfile(
                id,
                new[] { sid },
                armed,
                550,
                0UL,
                PlatformFlags.None,
                name,
                allowed,
                forbidden,
                isChecked,
                false,
                false);

        /// <summary>
        /// Being a record, two states compare equal whenever status, moment and first-run flag all
        /// match, so a state rebuilt from the same inputs equals the earlier one.
        /// </summary>
        private sealed record ScheduleState(ServiceStatus Status, DateTimeOffset Now, bool FirstRun);

        /// <summary>
        /// A confirm prompt that answers yes to every request.
        /// </summary>
        private sealed class AutoYes : IConfirmPrompt
        {
            /// <summary>
            /// The request and token are never read: the task is already complete when returned, so
            /// a cancelled token still yields Yes and an awaiting caller carries on without
            /// yielding.
            /// </summary>
            public Task<ConfirmResult> ConfirmAsync(ConfirmRequest request, CancellationToken cancellationToken = default) =>
                Task.FromResult(ConfirmResult.Confirmed);
        }

        /// <summary>
        /// A confirm prompt for the capture path that answers yes to every request.
        /// </summary>
        private sealed class ShotConfirm : IConfirmPrompt
        {
            /// <summary>
            /// As with the other prompt, the answer never depends on the request, and cancellation
            /// is never observed, because a completed Yes task is returned without looking at the
            /// token.
            /// </summary>
            public Task<ConfirmResult> ConfirmAsync(ConfirmRequest request, CancellationToken cancellationToken = default) =>
                Task.FromResult(ConfirmResult.Confirmed);
        }
    }
}
