/*
 * Starts the app: handles command-line configuration tools first, then allows one instance per
 * Windows session, sets up DPI awareness, visual styles and crash reporting, and runs the login
 * form until it closes. Because tool commands return before the instance check, they run even
 * while the app is open.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using connect_kiosk.Backend;

namespace connect_kiosk
{
    static class Program
    {
        /// <summary>
        /// Held in a static field so the mutex stays referenced, and so owned, for the life of the
        /// process.
        /// </summary>
        private static Mutex _instanceLock;

        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(int processId);

        [STAThread]
        static void Main(string[] args)
        {
            // Command-line tools run before the single-instance check and WinForms initialisation.
            if (args != null && args.Length > 0)
            {
                // A first argument that names no tool falls through to a normal start.
                if (TryRunTool(args))
                    return;
            }

            if (!ClaimSingleInstance())
            {
                MessageBox.Show("PRINOVIO Connect Vantage is already running on this PC.", "PRINOVIO Connect Vantage",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Runs before any window is created.
            EnableHighDpi();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // ThreadException covers exceptions on the UI thread; UnhandledException covers other
            // threads, where the object may not be an Exception, so the cast can yield null, which
            // ReportCrash handles.
            Application.ThreadException += (s, e) => ReportCrash(e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (s, e) => ReportCrash(e.ExceptionObject as Exception);

            Log.Write("PRINOVIO Connect Vantage " + AppInfo.Version + " starting");

            // Blocks until the login form closes; the kiosk runs as a modal dialog inside this
            // loop.
            Application.Run(new Form1());

            Log.Write("PRINOVIO Connect Vantage closed");
        }

        // ------------------------------------------------------------------
        // Tools
        // ------------------------------------------------------------------

        private static bool ClaimSingleInstance()
        {
            // Per Windows session.
            bool createdNew;
            // createdNew is false when a process in the same session already holds the name; the
            // Local prefix limits the name to the session.
            _instanceLock = new Mutex(true, "Local\\PRINOVIOConnectVantage", out createdNew);
            return createdNew;
        }

        private static void EnableHighDpi()
        {
            try
            {
                // Major version 6 or later is where SetProcessDPIAware exists; any failure leaves
                // the process with default scaling.
                if (Environment.OSVersion.Version.Major >= 6)
                    SetProcessDPIAware();
            }
            catch (Exception)
            {
            }
        }

        private static bool TryRunTool(string[] args)
        {
            // Leading dashes and slashes are stripped and case ignored, so "--Protect" and
            // "/protect" both give "protect"; remaining arguments are rejoined with spaces, so an
            // unquoted connection string split into several arguments is restored.
            string command = args[0].TrimStart('-', '/').ToLowerInvariant();
            string argument = args.Length > 1 ? string.Join(" ", args.Skip(1)) : null;

            switch (command)
            {
                case "protect":
                    if (string.IsNullOrWhiteSpace(argument))
                    {
                        Report("Usage: --protect \"<connection string>\"");
                        return true;
                    }
                    Report("Add this to App.config as <add key=\"Vantage.Db\" value=\"...\" />:\r\n\r\n" + SecureConfig.Protect(argument));
                    return true;

                case "set-vault":
                    if (string.IsNullOrWhiteSpace(argument))
                    {
                        Report("Usage: --set-vault \"<connection string>\"");
                        return true;
                    }
                    SecureConfig.WriteVault(argument);
                    Report("Stored for this machine only. It takes precedence over the value in App.config.");
                    return true;

                case "clear-vault":
                    SecureConfig.ClearVault();
                    Report("Machine credential store cleared.");
                    return true;
            }

            // Returning false lets Main continue to the normal start.
            return false;
        }

        // A WinForms build has no console of its own: write to the parent's
        // console when there is one, otherwise show the message in a box.
        private static void Report(string message)
        {
            bool console;
            try
            {
                // -1 attaches to the parent process's console; this fails when there is none, such
                // as a launch from Explorer, and the message box is used instead.
                console = AttachConsole(-1);
            }
            catch (Exception)
            {
                // No kernel32 (Mono beyond Windows): the process already has the console it was started from.
                console = true;
            }

            if (console)
            {
                Console.WriteLine();
                Console.WriteLine(message);
                Console.WriteLine();
            }
            else
            {
                MessageBox.Show(message, "PRINOVIO Connect Vantage", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private static void ReportCrash(Exception error)
        {
            // Logs before showing the message so the details are already on disk when the box
            // appears; a null error reads "Unknown error".
            Log.Write("Unhandled error", error);
            MessageBox.Show(
                "PRINOVIO Connect Vantage hit an unexpected problem and needs to close.\r\n\r\n"
                + (error == null ? "Unknown error" : error.Message) + "\r\n\r\n"
                + "Details were written to:\r\n" + Log.Path,
                "PRINOVIO Connect Vantage",
                MessageBoxButtons.OK,
                MessageBoxIcon.Stop);
        }
    }
}
