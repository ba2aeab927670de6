/*
 * Shows this assembly's version next to the latest version and date returned by
 * VersionCheckService, and shows the download link only when the latest version is greater. A
 * check runs when the form loads and when Check Now is pressed. The check-at-start option is read
 * from user settings on load and saved on close only if it changed.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using MailServerUi.NewVersionCheck;

namespace MailServerUi
{
	// Asks the maker's version-check web service (VersionCheckService, address in MailServerUI.exe.config) for the latest version
	public class UpdatesForm : Form
	{
		private Label currentLabel;
		private Label latestLabel;
		private LinkLabel downloadLinkLabel;
		private CheckBox checkAtStartCheckBox;
		private Button checkButton;
		private Button closeButton;

		public UpdatesForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			currentLabel = new Label { Location = new Point(12, 12), Size = new Size(376, 18) };
			latestLabel = new Label { Location = new Point(12, 36), Size = new Size(376, 54) };
			downloadLinkLabel = new LinkLabel { Location = new Point(12, 94), Size = new Size(376, 18), Text = "Download the new version", Visible = false };
			checkAtStartCheckBox = new CheckBox { Text = "Check for updates when this program starts", Location = new Point(12, 118), AutoSize = true };
			checkButton = new Button { Text = "Check Now", Location = new Point(232, 148), Size = new Size(75, 23) };
			closeButton = new Button { Text = "Close", Location = new Point(313, 148), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			downloadLinkLabel.LinkClicked += (s, e) => Process.Start("https://www.vendor.example/rootpages/Download");
			checkButton.Click += async (s, e) => await CheckAsync();
			Controls.AddRange(new Control[] { currentLabel, latestLabel, downloadLinkLabel, checkAtStartCheckBox, checkButton, closeButton });
			Text = "Check for Updates";
			ClientSize = new Size(400, 183);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			CancelButton = closeButton;
			Load += async (s, e) =>
			{
				checkAtStartCheckBox.Checked = Properties.Settings.Default.CheckForUpgrades;
				await CheckAsync();
			};
			FormClosed += (s, e) =>
			{
				if (Properties.Settings.Default.CheckForUpgrades != checkAtStartCheckBox.Checked)
				{
					Properties.Settings.Default.CheckForUpgrades = checkAtStartCheckBox.Checked;
					Properties.Settings.Default.Save();
				}
			};
		}

		private async Task CheckAsync()
		{
			Version current = Assembly.GetExecutingAssembly().GetName().Version;
			currentLabel.Text = "This version: " + current;
			latestLabel.Text = "Checking...";
			downloadLinkLabel.Visible = false;
			checkButton.Enabled = false;
			try
			{
				// The two web service calls run on a thread-pool thread so the dialog stays
				// responsive; the labels are set after the await, back on the UI thread.
				Tuple<string, DateTime> latest = await Task.Run(() =>
				{
					using (VersionCheckService service = new VersionCheckService())
						return Tuple.Create(service.GetMailServerDotNetVersionNumber(), service.GetMailServerDotNetVersionDate());
				});
				// new Version throws on text that is not a version such as "2.1.0", so a malformed
				// answer is reported by the catch below.
				Version latestVersion = new Version(latest.Item1.Trim());
				latestLabel.Text = "Latest version: " + latestVersion + " of " + latest.Item2.ToString("MMMM dd yyyy")
					+ (latestVersion > current ? "" : Environment.NewLine + "You have the latest version.");
				downloadLinkLabel.Visible = latestVersion > current;
			}
			catch (Exception ex)
			{
				latestLabel.Text = "Could not check for updates: " + ex.Message;
			}
			finally
			{
				// The form may have been closed during the await, so the button is only re-enabled
				// while the form still exists.
				if (!IsDisposed) checkButton.Enabled = true;
			}
		}
	}
}
