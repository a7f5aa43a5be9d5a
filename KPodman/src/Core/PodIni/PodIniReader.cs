/*
 * Loads a pod list whose first line holds an entry count and whose following lines hold one entry
 * each.
 */
using System;
using System.Globalization;
using System.IO;
using KPodman.Core.Models;

namespace KPodman.Core.PodIni
{
    public static class PodIniReader
    {
        public static PodMountList Read(string path, int podLimit)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return PodMountList.Empty();
            string[] lines = File.ReadAllLines(path, PodIniText.Utf8);
            if (lines.Length == 0) return PodMountList.Empty();

            int count = Math.Min(Math.Min(ParseCount(lines[0]), podLimit), Math.Max(0, lines.Length - 1));
            PodMountList list = PodMountList.Empty();
            for (int i = 0; i < count; i++)
            {
                string entry = lines[i + 1].Trim();
                // A blank line still uses up one counted slot.
                if (entry.Length > 0) list.Add(entry, podLimit);
            }
            return list;
        }

        private static int ParseCount(string line)
        {
            // A non-numeric or negative count becomes 0, which gives an empty list.
            if (!int.TryParse(line.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int count)) return 0;
            return Math.Max(0, count);
        }
    }
}
