using System.IO;

namespace TalbeRia.ControlPanel;

/// <summary>The guide's place kept as JSON in a file. A file that cannot be read or written is treated as no saved place, so the guide never fails over it.</summary>
internal sealed class WizardProgressFile(string path) : IWizardProgressStore
{
    /// <summary>The real one: <c>%LOCALAPPDATA%\TalbeRia\wizard.json</c>.</summary>
    public static WizardProgressFile Default() => new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TalbeRia", "wizard.json"));

    public WizardProgress? Load()
    {
        try
        {
            return File.Exists(path) ? WizardProgress.FromJson(File.ReadAllText(path)) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public void Save(WizardProgress progress)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, progress.ToJson());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }

    public void Clear()
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }
}
