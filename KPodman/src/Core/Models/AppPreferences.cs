using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KPodman.Core.Compat;

namespace KPodman.Core.Models;

/// <summary>
/// User-editable preferences, including the pod limit, extra pod folders,
/// the folder depth, view options and the system pod presets.
/// </summary>
/// <param name="PodLimit">Configured pod count, clamped into [<see cref="MinPodLimit"/>, <see cref="MaxPodLimit"/>].</param>
/// <param name="ExtraPodFolders">Additional folders scanned for <c>.pod</c> files. Empty when none configured.</param>
/// <param name="FolderDepth">Subfolder depth to include.
/// Values 0..N bound the depth; <see cref="UnlimitedFolderDepth"/> (-1) includes
/// everything.</param>
/// <param name="SortMountedPods">When true, mounted pods are sorted alphabetically.</param>
/// <param name="KeepWindowOnTop">When true, the window stays above other windows.</param>
/// <param name="ViewMode">Active list layout. Falls back to <see cref="DefaultViewMode"/> when blank.</param>
/// <param name="MinimalSystemPodFiles">Base filenames that form the "Minimal" system pod preset.</param>
/// <param name="SystemPodFiles">Base filenames that form the optional "System pods" preset.</param>
/// <param name="IncludeMinimalSystemPodsOnUse">When true (default), the
/// <see cref="MinimalSystemPodFiles"/> are included on use.</param>
/// <param name="SavedPodLists">Saved pod lists. Empty when none saved.</param>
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
    /// <summary>Configured pod count, clamped into the supported range.</summary>
    public int PodLimit { get; init; } = ClampPodLimit(PodLimit);

    /// <summary>Extra pod folders as normalized full paths.</summary>
    public IReadOnlyList<string> ExtraPodFolders { get; init; } = SanitizeFolders(ExtraPodFolders);

    /// <summary>Active list layout, never blank.</summary>
    public string ViewMode { get; init; } = string.IsNullOrWhiteSpace(ViewMode) ? DefaultViewMode : ViewMode;

    /// <summary>Normalized base filenames of the minimal system pod preset.</summary>
    public IReadOnlyList<string> MinimalSystemPodFiles { get; init; } =
        SanitizePodFiles(MinimalSystemPodFiles, DefaultMinimalSystemPodFiles);

    /// <summary>Normalized base filenames of the optional system pod preset.</summary>
    public IReadOnlyList<string> SystemPodFiles { get; init; } =
        SanitizePodFiles(SystemPodFiles, DefaultSystemPodFiles);

    /// <summary>Saved pod lists (copied, never null).</summary>
    public IReadOnlyList<SavedPodList> SavedPodLists { get; init; } =
        SavedPodLists is null ? Array.Empty<SavedPodList>() : [.. SavedPodLists];

    /// <summary>Default minimal system pod preset.</summary>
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

    /// <summary>Default optional system-pod preset.</summary>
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

    /// <summary>Default value for <see cref="ViewMode"/>.</summary>
    public const string DefaultViewMode = "dualList";

    /// <summary>Default for <see cref="IncludeMinimalSystemPodsOnUse"/>.</summary>
    public const bool DefaultIncludeMinimalSystemPodsOnUse = true;

    /// <summary>Default configured pod count.</summary>
    public const int DefaultPodLimit = 99;

    /// <summary>Lowest manageable pod count.</summary>
    public const int MinPodLimit = 1;

    /// <summary>Highest manageable pod count.</summary>
    public const int MaxPodLimit = 999;

    /// <summary>
    /// Sentinel for <see cref="FolderDepth"/> that means "include every nested
    /// folder". Any non-negative value (0, 1, 2, ...) keeps its bounded-depth meaning.
    /// </summary>
    public const int UnlimitedFolderDepth = -1;

    /// <summary>Builds the defaults: limit 99, no extra folders, unlimited depth, unsorted, not on top.</summary>
    public static AppPreferences Defaults() =>
        new(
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

    /// <summary>Concatenates <see cref="MinimalSystemPodFiles"/> and <see cref="SystemPodFiles"/>, de-duplicated.</summary>
    public IReadOnlyList<string> AllSystemPodFiles =>
        SanitizePodFiles([.. MinimalSystemPodFiles, .. SystemPodFiles], [.. MinimalSystemPodFiles, .. SystemPodFiles]);

    /// <summary>Returns a copy with <see cref="PodLimit"/> clamped into [1, 999].</summary>
    public AppPreferences WithPodLimit(int newLimit) => this with { PodLimit = ClampPodLimit(newLimit) };

    /// <summary>Returns a copy with the given extra pod folders (full paths normalized).</summary>
    public AppPreferences WithExtraPodFolders(IReadOnlyList<string> folders) =>
        this with { ExtraPodFolders = SanitizeFolders(folders) };

    /// <summary>Returns a copy with the given folder depth (0+ bounded, -1 unlimited).</summary>
    public AppPreferences WithFolderDepth(int newDepth) => this with { FolderDepth = newDepth };

    /// <summary>Returns a copy with <see cref="SortMountedPods"/> set to <paramref name="sort"/>.</summary>
    public AppPreferences WithSortMountedPods(bool sort) => this with { SortMountedPods = sort };

    /// <summary>Returns a copy with <see cref="KeepWindowOnTop"/> set to <paramref name="keepOnTop"/>.</summary>
    public AppPreferences WithKeepWindowOnTop(bool keepOnTop) => this with { KeepWindowOnTop = keepOnTop };

    /// <summary>
    /// Returns a copy with <see cref="MinimalSystemPodFiles"/> set to the given base
    /// filenames (forward-slash normalized, trimmed, de-duplicated, preserving caller order).
    /// An empty list is allowed to disable the minimal preset.
    /// </summary>
    public AppPreferences WithMinimalSystemPodFiles(IReadOnlyList<string> files) =>
        this with { MinimalSystemPodFiles = SanitizePodFiles(files, DefaultMinimalSystemPodFiles) };

    /// <summary>Returns a copy with <see cref="SystemPodFiles"/> set (same normalization as <see cref="WithMinimalSystemPodFiles"/>).</summary>
    public AppPreferences WithSystemPodFiles(IReadOnlyList<string> files) =>
        this with { SystemPodFiles = SanitizePodFiles(files, DefaultSystemPodFiles) };

    /// <summary>Returns a copy with <see cref="IncludeMinimalSystemPodsOnUse"/> set to <paramref name="include"/>.</summary>
    public AppPreferences WithIncludeMinimalSystemPodsOnUse(bool include) =>
        this with { IncludeMinimalSystemPodsOnUse = include };

    /// <summary>Returns a copy with <see cref="SavedPodLists"/> replaced (copied, never null).</summary>
    public AppPreferences WithSavedPodLists(IReadOnlyList<SavedPodList> lists) =>
        this with { SavedPodLists = lists is null ? Array.Empty<SavedPodList>() : [.. lists] };

    /// <summary>Clamps the pod limit into the supported range.</summary>
    public static int ClampPodLimit(int value) => Math.Max(MinPodLimit, Math.Min(MaxPodLimit, value));

    private static IReadOnlyList<string> SanitizePodFiles(IReadOnlyList<string>? files, IReadOnlyList<string> defaultValue)
    {
        if (files is null)
            return defaultValue;
        // An empty list is kept empty rather than replaced by the default, so callers can switch a
        // preset off; only null falls back to the default.
        if (files.Count == 0)
            return Array.Empty<string>();

        // The output keeps the caller's order, with later duplicates dropped.
        var result = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var raw in files)
        {
            // Blank entries are dropped, so a non-empty list holding only blanks also ends up
            // empty instead of using the default.
            if (string.IsNullOrWhiteSpace(raw))
                continue;
            // Trimming comes before separator conversion, so the stored name and its key have no
            // surrounding whitespace.
            var normalized = PodPathKey.ToForwardSlashes(raw.Trim());
            // Duplicates are matched case-insensitively on a lowercased key, but the first
            // spelling seen is what gets stored. For example, ["Ui.pod ", "ui.pod"] yields
            // ["Ui.pod"].
            var key = normalized.ToLowerInvariant();
            if (!seen.Add(key))
                continue;
            result.Add(normalized);
        }

        return result;
    }

    // Resolve to absolute paths so "GameFolder" and "c:/MTM2/GameFolder" don't show up
    // as two distinct entries. Folders that no longer exist are kept.
    private static IReadOnlyList<string> SanitizeFolders(IReadOnlyList<string>? folders)
    {
        // Null and empty both yield an empty list; folders have no default set.
        if (folders is null || folders.Count == 0)
            return Array.Empty<string>();

        // The list keeps the caller's order, and the first occurrence of a resolved path wins.
        var seen = new List<string>();
        foreach (var raw in folders)
        {
            if (string.IsNullOrWhiteSpace(raw))
                continue;

            string resolved;
            try
            {
                // A relative entry resolves against the process's current directory. For example,
                // "GameFolder" with a working directory of c:\MTM2 becomes c:\MTM2\GameFolder. The
                // trailing separator is trimmed so "C:\X\" and "C:\X" compare equal.
                resolved = PathCompat.TrimEndingDirectorySeparator(Path.GetFullPath(raw));
            }
            catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
            {
                // A malformed path skips only that entry instead of failing the whole list.
                // Exception types other than the three listed still propagate.
                continue;
            }

            // The comparison is ordinal, so resolved paths that differ only in letter case are
            // both kept.
            if (seen.Contains(resolved, StringComparer.Ordinal))
                continue;
            seen.Add(resolved);
        }

        return seen;
    }
}
