/*
 * Loads and stores the DMARC switches and report address kept in the one DMARCSettings row whose
 * ProfileName is 'Default'. Every method opens its own connection through DbUtils, runs a single
 * command and closes the connection in a finally block, so no connection outlives a call. An
 * instance needs its private connection string before FillDataAsync or UpdateAsync run; the string
 * constructor and CreateAsync set it and load at once. The parameterless constructor sets no
 * connection string and keeps the property defaults. The two static methods read or write just the
 * UseDMARC column without an instance.
 */
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Net.Sockets;
using System.Threading.Tasks;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Db;
using Galranex.MailServer.DKIM;
using Microsoft.Win32;

namespace Galranex.MailServer.DMARC
{
    public class DMARCSettings : IDMARCSettings
    {
        /// <summary>
        /// These initial values remain when no 'Default' row is found or no load is done.
        /// </summary>
        public bool UseDMARC { get; set; } = true;
        public bool LogDMARC { get; set; } = true;
        public bool SendDMARCAggregateReports { get; set; } = true;
        public bool SendDMARCFailureReports { get; set; } = false;
        public string SendDMARCReportsTo { get; set; } = "";

        /// <summary>
        /// Assigned only by the string constructor or by CreateAsync; after the parameterless
        /// constructor it stays null.
        /// </summary>
        string connString;

        /// <summary>
        /// Writes just the UseDMARC column and leaves the other columns alone. If no 'Default' row
        /// exists, the UPDATE affects zero rows and no row is created.
        /// </summary>
        public static async Task UpdateEnabledAsync(string connString, bool enabled)
        {
            var conn = DbUtils.CreateConnection(connString);
            await conn.OpenAsync();
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "UPDATE DMARCSettings SET UseDMARC=@UseDMARC WHERE ProfileName='Default'";
                    DbUtils.AddParameter(cmd, "@UseDMARC", enabled);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            finally
            {
                // Closing in finally releases the connection even when opening the command or
                // executing it throws.
                conn.Close();
            }
        }

        /// <summary>
        /// ExecuteScalarAsync returns the first column of the first row. When no 'Default' row
        /// exists it yields null, and Convert.ToBoolean(null) gives false.
        /// </summary>
        public static async Task<bool> GetEnabledAsync(string connString)
        {
            var conn = DbUtils.CreateConnection(connString);
            await conn.OpenAsync();
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT UseDMARC FROM DMARCSettings WHERE ProfileName='Default'";
                    var res = await cmd.ExecuteScalarAsync();
                    return Convert.ToBoolean(res);
                }
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Writes all five properties back to the 'Default' row, using the connection string stored
        /// by the constructor or CreateAsync.
        /// </summary>
        public async Task UpdateAsync()
        {
            var conn = DbUtils.CreateConnection(connString);
            await conn.OpenAsync();
            try
            {
                string cmdString = "UPDATE DMARCSettings SET UseDMARC=@UseDMARC,LogDMARC=@LogDMARC,SendDMARCAggregateReports=@SendDMARCAggregateReports,SendDMARCFailureReports=@SendDMARCFailureReports,SendDMARCReportsTo=@SendDMARCReportsTo WHERE ProfileName=@ProfileName";
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = cmdString;
                    DbUtils.AddParameter(cmd, "@UseDMARC", UseDMARC);
                    DbUtils.AddParameter(cmd, "@LogDMARC", LogDMARC);
                    DbUtils.AddParameter(cmd, "@SendDMARCAggregateReports", SendDMARCAggregateReports);
                    DbUtils.AddParameter(cmd, "@SendDMARCFailureReports", SendDMARCFailureReports);
                    DbUtils.AddParameter(cmd, "@SendDMARCReportsTo", SendDMARCReportsTo);
                    // Passed as a parameter here, while the static methods put the same literal
                    // into the SQL text. Both forms address the same row.
                    DbUtils.AddParameter(cmd, "@ProfileName", "Default");
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Reads the 'Default' row into the properties. If no row is returned, every property keeps
        /// its current value.
        /// </summary>
        public async Task FillDataAsync()
        {
            var conn = DbUtils.CreateConnection(connString);
            await conn.OpenAsync();
            try
            {
                string cmdString = "SELECT UseDMARC,LogDMARC,SendDMARCAggregateReports,SendDMARCFailureReports,SendDMARCReportsTo FROM DMARCSettings WHERE ProfileName=@ProfileName";
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = cmdString;
                    DbUtils.AddParameter(cmd, "@ProfileName", "Default");
                    var reader = await cmd.ExecuteReaderAsync();
                    try
                    {
                        if (await reader.ReadAsync())
                        {
                            UseDMARC = Convert.ToBoolean(reader["UseDMARC"]);
                            LogDMARC = Convert.ToBoolean(reader["LogDMARC"]);
                            SendDMARCAggregateReports = Convert.ToBoolean(reader["SendDMARCAggregateReports"]);
                            SendDMARCFailureReports = Convert.ToBoolean(reader["SendDMARCFailureReports"]);
                            // Surrounding whitespace is trimmed off, so the address is used
                            // without it.
                            SendDMARCReportsTo = Convert.ToString(reader["SendDMARCReportsTo"]).Trim();
                            // When DMARC is disabled, the three dependent switches are forced off
                            // in memory whatever the row holds. For example, a row with UseDMARC
                            // false and LogDMARC true loads as LogDMARC false. A later UpdateAsync
                            // then writes those false values back.
                            if (!UseDMARC)
                            {
                                LogDMARC = false;
                                SendDMARCAggregateReports = false;
                                SendDMARCFailureReports = false;
                            }
                        }
                    }
                    finally
                    {
                        // The reader is closed in its own finally, before the outer finally closes
                        // the connection.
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
        /// Blocks the calling thread until loading finishes. Task.Wait wraps any database exception
        /// in an AggregateException.
        /// </summary>
        public DMARCSettings(string connString)
        {
            this.connString = connString;
            FillDataAsync().Wait();
        }

        /// <summary>
        /// Leaves the connection string unset, so the instance keeps the property defaults listed
        /// above.
        /// </summary>
        public DMARCSettings()
        {
        }

        /// <summary>
        /// Non-blocking counterpart of the string constructor: it sets the connection string, then
        /// awaits the same load.
        /// </summary>
        public static async Task<DMARCSettings> CreateAsync(string connString)
        {
            var settings = new DMARCSettings();
            settings.connString = connString;
            await settings.FillDataAsync();
            return settings;
        }
    }
}
