using TalbeRia.ControlPanel.Controls;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Core;

namespace TalbeRia.ControlPanel.Pages;

/// <summary>One choice in the feed's filter lists.</summary>
public sealed class FeedChoice : System.ComponentModel.INotifyPropertyChanged
{
    private int count;

    /// <summary>
    /// all marks the "all" row, which shows no count, is spoken by its label alone and is never
    /// faded.
    /// </summary>
    public FeedChoice(string key, string label, string kind, bool all)
    {
        this.Key = key;
        this.Label = label;
        this.Kind = kind;
        this.IsAll = all;
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public string Key { get; }

    public string Label { get; }

    public string Kind { get; }

    public bool IsAll { get; }

    public int Count
    {
        get => this.count;
        set
        {
            // An unchanged count returns early, so bindings get no change notices for it.
            if (this.count == value)
            {
                return;
            }

            this.count = value;
            // CountText, AutomationName and NameBrush all read count, so each is raised after it
            // changes.
            foreach (var property in new[] { nameof(this.CountText), nameof(this.AutomationName), nameof(this.NameBrush) })
            {
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }
    }

    /// <summary>The count shown at the row's end: the "all" row carries none.</summary>
    public string CountText => this.IsAll ? string.Empty
        : this.count.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>The spoken name of one row; the "all" row is named by its label alone.</summary>
    public string AutomationName => this.IsAll ? this.Label
        : CustomerCopy.DashFeedFilterItemName(this.Kind.Length > 0 ? this.Label + ", " + this.Kind : this.Label, this.count);

    /// <summary>Faded once a value has no events left.</summary>
    public Brush NameBrush => Themes.Brushes.Get(!this.IsAll && this.count == 0 ? "AgMutedBrush" : "AgTextBrush");

    /// <summary>
    /// Any control that shows an item as plain text shows its label.
    /// </summary>
    public override string ToString() => this.Label;
}
