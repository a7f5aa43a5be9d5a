/*
 * Extracts a truck display name from TRK bytes. The bytes are turned into trimmed, non-empty
 * lines, and the first non-empty line after a truckName or MTM2 truckName marker is used. Failing
 * that, the first line is used, skipping a leading MTM2 banner. Otherwise the name comes from the
 * entry name with .TRK removed.
 */
using System.Text;

namespace KPodman.Core.Pods;

public static class TrkTruckNameParser
{
    private const string Mtm1Header = "truckName";
    private const string Mtm2Header = "MTM2 truckName";

    /// <summary>
    /// Picks the non-header line that follows the
    /// <c>truckName</c> / <c>MTM2 truckName</c> marker, with optional MTM2 banner line 1.
    /// </summary>
    public static string DisplayName(byte[] trkBytes, string entryName)
    {
        var lines = NormalizedLines(trkBytes);
        if (lines.Count == 0)
        {
            return SitTrackNameParser.TitleWithoutExtension(entryName, ".TRK");
        }

        // Stops one short of the end so lines[i + 1] always exists.
        for (var i = 0; i < lines.Count - 1; i++)
        {
            if (IsHeader(lines[i]))
            {
                var v = lines[i + 1].Trim();
                if (v.Length > 0)
                {
                    return v;
                }
            }
        }

        // E.g. lines ["MTM2 v1", "Big Rig"] with no marker yield offset 1 and "Big Rig".
        var offset = lines[0].StartsWith("MTM2", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
        if (offset < lines.Count)
        {
            var guess = lines[offset].Trim();
            // A lone marker as the guess is rejected, falling through to the entry name.
            if (guess.Length > 0 && !IsHeader(guess))
            {
                return guess;
            }
        }

        return SitTrackNameParser.TitleWithoutExtension(entryName, ".TRK");
    }

    private static bool IsHeader(string line) =>
        string.Equals(line, Mtm1Header, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(line, Mtm2Header, StringComparison.OrdinalIgnoreCase);

    private static List<string> NormalizedLines(byte[] trkBytes)
    {
        // NUL bytes are removed and CRLF or lone CR become LF before splitting, so every line
        // ending style splits the same way.
        var text = Compat.PodText.Latin1.GetString(trkBytes)
            .Replace("\0", string.Empty)
            .Replace("\r\n", "\n")
            .Replace('\r', '\n');
        var result = new List<string>();
        foreach (var raw in text.Split('\n'))
        {
            var trimmed = raw.Trim();
            if (trimmed.Length > 0)
            {
                result.Add(trimmed);
            }
        }

        return result;
    }
}
