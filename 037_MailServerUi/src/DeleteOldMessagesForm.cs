/*
 * Fills a combo box with an all-groups entry followed by each domain group. Delete computes a
 * cutoff date and runs the deletion on a worker thread while both buttons are disabled. The worker
 * walks each group, then each principal user, then every folder below the user's directory. It
 * sums what Mailboxes.WipeOldMessages returns for each folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Utils;

namespace MailServerUi
{
	// Deletes the messages received before a number of days ago from every folder of the users of one or all domain groups
	public class DeleteOldMessagesForm : Form
	{
		private Label ageLabel, groupLabel, statusLabel;
		private NumericUpDown ageUpDown;
		private ComboBox groupComboBox;
		private Button deleteButton, closeButton;
		private readonly IServerSettings serverSettings = new XmlServerSettings(true);
		private const string AllGroups = "(All domain groups)";

		public DeleteOldMessagesForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			ageLabel = new Label { Text = "Delete messages older than (days):", Location = new Point(12, 14), Size = new Size(200, 20) };
			ageUpDown = new NumericUpDown { Location = new Point(218, 12), Size = new Size(80, 20), Minimum = 1, Maximum = 36500, Value = 365 };
			groupLabel = new Label { Text = "Domain group:", Location = new Point(12, 42), Size = new Size(200, 20) };
			groupComboBox = new ComboBox { Location = new Point(218, 40), Size = new Size(170, 21), DropDownStyle = ComboBoxStyle.DropDownList };
			statusLabel = new Label { Location = new Point(12, 72), Size = new Size(376, 20) };
			deleteButton = new Button { Text = "Delete", Location = new Point(232, 100), Size = new Size(75, 23) };
			closeButton = new Button { Text = "Close", Location = new Point(313, 100), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			deleteButton.Click += deleteButton_Click;
			Controls.AddRange(new Control[] { ageLabel, ageUpDown, groupLabel, groupComboBox, statusLabel, deleteButton, closeButton });
			CancelButton = closeButton;
			ClientSize = new Size(400, 135);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Delete Old Messages";
			Load += DeleteOldMessagesForm_Load;
		}

		private void DeleteOldMessagesForm_Load(object sender, EventArgs e)
		{
			try
			{
				groupComboBox.Items.Add(AllGroups);
				foreach (string group in DomainsAndGroups.GetDomainGroups(serverSettings.ConnectionString))
					groupComboBox.Items.Add(group);
				groupComboBox.SelectedIndex = 0;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private async void deleteButton_Click(object sender, EventArgs e)
		{
			// Happens when the groups failed to load, since nothing was then selected.
			if (groupComboBox.SelectedIndex < 0) return;
			DateTime oldest = DateTime.Today.AddDays(-(int)ageUpDown.Value);
			// Read on the UI thread before Task.Run, because the worker must not touch controls.
			string selected = groupComboBox.Text;
			deleteButton.Enabled = false;
			closeButton.Enabled = false;
			statusLabel.Text = "Deleting messages received before " + oldest.ToShortDateString() + "...";
			try
			{
				int count = await Task.Run(() => DeleteOldMessages(selected == AllGroups ? null : selected, oldest));
				statusLabel.Text = "Deleted " + count + " message(s)";
			}
			catch (Exception ex)
			{
				statusLabel.Text = "Error";
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				deleteButton.Enabled = true;
				closeButton.Enabled = true;
			}
		}

		private int DeleteOldMessages(string domainGroup, DateTime oldest)
		{
			int count = 0;
			// The all-groups entry arrives here as null, and the group list is fetched again.
			List<string> groups = domainGroup == null ? DomainsAndGroups.GetDomainGroups(serverSettings.ConnectionString) : new List<string> { domainGroup };
			foreach (string group in groups)
			{
				foreach (string user in Users.GetPrincipalUsers(serverSettings.ConnectionString, group))
				{
					string userRoot = StringUtils.NormalizePath(serverSettings.UsersPath + "/" + group + "/" + user + "/", false);
					// Users without a directory are skipped. GetDirectories with AllDirectories
					// returns every nested folder but not the user's root folder itself.
					if (!Directory.Exists(userRoot)) continue;
					foreach (string folder in Directory.GetDirectories(userRoot, "*", SearchOption.AllDirectories))
						count += Mailboxes.WipeOldMessages(serverSettings.ConnectionString, StringUtils.NormalizePath(folder + "/", false), oldest);
				}
			}
			return count;
		}
	}
}
