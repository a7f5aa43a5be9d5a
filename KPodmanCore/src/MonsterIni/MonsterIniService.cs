/*
 * Reads monster.ini into MonsterIniSettings and writes settings back by editing the existing text
 * instead of regenerating it. Read parses the [Fonts] and [Game] sections into case-insensitive
 * key maps and fills each setting from them, with a per-key fallback. Write loads the current
 * lines and passes them through UpdateSection for [Fonts], then for [Game]. Each pass rewrites
 * managed keys in place and adds any that are missing. It then saves with CRLF endings. Lines not
 * holding a managed key are kept unchanged.
 */
using System.Text;
using KPodman.Core.Compat;
using KPodman.Core.Models;

namespace KPodman.Core.MonsterIni;

/// <summary>
/// Reads, surgically rewrites, and writes <c>monster.ini</c>: only the managed
/// <c>[Fonts]</c>/<c>[Game]</c> keys are rewritten or added;
/// all other lines (comments, unrelated keys, calibration) survive exactly.
/// </summary>
public static class MonsterIniService
{
    private const string FontsSection = "Fonts";
    private const string GameSection = "Game";
    /// <summary>
    /// Strict UTF-8 without a BOM: invalid bytes throw on read instead of becoming replacement
    /// characters, so Write stops before saving altered text.
    /// </summary>
    private static readonly UTF8Encoding Utf8 = new(false, throwOnInvalidBytes: true);
    private const string LineSeparator = "\r\n";

    /// <summary>Reads MonsterIni settings; a missing file returns defaults.</summary>
    public static MonsterIniSettings Read(string monsterIni)
    {
        // A missing path or file is not an error; every field takes its default.
        if (string.IsNullOrEmpty(monsterIni) || !File.Exists(monsterIni))
        {
            return MonsterIniSettings.Defaults();
        }

        var lines = File.ReadAllLines(monsterIni, Utf8);
        var fonts = ReadSection(lines, FontsSection);
        var game = ReadSection(lines, GameSection);

        var configs = new List<FontSetting>();
        // One FontSetting per default font, in default order; suffixes found only in the file are
        // not read, and Label always comes from the default.
        foreach (var def in MonsterIniSettings.DefaultFonts())
        {
            var suffix = def.Suffix;
            configs.Add(new FontSetting(
                suffix,
                def.Label,
                Value(fonts, $"gOSFontUse_{suffix}", def.Enabled ? "1" : "0") == "1",
                Value(fonts, $"gOSFontName_{suffix}", def.FontName),
                Value(fonts, $"gOSFontSize_{suffix}", def.FontSize)));
        }

        // Flags compare against exact strings, so only "1" enables a boolean; latencyDisplay
        // defaults to "2" and reads false, and showHiddenTrack is true only for "666", matching
        // what GameValues writes back.
        return new MonsterIniSettings(
            Value(fonts, "gOSFontUseGlobal", "1") == "1",
            configs,
            Value(fonts, "gLocalizationFile", MonsterIniSettings.StockLocalizationFiles[0]),
            Value(game, "kookyHornFlag", "1") == "1",
            Value(game, "latencyDisplay", "2") == "1",
            Value(game, "showHiddenTrack", "0") == "666");
    }

    /// <summary>Updates and writes MonsterIni settings.</summary>
    public static void Write(string monsterIni, MonsterIniSettings settings)
    {
        // A missing file starts from no lines, so both sections get appended fresh.
        var original = File.Exists(monsterIni)
            ? File.ReadAllLines(monsterIni, Utf8).ToList()
            : new List<string>();

        // Fonts is updated first, so when both sections are absent [Fonts] is appended before
        // [Game].
        var lines = UpdateSection(original, FontsSection, FontValues(settings));
        lines = UpdateSection(lines, GameSection, GameValues(settings));

        var dir = Path.GetDirectoryName(monsterIni);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        var sb = new StringBuilder();
        foreach (var ln in lines)
        {
            // Every line, the last included, ends with CRLF whatever endings the file had.
            sb.Append(ln).Append(LineSeparator);
        }

        File.WriteAllText(monsterIni, sb.ToString(), Utf8);
    }

    private static OrderedMap FontValues(MonsterIniSettings settings)
    {
        // Insertion order groups keys by kind (global flag, all Use keys, all names, all sizes,
        // then gLocalizationFile), and missing keys are added to the file in this order.
        var fontsValues = new OrderedMap { ["gOSFontUseGlobal"] = settings.UseGlobalFonts ? "1" : "0" };
        foreach (var cfg in settings.Fonts)
        {
            fontsValues[$"gOSFontUse_{cfg.Suffix}"] = cfg.Enabled ? "1" : "0";
        }

        foreach (var cfg in settings.Fonts)
        {
            fontsValues[$"gOSFontName_{cfg.Suffix}"] = cfg.FontName;
        }

        foreach (var cfg in settings.Fonts)
        {
            fontsValues[$"gOSFontSize_{cfg.Suffix}"] = cfg.FontSize;
        }

        fontsValues["gLocalizationFile"] = settings.LocalizationFile;
        return fontsValues;
    }

    private static OrderedMap GameValues(MonsterIniSettings settings) =>
        new()
        {
            ["kookyHornFlag"] = settings.ExtraHorn ? "1" : "0",
            ["latencyDisplay"] = settings.NumericLatency ? "1" : "2",
            ["showHiddenTrack"] = settings.HiddenTrack ? "666" : "0",
        };

    private static Dictionary<string, string> ReadSection(IReadOnlyList<string> lines, string section)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var inSection = false;

        foreach (var line in lines)
        {
            var trimmed = line.Trim();
            if (IsSectionHeader(trimmed))
            {
                // Each header switches collection on or off, so a section appearing twice is read
                // from both places.
                inSection = string.Equals(SectionName(trimmed), section, StringComparison.OrdinalIgnoreCase);
                continue;
            }

            // Comment lines are skipped; a line without '=' or starting with '=' adds nothing, and
            // a repeated key keeps its last value.
            if (inSection && !trimmed.StartsWith(';') && !trimmed.StartsWith('#'))
            {
                var separatorIndex = trimmed.IndexOf('=');
                if (separatorIndex > 0)
                {
                    values[trimmed[..separatorIndex].Trim()] = trimmed[(separatorIndex + 1)..].Trim();
                }
            }
        }

        return values;
    }

    private static List<string> UpdateSection(List<string> original, string section, OrderedMap values)
    {
        var lines = original.ToList();
        var start = FindSectionStart(lines, section);

        if (start < 0)
        {
            // A blank separator is added only when the file has text on its last line, so a file
            // already ending in a blank line gets no second one.
            if (lines.Count > 0 && !string.IsNullOrWhiteSpace(lines[^1]))
            {
                lines.Add(string.Empty);
            }

            lines.Add($"[{section}]");
            foreach (var (key, value) in values.Entries)
            {
                lines.Add($"{key}={value}");
            }

            return lines;
        }

        var end = FindSectionEnd(lines, start + 1);
        var remaining = new OrderedMap(values);

        // Rewrite existing managed keys in place; leftovers are appended at the section end.
        for (var i = start + 1; i < end; i++)
        {
            var separatorIndex = lines[i].IndexOf('=');
            if (separatorIndex <= 0)
            {
                continue;
            }

            var key = lines[i][..separatorIndex].Trim();
            var foundKey = remaining.FindKey(key);
            if (foundKey != null)
            {
                // The line is rebuilt as key=value, dropping original spacing; removing the entry
                // leaves any later duplicate of the key untouched.
                lines[i] = $"{key}={remaining[foundKey]}";
                remaining.Remove(foundKey);
            }
        }

        // Leftover keys go just before the next header (or at file end), after any blank lines
        // closing the section.
        var insertAt = end;
        foreach (var (key, value) in remaining.Entries)
        {
            lines.Insert(insertAt++, $"{key}={value}");
        }

        return lines;
    }

    private static int FindSectionStart(IReadOnlyList<string> lines, string section)
    {
        for (var i = 0; i < lines.Count; i++)
        {
            var trimmed = lines[i].Trim();
            if (IsSectionHeader(trimmed) && string.Equals(SectionName(trimmed), section, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }

    private static int FindSectionEnd(IReadOnlyList<string> lines, int from)
    {
        for (var i = from; i < lines.Count; i++)
        {
            if (IsSectionHeader(lines[i].Trim()))
            {
                return i;
            }
        }

        return lines.Count;
    }

    /// <summary>
    /// "[]" counts as a header with an empty name.
    /// </summary>
    private static bool IsSectionHeader(string trimmed) =>
        trimmed.Length >= 2 && trimmed.StartsWith('[') && trimmed.EndsWith(']');

    private static string SectionName(string trimmed) => trimmed[1..^1];

    private static string Value(Dictionary<string, string> values, string key, string fallback) =>
        values.TryGetValue(key, out var value) ? value : fallback;
}
