/*
 * Shows a fixed message and, however the form is closed, saves the opt-out to the user settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailServerUi
{
	// Reminder shown at start: the server runs as services, this program need not stay open
	public class DoNotRunUIForm : Form
	{
		private CheckBox doNotShowCheckBox;
		private Button okButton;

		public DoNotRunUIForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			Label messageLabel = new Label
			{
				Location = new Point(12, 12),
				Size = new Size(376, 70),
				Text = "The mail server runs as services (mail and web) in the background.\r\n" +
					"This program is only needed to change settings and to watch the server: " +
					"you do not need to keep it running, and it is better to close it when you are done."
			};
			doNotShowCheckBox = new CheckBox { Text = "Do not show this reminder again", Location = new Point(12, 90), AutoSize = true };
			okButton = new Button { Text = "OK", Location = new Point(313, 116), Size = new Size(75, 23), DialogResult = DialogResult.OK };
			Controls.AddRange(new Control[] { messageLabel, doNotShowCheckBox, okButton });
			Text = "Reminder";
			ClientSize = new Size(400, 151);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = okButton;
			FormClosed += DoNotRunUIForm_FormClosed;
		}

		private void DoNotRunUIForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Only ever sets the flag to true; leaving the box unchecked does not clear it.
			if (doNotShowCheckBox.Checked)
			{
				Properties.Settings.Default.NoRunReminder = true;
				Properties.Settings.Default.Save();
			}
		}
	}
}
