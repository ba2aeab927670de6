/*
 * Runs an end-to-end check of the anti-spam form. The test writes a Settings.xml, at a redirected
 * file name, that points at a new SQLite database. It then runs AntiSpamForm on its own STA
 * thread, adds a banned range through the modal add dialog, and presses OK. Finally it reads the
 * database through IpFilters to confirm the range was saved. The redirected static file name is
 * restored in finally. The collection attribute keeps tests that share it from running in
 * parallel.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Galranex.MailServer.AbuseIPDB;
using Galranex.MailServer.Data;
using Galranex.MailServer.Settings;
using MailServerUi;
using Xunit;
using static Galranex.Tests.UiTest;

namespace Galranex.Tests
{
    // Needs a display: run under Xvfb (xvfb-run). The form reads Settings.xml, so the file name is redirected here.
    [Collection("XmlServerSettings")]
    public class AntiSpamFormTests
    {
        /// <summary>
        /// GetField returns null for a name that doesn't exist, so a renamed private field fails
        /// the test with a NullReferenceException here.
        /// </summary>
        private static object Field(object form, string name) =>
            typeof(AntiSpamForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        [Fact]
        public void BannedRangeAddedOnTheFormIsSavedToIpFilters()
        {
            string connString = TestDb.Create();
            string oldFileName = XmlServerSettings.SettingsFileName;
            // Every XmlServerSettings created in this process now reads and writes this temporary
            // file until the finally block restores the old name.
            XmlServerSettings.SettingsFileName = TestDb.NewFolder() + "Settings.xml";
            try
            {
                var settings = new XmlServerSettings(false);
                settings.ConnectionString = connString;
                settings.DbType = "sqlite";
                settings.Save();

                Exception error = null;
                // Windows Forms needs an STA thread with its own message loop, and xUnit's test
                // thread is not guaranteed to be STA.
                var thread = new Thread(() =>
                {
                    try
                    {
                        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                        using (var form = new AntiSpamForm())
                        {
                            form.Show(); // Load fills every page from the database; AbuseIPDB comes last
                            WaitFor(() => ((BindingSource)Field(form, "abuseIPDBBindingSource")).DataSource is AbuseIPDBSettings);

                            // "Add" on the Banned Hosts page opens AddIPEntryForm modally: type the range there and press its OK
                            var timer = new System.Windows.Forms.Timer { Interval = 100 };
                            // The timer ticks inside the modal dialog's message loop, which is
                            // still running while the Invoke below is blocked. It stops itself
                            // before typing and clicking, so OK is pressed only once.
                            timer.Tick += (s, e) =>
                            {
                                var dialog = Application.OpenForms.OfType<AddIPEntryForm>().FirstOrDefault();
                                if (dialog == null || !dialog.Visible) return;
                                timer.Stop();
                                dialog.Controls.OfType<TextBox>().First().Text = "10.1.0.0/16";
                                dialog.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                            };
                            timer.Start();
                            // The private handler is called with BHAddLabel as sender and null
                            // event args. It returns only after the modal dialog has closed.
                            typeof(AntiSpamForm).GetMethod("AddLabel_LinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                                .Invoke(form, new object[] { Field(form, "BHAddLabel"), null });
                            // Checks that the entry reached the list before saving, so a failure
                            // is traced to the dialog step rather than the save.
                            Assert.Contains("10.1.0.0/16", ((ListView)Field(form, "BHListView")).Items.Cast<ListViewItem>().Select(i => i.Text));

                            ((Button)Field(form, "okButton")).PerformClick(); // saves every page, then sets DialogResult
                            WaitFor(() => form.DialogResult == DialogResult.OK);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Stored so that Assert.Null reports it on the test thread. An exception
                        // left on this worker thread would not fail the test.
                        error = ex;
                    }
                });
                // As a background thread, a form that hangs past the join timeout does not keep
                // the test process alive.
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                Assert.True(thread.Join(TimeSpan.FromSeconds(90)), "the form did not finish (a message box open?)");
                Assert.Null(error);

                using (var banned = new IpFilters(connString, "banned"))
                {
                    Assert.True(banned.IsMatch("10.1.200.3"));
                    Assert.False(banned.IsMatch("10.2.0.1"));
                }
            }
            finally
            {
                XmlServerSettings.SettingsFileName = oldFileName;
            }
        }
    }
}
