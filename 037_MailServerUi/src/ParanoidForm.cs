/*
 * Lists the accounts that have paranoid-list entries and, for the selected account, shows its
 * white-list and black-list records side by side. Loading reads the distinct accounts with a
 * direct SQL query. Selecting an account calls FillLists, which reads both lists through
 * ParanoidLists. Edit and Delete act on the single record chosen by Selected, write the change
 * through ParanoidLists and then read both lists again.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Data;
using Galranex.MailServer.Db;
using Galranex.MailServer.RemotingInterface;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
	// The white and black lists of the paranoid accounts (table ParanoidLists): pick an account, edit or delete its entries
	public class ParanoidForm : Form
	{
		private ListBox accountsListBox, whiteListBox, blackListBox;
		private Label accountsLabel, whiteLabel, blackLabel;
		private Button editButton, deleteButton, closeButton;
		private readonly string connString;

		public ParanoidForm(string connString)
		{
			string paranoid = new XmlServerSettings(false).ParanoidConnectionString;
			// An empty paranoid connection string in the server settings falls back to the one
			// passed in.
			this.connString = paranoid != "" ? paranoid : connString;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			accountsLabel = new Label { Text = "Accounts:", Location = new Point(12, 9), Size = new Size(180, 18) };
			accountsListBox = new ListBox { Location = new Point(12, 28), Size = new Size(180, 290) };
			whiteLabel = new Label { Text = "White list:", Location = new Point(202, 9), Size = new Size(200, 18) };
			whiteListBox = new ListBox { Location = new Point(202, 28), Size = new Size(200, 290) };
			blackLabel = new Label { Text = "Black list:", Location = new Point(412, 9), Size = new Size(200, 18) };
			blackListBox = new ListBox { Location = new Point(412, 28), Size = new Size(200, 290) };
			editButton = new Button { Text = "Edit", Location = new Point(202, 326), Size = new Size(75, 23) };
			deleteButton = new Button { Text = "Delete", Location = new Point(283, 326), Size = new Size(75, 23) };
			closeButton = new Button { Text = "Close", Location = new Point(537, 326), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			accountsListBox.SelectedIndexChanged += (s, e) => FillLists();
			whiteListBox.Enter += (s, e) => blackListBox.ClearSelected();
			blackListBox.Enter += (s, e) => whiteListBox.ClearSelected();
			editButton.Click += editButton_Click;
			deleteButton.Click += deleteButton_Click;
			Controls.AddRange(new Control[] { accountsLabel, accountsListBox, whiteLabel, whiteListBox, blackLabel, blackListBox, editButton, deleteButton, closeButton });
			CancelButton = closeButton;
			ClientSize = new Size(624, 361);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Paranoid Accounts";
			Load += ParanoidForm_Load;
		}

		private void ParanoidForm_Load(object sender, EventArgs e)
		{
			try
			{
				using (DbConnection conn = DbUtils.CreateConnection(connString))
				{
					conn.Open();
					using (DbCommand cmd = conn.CreateCommand())
					{
						// DISTINCT gives one entry per account however many list rows it has,
						// sorted by domain and then user name.
						cmd.CommandText = "SELECT DISTINCT UserName,Domain FROM ParanoidLists ORDER BY Domain,UserName";
						using (DbDataReader r = cmd.ExecuteReader())
							while (r.Read())
								accountsListBox.Items.Add(r["UserName"].ToString().Trim() + "@" + r["Domain"].ToString().Trim());
					}
				}
				// Setting the index raises SelectedIndexChanged, which fills both lists for the
				// first account.
				if (accountsListBox.Items.Count > 0) accountsListBox.SelectedIndex = 0;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Cannot read the paranoid lists: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void FillLists()
		{
			whiteListBox.Items.Clear();
			blackListBox.Items.Clear();
			if (accountsListBox.SelectedItem == null) return;
			string account = accountsListBox.SelectedItem.ToString();
			// Items were built as user@domain, so an '@' is always there; splitting at the last
			// one keeps any '@' inside the user part.
			int at = account.LastIndexOf('@');
			string user = account.Substring(0, at), domain = account.Substring(at + 1);
			whiteListBox.DisplayMember = blackListBox.DisplayMember = "ListText";
			// ListText is shown for each record; the argument 1 fills the white list and 0 the
			// black list.
			foreach (ParanoidListRecord rec in ParanoidLists.GetAllRecords(connString, user, domain, 1)) whiteListBox.Items.Add(rec);
			foreach (ParanoidListRecord rec in ParanoidLists.GetAllRecords(connString, user, domain, 0)) blackListBox.Items.Add(rec);
		}

		private ParanoidListRecord Selected()
		{
			// Entering one list clears the other's selection, so normally only one list has a
			// selected record; the white list is checked first.
			var rec = (whiteListBox.SelectedItem ?? blackListBox.SelectedItem) as ParanoidListRecord;
			if (rec == null)
				MessageBox.Show("Select an entry of the white or black list first", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			return rec;
		}

		private void editButton_Click(object sender, EventArgs e)
		{
			ParanoidListRecord rec = Selected();
			if (rec == null) return;
			string text = rec.ListText;
			// Returns false when the user cancels, and then nothing is changed; the third argument
			// is the message for a blank entry.
			if (!StringInputForm.InputString("Edit Entry", "Address or domain:", "Entry cannot be blank", ref text)) return;
			try
			{
				rec.ListText = text;
				ParanoidLists.UpdateRecord(connString, rec);
				// Reread so both lists show the stored state.
				FillLists();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void deleteButton_Click(object sender, EventArgs e)
		{
			ParanoidListRecord rec = Selected();
			if (rec == null) return;
			if (MessageBox.Show("Delete " + rec.ListText + "?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
			try
			{
				ParanoidLists.DeleteRecord(connString, rec);
				FillLists();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
