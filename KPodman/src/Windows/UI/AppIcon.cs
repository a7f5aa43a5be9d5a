using System.Drawing;

namespace KPodman.Windows.UI
{
    /// <summary>
    /// The window icon. No icon art ships with KPodman, so the system's application icon stands in
    /// as a placeholder.
    /// </summary>
    internal static class AppIcon
    {
        internal static Icon Shared => SystemIcons.Application;
    }
}
