using System.Collections.Generic;

namespace TalbeRia.ControlPanel;

// Exactly what the control panel's account tab renders: Sign-in expander,
// plan line, Manage link, one card per registered device (rename/remove on
// this machine), the offline state, and the two quiet buttons. A device
// belongs to an account, not to this install — a username and password gets
// it onto a machine with nothing installed.
public sealed record AccountView
{
    // Signed-in username, or a fresh-install prompt while offline; empty when
    // not signed in.
    public string SignedInAs { get; init; } = string.Empty;

    // Plan line — plan label, device count, protection, airgap-origin notice.
    public string PlanLine { get; init; } = string.Empty;

    // Plan-limit notice; empty when none.
    public string OverPlan { get; init; } = string.Empty;

    // The Manage link is dropped offline rather than drawn at a dead URL — the
    // page cannot be opened from there.
    public bool ShowManage { get; init; }
    /// <summary>
    /// Derived, never stored: whenever ShowManage is false this is empty, so a view built offline
    /// carries no link to draw.
    /// </summary>
    public string ManageUrl => ShowManage ? "https://account-portal.example/account" : string.Empty;

    // Add device opens the caller's in-app pairing — the caller owns that step
    // — so it rests where there is no account to register a device with.
    public bool AddDeviceEnabled { get; init; }

    public bool SignOutEnabled { get; init; }

    // Why sign-out is switched off, or empty.
    public string SignOutOff { get; init; } = string.Empty;

    // Offline state pre-empts the device list.
    public bool Offline { get; init; }
    public bool Loading { get; init; }

    /// <summary>
    /// Defaults to an empty list, so a view built without devices renders no cards instead of
    /// holding null.
    /// </summary>
    public IReadOnlyList<DeviceRow> Devices { get; init; } = [];

    // The rename entry open, and its current text.
    public bool Renaming { get; init; }
    public string RenameText { get; init; } = string.Empty;
    /// <summary>
    /// Set by whoever builds the view; nothing in this record ties it to RenameText or Renaming.
    /// </summary>
    public bool SaveEnabled { get; init; }

    // Last error, or empty.
    public string Error { get; init; } = string.Empty;
}
