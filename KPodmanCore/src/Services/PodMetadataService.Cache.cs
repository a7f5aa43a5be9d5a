using KPodman.Core.Models;
using KPodman.Core.Pods;

namespace KPodman.Core.Services;

public sealed partial class PodMetadataService
{
    /// <summary>
    /// The metadata of one pod file. A cached read is reused while the file's size and last write
    /// time stay the same. A missing file, or one that can't be read or parsed, gives
    /// <see cref="PodMetadata.Empty"/>.
    /// </summary>
    public PodMetadata MetadataFor(string podPath)
    {
        var file = new FileInfo(podPath);
        if (!file.Exists)
        {
            return PodMetadata.Empty;
        }

        lock (_gate)
        {
            if (_cache.TryGetValue(podPath, out CacheEntry cached)
                && cached.Size == file.Length
                && cached.Modified == file.LastWriteTimeUtc)
            {
                return cached.Metadata;
            }
        }

        PodMetadata metadata;
        try
        {
            metadata = ReadMetadata(podPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // PodFormatException is an IOException; the reader raises it for an entry past the end
            // of the file.
            metadata = PodMetadata.Empty;
        }

        lock (_gate)
        {
            _cache[podPath] = new CacheEntry(file.Length, file.LastWriteTimeUtc, metadata);
        }
        return metadata;
    }
}
