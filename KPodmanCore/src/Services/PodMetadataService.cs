/*
 * Builds display labels for mounted pods from the names and titles of the .sit (track) and .trk
 * (truck) entries inside each archive. A path-keyed cache, guarded by _gate, is held per instance,
 * and Clear empties it.
 */
using KPodman.Core.Compat;
using KPodman.Core.Models;
using KPodman.Core.Pods;

namespace KPodman.Core.Services;

public sealed partial class PodMetadataService
{
    /// <summary>
    /// Keys ignore case on Windows, whose file paths are case-insensitive, and are ordinal
    /// elsewhere.
    /// </summary>
    private readonly Dictionary<string, CacheEntry> _cache = new(
        OsCompat.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
    private readonly object _gate = new();

    public string DisplayLabel(string gameRoot, string mountPath)
    {
        string fullPath = PodDiscoveryService.ResolveMountedPath(gameRoot, mountPath);
        return PodDisplayNameResolver.DisplayLabel(mountPath, MetadataFor(fullPath));
    }

    public void Clear()
    {
        lock (_gate)
        {
            _cache.Clear();
        }
    }

    private static PodMetadata ReadMetadata(string podPath)
    {
        PodArchive archive = PodArchiveReader.Read(podPath);
        List<string> trackNames = [];
        List<string> trackTitles = [];
        // The name and title lists stay index-aligned: names[i] and titles[i] come from the same
        // archive entry. The same holds for the truck lists below.
        foreach (PodEntry entry in archive.GetEntriesByExtension(".sit"))
        {
            trackNames.Add(SitTrackNameParser.DisplayName(archive.GetEntryBytes(entry), entry.Name));
            trackTitles.Add(entry.Title);
        }

        List<string> truckNames = [];
        List<string> truckTitles = [];
        foreach (PodEntry entry in archive.GetEntriesByExtension(".trk"))
        {
            truckNames.Add(TrkTruckNameParser.DisplayName(archive.GetEntryBytes(entry), entry.Name));
            truckTitles.Add(entry.Title);
        }

        return new PodMetadata(trackNames, truckNames, trackTitles, truckTitles);
    }

    private readonly record struct CacheEntry(long Size, DateTime Modified, PodMetadata Metadata);
}
