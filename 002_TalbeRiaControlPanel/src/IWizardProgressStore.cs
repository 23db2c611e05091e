namespace TalbeRia.ControlPanel;

/// <summary>
/// Where the guide remembers its place between runs.
/// </summary>
internal interface IWizardProgressStore
{
  /// <summary>Null when no place is saved.</summary>
  WizardProgress? Load();
  void Save(WizardProgress progress);
  /// <summary>
  /// Forgets the saved place, so the guide starts over on its next run.
  /// </summary>
  void Clear();
}
