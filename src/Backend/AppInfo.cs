using System;
using System.Configuration;
using System.IO;

namespace connect_kiosk.Backend
{
    /// <summary>What Vantage is, where it points and where it keeps its files.</summary>
    internal static class AppInfo
    {
        public static string Version
        {
            get { return typeof(AppInfo).Assembly.GetName().Version.ToString(3); }
        }

        /// <summary>The PRINOVIO Connect website, without a trailing slash.</summary>
        public static string BaseUrl
        {
            get { return (ConfigurationManager.AppSettings["Vantage.BaseUrl"] ?? string.Empty).Trim().TrimEnd('/'); }
        }

        /// <summary>The website's handler that turns the kiosk's credentials into a session.</summary>
        public static string SessionUrl
        {
            get { return BaseUrl + "/KioskSession.ashx"; }
        }

        /// <summary>This user's folder for settings, signage files and the log.</summary>
        public static string DataDirectory
        {
            get
            {
                string folder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PRINOVIO", "Vantage");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }
}
