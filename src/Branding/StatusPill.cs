/*
 * Draws a rounded glass-style pill with a coloured dot and a line of text, on top of whatever its
 * parent has already painted. Setting DotColor or Text invalidates the control, so the next paint
 * shows the new state.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace connect_kiosk.Branding
{
    /// <summary>A frosted pill with a coloured dot: the state of the link to the server.</summary>
    internal class StatusPill : Control
    {
        private Color _dotColor = Theme.Faint;

        public Color DotColor
        {
            get { return _dotColor; }
            set { _dotColor = value; Invalidate(); }
        }

        public StatusPill()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint |
                     ControlStyles.SupportsTransparentBackColor, true);
            // It is not selectable and is out of the tab order, so clicks and Tab never move focus
            // onto this indicator.
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
            BackColor = Color.Transparent;
            ForeColor = Theme.Muted;
            Font = Theme.Body(9f);
        }

        protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Theme.PaintInherited(e.Graphics, this);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // The corner radius is half the height, so the ends are full semicircles; for example,
            // a height of 29 gives a radius of 14.
            Theme.PaintGlassCard(g, new Rectangle(0, 0, Width - 1, Height - 1), (Height - 1) / 2, 10);

            // The halo is a 14-pixel circle at alpha 60. The 8-pixel solid dot is inset 3 pixels
            // on each side, so both circles share the centre (17, Height/2).
            using (var halo = new SolidBrush(Color.FromArgb(60, _dotColor)))
                g.FillEllipse(halo, 10, Height / 2 - 7, 14, 14);
            using (var dot = new SolidBrush(_dotColor))
                g.FillEllipse(dot, 13, Height / 2 - 4, 8, 8);

            // Text starts at x 32, just past the dot, and keeps a 10-pixel right margin;
            // EndEllipsis trims long messages.
            Theme.Draw(g, Text, Font, new Rectangle(32, 0, Width - 42, Height), ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }
}
