namespace TalbeRia.ControlPanel;


/// <summary>
/// Flags shared by every page view, inherited by each derived record.
/// </summary>
public abstract record PageView
    {
    public bool ShowPages { get; init; }

    /// <summary>Whether the panel has lost its link to the service.</summary>
    /// <value>True when the panel is disconnected.</value>
    public bool ShowDisconnected { get; init; }

    /// <summary>
    /// Defaults to empty. Clearing it to empty hides the notice.
    /// </summary>
    public string ServiceNotice { get; init; } = string.Empty;
    /// <summary>Whether the service said something to show (an empty notice is simply absent).</summary>
    /// <value>True when the view should present a service notice.</value>
    public bool HasServiceNotice => ServiceNotice.Length > 0;
    }
