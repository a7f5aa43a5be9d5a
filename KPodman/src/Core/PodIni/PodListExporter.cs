using System.Globalization;
using System.IO;
using System.Text;
using KPodman.Core.Models;

namespace KPodman.Core.PodIni
{
    /// <summary>
    /// Writes the current mounted-.pod list as a plain newline-separated text export,
    /// one entry per line — the "Export" companion to <see cref="PodIniWriter"/>'s
    /// pod.ini-shaped output. Mirrors <see cref="PodIniWriter"/>'s UTF-8
    /// (<c>new UTF8Encoding(false, true)</c>) directory-creating write, just with a
    /// human-readable <c>#</c>-comment header instead of a fixed leading count line.
    /// </summary>
    public static class PodListExporter
    {
        public static void Export(string path, PodMountList list)
        {
            // An empty path is refused here, the same way PodIniWriter refuses one.
            if (string.IsNullOrEmpty(path)) throw new IOException("No export path selected.");
            PodIniText.WriteAllText(path, ToText(list));
        }

        public static string ToText(PodMountList list)
        {
            StringBuilder builder = new StringBuilder();
            // These lines start with #, and the count sits after a label, so the export cannot be
            // read back by PodIniReader as a pod.ini.
            builder.Append("# KPodman mounted POD list").Append(PodIniText.LineSeparator);
            builder.Append("# Count: ").Append(list.Count.ToString(CultureInfo.InvariantCulture)).Append(PodIniText.LineSeparator);
            foreach (string entry in list.Entries) builder.Append(entry).Append(PodIniText.LineSeparator);
            return builder.ToString();
        }
    }
}
