/*
 * Modal prompt whose OK closes the dialog only when IpAddress passes the IP address check.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Data;

namespace MailServerUi
{
	// Asks for one IP address; an address that is not valid is refused
	public class InputBoxForm : Form
	{
		private TextBox ipAddressTextBox;
		private Button okButton;
		private Button cancelButton;

		public string IpAddress
		{
			// Trimmed on read, so both the check and the caller see the address without
			// surrounding spaces.
			get { return ipAddressTextBox.Text.Trim(); }
			set { ipAddressTextBox.Text = value; }
		}

		public InputBoxForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			ipAddressTextBox = new TextBox { Location = new Point(90, 12), Size = new Size(200, 20), MaxLength = 64 };
			okButton = new Button { Text = "OK", Location = new Point(134, 44), Size = new Size(75, 23) };
			cancelButton = new Button { Text = "Cancel", Location = new Point(215, 44), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			okButton.Click += okButton_Click;
			Controls.AddRange(new Control[] { new Label { Text = "IP address:", Location = new Point(10, 15), AutoSize = true }, ipAddressTextBox, okButton, cancelButton });
			Text = "IP Address";
			ClientSize = new Size(302, 79);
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
			if (!IpUtils.IpAddressOk(IpAddress))
			{
				MessageBox.Show("Please specify a valid IP address", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				ipAddressTextBox.Focus();
				return;
			}
			DialogResult = DialogResult.OK;
		}
	}
}
