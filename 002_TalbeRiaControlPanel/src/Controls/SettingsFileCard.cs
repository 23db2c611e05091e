/*
 * Builds a card with export and import buttons and two status lines, and drives the save and open
 * file pickers for a settings file through an attached PanelModel. Attach must be called before
 * the buttons do anything, because both handlers return early while model is null. Show pushes
 * each new SettingsFileView, which enables or disables the buttons and updates the status lines.
 * Export asks the model for text, writes it to a chosen file and reports the outcome back to the
 * model. Import reads a chosen file under a size limit, passes its text to the model and shows the
 * result in a dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using WinRT.Interop;
using Microsoft.UI;
using Microsoft.UI.Content;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;

namespace TalbeRia.ControlPanel.Controls;

// Settings file.
public sealed class SettingsFileCard : UserControl
{
    private PanelModel? model;
    /// <summary>
    /// Starts as a default view so that Show has a previous Saved and Error to compare against,
    /// even on its first call.
    /// </summary>
    private SettingsFileView view = new();

    private readonly Card card = new();
    private readonly Button export = new();
    private readonly Button import = new();
    private readonly TextBlock saved = new();
    private readonly TextBlock error = new();

    public SettingsFileCard()
    {
        Content = card;
        IsTabStop = false;
        card.CardId = "pf-settings-file";
        card.Title = "Settings file";
        card.Description = "Save your shields, schedules, allowed sites and apps, and preferences to a file, or load them from one. Your tier, lock, partner and Youth settings are never in the file.";
        card.Glyph = "\uE8B7";

        Button(export, "Export settings…", "pf-sf-export", () => MainWindow.Run(ExportAsync()));
        Button(import, "Import settings…", "pf-sf-import", () => MainWindow.Run(ImportAsync()));
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        buttons.Children.Add(export);
        buttons.Children.Add(import);

        // Both status lines start collapsed and become visible only when Show gives them text.
        Line(saved, "pf-sf-saved", "AgAccentInkBrush");
        Line(error, "pf-sf-error", "AgDangerInkBrush");

        card.Rows.Add(buttons);
        card.Rows.Add(saved);
        card.Rows.Add(error);
    }

    public void Attach(PanelModel panel) => model = panel ?? throw new ArgumentNullException(nameof(panel));

    /// <summary>
    /// Replaces the stored view, keeping the old one only to decide whether each status text
    /// changed and should be announced.
    /// </summary>
    public void Show(SettingsFileView next)
    {
        ArgumentNullException.ThrowIfNull(next);
        var before = view;
        view = next;
        // Both handlers also check view.Enabled, so a disabled view blocks export and import even
        // if a click still arrives.
        export.IsEnabled = next.Enabled;
        import.IsEnabled = next.Enabled;
        Say(saved, next.Saved, before.Saved);
        Say(error, next.Error, before.Error);
    }

    /// <summary>The window that owns this card — the XAML root's content island. Used to
    /// give the native file pickers a parent from which they can be shown.</summary>
    private nint WindowHandle()
    {
        var env = XamlRoot?.ContentIslandEnvironment;
        // A card without a XamlRoot yields zero, and both ExportAsync and ImportAsync return
        // without opening a picker in that case.
        return env is null ? 0 : Win32Interop.GetWindowFromWindowId(env.AppWindowId);
    }

    private async Task ExportAsync()
    {
        var handle = WindowHandle();
        if (model is null || !view.Enabled || handle == 0) return;

        // A null result from the model ends the export before any picker is shown.
        string? text = await model.ExportSettingsAsync(CancellationToken.None);
        if (text is null) return;

        var picker = new FileSavePicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            SuggestedFileName = Path.GetFileNameWithoutExtension(CustomerCopy.SettingsFileName(DateOnly.FromDateTime(DateTime.Now))),
        };
        picker.FileTypeChoices.Add("Settings file", new List<string> { ".agsettings" });
        // The picker is tied to the owning window handle before PickSaveFileAsync is called.
        InitializeWithWindow.Initialize(picker, handle);

        StorageFile? file = await picker.PickSaveFileAsync();
        // Cancelling the picker gives null and leaves the model untouched.
        if (file is null) return;

        // Model state changes only after the write completes.
        try
        {
            await FileIO.WriteTextAsync(file, text, UnicodeEncoding.Utf8);
            // Only IOException, UnauthorizedAccessException and COMException are reported as a
            // failed write; any other exception faults the task without notifying the model.
            model.SettingsExported(written: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or COMException) { model.SettingsExported(written: false); }
    }

    private async Task ImportAsync()
    {
        var handle = WindowHandle();
        if (model is null || !view.Enabled || handle == 0) return;

        var picker = new FileOpenPicker { SuggestedStartLocation = PickerLocationId.DocumentsLibrary };
        picker.FileTypeFilter.Add(".agsettings");
        InitializeWithWindow.Initialize(picker, handle);

        StorageFile? file = await picker.PickSingleFileAsync();
        if (file is null) return;

        SettingsImportResult result;
        try
        {
            // Bounded read BEFORE reading the whole file.
            const ulong readBoundBytes = 60 * 1024;
            var props = await file.GetBasicPropertiesAsync();
            result = props.Size > readBoundBytes
                ? new SettingsImportResult.Refused()
                : await model.ImportSettingsAsync(await FileIO.ReadTextAsync(file, UnicodeEncoding.Utf8), CancellationToken.None);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or COMException or ArgumentException) { result = new SettingsImportResult.Refused(); }

        // One plain sentence.
        var display = SettingsImportDisplay.From(result);
        // No dialog appears when From returns null or when the card has no XamlRoot to attach it
        // to.
        if (display is { } shown && XamlRoot is { } root)
            await ShowResultAsync(root, shown);
    }

    private static async Task ShowResultAsync(XamlRoot root, SettingsImportDisplay display)
    {
        var stack = new StackPanel { Spacing = 8 };
        stack.Children.Add(new TextBlock { Text = display.Lead, Style = AgResources.Style("AgBody"), TextWrapping = TextWrapping.Wrap });
        foreach (var line in display.Skipped)
            stack.Children.Add(new TextBlock { Text = "• " + line, Style = AgResources.Style("AgBody"), TextWrapping = TextWrapping.Wrap });
        // The not-set heading and its bullets appear only when NotSetLead is nonempty.
        if (display.NotSetLead.Length > 0)
        {
            stack.Children.Add(new TextBlock { Text = display.NotSetLead, Style = AgResources.Style("AgBody"), TextWrapping = TextWrapping.Wrap });
            foreach (var line in display.NotSet)
                stack.Children.Add(new TextBlock { Text = "• " + line, Style = AgResources.Style("AgBody"), TextWrapping = TextWrapping.Wrap });
        }

        var dialog = new ContentDialog { XamlRoot = root, Style = AgResources.Style("AgContentDialogStyle") };
        dialog.Title = new TextBlock { Text = "Settings file", Style = AgResources.Style("AgDialogTitle") };
        // MaxHeight caps the content at 360 so that a long list of skipped items scrolls inside
        // the dialog.
        dialog.Content = new ScrollViewer { Content = stack, MaxHeight = 360 };
        dialog.CloseButtonText = "Done";
        dialog.DefaultButton = ContentDialogButton.Close;
        AutomationProperties.SetAutomationId(dialog, "dlg-sf-result");
        AutomationProperties.SetName(dialog, "Settings file");
        DialogGate.NameButtons(dialog, null, "dlg-sf-done");
        await DialogGate.ShowAsync(dialog);
    }

    private static void Button(Button button, string text, string id, System.Action click)
    {
        button.Content = text;
        button.Style = AgResources.ButtonStyle(AgButtonKind.Secondary);
        Ids.Name(button, id, string.Empty);
        AutomationProperties.SetName(button, text);
        // The handler ignores sender and event arguments and runs the supplied action.
        button.Click += (_, _) => click();
    }

    private static void Line(TextBlock line, string id, string brush)
    {
        line.Style = AgResources.Style("AgHelp");
        line.Foreground = Themes.Brushes.Get(brush);
        line.TextWrapping = TextWrapping.Wrap;
        line.Visibility = Visibility.Collapsed;
        // The polite live setting lets assistive technology read the line when Say raises
        // LiveRegionChanged.
        AutomationProperties.SetLiveSetting(line, AutomationLiveSetting.Polite);
        Ids.Name(line, id, string.Empty);
    }

    private static void Say(TextBlock line, string text, string before)
    {
        line.Text = text;
        line.Visibility = text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        // Announces only nonempty text that differs from the previous value, so repeated calls to
        // Show with the same message are not read again; a peer is created when the line has none
        // yet.
        if (text.Length > 0 && text != before)
            (FrameworkElementAutomationPeer.FromElement(line) ?? FrameworkElementAutomationPeer.CreatePeerForElement(line))
                ?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
    }
}
