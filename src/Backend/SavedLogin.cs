/*
 * Keeps one username and password on disk, encrypted with Windows DPAPI for the current user, so
 * only this Windows account on this PC can read them back. Save overwrites any earlier pair,
 * TryLoad returns the pair or false, and Clear removes the file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace connect_kiosk.Backend
{
    /// <summary>
    /// The remembered sign-in, encrypted for this Windows user on this PC only, so the kiosk
    /// can open by itself after a restart.
    /// </summary>
    internal static class SavedLogin
    {
        /// <summary>
        /// Passed to both Protect and Unprotect, so changing it makes every existing file
        /// unreadable.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("PRINOVIO Connect Vantage sign-in");

        private static string FilePath
        {
            get { return Path.Combine(AppInfo.DataDirectory, "signin.bin"); }
        }

        public static void Save(string username, string password)
        {
            // Stored as a two-element JSON array, with the username first.
            string json = new JavaScriptSerializer().Serialize(new[] { username, password });
            File.WriteAllBytes(FilePath, ProtectedData.Protect(Encoding.UTF8.GetBytes(json), Entropy,
                DataProtectionScope.CurrentUser));
        }

        public static bool TryLoad(out string username, out string password)
        {
            username = null;
            password = null;
            try
            {
                if (!File.Exists(FilePath))
                    return false;

                byte[] plain = ProtectedData.Unprotect(File.ReadAllBytes(FilePath), Entropy, DataProtectionScope.CurrentUser);
                string[] pair = new JavaScriptSerializer().Deserialize<string[]>(Encoding.UTF8.GetString(plain));
                // Anything other than a pair with a username counts as no saved sign-in. The
                // password may be empty.
                if (pair == null || pair.Length != 2 || string.IsNullOrEmpty(pair[0]))
                    return false;

                username = pair[0];
                password = pair[1];
                return true;
            }
            catch (Exception ex)
            {
                // A damaged file, or one written by another user or PC, fails here. It is logged
                // and treated as absent, and both outputs stay null.
                Log.Write("The remembered sign-in could not be read", ex);
                return false;
            }
        }

        public static void Clear()
        {
            try
            {
                if (File.Exists(FilePath))
                    File.Delete(FilePath);
            }
            catch (Exception ex)
            {
                Log.Write("The remembered sign-in could not be removed", ex);
            }
        }
    }
}
