namespace TalbeRia.ControlPanel;
/// <summary>
/// The client's verified view of the self-update: the installed
/// version, an agent-published release when one is eligible, and
/// the download size the restart window depends on
/// (update-progress spec R5). Seen frames flow from the manifest
/// poll; <see cref="DownloadedBytes"/>/<see cref="TotalBytes"/>
/// belong to <see cref="UpdatePhase.Downloading"/> and advance
/// from 0 to the total.
/// </summary>
/// <param name="CurrentVersion">The version this panel shipped
/// with.</param>
/// <param name="AvailableVersion">The verified available
/// release's version.</param>
/// <param name="Phase">Where the update stands.</param>
/// <param name="DownloadedBytes">Transferred bytes once known
/// (progress R4).</param>
/// <param name="TotalBytes">The artefact size once known.</param>
public sealed record UpdateStatus(
    string CurrentVersion,
    string AvailableVersion,
    UpdatePhase Phase,
    long? DownloadedBytes = null,
    long? TotalBytes = null)
{
    /// <summary>
    /// The download percentage clamped into 0..100, or null
    /// while the total is unknown (never divide and lie).
    /// </summary>
    public int? DownloadPercent
    {
        get
        {
            // Both counts must be known and the total positive, so a zero total reports null
            // instead of dividing by zero.
            if (DownloadedBytes is not { } done ||
                TotalBytes is not { } total || total <= 0)
            {
                return null;
            }

            // Clamping keeps the result within 0..100 even for negative or overshooting counts.
            // Integer division truncates, so 999 of 1000 bytes reads 99 and 100 appears only once
            // done equals total.
            return (int)(Math.Clamp(done, 0L, total) * 100L / total);
        }
    }
}
