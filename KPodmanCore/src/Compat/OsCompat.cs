using System.Runtime.InteropServices;

namespace KPodman.Core.Compat;

/// <summary>
/// Operating system checks that .NET Framework and netstandard2.0 lack.
/// </summary>
public static class OsCompat
{
    public static bool IsWindows() => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

    public static bool IsMacOS() => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
}
