/*
 * Drives three WinForms dialogs of the admin program without a user. Each test opens a form, sets
 * controls found by field name through UiTest.Field, calls a click handler by name through
 * UiTest.Invoke, and then checks the database or the form. WithServer passes a test server to each
 * callback. The domain group form is reopened after saving to prove that the saved values are
 * loaded back into its controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.Settings;
using MailServerUi;
using Xunit;
using static Galranex.Tests.UiTest;

namespace Galranex.Tests
{
    // Dialogs of the admin program, driven through their own handlers. Needs a display: run under Xvfb (xvfb-run).
    // The dialogs read Settings.xml, so the file name is redirected to the test install.
    [Collection("XmlServerSettings")]
    public class DialogTests
    {
        [Fact]
        public void EditDomainGroupFormSavesTheGroupAndReadsItBack()
        {
            WithServer(server =>
            {
                // The catch-all field takes a user name, so an account named catchme is created
                // first.
                TestDb.CreateUser(server, "catchme", "Secret#123");
                int recNo = DomainsAndGroups.GetDomainGroupRecNo(server.ConnectionString, "_Default");
                using (var form = new EditDomainGroupForm(recNo))
                {
                    form.Show(); // Load reads the record
                    SynchronizationContext.SetSynchronizationContext(new TestThreadContext());
                    Field<ComboBox>(form, "catchAllComboBox").Text = "catchme";
                    Field<TextBox>(form, "broadcastTextBox").Text = "everyone";
                    Field<NumericUpDown>(form, "quotaUpDown").Value = 50;
                    Field<NumericUpDown>(form, "maxUsersUpDown").Value = 20;
                    Field<TextBox>(form, "bouncesFromTextBox").Text = "bounces@example.com";
                    Field<TextBox>(form, "localHostTextBox").Text = "mail.example.com";
                    // Index 2 of the SPF list is stored as 2 and, as the reopened form shows, is
                    // displayed as "Disabled".
                    Field<ComboBox>(form, "spfComboBox").SelectedIndex = 2;
                    Field<ComboBox>(form, "greylistingComboBox").SelectedIndex = 1;
                    Invoke(form, "okButton_Click");
                    // The test waits for DialogResult to become OK instead of assuming that the
                    // handler finished inside Invoke.
                    WaitFor(() => form.DialogResult == DialogResult.OK);
                    Assert.Equal("_Default", form.CurrentDomainGroup);
                }

                // The record is read through the data layer, not the form, so this checks what was
                // actually saved.
                DomainGroupRecord rec = DomainsAndGroups.GetDomainGroupRecord(server.ConnectionString, recNo);
                Assert.Equal("catchme", rec.CatchAllAccount);
                Assert.Equal("everyone", rec.BroadcastAccount);
                Assert.Equal(50, rec.Quota);
                Assert.Equal(20, rec.MaxUsers);
                Assert.Equal("bounces@example.com", rec.BouncesFrom);
                Assert.Equal("mail.example.com", rec.LocalHost);
                Assert.Equal(2, rec.Spf);
                Assert.Equal(1, rec.Greylisting);

                // A new form instance loads the saved record again, testing the read path as well
                // as the write path.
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
                // Adds a second domain group so the query returns two rows in RecNo order, with
                // _Default first.
                DomainsAndGroups.InsertDomainGroup(server.ConnectionString, server.Settings.UsersPath, "Second", "", "", 0, 100, 100, "", "", "");
                using (var form = new SqlCommandForm(server.ConnectionString))
                {
                    form.Show();
                    Field<TextBox>(form, "commandTextBox").Text = "SELECT RecNo, DomainGroup FROM DomainGroups ORDER BY RecNo";
                    Invoke(form, "executeButton_Click");
                    var grid = Field<DataGridView>(form, "resultsGridView");
                    // The grid is bound to a DataTable, so its rows can be checked through the
                    // data source as well as through the grid.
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
                // Messages are 400, 31, 29 and 0 days old against a 30-day limit: the first two
                // are older and must be deleted, while the last two stay.
                Mailboxes.PutToMailbox(server.ConnectionString, inbox, "old-1", DateTime.Now.AddDays(-400), string.Format(message, "old"));
                Mailboxes.PutToMailbox(server.ConnectionString, inbox, "old-2", DateTime.Now.AddDays(-31), string.Format(message, "old"));
                Mailboxes.PutToMailbox(server.ConnectionString, inbox, "new-1", DateTime.Now.AddDays(-29), string.Format(message, "new"));
                Mailboxes.PutToMailbox(server.ConnectionString, inbox, "new-2", DateTime.Now, string.Format(message, "new"));

                using (var form = new DeleteOldMessagesForm())
                {
                    form.Show(); // Load lists the domain groups; the first entry is all of them
                    SynchronizationContext.SetSynchronizationContext(new TestThreadContext());
                    // The group selection is left at its first entry, so the age limit applies to
                    // every domain group.
                    Field<NumericUpDown>(form, "ageUpDown").Value = 30;
                    Invoke(form, "deleteButton_Click");
                    var status = Field<Label>(form, "statusLabel");
                    // Waits until the status shows a "Deleted" message, then expects the count of
                    // the two old messages.
                    WaitFor(() => status.Text.StartsWith("Deleted"));
                    Assert.Equal("Deleted 2 message(s)", status.Text);
                }

                var items = new List<ImapItem>();
                Mailboxes.FillImapItems(server.ConnectionString, inbox, ref items);
                // The UIDLs are sorted before comparing, because the order of the remaining items
                // is not part of the check.
                Assert.Equal(new[] { "new-1", "new-2" }, items.Select(i => i.Uidl).OrderBy(u => u).ToArray());
            });
        }
    }
}
