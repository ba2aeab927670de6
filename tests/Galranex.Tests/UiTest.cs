using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Galranex.MailServer.Settings;
using Xunit;

namespace Galranex.Tests
{
    // Runs the forms' await continuations on the test thread. Mono's WindowsFormsSynchronizationContext posts to a control
    // of the first thread that used WinForms in the process, which is another (finished) test's thread here.
    internal class TestThreadContext : SynchronizationContext
    {
        /// <summary>
        /// A concurrent queue, since Post may be called from any thread.
        /// </summary>
        private readonly ConcurrentQueue<Tuple<SendOrPostCallback, object>> posted = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();

        /// <summary>
        /// Post only queues. Nothing runs until RunPosted is called on the test thread.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => posted.Enqueue(Tuple.Create(d, state));

        public void RunPosted()
        {
            // Callbacks queued while draining run in the same pass.
            while (posted.TryDequeue(out Tuple<SendOrPostCallback, object> item))
                item.Item1(item.Item2);
        }
    }

    // Helpers of the admin program's UI tests (needs a display: xvfb-run)
    internal static class UiTest
    {
        /// <summary>
        /// An unknown field name gives null from GetField and so a NullReferenceException.
        /// </summary>
        public static T Field<T>(object form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(form);

        /// <summary>
        /// The handler gets the form as sender and EventArgs.Empty, matching a (sender, EventArgs)
        /// signature.
        /// </summary>
        public static void Invoke(object form, string handler) =>
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });

        // Runs the posted continuations and the window messages until done() or 30 s
        public static void WaitFor(Func<bool> done)
        {
            DateTime until = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < until)
            {
                (SynchronizationContext.Current as TestThreadContext)?.RunPosted();
                Application.DoEvents();
                // Polls every 20 ms until done() or the deadline.
                Thread.Sleep(20);
            }
            // done() is checked once more, so a condition met right at the deadline still passes.
            Assert.True(done());
        }

        // Answers the next form T that match() accepts once it shows: a handler's ShowDialog holds the test thread, and a
        // timer of its modal loop runs answer on the form
        public static void WhenShown<T>(Action<T> answer, Func<T, bool> match = null) where T : Form
        {
            // A WinForms timer ticks on this thread's message loop, so it also ticks inside a
            // modal ShowDialog loop here.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (match == null || match(f)));
                if (form == null) return;
                // Disposed before answer runs, so it cannot tick again if answer enters another
                // message loop.
                timer.Dispose();
                answer(form);
            };
            timer.Start();
        }

        // Closes the next message box once it shows and gives its text
        public static void WhenMessageBox(Action<string> text) =>
            WhenShown<Form>(box =>
            {
                // Reads the text from the private field msgbox_text of the box's form.
                text((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                box.Close();
            }, f => f.GetType().Name == "MessageBoxForm");

        // A test install with Settings.xml pointing at it; body runs on an STA thread
        public static void WithServer(Action<TestServer> body)
        {
            TestServer server = TestDb.CreateServer();
            // The old name is restored in finally, so later code sees the earlier settings path.
            string oldFileName = XmlServerSettings.SettingsFileName;
            XmlServerSettings.SettingsFileName = server.Folder + "Settings.xml";
            try
            {
                var settings = new XmlServerSettings(false);
                settings.ConnectionString = server.ConnectionString;
                settings.DbType = "sqlite";
                settings.ProgramPath = server.Folder;
                settings.UsersPath = server.Settings.UsersPath;
                settings.SharedPath = server.Settings.SharedPath;
                settings.LogPath = server.Settings.LogPath;
                settings.OutboxPath = server.Settings.OutboxPath;
                settings.ArchivePath = server.Settings.ArchivePath;
                settings.SQLiteConnString = server.ConnectionString;
                settings.Save();
                Exception error = null;
                var thread = new Thread(() =>
                {
                    try
                    {
                        body(server);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                });
                // WinForms needs a single-threaded apartment thread.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                if (!thread.Join(TimeSpan.FromMinutes(2)))
                {
                    // Without this abort, a hung handler would hold up the test run.
                    thread.Abort(); // a hung handler fails the test instead of holding the run
                    throw new TimeoutException("UI test hung");
                }
                // The body's exception is kept as InnerException.
                if (error != null) throw new Exception("UI test failed", error);
            }
            finally
            {
                XmlServerSettings.SettingsFileName = oldFileName;
            }
        }
    }
}
