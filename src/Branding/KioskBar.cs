/*
 * Draws a 56-pixel status band and raises its own RefreshClicked and ExitClicked events when its
 * two buttons are pressed. The owner pushes state in through SetPageTitle, SetConnected and
 * SetClock; each stores the value and repaints, the clock only when its minute text changes.
 * OnLayout pins the buttons to the right edge, and OnPaint places the status text and clock
 * relative to the Refresh button, so the painted layout follows wherever the buttons end up.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using connect_kiosk.Backend;

namespace connect_kiosk.Branding
{
    /// <summary>
    /// The band at the top of the kiosk, shown on hover or Esc: the site, the page on screen,
    /// whether the dashboard is connected, the clock, and Refresh and Exit.
    /// </summary>
    internal class KioskBar : Control, IBackdropPainter
    {
        private readonly string _site;
        private readonly PrinovioButton _refresh;
        private readonly PrinovioButton _exit;
        private string _pageTitle = string.Empty;
        private bool _connected;
        private string _clock = string.Empty;

        public event EventHandler RefreshClicked;
        public event EventHandler ExitClicked;

        public KioskBar(AuthResult session)
        {
            // Falls back to the user name when the site location is null, empty or only
            // whitespace, so a session with no site location still shows who is signed in.
            _site = string.IsNullOrWhiteSpace(session.SiteLocation) ? session.Username : session.SiteLocation;

            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.Selectable, false);
            BackColor = Theme.Bg;

            _refresh = new PrinovioButton { Text = "Refresh", Kind = PrinovioButtonKind.Subtle, Font = Theme.Display(9f, FontStyle.Bold), Size = new Size(100, 36) };
            _refresh.Click += (s, e) => RefreshClicked?.Invoke(this, EventArgs.Empty);
            _exit = new PrinovioButton { Text = "Exit", Kind = PrinovioButtonKind.Primary, Font = Theme.Display(9f, FontStyle.Bold), Size = new Size(90, 36) };
            _exit.Click += (s, e) => ExitClicked?.Invoke(this, EventArgs.Empty);
            Controls.Add(_refresh);
            Controls.Add(_exit);

            // Sized once the buttons exist, since a resize lays them out.
            Height = 56;
        }

        public void SetPageTitle(string text)
        {
            _pageTitle = text ?? string.Empty;
            Invalidate();
        }

        public void SetConnected(bool connected)
        {
            _connected = connected;
            Invalidate();
        }

        public void SetClock(DateTime now)
        {
            // Called several times a second; only a new minute needs a repaint.
            string clock = now.ToString("HH:mm");
            // Comparing the formatted text ignores seconds: 14:07:05 and 14:07:59 both give
            // "14:07" and return here without a repaint.
            if (clock == _clock) return;
            _clock = clock;
            Invalidate();
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            // Exit sits 16 pixels in from the right edge, centred vertically; Refresh sits 10
            // pixels to its left on the same top. On a 1920-pixel bar Exit's left is 1920 - 16 -
            // 90 = 1814 with top (56 - 36) / 2 = 10, and Refresh's left is 1814 - 10 - 100 = 1704.
            _exit.Location = new Point(Width - 16 - _exit.Width, (Height - _exit.Height) / 2);
            _refresh.Location = new Point(_exit.Left - 10 - _refresh.Width, _exit.Top);
        }

        public void PaintBackdropAt(Graphics g)
        {
            Rectangle r = new Rectangle(0, 0, Width, Height);
            using (var band = new LinearGradientBrush(r, Theme.Mix(Theme.Bg, Theme.LogoNavy, 0.8), Theme.Bg, LinearGradientMode.Horizontal))
                g.FillRectangle(band, r);
            using (var rule = new Pen(Theme.Line))
                g.DrawLine(rule, 0, Height - 1, Width, Height - 1);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            PaintBackdropAt(e.Graphics);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Theme.PaintRibbon(g, new Rectangle(18, Height / 2 - 7, 44, 14));
            Size site = TextRenderer.MeasureText(g, _site, Theme.Display(11f, FontStyle.Bold));
            Theme.Draw(g, _site, Theme.Display(11f, FontStyle.Bold), new Rectangle(74, 0, Math.Min(site.Width + 4, 360), Height),
                Theme.Text, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);

            // The page title begins 14 pixels after the site box, whose width is the measured name
            // plus 4 but at most 360, and stops 10 pixels before the status dot, which is 290 left
            // of Refresh. With Refresh at 1704 and a 200-pixel name, x is 74 + 204 + 14 = 292,
            // statusX is 1414 and the title gets 1414 - 292 - 10 = 1112 pixels; Math.Max keeps the
            // width from going negative on a narrow bar.
            int x = 74 + Math.Min(site.Width + 4, 360) + 14;
            int statusX = _refresh.Left - 290;
            Theme.Draw(g, _pageTitle, Theme.Body(10f), new Rectangle(x, 0, Math.Max(0, statusX - x - 10), Height),
                Theme.Muted, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);

            using (var dot = new SolidBrush(_connected ? Theme.Ok : Theme.Warn))
                g.FillEllipse(dot, statusX, Height / 2 - 4, 8, 8);
            Theme.Draw(g, _connected ? "Dashboard connected" : "Dashboard not connected", Theme.Body(9f),
                new Rectangle(statusX + 14, 0, 180, Height), Theme.Muted, TextFormatFlags.VerticalCenter);
            // The clock is right-aligned in a 72-pixel box that ends 14 pixels before Refresh, so
            // it stays beside the buttons whatever the bar's width.
            Theme.Draw(g, _clock, Theme.Display(13f, FontStyle.Bold), new Rectangle(_refresh.Left - 86, 0, 72, Height),
                Theme.Text, TextFormatFlags.VerticalCenter | TextFormatFlags.Right);
        }
    }
}
