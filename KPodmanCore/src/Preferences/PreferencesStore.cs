/*
 * Finds the per-OS location of the preferences file, for both the KPodman folder and the legacy
 * JPodman folder, and reads and writes that file as JSON. LoadOrImport reads the new file when it
 * exists. Otherwise it parses the legacy file and copies it to the new path. Parse fills each
 * missing key from AppPreferences.Defaults, and ToJson writes the same keys back by hand. Read
 * failures give default preferences instead of throwing, while Save lets write errors reach the
 * caller.
 */
using System;
using System.Text;
using KPodman.Core.Compat;
using KPodman.Core.Models;

namespace KPodman.Core.Preferences;

// Parsing accepts the legacy JPodman schema too, but fresh saves are written to
// the KPodman config folder so a new install does not clobber a live JPodman
// config at the same path.
public static class PreferencesStore
{
    public const string AppFolderName = "KPodman";
    public const string LegacyAppFolderName = "JPodman";
    public const string FileName = "preferences.json";
    /// <summary>
    /// The false argument stops a byte-order mark from being written; reads use Encoding.UTF8,
    /// which accepts a file with or without one.
    /// </summary>
    private static readonly System.Text.UTF8Encoding Utf8 = new(false);

    // Roaming AppData\KPodman\preferences.json on Windows, with a home fallback.
    public static string DefaultPath()
    {
        return ResolvePath(AppFolderName, CurrentOsName(), UserHome(), AppData(), XdgConfigHome());
    }

    // The old JPodman config path.
    public static string LegacyDefaultPath()
    {
        return ResolvePath(LegacyAppFolderName, CurrentOsName(), UserHome(), AppData(), XdgConfigHome());
    }

    /// <summary>
    /// Takes the OS name and folders as arguments instead of reading the environment, so every
    /// branch can be exercised with chosen inputs.
    /// </summary>
    public static string ResolvePath(string appFolderName, string osName, string home, string appData, string xdgConfigHome)
    {
        // The tests are lower-case substring checks, and the Windows test runs first: "Windows"
        // contains "win" and "Mac OS X" contains "mac". A null name becomes empty and falls
        // through to the Unix branch.
        string os = osName?.ToLowerInvariant() ?? string.Empty;
        // A blank home becomes ".", so the fallback paths resolve against the current working
        // directory.
        string userHome = string.IsNullOrWhiteSpace(home) ? "." : home;

        if (os.Contains("win", StringComparison.Ordinal))
        {
            if (!string.IsNullOrWhiteSpace(appData))
            {
                return System.IO.Path.Combine(appData, appFolderName, FileName);
            }
            // Used when APPDATA is blank, rebuilding the usual roaming folder under the home
            // directory.
            return System.IO.Path.Combine(userHome, "AppData", "Roaming", appFolderName, FileName);
        }

        if (os.Contains("mac", StringComparison.Ordinal))
        {
            return System.IO.Path.Combine(userHome, "Library", "Application Support",
                appFolderName, FileName);
        }

        // Legacy Unix fallback path.
        if (!string.IsNullOrWhiteSpace(xdgConfigHome))
        {
            // With XDG_CONFIG_HOME set this yields "<xdg>/KPodman/preferences.json"; otherwise the
            // file goes under "<home>/.config".
            return System.IO.Path.Combine(xdgConfigHome, appFolderName, FileName);
        }
        return System.IO.Path.Combine(userHome, ".config", appFolderName, FileName);
    }

    public static AppPreferences LoadOrImport()
    {
        return LoadOrImport(DefaultPath(), LegacyDefaultPath());
    }

    public static AppPreferences LoadOrImport(string path, string legacyPath)
    {
        // When a new file exists it wins even if it cannot be read, because Load then returns
        // defaults and the legacy file is not consulted.
        if (System.IO.File.Exists(path))
        {
            return Load(path);
        }

        if (!System.IO.File.Exists(legacyPath))
        {
            return AppPreferences.Defaults();
        }

        AppPreferences imported;
        try
        {
            imported = Parse(System.IO.File.ReadAllText(legacyPath, System.Text.Encoding.UTF8));
        }
        catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
        {
            // Nothing is saved to path, so the import is tried again on the next launch.
            return AppPreferences.Defaults();
        }
        try
        {
            // Once this copy is written, later launches take the first branch and never read the
            // legacy file again.
            Save(imported, path);
        }
        catch (System.IO.IOException)
        {
            // Reading still works even when the target folder is not writable yet.
        }
        catch (UnauthorizedAccessException)
        {
            // Reading still works even when the target folder is not writable yet.
        }
        // The imported values are returned even when the copy could not be saved.
        return imported;
    }

    public static AppPreferences Load(string path)
    {
        // A null or empty path, or a missing file, both give defaults without an attempt to read.
        if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
        {
            return AppPreferences.Defaults();
        }
        try
        {
            // Only IO, access and argument errors are turned into defaults here; any other
            // exception from reading or Parse reaches the caller.
            return Parse(System.IO.File.ReadAllText(path, System.Text.Encoding.UTF8));
        }
        catch (System.IO.IOException)
        {
            return AppPreferences.Defaults();
        }
        catch (UnauthorizedAccessException)
        {
            return AppPreferences.Defaults();
        }
        catch (ArgumentException)
        {
            return AppPreferences.Defaults();
        }
    }

    public static void Save(AppPreferences preferences, string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            // Unlike Load, an empty path here is an error rather than a silent default.
            throw new System.IO.IOException("No preferences path selected.");
        }
        string? directory = System.IO.Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory))
        {
            // Creates every missing folder in the chain and does nothing if they exist; a bare
            // file name has no directory part and is written to the current directory.
            System.IO.Directory.CreateDirectory(directory);
        }
        System.IO.File.WriteAllText(path, ToJson(preferences), Utf8);
    }

    public static AppPreferences Parse(string json)
    {
        // Input whose root is not a JSON object gives plain defaults.
        var root = Json.ParseObject(json);
        if (root is null)
        {
            return AppPreferences.Defaults();
        }

        AppPreferences defaults = AppPreferences.Defaults();
        var storedMinimal = Json.GetStringList(root, "minimalSystemPodFiles");
        var storedSystem = Json.GetStringList(root, "systemPodFiles");
        // If "minimalSystemPodFiles" is stored, it is used and "systemPodFiles" fills the full
        // list. If only "systemPodFiles" is stored, that list becomes the minimal set and the full
        // list resets to its default. If neither is stored, both use their defaults.
        System.Collections.Generic.IReadOnlyList<string> minimal = storedMinimal
            ?? storedSystem
            ?? AppPreferences.DefaultMinimalSystemPodFiles;
        System.Collections.Generic.IReadOnlyList<string> system = storedMinimal is null
            ? AppPreferences.DefaultSystemPodFiles
            : storedSystem ?? AppPreferences.DefaultSystemPodFiles;

        // A missing "extraPodFolders" becomes an empty list, and a missing
        // "includeMinimalSystemPodsOnUse" becomes the literal true rather than a value taken from
        // defaults.
        return new AppPreferences(
            Json.GetInt(root, "podLimit") ?? defaults.PodLimit,
            Json.GetStringList(root, "extraPodFolders") ?? new System.Collections.Generic.List<string>(),
            Json.GetInt(root, "folderDepth") ?? defaults.FolderDepth,
            Json.GetBool(root, "sortMountedPods") ?? defaults.SortMountedPods,
            Json.GetBool(root, "keepWindowOnTop") ?? defaults.KeepWindowOnTop,
            Json.GetString(root, "viewMode") ?? defaults.ViewMode,
            minimal,
            system,
            Json.GetBool(root, "includeMinimalSystemPodsOnUse") ?? true,
            ToSavedPodLists(Json.GetObjectList(root, "savedPodLists")));
    }

    public static string ToJson(AppPreferences preferences)
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("{\n");
        // Invariant culture keeps the digits and minus sign free of any locale's formatting.
        sb.Append("  \"podLimit\": ").Append(preferences.PodLimit.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(",\n");
        sb.Append("  \"extraPodFolders\": ").Append(Json.StringArray(preferences.ExtraPodFolders)).Append(",\n");
        sb.Append("  \"folderDepth\": ").Append(preferences.FolderDepth.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(",\n");
        sb.Append("  \"sortMountedPods\": ").Append(preferences.SortMountedPods ? "true" : "false").Append(",\n");
        sb.Append("  \"keepWindowOnTop\": ").Append(preferences.KeepWindowOnTop ? "true" : "false").Append(",\n");
        sb.Append("  \"viewMode\": ").Append(Json.Quote(preferences.ViewMode)).Append(",\n");
        sb.Append("  \"minimalSystemPodFiles\": ").Append(Json.StringArray(preferences.MinimalSystemPodFiles)).Append(",\n");
        sb.Append("  \"systemPodFiles\": ").Append(Json.StringArray(preferences.SystemPodFiles)).Append(",\n");
        sb.Append("  \"includeMinimalSystemPodsOnUse\": ").Append(preferences.IncludeMinimalSystemPodsOnUse ? "true" : "false").Append(",\n");
        // As the last property, this one has no trailing comma.
        sb.Append("  \"savedPodLists\": ").Append(SavedPodListsJson(preferences.SavedPodLists)).Append("\n");
        sb.Append("}\n");
        return sb.ToString();
    }

    private static string SavedPodListsJson(System.Collections.Generic.IReadOnlyList<SavedPodList> lists)
    {
        // An empty collection is written compactly as "[]", with no line breaks inside it.
        if (lists.Count == 0)
        {
            return "[]";
        }
        var sb = new System.Text.StringBuilder("[\n");
        for (int index = 0; index < lists.Count; index++)
        {
            SavedPodList list = lists[index];
            // A separator goes before every element but the first, so the array never ends with a
            // comma.
            if (index > 0)
            {
                sb.Append(",\n");
            }
            sb.Append("    {")
                .Append("\"id\": ").Append(Json.Quote(list.Id)).Append(", ")
                .Append("\"name\": ").Append(Json.Quote(list.Name)).Append(", ")
                .Append("\"entries\": ").Append(Json.StringArray(list.Entries)).Append(", ")
                .Append("\"createdAt\": ").Append(Json.Quote(list.CreatedAt)).Append(", ")
                .Append("\"updatedAt\": ").Append(Json.Quote(list.UpdatedAt))
                .Append("}");
        }
        // The closing bracket is indented to line up with the property name above it.
        return sb.Append("\n  ]").ToString();
    }

    private static System.Collections.Generic.IReadOnlyList<SavedPodList> ToSavedPodLists(
        System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>? documents)
    {
        // A null or empty input gives the shared empty array instead of a new list.
        if (documents is null || documents.Count == 0)
        {
            return System.Array.Empty<SavedPodList>();
        }
        var lists = new System.Collections.Generic.List<SavedPodList>(documents.Count);
        foreach (var document in documents)
        {
            // Missing fields become empty strings or an empty entry list, so a partly filled saved
            // list is kept rather than dropped.
            lists.Add(new SavedPodList(
                Json.GetString(document, "id") ?? string.Empty,
                Json.GetString(document, "name") ?? string.Empty,
                Json.GetStringList(document, "entries")
                    ?? new System.Collections.Generic.List<string>(),
                Json.GetString(document, "createdAt") ?? string.Empty,
                Json.GetString(document, "updatedAt") ?? string.Empty));
        }
        return lists;
    }

    private static string CurrentOsName()
    {
        // These names are chosen so that ResolvePath's "win" and "mac" tests pick the right
        // branch; any other platform is reported as "Linux" and takes the Unix branch.
        return OsCompat.IsWindows() ? "Windows" : OsCompat.IsMacOS() ? "Mac OS X" : "Linux";
    }

    private static string UserHome()
    {
        return System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
    }

    private static string AppData()
    {
        // An unset APPDATA becomes empty, which sends ResolvePath to its home-based roaming
        // folder.
        return System.Environment.GetEnvironmentVariable("APPDATA") ?? string.Empty;
    }

    private static string XdgConfigHome()
    {
        // An unset XDG_CONFIG_HOME becomes empty, which sends ResolvePath to "<home>/.config".
        return System.Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") ?? string.Empty;
    }
}
