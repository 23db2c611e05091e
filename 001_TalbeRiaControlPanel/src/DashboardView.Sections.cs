namespace TalbeRia.ControlPanel;

public sealed partial record DashboardView
{
    /// <summary>
    /// The icon glyphs the dashboard's rows and chips are drawn with.
    /// </summary>
    public static class Glyph
    {
        /// <summary>Locked, a held control.</summary>
        public const string Lock = "\uE72E";

        /// <summary>Open.</summary>
        public const string Unlock = "\uE785";

        /// <summary>A wait, a clock.</summary>
        public const string Clock = "\uE121";

        /// <summary>A calendar.</summary>
        public const string Calendar = "\uE787";

        /// <summary>People, an accountability partner or Youth accounts.</summary>
        public const string People = "\uE716";

        /// <summary>A countdown timer.</summary>
        public const string Timer = "\uE916";
    }
}
