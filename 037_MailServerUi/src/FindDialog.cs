/*
 * Modal find prompt: the caller sets LastSearch, shows the dialog and reads LastSearch back when
 * it returns OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailServerUi
{
	// Asks ViewLogForm for the text to find in the log; empty text is refused
	public class FindDialog : Form
	{
		private TextBox findTextBox;
		private Button okButton;
		private Button cancelButton;

		public string LastSearch
		{
			get { return findTextBox.Text; }
			// Null is stored as empty text.
			set { findTextBox.Text = value ?? ""; }
		}

		public FindDialog()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			findTextBox = new TextBox { Location = new Point(80, 12), Size = new Size(240, 20) };
			okButton = new Button { Text = "Find", Location = new Point(164, 44), Size = new Size(75, 23) };
			cancelButton = new Button { Text = "Cancel", Location = new Point(245, 44), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			okButton.Click += okButton_Click;
			Controls.AddRange(new Control[] { new Label { Text = "Find what:", Location = new Point(10, 15), AutoSize = true }, findTextBox, okButton, cancelButton });
			Text = "Find";
			ClientSize = new Size(332, 79);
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
			// The text is not trimmed, so only an empty box is refused and spaces alone are
			// accepted as search text.
			if (LastSearch == "")
			{
				MessageBox.Show("Please enter the text to find", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				findTextBox.Focus();
				return;
			}
			DialogResult = DialogResult.OK;
		}
	}
}
