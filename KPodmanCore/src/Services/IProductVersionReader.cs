namespace KPodman.Core.Services;

/// <summary>
/// Reads the ProductVersion resource of an executable; MonsterExeDetector.Detect's caller hands
/// one in.
/// </summary>
public interface IProductVersionReader
{
    /// <summary>
    /// The executable's product version text, or null when it has none.
    /// </summary>
    string? ReadProductVersion(string executablePath);
}
