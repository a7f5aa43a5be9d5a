/*
 * Holds the raw bytes of a POD or EPD archive together with its list of entries, and serves
 * lookups and content reads against them. Only code in the same assembly can construct an archive.
 * The extension, name and title lookups scan the entries in order and compare without regard to
 * case. GetEntryBytes copies one entry's byte range out of the shared buffer.
 */
namespace KPodman.Core.Pods;

public enum PodFormat
{
    Pod1,
    Pod2,
    Epd,
}

public sealed class PodArchive
{
    /// <summary>
    /// The whole archive image; each entry's Offset and Length index into this array.
    /// </summary>
    private readonly byte[] _bytes;

    internal PodArchive(PodFormat format, string comment, byte[] bytes,
        System.Collections.Generic.IReadOnlyList<PodEntry> entries)
    {
        Format = format;
        Comment = comment;
        _bytes = bytes;
        Entries = entries;
    }

    public PodFormat Format { get; }

    public string Comment { get; }

    public System.Collections.Generic.IReadOnlyList<PodEntry> Entries { get; }

    public string FormatDisplayName => Format switch
    {
        PodFormat.Pod1 => "POD1",
        PodFormat.Pod2 => "POD2",
        PodFormat.Epd => "EPD",
        _ => Format.ToString(),
    };

    public System.Collections.Generic.IReadOnlyList<PodEntry> GetEntriesByExtension(string extension)
    {
        var matches = new System.Collections.Generic.List<PodEntry>();
        foreach (PodEntry entry in Entries)
        {
            // A plain suffix test, so ".wav" matches "SOUND\\ENGINE.WAV", while "wav" without the
            // dot would also match a name like "X.XWAV".
            if (entry.Name.EndsWith(extension, System.StringComparison.OrdinalIgnoreCase))
            {
                matches.Add(entry);
            }
        }
        return matches;
    }

    /// <summary>
    /// Returns the first entry whose full stored name matches, so later entries with the same name
    /// are never returned.
    /// </summary>
    public PodEntry? FindEntry(string name)
    {
        foreach (PodEntry entry in Entries)
        {
            if (string.Equals(entry.Name, name, System.StringComparison.OrdinalIgnoreCase))
            {
                return entry;
            }
        }
        return null;
    }

    public PodEntry? FindEntryByTitle(string name)
    {
        foreach (PodEntry entry in Entries)
        {
            // Matches against the upper-cased leaf name, so "truck.bmp" finds an entry stored as
            // "art\\TRUCK.bmp" whatever its folder.
            if (string.Equals(entry.Title, name, System.StringComparison.OrdinalIgnoreCase))
            {
                return entry;
            }
        }
        return null;
    }

    public byte[] GetEntryBytes(PodEntry entry)
    {
        // The checked casts throw OverflowException for values above int.MaxValue, and Array.Copy
        // throws when the range runs past the end of the buffer; the caller receives its own
        // array.
        int start = checked((int)entry.Offset);
        int len = checked((int)entry.Length);
        var bytes = new byte[len];
        System.Array.Copy(_bytes, start, bytes, 0, len);
        return bytes;
    }
}

public sealed record PodEntry(string Name, long Length, long Offset)
{
    public string Title
    {
        get
        {
            // Splits on whichever separator comes last, either slash or backslash:
            // "maps/sub\\level1.trk" gives "LEVEL1.TRK", and a name with no separator is
            // upper-cased whole.
            int slash = System.Math.Max(Name.LastIndexOf('/'), Name.LastIndexOf('\\'));
            string leaf = slash >= 0 ? Name.Substring(slash + 1) : Name;
            return leaf.ToUpperInvariant();
        }
    }
}
