using KPodman.Core.Compat;

namespace KPodman.Core.Models;

/// <summary>
/// Persisted user preferences.
/// </summary>
/// <param name="PodLimit">
/// Maximum number of PODs written into pod.ini, clamped to
/// <see cref="MinPodLimit"/>..<see cref="MaxPodLimit"/>.
/// </param>
/// <param name="ExtraPodFolders">
/// Folders to scan recursively for <c>*.POD</c> files in addition to
/// <c>MotorCity/PODS</c>. Stored as full paths without duplicates.
/// </param>
/// <param name="FolderDepth">
/// Maximum number of directory levels deep to search when scanning for
/// POD files. A depth of 0 scans only the top-level directory; 1 includes
/// one level of subdirectories; and so on. Use <see cref="UnlimitedFolderDepth"/>
/// (-1) for unlimited recursion.
/// </param>
/// <param name="SortMountedPods">
/// If true, sort mounted POD entries alphabetically instead of preserving load order.
/// </param>
/// <param name="KeepWindowOnTop">
/// If true, pin the main window above other apps while it is active.
/// </param>
/// <param name="ViewMode">
/// Layout mode for the POD table; a blank value falls back to <see cref="DefaultViewMode"/>.
/// </param>
/// <param name="MinimalSystemPodFiles">
/// Bare filenames the app treats as minimal system PODs (<c>fixmore4.pod</c>, <c>startup.pod</c>,
/// <c>music.pod</c>, <c>sound.pod</c>, …).
/// </param>
/// <param name="SystemPodFiles">
/// Bare filenames the app treats as system/overlay PODs (<c>tpark.pod</c>, <c>alaska.pod</c>, …).
/// </param>
/// <param name="IncludeMinimalSystemPodsOnUse">
/// If true, <c>Use</c> ensures curated minimal system PODs are mounted first
/// (in <see cref="AllSystemPodFiles"/> order).
/// </param>
/// <param name="SavedPodLists">
/// Named lists of mounted PODs saved by the user.
/// </param>
public sealed record AppPreferences(
    int PodLimit,
    IReadOnlyList<string> ExtraPodFolders,
    int FolderDepth,
    bool SortMountedPods,
    bool KeepWindowOnTop,
    string ViewMode,
    IReadOnlyList<string> MinimalSystemPodFiles,
    IReadOnlyList<string> SystemPodFiles,
    bool IncludeMinimalSystemPodsOnUse,
    IReadOnlyList<SavedPodList> SavedPodLists)
{
    public const int DefaultPodLimit = 99;
    public const int MinPodLimit = 1;
    public const int MaxPodLimit = 999;
    public const int UnlimitedFolderDepth = -1;
    public const string DefaultViewMode = "dualList";
    public const bool DefaultIncludeMinimalSystemPodsOnUse = true;

    /// <summary>
    /// Positional values pass through these initializers, but a with expression skips them; that is
    /// why each With method clamps or sanitizes again.
    /// </summary>
    public int PodLimit { get; init; } = ClampPodLimit(PodLimit);

    public IReadOnlyList<string> ExtraPodFolders { get; init; } = SanitizeFolders(ExtraPodFolders);

    /// <summary>
    /// A blank or whitespace view mode falls back to DefaultViewMode.
    /// </summary>
    public string ViewMode { get; init; } = string.IsNullOrWhiteSpace(ViewMode) ? DefaultViewMode : ViewMode;

    public IReadOnlyList<string> MinimalSystemPodFiles { get; init; } =
        SanitizePodFiles(MinimalSystemPodFiles, DefaultMinimalSystemPodFiles);

    public IReadOnlyList<string> SystemPodFiles { get; init; } =
        SanitizePodFiles(SystemPodFiles, DefaultSystemPodFiles);

    /// <summary>
    /// Spread into a new collection, so later changes to the caller's list are not seen here.
    /// </summary>
    public IReadOnlyList<SavedPodList> SavedPodLists { get; init; } =
        SavedPodLists is null ? [] : [.. SavedPodLists];

    /// <summary>
    /// Order matters: AllSystemPodFiles keeps this order when minimal PODs are mounted first.
    /// </summary>
    public static readonly IReadOnlyList<string> DefaultMinimalSystemPodFiles =
    [
        "fixmore4.pod",
        "startup.pod",
        "music.pod",
        "sound.pod",
        "truck2.pod",
        "cockpit.pod",
        "ui.pod",
    ];

    public static readonly IReadOnlyList<string> DefaultSystemPodFiles =
    [
        "tpark.pod",
        "alaska.pod",
        "junk.pod",
        "crazy98.pod",
        "snake.pod",
        "main.pod",
        "aztec.pod",
        "outback.pod",
        "rockqry.pod",
        "baja.pod",
        "summit1.pod",
        "summit2.pod",
        "summit3.pod",
    ];

    /// <summary>Factory default preferences.</summary>
    public static AppPreferences Defaults() => new(
        DefaultPodLimit,
        Array.Empty<string>(),
        UnlimitedFolderDepth,
        false,
        false,
        DefaultViewMode,
        DefaultMinimalSystemPodFiles,
        DefaultSystemPodFiles,
        DefaultIncludeMinimalSystemPodsOnUse,
        Array.Empty<SavedPodList>());

    /// <summary>Ordered merge list: minimal system PODs first, then level/system PODs.</summary>
    public IReadOnlyList<string> AllSystemPodFiles =>
        SanitizePodFiles([.. MinimalSystemPodFiles, .. SystemPodFiles], [.. MinimalSystemPodFiles, .. SystemPodFiles]);

    public AppPreferences WithPodLimit(int newLimit) =>
        this with { PodLimit = ClampPodLimit(newLimit) };

    public AppPreferences WithExtraPodFolders(IReadOnlyList<string>? folders) =>
        this with { ExtraPodFolders = SanitizeFolders(folders) };

    /// <summary>
    /// Stored as given, without clamping; UnlimitedFolderDepth (-1) means no limit.
    /// </summary>
    public AppPreferences WithFolderDepth(int newDepth) =>
        this with { FolderDepth = newDepth };

    public AppPreferences WithSortMountedPods(bool sort) =>
        this with { SortMountedPods = sort };

    public AppPreferences WithKeepWindowOnTop(bool keepOnTop) =>
        this with { KeepWindowOnTop = keepOnTop };

    public AppPreferences WithMinimalSystemPodFiles(IReadOnlyList<string>? files) =>
        this with { MinimalSystemPodFiles = SanitizePodFiles(files, DefaultMinimalSystemPodFiles) };

    public AppPreferences WithSystemPodFiles(IReadOnlyList<string>? files) =>
        this with { SystemPodFiles = SanitizePodFiles(files, DefaultSystemPodFiles) };

    public AppPreferences WithIncludeMinimalSystemPodsOnUse(bool include) =>
        this with { IncludeMinimalSystemPodsOnUse = include };

    public AppPreferences WithSavedPodLists(IReadOnlyList<SavedPodList>? lists) =>
        this with { SavedPodLists = lists?.ToArray() ?? [] };

    /// <summary>
    /// Example: 0 becomes 1, 5000 becomes 999, 99 stays 99.
    /// </summary>
    public static int ClampPodLimit(int value) =>
        Math.Max(MinPodLimit, Math.Min(MaxPodLimit, value));

        /// <summary>
        /// Null falls back to the defaults, but an empty list stays empty, so a cleared list is
        /// kept rather than reset.
        /// </summary>
        private static IReadOnlyList<string> SanitizePodFiles(
        IReadOnlyList<string>? files,
        IReadOnlyList<string> defaultValue)
    {
        if (files is null)
        {
            return defaultValue;
        }

        if (files.Count == 0)
        {
            return Array.Empty<string>();
        }

        var sanitized = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var pod in files)
        {
            if (string.IsNullOrWhiteSpace(pod))
            {
                continue;
            }

            var normalized = PodPathKey.ToForwardSlashes(pod.Trim());
            // Duplicates are detected case-insensitively after slash normalization, and the first
            // spelling is kept. Example: "Music.pod" then "music.pod" keeps only "Music.pod".
            if (seen.Add(normalized.ToLowerInvariant()))
            {
                sanitized.Add(normalized);
            }
        }

        return sanitized;
    }

    private static IReadOnlyList<string> SanitizeFolders(IReadOnlyList<string>? folders)
    {
        if (folders is null || folders.Count == 0)
        {
            return Array.Empty<string>();
        }

        var sanitized = new List<string>();
        foreach (var folder in folders)
        {
            if (string.IsNullOrWhiteSpace(folder))
            {
                continue;
            }

            string full;
            try
            {
                // Relative folders resolve against the current directory; trimming the trailing
                // separator stores a folder given with and without one only once.
                full = PathCompat.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
            {
                continue;
            }

            // Folder duplicates compare case-sensitively, unlike POD file names.
            if (!sanitized.Contains(full, StringComparer.Ordinal))
            {
                sanitized.Add(full);
            }
        }

        return sanitized;
    }
}
