using System.Windows.Input;

namespace TalbeRia.ControlPanel;

/// <summary>A command whose action runs on the WPF thread.</summary>
/// <remarks>
/// Concurrent executions are ignored while one is running.
/// </remarks>
public sealed class AsyncCommand : ICommand
{
    private readonly Func<Task> _run;
    private readonly Func<bool> _canExecute;
    /// <summary>
    /// This flag is not locked. It relies on every call coming on the dispatcher thread.
    /// </summary>
    private bool _running;

    public AsyncCommand(Func<Task> run, Func<bool>? canExecute = null)
    {
        _run = run ?? throw new ArgumentNullException(nameof(run));
        _canExecute = canExecute ?? (() => true);
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => !_running && _canExecute();

    public async void Execute(object? parameter)
    {
        try
        {
            // Resuming on the captured context keeps the flag and CanExecuteChanged on the WPF
            // thread.
            await ExecuteAsync().ConfigureAwait(true);
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            // Called from the WPF dispatcher, so a task must not escape and tear the window down.
        }
    }

    public async Task ExecuteAsync()
    {
        if (!CanExecute(null))
        {
            return;
        }

        // The flag is set before the first await, so a second Execute during the run finds
        // CanExecute false and returns.
        _running = true;
        RaiseCanExecuteChanged();
        try
        {
            await _run().ConfigureAwait(true);
        }
        finally
        {
            // This runs on failure too, so a faulted run never leaves the command disabled.
            _running = false;
            RaiseCanExecuteChanged();
        }
    }

    public void RaiseCanExecuteChanged() =>
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
