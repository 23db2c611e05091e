using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// One dialog at a time.
///
/// `ContentDialog` throws when a second one is shown while a first is open. Every caller goes through
/// one method, and the caller that arrives second waits its turn.
/// </summary>
internal static class DialogGate
{
    /// <summary>
    /// One dialog at a time across the whole process.
    /// </summary>
    private static readonly SemaphoreSlim OneAtATime = new(1, 1);

    /// <summary>True while a dialog shown through the gate is open.</summary>
    public static bool IsOpen => OneAtATime.CurrentCount == 0;

    public static async Task<ContentDialogResult> ShowAsync(ContentDialog dialog, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(dialog);

        // A cancel during the wait throws before the slot is taken. The try starts only after the
        // wait succeeds, so Release always pairs with a held slot.
        await OneAtATime.WaitAsync(cancellationToken);
        try
        {
            // Cancelling closes a dialog that is already showing.
            using CancellationTokenRegistration registration = cancellationToken.Register(
                static state => ((ContentDialog)state!).DispatcherQueue.TryEnqueue(((ContentDialog)state!).Hide),
                dialog);

            // A dialog hidden by cancellation completes with None.
            return await dialog.ShowAsync();
        }
        finally
        {
            OneAtATime.Release();
        }
    }

    /// <summary>
    /// Names a dialog's own buttons for UI Automation. The buttons are template parts that exist only
    /// once the dialog is shown, so they are named when it opens. A button the dialog does not render
    /// is not there to name.
    /// </summary>
    public static void NameButtons(ContentDialog dialog, string? primary, string? close)
    {
        ArgumentNullException.ThrowIfNull(dialog);

        // Runs on every open, so a dialog shown again is named again.
        dialog.Opened += (sender, _) =>
        {
            Name(sender, "PrimaryButton", primary);
            Name(sender, "CloseButton", close);
        };
    }

    private static void Name(DependencyObject root, string part, string? id)
    {
        if (id is not null && Find(root, part) is { } button)
        {
            Ids.Name(button, id);
        }
    }

    private static FrameworkElement? Find(DependencyObject parent, string name)
    {
        int count = VisualTreeHelper.GetChildrenCount(parent);
        for (int index = 0; index < count; index++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(parent, index);

            // Depth-first and in child order. The first element with the name is the one returned.
            if (child is FrameworkElement element && element.Name == name)
            {
                return element;
            }

            if (Find(child, name) is { } nested)
            {
                return nested;
            }
        }

        return null;
    }
}
