/*
 * Implements a tabbed Windows Forms dialog that creates or edits one mail user record and shows
 * that user's daily traffic statistics. The caller first runs SetDomainGroupNameAsync for a new
 * user or FillAsync for an existing one; each fills the domain-group and alias lists and puts a
 * UserRecord behind userRecordBindingSource, so most controls read and write its properties
 * through data binding. Whether the user-name box is enabled is the shared mode flag: enabled
 * means insert, disabled means update, and it also decides validation, focus and whether
 * statistics load. The OK handler validates the bound record, copies the few unbound fields
 * across, then inserts or updates it.
 */
using Galranex.Internet;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.ModulesInterfaces;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Utils;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MailServerUi
{
    public class EditUserForm : Form
    {
        /// <summary>
        /// Prepares the form for a new user: fresh defaults, the domain list, then the record's
        /// domain group and the alias choices for that group. The user-name box stays enabled, so
        /// OK inserts. Passing "" as the user name excludes no principal from the alias list.
        /// </summary>
        public async Task SetDomainGroupNameAsync(string domainGroupName)
        {
            FillDefaults();
            await FillDomainGroupComboBoxAsync();

            userRecord.DomainGroup = domainGroupName;

            await FillAliasOfComboBoxAsync("", domainGroupName);
        }

        /// <summary>
        /// Replaces the bound record with a new default one. The defaults come from the database
        /// named by connectionString. The RCPT TO usage label is reset because a new user has no
        /// usage yet.
        /// </summary>
        private void FillDefaults()
        {
            userRecord = new UserRecord();
            userRecord.AssignDefaults(connectionString);
            userRecordBindingSource.DataSource = userRecord;
            actualRcptToLabel.Text = "Used 0";
        }

        /// <summary>
        /// Loads an existing user and locks the user name and alias, which turns the form into edit
        /// mode for okButton_Click, EditUserForm_Shown and RecalculateUsage. The combo lists are
        /// filled before the record is bound, so their items exist when the bindings apply its
        /// values.
        /// </summary>
        public async Task FillAsync(string userName, string domainGroup)
        {
            await FillDomainGroupComboBoxAsync();
            await FillAliasOfComboBoxAsync(userName, domainGroup);

            userRecord = Users.GetUserRecord(connectionString, userName, domainGroup);
            userRecordBindingSource.DataSource = userRecord;

            usage = userRecord.MailboxUsage;
            // recNo keys every statistics query and reset, so it must be set before the form
            // loads.
            recNo = userRecord.RecNo;

            userNameTextBox.Enabled = false;
            aliasOfComboBox.Enabled = false;

            // A limit of 0 means no limit, per the label text, so there is no usage count to show.
            if (userRecord.MaxRcptTo > 0)
            {
                actualRcptToLabel.Text = string.Format("Used {0}", userRecord.ActualRcptTo);
            }
            else
            {
                actualRcptToLabel.Visible = false;
            }

            // The combo holds one more item than the action range: index 0 is "Inherited" and maps
            // to action -1. An action of 2 selects index 3, "Reject mail"; okButton_Click
            // subtracts 1 again.
            spamAssassinComboBox.SelectedIndex = userRecord.SARejectAction + 1;

            calendarUrlTextBox.Text = MakeCalendarUrl(userRecord.CalendarId);
            calendarDisabledLabel.Visible = !serverOptions.EnableWeb;

            // Any time not later than 1 January 1900 counts as never logged in and shows "N/A".
            lastLoginDateTimeInfoLabel.Text = userRecord.LastLoginDateTime > new System.DateTime(1900, 1, 1) ? userRecord.LastLoginDateTime.ToString("MMMM dd yyyy hh:mm:sst") : "N/A";
        }

        /// <summary>
        /// Uses the configured host name, or the machine's DNS host name when the setting is null
        /// or empty.
        /// </summary>
        private string GetLocalHost()
        {
            string localhost = serverOptions.LocalHost;

            if (string.IsNullOrEmpty(localhost))
            {
                localhost = Dns.GetHostName();
            }

            return localhost;
        }

        private string MakeCalendarUrl(string calendarId)
        {
            var urlBuilder = new StringBuilder();

            // -1 means no explicit port is added.
            int port = -1;

            if (serverOptions.EnableSecureWeb)
            {
                urlBuilder.Append("https://");
                if (serverOptions.SecureWebPort != 443)
                {
                    port = serverOptions.SecureWebPort;
                }
            }
            else
            {
                urlBuilder.Append("http://");
                if (serverOptions.WebPort != 80)
                {
                    port = serverOptions.WebPort;
                }
            }

            _ = urlBuilder.Append(GetLocalHost());

            if (port != -1)
            {
                _ = urlBuilder.Append(":" + port.ToString());
            }

            _ = urlBuilder.Append("/calendar=");
            _ = urlBuilder.Append(calendarId);

            return urlBuilder.ToString();
        }

        /// <summary>
        /// Loads the domain groups only when the list is still empty, so repeated calls do not
        /// duplicate items.
        /// </summary>
        private async Task FillDomainGroupComboBoxAsync()
        {
            if (domainGroupComboBox.Items.Count == 0)
            {
                var domainGroups = await DomainsAndGroups.GetDomainGroupsAsync(connectionString);
                foreach (string domainGroup in domainGroups)
                {
                    _ = domainGroupComboBox.Items.Add(domainGroup);
                }
            }
        }

        /// <summary>
        /// Rebuilds the alias choices for one domain group from its principal users. The leading
        /// blank item means "not an alias". The user being edited is left out, compared
        /// case-insensitively, so a user cannot be offered as an alias of itself.
        /// </summary>
        private async Task FillAliasOfComboBoxAsync(string userName, string domainGroupName)
        {
            System.Collections.Generic.List<string> principalUsers = await Users.GetPrincipalUsersAsync(connectionString, domainGroupName);

            aliasOfComboBox.Items.Clear();
            _ = aliasOfComboBox.Items.Add("");
            foreach (string principalUser in principalUsers)
            {
                if (string.Compare(userName, principalUser, true) != 0)
                {
                    _ = aliasOfComboBox.Items.Add(principalUser);
                }
            }
        }

        /// <summary>
        /// Both numbers are copied from the loaded record; recNo stays -1 for a new user.
        /// </summary>
        private long usage;
        private readonly string connectionString = "";
        private readonly string usersRoot = "";
        private int recNo = -1;
        private UserRecord userRecord = null;
        private IServerOptions serverOptions = null;
        /// <summary>
        /// connectionString and usersRoot are read from this settings object in the constructor.
        /// </summary>
        private readonly IServerSettings serverSettings = new XmlServerSettings(true);

        public EditUserForm(IServerOptions serverOptions)
        {
            InitializeComponent();
            this.serverOptions = serverOptions;
            connectionString = serverSettings.ConnectionString;
            usersRoot = serverSettings.UsersPath;
        }

        /// <summary>
        /// Each failed check throws with a user-facing message after selecting the tab and control
        /// to fix. The catch shows it and leaves DialogResult unset, so the dialog stays open. Only
        /// a full pass sets DialogResult.OK, which closes the dialog.
        /// </summary>
        private async void okButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Commits pending bound edits so the checks below see the current control values.
                userRecordBindingSource.EndEdit();

                // The alias combo is a drop-down list, so its text is always one of the listed
                // names or the leading blank.
                if (aliasOfComboBox.SelectedIndex > -1)
                {
                    userRecord.AliasOf = aliasOfComboBox.Text;
                }

                if (autoresponderEnabledCheckBox.Checked && returnAddressTextBox.Text == "")
                {
                    userTabControl.SelectedTab = webInterfaceTabPage;
                    returnAddressTextBox.Focus();
                    throw new Exception("Please specify email address, or disable Auto Responder");
                }

                if (userRecord.UserName == "")
                {
                    userTabControl.SelectedTab = generalTabPage;
                    userNameTextBox.Focus();
                    throw new Exception("Please specify the user name");
                }

                if (userRecord.UserName.IndexOf('@') > -1)
                {
                    userTabControl.SelectedTab = generalTabPage;
                    userNameTextBox.Focus();
                    throw new Exception("User name cannot contain a '@' symbol");
                }

                // Password, return address and autoresponder rules apply only to principal users;
                // an alias record skips them.
                if (userRecord.AliasOf == "")
                {
                    // A password is required only when creating a user; on edit an empty box is
                    // allowed.
                    if (userNameTextBox.Enabled && (passwordTextBox.Text == ""))
                    {
                        userTabControl.SelectedTab = generalTabPage;
                        passwordTextBox.Focus();
                        throw new Exception("Please specify the password");
                    }

                    if ((userRecord.ReturnAddress != "")
                        && !IpUtils.EmailIsValid(userRecord.ReturnAddress))
                    {
                        userTabControl.SelectedTab = generalTabPage;
                        returnAddressTextBox.Focus();
                        throw new Exception("Return address appears to be invalid");
                    }

                    if (passwordTextBox.Text != "" && passwordTextBox.Text.Contains(" "))
                    {
                        userTabControl.SelectedTab = generalTabPage;
                        passwordTextBox.Focus();
                        throw new Exception("Password cannot contain <space> characters");
                    }

                    if (passwordTextBox.Text != "" && (passwordTextBox.Text != confirmPasswordTextBox.Text))
                    {
                        userTabControl.SelectedTab = generalTabPage;
                        passwordTextBox.Focus();
                        throw new Exception("Password and Confirm Password do not match");
                    }

                    if (userRecord.AutoresponderEnabled && (userRecord.ReturnAddress == ""))
                    {
                        userTabControl.SelectedTab = webInterfaceTabPage;
                        returnAddressTextBox.Focus();
                        throw new Exception("Autoresponder cannot be enabled, because return address is not specified.");
                    }
                }

                // Duplicate checks run only in insert mode: the name must not already exist as a
                // user or as a distribution list in the same domain group.
                if (userNameTextBox.Enabled)
                {
                    UserRecord ur = Users.GetUserRecord(connectionString, userRecord.UserName, userRecord.DomainGroup);
                    if (ur != null)
                    {
                        userTabControl.SelectedTab = generalTabPage;
                        userNameTextBox.Focus();
                        throw new Exception(string.Format("User {0} already exists in the domain group {1}",
                                            userRecord.UserName, userRecord.DomainGroup));
                    }

                    int listRecNo = DistribLists.GetDistribListRecNo(connectionString, userRecord.UserName, userRecord.DomainGroup);
                    if (listRecNo != -1)
                    {
                        userTabControl.SelectedTab = generalTabPage;
                        userNameTextBox.Focus();
                        throw new Exception(string.Format("Distribution list {0} already exists in the domain group {1}",
                                                          userNameTextBox.Text, domainGroupComboBox.Text));
                    }
                }

                if (userRecord.UseJunkFolder && (userRecord.JunkFolderName == ""))
                {
                    userTabControl.SelectedTab = filtersTabPage;
                    junkFolderNameTextBox.Focus();
                    throw new Exception("Please specify \"Junk\" folder name");
                }

                // The password box is not data-bound, so its trimmed text is copied here. Strength
                // rules from the server options are checked only for a non-empty principal
                // password.
                userRecord.Password = passwordTextBox.Text.Trim();
                if ((userRecord.AliasOf == "") && (userRecord.Password != ""))
                {
                    Security.VerifyPassword(userRecord.Password, serverOptions.PwdMinLength, serverOptions.PwdRequiredChars);
                }

                // The page-size combo is not data-bound. Its first item maps to 0, and every other
                // item is a number. For example, "25" stores 25.
                if (pageSizeComboBox.Text == "All on one page")
                {
                    userRecord.PageSize = 0;
                }
                else
                {
                    userRecord.PageSize = Convert.ToInt32(pageSizeComboBox.Text);
                }
                // Reverses the +1 offset from FillAsync: index 0 stores -1.
                if (spamAssassinComboBox.SelectedIndex > -1)
                {
                    userRecord.SARejectAction = spamAssassinComboBox.SelectedIndex - 1;
                }

                // Enabled user name means a new record; this is the same mode flag used throughout
                // the form.
                if (userNameTextBox.Enabled)
                {
                    await InsertRecordAsync();
                }
                else
                {
                    await UpdateRecordAsync();
                }

                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Both save paths commit bound edits again before passing the record to the data layer.
        /// </summary>
        private async Task UpdateRecordAsync()
        {
            userRecordBindingSource.EndEdit();
            await Users.UpdateUserAsync(connectionString, userRecord, serverOptions);
        }

        private async Task InsertRecordAsync()
        {
            userRecordBindingSource.EndEdit();
            await Users.InsertUserAsync(connectionString, usersRoot, userRecord, serverOptions);
        }

        /// <summary>
        /// On a new user the cursor starts in the name box; in edit mode the name is locked, so
        /// focus goes to the domain group.
        /// </summary>
        private void EditUserForm_Shown(object sender, EventArgs e)
        {
            if (userNameTextBox.Enabled)
            {
                userNameTextBox.Focus();
            }
            else
            {
                domainGroupComboBox.Focus();
            }
        }

        /// <summary>
        /// A blank alias means a principal user. Picking a principal makes this user an alias:
        /// every General-tab control tagged "1" is hidden and the other settings tabs are disabled.
        /// Clearing the alias reverses this. Controls on other tabs are not affected by their tags.
        /// </summary>
        private void aliasOfComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (aliasOfComboBox.Text.Trim() == "")
            {
                foreach (Control ctrl in generalTabPage.Controls)
                {
                    string tag = (string)ctrl.Tag;
                    if (tag == "1")
                    {
                        ctrl.Visible = true;
                    }
                }

                currentUsageLabel.Visible = true;
                forwardingTabPage.Enabled = true;
                autoresponderTabPage.Enabled = true;
                webInterfaceTabPage.Enabled = true;
                antiSpamTabPage.Enabled = true;
                filtersTabPage.Enabled = true;
                statisticsTabPage.Enabled = true;
            }
            else
            {
                foreach (Control ctrl in generalTabPage.Controls)
                {
                    string tag = (string)ctrl.Tag;
                    if (tag == "1")
                    {
                        ctrl.Visible = false;
                    }
                }
                currentUsageLabel.Visible = false;
                forwardingTabPage.Enabled = false;
                autoresponderTabPage.Enabled = false;
                webInterfaceTabPage.Enabled = false;
                antiSpamTabPage.Enabled = false;
                filtersTabPage.Enabled = false;
                statisticsTabPage.Enabled = false;
            }
        }

        /// <summary>
        /// Needs userRecord set by SetDomainGroupNameAsync or FillAsync beforehand. Usage and
        /// statistics load only when a user name is present.
        /// </summary>
        private async void EditUserForm_Load(object sender, EventArgs e)
        {
            if (userNameTextBox.Text != "")
            {
                RecalculateUsage();
                // Both pickers start at today, so the list first shows a single day. Setting them
                // also raises fromToDateChanged, which refills the list.
                fromDateTimePicker.Value = System.DateTime.Today;
                toDateTimePicker.Value = System.DateTime.Today;

                FillStatsListView();
                if (!serverOptions.EnableUserStatistics)
                {
                    warningLabel.Visible = true;
                    csvButton.Visible = false;
                }
                else
                {
                    warningLabel.Visible = false;
                    csvButton.Visible = true;
                }
            }

            if (!InterfaceConstructors.AutoWhitelistingInstalled())
            {
                autoWhiteListingCheckBox.Visible = false;
                whiteListWaitTimeLabel.Visible = false;
                autoWhiteListWaitTimeNumericUpDown.Visible = false;
            }

            // The mere existence of this file in the program folder changes three checkbox
            // captions; its contents are not read.
            if (File.Exists(Path.Combine(serverSettings.ProgramPath, "pa.txt")))
            {
                noPop3CheckBox.Text = "No secondary POP3";
                noSMTPCheckBox.Text = "No OUT";
                noImapCheckBox.Text = "No IN";
            }

            if (userRecord.PageSize == 0)
            {
                pageSizeComboBox.Text = "All on one page";
            }
            else
            {
                pageSizeComboBox.Text = userRecord.PageSize.ToString();
            }

            // The spam-folder field is editable only when the loaded spam-filter settings report
            // themselves enabled.
            var sa = new SpamAssassin(serverSettings.ConnectionString);
            await sa.LoadAsync();
            spamFolderLabel.Enabled = sa.Enabled;
            spamFolderTextBox.Enabled = sa.Enabled;
        }

        /// <summary>
        /// Rebuilds one row per day from the From date to the To date inclusive; a range from the
        /// 1st to the 3rd gives three rows. Each count starts at -1, and any value still -1 after
        /// GetValuesForDate is shown as "?". Any error, including a reversed range, is shown in a
        /// message box and leaves the list empty.
        /// </summary>
        private void FillStatsListView()
        {
            try
            {
                userStatsListView.Items.Clear();
                DateTime fromDate = fromDateTimePicker.Value;
                DateTime toDate = toDateTimePicker.Value;
                if (fromDate > toDate)
                {
                    throw new Exception("FROM date cannot be larger then TO date");
                }
                for (DateTime d = fromDate; d <= toDate; d = d.AddDays(1))
                {
                    int totOut = -1, totOutBytes = -1, totIn = -1, totInBytes = -1;
                    UserStats.GetValuesForDate(connectionString, recNo, d, ref totOut,
                                               ref totOutBytes, ref totIn, ref totInBytes);
                    var item = new ListViewItem();
                    item.Text = d.ToString("dd MMM yyyy");
                    if (totOut == -1)
                        _ = item.SubItems.Add("?");
                    else
                        _ = item.SubItems.Add(totOut.ToString("n0"));
                    if (totOutBytes == -1)
                        _ = item.SubItems.Add("?");
                    else
                        _ = item.SubItems.Add(totOutBytes.ToString("n0"));
                    if (totIn == -1)
                        _ = item.SubItems.Add("?");
                    else
                        _ = item.SubItems.Add(totIn.ToString("n0"));
                    if (totInBytes == -1)
                        _ = item.SubItems.Add("?");
                    else
                        _ = item.SubItems.Add(totInBytes.ToString("n0"));
                    _ = userStatsListView.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, MailServerMainForm.HelpFileName,
                           HelpNavigator.Topic, "UserSettings.htm");
        }

        /// <summary>
        /// Only edit mode has a stored mailbox to measure. Below 1 MB (1048576 bytes) the label
        /// shows exact bytes. Above that it shows whole megabytes by shifting right 20 bits, so
        /// 5,500,000 bytes shows as "5 Mb".
        /// </summary>
        private void RecalculateUsage()
        {
            try
            {
                if (!userNameTextBox.Enabled)
                {
                    string userName = userNameTextBox.Text;
                    string domainGroup = domainGroupComboBox.Text;

                    long mailboxUsage = Users.GetUsageForUser(connectionString, userName, domainGroup);

                    if (mailboxUsage < 1048576)
                    {
                        currentUsageLabel.Text = string.Format("Uses {0:n0} bytes", mailboxUsage);
                    }
                    else
                    {
                        currentUsageLabel.Text = string.Format("Uses {0:n0} Mb", mailboxUsage >> 20);
                    }
                }
                else
                {
                    currentUsageLabel.Text = "";
                }
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void fromToDateChanged(object sender, EventArgs e)
        {
            FillStatsListView();
        }

        private void csvButton_Click(object sender, EventArgs e)
        {
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                SaveToCsvFile(saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Writes the same inclusive date range as FillStatsListView, with a header row and
        /// month/day/year dates. Counts still -1 are written as -1, not "?". A reversed range
        /// throws before the file is created, and the using block closes the file even if a query
        /// fails.
        /// </summary>
        private void SaveToCsvFile(string fileName)
        {
            try
            {
                DateTime fromDate = fromDateTimePicker.Value;
                DateTime toDate = toDateTimePicker.Value;
                if (fromDate > toDate)
                {
                    throw new Exception("FROM date cannot be larger then TO date");
                }

                DateTime d = fromDate;
                using (var sw = new StreamWriter(fileName))
                {
                    sw.WriteLine("Date,TotalOut,TotalOutBytes,TotalIn,TotalInBytes");
                    for (; d <= toDate; d = d.AddDays(1.0))
                    {
                        int totOut = -1, totOutBytes = -1, totIn = -1, totInBytes = -1;
                        UserStats.GetValuesForDate(connectionString, recNo, d, ref totOut,
                                                   ref totOutBytes, ref totIn, ref totInBytes);
                        sw.WriteLine(string.Format("{0},{1},{2},{3},{4}", d.ToString("MM/dd/yyyy"),
                                                   totOut, totOutBytes, totIn, totInBytes));
                    }
                }
                _ = MessageBox.Show("Export Successful", "To CSV...", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Only runs after confirmation. The list is refilled right after the reset so it shows the
        /// new values.
        /// </summary>
        private void resetButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset statistics for this user?", "Confirm",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                UserStats.ResetStatsForUser(connectionString, recNo);
                FillStatsListView();
                _ = MessageBox.Show("Statistics have been reset", "Reset Stats",
                                   MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Refreshes the usage label from the database.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            RecalculateUsage();
        }

        /// <summary>
        /// A new id is 32 hex digits with no hyphens ("N" format). Its box is read-only, so this is
        /// the only way to change the id in the form; the value reaches the record through the
        /// CalendarId binding, and the URL preview is rebuilt from it.
        /// </summary>
        private void resetCalendarIdButton_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            calendarIdTextBox.Text = Guid.NewGuid().ToString("N");
            calendarIdTextBox.Focus();
            calendarUrlTextBox.Text = MakeCalendarUrl(calendarIdTextBox.Text);
        }

        private void copyToClipboardButton_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Clipboard.SetText(calendarUrlTextBox.Text);
            _ = MessageBox.Show("The URL has been copied to clipboard", "Calendar URL", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Opens the calendar help page with the system's default handler.
        /// </summary>
        private void linkLabel1_LinkClicked_1(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _ = System.Diagnostics.Process.Start("https://www.galranex.com/rootpages/MailServer/Docs/Calendar.html");
        }

        private IContainer components = null;

        /// <summary>
        /// Disposes the designer container, which owns the binding source, before the base form
        /// disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private Button okButton;
        private Button cancelButton;
        private TabControl userTabControl;
        private TabPage generalTabPage;
        private TabPage forwardingTabPage;
        private TextBox confirmPasswordTextBox;
        private Label confirmPasswordLabel;
        private TextBox passwordTextBox;
        private Label passwordLabel;
        private Label userNameLabel;
        private NumericUpDown mailboxSizeNumericUpDown;
        private Label mailboxSizeLabel;
        private ComboBox domainGroupComboBox;
        private Label domainGroupLabel;
        private TextBox forwardAddressTextBox;
        private Label forwardAddressLabel;
        private CheckBox noPop3CheckBox;
        private CheckBox noImapCheckBox;
        private CheckBox dummyAccountCheckBox;
        private CheckBox disabledCheckBox;
        private CheckBox noSMTPCheckBox;
        private CheckBox noWebCheckBox;
        private CheckBox keepCopiesCheckBox;
        /// <summary>
        /// Public, so the caller can read it; its Enabled state is the insert/edit mode flag.
        /// </summary>
        public TextBox userNameTextBox;
        private Label lastLoginProtocolLabel;
        private Label lastLoginDateTimeLabel;
        private Label lastLoginIPAddressLabel;
        private Label lastLoginIPAddressInfoLabel;
        private Label lastLoginProtocolInfoLabel;
        private Label lastLoginDateTimeInfoLabel;
        private ComboBox aliasOfComboBox;
        private Label aliasOfLabel;
        private Label currentUsageLabel;
        private TabPage autoresponderTabPage;
        private Label autoresponderSubjectLabel;
        private CheckBox autoresponderEnabledCheckBox;
        private TextBox autoresponderCharsetTextBox;
        private Label autoresponderCharsetLabel;
        private ComboBox autoresponderEncodingComboBox;
        private Label autoresponderEncodingLabel;
        private TextBox autoresponderBodyTextBox;
        private TextBox autoresponderSubjectTextBox;
        private TextBox whiteListsTextBox;
        private Label whiteListsLabel;
        private TabPage webInterfaceTabPage;
        private Label pageSizeLabel;
        private TextBox realNameTextBox;
        private Label realNameLabel;
        /// <summary>
        /// Binds the controls to the current UserRecord; FillDefaults and FillAsync replace its
        /// DataSource.
        /// </summary>
        private BindingSource userRecordBindingSource;
        /// <summary>
        /// Not data-bound; it is translated by EditUserForm_Load and okButton_Click.
        /// </summary>
        private ComboBox pageSizeComboBox;
        private Button helpButton;
        private TabPage filtersTabPage;
        private GroupBox attFiltersGroupBox;
        private GroupBox textFiltersGroupBox;
        private CheckBox textFiltersScanMessageBodiesCheckBox;
        private CheckBox textFiltersCaseSensitiveCheckBox;
        private TextBox textFiltersValuesTextBox;
        private Label textFiltersInfoLabel;
        private CheckBox textFiltersDisabledCheckBox;
        private CheckBox attFiltersDisabledCheckBox;
        private Label attFiltersInfoLabel;
        private TextBox attFiltersTextBox;
        private GroupBox groupBox1;
        private TextBox junkFolderNameTextBox;
        private Label junkFolderNameLabel;
        private CheckBox useJunkFolderCheckBox;
        private NumericUpDown autoresponderHoursUpDown;
        private Label autoresponderHoursLabel;
        private CheckBox noGreylistingCheckBox;
        private CheckBox noGlobalFilteringCheckBox;
        private TabPage statisticsTabPage;
        private DateTimePicker toDateTimePicker;
        private Label toLabel;
        private DateTimePicker fromDateTimePicker;
        private ListView userStatsListView;
        private ColumnHeader dateColumnHeader;
        private ColumnHeader sentMsgColumnHeader;
        private ColumnHeader sentBytesColumnHeader;
        private ColumnHeader receivedMsgColumnHeader;
        private ColumnHeader receivedBytesColumnHeader;
        private Button csvButton;
        private Button resetButton;
        private SaveFileDialog saveFileDialog;
        private Label fromLabel;
        private Label warningLabel;
        private TextBox returnAddressTextBox;
        private Label returnAddressLabel;
        private TextBox sentItemsFolderTextBox;
        private Label sentItemsFolderLabel;
        private Label maxRcptToLabel;
        private NumericUpDown maxRcptToUpDown;
        private Label actualRcptToLabel;
        private Label whiteListWaitTimeLabel;
        private CheckBox autoWhiteListingCheckBox;
        private NumericUpDown autoWhiteListWaitTimeNumericUpDown;
        private TabPage antiSpamTabPage;
        private ComboBox globalTextFiltersComboBox;
        private Label globalTextFiltersLabel;
        private Label globalAttachmentFiltersLabel;
        private Label dnsblLabel;
        private ComboBox reversePtrComboBox;
        private Label reversePtrLabel;
        private ComboBox greylistingComboBox;
        private Label greylistingLabel;
        private ComboBox spfComboBox;
        private Label spfLabel;
        private ComboBox clamAntivirusComboBox;
        private Label clamAntivirusLabel;
        private ComboBox globalAttachmentFiltersComboBox;
        private ComboBox dnsblComboBox;
        private ComboBox geoIpComboBox;
        private Label geoIPLabel;
        private ComboBox addressVerificationComboBox;
        private Label addressVerificationLabel;
        private CheckBox forwardMailFromCheckBox;
        private TextBox spamFolderTextBox;
        private Label spamFolderLabel;
        /// <summary>
        /// Not data-bound; its index is offset by one from SARejectAction.
        /// </summary>
        private ComboBox spamAssassinComboBox;
        private Label spamAssassinLabel;
        private Label calendarIdExample;
        private TextBox calendarIdTextBox;
        private Label calendarIdLabel;
        private LinkLabel resetCalendarIdButton;
        private TextBox calendarUrlTextBox;
        private Label calendarDisabledLabel;
        private Label calendarIdWarningLabel;
        private LinkLabel copyToClipboardButton;
        private LinkLabel linkLabel1;
        private TextBox archiveFolderTextBox;
        private Label archiveFolderLabel;
        private TextBox deletedItemsFolderTextBox;
        private Label deletedItemsFolderLabel;
        private CheckBox noReplyCheckBox;

        /// <summary>
        /// Builds the controls, tabs and bindings. The bindings target properties of
        /// userRecordBindingSource. The tri-state combos bind SelectedIndex, so their item order
        /// "Inherited", "Enabled", "Disabled" fixes the stored values 0, 1 and 2. Controls tagged
        /// "1" are the ones aliasOfComboBox_SelectedIndexChanged hides for aliases. The password
        /// boxes, page size and spam-action combo are deliberately unbound and handled in code.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            okButton = new Button();
            cancelButton = new Button();
            userTabControl = new TabControl();
            generalTabPage = new TabPage();
            actualRcptToLabel = new Label();
            maxRcptToUpDown = new NumericUpDown();
            userRecordBindingSource = new BindingSource(components);
            maxRcptToLabel = new Label();
            noGlobalFilteringCheckBox = new CheckBox();
            noGreylistingCheckBox = new CheckBox();
            currentUsageLabel = new Label();
            aliasOfComboBox = new ComboBox();
            aliasOfLabel = new Label();
            lastLoginIPAddressInfoLabel = new Label();
            lastLoginProtocolInfoLabel = new Label();
            lastLoginDateTimeInfoLabel = new Label();
            lastLoginIPAddressLabel = new Label();
            lastLoginProtocolLabel = new Label();
            lastLoginDateTimeLabel = new Label();
            noSMTPCheckBox = new CheckBox();
            noWebCheckBox = new CheckBox();
            noPop3CheckBox = new CheckBox();
            noImapCheckBox = new CheckBox();
            dummyAccountCheckBox = new CheckBox();
            disabledCheckBox = new CheckBox();
            mailboxSizeNumericUpDown = new NumericUpDown();
            mailboxSizeLabel = new Label();
            domainGroupComboBox = new ComboBox();
            domainGroupLabel = new Label();
            confirmPasswordTextBox = new TextBox();
            confirmPasswordLabel = new Label();
            passwordTextBox = new TextBox();
            passwordLabel = new Label();
            userNameTextBox = new TextBox();
            userNameLabel = new Label();
            forwardingTabPage = new TabPage();
            forwardMailFromCheckBox = new CheckBox();
            autoWhiteListWaitTimeNumericUpDown = new NumericUpDown();
            whiteListWaitTimeLabel = new Label();
            autoWhiteListingCheckBox = new CheckBox();
            whiteListsTextBox = new TextBox();
            whiteListsLabel = new Label();
            keepCopiesCheckBox = new CheckBox();
            forwardAddressTextBox = new TextBox();
            forwardAddressLabel = new Label();
            autoresponderTabPage = new TabPage();
            autoresponderHoursUpDown = new NumericUpDown();
            autoresponderHoursLabel = new Label();
            autoresponderCharsetTextBox = new TextBox();
            autoresponderCharsetLabel = new Label();
            autoresponderEncodingComboBox = new ComboBox();
            autoresponderEncodingLabel = new Label();
            autoresponderBodyTextBox = new TextBox();
            autoresponderSubjectTextBox = new TextBox();
            autoresponderSubjectLabel = new Label();
            autoresponderEnabledCheckBox = new CheckBox();
            webInterfaceTabPage = new TabPage();
            archiveFolderTextBox = new TextBox();
            archiveFolderLabel = new Label();
            deletedItemsFolderTextBox = new TextBox();
            deletedItemsFolderLabel = new Label();
            linkLabel1 = new LinkLabel();
            copyToClipboardButton = new LinkLabel();
            calendarDisabledLabel = new Label();
            calendarIdWarningLabel = new Label();
            calendarUrlTextBox = new TextBox();
            resetCalendarIdButton = new LinkLabel();
            calendarIdExample = new Label();
            calendarIdTextBox = new TextBox();
            calendarIdLabel = new Label();
            sentItemsFolderTextBox = new TextBox();
            sentItemsFolderLabel = new Label();
            returnAddressTextBox = new TextBox();
            returnAddressLabel = new Label();
            pageSizeComboBox = new ComboBox();
            realNameTextBox = new TextBox();
            realNameLabel = new Label();
            pageSizeLabel = new Label();
            antiSpamTabPage = new TabPage();
            spamAssassinComboBox = new ComboBox();
            spamAssassinLabel = new Label();
            spamFolderTextBox = new TextBox();
            spamFolderLabel = new Label();
            geoIpComboBox = new ComboBox();
            geoIPLabel = new Label();
            addressVerificationComboBox = new ComboBox();
            addressVerificationLabel = new Label();
            dnsblComboBox = new ComboBox();
            dnsblLabel = new Label();
            reversePtrComboBox = new ComboBox();
            reversePtrLabel = new Label();
            greylistingComboBox = new ComboBox();
            greylistingLabel = new Label();
            spfComboBox = new ComboBox();
            spfLabel = new Label();
            clamAntivirusComboBox = new ComboBox();
            clamAntivirusLabel = new Label();
            globalAttachmentFiltersComboBox = new ComboBox();
            globalAttachmentFiltersLabel = new Label();
            globalTextFiltersComboBox = new ComboBox();
            globalTextFiltersLabel = new Label();
            filtersTabPage = new TabPage();
            groupBox1 = new GroupBox();
            junkFolderNameTextBox = new TextBox();
            junkFolderNameLabel = new Label();
            useJunkFolderCheckBox = new CheckBox();
            attFiltersGroupBox = new GroupBox();
            attFiltersTextBox = new TextBox();
            attFiltersInfoLabel = new Label();
            attFiltersDisabledCheckBox = new CheckBox();
            textFiltersGroupBox = new GroupBox();
            textFiltersScanMessageBodiesCheckBox = new CheckBox();
            textFiltersCaseSensitiveCheckBox = new CheckBox();
            textFiltersValuesTextBox = new TextBox();
            textFiltersInfoLabel = new Label();
            textFiltersDisabledCheckBox = new CheckBox();
            statisticsTabPage = new TabPage();
            warningLabel = new Label();
            fromLabel = new Label();
            fromDateTimePicker = new DateTimePicker();
            toLabel = new Label();
            toDateTimePicker = new DateTimePicker();
            userStatsListView = new ListView();
            dateColumnHeader = new ColumnHeader();
            sentMsgColumnHeader = new ColumnHeader();
            sentBytesColumnHeader = new ColumnHeader();
            receivedMsgColumnHeader = new ColumnHeader();
            receivedBytesColumnHeader = new ColumnHeader();
            csvButton = new Button();
            resetButton = new Button();
            helpButton = new Button();
            saveFileDialog = new SaveFileDialog();
            noReplyCheckBox = new CheckBox();
            userTabControl.SuspendLayout();
            generalTabPage.SuspendLayout();
            ((ISupportInitialize)maxRcptToUpDown).BeginInit();
            ((ISupportInitialize)userRecordBindingSource).BeginInit();
            ((ISupportInitialize)mailboxSizeNumericUpDown).BeginInit();
            forwardingTabPage.SuspendLayout();
            ((ISupportInitialize)autoWhiteListWaitTimeNumericUpDown).BeginInit();
            autoresponderTabPage.SuspendLayout();
            ((ISupportInitialize)autoresponderHoursUpDown).BeginInit();
            webInterfaceTabPage.SuspendLayout();
            antiSpamTabPage.SuspendLayout();
            filtersTabPage.SuspendLayout();
            groupBox1.SuspendLayout();
            attFiltersGroupBox.SuspendLayout();
            textFiltersGroupBox.SuspendLayout();
            statisticsTabPage.SuspendLayout();
            SuspendLayout();
            // okButton
            okButton.Location = new Point(154, 492);
            okButton.Name = "okButton";
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 1;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += okButton_Click;
            // cancelButton
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(235, 492);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 2;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            // userTabControl
            userTabControl.Controls.Add(generalTabPage);
            userTabControl.Controls.Add(forwardingTabPage);
            userTabControl.Controls.Add(autoresponderTabPage);
            userTabControl.Controls.Add(webInterfaceTabPage);
            userTabControl.Controls.Add(antiSpamTabPage);
            userTabControl.Controls.Add(filtersTabPage);
            userTabControl.Controls.Add(statisticsTabPage);
            userTabControl.Dock = DockStyle.Top;
            userTabControl.Location = new Point(0, 0);
            userTabControl.Multiline = true;
            userTabControl.Name = "userTabControl";
            userTabControl.SelectedIndex = 0;
            userTabControl.Size = new Size(419, 471);
            userTabControl.TabIndex = 0;
            // generalTabPage
            generalTabPage.Controls.Add(noReplyCheckBox);
            generalTabPage.Controls.Add(actualRcptToLabel);
            generalTabPage.Controls.Add(maxRcptToUpDown);
            generalTabPage.Controls.Add(maxRcptToLabel);
            generalTabPage.Controls.Add(noGlobalFilteringCheckBox);
            generalTabPage.Controls.Add(noGreylistingCheckBox);
            generalTabPage.Controls.Add(currentUsageLabel);
            generalTabPage.Controls.Add(aliasOfComboBox);
            generalTabPage.Controls.Add(aliasOfLabel);
            generalTabPage.Controls.Add(lastLoginIPAddressInfoLabel);
            generalTabPage.Controls.Add(lastLoginProtocolInfoLabel);
            generalTabPage.Controls.Add(lastLoginDateTimeInfoLabel);
            generalTabPage.Controls.Add(lastLoginIPAddressLabel);
            generalTabPage.Controls.Add(lastLoginProtocolLabel);
            generalTabPage.Controls.Add(lastLoginDateTimeLabel);
            generalTabPage.Controls.Add(noSMTPCheckBox);
            generalTabPage.Controls.Add(noWebCheckBox);
            generalTabPage.Controls.Add(noPop3CheckBox);
            generalTabPage.Controls.Add(noImapCheckBox);
            generalTabPage.Controls.Add(dummyAccountCheckBox);
            generalTabPage.Controls.Add(disabledCheckBox);
            generalTabPage.Controls.Add(mailboxSizeNumericUpDown);
            generalTabPage.Controls.Add(mailboxSizeLabel);
            generalTabPage.Controls.Add(domainGroupComboBox);
            generalTabPage.Controls.Add(domainGroupLabel);
            generalTabPage.Controls.Add(confirmPasswordTextBox);
            generalTabPage.Controls.Add(confirmPasswordLabel);
            generalTabPage.Controls.Add(passwordTextBox);
            generalTabPage.Controls.Add(passwordLabel);
            generalTabPage.Controls.Add(userNameTextBox);
            generalTabPage.Controls.Add(userNameLabel);
            generalTabPage.Location = new Point(4, 40);
            generalTabPage.Name = "generalTabPage";
            generalTabPage.Padding = new Padding(3);
            generalTabPage.Size = new Size(411, 427);
            generalTabPage.TabIndex = 0;
            generalTabPage.Text = "General";
            generalTabPage.UseVisualStyleBackColor = true;
            // actualRcptToLabel
            actualRcptToLabel.AutoSize = true;
            actualRcptToLabel.Location = new Point(305, 172);
            actualRcptToLabel.Name = "actualRcptToLabel";
            actualRcptToLabel.Size = new Size(41, 13);
            actualRcptToLabel.TabIndex = 15;
            actualRcptToLabel.Tag = "1";
            actualRcptToLabel.Text = "Used 0";
            // maxRcptToUpDown
            maxRcptToUpDown.DataBindings.Add(new Binding("Value", userRecordBindingSource, "MaxRcptTo", true));
            maxRcptToUpDown.Location = new Point(231, 170);
            maxRcptToUpDown.Maximum = new decimal(new int[] { 32767, 0, 0, 0 });
            maxRcptToUpDown.Name = "maxRcptToUpDown";
            maxRcptToUpDown.Size = new Size(66, 20);
            maxRcptToUpDown.TabIndex = 14;
            maxRcptToUpDown.Tag = "1";
            maxRcptToUpDown.TextAlign = HorizontalAlignment.Right;
            // userRecordBindingSource
            userRecordBindingSource.DataSource = typeof(IUserRecord);
            // maxRcptToLabel
            maxRcptToLabel.AutoSize = true;
            maxRcptToLabel.Location = new Point(8, 172);
            maxRcptToLabel.Name = "maxRcptToLabel";
            maxRcptToLabel.Size = new Size(215, 13);
            maxRcptToLabel.TabIndex = 13;
            maxRcptToLabel.Tag = "1";
            maxRcptToLabel.Text = "Max RCPT TO commands/day (0 = no limit):";
            // noGlobalFilteringCheckBox
            noGlobalFilteringCheckBox.AutoSize = true;
            noGlobalFilteringCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "NoGlobalFiltering", true));
            noGlobalFilteringCheckBox.Location = new Point(190, 271);
            noGlobalFilteringCheckBox.Name = "noGlobalFilteringCheckBox";
            noGlobalFilteringCheckBox.Size = new Size(197, 17);
            noGlobalFilteringCheckBox.TabIndex = 23;
            noGlobalFilteringCheckBox.Tag = "1";
            noGlobalFilteringCheckBox.Text = "Do not apply global security features";
            noGlobalFilteringCheckBox.UseVisualStyleBackColor = true;
            noGlobalFilteringCheckBox.Visible = false;
            // noGreylistingCheckBox
            noGreylistingCheckBox.AutoSize = true;
            noGreylistingCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "NoGreylisting", true));
            noGreylistingCheckBox.Location = new Point(16, 271);
            noGreylistingCheckBox.Name = "noGreylistingCheckBox";
            noGreylistingCheckBox.Size = new Size(91, 17);
            noGreylistingCheckBox.TabIndex = 22;
            noGreylistingCheckBox.Tag = "1";
            noGreylistingCheckBox.Text = "No Greylisting";
            noGreylistingCheckBox.UseVisualStyleBackColor = true;
            // currentUsageLabel
            currentUsageLabel.AutoSize = true;
            currentUsageLabel.Location = new Point(305, 149);
            currentUsageLabel.Name = "currentUsageLabel";
            currentUsageLabel.Size = new Size(58, 13);
            currentUsageLabel.TabIndex = 12;
            currentUsageLabel.Text = "Uses 0 Mb";
            // aliasOfComboBox
            aliasOfComboBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "AliasOf", true));
            aliasOfComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            aliasOfComboBox.FormattingEnabled = true;
            aliasOfComboBox.Location = new Point(161, 68);
            aliasOfComboBox.Name = "aliasOfComboBox";
            aliasOfComboBox.Size = new Size(202, 21);
            aliasOfComboBox.TabIndex = 5;
            aliasOfComboBox.SelectedIndexChanged += aliasOfComboBox_SelectedIndexChanged;
            // aliasOfLabel
            aliasOfLabel.AutoSize = true;
            aliasOfLabel.Location = new Point(8, 71);
            aliasOfLabel.Name = "aliasOfLabel";
            aliasOfLabel.Size = new Size(44, 13);
            aliasOfLabel.TabIndex = 4;
            aliasOfLabel.Text = "Alias of:";
            // lastLoginIPAddressInfoLabel
            lastLoginIPAddressInfoLabel.AutoSize = true;
            lastLoginIPAddressInfoLabel.DataBindings.Add(new Binding("Text", userRecordBindingSource, "LastLoginIPAddress", true));
            lastLoginIPAddressInfoLabel.Location = new Point(187, 374);
            lastLoginIPAddressInfoLabel.Name = "lastLoginIPAddressInfoLabel";
            lastLoginIPAddressInfoLabel.Size = new Size(88, 13);
            lastLoginIPAddressInfoLabel.TabIndex = 30;
            lastLoginIPAddressInfoLabel.Tag = "1";
            lastLoginIPAddressInfoLabel.Text = "123.456.789.123";
            // lastLoginProtocolInfoLabel
            lastLoginProtocolInfoLabel.AutoSize = true;
            lastLoginProtocolInfoLabel.DataBindings.Add(new Binding("Text", userRecordBindingSource, "LastLoginProtocol", true));
            lastLoginProtocolInfoLabel.Location = new Point(187, 352);
            lastLoginProtocolInfoLabel.Name = "lastLoginProtocolInfoLabel";
            lastLoginProtocolInfoLabel.Size = new Size(33, 13);
            lastLoginProtocolInfoLabel.TabIndex = 28;
            lastLoginProtocolInfoLabel.Tag = "1";
            lastLoginProtocolInfoLabel.Text = "IMAP";
            // lastLoginDateTimeInfoLabel
            lastLoginDateTimeInfoLabel.AutoSize = true;
            lastLoginDateTimeInfoLabel.DataBindings.Add(new Binding("Text", userRecordBindingSource, "LastLoginDateTime", true, DataSourceUpdateMode.OnValidation, null, "F"));
            lastLoginDateTimeInfoLabel.Location = new Point(187, 329);
            lastLoginDateTimeInfoLabel.Name = "lastLoginDateTimeInfoLabel";
            lastLoginDateTimeInfoLabel.Size = new Size(157, 13);
            lastLoginDateTimeInfoLabel.TabIndex = 26;
            lastLoginDateTimeInfoLabel.Tag = "1";
            lastLoginDateTimeInfoLabel.Text = "December 8 2006, 12:12:12 am";
            // lastLoginIPAddressLabel
            lastLoginIPAddressLabel.AutoSize = true;
            lastLoginIPAddressLabel.Location = new Point(13, 374);
            lastLoginIPAddressLabel.Name = "lastLoginIPAddressLabel";
            lastLoginIPAddressLabel.Size = new Size(108, 13);
            lastLoginIPAddressLabel.TabIndex = 29;
            lastLoginIPAddressLabel.Tag = "1";
            lastLoginIPAddressLabel.Text = "Last login IP address:";
            // lastLoginProtocolLabel
            lastLoginProtocolLabel.AutoSize = true;
            lastLoginProtocolLabel.Location = new Point(13, 352);
            lastLoginProtocolLabel.Name = "lastLoginProtocolLabel";
            lastLoginProtocolLabel.Size = new Size(96, 13);
            lastLoginProtocolLabel.TabIndex = 27;
            lastLoginProtocolLabel.Tag = "1";
            lastLoginProtocolLabel.Text = "Last login protocol:";
            // lastLoginDateTimeLabel
            lastLoginDateTimeLabel.AutoSize = true;
            lastLoginDateTimeLabel.Location = new Point(13, 329);
            lastLoginDateTimeLabel.Name = "lastLoginDateTimeLabel";
            lastLoginDateTimeLabel.Size = new Size(122, 13);
            lastLoginDateTimeLabel.TabIndex = 25;
            lastLoginDateTimeLabel.Tag = "1";
            lastLoginDateTimeLabel.Text = "Last login date and time:";
            // noSMTPCheckBox
            noSMTPCheckBox.AutoSize = true;
            noSMTPCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "NoSmtp", true));
            noSMTPCheckBox.Location = new Point(190, 247);
            noSMTPCheckBox.Name = "noSMTPCheckBox";
            noSMTPCheckBox.Size = new Size(73, 17);
            noSMTPCheckBox.TabIndex = 21;
            noSMTPCheckBox.Tag = "1";
            noSMTPCheckBox.Text = "No SMTP";
            noSMTPCheckBox.UseVisualStyleBackColor = true;
            noSMTPCheckBox.Visible = false;
            // noWebCheckBox
            noWebCheckBox.AutoSize = true;
            noWebCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "NoWeb", true));
            noWebCheckBox.Location = new Point(16, 247);
            noWebCheckBox.Name = "noWebCheckBox";
            noWebCheckBox.Size = new Size(66, 17);
            noWebCheckBox.TabIndex = 20;
            noWebCheckBox.Tag = "1";
            noWebCheckBox.Text = "No Web";
            noWebCheckBox.UseVisualStyleBackColor = true;
            // noPop3CheckBox
            noPop3CheckBox.AutoSize = true;
            noPop3CheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "NoPop3", true));
            noPop3CheckBox.Location = new Point(190, 223);
            noPop3CheckBox.Name = "noPop3CheckBox";
            noPop3CheckBox.Size = new Size(71, 17);
            noPop3CheckBox.TabIndex = 19;
            noPop3CheckBox.Tag = "1";
            noPop3CheckBox.Text = "No POP3";
            noPop3CheckBox.UseVisualStyleBackColor = true;
            // noImapCheckBox
            noImapCheckBox.AutoSize = true;
            noImapCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "NoImap", true));
            noImapCheckBox.Location = new Point(16, 222);
            noImapCheckBox.Name = "noImapCheckBox";
            noImapCheckBox.Size = new Size(69, 17);
            noImapCheckBox.TabIndex = 18;
            noImapCheckBox.Tag = "1";
            noImapCheckBox.Text = "No IMAP";
            noImapCheckBox.UseVisualStyleBackColor = true;
            // dummyAccountCheckBox
            dummyAccountCheckBox.AutoSize = true;
            dummyAccountCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "DummyAccount", true));
            dummyAccountCheckBox.Location = new Point(190, 199);
            dummyAccountCheckBox.Name = "dummyAccountCheckBox";
            dummyAccountCheckBox.Size = new Size(61, 17);
            dummyAccountCheckBox.TabIndex = 17;
            dummyAccountCheckBox.Tag = "1";
            dummyAccountCheckBox.Text = "Dummy";
            dummyAccountCheckBox.UseVisualStyleBackColor = true;
            // disabledCheckBox
            disabledCheckBox.AutoSize = true;
            disabledCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "Disabled", true));
            disabledCheckBox.Location = new Point(16, 199);
            disabledCheckBox.Name = "disabledCheckBox";
            disabledCheckBox.Size = new Size(67, 17);
            disabledCheckBox.TabIndex = 16;
            disabledCheckBox.Tag = "1";
            disabledCheckBox.Text = "Disabled";
            disabledCheckBox.UseVisualStyleBackColor = true;
            // mailboxSizeNumericUpDown
            mailboxSizeNumericUpDown.DataBindings.Add(new Binding("Value", userRecordBindingSource, "MailboxSize", true));
            mailboxSizeNumericUpDown.Location = new Point(231, 146);
            mailboxSizeNumericUpDown.Maximum = new decimal(new int[] { 32767, 0, 0, 0 });
            mailboxSizeNumericUpDown.Name = "mailboxSizeNumericUpDown";
            mailboxSizeNumericUpDown.Size = new Size(66, 20);
            mailboxSizeNumericUpDown.TabIndex = 11;
            mailboxSizeNumericUpDown.Tag = "1";
            mailboxSizeNumericUpDown.TextAlign = HorizontalAlignment.Right;
            // mailboxSizeLabel
            mailboxSizeLabel.AutoSize = true;
            mailboxSizeLabel.Location = new Point(6, 149);
            mailboxSizeLabel.Name = "mailboxSizeLabel";
            mailboxSizeLabel.Size = new Size(147, 13);
            mailboxSizeLabel.TabIndex = 10;
            mailboxSizeLabel.Tag = "1";
            mailboxSizeLabel.Text = "Mailbox size (Mb, 0 = no limit):";
            // domainGroupComboBox
            domainGroupComboBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "DomainGroup", true));
            domainGroupComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            domainGroupComboBox.FormattingEnabled = true;
            domainGroupComboBox.Location = new Point(161, 41);
            domainGroupComboBox.Name = "domainGroupComboBox";
            domainGroupComboBox.Size = new Size(202, 21);
            domainGroupComboBox.TabIndex = 3;
            // domainGroupLabel
            domainGroupLabel.AutoSize = true;
            domainGroupLabel.Location = new Point(6, 44);
            domainGroupLabel.Name = "domainGroupLabel";
            domainGroupLabel.Size = new Size(76, 13);
            domainGroupLabel.TabIndex = 2;
            domainGroupLabel.Text = "Domain group:";
            // confirmPasswordTextBox
            confirmPasswordTextBox.Location = new Point(161, 121);
            confirmPasswordTextBox.MaxLength = 20;
            confirmPasswordTextBox.Name = "confirmPasswordTextBox";
            confirmPasswordTextBox.PasswordChar = '●';
            confirmPasswordTextBox.Size = new Size(202, 20);
            confirmPasswordTextBox.TabIndex = 9;
            confirmPasswordTextBox.Tag = "1";
            // confirmPasswordLabel
            confirmPasswordLabel.AutoSize = true;
            confirmPasswordLabel.Location = new Point(6, 124);
            confirmPasswordLabel.Name = "confirmPasswordLabel";
            confirmPasswordLabel.Size = new Size(93, 13);
            confirmPasswordLabel.TabIndex = 8;
            confirmPasswordLabel.Tag = "1";
            confirmPasswordLabel.Text = "Confirm password:";
            // passwordTextBox
            passwordTextBox.Location = new Point(161, 95);
            passwordTextBox.MaxLength = 20;
            passwordTextBox.Name = "passwordTextBox";
            passwordTextBox.PasswordChar = '●';
            passwordTextBox.Size = new Size(202, 20);
            passwordTextBox.TabIndex = 7;
            passwordTextBox.Tag = "1";
            // passwordLabel
            passwordLabel.AutoSize = true;
            passwordLabel.Location = new Point(6, 98);
            passwordLabel.Name = "passwordLabel";
            passwordLabel.Size = new Size(56, 13);
            passwordLabel.TabIndex = 6;
            passwordLabel.Tag = "1";
            passwordLabel.Text = "Password:";
            // userNameTextBox
            userNameTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "UserName", true));
            userNameTextBox.Location = new Point(161, 15);
            userNameTextBox.MaxLength = 64;
            userNameTextBox.Name = "userNameTextBox";
            userNameTextBox.Size = new Size(202, 20);
            userNameTextBox.TabIndex = 1;
            // userNameLabel
            userNameLabel.AutoSize = true;
            userNameLabel.Location = new Point(6, 18);
            userNameLabel.Name = "userNameLabel";
            userNameLabel.Size = new Size(61, 13);
            userNameLabel.TabIndex = 0;
            userNameLabel.Text = "User name:";
            // forwardingTabPage
            forwardingTabPage.Controls.Add(forwardMailFromCheckBox);
            forwardingTabPage.Controls.Add(autoWhiteListWaitTimeNumericUpDown);
            forwardingTabPage.Controls.Add(whiteListWaitTimeLabel);
            forwardingTabPage.Controls.Add(autoWhiteListingCheckBox);
            forwardingTabPage.Controls.Add(whiteListsTextBox);
            forwardingTabPage.Controls.Add(whiteListsLabel);
            forwardingTabPage.Controls.Add(keepCopiesCheckBox);
            forwardingTabPage.Controls.Add(forwardAddressTextBox);
            forwardingTabPage.Controls.Add(forwardAddressLabel);
            forwardingTabPage.Location = new Point(4, 40);
            forwardingTabPage.Name = "forwardingTabPage";
            forwardingTabPage.Padding = new Padding(3);
            forwardingTabPage.Size = new Size(411, 427);
            forwardingTabPage.TabIndex = 1;
            forwardingTabPage.Text = "Forwarding and WhiteLists";
            forwardingTabPage.UseVisualStyleBackColor = true;
            // forwardMailFromCheckBox
            forwardMailFromCheckBox.AutoSize = true;
            forwardMailFromCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "ForwardMailFrom", true));
            forwardMailFromCheckBox.Location = new Point(9, 90);
            forwardMailFromCheckBox.Name = "forwardMailFromCheckBox";
            forwardMailFromCheckBox.Size = new Size(220, 17);
            forwardMailFromCheckBox.TabIndex = 3;
            forwardMailFromCheckBox.Text = "Also forward outgoing  mail (MAIL FROM)";
            forwardMailFromCheckBox.UseVisualStyleBackColor = true;
            forwardMailFromCheckBox.Visible = false;
            // autoWhiteListWaitTimeNumericUpDown
            autoWhiteListWaitTimeNumericUpDown.DataBindings.Add(new Binding("Value", userRecordBindingSource, "AutoWhiteListWaitTime", true));
            autoWhiteListWaitTimeNumericUpDown.Location = new Point(312, 348);
            autoWhiteListWaitTimeNumericUpDown.Name = "autoWhiteListWaitTimeNumericUpDown";
            autoWhiteListWaitTimeNumericUpDown.Size = new Size(75, 20);
            autoWhiteListWaitTimeNumericUpDown.TabIndex = 8;
            autoWhiteListWaitTimeNumericUpDown.TextAlign = HorizontalAlignment.Right;
            autoWhiteListWaitTimeNumericUpDown.Visible = false;
            // whiteListWaitTimeLabel
            whiteListWaitTimeLabel.AutoSize = true;
            whiteListWaitTimeLabel.Location = new Point(8, 350);
            whiteListWaitTimeLabel.Name = "whiteListWaitTimeLabel";
            whiteListWaitTimeLabel.Size = new Size(257, 13);
            whiteListWaitTimeLabel.TabIndex = 7;
            whiteListWaitTimeLabel.Text = "Auto whitelist verification wait time (days, 0 = no limit):";
            whiteListWaitTimeLabel.Visible = false;
            // autoWhiteListingCheckBox
            autoWhiteListingCheckBox.AutoSize = true;
            autoWhiteListingCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "AutoWhiteListing", true));
            autoWhiteListingCheckBox.Location = new Point(11, 312);
            autoWhiteListingCheckBox.Name = "autoWhiteListingCheckBox";
            autoWhiteListingCheckBox.Size = new Size(123, 17);
            autoWhiteListingCheckBox.TabIndex = 6;
            autoWhiteListingCheckBox.Text = "Use auto whitelisting";
            autoWhiteListingCheckBox.UseVisualStyleBackColor = true;
            autoWhiteListingCheckBox.Visible = false;
            // whiteListsTextBox
            whiteListsTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "WhiteList", true));
            whiteListsTextBox.Location = new Point(11, 162);
            whiteListsTextBox.MaxLength = 0;
            whiteListsTextBox.Multiline = true;
            whiteListsTextBox.Name = "whiteListsTextBox";
            whiteListsTextBox.Size = new Size(376, 127);
            whiteListsTextBox.TabIndex = 5;
            // whiteListsLabel
            whiteListsLabel.Location = new Point(8, 127);
            whiteListsLabel.Name = "whiteListsLabel";
            whiteListsLabel.Size = new Size(395, 32);
            whiteListsLabel.TabIndex = 4;
            whiteListsLabel.Text = "Accept mail only from following addresses or domains (comma separated list):";
            // keepCopiesCheckBox
            keepCopiesCheckBox.AutoSize = true;
            keepCopiesCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "KeepCopies", true));
            keepCopiesCheckBox.Location = new Point(9, 57);
            keepCopiesCheckBox.Name = "keepCopiesCheckBox";
            keepCopiesCheckBox.Size = new Size(178, 17);
            keepCopiesCheckBox.TabIndex = 2;
            keepCopiesCheckBox.Text = "When forwarding, keep originals";
            keepCopiesCheckBox.UseVisualStyleBackColor = true;
            // forwardAddressTextBox
            forwardAddressTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "ForwardAddress", true));
            forwardAddressTextBox.Location = new Point(130, 16);
            forwardAddressTextBox.Name = "forwardAddressTextBox";
            forwardAddressTextBox.Size = new Size(257, 20);
            forwardAddressTextBox.TabIndex = 0;
            // forwardAddressLabel
            forwardAddressLabel.AutoSize = true;
            forwardAddressLabel.Location = new Point(6, 19);
            forwardAddressLabel.Name = "forwardAddressLabel";
            forwardAddressLabel.Size = new Size(88, 13);
            forwardAddressLabel.TabIndex = 1;
            forwardAddressLabel.Text = "Forward address:";
            // autoresponderTabPage
            autoresponderTabPage.Controls.Add(autoresponderHoursUpDown);
            autoresponderTabPage.Controls.Add(autoresponderHoursLabel);
            autoresponderTabPage.Controls.Add(autoresponderCharsetTextBox);
            autoresponderTabPage.Controls.Add(autoresponderCharsetLabel);
            autoresponderTabPage.Controls.Add(autoresponderEncodingComboBox);
            autoresponderTabPage.Controls.Add(autoresponderEncodingLabel);
            autoresponderTabPage.Controls.Add(autoresponderBodyTextBox);
            autoresponderTabPage.Controls.Add(autoresponderSubjectTextBox);
            autoresponderTabPage.Controls.Add(autoresponderSubjectLabel);
            autoresponderTabPage.Controls.Add(autoresponderEnabledCheckBox);
            autoresponderTabPage.Location = new Point(4, 40);
            autoresponderTabPage.Name = "autoresponderTabPage";
            autoresponderTabPage.Padding = new Padding(3);
            autoresponderTabPage.Size = new Size(411, 427);
            autoresponderTabPage.TabIndex = 2;
            autoresponderTabPage.Text = "Autoresponder";
            autoresponderTabPage.UseVisualStyleBackColor = true;
            // autoresponderHoursUpDown
            autoresponderHoursUpDown.DataBindings.Add(new Binding("Value", userRecordBindingSource, "AutoresponderHours", true));
            autoresponderHoursUpDown.Location = new Point(313, 351);
            autoresponderHoursUpDown.Name = "autoresponderHoursUpDown";
            autoresponderHoursUpDown.Size = new Size(70, 20);
            autoresponderHoursUpDown.TabIndex = 9;
            autoresponderHoursUpDown.TextAlign = HorizontalAlignment.Right;
            // autoresponderHoursLabel
            autoresponderHoursLabel.AutoSize = true;
            autoresponderHoursLabel.Location = new Point(6, 353);
            autoresponderHoursLabel.Name = "autoresponderHoursLabel";
            autoresponderHoursLabel.Size = new Size(277, 13);
            autoresponderHoursLabel.TabIndex = 8;
            autoresponderHoursLabel.Text = "Do not send to same address for hours (0 = always send):";
            // autoresponderCharsetTextBox
            autoresponderCharsetTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "AutoresponderCharset", true));
            autoresponderCharsetTextBox.Location = new Point(69, 318);
            autoresponderCharsetTextBox.MaxLength = 32;
            autoresponderCharsetTextBox.Name = "autoresponderCharsetTextBox";
            autoresponderCharsetTextBox.Size = new Size(149, 20);
            autoresponderCharsetTextBox.TabIndex = 7;
            // autoresponderCharsetLabel
            autoresponderCharsetLabel.AutoSize = true;
            autoresponderCharsetLabel.Location = new Point(6, 321);
            autoresponderCharsetLabel.Name = "autoresponderCharsetLabel";
            autoresponderCharsetLabel.Size = new Size(46, 13);
            autoresponderCharsetLabel.TabIndex = 6;
            autoresponderCharsetLabel.Text = "Charset:";
            // autoresponderEncodingComboBox
            autoresponderEncodingComboBox.DataBindings.Add(new Binding("SelectedIndex", userRecordBindingSource, "AutoresponderEncoding", true));
            autoresponderEncodingComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            autoresponderEncodingComboBox.FormattingEnabled = true;
            autoresponderEncodingComboBox.Items.AddRange(new object[] { "7bit", "Quoted-Printable", "Base64", "None", "8bit" });
            autoresponderEncodingComboBox.Location = new Point(69, 291);
            autoresponderEncodingComboBox.Name = "autoresponderEncodingComboBox";
            autoresponderEncodingComboBox.Size = new Size(149, 21);
            autoresponderEncodingComboBox.TabIndex = 5;
            // autoresponderEncodingLabel
            autoresponderEncodingLabel.AutoSize = true;
            autoresponderEncodingLabel.Location = new Point(6, 294);
            autoresponderEncodingLabel.Name = "autoresponderEncodingLabel";
            autoresponderEncodingLabel.Size = new Size(55, 13);
            autoresponderEncodingLabel.TabIndex = 4;
            autoresponderEncodingLabel.Text = "Encoding:";
            // autoresponderBodyTextBox
            autoresponderBodyTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "AutoresponderBody", true));
            autoresponderBodyTextBox.Location = new Point(9, 57);
            autoresponderBodyTextBox.Multiline = true;
            autoresponderBodyTextBox.Name = "autoresponderBodyTextBox";
            autoresponderBodyTextBox.Size = new Size(394, 228);
            autoresponderBodyTextBox.TabIndex = 3;
            // autoresponderSubjectTextBox
            autoresponderSubjectTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "AutoresponderSubject", true));
            autoresponderSubjectTextBox.Location = new Point(69, 31);
            autoresponderSubjectTextBox.MaxLength = 128;
            autoresponderSubjectTextBox.Name = "autoresponderSubjectTextBox";
            autoresponderSubjectTextBox.Size = new Size(334, 20);
            autoresponderSubjectTextBox.TabIndex = 2;
            // autoresponderSubjectLabel
            autoresponderSubjectLabel.AutoSize = true;
            autoresponderSubjectLabel.Location = new Point(6, 34);
            autoresponderSubjectLabel.Name = "autoresponderSubjectLabel";
            autoresponderSubjectLabel.Size = new Size(46, 13);
            autoresponderSubjectLabel.TabIndex = 1;
            autoresponderSubjectLabel.Text = "Subject:";
            // autoresponderEnabledCheckBox
            autoresponderEnabledCheckBox.AutoSize = true;
            autoresponderEnabledCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "AutoresponderEnabled", true));
            autoresponderEnabledCheckBox.Location = new Point(9, 7);
            autoresponderEnabledCheckBox.Name = "autoresponderEnabledCheckBox";
            autoresponderEnabledCheckBox.Size = new Size(130, 17);
            autoresponderEnabledCheckBox.TabIndex = 0;
            autoresponderEnabledCheckBox.Text = "Enable autoresponder";
            autoresponderEnabledCheckBox.UseVisualStyleBackColor = true;
            // webInterfaceTabPage
            webInterfaceTabPage.Controls.Add(archiveFolderTextBox);
            webInterfaceTabPage.Controls.Add(archiveFolderLabel);
            webInterfaceTabPage.Controls.Add(deletedItemsFolderTextBox);
            webInterfaceTabPage.Controls.Add(deletedItemsFolderLabel);
            webInterfaceTabPage.Controls.Add(linkLabel1);
            webInterfaceTabPage.Controls.Add(copyToClipboardButton);
            webInterfaceTabPage.Controls.Add(calendarDisabledLabel);
            webInterfaceTabPage.Controls.Add(calendarIdWarningLabel);
            webInterfaceTabPage.Controls.Add(calendarUrlTextBox);
            webInterfaceTabPage.Controls.Add(resetCalendarIdButton);
            webInterfaceTabPage.Controls.Add(calendarIdExample);
            webInterfaceTabPage.Controls.Add(calendarIdTextBox);
            webInterfaceTabPage.Controls.Add(calendarIdLabel);
            webInterfaceTabPage.Controls.Add(sentItemsFolderTextBox);
            webInterfaceTabPage.Controls.Add(sentItemsFolderLabel);
            webInterfaceTabPage.Controls.Add(returnAddressTextBox);
            webInterfaceTabPage.Controls.Add(returnAddressLabel);
            webInterfaceTabPage.Controls.Add(pageSizeComboBox);
            webInterfaceTabPage.Controls.Add(realNameTextBox);
            webInterfaceTabPage.Controls.Add(realNameLabel);
            webInterfaceTabPage.Controls.Add(pageSizeLabel);
            webInterfaceTabPage.Location = new Point(4, 40);
            webInterfaceTabPage.Name = "webInterfaceTabPage";
            webInterfaceTabPage.Padding = new Padding(3);
            webInterfaceTabPage.Size = new Size(411, 427);
            webInterfaceTabPage.TabIndex = 3;
            webInterfaceTabPage.Text = "Web Interface";
            webInterfaceTabPage.UseVisualStyleBackColor = true;
            // archiveFolderTextBox
            archiveFolderTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "ArchiveFolder", true));
            archiveFolderTextBox.Location = new Point(150, 152);
            archiveFolderTextBox.Name = "archiveFolderTextBox";
            archiveFolderTextBox.Size = new Size(237, 20);
            archiveFolderTextBox.TabIndex = 9;
            // archiveFolderLabel
            archiveFolderLabel.AutoSize = true;
            archiveFolderLabel.Location = new Point(8, 156);
            archiveFolderLabel.Name = "archiveFolderLabel";
            archiveFolderLabel.Size = new Size(75, 13);
            archiveFolderLabel.TabIndex = 8;
            archiveFolderLabel.Text = "Archive folder:";
            // deletedItemsFolderTextBox
            deletedItemsFolderTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "DeletedItemsFolder", true));
            deletedItemsFolderTextBox.Location = new Point(150, 117);
            deletedItemsFolderTextBox.Name = "deletedItemsFolderTextBox";
            deletedItemsFolderTextBox.Size = new Size(237, 20);
            deletedItemsFolderTextBox.TabIndex = 7;
            // deletedItemsFolderLabel
            deletedItemsFolderLabel.AutoSize = true;
            deletedItemsFolderLabel.Location = new Point(8, 121);
            deletedItemsFolderLabel.Name = "deletedItemsFolderLabel";
            deletedItemsFolderLabel.Size = new Size(104, 13);
            deletedItemsFolderLabel.TabIndex = 6;
            deletedItemsFolderLabel.Text = "Deleted Items folder:";
            // linkLabel1
            linkLabel1.AutoSize = true;
            linkLabel1.Location = new Point(14, 364);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new Size(106, 13);
            linkLabel1.TabIndex = 20;
            linkLabel1.TabStop = true;
            linkLabel1.Text = "How to use Calendar";
            linkLabel1.LinkClicked += linkLabel1_LinkClicked_1;
            // copyToClipboardButton
            copyToClipboardButton.AutoSize = true;
            copyToClipboardButton.Location = new Point(298, 311);
            copyToClipboardButton.Name = "copyToClipboardButton";
            copyToClipboardButton.Size = new Size(89, 13);
            copyToClipboardButton.TabIndex = 17;
            copyToClipboardButton.TabStop = true;
            copyToClipboardButton.Text = "Copy to clipboard";
            copyToClipboardButton.LinkClicked += copyToClipboardButton_LinkClicked;
            // calendarDisabledLabel
            calendarDisabledLabel.AutoSize = true;
            calendarDisabledLabel.ForeColor = Color.Red;
            calendarDisabledLabel.Location = new Point(11, 346);
            calendarDisabledLabel.Name = "calendarDisabledLabel";
            calendarDisabledLabel.Size = new Size(314, 13);
            calendarDisabledLabel.TabIndex = 19;
            calendarDisabledLabel.Text = "Calendar will not work, because you are not running Web service";
            // calendarIdWarningLabel
            calendarIdWarningLabel.AutoSize = true;
            calendarIdWarningLabel.Location = new Point(11, 329);
            calendarIdWarningLabel.Name = "calendarIdWarningLabel";
            calendarIdWarningLabel.Size = new Size(285, 13);
            calendarIdWarningLabel.TabIndex = 18;
            calendarIdWarningLabel.Text = "Please adjust the URL depending on your specific settings.";
            // calendarUrlTextBox
            calendarUrlTextBox.Location = new Point(11, 287);
            calendarUrlTextBox.Name = "calendarUrlTextBox";
            calendarUrlTextBox.ReadOnly = true;
            calendarUrlTextBox.Size = new Size(376, 20);
            calendarUrlTextBox.TabIndex = 16;
            // resetCalendarIdButton
            resetCalendarIdButton.AutoSize = true;
            resetCalendarIdButton.Location = new Point(352, 246);
            resetCalendarIdButton.Name = "resetCalendarIdButton";
            resetCalendarIdButton.Size = new Size(35, 13);
            resetCalendarIdButton.TabIndex = 14;
            resetCalendarIdButton.TabStop = true;
            resetCalendarIdButton.Text = "Reset";
            resetCalendarIdButton.LinkClicked += resetCalendarIdButton_LinkClicked;
            // calendarIdExample
            calendarIdExample.AutoSize = true;
            calendarIdExample.Location = new Point(8, 264);
            calendarIdExample.Name = "calendarIdExample";
            calendarIdExample.Size = new Size(212, 13);
            calendarIdExample.TabIndex = 15;
            calendarIdExample.Text = "URL for the calender for this user would be:";
            // calendarIdTextBox
            calendarIdTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "CalendarId", true));
            calendarIdTextBox.Location = new Point(150, 223);
            calendarIdTextBox.Name = "calendarIdTextBox";
            calendarIdTextBox.ReadOnly = true;
            calendarIdTextBox.Size = new Size(237, 20);
            calendarIdTextBox.TabIndex = 13;
            // calendarIdLabel
            calendarIdLabel.AutoSize = true;
            calendarIdLabel.Location = new Point(8, 227);
            calendarIdLabel.Name = "calendarIdLabel";
            calendarIdLabel.Size = new Size(66, 13);
            calendarIdLabel.TabIndex = 12;
            calendarIdLabel.Text = "Calendar ID:";
            // sentItemsFolderTextBox
            sentItemsFolderTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "SentItemsFolder", true));
            sentItemsFolderTextBox.Location = new Point(150, 82);
            sentItemsFolderTextBox.Name = "sentItemsFolderTextBox";
            sentItemsFolderTextBox.Size = new Size(237, 20);
            sentItemsFolderTextBox.TabIndex = 5;
            // sentItemsFolderLabel
            sentItemsFolderLabel.AutoSize = true;
            sentItemsFolderLabel.Location = new Point(8, 86);
            sentItemsFolderLabel.Name = "sentItemsFolderLabel";
            sentItemsFolderLabel.Size = new Size(89, 13);
            sentItemsFolderLabel.TabIndex = 4;
            sentItemsFolderLabel.Text = "Sent Items folder:";
            // returnAddressTextBox
            returnAddressTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "ReturnAddress", true));
            returnAddressTextBox.Location = new Point(150, 47);
            returnAddressTextBox.MaxLength = 128;
            returnAddressTextBox.Name = "returnAddressTextBox";
            returnAddressTextBox.Size = new Size(237, 20);
            returnAddressTextBox.TabIndex = 3;
            returnAddressTextBox.Tag = "1";
            // returnAddressLabel
            returnAddressLabel.AutoSize = true;
            returnAddressLabel.Location = new Point(8, 51);
            returnAddressLabel.Name = "returnAddressLabel";
            returnAddressLabel.Size = new Size(75, 13);
            returnAddressLabel.TabIndex = 2;
            returnAddressLabel.Tag = "1";
            returnAddressLabel.Text = "Email address:";
            // pageSizeComboBox
            pageSizeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            pageSizeComboBox.FormattingEnabled = true;
            pageSizeComboBox.Items.AddRange(new object[] { "All on one page", "10", "25", "50", "100" });
            pageSizeComboBox.Location = new Point(150, 185);
            pageSizeComboBox.Name = "pageSizeComboBox";
            pageSizeComboBox.Size = new Size(122, 21);
            pageSizeComboBox.TabIndex = 11;
            // realNameTextBox
            realNameTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "RealName", true));
            realNameTextBox.Location = new Point(150, 12);
            realNameTextBox.MaxLength = 128;
            realNameTextBox.Name = "realNameTextBox";
            realNameTextBox.Size = new Size(237, 20);
            realNameTextBox.TabIndex = 1;
            // realNameLabel
            realNameLabel.AutoSize = true;
            realNameLabel.Location = new Point(8, 16);
            realNameLabel.Name = "realNameLabel";
            realNameLabel.Size = new Size(61, 13);
            realNameLabel.TabIndex = 0;
            realNameLabel.Text = "Real name:";
            // pageSizeLabel
            pageSizeLabel.AutoSize = true;
            pageSizeLabel.Location = new Point(8, 189);
            pageSizeLabel.Name = "pageSizeLabel";
            pageSizeLabel.Size = new Size(103, 13);
            pageSizeLabel.TabIndex = 10;
            pageSizeLabel.Text = "Messages per page:";
            // antiSpamTabPage
            antiSpamTabPage.Controls.Add(spamAssassinComboBox);
            antiSpamTabPage.Controls.Add(spamAssassinLabel);
            antiSpamTabPage.Controls.Add(spamFolderTextBox);
            antiSpamTabPage.Controls.Add(spamFolderLabel);
            antiSpamTabPage.Controls.Add(geoIpComboBox);
            antiSpamTabPage.Controls.Add(geoIPLabel);
            antiSpamTabPage.Controls.Add(addressVerificationComboBox);
            antiSpamTabPage.Controls.Add(addressVerificationLabel);
            antiSpamTabPage.Controls.Add(dnsblComboBox);
            antiSpamTabPage.Controls.Add(dnsblLabel);
            antiSpamTabPage.Controls.Add(reversePtrComboBox);
            antiSpamTabPage.Controls.Add(reversePtrLabel);
            antiSpamTabPage.Controls.Add(greylistingComboBox);
            antiSpamTabPage.Controls.Add(greylistingLabel);
            antiSpamTabPage.Controls.Add(spfComboBox);
            antiSpamTabPage.Controls.Add(spfLabel);
            antiSpamTabPage.Controls.Add(clamAntivirusComboBox);
            antiSpamTabPage.Controls.Add(clamAntivirusLabel);
            antiSpamTabPage.Controls.Add(globalAttachmentFiltersComboBox);
            antiSpamTabPage.Controls.Add(globalAttachmentFiltersLabel);
            antiSpamTabPage.Controls.Add(globalTextFiltersComboBox);
            antiSpamTabPage.Controls.Add(globalTextFiltersLabel);
            antiSpamTabPage.Location = new Point(4, 40);
            antiSpamTabPage.Name = "antiSpamTabPage";
            antiSpamTabPage.Padding = new Padding(3);
            antiSpamTabPage.Size = new Size(411, 427);
            antiSpamTabPage.TabIndex = 6;
            antiSpamTabPage.Text = "Anti-Spam";
            antiSpamTabPage.UseVisualStyleBackColor = true;
            // spamAssassinComboBox
            spamAssassinComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            spamAssassinComboBox.FormattingEnabled = true;
            spamAssassinComboBox.Items.AddRange(new object[] { "Inherited", "Overwrite subject line", "Place to \"Spam\" folder", "Reject mail", "Leave processing to SpamAssassin" });
            spamAssassinComboBox.Location = new Point(157, 262);
            spamAssassinComboBox.Name = "spamAssassinComboBox";
            spamAssassinComboBox.Size = new Size(195, 21);
            spamAssassinComboBox.TabIndex = 19;
            // spamAssassinLabel
            spamAssassinLabel.AutoSize = true;
            spamAssassinLabel.Location = new Point(8, 265);
            spamAssassinLabel.Name = "spamAssassinLabel";
            spamAssassinLabel.Size = new Size(78, 13);
            spamAssassinLabel.TabIndex = 18;
            spamAssassinLabel.Text = "SpamAssassin:";
            // spamFolderTextBox
            spamFolderTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "SpamFolder", true));
            spamFolderTextBox.Location = new Point(211, 309);
            spamFolderTextBox.MaxLength = 32;
            spamFolderTextBox.Name = "spamFolderTextBox";
            spamFolderTextBox.Size = new Size(176, 20);
            spamFolderTextBox.TabIndex = 21;
            // spamFolderLabel
            spamFolderLabel.AutoSize = true;
            spamFolderLabel.Location = new Point(8, 313);
            spamFolderLabel.Name = "spamFolderLabel";
            spamFolderLabel.Size = new Size(193, 13);
            spamFolderLabel.TabIndex = 20;
            spamFolderLabel.Text = "\"Spam\" folder (used by SpamAssassin):";
            // geoIpComboBox
            geoIpComboBox.DataBindings.Add(new Binding("SelectedIndex", userRecordBindingSource, "GeoIp", true));
            geoIpComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            geoIpComboBox.FormattingEnabled = true;
            geoIpComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
            geoIpComboBox.Location = new Point(157, 232);
            geoIpComboBox.Name = "geoIpComboBox";
            geoIpComboBox.Size = new Size(195, 21);
            geoIpComboBox.TabIndex = 17;
            // geoIPLabel
            geoIPLabel.AutoSize = true;
            geoIPLabel.Location = new Point(8, 235);
            geoIPLabel.Name = "geoIPLabel";
            geoIPLabel.Size = new Size(40, 13);
            geoIPLabel.TabIndex = 16;
            geoIPLabel.Text = "GeoIP:";
            // addressVerificationComboBox
            addressVerificationComboBox.DataBindings.Add(new Binding("SelectedIndex", userRecordBindingSource, "AddressVerification", true));
            addressVerificationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            addressVerificationComboBox.FormattingEnabled = true;
            addressVerificationComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
            addressVerificationComboBox.Location = new Point(157, 205);
            addressVerificationComboBox.Name = "addressVerificationComboBox";
            addressVerificationComboBox.Size = new Size(195, 21);
            addressVerificationComboBox.TabIndex = 15;
            // addressVerificationLabel
            addressVerificationLabel.AutoSize = true;
            addressVerificationLabel.Location = new Point(8, 208);
            addressVerificationLabel.Name = "addressVerificationLabel";
            addressVerificationLabel.Size = new Size(103, 13);
            addressVerificationLabel.TabIndex = 14;
            addressVerificationLabel.Text = "Address Verification:";
            // dnsblComboBox
            dnsblComboBox.DataBindings.Add(new Binding("SelectedIndex", userRecordBindingSource, "Dnsbl", true));
            dnsblComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            dnsblComboBox.FormattingEnabled = true;
            dnsblComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
            dnsblComboBox.Location = new Point(157, 178);
            dnsblComboBox.Name = "dnsblComboBox";
            dnsblComboBox.Size = new Size(195, 21);
            dnsblComboBox.TabIndex = 13;
            // dnsblLabel
            dnsblLabel.AutoSize = true;
            dnsblLabel.Location = new Point(8, 181);
            dnsblLabel.Name = "dnsblLabel";
            dnsblLabel.Size = new Size(46, 13);
            dnsblLabel.TabIndex = 12;
            dnsblLabel.Text = "DNSBL:";
            // reversePtrComboBox
            reversePtrComboBox.DataBindings.Add(new Binding("SelectedIndex", userRecordBindingSource, "ReversePtr", true));
            reversePtrComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            reversePtrComboBox.FormattingEnabled = true;
            reversePtrComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
            reversePtrComboBox.Location = new Point(157, 148);
            reversePtrComboBox.Name = "reversePtrComboBox";
            reversePtrComboBox.Size = new Size(195, 21);
            reversePtrComboBox.TabIndex = 11;
            // reversePtrLabel
            reversePtrLabel.AutoSize = true;
            reversePtrLabel.Location = new Point(8, 151);
            reversePtrLabel.Name = "reversePtrLabel";
            reversePtrLabel.Size = new Size(75, 13);
            reversePtrLabel.TabIndex = 10;
            reversePtrLabel.Text = "Reverse PTR:";
            // greylistingComboBox
            greylistingComboBox.DataBindings.Add(new Binding("SelectedIndex", userRecordBindingSource, "Greylisting", true));
            greylistingComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            greylistingComboBox.FormattingEnabled = true;
            greylistingComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
            greylistingComboBox.Location = new Point(157, 121);
            greylistingComboBox.Name = "greylistingComboBox";
            greylistingComboBox.Size = new Size(195, 21);
            greylistingComboBox.TabIndex = 9;
            // greylistingLabel
            greylistingLabel.AutoSize = true;
            greylistingLabel.Location = new Point(8, 124);
            greylistingLabel.Name = "greylistingLabel";
            greylistingLabel.Size = new Size(58, 13);
            greylistingLabel.TabIndex = 8;
            greylistingLabel.Text = "Greylisting:";
            // spfComboBox
            spfComboBox.DataBindings.Add(new Binding("SelectedIndex", userRecordBindingSource, "Spf", true));
            spfComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            spfComboBox.FormattingEnabled = true;
            spfComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
            spfComboBox.Location = new Point(157, 94);
            spfComboBox.Name = "spfComboBox";
            spfComboBox.Size = new Size(195, 21);
            spfComboBox.TabIndex = 7;
            // spfLabel
            spfLabel.AutoSize = true;
            spfLabel.Location = new Point(8, 97);
            spfLabel.Name = "spfLabel";
            spfLabel.Size = new Size(30, 13);
            spfLabel.TabIndex = 6;
            spfLabel.Text = "SPF:";
            // clamAntivirusComboBox
            clamAntivirusComboBox.DataBindings.Add(new Binding("SelectedIndex", userRecordBindingSource, "ClamAntivirus", true));
            clamAntivirusComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            clamAntivirusComboBox.FormattingEnabled = true;
            clamAntivirusComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
            clamAntivirusComboBox.Location = new Point(157, 67);
            clamAntivirusComboBox.Name = "clamAntivirusComboBox";
            clamAntivirusComboBox.Size = new Size(195, 21);
            clamAntivirusComboBox.TabIndex = 5;
            // clamAntivirusLabel
            clamAntivirusLabel.AutoSize = true;
            clamAntivirusLabel.Location = new Point(8, 70);
            clamAntivirusLabel.Name = "clamAntivirusLabel";
            clamAntivirusLabel.Size = new Size(83, 13);
            clamAntivirusLabel.TabIndex = 4;
            clamAntivirusLabel.Text = "CLAM AntiVirus:";
            // globalAttachmentFiltersComboBox
            globalAttachmentFiltersComboBox.DataBindings.Add(new Binding("SelectedIndex", userRecordBindingSource, "GlobalAttachmentFilters", true));
            globalAttachmentFiltersComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            globalAttachmentFiltersComboBox.FormattingEnabled = true;
            globalAttachmentFiltersComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
            globalAttachmentFiltersComboBox.Location = new Point(157, 40);
            globalAttachmentFiltersComboBox.Name = "globalAttachmentFiltersComboBox";
            globalAttachmentFiltersComboBox.Size = new Size(195, 21);
            globalAttachmentFiltersComboBox.TabIndex = 3;
            // globalAttachmentFiltersLabel
            globalAttachmentFiltersLabel.AutoSize = true;
            globalAttachmentFiltersLabel.Location = new Point(8, 43);
            globalAttachmentFiltersLabel.Name = "globalAttachmentFiltersLabel";
            globalAttachmentFiltersLabel.Size = new Size(123, 13);
            globalAttachmentFiltersLabel.TabIndex = 2;
            globalAttachmentFiltersLabel.Text = "Global attachment filters:";
            // globalTextFiltersComboBox
            globalTextFiltersComboBox.DataBindings.Add(new Binding("SelectedIndex", userRecordBindingSource, "GlobalTextFilters", true));
            globalTextFiltersComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            globalTextFiltersComboBox.FormattingEnabled = true;
            globalTextFiltersComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
            globalTextFiltersComboBox.Location = new Point(157, 13);
            globalTextFiltersComboBox.Name = "globalTextFiltersComboBox";
            globalTextFiltersComboBox.Size = new Size(195, 21);
            globalTextFiltersComboBox.TabIndex = 1;
            // globalTextFiltersLabel
            globalTextFiltersLabel.AutoSize = true;
            globalTextFiltersLabel.Location = new Point(8, 16);
            globalTextFiltersLabel.Name = "globalTextFiltersLabel";
            globalTextFiltersLabel.Size = new Size(87, 13);
            globalTextFiltersLabel.TabIndex = 0;
            globalTextFiltersLabel.Text = "Global text filters:";
            // filtersTabPage
            filtersTabPage.Controls.Add(groupBox1);
            filtersTabPage.Controls.Add(attFiltersGroupBox);
            filtersTabPage.Controls.Add(textFiltersGroupBox);
            filtersTabPage.Location = new Point(4, 40);
            filtersTabPage.Name = "filtersTabPage";
            filtersTabPage.Padding = new Padding(3);
            filtersTabPage.Size = new Size(411, 427);
            filtersTabPage.TabIndex = 4;
            filtersTabPage.Text = "Filters";
            filtersTabPage.UseVisualStyleBackColor = true;
            // groupBox1
            groupBox1.Controls.Add(junkFolderNameTextBox);
            groupBox1.Controls.Add(junkFolderNameLabel);
            groupBox1.Controls.Add(useJunkFolderCheckBox);
            groupBox1.Location = new Point(8, 333);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(395, 76);
            groupBox1.TabIndex = 2;
            groupBox1.TabStop = false;
            groupBox1.Text = "If there is a match...";
            // junkFolderNameTextBox
            junkFolderNameTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "JunkFolderName", true));
            junkFolderNameTextBox.Location = new Point(102, 47);
            junkFolderNameTextBox.Name = "junkFolderNameTextBox";
            junkFolderNameTextBox.Size = new Size(265, 20);
            junkFolderNameTextBox.TabIndex = 2;
            // junkFolderNameLabel
            junkFolderNameLabel.AutoSize = true;
            junkFolderNameLabel.Location = new Point(6, 50);
            junkFolderNameLabel.Name = "junkFolderNameLabel";
            junkFolderNameLabel.Size = new Size(72, 13);
            junkFolderNameLabel.TabIndex = 1;
            junkFolderNameLabel.Text = "\"Junk\" folder:";
            // useJunkFolderCheckBox
            useJunkFolderCheckBox.AutoSize = true;
            useJunkFolderCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "UseJunkFolder", true));
            useJunkFolderCheckBox.Location = new Point(9, 19);
            useJunkFolderCheckBox.Name = "useJunkFolderCheckBox";
            useJunkFolderCheckBox.Size = new Size(211, 17);
            useJunkFolderCheckBox.TabIndex = 0;
            useJunkFolderCheckBox.Text = "Place messsages into the \"Junk\" folder";
            useJunkFolderCheckBox.UseVisualStyleBackColor = true;
            // attFiltersGroupBox
            attFiltersGroupBox.Controls.Add(attFiltersTextBox);
            attFiltersGroupBox.Controls.Add(attFiltersInfoLabel);
            attFiltersGroupBox.Controls.Add(attFiltersDisabledCheckBox);
            attFiltersGroupBox.Location = new Point(6, 215);
            attFiltersGroupBox.Name = "attFiltersGroupBox";
            attFiltersGroupBox.Size = new Size(399, 112);
            attFiltersGroupBox.TabIndex = 1;
            attFiltersGroupBox.TabStop = false;
            attFiltersGroupBox.Text = "Attachment Filters";
            // attFiltersTextBox
            attFiltersTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "AttFilters", true));
            attFiltersTextBox.Location = new Point(10, 80);
            attFiltersTextBox.Name = "attFiltersTextBox";
            attFiltersTextBox.Size = new Size(359, 20);
            attFiltersTextBox.TabIndex = 2;
            // attFiltersInfoLabel
            attFiltersInfoLabel.Location = new Point(8, 40);
            attFiltersInfoLabel.Name = "attFiltersInfoLabel";
            attFiltersInfoLabel.Size = new Size(361, 33);
            attFiltersInfoLabel.TabIndex = 1;
            attFiltersInfoLabel.Text = "Do not accept messages, containing attachments with following extensions (comma separated list):";
            // attFiltersDisabledCheckBox
            attFiltersDisabledCheckBox.AutoSize = true;
            attFiltersDisabledCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "AttFiltersDisabled", true));
            attFiltersDisabledCheckBox.Location = new Point(10, 20);
            attFiltersDisabledCheckBox.Name = "attFiltersDisabledCheckBox";
            attFiltersDisabledCheckBox.Size = new Size(67, 17);
            attFiltersDisabledCheckBox.TabIndex = 0;
            attFiltersDisabledCheckBox.Text = "Disabled";
            attFiltersDisabledCheckBox.UseVisualStyleBackColor = true;
            // textFiltersGroupBox
            textFiltersGroupBox.Controls.Add(textFiltersScanMessageBodiesCheckBox);
            textFiltersGroupBox.Controls.Add(textFiltersCaseSensitiveCheckBox);
            textFiltersGroupBox.Controls.Add(textFiltersValuesTextBox);
            textFiltersGroupBox.Controls.Add(textFiltersInfoLabel);
            textFiltersGroupBox.Controls.Add(textFiltersDisabledCheckBox);
            textFiltersGroupBox.Location = new Point(8, 6);
            textFiltersGroupBox.Name = "textFiltersGroupBox";
            textFiltersGroupBox.Size = new Size(397, 203);
            textFiltersGroupBox.TabIndex = 0;
            textFiltersGroupBox.TabStop = false;
            textFiltersGroupBox.Text = "Text Filters";
            // textFiltersScanMessageBodiesCheckBox
            textFiltersScanMessageBodiesCheckBox.AutoSize = true;
            textFiltersScanMessageBodiesCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "TextFiltersScanBodies", true));
            textFiltersScanMessageBodiesCheckBox.Location = new Point(10, 180);
            textFiltersScanMessageBodiesCheckBox.Name = "textFiltersScanMessageBodiesCheckBox";
            textFiltersScanMessageBodiesCheckBox.Size = new Size(107, 17);
            textFiltersScanMessageBodiesCheckBox.TabIndex = 4;
            textFiltersScanMessageBodiesCheckBox.Text = "Scan msg bodies";
            textFiltersScanMessageBodiesCheckBox.UseVisualStyleBackColor = true;
            // textFiltersCaseSensitiveCheckBox
            textFiltersCaseSensitiveCheckBox.AutoSize = true;
            textFiltersCaseSensitiveCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "TextFiltersCaseSensitive", true));
            textFiltersCaseSensitiveCheckBox.Location = new Point(10, 161);
            textFiltersCaseSensitiveCheckBox.Name = "textFiltersCaseSensitiveCheckBox";
            textFiltersCaseSensitiveCheckBox.Size = new Size(94, 17);
            textFiltersCaseSensitiveCheckBox.TabIndex = 3;
            textFiltersCaseSensitiveCheckBox.Text = "Case sensitive";
            textFiltersCaseSensitiveCheckBox.UseVisualStyleBackColor = true;
            // textFiltersValuesTextBox
            textFiltersValuesTextBox.AcceptsReturn = true;
            textFiltersValuesTextBox.DataBindings.Add(new Binding("Text", userRecordBindingSource, "TextFilters", true));
            textFiltersValuesTextBox.Location = new Point(9, 80);
            textFiltersValuesTextBox.Multiline = true;
            textFiltersValuesTextBox.Name = "textFiltersValuesTextBox";
            textFiltersValuesTextBox.Size = new Size(358, 75);
            textFiltersValuesTextBox.TabIndex = 2;
            textFiltersValuesTextBox.WordWrap = false;
            // textFiltersInfoLabel
            textFiltersInfoLabel.Location = new Point(7, 43);
            textFiltersInfoLabel.Name = "textFiltersInfoLabel";
            textFiltersInfoLabel.Size = new Size(349, 34);
            textFiltersInfoLabel.TabIndex = 1;
            textFiltersInfoLabel.Text = "Do not accept messages, if they contain following data (Enter one entry per line):";
            // textFiltersDisabledCheckBox
            textFiltersDisabledCheckBox.AutoSize = true;
            textFiltersDisabledCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "TextFiltersDisabled", true));
            textFiltersDisabledCheckBox.Location = new Point(10, 19);
            textFiltersDisabledCheckBox.Name = "textFiltersDisabledCheckBox";
            textFiltersDisabledCheckBox.Size = new Size(67, 17);
            textFiltersDisabledCheckBox.TabIndex = 0;
            textFiltersDisabledCheckBox.Text = "Disabled";
            textFiltersDisabledCheckBox.UseVisualStyleBackColor = true;
            // statisticsTabPage
            statisticsTabPage.Controls.Add(warningLabel);
            statisticsTabPage.Controls.Add(fromLabel);
            statisticsTabPage.Controls.Add(fromDateTimePicker);
            statisticsTabPage.Controls.Add(toLabel);
            statisticsTabPage.Controls.Add(toDateTimePicker);
            statisticsTabPage.Controls.Add(userStatsListView);
            statisticsTabPage.Controls.Add(csvButton);
            statisticsTabPage.Controls.Add(resetButton);
            statisticsTabPage.Location = new Point(4, 40);
            statisticsTabPage.Name = "statisticsTabPage";
            statisticsTabPage.Padding = new Padding(3);
            statisticsTabPage.Size = new Size(411, 427);
            statisticsTabPage.TabIndex = 5;
            statisticsTabPage.Text = "Statistics";
            statisticsTabPage.UseVisualStyleBackColor = true;
            // warningLabel
            warningLabel.AutoSize = true;
            warningLabel.ForeColor = Color.Red;
            warningLabel.Location = new Point(8, 376);
            warningLabel.Name = "warningLabel";
            warningLabel.Size = new Size(364, 13);
            warningLabel.TabIndex = 5;
            warningLabel.Text = "Warning: user stats is not enabled at Options - Server Options - Advanced...";
            // fromLabel
            fromLabel.AutoSize = true;
            fromLabel.Location = new Point(8, 10);
            fromLabel.Name = "fromLabel";
            fromLabel.Size = new Size(33, 13);
            fromLabel.TabIndex = 0;
            fromLabel.Text = "From:";
            // fromDateTimePicker
            fromDateTimePicker.Location = new Point(45, 6);
            fromDateTimePicker.Name = "fromDateTimePicker";
            fromDateTimePicker.Size = new Size(131, 20);
            fromDateTimePicker.TabIndex = 1;
            fromDateTimePicker.ValueChanged += fromToDateChanged;
            // toLabel
            toLabel.AutoSize = true;
            toLabel.Location = new Point(192, 9);
            toLabel.Name = "toLabel";
            toLabel.Size = new Size(19, 13);
            toLabel.TabIndex = 2;
            toLabel.Text = "to:";
            // toDateTimePicker
            toDateTimePicker.Location = new Point(217, 6);
            toDateTimePicker.Name = "toDateTimePicker";
            toDateTimePicker.Size = new Size(134, 20);
            toDateTimePicker.TabIndex = 3;
            toDateTimePicker.ValueChanged += fromToDateChanged;
            // userStatsListView
            userStatsListView.Columns.AddRange(new ColumnHeader[] { dateColumnHeader, sentMsgColumnHeader, sentBytesColumnHeader, receivedMsgColumnHeader, receivedBytesColumnHeader });
            userStatsListView.FullRowSelect = true;
            userStatsListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            userStatsListView.HideSelection = false;
            userStatsListView.Location = new Point(8, 32);
            userStatsListView.Name = "userStatsListView";
            userStatsListView.Size = new Size(397, 312);
            userStatsListView.TabIndex = 4;
            userStatsListView.UseCompatibleStateImageBehavior = false;
            userStatsListView.View = View.Details;
            // dateColumnHeader
            dateColumnHeader.Text = "Date";
            dateColumnHeader.Width = 100;
            // sentMsgColumnHeader
            sentMsgColumnHeader.Text = "Messages Out";
            sentMsgColumnHeader.TextAlign = HorizontalAlignment.Right;
            sentMsgColumnHeader.Width = 90;
            // sentBytesColumnHeader
            sentBytesColumnHeader.Text = "Bytes Out";
            sentBytesColumnHeader.TextAlign = HorizontalAlignment.Right;
            sentBytesColumnHeader.Width = 90;
            // receivedMsgColumnHeader
            receivedMsgColumnHeader.Text = "Messages In";
            receivedMsgColumnHeader.TextAlign = HorizontalAlignment.Right;
            receivedMsgColumnHeader.Width = 90;
            // receivedBytesColumnHeader
            receivedBytesColumnHeader.Text = "Bytes In";
            receivedBytesColumnHeader.TextAlign = HorizontalAlignment.Right;
            receivedBytesColumnHeader.Width = 90;
            // csvButton
            csvButton.Location = new Point(334, 350);
            csvButton.Name = "csvButton";
            csvButton.Size = new Size(75, 23);
            csvButton.TabIndex = 6;
            csvButton.Text = "To CSV...";
            csvButton.UseVisualStyleBackColor = true;
            csvButton.Click += csvButton_Click;
            // resetButton
            resetButton.Location = new Point(253, 350);
            resetButton.Name = "resetButton";
            resetButton.Size = new Size(75, 23);
            resetButton.TabIndex = 7;
            resetButton.Text = "Reset";
            resetButton.UseVisualStyleBackColor = true;
            resetButton.Click += resetButton_Click;
            // helpButton
            helpButton.Location = new Point(316, 492);
            helpButton.Name = "helpButton";
            helpButton.Size = new Size(75, 23);
            helpButton.TabIndex = 3;
            helpButton.Text = "Help";
            helpButton.UseVisualStyleBackColor = true;
            helpButton.Click += helpButton_Click;
            // saveFileDialog
            saveFileDialog.DefaultExt = "csv";
            saveFileDialog.Filter = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*";
            saveFileDialog.Title = "Save as a CSV file";
            // noReplyCheckBox
            noReplyCheckBox.AutoSize = true;
            noReplyCheckBox.DataBindings.Add(new Binding("Checked", userRecordBindingSource, "NoReply", true));
            noReplyCheckBox.Location = new Point(16, 295);
            noReplyCheckBox.Name = "noReplyCheckBox";
            noReplyCheckBox.Size = new Size(65, 17);
            noReplyCheckBox.TabIndex = 24;
            noReplyCheckBox.Text = "No-reply";
            noReplyCheckBox.UseVisualStyleBackColor = true;
            // EditUserForm
            AcceptButton = okButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(419, 527);
            Controls.Add(helpButton);
            Controls.Add(userTabControl);
            Controls.Add(cancelButton);
            Controls.Add(okButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "EditUserForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Edit User";
            Load += EditUserForm_Load;
            Shown += EditUserForm_Shown;
            userTabControl.ResumeLayout(false);
            generalTabPage.ResumeLayout(false);
            generalTabPage.PerformLayout();
            ((ISupportInitialize)maxRcptToUpDown).EndInit();
            ((ISupportInitialize)userRecordBindingSource).EndInit();
            ((ISupportInitialize)mailboxSizeNumericUpDown).EndInit();
            forwardingTabPage.ResumeLayout(false);
            forwardingTabPage.PerformLayout();
            ((ISupportInitialize)autoWhiteListWaitTimeNumericUpDown).EndInit();
            autoresponderTabPage.ResumeLayout(false);
            autoresponderTabPage.PerformLayout();
            ((ISupportInitialize)autoresponderHoursUpDown).EndInit();
            webInterfaceTabPage.ResumeLayout(false);
            webInterfaceTabPage.PerformLayout();
            antiSpamTabPage.ResumeLayout(false);
            antiSpamTabPage.PerformLayout();
            filtersTabPage.ResumeLayout(false);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            attFiltersGroupBox.ResumeLayout(false);
            attFiltersGroupBox.PerformLayout();
            textFiltersGroupBox.ResumeLayout(false);
            textFiltersGroupBox.PerformLayout();
            statisticsTabPage.ResumeLayout(false);
            statisticsTabPage.PerformLayout();
            ResumeLayout(false);
        }
    }
}
