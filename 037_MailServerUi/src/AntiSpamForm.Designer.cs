namespace MailServerUi
{
	public partial class AntiSpamForm
	{
		private void InitializeComponent()
		{
			this.components = new global::System.ComponentModel.Container();
			global::System.Windows.Forms.TreeNode treeNode49 = new global::System.Windows.Forms.TreeNode("SMTP Authentication");
			global::System.Windows.Forms.TreeNode treeNode50 = new global::System.Windows.Forms.TreeNode("Allowed Only Hosts");
			global::System.Windows.Forms.TreeNode treeNode51 = new global::System.Windows.Forms.TreeNode("Trusted Hosts");
			global::System.Windows.Forms.TreeNode treeNode52 = new global::System.Windows.Forms.TreeNode("Banned Hosts");
			global::System.Windows.Forms.TreeNode treeNode53 = new global::System.Windows.Forms.TreeNode("Text");
			global::System.Windows.Forms.TreeNode treeNode54 = new global::System.Windows.Forms.TreeNode("Attachment");
			global::System.Windows.Forms.TreeNode treeNode55 = new global::System.Windows.Forms.TreeNode("Filters", new global::System.Windows.Forms.TreeNode[] {
				treeNode53,
				treeNode54});
			global::System.Windows.Forms.TreeNode treeNode56 = new global::System.Windows.Forms.TreeNode("Clam AntiVirus");
			global::System.Windows.Forms.TreeNode treeNode57 = new global::System.Windows.Forms.TreeNode("Antiviruses", new global::System.Windows.Forms.TreeNode[] {
				treeNode56});
			global::System.Windows.Forms.TreeNode treeNode58 = new global::System.Windows.Forms.TreeNode("SPF");
			global::System.Windows.Forms.TreeNode treeNode59 = new global::System.Windows.Forms.TreeNode("Outgoing");
			global::System.Windows.Forms.TreeNode treeNode60 = new global::System.Windows.Forms.TreeNode("Incoming");
			global::System.Windows.Forms.TreeNode treeNode61 = new global::System.Windows.Forms.TreeNode("DKIM", new global::System.Windows.Forms.TreeNode[] {
				treeNode59,
				treeNode60});
			global::System.Windows.Forms.TreeNode treeNode62 = new global::System.Windows.Forms.TreeNode("Greylisting");
			global::System.Windows.Forms.TreeNode treeNode63 = new global::System.Windows.Forms.TreeNode("Reverse PTR Records");
			global::System.Windows.Forms.TreeNode treeNode64 = new global::System.Windows.Forms.TreeNode("DNSBL");
			global::System.Windows.Forms.TreeNode treeNode65 = new global::System.Windows.Forms.TreeNode("Results Cache");
			global::System.Windows.Forms.TreeNode treeNode66 = new global::System.Windows.Forms.TreeNode("Address Verification", new global::System.Windows.Forms.TreeNode[] {
				treeNode65});
			global::System.Windows.Forms.TreeNode treeNode67 = new global::System.Windows.Forms.TreeNode("Lockout Database");
			global::System.Windows.Forms.TreeNode treeNode68 = new global::System.Windows.Forms.TreeNode("Auto Lockout", new global::System.Windows.Forms.TreeNode[] {
				treeNode67});
			global::System.Windows.Forms.TreeNode treeNode69 = new global::System.Windows.Forms.TreeNode("IP to Geolocation");
			global::System.Windows.Forms.TreeNode treeNode70 = new global::System.Windows.Forms.TreeNode("SpamAssassin");
			global::System.Windows.Forms.TreeNode treeNode71 = new global::System.Windows.Forms.TreeNode("AbuseIPDB");
			global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(global::MailServerUi.AntiSpamForm));
			this.leftTreeView = new global::System.Windows.Forms.TreeView();
			this.theTabControl = new global::System.Windows.Forms.TabControl();
			this.smtpAuthTabPage = new global::System.Windows.Forms.TabPage();
			this.smtpAuthTitleLabel = new global::System.Windows.Forms.Label();
			this.confirmPasswordTextBox = new global::System.Windows.Forms.TextBox();
			this.confirmPasswordLabel = new global::System.Windows.Forms.Label();
			this.passwordTextBox = new global::System.Windows.Forms.TextBox();
			this.passwordLabel = new global::System.Windows.Forms.Label();
			this.userNameTextBox = new global::System.Windows.Forms.TextBox();
			this.userNameLabel = new global::System.Windows.Forms.Label();
			this.usePop3CredentialsCheckBox = new global::System.Windows.Forms.CheckBox();
			this.enableSmtpAuthenticationCheckBox = new global::System.Windows.Forms.CheckBox();
			this.allowedOnlyHostsTabPage = new global::System.Windows.Forms.TabPage();
			this.panel5 = new global::System.Windows.Forms.Panel();
			this.AOHDeleteLabel = new global::System.Windows.Forms.LinkLabel();
			this.AOHAddLabel = new global::System.Windows.Forms.LinkLabel();
			this.AOHListView = new global::System.Windows.Forms.ListView();
			this.AOHDataColumn = new global::System.Windows.Forms.ColumnHeader();
			this.label15 = new global::System.Windows.Forms.Label();
			this.allowedOnlyHostsEnablePanel = new global::System.Windows.Forms.Panel();
			this.enableAllowedOnlyHostsCheckBox = new global::System.Windows.Forms.CheckBox();
			this.allowedOnlyHostsTitleLabe = new global::System.Windows.Forms.Label();
			this.trustedHostsTabPage = new global::System.Windows.Forms.TabPage();
			this.panel2 = new global::System.Windows.Forms.Panel();
			this.THDeleteLabel = new global::System.Windows.Forms.LinkLabel();
			this.THAddLabel = new global::System.Windows.Forms.LinkLabel();
			this.THListView = new global::System.Windows.Forms.ListView();
			this.columnHeader1 = new global::System.Windows.Forms.ColumnHeader();
			this.trustedHostsRequireRestartLabel = new global::System.Windows.Forms.Label();
			this.panel1 = new global::System.Windows.Forms.Panel();
			this.enableTrustedHostsCheckBox = new global::System.Windows.Forms.CheckBox();
			this.trustedHostsTitleLabel = new global::System.Windows.Forms.Label();
			this.bannedHostsTabPage = new global::System.Windows.Forms.TabPage();
			this.panel6 = new global::System.Windows.Forms.Panel();
			this.BHDeleteLabel = new global::System.Windows.Forms.LinkLabel();
			this.BHAddLabel = new global::System.Windows.Forms.LinkLabel();
			this.BHListView = new global::System.Windows.Forms.ListView();
			this.columnHeader3 = new global::System.Windows.Forms.ColumnHeader();
			this.label3 = new global::System.Windows.Forms.Label();
			this.bennedHostsEnablePanel = new global::System.Windows.Forms.Panel();
			this.enableBannedHostsCheckBox = new global::System.Windows.Forms.CheckBox();
			this.bannedHostsTitleLabel = new global::System.Windows.Forms.Label();
			this.textFiltersTabPage = new global::System.Windows.Forms.TabPage();
			this.rejectBlankSubjectLinesCheckBox = new global::System.Windows.Forms.CheckBox();
			this.scanMessageBodies = new global::System.Windows.Forms.CheckBox();
			this.caseSensitiveCheckBox = new global::System.Windows.Forms.CheckBox();
			this.textFiltersDisabledCheckBox = new global::System.Windows.Forms.CheckBox();
			this.dataTextBox = new global::System.Windows.Forms.TextBox();
			this.dataLabel = new global::System.Windows.Forms.Label();
			this.textFiltersTitleLabel = new global::System.Windows.Forms.Label();
			this.attachmentFiltersTabPage = new global::System.Windows.Forms.TabPage();
			this.attRemovedTextBoxText = new global::System.Windows.Forms.TextBox();
			this.label4 = new global::System.Windows.Forms.Label();
			this.actionComboBox = new global::System.Windows.Forms.ComboBox();
			this.actionLabel = new global::System.Windows.Forms.Label();
			this.attachmentFiltersExceptionsTextBox = new global::System.Windows.Forms.TextBox();
			this.label5 = new global::System.Windows.Forms.Label();
			this.attachmentFiltersDisabledCheckBox = new global::System.Windows.Forms.CheckBox();
			this.attachmentFiltersTitleLabel = new global::System.Windows.Forms.Label();
			this.clamAVTabPage = new global::System.Windows.Forms.TabPage();
			this.checkIfServiceHyperLink = new global::System.Windows.Forms.LinkLabel();
			this.ClamAVLinkLabel = new global::System.Windows.Forms.LinkLabel();
			this.warningLabel = new global::System.Windows.Forms.Label();
			this.browseButton = new global::System.Windows.Forms.Button();
			this.clamAVPathTextBox = new global::System.Windows.Forms.TextBox();
			this.label6 = new global::System.Windows.Forms.Label();
			this.clamAVLimitNumericUpDown = new global::System.Windows.Forms.NumericUpDown();
			this.clamAVLimitLabel = new global::System.Windows.Forms.Label();
			this.clamAVEnabledCheckBox = new global::System.Windows.Forms.CheckBox();
			this.clamAVTitleLabel = new global::System.Windows.Forms.Label();
			this.spfTabPage = new global::System.Windows.Forms.TabPage();
			this.spfDMARCActiveLabel = new global::System.Windows.Forms.Label();
			this.spfInconclusiveCheckBox = new global::System.Windows.Forms.CheckBox();
			this.spfSoftFailCheckBox = new global::System.Windows.Forms.CheckBox();
			this.spfFailCheckBox = new global::System.Windows.Forms.CheckBox();
			this.spfCommentLabel = new global::System.Windows.Forms.Label();
			this.enableSpfCheckBox = new global::System.Windows.Forms.CheckBox();
			this.spfTitleLabel = new global::System.Windows.Forms.Label();
			this.outgoingDomainKeysTabPage = new global::System.Windows.Forms.TabPage();
			this.label20 = new global::System.Windows.Forms.Label();
			this.outgoingDomainKeysTitleLabel = new global::System.Windows.Forms.Label();
			this.incomingDomainKeysTabPage = new global::System.Windows.Forms.TabPage();
			this.checkDomainKeysCheckBox = new global::System.Windows.Forms.CheckBox();
			this.incomingDomainKeysTitleLabel = new global::System.Windows.Forms.Label();
			this.greylistingTabPage = new global::System.Windows.Forms.TabPage();
			this.variableIPCheckBox = new global::System.Windows.Forms.CheckBox();
			this.greylistingExceptionsTextBox = new global::System.Windows.Forms.TextBox();
			this.exceptionExamplesLabel = new global::System.Windows.Forms.Label();
			this.exceptionsLabel = new global::System.Windows.Forms.Label();
			this.resetGreylistingValuesButton = new global::System.Windows.Forms.Button();
			this.lifetimeNumericUpDown = new global::System.Windows.Forms.NumericUpDown();
			this.lifetimeLabel = new global::System.Windows.Forms.Label();
			this.waitPeriodNumericUpDown = new global::System.Windows.Forms.NumericUpDown();
			this.waitPeriodLabel = new global::System.Windows.Forms.Label();
			this.initialDelayNumericUpDown = new global::System.Windows.Forms.NumericUpDown();
			this.initialDelayLabel = new global::System.Windows.Forms.Label();
			this.greylistingEnabledCheckBox = new global::System.Windows.Forms.CheckBox();
			this.greyListingTitleLabel = new global::System.Windows.Forms.Label();
			this.reversePtrRecordsTabPage = new global::System.Windows.Forms.TabPage();
			this.ptrExceptionsTextBox = new global::System.Windows.Forms.TextBox();
			this.ptrExceptionsLabel = new global::System.Windows.Forms.Label();
			this.reversePtrMatchingInfoLabel = new global::System.Windows.Forms.Label();
			this.requireReversePtrMatchingCheckBox = new global::System.Windows.Forms.CheckBox();
			this.requireReversePtrCheckBox = new global::System.Windows.Forms.CheckBox();
			this.reversePtrInfoLabel = new global::System.Windows.Forms.Label();
			this.reversePtrRecordsTitleLabel = new global::System.Windows.Forms.Label();
			this.dnsblTabPage = new global::System.Windows.Forms.TabPage();
			this.linkLabel3 = new global::System.Windows.Forms.LinkLabel();
			this.linkLabel2 = new global::System.Windows.Forms.LinkLabel();
			this.linkLabel1 = new global::System.Windows.Forms.LinkLabel();
			this.DnsblListView = new global::System.Windows.Forms.ListView();
			this.LookupDomainCH = new global::System.Windows.Forms.ColumnHeader();
			this.EnabledCH = new global::System.Windows.Forms.ColumnHeader();
			this.checkReceivedHeadersCheckBox = new global::System.Windows.Forms.CheckBox();
			this.dnsblTitleLabel = new global::System.Windows.Forms.Label();
			this.addressVerificationTab = new global::System.Windows.Forms.TabPage();
			this.cacheExpiryUpDown = new global::System.Windows.Forms.NumericUpDown();
			this.cacheExpiryLabel = new global::System.Windows.Forms.Label();
			this.cacheVerificationResultsCheckBox = new global::System.Windows.Forms.CheckBox();
			this.validateWithServerCheckBox = new global::System.Windows.Forms.CheckBox();
			this.blankIsOkCheckBox = new global::System.Windows.Forms.CheckBox();
			this.onErrorValidCheckBox = new global::System.Windows.Forms.CheckBox();
			this.enableCheckBox = new global::System.Windows.Forms.CheckBox();
			this.addressVerificationTitleLabel = new global::System.Windows.Forms.Label();
			this.resultsCacheTabPage = new global::System.Windows.Forms.TabPage();
			this.DeleteCacheLabel = new global::System.Windows.Forms.LinkLabel();
			this.EditCacheLabel = new global::System.Windows.Forms.LinkLabel();
			this.AddCacheLabel = new global::System.Windows.Forms.LinkLabel();
			this.CacheListView = new global::System.Windows.Forms.ListView();
			this.columnHeader5 = new global::System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new global::System.Windows.Forms.ColumnHeader();
			this.columnHeader7 = new global::System.Windows.Forms.ColumnHeader();
			this.resultsCacheTitleLabel = new global::System.Windows.Forms.Label();
			this.autoLockoutTabPage = new global::System.Windows.Forms.TabPage();
			this.allowPingingCheckBox = new global::System.Windows.Forms.CheckBox();
			this.enableLockout = new global::System.Windows.Forms.CheckBox();
			this.label8 = new global::System.Windows.Forms.Label();
			this.label9 = new global::System.Windows.Forms.Label();
			this.lockoutPeriodNumericUpDown = new global::System.Windows.Forms.NumericUpDown();
			this.label10 = new global::System.Windows.Forms.Label();
			this.periodNumericUpDown = new global::System.Windows.Forms.NumericUpDown();
			this.label11 = new global::System.Windows.Forms.Label();
			this.errorsCountNumericUpDown = new global::System.Windows.Forms.NumericUpDown();
			this.label12 = new global::System.Windows.Forms.Label();
			this.autoLockoutTitleLabel = new global::System.Windows.Forms.Label();
			this.lockoutDatabaseTabPage = new global::System.Windows.Forms.TabPage();
			this.DeleteLockoutLabel = new global::System.Windows.Forms.LinkLabel();
			this.EditLockoutLabel = new global::System.Windows.Forms.LinkLabel();
			this.AddLockoutLabel = new global::System.Windows.Forms.LinkLabel();
			this.LockoutListView = new global::System.Windows.Forms.ListView();
			this.columnHeader2 = new global::System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new global::System.Windows.Forms.ColumnHeader();
			this.lockoutDatabaseTitleLabel = new global::System.Windows.Forms.Label();
			this.geoIPTabPage = new global::System.Windows.Forms.TabPage();
			this.GeoIpWebCheckBox = new global::System.Windows.Forms.CheckBox();
			this.GeoIpPOP3CheckBox = new global::System.Windows.Forms.CheckBox();
			this.GeoIpImapCheckBox = new global::System.Windows.Forms.CheckBox();
			this.GeoIpSecSmtpCheckBox = new global::System.Windows.Forms.CheckBox();
			this.GeoIpSmtpCheckBox = new global::System.Windows.Forms.CheckBox();
			this.label1 = new global::System.Windows.Forms.Label();
			this.geoIpEyeCheckBox = new global::System.Windows.Forms.CheckBox();
			this.testGeolocationLinkLabel = new global::System.Windows.Forms.LinkLabel();
			this.label21 = new global::System.Windows.Forms.Label();
			this.useSecureGeolocationCheckBox = new global::System.Windows.Forms.CheckBox();
			this.geoLocationLinkLabel = new global::System.Windows.Forms.LinkLabel();
			this.geolocationAPIKeyEdit = new global::System.Windows.Forms.TextBox();
			this.label19 = new global::System.Windows.Forms.Label();
			this.countryListLabel = new global::System.Windows.Forms.LinkLabel();
			this.countryListTextBox = new global::System.Windows.Forms.TextBox();
			this.excludeCountriesComboBox = new global::System.Windows.Forms.ComboBox();
			this.includeFromCountryHeaderCheckBox = new global::System.Windows.Forms.CheckBox();
			this.geoIPTitleLabel = new global::System.Windows.Forms.Label();
			this.spamAssassinTabPage = new global::System.Windows.Forms.TabPage();
			this.numericUpDown1 = new global::System.Windows.Forms.NumericUpDown();
			this.saBindingSource = new global::System.Windows.Forms.BindingSource(this.components);
			this.label18 = new global::System.Windows.Forms.Label();
			this.alwaysDeliverCheckBox = new global::System.Windows.Forms.CheckBox();
			this.saRejectSpamActionComboBox = new global::System.Windows.Forms.ComboBox();
			this.saRejectSpamActionLabel = new global::System.Windows.Forms.Label();
			this.testLinkLabel = new global::System.Windows.Forms.LinkLabel();
			this.saPortUpDown = new global::System.Windows.Forms.NumericUpDown();
			this.saPortLabel = new global::System.Windows.Forms.Label();
			this.saServerTextBox = new global::System.Windows.Forms.TextBox();
			this.saServerLabel = new global::System.Windows.Forms.Label();
			this.saEnabledCheckBox = new global::System.Windows.Forms.CheckBox();
			this.spamAssassinTitleLabel = new global::System.Windows.Forms.Label();
			this.abuseIPDBTabPage = new global::System.Windows.Forms.TabPage();
			this.abEyeCheckBox = new global::System.Windows.Forms.CheckBox();
			this.abDownloadIntervalUpDown = new global::System.Windows.Forms.NumericUpDown();
			this.abDownloadIntervalLabel = new global::System.Windows.Forms.Label();
			this.downloadNowButton = new global::System.Windows.Forms.Button();
			this.abUseBlacklistCheckBox = new global::System.Windows.Forms.CheckBox();
			this.abBlacklistLastDownloadedResultLabel = new global::System.Windows.Forms.Label();
			this.abBlacklistLastDownloadedLabel = new global::System.Windows.Forms.Label();
			this.abuseIPDbLinkLabel = new global::System.Windows.Forms.LinkLabel();
			this.label23 = new global::System.Windows.Forms.Label();
			this.abConfidenceMinimumNumbericUpDown = new global::System.Windows.Forms.NumericUpDown();
			this.abConfidenceMinimumLabel = new global::System.Windows.Forms.Label();
			this.abReportLockoutCheckBox = new global::System.Windows.Forms.CheckBox();
			this.abAPIKeyTextBox = new global::System.Windows.Forms.TextBox();
			this.abAPIKeyLabel = new global::System.Windows.Forms.Label();
			this.abEnabledCheckBox = new global::System.Windows.Forms.CheckBox();
			this.abuseIPDBTitleLabel = new global::System.Windows.Forms.Label();
			this.okButton = new global::System.Windows.Forms.Button();
			this.cancelButton = new global::System.Windows.Forms.Button();
			this.helpButton = new global::System.Windows.Forms.Button();
			this.avFolderBrowserDlg = new global::System.Windows.Forms.FolderBrowserDialog();
			this.openFileDialog1 = new global::System.Windows.Forms.OpenFileDialog();
			this.greylistingBindingSource = new global::System.Windows.Forms.BindingSource(this.components);
			this.errorProvider = new global::System.Windows.Forms.ErrorProvider(this.components);
			this.serverOptionsBindingSource = new global::System.Windows.Forms.BindingSource(this.components);
			this.textFiltersBindingSource = new global::System.Windows.Forms.BindingSource(this.components);
			this.attFiltersBindingSource = new global::System.Windows.Forms.BindingSource(this.components);
			this.addrVerificationBindingSource = new global::System.Windows.Forms.BindingSource(this.components);
			this.abuseIPDBBindingSource = new global::System.Windows.Forms.BindingSource(this.components);
			this.theTabControl.SuspendLayout();
			this.smtpAuthTabPage.SuspendLayout();
			this.allowedOnlyHostsTabPage.SuspendLayout();
			this.panel5.SuspendLayout();
			this.allowedOnlyHostsEnablePanel.SuspendLayout();
			this.trustedHostsTabPage.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			this.bannedHostsTabPage.SuspendLayout();
			this.panel6.SuspendLayout();
			this.bennedHostsEnablePanel.SuspendLayout();
			this.textFiltersTabPage.SuspendLayout();
			this.attachmentFiltersTabPage.SuspendLayout();
			this.clamAVTabPage.SuspendLayout();
			((global::System.ComponentModel.ISupportInitialize)(this.clamAVLimitNumericUpDown)).BeginInit();
			this.spfTabPage.SuspendLayout();
			this.outgoingDomainKeysTabPage.SuspendLayout();
			this.incomingDomainKeysTabPage.SuspendLayout();
			this.greylistingTabPage.SuspendLayout();
			((global::System.ComponentModel.ISupportInitialize)(this.lifetimeNumericUpDown)).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)(this.waitPeriodNumericUpDown)).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)(this.initialDelayNumericUpDown)).BeginInit();
			this.reversePtrRecordsTabPage.SuspendLayout();
			this.dnsblTabPage.SuspendLayout();
			this.addressVerificationTab.SuspendLayout();
			((global::System.ComponentModel.ISupportInitialize)(this.cacheExpiryUpDown)).BeginInit();
			this.resultsCacheTabPage.SuspendLayout();
			this.autoLockoutTabPage.SuspendLayout();
			((global::System.ComponentModel.ISupportInitialize)(this.lockoutPeriodNumericUpDown)).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)(this.periodNumericUpDown)).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)(this.errorsCountNumericUpDown)).BeginInit();
			this.lockoutDatabaseTabPage.SuspendLayout();
			this.geoIPTabPage.SuspendLayout();
			this.spamAssassinTabPage.SuspendLayout();
			((global::System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)(this.saBindingSource)).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)(this.saPortUpDown)).BeginInit();
			this.abuseIPDBTabPage.SuspendLayout();
			((global::System.ComponentModel.ISupportInitialize)(this.abDownloadIntervalUpDown)).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)(this.abConfidenceMinimumNumbericUpDown)).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)(this.greylistingBindingSource)).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)(this.serverOptionsBindingSource)).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)(this.textFiltersBindingSource)).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)(this.attFiltersBindingSource)).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)(this.addrVerificationBindingSource)).BeginInit();
			((global::System.ComponentModel.ISupportInitialize)(this.abuseIPDBBindingSource)).BeginInit();
			this.SuspendLayout();
			// 
			// leftTreeView
			// 
			this.leftTreeView.HideSelection = false;
			this.leftTreeView.Location = new global::System.Drawing.Point(10, 12);
			this.leftTreeView.Name = "leftTreeView";
			treeNode49.Name = "smtpAuthNode";
			treeNode49.Text = "SMTP Authentication";
			treeNode50.Name = "allowedOnlyHostsNode";
			treeNode50.Text = "Allowed Only Hosts";
			treeNode51.Name = "trustedHostsNode";
			treeNode51.Text = "Trusted Hosts";
			treeNode52.Name = "bannedHostsNode";
			treeNode52.Text = "Banned Hosts";
			treeNode53.Name = "textFiltersNode";
			treeNode53.Text = "Text";
			treeNode54.Name = "attachmentFiltersNode";
			treeNode54.Text = "Attachment";
			treeNode55.Name = "filtersNode";
			treeNode55.Text = "Filters";
			treeNode56.Name = "clamAVNode";
			treeNode56.Text = "Clam AntiVirus";
			treeNode57.Name = "antiVirusesNode";
			treeNode57.Text = "Antiviruses";
			treeNode58.Name = "spfNode";
			treeNode58.Text = "SPF";
			treeNode59.Name = "outgoingDomainKeysNode";
			treeNode59.Text = "Outgoing";
			treeNode60.Name = "incomingDomainKeysNode";
			treeNode60.Text = "Incoming";
			treeNode61.Name = "domainKeysNode";
			treeNode61.Text = "DKIM";
			treeNode62.Name = "greylistingNode";
			treeNode62.Text = "Greylisting";
			treeNode63.Name = "reversePtrRecordsNode";
			treeNode63.Text = "Reverse PTR Records";
			treeNode64.Name = "dnsblNode";
			treeNode64.Text = "DNSBL";
			treeNode65.Name = "resultsCacheNode";
			treeNode65.Text = "Results Cache";
			treeNode66.Name = "addressVerificationNode";
			treeNode66.Text = "Address Verification";
			treeNode67.Name = "lockoutDatabaseNode";
			treeNode67.Text = "Lockout Database";
			treeNode68.Name = "autoLockoutNode";
			treeNode68.Text = "Auto Lockout";
			treeNode69.Name = "geoIPNode";
			treeNode69.Text = "IP to Geolocation";
			treeNode70.Name = "spamAssassinNode";
			treeNode70.Text = "SpamAssassin";
			treeNode71.Name = "AbuseIPDBNode";
			treeNode71.Text = "AbuseIPDB";
			this.leftTreeView.Nodes.AddRange(new global::System.Windows.Forms.TreeNode[] {
				treeNode49,
				treeNode50,
				treeNode51,
				treeNode52,
				treeNode55,
				treeNode57,
				treeNode58,
				treeNode61,
				treeNode62,
				treeNode63,
				treeNode64,
				treeNode66,
				treeNode68,
				treeNode69,
				treeNode70,
				treeNode71});
			this.leftTreeView.Size = new global::System.Drawing.Size(169, 329);
			this.leftTreeView.TabIndex = 0;
			this.leftTreeView.AfterSelect += new global::System.Windows.Forms.TreeViewEventHandler(this.leftTreeView_AfterSelect);
			// 
			// theTabControl
			// 
			this.theTabControl.Alignment = global::System.Windows.Forms.TabAlignment.Bottom;
			this.theTabControl.Controls.Add(this.smtpAuthTabPage);
			this.theTabControl.Controls.Add(this.allowedOnlyHostsTabPage);
			this.theTabControl.Controls.Add(this.trustedHostsTabPage);
			this.theTabControl.Controls.Add(this.bannedHostsTabPage);
			this.theTabControl.Controls.Add(this.textFiltersTabPage);
			this.theTabControl.Controls.Add(this.attachmentFiltersTabPage);
			this.theTabControl.Controls.Add(this.clamAVTabPage);
			this.theTabControl.Controls.Add(this.spfTabPage);
			this.theTabControl.Controls.Add(this.outgoingDomainKeysTabPage);
			this.theTabControl.Controls.Add(this.incomingDomainKeysTabPage);
			this.theTabControl.Controls.Add(this.greylistingTabPage);
			this.theTabControl.Controls.Add(this.reversePtrRecordsTabPage);
			this.theTabControl.Controls.Add(this.dnsblTabPage);
			this.theTabControl.Controls.Add(this.addressVerificationTab);
			this.theTabControl.Controls.Add(this.resultsCacheTabPage);
			this.theTabControl.Controls.Add(this.autoLockoutTabPage);
			this.theTabControl.Controls.Add(this.lockoutDatabaseTabPage);
			this.theTabControl.Controls.Add(this.geoIPTabPage);
			this.theTabControl.Controls.Add(this.spamAssassinTabPage);
			this.theTabControl.Controls.Add(this.abuseIPDBTabPage);
			this.theTabControl.Location = new global::System.Drawing.Point(185, 12);
			this.theTabControl.Name = "theTabControl";
			this.theTabControl.SelectedIndex = 0;
			this.theTabControl.Size = new global::System.Drawing.Size(377, 342);
			this.theTabControl.TabIndex = 1;
			// 
			// smtpAuthTabPage
			// 
			this.smtpAuthTabPage.Controls.Add(this.smtpAuthTitleLabel);
			this.smtpAuthTabPage.Controls.Add(this.confirmPasswordTextBox);
			this.smtpAuthTabPage.Controls.Add(this.confirmPasswordLabel);
			this.smtpAuthTabPage.Controls.Add(this.passwordTextBox);
			this.smtpAuthTabPage.Controls.Add(this.passwordLabel);
			this.smtpAuthTabPage.Controls.Add(this.userNameTextBox);
			this.smtpAuthTabPage.Controls.Add(this.userNameLabel);
			this.smtpAuthTabPage.Controls.Add(this.usePop3CredentialsCheckBox);
			this.smtpAuthTabPage.Controls.Add(this.enableSmtpAuthenticationCheckBox);
			this.smtpAuthTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.smtpAuthTabPage.Name = "smtpAuthTabPage";
			this.smtpAuthTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.smtpAuthTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.smtpAuthTabPage.TabIndex = 0;
			this.smtpAuthTabPage.Text = "SMTP Authentication";
			this.smtpAuthTabPage.UseVisualStyleBackColor = true;
			// 
			// smtpAuthTitleLabel
			// 
			this.smtpAuthTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.smtpAuthTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.smtpAuthTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.smtpAuthTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.smtpAuthTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.smtpAuthTitleLabel.Name = "smtpAuthTitleLabel";
			this.smtpAuthTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.smtpAuthTitleLabel.TabIndex = 0;
			this.smtpAuthTitleLabel.Text = "SMTP Authentication";
			this.smtpAuthTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// confirmPasswordTextBox
			// 
			this.confirmPasswordTextBox.Enabled = false;
			this.confirmPasswordTextBox.Location = new global::System.Drawing.Point(122, 174);
			this.confirmPasswordTextBox.MaxLength = 64;
			this.confirmPasswordTextBox.Name = "confirmPasswordTextBox";
			this.confirmPasswordTextBox.Size = new global::System.Drawing.Size(166, 20);
			this.confirmPasswordTextBox.TabIndex = 8;
			this.confirmPasswordTextBox.UseSystemPasswordChar = true;
			// 
			// confirmPasswordLabel
			// 
			this.confirmPasswordLabel.AutoSize = true;
			this.confirmPasswordLabel.Enabled = false;
			this.confirmPasswordLabel.Location = new global::System.Drawing.Point(9, 177);
			this.confirmPasswordLabel.Name = "confirmPasswordLabel";
			this.confirmPasswordLabel.Size = new global::System.Drawing.Size(94, 13);
			this.confirmPasswordLabel.TabIndex = 7;
			this.confirmPasswordLabel.Text = "Confirm Password:";
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Text", this.serverOptionsBindingSource, "AuthPassword", true));
			this.passwordTextBox.Location = new global::System.Drawing.Point(122, 140);
			this.passwordTextBox.MaxLength = 64;
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.Size = new global::System.Drawing.Size(166, 20);
			this.passwordTextBox.TabIndex = 6;
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.passwordTextBox.KeyPress += new global::System.Windows.Forms.KeyPressEventHandler(this.passwordTextBox_KeyPress);
			// 
			// passwordLabel
			// 
			this.passwordLabel.AutoSize = true;
			this.passwordLabel.Location = new global::System.Drawing.Point(9, 143);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new global::System.Drawing.Size(56, 13);
			this.passwordLabel.TabIndex = 5;
			this.passwordLabel.Text = "Password:";
			// 
			// userNameTextBox
			// 
			this.userNameTextBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Text", this.serverOptionsBindingSource, "AuthUserName", true));
			this.userNameTextBox.Location = new global::System.Drawing.Point(122, 106);
			this.userNameTextBox.MaxLength = 64;
			this.userNameTextBox.Name = "userNameTextBox";
			this.userNameTextBox.Size = new global::System.Drawing.Size(166, 20);
			this.userNameTextBox.TabIndex = 4;
			// 
			// userNameLabel
			// 
			this.userNameLabel.AutoSize = true;
			this.userNameLabel.Location = new global::System.Drawing.Point(9, 109);
			this.userNameLabel.Name = "userNameLabel";
			this.userNameLabel.Size = new global::System.Drawing.Size(63, 13);
			this.userNameLabel.TabIndex = 3;
			this.userNameLabel.Text = "User Name:";
			// 
			// usePop3CredentialsCheckBox
			// 
			this.usePop3CredentialsCheckBox.AutoSize = true;
			this.usePop3CredentialsCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "AuthUsePop3Credentials", true));
			this.usePop3CredentialsCheckBox.Location = new global::System.Drawing.Point(9, 71);
			this.usePop3CredentialsCheckBox.Name = "usePop3CredentialsCheckBox";
			this.usePop3CredentialsCheckBox.Size = new global::System.Drawing.Size(205, 17);
			this.usePop3CredentialsCheckBox.TabIndex = 2;
			this.usePop3CredentialsCheckBox.Text = "Use POP3/IMAP Account Credentials";
			this.usePop3CredentialsCheckBox.UseVisualStyleBackColor = true;
			this.usePop3CredentialsCheckBox.CheckedChanged += new global::System.EventHandler(this.usePop3CredentialsCheckBox_CheckedChanged);
			// 
			// enableSmtpAuthenticationCheckBox
			// 
			this.enableSmtpAuthenticationCheckBox.AutoSize = true;
			this.enableSmtpAuthenticationCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "EnableSmtpAuthentication", true));
			this.enableSmtpAuthenticationCheckBox.Location = new global::System.Drawing.Point(9, 33);
			this.enableSmtpAuthenticationCheckBox.Name = "enableSmtpAuthenticationCheckBox";
			this.enableSmtpAuthenticationCheckBox.Size = new global::System.Drawing.Size(59, 17);
			this.enableSmtpAuthenticationCheckBox.TabIndex = 1;
			this.enableSmtpAuthenticationCheckBox.Text = "Enable";
			this.enableSmtpAuthenticationCheckBox.UseVisualStyleBackColor = true;
			// 
			// allowedOnlyHostsTabPage
			// 
			this.allowedOnlyHostsTabPage.Controls.Add(this.panel5);
			this.allowedOnlyHostsTabPage.Controls.Add(this.allowedOnlyHostsEnablePanel);
			this.allowedOnlyHostsTabPage.Controls.Add(this.allowedOnlyHostsTitleLabe);
			this.allowedOnlyHostsTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.allowedOnlyHostsTabPage.Name = "allowedOnlyHostsTabPage";
			this.allowedOnlyHostsTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.allowedOnlyHostsTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.allowedOnlyHostsTabPage.TabIndex = 19;
			this.allowedOnlyHostsTabPage.Text = "Allowed Only Hosts";
			this.allowedOnlyHostsTabPage.UseVisualStyleBackColor = true;
			// 
			// panel5
			// 
			this.panel5.Controls.Add(this.AOHDeleteLabel);
			this.panel5.Controls.Add(this.AOHAddLabel);
			this.panel5.Controls.Add(this.AOHListView);
			this.panel5.Controls.Add(this.label15);
			this.panel5.Dock = global::System.Windows.Forms.DockStyle.Fill;
			this.panel5.Location = new global::System.Drawing.Point(3, 66);
			this.panel5.Name = "panel5";
			this.panel5.Size = new global::System.Drawing.Size(363, 247);
			this.panel5.TabIndex = 5;
			// 
			// AOHDeleteLabel
			// 
			this.AOHDeleteLabel.AutoSize = true;
			this.AOHDeleteLabel.Location = new global::System.Drawing.Point(251, 38);
			this.AOHDeleteLabel.Name = "AOHDeleteLabel";
			this.AOHDeleteLabel.Size = new global::System.Drawing.Size(38, 13);
			this.AOHDeleteLabel.TabIndex = 14;
			this.AOHDeleteLabel.TabStop = true;
			this.AOHDeleteLabel.Tag = "AOH";
			this.AOHDeleteLabel.Text = "Delete";
			this.AOHDeleteLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.DeleteLabel_LinkClicked);
			// 
			// AOHAddLabel
			// 
			this.AOHAddLabel.AutoSize = true;
			this.AOHAddLabel.Location = new global::System.Drawing.Point(251, 7);
			this.AOHAddLabel.Name = "AOHAddLabel";
			this.AOHAddLabel.Size = new global::System.Drawing.Size(26, 13);
			this.AOHAddLabel.TabIndex = 13;
			this.AOHAddLabel.TabStop = true;
			this.AOHAddLabel.Tag = "AOH";
			this.AOHAddLabel.Text = "Add";
			this.AOHAddLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.AddLabel_LinkClicked);
			// 
			// AOHListView
			// 
			this.AOHListView.Columns.AddRange(new global::System.Windows.Forms.ColumnHeader[] {
				this.AOHDataColumn});
			this.AOHListView.FullRowSelect = true;
			this.AOHListView.GridLines = true;
			this.AOHListView.HeaderStyle = global::System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.AOHListView.HideSelection = false;
			this.AOHListView.Location = new global::System.Drawing.Point(13, 7);
			this.AOHListView.Name = "AOHListView";
			this.AOHListView.Size = new global::System.Drawing.Size(214, 215);
			this.AOHListView.TabIndex = 12;
			this.AOHListView.UseCompatibleStateImageBehavior = false;
			this.AOHListView.View = global::System.Windows.Forms.View.Details;
			// 
			// AOHDataColumn
			// 
			this.AOHDataColumn.Text = "Data";
			this.AOHDataColumn.Width = 200;
			// 
			// label15
			// 
			this.label15.AutoSize = true;
			this.label15.ForeColor = global::System.Drawing.Color.Red;
			this.label15.Location = new global::System.Drawing.Point(10, 225);
			this.label15.Name = "label15";
			this.label15.Size = new global::System.Drawing.Size(324, 13);
			this.label15.TabIndex = 11;
			this.label15.Text = "Requires server restart!  Applies only to primary SMTP connection!!!";
			// 
			// allowedOnlyHostsEnablePanel
			// 
			this.allowedOnlyHostsEnablePanel.Controls.Add(this.enableAllowedOnlyHostsCheckBox);
			this.allowedOnlyHostsEnablePanel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.allowedOnlyHostsEnablePanel.Location = new global::System.Drawing.Point(3, 22);
			this.allowedOnlyHostsEnablePanel.Name = "allowedOnlyHostsEnablePanel";
			this.allowedOnlyHostsEnablePanel.Size = new global::System.Drawing.Size(363, 44);
			this.allowedOnlyHostsEnablePanel.TabIndex = 4;
			// 
			// enableAllowedOnlyHostsCheckBox
			// 
			this.enableAllowedOnlyHostsCheckBox.AutoSize = true;
			this.enableAllowedOnlyHostsCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "EnableAllowedOnlyAddresses", true));
			this.enableAllowedOnlyHostsCheckBox.Location = new global::System.Drawing.Point(13, 14);
			this.enableAllowedOnlyHostsCheckBox.Name = "enableAllowedOnlyHostsCheckBox";
			this.enableAllowedOnlyHostsCheckBox.Size = new global::System.Drawing.Size(59, 17);
			this.enableAllowedOnlyHostsCheckBox.TabIndex = 0;
			this.enableAllowedOnlyHostsCheckBox.Text = "Enable";
			this.enableAllowedOnlyHostsCheckBox.UseVisualStyleBackColor = true;
			// 
			// allowedOnlyHostsTitleLabe
			// 
			this.allowedOnlyHostsTitleLabe.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.allowedOnlyHostsTitleLabe.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.allowedOnlyHostsTitleLabe.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.allowedOnlyHostsTitleLabe.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.allowedOnlyHostsTitleLabe.Location = new global::System.Drawing.Point(3, 3);
			this.allowedOnlyHostsTitleLabe.Name = "allowedOnlyHostsTitleLabe";
			this.allowedOnlyHostsTitleLabe.Size = new global::System.Drawing.Size(363, 19);
			this.allowedOnlyHostsTitleLabe.TabIndex = 2;
			this.allowedOnlyHostsTitleLabe.Text = "Allowed Only Hosts";
			this.allowedOnlyHostsTitleLabe.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// trustedHostsTabPage
			// 
			this.trustedHostsTabPage.Controls.Add(this.panel2);
			this.trustedHostsTabPage.Controls.Add(this.panel1);
			this.trustedHostsTabPage.Controls.Add(this.trustedHostsTitleLabel);
			this.trustedHostsTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.trustedHostsTabPage.Name = "trustedHostsTabPage";
			this.trustedHostsTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.trustedHostsTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.trustedHostsTabPage.TabIndex = 2;
			this.trustedHostsTabPage.Text = "Trusted Hosts";
			this.trustedHostsTabPage.UseVisualStyleBackColor = true;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.THDeleteLabel);
			this.panel2.Controls.Add(this.THAddLabel);
			this.panel2.Controls.Add(this.THListView);
			this.panel2.Controls.Add(this.trustedHostsRequireRestartLabel);
			this.panel2.Dock = global::System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new global::System.Drawing.Point(3, 66);
			this.panel2.Name = "panel2";
			this.panel2.Size = new global::System.Drawing.Size(363, 247);
			this.panel2.TabIndex = 3;
			// 
			// THDeleteLabel
			// 
			this.THDeleteLabel.AutoSize = true;
			this.THDeleteLabel.Location = new global::System.Drawing.Point(251, 38);
			this.THDeleteLabel.Name = "THDeleteLabel";
			this.THDeleteLabel.Size = new global::System.Drawing.Size(38, 13);
			this.THDeleteLabel.TabIndex = 17;
			this.THDeleteLabel.TabStop = true;
			this.THDeleteLabel.Tag = "TH";
			this.THDeleteLabel.Text = "Delete";
			this.THDeleteLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.DeleteLabel_LinkClicked);
			// 
			// THAddLabel
			// 
			this.THAddLabel.AutoSize = true;
			this.THAddLabel.Location = new global::System.Drawing.Point(251, 7);
			this.THAddLabel.Name = "THAddLabel";
			this.THAddLabel.Size = new global::System.Drawing.Size(26, 13);
			this.THAddLabel.TabIndex = 16;
			this.THAddLabel.TabStop = true;
			this.THAddLabel.Tag = "TH";
			this.THAddLabel.Text = "Add";
			this.THAddLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.AddLabel_LinkClicked);
			// 
			// THListView
			// 
			this.THListView.Columns.AddRange(new global::System.Windows.Forms.ColumnHeader[] {
				this.columnHeader1});
			this.THListView.FullRowSelect = true;
			this.THListView.GridLines = true;
			this.THListView.HeaderStyle = global::System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.THListView.HideSelection = false;
			this.THListView.Location = new global::System.Drawing.Point(13, 7);
			this.THListView.Name = "THListView";
			this.THListView.Size = new global::System.Drawing.Size(214, 215);
			this.THListView.TabIndex = 15;
			this.THListView.UseCompatibleStateImageBehavior = false;
			this.THListView.View = global::System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Data";
			this.columnHeader1.Width = 200;
			// 
			// trustedHostsRequireRestartLabel
			// 
			this.trustedHostsRequireRestartLabel.AutoSize = true;
			this.trustedHostsRequireRestartLabel.ForeColor = global::System.Drawing.Color.Red;
			this.trustedHostsRequireRestartLabel.Location = new global::System.Drawing.Point(9, 226);
			this.trustedHostsRequireRestartLabel.Name = "trustedHostsRequireRestartLabel";
			this.trustedHostsRequireRestartLabel.Size = new global::System.Drawing.Size(116, 13);
			this.trustedHostsRequireRestartLabel.TabIndex = 11;
			this.trustedHostsRequireRestartLabel.Text = "Requires server restart!";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.enableTrustedHostsCheckBox);
			this.panel1.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new global::System.Drawing.Point(3, 22);
			this.panel1.Name = "panel1";
			this.panel1.Size = new global::System.Drawing.Size(363, 44);
			this.panel1.TabIndex = 2;
			// 
			// enableTrustedHostsCheckBox
			// 
			this.enableTrustedHostsCheckBox.AutoSize = true;
			this.enableTrustedHostsCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "EnableTrustedAddresses", true));
			this.enableTrustedHostsCheckBox.Location = new global::System.Drawing.Point(13, 14);
			this.enableTrustedHostsCheckBox.Name = "enableTrustedHostsCheckBox";
			this.enableTrustedHostsCheckBox.Size = new global::System.Drawing.Size(59, 17);
			this.enableTrustedHostsCheckBox.TabIndex = 0;
			this.enableTrustedHostsCheckBox.Text = "Enable";
			this.enableTrustedHostsCheckBox.UseVisualStyleBackColor = true;
			// 
			// trustedHostsTitleLabel
			// 
			this.trustedHostsTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.trustedHostsTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.trustedHostsTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.trustedHostsTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.trustedHostsTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.trustedHostsTitleLabel.Name = "trustedHostsTitleLabel";
			this.trustedHostsTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.trustedHostsTitleLabel.TabIndex = 1;
			this.trustedHostsTitleLabel.Text = "Trusted Hosts";
			this.trustedHostsTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// bannedHostsTabPage
			// 
			this.bannedHostsTabPage.Controls.Add(this.panel6);
			this.bannedHostsTabPage.Controls.Add(this.bennedHostsEnablePanel);
			this.bannedHostsTabPage.Controls.Add(this.bannedHostsTitleLabel);
			this.bannedHostsTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.bannedHostsTabPage.Name = "bannedHostsTabPage";
			this.bannedHostsTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.bannedHostsTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.bannedHostsTabPage.TabIndex = 17;
			this.bannedHostsTabPage.Text = "Banned Hosts";
			this.bannedHostsTabPage.UseVisualStyleBackColor = true;
			// 
			// panel6
			// 
			this.panel6.Controls.Add(this.BHDeleteLabel);
			this.panel6.Controls.Add(this.BHAddLabel);
			this.panel6.Controls.Add(this.BHListView);
			this.panel6.Controls.Add(this.label3);
			this.panel6.Dock = global::System.Windows.Forms.DockStyle.Fill;
			this.panel6.Location = new global::System.Drawing.Point(3, 66);
			this.panel6.Name = "panel6";
			this.panel6.Size = new global::System.Drawing.Size(363, 247);
			this.panel6.TabIndex = 4;
			// 
			// BHDeleteLabel
			// 
			this.BHDeleteLabel.AutoSize = true;
			this.BHDeleteLabel.Location = new global::System.Drawing.Point(251, 38);
			this.BHDeleteLabel.Name = "BHDeleteLabel";
			this.BHDeleteLabel.Size = new global::System.Drawing.Size(38, 13);
			this.BHDeleteLabel.TabIndex = 20;
			this.BHDeleteLabel.TabStop = true;
			this.BHDeleteLabel.Tag = "BH";
			this.BHDeleteLabel.Text = "Delete";
			this.BHDeleteLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.DeleteLabel_LinkClicked);
			// 
			// BHAddLabel
			// 
			this.BHAddLabel.AutoSize = true;
			this.BHAddLabel.Location = new global::System.Drawing.Point(251, 7);
			this.BHAddLabel.Name = "BHAddLabel";
			this.BHAddLabel.Size = new global::System.Drawing.Size(26, 13);
			this.BHAddLabel.TabIndex = 19;
			this.BHAddLabel.TabStop = true;
			this.BHAddLabel.Tag = "BH";
			this.BHAddLabel.Text = "Add";
			this.BHAddLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.AddLabel_LinkClicked);
			// 
			// BHListView
			// 
			this.BHListView.Columns.AddRange(new global::System.Windows.Forms.ColumnHeader[] {
				this.columnHeader3});
			this.BHListView.FullRowSelect = true;
			this.BHListView.GridLines = true;
			this.BHListView.HeaderStyle = global::System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.BHListView.HideSelection = false;
			this.BHListView.Location = new global::System.Drawing.Point(13, 7);
			this.BHListView.Name = "BHListView";
			this.BHListView.Size = new global::System.Drawing.Size(214, 215);
			this.BHListView.TabIndex = 18;
			this.BHListView.UseCompatibleStateImageBehavior = false;
			this.BHListView.View = global::System.Windows.Forms.View.Details;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Data";
			this.columnHeader3.Width = 200;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.ForeColor = global::System.Drawing.Color.Red;
			this.label3.Location = new global::System.Drawing.Point(10, 225);
			this.label3.Name = "label3";
			this.label3.Size = new global::System.Drawing.Size(116, 13);
			this.label3.TabIndex = 13;
			this.label3.Text = "Requires server restart!";
			// 
			// bennedHostsEnablePanel
			// 
			this.bennedHostsEnablePanel.Controls.Add(this.enableBannedHostsCheckBox);
			this.bennedHostsEnablePanel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.bennedHostsEnablePanel.Location = new global::System.Drawing.Point(3, 22);
			this.bennedHostsEnablePanel.Name = "bennedHostsEnablePanel";
			this.bennedHostsEnablePanel.Size = new global::System.Drawing.Size(363, 44);
			this.bennedHostsEnablePanel.TabIndex = 3;
			// 
			// enableBannedHostsCheckBox
			// 
			this.enableBannedHostsCheckBox.AutoSize = true;
			this.enableBannedHostsCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "EnableBannedAddresses", true));
			this.enableBannedHostsCheckBox.Location = new global::System.Drawing.Point(13, 14);
			this.enableBannedHostsCheckBox.Name = "enableBannedHostsCheckBox";
			this.enableBannedHostsCheckBox.Size = new global::System.Drawing.Size(59, 17);
			this.enableBannedHostsCheckBox.TabIndex = 0;
			this.enableBannedHostsCheckBox.Text = "Enable";
			this.enableBannedHostsCheckBox.UseVisualStyleBackColor = true;
			// 
			// bannedHostsTitleLabel
			// 
			this.bannedHostsTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.bannedHostsTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.bannedHostsTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.bannedHostsTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.bannedHostsTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.bannedHostsTitleLabel.Name = "bannedHostsTitleLabel";
			this.bannedHostsTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.bannedHostsTitleLabel.TabIndex = 2;
			this.bannedHostsTitleLabel.Text = "Banned Hosts";
			this.bannedHostsTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// textFiltersTabPage
			// 
			this.textFiltersTabPage.Controls.Add(this.rejectBlankSubjectLinesCheckBox);
			this.textFiltersTabPage.Controls.Add(this.scanMessageBodies);
			this.textFiltersTabPage.Controls.Add(this.caseSensitiveCheckBox);
			this.textFiltersTabPage.Controls.Add(this.textFiltersDisabledCheckBox);
			this.textFiltersTabPage.Controls.Add(this.dataTextBox);
			this.textFiltersTabPage.Controls.Add(this.dataLabel);
			this.textFiltersTabPage.Controls.Add(this.textFiltersTitleLabel);
			this.textFiltersTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.textFiltersTabPage.Name = "textFiltersTabPage";
			this.textFiltersTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.textFiltersTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.textFiltersTabPage.TabIndex = 3;
			this.textFiltersTabPage.Text = "Text Filters";
			this.textFiltersTabPage.UseVisualStyleBackColor = true;
			// 
			// rejectBlankSubjectLinesCheckBox
			// 
			this.rejectBlankSubjectLinesCheckBox.AutoSize = true;
			this.rejectBlankSubjectLinesCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.textFiltersBindingSource, "NoBlankSubjects", true));
			this.rejectBlankSubjectLinesCheckBox.Location = new global::System.Drawing.Point(6, 267);
			this.rejectBlankSubjectLinesCheckBox.Name = "rejectBlankSubjectLinesCheckBox";
			this.rejectBlankSubjectLinesCheckBox.Size = new global::System.Drawing.Size(227, 17);
			this.rejectBlankSubjectLinesCheckBox.TabIndex = 9;
			this.rejectBlankSubjectLinesCheckBox.Text = "Reject Messages with Blank Subject Lines";
			this.rejectBlankSubjectLinesCheckBox.UseVisualStyleBackColor = true;
			// 
			// scanMessageBodies
			// 
			this.scanMessageBodies.AutoSize = true;
			this.scanMessageBodies.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.textFiltersBindingSource, "ScanMessageBodies", true));
			this.scanMessageBodies.Location = new global::System.Drawing.Point(6, 244);
			this.scanMessageBodies.Name = "scanMessageBodies";
			this.scanMessageBodies.Size = new global::System.Drawing.Size(132, 17);
			this.scanMessageBodies.TabIndex = 8;
			this.scanMessageBodies.Text = "Scan Message Bodies";
			this.scanMessageBodies.UseVisualStyleBackColor = true;
			// 
			// caseSensitiveCheckBox
			// 
			this.caseSensitiveCheckBox.AutoSize = true;
			this.caseSensitiveCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.textFiltersBindingSource, "CaseSensitive", true));
			this.caseSensitiveCheckBox.Location = new global::System.Drawing.Point(6, 220);
			this.caseSensitiveCheckBox.Name = "caseSensitiveCheckBox";
			this.caseSensitiveCheckBox.Size = new global::System.Drawing.Size(96, 17);
			this.caseSensitiveCheckBox.TabIndex = 7;
			this.caseSensitiveCheckBox.Text = "Case Sensitive";
			this.caseSensitiveCheckBox.UseVisualStyleBackColor = true;
			// 
			// textFiltersDisabledCheckBox
			// 
			this.textFiltersDisabledCheckBox.AutoSize = true;
			this.textFiltersDisabledCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.textFiltersBindingSource, "Disabled", true));
			this.textFiltersDisabledCheckBox.Location = new global::System.Drawing.Point(6, 25);
			this.textFiltersDisabledCheckBox.Name = "textFiltersDisabledCheckBox";
			this.textFiltersDisabledCheckBox.Size = new global::System.Drawing.Size(67, 17);
			this.textFiltersDisabledCheckBox.TabIndex = 3;
			this.textFiltersDisabledCheckBox.Text = "Disabled";
			this.textFiltersDisabledCheckBox.UseVisualStyleBackColor = true;
			// 
			// dataTextBox
			// 
			this.dataTextBox.AcceptsReturn = true;
			this.dataTextBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Text", this.textFiltersBindingSource, "Data", true));
			this.dataTextBox.Location = new global::System.Drawing.Point(6, 80);
			this.dataTextBox.Multiline = true;
			this.dataTextBox.Name = "dataTextBox";
			this.dataTextBox.Size = new global::System.Drawing.Size(357, 134);
			this.dataTextBox.TabIndex = 5;
			this.dataTextBox.WordWrap = false;
			// 
			// dataLabel
			// 
			this.dataLabel.Location = new global::System.Drawing.Point(3, 45);
			this.dataLabel.Name = "dataLabel";
			this.dataLabel.Size = new global::System.Drawing.Size(268, 32);
			this.dataLabel.TabIndex = 4;
			this.dataLabel.Text = "Do not accept messages containing following data (Enter on entry per line):";
			// 
			// textFiltersTitleLabel
			// 
			this.textFiltersTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.textFiltersTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.textFiltersTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textFiltersTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.textFiltersTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.textFiltersTitleLabel.Name = "textFiltersTitleLabel";
			this.textFiltersTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.textFiltersTitleLabel.TabIndex = 2;
			this.textFiltersTitleLabel.Text = "Text Filters";
			this.textFiltersTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// attachmentFiltersTabPage
			// 
			this.attachmentFiltersTabPage.Controls.Add(this.attRemovedTextBoxText);
			this.attachmentFiltersTabPage.Controls.Add(this.label4);
			this.attachmentFiltersTabPage.Controls.Add(this.actionComboBox);
			this.attachmentFiltersTabPage.Controls.Add(this.actionLabel);
			this.attachmentFiltersTabPage.Controls.Add(this.attachmentFiltersExceptionsTextBox);
			this.attachmentFiltersTabPage.Controls.Add(this.label5);
			this.attachmentFiltersTabPage.Controls.Add(this.attachmentFiltersDisabledCheckBox);
			this.attachmentFiltersTabPage.Controls.Add(this.attachmentFiltersTitleLabel);
			this.attachmentFiltersTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.attachmentFiltersTabPage.Name = "attachmentFiltersTabPage";
			this.attachmentFiltersTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.attachmentFiltersTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.attachmentFiltersTabPage.TabIndex = 4;
			this.attachmentFiltersTabPage.Text = "Attachment Filters";
			this.attachmentFiltersTabPage.UseVisualStyleBackColor = true;
			// 
			// attRemovedTextBoxText
			// 
			this.attRemovedTextBoxText.AcceptsReturn = true;
			this.attRemovedTextBoxText.DataBindings.Add(new global::System.Windows.Forms.Binding("Text", this.attFiltersBindingSource, "AttRemovedText", true));
			this.attRemovedTextBoxText.Location = new global::System.Drawing.Point(10, 169);
			this.attRemovedTextBoxText.MaxLength = 512;
			this.attRemovedTextBoxText.Multiline = true;
			this.attRemovedTextBoxText.Name = "attRemovedTextBoxText";
			this.attRemovedTextBoxText.Size = new global::System.Drawing.Size(353, 94);
			this.attRemovedTextBoxText.TabIndex = 13;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new global::System.Drawing.Point(7, 153);
			this.label4.Name = "label4";
			this.label4.Size = new global::System.Drawing.Size(147, 13);
			this.label4.TabIndex = 12;
			this.label4.Text = "\"Attachment Removed\" Text:";
			// 
			// actionComboBox
			// 
			this.actionComboBox.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.actionComboBox.FormattingEnabled = true;
			this.actionComboBox.Items.AddRange(new object[] {
				"Reject Message",
				"Remove Attachment(s)"});
			this.actionComboBox.Location = new global::System.Drawing.Point(68, 119);
			this.actionComboBox.Name = "actionComboBox";
			this.actionComboBox.Size = new global::System.Drawing.Size(202, 21);
			this.actionComboBox.TabIndex = 11;
			// 
			// actionLabel
			// 
			this.actionLabel.AutoSize = true;
			this.actionLabel.Location = new global::System.Drawing.Point(4, 127);
			this.actionLabel.Name = "actionLabel";
			this.actionLabel.Size = new global::System.Drawing.Size(40, 13);
			this.actionLabel.TabIndex = 10;
			this.actionLabel.Text = "Action:";
			// 
			// attachmentFiltersExceptionsTextBox
			// 
			this.attachmentFiltersExceptionsTextBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Text", this.attFiltersBindingSource, "Data", true));
			this.attachmentFiltersExceptionsTextBox.Location = new global::System.Drawing.Point(3, 82);
			this.attachmentFiltersExceptionsTextBox.Name = "attachmentFiltersExceptionsTextBox";
			this.attachmentFiltersExceptionsTextBox.Size = new global::System.Drawing.Size(360, 20);
			this.attachmentFiltersExceptionsTextBox.TabIndex = 9;
			// 
			// label5
			// 
			this.label5.Location = new global::System.Drawing.Point(3, 45);
			this.label5.Name = "label5";
			this.label5.Size = new global::System.Drawing.Size(267, 34);
			this.label5.TabIndex = 8;
			this.label5.Text = "Do not accept messages, containing attachments with following extensions (comma separated):";
			// 
			// attachmentFiltersDisabledCheckBox
			// 
			this.attachmentFiltersDisabledCheckBox.AutoSize = true;
			this.attachmentFiltersDisabledCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.attFiltersBindingSource, "Disabled", true));
			this.attachmentFiltersDisabledCheckBox.Location = new global::System.Drawing.Point(6, 25);
			this.attachmentFiltersDisabledCheckBox.Name = "attachmentFiltersDisabledCheckBox";
			this.attachmentFiltersDisabledCheckBox.Size = new global::System.Drawing.Size(67, 17);
			this.attachmentFiltersDisabledCheckBox.TabIndex = 7;
			this.attachmentFiltersDisabledCheckBox.Text = "Disabled";
			this.attachmentFiltersDisabledCheckBox.UseVisualStyleBackColor = true;
			// 
			// attachmentFiltersTitleLabel
			// 
			this.attachmentFiltersTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.attachmentFiltersTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.attachmentFiltersTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.attachmentFiltersTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.attachmentFiltersTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.attachmentFiltersTitleLabel.Name = "attachmentFiltersTitleLabel";
			this.attachmentFiltersTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.attachmentFiltersTitleLabel.TabIndex = 2;
			this.attachmentFiltersTitleLabel.Text = "Attachment Filters";
			this.attachmentFiltersTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// clamAVTabPage
			// 
			this.clamAVTabPage.Controls.Add(this.checkIfServiceHyperLink);
			this.clamAVTabPage.Controls.Add(this.ClamAVLinkLabel);
			this.clamAVTabPage.Controls.Add(this.warningLabel);
			this.clamAVTabPage.Controls.Add(this.browseButton);
			this.clamAVTabPage.Controls.Add(this.clamAVPathTextBox);
			this.clamAVTabPage.Controls.Add(this.label6);
			this.clamAVTabPage.Controls.Add(this.clamAVLimitNumericUpDown);
			this.clamAVTabPage.Controls.Add(this.clamAVLimitLabel);
			this.clamAVTabPage.Controls.Add(this.clamAVEnabledCheckBox);
			this.clamAVTabPage.Controls.Add(this.clamAVTitleLabel);
			this.clamAVTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.clamAVTabPage.Name = "clamAVTabPage";
			this.clamAVTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.clamAVTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.clamAVTabPage.TabIndex = 16;
			this.clamAVTabPage.Text = "Clam AntiVirus";
			this.clamAVTabPage.UseVisualStyleBackColor = true;
			// 
			// checkIfServiceHyperLink
			// 
			this.checkIfServiceHyperLink.AutoSize = true;
			this.checkIfServiceHyperLink.Location = new global::System.Drawing.Point(6, 261);
			this.checkIfServiceHyperLink.Name = "checkIfServiceHyperLink";
			this.checkIfServiceHyperLink.Size = new global::System.Drawing.Size(175, 13);
			this.checkIfServiceHyperLink.TabIndex = 9;
			this.checkIfServiceHyperLink.TabStop = true;
			this.checkIfServiceHyperLink.Text = "Check if ClamAV daemon is running";
			this.checkIfServiceHyperLink.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.checkIfServiceHyperLink_LinkClicked);
			// 
			// ClamAVLinkLabel
			// 
			this.ClamAVLinkLabel.LinkArea = new global::System.Windows.Forms.LinkArea(4, 13);
			this.ClamAVLinkLabel.Location = new global::System.Drawing.Point(9, 223);
			this.ClamAVLinkLabel.Name = "ClamAVLinkLabel";
			this.ClamAVLinkLabel.Size = new global::System.Drawing.Size(328, 38);
			this.ClamAVLinkLabel.TabIndex = 8;
			this.ClamAVLinkLabel.TabStop = true;
			this.ClamAVLinkLabel.Text = "See this document, which explains how to install ClamAV.";
			this.ClamAVLinkLabel.UseCompatibleTextRendering = true;
			this.ClamAVLinkLabel.VisitedLinkColor = global::System.Drawing.Color.Blue;
			this.ClamAVLinkLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ClamAVLinkLabel_LinkClicked);
			// 
			// warningLabel
			// 
			this.warningLabel.Location = new global::System.Drawing.Point(6, 153);
			this.warningLabel.Name = "warningLabel";
			this.warningLabel.Size = new global::System.Drawing.Size(331, 54);
			this.warningLabel.TabIndex = 7;
			this.warningLabel.Text = "IMPORTANT:  If ClamAV daemon is not running, but other settings are correct, viru" +
	            "s scanning will still work, but it will be not efficient.";
			// 
			// browseButton
			// 
			this.browseButton.Location = new global::System.Drawing.Point(307, 111);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new global::System.Drawing.Size(30, 23);
			this.browseButton.TabIndex = 6;
			this.browseButton.Text = "...";
			this.browseButton.UseVisualStyleBackColor = true;
			this.browseButton.Click += new global::System.EventHandler(this.browseButton_Click);
			// 
			// clamAVPathTextBox
			// 
			this.clamAVPathTextBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Text", this.serverOptionsBindingSource, "clamAVPath", true));
			this.clamAVPathTextBox.Location = new global::System.Drawing.Point(9, 112);
			this.clamAVPathTextBox.Name = "clamAVPathTextBox";
			this.clamAVPathTextBox.Size = new global::System.Drawing.Size(293, 20);
			this.clamAVPathTextBox.TabIndex = 5;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new global::System.Drawing.Point(6, 87);
			this.label6.Name = "label6";
			this.label6.Size = new global::System.Drawing.Size(190, 13);
			this.label6.TabIndex = 4;
			this.label6.Text = "Root path to Clam Antivirus installation:";
			// 
			// clamAVLimitNumericUpDown
			// 
			this.clamAVLimitNumericUpDown.DataBindings.Add(new global::System.Windows.Forms.Binding("Value", this.serverOptionsBindingSource, "clamAVLimit", true));
			this.clamAVLimitNumericUpDown.Location = new global::System.Drawing.Point(252, 61);
			this.clamAVLimitNumericUpDown.Minimum = new decimal(new int[] {
				1,
				0,
				0,
				0});
			this.clamAVLimitNumericUpDown.Name = "clamAVLimitNumericUpDown";
			this.clamAVLimitNumericUpDown.Size = new global::System.Drawing.Size(85, 20);
			this.clamAVLimitNumericUpDown.TabIndex = 3;
			this.clamAVLimitNumericUpDown.TextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
			this.clamAVLimitNumericUpDown.Value = new decimal(new int[] {
				1,
				0,
				0,
				0});
			// 
			// clamAVLimitLabel
			// 
			this.clamAVLimitLabel.AutoSize = true;
			this.clamAVLimitLabel.Location = new global::System.Drawing.Point(6, 63);
			this.clamAVLimitLabel.Name = "clamAVLimitLabel";
			this.clamAVLimitLabel.Size = new global::System.Drawing.Size(240, 13);
			this.clamAVLimitLabel.TabIndex = 2;
			this.clamAVLimitLabel.Text = "Do not scan, if email message size exceeds (MB):";
			// 
			// clamAVEnabledCheckBox
			// 
			this.clamAVEnabledCheckBox.AutoSize = true;
			this.clamAVEnabledCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "clamAvEnabled", true));
			this.clamAVEnabledCheckBox.Location = new global::System.Drawing.Point(9, 34);
			this.clamAVEnabledCheckBox.Name = "clamAVEnabledCheckBox";
			this.clamAVEnabledCheckBox.Size = new global::System.Drawing.Size(65, 17);
			this.clamAVEnabledCheckBox.TabIndex = 1;
			this.clamAVEnabledCheckBox.Text = "Enabled";
			this.clamAVEnabledCheckBox.UseVisualStyleBackColor = true;
			// 
			// clamAVTitleLabel
			// 
			this.clamAVTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.clamAVTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.clamAVTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 9F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.clamAVTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.clamAVTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.clamAVTitleLabel.Name = "clamAVTitleLabel";
			this.clamAVTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.clamAVTitleLabel.TabIndex = 0;
			this.clamAVTitleLabel.Text = "Clam AntiVirus";
			this.clamAVTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// spfTabPage
			// 
			this.spfTabPage.Controls.Add(this.spfDMARCActiveLabel);
			this.spfTabPage.Controls.Add(this.spfInconclusiveCheckBox);
			this.spfTabPage.Controls.Add(this.spfSoftFailCheckBox);
			this.spfTabPage.Controls.Add(this.spfFailCheckBox);
			this.spfTabPage.Controls.Add(this.spfCommentLabel);
			this.spfTabPage.Controls.Add(this.enableSpfCheckBox);
			this.spfTabPage.Controls.Add(this.spfTitleLabel);
			this.spfTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.spfTabPage.Name = "spfTabPage";
			this.spfTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.spfTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.spfTabPage.TabIndex = 5;
			this.spfTabPage.Text = "SPF";
			this.spfTabPage.UseVisualStyleBackColor = true;
			// 
			// spfDMARCActiveLabel
			// 
			this.spfDMARCActiveLabel.Location = new global::System.Drawing.Point(6, 190);
			this.spfDMARCActiveLabel.Name = "spfDMARCActiveLabel";
			this.spfDMARCActiveLabel.Size = new global::System.Drawing.Size(320, 37);
			this.spfDMARCActiveLabel.TabIndex = 16;
			this.spfDMARCActiveLabel.Text = "DMARC is enabled.  Settings above will be overriden by DMARC policies, if sender " +
	    "domain has DMARC record.";
			// 
			// spfInconclusiveCheckBox
			// 
			this.spfInconclusiveCheckBox.AutoSize = true;
			this.spfInconclusiveCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "SpfInconclusive", true));
			this.spfInconclusiveCheckBox.Location = new global::System.Drawing.Point(6, 153);
			this.spfInconclusiveCheckBox.Name = "spfInconclusiveCheckBox";
			this.spfInconclusiveCheckBox.Size = new global::System.Drawing.Size(101, 17);
			this.spfInconclusiveCheckBox.TabIndex = 15;
			this.spfInconclusiveCheckBox.Text = "Inconclusive (?)";
			this.spfInconclusiveCheckBox.UseVisualStyleBackColor = true;
			// 
			// spfSoftFailCheckBox
			// 
			this.spfSoftFailCheckBox.AutoSize = true;
			this.spfSoftFailCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "SpfSoftFail", true));
			this.spfSoftFailCheckBox.Location = new global::System.Drawing.Point(6, 120);
			this.spfSoftFailCheckBox.Name = "spfSoftFailCheckBox";
			this.spfSoftFailCheckBox.Size = new global::System.Drawing.Size(80, 17);
			this.spfSoftFailCheckBox.TabIndex = 14;
			this.spfSoftFailCheckBox.Text = "Soft Fail (~)";
			this.spfSoftFailCheckBox.UseVisualStyleBackColor = true;
			// 
			// spfFailCheckBox
			// 
			this.spfFailCheckBox.AutoSize = true;
			this.spfFailCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "SpfFail", true));
			this.spfFailCheckBox.Location = new global::System.Drawing.Point(6, 87);
			this.spfFailCheckBox.Name = "spfFailCheckBox";
			this.spfFailCheckBox.Size = new global::System.Drawing.Size(54, 17);
			this.spfFailCheckBox.TabIndex = 13;
			this.spfFailCheckBox.Text = "Fail (-)";
			this.spfFailCheckBox.UseVisualStyleBackColor = true;
			// 
			// spfCommentLabel
			// 
			this.spfCommentLabel.AutoSize = true;
			this.spfCommentLabel.Location = new global::System.Drawing.Point(6, 58);
			this.spfCommentLabel.Name = "spfCommentLabel";
			this.spfCommentLabel.Size = new global::System.Drawing.Size(140, 13);
			this.spfCommentLabel.TabIndex = 12;
			this.spfCommentLabel.Text = "Reject Mail, if SPF Result is:";
			// 
			// enableSpfCheckBox
			// 
			this.enableSpfCheckBox.AutoSize = true;
			this.enableSpfCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "EnableSpf", true));
			this.enableSpfCheckBox.Location = new global::System.Drawing.Point(6, 25);
			this.enableSpfCheckBox.Name = "enableSpfCheckBox";
			this.enableSpfCheckBox.Size = new global::System.Drawing.Size(59, 17);
			this.enableSpfCheckBox.TabIndex = 8;
			this.enableSpfCheckBox.Text = "Enable";
			this.enableSpfCheckBox.UseVisualStyleBackColor = true;
			// 
			// spfTitleLabel
			// 
			this.spfTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.spfTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.spfTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.spfTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.spfTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.spfTitleLabel.Name = "spfTitleLabel";
			this.spfTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.spfTitleLabel.TabIndex = 3;
			this.spfTitleLabel.Text = "Sender Policy Framework (SPF)";
			this.spfTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// outgoingDomainKeysTabPage
			// 
			this.outgoingDomainKeysTabPage.Controls.Add(this.label20);
			this.outgoingDomainKeysTabPage.Controls.Add(this.outgoingDomainKeysTitleLabel);
			this.outgoingDomainKeysTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.outgoingDomainKeysTabPage.Name = "outgoingDomainKeysTabPage";
			this.outgoingDomainKeysTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.outgoingDomainKeysTabPage.TabIndex = 14;
			this.outgoingDomainKeysTabPage.Text = "DKIM for Outgoing Mail";
			this.outgoingDomainKeysTabPage.UseVisualStyleBackColor = true;
			// 
			// label20
			// 
			this.label20.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 12F, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label20.Location = new global::System.Drawing.Point(26, 46);
			this.label20.Name = "label20";
			this.label20.Size = new global::System.Drawing.Size(317, 57);
			this.label20.TabIndex = 1;
			this.label20.Text = "Outgoing mail DKIM settings have been moved to Security - DKIM";
			// 
			// outgoingDomainKeysTitleLabel
			// 
			this.outgoingDomainKeysTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.outgoingDomainKeysTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.outgoingDomainKeysTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.outgoingDomainKeysTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.outgoingDomainKeysTitleLabel.Name = "outgoingDomainKeysTitleLabel";
			this.outgoingDomainKeysTitleLabel.Size = new global::System.Drawing.Size(369, 19);
			this.outgoingDomainKeysTitleLabel.TabIndex = 0;
			this.outgoingDomainKeysTitleLabel.Text = "DKIM for Outgoing Mail";
			this.outgoingDomainKeysTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// incomingDomainKeysTabPage
			// 
			this.incomingDomainKeysTabPage.Controls.Add(this.checkDomainKeysCheckBox);
			this.incomingDomainKeysTabPage.Controls.Add(this.incomingDomainKeysTitleLabel);
			this.incomingDomainKeysTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.incomingDomainKeysTabPage.Name = "incomingDomainKeysTabPage";
			this.incomingDomainKeysTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.incomingDomainKeysTabPage.TabIndex = 15;
			this.incomingDomainKeysTabPage.Text = "DKIM Incoming Mail";
			this.incomingDomainKeysTabPage.UseVisualStyleBackColor = true;
			// 
			// checkDomainKeysCheckBox
			// 
			this.checkDomainKeysCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "CheckDomainKeys", true));
			this.checkDomainKeysCheckBox.Location = new global::System.Drawing.Point(9, 32);
			this.checkDomainKeysCheckBox.Name = "checkDomainKeysCheckBox";
			this.checkDomainKeysCheckBox.Size = new global::System.Drawing.Size(305, 36);
			this.checkDomainKeysCheckBox.TabIndex = 6;
			this.checkDomainKeysCheckBox.Text = "Enable";
			this.checkDomainKeysCheckBox.UseVisualStyleBackColor = true;
			// 
			// incomingDomainKeysTitleLabel
			// 
			this.incomingDomainKeysTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.incomingDomainKeysTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.incomingDomainKeysTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.incomingDomainKeysTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.incomingDomainKeysTitleLabel.Name = "incomingDomainKeysTitleLabel";
			this.incomingDomainKeysTitleLabel.Size = new global::System.Drawing.Size(369, 19);
			this.incomingDomainKeysTitleLabel.TabIndex = 5;
			this.incomingDomainKeysTitleLabel.Text = "DKIM for Incoming Mail";
			this.incomingDomainKeysTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// greylistingTabPage
			// 
			this.greylistingTabPage.Controls.Add(this.variableIPCheckBox);
			this.greylistingTabPage.Controls.Add(this.greylistingExceptionsTextBox);
			this.greylistingTabPage.Controls.Add(this.exceptionExamplesLabel);
			this.greylistingTabPage.Controls.Add(this.exceptionsLabel);
			this.greylistingTabPage.Controls.Add(this.resetGreylistingValuesButton);
			this.greylistingTabPage.Controls.Add(this.lifetimeNumericUpDown);
			this.greylistingTabPage.Controls.Add(this.lifetimeLabel);
			this.greylistingTabPage.Controls.Add(this.waitPeriodNumericUpDown);
			this.greylistingTabPage.Controls.Add(this.waitPeriodLabel);
			this.greylistingTabPage.Controls.Add(this.initialDelayNumericUpDown);
			this.greylistingTabPage.Controls.Add(this.initialDelayLabel);
			this.greylistingTabPage.Controls.Add(this.greylistingEnabledCheckBox);
			this.greylistingTabPage.Controls.Add(this.greyListingTitleLabel);
			this.greylistingTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.greylistingTabPage.Name = "greylistingTabPage";
			this.greylistingTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.greylistingTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.greylistingTabPage.TabIndex = 6;
			this.greylistingTabPage.Text = "Greylisting";
			this.greylistingTabPage.UseVisualStyleBackColor = true;
			// 
			// variableIPCheckBox
			// 
			this.variableIPCheckBox.AutoSize = true;
			this.variableIPCheckBox.Location = new global::System.Drawing.Point(11, 147);
			this.variableIPCheckBox.Name = "variableIPCheckBox";
			this.variableIPCheckBox.Size = new global::System.Drawing.Size(165, 17);
			this.variableIPCheckBox.TabIndex = 7;
			this.variableIPCheckBox.Text = "Allow \"variable\" IP addresses";
			this.variableIPCheckBox.UseVisualStyleBackColor = true;
			// 
			// greylistingExceptionsTextBox
			// 
			this.greylistingExceptionsTextBox.AcceptsReturn = true;
			this.greylistingExceptionsTextBox.Location = new global::System.Drawing.Point(159, 175);
			this.greylistingExceptionsTextBox.Multiline = true;
			this.greylistingExceptionsTextBox.Name = "greylistingExceptionsTextBox";
			this.greylistingExceptionsTextBox.Size = new global::System.Drawing.Size(184, 98);
			this.greylistingExceptionsTextBox.TabIndex = 10;
			this.greylistingExceptionsTextBox.WordWrap = false;
			// 
			// exceptionExamplesLabel
			// 
			this.exceptionExamplesLabel.Location = new global::System.Drawing.Point(6, 196);
			this.exceptionExamplesLabel.Name = "exceptionExamplesLabel";
			this.exceptionExamplesLabel.Size = new global::System.Drawing.Size(132, 59);
			this.exceptionExamplesLabel.TabIndex = 9;
			this.exceptionExamplesLabel.Text = "e.g.: user@domain.com   hotmail.com etc.";
			this.exceptionExamplesLabel.UseMnemonic = false;
			// 
			// exceptionsLabel
			// 
			this.exceptionsLabel.AutoSize = true;
			this.exceptionsLabel.Location = new global::System.Drawing.Point(6, 179);
			this.exceptionsLabel.Name = "exceptionsLabel";
			this.exceptionsLabel.Size = new global::System.Drawing.Size(126, 13);
			this.exceptionsLabel.TabIndex = 8;
			this.exceptionsLabel.Text = "Exceptions (one per line):";
			// 
			// resetGreylistingValuesButton
			// 
			this.resetGreylistingValuesButton.Location = new global::System.Drawing.Point(199, 287);
			this.resetGreylistingValuesButton.Name = "resetGreylistingValuesButton";
			this.resetGreylistingValuesButton.Size = new global::System.Drawing.Size(144, 23);
			this.resetGreylistingValuesButton.TabIndex = 11;
			this.resetGreylistingValuesButton.Text = "Reset Values to Defaults";
			this.resetGreylistingValuesButton.UseVisualStyleBackColor = true;
			this.resetGreylistingValuesButton.Click += new global::System.EventHandler(this.resetGreylistingValuesButton_Click);
			// 
			// lifetimeNumericUpDown
			// 
			this.lifetimeNumericUpDown.Location = new global::System.Drawing.Point(273, 120);
			this.lifetimeNumericUpDown.Maximum = new decimal(new int[] {
				32767,
				0,
				0,
				0});
			this.lifetimeNumericUpDown.Name = "lifetimeNumericUpDown";
			this.lifetimeNumericUpDown.Size = new global::System.Drawing.Size(70, 20);
			this.lifetimeNumericUpDown.TabIndex = 6;
			this.lifetimeNumericUpDown.TextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// lifetimeLabel
			// 
			this.lifetimeLabel.AutoSize = true;
			this.lifetimeLabel.Location = new global::System.Drawing.Point(6, 122);
			this.lifetimeLabel.Name = "lifetimeLabel";
			this.lifetimeLabel.Size = new global::System.Drawing.Size(193, 13);
			this.lifetimeLabel.TabIndex = 5;
			this.lifetimeLabel.Text = "Lifetime of auto-whitelisted triplet (days):";
			// 
			// waitPeriodNumericUpDown
			// 
			this.waitPeriodNumericUpDown.Location = new global::System.Drawing.Point(273, 89);
			this.waitPeriodNumericUpDown.Maximum = new decimal(new int[] {
				32767,
				0,
				0,
				0});
			this.waitPeriodNumericUpDown.Minimum = new decimal(new int[] {
				1,
				0,
				0,
				0});
			this.waitPeriodNumericUpDown.Name = "waitPeriodNumericUpDown";
			this.waitPeriodNumericUpDown.Size = new global::System.Drawing.Size(70, 20);
			this.waitPeriodNumericUpDown.TabIndex = 4;
			this.waitPeriodNumericUpDown.TextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
			this.waitPeriodNumericUpDown.Value = new decimal(new int[] {
				1,
				0,
				0,
				0});
			// 
			// waitPeriodLabel
			// 
			this.waitPeriodLabel.AutoSize = true;
			this.waitPeriodLabel.Location = new global::System.Drawing.Point(6, 91);
			this.waitPeriodLabel.Name = "waitPeriodLabel";
			this.waitPeriodLabel.Size = new global::System.Drawing.Size(190, 13);
			this.waitPeriodLabel.TabIndex = 3;
			this.waitPeriodLabel.Text = "Wait until \"known\" triplet returns (min.):";
			// 
			// initialDelayNumericUpDown
			// 
			this.initialDelayNumericUpDown.Location = new global::System.Drawing.Point(273, 58);
			this.initialDelayNumericUpDown.Maximum = new decimal(new int[] {
				32767,
				0,
				0,
				0});
			this.initialDelayNumericUpDown.Name = "initialDelayNumericUpDown";
			this.initialDelayNumericUpDown.Size = new global::System.Drawing.Size(70, 20);
			this.initialDelayNumericUpDown.TabIndex = 2;
			this.initialDelayNumericUpDown.TextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
			this.initialDelayNumericUpDown.Value = new decimal(new int[] {
				1,
				0,
				0,
				0});
			// 
			// initialDelayLabel
			// 
			this.initialDelayLabel.AutoSize = true;
			this.initialDelayLabel.Location = new global::System.Drawing.Point(6, 60);
			this.initialDelayLabel.Name = "initialDelayLabel";
			this.initialDelayLabel.Size = new global::System.Drawing.Size(240, 13);
			this.initialDelayLabel.TabIndex = 1;
			this.initialDelayLabel.Text = "Initial delay for preivously \"unknown\" triplet (min.):";
			// 
			// greylistingEnabledCheckBox
			// 
			this.greylistingEnabledCheckBox.AutoSize = true;
			this.greylistingEnabledCheckBox.Location = new global::System.Drawing.Point(6, 25);
			this.greylistingEnabledCheckBox.Name = "greylistingEnabledCheckBox";
			this.greylistingEnabledCheckBox.Size = new global::System.Drawing.Size(65, 17);
			this.greylistingEnabledCheckBox.TabIndex = 0;
			this.greylistingEnabledCheckBox.Text = "Enabled";
			this.greylistingEnabledCheckBox.UseVisualStyleBackColor = true;
			// 
			// greyListingTitleLabel
			// 
			this.greyListingTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.greyListingTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.greyListingTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.greyListingTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.greyListingTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.greyListingTitleLabel.Name = "greyListingTitleLabel";
			this.greyListingTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.greyListingTitleLabel.TabIndex = 4;
			this.greyListingTitleLabel.Text = "Greylisting";
			this.greyListingTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// reversePtrRecordsTabPage
			// 
			this.reversePtrRecordsTabPage.Controls.Add(this.ptrExceptionsTextBox);
			this.reversePtrRecordsTabPage.Controls.Add(this.ptrExceptionsLabel);
			this.reversePtrRecordsTabPage.Controls.Add(this.reversePtrMatchingInfoLabel);
			this.reversePtrRecordsTabPage.Controls.Add(this.requireReversePtrMatchingCheckBox);
			this.reversePtrRecordsTabPage.Controls.Add(this.requireReversePtrCheckBox);
			this.reversePtrRecordsTabPage.Controls.Add(this.reversePtrInfoLabel);
			this.reversePtrRecordsTabPage.Controls.Add(this.reversePtrRecordsTitleLabel);
			this.reversePtrRecordsTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.reversePtrRecordsTabPage.Name = "reversePtrRecordsTabPage";
			this.reversePtrRecordsTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.reversePtrRecordsTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.reversePtrRecordsTabPage.TabIndex = 7;
			this.reversePtrRecordsTabPage.Text = "Reverse PTR Records";
			this.reversePtrRecordsTabPage.UseVisualStyleBackColor = true;
			// 
			// ptrExceptionsTextBox
			// 
			this.ptrExceptionsTextBox.AcceptsReturn = true;
			this.ptrExceptionsTextBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Text", this.serverOptionsBindingSource, "PtrExceptions", true));
			this.ptrExceptionsTextBox.Location = new global::System.Drawing.Point(19, 203);
			this.ptrExceptionsTextBox.MaxLength = 1024;
			this.ptrExceptionsTextBox.Multiline = true;
			this.ptrExceptionsTextBox.Name = "ptrExceptionsTextBox";
			this.ptrExceptionsTextBox.Size = new global::System.Drawing.Size(143, 99);
			this.ptrExceptionsTextBox.TabIndex = 11;
			this.ptrExceptionsTextBox.WordWrap = false;
			// 
			// ptrExceptionsLabel
			// 
			this.ptrExceptionsLabel.AutoSize = true;
			this.ptrExceptionsLabel.Location = new global::System.Drawing.Point(16, 177);
			this.ptrExceptionsLabel.Name = "ptrExceptionsLabel";
			this.ptrExceptionsLabel.Size = new global::System.Drawing.Size(309, 13);
			this.ptrExceptionsLabel.TabIndex = 10;
			this.ptrExceptionsLabel.Text = "Do not check following IP addresses (Please enter one per line):";
			// 
			// reversePtrMatchingInfoLabel
			// 
			this.reversePtrMatchingInfoLabel.Location = new global::System.Drawing.Point(15, 83);
			this.reversePtrMatchingInfoLabel.Name = "reversePtrMatchingInfoLabel";
			this.reversePtrMatchingInfoLabel.Size = new global::System.Drawing.Size(335, 58);
			this.reversePtrMatchingInfoLabel.TabIndex = 9;
			this.reversePtrMatchingInfoLabel.Text = resources.GetString("reversePtrMatchingInfoLabel.Text");
			// 
			// requireReversePtrMatchingCheckBox
			// 
			this.requireReversePtrMatchingCheckBox.AutoSize = true;
			this.requireReversePtrMatchingCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "RequireReversePtrMatching", true));
			this.requireReversePtrMatchingCheckBox.Location = new global::System.Drawing.Point(19, 144);
			this.requireReversePtrMatchingCheckBox.Name = "requireReversePtrMatchingCheckBox";
			this.requireReversePtrMatchingCheckBox.Size = new global::System.Drawing.Size(172, 17);
			this.requireReversePtrMatchingCheckBox.TabIndex = 8;
			this.requireReversePtrMatchingCheckBox.Text = "Require reverse PTR matching";
			this.requireReversePtrMatchingCheckBox.UseVisualStyleBackColor = true;
			// 
			// requireReversePtrCheckBox
			// 
			this.requireReversePtrCheckBox.AutoSize = true;
			this.requireReversePtrCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "RequireReversePtr", true));
			this.requireReversePtrCheckBox.Location = new global::System.Drawing.Point(19, 63);
			this.requireReversePtrCheckBox.Name = "requireReversePtrCheckBox";
			this.requireReversePtrCheckBox.Size = new global::System.Drawing.Size(59, 17);
			this.requireReversePtrCheckBox.TabIndex = 7;
			this.requireReversePtrCheckBox.Text = "Enable";
			this.requireReversePtrCheckBox.UseVisualStyleBackColor = true;
			// 
			// reversePtrInfoLabel
			// 
			this.reversePtrInfoLabel.Location = new global::System.Drawing.Point(15, 33);
			this.reversePtrInfoLabel.Name = "reversePtrInfoLabel";
			this.reversePtrInfoLabel.Size = new global::System.Drawing.Size(336, 38);
			this.reversePtrInfoLabel.TabIndex = 6;
			this.reversePtrInfoLabel.Text = "If enabled, local delivery will be allowed only if the IP address of connecting s" +
	    "erver has reverse PTR entry";
			// 
			// reversePtrRecordsTitleLabel
			// 
			this.reversePtrRecordsTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.reversePtrRecordsTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.reversePtrRecordsTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.reversePtrRecordsTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.reversePtrRecordsTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.reversePtrRecordsTitleLabel.Name = "reversePtrRecordsTitleLabel";
			this.reversePtrRecordsTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.reversePtrRecordsTitleLabel.TabIndex = 5;
			this.reversePtrRecordsTitleLabel.Text = "Reverse PTR Records";
			this.reversePtrRecordsTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// dnsblTabPage
			// 
			this.dnsblTabPage.Controls.Add(this.linkLabel3);
			this.dnsblTabPage.Controls.Add(this.linkLabel2);
			this.dnsblTabPage.Controls.Add(this.linkLabel1);
			this.dnsblTabPage.Controls.Add(this.DnsblListView);
			this.dnsblTabPage.Controls.Add(this.checkReceivedHeadersCheckBox);
			this.dnsblTabPage.Controls.Add(this.dnsblTitleLabel);
			this.dnsblTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.dnsblTabPage.Name = "dnsblTabPage";
			this.dnsblTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.dnsblTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.dnsblTabPage.TabIndex = 8;
			this.dnsblTabPage.Text = "DNSBL";
			this.dnsblTabPage.UseVisualStyleBackColor = true;
			// 
			// linkLabel3
			// 
			this.linkLabel3.AutoSize = true;
			this.linkLabel3.Location = new global::System.Drawing.Point(287, 112);
			this.linkLabel3.Name = "linkLabel3";
			this.linkLabel3.Size = new global::System.Drawing.Size(38, 13);
			this.linkLabel3.TabIndex = 19;
			this.linkLabel3.TabStop = true;
			this.linkLabel3.Text = "Delete";
			this.linkLabel3.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel3_LinkClicked);
			// 
			// linkLabel2
			// 
			this.linkLabel2.AutoSize = true;
			this.linkLabel2.Location = new global::System.Drawing.Point(287, 74);
			this.linkLabel2.Name = "linkLabel2";
			this.linkLabel2.Size = new global::System.Drawing.Size(25, 13);
			this.linkLabel2.TabIndex = 18;
			this.linkLabel2.TabStop = true;
			this.linkLabel2.Text = "Edit";
			this.linkLabel2.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
			// 
			// linkLabel1
			// 
			this.linkLabel1.AutoSize = true;
			this.linkLabel1.Location = new global::System.Drawing.Point(287, 36);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new global::System.Drawing.Size(26, 13);
			this.linkLabel1.TabIndex = 17;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "Add";
			this.linkLabel1.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// DnsblListView
			// 
			this.DnsblListView.Columns.AddRange(new global::System.Windows.Forms.ColumnHeader[] {
				this.LookupDomainCH,
				this.EnabledCH});
			this.DnsblListView.FullRowSelect = true;
			this.DnsblListView.HeaderStyle = global::System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.DnsblListView.HideSelection = false;
			this.DnsblListView.Location = new global::System.Drawing.Point(9, 36);
			this.DnsblListView.Name = "DnsblListView";
			this.DnsblListView.Size = new global::System.Drawing.Size(246, 244);
			this.DnsblListView.TabIndex = 16;
			this.DnsblListView.UseCompatibleStateImageBehavior = false;
			this.DnsblListView.View = global::System.Windows.Forms.View.Details;
			// 
			// LookupDomainCH
			// 
			this.LookupDomainCH.Text = "Lookup Domain";
			this.LookupDomainCH.Width = 150;
			// 
			// EnabledCH
			// 
			this.EnabledCH.Text = "Status";
			this.EnabledCH.Width = 80;
			// 
			// checkReceivedHeadersCheckBox
			// 
			this.checkReceivedHeadersCheckBox.AutoSize = true;
			this.checkReceivedHeadersCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "CheckReceivedHeaders", true));
			this.checkReceivedHeadersCheckBox.Location = new global::System.Drawing.Point(9, 286);
			this.checkReceivedHeadersCheckBox.Name = "checkReceivedHeadersCheckBox";
			this.checkReceivedHeadersCheckBox.Size = new global::System.Drawing.Size(230, 17);
			this.checkReceivedHeadersCheckBox.TabIndex = 15;
			this.checkReceivedHeadersCheckBox.Text = "Check IP addresses in RECEIVED headers";
			this.checkReceivedHeadersCheckBox.UseVisualStyleBackColor = true;
			// 
			// dnsblTitleLabel
			// 
			this.dnsblTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.dnsblTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.dnsblTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.dnsblTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.dnsblTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.dnsblTitleLabel.Name = "dnsblTitleLabel";
			this.dnsblTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.dnsblTitleLabel.TabIndex = 6;
			this.dnsblTitleLabel.Text = "DNS Based Spam Databases (DNSBL)";
			this.dnsblTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// addressVerificationTab
			// 
			this.addressVerificationTab.Controls.Add(this.cacheExpiryUpDown);
			this.addressVerificationTab.Controls.Add(this.cacheExpiryLabel);
			this.addressVerificationTab.Controls.Add(this.cacheVerificationResultsCheckBox);
			this.addressVerificationTab.Controls.Add(this.validateWithServerCheckBox);
			this.addressVerificationTab.Controls.Add(this.blankIsOkCheckBox);
			this.addressVerificationTab.Controls.Add(this.onErrorValidCheckBox);
			this.addressVerificationTab.Controls.Add(this.enableCheckBox);
			this.addressVerificationTab.Controls.Add(this.addressVerificationTitleLabel);
			this.addressVerificationTab.Location = new global::System.Drawing.Point(4, 4);
			this.addressVerificationTab.Name = "addressVerificationTab";
			this.addressVerificationTab.Padding = new global::System.Windows.Forms.Padding(3);
			this.addressVerificationTab.Size = new global::System.Drawing.Size(369, 316);
			this.addressVerificationTab.TabIndex = 9;
			this.addressVerificationTab.Text = "Address Verification";
			this.addressVerificationTab.UseVisualStyleBackColor = true;
			// 
			// cacheExpiryUpDown
			// 
			this.cacheExpiryUpDown.DataBindings.Add(new global::System.Windows.Forms.Binding("Value", this.addrVerificationBindingSource, "CacheExpiry", true));
			this.cacheExpiryUpDown.Location = new global::System.Drawing.Point(156, 203);
			this.cacheExpiryUpDown.Maximum = new decimal(new int[] {
				32767,
				0,
				0,
				0});
			this.cacheExpiryUpDown.Name = "cacheExpiryUpDown";
			this.cacheExpiryUpDown.Size = new global::System.Drawing.Size(88, 20);
			this.cacheExpiryUpDown.TabIndex = 14;
			this.cacheExpiryUpDown.TextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// cacheExpiryLabel
			// 
			this.cacheExpiryLabel.AutoSize = true;
			this.cacheExpiryLabel.Location = new global::System.Drawing.Point(15, 205);
			this.cacheExpiryLabel.Name = "cacheExpiryLabel";
			this.cacheExpiryLabel.Size = new global::System.Drawing.Size(125, 13);
			this.cacheExpiryLabel.TabIndex = 13;
			this.cacheExpiryLabel.Text = "Cache Results for (days):";
			// 
			// cacheVerificationResultsCheckBox
			// 
			this.cacheVerificationResultsCheckBox.AutoSize = true;
			this.cacheVerificationResultsCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.addrVerificationBindingSource, "CacheResults", true));
			this.cacheVerificationResultsCheckBox.Location = new global::System.Drawing.Point(15, 171);
			this.cacheVerificationResultsCheckBox.Name = "cacheVerificationResultsCheckBox";
			this.cacheVerificationResultsCheckBox.Size = new global::System.Drawing.Size(150, 17);
			this.cacheVerificationResultsCheckBox.TabIndex = 12;
			this.cacheVerificationResultsCheckBox.Text = "Cache Verification Results";
			this.cacheVerificationResultsCheckBox.UseVisualStyleBackColor = true;
			// 
			// validateWithServerCheckBox
			// 
			this.validateWithServerCheckBox.AutoSize = true;
			this.validateWithServerCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.addrVerificationBindingSource, "ValidateWithServer", true));
			this.validateWithServerCheckBox.Location = new global::System.Drawing.Point(15, 137);
			this.validateWithServerCheckBox.Name = "validateWithServerCheckBox";
			this.validateWithServerCheckBox.Size = new global::System.Drawing.Size(202, 17);
			this.validateWithServerCheckBox.TabIndex = 11;
			this.validateWithServerCheckBox.Text = "Verify Addresses with Sender Domain";
			this.validateWithServerCheckBox.UseVisualStyleBackColor = true;
			// 
			// blankIsOkCheckBox
			// 
			this.blankIsOkCheckBox.AutoSize = true;
			this.blankIsOkCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.addrVerificationBindingSource, "BlankIsOk", true));
			this.blankIsOkCheckBox.Location = new global::System.Drawing.Point(15, 103);
			this.blankIsOkCheckBox.Name = "blankIsOkCheckBox";
			this.blankIsOkCheckBox.Size = new global::System.Drawing.Size(297, 17);
			this.blankIsOkCheckBox.TabIndex = 10;
			this.blankIsOkCheckBox.Text = "Accept Mail from Blank Addresses (required by standards)";
			this.blankIsOkCheckBox.UseVisualStyleBackColor = true;
			// 
			// onErrorValidCheckBox
			// 
			this.onErrorValidCheckBox.AutoSize = true;
			this.onErrorValidCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.addrVerificationBindingSource, "OnErrorValid", true));
			this.onErrorValidCheckBox.Location = new global::System.Drawing.Point(15, 69);
			this.onErrorValidCheckBox.Name = "onErrorValidCheckBox";
			this.onErrorValidCheckBox.Size = new global::System.Drawing.Size(242, 17);
			this.onErrorValidCheckBox.TabIndex = 9;
			this.onErrorValidCheckBox.Text = "On Connection Error, Assume Address is Valid";
			this.onErrorValidCheckBox.UseVisualStyleBackColor = true;
			// 
			// enableCheckBox
			// 
			this.enableCheckBox.AutoSize = true;
			this.enableCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.addrVerificationBindingSource, "Enable", true));
			this.enableCheckBox.Location = new global::System.Drawing.Point(15, 35);
			this.enableCheckBox.Name = "enableCheckBox";
			this.enableCheckBox.Size = new global::System.Drawing.Size(176, 17);
			this.enableCheckBox.TabIndex = 8;
			this.enableCheckBox.Text = "Verify \"MAIL FROM\" Addresses";
			this.enableCheckBox.UseVisualStyleBackColor = true;
			// 
			// addressVerificationTitleLabel
			// 
			this.addressVerificationTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.addressVerificationTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.addressVerificationTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.addressVerificationTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.addressVerificationTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.addressVerificationTitleLabel.Name = "addressVerificationTitleLabel";
			this.addressVerificationTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.addressVerificationTitleLabel.TabIndex = 7;
			this.addressVerificationTitleLabel.Text = "Address Verification";
			this.addressVerificationTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// resultsCacheTabPage
			// 
			this.resultsCacheTabPage.Controls.Add(this.DeleteCacheLabel);
			this.resultsCacheTabPage.Controls.Add(this.EditCacheLabel);
			this.resultsCacheTabPage.Controls.Add(this.AddCacheLabel);
			this.resultsCacheTabPage.Controls.Add(this.CacheListView);
			this.resultsCacheTabPage.Controls.Add(this.resultsCacheTitleLabel);
			this.resultsCacheTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.resultsCacheTabPage.Name = "resultsCacheTabPage";
			this.resultsCacheTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.resultsCacheTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.resultsCacheTabPage.TabIndex = 10;
			this.resultsCacheTabPage.Text = "Results Cache";
			this.resultsCacheTabPage.UseVisualStyleBackColor = true;
			// 
			// DeleteCacheLabel
			// 
			this.DeleteCacheLabel.AutoSize = true;
			this.DeleteCacheLabel.Location = new global::System.Drawing.Point(175, 292);
			this.DeleteCacheLabel.Name = "DeleteCacheLabel";
			this.DeleteCacheLabel.Size = new global::System.Drawing.Size(38, 13);
			this.DeleteCacheLabel.TabIndex = 12;
			this.DeleteCacheLabel.TabStop = true;
			this.DeleteCacheLabel.Text = "Delete";
			this.DeleteCacheLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.DeleteCacheLabel_LinkClicked);
			// 
			// EditCacheLabel
			// 
			this.EditCacheLabel.AutoSize = true;
			this.EditCacheLabel.Location = new global::System.Drawing.Point(91, 292);
			this.EditCacheLabel.Name = "EditCacheLabel";
			this.EditCacheLabel.Size = new global::System.Drawing.Size(25, 13);
			this.EditCacheLabel.TabIndex = 11;
			this.EditCacheLabel.TabStop = true;
			this.EditCacheLabel.Text = "Edit";
			this.EditCacheLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.EditCacheLabel_LinkClicked);
			// 
			// AddCacheLabel
			// 
			this.AddCacheLabel.AutoSize = true;
			this.AddCacheLabel.Location = new global::System.Drawing.Point(7, 292);
			this.AddCacheLabel.Name = "AddCacheLabel";
			this.AddCacheLabel.Size = new global::System.Drawing.Size(26, 13);
			this.AddCacheLabel.TabIndex = 10;
			this.AddCacheLabel.TabStop = true;
			this.AddCacheLabel.Text = "Add";
			this.AddCacheLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.AddCacheLabel_LinkClicked);
			// 
			// CacheListView
			// 
			this.CacheListView.Columns.AddRange(new global::System.Windows.Forms.ColumnHeader[] {
				this.columnHeader5,
				this.columnHeader6,
				this.columnHeader7});
			this.CacheListView.FullRowSelect = true;
			this.CacheListView.HeaderStyle = global::System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.CacheListView.HideSelection = false;
			this.CacheListView.Location = new global::System.Drawing.Point(7, 26);
			this.CacheListView.Name = "CacheListView";
			this.CacheListView.Size = new global::System.Drawing.Size(355, 263);
			this.CacheListView.TabIndex = 9;
			this.CacheListView.UseCompatibleStateImageBehavior = false;
			this.CacheListView.View = global::System.Windows.Forms.View.Details;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Email Address";
			this.columnHeader5.Width = 120;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Result";
			this.columnHeader6.Width = 100;
			// 
			// columnHeader7
			// 
			this.columnHeader7.Text = "Expires";
			this.columnHeader7.Width = 120;
			// 
			// resultsCacheTitleLabel
			// 
			this.resultsCacheTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.resultsCacheTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.resultsCacheTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.resultsCacheTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.resultsCacheTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.resultsCacheTitleLabel.Name = "resultsCacheTitleLabel";
			this.resultsCacheTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.resultsCacheTitleLabel.TabIndex = 8;
			this.resultsCacheTitleLabel.Text = "Results Cache";
			this.resultsCacheTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// autoLockoutTabPage
			// 
			this.autoLockoutTabPage.Controls.Add(this.allowPingingCheckBox);
			this.autoLockoutTabPage.Controls.Add(this.enableLockout);
			this.autoLockoutTabPage.Controls.Add(this.label8);
			this.autoLockoutTabPage.Controls.Add(this.label9);
			this.autoLockoutTabPage.Controls.Add(this.lockoutPeriodNumericUpDown);
			this.autoLockoutTabPage.Controls.Add(this.label10);
			this.autoLockoutTabPage.Controls.Add(this.periodNumericUpDown);
			this.autoLockoutTabPage.Controls.Add(this.label11);
			this.autoLockoutTabPage.Controls.Add(this.errorsCountNumericUpDown);
			this.autoLockoutTabPage.Controls.Add(this.label12);
			this.autoLockoutTabPage.Controls.Add(this.autoLockoutTitleLabel);
			this.autoLockoutTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.autoLockoutTabPage.Name = "autoLockoutTabPage";
			this.autoLockoutTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.autoLockoutTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.autoLockoutTabPage.TabIndex = 11;
			this.autoLockoutTabPage.Text = "Auto Lockout";
			this.autoLockoutTabPage.UseVisualStyleBackColor = true;
			// 
			// allowPingingCheckBox
			// 
			this.allowPingingCheckBox.AutoSize = true;
			this.allowPingingCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "AllowPinging", true));
			this.allowPingingCheckBox.Location = new global::System.Drawing.Point(18, 168);
			this.allowPingingCheckBox.Name = "allowPingingCheckBox";
			this.allowPingingCheckBox.Size = new global::System.Drawing.Size(161, 17);
			this.allowPingingCheckBox.TabIndex = 19;
			this.allowPingingCheckBox.Text = "Do not lock out for \"pinging\"";
			this.allowPingingCheckBox.UseVisualStyleBackColor = true;
			// 
			// enableLockout
			// 
			this.enableLockout.AutoSize = true;
			this.enableLockout.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "EnableLockout", true));
			this.enableLockout.Location = new global::System.Drawing.Point(15, 25);
			this.enableLockout.Name = "enableLockout";
			this.enableLockout.Size = new global::System.Drawing.Size(59, 17);
			this.enableLockout.TabIndex = 10;
			this.enableLockout.Text = "Enable";
			this.enableLockout.UseVisualStyleBackColor = true;
			this.enableLockout.CheckedChanged += new global::System.EventHandler(this.EnableLockout_CheckedChanged);
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new global::System.Drawing.Point(15, 90);
			this.label8.Name = "label8";
			this.label8.Size = new global::System.Drawing.Size(73, 13);
			this.label8.TabIndex = 15;
			this.label8.Text = "minute period,";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new global::System.Drawing.Point(97, 125);
			this.label9.Name = "label9";
			this.label9.Size = new global::System.Drawing.Size(46, 13);
			this.label9.TabIndex = 18;
			this.label9.Text = "minutes.";
			// 
			// lockoutPeriodNumericUpDown
			// 
			this.lockoutPeriodNumericUpDown.DataBindings.Add(new global::System.Windows.Forms.Binding("Value", this.serverOptionsBindingSource, "LockoutPeriod", true));
			this.lockoutPeriodNumericUpDown.Location = new global::System.Drawing.Point(18, 123);
			this.lockoutPeriodNumericUpDown.Maximum = new decimal(new int[] {
				32767,
				0,
				0,
				0});
			this.lockoutPeriodNumericUpDown.Name = "lockoutPeriodNumericUpDown";
			this.lockoutPeriodNumericUpDown.Size = new global::System.Drawing.Size(66, 20);
			this.lockoutPeriodNumericUpDown.TabIndex = 17;
			this.lockoutPeriodNumericUpDown.TextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new global::System.Drawing.Point(94, 90);
			this.label10.Name = "label10";
			this.label10.Size = new global::System.Drawing.Size(131, 13);
			this.label10.TabIndex = 16;
			this.label10.Text = "lock out the IP address for";
			// 
			// periodNumericUpDown
			// 
			this.periodNumericUpDown.DataBindings.Add(new global::System.Windows.Forms.Binding("Value", this.serverOptionsBindingSource, "LockoutGracePeriod", true));
			this.periodNumericUpDown.Location = new global::System.Drawing.Point(229, 55);
			this.periodNumericUpDown.Maximum = new decimal(new int[] {
				32767,
				0,
				0,
				0});
			this.periodNumericUpDown.Name = "periodNumericUpDown";
			this.periodNumericUpDown.Size = new global::System.Drawing.Size(66, 20);
			this.periodNumericUpDown.TabIndex = 14;
			this.periodNumericUpDown.TextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new global::System.Drawing.Point(165, 57);
			this.label11.Name = "label11";
			this.label11.Size = new global::System.Drawing.Size(53, 13);
			this.label11.TabIndex = 13;
			this.label11.Text = "errors in a";
			// 
			// errorsCountNumericUpDown
			// 
			this.errorsCountNumericUpDown.DataBindings.Add(new global::System.Windows.Forms.Binding("Value", this.serverOptionsBindingSource, "LockoutErrorsCount", true));
			this.errorsCountNumericUpDown.Location = new global::System.Drawing.Point(79, 55);
			this.errorsCountNumericUpDown.Maximum = new decimal(new int[] {
				32767,
				0,
				0,
				0});
			this.errorsCountNumericUpDown.Minimum = new decimal(new int[] {
				1,
				0,
				0,
				0});
			this.errorsCountNumericUpDown.Name = "errorsCountNumericUpDown";
			this.errorsCountNumericUpDown.Size = new global::System.Drawing.Size(64, 20);
			this.errorsCountNumericUpDown.TabIndex = 12;
			this.errorsCountNumericUpDown.TextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
			this.errorsCountNumericUpDown.Value = new decimal(new int[] {
				1,
				0,
				0,
				0});
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new global::System.Drawing.Point(15, 57);
			this.label12.Name = "label12";
			this.label12.Size = new global::System.Drawing.Size(58, 13);
			this.label12.TabIndex = 11;
			this.label12.Text = "If there are";
			// 
			// autoLockoutTitleLabel
			// 
			this.autoLockoutTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.autoLockoutTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.autoLockoutTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.autoLockoutTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.autoLockoutTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.autoLockoutTitleLabel.Name = "autoLockoutTitleLabel";
			this.autoLockoutTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.autoLockoutTitleLabel.TabIndex = 9;
			this.autoLockoutTitleLabel.Text = "Auto Lockout";
			this.autoLockoutTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lockoutDatabaseTabPage
			// 
			this.lockoutDatabaseTabPage.Controls.Add(this.DeleteLockoutLabel);
			this.lockoutDatabaseTabPage.Controls.Add(this.EditLockoutLabel);
			this.lockoutDatabaseTabPage.Controls.Add(this.AddLockoutLabel);
			this.lockoutDatabaseTabPage.Controls.Add(this.LockoutListView);
			this.lockoutDatabaseTabPage.Controls.Add(this.lockoutDatabaseTitleLabel);
			this.lockoutDatabaseTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.lockoutDatabaseTabPage.Name = "lockoutDatabaseTabPage";
			this.lockoutDatabaseTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.lockoutDatabaseTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.lockoutDatabaseTabPage.TabIndex = 12;
			this.lockoutDatabaseTabPage.Text = "Lockout Database";
			this.lockoutDatabaseTabPage.UseVisualStyleBackColor = true;
			// 
			// DeleteLockoutLabel
			// 
			this.DeleteLockoutLabel.AutoSize = true;
			this.DeleteLockoutLabel.Location = new global::System.Drawing.Point(317, 100);
			this.DeleteLockoutLabel.Name = "DeleteLockoutLabel";
			this.DeleteLockoutLabel.Size = new global::System.Drawing.Size(38, 13);
			this.DeleteLockoutLabel.TabIndex = 13;
			this.DeleteLockoutLabel.TabStop = true;
			this.DeleteLockoutLabel.Text = "Delete";
			this.DeleteLockoutLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.DeleteLockoutLabel_LinkClicked);
			// 
			// EditLockoutLabel
			// 
			this.EditLockoutLabel.AutoSize = true;
			this.EditLockoutLabel.Location = new global::System.Drawing.Point(317, 63);
			this.EditLockoutLabel.Name = "EditLockoutLabel";
			this.EditLockoutLabel.Size = new global::System.Drawing.Size(25, 13);
			this.EditLockoutLabel.TabIndex = 12;
			this.EditLockoutLabel.TabStop = true;
			this.EditLockoutLabel.Text = "Edit";
			this.EditLockoutLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.EditLockoutLabel_LinkClicked);
			// 
			// AddLockoutLabel
			// 
			this.AddLockoutLabel.AutoSize = true;
			this.AddLockoutLabel.Location = new global::System.Drawing.Point(317, 26);
			this.AddLockoutLabel.Name = "AddLockoutLabel";
			this.AddLockoutLabel.Size = new global::System.Drawing.Size(26, 13);
			this.AddLockoutLabel.TabIndex = 11;
			this.AddLockoutLabel.TabStop = true;
			this.AddLockoutLabel.Text = "Add";
			this.AddLockoutLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.AddLockoutLabel_LinkClicked);
			// 
			// LockoutListView
			// 
			this.LockoutListView.Columns.AddRange(new global::System.Windows.Forms.ColumnHeader[] {
				this.columnHeader2,
				this.columnHeader4});
			this.LockoutListView.FullRowSelect = true;
			this.LockoutListView.HeaderStyle = global::System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.LockoutListView.HideSelection = false;
			this.LockoutListView.Location = new global::System.Drawing.Point(7, 26);
			this.LockoutListView.Name = "LockoutListView";
			this.LockoutListView.Size = new global::System.Drawing.Size(293, 284);
			this.LockoutListView.TabIndex = 10;
			this.LockoutListView.UseCompatibleStateImageBehavior = false;
			this.LockoutListView.View = global::System.Windows.Forms.View.Details;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "IP Address";
			this.columnHeader2.Width = 125;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Expires";
			this.columnHeader4.Width = 160;
			// 
			// lockoutDatabaseTitleLabel
			// 
			this.lockoutDatabaseTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.lockoutDatabaseTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.lockoutDatabaseTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lockoutDatabaseTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.lockoutDatabaseTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.lockoutDatabaseTitleLabel.Name = "lockoutDatabaseTitleLabel";
			this.lockoutDatabaseTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.lockoutDatabaseTitleLabel.TabIndex = 9;
			this.lockoutDatabaseTitleLabel.Text = "Lockout Database";
			this.lockoutDatabaseTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// geoIPTabPage
			// 
			this.geoIPTabPage.Controls.Add(this.GeoIpWebCheckBox);
			this.geoIPTabPage.Controls.Add(this.GeoIpPOP3CheckBox);
			this.geoIPTabPage.Controls.Add(this.GeoIpImapCheckBox);
			this.geoIPTabPage.Controls.Add(this.GeoIpSecSmtpCheckBox);
			this.geoIPTabPage.Controls.Add(this.GeoIpSmtpCheckBox);
			this.geoIPTabPage.Controls.Add(this.label1);
			this.geoIPTabPage.Controls.Add(this.geoIpEyeCheckBox);
			this.geoIPTabPage.Controls.Add(this.testGeolocationLinkLabel);
			this.geoIPTabPage.Controls.Add(this.label21);
			this.geoIPTabPage.Controls.Add(this.useSecureGeolocationCheckBox);
			this.geoIPTabPage.Controls.Add(this.geoLocationLinkLabel);
			this.geoIPTabPage.Controls.Add(this.geolocationAPIKeyEdit);
			this.geoIPTabPage.Controls.Add(this.label19);
			this.geoIPTabPage.Controls.Add(this.countryListLabel);
			this.geoIPTabPage.Controls.Add(this.countryListTextBox);
			this.geoIPTabPage.Controls.Add(this.excludeCountriesComboBox);
			this.geoIPTabPage.Controls.Add(this.includeFromCountryHeaderCheckBox);
			this.geoIPTabPage.Controls.Add(this.geoIPTitleLabel);
			this.geoIPTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.geoIPTabPage.Name = "geoIPTabPage";
			this.geoIPTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.geoIPTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.geoIPTabPage.TabIndex = 13;
			this.geoIPTabPage.Text = "GeoIP";
			this.geoIPTabPage.UseVisualStyleBackColor = true;
			// 
			// GeoIpWebCheckBox
			// 
			this.GeoIpWebCheckBox.AutoSize = true;
			this.GeoIpWebCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "GeoIpWeb", true));
			this.GeoIpWebCheckBox.Location = new global::System.Drawing.Point(241, 269);
			this.GeoIpWebCheckBox.Name = "GeoIpWebCheckBox";
			this.GeoIpWebCheckBox.Size = new global::System.Drawing.Size(49, 17);
			this.GeoIpWebCheckBox.TabIndex = 16;
			this.GeoIpWebCheckBox.Text = "Web";
			this.GeoIpWebCheckBox.UseVisualStyleBackColor = true;
			// 
			// GeoIpPOP3CheckBox
			// 
			this.GeoIpPOP3CheckBox.AutoSize = true;
			this.GeoIpPOP3CheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "GeoIpPop3", true));
			this.GeoIpPOP3CheckBox.Location = new global::System.Drawing.Point(142, 269);
			this.GeoIpPOP3CheckBox.Name = "GeoIpPOP3CheckBox";
			this.GeoIpPOP3CheckBox.Size = new global::System.Drawing.Size(54, 17);
			this.GeoIpPOP3CheckBox.TabIndex = 15;
			this.GeoIpPOP3CheckBox.Text = "POP3";
			this.GeoIpPOP3CheckBox.UseVisualStyleBackColor = true;
			// 
			// GeoIpImapCheckBox
			// 
			this.GeoIpImapCheckBox.AutoSize = true;
			this.GeoIpImapCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "GeoIpImap", true));
			this.GeoIpImapCheckBox.Location = new global::System.Drawing.Point(9, 269);
			this.GeoIpImapCheckBox.Name = "GeoIpImapCheckBox";
			this.GeoIpImapCheckBox.Size = new global::System.Drawing.Size(52, 17);
			this.GeoIpImapCheckBox.TabIndex = 14;
			this.GeoIpImapCheckBox.Text = "IMAP";
			this.GeoIpImapCheckBox.UseVisualStyleBackColor = true;
			// 
			// GeoIpSecSmtpCheckBox
			// 
			this.GeoIpSecSmtpCheckBox.AutoSize = true;
			this.GeoIpSecSmtpCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "GeoIpSecSmtp", true));
			this.GeoIpSecSmtpCheckBox.Location = new global::System.Drawing.Point(142, 245);
			this.GeoIpSecSmtpCheckBox.Name = "GeoIpSecSmtpCheckBox";
			this.GeoIpSecSmtpCheckBox.Size = new global::System.Drawing.Size(110, 17);
			this.GeoIpSecSmtpCheckBox.TabIndex = 13;
			this.GeoIpSecSmtpCheckBox.Text = "Secondary SMTP";
			this.GeoIpSecSmtpCheckBox.UseVisualStyleBackColor = true;
			// 
			// GeoIpSmtpCheckBox
			// 
			this.GeoIpSmtpCheckBox.AutoSize = true;
			this.GeoIpSmtpCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "GeoIpSmtp", true));
			this.GeoIpSmtpCheckBox.Location = new global::System.Drawing.Point(9, 245);
			this.GeoIpSmtpCheckBox.Name = "GeoIpSmtpCheckBox";
			this.GeoIpSmtpCheckBox.Size = new global::System.Drawing.Size(93, 17);
			this.GeoIpSmtpCheckBox.TabIndex = 12;
			this.GeoIpSmtpCheckBox.Text = "Primary SMTP";
			this.GeoIpSmtpCheckBox.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new global::System.Drawing.Point(10, 229);
			this.label1.Name = "label1";
			this.label1.Size = new global::System.Drawing.Size(171, 13);
			this.label1.TabIndex = 10;
			this.label1.Text = "Apply to the following connections:";
			// 
			// geoIpEyeCheckBox
			// 
			this.geoIpEyeCheckBox.Appearance = global::System.Windows.Forms.Appearance.Button;
			this.geoIpEyeCheckBox.AutoSize = true;
			this.geoIpEyeCheckBox.FlatStyle = global::System.Windows.Forms.FlatStyle.Popup;
			this.geoIpEyeCheckBox.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.geoIpEyeCheckBox.Location = new global::System.Drawing.Point(333, 34);
			this.geoIpEyeCheckBox.Name = "geoIpEyeCheckBox";
			this.geoIpEyeCheckBox.Size = new global::System.Drawing.Size(30, 23);
			this.geoIpEyeCheckBox.TabIndex = 2;
			this.geoIpEyeCheckBox.Text = "👁";
			this.geoIpEyeCheckBox.UseVisualStyleBackColor = true;
			this.geoIpEyeCheckBox.CheckedChanged += new global::System.EventHandler(this.geoIpEyeCheckBox_CheckedChanged);
			// 
			// testGeolocationLinkLabel
			// 
			this.testGeolocationLinkLabel.AutoSize = true;
			this.testGeolocationLinkLabel.Location = new global::System.Drawing.Point(289, 93);
			this.testGeolocationLinkLabel.Name = "testGeolocationLinkLabel";
			this.testGeolocationLinkLabel.Size = new global::System.Drawing.Size(28, 13);
			this.testGeolocationLinkLabel.TabIndex = 6;
			this.testGeolocationLinkLabel.TabStop = true;
			this.testGeolocationLinkLabel.Text = "Test";
			this.testGeolocationLinkLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.testGeolocationLinkLabel_LinkClicked);
			// 
			// label21
			// 
			this.label21.AutoSize = true;
			this.label21.Location = new global::System.Drawing.Point(28, 103);
			this.label21.Name = "label21";
			this.label21.Size = new global::System.Drawing.Size(234, 13);
			this.label21.TabIndex = 5;
			this.label21.Text = "avalable only for premium unlimited subscribtions";
			// 
			// useSecureGeolocationCheckBox
			// 
			this.useSecureGeolocationCheckBox.AutoSize = true;
			this.useSecureGeolocationCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "GeolocationSecure", true));
			this.useSecureGeolocationCheckBox.Location = new global::System.Drawing.Point(8, 84);
			this.useSecureGeolocationCheckBox.Name = "useSecureGeolocationCheckBox";
			this.useSecureGeolocationCheckBox.Size = new global::System.Drawing.Size(256, 17);
			this.useSecureGeolocationCheckBox.TabIndex = 4;
			this.useSecureGeolocationCheckBox.Text = "Use secure connections for Geolocation lookups";
			this.useSecureGeolocationCheckBox.UseVisualStyleBackColor = true;
			// 
			// geoLocationLinkLabel
			// 
			this.geoLocationLinkLabel.AutoSize = true;
			this.geoLocationLinkLabel.LinkArea = new global::System.Windows.Forms.LinkArea(25, 34);
			this.geoLocationLinkLabel.Location = new global::System.Drawing.Point(12, 64);
			this.geoLocationLinkLabel.Name = "geoLocationLinkLabel";
			this.geoLocationLinkLabel.Size = new global::System.Drawing.Size(308, 17);
			this.geoLocationLinkLabel.TabIndex = 3;
			this.geoLocationLinkLabel.TabStop = true;
			this.geoLocationLinkLabel.Text = "Obtain your API key from IP address to Geolocation web site";
			this.geoLocationLinkLabel.UseCompatibleTextRendering = true;
			this.geoLocationLinkLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.geoLocationLinkLabel_LinkClicked);
			// 
			// geolocationAPIKeyEdit
			// 
			this.geolocationAPIKeyEdit.DataBindings.Add(new global::System.Windows.Forms.Binding("Text", this.serverOptionsBindingSource, "GeolocationAPIKey", true));
			this.geolocationAPIKeyEdit.Location = new global::System.Drawing.Point(142, 36);
			this.geolocationAPIKeyEdit.Name = "geolocationAPIKeyEdit";
			this.geolocationAPIKeyEdit.PasswordChar = '●';
			this.geolocationAPIKeyEdit.Size = new global::System.Drawing.Size(188, 20);
			this.geolocationAPIKeyEdit.TabIndex = 1;
			// 
			// label19
			// 
			this.label19.AutoSize = true;
			this.label19.Location = new global::System.Drawing.Point(6, 40);
			this.label19.Name = "label19";
			this.label19.Size = new global::System.Drawing.Size(130, 13);
			this.label19.TabIndex = 0;
			this.label19.Text = "IP to Geolocation API Key";
			// 
			// countryListLabel
			// 
			this.countryListLabel.LinkArea = new global::System.Windows.Forms.LinkArea(29, 22);
			this.countryListLabel.Location = new global::System.Drawing.Point(6, 159);
			this.countryListLabel.Name = "countryListLabel";
			this.countryListLabel.Size = new global::System.Drawing.Size(345, 35);
			this.countryListLabel.TabIndex = 8;
			this.countryListLabel.TabStop = true;
			this.countryListLabel.Text = "(use comma-separated list of ISO 3166 Country Codes, Alpha-2 codes, e.g CA, US," +
	    " FR. Use -- for unknown):";
			this.countryListLabel.UseCompatibleTextRendering = true;
			this.countryListLabel.VisitedLinkColor = global::System.Drawing.Color.Blue;
			this.countryListLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.countryListLabel_LinkClicked);
			// 
			// countryListTextBox
			// 
			this.countryListTextBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Text", this.serverOptionsBindingSource, "countryList", true));
			this.countryListTextBox.Location = new global::System.Drawing.Point(6, 196);
			this.countryListTextBox.Name = "countryListTextBox";
			this.countryListTextBox.Size = new global::System.Drawing.Size(312, 20);
			this.countryListTextBox.TabIndex = 9;
			// 
			// excludeCountriesComboBox
			// 
			this.excludeCountriesComboBox.DataBindings.Add(new global::System.Windows.Forms.Binding("SelectedIndex", this.serverOptionsBindingSource, "excludeCountries", true));
			this.excludeCountriesComboBox.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.excludeCountriesComboBox.FormattingEnabled = true;
			this.excludeCountriesComboBox.Items.AddRange(new object[] {
				"Reject all connections from following countries",
				"Accept connections only from following countries"});
			this.excludeCountriesComboBox.Location = new global::System.Drawing.Point(6, 128);
			this.excludeCountriesComboBox.Name = "excludeCountriesComboBox";
			this.excludeCountriesComboBox.Size = new global::System.Drawing.Size(315, 21);
			this.excludeCountriesComboBox.TabIndex = 7;
			// 
			// includeFromCountryHeaderCheckBox
			// 
			this.includeFromCountryHeaderCheckBox.AutoSize = true;
			this.includeFromCountryHeaderCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "IncludeFromCountryHeader", true));
			this.includeFromCountryHeaderCheckBox.Location = new global::System.Drawing.Point(9, 293);
			this.includeFromCountryHeaderCheckBox.Name = "includeFromCountryHeaderCheckBox";
			this.includeFromCountryHeaderCheckBox.Size = new global::System.Drawing.Size(176, 17);
			this.includeFromCountryHeaderCheckBox.TabIndex = 17;
			this.includeFromCountryHeaderCheckBox.Text = "Include X-FromCountry Headers";
			this.includeFromCountryHeaderCheckBox.UseVisualStyleBackColor = true;
			// 
			// geoIPTitleLabel
			// 
			this.geoIPTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.geoIPTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.geoIPTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.geoIPTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.geoIPTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.geoIPTitleLabel.Name = "geoIPTitleLabel";
			this.geoIPTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.geoIPTitleLabel.TabIndex = 10;
			this.geoIPTitleLabel.Text = "IP to Geolocation";
			this.geoIPTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// spamAssassinTabPage
			// 
			this.spamAssassinTabPage.Controls.Add(this.numericUpDown1);
			this.spamAssassinTabPage.Controls.Add(this.label18);
			this.spamAssassinTabPage.Controls.Add(this.alwaysDeliverCheckBox);
			this.spamAssassinTabPage.Controls.Add(this.saRejectSpamActionComboBox);
			this.spamAssassinTabPage.Controls.Add(this.saRejectSpamActionLabel);
			this.spamAssassinTabPage.Controls.Add(this.testLinkLabel);
			this.spamAssassinTabPage.Controls.Add(this.saPortUpDown);
			this.spamAssassinTabPage.Controls.Add(this.saPortLabel);
			this.spamAssassinTabPage.Controls.Add(this.saServerTextBox);
			this.spamAssassinTabPage.Controls.Add(this.saServerLabel);
			this.spamAssassinTabPage.Controls.Add(this.saEnabledCheckBox);
			this.spamAssassinTabPage.Controls.Add(this.spamAssassinTitleLabel);
			this.spamAssassinTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.spamAssassinTabPage.Name = "spamAssassinTabPage";
			this.spamAssassinTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.spamAssassinTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.spamAssassinTabPage.TabIndex = 20;
			this.spamAssassinTabPage.Text = "SpamAssassin";
			this.spamAssassinTabPage.UseVisualStyleBackColor = true;
			// 
			// numericUpDown1
			// 
			this.numericUpDown1.DataBindings.Add(new global::System.Windows.Forms.Binding("Value", this.saBindingSource, "MaxSize", true));
			this.numericUpDown1.Location = new global::System.Drawing.Point(216, 201);
			this.numericUpDown1.Maximum = new decimal(new int[] {
				32767,
				0,
				0,
				0});
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Size = new global::System.Drawing.Size(120, 20);
			this.numericUpDown1.TabIndex = 25;
			this.numericUpDown1.TextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label18
			// 
			this.label18.Location = new global::System.Drawing.Point(3, 201);
			this.label18.Name = "label18";
			this.label18.Size = new global::System.Drawing.Size(211, 35);
			this.label18.TabIndex = 24;
			this.label18.Text = "Bypass SpamAssassin if size is larger than this value (KB, 0=never bypass):";
			// 
			// alwaysDeliverCheckBox
			// 
			this.alwaysDeliverCheckBox.AutoSize = true;
			this.alwaysDeliverCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.saBindingSource, "DeliverProcessed", true));
			this.alwaysDeliverCheckBox.Location = new global::System.Drawing.Point(9, 167);
			this.alwaysDeliverCheckBox.Name = "alwaysDeliverCheckBox";
			this.alwaysDeliverCheckBox.Size = new global::System.Drawing.Size(251, 17);
			this.alwaysDeliverCheckBox.TabIndex = 23;
			this.alwaysDeliverCheckBox.Text = "Always include SpamAssassing processing data";
			this.alwaysDeliverCheckBox.UseVisualStyleBackColor = true;
			// 
			// saRejectSpamActionComboBox
			// 
			this.saRejectSpamActionComboBox.DataBindings.Add(new global::System.Windows.Forms.Binding("SelectedIndex", this.saBindingSource, "RejectSpamAction", true));
			this.saRejectSpamActionComboBox.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.saRejectSpamActionComboBox.FormattingEnabled = true;
			this.saRejectSpamActionComboBox.Items.AddRange(new object[] {
				"Overwrite subject line",
				"Place to \"Spam\" folder",
				"Reject mail",
				"Leave processing to SpamAssassin"});
			this.saRejectSpamActionComboBox.Location = new global::System.Drawing.Point(140, 122);
			this.saRejectSpamActionComboBox.Name = "saRejectSpamActionComboBox";
			this.saRejectSpamActionComboBox.Size = new global::System.Drawing.Size(196, 21);
			this.saRejectSpamActionComboBox.TabIndex = 22;
			// 
			// saRejectSpamActionLabel
			// 
			this.saRejectSpamActionLabel.AutoSize = true;
			this.saRejectSpamActionLabel.Location = new global::System.Drawing.Point(9, 125);
			this.saRejectSpamActionLabel.Name = "saRejectSpamActionLabel";
			this.saRejectSpamActionLabel.Size = new global::System.Drawing.Size(128, 13);
			this.saRejectSpamActionLabel.TabIndex = 21;
			this.saRejectSpamActionLabel.Text = "When spam is detected...";
			// 
			// testLinkLabel
			// 
			this.testLinkLabel.AutoSize = true;
			this.testLinkLabel.Location = new global::System.Drawing.Point(156, 91);
			this.testLinkLabel.Name = "testLinkLabel";
			this.testLinkLabel.Size = new global::System.Drawing.Size(28, 13);
			this.testLinkLabel.TabIndex = 20;
			this.testLinkLabel.TabStop = true;
			this.testLinkLabel.Text = "Test";
			this.testLinkLabel.VisitedLinkColor = global::System.Drawing.Color.Blue;
			this.testLinkLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.testLinkLabel_LinkClicked);
			// 
			// saPortUpDown
			// 
			this.saPortUpDown.DataBindings.Add(new global::System.Windows.Forms.Binding("Value", this.saBindingSource, "Port", true));
			this.saPortUpDown.Location = new global::System.Drawing.Point(73, 87);
			this.saPortUpDown.Maximum = new decimal(new int[] {
				32767,
				0,
				0,
				0});
			this.saPortUpDown.Name = "saPortUpDown";
			this.saPortUpDown.Size = new global::System.Drawing.Size(69, 20);
			this.saPortUpDown.TabIndex = 18;
			this.saPortUpDown.TextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// saPortLabel
			// 
			this.saPortLabel.AutoSize = true;
			this.saPortLabel.Location = new global::System.Drawing.Point(9, 89);
			this.saPortLabel.Name = "saPortLabel";
			this.saPortLabel.Size = new global::System.Drawing.Size(29, 13);
			this.saPortLabel.TabIndex = 17;
			this.saPortLabel.Text = "Port:";
			// 
			// saServerTextBox
			// 
			this.saServerTextBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Text", this.saBindingSource, "Server", true));
			this.saServerTextBox.Location = new global::System.Drawing.Point(73, 61);
			this.saServerTextBox.Name = "saServerTextBox";
			this.saServerTextBox.Size = new global::System.Drawing.Size(263, 20);
			this.saServerTextBox.TabIndex = 16;
			// 
			// saServerLabel
			// 
			this.saServerLabel.AutoSize = true;
			this.saServerLabel.Location = new global::System.Drawing.Point(9, 64);
			this.saServerLabel.Name = "saServerLabel";
			this.saServerLabel.Size = new global::System.Drawing.Size(41, 13);
			this.saServerLabel.TabIndex = 15;
			this.saServerLabel.Text = "Server:";
			// 
			// saEnabledCheckBox
			// 
			this.saEnabledCheckBox.AutoSize = true;
			this.saEnabledCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.saBindingSource, "Enabled", true));
			this.saEnabledCheckBox.Location = new global::System.Drawing.Point(9, 32);
			this.saEnabledCheckBox.Name = "saEnabledCheckBox";
			this.saEnabledCheckBox.Size = new global::System.Drawing.Size(65, 17);
			this.saEnabledCheckBox.TabIndex = 12;
			this.saEnabledCheckBox.Text = "Enabled";
			this.saEnabledCheckBox.UseVisualStyleBackColor = true;
			// 
			// spamAssassinTitleLabel
			// 
			this.spamAssassinTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.spamAssassinTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.spamAssassinTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.spamAssassinTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.spamAssassinTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.spamAssassinTitleLabel.Name = "spamAssassinTitleLabel";
			this.spamAssassinTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.spamAssassinTitleLabel.TabIndex = 11;
			this.spamAssassinTitleLabel.Text = "SpamAssassin";
			this.spamAssassinTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// abuseIPDBTabPage
			// 
			this.abuseIPDBTabPage.Controls.Add(this.abEyeCheckBox);
			this.abuseIPDBTabPage.Controls.Add(this.abDownloadIntervalUpDown);
			this.abuseIPDBTabPage.Controls.Add(this.abDownloadIntervalLabel);
			this.abuseIPDBTabPage.Controls.Add(this.downloadNowButton);
			this.abuseIPDBTabPage.Controls.Add(this.abUseBlacklistCheckBox);
			this.abuseIPDBTabPage.Controls.Add(this.abBlacklistLastDownloadedResultLabel);
			this.abuseIPDBTabPage.Controls.Add(this.abBlacklistLastDownloadedLabel);
			this.abuseIPDBTabPage.Controls.Add(this.abuseIPDbLinkLabel);
			this.abuseIPDBTabPage.Controls.Add(this.label23);
			this.abuseIPDBTabPage.Controls.Add(this.abConfidenceMinimumNumbericUpDown);
			this.abuseIPDBTabPage.Controls.Add(this.abConfidenceMinimumLabel);
			this.abuseIPDBTabPage.Controls.Add(this.abReportLockoutCheckBox);
			this.abuseIPDBTabPage.Controls.Add(this.abAPIKeyTextBox);
			this.abuseIPDBTabPage.Controls.Add(this.abAPIKeyLabel);
			this.abuseIPDBTabPage.Controls.Add(this.abEnabledCheckBox);
			this.abuseIPDBTabPage.Controls.Add(this.abuseIPDBTitleLabel);
			this.abuseIPDBTabPage.Location = new global::System.Drawing.Point(4, 4);
			this.abuseIPDBTabPage.Name = "abuseIPDBTabPage";
			this.abuseIPDBTabPage.Padding = new global::System.Windows.Forms.Padding(3);
			this.abuseIPDBTabPage.Size = new global::System.Drawing.Size(369, 316);
			this.abuseIPDBTabPage.TabIndex = 21;
			this.abuseIPDBTabPage.Text = "AbuseIPDB";
			this.abuseIPDBTabPage.UseVisualStyleBackColor = true;
			// 
			// abEyeCheckBox
			// 
			this.abEyeCheckBox.Appearance = global::System.Windows.Forms.Appearance.Button;
			this.abEyeCheckBox.AutoSize = true;
			this.abEyeCheckBox.FlatStyle = global::System.Windows.Forms.FlatStyle.Popup;
			this.abEyeCheckBox.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.abEyeCheckBox.Location = new global::System.Drawing.Point(331, 58);
			this.abEyeCheckBox.Name = "abEyeCheckBox";
			this.abEyeCheckBox.Size = new global::System.Drawing.Size(30, 23);
			this.abEyeCheckBox.TabIndex = 3;
			this.abEyeCheckBox.Text = "👁";
			this.abEyeCheckBox.UseVisualStyleBackColor = true;
			this.abEyeCheckBox.CheckedChanged += new global::System.EventHandler(this.abEyeCheckBox_CheckedChanged);
			// 
			// abDownloadIntervalUpDown
			// 
			this.abDownloadIntervalUpDown.DataBindings.Add(new global::System.Windows.Forms.Binding("Value", this.abuseIPDBBindingSource, "DownloadInterval", true));
			this.abDownloadIntervalUpDown.Location = new global::System.Drawing.Point(200, 222);
			this.abDownloadIntervalUpDown.Name = "abDownloadIntervalUpDown";
			this.abDownloadIntervalUpDown.Size = new global::System.Drawing.Size(38, 20);
			this.abDownloadIntervalUpDown.TabIndex = 11;
			this.abDownloadIntervalUpDown.TextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// abDownloadIntervalLabel
			// 
			this.abDownloadIntervalLabel.AutoSize = true;
			this.abDownloadIntervalLabel.Location = new global::System.Drawing.Point(9, 226);
			this.abDownloadIntervalLabel.Name = "abDownloadIntervalLabel";
			this.abDownloadIntervalLabel.Size = new global::System.Drawing.Size(168, 13);
			this.abDownloadIntervalLabel.TabIndex = 10;
			this.abDownloadIntervalLabel.Text = "Update interval (hours.  0 - never):";
			// 
			// downloadNowButton
			// 
			this.downloadNowButton.Location = new global::System.Drawing.Point(254, 219);
			this.downloadNowButton.Name = "downloadNowButton";
			this.downloadNowButton.Size = new global::System.Drawing.Size(93, 23);
			this.downloadNowButton.TabIndex = 12;
			this.downloadNowButton.Text = "Update Now!";
			this.downloadNowButton.UseVisualStyleBackColor = true;
			this.downloadNowButton.Click += new global::System.EventHandler(this.DownloadNowButton_Click);
			// 
			// abUseBlacklistCheckBox
			// 
			this.abUseBlacklistCheckBox.AutoSize = true;
			this.abUseBlacklistCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.abuseIPDBBindingSource, "UseBlacklist", true));
			this.abUseBlacklistCheckBox.Location = new global::System.Drawing.Point(9, 193);
			this.abUseBlacklistCheckBox.Name = "abUseBlacklistCheckBox";
			this.abUseBlacklistCheckBox.Size = new global::System.Drawing.Size(134, 17);
			this.abUseBlacklistCheckBox.TabIndex = 9;
			this.abUseBlacklistCheckBox.Text = "Use Blacklist database";
			this.abUseBlacklistCheckBox.UseVisualStyleBackColor = true;
			this.abUseBlacklistCheckBox.CheckedChanged += new global::System.EventHandler(this.abUseBlacklistCheckBox_CheckedChanged);
			// 
			// abBlacklistLastDownloadedResultLabel
			// 
			this.abBlacklistLastDownloadedResultLabel.AutoSize = true;
			this.abBlacklistLastDownloadedResultLabel.Location = new global::System.Drawing.Point(185, 257);
			this.abBlacklistLastDownloadedResultLabel.Name = "abBlacklistLastDownloadedResultLabel";
			this.abBlacklistLastDownloadedResultLabel.Size = new global::System.Drawing.Size(53, 13);
			this.abBlacklistLastDownloadedResultLabel.TabIndex = 14;
			this.abBlacklistLastDownloadedResultLabel.Text = "1/1/2020";
			// 
			// abBlacklistLastDownloadedLabel
			// 
			this.abBlacklistLastDownloadedLabel.AutoSize = true;
			this.abBlacklistLastDownloadedLabel.Location = new global::System.Drawing.Point(9, 257);
			this.abBlacklistLastDownloadedLabel.Name = "abBlacklistLastDownloadedLabel";
			this.abBlacklistLastDownloadedLabel.Size = new global::System.Drawing.Size(171, 13);
			this.abBlacklistLastDownloadedLabel.TabIndex = 13;
			this.abBlacklistLastDownloadedLabel.Text = "Blacklist Database downloaded at ";
			// 
			// abuseIPDbLinkLabel
			// 
			this.abuseIPDbLinkLabel.AutoSize = true;
			this.abuseIPDbLinkLabel.LinkColor = global::System.Drawing.Color.Blue;
			this.abuseIPDbLinkLabel.Location = new global::System.Drawing.Point(134, 90);
			this.abuseIPDbLinkLabel.Name = "abuseIPDbLinkLabel";
			this.abuseIPDbLinkLabel.Size = new global::System.Drawing.Size(104, 13);
			this.abuseIPDbLinkLabel.TabIndex = 5;
			this.abuseIPDbLinkLabel.TabStop = true;
			this.abuseIPDbLinkLabel.Text = "AbuseIPDB web site";
			this.abuseIPDbLinkLabel.VisitedLinkColor = global::System.Drawing.Color.Blue;
			this.abuseIPDbLinkLabel.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.abuseIPDbLinkLabel_LinkClicked);
			// 
			// label23
			// 
			this.label23.AutoSize = true;
			this.label23.Location = new global::System.Drawing.Point(9, 90);
			this.label23.Name = "label23";
			this.label23.Size = new global::System.Drawing.Size(124, 13);
			this.label23.TabIndex = 4;
			this.label23.Text = "Obtain your API key from";
			// 
			// abConfidenceMinimumNumbericUpDown
			// 
			this.abConfidenceMinimumNumbericUpDown.DataBindings.Add(new global::System.Windows.Forms.Binding("Value", this.abuseIPDBBindingSource, "ConfidenceMinimum", true));
			this.abConfidenceMinimumNumbericUpDown.Location = new global::System.Drawing.Point(125, 160);
			this.abConfidenceMinimumNumbericUpDown.Minimum = new decimal(new int[] {
				1,
				0,
				0,
				0});
			this.abConfidenceMinimumNumbericUpDown.Name = "abConfidenceMinimumNumbericUpDown";
			this.abConfidenceMinimumNumbericUpDown.Size = new global::System.Drawing.Size(75, 20);
			this.abConfidenceMinimumNumbericUpDown.TabIndex = 8;
			this.abConfidenceMinimumNumbericUpDown.TextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
			this.abConfidenceMinimumNumbericUpDown.Value = new decimal(new int[] {
				1,
				0,
				0,
				0});
			// 
			// abConfidenceMinimumLabel
			// 
			this.abConfidenceMinimumLabel.AutoSize = true;
			this.abConfidenceMinimumLabel.Location = new global::System.Drawing.Point(9, 162);
			this.abConfidenceMinimumLabel.Name = "abConfidenceMinimumLabel";
			this.abConfidenceMinimumLabel.Size = new global::System.Drawing.Size(108, 13);
			this.abConfidenceMinimumLabel.TabIndex = 7;
			this.abConfidenceMinimumLabel.Text = "Confidence Minimum:";
			// 
			// abReportLockoutCheckBox
			// 
			this.abReportLockoutCheckBox.AutoSize = true;
			this.abReportLockoutCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.abuseIPDBBindingSource, "ReportLockout", true));
			this.abReportLockoutCheckBox.Location = new global::System.Drawing.Point(9, 121);
			this.abReportLockoutCheckBox.Name = "abReportLockoutCheckBox";
			this.abReportLockoutCheckBox.Size = new global::System.Drawing.Size(316, 17);
			this.abReportLockoutCheckBox.TabIndex = 6;
			this.abReportLockoutCheckBox.Text = "Report locked out addresses (requires Auto Lockout enabled)";
			this.abReportLockoutCheckBox.UseVisualStyleBackColor = true;
			// 
			// abAPIKeyTextBox
			// 
			this.abAPIKeyTextBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Text", this.abuseIPDBBindingSource, "APIKey", true));
			this.abAPIKeyTextBox.Location = new global::System.Drawing.Point(60, 59);
			this.abAPIKeyTextBox.Name = "abAPIKeyTextBox";
			this.abAPIKeyTextBox.PasswordChar = '●';
			this.abAPIKeyTextBox.Size = new global::System.Drawing.Size(244, 20);
			this.abAPIKeyTextBox.TabIndex = 2;
			// 
			// abAPIKeyLabel
			// 
			this.abAPIKeyLabel.AutoSize = true;
			this.abAPIKeyLabel.Location = new global::System.Drawing.Point(9, 63);
			this.abAPIKeyLabel.Name = "abAPIKeyLabel";
			this.abAPIKeyLabel.Size = new global::System.Drawing.Size(48, 13);
			this.abAPIKeyLabel.TabIndex = 1;
			this.abAPIKeyLabel.Text = "API Key:";
			// 
			// abEnabledCheckBox
			// 
			this.abEnabledCheckBox.AutoSize = true;
			this.abEnabledCheckBox.DataBindings.Add(new global::System.Windows.Forms.Binding("Checked", this.abuseIPDBBindingSource, "Enabled", true));
			this.abEnabledCheckBox.Location = new global::System.Drawing.Point(9, 37);
			this.abEnabledCheckBox.Name = "abEnabledCheckBox";
			this.abEnabledCheckBox.Size = new global::System.Drawing.Size(65, 17);
			this.abEnabledCheckBox.TabIndex = 0;
			this.abEnabledCheckBox.Text = "Enabled";
			this.abEnabledCheckBox.UseVisualStyleBackColor = true;
			this.abEnabledCheckBox.CheckedChanged += new global::System.EventHandler(this.abEnabledCheckBox_CheckedChanged);
			this.abEnabledCheckBox.Validated += new global::System.EventHandler(this.abEnabledCheckBox_Validated);
			// 
			// abuseIPDBTitleLabel
			// 
			this.abuseIPDBTitleLabel.BackColor = global::System.Drawing.SystemColors.InactiveCaption;
			this.abuseIPDBTitleLabel.Dock = global::System.Windows.Forms.DockStyle.Top;
			this.abuseIPDBTitleLabel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.abuseIPDBTitleLabel.ForeColor = global::System.Drawing.SystemColors.ActiveCaptionText;
			this.abuseIPDBTitleLabel.Location = new global::System.Drawing.Point(3, 3);
			this.abuseIPDBTitleLabel.Name = "abuseIPDBTitleLabel";
			this.abuseIPDBTitleLabel.Size = new global::System.Drawing.Size(363, 19);
			this.abuseIPDBTitleLabel.TabIndex = 12;
			this.abuseIPDBTitleLabel.Text = "AbuseIPDB";
			this.abuseIPDBTitleLabel.TextAlign = global::System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// okButton
			// 
			this.okButton.Location = new global::System.Drawing.Point(314, 351);
			this.okButton.Name = "okButton";
			this.okButton.Size = new global::System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new global::System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new global::System.Drawing.Point(395, 351);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new global::System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// helpButton
			// 
			this.helpButton.Location = new global::System.Drawing.Point(476, 351);
			this.helpButton.Name = "helpButton";
			this.helpButton.Size = new global::System.Drawing.Size(75, 23);
			this.helpButton.TabIndex = 4;
			this.helpButton.Text = "Help";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new global::System.EventHandler(this.helpButton_Click);
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = global::System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// serverOptionsBindingSource
			// 
			this.serverOptionsBindingSource.DataSource = typeof(global::Galranex.MailServer.Interfaces.IServerOptions);
			// 
			// textFiltersBindingSource
			// 
			this.textFiltersBindingSource.DataSource = typeof(global::Galranex.MailServer.Interfaces.ITextFilters);
			// 
			// attFiltersBindingSource
			// 
			this.attFiltersBindingSource.DataSource = typeof(global::Galranex.MailServer.Interfaces.IAttFilters);
			// 
			// addrVerificationBindingSource
			// 
			this.addrVerificationBindingSource.DataSource = typeof(global::Galranex.MailServer.Interfaces.IAddrVerificationRec);
			// 
			// abuseIPDBBindingSource
			// 
			this.abuseIPDBBindingSource.DataSource = typeof(global::Galranex.MailServer.Interfaces.IAbuseIPDBSettings);
			// 
			// AntiSpamForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new global::System.Drawing.Size(564, 386);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.theTabControl);
			this.Controls.Add(this.leftTreeView);
			this.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25F, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AntiSpamForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Anti-Spam Options";
			this.Load += new global::System.EventHandler(this.AntiSpamForm_Load);
			this.Paint += new global::System.Windows.Forms.PaintEventHandler(this.AntiSpamForm_Paint);
			this.theTabControl.ResumeLayout(false);
			this.smtpAuthTabPage.ResumeLayout(false);
			this.smtpAuthTabPage.PerformLayout();
			this.allowedOnlyHostsTabPage.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.panel5.PerformLayout();
			this.allowedOnlyHostsEnablePanel.ResumeLayout(false);
			this.allowedOnlyHostsEnablePanel.PerformLayout();
			this.trustedHostsTabPage.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.bannedHostsTabPage.ResumeLayout(false);
			this.panel6.ResumeLayout(false);
			this.panel6.PerformLayout();
			this.bennedHostsEnablePanel.ResumeLayout(false);
			this.bennedHostsEnablePanel.PerformLayout();
			this.textFiltersTabPage.ResumeLayout(false);
			this.textFiltersTabPage.PerformLayout();
			this.attachmentFiltersTabPage.ResumeLayout(false);
			this.attachmentFiltersTabPage.PerformLayout();
			this.clamAVTabPage.ResumeLayout(false);
			this.clamAVTabPage.PerformLayout();
			((global::System.ComponentModel.ISupportInitialize)(this.clamAVLimitNumericUpDown)).EndInit();
			this.spfTabPage.ResumeLayout(false);
			this.spfTabPage.PerformLayout();
			this.outgoingDomainKeysTabPage.ResumeLayout(false);
			this.incomingDomainKeysTabPage.ResumeLayout(false);
			this.greylistingTabPage.ResumeLayout(false);
			this.greylistingTabPage.PerformLayout();
			((global::System.ComponentModel.ISupportInitialize)(this.lifetimeNumericUpDown)).EndInit();
			((global::System.ComponentModel.ISupportInitialize)(this.waitPeriodNumericUpDown)).EndInit();
			((global::System.ComponentModel.ISupportInitialize)(this.initialDelayNumericUpDown)).EndInit();
			this.reversePtrRecordsTabPage.ResumeLayout(false);
			this.reversePtrRecordsTabPage.PerformLayout();
			this.dnsblTabPage.ResumeLayout(false);
			this.dnsblTabPage.PerformLayout();
			this.addressVerificationTab.ResumeLayout(false);
			this.addressVerificationTab.PerformLayout();
			((global::System.ComponentModel.ISupportInitialize)(this.cacheExpiryUpDown)).EndInit();
			this.resultsCacheTabPage.ResumeLayout(false);
			this.resultsCacheTabPage.PerformLayout();
			this.autoLockoutTabPage.ResumeLayout(false);
			this.autoLockoutTabPage.PerformLayout();
			((global::System.ComponentModel.ISupportInitialize)(this.lockoutPeriodNumericUpDown)).EndInit();
			((global::System.ComponentModel.ISupportInitialize)(this.periodNumericUpDown)).EndInit();
			((global::System.ComponentModel.ISupportInitialize)(this.errorsCountNumericUpDown)).EndInit();
			this.lockoutDatabaseTabPage.ResumeLayout(false);
			this.lockoutDatabaseTabPage.PerformLayout();
			this.geoIPTabPage.ResumeLayout(false);
			this.geoIPTabPage.PerformLayout();
			this.spamAssassinTabPage.ResumeLayout(false);
			this.spamAssassinTabPage.PerformLayout();
			((global::System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			((global::System.ComponentModel.ISupportInitialize)(this.saBindingSource)).EndInit();
			((global::System.ComponentModel.ISupportInitialize)(this.saPortUpDown)).EndInit();
			this.abuseIPDBTabPage.ResumeLayout(false);
			this.abuseIPDBTabPage.PerformLayout();
			((global::System.ComponentModel.ISupportInitialize)(this.abDownloadIntervalUpDown)).EndInit();
			((global::System.ComponentModel.ISupportInitialize)(this.abConfidenceMinimumNumbericUpDown)).EndInit();
			((global::System.ComponentModel.ISupportInitialize)(this.greylistingBindingSource)).EndInit();
			((global::System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			((global::System.ComponentModel.ISupportInitialize)(this.serverOptionsBindingSource)).EndInit();
			((global::System.ComponentModel.ISupportInitialize)(this.textFiltersBindingSource)).EndInit();
			((global::System.ComponentModel.ISupportInitialize)(this.attFiltersBindingSource)).EndInit();
			((global::System.ComponentModel.ISupportInitialize)(this.addrVerificationBindingSource)).EndInit();
			((global::System.ComponentModel.ISupportInitialize)(this.abuseIPDBBindingSource)).EndInit();
			this.ResumeLayout(false);

		}
	}
}
