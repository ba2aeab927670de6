/*
 * Loads the DMARC settings and the per-domain report settings when the form opens, lets the user
 * change them, and writes both back on OK. Each domain's settings are copied into a working list
 * in the same order as the list box, so index i addresses the same domain in both. The text boxes
 * show one entry at a time, and their text is written back into that copy whenever the selection
 * moves or OK is pressed. Nothing is written to storage until every address passes validation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Data;
using Galranex.MailServer.DMARC;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
	// DMARC checking of incoming mail and reporting (DMARCSettings), and the organization and address each local domain reports as (DMARCReportSettingsList)
	public class DMARCForm : Form
	{
		private DMARCSettings settings;
		private DMARCReportSettingsList reportSettingsList;
		/// <summary>
		/// Working copies of the report settings, kept in list box order; edits go here and are
		/// passed to Update only on OK.
		/// </summary>
		private readonly List<DMARCReportSettings> edited = new List<DMARCReportSettings>();
		private DMARCReportSettings current;
		private CheckBox useDMARCCheckBox;
		private CheckBox logDMARCCheckBox;
		private CheckBox aggregateCheckBox;
		private CheckBox failureCheckBox;
		private TextBox reportsToTextBox;
		private ListBox domainsListBox;
		private TextBox orgNameTextBox;
		private TextBox emailTextBox;
		private Button okButton;
		private Button cancelButton;

		public DMARCForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			useDMARCCheckBox = new CheckBox { Text = "Check DMARC policy of incoming mail", Location = new Point(12, 12), AutoSize = true };
			logDMARCCheckBox = new CheckBox { Text = "Log DMARC checks", Location = new Point(30, 36), AutoSize = true };
			aggregateCheckBox = new CheckBox { Text = "Send aggregate reports", Location = new Point(30, 60), AutoSize = true };
			failureCheckBox = new CheckBox { Text = "Send failure reports", Location = new Point(30, 84), AutoSize = true };
			reportsToTextBox = new TextBox { Location = new Point(12, 128), Size = new Size(456, 20) };
			domainsListBox = new ListBox { Location = new Point(12, 178), Size = new Size(170, 100), IntegralHeight = false };
			orgNameTextBox = new TextBox { Location = new Point(195, 196), Size = new Size(273, 20) };
			emailTextBox = new TextBox { Location = new Point(195, 240), Size = new Size(273, 20) };
			okButton = new Button { Text = "OK", Location = new Point(312, 292), Size = new Size(75, 23) };
			cancelButton = new Button { Text = "Cancel", Location = new Point(393, 292), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			useDMARCCheckBox.CheckedChanged += (s, e) => UpdateEnabled();
			domainsListBox.SelectedIndexChanged += domainsListBox_SelectedIndexChanged;
			okButton.Click += okButton_Click;
			Controls.AddRange(new Control[] { useDMARCCheckBox, logDMARCCheckBox, aggregateCheckBox, failureCheckBox,
				new Label { Text = "Also send reports to (addresses separated by commas):", Location = new Point(12, 110), AutoSize = true }, reportsToTextBox,
				new Label { Text = "Reports are sent for each local domain as:", Location = new Point(12, 160), AutoSize = true }, domainsListBox,
				new Label { Text = "Organization name:", Location = new Point(195, 178), AutoSize = true }, orgNameTextBox,
				new Label { Text = "Report sender address:", Location = new Point(195, 222), AutoSize = true }, emailTextBox,
				okButton, cancelButton });
			Text = "DMARC";
			ClientSize = new Size(480, 327);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Load += DMARCForm_Load;
		}

		private async void DMARCForm_Load(object sender, EventArgs e)
		{
			try
			{
				settings = await DMARCSettings.CreateAsync(new XmlServerSettings(true).ConnectionString);
				reportSettingsList = new DMARCReportSettingsList();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// The form closes after a load error, and settings can stay null, which
				// okButton_Click checks for.
				Close();
				return;
			}
			useDMARCCheckBox.Checked = settings.UseDMARC;
			logDMARCCheckBox.Checked = settings.LogDMARC;
			aggregateCheckBox.Checked = settings.SendDMARCAggregateReports;
			failureCheckBox.Checked = settings.SendDMARCFailureReports;
			reportsToTextBox.Text = settings.SendDMARCReportsTo;
			foreach (DMARCReportSettings item in reportSettingsList)
			{
				// A new object is built here rather than editing the loaded one, so Cancel leaves
				// the loaded list untouched.
				edited.Add(new DMARCReportSettings { Uid = item.Uid, Domain = item.Domain, OrgName = item.OrgName, Email = item.Email });
				domainsListBox.Items.Add(item.Domain);
			}
			// Setting the index raises SelectedIndexChanged, which makes entry 0 current and fills
			// the text boxes.
			if (domainsListBox.Items.Count > 0) domainsListBox.SelectedIndex = 0;
			UpdateEnabled();
		}

		private void UpdateEnabled()
		{
			logDMARCCheckBox.Enabled = aggregateCheckBox.Enabled = failureCheckBox.Enabled = useDMARCCheckBox.Checked;
			orgNameTextBox.Enabled = emailTextBox.Enabled = current != null;
		}

		private void StoreCurrent()
		{
			if (current == null) return;
			current.OrgName = orgNameTextBox.Text.Trim();
			current.Email = emailTextBox.Text.Trim();
		}

		private void domainsListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Stores the text of the entry being left before switching; without this, edits made
			// to it would be lost.
			StoreCurrent();
			current = domainsListBox.SelectedIndex < 0 ? null : edited[domainsListBox.SelectedIndex];
			orgNameTextBox.Text = current == null ? "" : current.OrgName;
			emailTextBox.Text = current == null ? "" : current.Email;
			UpdateEnabled();
		}

		private async void okButton_Click(object sender, EventArgs e)
		{
			if (settings == null) return;
			StoreCurrent();
			string reportsTo = reportsToTextBox.Text.Trim();
			foreach (string address in reportsTo.Split(','))
			{
				if (address.Trim() != "" && !IpUtils.EmailIsValid(address.Trim()))
				{
					MessageBox.Show("\"" + address.Trim() + "\" is not a valid email address", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					reportsToTextBox.Focus();
					return;
				}
			}
			for (int i = 0; i < edited.Count; i++)
			{
				if (!IpUtils.EmailIsValid(edited[i].Email))
				{
					// Selecting the failing domain stores the current entry and shows the failing
					// one, so the user can correct it in place.
					domainsListBox.SelectedIndex = i;
					MessageBox.Show("Please enter a valid report sender address for " + edited[i].Domain, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					emailTextBox.Focus();
					return;
				}
			}
			// Disabled while the save is awaited, so a second click cannot start another save.
			okButton.Enabled = false;
			try
			{
				settings.UseDMARC = useDMARCCheckBox.Checked;
				settings.LogDMARC = logDMARCCheckBox.Checked;
				settings.SendDMARCAggregateReports = aggregateCheckBox.Checked;
				settings.SendDMARCFailureReports = failureCheckBox.Checked;
				settings.SendDMARCReportsTo = reportsTo;
				await settings.UpdateAsync();
				// Runs only after UpdateAsync has completed, so an exception here comes after the
				// DMARC settings were written.
				foreach (DMARCReportSettings item in edited)
					reportSettingsList.Update(item);
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				okButton.Enabled = true;
			}
		}
	}
}
