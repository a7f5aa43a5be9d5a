/*
 * Writes a mounted POD list as text: two '#' lines with a title and the entry count, then one
 * entry per line, each ending in CRLF, via PodIniText.
 */
using System.Globalization;
using System.Text;
using KPodman.Core.Models;

namespace KPodman.Core.PodIni;

/// <summary>Human-readable POD list export (<c>.txt</c>) for sharing.</summary>
public static class PodListExporter
{
    public static void Export(string path, PodMountList list)
    {
        if (string.IsNullOrEmpty(path))
        {
            throw new IOException("No export path selected.");
        }

        PodIniText.WriteAllText(path, ToText(list));
    }

    public static string ToText(PodMountList list)
    {
        var sb = new StringBuilder();
        sb.Append("# KPodman mounted POD list").Append(PodIniText.LineSeparator);
        // The count uses invariant culture so digits never vary with locale.
        sb.Append("# Count: ").Append(list.Count.ToString(CultureInfo.InvariantCulture)).Append(PodIniText.LineSeparator);
        foreach (var entry in list.Entries)
        {
            sb.Append(entry).Append(PodIniText.LineSeparator);
        }

        return sb.ToString();
    }
}
