/*
 * Detects resource titles shared by two or more mounted pods. Detect reads each pod's metadata
 * through the supplied PodMetadataService, folds titles to trimmed upper case, and maps each title
 * to the set of pods holding it. Titles held by at least two distinct pods are reported twice:
 * once as a sorted list, and once per pod keyed by normalized mount path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace KPodman.Core.Services;

/// <summary>Finds resource titles that appear in more than one mounted pod.</summary>
public sealed class PodResourceConflictService
{
    public ConflictResult Detect(
        string gameRoot,
        IReadOnlyList<string> mountPaths,
        PodMetadataService metadataService)
    {
        // No mounts means no work and a shared empty result.
        if (mountPaths is null || mountPaths.Count == 0)
        {
            return ConflictResult.None;
        }

        var resourceToPods = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
        var order = new List<string>();
        var normalizedPaths = new List<string>();
        var normalizedSet = new HashSet<string>(StringComparer.Ordinal);

        foreach (var mountPath in mountPaths)
        {
            if (string.IsNullOrWhiteSpace(mountPath))
            {
                continue;
            }

            // Results are keyed by the normalized form, while the raw entry is what gets resolved
            // to a file. A pod listed twice is recorded once here, and its titles land in one set
            // entry, so it cannot conflict with itself.
            var normalized = PodPathKey.Normalize(mountPath);
            if (normalizedSet.Add(normalized))
            {
                normalizedPaths.Add(normalized);
            }

            var podFile = PodDiscoveryService.ResolveMountedPath(gameRoot, mountPath);
            var metadata = metadataService.MetadataFor(podFile);
            var seenForPod = new HashSet<string>(StringComparer.Ordinal);

            foreach (var title in metadata.ResourceTitles)
            {
                if (string.IsNullOrWhiteSpace(title))
                {
                    continue;
                }

                // Trimming and upper-casing make " abc" and "ABC" count as one resource.
                var key = title.Trim().ToUpperInvariant();
                // A title repeated inside one pod is handled once, before it reaches the per-title
                // set.
                if (!seenForPod.Add(key))
                {
                    continue;
                }

                if (!resourceToPods.TryGetValue(key, out var pods))
                {
                    pods = new HashSet<string>(StringComparer.Ordinal);
                    resourceToPods[key] = pods;
                    // Keys are recorded in first-seen order, so the pass below visits them
                    // deterministically.
                    order.Add(key);
                }

                pods.Add(normalized);
            }
        }

        var duplicateKeys = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        var duplicateTitles = new List<string>();

        foreach (var key in order)
        {
            var pods = resourceToPods[key];
            // A title found in only one pod is skipped. If key A is in pods p1 and p2, A joins
            // duplicateTitles and both pods get A in their list.
            if (pods.Count < 2)
            {
                continue;
            }

            duplicateTitles.Add(key);
            foreach (var pod in pods)
            {
                if (!duplicateKeys.TryGetValue(pod, out var keys))
                {
                    keys = [];
                    duplicateKeys[pod] = keys;
                }

                keys.Add(key);
            }
        }

        var byPod = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
        foreach (var path in normalizedPaths)
        {
            // Only pods with at least one shared title get an entry in byPod.
            if (duplicateKeys.TryGetValue(path, out var keys) && keys.Count > 0)
            {
                // Each pod's list and the overall title list are sorted the same case-insensitive
                // way, so output order does not depend on mount order.
                keys.Sort(StringComparer.OrdinalIgnoreCase);
                byPod[path] = keys;
            }
        }

        duplicateTitles.Sort(StringComparer.OrdinalIgnoreCase);
        return new ConflictResult(byPod, duplicateTitles);
    }
}
