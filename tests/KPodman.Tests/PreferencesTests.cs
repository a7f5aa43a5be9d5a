/*
 * Checks PreferencesStore and AppPreferences. Saving and loading should keep every field and saved
 * list. LoadOrImport should read the new path, or import a legacy file and copy it there.
 * Malformed JSON and values of the wrong JSON type should fall back to defaults. The preferences
 * folder is chosen per operating system. The AppPreferences With methods and constructor should
 * clamp limits, clean paths and replace nulls with defaults.
 */
using KPodman.Core.Models;
using KPodman.Core.Preferences;

namespace KPodman.Tests;

public class PreferencesTests
{
    [Fact]
    public void SaveThenLoadOrImportGivesBackEveryFieldAndTheSavedLists()
    {
        using var dir = new TempDir();
        string path = System.IO.Path.Combine(dir.Path, "KPodman", "preferences.json");
        // The name has outer spaces and embedded quotes. After the round trip it is expected
        // trimmed, with the quotes still in place.
        var list = SavedPodList.Create(" Race \"night\" ", ["addons/a.pod", @"C:\Pods\b.pod"]);
        AppPreferences saved = AppPreferences.Defaults()
            .WithPodLimit(42)
            .WithExtraPodFolders([dir.Path])
            .WithFolderDepth(2)
            .WithSortMountedPods(true)
            .WithKeepWindowOnTop(true)
            .WithMinimalSystemPodFiles(["ui.pod"])
            .WithSystemPodFiles(["tpark.pod", "baja.pod"])
            .WithIncludeMinimalSystemPodsOnUse(false)
            .WithSavedPodLists([list]) with { ViewMode = "single" };

        PreferencesStore.Save(saved, path);
        // The legacy path does not exist, so LoadOrImport must read the file just saved at the new
        // path.
        AppPreferences loaded = PreferencesStore.LoadOrImport(path, System.IO.Path.Combine(dir.Path, "none.json"));

        Assert.Equal(42, loaded.PodLimit);
        Assert.Equal([dir.Path], loaded.ExtraPodFolders);
        Assert.Equal(2, loaded.FolderDepth);
        Assert.True(loaded.SortMountedPods);
        Assert.True(loaded.KeepWindowOnTop);
        Assert.Equal("single", loaded.ViewMode);
        Assert.Equal(["ui.pod"], loaded.MinimalSystemPodFiles);
        Assert.Equal(["tpark.pod", "baja.pod"], loaded.SystemPodFiles);
        Assert.False(loaded.IncludeMinimalSystemPodsOnUse);
        SavedPodList back = Assert.Single(loaded.SavedPodLists);
        Assert.Equal("Race \"night\"", back.Name);
        // Id and both timestamps are expected to survive saving unchanged.
        Assert.Equal((list.Id, list.CreatedAt, list.UpdatedAt), (back.Id, back.CreatedAt, back.UpdatedAt));
        Assert.Equal(list.Entries, back.Entries);
    }

    [Fact]
    public void LegacyFileIsImportedAndCopiedToTheNewPath()
    {
        using var dir = new TempDir();
        // The legacy file lives under a folder named LegacyAppFolderName and sets only two fields,
        // so the rest should take their defaults.
        string legacy = dir.File(PreferencesStore.LegacyAppFolderName + "/preferences.json", "{\"podLimit\": 30, \"sortMountedPods\": true}");
        string path = System.IO.Path.Combine(dir.Path, "KPodman", "preferences.json");

        AppPreferences imported = PreferencesStore.LoadOrImport(path, legacy);

        Assert.Equal(30, imported.PodLimit);
        Assert.True(imported.SortMountedPods);
        // Importing should also write the preferences to the new path, which a later Load then
        // reads.
        Assert.True(File.Exists(path));
        Assert.Equal(30, PreferencesStore.Load(path).PodLimit);
    }

    [Fact]
    public void MalformedOrNonObjectFilesGiveTheDefaults()
    {
        using var dir = new TempDir();
        AppPreferences defaults = AppPreferences.Defaults();

        // JSON cut off after a comma is expected to give the full defaults, not a partly read
        // object.
        AppPreferences malformed = PreferencesStore.Load(dir.File("bad.json", "{\"podLimit\": 5,"));
        // A root that is an array rather than an object is also expected to give the defaults.
        AppPreferences array = PreferencesStore.Load(dir.File("array.json", "[1, 2]"));

        Assert.Equal(defaults.PodLimit, malformed.PodLimit);
        Assert.Equal(defaults.MinimalSystemPodFiles, malformed.MinimalSystemPodFiles);
        Assert.Equal(defaults.PodLimit, array.PodLimit);
    }

    [Fact]
    public void ParseKeepsOnlyValuesOfTheRightType()
    {
        // Each value has the wrong JSON type: a string for podLimit, a fraction for folderDepth, a
        // number for a flag, and non-strings in the folder list. The saved lists hold one object
        // with only a name, plus the number 4.
        AppPreferences parsed = PreferencesStore.Parse(
            "{\"podLimit\": \"7\", \"folderDepth\": 1.5, \"keepWindowOnTop\": 1, \"extraPodFolders\": [3, null], " +
            "\"savedPodLists\": [{\"name\": \"x\"}, 4]}");

        Assert.Equal(AppPreferences.DefaultPodLimit, parsed.PodLimit);
        // A depth of 1.5 is not accepted, so the depth is expected to equal UnlimitedFolderDepth.
        Assert.Equal(AppPreferences.UnlimitedFolderDepth, parsed.FolderDepth);
        Assert.False(parsed.KeepWindowOnTop);
        Assert.Empty(parsed.ExtraPodFolders);
        SavedPodList list = Assert.Single(parsed.SavedPodLists);
        // The object with only a name is kept, with an empty Id and no entries, and the stray 4 is
        // dropped.
        Assert.Equal(("x", "", 0), (list.Name, list.Id, list.Entries.Count));
    }

    [Fact]
    public void OnlySystemPodFilesFillsTheMinimalSet()
    {
        AppPreferences parsed = PreferencesStore.Parse("{\"systemPodFiles\": [\"a.pod\", \"b.pod\"]}");

        // When the file gives only systemPodFiles, those files are copied into the minimal set
        // while SystemPodFiles itself stays at its default.
        Assert.Equal(["a.pod", "b.pod"], parsed.MinimalSystemPodFiles);
        Assert.Equal(AppPreferences.DefaultSystemPodFiles, parsed.SystemPodFiles);
    }

    [Fact]
    public void ResolvePathFollowsEachOperatingSystem()
    {
        // The arguments are app name, OS name, home, a roaming folder and an XDG folder. On
        // Windows a non-empty roaming folder is used directly.
        Assert.Equal(System.IO.Path.Combine("/roam", "KPodman", "preferences.json"),
            PreferencesStore.ResolvePath("KPodman", "Windows", "/home/u", "/roam", ""));
        // On Windows with an empty roaming folder, the path falls back to home/AppData/Roaming.
        Assert.Equal(System.IO.Path.Combine("/home/u", "AppData", "Roaming", "KPodman", "preferences.json"),
            PreferencesStore.ResolvePath("KPodman", "Windows", "/home/u", "", ""));
        Assert.Equal(System.IO.Path.Combine("/home/u", "Library", "Application Support", "KPodman", "preferences.json"),
            PreferencesStore.ResolvePath("KPodman", "Mac OS X", "/home/u", "", ""));
        // On Linux a non-empty XDG folder is used, and otherwise the path falls back to
        // home/.config.
        Assert.Equal(System.IO.Path.Combine("/xdg", "KPodman", "preferences.json"),
            PreferencesStore.ResolvePath("KPodman", "Linux", "/home/u", "", "/xdg"));
        Assert.Equal(System.IO.Path.Combine("/home/u", ".config", "KPodman", "preferences.json"),
            PreferencesStore.ResolvePath("KPodman", "Linux", "/home/u", "", ""));
    }

    [Fact]
    public void AppPreferencesClampsAndSanitizes()
    {
        using var dir = new TempDir();
        AppPreferences preferences = AppPreferences.Defaults()
            .WithExtraPodFolders([dir.Path + "/", " ", dir.Path])
            .WithMinimalSystemPodFiles(["Ui.pod ", @"sub\ui.pod", "ui.pod", ""]);

        // Limits outside the range are clamped: 5000 becomes MaxPodLimit and 0 becomes
        // MinPodLimit.
        Assert.Equal(AppPreferences.MaxPodLimit, preferences.WithPodLimit(5000).PodLimit);
        Assert.Equal(AppPreferences.MinPodLimit, preferences.WithPodLimit(0).PodLimit);
        Assert.Equal([dir.Path], preferences.ExtraPodFolders);
        Assert.Equal(["Ui.pod", "sub/ui.pod"], preferences.MinimalSystemPodFiles);
        // An empty system list stays empty, but a null one is replaced by the defaults.
        Assert.Empty(preferences.WithSystemPodFiles([]).SystemPodFiles);
        Assert.Equal(AppPreferences.DefaultSystemPodFiles, preferences.WithSystemPodFiles(null!).SystemPodFiles);
        // Passes a blank view mode and nulls for the minimal set, the system set and the saved
        // lists, so the constructor must fill in defaults.
        AppPreferences blank = new(1, [], 0, false, false, " ", null!, null!, true, null!);
        Assert.Equal(AppPreferences.DefaultViewMode, blank.ViewMode);
        Assert.Equal(AppPreferences.DefaultMinimalSystemPodFiles, blank.MinimalSystemPodFiles);
        Assert.Empty(blank.SavedPodLists);
    }
}
