/*
 * Drives the sign-in window against the test database and checks six cases. A good login opens the
 * kiosk, and the kiosk's exit password leads back to sign-in. A bad login is refused and forgets
 * the saved login. An unreachable server holds the sign-in button, and a remembered login opens
 * the kiosk once the server answers. F1 opens help. Each test starts Form1 through Ui.Run and
 * waits with Ui.Until on visible state, such as the status pill, the notice bar or the open forms,
 * because link checks and sign-in finish asynchronously.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using connect_kiosk.Backend;
using connect_kiosk.Branding;
using connect_kiosk.Forms;
using Xunit;

namespace connect_kiosk.Tests
{
    public class SignInTests : KioskTest
    {
        /// <summary>
        /// Read through the private field name rather than by caption, because the button's text
        /// changes while the window waits for a connection.
        /// </summary>
        private static PrinovioButton SignInButton(Form1 form)
        {
            return Ui.Private<PrinovioButton>(form, "btnSignIn");
        }

        [Fact]
        public void SigningInOpensTheKioskAndItsPasswordLeadsBackToTheSignInWindow()
        {
            Ui.Run(() => new Form1(), async form =>
            {
                // Waits for the link check to report success first; the unreachable-server test
                // shows that the button is held until then.
                await Ui.Until(() => Ui.Find<StatusPill>(form).Text.StartsWith("Connected"), "the link check");

                // The name is typed in lower case, but LastUsername is checked later as
                // Test.Kiosk, so the stored spelling comes from the account and not from the
                // typing.
                Ui.Field(form, "USERNAME").Text = "test.kiosk";
                Ui.Field(form, "PASSWORD").Text = Password;
                Ui.Click(SignInButton(form));

                // No Edge WebView2 Runtime here, so the kiosk opens on its own screen.
                KioskForm kiosk = null;
                await Ui.Until(() => (kiosk = Ui.Open<KioskForm>()) != null
                    && Ui.Find<KioskOverlay>(kiosk).Headline == "Display engine unavailable", "the kiosk");
                // The sign-in window hides while the kiosk is up.
                Assert.False(form.Visible);

                // Here Ctrl+Alt+X opens an unlock dialog instead of leaving at once. The
                // remembered-login test saves LockKioskExit as false and leaves straight away.
                Ui.Press(kiosk, Keys.Control | Keys.Alt | Keys.X);
                UnlockForm unlock = null;
                await Ui.Until(() => (unlock = Ui.Open<UnlockForm>()) != null, "the unlock dialog");
                Ui.Field(unlock, "PASSWORD").Text = "wrong-password";
                Ui.Click(Ui.Button(unlock, "Unlock"));
                await Ui.Until(() => Ui.Find<NoticeBar>(unlock).Kind == NoticeKind.Error, "the refusal");
                // A wrong password leaves the kiosk open.
                Assert.NotNull(Ui.Open<KioskForm>());

                Ui.Field(unlock, "PASSWORD").Text = Password;
                Ui.Click(Ui.Button(unlock, "Unlock"));
                await Ui.Until(() => Ui.Open<KioskForm>() == null && form.Visible, "the sign-in window");
                Assert.Equal("Test.Kiosk", LocalSettings.Load().LastUsername);
            });
        }

        [Fact]
        public void PasswordFieldShowsItsPlaceholderUntilTypedAndTheEyeMasksItAgain()
        {
            Ui.Run(() => new Form1(), form =>
            {
                PrinovioTextField field = Ui.Field(form, "PASSWORD");
                Label placeholder = Ui.Find<Label>(field, l => l.Text == "Your password");
                Assert.True(placeholder.Visible);
                // A lower child index is nearer the front in WinForms, so the placeholder label is
                // drawn over the input box.
                Assert.True(field.Controls.GetChildIndex(placeholder) < field.Controls.GetChildIndex(field.Input));

                field.Text = Password;
                Assert.False(placeholder.Visible);

                // Two presses at the same point near the bottom-right corner toggle the masking
                // off and then on again.
                var eye = new MouseEventArgs(MouseButtons.Left, 1, field.Width - 20, field.Height - 20, 0);
                Ui.Protected(field, typeof(Control), "OnMouseDown", eye);
                Assert.False(field.Input.UseSystemPasswordChar);
                Ui.Protected(field, typeof(Control), "OnMouseDown", eye);
                Assert.True(field.Input.UseSystemPasswordChar);
                // This script has nothing to await, so it hands Run a completed task.
                return Task.CompletedTask;
            });
        }

        [Fact]
        public void RefusedSignInSaysWhyAndForgetsTheRememberedLogin()
        {
            // A saved login exists before the refusal, so the test can show that the refusal
            // removes it.
            SavedLogin.Save("Test.Kiosk", Password);
            Ui.Run(() => new Form1(), async form =>
            {
                await Ui.Until(() => Ui.Find<StatusPill>(form).Text.StartsWith("Connected"), "the link check");
                Ui.Field(form, "USERNAME").Text = "Test.Kiosk";
                Ui.Field(form, "PASSWORD").Text = "wrong-password";
                Ui.Click(SignInButton(form));

                NoticeBar notice = Ui.Find<NoticeBar>(form);
                await Ui.Until(() => notice.Kind == NoticeKind.Error, "the refusal");
                Assert.Contains("don't match", notice.Text);
                // The refusal also empties the password box.
                Assert.Equal(string.Empty, Ui.Field(form, "PASSWORD").Text);
                Assert.Null(Ui.Open<KioskForm>());

                string username, password;
                Assert.False(SavedLogin.TryLoad(out username, out password));
            });
        }

        [Fact]
        public void UnreachableServerHoldsTheSignInButton()
        {
            // The vault now points at the same database on a port where nothing answers, so the
            // link check fails.
            SecureConfig.WriteVault(UnreachableDb);
            Ui.Run(() => new Form1(), async form =>
            {
                StatusPill pill = Ui.Find<StatusPill>(form);
                await Ui.Until(() => pill.Text == "PRINOVIO server unreachable", "the link check");
                Assert.False(SignInButton(form).Enabled);
                Assert.Equal("Waiting for connection…", SignInButton(form).Text);
                Assert.Equal(NoticeKind.Info, Ui.Find<NoticeBar>(form).Kind);
                Assert.Contains("can't be reached", Ui.Find<NoticeBar>(form).Text);
            });
        }

        [Fact]
        public void RememberedLoginOpensTheKioskOnceTheServerAnswers()
        {
            // LockKioskExit set to false is what lets the final Ctrl+Alt+X leave without the
            // unlock dialog.
            new LocalSettings { RememberUsername = true, LastUsername = "Test.Kiosk", LockKioskExit = false }.Save();
            SavedLogin.Save("Test.Kiosk", Password);
            SecureConfig.WriteVault(UnreachableDb);

            Ui.Run(() => new Form1(), async form =>
            {
                NoticeBar notice = Ui.Find<NoticeBar>(form);
                await Ui.Until(() => notice.Text.StartsWith("Will open the dashboard automatically"), "the armed open");
                Assert.Null(Ui.Open<KioskForm>());

                // The next connection check finds the server and opens the kiosk by itself.
                SecureConfig.WriteVault(TestDb);
                KioskForm kiosk = null;
                await Ui.Until(() => (kiosk = Ui.Open<KioskForm>()) != null, "the automatic open");

                // With the exit unlocked, Ctrl+Alt+X leaves without asking.
                Ui.Press(kiosk, Keys.Control | Keys.Alt | Keys.X);
                await Ui.Until(() => Ui.Open<KioskForm>() == null && form.Visible, "the sign-in window");
            });
        }

        [Fact]
        public void HelpShowsTheConnectionAndTheLog()
        {
            Ui.Run(() => new Form1(), async form =>
            {
                await Ui.Until(() => Ui.Find<StatusPill>(form).Text.StartsWith("Connected"), "the link check");
                Ui.Press(form, Keys.F1);

                HelpForm help = null;
                await Ui.Until(() => (help = Ui.Open<HelpForm>()) != null, "the help window");
                // Only the direct labels of the help form's first control are read; labels nested
                // deeper are not searched.
                string[] texts = help.Controls[0].Controls.OfType<Label>().Select(l => l.Text).ToArray();
                Assert.Contains(texts, t => t.StartsWith("Connected to PRINOVIO Connect"));
                Assert.Contains(texts, t => t.Contains(Log.Path));

                Ui.Press(help, Keys.Escape);
                // Disposed once ShowDialog has returned; leaving the open forms comes before that.
                await Ui.Until(() => help.IsDisposed, "help to close");
            });
        }
    }
}
