/*
 * About dialog showing the product, the assembly version, the licence status and the server's
 * uptime. The three changing labels are filled when the form loads.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Galranex.MailServer.Utils;

namespace MailServerUi
{
	// About: product, version, the licence as Security judges it, and when the server started
	public class AboutBox : Form
	{
		protected Label productLabel;
		private Label versionLabel;
		private Label licenseLabel;
		private Label startedLabel;
		private Button okButton;
		private readonly string license;
		private readonly DateTime started;

		public AboutBox(string license, DateTime started)
		{
			// Null becomes "", which LicenseText shows as "No license".
			this.license = license ?? "";
			this.started = started;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			productLabel = new Label { Location = new Point(12, 12), Size = new Size(376, 38), Font = new Font(Font.FontFamily, 10f, FontStyle.Bold), Text = "GalraNex Mail Server .NET" };
			versionLabel = new Label { Location = new Point(12, 54), Size = new Size(376, 18) };
			licenseLabel = new Label { Location = new Point(12, 76), Size = new Size(376, 18) };
			startedLabel = new Label { Location = new Point(12, 98), Size = new Size(376, 18) };
			Label copyrightLabel = new Label { Location = new Point(12, 120), Size = new Size(376, 18), Text = "Copyright © GalraNex" };
			okButton = new Button { Text = "OK", Location = new Point(313, 146), Size = new Size(75, 23), DialogResult = DialogResult.OK };
			Controls.AddRange(new Control[] { productLabel, versionLabel, licenseLabel, startedLabel, copyrightLabel, okButton });
			Text = "About";
			ClientSize = new Size(400, 181);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = okButton;
			Load += AboutBox_Load;
		}

		private void AboutBox_Load(object sender, EventArgs e)
		{
			versionLabel.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
			licenseLabel.Text = "License: " + LicenseText(license);
			TimeSpan up = DateTime.Now - started;
			// A start time later than now gives negative ticks and shows "Server not started"; an
			// uptime of 1 day 2 h 5 min shows "(up 1 days 02:05)".
			startedLabel.Text = up.Ticks < 0 ? "Server not started" : "Server started " + started.ToString("MMMM dd yyyy HH:mm:ss")
				+ string.Format(" (up {0} days {1:00}:{2:00})", up.Days, up.Hours, up.Minutes);
		}

		protected static string LicenseText(string license)
		{
			if (license == "") return "No license";
			DateTime expires = Security.GetExpires(license);
			string text;
			// MaxValue means no end date and MinValue means the licence could not be read; any
			// other date is worded by whether it has already passed.
			if (expires == DateTime.MaxValue) text = "Licensed";
			else if (expires == DateTime.MinValue) text = "Not valid";
			else text = (expires < DateTime.Now ? "Expired on " : "Expires on ") + expires.ToString("MMMM dd yyyy");
			// A program id of 2 adds the "Mailbag Only" suffix to whichever text was chosen.
			return Security.GetPgmId(license) == 2 ? text + " (Mailbag Only)" : text;
		}
	}
}
