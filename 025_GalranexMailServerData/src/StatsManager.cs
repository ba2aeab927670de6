/*
 * Keeps a set of mail-server counters in a Stats table and reads them back. Each public Increment
 * method passes one fixed column name to IncrementFieldValue. That method blocks on
 * IncrementFieldValueAsync, which opens a connection through DbUtils, runs a single UPDATE that
 * adds one to that column, and writes any error to Trace instead of throwing. GetStatsRecordAsync
 * reads the first row into a StatsRecord, UpdateStatsRecordAsync and InsertRecordAsync write every
 * column from one, and ResetAsync and FixAsync use RecordExistsAsync to choose between those two
 * writes. GetStatsCollectionAsync turns the record into labelled strings, and increments only take
 * effect once the table has a row, which FixAsync or ResetAsync insert when it is empty.
 */
using System;
using System.Diagnostics;
using System.Collections.Specialized;
using Galranex.MailServer.Db;
using Galranex.MailServer.Data.Records;

namespace Galranex.MailServer.Data
{
    /// <summary>
    /// Has no fields; every method that takes a connection string opens its own connection and
    /// closes it before returning, so no connection or other state is shared between calls.
    /// </summary>
    public class StatsManager
    {
        #region Methods

        /// <summary>
        /// Increments the total blocked by AbuseIPDB.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementAbuseIPDB(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Blocked by AbuseIPDB" once above zero. Like
            // every Increment wrapper here, it waits until the update has finished, and a database
            // error reaches only Trace, never the caller.
            IncrementFieldValue(connString, "AbuseIPDB");
        }

        /// <summary>
        /// Increments the total abuse submissions.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementAbuseSubmissions(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Reported to AbuseIPDB", directly after the
            // AbuseIPDB block count.
            IncrementFieldValue(connString, "AbuseSubmissions");
        }

        /// <summary>
        /// Increments the address verification
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static void IncrementAddressVerification(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Blocked by Address Verification" once above
            // zero.
            IncrementFieldValue(connString, "AddressVerification");
        }

        /// <summary>
        /// Increments the total attachment filtered messages.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static void IncrementAttFilters(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Attachment filters" once above zero.
            IncrementFieldValue(connString, "AttFilters");
        }

        /// <summary>
        /// Increments the auto lockout counter.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementAutoLockout(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Blocked by AutoLockout" once above zero.
            IncrementFieldValue(connString, "AutoLockout");
        }

        /// <summary>
        /// Increments the total authentication errors.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static void IncrementAuthErrors(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Authentication errors" once above zero.
            IncrementFieldValue(connString, "AuthErrors");
        }

        /// <summary>
        /// Increments the total antivirus stats.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementAntiVirus(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Blocked by Antivirus" once above zero.
            IncrementFieldValue(connString, "AntiVirus");
        }

        /// <summary>
        /// Increments the total banned hosts.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementBannedHosts(string connString)
        {
            // This column is read into StatsRecord by GetStatsRecordAsync, but
            // GetStatsCollectionAsync adds no entry for it, so it is seen only through the record
            // or GetFieldValueAsync.
            IncrementFieldValue(connString, "BannedHosts");
        }

        /// <summary>
        /// Increments the total connection errors.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static void IncrementConnectionErrors(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Connection errors" once above zero.
            IncrementFieldValue(connString, "ConnectionErrors");
        }

        /// <summary>
        /// Increments the total dnsbl.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementDnsbl(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Blocked by DNSBL" once above zero.
            IncrementFieldValue(connString, "Dnsbl");
        }

        /// <summary>
        /// Increments the geo ip.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementGeoIp(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Blocked by Geolocation" once above zero.
            IncrementFieldValue(connString, "GeoIp");
        }

        /// <summary>
        /// Increments the total greylisted.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementGreylisted(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Greylisted"; it is a separate column from the
            // returned count below, and each is raised only by its own wrapper.
            IncrementFieldValue(connString, "Greylisted");
        }

        /// <summary>
        /// Increments the total greylisted remail.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementGreylistedAndReturned(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Returned greylisted" once above zero.
            IncrementFieldValue(connString, "GreylistedAndReturned");
        }

        /// <summary>
        /// Increments the total imap.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static void IncrementTotalImap(string connString)
        {
            // Shown by GetStatsCollectionAsync as "IMAP" once above zero.
            IncrementFieldValue(connString, "TotalImap");
        }

        /// <summary>
        /// Increments the invalid recipients.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static void IncrementInvalidRecipients(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Invalid recipients" once above zero.
            IncrementFieldValue(connString, "InvalidRecipients");
        }

        /// <summary>
        /// Increments the total localdelivery.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementTotalLocalDelivery(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Local deliveries" once above zero.
            IncrementFieldValue(connString, "TotalLocalDelivery");
        }

        /// <summary>
        /// Increments the total other errors.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementOtherErrors(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Other errors", which is the last entry that
            // method can add.
            IncrementFieldValue(connString, "OtherErrors");
        }

        /// <summary>
        /// Increments the total total bounced.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementTotalBounced(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Bounced messages" once above zero.
            IncrementFieldValue(connString, "TotalBounced");
        }

        /// <summary>
        /// Increments the pop before smtp.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static void IncrementPopBeforeSmtp(string connString)
        {
            // Like BannedHosts, this column is loaded into StatsRecord but gets no entry from
            // GetStatsCollectionAsync.
            IncrementFieldValue(connString, "PopBeforeSmtp");
        }

        /// <summary>
        /// Increments the total pop3.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static void IncrementTotalPop3(string connString)
        {
            // Shown by GetStatsCollectionAsync as "POP3" once above zero.
            IncrementFieldValue(connString, "TotalPop3");
        }

        /// <summary>
        /// Increments the reverse PTR.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static void IncrementReversePtr(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Blocked by Reverse PTR" once above zero.
            IncrementFieldValue(connString, "ReversePtr");
        }

        /// <summary>
        /// Increments the spam assassin.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementSpamAssassin(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Blocked by SpamAssassin" once above zero.
            IncrementFieldValue(connString, "SpamAssassin");
        }

        /// <summary>
        /// Increments the SPF.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static void IncrementSpf(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Blocked by SPF" once above zero.
            IncrementFieldValue(connString, "Spf");
        }

        /// <summary>
        /// Increments the total smtp.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static void IncrementTotalSmtp(string connString)
        {
            // Shown by GetStatsCollectionAsync as "SMTP", which is the first entry that method can
            // add.
            IncrementFieldValue(connString, "TotalSmtp");
        }

        /// <summary>
        /// Increments the totalsecsmtp.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementTotalSecSmtp(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Secondary SMTP" once above zero.
            IncrementFieldValue(connString, "TotalSecSmtp");
        }

        /// <summary>
        /// Increments the syntax errors.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static void IncrementSyntaxErrors(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Syntax errors" once above zero.
            IncrementFieldValue(connString, "SyntaxErrors");
        }

        /// <summary>
        /// Increments the totalin.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementTotalIn(string connString)
        {
            // Shown by GetStatsCollectionAsync as its accepted-messages entry once above zero.
            IncrementFieldValue(connString, "TotalIn");
        }

        /// <summary>
        /// Increments the total out.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static void IncrementTotalOut(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Outside deliveries" once above zero.
            IncrementFieldValue(connString, "TotalOut");
        }

        /// <summary>
        /// Increments the text filters.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static void IncrementTextFilters(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Text filters" once above zero.
            IncrementFieldValue(connString, "TextFilters");
        }

        /// <summary>
        /// Increments the total trusted hosts.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static void IncrementTrustedHosts(string connString)
        {
            // Shown by GetStatsCollectionAsync as "Trusted hosts" once above zero.
            IncrementFieldValue(connString, "TrustedHosts");
        }

        /// <summary>
        /// Increments the total web sessions.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        public static void IncrementWebSessions(string connString)
        {
            // Shown by GetStatsCollectionAsync under the short label "Web" once above zero.
            IncrementFieldValue(connString, "WebSessions");
        }

        /// <summary>
        /// Increments the value of the specified field.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        /// <param name="fieldName">Name of the field.</param>
        private static async System.Threading.Tasks.Task IncrementFieldValueAsync(string connString, string fieldName)
        {
            // The try covers creating and opening the connection as well as the update, so a bad
            // connection string or an unreachable server also ends in a Trace line rather than an
            // exception.
            try
            {
                var conn = DbUtils.CreateConnection(connString);
                // The overload called next expects an already open connection and does not open
                // one itself.
                await conn.OpenAsync();
                try
                {
                    // fieldName is passed on without checks; the only callers are the private
                    // IncrementFieldValue and, through it, the wrappers above, which each pass a
                    // fixed column name.
                    await IncrementFieldValueAsync(conn, fieldName);
                }
                finally
                {
                    // This finally runs before the outer catch, so the connection is already
                    // closed when a failed update is logged.
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept: the stack trace and any inner exception are dropped,
                // and the caller gets no sign that the count was not raised.
                Trace.WriteLine("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Synchronous bridge used by every Increment wrapper: the calling thread blocks until the
        /// update has completed or failed.
        /// </summary>
        private static void IncrementFieldValue(string connString, string fieldName)
        {
            // The async method catches its own exceptions, so the task finishes without a fault
            // and Wait returns normally even when the count was not changed.
            IncrementFieldValueAsync(connString, fieldName).Wait();
        }

        #endregion Methods

        /// <summary>
        /// Uses the caller's open connection and leaves closing it to the caller. Doing the +1
        /// inside the statement lets the database compute the new value, so the code never reads
        /// the old count before writing.
        /// </summary>
        private static async System.Threading.Tasks.Task IncrementFieldValueAsync(System.Data.Common.DbConnection conn, string fieldName)
        {
            using (var cmd = conn.CreateCommand())
            {
                // For "TotalSmtp" the text becomes UPDATE Stats SET TotalSmtp=TotalSmtp+1. With no
                // WHERE clause every row in Stats is raised, and on an empty table the statement
                // matches no rows and changes nothing.
                cmd.CommandText = "UPDATE Stats SET " + fieldName + "=" + fieldName + "+1";
                // The number of affected rows is discarded, so an empty table goes unnoticed here.
                await cmd.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Gets the field value.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<int> GetFieldValueAsync(string connString, string fieldName)
        {
            // Unlike the increment path there is no catch, so connection, validation and
            // conversion errors all reach the caller; the finally still closes the connection.
            var conn = DbUtils.CreateConnection(connString);
            await conn.OpenAsync();
            try
            {
                // Delegates to the connection overload, which validates the name and runs the
                // query on this open connection.
                return await GetFieldValueAsync(conn, fieldName);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Gets the field value.
        /// </summary>
        /// <param name="conn">The connection.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<int> GetFieldValueAsync(System.Data.Common.DbConnection conn, string fieldName)
        {
            // only plain column names may be used in the command
            if (string.IsNullOrEmpty(fieldName) || !System.Text.RegularExpressions.Regex.IsMatch(fieldName, "^[A-Za-z0-9_]+$"))
            {
                // Thrown before any command is built. For example, "TotalIn" passes the pattern,
                // while "Total In" (with a space) or "TotalIn;" fails it.
                throw new ArgumentException("Invalid field name", "fieldName");
            }

            // select the count from the database
            string cmdString = "SELECT " + fieldName + " FROM Stats";
            // Runs on the caller's connection, which must already be open; this overload never
            // closes it.
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = cmdString;
                // ExecuteScalarAsync gives the first column of the first row, or null when Stats
                // has no rows.
                object totalObj = await cmd.ExecuteScalarAsync();
                // No row (null) and a NULL column (DBNull) both give 0. Any other value goes
                // through Convert.ToInt32, which throws OverflowException for a stored value
                // outside the int range, such as 3000000000.
                return (totalObj == null || totalObj == DBNull.Value) ? 0 : Convert.ToInt32(totalObj);
            }
        }

        /// <summary>
        /// Gets the stats record.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        /// <returns>
        /// The stats record.
        /// </returns>
        public static async System.Threading.Tasks.Task<StatsRecord> GetStatsRecordAsync(string connString)
        {
            // generate sql
            var conn = DbUtils.CreateConnection(connString);
            // The connection stays open while the reader below is in use and is closed only in the
            // outer finally.
            await conn.OpenAsync();
            try
            {
                // Every name read from the reader below must be in this column list, or that read
                // fails at run time, so a new counter has to be added both here and in the
                // assignments.
                string cmdString = "SELECT StartDateTime," +
                    "TotalSmtp,TotalSecSmtp,TotalPop3,TotalImap,TotalIn,TotalOut,TotalLocalDelivery," +
                    "TotalBounced," +
                    "ConnectionErrors,SyntaxErrors,InvalidRecipients,AuthErrors,PopBeforeSmtp," +
                    "TrustedHosts,TextFilters,AttFilters,Spf,Greylisted,GreylistedAndReturned," +
                    "ReversePtr,Dnsbl,AddressVerification,AutoLockout,GeoIp,AntiVirus,BannedHosts," +
                    "OtherErrors,SpamAssassin,WebSessions,AbuseIPDB,AbuseSubmissions FROM Stats";

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = cmdString;

                    // The reader is created on this command's connection and closed explicitly in
                    // the inner finally.
                    var reader = await cmd.ExecuteReaderAsync();
                    try
                    {
                        // Only the first row is read; any further rows in Stats are ignored, and
                        // an empty table yields null.
                        if (await reader.ReadAsync())
                        {
                            StatsRecord statsRecord = new StatsRecord();
                            // Convert.ToDateTime and Convert.ToInt32 throw InvalidCastException on
                            // a NULL column (DBNull), so every selected column needs a value for
                            // the record to load.
                            statsRecord.StartDateTime = Convert.ToDateTime(reader["StartDateTime"]);
                            statsRecord.TotalSmtp = Convert.ToInt32(reader["TotalSmtp"]);
                            statsRecord.TotalSecSmtp = Convert.ToInt32(reader["TotalSecSmtp"]);
                            statsRecord.TotalPop3 = Convert.ToInt32(reader["TotalPop3"]);
                            statsRecord.TotalImap = Convert.ToInt32(reader["TotalImap"]);
                            statsRecord.TotalIn = Convert.ToInt32(reader["TotalIn"]);
                            statsRecord.TotalOut = Convert.ToInt32(reader["TotalOut"]);
                            statsRecord.TotalLocalDelivery = Convert.ToInt32(reader["TotalLocalDelivery"]);
                            statsRecord.TotalBounced = Convert.ToInt32(reader["TotalBounced"]);
                            statsRecord.ConnectionErrors = Convert.ToInt32(reader["ConnectionErrors"]);
                            statsRecord.SyntaxErrors = Convert.ToInt32(reader["SyntaxErrors"]);
                            statsRecord.InvalidRecipients = Convert.ToInt32(reader["InvalidRecipients"]);
                            statsRecord.AuthErrors = Convert.ToInt32(reader["AuthErrors"]);
                            statsRecord.PopBeforeSmtp = Convert.ToInt32(reader["PopBeforeSmtp"]);
                            statsRecord.TrustedHosts = Convert.ToInt32(reader["TrustedHosts"]);
                            statsRecord.TextFilters = Convert.ToInt32(reader["TextFilters"]);
                            statsRecord.AttFilters = Convert.ToInt32(reader["AttFilters"]);
                            statsRecord.Spf = Convert.ToInt32(reader["Spf"]);
                            statsRecord.Greylisted = Convert.ToInt32(reader["Greylisted"]);
                            statsRecord.GreylistedAndReturned = Convert.ToInt32(reader["GreylistedAndReturned"]);
                            statsRecord.ReversePtr = Convert.ToInt32(reader["ReversePtr"]);
                            statsRecord.Dnsbl = Convert.ToInt32(reader["Dnsbl"]);
                            statsRecord.AddressVerification = Convert.ToInt32(reader["AddressVerification"]);
                            statsRecord.AutoLockout = Convert.ToInt32(reader["AutoLockout"]);
                            statsRecord.GeoIp = Convert.ToInt32(reader["GeoIp"]);
                            statsRecord.AntiVirus = Convert.ToInt32(reader["AntiVirus"]);
                            statsRecord.BannedHosts = Convert.ToInt32(reader["BannedHosts"]);
                            statsRecord.OtherErrors = Convert.ToInt32(reader["OtherErrors"]);
                            statsRecord.SpamAssassin = Convert.ToInt32(reader["SpamAssassin"]);
                            statsRecord.WebSessions = Convert.ToInt32(reader["WebSessions"]);
                            statsRecord.AbuseIPDB = Convert.ToInt32(reader["AbuseIPDB"]);
                            statsRecord.AbuseSubmissions = Convert.ToInt32(reader["AbuseSubmissions"]);
                            return statsRecord;
                        }
                        else
                        {
                            // Callers receive null here, not an exception, when the table is
                            // empty.
                            return null;
                        }
                    }
                    finally
                    {
                        // Closed on both return paths and on exceptions, and always before the
                        // outer finally closes the connection.
                        reader.Close();
                    }
                }
            }
            finally
            {
                // Runs after the reader is closed, so the connection is not closed while the
                // reader is still open.
                conn.Close();
            }
        }

        /// <summary>
        /// Updates the stats record.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        /// <param name="statsRecord">
        /// The stats record.
        /// </param>
        public static async System.Threading.Tasks.Task UpdateStatsRecordAsync(string connString, StatsRecord statsRecord)
        {
            // generate sql
            var conn = DbUtils.CreateConnection(connString);
            // The connection is opened before the command is built and closed in the finally even
            // if execution fails.
            await conn.OpenAsync();
            try
            {
                // Writes every column from the record. With no WHERE clause all rows in Stats get
                // the same values, and an empty table stays empty, which is why ResetAsync inserts
                // instead when no row exists.
                string cmdString = "UPDATE Stats " +
                    "SET StartDateTime=@StartDateTime," +
                    "TotalSmtp=@TotalSmtp," +
                    "TotalSecSmtp=@TotalSecSmtp," +
                    "TotalPop3=@TotalPop3," +
                    "TotalImap=@TotalImap," +
                    "TotalIn=@TotalIn," +
                    "TotalOut=@TotalOut," +
                    "TotalLocalDelivery=@TotalLocalDelivery," +
                    "TotalBounced=@TotalBounced," +
                    "ConnectionErrors=@ConnectionErrors," +
                    "SyntaxErrors=@SyntaxErrors," +
                    "InvalidRecipients=@InvalidRecipients," +
                    "AuthErrors=@AuthErrors," +
                    "PopBeforeSmtp=@PopBeforeSmtp," +
                    "TrustedHosts=@TrustedHosts," +
                    "TextFilters=@TextFilters," +
                    "AttFilters=@AttFilters," +
                    "Spf=@Spf," +
                    "Greylisted=@Greylisted," +
                    "GreylistedAndReturned=@GreylistedAndReturned," +
                    "ReversePtr=@ReversePtr," +
                    "Dnsbl=@Dnsbl," +
                    "AddressVerification=@AddressVerification," +
                    "AutoLockout=@AutoLockout," +
                    "GeoIp=@GeoIp," +
                    "AntiVirus=@AntiVirus," +
                    "BannedHosts=@BannedHosts," +
                    "OtherErrors=@OtherErrors," +
                    "SpamAssassin=@SpamAssassin," +
                    "WebSessions=@WebSessions," +
                    "AbuseIPDB=@AbuseIPDB," +
                    "AbuseSubmissions=@AbuseSubmissions";

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = cmdString;
                    // Each placeholder in the statement needs an AddParameter call with exactly
                    // the same name. statsRecord must not be null, since reading its first
                    // property here would throw before the command runs.
                    DbUtils.AddParameter(cmd, "@StartDateTime", statsRecord.StartDateTime);
                    DbUtils.AddParameter(cmd, "@TotalSmtp", statsRecord.TotalSmtp);
                    DbUtils.AddParameter(cmd, "@TotalSecSmtp", statsRecord.TotalSecSmtp);
                    DbUtils.AddParameter(cmd, "@TotalPop3", statsRecord.TotalPop3);
                    DbUtils.AddParameter(cmd, "@TotalImap", statsRecord.TotalImap);
                    DbUtils.AddParameter(cmd, "@TotalIn", statsRecord.TotalIn);
                    DbUtils.AddParameter(cmd, "@TotalOut", statsRecord.TotalOut);
                    DbUtils.AddParameter(cmd, "@TotalLocalDelivery", statsRecord.TotalLocalDelivery);
                    DbUtils.AddParameter(cmd, "@TotalBounced", statsRecord.TotalBounced);
                    DbUtils.AddParameter(cmd, "@ConnectionErrors", statsRecord.ConnectionErrors);
                    DbUtils.AddParameter(cmd, "@SyntaxErrors", statsRecord.SyntaxErrors);
                    DbUtils.AddParameter(cmd, "@InvalidRecipients", statsRecord.InvalidRecipients);
                    DbUtils.AddParameter(cmd, "@AuthErrors", statsRecord.AuthErrors);
                    DbUtils.AddParameter(cmd, "@PopBeforeSmtp", statsRecord.PopBeforeSmtp);
                    DbUtils.AddParameter(cmd, "@TrustedHosts", statsRecord.TrustedHosts);
                    DbUtils.AddParameter(cmd, "@TextFilters", statsRecord.TextFilters);
                    DbUtils.AddParameter(cmd, "@AttFilters", statsRecord.AttFilters);
                    DbUtils.AddParameter(cmd, "@Spf", statsRecord.Spf);
                    DbUtils.AddParameter(cmd, "@Greylisted", statsRecord.Greylisted);
                    DbUtils.AddParameter(cmd, "@GreylistedAndReturned", statsRecord.GreylistedAndReturned);
                    DbUtils.AddParameter(cmd, "@ReversePtr", statsRecord.ReversePtr);
                    DbUtils.AddParameter(cmd, "@Dnsbl", statsRecord.Dnsbl);
                    DbUtils.AddParameter(cmd, "@AddressVerification", statsRecord.AddressVerification);
                    DbUtils.AddParameter(cmd, "@AutoLockout", statsRecord.AutoLockout);
                    DbUtils.AddParameter(cmd, "@GeoIp", statsRecord.GeoIp);
                    DbUtils.AddParameter(cmd, "@AntiVirus", statsRecord.AntiVirus);
                    DbUtils.AddParameter(cmd, "@BannedHosts", statsRecord.BannedHosts);
                    DbUtils.AddParameter(cmd, "@OtherErrors", statsRecord.OtherErrors);
                    DbUtils.AddParameter(cmd, "@SpamAssassin", statsRecord.SpamAssassin);
                    DbUtils.AddParameter(cmd, "@WebSessions", statsRecord.WebSessions);
                    DbUtils.AddParameter(cmd, "@AbuseIPDB", statsRecord.AbuseIPDB);
                    DbUtils.AddParameter(cmd, "@AbuseSubmissions", statsRecord.AbuseSubmissions);
                    // The statement runs only after all parameters are attached; its row count is
                    // discarded.
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            finally
            {
                // Closes the connection whether or not the update succeeded; errors still
                // propagate to the caller.
                conn.Close();
            }
        }

        /// <summary>
        /// Resets the statistics.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static async System.Threading.Tasks.Task ResetAsync(string connString)
        {
            // The record comes from StatsRecord's own constructor, so whatever start time and
            // counter values it sets become the new table state.
            StatsRecord statsRecord = new StatsRecord();
            // The existence check decides the write, because an UPDATE on an empty table would
            // change nothing.
            if (!await RecordExistsAsync(connString))
            {
                // An empty table gets its first row from the fresh record.
                await InsertRecordAsync(connString, statsRecord);
            }
            else
            {
                // Otherwise every existing row is overwritten with the fresh record's values.
                await UpdateStatsRecordAsync(connString, statsRecord);
            }
        }

        /// <summary>
        /// Fixes the statistics.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        public static async System.Threading.Tasks.Task FixAsync(string connString)
        {
            // Unlike ResetAsync, an existing row is left untouched; only an empty table gets a
            // fresh record, so calling it again after the first insert changes nothing.
            if (!await RecordExistsAsync(connString))
            {
                await InsertRecordAsync(connString, new StatsRecord());
            }
        }

        /// <summary>
        /// Inserts the record.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        /// <param name="statsRecord">
        /// The stats record.
        /// </param>
        private static async System.Threading.Tasks.Task InsertRecordAsync(string connString, StatsRecord statsRecord)
        {
            // open conneciton
            var conn = DbUtils.CreateConnection(connString);
            // Opens a connection of its own; this private method is reached only from ResetAsync
            // and FixAsync, each after RecordExistsAsync returned false.
            await conn.OpenAsync();
            try
            {
                // generate command
                string cmdString = "INSERT INTO Stats " +
                    "(StartDateTime,TotalSmtp,TotalSecSmtp,TotalPop3,TotalImap,TotalIn,TotalOut," +
                    "TotalLocalDelivery," +
                    "TotalBounced,ConnectionErrors,SyntaxErrors,InvalidRecipients," +
                    "AuthErrors,PopBeforeSmtp,TrustedHosts,TextFilters,AttFilters,Spf," +
                    "Greylisted,GreylistedAndReturned,ReversePtr," +
                    "Dnsbl,AddressVerification,AutoLockout,GeoIp,AntiVirus,BannedHosts,OtherErrors," +
                    "SpamAssassin,WebSessions,AbuseIPDB,AbuseSubmissions) " +
                    "VALUES (@StartDateTime,@TotalSmtp,@TotalSecSmtp,@TotalPop3,@TotalImap,@TotalIn,@TotalOut," +
                    "@TotalLocalDelivery,@TotalBounced,@ConnectionErrors,@SyntaxErrors," +
                    "@InvalidRecipients,@AuthErrors,@PopBeforeSmtp,@TrustedHosts,@TextFilters,@AttFilters,@Spf," +
                    "@Greylisted,@GreylistedAndReturned,@ReversePtr,@Dnsbl,@AddressVerification," +
                    "@AutoLockout,@GeoIp,@AntiVirus,@BannedHosts,@OtherErrors,@SpamAssassin,@WebSessions,@AbuseIPDB,@AbuseSubmissions)";

                // create command
                using (var cmd = conn.CreateCommand())
                {
                    // The column list and the VALUES list pair up by position, and each
                    // placeholder needs a matching AddParameter call, so adding a counter means
                    // changing all three together.
                    cmd.CommandText = cmdString;
                    DbUtils.AddParameter(cmd, "@StartDateTime", statsRecord.StartDateTime);
                    DbUtils.AddParameter(cmd, "@TotalSmtp", statsRecord.TotalSmtp);
                    DbUtils.AddParameter(cmd, "@TotalSecSmtp", statsRecord.TotalSecSmtp);
                    DbUtils.AddParameter(cmd, "@TotalPop3", statsRecord.TotalPop3);
                    DbUtils.AddParameter(cmd, "@TotalImap", statsRecord.TotalImap);
                    DbUtils.AddParameter(cmd, "@TotalIn", statsRecord.TotalIn);
                    DbUtils.AddParameter(cmd, "@TotalOut", statsRecord.TotalOut);
                    DbUtils.AddParameter(cmd, "@TotalLocalDelivery", statsRecord.TotalLocalDelivery);
                    DbUtils.AddParameter(cmd, "@TotalBounced", statsRecord.TotalBounced);
                    DbUtils.AddParameter(cmd, "@ConnectionErrors", statsRecord.ConnectionErrors);
                    DbUtils.AddParameter(cmd, "@SyntaxErrors", statsRecord.SyntaxErrors);
                    DbUtils.AddParameter(cmd, "@InvalidRecipients", statsRecord.InvalidRecipients);
                    DbUtils.AddParameter(cmd, "@AuthErrors", statsRecord.AuthErrors);
                    DbUtils.AddParameter(cmd, "@PopBeforeSmtp", statsRecord.PopBeforeSmtp);
                    DbUtils.AddParameter(cmd, "@TrustedHosts", statsRecord.TrustedHosts);
                    DbUtils.AddParameter(cmd, "@TextFilters", statsRecord.TextFilters);
                    DbUtils.AddParameter(cmd, "@AttFilters", statsRecord.AttFilters);
                    DbUtils.AddParameter(cmd, "@Spf", statsRecord.Spf);
                    DbUtils.AddParameter(cmd, "@Greylisted", statsRecord.Greylisted);
                    DbUtils.AddParameter(cmd, "@GreylistedAndReturned", statsRecord.GreylistedAndReturned);
                    DbUtils.AddParameter(cmd, "@ReversePtr", statsRecord.ReversePtr);
                    DbUtils.AddParameter(cmd, "@Dnsbl", statsRecord.Dnsbl);
                    DbUtils.AddParameter(cmd, "@AddressVerification", statsRecord.AddressVerification);
                    DbUtils.AddParameter(cmd, "@AutoLockout", statsRecord.AutoLockout);
                    DbUtils.AddParameter(cmd, "@GeoIp", statsRecord.GeoIp);
                    DbUtils.AddParameter(cmd, "@AntiVirus", statsRecord.AntiVirus);
                    DbUtils.AddParameter(cmd, "@BannedHosts", statsRecord.BannedHosts);
                    DbUtils.AddParameter(cmd, "@OtherErrors", statsRecord.OtherErrors);
                    DbUtils.AddParameter(cmd, "@SpamAssassin", statsRecord.SpamAssassin);
                    DbUtils.AddParameter(cmd, "@WebSessions", statsRecord.WebSessions);
                    DbUtils.AddParameter(cmd, "@AbuseIPDB", statsRecord.AbuseIPDB);
                    DbUtils.AddParameter(cmd, "@AbuseSubmissions", statsRecord.AbuseSubmissions);
                    // Adds one row whether or not rows already exist; its callers here call it
                    // only after RecordExistsAsync has returned false.
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            finally
            {
                // close connection
                conn.Close();
            }
        }

        /// <summary>
        /// Checks if the record exists.
        /// </summary>
        /// <param name="connString">
        /// The conn string.
        /// </param>
        /// <returns></returns>
        private static async System.Threading.Tasks.Task<bool> RecordExistsAsync(string connString)
        {
            // open connection
            var conn = DbUtils.CreateConnection(connString);
            // Each check opens and closes its own connection, separate from the one used by the
            // write that follows in ResetAsync or FixAsync.
            await conn.OpenAsync();
            try
            {
                // generate sql
                string cmdString = "SELECT Count(RecNo) FROM Stats";
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = cmdString;
                    // COUNT returns a single row, so the scalar is always a number here.
                    // COUNT(RecNo) counts only rows whose RecNo is not NULL.
                    int count = Convert.ToInt32(await cmd.ExecuteScalarAsync());
                    // Any count from 1 upward gives true, so a table holding two rows also counts
                    // as existing.
                    return count > 0;
                }
            }
            finally
            {
                // close connection
                conn.Close();
            }
        }

        /// <summary>
        /// Gets the stats.
        /// </summary>
        /// <param name="connString">The conn string.</param>
        /// <returns>NameValueCollection</returns>
        public static async System.Threading.Tasks.Task<NameValueCollection> GetStatsCollectionAsync(string connString)
        {
            // NameValueCollection keeps insertion order, so entries come out in the order of the
            // checks below. StartDateTime is not added; only counters are.
            var coll = new NameValueCollection();
            // Loads all counters with one query instead of one GetFieldValueAsync call per
            // counter.
            var stats = await GetStatsRecordAsync(connString);
            // Zero or negative counters are skipped, so an untouched counter gets no entry. For
            // example, TotalSmtp 12, TotalSecSmtp 0 and TotalPop3 3 give SMTP=12 then POP3=3, with
            // no Secondary SMTP entry.
            if (stats.TotalSmtp > 0)
            {
                coll.Add("SMTP", stats.TotalSmtp.ToString());
            }
            if (stats.TotalSecSmtp > 0)
            {
                coll.Add("Secondary SMTP", stats.TotalSecSmtp.ToString());
            }
            if (stats.TotalPop3 > 0)
            {
                coll.Add("POP3", stats.TotalPop3.ToString());
            }
            if (stats.TotalImap > 0)
            {
                coll.Add("IMAP", stats.TotalImap.ToString());
            }
            if (stats.WebSessions > 0)
            {
                coll.Add("Web", stats.WebSessions.ToString());
            }
            // The message counters follow the session counters, with bounces listed before local
            // deliveries.
            if (stats.TotalIn > 0)
            {
                coll.Add("Acccepted messages", stats.TotalIn.ToString());
            }
            if (stats.TotalOut > 0)
            {
                coll.Add("Outside deliveries", stats.TotalOut.ToString());
            }
            if (stats.TotalBounced > 0)
            {
                coll.Add("Bounced messages", stats.TotalBounced.ToString());
            }
            if (stats.TotalLocalDelivery > 0)
            {
                coll.Add("Local deliveries", stats.TotalLocalDelivery.ToString());
            }
            if (stats.ConnectionErrors > 0)
            {
                coll.Add("Connection errors", stats.ConnectionErrors.ToString());
            }
            if (stats.SyntaxErrors > 0)
            {
                coll.Add("Syntax errors", stats.SyntaxErrors.ToString());
            }
            if (stats.InvalidRecipients > 0)
            {
                coll.Add("Invalid recipients", stats.InvalidRecipients.ToString());
            }
            if (stats.AuthErrors > 0)
            {
                coll.Add("Authentication errors", stats.AuthErrors.ToString());
            }
            if (stats.TrustedHosts > 0)
            {
                coll.Add("Trusted hosts", stats.TrustedHosts.ToString());
            }
            if (stats.TextFilters > 0)
            {
                coll.Add("Text filters", stats.TextFilters.ToString());
            }
            if (stats.AttFilters > 0)
            {
                coll.Add("Attachment filters", stats.AttFilters.ToString());
            }
            // Both AbuseIPDB counters are listed here, between the filter counts and SPF.
            if (stats.AbuseIPDB > 0)
            {
                coll.Add("Blocked by AbuseIPDB", stats.AbuseIPDB.ToString());
            }
            if (stats.AbuseSubmissions > 0)
            {
                coll.Add("Reported to AbuseIPDB", stats.AbuseSubmissions.ToString());
            }
            if (stats.Spf > 0)
            {
                coll.Add("Blocked by SPF", stats.Spf.ToString());
            }
            if (stats.Greylisted > 0)
            {
                coll.Add("Greylisted", stats.Greylisted.ToString());
            }
            if (stats.GreylistedAndReturned > 0)
            {
                coll.Add("Returned greylisted", stats.GreylistedAndReturned.ToString());
            }
            if (stats.ReversePtr > 0)
            {
                coll.Add("Blocked by Reverse PTR", stats.ReversePtr.ToString());
            }
            if (stats.Dnsbl > 0)
            {
                coll.Add("Blocked by DNSBL", stats.Dnsbl.ToString());
            }
            if (stats.AddressVerification > 0)
            {
                coll.Add("Blocked by Address Verification", stats.AddressVerification.ToString());
            }
            if (stats.AutoLockout > 0)
            {
                coll.Add("Blocked by AutoLockout", stats.AutoLockout.ToString());
            }
            if (stats.GeoIp > 0)
            {
                coll.Add("Blocked by Geolocation", stats.GeoIp.ToString());
            }
            if (stats.AntiVirus > 0)
            {
                coll.Add("Blocked by Antivirus", stats.AntiVirus.ToString());
            }
            if (stats.SpamAssassin > 0)
            {
                coll.Add("Blocked by SpamAssassin", stats.SpamAssassin.ToString());
            }
            // Checked last, so when present it is always the final entry.
            if (stats.OtherErrors > 0)
            {
                coll.Add("Other errors", stats.OtherErrors.ToString());
            }
            // A record whose counters are all zero yields an empty collection, not null.
            return coll;
        }
    }
}
