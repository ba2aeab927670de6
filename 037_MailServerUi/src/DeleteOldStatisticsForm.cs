/*
 * Runs one parameterized DELETE on the UI thread and shows the number of affected rows the
 * database reports.
 */
using System;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Db;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
	// Deletes the daily user statistics (UserStats rows) older than a number of days
	public class DeleteOldStatisticsForm : Form
	{
		private Label ageLabel, statusLabel;
		private NumericUpDown ageUpDown;
		private Button deleteButton, closeButton;
		private readonly IServerSettings serverSettings = new XmlServerSettings(true);

		public DeleteOldStatisticsForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			ageLabel = new Label { Text = "Delete user statistics older than (days):", Location = new Point(12, 14), Size = new Size(220, 20) };
			ageUpDown = new NumericUpDown { Location = new Point(238, 12), Size = new Size(80, 20), Minimum = 1, Maximum = 36500, Value = 365 };
			statusLabel = new Label { Location = new Point(12, 42), Size = new Size(336, 20) };
			deleteButton = new Button { Text = "Delete", Location = new Point(192, 70), Size = new Size(75, 23) };
			closeButton = new Button { Text = "Close", Location = new Point(273, 70), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			deleteButton.Click += deleteButton_Click;
			Controls.AddRange(new Control[] { ageLabel, ageUpDown, statusLabel, deleteButton, closeButton });
			CancelButton = closeButton;
			ClientSize = new Size(360, 105);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Delete Old Statistics";
		}

		private void deleteButton_Click(object sender, EventArgs e)
		{
			try
			{
				using (DbConnection conn = DbUtils.CreateConnection(serverSettings.ConnectionString))
				{
					conn.Open();
					using (DbCommand cmd = conn.CreateCommand())
					{
						// Strict less-than: with 365 days, a row dated exactly 365 days before
						// today is kept.
						cmd.CommandText = "DELETE FROM UserStats WHERE Day<@Day";
						DbUtils.AddParameter(cmd, "@Day", DateTime.Today.AddDays(-(int)ageUpDown.Value));
						statusLabel.Text = "Deleted " + cmd.ExecuteNonQuery() + " daily record(s)";
					}
				}
			}
			catch (Exception ex)
			{
				// On error the status label keeps its previous text.
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
