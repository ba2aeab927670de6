/*
 * Read-only monospaced viewer whose text is set through HistoryText.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MailServerUi
{
	// Shows the delivery history (or the content) of an outbox item as read-only text
	public class DeliveryHistoryForm : Form
	{
		private TextBox historyTextBox;
		private Button closeButton;

		public string HistoryText
		{
			get { return historyTextBox.Text; }
			// Turns "\r\n" into "\n" first so existing pairs are not doubled. Null shows as empty
			// text, and the caret moves to the start.
			set { historyTextBox.Text = (value ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n"); historyTextBox.Select(0, 0); }
		}

		public DeliveryHistoryForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			historyTextBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill,
				Font = new Font(FontFamily.GenericMonospace, 9F), BackColor = SystemColors.Window };
			closeButton = new Button { Text = "Close", Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34, Padding = new Padding(4) };
			buttons.Controls.Add(closeButton);
			Controls.Add(historyTextBox);
			Controls.Add(buttons);
			CancelButton = closeButton;
			ClientSize = new Size(640, 420);
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Delivery History";
		}
	}
}
