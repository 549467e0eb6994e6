/*
 * Paints a rounded navy tile sized to the control, with the embedded logo clipped inside it and a
 * thin outline, over whatever lies behind its transparent background.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace connect_kiosk.Branding
{
    /// <summary>The logo on its rounded navy tile.</summary>
    internal class LogoTile : Control
    {
        public LogoTile()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint |
                     ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
            BackColor = Color.Transparent;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Theme.PaintInherited(e.Graphics, this);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // One pixel less than the size keeps the outline inside the control; the corner radius
            // is a fifth of the width, so a 60-pixel tile gets radius 12.
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            using (GraphicsPath path = Theme.RoundedRect(r, Width / 5))
            {
                using (var fill = new SolidBrush(Theme.LogoNavy))
                    g.FillPath(fill, path);
                // When the logo can't be loaded the tile stays plain navy.
                if (Assets.Logo != null)
                {
                    g.SetClip(path);
                    g.DrawImage(Assets.Logo, r);
                    g.ResetClip();
                }
                using (var edge = new Pen(Theme.Line))
                    g.DrawPath(edge, path);
            }
        }
    }
}
