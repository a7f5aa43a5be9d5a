using System.Text;

namespace KPodman.Core.Compat;

/// <summary>
/// Text encodings of the POD archive formats.
/// </summary>
public static class PodText
{
    /// <summary>
    /// Latin-1 (code page 28591): every byte maps to one char, so char offsets match byte offsets.
    /// </summary>
    public static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
}
