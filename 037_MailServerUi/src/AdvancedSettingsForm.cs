/*
 * A modal dialog for editing the mail server's settings in an XML file. On load it reads the file
 * into an XmlServerSettings object and makes it the data source of a BindingSource, and each text
 * box, check box and numeric control is bound by property name to that object. OK asks for
 * confirmation, commits the pending edits, saves the file and closes the dialog with
 * DialogResult.OK. Cancel closes the dialog without calling Save, so nothing is written to disk.
 */
using System.Windows.Forms;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Interfaces;
using System;

namespace MailServerUi
{
    /// <summary>
    /// Advanced setting form.
    /// </summary>
    public class AdvancedSettingsForm : Form
    {
        /// <summary>
        /// Stays null until the Load handler runs, and OkButton_Click relies on that order.
        /// </summary>
        private XmlServerSettings serverSettings;
        private Label connectionStringLabel;
        private Label sqlConnectionStringLabel;
        private Label sqLiteConnectionStringLabel;
        private Label usersPathLabel;
        private Label programPathLabel;
        private Label logPathLabel;
        private Label sharedPathLabel;
        private Label archivePathLabel;
        private Label webPathLabel;
        private Label licenseLabel;
        private Label sqlInstanceLabel;
        private CheckBox debugModeCheckBox;
        private CheckBox eightBitMimeCheckBox;
        private Label dbTypeLabel;
        private Label outBoxPathLabel;
        private Label sqlDateTimeFormatLabel;
        private Label accountEmailLabel;
        private CheckBox useLingerCheckBox;
        private CheckBox asyncCheckBox;
        private CheckBox connLogCheckBox;
        private TextBox connectionStringTextBox;
        private TextBox sqlConnectionStringTextBox;
        private TextBox sqLiteConnectionStringTextBox;
        private TextBox usersPathTextBox;
        private TextBox programPathTextBox;
        private TextBox logPathTextBox;
        private TextBox sharedPathTextBox;
        private TextBox archivePathTextBox;
        private TextBox webPathTextBox;
        private TextBox licenseeTextBox;
        private TextBox sqlInstanceTextBox;
        private TextBox dbTypeTextBox;
        private TextBox outboxPathTextBox;
        private TextBox sqlDateTimeFormatTextBox;
        private TextBox accountEmailTextBox;
        private Button okButton;
        private BindingSource bindingSource;
        private Label backlogLabel;
        private NumericUpDown backlogUpDown;
        private Label warningLabel;
        private Label dummyDeliveryLabel;
        /// <summary>
        /// Its Maximum is set to 2 in InitializeComponent with the default Minimum of 0, so only 0,
        /// 1 or 2 can be entered.
        /// </summary>
        private NumericUpDown dummyDeliveryUpDown;
        private CheckBox enableOldSecurityFeaturesCheckBox;
        private Button cancelButton;
        private CheckBox usePipesCheckBox;
        private CheckBox noBOMCheckBox;
        private Label dmarcPathLabel;
        private TextBox dmarcPathTextBox;
    	/// <summary>
    	/// Built by plain concatenation with forward slashes under the machine-wide common
    	/// application data folder.
    	/// </summary>
    	private readonly string fileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/GalraNex/MailServer.Net/Settings.xml";
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Creates new instance of the AdvancedSettingsForm.
        /// </summary>
        public AdvancedSettingsForm()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, EventArgs e)
        {

            // Answering No leaves the form open with DialogResult unchanged and nothing saved.
            if (
                    MessageBox.Show("Would you like to save changes?", "Please confirm", MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Pushes control values not yet written into serverSettings, so the last edit is
                // part of what Save writes.
                bindingSource.EndEdit();
                serverSettings.Save();
                // Setting DialogResult on a modal form closes it.
                DialogResult = DialogResult.OK;
            }
        }

        private void AdvancedSettingsForm_Load(object sender, EventArgs e)
        {
            // The file is read again each time the form loads.
            serverSettings = new XmlServerSettings(fileName);
            // The designer binds to the IServerSettings type so that property names resolve; this
            // instance supplies the real values.
            bindingSource.DataSource = serverSettings;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each binding's property name must match a property on the settings object.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.connectionStringLabel = new System.Windows.Forms.Label();
            this.sqlConnectionStringLabel = new System.Windows.Forms.Label();
            this.sqLiteConnectionStringLabel = new System.Windows.Forms.Label();
            this.usersPathLabel = new System.Windows.Forms.Label();
            this.programPathLabel = new System.Windows.Forms.Label();
            this.logPathLabel = new System.Windows.Forms.Label();
            this.sharedPathLabel = new System.Windows.Forms.Label();
            this.archivePathLabel = new System.Windows.Forms.Label();
            this.webPathLabel = new System.Windows.Forms.Label();
            this.licenseLabel = new System.Windows.Forms.Label();
            this.sqlInstanceLabel = new System.Windows.Forms.Label();
            this.debugModeCheckBox = new System.Windows.Forms.CheckBox();
            this.bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.eightBitMimeCheckBox = new System.Windows.Forms.CheckBox();
            this.dbTypeLabel = new System.Windows.Forms.Label();
            this.outBoxPathLabel = new System.Windows.Forms.Label();
            this.sqlDateTimeFormatLabel = new System.Windows.Forms.Label();
            this.accountEmailLabel = new System.Windows.Forms.Label();
            this.useLingerCheckBox = new System.Windows.Forms.CheckBox();
            this.asyncCheckBox = new System.Windows.Forms.CheckBox();
            this.connLogCheckBox = new System.Windows.Forms.CheckBox();
            this.connectionStringTextBox = new System.Windows.Forms.TextBox();
            this.sqlConnectionStringTextBox = new System.Windows.Forms.TextBox();
            this.sqLiteConnectionStringTextBox = new System.Windows.Forms.TextBox();
            this.usersPathTextBox = new System.Windows.Forms.TextBox();
            this.programPathTextBox = new System.Windows.Forms.TextBox();
            this.logPathTextBox = new System.Windows.Forms.TextBox();
            this.sharedPathTextBox = new System.Windows.Forms.TextBox();
            this.archivePathTextBox = new System.Windows.Forms.TextBox();
            this.webPathTextBox = new System.Windows.Forms.TextBox();
            this.licenseeTextBox = new System.Windows.Forms.TextBox();
            this.sqlInstanceTextBox = new System.Windows.Forms.TextBox();
            this.dbTypeTextBox = new System.Windows.Forms.TextBox();
            this.outboxPathTextBox = new System.Windows.Forms.TextBox();
            this.sqlDateTimeFormatTextBox = new System.Windows.Forms.TextBox();
            this.accountEmailTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.backlogLabel = new System.Windows.Forms.Label();
            this.backlogUpDown = new System.Windows.Forms.NumericUpDown();
            this.warningLabel = new System.Windows.Forms.Label();
            this.dummyDeliveryLabel = new System.Windows.Forms.Label();
            this.dummyDeliveryUpDown = new System.Windows.Forms.NumericUpDown();
            this.enableOldSecurityFeaturesCheckBox = new System.Windows.Forms.CheckBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.usePipesCheckBox = new System.Windows.Forms.CheckBox();
            this.noBOMCheckBox = new System.Windows.Forms.CheckBox();
            this.dmarcPathLabel = new System.Windows.Forms.Label();
            this.dmarcPathTextBox = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.backlogUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dummyDeliveryUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // connectionStringLabel
            // 
            this.connectionStringLabel.AutoSize = true;
            this.connectionStringLabel.Location = new System.Drawing.Point(28, 13);
            this.connectionStringLabel.Name = "connectionStringLabel";
            this.connectionStringLabel.Size = new System.Drawing.Size(94, 13);
            this.connectionStringLabel.TabIndex = 0;
            this.connectionStringLabel.Text = "Connection String:";
            // 
            // sqlConnectionStringLabel
            // 
            this.sqlConnectionStringLabel.AutoSize = true;
            this.sqlConnectionStringLabel.Location = new System.Drawing.Point(28, 42);
            this.sqlConnectionStringLabel.Name = "sqlConnectionStringLabel";
            this.sqlConnectionStringLabel.Size = new System.Drawing.Size(118, 13);
            this.sqlConnectionStringLabel.TabIndex = 2;
            this.sqlConnectionStringLabel.Text = "SQL Connection String:";
            // 
            // sqLiteConnectionStringLabel
            // 
            this.sqLiteConnectionStringLabel.AutoSize = true;
            this.sqLiteConnectionStringLabel.Location = new System.Drawing.Point(28, 71);
            this.sqLiteConnectionStringLabel.Name = "sqLiteConnectionStringLabel";
            this.sqLiteConnectionStringLabel.Size = new System.Drawing.Size(126, 13);
            this.sqLiteConnectionStringLabel.TabIndex = 4;
            this.sqLiteConnectionStringLabel.Text = "SQLite Connection String";
            // 
            // usersPathLabel
            // 
            this.usersPathLabel.AutoSize = true;
            this.usersPathLabel.Location = new System.Drawing.Point(28, 100);
            this.usersPathLabel.Name = "usersPathLabel";
            this.usersPathLabel.Size = new System.Drawing.Size(62, 13);
            this.usersPathLabel.TabIndex = 6;
            this.usersPathLabel.Text = "Users Path:";
            // 
            // programPathLabel
            // 
            this.programPathLabel.AutoSize = true;
            this.programPathLabel.Location = new System.Drawing.Point(28, 129);
            this.programPathLabel.Name = "programPathLabel";
            this.programPathLabel.Size = new System.Drawing.Size(74, 13);
            this.programPathLabel.TabIndex = 8;
            this.programPathLabel.Text = "Program Path:";
            // 
            // logPathLabel
            // 
            this.logPathLabel.AutoSize = true;
            this.logPathLabel.Location = new System.Drawing.Point(28, 158);
            this.logPathLabel.Name = "logPathLabel";
            this.logPathLabel.Size = new System.Drawing.Size(53, 13);
            this.logPathLabel.TabIndex = 10;
            this.logPathLabel.Text = "Log Path:";
            // 
            // sharedPathLabel
            // 
            this.sharedPathLabel.AutoSize = true;
            this.sharedPathLabel.Location = new System.Drawing.Point(28, 187);
            this.sharedPathLabel.Name = "sharedPathLabel";
            this.sharedPathLabel.Size = new System.Drawing.Size(69, 13);
            this.sharedPathLabel.TabIndex = 12;
            this.sharedPathLabel.Text = "Shared Path:";
            // 
            // archivePathLabel
            // 
            this.archivePathLabel.AutoSize = true;
            this.archivePathLabel.Location = new System.Drawing.Point(28, 216);
            this.archivePathLabel.Name = "archivePathLabel";
            this.archivePathLabel.Size = new System.Drawing.Size(71, 13);
            this.archivePathLabel.TabIndex = 14;
            this.archivePathLabel.Text = "Archive Path:";
            // 
            // webPathLabel
            // 
            this.webPathLabel.AutoSize = true;
            this.webPathLabel.Location = new System.Drawing.Point(28, 275);
            this.webPathLabel.Name = "webPathLabel";
            this.webPathLabel.Size = new System.Drawing.Size(58, 13);
            this.webPathLabel.TabIndex = 16;
            this.webPathLabel.Text = "Web Path:";
            // 
            // licenseLabel
            // 
            this.licenseLabel.AutoSize = true;
            this.licenseLabel.Location = new System.Drawing.Point(28, 304);
            this.licenseLabel.Name = "licenseLabel";
            this.licenseLabel.Size = new System.Drawing.Size(47, 13);
            this.licenseLabel.TabIndex = 18;
            this.licenseLabel.Text = "License:";
            // 
            // sqlInstanceLabel
            // 
            this.sqlInstanceLabel.AutoSize = true;
            this.sqlInstanceLabel.Location = new System.Drawing.Point(28, 333);
            this.sqlInstanceLabel.Name = "sqlInstanceLabel";
            this.sqlInstanceLabel.Size = new System.Drawing.Size(75, 13);
            this.sqlInstanceLabel.TabIndex = 20;
            this.sqlInstanceLabel.Text = "SQL Instance:";
            // 
            // debugModeCheckBox
            // 
            this.debugModeCheckBox.AutoSize = true;
            this.debugModeCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "DebugMode", true));
            this.debugModeCheckBox.Location = new System.Drawing.Point(31, 360);
            this.debugModeCheckBox.Name = "debugModeCheckBox";
            this.debugModeCheckBox.Size = new System.Drawing.Size(88, 17);
            this.debugModeCheckBox.TabIndex = 22;
            this.debugModeCheckBox.Text = "Debug Mode";
            this.debugModeCheckBox.UseVisualStyleBackColor = true;
            // 
            // bindingSource
            // 
            this.bindingSource.DataSource = typeof(Galranex.MailServer.Interfaces.IServerSettings);
            // 
            // eightBitMimeCheckBox
            // 
            this.eightBitMimeCheckBox.AutoSize = true;
            this.eightBitMimeCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "EightBitMime", true));
            this.eightBitMimeCheckBox.Location = new System.Drawing.Point(419, 10);
            this.eightBitMimeCheckBox.Name = "eightBitMimeCheckBox";
            this.eightBitMimeCheckBox.Size = new System.Drawing.Size(77, 17);
            this.eightBitMimeCheckBox.TabIndex = 23;
            this.eightBitMimeCheckBox.Text = "8 bit MIME";
            this.eightBitMimeCheckBox.UseVisualStyleBackColor = true;
            // 
            // dbTypeLabel
            // 
            this.dbTypeLabel.AutoSize = true;
            this.dbTypeLabel.Location = new System.Drawing.Point(419, 41);
            this.dbTypeLabel.Name = "dbTypeLabel";
            this.dbTypeLabel.Size = new System.Drawing.Size(52, 13);
            this.dbTypeLabel.TabIndex = 24;
            this.dbTypeLabel.Text = "DB Type:";
            // 
            // outBoxPathLabel
            // 
            this.outBoxPathLabel.AutoSize = true;
            this.outBoxPathLabel.Location = new System.Drawing.Point(419, 70);
            this.outBoxPathLabel.Name = "outBoxPathLabel";
            this.outBoxPathLabel.Size = new System.Drawing.Size(69, 13);
            this.outBoxPathLabel.TabIndex = 26;
            this.outBoxPathLabel.Text = "Outbox Path:";
            // 
            // sqlDateTimeFormatLabel
            // 
            this.sqlDateTimeFormatLabel.AutoSize = true;
            this.sqlDateTimeFormatLabel.Location = new System.Drawing.Point(419, 99);
            this.sqlDateTimeFormatLabel.Name = "sqlDateTimeFormatLabel";
            this.sqlDateTimeFormatLabel.Size = new System.Drawing.Size(115, 13);
            this.sqlDateTimeFormatLabel.TabIndex = 28;
            this.sqlDateTimeFormatLabel.Text = "SQL DateTime Format:";
            // 
            // accountEmailLabel
            // 
            this.accountEmailLabel.AutoSize = true;
            this.accountEmailLabel.Location = new System.Drawing.Point(419, 128);
            this.accountEmailLabel.Name = "accountEmailLabel";
            this.accountEmailLabel.Size = new System.Drawing.Size(78, 13);
            this.accountEmailLabel.TabIndex = 30;
            this.accountEmailLabel.Text = "Account Email:";
            // 
            // useLingerCheckBox
            // 
            this.useLingerCheckBox.AutoSize = true;
            this.useLingerCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "UseLinger", true));
            this.useLingerCheckBox.Location = new System.Drawing.Point(419, 155);
            this.useLingerCheckBox.Name = "useLingerCheckBox";
            this.useLingerCheckBox.Size = new System.Drawing.Size(77, 17);
            this.useLingerCheckBox.TabIndex = 32;
            this.useLingerCheckBox.Text = "Use Linger";
            this.useLingerCheckBox.UseVisualStyleBackColor = true;
            // 
            // asyncCheckBox
            // 
            this.asyncCheckBox.AutoSize = true;
            this.asyncCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "Async", true));
            this.asyncCheckBox.Location = new System.Drawing.Point(419, 184);
            this.asyncCheckBox.Name = "asyncCheckBox";
            this.asyncCheckBox.Size = new System.Drawing.Size(55, 17);
            this.asyncCheckBox.TabIndex = 33;
            this.asyncCheckBox.Text = "Async";
            this.asyncCheckBox.UseVisualStyleBackColor = true;
            // 
            // connLogCheckBox
            // 
            this.connLogCheckBox.AutoSize = true;
            this.connLogCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "ConnLog", true));
            this.connLogCheckBox.Location = new System.Drawing.Point(419, 213);
            this.connLogCheckBox.Name = "connLogCheckBox";
            this.connLogCheckBox.Size = new System.Drawing.Size(101, 17);
            this.connLogCheckBox.TabIndex = 34;
            this.connLogCheckBox.Text = "Connection Log";
            this.connLogCheckBox.UseVisualStyleBackColor = true;
            // 
            // connectionStringTextBox
            // 
            this.connectionStringTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "ConnectionString", true));
            this.connectionStringTextBox.Location = new System.Drawing.Point(160, 9);
            this.connectionStringTextBox.Name = "connectionStringTextBox";
            this.connectionStringTextBox.Size = new System.Drawing.Size(222, 20);
            this.connectionStringTextBox.TabIndex = 1;
            // 
            // sqlConnectionStringTextBox
            // 
            this.sqlConnectionStringTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "SqlConnString", true));
            this.sqlConnectionStringTextBox.Location = new System.Drawing.Point(160, 38);
            this.sqlConnectionStringTextBox.Name = "sqlConnectionStringTextBox";
            this.sqlConnectionStringTextBox.Size = new System.Drawing.Size(222, 20);
            this.sqlConnectionStringTextBox.TabIndex = 3;
            // 
            // sqLiteConnectionStringTextBox
            // 
            this.sqLiteConnectionStringTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "SQLiteConnString", true));
            this.sqLiteConnectionStringTextBox.Location = new System.Drawing.Point(160, 67);
            this.sqLiteConnectionStringTextBox.Name = "sqLiteConnectionStringTextBox";
            this.sqLiteConnectionStringTextBox.Size = new System.Drawing.Size(222, 20);
            this.sqLiteConnectionStringTextBox.TabIndex = 5;
            // 
            // usersPathTextBox
            // 
            this.usersPathTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "UsersPath", true));
            this.usersPathTextBox.Location = new System.Drawing.Point(160, 96);
            this.usersPathTextBox.Name = "usersPathTextBox";
            this.usersPathTextBox.Size = new System.Drawing.Size(222, 20);
            this.usersPathTextBox.TabIndex = 7;
            // 
            // programPathTextBox
            // 
            this.programPathTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "ProgramPath", true));
            this.programPathTextBox.Location = new System.Drawing.Point(160, 125);
            this.programPathTextBox.Name = "programPathTextBox";
            this.programPathTextBox.Size = new System.Drawing.Size(222, 20);
            this.programPathTextBox.TabIndex = 9;
            // 
            // logPathTextBox
            // 
            this.logPathTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "LogPath", true));
            this.logPathTextBox.Location = new System.Drawing.Point(160, 154);
            this.logPathTextBox.Name = "logPathTextBox";
            this.logPathTextBox.Size = new System.Drawing.Size(222, 20);
            this.logPathTextBox.TabIndex = 11;
            // 
            // sharedPathTextBox
            // 
            this.sharedPathTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "SharedPath", true));
            this.sharedPathTextBox.Location = new System.Drawing.Point(160, 183);
            this.sharedPathTextBox.Name = "sharedPathTextBox";
            this.sharedPathTextBox.Size = new System.Drawing.Size(222, 20);
            this.sharedPathTextBox.TabIndex = 13;
            // 
            // archivePathTextBox
            // 
            this.archivePathTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "ArchivePath", true));
            this.archivePathTextBox.Location = new System.Drawing.Point(160, 212);
            this.archivePathTextBox.Name = "archivePathTextBox";
            this.archivePathTextBox.Size = new System.Drawing.Size(222, 20);
            this.archivePathTextBox.TabIndex = 15;
            // 
            // webPathTextBox
            // 
            this.webPathTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "WebPath", true));
            this.webPathTextBox.Location = new System.Drawing.Point(160, 271);
            this.webPathTextBox.Name = "webPathTextBox";
            this.webPathTextBox.Size = new System.Drawing.Size(222, 20);
            this.webPathTextBox.TabIndex = 17;
            // 
            // licenseeTextBox
            // 
            this.licenseeTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "License", true));
            this.licenseeTextBox.Location = new System.Drawing.Point(160, 300);
            this.licenseeTextBox.Name = "licenseeTextBox";
            this.licenseeTextBox.Size = new System.Drawing.Size(222, 20);
            this.licenseeTextBox.TabIndex = 19;
            // 
            // sqlInstanceTextBox
            // 
            this.sqlInstanceTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "SqlInstance", true));
            this.sqlInstanceTextBox.Location = new System.Drawing.Point(160, 329);
            this.sqlInstanceTextBox.Name = "sqlInstanceTextBox";
            this.sqlInstanceTextBox.Size = new System.Drawing.Size(222, 20);
            this.sqlInstanceTextBox.TabIndex = 21;
            // 
            // dbTypeTextBox
            // 
            this.dbTypeTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "DbType", true));
            this.dbTypeTextBox.Location = new System.Drawing.Point(541, 37);
            this.dbTypeTextBox.Name = "dbTypeTextBox";
            this.dbTypeTextBox.Size = new System.Drawing.Size(222, 20);
            this.dbTypeTextBox.TabIndex = 25;
            // 
            // outboxPathTextBox
            // 
            this.outboxPathTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "OutboxPath", true));
            this.outboxPathTextBox.Location = new System.Drawing.Point(541, 66);
            this.outboxPathTextBox.Name = "outboxPathTextBox";
            this.outboxPathTextBox.Size = new System.Drawing.Size(222, 20);
            this.outboxPathTextBox.TabIndex = 27;
            // 
            // sqlDateTimeFormatTextBox
            // 
            this.sqlDateTimeFormatTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "SqlDateTimeFormat", true));
            this.sqlDateTimeFormatTextBox.Location = new System.Drawing.Point(541, 95);
            this.sqlDateTimeFormatTextBox.Name = "sqlDateTimeFormatTextBox";
            this.sqlDateTimeFormatTextBox.Size = new System.Drawing.Size(222, 20);
            this.sqlDateTimeFormatTextBox.TabIndex = 29;
            // 
            // accountEmailTextBox
            // 
            this.accountEmailTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "AccountEmail", true));
            this.accountEmailTextBox.Location = new System.Drawing.Point(541, 124);
            this.accountEmailTextBox.Name = "accountEmailTextBox";
            this.accountEmailTextBox.Size = new System.Drawing.Size(222, 20);
            this.accountEmailTextBox.TabIndex = 31;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(576, 404);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 43;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // backlogLabel
            // 
            this.backlogLabel.AutoSize = true;
            this.backlogLabel.Location = new System.Drawing.Point(419, 240);
            this.backlogLabel.Name = "backlogLabel";
            this.backlogLabel.Size = new System.Drawing.Size(49, 13);
            this.backlogLabel.TabIndex = 35;
            this.backlogLabel.Text = "Backlog:";
            // 
            // backlogUpDown
            // 
            this.backlogUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.bindingSource, "Backlog", true));
            this.backlogUpDown.Location = new System.Drawing.Point(541, 238);
            this.backlogUpDown.Name = "backlogUpDown";
            this.backlogUpDown.Size = new System.Drawing.Size(69, 20);
            this.backlogUpDown.TabIndex = 36;
            // 
            // warningLabel
            // 
            this.warningLabel.AutoSize = true;
            this.warningLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.warningLabel.ForeColor = System.Drawing.Color.Red;
            this.warningLabel.Location = new System.Drawing.Point(28, 388);
            this.warningLabel.Name = "warningLabel";
            this.warningLabel.Size = new System.Drawing.Size(316, 13);
            this.warningLabel.TabIndex = 42;
            this.warningLabel.Text = "If you are not sure, please, do not modify these values";
            // 
            // dummyDeliveryLabel
            // 
            this.dummyDeliveryLabel.AutoSize = true;
            this.dummyDeliveryLabel.Location = new System.Drawing.Point(419, 273);
            this.dummyDeliveryLabel.Name = "dummyDeliveryLabel";
            this.dummyDeliveryLabel.Size = new System.Drawing.Size(93, 13);
            this.dummyDeliveryLabel.TabIndex = 37;
            this.dummyDeliveryLabel.Text = "\"Dummy\" Delivery";
            // 
            // dummyDeliveryUpDown
            // 
            this.dummyDeliveryUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.bindingSource, "DummyDelivery", true));
            this.dummyDeliveryUpDown.Location = new System.Drawing.Point(541, 271);
            this.dummyDeliveryUpDown.Maximum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.dummyDeliveryUpDown.Name = "dummyDeliveryUpDown";
            this.dummyDeliveryUpDown.Size = new System.Drawing.Size(69, 20);
            this.dummyDeliveryUpDown.TabIndex = 38;
            // 
            // enableOldSecurityFeaturesCheckBox
            // 
            this.enableOldSecurityFeaturesCheckBox.AutoSize = true;
            this.enableOldSecurityFeaturesCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "EnableOldSecurityFeatures", true));
            this.enableOldSecurityFeaturesCheckBox.Location = new System.Drawing.Point(419, 303);
            this.enableOldSecurityFeaturesCheckBox.Name = "enableOldSecurityFeaturesCheckBox";
            this.enableOldSecurityFeaturesCheckBox.Size = new System.Drawing.Size(156, 17);
            this.enableOldSecurityFeaturesCheckBox.TabIndex = 39;
            this.enableOldSecurityFeaturesCheckBox.Text = "Enable old security features";
            this.enableOldSecurityFeaturesCheckBox.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(677, 404);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 44;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // usePipesCheckBox
            // 
            this.usePipesCheckBox.AutoSize = true;
            this.usePipesCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "UsePipes", true));
            this.usePipesCheckBox.Location = new System.Drawing.Point(419, 330);
            this.usePipesCheckBox.Name = "usePipesCheckBox";
            this.usePipesCheckBox.Size = new System.Drawing.Size(74, 17);
            this.usePipesCheckBox.TabIndex = 40;
            this.usePipesCheckBox.Text = "Use Pipes";
            this.usePipesCheckBox.UseVisualStyleBackColor = true;
            // 
            // noBOMCheckBox
            // 
            this.noBOMCheckBox.AutoSize = true;
            this.noBOMCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "NoBOM", true));
            this.noBOMCheckBox.Location = new System.Drawing.Point(541, 330);
            this.noBOMCheckBox.Name = "noBOMCheckBox";
            this.noBOMCheckBox.Size = new System.Drawing.Size(67, 17);
            this.noBOMCheckBox.TabIndex = 41;
            this.noBOMCheckBox.Text = "No BOM";
            this.noBOMCheckBox.UseVisualStyleBackColor = true;
            // 
            // dmarcPathLabel
            // 
            this.dmarcPathLabel.AutoSize = true;
            this.dmarcPathLabel.Location = new System.Drawing.Point(28, 244);
            this.dmarcPathLabel.Name = "dmarcPathLabel";
            this.dmarcPathLabel.Size = new System.Drawing.Size(74, 13);
            this.dmarcPathLabel.TabIndex = 45;
            this.dmarcPathLabel.Text = "DMARC Path:";
            // 
            // dmarcPathTextBox
            // 
            this.dmarcPathTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.bindingSource, "DMARCPath", true));
            this.dmarcPathTextBox.Location = new System.Drawing.Point(160, 240);
            this.dmarcPathTextBox.Name = "dmarcPathTextBox";
            this.dmarcPathTextBox.Size = new System.Drawing.Size(222, 20);
            this.dmarcPathTextBox.TabIndex = 46;
            // 
            // AdvancedSettingsForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(781, 439);
            this.Controls.Add(this.dmarcPathTextBox);
            this.Controls.Add(this.dmarcPathLabel);
            this.Controls.Add(this.noBOMCheckBox);
            this.Controls.Add(this.usePipesCheckBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.enableOldSecurityFeaturesCheckBox);
            this.Controls.Add(this.dummyDeliveryUpDown);
            this.Controls.Add(this.dummyDeliveryLabel);
            this.Controls.Add(this.warningLabel);
            this.Controls.Add(this.backlogUpDown);
            this.Controls.Add(this.backlogLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.accountEmailTextBox);
            this.Controls.Add(this.sqlDateTimeFormatTextBox);
            this.Controls.Add(this.outboxPathTextBox);
            this.Controls.Add(this.dbTypeTextBox);
            this.Controls.Add(this.sqlInstanceTextBox);
            this.Controls.Add(this.licenseeTextBox);
            this.Controls.Add(this.webPathTextBox);
            this.Controls.Add(this.archivePathTextBox);
            this.Controls.Add(this.sharedPathTextBox);
            this.Controls.Add(this.logPathTextBox);
            this.Controls.Add(this.programPathTextBox);
            this.Controls.Add(this.usersPathTextBox);
            this.Controls.Add(this.sqLiteConnectionStringTextBox);
            this.Controls.Add(this.sqlConnectionStringTextBox);
            this.Controls.Add(this.connectionStringTextBox);
            this.Controls.Add(this.connLogCheckBox);
            this.Controls.Add(this.asyncCheckBox);
            this.Controls.Add(this.useLingerCheckBox);
            this.Controls.Add(this.accountEmailLabel);
            this.Controls.Add(this.sqlDateTimeFormatLabel);
            this.Controls.Add(this.outBoxPathLabel);
            this.Controls.Add(this.dbTypeLabel);
            this.Controls.Add(this.eightBitMimeCheckBox);
            this.Controls.Add(this.debugModeCheckBox);
            this.Controls.Add(this.sqlInstanceLabel);
            this.Controls.Add(this.licenseLabel);
            this.Controls.Add(this.webPathLabel);
            this.Controls.Add(this.archivePathLabel);
            this.Controls.Add(this.sharedPathLabel);
            this.Controls.Add(this.logPathLabel);
            this.Controls.Add(this.programPathLabel);
            this.Controls.Add(this.usersPathLabel);
            this.Controls.Add(this.sqLiteConnectionStringLabel);
            this.Controls.Add(this.sqlConnectionStringLabel);
            this.Controls.Add(this.connectionStringLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "AdvancedSettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Advanced Settings";
            this.Load += new System.EventHandler(this.AdvancedSettingsForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.backlogUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dummyDeliveryUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
