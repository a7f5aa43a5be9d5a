/*
 * Reports resource titles provided by more than one mounted pod. Detect reads each pod's titles
 * through PodMetadataService and builds a map from title to the set of pod keys. It keeps titles
 * with two or more pods, then inverts that into per-pod conflict lists. Results are keyed by
 * PodPathKey.Normalize, so ConflictsFor must normalize its argument the same way.
 */
using KPodman.Core.Models;

namespace KPodman.Core.Services;

public sealed record ConflictResult(
    IReadOnlyDictionary<string, IReadOnlyList<string>> ConflictsByPod,
    IReadOnlyList<string> ConflictingResourceTitles)
{
    /// <summary>
    /// A shared empty result, returned when there is nothing to compare.
    /// </summary>
    public static readonly ConflictResult None =
        new(new Dictionary<string, IReadOnlyList<string>>(), Array.Empty<string>());

    public IReadOnlyList<string> ConflictsFor(string mountPath)
    {
        // Pods with no conflicts have no key, so they yield an empty list.
        return ConflictsByPod.TryGetValue(PodPathKey.Normalize(mountPath), out IReadOnlyList<string>? items) ?
            items :
            Array.Empty<string>();
    }

    public int ConflictCount => ConflictingResourceTitles.Count;

    public bool HasConflicts => ConflictingResourceTitles.Count > 0;

    public string WarningText =>
        string.Join("\n", ConflictingResourceTitles.OrderBy(title => title, StringComparer.Ordinal));
}

public sealed class PodResourceConflictService
{
    public ConflictResult Detect(
        string gameRoot,
        IReadOnlyList<string>? mountPaths,
        PodMetadataService metadataService)
    {
        // Null or empty input returns None without reading any metadata.
        if (mountPaths is null || mountPaths.Count == 0)
        {
            return ConflictResult.None;
        }

        Dictionary<string, HashSet<string>> resourceToPods = new(StringComparer.Ordinal);
        List<string> resourceOrder = [];
        List<string> podOrder = [];
        HashSet<string> seenPods = new(StringComparer.Ordinal);
        foreach (string mountPath in mountPaths)
        {
            if (string.IsNullOrWhiteSpace(mountPath))
            {
                continue;
            }

            string podKey = PodPathKey.Normalize(mountPath);
            // podOrder records each distinct pod key once, in first-seen mount order. A path
            // listed twice adds the same key to its title sets again, so a pod can never conflict
            // with itself.
            if (seenPods.Add(podKey))
            {
                podOrder.Add(podKey);
            }

            string fullPath = PodDiscoveryService.ResolveMountedPath(gameRoot, mountPath);
            PodMetadata metadata = metadataService.MetadataFor(fullPath);
            HashSet<string> seenResourcesForPod = new(StringComparer.Ordinal);
            foreach (string title in metadata.ResourceTitles)
            {
                if (string.IsNullOrWhiteSpace(title))
                {
                    continue;
                }

                // Titles are matched after trimming and invariant upper-casing, so "Road1 " and
                // "ROAD1" are one resource. The reported titles are these upper-cased forms.
                string normalizedTitle = title.Trim().ToUpperInvariant();
                // A title repeated inside one pod counts once for that pod.
                if (!seenResourcesForPod.Add(normalizedTitle))
                {
                    continue;
                }

                if (!resourceToPods.TryGetValue(normalizedTitle, out HashSet<string>? packs))
                {
                    packs = new HashSet<string>(StringComparer.Ordinal);
                    resourceToPods[normalizedTitle] = packs;
                    resourceOrder.Add(normalizedTitle);
                }

                packs.Add(podKey);
            }
        }

        Dictionary<string, List<string>> podToConflicts = new(StringComparer.Ordinal);
        List<string> conflictingTitles = [];
        foreach (string title in resourceOrder)
        {
            HashSet<string> packs = resourceToPods[title];
            // A conflict needs at least two distinct pod keys. For example, if pods A, B and C all
            // contain "ROAD", the title is listed once and attached to each of the three pods.
            if (packs.Count < 2)
            {
                continue;
            }

            conflictingTitles.Add(title);
            foreach (string podPath in packs)
            {
                if (!podToConflicts.TryGetValue(podPath, out List<string>? list))
                {
                    list = [];
                    podToConflicts[podPath] = list;
                }

                list.Add(title);
            }
        }

        Dictionary<string, IReadOnlyList<string>> conflicts = new(StringComparer.Ordinal);
        // Walking podOrder gives the result dictionary mount-order insertion. Pods without
        // conflicts are left out.
        foreach (string podPath in podOrder)
        {
            if (podToConflicts.TryGetValue(podPath, out List<string>? items) && items.Count > 0)
            {
                // Sorting happens in place, and the sorted list is stored directly as the
                // read-only view.
                items.Sort(StringComparer.OrdinalIgnoreCase);
                conflicts[podPath] = items;
            }
        }

        conflictingTitles.Sort(StringComparer.OrdinalIgnoreCase);
        return new ConflictResult(conflicts, conflictingTitles);
    }
}
