/*
 * Restores a backup made by BackupManager for the same BackupItem. The database is restored first,
 * from the .bak file named after the item's label. Then the _users and _outbox subfolders of the
 * item's folder are copied back over the configured users and outbox paths. Progress goes to the
 * optional log delegate, and an exception in any step stops the remaining steps.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
	public class RestoreManager
	{
		private IServerSettings serverSettings = new XmlServerSettings();
		private BackupItem backupItem = null;
		private UpdateLogDelegate updateLog = null;
		private String folderName = "";
		#region Constructors
		public RestoreManager(BackupItem backupItem, UpdateLogDelegate updateLog)
		{
			this.backupItem = backupItem;
			// Using += on the null field simply assigns, so passing null leaves logging off, a
			// case AddToLog checks for.
			this.updateLog += updateLog;
			folderName = backupItem.GetFullPath();
		}
		#endregion
		#region Restore Staff
		private void AddToLog(string str)
		{
			if (updateLog != null)
				updateLog(this, str);
		}

		public  void DoRestore()
		{
			AddToLog("Starting database restore");
			RestoreDatabase();
			AddToLog("Database restore was successful");
			AddToLog("Starting restore of user folders");
			CopyUsersFolder();
			AddToLog("User folders restore was successful");
			AddToLog("Starting restore of outbox");
			CopyOutbox();
			AddToLog("Outbox have been restored");
			AddToLog("Restore successfully completed");
		}

		private void CopyOutbox()
		{
			String sourcePath = this.folderName + @"\_outbox\";
			String destPath = serverSettings.OutboxPath;

			CopyDirectory(sourcePath, destPath);
		}

		private void CopyUsersFolder()
		{			
			String sourcePath = this.folderName + @"\_users\";
			String destPath = serverSettings.UsersPath;

			CopyDirectory(sourcePath, destPath);
		}

		/// <summary>
		/// Copies in the reverse direction from the backup. Backup files overwrite live files of
		/// the same name, while live files absent from the backup are kept, so the restored folders
		/// are a merge rather than an exact copy.
		/// </summary>
		private void CopyDirectory(string srcDirectory, string destDirectory)
		{
			if (!Directory.Exists(destDirectory))
				Directory.CreateDirectory(destDirectory);
			String [] files = Directory.GetFiles(srcDirectory);
			AddToLog(String.Format("Copying {0} files from {1}", files.Length, srcDirectory));
			foreach(String s in files)			
			{				
				string fileName = System.IO.Path.GetFileName(s);
				string destFile = destDirectory + @"\" + fileName;
				File.Copy(s, destFile, true);
			}
			String [] dirs = Directory.GetDirectories(srcDirectory);
			foreach(String s in dirs)
			{
				string dirName = System.IO.Path.GetFileName(s);
				string destDir = destDirectory + @"\" + dirName + @"\";
				CopyDirectory(s + @"\", destDir);
			}
		}

		private void RestoreDatabase()
		{
			// The connection goes to master, so this connection does not hold the database being
			// restored.
			SqlConnection conn = new SqlConnection(MakeConnectionString(serverSettings.ConnectionString));			
			conn.Open();
			try
			{
				String fileNameBak = MakeBackupDbFileName();
				// The target database is fixed in the command text; only the file name is passed
				// as a parameter.
				String strCommand = "RESTORE DATABASE MailServerData FROM DISK=@disk";
				SqlCommand cmd = new SqlCommand(strCommand, conn);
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
			// Must match the name BackupManager produced, so the item's date and version must be
			// those of the backup being restored.
			return "MailServerData " + backupItem.ToString() + ".bak";
		}

		private string MakeConnectionString(string connString)
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connString);
			builder.InitialCatalog = "master";
			return builder.ToString();
		}
		#endregion

	}	
}
