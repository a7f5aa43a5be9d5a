using System;
using System.Text;
using KPodman.Core.Compat;
using KPodman.Core.Models;

namespace KPodman.Core.Pods;

// Renders a mount's action-button label: the bare mount path plus a trailing
// " [Track:a, b; Truck:c]" when metadata is known. A system pod is marked first
// ("[System]"), followed by any conflicts, then the track/truck groups.
public static class PodDisplayNameResolver
{
    private const int MaxNamesBeforeCollapsing = 3;

    public static string DisplayLabel(string mountPath, PodMetadata metadata)
    {
        return DisplayLabel(mountPath, metadata, false, null);
    }

    // Resolves the label for a mounted pod: its mount path plus, when metadata is known,
    // a trailing " [Track:a, b; Truck:c]" suffix. A system pod is marked first.
    public static string DisplayLabel(string mountPath, PodMetadata metadata, bool systemPod)
    {
        return DisplayLabel(mountPath, metadata, systemPod, null);
    }

    /// <summary>
    /// A null metadata counts as empty. Group order is System, conflicts, tracks, trucks. Example:
    /// a system pod with conflict x and tracks a, b gives "p [System; Conflict: x; Tracks:a, b]".
    /// </summary>
    public static string DisplayLabel(string mountPath, PodMetadata metadata, bool systemPod,
        System.Collections.Generic.IReadOnlyList<string>? conflicts)
    {
        bool hasConflicts = conflicts is not null && conflicts.Count > 0;
        bool hasMetadata = metadata is not null && !metadata.IsEmpty;

        if (!hasMetadata && !systemPod && !hasConflicts)
        {
            return mountPath;
        }
        var groups = new System.Collections.Generic.List<string>();
        if (systemPod)
        {
            groups.Add("System");
        }
        AddConflictGroup(groups, conflicts);
        if (hasMetadata)
        {
            AddGroup(groups, "Track", "Tracks", metadata.Tracks);
            AddGroup(groups, "Truck", "Trucks", metadata.Trucks);
        }
        return mountPath + " [" + string.Join("; ", groups) + "]";
    }

    // "<mountPath> [missing]".
    public static string MissingLabel(string mountPath)
    {
        return mountPath + " [missing]";
    }

    // True iff a display label ends with the " [missing]" marker MissingLabel produces.
    public static bool IsMissingLabel(string? displayLabel)
    {
        return displayLabel is not null && displayLabel.EndsWith(" [missing]", System.StringComparison.Ordinal);
    }

    internal static void AddGroup(System.Collections.Generic.List<string> groups, string singular, string plural, System.Collections.Generic.IReadOnlyList<string>? names)
    {
        if (names is null || names.Count == 0)
        {
            return;
        }
        // More than three names collapse to a count. Example: four tracks give "Tracks:4", and two
        // give "Tracks:a, b".
        if (names.Count > MaxNamesBeforeCollapsing)
        {
            groups.Add(plural + ":" + names.Count);
            return;
        }
        groups.Add((names.Count == 1 ? singular : plural) + ":" + string.Join(", ", names));
    }

    internal static void AddConflictGroup(System.Collections.Generic.List<string> groups, System.Collections.Generic.IReadOnlyList<string>? conflicts)
    {
        if (conflicts is null || conflicts.Count == 0)
        {
            return;
        }
        groups.Add((conflicts.Count == 1 ? "Conflict: " : "Conflicts: ") + string.Join(", ", conflicts));
    }
}

// Thrown for a malformed POD/EPD header.
public sealed class PodFormatException : System.IO.IOException
{
    public PodFormatException(string message) : base(message)
    {
    }
}
