using System;
using System.Collections.Generic;
using KPodman.Core.Compat;

namespace KPodman.Core.Pods
{
    /// <summary>
    /// Extracts the display name of a truck's plain-text <c>.trk</c> definition. The name
    /// is the first non-blank line after a <c>truckName</c> or <c>MTM2 truckName</c> header
    /// line; files without such a header carry the name on their first line (after an
    /// optional leading <c>MTM2</c> line).
    /// </summary>
    public static class TrkTruckNameParser
    {
        private const string Mtm1Header = "truckName";
        private const string Mtm2Header = "MTM2 truckName";

        /// <summary>
        /// Display name: the value after a <c>truckName</c>/<c>MTM2 truckName</c> header
        /// line when present, else the first line (skipping a leading <c>MTM2</c> line),
        /// else the filename without its extension, same fallback as
        /// <see cref="SitTrackNameParser.DisplayName"/>.
        /// <paramref name="entryName"/> is the archive's virtual entry path, e.g.
        /// <c>vehicles/Bigfoot.trk</c>.
        /// </summary>
        public static string DisplayName(byte[] trkBytes, string entryName)
        {
            // Blank lines are already gone, so lines[i + 1] below is the next non-blank line, not
            // merely the next raw line.
            List<string> lines = NormalizedLines(trkBytes);
            if (lines.Count == 0) return SitTrackNameParser.TitleWithoutExtension(entryName, ".TRK");

            // Headers are compared after trimming; a header on the last line has no value and is
            // skipped.
            for (int i = 0; i < lines.Count - 1; i++)
            {
                if (!IsHeader(lines[i])) continue;
                string value = lines[i + 1].Trim();
                if (value.Length > 0) return value;
            }

            // Only the very first line is checked for an MTM2 prefix, and any line starting with
            // it (including "MTM2 truckName") is skipped.
            int firstNonBlank = lines[0].StartsWith("MTM2", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            // Guards a file whose only line was the skipped MTM2 line.
            if (firstNonBlank < lines.Count)
            {
                string candidate = lines[firstNonBlank].Trim();
                // Never hand back a header line as if it were a name.
                if (candidate.Length > 0 && !IsHeader(candidate)) return candidate;
            }

            return SitTrackNameParser.TitleWithoutExtension(entryName, ".TRK");
        }

        private static bool IsHeader(string line)
        {
            return string.Equals(line, Mtm1Header, StringComparison.OrdinalIgnoreCase)
                || string.Equals(line, Mtm2Header, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Strips any embedded NULs, normalizes line endings, trims each line and drops
        /// blank lines.
        /// </summary>
        private static List<string> NormalizedLines(byte[] trkBytes)
        {
            // NULs are removed before splitting so padded files don't produce lines that look
            // non-blank but hold only NULs.
            string text = PodText.Latin1.GetString(trkBytes).Replace("\0", string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');
            List<string> lines = new List<string>();
            foreach (string raw in text.Split('\n'))
            {
                string trimmed = raw.Trim();
                if (trimmed.Length > 0) lines.Add(trimmed);
            }
            return lines;
        }
    }
}
