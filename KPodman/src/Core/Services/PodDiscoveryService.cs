/*
 * Finds .pod files under the game root and any extra folders that are not already mounted, and
 * returns them as forward-slash paths in a repeatable order. Discover scans the game root first
 * and then each extra folder. All scans share one result list and one seen-set, so a path found
 * twice is kept once, at its first position. Pods under the game root are stored relative to it,
 * and pods in extra folders are stored absolute, which matches how ResolveMountedPath later turns
 * entries back into files.
 */
using System;
using System.Collections.Generic;

namespace KPodman.Core.Services;

using System.IO;
using KPodman.Core.Compat;
using KPodman.Core.Models;

public static class PodDiscoveryService
{
    /// <summary>
    /// Missing folders add nothing. The result lists the root's pods first, then each extra
    /// folder's pods, each group sorted case-insensitively.
    /// </summary>
    public static IReadOnlyList<string> Discover(
        string gameRoot,
        IReadOnlyList<string> extraFolders,
        int folderDepth,
        PodMountList mountedList)
    {
        var discovered = new List<string>();
        // Ordinal comparison means two paths that differ only in letter case are both kept.
        var seen = new HashSet<string>(System.StringComparer.Ordinal);

        ScanFolder(Normalize(gameRoot), external: false, folderDepth, mountedList, discovered, seen);

        if (extraFolders is not null)
        {
            foreach (var extra in extraFolders)
            {
                ScanFolder(Normalize(extra), external: true, folderDepth, mountedList, discovered, seen);
            }
        }

        return discovered;
    }

    /// <summary>Checks a PodList entry is a non-blank <c>.pod</c> name.</summary>
    public static bool IsAcceptablePodPath(string path) =>
        !string.IsNullOrWhiteSpace(path) &&
        path.EndsWith(".pod", System.StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Resolves a PodList entry to an absolute path: relative entries resolve against the
    /// game root; rooted entries are used as-is.
    /// </summary>
    public static string ResolveMountedPath(string gameRoot, string entry)
    {
        // A relative entry such as "mods/a.pod" becomes <root>/mods/a.pod. GetFullPath also
        // collapses "." and ".." segments in both branches.
        if (!Path.IsPathRooted(entry))
        {
            return Path.GetFullPath(Path.Combine(Normalize(gameRoot), entry));
        }

        return Path.GetFullPath(entry);
    }

    private static void ScanFolder(
        string folder,
        bool external,
        int folderDepth,
        PodMountList mountedList,
        List<string> discovered,
        HashSet<string> seen)
    {
        if (!Directory.Exists(folder))
        {
            return;
        }

        var pods = new List<string>();
        CollectPods(folder, folderDepth, pods);
        // Sorting the files of the whole folder tree makes the output independent of the order the
        // file system enumerates them in.
        pods.Sort(static (left, right) => string.Compare(left, right, StringComparison.OrdinalIgnoreCase));

        foreach (var pod in pods)
        {
            // Under the game root, a pod at <root>/mods/x.pod is stored as "mods/x.pod". Under an
            // extra folder it stays absolute.
            string pathToStore = external
                ? Path.GetFullPath(pod)
                : PathCompat.GetRelativePath(folder, Path.GetFullPath(pod));
            // Converting to one separator style lets the mounted-list check and the seen-set
            // compare paths consistently.
            pathToStore = PodPathKey.ToForwardSlashes(pathToStore);

            if (!IsAcceptablePodPath(pathToStore))
            {
                continue;
            }
            // Pods already mounted are left out, using the mount list's own matching rule.
            if (mountedList.Contains(pathToStore))
            {
                continue;
            }
            if (seen.Add(pathToStore))
            {
                discovered.Add(pathToStore);
            }
        }
    }

    /// <summary>A negative depth means unlimited subfolders; 0 scans only files in folder.</summary>
    private static void CollectPods(string folder, int remainingDepth, List<string> pods)
    {
        try
        {
            // A failure while listing this folder's files abandons the folder entirely, including
            // its subfolders.
            foreach (var file in Directory.EnumerateFiles(folder))
            {
                if (file.EndsWith(".pod", StringComparison.OrdinalIgnoreCase))
                {
                    pods.Add(file);
                }
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return;
        }

        if (remainingDepth == 0)
        {
            return;
        }

        // A failure while listing subfolders stops the descent but keeps every pod already
        // collected from this folder and from earlier subfolders.
        try
        {
            foreach (var subfolder in Directory.EnumerateDirectories(folder))
            {
                // A negative depth passes AppPreferences.UnlimitedFolderDepth on to each
                // subfolder. A positive depth counts down, so depth 1 scans the folder and its
                // direct subfolders only.
                CollectPods(subfolder, remainingDepth < 0 ? AppPreferences.UnlimitedFolderDepth : remainingDepth - 1, pods);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
        }
    }

    /// <summary>
    /// Null or blank paths resolve to the current working directory rather than throwing.
    /// </summary>
    private static string Normalize(string path) =>
        string.IsNullOrWhiteSpace(path) ? Path.GetFullPath(".") : Path.GetFullPath(path);
}
