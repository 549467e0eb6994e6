/*
 * Paints a centred column with the logo tile, a headline, wrapped detail text and a coloured state
 * line over the themed backdrop, with the keyboard hints near the bottom. Setting Headline returns
 * the screen to its waiting state; ShowError then marks it as an error and records whether a retry
 * is coming, and OnPaint picks the state text and dot colour from those two flags.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace connect_kiosk.Branding
{
    /// <summary>
    /// The full-window screen shown while the dashboard opens, and with the problem when it
    /// can't.
    /// </summary>
    internal class KioskOverlay : Control
    {
        private string _headline = string.Empty;
        private string _detail = string.Empty;
        private bool _error;
        private bool _retrying;

        /// <summary>Setting it puts the screen back to its waiting state.</summary>
        public string Headline
        {
            get { return _headline; }
            set { _headline = value ?? string.Empty; _error = false; Invalidate(); }
        }

        public string Detail
        {
            get { return _detail; }
            set { _detail = value ?? string.Empty; Invalidate(); }
        }

        public KioskOverlay()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.Selectable, false);
            BackColor = Theme.Bg;
        }

        /// <summary>Shows a problem; retrying says whether Vantage will try again by itself.</summary>
        public void ShowError(string headline, string detail, bool retrying)
        {
            // Headline has to be assigned before _error is set, because the Headline setter clears
            // _error; in the other order the error would paint as the waiting state.
            Headline = headline;
            Detail = detail;
            _error = true;
            _retrying = retrying;
            Invalidate();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Theme.PaintBackdrop(e.Graphics, ClientRectangle);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // The column is at most 760 pixels wide and centred, starting 150 pixels above the
            // middle; on a 1920 by 1080 window it is 760 wide at left 580 and top 390, with
            // ribbon, headline, detail and state line at fixed offsets below the tile.
            int width = Math.Min(760, Width - 80);
            int left = (Width - width) / 2;
            int top = Height / 2 - 150;

            Rectangle tile = new Rectangle(left, top, 72, 72);
            using (GraphicsPath path = Theme.RoundedRect(tile, 15))
            {
                using (var fill = new SolidBrush(Theme.LogoNavy)) g.FillPath(fill, path);
                // Without a logo only the navy tile is drawn; with one, the image is clipped to
                // the rounded path so its corners match the tile.
                if (Assets.Logo != null)
                {
                    g.SetClip(path);
                    g.DrawImage(Assets.Logo, tile);
                    g.ResetClip();
                }
            }
            Theme.PaintRibbon(g, new Rectangle(left, top + 92, 110, 12));

            Theme.Draw(g, _headline, Theme.Display(24f, FontStyle.Bold), new Rectangle(left, top + 122, width, 48),
                Theme.Text, TextFormatFlags.EndEllipsis);
            Theme.Draw(g, _detail, Theme.Body(12f), new Rectangle(left, top + 176, width, 90), Theme.Muted,
                TextFormatFlags.WordBreak);

            // Three states: no error gives "Please wait…" with a Brand2 dot, an error with a retry
            // coming gives Warn, and an error without one gives Danger.
            string state = !_error ? "Please wait…" : _retrying ? "Vantage will try again by itself." : "Vantage won't retry this by itself.";
            using (var dot = new SolidBrush(!_error ? Theme.Brand2 : _retrying ? Theme.Warn : Theme.Danger))
                g.FillEllipse(dot, left, top + 283, 10, 10);
            Theme.Draw(g, state, Theme.Body(10f, FontStyle.Bold), new Point(left + 18, top + 278), Theme.Text, TextFormatFlags.Default);

            Theme.Draw(g, "Ctrl+Alt+X leaves the kiosk   ·   F5 reloads   ·   Esc shows the top bar", Theme.Body(9f),
                new Rectangle(0, Height - 60, Width, 24), Theme.Faint, TextFormatFlags.HorizontalCenter);
        }
    }
}
