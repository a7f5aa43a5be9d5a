using System;
using KPodman.Core.Compat;

namespace KPodman.Core.Pods
{
    /// <summary>
    /// Extracts the human-readable track name embedded in a <c>.sit</c> event-setup file.
    /// The name is stored as a plain-text line following a <c>!Race Track Name</c> marker
    /// line, in the part of the file before the first <c>TRAXXV1</c>/<c>TRAXXV2</c> marker.
    /// When no such record is present, the filename without its extension is used instead.
    /// </summary>
    public static class SitTrackNameParser
    {
        private const string TrackNameMarker = "!Race Track Name";

        /// <summary>
        /// A friendlier display name for a track: the embedded <c>!Race Track Name</c>
        /// value when present, else the filename with its <c>.SIT</c>/<c>.SI2</c>
        /// extension removed.
        /// </summary>
        public static string DisplayName(byte[] sitBytes, string entryName)
        {
            // Everything from the first TRAXX marker on is skipped, so a marker-looking line
            // inside that tail never yields a name; null bytes make the tail 0 and fall through to
            // the filename.
            int tail = TraxxTailStart(sitBytes);
            // Latin-1 maps every byte to one char, so the char offsets match byte offsets and no
            // byte can fail to decode.
            string text = PodText.Latin1.GetString(sitBytes, 0, tail).Replace("\r\n", "\n").Replace('\r', '\n');
            string[] lines = text.Split('\n');
            // The loop stops one short of the end because the name is the line after the marker; a
            // marker on the last line is ignored.
            for (int i = 0; i < lines.Length - 1; i++)
            {
                if (lines[i].Trim() == TrackNameMarker)
                {
                    string value = lines[i + 1].Trim();
                    // A blank line after the marker does not end the search; a later marker may
                    // still supply the name.
                    if (value.Length > 0) return value;
                }
            }

            // Only .SI2 is special-cased; any other name has .SIT stripped if it ends with it,
            // else is returned whole.
            string extension = entryName.EndsWith(".SI2", StringComparison.OrdinalIgnoreCase) ? ".SI2" : ".SIT";
            return TitleWithoutExtension(entryName, extension);
        }

        private static readonly byte[] TraxxV1 = PodText.Latin1.GetBytes("TRAXXV1");
        private static readonly byte[] TraxxV2 = PodText.Latin1.GetBytes("TRAXXV2");

        /// <summary>
        /// Offset of the first <c>TRAXXV1</c> or <c>TRAXXV2</c> marker (whichever comes
        /// first), or <c>bytes.Length</c> if neither is present; <c>0</c> for null input.
        /// </summary>
        internal static int TraxxTailStart(byte[] bytes)
        {
            if (bytes == null) return 0;
            int v1 = IndexOf(bytes, TraxxV1);
            int v2 = IndexOf(bytes, TraxxV2);
            // A missing marker reports -1, so take the other; when both exist the earlier wins,
            // e.g. v1 = 40, v2 = 12 gives 12.
            int index = v1 < 0 ? v2 : v2 < 0 ? v1 : Math.Min(v1, v2);
            return index >= 0 ? index : bytes.Length;
        }

        private static int IndexOf(byte[] haystack, byte[] needle)
        {
            // The bound keeps i + j inside the haystack; a needle longer than the haystack returns
            // -1 without looping.
            for (int i = 0; i + needle.Length <= haystack.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }

        /// <summary>
        /// Pulls just the filename out of a virtual entry path (which may use either path
        /// separator) and strips the given extension when the filename ends with it.
        /// </summary>
        internal static string TitleWithoutExtension(string entryName, string extension)
        {
            string name = entryName ?? string.Empty;
            // Either separator may appear, so the later of the two marks where the filename
            // starts; -1 from both means no directory part.
            int sep = Math.Max(name.LastIndexOf('/'), name.LastIndexOf('\\'));
            string filename = sep >= 0 ? name.Substring(sep + 1) : name;
            // The match ignores case, so "bigfoot.trk" loses ".TRK" while keeping its own casing.
            if (!filename.EndsWith(extension, StringComparison.OrdinalIgnoreCase)) return filename;
            return filename.Substring(0, filename.Length - extension.Length);
        }
    }
}
