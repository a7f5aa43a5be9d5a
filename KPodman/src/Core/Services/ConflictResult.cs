/*
 * Holds a conflict check's outcome: conflicting resource titles keyed by normalized Pod mount
 * path, plus a flat title list that drives the count, the HasConflicts flag and the sorted warning
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace KPodman.Core.Services
{
    public sealed record ConflictResult(
        IReadOnlyDictionary<string, IReadOnlyList<string>> ConflictsByPod,
        IReadOnlyList<string> ConflictingResourceTitles)
    {
        public IReadOnlyList<string> ConflictsFor(string mountPath)
        {
            // The path is normalized before lookup, so keys must be stored in PodPathKey.Normalize
            // form; an unknown path gives an empty list, not null.
            if (!ConflictsByPod.TryGetValue(PodPathKey.Normalize(mountPath), out var titles))
                return Array.Empty<string>();
            return titles;
        }

        public int ConflictCount => ConflictingResourceTitles.Count;
        public bool HasConflicts => ConflictingResourceTitles.Count > 0;

        /// <summary>
        /// Newline-joined, ordinally sorted conflicting resource titles.
        /// </summary>
        public string WarningText => string.Join("\n",
            ConflictingResourceTitles.OrderBy(static title => title, StringComparer.Ordinal));

        /// <summary>
        /// Shared empty result, with a count of zero and HasConflicts false.
        /// </summary>
        public static readonly ConflictResult None =
            new(new Dictionary<string, IReadOnlyList<string>>(), Array.Empty<string>());
    }
}
