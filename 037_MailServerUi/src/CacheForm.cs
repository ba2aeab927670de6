/*
 * Dialog for editing one CacheRecord: Load copies the record into the controls, and OK checks the
 * input and writes it back. Record must be set before the form is shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Data;

namespace MailServerUi
{
	// Edits one address verification result (the AddressValidationCache table row of AntiSpamForm)
	public class CacheForm : Form
	{
		private TextBox addressTextBox;
		private ComboBox resultComboBox;
		private DateTimePicker expiresPicker;
		private Button okButton;
		private Button cancelButton;

		public CacheRecord Record { get; set; }

		public CacheForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			addressTextBox = new TextBox { Location = new Point(90, 12), Size = new Size(220, 20), MaxLength = 255 };
			resultComboBox = new ComboBox { Location = new Point(90, 40), Size = new Size(220, 21), DropDownStyle = ComboBoxStyle.DropDownList };
			for (int result = 0; result <= 2; result++)
				resultComboBox.Items.Add(AntiSpamForm.CacheResultText(result));
			expiresPicker = new DateTimePicker { Location = new Point(90, 68), Size = new Size(220, 20), Format = DateTimePickerFormat.Custom, CustomFormat = "dd MMM yyyy hh:mm:ss tt" };
			okButton = new Button { Text = "OK", Location = new Point(154, 104), Size = new Size(75, 23) };
			cancelButton = new Button { Text = "Cancel", Location = new Point(235, 104), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			okButton.Click += okButton_Click;
			Controls.AddRange(new Control[] {
				new Label { Text = "Address:", Location = new Point(10, 15), AutoSize = true }, addressTextBox,
				new Label { Text = "Result:", Location = new Point(10, 43), AutoSize = true }, resultComboBox,
				new Label { Text = "Expires:", Location = new Point(10, 71), AutoSize = true }, expiresPicker,
				okButton, cancelButton });
			Text = "Verification Result";
			ClientSize = new Size(322, 139);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Load += CacheForm_Load;
		}

		private void CacheForm_Load(object sender, EventArgs e)
		{
			addressTextBox.Text = Record.Address;
			// A result outside 0 to 2 leaves nothing selected, so a result must be picked before
			// OK succeeds.
			resultComboBox.SelectedIndex = Record.Result >= 0 && Record.Result <= 2 ? Record.Result : -1;
			expiresPicker.Value = Record.Expires;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			string address = addressTextBox.Text.Trim();
			if (!IpUtils.EmailIsValid(address))
			{
				MessageBox.Show("Please specify a valid e-mail address", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (resultComboBox.SelectedIndex < 0)
			{
				MessageBox.Show("Please select the result", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// The record changes only after both checks pass, so Cancel or an invalid entry leaves
			// it as it was loaded.
			Record.Address = address;
			Record.Result = resultComboBox.SelectedIndex;
			Record.Expires = expiresPicker.Value;
			DialogResult = DialogResult.OK;
		}
	}
}
