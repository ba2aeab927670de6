/*
 * Static helpers that serve the web mail pages by reading and writing the mail database and the
 * .eml files behind a user's Session. Most methods open their own connection, run their statements
 * inside a lock on one shared object, and close the connection in a finally block. GetEmailItems
 * fills session.EmailItems, newest first, and the UID lookups and EmptyFolder then work from that
 * list. GetMessage, GetMessageSource and the single-message flag methods read
 * session.CurrentEmailItem.Uid, so a current item must be set before they are called. Folder paths
 * come from session.CurrentPathOnServer, or from session.UserRoot joined with a folder name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Galranex.Internet;
using Galranex.MailServer.Data;
using Galranex.MailServer.Db;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;

namespace Galranex.Web
{
    public static class EmailLogic
    {
        /// <summary>
        /// One lock shared by every session in the process, so the database work guarded by it runs
        /// one call at a time. Monitor locks are re-entrant, so GetCurrentMessageUidl can take it
        /// again while its caller already holds it.
        /// </summary>
        private static readonly object theLock = new object();

        /// <summary>
        /// Builds the user's address from the first domain returned for the user's domain group.
        /// The list order from DomainsAndGroups decides which domain is used.
        /// </summary>
        public static string GetEmailForUser(IServerSettings serverSettings, UserRecord userRecord)
        {
            var domainList = DomainsAndGroups.GetDomainsByDomainGroup(serverSettings.ConnectionString, userRecord.DomainGroup);

            // With no domain in the group, the bare user name is returned and no @ is added.
            if (domainList.Count > 0)
                return userRecord.UserName + "@" + domainList[0];
            else
                return userRecord.UserName;
        }

        /// <summary>
        /// Writes the given password value unchanged to the row with this RecNo and stamps the
        /// change time in local server time. If no row has that RecNo, nothing is updated and no
        /// error is raised.
        /// </summary>
        public static void UpdatePassword(IServerSettings serverSettings, string password, int recNo)
        {
            lock (theLock)
            {
                var conn = DbUtils.CreateConnection(serverSettings.ConnectionString);
                conn.Open();

                try
                {
                    var sqlCmd = "UPDATE Users SET Password=@Password,LastPasswordChangedDate=@LastPasswordChangedDate WHERE RecNo=@RecNo";
                    IDbCommand idbCommand = DbUtils.CreateCommand(sqlCmd, conn);
                    DbUtils.AddParameter(idbCommand, "@Password", password);
                    DbUtils.AddParameter(idbCommand, "@LastPasswordChangedDate", DateTime.Now);
                    DbUtils.AddParameter(idbCommand, "@RecNo", recNo);
                    idbCommand.ExecuteNonQuery();
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Saves the autoresponder settings on the logged-in user's row. The user is identified by
        /// session.UserRecord.RecNo, not by a parameter.
        /// </summary>
        public static void UpdateAutoResponder(IServerSettings serverSettings, Session session, bool enabled, string subject, string body, int hours)
        {
            lock (theLock)
            {
                var conn = DbUtils.CreateConnection(serverSettings.ConnectionString);
                conn.Open();

                try
                {
                    var sqlCmd = "UPDATE Users SET AutoresponderEnabled=@Enabled,AutoresponderSubject=@Subject,AutoresponderBody=@Body,AutoresponderEncoding=@Encoding,AutoresponderCharSet=@CharSet,AutoresponderHours=@Hours WHERE RecNo=@RecNo";
                    IDbCommand idbCommand = DbUtils.CreateCommand(sqlCmd, conn);
                    DbUtils.AddParameter(idbCommand, "@Enabled", enabled);
                    DbUtils.AddParameter(idbCommand, "@Subject", subject);
                    DbUtils.AddParameter(idbCommand, "@Body", body);
                    // The encoding code and the charset are fixed values and do not depend on the
                    // subject or body passed in.
                    DbUtils.AddParameter(idbCommand, "@Encoding", 4);
                    DbUtils.AddParameter(idbCommand, "@CharSet", "utf-8");
                    DbUtils.AddParameter(idbCommand, "@Hours", hours);
                    DbUtils.AddParameter(idbCommand, "@RecNo", session.UserRecord.RecNo);
                    idbCommand.ExecuteNonQuery();
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Copies RealName, ReturnAddress, SentItemsFolder and PageSize from the in-memory
        /// session.UserRecord to the database. The caller must change the record before calling,
        /// and other columns are left as they are.
        /// </summary>
        public static void UpdateUser(IServerSettings serverSettings, Session session)
        {
            lock (theLock)
            {
                var conn = DbUtils.CreateConnection(serverSettings.ConnectionString);
                conn.Open();

                try
                {
                    var sqlCmd = "UPDATE Users SET RealName=@RealName,ReturnAddress=@ReturnAddress,SentItemsFolder=@SentItemsFolder,PageSize=@PageSize WHERE RecNo=@RecNo";
                    IDbCommand idbCommand = DbUtils.CreateCommand(sqlCmd, conn);
                    DbUtils.AddParameter(idbCommand, "@RealName", session.UserRecord.RealName);
                    DbUtils.AddParameter(idbCommand, "@ReturnAddress", session.UserRecord.ReturnAddress);
                    DbUtils.AddParameter(idbCommand, "@SentItemsFolder", session.UserRecord.SentItemsFolder);
                    DbUtils.AddParameter(idbCommand, "@PageSize", session.UserRecord.PageSize);
                    DbUtils.AddParameter(idbCommand, "@RecNo", session.UserRecord.RecNo);
                    idbCommand.ExecuteNonQuery();
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Sets session.Index to the position of the first item whose Uid matches, using a linear
        /// scan of the list loaded by GetEmailItems. For example, Uids [9, 7, 4] and uid 7 give
        /// Index 1.
        /// </summary>
        public static void SelectEmailByUid(int uid, Session session)
        {
            for (int i = 0; i < session.EmailItems.Count; ++i)
            {
                if (session.EmailItems[i].Uid == uid)
                {
                    session.Index = i;
                    return;
                }
            }
            // Reached only when no item matches, so -1 means the UID is not in the loaded list.
            session.Index = -1;
        }

        /// <summary>
        /// Returns the first loaded item with this Uid, or null if there is none. It works from
        /// session.EmailItems only and does not query the database.
        /// </summary>
        public static EmailItem GetEmailItemByUid(int uid, Session session)
        {
            foreach (var item in session.EmailItems)
            {
                if (item.Uid == uid)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends a timestamped line only when the log file already exists. Creating the file
        /// turns logging on and deleting it turns logging off.
        /// </summary>
        private static void DebugLog(string str)
        {
            const string logFile = @"c:\temp\webdebuglog.txt";
            if (File.Exists(logFile))
            {
                using (StreamWriter sw = new StreamWriter(logFile, true))
                {
                    sw.WriteLine(string.Format("{0} - {1}", DateTime.Now, str));
                }
            }
        }

        /// <summary>
        /// Reloads the current folder into session.EmailItems, sorted by Received with the newest
        /// first. The mailbox is chosen by the ID made from session.CurrentPathOnServer.
        /// </summary>
        public static void GetEmailItems(IServerSettings serverSettings, Session session)
        {
            lock (theLock)
            {
                // The list is cleared before the query runs. If opening the connection or reading
                // rows throws, the session is left with an empty or partly filled list.
                session.EmailItems.Clear();

                var conn = DbUtils.CreateConnection(serverSettings.ConnectionString);
                conn.Open();
                try
                {
                    string path = session.CurrentPathOnServer;
                    string mailboxId = Mailboxes.MakeMailboxId(path);

                    var sql = "SELECT RecNo,Uid,Uidl,Received,Headers,Size,Answered,Flagged,Deleted,Seen,Subject,FromAddr FROM MailboxData WHERE MailboxID=@MailboxID ORDER BY Received DESC";
                    IDbCommand dbCommand = DbUtils.CreateCommand(sql, conn);
                    DbUtils.AddParameter(dbCommand, "@MailboxID", mailboxId);
                    IDataReader dr = dbCommand.ExecuteReader();

                    try
                    {
                        while (dr.Read())
                        {
                            // Every string column is trimmed. From and Subject also pass through
                            // MimeUtils.InlineDecode, and the Seen column is mapped to the Read
                            // property.
                            var emailItem = new EmailItem()
                            {
                                RecNo = Convert.ToInt32(dr["RecNo"]),
                                Uid = Convert.ToInt32(dr["Uid"]),
                                Uidl = Convert.ToString(dr["Uidl"]).Trim(),
                                From = MimeUtils.InlineDecode(Convert.ToString(dr["FromAddr"]).Trim()),
                                Subject = MimeUtils.InlineDecode(Convert.ToString(dr["Subject"]).Trim()),
                                Read = Convert.ToBoolean(dr["Seen"]),
                                Flagged = Convert.ToBoolean(dr["Flagged"]),
                                Deleted = Convert.ToBoolean(dr["Deleted"]),
                                Answered = Convert.ToBoolean(dr["Answered"]),
                                Size = Convert.ToInt32(dr["Size"]),
                                Date = Convert.ToDateTime(dr["Received"]),
                                Headers = Convert.ToString(dr["Headers"]).Trim()
                            };

                            session.EmailItems.Add(emailItem);
                        }
                    }
                    finally
                    {
                        dr.Close();
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Looks up the stored Uidl of the current item in the current mailbox, using a connection
        /// the caller has already opened. It returns "" when no row matches or the column is NULL,
        /// and both callers treat "" as a missing message.
        /// </summary>
        private static string GetCurrentMessageUidl(IDbConnection conn, Session session)
        {
            lock (theLock)
            {
                string path = session.CurrentPathOnServer;
                string mailboxId = Mailboxes.MakeMailboxId(path);

                var sqlToGetFilename = "SELECT Uidl FROM MailboxData WHERE Uid=@Uid AND MailboxID=@MailboxID";
                IDbCommand cmdToGetFilename = DbUtils.CreateCommand(sqlToGetFilename, conn);
                DbUtils.AddParameter(cmdToGetFilename, "@Uid", session.CurrentEmailItem.Uid);
                DbUtils.AddParameter(cmdToGetFilename, "@MailboxID", mailboxId);
                var obj = cmdToGetFilename.ExecuteScalar();
                if (obj != null && obj != DBNull.Value)
                    return Convert.ToString(obj).Trim();
                else
                    return "";
            }
        }

        public static string GetMessageSource(IServerSettings serverSettings, Session session)
        {
            lock (theLock)
            {
                var conn = DbUtils.CreateConnection(serverSettings.ConnectionString);
                conn.Open();

                try
                {
                    string uidl = GetCurrentMessageUidl(conn, session);
                    // An empty Uidl means the database has no row for this message, so the method
                    // stops before trying any file path.
                    if (uidl == "") throw new Exception("Cannot find the message.");

                    string path = session.CurrentPathOnServer;
                    string fileName = Path.Combine(path, uidl + ".eml");
                    // The file name is the Uidl plus .eml inside the folder path. Replace is
                    // case-sensitive and needs slashes on both sides, so only an exact /Inbox/
                    // segment becomes /INBOX/.
                    fileName = StringUtils.NormalizePath(fileName, true).Replace(@"/Inbox/", @"/INBOX/");

                    return File.ReadAllText(fileName);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Opens the current message as a MimeMessage and reports its Deleted flag through the out
        /// parameter. The out value is set only when the method returns normally.
        /// </summary>
        public static MimeMessage GetMessage(IServerSettings serverSettings, Session session, out bool deleted)
        {
            lock (theLock)
            {
                var conn = DbUtils.CreateConnection(serverSettings.ConnectionString);
                conn.Open();

                try
                {
                    string uidl = GetCurrentMessageUidl(conn, session);
                    if (uidl == "") throw new Exception("Cannot find the message.");

                    string path = session.CurrentPathOnServer;
                    string fileName = Path.Combine(path, uidl + ".eml");
                    fileName = StringUtils.NormalizePath(fileName, true).Replace(@"/Inbox/", @"/INBOX/");

                    // The Seen flag is written before the file is read and outside any
                    // transaction. If reading the file then fails, the message still stays marked
                    // as seen.
                    Galranex.MailServer.Data.Mailboxes.SetSeenFlag(conn, path, session.CurrentEmailItem.Uid, true);
                    deleted = Galranex.MailServer.Data.Mailboxes.GetDeletedFlag(conn, path, session.CurrentEmailItem.Uid);

                    // The whole file is read once only to pick an encoding with
                    // MimeUtils.TryToGetEncoding. MimeMessage is then built from the file name and
                    // that encoding.
                    string data = File.ReadAllText(fileName);
                    Encoding encoding = MimeUtils.TryToGetEncoding(data);
                    return new MimeMessage(fileName, encoding);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Marks the current item deleted through Mailboxes.SetDeletedFlag. UndeleteMessage makes
        /// the same call with false, and SetAnsweredFlag sets the Answered flag the same way.
        /// </summary>
        public static void DeleteMessage(IServerSettings serverSettings, Session session)
        {
            Galranex.MailServer.Data.Mailboxes.SetDeletedFlag(serverSettings.ConnectionString, session.CurrentPathOnServer, session.CurrentEmailItem.Uid, true);
        }

        public static void UndeleteMessage(IServerSettings serverSettings, Session session)
        {
            Galranex.MailServer.Data.Mailboxes.SetDeletedFlag(serverSettings.ConnectionString, session.CurrentPathOnServer, session.CurrentEmailItem.Uid, false);
        }

        public static void SetAnsweredFlag(IServerSettings serverSettings, Session session)
        {
            Galranex.MailServer.Data.Mailboxes.SetAnsweredFlag(serverSettings.ConnectionString, session.CurrentPathOnServer, session.CurrentEmailItem.Uid, true);
        }

        /// <summary>
        /// Copies each UID from the current folder to destFolder, which is taken relative to
        /// session.UserRoot. This method takes no lock of its own.
        /// </summary>
        public static void CopyMessages(IServerSettings serverSettings, Session session, string destFolder, List<int> uids)
        {
            var fromFolder = session.CurrentPathOnServer;
            var toFolder = Path.Combine(session.UserRoot, destFolder);
            int numCopied = 0;
            // Both counters are passed by reference to every CopyMessage call, so any change one
            // call makes is seen by the next. Their final values are discarded.
            int nextUid = 0;

            foreach (var uid in uids)
            {
                Galranex.MailServer.Data.Mailboxes.CopyMessage(serverSettings.ConnectionString, uid, fromFolder, toFolder, ref numCopied, ref nextUid);
            }
        }

        /// <summary>
        /// Sets or clears Flagged for one item, matching it by the item's Uid within the current
        /// mailbox. The in-memory EmailItem is not changed.
        /// </summary>
        public static void SetFlaggedFlag(IServerSettings serverSettings, Session session, EmailItem emailItem, bool onOff)
        {
            lock (theLock)
            {
                string path = session.CurrentPathOnServer;
                string mailboxId = Mailboxes.MakeMailboxId(path);
                var conn = DbUtils.CreateConnection(serverSettings.ConnectionString);
                conn.Open();
                try
                {
                    var sql = "UPDATE MailboxData SET Flagged=@Flagged WHERE MailboxID=@MailboxID AND Uid=@Uid";
                    using (var dbCommand = DbUtils.CreateCommand(sql, conn))
                    {
                        DbUtils.AddParameter(dbCommand, "@Flagged", onOff);
                        DbUtils.AddParameter(dbCommand, "@MailboxID", mailboxId);
                        DbUtils.AddParameter(dbCommand, "@Uid", emailItem.Uid);
                        dbCommand.ExecuteNonQuery();
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Applies one flag change to many UIDs in a single UPDATE. Only the mailbox ID is passed
        /// as a parameter, and the UID list is written into the SQL text.
        /// </summary>
        public static void SetFlags(IServerSettings serverSettings, Session session, Flags flagsAction, List<int> uids)
        {
            lock (theLock)
            {
                string path = session.CurrentPathOnServer;
                string mailboxId = Mailboxes.MakeMailboxId(path);
                var conn = DbUtils.CreateConnection(serverSettings.ConnectionString);
                conn.Open();
                try
                {
                    string sql = "";
                    switch (flagsAction)
                    {
                        case Flags.Seen:
                            sql = "UPDATE MailboxData SET Seen=1 WHERE MailboxID=@MailboxID AND Uid IN ";
                            break;
                        case Flags.Unseen:
                            sql = "UPDATE MailboxData SET Seen=0 WHERE MailboxID=@MailboxID AND Uid IN ";
                            break;
                        case Flags.Flagged:
                            sql = "UPDATE MailboxData SET Flagged=1 WHERE MailboxID=@MailboxID AND Uid IN ";
                            break;
                        case Flags.Unflagged:
                            sql = "UPDATE MailboxData SET Flagged=0 WHERE MailboxID=@MailboxID AND Uid IN ";
                            break;
                        case Flags.Deleted:
                            sql = "UPDATE MailboxData SET Deleted=1 WHERE MailboxID=@MailboxID AND Uid IN ";
                            break;
                        case Flags.Undeleted:
                            sql = "UPDATE MailboxData SET Deleted=0 WHERE MailboxID=@MailboxID AND Uid IN ";
                            break;
                    }
                    // Any Flags value without a case leaves sql empty and ends here, before the
                    // database is touched.
                    if (sql == "")
                    {
                        throw new Exception("Cannot determine flags action");
                    }
                    // The integer UIDs are joined with commas, so the UIDs [3, 7, 9] give the
                    // clause "Uid IN (3,7,9)".
                    string strUids = "(" + string.Join(",", uids) + ")";
                    sql = sql + strUids;

                    var dbCommand = DbUtils.CreateCommand(sql, conn);
                    DbUtils.AddParameter(dbCommand, "@MailboxID", mailboxId);
                    dbCommand.ExecuteNonQuery();
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Hands the purge of the current folder to Mailboxes.PurgeAllMarked, which receives only
        /// the connection string and the folder path.
        /// </summary>
        public static void PurgeMessages(IServerSettings serverSettings, Session session)
        {
            Mailboxes.PurgeAllMarked(serverSettings.ConnectionString, session.CurrentPathOnServer);
        }

        /// <summary>
        /// Deletes every message in the session's loaded list, one call per item, over one shared
        /// connection. Messages that reached the folder after the last GetEmailItems call are not
        /// in the list and are left alone.
        /// </summary>
        public static void EmptyFolder(IServerSettings serverSettings, Session session)
        {
            lock (theLock)
            {
                var path = session.CurrentPathOnServer;
                var conn = DbUtils.CreateConnection(serverSettings.ConnectionString);
                conn.Open();
                try
                {
                    foreach (var emailItem in session.EmailItems)
                    {
                        Mailboxes.DeleteMessage(conn, path, emailItem.Uid);
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Deletes each listed UID from the current folder over one connection. There is no
        /// transaction, so a failure partway leaves the earlier deletions in place.
        /// </summary>
        public static void DeleteMessages(IServerSettings serverSettings, Session session, List<int> uids)
        {
            lock (theLock)
            {
                var path = session.CurrentPathOnServer;
                var conn = DbUtils.CreateConnection(serverSettings.ConnectionString);
                conn.Open();
                try
                {
                    foreach (var uid in uids)
                    {
                        Mailboxes.DeleteMessage(conn, path, uid);
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Stores the sent message in the user's sent-items folder under a new 32-hex-digit GUID
        /// name, with the current local time. The message text comes from message.ToString().
        /// </summary>
        public static void CopyToSentItems(IServerSettings serverSettings, Session session, MimeMessage message)
        {
            // An empty SentItemsFolder turns this off, and in that case nothing is stored.
            if (session.UserRecord.SentItemsFolder != "")
            {
                var toFolder = Path.Combine(session.UserRoot, session.UserRecord.SentItemsFolder);
                Galranex.MailServer.Data.Mailboxes.PutToMailbox(serverSettings.ConnectionString, toFolder,
                    Guid.NewGuid().ToString("N"), DateTime.Now, message.ToString(), true);
            }
        }
    }
}
