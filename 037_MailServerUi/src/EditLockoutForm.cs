/*
 * Shows a lockout record's IP address and expiry for editing, and on OK with a valid address
 * writes both back into that same record object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Data;

namespace MailServerUi
{
	// Edits one locked out address (the LockedOut table row of AntiSpamForm)
	public class EditLockoutForm : Form
	{
		private TextBox ipAddressTextBox;
		private DateTimePicker expiresPicker;
		private Button okButton;
		private Button cancelButton;

		/// <summary>
		/// Must be set before the form is shown, because the Load handler reads it; Cancel leaves
		/// it untouched.
		/// </summary>
		public LockoutRecord Record { get; set; }

		public EditLockoutForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			ipAddressTextBox = new TextBox { Location = new Point(90, 12), Size = new Size(200, 20), MaxLength = 64 };
			expiresPicker = new DateTimePicker { Location = new Point(90, 40), Size = new Size(200, 20), Format = DateTimePickerFormat.Custom, CustomFormat = "dd MMM yyyy hh:mm:ss tt" };
			okButton = new Button { Text = "OK", Location = new Point(134, 76), Size = new Size(75, 23) };
			cancelButton = new Button { Text = "Cancel", Location = new Point(215, 76), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			okButton.Click += okButton_Click;
			Controls.AddRange(new Control[] {
				new Label { Text = "IP address:", Location = new Point(10, 15), AutoSize = true }, ipAddressTextBox,
				new Label { Text = "Expires:", Location = new Point(10, 43), AutoSize = true }, expiresPicker,
				okButton, cancelButton });
			Text = "Locked Out Address";
			ClientSize = new Size(302, 111);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Load += EditLockoutForm_Load;
		}

		private void EditLockoutForm_Load(object sender, EventArgs e)
		{
			ipAddressTextBox.Text = Record.IPAddress;
			expiresPicker.Value = Record.Expires;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			string ip = ipAddressTextBox.Text.Trim();
			if (!IpUtils.IpAddressOk(ip))
			{
				MessageBox.Show("Please specify a valid IP address", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// The address is stored trimmed; the expiry is stored exactly as picked.
			Record.IPAddress = ip;
			Record.Expires = expiresPicker.Value;
			DialogResult = DialogResult.OK;
		}
	}
}
