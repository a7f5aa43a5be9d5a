/*
 * Converts between a MonsterIniSettings object and the Fonts and Game sections of an INI file.
 * Read turns each section into a case-insensitive dictionary and falls back to defaults key by
 * key. Write loads the existing lines, rewrites matching keys in place through UpdateSection, adds
 * missing keys or sections, and keeps all other lines. FontValues and GameValues turn each flag
 * back into the exact string Read accepts, so a saved setting reads back unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using KPodman.Core.Compat;
using KPodman.Core.Models;

namespace KPodman.Core.MonsterIni
{
    public static class MonsterIniService
    {
        private const string FontsSection = "Fonts";
        private const string GameSection = "Game";
        /// <summary>
        /// Every saved line, the last one included, ends with CRLF, whatever line endings the file
        /// had before.
        /// </summary>
        private const string LineSeparator = "\r\n";
        /// <summary>
        /// No byte-order mark is written, and reading invalid UTF-8 throws instead of substituting
        /// characters.
        /// </summary>
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false, true);

        public static MonsterIniSettings Read(string monsterIni)
        {
            // A missing path or file yields defaults rather than an error.
            if (string.IsNullOrEmpty(monsterIni) || !File.Exists(monsterIni)) return MonsterIniSettings.Defaults();
            string[] lines = File.ReadAllLines(monsterIni, Utf8);
            Dictionary<string, string> fonts = ReadSection(lines, FontsSection);
            Dictionary<string, string> game = ReadSection(lines, GameSection);
            List<FontSetting> fontSettings = new List<FontSetting>();
            // Fonts are built from the default list, so only the suffixes it names are read; any
            // other gOSFont keys are ignored, and each missing key keeps the default's value.
            foreach (FontSetting defaultFont in MonsterIniSettings.DefaultFonts())
            {
                string suffix = defaultFont.Suffix;
                fontSettings.Add(new FontSetting(
                    suffix,
                    defaultFont.Label,
                    Value(fonts, "gOSFontUse_" + suffix, defaultFont.Enabled ? "1" : "0") == "1",
                    Value(fonts, "gOSFontName_" + suffix, defaultFont.FontName),
                    Value(fonts, "gOSFontSize_" + suffix, defaultFont.FontSize)));
            }

            // A flag is true only for one exact string: latencyDisplay "1" means numeric, while
            // its default "2" does not; showHiddenTrack must be "666"; any other text reads as
            // false.
            return new MonsterIniSettings(
                Value(fonts, "gOSFontUseGlobal", "1") == "1",
                fontSettings,
                Value(fonts, "gLocalizationFile", MonsterIniSettings.StockLocalizationFiles[0]),
                Value(game, "kookyHornFlag", "1") == "1",
                Value(game, "latencyDisplay", "2") == "1",
                Value(game, "showHiddenTrack", "0") == "666");
        }

        public static void Write(string monsterIni, MonsterIniSettings settings)
        {
            // Loading the existing lines lets comments, keys and sections this class does not
            // manage survive the rewrite.
            List<string> updated = File.Exists(monsterIni) ? File.ReadAllLines(monsterIni, Utf8).ToList() : new List<string>();
            // Fonts is handled before Game, so when both are absent they are appended in that
            // order.
            updated = UpdateSection(updated, FontsSection, FontValues(settings));
            updated = UpdateSection(updated, GameSection, GameValues(settings));
            string directory = Path.GetDirectoryName(monsterIni);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            StringBuilder builder = new StringBuilder();
            foreach (string line in updated) builder.Append(line).Append(LineSeparator);
            File.WriteAllText(monsterIni, builder.ToString(), Utf8);
        }

        /// <summary>
        /// This order decides where newly added keys land: the global flag, then every Use key,
        /// every Name key, every Size key, and finally the localization file.
        /// </summary>
        private static OrderedMap FontValues(MonsterIniSettings settings)
        {
            OrderedMap values = new OrderedMap { ["gOSFontUseGlobal"] = settings.UseGlobalFonts ? "1" : "0" };
            foreach (FontSetting font in settings.Fonts) values["gOSFontUse_" + font.Suffix] = font.Enabled ? "1" : "0";
            foreach (FontSetting font in settings.Fonts) values["gOSFontName_" + font.Suffix] = font.FontName;
            foreach (FontSetting font in settings.Fonts) values["gOSFontSize_" + font.Suffix] = font.FontSize;
            values["gLocalizationFile"] = settings.LocalizationFile;
            return values;
        }

        private static OrderedMap GameValues(MonsterIniSettings settings)
        {
            return new OrderedMap
            {
                ["kookyHornFlag"] = settings.ExtraHorn ? "1" : "0",
                ["latencyDisplay"] = settings.NumericLatency ? "1" : "2",
                ["showHiddenTrack"] = settings.HiddenTrack ? "666" : "0"
            };
        }

        /// <summary>
        /// If the section header appears more than once, its blocks are merged, and a later
        /// duplicate key overwrites an earlier one.
        /// </summary>
        private static Dictionary<string, string> ReadSection(IReadOnlyList<string> lines, string section)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool inSection = false;
            foreach (string rawLine in lines)
            {
                string trimmed = rawLine.Trim();
                if (IsSectionHeader(trimmed)) { inSection = string.Equals(SectionName(trimmed), section, StringComparison.OrdinalIgnoreCase); continue; }
                if (!inSection || trimmed.StartsWith(';') || trimmed.StartsWith('#')) continue;
                int equals = trimmed.IndexOf('=');
                if (equals <= 0) continue;
                values[trimmed.Substring(0, equals).Trim()] = trimmed.Substring(equals + 1).Trim();
            }
            return values;
        }

        private static List<string> UpdateSection(List<string> original, string section, OrderedMap values)
        {
            List<string> lines = original.ToList();
            int start = FindSectionStart(lines, section);
            if (start < 0)
            {
                // A blank line separates an appended section from the preceding content unless the
                // file already ends with one.
                if (lines.Count > 0 && !string.IsNullOrWhiteSpace(lines[lines.Count - 1])) lines.Add(string.Empty);
                lines.Add("[" + section + "]");
                foreach ((string key, string value) in values.Entries) lines.Add(key + "=" + value);
                return lines;
            }

            // The section runs to the next header or the end of the file; only the first header
            // with this name is updated.
            int end = FindSectionEnd(lines, start + 1);
            OrderedMap remaining = new OrderedMap(values);
            for (int i = start + 1; i < end; i++)
            {
                int equals = lines[i].IndexOf('=');
                if (equals <= 0) continue;
                string key = lines[i].Substring(0, equals).Trim();
                string matchedKey = remaining.FindKey(key);
                if (matchedKey == null) continue;
                // The key keeps its spelling from the file and only the value is replaced;
                // removing the key means it rewrites at most one line.
                lines[i] = key + "=" + remaining[matchedKey];
                remaining.Remove(matchedKey);
            }
            // Keys not found are inserted just before the next header, after any trailing blank
            // lines in the section.
            int insertAt = end;
            foreach ((string key, string value) in remaining.Entries) lines.Insert(insertAt++, key + "=" + value);
            return lines;
        }

        private static int FindSectionStart(IReadOnlyList<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string trimmed = lines[i].Trim();
                if (IsSectionHeader(trimmed) && string.Equals(SectionName(trimmed), section, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }

        private static int FindSectionEnd(IReadOnlyList<string> lines, int from)
        {
            for (int i = from; i < lines.Count; i++) if (IsSectionHeader(lines[i].Trim())) return i;
            return lines.Count;
        }

        /// <summary>
        /// "[]" counts as a header with an empty name, and SectionName does not trim inside the
        /// brackets, so "[ Fonts ]" never matches Fonts.
        /// </summary>
        private static bool IsSectionHeader(string trimmed) { return trimmed.Length >= 2 && trimmed.StartsWith('[') && trimmed.EndsWith(']'); }
        private static string SectionName(string trimmed) { return trimmed.Substring(1, trimmed.Length - 2); }
        /// <summary>
        /// A key that is present with an empty value returns empty rather than the fallback.
        /// </summary>
        private static string Value(Dictionary<string, string> values, string key, string fallback) { return values.TryGetValue(key, out string value) ? value : fallback; }
    }
}
