using System;
using System.Windows.Forms;
using KPodman.Windows.UI;

namespace KPodman.Windows
{
    internal static class Program
    {
        /// <summary>
        /// The game folder is the folder KPodman is started in.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(Environment.CurrentDirectory));
        }
    }
}
