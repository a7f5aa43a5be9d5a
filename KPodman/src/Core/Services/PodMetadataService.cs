/*
 * Supplies track names, truck names and resource titles read from pod archives, used to label
 * mounted pods. Results are cached by resolved pod path in a dictionary guarded by _gate. Each
 * cache entry keeps the file size and modification time alongside the parsed metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KPodman.Core.Compat;
using KPodman.Core.Models;
using KPodman.Core.Pods;

namespace KPodman.Core.Services;

/// <summary>Provides display metadata for mounted pods.</summary>
public sealed partial class PodMetadataService
{
    /// <summary>
    /// Paths compare case-insensitively on Windows and ordinally elsewhere, matching how each
    /// platform's file system usually treats names, so one file maps to one entry.
    /// </summary>
    private readonly Dictionary<string, CacheEntry> _cache = new(OsCompat.IsWindows()
        ? StringComparer.OrdinalIgnoreCase
        : StringComparer.Ordinal);
    private readonly object _gate = new();

    public string DisplayLabel(string gameRoot, string mountPath)
    {
        // The label is built from the entry text as written, while the metadata lookup uses the
        // resolved absolute path.
        var resolved = PodDiscoveryService.ResolveMountedPath(gameRoot, mountPath);
        return PodDisplayNameResolver.DisplayLabel(mountPath, MetadataFor(resolved));
    }

    public void Clear()
    {
        // Locking keeps clearing from interleaving with other cache access under the same gate.
        lock (_gate)
        {
            _cache.Clear();
        }
    }

    /// <summary>
    /// Parses the whole archive. Track names come from .sit and .si2 entries and truck names from
    /// .trk entries, each paired with the entry title at the same list index.
    /// </summary>
    private static PodMetadata ReadMetadata(string podPath)
    {
        var archive = PodArchiveReader.Read(podPath);
        var trackNames = new List<string>();
        var trackResources = new List<string>();
        foreach (var entry in archive.Entries.Where(IsTrackScript))
        {
            trackNames.Add(SitTrackNameParser.DisplayName(archive.GetEntryBytes(entry), entry.Name));
            trackResources.Add(entry.Title);
        }

        var truckNames = new List<string>();
        var truckResources = new List<string>();
        foreach (var entry in archive.GetEntriesByExtension(".trk"))
        {
            truckNames.Add(TrkTruckNameParser.DisplayName(archive.GetEntryBytes(entry), entry.Name));
            truckResources.Add(entry.Title);
        }

        return new PodMetadata(trackNames, truckNames, trackResources, truckResources);
    }

    private static bool IsTrackScript(PodEntry entry) =>
        entry.Name.EndsWith(".sit", StringComparison.OrdinalIgnoreCase) ||
        entry.Name.EndsWith(".si2", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Size and modification time are stored with the metadata so a cached result can be tied to a
    /// particular state of the file.
    /// </summary>
    private readonly record struct CacheEntry(long Size, DateTime Modified, PodMetadata Metadata);
}
