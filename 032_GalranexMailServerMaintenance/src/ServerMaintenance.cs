/*
 * Rebuilds the mail server's database from the users directory tree and a temporary XML snapshot,
 * and re-syncs single domain groups or users with their directories. RebuildServer first dumps the
 * current database to TempData.xml, empties the tables, and then re-inserts data in this order:
 * domain groups, users, distribution lists, mailbags and the delivery queue. Each step reads back
 * from that same XML file. Domain groups and user names come from the directories under UsersPath,
 * while their settings come from the XML. Mailbox contents always come from the .eml files on
 * disk. Progress is reported only through OnLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.SqlClient;

using Galranex.MailServer.Data;
using Galranex.MailServer.Db;
using Galranex.MailServer.Data.Records;
using Galranex.Delivery;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using Galranex.Internet;
using Galranex.MailServer.DKIM;

namespace Galranex.MailServer.Maintenance
{
    public class ServerMaintenance
	{
        /// <summary>
        /// Holds every path and the connection string used below. The temp file path is built as
        /// ProgramPath + "TempData.xml" with no separator added, so ProgramPath must already end
        /// with one (e.g. "C:\Srv\" gives "C:\Srv\TempData.xml").
        /// </summary>
        private IServerSettings serverSettings = new XmlServerSettings(true);

        /// <summary>
        /// Optional sink for progress messages; when it is null, AddToLog discards them.
        /// </summary>
        public MaintenanceLogDelegate OnLog { get; set; }

        void AddToLog(string msg)
        {
            if (OnLog != null) OnLog(this, msg);
        }

        /// <summary>
        /// The table name is formatted straight into the SQL text; every caller passes a fixed
        /// literal.
        /// </summary>
        void ResetTable(string tableName, IDbConnection conn)
        {
            AddToLog(string.Format("Resetting the table \"{0}\"", tableName));

            string cmdText = "";
            // On SQL Server the table is truncated and its identity is reseeded to 1. Every other
            // provider gets a plain DELETE.
            if (conn is SqlConnection) {
                cmdText = string.Format("TRUNCATE TABLE {0}; DBCC CHECKIDENT ({0}, RESEED, 1)", tableName);
            }
            else {
                cmdText = "DELETE FROM " + tableName;
            }
            IDbCommand cmd = DbUtils.CreateCommand(cmdText, conn);
            cmd.ExecuteNonQuery();
        }
		
		/// <summary>
		/// Empties all 19 tables over one connection. If a reset throws, the remaining tables keep
		/// their data and the finally block still closes the connection.
		/// </summary>
		void ResetDatabases()
		{
            IDbConnection conn = DbUtils.CreateConnection(serverSettings.ConnectionString);
			conn.Open();
			try
			{
                ResetTable("AddressValidationCache", conn);
                ResetTable("AutoLockout", conn);
				ResetTable("AutoresponderCache", conn);
                ResetTable("Contacts", conn);
				ResetTable("DeliveryQueue", conn);
                ResetTable("DistribLists", conn);
                ResetTable("DnsCache", conn);
                ResetTable("DomainGroups", conn);
                ResetTable("Domains", conn);
                ResetTable("Greylisting", conn);
				ResetTable("LockedOut", conn);
				ResetTable("Mailbags", conn);
				ResetTable("MailboxData", conn);
				ResetTable("MailboxInfo", conn);
                ResetTable("PopBeforeSmtp", conn);
                ResetTable("RemotingTokens", conn);
                ResetTable("Stats", conn);
                ResetTable("Users", conn);
				ResetTable("UserStats", conn);
			}
			finally
			{
				conn.Close();
			}
		}

        /// <summary>
        /// The XML dump runs before the reset, so if writing it throws, ResetDatabases is never
        /// reached. RebuildUsers reads group names from the database, so it must run after
        /// RebuildDomainGroups has inserted them.
        /// </summary>
        public void RebuildServer()
        {
            string fileName = serverSettings.ProgramPath + @"TempData.xml";

            AddToLog("Writing existing data into a XML file");
            TempStorage.FromDbToXml(fileName);
            AddToLog("XML file has been created");

            AddToLog("Resetting databases");
            ResetDatabases();

            RebuildDomainGroups();
            RebuildUsers();
            RebuildDistribLists();
            RebuildMailbags();
            RebuildDeliveryQueue();
        }

		void RebuildDeliveryQueue()
		{
            AddToLog("Rebuilding delivery queue");

            string fileName = serverSettings.ProgramPath + @"TempData.xml";
            List<DeliveryQueueItem> items = TempStorage.GetDeliveryQueueItems(fileName);
            if (items != null) {
                int count = items.Count;
                for (int i = 0, n = items.Count; i < n; i++)
                {
                    DeliveryQueueItem item = items[i];

                    // Items whose message file no longer exists are skipped. The log still numbers
                    // items by list position, so skips leave gaps, e.g. "3 of 5" followed by "5 of
                    // 5".
                    if (File.Exists(item.FileName))
                    {
                        AddToLog(string.Format("Inserting delivery queue item {0} of {1}", i + 1, count));
                        DeliveryQueue.InsertDeliveryQueueItem(serverSettings.ConnectionString, item);
                    }
                }
            }
		}

        void RebuildDistribLists()
        {
            AddToLog("Rebuilding distribution lists");

            string fileName = serverSettings.ProgramPath + @"TempData.xml";
            // Groups come from the directory scan, but list names and contents come from the XML.
            // A list stored under a group that has no directory is not restored.
            foreach (string domainGroup in GetDomainGroups())
                foreach (string listName in TempStorage.GetDistribListNames(fileName, domainGroup))
                {
                    AddToLog("Inserting distribution list " + listName);
                    DistribLists.InsertDistribList(serverSettings.ConnectionString, TempStorage.GetDistribList(fileName, listName, domainGroup));
                }
        }

        void RebuildMailbags()
        {
            AddToLog("Rebuilding mailbags");

            string fileName = serverSettings.ProgramPath + @"TempData.xml";
            List<MailbagRecord> mailbags = TempStorage.GetMailbags(fileName);
            // A null list from the snapshot means no mailbags are inserted.
            if (mailbags != null) {
                foreach (MailbagRecord mr in mailbags) {
                    AddToLog("Inserting mailbag " + mr.DomainName);
                    Mailbags.InsertMailbag(serverSettings.ConnectionString, mr);
                }
            }
        }

        void RebuildUsers()
        {
            AddToLog("Adding users according to directory structure");

            List<string> domainGroups = DomainsAndGroups.GetDomainGroups(serverSettings.ConnectionString);
            foreach (string s in domainGroups)
            {
                AddToLog("Processing domain group " + s);
                AddUsersForDomainGroup(s);
            }
        }

        /// <summary>
        /// Each subdirectory of UsersPath/group/ is treated as one user. A user that exists only in
        /// the XML snapshot and has no directory is not restored.
        /// </summary>
        void AddUsersForDomainGroup(string domainGroup)
        {
            IServerOptions options = SqlServerOptions.Create(serverSettings.ConnectionString);

            string fileName = serverSettings.ProgramPath + @"TempData.xml";
            string domainDir = serverSettings.UsersPath + domainGroup + "/";
            string[] dirs = Directory.GetDirectories(domainDir);
            foreach (string s in dirs)
            {
                bool exists = true;

                string userName = Path.GetFileName(s);
                AddToLog("Processing user " + userName);

                UserRecord ur = TempStorage.GetUserRecord(fileName, userName, domainGroup);

                // There is no snapshot record for this directory, so a fresh record gets defaults
                // and the password "default". The exists flag then skips restoring its password
                // and contacts.
                if (ur == null) {
                    exists = false;

                    ur = new UserRecord();
                    ur.AssignDefaults(serverSettings.ConnectionString);
                    ur.UserName = userName;
                    ur.DomainGroup = domainGroup;
                    ur.Password = "default";
                }

                Users.InsertUser(serverSettings.ConnectionString, serverSettings.UsersPath, ur, options);

                if (exists)
                {
                    // A record number of -1 means the inserted user could not be looked up, so
                    // both the password write and the contact restore are skipped.
                    int recNo = Users.GetUserRecNo(serverSettings.ConnectionString, userName, domainGroup);
                    if (recNo != -1)
                        Users.SetRowPasswordForUser(serverSettings.ConnectionString, recNo, ur.Password);
                    List<ContactRecord> contacts = TempStorage.GetContactsForUser(fileName, userName, domainGroup);
                    if (recNo != -1 && contacts != null)
                        foreach (ContactRecord contact in contacts)
                        {
                            // Contacts are re-pointed to the user's current record number, which
                            // is read after the insert, instead of the number stored in the
                            // snapshot.
                            contact.UserRecNo = recNo;
                            Contacts.AddContactRecord(serverSettings.ConnectionString, contact);
                        }
                }

                // Runs for every user directory, new or restored, so mailbox rows are rebuilt from
                // the .eml files.
                RebuildUser(userName, domainGroup);
            }
        }

        void RebuildDomainGroups()
        {
            string fileName = serverSettings.ProgramPath + @"TempData.xml";

            List<string> domainGroups = GetDomainGroups();
            foreach (string s in domainGroups) 
            {
                AddToLog(string.Format("Processing domain group \"{0}\"", s));
                DomainGroupRecord dgr = TempStorage.GetDomainGroupRecord(fileName, s);

                // A group directory with no snapshot record is inserted with the property values
                // of a new DomainGroupRecord.
                if (dgr == null) {
                    dgr = new DomainGroupRecord();
                }

                // The directory name wins over any name stored in the snapshot.
                dgr.Name = s;

                DomainsAndGroups.InsertDomainGroup(serverSettings.ConnectionString,
					serverSettings.UsersPath,
                    s,
                    dgr.CatchAllAccount,
                    dgr.BroadcastAccount,
                    dgr.Quota,
                    dgr.MaxUsers,
                    dgr.MaxDistribLists,
                    dgr.LocalHost,
                    dgr.BindIp,
                    dgr.BouncesFrom);

                List<string> domainRecs = TempStorage.GetDomainsForDomainGroup(fileName, s);
                if (domainRecs != null) {
                    foreach (string d in domainRecs) {
                        AddToLog("Adding domain "+ d);

                        DomainsAndGroups.InsertDomain(serverSettings.ConnectionString, d, s);

                        DomainKeysRec dkr = TempStorage.GetDomainKeysRecord(fileName, s, d);
                        if (dkr != null) {
                            AddToLog("Updating domain keys record for domain " + d);
                            // The key record is bound to the domain being added before it is
                            // written.
                            dkr.DomainName = d;
                            DomainsAndGroups.UpdateDomainKeysRec(serverSettings.ConnectionString, dkr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// "_Default" is always first and appears only once. The comparison ignores case, so
        /// directories "_default" and "corp" give ["_Default", "corp"]. "_Default" is listed even
        /// when no such directory exists.
        /// </summary>
        List<string> GetDomainGroups()
        {
            string[] dirs = Directory.GetDirectories(serverSettings.UsersPath);

            List<string> res = new List<string>();
            res.Add("_Default");
            foreach (string s in dirs) {
                string d = Path.GetFileName(s);
                if (string.Compare(d, "_Default", true) != 0) res.Add(d);
            }

            return res;
        }

		public void RebuildDomainGroup(string domainGroup)
		{
            int count = 0;

            // Null or empty selects "_Default", as in RebuildUser.
            if (string.IsNullOrEmpty(domainGroup)) domainGroup = "_Default";

			AddToLog(string.Format("Rebuilding domain group {0}", domainGroup));

            AddToLog("Adding users according to the directory structure");
            // Adding runs before removing. AddMissingUsers also rebuilds the mailboxes of every
            // user directory, including users that already existed.
            count = AddMissingUsers(domainGroup);
            AddToLog(string.Format("{0} user(s) have been added", count));

            AddToLog("Removing users, who present in the database, but not in directories");
            count = RemoveExtraUsers(domainGroup);
            AddToLog(string.Format("{0} user(s) have been removed", count));
		}

		private int RemoveExtraUsers(string domainGroup)
		{
			int count = 0;
            // Blocks on the async lookup by reading Result.
            List<string> users = Users.GetUserNamesForDomainGroupAsync(serverSettings.ConnectionString, domainGroup).Result;
			foreach (string s in users)
			{
                UserRecord ur = Users.GetUserRecord(serverSettings.ConnectionString, s, domainGroup);
                if (ur != null)
                {
                    if (string.IsNullOrEmpty(ur.AliasOf)) {
                        // это пользователь, а не псевдоним...
                        string dir = serverSettings.UsersPath + domainGroup + "/" + s + "/";
                        // Only real users whose UsersPath/group/user/ directory is missing are
                        // deleted. Aliases are never removed here, and the returned count covers
                        // deletions only.
                        if (!Directory.Exists(dir)) {
                            Users.DeleteUser(serverSettings.ConnectionString, serverSettings.UsersPath, ur.RecNo);
                            count++;
                        }
                    }
                }
			}
			return count;
		}

		int AddMissingUsers(string domainGroup)
		{
            IServerOptions options = SqlServerOptions.Create(serverSettings.ConnectionString);

            int count = 0;
			string userDir = serverSettings.UsersPath + domainGroup + "/";
			string[] dirs = Directory.GetDirectories(userDir);
			foreach(string s in dirs)
			{
                UserRecord ur = null;

				string userName = Path.GetFileName(s);
                ur = Users.GetUserRecord(serverSettings.ConnectionString, userName, domainGroup);
                // Only directories without a database user get a new record, with password
                // "default". The returned count covers these creations only.
                if (ur == null)
                {
                    ur = new UserRecord();
                    ur.AssignDefaults(serverSettings.ConnectionString);
                    ur.UserName = userName;
                    ur.DomainGroup = domainGroup;
                    ur.Password = "default";
                    Users.InsertUser(serverSettings.ConnectionString, serverSettings.UsersPath, ur, options);
					AddToLog("User " + userName + " created...  Password is \"default\"");
					count ++;
				}
				RebuildUser(userName, domainGroup);
			}
			return count;
		}

		public void RebuildUser(string userName, string domainGroup)
		{
            if (string.IsNullOrEmpty(domainGroup)) domainGroup = "_Default";

			AddToLog(string.Format("Rebuilding user {0} at domain group {1}", userName, domainGroup));
			// For example, UsersPath "D:/Users/", group "_Default" and user "bob" give
			// "D:/Users/_Default/bob/". Only subdirectories are rebuilt, so files lying directly
			// in the root folder are not read.
			string rootFolder = serverSettings.UsersPath + domainGroup + "/" + userName + "/";
			AddToLog("Root folder " + rootFolder);
			string[] dirs = Directory.GetDirectories(rootFolder);
			foreach (string s in dirs)
				RebuildFolder(s, userName, domainGroup);

			AddToLog(string.Format("Syncrhonizing usage for user {0} at domain group {1}", userName, domainGroup));
		}

        /// <summary>
        /// Each folder is keyed in the mailbox tables by its full path. ResetMailbox runs for a
        /// folder before any of its files are inserted, and subfolders are handled recursively
        /// afterwards.
        /// </summary>
        void RebuildFolder(string folder, string userName, string domainGroup)
		{
			AddToLog("Resetting folder " + folder);
            Mailboxes.ResetMailbox(serverSettings.ConnectionString, folder);

			string[] files = Directory.GetFiles(folder, "*.eml");
			AddToLog(string.Format("Found {0} files", files.Length));
			foreach (string s in files)
			{
				string mimeStr = GetBodyFromFile(s);
				DateTime dateTime = GetCreationDateTime(s);
                int userRecNo = Users.GetUserRecNo(serverSettings.ConnectionString, userName, domainGroup);
                // The UIDL is the file name without its extension, e.g. "12345.eml" gives "12345".
                string uidl = Path.GetFileNameWithoutExtension(s);
				AddToLog("Adding file with UIDL " + uidl);
				Mailboxes.PutToMailboxDb(serverSettings.ConnectionString, folder, uidl, dateTime, mimeStr);
			}

			string[] dirs = Directory.GetDirectories(folder);
			foreach (string s in dirs)
				RebuildFolder(s, userName, domainGroup);
		}

		/// <summary>
		/// FileInfo.CreationTime is in local time, and it becomes the message date stored by
		/// PutToMailboxDb.
		/// </summary>
		private DateTime GetCreationDateTime(string fileName)
		{
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
            return fileInfo.CreationTime;
		}

		/// <summary>
		/// Returns the whole file as one string; the using block disposes the reader even if
		/// reading throws.
		/// </summary>
		string GetBodyFromFile(string fileName)
		{
			using (SimpleReader reader = new SimpleReader(fileName))
				return reader.ReadToEnd();
		}
	}
}
