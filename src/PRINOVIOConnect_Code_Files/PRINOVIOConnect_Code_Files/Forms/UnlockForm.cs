/*
 * Shows a borderless dialog that asks for the signed-in user's password before the kiosk can be
 * left, and reports the outcome through DialogResult. The backdrop panel hosts every control and
 * paints the header through PaintHeader. Enter in the password box and clicks on Unlock both run
 * Attempt. It compares the typed text with the verifier: a match closes the dialog with OK, and a
 * miss clears the field, counts the failure and shows an error notice. Escape and the Stay button
 * close the dialog with Cancel.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using connect_kiosk.Backend;
using connect_kiosk.Branding;

namespace connect_kiosk.Forms
{
    /// <summary>
    /// Password challenge shown when the operator tries to leave the kiosk.
    /// Styled to match the login screen: the same backdrop, the same field and
    /// button components and the same focus behaviour.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    internal class UnlockForm : Form
    {
        private readonly string _username;
        /// <summary>
        /// Passed to PasswordSecurity.Matches together with the typed text; the form never
        /// interprets it.
        /// </summary>
        private readonly string _verifier;
        private readonly PrinovioTextField _password;
        private readonly PrinovioButton _unlock;
        private readonly PrinovioButton _cancel;
        private readonly NoticeBar _notice;
        private readonly BackdropPanel _backdrop = new BackdropPanel { Dock = DockStyle.Fill };

        /// <summary>
        /// Counts failed attempts for the lifetime of this dialog; it only changes the wording of
        /// the error message and never blocks further tries.
        /// </summary>
        private int _attempts;

        public UnlockForm(string username, string verifier)
        {
            _username = username;
            _verifier = verifier;

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 340);
            BackColor = Theme.Bg;
            ShowInTaskbar = false;
            KeyPreview = true;
            DoubleBuffered = true;

            Controls.Add(_backdrop);
            // The header is drawn in the backdrop's own Paint handler because the backdrop fills
            // the form and would cover anything the form painted.
            _backdrop.Paint += PaintHeader;

            // The 150 to 224 band leaves the header area above free, then the notice (228 to 272)
            // and the buttons (280 to 324) stack below inside the 340 px height.
            _password = new PrinovioTextField
            {
                Caption = "PASSWORD",
                Placeholder = "Password for " + _username,
                IsPassword = true,
                Bounds = new Rectangle(36, 150, 388, 74)
            };
            _backdrop.Controls.Add(_password);

            _notice = new NoticeBar { Bounds = new Rectangle(36, 228, 388, 44) };
            _backdrop.Controls.Add(_notice);

            _unlock = new PrinovioButton
            {
                Text = "Unlock",
                Kind = PrinovioButtonKind.Primary,
                Font = Theme.Display(10f, FontStyle.Bold),
                Bounds = new Rectangle(232, 280, 192, 44)
            };
            _unlock.Click += (s, e) => Attempt();
            _backdrop.Controls.Add(_unlock);

            _cancel = new PrinovioButton
            {
                Text = "Stay in kiosk",
                Kind = PrinovioButtonKind.Subtle,
                Font = Theme.Display(9f, FontStyle.Bold),
                Bounds = new Rectangle(36, 280, 184, 44)
            };
            _cancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            _backdrop.Controls.Add(_cancel);

            // The dialog handles Enter and Escape itself, so it never has to
            // promote a button onto the form. The custom controls don't carry
            // the system dialog code that default buttons aren't allowed to
            // shadow, and a promoted default button was the Enter that refused
            // to fire.
            _password.Input.KeyDown += (s, e) =>
            {
                if (e.KeyCode != Keys.Return) return;
                // Suppressing the key press stops the TextBox from also receiving the Enter as a
                // character.
                e.SuppressKeyPress = true;
                Attempt();
            };
            AcceptButton = null;
            CancelButton = null;
        }

        protected override void OnShown(System.EventArgs e)
        {
            base.OnShown(e);
            // Ride above the kiosk window, which itself holds the topmost band.
            TopMost = true;
            // Focus goes to the inner TextBox, since the field control itself cannot hold focus.
            _password.Input.Focus();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape is caught here before any child control sees it, so it cancels even while the
            // password box has focus.
            if (keyData == Keys.Escape)
            {
                DialogResult = DialogResult.Cancel;
                Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void Attempt()
        {
            // On success the dialog closes with OK at once; the caller learns the result only
            // through DialogResult.
            if (PasswordSecurity.Matches(_password.Text, _verifier))
            {
                DialogResult = DialogResult.OK;
                Close();
                return;
            }

            _attempts++;
            // The rejected text is cleared, so the next attempt starts from an empty field and the
            // placeholder shows again.
            _password.Text = string.Empty;
            _password.Input.Focus();
            // The first two failures show the short message; from the third failure on, the longer
            // message sends the operator to a supervisor or support.
            _notice.Show(NoticeKind.Error, _attempts >= 3
                ? "Still not right. Ask your site supervisor, or call PRINOVIO support on support@helpdesk.example."
                : "That password doesn't match the signed-in user.");
        }

        private void PaintHeader(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            Rectangle chip = new Rectangle(36, 34, 56, 56);
            using (GraphicsPath p = Theme.RoundedRect(chip, 12))
            {
                using (SolidBrush b = new SolidBrush(Theme.LogoNavy)) g.FillPath(b, p);
                // Without a logo the chip stays a plain navy rounded square.
                if (Assets.Logo != null)
                {
                    // The clip rounds the logo's corners to the chip and is reset at once so the
                    // text drawn next is not clipped.
                    g.SetClip(p);
                    g.DrawImage(Assets.Logo, chip);
                    g.ResetClip();
                }
            }
            Theme.Draw(g, "Unlock kiosk", Theme.Display(15f, FontStyle.Bold), new Rectangle(106, 34, 320, 28), Theme.Text, TextFormatFlags.VerticalCenter);
            Theme.Draw(g, "Confirm the password for " + _username + " to leave the dashboard.",
                Theme.Body(9.5f), new Rectangle(106, 60, 320, 36), Theme.Muted, TextFormatFlags.WordBreak);

            Theme.PaintRibbon(g, new Rectangle(36, 108, 100, 10));
        }
    }
}
