/*
 * Writes the format PodIniReader parses: a count line in invariant culture, then one entry per
 * line, each ending with CRLF.
 */
using System.Globalization;
using System.IO;
using System.Text;
using KPodman.Core.Models;

namespace KPodman.Core.PodIni
{
    public static class PodIniWriter
    {
        public static void Write(string path, PodMountList list)
        {
            // An empty path throws before anything is written.
            if (string.IsNullOrEmpty(path)) throw new IOException("No pod.ini path selected.");
            PodIniText.WriteAllText(path, ToPodIniText(list));
        }

        public static string ToPodIniText(PodMountList list)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(list.Count.ToString(CultureInfo.InvariantCulture)).Append(PodIniText.LineSeparator);
            foreach (string entry in list.Entries) builder.Append(entry).Append(PodIniText.LineSeparator);
            return builder.ToString();
        }
    }
}
