using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.Settings;
using MailServerUi;
using Xunit;

namespace Galranex.Tests
{
    // Dialogs of the admin program, driven through their own handlers. Needs a display: run under Xvfb (xvfb-run).
    // The dialogs read Settings.xml, so the file name is redirected to the test install.
    [Collection("XmlServerSettings")]
    public class DialogTests
    {
        private static T Field<T>(object form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(form);

        private static void Invoke(object form, string handler) =>
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });

        // Mono's WindowsFormsSynchronizationContext posts to a control of the first UI thread of the process (maybe a finished
        // test's), so the forms' awaits resume through this queue instead, run by WaitFor; set after the form is created
        private class QueueContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<Tuple<SendOrPostCallback, object>> posted = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue(Tuple.Create(d, state));
            public void RunPosted()
            {
                while (posted.TryDequeue(out Tuple<SendOrPostCallback, object> item)) item.Item1(item.Item2);
            }
        }

        private static void UseQueueContext() => SynchronizationContext.SetSynchronizationContext(new QueueContext());

        private static void WaitFor(Func<bool> done)
        {
            DateTime until = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < until)
            {
                (SynchronizationContext.Current as QueueContext)?.RunPosted();
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        // A test install with Settings.xml pointing at it, and body run on an STA thread with a WinForms synchronization context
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
                settings.SharedPath = server.Settings.SharedPath;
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
                if (error != null) throw new Exception("Dialog test failed", error);
            }
            finally
            {
                XmlServerSettings.SettingsFileName = oldFileName;
            }
        }

        [Fact]
        public void EditDomainGroupFormSavesTheGroupAndReadsItBack()
        {
            WithServer(server =>
            {
                TestDb.CreateUser(server, "catchme", "Secret#123");
                int recNo = DomainsAndGroups.GetDomainGroupRecNo(server.ConnectionString, "_Default");
                using (var form = new EditDomainGroupForm(recNo))
                {
                    form.Show(); // Load reads the record
                    UseQueueContext();
                    Field<ComboBox>(form, "catchAllComboBox").Text = "catchme";
                    Field<TextBox>(form, "broadcastTextBox").Text = "everyone";
                    Field<NumericUpDown>(form, "quotaUpDown").Value = 50;
                    Field<NumericUpDown>(form, "maxUsersUpDown").Value = 20;
                    Field<TextBox>(form, "bouncesFromTextBox").Text = "bounces@example.com";
                    Field<TextBox>(form, "localHostTextBox").Text = "mail.example.com";
                    Field<ComboBox>(form, "spfComboBox").SelectedIndex = 2;
                    Field<ComboBox>(form, "greylistingComboBox").SelectedIndex = 1;
                    Invoke(form, "okButton_Click");
                    WaitFor(() => form.DialogResult == DialogResult.OK);
                    Assert.Equal("_Default", form.CurrentDomainGroup);
                }

                DomainGroupRecord rec = DomainsAndGroups.GetDomainGroupRecord(server.ConnectionString, recNo);
                Assert.Equal("catchme", rec.CatchAllAccount);
                Assert.Equal("everyone", rec.BroadcastAccount);
                Assert.Equal(50, rec.Quota);
                Assert.Equal(20, rec.MaxUsers);
                Assert.Equal("bounces@example.com", rec.BouncesFrom);
                Assert.Equal("mail.example.com", rec.LocalHost);
                Assert.Equal(2, rec.Spf);
                Assert.Equal(1, rec.Greylisting);

                using (var form = new EditDomainGroupForm(recNo))
                {
                    form.Show();
                    Assert.Equal("catchme", Field<ComboBox>(form, "catchAllComboBox").Text);
                    Assert.Equal(50, Field<NumericUpDown>(form, "quotaUpDown").Value);
                    Assert.Equal("Disabled", Field<ComboBox>(form, "spfComboBox").Text);
                }
            });
        }

        [Fact]
        public void SqlCommandFormShowsTheRowsOfASelect()
        {
            WithServer(server =>
            {
                DomainsAndGroups.InsertDomainGroup(server.ConnectionString, server.Settings.UsersPath, "Second", "", "", 0, 100, 100, "", "", "");
                using (var form = new SqlCommandForm(server.ConnectionString))
                {
                    form.Show();
                    Field<TextBox>(form, "commandTextBox").Text = "SELECT RecNo, DomainGroup FROM DomainGroups ORDER BY RecNo";
                    Invoke(form, "executeButton_Click");
                    var grid = Field<DataGridView>(form, "resultsGridView");
                    var table = (DataTable)grid.DataSource;
                    Assert.Equal(new[] { "_Default", "Second" }, table.Rows.Cast<DataRow>().Select(r => (string)r["DomainGroup"]).ToArray());
                    Assert.Equal(2, grid.Rows.Count);
                    Assert.Equal("2 row(s)", Field<Label>(form, "statusLabel").Text);
                }
            });
        }

        [Fact]
        public void DeleteOldMessagesFormDeletesOldMessagesAndKeepsNewOnes()
        {
            WithServer(server =>
            {
                TestDb.CreateUser(server, "keeper", "Secret#123");
                string inbox = server.Settings.UsersPath + "_Default/keeper/INBOX/";
                string message = "From: a@example.com\r\nTo: keeper@example.com\r\nSubject: {0}\r\n\r\nBody\r\n";
                Mailboxes.PutToMailbox(server.ConnectionString, inbox, "old-1", DateTime.Now.AddDays(-400), string.Format(message, "old"));
                Mailboxes.PutToMailbox(server.ConnectionString, inbox, "old-2", DateTime.Now.AddDays(-31), string.Format(message, "old"));
                Mailboxes.PutToMailbox(server.ConnectionString, inbox, "new-1", DateTime.Now.AddDays(-29), string.Format(message, "new"));
                Mailboxes.PutToMailbox(server.ConnectionString, inbox, "new-2", DateTime.Now, string.Format(message, "new"));

                using (var form = new DeleteOldMessagesForm())
                {
                    form.Show(); // Load lists the domain groups; the first entry is all of them
                    UseQueueContext();
                    Field<NumericUpDown>(form, "ageUpDown").Value = 30;
                    Invoke(form, "deleteButton_Click");
                    var status = Field<Label>(form, "statusLabel");
                    WaitFor(() => status.Text.StartsWith("Deleted"));
                    Assert.Equal("Deleted 2 message(s)", status.Text);
                }

                var items = new List<ImapItem>();
                Mailboxes.FillImapItems(server.ConnectionString, inbox, ref items);
                Assert.Equal(new[] { "new-1", "new-2" }, items.Select(i => i.Uidl).OrderBy(u => u).ToArray());
            });
        }
    }
}
