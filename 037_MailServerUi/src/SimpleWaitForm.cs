/*
 * A fixed dialog with no control box that shows one centred line of text over the owner set in the
 * constructor. The Message setter repaints the label at once, so new text appears even while the
 * UI thread is busy with work.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace MailServerUi
{
	/// <summary>Modeless "please wait" window with a message, shown over its owner.</summary>
	public class SimpleWaitForm : Form
	{
		private Label messageLabel;
		private IContainer components = null;

		public SimpleWaitForm(Form owner)
		{
			InitializeComponent();
			Owner = owner;
		}

		public string Message
		{
			get { return messageLabel.Text; }
			set
			{
				messageLabel.Text = value;
				messageLabel.Refresh();
			}
		}

		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			this.messageLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Padding = new System.Windows.Forms.Padding(12);
			this.messageLabel.Text = "Please wait...";
			this.messageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(360, 90);
			this.ControlBox = false;
			this.Controls.Add(this.messageLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "SimpleWaitForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Please Wait";
			this.ResumeLayout(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
