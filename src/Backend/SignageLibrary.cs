/*
 * Keeps the site's signage playlist. Copies of the photos and videos live in a media folder under
 * the kiosk's web root, and their order and options live in signage.json in the data folder. Add,
 * Remove and Move change the in-memory Items list at once, and Add and Remove also change the
 * media folder straight away. The list reaches disk only when Save is called. The folder
 * properties create their folders each time they are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace connect_kiosk.Backend
{
    /// <summary>One photo or video in the signage rotation.</summary>
    internal class SignageItem
    {
        /// <summary>The copy's name inside the media folder.</summary>
        public string File { get; set; }

        /// <summary>The original file name, as the operator knows it.</summary>
        public string Title { get; set; }
        public bool IsVideo { get; set; }

        /// <summary>How long a photo stays up; 0 takes the photo time from the settings.</summary>
        public int Seconds { get; set; }
        /// <summary>
        /// A disabled item stays in the list but doesn't count toward HasPlayableItems.
        /// </summary>
        public bool Enabled { get; set; } = true;
    }

    /// <summary>
    /// The site's own photos and videos, copied into Vantage's folder, in the order they play.
    /// </summary>
    internal class SignageLibrary
    {
        /// <summary>
        /// A file-dialog filter whose extensions are ImageTypes and VideoTypes together.
        /// </summary>
        public const string SupportedFilter =
            "Photos and videos|*.jpg;*.jpeg;*.png;*.gif;*.bmp;*.webp;*.mp4;*.webm;*.m4v;*.mov";

        private static readonly string[] ImageTypes = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };
        private static readonly string[] VideoTypes = { ".mp4", ".webm", ".m4v", ".mov" };

        public List<SignageItem> Items { get; private set; } = new List<SignageItem>();

        /// <summary>The folder the kiosk serves as https://vantage.local/.</summary>
        public static string WebRoot
        {
            get { return Folder(Path.Combine(AppInfo.DataDirectory, "web")); }
        }

        /// <summary>Holds signage.html, with the copies in its media folder beside it.</summary>
        public static string SignageFolder
        {
            get { return Folder(Path.Combine(WebRoot, "signage")); }
        }

        private static string MediaFolder
        {
            get { return Folder(Path.Combine(SignageFolder, "media")); }
        }

        private static string ListPath
        {
            get { return Path.Combine(AppInfo.DataDirectory, "signage.json"); }
        }

        public bool HasPlayableItems
        {
            get
            {
                string media = MediaFolder;
                // An item counts only if it is enabled and its copy still exists, so a list whose
                // files were deleted reports nothing to play.
                return Items.Any(i => i.Enabled && System.IO.File.Exists(Path.Combine(media, i.File)));
            }
        }

        public static SignageLibrary Load()
        {
            var library = new SignageLibrary();
            try
            {
                if (System.IO.File.Exists(ListPath))
                {
                    // A missing file gives an empty library. An unreadable file is logged and also
                    // gives an empty library.
                    library.Items = new JavaScriptSerializer().Deserialize<List<SignageItem>>(
                        System.IO.File.ReadAllText(ListPath, Encoding.UTF8)) ?? new List<SignageItem>();
                }
            }
            catch (Exception ex)
            {
                Log.Write("The signage list could not be read", ex);
            }
            return library;
        }

        public void Save()
        {
            // Writes only the order and options, since Add has already put the media copies in
            // place.
            System.IO.File.WriteAllText(ListPath, new JavaScriptSerializer().Serialize(Items), Encoding.UTF8);
        }

        /// <summary>Copies a photo or video in; null when it is neither.</summary>
        public SignageItem Add(string path)
        {
            // Lowercased, so a .JPG file is accepted as .jpg.
            string type = Path.GetExtension(path).ToLowerInvariant();
            bool video = VideoTypes.Contains(type);
            if (!video && !ImageTypes.Contains(type))
                return null;

            // The copy gets a fresh GUID name with the original extension, so two files with the
            // same name never clash. The original name is kept as Title.
            var item = new SignageItem
            {
                File = Guid.NewGuid().ToString("N") + type,
                Title = Path.GetFileName(path),
                IsVideo = video
            };
            // Copied before the item joins the list, so a failed copy throws and leaves Items
            // unchanged.
            System.IO.File.Copy(path, Path.Combine(MediaFolder, item.File));
            Items.Add(item);
            return item;
        }

        public void Remove(SignageItem item)
        {
            // The item leaves the list even if its copy can't be deleted; that failure is only
            // logged.
            Items.Remove(item);
            try
            {
                System.IO.File.Delete(Path.Combine(MediaFolder, item.File));
            }
            catch (Exception ex)
            {
                Log.Write("Could not delete the signage copy " + item.File, ex);
            }
        }

        public void Move(SignageItem item, int delta)
        {
            int from = Items.IndexOf(item);
            // A negative delta moves the item towards the front. Example: with four items, moving
            // the third by −1 puts it at index 1. A move past either end, or of an item not in the
            // list, changes nothing.
            int to = from + delta;
            if (from < 0 || to < 0 || to >= Items.Count)
                return;

            Items.RemoveAt(from);
            Items.Insert(to, item);
        }

        private static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
