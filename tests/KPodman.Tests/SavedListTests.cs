/*
 * Checks SavedPodListService and SavedPodList. Lists are imported from pod.ini files with a name
 * and a fresh Id. Entries are deduplicated by case and slash direction. Entries are split into
 * existing and missing against known items and files on disk. Lists are written back to pod.ini
 * under a limit. Renaming and editing keep a list's identity.
 */
using KPodman.Core.Models;
using KPodman.Core.PodIni;
using KPodman.Core.SavedLists;

namespace KPodman.Tests;

public class SavedListTests
{
    [Fact]
    public void ImportPodIniNamesTheListAfterTheFileUnlessANameIsGiven()
    {
        using var dir = new TempDir();
        // The extension has uppercase letters, and the two lines a.pod and A.POD differ only in
        // case.
        string path = dir.File("race.INI", "3\r\na.pod\r\nA.POD\r\nb.pod\r\n");

        SavedPodList imported = SavedPodListService.ImportPodIni(path, null!, 999);
        SavedPodList named = SavedPodListService.ImportPodIni(path, "  Night  ", 999);

        // With a null name, the list takes the file name without its extension.
        Assert.Equal("race", imported.Name);
        Assert.Equal(["a.pod", "b.pod"], imported.Entries);
        Assert.Equal("Night", named.Name);
        // Each import is expected to create a new Id, even from the same file.
        Assert.NotEqual(imported.Id, named.Id);
    }

    [Fact]
    public void DedupeKeepsTheFirstSpellingTrimmed()
    {
        // The first spelling of each path is kept and trimmed. "A.POD" repeats "a.pod" by case,
        // and "sub/b.pod" repeats "Sub\B.pod" by case and slash, so both are dropped, along with
        // the blank entry.
        Assert.Equal(["a.pod", @"Sub\B.pod"], SavedPodListService.Dedupe([" a.pod", "", @"Sub\B.pod", "A.POD", "sub/b.pod"]));
        Assert.Empty(SavedPodListService.Dedupe(null));
    }

    [Fact]
    public void ValidateSplitsKnownAndOnDiskEntriesFromMissingOnes()
    {
        using var dir = new TempDir();
        dir.File("addons/disk.pod", "");

        // known.pod counts as existing because it matches a known item regardless of case.
        // addons/disk.pod counts because the file exists under the root.
        ValidationResult result = SavedPodListService.Validate(
            dir.Path,
            ["known.pod", "addons/disk.pod", "gone.pod", "KNOWN.POD"],
            [PodListItem.Plain("Known.pod")]);

        // "KNOWN.POD" repeats "known.pod" and is dropped, so neither list contains it.
        Assert.Equal(["known.pod", "addons/disk.pod"], result.Existing);
        Assert.Equal(["gone.pod"], result.Missing);
    }

    [Fact]
    public void WriteExistingToPodIniKeepsWithinTheLimit()
    {
        using var dir = new TempDir();

        // The pod.ini is created inside the given folder, and only the first 2 entries fit within
        // the limit.
        SavedPodListService.WriteExistingToPodIni(dir.Path, ["a.pod", "b.pod", "c.pod"], 2);

        Assert.Equal("2\r\na.pod\r\nb.pod\r\n", File.ReadAllText(System.IO.Path.Combine(dir.Path, "pod.ini")));
        Assert.Equal(["a.pod", "b.pod"], PodIniReader.Read(System.IO.Path.Combine(dir.Path, "pod.ini"), 99).Entries);
    }

    [Fact]
    public void RenamingAndEditingAListKeepsItsIdentity()
    {
        SavedPodList list = SavedPodList.Create(" Old ", ["a.pod"]);
        SavedPodList changed = list.WithName("New").WithEntries(["b.pod"]);

        // The original list is left unchanged, and ToString gives its trimmed name.
        Assert.Equal("Old", list.ToString());
        Assert.Equal((list.Id, list.CreatedAt, "New"), (changed.Id, changed.CreatedAt, changed.Name));
        Assert.Equal(["b.pod"], changed.Entries);
        // UpdatedAt is a string ending in "Z", which marks a UTC time.
        Assert.EndsWith("Z", changed.UpdatedAt);
    }
}
