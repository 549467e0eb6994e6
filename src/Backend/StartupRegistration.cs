using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace connect_kiosk.Backend
{
    /// <summary>
    /// Starts Vantage when this Windows user signs in, through the user's own Run key, which
    /// needs no administrator rights.
    /// </summary>
    internal static class StartupRegistration
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ValueName = "PRINOVIO Connect Vantage";

        public static bool IsEnabled
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
                        return key != null && key.GetValue(ValueName) != null;
                }
                catch (Exception ex)
                {
                    Log.Write("Could not read the start-up list", ex);
                    return false;
                }
            }
        }

        /// <summary>Adds or removes Vantage; false when Windows refuses the change.</summary>
        public static bool Set(bool enabled)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    if (enabled)
                        key.SetValue(ValueName, "\"" + Application.ExecutablePath + "\"");
                    else
                        key.DeleteValue(ValueName, false);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Write("Windows refused the start-up change", ex);
                return false;
            }
        }
    }
}
