/*
 * Splits its width into equal segments, one per option, paints the picked one with the brand
 * gradient and the hovered one with a faint fill, and selects a segment on click. Setting
 * SelectedIndex only stores and repaints; no change event is raised and the index is not checked
 * against Options.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace connect_kiosk.Branding
{
    /// <summary>A row of options of which exactly one is picked, with a click.</summary>
    internal class PrinovioSegment : Control
    {
        private string[] _options = new string[0];
        private int _selectedIndex;
        private int _hover = -1;

        public string[] Options
        {
            get { return _options; }
            // A null list becomes empty, so layout and painting always have an array to loop over.
            set { _options = value ?? new string[0]; Invalidate(); }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; Invalidate(); }
        }

        public PrinovioSegment()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint |
                     ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            Font = Theme.Display(9f, FontStyle.Bold);
            Cursor = Cursors.Hand;
            Height = 42;
        }

        private Rectangle SegmentRect(int index)
        {
            // Segments share the width less a 4-pixel inset on each side, and Math.Max avoids
            // dividing by zero when there are no options. At width 300 with three options each is
            // 97 wide, at x 4, 101 and 198, and integer division leaves any remainder unused on
            // the right.
            int width = (Width - 8) / Math.Max(1, _options.Length);
            return new Rectangle(4 + index * width, 4, width, Height - 9);
        }

        private int SegmentAt(Point p)
        {
            for (int i = 0; i < _options.Length; i++)
                if (SegmentRect(i).Contains(p)) return i;
            // -1 means the point is on the inset or past the last segment.
            return -1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            int hover = SegmentAt(e.Location);
            // Repaints only when the hovered segment changes, not on every mouse move.
            if (hover != _hover) { _hover = hover; Invalidate(); }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e) { _hover = -1; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            int picked = SegmentAt(e.Location);
            // Clicks on the inset or the leftover space pick nothing.
            if (picked >= 0) SelectedIndex = picked;
            base.OnMouseClick(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Theme.PaintInherited(e.Graphics, this);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Theme.PaintGlassCard(g, new Rectangle(0, 0, Width - 1, Height - 1), 12, 8);
            for (int i = 0; i < _options.Length; i++)
            {
                Rectangle r = SegmentRect(i);
                // The selected segment is tested before hover, so hovering over it keeps the
                // gradient.
                if (i == _selectedIndex)
                {
                    using (GraphicsPath path = Theme.RoundedRect(r, 9))
                    using (var fill = new LinearGradientBrush(r, Theme.Brand, Theme.Brand2, LinearGradientMode.Horizontal))
                        g.FillPath(fill, path);
                }
                else if (i == _hover)
                {
                    using (GraphicsPath path = Theme.RoundedRect(r, 9))
                    using (var fill = new SolidBrush(Color.FromArgb(16, 255, 255, 255)))
                        g.FillPath(fill, path);
                }
                Theme.Draw(g, _options[i], Font, r, i == _selectedIndex ? Theme.Text : Theme.Muted,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }
    }
}
