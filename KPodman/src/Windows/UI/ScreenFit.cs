using System;
using System.Drawing;
using System.Windows.Forms;

namespace KPodman.Windows.UI
{
    internal static class ScreenFit
    {
        /// <summary>
        /// The given size, no larger than the primary screen's working area.
        /// </summary>
        internal static Size Cap(int width, int height)
        {
            var area = Screen.PrimaryScreen.WorkingArea;
            return new Size(Math.Min(width, area.Width), Math.Min(height, area.Height));
        }
    }
}
