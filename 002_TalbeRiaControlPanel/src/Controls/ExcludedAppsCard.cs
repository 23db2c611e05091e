/*
 * Builds a card that lists excluded apps, with fixed help lines and an add button, and raises
 * events instead of changing any data itself. The constructor sets up the static parts once and in
 * a fixed order. Each call to Show rebuilds the rows from one ShieldsView and toggles which lines
 * are visible. Each row starts loading its icon through ProgramIcons and does not wait for it.
 * ShowFailure works separately from Show and controls only the error line.
 */
using System.Runtime.InteropServices;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;

namespace TalbeRia.ControlPanel.Controls;

// The excluded-apps card: the two notes, the rows in the order the view
// gives them, the empty line, and the add button with its lock badge
// and full line. It holds no model: Show reads one ShieldsView, and a
// row's Remove hands its own ExcludedApp back untouched.
public sealed class ExcludedAppsCard : StackPanel
{
    /// <summary>
    /// Every text line shares the AgHelp style and a left margin of 70, so the lines line up with
    /// the list and the add row.
    /// </summary>
    private readonly TextBlock note = new()
    {
        Style = AgResources.Style("AgHelp"),
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(70, 0, 20, 8),
    };

    /// <summary>
    /// Starts collapsed; Show reveals it only while view.YouthArmed is true.
    /// </summary>
    private readonly TextBlock youth = new()
    {
        Style = AgResources.Style("AgHelp"),
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(70, 0, 20, 8),
        Visibility = Visibility.Collapsed,
    };

    /// <summary>
    /// Holds one Grid per ExcludedRow, cleared and rebuilt on every Show.
    /// </summary>
    private readonly StackPanel list = new()
    {
        Margin = new Thickness(70, 0, 20, 0),
        Spacing = 4,
    };

    /// <summary>
    /// Show toggles this line and the list opposite each other, so exactly one of them is visible.
    /// </summary>
    private readonly TextBlock empty = new()
    {
        Style = AgResources.Style("AgHelp"),
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(70, 0, 20, 8),
    };

    /// <summary>
    /// Show disables this button whenever view.ExcludedFull is true.
    /// </summary>
    private readonly Button add = new() { Style = AgResources.ButtonStyle(AgButtonKind.Secondary), MinHeight = 40 };
    private readonly LockBadge lockBadge = new(id: "excl-add-lock");

    /// <summary>
    /// Stays hidden until Show finds the view full; Show rewrites the text on every call.
    /// </summary>
    private readonly TextBlock full = new()
    {
        Style = AgResources.Style("AgHelp"),
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(70, 4, 20, 0),
        Visibility = Visibility.Collapsed,
    };

    /// <summary>
    /// Show never touches this line, so an error stays visible across later Show calls until
    /// ShowFailure is called with null or empty text.
    /// </summary>
    private readonly TextBlock failed = new()
    {
        Style = AgResources.Style("AgHelp"),
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(70, 4, 20, 0),
        Visibility = Visibility.Collapsed,
    };

    /// <summary>
    /// The children are added once in a fixed order (note, youth, list, empty, add row, full,
    /// failed), so hiding a line collapses its slot without moving the others.
    /// </summary>
    public ExcludedAppsCard()
    {
        Spacing = 0;

        note.Text = "For apps with no way into other content, like banking apps and password managers. Browsers and apps like YouTube or TikTok can't be added.";
        youth.Text = "Youth accounts are checked in every app, whatever this list holds.";
        empty.Text = "No apps are excluded.";

        AutomationProperties.SetAutomationId(note, "excl-note");
        AutomationProperties.SetAutomationId(youth, "excl-youth");
        AutomationProperties.SetAutomationId(list, "excl-list");
        AutomationProperties.SetAutomationId(empty, "excl-empty");
        AutomationProperties.SetAutomationId(add, "excl-add");
        AutomationProperties.SetAutomationId(failed, "excl-add-error");

        add.Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                AgResources.Icon("\uE710", 14, "AgTextBrush"),
                new TextBlock { Text = "Add an app", VerticalAlignment = VerticalAlignment.Center },
            },
        };
        // Passes the add field rather than the event sender, so listeners always get the same
        // element that AddButton exposes.
        add.Click += (_, _) => AddClicked?.Invoke(add);

        // Puts the lock badge beside the add button on the same horizontal line.
        StackPanel addRow = new()
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            Margin = new Thickness(70, 4, 20, 16),
        };
        addRow.Children.Add(add);
        addRow.Children.Add(lockBadge);

        Children.Add(note);
        Children.Add(youth);
        Children.Add(list);
        Children.Add(empty);
        Children.Add(addRow);
        Children.Add(full);
        Children.Add(failed);
    }

    // The button only says it was asked for, and hands itself on so the
    // listener can anchor under the control the person chose.
    public event Action<FrameworkElement>? AddClicked;

    // This row's button says it was asked to go, with the row's app.
    public event Action<FrameworkElement, ExcludedApp>? RemoveClicked;

    /// <summary>
    /// Exposes the same button that AddClicked passes, so callers can anchor to it or focus it
    /// outside a click.
    /// </summary>
    public FrameworkElement AddButton => add;

    /// <summary>
    /// Throws on a null view; addDirection and tip go straight to the lock badge. Example: a view
    /// with zero rows shows the empty line and hides the list, and a view with three rows shows the
    /// list with three row grids.
    /// </summary>
    public void Show(ShieldsView view, string addDirection, string tip)
    {
        ArgumentNullException.ThrowIfNull(view);

        youth.Visibility = view.YouthArmed ? Visibility.Visible : Visibility.Collapsed;
        empty.Visibility = view.ExcludedRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        list.Visibility = view.ExcludedRows.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

        add.IsEnabled = !view.ExcludedFull;
        full.Visibility = view.ExcludedFull ? Visibility.Visible : Visibility.Collapsed;
        full.Text = "You can exclude up to 50 apps.";
        lockBadge.Apply(addDirection, tip);

        // Clearing first keeps repeated Show calls from stacking duplicate rows; the click
        // handlers of the old rows are discarded with them.
        list.Children.Clear();
        foreach (ExcludedRow row in view.ExcludedRows)
        {
            list.Children.Add(RowFor(row));
        }
    }

    // Shows an error line under the add button; an empty line hides it again.
    public void ShowFailure(string text)
    {
        // A null text is stored as empty, and both null and empty hide the line.
        failed.Text = text ?? string.Empty;
        failed.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Three columns: the icon sized to its content, the text taking the remaining width, and the
    /// Remove button sized to its content. The row's id and name go on the grid for automation.
    /// </summary>
    private FrameworkElement RowFor(ExcludedRow row)
    {
        Grid grid = new()
        {
            ColumnSpacing = 12,
            MinHeight = 40,
        };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        AutomationProperties.SetAutomationId(grid, row.RowId);
        AutomationProperties.SetName(grid, row.Name);

        Image icon = new()
        {
            Width = 24,
            Height = 24,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // The image starts with no source and stays blank unless the background load assigns one.
        icon.Source = null;
        grid.Children.Add(icon);
        if (row.App.Path is { } iconPath)
        {
            // The task is discarded, so rows appear at once and icons fill in later; an app with
            // no Path gets no icon.
            _ = ProgramIcons.LoadAsync(iconPath, icon);
        }

        StackPanel text = new()
        {
            Spacing = 2,
            VerticalAlignment = VerticalAlignment.Center,
        };

        text.Children.Add(new TextBlock
        {
            Text = row.Name,
            Style = AgResources.Style("AgLabel"),
        });

        // Any non-null warning adds the warning line, including an empty string.
        if (row.Warning is { } warning)
        {
            StackPanel warningRow = new()
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
            };
            // A gold Tag with no text, showing only its glyph next to the warning.
            warningRow.Children.Add(new Tag(string.Empty, TagTone.Gold, "\uE7BA"));
            TextBlock warningText = new()
            {
                Text = warning,
                Style = AgResources.Style("AgHelp"),
                TextWrapping = TextWrapping.Wrap,
            };
            AutomationProperties.SetAutomationId(warningText, row.WarningId);
            warningRow.Children.Add(warningText);
            text.Children.Add(warningRow);
        }

        Grid.SetColumn(text, 1);
        grid.Children.Add(text);

        Button remove = new()
        {
            Content = "Remove",
            Style = AgResources.ButtonStyle(AgButtonKind.Quiet),
            MinHeight = 40,
            VerticalAlignment = VerticalAlignment.Center,
        };
        AutomationProperties.SetAutomationId(remove, row.RemoveId);
        AutomationProperties.SetName(remove, row.RemoveLabel);
        // The lambda captures this row, so the event carries this row's own ExcludedApp together
        // with the button that was pressed.
        remove.Click += (_, _) => RemoveClicked?.Invoke(remove, row.App);
        Grid.SetColumn(remove, 2);
        grid.Children.Add(remove);

        return grid;
    }
}

// A program's own icon at 24, read from the system's thumbnail for the
// file; a path with nothing to read out of it leaves the image empty.
internal static class ProgramIcons
{
    /// <summary>
    /// Resolves the path to a StorageFile, asks for a single-item thumbnail at size 24, and loads
    /// it into a BitmapImage. A null thumbnail or any of the four caught exception types leaves the
    /// image unchanged. Any other exception faults the returned task.
    /// </summary>
    public static async Task LoadAsync(string path, Image image)
    {
        try
        {
            StorageFile file = await StorageFile.GetFileFromPathAsync(path);
            using StorageItemThumbnail? thumbnail = await file.GetThumbnailAsync(ThumbnailMode.SingleItem, 24);
            if (thumbnail is not null)
            {
                BitmapImage bitmap = new();
                // The bitmap is awaited before it is assigned, so the Image only ever receives a
                // source that has finished loading.
                await bitmap.SetSourceAsync(thumbnail);
                image.Source = bitmap;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or COMException or ArgumentException)
        {
        }
    }
}
