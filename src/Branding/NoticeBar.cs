/*
 * Holds a kind and a line of text and paints them as a rounded tinted strip with a dot; Show sets
 * both and shows or hides the bar, and Clear hides it through NoticeKind.None.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace connect_kiosk.Branding
{
    internal enum NoticeKind
    {
        None,
        Info,
        Success,
        Error
    }

    /// <summary>One line of news for the person at the screen, coloured by its kind.</summary>
    internal class NoticeBar : Control
    {
        public NoticeKind Kind { get; private set; }

        public NoticeBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint |
                     ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
            BackColor = Color.Transparent;
            Font = Theme.Body(9.5f);
            Visible = false;
        }

        public void Show(NoticeKind kind, string text)
        {
            Kind = kind;
            Text = text ?? string.Empty;
            // Only None hides the bar; any other kind shows it, even with empty text.
            Visible = kind != NoticeKind.None;
            Invalidate();
        }

        public void Clear()
        {
            Show(NoticeKind.None, string.Empty);
        }

        private Color Accent
        {
            get
            {
                // Info and None both fall through to Brand2; only Success and Error have colours
                // of their own.
                switch (Kind)
                {
                    case NoticeKind.Success: return Theme.Ok;
                    case NoticeKind.Error: return Theme.Danger;
                    default: return Theme.Brand2;
                }
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Theme.PaintInherited(e.Graphics, this);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            // The accent fills the strip at alpha 34 and outlines it at alpha 110, with a solid
            // 8-pixel dot 14 pixels in.
            using (GraphicsPath path = Theme.RoundedRect(r, 10))
            using (var fill = new SolidBrush(Color.FromArgb(34, Accent)))
            using (var edge = new Pen(Color.FromArgb(110, Accent)))
            {
                g.FillPath(fill, path);
                g.DrawPath(edge, path);
            }

            using (var dot = new SolidBrush(Accent))
                g.FillEllipse(dot, 14, Height / 2 - 4, 8, 8);

            // The text starts right of the dot at x 32, wraps within Width - 44 and ends in an
            // ellipsis if it still doesn't fit.
            Theme.Draw(g, Text, Font, new Rectangle(32, 2, Width - 44, Height - 4), Theme.Text,
                TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis);
        }
    }
}
