using System;
using System.IO;

namespace KPodman.Core.Models;

/// <summary>
/// A discovered Monster Truck Madness install with parsed version information
/// and currently configured pod limit.
/// </summary>
/// <param name="RootFolder">Install root folder.</param>
/// <param name="Executable">Launcher executable, or null when none was found.</param>
/// <param name="VersionLabel">Version label, or null when the version is not known.</param>
/// <param name="GameName">Configured game name, or null if not yet present.</param>
/// <param name="ExecutablePodLimit">Pod limit read from the executable, or null when none was found.</param>
/// <param name="HasMtmExecutable">True when <c>mtm.exe</c> exists.</param>
/// <param name="VersionInfo">Identified version information, or null when the install could not be identified.</param>
/// <param name="MonsterIniPodLimit">Pod count parsed from <c>system/monster.ini</c>, or null when not present.</param>
public sealed record GameInstall(
    string RootFolder,
    string? Executable,
    string? VersionLabel,
    string? GameName,
    int? ExecutablePodLimit,
    bool HasMtmExecutable,
    MonsterVersionInfo? VersionInfo,
    int? MonsterIniPodLimit)
{
    /// <summary>Path to <c>pod.ini</c> in the install root.</summary>
    public string PodIniPath => System.IO.Path.Combine(RootFolder, "pod.ini");

    /// <summary>Path to <c>system/monster.ini</c> in the install root.</summary>
    public string MonsterIniPath => System.IO.Path.Combine(RootFolder, "system", "monster.ini");

    /// <summary>True when an executable was found for the install root.</summary>
    public bool CanLaunch => Executable is not null;

    /// <summary>
    /// The pod limit currently in effect: the <c>monster.ini</c> value when present,
    /// otherwise the executable's limit, otherwise the version info's suggestion.
    /// </summary>
    public int? WarningPodLimit => MonsterIniPodLimit ?? ExecutablePodLimit ?? VersionInfo?.SuggestedPodLimit;
}
