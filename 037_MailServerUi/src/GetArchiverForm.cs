/*
 * Shows a version mismatch notice for a named module, built from ModuleName, Version and Url. The
 * caller must set these before showing the form, because the Load handler reads them.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace MailServerUi
{
	// Tells that an optional module's version does not match the server and links to its download page
	public class GetArchiverForm : Form
	{
		private Label messageLabel;
		private LinkLabel downloadLinkLabel;
		private Button closeButton;

		public string ModuleName { get; set; } = "";
		public string Version { get; set; } = "";
		public string Url { get; set; } = "";

		public GetArchiverForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			messageLabel = new Label { Location = new Point(12, 12), Size = new Size(376, 60) };
			downloadLinkLabel = new LinkLabel { Location = new Point(12, 76), Size = new Size(376, 20), Text = "Download the matching version" };
			closeButton = new Button { Text = "Close", Location = new Point(313, 104), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			downloadLinkLabel.LinkClicked += downloadLinkLabel_LinkClicked;
			Controls.AddRange(new Control[] { messageLabel, downloadLinkLabel, closeButton });
			ClientSize = new Size(400, 139);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			CancelButton = closeButton;
			Load += GetArchiverForm_Load;
		}

		private void GetArchiverForm_Load(object sender, EventArgs e)
		{
			Text = ModuleName + " Module";
			messageLabel.Text = "The installed " + ModuleName + " module is version " + Version
				+ ", which does not match this version of the mail server.\r\nPlease download and install the " + ModuleName
				+ " module of the same version as the server.";
			// With no URL the link is disabled, so an empty address is never started.
			downloadLinkLabel.Enabled = Url != "";
		}

		private void downloadLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// Hands the URL to Process.Start; any failure to open it is shown in a message box
				// instead of being thrown.
				Process.Start(Url);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
