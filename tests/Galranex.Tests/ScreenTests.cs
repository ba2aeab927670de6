using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Galranex.MailServer.Data;
using Galranex.MailServer.Settings;
using MailServerUi;
using Xunit;

namespace Galranex.Tests
{
    // The admin program's own screens (issue 15), driven through their handlers. Needs a display: run under Xvfb (xvfb-run).
    // The screens read Settings.xml, so the file name is redirected to the test install.
    [Collection("XmlServerSettings")]
    public class ScreenTests
    {
        private static T Field<T>(object form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(form);

        private static void Invoke(object form, string handler) =>
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });

        // Runs the continuations of the screens' awaits on the test thread. Mono's WindowsFormsSynchronizationContext posts to a
        // control of the first thread that used WinForms in the process, which is another (finished) test's thread here.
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

        private static void WaitFor(Func<bool> done)
        {
            DateTime until = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < until)
            {
                (SynchronizationContext.Current as TestThreadContext)?.RunPosted();
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        // A test install with Settings.xml pointing at it; body runs on an STA thread
        private static void WithServer(Action<TestServer> body)
        {
            TestServer server = TestDb.CreateServer();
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
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
                if (error != null) throw new Exception("Screen test failed", error);
            }
            finally
            {
                XmlServerSettings.SettingsFileName = oldFileName;
            }
        }

        [Fact]
        public void EditUserFormSavesANewUserThatUsersFinds()
        {
            WithServer(server =>
            {
                using (var form = new EditUserForm(server.Options))
                {
                    SynchronizationContext.SetSynchronizationContext(new TestThreadContext()); // WinForms put its own there
                    Task fill = form.SetDomainGroupNameAsync("_Default");
                    WaitFor(() => fill.IsCompleted);
                    form.Show(); // Load fills the page size and the anti-spam state
                    form.userNameTextBox.Text = "screenuser";
                    Field<TextBox>(form, "passwordTextBox").Text = "Screen#123";
                    Field<TextBox>(form, "confirmPasswordTextBox").Text = "Screen#123";
                    form.ValidateChildren(); // the bound fields write to the record as when the user leaves them
                    Invoke(form, "okButton_Click");
                    WaitFor(() => form.DialogResult == DialogResult.OK);
                }

                UserRecord user = Users.GetUserRecord(server.ConnectionString, "screenuser", "_Default");
                Assert.NotNull(user);
                Assert.Equal("", user.AliasOf);
                Assert.Contains("screenuser", Users.GetPrincipalUsers(server.ConnectionString, "_Default"));
                Assert.True(Users.Authenticate(server.ConnectionString, "screenuser", "_Default", "Screen#123"));
            });
        }

        [Fact]
        public void ServerOptionsFormSavesOptionsThatSqlServerOptionsReadsBack()
        {
            WithServer(server =>
            {
                using (var form = new ServerOptionsForm())
                {
                    SynchronizationContext.SetSynchronizationContext(new TestThreadContext());
                    form.Show(); // Load reads the options and the smart server
                    WaitFor(() => Field<object>(form, "smartServer") != null);
                    Field<TextBox>(form, "localHostTextBox").Text = "mail.screens.example";
                    Field<TextBox>(form, "dnsServerTextBox").Text = "127.0.0.1,127.0.0.2";
                    Field<TabControl>(form, "theTabControl").SelectedTab = Field<TabPage>(form, "smartServerTabPage");
                    Field<TextBox>(form, "hostTextBox").Text = "smart.screens.example";
                    form.ValidateChildren();
                    Invoke(form, "OkButton_Click");
                    WaitFor(() => form.DialogResult == DialogResult.OK);
                }

                SqlServerOptions options = SqlServerOptions.Create(server.ConnectionString);
                Assert.Equal("mail.screens.example", options.LocalHost);
                Assert.Equal("127.0.0.1,127.0.0.2", options.DnsServers);
                Assert.Equal("smart.screens.example", SmartServer.CreateSmartServerAsync(server.ConnectionString).Result.Host);
            });
        }
    }
}
