using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Galranex.MailServer.Settings;
using MailServerUi;
using Xunit;

namespace Galranex.Tests
{
    // Needs a display: run under Xvfb (xvfb-run). The window reads Settings.xml, so the file name is redirected here.
    [Collection("XmlServerSettings")]
    public class MainFormTests
    {
        // Runs the form's await continuations on the test thread (Mono's WinForms context posts to the first WinForms thread of the process).
        private class TestThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<Tuple<SendOrPostCallback, object>> posted = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue(Tuple.Create(d, state));

            public void RunPosted()
            {
                while (posted.TryDequeue(out Tuple<SendOrPostCallback, object> item))
                    item.Item1(item.Item2);
            }
        }

        [Fact]
        public void MainWindowListsTheUsersOfTheDatabase()
        {
            TestServer server = TestDb.CreateServer();
            TestDb.CreateUser(server, "formuser", "Secret#123");
            string oldFileName = XmlServerSettings.SettingsFileName;
            XmlServerSettings.SettingsFileName = server.Folder + "Settings.xml";
            try
            {
                var settings = new XmlServerSettings(false);
                settings.ConnectionString = server.ConnectionString;
                settings.DbType = "sqlite";
                settings.ProgramPath = server.Folder;
                settings.UsersPath = server.Settings.UsersPath;
                settings.LogPath = server.Settings.LogPath;
                settings.OutboxPath = server.Settings.OutboxPath;
                settings.SharedPath = server.Settings.SharedPath;
                settings.ArchivePath = server.Settings.ArchivePath;
                settings.Save();

                string[] listed = null;
                Exception error = null;
                var thread = new Thread(() =>
                {
                    try
                    {
                        using (var form = new MailServerMainForm())
                        {
                            var users = (ListView)typeof(MailServerMainForm).GetField("usersListView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                            var context = new TestThreadContext();
                            SynchronizationContext.SetSynchronizationContext(context); // WinForms put its own there
                            WindowsFormsSynchronizationContext.AutoInstall = false; // and would again for the wait form Load opens
                            form.Show(); // raises Load, which fills the lists from the database
                            DateTime until = DateTime.Now.AddSeconds(30);
                            while (DateTime.Now < until && !users.Items.Cast<ListViewItem>().Any(i => i.Text == "formuser"))
                            {
                                context.RunPosted();
                                Application.DoEvents();
                                Thread.Sleep(20);
                            }
                            listed = users.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                            form.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();

                Assert.Null(error);
                Assert.Contains("formuser", listed);
            }
            finally
            {
                WindowsFormsSynchronizationContext.AutoInstall = true;
                XmlServerSettings.SettingsFileName = oldFileName;
            }
        }
    }
}
