/*
 * Runs the main form's maintenance actions: switching Soundex indexing of stored messages on or
 * off, re-indexing or purging .eml files across every user's folders, deleting old logs, exporting
 * users, writing an XML options file, and opening various settings dialogs. Long jobs run on
 * BackgroundWorker instances, and their completion handlers dispose the shared wait-form fields
 * dbcWaitForm or waitForm. File maintenance walks domain groups, then each principal user, then
 * every nested folder. It adds up the per-folder counts returned by the Mailboxes helpers and
 * writes them to the live log. The Soundex change and advanced settings both require the server to
 * be stopped first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Galranex.Internet;
using Galranex.MailServer.Data;
using Galranex.MailServer.Db;
using Galranex.MailServer.Extensions;
using Galranex.MailServer.Logging;
using Galranex.MailServer.Maintenance;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Utils;
using Galranex.Plugins;

namespace MailServerUi
{
    public partial class MailServerMainForm : Form
    {
        /// <summary>
        /// The dialog opens with the checkbox showing the current setting. Work starts only if the
        /// user clicks OK, the checkbox value differs from the current option, EnsureStopped
        /// returns true, and the user then answers Yes to the warning. The worker is started before
        /// its wait form is shown. Enabling gets a WaitForm with the cancel button hidden, because
        /// the enabling work never checks for cancellation. Disabling gets a SimpleWaitForm, since
        /// it runs only two UPDATE statements.
        /// </summary>
        private void soundexExtensionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool isDialogOk = false;
            bool useSoundex = false;

            using (var form = new SoundexForm())
            {
                form.enableCheckBox.Checked = serverOptions.UseSoundex;
                // Both the dialog result and the checkbox value are copied into locals inside the
                // using block, because the form is disposed when the block ends.
                isDialogOk = form.ShowDialog() == DialogResult.OK;
                useSoundex = form.enableCheckBox.Checked;
            }

            // Choosing the same state that is already active does nothing, so no database rewrite
            // is triggered.
            if (isDialogOk && useSoundex != serverOptions.UseSoundex)
            {
                if (EnsureStopped())
                {
                    var result = MessageBox.Show("If you have large number of messages, it may take long time.  Are you sure you want to proceed?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    if (result == DialogResult.Yes)
                    {
                        soundexBackgroundWorker.RunWorkerAsync(useSoundex);

                        if (useSoundex)
                        {
                            dbcWaitForm = new WaitForm(soundexBackgroundWorker, this);
                            dbcWaitForm.cancelButton.Visible = false;
                            dbcWaitForm.Status = "Enabling Soundex Extension";
                            dbcWaitForm.Show();
                        }
                        else
                        {
                            waitForm = new SimpleWaitForm(this)
                            {
                                Message = "Disabling Soundex Extension"
                            };
                            waitForm.Show();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes both Soundex columns for one MailboxData row, found by RecNo, using parameters.
        /// EnableSoundex calls it on the same connection it is reading from, while that reader is
        /// still open.
        /// </summary>
        private static void UpdateSoundex(IDbConnection conn, int recNo, string  subjectSoundex, string mailFromSoundex)
        {
            string sql = "UPDATE MailboxData SET SXSubject=@SXSubject,SXFromAddr=@SXFromAddr WHERE RecNo=@RecNo";
            IDbCommand cmd = DbUtils.CreateCommand(sql, conn);
            DbUtils.AddParameter(cmd, "@SXSubject", subjectSoundex);
            DbUtils.AddParameter(cmd, "@SXFromAddr", mailFromSoundex);
            DbUtils.AddParameter(cmd, "@RecNo", recNo);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs on the worker thread. It first sets the UseSoundex flag in ServerSettings, then
        /// counts the rows to get a progress total. It then reads every row, computes the sentence
        /// Soundex of the trimmed Subject and FromAddr, and writes both values back one row at a
        /// time. Progress is passed as a count and the total; for example, after the 250th of 1000
        /// rows it calls ShowTableProgress(250, 1000). The connection is closed in finally even if
        /// an update throws, but the flag update made earlier stays in the database.
        /// </summary>
        private void EnableSoundex()
        {
            IDbConnection conn = DbUtils.CreateConnection(serverSettings.ConnectionString);
            conn.Open();

            try
            {
                string sql = "UPDATE ServerSettings SET UseSoundex=1";
                IDbCommand cmd = DbUtils.CreateCommand(sql, conn);
                cmd.ExecuteNonQuery();

                int total = 0;
                cmd.CommandText = "SELECT COUNT(RecNo) FROM MailboxData";
                object val = cmd.ExecuteScalar();
                // A null or DBNull count leaves total at 0. The scan is then skipped entirely, as
                // it is for an empty table.
                if (val != null && val != DBNull.Value)
                {
                    total = Convert.ToInt32(val);
                }

                if (total > 0)
                {
                    cmd.CommandText = "SELECT RecNo,Subject,FromAddr FROM MailboxData";
                    IDataReader reader = cmd.ExecuteReader();
                    int i = 0;

                    while (reader.Read())
                    {
                        int recNo = Convert.ToInt32(reader["RecNo"]);
                        // A DBNull column becomes an empty string through ToString, so a row with
                        // no subject or sender still gets a Soundex value computed from "".
                        string subject = reader["Subject"].ToString().Trim();
                        string mailFrom = reader["FromAddr"].ToString().Trim();
                        string subjectSoundex = subject.GetSoundexForSentence();
                        string mailFromSoundex = mailFrom.GetSoundexForSentence();

                        UpdateSoundex(conn, recNo, subjectSoundex, mailFromSoundex);

                        i++;
                        ShowTableProgress(i, total);
                    }
                }
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Clears the UseSoundex flag and blanks both Soundex columns for every row in a single
        /// statement. It reports no progress, which is why the caller pairs it with a
        /// SimpleWaitForm.
        /// </summary>
        private void DisableSoundex()
        {
            IDbConnection conn = DbUtils.CreateConnection(serverSettings.ConnectionString);
            conn.Open();

            try
            {
                string sql = "UPDATE ServerSettings SET UseSoundex=0";
                IDbCommand cmd = DbUtils.CreateCommand(sql, conn);
                cmd.ExecuteNonQuery();

                cmd.CommandText = "UPDATE MailboxData SET SXSubject='',SXFromAddr=''";
                cmd.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// The argument is the bool passed to RunWorkerAsync. The in-memory serverOptions flag
        /// changes only after EnableSoundex or DisableSoundex returns without throwing, and only
        /// then is it saved with Update. Any exception skips both steps and reaches the completed
        /// handler as e.Error.
        /// </summary>
        private void soundexBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool useSoundex = (bool)e.Argument;

            if (useSoundex)
            {
                EnableSoundex();
                serverOptions.UseSoundex = true;
            }
            else
            {
                DisableSoundex();
                serverOptions.UseSoundex = false;
            }

            serverOptions.Update(serverSettings.ConnectionString);
        }

        /// <summary>
        /// Runs on the UI thread. Only one of the two wait forms was created for this run, so each
        /// field is checked, disposed and reset to null before the result is reported.
        /// </summary>
        private void soundexBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (dbcWaitForm != null)
            {
                dbcWaitForm.Dispose();
                dbcWaitForm = null;
            }

            if (waitForm != null)
            {
                waitForm.Dispose();
                waitForm = null;
            }

            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show("Operation has completed", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Processes users one at a time, in order. For each domain group it fetches the principal
        /// users, awaits AddEmlFilesAsync for each one, logs that user's count, and adds it to the
        /// grand total logged at the end.
        /// </summary>
        private async System.Threading.Tasks.Task ProcessAddMissingEmlFilesAsync()
        {
            var domainGroups = DomainsAndGroups.GetDomainGroups(serverSettings.ConnectionString);
            int added = 0;

            foreach (var domainGroup in domainGroups)
            {
                var principalUsers = Users.GetPrincipalUsers(serverSettings.ConnectionString,domainGroup);

                foreach (var userName in principalUsers)
                {
                    int userAdded = await AddEmlFilesAsync(userName, domainGroup);
                    added += userAdded;
                    AddToLog(this,$"Added {userAdded} files for user {userName} at domain group {domainGroup}");
                }
            }

            AddToLog(this, $"Added total {added} files. Operation has been completed.");
        }

        /// <summary>
        /// Switches to the live log tab before starting, so the per-user lines written by
        /// ProcessAddMissingEmlFilesAsync appear as they are added.
        /// </summary>
        private async void addMissingemlFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var msg = "This will add all .eml files, which are not indexed in the database.\r\nAre you sure you want to proceed?";

            if (MessageBox.Show(msg, "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                mainTabControl.SelectedTab = liveLogTabPage;
                AddToLog(this,"Adding .eml files");
                await ProcessAddMissingEmlFilesAsync();
            }
        }

        /// <summary>
        /// Builds the user's root path from UsersPath, the domain group and the user name, then
        /// normalizes it. For example, group "g1" and user "u1" give UsersPath/g1/u1/ before
        /// normalization. Only the root's subfolders are passed on for re-indexing; files placed
        /// directly in the root are not. Directory.GetDirectories throws if the root folder does
        /// not exist.
        /// </summary>
        private async System.Threading.Tasks.Task<int> AddEmlFilesAsync(string userName, string domainGroup)
        {
            string rootFolder = $"{serverSettings.UsersPath}/{domainGroup}/{userName}/".NormalizePath(false);
            string[] subFolders = Directory.GetDirectories(rootFolder);
            int added = 0;

            foreach (string folder in subFolders)
            {
                int folderAdded = await AddEmlFilesToSubfolderAsync(folder);
                added += folderAdded;
            }

            return added;
        }

        /// <summary>
        /// Depth-first: re-indexes this folder first, then recurses into each child folder. It
        /// returns the number of files added across the whole subtree.
        /// </summary>
        private async System.Threading.Tasks.Task<int> AddEmlFilesToSubfolderAsync(string folder)
        {
            int added = await Mailboxes.ReindexMailboxAsync(serverSettings.ConnectionString,folder, false);
            string[] subFolders = Directory.GetDirectories(folder);

            foreach (string subFolder in subFolders)
            {
                int subFolderAdded = await AddEmlFilesToSubfolderAsync(subFolder);
                added += subFolderAdded;
            }

            return added;
        }

        /// <summary>
        /// Follows the same domain-group and user walk as the add operation, but deletes orphans
        /// through WipeOrphansAsync. It logs each user's deleted count and then the overall total.
        /// </summary>
        private async System.Threading.Tasks.Task ProcessDeleteOrphanedFilesAsync()
        {
            var domainGroups = DomainsAndGroups.GetDomainGroups(serverSettings.ConnectionString);
            int orphans = 0;

            foreach (var domainGroup in domainGroups)
            {
                var principalUsers = Users.GetPrincipalUsers(serverSettings.ConnectionString,domainGroup);

                foreach (var userName in principalUsers)
                {
                    int userOrphans = await WipeOrphansAsync(userName, domainGroup);
                    orphans += userOrphans;
                    AddToLog(this, $"Deleted {userOrphans} files for user {userName} at domain group {domainGroup}");
                }
            }

            AddToLog(this, $"Deleted total {orphans} files. Operation has been completed.");
        }

        /// <summary>
        /// Deletion starts only after the user confirms. The view then switches to the live log tab
        /// before the walk begins.
        /// </summary>
        private async void deleteOrphanedemlFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string msg = "Ocassionally certain message bodies may be out of index, and became uneccessible.\r\nAre you sure you want to delete them?";

            if (MessageBox.Show(msg, "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                mainTabControl.SelectedTab = liveLogTabPage;
                AddToLog(this,"Deleting \"orphan\" messages");
                await ProcessDeleteOrphanedFilesAsync();
            }
        }

        /// <summary>
        /// Uses the same layout as AddEmlFilesAsync: each direct subfolder of the user's root is
        /// handed to WipeSubFolderAsync, and the returned counts are added up.
        /// </summary>
        private async System.Threading.Tasks.Task<int> WipeOrphansAsync(string userName, string domainGroup)
        {
            int orphans = 0;
            string rootFolder = $"{serverSettings.UsersPath}/{domainGroup}/{userName}/";
            string[] subFolders = Directory.GetDirectories(rootFolder);

            foreach (string folder in subFolders)
            {
                int folderOrphans = await WipeSubFolderAsync(folder);
                orphans += folderOrphans;
            }

            return orphans;
        }

        /// <summary>
        /// Removes orphans in this folder through Mailboxes.DeleteOrphansAsync, then recurses into
        /// each child. It returns the total deleted in the subtree.
        /// </summary>
        private async System.Threading.Tasks.Task<int> WipeSubFolderAsync(string folder)
        {
            int orphans = await Mailboxes.DeleteOrphansAsync(serverSettings.ConnectionString, folder);
            string[] subFolders = Directory.GetDirectories(folder);
            foreach (string subFolder in subFolders)
            {
                int subFolderOrphans = await WipeSubFolderAsync(subFolder);
                orphans += subFolderOrphans;
            }

            return orphans;
        }

        private void webhooksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (WebhooksForm form = new WebhooksForm())
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// The archiver dialog receives the connection string, so it can read and store its own
        /// settings.
        /// </summary>
        private void archiverOptionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var form = new ArchiverForm(serverSettings.ConnectionString))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Shows the recommendations dialog only when remote delivery is allowed and at least one
        /// domain exists. Otherwise it shows an error explaining which setting is missing and
        /// returns.
        /// </summary>
        private void recommendationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!serverOptions.AllowRemoteDelivery)
            {
                MessageBox.Show("Your server does not allow remote delivery. It means, no mail\r\ncan be sent to outside World.\r\nPlease enable it at Settings - Services - Delivery and try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            List<string> domains = DomainsAndGroups.GetDomainList(serverSettings.ConnectionString);

            if (domains.Count == 0)
            {
                MessageBox.Show("You do not have any domain names set up. Please, add\r\nat least one domain name on the Users and Domains tab\r\nand try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            using (var form = new RecommendationsForm(domains, serverOptions))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Each timer tick refreshes the service status panel asynchronously.
        /// </summary>
        private async void StatusPanelTimer_Tick(object sender, EventArgs e)
        {
            await UpdateServicePanelAsync(true, "");
        }

        /// <summary>
        /// Refuses to open while the server is running. The warning prompt is shown only when
        /// displayWarning is true. After the dialog returns OK, serverSettings is reloaded so the
        /// form uses the stored values.
        /// </summary>
        private void EditAdvancedOptions(bool displayWarning)
        {
            if (ServerIsRunning())
            {
                MessageBox.Show("Please stop the server before editing advanced settings", "Server is Running", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            bool proceed;

            if (displayWarning)
            {
                string msg = "The settings you are just about to edit are very sensitive.  Please do not make changes unless you are sure.\r\n\r\nWould you like to proceed?";
                proceed = MessageBox.Show(msg, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
            }
            else
            {
                proceed = true;
            }

            if (proceed)
            {
                using (AdvancedSettingsForm form = new AdvancedSettingsForm())
                {
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        serverSettings.Load();
                    }
                }
            }
        }

        /// <summary>
        /// Ctrl+Shift+A opens advanced settings without the warning; the menu item shows the
        /// warning first. Setting Handled stops further processing of the key.
        /// </summary>
        private void MailServerMainForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.A && e.Control && e.Shift)
            {
                EditAdvancedOptions(false);
                e.Handled = true;
            }
        }

        private void MailServerMainForm_Shown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Turns off both reminder flags in the user settings and saves them, so those reminders
        /// will be shown again.
        /// </summary>
        private void resetWarningsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.NoMatchReminder = false;
            Properties.Settings.Default.NoRunReminder = false;
            Properties.Settings.Default.Save();
            MessageBox.Show("Reminders will show", "Reminders", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Edits the first web admin record, or a new one with CanAdminister set if none exists.
        /// The login prompt is prefilled from the record, but the password always starts blank.
        /// Because of short-circuit evaluation, the password prompt appears only if the login
        /// prompt succeeds. The record is saved only when both prompts succeed. Any exception,
        /// including from the constructor or the save, is shown as an error message.
        /// </summary>
        private void administerFromWebToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var webAdministration = new Galranex.Web.WebAdministration(serverSettings.ConnectionString);
                var rec = webAdministration.GetFirstWebAdminRec() ?? new Galranex.Web.WebAdminRecord() { CanAdminister = true };
                string login = rec.Login, password = "";
                if (StringInputForm.InputString("Administer from Web", "Web administrator login:", "Login cannot be blank", ref login) &&
                    StringInputForm.InputString("Administer from Web", "Web administrator password:", "Password cannot be blank", ref password))
                {
                    rec.Login = login;
                    rec.Password = password;
                    webAdministration.SaveWebAdminRec(rec);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// An empty statistics collection produces an error instead of a chart. Otherwise the
        /// window title shows the stats start time, formatted with cultureInfo as the full month
        /// name, day, year and 24-hour time.
        /// </summary>
        private async void StatsChartLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var coll = await StatsManager.GetStatsCollectionAsync(serverSettings.ConnectionString);

            if (coll.Count == 0)
            {
                MessageBox.Show("No data to display", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            using (StatsChartForm scf = new StatsChartForm())
            {
                scf.Text = "Statistics since " + (await StatsManager.GetStatsRecordAsync(serverSettings.ConnectionString)).StartDateTime.ToString("MMMM dd yyyy, HH:mm:ss", cultureInfo);
                scf.Coll = coll;
                scf.ShowDialog();
            }
        }

        /// <summary>
        /// After the user confirms, the stats are reset and the displayed statistics refreshed.
        /// </summary>
        private async void resetLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (MessageBox.Show("Reset Statistics?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                await StatsManager.ResetAsync(serverSettings.ConnectionString);
                await UpdateStatsAsync();
            }
        }

        private void advancedSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EditAdvancedOptions(true);
        }

        private void testOutgoingPort25ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (TestPort25Form form = new TestPort25Form())
            {
                form.ShowDialog();
            }
        }

        private void sharedFoldersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (MailboxesForm form = new MailboxesForm(serverSettings.ConnectionString))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Runs DeleteLogsManager on a new worker. Its progress callback forwards each value
        /// through ReportProgress. The wait form is shown before the worker starts, and the
        /// completion handler disposes it. The completion message reads recycledMessages, then
        /// resets it to 0 for the next run.
        /// </summary>
        private void DeleteOldLogs(int age, bool useRecycleBin)
        {
            BackgroundWorker worker = new BackgroundWorker()
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };

            worker.DoWork += delegate
            {
                DeleteLogsManager dlm = new DeleteLogsManager(serverSettings.ConnectionString);
                dlm.ProgressCallback = delegate (int progress) { worker.ReportProgress(progress); };
                dlm.Run(age, useRecycleBin);
            };

            worker.RunWorkerCompleted += delegate
            {
                dbcWaitForm.Dispose();
                string msg = useRecycleBin ? "Total recycled messages: " : "Total deleted messages: ";
                msg += recycledMessages;
                recycledMessages = 0;
                MessageBox.Show(msg, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };

            worker.ProgressChanged += delegate (object sender, ProgressChangedEventArgs e)
            {
                // The value carried as ProgressPercentage is stored as a message count, not a
                // percentage. Each report overwrites the previous one, so the last report becomes
                // the total shown on completion.
                recycledMessages = e.ProgressPercentage;
            };

            dbcWaitForm = new WaitForm(worker, this);
            dbcWaitForm.Status = useRecycleBin ? "Recycling old logs..." : "Deleting old logs...";
            dbcWaitForm.Show();
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Old logs are deleted only when the dialog returns OK, using the age and recycle-bin
        /// choice taken from the form.
        /// </summary>
        private void deleteOldLogsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (DeleteOldLogsForm form = new DeleteOldLogsForm())
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    DeleteOldLogs(form.Age, form.UseRecycleBin);
                }
            }
        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (UpdatesForm form = new UpdatesForm())
            {
                form.ShowDialog();
            }
        }

        private void dMARCToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (DMARCForm form = new DMARCForm())
            {
                form.ShowDialog();
            }
        }

        private void dKIMToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using(var form = new DKIMForm(serverSettings,serverOptions))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Creates a new options instance from the database, separate from the form's
        /// serverOptions. It sets UseSeparateLogs to false on that instance only, then writes
        /// ServerOptions.xml into the program data directory. Errors are shown in a message box
        /// rather than rethrown.
        /// </summary>
        private async System.Threading.Tasks.Task GenerateServerOptionsXmlAsync()
        {
            const string crFile = "ServerOptions.xml";

            try
            {
                string outFileName = Path.Combine(XmlServerSettings.AppDataDir,crFile);

                SqlServerOptions options = await SqlServerOptions.CreateAsync(serverSettings.ConnectionString);
                options.UseSeparateLogs = false;
                options.SaveDataToXml(outFileName);
                MessageBox.Show("The file " + outFileName + " has been created.", "Linux/Docker", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The file is generated only if the user answers Yes to the explanation prompt.
        /// </summary>
        private async void generateServerOptionsxmlFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            const string crMsg = "This will generate the file \"ServerOptions.xml\" and place it into your program data directory.\r\n" +
                                "The file, along with the content of the program data directory can be used to port the server to\r\n" +
                                "Linux or Docker.  Would you like to proceed?";

            if (MessageBox.Show(crMsg, "Linux/Docker", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                await GenerateServerOptionsXmlAsync();
            }
        }

        /// <summary>
        /// All worker handlers are attached before the save dialog opens. The chosen file name is
        /// passed to the worker as its argument. During the export, the progress value is shown as
        /// the number of users processed together with the wait form's ETA. If the dialog is
        /// cancelled, the handlers stay attached but the worker never starts. The try block only
        /// covers starting the worker; exceptions thrown during the export arrive as e.Error in the
        /// completed handler.
        /// </summary>
        private void ProcessExport()
        {
            var par = new BackgroundWorker()
            {
                WorkerSupportsCancellation = true,
                WorkerReportsProgress = true
            };

            par.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                ExportManager man = new ExportManager(serverSettings);
                man.ExportUsersToAgms((string)e.Argument, progress => par.ReportProgress(progress));
            };

            par.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
            {
                dbcWaitForm.Status = @"Processed " + e.ProgressPercentage + @" users, " + dbcWaitForm.CurrentEta;
            };

            par.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                dbcWaitForm.Dispose();

                if (e.Error != null)
                {
                    MessageBox.Show(e.Error.Message, @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Title = @"Export to AGMS",
                Filter = @"ZIP Files|*.zip",
                FileName = @"AgmsExport.zip"
            };

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    dbcWaitForm = new WaitForm(par, this);
                    dbcWaitForm.Status = @"Performing Export...";
                    dbcWaitForm.Show();
                    par.RunWorkerAsync(saveFileDialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void exportUsersToAgmsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ProcessExport();
        }

        /// <summary>
        /// Disposes the designer's components container, if one exists, only when called with
        /// disposing true. The base form is then disposed in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
