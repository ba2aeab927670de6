/*
 * A license-mismatch dialog whose Yes and No buttons close it with that DialogResult; Enter means
 * Yes and Escape means No.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailServerUi
{
	// Tells that the licence does not match the account; Yes = go to the account page, No = not now
	public class NoLicenseMatchForm : Form
	{
		private CheckBox doNotShowCheckBox;
		private Button yesButton;
		private Button noButton;

		public NoLicenseMatchForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			Label messageLabel = new Label
			{
				Location = new Point(12, 12),
				Size = new Size(376, 60),
				Text = "The license entered in this server does not match the licenses of your account.\r\n" +
					"Do you want to log in to your account to check your licenses?"
			};
			doNotShowCheckBox = new CheckBox { Text = "Do not show this reminder again", Location = new Point(12, 80), AutoSize = true };
			yesButton = new Button { Text = "Yes", Location = new Point(232, 106), Size = new Size(75, 23), DialogResult = DialogResult.Yes };
			noButton = new Button { Text = "No", Location = new Point(313, 106), Size = new Size(75, 23), DialogResult = DialogResult.No };
			Controls.AddRange(new Control[] { messageLabel, doNotShowCheckBox, yesButton, noButton });
			Text = "License";
			ClientSize = new Size(400, 141);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = yesButton;
			CancelButton = noButton;
			FormClosed += NoLicenseMatchForm_FormClosed;
		}

		private void NoLicenseMatchForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Stored when the form closes, whichever button was used, and persisted for this user
			// by Save.
			if (doNotShowCheckBox.Checked)
			{
				Properties.Settings.Default.NoMatchReminder = true;
				Properties.Settings.Default.Save();
			}
		}
	}
}
