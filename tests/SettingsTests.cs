/*
 * Exercises the settings dialog from end to end. One test opens it from the sign-in window and
 * shows that Cancel leaves the saved settings untouched. It then shows that Save writes page
 * rotation, dashboard time, signage fit, the remembered sign-in and startup registration. The
 * other test drops files on the dialog and follows the copied media through reordering, removal
 * and switching off. Both read results back through LocalSettings, SavedLogin and SignageLibrary,
 * so they check what was stored and not only what the controls show.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using connect_kiosk.Backend;
using connect_kiosk.Branding;
using connect_kiosk.Forms;
using Xunit;

namespace connect_kiosk.Tests
{
    public class SettingsTests : KioskTest
    {
        /// <summary>
        /// Finds a check box anywhere under root by its exact caption; Find throws when none
        /// matches, so a changed caption fails the test at once.
        /// </summary>
        private static PrinovioCheckBox Check(Control root, string text)
        {
            return Ui.Find<PrinovioCheckBox>(root, c => c.Text == text);
        }

        [Fact]
        public void SaveKeepsTheChangesAndCancelDropsThem()
        {
            // Startup registration is cleared first, so the later IsEnabled check passes only if
            // Save set it. The finally block clears it again because Dispose does not reset it.
            StartupRegistration.Set(false);
            // A remembered username and a saved login are set up so that unticking the option
            // later has something to undo.
            new LocalSettings { RememberUsername = true }.Save();
            SavedLogin.Save("Test.Kiosk", Password);
            // Out of reach, so the remembered sign-in waits rather than opening the kiosk.
            SecureConfig.WriteVault(UnreachableDb);

            try
            {
                Ui.Run(() => new Form1(), async form =>
                {
                    SettingsForm settings = null;
                    Ui.Click(Ui.Button(form, "Settings"));
                    await Ui.Until(() => (settings = Ui.Open<SettingsForm>()) != null, "Settings");
                    Ui.Click(Check(settings, "Rotate between pages"));
                    Ui.Click(Ui.Button(settings, "Cancel"));
                    await Ui.Until(() => settings.IsDisposed, "Settings to close");
                    // Cancel discarded the toggled rotation, so the stored setting is still on.
                    Assert.True(LocalSettings.Load().CyclePages);

                    Ui.Click(Ui.Button(form, "Settings"));
                    await Ui.Until(() => (settings = Ui.Open<SettingsForm>()) != null, "Settings");
                    Ui.Click(Check(settings, "Rotate between pages"));
                    Ui.Click(Check(settings, "Remember the sign-in and open the dashboard automatically"));
                    Ui.Click(Check(settings, "Open Vantage automatically when this PC starts"));

                    // Typed below its bounds, the time stays at the least it allows.
                    Ui.Find<TextBox>(Ui.Private<PrinovioNumeric>(settings, "_dashSeconds")).Text = "2";
                    PrinovioSegment fit = Ui.Private<PrinovioSegment>(settings, "_fit");
                    // The click lands 20 px from the right edge at mid-height, which picks the
                    // rightmost segment; the assertions below expect that choice to be saved as
                    // contain.
                    Ui.Protected(fit, typeof(Control), "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, fit.Width - 20, fit.Height / 2, 0));

                    Ui.Click(Ui.Button(settings, "Save"));
                    await Ui.Until(() => settings.IsDisposed, "Settings to close");

                    LocalSettings saved = LocalSettings.Load();
                    Assert.False(saved.CyclePages);
                    // The 2 typed earlier was saved as 5, so 5 is the least the field allows.
                    Assert.Equal(5, saved.DashboardSeconds);
                    Assert.Equal("contain", saved.SignageFit);
                    // Unticking the remember option clears the stored flag, the check box on the
                    // sign-in window and the saved credentials.
                    Assert.False(saved.RememberUsername);
                    Assert.False(Ui.Private<PrinovioCheckBox>(form, "chkRemember").Checked);
                    string username, password;
                    Assert.False(SavedLogin.TryLoad(out username, out password));
                    Assert.True(StartupRegistration.IsEnabled);
                });
            }
            finally
            {
                StartupRegistration.Set(false);
            }
        }

        [Fact]
        public void DroppedPhotosAndVideosAreCopiedOrderedSwitchedOffAndRemoved()
        {
            // The originals are written outside the signage folder, so deleting one later shows
            // that the library kept its own copy.
            Directory.CreateDirectory(DataHome);
            string photo = Path.Combine(DataHome, "Open day.jpg"), video = Path.Combine(DataHome, "Briefing.mp4");
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
            File.WriteAllBytes(video, new byte[] { 4, 5, 6 });

            Ui.Run(() => new SettingsForm(LocalSettings.Load()), async settings =>
            {
                var drop = new DataObject(DataFormats.FileDrop, new[] { photo, video });
                // The protected OnDragDrop is called directly with a FileDrop payload, as a real
                // drop would call it; each of the two files must get its own row.
                Ui.Protected(settings, typeof(Control), "OnDragDrop", new DragEventArgs(drop, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
                Panel list = Ui.Private<Panel>(settings, "_mediaList");
                Assert.Equal(2, list.Controls.OfType<MediaRow>().Count());

                // The originals may move: the kiosk plays its own copies.
                File.Delete(photo);
                Assert.True(SignageLibrary.Load().HasPlayableItems);

                // Rows are told apart through their private _item, because only the video row's
                // item reports IsVideo.
                MediaRow videoRow = list.Controls.OfType<MediaRow>().Single(r => Ui.Private<SignageItem>(r, "_item").IsVideo);
                Ui.Click(Ui.Button(videoRow, "▲"));
                // The video moves to the first position because the photo was dropped first.
                await Ui.Until(() => SignageLibrary.Load().Items[0].Title == "Briefing.mp4", "the video to move up");

                MediaRow photoRow = list.Controls.OfType<MediaRow>().Single(r => !Ui.Private<SignageItem>(r, "_item").IsVideo);
                Ui.Click(Ui.Button(photoRow, "Remove"));
                await Ui.Until(() => SignageLibrary.Load().Items.Count == 1, "the photo to go");
                // Removing a row also deletes its copied file, so only the video's copy is left in
                // the media folder.
                Assert.Single(Directory.GetFiles(Path.Combine(SignageLibrary.SignageFolder, "media")));

                videoRow = list.Controls.OfType<MediaRow>().Single();
                Ui.Click(Check(videoRow, "On"));
                // With its one remaining item switched off, the library has nothing to play even
                // though the file is still present.
                await Ui.Until(() => !SignageLibrary.Load().HasPlayableItems, "the video to be switched off");
            });
        }
    }
}
