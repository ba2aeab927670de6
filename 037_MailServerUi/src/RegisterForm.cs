/*
 * Lets the user type a licence key, trims it, refuses a blank one, and writes it through
 * IServerSettings, saving at once. The dialog closes with OK only after that save succeeds. The
 * constructor fills the box with the stored key. When isPA is true, it hides and unchecks the
 * submit option, so Submit can then only be false.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Interfaces;

namespace MailServerUi
{
	// Enters a licence key into Settings.xml (License). The key is only stored here; Security judges it afterwards.
	public class RegisterForm : Form
	{
		private readonly IServerSettings serverSettings;
		private TextBox licenseTextBox;
		private CheckBox submitCheckBox;
		private Button okButton;
		private Button cancelButton;

		// Whether the user asked to report the registration to GalraNex
		public bool Submit { get; private set; }

		public RegisterForm(IServerSettings serverSettings, bool isPA)
		{
			this.serverSettings = serverSettings;
			InitializeComponent();
			licenseTextBox.Text = serverSettings.License;
			submitCheckBox.Visible = !isPA;
			submitCheckBox.Checked = !isPA;
		}

		private void InitializeComponent()
		{
			licenseTextBox = new TextBox { Location = new Point(12, 30), Size = new Size(396, 80), Multiline = true, ScrollBars = ScrollBars.Vertical };
			submitCheckBox = new CheckBox { Text = "Submit the registration to GalraNex", Location = new Point(12, 118), AutoSize = true };
			okButton = new Button { Text = "OK", Location = new Point(252, 146), Size = new Size(75, 23) };
			cancelButton = new Button { Text = "Cancel", Location = new Point(333, 146), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			okButton.Click += okButton_Click;
			Controls.AddRange(new Control[] { new Label { Text = "License key:", Location = new Point(12, 10), AutoSize = true }, licenseTextBox, submitCheckBox, okButton, cancelButton });
			Text = "Register";
			ClientSize = new Size(420, 181);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			string license = licenseTextBox.Text.Trim();
			if (license == "")
			{
				MessageBox.Show("Please enter your license key", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				licenseTextBox.Focus();
				return;
			}
			// If Save throws, the form stays open with the error shown, even though the License
			// property was already assigned just before.
			try
			{
				serverSettings.License = license;
				serverSettings.Save();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// Reading Visible as well as Checked means a hidden checkbox can never set Submit.
			Submit = submitCheckBox.Visible && submitCheckBox.Checked;
			DialogResult = DialogResult.OK;
		}
	}
}
