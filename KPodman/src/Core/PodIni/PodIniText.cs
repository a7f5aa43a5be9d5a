/*
 * Holds the encoding, line separator and directory-creating write shared by the pod list reader
 * and writers.
 */
using System.Text;

namespace KPodman.Core.PodIni
{
    internal static class PodIniText
    {
        internal const string LineSeparator = "\r\n";

        /// <summary>
        /// Invalid bytes throw when decoding instead of being replaced.
        /// </summary>
        internal static readonly UTF8Encoding Utf8 = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

        internal static void WriteAllText(string path, string contents)
        {
            string directory = System.IO.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory)) System.IO.Directory.CreateDirectory(directory);
            System.IO.File.WriteAllText(path, contents, Utf8);
        }
    }
}
