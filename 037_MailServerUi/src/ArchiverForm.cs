/*
 * Edits archiver settings in a modal dialog, reading and saving them through a database connection
 * string. On load it fetches the settings and all user addresses, fills the local-account list,
 * then binds the settings object to the controls through one binding source and sets which
 * controls are enabled. Controls tagged "1" form the remote-server group, which the remote-server
 * check box switches on or off together. OK validates the entries, commits the bound values, saves
 * them asynchronously and sets the dialog result to OK.
 */
using Galranex.MailServer.Archiver;
using Galranex.MailServer.Data;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MailServerUi
{
    public class ArchiverForm : Form
    {
        /// <summary>
        /// Stays null until the Load handler's awaits finish, which is why the OK handler checks it
        /// first.
        /// </summary>
        ArchiverSettings archiverSettings;
        readonly string connString;
        private CheckBox keepInFilesCheckBox;
        private Button okButton;
        private Button cancelButton;
        private BindingSource archiverBindingSource;
        private CheckBox useLocalAccountCheckBox;
        private Label remoteServerLabel;
        private TextBox remoteServerTextBox;
        private NumericUpDown portUpDown;
        private Label portLabel;
        private Label secureConnectionLabel;
        private ComboBox securityComboBox;
        private Label userNameLabel;
        private TextBox userNameTextBox;
        private Label passwordLabel;
        private Label mailFromLabel;
        private Label rcptToLabel;
        private TextBox passwordTextBox;
        private TextBox mailFromTextBox;
        private TextBox rcptToTextBox;
        private CheckBox useRemoteServerCheckBox;
        private ComboBox localAccountComboBox;
        System.ComponentModel.IContainer components = null;

        public ArchiverForm(string connString)
        {
            InitializeComponent();

            this.connString = connString;
        }

        async void ArchiverForm_Load(object sender, EventArgs e)
        {
            archiverSettings = await ArchiverSettings.CreateAsync(connString);

            // Accounts are added before binding because a drop-down-list combo box only accepts
            // bound text that matches an existing item.
            await FillLocalAccountsAsync();

            archiverBindingSource.DataSource = archiverSettings;

            UpdateEnabled();
        }

        async Task FillLocalAccountsAsync()
        {
            var userAddresses = await Users.GetAllUserAddressesAsync(connString);

            // The leading empty item lets the list show no account, for example when the stored
            // local account is empty.
            localAccountComboBox.Items.Add("");

            foreach (var userAddress in userAddresses)
            {
                localAccountComboBox.Items.Add(userAddress);
            }
        }

        void UpdateEnabled()
        {
            keepInFilesCheckBox.Enabled = true;
            okButton.Enabled = true;
            cancelButton.Enabled = true;

            var useLocalAccount = useLocalAccountCheckBox.Checked;

            localAccountComboBox.Enabled = useLocalAccount;

            var useRemoteServer = useRemoteServerCheckBox.Checked;

            // Only direct children of the form are scanned, and the tag is compared as the string
            // "1".
            foreach (Control c in Controls)
            {
                var tag = c.Tag;

                if (tag != null && tag.ToString() == "1")
                {
                    c.Enabled = useRemoteServer;
                }
            }
        }

        void ShowErrorMessage(string msg)
        {
            MessageBox.Show(
                msg,
                @"Error",
                MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
        }

        async void okButton_Click(object sender, EventArgs e)
        {
            // Clicking OK before loading completes does nothing.
            if (archiverSettings == null)
            {
                return;
            }
            if (useLocalAccountCheckBox.Checked && localAccountComboBox.Text == "")
            {
                ShowErrorMessage("Please specify local account.");

                localAccountComboBox.Focus();

                return;
            }

            if (useRemoteServerCheckBox.Checked)
            {
                if (remoteServerTextBox.Text == "")
                {
                    ShowErrorMessage("Please specify remote server addres.");

                    remoteServerTextBox.Focus();

                    return;
                }

                // A password is required only when a user name is given, so an empty user name
                // with an empty password passes.
                if (userNameTextBox.Text != "" && passwordTextBox.Text == "")
                {
                    ShowErrorMessage("Please specify server password.");

                    passwordTextBox.Focus();

                    return;
                }
            }

            // Pushes edits still pending in the controls into the settings object so that
            // SaveAsync writes the current values.
            archiverBindingSource.EndEdit();

            await archiverSettings.SaveAsync();

            DialogResult = DialogResult.OK;
        }

        void useRemoteServerCheckBox_Click(object sender, EventArgs e)
        {
            UpdateEnabled();
        }

        void useLocalAccountCheckBox_Click(object sender, EventArgs e)
        {
            UpdateEnabled();
        }

        void securityComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Indices follow the item order "None", "STARTLS", "SSL/TLS": choosing index 2 sets
            // the port to 465, while any other index, such as -1, leaves the port unchanged.
            switch (securityComboBox.SelectedIndex)
            {
                case (0):
                    portUpDown.Value = 25;
                    break;
                case (1):
                    portUpDown.Value = 587;
                    break;
                case (2):
                    portUpDown.Value = 465;
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns the binding source, so disposing it releases the
            // binding source too.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The binding source is typed to the settings interface here, and the Load handler
        /// replaces its data source with the loaded settings object.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            keepInFilesCheckBox = new CheckBox();
            archiverBindingSource = new BindingSource(components);
            okButton = new Button();
            cancelButton = new Button();
            useLocalAccountCheckBox = new CheckBox();
            remoteServerLabel = new Label();
            remoteServerTextBox = new TextBox();
            portUpDown = new NumericUpDown();
            portLabel = new Label();
            secureConnectionLabel = new Label();
            securityComboBox = new ComboBox();
            userNameLabel = new Label();
            userNameTextBox = new TextBox();
            passwordLabel = new Label();
            mailFromLabel = new Label();
            rcptToLabel = new Label();
            passwordTextBox = new TextBox();
            mailFromTextBox = new TextBox();
            rcptToTextBox = new TextBox();
            useRemoteServerCheckBox = new CheckBox();
            localAccountComboBox = new ComboBox();
            ((System.ComponentModel.ISupportInitialize)archiverBindingSource).BeginInit();
            ((System.ComponentModel.ISupportInitialize)portUpDown).BeginInit();
            SuspendLayout();
            // 
            // keepInFilesCheckBox
            // 
            keepInFilesCheckBox.AutoSize = true;
            keepInFilesCheckBox.DataBindings.Add(new Binding("Checked", archiverBindingSource, "WriteToFiles", true));
            keepInFilesCheckBox.Location = new System.Drawing.Point(12, 12);
            keepInFilesCheckBox.Name = "keepInFilesCheckBox";
            keepInFilesCheckBox.Size = new System.Drawing.Size(98, 17);
            keepInFilesCheckBox.TabIndex = 0;
            keepInFilesCheckBox.Text = "Archive to Files";
            keepInFilesCheckBox.UseVisualStyleBackColor = true;
            // 
            // archiverBindingSource
            // 
            archiverBindingSource.DataSource = typeof(Galranex.MailServer.Interfaces.IArchiverSettings);
            // 
            // okButton
            // 
            okButton.Location = new System.Drawing.Point(288, 321);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 18;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new EventHandler(okButton_Click);
            // 
            // cancelButton
            // 
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(369, 321);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 19;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // useLocalAccountCheckBox
            // 
            useLocalAccountCheckBox.AutoSize = true;
            useLocalAccountCheckBox.DataBindings.Add(new Binding("Checked", archiverBindingSource, "UseLocalAccount", true));
            useLocalAccountCheckBox.Location = new System.Drawing.Point(12, 64);
            useLocalAccountCheckBox.Name = "useLocalAccountCheckBox";
            useLocalAccountCheckBox.Size = new System.Drawing.Size(117, 17);
            useLocalAccountCheckBox.TabIndex = 1;
            useLocalAccountCheckBox.Text = "Use Local Account";
            useLocalAccountCheckBox.UseVisualStyleBackColor = true;
            useLocalAccountCheckBox.Click += new EventHandler(useLocalAccountCheckBox_Click);
            // 
            // remoteServerLabel
            // 
            remoteServerLabel.AutoSize = true;
            remoteServerLabel.Location = new System.Drawing.Point(9, 144);
            remoteServerLabel.Name = "remoteServerLabel";
            remoteServerLabel.Size = new System.Drawing.Size(153, 13);
            remoteServerLabel.TabIndex = 4;
            remoteServerLabel.Tag = "1";
            remoteServerLabel.Text = "Push to Remote SMTP Server:";
            // 
            // remoteServerTextBox
            // 
            remoteServerTextBox.DataBindings.Add(new Binding("Text", archiverBindingSource, "ServerAddress", true));
            remoteServerTextBox.Location = new System.Drawing.Point(166, 140);
            remoteServerTextBox.Name = "remoteServerTextBox";
            remoteServerTextBox.Size = new System.Drawing.Size(146, 20);
            remoteServerTextBox.TabIndex = 5;
            remoteServerTextBox.Tag = "1";
            // 
            // portUpDown
            // 
            portUpDown.DataBindings.Add(new Binding("Value", archiverBindingSource, "ServerPort", true));
            portUpDown.Location = new System.Drawing.Point(390, 140);
            portUpDown.Maximum = new decimal(new int[] { 32767, 0, 0, 0 });
            portUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            portUpDown.Name = "portUpDown";
            portUpDown.Size = new System.Drawing.Size(56, 20);
            portUpDown.TabIndex = 7;
            portUpDown.Tag = "1";
            portUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // portLabel
            // 
            portLabel.AutoSize = true;
            portLabel.Location = new System.Drawing.Point(328, 144);
            portLabel.Name = "portLabel";
            portLabel.Size = new System.Drawing.Size(26, 13);
            portLabel.TabIndex = 6;
            portLabel.Tag = "1";
            portLabel.Text = "Port";
            // 
            // secureConnectionLabel
            // 
            secureConnectionLabel.AutoSize = true;
            secureConnectionLabel.Location = new System.Drawing.Point(9, 172);
            secureConnectionLabel.Name = "secureConnectionLabel";
            secureConnectionLabel.Size = new System.Drawing.Size(123, 13);
            secureConnectionLabel.TabIndex = 8;
            secureConnectionLabel.Tag = "1";
            secureConnectionLabel.Text = "Use Secure Connection:";
            // 
            // securityComboBox
            // 
            securityComboBox.DataBindings.Add(new Binding("SelectedIndex", archiverBindingSource, "SecurityType", true));
            securityComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            securityComboBox.FormattingEnabled = true;
            securityComboBox.Items.AddRange(new object[] { "None", "STARTLS", "SSL/TLS" });
            securityComboBox.Location = new System.Drawing.Point(166, 168);
            securityComboBox.Name = "securityComboBox";
            securityComboBox.Size = new System.Drawing.Size(92, 21);
            securityComboBox.TabIndex = 9;
            securityComboBox.Tag = "1";
            securityComboBox.SelectedIndexChanged += new EventHandler(securityComboBox_SelectedIndexChanged);
            // 
            // userNameLabel
            // 
            userNameLabel.AutoSize = true;
            userNameLabel.Location = new System.Drawing.Point(9, 200);
            userNameLabel.Name = "userNameLabel";
            userNameLabel.Size = new System.Drawing.Size(63, 13);
            userNameLabel.TabIndex = 10;
            userNameLabel.Tag = "1";
            userNameLabel.Text = "User Name:";
            // 
            // userNameTextBox
            // 
            userNameTextBox.DataBindings.Add(new Binding("Text", archiverBindingSource, "UserName", true));
            userNameTextBox.Location = new System.Drawing.Point(166, 196);
            userNameTextBox.Name = "userNameTextBox";
            userNameTextBox.Size = new System.Drawing.Size(146, 20);
            userNameTextBox.TabIndex = 11;
            userNameTextBox.Tag = "1";
            // 
            // passwordLabel
            // 
            passwordLabel.AutoSize = true;
            passwordLabel.Location = new System.Drawing.Point(9, 228);
            passwordLabel.Name = "passwordLabel";
            passwordLabel.Size = new System.Drawing.Size(56, 13);
            passwordLabel.TabIndex = 12;
            passwordLabel.Tag = "1";
            passwordLabel.Text = "Password:";
            // 
            // mailFromLabel
            // 
            mailFromLabel.AutoSize = true;
            mailFromLabel.Location = new System.Drawing.Point(9, 256);
            mailFromLabel.Name = "mailFromLabel";
            mailFromLabel.Size = new System.Drawing.Size(55, 13);
            mailFromLabel.TabIndex = 14;
            mailFromLabel.Tag = "1";
            mailFromLabel.Text = "Mail From:";
            // 
            // rcptToLabel
            // 
            rcptToLabel.AutoSize = true;
            rcptToLabel.Location = new System.Drawing.Point(9, 284);
            rcptToLabel.Name = "rcptToLabel";
            rcptToLabel.Size = new System.Drawing.Size(49, 13);
            rcptToLabel.TabIndex = 16;
            rcptToLabel.Tag = "1";
            rcptToLabel.Text = "Rcpt To:";
            // 
            // passwordTextBox
            // 
            passwordTextBox.DataBindings.Add(new Binding("Text", archiverBindingSource, "Password", true));
            passwordTextBox.Location = new System.Drawing.Point(166, 224);
            passwordTextBox.Name = "passwordTextBox";
            passwordTextBox.PasswordChar = '●';
            passwordTextBox.Size = new System.Drawing.Size(146, 20);
            passwordTextBox.TabIndex = 13;
            passwordTextBox.Tag = "1";
            // 
            // mailFromTextBox
            // 
            mailFromTextBox.DataBindings.Add(new Binding("Text", archiverBindingSource, "MailFrom", true));
            mailFromTextBox.Location = new System.Drawing.Point(166, 252);
            mailFromTextBox.Name = "mailFromTextBox";
            mailFromTextBox.Size = new System.Drawing.Size(146, 20);
            mailFromTextBox.TabIndex = 15;
            mailFromTextBox.Tag = "1";
            // 
            // rcptToTextBox
            // 
            rcptToTextBox.DataBindings.Add(new Binding("Text", archiverBindingSource, "RcptTo", true));
            rcptToTextBox.Location = new System.Drawing.Point(165, 280);
            rcptToTextBox.Name = "rcptToTextBox";
            rcptToTextBox.Size = new System.Drawing.Size(147, 20);
            rcptToTextBox.TabIndex = 17;
            rcptToTextBox.Tag = "1";
            // 
            // useRemoteServerCheckBox
            // 
            useRemoteServerCheckBox.AutoSize = true;
            useRemoteServerCheckBox.DataBindings.Add(new Binding("Checked", archiverBindingSource, "UseRemoteServer", true));
            useRemoteServerCheckBox.Location = new System.Drawing.Point(13, 117);
            useRemoteServerCheckBox.Name = "useRemoteServerCheckBox";
            useRemoteServerCheckBox.Size = new System.Drawing.Size(119, 17);
            useRemoteServerCheckBox.TabIndex = 3;
            useRemoteServerCheckBox.Text = "Use Remote Server";
            useRemoteServerCheckBox.UseVisualStyleBackColor = true;
            useRemoteServerCheckBox.Click += new EventHandler(useRemoteServerCheckBox_Click);
            // 
            // localAccountComboBox
            // 
            localAccountComboBox.DataBindings.Add(new Binding("Text", archiverBindingSource, "LocalAccount", true));
            localAccountComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            localAccountComboBox.FormattingEnabled = true;
            localAccountComboBox.Location = new System.Drawing.Point(165, 62);
            localAccountComboBox.Name = "localAccountComboBox";
            localAccountComboBox.Size = new System.Drawing.Size(279, 21);
            localAccountComboBox.TabIndex = 2;
            // 
            // ArchiverForm
            // 
            AcceptButton = okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new System.Drawing.Size(462, 365);
            Controls.Add(localAccountComboBox);
            Controls.Add(useRemoteServerCheckBox);
            Controls.Add(rcptToTextBox);
            Controls.Add(mailFromTextBox);
            Controls.Add(passwordTextBox);
            Controls.Add(rcptToLabel);
            Controls.Add(mailFromLabel);
            Controls.Add(passwordLabel);
            Controls.Add(userNameTextBox);
            Controls.Add(userNameLabel);
            Controls.Add(securityComboBox);
            Controls.Add(secureConnectionLabel);
            Controls.Add(portLabel);
            Controls.Add(portUpDown);
            Controls.Add(remoteServerTextBox);
            Controls.Add(remoteServerLabel);
            Controls.Add(useLocalAccountCheckBox);
            Controls.Add(cancelButton);
            Controls.Add(okButton);
            Controls.Add(keepInFilesCheckBox);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ArchiverForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Archiver Options";
            Load += new EventHandler(ArchiverForm_Load);
            ((System.ComponentModel.ISupportInitialize)archiverBindingSource).EndInit();
            ((System.ComponentModel.ISupportInitialize)portUpDown).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
