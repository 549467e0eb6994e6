/*
 * Checks the signage library alone: which files it accepts, how Move keeps positions inside the
 * list, and that order and the Enabled flag survive Save and Load. It also checks that the built
 * page lists only enabled items, with the image time taken from the settings.
 */
using System.IO;
using connect_kiosk.Backend;
using connect_kiosk.Branding;
using Xunit;

namespace connect_kiosk.Tests
{
    public class SignageTests : KioskTest
    {
        /// <summary>
        /// Writes a file whose content is its own name into the test's data folder and returns the
        /// path for Add to copy.
        /// </summary>
        private string Original(string name)
        {
            Directory.CreateDirectory(DataHome);
            string path = Path.Combine(DataHome, name);
            File.WriteAllText(path, name);
            return path;
        }

        [Fact]
        public void LibraryTakesOnlyMediaKeepsItsOrderAndBuildsTheSignagePage()
        {
            SignageLibrary library = SignageLibrary.Load();
            // A .txt file is refused with null, while extensions are matched regardless of case,
            // as poster.PNG and tour.MOV show.
            Assert.Null(library.Add(Original("notes.txt")));
            SignageItem photo = library.Add(Original("poster.PNG"));
            SignageItem video = library.Add(Original("tour.MOV"));
            Assert.False(photo.IsVideo);
            Assert.True(video.IsVideo);

            // Moving the first item up, or the last item down by five, leaves the order unchanged,
            // so Move never leaves the list.
            library.Move(photo, -1);
            library.Move(video, 5);
            Assert.Equal(new[] { photo, video }, library.Items);
            library.Move(video, -1);
            Assert.Equal(new[] { video, photo }, library.Items);

            video.Enabled = false;
            library.Save();
            SignageLibrary reloaded = SignageLibrary.Load();
            Assert.Equal(new[] { "tour.MOV", "poster.PNG" }, reloaded.Items.ConvertAll(i => i.Title));
            Assert.False(reloaded.Items[0].Enabled);

            string page = SignagePage.Build(reloaded, new LocalSettings { SignageImageSeconds = 9 }, "Test Site");
            Assert.Contains("\"src\":\"media/" + photo.File + "\",\"video\":false,\"seconds\":9", page);
            Assert.DoesNotContain(video.File, page);

            // A copy that has gone leaves nothing to play.
            File.Delete(Path.Combine(SignageLibrary.SignageFolder, "media", photo.File));
            Assert.False(reloaded.HasPlayableItems);
        }
    }
}
