/*
 * Drives the mail server's main window in-process against a test install made by WithServer and
 * TestDb. Private controls, fields and handlers are reached by reflection through Field, Invoke
 * and Call. Every dialog the window opens is answered by a WhenShown or WhenMessageBox hook,
 * registered before the action that opens it. Before Show, each test installs TestThreadContext
 * and turns off WindowsFormsSynchronizationContext.AutoInstall, a process-wide setting restored in
 * finally. Results are mostly checked in the database through the data-layer classes, with WaitFor
 * polling until the window has caught up.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using MailServerUi;
using Microsoft.Data.Sqlite;
using Xunit;
using static Galranex.Tests.UiTest;

namespace Galranex.Tests
{
    // Needs a display: run under Xvfb (xvfb-run). The window reads Settings.xml, so the file name is redirected here.
    [Collection("XmlServerSettings")]
    public class MainFormTests
    {
        [Fact]
        public void MainWindowListsTheUsersOfTheDatabase()
        {
            try
            {
                WithServer(server =>
                {
                    TestDb.CreateUser(server, "formuser", "Secret#123");
                    using (var form = new MailServerMainForm())
                    {
                        var users = Field<ListView>(form, "usersListView");
                        SynchronizationContext.SetSynchronizationContext(new TestThreadContext()); // WinForms put its own there
                        WindowsFormsSynchronizationContext.AutoInstall = false; // and would again for the wait form Load opens
                        form.Show(); // raises Load, which fills the lists from the database
                        // Show can return before the list holds the user, so the check polls
                        // instead of asserting at once.
                        WaitFor(() => users.Items.Cast<ListViewItem>().Any(i => i.Text == "formuser"));
                        form.Close();
                    }
                });
            }
            finally
            {
                // Restored even when the server setup or an assertion throws, as the setting
                // applies to every later form in the process.
                WindowsFormsSynchronizationContext.AutoInstall = true;
            }
        }

        // The main window on a test install with one user (and sql run on its database), once Load has ended; body drives it
        static void WithMainForm(Action<TestServer, MailServerMainForm> body, string sql = null)
        {
            try
            {
                WithServer(server =>
                {
                    TestDb.CreateUser(server, "formuser", "Secret#123");
                    // The SQL runs after the user exists and before the window is created, so Load
                    // reads the changed rows.
                    if (sql != null) Execute(server, sql);
                    using (var form = new MailServerMainForm())
                    {
                        SynchronizationContext.SetSynchronizationContext(new TestThreadContext());
                        WindowsFormsSynchronizationContext.AutoInstall = false;
                        // The reminder closing and "(No license)" in the title together show Load
                        // has finished, so body never sees a half-filled window.
                        bool reminded = false;
                        WhenShown<DoNotRunUIForm>(reminder => { reminded = true; reminder.Close(); }); // near the end of Load
                        form.Show();
                        WaitFor(() => reminded && form.Text.Contains("(No license)"));
                        body(server, form);
                        form.Close();
                    }
                });
            }
            finally
            {
                WindowsFormsSynchronizationContext.AutoInstall = true;
            }
        }

        static void Execute(TestServer server, string sql)
        {
            // A new connection per statement means the changes are committed before the window or
            // a later check reads them.
            using (var conn = new SqliteConnection(server.ConnectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The method is looked up by name among non-public instance methods of the runtime type.
        /// An unknown name makes GetMethod return null, so Invoke throws; an overloaded name throws
        /// AmbiguousMatchException.
        /// </summary>
        static void Call(object form, string method, params object[] args) =>
            form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);

        [Fact]
        public void LiveLogKeepsTheLastLinesOfTheLimitSetInOptions()
        {
            WithMainForm((server, form) =>
            {
                var log = Field<RichTextBox>(form, "logTextBox");
                // Empty lines are dropped, so the empty line after the final line end never shows
                // in the joined text.
                Func<string> shown = () => string.Join(",", log.Lines.Where(l => l != ""));
                for (int i = 1; i <= 4; i++)
                    Call(form, "AddToLog", form, "log line " + i); // hung on Mono once the limit was passed
                // With the stored limit of 2, adding four lines leaves only the last two.
                Assert.Equal("log line 3,log line 4", shown());
                // Opens Settings > Options, sets the line limit and confirms. The switch of the
                // log's scroll bars (Both for 0, Horizontal otherwise) is the sign that the window
                // has applied the new value.
                Action<int> options = lines =>
                {
                    WhenShown<ServerOptionsForm>(dialog =>
                    {
                        // Editing waits until the dialog has set its smartServer field, so values
                        // it loads cannot overwrite the edit.
                        WaitFor(() => Field<object>(dialog, "smartServer") != null);
                        Field<NumericUpDown>(dialog, "linesUpDown").Value = lines; // 0: no limit
                        dialog.ValidateChildren();
                        Invoke(dialog, "OkButton_Click");
                        WaitFor(() => dialog.DialogResult == DialogResult.OK);
                    });
                    Invoke(form, "serverOptionsMenuItem_Click"); // Settings > Options...
                    WaitFor(() => log.ScrollBars == (lines == 0 ? RichTextBoxScrollBars.Both : RichTextBoxScrollBars.Horizontal));
                };
                options(0);
                for (int i = 5; i <= 7; i++)
                    Call(form, "AddToLog", form, "log line " + i);
                Assert.Equal("log line 3,log line 4,log line 5,log line 6,log line 7", shown());
                options(3); // keeps the bottom lines at once (the empty line after the last line end counts as one)
                Assert.Equal("log line 6,log line 7", shown());
                Call(form, "AddToLog", form, "log line 8");
                // Once a limit is set again, each new line still pushes the oldest one out.
                Assert.Equal("log line 6,log line 7,log line 8", shown());
            }, "UPDATE ServerSettings SET NumberOfLogLines=2"); // the limit the user had set before
        }

        [Fact]
        public void NewDomainIsSavedToTheSelectedDomainGroup()
        {
            WithMainForm((server, form) =>
            {
                var tree = Field<TreeView>(form, "domainsTreeView");
                // Domain groups sit one level under the root node; selecting "_Default" makes it
                // the target for the new domain.
                tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "_Default");
                WhenShown<StringInputForm>(input =>
                {
                    Field<TextBox>(input, "inputTextBox").Text = "newdomain.example";
                    Invoke(input, "okButton_Click");
                });
                Invoke(form, "newDomainMenuItem1_Click"); // toolbar New > New Domain...
                WaitFor(() => tree.SelectedNode.Nodes.Cast<TreeNode>().Any(n => n.Text == "newdomain.example"));
                // The database is checked as well as the tree, so the domain must be stored under
                // the selected group.
                Assert.Equal("_Default", DomainsAndGroups.GetDomainGroupByDomainName(server.ConnectionString, "newdomain.example"));
            });
        }

        [Fact]
        public void DroppedMessageFilesGoToTheUsersInbox()
        {
            WithMainForm((server, form) =>
            {
                string file = TestDb.NewFolder() + "dropped.eml";
                File.WriteAllText(file, "From: a@example.com\r\nTo: formuser@example.com\r\nSubject: dropped\r\n\r\nBody\r\n");
                string message = null;
                // Importing shows two message boxes, matched by type name. The first is a
                // question, answered Yes through DialogResult. The second reports the result; its
                // hook is registered only once the question appears and excludes the question
                // form, so it matches the later box.
                WhenShown<Form>(question =>
                {
                    WhenShown<Form>(done =>
                    {
                        message = done.Text;
                        done.Close();
                    }, f => f != question && f.GetType().Name == "MessageBoxForm");
                    question.DialogResult = DialogResult.Yes;
                }, f => f.GetType().Name == "MessageBoxForm");
                Call(form, "ImportEmailFiles", new ListViewItem("formuser"), new[] { file }); // the files dropped onto the user
                WaitFor(() => message != null);
                Assert.Equal("Adding messages", message);
                // The count is read from the user's INBOX path under UsersPath, proving the
                // dropped file was stored as one message.
                Assert.Equal(1, Mailboxes.GetMessageCount(server.ConnectionString, server.Settings.UsersPath + "_Default/formuser/INBOX/"));
            });
        }

        [Fact]
        public void BackupAndRestoreTheInstallDatabase()
        {
            WithMainForm((server, form) =>
            {
                // ServerIsRunning cannot be answered on Mono: the work behind it is run directly
                string programPath = TestDb.NewFolder();
                // A program file is placed in ProgramPath and checked again after restore, which
                // shows the restore leaves it in place.
                File.WriteAllText(programPath + "Galranex.Service.Mail.exe", "program");
                Field<Galranex.MailServer.Interfaces.IServerSettings>(form, "serverSettings").ProgramPath = programPath;
                string zipFile = TestDb.NewFolder() + "backup.zip";
                string message = null;
                WhenMessageBox(text => message = text);
                Call(form, "ProcessBackup", zipFile);
                WaitFor(() => message != null);
                Assert.Equal("Backup finished successfully", message);
                // The archive must hold the database alone, not the program file.
                using (ZipArchive zip = ZipFile.OpenRead(zipFile))
                    Assert.Equal(new[] { "MailServerData.db" }, zip.Entries.Select(e => e.FullName).ToArray());

                // Deleting every user makes the later find of formuser possible only through the
                // restore.
                Execute(server, "DELETE FROM Users");
                // Pooled connections are cleared so none keeps the old database file open while it
                // is replaced, and later reads open the restored file.
                SqliteConnection.ClearAllPools();
                message = null;
                WhenMessageBox(text => message = text);
                Call(form, "ProcessRestore", zipFile);
                WaitFor(() => message != null);
                Assert.Equal("Restore finished successfully", message);
                SqliteConnection.ClearAllPools();
                Assert.NotNull(Users.GetUserRecord(server.ConnectionString, "formuser", "_Default"));
                Assert.True(File.Exists(programPath + "Galranex.Service.Mail.exe"));
            });
        }

        [Fact]
        public void ImportFromProVersionAddsTheUsersContacts()
        {
            WithServer(server =>
            {
                // The export stores the password, shortcut and name as base64 of UTF-8, while the
                // email stays plain.
                string b64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
                string export = TestDb.NewFolder();
                File.WriteAllText(export + "Settings.xml",
                    "<ServerSettings version=\"2\"><UserAccounts><Domain><DomainName>_nodomain</DomainName><Aliases/><Users><User>" +
                    "<UserName>importee</UserName><Password>" + b64("Secret#123") + "</Password><Aliases/><Addressbook><Entry>" +
                    "<Shortcut>" + b64("m") + "</Shortcut><Name>" + b64("Mary") + "</Name><Email>mary@example.com</Email>" +
                    "</Entry></Addressbook></User></Users></Domain></UserAccounts></ServerSettings>");

                // The import is run directly and its progress messages are ignored. The
                // "_nodomain" user is expected under "_Default".
                new ImportManager(export, (sender, msg) => { }).DoConversion(); // the import worker's job
                UserRecord user = Users.GetUserRecord(server.ConnectionString, "importee", "_Default");
                Assert.NotNull(user);
                ContactRecord contact = Assert.Single(Contacts.GetContactsForUser(server.ConnectionString, user.RecNo));
                Assert.Equal("Mary", contact.Name);
                Assert.Equal("m", contact.Shortcut);
                Assert.Equal("mary@example.com", contact.Email);
            });
        }

        [Fact]
        public void RegisterSubmitShowsTheValidationServersRefusal()
        {
            // the validation stand-in on a free loopback port, where the program's config names it
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Listening on port 0 and stopping gives a free port number for the Python validation
            // script.
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            string stub = Path.Combine(dir.FullName, "stubs", "Validation", "validation_stub.py");
            using (Process validation = Process.Start(new ProcessStartInfo("python3", stub + " " + port) { UseShellExecute = false }))
            {
                // Polls until the script accepts TCP connections, so the register call does not
                // race its start-up.
                WaitFor(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
                // The UI assembly's Settings.Default is reached by reflection by type name, and
                // its validation URL is changed in memory.
                var urlSetting = (System.Configuration.ApplicationSettingsBase)typeof(MailServerMainForm).Assembly
                    .GetType("MailServerUi.Properties.Settings").GetProperty("Default").GetValue(null);
                string oldUrl = (string)urlSetting["MailServerUi_com_galranex_www_Validation"];
                try
                {
                    // Only the port in the URL changes; the replacement requires the stored URL to
                    // contain ":8093/".
                    urlSetting["MailServerUi_com_galranex_www_Validation"] = oldUrl.Replace(":8093/", ":" + port + "/");
                    WithMainForm((server, form) =>
                    {
                        string message = null;
                        WhenShown<RegisterForm>(register =>
                        {
                            Field<TextBox>(register, "licenseTextBox").Text = "TESTKEY-0001";
                            WhenMessageBox(text => message = text);
                            Invoke(register, "okButton_Click");
                        });
                        Invoke(form, "registerMenuItem_Click"); // Help > Register, Submit checked
                        WaitFor(() => message != null);
                        // The refusal text is expected to show only the start of the key.
                        Assert.Contains("RegisterWithVersion refused (licence TESTKEY-...)", message);
                        // After the refusal the window title still shows no licence.
                        Assert.Contains("(No license)", form.Text);
                    });
                }
                finally
                {
                    // The old URL is put back and the script killed even when the test fails, so
                    // later tests see the normal setting.
                    urlSetting["MailServerUi_com_galranex_www_Validation"] = oldUrl;
                    validation.Kill();
                }
            }
        }
    }
}
