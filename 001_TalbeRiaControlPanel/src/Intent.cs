/*
 * Declares the closed set of actions a view can emit, each a nested sealed record that carries
 * only the parameters for that one action. Records give every intent value equality and a
 * generated ToString. SetPreferences overrides equality so that its list is compared by content.
 * Three intents override member printing so that passwords, sign-in codes and imported settings
 * text never reach ToString output.
 */
namespace TalbeRia.ControlPanel;

/// <summary>Action emitted by a view.</summary>
public abstract record Intent
{
    /// <summary>
    /// With the constructor private, only records nested inside Intent can derive from it, so the
    /// variants listed here are the complete set.
    /// </summary>
    private Intent()
    {
    }

    public sealed record SetToggle(ShieldId Shield, bool Enabled) : Intent;
    public sealed record SetOcr(bool Enabled) : Intent;
    public sealed record SetChannel(Channel Channel) : Intent;
    public sealed record SetScope(ScopeId Scope, bool Enabled) : Intent;
    public sealed record SetDistraction(bool Main, ScopeFlags Scopes, bool RestoreScopes = false) : Intent;
    public sealed record SetMonitoring(bool Enabled) : Intent;
    public sealed record Stop : Intent;
    public sealed record Quit : Intent;
    public sealed record SetAutostart(bool Enabled) : Intent;
    public sealed record SetupReset : Intent;
    public sealed record FullDetailExport : Intent;
    public sealed record ClearHistory : Intent;
    /// <summary>
    /// When no mode is passed, the tier change applies with PartnerMode.Key.
    /// </summary>
    public sealed record SetTier(int Tier, PartnerMode Mode = PartnerMode.Key) : Intent;
    public sealed record SetDelay(ulong DelayMs) : Intent;
    public sealed record SetCoolOff(bool Enabled, uint TriggerCount, ulong WindowMs, ulong BlockMs) : Intent;
    public sealed record UpsertSchedule(ScheduleDraft Schedule) : Intent;
    public sealed record DeleteSchedule(string Id) : Intent;
    public sealed record CheckForUpdates : Intent;
    public sealed record PrepareUninstall : Intent;
    public sealed record PrepareUpgrade : Intent;
    public sealed record SetPlatform(PlatformId Platform, bool Enabled) : Intent;
    public sealed record SetTripLine(ShieldId Shield, ushort Milli) : Intent;
    public sealed record SetFollowRecommended(ShieldId Shield, bool Follow) : Intent;
    public sealed record SetPreferences(IReadOnlyList<PreferenceChange> Changes) : Intent
    {
        /// <summary>
        /// The generated record equality would compare the list by reference; this compares changes
        /// element by element in order, so two intents built from separate lists with the same
        /// changes are equal.
        /// </summary>
        public bool Equals(SetPreferences? other) =>
            other is not null && Changes.SequenceEqual(other.Changes);

        /// <summary>
        /// Folds each change's hash into a running combine starting from zero, so sequences equal
        /// under Equals hash alike; an empty list hashes to zero.
        /// </summary>
        public override int GetHashCode() =>
            Changes.Aggregate(0, (hash, change) => System.HashCode.Combine(hash, change));
    }
    public sealed record SetSystemLockdown(bool Enabled) : Intent;
    public sealed record SetSafeReveal(bool Enabled) : Intent;
    public sealed record SetSilenceAlert(byte Days) : Intent;
    public sealed record SetPartnerAlerts(bool On, bool Details) : Intent;
    public sealed record SetAbout(IReadOnlyList<string> Items) : Intent;
    public sealed record AddExcludedApp(ExcludedApp App) : Intent;
    public sealed record RemoveExcludedApp(ExcludedApp App) : Intent;
    public sealed record UpsertYouth(YouthProfile Profile) : Intent;
    public sealed record SetYouthArmed(string Id, bool Armed) : Intent;
    public sealed record DeleteYouth(string Id) : Intent;
    public sealed record ExportSupportBundle(bool Full, string Password = "") : Intent
    {
        /// <summary>
        /// Writes Full as usual but replaces the password with a fixed word, so logging this intent
        /// never shows the password; returning true tells ToString that members were written.
        /// </summary>
        protected override bool PrintMembers(System.Text.StringBuilder builder)
        {
            builder.Append(System.Globalization.CultureInfo.InvariantCulture,
                $"Full = {Full}, Password = redacted");
            return true;
        }
    }
    public sealed record CompleteSetup : Intent;
    public sealed record SignInCode(string Code) : Intent
    {
        /// <summary>
        /// Appends nothing and returns false, so ToString prints only the type name with empty
        /// braces and the code stays out of logs.
        /// </summary>
        protected override bool PrintMembers(System.Text.StringBuilder builder) => false;
    }
    public sealed record SignInCancel : Intent;
    public sealed record SignInResolve(SignInResolution Resolution) : Intent;
    public sealed record RenameDevice(string Name) : Intent;
    public sealed record RemoveDevice(string DeviceId) : Intent;
    public sealed record SignOut : Intent;
    public sealed record ImportSettings(string Contents) : Intent
    {
        /// <summary>
        /// Keeps the imported settings text out of ToString in the same way as SignInCode.
        /// </summary>
        protected override bool PrintMembers(System.Text.StringBuilder builder) => false;
    }
    public sealed record ApplyWebRequest(string Id) : Intent;
    public sealed record DismissWebRequest(string Id) : Intent;
    public sealed record ApplyRestorePending : Intent;
    public sealed record DismissRestorePending : Intent;
}
