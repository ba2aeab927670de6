/*
 * Copies the fields of the Record the caller set into the controls on load, and writes them back
 * into that same object on a valid OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Data;

namespace MailServerUi
{
	// Edits one DNSBL entry (the Dnsbl table row of AntiSpamForm)
	public class EditDnsblForm : Form
	{
		private TextBox lookupDomainTextBox;
		private TextBox answerTextBox;
		private CheckBox useTxtRecordsCheckBox;
		private CheckBox enabledCheckBox;
		private Button okButton;
		private Button cancelButton;

		public DnsblRecord Record { get; set; }

		public EditDnsblForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			lookupDomainTextBox = new TextBox { Location = new Point(110, 12), Size = new Size(200, 20), MaxLength = 128 };
			answerTextBox = new TextBox { Location = new Point(110, 40), Size = new Size(200, 20), MaxLength = 64 };
			useTxtRecordsCheckBox = new CheckBox { Text = "Use TXT records", Location = new Point(110, 68), AutoSize = true };
			enabledCheckBox = new CheckBox { Text = "Enabled", Location = new Point(110, 92), AutoSize = true };
			okButton = new Button { Text = "OK", Location = new Point(154, 124), Size = new Size(75, 23) };
			cancelButton = new Button { Text = "Cancel", Location = new Point(235, 124), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			okButton.Click += okButton_Click;
			Controls.AddRange(new Control[] {
				new Label { Text = "Lookup domain:", Location = new Point(10, 15), AutoSize = true }, lookupDomainTextBox,
				new Label { Text = "Answer:", Location = new Point(10, 43), AutoSize = true }, answerTextBox,
				useTxtRecordsCheckBox, enabledCheckBox, okButton, cancelButton });
			Text = "DNSBL Entry";
			ClientSize = new Size(322, 159);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Load += EditDnsblForm_Load;
		}

		/// <summary>
		/// Record must be set before the form is shown, since it is read here without a null check.
		/// </summary>
		private void EditDnsblForm_Load(object sender, EventArgs e)
		{
			lookupDomainTextBox.Text = Record.LookupDomain;
			answerTextBox.Text = Record.Answer;
			useTxtRecordsCheckBox.Checked = Record.UseTxtRecords;
			enabledCheckBox.Checked = Record.Enabled;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			string domain = lookupDomainTextBox.Text.Trim();
			// Only the lookup domain is validated. On failure the form stays open because
			// DialogResult is not set, and Record keeps its old values.
			if (!IpUtils.DomainNameValid(domain))
			{
				MessageBox.Show("Please specify a valid lookup domain", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			Record.LookupDomain = domain;
			Record.Answer = answerTextBox.Text.Trim();
			Record.UseTxtRecords = useTxtRecordsCheckBox.Checked;
			Record.Enabled = enabledCheckBox.Checked;
			DialogResult = DialogResult.OK;
		}
	}
}
