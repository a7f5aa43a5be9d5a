namespace KPodman.Core.Pods;

/// <summary>
/// Reads the header and entry table of a POD1, POD2 or EPD archive. All fields are little-endian
/// uint32; names and the comment are Latin-1, cut at the first NUL.
/// </summary>
public static class PodArchiveReader
{
    public static PodArchive Read(string path)
    {
        byte[] bytes = File.ReadAllBytes(path);
        if (HasMagic(bytes, "POD2"))
        {
            return ReadPod2(bytes);
        }
        // EPD: magic, comment[256], count, version, checksum, then per entry name[64], size,
        // offset, timestamp, checksum.
        if (HasMagic(bytes, "dtxe"))
        {
            return ReadFixedNames(bytes, PodFormat.Epd, countAt: 260, commentAt: 4, commentLength: 256,
                header: 272, nameLength: 64, entrySize: 80);
        }
        // POD1: count, comment[80], then per entry name[32], size, offset.
        return ReadFixedNames(bytes, PodFormat.Pod1, countAt: 0, commentAt: 4, commentLength: 80,
            header: 84, nameLength: 32, entrySize: 40);
    }

    /// <summary>
    /// The formats whose entries hold their name in a fixed-size field, followed by size and offset.
    /// </summary>
    private static PodArchive ReadFixedNames(byte[] bytes, PodFormat format, int countAt, int commentAt,
        int commentLength, int header, int nameLength, int entrySize)
    {
        Require(bytes, 0, header, format + " header");
        uint count = UInt32(bytes, countAt);
        Require(bytes, header, (long)count * entrySize, format + " entry table");
        var entries = new List<PodEntry>((int)count);
        for (long index = 0; index < count; index++)
        {
            int at = (int)(header + index * entrySize);
            entries.Add(Entry(bytes, format, Text(bytes, at, nameLength), at + nameLength));
        }
        return new PodArchive(format, Text(bytes, commentAt, commentLength), bytes, entries);
    }

    /// <summary>
    /// magic, checksum, comment[80], count, audit count, then per entry name offset, size, offset,
    /// timestamp, checksum; the NUL-terminated names follow the entries, each name offset counted
    /// from the start of that table.
    /// </summary>
    private static PodArchive ReadPod2(byte[] bytes)
    {
        const int header = 96;
        const int entrySize = 20;
        Require(bytes, 0, header, "POD2 header");
        uint count = UInt32(bytes, 88);
        Require(bytes, header, (long)count * entrySize, "POD2 entry table");
        long names = header + (long)count * entrySize;
        var entries = new List<PodEntry>((int)count);
        for (long index = 0; index < count; index++)
        {
            int at = (int)(header + index * entrySize);
            long nameAt = names + UInt32(bytes, at);
            Require(bytes, nameAt, 0, "POD2 name");
            entries.Add(Entry(bytes, PodFormat.Pod2, Text(bytes, (int)nameAt, bytes.Length - (int)nameAt), at + 4));
        }
        return new PodArchive(PodFormat.Pod2, Text(bytes, 8, 80), bytes, entries);
    }

    /// <summary>An entry whose size and offset start at <paramref name="at"/>; its data must fit in the file.</summary>
    private static PodEntry Entry(byte[] bytes, PodFormat format, string name, int at)
    {
        uint size = UInt32(bytes, at);
        uint offset = UInt32(bytes, at + 4);
        Require(bytes, offset, size, format + " entry " + name);
        return new PodEntry(name, size, offset);
    }

    private static bool HasMagic(byte[] bytes, string magic) =>
        bytes.Length >= magic.Length && PodText.Latin1.GetString(bytes, 0, magic.Length) == magic;

    private static void Require(byte[] bytes, long start, long length, string part)
    {
        if (start + length > bytes.Length)
        {
            throw new PodFormatException(part + " does not fit in the file.");
        }
    }

    private static uint UInt32(byte[] bytes, int at) =>
        (uint)(bytes[at] | bytes[at + 1] << 8 | bytes[at + 2] << 16 | bytes[at + 3] << 24);

    private static string Text(byte[] bytes, int start, int length)
    {
        int end = Array.IndexOf(bytes, (byte)0, start, length);
        return PodText.Latin1.GetString(bytes, start, (end < 0 ? start + length : end) - start);
    }
}
