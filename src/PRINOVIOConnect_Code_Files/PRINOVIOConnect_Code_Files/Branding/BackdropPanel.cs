using System.Drawing;
using System.Windows.Forms;

namespace connect_kiosk.Branding
{
    /// <summary>A panel that paints the shared PRINOVIO backdrop behind its controls.</summary>
    internal class BackdropPanel : Panel, IBackdropPainter
    {
        public BackdropPanel()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint |
                     ControlStyles.SupportsTransparentBackColor, true);
        }

        public void PaintBackdropAt(Graphics g) { Theme.PaintBackdrop(g, ClientRectangle); }

        protected override void OnPaint(PaintEventArgs e)
        {
            PaintBackdropAt(e.Graphics);
            base.OnPaint(e);
        }
    }

    /// <summary>
    /// Frosted card for custom-painted controls. Borrows the backdrop from the
    /// parent it sits on, then paints a tinted glass card over it.
    /// </summary>
    internal class GlassPanel : Panel
    {
        public int CornerRadius { get; set; } = 20;
        public int Tint { get; set; } = 16;

        public GlassPanel()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint |
                     ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Borrow a plate with the same window-fraction proportions so the
            // control and the card behind it show one seamless, identical wash.
            Theme.PaintBackdrop(g, new Rectangle(-Left, -Top,
                Parent == null ? Width : Parent.ClientSize.Width,
                Parent == null ? Height : Parent.ClientSize.Height));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            Theme.PaintGlassCard(e.Graphics, r, CornerRadius, Tint);
        }
    }
}
