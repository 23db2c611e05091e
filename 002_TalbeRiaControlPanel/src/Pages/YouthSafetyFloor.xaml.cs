/*
 * Fills a read-only safety-floor panel in code: a title with an "Always on" lock badge, help text,
 * three shield lines and one tag per entry in CustomerCopy.YouthFloorTags. Setting FloorId derives
 * automation IDs for the control, its badge and every tag from one base value.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using TalbeRia.ControlPanel.Controls;

namespace TalbeRia.ControlPanel.Pages;

public sealed partial class YouthSafetyFloor : UserControl
{
    // The badge and tags are kept so FloorId can stamp an AutomationId on each of them.
    private readonly LockBadge always =
        new LockBadge("Always on", "The safety floor cannot be edited or switched off.");
    private readonly List<Tag> tags = new List<Tag>();

    public YouthSafetyFloor()
    {
        // Must run first, because the named elements set below exist only after the XAML is
        // loaded.
        InitializeComponent();
        TitleText.Text = "The safety floor";
        BadgeHost.Content = always;
        HelpText.Text = "This applies on every armed account, whatever the wording says. You don't need to repeat it.";

        PornIcon.Content = ShieldMark.FromGlyph("ag:shield", 14, brushKey: "AgAccentInkBrush");
        PornText.Text = "The Pornography Shield stays on.";
        IntentIcon.Glyph = "\uE9D9";
        IntentText.Text = "The Early Intent Shield stays on.";
        UnsafeIcon.Glyph = "\uE733";
        UnsafeText.Text = "Unsafe content closes at once, with no countdown:";
        // Each tag goes into the list and the panel in the same order, so list index i matches its
        // "-tag-i" id.
        foreach (var t in CustomerCopy.YouthFloorTags) { var tag = new Tag(t); tags.Add(tag); Tags.Children.Add(tag); }

        TalbeRia.ControlPanel.Controls.WrapRows.Wrap(TitleRow);
        TalbeRia.ControlPanel.Controls.WrapRows.Wrap(Tags, 6);
    }

    public string FloorId
    {
        get { return AutomationProperties.GetAutomationId(this); }
        set
        {
            // For example, "floor" yields "floor-badge", then "floor-tag-0", "floor-tag-1" and so
            // on; the getter returns only the control's own id.
            AutomationProperties.SetAutomationId(this, value);
            AutomationProperties.SetAutomationId(always, value + "-badge");
            for (int i = 0; i < tags.Count; i++)
                AutomationProperties.SetAutomationId(tags[i], value + "-tag-" + i);
        }
    }
}
