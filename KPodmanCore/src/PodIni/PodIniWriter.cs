using System.Globalization;
using System.Text;
using KPodman.Core.Models;

namespace KPodman.Core.PodIni;

/// <summary>
/// Writer for <c>MotorCity/PODS/pod.ini</c>. Uses CRLF to stay compatible with the
/// game's ASCII loader.
/// </summary>
public static class PodIniWriter
{
    public static void Write(string path, PodMountList list)
    {
        if (string.IsNullOrEmpty(path))
        {
            throw new IOException("No pod.ini path selected.");
        }

        PodIniText.WriteAllText(path, ToPodIniText(list));
    }

    public static string ToPodIniText(PodMountList list)
    {
        var sb = new StringBuilder();
        // The first line is the entry count, then one entry per line; this is the layout
        // PodIniReader parses back.
        sb.Append(list.Count.ToString(CultureInfo.InvariantCulture)).Append(PodIniText.LineSeparator);
        foreach (var entry in list.Entries)
        {
            sb.Append(entry).Append(PodIniText.LineSeparator);
        }

        return sb.ToString();
    }
}

/// <summary>
/// Shared text plumbing for the pod.ini family: UTF-8 (no BOM) read/decode, and a
/// directory-creating write using CRLF to stay compatible with the game's ASCII loader.
/// </summary>
internal static class PodIniText
{
    /// <summary>
    /// No byte-order mark, so the file begins directly with the count digits; invalid UTF-8 on read
    /// throws instead of being replaced.
    /// </summary>
    internal static readonly UTF8Encoding Utf8 = new(false, throwOnInvalidBytes: true);
    internal const string LineSeparator = "\r\n";

    internal static void WriteAllText(string path, string contents)
    {
        var dir = Path.GetDirectoryName(path);
        // A bare file name has no directory part, so there is nothing to create.
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        File.WriteAllText(path, contents, Utf8);
    }
}
