/*
 * Turns a game profile plus an install folder and executable into a fixed list of registry writes,
 * each with a label, a key path under SOFTWARE and name/value pairs; nothing here touches the
 * registry. Build works out the path values once, then picks one of three hard-coded write lists
 * by profile, and any other profile yields an empty list. The fixed strings are the same on every
 * call, and only the path-derived values change with the inputs. DisplayName gives the label shown
 * for each profile.
 */
using System;
using System.Collections.Generic;

namespace KPodman.Core.Services;

/// <summary>Builds registry writes for each supported game type.</summary>
public static class MtmRegistryPlan
{
    /// <summary>
    /// Enum values without a case fall back to the member name, so a newly added profile still gets
    /// a readable label instead of an exception.
    /// </summary>
    public static string DisplayName(MtmRegistryProfile profile) => profile switch
    {
        MtmRegistryProfile.Mtm1 => "MTM1",
        MtmRegistryProfile.Mtm2 => "MTM2",
        MtmRegistryProfile.Trial => "MTM2 Demo",
        _ => profile.ToString()
    };

    /// <summary>
    /// Mtm1 yields two writes, Mtm2 and Trial yield three each, and any other profile yields none.
    /// </summary>
    public static IReadOnlyList<RegistryWrite> Build(MtmRegistryProfile profile, string gameRoot, string executable)
    {
        // A null root is treated as empty, so the paths built from it stay relative: a null root
        // and no executable give an exe path of just "monster.exe".
        var installRoot = gameRoot ?? string.Empty;
        // Every path-valued entry below uses this form or exeBackslash, so the stored values have
        // backslash separators whatever separators the caller passed in.
        var installBackslash = PodPathKey.ToBackslashes(installRoot);
        // A null or empty executable defaults to monster.exe inside the install root. A given
        // executable is used as-is, even if it lies outside the root.
        var exePath = string.IsNullOrEmpty(executable)
            ? System.IO.Path.Combine(installRoot, "monster.exe")
            : executable;
        var exeBackslash = PodPathKey.ToBackslashes(exePath);
        // Only the bare file name goes into the File value of the third write in the Mtm2 and
        // Trial plans. The other entries store full paths.
        var exeFileName = FileNameOf(exePath);

        // Each arm builds a new list through collection expressions, so callers never share or
        // mutate one plan instance.
        return profile switch
        {
            MtmRegistryProfile.Mtm1 =>
            [
                new RegistryWrite(
                    "Program",
                    @"SOFTWARE\Microsoft\Monster Truck Madness\1.0",
                    [
                        new RegistryValue("Path", exeBackslash),
                        new RegistryValue("InstalledTo", installBackslash),
                        new RegistryValue("Version", "1.0"),
                        new RegistryValue("ProductID", "52919-450-0000000-00000"),
                        new RegistryValue("Name", "DriverX"),
                        new RegistryValue("Organization", " ")
                    ]),
                new RegistryWrite(
                    "Uninstall",
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Monster Truck Madness",
                    [
                        new RegistryValue("DisplayName", "Microsoft Monster Truck Madness"),
                        new RegistryValue("UninstallString", installBackslash + @"\setup\setup.exe /Z customui.dll")
                    ])
            ],
            MtmRegistryProfile.Mtm2 =>
            [
                new RegistryWrite(
                    "Program",
                    @"SOFTWARE\Microsoft\Microsoft Games\Monster Truck Madness\2.0",
                    [
                        new RegistryValue("Version", "2.0"),
                        new RegistryValue("Launched", "1"),
                        new RegistryValue("InstalledPath", installBackslash),
                        new RegistryValue("VersionType", "RetailVersion"),
                        new RegistryValue("InstalledGroup", "1"),
                        new RegistryValue("ProductID", "83622-442-0000000-00000"),
                        new RegistryValue("PID", "83622-442-0000000-00000")
                    ]),
                new RegistryWrite(
                    "Uninstall",
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Monster Truck Madness 2.0",
                    [
                        new RegistryValue("DisplayName", "Microsoft Monster Truck Madness 2"),
                        new RegistryValue("UninstallString", installBackslash + @"\UNINSTAL.EXE")
                    ]),
                new RegistryWrite(
                    "DirectPlay",
                    @"SOFTWARE\Microsoft\DirectPlay\Applications\Monster Truck Madness 2",
                    [
                        new RegistryValue("Guid", "{6cd1c6e0-96fb-11d1-a268-00a02f29c995}"),
                        new RegistryValue("File", exeFileName),
                        new RegistryValue("CommandLine", " "),
                        new RegistryValue("CurrentDirectory", installBackslash),
                        new RegistryValue("Path", installBackslash)
                    ])
            ],
            MtmRegistryProfile.Trial =>
            [
                new RegistryWrite(
                    "Program",
                    @"SOFTWARE\Microsoft\Microsoft Games\Monster Truck Madness\2.00Trial",
                    [
                        new RegistryValue("InstallType", "1"),
                        new RegistryValue("InstallationDirectory", installBackslash),
                        new RegistryValue("Launched", "1"),
                        new RegistryValue("PID", " "),
                        new RegistryValue("Path", installBackslash),
                        new RegistryValue("VersionType", "TrialVersion"),
                        new RegistryValue("InstalledGroup", "1")
                    ]),
                new RegistryWrite(
                    "Uninstall",
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Monster Truck Madness 2.00Trial",
                    [
                        new RegistryValue("DisplayName", "Microsoft Monster Truck Madness 2 Trial"),
                        new RegistryValue("UninstallString", installBackslash + @"\UNINSTAL.EXE")
                    ]),
                new RegistryWrite(
                    "DirectPlay",
                    @"SOFTWARE\Microsoft\DirectPlay\Applications\Monster Truck Madness 2 Trial",
                    [
                        new RegistryValue("Guid", "{6cd1c6e0-96fb-11d1-a268-00a02f29c996}"),
                        new RegistryValue("File", exeFileName),
                        new RegistryValue("CommandLine", " "),
                        new RegistryValue("CurrentDirectory", installBackslash),
                        new RegistryValue("Path", installBackslash)
                    ])
            ],
            _ => []
        };
    }

    /// <summary>
    /// Takes the text after the last separator of either kind, so mixed separators work:
    /// "C:/games\bin/run.exe" gives "run.exe".
    /// </summary>
    private static string FileNameOf(string path)
    {
        // LastIndexOf returns -1 when the character is absent, so the maximum is -1 only when
        // neither kind of slash occurs, and then the whole path counts as the name.
        var slash = Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\'));
        var name = slash >= 0 ? path.Substring(slash + 1) : path;
        // A path ending in a separator leaves an empty name ("C:\game\" gives ""). That falls back
        // to monster.exe, so the File value is never blank.
        return name.Length > 0 ? name : "monster.exe";
    }
}
