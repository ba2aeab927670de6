/*
 * Sums each user's daily statistics rows over the chosen date range with one grouped query, then
 * lists the users with grand totals below. The same handler runs on Load, with the default range
 * of the last 30 days up to today, and on each Show click.
 */
using System;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Db;

namespace MailServerUi
{
	// Per-user statistics (the UserStats daily rows) summed over a period: messages and bytes in and out
	public class FullStatsForm : Form
	{
		private Label fromLabel, toLabel, totalsLabel;
		private DateTimePicker fromPicker, toPicker;
		private Button showButton, closeButton;
		private ListView statsListView;
		private readonly string connString;

		public FullStatsForm(string connString)
		{
			this.connString = connString;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			fromLabel = new Label { Text = "From:", Location = new Point(12, 15), Size = new Size(40, 20) };
			fromPicker = new DateTimePicker { Location = new Point(56, 12), Size = new Size(130, 20), Format = DateTimePickerFormat.Short, Value = DateTime.Today.AddDays(-30) };
			toLabel = new Label { Text = "To:", Location = new Point(196, 15), Size = new Size(30, 20) };
			toPicker = new DateTimePicker { Location = new Point(230, 12), Size = new Size(130, 20), Format = DateTimePickerFormat.Short, Value = DateTime.Today };
			showButton = new Button { Text = "Show", Location = new Point(372, 10), Size = new Size(75, 23) };
			statsListView = new ListView { Location = new Point(12, 42), Size = new Size(616, 300), View = View.Details, FullRowSelect = true };
			foreach (string column in new[] { "User", "Domain group", "Messages in", "Bytes in", "Messages out", "Bytes out" })
				statsListView.Columns.Add(column, column.StartsWith("User") || column.StartsWith("Domain") ? 130 : 85, column.StartsWith("User") || column.StartsWith("Domain") ? HorizontalAlignment.Left : HorizontalAlignment.Right);
			totalsLabel = new Label { Location = new Point(12, 352), Size = new Size(520, 20) };
			closeButton = new Button { Text = "Close", Location = new Point(553, 350), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			showButton.Click += showButton_Click;
			Controls.AddRange(new Control[] { fromLabel, fromPicker, toLabel, toPicker, showButton, statsListView, totalsLabel, closeButton });
			CancelButton = closeButton;
			ClientSize = new Size(640, 385);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "User Statistics";
			Load += showButton_Click;
		}

		private void showButton_Click(object sender, EventArgs e)
		{
			// Checked before the list is cleared, so an invalid range leaves the previous results
			// on screen.
			if (toPicker.Value.Date < fromPicker.Value.Date)
			{
				MessageBox.Show("The end date cannot be before the start date", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			statsListView.Items.Clear();
			// Running sums of the four numeric columns, in column order: messages in, bytes in,
			// messages out, bytes out.
			long[] totals = new long[4];
			try
			{
				using (DbConnection conn = DbUtils.CreateConnection(connString))
				{
					conn.Open();
					using (DbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = "SELECT u.UserName,u.DomainGroup,SUM(s.TotalIn),SUM(s.TotalInBytes),SUM(s.TotalOut),SUM(s.TotalOutBytes) " +
							"FROM UserStats s INNER JOIN Users u ON u.RecNo=s.UserRecNo WHERE s.Day>=@From AND s.Day<@To " +
							"GROUP BY u.UserName,u.DomainGroup ORDER BY u.DomainGroup,u.UserName";
						DbUtils.AddParameter(cmd, "@From", fromPicker.Value.Date);
						// The end bound is exclusive and one day past the chosen date, so the
						// whole end day counts; for example, 1 to 3 March queries Day >= 1 March
						// and < 4 March.
						DbUtils.AddParameter(cmd, "@To", toPicker.Value.Date.AddDays(1));
						using (DbDataReader r = cmd.ExecuteReader())
						{
							while (r.Read())
							{
								var item = new ListViewItem(r.GetValue(0).ToString().Trim());
								item.SubItems.Add(r.GetValue(1).ToString().Trim());
								for (int i = 0; i < 4; i++)
								{
									// Columns 2 to 5 hold the SUMs, and a NULL sum counts as 0.
									long value = r.IsDBNull(i + 2) ? 0 : Convert.ToInt64(r.GetValue(i + 2));
									totals[i] += value;
									item.SubItems.Add(value.ToString("N0"));
								}
								statsListView.Items.Add(item);
							}
						}
					}
				}
				// Written only after a successful query; on an error the label keeps its previous
				// text.
				totalsLabel.Text = string.Format("{0} user(s); in: {1:N0} messages, {2:N0} bytes; out: {3:N0} messages, {4:N0} bytes",
					statsListView.Items.Count, totals[0], totals[1], totals[2], totals[3]);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
