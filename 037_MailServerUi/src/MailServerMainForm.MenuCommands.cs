/*
 * Handles the main window's menu commands and a few tree and list events. These open modal
 * dialogs, confirm and start long database maintenance jobs, check for a newer release, add domain
 * groups and domains to the tree, and import dropped message files into a user's inbox. Long jobs
 * run on BackgroundWorker instances, either created per call (cleanup, schema catch-up, version
 * check) or kept on the form (rebuildWorker, usageRecalcWorker). They report back through AddToLog
 * or a message box when they finish. Most handlers read the shared serverSettings, and several
 * read or write form state such as currentDomainGroup, serverOptions, newVersionDate,
 * isMailbagOnly and the selected tab.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.Data;
using System.Data.SqlClient;

using Galranex.Internet;
using Galranex.Plugins;
using Galranex.Web;

using Galranex.MailServer.Data;
using Galranex.MailServer.Db;
using Galranex.Delivery;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Interfaces;

using Galranex.MailServer.ModulesInterfaces;
using Galranex.MailServer.AbuseIPDB;
using Galranex.MailServer.SmtpPlugins;

using System.Windows.Forms.DataVisualization.Charting;
using Galranex.MailServer.Maintenance;
using Microsoft.Data.Sqlite;


namespace MailServerUi
{
    public partial class MailServerMainForm : System.Windows.Forms.Form
    {
        private void deleteOldMessagesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Forms shown with ShowDialog are not disposed when they close, so this handler and
            // the others like it dispose the dialog in a finally block, which also covers a
            // ShowDialog that throws.
            var frm = new DeleteOldMessagesForm();
	    try
	    {
		    frm.ShowDialog();
	    }
	    finally
	    {
		    frm.Dispose();
	    }
        }

        /// <summary>
        /// Runs a fixed sequence of database cleanups on a new BackgroundWorker so the window stays
        /// responsive. Every step writes a line to the live log before it starts and usually
        /// another with its result. All steps share one DoWork body, so an exception in any step
        /// skips the steps after it. That exception then surfaces in RunWorkerCompleted instead of
        /// the completion line.
        /// </summary>
        private void PerformCleanup()
        {
            BackgroundWorker wrk = new BackgroundWorker();
            wrk.DoWork += (sender, e) =>
                              {
                                  // The outbox, POP/IMAP-before-SMTP and lockout resets come first
                                  // and log no counts, because their return values are not read.
                                  AddToLog(this, "Resetting outbox");
                                  DeliveryQueue.ResetOutbox(serverSettings.ConnectionString);

                                  AddToLog(this, "Resetting POP/IMAP Before SMTP database");
                                  PopBeforeSmtp.Reset(serverSettings.ConnectionString);

                                  AddToLog(this, "Resetting lockout manager databases");
                                  AutoLockout.Reset(serverSettings.ConnectionString);

                                  AddToLog(this, "Removing expired records from the lockout manager database");
                                  // Each counting cleanup returns how many rows it removed, or a
                                  // negative value, which is logged as the table having been
                                  // truncated. For example, 12 logs "Removed 12 expired records"
                                  // and -1 logs the truncation line. res is reused, so each check
                                  // reads only the latest call's result.
                                  int res = AutoLockout.CleanUpLockedOut(serverSettings.ConnectionString);
                                  if (res >-1)
                                  {
                                      AddToLog(this, "Removed " + res + " expired records");
                                  }
                                  else
                                  {
                                      AddToLog(this, "Table was truncated.  Over 5000 records");
                                  }

                                  AddToLog(this, "Removing expired records from the address verification cache");
                                  res = AddrVerificationCache.CleanUp(serverSettings.ConnectionString);
                                  if (res > -1)
                                  {
                                      AddToLog(this, "Removed " + res + " expired records");
                                  }
                                  else
                                  {
                                      AddToLog(this, "Table was truncated.  Over 5000 records");
                                  }

                                  AddToLog(this, "Removing expired records from DNS Cache");
                                  res = DnsCache.ResetDnsCache(serverSettings.ConnectionString);
                                  if (res > -1)
                                  {
                                      AddToLog(this, "Removed " + res + " expired records");
                                  }
                                  else
                                  {
                                      AddToLog(this, "Table was truncated.  Over 5000 records");
                                  }


                                  AddToLog(this, "Removing expired records from autoresponder cache");
                                  res = AutoresponderCache.Reset(serverSettings.ConnectionString);
                                  if (res > -1)
                                  {
                                      AddToLog(this, "Removed " + res + " expired records");
                                  }
                                  else
                                  {
                                      AddToLog(this, "Table was truncated.  Over 5000 records");
                                  }

                                  AddToLog(this, "Removing expired records from greylisting database");
                                  res = Greylisting.ResetGreylistingResults(serverSettings.ConnectionString);
                                  if (res > -1)
                                  {
                                      AddToLog(this, "Removed " + res + " expired records");
                                  }
                                  else
                                  {
                                       AddToLog(this, "Table was truncated.  Over 5000 records");
                                  }

                                  AddToLog(this, "Removing blank entries from IP filters");
                                  // The IP filter cleanup result goes straight into the log as a
                                  // count, without the negative-value branch used for the cache
                                  // tables.
                                  res = IpFilters.CleanUp(serverSettings.ConnectionString);
                                  AddToLog(this, "Removed " + res + " blank entries");

                                  AddToLog(this, "Removing expired records from GeoIpCache");
                                  res = GeoIP.CleanUp(serverSettings.ConnectionString);
                                  if (res > -1)
                                  {
                                      AddToLog(this, "Removed " + res + " expired records");
                                  }
                                  else
                                  {
                                      AddToLog(this, "Table was truncated.  Over 5000 records");
                                  }


                                  AddToLog(this, "Removing expired records from AbuseIPDB cache");
                                  // One AbuseIPDBDatabases instance serves both the results-cache
                                  // cleanup and, when it applies, the blacklist wipe below.
                                  AbuseIPDBDatabases dbs = new AbuseIPDBDatabases(serverSettings.ConnectionString);
                                  res = dbs.CleanUpAbuseCheckResultsCache(7);                                  
                                  AddToLog(this, "Removed " + res + " expired records");
                                  AbuseIPDBSettings abuseIPDBSettings = new AbuseIPDBSettings(serverSettings.ConnectionString);
                                  // The AbuseIPDB settings are read fresh from the database at
                                  // this point. The whole blacklist database is emptied only when
                                  // UseBlacklist is off; when it is on, the blacklist entries stay
                                  // untouched.
                                  if (!abuseIPDBSettings.UseBlacklist)
                                  {
                                      AddToLog(this, "Clearing Blacklist database");
                                      dbs.CleanBlacklistDatabase();
                                      AddToLog(this, "Blacklist database has been cleared");
                                  }

                                  // The shared folder rights cleanup works from the shared path
                                  // rather than the connection string. Its count is logged as the
                                  // number of rights entries removed for users that no longer
                                  // exist.
                                  res = SharedFolderRights.CleanUpSharedFolderRights(serverSettings.SharedPath);
                                  AddToLog(this, "Removed " + res + " non-existing user from shared folders");

                              };
            // RunWorkerCompleted gets any exception thrown in DoWork through e.Error. Only its
            // Message reaches the live log; the rest of the exception is not recorded.
            wrk.RunWorkerCompleted += (sender, e) =>
                                          {
                                              if (e.Error != null)
                                              {
                                                  AddToLog(this, "Error: " + e.Error.Message);  
                                              }
                                              else
                                              {
                                                  AddToLog(this, "Cleanup has been completed");
                                              }
                                          };
            // RunWorkerAsync returns at once, so PerformCleanup finishes long before the cleanup
            // does. Progress shows up only in the live log.
            wrk.RunWorkerAsync();
        }

        private void cleanupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to clean up databases?", "Clean up Databases", MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The live log tab is selected before the worker starts so that the first progress
                // lines are visible as they arrive.
                mainTabControl.SelectedTab = liveLogTabPage;
                PerformCleanup();
            }
        }

        /// <summary>
        /// The quick setup wizard treats any nonzero sum of users plus mailbags as an already
        /// configured server.
        /// </summary>
        private int CountUsersAndMailbags()
        {
            return Users.TotalUsers(serverSettings.ConnectionString) + Mailbags.TotalMailbags(serverSettings.ConnectionString);
        }

        /// <summary>
        /// This async void handler refuses to run the wizard on a server that already has any user
        /// or mailbag. It then shows the wizard modally and, once it closes, reloads the domain
        /// tree, the users and distribution lists of the "_Default" group, and the outbox count.
        /// </summary>
        private async void quickSetupWizardMenuItem_Click(object sender, EventArgs e)
        {
            if (CountUsersAndMailbags() > 0)
            {
                MessageBox.Show("This wizard will work only when you have no users and no mailbags on your server.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ServerWizardForm frm = new ServerWizardForm();
            try
            {                
                frm.ShowDialog();
                // The dialog result is not checked, so the lists are reloaded whether the wizard
                // was finished or cancelled. The awaits resume on the UI thread through the
                // WinForms synchronization context, so the later UI updates run on the right
                // thread.
                await FillDomainsAsync();
                await FillUsersAndDistribListsAsync("_Default");
                UpdateOutboxCountLabel();
            }
            finally
            {
                frm.Dispose();
            }
        }

        private void paranoidMenuItem_Click(object sender, EventArgs e)
        {
            var frm = new ParanoidForm(serverSettings.ConnectionString);
            try
            {
                frm.ShowDialog();
            }
            finally
            {
                frm.Dispose();
            }
        }

        /// <summary>
        /// The options are loaded asynchronously before anything is shown. When user statistics are
        /// disabled, the user gets a warning that points to the setting, and the statistics form is
        /// never created.
        /// </summary>
        private async void statisticsMenuItem_Click(object sender, EventArgs e)
        {
           SqlServerOptions serverOptions = await SqlServerOptions.CreateAsync(serverSettings.ConnectionString);

            if (!serverOptions.EnableUserStatistics)
            {
                MessageBox.Show("User Statistics appears to be disabled. It can be enabled at\nSettings - Options - Advanced - Enable User Statistics", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var frm = new FullStatsForm(serverSettings.ConnectionString);
            try
            {
                frm.ShowDialog();
            }
            finally
            {
                frm.Dispose();
            }
        }

        /// <summary>
        /// Shutdown bookkeeping runs in this order: flag the form as closing, stop the status panel
        /// timer, then stop and release the graph processor. The window size is stored only in the
        /// Normal state, because a maximized or minimized Size would not be a usable size to
        /// restore. Save runs in every case, so settings changed elsewhere are also written.
        /// </summary>
        private void MailServerMainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            closing = true;
            statusPanelTimer.Enabled = false;
            // Setting the field to null after Stop means a second pass through this handler does
            // not stop the graph processor again.
            if (graphProcessor != null)
            {
                graphProcessor.Stop();
                graphProcessor = null;
            }
            if(WindowState==FormWindowState.Normal)
            {
                Properties.Settings.Default.WindowSize = this.Size;
            }
            Properties.Settings.Default.Save();
        }

        private async void antiSpamMenuItem_Click(object sender, EventArgs e)
        {
            AntiSpamForm frm = new AntiSpamForm();
	    try
	    {
		    // The dialog is told whether the server runs in mailbag-only mode before it is shown.
		    frm.IsMailbagOnly = isMailbagOnly;
		    // The shared serverOptions are reloaded only when the user confirms with OK. The stats
		    // panel is refreshed in every case, even after Cancel.
		    if (frm.ShowDialog() == DialogResult.OK)
		    {
			await serverOptions.FillDataAsync(serverSettings.ConnectionString);
		    }
		    UpdateStatsPanel();
	    }
	    finally
	    {
		    frm.Dispose();
	    }
        }

        /// <summary>
        /// Shows the server options dialog and always reloads serverOptions afterwards. The log
        /// text box is then adjusted to the NumberOfLogLines value that was just loaded.
        /// </summary>
        private async void serverOptionsMenuItem_Click(object sender, EventArgs e)
        {
            ServerOptionsForm frm = new ServerOptionsForm();
	    try
	    {
		    frm.IsMailbagOnly = isMailbagOnly;
		    frm.ShowDialog();

		    await serverOptions.FillDataAsync(serverSettings.ConnectionString);
		    // A positive limit trims the log to its last lines and leaves only the horizontal
		    // scroll bar. For example, 500 keeps the bottom 500 lines. Zero or a negative value
		    // leaves the log untrimmed with both scroll bars.
		    if (serverOptions.NumberOfLogLines > 0)
		    {
			logTextBox.ScrollBars = RichTextBoxScrollBars.Horizontal;
			KeepLogTextBoxBottomLines(serverOptions.NumberOfLogLines);
		    }
		    else
		    {
			logTextBox.ScrollBars = RichTextBoxScrollBars.Both;
		    }
	    }
	    finally
	    {
		    frm.Dispose();
	    }
        }

        private void deleteOldStatisticsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var frm = new DeleteOldStatisticsForm();
	    try
	    {
		    frm.ShowDialog();
	    }
	    finally
	    {
		    frm.Dispose();
	    }
        }

        /// <summary>
        /// Licensed installs compare the support expiry from the license with newVersionDate. If
        /// support ended before that release date, the user must confirm before the download page
        /// opens. Unlicensed installs go straight to the download page.
        /// </summary>
        private void NewVersionLabel_Click(object sender, EventArgs e)
        {
            bool proceed = true;
            if (Security.IsLicensed(serverSettings.License))
            {
                var expiry = Security.GetSupportExpires(serverSettings.License);
                // newVersionDate is filled in only by CheckForNewVersion when it finds a newer
                // release, which is also the only time this label becomes visible.
                if (expiry < newVersionDate)
                {
                    proceed = MessageBox.Show("New version is available, but it was released after your support expiry date\r\nDo you still want to proceed?", "New Version", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) ==
                        DialogResult.Yes;
                    
                }
            }
            if (proceed)
            {
                System.Diagnostics.Process.Start("https://www.vendor.example/rootpages/Download");
            }
        }
        
        /// <summary>
        /// Skips the check while the next-check time in serverSettings is still in the future.
        /// Otherwise it queries the version web service on a worker thread and compares the answer
        /// on the UI thread in RunWorkerCompleted.
        /// </summary>
        private void CheckForNewVersion()
        {
            if (serverSettings.CheckForNewVersionDateTime > DateTime.Now)
                return;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate (object o, DoWorkEventArgs args)
            {
                using (NewVersionCheck.VersionCheckService service = new NewVersionCheck.VersionCheckService())
                {
                    // The result array holds the version string at index 0 and the release date at
                    // index 1. The completion handler relies on that order when it casts the
                    // entries.
                    args.Result = new object[] { service.GetMailServerDotNetVersionNumber(), service.GetMailServerDotNetVersionDate() };
                }
            };
            worker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args)
            {
                // no answer from the version server: nothing to offer
                if (args.Error != null)
                    return;
                object[] result = (object[])args.Result;
                // System.Version compares each numeric component separately. For example, "2.1.10"
                // is newer than "2.1.9", which a plain string comparison would get wrong. An equal
                // or older server version leaves the label hidden and shows no dialog.
                if (new Version((string)result[0]) > new Version(GetVersion()))
                {
                    newVersionDate = (DateTime)result[1];
                    // The release date is kept for NewVersionLabel_Click, and the label stays
                    // visible after the dialog closes so that the download can be started later.
                    newVersionLabel.Visible = true;
                    using (NewVersionsForm form = new NewVersionsForm())
                    {
                        form.ShowDialog(this);
                    }
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Only the first selected item is used. Items whose ImageIndex is not 0 are refused with
        /// the principal-users message. After confirmation, the user name and currentDomainGroup
        /// are packed into a MaintInfoRec and passed to rebuildWorker.
        /// </summary>
        private void rebuildUserMenuItem_Click(object sender, EventArgs e)
        {
            if (usersListView.SelectedItems.Count > 0)
            {
                ListViewItem item = usersListView.SelectedItems[0];
                if (item.ImageIndex == 0)
                {
                    if (MessageBox.Show("This will reset indexes for all folders for selected user.\r\nAre you sure?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        MaintInfoRec rec = new MaintInfoRec();
                        rec.Operation = MaintOperation.RebuildUser;
                        rec.UserName = item.Text;
                        rec.DomainGroup = currentDomainGroup;
                        // BackgroundWorker throws InvalidOperationException when RunWorkerAsync is
                        // called while it is busy. Because both rebuild commands share
                        // rebuildWorker, only one rebuild can run at a time.
                        rebuildWorker.RunWorkerAsync(rec);
                        this.mainTabControl.SelectedTab = this.liveLogTabPage;
                    }
                }
                else
                    MessageBox.Show("This option works only for principal users", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
        }

        /// <summary>
        /// Level 1 is a direct child of the tree root, which is a domain group node. The domain
        /// group sent to the worker is the currentDomainGroup field, not the selected node's text.
        /// </summary>
        private void rebuildDomainGroupMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode node = this.domainsTreeView.SelectedNode;
            if (node.Level == 1)
            {
                if (MessageBox.Show("This will reset indexes for all folders for all users for selected domain group.\r\nAre you sure?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    MaintInfoRec rec = new MaintInfoRec();
                    rec.Operation = MaintOperation.RebuildDomainGroup;
                    // The user name is left blank because the RebuildDomainGroup branch in
                    // rebuildWorker_DoWork reads only DomainGroup.
                    rec.UserName = "";
                    rec.DomainGroup = currentDomainGroup;
                    rebuildWorker.RunWorkerAsync(rec);
                    this.mainTabControl.SelectedTab = this.liveLogTabPage;
                }
            }
            else
                MessageBox.Show("This operation works only for server and domain groups", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

        }

        /// <summary>
        /// Runs on a worker thread with the MaintInfoRec passed to RunWorkerAsync. A new
        /// ServerMaintenance instance is created for each run, and its OnLog event is wired to
        /// AddToLog so that progress reaches the live log. An operation value that matches no case
        /// does nothing and completes as a success.
        /// </summary>
        private void rebuildWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            MaintInfoRec rec = (MaintInfoRec)e.Argument;
            ServerMaintenance maint = new ServerMaintenance();
            maint.OnLog+=(AddToLog);
            switch (rec.Operation)
            {
                case MaintOperation.RebuildUser:
                    maint.RebuildUser(rec.UserName, rec.DomainGroup);
                    break;
                case MaintOperation.RebuildDomainGroup:
                    maint.RebuildDomainGroup(rec.DomainGroup);
                    break;
                case MaintOperation.RebuildServer:
                    maint.RebuildServer();
                    break;
            }
        }

        /// <summary>
        /// Runs after DoWork ends and reports either the exception message or a finished notice.
        /// Log output from the rebuild stays on the live log tab.
        /// </summary>
        private void rebuildWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
                MessageBox.Show("Rebuild has finished", "Done", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void connectionStringMenuItem_Click(object sender, EventArgs e)
        {
            SqlOptionsForm frm = new SqlOptionsForm();
	    try
	    {
		    frm.ShowDialog();
	    }
	    finally
	    {
		    frm.Dispose();
	    }

        }

        private void bouncedMessagesMenuItem_Click(object sender, EventArgs e)
        {
            BouncedMessagesForm frm = new BouncedMessagesForm();
	    try
	    {
		    frm.ShowDialog();
	    }
	    finally
	    {
		    frm.Dispose();
	    }
        }

        private void recalculateMailboxUsageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // An enabled stop button is taken to mean the server is running, and the recalculation
            // is refused in that state.
            if (this.stopButton.Enabled)
            {
                MessageBox.Show("You should stop the server before performing this operation.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (MessageBox.Show("This will recalculate mailbox usage for all users and may take some time.\r\nAre you sure?", "Recalculate Usage", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                this.usageRecalcWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Walks every domain group and every principal user in each group, calling GetUsageForUser
        /// once per user. Its return value is discarded, so the loop exists only to drive that
        /// per-user call. An exception stops the walk and is reported by
        /// usageRecalcWorker_RunWorkerCompleted.
        /// </summary>
        private void usageRecalcWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            foreach (string domainGroup in DomainsAndGroups.GetDomainGroups(serverSettings.ConnectionString))
            {
                foreach (string userName in Users.GetPrincipalUsers(serverSettings.ConnectionString, domainGroup))
                {
                    Users.GetUsageForUser(serverSettings.ConnectionString, userName, domainGroup);
                }
            }
        }

        private void usageRecalcWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
                MessageBox.Show("Operation has completed", "Recalculate Usage", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Chooses the schema catch-up routine from DbUtils.DbType. Equals is an ordinal,
        /// case-sensitive comparison, so only the exact string "sql" takes the SQL Server branch;
        /// "SQL" or any other value takes the SQLite branch. On the SQLite branch, data fields are
        /// also cleared when message storage uses the file system.
        /// </summary>
        private void UpdateRecentStructuralChanges()
        {
            BackgroundWorker wrk = new BackgroundWorker();
            wrk.DoWork += (sender, e) =>
                              {
                                  if (DbUtils.DbType.Equals("sql"))
                                  {
                                      DbUtils.CatchUp(serverSettings.ConnectionString);
                                  }
                                  else
                                  {
                                      DbUtils.CatchUpSQLite(serverSettings.ConnectionString);
                                      if (serverSettings.UseFileSystem)
                                      {
                                          DbUtils.ClearDataFields(serverSettings.ConnectionString);
                                      }
                                  }
                              };
            // The completion handler runs on the UI thread, so showing a MessageBox there is
            // allowed.
            wrk.RunWorkerCompleted += (sender, e) =>
                                          {
                                              if (e.Error != null)
                                              {
                                                  MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                              }
                                              else
                                              {
                                                  MessageBox.Show("Latest changes have be applied to the " +
                                                                  "database", "Done", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                              }
                                          };
            wrk.RunWorkerAsync();
        }

        private void catchUpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("This will apply recent structural changes to the database.\r\nProceed?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                UpdateRecentStructuralChanges();
            }
        }

        private void importSettingsToRegistryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("This option is used to make older versions of Mail Filter Pro by sssolutions,\r\nand other third party products, which relay on the data from registry, compatible\r\nwith the current version of mail server.\r\nProceed?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                
            }
        }

        private void importFromCSVFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode node = this.domainsTreeView.SelectedNode;
            if (node.Level == 1)
            {
                MessageBox.Show("Not Implemented.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
                MessageBox.Show("This operation works only for server and domain groups", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

        }

        /// <summary>
        /// Limits which tree labels can be renamed. The root node (level 0) never can. A domain
        /// group node (level 1) can be edited only when its text matches newDomainGroup, ignoring
        /// case, and never when it is "_Default", even if it matches. For example, with
        /// newDomainGroup "Sales", a node "sales" is editable and "Support" is not. Deeper nodes
        /// are not restricted here.
        /// </summary>
        private void domainsTreeView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            switch (e.Node.Level)
            {
                case 0:
                    e.CancelEdit = true;
                    break;
                case 1:
                    if (String.Compare(e.Node.Text, newDomainGroup, true) != 0)
                        e.CancelEdit = true;
                    if (e.Node.Text == "_Default")
                        e.CancelEdit = true;
                    break;
            }
        }

        private void newDomainGroupMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                string newName = "";
                // A blank name is rejected by the input form's message, and the empty-string check
                // below also skips any blank value that comes back.
                if (StringInputForm.InputString("New Domain Group", "Enter domain group name:", "Domain group name cannot be blank", ref newName))
                {
                    if (newName != "")
                    {
                        bool proceed = true;
                        // A name that passes the domain-name check only triggers a warning, with
                        // No as the default button. Answering No cancels the whole operation.
                        if (IpUtils.DomainNameValid(newName))
                        {
                            proceed = MessageBox.Show("It is not recommended to use domain name as a domain\r\ngroup name. Consider using something more meaningful,\r\nlike, Group of vendor.example, and add domain names\r\nunder the domain group.\r\n\r\nDo you still want to proceed?", 
                                "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;

                        }
                        if (proceed)
                        {
                            // A duplicate name is reported by throwing, and the catch below turns
                            // that into an error box without touching the database or the tree.
                            if (DomainsAndGroups.DomainGroupExists(serverSettings.ConnectionString, newName))
                                throw new Exception("Domain group with this name already exists");

                            // The database insert happens before the tree node is added, so a
                            // failed insert leaves the tree unchanged. New groups are always added
                            // under the root node Nodes[0].
                            DomainsAndGroups.InsertDomainGroup(serverSettings.ConnectionString, serverSettings.UsersPath, newName, "", "", 0, short.MaxValue, short.MaxValue, "", "", "");
                            TreeNode rootNode = new TreeNode(newName);
                            this.domainsTreeView.Nodes[0].Nodes.Add(rootNode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            
        }

        /// <summary>
        /// A domain must be added under a domain group, which means the selected node must be at
        /// level 1. The group name is captured before the prompt opens. An invalid-looking name
        /// asks for confirmation, with No as the default button.
        /// </summary>
        private async void newDomainMenuItem1_Click(object sender, EventArgs e)
        {
            try
            {
                TreeNode currentNode = domainsTreeView.SelectedNode;
                if (currentNode == null || currentNode.Level != 1)
                {
                    throw new Exception("Please select a domain group first");
                }
                string currentDomainGroupName = currentNode.Text;

                string newDomainName = "";
                if (StringInputForm.InputString("New Domain", "Enter domain name:", "Domain name cannot be blank", ref newDomainName))
                {
                    if (newDomainName != "")
                    {
                        bool proceed = true;
                        if (!IpUtils.DomainNameValid(newDomainName))
                        {
                            proceed = MessageBox.Show("Domain name does not appear to be valid.\r\nDo you still want  to proceed?",
                                "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2) == DialogResult.Yes;

                        }
                        if (proceed)
                        {
                            // The two checks and the insert are awaited inside the try, so any
                            // exception from them reaches the catch below and the node is never
                            // added.
                            await CheckIfExistsOrIsMailbagAsync(newDomainName);
                            await CheckIfMachesOtherDomainGroupNameAsync(newDomainName, currentDomainGroupName);
                            await DomainsAndGroups.InsertDomainAsync(serverSettings.ConnectionString, newDomainName, currentDomainGroupName);

                            // All checks passed. Add the domain node.
                            TreeNode newNode = new TreeNode(newDomainName);
                            // The group node is expanded so that the new domain is visible at
                            // once.
                            currentNode.Nodes.Add(newNode);
                            currentNode.Expand();

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        private void editConfirmationRequestTemplateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // This handler, the HTML template editor and the register handler all pass through the
            // same gate. The whitelisting module must be installed, and its assembly version must
            // equal GetVersion() as a string, ignoring case. A mismatch sends the user to
            // PromptForLastWhitelisting instead of calling into the module.
            if (InterfaceConstructors.AutoWhitelistingInstalled())
            {
                System.Reflection.Assembly ass = InterfaceConstructors.GetAutoWhitelistingAssembly();

                string version = ass.GetName().Version.ToString();
                if (String.Compare(version, GetVersion(), true) == 0)
                {
                    try
                    {
                        IAutoWhitelisting whiteListing = InterfaceConstructors.GetAutoWhitelisting();
                        IConfirmationReply replyMsg = InterfaceConstructors.GetConfirmationReply();
                        // The template file sits under ProgramPath joined with "/". ProgramPath is
                        // used as is, with no separator added in front of the file name.
                        string fileName = serverSettings.ProgramPath + "/WLConfirmationReply.xml";
                        replyMsg.Load(fileName);
                        replyMsg = whiteListing.EditConfirmationReply(replyMsg);
                        // A null result from the editor leaves the file on disk unchanged. Any
                        // other result overwrites it.
                        if (replyMsg != null)
                            replyMsg.Save(fileName);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                    PromptForLastWhitelisting(version);
            }
            else
                MessageBox.Show("The module does not appear to be installed...", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows the module download form with the module name, the installed version that failed
        /// the match, and the module's web page.
        /// </summary>
        private void PromptForLastWhitelisting(string version)
        {
            GetArchiverForm frm = new GetArchiverForm();
            try
            {
                frm.ModuleName = "Whitelisting";
                frm.Version = version;
                frm.Url = "http://www.vendor.example/RootPages/MailServerNET/Modules/Whitelisting.aspx";
                frm.ShowDialog();
            }
            finally
            {
                frm.Dispose();
            }
        }

        private void editHTMLTemplatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (InterfaceConstructors.AutoWhitelistingInstalled())
            {
                System.Reflection.Assembly ass = InterfaceConstructors.GetAutoWhitelistingAssembly();

                string version = ass.GetName().Version.ToString();
                if (String.Compare(version, GetVersion(), true) == 0)
                {
                    try
                    {
                        IAutoWhitelisting whiteListing = InterfaceConstructors.GetAutoWhitelisting();
                        whiteListing.EditHtmlTemplates();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                    PromptForLastWhitelisting(version);
            }
            else
                MessageBox.Show("The module does not appear to be installed...", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void moreModulesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("This will open Mail Server Optional Modules web page in your web browser.\r\nDo you want to proceed?", "More Modules", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                System.Diagnostics.Process.Start("http://www.vendor.example/rootpages/MailServerNet/Modules.aspx");

            }

        }

        /// <summary>
        /// Visibility is recomputed each time the security drop-down opens, so the whitelisting
        /// items follow the module's current install state.
        /// </summary>
        private void securityButton_DropDownOpened(object sender, EventArgs e)
        {
            this.autoWhitelistingToolStripMenuItem1.Visible = InterfaceConstructors.AutoWhitelistingInstalled();
        }

        private void registerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (InterfaceConstructors.AutoWhitelistingInstalled())
            {
                System.Reflection.Assembly ass = InterfaceConstructors.GetAutoWhitelistingAssembly();

                string version = ass.GetName().Version.ToString();
                if (String.Compare(version, GetVersion(), true) == 0)
                {
                    try
                    {
                        IAutoWhitelisting whiteListing = InterfaceConstructors.GetAutoWhitelisting();
                        whiteListing.ProcessValidationCode();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                    PromptForLastWhitelisting(version);
            }
            else
                MessageBox.Show("The module does not appear to be installed...", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Drag coordinates come in screen space and are converted to list client coordinates
        /// before the hit test. Copy is offered only over a principal-user item (ImageIndex 0);
        /// over anything else, including empty space, no drop is offered.
        /// </summary>
        private void usersListView_DragOver(object sender, DragEventArgs e)
        {
            Point cp = this.usersListView.PointToClient(new Point(e.X, e.Y));
            ListViewItem item = this.usersListView.GetItemAt(cp.X, cp.Y);
            if (item != null && item.ImageIndex == 0)
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        private void usersListView_DragDrop(object sender, DragEventArgs e)
        {
            // The drop point is hit-tested again, with the same principal-user rule as DragOver.
            // Only file-drop data is accepted; any other format is ignored.
            Point cp = this.usersListView.PointToClient(new Point(e.X, e.Y));
            ListViewItem item = this.usersListView.GetItemAt(cp.X, cp.Y);
            if (item != null && item.ImageIndex == 0)
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                    ImportEmailFiles(item, fileNames);
                }

            }
        }

        /// <summary>
        /// Imports the dropped files into the inbox of the target user in currentDomainGroup, after
        /// a confirmation that shows the file count. A failure before the loop, such as a missing
        /// user record, is shown in an error box.
        /// </summary>
        private void ImportEmailFiles(ListViewItem item, string[] fileNames)
        {
            try
            {
                string question = String.Format("You are just about to add {0} email messages to the inbox\r\nof user \"{1}\" at domain group \"{2}\".\r\nAre you sure?", fileNames.Length, item.Text, currentDomainGroup);
                if (MessageBox.Show(question, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    UserRecord or = Users.GetUserRecord(serverSettings.ConnectionString, item.Text, currentDomainGroup);
                    // The inbox folder name is IMAP-encoded for the path, and an empty result
                    // falls back to "INBOX".
                    string imapName = StringUtils.IMAPEncode(or.InboxFolderName);
                    if (imapName == "") imapName = "INBOX";
                    // UsersPath is joined without a separator, so it has to end with one. For
                    // example, UsersPath "D:\Mail\", group "_Default" and user "user1" give
                    // "D:\Mail\_Default/user1/INBOX/".
                    string folderName = serverSettings.UsersPath + currentDomainGroup + "/" + item.Text + "/" + imapName + "/";

                    int added = 0;
                    // Each file gets a new unique id and keeps its creation time as the message
                    // date. A failure affects only that file: the user can choose OK to skip it or
                    // Cancel to stop the remaining files. added counts only the files that were
                    // stored.
                    for (int i = 0; i < fileNames.Length; i++)
                    {
                        string fname = fileNames[i];
                        try
                        {
                            string data = GetDataFromFile(fname);
                            string uniqueId = StringUtils.GenerateUid();
                            DateTime date = GetCreationDateTime(fname);
                            Mailboxes.PutToMailbox(serverSettings.ConnectionString, folderName, uniqueId, date, data, false);
                            added++;
                        }
                        catch
                        {
                            if (MessageBox.Show("Error adding the file " + System.IO.Path.GetFileName(fname), "Error", MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.Cancel)
                            {
                                break;
                            }
                        }
                    }

                    // The singular wording is used only when exactly one message was added. Every
                    // other count, including zero after an early Cancel, uses the plural form.
                    if (added == 1)
                        MessageBox.Show("A message has beeen successfully added.", "Adding messages", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    else
                        MessageBox.Show(String.Format("{0} messages have been successfully added.", added), "Adding messages", MessageBoxButtons.OK, MessageBoxIcon.Information);

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

    }
}
