using System.Drawing;
using System.Windows.Forms;

namespace KPodman.Windows.UI
{
    internal static class Dialogs
    {
        private const string Caption = "KPodman";

        /// <summary>
        /// Asks for one line of text; gives the text, or null when cancelled.
        /// </summary>
        internal static string Prompt(IWin32Window owner, string label, string initial)
        {
            // Disposing the form also disposes the controls added to it, which is why the text is
            // read inside this block.
            using (var form = new Form())
            {
                var text = new TextBox { Text = initial ?? string.Empty, Width = 320, Margin = new Padding(0, 4, 0, 8) };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, AutoSize = true };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true };
                // With right-to-left flow, Cancel, the first control added, sits at the far right
                // with OK to its left.
                var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill, Margin = new Padding(0), Controls = { cancel, ok } };
                var layout = new TableLayoutPanel { ColumnCount = 1, RowCount = 3, AutoSize = true, Dock = DockStyle.Fill };
                layout.Controls.Add(new Label { Text = label, AutoSize = true }, 0, 0);
                layout.Controls.Add(text, 0, 1);
                layout.Controls.Add(buttons, 0, 2);

                form.Text = Caption;
                form.Font = SystemFonts.MessageBoxFont;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                form.Padding = new Padding(10);
                // Enter presses OK and Escape presses Cancel. Closing with the title-bar button
                // also gives Cancel.
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.Controls.Add(layout);
                // OK with an empty box returns an empty string, not null, so callers check for
                // blank text.
                return form.ShowDialog(owner) == DialogResult.OK ? text.Text : null;
            }
        }

        internal static void Warn(IWin32Window owner, string text)
        {
            MessageBox.Show(owner, text, Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        internal static void Info(IWin32Window owner, string text)
        {
            MessageBox.Show(owner, text, Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// A Yes/No question; true for Yes.
        /// </summary>
        internal static bool Confirm(IWin32Window owner, string text, string caption)
        {
            return MessageBox.Show(owner, text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }
}
