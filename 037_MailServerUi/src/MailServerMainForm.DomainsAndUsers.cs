/*
 * Drives the main form's status panel, licence prompts, live log view and the domain/user
 * management tab. A log listener, either a named-pipe listener or a UDP listener on its own
 * thread, feeds each message to DoAddToLog. DoAddToLog filters out stale UDP messages and routes
 * each one to the delivery counter, the connection counters, the delivery-suspended state or the
 * log text box. Those helpers hop onto the UI thread with Invoke. The domains tree has three
 * levels: a root, domain groups at level 1 and domains at level 2. Tree edits are written to the
 * database through DomainsAndGroups, and the shared fields currentDomainGroup and inserting carry
 * the selected group and the edit mode between the event handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO.Compression;
using System.Threading;
using System.Security.Cryptography;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.AbuseIPDB;
using Galranex.MailServer.Utils;
using Galranex.Internet;
using Galranex.Plugins;
using Galranex.Web;
using Galranex.MailServer.Archiver;
using Galranex.MailServer.ModulesInterfaces;
using Galranex.MailServer.Db;
using Galranex.Delivery;
using Share = Galranex.MailServer.Data.Share;
using System.Threading.Tasks;

namespace MailServerUi
{
	/// <summary>
	/// Summary description for MailServerMainForm.
	/// </summary>
    public partial class MailServerMainForm : Form
	{
        #region Status Panel
        /// <summary>
        /// Re-derives which statistics rows are active from the current server options, AbuseIPDB
        /// settings and two database reads (the greylisting flag and the address-verification
        /// record). A disabled row usually has its value reset to "?". Call it again after any of
        /// those settings change.
        /// </summary>
        private void UpdateStatsPanel()
        {
            // SMTP-only checks count as active if either the primary or the secondary SMTP
            // listener is on; rows that apply to every protocol use servicesEnabled instead.
            bool smtp = serverOptions.EnableSmtp || serverOptions.EnableSecondarySmtp;
            bool servicesEnabled =
                serverOptions.EnableSmtp
                || serverOptions.EnableSecondarySmtp
                || serverOptions.EnablePop
                || serverOptions.EnableImap;

            totalSmtpLabel.Enabled = serverOptions.EnableSmtp;
            totalSmtpResultLabel.Enabled = serverOptions.EnableSmtp;
            if (!totalSmtpLabel.Enabled)
            {
                totalSmtpResultLabel.Text = "?";
            }

            totalSecSmtpLabel.Enabled = serverOptions.EnableSecondarySmtp;
            totalSecSmtpResultLabel.Enabled = serverOptions.EnableSecondarySmtp;
            if (!totalSecSmtpLabel.Enabled)
            {
                totalSecSmtpResultLabel.Text = "?";
            }

            totalPop3Label.Enabled = serverOptions.EnablePop;
            totalPop3ResultLabel.Enabled = serverOptions.EnablePop;
            if (!totalPop3Label.Enabled)
            {
                totalPop3ResultLabel.Text = "?";
            }

            totalImapLabel.Enabled = serverOptions.EnableImap;
            totalImapResultLabel.Enabled = serverOptions.EnableImap;
            if (!totalImapLabel.Enabled)
            {
                totalImapResultLabel.Text = "?";
            }

            invalidRecipientsLabel.Enabled = smtp;
            invalidRecipientsResultLabel.Enabled = invalidRecipientsLabel.Enabled;
            if (!invalidRecipientsResultLabel.Enabled)
                invalidRecipientsResultLabel.Text = "?";

            trustedHostsLabel.Enabled = servicesEnabled && serverOptions.EnableTrustedAddresses;
            trustedHostsResultLabel.Enabled = trustedHostsLabel.Enabled;
            if (!trustedHostsResultLabel.Enabled)
                trustedHostsResultLabel.Text = "?";

            // Only the SPF caption's Enabled state is set here; the result label just gets the "?"
            // placeholder when SPF is off.
            spfLabel.Enabled = smtp && serverOptions.EnableSpf;
            
            if (!spfLabel.Enabled) spfResultLabel.Text = "?";

            if (!abSettings.Enabled)
            {
                abuseDBLabel.Enabled = false;
                abuseDBResultLabel.Enabled = false;
                abuseDBResultLabel.Text = "?";
            }
            else
            {
                abuseDBLabel.Enabled = true;
                abuseDBResultLabel.Enabled = true;
            }

            // The submissions row needs both AbuseIPDB and lockout reporting switched on; when
            // both are on, its value starts as "?".
            if (abSettings.Enabled && abSettings.ReportLockout)
            {
                abuseSubmissionsLabel.Enabled = true;
                abuseSubmissionsResultLabel.Enabled = true;
                abuseSubmissionsResultLabel.Text = "?";
            }
            else
            {
                abuseSubmissionsLabel.Enabled = false;
                abuseSubmissionsResultLabel.Enabled = false;
            }

            // The greylisting state comes from the database rather than serverOptions, so each
            // refresh runs a query.
            bool greylistingEnabled = Greylisting.IsEnabled(serverSettings.ConnectionString);
            // The non-short-circuit & gives the same result as && for two bools; both operands are
            // already computed.
            greylistedLabel.Enabled = smtp & greylistingEnabled;
            greylistedResultLabel.Enabled = smtp & greylistingEnabled;
            greylistedAndReturnedLabel.Enabled = smtp & greylistingEnabled;
            greylistedAndReturnedResultLabel.Enabled = smtp & greylistingEnabled;

            // With greylisting active, both greylisting counters are set back to "?".
            if (greylistedLabel.Enabled)
            {
                greylistedResultLabel.Text = "?";
                greylistedAndReturnedResultLabel.Text = "?";
            }

            reversePTRLabel.Enabled = smtp && serverOptions.RequireReversePtr;
            reversePTRResultLabel.Enabled = smtp && serverOptions.RequireReversePtr;
            if (reversePTRLabel.Enabled)
                reversePTRResultLabel.Text = "?";

            dnsblLabel.Enabled = smtp;
            dnsblResultLabel.Enabled = smtp;
            if (!dnsblLabel.Enabled)
                dnsblResultLabel.Text = "?";

            // The address-verification switch lives in its own database record, fetched on each
            // refresh.
            AddrVerificationRec addrVerificationRec = AddrVerificationRec.GetRecord(serverSettings.ConnectionString);
            addressVerificationLabel.Enabled = smtp && addrVerificationRec.Enable;
            addressVerificationResultLabel.Enabled = smtp && addrVerificationRec.Enable;
            if (!addressVerificationLabel.Enabled)
                addressVerificationResultLabel.Text = "?";

            autoLockoutLabel.Enabled = servicesEnabled && serverOptions.EnableLockout;
            autoLockoutResultLabel.Enabled = servicesEnabled && serverOptions.EnableLockout;
            if (!autoLockoutLabel.Enabled)
                autoLockoutResultLabel.Text = "?";

            // GeoIP filtering counts as active only when SMTP is on and the country list is not an
            // empty string.
            geoIpLabel.Enabled = smtp && serverOptions.CountryList != "";
            geoIpResultLabel.Enabled = geoIpLabel.Enabled;
            if (!geoIpResultLabel.Enabled)
                geoIpResultLabel.Text = "?";

            antiVirusLabel.Enabled = smtp && serverOptions.ClamAVEnabled;
            antiVirusResultLabel.Enabled = smtp && serverOptions.ClamAVEnabled;
            if (!antiVirusLabel.Enabled)
                antiVirusResultLabel.Text = "?";

            bannedHostsLabel.Enabled = servicesEnabled && serverOptions.EnableBannedAddresses;
            bannedHostsResultLabel.Enabled = bannedHostsLabel.Enabled;
            if (!bannedHostsLabel.Enabled)
                bannedHostsResultLabel.Text = "?";
        }
        #endregion

        /// <summary>
        /// Shows the support-expired dialog only when support is no longer valid and its expiry
        /// falls before this build's date. An empty or null licence does nothing.
        /// </summary>
        private void CheckForSupportExpiry(string lic)
        {
            if (string.IsNullOrEmpty(lic)) return;
            if (!Security.SupportOK(lic))
            {
                if (Security.GetSupportExpires(lic) < Security.GetVersionBuildDate())
                {
                    SupportExpiredForm f = new SupportExpiredForm();
                    try { f.License = lic; f.ShowDialog(); }
                    finally { f.Dispose(); }
                }
            }
        }

        /// <summary>
        /// For non-trial installs, checks the stored licence's signature. An unsigned key gets the
        /// new-licensing message; a signed key whose signature fails verification gets a shorter
        /// error.
        /// </summary>
        private void CheckForNewLicense()
        {
            if (string.IsNullOrEmpty(serverSettings.License))
                return;
    
            if (!isTrial) //Do not sign trial license keys
            {
                if (!Security.LicenseIsSigned(serverSettings.License))
                {
                    string message =
                        "This version of the server uses new licensing mechanism.\r\n" +
                        "Please log in to your account at http://www.vendor.example/regusers/, or\r\n" +
                        "contact us by email at support@vendor.example to obtain new license.\r\n" +
                        "We apologize for any inconvenience.";

                    MessageBox.Show(message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (!Security.LicenseSignatureOK(serverSettings.License))
                {
                    MessageBox.Show("Your license signature is incorrect", "Error", 
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void MatchAccount()
        {
        }

        /// <summary>
        /// Returns true only when the user answers Yes in the no-licence-match dialog; the dialog
        /// is disposed in every case.
        /// </summary>
        private bool GetGoToAccount()
        {
            NoLicenseMatchForm noLicenseMatchForm = new NoLicenseMatchForm();
            try
            {
                return noLicenseMatchForm.ShowDialog() == System.Windows.Forms.DialogResult.Yes;
            }
            finally
            {
                noLicenseMatchForm.Dispose();
            }
        }

        /// <summary>
        /// Deletes the first line by selecting it and replacing the selection with an empty string.
        /// Callers clear ReadOnly around this call.
        /// </summary>
        private void RemoveLogTextBoxTopLine()
        {
            logTextBox.Select(logTextBox.TextLength, 0); // Mono keeps the last selection's length and skips a Select of the same length
            logTextBox.Select(0, logTextBox.GetFirstCharIndexFromLine(1)); // the top line with its line end ("\r\n" on Mono)
            logTextBox.SelectedText = "";
        }

        /// <summary>
        /// Trims the log box from the top until at most count lines remain. ReadOnly is restored in
        /// the finally block even if a removal throws.
        /// </summary>
        private void KeepLogTextBoxBottomLines(int count)
        {
            logTextBox.ReadOnly = false;
            try
            {
                while (logTextBox.Lines.Length > count)
                    RemoveLogTextBoxTopLine();
            }
            finally
            {
                logTextBox.ReadOnly = true;
            }
        }

        /// <summary>
        /// Appends one coloured line to the log box. Calls from a non-UI thread are re-sent to the
        /// UI thread through a synchronous Invoke of this same method.
        /// </summary>
        private void AddToLog(object sender, string msg)
        {
            if (logTextBox.InvokeRequired)
            {
                SetLogTextDelegate slt = new SetLogTextDelegate(AddToLog);
                Invoke(slt, new object[] { sender, msg });
            }
            else
            {
                // A NumberOfLogLines of zero or less means no limit. Otherwise the oldest lines
                // are removed before the new one is appended, e.g. with a limit of 500 and 503
                // lines, three top lines are removed.
                if (serverOptions.NumberOfLogLines > 0 &&
                    logTextBox.Lines.Length > serverOptions.NumberOfLogLines)
                {
                    logTextBox.ReadOnly = false;
                    try
                    {
                        while(logTextBox.Lines.Length > serverOptions.NumberOfLogLines)
                        {
                            RemoveLogTextBoxTopLine();
                        }
                    }
                    finally
                    {
                        logTextBox.ReadOnly = true;
                    }
                }

                // Moving the caret to the end first makes SelectionColor apply to the text
                // appended next, so only the new line takes the colour chosen for its message.
                logTextBox.SelectionStart = logTextBox.TextLength;
                logTextBox.SelectionColor = ViewLogForm.GetColor(msg);
                logTextBox.AppendText(msg + "\r\n");
                logTextBox.ScrollToCaret();
            }
        }

        /// <summary>
        /// Pipe messages always count as recent. A UDP message must start with a twelve-character
        /// yyMMddHHmmss stamp. For example, a stamp of 10:00:00 is accepted until 10:00:03 local
        /// time, and anything older or unparsable is dropped.
        /// </summary>
        private bool UdpDataIsRecent(string msg)
        {
            if (serverSettings.UsePipes)
            {
                return true;
            }
            else
            {
                string prefix = msg.Substring(0, 12);
                try
                {
                    // Parsed with cultureInfo; a message whose prefix does not match the format
                    // falls into the catch and is discarded.
                    DateTime dt = DateTime.ParseExact(prefix, "yyMMddHHmmss", cultureInfo);
                    return dt.AddSeconds(3) > DateTime.Now;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Routes a recent listener message by its content. Substring(12) strips the
        /// twelve-character time prefix before the text is passed on.
        /// </summary>
        private void DoAddToLog(object sender, string msg)
        {
            if (UdpDataIsRecent(msg))
            {
                // The "DlvStatus:" test has to come before the "Status" test, because a
                // delivery-status message also contains "Status" and would otherwise go to the
                // connection counters.
                if (msg.Contains("DlvStatus:"))
                {
                    UpdateDeliveryStatus(msg.Substring(12));
                }
                else if (msg.Contains("Status"))
                {
                    UpdateStatusLabel(msg.Substring(12));
                }
                else if (msg.Contains("Suspend delivery"))
                {
                    // The suspended flag is written to the database only on the first such
                    // message, so repeated notices do not repeat the update.
                    if (!serverOptions.DeliveryIsSuspended)
                    {
                        serverOptions.DeliveryIsSuspended = true;
                        serverOptions.Update(serverSettings.ConnectionString);
                    }
                    // The button and label changes are marshalled to the UI thread because this
                    // method can run on the listener's thread.
                    Invoke((MethodInvoker)delegate
                    {
                        suspendResumeDeliveryButton.Text = "Resume Delivery";
                        deliveryIsSuspendedLabel.Visible = true;
                    });
                }
                else
                {
                    // The fragment matches both "Appended" and "appended". If the outbox tab is
                    // open and delivery is running, the list is reloaded; on any other tab only
                    // the count label is refreshed.
                    if (msg.Contains("ppended to delivery queue"))
                    {
                        if (mainTabControl.SelectedTab == outboxTabPage)
                        {
                            if (!serverOptions.DeliveryIsSuspended)
                            {
                                FillOutboxListView();
                            }
                        }
                        else
                        {
                            UpdateOutboxCountLabel();
                        }
                    }

                    // Every message not consumed by the branches above, including queue notices,
                    // goes to the visible log.
                    AddToLog(sender, msg.Substring(12));
                }
            }
        }

        /// <summary>
        /// Suspends or resumes layout of the status panel on the UI thread. Callers pair a true
        /// call with a false call in try/finally so layout is always resumed.
        /// </summary>
        private void SuspendResumeStatusPanel(bool suspend)
        {
            if (statusPanel.InvokeRequired)
            {
                statusPanel.Invoke(
                    new PanelUpdateDelegate(SuspendResumeStatusPanel),
                    new object[] { suspend });
            }
            else
            {
                if (suspend)
                {
                    statusPanel.SuspendLayout();
                }
                else
                {
                    statusPanel.ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Assumes the text starts with the ten-character "DlvStatus:" tag followed by the number
        /// of active delivery connections. A non-numeric remainder shows "Error" instead.
        /// </summary>
        private void UpdateDeliveryStatus(string msg)
        {
            SuspendResumeStatusPanel(true);
            try
            {
                try
                {
                    int count = Convert.ToInt32(msg.Substring(10));
                    UpdateActiveConnectionLabel(deliveryActiveConnectionsLabel, count.ToString());
                    UpdateOutboxCountLabel();
                    // The outbox list is rebuilt only while outboxActive is set; the count label
                    // is refreshed on every status message.
                    if (outboxActive)
                    {
                        FillOutboxListView();
                    }
                }
                catch
                {
                    UpdateActiveConnectionLabel(deliveryActiveConnectionsLabel, "Error");
                }
            }
            finally
            {
                SuspendResumeStatusPanel(false);
            }
        }

        /// <summary>
        /// Drops the first seven characters, then reads the first five comma-separated fields as
        /// the SMTP, secondary SMTP, POP3, IMAP and web connection counts. Any later fields are
        /// ignored.
        /// </summary>
        private void UpdateStatusLabel(string str)
        {
            SuspendResumeStatusPanel(true);
            try
            {
                try
                {
                    // sample str = [120205000203,000000005,00000000,00000000,00000000,00000000,030]
                    string numbers = str.Substring(7);

                    // Convert.ToInt32 drops leading zeros, so a field such as "000000005" is shown
                    // as 5.
                    string[] split = numbers.Split(',');
                    
                    int smtpCount = Convert.ToInt32(split[0]);
                    int secSmtpCount = Convert.ToInt32(split[1]);
                    int pop3Count = Convert.ToInt32(split[2]);
                    int imapCount = Convert.ToInt32(split[3]);
                    int webCount = Convert.ToInt32(split[4]);

                    UpdateActiveConnectionLabel(smtpActiveConnectionsLabel, smtpCount.ToString());
                    UpdateActiveConnectionLabel(secSmtpActiveConnectionsLabel, secSmtpCount.ToString());
                    UpdateActiveConnectionLabel(pop3ActiveConnectionsLabel, pop3Count.ToString());
                    UpdateActiveConnectionLabel(imapActiveConnectionsLabel, imapCount.ToString());
                    UpdateActiveConnectionLabel(webActiveConnectionsLabel, webCount.ToString());
                }
                catch
                {
                    smtpActiveConnectionsLabel.Text = "Error";
                    secSmtpActiveConnectionsLabel.Text = "Error";
                    pop3ActiveConnectionsLabel.Text = "Error";
                    imapActiveConnectionsLabel.Text = "Error";
                    webActiveConnectionsLabel.Text = "Error";
                }
            }
            finally
            {
                SuspendResumeStatusPanel(false);
            }
        }

        /// <summary>
        /// Marks a panel dark green when count is zero and lime otherwise, switching to the UI
        /// thread first if needed.
        /// </summary>
        private void UpdatePanelColor(Panel panel, int count)
        {
            if (panel.InvokeRequired)
            {
                UpdatePanelColorDelegate upcd = new UpdatePanelColorDelegate(UpdatePanelColor);
                panel.Invoke(upcd, new object[] { panel, count });
            }
            else
            {
                if (count == 0)
                    panel.BackColor = Color.DarkGreen;
                else
                    panel.BackColor = Color.Lime;
            }
        }

        /// <summary>
        /// Thread-safe setter for a counter label's text, used by the status parsers, which may run
        /// on the listener thread.
        /// </summary>
        private void UpdateActiveConnectionLabel(Label label, string str)
        {
            if (label.InvokeRequired)
            {
                UpdateACLabelDelegate uac = new UpdateACLabelDelegate(UpdateActiveConnectionLabel);
                label.Invoke(uac, new object[] { label, str });
            }
            else
            {
                label.Text = str;
            }
        }

        /// <summary>
        /// Starts the listener that feeds DoAddToLog. With pipes it subscribes to the pipe
        /// listener's event; otherwise it runs the UDP listener's loop on a dedicated thread bound
        /// to the configured UDP link.
        /// </summary>
        private void StartLogListener()
        {
            if (serverSettings.UsePipes)
            {
                pipeLogListener = new PipeLogListener();
                pipeLogListener.OnUpdateLog += new UpdateLogDelegate(this.DoAddToLog);
                pipeLogListener.Start();
            }
            else
            {
                logListener = new LogListener(new UpdateLogDelegate(this.DoAddToLog), serverOptions.UdpLink);
                logListenerThread = new Thread(new ThreadStart(logListener.Run));
                logListenerThread.Start();
            }
        }

        /// <summary>
        /// Maps the selected node to its domain group: the root maps to "_Default", a group to
        /// itself and a domain to its parent group. The user list is reloaded only when that group
        /// differs from currentDomainGroup.
        /// </summary>
        private async void domainsTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (domainsTreeView.SelectedNode != null)
            {
                string newGroupName;
                switch (domainsTreeView.SelectedNode.Level)
                {
                    case 2:
                        newGroupName = domainsTreeView.SelectedNode.Parent.Text;
                        break;
                    case 1:
                        newGroupName = domainsTreeView.SelectedNode.Text;
                        break;
                    default:
                        newGroupName = "_Default";
                        break;
                }

                if (newGroupName != currentDomainGroup)
                {
                    currentDomainGroup = newGroupName;
                    await FillUsersAndDistribListsAsync(currentDomainGroup);
                }
            }
        }

        /// <summary>
        /// Adds a placeholder node and opens it for editing: a new group under the root when the
        /// root is selected, or a new domain under the selected group. Setting inserting tells the
        /// label-edit handler that the node is new; a selected domain does nothing.
        /// </summary>
        private void newDomainButton_Click(object sender, EventArgs e)
        {
            TreeNode parent = domainsTreeView.SelectedNode;
            if (parent != null)
            {
                if (parent.Level != 2)
                {
                    inserting = true;
                    if (parent.Level == 0)
                    {
                        TreeNode newNode = new TreeNode(newDomainGroup);
                        domainsTreeView.Nodes[0].Nodes.Add(newNode);
                        newNode.BeginEdit();
                    }
                    else
                    {
                        TreeNode newNode = new TreeNode(newDomain);
                        parent.Nodes.Add(newNode);
                        parent.Expand();
                        newNode.BeginEdit();
                    }
                }
            }
        }

        /// <summary>
        /// Commits an edited tree label to the database. For level 1 nodes it inserts or renames a
        /// domain group; for level 2 nodes it inserts or renames a domain. Any exception cancels
        /// the edit, and a node that was being inserted is removed.
        /// </summary>
        private async void domainsTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Node != null)
            {
                TreeNode thisNode = e.Node;
                // While AfterLabelEdit runs the node still holds its previous text, so oldValue is
                // the name before the edit.
                string oldValue = thisNode.Text;

                /*
                    Level 1 - Domain group
                    Level 2 - Domain
                */

                if (thisNode.Level == 1)
                {
                    try
                    {
                        if (inserting)
                        {
                            // A cancelled edit (null label) or an untouched placeholder name
                            // discards the new group node without touching the database.
                            if (e.Label is null || string.Compare(e.Label, newDomainGroup, true) == 0)
                            {
                                domainsTreeView.Nodes.Remove(thisNode);
                                return;
                            }
                            else
                            {
                                // A group name that looks like a domain name triggers a warning
                                // whose default answer is No; declining removes the new node.
                                if (IpUtils.DomainNameValid(e.Label))
                                {
                                    if (MessageBox.Show(
                                        "It is not recommended to use domain name as a domain\r\n" +
                                        "group name. Consider using something more meaningful,\r\n" +
                                        "like, Group of vendor.example, and add domain names\r\n" +
                                        "under the domain group.\r\n\r\n" +
                                        "Do you still want to proceed?",
                                        "Warning",
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question,
                                        MessageBoxDefaultButton.Button2)
                                        != System.Windows.Forms.DialogResult.Yes)
                                    {
                                        e.CancelEdit = true;
                                        thisNode.EndEdit(true);
                                        domainsTreeView.Nodes.Remove(thisNode);
                                        return;
                                    }
                                }
                            }

                            // A duplicate name is reported by throwing, so the catch below shows
                            // the message and removes the node.
                            bool exists = await DomainsAndGroups.DomainGroupExistsAsync(
                                serverSettings.ConnectionString,
                                e.Label);
                            if (exists)
                                throw new Exception("Domain group with this name already exists");

                            await DomainsAndGroups.InsertDomainGroupAsync(
                                serverSettings.ConnectionString,
                                serverSettings.UsersPath,
                                e.Label,
                                "",
                                "",
                                0,
                                32767,
                                32767,
                                "",
                                "",
                                "");

                            // Only after the insert succeeds is the node's text set to the new
                            // name.
                            thisNode.Text = e.Label;
                        }
                        else
                        {

                            // A rename is skipped when the label is null or differs only in letter
                            // case; a case-only change is kept in the tree with no database
                            // rename.
                            if (e.Label != null && (string.Compare(oldValue, e.Label, true) != 0))
                            {
                                if (IpUtils.DomainNameValid(e.Label))
                                {
                                    if (MessageBox.Show(
                                        "It is not recommended to use domain name as a domain\r\n" +
                                        "group name. Consider using something more meaningful,\r\n" +
                                        "like, Group of vendor.example, and add domain names\r\n" +
                                        "under the domain group.\r\n\r\n" +
                                        "Do you still want to proceed?",
                                        "Warning",
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question,
                                        MessageBoxDefaultButton.Button2)
                                        != System.Windows.Forms.DialogResult.Yes)
                                    {
                                        e.CancelEdit = true;
                                        thisNode.EndEdit(true);
                                        return;
                                    }
                                }

                                // This duplicate check uses the synchronous DomainGroupExists,
                                // unlike the insert path above.
                                if (DomainsAndGroups.DomainGroupExists(
                                    serverSettings.ConnectionString,
                                    e.Label))
                                    throw new Exception("Domain group with this name already exists");

                                await DomainsAndGroups.RenameDomainGroupAsync(
                                    serverSettings.ConnectionString,
                                    serverSettings.UsersPath,
                                    oldValue,
                                    e.Label);

                            }
                        }

                        // Accepts the edit and selects the node, which fires AfterSelect and can
                        // reload the user list for the group.
                        thisNode.EndEdit(false);
                        domainsTreeView.SelectedNode = thisNode;
                    }
                    catch(Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.CancelEdit = true;
                        thisNode.EndEdit(true);
                        if (inserting)
                        {
                            domainsTreeView.Nodes.Remove(thisNode);
                        }
                    }
                }
                else if (thisNode.Level == 2)
                {
                    try
                    {
                        string currentDomainGroupName = thisNode.Parent.Text;
                        // A cancelled edit on a node still carrying the new-domain placeholder
                        // text is treated as an abandoned insert and the node is removed. Any
                        // other cancelled edit just ends.
                        if (e.Label is null && string.Compare(e.Node.Text, newDomain, true) == 0)
                        {
                            domainsTreeView.Nodes.Remove(thisNode);
                            return;
                        }
                        else if (e.Label is null)
                        {
                            e.Node.EndEdit(true);
                            return;
                        }
                        else
                        {
                            bool proceed = true;

                            // An invalid-looking domain name needs explicit confirmation;
                            // declining restores the old text and cancels the edit.
                            if (!IpUtils.DomainNameValid(e.Label))
                            {
                                proceed = MessageBox.Show("Domain name does not appear to be valid.\r\n" +
                                    "Do you still want  to proceed?", "Warning",
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Error,
                                        MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes;

                                if (!proceed)
                                {
                                    thisNode.Text = oldValue;
                                    e.CancelEdit = true;
                                    thisNode.EndEdit(true);
                                }
                            }

                            if (proceed)
                            {
                                if (inserting)
                                {
                                    // Both checks throw on conflict, so the insert runs only when
                                    // the name is neither an existing domain nor a mailbag alias,
                                    // and does not match a different group's name.
                                    await CheckIfExistsOrIsMailbagAsync(e.Label);
                                    await CheckIfMachesOtherDomainGroupNameAsync(e.Label,
                                       currentDomainGroupName);
                                    await DomainsAndGroups.InsertDomainAsync(
                                        serverSettings.ConnectionString,
                                        e.Label,
                                        thisNode.Parent.Text);

                                    thisNode.Text = e.Label;
                                }
                                else if (string.Compare(oldValue, e.Label, true) != 0)
                                {
                                    await CheckIfExistsOrIsMailbagAsync(e.Label);
                                    await CheckIfMachesOtherDomainGroupNameAsync(e.Label, currentDomainGroupName);
                                    await DomainsAndGroups.UpdateDomainAsync(
                                        serverSettings.ConnectionString,
                                        oldValue,
                                        e.Label);
                                }

                                thisNode.EndEdit(false);
                                domainsTreeView.SelectedNode = thisNode;
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.CancelEdit = true;
                        thisNode.EndEdit(true);
                        if (inserting)
                            domainsTreeView.Nodes.Remove(thisNode);
                    }
                }
             
            }
        }

        /// <summary>
        /// Throws if the domain already exists, naming the group that holds it, or if a mailbag
        /// uses it as an alias. A non-empty result from GetDomainByAlias counts as a mailbag match.
        /// </summary>
        private async System.Threading.Tasks.Task CheckIfExistsOrIsMailbagAsync(string domain)
        {
            bool exists = await DomainsAndGroups.DomainExistsAsync(
                serverSettings.ConnectionString,
                domain);
            if (exists)
            {
                string dGroup = await DomainsAndGroups.GetDomainGroupByDomainNameAsync(
                    serverSettings.ConnectionString,
                    domain);
                throw new Exception("Domain " + domain + " already exists in domain group " + dGroup);
            }

            string mailbag = Mailbags.GetDomainByAlias(serverSettings.ConnectionString, domain);
            if (mailbag != "")
            {
                throw new Exception("The domain " + domain + " is listed as a mailbag");
            }
        }

        /// <summary>
        /// Throws if the domain name equals, ignoring case, the name of any group other than its
        /// own. For example, a domain a.example may sit in a group named a.example but not in group
        /// B while a group named A.example exists.
        /// </summary>
        private async System.Threading.Tasks.Task CheckIfMachesOtherDomainGroupNameAsync(string domainName, string currentDomainGroupName)
        {
            List<string> domainGroups = await DomainsAndGroups.GetDomainGroupsAsync(serverSettings.ConnectionString);
            // List.Remove is case-sensitive and removes only the first match, so the own-group
            // exemption applies only to an exact-case group name.
            domainGroups.Remove(currentDomainGroupName);

            foreach (string domainGroup in domainGroups)
            {
                if (string.Compare(domainName, domainGroup, true) == 0)
                {
                    throw new Exception("Domain name " + domainName + " already exists as domain group");
                }
            }
        }

        /// <summary>
        /// Paths use forward slashes and end in a slash. For example, with UsersPath "/data/users",
        /// group "Sales" and user "user1", the inbox name is "/data/users/Sales/user1/Inbox/".
        /// </summary>
        private string MakeUserFolderName(string userName, string domainGroup)
        {
            return MakeGroupFolderName(domainGroup) + userName + "/";
        }

        private string MakeUserInboxName(string userName, string domainGroup)
        {
            return MakeUserFolderName(userName, domainGroup) + "Inbox/";
        }

        private string MakeGroupFolderName(string domainGroup)
        {
            return serverSettings.UsersPath + "/" + domainGroup+ "/";
        }

        /// <summary>
        /// Opens the new-user dialog for the current group. On OK it creates the user's inbox
        /// mailbox and reloads the list; the dialog is disposed whatever happens.
        /// </summary>
        private async void newUserButton_Click(object sender, EventArgs e)
        {
            EditUserForm editUserForm = new EditUserForm(serverOptions);
            try
            {
                await editUserForm.SetDomainGroupNameAsync(currentDomainGroup);
                if (editUserForm.ShowDialog() == DialogResult.OK)
                {
                    // The inbox segment is upper-cased, e.g. ".../Sales/user1/Inbox/" becomes
                    // ".../Sales/user1/INBOX/". Replace affects every "/Inbox/" occurrence in the
                    // path.
                    string inboxFolderName = MakeUserInboxName
                        (editUserForm.userNameTextBox.Text, currentDomainGroup).Replace("/Inbox/", "/INBOX/");

                    await Mailboxes.CreateMailboxAsync(
                        serverSettings.ConnectionString,
                        inboxFolderName);

                    await FillUsersAndDistribListsAsync(currentDomainGroup);
                }
            }
            finally
            {
                editUserForm.Dispose();
            }

        }

        /// <summary>
        /// Loads the user into the edit dialog before showing it and reloads the list only when the
        /// dialog returns OK.
        /// </summary>
        private async Task EditUserAsync(string userName)
        {
            EditUserForm editUserForm = new EditUserForm(serverOptions);
            try
            {
                await editUserForm.FillAsync(userName, currentDomainGroup);
                if (editUserForm.ShowDialog() == DialogResult.OK)
                {
                    await FillUsersAndDistribListsAsync(currentDomainGroup);
                }
            }
            finally
            {
                editUserForm.Dispose();
            }
        }

        /// <summary>
        /// Same pattern as EditUserAsync, for a distribution list in the current group.
        /// </summary>
        private async Task EditDistribListAsync(string listName)
        {
            EditDistribListForm editDistribListForm = new EditDistribListForm(serverSettings.ConnectionString);
            try
            {
                editDistribListForm.EditingExisting(listName, currentDomainGroup);
                if (editDistribListForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    await FillUsersAndDistribListsAsync(currentDomainGroup);
                }
            }
            finally
            {
                editDistribListForm.Dispose();
            }
        }

        /// <summary>
        /// Items with image index 2 are distribution lists; everything else is edited as a user.
        /// </summary>
        private async void editUserButton_Click(object sender, System.EventArgs e)
        {
            if (usersListView.SelectedItems.Count > 0)
            {
                ListViewItem selectedItem = usersListView.SelectedItems[0];

                // Distribution lists
                if (selectedItem.ImageIndex == 2)
                    await EditDistribListAsync(selectedItem.Text);
                else
                {
                    await EditUserAsync(selectedItem.Text);
                    // After the edit, an item whose principal user name differs from its own text
                    // (ignoring case) is shown with the alias icon; otherwise it gets the user
                    // icon.
                    if (string.Compare(await Users.GetPrincipalUserNameAsync(
                            serverSettings.ConnectionString,
                            selectedItem.Text,
                            currentDomainGroup,
                            true), selectedItem.Text, true) != 0)
                    {
                        selectedItem.ImageIndex = (int)Images.Alias;
                    }
                    else
                    {
                        selectedItem.ImageIndex = (int)Images.User;
                    }

                }
                selectedItem.Selected = true;
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes the user in the group recorded in the item's
        /// UserInfo, which removes its aliases and messages as the prompt states. Failures are
        /// shown in a message box.
        /// </summary>
        private async Task DeleteUserAsync(UserInfo userInfo)
        {
            string message = 
                "Are you sure you want to delete the user " + userInfo.UserName + "?\r\n" +
                "All aliases associated with this user\r\n" +
                "and all email messages in user folders\r\n" +
                "will be also deleted";

            if (MessageBox.Show(message, "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
            {
                try
                {
                    await Users.DeleteUserAsync(
                        serverSettings.ConnectionString,
                        serverSettings.UsersPath,
                        userInfo.UserName,
                        userInfo.DomainGroup);

                    await FillUsersAndDistribListsAsync(currentDomainGroup);
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Resolves the list's record number in the current group, deletes that record, then
        /// reloads the list.
        /// </summary>
        private async Task DeleteDistribListAsync(string listName)
        {
            if (MessageBox.Show("Are you sure you want to delete the distribution list " + listName + "?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                int recNo = DistribLists.GetDistribListRecNo(serverSettings.ConnectionString, listName, currentDomainGroup);
                DistribLists.DeleteDistribList(serverSettings.ConnectionString, recNo);
                await FillUsersAndDistribListsAsync(currentDomainGroup);
            }
        }

        private async void deleteUserButton_Click(object sender, System.EventArgs e)
        {
            if (usersListView.SelectedItems.Count > 0)
            {
                ListViewItem selectedItem = usersListView.SelectedItems[0];

                // Non-list items must carry a UserInfo in their Tag, because the cast is
                // unchecked.
                if (selectedItem.ImageIndex == 2)
                    await DeleteDistribListAsync(selectedItem.Text);
                else
                    await DeleteUserAsync((UserInfo)selectedItem.Tag);

            }
        }

        /// <summary>
        /// The root cannot be edited. A group is edited in its own dialog, looked up by record
        /// number, where -1 means not found. A domain is renamed in place, using the label-edit
        /// handler's non-insert path.
        /// </summary>
        private async void editDomainButton_Click(object sender, System.EventArgs e)
        {
            TreeNode selectedNode = domainsTreeView.SelectedNode;
            if (selectedNode != null)
            {
                if (selectedNode.Level == 0)
                {
                    MessageBox.Show(
                        "This node cannot be edited",
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
                else if (selectedNode.Level == 1)
                {
                    int recNo = await DomainsAndGroups.GetDomainGroupRecNoAsync(
                        serverSettings.ConnectionString,
                        selectedNode.Text);
                    if (recNo == -1)
                    {
                        MessageBox.Show(
                            "Error finding the domain group",
                            "Error",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                    else
                    {
                        EditDomainGroupForm f = new EditDomainGroupForm(recNo);
                        try
                        {
                            if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                // The dialog may rename the group, so the node takes the name the
                                // form reports.
                                selectedNode.Text = f.CurrentDomainGroup;
                            }
                        }
                        finally
                        {
                            f.Dispose();
                        }
                    }
                }
                else
                {
                    // Clearing inserting makes AfterLabelEdit treat the edit as a rename rather
                    // than a new domain.
                    inserting = false;
                    selectedNode.BeginEdit();
                }
            }
        }

        /// <summary>
        /// Deletes a group or domain after confirmation. The root and the "_Default" group are
        /// refused, and so is a group that still contains domains.
        /// </summary>
        private async void deleteDomainButton_Click(object sender, System.EventArgs e)
        {
            TreeNode selectedNode = domainsTreeView.SelectedNode;
            if (selectedNode != null)
            {
                bool proceed = true;
                if (
                    selectedNode.Level == 0 ||
                    (selectedNode.Level == 1 && selectedNode.Text == "_Default")
                    )
                {
                    MessageBox.Show(
                        "_Default group cannot be deleted",
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);

                    proceed = false;
                }

                // GetNodeCount(false) counts only direct children, which are the group's domains.
                if (proceed && selectedNode.Level == 1 && selectedNode.GetNodeCount(false) > 0)
                {
                    MessageBox.Show(
                        "Cannot delete non-empty group",
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);

                    proceed = false;
                }

                if (proceed)
                    proceed = MessageBox.Show(
                        "Are you sure you want to delete this item?",
                        "Confirm",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question)
                        == System.Windows.Forms.DialogResult.Yes;

                if (proceed)
                {
                    try
                    {
                        if (selectedNode.Level == 1)
                        {
                            await DomainsAndGroups.DeleteDomainGroupAsync(
                                serverSettings.ConnectionString,
                                serverSettings.UsersPath,
                                selectedNode.Text);
                        }
                        else
                        {
                            await DomainsAndGroups.DeleteDomainAsync(
                                serverSettings.ConnectionString,
                                selectedNode.Text);
                        }
                        // The node is removed from the tree only after the database delete
                        // succeeds; on an exception the tree stays as it is.
                        domainsTreeView.Nodes.Remove(selectedNode);
                    }
                    catch(Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a move drag of the dragged node for left-button drags only; the drop target
        /// decides what happens next.
        /// </summary>
        private void domainsTreeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                DoDragDrop(e.Item, DragDropEffects.Move);
            }
        }
    }
}
