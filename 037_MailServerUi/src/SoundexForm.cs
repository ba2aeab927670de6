/*
 * A fixed dialog whose public enableCheckBox the caller sets before showing the form and reads
 * afterwards. OK and Cancel close it only through their DialogResult values.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MailServerUi
{
	// Turns the Soundex search extension on or off (the caller rebuilds the Soundex columns when it changes)
	public class SoundexForm : Form
	{
		public CheckBox enableCheckBox;
		private Label infoLabel;
		private Button okButton, cancelButton;

		public SoundexForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			enableCheckBox = new CheckBox { Text = "Enable Soundex search extension", Location = new Point(12, 12), Size = new Size(336, 20) };
			infoLabel = new Label { Location = new Point(12, 38), Size = new Size(336, 44),
				Text = "Soundex lets searches of subjects and senders find words that sound alike. Changing it recomputes the index of every stored message." };
			okButton = new Button { Text = "OK", Location = new Point(192, 90), Size = new Size(75, 23), DialogResult = DialogResult.OK };
			cancelButton = new Button { Text = "Cancel", Location = new Point(273, 90), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[] { enableCheckBox, infoLabel, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
			ClientSize = new Size(360, 125);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Soundex Extension";
		}
	}
}
