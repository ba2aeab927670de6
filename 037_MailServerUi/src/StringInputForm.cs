/*
 * A small modal prompt used through the static InputString, which sets the title, prompt, start
 * text and blank-entry message, shows the form, and hands back the trimmed entry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailServerUi
{
	// Input box: asks for one line of text; refuses a blank entry with blankError
	public class StringInputForm : Form
	{
		private Label promptLabel;
		private TextBox inputTextBox;
		private Button okButton, cancelButton;
		private string blankError = "";

		public StringInputForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			promptLabel = new Label { Location = new Point(12, 12), Size = new Size(336, 20) };
			inputTextBox = new TextBox { Location = new Point(12, 36), Size = new Size(336, 20) };
			okButton = new Button { Text = "OK", Location = new Point(192, 68), Size = new Size(75, 23) };
			cancelButton = new Button { Text = "Cancel", Location = new Point(273, 68), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			okButton.Click += okButton_Click;
			Controls.AddRange(new Control[] { promptLabel, inputTextBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
			ClientSize = new Size(360, 103);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// When blankError is empty, a blank entry is accepted, so InputString returns true
			// with an empty string.
			if (inputTextBox.Text.Trim() == "" && blankError != "")
			{
				MessageBox.Show(blankError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				inputTextBox.Focus();
				return;
			}
			DialogResult = DialogResult.OK;
		}

		// Shows the box with value as the start text; true (and the trimmed text in value) when the user pressed OK
		public static bool InputString(string title, string prompt, string blankError, ref string value)
		{
			using (var form = new StringInputForm())
			{
				form.Text = title;
				form.promptLabel.Text = prompt;
				// A null blankError becomes empty and so allows blank input; a null start value
				// shows an empty box.
				form.blankError = blankError ?? "";
				form.inputTextBox.Text = value ?? "";
				// On Cancel, value keeps whatever the caller passed in.
				if (form.ShowDialog() != DialogResult.OK) return false;
				value = form.inputTextBox.Text.Trim();
				return true;
			}
		}
	}
}
