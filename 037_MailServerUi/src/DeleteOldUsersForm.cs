/*
 * Find reads every user row that is not an alias and takes the later of the last login and
 * creation dates as the last activity. It lists, checked, each user whose last activity is before
 * the cutoff, and keeps the row's RecNo in the item's Tag. After confirmation, Delete passes each
 * checked RecNo to Users.DeleteUser, then reruns Find so the list shows who remains.
 */
using System;
using System.Data.Common;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Galranex.MailServer.Data;
using Galranex.MailServer.Db;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
	// Lists the users who have not logged in (or, never having logged in, were created) for a number of days and deletes the checked ones
	public class DeleteOldUsersForm : Form
	{
		private Label ageLabel, statusLabel;
		private NumericUpDown ageUpDown;
		private ListView usersListView;
		private Button findButton, deleteButton, closeButton;
		private readonly IServerSettings serverSettings = new XmlServerSettings(true);

		public DeleteOldUsersForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			ageLabel = new Label { Text = "Users inactive for more than (days):", Location = new Point(12, 14), Size = new Size(200, 20) };
			ageUpDown = new NumericUpDown { Location = new Point(218, 12), Size = new Size(80, 20), Minimum = 1, Maximum = 36500, Value = 365 };
			findButton = new Button { Text = "Find", Location = new Point(308, 10), Size = new Size(75, 23) };
			usersListView = new ListView { Location = new Point(12, 42), Size = new Size(456, 230), View = View.Details, CheckBoxes = true, FullRowSelect = true };
			usersListView.Columns.Add("User", 150);
			usersListView.Columns.Add("Domain group", 140);
			usersListView.Columns.Add("Last activity", 140);
			statusLabel = new Label { Location = new Point(12, 282), Size = new Size(290, 20) };
			deleteButton = new Button { Text = "Delete", Location = new Point(312, 280), Size = new Size(75, 23) };
			closeButton = new Button { Text = "Close", Location = new Point(393, 280), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			findButton.Click += findButton_Click;
			deleteButton.Click += deleteButton_Click;
			Controls.AddRange(new Control[] { ageLabel, ageUpDown, findButton, usersListView, statusLabel, deleteButton, closeButton });
			CancelButton = closeButton;
			ClientSize = new Size(480, 315);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Delete Old Users";
		}

		private static DateTime ToDate(object value)
		{
			// Null, DBNull and blank values become DateTime.MinValue, which is below any cutoff.
			// Strings are parsed with the invariant culture.
			if (value == null || value == DBNull.Value || Convert.ToString(value).Trim() == "") return DateTime.MinValue;
			return value is DateTime ? (DateTime)value : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
		}

		private void findButton_Click(object sender, EventArgs e)
		{
			DateTime oldest = DateTime.Today.AddDays(-(int)ageUpDown.Value);
			usersListView.Items.Clear();
			try
			{
				using (DbConnection conn = DbUtils.CreateConnection(serverSettings.ConnectionString))
				{
					conn.Open();
					using (DbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = "SELECT RecNo,UserName,DomainGroup,LastLoginDateTime,CreationDate FROM Users WHERE AliasOf='' OR AliasOf IS NULL ORDER BY DomainGroup,UserName";
						using (DbDataReader r = cmd.ExecuteReader())
						{
							while (r.Read())
							{
								DateTime last = ToDate(r["LastLoginDateTime"]);
								DateTime created = ToDate(r["CreationDate"]);
								// Example with 365 days: a last login 400 days ago and creation
								// 500 days ago gives 400 days ago, so the user is listed. A user
								// created 10 days ago who never logged in gives 10 days ago and is
								// not listed.
								if (created > last) last = created;
								if (last >= oldest) continue;
								var item = new ListViewItem(new[] { r["UserName"].ToString().Trim(), r["DomainGroup"].ToString().Trim(),
									last == DateTime.MinValue ? "never" : last.ToString("g") }) { Tag = Convert.ToInt32(r["RecNo"]), Checked = true };
								usersListView.Items.Add(item);
							}
						}
					}
				}
				statusLabel.Text = usersListView.Items.Count + " user(s) found";
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void deleteButton_Click(object sender, EventArgs e)
		{
			if (usersListView.CheckedItems.Count == 0)
			{
				MessageBox.Show("No users are checked. Press Find to list the inactive users.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (MessageBox.Show("Delete " + usersListView.CheckedItems.Count + " user(s) with their mailboxes?", "Confirm",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
				return;
			int count = 0;
			try
			{
				Cursor = Cursors.WaitCursor;
				foreach (ListViewItem item in usersListView.CheckedItems)
				{
					// The first failure ends the loop; count then holds only the users deleted
					// before it.
					Users.DeleteUser(serverSettings.ConnectionString, serverSettings.UsersPath, (int)item.Tag);
					count++;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
			// Refreshes the list, then replaces the found-count status that Find sets with the
			// deleted count.
			findButton_Click(sender, e);
			statusLabel.Text = "Deleted " + count + " user(s)";
		}
	}
}
