/*
 * Dialog that only collects two values, which the caller reads back through Age and UseRecycleBin
 * after OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailServerUi
{
	// Asks for the age of the log files to remove and whether they go to the recycle bin; the caller runs DeleteLogsManager
	public class DeleteOldLogsForm : Form
	{
		private Label ageLabel;
		private NumericUpDown ageUpDown;
		private CheckBox recycleBinCheckBox;
		private Button okButton, cancelButton;

		/// <summary>
		/// The setter clamps to the spinner's 1 to 36500 range, so setting 0 gives 1 instead of an
		/// exception.
		/// </summary>
		public int Age { get { return (int)ageUpDown.Value; } set { ageUpDown.Value = Math.Max(ageUpDown.Minimum, Math.Min(ageUpDown.Maximum, value)); } }
		public bool UseRecycleBin { get { return recycleBinCheckBox.Checked; } set { recycleBinCheckBox.Checked = value; } }

		public DeleteOldLogsForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			ageLabel = new Label { Text = "Delete log files older than (days):", Location = new Point(12, 14), Size = new Size(200, 20) };
			ageUpDown = new NumericUpDown { Location = new Point(218, 12), Size = new Size(80, 20), Minimum = 1, Maximum = 36500, Value = 30 };
			recycleBinCheckBox = new CheckBox { Text = "Move to the recycle bin instead of deleting", Location = new Point(12, 42), Size = new Size(300, 20) };
			okButton = new Button { Text = "OK", Location = new Point(156, 74), Size = new Size(75, 23), DialogResult = DialogResult.OK };
			cancelButton = new Button { Text = "Cancel", Location = new Point(237, 74), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[] { ageLabel, ageUpDown, recycleBinCheckBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
			ClientSize = new Size(324, 109);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Delete Old Logs";
		}
	}
}
