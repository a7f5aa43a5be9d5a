/*
 * Resolves a game folder to a GameInstall by matching the folder's file names against a fixed
 * table of executable names. The table is checked in its own order, so the first entry present in
 * the folder wins. Only entries flagged IsMtm get extra probing: a product version from an
 * optional reader, with a label taken from the exact file size as the fallback, plus a pod limit
 * parsed from system/monster.ini. Other recognized titles carry just their table name and fixed
 * pod limit. A folder with no match yields the generic label and no executable. IO and access
 * errors in these probes become null or the unknown label instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using KPodman.Core.Models;

namespace KPodman.Core.Services;

public static class MonsterExeDetector
{
    public const string GenericGameLabel = "Generic POD game";
    public const string MtmGameName = "Monster Truck Madness";
    public const string UnknownExecutableLabel = "Unknown monster.exe";

    /// <summary>
    /// A null PodLimit means the table sets no cap for that title; IsMtm is the only switch that
    /// turns on the version and ini lookups in Detect.
    /// </summary>
    private sealed record ExecutableDescriptor(
        string FileName,
        string GameName,
        int? PodLimit = null,
        bool IsMtm = false);

    /// <summary>
    /// Order is significant because FindKnownExecutable returns the first entry found, so a folder
    /// holding both monster.exe and TV.EXE is reported as MTM. The mixed casing only matters in the
    /// exact-path fallback, where each FileName is passed to File.Exists as written.
    /// </summary>
    private static readonly ExecutableDescriptor[] Executables =
    [
        new("monster.exe", MtmGameName, IsMtm: true),
        new("monsterx.exe", MtmGameName, IsMtm: true),
        new("TV.EXE", "Terminal Velocity", 15),
        new("FURY3.EXE", "Fury3", 15),
        new("HELLBEND.EXE", "Hellbender", 15),
        new("cart.exe", "CPR", 30),
        new("nocturne.exe", "Nocturne"),
        new("4x4.exe", "4x4 Evo"),
        new("4x42.exe", "4x4 Evo 2"),
    ];

    /// <summary>
    /// Keys are exact byte lengths, so any file whose size differs by even one byte falls through
    /// to UnknownExecutableLabel.
    /// </summary>
    private static readonly Dictionary<long, string> VersionBySize = new()
    {
        [2_920_448] = "MTM2 Unpatched",
        [2_925_568] = "MTM2 Patched",
        [2_903_552] = "MTM2 Patched (Spanish)",
        [2_918_400] = "MTM2 Trial",
        [3_109_888] = "MTM1 Unpatched",
        [2_455_552] = "MTM1 Patched",
    };

    /// <summary>
    /// The whole line must match, with only whitespace around the parts and only digits as the
    /// value: "podLimit = 40" matches, while "podLimit=-5" and "podLimit = 40 ; x" do not.
    /// </summary>
    private static readonly Regex PodLimitPattern = new(
        @"^\s*podLimit\s*=\s*(\d+)\s*$",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    /// <summary>
    /// Scans the game folder for a recognized monster.exe.  Using one directory enumeration is
    /// important on POSIX where Windows-style exact paths may differ only by letter case.
    /// </summary>
    public static GameInstall Detect(string rootFolder, IProductVersionReader? versionReader = null)
    {
        // A null or blank root means the current directory; making the path absolute gives
        // GameInstall and the ini lookup the same rooted folder.
        string normalized = string.IsNullOrWhiteSpace(rootFolder)
            ? Path.GetFullPath(".")
            : Path.GetFullPath(rootFolder);
        (string Path, ExecutableDescriptor Descriptor)? found =
            FindKnownExecutable(normalized);
        if (found is null)
        {
            return new GameInstall(
                normalized,
                null,
                GenericGameLabel,
                GenericGameLabel,
                null,
                false,
                null,
                null);
        }

        (string executable, ExecutableDescriptor descriptor) = found.Value;
        bool mtm = descriptor.IsMtm;
        MonsterVersionInfo? version = mtm ? ReadVersionInfo(executable, versionReader) : null;
        // For MTM the product-version label is preferred and the size table is consulted only when
        // the reader is absent, fails or gives no DisplayLabel; other titles simply reuse their
        // game name as the label.
        string versionLabel = mtm ? (version?.DisplayLabel ?? VersionLabelBySize(executable)) : descriptor.GameName;
        // The ini limit is read only for MTM, while descriptor.PodLimit is passed through
        // separately for the fixed-cap titles.
        int? podLimit = mtm ? ReadMonsterIniPodLimit(normalized) : null;
        return new GameInstall(
            normalized,
            executable,
            versionLabel,
            descriptor.GameName,
            descriptor.PodLimit,
            mtm,
            version,
            podLimit);
    }

    /// <summary>
    /// Reads MTM's configurable pod-entry cap from monster.ini.  Returns null when the file or
    /// a valid value is missing.
    /// </summary>
    public static int? ReadMonsterIniPodLimit(string rootFolder)
    {
        string path = Path.Combine(rootFolder, "system", "monster.ini");
        if (!File.Exists(path)) return null;
        try
        {
            foreach (string line in File.ReadAllLines(path))
            {
                Match match = PodLimitPattern.Match(line);
                // The first line that matches and parses wins. A digit run too large for int, such
                // as 99999999999, fails TryParse, and the scan moves on to later lines.
                if (match.Success && int.TryParse(
                    match.Groups[1].Value,
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out int value))
                {
                    return value;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
        return null;
    }

    private static (string Path, ExecutableDescriptor Descriptor)? FindKnownExecutable(string root)
    {
        if (!Directory.Exists(root)) return null;
        // Keys are bare file names compared with OrdinalIgnoreCase, so the table entry TV.EXE
        // finds tv.exe.
        Dictionary<string, string> names = new(StringComparer.OrdinalIgnoreCase);
        try
        {
            foreach (string file in Directory.EnumerateFiles(root))
            {
                // POSIX file systems may contain DRIVERX.EXE and driverx.exe side by side; the
                // first candidate seen is kept.
                names.TryAdd(Path.GetFileName(file), file);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Fall back to exact-path probes if enumeration is restricted.
            foreach (ExecutableDescriptor candidate in Executables)
            {
                string exact = Path.Combine(root, candidate.FileName);
                if (File.Exists(exact)) return (exact, candidate);
            }
            return null;
        }

        // The table order, not the directory order, decides which executable is reported when
        // several are present.
        foreach (ExecutableDescriptor candidate in Executables)
        {
            if (names.TryGetValue(candidate.FileName, out string? path))
                return (path!, candidate);
        }
        return null;
    }

    private static MonsterVersionInfo? ReadVersionInfo(string executable, IProductVersionReader? versionReader)
    {
        // Without a reader no version info exists, and Detect then falls back to the size label.
        if (versionReader is null) return null;
        try
        {
            // Only IO, access and invalid-operation failures are turned into null; any other
            // exception from the reader or the parser reaches the caller.
            return MonsterVersionInfo.FromProductVersion(versionReader.ReadProductVersion(executable));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            return null;
        }
    }

    private static string VersionLabelBySize(string executable)
    {
        try
        {
            // The length is read at call time, so a file removed after enumeration raises an IO
            // error here, which the catch below turns into the unknown label.
            long length = new FileInfo(executable).Length;
            return VersionBySize.TryGetValue(length, out string? version)
                ? version
                : UnknownExecutableLabel;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return UnknownExecutableLabel;
        }
    }
}
