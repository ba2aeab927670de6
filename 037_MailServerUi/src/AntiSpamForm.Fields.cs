/*
 * Backs the anti-spam settings dialog: the fields hold the controls it is built from, and the code
 * loads, shows and saves the settings. Load clips the tab control so that only one page shows,
 * then fills every section from the database in a fixed order and binds serverOptions and
 * abuseSettings to their binding sources. Choosing a node in the left tree picks the matching tab
 * page. OK commits the bindings, checks the password confirmation, and writes each section back in
 * sequence before closing with DialogResult.OK. Both loading and saving stop at the first
 * exception and show it in a message box.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;
using Galranex.MailServer.Data;
using Galranex.MailServer.AbuseIPDB;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
	// The rest of AntiSpamForm: the fields of what InitializeComponent creates, the form's data, constructor and the handlers the Designer wires
	public partial class AntiSpamForm
	{
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Navigation tree: node Names select a tab page in leftTreeView_AfterSelect, and node Text
		/// becomes helpTopic.
		/// </summary>
		private System.Windows.Forms.TreeView leftTreeView;
		/// <summary>
		/// Clipped on Load to the bounds of smtpAuthTabPage, so its tab strip is hidden and pages
		/// change only through the tree.
		/// </summary>
		private System.Windows.Forms.TabControl theTabControl;
		/// <summary>
		/// Its rectangle becomes the clip region of theTabControl, so the other pages are shown
		/// through that same area.
		/// </summary>
		private System.Windows.Forms.TabPage smtpAuthTabPage;
		private System.Windows.Forms.Label smtpAuthTitleLabel;
		/// <summary>
		/// Compared with passwordTextBox on OK only while both are enabled; a key press in the
		/// password box enables it.
		/// </summary>
		private System.Windows.Forms.TextBox confirmPasswordTextBox;
		private System.Windows.Forms.Label confirmPasswordLabel;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label passwordLabel;
		/// <summary>
		/// Enabled, together with the password box and both labels, only while
		/// usePop3CredentialsCheckBox is unchecked.
		/// </summary>
		private System.Windows.Forms.TextBox userNameTextBox;
		private System.Windows.Forms.Label userNameLabel;
		private System.Windows.Forms.CheckBox usePop3CredentialsCheckBox;
		private System.Windows.Forms.CheckBox enableSmtpAuthenticationCheckBox;
		private System.Windows.Forms.TabPage allowedOnlyHostsTabPage;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.LinkLabel AOHDeleteLabel;
		private System.Windows.Forms.LinkLabel AOHAddLabel;
		private System.Windows.Forms.ListView AOHListView;
		private System.Windows.Forms.ColumnHeader AOHDataColumn;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Panel allowedOnlyHostsEnablePanel;
		private System.Windows.Forms.CheckBox enableAllowedOnlyHostsCheckBox;
		private System.Windows.Forms.Label allowedOnlyHostsTitleLabe;
		private System.Windows.Forms.TabPage trustedHostsTabPage;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.LinkLabel THDeleteLabel;
		private System.Windows.Forms.LinkLabel THAddLabel;
		private System.Windows.Forms.ListView THListView;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Label trustedHostsRequireRestartLabel;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.CheckBox enableTrustedHostsCheckBox;
		private System.Windows.Forms.Label trustedHostsTitleLabel;
		private System.Windows.Forms.TabPage bannedHostsTabPage;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.LinkLabel BHDeleteLabel;
		private System.Windows.Forms.LinkLabel BHAddLabel;
		private System.Windows.Forms.ListView BHListView;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Panel bennedHostsEnablePanel;
		private System.Windows.Forms.CheckBox enableBannedHostsCheckBox;
		private System.Windows.Forms.Label bannedHostsTitleLabel;
		private System.Windows.Forms.TabPage textFiltersTabPage;
		private System.Windows.Forms.CheckBox rejectBlankSubjectLinesCheckBox;
		private System.Windows.Forms.CheckBox scanMessageBodies;
		private System.Windows.Forms.CheckBox caseSensitiveCheckBox;
		private System.Windows.Forms.CheckBox textFiltersDisabledCheckBox;
		private System.Windows.Forms.TextBox dataTextBox;
		private System.Windows.Forms.Label dataLabel;
		private System.Windows.Forms.Label textFiltersTitleLabel;
		private System.Windows.Forms.TabPage attachmentFiltersTabPage;
		private System.Windows.Forms.TextBox attRemovedTextBoxText;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox actionComboBox;
		private System.Windows.Forms.Label actionLabel;
		private System.Windows.Forms.TextBox attachmentFiltersExceptionsTextBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.CheckBox attachmentFiltersDisabledCheckBox;
		private System.Windows.Forms.Label attachmentFiltersTitleLabel;
		private System.Windows.Forms.TabPage clamAVTabPage;
		private System.Windows.Forms.LinkLabel checkIfServiceHyperLink;
		private System.Windows.Forms.LinkLabel ClamAVLinkLabel;
		private System.Windows.Forms.Label warningLabel;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.TextBox clamAVPathTextBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.NumericUpDown clamAVLimitNumericUpDown;
		private System.Windows.Forms.Label clamAVLimitLabel;
		private System.Windows.Forms.CheckBox clamAVEnabledCheckBox;
		private System.Windows.Forms.Label clamAVTitleLabel;
		private System.Windows.Forms.TabPage spfTabPage;
		private System.Windows.Forms.Label spfDMARCActiveLabel;
		private System.Windows.Forms.CheckBox spfInconclusiveCheckBox;
		private System.Windows.Forms.CheckBox spfSoftFailCheckBox;
		private System.Windows.Forms.CheckBox spfFailCheckBox;
		private System.Windows.Forms.Label spfCommentLabel;
		private System.Windows.Forms.CheckBox enableSpfCheckBox;
		private System.Windows.Forms.Label spfTitleLabel;
		private System.Windows.Forms.TabPage outgoingDomainKeysTabPage;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.Label outgoingDomainKeysTitleLabel;
		private System.Windows.Forms.TabPage incomingDomainKeysTabPage;
		private System.Windows.Forms.CheckBox checkDomainKeysCheckBox;
		private System.Windows.Forms.Label incomingDomainKeysTitleLabel;
		private System.Windows.Forms.TabPage greylistingTabPage;
		private System.Windows.Forms.CheckBox variableIPCheckBox;
		private System.Windows.Forms.TextBox greylistingExceptionsTextBox;
		private System.Windows.Forms.Label exceptionExamplesLabel;
		private System.Windows.Forms.Label exceptionsLabel;
		private System.Windows.Forms.Button resetGreylistingValuesButton;
		/// <summary>
		/// The three greylisting values that resetGreylistingValuesButton sets and writes straight
		/// through to their bound data source.
		/// </summary>
		private System.Windows.Forms.NumericUpDown lifetimeNumericUpDown;
		private System.Windows.Forms.Label lifetimeLabel;
		private System.Windows.Forms.NumericUpDown waitPeriodNumericUpDown;
		private System.Windows.Forms.Label waitPeriodLabel;
		private System.Windows.Forms.NumericUpDown initialDelayNumericUpDown;
		private System.Windows.Forms.Label initialDelayLabel;
		private System.Windows.Forms.CheckBox greylistingEnabledCheckBox;
		private System.Windows.Forms.Label greyListingTitleLabel;
		private System.Windows.Forms.TabPage reversePtrRecordsTabPage;
		private System.Windows.Forms.TextBox ptrExceptionsTextBox;
		private System.Windows.Forms.Label ptrExceptionsLabel;
		private System.Windows.Forms.Label reversePtrMatchingInfoLabel;
		private System.Windows.Forms.CheckBox requireReversePtrMatchingCheckBox;
		private System.Windows.Forms.CheckBox requireReversePtrCheckBox;
		private System.Windows.Forms.Label reversePtrInfoLabel;
		private System.Windows.Forms.Label reversePtrRecordsTitleLabel;
		private System.Windows.Forms.TabPage dnsblTabPage;
		private System.Windows.Forms.LinkLabel linkLabel3;
		private System.Windows.Forms.LinkLabel linkLabel2;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.ListView DnsblListView;
		private System.Windows.Forms.ColumnHeader LookupDomainCH;
		private System.Windows.Forms.ColumnHeader EnabledCH;
		private System.Windows.Forms.CheckBox checkReceivedHeadersCheckBox;
		private System.Windows.Forms.Label dnsblTitleLabel;
		private System.Windows.Forms.TabPage addressVerificationTab;
		private System.Windows.Forms.NumericUpDown cacheExpiryUpDown;
		private System.Windows.Forms.Label cacheExpiryLabel;
		private System.Windows.Forms.CheckBox cacheVerificationResultsCheckBox;
		private System.Windows.Forms.CheckBox validateWithServerCheckBox;
		private System.Windows.Forms.CheckBox blankIsOkCheckBox;
		private System.Windows.Forms.CheckBox onErrorValidCheckBox;
		private System.Windows.Forms.CheckBox enableCheckBox;
		private System.Windows.Forms.Label addressVerificationTitleLabel;
		private System.Windows.Forms.TabPage resultsCacheTabPage;
		private System.Windows.Forms.LinkLabel DeleteCacheLabel;
		private System.Windows.Forms.LinkLabel EditCacheLabel;
		private System.Windows.Forms.LinkLabel AddCacheLabel;
		private System.Windows.Forms.ListView CacheListView;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ColumnHeader columnHeader7;
		private System.Windows.Forms.Label resultsCacheTitleLabel;
		private System.Windows.Forms.TabPage autoLockoutTabPage;
		private System.Windows.Forms.CheckBox allowPingingCheckBox;
		/// <summary>
		/// Its CheckedChanged handler also runs once at the end of Load, so dependent controls
		/// match the loaded setting.
		/// </summary>
		private System.Windows.Forms.CheckBox enableLockout;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.NumericUpDown lockoutPeriodNumericUpDown;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.NumericUpDown periodNumericUpDown;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.NumericUpDown errorsCountNumericUpDown;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label autoLockoutTitleLabel;
		private System.Windows.Forms.TabPage lockoutDatabaseTabPage;
		private System.Windows.Forms.LinkLabel DeleteLockoutLabel;
		private System.Windows.Forms.LinkLabel EditLockoutLabel;
		private System.Windows.Forms.LinkLabel AddLockoutLabel;
		private System.Windows.Forms.ListView LockoutListView;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.Label lockoutDatabaseTitleLabel;
		private System.Windows.Forms.TabPage geoIPTabPage;
		private System.Windows.Forms.CheckBox GeoIpWebCheckBox;
		/// <summary>
		/// The POP3, IMAP and secondary SMTP options are the ones IsMailbagOnly switches; the Web
		/// and SMTP boxes are not touched by it.
		/// </summary>
		private System.Windows.Forms.CheckBox GeoIpPOP3CheckBox;
		private System.Windows.Forms.CheckBox GeoIpImapCheckBox;
		private System.Windows.Forms.CheckBox GeoIpSecSmtpCheckBox;
		private System.Windows.Forms.CheckBox GeoIpSmtpCheckBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox geoIpEyeCheckBox;
		private System.Windows.Forms.LinkLabel testGeolocationLinkLabel;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.CheckBox useSecureGeolocationCheckBox;
		private System.Windows.Forms.LinkLabel geoLocationLinkLabel;
		private System.Windows.Forms.TextBox geolocationAPIKeyEdit;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.LinkLabel countryListLabel;
		private System.Windows.Forms.TextBox countryListTextBox;
		private System.Windows.Forms.ComboBox excludeCountriesComboBox;
		private System.Windows.Forms.CheckBox includeFromCountryHeaderCheckBox;
		private System.Windows.Forms.Label geoIPTitleLabel;
		private System.Windows.Forms.TabPage spamAssassinTabPage;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.BindingSource saBindingSource;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.CheckBox alwaysDeliverCheckBox;
		private System.Windows.Forms.ComboBox saRejectSpamActionComboBox;
		private System.Windows.Forms.Label saRejectSpamActionLabel;
		private System.Windows.Forms.LinkLabel testLinkLabel;
		private System.Windows.Forms.NumericUpDown saPortUpDown;
		private System.Windows.Forms.Label saPortLabel;
		private System.Windows.Forms.TextBox saServerTextBox;
		private System.Windows.Forms.Label saServerLabel;
		private System.Windows.Forms.CheckBox saEnabledCheckBox;
		private System.Windows.Forms.Label spamAssassinTitleLabel;
		private System.Windows.Forms.TabPage abuseIPDBTabPage;
		private System.Windows.Forms.CheckBox abEyeCheckBox;
		private System.Windows.Forms.NumericUpDown abDownloadIntervalUpDown;
		private System.Windows.Forms.Label abDownloadIntervalLabel;
		private System.Windows.Forms.Button downloadNowButton;
		private System.Windows.Forms.CheckBox abUseBlacklistCheckBox;
		/// <summary>
		/// Shows abuseSettings.LastBLDownloaded, written once on Load.
		/// </summary>
		private System.Windows.Forms.Label abBlacklistLastDownloadedResultLabel;
		private System.Windows.Forms.Label abBlacklistLastDownloadedLabel;
		private System.Windows.Forms.LinkLabel abuseIPDbLinkLabel;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.NumericUpDown abConfidenceMinimumNumbericUpDown;
		private System.Windows.Forms.Label abConfidenceMinimumLabel;
		private System.Windows.Forms.CheckBox abReportLockoutCheckBox;
		private System.Windows.Forms.TextBox abAPIKeyTextBox;
		private System.Windows.Forms.Label abAPIKeyLabel;
		private System.Windows.Forms.CheckBox abEnabledCheckBox;
		private System.Windows.Forms.Label abuseIPDBTitleLabel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.FolderBrowserDialog avFolderBrowserDlg;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.BindingSource greylistingBindingSource;
		private System.Windows.Forms.ErrorProvider errorProvider;
		/// <summary>
		/// serverOptions is bound through this source; okButton_Click ends its edit first, so typed
		/// values reach the object before it is saved.
		/// </summary>
		private System.Windows.Forms.BindingSource serverOptionsBindingSource;
		private System.Windows.Forms.BindingSource textFiltersBindingSource;
		private System.Windows.Forms.BindingSource attFiltersBindingSource;
		private System.Windows.Forms.BindingSource addrVerificationBindingSource;
		/// <summary>
		/// Bound to abuseSettings on Load; its pending edit is committed just before abuseSettings
		/// is saved.
		/// </summary>
		private System.Windows.Forms.BindingSource abuseIPDBBindingSource;

		/// <summary>
		/// Read-only settings source: DbType picks the database driver and ConnectionString is
		/// passed to every load and save.
		/// </summary>
		private readonly IServerSettings serverSettings = new XmlServerSettings(true);
		/// <summary>
		/// serverOptions and abuseSettings are assigned during Load; if Load fails before reaching
		/// them they stay null and saving them throws, which OK reports in its message box.
		/// </summary>
		private SqlServerOptions serverOptions = null;
		private TextFilters textFilters = null;
		private AttFilters attFilters = null;
		private GreylistingSettings glSettings = null;
		private SpamAssassin spamAssassin = null;
		private AbuseIPDBSettings abuseSettings = null;
		private WaitForm progressWaitForm = null;
		/// <summary>
		/// Set by leftTreeView_AfterSelect to the Text of the node whose page is shown.
		/// </summary>
		private string helpTopic = "";

		public AntiSpamForm()
		{
			// Only builds the controls; the settings are read later, in AntiSpamForm_Load.
			InitializeComponent();
		}

		// A mailbag-only server runs no POP3, IMAP or secondary SMTP (GalraNexMailService), so their options are off
		public bool IsMailbagOnly
		{
			// Write-only: true disables the four options, false enables them again.
			set
			{
				usePop3CredentialsCheckBox.Enabled = !value;
				GeoIpPOP3CheckBox.Enabled = !value;
				GeoIpImapCheckBox.Enabled = !value;
				GeoIpSecSmtpCheckBox.Enabled = !value;
			}
		}

		private bool IsSql()
		{
			// String.Equals is case-sensitive here: only exactly sql selects SQL Server, and any
			// other value, SQL included, means SQLite.
			return serverSettings.DbType.Equals("sql");
		}

		// ClamAV runs as a service when its daemon (clamd) answers on its port
		private bool ServiceIsRunning() => Galranex.MailServer.ClamAntiVirus.ClamAV.ServiceIsRunning();

		private DbConnection NewConnection()
		{
			// Returns an unopened connection; each caller opens and closes it itself.
			if (IsSql())
				return new SqlConnection(serverSettings.ConnectionString);
			return new SqliteConnection(serverSettings.ConnectionString);
		}

		private async Task<List<IPPair>> FillSimpleIpListAsync(string filterType)
		{
			List<IPPair> list = new List<IPPair>();
			DbConnection conn = NewConnection();
			// Opened before the try, so the finally closes only a connection that actually opened.
			await conn.OpenAsync();
			try
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					// The filter type goes in as a parameter, and rows come back ordered by
					// address.
					cmd.CommandText = "SELECT RecNo,IPAddress FROM IpFilters WHERE FilterType=@FilterType ORDER BY IPAddress";
					Galranex.MailServer.Db.DbUtils.AddParameterWithValue(cmd, "@FilterType", System.Data.DbType.String, filterType);
					using (DbDataReader reader = await cmd.ExecuteReaderAsync())
					{
						while (await reader.ReadAsync())
							list.Add(new IPPair { RecNo = Convert.ToInt32(reader["RecNo"]), Data = reader["IPAddress"].ToString().Trim() });
					}
				}
			}
			finally
			{
				conn.Close();
			}
			return list;
		}

		private async Task UpdateSimpleIpListAsync(List<IPPair> list, string filterType)
		{
			DbConnection conn = NewConnection();
			await conn.OpenAsync();
			try
			{
				foreach (IPPair pair in list)
				{
					// Only Deleted and Added pairs touch the database and any other status is
					// skipped; deletes use this open connection, while inserts go through
					// IpFilters.Insert with the connection string.
					if (pair.Status == DataStatus.Deleted)
						await DeleteIpFilterAsync(conn, pair.RecNo);
					else if (pair.Status == DataStatus.Added)
						IpFilters.Insert(serverSettings.ConnectionString, pair.Data, filterType);
				}
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// async void: no exception can reach the caller, so every load failure is caught below and
		/// shown.
		/// </summary>
		private async void AntiSpamForm_Load(object sender, EventArgs e)
		{
			// Region coordinates are relative to the tab control, so only the page's rectangle
			// stays visible and the tab headers are clipped away.
			theTabControl.Region = new Region(new Rectangle(smtpAuthTabPage.Left, smtpAuthTabPage.Top, smtpAuthTabPage.Width, smtpAuthTabPage.Height));
			foreach (TabPage tp in theTabControl.TabPages)
			{
				tp.BorderStyle = BorderStyle.None;
				tp.BackColor = SystemColors.Control;
			}
			// Selecting the first node raises AfterSelect, which shows its page, or its first
			// child's, before any data is loaded.
			leftTreeView.SelectedNode = leftTreeView.Nodes[0];
			try
			{
				// Sections load one after another; an exception stops the rest, so later sections
				// stay empty and only the message box tells.
				serverOptions = await SqlServerOptions.CreateAsync(serverSettings.ConnectionString);
				serverOptionsBindingSource.DataSource = serverOptions;
				await FillAllowedOnlyHostsDbAsync();
				await FillTrustedHostsDbAsync();
				await FillBannedHostsDbAsync();
				await FillTextFiltersDataAsync();
				await FillAttFiltersDataAsync();
				FillSpfData();
				await FillGreylistingDataAsync();
				await FillDnsblDbAsync();
				await FillAddressVerificationDataAsync();
				await FillResultsCacheDbAsync();
				await FillLockoutDataAsync();
				await FillSpamAssassinDataAsync();
				abuseSettings = await AbuseIPDBSettings.CreateAsync(serverSettings.ConnectionString);
				abuseIPDBBindingSource.DataSource = abuseSettings;
				abBlacklistLastDownloadedResultLabel.Text = abuseSettings.LastBLDownloaded.ToString();
				SetUseBlacklistControls(abuseSettings.UseBlacklist);
				// Calls the handlers directly so the enabled state of dependent controls matches
				// the values just loaded.
				EnableLockout_CheckedChanged(enableLockout, EventArgs.Empty);
				usePop3CredentialsCheckBox_CheckedChanged(usePop3CredentialsCheckBox, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void AntiSpamForm_Paint(object sender, PaintEventArgs e)
		{
			int left = theTabControl.Location.X;
			int top = leftTreeView.Location.X + leftTreeView.Height;
			int width = theTabControl.Width;
			// A dark gray line with a white one a pixel lower and to the right draw an etched
			// separator across the tab control's width.
			e.Graphics.DrawLine(Pens.DarkGray, left, top, left + width, top);
			e.Graphics.DrawLine(Pens.White, left + 1, top + 1, left + width + 1, top + 1);
		}

		private void leftTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// A node with children stands for its first child: selecting it shows that child's
			// page and takes the child's Text as help topic. Names not listed leave the current
			// page unchanged.
			TreeNode node = e.Node.Nodes.Count > 0 ? e.Node.Nodes[0] : e.Node;
			switch (node.Name)
			{
				case "smtpAuthNode": theTabControl.SelectedTab = smtpAuthTabPage; break;
				case "allowedOnlyHostsNode": theTabControl.SelectedTab = allowedOnlyHostsTabPage; break;
				case "trustedHostsNode": theTabControl.SelectedTab = trustedHostsTabPage; break;
				case "bannedHostsNode": theTabControl.SelectedTab = bannedHostsTabPage; break;
				case "textFiltersNode": theTabControl.SelectedTab = textFiltersTabPage; break;
				case "attachmentFiltersNode": theTabControl.SelectedTab = attachmentFiltersTabPage; break;
				case "clamAVNode": theTabControl.SelectedTab = clamAVTabPage; break;
				case "spfNode": theTabControl.SelectedTab = spfTabPage; break;
				case "outgoingDomainKeysNode": theTabControl.SelectedTab = outgoingDomainKeysTabPage; break;
				case "incomingDomainKeysNode": theTabControl.SelectedTab = incomingDomainKeysTabPage; break;
				case "greylistingNode": theTabControl.SelectedTab = greylistingTabPage; break;
				case "reversePtrRecordsNode": theTabControl.SelectedTab = reversePtrRecordsTabPage; break;
				case "dnsblNode": theTabControl.SelectedTab = dnsblTabPage; break;
				case "addressVerificationNode": theTabControl.SelectedTab = addressVerificationTab; break;
				case "resultsCacheNode": theTabControl.SelectedTab = resultsCacheTabPage; break;
				case "autoLockoutNode": theTabControl.SelectedTab = autoLockoutTabPage; break;
				case "lockoutDatabaseNode": theTabControl.SelectedTab = lockoutDatabaseTabPage; break;
				case "geoIPNode": theTabControl.SelectedTab = geoIPTabPage; break;
				case "spamAssassinNode": theTabControl.SelectedTab = spamAssassinTabPage; break;
				case "AbuseIPDBNode": theTabControl.SelectedTab = abuseIPDBTabPage; break;
			}
			// Updated even when no case matched.
			helpTopic = node.Text;
		}

		// Typing a new password asks for it twice
		private void passwordTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			confirmPasswordLabel.Enabled = true;
			confirmPasswordTextBox.Enabled = true;
		}

		private void usePop3CredentialsCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Checked means the POP3 credentials are used, so the own user name and password boxes
			// are disabled; the confirmation box is left as it is, and OK skips the match check
			// while the password box is disabled.
			bool own = !usePop3CredentialsCheckBox.Checked;
			userNameLabel.Enabled = own;
			userNameTextBox.Enabled = own;
			passwordLabel.Enabled = own;
			passwordTextBox.Enabled = own;
		}

		// The defaults of GreylistingSettings in a new database
		private void resetGreylistingValuesButton_Click(object sender, EventArgs e)
		{
			initialDelayNumericUpDown.Value = 10;
			waitPeriodNumericUpDown.Value = 240;
			lifetimeNumericUpDown.Value = 36;
			// Programmatic Value changes reach the bound object only on validation, so each
			// binding writes its value explicitly; without this the saved greylisting settings
			// could keep the old values.
			foreach (Control control in new Control[] { initialDelayNumericUpDown, waitPeriodNumericUpDown, lifetimeNumericUpDown })
				foreach (Binding binding in control.DataBindings)
					binding.WriteValue();
		}

		private async void okButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Commits pending control edits into serverOptions before anything is checked or
				// saved.
				serverOptionsBindingSource.EndEdit();
				// The check applies only after typing has enabled the confirmation box and the own
				// password is in use; on a mismatch the tree jumps to the SMTP authentication node
				// and nothing is saved.
				if (confirmPasswordTextBox.Enabled && passwordTextBox.Enabled && passwordTextBox.Text != confirmPasswordTextBox.Text)
				{
					leftTreeView.SelectedNode = leftTreeView.Nodes["smtpAuthNode"];
					MessageBox.Show("Password and its confirmation do not match", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				// Saves run in this order; if one throws, those before it are already written, the
				// error is shown and the dialog stays open because DialogResult is not set.
				await UpdateGreylistingDataAsync();
				await serverOptions.UpdateAsync(serverSettings.ConnectionString);
				await UpdateAllowedOnlyHostsDataAsync();
				await UpdateTrustedHostsDataAsync();
				await UpdateBannedHostsDataAsync();
				await UpdateTextFiltersDataAsync();
				await UpdateAttFiltersDataAsync();
				UpdateSpfData();
				await UpdateDnsblDataAsync();
				await UpdateAddressVerificationDataAsync();
				await UpdateResultsCacheDbAsync();
				await UpdateLockoutDataAsync();
				await UpdateSpamAssassinDataAsync();
				// Commits the AbuseIPDB bindings into abuseSettings before it is written.
				abuseIPDBBindingSource.EndEdit();
				await abuseSettings.UpdateAsync();
				// Setting DialogResult closes a modal form.
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
