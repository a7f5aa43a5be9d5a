/*
 * Draws a multi-select list of pod entries and shows each entry's mount path as a hover tooltip.
 * In each label, the text before the first " [" is drawn in bold. The rest, up to a closing ']',
 * is split on "; " into groups, and each group gets a color chosen by keyword. Items normally
 * arrive through SetItems as PodListItem; any other object is drawn from its ToString. The bold
 * font is built lazily, dropped whenever the font changes, and disposed with the tooltip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using KPodman.Core.Compat;
using KPodman.Core.Models;

namespace KPodman.Windows.UI
{
    internal sealed class PodListBox : ListBox
    {
        private const TextFormatFlags TextFlags = TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
        private static readonly Color SystemColor = Color.FromArgb(80, 150, 95);
        private static readonly Color TrackColor = Color.FromArgb(80, 170, 255);
        private static readonly Color TruckColor = Color.FromArgb(255, 120, 120);
        private static readonly Color ConflictColor = Color.FromArgb(220, 150, 45);
        private static readonly Color MissingColor = Color.FromArgb(210, 70, 70);
        private static readonly Color FallbackMetadataColor = Color.FromArgb(150, 150, 150);
        private Font _boldFont;
        private readonly ToolTip _toolTip = new ToolTip { ShowAlways = true };
        private int _toolTipIndex = -1;

        internal PodListBox()
        {
            SelectionMode = SelectionMode.MultiExtended;
            DrawMode = DrawMode.OwnerDrawFixed;
            IntegralHeight = false;
            HorizontalScrollbar = true;
            // Row height is the font height plus 2 pixels. OnFontChanged sets it again.
            ItemHeight = Font.Height + 2;
        }

        /// <summary>
        /// The bold font is built from the current Font on first use and cached until the font
        /// changes or the control is disposed.
        /// </summary>
        private Font BoldFont => _boldFont ?? (_boldFont = new Font(Font, FontStyle.Bold));

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // Disposing and clearing the cached bold font makes the next draw rebuild it from the
            // new font.
            _boldFont?.Dispose();
            _boldFont = null;
            ItemHeight = Font.Height + 2;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            // The background is drawn before this check, so an index of -1, or one past the items,
            // still clears the row.
            if (e.Index < 0 || e.Index >= Items.Count) return;
            var selected = e.State.HasFlag(DrawItemState.Selected);
            var baseColor = selected ? SystemColors.HighlightText : ForeColor;
            var display = Items[e.Index] is PodListItem item ? item.DisplayLabel : Items[e.Index]?.ToString() ?? string.Empty;
            var x = e.Bounds.Left + 2;
            var metadataStart = display.IndexOf(" [", StringComparison.Ordinal);
            // A label without " [" or without a trailing ']' is drawn wholly in bold.
            if (metadataStart < 0 || !display.EndsWith(']'))
            {
                DrawSegment(e, display, BoldFont, baseColor, ref x);
                e.DrawFocusRectangle();
                return;
            }

            var name = display.Substring(0, metadataStart);
            // For "Pod [System; track 2]" (length 21), metadataStart is 3 and name is "Pod".
            // Substring(5, 15) yields "System; track 2", which drops the final ']'.
            var metadata = display.Substring(metadataStart + 2, display.Length - 1 - (metadataStart + 2));
            DrawSegment(e, name, BoldFont, baseColor, ref x);
            DrawSegment(e, " [", Font, baseColor, ref x);
            var groups = metadata.Split(new[] { "; " }, StringSplitOptions.None);
            for (var index = 0; index < groups.Length; index++)
            {
                // On a selected row, every segment uses the highlight text color, so the metadata
                // colors never appear on the highlight background.
                if (index > 0) DrawSegment(e, "; ", Font, selected ? baseColor : FallbackMetadataColor, ref x);
                DrawSegment(e, groups[index], Font, selected ? baseColor : MetadataColor(groups[index]), ref x);
            }
            DrawSegment(e, "]", Font, baseColor, ref x);
            e.DrawFocusRectangle();
        }

        private void DrawSegment(DrawItemEventArgs e, string text, Font font, Color color, ref int x)
        {
            if (text.Length == 0) return;
            // Each segment is given the rest of the row's width, starting at the current x.
            var bounds = new Rectangle(x, e.Bounds.Top, e.Bounds.Right - x, e.Bounds.Height);
            TextRenderer.DrawText(e.Graphics, text, font, bounds, color, TextFlags);
            // Advancing x by the measured width places the next segment right after this one.
            // Drawing and measuring share the same flags, so the two stay aligned.
            x += TextRenderer.MeasureText(e.Graphics, text, font, new Size(int.MaxValue, e.Bounds.Height), TextFlags).Width;
        }

        private static Color MetadataColor(string group)
        {
            // "System" and "missing" must match exactly. "conflict", "track" and "truck" match as
            // prefixes. All comparisons ignore case, and any other group gets grey.
            if (group.Equals("System", StringComparison.OrdinalIgnoreCase)) return SystemColor;
            if (group.Equals("missing", StringComparison.OrdinalIgnoreCase)) return MissingColor;
            if (group.StartsWith("conflict", StringComparison.OrdinalIgnoreCase)) return ConflictColor;
            if (group.StartsWith("track", StringComparison.OrdinalIgnoreCase)) return TrackColor;
            return group.StartsWith("truck", StringComparison.OrdinalIgnoreCase) ? TruckColor : FallbackMetadataColor;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var index = IndexFromPoint(e.Location);
            // The tooltip is reset only when the hovered row changes. Off any item, IndexFromPoint
            // returns -1.
            if (index == _toolTipIndex) return;
            _toolTipIndex = index;
            // Setting empty text hides the tooltip over blank space or non-pod items.
            if (index >= 0 && index < Items.Count && Items[index] is PodListItem item) _toolTip.SetToolTip(this, item.MountPath);
            else _toolTip.SetToolTip(this, string.Empty);
        }

        internal void SetItems(IEnumerable<PodListItem> items)
        {
            // BeginUpdate suppresses repaints while the items are replaced. The finally block
            // makes sure EndUpdate runs even if enumerating items throws.
            BeginUpdate();
            try
            {
                Items.Clear();
                foreach (var item in items) Items.Add(item);
            }
            finally { EndUpdate(); }
        }

        /// <summary>
        /// Each read returns a new list, and it leaves out any selected object that is not a
        /// PodListItem.
        /// </summary>
        internal IReadOnlyList<PodListItem> SelectedPodItems => new List<PodListItem>(SelectedItems.OfType<PodListItem>());

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The fonts and the tooltip are released only on the disposing path.
                _boldFont?.Dispose();
                _toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
