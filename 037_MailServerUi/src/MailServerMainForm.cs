/*
 * Drives the main administration window of a mail server, and the code shown covers two jobs:
 * reporting the state of two Windows services and filling the per-protocol status table from
 * server options. UpdateServicePanelAsync reads both services through ServiceController objects,
 * writes the results to the status strip, and then picks which toolbar buttons and panels are
 * enabled. When a service is running it also awaits InitGraphProcessorAsync, and on every
 * successful pass it calls UpdateStatusTable. Calls share the servicePanelUpdating flag and the
 * waitForm field, so a timer tick cannot overlap a pass that is in progress, and only the call
 * that opened a wait form closes it. InitializeStatusTable needs serverOptions to be set before it
 * runs, because it reads every limit and enable flag from that object.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Galranex.MailServer.Settings;
using Galranex.MailServer.AbuseIPDB;

namespace MailServerUi
{
    public partial class MailServerMainForm : Form
    {
        /// <summary>
        /// Server configuration read by InitializeStatusTable for connection limits, delivery
        /// thread count and protocol enable flags; it must be assigned before that method runs or
        /// each access throws NullReferenceException.
        /// </summary>
        private SqlServerOptions serverOptions;
        private System.Windows.Forms.ImageList tabImages;
        /// <summary>
        /// Controller for the mail service; UpdateServicePanelAsync calls Refresh on it before
        /// every Status read, because ServiceController caches status between refreshes.
        /// </summary>
        private System.ServiceProcess.ServiceController mailServiceController;
        private System.Windows.Forms.ImageList listViewsImageList;
        private System.Windows.Forms.ToolStrip mainToolStrip;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.TabControl mainTabControl;
        private System.Windows.Forms.TabPage domainsAndUsersTabPage;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ContextMenuStrip domainsContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem newDomainMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editDomainMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteDomainMenuItem;
        private System.Windows.Forms.ToolStripButton startButton;
        private System.Windows.Forms.ToolStripButton stopButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.TreeView domainsTreeView;
        private System.Windows.Forms.ToolStrip domainsToolStrip;
        private System.Windows.Forms.ToolStripButton deleteDomainButton;
        private System.Windows.Forms.ToolStripButton editDomainButton;
        private System.Windows.Forms.ToolStripStatusLabel mailServiceStatusLabel;
        private System.Windows.Forms.ContextMenuStrip usersContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem newUserMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editUserMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteUserMenuItem;
        private System.Windows.Forms.TabPage mailbagsTabPage;
        private System.Windows.Forms.ContextMenuStrip mailbagsContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ListView mailbagsListView;
        private System.Windows.Forms.ToolStrip mailbagsToolStrip;
        private System.Windows.Forms.ToolStripButton newMailbagButton;
        private System.Windows.Forms.ToolStripButton EditMailbagButton;
        private System.Windows.Forms.ToolStripButton deleteMailbagButton;
        private System.Windows.Forms.TabPage outboxTabPage;
        private System.Windows.Forms.ToolStripStatusLabel outboxCountLabel;
        private System.Windows.Forms.ListView outboxListView;
        private System.Windows.Forms.ColumnHeader idColumn;
        private System.Windows.Forms.ColumnHeader recNoColumn;
        private System.Windows.Forms.ColumnHeader statusColumn;
        private System.Windows.Forms.ColumnHeader fromColumn;
        private System.Windows.Forms.ColumnHeader toColumn;
        private System.Windows.Forms.ColumnHeader sizeColumn;
        private System.Windows.Forms.ColumnHeader acceptedColumn;
        private System.Windows.Forms.ColumnHeader nextAttemptColumn;
        private System.Windows.Forms.ColumnHeader attemptsColumn;
        private System.Windows.Forms.ColumnHeader mailbagColumn;
        private System.Windows.Forms.ToolStrip outboxToolStrip;
        private System.Windows.Forms.ToolStripComboBox outboxFilterComboBox;
        private System.Windows.Forms.ToolStripButton refreshOutboxButton;
        private System.Windows.Forms.ToolStripButton historyOutboxButton;
        private System.Windows.Forms.ToolStripButton deleteOutboxButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton sendNowOutboxButton;
        private System.Windows.Forms.ContextMenuStrip outboxContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem itemInformationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem sendNowToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripLabel outboxFilterLabel;
        private System.Windows.Forms.TabPage liveLogTabPage;
        private System.Windows.Forms.RichTextBox logTextBox;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripDropDownButton optionsButton;
        private System.Windows.Forms.ToolStripDropDownButton securityButton;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem smtpPluginsMenuItem;
        private System.Windows.Forms.ToolStripDropDownButton helpButton;
        private System.Windows.Forms.ToolStripMenuItem helpIndexMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem aboutMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripButton fixButton;
        private System.Windows.Forms.ToolStripMenuItem importFromProVersionMenuItem;
        private FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.ToolStripMenuItem defaultSettingsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem defaultUserSettingsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem defaultMailbagSettingsMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripButton domainsHelpButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripButton mailbagHelpButton;
        private System.Windows.Forms.ToolStripMenuItem registerMenuItem;
        private System.Windows.Forms.ToolStripMenuItem supportMenuItem;
        private System.Windows.Forms.ToolStripButton viewOutboxItemButton;
        private System.ComponentModel.BackgroundWorker importWorker;
        private System.Windows.Forms.ToolStripButton newUserOrDistribListButton;
        private System.Windows.Forms.ToolStripButton editUserButton;
        private System.Windows.Forms.ToolStripButton deleteUserButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripButton mailboxButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripButton usersHelpButton;
        private System.Windows.Forms.ListView usersListView;
        private System.Windows.Forms.ToolStrip usersToolStrip;
        private System.Windows.Forms.ToolStripDropDownButton newUserOrDistrListButton;
        private System.Windows.Forms.ToolStripMenuItem newUserMenuButtonItem;
        private System.Windows.Forms.ToolStripMenuItem newDistrListMenuButtonItem;
        private System.ComponentModel.BackgroundWorker shrinkWorker;
        private System.Windows.Forms.ToolStripMenuItem paranoidMenuItem;
        private System.Windows.Forms.ToolStripMenuItem antiSpamMenuItem;
        private System.Windows.Forms.ToolStripMenuItem serverOptionsMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel newVersionLabel;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem rebuildUserMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem7;
        private System.Windows.Forms.ToolStripMenuItem rebuildDomainGroupMenuItem;
        private System.ComponentModel.BackgroundWorker rebuildWorker;
        private System.Windows.Forms.ToolStripMenuItem bouncedMessagesMenuItem;
        private System.ComponentModel.BackgroundWorker usageRecalcWorker;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem8;
        private System.Windows.Forms.ToolStripMenuItem importFromCSVFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripDropDownButton newDomainDropDownButton;
        private System.Windows.Forms.ToolStripMenuItem newDomainGroupMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newDomainMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem optionalModulesToolStripMenuItem;
        private ToolStripMenuItem autoWhitelistingToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem editConfirmationRequestTemplateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editHTMLTemplatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem moreModulesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem registerToolStripMenuItem;
        private System.Windows.Forms.TabPage mainTabPage;
        private System.Windows.Forms.TableLayoutPanel statusPanel;
        private System.Windows.Forms.Label smtpLabel;
        private System.Windows.Forms.Label secSMTPLabel;
        private System.Windows.Forms.Label pop3Label;
        private System.Windows.Forms.Label imapLabel;
        private System.Windows.Forms.Label smtpStatusLabel;
        private System.Windows.Forms.Label secSmtpStatusLabel;
        private System.Windows.Forms.Label pop3StatusLabel;
        private System.Windows.Forms.Label imapStatusLabel;
        private System.Windows.Forms.Label protocolLabel;
        private System.Windows.Forms.Label serviceStatusLabel;
        private System.Windows.Forms.Label activeConnectionsLabel;
        private System.Windows.Forms.Label allowedConnectionsLabel;
        private System.Windows.Forms.Label smtpAllowedConnectionsLabel;
        private System.Windows.Forms.Label secSmtpAllowedConnectionsLabel;
        private System.Windows.Forms.Label pop3AllowedConnectionsLabel;
        private System.Windows.Forms.Label imapAllowedConnectionsLabel;
        /// <summary>
        /// Public, unlike most controls on this form, so the active-connection labels can be
        /// reached from outside the class; InitializeStatusTable writes "0" to them for disabled
        /// protocols.
        /// </summary>
        public System.Windows.Forms.Label smtpActiveConnectionsLabel;
        public System.Windows.Forms.Label secSmtpActiveConnectionsLabel;
        public System.Windows.Forms.Label pop3ActiveConnectionsLabel;
        public System.Windows.Forms.Label imapActiveConnectionsLabel;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripMenuItem viewMailboxMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exporMenuItem;
        private System.Windows.Forms.ToolStripMenuItem importMenuItem;
        private System.Windows.Forms.ToolStripDropDownButton logButton;
        private System.Windows.Forms.ToolStripMenuItem viewLogMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewLogDirectoryMenuItem;
        private System.ComponentModel.BackgroundWorker dbConversionWorker;
        private System.Windows.Forms.ToolStripMenuItem digestingToolstripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem serverCertificateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem useFromPFXFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem useFromStoreToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem10;
        private System.Windows.Forms.ToolStripMenuItem checkSelectedCertificateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem clearCertificateToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton addOutboxItemsButton;
        private OpenFileDialog addOutboxItemsDialog;
        private System.Windows.Forms.ToolStripButton wipeOldMessagesButton;
        private System.ComponentModel.BackgroundWorker paaWorker;
        private System.Windows.Forms.ColumnHeader authUserColumn;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
        private System.Windows.Forms.ToolStripButton suspendResumeDeliveryButton;
        private System.Windows.Forms.ToolStripLabel deliveryIsSuspendedLabel;
        
        /// <summary>
        /// Fixed en-US culture, independent of the machine's current culture; readonly, so one
        /// instance is created per form and never replaced.
        /// </summary>
        private readonly CultureInfo cultureInfo = new CultureInfo("en-US");
        private System.Windows.Forms.ColumnHeader subjectColumn;
        private System.Windows.Forms.ColumnHeader priorityColumn;
        private System.Windows.Forms.ToolStripMenuItem setPriorityToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton sortByDeliveryOrderButton;
        private System.Windows.Forms.ToolStripMenuItem cloudDeliveryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tLSProtocolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem clientCertificatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newOptionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripDropDownButton toolsButton;
        private System.Windows.Forms.ToolStripMenuItem utilitiesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem maintenanceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem shrinkDatabaseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteOldMessagesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteOldUsersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteOldStatisticsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cleanupToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem recalculateMailboxUsageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem catchUpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportSettingsToRegistryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem20;
        private System.Windows.Forms.ToolStripMenuItem changeDbEngineMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator14;
        private System.Windows.Forms.ToolStripMenuItem backupToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem restoreToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem statisticsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem connectionStringMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem26;
        private System.Windows.Forms.ToolStripMenuItem quickSetupWizardMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem helpServerCertificateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem transferMessagesToTheDatabaseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem soundexExtensionToolStripMenuItem;
        private System.ComponentModel.BackgroundWorker soundexBackgroundWorker;
        private System.Windows.Forms.ToolStripMenuItem deleteOrphanedemlFilesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem webhooksToolStripMenuItem;
        private System.Windows.Forms.ToolStripDropDownButton archiverButton;
        private System.Windows.Forms.ToolStripMenuItem viewArchivesToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem archiverOptionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem recommendationsToolStripMenuItem;
        private System.Windows.Forms.Label deliveryLabel;
        private System.Windows.Forms.Label deliveryStatusLabel;
        /// <summary>
        /// Public like the other active-connection labels; InitializeStatusTable sets it to "0"
        /// whether delivery is enabled or not.
        /// </summary>
        public  System.Windows.Forms.Label deliveryActiveConnectionsLabel;
        private System.Windows.Forms.Label deliveryAllowedConnectionsLabel;
        private System.Windows.Forms.Label webLabel;
        private System.Windows.Forms.Label webStatusLabel;
        private System.Windows.Forms.Label webAllowedConnectionsLabel;
        public  System.Windows.Forms.Label webActiveConnectionsLabel;
        /// <summary>
        /// Controller for the web service, handled the same way as mailServiceController: refreshed
        /// and then read once per status pass.
        /// </summary>
        private System.ServiceProcess.ServiceController webServiceController;
        private System.Windows.Forms.ToolStripStatusLabel webServiceStatusLabel;
        private System.Windows.Forms.Timer statusPanelTimer;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator15;
        private System.Windows.Forms.ToolStripDropDownButton startDropDownButton;
        private System.Windows.Forms.ToolStripMenuItem startMailAndWebMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem startMailManuItem;
        private System.Windows.Forms.ToolStripMenuItem startWebMenuItem;
        private System.Windows.Forms.ToolStripDropDownButton stopDropDownButton;
        private System.Windows.Forms.ToolStripMenuItem stopMailAndWebMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem6;
        private System.Windows.Forms.ToolStripMenuItem stopMailMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stopWebServicesMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resetWarningsToolStripMenuItem;
        private System.Windows.Forms.TabPage statisticsTabPage;
        private System.Windows.Forms.TableLayoutPanel statsPanel;
        private System.Windows.Forms.Label totalSmtpLabel;
        private System.Windows.Forms.Label totalSmtpResultLabel;
        private System.Windows.Forms.Label totalSecSmtpLabel;
        private System.Windows.Forms.Label totalSecSmtpResultLabel;
        private System.Windows.Forms.Label totalPop3Label;
        private System.Windows.Forms.Label totalPop3ResultLabel;
        private System.Windows.Forms.Label totalImapLabel;
        private System.Windows.Forms.Label totalImapResultLabel;
        private System.Windows.Forms.Label totalInLabel;
        private System.Windows.Forms.Label totalInResultLabel;
        private System.Windows.Forms.Label totalOutLabel;
        private System.Windows.Forms.Label totalOutResultLabel;
        private System.Windows.Forms.Label totalBouncedLabel;
        private System.Windows.Forms.Label totalBouncedResultLabel;
        private System.Windows.Forms.Label totalLocalDeliveryLabel;
        private System.Windows.Forms.Label totalLocalDeliveryResultLabel;
        private System.Windows.Forms.Label connectionErrorsLabel;
        private System.Windows.Forms.Label connectionErrorsResultLabel;
        private System.Windows.Forms.Label syntaxErrorsLabel;
        private System.Windows.Forms.Label syntaxErrorsResultLabel;
        private System.Windows.Forms.Label invalidRecipientsLabel;
        private System.Windows.Forms.Label invalidRecipientsResultLabel;
        private System.Windows.Forms.Label authErrorsLabel;
        private System.Windows.Forms.Label authErrorsResultLabel;
        private System.Windows.Forms.Label trustedHostsLabel;
        private System.Windows.Forms.Label trustedHostsResultLabel;
        private System.Windows.Forms.Label textFiltersLabel;
        private System.Windows.Forms.Label textFiltersResultLabel;
        private System.Windows.Forms.Label abuseDBLabel;
        private System.Windows.Forms.Label abuseDBResultLabel;
        private System.Windows.Forms.Label spfLabel;
        private System.Windows.Forms.Label spfResultLabel;
        private System.Windows.Forms.Label greylistedLabel;
        private System.Windows.Forms.Label greylistedResultLabel;
        private System.Windows.Forms.Label greylistedAndReturnedLabel;
        private System.Windows.Forms.Label greylistedAndReturnedResultLabel;
        private System.Windows.Forms.Label reversePTRLabel;
        private System.Windows.Forms.Label reversePTRResultLabel;
        private System.Windows.Forms.Label dnsblLabel;
        private System.Windows.Forms.Label dnsblResultLabel;
        private System.Windows.Forms.Label addressVerificationLabel;
        private System.Windows.Forms.Label addressVerificationResultLabel;
        private System.Windows.Forms.Label autoLockoutLabel;
        private System.Windows.Forms.Label autoLockoutResultLabel;
        private System.Windows.Forms.Label geoIpLabel;
        private System.Windows.Forms.Label geoIpResultLabel;
        private System.Windows.Forms.Label antiVirusLabel;
        private System.Windows.Forms.Label antiVirusResultLabel;
        private System.Windows.Forms.Label bannedHostsLabel;
        private System.Windows.Forms.Label bannedHostsResultLabel;
        private System.Windows.Forms.Label otherErrorsLabel;
        private System.Windows.Forms.Label otherErrorsResultLabel;
        private System.Windows.Forms.Label spamAssassinLabel;
        private System.Windows.Forms.Label spamAssassinResultLabel;
        private System.Windows.Forms.Label webSessionsLabel;
        private System.Windows.Forms.Label webSessionsResultLabel;
        private System.Windows.Forms.Label statisticsLabel;
        private System.Windows.Forms.DataVisualization.Charting.Chart connectionsChart;
        private System.Windows.Forms.Label connectionsLabel;
        private System.Windows.Forms.ToolStripStatusLabel runtimeStatusLabel;
        private System.Windows.Forms.Label attFiltersLabel;
        private System.Windows.Forms.Label attFiltersResultLabel;
        private System.Windows.Forms.LinkLabel statsChartLabel;
        private System.Windows.Forms.Label abuseSubmissionsLabel;
        private System.Windows.Forms.Label abuseSubmissionsResultLabel;
        private System.Windows.Forms.LinkLabel resetLabel;
        private ToolStripSeparator toolStripMenuItem9;
        private ToolStripMenuItem advancedSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem11;
        private System.Windows.Forms.ToolStripMenuItem administerFromWebToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem testOutgoingPort25ToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem12;
        private SaveFileDialog saveBackupDlg;
        private OpenFileDialog openBackupDlg;
        private ToolStripMenuItem sharedFoldersToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem13;
        private ToolStripMenuItem deleteOldLogsToolStripMenuItem;
        private ToolStripMenuItem checkForUpdatesToolStripMenuItem;
        private ToolStripMenuItem addMissingemlFilesToolStripMenuItem;
        private ToolStripMenuItem dMARCToolStripMenuItem;
        private ToolStripMenuItem dKIMToolStripMenuItem;
        private ToolStripMenuItem generateServerOptionsxmlFileToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem14;
        private ToolStripMenuItem exportUsersToAgmsToolStripMenuItem;

        /// <summary>
        /// Starts at -1, outside the valid ListView column indexes, which begin at 0, so no column
        /// counts as the current sort column at the start.
        /// </summary>
        int currentSortCol = -1;
        Boolean descending = false;
        Boolean isTrial = false;
        Boolean isMailbagOnly = false;
        GraphProcessor graphProcessor = null;
        /// <summary>
        /// Shared between UpdateServicePanelAsync calls: a call that finds it null creates and
        /// shows the form, and a later call that finds it open only changes its message.
        /// </summary>
        SimpleWaitForm waitForm = null;
        WaitForm dbcWaitForm = null;
        AbuseIPDBSettings abSettings;

        Boolean isPAVersion = false;
        /// <summary>
        /// Re-entrancy guard for UpdateServicePanelAsync: a call that finds it true returns at
        /// once, and the finally block clears it so an exception cannot leave it stuck.
        /// </summary>
        Boolean servicePanelUpdating = false;
        Boolean closing = false;
        Boolean allowGraphDrawing = true;
        Boolean allowStatsDrawing = false;
        Boolean statsDrawingFirstTime = true;
        Boolean outboxActive = false;
        DateTime newVersionDate = DateTime.MinValue;
        Thread logListenerThread = null;
        LogListener logListener = null;
        PipeLogListener pipeLogListener = null;

        Boolean inserting = false;
        /// <summary>
        /// Default text for a newly created domain group.
        /// </summary>
        readonly String newDomainGroup = "New Domain Group";
        /// <summary>
        /// Default name for a newly created domain.
        /// </summary>
        readonly String newDomain = "newdomain.com";
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Appends a forward slash to the executable's directory so a file name can be concatenated
        /// directly, e.g. "C:\Server\bin" becomes "C:\Server\bin/"; Windows path APIs accept "/" as
        /// a separator.
        /// </summary>
        private String GetExePath()
        {
            return Path.GetDirectoryName(Application.ExecutablePath) + "/";
        }

        public MailServerMainForm()
        {
            // Designer-generated setup that creates and wires the controls; every control field
            // above stays null until this call returns.
            InitializeComponent();
        }

        /// <summary>
        /// fromTimer false marks a user-driven call: the status strip shows "updating..." first
        /// and, if message is not empty, a wait form shows it. fromTimer true skips all of that and
        /// goes straight to the guarded status check. Exceptions are caught inside and shown on the
        /// mail status label, so the returned Task does not fault for errors raised in this body.
        /// </summary>
        async Task UpdateServicePanelAsync(Boolean fromTimer, String message = "")
        {
            // When another pass is already running the call does nothing and returns, so
            // overlapping timer ticks or clicks are dropped rather than queued.
            if (!servicePanelUpdating)
            {
                // Records whether this call opened the wait form; only then does it close it, so a
                // form opened by another call stays up until its owner finishes.
                var waitFormCreatedHere = false;
                try
                {
                    if (!fromTimer)
                    {
                        mailServiceStatusLabel.Text = "Mail Services: updating...";
                        webServiceStatusLabel.Text = "Web Service: updating...";

                        if (message != "")
                        {
                            if (waitForm == null)
                            {
                                // A new wait form is created only when none is open; otherwise the
                                // open one is reused and its message replaced.
                                waitForm = new SimpleWaitForm(this) { Message = message };
                                waitForm.Show();
                                waitFormCreatedHere = true;
                            }
                            else
                            {
                                waitForm.Message = message;
                            }
                            // The half-second await returns control to the message loop, so the
                            // wait form and the "updating..." labels can paint before the slower
                            // status checks begin.
                            await Task.Delay(500);
                        }
                    }

                    // The guard is raised only here, after the wait-form preparation, and the
                    // try/finally that follows is what lowers it again.
                    servicePanelUpdating = true;

                    try
                    {
                        // Fresh status holder for each pass; its MailError and WebError strings
                        // are later compared with the empty string to choose between error text
                        // and normal text.
                        ServiceStatus serviceStatus = new ServiceStatus();

                        // Every pass, from the timer or not, waits two seconds before querying, so
                        // the status read happens at least that long after any start or stop
                        // request issued just before the call.
                        await Task.Delay(2000);

                        // Refresh discards the cached status; without it, Status would return the
                        // value from the previous read even after the service changed state. This
                        // call sits outside the inner try, so an exception here goes to the outer
                        // catch.
                        mailServiceController.Refresh();
                        // Both flags are reset to false so that only a successful read that
                        // returns Running marks a service as running; a failed read leaves it
                        // false.
                        serviceStatus.MailRunning = false;
                        serviceStatus.WebRunning = false;

                        try
                        {
                            // Reading Status can throw, for example InvalidOperationException when
                            // the service is not installed; the inner catch keeps the message
                            // instead of aborting, so the web service is still checked.
                            serviceStatus.MailStatus = mailServiceController.Status;

                            if (mailServiceController.Status == ServiceControllerStatus.Running)
                            {
                                serviceStatus.MailRunning = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            serviceStatus.MailError = ex.Message;
                        }

                        // Same refresh-then-read sequence for the web service; as with the mail
                        // refresh, an exception from Refresh itself reaches the outer catch and
                        // not the inner one.
                        webServiceController.Refresh();
                        try
                        {
                            serviceStatus.WebStatus = webServiceController.Status;

                            if (webServiceController.Status == ServiceControllerStatus.Running)
                            {
                                serviceStatus.WebRunning = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            serviceStatus.WebError = ex.Message;
                        }

                        // A captured error turns the label red; otherwise the enum name is
                        // lowercased, so Running gives "Mail Services: running." and StopPending
                        // gives "Mail Services: stoppending.", with the default text color
                        // restored.
                        if (serviceStatus.MailError != "")
                        {
                            mailServiceStatusLabel.Text = "Mail Services: ERROR " + serviceStatus.MailError + ".";
                            mailServiceStatusLabel.ForeColor = Color.Red;
                        }
                        else
                        {
                            mailServiceStatusLabel.Text = "Mail Services: " + serviceStatus.MailStatus.ToString().ToLower() + ".";
                            mailServiceStatusLabel.ForeColor = SystemColors.ControlText;
                        }

                        // Mirrors the mail label logic for the web service label, resetting the
                        // color so a red error from an earlier pass does not linger.
                        if (serviceStatus.WebError != "")
                        {
                            webServiceStatusLabel.Text = "Web Service: ERROR " + serviceStatus.WebError + ".";
                            webServiceStatusLabel.ForeColor = Color.Red;
                        }
                        else
                        {
                            webServiceStatusLabel.Text = "Web Service: " + serviceStatus.WebStatus.ToString().ToLower() + ".";
                            webServiceStatusLabel.ForeColor = SystemColors.ControlText;
                        }

                        // Three cases, checked in order. Neither service running and at least one
                        // read failing disables both panels and both buttons. Either service
                        // running enables only Stop. Both stopped with no errors enables only
                        // Start. Example: a mail read error while the web service runs takes the
                        // second branch, because WebRunning is true.
                        if (!serviceStatus.MailRunning && !serviceStatus.WebRunning && (serviceStatus.MailError != "" || serviceStatus.WebError != ""))
                        {
                            statusPanel.Enabled = false;
                            statsPanel.Enabled = false;
                            startButton.Enabled = false;
                            stopButton.Enabled = false;
                        }
                        else if (serviceStatus.MailRunning || serviceStatus.WebRunning)
                        {
                            startButton.Enabled = false;
                            stopButton.Enabled = true;

                            // Awaited while the guard is still raised, so timer ticks that arrive
                            // during graph initialization are dropped instead of starting a second
                            // pass.
                            await InitGraphProcessorAsync();
                        }
                        else
                        {
                            startButton.Enabled = true;
                            stopButton.Enabled = false;
                        }

                        // Closes the wait form only if this call created it; Dispose releases its
                        // window, and resetting the field to null lets the next user-driven call
                        // create a new one.
                        if (waitFormCreatedHere)
                        {
                            if (waitForm != null)
                            {
                                waitForm.Close();
                                waitForm.Dispose();
                                waitForm = null;
                            }
                        }

                        // Runs at the end of every pass that reaches this point, whichever enable
                        // branch was taken above.
                        UpdateStatusTable();
                    }
                    finally
                    {
                        // Lowers the guard even when a status read or the graph initialization
                        // throws, so later timer ticks can still update the panel.
                        servicePanelUpdating = false;
                    }
                }
                catch (Exception ex)
                {
                    // Catches anything thrown anywhere in the method, including wait-form creation
                    // and the refresh calls, and shows it in red on the mail label while blanking
                    // the web label.
                    mailServiceStatusLabel.Text = "Error: " + ex.Message;
                    mailServiceStatusLabel.ForeColor = Color.Red;
                    webServiceStatusLabel.Text = "";
                }
            }
        }

        /// <summary>
        /// Fills the static parts of the status table from serverOptions. A limit of zero is shown
        /// as "Unlimited" and any other value as its number, e.g. SmtpLimit 0 gives "Unlimited" and
        /// SmtpLimit 25 gives "25". Labels of enabled protocols are left untouched here.
        /// </summary>
        void InitializeStatusTable()
        {
            if (serverOptions.SmtpLimit == 0) smtpAllowedConnectionsLabel.Text = "Unlimited"; else smtpAllowedConnectionsLabel.Text= serverOptions.SmtpLimit.ToString();
            if (serverOptions.SecSmtpLimit == 0) secSmtpAllowedConnectionsLabel.Text = "Unlimited"; else secSmtpAllowedConnectionsLabel.Text= serverOptions.SecSmtpLimit.ToString();
            if (serverOptions.PopLimit == 0) pop3AllowedConnectionsLabel.Text = "Unlimited"; else pop3AllowedConnectionsLabel.Text= serverOptions.PopLimit.ToString();
            if (serverOptions.ImapLimit == 0) imapAllowedConnectionsLabel.Text = "Unlimited"; else imapAllowedConnectionsLabel.Text= serverOptions.ImapLimit.ToString();

            if (serverOptions.PopLimit == 0) pop3AllowedConnectionsLabel.Text = "Unlimited"; else pop3AllowedConnectionsLabel.Text= serverOptions.PopLimit.ToString();
            // Delivery threads have no zero-means-unlimited mapping: MaxDeliveryThreads is shown
            // as is, so 0 appears as "0".
            deliveryAllowedConnectionsLabel.Text = serverOptions.MaxDeliveryThreads.ToString();

            // A disabled protocol gets "Disabled" and a zero active count; an enabled protocol
            // keeps whatever its labels already hold.
            if (!serverOptions.EnableSmtp)
            {
                smtpStatusLabel.Text = "Disabled";
                smtpActiveConnectionsLabel.Text = "0";
            }

            if (!serverOptions.EnableSecondarySmtp)
            {
                secSmtpStatusLabel.Text = "Disabled";
                secSmtpActiveConnectionsLabel.Text = "0";
            }

            if (!serverOptions.EnablePop)
            {
                pop3StatusLabel.Text = "Disabled";
                pop3ActiveConnectionsLabel.Text = "0";
            }

            if (!serverOptions.EnableImap)
            {
                imapStatusLabel.Text = "Disabled";
                imapActiveConnectionsLabel.Text = "0";
            }

            // The web row counts as disabled only when both plain and secure web are off; if
            // either one is enabled, the row is left as is.
            if (!serverOptions.EnableWeb && !serverOptions.EnableSecureWeb)
            {
                webStatusLabel.Text = "Disabled";
                webActiveConnectionsLabel.Text = "0";
            }

            // The delivery active count is set to "0" in both branches, but the status text
            // changes to "Disabled" only when delivery is turned off.
            if (!serverOptions.EnableDelivery)
            {
                deliveryStatusLabel.Text = "Disabled";
                deliveryActiveConnectionsLabel.Text = "0";
            }
            else
            {
                deliveryActiveConnectionsLabel.Text = "0";
            }
        }
    }
}
