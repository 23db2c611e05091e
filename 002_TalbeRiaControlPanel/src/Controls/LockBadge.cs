using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// What a locked control needs ("To turn off", "Frozen") as a gold tag with a lock, its tip on
/// hover. A plain badge states a fixed fact ("Always on") without the lock. No text hides it.
/// </summary>
public sealed class LockBadge : UserControl
{
    private readonly Tag tag;

    public LockBadge(string text = "", string tip = "", bool plain = false, string? id = null)
    {
        tag = new Tag(string.Empty, plain ? TagTone.Plain : TagTone.Gold, plain ? null : AgResources.GlyphLock);
        Content = tag;
        IsTabStop = false;
        VerticalAlignment = VerticalAlignment.Center;
        if (id is not null)
        {
            AutomationProperties.SetAutomationId(this, id);
        }
        Apply(text, tip);
    }

    /// <summary>The tip while the badge shows, else empty, so hosts put it in their help text only then.</summary>
    public string Tip { get; private set; } = string.Empty;

    /// <summary>Raised on every Apply, so hosts that carry the tip rebuild their help text.</summary>
    public event EventHandler? Changed;

    public void Apply(string? text, string tip)
    {
        var shown = !string.IsNullOrEmpty(text);
        tag.Text = text ?? string.Empty;
        Tip = shown ? tip : string.Empty;
        ToolTipService.SetToolTip(this, Tip.Length > 0 ? Tip : null);
        AutomationProperties.SetName(this, tag.Text);
        AutomationProperties.SetHelpText(this, Tip);
        Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
