/*
 * Checks how PodMetadataService pulls track and truck names out of POD entries, caches them per
 * file and builds display labels from them, and how PodResourceConflictService finds resource
 * titles shared by several pods. Most tests build POD1 archives with PodBytes.Pod1, write them
 * into a TempDir and read them back through the services. The broken archives are made by changing
 * single bytes of the POD1 entry table, which starts at byte 84; each entry has its size at +32
 * and its offset at +36. Unreadable or missing files are expected to give the shared
 * PodMetadata.Empty instead of throwing.
 */
using KPodman.Core.Models;
using KPodman.Core.Pods;
using KPodman.Core.Services;

namespace KPodman.Tests;

public class MetadataTests
{
    /// <summary>
    /// The .sit entry has a second "!Race Track Name" marker followed by "Hidden", so the test
    /// expects only the first marker's name, trimmed of spaces. The .SI2 entry has no marker and
    /// should fall back to its file name. The .trk entry has a blank line between the "truckName"
    /// line and "Big Foot".
    /// </summary>
    private static readonly (string, string)[] Tracks =
    [
        ("tracks/desert.sit", "header\r\n!Race Track Name\r\n  Desert Run  \r\nTRAXXV1\r\n!Race Track Name\r\nHidden\r\n"),
        ("tracks/CANYON.SI2", "no name here"),
        ("trucks/bigfoot.trk", "MTM2 truckName\r\n\r\nBig Foot\r\n"),
    ];

    [Fact]
    public void MetadataForReadsTracksAndTrucksAndLabelsThePod()
    {
        using var dir = new TempDir();
        dir.File("addons/pack.pod", PodBytes.Pod1(Tracks));
        var service = new PodMetadataService();

        PodMetadata metadata = service.MetadataFor(System.IO.Path.Combine(dir.Path, "addons", "pack.pod"));

        // "Desert Run" comes from the line after the first marker with its padding removed.
        // "CANYON" is the file name without folder or extension, because that entry has no marker.
        Assert.Equal(["Desert Run", "CANYON"], metadata.Tracks);
        Assert.Equal(["Big Foot"], metadata.Trucks);
        // Resource titles drop the folder and are upper-cased, so "tracks/desert.sit" becomes
        // "DESERT.SIT".
        Assert.Equal(["DESERT.SIT", "CANYON.SI2", "BIGFOOT.TRK"], metadata.ResourceTitles);
        // The label takes a root folder and a relative path. With two tracks it lists both names
        // under "Tracks:", and with one truck it uses the singular "Truck:".
        Assert.Equal("addons/pack.pod [Tracks:Desert Run, CANYON; Truck:Big Foot]", service.DisplayLabel(dir.Path, "addons/pack.pod"));
    }

    [Fact]
    public void ARewrittenFileIsReadAgain()
    {
        using var dir = new TempDir();
        string path = dir.File("a.pod", PodBytes.Pod1(("one.trk", "Truck One")));
        DateTime written = File.GetLastWriteTimeUtc(path);
        var service = new PodMetadataService();
        Assert.Equal(["Truck One"], service.MetadataFor(path).Trucks);

        // "Truck Two" is the same length as "Truck One". Putting the old write time back leaves
        // the cache nothing to notice, so the stale name is still expected.
        dir.File("a.pod", PodBytes.Pod1(("one.trk", "Truck Two")));
        File.SetLastWriteTimeUtc(path, written);
        Assert.Equal(["Truck One"], service.MetadataFor(path).Trucks);

        // Moving the write time forward one minute is enough to make the service read the file
        // again.
        File.SetLastWriteTimeUtc(path, written.AddMinutes(1));
        Assert.Equal(["Truck Two"], service.MetadataFor(path).Trucks);

        // Here the write time stays at the value already cached, but "Truck Three" is longer. The
        // test therefore expects a change of length alone to force a fresh read.
        dir.File("a.pod", PodBytes.Pod1(("one.trk", "Truck Three")));
        File.SetLastWriteTimeUtc(path, written.AddMinutes(1));
        Assert.Equal(["Truck Three"], service.MetadataFor(path).Trucks);
    }

    [Fact]
    public void MissingOrBrokenFilesGiveEmptyMetadata()
    {
        using var dir = new TempDir();
        byte[] pastTheEnd = PodBytes.Pod1(("one.trk", "Truck One"));
        // Sets the low byte of the first entry's size to 200, which runs past the 133-byte archive
        // (84 + 40 + 9).
        pastTheEnd[84 + 32] = 200;
        // Keeps 90 bytes, which cuts the 40-byte entry table that ends at byte 124.
        byte[] truncated = PodBytes.Pod1(("one.trk", "Truck One"))[..90];
        byte[] farOffset = PodBytes.Pod1(("one.sit", "Track"));
        // Sets the top byte of the first entry's offset to 0x80, which moves the offset far
        // outside the file.
        farOffset[84 + 36 + 3] = 0x80;
        byte[] hugeSize = PodBytes.Pod1(("one.trk", "Truck One"));
        // Writes 0x7FFFFFF0 over the first entry's size, a length no file here can hold.
        BitConverter.GetBytes(0x7FFFFFF0).CopyTo(hugeSize, 84 + 32);
        var service = new PodMetadataService();

        // Assert.Same checks that each failure returns the single shared Empty instance, not a new
        // empty object.
        Assert.Same(PodMetadata.Empty, service.MetadataFor(System.IO.Path.Combine(dir.Path, "none.pod")));
        Assert.Same(PodMetadata.Empty, service.MetadataFor(dir.File("past.pod", pastTheEnd)));
        Assert.Same(PodMetadata.Empty, service.MetadataFor(dir.File("truncated.pod", truncated)));
        Assert.Same(PodMetadata.Empty, service.MetadataFor(dir.File("offset.pod", farOffset)));
        Assert.Same(PodMetadata.Empty, service.MetadataFor(dir.File("size.pod", hugeSize)));
        // For a file that is not there, the label is just the relative path, with no bracketed
        // part.
        Assert.Equal("gone.pod", service.DisplayLabel(dir.Path, "gone.pod"));
    }

    [Fact]
    public void DisplayLabelsGroupSystemConflictsTracksAndTrucks()
    {
        var metadata = new PodMetadata(["a", "b", "c", "d"], ["t"]);

        // The first constructor argument holds the tracks. With four tracks the label shows the
        // count, "Tracks:4", where two tracks were named in full. The parts appear in a fixed
        // order: System, conflicts, tracks, truck.
        Assert.Equal("p [System; Conflict: X.SIT; Tracks:4; Truck:t]",
            PodDisplayNameResolver.DisplayLabel("p", metadata, true, ["X.SIT"]));
        // Two conflicts switch to the plural "Conflicts:" joined by ", ". Empty metadata adds no
        // track or truck parts.
        Assert.Equal("p [Conflicts: A, B]", PodDisplayNameResolver.DisplayLabel("p", PodMetadata.Empty, false, ["A", "B"]));
        // Null metadata is expected to give the bare name.
        Assert.Equal("p", PodDisplayNameResolver.DisplayLabel("p", null!));
        Assert.Equal("p [missing]", PodDisplayNameResolver.MissingLabel("p"));
        Assert.True(PodDisplayNameResolver.IsMissingLabel("p [missing]"));
    }

    [Fact]
    public void ConflictsAreFoundBetweenPodsSharingAResourceTitle()
    {
        using var dir = new TempDir();
        dir.File("a.pod", PodBytes.Pod1(("tracks/desert.sit", "x"), ("one.trk", "One"), ("one2.trk", "dup in one pod")));
        dir.File("sub/b.pod", PodBytes.Pod1(("DESERT.SIT", "y")));
        dir.File("c.pod", PodBytes.Pod1(("one.trk", "One"), ("ONE.TRK", "twice in c")));
        var service = new PodMetadataService();

        // missing.pod is in the list but not on disk, so it should contribute no titles and raise
        // no error.
        ConflictResult result = new PodResourceConflictService().Detect(dir.Path, ["a.pod", "sub/b.pod", "c.pod", "missing.pod"], service);

        // DESERT.SIT is shared by a.pod and sub/b.pod, and ONE.TRK by a.pod and c.pod. ONE2.TRK
        // occurs only in a.pod, so it is not a conflict.
        Assert.Equal(["DESERT.SIT", "ONE.TRK"], result.ConflictingResourceTitles);
        // The lookup is expected to ignore letter case, and the next line shows it also treats
        // backslash and slash as the same separator.
        Assert.Equal(["DESERT.SIT", "ONE.TRK"], result.ConflictsFor("A.pod"));
        Assert.Equal(["DESERT.SIT"], result.ConflictsFor(@"SUB\B.POD"));
        Assert.Equal(["ONE.TRK"], result.ConflictsFor("c.pod"));
        Assert.Empty(result.ConflictsFor("missing.pod"));
        // The warning text joins the conflicting titles with a single "\n".
        Assert.Equal("DESERT.SIT\nONE.TRK", result.WarningText);
    }
}
