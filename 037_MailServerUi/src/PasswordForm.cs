/*
 * A modal password prompt that closes with OK only when the typed text equals the password given
 * to the constructor, and with Cancel through the Cancel button or Escape.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailServerUi
{
	// Asks for the password that protects this program (CheckPassword); OK only with the right password
	public class PasswordForm : Form
	{
		private readonly string expectedPassword;
		private TextBox passwordTextBox;
		private Button okButton;
		private Button cancelButton;

		public PasswordForm(string expectedPassword)
		{
			this.expectedPassword = expectedPassword;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			passwordTextBox = new TextBox { Location = new Point(80, 12), Size = new Size(200, 20), UseSystemPasswordChar = true };
			okButton = new Button { Text = "OK", Location = new Point(124, 44), Size = new Size(75, 23) };
			cancelButton = new Button { Text = "Cancel", Location = new Point(205, 44), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			okButton.Click += okButton_Click;
			Controls.AddRange(new Control[] { new Label { Text = "Password:", Location = new Point(10, 15), AutoSize = true }, passwordTextBox, okButton, cancelButton });
			Text = "Mail Server Password";
			ClientSize = new Size(292, 79);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// Exact, case-sensitive comparison; on a mismatch the text is selected so typing
			// replaces it, and the dialog stays open.
			if (passwordTextBox.Text != expectedPassword)
			{
				MessageBox.Show("The password is not correct", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				passwordTextBox.SelectAll();
				passwordTextBox.Focus();
				return;
			}
			DialogResult = DialogResult.OK;
		}
	}
}
