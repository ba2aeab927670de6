/*
 * Shows a one-button notice whose text is built in Load. The caller must set License before
 * showing the form, because the support end date comes from Security using that key, alongside the
 * build date of this version.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Utils;

namespace MailServerUi
{
	// Tells that the licence's support period ended before this version was built
	public class SupportExpiredForm : Form
	{
		private Label messageLabel;
		private Button okButton;

		public string License { get; set; } = "";

		public SupportExpiredForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			messageLabel = new Label { Location = new Point(12, 12), Size = new Size(376, 80) };
			okButton = new Button { Text = "OK", Location = new Point(313, 100), Size = new Size(75, 23), DialogResult = DialogResult.OK };
			Controls.AddRange(new Control[] { messageLabel, okButton });
			Text = "Support Expired";
			ClientSize = new Size(400, 135);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = okButton;
			Load += SupportExpiredForm_Load;
		}

		private void SupportExpiredForm_Load(object sender, EventArgs e)
		{
			// DateTime.MinValue from GetSupportExpires is taken to mean the licence has no support
			// period, and the text says so instead of giving a date.
			DateTime supportExpires = Security.GetSupportExpires(License);
			messageLabel.Text = "Your support and upgrades period "
				+ (supportExpires == DateTime.MinValue ? "is not covered by your license" : "expired on " + supportExpires.ToString("MMMM dd yyyy"))
				+ ", but this version was built on " + Security.GetVersionBuildDate().ToString("MMMM dd yyyy") + ".\r\n"
				+ "Please renew your support to use this version, or go back to the version you are licensed for.";
		}
	}
}
