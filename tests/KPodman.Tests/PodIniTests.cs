/*
 * Checks the pod.ini round trip: PodMountList.Of cleans and caps a list of paths, PodIniWriter
 * writes a count line followed by one path per line, and PodIniReader reads that layout back under
 * a pod limit. PodListExporter writes the same list with comment lines on top.
 */
using KPodman.Core.Models;
using KPodman.Core.PodIni;

namespace KPodman.Tests;

public class PodIniTests
{
    [Fact]
    public void WriteThenReadGivesTheEntriesBack()
    {
        using var dir = new TempDir();
        string path = System.IO.Path.Combine(dir.Path, "pod.ini");
        // Of trims each path, drops blank ones and keeps the first spelling of duplicates that
        // differ only in case or slash direction. "ADDONS\A.POD" therefore disappears.
        PodMountList list = PodMountList.Of([" ui.pod ", "addons/a.pod", @"ADDONS\A.POD", "", "C:/Pods/b.pod"], 99);

        PodIniWriter.Write(path, list);

        Assert.Equal("3\r\nui.pod\r\naddons/a.pod\r\nC:/Pods/b.pod\r\n", File.ReadAllText(path));
        // Reading the file back with the same limit is expected to give exactly the cleaned
        // entries.
        Assert.Equal(list.Entries, PodIniReader.Read(path, 99).Entries);
    }

    [Fact]
    public void ReadHonoursTheCountLineThePodLimitAndBlankLines()
    {
        using var dir = new TempDir();
        string path = dir.File("pod.ini", "4\r\na.pod\r\n\r\nb.pod\r\nc.pod\r\nd.pod\r\n");

        // The count of 4 covers the next four lines, including the blank one, which is skipped.
        // The result is therefore a, b and c, and d.pod is never read.
        Assert.Equal(["a.pod", "b.pod", "c.pod"], PodIniReader.Read(path, 99).Entries);
        Assert.Equal(["a.pod"], PodIniReader.Read(path, 1).Entries);
        // A count line that is not a number gives an empty list.
        Assert.Empty(PodIniReader.Read(dir.File("bad.ini", "many\r\na.pod\r\n"), 99).Entries);
        // A count larger than the number of lines, with no final line break, still gives the lines
        // that are present.
        Assert.Equal(["a.pod"], PodIniReader.Read(dir.File("short.ini", "10\r\na.pod"), 99).Entries);
        Assert.Equal(0, PodIniReader.Read(System.IO.Path.Combine(dir.Path, "none.ini"), 99).Count);
    }

    [Fact]
    public void MountListStopsAtThePodLimit()
    {
        PodMountList list = PodMountList.Of(["a.pod", "b.pod", "c.pod"], 2);

        Assert.Equal(["a.pod", "b.pod"], list.Entries);
        // Contains is expected to trim the input and ignore case.
        Assert.True(list.Contains(" A.POD"));
        // c.pod was cut off by the limit of 2, so it is not contained.
        Assert.False(list.Contains("c.pod"));
    }

    [Fact]
    public void ExportWritesACommentedList()
    {
        using var dir = new TempDir();
        string path = System.IO.Path.Combine(dir.Path, "out", "list.txt");

        PodListExporter.Export(path, PodMountList.Of(["a.pod", "b.pod"], 99));

        Assert.Equal("# KPodman mounted POD list\r\n# Count: 2\r\na.pod\r\nb.pod\r\n", File.ReadAllText(path));
        // An empty path is expected to come out as an IOException.
        Assert.Throws<IOException>(() => PodListExporter.Export("", PodMountList.Empty()));
    }
}
