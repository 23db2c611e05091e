using System.Diagnostics;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>Picks an app to exclude: a program file, judged by the same rules as the browse rows.</summary>
internal static class ExcludedPicker
{
    public sealed record Picked(string Name, string Path);

    /// <summary>Null when nothing was picked or the pick cannot be excluded; the person is told why.</summary>
    public static async Task<Picked?> PickAsync(XamlRoot root, IReadOnlyList<ExcludedApp> existing,
        Func<IReadOnlyList<InstalledProgram>, CancellationToken, Task<IReadOnlyList<InstalledProgram>>> namePlatforms)
    {
        var picker = new FileOpenPicker { SuggestedStartLocation = PickerLocationId.ComputerFolder };
        picker.FileTypeFilter.Add(".exe");
        InitializeWithWindow.Initialize(picker, Win32Interop.GetWindowFromWindowId(root.ContentIslandEnvironment.AppWindowId));
        if (await picker.PickSingleFileAsync() is not { } file) return null;

        var name = FileVersionInfo.GetVersionInfo(file.Path).FileDescription is { Length: > 0 } described ? described : file.DisplayName;
        var named = await namePlatforms(
            [new InstalledProgram(name, file.Path, BrowserPrograms.IsKnown(file.Path), ProgramFitReader.Of(file.Path))],
            CancellationToken.None);
        var row = ExcludedAppsView.Picker(named, existing, null)[0];
        if (row.Enabled) return new Picked(row.Name, row.Path);

        // An app already on the list has no line and needs no word.
        if (row.Line is { } why)
        {
            await DialogGate.ShowAsync(new ContentDialog
            {
                XamlRoot = root,
                Title = CustomerCopy.ShieldsExcludedPickTitle,
                Content = why,
                CloseButtonText = "OK",
            });
        }
        return null;
    }
}
