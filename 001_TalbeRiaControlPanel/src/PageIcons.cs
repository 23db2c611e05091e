/*
 * Each place a page puts a shield glyph gets its own named constant, all set to the navigation
 * glyph, and Shields pairs each name, taken with nameof, with its glyph in declaration order.
 */
using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

// Names for the glyphs a page places. One name sits in several places so a glyph, if it has to
// move, moves once.
public static class PageIcons
{
    /// <summary>
    /// This is the only literal glyph id in the class, and every other constant is defined through
    /// it, so changing this value moves all of them at once.
    /// </summary>
    public const string NavShields = "ag:shield";
    /// <summary>
    /// To move one place to another glyph, give it its own literal; the list below picks the new
    /// value up with no other change.
    /// </summary>
    public const string DashboardHero = NavShields;
    public const string DashboardActivate = NavShields;
    public const string DashboardFirstRun = NavShields;
    public const string DashboardFeedEmpty = NavShields;
    public const string ShieldsPornography = NavShields;
    public const string CommitmentTiers = NavShields;
    public const string CommitmentLockdown = NavShields;
    public const string CommitmentTierDialog = NavShields;
    public const string YouthArmedTag = NavShields;
    public const string YouthArmedBar = NavShields;
    public const string YouthSafetyFloor = NavShields;
    /// <summary>
    /// A new place needs both a constant here and its own tuple in Shields, because the list is
    /// written out by hand.
    /// </summary>
    public const string DisconnectedNotice = NavShields;

    // The navigation entry, then one line per named place.
    public static IReadOnlyList<(string Name, string Glyph)> Shields { get; } =
    [
        (nameof(NavShields), NavShields),
        (nameof(DashboardHero), DashboardHero),
        (nameof(DashboardActivate), DashboardActivate),
        (nameof(DashboardFirstRun), DashboardFirstRun),
        (nameof(DashboardFeedEmpty), DashboardFeedEmpty),
        (nameof(ShieldsPornography), ShieldsPornography),
        (nameof(CommitmentTiers), CommitmentTiers),
        (nameof(CommitmentLockdown), CommitmentLockdown),
        (nameof(CommitmentTierDialog), CommitmentTierDialog),
        (nameof(YouthArmedTag), YouthArmedTag),
        (nameof(YouthArmedBar), YouthArmedBar),
        (nameof(YouthSafetyFloor), YouthSafetyFloor),
        (nameof(DisconnectedNotice), DisconnectedNotice)
    ];
}
