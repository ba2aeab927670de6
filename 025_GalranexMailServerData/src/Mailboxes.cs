using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using Galranex.MailServer.Utils;
using Galranex.Internet;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Db;

namespace Galranex.MailServer.Data
{
    /// <summary>
    /// Mailbox database access layer.
    /// </summary>
    public static class Mailboxes
    {
        private static readonly Galranex.MailServer.Settings.XmlServerSettings serverSettings = new XmlServerSettings(true);
        private static readonly object theLock = new object();
        private static readonly bool suppressEightBit = false;

		/// <summary>
		/// Creates MailBoxID - the key used in the database mailbox handling
		/// </summary>
		/// <param name="userFolder">Path to mailbox</param>
		/// <returns>MailboxID</returns>
		public static string MakeMailboxId(string userFolder)
		{
            // let's replace \\ with \;
            string modFolder = userFolder.Replace('/', '\\');
            for (; modFolder.Contains(@"\\"); modFolder = modFolder.Replace(@"\\", @"\"));

			// We do not want any spaces or concrete full path descriptor (eg. c:\) or share (\\) to be a part of the key...
			string[] folders = modFolder.Split('\\');
			List<string> parts = new List<string>();
			foreach (string part in folders)
			{
				if (part != "")
				{
					parts.Add(part.ToLower().Trim());
				}
			}
			int index = parts.IndexOf("_users");
            if (index == -1)
            {
                index = parts.IndexOf("_shared");
                if (index == -1)
                {
                    throw new Exception(
                        "Users folder name must contain '_users' or '_shared'");
                }
            }

            // Now just put all the parts and join them together...
			StringBuilder sb = new StringBuilder();
			for (int i=index+1; i<parts.Count; i++) sb.Append("_"+parts[i]);
			return sb.Replace(' ','_').ToString();
		}

		/// <summary>
		/// Creates a value for mailbox UIDL validity.
		/// </summary>
		/// <param name="folderName">Folder of the mail account mailbox</param>
		/// <returns>New UIDL validity value for this mailbox</returns>
		private static int GetInitialUidValidity(string folderName)
		{
			string timeRepr = Directory.GetCreationTimeUtc(folderName).ToBinary().ToString();
			string lastSix = timeRepr.Substring(timeRepr.Length-6,6);
			return Convert.ToInt32(lastSix);
		}
        /// <summary>
        /// Switch mail storage from Database to FileSystem
        /// </summary>
        /// <param name="connString">Database connection  string</param>
        public static void SwitchToFileSystem(string connString)
        {
            SqliteConnection conn = new SqliteConnection(connString);
            conn.Open();
            try
            {
                string sql = "UPDATE MailboxData SET Data=''";
                using (SqliteCommand cmd = new SqliteCommand(sql, conn))
                {
                    cmd.ExecuteNonQuery();
                }
                serverSettings.UseFileSystem = true;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Creates a new mailbox for a user.
        /// </summary>
        /// <param name="userFolder">Mailbox root folder</param>
        /// <param name="conn">Connection to use</param>
		private static void CreateMailbox(string userFolder, DbConnection conn)
		{
			int uidValidity = GetInitialUidValidity(userFolder);
			string mailboxId = MakeMailboxId(userFolder);
			string cmdString = "INSERT INTO MailboxInfo (MailboxID, UidlValidity, UidNext) VALUES (@MailboxID, @UidValidity, @UidNext)";

			using (DbCommand cmd = conn.CreateCommand())
			{
                cmd.CommandText = cmdString;
				DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
				DbUtils.AddParameter(cmd, "@UidValidity", uidValidity);
				DbUtils.AddParameter(cmd, "@UidNext", 1);
                cmd.ExecuteNonQuery();
                if(!Directory.Exists(userFolder)) IOUtils.CreateDirectory(userFolder);
            }
        }

        /// <summary>
        /// Creates a new mailbox for a user.
        /// </summary>
        /// <param name="userFolder">Mailbox root folder</param>
        /// <param name="conn">Connection to use</param>
        private static async Task CreateMailboxAsync(string userFolder, DbConnection conn)
        {
            int uidValidity = GetInitialUidValidity(userFolder);
            string mailboxId = MakeMailboxId(userFolder);
            string cmdString = "INSERT INTO MailboxInfo (MailboxID, UidlValidity, UidNext) VALUES (@MailboxID, @UidValidity, @UidNext)";

            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = cmdString;
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                DbUtils.AddParameter(cmd, "@UidValidity", uidValidity);
                DbUtils.AddParameter(cmd, "@UidNext", 1);
                await cmd.ExecuteNonQueryAsync();
                if (!Directory.Exists(userFolder)) IOUtils.CreateDirectory(userFolder);
            }
        }

        /// <summary>
        /// Creates a new mailbox for a user.
        /// </summary>
        /// <param name="connString">DB Connection string</param>
        /// <param name="userFolder">Mailbox root folder</param>
        public static void CreateMailbox(string connString, string userFolder)
        {
            lock (theLock)
            {
                DbConnection conn = DbUtils.CreateConnection(connString);
                conn.Open();
                try
                {
                    CreateMailbox(userFolder, conn);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Creates a new mailbox for a user.
        /// </summary>
        /// <param name="connString">DB Connection string</param>
        /// <param name="userFolder">Mailbox root folder</param>
        public static async Task CreateMailboxAsync(string connString, string userFolder)
        {
            DbConnection conn = DbUtils.CreateConnection(connString);
            await conn.OpenAsync();
            try
            {
                await CreateMailboxAsync(userFolder, conn);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
		/// Increments Uidl validity for the user
		/// </summary>
		/// <param name="mailboxId">ID of the mailbox</param>
		/// <param name="conn">Database connection</param>
		private static void ImapIncrementUidValidity(string mailboxId, IDbConnection conn)
		{
			int uidValidity = GetUidlValidity(mailboxId, conn);
			string commandString = "UPDATE MailboxInfo SET UidlValidity=@UidValidity,UidNext=1 WHERE MailboxID=@MailboxID";
            using (IDbCommand cmd = DbUtils.CreateCommand(commandString, conn))
            {
                DbUtils.AddParameter(cmd, "@UidValidity", uidValidity + 1);
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                cmd.ExecuteNonQuery();
            }
		}

		/// <summary>
		/// Resets a mailbox: increments its UIDL validity and removes its message data.
		/// </summary>
		/// <param name="connString">DB Connection string</param>
		/// <param name="userFolder">Mailbox root folder</param>
		public static void ResetMailbox(string connString, string userFolder)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string mailboxId = MakeMailboxId(userFolder);
					ImapIncrementUidValidity(mailboxId, conn);

                    string commandString = "DELETE FROM MailboxData WHERE MailboxID=@MailboxID";
                    using (IDbCommand cmd = DbUtils.CreateCommand(commandString, conn))
                    {
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        cmd.ExecuteNonQuery();
                    }
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Deletes mailbox data for a user from database.
		/// </summary>
		/// <param name="connString">DB Connection string</param>
		/// <param name="userFolder">Mailbox root folder</param>
		public static void DropMailbox(string connString, string userFolder)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string mailboxId = MakeMailboxId(userFolder);
					string cmdString = "DELETE FROM MailboxData WHERE MailboxID=@MailboxID; DELETE FROM MailboxInfo WHERE MailboxID=@MailboxID";
                    using (IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn))
                    {
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        cmd.ExecuteNonQuery();
                    }
					if(Directory.Exists(userFolder))
					{
						// Delete the hard disk mailbox files
                        IOUtils.WipeDirectory(userFolder);
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Renames a mailbox. This procedure is necessary when the user changes his username.
		/// </summary>
		/// <param name="connString">Db connection string</param>
		/// <param name="oldUserFolder">Mail user's old folder</param>
		/// <param name="newUserFolder">Mail user's new folder</param>
		public static void RenameMailbox(string connString, string oldUserFolder, string newUserFolder)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string oldMailboxId = MakeMailboxId(oldUserFolder);
					string newMailboxId = MakeMailboxId(newUserFolder);
                    string sql = "UPDATE MailboxInfo SET MailboxID=@NewMailboxID WHERE MailboxID=@OldMailboxID;UPDATE MailboxData SET MailboxID=@NewMailboxID WHERE MailboxID=@OldMailboxID";
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@NewMailboxID", newMailboxId);
                        DbUtils.AddParameter(cmd, "@OldMailboxID", oldMailboxId);
                        cmd.ExecuteNonQuery();
                    }
                    if (Directory.Exists(oldUserFolder))
                    {
                        foreach (string sub in Directory.GetDirectories(oldUserFolder, "*", SearchOption.AllDirectories))
                        {
                            string newSub = Path.Combine(newUserFolder, sub.Substring(oldUserFolder.Length).TrimStart('\\', '/'));
                            using (IDbCommand subCmd = DbUtils.CreateCommand(sql, conn))
                            {
                                DbUtils.AddParameter(subCmd, "@NewMailboxID", MakeMailboxId(newSub));
                                DbUtils.AddParameter(subCmd, "@OldMailboxID", MakeMailboxId(sub));
                                subCmd.ExecuteNonQuery();
                            }
                        }
                    }
                    Directory.Move(StringUtils.NormalizePath(oldUserFolder, false), StringUtils.NormalizePath(newUserFolder,false));
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Moves a message to another user's mailbox
		/// </summary>
		/// <param name="connString">Db connection string</param>
		/// <param name="oldUserFolder">Mail user's old folder</param>
		/// <param name="newUserFolder">Mail user's new folder</param>
		/// <param name="uidl">Message ID</param>
		public static void MoveMessage(string connString, string oldUserFolder, string newUserFolder, string uidl)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string oldMailboxId = MakeMailboxId(oldUserFolder);
					string newMailboxId = MakeMailboxId(newUserFolder);
                    string sql = "UPDATE MailboxData SET MailboxID=@NewMailboxID WHERE MailboxID=@OldMailboxID AND UIDL=@UIDL";
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@NewMailboxID", newMailboxId);
                        DbUtils.AddParameter(cmd, "@OldMailboxID", oldMailboxId);
                        DbUtils.AddParameter(cmd, "@UIDL", uidl);
                        cmd.ExecuteNonQuery();
                    }

                    string oldPath = StringUtils.NormalizePath(oldUserFolder + "\\" + uidl + ".eml", true).Replace("/Inbox/", "/INBOX/");
                    string newPath = StringUtils.NormalizePath(newUserFolder + "\\" + uidl + ".eml", true).Replace("/Inbox/", "/INBOX/");
                    if (File.Exists(oldPath))
					{
                        File.Move(oldPath,newPath);
                    }
				}
				finally
				{
					conn.Close();
				}
			}
		}

        /// <summary>
        /// Returns a list of all RecNos for a mailbox
        /// </summary>
        /// <param name="conn">DB Connection</param>
        /// <param name="userFolder">A user's mailbox root</param>
        /// <returns>List of all RecNos for the mailbox</returns>
        public static List<int> GetAllRecNosForMailbox(IDbConnection conn, string userFolder)
        {
            List<int> recNos = new List<int>();
            string mailboxId = MakeMailboxId(userFolder);
            string sql = "SELECT RecNo FROM MailboxData WHERE MailboxID=@MailboxID ORDER BY Received DESC";
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                IDataReader reader = cmd.ExecuteReader();
                try
                {
                    while (reader.Read())
                    {
                        recNos.Add(Convert.ToInt32(reader["RecNo"]));
                    }
                }
                finally
                {
                    reader.Close();
                }
            }
            return recNos;
        }

        /// <summary>
        /// Returns a list of all RecNos for a mailbox
        /// </summary>
        /// <param name="connString">DB Connection string</param>
        /// <param name="userFolder">A user's mailbox root</param>
        /// <returns>List of all RecNos for the mailbox</returns>
        public static List<int> GetAllRecNosForMailbox(string connString, string userFolder)
        {
            lock (theLock)
            {
                IDbConnection conn = DbUtils.CreateConnection(connString);
                conn.Open();
                try
                {
                    return GetAllRecNosForMailbox(conn, userFolder);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Retrieves message data from mailbox using a current db connection
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="recNo"></param>
        /// <returns></returns>
        public static MessageInformation GetMessageData(IDbConnection conn, int recNo)
        {
            lock (theLock)
            {
                string sql = "SELECT Uid, Uidl, Received, Size, Seen, Answered, Flagged, Deleted, Draft, Recent, Headers " +
                    "FROM MailboxData WHERE RecNo=@RecNo ORDER BY Uid";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@RecNo", recNo);
                    IDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        if (reader.Read())
                        {
                            return new MessageInformation
                            {
                                RecNo = recNo,
                                Uid = Convert.ToInt32(reader["Uid"]),
                                Uidl = Convert.ToString(reader["Uidl"]).Trim(),
                                Received = Convert.ToDateTime(reader["Received"]),
                                Size = Convert.ToInt64(reader["Size"]),
                                Seen = Convert.ToBoolean(reader["Seen"]),
                                Answered = Convert.ToBoolean(reader["Answered"]),
                                Flagged = Convert.ToBoolean(reader["Flagged"]),
                                Deleted = Convert.ToBoolean(reader["Deleted"]),
                                Draft = Convert.ToBoolean(reader["Draft"]),
                                Recent = Convert.ToBoolean(reader["Recent"]),
                                Headers = Convert.ToString(reader["Headers"]).Trim()
                            };
                        }
                        return null;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Removes all mailboxes for the user from the database
        /// </summary>
        /// <param name="userFolder">User's mailbox folder</param>
        /// <param name="conn">Database connection</param>
        private static void DropMailboxes(string userFolder, IDbConnection conn)
		{
			string mailboxId = MakeMailboxId(userFolder);
			string sql = "DELETE FROM MailboxData WHERE MailboxID=@MailboxID; DELETE FROM MailboxInfo WHERE MailboxID=@MailboxID";
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                cmd.CommandTimeout = 300;
                cmd.ExecuteNonQuery();
            }
			if(Directory.Exists(userFolder))
			{
				string[] folders = Directory.GetDirectories(userFolder);
				foreach(string folder in folders) DropMailboxes(folder, conn);
			}
		}

		/// <summary>
		/// Finds all files that do not belong to the message store
		/// </summary>
		/// <param name="connString">DB connection string</param>
		/// <param name="userFolder">User mailbox root</param>
		/// <returns>List of file names that are not in the database</returns>
		private static async Task<List<string>> GetOrphansAsync(string connString, string userFolder)
		{
			List<string> orphans = new List<string>();
            DbConnection conn = DbUtils.CreateConnection(connString);
            await conn.OpenAsync();
			try
			{
				string[] files = Directory.GetFiles(userFolder, "*.eml");
				string mailboxId = MakeMailboxId(userFolder);
                foreach (string fileName in files)
                {
                    string uidl = Path.GetFileNameWithoutExtension(fileName);
                    if (!await RegisteredInDatabaseAsync(conn, mailboxId, uidl))
                    {
                        orphans.Add(fileName);
                    }
                }
                return orphans;
			}
			finally
			{
				conn.Close();
			}
        }

		/// <summary>
		/// Deletes all files from mailbox, that have no entries in the database.
		/// </summary>
		/// <param name="connString">DB connection string</param>
		/// <param name="userFolder">User mailbox root</param>
		/// <returns>Number of orhans removed</returns>
		public static async Task<int> DeleteOrphansAsync(string connString, string userFolder)
		{
			List<string> orphans = await GetOrphansAsync(connString, userFolder);
			int count = 0;
			foreach(string fileName in orphans)
			{
				if(File.Exists(fileName))
				{
					try
					{
						File.Delete(fileName);
						count++;
					}
					catch
					{
						// ignored
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Returns flags from X-AMS-FLAGS header of the file data
		/// </summary>
		/// <param name="data">File data containing X-AMS-FLAGS header</param>
		/// <returns>Flags</returns>
		private static string GetFlags(string data)
		{
			using (StringReader reader = new StringReader(data))
			{
				string flags = "";
				while (true)
				{
					string str = reader.ReadLine();
					if (str == "" || str == null)
					{
						break;
					}
					if (str.ToUpper().StartsWith("X-AMS-FLAGS:"))
					{
						flags = str.Replace("X-AMS-FLAGS:", "").Trim();
						break;
					}
				}
				return flags;
			}
		}

		/// <summary>
		/// Sets flags for a newly re-indexed message
		/// </summary>
		/// <param name="connString">DB connection string</param>
		/// <param name="userFolder">User mailbox root</param>
		/// <param name="uid">UID of the message</param>
		/// <param name="flags">Flags to be set</param>
		private static void SetFlags(string connString, string userFolder, int uid, string flags)
		{
			IDbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();
			try
			{
				string[] fl = flags.Split(new char[] {'#'}, StringSplitOptions.RemoveEmptyEntries);
				foreach(string f in fl)
				{
					if(f == "A")
					{
						SetAnsweredFlag(conn, userFolder, uid, true);
					}
					else if(f == "D")
					{
						SetDeletedFlag(conn, userFolder, uid, true);
					}
					else if (f == "Dr")
					{
						SetDraftFlag(conn, userFolder, uid, true);
					}
					else if (f == "F")
					{
						SetFlaggedFlag(conn, userFolder, uid, true);
					}
					else if (f == "R")
					{
						SetRecentFlag(conn, userFolder, uid, true);
					}
					else if (f == "S")
					{
						SetSeenFlag(conn, userFolder, uid, true);
					}
				}
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Reindexes a mailbox
		/// </summary>
		/// <param name="connString">DB connection string</param>
		/// <param name="userFolder">User mailbox root</param>
		/// <param name="tryFlags">Should try to retrieve flags from X-AMS-FLAGS: header</param>
		/// <returns>Number of messages reindexed</returns>
		public static async Task<int> ReindexMailboxAsync(string connString, string userFolder, bool tryFlags=false)
		{
			List<string> orphans = await GetOrphansAsync(connString, userFolder);
			if(orphans.Count > 0)
			{
				foreach(string fileName in orphans)
				{
					string data = File.ReadAllText(fileName);
					FileInfo fi = new FileInfo(fileName);
					DateTime dt = fi.CreationTime;
					string uidl = Path.GetFileNameWithoutExtension(fileName);
					int uid = PutToMailboxDb(connString, userFolder, uidl, dt, data);
					if(tryFlags)
					{
						string flags = GetFlags(data);
						if(flags != "")
						{
							SetFlags(connString, userFolder, uid, flags);
						}
					}
				}
			}
			return orphans.Count;
		}

		/// <summary>
		/// For IMAP: changes Uidl validity value
		/// </summary>
		/// <param name="connString">Connection to mail</param>
		/// <param name="userFolder">User's mail folder</param>
		public static void ChangeUidValidity(string connString, string userFolder)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string mailboxId = MakeMailboxId(userFolder);
					ImapIncrementUidValidity(mailboxId, conn);
					int lastUid = ResetUids(conn, mailboxId);
					SetNextUid(mailboxId, lastUid+1, conn);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		private static void AddSubfoldersForShare(int userRecNo, string folder, List<string> shares)
		{
			string[] subfolders = Directory.GetDirectories(folder);
			foreach(string subfolder in subfolders)
			{
				SharedFolderRights rights = new SharedFolderRights(subfolder);
				rights.Load();
				RightsRecord uzRights = rights.GetRightsRecord(userRecNo);
				if(uzRights != null)
				{
					if(uzRights.ListRight)
					{
						shares.Add(subfolder);
					}
				}
				AddSubfoldersForShare(userRecNo, subfolder, shares);
			}
		}

		/// <summary>
		/// Returns a list of shared mailboxes the user has access to (not access rights to subfolders). 
		/// </summary>
		/// <param name="sharedPath">Path to the share root</param>
		/// <param name="userRecNo">User's record number</param>
		/// <returns>List of folders</returns>
		public static List<string> GetSharedFoldersForUser(string sharedPath, int userRecNo)
		{
			List<string> shares = new List<string>();
			string[] folders = Directory.GetDirectories(sharedPath);
			foreach(string folder in folders)
			{
				SharedFolderRights rights = new SharedFolderRights(folder);
				rights.Load();
				RightsRecord uzRights = rights.GetRightsRecord(userRecNo);
				if(uzRights != null)
				{
					if(uzRights.ListRight)
					{
						shares.Add(folder);
					}
				}
				// Try to add subfolders too
				AddSubfoldersForShare(userRecNo, folder, shares);
			}
			// Remove the share root from the path
			for(int i=0; i<shares.Count; i++)
			{
                shares[i] = RemoveSharePath(shares[i], sharedPath);
			}
			return shares;
		}

		/// <summary>
		/// Removes the share root from a folder path, collapsing doubled backslashes first
		/// </summary>
		/// <param name="path">Folder path</param>
		/// <param name="sharedPath">Path to the share root</param>
		/// <returns>Path relative to the share root</returns>
		private static string RemoveSharePath(string path, string sharedPath)
		{
			string root = sharedPath;
			while (root.Contains(@"\\"))
			{
				root = root.Replace(@"\\", @"\");
			}
			string result = path;
			while (result.Contains(@"\\"))
			{
				result = result.Replace(@"\\", @"\");
			}
			return result.Replace(root, "");
		}

		/// <summary>
		/// Sets new UIDs for a mailbox and returns new UidNext value
		/// </summary>
		/// <param name="conn">DB Connection</param>
		/// <param name="mailboxId">Mailbox ID</param>
		/// <returns>New UidNext value</returns>
		private static int ResetUids(IDbConnection conn, string mailboxId)
		{
			List<int> recNos = GetRecNos(conn, mailboxId);
			int uid = 0;
			for(int i=0; i<recNos.Count; i++)
			{
				uid++;
				SetNewUid(conn, recNos[i], uid);
			}
			return uid;
		}

		/// <summary>
		/// Sets a new uid for a message
		/// </summary>
		/// <param name="conn">DB Connection</param>
		/// <param name="recNo">Record number of the message</param>
		/// <param name="newUid">New uid</param>
		private static void SetNewUid(IDbConnection conn, int recNo, int newUid)
		{
			string sql = "UPDATE MailboxData SET Uid=@Uid WHERE RecNo=@RecNo";
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@Uid", newUid);
                DbUtils.AddParameter(cmd, "@RecNo", recNo);
                cmd.ExecuteNonQuery();
            }
		}

		/// <summary>
		/// Returns a list of all record numbers ordered by Uid
		/// </summary>
		/// <param name="conn">DB Database connection</param>
		/// <param name="mailboxId">Mailbox</param>
		/// <returns>The list</returns>
		private static List<int> GetRecNos(IDbConnection conn, string mailboxId)
		{
			List<int> recNos = new List<int>();
			string sql = "SELECT RecNo FROM MailboxData WHERE MailboxID=@MailboxID ORDER BY Uid";
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                IDataReader reader = cmd.ExecuteReader();
                try
                {
                    while (reader.Read())
                    {
                        int recNo = Convert.ToInt32(reader["RecNo"]);
                        recNos.Add(recNo);
                    }
                    return recNos;
                }
                finally
                {
                    reader.Close();
                }
            }
		}

		/// <summary>
		/// Verifies wether a message was stored in the mailbox database
		/// </summary>
		/// <param name="conn">DB connection</param>
		/// <param name="mailboxId">Mailbox ID</param>
		/// <param name="uidl">Message UIDL</param>
		/// <returns>TRUE if in database</returns>
		private static async Task<bool> RegisteredInDatabaseAsync(DbConnection conn, string mailboxId, string uidl)
		{
			string cmdString = "SELECT Count(RecNo) FROM MailboxData WHERE Uidl=@Uidl AND MailboxID=@MailboxID";
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = cmdString;
                DbUtils.AddParameter(cmd, "@Uidl", uidl);
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                int count = Convert.ToInt32(await cmd.ExecuteScalarAsync());
                return count > 0;
            }
		}

		/// <summary>
		/// Checks that a sort expression holds only column names and separators
		/// </summary>
		/// <param name="expression">Sorting expression</param>
		/// <returns>TRUE if the expression may be put into an ORDER BY clause</returns>
		private static bool IsSafeSortExpression(string expression)
		{
			foreach (char c in expression)
			{
				if (!char.IsLetterOrDigit(c) && c != '_' && c != ' ' && c != ',' && c != '.' && c != '[' && c != ']') return false;
			}
			return true;
		}

		/// <summary>
		/// Returns sorted messages uids of a mailbox
		/// </summary>
		/// <param name="connString">DB connection string</param>
		/// <param name="userFolder">User mailbox root</param>
		/// <param name="sortExpression">Sorting expression</param>
		/// <param name="sortDirection">Sort direction: asc or desc</param>
		/// <returns>List of uids sorted ascending</returns>
		public static List<int> GetSortedUidList(string connString, string userFolder, string sortExpression, string sortDirection)
		{
			IDbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();
			try
			{
				List<int> uids = new List<int>();
				string mailboxId = MakeMailboxId(userFolder);
				StringBuilder sql = new StringBuilder("SELECT Uid FROM MailboxData WHERE MailboxID=@MailboxID");
				if (!string.IsNullOrEmpty(sortExpression) && IsSafeSortExpression(sortExpression))
				{
					sql.Append(" ORDER BY "+sortExpression);
					if(!string.IsNullOrEmpty(sortDirection) && sortDirection.ToLower().StartsWith("desc")) sql.Append(" DESC");
				}
				else sql.Append(" ORDER BY Received DESC");
				using (IDbCommand cmd = DbUtils.CreateCommand(sql.ToString(), conn))
                {
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    IDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            uids.Add(Convert.ToInt32(reader["Uid"]));
                        }
                        return uids;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Cleans up all the mailboxes (intensive operation) 
		/// </summary>
		/// <param name="connString">DB connection string</param>
		/// <param name="rootFolder">Root path (mailbox folder root)</param>
		public static void WipeAllMailboxes(string connString, string rootFolder)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					DropMailboxes(rootFolder, conn);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Cleans up all the mailboxes (intensive operation) 
		/// </summary>
		/// <param name="conn">DB Database connection</param>
		/// <param name="rootFolder">Root path (mailbox folder root)</param>
		public static void WipeAllMailboxes(IDbConnection conn, string rootFolder)
		{
			lock (theLock)
			{
				DropMailboxes(rootFolder, conn);
			}
		}

		/// <summary>
		/// Picks the Sql Lite db file name from the full connection string
		/// </summary>
		/// <param name="connString">Full connection string</param>
		/// <returns>File path or empty string, if not found</returns>
		private static string PickFileName(string connString)
		{
			int pos = connString.IndexOf("Data Source=");
			if (pos > -1)
			{
				string rest = connString.Substring(pos + 12);
				int end = rest.IndexOf(';');
				return (end > -1 ? rest.Substring(0, end) : rest).Trim();
			}
			return "";
		}

		/// <summary>
		/// Drops a MailServerData database
		/// </summary>
		/// <param name="connString">DB Connection string</param>
		/// <param name="sql">Determines whether the database is a SQL one (vs. SQLite)</param>
		public static void DropMailServerDataDb(string connString, bool sql)
		{
			lock (theLock)
			{
                if (sql)
                {
                    SqlConnectionStringBuilder sqlConnStr = new SqlConnectionStringBuilder(connString);
                    sqlConnStr.InitialCatalog = "";
                    SqlConnection conn = new SqlConnection(sqlConnStr.ToString());
                    conn.Open();
                    try
                    {
                        string cmdString = "DROP DATABASE MailServerData";
                        SqlCommand cmd = new SqlCommand(cmdString, conn);
                        cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
                else
                {
                    try
                    {
                        string fileName = PickFileName(connString);
                        if (fileName != "" && File.Exists(fileName))
                        {
                            File.Delete(fileName);
                        }
                    }
                    catch
                    {
                    }
                }
			}
		}

        /// <summary>
        /// Backs up the database on SQL Server 2005/2008
        /// </summary>
        /// <param name="connString">Database connection string</param>
        /// <param name="destFolder">Destination folder for backup file</param>
        public static void BackupDatabase(string connString, string destFolder)
        {
            if (DbUtils.DbType.Equals("sql"))
            {
                lock (theLock)
                {
                    SqlConnection conn = new SqlConnection(connString);
                    conn.Open();
                    try
                    {
                        string destName = destFolder + "\\MailServerData.bak";
                        if (File.Exists(destName)) File.Delete(destName);
                        string cmdString = "BACKUP DATABASE MailServerData TO DISK=@DestName";
                        SqlCommand cmd = new SqlCommand(cmdString, conn);
                        cmd.Parameters.AddWithValue("@DestName", destName);
                        cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Performs database shrinking
        /// </summary>
        /// <param name="connString">Database connection string</param>
        public static void ShrinkDatabase(string connString)
        {
            if (DbUtils.DbType.Equals("sql"))
            {
                lock (theLock)
                {
                    SqlConnection conn = new SqlConnection(connString);
                    conn.Open();
                    try
                    {
                        string cmdString = "DBCC SHRINKDATABASE(N'MailServerData' )";
                        SqlCommand cmd = new SqlCommand(cmdString, conn);
                        cmd.CommandTimeout = 10 * 60 * 1000;
                        cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                lock (theLock)
                {
                    SqliteConnection conn = new SqliteConnection(connString);
                    conn.Open();
                    try
                    {
                        string cmdString = "VACUUM;";
                        SqliteCommand cmd = new SqliteCommand(cmdString, conn);
                        cmd.CommandTimeout = 10 * 60 * 1000;
                        cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
        }

		/// <summary>
		/// Creates a MailServerData database
		/// </summary>
		/// <param name="connString">DB Connection string</param>
		/// <param name="rootFolder">Database files target folder</param>
		/// <param name="templatesFolder">Database templates folder</param>
		/// <param name="switching">Argument determining if we need to create a database because of switch</param>
		public static void CreateMailServerDataDb(string connString, string rootFolder, string templatesFolder, bool switching)
		{
			lock (theLock)
			{
                if (DbUtils.DbType.Equals("sql") || switching)
                {
                    // Copy the database files to the root folder, if they are not there
                    string databaseConnString = connString;
                    SqlConnectionStringBuilder conStr = new SqlConnectionStringBuilder(connString);
                    if (conStr.InitialCatalog != "")
                    {
                        conStr.InitialCatalog = string.Empty;
                        databaseConnString = conStr.ToString();
                    }
                    string mdfName = rootFolder + "MailServerData.mdf";
                    string logName = rootFolder + "MailServerData_log.ldf";

                    SqlConnection conn = new SqlConnection(databaseConnString);
                    conn.Open();
                    try
                    {
                        SqlCommand cmd = new SqlCommand();
                        cmd.Connection = conn;
                        cmd.CommandText = "SELECT COUNT(*) FROM master.dbo.sysdatabases WHERE NAME='MailServerData'";
                        int count = Convert.ToInt32(cmd.ExecuteScalar());
                        if (count == 0)
                        {
                            File.Copy(templatesFolder + "MailServerData.mdf", mdfName, true);
                            File.Copy(templatesFolder + "MailServerData_log.ldf", logName, true);
                            cmd.CommandText = "CREATE DATABASE [MailServerData] ON (NAME='Database', FILENAME='" + mdfName + "') LOG ON (NAME='Database_Log', FILENAME='" + logName + "') FOR ATTACH";
                            cmd.ExecuteNonQuery();
                        }
                    }
                    finally
                    {
                        conn.Close();
                    }

                    DbUtils.CatchUp(connString);
                }
                else
                {
                    // NOP for SQLITE
                }
            }
		}

        /// <summary>
        /// Creates a SQLite database
        /// </summary>
        /// <param name="targetFolder">Database files target folder</param>
        /// <param name="templatesFolder">Database templates folder</param>
        /// <param name="created">Marks if the databse has been created</param>
        public static void CreateSQLiteDatabase(string targetFolder, string templatesFolder, ref bool created)
        {
            string fileName = targetFolder + "MailServerData.db";
            if (!File.Exists(fileName))
            {
                string sourceFileName = templatesFolder + "/MailServerData.s3db";
                File.Copy(sourceFileName, fileName, true);
                created = true;
            }
            else created = false;
        }

		private static void client_AddToLog(object sender, Galranex.Internet.ClientBase.LogEventArgs e)
		{
			System.Diagnostics.Debug.WriteLine(e.data);
		}

		/// <summary>
		/// Returns the next UID value for the mailbox with the specified ID
		/// </summary>
		/// <param name="mailboxId">ID of the mailbox</param>
		/// <param name="conn">DB Connection</param>
		/// <returns></returns>
		private static int GetNextUid(string mailboxId, IDbConnection conn)
		{
            string sql = "SELECT UidNext FROM MailboxInfo WHERE MailboxID=@MailboxID";
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                object val = cmd.ExecuteScalar();
                if (val == null || val == DBNull.Value) return 0;
                return Convert.ToInt32(val);
            }
		}

		/// <summary>
		/// Sets the UID for a mailbox to the specified value
		/// </summary>
		/// <param name="mailboxId">The mailbox ID</param>
		/// <param name="nextId">The value to set the UIDNext to</param>
		/// <param name="conn">DB Connection</param>
		private static void SetNextUid(string mailboxId, int nextId, IDbConnection conn)
		{
			string sql = "UPDATE MailboxInfo SET UidNext=@UidNext WHERE MailboxID=@MailboxID";
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@UidNext", nextId);
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                cmd.ExecuteNonQuery();
            }
		}

		/// <summary>
		/// Returns UIDVALIDITY for the specified mailbox
		/// </summary>
		/// <param name="mailboxId"></param>
		/// <param name="conn">DB Connection</param>
		/// <returns></returns>
		private static int GetUidlValidity(string mailboxId, IDbConnection conn)
		{
			string sql = "SELECT UidlValidity FROM MailboxInfo WHERE MailboxID=@MailboxID";
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
		}

		/// <summary>
		/// Returns UIDVALIDITY for the specified mailbox folder
		/// </summary>
		/// <param name="connString"></param>
		/// <param name="userFolder">Mailbox folder</param>
		/// <returns></returns>
		public static int GetUidlValidity(string connString, string userFolder)
		{
			IDbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();
			try
			{
				return GetUidlValidity(MakeMailboxId(userFolder), conn);
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Fixes the MailboxData so that it contains the proper subject and sender as stored in the mail headers.
		/// Should be called and executed once only, because per se this method drops the database contents. 
		/// </summary>
		/// <param name="connString">Database connection string for mail data</param>
		public static void FixMailboxData(string connString)
		{
			lock (theLock)
			{
				SqlServerOptions opt = SqlServerOptions.Create(connString);
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string sql = "SELECT RecNo,Headers FROM MailboxData";
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        IDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                int recNo = Convert.ToInt32(reader["RecNo"]);
                                string headers = Convert.ToString(reader["Headers"]);
                                string subject = "";
                                string from = "";
                                GetSubjectAndFrom(headers, ref subject, ref from);
                                if (subject.Length > 256)
                                {
                                    subject = subject.Substring(0, 256);
                                }
                                if (from.Length > 64)
                                {
                                    from = from.Substring(0, 64);
                                }
                                SqlConnection conn1 = new SqlConnection(connString);
                                conn1.Open();
                                try
                                {
                                    string cmdString = "UPDATE MailboxData SET Subject=@Subject, FromAddr=@FromAddr, SXSubject=@SXSubject, SXFromAddr=@SXFromAddr WHERE RecNo=@RecNo";
                                    using (IDbCommand cmd1 = DbUtils.CreateCommand(cmdString, conn1))
                                    {
                                        DbUtils.AddParameter(cmd1, "@Subject", subject);
                                        DbUtils.AddParameter(cmd1, "@FromAddr", from);
                                        if (opt.UseSoundex)
                                        {
                                            DbUtils.AddParameter(cmd1, "@SXSubject", StringUtils.GetSoundexForSentence(subject));
                                            DbUtils.AddParameter(cmd1, "@SXFromAddr", StringUtils.GetSoundexForSentence(from));
                                        }
                                        else
                                        {
                                            DbUtils.AddParameter(cmd1, "@SXSubject", "");
                                            DbUtils.AddParameter(cmd1, "@SXFromAddr", "");
                                        }
                                        DbUtils.AddParameter(cmd1, "@RecNo", recNo);
                                        cmd1.ExecuteNonQuery();
                                    }
                                }
                                finally
                                {
                                    conn1.Close();
                                }
                            }
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Stores a message in the mailbox database and writes its data to the mailbox.
		/// </summary>
		/// <param name="connString">Database cennection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <returns>UID of the stored message</returns>
		public static int PutToMailbox(string connString, string userFolder, string uidl, DateTime received, string data, bool setSeenFlag = false)
		{
			return PutToMailboxDbAndWrite(connString, userFolder, uidl, received, data, true, setSeenFlag);
		}

		public static int PutToMailboxDb(string connString, string userFolder, string uidl, DateTime received, string data)
		{
			return PutToMailboxDbAndWrite(connString, userFolder, uidl, received, data, false, false);
		}

		/// <summary>
		/// Updates the record received date from IMAP import
		/// </summary>
		/// <param name="connString">Db connection string</param>
		/// <param name="userFolder">User mailbox root</param>
		/// <param name="uidl">Message ID</param>
		/// <param name="received">New received date</param>
		public static void UpdateReceived(string connString, string userFolder, string uidl, DateTime received)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string sql = "UPDATE MailboxData SET Received=@Received WHERE MailboxID=@MailboxID AND UIDL=@UIDL";
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@Received", received);
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        DbUtils.AddParameter(cmd, "@UIDL", uidl);
                        cmd.ExecuteNonQuery();
                    }
				}
				finally
				{
					conn.Close();
				}
			}
		}

        private static string RemoveDoublePeriods(string str)
        {
            StringBuilder sb = new StringBuilder(str);
            sb.Replace("\r\n..\r\n", "\r\n.\r\n");
            return sb.ToString();
        }

        private static void SuppressEightBitMimeItem(MimeItem item, ref bool changesMade)
        {
            foreach (MimeItem sitem in (List<MimeItem>)item.SubItems)
            {
                SuppressEightBitMimeItem(sitem, ref changesMade);
            }

            if (item.ItemEncoding == MimeEncoding.EightBitMime)
            {
                string str = item.UTF8Text;
                item.ItemEncoding = MimeEncoding.Base64;
                item.Text = str;
                changesMade = true;
            }
        }

        private static string SuppressEightBit(string msgBody)
        {
            try
            {
                bool changesMade = false;
                MimeMessage msg = new MimeMessage();
                TextReader reader = new StringReader(msgBody);
                try
                {
                    msg.Read(reader);
                    SuppressEightBitMimeItem(msg.Content, ref changesMade);
                    if (!changesMade) return msgBody;
                    StringBuilder sb = new StringBuilder();
                    TextWriter writer = new StringWriter(sb);
                    try
                    {
                        MimeHeader xcomments = new MimeHeader("X-Comments", "Message structure was modified. 8bit encoded part(s) have been replaced with Base64 encoded versions.");
                        msg.Headers.Add(xcomments);
                        msg.SkipWriteAddresses = true;
                        msg.Write(writer);
                        return sb.ToString();
                    }
                    finally
                    {
                        writer.Close();
                    }
                }
                finally
                {
                    reader.Close();
                }
            }
            catch
            {
                return msgBody;
            }
        }

		/// <summary>
		/// Writes the received data to the mailbox using both the database and the file system.
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User's mailbox folder</param>
		/// <param name="data">Message CRLF.CRLF delimited text</param>
		/// <returns>UID of the stored message</returns>
		private static int PutToMailboxDbAndWrite(string connString, string userFolder, string uidl, DateTime received, string data, bool doWrite, bool setSeenFlag=false)
		{
			lock (theLock)
			{
                if (suppressEightBit)
                {
                    data = SuppressEightBit(data);
                }

				SqlServerOptions opt = SqlServerOptions.Create(connString);

				string mailboxId = MakeMailboxId(userFolder);
				DbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					int uid = GetNextUid(mailboxId, conn);
					if (uid == 0)
					{
						CreateMailbox(userFolder, conn);
						uid = GetNextUid(mailboxId, conn);
					}
					string sql = "INSERT INTO MailBoxData (MailboxID, Uidl, Uid, Received, Size, Seen, Answered, Flagged, Deleted, Draft, Recent, Headers, Subject, FromAddr, SXSubject, SXFromAddr) " +
						"VALUES (@MailboxID, @Uidl, @Uid, @Received, @Size, @Seen, @Answered, @Flagged, @Deleted, @Draft, @Recent, @Headers, @Subject, @FromAddr, @SXSubject, @SXFromAddr)";
					if(!serverSettings.UseFileSystem & doWrite) sql = "INSERT INTO MailBoxData (MailboxID, Uidl, Uid, Received, Size, Seen, Answered, Flagged, Deleted, Draft, Recent, Headers, Subject, FromAddr, Data, SXSubject, SXFromAddr) " +
						"VALUES (@MailboxID, @Uidl, @Uid, @Received, @Size, @Seen, @Answered, @Flagged, @Deleted, @Draft, @Recent, @Headers, @Subject, @FromAddr, @Data, @SXSubject, @SXFromAddr)";

                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        DbUtils.AddParameter(cmd, "@Uidl", uidl);
                        DbUtils.AddParameter(cmd, "@Uid", uid);
                        DbUtils.AddParameter(cmd, "@Received", received);
                        DbUtils.AddParameter(cmd, "@Size", data.Length);
                        DbUtils.AddParameter(cmd, "@Seen", setSeenFlag);
                        DbUtils.AddParameter(cmd, "@Answered", false);
                        DbUtils.AddParameter(cmd, "@Flagged", false);
                        DbUtils.AddParameter(cmd, "@Deleted", false);
                        DbUtils.AddParameter(cmd, "@Draft", false);
                        DbUtils.AddParameter(cmd, "@Recent", true);
                        string headers = StringUtils.GetHeaders(data);
                        DbUtils.AddParameter(cmd, "@Headers", headers);
                        string subject = "";
                        string fromAddr = "";
                        GetSubjectAndFrom(headers, ref subject, ref fromAddr);
                        if (subject.Length > 256)
                        {
                            subject = subject.Substring(0, 256);
                        }
                        if (fromAddr.Length > 64)
                        {
                            fromAddr = fromAddr.Substring(0, 64);
                        }
                        DbUtils.AddParameter(cmd, "@Subject", subject);
                        DbUtils.AddParameter(cmd, "@FromAddr", fromAddr);
                        if (!serverSettings.UseFileSystem & doWrite) DbUtils.AddParameter(cmd, "@Data", data);
                        if (opt.UseSoundex)
                        {
                            DbUtils.AddParameter(cmd, "@SXSubject", StringUtils.GetSoundexForSentence(subject));
                            DbUtils.AddParameter(cmd, "@SXFromAddr", StringUtils.GetSoundexForSentence(fromAddr));
                        }
                        else
                        {
                            DbUtils.AddParameter(cmd, "@SXSubject", "");
                            DbUtils.AddParameter(cmd, "@SXFromAddr", "");
                        }
                        cmd.ExecuteNonQuery();
                    }

                    // Increment next uid
                    SetNextUid(mailboxId, uid + 1, conn);
					if(doWrite && serverSettings.UseFileSystem)
					{
                        Encoding encoding = MimeUtils.TryToGetEncoding(data);
                        string path = StringUtils.NormalizePath(userFolder +"/" + uidl + ".eml", true).Replace("/Inbox/", "/INBOX/");
                        if (encoding == Encoding.UTF8 && serverSettings.NoBOM)
                        {
                            encoding = new UTF8Encoding();
                        }
                        using (StreamWriter writer = new StreamWriter(path, false, encoding))
						{
							writer.Write(data);
						}
					}
					return uid;
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Updates draft message data
		/// </summary>
		/// <param name="connString">POP3 connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Uid of draft message</param>
		/// <param name="headers">Headers</param>
		/// <param name="size">Total data size</param>
		public static void UpdateDraftData(string connString, string userFolder, int uid, string headers, int size)
		{
			lock (theLock)
			{
				SqlServerOptions opt = SqlServerOptions.Create(connString);
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string subject = "";
					string fromAddr = "";
					GetSubjectAndFrom(headers, ref subject, ref fromAddr);
					if (subject.Length > 256)
					{
						subject = subject.Substring(0, 256);
					}
					if (fromAddr.Length > 64)
					{
						fromAddr = fromAddr.Substring(0, 64);
					}
					string mailboxId = MakeMailboxId(userFolder);
					string sql = "UPDATE MailboxData SET Headers=@Headers, Subject=@Subject, FromAddr=@FromAddr, Size=@Size, Received=@Received, SXSubject=@SXSubject, SXFromAddr=@SXFromAddr " +
						" WHERE Uid=@Uid AND MailboxID=@MailboxID";
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@Headers", headers);
                        DbUtils.AddParameter(cmd, "@Subject", subject);
                        DbUtils.AddParameter(cmd, "@FromAddr", fromAddr);
                        DbUtils.AddParameter(cmd, "@Size", size);
                        DbUtils.AddParameter(cmd, "@Received", DateTime.Now);
                        if (opt.UseSoundex)
                        {
                            DbUtils.AddParameter(cmd, "@SXSubject", StringUtils.GetSoundexForSentence(subject));
                            DbUtils.AddParameter(cmd, "@SXFromAddr", StringUtils.GetSoundexForSentence(fromAddr));
                        }
                        else
                        {
                            DbUtils.AddParameter(cmd, "@SXSubject", "");
                            DbUtils.AddParameter(cmd, "@SXFromAddr", "");
                        }
                        DbUtils.AddParameter(cmd, "@Uid", uid);
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        cmd.ExecuteNonQuery();
                    }
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Obtains the Subject and From parameters from the message headers using MimeMessage parser
		/// </summary>
		/// <param name="headers">Header data</param>
		/// <param name="subject">Subject variable</param>
		/// <param name="from">From variable</param>
		private static void GetSubjectAndFrom(string headers, ref string subject, ref string from)
		{
			MimeMessage mm = MimeMessage.LoadHeaders(headers);
			from = MimeUtils.InlineDecode(mm.Headers.GetFieldValue("from").Trim());
			if(from.Trim() == "")
			{
				from = "[Unknown Sender]";
			}
			subject = mm.Subject;
			if(subject.Trim() == "")
			{
				subject = "[No Subject]";
			}
		}

		/// <summary>
		/// Returns the message unique identified by its Uid
		/// </summary>
		/// <param name="mailboxId">Mailbox to search in</param>
		/// <param name="uid">Message Uid</param>
		/// <param name="conn">DB Connection</param>
		/// <returns>Uidl if file, or empty string if not found</returns>
		private static string GetUidl(string mailboxId, int uid, IDbConnection conn)
		{
			string sql = "SELECT Uidl FROM MailboxData WHERE Uid=@Uid AND MailboxID=@MailboxID"; 
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@Uid", uid);
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                object val = cmd.ExecuteScalar();
                if (val == DBNull.Value)
                {
                    return "";
                }
                return Convert.ToString(val).Trim();
            }
		}

		/// <summary>
		/// Counts all messages in a mailbox
		/// </summary>
		/// <param name="conn">DB connection</param>
		/// <param name="mailboxId">Mailbox ID</param>
		/// <returns>Count</returns>
		public static int CountMessages(IDbConnection conn, string mailboxId)
		{
			string sql = "SELECT COUNT(RecNo) FROM MailboxData WHERE MailboxID=@MailboxID"; 
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                object val = cmd.ExecuteScalar();
                if (val == null || val == DBNull.Value) return 0;
                return Convert.ToInt32(val);
            }
		}

		/// <summary>
		/// Returns the file name of a message as stored in the file system
		/// </summary>
		/// <param name="connString">DB connection string</param>
		/// <param name="userFolder">User mailbox mail</param>
		/// <param name="uid">Message Uid</param>
		/// <returns>If such a message was found, file name, otherwise empty string</returns>
		public static string GetUidl(string connString, string userFolder, int uid)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string id = MakeMailboxId(userFolder);
					return GetUidl(id, uid, conn);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Returns fixed portion of a message from the database
		/// </summary>
		/// <param name="conn">DB Connection</param>
		/// <param name="uidl">Message UIDL</param>
		/// <returns>Message data as stored in the database</returns>
		public static string GetMessageBodyFromDb(IDbConnection conn, string uidl)
		{
			lock (theLock)
			{
				Encoding encoding = Encoding.GetEncoding("iso-8859-1");
				string sql = "SELECT Data FROM MailboxData Data WHERE UIDL=@UIDL";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@UIDL", uidl);
                    IDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        if (reader.Read())
                        {
                            object val = reader["Data"];
                            if (val == null || val == DBNull.Value) return "";
                            byte[] buf = (byte[])val;
                            return encoding.GetString(buf);
                        }
                        return "";
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
			}
		}

		/// <summary>
		/// Returns fixed portion of a message from the database
		/// </summary>
		/// <param name="connString">DB connection string</param>
		/// <param name="uidl">Message UIDL</param>
		/// <returns>Message data as stored in the database</returns>
		public static string GetMessageBodyFromDb(string connString, string uidl)
		{
			IDbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();
			try
			{
				return GetMessageBodyFromDb(conn, uidl);
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Returns message data by the specified UID value
		/// </summary>
		/// <param name="connString">POP3 connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">UID in the database</param>
		/// <returns>String contaiing the complete message</returns>
		public static string GetMessageBody(string connString, string userFolder, int uid)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					return GetMessageBody(conn, userFolder, uid);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Returns message data by the specified UID value using an existing DB connection
		/// </summary>
		/// <param name="conn">DB Connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">UID in the database</param>
		/// <returns>String contaiing the complete message</returns>
		public static string GetMessageBody(IDbConnection conn, string userFolder, int uid)
		{
			lock (theLock)
			{
                string mailboxId = MakeMailboxId(userFolder);
				string uidl = GetUidl(mailboxId, uid, conn);
				if(serverSettings.UseFileSystem)
				{
                    string path = StringUtils.NormalizePath(userFolder + "\\" + uidl + ".eml", true).Replace("/Inbox/", "/INBOX/");
                    string data = File.ReadAllText(path);
                    Encoding encoding = MimeUtils.TryToGetEncoding(data);
                    using (StreamReader reader = new StreamReader(path, encoding))
                    {
                        return reader.ReadToEnd();
                    }
				}
				else
				{
					return GetMessageBodyFromDb(conn, uidl);
				}
			}
		}

        /// <summary>
        /// Deletes a list of DB records
        /// </summary>
        /// <param name="conn">DB Connection</param>
        /// <param name="recNos">Records to delete</param>
        public static void DeleteOrphanedFetchItems(DbConnection conn, List<int> recNos)
        {
            if (recNos.Count == 0) return;
            foreach(int recNo in recNos)
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM MailboxData WHERE RecNo=@RecNo";
                    DbUtils.AddParameter(cmd, "@RecNo", recNo);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes an orphaned fetch item
        /// </summary>
        /// <param name="connString">Database connection string</param>
        /// <param name="recNo">Recno in the database</param>
        public static void DeleteOrphanedFetchItem(string connString, int recNo)
        {
            DbConnection conn = DbUtils.CreateConnection(connString);
            conn.Open();
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM MailboxData WHERE RecNo=@RecNo";
                    DbUtils.AddParameter(cmd, "@RecNo", recNo);
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Returns message data by the specified UID value
        /// </summary>
        /// <param name="conn">DB connection</param>
        /// <param name="userFolder">User mail folder</param>
        /// <param name="uid">UID in the database</param>
        /// <returns>Byte array containing message data</returns>
        public static byte[] GetMessageBytes(DbConnection conn, string userFolder, int uid)
        {
            lock (theLock)
            {
                string mailboxId = MakeMailboxId(userFolder);
                string uidl = GetUidl(mailboxId, uid, conn);
                if (serverSettings.UseFileSystem)
                {
                    string path = StringUtils.NormalizePath(userFolder + "\\" + uidl + ".eml", true).Replace("/Inbox/", "/INBOX/");
                    if (File.Exists(path))
                    {
                        return File.ReadAllBytes(path);
                    }
                    else
                    {
                        return Encoding.UTF8.GetBytes("NOTFOUND");
                    }
                }
                else
                {
                    return Encoding.UTF8.GetBytes(GetMessageBodyFromDb(conn, uidl));
                }
            }
        }

        /// <summary>
        /// Returns message data by the specified UID value
        /// </summary>
        /// <param name="connString">IMAP connection string</param>
        /// <param name="userFolder">User mail folder</param>
        /// <param name="uid">UID in the database</param>
        /// <returns>Byte array containing message data</returns>
        public static byte[] GetMessageBytes(string connString, string userFolder, int uid)
        {
            lock (theLock)
            {
                string mailboxId = MakeMailboxId(userFolder);
                DbConnection conn = DbUtils.CreateConnection(connString);
                conn.Open();
                try
                {
                    return GetMessageBytes(conn, userFolder, uid);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

		/// <summary>
		/// Returns raw message headers by the specified UID value
		/// </summary>
		/// <param name="connString">POP3 connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">UID in the database</param>
		/// <returns>String contaiing the message headers</returns>
		public static string GetMessageHeaders(string connString, string userFolder, int uid)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					return GetMessageHeaders(conn, userFolder, uid);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Returns message headers by the specified UID value using an existing DB connection
		/// </summary>
		/// <param name="conn">DB Connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">UID in the database</param>
		/// <returns>String contaiing the complete message</returns>
		public static string GetMessageHeaders(IDbConnection conn, string userFolder, int uid)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "SELECT Headers FROM MailboxData WHERE Uid=@Uid AND MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Uid", uid);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    string data = Convert.ToString(cmd.ExecuteScalar()).Trim();
                    if (!data.EndsWith("\r\n")) return data + "\r\n";
                    return data;
                }
			}
		}

		/// <summary>
		/// Copies a message to another IMAP mailbox
		/// </summary>
		/// <param name="connString">DB connection string</param>
		/// <param name="uid">UID of the original message</param>
		/// <param name="oldUserFolder">Source user folder</param>
		/// <param name="newUserFolder">Target user folder</param>
		/// <param name="newFolderUidlValidity">Target folder UidlValidity out prameter</param>
		/// <param name="newMessageUid">New message UID out parameter</param>
		/// <returns>Database RecNo of the new message, or -1 when the new folder is locked.</returns>
		public static int CopyMessage(string connString, int uid, string oldUserFolder, string newUserFolder, ref int newFolderUidlValidity, ref int newMessageUid)
		{
			lock (theLock)
			{
				DbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					// First obtain the necessary message infomration so that we can insert the new message into the database
					// A new UID has to be created for the destination folder, this is the reason why new insert is necessary
					string uidl = "";
					string headers = "";
					string fromAddr = "";
					string subject = "";
					int size = -1;
					DateTime received = DateTime.Now;
					bool answered = false ;
					bool flagged = false ;
					bool deleted = false;
					bool draft = false;
					bool recent = false;
					bool seen = false;
					string mailboxId = MakeMailboxId(oldUserFolder);
					string sql = "SELECT Uidl, Received, Size, Answered, Flagged, Deleted, Draft, Recent, Seen, Headers, Subject, FromAddr"+
						" FROM MailboxData WHERE Uid=@Uid AND MailboxID=@MailboxID";
                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        DbUtils.AddParameter(cmd, "@Uid", uid);
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        IDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            if (reader.Read())
                            {
                                uidl = reader["Uidl"].ToString().Trim();
                                received = Convert.ToDateTime(reader["Received"]);
                                size = Convert.ToInt32(reader["Size"]);
                                answered = Convert.ToBoolean(reader["Answered"]);
                                flagged = Convert.ToBoolean(reader["Flagged"]);
                                deleted = Convert.ToBoolean(reader["Deleted"]);
                                draft = Convert.ToBoolean(reader["Draft"]);
                                recent = Convert.ToBoolean(reader["Recent"]);
                                seen = Convert.ToBoolean(reader["Seen"]);
                                headers = reader["Headers"].ToString().Trim();
                                fromAddr = reader["FromAddr"].ToString().Trim();
                                subject = reader["Subject"].ToString().Trim();
                            }
                            else
                            {
                                throw new Exception("The source message not found");
                            }
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }

					// Now create the new message from msgData
					string toMailboxId = MakeMailboxId(newUserFolder);
					int toUid = GetNextUid(toMailboxId, conn);
					if (toUid == 0)
					{
						CreateMailbox(newUserFolder, conn);
						toUid = GetNextUid(toMailboxId, conn);
					}

					// Create a new UIDL
					string newUidl = StringUtils.GenerateUid();
					string oldPath = StringUtils.NormalizePath(oldUserFolder + "\\" + uidl + ".eml", true).Replace("/Inbox/", "/INBOX/");
					string newPath = StringUtils.NormalizePath(newUserFolder + "\\" + newUidl + ".eml", true).Replace("/Inbox/", "/INBOX/");
					if (!File.Exists(newPath))
					{
						string sql1 = "INSERT INTO MailboxData (MailboxID, Uidl, Uid, Received, Size, Answered, Flagged, Deleted, Draft, Recent, Seen, Headers, Subject, FromAddr) "+
							"VALUES (@MailboxID, @Uidl, @Uid, @Received, @Size, @Answered, @Flagged, @Deleted, @Draft, @Recent, @Seen, @Headers, @Subject, @FromAddr)";
                        using (DbCommand cmd1 = conn.CreateCommand())
                        {
                            cmd1.CommandText = sql1;
                            DbUtils.AddParameter(cmd1, "@MailboxID", toMailboxId);
                            DbUtils.AddParameter(cmd1, "@Uidl", newUidl);
                            DbUtils.AddParameter(cmd1, "@Uid", toUid);
                            DbUtils.AddParameter(cmd1, "@Received", received);
                            DbUtils.AddParameter(cmd1, "@Size", size);
                            DbUtils.AddParameter(cmd1, "@Answered", answered);
                            DbUtils.AddParameter(cmd1, "@Flagged", flagged);
                            DbUtils.AddParameter(cmd1, "@Deleted", deleted);
                            DbUtils.AddParameter(cmd1, "@Draft", draft);
                            DbUtils.AddParameter(cmd1, "@Recent", recent);
                            DbUtils.AddParameter(cmd1, "@Seen", seen);
                            DbUtils.AddParameter(cmd1, "@Headers", headers);
                            DbUtils.AddParameter(cmd1, "@Subject", subject);
                            DbUtils.AddParameter(cmd1, "@FromAddr", fromAddr);
                            cmd1.ExecuteNonQuery();
                        }
						if (serverSettings.UseFileSystem)
						{
							File.Copy(StringUtils.NormalizePath(oldPath, true), StringUtils.NormalizePath(newPath, true));
						}
						else
						{
							using (DbCommand cmd2 = conn.CreateCommand())
							{
								cmd2.CommandText = "UPDATE MailboxData SET Data=(SELECT Data FROM MailboxData WHERE MailboxID=@OldMailboxID AND Uidl=@OldUidl) WHERE MailboxID=@MailboxID AND Uidl=@Uidl";
								DbUtils.AddParameter(cmd2, "@OldMailboxID", mailboxId);
								DbUtils.AddParameter(cmd2, "@OldUidl", uidl);
								DbUtils.AddParameter(cmd2, "@MailboxID", toMailboxId);
								DbUtils.AddParameter(cmd2, "@Uidl", newUidl);
								cmd2.ExecuteNonQuery();
							}
						}
						SetNextUid(toMailboxId, toUid + 1, conn);
						newFolderUidlValidity = GetUidlValidity(toMailboxId, conn);
						newMessageUid = toUid;
						return toUid;
					}
					else
					{
						// The folder is locked...
						return -1;
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Gets the next free UID for IMAP
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <returns>New uid</returns>
		public static int GetNextImapUid(DbConnection conn, string userFolder)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				int val = GetNextUid(mailboxId, conn);
				if (val == 0)
				{
					CreateMailbox(userFolder, conn);
					val = GetNextUid(mailboxId, conn);
				}
				return val;
			}
		}

		/// <summary>
		/// Gets the next free UID for IMAP
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <returns>New uid</returns>
		public static int GetNextImapUid(string connString, string userFolder)
		{
			lock (theLock)
			{
				DbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					return GetNextImapUid(conn, userFolder);
				}
				finally
				{
					conn.Close();
				}
			}
		}
		
		/// <summary>
		/// Returns IMAP status: UIDNEXT, UIDVALIDITY, EXISTS, RECENT, AND UNSEEN
		/// </summary>
		/// <param name="connString">Databse connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uidlValidity">Out parameter UIDL validity</param>
		/// <param name="exists">Out parameter EXISTS</param>
		/// <param name="recent">Out parameter RECENT</param>
		/// <param name="unseen">Out parameter UNSEEN</param>
		/// <param name="uidNext">Out parameter UID</param>
		/// <param name="totalUnseen">Out parameter TOTAL UNSEEN</param>
		public static void GetImapMailboxInfo(string connString, string userFolder, ref int uidlValidity, ref int exists, ref int recent, ref int unseen, ref int uidNext, ref int totalUnseen)
		{
			lock (theLock)
				{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string mailboxId = MakeMailboxId(userFolder);
					uidNext = GetNextUid(mailboxId, conn);
					exists = GetExists(mailboxId, conn);
					recent = GetRecent(mailboxId, conn);
					unseen = GetUnseen(mailboxId, conn);
					uidlValidity = GetUidlValidity(mailboxId, conn);
					totalUnseen = GetTotalUnseen(mailboxId, conn);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Returns Count and Unseen data for POP3 todo list
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">Mail user root</param>
		/// <param name="count">Out parameter count</param>
		/// <param name="unseen">Out parameter unseen</param>
		public static void GetCountAndUnread(string connString, string userFolder, ref int count, ref int unseen)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string mailboxId = MakeMailboxId(userFolder);
					string sql = "SELECT Count(RecNo) FROM MailboxData WHERE MailboxID=@MailboxID";
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        count = Convert.ToInt32(cmd.ExecuteScalar());
                    }
					string sql2 = "SELECT Count(RecNo) FROM MailboxData WHERE MailboxID=@MailboxID AND Seen=0";
                    using (IDbCommand cmd2 = DbUtils.CreateCommand(sql2, conn))
                    {
                        DbUtils.AddParameter(cmd2, "@MailboxID", mailboxId);
                        unseen = Convert.ToInt32(cmd2.ExecuteScalar());
                    }
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Gets unseen data for IMAP
		/// </summary>
		/// <param name="mailboxId">Mailbox ID</param>
		/// <param name="conn">DB Connection</param>
		/// <returns>IMAP-logic "unseen" value</returns>
		private static int GetUnseen(string mailboxId, IDbConnection conn)
		{
			string sql = "SELECT Seen FROM MailboxData WHERE MailboxID=@MailboxID ORDER BY Uid";
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                IDataReader reader = cmd.ExecuteReader();
                try
                {
                    int index = 1;
                    while (reader.Read())
                    {
                        bool all = Convert.ToBoolean(reader["Seen"]);
                        if (!all)
                        {
                            return index;
                        }
                        index++;
                    }
                    return -1;
                }
                finally
                {
                    reader.Close();
                }
            }
		}

		/// <summary>
		/// Gets total unseen data for IMAP
		/// </summary>
		/// <param name="mailboxId">Mailbox ID</param>
		/// <param name="conn">DB Connection</param>
		/// <returns>IMAP-logic "total unseen" value</returns>
		private static int GetTotalUnseen(string mailboxId, IDbConnection conn)
		{
			// Return count of unseen flags where seen==false...
			string sql = "SELECT Count(RecNo) FROM MailboxData WHERE Seen=0 AND MailboxID=@MailboxID";
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
		}

		/// <summary>
		/// Gets recent data for IMAP
		/// </summary>
		/// <param name="mailboxId">Mailbox ID</param>
		/// <param name="conn">DB Connection</param>
		/// <returns>IMAP-logic "recent" value</returns>
		private static int GetRecent(string mailboxId, IDbConnection conn)
		{
			string sql = "SELECT Count(RecNo) FROM MailboxData WHERE Recent=1 AND MailboxID=@MailboxID";
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
		}

		/// <summary>
		/// Gets exists data for IMAP
		/// </summary>
		/// <param name="mailboxId">Mailbox ID</param>
		/// <param name="conn">DB Connection</param>
		/// <returns>IMAP-logic "exists" value</returns>
		private static int GetExists(string mailboxId, IDbConnection conn)
		{
			string sql = "SELECT Count(RecNo)FROM MailboxData WHERE MailboxID=@MailboxID";
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
		}

		/// <summary>
		/// Returns the number of messages in the mailbox
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <returns>Message number</returns>
		public static int GetMessageCount(string connString, string userFolder)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string mailboxId = MakeMailboxId(userFolder);
					return GetExists(mailboxId, conn);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Returns total bytes used by a user folder
		/// </summary>
		/// <param name="conn">DB Connection</param>
		/// <param name="userFolder">User mailbox root</param>
		/// <returns>Bytes used by the user</returns>
		private static long GetFolderUsage(IDbConnection conn, string userFolder)
		{
			long total = 0;
			string mailboxId = MakeMailboxId(userFolder);
			string sql = "SELECT Size FROM MailboxData WHERE MailboxID=@MailboxID";
			using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
			{
				DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
				IDataReader reader = cmd.ExecuteReader();
				try
				{
					while (reader.Read())
					{
						int size = Convert.ToInt32(reader["Size"]);
						total += size;
					}
				}
				finally
				{
					reader.Close();
				}
			}
			string[] folders = Directory.GetDirectories(userFolder);
			foreach (string folder in folders) total += GetFolderUsage(conn, folder);
			return total;
		}

		/// <summary>
		/// Returns total bytes used by a user
		/// </summary>
		/// <param name="connString">DB Connection</param>
		/// <param name="userRoot">User mailbox root</param>
		/// <returns>Bytes used by the user</returns>
		public static long GetTotalBytesForUser(string connString, string userRoot)
		{
			lock (theLock)
			{
                IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					return GetTotalBytesForUser(conn, userRoot);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Returns total bytes used by a user
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userRoot">User mailbox root</param>
		/// <returns>Bytes used by the user</returns>
		public static long GetTotalBytesForUser(IDbConnection conn, string userRoot)
		{
			long total = 0;
			string[] folders = Directory.GetDirectories(userRoot);
			foreach (string folder in folders) total += GetFolderUsage(conn, folder);
			return total;
		}

		/// <summary>
		/// Fills the databinding collection to be used by the IMAP fetch/search commands
		/// </summary>
		/// <param name="connString">DB connection string</param>
		/// <param name="userFolder">User mail mailbox root</param>
		/// <param name="imapItems">List of imap items (out parameter)</param>
		public static void FillImapItems(string connString, string userFolder, ref List<ImapItem> imapItems)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					FillImapItems(conn, userFolder, ref imapItems);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Fills the databinding collection to be used by the IMAP fetch/search commands
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail mailbox root</param>
		/// <param name="imapItems">List of imap items (out parameter)</param>
		public static void FillImapItems(IDbConnection conn, string userFolder, ref List<ImapItem> imapItems)
		{
			lock(theLock)
			{
				imapItems.Clear();
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "SELECT Uid,Uidl,Received,Headers,Size,Answered,Flagged,Deleted,Draft,Recent,Seen FROM MailboxData WHERE MailboxID=@MailboxID ORDER BY Uid";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    IDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            int uid = Convert.ToInt32(reader["Uid"]);
                            string uidl = reader["Uidl"].ToString().Trim();
                            DateTime received = Convert.ToDateTime(reader["Received"]);
                            string headers = reader["Headers"].ToString().Trim();
                            int size = Convert.ToInt32(reader["Size"]);
                            bool answered = Convert.ToBoolean(reader["Answered"]);
                            bool flagged = Convert.ToBoolean(reader["Flagged"]);
                            bool deleted = Convert.ToBoolean(reader["Deleted"]);
                            bool draft = Convert.ToBoolean(reader["Draft"]);
                            bool recent = Convert.ToBoolean(reader["Recent"]);
                            bool seen = Convert.ToBoolean(reader["Seen"]);
                            imapItems.Add(new ImapItem(uid, uidl, received, headers, size, answered, flagged, deleted, draft, recent, seen));
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
			}
		}

		/// <summary>
		/// Deletes orphaned records with no file
		/// </summary>
		/// <param name="conn">DB Connection</param>
		/// <param name="orphans">List of UIDLs to delete</param>
		private static void DeleteOrphans(DbConnection conn, List<string> orphans)
		{
			try
			{
				if(orphans.Count > 0)
				{
					foreach(string uidl in orphans)
					{
                        using (DbCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "DELETE FROM MailboxDATA WHERE UIDL=@UIDL";
                            DbUtils.AddParameter(cmd, "@UIDL", uidl);
                            cmd.ExecuteNonQuery();
                        }
                    }
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Fills the pop items collection
		/// </summary>
		/// <param name="connString">DB connection string</param>
		/// <param name="userFolder">User mailbox root</param>
		public static List<PopItem> FillPopItems(string connString, string userFolder)
		{
			lock (theLock)
			{
				List<PopItem> popItems = new List<PopItem>();
				List<string> orphans = new List<string>();
				DbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string mailboxId = MakeMailboxId(userFolder);
					string sql = "SELECT RecNo, Uid, Uidl, Size FROM MailboxData WHERE Deleted=0 AND MailboxID=@MailboxID ORDER BY Received";
                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        DbDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                PopItem pop = new PopItem();
                                pop.RecNo = Convert.ToInt32(reader["RecNo"]);
                                pop.Uid = Convert.ToInt32(reader["Uid"]);
                                pop.UIDL = reader["UIDL"].ToString().Trim();
                                pop.Size = Convert.ToInt32(reader["Size"]);
                                string path = StringUtils.NormalizePath(Path.Combine(userFolder, pop.UIDL + ".eml"), true);
                                if (File.Exists(path))
                                {
                                    popItems.Add(pop);
                                }
                                else
                                {
                                    orphans.Add(pop.UIDL);
                                }
                            }
                        }
                        finally
                        {
                            reader.Close();
                        }
                        DeleteOrphans(conn, orphans);
                        return popItems;
                    }
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Sets the message flag "Recent" to false for messages in the specified mailbox.
		/// Should be called every time a mail client connects to a mailbox and buids the list
		/// where message flag "Recent" requirement is important.
		/// </summary>
		/// <param name="connString">Database cennection string</param>
		/// <param name="userFolder">User mail folder</param>
		public static void ResetRecent(string connString, string userFolder)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string mailboxId = MakeMailboxId(userFolder);
					string sql = "UPDATE MailboxData SET Recent=0 WHERE MailboxID=@MailboxID";
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        cmd.ExecuteNonQuery();
                    }
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Returns message deleted flag value
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mailbox root</param>
		/// <param name="uid">Message UID</param>
		/// <returns>TRUE if set</returns>
		public static bool GetDeletedFlag(string connString, string userFolder, int uid)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					return GetDeletedFlag(conn, userFolder, uid);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Returns message deleted flag value
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mailbox root</param>
		/// <param name="uid">Message UID</param>
		/// <returns>TRUE if set</returns>
		public static bool GetDeletedFlag(IDbConnection conn, string userFolder, int uid)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "SELECT Deleted FROM MailboxData WHERE Uid=@Uid AND MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Uid", uid);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    return Convert.ToBoolean(cmd.ExecuteScalar());
                }
			}
		}

		/// <summary>
		/// Returns all message IDs that have the deleted flag set to true
		/// </summary>
		/// <param name="conn">DB connection</param>
		/// <param name="userFolder">Mailbox root folder</param>
		/// <param name="uidls">List of string to add UIDLs to</param>
		/// <param name="uids">List of ints to add UIDs to</param>
		public static void GetDeletedMessages(IDbConnection conn, string userFolder, List<string> uidls, List<int> uids)
		{
			lock (theLock)
			{
				uidls.Clear();
				uids.Clear();
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "SELECT Uid,Uidl FROM MailboxData WHERE MailboxID=@MailboxID AND Deleted=1";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    IDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            int uid = Convert.ToInt32(reader["Uid"]);
                            uids.Add(uid);
                            string uidl = Convert.ToString(reader["Uidl"]).Trim();
                            uidls.Add(uidl);
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
			}
		}
		
		/// <summary>
		/// Returns file name by the message UID
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mailbox root</param>
		/// <param name="uid">Message UID</param>
		/// <returns></returns>
		private static string GetFileName(IDbConnection conn, string userFolder, int uid)
		{
			string mailboxId = MakeMailboxId(userFolder);
			string uidl = GetUidl(mailboxId, uid, conn);
			return StringUtils.NormalizePath(userFolder + "\\" + uidl + ".eml", true).Replace("/Inbox/","/INBOX/");
		}

		/// <summary>
		/// Delete a message from the mailbox using the database connection string
		/// </summary>
		/// <param name="connString">DB connection string</param>
		/// <param name="userFolder">User mailbox root</param>
		/// <param name="uid">Uid of the message</param>
		public static void DeleteMessage(string connString, string userFolder, int uid)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					DeleteMessage(conn, userFolder, uid);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Delete a message from the mailbox
		/// </summary>
		/// <param name="connString">DB connection string</param>
		/// <param name="userFolder">User mailbox root</param>
		/// <param name="uidl">Uid of the message</param>
		public static void DeleteMessage(string connString, string userFolder, string uidl)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string fileName = StringUtils.NormalizePath(userFolder + "\\" + uidl + ".eml", true).Replace("/Inbox/", "/INBOX/");
					string mailboxId = MakeMailboxId(userFolder);
					string sql = "DELETE FROM MailboxData WHERE Uidl=@Uidl AND MailboxID=@MailboxID";
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@Uidl", uidl);
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        cmd.ExecuteNonQuery();
                    }
					if(File.Exists(fileName))
					{
						File.Delete(fileName);
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Creates a string containing a list of paramaterzed Uids for messges. E.g.: ("Uid=1 OR Uid=2")
		/// </summary>
		/// <param name="uids">List of message UIDs</param>
		/// <returns>SQL expression list</returns>
		private static string CreateUidlList(List<int> uids)
		{
			if(uids.Count == 0) return "";
			StringBuilder sb = new StringBuilder();
			foreach(int uid in uids)
			{
				sb.Append("Uid=" + uid.ToString() + " OR ");
			}
			string str = sb.ToString();
			if(str.EndsWith(" OR "))
			{
				str = str.Remove(str.Length-4, 4);
			}
			return str;
		}

		/// <summary>
		/// Deletes multiple messages from the database and disk
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mailbox root</param>
		/// <param name="uids">List of message UIDs for disk deletion</param>
		/// <param name="uidls">List of message UIDLs for use in DB operation</param>
		/// <returns>Number of affected messages</returns>
		public static int DeleteMessages(string connString, string userFolder, List<int> uids, List<string> uidls)
		{
			if(uids.Count > 50) throw new ArgumentOutOfRangeException("You cannot delete more than 50 messages at a time...");
			if(uids.Count == 0) return 0;

			string uidlList = CreateUidlList(uids);
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					// Delete UIDs first
					string mailboxId = MakeMailboxId(userFolder);
					string sql = "DELETE FROM MailboxData WHERE (" + uidlList + ") AND MailboxID=@MailboxID";
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        int count = cmd.ExecuteNonQuery();
                        // Now delete all the physical fiels
                        foreach (string uidl in uidls)
                        {
                            string fileName = StringUtils.NormalizePath(userFolder + "\\" + uidl + ".eml", true).Replace("/Inbox/", "/INBOX/");
                            if (File.Exists(fileName))
                            {
                                try
                                {
                                    File.Delete(fileName);
                                }
                                catch
                                {
                                }
                            }
                        }
                        return count;
                    }
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Deletes a message from the database and removes the file
		/// </summary>
		/// <param name="conn">DB Connection</param>
		/// <param name="userFolder">User mail root folder</param>
		/// <param name="uid">Message UID</param>
		public static void DeleteMessage(IDbConnection conn, string userFolder, int uid)
		{
			lock (theLock)
			{
				string fileName = GetFileName(conn, userFolder, uid);

				string mailboxId = MakeMailboxId(userFolder);
				string sql = "DELETE FROM MailboxData WHERE Uid=@Uid AND MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Uid", uid);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    cmd.ExecuteNonQuery();
                }
				if(File.Exists(fileName))
				{
					File.Delete(fileName);
				}
			}
		}

		/// <summary>
		/// Peforms IMAP Compress
		/// </summary>
		/// <param name="conn">DB Connection</param>
		/// <param name="userFolder">User mail root folder</param>
		public static int PurgeMessages(IDbConnection conn, string userFolder)
		{
			string mailboxId = MakeMailboxId(userFolder);
			string sql = "DELETE FROM MailboxData WHERE Deleted=1 AND MailboxID=@MailboxID";
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                return cmd.ExecuteNonQuery();
            }
		}

		/// <summary>
		/// Deletes a batch of messages
		/// </summary>
		/// <param name="connString">DB connection string</param>
		/// <param name="userFolder">User mailbox root</param>
		/// <param name="uid">List of UIDs</param>
		/// <param name="uidls">List of respective UIDLs</param>
		public static void DeleteMessages(string connString, string userFolder, int[] uid, string[] uidls)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string mailboxId = MakeMailboxId(userFolder);
					StringBuilder sb = new StringBuilder("IN (");
					for(int i=0; i<uid.Length; i++)
					{
						sb.Append(uid[i].ToString());
						if(i!=uid.Length-1) sb.Append(",");
						else sb.Append(")");
					}
					string sql = "DELETE FROM MailboxData WHERE Uid " + sb.ToString() + " AND MailboxID=@MailboxID";
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        cmd.ExecuteNonQuery();
                    }
					foreach(string uidl in uidls)
					{
						string fileName = StringUtils.NormalizePath(userFolder + "\\" + uidl + ".eml", true).Replace("/Inbox/", "/INBOX/");
						if(File.Exists(fileName))File.Delete(fileName);
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Returns a list of Uids for messages that are older than the provided timestamp.
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="oldest">Oldest Received timestamp that is acceptable</param>
		/// <returns>List of Uids for ols messages</returns>
		public static List<int> GetOldMessages(string connString, string userFolder, DateTime oldest)
		{
			IDbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();
			try
			{
				return GetOldMessages(conn, userFolder, oldest);
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Returns a list of Uids for messages that are older than the provided timestamp.
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="oldest">Oldest Received timestamp that is acceptable</param>
		/// <returns>List of Uids for ols messages</returns>
		public static List<int> GetOldMessages(IDbConnection conn, string userFolder, DateTime oldest)
		{
			List<int> uids = new List<int>();
			string mailboxId = MakeMailboxId(userFolder);
			string sql = "SELECT Uid FROM MailboxData WHERE MailboxID=@MailboxID AND Received<@Oldest";
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                DbUtils.AddParameter(cmd, "@Oldest", oldest);
                IDataReader reader = cmd.ExecuteReader();
                try
                {
                    while (reader.Read())
                    {
                        int uid = Convert.ToInt32(reader["Uid"]);
                        uids.Add(uid);
                    }
                    return uids;
                }
                finally
                {
                    reader.Close();
                }
            }
		}

		/// <summary>
		/// Deletes all messages from the mailbox that are older than... received before the provided timestamp.
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="oldest">Oldest Received timestamp that is acceptable</param>
		/// <returns>Number of deleted messages</returns>
		public static int WipeOldMessages(string connString, string userFolder, DateTime oldest)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					int count = 0;
					List<int> uids = GetOldMessages(conn, userFolder, oldest);
					foreach (int uid in uids)
					{
						DeleteMessage(conn, userFolder, uid);
						count++;
					}
					return count;
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Deletes old messages from their mailbox folders.
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="oldest">Oldest Received timestamp that is acceptable</param>
		/// <returns>Number of messages deleted</returns>
		public static int DeleteOldMessages(string connString, string userFolder, DateTime oldest)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string sql = "DELETE FROM MailboxData WHERE MailboxID=@MailboxID AND Received<@Oldest";
					string mailboxId = MakeMailboxId(userFolder);
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        DbUtils.AddParameter(cmd, "@Oldest", oldest);
                        return cmd.ExecuteNonQuery();
                    }
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Sets the Seen flag for a message.
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID to set flag for</param>
		/// <param name="onOff">Flag value</param>
		public static void SetSeenFlag(string connString, string userFolder, int uid, bool onOff)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					SetSeenFlag(conn, userFolder, uid, onOff);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Sets the Seen flag for a message.
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID to set flag for</param>
		/// <param name="onOff">Flag value</param>
		public static void SetSeenFlag(IDbConnection conn, string userFolder, int uid, bool onOff)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "UPDATE MailboxData SET Seen=@Seen WHERE Uid=@Uid AND MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Seen", onOff);
                    DbUtils.AddParameter(cmd, "@Uid", uid);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    cmd.ExecuteNonQuery();
                }
			}
		}

		/// <summary>
		/// Sets the Seen flag for a message.
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="onOff">Flag value</param>
		public static void SetSeenFlag(IDbConnection conn, string userFolder, bool onOff)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "UPDATE MailboxData SET Seen=@Seen WHERE MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Seen", onOff);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    cmd.ExecuteNonQuery();
                }
			}
		}

		/// <summary>
		/// Sets the Deleted flag for a message.
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID to set flag for</param>
		/// <param name="onOff">Flag value</param>
		public static void SetDeletedFlag(string connString, string userFolder, int uid, bool onOff)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					SetDeletedFlag(conn, userFolder, uid, onOff);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Sets the Deleted flag for a list of messages.
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uids">Message UID list to set flag for</param>
		/// <param name="onOff">Flag value</param>
		public static void SetDeletedFlag(string connString, string userFolder, int[] uids, bool onOff)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					foreach (int uid in uids)
					{
						SetDeletedFlag(conn, userFolder, uid, onOff);
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}
		
		/// <summary>
		/// Sets the Seen flag for a list of messages.
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uids">Message UID list to set flag for</param>
		/// <param name="onOff">Flag value</param>
		public static void SetSeenFlag(string connString, string userFolder, int[] uids, bool onOff)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					foreach (int uid in uids)
					{
						SetSeenFlag(conn, userFolder, uid, onOff);
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Sets the Flagged flag for a list of messages.
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uids">Message UID list to set flag for</param>
		/// <param name="onOff">Flag value</param>
		public static void SetFlaggedFlag(string connString, string userFolder, int[] uids, bool onOff)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					foreach (int uid in uids)
					{
						SetFlaggedFlag(conn, userFolder, uid, onOff);
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Returns next message UID
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Uid of current message</param>
		/// <returns>Uid of the next message or -1, if not found</returns>
		public static int GetNext(string connString, string userFolder, int uid)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string mailboxId = MakeMailboxId(userFolder);
					string sql = DbUtils.DbType.Equals("sql") ? "SELECT TOP(1) Uid FROM MailboxData WHERE MailboxID=@MailboxID AND Uid>@Uid ORDER BY Uid ASC" : "SELECT Uid FROM MailboxData WHERE MailboxID=@MailboxID AND Uid>@Uid ORDER BY Uid ASC LIMIT 1";
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        DbUtils.AddParameter(cmd, "@Uid", uid);
                        IDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            if (reader.Read())
                            {
                                return Convert.ToInt32(reader["Uid"]);
                            }
                            return -1;
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Returns previous message UID
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Uid of current message</param>
		/// <returns>Uid of the previous message or -1, if not found</returns>
		public static int GetPrev(string connString, string userFolder, int uid)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string mailboxId = MakeMailboxId(userFolder);
					string sql = DbUtils.DbType.Equals("sql") ? "SELECT TOP(1) Uid FROM MailboxData WHERE MailboxID=@MailboxID AND Uid<@Uid ORDER BY Uid DESC" : "SELECT Uid FROM MailboxData WHERE MailboxID=@MailboxID AND Uid<@Uid ORDER BY Uid DESC LIMIT 1";
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        DbUtils.AddParameter(cmd, "@Uid", uid);
                        IDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            if (reader.Read())
                            {
                                return Convert.ToInt32(reader["Uid"]);
                            }
                            return -1;
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Sets the Deleted flag for a message.
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID to set flag for</param>
		/// <param name="onOff">Flag value</param>
		public static void SetDeletedFlag(IDbConnection conn, string userFolder, int uid, bool onOff)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "UPDATE MailboxData SET Deleted=@Deleted WHERE Uid=@Uid AND MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Deleted", onOff);
                    DbUtils.AddParameter(cmd, "@Uid", uid);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    cmd.ExecuteNonQuery();
                }
			}
		}

		/// <summary>
		/// Sets the Deleted flag for a message.
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="onOff">Flag value</param>
		public static void SetDeletedFlag(IDbConnection conn, string userFolder, bool onOff)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "UPDATE MailboxData SET Deleted=@Deleted WHERE MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Deleted", onOff);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    cmd.ExecuteNonQuery();
                }
			}
		}

		/// <summary>
		/// Sets the Answered flag for a message.
		/// </summary>
		/// <param name="connString">Datbase connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID to set flag for</param>
		/// <param name="onOff">Flag value</param>
		public static void SetAnsweredFlag(string connString, string userFolder, int uid, bool onOff)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					SetAnsweredFlag(conn, userFolder, uid, onOff);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Sets the Answered flag for a message.
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID to set flag for</param>
		/// <param name="onOff">Flag value</param>
		public static void SetAnsweredFlag(IDbConnection conn, string userFolder, int uid, bool onOff)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "UPDATE MailboxData SET Answered=@Answered WHERE Uid=@Uid AND MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Answered", onOff);
                    DbUtils.AddParameter(cmd, "@Uid", uid);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    cmd.ExecuteNonQuery();
                }
			}
		}

		/// <summary>
		/// Sets the Answered flag for a mailbox.
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="onOff">Flag value</param>
		public static void SetAnsweredFlag(IDbConnection conn, string userFolder, bool onOff)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "UPDATE MailboxData SET Answered=@Answered WHERE MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Answered", onOff);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    cmd.ExecuteNonQuery();
                }
			}
		}
		
		/// <summary>
		/// Sets the Flagged flag for a message.
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID to set flag for</param>
		/// <param name="onOff">Flag value</param>
		public static void SetFlaggedFlag(string connString, string userFolder, int uid, bool onOff)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					SetFlaggedFlag(conn, userFolder, uid, onOff);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Sets the Flagged flag for a message.
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID to set flag for</param>
		/// <param name="onOff">Flag value</param>
		public static void SetFlaggedFlag(IDbConnection conn, string userFolder, int uid, bool onOff)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "UPDATE MailboxData SET Flagged=@Flagged WHERE Uid=@Uid AND MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Flagged", onOff);
                    DbUtils.AddParameter(cmd, "@Uid", uid);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    cmd.ExecuteNonQuery();
                }
			}
		}

		private static string GetUidParamsStr(List<int> uids)
		{
			StringBuilder sb = new StringBuilder();
			foreach(int uid in uids)
			{
				sb.Append(uid.ToString()+",");
			}
			string list = sb.ToString();
			if(list.EndsWith(",")) list = list.Substring(0,list.Length-1);
			return list.Trim();
		}

		/// <summary>
		/// Sets a flag on the mailbox for a batch of messages
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="flag">The name of the flag to set: seen, deleted, ...</param>
		/// <param name="userFolder">User's mail folder</param>
		/// <param name="uids">Uids of messages to update</param>
		/// <param name="onOff">TRUE or FALSE</param>
		public static void SetAnyFlag(IDbConnection conn, string flag, string userFolder, List<int> uids, bool onOff)
		{
			lock (theLock)
			{
				string uidList = GetUidParamsStr(uids);
				if(uidList != "")
				{
					string mailboxId = MakeMailboxId(userFolder);
					string sql = "UPDATE MailboxData SET " + flag + "=@OnOff WHERE Uid in (" + uidList + ") AND MailboxID=@MailboxID"; 
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@OnOff", onOff);
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        cmd.ExecuteNonQuery();
                    }
				}
			}
		}

		/// <summary>
		/// Sets a flag on the mailbox for a batch of messages
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="flag">The name of the flag to set: seen, deleted, ...</param>
		/// <param name="userFolder">User's mail folder</param>
		/// <param name="sqlCondition">Sql condition</param>
		/// <param name="onOff">TRUE or FALSE</param>
		public static int SetAnyFlag(IDbConnection conn, string flag, string userFolder, string sqlCondition, bool onOff)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "UPDATE MailboxData SET " + flag + "=@OnOff WHERE " + sqlCondition + " AND MailboxID=@MailboxID"; 
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@OnOff", onOff);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    return cmd.ExecuteNonQuery();
                }
			}
		}

		/// <summary>
		/// Sets the Flagged flag on/off for a mailbox.
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="onOff">Flag value</param>
		public static void SetFlaggedFlag(IDbConnection conn, string userFolder, bool onOff)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "UPDATE MailboxData SET Flagged=@Flagged WHERE MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Flagged", onOff);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    cmd.ExecuteNonQuery();
                }
			}
		}

		/// <summary>
		/// Sets the Draft flag for a message.
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID to set flag for</param>
		/// <param name="onOff">Flag value</param>
		public static void SetDraftFlag(string connString, string userFolder, int uid, bool onOff)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					SetDraftFlag(conn, userFolder, uid, onOff);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Sets the Draft flag for a message.
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID to set flag for</param>
		/// <param name="onOff">Flag value</param>
		public static void SetDraftFlag(IDbConnection conn, string userFolder, int uid, bool onOff)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "UPDATE MailboxData SET Draft=@Draft WHERE Uid=@Uid AND MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Draft", onOff);
                    DbUtils.AddParameter(cmd, "@Uid", uid);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    cmd.ExecuteNonQuery();
                }
			}
		}
		
		/// <summary>
		/// Sets the Draft flag on/off for a mailbox.
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="onOff">Flag value</param>
		public static void SetDraftFlag(IDbConnection conn, string userFolder, bool onOff)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "UPDATE MailboxData SET Draft=@Draft WHERE MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Draft", onOff);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    cmd.ExecuteNonQuery();
                }
			}
		}

		/// <summary>
		/// Sets the Recent flag for a message.
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID to set flag for</param>
		/// <param name="onOff">Flag value</param>
		public static void SetRecentFlag(string connString, string userFolder, int uid, bool onOff)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					SetRecentFlag(conn, userFolder, uid, onOff);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Sets the Recent flag for a message.
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID to set flag for</param>
		/// <param name="onOff">Flag value</param>
		public static void SetRecentFlag(IDbConnection conn, string userFolder, int uid, bool onOff)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "UPDATE MailboxData SET Recent=@Recent WHERE Uid=@Uid AND MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Recent", onOff);
                    DbUtils.AddParameter(cmd, "@Uid", uid);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    cmd.ExecuteNonQuery();
                }
			}
		}
		
		/// <summary>
		/// Sets the Recent flag for a mailbox.
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="onOff">Flag value</param>
		public static void SetRecentFlag(IDbConnection conn, string userFolder, bool onOff)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "UPDATE MailboxData SET Recent=@Recent WHERE MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Recent", onOff);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    cmd.ExecuteNonQuery();
                }
			}
		}

		/// <summary>
		/// Retrieves a complete set of IMAP flags for message
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID</param>
		/// <param name="seen">Seen flag</param>
		/// <param name="answered">Answered flag</param>
		/// <param name="flagged">Flagged flag</param>
		/// <param name="deleted">Daletd flag</param>
		/// <param name="draft">Draft flag</param>
		/// <param name="recent">Recent flag</param>
		public static void RetrieveFlags(string connString, string userFolder, 
			int uid, ref bool seen, ref bool answered, ref bool flagged, ref bool deleted, ref bool draft, ref bool recent)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					RetrieveFlags(conn, userFolder, uid, ref seen, ref answered, ref flagged, ref deleted, ref draft, ref recent);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Retrieves a complete set of IMAP flags for message
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID</param>
		/// <param name="seen">Seen flag</param>
		/// <param name="answered">Answered flag</param>
		/// <param name="flagged">Flagged flag</param>
		/// <param name="deleted">Daletd flag</param>
		/// <param name="draft">Draft flag</param>
		/// <param name="recent">Recent flag</param>
		public static void RetrieveFlags(IDbConnection conn, string userFolder, 
			int uid, ref bool seen, ref bool answered, ref bool flagged, ref bool deleted, ref bool draft, ref bool recent)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "SELECT Seen, Answered, Flagged, Deleted, Draft, Recent FROM MailboxData WHERE Uid=@Uid AND MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Uid", uid);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    IDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        if (reader.Read())
                        {
                            seen = Convert.ToBoolean(reader["Seen"]);
                            answered = Convert.ToBoolean(reader["Answered"]);
                            flagged = Convert.ToBoolean(reader["Flagged"]);
                            deleted = Convert.ToBoolean(reader["Deleted"]);
                            draft = Convert.ToBoolean(reader["Draft"]);
                            recent = Convert.ToBoolean(reader["Recent"]);
                        }
                        else throw new Exception("Message not found");
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
			}
		}

		/// <summary>The mailbox key of the message with this database record number, "" when there is none</summary>
		public static string GetMailboxId(string connString, int dbRecNo)
		{
			return Convert.ToString(DbRecords.Scalar(connString, "SELECT MailboxID FROM MailboxData WHERE RecNo=@RecNo", "@RecNo", dbRecNo)).Trim();
		}

		/// <summary>
		/// Toggles the flagged flag
		/// </summary>
		/// <param name="connString">Datbase connection string</param>
		/// <param name="dbRecNo">Mail database record number</param>
		public static void ToggleFlaggedFlag(string connString, int dbRecNo)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string sql = "SELECT Flagged FROM MailboxData WHERE RecNo=@RecNo";
                    bool flag;
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@RecNo", dbRecNo);
                        flag = Convert.ToBoolean(cmd.ExecuteScalar());
                    }
					string sql2 = "UPDATE MailboxData SET Flagged=@Flagged WHERE RecNo=@RecNo";
                    using (IDbCommand cmd2 = DbUtils.CreateCommand(sql2, conn))
                    {
                        DbUtils.AddParameter(cmd2, "@Flagged", !flag);
                        DbUtils.AddParameter(cmd2, "@RecNo", dbRecNo);
                        cmd2.ExecuteNonQuery();
                    }
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Toggles the deleted flag
		/// </summary>
		/// <param name="connString">Datbase connection string</param>
		/// <param name="dbRecNo">Mail database record number</param>
		public static void ToggleDeletedFlag(string connString, int dbRecNo)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string sql = "SELECT Deleted FROM MailboxData WHERE RecNo=@RecNo";
                    bool flag;
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@RecNo", dbRecNo);
                        flag = Convert.ToBoolean(cmd.ExecuteScalar());
                    }
					string sql2 = "UPDATE MailboxData SET Deleted=@Deleted WHERE RecNo=@RecNo";
                    using (IDbCommand cmd2 = DbUtils.CreateCommand(sql2, conn))
                    {
                        DbUtils.AddParameter(cmd2, "@Deleted", !flag);
                        DbUtils.AddParameter(cmd2, "@RecNo", dbRecNo);
                        cmd2.ExecuteNonQuery();
                    }
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// For quick emptying of the trash can the whole list can be totally erased per se.
		/// </summary>
		/// <param name="connString"></param>
		/// <param name="userFolder"></param>
		public static void PurgeAllMarked(string connString, string userFolder)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					string mailboxId = MakeMailboxId(userFolder);
					List<int> uids = new List<int>();
					string sql = "SELECT Uid FROM MailboxData WHERE MailboxID=@MailboxID AND Deleted=1";
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        IDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                int uid = Convert.ToInt32(reader["Uid"]);
                                uids.Add(uid);
                            }
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }

					// Now perform deletions
					foreach(int uid in uids)
					{
						DeleteMessage(conn, userFolder, uid);
					}
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Retrieves the message size by the message UID
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID</param>
		/// <param name="dbRecNo">Database record number out parameter</param>
		/// <param name="seen">Seen flag out parameter</param>
		/// <param name="answered">Answered flag out parameter</param>
		/// <param name="flagged">Flagged flag out parameter</param>
		/// <param name="deleted">Deleted flag out parameter</param>
		/// <param name="draft">Drafts flag out parameter</param>
		/// <param name="recent">Recent flag out parameter</param>
		/// <param name="subject">Message subject out parameter</param>
		/// <param name="from">Sender address out parameter</param>
		/// <param name="size">Message size out parameter</param>
		/// <param name="dateTime">Message received date out parameter</param>
		public static void RetrieveMessageData(IDbConnection conn, string userFolder, int uid, ref int dbRecNo, ref bool seen, ref bool answered, ref bool flagged, ref bool deleted,
			ref bool draft, ref bool recent, ref string subject, ref string from, ref int size, ref DateTime dateTime)
		{
			string mailboxId = MakeMailboxId(userFolder);
			string sql =  "SELECT RecNo, Seen, Answered, Flagged, Deleted, Draft, Recent, Subject, FromAddr, Size, Received FROM MailboxData WHERE Uid=@Uid AND MailboxID=@MailboxID";
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@Uid", uid);
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                IDataReader reader = cmd.ExecuteReader();
                try
                {
                    if (reader.Read())
                    {
                        dbRecNo = Convert.ToInt32(reader["RecNo"]);
                        seen = Convert.ToBoolean(reader["Seen"]);
                        answered = Convert.ToBoolean(reader["Answered"]);
                        flagged = Convert.ToBoolean(reader["Flagged"]);
                        deleted = Convert.ToBoolean(reader["Deleted"]);
                        draft = Convert.ToBoolean(reader["Draft"]);
                        recent = Convert.ToBoolean(reader["Recent"]);
                        object o = reader["Subject"];
                        if (o == null) subject = null;
                        else subject = Convert.ToString(o).Trim();
                        o = reader["FromAddr"];
                        if (o == null) from = null;
                        else from = Convert.ToString(o).Trim();
                        size = Convert.ToInt32(reader["Size"]);
                        dateTime = Convert.ToDateTime(reader["Received"]);
                    }
                }
                finally
                {
                    reader.Close();
                }
            }
		}

		/// <summary>
		/// Retrieves the message size by the message UID
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID</param>
		/// <returns>Size of the message</returns>
		public static int RetrieveMessageSize(string connString, string userFolder, int uid)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					return RetrieveMessageSize(conn, userFolder, uid);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Retrieves the message size by the message UID
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID</param>
		/// <returns>Size of the message</returns>
		public static int RetrieveMessageSize(IDbConnection conn, string userFolder, int uid)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "SELECT Size FROM MailboxData WHERE Uid=@Uid AND MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Uid", uid);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
			}
		}

		/// <summary>
		/// Retrieves the message DateTime by the message UID
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID</param>
		/// <returns>Received manipulation time of the message</returns>
		public static DateTime RetrieveMessageDateTime(string connString, string userFolder, int uid)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					return RetrieveMessageDateTime(conn, userFolder, uid);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Retrieves the message DateTime by the message UID
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <param name="uid">Message UID</param>
		/// <returns>Received manipulation time of the message</returns>
		public static DateTime RetrieveMessageDateTime(IDbConnection conn, string userFolder, int uid)
		{
			lock (theLock)
			{
				string mailboxId = MakeMailboxId(userFolder);
				string sql = "SELECT Received FROM MailboxData WHERE Uid=@Uid AND MailboxID=@MailboxID";
                using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                {
                    DbUtils.AddParameter(cmd, "@Uid", uid);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    return Convert.ToDateTime(cmd.ExecuteScalar());
                }
			}
		}

		/// <summary>
		/// Returns a list of UIDs 
		/// </summary>
		/// <param name="conn">Database connection</param>
		/// <param name="sqlString">SQL string to execute</param>
		/// <param name="userFolder">User mail folder</param>
		/// <returns>List of found UIDs</returns>
		public static List<int> GetSearchResults(IDbConnection conn, string sqlString, string userFolder)
		{
			List<int> uids = new List<int>();
			string mailboxId = MakeMailboxId(userFolder);
			string sql = "SELECT Uid FROM MailboxData WHERE "+sqlString+" AND MailboxID=@MailboxID";
			if (sqlString == "")
			{
				sql = "SELECT Uid FROM MailboxData WHERE MailboxID=@MailboxID";
			}
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                IDataReader reader = cmd.ExecuteReader();
                try
                {
                    while (reader.Read())
                    {
                        int uid = Convert.ToInt32(reader["Uid"]);
                        uids.Add(uid);
                    }
                    return uids;
                }
                finally
                {
                    reader.Close();
                }
            }
		}

		/// <summary>
		/// Returns all Uids for user sorted by the Uid (IMAP)
		/// </summary>
		/// <param name="connString">DB Connection</param>
		/// <param name="userFolder">User mail folder</param>
		/// <returns>List of uids</returns>
		public static List<int> GetAllUids(string connString, string userFolder)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();
				try
				{
					List<int> uids = new List<int>();
					string mailboxId = MakeMailboxId(userFolder);
					string sql = "SELECT Uid FROM MailboxData WHERE MailboxID=@MailboxID";
                    using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                        IDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            while (reader.Read())
                            {
                                int uid = Convert.ToInt32(reader["Uid"]);
                                uids.Add(uid);
                            }
                            return uids;
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
				}
				finally
				{
					conn.Close();
				}
			}
		}
	}
}
