/*
 * Implements SMTP greylisting keyed on a sender triplet stored in the Greylisting table, with its
 * settings read from the "Default" profile row of GreylistingSettings. GetResult is the
 * per-message decision. It builds the triplet, registers unknown triplets, and moves known ones
 * through retry-too-early, approve and relist states based on InitialAttempt, Expires and the
 * configured minute and day values. ResetGreylistingResults prunes the table. It shares a static
 * lock with GetResult, so within one process a prune never interleaves with a triplet's
 * read-then-update sequence. The synchronous settings methods block on their async counterparts.
 */
using Galranex.MailServer.Db;
using Galranex.MailServer.Utils;
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace Galranex.MailServer.Data
{
    /// <summary>
    /// Mirror of one GreylistingSettings row. InitialDelay and WaitPeriod are used as minutes and
    /// Lifetime as days by GetResult. Exceptions holds CRLF-separated addresses or domains.
    /// </summary>
    public class GreylistingSettings
    {
        public int RecNo { get; set; }
        public bool Enabled { get; set; }
        public int InitialDelay { get; set; }
        public int WaitPeriod { get; set; }
        public int Lifetime { get; set; }
        public bool VariableIp { get; set; }
        public string Exceptions { get; set; }
    }

    public class Greylisting
    {
        /// <summary>
        /// Serializes GetResult and ResetGreylistingResults across threads of this process only;
        /// other processes sharing the database are not covered.
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// Relies on GetSettings, which returns null when no Default profile row exists.
        /// </summary>
        public static bool Enabled(string connString)
        {
            var glSettings = GetSettings(connString);
            return glSettings.Enabled;
        }

        /// <summary>
        /// Reads only the Enabled column and treats a missing row as disabled, unlike Enabled,
        /// which loads the whole settings object.
        /// </summary>
        public static bool IsEnabled(string connString)
        {
            DbConnection conn = DbUtils.CreateConnection(connString);
            conn.Open();
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT Enabled FROM GreylistingSettings WHERE ProfileName='Default'";
                    object o = cmd.ExecuteScalar();
                    return o != null && Convert.ToBoolean(o);
                }
            }
            finally
            {
                conn.Close();
            }
        }


        /// <summary>
        /// Returns null when no row has ProfileName 'Default'. A NULL Exceptions column becomes ""
        /// through Convert.ToString before trimming. Reader and connection are closed in nested
        /// finally blocks even when a conversion throws.
        /// </summary>
        public static async Task<GreylistingSettings> GetSettingsAsync(string connString)
        {
            DbConnection conn = DbUtils.CreateConnection(connString);
            await conn.OpenAsync();
            try
            {
                string cmdString = "SELECT RecNo,Enabled,InitialDelay,WaitPeriod,Lifetime,Exceptions,VariableIP " +
                                   "FROM GreylistingSettings WHERE ProfileName='Default'";
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = cmdString;
                    DbDataReader reader = await cmd.ExecuteReaderAsync();
                    try
                    {
                        if (await reader.ReadAsync())
                        {
                            GreylistingSettings glSettings = new GreylistingSettings();
                            glSettings.RecNo = Convert.ToInt32(reader["RecNo"]);
                            glSettings.Enabled = Convert.ToBoolean(reader["Enabled"]);
                            glSettings.InitialDelay = Convert.ToInt32(reader["InitialDelay"]);
                            glSettings.WaitPeriod = Convert.ToInt32(reader["WaitPeriod"]);
                            glSettings.Lifetime = Convert.ToInt32(reader["Lifetime"]);
                            glSettings.Exceptions = Convert.ToString(reader["Exceptions"]).Trim();
                            glSettings.VariableIp = Convert.ToBoolean(reader["VariableIP"]);
                            return glSettings;
                        }
                        else
                            return null;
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
        /// Blocks the calling thread on the async version; a failure surfaces wrapped in an
        /// AggregateException from Task.Result.
        /// </summary>
        public static GreylistingSettings GetSettings(string connString)
        {
            return GetSettingsAsync(connString).Result;
        }

        public static void UpdateSettings(string connString, GreylistingSettings glSettings)
        {
            UpdateSettingsAsync(connString, glSettings).Wait();
        }

        /// <summary>
        /// The WHERE clause uses RecNo, so glSettings must come from GetSettings or
        /// GetSettingsAsync with its RecNo intact. A RecNo that matches nothing updates no row and
        /// raises no error.
        /// </summary>
        public static async Task UpdateSettingsAsync(string connString, GreylistingSettings glSettings)
        {
            DbConnection conn = DbUtils.CreateConnection(connString);
            await conn.OpenAsync();
            try
            {
                string cmdString = "UPDATE GreylistingSettings SET Enabled=@Enabled,InitialDelay=@InitialDelay,WaitPeriod=@WaitPeriod,Lifetime=@Lifetime,Exceptions=@Exceptions,VariableIP=@VariableIP WHERE RecNo=@RecNo";
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = cmdString;
                    DbUtils.AddParameter(cmd, "@Enabled", glSettings.Enabled);
                    DbUtils.AddParameter(cmd, "@InitialDelay", glSettings.InitialDelay);
                    DbUtils.AddParameter(cmd, "@WaitPeriod", glSettings.WaitPeriod);
                    DbUtils.AddParameter(cmd, "@Lifetime", glSettings.Lifetime);
                    DbUtils.AddParameter(cmd, "@Exceptions", glSettings.Exceptions);
                    DbUtils.AddParameter(cmd, "@VariableIP", glSettings.VariableIp);
                    DbUtils.AddParameter(cmd, "@RecNo", glSettings.RecNo);          
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// More than 50000 rows empties the whole table and returns -1. Otherwise the row count
        /// from DeleteExpired is returned.
        /// </summary>
        public static int ResetGreylistingResults(string connString)
        {
            lock (lockObj)
            {
                IDbConnection conn = DbUtils.CreateConnection(connString);
                conn.Open();
                try
                {
                    if (GetCount(conn) > 50000)
                    {
                        TruncateTable(conn);
                        return -1;
                    }
                    else
                    {
                        return DeleteExpired(conn);
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        private static int DeleteExpired(IDbConnection conn)
        {
            // Rows with NULL Expires are triplets still waiting to pass, so each prune also
            // discards every pending registration, and those senders start over as new triplets.
            string cmdString = "DELETE FROM Greylisting WHERE (Expires IS NULL) OR (Expires<@Expires)";
            IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
            DbUtils.AddParameter(cmd, "@Expires", DateTime.Now);
            return cmd.ExecuteNonQuery();
        }

        private static void TruncateTable(IDbConnection conn)
        {
            string cmdString;
            if (conn is System.Data.SqlClient.SqlConnection)
                cmdString = "TRUNCATE TABLE Greylisting";
            else
                cmdString = "DELETE FROM Greylisting";

            IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
            cmd.ExecuteNonQuery();
        }

        private static int GetCount(IDbConnection conn)
        {
            string cmdString = "SELECT Count(RecNo) FROM Greylisting";
            IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>
        /// An entry matches when it equals the full sender address or its domain, ignoring case, or
        /// when StringUtils.WCDomainMatch accepts the domain against it. Missing settings mean no
        /// exceptions.
        /// </summary>
        public static bool InExceptions(string connString, string fromAddress)
        {
            GreylistingSettings glSettings = GetSettings(connString);
            if (glSettings == null) return false;
            string[] exceptions = glSettings.Exceptions.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string singleException in exceptions)
            {
                string fromDomain = StringUtils.PickDomain(fromAddress);
                if (
                        System.String.Compare(singleException, fromAddress, true) == 0 ||
                        System.String.Compare(singleException, fromDomain, true) == 0 ||
                	    StringUtils.WCDomainMatch(fromDomain, singleException)
                    )
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Returns LetThrough without touching the table when settings are missing or greylisting
        /// is disabled. The triplet's record is then read and updated on one connection while
        /// holding lockObj, so two concurrent checks of the same triplet in this process cannot
        /// both register it.
        /// </summary>
        public static GreylistingResult GetResult(string connString, string IPAddress, string fromAddress, string toAddress)
        {
            GreylistingSettings glSettings = GetSettings(connString);
            if (glSettings != null && glSettings.Enabled)
            {
                lock (lockObj)
                {
                    // With VariableIp the address part becomes "*", so a sender retrying from a
                    // different IP still matches its earlier record.
                    string triplet = MakeTriplet(IPAddress, fromAddress, toAddress, glSettings.VariableIp);
                    IDbConnection conn = DbUtils.CreateConnection(connString);
                    conn.Open();
                    try
                    {
                        string cmdString = "SELECT RecNo FROM Greylisting WHERE Triplet=@Triplet";
                        IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
                        DbUtils.AddParameter(cmd, "@Triplet", triplet);
                        object o = cmd.ExecuteScalar();

                        // void Listing; Register it
                        if (o == null || o == DBNull.Value)
                        {
                            RegisterTriplet(conn, triplet);
                            return GreylistingResult.Greylist;
                        }
                        // Registered; Has it passed greylisting?
                        else
                        {
                            int recNo = Convert.ToInt32(o);
                            DateTime initialAttempt = DateTime.MinValue;
                            DateTime expires = DateTime.MinValue;
                            // NULL columns come back as DateTime.MinValue, which is how a triplet
                            // that has not yet passed is recognized below.
                            GetRecordDateTimes(conn, recNo, ref initialAttempt, ref expires);

                            // Greylist
                            if (expires.Date == DateTime.MinValue.Date)
                            {

                                // It should take longer than the initial delay to pass greylisting
                                if (initialAttempt.AddMinutes(glSettings.InitialDelay) > DateTime.Now)
                                {
                                    // This branch is a retry earlier than InitialDelay minutes
                                    // after InitialAttempt. Each early retry increments Failed and
                                    // moves InitialAttempt to now, restarting the delay. Once
                                    // Failed has reached 21, the next early retry is rejected
                                    // without updating the row. Example: with InitialDelay 5,
                                    // first contact at 10:00 and a retry at 10:03, Failed becomes
                                    // 1 and the clock restarts at 10:03.
                                    int failed = GetFailed(recNo, conn);
                                    if (failed > 20)
                                        return GreylistingResult.Reject;

                                    // Increment failed and reset initial attempt
                                    IncementFailedAndResetInitialAttempt(recNo, failed + 1, conn);

                                    // Either way, delay
                                    return GreylistingResult.Greylist;
                                }
                                // It should try again after the initial delay
                                else if (initialAttempt.AddMinutes(glSettings.WaitPeriod) > DateTime.Now)
                                {
                                    // Auto approve this trip
                                    AutoApproveTriplet(conn, recNo, glSettings.Lifetime);
                                    // Reached when the retry is at least InitialDelay minutes but
                                    // less than WaitPeriod minutes after InitialAttempt.
                                    // Continuing the example with WaitPeriod 240, a retry at 10:09
                                    // falls between 10:08 and 14:03, so Expires becomes now plus
                                    // Lifetime days.
                                    return GreylistingResult.LetThrough;
                                }

                                // Wait period has passed; reset triplet timings, and keep greylisting
                                else
                                {
                                    // The sender came back too late, at or after WaitPeriod
                                    // minutes, so the record restarts as a fresh registration with
                                    // a new InitialAttempt and NULL Expires.
                                    RelistTriplet(conn, recNo, triplet);
                                    return GreylistingResult.Greylist;
                                }
                            }
                            // Passed Greylisting; Lets through on mail
                            else
                            {
                                // Any non-NULL Expires passes here without comparing it to the
                                // current time; old approvals are removed only when
                                // ResetGreylistingResults deletes them.
                                return GreylistingResult.LetThrough;
                            }
                        }
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                return GreylistingResult.LetThrough;
            }
        }

        /// <summary>
        /// Writes the already-incremented count passed in by the caller and restarts InitialAttempt
        /// at the current local time.
        /// </summary>
        private static void IncementFailedAndResetInitialAttempt(int recNo, int failed, IDbConnection conn)
        {
            string cmdString = "UPDATE Greylisting SET Failed=@Failed, InitialAttempt=@InitialAttempt WHERE RecNo=@RecNo";
            IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
            DbUtils.AddParameter(cmd, "@Failed", failed);
            DbUtils.AddParameter(cmd, "@InitialAttempt", DateTime.Now);
            DbUtils.AddParameter(cmd, "@RecNo", recNo);
            cmd.ExecuteNonQuery();
        }

        private static int GetFailed(int recNo, IDbConnection conn)
        {
            string cmdString = "SELECT Failed FROM Greylisting WHERE RecNo=@RecNo";
            IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
            DbUtils.AddParameter(cmd, "@RecNo", recNo);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        private static void RelistTriplet(IDbConnection conn, int recNo, string triplet)
        {
            string cmdString = "UPDATE Greylisting SET InitialAttempt=@InitialAttempt,Expires=@Expires WHERE RecNo=@RecNo";
            IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
            DbUtils.AddParameter(cmd, "@InitialAttempt", DateTime.Now);
            DbUtils.AddParameter(cmd, "@Expires", DBNull.Value);
            DbUtils.AddParameter(cmd, "@RecNo", recNo);
            cmd.ExecuteNonQuery();
        }

        private static void AutoApproveTriplet(IDbConnection conn, int recNo, int lifetime)
        {
            string cmdString = "UPDATE Greylisting SET Expires=@Expires WHERE RecNo=@RecNo";
            IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
            DbUtils.AddParameter(cmd, "@Expires", DateTime.Now.AddDays(lifetime));
            DbUtils.AddParameter(cmd, "@RecNo", recNo);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// If no row has recNo, both ref values keep what the caller passed in; GetResult passes
        /// DateTime.MinValue for both.
        /// </summary>
        private static void GetRecordDateTimes(IDbConnection conn, int recNo,
            ref DateTime initialAttempt, ref DateTime expires)
        {
            string cmdString = "SELECT InitialAttempt,Expires FROM Greylisting WHERE RecNo=@RecNo";
            IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
            DbUtils.AddParameter(cmd, "@RecNo", recNo);
            IDataReader reader = cmd.ExecuteReader();
            try
            {
                if (reader.Read())
                {
                    object o;

                    o = reader["InitialAttempt"];
                    if (o == DBNull.Value || o == null)
                        initialAttempt = DateTime.MinValue;
                    else
                        initialAttempt = Convert.ToDateTime(o);

                    o = reader["Expires"];
                    if (o == DBNull.Value || o == null)
                        expires = DateTime.MinValue;
                    else
                        expires = Convert.ToDateTime(o);
                }
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// A new triplet starts with InitialAttempt now, NULL Expires and both counters at 0.
        /// </summary>
        private static void RegisterTriplet(IDbConnection conn, string triplet)
        {
            string cmdString = "INSERT INTO Greylisting (Triplet,InitialAttempt,Expires,Passed,Failed) VALUES (@Triplet,@InitialAttempt,@Expires,0,0)";
            IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
            DbUtils.AddParameter(cmd, "@Triplet", triplet);
            DbUtils.AddParameter(cmd, "@InitialAttempt", DateTime.Now);
            DbUtils.AddParameter(cmd, "@Expires", DBNull.Value);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Trim applies to the joined string as a whole, so whitespace inside the parts stays.
        /// Lowercasing makes the lookup case-insensitive as long as every key is built through this
        /// method.
        /// </summary>
        private static string MakeTriplet(string IPAddress, string fromAddress, string toAddress, bool variableIp)
        {
            if (variableIp)
            {
                return ("*|" + fromAddress + "|" + toAddress).Trim().ToLower();
            }
            else
            {
                return (IPAddress + "|" + fromAddress + "|" + toAddress).Trim().ToLower();
            }
        }
    }
}
