/*
 * Holds this screen's behaviour settings and keeps them as settings.json in the data folder. Load
 * reads the file and falls back to a fresh set of defaults when it is missing, unreadable or
 * empty. Save writes the whole object back.
 */
using System;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace connect_kiosk.Backend
{
    /// <summary>
    /// How this screen behaves, kept in the data folder. The defaults are the ones the
    /// Settings window recommends.
    /// </summary>
    internal class LocalSettings
    {
        public bool RememberUsername { get; set; }
        public string LastUsername { get; set; } = string.Empty;

        public bool CyclePages { get; set; } = true;
        public bool ShowDashboard { get; set; } = true;
        public bool ShowGraph { get; set; } = true;
        public bool ShowSignage { get; set; } = true;
        public int DashboardSeconds { get; set; } = 45;
        public int GraphSeconds { get; set; } = 20;

        public int SignageImageSeconds { get; set; } = 8;
        public bool SignageVideoFull { get; set; } = true;
        public bool SignageMuted { get; set; } = true;
        public bool SignageShuffle { get; set; }
        public bool SignageShowCaption { get; set; } = true;

        /// <summary>"cover" fills the screen; "contain" fits the whole picture.</summary>
        public string SignageFit { get; set; } = "cover";
        /// <summary>
        /// Given in milliseconds, while the other durations here are in seconds.
        /// </summary>
        public int SignageFadeMs { get; set; } = 900;
        public int SignageMaxSeconds { get; set; } = 600;

        /// <summary>Index into the PC's screens; -1 is the main screen.</summary>
        public int KioskScreen { get; set; } = -1;
        public bool PreventSleep { get; set; } = true;
        public bool LockKioskExit { get; set; } = true;

        private static string FilePath
        {
            get { return Path.Combine(AppInfo.DataDirectory, "settings.json"); }
        }

        /// <summary>
        /// JavaScriptSerializer sets only the properties it finds in the file, so any setting the
        /// file lacks keeps its default. A read or parse error is logged and the defaults are used,
        /// and the file itself is left unchanged.
        /// </summary>
        public static LocalSettings Load()
        {
            try
            {
                if (File.Exists(FilePath))
                    return new JavaScriptSerializer().Deserialize<LocalSettings>(File.ReadAllText(FilePath, Encoding.UTF8))
                        ?? new LocalSettings();
            }
            catch (Exception ex)
            {
                Log.Write("Settings could not be read; using the defaults", ex);
            }
            return new LocalSettings();
        }

        public void Save()
        {
            // Nothing catches errors here, so a failed write throws to the caller. Every public
            // property is written, including LastUsername.
            File.WriteAllText(FilePath, new JavaScriptSerializer().Serialize(this), Encoding.UTF8);
        }
    }
}
