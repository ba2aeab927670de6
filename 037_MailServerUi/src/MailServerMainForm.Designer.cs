namespace MailServerUi
{
    partial class MailServerMainForm
    {
        /// <summary>Creates, lays out and wires the controls of the main window (designer part).</summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            // The services are named in the ServiceControllers' constructor (Mono's ServiceName setter throws NotImplementedException).
            this.tabImages = new System.Windows.Forms.ImageList(this.components);
            this.mailServiceController = new System.ServiceProcess.ServiceController("GalraNexMailServerNet");
            this.listViewsImageList = new System.Windows.Forms.ImageList(this.components);
            this.mainToolStrip = new System.Windows.Forms.ToolStrip();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.mainTabControl = new System.Windows.Forms.TabControl();
            this.domainsAndUsersTabPage = new System.Windows.Forms.TabPage();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.domainsContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.newDomainMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editDomainMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteDomainMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startButton = new System.Windows.Forms.ToolStripButton();
            this.stopButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.domainsTreeView = new System.Windows.Forms.TreeView();
            this.domainsToolStrip = new System.Windows.Forms.ToolStrip();
            this.deleteDomainButton = new System.Windows.Forms.ToolStripButton();
            this.editDomainButton = new System.Windows.Forms.ToolStripButton();
            this.mailServiceStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.usersContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.newUserMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editUserMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteUserMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mailbagsTabPage = new System.Windows.Forms.TabPage();
            this.mailbagsContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mailbagsListView = new System.Windows.Forms.ListView();
            this.mailbagsToolStrip = new System.Windows.Forms.ToolStrip();
            this.newMailbagButton = new System.Windows.Forms.ToolStripButton();
            this.EditMailbagButton = new System.Windows.Forms.ToolStripButton();
            this.deleteMailbagButton = new System.Windows.Forms.ToolStripButton();
            this.outboxTabPage = new System.Windows.Forms.TabPage();
            this.outboxCountLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.outboxListView = new System.Windows.Forms.ListView();
            this.idColumn = new System.Windows.Forms.ColumnHeader();
            this.recNoColumn = new System.Windows.Forms.ColumnHeader();
            this.statusColumn = new System.Windows.Forms.ColumnHeader();
            this.fromColumn = new System.Windows.Forms.ColumnHeader();
            this.toColumn = new System.Windows.Forms.ColumnHeader();
            this.sizeColumn = new System.Windows.Forms.ColumnHeader();
            this.acceptedColumn = new System.Windows.Forms.ColumnHeader();
            this.nextAttemptColumn = new System.Windows.Forms.ColumnHeader();
            this.attemptsColumn = new System.Windows.Forms.ColumnHeader();
            this.mailbagColumn = new System.Windows.Forms.ColumnHeader();
            this.outboxToolStrip = new System.Windows.Forms.ToolStrip();
            this.outboxFilterComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.refreshOutboxButton = new System.Windows.Forms.ToolStripButton();
            this.historyOutboxButton = new System.Windows.Forms.ToolStripButton();
            this.deleteOutboxButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.sendNowOutboxButton = new System.Windows.Forms.ToolStripButton();
            this.outboxContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.itemInformationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.sendNowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.outboxFilterLabel = new System.Windows.Forms.ToolStripLabel();
            this.liveLogTabPage = new System.Windows.Forms.TabPage();
            this.logTextBox = new System.Windows.Forms.RichTextBox();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.optionsButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.securityButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.smtpPluginsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.helpIndexMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.aboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.fixButton = new System.Windows.Forms.ToolStripButton();
            this.importFromProVersionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.defaultSettingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.defaultUserSettingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.defaultMailbagSettingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.domainsHelpButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.mailbagHelpButton = new System.Windows.Forms.ToolStripButton();
            this.registerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.supportMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewOutboxItemButton = new System.Windows.Forms.ToolStripButton();
            this.importWorker = new System.ComponentModel.BackgroundWorker();
            this.newUserOrDistribListButton = new System.Windows.Forms.ToolStripButton();
            this.editUserButton = new System.Windows.Forms.ToolStripButton();
            this.deleteUserButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.mailboxButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.usersHelpButton = new System.Windows.Forms.ToolStripButton();
            this.usersListView = new System.Windows.Forms.ListView();
            this.usersToolStrip = new System.Windows.Forms.ToolStrip();
            this.newUserOrDistrListButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.newUserMenuButtonItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newDistrListMenuButtonItem = new System.Windows.Forms.ToolStripMenuItem();
            this.shrinkWorker = new System.ComponentModel.BackgroundWorker();
            this.paranoidMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.antiSpamMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serverOptionsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newVersionLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.rebuildUserMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
            this.rebuildDomainGroupMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rebuildWorker = new System.ComponentModel.BackgroundWorker();
            this.bouncedMessagesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.usageRecalcWorker = new System.ComponentModel.BackgroundWorker();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripSeparator();
            this.importFromCSVFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newDomainDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.newDomainGroupMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newDomainMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.optionalModulesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoWhitelistingToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.editConfirmationRequestTemplateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editHTMLTemplatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moreModulesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.registerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mainTabPage = new System.Windows.Forms.TabPage();
            this.statusPanel = new System.Windows.Forms.TableLayoutPanel();
            this.smtpLabel = new System.Windows.Forms.Label();
            this.secSMTPLabel = new System.Windows.Forms.Label();
            this.pop3Label = new System.Windows.Forms.Label();
            this.imapLabel = new System.Windows.Forms.Label();
            this.smtpStatusLabel = new System.Windows.Forms.Label();
            this.secSmtpStatusLabel = new System.Windows.Forms.Label();
            this.pop3StatusLabel = new System.Windows.Forms.Label();
            this.imapStatusLabel = new System.Windows.Forms.Label();
            this.protocolLabel = new System.Windows.Forms.Label();
            this.serviceStatusLabel = new System.Windows.Forms.Label();
            this.activeConnectionsLabel = new System.Windows.Forms.Label();
            this.allowedConnectionsLabel = new System.Windows.Forms.Label();
            this.smtpAllowedConnectionsLabel = new System.Windows.Forms.Label();
            this.secSmtpAllowedConnectionsLabel = new System.Windows.Forms.Label();
            this.pop3AllowedConnectionsLabel = new System.Windows.Forms.Label();
            this.imapAllowedConnectionsLabel = new System.Windows.Forms.Label();
            this.smtpActiveConnectionsLabel = new System.Windows.Forms.Label();
            this.secSmtpActiveConnectionsLabel = new System.Windows.Forms.Label();
            this.pop3ActiveConnectionsLabel = new System.Windows.Forms.Label();
            this.imapActiveConnectionsLabel = new System.Windows.Forms.Label();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.viewMailboxMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exporMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.logButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.viewLogMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewLogDirectoryMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dbConversionWorker = new System.ComponentModel.BackgroundWorker();
            this.digestingToolstripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serverCertificateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.useFromPFXFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.useFromStoreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripSeparator();
            this.checkSelectedCertificateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearCertificateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addOutboxItemsButton = new System.Windows.Forms.ToolStripButton();
            this.addOutboxItemsDialog = new System.Windows.Forms.OpenFileDialog();
            this.wipeOldMessagesButton = new System.Windows.Forms.ToolStripButton();
            this.paaWorker = new System.ComponentModel.BackgroundWorker();
            this.authUserColumn = new System.Windows.Forms.ColumnHeader();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.suspendResumeDeliveryButton = new System.Windows.Forms.ToolStripButton();
            this.deliveryIsSuspendedLabel = new System.Windows.Forms.ToolStripLabel();
            this.subjectColumn = new System.Windows.Forms.ColumnHeader();
            this.priorityColumn = new System.Windows.Forms.ColumnHeader();
            this.setPriorityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortByDeliveryOrderButton = new System.Windows.Forms.ToolStripButton();
            this.cloudDeliveryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tLSProtocolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clientCertificatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newOptionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.utilitiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.maintenanceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.shrinkDatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteOldMessagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteOldUsersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteOldStatisticsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cleanupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recalculateMailboxUsageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.catchUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportSettingsToRegistryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem20 = new System.Windows.Forms.ToolStripMenuItem();
            this.changeDbEngineMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
            this.backupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restoreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statisticsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectionStringMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem26 = new System.Windows.Forms.ToolStripSeparator();
            this.quickSetupWizardMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.helpServerCertificateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.transferMessagesToTheDatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.soundexExtensionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.soundexBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.deleteOrphanedemlFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.webhooksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.archiverButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.viewArchivesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.archiverOptionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recommendationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deliveryLabel = new System.Windows.Forms.Label();
            this.deliveryStatusLabel = new System.Windows.Forms.Label();
            this.deliveryActiveConnectionsLabel = new System.Windows.Forms.Label();
            this.deliveryAllowedConnectionsLabel = new System.Windows.Forms.Label();
            this.webLabel = new System.Windows.Forms.Label();
            this.webStatusLabel = new System.Windows.Forms.Label();
            this.webAllowedConnectionsLabel = new System.Windows.Forms.Label();
            this.webActiveConnectionsLabel = new System.Windows.Forms.Label();
            this.webServiceController = new System.ServiceProcess.ServiceController("GalraNexMailServerWeb");
            this.webServiceStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusPanelTimer = new System.Windows.Forms.Timer(this.components);
            this.toolStripSeparator15 = new System.Windows.Forms.ToolStripSeparator();
            this.startDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.startMailAndWebMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.startMailManuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startWebMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.stopMailAndWebMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
            this.stopMailMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopWebServicesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetWarningsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statisticsTabPage = new System.Windows.Forms.TabPage();
            this.statsPanel = new System.Windows.Forms.TableLayoutPanel();
            this.totalSmtpLabel = new System.Windows.Forms.Label();
            this.totalSmtpResultLabel = new System.Windows.Forms.Label();
            this.totalSecSmtpLabel = new System.Windows.Forms.Label();
            this.totalSecSmtpResultLabel = new System.Windows.Forms.Label();
            this.totalPop3Label = new System.Windows.Forms.Label();
            this.totalPop3ResultLabel = new System.Windows.Forms.Label();
            this.totalImapLabel = new System.Windows.Forms.Label();
            this.totalImapResultLabel = new System.Windows.Forms.Label();
            this.totalInLabel = new System.Windows.Forms.Label();
            this.totalInResultLabel = new System.Windows.Forms.Label();
            this.totalOutLabel = new System.Windows.Forms.Label();
            this.totalOutResultLabel = new System.Windows.Forms.Label();
            this.totalBouncedLabel = new System.Windows.Forms.Label();
            this.totalBouncedResultLabel = new System.Windows.Forms.Label();
            this.totalLocalDeliveryLabel = new System.Windows.Forms.Label();
            this.totalLocalDeliveryResultLabel = new System.Windows.Forms.Label();
            this.connectionErrorsLabel = new System.Windows.Forms.Label();
            this.connectionErrorsResultLabel = new System.Windows.Forms.Label();
            this.syntaxErrorsLabel = new System.Windows.Forms.Label();
            this.syntaxErrorsResultLabel = new System.Windows.Forms.Label();
            this.invalidRecipientsLabel = new System.Windows.Forms.Label();
            this.invalidRecipientsResultLabel = new System.Windows.Forms.Label();
            this.authErrorsLabel = new System.Windows.Forms.Label();
            this.authErrorsResultLabel = new System.Windows.Forms.Label();
            this.trustedHostsLabel = new System.Windows.Forms.Label();
            this.trustedHostsResultLabel = new System.Windows.Forms.Label();
            this.textFiltersLabel = new System.Windows.Forms.Label();
            this.textFiltersResultLabel = new System.Windows.Forms.Label();
            this.abuseDBLabel = new System.Windows.Forms.Label();
            this.abuseDBResultLabel = new System.Windows.Forms.Label();
            this.spfLabel = new System.Windows.Forms.Label();
            this.spfResultLabel = new System.Windows.Forms.Label();
            this.greylistedLabel = new System.Windows.Forms.Label();
            this.greylistedResultLabel = new System.Windows.Forms.Label();
            this.greylistedAndReturnedLabel = new System.Windows.Forms.Label();
            this.greylistedAndReturnedResultLabel = new System.Windows.Forms.Label();
            this.reversePTRLabel = new System.Windows.Forms.Label();
            this.reversePTRResultLabel = new System.Windows.Forms.Label();
            this.dnsblLabel = new System.Windows.Forms.Label();
            this.dnsblResultLabel = new System.Windows.Forms.Label();
            this.addressVerificationLabel = new System.Windows.Forms.Label();
            this.addressVerificationResultLabel = new System.Windows.Forms.Label();
            this.autoLockoutLabel = new System.Windows.Forms.Label();
            this.autoLockoutResultLabel = new System.Windows.Forms.Label();
            this.geoIpLabel = new System.Windows.Forms.Label();
            this.geoIpResultLabel = new System.Windows.Forms.Label();
            this.antiVirusLabel = new System.Windows.Forms.Label();
            this.antiVirusResultLabel = new System.Windows.Forms.Label();
            this.bannedHostsLabel = new System.Windows.Forms.Label();
            this.bannedHostsResultLabel = new System.Windows.Forms.Label();
            this.otherErrorsLabel = new System.Windows.Forms.Label();
            this.otherErrorsResultLabel = new System.Windows.Forms.Label();
            this.spamAssassinLabel = new System.Windows.Forms.Label();
            this.spamAssassinResultLabel = new System.Windows.Forms.Label();
            this.webSessionsLabel = new System.Windows.Forms.Label();
            this.webSessionsResultLabel = new System.Windows.Forms.Label();
            this.statisticsLabel = new System.Windows.Forms.Label();
            this.connectionsChart = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.connectionsLabel = new System.Windows.Forms.Label();
            this.runtimeStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.attFiltersLabel = new System.Windows.Forms.Label();
            this.attFiltersResultLabel = new System.Windows.Forms.Label();
            this.statsChartLabel = new System.Windows.Forms.LinkLabel();
            this.abuseSubmissionsLabel = new System.Windows.Forms.Label();
            this.abuseSubmissionsResultLabel = new System.Windows.Forms.Label();
            this.resetLabel = new System.Windows.Forms.LinkLabel();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripSeparator();
            this.advancedSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripSeparator();
            this.administerFromWebToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.testOutgoingPort25ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem12 = new System.Windows.Forms.ToolStripSeparator();
            this.saveBackupDlg = new System.Windows.Forms.SaveFileDialog();
            this.openBackupDlg = new System.Windows.Forms.OpenFileDialog();
            this.sharedFoldersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem13 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteOldLogsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addMissingemlFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dMARCToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dKIMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.generateServerOptionsxmlFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem14 = new System.Windows.Forms.ToolStripSeparator();
            this.exportUsersToAgmsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.mainToolStrip.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.mainTabControl.SuspendLayout();
            this.mainTabPage.SuspendLayout();
            this.statusPanel.SuspendLayout();
            this.statisticsTabPage.SuspendLayout();
            this.statsPanel.SuspendLayout();
            this.domainsAndUsersTabPage.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.domainsToolStrip.SuspendLayout();
            this.usersToolStrip.SuspendLayout();
            this.mailbagsTabPage.SuspendLayout();
            this.mailbagsToolStrip.SuspendLayout();
            this.outboxTabPage.SuspendLayout();
            this.outboxToolStrip.SuspendLayout();
            this.liveLogTabPage.SuspendLayout();
            this.domainsContextMenuStrip.SuspendLayout();
            this.usersContextMenuStrip.SuspendLayout();
            this.mailbagsContextMenuStrip.SuspendLayout();
            this.outboxContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // startButton
            this.startButton.Name = "startButton";
            this.startButton.Text = "Start";
            this.startButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // stopButton
            this.stopButton.Name = "stopButton";
            this.stopButton.Text = "Stop";
            this.stopButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // toolStripSeparator1
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // startDropDownButton
            this.startDropDownButton.Name = "startDropDownButton";
            this.startDropDownButton.Text = "Start...";
            this.startDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.startDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.startMailAndWebMenuItem, this.toolStripSeparator2, this.startMailManuItem, this.startWebMenuItem });
            // stopDropDownButton
            this.stopDropDownButton.Name = "stopDropDownButton";
            this.stopDropDownButton.Text = "Stop...";
            this.stopDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.stopDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.stopMailAndWebMenuItem, this.toolStripMenuItem6, this.stopMailMenuItem, this.stopWebServicesMenuItem });
            // toolStripSeparator15
            this.toolStripSeparator15.Name = "toolStripSeparator15";
            // optionsButton
            this.optionsButton.Name = "optionsButton";
            this.optionsButton.Text = "Settings";
            this.optionsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.optionsButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.serverOptionsMenuItem, this.newOptionsToolStripMenuItem, this.defaultSettingsMenuItem, this.bouncedMessagesMenuItem, this.toolStripMenuItem3, this.smtpPluginsMenuItem, this.webhooksToolStripMenuItem, this.cloudDeliveryToolStripMenuItem, this.digestingToolstripMenuItem, this.soundexExtensionToolStripMenuItem, this.toolStripMenuItem26, this.quickSetupWizardMenuItem, this.toolStripMenuItem9, this.advancedSettingsToolStripMenuItem, this.connectionStringMenuItem, this.changeDbEngineMenuItem, this.toolStripMenuItem11, this.administerFromWebToolStripMenuItem, this.resetWarningsToolStripMenuItem });
            // securityButton
            this.securityButton.Name = "securityButton";
            this.securityButton.Text = "Security";
            this.securityButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.securityButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.antiSpamMenuItem, this.paranoidMenuItem, this.toolStripSeparator12, this.serverCertificateToolStripMenuItem, this.tLSProtocolsToolStripMenuItem, this.clientCertificatesToolStripMenuItem, this.dKIMToolStripMenuItem, this.dMARCToolStripMenuItem, this.toolStripMenuItem8, this.optionalModulesToolStripMenuItem });
            // toolsButton
            this.toolsButton.Name = "toolsButton";
            this.toolsButton.Text = "Tools";
            this.toolsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolsButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.statisticsMenuItem, this.recommendationsToolStripMenuItem, this.testOutgoingPort25ToolStripMenuItem, this.sharedFoldersToolStripMenuItem, this.toolStripSeparator14, this.utilitiesToolStripMenuItem, this.maintenanceToolStripMenuItem, this.toolStripMenuItem12, this.backupToolStripMenuItem, this.restoreToolStripMenuItem });
            // logButton
            this.logButton.Name = "logButton";
            this.logButton.Text = "Log";
            this.logButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.logButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.viewLogMenuItem, this.viewLogDirectoryMenuItem });
            // archiverButton
            this.archiverButton.Name = "archiverButton";
            this.archiverButton.Text = "Archiver";
            this.archiverButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.archiverButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.viewArchivesToolStripMenuItem, this.toolStripMenuItem5, this.archiverOptionsToolStripMenuItem });
            // toolStripSeparator5
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            // helpButton
            this.helpButton.Name = "helpButton";
            this.helpButton.Text = "Help";
            this.helpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.helpButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.helpIndexMenuItem, this.toolStripSeparator6, this.registerMenuItem, this.supportMenuItem, this.checkForUpdatesToolStripMenuItem, this.toolStripSeparator8, this.aboutMenuItem });
            // startMailAndWebMenuItem
            this.startMailAndWebMenuItem.Name = "startMailAndWebMenuItem";
            this.startMailAndWebMenuItem.Text = "Start Mail and Web Services";
            // toolStripSeparator2
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // startMailManuItem
            this.startMailManuItem.Name = "startMailManuItem";
            this.startMailManuItem.Text = "Start Mail Services";
            // startWebMenuItem
            this.startWebMenuItem.Name = "startWebMenuItem";
            this.startWebMenuItem.Text = "Start Web Service";
            // stopMailAndWebMenuItem
            this.stopMailAndWebMenuItem.Name = "stopMailAndWebMenuItem";
            this.stopMailAndWebMenuItem.Text = "Stop Mail and Web Services";
            // toolStripMenuItem6
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            // stopMailMenuItem
            this.stopMailMenuItem.Name = "stopMailMenuItem";
            this.stopMailMenuItem.Text = "Stop Mail Services";
            // stopWebServicesMenuItem
            this.stopWebServicesMenuItem.Name = "stopWebServicesMenuItem";
            this.stopWebServicesMenuItem.Text = "Stop Web Service";
            // serverOptionsMenuItem
            this.serverOptionsMenuItem.Name = "serverOptionsMenuItem";
            this.serverOptionsMenuItem.Text = "Options...";
            // newOptionsToolStripMenuItem
            this.newOptionsToolStripMenuItem.Name = "newOptionsToolStripMenuItem";
            this.newOptionsToolStripMenuItem.Text = "New Options...";
            // defaultSettingsMenuItem
            this.defaultSettingsMenuItem.Name = "defaultSettingsMenuItem";
            this.defaultSettingsMenuItem.Text = "Default Settings";
            this.defaultSettingsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.defaultUserSettingsMenuItem, this.defaultMailbagSettingsMenuItem });
            // bouncedMessagesMenuItem
            this.bouncedMessagesMenuItem.Name = "bouncedMessagesMenuItem";
            this.bouncedMessagesMenuItem.Text = "Bounced Messages...";
            // toolStripMenuItem3
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            // smtpPluginsMenuItem
            this.smtpPluginsMenuItem.Name = "smtpPluginsMenuItem";
            this.smtpPluginsMenuItem.Text = "SMTP Plugins...";
            // webhooksToolStripMenuItem
            this.webhooksToolStripMenuItem.Name = "webhooksToolStripMenuItem";
            this.webhooksToolStripMenuItem.Text = "Webhooks...";
            // cloudDeliveryToolStripMenuItem
            this.cloudDeliveryToolStripMenuItem.Name = "cloudDeliveryToolStripMenuItem";
            this.cloudDeliveryToolStripMenuItem.Text = "Cloud Delivery...";
            // digestingToolstripMenuItem
            this.digestingToolstripMenuItem.Name = "digestingToolstripMenuItem";
            this.digestingToolstripMenuItem.Text = "Digesting...";
            // soundexExtensionToolStripMenuItem
            this.soundexExtensionToolStripMenuItem.Name = "soundexExtensionToolStripMenuItem";
            this.soundexExtensionToolStripMenuItem.Text = "Soundex Extension...";
            // toolStripMenuItem26
            this.toolStripMenuItem26.Name = "toolStripMenuItem26";
            // quickSetupWizardMenuItem
            this.quickSetupWizardMenuItem.Name = "quickSetupWizardMenuItem";
            this.quickSetupWizardMenuItem.Text = "Quick Setup Wizard...";
            // toolStripMenuItem9
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            // advancedSettingsToolStripMenuItem
            this.advancedSettingsToolStripMenuItem.Name = "advancedSettingsToolStripMenuItem";
            this.advancedSettingsToolStripMenuItem.Text = "Advanced Settings...";
            // connectionStringMenuItem
            this.connectionStringMenuItem.Name = "connectionStringMenuItem";
            this.connectionStringMenuItem.Text = "Connection String...";
            // changeDbEngineMenuItem
            this.changeDbEngineMenuItem.Name = "changeDbEngineMenuItem";
            this.changeDbEngineMenuItem.Text = "Change Database Engine...";
            // toolStripMenuItem11
            this.toolStripMenuItem11.Name = "toolStripMenuItem11";
            // administerFromWebToolStripMenuItem
            this.administerFromWebToolStripMenuItem.Name = "administerFromWebToolStripMenuItem";
            this.administerFromWebToolStripMenuItem.Text = "Administer from Web...";
            // resetWarningsToolStripMenuItem
            this.resetWarningsToolStripMenuItem.Name = "resetWarningsToolStripMenuItem";
            this.resetWarningsToolStripMenuItem.Text = "Reset Warnings";
            // defaultUserSettingsMenuItem
            this.defaultUserSettingsMenuItem.Name = "defaultUserSettingsMenuItem";
            this.defaultUserSettingsMenuItem.Text = "Default User Settings...";
            // defaultMailbagSettingsMenuItem
            this.defaultMailbagSettingsMenuItem.Name = "defaultMailbagSettingsMenuItem";
            this.defaultMailbagSettingsMenuItem.Text = "Default Mailbag Settings...";
            // antiSpamMenuItem
            this.antiSpamMenuItem.Name = "antiSpamMenuItem";
            this.antiSpamMenuItem.Text = "Anti-Spam...";
            // paranoidMenuItem
            this.paranoidMenuItem.Name = "paranoidMenuItem";
            this.paranoidMenuItem.Text = "Paranoid Accounts...";
            // toolStripSeparator12
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            // serverCertificateToolStripMenuItem
            this.serverCertificateToolStripMenuItem.Name = "serverCertificateToolStripMenuItem";
            this.serverCertificateToolStripMenuItem.Text = "Server Certificate";
            this.serverCertificateToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.useFromPFXFileToolStripMenuItem, this.useFromStoreToolStripMenuItem, this.toolStripMenuItem10, this.checkSelectedCertificateToolStripMenuItem, this.clearCertificateToolStripMenuItem, this.toolStripMenuItem4, this.helpServerCertificateToolStripMenuItem });
            // tLSProtocolsToolStripMenuItem
            this.tLSProtocolsToolStripMenuItem.Name = "tLSProtocolsToolStripMenuItem";
            this.tLSProtocolsToolStripMenuItem.Text = "TLS Protocols...";
            // clientCertificatesToolStripMenuItem
            this.clientCertificatesToolStripMenuItem.Name = "clientCertificatesToolStripMenuItem";
            this.clientCertificatesToolStripMenuItem.Text = "Client Certificates...";
            // dKIMToolStripMenuItem
            this.dKIMToolStripMenuItem.Name = "dKIMToolStripMenuItem";
            this.dKIMToolStripMenuItem.Text = "DKIM...";
            // dMARCToolStripMenuItem
            this.dMARCToolStripMenuItem.Name = "dMARCToolStripMenuItem";
            this.dMARCToolStripMenuItem.Text = "DMARC...";
            // toolStripMenuItem8
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            // optionalModulesToolStripMenuItem
            this.optionalModulesToolStripMenuItem.Name = "optionalModulesToolStripMenuItem";
            this.optionalModulesToolStripMenuItem.Text = "Optional Modules";
            this.optionalModulesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.autoWhitelistingToolStripMenuItem1, this.moreModulesToolStripMenuItem });
            // useFromPFXFileToolStripMenuItem
            this.useFromPFXFileToolStripMenuItem.Name = "useFromPFXFileToolStripMenuItem";
            this.useFromPFXFileToolStripMenuItem.Text = "Use from PFX File...";
            // useFromStoreToolStripMenuItem
            this.useFromStoreToolStripMenuItem.Name = "useFromStoreToolStripMenuItem";
            this.useFromStoreToolStripMenuItem.Text = "Use from Store...";
            // toolStripMenuItem10
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            // checkSelectedCertificateToolStripMenuItem
            this.checkSelectedCertificateToolStripMenuItem.Name = "checkSelectedCertificateToolStripMenuItem";
            this.checkSelectedCertificateToolStripMenuItem.Text = "Check Selected Certificate";
            // clearCertificateToolStripMenuItem
            this.clearCertificateToolStripMenuItem.Name = "clearCertificateToolStripMenuItem";
            this.clearCertificateToolStripMenuItem.Text = "Clear Certificate";
            // toolStripMenuItem4
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            // helpServerCertificateToolStripMenuItem
            this.helpServerCertificateToolStripMenuItem.Name = "helpServerCertificateToolStripMenuItem";
            this.helpServerCertificateToolStripMenuItem.Text = "Help";
            // autoWhitelistingToolStripMenuItem1
            this.autoWhitelistingToolStripMenuItem1.Name = "autoWhitelistingToolStripMenuItem1";
            this.autoWhitelistingToolStripMenuItem1.Text = "Auto Whitelisting";
            this.autoWhitelistingToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.editConfirmationRequestTemplateToolStripMenuItem, this.editHTMLTemplatesToolStripMenuItem, this.registerToolStripMenuItem });
            // moreModulesToolStripMenuItem
            this.moreModulesToolStripMenuItem.Name = "moreModulesToolStripMenuItem";
            this.moreModulesToolStripMenuItem.Text = "More Modules...";
            // editConfirmationRequestTemplateToolStripMenuItem
            this.editConfirmationRequestTemplateToolStripMenuItem.Name = "editConfirmationRequestTemplateToolStripMenuItem";
            this.editConfirmationRequestTemplateToolStripMenuItem.Text = "Edit Confirmation Request Template...";
            // editHTMLTemplatesToolStripMenuItem
            this.editHTMLTemplatesToolStripMenuItem.Name = "editHTMLTemplatesToolStripMenuItem";
            this.editHTMLTemplatesToolStripMenuItem.Text = "Edit HTML Templates...";
            // registerToolStripMenuItem
            this.registerToolStripMenuItem.Name = "registerToolStripMenuItem";
            this.registerToolStripMenuItem.Text = "Register...";
            // statisticsMenuItem
            this.statisticsMenuItem.Name = "statisticsMenuItem";
            this.statisticsMenuItem.Text = "User Statistics...";
            // recommendationsToolStripMenuItem
            this.recommendationsToolStripMenuItem.Name = "recommendationsToolStripMenuItem";
            this.recommendationsToolStripMenuItem.Text = "Recommendations...";
            // testOutgoingPort25ToolStripMenuItem
            this.testOutgoingPort25ToolStripMenuItem.Name = "testOutgoingPort25ToolStripMenuItem";
            this.testOutgoingPort25ToolStripMenuItem.Text = "Test Outgoing Port 25...";
            // sharedFoldersToolStripMenuItem
            this.sharedFoldersToolStripMenuItem.Name = "sharedFoldersToolStripMenuItem";
            this.sharedFoldersToolStripMenuItem.Text = "Shared Folders...";
            // toolStripSeparator14
            this.toolStripSeparator14.Name = "toolStripSeparator14";
            // utilitiesToolStripMenuItem
            this.utilitiesToolStripMenuItem.Name = "utilitiesToolStripMenuItem";
            this.utilitiesToolStripMenuItem.Text = "Utilities";
            this.utilitiesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.importFromProVersionMenuItem, this.exporMenuItem, this.importMenuItem, this.exportSettingsToRegistryToolStripMenuItem, this.toolStripMenuItem20, this.transferMessagesToTheDatabaseToolStripMenuItem, this.generateServerOptionsxmlFileToolStripMenuItem, this.toolStripMenuItem14, this.exportUsersToAgmsToolStripMenuItem });
            // maintenanceToolStripMenuItem
            this.maintenanceToolStripMenuItem.Name = "maintenanceToolStripMenuItem";
            this.maintenanceToolStripMenuItem.Text = "Maintenance";
            this.maintenanceToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.shrinkDatabaseToolStripMenuItem, this.deleteOldMessagesToolStripMenuItem, this.deleteOldUsersToolStripMenuItem, this.deleteOldStatisticsToolStripMenuItem, this.deleteOldLogsToolStripMenuItem, this.cleanupToolStripMenuItem, this.recalculateMailboxUsageToolStripMenuItem, this.catchUpToolStripMenuItem, this.toolStripMenuItem13, this.addMissingemlFilesToolStripMenuItem, this.deleteOrphanedemlFilesToolStripMenuItem });
            // toolStripMenuItem12
            this.toolStripMenuItem12.Name = "toolStripMenuItem12";
            // backupToolStripMenuItem
            this.backupToolStripMenuItem.Name = "backupToolStripMenuItem";
            this.backupToolStripMenuItem.Text = "Backup...";
            // restoreToolStripMenuItem
            this.restoreToolStripMenuItem.Name = "restoreToolStripMenuItem";
            this.restoreToolStripMenuItem.Text = "Restore...";
            // importFromProVersionMenuItem
            this.importFromProVersionMenuItem.Name = "importFromProVersionMenuItem";
            this.importFromProVersionMenuItem.Text = "Import from Pro Version...";
            // exporMenuItem
            this.exporMenuItem.Name = "exporMenuItem";
            this.exporMenuItem.Text = "Export...";
            // importMenuItem
            this.importMenuItem.Name = "importMenuItem";
            this.importMenuItem.Text = "Import...";
            // exportSettingsToRegistryToolStripMenuItem
            this.exportSettingsToRegistryToolStripMenuItem.Name = "exportSettingsToRegistryToolStripMenuItem";
            this.exportSettingsToRegistryToolStripMenuItem.Text = "Export Settings to Registry";
            // toolStripMenuItem20
            this.toolStripMenuItem20.Name = "toolStripMenuItem20";
            this.toolStripMenuItem20.Text = "Database Command...";
            // transferMessagesToTheDatabaseToolStripMenuItem
            this.transferMessagesToTheDatabaseToolStripMenuItem.Name = "transferMessagesToTheDatabaseToolStripMenuItem";
            this.transferMessagesToTheDatabaseToolStripMenuItem.Text = "Transfer Messages to the Database...";
            // generateServerOptionsxmlFileToolStripMenuItem
            this.generateServerOptionsxmlFileToolStripMenuItem.Name = "generateServerOptionsxmlFileToolStripMenuItem";
            this.generateServerOptionsxmlFileToolStripMenuItem.Text = "Generate ServerOptions.xml File (Linux/Docker)";
            // toolStripMenuItem14
            this.toolStripMenuItem14.Name = "toolStripMenuItem14";
            // exportUsersToAgmsToolStripMenuItem
            this.exportUsersToAgmsToolStripMenuItem.Name = "exportUsersToAgmsToolStripMenuItem";
            this.exportUsersToAgmsToolStripMenuItem.Text = "Export Users to AGMS...";
            // shrinkDatabaseToolStripMenuItem
            this.shrinkDatabaseToolStripMenuItem.Name = "shrinkDatabaseToolStripMenuItem";
            this.shrinkDatabaseToolStripMenuItem.Text = "Shrink Database";
            // deleteOldMessagesToolStripMenuItem
            this.deleteOldMessagesToolStripMenuItem.Name = "deleteOldMessagesToolStripMenuItem";
            this.deleteOldMessagesToolStripMenuItem.Text = "Delete Old Messages...";
            // deleteOldUsersToolStripMenuItem
            this.deleteOldUsersToolStripMenuItem.Name = "deleteOldUsersToolStripMenuItem";
            this.deleteOldUsersToolStripMenuItem.Text = "Delete Old Users...";
            // deleteOldStatisticsToolStripMenuItem
            this.deleteOldStatisticsToolStripMenuItem.Name = "deleteOldStatisticsToolStripMenuItem";
            this.deleteOldStatisticsToolStripMenuItem.Text = "Delete Old Statistics...";
            // deleteOldLogsToolStripMenuItem
            this.deleteOldLogsToolStripMenuItem.Name = "deleteOldLogsToolStripMenuItem";
            this.deleteOldLogsToolStripMenuItem.Text = "Delete Old Logs...";
            // cleanupToolStripMenuItem
            this.cleanupToolStripMenuItem.Name = "cleanupToolStripMenuItem";
            this.cleanupToolStripMenuItem.Text = "Clean up Databases";
            // recalculateMailboxUsageToolStripMenuItem
            this.recalculateMailboxUsageToolStripMenuItem.Name = "recalculateMailboxUsageToolStripMenuItem";
            this.recalculateMailboxUsageToolStripMenuItem.Text = "Recalculate Mailbox Usage";
            // catchUpToolStripMenuItem
            this.catchUpToolStripMenuItem.Name = "catchUpToolStripMenuItem";
            this.catchUpToolStripMenuItem.Text = "Apply Recent Database Changes";
            // toolStripMenuItem13
            this.toolStripMenuItem13.Name = "toolStripMenuItem13";
            // addMissingemlFilesToolStripMenuItem
            this.addMissingemlFilesToolStripMenuItem.Name = "addMissingemlFilesToolStripMenuItem";
            this.addMissingemlFilesToolStripMenuItem.Text = "Add Missing .eml Files";
            // deleteOrphanedemlFilesToolStripMenuItem
            this.deleteOrphanedemlFilesToolStripMenuItem.Name = "deleteOrphanedemlFilesToolStripMenuItem";
            this.deleteOrphanedemlFilesToolStripMenuItem.Text = "Delete Orphaned .eml Files";
            // viewLogMenuItem
            this.viewLogMenuItem.Name = "viewLogMenuItem";
            this.viewLogMenuItem.Text = "View Log...";
            // viewLogDirectoryMenuItem
            this.viewLogDirectoryMenuItem.Name = "viewLogDirectoryMenuItem";
            this.viewLogDirectoryMenuItem.Text = "View Log Directory";
            // viewArchivesToolStripMenuItem
            this.viewArchivesToolStripMenuItem.Name = "viewArchivesToolStripMenuItem";
            this.viewArchivesToolStripMenuItem.Text = "View Archives";
            // toolStripMenuItem5
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            // archiverOptionsToolStripMenuItem
            this.archiverOptionsToolStripMenuItem.Name = "archiverOptionsToolStripMenuItem";
            this.archiverOptionsToolStripMenuItem.Text = "Archiver Options...";
            // helpIndexMenuItem
            this.helpIndexMenuItem.Name = "helpIndexMenuItem";
            this.helpIndexMenuItem.Text = "Help Index";
            // toolStripSeparator6
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            // registerMenuItem
            this.registerMenuItem.Name = "registerMenuItem";
            this.registerMenuItem.Text = "Register...";
            // supportMenuItem
            this.supportMenuItem.Name = "supportMenuItem";
            this.supportMenuItem.Text = "Support";
            // checkForUpdatesToolStripMenuItem
            this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            this.checkForUpdatesToolStripMenuItem.Text = "Check for Updates...";
            // toolStripSeparator8
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            // aboutMenuItem
            this.aboutMenuItem.Name = "aboutMenuItem";
            this.aboutMenuItem.Text = "About...";
            // newDomainMenuItem
            this.newDomainMenuItem.Name = "newDomainMenuItem";
            this.newDomainMenuItem.Text = "New";
            // editDomainMenuItem
            this.editDomainMenuItem.Name = "editDomainMenuItem";
            this.editDomainMenuItem.Text = "Edit";
            // deleteDomainMenuItem
            this.deleteDomainMenuItem.Name = "deleteDomainMenuItem";
            this.deleteDomainMenuItem.Text = "Delete";
            // toolStripMenuItem7
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            // rebuildDomainGroupMenuItem
            this.rebuildDomainGroupMenuItem.Name = "rebuildDomainGroupMenuItem";
            this.rebuildDomainGroupMenuItem.Text = "Rebuild Indexes for Domain Group";
            // importFromCSVFileToolStripMenuItem
            this.importFromCSVFileToolStripMenuItem.Name = "importFromCSVFileToolStripMenuItem";
            this.importFromCSVFileToolStripMenuItem.Text = "Import from CSV File...";
            // newUserMenuItem
            this.newUserMenuItem.Name = "newUserMenuItem";
            this.newUserMenuItem.Text = "New User";
            // editUserMenuItem
            this.editUserMenuItem.Name = "editUserMenuItem";
            this.editUserMenuItem.Text = "Edit";
            // deleteUserMenuItem
            this.deleteUserMenuItem.Name = "deleteUserMenuItem";
            this.deleteUserMenuItem.Text = "Delete";
            // viewMailboxMenuItem
            this.viewMailboxMenuItem.Name = "viewMailboxMenuItem";
            this.viewMailboxMenuItem.Text = "View Mailbox";
            // toolStripMenuItem2
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            // rebuildUserMenuItem
            this.rebuildUserMenuItem.Name = "rebuildUserMenuItem";
            this.rebuildUserMenuItem.Text = "Rebuild Indexes for User";
            // newToolStripMenuItem
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.Text = "New";
            // editToolStripMenuItem
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Text = "Edit";
            // deleteToolStripMenuItem
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Text = "Delete";
            // refreshToolStripMenuItem
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            this.refreshToolStripMenuItem.Text = "Refresh";
            // itemInformationToolStripMenuItem
            this.itemInformationToolStripMenuItem.Name = "itemInformationToolStripMenuItem";
            this.itemInformationToolStripMenuItem.Text = "Item History";
            // deleteToolStripMenuItem1
            this.deleteToolStripMenuItem1.Name = "deleteToolStripMenuItem1";
            this.deleteToolStripMenuItem1.Text = "Delete";
            // toolStripMenuItem1
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            // sendNowToolStripMenuItem
            this.sendNowToolStripMenuItem.Name = "sendNowToolStripMenuItem";
            this.sendNowToolStripMenuItem.Text = "Send Now";
            // setPriorityToolStripMenuItem
            this.setPriorityToolStripMenuItem.Name = "setPriorityToolStripMenuItem";
            this.setPriorityToolStripMenuItem.Text = "Set Priority...";
            // newDomainDropDownButton
            this.newDomainDropDownButton.Name = "newDomainDropDownButton";
            this.newDomainDropDownButton.Text = "New";
            this.newDomainDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.newDomainDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.newDomainGroupMenuItem, this.newDomainMenuItem1 });
            // editDomainButton
            this.editDomainButton.Name = "editDomainButton";
            this.editDomainButton.Text = "Edit";
            this.editDomainButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // deleteDomainButton
            this.deleteDomainButton.Name = "deleteDomainButton";
            this.deleteDomainButton.Text = "Delete";
            this.deleteDomainButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // toolStripSeparator10
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            // domainsHelpButton
            this.domainsHelpButton.Name = "domainsHelpButton";
            this.domainsHelpButton.Text = "Help";
            this.domainsHelpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // newDomainGroupMenuItem
            this.newDomainGroupMenuItem.Name = "newDomainGroupMenuItem";
            this.newDomainGroupMenuItem.Text = "New Domain Group...";
            // newDomainMenuItem1
            this.newDomainMenuItem1.Name = "newDomainMenuItem1";
            this.newDomainMenuItem1.Text = "New Domain...";
            // newUserOrDistrListButton
            this.newUserOrDistrListButton.Name = "newUserOrDistrListButton";
            this.newUserOrDistrListButton.Text = "New";
            this.newUserOrDistrListButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.newUserOrDistrListButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.newUserMenuButtonItem, this.newDistrListMenuButtonItem });
            // newUserOrDistribListButton
            this.newUserOrDistribListButton.Name = "newUserOrDistribListButton";
            this.newUserOrDistribListButton.Text = "New";
            this.newUserOrDistribListButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // editUserButton
            this.editUserButton.Name = "editUserButton";
            this.editUserButton.Text = "Edit";
            this.editUserButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // deleteUserButton
            this.deleteUserButton.Name = "deleteUserButton";
            this.deleteUserButton.Text = "Delete";
            this.deleteUserButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // toolStripSeparator7
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            // mailboxButton
            this.mailboxButton.Name = "mailboxButton";
            this.mailboxButton.Text = "Mailbox";
            this.mailboxButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // toolStripSeparator9
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            // usersHelpButton
            this.usersHelpButton.Name = "usersHelpButton";
            this.usersHelpButton.Text = "Help";
            this.usersHelpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // newUserMenuButtonItem
            this.newUserMenuButtonItem.Name = "newUserMenuButtonItem";
            this.newUserMenuButtonItem.Text = "New User or Alias...";
            // newDistrListMenuButtonItem
            this.newDistrListMenuButtonItem.Name = "newDistrListMenuButtonItem";
            this.newDistrListMenuButtonItem.Text = "New Distribution List...";
            // newMailbagButton
            this.newMailbagButton.Name = "newMailbagButton";
            this.newMailbagButton.Text = "New";
            this.newMailbagButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // EditMailbagButton
            this.EditMailbagButton.Name = "EditMailbagButton";
            this.EditMailbagButton.Text = "Edit";
            this.EditMailbagButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // deleteMailbagButton
            this.deleteMailbagButton.Name = "deleteMailbagButton";
            this.deleteMailbagButton.Text = "Delete";
            this.deleteMailbagButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // toolStripSeparator11
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            // mailbagHelpButton
            this.mailbagHelpButton.Name = "mailbagHelpButton";
            this.mailbagHelpButton.Text = "Help";
            this.mailbagHelpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // outboxFilterLabel
            this.outboxFilterLabel.Name = "outboxFilterLabel";
            this.outboxFilterLabel.Text = "Show:";
            // outboxFilterComboBox
            this.outboxFilterComboBox.Name = "outboxFilterComboBox";
            // toolStripSeparator3
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // refreshOutboxButton
            this.refreshOutboxButton.Name = "refreshOutboxButton";
            this.refreshOutboxButton.Text = "Refresh";
            this.refreshOutboxButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // sortByDeliveryOrderButton
            this.sortByDeliveryOrderButton.Name = "sortByDeliveryOrderButton";
            this.sortByDeliveryOrderButton.Text = "Delivery Order";
            this.sortByDeliveryOrderButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // historyOutboxButton
            this.historyOutboxButton.Name = "historyOutboxButton";
            this.historyOutboxButton.Text = "History";
            this.historyOutboxButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // viewOutboxItemButton
            this.viewOutboxItemButton.Name = "viewOutboxItemButton";
            this.viewOutboxItemButton.Text = "View";
            this.viewOutboxItemButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // sendNowOutboxButton
            this.sendNowOutboxButton.Name = "sendNowOutboxButton";
            this.sendNowOutboxButton.Text = "Send Now";
            this.sendNowOutboxButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // deleteOutboxButton
            this.deleteOutboxButton.Name = "deleteOutboxButton";
            this.deleteOutboxButton.Text = "Delete";
            this.deleteOutboxButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // toolStripSeparator4
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            // fixButton
            this.fixButton.Name = "fixButton";
            this.fixButton.Text = "Reindex";
            this.fixButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // addOutboxItemsButton
            this.addOutboxItemsButton.Name = "addOutboxItemsButton";
            this.addOutboxItemsButton.Text = "Add...";
            this.addOutboxItemsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // wipeOldMessagesButton
            this.wipeOldMessagesButton.Name = "wipeOldMessagesButton";
            this.wipeOldMessagesButton.Text = "Wipe Old";
            this.wipeOldMessagesButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // toolStripSeparator13
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            // suspendResumeDeliveryButton
            this.suspendResumeDeliveryButton.Name = "suspendResumeDeliveryButton";
            this.suspendResumeDeliveryButton.Text = "Suspend Delivery";
            this.suspendResumeDeliveryButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            // deliveryIsSuspendedLabel
            this.deliveryIsSuspendedLabel.Name = "deliveryIsSuspendedLabel";
            this.deliveryIsSuspendedLabel.Text = "Delivery is suspended";
            // mailServiceStatusLabel
            this.mailServiceStatusLabel.Name = "mailServiceStatusLabel";
            this.mailServiceStatusLabel.Text = "Mail Services:";
            // webServiceStatusLabel
            this.webServiceStatusLabel.Name = "webServiceStatusLabel";
            this.webServiceStatusLabel.Text = "Web Service:";
            // outboxCountLabel
            this.outboxCountLabel.Name = "outboxCountLabel";
            this.outboxCountLabel.Text = "";
            // runtimeStatusLabel
            this.runtimeStatusLabel.Name = "runtimeStatusLabel";
            this.runtimeStatusLabel.Text = "";
            // newVersionLabel
            this.newVersionLabel.Name = "newVersionLabel";
            this.newVersionLabel.Text = "New version is available";
            this.outboxFilterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.deliveryIsSuspendedLabel.ForeColor = System.Drawing.Color.Red;
            this.deliveryIsSuspendedLabel.Visible = false;
            this.sortByDeliveryOrderButton.CheckOnClick = false;
            this.newVersionLabel.IsLink = true;
            this.newVersionLabel.Visible = false;
            this.runtimeStatusLabel.Spring = true;
            this.runtimeStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.newUserOrDistribListButton.Visible = false;
            this.autoWhitelistingToolStripMenuItem1.Visible = false;
            // mainToolStrip
            this.mainToolStrip.Name = "mainToolStrip";
            this.mainToolStrip.Dock = System.Windows.Forms.DockStyle.Top;
            this.mainToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.mainToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.startButton, this.stopButton, this.toolStripSeparator1, this.startDropDownButton, this.stopDropDownButton, this.toolStripSeparator15, this.optionsButton, this.securityButton, this.toolsButton, this.logButton, this.archiverButton, this.toolStripSeparator5, this.helpButton });
            // domainsToolStrip
            this.domainsToolStrip.Name = "domainsToolStrip";
            this.domainsToolStrip.Dock = System.Windows.Forms.DockStyle.Top;
            this.domainsToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.domainsToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.newDomainDropDownButton, this.editDomainButton, this.deleteDomainButton, this.toolStripSeparator10, this.domainsHelpButton });
            // usersToolStrip
            this.usersToolStrip.Name = "usersToolStrip";
            this.usersToolStrip.Dock = System.Windows.Forms.DockStyle.Top;
            this.usersToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.usersToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.newUserOrDistrListButton, this.newUserOrDistribListButton, this.editUserButton, this.deleteUserButton, this.toolStripSeparator7, this.mailboxButton, this.toolStripSeparator9, this.usersHelpButton });
            // mailbagsToolStrip
            this.mailbagsToolStrip.Name = "mailbagsToolStrip";
            this.mailbagsToolStrip.Dock = System.Windows.Forms.DockStyle.Top;
            this.mailbagsToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.mailbagsToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.newMailbagButton, this.EditMailbagButton, this.deleteMailbagButton, this.toolStripSeparator11, this.mailbagHelpButton });
            // outboxToolStrip
            this.outboxToolStrip.Name = "outboxToolStrip";
            this.outboxToolStrip.Dock = System.Windows.Forms.DockStyle.Top;
            this.outboxToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.outboxToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.outboxFilterLabel, this.outboxFilterComboBox, this.toolStripSeparator3, this.refreshOutboxButton, this.sortByDeliveryOrderButton, this.historyOutboxButton, this.viewOutboxItemButton, this.sendNowOutboxButton, this.deleteOutboxButton, this.toolStripSeparator4, this.fixButton, this.addOutboxItemsButton, this.wipeOldMessagesButton, this.toolStripSeparator13, this.suspendResumeDeliveryButton, this.deliveryIsSuspendedLabel });
            // statusStrip
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mailServiceStatusLabel, this.webServiceStatusLabel, this.outboxCountLabel, this.runtimeStatusLabel, this.newVersionLabel });
            // domainsContextMenuStrip
            this.domainsContextMenuStrip.Name = "domainsContextMenuStrip";
            this.domainsContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.newDomainMenuItem, this.editDomainMenuItem, this.deleteDomainMenuItem, this.toolStripMenuItem7, this.rebuildDomainGroupMenuItem, this.importFromCSVFileToolStripMenuItem });
            // usersContextMenuStrip
            this.usersContextMenuStrip.Name = "usersContextMenuStrip";
            this.usersContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.newUserMenuItem, this.editUserMenuItem, this.deleteUserMenuItem, this.viewMailboxMenuItem, this.toolStripMenuItem2, this.rebuildUserMenuItem });
            // mailbagsContextMenuStrip
            this.mailbagsContextMenuStrip.Name = "mailbagsContextMenuStrip";
            this.mailbagsContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.newToolStripMenuItem, this.editToolStripMenuItem, this.deleteToolStripMenuItem });
            // outboxContextMenuStrip
            this.outboxContextMenuStrip.Name = "outboxContextMenuStrip";
            this.outboxContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.refreshToolStripMenuItem, this.itemInformationToolStripMenuItem, this.deleteToolStripMenuItem1, this.toolStripMenuItem1, this.sendNowToolStripMenuItem, this.setPriorityToolStripMenuItem });
            // tabImages
            this.tabImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.tabImages.ImageSize = new System.Drawing.Size(16, 16);
            for (int i = 0; i < 6; i++) this.tabImages.Images.Add(new System.Drawing.Bitmap(16, 16));
            // listViewsImageList
            this.listViewsImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.listViewsImageList.ImageSize = new System.Drawing.Size(16, 16);
            for (int i = 0; i < 4; i++) this.listViewsImageList.Images.Add(new System.Drawing.Bitmap(16, 16));
            // mainTabControl
            this.mainTabControl.Name = "mainTabControl";
            this.mainTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainTabControl.ImageList = this.tabImages;
            this.mainTabControl.Controls.AddRange(new System.Windows.Forms.Control[] { this.mainTabPage, this.statisticsTabPage, this.domainsAndUsersTabPage, this.mailbagsTabPage, this.outboxTabPage, this.liveLogTabPage });
            // mainTabPage
            this.mainTabPage.Name = "mainTabPage";
            this.mainTabPage.Text = "Status";
            this.mainTabPage.ImageIndex = 0;
            this.mainTabPage.UseVisualStyleBackColor = true;
            this.mainTabPage.Padding = new System.Windows.Forms.Padding(3);
            // statisticsTabPage
            this.statisticsTabPage.Name = "statisticsTabPage";
            this.statisticsTabPage.Text = "Statistics";
            this.statisticsTabPage.ImageIndex = 1;
            this.statisticsTabPage.UseVisualStyleBackColor = true;
            this.statisticsTabPage.Padding = new System.Windows.Forms.Padding(3);
            // domainsAndUsersTabPage
            this.domainsAndUsersTabPage.Name = "domainsAndUsersTabPage";
            this.domainsAndUsersTabPage.Text = "Domains and Users";
            this.domainsAndUsersTabPage.ImageIndex = 2;
            this.domainsAndUsersTabPage.UseVisualStyleBackColor = true;
            this.domainsAndUsersTabPage.Padding = new System.Windows.Forms.Padding(3);
            // mailbagsTabPage
            this.mailbagsTabPage.Name = "mailbagsTabPage";
            this.mailbagsTabPage.Text = "Mailbags";
            this.mailbagsTabPage.ImageIndex = 3;
            this.mailbagsTabPage.UseVisualStyleBackColor = true;
            this.mailbagsTabPage.Padding = new System.Windows.Forms.Padding(3);
            // outboxTabPage
            this.outboxTabPage.Name = "outboxTabPage";
            this.outboxTabPage.Text = "Outbox";
            this.outboxTabPage.ImageIndex = 4;
            this.outboxTabPage.UseVisualStyleBackColor = true;
            this.outboxTabPage.Padding = new System.Windows.Forms.Padding(3);
            // liveLogTabPage
            this.liveLogTabPage.Name = "liveLogTabPage";
            this.liveLogTabPage.Text = "Live Log";
            this.liveLogTabPage.ImageIndex = 5;
            this.liveLogTabPage.UseVisualStyleBackColor = true;
            this.liveLogTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.mainTabPage.Controls.Add(this.connectionsChart);
            this.mainTabPage.Controls.Add(this.connectionsLabel);
            this.mainTabPage.Controls.Add(this.statusPanel);
            // statusPanel
            this.statusPanel.Name = "statusPanel";
            this.statusPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.statusPanel.AutoSize = true;
            this.statusPanel.ColumnCount = 4;
            this.statusPanel.RowCount = 7;
            this.statusPanel.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
            this.statusPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.statusPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.statusPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.statusPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.statusPanel.Controls.Add(this.protocolLabel, 0, 0);
            // protocolLabel
            this.protocolLabel.Name = "protocolLabel";
            this.protocolLabel.Text = "Service";
            this.protocolLabel.AutoSize = true;
            this.protocolLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.protocolLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.protocolLabel.Font = new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont, System.Drawing.FontStyle.Bold);
            this.statusPanel.Controls.Add(this.serviceStatusLabel, 1, 0);
            // serviceStatusLabel
            this.serviceStatusLabel.Name = "serviceStatusLabel";
            this.serviceStatusLabel.Text = "Status";
            this.serviceStatusLabel.AutoSize = true;
            this.serviceStatusLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.serviceStatusLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.serviceStatusLabel.Font = new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont, System.Drawing.FontStyle.Bold);
            this.statusPanel.Controls.Add(this.allowedConnectionsLabel, 2, 0);
            // allowedConnectionsLabel
            this.allowedConnectionsLabel.Name = "allowedConnectionsLabel";
            this.allowedConnectionsLabel.Text = "Allowed Connections";
            this.allowedConnectionsLabel.AutoSize = true;
            this.allowedConnectionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.allowedConnectionsLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.allowedConnectionsLabel.Font = new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont, System.Drawing.FontStyle.Bold);
            this.statusPanel.Controls.Add(this.activeConnectionsLabel, 3, 0);
            // activeConnectionsLabel
            this.activeConnectionsLabel.Name = "activeConnectionsLabel";
            this.activeConnectionsLabel.Text = "Active Connections";
            this.activeConnectionsLabel.AutoSize = true;
            this.activeConnectionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.activeConnectionsLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.activeConnectionsLabel.Font = new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont, System.Drawing.FontStyle.Bold);
            this.statusPanel.Controls.Add(this.smtpLabel, 0, 1);
            // smtpLabel
            this.smtpLabel.Name = "smtpLabel";
            this.smtpLabel.Text = "SMTP";
            this.smtpLabel.AutoSize = true;
            this.smtpLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.smtpLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.smtpLabel.Font = new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont, System.Drawing.FontStyle.Bold);
            this.statusPanel.Controls.Add(this.smtpStatusLabel, 1, 1);
            // smtpStatusLabel
            this.smtpStatusLabel.Name = "smtpStatusLabel";
            this.smtpStatusLabel.Text = "?";
            this.smtpStatusLabel.AutoSize = true;
            this.smtpStatusLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.smtpStatusLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.smtpAllowedConnectionsLabel, 2, 1);
            // smtpAllowedConnectionsLabel
            this.smtpAllowedConnectionsLabel.Name = "smtpAllowedConnectionsLabel";
            this.smtpAllowedConnectionsLabel.Text = "?";
            this.smtpAllowedConnectionsLabel.AutoSize = true;
            this.smtpAllowedConnectionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.smtpAllowedConnectionsLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.smtpActiveConnectionsLabel, 3, 1);
            // smtpActiveConnectionsLabel
            this.smtpActiveConnectionsLabel.Name = "smtpActiveConnectionsLabel";
            this.smtpActiveConnectionsLabel.Text = "0";
            this.smtpActiveConnectionsLabel.AutoSize = true;
            this.smtpActiveConnectionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.smtpActiveConnectionsLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.secSMTPLabel, 0, 2);
            // secSMTPLabel
            this.secSMTPLabel.Name = "secSMTPLabel";
            this.secSMTPLabel.Text = "Secondary SMTP";
            this.secSMTPLabel.AutoSize = true;
            this.secSMTPLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.secSMTPLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.secSMTPLabel.Font = new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont, System.Drawing.FontStyle.Bold);
            this.statusPanel.Controls.Add(this.secSmtpStatusLabel, 1, 2);
            // secSmtpStatusLabel
            this.secSmtpStatusLabel.Name = "secSmtpStatusLabel";
            this.secSmtpStatusLabel.Text = "?";
            this.secSmtpStatusLabel.AutoSize = true;
            this.secSmtpStatusLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.secSmtpStatusLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.secSmtpAllowedConnectionsLabel, 2, 2);
            // secSmtpAllowedConnectionsLabel
            this.secSmtpAllowedConnectionsLabel.Name = "secSmtpAllowedConnectionsLabel";
            this.secSmtpAllowedConnectionsLabel.Text = "?";
            this.secSmtpAllowedConnectionsLabel.AutoSize = true;
            this.secSmtpAllowedConnectionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.secSmtpAllowedConnectionsLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.secSmtpActiveConnectionsLabel, 3, 2);
            // secSmtpActiveConnectionsLabel
            this.secSmtpActiveConnectionsLabel.Name = "secSmtpActiveConnectionsLabel";
            this.secSmtpActiveConnectionsLabel.Text = "0";
            this.secSmtpActiveConnectionsLabel.AutoSize = true;
            this.secSmtpActiveConnectionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.secSmtpActiveConnectionsLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.pop3Label, 0, 3);
            // pop3Label
            this.pop3Label.Name = "pop3Label";
            this.pop3Label.Text = "POP3";
            this.pop3Label.AutoSize = true;
            this.pop3Label.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.pop3Label.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.pop3Label.Font = new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont, System.Drawing.FontStyle.Bold);
            this.statusPanel.Controls.Add(this.pop3StatusLabel, 1, 3);
            // pop3StatusLabel
            this.pop3StatusLabel.Name = "pop3StatusLabel";
            this.pop3StatusLabel.Text = "?";
            this.pop3StatusLabel.AutoSize = true;
            this.pop3StatusLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.pop3StatusLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.pop3AllowedConnectionsLabel, 2, 3);
            // pop3AllowedConnectionsLabel
            this.pop3AllowedConnectionsLabel.Name = "pop3AllowedConnectionsLabel";
            this.pop3AllowedConnectionsLabel.Text = "?";
            this.pop3AllowedConnectionsLabel.AutoSize = true;
            this.pop3AllowedConnectionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.pop3AllowedConnectionsLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.pop3ActiveConnectionsLabel, 3, 3);
            // pop3ActiveConnectionsLabel
            this.pop3ActiveConnectionsLabel.Name = "pop3ActiveConnectionsLabel";
            this.pop3ActiveConnectionsLabel.Text = "0";
            this.pop3ActiveConnectionsLabel.AutoSize = true;
            this.pop3ActiveConnectionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.pop3ActiveConnectionsLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.imapLabel, 0, 4);
            // imapLabel
            this.imapLabel.Name = "imapLabel";
            this.imapLabel.Text = "IMAP";
            this.imapLabel.AutoSize = true;
            this.imapLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.imapLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.imapLabel.Font = new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont, System.Drawing.FontStyle.Bold);
            this.statusPanel.Controls.Add(this.imapStatusLabel, 1, 4);
            // imapStatusLabel
            this.imapStatusLabel.Name = "imapStatusLabel";
            this.imapStatusLabel.Text = "?";
            this.imapStatusLabel.AutoSize = true;
            this.imapStatusLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.imapStatusLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.imapAllowedConnectionsLabel, 2, 4);
            // imapAllowedConnectionsLabel
            this.imapAllowedConnectionsLabel.Name = "imapAllowedConnectionsLabel";
            this.imapAllowedConnectionsLabel.Text = "?";
            this.imapAllowedConnectionsLabel.AutoSize = true;
            this.imapAllowedConnectionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.imapAllowedConnectionsLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.imapActiveConnectionsLabel, 3, 4);
            // imapActiveConnectionsLabel
            this.imapActiveConnectionsLabel.Name = "imapActiveConnectionsLabel";
            this.imapActiveConnectionsLabel.Text = "0";
            this.imapActiveConnectionsLabel.AutoSize = true;
            this.imapActiveConnectionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.imapActiveConnectionsLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.webLabel, 0, 5);
            // webLabel
            this.webLabel.Name = "webLabel";
            this.webLabel.Text = "Web";
            this.webLabel.AutoSize = true;
            this.webLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.webLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.webLabel.Font = new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont, System.Drawing.FontStyle.Bold);
            this.statusPanel.Controls.Add(this.webStatusLabel, 1, 5);
            // webStatusLabel
            this.webStatusLabel.Name = "webStatusLabel";
            this.webStatusLabel.Text = "?";
            this.webStatusLabel.AutoSize = true;
            this.webStatusLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.webStatusLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.webAllowedConnectionsLabel, 2, 5);
            // webAllowedConnectionsLabel
            this.webAllowedConnectionsLabel.Name = "webAllowedConnectionsLabel";
            this.webAllowedConnectionsLabel.Text = "Unlimited";
            this.webAllowedConnectionsLabel.AutoSize = true;
            this.webAllowedConnectionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.webAllowedConnectionsLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.webActiveConnectionsLabel, 3, 5);
            // webActiveConnectionsLabel
            this.webActiveConnectionsLabel.Name = "webActiveConnectionsLabel";
            this.webActiveConnectionsLabel.Text = "0";
            this.webActiveConnectionsLabel.AutoSize = true;
            this.webActiveConnectionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.webActiveConnectionsLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.deliveryLabel, 0, 6);
            // deliveryLabel
            this.deliveryLabel.Name = "deliveryLabel";
            this.deliveryLabel.Text = "Delivery";
            this.deliveryLabel.AutoSize = true;
            this.deliveryLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.deliveryLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.deliveryLabel.Font = new System.Drawing.Font(System.Windows.Forms.Control.DefaultFont, System.Drawing.FontStyle.Bold);
            this.statusPanel.Controls.Add(this.deliveryStatusLabel, 1, 6);
            // deliveryStatusLabel
            this.deliveryStatusLabel.Name = "deliveryStatusLabel";
            this.deliveryStatusLabel.Text = "?";
            this.deliveryStatusLabel.AutoSize = true;
            this.deliveryStatusLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.deliveryStatusLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.deliveryAllowedConnectionsLabel, 2, 6);
            // deliveryAllowedConnectionsLabel
            this.deliveryAllowedConnectionsLabel.Name = "deliveryAllowedConnectionsLabel";
            this.deliveryAllowedConnectionsLabel.Text = "?";
            this.deliveryAllowedConnectionsLabel.AutoSize = true;
            this.deliveryAllowedConnectionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.deliveryAllowedConnectionsLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            this.statusPanel.Controls.Add(this.deliveryActiveConnectionsLabel, 3, 6);
            // deliveryActiveConnectionsLabel
            this.deliveryActiveConnectionsLabel.Name = "deliveryActiveConnectionsLabel";
            this.deliveryActiveConnectionsLabel.Text = "0";
            this.deliveryActiveConnectionsLabel.AutoSize = true;
            this.deliveryActiveConnectionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.deliveryActiveConnectionsLabel.Margin = new System.Windows.Forms.Padding(6, 4, 6, 4);
            // connectionsLabel
            this.connectionsLabel.Name = "connectionsLabel";
            this.connectionsLabel.Text = "Active connections";
            this.connectionsLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.connectionsLabel.Height = 24;
            this.connectionsLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // connectionsChart
            this.connectionsChart.Name = "connectionsChart";
            this.connectionsChart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.statisticsTabPage.Controls.Add(this.statsPanel);
            this.statisticsTabPage.Controls.Add(this.statisticsLabel);
            // statisticsLabel
            this.statisticsLabel.Name = "statisticsLabel";
            this.statisticsLabel.Text = "Statistics";
            this.statisticsLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.statisticsLabel.Height = 24;
            this.statisticsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // statsPanel
            this.statsPanel.Name = "statsPanel";
            this.statsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.statsPanel.AutoScroll = true;
            this.statsPanel.ColumnCount = 4;
            this.statsPanel.RowCount = 16;
            this.statsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35F));
            this.statsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 15F));
            this.statsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35F));
            this.statsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 15F));
            this.statsPanel.Controls.Add(this.totalSmtpLabel, 0, 0);
            // totalSmtpLabel
            this.totalSmtpLabel.Name = "totalSmtpLabel";
            this.totalSmtpLabel.Text = "SMTP connections:";
            this.totalSmtpLabel.AutoSize = true;
            this.totalSmtpLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.totalSmtpLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.totalSmtpResultLabel, 1, 0);
            // totalSmtpResultLabel
            this.totalSmtpResultLabel.Name = "totalSmtpResultLabel";
            this.totalSmtpResultLabel.Text = "?";
            this.totalSmtpResultLabel.AutoSize = true;
            this.totalSmtpResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.totalSmtpResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.totalSecSmtpLabel, 0, 1);
            // totalSecSmtpLabel
            this.totalSecSmtpLabel.Name = "totalSecSmtpLabel";
            this.totalSecSmtpLabel.Text = "Secondary SMTP connections:";
            this.totalSecSmtpLabel.AutoSize = true;
            this.totalSecSmtpLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.totalSecSmtpLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.totalSecSmtpResultLabel, 1, 1);
            // totalSecSmtpResultLabel
            this.totalSecSmtpResultLabel.Name = "totalSecSmtpResultLabel";
            this.totalSecSmtpResultLabel.Text = "?";
            this.totalSecSmtpResultLabel.AutoSize = true;
            this.totalSecSmtpResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.totalSecSmtpResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.totalPop3Label, 0, 2);
            // totalPop3Label
            this.totalPop3Label.Name = "totalPop3Label";
            this.totalPop3Label.Text = "POP3 connections:";
            this.totalPop3Label.AutoSize = true;
            this.totalPop3Label.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.totalPop3Label.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.totalPop3ResultLabel, 1, 2);
            // totalPop3ResultLabel
            this.totalPop3ResultLabel.Name = "totalPop3ResultLabel";
            this.totalPop3ResultLabel.Text = "?";
            this.totalPop3ResultLabel.AutoSize = true;
            this.totalPop3ResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.totalPop3ResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.totalImapLabel, 0, 3);
            // totalImapLabel
            this.totalImapLabel.Name = "totalImapLabel";
            this.totalImapLabel.Text = "IMAP connections:";
            this.totalImapLabel.AutoSize = true;
            this.totalImapLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.totalImapLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.totalImapResultLabel, 1, 3);
            // totalImapResultLabel
            this.totalImapResultLabel.Name = "totalImapResultLabel";
            this.totalImapResultLabel.Text = "?";
            this.totalImapResultLabel.AutoSize = true;
            this.totalImapResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.totalImapResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.totalInLabel, 0, 4);
            // totalInLabel
            this.totalInLabel.Name = "totalInLabel";
            this.totalInLabel.Text = "Messages in:";
            this.totalInLabel.AutoSize = true;
            this.totalInLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.totalInLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.totalInResultLabel, 1, 4);
            // totalInResultLabel
            this.totalInResultLabel.Name = "totalInResultLabel";
            this.totalInResultLabel.Text = "?";
            this.totalInResultLabel.AutoSize = true;
            this.totalInResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.totalInResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.totalOutLabel, 0, 5);
            // totalOutLabel
            this.totalOutLabel.Name = "totalOutLabel";
            this.totalOutLabel.Text = "Messages out:";
            this.totalOutLabel.AutoSize = true;
            this.totalOutLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.totalOutLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.totalOutResultLabel, 1, 5);
            // totalOutResultLabel
            this.totalOutResultLabel.Name = "totalOutResultLabel";
            this.totalOutResultLabel.Text = "?";
            this.totalOutResultLabel.AutoSize = true;
            this.totalOutResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.totalOutResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.totalLocalDeliveryLabel, 0, 6);
            // totalLocalDeliveryLabel
            this.totalLocalDeliveryLabel.Name = "totalLocalDeliveryLabel";
            this.totalLocalDeliveryLabel.Text = "Local deliveries:";
            this.totalLocalDeliveryLabel.AutoSize = true;
            this.totalLocalDeliveryLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.totalLocalDeliveryLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.totalLocalDeliveryResultLabel, 1, 6);
            // totalLocalDeliveryResultLabel
            this.totalLocalDeliveryResultLabel.Name = "totalLocalDeliveryResultLabel";
            this.totalLocalDeliveryResultLabel.Text = "?";
            this.totalLocalDeliveryResultLabel.AutoSize = true;
            this.totalLocalDeliveryResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.totalLocalDeliveryResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.totalBouncedLabel, 0, 7);
            // totalBouncedLabel
            this.totalBouncedLabel.Name = "totalBouncedLabel";
            this.totalBouncedLabel.Text = "Bounced:";
            this.totalBouncedLabel.AutoSize = true;
            this.totalBouncedLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.totalBouncedLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.totalBouncedResultLabel, 1, 7);
            // totalBouncedResultLabel
            this.totalBouncedResultLabel.Name = "totalBouncedResultLabel";
            this.totalBouncedResultLabel.Text = "?";
            this.totalBouncedResultLabel.AutoSize = true;
            this.totalBouncedResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.totalBouncedResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.connectionErrorsLabel, 0, 8);
            // connectionErrorsLabel
            this.connectionErrorsLabel.Name = "connectionErrorsLabel";
            this.connectionErrorsLabel.Text = "Connection errors:";
            this.connectionErrorsLabel.AutoSize = true;
            this.connectionErrorsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.connectionErrorsLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.connectionErrorsResultLabel, 1, 8);
            // connectionErrorsResultLabel
            this.connectionErrorsResultLabel.Name = "connectionErrorsResultLabel";
            this.connectionErrorsResultLabel.Text = "?";
            this.connectionErrorsResultLabel.AutoSize = true;
            this.connectionErrorsResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.connectionErrorsResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.syntaxErrorsLabel, 0, 9);
            // syntaxErrorsLabel
            this.syntaxErrorsLabel.Name = "syntaxErrorsLabel";
            this.syntaxErrorsLabel.Text = "Syntax errors:";
            this.syntaxErrorsLabel.AutoSize = true;
            this.syntaxErrorsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.syntaxErrorsLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.syntaxErrorsResultLabel, 1, 9);
            // syntaxErrorsResultLabel
            this.syntaxErrorsResultLabel.Name = "syntaxErrorsResultLabel";
            this.syntaxErrorsResultLabel.Text = "?";
            this.syntaxErrorsResultLabel.AutoSize = true;
            this.syntaxErrorsResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.syntaxErrorsResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.invalidRecipientsLabel, 0, 10);
            // invalidRecipientsLabel
            this.invalidRecipientsLabel.Name = "invalidRecipientsLabel";
            this.invalidRecipientsLabel.Text = "Invalid recipients:";
            this.invalidRecipientsLabel.AutoSize = true;
            this.invalidRecipientsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.invalidRecipientsLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.invalidRecipientsResultLabel, 1, 10);
            // invalidRecipientsResultLabel
            this.invalidRecipientsResultLabel.Name = "invalidRecipientsResultLabel";
            this.invalidRecipientsResultLabel.Text = "?";
            this.invalidRecipientsResultLabel.AutoSize = true;
            this.invalidRecipientsResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.invalidRecipientsResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.authErrorsLabel, 0, 11);
            // authErrorsLabel
            this.authErrorsLabel.Name = "authErrorsLabel";
            this.authErrorsLabel.Text = "Authentication errors:";
            this.authErrorsLabel.AutoSize = true;
            this.authErrorsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.authErrorsLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.authErrorsResultLabel, 1, 11);
            // authErrorsResultLabel
            this.authErrorsResultLabel.Name = "authErrorsResultLabel";
            this.authErrorsResultLabel.Text = "?";
            this.authErrorsResultLabel.AutoSize = true;
            this.authErrorsResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.authErrorsResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.trustedHostsLabel, 0, 12);
            // trustedHostsLabel
            this.trustedHostsLabel.Name = "trustedHostsLabel";
            this.trustedHostsLabel.Text = "Trusted hosts:";
            this.trustedHostsLabel.AutoSize = true;
            this.trustedHostsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.trustedHostsLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.trustedHostsResultLabel, 1, 12);
            // trustedHostsResultLabel
            this.trustedHostsResultLabel.Name = "trustedHostsResultLabel";
            this.trustedHostsResultLabel.Text = "?";
            this.trustedHostsResultLabel.AutoSize = true;
            this.trustedHostsResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.trustedHostsResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.bannedHostsLabel, 0, 13);
            // bannedHostsLabel
            this.bannedHostsLabel.Name = "bannedHostsLabel";
            this.bannedHostsLabel.Text = "Banned hosts:";
            this.bannedHostsLabel.AutoSize = true;
            this.bannedHostsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.bannedHostsLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.bannedHostsResultLabel, 1, 13);
            // bannedHostsResultLabel
            this.bannedHostsResultLabel.Name = "bannedHostsResultLabel";
            this.bannedHostsResultLabel.Text = "?";
            this.bannedHostsResultLabel.AutoSize = true;
            this.bannedHostsResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.bannedHostsResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.textFiltersLabel, 0, 14);
            // textFiltersLabel
            this.textFiltersLabel.Name = "textFiltersLabel";
            this.textFiltersLabel.Text = "Text filters:";
            this.textFiltersLabel.AutoSize = true;
            this.textFiltersLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.textFiltersLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.textFiltersResultLabel, 1, 14);
            // textFiltersResultLabel
            this.textFiltersResultLabel.Name = "textFiltersResultLabel";
            this.textFiltersResultLabel.Text = "?";
            this.textFiltersResultLabel.AutoSize = true;
            this.textFiltersResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.textFiltersResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.attFiltersLabel, 2, 0);
            // attFiltersLabel
            this.attFiltersLabel.Name = "attFiltersLabel";
            this.attFiltersLabel.Text = "Attachment filters:";
            this.attFiltersLabel.AutoSize = true;
            this.attFiltersLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.attFiltersLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.attFiltersResultLabel, 3, 0);
            // attFiltersResultLabel
            this.attFiltersResultLabel.Name = "attFiltersResultLabel";
            this.attFiltersResultLabel.Text = "?";
            this.attFiltersResultLabel.AutoSize = true;
            this.attFiltersResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.attFiltersResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.abuseDBLabel, 2, 1);
            // abuseDBLabel
            this.abuseDBLabel.Name = "abuseDBLabel";
            this.abuseDBLabel.Text = "AbuseIPDB:";
            this.abuseDBLabel.AutoSize = true;
            this.abuseDBLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.abuseDBLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.abuseDBResultLabel, 3, 1);
            // abuseDBResultLabel
            this.abuseDBResultLabel.Name = "abuseDBResultLabel";
            this.abuseDBResultLabel.Text = "?";
            this.abuseDBResultLabel.AutoSize = true;
            this.abuseDBResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.abuseDBResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.abuseSubmissionsLabel, 2, 2);
            // abuseSubmissionsLabel
            this.abuseSubmissionsLabel.Name = "abuseSubmissionsLabel";
            this.abuseSubmissionsLabel.Text = "AbuseIPDB submissions:";
            this.abuseSubmissionsLabel.AutoSize = true;
            this.abuseSubmissionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.abuseSubmissionsLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.abuseSubmissionsResultLabel, 3, 2);
            // abuseSubmissionsResultLabel
            this.abuseSubmissionsResultLabel.Name = "abuseSubmissionsResultLabel";
            this.abuseSubmissionsResultLabel.Text = "?";
            this.abuseSubmissionsResultLabel.AutoSize = true;
            this.abuseSubmissionsResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.abuseSubmissionsResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.spfLabel, 2, 3);
            // spfLabel
            this.spfLabel.Name = "spfLabel";
            this.spfLabel.Text = "SPF:";
            this.spfLabel.AutoSize = true;
            this.spfLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.spfLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.spfResultLabel, 3, 3);
            // spfResultLabel
            this.spfResultLabel.Name = "spfResultLabel";
            this.spfResultLabel.Text = "?";
            this.spfResultLabel.AutoSize = true;
            this.spfResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.spfResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.greylistedLabel, 2, 4);
            // greylistedLabel
            this.greylistedLabel.Name = "greylistedLabel";
            this.greylistedLabel.Text = "Greylisted:";
            this.greylistedLabel.AutoSize = true;
            this.greylistedLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.greylistedLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.greylistedResultLabel, 3, 4);
            // greylistedResultLabel
            this.greylistedResultLabel.Name = "greylistedResultLabel";
            this.greylistedResultLabel.Text = "?";
            this.greylistedResultLabel.AutoSize = true;
            this.greylistedResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.greylistedResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.greylistedAndReturnedLabel, 2, 5);
            // greylistedAndReturnedLabel
            this.greylistedAndReturnedLabel.Name = "greylistedAndReturnedLabel";
            this.greylistedAndReturnedLabel.Text = "Greylisted and returned:";
            this.greylistedAndReturnedLabel.AutoSize = true;
            this.greylistedAndReturnedLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.greylistedAndReturnedLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.greylistedAndReturnedResultLabel, 3, 5);
            // greylistedAndReturnedResultLabel
            this.greylistedAndReturnedResultLabel.Name = "greylistedAndReturnedResultLabel";
            this.greylistedAndReturnedResultLabel.Text = "?";
            this.greylistedAndReturnedResultLabel.AutoSize = true;
            this.greylistedAndReturnedResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.greylistedAndReturnedResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.reversePTRLabel, 2, 6);
            // reversePTRLabel
            this.reversePTRLabel.Name = "reversePTRLabel";
            this.reversePTRLabel.Text = "Reverse PTR:";
            this.reversePTRLabel.AutoSize = true;
            this.reversePTRLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.reversePTRLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.reversePTRResultLabel, 3, 6);
            // reversePTRResultLabel
            this.reversePTRResultLabel.Name = "reversePTRResultLabel";
            this.reversePTRResultLabel.Text = "?";
            this.reversePTRResultLabel.AutoSize = true;
            this.reversePTRResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.reversePTRResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.dnsblLabel, 2, 7);
            // dnsblLabel
            this.dnsblLabel.Name = "dnsblLabel";
            this.dnsblLabel.Text = "DNSBL:";
            this.dnsblLabel.AutoSize = true;
            this.dnsblLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.dnsblLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.dnsblResultLabel, 3, 7);
            // dnsblResultLabel
            this.dnsblResultLabel.Name = "dnsblResultLabel";
            this.dnsblResultLabel.Text = "?";
            this.dnsblResultLabel.AutoSize = true;
            this.dnsblResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.dnsblResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.addressVerificationLabel, 2, 8);
            // addressVerificationLabel
            this.addressVerificationLabel.Name = "addressVerificationLabel";
            this.addressVerificationLabel.Text = "Address verification:";
            this.addressVerificationLabel.AutoSize = true;
            this.addressVerificationLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.addressVerificationLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.addressVerificationResultLabel, 3, 8);
            // addressVerificationResultLabel
            this.addressVerificationResultLabel.Name = "addressVerificationResultLabel";
            this.addressVerificationResultLabel.Text = "?";
            this.addressVerificationResultLabel.AutoSize = true;
            this.addressVerificationResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.addressVerificationResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.autoLockoutLabel, 2, 9);
            // autoLockoutLabel
            this.autoLockoutLabel.Name = "autoLockoutLabel";
            this.autoLockoutLabel.Text = "Auto lockout:";
            this.autoLockoutLabel.AutoSize = true;
            this.autoLockoutLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.autoLockoutLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.autoLockoutResultLabel, 3, 9);
            // autoLockoutResultLabel
            this.autoLockoutResultLabel.Name = "autoLockoutResultLabel";
            this.autoLockoutResultLabel.Text = "?";
            this.autoLockoutResultLabel.AutoSize = true;
            this.autoLockoutResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.autoLockoutResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.geoIpLabel, 2, 10);
            // geoIpLabel
            this.geoIpLabel.Name = "geoIpLabel";
            this.geoIpLabel.Text = "IP geolocation:";
            this.geoIpLabel.AutoSize = true;
            this.geoIpLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.geoIpLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.geoIpResultLabel, 3, 10);
            // geoIpResultLabel
            this.geoIpResultLabel.Name = "geoIpResultLabel";
            this.geoIpResultLabel.Text = "?";
            this.geoIpResultLabel.AutoSize = true;
            this.geoIpResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.geoIpResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.antiVirusLabel, 2, 11);
            // antiVirusLabel
            this.antiVirusLabel.Name = "antiVirusLabel";
            this.antiVirusLabel.Text = "Anti-virus:";
            this.antiVirusLabel.AutoSize = true;
            this.antiVirusLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.antiVirusLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.antiVirusResultLabel, 3, 11);
            // antiVirusResultLabel
            this.antiVirusResultLabel.Name = "antiVirusResultLabel";
            this.antiVirusResultLabel.Text = "?";
            this.antiVirusResultLabel.AutoSize = true;
            this.antiVirusResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.antiVirusResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.spamAssassinLabel, 2, 12);
            // spamAssassinLabel
            this.spamAssassinLabel.Name = "spamAssassinLabel";
            this.spamAssassinLabel.Text = "SpamAssassin:";
            this.spamAssassinLabel.AutoSize = true;
            this.spamAssassinLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.spamAssassinLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.spamAssassinResultLabel, 3, 12);
            // spamAssassinResultLabel
            this.spamAssassinResultLabel.Name = "spamAssassinResultLabel";
            this.spamAssassinResultLabel.Text = "?";
            this.spamAssassinResultLabel.AutoSize = true;
            this.spamAssassinResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.spamAssassinResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.otherErrorsLabel, 2, 13);
            // otherErrorsLabel
            this.otherErrorsLabel.Name = "otherErrorsLabel";
            this.otherErrorsLabel.Text = "Other errors:";
            this.otherErrorsLabel.AutoSize = true;
            this.otherErrorsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.otherErrorsLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.otherErrorsResultLabel, 3, 13);
            // otherErrorsResultLabel
            this.otherErrorsResultLabel.Name = "otherErrorsResultLabel";
            this.otherErrorsResultLabel.Text = "?";
            this.otherErrorsResultLabel.AutoSize = true;
            this.otherErrorsResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.otherErrorsResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.webSessionsLabel, 2, 14);
            // webSessionsLabel
            this.webSessionsLabel.Name = "webSessionsLabel";
            this.webSessionsLabel.Text = "Web sessions:";
            this.webSessionsLabel.AutoSize = true;
            this.webSessionsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.webSessionsLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.webSessionsResultLabel, 3, 14);
            // webSessionsResultLabel
            this.webSessionsResultLabel.Name = "webSessionsResultLabel";
            this.webSessionsResultLabel.Text = "?";
            this.webSessionsResultLabel.AutoSize = true;
            this.webSessionsResultLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.webSessionsResultLabel.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.statsPanel.Controls.Add(this.statsChartLabel, 0, 15);
            // statsChartLabel
            this.statsChartLabel.Name = "statsChartLabel";
            this.statsChartLabel.Text = "Chart";
            this.statsChartLabel.AutoSize = true;
            this.statsChartLabel.Margin = new System.Windows.Forms.Padding(6, 8, 6, 3);
            this.statsPanel.Controls.Add(this.resetLabel, 1, 15);
            // resetLabel
            this.resetLabel.Name = "resetLabel";
            this.resetLabel.Text = "Reset";
            this.resetLabel.AutoSize = true;
            this.resetLabel.Margin = new System.Windows.Forms.Padding(6, 8, 6, 3);
            this.domainsAndUsersTabPage.Controls.Add(this.splitContainer1);
            // splitContainer1
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Size = new System.Drawing.Size(886, 520);
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.SplitterDistance = 280;
            this.splitContainer1.Panel1.Controls.Add(this.domainsTreeView);
            this.splitContainer1.Panel1.Controls.Add(this.domainsToolStrip);
            this.splitContainer1.Panel2.Controls.Add(this.usersListView);
            this.splitContainer1.Panel2.Controls.Add(this.usersToolStrip);
            // domainsTreeView
            this.domainsTreeView.Name = "domainsTreeView";
            this.domainsTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.domainsTreeView.LabelEdit = true;
            this.domainsTreeView.AllowDrop = true;
            this.domainsTreeView.HideSelection = false;
            this.domainsTreeView.ContextMenuStrip = this.domainsContextMenuStrip;
            // usersListView
            this.usersListView.Name = "usersListView";
            this.usersListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.usersListView.View = System.Windows.Forms.View.List;
            this.usersListView.AllowDrop = true;
            this.usersListView.HideSelection = false;
            this.usersListView.MultiSelect = false;
            this.usersListView.ShowItemToolTips = true;
            this.usersListView.SmallImageList = this.listViewsImageList;
            this.usersListView.LargeImageList = this.listViewsImageList;
            this.usersListView.ContextMenuStrip = this.usersContextMenuStrip;
            this.mailbagsTabPage.Controls.Add(this.mailbagsListView);
            this.mailbagsTabPage.Controls.Add(this.mailbagsToolStrip);
            // mailbagsListView
            this.mailbagsListView.Name = "mailbagsListView";
            this.mailbagsListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mailbagsListView.View = System.Windows.Forms.View.List;
            this.mailbagsListView.HideSelection = false;
            this.mailbagsListView.MultiSelect = false;
            this.mailbagsListView.SmallImageList = this.listViewsImageList;
            this.mailbagsListView.LargeImageList = this.listViewsImageList;
            this.mailbagsListView.ContextMenuStrip = this.mailbagsContextMenuStrip;
            this.outboxTabPage.Controls.Add(this.outboxListView);
            this.outboxTabPage.Controls.Add(this.outboxToolStrip);
            // outboxListView
            this.outboxListView.Name = "outboxListView";
            this.outboxListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.outboxListView.View = System.Windows.Forms.View.Details;
            this.outboxListView.FullRowSelect = true;
            this.outboxListView.HideSelection = false;
            this.outboxListView.ContextMenuStrip = this.outboxContextMenuStrip;
            this.outboxListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.idColumn, this.recNoColumn, this.priorityColumn, this.statusColumn, this.fromColumn, this.toColumn, this.subjectColumn, this.sizeColumn, this.acceptedColumn, this.nextAttemptColumn, this.attemptsColumn, this.mailbagColumn, this.authUserColumn });
            // idColumn
            this.idColumn.Name = "idColumn";
            this.idColumn.Text = "ID";
            this.idColumn.Width = 120;
            // recNoColumn
            this.recNoColumn.Name = "recNoColumn";
            this.recNoColumn.Text = "RecNo";
            this.recNoColumn.Width = 50;
            // priorityColumn
            this.priorityColumn.Name = "priorityColumn";
            this.priorityColumn.Text = "Priority";
            this.priorityColumn.Width = 50;
            // statusColumn
            this.statusColumn.Name = "statusColumn";
            this.statusColumn.Text = "Status";
            this.statusColumn.Width = 75;
            // fromColumn
            this.fromColumn.Name = "fromColumn";
            this.fromColumn.Text = "From";
            this.fromColumn.Width = 160;
            // toColumn
            this.toColumn.Name = "toColumn";
            this.toColumn.Text = "To";
            this.toColumn.Width = 160;
            // subjectColumn
            this.subjectColumn.Name = "subjectColumn";
            this.subjectColumn.Text = "Subject";
            this.subjectColumn.Width = 160;
            // sizeColumn
            this.sizeColumn.Name = "sizeColumn";
            this.sizeColumn.Text = "Size (KB)";
            this.sizeColumn.Width = 60;
            // acceptedColumn
            this.acceptedColumn.Name = "acceptedColumn";
            this.acceptedColumn.Text = "Accepted";
            this.acceptedColumn.Width = 100;
            // nextAttemptColumn
            this.nextAttemptColumn.Name = "nextAttemptColumn";
            this.nextAttemptColumn.Text = "Next Attempt";
            this.nextAttemptColumn.Width = 100;
            // attemptsColumn
            this.attemptsColumn.Name = "attemptsColumn";
            this.attemptsColumn.Text = "Attempts";
            this.attemptsColumn.Width = 60;
            // mailbagColumn
            this.mailbagColumn.Name = "mailbagColumn";
            this.mailbagColumn.Text = "Mailbag";
            this.mailbagColumn.Width = 100;
            // authUserColumn
            this.authUserColumn.Name = "authUserColumn";
            this.authUserColumn.Text = "Auth User";
            this.authUserColumn.Width = 100;
            this.liveLogTabPage.Controls.Add(this.logTextBox);
            // logTextBox
            this.logTextBox.Name = "logTextBox";
            this.logTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logTextBox.ReadOnly = true;
            this.logTextBox.WordWrap = false;
            this.logTextBox.HideSelection = false;
            this.logTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.logTextBox.Font = new System.Drawing.Font("Courier New", 9F);
            // statusPanelTimer
            this.statusPanelTimer.Interval = 5000;
            // folderBrowserDialog
            // addOutboxItemsDialog
            this.addOutboxItemsDialog.Multiselect = true;
            this.addOutboxItemsDialog.Filter = "Email files (*.eml)|*.eml|All files (*.*)|*.*";
            // saveBackupDlg
            this.saveBackupDlg.Filter = "Backup files (*.zip)|*.zip";
            this.saveBackupDlg.DefaultExt = "zip";
            this.saveBackupDlg.Title = "Backup";
            // openBackupDlg
            this.openBackupDlg.Filter = "Backup files (*.zip)|*.zip";
            this.openBackupDlg.Title = "Restore";
            // events
            this.newVersionLabel.Click += new System.EventHandler(this.NewVersionLabel_Click);
            this.startButton.Click += new System.EventHandler(this.StartButton_Click);
            this.statsChartLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.StatsChartLabel_LinkClicked);
            this.statusPanelTimer.Tick += new System.EventHandler(this.StatusPanelTimer_Tick);
            this.stopButton.Click += new System.EventHandler(this.StopButton_Click);
            this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
            this.addMissingemlFilesToolStripMenuItem.Click += new System.EventHandler(this.addMissingemlFilesToolStripMenuItem_Click);
            this.administerFromWebToolStripMenuItem.Click += new System.EventHandler(this.administerFromWebToolStripMenuItem_Click);
            this.advancedSettingsToolStripMenuItem.Click += new System.EventHandler(this.advancedSettingsToolStripMenuItem_Click);
            this.antiSpamMenuItem.Click += new System.EventHandler(this.antiSpamMenuItem_Click);
            this.archiverOptionsToolStripMenuItem.Click += new System.EventHandler(this.archiverOptionsToolStripMenuItem_Click);
            this.backupToolStripMenuItem.Click += new System.EventHandler(this.backupToolStripMenuItem_Click);
            this.bouncedMessagesMenuItem.Click += new System.EventHandler(this.bouncedMessagesMenuItem_Click);
            this.catchUpToolStripMenuItem.Click += new System.EventHandler(this.catchUpToolStripMenuItem_Click);
            this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
            this.cleanupToolStripMenuItem.Click += new System.EventHandler(this.cleanupToolStripMenuItem_Click);
            this.connectionStringMenuItem.Click += new System.EventHandler(this.connectionStringMenuItem_Click);
            this.dKIMToolStripMenuItem.Click += new System.EventHandler(this.dKIMToolStripMenuItem_Click);
            this.dMARCToolStripMenuItem.Click += new System.EventHandler(this.dMARCToolStripMenuItem_Click);
            this.defaultMailbagSettingsMenuItem.Click += new System.EventHandler(this.defaultMailbagSettingsMenuItem_Click);
            this.defaultUserSettingsMenuItem.Click += new System.EventHandler(this.defaultUserSettingsMenuItem_Click);
            this.deleteDomainButton.Click += new System.EventHandler(this.deleteDomainButton_Click);
            this.deleteMailbagButton.Click += new System.EventHandler(this.deleteMailbagButton_Click);
            this.deleteOldLogsToolStripMenuItem.Click += new System.EventHandler(this.deleteOldLogsToolStripMenuItem_Click);
            this.deleteOldMessagesToolStripMenuItem.Click += new System.EventHandler(this.deleteOldMessagesToolStripMenuItem_Click);
            this.deleteOldStatisticsToolStripMenuItem.Click += new System.EventHandler(this.deleteOldStatisticsToolStripMenuItem_Click);
            this.deleteOldUsersToolStripMenuItem.Click += new System.EventHandler(this.deleteOldUsersToolStripMenuItem_Click);
            this.deleteOrphanedemlFilesToolStripMenuItem.Click += new System.EventHandler(this.deleteOrphanedemlFilesToolStripMenuItem_Click);
            this.deleteUserButton.Click += new System.EventHandler(this.deleteUserButton_Click);
            this.domainsHelpButton.Click += new System.EventHandler(this.domainsHelpButton_Click);
            this.domainsTreeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.domainsTreeView_AfterLabelEdit);
            this.domainsTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.domainsTreeView_AfterSelect);
            this.domainsTreeView.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.domainsTreeView_BeforeLabelEdit);
            this.domainsTreeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.domainsTreeView_DragDrop);
            this.domainsTreeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.domainsTreeView_DragEnter);
            this.domainsTreeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.domainsTreeView_ItemDrag);
            this.editConfirmationRequestTemplateToolStripMenuItem.Click += new System.EventHandler(this.editConfirmationRequestTemplateToolStripMenuItem_Click);
            this.editDomainButton.Click += new System.EventHandler(this.editDomainButton_Click);
            this.editHTMLTemplatesToolStripMenuItem.Click += new System.EventHandler(this.editHTMLTemplatesToolStripMenuItem_Click);
            this.EditMailbagButton.Click += new System.EventHandler(this.editMailbagButton_Click);
            this.editUserButton.Click += new System.EventHandler(this.editUserButton_Click);
            this.exportUsersToAgmsToolStripMenuItem.Click += new System.EventHandler(this.exportUsersToAgmsToolStripMenuItem_Click);
            this.fixButton.Click += new System.EventHandler(this.fixButton_Click);
            this.generateServerOptionsxmlFileToolStripMenuItem.Click += new System.EventHandler(this.generateServerOptionsxmlFileToolStripMenuItem_Click);
            this.helpIndexMenuItem.Click += new System.EventHandler(this.helpIndexMenuItem_Click);
            this.historyOutboxButton.Click += new System.EventHandler(this.historyOutboxButton_Click);
            this.importFromCSVFileToolStripMenuItem.Click += new System.EventHandler(this.importFromCSVFileToolStripMenuItem_Click);
            this.importFromProVersionMenuItem.Click += new System.EventHandler(this.importFromProVersionMenuItem_Click);
            this.importWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.importWorker_DoWork);
            this.importWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.importWorker_RunWorkerCompleted);
            this.mailbagHelpButton.Click += new System.EventHandler(this.mailbagHelpButton_Click);
            this.mailboxButton.Click += new System.EventHandler(this.mailboxButton_Click);
            this.mainTabControl.SelectedIndexChanged += new System.EventHandler(this.mainTabControl_SelectedIndexChanged);
            this.moreModulesToolStripMenuItem.Click += new System.EventHandler(this.moreModulesToolStripMenuItem_Click);
            this.newDomainGroupMenuItem.Click += new System.EventHandler(this.newDomainGroupMenuItem_Click);
            this.newDomainMenuItem1.Click += new System.EventHandler(this.newDomainMenuItem1_Click);
            this.newMailbagButton.Click += new System.EventHandler(this.newMailbagButton_Click);
            this.outboxFilterComboBox.SelectedIndexChanged += new System.EventHandler(this.outboxFilterComboBox_SelectedIndexChanged);
            this.outboxListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.outboxListView_ColumnClick);
            this.outboxTabPage.Enter += new System.EventHandler(this.outboxTabPage_Enter);
            this.paaWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.paaWorker_DoWork);
            this.paaWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.paaWorker_RunWorkerCompleted);
            this.paranoidMenuItem.Click += new System.EventHandler(this.paranoidMenuItem_Click);
            this.quickSetupWizardMenuItem.Click += new System.EventHandler(this.quickSetupWizardMenuItem_Click);
            this.rebuildDomainGroupMenuItem.Click += new System.EventHandler(this.rebuildDomainGroupMenuItem_Click);
            this.rebuildUserMenuItem.Click += new System.EventHandler(this.rebuildUserMenuItem_Click);
            this.rebuildWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.rebuildWorker_DoWork);
            this.rebuildWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.rebuildWorker_RunWorkerCompleted);
            this.recalculateMailboxUsageToolStripMenuItem.Click += new System.EventHandler(this.recalculateMailboxUsageToolStripMenuItem_Click);
            this.recommendationsToolStripMenuItem.Click += new System.EventHandler(this.recommendationsToolStripMenuItem_Click);
            this.refreshOutboxButton.Click += new System.EventHandler(this.refreshOutboxButton_Click);
            this.registerMenuItem.Click += new System.EventHandler(this.registerMenuItem_Click);
            this.registerToolStripMenuItem.Click += new System.EventHandler(this.registerToolStripMenuItem_Click);
            this.resetLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.resetLabel_LinkClicked);
            this.resetWarningsToolStripMenuItem.Click += new System.EventHandler(this.resetWarningsToolStripMenuItem_Click);
            this.restoreToolStripMenuItem.Click += new System.EventHandler(this.restoreToolStripMenuItem_Click);
            this.securityButton.DropDownOpened += new System.EventHandler(this.securityButton_DropDownOpened);
            this.sendNowOutboxButton.Click += new System.EventHandler(this.sendNowOutboxButton_Click);
            this.serverOptionsMenuItem.Click += new System.EventHandler(this.serverOptionsMenuItem_Click);
            this.sharedFoldersToolStripMenuItem.Click += new System.EventHandler(this.sharedFoldersToolStripMenuItem_Click);
            this.shrinkDatabaseToolStripMenuItem.Click += new System.EventHandler(this.shrinkDatabaseToolStripMenuItem_Click);
            this.shrinkWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.shrinkWorker_DoWork);
            this.shrinkWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.shrinkWorker_RunWorkerCompleted);
            this.smtpPluginsMenuItem.Click += new System.EventHandler(this.smtpPluginsMenuItem_Click);
            this.soundexBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.soundexBackgroundWorker_DoWork);
            this.soundexBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.soundexBackgroundWorker_RunWorkerCompleted);
            this.soundexExtensionToolStripMenuItem.Click += new System.EventHandler(this.soundexExtensionToolStripMenuItem_Click);
            this.statisticsMenuItem.Click += new System.EventHandler(this.statisticsMenuItem_Click);
            this.supportMenuItem.Click += new System.EventHandler(this.supportMenuItem_Click);
            this.testOutgoingPort25ToolStripMenuItem.Click += new System.EventHandler(this.testOutgoingPort25ToolStripMenuItem_Click);
            this.transferMessagesToTheDatabaseToolStripMenuItem.Click += new System.EventHandler(this.transferMessagesToTheDatabaseToolStripMenuItem_Click);
            this.usageRecalcWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.usageRecalcWorker_DoWork);
            this.usageRecalcWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.usageRecalcWorker_RunWorkerCompleted);
            this.usersHelpButton.Click += new System.EventHandler(this.usersHelpButton_Click);
            this.usersListView.DragDrop += new System.Windows.Forms.DragEventHandler(this.usersListView_DragDrop);
            this.usersListView.DragOver += new System.Windows.Forms.DragEventHandler(this.usersListView_DragOver);
            this.usersListView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.usersListView_ItemDrag);
            this.viewOutboxItemButton.Click += new System.EventHandler(this.viewOutboxItemButton_Click);
            this.webhooksToolStripMenuItem.Click += new System.EventHandler(this.webhooksToolStripMenuItem_Click);
            this.newDomainMenuItem.Click += new System.EventHandler(this.newDomainButton_Click);
            this.editDomainMenuItem.Click += new System.EventHandler(this.editDomainButton_Click);
            this.deleteDomainMenuItem.Click += new System.EventHandler(this.deleteDomainButton_Click);
            this.newUserMenuItem.Click += new System.EventHandler(this.newUserButton_Click);
            this.newUserMenuButtonItem.Click += new System.EventHandler(this.newUserButton_Click);
            this.editUserMenuItem.Click += new System.EventHandler(this.editUserButton_Click);
            this.deleteUserMenuItem.Click += new System.EventHandler(this.deleteUserButton_Click);
            this.viewMailboxMenuItem.Click += new System.EventHandler(this.mailboxButton_Click);
            this.newDistrListMenuButtonItem.Click += new System.EventHandler(this.newDistributionListButtonClick);
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newMailbagButton_Click);
            this.editToolStripMenuItem.Click += new System.EventHandler(this.editMailbagButton_Click);
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteMailbagButton_Click);
            this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshOutboxButton_Click);
            this.itemInformationToolStripMenuItem.Click += new System.EventHandler(this.historyOutboxButton_Click);
            this.deleteOutboxButton.Click += new System.EventHandler(this.deleteOutboxItemsButton_Click);
            this.deleteToolStripMenuItem1.Click += new System.EventHandler(this.deleteOutboxItemsButton_Click);
            this.sendNowToolStripMenuItem.Click += new System.EventHandler(this.sendNowOutboxButton_Click);
            this.viewLogMenuItem.Click += new System.EventHandler(this.viewLogButton_Click);
            this.toolStripMenuItem20.Click += new System.EventHandler(this.databaseCommandToolStripMenuItem_Click);
            this.exportSettingsToRegistryToolStripMenuItem.Click += new System.EventHandler(this.importSettingsToRegistryToolStripMenuItem_Click);
            this.startMailAndWebMenuItem.Click += new System.EventHandler(this.StartButton_Click);
            this.stopMailAndWebMenuItem.Click += new System.EventHandler(this.StopButton_Click);
            this.Load += new System.EventHandler(this.MailServerMainForm_Load);
            this.Shown += new System.EventHandler(this.MailServerMainForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MailServerMainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MailServerMainForm_FormClosed);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MailServerMainForm_KeyDown);
            // MailServerMainForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 600);
            this.KeyPreview = true;
            this.Name = "MailServerMainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GalraNex Mail Server Controller";
            this.Controls.Add(this.mainTabControl);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.mainToolStrip);
            this.outboxContextMenuStrip.ResumeLayout(false);
            this.outboxContextMenuStrip.PerformLayout();
            this.mailbagsContextMenuStrip.ResumeLayout(false);
            this.mailbagsContextMenuStrip.PerformLayout();
            this.usersContextMenuStrip.ResumeLayout(false);
            this.usersContextMenuStrip.PerformLayout();
            this.domainsContextMenuStrip.ResumeLayout(false);
            this.domainsContextMenuStrip.PerformLayout();
            this.liveLogTabPage.ResumeLayout(false);
            this.liveLogTabPage.PerformLayout();
            this.outboxToolStrip.ResumeLayout(false);
            this.outboxToolStrip.PerformLayout();
            this.outboxTabPage.ResumeLayout(false);
            this.outboxTabPage.PerformLayout();
            this.mailbagsToolStrip.ResumeLayout(false);
            this.mailbagsToolStrip.PerformLayout();
            this.mailbagsTabPage.ResumeLayout(false);
            this.mailbagsTabPage.PerformLayout();
            this.usersToolStrip.ResumeLayout(false);
            this.usersToolStrip.PerformLayout();
            this.domainsToolStrip.ResumeLayout(false);
            this.domainsToolStrip.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.domainsAndUsersTabPage.ResumeLayout(false);
            this.domainsAndUsersTabPage.PerformLayout();
            this.statsPanel.ResumeLayout(false);
            this.statsPanel.PerformLayout();
            this.statisticsTabPage.ResumeLayout(false);
            this.statisticsTabPage.PerformLayout();
            this.statusPanel.ResumeLayout(false);
            this.statusPanel.PerformLayout();
            this.mainTabPage.ResumeLayout(false);
            this.mainTabPage.PerformLayout();
            this.mainTabControl.ResumeLayout(false);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.mainToolStrip.ResumeLayout(false);
            this.mainToolStrip.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
