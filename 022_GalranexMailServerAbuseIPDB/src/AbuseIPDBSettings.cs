/*
 * Loads, seeds and saves the stored settings for abuse lookups, with a synchronous and an
 * asynchronous form of each database operation. The connection-string constructor reads the row at
 * once, CreateAsync does the same without blocking, and the parameterless constructor only keeps
 * the property defaults and an empty connection string. Loading takes the first row of the
 * settings table, and when there is none it writes a row built from defaults, so later updates
 * have a row to change. Update and UpdateAsync write every property back at once, so callers set
 * the properties they want and then call one of them.
 */
using System;
using System.Threading.Tasks;
using System.Data;
using System.Data.Common;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Db;


namespace Galranex.MailServer.AbuseIPDB
{
    public class AbuseIPDBSettings : IAbuseIPDBSettings
    {
        /// <summary>
        /// Empty until a constructor or CreateAsync sets it; every load and save opens a fresh
        /// connection with this string.
        /// </summary>
        private string connString = "";

        public bool Enabled { get; set; } = false;

        public string APIKey { get; set; } = "";

        public bool ReportLockout { get; set; } = false;

        /// <summary>
        /// A new object starts at DateTime.MinValue, while a row seeded by FillData gets a value a
        /// century before the current day, so the two differ until the row has been loaded.
        /// </summary>
        public DateTime LastBLDownloaded { get; set; } = DateTime.MinValue;

        /// <summary>
        /// This and the other initial values match what FillData and FillDataAsync write when they
        /// seed a missing row.
        /// </summary>
        public int ConfidenceMinimum { get; set; } = 90;

        public bool UseBlacklist { get; set; } = true;

        public int DownloadInterval { get; set; } = 6;

        public DateTime SuspendedUntil {  get; set; } = DateTime.MinValue;

        public AbuseIPDBSettings(string connString)
        {
            this.connString = connString;
            // For any database type other than "sql", SQLitePCL.Batteries_V2.Init sets up the
            // bundled SQLite provider before the first connection opens in FillData; CreateAsync
            // does not make this call.
            if(DbUtils.DbType != "sql")
            {
                SQLitePCL.Batteries_V2.Init();
            }

            FillData();
        }

        public AbuseIPDBSettings()
        {
        }

        /// <summary>
        /// Constructors cannot await, so this factory builds an empty instance, sets the connection
        /// string and awaits the load before handing it out.
        /// </summary>
        public static async Task<AbuseIPDBSettings> CreateAsync(string connString)
        {
            var abSettings = new AbuseIPDBSettings();

            abSettings.connString = connString;

            await abSettings.FillDataAsync();

            return abSettings;
        }

        /// <summary>
        /// Blocking load: copies the first row into the properties, or seeds the table with
        /// defaults when it is empty; the connection is disposed on return.
        /// </summary>
        public void FillData()
        {
            bool insertDefaults = false;

            using (var conn = DbUtils.CreateConnection(connString))
            {
                conn.Open();
                var cmdString = "SELECT Enabled,APIKey,ReportLockout,LastBLDownloaded,ConfidenceMinimum,UseBlacklist,DownloadInterval,SuspendedUntil from AbuseIPDBSettings";

                using (var cmd = DbUtils.CreateCommand(cmdString, conn))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Only the first row is read; any further rows are ignored.
                        if (reader.Read())
                        {
                            Enabled = Convert.ToBoolean(reader["Enabled"]);
                            // Trim drops any whitespace around the stored key before it is used.
                            APIKey = Convert.ToString(reader["APIKey"]).Trim();
                            ReportLockout = Convert.ToBoolean(reader["ReportLockout"]);
                            // Convert.ToDateTime accepts both a native date value and date text
                            // from the provider; a value it cannot convert throws and aborts the
                            // load.
                            LastBLDownloaded = Convert.ToDateTime(reader["LastBLDownloaded"]);
                            ConfidenceMinimum = Convert.ToInt32(reader["ConfidenceMinimum"]);
                            UseBlacklist = Convert.ToBoolean(reader["UseBlacklist"]);
                            DownloadInterval = Convert.ToInt32(reader["DownloadInterval"]);
                            SuspendedUntil = Convert.ToDateTime(reader["SuspendedUntil"]);
                        }
                        else
                        {
                            // The insert is deferred until the reader has been disposed, because
                            // both commands share one connection.
                            insertDefaults = true;
                        }
                    }
                }

                if (insertDefaults)
                {
                    Enabled = false;
                    APIKey = "";
                    ReportLockout = false;
                    // A century before the current day, well before any real timestamp, and stored
                    // as such in the seeded row.
                    LastBLDownloaded = DateTime.Today.AddYears(-100);
                    ConfidenceMinimum = 90;
                    UseBlacklist = true;
                    DownloadInterval = 6;
                    SuspendedUntil = DateTime.Today.AddYears(-100);


                    // BLLocked is written as a literal 0; no property maps to it, and neither the
                    // SELECT nor the UPDATE touches it.
                    cmdString = "INSERT INTO AbuseIPDBSettings (Enabled,APIKey,ReportLockout,LastBLDownloaded,ConfidenceMinimum,BLLocked,UseBlacklist,DownloadInterval,SuspendedUntil) VALUES (@Enabled,@APIKey,@ReportLockout,@LastBLDownloaded,@ConfidenceMinimum,0,@UseBlacklist,@DownloadInterval,@SuspendedUntil)";
                    using (var cmd = DbUtils.CreateCommand(cmdString, conn))
                    {
                        DbUtils.AddParameter(cmd, "@Enabled", Enabled);
                        DbUtils.AddParameter(cmd, "@APIKey", APIKey);
                        DbUtils.AddParameter(cmd, "@ReportLockout", ReportLockout);
                        DbUtils.AddParameter(cmd, "@LastBLDownloaded", LastBLDownloaded);
                        DbUtils.AddParameter(cmd, "@ConfidenceMinimum", ConfidenceMinimum);
                        DbUtils.AddParameter(cmd, "@UseBlacklist", UseBlacklist);
                        DbUtils.AddParameter(cmd, "@DownloadInterval", DownloadInterval);
                        DbUtils.AddParameter(cmd, "@SuspendedUntil", SuspendedUntil);
                        cmd.ExecuteNonQuery();
                    }

                }
            }
        }

        /// <summary>
        /// Same steps and defaults as FillData, but the command comes from conn.CreateCommand with
        /// CommandText set afterwards, and opening, reading and inserting are awaited.
        /// </summary>
        public async Task FillDataAsync()
        {
            bool insertDefaults = false;

            using (var conn = DbUtils.CreateConnection(connString))
            {
                await conn.OpenAsync();
                var cmdString = "SELECT Enabled,APIKey,ReportLockout,LastBLDownloaded,ConfidenceMinimum,UseBlacklist,DownloadInterval,SuspendedUntil from AbuseIPDBSettings";

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = cmdString;
                    using (var reader = await cmd.ExecuteReaderAsync())
                    {
                        // As in FillData, only the first row counts, and an empty table leads to
                        // the default insert below.
                        if (await reader.ReadAsync())
                        {
                            Enabled = Convert.ToBoolean(reader["Enabled"]);
                            APIKey = Convert.ToString(reader["APIKey"]).Trim();
                            ReportLockout = Convert.ToBoolean(reader["ReportLockout"]);
                            LastBLDownloaded = Convert.ToDateTime(reader["LastBLDownloaded"]);
                            ConfidenceMinimum = Convert.ToInt32(reader["ConfidenceMinimum"]);
                            UseBlacklist = Convert.ToBoolean(reader["UseBlacklist"]);
                            DownloadInterval = Convert.ToInt32(reader["DownloadInterval"]);
                            SuspendedUntil = Convert.ToDateTime(reader["SuspendedUntil"]);
                        }
                        else
                        {
                            insertDefaults = true;
                        }
                    }
                }

                if (insertDefaults)
                {
                    Enabled = false;
                    APIKey = "";
                    ReportLockout = false;
                    LastBLDownloaded = DateTime.Today.AddYears(-100);
                    ConfidenceMinimum = 90;
                    UseBlacklist = true;
                    DownloadInterval = 6;
                    SuspendedUntil = DateTime.Today.AddYears(-100);


                    cmdString = "INSERT INTO AbuseIPDBSettings (Enabled,APIKey,ReportLockout,LastBLDownloaded,ConfidenceMinimum,BLLocked,UseBlacklist,DownloadInterval,SuspendedUntil) VALUES (@Enabled,@APIKey,@ReportLockout,@LastBLDownloaded,@ConfidenceMinimum,0,@UseBlacklist,@DownloadInterval,@SuspendedUntil)";
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = cmdString;
                        DbUtils.AddParameter(cmd, "@Enabled", Enabled);
                        DbUtils.AddParameter(cmd, "@APIKey", APIKey);
                        DbUtils.AddParameter(cmd, "@ReportLockout", ReportLockout);
                        DbUtils.AddParameter(cmd, "@LastBLDownloaded", LastBLDownloaded);
                        DbUtils.AddParameter(cmd, "@ConfidenceMinimum", ConfidenceMinimum);
                        DbUtils.AddParameter(cmd, "@UseBlacklist", UseBlacklist);
                        DbUtils.AddParameter(cmd, "@DownloadInterval", DownloadInterval);
                        DbUtils.AddParameter(cmd, "@SuspendedUntil", SuspendedUntil);
                        await cmd.ExecuteNonQueryAsync();
                    }

                }
            }
        }

        /// <summary>
        /// The UPDATE has no WHERE clause, so it rewrites every row of the table with the current
        /// property values; with the single row FillData seeds, that is the settings row.
        /// </summary>
        public void Update()
        {
            using (var conn = DbUtils.CreateConnection(connString))
            {
                conn.Open();
                string cmdString = "UPDATE AbuseIPDBSettings SET Enabled=@Enabled,APIKey=@APIKey,ReportLockout=@ReportLockout,LastBLDownloaded=@LastBLDownloaded,ConfidenceMinimum=@ConfidenceMinimum,UseBlacklist=@UseBlacklist,DownloadInterval=@DownloadInterval,SuspendedUntil=@SuspendedUntil";

                using (var cmd = DbUtils.CreateCommand(cmdString, conn))
                {
                    // Every property goes back, so a value changed in memory but not meant to be
                    // saved is stored as well.
                    DbUtils.AddParameter(cmd, "@Enabled", Enabled);
                    DbUtils.AddParameter(cmd, "@APIKey", APIKey);
                    DbUtils.AddParameter(cmd, "@ReportLockout", ReportLockout);
                    DbUtils.AddParameter(cmd, "@LastBLDownloaded", LastBLDownloaded);
                    DbUtils.AddParameter(cmd, "@ConfidenceMinimum", ConfidenceMinimum);
                    DbUtils.AddParameter(cmd, "@UseBlacklist", UseBlacklist);
                    DbUtils.AddParameter(cmd, "@DownloadInterval", DownloadInterval);
                    DbUtils.AddParameter(cmd, "@SuspendedUntil", SuspendedUntil);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Asynchronous form of Update with the same WHERE-less statement; the command comes from
        /// conn.CreateCommand instead of DbUtils.CreateCommand.
        /// </summary>
        public async Task UpdateAsync()
        {
            using (var conn = DbUtils.CreateConnection(connString))
            {
                await conn.OpenAsync();
                string cmdString = "UPDATE AbuseIPDBSettings SET Enabled=@Enabled,APIKey=@APIKey,ReportLockout=@ReportLockout,LastBLDownloaded=@LastBLDownloaded,ConfidenceMinimum=@ConfidenceMinimum,UseBlacklist=@UseBlacklist,DownloadInterval=@DownloadInterval,SuspendedUntil=@SuspendedUntil";

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = cmdString;
                    DbUtils.AddParameter(cmd, "@Enabled", Enabled);
                    DbUtils.AddParameter(cmd, "@APIKey", APIKey);
                    DbUtils.AddParameter(cmd, "@ReportLockout", ReportLockout);
                    DbUtils.AddParameter(cmd, "@LastBLDownloaded", LastBLDownloaded);
                    DbUtils.AddParameter(cmd, "@ConfidenceMinimum", ConfidenceMinimum);
                    DbUtils.AddParameter(cmd, "@UseBlacklist", UseBlacklist);
                    DbUtils.AddParameter(cmd, "@DownloadInterval", DownloadInterval);
                    DbUtils.AddParameter(cmd, "@SuspendedUntil", SuspendedUntil);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
        }
    }
}
