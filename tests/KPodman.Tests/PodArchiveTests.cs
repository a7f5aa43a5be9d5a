/*
 * Checks that PodArchiveReader recognises the POD1, POD2 and EPD layouts, reads their comments and
 * entry tables, and returns each entry's bytes through GetEntryBytes. The POD1 archive comes from
 * PodBytes.Pod1, while the POD2 and EPD archives are written field by field with a BinaryWriter,
 * which writes little-endian integers. The last test damages a POD1 header or entry and expects
 * PodFormatException.
 */
using System.Text;
using KPodman.Core.Pods;

namespace KPodman.Tests;

public class PodArchiveTests
{
    [Fact]
    public void ReadsAPod1Archive()
    {
        using var dir = new TempDir();
        string path = dir.File("a.pod", PodBytes.Pod1(("tracks\\one.sit", "first"), ("two.trk", "second!")));

        PodArchive archive = PodArchiveReader.Read(path);

        Assert.Equal(PodFormat.Pod1, archive.Format);
        Assert.Equal("POD1 comment", archive.Comment);
        // Names are returned as stored, so the backslash in "tracks\\one.sit" stays.
        Assert.Equal(["tracks\\one.sit", "two.trk"], archive.Entries.Select(entry => entry.Name));
        // Entry 1 is 7 bytes long and starts right after the 5 bytes of "first", at 84 + 80 + 5 =
        // 169.
        Assert.Equal("second!", Encoding.Latin1.GetString(archive.GetEntryBytes(archive.Entries[1])));
    }

    [Fact]
    public void ReadsAPod2ArchiveWithItsNameTable()
    {
        using var dir = new TempDir();
        byte[] names = Encoding.Latin1.GetBytes("data/a.sit\0b.trk\0");
        // 96 is the POD2 header size (magic 4, zero word 4, comment 80, count 4, zero word 4) and
        // each entry takes 20 bytes, so the name table starts at 136.
        const int entries = 96 + 2 * 20;
        // The name table is 17 bytes ("data/a.sit\0" is 11, "b.trk\0" is 6), so the data starts at
        // 153.
        int data = entries + names.Length;
        using var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(Encoding.Latin1.GetBytes("POD2"));
            writer.Write(0u);
            writer.Write(PodBytes.Fixed("Pod two", 80));
            writer.Write(2);
            writer.Write(0);
            // The first entry's name is at table offset 11, which is "b.trk". Its 3 bytes sit at
            // data + 4, after the 4 bytes of the other entry.
            writer.Write(11); writer.Write(3); writer.Write(data + 4); writer.Write(0); writer.Write(0);
            // The second entry's name is at table offset 0, which is "data/a.sit", and its 4 bytes
            // start at data itself.
            writer.Write(0); writer.Write(4); writer.Write(data); writer.Write(0); writer.Write(0);
            writer.Write(names);
            writer.Write(Encoding.Latin1.GetBytes("AAAABBB"));
        }
        string path = dir.File("two.pod", stream.ToArray());

        PodArchive archive = PodArchiveReader.Read(path);

        Assert.Equal(PodFormat.Pod2, archive.Format);
        Assert.Equal("Pod two", archive.Comment);
        // Entries keep table order rather than data order, so "b.trk" comes first even though its
        // bytes come second.
        Assert.Equal(["b.trk", "data/a.sit"], archive.Entries.Select(entry => entry.Name));
        Assert.Equal("BBB", Encoding.Latin1.GetString(archive.GetEntryBytes(archive.Entries[0])));
        // FindEntry is expected to match names without regard to case.
        Assert.Equal("AAAA", Encoding.Latin1.GetString(archive.GetEntryBytes(archive.FindEntry("DATA/A.SIT")!)));
    }

    [Fact]
    public void ReadsAnEpdArchive()
    {
        using var dir = new TempDir();
        using var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            // The EPD header is the "dtxe" magic, a 256-byte comment and three integers, 272 bytes
            // in all. The entry count is 1.
            writer.Write(Encoding.Latin1.GetBytes("dtxe"));
            writer.Write(PodBytes.Fixed("Extension", 256));
            writer.Write(1);
            writer.Write(3);
            writer.Write(0);
            writer.Write(PodBytes.Fixed("truck/big.trk", 64));
            // Each EPD entry is a 64-byte name followed by four integers, 80 bytes in all, so the
            // single entry's data starts at 272 + 80 = 352.
            writer.Write(5); writer.Write(272 + 80); writer.Write(0); writer.Write(0);
            writer.Write(Encoding.Latin1.GetBytes("Big\r\n"));
        }
        string path = dir.File("e.epd", stream.ToArray());

        PodArchive archive = PodArchiveReader.Read(path);

        Assert.Equal(PodFormat.Epd, archive.Format);
        Assert.Equal("Extension", archive.Comment);
        PodEntry entry = Assert.Single(archive.Entries);
        // Title drops the folder and upper-cases the name, while Name keeps the stored spelling.
        Assert.Equal(("truck/big.trk", "BIG.TRK"), (entry.Name, entry.Title));
        Assert.Equal("Big\r\n", Encoding.Latin1.GetString(archive.GetEntryBytes(entry)));
    }

    [Fact]
    public void HeadersTablesAndEntriesThatDoNotFitThrow()
    {
        using var dir = new TempDir();
        byte[] pod1 = PodBytes.Pod1(("a.sit", "x"));
        byte[] manyEntries = (byte[])pod1.Clone();
        // Turns the entry count into 200, so the table would need 84 + 40 × 200 bytes, far more
        // than the file holds.
        manyEntries[0] = 200;
        byte[] farOffset = (byte[])pod1.Clone();
        farOffset[84 + 36 + 3] = 0x80;
        byte[] hugeSize = (byte[])pod1.Clone();
        // Sets the top byte of the size to 0x90, which makes the size enormous.
        hugeSize[84 + 32 + 3] = 0x90;

        // 40 bytes is shorter than the 84-byte POD1 header.
        Assert.Throws<PodFormatException>(() => PodArchiveReader.Read(dir.File("short.pod", pod1[..40])));
        Assert.Throws<PodFormatException>(() => PodArchiveReader.Read(dir.File("many.pod", manyEntries)));
        // These 14 bytes carry the POD2 magic but fall short of its 96-byte header.
        Assert.Throws<PodFormatException>(() => PodArchiveReader.Read(dir.File("pod2.pod", Encoding.Latin1.GetBytes("POD2 too short"))));
        Assert.Throws<PodFormatException>(() => PodArchiveReader.Read(dir.File("offset.pod", farOffset)));
        Assert.Throws<PodFormatException>(() => PodArchiveReader.Read(dir.File("size.pod", hugeSize)));
    }
}
