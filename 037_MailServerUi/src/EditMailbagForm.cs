/*
 * A modal dialog for editing one mailbag record. Its controls are bound through
 * mailbagBindingSource to the record passed to SetMailbagRecord, so edits are written into that
 * object. Call SetMailbagRecord before showing the form. OK first commits pending edits, then
 * checks the domain name, relay server and aliases against domain groups and existing mailbags. It
 * sets DialogResult.OK only if every check passes; Cancel and Help need no checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.Interfaces;
using System.Threading.Tasks;

namespace MailServerUi
{
	public class EditMailbagForm : Form
	{
		/// <summary>
		/// Assigned in the constructor and passed to every domain, group and alias lookup in
		/// okButton_Click.
		/// </summary>
		private readonly string connString = "";
		private Button okButton;
		private Button cancelButton;
		private readonly IServerOptions serverOptions;
		private BindingSource mailbagBindingSource;
		/// <summary>
		/// The domain name of the loaded record, or "" for a new one; okButton_Click uses it to
		/// choose which duplicate check applies.
		/// </summary>
		private string oldDomainName = "";

		/// <summary>
		/// A null record throws here, because the property is read before the binding is set.
		/// </summary>
		public void SetMailbagRecord(MailbagRecord mailbagRecord)
		{
			oldDomainName = mailbagRecord.DomainName;

			// A record that already has a domain name keeps it fixed, so okButton_Click sees the
			// original name unchanged.
			if (oldDomainName != "")
				domainNameTextBox.Enabled = false;

			// Replaces the design-time type placeholder with the instance, so every bound control
			// now reads from and writes to this record.
			mailbagBindingSource.DataSource = mailbagRecord;
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private Button helpButton;
		private TabControl tabControl1;
		private TabPage generalTabPage;
		private CheckBox suspendedCheckBox;
		private NumericUpDown relayServerPortUpDown;
		private Label relayServerPortLabel;
		private TextBox relayServerTextBox;
		private Label relayServerLabel;
		private TextBox aliasesTextBox;
		private Label aliasesLabel;
		public TextBox domainNameTextBox;
		public Label domainNameLabel;
		private TabPage antiSpamTabPage;
		private NumericUpDown deliveryIntervalIncrementUpDown;
		private Label deliveryIntervalIncrementLabel;
		private NumericUpDown intervalBetweenAttemptsUpDown;
		private Label intervalBetweenAttemptsLabel;
		private NumericUpDown numberOfAttemptsUpDown;
		private Label numberOfAttemptsLabel;
		private TextBox mainServerTextBox;
		private Label mainServerLabel;
		private TextBox validRecipientsTextBox;
		private Label validRecipientsLabel;
		private ComboBox geoIpComboBox;
		private Label geoIpLabel;
		private Label addressVerificationLabel;
		private ComboBox addressVerificationComboBox;
		private ComboBox dnsblComboBox;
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
		private Label globalAttachmentFiltersLabel;
		private ComboBox globalTextFiltersComboBox;
		private Label globalTextFiltersLabel;
		private TabPage DKIMTabPage;
		private Label label20;

		public EditMailbagForm(string connString, IServerOptions serverOptions)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.connString = connString;
			this.serverOptions = serverOptions;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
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
			components = new System.ComponentModel.Container();
			okButton = new Button();
			cancelButton = new Button();
			helpButton = new Button();
			tabControl1 = new TabControl();
			generalTabPage = new TabPage();
			mainServerTextBox = new TextBox();
			mailbagBindingSource = new BindingSource(components);
			mainServerLabel = new Label();
			validRecipientsTextBox = new TextBox();
			validRecipientsLabel = new Label();
			deliveryIntervalIncrementUpDown = new NumericUpDown();
			deliveryIntervalIncrementLabel = new Label();
			intervalBetweenAttemptsUpDown = new NumericUpDown();
			intervalBetweenAttemptsLabel = new Label();
			numberOfAttemptsUpDown = new NumericUpDown();
			numberOfAttemptsLabel = new Label();
			suspendedCheckBox = new CheckBox();
			relayServerPortUpDown = new NumericUpDown();
			relayServerPortLabel = new Label();
			relayServerTextBox = new TextBox();
			relayServerLabel = new Label();
			aliasesTextBox = new TextBox();
			aliasesLabel = new Label();
			domainNameTextBox = new TextBox();
			domainNameLabel = new Label();
			DKIMTabPage = new TabPage();
			antiSpamTabPage = new TabPage();
			globalTextFiltersLabel = new Label();
			globalTextFiltersComboBox = new ComboBox();
			globalAttachmentFiltersComboBox = new ComboBox();
			globalAttachmentFiltersLabel = new Label();
			clamAntivirusLabel = new Label();
			clamAntivirusComboBox = new ComboBox();
			spfLabel = new Label();
			spfComboBox = new ComboBox();
			greylistingLabel = new Label();
			greylistingComboBox = new ComboBox();
			reversePtrLabel = new Label();
			reversePtrComboBox = new ComboBox();
			dnsblLabel = new Label();
			dnsblComboBox = new ComboBox();
			addressVerificationLabel = new Label();
			addressVerificationComboBox = new ComboBox();
			geoIpLabel = new Label();
			geoIpComboBox = new ComboBox();
			label20 = new Label();
			tabControl1.SuspendLayout();
			generalTabPage.SuspendLayout();
			((ISupportInitialize)mailbagBindingSource).BeginInit();
			((ISupportInitialize)deliveryIntervalIncrementUpDown).BeginInit();
			((ISupportInitialize)intervalBetweenAttemptsUpDown).BeginInit();
			((ISupportInitialize)numberOfAttemptsUpDown).BeginInit();
			((ISupportInitialize)relayServerPortUpDown).BeginInit();
			DKIMTabPage.SuspendLayout();
			antiSpamTabPage.SuspendLayout();
			SuspendLayout();
			//
			// okButton
			//
			okButton.Location = new System.Drawing.Point(250, 445);
			okButton.Name = "okButton";
			okButton.Size = new System.Drawing.Size(75, 23);
			okButton.TabIndex = 19;
			okButton.Text = "OK";
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += new EventHandler(okButton_Click);
			//
			// cancelButton
			//
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new System.Drawing.Point(331, 445);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new System.Drawing.Size(75, 23);
			cancelButton.TabIndex = 20;
			cancelButton.Text = "Cancel";
			cancelButton.UseVisualStyleBackColor = true;
			//
			// helpButton
			//
			helpButton.Location = new System.Drawing.Point(412, 445);
			helpButton.Name = "helpButton";
			helpButton.Size = new System.Drawing.Size(75, 23);
			helpButton.TabIndex = 21;
			helpButton.Text = "Help";
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += new EventHandler(this.helpButton_Click);
			//
			// tabControl1
			//
			tabControl1.Controls.Add(generalTabPage);
			tabControl1.Controls.Add(DKIMTabPage);
			tabControl1.Controls.Add(antiSpamTabPage);
			tabControl1.Location = new System.Drawing.Point(12, 12);
			tabControl1.Name = "tabControl1";
			tabControl1.SelectedIndex = 0;
			tabControl1.Size = new System.Drawing.Size(478, 427);
			tabControl1.TabIndex = 22;
			//
			// generalTabPage
			//
			generalTabPage.Controls.Add(mainServerTextBox);
			generalTabPage.Controls.Add(mainServerLabel);
			generalTabPage.Controls.Add(validRecipientsTextBox);
			generalTabPage.Controls.Add(validRecipientsLabel);
			generalTabPage.Controls.Add(deliveryIntervalIncrementUpDown);
			generalTabPage.Controls.Add(deliveryIntervalIncrementLabel);
			generalTabPage.Controls.Add(intervalBetweenAttemptsUpDown);
			generalTabPage.Controls.Add(intervalBetweenAttemptsLabel);
			generalTabPage.Controls.Add(numberOfAttemptsUpDown);
			generalTabPage.Controls.Add(numberOfAttemptsLabel);
			generalTabPage.Controls.Add(suspendedCheckBox);
			generalTabPage.Controls.Add(relayServerPortUpDown);
			generalTabPage.Controls.Add(relayServerPortLabel);
			generalTabPage.Controls.Add(relayServerTextBox);
			generalTabPage.Controls.Add(relayServerLabel);
			generalTabPage.Controls.Add(aliasesTextBox);
			generalTabPage.Controls.Add(aliasesLabel);
			generalTabPage.Controls.Add(domainNameTextBox);
			generalTabPage.Controls.Add(domainNameLabel);
			generalTabPage.Location = new System.Drawing.Point(4, 22);
			generalTabPage.Name = "generalTabPage";
			generalTabPage.Padding = new Padding(3);
			generalTabPage.Size = new System.Drawing.Size(470, 401);
			generalTabPage.TabIndex = 0;
			generalTabPage.Text = "General";
			generalTabPage.UseVisualStyleBackColor = true;
			//
			// mainServerTextBox
			//
			mainServerTextBox.DataBindings.Add(new Binding("Text", mailbagBindingSource, "MainServer", true));
			mainServerTextBox.Location = new System.Drawing.Point(165, 326);
			mainServerTextBox.MaxLength = 128;
			mainServerTextBox.Name = "mainServerTextBox";
			mainServerTextBox.Size = new System.Drawing.Size(261, 20);
			mainServerTextBox.TabIndex = 24;
			//
			// mailbagBindingSource
			//
			mailbagBindingSource.DataSource = typeof(IMailbagRecord);
			//
			// mainServerLabel
			//
			mainServerLabel.Location = new System.Drawing.Point(3, 329);
			mainServerLabel.Name = "mainServerLabel";
			mainServerLabel.Size = new System.Drawing.Size(136, 56);
			mainServerLabel.TabIndex = 23;
			mainServerLabel.Text = "Accept Mail Only if Following Server is Down: (separate the port by :, if blank - feature disabled)";
			//
			// validRecipientsTextBox
			//
			validRecipientsTextBox.AcceptsReturn = true;
			validRecipientsTextBox.DataBindings.Add(new Binding("Text", mailbagBindingSource, "ValidRecipients", true));
			validRecipientsTextBox.Location = new System.Drawing.Point(165, 232);
			validRecipientsTextBox.Multiline = true;
			validRecipientsTextBox.Name = "validRecipientsTextBox";
			validRecipientsTextBox.Size = new System.Drawing.Size(261, 88);
			validRecipientsTextBox.TabIndex = 22;
			validRecipientsTextBox.WordWrap = false;
			//
			// validRecipientsLabel
			//
			validRecipientsLabel.AutoSize = true;
			validRecipientsLabel.Location = new System.Drawing.Point(3, 235);
			validRecipientsLabel.Name = "validRecipientsLabel";
			validRecipientsLabel.Size = new System.Drawing.Size(86, 13);
			validRecipientsLabel.TabIndex = 21;
			validRecipientsLabel.Text = "Valid Recipients:";
			//
			// deliveryIntervalIncrementUpDown
			//
			deliveryIntervalIncrementUpDown.DataBindings.Add(new Binding("Value", mailbagBindingSource, "deliveryIntervalIncrement", true));
			deliveryIntervalIncrementUpDown.Location = new System.Drawing.Point(349, 206);
			deliveryIntervalIncrementUpDown.Maximum = new decimal(new int[] { 32767, 0, 0, 0 });
			deliveryIntervalIncrementUpDown.Name = "deliveryIntervalIncrementUpDown";
			deliveryIntervalIncrementUpDown.Size = new System.Drawing.Size(77, 20);
			deliveryIntervalIncrementUpDown.TabIndex = 20;
			deliveryIntervalIncrementUpDown.TextAlign = HorizontalAlignment.Right;
			//
			// deliveryIntervalIncrementLabel
			//
			deliveryIntervalIncrementLabel.AutoSize = true;
			deliveryIntervalIncrementLabel.Location = new System.Drawing.Point(248, 208);
			deliveryIntervalIncrementLabel.Name = "deliveryIntervalIncrementLabel";
			deliveryIntervalIncrementLabel.Size = new System.Drawing.Size(95, 13);
			deliveryIntervalIncrementLabel.TabIndex = 19;
			deliveryIntervalIncrementLabel.Text = "Interval Increment:";
			//
			// intervalBetweenAttemptsUpDown
			//
			intervalBetweenAttemptsUpDown.DataBindings.Add(new Binding("Value", mailbagBindingSource, "IntervalBetweenAttempts", true));
			intervalBetweenAttemptsUpDown.Location = new System.Drawing.Point(165, 206);
			intervalBetweenAttemptsUpDown.Maximum = new decimal(new int[] { 32767, 0, 0, 0 });
			intervalBetweenAttemptsUpDown.Name = "intervalBetweenAttemptsUpDown";
			intervalBetweenAttemptsUpDown.Size = new System.Drawing.Size(77, 20);
			intervalBetweenAttemptsUpDown.TabIndex = 18;
			intervalBetweenAttemptsUpDown.TextAlign = HorizontalAlignment.Right;
			//
			// intervalBetweenAttemptsLabel
			//
			intervalBetweenAttemptsLabel.AutoSize = true;
			intervalBetweenAttemptsLabel.Location = new System.Drawing.Point(3, 208);
			intervalBetweenAttemptsLabel.Name = "intervalBetweenAttemptsLabel";
			intervalBetweenAttemptsLabel.Size = new System.Drawing.Size(134, 13);
			intervalBetweenAttemptsLabel.TabIndex = 17;
			intervalBetweenAttemptsLabel.Text = "Interval Between Attempts:";
			//
			// numberOfAttemptsUpDown
			//
			numberOfAttemptsUpDown.DataBindings.Add(new Binding("Value", mailbagBindingSource, "NumberOfAttempts", true));
			numberOfAttemptsUpDown.Location = new System.Drawing.Point(165, 180);
			numberOfAttemptsUpDown.Maximum = new decimal(new int[] { 32767, 0, 0, 0 });
			numberOfAttemptsUpDown.Name = "numberOfAttemptsUpDown";
			numberOfAttemptsUpDown.Size = new System.Drawing.Size(77, 20);
			numberOfAttemptsUpDown.TabIndex = 16;
			numberOfAttemptsUpDown.TextAlign = HorizontalAlignment.Right;
			//
			// numberOfAttemptsLabel
			//
			numberOfAttemptsLabel.AutoSize = true;
			numberOfAttemptsLabel.Location = new System.Drawing.Point(3, 182);
			numberOfAttemptsLabel.Name = "numberOfAttemptsLabel";
			numberOfAttemptsLabel.Size = new System.Drawing.Size(103, 13);
			numberOfAttemptsLabel.TabIndex = 15;
			numberOfAttemptsLabel.Text = "Number of Attempts:";
			//
			// suspendedCheckBox
			//
			suspendedCheckBox.AutoSize = true;
			suspendedCheckBox.DataBindings.Add(new Binding("Checked", mailbagBindingSource, "Suspended", true));
			suspendedCheckBox.Location = new System.Drawing.Point(165, 157);
			suspendedCheckBox.Name = "suspendedCheckBox";
			suspendedCheckBox.Size = new System.Drawing.Size(80, 17);
			suspendedCheckBox.TabIndex = 13;
			suspendedCheckBox.Text = "Suspended";
			suspendedCheckBox.UseVisualStyleBackColor = true;
			//
			// relayServerPortUpDown
			//
			relayServerPortUpDown.DataBindings.Add(new Binding("Value", mailbagBindingSource, "RelayPort", true));
			relayServerPortUpDown.Location = new System.Drawing.Point(349, 132);
			relayServerPortUpDown.Maximum = new decimal(new int[] { 32767, 0, 0, 0 });
			relayServerPortUpDown.Name = "relayServerPortUpDown";
			relayServerPortUpDown.Size = new System.Drawing.Size(77, 20);
			relayServerPortUpDown.TabIndex = 12;
			relayServerPortUpDown.TextAlign = HorizontalAlignment.Right;
			//
			// relayServerPortLabel
			//
			relayServerPortLabel.AutoSize = true;
			relayServerPortLabel.Location = new System.Drawing.Point(311, 134);
			relayServerPortLabel.Name = "relayServerPortLabel";
			relayServerPortLabel.Size = new System.Drawing.Size(29, 13);
			relayServerPortLabel.TabIndex = 11;
			relayServerPortLabel.Text = "Port:";
			//
			// relayServerTextBox
			//
			relayServerTextBox.DataBindings.Add(new Binding("Text", mailbagBindingSource, "RelayServer", true));
			relayServerTextBox.Location = new System.Drawing.Point(165, 131);
			relayServerTextBox.MaxLength = 256;
			relayServerTextBox.Name = "relayServerTextBox";
			relayServerTextBox.Size = new System.Drawing.Size(123, 20);
			relayServerTextBox.TabIndex = 10;
			//
			// relayServerLabel
			//
			relayServerLabel.AutoSize = true;
			relayServerLabel.Location = new System.Drawing.Point(3, 134);
			relayServerLabel.Name = "relayServerLabel";
			relayServerLabel.Size = new System.Drawing.Size(71, 13);
			relayServerLabel.TabIndex = 9;
			relayServerLabel.Text = "Relay Server:";
			//
			// aliasesTextBox
			//
			aliasesTextBox.AcceptsReturn = true;
			aliasesTextBox.DataBindings.Add(new Binding("Text", mailbagBindingSource, "Aliases", true));
			aliasesTextBox.Location = new System.Drawing.Point(165, 38);
			aliasesTextBox.Multiline = true;
			aliasesTextBox.Name = "aliasesTextBox";
			aliasesTextBox.Size = new System.Drawing.Size(261, 87);
			aliasesTextBox.TabIndex = 7;
			//
			// aliasesLabel
			//
			aliasesLabel.AutoSize = true;
			aliasesLabel.Location = new System.Drawing.Point(3, 38);
			aliasesLabel.Name = "aliasesLabel";
			aliasesLabel.Size = new System.Drawing.Size(107, 13);
			aliasesLabel.TabIndex = 6;
			aliasesLabel.Text = "Aliases (one per line):";
			//
			// domainNameTextBox
			//
			domainNameTextBox.DataBindings.Add(new Binding("Text", mailbagBindingSource, "DomainName", true));
			domainNameTextBox.Location = new System.Drawing.Point(165, 12);
			domainNameTextBox.MaxLength = 256;
			domainNameTextBox.Name = "domainNameTextBox";
			domainNameTextBox.Size = new System.Drawing.Size(261, 20);
			domainNameTextBox.TabIndex = 5;
			//
			// domainNameLabel
			//
			domainNameLabel.AutoSize = true;
			domainNameLabel.Location = new System.Drawing.Point(3, 15);
			domainNameLabel.Name = "domainNameLabel";
			domainNameLabel.Size = new System.Drawing.Size(77, 13);
			domainNameLabel.TabIndex = 4;
			domainNameLabel.Text = "Domain Name:";
			//
			// DKIMTabPage
			//
			DKIMTabPage.Controls.Add(label20);
			DKIMTabPage.Location = new System.Drawing.Point(4, 22);
			DKIMTabPage.Name = "DKIMTabPage";
			DKIMTabPage.Padding = new Padding(3);
			DKIMTabPage.Size = new System.Drawing.Size(470, 401);
			DKIMTabPage.TabIndex = 2;
			DKIMTabPage.Text = "DKIM";
			DKIMTabPage.UseVisualStyleBackColor = true;
			//
			// antiSpamTabPage
			//
			antiSpamTabPage.Controls.Add(globalTextFiltersLabel);
			antiSpamTabPage.Controls.Add(globalTextFiltersComboBox);
			antiSpamTabPage.Controls.Add(globalAttachmentFiltersComboBox);
			antiSpamTabPage.Controls.Add(globalAttachmentFiltersLabel);
			antiSpamTabPage.Controls.Add(clamAntivirusLabel);
			antiSpamTabPage.Controls.Add(clamAntivirusComboBox);
			antiSpamTabPage.Controls.Add(spfLabel);
			antiSpamTabPage.Controls.Add(spfComboBox);
			antiSpamTabPage.Controls.Add(greylistingLabel);
			antiSpamTabPage.Controls.Add(greylistingComboBox);
			antiSpamTabPage.Controls.Add(reversePtrLabel);
			antiSpamTabPage.Controls.Add(reversePtrComboBox);
			antiSpamTabPage.Controls.Add(dnsblLabel);
			antiSpamTabPage.Controls.Add(dnsblComboBox);
			antiSpamTabPage.Controls.Add(addressVerificationLabel);
			antiSpamTabPage.Controls.Add(addressVerificationComboBox);
			antiSpamTabPage.Controls.Add(geoIpLabel);
			antiSpamTabPage.Controls.Add(geoIpComboBox);
			antiSpamTabPage.Location = new System.Drawing.Point(4, 22);
			antiSpamTabPage.Name = "antiSpamTabPage";
			antiSpamTabPage.Padding = new Padding(3);
			antiSpamTabPage.Size = new System.Drawing.Size(470, 401);
			antiSpamTabPage.TabIndex = 1;
			antiSpamTabPage.Text = "Anti-Spam";
			antiSpamTabPage.UseVisualStyleBackColor = true;
			//
			// globalTextFiltersLabel
			//
			globalTextFiltersLabel.AutoSize = true;
			globalTextFiltersLabel.Location = new System.Drawing.Point(16, 13);
			globalTextFiltersLabel.Name = "globalTextFiltersLabel";
			globalTextFiltersLabel.Size = new System.Drawing.Size(87, 13);
			globalTextFiltersLabel.TabIndex = 14;
			globalTextFiltersLabel.Text = "Global text filters:";
			//
			// globalTextFiltersComboBox
			//
			globalTextFiltersComboBox.DataBindings.Add(new Binding("SelectedIndex", mailbagBindingSource, "GlobalTextFilters", true));
			globalTextFiltersComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			globalTextFiltersComboBox.FormattingEnabled = true;
			globalTextFiltersComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
			globalTextFiltersComboBox.Location = new System.Drawing.Point(165, 10);
			globalTextFiltersComboBox.Name = "globalTextFiltersComboBox";
			globalTextFiltersComboBox.Size = new System.Drawing.Size(121, 21);
			globalTextFiltersComboBox.TabIndex = 15;
			//
			// globalAttachmentFiltersComboBox
			//
			globalAttachmentFiltersComboBox.DataBindings.Add(new Binding("SelectedIndex", mailbagBindingSource, "GlobalAttachmentFilters", true));
			globalAttachmentFiltersComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			globalAttachmentFiltersComboBox.FormattingEnabled = true;
			globalAttachmentFiltersComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
			globalAttachmentFiltersComboBox.Location = new System.Drawing.Point(165, 37);
			globalAttachmentFiltersComboBox.Name = "globalAttachmentFiltersComboBox";
			globalAttachmentFiltersComboBox.Size = new System.Drawing.Size(121, 21);
			globalAttachmentFiltersComboBox.TabIndex = 17;
			//
			// globalAttachmentFiltersLabel
			//
			globalAttachmentFiltersLabel.AutoSize = true;
			globalAttachmentFiltersLabel.Location = new System.Drawing.Point(16, 40);
			globalAttachmentFiltersLabel.Name = "globalAttachmentFiltersLabel";
			globalAttachmentFiltersLabel.Size = new System.Drawing.Size(123, 13);
			globalAttachmentFiltersLabel.TabIndex = 16;
			globalAttachmentFiltersLabel.Text = "Global attachment filters:";
			//
			// clamAntivirusLabel
			//
			clamAntivirusLabel.AutoSize = true;
			clamAntivirusLabel.Location = new System.Drawing.Point(16, 67);
			clamAntivirusLabel.Name = "clamAntivirusLabel";
			clamAntivirusLabel.Size = new System.Drawing.Size(83, 13);
			clamAntivirusLabel.TabIndex = 18;
			clamAntivirusLabel.Text = "CLAM AntiVirus:";
			//
			// clamAntivirusComboBox
			//
			clamAntivirusComboBox.DataBindings.Add(new Binding("SelectedIndex", mailbagBindingSource, "ClamAntivirus", true));
			clamAntivirusComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			clamAntivirusComboBox.FormattingEnabled = true;
			clamAntivirusComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
			clamAntivirusComboBox.Location = new System.Drawing.Point(165, 64);
			clamAntivirusComboBox.Name = "clamAntivirusComboBox";
			clamAntivirusComboBox.Size = new System.Drawing.Size(121, 21);
			clamAntivirusComboBox.TabIndex = 19;
			//
			// spfLabel
			//
			spfLabel.AutoSize = true;
			spfLabel.Location = new System.Drawing.Point(16, 94);
			spfLabel.Name = "spfLabel";
			spfLabel.Size = new System.Drawing.Size(30, 13);
			spfLabel.TabIndex = 20;
			spfLabel.Text = "SPF:";
			//
			// spfComboBox
			//
			spfComboBox.DataBindings.Add(new Binding("SelectedIndex", mailbagBindingSource, "Spf", true));
			spfComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			spfComboBox.FormattingEnabled = true;
			spfComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
			spfComboBox.Location = new System.Drawing.Point(165, 91);
			spfComboBox.Name = "spfComboBox";
			spfComboBox.Size = new System.Drawing.Size(121, 21);
			spfComboBox.TabIndex = 21;
			//
			// greylistingLabel
			//
			greylistingLabel.AutoSize = true;
			greylistingLabel.Location = new System.Drawing.Point(16, 121);
			greylistingLabel.Name = "greylistingLabel";
			greylistingLabel.Size = new System.Drawing.Size(58, 13);
			greylistingLabel.TabIndex = 22;
			greylistingLabel.Text = "Greylisting:";
			//
			// greylistingComboBox
			//
			greylistingComboBox.DataBindings.Add(new Binding("SelectedIndex", mailbagBindingSource, "Greylisting", true));
			greylistingComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			greylistingComboBox.FormattingEnabled = true;
			greylistingComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
			greylistingComboBox.Location = new System.Drawing.Point(165, 118);
			greylistingComboBox.Name = "greylistingComboBox";
			greylistingComboBox.Size = new System.Drawing.Size(121, 21);
			greylistingComboBox.TabIndex = 23;
			//
			// reversePtrLabel
			//
			reversePtrLabel.AutoSize = true;
			reversePtrLabel.Location = new System.Drawing.Point(16, 148);
			reversePtrLabel.Name = "reversePtrLabel";
			reversePtrLabel.Size = new System.Drawing.Size(75, 13);
			reversePtrLabel.TabIndex = 24;
			reversePtrLabel.Text = "Reverse PTR:";
			//
			// reversePtrComboBox
			//
			reversePtrComboBox.DataBindings.Add(new Binding("SelectedIndex", mailbagBindingSource, "ReversePtr", true));
			reversePtrComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			reversePtrComboBox.FormattingEnabled = true;
			reversePtrComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
			reversePtrComboBox.Location = new System.Drawing.Point(165, 145);
			reversePtrComboBox.Name = "reversePtrComboBox";
			reversePtrComboBox.Size = new System.Drawing.Size(121, 21);
			reversePtrComboBox.TabIndex = 25;
			//
			// dnsblLabel
			//
			dnsblLabel.AutoSize = true;
			dnsblLabel.Location = new System.Drawing.Point(16, 178);
			dnsblLabel.Name = "dnsblLabel";
			dnsblLabel.Size = new System.Drawing.Size(46, 13);
			dnsblLabel.TabIndex = 26;
			dnsblLabel.Text = "DNSBL:";
			//
			// dnsblComboBox
			//
			dnsblComboBox.DataBindings.Add(new Binding("SelectedIndex", mailbagBindingSource, "Dnsbl", true));
			dnsblComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			dnsblComboBox.FormattingEnabled = true;
			dnsblComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
			dnsblComboBox.Location = new System.Drawing.Point(165, 175);
			dnsblComboBox.Name = "dnsblComboBox";
			dnsblComboBox.Size = new System.Drawing.Size(121, 21);
			dnsblComboBox.TabIndex = 27;
			//
			// addressVerificationLabel
			//
			addressVerificationLabel.AutoSize = true;
			addressVerificationLabel.Location = new System.Drawing.Point(16, 205);
			addressVerificationLabel.Name = "addressVerificationLabel";
			addressVerificationLabel.Size = new System.Drawing.Size(103, 13);
			addressVerificationLabel.TabIndex = 28;
			addressVerificationLabel.Text = "Address Verification:";
			//
			// addressVerificationComboBox
			//
			addressVerificationComboBox.DataBindings.Add(new Binding("SelectedIndex", mailbagBindingSource, "AddressVerification", true));
			addressVerificationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			addressVerificationComboBox.FormattingEnabled = true;
			addressVerificationComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
			addressVerificationComboBox.Location = new System.Drawing.Point(165, 202);
			addressVerificationComboBox.Name = "addressVerificationComboBox";
			addressVerificationComboBox.Size = new System.Drawing.Size(121, 21);
			addressVerificationComboBox.TabIndex = 29;
			//
			// geoIpLabel
			//
			geoIpLabel.AutoSize = true;
			geoIpLabel.Location = new System.Drawing.Point(16, 232);
			geoIpLabel.Name = "geoIpLabel";
			geoIpLabel.Size = new System.Drawing.Size(40, 13);
			geoIpLabel.TabIndex = 30;
			geoIpLabel.Text = "GeoIP:";
			//
			// geoIpComboBox
			//
			geoIpComboBox.DataBindings.Add(new Binding("SelectedIndex", mailbagBindingSource, "GeoIp", true));
			geoIpComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			geoIpComboBox.FormattingEnabled = true;
			geoIpComboBox.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
			geoIpComboBox.Location = new System.Drawing.Point(165, 229);
			geoIpComboBox.Name = "geoIpComboBox";
			geoIpComboBox.Size = new System.Drawing.Size(121, 21);
			geoIpComboBox.TabIndex = 31;
			//
			// label20
			//
			label20.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			label20.Location = new System.Drawing.Point(30, 28);
			label20.Name = "label20";
			label20.Size = new System.Drawing.Size(317, 57);
			label20.TabIndex = 2;
			label20.Text = "Outgoing mail DKIM settings have been moved to Security - DKIM";
			//
			// EditMailbagForm
			//
			AcceptButton = okButton;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			ClientSize = new System.Drawing.Size(499, 482);
			Controls.Add(tabControl1);
			Controls.Add(helpButton);
			Controls.Add(cancelButton);
			Controls.Add(okButton);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "EditMailbagForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Edit Mailbag";
			tabControl1.ResumeLayout(false);
			generalTabPage.ResumeLayout(false);
			generalTabPage.PerformLayout();
			((ISupportInitialize)mailbagBindingSource).EndInit();
			((ISupportInitialize)deliveryIntervalIncrementUpDown).EndInit();
			((ISupportInitialize)intervalBetweenAttemptsUpDown).EndInit();
			((ISupportInitialize)numberOfAttemptsUpDown).EndInit();
			((ISupportInitialize)relayServerPortUpDown).EndInit();
			DKIMTabPage.ResumeLayout(false);
			antiSpamTabPage.ResumeLayout(false);
			antiSpamTabPage.PerformLayout();
			ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Each failed check selects the General tab, shows an error, focuses the offending box and
		/// returns, so the dialog stays open for correction.
		/// </summary>
		private async void okButton_Click(object sender, EventArgs e)
		{
			// Pushes any pending control values into the bound record before the boxes are
			// checked.
			mailbagBindingSource.EndEdit();
			if (domainNameTextBox.Text == "")
			{
				tabControl1.SelectedTab = generalTabPage;
				MessageBox.Show("Please specify the domain name", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				domainNameTextBox.Focus();
				return;
			}
			if (relayServerTextBox.Text == "")
			{
				tabControl1.SelectedTab = generalTabPage;
				MessageBox.Show("Please specify the relay server",
								"Error", MessageBoxButtons.OK,
								MessageBoxIcon.Error);
				relayServerTextBox.Focus();
				return;
			}
			// A non-empty result is the name of the group that already holds this domain.
			string group = await DomainExistsAsync(domainNameTextBox.Text);
			if (group != "")
			{
				tabControl1.SelectedTab = generalTabPage;
				MessageBox.Show(string.Format("Domain name {0} already exists in the group {1}",
						domainNameTextBox.Text,
						group),
						"Error", MessageBoxButtons.OK,
						MessageBoxIcon.Error);
				domainNameTextBox.Focus();
				return;
			}
			// The lookup runs for every line, including blank ones; blank lines are only excluded
			// by the test after it.
			foreach (string alias in aliasesTextBox.Lines)
			{
				group = await DomainExistsAsync(alias);
				if (alias != "" && group != "")
				{
					tabControl1.SelectedTab = generalTabPage;
					MessageBox.Show(alias + " can not be used as an alias, because it already exists in the group " +
						group,
						"Error", MessageBoxButtons.OK,
						MessageBoxIcon.Error);
					aliasesTextBox.Focus();
					return;
				}
			}
			// The comparison ignores case. For a new record, "" against "example.org" differs and
			// takes the first branch. For an existing "Example.org", the box still reads
			// "Example.org", so the names match and the else branch runs.
			if (string.Compare(oldDomainName, domainNameTextBox.Text, true) != 0)
			{

				// For a new name, any mailbag or alias that already resolves from it is a
				// conflict.
				if (Mailbags.GetDomainByAlias(connString, domainNameTextBox.Text) != "")
				{
					tabControl1.SelectedTab = generalTabPage;
					MessageBox.Show(string.Format("Domain name {0} already exists as a mailbag, or mailbag alias",
															domainNameTextBox.Text),
							"Error", MessageBoxButtons.OK,
							MessageBoxIcon.Error);
					domainNameTextBox.Focus();
					return;
				}

				foreach (string alias in aliasesTextBox.Lines)
				{
					if (alias != "" &&
						Mailbags.GetDomainByAlias(connString, alias) != "")
					{
						tabControl1.SelectedTab = generalTabPage;
						MessageBox.Show(string.Format(
							"{0} cannot be used as an alias, because it already exists\r\nas a mailbag, or mailbag alias",
															alias),
							"Error", MessageBoxButtons.OK,
							MessageBoxIcon.Error);
						aliasesTextBox.Focus();
						return;
					}
				}
			}
			else
			{
				// When editing, an alias may already map to this same mailbag. If
				// "mail.example.org" resolves to oldDomainName it passes; if it resolves to
				// another mailbag it is rejected. This equality test is case-sensitive.
				foreach (string alias in aliasesTextBox.Lines)
				{
					if (alias != "")
					{
						string mb = await Mailbags.GetDomainByAliasAsync(connString, alias);
						if (mb != "" &&
							mb != oldDomainName)
						{
							tabControl1.SelectedTab = generalTabPage;
							MessageBox.Show(alias +
								" cannot be used as an alias, because it already exists as a mailbag,\r\nor mailbag alias",
							"Error", MessageBoxButtons.OK,
							MessageBoxIcon.Error);
							aliasesTextBox.Focus();
							return;
						}
					}
				}
			}

			// Setting DialogResult closes the modal form and reports OK to the caller.
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Returns the group name for the domain from DomainsAndGroups.
		/// </summary>
		private async Task<string> DomainExistsAsync(string domain)
		{
			return await DomainsAndGroups.GetDomainGroupByDomainNameAsync(connString, domain);
		}

		/// <summary>
		/// Opens the application help file at the "Mailbag Settings" keyword index entry.
		/// </summary>
		private void helpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(
				this,
				MailServerMainForm.HelpFileName,
				HelpNavigator.KeywordIndex,
				"Mailbag Settings");
		}
	}
}
