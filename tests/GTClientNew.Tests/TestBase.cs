using System.Diagnostics;
using System.Reflection;
using GTClientNew.Data;
using GTClientNew.Models;
using Microsoft.Data.Sqlite;

// One database file, one set of windows and one stand-in server: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GTClientNew.Tests
{
    /// <summary>
    /// Each test starts from a new database in the temporary folder that test.sh names through
    /// XDG_CONFIG_HOME, signed in as the stand-in server's active account AB1.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        protected static readonly string AppFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GTClientNew");

        protected readonly DatabaseService Db = new();
        protected readonly AppSettingsModel Settings;

        protected TestBase()
        {
            Assert.StartsWith(Path.GetTempPath(), AppFolder);
            SqliteConnection.ClearAllPools();
            if (Directory.Exists(AppFolder))
                Directory.Delete(AppFolder, true);
            Db.Initialize();
            Settings = new AppSettingsModel { Code = "AB1", AuthKey = "key-ab1" };
            Db.SaveSettings(Settings);
            // Async handlers come back to the UI thread only with the WinForms context installed;
            // so the tests themselves stay synchronous and block on the clients' tasks.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        public void Dispose()
        {
            // Lets the windows' pending fetches end here, not in the next test's database.
            var until = DateTime.Now.AddMilliseconds(300);
            Pump(() => DateTime.Now > until);
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
        }

        /// <summary>
        /// Runs the message loop until done holds, as the program's own loop would.
        /// </summary>
        protected static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < 15000, "timed out waiting for the window");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        protected static T Get<T>(object owner, string field) =>
            (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner)!;

        protected static object? Call(object owner, string method, params object?[] args) =>
            owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(owner, args);

        /// <summary>
        /// Answers the next modal window of type T (a MessageBox when T is Form) while the caller's
        /// own ShowDialog runs, through a timer of the same message loop.
        /// </summary>
        protected static void WhenShown<T>(Action<T> answer) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Modal);
                if (form == null) return;
                timer.Dispose();
                answer(form);
            };
            timer.Start();
        }
    }
}
