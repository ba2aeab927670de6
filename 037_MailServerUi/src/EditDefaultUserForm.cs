/*
 * Edits the default user record kept behind the connection string passed to the constructor. On
 * Load, the record is fetched with Users.GetDefaultUserRecord and set as the data source of a
 * BindingSource, to which every editable control except the page-size combo box is bound. The page
 * size is copied by hand in both directions, with 0 shown as "All on one page". OK commits the
 * bindings, saves the record with Users.UpdateDefaultUserRecord and closes with DialogResult.OK,
 * while Cancel closes without saving.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;

#endregion

namespace MailServerUi {
    public class EditDefaultUserForm : Form {
        private readonly IServerSettings serverSettings = new XmlServerSettings(true);
        private readonly string connString = "";
        private Button okButton;
        private Button cancelButton;
        private Button helpButton;
        private GroupBox generalGroupBox;
        private CheckBox noSMTPCheckBox;
        private CheckBox noWebCheckBox;
        private CheckBox noPop3CheckBox;
        private CheckBox noImapCheckBox;
        private NumericUpDown mailboxLimitUpDown;
        private Label mailboxSizeLabel;
        private GroupBox autoresponderGroupBox;
        private TextBox autoresponderSubjectTextBox;
        private Label autoresponderSubjectLabel;
        private CheckBox autoresponderEnabledCheckBox;
        private TextBox autoresponderBodyTextBox;
        private TextBox autoresponderCharsetTextBox;
        private Label autoresponderCharsetLabel;
        private ComboBox autoresponderEncodingComboBox;
        private Label autoresponderEncodingLabel;
        private GroupBox webInterfaceGroupBox;
        private ComboBox pageSizeComboBox;
        private Label pageSizeLabel;
        /// <summary>
        /// Null until Load runs; okButton_Click writes to it and saves it, so it relies on Load
        /// having fetched the record first.
        /// </summary>
        private DefaultUserRecord userRecord = null;
        private BindingSource defaultUserRecordBindingSource;
        private NumericUpDown autoresponderHoursUpDown;
        private Label autoresponderHoursLabel;
        private CheckBox noGreylistingCheckBox;
        private CheckBox sameAsLoginCheckBox;
        private TextBox inboxFolderNameTextBox;
        private NumericUpDown maxRcptToUpDown;
        private Label label1;
        private Label spamFolderLabel;
        private TextBox spamFolderTextBox;
        private IContainer components = null;

        public EditDefaultUserForm(string connString) {
            InitializeComponent();
            this.connString = connString;
        }

        private void EditDefaultUserForm_Load(object sender, EventArgs e) {
            userRecord = Users.GetDefaultUserRecord(connString);
            defaultUserRecordBindingSource.DataSource = userRecord;
            // PageSize 0 maps to the first list item; any other value selects the item with
            // matching text, e.g. 25 selects "25".
            if (userRecord.PageSize == 0) {
                pageSizeComboBox.Text = "All on one page";
            }
            else {
                pageSizeComboBox.Text = userRecord.PageSize.ToString();
            }
            // When pa.txt exists in the program folder, three checkboxes get other captions; the
            // fields they are bound to stay the same.
            if (File.Exists(Path.Combine(serverSettings.ProgramPath, "pa.txt"))) {
                noPop3CheckBox.Text = "No secondary POP3";
                noSMTPCheckBox.Text = "No OUT";
                noImapCheckBox.Text = "No IN";
            }
        }

        private void okButton_Click(object sender, EventArgs e) {
            // Pushes the value of the last edited control into userRecord before the page size is
            // set and the record is saved.
            defaultUserRecordBindingSource.EndEdit();
            if (pageSizeComboBox.Text == "All on one page") {
                userRecord.PageSize = 0;
            }
            else {
                // Apart from the first item, the list holds only numbers, so for example "50"
                // parses to 50.
                userRecord.PageSize = Convert.ToInt32(pageSizeComboBox.Text);
            }
            Users.UpdateDefaultUserRecord(connString, userRecord);
            DialogResult = DialogResult.OK;
        }

        private void helpButton_Click(object sender, EventArgs e) {
            Help.ShowHelp(this, MailServerMainForm.HelpFileName, HelpNavigator.Topic, "DefaultUserSettings.htm");
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout; the BindingSource is typed to IDefaultUserRecord here only until Load
        /// replaces it with the fetched record.
        /// </summary>
        private void InitializeComponent() {
            components = new Container();
            okButton = new Button();
            cancelButton = new Button();
            helpButton = new Button();
            generalGroupBox = new GroupBox();
            spamFolderTextBox = new TextBox();
            defaultUserRecordBindingSource = new BindingSource(components);
            spamFolderLabel = new Label();
            maxRcptToUpDown = new NumericUpDown();
            label1 = new Label();
            sameAsLoginCheckBox = new CheckBox();
            noGreylistingCheckBox = new CheckBox();
            noSMTPCheckBox = new CheckBox();
            noWebCheckBox = new CheckBox();
            noPop3CheckBox = new CheckBox();
            noImapCheckBox = new CheckBox();
            mailboxLimitUpDown = new NumericUpDown();
            mailboxSizeLabel = new Label();
            autoresponderGroupBox = new GroupBox();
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
            webInterfaceGroupBox = new GroupBox();
            inboxFolderNameTextBox = new TextBox();
            pageSizeComboBox = new ComboBox();
            pageSizeLabel = new Label();
            generalGroupBox.SuspendLayout();
            ((ISupportInitialize) defaultUserRecordBindingSource).BeginInit();
            ((ISupportInitialize) maxRcptToUpDown).BeginInit();
            ((ISupportInitialize) mailboxLimitUpDown).BeginInit();
            autoresponderGroupBox.SuspendLayout();
            ((ISupportInitialize) autoresponderHoursUpDown).BeginInit();
            webInterfaceGroupBox.SuspendLayout();
            SuspendLayout();
            // 
            // okButton
            // 
            okButton.Location = new Point(188, 491);
            okButton.Name = "okButton";
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 3;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += okButton_Click;
            // 
            // cancelButton
            // 
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(269, 491);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 4;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // helpButton
            // 
            helpButton.Location = new Point(350, 491);
            helpButton.Name = "helpButton";
            helpButton.Size = new Size(75, 23);
            helpButton.TabIndex = 5;
            helpButton.Text = "Help";
            helpButton.UseVisualStyleBackColor = true;
            helpButton.Click += helpButton_Click;
            // 
            // generalGroupBox
            // 
            generalGroupBox.Controls.Add(spamFolderTextBox);
            generalGroupBox.Controls.Add(spamFolderLabel);
            generalGroupBox.Controls.Add(maxRcptToUpDown);
            generalGroupBox.Controls.Add(label1);
            generalGroupBox.Controls.Add(sameAsLoginCheckBox);
            generalGroupBox.Controls.Add(noGreylistingCheckBox);
            generalGroupBox.Controls.Add(noSMTPCheckBox);
            generalGroupBox.Controls.Add(noWebCheckBox);
            generalGroupBox.Controls.Add(noPop3CheckBox);
            generalGroupBox.Controls.Add(noImapCheckBox);
            generalGroupBox.Controls.Add(mailboxLimitUpDown);
            generalGroupBox.Controls.Add(mailboxSizeLabel);
            generalGroupBox.Location = new Point(12, 1);
            generalGroupBox.Name = "generalGroupBox";
            generalGroupBox.Size = new Size(412, 169);
            generalGroupBox.TabIndex = 0;
            generalGroupBox.TabStop = false;
            generalGroupBox.Text = "General";
            // 
            // spamFolderTextBox
            // 
            spamFolderTextBox.DataBindings.Add(new Binding("Text", defaultUserRecordBindingSource, "SpamFolder", true));
            spamFolderTextBox.Location = new Point(113, 64);
            spamFolderTextBox.MaxLength = 32;
            spamFolderTextBox.Name = "spamFolderTextBox";
            spamFolderTextBox.Size = new Size(231, 20);
            spamFolderTextBox.TabIndex = 5;
            // 
            // defaultUserRecordBindingSource
            // 
            defaultUserRecordBindingSource.DataSource = typeof(IDefaultUserRecord);
            // 
            // spamFolderLabel
            // 
            spamFolderLabel.AutoSize = true;
            spamFolderLabel.Location = new Point(14, 68);
            spamFolderLabel.Name = "spamFolderLabel";
            spamFolderLabel.Size = new Size(79, 13);
            spamFolderLabel.TabIndex = 4;
            spamFolderLabel.Text = "\"Spam\" Folder:";
            // 
            // maxRcptToUpDown
            // 
            maxRcptToUpDown.DataBindings.Add(new Binding("Value", defaultUserRecordBindingSource, "MaxRcptTo", true));
            maxRcptToUpDown.Location = new Point(278, 39);
            maxRcptToUpDown.Maximum = new decimal(new[] {32767, 0, 0, 0});
            maxRcptToUpDown.Name = "maxRcptToUpDown";
            maxRcptToUpDown.Size = new Size(66, 20);
            maxRcptToUpDown.TabIndex = 3;
            maxRcptToUpDown.TextAlign = HorizontalAlignment.Right;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(14, 43);
            label1.Name = "label1";
            label1.Size = new Size(239, 13);
            label1.TabIndex = 2;
            label1.Text = "Maximum RCPT TO commands/day (0 = no limit):";
            // 
            // sameAsLoginCheckBox
            // 
            sameAsLoginCheckBox.AutoSize = true;
            sameAsLoginCheckBox.DataBindings.Add(new Binding("Checked", defaultUserRecordBindingSource, "SameAsLogin", true));
            sameAsLoginCheckBox.Location = new Point(17, 93);
            sameAsLoginCheckBox.Name = "sameAsLoginCheckBox";
            sameAsLoginCheckBox.Size = new Size(251, 17);
            sameAsLoginCheckBox.TabIndex = 6;
            sameAsLoginCheckBox.Text = "Use Same Return Address as Web Login Name";
            sameAsLoginCheckBox.UseVisualStyleBackColor = true;
            // 
            // noGreylistingCheckBox
            // 
            noGreylistingCheckBox.AutoSize = true;
            noGreylistingCheckBox.DataBindings.Add(new Binding("Checked", defaultUserRecordBindingSource, "NoGreylisting", true));
            noGreylistingCheckBox.Location = new Point(197, 140);
            noGreylistingCheckBox.Name = "noGreylistingCheckBox";
            noGreylistingCheckBox.Size = new Size(91, 17);
            noGreylistingCheckBox.TabIndex = 11;
            noGreylistingCheckBox.Text = "No Greylisting";
            noGreylistingCheckBox.UseVisualStyleBackColor = true;
            // 
            // noSMTPCheckBox
            // 
            noSMTPCheckBox.AutoSize = true;
            noSMTPCheckBox.DataBindings.Add(new Binding("Checked", defaultUserRecordBindingSource, "NoSmtp", true));
            noSMTPCheckBox.Location = new Point(17, 140);
            noSMTPCheckBox.Name = "noSMTPCheckBox";
            noSMTPCheckBox.Size = new Size(73, 17);
            noSMTPCheckBox.TabIndex = 10;
            noSMTPCheckBox.Tag = "1";
            noSMTPCheckBox.Text = "No SMTP";
            noSMTPCheckBox.UseVisualStyleBackColor = true;
            // 
            // noWebCheckBox
            // 
            noWebCheckBox.AutoSize = true;
            noWebCheckBox.DataBindings.Add(new Binding("Checked", defaultUserRecordBindingSource, "NoWeb", true));
            noWebCheckBox.Location = new Point(329, 116);
            noWebCheckBox.Name = "noWebCheckBox";
            noWebCheckBox.Size = new Size(66, 17);
            noWebCheckBox.TabIndex = 9;
            noWebCheckBox.Tag = "1";
            noWebCheckBox.Text = "No Web";
            noWebCheckBox.UseVisualStyleBackColor = true;
            // 
            // noPop3CheckBox
            // 
            noPop3CheckBox.AutoSize = true;
            noPop3CheckBox.DataBindings.Add(new Binding("Checked", defaultUserRecordBindingSource, "NoPop3", true));
            noPop3CheckBox.Location = new Point(197, 116);
            noPop3CheckBox.Name = "noPop3CheckBox";
            noPop3CheckBox.Size = new Size(71, 17);
            noPop3CheckBox.TabIndex = 8;
            noPop3CheckBox.Tag = "1";
            noPop3CheckBox.Text = "No POP3";
            noPop3CheckBox.UseVisualStyleBackColor = true;
            // 
            // noImapCheckBox
            // 
            noImapCheckBox.AutoSize = true;
            noImapCheckBox.DataBindings.Add(new Binding("Checked", defaultUserRecordBindingSource, "NoImap", true));
            noImapCheckBox.Location = new Point(17, 116);
            noImapCheckBox.Name = "noImapCheckBox";
            noImapCheckBox.Size = new Size(69, 17);
            noImapCheckBox.TabIndex = 7;
            noImapCheckBox.Tag = "1";
            noImapCheckBox.Text = "No IMAP";
            noImapCheckBox.UseVisualStyleBackColor = true;
            // 
            // mailboxLimitUpDown
            // 
            mailboxLimitUpDown.DataBindings.Add(new Binding("Value", defaultUserRecordBindingSource, "MailboxSize", true));
            mailboxLimitUpDown.Location = new Point(278, 14);
            mailboxLimitUpDown.Maximum = new decimal(new[] {32767, 0, 0, 0});
            mailboxLimitUpDown.Name = "mailboxLimitUpDown";
            mailboxLimitUpDown.Size = new Size(66, 20);
            mailboxLimitUpDown.TabIndex = 1;
            mailboxLimitUpDown.TextAlign = HorizontalAlignment.Right;
            // 
            // mailboxSizeLabel
            // 
            mailboxSizeLabel.AutoSize = true;
            mailboxSizeLabel.Location = new Point(14, 18);
            mailboxSizeLabel.Name = "mailboxSizeLabel";
            mailboxSizeLabel.Size = new Size(149, 13);
            mailboxSizeLabel.TabIndex = 0;
            mailboxSizeLabel.Text = "Mailbox Size (Mb, 0 = no limit):";
            // 
            // autoresponderGroupBox
            // 
            autoresponderGroupBox.Controls.Add(autoresponderHoursUpDown);
            autoresponderGroupBox.Controls.Add(autoresponderHoursLabel);
            autoresponderGroupBox.Controls.Add(autoresponderCharsetTextBox);
            autoresponderGroupBox.Controls.Add(autoresponderCharsetLabel);
            autoresponderGroupBox.Controls.Add(autoresponderEncodingComboBox);
            autoresponderGroupBox.Controls.Add(autoresponderEncodingLabel);
            autoresponderGroupBox.Controls.Add(autoresponderBodyTextBox);
            autoresponderGroupBox.Controls.Add(autoresponderSubjectTextBox);
            autoresponderGroupBox.Controls.Add(autoresponderSubjectLabel);
            autoresponderGroupBox.Controls.Add(autoresponderEnabledCheckBox);
            autoresponderGroupBox.Location = new Point(12, 176);
            autoresponderGroupBox.Name = "autoresponderGroupBox";
            autoresponderGroupBox.Size = new Size(412, 207);
            autoresponderGroupBox.TabIndex = 1;
            autoresponderGroupBox.TabStop = false;
            autoresponderGroupBox.Text = "Autoresponder";
            // 
            // autoresponderHoursUpDown
            // 
            autoresponderHoursUpDown.DataBindings.Add(new Binding("Value", defaultUserRecordBindingSource, "AutoresponderHours", true));
            autoresponderHoursUpDown.Location = new Point(337, 169);
            autoresponderHoursUpDown.Name = "autoresponderHoursUpDown";
            autoresponderHoursUpDown.Size = new Size(59, 20);
            autoresponderHoursUpDown.TabIndex = 9;
            autoresponderHoursUpDown.TextAlign = HorizontalAlignment.Right;
            // 
            // autoresponderHoursLabel
            // 
            autoresponderHoursLabel.AutoSize = true;
            autoresponderHoursLabel.Location = new Point(15, 171);
            autoresponderHoursLabel.Name = "autoresponderHoursLabel";
            autoresponderHoursLabel.Size = new Size(284, 13);
            autoresponderHoursLabel.TabIndex = 8;
            autoresponderHoursLabel.Text = "Do not Send to Same Address for Hours (0 = always send):";
            // 
            // autoresponderCharsetTextBox
            // 
            autoresponderCharsetTextBox.DataBindings.Add(new Binding("Text", defaultUserRecordBindingSource, "AutoresponderCharset", true));
            autoresponderCharsetTextBox.Location = new Point(265, 143);
            autoresponderCharsetTextBox.MaxLength = 32;
            autoresponderCharsetTextBox.Name = "autoresponderCharsetTextBox";
            autoresponderCharsetTextBox.Size = new Size(131, 20);
            autoresponderCharsetTextBox.TabIndex = 7;
            // 
            // autoresponderCharsetLabel
            // 
            autoresponderCharsetLabel.AutoSize = true;
            autoresponderCharsetLabel.Location = new Point(213, 146);
            autoresponderCharsetLabel.Name = "autoresponderCharsetLabel";
            autoresponderCharsetLabel.Size = new Size(46, 13);
            autoresponderCharsetLabel.TabIndex = 6;
            autoresponderCharsetLabel.Text = "Charset:";
            // 
            // autoresponderEncodingComboBox
            // 
            autoresponderEncodingComboBox.DataBindings.Add(new Binding("SelectedIndex", defaultUserRecordBindingSource, "AutoresponderEncoding", true));
            autoresponderEncodingComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            autoresponderEncodingComboBox.FormattingEnabled = true;
            autoresponderEncodingComboBox.Items.AddRange(new object[] {"7bit", "Quoted-Printable", "Base64"});
            autoresponderEncodingComboBox.Location = new Point(78, 143);
            autoresponderEncodingComboBox.Name = "autoresponderEncodingComboBox";
            autoresponderEncodingComboBox.Size = new Size(122, 21);
            autoresponderEncodingComboBox.TabIndex = 5;
            // 
            // autoresponderEncodingLabel
            // 
            autoresponderEncodingLabel.AutoSize = true;
            autoresponderEncodingLabel.Location = new Point(17, 146);
            autoresponderEncodingLabel.Name = "autoresponderEncodingLabel";
            autoresponderEncodingLabel.Size = new Size(55, 13);
            autoresponderEncodingLabel.TabIndex = 4;
            autoresponderEncodingLabel.Text = "Encoding:";
            // 
            // autoresponderBodyTextBox
            // 
            autoresponderBodyTextBox.DataBindings.Add(new Binding("Text", defaultUserRecordBindingSource, "AutoresponderBody", true));
            autoresponderBodyTextBox.Location = new Point(18, 66);
            autoresponderBodyTextBox.Multiline = true;
            autoresponderBodyTextBox.Name = "autoresponderBodyTextBox";
            autoresponderBodyTextBox.Size = new Size(378, 71);
            autoresponderBodyTextBox.TabIndex = 3;
            // 
            // autoresponderSubjectTextBox
            // 
            autoresponderSubjectTextBox.DataBindings.Add(new Binding("Text", defaultUserRecordBindingSource, "AutoresponderSubject", true));
            autoresponderSubjectTextBox.Location = new Point(78, 40);
            autoresponderSubjectTextBox.MaxLength = 128;
            autoresponderSubjectTextBox.Name = "autoresponderSubjectTextBox";
            autoresponderSubjectTextBox.Size = new Size(318, 20);
            autoresponderSubjectTextBox.TabIndex = 2;
            // 
            // autoresponderSubjectLabel
            // 
            autoresponderSubjectLabel.AutoSize = true;
            autoresponderSubjectLabel.Location = new Point(15, 43);
            autoresponderSubjectLabel.Name = "autoresponderSubjectLabel";
            autoresponderSubjectLabel.Size = new Size(46, 13);
            autoresponderSubjectLabel.TabIndex = 1;
            autoresponderSubjectLabel.Text = "Subject:";
            // 
            // autoresponderEnabledCheckBox
            // 
            autoresponderEnabledCheckBox.AutoSize = true;
            autoresponderEnabledCheckBox.DataBindings.Add(new Binding("Checked", defaultUserRecordBindingSource, "AutoresponderEnabled", true));
            autoresponderEnabledCheckBox.Location = new Point(18, 16);
            autoresponderEnabledCheckBox.Name = "autoresponderEnabledCheckBox";
            autoresponderEnabledCheckBox.Size = new Size(131, 17);
            autoresponderEnabledCheckBox.TabIndex = 0;
            autoresponderEnabledCheckBox.Text = "Enable Autoresponder";
            autoresponderEnabledCheckBox.UseVisualStyleBackColor = true;
            // 
            // webInterfaceGroupBox
            // 
            webInterfaceGroupBox.Controls.Add(inboxFolderNameTextBox);
            webInterfaceGroupBox.Controls.Add(pageSizeComboBox);
            webInterfaceGroupBox.Controls.Add(pageSizeLabel);
            webInterfaceGroupBox.Location = new Point(12, 395);
            webInterfaceGroupBox.Name = "webInterfaceGroupBox";
            webInterfaceGroupBox.Size = new Size(412, 90);
            webInterfaceGroupBox.TabIndex = 2;
            webInterfaceGroupBox.TabStop = false;
            webInterfaceGroupBox.Text = "Web Interface";
            // 
            // inboxFolderNameTextBox
            // 
            inboxFolderNameTextBox.DataBindings.Add(new Binding("Text", defaultUserRecordBindingSource, "InboxFolderName", true));
            inboxFolderNameTextBox.Location = new Point(-242, 394);
            inboxFolderNameTextBox.MaxLength = 64;
            inboxFolderNameTextBox.Name = "inboxFolderNameTextBox";
            inboxFolderNameTextBox.Size = new Size(198, 20);
            inboxFolderNameTextBox.TabIndex = 1;
            // 
            // pageSizeComboBox
            // 
            pageSizeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            pageSizeComboBox.FormattingEnabled = true;
            pageSizeComboBox.Items.AddRange(new object[] {"All on one page", "10", "25", "50", "100"});
            pageSizeComboBox.Location = new Point(175, 33);
            pageSizeComboBox.Name = "pageSizeComboBox";
            pageSizeComboBox.Size = new Size(143, 21);
            pageSizeComboBox.TabIndex = 3;
            // 
            // pageSizeLabel
            // 
            pageSizeLabel.AutoSize = true;
            pageSizeLabel.Location = new Point(8, 36);
            pageSizeLabel.Name = "pageSizeLabel";
            pageSizeLabel.Size = new Size(104, 13);
            pageSizeLabel.TabIndex = 2;
            pageSizeLabel.Text = "Messages per Page:";
            // 
            // EditDefaultUserForm
            // 
            AcceptButton = okButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(437, 529);
            Controls.Add(webInterfaceGroupBox);
            Controls.Add(autoresponderGroupBox);
            Controls.Add(generalGroupBox);
            Controls.Add(helpButton);
            Controls.Add(cancelButton);
            Controls.Add(okButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "EditDefaultUserForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Edit Default User Settings";
            Load += EditDefaultUserForm_Load;
            generalGroupBox.ResumeLayout(false);
            generalGroupBox.PerformLayout();
            ((ISupportInitialize) defaultUserRecordBindingSource).EndInit();
            ((ISupportInitialize) maxRcptToUpDown).EndInit();
            ((ISupportInitialize) mailboxLimitUpDown).EndInit();
            autoresponderGroupBox.ResumeLayout(false);
            autoresponderGroupBox.PerformLayout();
            ((ISupportInitialize) autoresponderHoursUpDown).EndInit();
            webInterfaceGroupBox.ResumeLayout(false);
            webInterfaceGroupBox.PerformLayout();
            ResumeLayout(false);
        }
    }
}
