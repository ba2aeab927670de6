/*
 * Drives the main window's startup and service-control flow. On load, it picks the database type,
 * brings the schema up to date and loads the server options. It then checks the password, moves
 * the archive folder if needed, fills the domain, user, mailbag and outbox views, and checks the
 * license. The Start and Stop handlers control the mail and web Windows services, record when the
 * server was started, and create or tear down the graph processor. That processor calls back to
 * refresh the statistics labels. The status, outbox and label updaters marshal onto the UI thread
 * when needed. Several members share the waitForm field and null it after disposing it.
 */
using Galranex.Delivery;
using Galranex.Internet;
using Galranex.MailServer.AbuseIPDB;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.Db;
using Galranex.MailServer.DMARC;
using Galranex.MailServer.DKIM;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.ModulesInterfaces;
using Galranex.MailServer.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Services.Protocols;
using System.Windows.Forms;

namespace MailServerUi
{
    public partial class MailServerMainForm : Form
    {
        /// <summary>
        /// Refreshes the per-service status labels from the two service controllers. A label is
        /// written only if its protocol is enabled in serverOptions, so serverOptions must be
        /// loaded before this runs. States other than Running and Stopped, such as the pending
        /// states, write no label here. Any exception, including a failed parse of the stored start
        /// time, is swallowed, leaving the labels as they were.
        /// </summary>
        private void UpdateStatusTable()
        {
            try
            {
                InitializeStatusTable();
                switch (mailServiceController.Status)
                {
                    case ServiceControllerStatus.Running:
                        if (serverOptions.EnableSmtp) { smtpStatusLabel.Text = "Running"; }
                        if (serverOptions.EnableSecondarySmtp) { secSmtpStatusLabel.Text = "Running"; }
                        if (serverOptions.EnablePop) { pop3StatusLabel.Text = "Running"; }
                        if (serverOptions.EnableImap) { imapStatusLabel.Text = "Running"; }
                        if (serverOptions.EnableDelivery) { deliveryStatusLabel.Text = "Running"; }
                        // The uptime text depends on serverSettings.Started being in the exact
                        // format that StartButton_Click writes.
                        runtimeStatusLabel.Text = "Started " + GetUptimeString(serverSettings.Started) + " ago.";
                        break;
                    case ServiceControllerStatus.Stopped:
                        if (serverOptions.EnableSmtp) { smtpStatusLabel.Text = "Stopped"; }
                        if (serverOptions.EnableSecondarySmtp) { secSmtpStatusLabel.Text = "Stopped"; }
                        if (serverOptions.EnablePop) { pop3StatusLabel.Text = "Stopped"; }
                        if (serverOptions.EnableImap) { imapStatusLabel.Text = "Stopped"; }
                        if (serverOptions.EnableDelivery) { deliveryStatusLabel.Text = "Stopped"; }
                        runtimeStatusLabel.Text = "";
                        break;
                }
                switch (webServiceController.Status)
                {
                    case ServiceControllerStatus.Running:
                        if (serverOptions.EnableWeb || serverOptions.EnableSecureWeb) { webStatusLabel.Text = "Running"; }
                        break;
                    case ServiceControllerStatus.Stopped:
                        if (serverOptions.EnableWeb || serverOptions.EnableSecureWeb) { webStatusLabel.Text = "Stopped"; }
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills the domain tree, then the users of the "_Default" group, then the mailbags, then
        /// the outbox count. This order leaves the user list showing the default group after
        /// startup. Exceptions propagate to the caller; MailServerMainForm_Load catches them and
        /// exits.
        /// </summary>
        private async Task FillAllDataAsync()
        {
            await FillDomainsAsync();
            domainsTreeView.ExpandAll();
            await FillUsersAndDistribListsAsync("_Default");
            await FillMailbagsAsync();
            UpdateOutboxCountLabel();
        }

        /// <summary>
        /// Shows the outbox item count, which is read from the database on every call. When called
        /// from a worker thread, it re-invokes itself on the status strip's thread and does nothing
        /// else on the calling thread.
        /// </summary>
        private void UpdateOutboxCountLabel()
        {
            if (statusStrip.InvokeRequired)
            {
                var d = new UpdateOutboxCountLabelDelegate(UpdateOutboxCountLabel);
                statusStrip.Invoke(d);
            }
            else
            {
                outboxCountLabel.Text = string.Format("{0} items in outbox.",
                    DeliveryQueue.CountOutboxItems(serverSettings.ConnectionString));
            }
        }

        /// <summary>
        /// Runs on every tab change. Selecting the outbox tab reloads the server options from the
        /// database, so the suspend/resume button and the suspended label reflect the current
        /// delivery state. The handler also sets the flags that decide whether the graph and
        /// statistics panels may redraw.
        /// </summary>
        private async void mainTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mainTabControl.SelectedTab == outboxTabPage)
            {
                // outboxActive records whether the outbox tab is the one showing.
                outboxActive = true;
                await serverOptions.FillDataAsync(serverSettings.ConnectionString);
                UpdateOutboxCountLabel();
                if (serverOptions.DeliveryIsSuspended)
                {
                    suspendResumeDeliveryButton.Text = "Resume Delivery";
                    deliveryIsSuspendedLabel.Visible = true;
                }
                else
                {
                    suspendResumeDeliveryButton.Text = "Suspend Delivery";
                    deliveryIsSuspendedLabel.Visible = false;
                }
            }
            else
            {
                outboxActive = false;
            }

            // Only the tab currently selected may repaint its graph or statistics;
            // StatsRecordToTable checks allowStatsDrawing.
            allowGraphDrawing = (mainTabControl.SelectedTab == mainTabPage);
            allowStatsDrawing = (mainTabControl.SelectedTab == statisticsTabPage);
        }

        /// <summary>
        /// Rebuilds the user list for one domain group. User names come first, then distribution
        /// lists. Each user item carries a UserInfo in its Tag, while distribution list items carry
        /// null.
        /// </summary>
        private async Task FillUsersAndDistribListsAsync(string domainGroup)
        {
            usersListView.Items.Clear();
            var users = await Users.GetUserNamesForDomainGroupAsync(serverSettings.ConnectionString, domainGroup);
            foreach (var userName in users)
            {
                var userInfo = new UserInfo(userName, domainGroup);
                var item = new ListViewItem(userName);
                try
                {
                    // A name is shown as an alias when its resolved principal name differs from
                    // it, ignoring case; otherwise it is a real user.
                    if (String.Compare((await Users.GetPrincipalUserNameAsync(
                        serverSettings.ConnectionString, userName, domainGroup, true)), userName, true) != 0)
                    {
                        item.ImageIndex = (int)Images.Alias;
                        item.ToolTipText = "Alias";
                    }
                    else
                    {
                        item.ImageIndex = (int)Images.User;
                        item.ToolTipText = "User";
                    }
                }
                catch (Exception ex)
                {
                    // A failed lookup does not stop the loop. The item is renamed "Error - " plus
                    // the name and gets the alias icon. The message is kept in both the tooltip
                    // and the UserInfo.
                    item.Text = "Error - " + userName;
                    item.ImageIndex = (int)Images.Alias;
                    userInfo.ErrorMessage = ex.Message;
                    item.ToolTipText = ex.Message;
                }
                item.Tag = userInfo;
                usersListView.Items.Add(item);
            }
            var distribLists = await DistribLists.GetDistribListsForDomainGroupAsync(serverSettings.ConnectionString, domainGroup);
            foreach (var listName in distribLists)
            {
                var item = new ListViewItem(listName);
                item.ImageIndex = (int)Images.DistribList;
                item.Tag = null;
                item.ToolTipText = "Distribution List";
                usersListView.Items.Add(item);
            }
        }

        /// <summary>
        /// Rebuilds the mailbag list, with one item per mailbag record, labelled by its domain
        /// name.
        /// </summary>
        private async Task FillMailbagsAsync()
        {
            mailbagsListView.Items.Clear();
            var mailbagList = await Mailbags.GetMailbagsAsync(serverSettings.ConnectionString);
            foreach (var mailbagRecord in mailbagList)
            {
                var item = new ListViewItem(mailbagRecord.DomainName);
                item.ImageIndex = (int)Images.Mailbag;
                mailbagsListView.Items.Add(item);
            }
        }

        /// <summary>
        /// Rebuilds the domain tree as three levels: a single "Domain Groups" root, one node per
        /// domain group, and one leaf per domain in that group. The group list is fetched
        /// asynchronously, while each group's domains are fetched synchronously inside the loop.
        /// </summary>
        private async Task FillDomainsAsync()
        {
            domainsTreeView.Nodes.Clear();
            var rootNode = new TreeNode("Domain Groups");
            var domainGroups = await DomainsAndGroups.GetDomainGroupsAsync(serverSettings.ConnectionString);
            for (int i = 0; i < domainGroups.Count; i++)
            {
                var domainGroup = domainGroups[i];
                var domains = DomainsAndGroups.GetDomainsByDomainGroup(serverSettings.ConnectionString, domainGroup);
                // All child nodes of a group are created first and passed to the group node's
                // constructor in one step.
                var childNodes = new TreeNode[domains.Count];
                for (int j = 0; j < domains.Count; j++)
                {
                    var childNode = new TreeNode(domains[j]);
                    childNodes[j] = childNode;
                }
                var groupNode = new TreeNode(domainGroup, childNodes);
                rootNode.Nodes.Add(groupNode);
            }
            // The root is attached to the tree only after every group is added; FillAllDataAsync
            // then expands the whole tree.
            domainsTreeView.Nodes.Add(rootNode);
        }

        /// <summary>
        /// Copies the settings XML to a backup file in the same folder, overwriting any earlier
        /// backup. An empty settings file is not copied, so a good backup is never replaced by an
        /// empty one. A missing file makes FileInfo.Length throw, and that error is only logged as
        /// a warning.
        /// </summary>
        private void BackupSettingsFile()
        {
            try
            {
                var settingsFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/GalraNex/MailServer.Net/Settings.xml";
                var backupFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/GalraNex/MailServer.Net/Settings.Backup.xml";
                var fi = new FileInfo(settingsFilePath);
                if (fi.Length > 0)
                {
                    fi.CopyTo(backupFilePath, true);
                }
            }
            catch (Exception ex)
            {
                AddToLog(this, "Warning: failed to create a backup of Settings.xml file: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts the mail service, and the web service only if plain or secure web is enabled. It
        /// then refreshes the panels, starts the graph processor once, clears the processing flags
        /// on queued outbox items, reloads the outbox view, logs certificate details and backs up
        /// the settings file.
        /// </summary>
        private async void StartButton_Click(object sender, EventArgs e)
        {
            this.mailServiceController.Start();
            // This format and culture must match the ParseExact call in GetUptimeString. A
            // different format would make the uptime parse throw.
            serverSettings.Started = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", cultureInfo);
            if (serverOptions.EnableWeb || serverOptions.EnableSecureWeb)
            {
                this.webServiceController.Start();
            }
            await UpdateServicePanelAsync(false, "Starting...");
            UpdateStatusTable();
            await InitGraphProcessorAsync();
            ResetOutboxProcessingFlags();
            FillOutboxListView();
            ShowCertificateInfo();
            BackupSettingsFile();
        }

        /// <summary>
        /// Logs the server certificate's subject and expiry, and logs nothing when no certificate
        /// is stored. An expired certificate is written directly to the log box in red instead of
        /// going through AddToLog.
        /// </summary>
        private void ShowCertificateInfo()
        {
            var cert = Certificates.GetServerCertificate(serverSettings.ConnectionString);
            if (cert != null)
            {
                if (cert.NotAfter < DateTime.Now)
                {
                    // The caret is moved to the end before the colour is set, so that the colour
                    // applies to the text about to be appended. The same steps are repeated for
                    // the second line.
                    logTextBox.SelectionStart = logTextBox.Text.Length;
                    logTextBox.ScrollToCaret();
                    logTextBox.SelectionColor = Color.Red;
                    logTextBox.AppendText("Server certificate: " + cert.Subject + "\r\n");
                    logTextBox.SelectionStart = logTextBox.Text.Length;
                    logTextBox.ScrollToCaret();
                    logTextBox.SelectionColor = Color.Red;
                    logTextBox.AppendText("EXPIRED ON " + cert.NotAfter.ToString("MMM dd yyyy") + "\r\n");
                }
                else
                {
                    AddToLog(this, "Server certificate: " + cert.Subject);
                    AddToLog(this, "Expires on " + cert.NotAfter.ToString("MMM dd yyyy"));
                }
            }
        }

        /// <summary>
        /// Clears the processing flags on every outbox item in the database through DeliveryQueue.
        /// </summary>
        private void ResetOutboxProcessingFlags()
        {
            DeliveryQueue.ClearProcessingFlags(serverSettings.ConnectionString);
        }

        /// <summary>
        /// Creates and starts the graph processor only when none exists. StopButton_Click sets it
        /// back to null, so each start after a stop creates a fresh one. The stats tables are
        /// repaired before the processor first reads them.
        /// </summary>
        private async Task InitGraphProcessorAsync()
        {
            if (graphProcessor == null)
            {
                await StatsManager.FixAsync(serverSettings.ConnectionString);
                graphProcessor = new GraphProcessor(this);
                graphProcessor.OnUpdateServicesGraph += new GraphProcessor.UpdateServicesGraphDelegate(UpdateServicesGraph);
                // The stats callback starts UpdateStatsAsync without awaiting it, so the processor
                // is not held up by the database read. Exceptions from that task are not observed
                // here.
                graphProcessor.OnUpdateStats += new GraphProcessor.UpdateStatsDelegate(() => { _ = UpdateStatsAsync(); });
                graphProcessor.Start();
            }
        }

        /// <summary>
        /// Reads the current stats record and shows it. A null record leaves the statistics labels
        /// unchanged.
        /// </summary>
        private async Task UpdateStatsAsync()
        {
            var statsRecord = await StatsManager.GetStatsRecordAsync(serverSettings.ConnectionString);
            if (statsRecord != null)
            {
                StatsRecordToTable(statsRecord);
            }
        }

        /// <summary>
        /// Updates the uptime text on every call. The statistics labels are refreshed only on the
        /// first call, or afterwards while the statistics tab is selected. Each count is shown with
        /// thousands separators, so 12345 becomes "12,345" in an English culture.
        /// </summary>
        private void StatsRecordToTable(StatsRecord statsRecord)
        {
            runtimeStatusLabel.Text = "Started " + GetUptimeString(serverSettings.Started) + " ago.";
            if (statsDrawingFirstTime || allowStatsDrawing)
            {
                // The first-time flag is cleared here, so later refreshes depend only on
                // allowStatsDrawing.
                if (statsDrawingFirstTime) { statsDrawingFirstTime = false; }
                UpdateLabelSync(this.statisticsLabel, "Statistics since " + statsRecord.StartDateTime.ToString("MMMM dd yyyy, HH:mm:ss", cultureInfo) + ".");
                UpdateLabelSync(this.totalSmtpResultLabel, statsRecord.TotalSmtp.ToString("n0"));
                UpdateLabelSync(this.totalSecSmtpResultLabel, statsRecord.TotalSecSmtp.ToString("n0"));
                UpdateLabelSync(this.totalPop3ResultLabel, statsRecord.TotalPop3.ToString("n0"));
                UpdateLabelSync(this.totalImapResultLabel, statsRecord.TotalImap.ToString("n0"));
                UpdateLabelSync(this.totalInResultLabel, statsRecord.TotalIn.ToString("n0"));
                UpdateLabelSync(this.totalOutResultLabel, statsRecord.TotalOut.ToString("n0"));
                UpdateLabelSync(this.totalLocalDeliveryResultLabel, statsRecord.TotalLocalDelivery.ToString("n0"));
                UpdateLabelSync(this.totalBouncedResultLabel, statsRecord.TotalBounced.ToString("n0"));
                UpdateLabelSync(this.connectionErrorsResultLabel, statsRecord.ConnectionErrors.ToString("n0"));
                UpdateLabelSync(this.syntaxErrorsResultLabel, statsRecord.SyntaxErrors.ToString("n0"));
                UpdateLabelSync(this.invalidRecipientsResultLabel, statsRecord.InvalidRecipients.ToString("n0"));
                UpdateLabelSync(this.authErrorsResultLabel, statsRecord.AuthErrors.ToString("n0"));
                UpdateLabelSync(this.trustedHostsResultLabel, statsRecord.TrustedHosts.ToString("n0"));
                UpdateLabelSync(this.textFiltersResultLabel, statsRecord.TextFilters.ToString("n0"));
                UpdateLabelSync(this.attFiltersResultLabel, statsRecord.AttFilters.ToString("n0"));
                UpdateLabelSync(this.abuseDBResultLabel, statsRecord.AbuseIPDB.ToString("n0"));
                UpdateLabelSync(this.abuseSubmissionsResultLabel, statsRecord.AbuseSubmissions.ToString("n0"));
                UpdateLabelSync(this.spfResultLabel, statsRecord.Spf.ToString("n0"));
                UpdateLabelSync(this.greylistedResultLabel, statsRecord.Greylisted.ToString("n0"));
                UpdateLabelSync(this.greylistedAndReturnedResultLabel, statsRecord.GreylistedAndReturned.ToString("n0"));
                UpdateLabelSync(this.reversePTRResultLabel, statsRecord.ReversePtr.ToString("n0"));
                UpdateLabelSync(this.dnsblResultLabel, statsRecord.Dnsbl.ToString("n0"));
                UpdateLabelSync(this.addressVerificationResultLabel, statsRecord.AddressVerification.ToString("n0"));
                UpdateLabelSync(this.autoLockoutResultLabel, statsRecord.AutoLockout.ToString("n0"));
                UpdateLabelSync(this.geoIpResultLabel, statsRecord.GeoIp.ToString("n0"));
                UpdateLabelSync(this.antiVirusResultLabel, statsRecord.AntiVirus.ToString("n0"));
                UpdateLabelSync(this.bannedHostsResultLabel, statsRecord.BannedHosts.ToString("n0"));
                UpdateLabelSync(this.otherErrorsResultLabel, statsRecord.OtherErrors.ToString("n0"));
                UpdateLabelSync(this.spamAssassinResultLabel, statsRecord.SpamAssassin.ToString("n0"));
                UpdateLabelSync(this.webSessionsResultLabel, statsRecord.WebSessions.ToString("n0"));
            }
        }

        /// <summary>
        /// Sets a label's text, marshalling onto the label's thread when needed by re-invoking
        /// itself with the same arguments. A disabled label whose name contains "Result" shows "?"
        /// instead of the value.
        /// </summary>
        private void UpdateLabelSync(Label label, string msg)
        {
            if (label.InvokeRequired)
            {
                UpdateLabelSyncDelegate d = new UpdateLabelSyncDelegate(UpdateLabelSync);
                label.Invoke(d, new object[] { label, msg });
            }
            else
            {
                if (!label.Enabled && label.Name.Contains("Result")) label.Text = "?";
                else label.Text = msg;
            }
        }

        /// <summary>
        /// Turns the stored start time into elapsed-time text. A start time on the date of
        /// DateTime.MaxValue returns "???". For example, 45 minutes gives "45 minutes"; 3 hours 5
        /// minutes gives "3 hours and 5 minutes"; 2 days 1 hour 0 minutes gives "2 days, 1 hours
        /// and 0 minutes". Seconds are dropped, and a string in the wrong format throws.
        /// </summary>
        private string GetUptimeString(string dateTimeString)
        {
            var started = DateTime.ParseExact(dateTimeString, "dd/MM/yyyy HH:mm:ss", cultureInfo);
            if (started.Date == DateTime.MaxValue.Date)
            {
                return "???";
            }
            // The span is built from the tick difference, so a start time in the future produces
            // negative parts.
            var span = new TimeSpan(DateTime.Now.Ticks - started.Ticks);
            if (span.Days == 0)
            {
                if (span.Hours == 0)
                {
                    return string.Format("{0} minutes", span.Minutes);
                }
                else
                {
                    return string.Format("{0} hours and {1} minutes", span.Hours, span.Minutes);
                }
            }
            else
            {
                return string.Format("{0} days, {1} hours and {2} minutes", span.Days, span.Hours, span.Minutes);
            }
        }

        /// <summary>
        /// Stops and drops the graph processor first, so no more graph or stats callbacks arrive.
        /// It then stops the web service only if it is running, stops the mail service
        /// unconditionally, and refreshes the panels.
        /// </summary>
        private async void StopButton_Click(object sender, EventArgs e)
        {
            if (graphProcessor != null)
            {
                graphProcessor.Stop();
                graphProcessor = null;
            }

            if (webServiceController.Status == ServiceControllerStatus.Running)
            {
                webServiceController.Stop();
            }
            mailServiceController.Stop();

            await UpdateServicePanelAsync(false, "Stopping...");
            UpdateStatusTable();
        }

        /// <summary>
        /// Requests a trial license from the licensing web service on a BackgroundWorker, while a
        /// wait form is shown on the UI thread. The worker sends the machine modifier and the
        /// current version.
        /// </summary>
        private void ObtainLicense()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler((object sender, DoWorkEventArgs e) =>
            {
                MailServerUi.com.galranex.www.Validation validation = new MailServerUi.com.galranex.www.Validation();
                validation.Url = "https://licensing.example/ValidationServer/Validation.asmx";
                e.Result = validation.SubmitTrialWithVersion(0, Galranex.MailServer.Utils.Security.GetMachineModifier(), GetVersion());
            });

            // The completion handler closes the wait form. It shows a transport error, or a reply
            // starting with "ERROR:" with extra help text, in a message box. Any other reply is
            // stored as the license string.
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object sender, RunWorkerCompletedEventArgs e) =>
            {
                waitForm.Close();
                waitForm.Dispose();
                waitForm = null;
                if (e.Error != null)
                {
                    MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                    if (e.Result.ToString().StartsWith("ERROR:"))
                {
                    var message = e.Result.ToString() + "\r\nIf you think you are receiving this message in error,\r\nplease contact us by email at support@vendor.example";
                    MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    serverSettings.License = e.Result.ToString();
                }
            });

            waitForm = new SimpleWaitForm(this);
            waitForm.Message = "Obtaining trial license";
            waitForm.Show();
            Task.Delay(500);
            bw.RunWorkerAsync();
        }

        private void CheckLicense()
        {
        }

        /// <summary>
        /// Returns the version of the service assembly if its DLL exists in the current directory,
        /// or else of the UI assembly. MailServerMainForm_Load compares this string, ignoring case,
        /// with the last version used.
        /// </summary>
        private string GetVersion()
        {
            Assembly asm;
            if (File.Exists("Galranex.Service.Mail.dll"))
            {
                asm = Assembly.Load("Galranex.Service.Mail");

            }
            else
            {
                asm = Assembly.Load("MailServerUI");
            }
            return asm.GetName().Version.ToString();
        }

        /// <summary>
        /// Builds the window title from the license expiry and product id. An empty license gives
        /// "(No license)". An expiry earlier than the date of DateTime.MaxValue marks the copy as a
        /// trial and shows "Expired" or "Expires" depending on whether the date has passed. A
        /// program id of 2 switches the UI to mailbag-only mode. Ids other than 0, -2 and 2 clear
        /// the license and close the application.
        /// </summary>
        private void UpdateExpiryDate()
        {
            var productName = "GalraNex Mail Server Controller";
            if (isPAVersion)
            {
                productName = "Sydatro Alliance - Internal Messaging Group Server";
            }
            var expires = GetExpires(serverSettings.License);
            if (expires.Date == DateTime.MinValue.Date)
            {
                this.Text = productName + " (No license)";
            }
            else
            if (expires < DateTime.MaxValue.Date)
            {
                // "d" and "s" complete the word "Expire" into "Expired" or "Expires".
                string expiresOn = expires < DateTime.Today ? "d" : "s";
                this.Text = productName + " (Expire" + expiresOn + " on " + expires.ToString("MMMM dd yyyy", cultureInfo) + ")";
                isTrial = true;
            }
            else this.Text = productName;
            var pgmId = Galranex.MailServer.Utils.Security.GetPgmId(serverSettings.License);
            if (pgmId == 2) // mailbag
            {
                isMailbagOnly = true;
                if (!this.Text.Contains("mailbag"))
                    this.Text = this.Text + " (Mailbag Only)";
                defaultUserSettingsMenuItem.Visible = false;
                quickSetupWizardMenuItem.Visible = false;
            }
            else if (pgmId != 0 && pgmId != -2)
            {
                serverSettings.License = "";
                MessageBox.Show("The license in the registry is NOT for mail server. Application will terminate..", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                Application.Exit();
            }
        }

        /// <summary>
        /// Maps an empty license to DateTime.MinValue, which UpdateExpiryDate treats as no license.
        /// Any other value is passed to the security helper.
        /// </summary>
        private DateTime GetExpires(string license)
        {
            if (license != "")
            {
                return Galranex.MailServer.Utils.Security.GetExpires(license);
            }
            else
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Creates the common application data folder used for the settings file and its backup, if
        /// it does not already exist.
        /// </summary>
        private void CreateDataDirectory()
        {
            var dataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/GalraNex/MailServer.Net/";
            if (!Directory.Exists(dataDirectory)) Directory.CreateDirectory(dataDirectory);
        }

        /// <summary>
        /// Returns true, meaning no password is needed, when the password file is missing or its
        /// first line is empty. Otherwise the line is Base64-decoded as UTF-8 and handed to
        /// PasswordForm, and the result is true only if that dialog returns OK. Invalid Base64
        /// throws.
        /// </summary>
        private bool CheckPassword()
        {
            var fileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + "/WindowsAzure.bin";
            if (!File.Exists(fileName)) return true;
            string str = GetLineFromFile(fileName);
            if (string.IsNullOrEmpty(str)) return true;
            str = Encoding.UTF8.GetString(Convert.FromBase64String(str));
            PasswordForm pf = new PasswordForm(str);
            try
            {
                return pf.ShowDialog() == DialogResult.OK;
            }
            finally
            {
                pf.Dispose();
            }
        }

        /// <summary>
        /// Startup sequence. The order matters: DbUtils.DbType must be set before any database
        /// call. The schema is brought up to date before the options are read, and serverOptions
        /// must be loaded before anything that reads it, such as UpdateStatusTable or the log
        /// settings. The wait form is disposed in the finally block. License checks, the
        /// mailbag-only tab removal and the setup-wizard offer run after it.
        /// </summary>
        private async void MailServerMainForm_Load(object sender, EventArgs e)
        {
            waitForm = new SimpleWaitForm(this);
            waitForm.Message = "Loading...";
            try
            {
                if (waitForm != null) waitForm.Show();
                await Task.Delay(500);
                DbUtils.DbType = serverSettings.DbType;
                // A SQL database with a remote instance and no connection string asks the user for
                // one. If the string is still empty afterwards, the application exits.
                if (DbUtils.DbType.Equals("sql") && serverSettings.ConnectionString == "" && serverSettings.SqlInstance == "Remote")
                {
                    MessageBox.Show("Please specify the Connection String to connect to the MailServerData database");
                    connectionStringMenuItem_Click(sender, new EventArgs());
                    if (serverSettings.ConnectionString == "")
                    {
                        MessageBox.Show("Connection string must be specified", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Close();
                        Application.Exit();
                        return;
                    }
                }
                if (DbUtils.DbType.Equals("sql"))
                {
                    DbUtils.CatchUp(serverSettings.ConnectionString);
                }
                else
                {
                    DbUtils.CatchUpSQLite(serverSettings.ConnectionString);
                    // With SQLite and file-system storage, the database's data fields are cleared
                    // through ClearDataFields.
                    if (serverSettings.UseFileSystem)
                    {
                        DbUtils.ClearDataFields(serverSettings.ConnectionString);
                    }
                }
                abSettings = await AbuseIPDBSettings.CreateAsync(serverSettings.ConnectionString);
                serverOptions = await SqlServerOptions.CreateAsync(serverSettings.ConnectionString);
                Certificates.CatchUpServerCertificate(serverSettings.ConnectionString, serverOptions);
                // The server certificate is cached in a global object for the rest of the process,
                // after CatchUpServerCertificate has run.
                Galranex.MailServer.Data.GlobalObjects.cert = Certificates.GetServerCertificate(serverSettings.ConnectionString);
                isPAVersion = File.Exists(Path.Combine(serverSettings.ProgramPath, "pa.txt"));
                CreateDataDirectory();
                if (!CheckPassword())
                {
                    Close();
                    Application.Exit();
                    return;
                }
                if (serverSettings.ProgramPath == "") serverSettings.ProgramPath = GetExePath();
                if (DbUtils.DbType.Equals("sql"))
                {
                    // When the running version differs from the last one used, the SQL schema
                    // catch-up runs again and the domain list is cleaned up.
                    if (string.Compare(GetVersion(), serverSettings.LastVersionUsed, true) != 0)
                    {
                        if (DbUtils.DbType.Equals("sql")) DbUtils.CatchUp(serverSettings.ConnectionString);
                        await DomainsAndGroups.CleanUpDomainListAsync(serverSettings.ConnectionString);
                    }
                }

                // A positive log-line limit gives the log box only a horizontal scroll bar; zero
                // or less gives it both.
                if (serverOptions.NumberOfLogLines > 0)
                {
                    logTextBox.ScrollBars = RichTextBoxScrollBars.Horizontal;
                }
                else
                {
                    logTextBox.ScrollBars = RichTextBoxScrollBars.Both;
                }
                // Runs before the user and shared folders are created, and may repoint
                // ArchivePath.
                FixArchivePathInThread();

                string usersDefaultPath = serverSettings.UsersPath + "_Default/";
                if (!Directory.Exists(usersDefaultPath))
                {
                    Directory.CreateDirectory(usersDefaultPath);
                }

                if (!Directory.Exists(serverSettings.SharedPath))
                {
                    Directory.CreateDirectory(serverSettings.SharedPath);
                }

                // A failure while filling the views is shown and closes the application. Execution
                // still continues to the following lines in this call.
                try
                {
                    await FillAllDataAsync();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                    Application.Exit();
                }
                StartLogListener();
                if (MailServerUi.Properties.Settings.Default.CheckForUpgrades)
                {
                    CheckForNewVersion();
                }

                paranoidMenuItem.Visible = serverSettings.Paranoid;
                Size = MailServerUi.Properties.Settings.Default.WindowSize;
                UpdateStatsPanel();
                // The PA variant relabels the protocol captions, hides help, and offers to create
                // its accounts when the marker file does not report them.
                if (isPAVersion)
                {
                    smtpLabel.Text = "OUT";
                    pop3Label.Text = "Sec.POP3";
                    imapLabel.Text = "IN";
                    totalSmtpLabel.Text = "OUT connections:";
                    totalPop3Label.Text = "Secondary POP3 connections:";
                    totalImapLabel.Text = "IN connections:";
                    helpIndexMenuItem.Visible = false;
                    if (!PAAccountsExist())
                    {
                        CreatePAAccoints();
                    }
                }
                // Without TpOptions in use, the subject and priority columns are collapsed to zero
                // width and the priority menu item is hidden.
                var tpOptions = new TpOptions();
                if (!tpOptions.Use)
                {
                    subjectColumn.Width = 0;
                    priorityColumn.Width = 0;
                    setPriorityToolStripMenuItem.Visible = false;
                }

                await ReadjustSecurityOptionsAsync();
                transferMessagesToTheDatabaseToolStripMenuItem.Visible = !serverSettings.UseFileSystem;
                DrawBlankGraph(connectionsChart);
                // Backup and restore menu items are shown only for SQLite databases.
                if (!serverSettings.DbType.Equals("sqlite"))
                {
                    backupToolStripMenuItem.Visible = false;
                    restoreToolStripMenuItem.Visible = false;
                    toolStripMenuItem12.Visible = false;
                }
                await UpdateServicePanelAsync(false, "Checking the status...");
                statusPanelTimer.Enabled = true;
            }
            finally
            {
                if (waitForm != null) waitForm.Dispose();
                waitForm = null;
            }
            if (!MailServerUi.Properties.Settings.Default.NoRunReminder)
            {
                ShowDoNotRunUI();
            }
            CheckLicense();
            UpdateExpiryDate();
            if (isMailbagOnly)
            {
                mainTabControl.Controls.Remove(domainsAndUsersTabPage);
            }
            CheckForNewLicense();
            MatchAccount();
            // Offers the quick setup wizard only outside mailbag-only mode and when no users or
            // mailbags exist.
            if (!isMailbagOnly && CountUsersAndMailbags() == 0)
            {
                if (MessageBox.Show("It appears, that you do not have any users or mailbags on your server.\r\nWould you like to run a simple settings wizard which will help you to get started?",
                    "Simple Settings", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    quickSetupWizardMenuItem_Click(this, e);
                }
            }
        }

        /// <summary>
        /// Copies the archive folder into the application data directory, wipes the old folder and
        /// points ArchivePath at the new location. If any step throws, ArchivePath is still set to
        /// the new location.
        /// </summary>
        private void FixArchivePath()
        {
            try
            {
                var target = XmlServerSettings.AppDataDir + "_archives/";
                var source = serverSettings.ArchivePath;
                CopyDirectory(source, target);
                Galranex.MailServer.Utils.IOUtils.WipeDirectory(serverSettings.ArchivePath);
                serverSettings.ArchivePath = target;
            }
            catch
            {
                serverSettings.ArchivePath = XmlServerSettings.AppDataDir + "_archives/";
            }
        }

        /// <summary>
        /// Moves the archive folder only when ArchivePath equals UsersPath plus "_archives/",
        /// ignoring case. If that folder does not exist, only the path is changed. Otherwise the
        /// copy runs on a separate thread while a wait form is shown. Because Join is called at
        /// once, this method does not return until the copy has finished.
        /// </summary>
        private void FixArchivePathInThread()
        {
            if (string.Compare(serverSettings.ArchivePath, serverSettings.UsersPath + "_archives/", true) == 0)
            {
                var target = XmlServerSettings.AppDataDir + "_archives/";
                if (!Directory.Exists(serverSettings.ArchivePath))
                {
                    serverSettings.ArchivePath = target;
                    return;
                }
                waitForm = new SimpleWaitForm(this);
                waitForm.Message = "We are fixing your \"Archives\" folder location.\r\nThank you for your patience.";
                waitForm.Show();
                try
                {
                    Thread thread = new Thread(FixArchivePath);
                    thread.Start();
                    thread.Join();
                }
                finally
                {
                    waitForm.Close();
                    waitForm.Dispose();
                    waitForm = null;
                }
            }
        }

        /// <summary>
        /// When no server certificate is stored, clears ten options: the secure SMTP, IMAP and POP
        /// listeners, the secure-only flags, the IMAP login flag and the STARTTLS-disable flags.
        /// The result is written back to the database. With a certificate present, nothing changes.
        /// </summary>
        private async Task ReadjustSecurityOptionsAsync()
        {
            if (Certificates.GetServerCertificate(serverSettings.ConnectionString) == null)
            {
                serverOptions.DisableSmtpStartTls = false;
                serverOptions.DisableSecSmtpStartTls = false;
                serverOptions.DisableImapStartTls = false;
                serverOptions.DisablePopStartTls = false;
                serverOptions.OnlySecureSmtp = false;
                serverOptions.ImapLoginDisabled = false;
                serverOptions.OnlySecurePop3 = false;
                serverOptions.EnableSecureSmtp = false;
                serverOptions.EnableSecureImap = false;
                serverOptions.EnableSecurePop = false;
                await serverOptions.UpdateAsync(serverSettings.ConnectionString);
            }
        }

        /// <summary>
        /// Returns true only if the paa.txt file exists and its first line is exactly
        /// "AccountsExist", comparing case-sensitively. An empty file returns false.
        /// </summary>
        private bool PAAccountsExist()
        {
            string infoFile = Path.Combine(serverSettings.ProgramPath, "paa.txt");
            if (!File.Exists(infoFile)) return false;
            using (var sr = new StreamReader(infoFile))
            {
                string accountsExist = sr.ReadLine();
                if (accountsExist == null) return false;
                return accountsExist.Equals("AccountsExist");
            }
        }

        /// <summary>
        /// After the user agrees, collects the prefix, number range and password from PAAForm. The
        /// values are read before the form is disposed. Account creation is started on paaWorker
        /// only if the dialog returned OK.
        /// </summary>
        private void CreatePAAccoints()
        {
            if (MessageBox.Show("Sydatro Alliance accounts do not exist.\r\nWould you like to create them?",
                "Create Accounts", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                bool run = false;
                PaaRecord paaRecord = new PaaRecord();
                PAAForm paaForm = new PAAForm();
                try
                {
                    run = paaForm.ShowDialog() == DialogResult.OK;
                    paaRecord.Prefix = paaForm.Prefix;
                    paaRecord.StartingNumber = paaForm.StartingNumber;
                    paaRecord.EndingNumber = paaForm.EndingNumber;
                    paaRecord.Password = paaForm.Password;
                }
                finally
                {
                    paaForm.Dispose();
                }
                if (run)
                {
                    paaWorker.RunWorkerAsync(paaRecord);
                }
            }
        }

        /// <summary>
        /// Shows the do-not-run reminder modally and disposes it afterwards.
        /// MailServerMainForm_Load calls this unless the NoRunReminder setting is on.
        /// </summary>
        private void ShowDoNotRunUI()
        {
            DoNotRunUIForm dnrui = new DoNotRunUIForm();
            try
            {
                dnrui.ShowDialog();
            }
            finally
            {
                dnrui.Dispose();
            }
        }
    }
}
