/*
 * Records for a web request's status, an optional wait window held as Unix milliseconds, and
 * loosenings pending restore.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalbeRia.ControlPanel
{
    public sealed record WebRequestStatus(string Id, string CreatedAt, IReadOnlyList<string> Loosenings, WebRequestWait? Wait = null);

    public sealed record WebRequestWait(ulong EndsAtMs, ulong ReadyUntilMs, bool FromWeb)
    {
        private static long MaxMs => DateTimeOffset.MaxValue.ToUnixTimeMilliseconds();

        /// <summary>
        /// Milliseconds beyond DateTimeOffset.MaxValue are capped first, so a huge ulong converts
        /// without FromUnixTimeMilliseconds throwing.
        /// </summary>
        public DateTimeOffset EndsAt => DateTimeOffset.FromUnixTimeMilliseconds((long) Math.Min(EndsAtMs, (ulong) MaxMs));
        public DateTimeOffset ReadyUntil => DateTimeOffset.FromUnixTimeMilliseconds((long) Math.Min(ReadyUntilMs, (ulong) MaxMs));

        /// <summary>
        /// Only EndsAt decides readiness; ReadyUntil plays no part here.
        /// </summary>
        public bool IsReady(DateTimeOffset now) => now >= EndsAt;
    }

    public sealed record RestorePending(IReadOnlyList<string> Loosenings);
}
