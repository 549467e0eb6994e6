/*
 * Builds a fixed-size borderless help dialog whose body is a column of heading-and-text sections
 * stacked on a backdrop panel, with a Close button below. Each AddSection call places its labels
 * at the y it receives and returns the y for the next section, so the order of calls in the
 * constructor is the order on screen. The title, version line and ribbon are painted by the
 * backdrop's Paint handler, not added as controls. Esc or the Close button closes the form, and
 * the button takes focus once the form is shown.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using connect_kiosk.Backend;
using connect_kiosk.Branding;

namespace connect_kiosk.Forms
{
    /// <summary>
    /// How to sign in, the kiosk's shortcuts, the connection as it stands and where the log
    /// is. Styled and closed like the unlock dialog.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    internal class HelpForm : Form
    {
        private readonly BackdropPanel _backdrop = new BackdropPanel { Dock = DockStyle.Fill };
        private readonly PrinovioButton _close;

        public HelpForm(LinkStatus link)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(580, 600);
            BackColor = Theme.Bg;
            ShowInTaskbar = false;
            KeyPreview = true;
            DoubleBuffered = true;
            Text = "PRINOVIO Connect Vantage – Help";

            Controls.Add(_backdrop);
            // The header is painted on the backdrop surface, so the logo tile and labels added
            // later draw over it.
            _backdrop.Paint += PaintHeader;
            _backdrop.Controls.Add(new LogoTile { Bounds = new Rectangle(36, 34, 56, 56) });

            // Sections start below the header ribbon, which PaintHeader draws at y 108 with a
            // height of 10.
            int y = 134;
            y = AddSection(y, "Signing in",
                "Enter the username and password PRINOVIO issued for your site, then press Sign in. " +
                "Tick \u201cRemember me\u201d and this screen opens the dashboard by itself after a restart; " +
                "hold Shift while Vantage starts to skip that once.");
            y = AddSection(y, "In the kiosk",
                "Ctrl+Alt+X  \u2013  leave the kiosk (asks for the password when locked)\r\n" +
                "F5 or Ctrl+R  \u2013  reload the page\r\n" +
                "Esc  \u2013  show the top bar with Refresh and Exit");
            y = AddSection(y, "Connection", Describe(link));
            // The returned y is discarded here; the Close button uses fixed bounds instead of
            // following the section flow.
            AddSection(y, "Log file", "Support may ask for this file:\r\n" + Log.Path);

            _close = new PrinovioButton
            {
                Text = "Close",
                Kind = PrinovioButtonKind.Primary,
                Font = Theme.Display(10f, FontStyle.Bold),
                Bounds = new Rectangle(404, 536, 140, 44)
            };
            _close.Click += (s, e) => Close();
            _backdrop.Controls.Add(_close);
        }

        /// <summary>
        /// A null link means no check has run yet. Online shows the latency only when it is
        /// positive, so 42 gives "(42 ms)." and 0 gives just "."; every other state shows the
        /// link's own message.
        /// </summary>
        private static string Describe(LinkStatus link)
        {
            if (link == null)
                return "Not checked yet.";
            if (link.State == ServerLinkState.Online)
                return "Connected to PRINOVIO Connect" + (link.LatencyMs > 0 ? " (" + link.LatencyMs + " ms)." : ".");
            return link.Message;
        }

        private int AddSection(int y, string heading, string text)
        {
            // The heading is upper-cased. UseMnemonic is false so an ampersand in it shows
            // literally and does not become an access key.
            var title = new Label
            {
                Text = heading.ToUpperInvariant(),
                Font = Theme.Display(8.5f, FontStyle.Bold),
                ForeColor = Theme.Brand2,
                BackColor = Color.Transparent,
                UseMnemonic = false,
                AutoSize = true,
                Location = new Point(36, y)
            };
            _backdrop.Controls.Add(title);

            // Measured rather than auto-sized: Mono doesn't grow an auto-sized label to wrap.
            Font font = Theme.Body(9.5f);
            // The measuring width of 508 matches the body label's width, so the wrapped height
            // fits. A height of 0 leaves the height unconstrained.
            Size size = TextRenderer.MeasureText(text, font, new Size(508, 0), TextFormatFlags.WordBreak);
            var body = new Label
            {
                Text = text,
                Font = font,
                ForeColor = Theme.Muted,
                BackColor = Color.Transparent,
                UseMnemonic = false,
                Bounds = new Rectangle(36, y + title.PreferredHeight + 4, 508, size.Height + 4)
            };
            _backdrop.Controls.Add(body);
            // The next section starts 18 pixels below this one's body text.
            return body.Bottom + 18;
        }

        protected override void OnShown(System.EventArgs e)
        {
            base.OnShown(e);
            // Focus is set after the form is shown so keyboard focus starts on the dialog's only
            // action.
            _close.Focus();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Esc is caught in ProcessCmdKey, before any focused child control handles the key.
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void PaintHeader(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // The header text starts at x 106, to the right of the 56-pixel logo tile placed at x
            // 36.
            Theme.Draw(g, "Help", Theme.Display(15f, FontStyle.Bold), new Rectangle(106, 34, 440, 28), Theme.Text, TextFormatFlags.VerticalCenter);
            Theme.Draw(g, "PRINOVIO Connect Vantage " + AppInfo.Version, Theme.Body(9.5f), new Rectangle(106, 62, 440, 24),
                Theme.Muted, TextFormatFlags.VerticalCenter);
            Theme.PaintRibbon(g, new Rectangle(36, 108, 100, 10));
        }
    }
}
