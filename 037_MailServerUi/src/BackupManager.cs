/*
 * Backs up the mail server for one BackupItem. DoBackup first runs a SQL Server BACKUP of the
 * database, then copies the users folder and the outbox from the paths in the server settings into
 * subfolders of the item's folder. Each step reports progress through the optional log delegate.
 * An exception in any step stops the steps after it, which can leave a partial backup behind.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
	public class BackupManager
	{
		/// <summary>
		/// Supplies the connection string and the users and outbox paths that are copied.
		/// </summary>
		private IServerSettings serverSettings = new XmlServerSettings();
		private UpdateLogDelegate updateLog = null;
		private BackupItem backupItem = null;
		private String folderName = "";
		#region Constructors
		public BackupManager(BackupItem backupItem, UpdateLogDelegate updateLog)
		{
			this.backupItem = backupItem;
			this.updateLog += updateLog;
			// Computed once here, so later changes to the item's root path, date or version do not
			// move the destination folders.
			folderName = backupItem.GetFullPath();
		}
		#endregion
		#region Backup Stuff
		private void AddToLog(string str)
		{
			if (updateLog != null)
				updateLog(this, str);
		}

		public  void DoBackup()
		{
			AddToLog("Starting database backup");
			BackupDatabase();
			AddToLog("Database backup was successful");
			AddToLog("Starting backup of user folders");
			CopyUsersFolder();
			AddToLog("User folders backup was successful");
			AddToLog("Starting backup of the Outbox");
			CopyOutbox();
			AddToLog("Backup successfully completed");
		}
		private void CopyUsersFolder()
		{
			String sourcePath = serverSettings.UsersPath;
			String destPath = this.folderName + @"\_users\";

			CopyDirectory(sourcePath, destPath);
		}

		private void CopyOutbox()
		{			
			String sourcePath = serverSettings.OutboxPath;
			String destPath = this.folderName + @"\_outbox\";

			CopyDirectory(sourcePath, destPath);
		}

		private void CopyDirectory(string srcDirectory, string destDirectory)
		{
			// Recursively mirrors srcDirectory into destDirectory, creating folders as needed and
			// overwriting files of the same name. Files already in the destination that are absent
			// from the source are left in place.
			if (!Directory.Exists(destDirectory))
				Directory.CreateDirectory(destDirectory);
			String[] files = Directory.GetFiles(srcDirectory);
			AddToLog(String.Format("Copying {0} files from {1}", files.Length, srcDirectory));
			foreach(String s in files)
			{
				string fileName = System.IO.Path.GetFileName(s);
				string destFile = destDirectory + @"\" + fileName;
				File.Copy(s, destFile, true);
			}
			String[] dirs = Directory.GetDirectories(srcDirectory);
			foreach(String s in dirs)
			{
				string dirName = System.IO.Path.GetFileName(s);
				string destDir = destDirectory + @"\" + dirName + @"\";
				CopyDirectory(s + @"\", destDir);
			}
		}

		private void BackupDatabase()
		{
			// The connection targets master rather than the mail database itself.
			SqlConnection conn = new SqlConnection(MakeConnectionString(serverSettings.ConnectionString));			
			conn.Open();
			try
			{
				String fileNameBak = MakeBackupDbFileName();
				// A file with the same name is removed first, and WITH INIT also overwrites any
				// backup sets already in the target file.
				if (File.Exists(fileNameBak))
					File.Delete(fileNameBak);
				String strCommand = "BACKUP DATABASE MailServerData TO DISK=@disk WITH INIT";
				SqlCommand cmd = new SqlCommand(strCommand, conn);
				// The file name is passed as a parameter rather than being spliced into the SQL
				// text.
				cmd.Parameters.AddWithValue("@disk", fileNameBak);
				cmd.ExecuteNonQuery();
			}
			finally
			{
				conn.Close();
			}
		}

		private string MakeBackupDbFileName()
		{						
			// The name embeds the backup label, so version 2 yields a name ending in " (2).bak".
			// RestoreManager builds the same name to find the file.
			return "MailServerData " + backupItem.ToString() + ".bak";
		}

		private string MakeConnectionString(string connString)
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connString);
			// Only the catalog is replaced; the server, credentials and other options from the
			// configured string are kept.
			builder.InitialCatalog = "master";
			return builder.ToString();
		}
		#endregion

	}
}
