using System;

namespace connect_kiosk.Backend
{
    /// <summary>Turns the dashboard path an account signs in with into the address to open.</summary>
    internal static class DashboardRouter
    {
        public static string ToAbsolute(string path)
        {
            var site = new Uri(AppInfo.BaseUrl + "/");
            return new Uri(site, (path ?? string.Empty).TrimStart('/')).AbsoluteUri;
        }
    }
}
