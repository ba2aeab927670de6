/*
 * Moves message bodies from .eml files under the users folder into the Data column of the
 * MailboxData rows whose Uidl matches each file name, running the work on a BackgroundWorker
 * behind a modal dialog. The Proceed button starts bw, whose DoWork walks the folder tree
 * recursively. In each folder it first gives clashing Uidls new values, then lists the files again
 * and copies each one into the database, reporting progress per folder. After an uncancelled
 * transfer the same walk deletes the .eml files. On success the settings switch away from file
 * storage; on cancel a second worker, rbbw, blanks every Data column and vacuums the database.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace MailServerUi
{
	public class XFerMessagesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button proceedButton;
        private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.ProgressBar progressBar;
		private delegate void UpdateStatusLabelDelegate(string str);
		private System.ComponentModel.BackgroundWorker bw;
		private System.ComponentModel.BackgroundWorker rbbw;
		/// <summary>
		/// Set only by the constructor; when false, Proceed shows an error and the transfer is
		/// never started.
		/// </summary>
		private bool serviceStopped = false;
		/// <summary>
		/// Supplies the connection string and users root path to both workers, and receives the
		/// UseFileSystem switch after a successful transfer.
		/// </summary>
		private Galranex.MailServer.Settings.XmlServerSettings serverSettings = new Galranex.MailServer.Settings.XmlServerSettings(true);
		/// <summary>
		/// Never changed in the shown code, so a finished, uncancelled transfer is always followed
		/// by deleting the .eml files.
		/// </summary>
		private bool wipeFiles = true;

		private System.ComponentModel.Container components = null;

		public XFerMessagesForm(bool serviceStopped)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.serviceStopped = serviceStopped;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.proceedButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.statusLabel = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.bw = new System.ComponentModel.BackgroundWorker();
			this.rbbw = new System.ComponentModel.BackgroundWorker();
			this.SuspendLayout();
			// 
			// proceedButton
			// 
			this.proceedButton.Location = new System.Drawing.Point(234, 118);
			this.proceedButton.Name = "proceedButton";
			this.proceedButton.Size = new System.Drawing.Size(75, 23);
			this.proceedButton.TabIndex = 0;
			this.proceedButton.Text = "Proceed";
			this.proceedButton.UseVisualStyleBackColor = true;
			this.proceedButton.Click += new System.EventHandler(this.proceedButton_Click);
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Location = new System.Drawing.Point(315, 118);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 1;
			this.closeButton.Text = "Close";
			this.closeButton.UseVisualStyleBackColor = true;
			// 
			// statusLabel
			// 
			this.statusLabel.Location = new System.Drawing.Point(18, 15);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(374, 51);
			this.statusLabel.TabIndex = 2;
			this.statusLabel.Text = "This will transfer your message bodies to database...";
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(21, 69);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(371, 23);
			this.progressBar.TabIndex = 3;
			this.progressBar.Visible = false;
			// 
			// bw
			// 
			this.bw.WorkerReportsProgress = true;
			this.bw.WorkerSupportsCancellation = true;
			this.bw.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bw_DoWork);
			this.bw.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bw_ProgressChanged);
			this.bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bw_RunWorkerCompleted);
			// 
			// rbbw
			// 
			this.rbbw.DoWork += new System.ComponentModel.DoWorkEventHandler(this.rbbw_DoWork);
			this.rbbw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.rbbw_RunWorkerCompleted);
			// 
			// XFerMessagesForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(409, 153);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.statusLabel);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.proceedButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "XFerMessagesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Transfer Message Bodies to Database";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Worker threads cannot set the label directly, so a call from bw or rbbw re-enters this
		/// method on the UI thread through Invoke, which blocks until the text is set.
		/// </summary>
		private void UpdateStatusLabel(string str)
		{
			if(statusLabel.InvokeRequired)
			{
				this.statusLabel.Invoke(new UpdateStatusLabelDelegate(UpdateStatusLabel), new object[]{str});
			}
			else
				this.statusLabel.Text = str;
		}

		/// <summary>
		/// Returns true only when more than one row shares the Uidl; a single match, no match, or a
		/// null or DBNull scalar all give false.
		/// </summary>
		private bool HasDuplicates(SqliteConnection conn, string uidl)
		{
			string sql = "SELECT Count(RecNo) FROM MailboxData WHERE Uidl=@Uidl";
			SqliteCommand cmd = new SqliteCommand(sql, conn);
			cmd.Parameters.AddWithValue("@Uidl", uidl);
			object res = cmd.ExecuteScalar();
			if(res==null || res==DBNull.Value)
				return false;
			int count = Convert.ToInt32(res);
			return count>1;
		}

		/// <summary>
		/// For each file whose Uidl appears on several rows, gives those rows a freshly generated
		/// Uidl and renames the file to match, before any Data is written.
		/// </summary>
		private void HandleDuplicates(SqliteConnection conn, string [] fileNames)
		{
			foreach(string fileName in fileNames)
			{
				// The Uidl is the file name without its extension, e.g. a path ending in xyz.eml
				// gives xyz.
				string uidl = Path.GetFileNameWithoutExtension(fileName);
				if(HasDuplicates(conn, uidl))
				{
					string sql = "SELECT MailboxID FROM MailboxData WHERE Uidl=@Uidl";
					SqliteCommand cmd = new SqliteCommand(sql, conn);
					cmd.Parameters.AddWithValue("@Uidl", uidl);
					SqliteDataReader rdr = cmd.ExecuteReader();
					try
					{
						while(rdr.Read())
						{
							string mailboxId = Convert.ToString(rdr["MailboxID"]).Trim();
							string newUidl = Galranex.MailServer.Utils.StringUtils.GenerateUid();
							// Keyed on MailboxID plus the old Uidl, so every row of that mailbox
							// that still holds the old Uidl takes the new one.
							string sqlUpdRec = "UPDATE MailboxData SET Uidl=@Uidl WHERE MailboxID=@MailboxID AND Uidl=@OldUidl";
							SqliteCommand cmdUpdRec = new SqliteCommand(sqlUpdRec, conn);
							cmdUpdRec.Parameters.AddWithValue("@Uidl", newUidl);
							cmdUpdRec.Parameters.AddWithValue("@MailboxID", mailboxId);
							cmdUpdRec.Parameters.AddWithValue("@OldUidl", uidl);
							cmdUpdRec.ExecuteNonQuery();
							// The first row read moves the file to the new name; rows read after
							// it find the original path gone and take the else branch.
							string newFileName = Path.GetDirectoryName(fileName) + "\\" + newUidl + ".eml";
							if(File.Exists(fileName))
							{
								File.Move(fileName, newFileName);
							}
							else
							{
								// looks like we don't have this file
								SqliteCommand cmdDelRec = new SqliteCommand();
								cmdDelRec.Connection = conn;
								// Removes the row just renamed, since no file remains at the old
								// path to supply its body.
								cmdDelRec.CommandText="DELETE FROM MailboxData WHERE MailboxID=@MailboxID AND Uidl=@NewUidl";
								cmdDelRec.Parameters.AddWithValue("@MailboxID", mailboxId);
								cmdDelRec.Parameters.AddWithValue("@NewUidl", newUidl);
								cmdDelRec.ExecuteNonQuery();
							}
						}
					}
					finally
					{
						// Closed in finally so that an exception from an update or rename still
						// releases the reader.
						rdr.Close();
					}
				}
			}
		}

		/// <summary>
		/// Progress is per folder: with 3 files the bar reads 33, 66, then 100 by integer division,
		/// and it starts again for the next folder. An empty array skips the loop, so a zero total
		/// is never divided by.
		/// </summary>
		private void HandleTransfer(SqliteConnection conn, string [] fileNames, DoWorkEventArgs e)
		{
			int total = fileNames.Length;
			int proc = 0;
			foreach(string fileName in fileNames)
			{
				string uidl = Path.GetFileNameWithoutExtension(fileName);
				// Reads the whole file as a string and writes it into every row with that Uidl; a
				// file with no matching row changes nothing.
				string data = File.ReadAllText(fileName);
				string sql = "UPDATE MailboxData SET Data=@Data WHERE Uidl=@Uidl";
				SqliteCommand cmd = new SqliteCommand(sql, conn);
				cmd.Parameters.AddWithValue("@Data", data);
				cmd.Parameters.AddWithValue("@Uidl", uidl);
				cmd.ExecuteNonQuery();
				proc++;
				int prog = 100*proc/total;
				bw.ReportProgress(prog);
				// Checked after each file, so the file in hand is always written before the loop
				// stops.
				if(bw.CancellationPending)
				{
					e.Cancel=true;
					break;
				}
			}
		}

		/// <summary>
		/// Depth-first: the current folder's files are handled before any of its subfolders.
		/// </summary>
		private void TransferEmailsForDirectory(SqliteConnection conn, string path, DoWorkEventArgs e)
		{
			UpdateStatusLabel("Processing folder "+path);
			string [] fileNames = Directory.GetFiles(path,"*.eml");
			HandleDuplicates(conn, fileNames);
			// Listed again because HandleDuplicates may have renamed files, so the first list can
			// hold names that no longer exist.
			string [] fileNames2 = Directory.GetFiles(path,"*.eml");
			HandleTransfer(conn, fileNames2, e);
			string [] dirNames = Directory.GetDirectories(path);
			foreach(string dirName in dirNames)
				TransferEmailsForDirectory(conn, dirName, e);
			// Keeps e.Cancel set on the way back up from subfolders, where the cancel may have
			// been noticed.
			if(bw.CancellationPending)
			{
				e.Cancel=true;
			}
		}

		/// <summary>
		/// Same per-folder progress arithmetic as HandleTransfer, but each step deletes a file.
		/// </summary>
		private void HandleDelete(string [] fileNames, DoWorkEventArgs e)
		{
			int total = fileNames.Length;
			int proc = 0;
			foreach(string fileName in fileNames)
			{
				File.Delete(fileName);
				proc++;
				int prog = 100*proc/total;
				bw.ReportProgress(prog);
				if(bw.CancellationPending)
				{
					e.Cancel=true;
					break;
				}
			}
		}

		/// <summary>
		/// Walks the tree in the same order as TransferEmailsForDirectory, deleting every .eml file
		/// it finds.
		/// </summary>
		private void WipeMessages(string path, DoWorkEventArgs e)
		{
			UpdateStatusLabel("Cleaning folder "+path);
			string [] fileNames = Directory.GetFiles(path,"*.eml");
			HandleDelete(fileNames, e);
			string [] dirNames = Directory.GetDirectories(path);
			foreach(string dirName in dirNames)
				WipeMessages(dirName, e);
			if(bw.CancellationPending)
			{
				e.Cancel=true;
			}
		}

		/// <summary>
		/// Runs on the worker thread, so it opens its own connection and closes it in finally on
		/// every path.
		/// </summary>
		private void bw_DoWork(object sender, DoWorkEventArgs e)
		{
			string connectionStr = serverSettings.ConnectionString;
			SqliteConnection conn = new SqliteConnection(connectionStr);
			conn.Open();
			try
			{
				this.TransferEmailsForDirectory(conn, serverSettings.UsersPath, e);
				// The wipe runs only after a fully uncancelled transfer, so files are not removed
				// while some bodies may be missing from the database.
				if(wipeFiles && !e.Cancel)
				{
					WipeMessages(serverSettings.UsersPath, e);
					// Clears any cancel raised during the wipe. Once files are being deleted, the
					// completion handler must not treat the run as cancelled and start rbbw, which
					// would also blank the database copies.
					e.Cancel = false;
				}
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// The button text doubles as state: Proceed starts the worker and Cancel asks it to stop.
		/// CancelAsync only sets CancellationPending, so the worker stops at its next check.
		/// </summary>
		private void proceedButton_Click(object sender, EventArgs e)
		{
			if(proceedButton.Text == "Cancel")
			{
				if(MessageBox.Show("Are you sure you want to cancel?", 
					"Confirm", 
					MessageBoxButtons.YesNo, 
					MessageBoxIcon.Question)==DialogResult.Yes)
				bw.CancelAsync();
			}
			else
			{
				if(!serviceStopped)
				{
					MessageBox.Show("It appears, the service is not completely stopped. Please stop the service by clicking a Stop button.\r\n" +
						" If you are still getting this error, then probably there are some active connections. Exit from the mail server UI,\r\n" +
						" and launch it again after few seconds.",
						"Error",
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
				}
				else
				{
					if(MessageBox.Show("The operation may take some time, depending on the size\r\n"+
						"of your database. Do you want to proceed?",
						"Warning",
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Warning)!=DialogResult.Yes)
						return;
					progressBar.Visible = true;
					proceedButton.Text="Cancel";
					// Hiding Close keeps the dialog from being dismissed through that button while
					// bw runs.
					closeButton.Visible=false;
					bw.RunWorkerAsync();
				}
			}
		}

		/// <summary>
		/// Proceed is hidden in every outcome, and only the cancel path brings it back, through
		/// rbbw_RunWorkerCompleted. After an error the database and files are left as they are,
		/// with no rollback.
		/// </summary>
		private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this.closeButton.Visible = true;
			this.progressBar.Visible = false;
			this.proceedButton.Visible=false;
			if(e.Error!=null)
			{
				MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				UpdateStatusLabel("Error: "+e.Error.Message);
			}
			else if(e.Cancelled)
			{
				MessageBox.Show("Operation has been cancelled", "Cancelled", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				UpdateStatusLabel("Operation has been cancelled");
				// Rollback: rbbw blanks the Data column of every row, undoing the bodies copied
				// before the cancel.
				this.rbbw.RunWorkerAsync();
			}
			else
			{
				UpdateStatusLabel("Now messages bodies are stored in database");
				MessageBox.Show("Transfer has been completed", "Done", MessageBoxButtons.OK, MessageBoxIcon.Information);
				serverSettings.UseFileSystem=false;
			}
		}

		private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			this.progressBar.Value = e.ProgressPercentage;
		}

		/// <summary>
		/// Restores the dialog to its starting state so the user can try again after a rollback.
		/// </summary>
		private void rbbw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this.statusLabel.Text="This will transfer your message bodies to database...";
			proceedButton.Text="Proceed";
			proceedButton.Enabled = true;
			proceedButton.Visible = true;
			closeButton.Enabled = true;
			closeButton.Visible = true;
			if(e.Error!=null)
			{
				MessageBox.Show("Error rolling back: "+e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				MessageBox.Show("Rollback has been completed", "Rollback", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Empties Data on all rows, not just those touched by this run, then runs VACUUM to shrink
		/// the database file. The same command object is reused with new text.
		/// </summary>
		private void WipeDbMessages(SqliteConnection conn)
		{
			UpdateStatusLabel("Removing data from the database. It may take few seconds...");
			string sql = "UPDATE MailboxData SET Data=''";
			SqliteCommand cmd = new SqliteCommand(sql, conn);
			cmd.ExecuteNonQuery();
			UpdateStatusLabel("Cleaning up the database");
			cmd.CommandText="VACUUM";
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Has no cancellation or progress support; its only work is WipeDbMessages.
		/// </summary>
		private void rbbw_DoWork(object sender, DoWorkEventArgs e)
		{
			string connectionStr = serverSettings.ConnectionString;
			SqliteConnection conn = new SqliteConnection(connectionStr);
			conn.Open();
			try
			{
				this.WipeDbMessages(conn);
			}
			finally
			{
				conn.Close();
			}
		}
	}
}
