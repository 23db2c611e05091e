using System.Reflection;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppLifecycle;

namespace TalbeRia.ControlPanel;

/// <summary>
/// Builds the model over the service, opens the one window and takes the launches that later
/// processes redirect here. A -smoke run captures the panel over the demo service and exits.
/// </summary>
public partial class App : Application
{
    private static MainWindow? window;
    private static IServiceClient? client;

    public App() => InitializeComponent();

    /// <summary>The remembered reports, shared by every report the window opens.</summary>
    public static ReportHistory ReportHistory { get; } = ReportHistory.Default();

    /// <summary>
    /// Program calls this off the UI thread, possibly before the window exists; such an early
    /// launch is dropped, a later one runs on the window's queue and brings the window forward.
    /// </summary>
    public static void ActivateExisting(AppActivationArguments activation)
    {
        var line = (activation.Data as Windows.ApplicationModel.Activation.ILaunchActivatedEventArgs)?.Arguments;
        if (window is not { } w || client is not { } c) return;
        w.DispatcherQueue.TryEnqueue(() =>
        {
            if (LaunchIntents.ReportHoldIdOfCommandLine(line) is { } holdId) w.OpenReport(holdId, c, ownsWindow: false);
            else w.HandOff(LaunchIntents.ParseCommandLine(line));
            if (w.AppWindow.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Minimized } p) p.Restore();
            w.Activate();
        });
    }

    protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs e)
    {
        // The process's own arguments: WinUI leaves e.Arguments unset in a desktop app.
        var args = Environment.GetCommandLineArgs();
        var version = typeof(App).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "";
        var prompt = new LatePrompt();
        if (Array.IndexOf(args, "-smoke") is var at and >= 0)
        {
            Smoke(args.ElementAtOrDefault(at + 1) ?? "", prompt, version);
            return;
        }
        client = new PipeServiceClient();
        var w = new MainWindow(new PanelModel(client, prompt) { BuildVersion = version, OcrEngineProbe = OcrProbe.Available });
        prompt.Target = new UnlockPromptView(w);
        w.Activate();
        // A window opened for a report belongs to it and closes when the report is done.
        if (LaunchIntents.ReportHoldId(args) is { } holdId) w.OpenReport(holdId, client, ownsWindow: true);
        else w.HandOff(LaunchIntents.Parse(args));
        window = w;
    }

    private static void Smoke(string directory, LatePrompt prompt, string version)
    {
        var fake = FakeServiceClient.Demo();
        var feed = new ShotsFeed(DateTimeOffset.Now);
        var w = new MainWindow(PanelModel.ForShots(fake, prompt, feed, version, OcrProbe.Available)) { CaptureMode = true };
        prompt.Target = new UnlockPromptView(w);
        ((FrameworkElement)w.Content).Loaded += async (_, _) =>
        {
            await w.CaptureAsync(directory, fake, feed);
            Environment.Exit(Environment.ExitCode);
        };
        w.Activate();
    }

    /// <summary>
    /// The model needs a prompt before the window exists, and the prompt needs the window; this
    /// one is handed to the model and pointed at the window once it is made.
    /// </summary>
    private sealed class LatePrompt : IUnlockPrompt
    {
        public IUnlockPrompt? Target { get; set; }

        public Task<UnlockScript?> CollectAsync(UnlockPrompt prompt, CancellationToken cancellationToken) =>
            Target?.CollectAsync(prompt, cancellationToken) ?? Task.FromResult<UnlockScript?>(new UnlockScript { Abandon = true });
    }
}
