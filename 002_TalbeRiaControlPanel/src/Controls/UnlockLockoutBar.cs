using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// The wrong-password lockout over a password entry: a bar with a countdown that hides itself when
/// the time is up. The owner hears each change of IsLocked and disables its entry meanwhile.
/// </summary>
public sealed class UnlockLockoutBar
{
    private readonly InfoBar bar;
    private readonly CountdownChip chip = new();
    private readonly DispatcherTimer end = new();
    private readonly Action<bool> lockedChanged;

    public UnlockLockoutBar(string automationId, Action<bool> lockedChanged)
    {
        this.lockedChanged = lockedChanged;
        bar = new InfoBar
        {
            Severity = InfoBarSeverity.Warning,
            Title = CustomerCopy.UnlockLockoutTitle,
            IsClosable = false,
            IsOpen = false,
            Visibility = Visibility.Collapsed,
            Content = chip,
        };
        AutomationProperties.SetAutomationId(bar, automationId);
        end.Tick += (_, _) => Set(null);
    }

    public UIElement Bar => bar;

    public bool IsLocked { get; private set; }

    /// <summary>Null or zero ends the lockout; otherwise it runs for that many milliseconds from now.</summary>
    public void Set(ulong? remainingMs)
    {
        end.Stop();
        var locked = remainingMs is > 0;
        if (locked)
        {
            var until = DateTimeOffset.UtcNow.AddMilliseconds(remainingMs!.Value);
            bar.Message = CustomerCopy.UnlockLockoutBody(until);
            chip.Start(until, CustomerCopy.UnlockLockoutChip);
            end.Interval = TimeSpan.FromMilliseconds(remainingMs.Value);
            end.Start();
        }
        else
        {
            chip.Stop();
        }
        bar.IsOpen = locked;
        bar.Visibility = locked ? Visibility.Visible : Visibility.Collapsed;
        if (IsLocked != locked)
        {
            IsLocked = locked;
            lockedChanged(locked);
        }
    }

    /// <summary>Stops the countdown when the dialog holding the bar closes, so no timer outlives it.</summary>
    public void StopWhenClosed(ContentDialog dialog)
        => dialog.Closed += (_, _) => { end.Stop(); chip.Stop(); };
}
