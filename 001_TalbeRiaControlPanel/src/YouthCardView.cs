using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

/// <summary>
///     What one child's card should show, worked out in one place.
/// 
///     It touches nothing. It only holds the values the card puts on screen.
/// </summary>
public sealed record YouthCardView
{
    public string Id { get; init; }

    /// <summary>That child, for the click.</summary>
    public YouthProfile Profile { get; init; }

    public string Title { get; init; }

    /// <summary>
    /// Nothing here keeps IsArmed, ArmedEnabled and ArmedBadge in step; each is set on its own.
    /// </summary>
    public bool IsArmed { get; init; }

    /// <summary>True while the card is shown open.</summary>
    public bool IsOpen { get; init; }

    /// <summary>For the badge on the card's header, so it reads from across a room.</summary>
    public string TagText { get; init; }

    public string Description { get; init; }

    public string ToggleLabel { get; init; }

    public string AccountNames { get; init; }

    public string ArmedHelp { get; init; }

    public string AlertsNote { get; init; }

    public bool ArmedEnabled { get; init; }

    public string ArmedBadge { get; init; }

    public bool ShowNeeds { get; init; }

    /// <summary>What this child's card is waiting on, or empty when nothing is.</summary>
    public IReadOnlyList<YouthNeed> Needs { get; init; }

    public bool NameVisible { get; init; }
    public string Name { get; init; }

    /// <summary>About the typed name, in one line. Empty when there is nothing to say.</summary>
    public string NameCount { get; init; }

    public bool NameNeeded { get; init; }

    public string NameDesc { get; init; }

    public string AccountsBadge { get; init; }

    public IReadOnlyList<YouthAccountView> Accounts { get; init; }

    public bool ShowSignedInNote { get; init; }

    /// <summary>
    ///     Shown while the name was typed but is not what the platform holds right now.
    ///     Empty when there is nothing to say, which is the normal case.
    /// </summary>
    public string GoneNote { get; init; }

    public string GuardrailBadge { get; init; }

    public bool PresetsVisible { get; init; }

    public bool ForbiddenVisible { get; init; }

    public bool ForbiddenInUse { get; init; }

    /// <summary>For the badge on the forbidden box, so it reads from across a room.</summary>
    public string ForbiddenTag { get; init; }

    public string ForbiddenBarName { get; init; }

    public bool ForbiddenStartsOpen { get; init; }

    /// <summary>
    /// Draft and Saved both start at YouthWording.Empty, but Dirty and WordingDirty are not worked
    /// out from them here; whoever builds the view must set them to match.
    /// </summary>
    public YouthWording Draft { get; init; }
    public YouthWording Saved { get; init; }

    public string AllowedCount { get; init; }
    public string ForbiddenCount { get; init; }

    public bool BoxesEnabled { get; init; }

    public bool Dirty { get; init; }

    public bool WordingDirty { get; init; }

    /// <summary>
    /// Checked and Checking both start false; nothing here stops a caller from setting both true.
    /// </summary>
    public bool Checked { get; init; }
    public bool Checking { get; init; }

    /// <summary>
    /// Left out of the constructor, so both enums start at their zero value.
    /// </summary>
    public YouthGlyph StatusGlyph { get; init; }
    public YouthTone StatusTone { get; init; }
    public string StatusText { get; init; }

    public string CheckLabel { get; init; }
    public bool CheckEnabled { get; init; }

    public bool ShowSave { get; init; }
    public string SaveLabel { get; init; }
    public bool SaveEnabled { get; init; }
    public string SaveBadge { get; init; }

    public bool ShowRevert { get; init; }
    public bool RevertEnabled { get; init; }

    public string HelperText { get; init; }

    public YouthResultKind Result { get; init; }

    public YouthDiff AllowedDiff { get; init; }

    public YouthDiff ForbiddenDiff { get; init; }

    public string SameBody { get; init; }

    public string TuneSummary { get; init; }

    /// <summary>
    /// Line, LinePosition and GraceSeconds are not set in the constructor, so they start at 0, not
    /// at any recommended value.
    /// </summary>
    public int Line { get; init; }
    public double LinePosition { get; init; }
    public string LineValueText { get; init; }

    public string LineExplain { get; init; }

    public bool ShowRecommended { get; init; }

    public string LineBadge { get; init; }

    public int GraceSeconds { get; init; }

    public string GraceBadge { get; init; }

    public bool SecondLook { get; init; }
    public string SecondLookBadge { get; init; }

    public bool SafeReveal { get; init; }
    public string SafeRevealBadge { get; init; }

    public string BlocksSummary { get; init; }

    public string BlocksBadge { get; init; }

    public IReadOnlyList<YouthPlatformView> Platforms { get; init; }

    public string RemoveBadge { get; init; }

    /// <summary>
    /// Any new string or list property needs its own line in this constructor, or it starts at null
    /// and breaks the settled state.
    /// </summary>
    public YouthCardView() // Settled empty state, so every {Binding} starts at a defined point instead of at null.
    {
        Id = string.Empty;
        // Built here so the click always gets a profile object, never null; its numbers are just
        // what this constructor passes.
        Profile = new YouthProfile(string.Empty, System.Array.Empty<string>(), false, 550, 0, PlatformFlags.None,
            string.Empty, string.Empty, string.Empty, false, false, false);
        Title = string.Empty;
        TagText = string.Empty;
        Description = string.Empty;
        ToggleLabel = string.Empty;
        AccountNames = string.Empty;
        ArmedHelp = string.Empty;
        AlertsNote = string.Empty;
        ArmedBadge = string.Empty;
        // Array.Empty hands out one shared instance, so test for "nothing" with Count rather than
        // by reference or null.
        Needs = System.Array.Empty<YouthNeed>();
        Name = string.Empty;
        NameCount = string.Empty;
        NameDesc = string.Empty;
        AccountsBadge = string.Empty;
        Accounts = System.Array.Empty<YouthAccountView>();
        GoneNote = string.Empty;
        GuardrailBadge = string.Empty;
        ForbiddenTag = string.Empty;
        ForbiddenBarName = string.Empty;
        Draft = YouthWording.Empty;
        Saved = YouthWording.Empty;
        AllowedCount = string.Empty;
        ForbiddenCount = string.Empty;
        StatusText = string.Empty;
        CheckLabel = string.Empty;
        SaveLabel = string.Empty;
        HelperText = string.Empty;
        AllowedDiff = YouthDiff.Empty;
        ForbiddenDiff = YouthDiff.Empty;
        SameBody = string.Empty;
        TuneSummary = string.Empty;
        LineValueText = string.Empty;
        LineExplain = string.Empty;
        LineBadge = string.Empty;
        GraceBadge = string.Empty;
        SecondLookBadge = string.Empty;
        SafeRevealBadge = string.Empty;
        BlocksSummary = string.Empty;
        BlocksBadge = string.Empty;
        Platforms = System.Array.Empty<YouthPlatformView>();
        RemoveBadge = string.Empty;
    }
}
