using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using connect_kiosk.Backend;
using connect_kiosk.Branding;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
/// <summary>
/// PRINOVIO Connect Vantage kiosk rotation — meant to fill signage screens all day.
///
///   PRINOVIO Connect dashboard → today's energy graph → signage
///
/// The steps can be switched on or off, and if every step is switched off the dashboard stays up for good.
///
/// Emergency exit, always available:  Ctrl + Alt + X
/// </summary>
namespace connect_kiosk.Forms
{
    [System.ComponentModel.DesignerCategory("Code")]
    internal class KioskForm : Form
    {
        private readonly AuthResult _session;
        private readonly string _url;
        private readonly LocalSettings _settings;
        private readonly string _unlockVerifier;

        /// <summary>
        /// The website password — handed to /KioskSession.ashx or the website's login form, and
        /// cleared when the kiosk closes.
        /// </summary>
        private string _webPassword;

        private WebView2 _web;            // the PRINOVIO Connect dashboard
        private WebView2 _graphWeb;       // today's energy graph
        private WebView2 _signageWeb;     // digital signage
        private KioskBar _bar;
        private KioskOverlay _overlay;
        private Curtain _curtain;
        private bool _exiting;
        private int _retries;
        private int _loginAttempts;
        private const int MaxLoginAttempts = 2;

        /// <summary>The login form is showing a captcha that someone has to tick.</summary>
        private bool _awaitingCaptcha;

        /// <summary>We've already tried the website's own /KioskSession.ashx handler for this load.</summary>
        private bool _triedSessionHandler;

        /// <summary>A /KioskSession.ashx post is the page we're currently waiting for.</summary>
        private bool _sessionPostPending;

        /// <summary>/KioskSession.ashx isn't deployed on the website yet — don't keep posting to it.</summary>
        private bool _sessionHandlerMissing;
        private readonly Timer _chromeTimer = new Timer();
        private readonly Timer _retryTimer = new Timer();
        private readonly Timer _cycleTimer = new Timer();
        private DateTime _barShownAt = DateTime.MinValue;

        /// <summary>The page on screen right now.</summary>
        private KioskPage _current;

        /// <summary>True while a page swap is animating.</summary>
        private bool _switching;

        // Each local page reports in once it has finished setting itself up.
        private bool _graphReady;
        private bool _signageReady;
        private bool _signagePassDone;

        // ---- keyboard relay ---------------------------------------------
        // The WebView (and the PRINOVIO Connect pages inside it) takes the keyboard focus, so the
        // kiosk's own key preview never sees it. This listens for the same shortcuts in capture
        // mode and hands them to the kiosk as web messages.
        private const string ShortcutRelayScript = @"
(function () {
  document.addEventListener('keydown', function (e) {
    var key = (e.key || '').toLowerCase();
    var send = function (name) {
      e.preventDefault();
      e.stopPropagation();
      try { window.chrome.webview.postMessage('vantage:' + name); } catch (err) { }
    };
    if (e.ctrlKey && e.altKey && key === 'x') { send('exit'); }
    else if (key === 'f5' || (e.ctrlKey && key === 'r')) { send('reload'); }
    else if (key === 'escape') { send('chrome'); }
  }, true);
})();";

        // ---- keep the screen awake ----------------------------------------
        // A continuous request lasts as long as the calling thread, so this is called from the UI thread.
        [DllImport("kernel32.dll")] private static extern uint SetThreadExecutionState(uint flags);

        /// <summary>
        /// Feeds the client's own sign-in screen its username and password and submits it, so the
        /// kiosk is logged in without anyone typing anything.
        ///
        /// Without reCAPTCHA on the form it submits straight away. With reCAPTCHA, the page calls
        /// prinovioCaptchaSolved() once the box is ticked; this wraps that callback so it fills the
        /// fields in again and presses LogIn once the token is in place.
        /// </summary>
        private const string LoginFormScript = @"function (user, pass) {
  var u = document.getElementById('txtUsername');
  var p = document.getElementById('txtPassword');
  var b = document.getElementById('btnLogin');
  if (!u || !p || !b) return 'no-form';

  var fill = function () { u.value = user; p.value = pass; };
  fill();

  if (!document.querySelector('.g-recaptcha')) {
    u.disabled = p.disabled = b.disabled = false;
    b.click();
    return 'submitted';
  }

  if (!window.__vantageLogin) {
    window.__vantageLogin = true;
    var solved = window.prinovioCaptchaSolved;
    window.prinovioCaptchaSolved = function () {
      if (typeof solved === 'function') solved.apply(this, arguments);
      fill();
      setTimeout(function () { b.click(); }, 250);
    };

    var note = document.createElement('div');
    note.textContent = 'PRINOVIO Connect Vantage: tick “I’m not a robot” to connect this screen. Your sign-in details are already filled in.';
    note.style.cssText = 'position:fixed;left:0;right:0;bottom:0;z-index:2147483647;padding:14px 20px;' +
      'background:#0b2545;color:#fff;font:600 16px/1.4 Segoe UI,Arial,sans-serif;text-align:center;';
    document.body.appendChild(note);
  }
  return 'captcha';
}";

        public KioskForm(AuthResult session, string url, LocalSettings settings, string unlockVerifier = null, string webPassword = null)
        {
            _session = session;
            _url = url;
            _settings = settings;
            _unlockVerifier = unlockVerifier;
            _webPassword = webPassword;

            BuildWindow();
            BuildChildren();
        }

        private void BuildWindow()
        {
            Text = "PRINOVIO Connect Vantage – " + _session.SiteLocation;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            BackColor = Theme.Bg;
            KeyPreview = true;
            ShowInTaskbar = false;
            DoubleBuffered = true;

            // Sized before it is shown, so WebView2 only ever starts on the right screen.
            var screen = PickScreen();
            Bounds = screen.Bounds;
            WindowState = FormWindowState.Normal;
            TopMost = true;
        }

        private Screen PickScreen()
        {
            var screens = Screen.AllScreens;
            var index = _settings.KioskScreen;
            return index >= 0 && index < screens.Length ? screens[index] : Screen.PrimaryScreen;
        }

        private void BuildChildren()
        {
            _web = new WebView2 { Dock = DockStyle.Fill, Visible = false, DefaultBackgroundColor = Theme.Bg };
            Controls.Add(_web);

            _graphWeb = new WebView2 { Dock = DockStyle.Fill, Visible = false, DefaultBackgroundColor = Color.White };
            Controls.Add(_graphWeb);

            _signageWeb = new WebView2 { Dock = DockStyle.Fill, Visible = false, DefaultBackgroundColor = Color.Black };
            Controls.Add(_signageWeb);

            // Page swaps are covered by this while the new page sweeps in.
            _curtain = new Curtain { Visible = false };
            Controls.Add(_curtain);

            _overlay = new KioskOverlay { Dock = DockStyle.Fill };
            _overlay.Headline = "Opening your dashboard";
            _overlay.Detail = "Connecting to " + HostOf(_url) + "…";
            Controls.Add(_overlay);
            _overlay.BringToFront();

            _bar = new KioskBar(_session) { Dock = DockStyle.Top, Visible = false };
            _bar.RefreshClicked += (s, e) => Reload();
            _bar.ExitClicked += async (s, e) => await RequestExitAsync();
            Controls.Add(_bar);
            _bar.BringToFront();

            _chromeTimer.Interval = 150;
            _chromeTimer.Tick += (s, e) => UpdateChromeVisibility();

            _retryTimer.Interval = 10000;
            _retryTimer.Tick += (s, e) => { _retryTimer.Stop(); Reload(); };

            // How long the dashboard stays up between stops at the graph and signage.
            _cycleTimer.Interval = Math.Max(10, _settings.DashboardSeconds) * 1000;
            _cycleTimer.Tick += async (s, e) => await OnCycleTickAsync();
        }

        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            KeepAwake(true);
            _chromeTimer.Start();
            await StartBrowserAsync();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _chromeTimer.Stop();
            _retryTimer.Stop();
            _cycleTimer.Stop();
            _webPassword = null;   // never let the WebView keep the website password for the session
            KeepAwake(false);
            base.OnFormClosed(e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only the operator's X button / Alt+F4 should do this. Exiting on purpose goes through
            // RequestExitAsync, which sets _exiting first.
            if (!_exiting && _settings.LockKioskExit && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                RequestExitAsync();
                return;
            }

            base.OnFormClosing(e);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            switch (keyData)
            {
                case Keys.F5:
                case Keys.Control | Keys.R:
                    Reload();
                    return true;

                case Keys.Control | Keys.Alt | Keys.X:
                    RequestExitAsync();
                    return true;

                case Keys.Escape:
                    ShowChrome();
                    return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private async Task StartBrowserAsync()
        {
            try
            {
                // Keep the WebView2 profile in the app's own data folder.
                var userData = Path.Combine(AppInfo.DataDirectory, "browser");
                Directory.CreateDirectory(userData);

                var options = new CoreWebView2EnvironmentOptions(
                    "--disable-features=TranslateUI,msEdgeFeedback --disable-pinch " +
                    "--overscroll-history-navigation=0", null, null);

                var environment = await CoreWebView2Environment.CreateAsync(null, userData, options);
                await _web.EnsureCoreWebView2Async(environment);

                HardenBrowser();
                await ApplySessionCookieAsync();

                _web.CoreWebView2.NavigationCompleted += OnNavigationCompleted;
                _web.CoreWebView2.NavigationStarting += OnNavigationStarting;
                _web.CoreWebView2.NewWindowRequested += OnNewWindowRequested;
                _web.CoreWebView2.ProcessFailed += OnProcessFailed;
                _web.CoreWebView2.DocumentTitleChanged += (s, e) =>
                {
                    if (_current == KioskPage.Dashboard) _bar.SetPageTitle(_web.CoreWebView2.DocumentTitle);
                };

                _web.CoreWebView2.WebMessageReceived += OnWebMessageReceived;
                await _web.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(ShortcutRelayScript);

                // The kiosk's own styling for the dashboard pages.
                await _web.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(KioskSkin.Script);

                // The local pages load from a mapped hostname: the kiosk's own files, never the
                // internet.
                if (_settings.CyclePages)
                    await StartLocalViewsAsync(environment);

                _web.CoreWebView2.Navigate(_url);
            }
            catch (Exception ex)
            {
                Log.Write("WebView2 failed to start", ex);
                _overlay.ShowError("Display engine unavailable",
                    "PRINOVIO Connect Vantage needs the Microsoft Edge WebView2 Runtime, which could not " +
                    "be started on this PC. Install it from microsoft.com/edge/webview2 and restart " +
                    "Vantage.", retrying: false);
            }
        }

        /// <summary>Brings up the graph and signage views ready to be swapped in.</summary>
        private async Task StartLocalViewsAsync(CoreWebView2Environment environment)
        {
            try
            {
                await StartLocalViewAsync(_graphWeb, environment);
                _graphWeb.CoreWebView2.WebMessageReceived += OnLocalPageMessage;

                await StartLocalViewAsync(_signageWeb, environment);
                _signageWeb.CoreWebView2.WebMessageReceived += OnLocalPageMessage;
            }
            catch (Exception ex)
            {
                Log.Write("Local pages unavailable; showing the dashboard only", ex);
                _settings.CyclePages = false;
            }
        }

        private async Task StartLocalViewAsync(WebView2 view, CoreWebView2Environment environment)
        {
            await view.EnsureCoreWebView2Async(environment);

            var settings = view.CoreWebView2.Settings;
            settings.AreDefaultContextMenusEnabled = false;
            settings.AreDevToolsEnabled = false;
            settings.IsStatusBarEnabled = false;
            settings.AreBrowserAcceleratorKeysEnabled = false;
            settings.IsZoomControlEnabled = false;
            settings.IsSwipeNavigationEnabled = false;

            view.CoreWebView2.SetVirtualHostNameToFolderMapping(
                "vantage.local", SignageLibrary.WebRoot,
                CoreWebView2HostResourceAccessKind.DenyCors);

            await view.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(ShortcutRelayScript);

            // These pages live on vantage.local and never navigate anywhere else.
            view.CoreWebView2.NavigationStarting += (sender, e) =>
            {
                Uri uri;
                if (Uri.TryCreate(e.Uri, UriKind.Absolute, out uri) &&
                    !string.Equals(uri.Host, "vantage.local", StringComparison.OrdinalIgnoreCase))
                {
                    e.Cancel = true;
                }
            };
        }

        private void HardenBrowser()
        {
            var settings = _web.CoreWebView2.Settings;
            settings.AreDefaultContextMenusEnabled = false;
            settings.AreDevToolsEnabled = false;
            settings.IsStatusBarEnabled = false;
            settings.AreBrowserAcceleratorKeysEnabled = false;
            settings.IsZoomControlEnabled = false;
            settings.IsSwipeNavigationEnabled = false;
            settings.IsPasswordAutosaveEnabled = false;
            settings.IsGeneralAutofillEnabled = false;
            settings.AreDefaultScriptDialogsEnabled = false;
        }

        private async Task ApplySessionCookieAsync()
        {
            try
            {
                // The dashboard reads the Username cookie to identify the signed-in user.
                var host = new Uri(AppInfo.BaseUrl).Host;
                var manager = _web.CoreWebView2.CookieManager;

                var cookie = manager.CreateCookie("Username", _session.Username, host, "/");
                cookie.Expires = DateTime.Now.AddYears(1);
                cookie.IsHttpOnly = false;
                cookie.SameSite = CoreWebView2CookieSameSiteKind.Lax;
                manager.AddOrUpdateCookie(cookie);
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // Useful but not fatal — the dashboard falls back to its login page,
                // and HandleLoginPageAsync responds to that.
                Log.Write("Could not set the dashboard session cookie", ex);
            }
        }

        // Messages from the shortcut relay on the dashboard — they only count from the same
        // host the kiosk navigates to, and from no one else.
        private void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            Uri source;
            if (!Uri.TryCreate(e.Source, UriKind.Absolute, out source) ||
                !string.Equals(source.Host, new Uri(AppInfo.BaseUrl).Host, StringComparison.OrdinalIgnoreCase))
                return;

            string message;
            try { message = e.TryGetWebMessageAsString(); } catch (Exception) { return; }

            switch (message)
            {
                case "vantage:exit":
                    RequestExitAsync();
                    break;
                case "vantage:reload":
                    Reload();
                    break;
                case "vantage:chrome":
                    ShowChrome();
                    break;
            }
        }

        // ---- Rotation ----

        /// <summary>Starts the rotation timer — unless page cycling is switched off.</summary>
        private void StartCycling()
        {
            if (!_settings.CyclePages || _cycleTimer.Enabled || _exiting)
                return;

            _cycleTimer.Interval = Math.Max(10, _settings.DashboardSeconds) * 1000;
            _cycleTimer.Start();
        }

        /// <summary>The pages in the rotation, in order, according to the operator's settings.</summary>
        private List<KioskPage> Rotation()
        {
            var pages = new List<KioskPage>();
            if (_settings.ShowDashboard) pages.Add(KioskPage.Dashboard);
            if (_settings.ShowGraph) pages.Add(KioskPage.Graph);
            if (_settings.ShowSignage && SignageLibrary.Load().HasPlayableItems) pages.Add(KioskPage.Signage);

            // Nothing selected? Never leave the operator with an empty kiosk — show the dashboard.
            if (pages.Count == 0) pages.Add(KioskPage.Dashboard);
            return pages;
        }

        private async Task OnCycleTickAsync()
        {
            if (_exiting || !_settings.CyclePages || _switching || _awaitingCaptcha)
                return;

            // A rotation of one page still has to bring that page up once, when it isn't the dashboard.
            var rotation = Rotation();
            if (rotation.Count < 2 && rotation[0] == _current)
                return;

            var index = rotation.IndexOf(_current);
            var next = rotation[(index + 1) % rotation.Count];

            // A page that won't come up in time is skipped rather than left blank.
            for (var attempt = 0; attempt < rotation.Count; attempt++)
            {
                if (next == _current) break;
                if (await ShowPageAsync(next)) return;
                index = rotation.IndexOf(next);
                next = rotation[(index + 1) % rotation.Count];
            }
        }

        /// <summary>Puts a page up behind the curtain. Returns false if it couldn't be prepared.</summary>
        private async Task<bool> ShowPageAsync(KioskPage page)
        {
            if (_switching || _exiting)
                return false;

            _switching = true;
            try
            {
                switch (page)
                {
                    case KioskPage.Graph:
                        if (!await PrepareGraphAsync()) return false;
                        Swap(page, _graphWeb, "Today's Energy", Math.Max(5, _settings.GraphSeconds));
                        return true;

                    case KioskPage.Signage:
                        if (!await PrepareSignageAsync()) return false;
                        Swap(page, _signageWeb, "Signage", Math.Max(15, _settings.SignageMaxSeconds));
                        return true;

                    default:
                        Swap(KioskPage.Dashboard, _web, "Monitoring Dashboard",
                            Math.Max(5, _settings.DashboardSeconds));
                        return true;
                }
            }
            finally
            {
                _switching = false;
            }
        }

        private void Swap(KioskPage page, WebView2 view, string title, int holdSeconds)
        {
            _current = page;
            _bar.SetPageTitle(title);

            _curtain.Sweep(
                () =>
                {
                    // Behind the curtain: only the page about to be shown is on screen at all.
                    view.Visible = true;
                    foreach (var other in new[] { _web, _graphWeb, _signageWeb })
                        if (other != null && other != view) other.Visible = false;
                    view.BringToFront();
                    _bar.BringToFront();
                },
                () =>
                {
                    try { view.CoreWebView2?.ExecuteScriptAsync("window.vantageReveal && window.vantageReveal()"); }
                    catch (Exception ex) { Log.Write("Could not start the page animation", ex); }
                });

            _cycleTimer.Interval = holdSeconds * 1000;
        }

        /// <summary>Displays today's energy graph, and waits for the page to announce it has drawn it.</summary>
        private async Task<bool> PrepareGraphAsync()
        {
            if (_graphWeb?.CoreWebView2 == null)
                return false;

            _graphReady = false;

            try
            {
                var day = await EnergyDataService.GetTodayAsync(_session.Username, _session.SiteLocation);
                if (_exiting || IsDisposed || _graphWeb?.CoreWebView2 == null)
                    return false;

                var folder = Path.Combine(SignageLibrary.WebRoot, "graph");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "graph.html"),
                    GraphPage.Build(day, _session.Username), System.Text.Encoding.UTF8);

                _graphWeb.CoreWebView2.Navigate("https://vantage.local/graph/graph.html?v=" +
                    DateTime.UtcNow.Ticks.ToString());

                return await WaitFor(() => _graphReady, "energy graph");
            }
            catch (Exception ex)
            {
                Log.Write("Could not prepare the energy graph", ex);
                return false;
            }
        }

        /// <summary>Displays digital signage, and waits for it to announce it is ready.</summary>
        private async Task<bool> PrepareSignageAsync()
        {
            if (_signageWeb?.CoreWebView2 == null)
                return false;

            _signageReady = false;
            _signagePassDone = false;

            try
            {
                var library = SignageLibrary.Load();
                if (!library.HasPlayableItems)
                    return false;

                var site = string.IsNullOrWhiteSpace(_session.SiteLocation) ? _session.Username : _session.SiteLocation;
                File.WriteAllText(Path.Combine(SignageLibrary.SignageFolder, "signage.html"),
                    SignagePage.Build(library, _settings, site), System.Text.Encoding.UTF8);

                _signageWeb.CoreWebView2.Navigate("https://vantage.local/signage/signage.html?v=" +
                    DateTime.UtcNow.Ticks.ToString());

                // Signage gets longer to load its media.
                return await WaitFor(() => _signageReady, "signage", seconds: 12);
            }
            catch (Exception ex)
            {
                Log.Write("Could not prepare the signage page", ex);
                return false;
            }
        }

        /// <summary>Waits for a page's own "I'm ready" message, giving up after a few seconds.</summary>
        private async Task<bool> WaitFor(Func<bool> ready, string what, int seconds = 6)
        {
            for (var i = 0; i < seconds * 20 && !ready(); i++)
            {
                if (_exiting) return false;
                await Task.Delay(50);
            }

            if (!ready())
                Log.Write("The " + what + " page was not ready in time; staying on the current page");

            return ready();
        }

        /// <summary>
        /// Messages from the local pages (graph/, signage/) are plain signals:
        /// graph/signage ready, signage pass finished, and the keyboard relay.
        /// </summary>
        private void OnLocalPageMessage(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            string message;
            try { message = e.TryGetWebMessageAsString(); } catch (Exception) { return; }

            switch (message)
            {
                case "vantage:graph-ready":
                    _graphReady = true;
                    break;

                case "vantage:signage-ready":
                    _signageReady = true;
                    break;

                case "vantage:signage-done":
                    // The signage has had its share — move on rather than waiting out the timer.
                    if (_current == KioskPage.Signage && !_signagePassDone)
                    {
                        _signagePassDone = true;
                        _cycleTimer.Stop();
                        _cycleTimer.Start();
                        BeginInvoke((Action)(async () => await OnCycleTickAsync()));
                    }
                    break;

                case "vantage:exit":
                    RequestExitAsync();
                    break;

                case "vantage:reload":
                    Reload();
                    break;

                case "vantage:chrome":
                    ShowChrome();
                    break;
            }
        }

        private void OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Stay on the PRINOVIO Connect site.
            Uri uri;
            if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out uri))
                return;

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                e.Cancel = true;
                return;
            }

            if (!string.Equals(uri.Host, new Uri(AppInfo.BaseUrl).Host, StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
                Log.Write("Blocked off-site navigation to " + uri.Host);
            }
        }

        private void OnNewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // No popups, no second windows — load the request in place instead.
            e.Handled = true;
            if (!string.IsNullOrEmpty(e.Uri))
                _web.CoreWebView2.Navigate(e.Uri);
        }

        private void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // A post to /KioskSession.ashx 404s when the handler hasn't been deployed —
            // there's no point posting to it again later in this load.
            var sessionPost = _sessionPostPending;
            _sessionPostPending = false;
            if (sessionPost && !e.IsSuccess && e.HttpStatusCode == 404)
            {
                _sessionHandlerMissing = true;
                Log.Write("KioskSession.ashx is not deployed on " + HostOf(_url) +
                    "; falling back to the website login form");
                _web.CoreWebView2.Navigate(_url);
                return;
            }

            // If the site has kicked us to its login page, the session cookie didn't take.
            if (e.IsSuccess && IsLoginPage(_web.CoreWebView2.Source))
            {
                _retries = 0;
                _bar.SetConnected(true);
                HandleLoginPageAsync();
                return;
            }

            if (e.IsSuccess)
            {
                _retries = 0;
                _loginAttempts = 0;
                _awaitingCaptcha = false;
                _triedSessionHandler = false;

                // Only show the dashboard when it is the page currently in the rotation.
                if (_current == KioskPage.Dashboard)
                    _web.Visible = true;
                _overlay.Visible = false;
                _bar.SetConnected(true);
                StartCycling();
            }
            else
            {
                _retries++;
                _bar.SetConnected(false);
                _overlay.ShowError("Lost connection to the dashboard",
                    "Vantage can't reach " + HostOf(_url) + " right now. It will keep trying — attempt " +
                    _retries + ".", retrying: true);
                _overlay.Visible = true;
                _overlay.BringToFront();
                _bar.BringToFront();
                _retryTimer.Start();

                Log.Write("Dashboard navigation failed: " + e.WebErrorStatus);
            }
        }

        private static bool IsLoginPage(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                   uri.AbsolutePath.EndsWith("/ClientLogin.aspx", StringComparison.OrdinalIgnoreCase);
        }

        private async Task HandleLoginPageAsync()
        {
            if (_exiting || _web?.CoreWebView2 == null) return;

            // KioskSession.ashx says what went wrong in the redirect back to the login page.
            // Checked before anything else, because a refused sign-in and a captcha are not the
            // same problem.
            var outcome = VantageOutcome(_web.CoreWebView2.Source);

            if (outcome == "refused")
            {
                _awaitingCaptcha = false;

                // The password isn't accepted, so there's nothing to retry. Say what's actually wrong.
                Log.Write("KioskSession.ashx refused the sign-in for " + _session.Username);

                ShowLoginProblem();
                return;
            }

            if (outcome == "busy" || outcome == "unavailable")
            {
                _awaitingCaptcha = false;
                // Worth asking again — the failure isn't about what was sent.
                _triedSessionHandler = false;

                Log.Write("KioskSession.ashx could not sign in right now (" + VantageOutcome(_web.CoreWebView2.Source) + ")");

                _bar.SetConnected(false);
                _overlay.ShowError("Waiting for the PRINOVIO Connect website",
                    "The website couldn't open a session just now. Vantage will keep trying.", retrying: false);
                _overlay.Visible = true;
                _overlay.BringToFront();
                _retryTimer.Start();
                return;
            }

            // Where the website password is held, the credentials are posted to the website's own
            // /KioskSession.ashx handler. When it isn't deployed, the website answers 404 and the
            // in-page login form handles it instead.
            if (!string.IsNullOrEmpty(_webPassword) && !_sessionHandlerMissing && !_triedSessionHandler)
            {
                _triedSessionHandler = true;
                StartKioskSession();
                return;
            }

            if (_triedSessionHandler && !_sessionHandlerMissing)
            {
                // The handler sent the browser back, but the dashboard then decided we weren't
                // logged in.
                Log.Write("KioskSession.ashx signed in, but the dashboard still asked for a login. " +
                    "Bring StartSession in KioskSession.ashx.cs in line with ClientLogin.aspx.cs");
            }

            if (string.IsNullOrEmpty(_webPassword) || _loginAttempts >= MaxLoginAttempts)
            {
                _awaitingCaptcha = false;
                Log.Write(string.IsNullOrEmpty(_webPassword)
                    ? "Dashboard asked for a website login, but no password is held for this session"
                    : "Website login refused after " + _loginAttempts + " attempts; waiting for the operator");
                ShowLoginProblem();
                return;
            }

            _loginAttempts++;

            string result;
            try
            {
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                var script = "(" + LoginFormScript + ")(" +
                    serializer.Serialize(_session.Username) + "," +
                    serializer.Serialize(_webPassword) + ")";
                var json = await _web.CoreWebView2.ExecuteScriptAsync(script);
                result = serializer.Deserialize<string>(json);
            }
            catch (Exception ex)
            {
                Log.Write("Could not drive the website login form", ex);
                result = null;
            }

            if (result == "submitted")
            {
                // The site logs in and redirects to the dashboard. Keep the
                // overlay up until the dashboard actually loads.
                _awaitingCaptcha = false;
                _overlay.Headline = "Signing in to your dashboard";
                _overlay.Detail = "Connecting to " + HostOf(_url) + "…";
                _overlay.Visible = true;
                _overlay.BringToFront();
                Log.Write("Submitted the website login form for " + _session.Username);
            }
            else if (result == "captcha")
            {
                // Wait for the site's own reCAPTCHA token, then submit — see LoginFormScript.
                _awaitingCaptcha = true;

                // Somebody has to tick the box, so put the sign-in screen in front of them
                // with the controls back on screen — whatever page it interrupted.
                _current = KioskPage.Dashboard;
                _web.Visible = true;
                foreach (var other in new[] { _graphWeb, _signageWeb })
                    if (other != null) other.Visible = false;
                _web.BringToFront();
                _overlay.Visible = false;
                ShowChrome();
                _bar.SetPageTitle("Tick “I'm not a robot” to connect this screen");

                Log.Write("Website login needs a captcha; waiting for someone to tick it");
            }
            else
            {
                _awaitingCaptcha = false;

                // There's no login form to fill — show the page as it is rather than hiding it.
                _web.Visible = true;
                _overlay.Visible = false;
                Log.Write("Website login form not recognised (" + (result ?? "no result") + ")");
            }
        }

        /// <summary>
        /// Signs the kiosk account in through the website's own /KioskSession.ashx handler, which
        /// then sends the browser on to the dashboard.
        /// </summary>
        private void StartKioskSession()
        {
            try
            {
                var body = "username=" + Uri.EscapeDataString(_session.Username) +
                           "&password=" + Uri.EscapeDataString(_webPassword);

                var request = _web.CoreWebView2.Environment.CreateWebResourceRequest(
                    AppInfo.SessionUrl, "POST",
                    new MemoryStream(System.Text.Encoding.UTF8.GetBytes(body)),
                    "Content-Type: application/x-www-form-urlencoded");

                _overlay.Headline = "Signing in to your dashboard";
                _overlay.Detail = "Connecting to " + HostOf(_url) + "…";
                _overlay.Visible = true;
                _overlay.BringToFront();

                _sessionPostPending = true;
                _web.CoreWebView2.NavigateWithWebResourceRequest(request);
            }
            catch (Exception ex)
            {
                _sessionPostPending = false;
                _sessionHandlerMissing = true;
                Log.Write("Could not post to the kiosk session handler; falling back to the login form", ex);
                _web.CoreWebView2.Navigate(_url);
            }
        }

        /// <summary>The outcome KioskSession.ashx reports in its "vantage" query value, or null.</summary>
        private static string VantageOutcome(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) return null;

            foreach (var pair in uri.Query.TrimStart('?').Split('&'))
            {
                if (pair.StartsWith("vantage=", StringComparison.OrdinalIgnoreCase))
                    return Uri.UnescapeDataString(pair.Substring("vantage=".Length)).ToLowerInvariant();
            }
            return null;
        }

        /// <summary>
        /// The website won't accept the kiosk's sign-in. Nothing is retried automatically;
        /// the operator can press Refresh or exit and sign in again.
        /// </summary>
        private void ShowLoginProblem()
        {
            _bar.SetConnected(false);
            _overlay.ShowError("Couldn't sign in to the dashboard",
                "The PRINOVIO Connect website didn't accept the sign-in for " + _session.Username +
                ". Press Refresh (or F5) to try again, or exit the kiosk and sign in again.",
                retrying: false);
            _overlay.Visible = true;
            _overlay.BringToFront();
            _bar.BringToFront();
        }

        private void OnProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            Log.Write("WebView2 process failed: " + e.ProcessFailedKind);
            _overlay.ShowError("Display engine restarted",
                "The dashboard view stopped unexpectedly and is being reloaded.", retrying: true);
            _overlay.Visible = true;
            _overlay.BringToFront();
            _retryTimer.Start();
        }

        private void Reload()
        {
            _retryTimer.Stop();
            _loginAttempts = 0;
            _triedSessionHandler = false;

            // While the overlay is up the dashboard itself is down, whichever page is on screen.
            if (_current == KioskPage.Graph && !_overlay.Visible)
            {
                _ = PrepareGraphAsync();
                return;
            }

            if (_current == KioskPage.Signage && !_overlay.Visible)
            {
                _ = PrepareSignageAsync();
                return;
            }

            if (_web?.CoreWebView2 == null) return;
            _overlay.Headline = "Reloading your dashboard";
            _overlay.Detail = "Connecting to " + HostOf(_url) + "…";
            _overlay.Visible = true;
            _overlay.BringToFront();
            _bar.BringToFront();
            _web.CoreWebView2.Navigate(_url);
        }

        // ---- Top bar: hidden until the operator hovers the top edge ----

        private void ShowChrome()
        {
            _bar.Visible = true;
            _bar.BringToFront();
            _barShownAt = DateTime.UtcNow;
        }

        private void UpdateChromeVisibility()
        {
            if (_exiting || !Visible) return;

            var pointer = Cursor.Position;
            var inTopEdge = Bounds.Contains(pointer) && pointer.Y <= Bounds.Top + 56;

            if (inTopEdge)
            {
                if (!_bar.Visible) ShowChrome();
                _barShownAt = DateTime.UtcNow;
            }
            else if (_bar.Visible && (DateTime.UtcNow - _barShownAt).TotalSeconds > 3)
            {
                _bar.Visible = false;
            }

            _bar.SetClock(DateTime.Now);
        }

        // ---- Exit ----

        private async Task RequestExitAsync()
        {
            if (_exiting) return;

            // On a public screen the Exit button and Ctrl+Alt+X would hand the whole window back,
            // so when the exit is locked they ask for the unlock password first.
            if (_settings.LockKioskExit && !string.IsNullOrEmpty(_unlockVerifier))
            {
                ShowChrome();
                using (var unlock = new UnlockForm(_session.Username, _unlockVerifier))
                {
                    if (unlock.ShowDialog(this) != DialogResult.OK) return;
                }
            }

            _exiting = true;
            Log.Write("Kiosk closed by " + _session.Username);

            // Let the Shown handler finish before the dialog result unwinds Run().
            await Task.Yield();

            DialogResult = DialogResult.OK;
            Close();
        }

        // ---- Sleep prevention ----

        private void KeepAwake(bool on)
        {
            if (!_settings.PreventSleep) return;
            try
            {
                const uint EsContinuous = 0x80000000;
                const uint EsSystemRequired = 0x00000001;
                const uint EsDisplayRequired = 0x00000002;
                SetThreadExecutionState(on ? (EsContinuous | EsSystemRequired | EsDisplayRequired) : EsContinuous);
            }
            catch (Exception ex)
            {
                Log.Write("Could not change the sleep setting", ex);
            }
        }

        private static string HostOf(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.Host : url;
        }
    }
}
