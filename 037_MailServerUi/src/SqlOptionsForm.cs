/*
 * Loads the database type and connection string from a new XmlServerSettings when the form is
 * built. Test opens a connection with the edited text, and OK saves it. Both buttons go through
 * TryConnect, so they check the same trimmed text. OK refuses a blank string, and when the
 * connection fails it asks whether to save anyway, with No as the default button.
 */
using System;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Db;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
	// Edits the connection string of the MailServerData database in Settings.xml
	public class SqlOptionsForm : Form
	{
		private Label connStringLabel, dbTypeLabel;
		private TextBox connStringTextBox;
		private Button testButton, okButton, cancelButton;
		/// <summary>
		/// Read once at construction; the values shown and the values later saved all go through
		/// this one instance.
		/// </summary>
		private readonly XmlServerSettings serverSettings = new XmlServerSettings(false);

		public SqlOptionsForm()
		{
			InitializeComponent();
			// Any DbType other than "sql" is shown as SQLite.
			dbTypeLabel.Text = "Database type: " + (serverSettings.DbType == "sql" ? "SQL Server" : "SQLite");
			connStringTextBox.Text = serverSettings.ConnectionString;
		}

		private void InitializeComponent()
		{
			dbTypeLabel = new Label { Location = new Point(12, 12), Size = new Size(456, 18) };
			connStringLabel = new Label { Text = "Connection string:", Location = new Point(12, 36), Size = new Size(456, 18) };
			connStringTextBox = new TextBox { Location = new Point(12, 56), Size = new Size(456, 60), Multiline = true, ScrollBars = ScrollBars.Vertical };
			testButton = new Button { Text = "Test", Location = new Point(12, 126), Size = new Size(75, 23) };
			okButton = new Button { Text = "OK", Location = new Point(312, 126), Size = new Size(75, 23) };
			cancelButton = new Button { Text = "Cancel", Location = new Point(393, 126), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			testButton.Click += testButton_Click;
			okButton.Click += okButton_Click;
			Controls.AddRange(new Control[] { dbTypeLabel, connStringLabel, connStringTextBox, testButton, okButton, cancelButton });
			CancelButton = cancelButton;
			ClientSize = new Size(480, 161);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Connection String";
		}

		// Opens a connection with the text; the error message, or null when it opened
		private string TryConnect()
		{
			try
			{
				using (DbConnection conn = DbUtils.CreateConnection(connStringTextBox.Text.Trim()))
					conn.Open();
				return null;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		private void testButton_Click(object sender, EventArgs e)
		{
			string error = TryConnect();
			if (error == null)
				MessageBox.Show("Connected to the database", "Test", MessageBoxButtons.OK, MessageBoxIcon.Information);
			else
				MessageBox.Show("Cannot connect: " + error, "Test", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			if (connStringTextBox.Text.Trim() == "")
			{
				MessageBox.Show("Connection string cannot be blank", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			string error = TryConnect();
			if (error != null && MessageBox.Show("Cannot connect: " + error + "\r\nSave the connection string anyway?", "Warning",
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
				return;
			// The new string goes into ConnectionString and also into the field matching DbType
			// (SqlConnString or SQLiteConnString), so the other type's stored string stays as it
			// was.
			serverSettings.ConnectionString = connStringTextBox.Text.Trim();
			if (serverSettings.DbType == "sql") serverSettings.SqlConnString = serverSettings.ConnectionString;
			else serverSettings.SQLiteConnString = serverSettings.ConnectionString;
			serverSettings.Save();
			DialogResult = DialogResult.OK;
		}
	}
}
