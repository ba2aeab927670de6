/*
 * Dialog that takes one IP address or CIDR range and closes with OK only when EntryOk accepts the
 * entry.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Galranex.MailServer.Data;

namespace MailServerUi
{
	// Asks for an entry of an IP address list: an address, or a range in CIDR form (address/length) as IpFilters matches them.
	// An entry that is not valid is refused.
	public class AddIPEntryForm : Form
	{
		private TextBox dataTextBox;
		private Button okButton;
		private Button cancelButton;

		public string Data
		{
			// Trimmed, so spaces around the entry do not make it fail.
			get { return dataTextBox.Text.Trim(); }
		}

		public AddIPEntryForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			dataTextBox = new TextBox { Location = new Point(10, 30), Size = new Size(280, 20), MaxLength = 255 };
			okButton = new Button { Text = "OK", Location = new Point(134, 62), Size = new Size(75, 23) };
			cancelButton = new Button { Text = "Cancel", Location = new Point(215, 62), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			okButton.Click += okButton_Click;
			Controls.AddRange(new Control[] {
				new Label { Text = "IP address or range (e.g. 192.168.0.1 or 192.168.0.0/24):", Location = new Point(10, 10), AutoSize = true },
				dataTextBox, okButton, cancelButton });
			Text = "Add IP Address";
			ClientSize = new Size(302, 97);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		private static bool EntryOk(string entry)
		{
			int n = entry.IndexOf('/');
			string ip = n > -1 ? entry.Substring(0, n) : entry;
			if (!IpUtils.IpAddressOk(ip))
				return false;
			if (n < 0)
				return true;
			int max = IPAddress.Parse(ip).AddressFamily == AddressFamily.InterNetworkV6 ? 128 : 32;
			int cidr;
			return int.TryParse(entry.Substring(n + 1), out cidr) && cidr >= 0 && cidr <= max;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			if (!EntryOk(Data))
			{
				MessageBox.Show("Please specify a valid IP address or CIDR range", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				dataTextBox.Focus();
				return;
			}
			// The OK button has no DialogResult of its own; setting it here closes the dialog only
			// after the check passes.
			DialogResult = DialogResult.OK;
		}
	}
}
