/*
 * Copies message bodies from the Data column of MailboxData into .eml files under the users
 * folder, one file per row, the reverse of moving them into the database. Proceed starts bw, which
 * walks the folder tree recursively. It maps each folder to a mailbox ID and writes each row's
 * body to a file named after its Uidl, reporting progress per mailbox. After an uncancelled
 * transfer it blanks every Data column and vacuums the database. On success the settings switch to
 * file storage; on cancel a second worker, rbbw, deletes all .eml files under the users folder,
 * and the form refuses to close while either worker runs.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace MailServerUi
{
	public class XFerToFilesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.Button proceedButton;
		private System.ComponentModel.BackgroundWorker bw;
		private System.ComponentModel.BackgroundWorker rbbw;
		/// <summary>
		/// Set only by the constructor; when false, Proceed shows an error and never starts bw.
		/// </summary>
		private bool serviceStopped = false;
		private Galranex.MailServer.Settings.XmlServerSettings serverSettings = new Galranex.MailServer.Settings.XmlServerSettings(true);
		/// <summary>
		/// Never changed in the shown code, so a finished, uncancelled transfer always clears the
		/// bodies from the database.
		/// </summary>
		private bool wipeDb = true;
		private delegate void UpdateStatusLabelDelegate(string str);

		private System.ComponentModel.Container components = null;

		public XFerToFilesForm(bool serviceStopped)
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
			this.statusLabel = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.closeButton = new System.Windows.Forms.Button();
			this.proceedButton = new System.Windows.Forms.Button();
			this.bw = new System.ComponentModel.BackgroundWorker();
			this.rbbw = new System.ComponentModel.BackgroundWorker();
			this.SuspendLayout();
			// 
			// statusLabel
			// 
			this.statusLabel.Location = new System.Drawing.Point(18, 15);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(374, 51);
			this.statusLabel.TabIndex = 3;
			this.statusLabel.Text = "This will transfer your message bodies to file system...";
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(21, 69);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(371, 23);
			this.progressBar.TabIndex = 4;
			this.progressBar.Visible = false;
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Location = new System.Drawing.Point(317, 118);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 6;
			this.closeButton.Text = "Close";
			this.closeButton.UseVisualStyleBackColor = true;
			// 
			// proceedButton
			// 
			this.proceedButton.Location = new System.Drawing.Point(236, 118);
			this.proceedButton.Name = "proceedButton";
			this.proceedButton.Size = new System.Drawing.Size(75, 23);
			this.proceedButton.TabIndex = 5;
			this.proceedButton.Text = "Proceed";
			this.proceedButton.UseVisualStyleBackColor = true;
			this.proceedButton.Click += new System.EventHandler(this.proceedButton_Click);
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
			this.rbbw.WorkerReportsProgress = true;
			this.rbbw.DoWork += new System.ComponentModel.DoWorkEventHandler(this.rbbw_DoWork);
			this.rbbw.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bw_ProgressChanged);
			this.rbbw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.rbbw_RunWorkerCompleted);
			// 
			// XFerToFilesForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(409, 153);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.proceedButton);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.statusLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "XFerToFilesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Transfer Message Bodies to File System";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.XFerToFilesForm_FormClosing);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Marshals calls from either worker onto the UI thread through a blocking Invoke.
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
		/// Row count for one mailbox, used both to skip empty folders and as the progress
		/// denominator; a null or DBNull result gives 0.
		/// </summary>
		private int GetMessageCount(SqliteConnection conn, string mailboxID)
		{
			string sql = "SELECT COUNT(RecNo) FROM MailboxData WHERE MailboxID=@MailboxID";
			SqliteCommand cmd = new SqliteCommand(sql, conn);
			cmd.Parameters.AddWithValue("@MailboxID",mailboxID);
			object res = cmd.ExecuteScalar();
			if(res==null || res==DBNull.Value)
				return 0;
			return Convert.ToInt32(res);
		}

		/// <summary>
		/// Each folder is treated as one mailbox whose ID is derived from the folder path by
		/// MakeMailboxId.
		/// </summary>
		private void TransferDataForDirectory(SqliteConnection conn, string userFolder, DoWorkEventArgs e)
		{
			string mailboxId = Galranex.MailServer.Data.Mailboxes.MakeMailboxId(userFolder);
			int count = this.GetMessageCount(conn, mailboxId);
			// Returning on zero also keeps the progress division below from dividing by zero.
			if(count==0)
				return;
			int procCount = 0;
			string sql = "SELECT Uidl,Data FROM MailboxData WHERE MailboxID=@MailboxID";
			// ISO-8859-1 maps each byte 0 to 255 to exactly one character and back, so decoding
			// here and encoding again on write reproduces the stored bytes unchanged.
			Encoding enc = Encoding.GetEncoding("iso-8859-1");
			SqliteCommand cmd = new SqliteCommand(sql, conn);
			cmd.Parameters.AddWithValue("@MailboxID", mailboxId);
			SqliteDataReader rdr = cmd.ExecuteReader();
			try
			{
				while(rdr.Read())
				{
					procCount++;
					// Reported before the write: with 4 rows the bar shows 25, 50, 75, then 100.
					this.bw.ReportProgress(100*procCount/count);
					string uidl = Convert.ToString(rdr["Uidl"]).Trim();
					string data = "";
					object o = rdr["Data"];
					// A NULL Data column yields an empty file rather than no file.
					if(o!=null && o!=DBNull.Value)
					{
						byte [] content = (byte[])rdr["Data"];
						data = enc.GetString(content);
					}
					// File.WriteAllText overwrites any existing file with the same name.
					string fileName = userFolder + "\\" + uidl + ".eml";
					File.WriteAllText(fileName, data, enc);
					if(bw.CancellationPending)
					{
						e.Cancel=true;
						// Returning still runs the finally block, so the reader is closed.
						return;
					}
				}
			}
			finally
			{
				rdr.Close();
			}
		}

		/// <summary>
		/// Depth-first: the folder's own mailbox first, then each subfolder. The cancel check
		/// between subfolders stops the walk before it enters the next one.
		/// </summary>
		private void TransferEmailsToDirectory(SqliteConnection conn, string path, DoWorkEventArgs e)
		{
			UpdateStatusLabel("Processing folder "+path);
			this.TransferDataForDirectory(conn, path, e);
			string [] dirNames = Directory.GetDirectories(path);
			foreach(string dirName in dirNames)
			{
				this.TransferEmailsToDirectory(conn, dirName, e);
				if(bw.CancellationPending)
				{
					e.Cancel=true;
					break;
				}
			}
		}

		/// <summary>
		/// Empties Data on every row, then VACUUM shrinks the database file; it runs only after the
		/// whole tree has been written.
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
		/// Opens its own connection on the worker thread and closes it in finally.
		/// </summary>
		private void bw_DoWork(object sender, DoWorkEventArgs e)
		{
			string connectionStr = serverSettings.ConnectionString;
			SqliteConnection conn = new SqliteConnection(connectionStr);
			conn.Open();
			try
			{
				this.TransferEmailsToDirectory(conn, serverSettings.UsersPath, e);
				// Skipped on cancel, so the database keeps its bodies while rbbw removes the
				// partial files.
				if(wipeDb && !e.Cancel)
					this.WipeDbMessages(conn);
			}
			finally
			{
				conn.Close();
			}
		}

		private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			this.progressBar.Value = e.ProgressPercentage;
		}

		/// <summary>
		/// Proceed stays hidden after success or error; only the rollback path restores it.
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
				// Rollback deletes every .eml file under the users folder, including any that were
				// there before this run.
				this.rbbw.RunWorkerAsync();
			}
			else
			{
				UpdateStatusLabel("Now messages bodies are stored in file system");
				MessageBox.Show("Transfer has been completed", "Done", MessageBoxButtons.OK, MessageBoxIcon.Information);
				serverSettings.UseFileSystem = true;
			}
		}

		/// <summary>
		/// The button text doubles as state: Proceed starts bw and Cancel requests cancellation,
		/// which the worker notices at its next check.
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
					closeButton.Visible=false;
					bw.RunWorkerAsync();
				}
			}
		}

		/// <summary>
		/// Blocks closing by any route, including Esc through CancelButton, while either worker is
		/// running.
		/// </summary>
		private void XFerToFilesForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			e.Cancel=this.bw.IsBusy || this.rbbw.IsBusy;
		}

		/// <summary>
		/// Puts the dialog back in its starting state so the transfer can be tried again.
		/// </summary>
		private void rbbw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this.statusLabel.Text="This will transfer your message bodies to file system...";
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
		/// Reports through rbbw, which shares bw_ProgressChanged. There is no cancel check, so
		/// deletion always runs to the end of the list.
		/// </summary>
		private void HandleDelete(string [] fileNames)
		{
			int total = fileNames.Length;
			int proc = 0;
			foreach(string fileName in fileNames)
			{
				File.Delete(fileName);
				proc++;
				int prog = 100*proc/total;
				this.rbbw.ReportProgress(prog);
			}
		}

		/// <summary>
		/// Recurses depth-first, deleting each folder's .eml files before its subfolders'.
		/// </summary>
		private void WipeMessages(string path)
		{
			UpdateStatusLabel("Cleaning folder "+path);
			string [] fileNames = Directory.GetFiles(path,"*.eml");
			HandleDelete(fileNames);
			string [] dirNames = Directory.GetDirectories(path);
			foreach(string dirName in dirNames)
				WipeMessages(dirName);
		}

		/// <summary>
		/// Rollback for a cancelled transfer: removes the files written so far. The database was
		/// not wiped on that path, so the bodies are still there.
		/// </summary>
		private void rbbw_DoWork(object sender, DoWorkEventArgs e)
		{
			string connectionStr = serverSettings.ConnectionString;
			SqliteConnection conn = new SqliteConnection(connectionStr);
			conn.Open();
			try
			{
				this.WipeMessages(serverSettings.UsersPath);
			}
			finally
			{
				conn.Close();
			}
		}
	}
}
