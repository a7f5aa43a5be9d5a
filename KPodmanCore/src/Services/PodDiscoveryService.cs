/*
 * Finds .pod files under the game root and any extra folders that are not already in the mounted
 * list. Game-root results are relative to the root, while extra-folder results are absolute; both
 * use forward slashes. One seen set is shared across all scans, so an entry string found twice is
 * listed once. ResolveMountedPath goes the other way, turning such an entry back into a full path.
 */
using KPodman.Core.Compat;
using KPodman.Core.Models;

namespace KPodman.Core.Services;

public static class PodDiscoveryService
{
    public static IReadOnlyList<string> Discover(
        string gameRoot,
        IReadOnlyList<string>? extraFolders,
        int folderDepth,
        PodMountList mountedList)
    {
        List<string> discovered = [];
        HashSet<string> seen = new(StringComparer.Ordinal);

        // The game root is scanned first, so its relative entries lead the result, followed by
        // each extra folder in the order given.
        ScanFolder(Normalize(gameRoot), external: false, folderDepth, mountedList, discovered, seen);
        if (extraFolders is not null)
        {
            foreach (string extra in extraFolders)
            {
                ScanFolder(Normalize(extra), external: true, folderDepth, mountedList, discovered, seen);
            }
        }

        return discovered;
    }

    public static bool IsAcceptablePodPath(string path)
    {
        return !string.IsNullOrWhiteSpace(path) &&
            path.EndsWith(".pod", StringComparison.OrdinalIgnoreCase);
    }

    public static string ResolveMountedPath(string gameRoot, string entry)
    {
        // A rooted entry ignores gameRoot entirely.
        if (Path.IsPathRooted(entry))
        {
            return Path.GetFullPath(entry);
        }

        return Path.GetFullPath(Path.Combine(Normalize(gameRoot), entry));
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

        List<string> pods = [];
        CollectPods(folder, folderDepth, pods);
        // The sort ignores case, so the order within one folder does not depend on the file
        // system's enumeration order.
        pods.Sort((left, right) => string.Compare(left, right, StringComparison.OrdinalIgnoreCase));
        foreach (string file in pods)
        {
            // Relative entries keep game-root pods in the same form a pod.ini lists them; pods
            // outside the root need absolute paths.
            string entry = external
                ? Path.GetFullPath(file)
                : PathCompat.GetRelativePath(folder, Path.GetFullPath(file));
            entry = PodPathKey.ToForwardSlashes(entry);
            // An entry is skipped if it lacks a .pod suffix, is already mounted, or was already
            // seen in an earlier folder.
            if (IsAcceptablePodPath(entry) && !mountedList.Contains(entry) && seen.Add(entry))
            {
                discovered.Add(entry);
            }
        }
    }

    /// <summary>
    /// remainingDepth 0 scans only this folder, n scans n levels below it, and a negative value
    /// stays -1 and recurses without limit. For example, depth 1 scans the folder and its direct
    /// children, which are called with 0.
    /// </summary>
    private static void CollectPods(string folder, int remainingDepth, List<string> pods)
    {
        try
        {
            foreach (string file in Directory.EnumerateFiles(folder))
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

        try
        {
            foreach (string child in Directory.EnumerateDirectories(folder))
            {
                CollectPods(child, remainingDepth < 0 ? -1 : remainingDepth - 1, pods);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // A restricted child folder must not hide the pods already collected.
        }
    }

    private static string Normalize(string path)
    {
        // A blank path falls back to the current working directory.
        return Path.GetFullPath(string.IsNullOrWhiteSpace(path) ? "." : path);
    }
}
