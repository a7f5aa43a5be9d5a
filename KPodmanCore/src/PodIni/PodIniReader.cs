/*
 * Loads pod.ini, whose first line is an entry count and each later line a POD entry, into a
 * PodMountList capped at podLimit.
 */
using System.Globalization;
using KPodman.Core.Models;

namespace KPodman.Core.PodIni;

public static class PodIniReader
{
    /// <summary>Load pod.ini from disk; missing file returns an empty list.</summary>
    public static PodMountList Read(string path, int podLimit)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return PodMountList.Empty();
        }

        var lines = File.ReadAllLines(path, PodIniText.Utf8);
        if (lines.Length == 0)
        {
            return PodMountList.Empty();
        }

        var count = ParseCount(lines[0]);
        // Reads at most the declared count, podLimit and available lines; e.g. count 5, limit 3,
        // 10 lines gives 3; blank lines still use a slot.
        var upperBound = Math.Min(Math.Min(count, podLimit), Math.Max(0, lines.Length - 1));
        var list = PodMountList.Empty();
        for (var i = 0; i < upperBound; i++)
        {
            var entry = lines[i + 1].Trim();
            if (entry.Length > 0)
            {
                list.Add(entry, podLimit);
            }
        }

        return list;
    }

    private static int ParseCount(string line) =>
        int.TryParse(line.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value)
            ? Math.Max(0, value)
            : 0;
}
