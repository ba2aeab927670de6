/*
 * Executes the text in the upper box against the connection string given to the constructor,
 * opening a fresh connection for each press of Execute and disposing it afterwards. A result set
 * is copied into a DataTable of string columns and bound to the read-only grid. A command with no
 * columns clears the grid and shows RecordsAffected. Errors go to a message box, and the wait
 * cursor is reset in every case.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Db;

namespace MailServerUi
{
	// Runs one SQL command on the MailServerData database; rows of a query go to the grid, otherwise the count of affected rows is shown
	public class SqlCommandForm : Form
	{
		private TextBox commandTextBox;
		private DataGridView resultsGridView;
		private Label statusLabel;
		private Button executeButton, closeButton;
		private SplitContainer splitContainer;
		private readonly string connString;

		public SqlCommandForm(string connString)
		{
			this.connString = connString;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			commandTextBox = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9F) };
			resultsGridView = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
			splitContainer = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
			splitContainer.Panel1.Controls.Add(commandTextBox);
			splitContainer.Panel2.Controls.Add(resultsGridView);
			statusLabel = new Label { AutoSize = true, Margin = new Padding(3, 8, 3, 3) };
			executeButton = new Button { Text = "Execute", Size = new Size(75, 23) };
			closeButton = new Button { Text = "Close", Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			executeButton.Click += executeButton_Click;
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34, Padding = new Padding(4) };
			buttons.Controls.AddRange(new Control[] { closeButton, executeButton, statusLabel });
			Controls.Add(splitContainer);
			Controls.Add(buttons);
			CancelButton = closeButton;
			ClientSize = new Size(700, 460);
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Database Command";
			Load += (s, e) => splitContainer.SplitterDistance = 120;
		}

		private void executeButton_Click(object sender, EventArgs e)
		{
			string sql = commandTextBox.Text.Trim();
			if (sql == "")
			{
				MessageBox.Show("Enter an SQL command first", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			try
			{
				Cursor = Cursors.WaitCursor;
				using (DbConnection conn = DbUtils.CreateConnection(connString))
				{
					conn.Open();
					using (DbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = sql;
						using (DbDataReader reader = cmd.ExecuteReader())
						{
							// Only the first result set is read; NextResult is never called, so
							// later sets from a batch are not shown.
							if (reader.FieldCount > 0)
							{
								var table = new DataTable();
								for (int i = 0; i < reader.FieldCount; i++)
									table.Columns.Add(table.Columns.Contains(reader.GetName(i)) ? reader.GetName(i) + "_" + i : reader.GetName(i), typeof(string));
								while (reader.Read())
								{
									object[] values = new object[reader.FieldCount];
									for (int i = 0; i < reader.FieldCount; i++)
										values[i] = reader.IsDBNull(i) ? "" : Convert.ToString(reader.GetValue(i));
									table.Rows.Add(values);
								}
								resultsGridView.DataSource = table;
								statusLabel.Text = table.Rows.Count + " row(s)";
							}
							else
							{
								resultsGridView.DataSource = null;
								statusLabel.Text = reader.RecordsAffected + " row(s) affected";
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				statusLabel.Text = "Error";
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}
	}
}
