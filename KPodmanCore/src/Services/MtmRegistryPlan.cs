/*
 * Turns an MTM release profile plus a game root and executable path into a list of registry
 * subkeys and values as plain records; nothing here touches the registry itself. Build derives
 * three strings once: the folder with backslashes, the full executable path with backslashes, and
 * the bare executable file name. Each profile builder then picks the strings it needs: MTM1 stores
 * the full path, while MTM2 and Trial store the file name under their DirectPlay key. Any profile
 * value not handled by the switch yields an empty list.
 */
using System.Collections.Generic;

namespace KPodman.Core.Services;

/// <summary>One HKLM registry value.  Name is empty for the default value.</summary>
public sealed record RegistryValue(string Name, string Data);

/// <summary>One HKLM registry subkey plus the values MTM's setup or an opt-in patch would write.</summary>
public sealed record RegistryWrite(string Title, string KeyPath, IReadOnlyList<RegistryValue> Values);

/// <summary>
/// Builds the exact registry writes for each MTM release.  Folder data uses backslashes.
/// </summary>
public static class MtmRegistryPlan
{
    /// <summary>Human-readable profile name for log headers.</summary>
    public static string DisplayName(MtmRegistryProfile profile) => profile switch
    {
        MtmRegistryProfile.Mtm1 => "MTM1",
        MtmRegistryProfile.Mtm2 => "MTM2",
        MtmRegistryProfile.Trial => "MTM2 Demo",
        _ => profile.ToString(),
    };

    /// <summary>
    /// A null root becomes empty, and an empty executable defaults to monster.exe inside the root.
    /// Example: root "C:/Games/MTM2" with executable "" gives exePath "C:\Games\MTM2\monster.exe"
    /// and exeName "monster.exe". With both inputs empty, the folder stays empty, so
    /// UninstallString ends up as "\UNINSTAL.EXE".
    /// </summary>
    public static IReadOnlyList<RegistryWrite> Build(
        MtmRegistryProfile profile,
        string gameRoot,
        string executable)
    {
        // Windows backslashes: every live title reads these values with Win32 registry APIs, even under Wine.
        string cleanFolder = gameRoot ?? string.Empty;
        string dataFolder = PodPathKey.ToBackslashes(cleanFolder);
        string exe = string.IsNullOrEmpty(executable)
            ? System.IO.Path.Combine(cleanFolder, "monster.exe")
            : executable;
        string exePath = PodPathKey.ToBackslashes(exe);
        // The name is taken from the unconverted path, so FileNameOf has to handle either
        // separator.
        string exeName = FileNameOf(exe);
        return profile switch
        {
            MtmRegistryProfile.Mtm1 => Mtm1(dataFolder, exePath),
            MtmRegistryProfile.Mtm2 => Mtm2(dataFolder, exeName),
            MtmRegistryProfile.Trial => Trial(dataFolder, exeName),
            _ => System.Array.Empty<RegistryWrite>(),
        };
    }

    /// <summary>
    /// Splits on the last slash of either kind, so "C:\G\MONSTER.EXE" gives "MONSTER.EXE". A path
    /// ending in a separator, such as "C:/G/", leaves an empty name and falls back to monster.exe.
    /// </summary>
    private static string FileNameOf(string path)
    {
        int separator = System.Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\'));
        string fileName = separator >= 0 ? path.Substring(separator + 1) : path;
        return fileName.Length > 0 ? fileName : "monster.exe";
    }

    /// <summary>
    /// Two keys: the program key holds both the full executable path and the folder. The uninstall
    /// command is built by appending a backslash segment to the folder exactly as given.
    /// </summary>
    private static IReadOnlyList<RegistryWrite> Mtm1(string dataFolder, string exePath) =>
    [
        new(
            "Program",
            @"SOFTWARE\Microsoft\Monster Truck Madness\1.0",
            [
                new("Path", exePath),
                new("InstalledTo", dataFolder),
                new("Version", "1.0"),
                new("ProductID", "52919-450-0000000-00000"),
                new("Name", "DriverX"),
                new("Organization", " "),
            ]),
        new(
            "Uninstall",
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Monster Truck Madness",
            [
                new("DisplayName", "Microsoft Monster Truck Madness"),
                new("UninstallString", dataFolder + @"\setup\setup.exe /Z customui.dll"),
            ]),
    ];

    /// <summary>
    /// Three keys. The DirectPlay entry gets only the bare exe name in File, with the folder in
    /// both CurrentDirectory and Path. Values of a single space are written as that literal space,
    /// not as empty data.
    /// </summary>
    private static IReadOnlyList<RegistryWrite> Mtm2(string dataFolder, string exeName) =>
    [
        new(
            "Program",
            @"SOFTWARE\Microsoft\Microsoft Games\Monster Truck Madness\2.0",
            [
                new("Version", "2.0"),
                new("Launched", "1"),
                new("InstalledPath", dataFolder),
                new("VersionType", "RetailVersion"),
                new("InstalledGroup", "1"),
                new("ProductID", "83622-442-0000000-00000"),
                new("PID", "83622-442-0000000-00000"),
            ]),
        new(
            "Uninstall",
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Monster Truck Madness 2.0",
            [
                new("DisplayName", "Microsoft Monster Truck Madness 2"),
                new("UninstallString", dataFolder + @"\UNINSTAL.EXE"),
            ]),
        new(
            "DirectPlay",
            @"SOFTWARE\Microsoft\DirectPlay\Applications\Monster Truck Madness 2",
            [
                new("Guid", "{6cd1c6e0-96fb-11d1-a268-00a02f29c995}"),
                new("File", exeName),
                new("CommandLine", " "),
                new("CurrentDirectory", dataFolder),
                new("Path", dataFolder),
            ]),
    ];

    /// <summary>
    /// Same three-key layout as MTM2, but under Trial-specific key names, with a different Guid
    /// value and a single-space PID. The folder appears under InstallationDirectory and Path rather
    /// than InstalledPath.
    /// </summary>
    private static IReadOnlyList<RegistryWrite> Trial(string dataFolder, string exeName) =>
    [
        new(
            "Program",
            @"SOFTWARE\Microsoft\Microsoft Games\Monster Truck Madness\2.00Trial",
            [
                new("InstallType", "1"),
                new("InstallationDirectory", dataFolder),
                new("Launched", "1"),
                new("PID", " "),
                new("Path", dataFolder),
                new("VersionType", "TrialVersion"),
                new("InstalledGroup", "1"),
            ]),
        new(
            "Uninstall",
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Monster Truck Madness 2.00Trial",
            [
                new("DisplayName", "Microsoft Monster Truck Madness 2 Trial"),
                new("UninstallString", dataFolder + @"\UNINSTAL.EXE"),
            ]),
        new(
            "DirectPlay",
            @"SOFTWARE\Microsoft\DirectPlay\Applications\Monster Truck Madness 2 Trial",
            [
                new("Guid", "{6cd1c6e0-96fb-11d1-a268-00a02f29c996}"),
                new("File", exeName),
                new("CommandLine", " "),
                new("CurrentDirectory", dataFolder),
                new("Path", dataFolder),
            ]),
    ];
}
