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

// Recovers a .SIT entry's display name from its bytes: the line following a
// "!Race Track Name" marker, else the entry name without its extension.
public static class SitTrackNameParser
{
    private const string TrackNameMarker = "!Race Track Name";
    private static readonly byte[] TraxxV1 = PodText.Latin1.GetBytes("TRAXXV1");
    private static readonly byte[] TraxxV2 = PodText.Latin1.GetBytes("TRAXXV2");

    // The track's display name when the content records one, else the entry
    // name with its ".SIT" extension dropped.
    public static string DisplayName(byte[] sitBytes, string entryName)
    {
        // Only the text before any Traxx marker is scanned: Latin-1 decoding is byte-for-byte,
        // so marker offsets map exactly onto positions in the original array.
        int searchEnd = TraxxTailStart(sitBytes);
        string localText = PodText.Latin1.GetString(sitBytes, 0, searchEnd);
        // "\r\n" must be replaced before a lone '\r'. In the other order each "\r\n" becomes two
        // breaks, and the blank line after the marker would hide the name.
        string[] lines = localText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        // A marker on the last line has no following line and is skipped. A blank line after a
        // marker lets the search go on to a later marker.
        for (int index = 0; index < lines.Length - 1; index++)
        {
            if (lines[index].Trim() == TrackNameMarker)
            {
                string candidate = lines[index + 1].Trim();
                if (candidate.Length > 0)
                {
                    return candidate;
                }
            }
        }
        return TitleWithoutExtension(entryName, ".SIT");
    }

    // Where the Traxx tail begins: the first TRAXXV1 or TRAXXV2 marker when present,
    // else the end of the bytes.
    internal static int TraxxTailStart(byte[]? bytes)
    {
        if (bytes is null)
        {
            return 0;
        }
        int v1 = IndexOf(bytes, TraxxV1);
        int v2 = IndexOf(bytes, TraxxV2);
        // The earlier of the two markers wins. Example: v1 = -1, v2 = 40 gives 40.
        int markerStart = v1 < 0 ? v2 : v2 < 0 ? v1 : Math.Min(v1, v2);
        if (markerStart >= 0)
        {
            return markerStart;
        }
        return bytes.Length;
    }

    private static int IndexOf(byte[] haystack, byte[] needle)
    {
        // Naive scan. An empty needle would match at 0, but both needles here are fixed and
        // non-empty.
        for (int start = 0; start + needle.Length <= haystack.Length; start++)
        {
            int match = 0;
            while (match < needle.Length && haystack[start + match] == needle[match])
            {
                match++;
            }
            if (match == needle.Length)
            {
                return start;
            }
        }
        return -1;
    }

    internal static string TitleWithoutExtension(string entryName, string extension)
    {
        // Drops directory segments split by / or \ and a case-insensitive extension.
        string name = entryName ?? string.Empty;
        int slash = Math.Max(name.LastIndexOf('/'), name.LastIndexOf('\\'));
        string leaf = slash >= 0 ? name.Substring(slash + 1) : name;
        if (!leaf.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
        {
            return leaf;
        }
        // Unlike PodEntry.Title, case is preserved. Example: "tracks\Foo.sit" gives "Foo".
        return leaf.Substring(0, leaf.Length - extension.Length);
    }
}
