using System.Diagnostics;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Win32;
using TalbeRia.ControlPanel.Pages;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>Picks an app to exclude: a row of the installed programs, or through Browse a program
/// file the list does not hold, judged by the same rules as the browse rows.</summary>
internal static class ExcludedPicker
{
    public sealed record Picked(string Name, string Path);

    private const string AppPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";

    /// <summary>Null when nothing was picked or the pick cannot be excluded; the person is told why.</summary>
    public static async Task<Picked?> PickAsync(XamlRoot root, IReadOnlyList<ExcludedApp> existing,
        Func<IReadOnlyList<InstalledProgram>, CancellationToken, Task<IReadOnlyList<InstalledProgram>>> namePlatforms)
    {
        // Each program's signature and folders are read from disk, so the list is built off the UI thread.
        var programs = await namePlatforms(await Task.Run(Installed), CancellationToken.None);
        var form = new FormDialog(root, "excl-pick", "\uE71D", CustomerCopy.ShieldsExcludedPickTitle);
        var search = form.Add(new TextBox { PlaceholderText = CustomerCopy.ShieldsExcludedPickSearch });
        AutomationProperties.SetAutomationId(search, "excl-pick-search");
        AutomationProperties.SetName(search, CustomerCopy.ShieldsExcludedPickSearch);
        var list = new StackPanel { Spacing = 2 };
        form.Add(new ScrollViewer { Content = list, MaxHeight = 360 });

        Picked? picked = null;
        void Fill()
        {
            list.Children.Clear();
            foreach (var group in ExcludedAppsView.Groups(programs, existing, search.Text))
            {
                var heading = new TextBlock
                {
                    Text = group.Heading.ToUpperInvariant(),
                    Style = AgResources.Style("AgEyebrow"),
                    Margin = new Thickness(0, 8, 0, 2),
                };
                AutomationProperties.SetAutomationId(heading, group.Id);
                list.Children.Add(heading);
                foreach (var row in group.Rows)
                    list.Children.Add(RowFor(row, () => { picked = new Picked(row.Name, row.Path); form.Close(); }));
            }
        }
        search.TextChanged += (_, _) => Fill();
        Fill();

        form.Buttons(CustomerCopy.ShieldsExcludedPickBrowse, AgButtonKind.Secondary, CustomerCopy.Cancel);
        // Enter in the search box neither browses nor closes.
        form.Dialog.DefaultButton = ContentDialogButton.None;
        var answer = await form.ShowAsync();
        if (picked is not null) return picked;
        if (answer != ContentDialogResult.Primary) return null;

        var picker = new FileOpenPicker { SuggestedStartLocation = PickerLocationId.ComputerFolder };
        picker.FileTypeFilter.Add(".exe");
        InitializeWithWindow.Initialize(picker, Win32Interop.GetWindowFromWindowId(root.ContentIslandEnvironment.AppWindowId));
        if (await picker.PickSingleFileAsync() is not { } file) return null;

        var named = await namePlatforms([Describe(file.Path)], CancellationToken.None);
        var row = ExcludedAppsView.Picker(named, existing, null)[0];
        if (row.Enabled) return new Picked(row.Name, row.Path);

        // An app already on the list has no line and needs no word.
        if (row.Line is { } why)
        {
            var refused = new FormDialog(root, "excl-pick-refused", "\uE71D", CustomerCopy.ShieldsExcludedPickTitle);
            refused.Text(why);
            refused.Dialog.CloseButtonText = CustomerCopy.Close;
            await refused.ShowAsync();
        }
        return null;
    }

    /// <summary>The machine's and the user's App Paths entries, each entry's default value being
    /// the program's path. Some entries quote it; one whose file is gone is left out.</summary>
    private static IReadOnlyList<InstalledProgram> Installed()
    {
        var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
        {
            using var entries = hive.OpenSubKey(AppPaths);
            foreach (var name in entries?.GetSubKeyNames() ?? [])
            {
                using var entry = entries!.OpenSubKey(name);
                if (entry?.GetValue(null) is string path && File.Exists(path = path.Trim('"'))) paths.Add(path);
            }
        }
        return paths.Select(Describe).ToList();
    }

    /// <summary>A program named by its file's description, else its file name.</summary>
    private static InstalledProgram Describe(string path) => new(
        FileVersionInfo.GetVersionInfo(path).FileDescription is { Length: > 0 } described ? described : Path.GetFileName(path),
        path, BrowserPrograms.IsKnown(path), ProgramFitReader.Of(path),
        SuggestedApps.IsSuggested(path, ExcludedAppsView.Read(path).Subject ?? string.Empty));

    /// <summary>A row that can't be picked stays in the list, dimmed, with its tag and line.</summary>
    private static Button RowFor(PickerRow row, Action pick)
    {
        var title = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        title.Children.Add(new TextBlock { Text = row.Name, Style = AgResources.Style("AgLabel") });
        if (row.Tag is { } tag) title.Children.Add(new Tag(tag));
        var text = new StackPanel { Spacing = 2, Children = { title } };
        if (row.Line is { } line)
            text.Children.Add(new TextBlock { Text = line, Style = AgResources.Style("AgHelp"), TextWrapping = TextWrapping.Wrap });

        var button = new Button { Content = text, Style = AgResources.Style("AgRowButtonStyle"), IsEnabled = row.Enabled };
        AutomationProperties.SetName(button, row.Name);
        button.Click += (_, _) => pick();
        return button;
    }
}
