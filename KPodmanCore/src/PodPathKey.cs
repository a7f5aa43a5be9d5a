namespace KPodman.Core;

/// <summary>
/// Single source of truth for path normalization.
/// Rules:
///   - Trim whitespace
///   - Forward slashes (PAC format is forward-slash)
///   - Case-insensitive (Win95 was case-insensitive)
/// </summary>
public static class PodPathKey
{
    /// <summary>Canonical dictionary key. Use this for ALL path-keyed dictionaries and comparisons.</summary>
    public static string Normalize(string path)
    {
        // Null and "" give the same key.
        if (path is null) return string.Empty;
        // " Data\Tracks\A.TRK " becomes "data/tracks/a.trk". Only this method trims and
        // lowercases.
        return path.Trim().Replace('\\', '/').ToLowerInvariant();
    }

    /// <summary>Forward-slash variant for PAC entry path emission.</summary>
    public static string ToForwardSlashes(string path)
    {
        if (path is null) return string.Empty;
        return path.Replace('\\', '/');
    }

    /// <summary>Backslash variant for user-facing display and registry values.</summary>
    public static string ToBackslashes(string path)
    {
        if (path is null) return string.Empty;
        // Keeps the whitespace and case of the input.
        return path.Replace('/', '\\');
    }
}
