/*
 * Collects an account prefix, a number range and a password for a batch of accounts and exposes
 * them through read-only properties that the caller reads afterwards. The dialog closes with OK
 * only after okButton_Click finds no error.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailServerUi
{
	// Asks for the batch of numbered accounts (prefix + number, one password) that the PA edition creates
	public class PAAForm : Form
	{
		private Label prefixLabel, startLabel, endLabel, passwordLabel, confirmLabel;
		private TextBox prefixTextBox, passwordTextBox, confirmTextBox;
		private NumericUpDown startUpDown, endUpDown;
		private Button okButton, cancelButton;

		public string Prefix => prefixTextBox.Text.Trim();
		public int StartingNumber => (int)startUpDown.Value;
		public int EndingNumber => (int)endUpDown.Value;
		public string Password => passwordTextBox.Text;

		public PAAForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			prefixLabel = new Label { Text = "Account prefix:", Location = new Point(12, 15), Size = new Size(120, 20) };
			prefixTextBox = new TextBox { Location = new Point(138, 12), Size = new Size(150, 20) };
			startLabel = new Label { Text = "Starting number:", Location = new Point(12, 43), Size = new Size(120, 20) };
			startUpDown = new NumericUpDown { Location = new Point(138, 40), Size = new Size(90, 20), Maximum = 999999, Value = 1 };
			endLabel = new Label { Text = "Ending number:", Location = new Point(12, 71), Size = new Size(120, 20) };
			endUpDown = new NumericUpDown { Location = new Point(138, 68), Size = new Size(90, 20), Maximum = 999999, Value = 10 };
			passwordLabel = new Label { Text = "Password:", Location = new Point(12, 99), Size = new Size(120, 20) };
			passwordTextBox = new TextBox { Location = new Point(138, 96), Size = new Size(150, 20), UseSystemPasswordChar = true };
			confirmLabel = new Label { Text = "Confirm password:", Location = new Point(12, 127), Size = new Size(120, 20) };
			confirmTextBox = new TextBox { Location = new Point(138, 124), Size = new Size(150, 20), UseSystemPasswordChar = true };
			okButton = new Button { Text = "OK", Location = new Point(132, 158), Size = new Size(75, 23) };
			cancelButton = new Button { Text = "Cancel", Location = new Point(213, 158), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			okButton.Click += okButton_Click;
			Controls.AddRange(new Control[] { prefixLabel, prefixTextBox, startLabel, startUpDown, endLabel, endUpDown,
				passwordLabel, passwordTextBox, confirmLabel, confirmTextBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
			ClientSize = new Size(300, 193);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Create Accounts";
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			string error = null;
			// The checks run in this order, and only the first failure is shown; equal start and
			// end numbers pass and give one account, and the prefix is trimmed but the password is
			// not.
			if (Prefix == "") error = "Account prefix cannot be blank";
			else if (Prefix.IndexOfAny(" @<>()[],;:\\\"/".ToCharArray()) >= 0) error = "Account prefix contains characters not allowed in an account name";
			else if (EndingNumber < StartingNumber) error = "Ending number cannot be less than the starting number";
			else if (Password == "") error = "Password cannot be blank";
			else if (Password != confirmTextBox.Text) error = "Passwords do not match";
			if (error != null)
			{
				MessageBox.Show(error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// The OK button has no DialogResult of its own, so on any error the dialog stays open
			// with the values kept.
			DialogResult = DialogResult.OK;
		}
	}
}
