using System;
using System.Collections.Concurrent;

namespace MailServerUi
{


    partial class ServerOptionsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("General");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Advanced");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Smart Server");
            this.leftTreeView = new System.Windows.Forms.TreeView();
            this.theTabControl = new System.Windows.Forms.TabControl();
            this.generalTabPage = new System.Windows.Forms.TabPage();
            this.separateLogsCheckBox = new System.Windows.Forms.CheckBox();
            this.serverOptionsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.dnsServiceCheckBox = new System.Windows.Forms.CheckBox();
            this.imapIdleTimeoutNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.imapIdleTimeoutLabel = new System.Windows.Forms.Label();
            this.maxOutboxUpDown = new System.Windows.Forms.NumericUpDown();
            this.maxOutboxLabel = new System.Windows.Forms.Label();
            this.hourlyLogsTextBox = new System.Windows.Forms.CheckBox();
            this.linesUpDown = new System.Windows.Forms.NumericUpDown();
            this.logOnScreenCheckBox = new System.Windows.Forms.CheckBox();
            this.smtpPopTimeoutNumbericUpDown = new System.Windows.Forms.NumericUpDown();
            this.smtpPopWaitTimeoutLabel = new System.Windows.Forms.Label();
            this.dnsTimeoutUpDown = new System.Windows.Forms.NumericUpDown();
            this.smtpTimeoutUpDown = new System.Windows.Forms.NumericUpDown();
            this.dnsTimeoutLabel = new System.Windows.Forms.Label();
            this.smtpLoginTimeoutLabel = new System.Windows.Forms.Label();
            this.logDateTimeFormatTextBox = new System.Windows.Forms.TextBox();
            this.logDateTimeFormatLabel = new System.Windows.Forms.Label();
            this.logToFileCheckBox = new System.Windows.Forms.CheckBox();
            this.localHostTextBox = new System.Windows.Forms.TextBox();
            this.localHostLabel = new System.Windows.Forms.Label();
            this.dnsServerLabel = new System.Windows.Forms.Label();
            this.dnsServerTextBox = new System.Windows.Forms.TextBox();
            this.generalTitleLabel = new System.Windows.Forms.Label();
            this.advancedTabPage = new System.Windows.Forms.TabPage();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.noEventLogCheckBox = new System.Windows.Forms.CheckBox();
            this.udpLinkUpDown = new System.Windows.Forms.NumericUpDown();
            this.udpLinkLabel = new System.Windows.Forms.Label();
            this.showFailedPasswordsCheckBox = new System.Windows.Forms.CheckBox();
            this.connMonFreqUpDown = new System.Windows.Forms.NumericUpDown();
            this.connMonFreqLabel = new System.Windows.Forms.Label();
            this.webTokenExpiryUpDown = new System.Windows.Forms.NumericUpDown();
            this.webTokenExpiresLabel = new System.Windows.Forms.Label();
            this.hashPasswordsCheckBox = new System.Windows.Forms.CheckBox();
            this.pwdRequiredCharsTextBox = new System.Windows.Forms.TextBox();
            this.pwdRequiredCharsLabel = new System.Windows.Forms.Label();
            this.pwdMinLengthUpDown = new System.Windows.Forms.NumericUpDown();
            this.PwdMinLengthLabel = new System.Windows.Forms.Label();
            this.enableUserStatisticsCheckBox = new System.Windows.Forms.CheckBox();
            this.xAuthenticatedUserCheckBox = new System.Windows.Forms.CheckBox();
            this.cleanUpDatabasesCheckBox = new System.Windows.Forms.CheckBox();
            this.cacheDnsDataCheckBox = new System.Windows.Forms.CheckBox();
            this.hidePasswordsCheckBox = new System.Windows.Forms.CheckBox();
            this.xEnvelopeCheckBox = new System.Windows.Forms.CheckBox();
            this.advancedTitleLabel = new System.Windows.Forms.Label();
            this.smartServerTabPage = new System.Windows.Forms.TabPage();
            this.smartServerDomainsTextBox = new System.Windows.Forms.TextBox();
            this.smartServerBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.hoverSmartServerCheckBox = new System.Windows.Forms.CheckBox();
            this.alwaysSmartServerCheckBox = new System.Windows.Forms.CheckBox();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.userName = new System.Windows.Forms.TextBox();
            this.userNameLabel = new System.Windows.Forms.Label();
            this.portUpDown = new System.Windows.Forms.NumericUpDown();
            this.portLabel = new System.Windows.Forms.Label();
            this.hostTextBox = new System.Windows.Forms.TextBox();
            this.hostLabel = new System.Windows.Forms.Label();
            this.smartServerTitleLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.requiresRestartLabel = new System.Windows.Forms.Label();
            this.helpButton = new System.Windows.Forms.Button();
            this.theTabControl.SuspendLayout();
            this.generalTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.serverOptionsBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imapIdleTimeoutNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxOutboxUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.linesUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.smtpPopTimeoutNumbericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dnsTimeoutUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.smtpTimeoutUpDown)).BeginInit();
            this.advancedTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udpLinkUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.connMonFreqUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.webTokenExpiryUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pwdMinLengthUpDown)).BeginInit();
            this.smartServerTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.smartServerBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.portUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // leftTreeView
            // 
            this.leftTreeView.HideSelection = false;
            this.leftTreeView.Location = new System.Drawing.Point(10, 12);
            this.leftTreeView.Name = "leftTreeView";
            treeNode1.Name = "generalNode";
            treeNode1.Text = "General";
            treeNode2.Name = "advancedNode";
            treeNode2.Text = "Advanced";
            treeNode3.Name = "smartServerNode";
            treeNode3.Text = "Smart Server";
            this.leftTreeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3});
            this.leftTreeView.Size = new System.Drawing.Size(169, 384);
            this.leftTreeView.TabIndex = 0;
            this.leftTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.leftTreeView_AfterSelect);
            // 
            // theTabControl
            // 
            this.theTabControl.Alignment = System.Windows.Forms.TabAlignment.Bottom;
            this.theTabControl.Controls.Add(this.generalTabPage);
            this.theTabControl.Controls.Add(this.advancedTabPage);
            this.theTabControl.Controls.Add(this.smartServerTabPage);
            this.theTabControl.Location = new System.Drawing.Point(191, 14);
            this.theTabControl.Name = "theTabControl";
            this.theTabControl.SelectedIndex = 0;
            this.theTabControl.Size = new System.Drawing.Size(413, 404);
            this.theTabControl.TabIndex = 1;
            // 
            // generalTabPage
            // 
            this.generalTabPage.Controls.Add(this.separateLogsCheckBox);
            this.generalTabPage.Controls.Add(this.dnsServiceCheckBox);
            this.generalTabPage.Controls.Add(this.imapIdleTimeoutNumericUpDown);
            this.generalTabPage.Controls.Add(this.imapIdleTimeoutLabel);
            this.generalTabPage.Controls.Add(this.maxOutboxUpDown);
            this.generalTabPage.Controls.Add(this.maxOutboxLabel);
            this.generalTabPage.Controls.Add(this.hourlyLogsTextBox);
            this.generalTabPage.Controls.Add(this.linesUpDown);
            this.generalTabPage.Controls.Add(this.logOnScreenCheckBox);
            this.generalTabPage.Controls.Add(this.smtpPopTimeoutNumbericUpDown);
            this.generalTabPage.Controls.Add(this.smtpPopWaitTimeoutLabel);
            this.generalTabPage.Controls.Add(this.dnsTimeoutUpDown);
            this.generalTabPage.Controls.Add(this.smtpTimeoutUpDown);
            this.generalTabPage.Controls.Add(this.dnsTimeoutLabel);
            this.generalTabPage.Controls.Add(this.smtpLoginTimeoutLabel);
            this.generalTabPage.Controls.Add(this.logDateTimeFormatTextBox);
            this.generalTabPage.Controls.Add(this.logDateTimeFormatLabel);
            this.generalTabPage.Controls.Add(this.logToFileCheckBox);
            this.generalTabPage.Controls.Add(this.localHostTextBox);
            this.generalTabPage.Controls.Add(this.localHostLabel);
            this.generalTabPage.Controls.Add(this.dnsServerLabel);
            this.generalTabPage.Controls.Add(this.dnsServerTextBox);
            this.generalTabPage.Controls.Add(this.generalTitleLabel);
            this.generalTabPage.Location = new System.Drawing.Point(4, 4);
            this.generalTabPage.Name = "generalTabPage";
            this.generalTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.generalTabPage.Size = new System.Drawing.Size(405, 378);
            this.generalTabPage.TabIndex = 0;
            this.generalTabPage.Text = "General";
            this.generalTabPage.UseVisualStyleBackColor = true;
            // 
            // separateLogsCheckBox
            // 
            this.separateLogsCheckBox.AutoSize = true;
            this.separateLogsCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "UseSeparateLogs", true));
            this.separateLogsCheckBox.Location = new System.Drawing.Point(147, 143);
            this.separateLogsCheckBox.Name = "separateLogsCheckBox";
            this.separateLogsCheckBox.Size = new System.Drawing.Size(111, 17);
            this.separateLogsCheckBox.TabIndex = 9;
            this.separateLogsCheckBox.Text = "Use separate logs";
            this.separateLogsCheckBox.UseVisualStyleBackColor = true;
            // 
            // serverOptionsBindingSource
            // 
            this.serverOptionsBindingSource.DataSource = typeof(Galranex.MailServer.Interfaces.IServerOptions);
            // 
            // dnsServiceCheckBox
            // 
            this.dnsServiceCheckBox.AutoSize = true;
            this.dnsServiceCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "UseMXService", true));
            this.dnsServiceCheckBox.Location = new System.Drawing.Point(12, 63);
            this.dnsServiceCheckBox.Name = "dnsServiceCheckBox";
            this.dnsServiceCheckBox.Size = new System.Drawing.Size(239, 17);
            this.dnsServiceCheckBox.TabIndex = 2;
            this.dnsServiceCheckBox.Text = "If DNS servers fail, use Galranex DNS service";
            this.dnsServiceCheckBox.UseVisualStyleBackColor = true;
            // 
            // imapIdleTimeoutNumericUpDown
            // 
            this.imapIdleTimeoutNumericUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.serverOptionsBindingSource, "ImapIdleTimeout", true));
            this.imapIdleTimeoutNumericUpDown.Location = new System.Drawing.Point(239, 241);
            this.imapIdleTimeoutNumericUpDown.Maximum = new decimal(new int[] {
            32767,
            0,
            0,
            0});
            this.imapIdleTimeoutNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.imapIdleTimeoutNumericUpDown.Name = "imapIdleTimeoutNumericUpDown";
            this.imapIdleTimeoutNumericUpDown.Size = new System.Drawing.Size(62, 20);
            this.imapIdleTimeoutNumericUpDown.TabIndex = 17;
            this.imapIdleTimeoutNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.imapIdleTimeoutNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // imapIdleTimeoutLabel
            // 
            this.imapIdleTimeoutLabel.AutoSize = true;
            this.imapIdleTimeoutLabel.Location = new System.Drawing.Point(9, 245);
            this.imapIdleTimeoutLabel.Name = "imapIdleTimeoutLabel";
            this.imapIdleTimeoutLabel.Size = new System.Drawing.Size(122, 13);
            this.imapIdleTimeoutLabel.TabIndex = 16;
            this.imapIdleTimeoutLabel.Text = "IMAP Idle Timeout (min):";
            // 
            // maxOutboxUpDown
            // 
            this.maxOutboxUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.serverOptionsBindingSource, "MaxOutboxMessages", true));
            this.maxOutboxUpDown.Increment = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.maxOutboxUpDown.Location = new System.Drawing.Point(239, 293);
            this.maxOutboxUpDown.Maximum = new decimal(new int[] {
            1000000000,
            0,
            0,
            0});
            this.maxOutboxUpDown.Name = "maxOutboxUpDown";
            this.maxOutboxUpDown.Size = new System.Drawing.Size(62, 20);
            this.maxOutboxUpDown.TabIndex = 21;
            this.maxOutboxUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // maxOutboxLabel
            // 
            this.maxOutboxLabel.AutoSize = true;
            this.maxOutboxLabel.Location = new System.Drawing.Point(8, 297);
            this.maxOutboxLabel.Name = "maxOutboxLabel";
            this.maxOutboxLabel.Size = new System.Drawing.Size(224, 13);
            this.maxOutboxLabel.TabIndex = 20;
            this.maxOutboxLabel.Text = "Max number of outbox messages (0 = no limit):";
            // 
            // hourlyLogsTextBox
            // 
            this.hourlyLogsTextBox.AutoSize = true;
            this.hourlyLogsTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "HourlyLogs", true));
            this.hourlyLogsTextBox.Location = new System.Drawing.Point(11, 143);
            this.hourlyLogsTextBox.Name = "hourlyLogsTextBox";
            this.hourlyLogsTextBox.Size = new System.Drawing.Size(78, 17);
            this.hourlyLogsTextBox.TabIndex = 8;
            this.hourlyLogsTextBox.Text = "Hourly logs";
            this.hourlyLogsTextBox.UseVisualStyleBackColor = true;
            // 
            // linesUpDown
            // 
            this.linesUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.serverOptionsBindingSource, "NumberOfLogLines", true));
            this.linesUpDown.Location = new System.Drawing.Point(334, 118);
            this.linesUpDown.Maximum = new decimal(new int[] {
            32767,
            0,
            0,
            0});
            this.linesUpDown.Name = "linesUpDown";
            this.linesUpDown.Size = new System.Drawing.Size(54, 20);
            this.linesUpDown.TabIndex = 7;
            this.linesUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // logOnScreenCheckBox
            // 
            this.logOnScreenCheckBox.AutoSize = true;
            this.logOnScreenCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "LogOnScreen", true));
            this.logOnScreenCheckBox.Location = new System.Drawing.Point(92, 119);
            this.logOnScreenCheckBox.Name = "logOnScreenCheckBox";
            this.logOnScreenCheckBox.Size = new System.Drawing.Size(225, 17);
            this.logOnScreenCheckBox.TabIndex = 6;
            this.logOnScreenCheckBox.Text = "Log on screeen and keep lines (0-no limit):";
            this.logOnScreenCheckBox.UseVisualStyleBackColor = true;
            // 
            // smtpPopTimeoutNumbericUpDown
            // 
            this.smtpPopTimeoutNumbericUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.serverOptionsBindingSource, "SmtpPopTimeout", true));
            this.smtpPopTimeoutNumbericUpDown.Location = new System.Drawing.Point(239, 215);
            this.smtpPopTimeoutNumbericUpDown.Maximum = new decimal(new int[] {
            32767,
            0,
            0,
            0});
            this.smtpPopTimeoutNumbericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.smtpPopTimeoutNumbericUpDown.Name = "smtpPopTimeoutNumbericUpDown";
            this.smtpPopTimeoutNumbericUpDown.Size = new System.Drawing.Size(62, 20);
            this.smtpPopTimeoutNumbericUpDown.TabIndex = 15;
            this.smtpPopTimeoutNumbericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.smtpPopTimeoutNumbericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // smtpPopWaitTimeoutLabel
            // 
            this.smtpPopWaitTimeoutLabel.AutoSize = true;
            this.smtpPopWaitTimeoutLabel.Location = new System.Drawing.Point(8, 219);
            this.smtpPopWaitTimeoutLabel.Name = "smtpPopWaitTimeoutLabel";
            this.smtpPopWaitTimeoutLabel.Size = new System.Drawing.Size(211, 13);
            this.smtpPopWaitTimeoutLabel.TabIndex = 14;
            this.smtpPopWaitTimeoutLabel.Text = "SMTP/POP/IMAP/Web wait timeout (sec):";
            // 
            // dnsTimeoutUpDown
            // 
            this.dnsTimeoutUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.serverOptionsBindingSource, "DnsTimeout", true));
            this.dnsTimeoutUpDown.Location = new System.Drawing.Point(239, 267);
            this.dnsTimeoutUpDown.Maximum = new decimal(new int[] {
            32767,
            0,
            0,
            0});
            this.dnsTimeoutUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.dnsTimeoutUpDown.Name = "dnsTimeoutUpDown";
            this.dnsTimeoutUpDown.Size = new System.Drawing.Size(62, 20);
            this.dnsTimeoutUpDown.TabIndex = 19;
            this.dnsTimeoutUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.dnsTimeoutUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // smtpTimeoutUpDown
            // 
            this.smtpTimeoutUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.serverOptionsBindingSource, "SmtpLoginTimeout", true));
            this.smtpTimeoutUpDown.Location = new System.Drawing.Point(239, 189);
            this.smtpTimeoutUpDown.Maximum = new decimal(new int[] {
            32767,
            0,
            0,
            0});
            this.smtpTimeoutUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.smtpTimeoutUpDown.Name = "smtpTimeoutUpDown";
            this.smtpTimeoutUpDown.Size = new System.Drawing.Size(62, 20);
            this.smtpTimeoutUpDown.TabIndex = 13;
            this.smtpTimeoutUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.smtpTimeoutUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // dnsTimeoutLabel
            // 
            this.dnsTimeoutLabel.AutoSize = true;
            this.dnsTimeoutLabel.Location = new System.Drawing.Point(8, 271);
            this.dnsTimeoutLabel.Name = "dnsTimeoutLabel";
            this.dnsTimeoutLabel.Size = new System.Drawing.Size(96, 13);
            this.dnsTimeoutLabel.TabIndex = 18;
            this.dnsTimeoutLabel.Text = "DNS timeout (sec):";
            // 
            // smtpLoginTimeoutLabel
            // 
            this.smtpLoginTimeoutLabel.AutoSize = true;
            this.smtpLoginTimeoutLabel.Location = new System.Drawing.Point(8, 193);
            this.smtpLoginTimeoutLabel.Name = "smtpLoginTimeoutLabel";
            this.smtpLoginTimeoutLabel.Size = new System.Drawing.Size(171, 13);
            this.smtpLoginTimeoutLabel.TabIndex = 12;
            this.smtpLoginTimeoutLabel.Text = "SMTP timeout when relaying (sec):";
            // 
            // logDateTimeFormatTextBox
            // 
            this.logDateTimeFormatTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.serverOptionsBindingSource, "LogDateTimeFormat", true));
            this.logDateTimeFormatTextBox.Location = new System.Drawing.Point(147, 164);
            this.logDateTimeFormatTextBox.Name = "logDateTimeFormatTextBox";
            this.logDateTimeFormatTextBox.Size = new System.Drawing.Size(244, 20);
            this.logDateTimeFormatTextBox.TabIndex = 11;
            // 
            // logDateTimeFormatLabel
            // 
            this.logDateTimeFormatLabel.AutoSize = true;
            this.logDateTimeFormatLabel.Location = new System.Drawing.Point(8, 167);
            this.logDateTimeFormatLabel.Name = "logDateTimeFormatLabel";
            this.logDateTimeFormatLabel.Size = new System.Drawing.Size(126, 13);
            this.logDateTimeFormatLabel.TabIndex = 10;
            this.logDateTimeFormatLabel.Text = "Date/Time format in logs:";
            // 
            // logToFileCheckBox
            // 
            this.logToFileCheckBox.AutoSize = true;
            this.logToFileCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "LogToFile", true));
            this.logToFileCheckBox.Location = new System.Drawing.Point(11, 119);
            this.logToFileCheckBox.Name = "logToFileCheckBox";
            this.logToFileCheckBox.Size = new System.Drawing.Size(72, 17);
            this.logToFileCheckBox.TabIndex = 5;
            this.logToFileCheckBox.Text = "Log to file";
            this.logToFileCheckBox.UseVisualStyleBackColor = true;
            // 
            // localHostTextBox
            // 
            this.localHostTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.serverOptionsBindingSource, "LocalHost", true));
            this.localHostTextBox.Location = new System.Drawing.Point(147, 86);
            this.localHostTextBox.MaxLength = 128;
            this.localHostTextBox.Name = "localHostTextBox";
            this.localHostTextBox.Size = new System.Drawing.Size(244, 20);
            this.localHostTextBox.TabIndex = 4;
            // 
            // localHostLabel
            // 
            this.localHostLabel.AutoSize = true;
            this.localHostLabel.Location = new System.Drawing.Point(8, 89);
            this.localHostLabel.Name = "localHostLabel";
            this.localHostLabel.Size = new System.Drawing.Size(59, 13);
            this.localHostLabel.TabIndex = 3;
            this.localHostLabel.Text = "Local host:";
            // 
            // dnsServerLabel
            // 
            this.dnsServerLabel.Location = new System.Drawing.Point(4, 30);
            this.dnsServerLabel.Name = "dnsServerLabel";
            this.dnsServerLabel.Size = new System.Drawing.Size(138, 27);
            this.dnsServerLabel.TabIndex = 0;
            this.dnsServerLabel.Text = "Dns server(s) (used for MX and TXT records):";
            // 
            // dnsServerTextBox
            // 
            this.dnsServerTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.serverOptionsBindingSource, "DnsServers", true));
            this.dnsServerTextBox.Location = new System.Drawing.Point(147, 33);
            this.dnsServerTextBox.MaxLength = 128;
            this.dnsServerTextBox.Name = "dnsServerTextBox";
            this.dnsServerTextBox.Size = new System.Drawing.Size(244, 20);
            this.dnsServerTextBox.TabIndex = 1;
            // 
            // generalTitleLabel
            // 
            this.generalTitleLabel.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.generalTitleLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.generalTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.generalTitleLabel.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.generalTitleLabel.Location = new System.Drawing.Point(3, 3);
            this.generalTitleLabel.Name = "generalTitleLabel";
            this.generalTitleLabel.Size = new System.Drawing.Size(399, 19);
            this.generalTitleLabel.TabIndex = 0;
            this.generalTitleLabel.Text = "General";
            this.generalTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // advancedTabPage
            // 
            this.advancedTabPage.Controls.Add(this.checkBox2);
            this.advancedTabPage.Controls.Add(this.checkBox1);
            this.advancedTabPage.Controls.Add(this.noEventLogCheckBox);
            this.advancedTabPage.Controls.Add(this.udpLinkUpDown);
            this.advancedTabPage.Controls.Add(this.udpLinkLabel);
            this.advancedTabPage.Controls.Add(this.showFailedPasswordsCheckBox);
            this.advancedTabPage.Controls.Add(this.connMonFreqUpDown);
            this.advancedTabPage.Controls.Add(this.connMonFreqLabel);
            this.advancedTabPage.Controls.Add(this.webTokenExpiryUpDown);
            this.advancedTabPage.Controls.Add(this.webTokenExpiresLabel);
            this.advancedTabPage.Controls.Add(this.hashPasswordsCheckBox);
            this.advancedTabPage.Controls.Add(this.pwdRequiredCharsTextBox);
            this.advancedTabPage.Controls.Add(this.pwdRequiredCharsLabel);
            this.advancedTabPage.Controls.Add(this.pwdMinLengthUpDown);
            this.advancedTabPage.Controls.Add(this.PwdMinLengthLabel);
            this.advancedTabPage.Controls.Add(this.enableUserStatisticsCheckBox);
            this.advancedTabPage.Controls.Add(this.xAuthenticatedUserCheckBox);
            this.advancedTabPage.Controls.Add(this.cleanUpDatabasesCheckBox);
            this.advancedTabPage.Controls.Add(this.cacheDnsDataCheckBox);
            this.advancedTabPage.Controls.Add(this.hidePasswordsCheckBox);
            this.advancedTabPage.Controls.Add(this.xEnvelopeCheckBox);
            this.advancedTabPage.Controls.Add(this.advancedTitleLabel);
            this.advancedTabPage.Location = new System.Drawing.Point(4, 4);
            this.advancedTabPage.Name = "advancedTabPage";
            this.advancedTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.advancedTabPage.Size = new System.Drawing.Size(405, 378);
            this.advancedTabPage.TabIndex = 1;
            this.advancedTabPage.Text = "Advanced";
            this.advancedTabPage.UseVisualStyleBackColor = true;
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "MinimalReceivedHeader", true));
            this.checkBox2.Location = new System.Drawing.Point(9, 323);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(216, 17);
            this.checkBox2.TabIndex = 23;
            this.checkBox2.Text = "Minimize information in Received header";
            this.checkBox2.UseVisualStyleBackColor = true;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "IncludeXFromIPHeader", true));
            this.checkBox1.Location = new System.Drawing.Point(9, 300);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(146, 17);
            this.checkBox1.TabIndex = 22;
            this.checkBox1.Text = "Include X-From-IP header";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // noEventLogCheckBox
            // 
            this.noEventLogCheckBox.AutoSize = true;
            this.noEventLogCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "NoEventLog", true));
            this.noEventLogCheckBox.Location = new System.Drawing.Point(9, 278);
            this.noEventLogCheckBox.Name = "noEventLogCheckBox";
            this.noEventLogCheckBox.Size = new System.Drawing.Size(301, 17);
            this.noEventLogCheckBox.TabIndex = 21;
            this.noEventLogCheckBox.Text = "Do not send authentication failures to Windows Event Log";
            this.noEventLogCheckBox.UseVisualStyleBackColor = true;
            // 
            // udpLinkUpDown
            // 
            this.udpLinkUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.serverOptionsBindingSource, "UdpLink", true));
            this.udpLinkUpDown.Location = new System.Drawing.Point(253, 249);
            this.udpLinkUpDown.Maximum = new decimal(new int[] {
            32767,
            0,
            0,
            0});
            this.udpLinkUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.udpLinkUpDown.Name = "udpLinkUpDown";
            this.udpLinkUpDown.Size = new System.Drawing.Size(62, 20);
            this.udpLinkUpDown.TabIndex = 20;
            this.udpLinkUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.udpLinkUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // udpLinkLabel
            // 
            this.udpLinkLabel.AutoSize = true;
            this.udpLinkLabel.Location = new System.Drawing.Point(8, 253);
            this.udpLinkLabel.Name = "udpLinkLabel";
            this.udpLinkLabel.Size = new System.Drawing.Size(207, 13);
            this.udpLinkLabel.TabIndex = 19;
            this.udpLinkLabel.Text = "Port for the UDP link with service module:*";
            // 
            // showFailedPasswordsCheckBox
            // 
            this.showFailedPasswordsCheckBox.AutoSize = true;
            this.showFailedPasswordsCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "ShowFailedPasswords", true));
            this.showFailedPasswordsCheckBox.Location = new System.Drawing.Point(9, 227);
            this.showFailedPasswordsCheckBox.Name = "showFailedPasswordsCheckBox";
            this.showFailedPasswordsCheckBox.Size = new System.Drawing.Size(177, 17);
            this.showFailedPasswordsCheckBox.TabIndex = 18;
            this.showFailedPasswordsCheckBox.Text = "Show \"failed\" passwords in logs";
            this.showFailedPasswordsCheckBox.UseVisualStyleBackColor = true;
            // 
            // connMonFreqUpDown
            // 
            this.connMonFreqUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.serverOptionsBindingSource, "ConnMonFreq", true));
            this.connMonFreqUpDown.Location = new System.Drawing.Point(253, 120);
            this.connMonFreqUpDown.Maximum = new decimal(new int[] {
            32767,
            0,
            0,
            0});
            this.connMonFreqUpDown.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.connMonFreqUpDown.Name = "connMonFreqUpDown";
            this.connMonFreqUpDown.Size = new System.Drawing.Size(62, 20);
            this.connMonFreqUpDown.TabIndex = 12;
            this.connMonFreqUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.connMonFreqUpDown.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // connMonFreqLabel
            // 
            this.connMonFreqLabel.AutoSize = true;
            this.connMonFreqLabel.Location = new System.Drawing.Point(6, 124);
            this.connMonFreqLabel.Name = "connMonFreqLabel";
            this.connMonFreqLabel.Size = new System.Drawing.Size(154, 13);
            this.connMonFreqLabel.TabIndex = 11;
            this.connMonFreqLabel.Text = "Conn. monitor frequency (min)*:";
            // 
            // webTokenExpiryUpDown
            // 
            this.webTokenExpiryUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.serverOptionsBindingSource, "WebTokenExpiry", true));
            this.webTokenExpiryUpDown.Location = new System.Drawing.Point(253, 97);
            this.webTokenExpiryUpDown.Maximum = new decimal(new int[] {
            32767,
            0,
            0,
            0});
            this.webTokenExpiryUpDown.Name = "webTokenExpiryUpDown";
            this.webTokenExpiryUpDown.Size = new System.Drawing.Size(62, 20);
            this.webTokenExpiryUpDown.TabIndex = 10;
            this.webTokenExpiryUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.webTokenExpiryUpDown.Visible = false;
            // 
            // webTokenExpiresLabel
            // 
            this.webTokenExpiresLabel.AutoSize = true;
            this.webTokenExpiresLabel.Location = new System.Drawing.Point(6, 101);
            this.webTokenExpiresLabel.Name = "webTokenExpiresLabel";
            this.webTokenExpiresLabel.Size = new System.Drawing.Size(193, 13);
            this.webTokenExpiresLabel.TabIndex = 9;
            this.webTokenExpiresLabel.Text = "Remoting validation token lifetime (min):";
            this.webTokenExpiresLabel.Visible = false;
            // 
            // hashPasswordsCheckBox
            // 
            this.hashPasswordsCheckBox.AutoSize = true;
            this.hashPasswordsCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "HashPasswords", true));
            this.hashPasswordsCheckBox.Location = new System.Drawing.Point(9, 201);
            this.hashPasswordsCheckBox.Name = "hashPasswordsCheckBox";
            this.hashPasswordsCheckBox.Size = new System.Drawing.Size(114, 17);
            this.hashPasswordsCheckBox.TabIndex = 17;
            this.hashPasswordsCheckBox.Text = "\"Hash\" passwords";
            this.hashPasswordsCheckBox.UseVisualStyleBackColor = true;
            // 
            // pwdRequiredCharsTextBox
            // 
            this.pwdRequiredCharsTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.serverOptionsBindingSource, "PwdRequiredChars", true));
            this.pwdRequiredCharsTextBox.Location = new System.Drawing.Point(253, 173);
            this.pwdRequiredCharsTextBox.MaxLength = 32;
            this.pwdRequiredCharsTextBox.Name = "pwdRequiredCharsTextBox";
            this.pwdRequiredCharsTextBox.Size = new System.Drawing.Size(131, 20);
            this.pwdRequiredCharsTextBox.TabIndex = 16;
            // 
            // pwdRequiredCharsLabel
            // 
            this.pwdRequiredCharsLabel.AutoSize = true;
            this.pwdRequiredCharsLabel.Location = new System.Drawing.Point(6, 177);
            this.pwdRequiredCharsLabel.Name = "pwdRequiredCharsLabel";
            this.pwdRequiredCharsLabel.Size = new System.Drawing.Size(234, 13);
            this.pwdRequiredCharsLabel.TabIndex = 15;
            this.pwdRequiredCharsLabel.Text = "Password must contain one of these characters:";
            // 
            // pwdMinLengthUpDown
            // 
            this.pwdMinLengthUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.serverOptionsBindingSource, "PwdMinLength", true));
            this.pwdMinLengthUpDown.Location = new System.Drawing.Point(253, 143);
            this.pwdMinLengthUpDown.Name = "pwdMinLengthUpDown";
            this.pwdMinLengthUpDown.Size = new System.Drawing.Size(62, 20);
            this.pwdMinLengthUpDown.TabIndex = 14;
            this.pwdMinLengthUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // PwdMinLengthLabel
            // 
            this.PwdMinLengthLabel.AutoSize = true;
            this.PwdMinLengthLabel.Location = new System.Drawing.Point(6, 147);
            this.PwdMinLengthLabel.Name = "PwdMinLengthLabel";
            this.PwdMinLengthLabel.Size = new System.Drawing.Size(175, 13);
            this.PwdMinLengthLabel.TabIndex = 13;
            this.PwdMinLengthLabel.Text = "Minimal password length (0-no limit):";
            // 
            // enableUserStatisticsCheckBox
            // 
            this.enableUserStatisticsCheckBox.AutoSize = true;
            this.enableUserStatisticsCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "EnableUserStatistics", true));
            this.enableUserStatisticsCheckBox.Location = new System.Drawing.Point(177, 54);
            this.enableUserStatisticsCheckBox.Name = "enableUserStatisticsCheckBox";
            this.enableUserStatisticsCheckBox.Size = new System.Drawing.Size(125, 17);
            this.enableUserStatisticsCheckBox.TabIndex = 6;
            this.enableUserStatisticsCheckBox.Text = "Enable user statistics";
            this.enableUserStatisticsCheckBox.UseVisualStyleBackColor = true;
            // 
            // xAuthenticatedUserCheckBox
            // 
            this.xAuthenticatedUserCheckBox.AutoSize = true;
            this.xAuthenticatedUserCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "XAuthenticatedUser", true));
            this.xAuthenticatedUserCheckBox.Location = new System.Drawing.Point(177, 31);
            this.xAuthenticatedUserCheckBox.Name = "xAuthenticatedUserCheckBox";
            this.xAuthenticatedUserCheckBox.Size = new System.Drawing.Size(201, 17);
            this.xAuthenticatedUserCheckBox.TabIndex = 4;
            this.xAuthenticatedUserCheckBox.Text = "Include X-Authenticated-User header";
            this.xAuthenticatedUserCheckBox.UseVisualStyleBackColor = true;
            // 
            // cleanUpDatabasesCheckBox
            // 
            this.cleanUpDatabasesCheckBox.AutoSize = true;
            this.cleanUpDatabasesCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "CleanUpDatabases", true));
            this.cleanUpDatabasesCheckBox.Location = new System.Drawing.Point(177, 77);
            this.cleanUpDatabasesCheckBox.Name = "cleanUpDatabasesCheckBox";
            this.cleanUpDatabasesCheckBox.Size = new System.Drawing.Size(214, 17);
            this.cleanUpDatabasesCheckBox.TabIndex = 8;
            this.cleanUpDatabasesCheckBox.Tag = "1";
            this.cleanUpDatabasesCheckBox.Text = "Clean up databases when service starts";
            this.cleanUpDatabasesCheckBox.UseVisualStyleBackColor = true;
            // 
            // cacheDnsDataCheckBox
            // 
            this.cacheDnsDataCheckBox.AutoSize = true;
            this.cacheDnsDataCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "CacheDnsData", true));
            this.cacheDnsDataCheckBox.Location = new System.Drawing.Point(9, 77);
            this.cacheDnsDataCheckBox.Name = "cacheDnsDataCheckBox";
            this.cacheDnsDataCheckBox.Size = new System.Drawing.Size(107, 17);
            this.cacheDnsDataCheckBox.TabIndex = 7;
            this.cacheDnsDataCheckBox.Tag = "1";
            this.cacheDnsDataCheckBox.Text = "Cache DNS data";
            this.cacheDnsDataCheckBox.UseVisualStyleBackColor = true;
            // 
            // hidePasswordsCheckBox
            // 
            this.hidePasswordsCheckBox.AutoSize = true;
            this.hidePasswordsCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "HidePasswords", true));
            this.hidePasswordsCheckBox.Location = new System.Drawing.Point(9, 54);
            this.hidePasswordsCheckBox.Name = "hidePasswordsCheckBox";
            this.hidePasswordsCheckBox.Size = new System.Drawing.Size(134, 17);
            this.hidePasswordsCheckBox.TabIndex = 5;
            this.hidePasswordsCheckBox.Text = "Hide passwords in logs";
            this.hidePasswordsCheckBox.UseVisualStyleBackColor = true;
            // 
            // xEnvelopeCheckBox
            // 
            this.xEnvelopeCheckBox.AutoSize = true;
            this.xEnvelopeCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.serverOptionsBindingSource, "XEnvelope", true));
            this.xEnvelopeCheckBox.Location = new System.Drawing.Point(9, 31);
            this.xEnvelopeCheckBox.Name = "xEnvelopeCheckBox";
            this.xEnvelopeCheckBox.Size = new System.Drawing.Size(160, 17);
            this.xEnvelopeCheckBox.TabIndex = 3;
            this.xEnvelopeCheckBox.Text = "Include X-Envelope headers";
            this.xEnvelopeCheckBox.UseVisualStyleBackColor = true;
            // 
            // advancedTitleLabel
            // 
            this.advancedTitleLabel.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.advancedTitleLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.advancedTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.advancedTitleLabel.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.advancedTitleLabel.Location = new System.Drawing.Point(3, 3);
            this.advancedTitleLabel.Name = "advancedTitleLabel";
            this.advancedTitleLabel.Size = new System.Drawing.Size(399, 19);
            this.advancedTitleLabel.TabIndex = 0;
            this.advancedTitleLabel.Text = "Advanced";
            this.advancedTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // smartServerTabPage
            // 
            this.smartServerTabPage.Controls.Add(this.smartServerDomainsTextBox);
            this.smartServerTabPage.Controls.Add(this.hoverSmartServerCheckBox);
            this.smartServerTabPage.Controls.Add(this.alwaysSmartServerCheckBox);
            this.smartServerTabPage.Controls.Add(this.passwordTextBox);
            this.smartServerTabPage.Controls.Add(this.passwordLabel);
            this.smartServerTabPage.Controls.Add(this.userName);
            this.smartServerTabPage.Controls.Add(this.userNameLabel);
            this.smartServerTabPage.Controls.Add(this.portUpDown);
            this.smartServerTabPage.Controls.Add(this.portLabel);
            this.smartServerTabPage.Controls.Add(this.hostTextBox);
            this.smartServerTabPage.Controls.Add(this.hostLabel);
            this.smartServerTabPage.Controls.Add(this.smartServerTitleLabel);
            this.smartServerTabPage.Location = new System.Drawing.Point(4, 4);
            this.smartServerTabPage.Name = "smartServerTabPage";
            this.smartServerTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.smartServerTabPage.Size = new System.Drawing.Size(405, 378);
            this.smartServerTabPage.TabIndex = 9;
            this.smartServerTabPage.Text = "Smart Server";
            this.smartServerTabPage.UseVisualStyleBackColor = true;
            // 
            // smartServerDomainsTextBox
            // 
            this.smartServerDomainsTextBox.AcceptsReturn = true;
            this.smartServerDomainsTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.smartServerBindingSource, "SmartServerDomains", true));
            this.smartServerDomainsTextBox.Location = new System.Drawing.Point(11, 176);
            this.smartServerDomainsTextBox.Multiline = true;
            this.smartServerDomainsTextBox.Name = "smartServerDomainsTextBox";
            this.smartServerDomainsTextBox.Size = new System.Drawing.Size(264, 135);
            this.smartServerDomainsTextBox.TabIndex = 21;
            // 
            // smartServerBindingSource
            // 
            this.smartServerBindingSource.DataSource = typeof(Galranex.MailServer.Interfaces.ISmartServer);
            // 
            // hoverSmartServerCheckBox
            // 
            this.hoverSmartServerCheckBox.AutoSize = true;
            this.hoverSmartServerCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.smartServerBindingSource, "HoverSmartServer", true));
            this.hoverSmartServerCheckBox.Location = new System.Drawing.Point(12, 153);
            this.hoverSmartServerCheckBox.Name = "hoverSmartServerCheckBox";
            this.hoverSmartServerCheckBox.Size = new System.Drawing.Size(332, 17);
            this.hoverSmartServerCheckBox.TabIndex = 20;
            this.hoverSmartServerCheckBox.Text = "Use smart server only for following domains (one domain per line):";
            this.hoverSmartServerCheckBox.UseVisualStyleBackColor = true;
            // 
            // alwaysSmartServerCheckBox
            // 
            this.alwaysSmartServerCheckBox.AutoSize = true;
            this.alwaysSmartServerCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.smartServerBindingSource, "AlwaysSmartServer", true));
            this.alwaysSmartServerCheckBox.Location = new System.Drawing.Point(12, 129);
            this.alwaysSmartServerCheckBox.Name = "alwaysSmartServerCheckBox";
            this.alwaysSmartServerCheckBox.Size = new System.Drawing.Size(139, 17);
            this.alwaysSmartServerCheckBox.TabIndex = 19;
            this.alwaysSmartServerCheckBox.Text = "Always use smart server";
            this.alwaysSmartServerCheckBox.UseVisualStyleBackColor = true;
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.smartServerBindingSource, "Password", true));
            this.passwordTextBox.Location = new System.Drawing.Point(85, 103);
            this.passwordTextBox.MaxLength = 200;
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.PasswordChar = '*';
            this.passwordTextBox.Size = new System.Drawing.Size(190, 20);
            this.passwordTextBox.TabIndex = 18;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(8, 106);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(56, 13);
            this.passwordLabel.TabIndex = 17;
            this.passwordLabel.Text = "Password:";
            // 
            // userName
            // 
            this.userName.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.smartServerBindingSource, "UserName", true));
            this.userName.Location = new System.Drawing.Point(85, 77);
            this.userName.MaxLength = 255;
            this.userName.Name = "userName";
            this.userName.Size = new System.Drawing.Size(190, 20);
            this.userName.TabIndex = 16;
            // 
            // userNameLabel
            // 
            this.userNameLabel.AutoSize = true;
            this.userNameLabel.Location = new System.Drawing.Point(8, 80);
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new System.Drawing.Size(61, 13);
            this.userNameLabel.TabIndex = 15;
            this.userNameLabel.Text = "User name:";
            // 
            // portUpDown
            // 
            this.portUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.smartServerBindingSource, "Port", true));
            this.portUpDown.Location = new System.Drawing.Point(85, 51);
            this.portUpDown.Maximum = new decimal(new int[] {
            32767,
            0,
            0,
            0});
            this.portUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.portUpDown.Name = "portUpDown";
            this.portUpDown.Size = new System.Drawing.Size(72, 20);
            this.portUpDown.TabIndex = 14;
            this.portUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.portUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // portLabel
            // 
            this.portLabel.AutoSize = true;
            this.portLabel.Location = new System.Drawing.Point(8, 53);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(26, 13);
            this.portLabel.TabIndex = 13;
            this.portLabel.Text = "Port";
            // 
            // hostTextBox
            // 
            this.hostTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.smartServerBindingSource, "Host", true));
            this.hostTextBox.Location = new System.Drawing.Point(85, 25);
            this.hostTextBox.MaxLength = 128;
            this.hostTextBox.Name = "hostTextBox";
            this.hostTextBox.Size = new System.Drawing.Size(190, 20);
            this.hostTextBox.TabIndex = 12;
            // 
            // hostLabel
            // 
            this.hostLabel.AutoSize = true;
            this.hostLabel.Location = new System.Drawing.Point(8, 28);
            this.hostLabel.Name = "hostLabel";
            this.hostLabel.Size = new System.Drawing.Size(69, 13);
            this.hostLabel.TabIndex = 11;
            this.hostLabel.Text = "Smart server:";
            // 
            // smartServerTitleLabel
            // 
            this.smartServerTitleLabel.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.smartServerTitleLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.smartServerTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.smartServerTitleLabel.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.smartServerTitleLabel.Location = new System.Drawing.Point(3, 3);
            this.smartServerTitleLabel.Name = "smartServerTitleLabel";
            this.smartServerTitleLabel.Size = new System.Drawing.Size(399, 19);
            this.smartServerTitleLabel.TabIndex = 0;
            this.smartServerTitleLabel.Text = "Smart Server";
            this.smartServerTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(360, 424);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(441, 424);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // requiresRestartLabel
            // 
            this.requiresRestartLabel.AutoSize = true;
            this.requiresRestartLabel.Location = new System.Drawing.Point(5, 434);
            this.requiresRestartLabel.Name = "requiresRestartLabel";
            this.requiresRestartLabel.Size = new System.Drawing.Size(89, 13);
            this.requiresRestartLabel.TabIndex = 5;
            this.requiresRestartLabel.Text = "* - requires restart";
            // 
            // helpButton
            // 
            this.helpButton.Location = new System.Drawing.Point(522, 424);
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(75, 23);
            this.helpButton.TabIndex = 4;
            this.helpButton.Text = "Help";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // ServerOptionsForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(616, 459);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.requiresRestartLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.theTabControl);
            this.Controls.Add(this.leftTreeView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServerOptionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Server Options";
            this.Load += new System.EventHandler(this.ServerOptionsForm_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ServerOptionsForm_Paint);
            this.theTabControl.ResumeLayout(false);
            this.generalTabPage.ResumeLayout(false);
            this.generalTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.serverOptionsBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imapIdleTimeoutNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxOutboxUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.linesUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.smtpPopTimeoutNumbericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dnsTimeoutUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.smtpTimeoutUpDown)).EndInit();
            this.advancedTabPage.ResumeLayout(false);
            this.advancedTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udpLinkUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.connMonFreqUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.webTokenExpiryUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pwdMinLengthUpDown)).EndInit();
            this.smartServerTabPage.ResumeLayout(false);
            this.smartServerTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.smartServerBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.portUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TreeView leftTreeView;
        private System.Windows.Forms.TabControl theTabControl;
        private System.Windows.Forms.TabPage generalTabPage;
        private System.Windows.Forms.TabPage advancedTabPage;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label generalTitleLabel;
        private Galranex.MailServer.Settings.SqlServerOptions serverOptions = null;
        private readonly Galranex.MailServer.Interfaces.IServerSettings serverSettings = new Galranex.MailServer.Settings.XmlServerSettings(true);
        private System.Windows.Forms.BindingSource serverOptionsBindingSource;
        private System.Windows.Forms.TextBox localHostTextBox;
        private System.Windows.Forms.Label localHostLabel;
        private System.Windows.Forms.Label dnsServerLabel;
        private System.Windows.Forms.TextBox dnsServerTextBox;
        private System.Windows.Forms.TextBox logDateTimeFormatTextBox;
        private System.Windows.Forms.Label logDateTimeFormatLabel;
        private System.Windows.Forms.CheckBox logToFileCheckBox;
        private System.Windows.Forms.NumericUpDown smtpPopTimeoutNumbericUpDown;
        private System.Windows.Forms.Label smtpPopWaitTimeoutLabel;
        private System.Windows.Forms.NumericUpDown dnsTimeoutUpDown;
        private System.Windows.Forms.NumericUpDown smtpTimeoutUpDown;
        private System.Windows.Forms.Label dnsTimeoutLabel;
        private System.Windows.Forms.Label smtpLoginTimeoutLabel;
        private System.Windows.Forms.CheckBox logOnScreenCheckBox;
        private System.Windows.Forms.Label advancedTitleLabel;
        private System.Windows.Forms.CheckBox enableUserStatisticsCheckBox;
        private System.Windows.Forms.CheckBox xAuthenticatedUserCheckBox;
        private System.Windows.Forms.CheckBox cleanUpDatabasesCheckBox;
        private System.Windows.Forms.CheckBox cacheDnsDataCheckBox;
        private System.Windows.Forms.CheckBox hidePasswordsCheckBox;
        private System.Windows.Forms.CheckBox xEnvelopeCheckBox;
        private System.Windows.Forms.Label requiresRestartLabel;
        private System.Windows.Forms.TabPage smartServerTabPage;
        private System.Windows.Forms.Label smartServerTitleLabel;
        private Galranex.MailServer.Data.SmartServer smartServer = null;
        private System.Windows.Forms.BindingSource smartServerBindingSource;
        private System.Windows.Forms.TextBox smartServerDomainsTextBox;
        private System.Windows.Forms.CheckBox hoverSmartServerCheckBox;
        private System.Windows.Forms.CheckBox alwaysSmartServerCheckBox;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox userName;
        private System.Windows.Forms.Label userNameLabel;
        private System.Windows.Forms.NumericUpDown portUpDown;
        private System.Windows.Forms.Label portLabel;
        private System.Windows.Forms.TextBox hostTextBox;
        private System.Windows.Forms.Label hostLabel;
        private System.Windows.Forms.Button helpButton;
        private string helpTopic = "";
        private System.Windows.Forms.Label pwdRequiredCharsLabel;
        private System.Windows.Forms.NumericUpDown pwdMinLengthUpDown;
        private System.Windows.Forms.Label PwdMinLengthLabel;
        private System.Windows.Forms.TextBox pwdRequiredCharsTextBox;
        private System.Windows.Forms.CheckBox hashPasswordsCheckBox;
        private System.Windows.Forms.NumericUpDown webTokenExpiryUpDown;
        private System.Windows.Forms.Label webTokenExpiresLabel;
        private System.Windows.Forms.NumericUpDown linesUpDown;
        private System.Windows.Forms.CheckBox hourlyLogsTextBox;
        private System.Windows.Forms.NumericUpDown connMonFreqUpDown;
        private System.Windows.Forms.Label connMonFreqLabel;
        private System.Windows.Forms.NumericUpDown maxOutboxUpDown;
        private System.Windows.Forms.Label maxOutboxLabel;
        private System.Windows.Forms.NumericUpDown imapIdleTimeoutNumericUpDown;
        private System.Windows.Forms.Label imapIdleTimeoutLabel;
        private System.Windows.Forms.CheckBox dnsServiceCheckBox;
        private System.Windows.Forms.CheckBox showFailedPasswordsCheckBox;
        private System.Windows.Forms.NumericUpDown udpLinkUpDown;
        private System.Windows.Forms.Label udpLinkLabel;
        private System.Windows.Forms.CheckBox separateLogsCheckBox;
        private System.Windows.Forms.CheckBox noEventLogCheckBox;
        private System.Windows.Forms.CheckBox checkBox2;
        private System.Windows.Forms.CheckBox checkBox1;
    }
}
