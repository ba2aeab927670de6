/*
 * Keeps the mail outbox as pairs of a DeliveryQueue row and a message file, where the row stores
 * only the bare file name and every reader rebuilds the full path through MakeFullFileName. That
 * path uses the folder registered for the connection string by SetOutboxPath, or else the folder
 * read from the settings file. Append writes the file and then inserts the row under theLock, and
 * WipeDeliveryItem and FixQueue take the same lock, so a file and its row appear and disappear
 * together as those methods see them. A delivery pass picks RecNos with GetDueRecNos and marks
 * each with SetProcessingFlag. It then ends with SetProcessedFlag or TryLater, and both clear
 * ProcessingStarted again. ClearProcessingFlags, ClanUpProcessingItems and ResetOutbox release
 * marks left over from threads or runs that never finished.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Galranex.Internet;
using Galranex.MailServer.Data;
using Galranex.MailServer.Db;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Utils;

namespace Galranex.Delivery
{
    /// <summary>
    /// The outbox: one row of the DeliveryQueue table per queued message, the message itself in a file
    /// (DeliveryQueue.FileName, a bare file name) in the outbox folder of the server settings.
    /// </summary>
    public static class DeliveryQueue
    {
        /// <summary>
        /// Shared by Append, InsertDeliveryQueueItem, WipeDeliveryItem and FixQueue. Without it,
        /// FixQueue could list a file Append has just written before its row exists and delete it
        /// as orphaned.
        /// </summary>
        private static readonly object theLock = new object();
        /// <summary>
        /// Fallback folder, read from the settings file on first use; null means it has not been
        /// read yet.
        /// </summary>
        private static string outboxPath = null;

        /// <summary>
        /// Column list shared by the readers. History is not in it; GetDeliveryQueueItems appends
        /// it itself.
        /// </summary>
        private const string ItemColumns = "RecNo, FileName, Created, NextAttemptTime, FromAddress, ReturnPath, ToAddresses, Subject, Priority, Processed, " +
            "ProcessingStarted, IsBounce, Domain, Attempts, IpAddress, AuthUser, MailbagDomain, Suspended, IsSpam, BoundIPAddress, Ret, EnvId";

        /// <summary>
        /// Outbox folder per connection string. Every access locks the dictionary itself,
        /// separately from theLock.
        /// </summary>
        private static readonly Dictionary<string, string> outboxPaths = new Dictionary<string, string>();

        /// <summary>Outbox folder of the settings file, for databases no delivery server has named its outbox for.</summary>
        private static string OutboxPath
        {
            get
            {
                // The settings file is read only once; later calls reuse the cached value.
                if (outboxPath == null)
                    outboxPath = new XmlServerSettings(false).OutboxPath;
                return outboxPath;
            }
        }

        /// <summary>Names the outbox folder of the queue in the database connString (done by the delivery server).</summary>
        internal static void SetOutboxPath(string connString, string path)
        {
            lock (outboxPaths)
                outboxPaths[connString] = path;
        }

        private static string GetOutboxPath(string connString)
        {
            lock (outboxPaths)
            {
                string path;
                // A connection string with no registered folder falls back to the settings folder
                // rather than failing.
                return outboxPaths.TryGetValue(connString, out path) ? path : OutboxPath;
            }
        }

        private static string MakeFullFileName(string connString, string fileName)
        {
            // Path.GetFileName drops any folder from the name, so only the outbox folder counts.
            // For example, "C:/old/abc.out" with outbox "D:/outbox" becomes the normalized
            // "D:/outbox/abc.out".
            return StringUtils.NormalizePath(GetOutboxPath(connString) + "/" + Path.GetFileName(fileName), true);
        }

        /// <summary>
        /// Null-safe column reader. null and DBNull become "", and other values are trimmed. Bool,
        /// Int and Date below map the same cases to false, 0 and DateTime.MinValue.
        /// </summary>
        private static string Str(IDataRecord r, string name)
        {
            object o = r[name];
            return o == null || o is DBNull ? "" : o.ToString().Trim();
        }

        private static bool Bool(IDataRecord r, string name)
        {
            object o = r[name];
            return !(o == null || o is DBNull) && Convert.ToBoolean(o);
        }

        private static int Int(IDataRecord r, string name)
        {
            object o = r[name];
            return o == null || o is DBNull ? 0 : Convert.ToInt32(o);
        }

        private static DateTime Date(IDataRecord r, string name)
        {
            object o = r[name];
            return o == null || o is DBNull ? DateTime.MinValue : Convert.ToDateTime(o);
        }

        /// <summary>
        /// Returns null, not "", when the file is gone, so callers can tell a missing file from an
        /// empty message.
        /// </summary>
        private static string ReadFile(string connString, string fileName)
        {
            string path = MakeFullFileName(connString, fileName);
            if (!File.Exists(path))
                return null;
            using (StreamReader reader = new StreamReader(path))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Null both when no row has this RecNo and when its FileName column is null.
        /// </summary>
        private static string GetFileName(IDbConnection conn, int recNo)
        {
            using (IDbCommand cmd = DbUtils.CreateCommand("SELECT FileName FROM DeliveryQueue WHERE RecNo=@RecNo", conn))
            {
                DbUtils.AddParameter(cmd, "@RecNo", recNo);
                object o = cmd.ExecuteScalar();
                return o == null || o is DBNull ? null : o.ToString().Trim();
            }
        }

        /// <summary>
        /// Runs the insert and the identity query as one command, so the scalar result is the RecNo
        /// of this new row. A DbType of "sql" selects SCOPE_IDENTITY; any other value selects
        /// last_insert_rowid.
        /// </summary>
        private static int InsertRow(IDbConnection conn, DeliveryQueueItem item, string ret, string envId)
        {
            string identity = DbUtils.DbType.Equals("sql") ? "SELECT SCOPE_IDENTITY()" : "SELECT last_insert_rowid()";
            string sql = "INSERT INTO DeliveryQueue (FileName, Created, NextAttemptTime, FromAddress, ReturnPath, ToAddresses, Subject, Priority, Processed, " +
                "IsBounce, Domain, Attempts, IpAddress, AuthUser, MailbagDomain, Suspended, History, IsSpam, BoundIPAddress, Ret, EnvId) VALUES " +
                "(@FileName, @Created, @NextAttemptTime, @FromAddress, @ReturnPath, @ToAddresses, @Subject, @Priority, @Processed, " +
                "@IsBounce, @Domain, @Attempts, @IpAddress, @AuthUser, @MailbagDomain, @Suspended, @History, @IsSpam, @BoundIPAddress, @Ret, @EnvId); " + identity;
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                // Only the bare name is stored, matching how MakeFullFileName rebuilds the path on
                // every read.
                DbUtils.AddParameter(cmd, "@FileName", Path.GetFileName(item.FileName));
                DbUtils.AddParameter(cmd, "@Created", item.Created);
                DbUtils.AddParameter(cmd, "@NextAttemptTime", item.NextAttemptTime);
                // Null strings are stored as "", which Str reads back as "" too.
                DbUtils.AddParameter(cmd, "@FromAddress", item.FromAddress ?? "");
                DbUtils.AddParameter(cmd, "@ReturnPath", item.ReturnPath ?? "");
                DbUtils.AddParameter(cmd, "@ToAddresses", item.ToAddresses ?? "");
                string subject = item.Subject ?? "";
                // Subjects longer than 255 characters keep their first 255; a 300-character
                // subject loses its last 45.
                DbUtils.AddParameter(cmd, "@Subject", subject.Length > 255 ? subject.Substring(0, 255) : subject);
                DbUtils.AddParameter(cmd, "@Priority", item.Priority);
                DbUtils.AddParameter(cmd, "@Processed", item.Processed);
                DbUtils.AddParameter(cmd, "@IsBounce", item.IsBounce);
                DbUtils.AddParameter(cmd, "@Domain", item.Domain ?? "");
                DbUtils.AddParameter(cmd, "@Attempts", item.Attempts);
                DbUtils.AddParameter(cmd, "@IpAddress", item.IpAddress ?? "");
                DbUtils.AddParameter(cmd, "@AuthUser", item.AuthUser ?? "");
                DbUtils.AddParameter(cmd, "@MailbagDomain", item.MailbagDomain ?? "");
                DbUtils.AddParameter(cmd, "@Suspended", item.Suspended);
                DbUtils.AddParameter(cmd, "@History", item.History ?? "");
                DbUtils.AddParameter(cmd, "@IsSpam", item.IsSpam);
                DbUtils.AddParameter(cmd, "@BoundIPAddress", item.BoundIpAddress ?? "");
                // Ret and EnvId come from the parameters, not from item.
                DbUtils.AddParameter(cmd, "@Ret", ret ?? "");
                DbUtils.AddParameter(cmd, "@EnvId", envId ?? "");
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        #region Appending

        /// <summary>
        /// Writes the message to a new outbox file and queues it. Returns the RecNo of the queue item, -1 on failure.
        /// </summary>
        public static int Append(string connString, string programPath, string fromAddress, string returnPath, string domain, DsnRecipientList recipients,
            string data, string subject, int priority, string ipAddress, string authUser, bool isBounce, string mailbagDomain, bool isSpam,
            string boundIpAddress, string ret, string envId)
        {
            // A unique name with the ".out" extension, which is the only pattern FixQueue scans
            // when it removes orphaned files.
            string fileName = MakeFullFileName(connString, StringUtils.GenerateUid() + ".out");
            try
            {
                bool suspended = false;
                // The new item starts suspended only when a mailbag domain is given, its record
                // exists and that record is suspended. Otherwise it starts not suspended.
                if (!string.IsNullOrEmpty(mailbagDomain))
                {
                    var mailbag = Mailbags.GetMailbagRecord(connString, mailbagDomain);
                    if (mailbag != null)
                        suspended = mailbag.Suspended;
                }
                var item = new DeliveryQueueItem()
                {
                    FileName = fileName,
                    FromAddress = fromAddress,
                    ReturnPath = returnPath,
                    ToAddresses = recipients.ToString(),
                    Subject = subject,
                    Priority = priority,
                    IsBounce = isBounce,
                    Domain = domain,
                    IpAddress = ipAddress,
                    AuthUser = authUser,
                    MailbagDomain = mailbagDomain ?? "",
                    Suspended = suspended,
                    IsSpam = isSpam,
                    BoundIpAddress = boundIpAddress
                };
                // Both the file write and the row insert happen inside the lock, and the RecNo is
                // returned from inside it.
                lock (theLock) // FixQueue, under the same lock, sees the file and its row together
                {
                    // Creates the outbox folder if it is missing; the call does nothing when the
                    // folder exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    // false overwrites any existing file of that name instead of appending to it.
                    using (StreamWriter writer = new StreamWriter(fileName, false))
                        writer.Write(data);
                    using (IDbConnection conn = DbRecords.Open(connString))
                        return InsertRow(conn, item, ret, envId);
                }
            }
            catch
            {
                // Any exception from the mailbag lookup, the write or the insert lands here. A
                // file that was already written is removed so it does not outlive a failed insert,
                // and -1 is returned.
                if (File.Exists(fileName))
                    File.Delete(fileName);
                return -1;
            }
        }

        /// <summary>
        /// Unpacks the RelayItem field by field into the full overload; DeliveryDomain becomes the
        /// domain argument.
        /// </summary>
        public static int Append(string connString, string programPath, RelayItem item)
        {
            return Append(connString, programPath, item.FromAddress, item.ReturnPath, item.DeliveryDomain, item.Recipients, item.Data, item.Subject,
                item.Priority, item.IPAddress, item.AuthUser, item.IsBounce, item.MailbagDomain, item.IsSpam, item.BoundIpAddress, item.Ret, item.EnvId);
        }

        /// <summary>
        /// Registers an item whose file is already in the outbox (rebuilding the queue).
        /// </summary>
        public static void InsertDeliveryQueueItem(string connString, DeliveryQueueItem item)
        {
            // Writes no file. item.FileName must already name a file in the outbox folder, only
            // its bare name is stored, and Ret and EnvId are stored blank.
            lock (theLock)
            {
                using (IDbConnection conn = DbRecords.Open(connString))
                    InsertRow(conn, item, "", "");
            }
        }

        #endregion

        #region Reading

        public static RelayItem GetRelayItemByRecNo(string connString, int recNo)
        {
            using (IDbConnection conn = DbRecords.Open(connString))
            using (IDbCommand cmd = DbUtils.CreateCommand("SELECT " + ItemColumns + " FROM DeliveryQueue WHERE RecNo=@RecNo", conn))
            {
                DbUtils.AddParameter(cmd, "@RecNo", recNo);
                using (IDataReader r = cmd.ExecuteReader())
                {
                    // Null for an unknown RecNo.
                    if (!r.Read())
                        return null;
                    string data = ReadFile(connString, Str(r, "FileName"));
                    // A row whose file is missing also yields null, so callers cannot tell these
                    // two cases apart.
                    if (data == null)
                        return null;
                    return new RelayItem(Date(r, "Created"), Str(r, "FromAddress"), Str(r, "ReturnPath"), Str(r, "Domain"), Str(r, "ToAddresses"), data,
                        Str(r, "Subject"), Int(r, "Priority"), Int(r, "Attempts"), Bool(r, "IsBounce"), Str(r, "IpAddress"), Str(r, "AuthUser"),
                        Str(r, "MailbagDomain"), Bool(r, "IsSpam"), Str(r, "BoundIPAddress"), Str(r, "Ret"), Str(r, "EnvId"));
                }
            }
        }

        public static string GetRelayItemHistory(string connString, int recNo)
        {
            object o = DbRecords.Scalar(connString, "SELECT History FROM DeliveryQueue WHERE RecNo=@RecNo", "@RecNo", recNo);
            // Unlike Str, History is not trimmed here; a missing row or NULL gives "".
            return o == null || o is DBNull ? "" : o.ToString();
        }

        public static string GetRelayItemContent(string connString, int recNo)
        {
            using (IDbConnection conn = DbRecords.Open(connString))
            {
                string fileName = GetFileName(conn, recNo);
                // "" for an unknown RecNo, a null file name or a missing file alike.
                return fileName == null ? "" : ReadFile(connString, fileName) ?? "";
            }
        }

        /// <summary>
        /// The queue for the outbox view: one row per item with ID (the file name) and Size (of the file).
        /// </summary>
        public static DataTable GetRelayItems(string connString)
        {
            // Built in memory with its own column set. ID holds the bare file name and Size the
            // file length.
            var table = new DataTable("DeliveryQueue");
            table.Columns.Add("ID", typeof(string));
            table.Columns.Add("RecNo", typeof(int));
            table.Columns.Add("Priority", typeof(int));
            table.Columns.Add("Processing", typeof(bool));
            table.Columns.Add("Suspended", typeof(bool));
            table.Columns.Add("FromAddress", typeof(string));
            table.Columns.Add("ToAddresses", typeof(string));
            table.Columns.Add("Subject", typeof(string));
            table.Columns.Add("Size", typeof(long));
            table.Columns.Add("Created", typeof(DateTime));
            table.Columns.Add("NextAttemptTime", typeof(DateTime));
            table.Columns.Add("Attempts", typeof(int));
            table.Columns.Add("MailbagDomain", typeof(string));
            table.Columns.Add("AuthUser", typeof(string));
            using (IDbConnection conn = DbRecords.Open(connString))
            using (IDbCommand cmd = DbUtils.CreateCommand("SELECT " + ItemColumns + " FROM DeliveryQueue WHERE Processed=0", conn))
            using (IDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    string fileName = Str(r, "FileName");
                    var info = new FileInfo(MakeFullFileName(connString, fileName));
                    // Processing is true whenever ProcessingStarted is not NULL. Size is 0 when
                    // the file is missing, so such rows still appear.
                    table.Rows.Add(fileName, Int(r, "RecNo"), Int(r, "Priority"), !(r["ProcessingStarted"] is DBNull), Bool(r, "Suspended"), Str(r, "FromAddress"),
                        Str(r, "ToAddresses"), Str(r, "Subject"), info.Exists ? info.Length : 0L, Date(r, "Created"), Date(r, "NextAttemptTime"),
                        Int(r, "Attempts"), Str(r, "MailbagDomain"), Str(r, "AuthUser"));
                }
            }
            return table;
        }

        public static List<DeliveryQueueItem> GetDeliveryQueueItems(string connString)
        {
            var items = new List<DeliveryQueueItem>();
            using (IDbConnection conn = DbRecords.Open(connString))
            using (IDbCommand cmd = DbUtils.CreateCommand("SELECT " + ItemColumns + ", History FROM DeliveryQueue", conn))
            using (IDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    items.Add(new DeliveryQueueItem()
                    {
                        Created = Date(r, "Created"),
                        NextAttemptTime = Date(r, "NextAttemptTime"),
                        FromAddress = Str(r, "FromAddress"),
                        ReturnPath = Str(r, "ReturnPath"),
                        ToAddresses = Str(r, "ToAddresses"),
                        Subject = Str(r, "Subject"),
                        Priority = Int(r, "Priority"),
                        FileName = MakeFullFileName(connString, Str(r, "FileName")),
                        Processed = Bool(r, "Processed"),
                        IsBounce = Bool(r, "IsBounce"),
                        Domain = Str(r, "Domain"),
                        Attempts = Int(r, "Attempts"),
                        IpAddress = Str(r, "IpAddress"),
                        AuthUser = Str(r, "AuthUser"),
                        MailbagDomain = Str(r, "MailbagDomain"),
                        Suspended = Bool(r, "Suspended"),
                        History = Str(r, "History"),
                        IsSpam = Bool(r, "IsSpam"),
                        BoundIpAddress = Str(r, "BoundIPAddress")
                    });
                }
            }
            return items;
        }

        public static int CountOutboxItems(string connString)
        {
            // Counts only unprocessed items, the same set that GetRelayItems lists.
            return Convert.ToInt32(DbRecords.Scalar(connString, "SELECT Count(RecNo) FROM DeliveryQueue WHERE Processed=0"));
        }

        /// <summary>
        /// RecNos of the items due for delivery now, in delivery order, at most maxCount.
        /// </summary>
        internal static List<int> GetDueRecNos(string connString, int maxCount)
        {
            var recNos = new List<int>();
            // An item is due when it is unprocessed, not currently marked, not suspended and its
            // next attempt time has passed. Higher priority goes first, then earlier attempt time.
            // For example, priority 5 due at 10:00 comes before priority 1 due at 9:00.
            string sql = "SELECT RecNo FROM DeliveryQueue WHERE Processed=0 AND ProcessingStarted IS NULL AND Suspended=0 AND NextAttemptTime<=@Now " +
                "ORDER BY Priority DESC, NextAttemptTime";
            using (IDbConnection conn = DbRecords.Open(connString))
            using (IDbCommand cmd = DbUtils.CreateCommand(sql, conn))
            {
                DbUtils.AddParameter(cmd, "@Now", DateTime.Now);
                using (IDataReader r = cmd.ExecuteReader())
                {
                    // Stops reading once maxCount RecNos are collected; a maxCount of 0 or less
                    // returns an empty list.
                    while (recNos.Count < maxCount && r.Read())
                        recNos.Add(Int(r, "RecNo"));
                }
            }
            return recNos;
        }

        #endregion

        #region Flags and scheduling

        public static void SetProcessingFlag(string connString, int recNo)
        {
            // A non-null ProcessingStarted keeps the item out of GetDueRecNos until one of the
            // reset or finish methods clears it.
            DbRecords.Execute(connString, "UPDATE DeliveryQueue SET ProcessingStarted=@Now WHERE RecNo=@RecNo", "@Now", DateTime.Now, "@RecNo", recNo);
        }

        public static void ResetProcessingFlag(string connString, int recNo)
        {
            DbRecords.Execute(connString, "UPDATE DeliveryQueue SET ProcessingStarted=NULL WHERE RecNo=@RecNo", "@RecNo", recNo);
        }

        /// <summary>
        /// Same effect as ResetProcessingFlag; only the mark is cleared, and attempts and schedule
        /// stay unchanged.
        /// </summary>
        public static void ResetStuckDeliveryItem(string connString, int recNo)
        {
            ResetProcessingFlag(connString, recNo);
        }

        public static void ClearProcessingFlags(string connString)
        {
            // Clears every mark at once, so all unprocessed, unsuspended items with a past attempt
            // time become due again.
            DbRecords.Execute(connString, "UPDATE DeliveryQueue SET ProcessingStarted=NULL WHERE ProcessingStarted IS NOT NULL");
        }

        /// <summary>
        /// Resets the Processing flag of items that have been "processing" for more than an hour (their delivery thread is gone).
        /// </summary>
        public static int ClanUpProcessingItems(string connString)
        {
            // The limit is one hour before now. A call at 11:01 resets an item marked at 10:00,
            // while a call at 10:59 leaves it. Returns what Execute reports for the update.
            return DbRecords.Execute(connString, "UPDATE DeliveryQueue SET ProcessingStarted=NULL WHERE ProcessingStarted IS NOT NULL AND ProcessingStarted<@Limit",
                "@Limit", DateTime.Now.AddHours(-1));
        }

        public static void SetProcessedFlag(string connString, int recNo)
        {
            // The row and file stay in place; a processed item only drops out of the counts, lists
            // and due set until ResetOutbox removes it.
            DbRecords.Execute(connString, "UPDATE DeliveryQueue SET Processed=1, ProcessingStarted=NULL WHERE RecNo=@RecNo", "@RecNo", recNo);
        }

        public static void TryLater(string connString, int recNo, int minutes, string history)
        {
            // Adds one attempt, replaces History with the given string rather than appending to
            // it, and clears the mark. The item is due again at now plus minutes; 30 minutes at
            // 12:00 gives 12:30.
            DbRecords.Execute(connString, "UPDATE DeliveryQueue SET Attempts=Attempts+1, NextAttemptTime=@Next, History=@History, ProcessingStarted=NULL WHERE RecNo=@RecNo",
                "@Next", DateTime.Now.AddMinutes(minutes), "@History", history, "@RecNo", recNo);
        }

        public static int SetNextDeliveryDateTime(string connString, List<int> recNos, DateTime nextAttemptTime)
        {
            int count = 0;
            // One update per RecNo, and the result adds up the values Execute returns. Neither the
            // processing mark nor the attempt count is touched.
            foreach (int recNo in recNos)
                count += DbRecords.Execute(connString, "UPDATE DeliveryQueue SET NextAttemptTime=@Next WHERE RecNo=@RecNo", "@Next", nextAttemptTime, "@RecNo", recNo);
            return count;
        }

        public static async Task<int> ChangeSuspendedAsync(string connString, string mailbagDomain, bool suspended)
        {
            // Task.Run moves the synchronous update onto the thread pool. Every row with that
            // MailbagDomain changes, processed ones included.
            return await Task.Run(() => DbRecords.Execute(connString, "UPDATE DeliveryQueue SET Suspended=@Suspended WHERE MailbagDomain=@MailbagDomain",
                "@Suspended", suspended, "@MailbagDomain", mailbagDomain));
        }

        #endregion

        #region Removing

        public static void WipeDeliveryItem(string connString, int recNo)
        {
            lock (theLock)
            {
                using (IDbConnection conn = DbRecords.Open(connString))
                {
                    // The file name must be read before the row is deleted, because afterwards
                    // there is nothing left to look it up from.
                    string fileName = GetFileName(conn, recNo);
                    using (IDbCommand cmd = DbUtils.CreateCommand("DELETE FROM DeliveryQueue WHERE RecNo=@RecNo", conn))
                    {
                        DbUtils.AddParameter(cmd, "@RecNo", recNo);
                        cmd.ExecuteNonQuery();
                    }
                    // The file goes after its row. A missing file or null name is skipped, so the
                    // row is still removed.
                    if (fileName != null && File.Exists(MakeFullFileName(connString, fileName)))
                        File.Delete(MakeFullFileName(connString, fileName));
                }
            }
        }

        public static int WipeDeliveryItems(string connString, List<int> recNos)
        {
            int count = 0;
            foreach (int recNo in recNos)
            {
                // The existence check makes the count include only RecNos that had a row. A RecNo
                // listed twice is wiped and counted once, because the second lookup finds nothing.
                if (DbRecords.Scalar(connString, "SELECT RecNo FROM DeliveryQueue WHERE RecNo=@RecNo", "@RecNo", recNo) != null)
                {
                    WipeDeliveryItem(connString, recNo);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Resets the outbox at start-up: removes delivered (processed) items and clears the Processing flags.
        /// </summary>
        public static void ResetOutbox(string connString)
        {
            // RecNos are collected and the reader is closed before any delete runs;
            // WipeDeliveryItems then opens its own connections.
            var processed = new List<int>();
            using (IDbConnection conn = DbRecords.Open(connString))
            using (IDbCommand cmd = DbUtils.CreateCommand("SELECT RecNo FROM DeliveryQueue WHERE Processed<>0", conn))
            using (IDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                    processed.Add(Int(r, "RecNo"));
            }
            WipeDeliveryItems(connString, processed);
            // Runs after the wipe, so every remaining unprocessed item loses any stale mark from
            // the previous run.
            ClearProcessingFlags(connString);
        }

        /// <summary>
        /// Reindexes the outbox: removes files no record names and records whose file is missing.
        /// </summary>
        public static void FixQueue(string connString, string programPath, ref int orphanedFiles, ref int orphanedData)
        {
            // Both counters restart at zero; they report only this call's removals.
            orphanedFiles = 0;
            orphanedData = 0;
            lock (theLock)
            {
                // Names compare case-insensitively, so a row naming "ABC.out" protects the file
                // "abc.out".
                var known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var missing = new List<int>();
                using (IDbConnection conn = DbRecords.Open(connString))
                {
                    using (IDbCommand cmd = DbUtils.CreateCommand("SELECT RecNo, FileName FROM DeliveryQueue", conn))
                    using (IDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // Reduced to the bare name so it matches the names Directory.GetFiles
                            // gives below.
                            string fileName = Path.GetFileName(Str(r, "FileName"));
                            known.Add(fileName);
                            if (!File.Exists(MakeFullFileName(connString, fileName)))
                                missing.Add(Int(r, "RecNo"));
                        }
                    }
                    // Rows with missing files are deleted only once reading has finished. Each
                    // delete adds its affected-row count to orphanedData.
                    foreach (int recNo in missing)
                    {
                        using (IDbCommand cmd = DbUtils.CreateCommand("DELETE FROM DeliveryQueue WHERE RecNo=@RecNo", conn))
                        {
                            DbUtils.AddParameter(cmd, "@RecNo", recNo);
                            orphanedData += cmd.ExecuteNonQuery();
                        }
                    }
                }
                // Names of rows just deleted stay in known, but their files do not exist, so the
                // scan below is unaffected.
                string outbox = GetOutboxPath(connString);
                if (Directory.Exists(outbox))
                {
                    foreach (string file in Directory.GetFiles(outbox, "*.out"))
                    {
                        // Only ".out" files no row names are deleted. Other files in the folder
                        // are left alone.
                        if (!known.Contains(Path.GetFileName(file)))
                        {
                            File.Delete(file);
                            orphanedFiles++;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
