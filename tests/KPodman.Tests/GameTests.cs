using KPodman.Core.Models;
using KPodman.Core.MonsterIni;
using KPodman.Core.Services;

namespace KPodman.Tests;

public class GameTests
{
    /// <summary>
    /// Returns a fixed text, so Detect's version branch runs without a real executable resource.
    /// </summary>
    private sealed class FixedVersionReader(string? version) : IProductVersionReader
    {
        public string? ReadProductVersion(string executablePath) => version;
    }

    private static void Exe(TempDir dir, string name, long size)
    {
        using FileStream stream = File.Create(System.IO.Path.Combine(dir.Path, name));
        // Only the length matters for size detection, and SetLength makes the file that size
        // without writing content.
        stream.SetLength(size);
    }

    [Fact]
    public void DetectNamesTheMtmVersionBySizeOrByTheVersionReader()
    {
        using var dir = new TempDir();
        // Detect labels a MONSTER.EXE of this size "MTM2 Patched". The tv.exe beside it does not
        // change the result.
        Exe(dir, "MONSTER.EXE", 2_925_568);
        Exe(dir, "tv.exe", 10);

        GameInstall bySize = MonsterExeDetector.Detect(dir.Path);
        GameInstall byVersion = MonsterExeDetector.Detect(dir.Path, new FixedVersionReader("2.0.42.0"));
        // Version text that does not parse falls back to the size-based label.
        GameInstall unreadable = MonsterExeDetector.Detect(dir.Path, new FixedVersionReader("n/a"));

        Assert.Equal("MTM2 Patched", bySize.VersionLabel);
        Assert.Equal(System.IO.Path.Combine(dir.Path, "MONSTER.EXE"), bySize.Executable);
        Assert.True(bySize.HasMtmExecutable);
        Assert.Equal(MonsterExeDetector.MtmGameName, bySize.GameName);
        // A parsed version gives its own label, with lowercase "patched", and its suggested limit
        // 99.
        Assert.Equal("MTM2 patched version 2.0.42.0", byVersion.VersionLabel);
        Assert.Equal(99, byVersion.WarningPodLimit);
        Assert.Equal("MTM2 Patched", unreadable.VersionLabel);
    }

    [Fact]
    public void DetectReadsThePodLimitFromMonsterIni()
    {
        using var dir = new TempDir();
        Exe(dir, "monster.exe", 5);
        // Key matching ignores case and surrounding spaces. The negative value is skipped, and the
        // first valid value, 12, wins over the later 40.
        dir.File("system/monster.ini", "[Game]\r\npodLimit = -3\r\n PodLimit = 12 \r\npodLimit=40\r\n");

        GameInstall install = MonsterExeDetector.Detect(dir.Path, new FixedVersionReader("2.0.41"));

        // Without a version reader, an unrecognised size gives the unknown-executable label.
        Assert.Equal(MonsterExeDetector.UnknownExecutableLabel, MonsterExeDetector.Detect(dir.Path).VersionLabel);
        Assert.Equal(12, install.MonsterIniPodLimit);
        // The monster.ini limit of 12 takes precedence over the version's suggested 30 for
        // warnings.
        Assert.Equal(12, install.WarningPodLimit);
        Assert.Equal(30, install.VersionInfo!.SuggestedPodLimit);
    }

    [Fact]
    public void DetectTellsAGenericFolderFromAnotherTitle()
    {
        using var generic = new TempDir();
        using var other = new TempDir();
        Exe(other, "tv.exe", 10);
        other.File("system/monster.ini", "podLimit=50\r\n");

        GameInstall none = MonsterExeDetector.Detect(generic.Path);
        // A folder with only tv.exe is Terminal Velocity with limit 15. Its monster.ini limit is
        // not read.
        GameInstall tv = MonsterExeDetector.Detect(other.Path);

        Assert.Equal((MonsterExeDetector.GenericGameLabel, MonsterExeDetector.GenericGameLabel), (none.VersionLabel, none.GameName));
        Assert.Null(none.Executable);
        Assert.Null(none.WarningPodLimit);
        Assert.Equal(("Terminal Velocity", "Terminal Velocity", 15), (tv.GameName, tv.VersionLabel, tv.WarningPodLimit));
        Assert.False(tv.HasMtmExecutable);
        Assert.Null(tv.MonsterIniPodLimit);
    }

    [Fact]
    public void MonsterVersionInfoLabelsEachBuild()
    {
        // Each product version maps to a label and suggested limit. "2.0b" and blank text give
        // null.
        Assert.Equal(("MTM1", 15), Label("1.5"));
        Assert.Equal(("MTM2 beta", 30), Label("2.0.40.9"));
        Assert.Equal(("MTM2 retail/trial", 30), Label("2.0.41"));
        Assert.Equal(("MTM2 patched", 99), Label("2.0.42.0"));
        Assert.Equal(("Community patch", 199), Label("2.0.50.0"));
        Assert.Equal(("Community patch 3", 499), Label("2.0.50.1"));
        Assert.Null(MonsterVersionInfo.FromProductVersion("2.0b"));
        Assert.Null(MonsterVersionInfo.FromProductVersion(" "));
    }

    private static (string, int) Label(string version)
    {
        MonsterVersionInfo info = MonsterVersionInfo.FromProductVersion(version)!;
        return (info.Label, info.SuggestedPodLimit);
    }

    [Fact]
    public void MonsterIniReadOfAMissingFileGivesTheDefaults()
    {
        using var dir = new TempDir();
        string path = System.IO.Path.Combine(dir.Path, "system", "monster.ini");

        // Reading a missing file gives the defaults and does not create the file.
        MonsterIniSettings settings = MonsterIniService.Read(path);

        Assert.Equal(MonsterIniSettings.Defaults().LocalizationFile, settings.LocalizationFile);
        Assert.True(settings.ExtraHorn);
        Assert.False(settings.NumericLatency);
        Assert.False(File.Exists(path));
    }

    [Fact]
    public void MonsterIniWriteKeepsOtherLinesAndRewritesManagedKeysInPlace()
    {
        using var dir = new TempDir();
        string path = dir.File("system/monster.ini",
            "; comment\r\n[Game]\r\n  KOOKYHORNFLAG = 1\r\nplayerName=Bob\r\n[Other]\r\nx=1\r\n");
        MonsterIniSettings settings = MonsterIniSettings.Defaults() with { ExtraHorn = false, HiddenTrack = true, NumericLatency = true };

        MonsterIniService.Write(path, settings);
        string[] lines = File.ReadAllLines(path);
        MonsterIniSettings back = MonsterIniService.Read(path);

        // KOOKYHORNFLAG is rewritten in place without its indent. New managed keys go at the end
        // of [Game], before [Other]. Other lines and sections are kept, and a [Fonts] section
        // follows after a blank line.
        Assert.Equal(["; comment", "[Game]", "KOOKYHORNFLAG=0", "playerName=Bob", "latencyDisplay=1", "showHiddenTrack=666", "[Other]", "x=1", "", "[Fonts]"], lines[..10]);
        Assert.Equal("gLocalizationFile=UI\\MTM2.loc", lines[^1]);
        Assert.False(back.ExtraHorn);
        Assert.True(back.HiddenTrack);
        Assert.True(back.NumericLatency);
        Assert.Equal(settings.Fonts, back.Fonts);
    }

    [Fact]
    public void RegistryPlanBuildsTheWritesOfEachProfile()
    {
        // An empty executable gives folder\monster.exe, with forward slashes turned into
        // backslashes.
        IReadOnlyList<RegistryWrite> mtm1 = MtmRegistryPlan.Build(MtmRegistryProfile.Mtm1, "C:/Games/MTM", "");
        IReadOnlyList<RegistryWrite> mtm2 = MtmRegistryPlan.Build(MtmRegistryProfile.Mtm2, @"C:\Games\MTM2", @"C:\Games\MTM2\MONSTER.EXE");
        // An executable argument with no file name part gives the default monster.exe, and the
        // path loses its trailing separator.
        IReadOnlyList<RegistryWrite> trial = MtmRegistryPlan.Build(MtmRegistryProfile.Trial, "C:/Demo", "C:/Demo/");

        Assert.Equal(["Program", "Uninstall"], mtm1.Select(write => write.Title));
        Assert.Equal(new RegistryValue("Path", @"C:\Games\MTM\monster.exe"), mtm1[0].Values[0]);
        Assert.Equal(@"C:\Games\MTM\setup\setup.exe /Z customui.dll", mtm1[1].Values[1].Data);
        Assert.Equal(["Program", "Uninstall", "DirectPlay"], mtm2.Select(write => write.Title));
        Assert.Equal(@"SOFTWARE\Microsoft\Microsoft Games\Monster Truck Madness\2.0", mtm2[0].KeyPath);
        Assert.Equal("MONSTER.EXE", mtm2[2].Values.Single(value => value.Name == "File").Data);
        Assert.Equal("TrialVersion", trial[0].Values.Single(value => value.Name == "VersionType").Data);
        Assert.Equal("monster.exe", trial[2].Values.Single(value => value.Name == "File").Data);
        Assert.Equal(@"C:\Demo", trial[2].Values.Single(value => value.Name == "Path").Data);
        // A profile value outside the enum gives no writes.
        Assert.Empty(MtmRegistryPlan.Build((MtmRegistryProfile)9, "C:/x", ""));
        Assert.Equal("MTM2 Demo", MtmRegistryPlan.DisplayName(MtmRegistryProfile.Trial));
    }
}
