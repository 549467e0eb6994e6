/*
 * Shows a borderless sign-in window that checks server connectivity every six seconds and, once
 * the link allows it, signs the entered credentials in and opens the kiosk dashboard modally over
 * the hidden login form. RefreshLinkAsync stores each result in _link, ApplyLinkStatus mirrors it
 * onto the status pill, sign-in button and notice bar, and a remembered login armed in the
 * constructor lets a check start SignInAsync with no one at the keyboard. BeginSignIn and
 * EndSignIn toggle _signingIn, the flag that keeps the timer, Enter key and button from starting a
 * second sign-in.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using connect_kiosk.Backend;
using connect_kiosk.Branding;
using connect_kiosk.Forms;

namespace connect_kiosk
{
    /// <summary>
    /// Every control is built in BuildUi, so the attribute makes the forms designer open this class
    /// as code rather than as a design surface.
    /// </summary>
    [DesignerCategory("Code")]
    public class Form1 : Form
    {
        /// <summary>
        /// Used only by ApplyRoundedCorners; its returned status is ignored.
        /// </summary>
        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        /// <summary>
        /// Loaded once and shared by reference with SettingsForm and KioskForm, so a change saved
        /// from the settings dialog is already in this instance when ShowSettings rereads it.
        /// </summary>
        private readonly LocalSettings _settings = LocalSettings.Load();
        /// <summary>
        /// A WinForms timer ticks on the UI thread, so its handler can touch controls directly; it
        /// starts only in OnShown, after the first check.
        /// </summary>
        private readonly System.Windows.Forms.Timer _linkTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Source for the most recent connectivity check; each new check cancels the previous one
        /// so a slower, older result can never overwrite a newer one.
        /// </summary>
        private CancellationTokenSource _linkCheck;
        /// <summary>
        /// Starts in the Unknown state so the first paint shows the checking text before any result
        /// arrives.
        /// </summary>
        private LinkStatus _link = new LinkStatus { State = ServerLinkState.Unknown, Message = "Checking connection…" };
        /// <summary>
        /// True from BeginSignIn to EndSignIn, which covers the whole time the kiosk is open,
        /// because OpenKiosk waits inside the sign-in.
        /// </summary>
        private bool _signingIn;
        /// <summary>
        /// Set when a saved login was loaded or an automatic attempt should be retried;
        /// RefreshLinkAsync consumes it when the link allows sign-in.
        /// </summary>
        private bool _autoOpenPending;

        private IContainer components;
        private BackdropPanel backdrop;
        private TitleBar titleBar;
        private LogoTile logoTile;
        private Label lblEyebrow;
        private TrackedLabel wordConnect;
        private TrackedLabel wordMark;
        private Label lblTagline;
        private Label lblPointOne;
        private Label lblPointTwo;
        private Label lblPointThree;
        private Label lblVersion;
        private Label lblSignIn;
        private Label lblSignInSub;
        private PrinovioTextField fieldUsername;
        private PrinovioTextField fieldPassword;
        private PrinovioCheckBox chkRemember;
        private PrinovioButton btnHelp;
        private PrinovioButton btnSettings;
        private PrinovioButton btnSignIn;
        private NoticeBar notice;
        private Label lblSecurity;
        private StatusPill pillLink;
        private PrinovioButton btnExit;

        public Form1()
        {
            // Must run first: every handler below attaches to a control that BuildUi creates.
            BuildUi();

            backdrop.Paint += PaintColumnAccents;

            titleBar.MinimiseClicked += delegate { WindowState = FormWindowState.Minimized; };
            titleBar.CloseClicked += delegate { Close(); };

            btnSignIn.Click += async delegate { await SignInAsync(); };
            btnHelp.Click += delegate { ShowHelp(); };
            btnSettings.Click += delegate { ShowSettings(); };
            btnExit.Click += delegate { Close(); };

            fieldUsername.Input.KeyDown += OnFieldKeyDown;
            fieldPassword.Input.KeyDown += OnFieldKeyDown;

            // Fills the form from settings first; a saved login found below then overwrites the
            // username and also fills the password.
            chkRemember.Checked = _settings.RememberUsername;
            fieldUsername.Text = _settings.RememberUsername ? _settings.LastUsername : string.Empty;

            // A remembered login opens the kiosk on its own once the link is
            // confirmed, which frees the tile from the need for anyone to sit
            // at the keyboard and sign in. Holding Shift forces the form open.
            string rememberedName;
            string rememberedPassword;
            // Short-circuiting means SavedLogin is read only when remembering is on and Shift is
            // up; ModifierKeys reads the keyboard state at construction time, so Shift has to be
            // held while the form is created.
            if (_settings.RememberUsername
                && (ModifierKeys & Keys.Shift) == 0
                && SavedLogin.TryLoad(out rememberedName, out rememberedPassword))
            {
                fieldUsername.Text = rememberedName;
                fieldPassword.Text = rememberedPassword;
                _autoOpenPending = true;
            }

            // 6000 ms gives a check every six seconds once OnShown starts the timer.
            _linkTimer.Interval = 6000;
            // If a tick arrives while the previous check is still running, RefreshLinkAsync
            // cancels that check and its result is dropped.
            _linkTimer.Tick += async delegate { await RefreshLinkAsync(); };
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // A borderless form has no frame shadow, so the class style adds one.
                cp.ClassStyle |= 0x20000; // CS_DROPSHADOW
                return cp;
            }
        }

        /// <summary>
        /// Rounded corners need the window handle, which exists by the time the form is shown. The
        /// first check is awaited before the timer starts; if it opens the kiosk automatically,
        /// that await lasts until the kiosk closes, so periodic checks begin only afterwards.
        /// </summary>
        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            ApplyRoundedCorners();

            if (string.IsNullOrEmpty(fieldUsername.Text)) fieldUsername.Input.Focus();
            else fieldPassword.Input.Focus();

            await RefreshLinkAsync();
            _linkTimer.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stops further ticks and cancels a running check so no result is applied to a closing
            // form; RefreshLinkAsync also tests IsDisposed for a check that finishes anyway.
            _linkTimer.Stop();
            if (_linkCheck != null) _linkCheck.Cancel();
            base.OnFormClosed(e);
        }

        private void ApplyRoundedCorners()
        {
            // Any exception from the native call, such as the function not being available, is
            // swallowed and the window keeps its default corners.
            try
            {
                int corners = 2; // DWMWCP_ROUND
                DwmSetWindowAttribute(Handle, 33, ref corners, sizeof(int));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Paints on the backdrop behind its child controls, using fixed layout coordinates: the
        /// ribbon sits at y=320, just below the wordmark whose bounds end at 256+52=308.
        /// </summary>
        private void PaintColumnAccents(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // the brand ribbon under the wordmark
            Theme.PaintRibbon(g, new Rectangle(62, 320, 104, 13));

            // a thin rule between the two columns, fading out towards both ends
            int divider = 440;
            // The 1-pixel rule leaves a 90-pixel margin at top and bottom; with a 700-pixel
            // backdrop it runs from y=90 for 520 pixels.
            using (LinearGradientBrush fade = new LinearGradientBrush(
                new Rectangle(divider, 90, 1, backdrop.Height - 180),
                Color.FromArgb(0, 255, 255, 255),
                Color.FromArgb(46, 255, 255, 255),
                LinearGradientMode.Vertical))
            {
                // A triangular blend centred at 0.5 puts the full colour (alpha 46) at the middle,
                // around y=350 for a 700-pixel backdrop, and fades to alpha 0 at both ends.
                fade.SetBlendTriangularShape(0.5f);
                g.FillRectangle(fade, divider, 90, 1, backdrop.Height - 180);
            }
        }

        // ------------------------------------------------------------------
        // Server health
        // ------------------------------------------------------------------

        private async Task RefreshLinkAsync()
        {
            // The token is captured locally, so replacing _linkCheck in a later call cancels this
            // check without affecting the new one.
            if (_linkCheck != null) _linkCheck.Cancel();
            _linkCheck = new CancellationTokenSource();
            var token = _linkCheck.Token;
            LinkStatus status;

            try
            {
                status = await Connectivity.CheckAsync(token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation means a newer check or form closing superseded this one, so nothing
                // is shown.
                return;
            }

            // A check can finish after being cancelled without throwing, so the token is tested
            // again before the result is used.
            if (token.IsCancellationRequested || IsDisposed) return;

            _link = status;
            ApplyLinkStatus();

            // Kept clear while a sign-in is running: this await does not finish
            // until the kiosk has closed, so opening from here as well
            // would stack a second kiosk on top of the one just opened.
            if (_autoOpenPending && !_signingIn)
            {
                if (_link.CanSignIn)
                {
                    // Disarmed before awaiting so a later tick cannot start a second attempt;
                    // SignInAsync re-arms it when an automatic attempt fails without a rejection.
                    _autoOpenPending = false;
                    Log.Write("Opening the kiosk automatically for '" + fieldUsername.Text.Trim() + "'");
                    await SignInAsync(automatic: true);
                }
                else
                {
                    // Replaces the notice ApplyLinkStatus just set while the armed login waits for
                    // a connection.
                    notice.Show(NoticeKind.Info, "Will open the dashboard automatically once connected…");
                }
            }
        }

        private void ApplyLinkStatus()
        {
            // Unknown and any state not listed fall to the default branch. For Online, a latency
            // of 42 gives the text ending in "· 42 ms"; a latency of 0 or less omits the figure.
            switch (_link.State)
            {
                case ServerLinkState.Online:
                    pillLink.DotColor = Theme.Ok;
                    pillLink.Text = _link.LatencyMs > 0
                        ? "Connected to PRINOVIO Connect  ·  " + _link.LatencyMs + " ms"
                        : "Connected to PRINOVIO Connect";
                    break;
                case ServerLinkState.Offline:
                    pillLink.DotColor = Theme.Danger;
                    pillLink.Text = "No network connection";
                    break;
                case ServerLinkState.NoInternet:
                    pillLink.DotColor = Theme.Warn;
                    pillLink.Text = "PRINOVIO server unreachable";
                    break;
                default:
                    pillLink.DotColor = Theme.Faint;
                    pillLink.Text = "Checking connection…";
                    break;
            }

            // The button is left alone during a sign-in so its busy state is not overwritten;
            // EndSignIn calls this method again to restore it.
            if (!_signingIn)
            {
                btnSignIn.Enabled = _link.CanSignIn;
                btnSignIn.Text = _link.CanSignIn ? "Sign in and open dashboard" : "Waiting for connection…";
            }

            // An error notice stays visible while the link is down, and only informational notices
            // are cleared when it comes back, so errors and the success message survive a status
            // refresh.
            if (!_link.CanSignIn)
            {
                if (notice.Kind != NoticeKind.Error)
                    notice.Show(NoticeKind.Info, _link.Message);
            }
            else if (notice.Kind == NoticeKind.Info)
            {
                notice.Clear();
            }
        }

        // ------------------------------------------------------------------
        // Sign in
        // ------------------------------------------------------------------

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Enter submits from anywhere except the two text fields, which handle Enter in
            // OnFieldKeyDown, and buttons, where Enter presses that button; with the checkbox
            // focused, Enter signs in. Returning true consumes the key.
            if (keyData == Keys.Enter && btnSignIn.Enabled && !_signingIn &&
                ActiveControl != fieldUsername.Input &&
                ActiveControl != fieldPassword.Input &&
                !(ActiveControl is PrinovioButton))
            {
                SignInAsync();
                return true;
            }

            // F1 opens help whichever control has focus.
            if (keyData == Keys.F1)
            {
                ShowHelp();
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void OnFieldKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;
            // Suppressing the key press stops the Enter character from reaching the text box.
            e.SuppressKeyPress = true;

            // Username might already be there (remembered login), but if not,
            // Enter in the username field should move the cursor to password
            // rather than submitting an empty password.
            if (sender == fieldUsername.Input && string.IsNullOrEmpty(fieldPassword.Text))
            {
                fieldPassword.Input.Focus();
            }
            else if (btnSignIn.Enabled)
            {
                // Enter in the password field, or in the username field when a password is already
                // present, submits if the button is enabled.
                SignInAsync();
            }
        }

        /// <summary>
        /// Runs the steps in order: re-entry guard, local input check, link check, busy state,
        /// server request, then either opening the kiosk or reporting failure; EndSignIn in the
        /// finally block runs on every path after BeginSignIn, including exceptions. The automatic
        /// flag only changes how a failure is handled.
        /// </summary>
        private async Task SignInAsync(bool automatic = false)
        {
            if (_signingIn) return;

            // The username is trimmed but the password is not, so spaces in a password are kept.
            string username = fieldUsername.Text.Trim();
            string password = fieldPassword.Text;

            // Returns null when both values pass; otherwise a message, and focus then moves to the
            // username field if it is blank, else to the password field.
            string inputProblem = AuthService.ValidateInput(username, password);
            if (inputProblem != null)
            {
                notice.Show(NoticeKind.Error, inputProblem);
                (string.IsNullOrWhiteSpace(username) ? (Control)fieldUsername.Input : fieldPassword.Input).Focus();
                return;
            }

            // The link may have dropped since the button was last enabled, so it is checked again
            // here before any request.
            if (!_link.CanSignIn)
            {
                notice.Show(NoticeKind.Error, _link.Message);
                return;
            }

            BeginSignIn();

            try
            {
                // Not tied to _linkCheck, so a connectivity check starting mid-request does not
                // abort the sign-in.
                var result = await AuthService.SignInAsync(username, password, CancellationToken.None);

                if (!result.Success)
                {
                    // An automatic open that failed to reach the server is not
                    // a reason to take the form away from someone who would
                    // rather see it and retry. It stays armed and tries again
                    // on every connectivity check, which is what sorts out a
                    // tile that is still joining wi-fi.
                    //
                    // But only while we are genuinely not connected. When the
                    // server answers and refuses on its merits, armed retries
                    // just come straight back as the same answer, forever, and
                    // the window keeps covering the dashboard. The saved login
                    // is also deliberately left alone here, so the next launch
                    // gets the same chance rather than being taken away by one
                    // short access window at the building.
                    if (automatic && !result.CredentialsRejected)
                    {
                        _autoOpenPending = true;
                        notice.Show(NoticeKind.Info, "Couldn't open the dashboard yet. Retrying automatically…");
                        Log.Write("Automatic sign-in failed, will retry: " + result.Message);
                        // The finally block still runs EndSignIn, so the form becomes usable while
                        // the next connectivity check retries.
                        return;
                    }

                    // Keep going round until the server accepts, but do not
                    // reopen the dashboard over a password that no longer
                    // works or a tile that is not licensed to show one.
                    if (result.CredentialsRejected)
                    {
                        // Removing the saved login means the next launch shows the form instead of
                        // retrying a rejected password.
                        SavedLogin.Clear();
                        notice.Show(NoticeKind.Error, result.Message);
                        fieldPassword.Text = string.Empty;
                        fieldPassword.Input.Focus();
                        Log.Write("Sign-in refused for '" + username + "' (" + result.Source + ")");
                        return;
                    }

                    // Reached only by a manual sign-in that failed without a credential rejection;
                    // the saved login is left untouched.
                    notice.Show(NoticeKind.Error, result.Message);
                    fieldPassword.Text = string.Empty;
                    fieldPassword.Input.Focus();
                    Log.Write("Sign-in refused for '" + username + "' (" + result.Source + ")");
                    return;
                }

                // Stores result.Username, not the typed text.
                RememberUser(result.Username, password);
                notice.Show(NoticeKind.Success, "Signed in. Opening your dashboard…");
                Log.Write("Sign-in accepted for '" + result.Username + "' via " + result.Source);

                // OpenKiosk waits in ShowDialog until the kiosk closes, so EndSignIn runs only
                // afterwards and _signingIn stays true the whole time. The kiosk receives a hash
                // of the password as its unlock verifier and the plain password for the web
                // session.
                OpenKiosk(result, PasswordSecurity.Hash(password), password);
            }
            catch (Exception ex)
            {
                // Catches anything thrown after BeginSignIn, including failures while opening or
                // running the kiosk.
                Log.Write("Sign-in threw", ex);
                notice.Show(NoticeKind.Error, "Something went wrong while signing in. Please try again.");
            }
            finally
            {
                EndSignIn();
            }
        }

        private void BeginSignIn()
        {
            _signingIn = true;
            notice.Clear();
            btnSignIn.SetBusy(true, "Signing in…");
            // The fields become read-only rather than disabled, so the submitted values cannot
            // change during the request.
            fieldUsername.Input.ReadOnly = true;
            fieldPassword.Input.ReadOnly = true;
            Cursor = Cursors.AppStarting;
        }

        private void EndSignIn()
        {
            _signingIn = false;
            btnSignIn.SetBusy(false);
            fieldUsername.Input.ReadOnly = false;
            fieldPassword.Input.ReadOnly = false;
            Cursor = Cursors.Default;
            // Reapplies the current link to the button, which ApplyLinkStatus skipped while
            // _signingIn was true.
            ApplyLinkStatus();
        }

        private void RememberUser(string username, string password)
        {
            // LastUsername is saved even when remembering is off, but the constructor only shows
            // it when RememberUsername is true.
            _settings.RememberUsername = chkRemember.Checked;
            _settings.LastUsername = username;
            _settings.Save();

            // Signing in with the box unticked removes any saved login, which also stops the
            // automatic open on the next launch.
            if (chkRemember.Checked)
                SavedLogin.Save(username, password);
            else
                SavedLogin.Clear();
        }

        // The login form gets out of the way rather than closing, and comes
        // back once the kiosk has been closed.
        private void OpenKiosk(AuthResult session, string unlockVerifier, string webPassword)
        {
            // Turns the session's relative dashboard path into a full URL.
            string dashboardUrl = DashboardRouter.ToAbsolute(session.DashboardPath);

            // A form shown with ShowDialog is not disposed when it closes, so the using block
            // disposes the kiosk once it returns.
            using (var kiosk = new KioskForm(session, dashboardUrl, _settings, unlockVerifier, webPassword))
            {
                // Hiding first keeps the login window from showing behind or around the
                // full-screen kiosk; passing this makes the login form the dialog's owner.
                Hide();
                kiosk.ShowDialog(this);
            }

            // Clears the password so the next person must type it again, then shows the form and
            // runs a fresh connectivity check.
            fieldPassword.Text = string.Empty;
            notice.Clear();
            Show();
            Activate();
            fieldPassword.Input.Focus();
            RefreshLinkAsync();
        }

        // ------------------------------------------------------------------
        // Dialogs
        // ------------------------------------------------------------------

        private void ShowHelp()
        {
            // Passes the current link status so help reflects the last check.
            using (var help = new HelpForm(_link))
                help.ShowDialog(this);
        }

        private void ShowSettings()
        {
            using (var dlg = new SettingsForm(_settings))
            {
                // Only OK reflects changes back: the shared _settings may have changed
                // RememberUsername, which the checkbox then mirrors.
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
            }

            // Reflect any change to remembering preferences.
            chkRemember.Checked = _settings.RememberUsername;
        }

        // ------------------------------------------------------------------
        // Layout
        // ------------------------------------------------------------------

        protected override void Dispose(bool disposing)
        {
            // Disposes the container created in BuildUi; base.Dispose then disposes the child
            // controls through the Controls collection.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out every control in absolute pixels authored at 96 DPI: the brand column sits left
        /// of the x=440 divider and the sign-in column starts at x=478. SuspendLayout defers layout
        /// until all controls are added.
        /// </summary>
        private void BuildUi()
        {
            components = new Container();
            SuspendLayout();

            // With AutoScaleMode.Dpi and 96 DPI as the reference, every size and position is
            // scaled by the current DPI, for example by 1.5 at 144 DPI.
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScaleDimensions = new SizeF(96f, 96f);
            ClientSize = new Size(1080, 700);
            // With no frame, the custom title bar provides minimise and close, CreateParams adds
            // the shadow and ApplyRoundedCorners rounds the corners.
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            // A borderless window's size equals its client size, so this stops the form from
            // shrinking below the fixed layout.
            MinimumSize = new Size(1080, 700);
            BackColor = Theme.Bg;
            Text = "PRINOVIO Connect Vantage";
            KeyPreview = true;
            DoubleBuffered = true;

            // Every other control is a child of this panel, so the accents PaintColumnAccents
            // draws on it appear behind them.
            backdrop = new BackdropPanel { Dock = DockStyle.Fill };
            Controls.Add(backdrop);

            titleBar = new TitleBar { Text = "PRINOVIO Connect Vantage  ·  PRINOVIO Solar Group" };
            backdrop.Controls.Add(titleBar);

            // Left column: brand
            logoTile = new LogoTile { Bounds = new Rectangle(60, 92, 96, 96) };
            backdrop.Controls.Add(logoTile);

            lblEyebrow = NewLabel("PRINOVIO SOLAR GROUP", Theme.Display(8f, FontStyle.Bold), Theme.Faint, new Point(62, 208));
            backdrop.Controls.Add(lblEyebrow);

            wordConnect = new TrackedLabel
            {
                Text = "PRINOVIO CONNECT",
                Font = Theme.Display(11f, FontStyle.Bold),
                ForeColor = Theme.Brand2,
                Tracking = 3.5f,
                Bounds = new Rectangle(60, 230, 360, 24)
            };
            backdrop.Controls.Add(wordConnect);

            wordMark = new TrackedLabel
            {
                Text = "VANTAGE",
                Font = Theme.Display(30f, FontStyle.Bold),
                ForeColor = Theme.Text,
                Tracking = 6f,
                Bounds = new Rectangle(58, 256, 380, 52)
            };
            backdrop.Controls.Add(wordMark);

            lblTagline = NewLabel("Your site, in full view.", Theme.Body(11f, FontStyle.Regular), Theme.Muted, new Point(62, 352));
            backdrop.Controls.Add(lblTagline);

            lblPointOne = NewBullet("Live plant monitoring, straight from site", new Point(62, 416));
            lblPointTwo = NewBullet("Battery, PCS, grid and solar at a glance", new Point(62, 454));
            lblPointThree = NewBullet("Built for full-screen wall displays", new Point(62, 492));
            backdrop.Controls.Add(lblPointOne);
            backdrop.Controls.Add(lblPointTwo);
            backdrop.Controls.Add(lblPointThree);

            lblVersion = NewLabel("Version " + AppInfo.Version, Theme.Body(8.5f, FontStyle.Regular), Theme.Faint, new Point(62, 614));
            backdrop.Controls.Add(lblVersion);

            // Right column: sign in
            lblSignIn = NewLabel("Sign in", Theme.Display(24f, FontStyle.Bold), Theme.Text, new Point(478, 96));
            backdrop.Controls.Add(lblSignIn);

            lblSignInSub = NewLabel("Use the PRINOVIO Connect credentials issued for your site.", Theme.Body(10.5f, FontStyle.Regular), Theme.Muted, new Point(480, 146));
            backdrop.Controls.Add(lblSignInSub);

            fieldUsername = new PrinovioTextField
            {
                Caption = "USERNAME",
                TabIndex = 0,
                Placeholder = "Your site username",
                Bounds = new Rectangle(480, 192, 540, 74)
            };
            backdrop.Controls.Add(fieldUsername);

            fieldPassword = new PrinovioTextField
            {
                Caption = "PASSWORD",
                TabIndex = 1,
                Placeholder = "Your password",
                IsPassword = true,
                Bounds = new Rectangle(480, 278, 540, 74)
            };
            backdrop.Controls.Add(fieldPassword);

            // Tab order runs username, password, checkbox, sign-in button, then Settings, Help and
            // Exit, even though Settings and Help sit beside the checkbox above the sign-in
            // button.
            chkRemember = new PrinovioCheckBox
            {
                Text = "Remember me and open automatically",
                TabIndex = 2,
                Bounds = new Rectangle(480, 364, 330, 26)
            };
            backdrop.Controls.Add(chkRemember);

            btnSettings = new PrinovioButton
            {
                Text = "Settings",
                Kind = PrinovioButtonKind.Subtle,
                TabIndex = 4,
                Font = Theme.Display(9f, FontStyle.Bold),
                Bounds = new Rectangle(812, 358, 108, 36)
            };
            backdrop.Controls.Add(btnSettings);

            btnHelp = new PrinovioButton
            {
                Text = "Help",
                Kind = PrinovioButtonKind.Subtle,
                TabIndex = 5,
                Font = Theme.Display(9f, FontStyle.Bold),
                Bounds = new Rectangle(928, 358, 92, 36)
            };
            backdrop.Controls.Add(btnHelp);

            btnSignIn = new PrinovioButton
            {
                Text = "Sign in and open dashboard",
                Kind = PrinovioButtonKind.Primary,
                TabIndex = 3,
                Font = Theme.Display(11f, FontStyle.Bold),
                Bounds = new Rectangle(480, 408, 540, 52)
            };
            backdrop.Controls.Add(btnSignIn);

            notice = new NoticeBar { Bounds = new Rectangle(480, 474, 540, 54) };
            backdrop.Controls.Add(notice);

            // Parsing the base URL with Uri shows only its host name.
            lblSecurity = NewLabel(
                "Credentials are checked over an encrypted connection to " + new Uri(AppInfo.BaseUrl).Host + ".\nYour password is never stored on this PC.",
                Theme.Body(9f, FontStyle.Regular), Theme.Faint, new Point(482, 542));
            backdrop.Controls.Add(lblSecurity);

            // Starts with the same text ApplyLinkStatus uses for the Unknown state.
            pillLink = new StatusPill
            {
                Text = "Checking connection…",
                Bounds = new Rectangle(480, 604, 340, 30)
            };
            backdrop.Controls.Add(pillLink);

            btnExit = new PrinovioButton
            {
                Text = "Exit",
                Kind = PrinovioButtonKind.Subtle,
                TabIndex = 6,
                Font = Theme.Display(9f, FontStyle.Bold),
                Bounds = new Rectangle(930, 600, 90, 38)
            };
            backdrop.Controls.Add(btnExit);

            ResumeLayout(false);
        }

        private static Label NewLabel(string text, Font font, Color colour, Point location)
        {
            // UseMnemonic is off so an ampersand in the text shows literally instead of
            // underlining an access key; the transparent background lets the backdrop show
            // through.
            return new Label
            {
                Text = text,
                UseMnemonic = false,
                Font = font,
                ForeColor = colour,
                BackColor = Color.Transparent,
                AutoSize = true,
                Location = location
            };
        }

        private static Label NewBullet(string text, Point location)
        {
            // Same label settings as NewLabel, with a fixed body font, muted colour and a bullet
            // prefix.
            return new Label
            {
                Text = "•   " + text,
                UseMnemonic = false,
                Font = Theme.Body(10f, FontStyle.Regular),
                ForeColor = Theme.Muted,
                BackColor = Color.Transparent,
                AutoSize = true,
                Location = location
            };
        }
    }
}
