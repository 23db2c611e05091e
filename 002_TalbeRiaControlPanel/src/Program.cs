using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using WinRT;
using Microsoft.Windows.AppLifecycle;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Single-instance gate for the whole app before WinUI starts. A second launch redirects its
/// activation to the running instance and exits.
/// </summary>
public static partial class Program
{
    private const string InstanceKey = "TalbeRia.ControlPanel";
    // Explicit AppUserModelID for this process.
    private const string AppUserModelId = "TalbeRia.ControlPanel";

    [STAThread]
    public static void Main(string[] args)
    {
        // The ID is set before any window exists. Windows created later are then grouped under it.
        Native.SetCurrentProcessExplicitAppUserModelID(AppUserModelId);
        // DPI awareness is process-wide and must be set before anything queries a monitor.
        WindowPlacement.EnablePerMonitorV2();
        // This must run before the first WinRT object is touched, which is the AppInstance lookup
        // below.
        ComWrappersSupport.InitializeComWrappers();

        if (!IsSingleInstanceLaunch(args, out var instanceKey))
        {
            Start();
            return;
        }

        // The first process to register the key becomes the main instance. Every later launch sees
        // IsCurrent as false.
        AppInstance mainInstance = AppInstance.FindOrRegisterForKey(instanceKey);
        if (!mainInstance.IsCurrent)
        {
            // Synchronous wait is safe here: WinUI has not started, so no dispatcher that a
            // redirected activation needs is blocked.
            AppActivationArguments activation = AppInstance.GetCurrent().GetActivatedEventArgs();
            // The second process exits without starting WinUI, so it never shows a window of its
            // own.
            mainInstance.RedirectActivationToAsync(activation).AsTask().GetAwaiter().GetResult();
            return;
        }
        // One live activation handler is enough: App.ActivateExisting selects and focuses the
        // existing window.
        mainInstance.Activated += (_, activation) => App.ActivateExisting(activation);

        // The handler is attached before Start, which blocks until the app exits.
        Start();
    }

    private static void Start()
    {
        Microsoft.UI.Xaml.Application.Start(_ =>
        {
            // Continuations after an await resume on the UI thread's dispatcher queue.
            SynchronizationContext.SetSynchronizationContext(new DispatcherQueueSynchronizationContext(
                DispatcherQueue.GetForCurrentThread()));
            // Constructing App makes it Application.Current, so the reference need not be kept.
            new App();
        });
    }

    /// <summary>
    /// Whether this launch competes for the single-instance key; every launch does.
    /// </summary>
    private static bool IsSingleInstanceLaunch(string[] args, out string key)
    {
        // A fixed key makes every launch share one instance, whatever its arguments.
        key = InstanceKey;
        return true;
    }

    private static partial class Native
    {
        /// <summary>
        /// UTF-16 marshalling matches the wide-string parameter of this export.
        /// </summary>
        [LibraryImport("shell32.dll", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int SetCurrentProcessExplicitAppUserModelID(string appId);
    }
}
