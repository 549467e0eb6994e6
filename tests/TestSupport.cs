/*
 * Supplies the shared test plumbing. KioskTest gives each test a fresh data folder, a vault
 * pointing at the test database and two seeded accounts. Ui runs every window on one dedicated STA
 * thread with its own message loop. A test calls Ui.Run with a factory and an async script; the
 * script starts on the form's Shown event, polls with Until, and reaches controls through the
 * Find, Private and Protected reflection helpers. Click and Press are posted with BeginInvoke, so
 * a modal dialog they open does not stall the script, and failures and timeouts are rethrown on
 * the test thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using connect_kiosk.Backend;
using connect_kiosk.Branding;
using Npgsql;
using Xunit;

// The tests share one vault, one database and one display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace connect_kiosk.Tests
{
    /// <summary>
    /// Each test gets its own empty data folder, and the vault pointing at the test database
    /// that the README's test command prepares.
    /// </summary>
    public abstract class KioskTest : IDisposable
    {
        public const string TestDb = "Host=localhost;Database=vantage_test;Username=vantage;Password=vantage";
        public const string UnreachableDb = "Host=localhost;Port=1;Database=vantage_test;Username=vantage;Password=vantage";
        public const string Password = "right-password";

        /// <summary>
        /// A new GUID for each instance gives every test its own folder under the temp path,
        /// because xUnit creates a fresh class instance for each test.
        /// </summary>
        protected readonly string DataHome = Path.Combine(Path.GetTempPath(), "vantage-tests-" + Guid.NewGuid().ToString("N"));

        protected KioskTest()
        {
            // Mono reads this user's data folder from XDG_DATA_HOME on every call.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            // Each test starts with the vault on the reachable database, because some tests point
            // it elsewhere.
            SecureConfig.WriteVault(TestDb);
            // Seeds two accounts that differ in their last column. ON CONFLICT DO NOTHING lets
            // every test run the same insert without duplicate-key errors. crypt with
            // gen_salt('bf') is pgcrypto's bcrypt hashing.
            Sql("INSERT INTO kiosk_accounts VALUES ('Test.Kiosk', crypt('" + Password + "', gen_salt('bf')), 'Test Site', '/Dashboard.aspx', true), " +
                "('Test.Unlicensed', crypt('" + Password + "', gen_salt('bf')), 'Test Office', '/Dashboard.aspx', false) ON CONFLICT DO NOTHING");
        }

        public virtual void Dispose()
        {
            // Puts the vault back on the test database for the next test; an IOException from the
            // folder delete is swallowed, so cleanup does not fail the test.
            SecureConfig.WriteVault(TestDb);
            try { Directory.Delete(DataHome, true); } catch (IOException) { }
        }

        /// <summary>
        /// Opens a fresh connection for each statement and disposes of it afterwards.
        /// </summary>
        protected static void Sql(string sql)
        {
            using (var connection = new NpgsqlConnection(TestDb))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Drives the windows on one message loop thread of their own, the way Program runs them,
    /// away from the test runner's synchronisation context.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Work queue for the UI thread, which takes one item at a time, so windows from successive
        /// Run calls never overlap.
        /// </summary>
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        /// <summary>
        /// Names the current wait for Run's timeout message; Run, Until and the end of a script all
        /// set it.
        /// </summary>
        private static string _waitingFor;

        static Ui()
        {
            // A background thread does not keep the test process alive; GetConsumingEnumerable
            // blocks until work arrives.
            var thread = new Thread(() => { foreach (Action item in Work.GetConsumingEnumerable()) item(); }) { IsBackground = true };
            // WinForms needs a single-threaded apartment for features such as drag-and-drop data
            // objects.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>Creates the window on the UI thread, runs it, and drives it with script.</summary>
        public static void Run<T>(Func<T> create, Func<T, Task> script, int timeoutSeconds = 90) where T : Form
        {
            Exception failure = null;
            _waitingFor = "the window to open";
            var done = new ManualResetEventSlim();
            Work.Add(() =>
            {
                try
                {
                    T form = create();
                    // The script starts only once the form is shown, so control handles exist for
                    // BeginInvoke. However the script ends, Application.Exit stops the loop and
                    // lets Application.Run return.
                    form.Shown += async (s, e) =>
                    {
                        try { await script(form); _waitingFor = "the windows to close"; }
                        catch (Exception ex) { failure = ex; }
                        finally { Application.Exit(); }
                    };
                    Application.Run(form);
                }
                catch (Exception ex)
                {
                    // A script failure takes precedence over any exception raised while the loop
                    // unwinds.
                    failure = failure ?? ex;
                }
                finally
                {
                    done.Set();
                }
            });

            // With the default of 90 s the test thread waits 90000 ms; on timeout, _waitingFor
            // names the last thing awaited.
            if (!done.Wait(timeoutSeconds * 1000))
                throw new TimeoutException("The window test did not finish in " + timeoutSeconds + " s, waiting for " + _waitingFor);
            if (failure != null)
                throw failure;
        }

        public static async Task Until(Func<bool> condition, string what, int seconds = 30)
        {
            _waitingFor = what;
            DateTime deadline = DateTime.UtcNow.AddSeconds(seconds);
            // Checks every 50 ms. Because the script runs on the UI thread, each await of
            // Task.Delay resumes there, so the condition reads controls on their own thread.
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("Waited in vain for " + what);
                await Task.Delay(50);
            }
        }

        public static T Open<T>() where T : Form
        {
            // Returns the first open form of the type, or null; tests use it both to wait for a
            // window and to confirm that it has closed.
            return Application.OpenForms.OfType<T>().FirstOrDefault();
        }

        public static T Find<T>(Control root, Func<T, bool> match = null) where T : Control
        {
            // Searches every descendant depth-first, excluding root itself, and takes the first
            // match.
            T found = All(root).OfType<T>().FirstOrDefault(c => match == null || match(c));
            if (found == null)
                throw new InvalidOperationException("No " + typeof(T).Name + " on " + root.Text);
            return found;
        }

        public static PrinovioTextField Field(Control root, string caption)
        {
            return Find<PrinovioTextField>(root, f => f.Caption == caption);
        }

        public static PrinovioButton Button(Control root, string text)
        {
            return Find<PrinovioButton>(root, b => b.Text == text);
        }

        public static T Private<T>(object owner, string name)
        {
            // Looks only at fields declared on the owner's runtime type, since private fields of
            // base classes are not returned; a wrong name gives a null FieldInfo and the call
            // throws.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>Queued like a real click, so a dialog it opens doesn't block the script.</summary>
        public static void Click(Control control)
        {
            control.BeginInvoke((Action)(() => Protected(control, typeof(Control), "OnClick", EventArgs.Empty)));
        }

        public static void Press(Form form, Keys keys)
        {
            // Calls ProcessCmdKey with an empty Message, so the form's shortcut handling receives
            // the key combination directly.
            form.BeginInvoke((Action)(() => Protected(form, typeof(Form), "ProcessCmdKey", new Message(), keys)));
        }

        public static object Protected(object target, Type declaring, string method, params object[] args)
        {
            // Picks the overload from the runtime types of the arguments and turns Message into a
            // by-ref type to match ref Message parameters. GetType is called on each argument, so
            // none may be null.
            return declaring.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null,
                args.Select(a => a.GetType()).Select(t => t == typeof(Message) ? t.MakeByRefType() : t).ToArray(), null)
                .Invoke(target, args);
        }

        private static IEnumerable<Control> All(Control root)
        {
            foreach (Control child in root.Controls)
            {
                // Yields each child before its own descendants.
                yield return child;
                foreach (Control inner in All(child))
                    yield return inner;
            }
        }
    }
}
