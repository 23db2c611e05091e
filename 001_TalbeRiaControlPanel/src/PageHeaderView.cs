/*
 * Builds the page title and its subtitle as plain values. For picks a fixed title for the page and
 * asks that page's own view for its subtitle parts, turning them into plain or strong runs. Runs
 * are joined with no separator, so each run carries the spaces it needs. ShowSubtitle and
 * SubtitleText read the finished runs.
 */
using System.Collections.Generic;
using System.Linq;

namespace TalbeRia.ControlPanel;

/// <summary>
/// One part of the page subtitle. The subtitle is sentence text with its
/// meaningful words bolded, and every part is its own run.
/// </summary>
public readonly record struct SubtitleRun(string Text, bool Strong = false);

/// <summary>
/// The page title and its subtitle, built as values in the core. The
/// subtitle is text dressed differently rather than HTML: each run is plain
/// text and the strong property decides weight.
/// </summary>
public sealed record PageHeaderView
{
    public const string TitleId = "page-title";

    public const string SubtitleId = "page-subtitle";

    public const string SaveId = "ag-save";

    /// <summary>Empty until a page is built.</summary>
    public PageHeaderView() => Subtitle = Items<SubtitleRun>.None;

    public PanelPage Page { get; init; }

    public string Title { get; init; } = string.Empty;

    public Items<SubtitleRun> Subtitle { get; init; }

    /// <summary>A subtitle that is all whitespace is nothing to show.</summary>
    public bool ShowSubtitle => Subtitle.Any(run => run.Text.Trim().Length > 0);

    /// <summary>
    /// Example: Youth runs "A ", "B " and "C" give "A B C"; a trailing space left on the last run
    /// is removed by Trim.
    /// </summary>
    public string SubtitleText => string.Concat(Subtitle.Select(run => run.Text)).Trim();

    public static string TitleOf(PanelPage page) => page switch
    {
        PanelPage.Dashboard => "Dashboard",
        PanelPage.Shields => "Shields",
        PanelPage.Schedules => "Schedules",
        PanelPage.Youth => "Youth",
        PanelPage.Commitment => "Commitment",
        PanelPage.Preferences => "Preferences",
        _ => "Account"
    };

    public static PageHeaderView For(PanelPage page, PanelViews views)
    {
        System.ArgumentNullException.ThrowIfNull(views);
        return new PageHeaderView { Page = page, Title = TitleOf(page), Subtitle = new Items<SubtitleRun>(RunsOf(page, views)) };
    }

    /// <summary>
    /// Dashboard, Schedules and Account give at most one plain run. Dashboard and Account are gated
    /// by HasSubtitle, and Schedules by a non-empty text; the other pages build split runs below.
    /// </summary>
    static IReadOnlyList<SubtitleRun> RunsOf(PanelPage page, PanelViews views) => page switch
    {
        PanelPage.Dashboard => views.Dashboard.HasSubtitle
            ? [new SubtitleRun(views.Dashboard.Subtitle)]
            : System.Array.Empty<SubtitleRun>(),
        PanelPage.Shields => ShieldsRuns(views.Shields),
        PanelPage.Schedules => views.Schedules.Subtitle.Length > 0
            ? [new SubtitleRun(views.Schedules.Subtitle)]
            : System.Array.Empty<SubtitleRun>(),
        PanelPage.Youth => YouthRuns(views.Youth),
        PanelPage.Commitment => CommitmentRuns(views.Commitment),
        PanelPage.Preferences => PreferencesRuns(views.Preferences),
        _ => views.Account.HasSubtitle
            ? [new SubtitleRun(views.Account.Subtitle)]
            : System.Array.Empty<SubtitleRun>()
    };

    static IReadOnlyList<SubtitleRun> ShieldsRuns(ShieldsView shields)
    {
        // With no subtitle nothing shows, even if a lead is set. When there is a lead, it comes
        // first in bold and the subtitle follows with no space added between them.
        if (shields.Subtitle.Length == 0) return System.Array.Empty<SubtitleRun>();
        if (shields.SubtitleLead.Length == 0) return [new SubtitleRun(shields.Subtitle)];
        return
        [
            new SubtitleRun(shields.SubtitleLead, Strong: true),
            new SubtitleRun(shields.Subtitle)
        ];
    }

    static IReadOnlyList<SubtitleRun> YouthRuns(YouthView youth)
    {
        if (!youth.ShowSubtitle) return System.Array.Empty<SubtitleRun>();
        // The base gets a trailing space only when a lead or a rest follows it, and the lead
        // always gets one. For base "A", lead "B" and no rest, the runs are "A " and "B ".
        var split = youth.SubtitleLead.Length > 0 || youth.SubtitleRest.Length > 0;
        var runs = new List<SubtitleRun>
        {
            new(split ? youth.SubtitleBase + " " : youth.SubtitleBase)
        };
        if (youth.SubtitleLead.Length > 0) runs.Add(new SubtitleRun(youth.SubtitleLead + " ", Strong: true));
        if (youth.SubtitleRest.Length > 0) runs.Add(new SubtitleRun(youth.SubtitleRest));
        return runs;
    }

    static IReadOnlyList<SubtitleRun> CommitmentRuns(CommitmentView commitment)
    {
        if (!commitment.ShowSubtitle) return System.Array.Empty<SubtitleRun>();
        // The tier name is the bold middle run. No space is added after the lead, and the tail is
        // prefixed with ". " to close the sentence.
        return
        [
            new SubtitleRun(commitment.SubtitleLead),
            new SubtitleRun(commitment.TierName, Strong: true),
            new SubtitleRun(". " + commitment.SubtitleTail)
        ];
    }

    static IReadOnlyList<SubtitleRun> PreferencesRuns(PreferencesView preferences)
    {
        if (!preferences.ShowSubtitle) return System.Array.Empty<SubtitleRun>();
        // Both branches share the first sentence. The bold lock sentence is added only when
        // ShowSubtitleLock holds, and it starts with a space so the joined text reads as two
        // sentences.
        if (!preferences.ShowSubtitleLock)
        {
            return [new SubtitleRun("Updates, privacy, help and this PC's own controls. Changes save as you make them.")];
        }
        return
        [
            new SubtitleRun("Updates, privacy, help and this PC's own controls. Changes save as you make them."),
            new SubtitleRun(" A lock marks a change that lowers protection.", Strong: true)
        ];
    }
}
