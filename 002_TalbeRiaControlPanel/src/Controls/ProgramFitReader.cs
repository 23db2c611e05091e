/*
 * Gathers three yes/no facts about a program path and hands them to ProgramFitness.Decide for the
 * verdict. Each fact is looked up only when the one before it held. A path off a fixed drive skips
 * the access checks, and the exclusions listing is read only for a locked file.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace TalbeRia.ControlPanel.Controls;

/// <summary>
/// Reads the facts about an installed program that decide whether it may be managed: whether it
/// stands on a fixed drive, whether only administrators can write it and its folders, and whether
/// its exclusions listing carries a thumbprint.
/// </summary>
internal static class ProgramFitReader
{
    public static ProgramFit Of(string path)
    {
        string? root = ProgramFitness.PlainRoot(path);
        bool onFixedDrive = root != null && IsFixed(root);
        bool locked = onFixedDrive && OnlyAdministratorsCanWrite(path);
        bool hasThumbprint = locked && ExcludedAppsView.Read(path).Thumbprint != null;
        return ProgramFitness.Decide(onFixedDrive, locked, hasThumbprint);
    }

    private static bool IsFixed(string root)
    {
        try
        {
            return new DriveInfo(root).DriveType == DriveType.Fixed;
        }
        catch (ArgumentException)
        {
            // A root that DriveInfo rejects counts as not fixed.
            return false;
        }
    }

    private static bool OnlyAdministratorsCanWrite(string path)
    {
        try
        {
            FileInfo file = new(path);
            // A missing file cannot count as locked, and the file itself is judged with own set
            // true.
            if (!file.Exists || !Holds(file.GetAccessControl(), true)) return false;

            // The file and its immediate folder are judged with own true, and every ancestor up to
            // the root is judged with own false.
            bool own = true;
            for (DirectoryInfo? folder = file.Directory; folder != null; folder = folder.Parent)
            {
                if (!Holds(folder.GetAccessControl(), own)) return false;
                own = false;
            }
            return true;
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException or InvalidOperationException or PlatformNotSupportedException)
        {
            return false;
        }
    }

    private static bool Holds(FileSystemSecurity security, bool own)
    {
        // An owner that does not come back as a SID is passed as an empty string.
        string owner = (security.GetOwner(typeof(SecurityIdentifier)) as SecurityIdentifier)?.Value ?? string.Empty;
        // Both explicit and inherited rules are taken, and InheritOnly rules are flagged because
        // such entries do not apply to the object itself.
        AccessEntry[] entries = security.GetAccessRules(true, true, typeof(SecurityIdentifier))
            .Cast<FileSystemAccessRule>()
            .Select(rule => new AccessEntry(
                ((SecurityIdentifier)rule.IdentityReference).Value,
                (uint)(int)rule.FileSystemRights,
                rule.AccessControlType == AccessControlType.Allow,
                (rule.PropagationFlags & PropagationFlags.InheritOnly) != 0))
            .ToArray();
        return !ProgramFitness.WritableByOthers(owner, entries, own);
    }
}
