namespace TalbeRia.ControlPanel;

/// <summary>
/// A report row's shield, named in the copy the service writes.
/// </summary>
/// <remarks>
/// The service names a report's shield as a word; a word that is not known
/// reads as <see cref="ReportShield.Unknown"/>.
/// </remarks>
public static class ReportShields
{
    /// <summary>
    /// Matching is exact and case-sensitive. A null or unlisted word reads as Unknown.
    /// </summary>
    public static ReportShield Parse(string? word) => word switch
    {
        "pornography" => ReportShield.Pornography,
        "early_intent" => ReportShield.EarlyIntent,
        "distraction" => ReportShield.Distraction,
        "youth" => ReportShield.Youth,
        "local_guard" => ReportShield.Local,
        _ => ReportShield.Unknown
    };

    /// <summary>
    /// Unknown is named "Local Guard", in line with the Local copy the suggestion gives it.
    /// </summary>
    public static string Name(ReportShield shield) => shield switch
    {
        ReportShield.Pornography => "Pornography Shield",
        ReportShield.EarlyIntent => "Early Intent Shield",
        ReportShield.Distraction => "Distraction Shield",
        ReportShield.Youth => "Youth Shield",
        ReportShield.Local => "Local Guard",
        _ => "Local Guard"
    };

    /// <summary>
    /// Local and Unknown both share the "Local Guard" short name.
    /// </summary>
    public static string ShortName(ReportShield shield) => shield switch
    {
        ReportShield.Pornography => "Pornography",
        ReportShield.EarlyIntent => "Early Intent",
        ReportShield.Distraction => "Distraction",
        ReportShield.Youth => "Youth",
        _ => "Local Guard"
    };
}
