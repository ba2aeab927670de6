/*
 * Brings an existing mail server database up to the current schema, with one set of helpers for
 * SQLite connections and one for SQL Server connections. Most helpers first look at the schema:
 * whether a table exists, whether a column is listed in INFORMATION_SCHEMA, or how long a column
 * is. Only when the change is missing do they run ALTER or CREATE, followed by an UPDATE or INSERT
 * that gives the new columns or tables their starting values. Almost every helper takes a
 * connection the caller has already opened and leaves it open. VacuumDatabaseAsnc and
 * ClearDataFields instead open and close their own connection. The one-line wrappers at the end
 * put the SqlConnection into a parameter struct and pass it by ref to shared routines.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Galranex.MailServer.Db
{
    public partial class DbUtils
    {
        #region Private not shared variables and functions

        /// <summary>
        /// Reads UseArchiver from the Default profile row of ServerSettings. The value goes through
        /// Convert.ToBoolean, so a stored 1 gives true and 0 gives false.
        /// </summary>
        private static bool GetArchiverActive(SqliteConnection conn)
        {
            SqliteCommand cmd = new SqliteCommand("SELECT UseArchiver FROM ServerSettings WHERE ProfileName='Default'", conn);
            object result = cmd.ExecuteScalar();
            // ExecuteScalar returns null when no Default row exists and DBNull when the column
            // holds NULL. Both cases count as archiving being off.
            if (result == null || result == DBNull.Value)
                return false;

            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// Проверяем таблицу "Archiver" если её нет - создаём.
        /// Если тип поля ProfileName неверен - пересоздаём
        /// </summary>
        private static void AdjustSQLiteArchiver(SqliteConnection conn)
        {
            // Creates the table when it is missing. The table and its single Default row are built
            // together, so a newly created Archiver table always has that row.
            if (!SQLiteTableExists(conn, "Archiver"))
            {
                string script =
                    @"CREATE TABLE Archiver (
RecNo INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
ProfileName [nchar(32)],
WriteToFiles [bit],
UseLocalAccount [bit],
LocalAccount [nchar(128)],
UseRemoteServer [bit],
ServerAddress [nchar(128)],
ServerPort [int],
SecurityType [int],
UserName [nchar(128)],
Password [nchar(128)],
MailFrom [nchar(128)],
RcptTo [nchar(128)]r
);";

                SqliteCommand cmd = new SqliteCommand(script, conn);
                cmd.ExecuteNonQuery();

                // Seeds the Default profile. WriteToFiles is copied from
                // ServerSettings.UseArchiver, so the new row reflects whether archiving was
                // already on. The other settings start empty or off, with ServerPort 25.
                script =
                    @"INSERT INTO Archiver (ProfileName,WriteToFiles,UseLocalAccount,LocalAccount,UseRemoteServer,ServerAddress,ServerPort,SecurityType,UserName,Password,MailFrom,RcptTo) VALUES('Default',@WriteToFiles,0,'','0','',25,0,'','','','')";
                // Reuses the command that created the table. GetArchiverActive runs its own query
                // on the same connection while the parameter is being added, before this insert
                // runs.
                cmd.CommandText = script;
                cmd.Parameters.AddWithValue("@WriteToFiles", GetArchiverActive(conn));
                cmd.ExecuteNonQuery();
            }
            else
            {
                // When the table exists but the ProfileName check fails, the table is dropped and
                // the method calls itself. The new call re-checks existence; with the table gone
                // it takes the creation branch, so the table is rebuilt holding only the fresh
                // Default row. Any earlier Archiver rows are not carried over.
                if (!ArchiverProfileNameTypeOK(conn))
                {
                    DropSQLiteTable(conn, "Archiver");
                    AdjustSQLiteArchiver(conn);
                }
            }
        }

        private static void AdjustAbuseBlacklistDatabaseSQLite(SqliteConnection conn)
        {
            // A RecNo column marks the current layout. Any older AbuseBlacklist table is dropped
            // and rebuilt empty, so previously stored blacklist rows are discarded rather than
            // migrated.
            if (!SQLiteTableContainsColumn(conn, "AbuseBlacklist", "RecNo"))
            {
                DropSQLiteTable(conn, "AbuseBlacklist");

                const string script = @"CREATE TABLE AbuseBlacklist (RecNo INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, IPAddress CHAR(64), AbuseConfidenceScore INTEGER, LastReportedAt DATETIME)";
                using (SqliteCommand cmd = new SqliteCommand(script, conn))
                {
                    cmd.ExecuteNonQuery();

                    // Adds an index on IPAddress to speed lookups by address. It can only be
                    // created after the table exists, which is why it runs second on the same
                    // command.
                    cmd.CommandText = "CREATE INDEX IDX_IPAddress ON AbuseBlacklist (IPAddress);";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private static int CountDataFields(SqliteConnection conn)
        {
            // Rows whose Data is NULL are not counted, because NULL<>'' is not true in SQL. Only
            // rows with actual non-empty content make the result positive.
            string query = @"SELECT Count(RecNo) FROM MailboxData WHERE Data<>''";
            SqliteCommand cmd = new SqliteCommand(query, conn);
            object result = cmd.ExecuteScalar();
            // -1 is returned when the scalar comes back null or DBNull. ClearDataFields then sees
            // a value that is not above zero and does nothing.
            if (result == null || result == DBNull.Value)
                return -1;
            return Convert.ToInt32(result);
        }

        private static void VacuumDatabase(SqliteConnection conn)
        {
            // VACUUM rebuilds the SQLite file so that pages freed by deleted or blanked data are
            // given back and the file shrinks. SQLite refuses VACUUM inside an open transaction,
            // so this must run outside one.
            SqliteCommand cmd = new SqliteCommand("VACUUM;", conn);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Выполняет сжатие файла БД
        /// </summary>
        public static async Task VacuumDatabaseAsnc(string connString)
        {
            // Works through the DbConnection and DbCommand base types, so whatever connection type
            // CreateConnection returns for this string is used.
            DbConnection conn = CreateConnection(connString);
            await conn.OpenAsync();

            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "VACUUM;";
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            finally
            {
                // Closing in finally releases the connection even when VACUUM throws.
                conn.Close();
            }
        }

        /// <summary>
        /// Очищает поле с данными в таблице с письмами и выполняет сжатие файла БД
        /// </summary>
        public static void ClearDataFields(string connString)
        {
            SqliteConnection conn = new SqliteConnection(connString);
            conn.Open();

            try
            {
                // The count check lets an already cleared database skip both the UPDATE and the
                // slow VACUUM. A result of -1 is skipped as well.
                if (CountDataFields(conn) > 0)
                {
                    // Blanks Data in every row, including rows holding NULL, which become ''.
                    string query = @"UPDATE MailboxData SET Data=''";
                    SqliteCommand cmd = new SqliteCommand(query, conn);
                    cmd.ExecuteNonQuery();

                    // Without this VACUUM the file would keep its size, because SQLite reuses
                    // freed pages but does not return them to the file system.
                    VacuumDatabase(conn);
                }
            }
            finally
            {
                conn.Close();
            }
        }

        private static void AdjustSpamAssassinHostSql(SqlConnection conn)
        {
            // Only the row with RecNo=1 is examined and changed; any other SpamAssassin rows are
            // left alone.
            string query = @"SELECT Server FROM SpamAssassin WHERE RecNo=1";
            SqlCommand cmd = new SqlCommand(query, conn);
            object result = cmd.ExecuteScalar();
            // The comparison ignores surrounding spaces and letter case. For example, " LocalHost
            // " becomes "LOCALHOST" and is rewritten to 127.0.0.1. A NULL value becomes an empty
            // string through DBNull.ToString and does not match.
            if (result != null && result.ToString().Trim().ToUpper() == "LOCALHOST")
            {
                cmd.CommandText = "UPDATE SpamAssassin SET Server='127.0.0.1' WHERE RecNo=1";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Проверяет существует ли столбец с заданным именем в таблице с заданным именем
        /// </summary>
        private static bool ColumnExists(SqlConnection conn, string tableName, string columnName)
        {
            // Counts matching rows in INFORMATION_SCHEMA.COLUMNS, so the result is true only when
            // the table exists and has the column. Rows are matched on table and column name
            // alone, across all schemas of the database.
            string query =
                @"SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName AND COLUMN_NAME = @ColumnName";
            SqlCommand cmd = new SqlCommand(query, conn);
            // A null name is sent as DBNull. Equality with NULL matches no row, so the count is 0
            // and the method returns false.
            cmd.Parameters.AddWithValue("@TableName", (object)tableName ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@ColumnName", (object)columnName ?? DBNull.Value);
            int result = Convert.ToInt32(cmd.ExecuteScalar());
            return (result != 0);
        }

        /// <summary>
        /// Возвращает список всех файлов в таблице DeliveryQueue
        /// </summary>
        private static List<string> GetDeliveryQueueFileNamesSQL(SqlConnection conn)
        {
            // Collects every FileName in DeliveryQueue, trimmed, in whatever order the server
            // returns the rows.
            List<string> fileNames = new List<string>();

            string query = @"SELECT FileName FROM DeliveryQueue";
            SqlCommand cmd = new SqlCommand(query, conn);
            SqlDataReader reader = cmd.ExecuteReader();

            try
            {
                while (reader.Read())
                {
                    // Trimming removes the space padding of fixed-width char columns. A NULL
                    // FileName becomes an empty string.
                    string fn = reader["FileName"].ToString().Trim();
                    fileNames.Add(fn);
                }
                return fileNames;
            }
            finally
            {
                // The reader is closed in finally so the caller can run further commands on the
                // same SqlConnection. Without MARS, SQL Server allows only one open reader per
                // connection.
                reader.Close();
            }
        }

        private static void UpdateDeliveryQueueFileNameSQL(SqlConnection conn, string fileName)
        {
            // Replaces a stored path with its bare file name. For example, "C:\Queue\msg1.eml" is
            // stored as "msg1.eml".
            string query = @"UPDATE DeliveryQueue SET FileName=@NewFileName WHERE FileName=@FileName";
            SqlCommand cmd = new SqlCommand(query, conn);

            cmd.Parameters.AddWithValue("@NewFileName", Path.GetFileName(fileName));
            // The WHERE clause uses the trimmed name. This still finds padded char values, because
            // SQL Server ignores trailing spaces when comparing strings for equality.
            cmd.Parameters.AddWithValue("@FileName", fileName);
            cmd.ExecuteNonQuery();
        }

        private static void FixDeliveryQueueSQL(SqlConnection conn)
        {
            // Does nothing on an empty queue.
            List<string> fileNames = GetDeliveryQueueFileNamesSQL(conn);
            if (fileNames.Count > 0)
            {
                // The decision rests on the first entry alone. If it is already a bare name, the
                // whole table is taken as converted. Otherwise every row is rewritten, and rows
                // that were already bare are simply updated to the same value.
                if (fileNames[0] != Path.GetFileName(fileNames[0]))
                {
                    foreach (string fileName in fileNames)
                    {
                        UpdateDeliveryQueueFileNameSQL(conn, fileName);
                    }
                }
            }
        }

        /// <summary>
        /// Проверяет наличие в таблице DomainGroups полей CertSerialNumber и CertData
        /// и если их нет их добавляет
        /// </summary>
        private static void FixDomainGroupCertificates(SqlConnection conn)
        {
            // Only CertSerialNumber is checked. CertData is added in the same branch, so the two
            // columns are expected to appear together.
            if (!ColumnExists(conn, "DomainGroups", "CertSerialNumber"))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = "ALTER TABLE DomainGroups ADD CertSerialNumber nchar(255)";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "ALTER TABLE DomainGroups ADD CertData text";
                cmd.ExecuteNonQuery();

                // Newly added columns are NULL in existing rows, so both are set to empty strings
                // to give them a defined value.
                cmd.CommandText = "UPDATE DomainGroups SET CertSerialNumber='',CertData=''";
                cmd.ExecuteNonQuery();
            }
        }

        private static bool SQLTableExists(SqlConnection conn, string tableName)
        {
            // INFORMATION_SCHEMA.TABLES lists views as well as base tables, so a view with this
            // name also makes the method return true.
            string query =
                "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME=@TableName";

            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                cmd.Parameters.AddWithValue("@TableName", (object)tableName ?? DBNull.Value);
                int result = Convert.ToInt32(cmd.ExecuteScalar());
                return result > 0;
            }
        }

        private static void DropSQLTable(SqlConnection conn, string tableName)
        {
            // The table name is placed into the SQL text because SQL Server cannot take an
            // identifier as a parameter. Callers in this class pass fixed table names.
            string script = string.Format("DROP TABLE {0}", tableName);
            using (SqlCommand cmd = new SqlCommand(script, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }
        
        private static void AdjustAbuseBlacklistDatabaseSQL(SqlConnection conn)
        {
            // Mirrors the SQLite version. A missing RecNo column leads to a DROP and an empty
            // rebuild, and existing blacklist rows are not kept.
            if (!ColumnExists(conn, "AbuseBlacklist", "RecNo"))
            {
                DropSQLTable(conn, "AbuseBlacklist");

                //create
                const string script = @"CREATE TABLE [dbo].AbuseBlacklist (RecNo int IDENTITY(1,1) NOT NULL, IPAddress CHAR(64), AbuseConfidenceScore INTEGER, LastReportedAt DATETIME)";
                using (SqlCommand cmd = new SqlCommand(script, conn))
                {
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "CREATE INDEX IDX_IPAddress ON AbuseBlacklist (IPAddress);";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private static void CreateAbuseIPDBTablesSQL(SqlConnection conn)
        {
            // Each table and each later column is checked separately. A database at any stage of
            // this upgrade receives only the pieces it lacks.
            if (!SQLTableExists(conn, "AbuseBlacklist"))
            {
                const string script = @"CREATE TABLE [dbo].AbuseBlacklist (RecNo int IDENTITY(1,1) NOT NULL, IPAddress CHAR(64), AbuseConfidenceScore INTEGER, LastReportedAt DATETIME)";
                using (SqlCommand cmd = new SqlCommand(script, conn))
                {
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "CREATE INDEX IDX_IPAddress ON AbuseBlacklist (IPAddress);";
                    cmd.ExecuteNonQuery();
                }
            }

            // AbuseCheckResultsCache is keyed by IPAddress, so each address can have only one
            // cached result row.
            if (!SQLTableExists(conn, "AbuseCheckResultsCache"))
            {
                const string script = @"CREATE TABLE [dbo].AbuseCheckResultsCache (IPAddress CHAR(64) PRIMARY KEY, AbuseConfidenceScore INTEGER, TotalReports INTEGER,NumDistinctUsers INTEGER, LastReportedAt DATETIME, CachedAt DATETIME);";
                using (SqlCommand cmd = new SqlCommand(script, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            if (!SQLTableExists(conn, "AbuseIPDBSettings"))
            {
                // AbuseIPDBSettings is created here before the column checks below. Those ALTERs
                // need the table to already exist.
                const string script =
                    @"CREATE TABLE [dbo].AbuseIPDBSettings (Enabled bit, APIKey VARCHAR(128), ReportLockout bit, " +
                    @"LastBLDownloaded  DATETIME, ConfidenceMinimum INTEGER, BLLocked bit);";

                using (SqlCommand cmd = new SqlCommand(script, conn))
                {
                    cmd.ExecuteNonQuery();
                    // Seeds a single settings row with the feature off, an empty key and
                    // ConfidenceMinimum 90.
                    cmd.CommandText = "INSERT INTO AbuseIPDBSettings (Enabled,APIKey,ReportLockout,LastBLDownloaded,ConfidenceMinimum,BLLocked) VALUES(0,'',0,@LastBLDownloaded,90,0)";
                    // The integer 0 is converted by SQL Server to its datetime base value, so
                    // LastBLDownloaded holds that value instead of NULL.
                    cmd.Parameters.AddWithValue("@LastBLDownloaded", 0);
                    cmd.ExecuteNonQuery();
                }
            }

            // UseBlacklist is added after the table may already hold its settings row. That row
            // gets 1, turning the option on.
            if (!ColumnExists(conn, "AbuseIPDBSettings", "UseBlacklist"))
            {
                string query = "ALTER TABLE AbuseIPDBSettings ADD UseBlacklist bit";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE AbuseIPDBSettings SET UseBlacklist=1";
                    cmd.ExecuteNonQuery();                    
                }
            }

            // The existing settings row gets DownloadInterval 8.
            if (!ColumnExists(conn, "AbuseIPDBSettings", "DownloadInterval"))
            {
                string query = "ALTER TABLE AbuseIPDBSettings ADD DownloadInterval int";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE AbuseIPDBSettings SET DownloadInterval=8";
                    cmd.ExecuteNonQuery();
                }
            }

            if (!ColumnExists(conn, "AbuseIPDBSettings", "SuspendedUntil"))
            {
                string query = "ALTER TABLE AbuseIPDBSettings ADD SuspendedUntil DATETIME";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                    // As with LastBLDownloaded, the parameter value 0 stores the datetime base
                    // value rather than NULL.
                    cmd.CommandText = "UPDATE AbuseIPDBSettings SET SuspendedUntil=@SuspendedUntil";
                    cmd.Parameters.AddWithValue("@SuspendedUntil", 0);
                    cmd.ExecuteNonQuery();
                }
            }
        }


        private static int GetFieldLen(SqlConnection conn, string tableName, string fieldName)
        {
            // col_length gives the declared size in bytes, not characters. For example, char(64)
            // gives 64, while nchar(64) gives 128.
            string query = "SELECT col_length(@TableName,@FieldName)";
            SqlCommand cmd = new SqlCommand(query, conn);
            cmd.Parameters.AddWithValue("@TableName", (object)tableName ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@FieldName", (object)fieldName ?? DBNull.Value);
            // When the table or column does not exist, col_length returns NULL. Convert.ToInt32
            // throws on DBNull, so callers must only ask about columns that exist.
            object result = cmd.ExecuteScalar();
            int len = Convert.ToInt32(result);
            return len;
        }

        private static void UpdateSmartServerTableSql(SqlConnection conn)
        {
            // For example, a UserName of char(64) reports 64, which is below 255, so it is
            // widened. On the next run it reports 255 and is left alone. Values in a char(255)
            // column are padded with spaces to full width.
            int len = GetFieldLen(conn, "SmartServer", "UserName");
            if (len < 255)
            {
                string script = "ALTER TABLE SmartServer ALTER COLUMN UserName char(255)";
                using (SqlCommand cmd = new SqlCommand(script, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            len = GetFieldLen(conn, "SmartServer", "Password");
            if (len < 255)
            {
                string script = "ALTER TABLE SmartServer ALTER COLUMN Password char(255)";
                using (SqlCommand cmd = new SqlCommand(script, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private static void CreateDMARCSettingsTableSql(SqlConnection conn)
        {
            // The table is created together with a Default profile row with every DMARC option
            // off, so an existing table is never reseeded.
            if (!SQLTableExists(conn, "DMARCSettings"))
            {
                //create
                string query = "CREATE TABLE [dbo].DMARCSettings (RecNo int IDENTITY(1,1) NOT NULL, ProfileName varchar(32), UseDMARC bit, LogDMARC bit, SendDMARCAggregateReports bit, SendDMARCFailureReports bit, SendDMARCReportsTo varchar(255))";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                }

                //insert default profile record
                query = "INSERT INTO DMARCSettings (ProfileName,UseDMARC,LogDMARC,SendDMARCAggregateReports,SendDMARCFailureReports,SendDMARCReportsTo) VALUES ('Default',0,0,0,0,'')";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private static void CreateGreetingsTableSQL(SqlConnection conn)
        {
            if (!SQLTableExists(conn, "Greetings"))
            {
                // Greetings are seeded only in the run that creates the table. Greetings edited
                // later are therefore never overwritten.
                const string script = @"CREATE TABLE [dbo].Greetings (RecNo int IDENTITY(1,1) NOT NULL, Protocol VARCHAR(8), GreetingText VARCHAR(512) );";
                using (SqlCommand cmd = new SqlCommand(script, conn))
                {
                    cmd.ExecuteNonQuery();
                }

                // Adds one row each for SMTP, IMAP, POP3 and WEB, using the class's default
                // greeting values.
                AddGreetingSql("SMTP", DefaultSmtpGreeting, conn);
                AddGreetingSql("IMAP", DefaultImapGreeting, conn);
                AddGreetingSql("POP3", DefaultPop3Greeting, conn);
                AddGreetingSql("WEB", DefaultUserAgent, conn);
            }

        }

        private static void AddMinReceivedFieldsSQL(SqlConnection conn)
        {
            // Existing ServerSettings rows get IncludeXFromIPHeader on (1).
            if (!ColumnExists(conn, "ServerSettings", "IncludeXFromIPHeader"))
            {
                string query = @"ALTER TABLE ServerSettings ADD IncludeXFromIPHeader bit";

                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "UPDATE ServerSettings SET IncludeXFromIPHeader=1";
                    cmd.ExecuteNonQuery();

                }
            }

            if (!ColumnExists(conn, "ServerSettings", "MinimalReceivedHeader"))
            {
                string query = "ALTER TABLE ServerSettings ADD MinimalReceivedHeader bit";

                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();

                    // Unlike IncludeXFromIPHeader, MinimalReceivedHeader starts off (0) for
                    // existing rows.
                    cmd.CommandText = "UPDATE ServerSettings SET MinimalReceivedHeader=0";
                    cmd.ExecuteNonQuery();

                }
            }

        }

        private static void CreateWebAdminsTableSql(SqlConnection conn)
        {
            // WebAdmins is created empty; no default login row is inserted.
            if (!SQLTableExists(conn, "WebAdmins"))
            {
                //create
                string query = "CREATE TABLE [dbo].WebAdmins (RecNo int IDENTITY(1,1) NOT NULL, Login VARCHAR(32), Password VARCHAR(48), CanAdminister int);";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private static void AddSpamAssassinRejectActionSQL(SqlConnection conn)
        {
            // The two columns are checked and added separately. Every existing user gets -1 in
            // each.
            if (!ColumnExists(conn, "Users", "SARejectAction"))
            {
                string query = "ALTER TABLE Users ADD SARejectAction int";

                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "UPDATE Users SET SARejectAction=-1";
                    cmd.ExecuteNonQuery();

                }
            }

            if (!ColumnExists(conn, "Users", "SARejectedAction"))
            {
                string query = "ALTER TABLE Users ADD SARejectedAction int";

                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "UPDATE Users SET SARejectedAction=-1";
                    cmd.ExecuteNonQuery();

                }
            }
        }

        private static void AddCalendarIdSQL(SqlConnection conn)
        {
            // AssignCalendarIds runs only in the run that adds the column, so it is not repeated
            // on later upgrades.
            if (!ColumnExists(conn, "Users", "CalendarId"))
            {
                string query = "ALTER TABLE Users ADD CalendarId VARCHAR(40)";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                }

                AssignCalendarIds(conn);
            }
        }

        private static void AddNoReplySQL(SqlConnection conn)
        {
            // Every existing user gets NoReply off (0).
            if (!ColumnExists(conn, "Users", "NoReply"))
            {
                string query = "ALTER TABLE Users ADD NoReply bit";

                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "UPDATE Users SET NoReply=0";
                    cmd.ExecuteNonQuery();

                }
            }
        }

        private static void AddNewWebInterfaceFoldersSQL(SqlConnection conn)
        {
            // Users receives DeletedItemsFolder and ArchiveFolder, and DefaultUser receives those
            // plus SentItemsFolder. Each column is checked and filled on its own, with 'Sent
            // Items', 'Deleted Items' or 'Archives'.
            if (!ColumnExists(conn, "Users", "DeletedItemsFolder"))
            {
                string query = "ALTER TABLE Users ADD DeletedItemsFolder VARCHAR(32)";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE Users SET DeletedItemsFolder='Deleted Items'";
                    cmd.ExecuteNonQuery();
                }
            }

            if (!ColumnExists(conn, "Users", "ArchiveFolder"))
            {
                string query = "ALTER TABLE Users ADD ArchiveFolder VARCHAR(32)";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE Users SET ArchiveFolder='Archives'";
                    cmd.ExecuteNonQuery();
                }
            }

            if (!ColumnExists(conn, "DefaultUser", "SentItemsFolder"))
            {
                string query = "ALTER TABLE DefaultUser ADD SentItemsFolder VARCHAR(32)";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE DefaultUser SET SentItemsFolder='Sent Items'";
                    cmd.ExecuteNonQuery();
                }
            }

            if (!ColumnExists(conn, "DefaultUser", "DeletedItemsFolder"))
            {
                string query = "ALTER TABLE DefaultUser ADD DeletedItemsFolder VARCHAR(32)";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE DefaultUser SET DeletedItemsFolder='Deleted Items'";
                    cmd.ExecuteNonQuery();
                }
            }

            if (!ColumnExists(conn, "DefaultUser", "ArchiveFolder"))
            {
                string query = "ALTER TABLE DefaultUser ADD ArchiveFolder VARCHAR(32)";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE DefaultUser SET ArchiveFolder='Archives'";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private static void AdjustPageSizeSQL(SqlConnection conn)
        {
            // Only PageSize values of exactly 0 become 100; NULL and other values stay as they
            // are. With no guard, a repeat run finds no 0 left and changes nothing.
            string query = "UPDATE Users SET PageSize=100 WHERE PageSize=0";

            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                cmd.ExecuteNonQuery();

                cmd.CommandText = "UPDATE DefaultUser SET PageSize=100 WHERE PageSize=0";
                cmd.ExecuteNonQuery();

            }
        }

        private static void SQLAddColumnToTable(SqlConnection conn, string tableName, string column)
        {
            // Builds the DDL text from its parts. For example, ("Mailbags", "[Selector]
            // char(128)") gives "ALTER TABLE Mailbags ADD [Selector] char(128)".
            string query = "ALTER TABLE " + tableName + " ADD " + column;

            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        private static void AddDKIMToMailbagsSQL(SqlConnection conn)
        {
            // Only UseDomainKeys is checked, and all five DKIM columns are added in the same
            // branch.
            if (!ColumnExists(conn, "Mailbags", "UseDomainKeys"))
            {
                SQLAddColumnToTable(conn, "Mailbags", "[UseDomainKeys] bit");
                SQLAddColumnToTable(conn, "Mailbags", "[PrivateKey] char(2048)");
                SQLAddColumnToTable(conn, "Mailbags", "[Canonicalization] char(16)");
                SQLAddColumnToTable(conn, "Mailbags", "[Selector] char(128)");
                SQLAddColumnToTable(conn, "Mailbags", "[RsaSha] nchar(24)");

                // Existing mailbags get DKIM off, an empty key and selector, 'simple/simple'
                // canonicalization and 'rsa-sha256'.
                const string script = "UPDATE Mailbags SET UseDomainKeys=0,PrivateKey='',Canonicalization='simple/simple',Selector='',RsaSha='rsa-sha256'";

                using (SqlCommand cmd = new SqlCommand(script, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }

        }

        private static void AdjustGeoIpFieldsSQL(SqlConnection conn)
        {
            // Only GeoIpSmtp is checked, and the five columns are added together. All of them
            // start on (1) for existing rows.
            if (!ColumnExists(conn, "ServiceOptions", "GeoIpSmtp"))
            {
                SQLAddColumnToTable(conn, "ServiceOptions", "[GeoIpSmtp] bit");
                SQLAddColumnToTable(conn, "ServiceOptions", "[GeoIpSecSmtp] bit");
                SQLAddColumnToTable(conn, "ServiceOptions", "[GeoIpImap] bit");
                SQLAddColumnToTable(conn, "ServiceOptions", "[GeoIpPop3] bit");
                SQLAddColumnToTable(conn, "ServiceOptions", "[GeoIpWeb] bit");

                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "UPDATE ServiceOptions SET GeoIpSmtp=1,GeoIpSecSmtp=1,GeoIpImap=1,GeoIpPop3=1,GeoIpWeb=1";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private static void UpdateNewSettingsTableSQL(SqlConnection conn)
        {
            // The table is created together with its Default row, so an existing ServiceOptions
            // table is never reseeded.
            if (!SQLTableExists(conn, "ServiceOptions"))
            {
                //create
                string query = "CREATE TABLE [dbo].ServiceOptions (RecNo int IDENTITY (1,1) NOT NULL, ProfileName nchar(32), EnableSmtp bit, EnableSecondarySmtp bit, EnableImap bit, EnablePop bit, EnableWeb bit, EnableDelivery bit);";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                }

                //insert default record
                query = "INSERT INTO ServiceOptions (ProfileName,EnableSmtp,EnableSecondarySmtp,EnableImap,EnablePop,EnableWeb,EnableDelivery) VALUES ('Default',@EnableSmtp,@EnableSecondarySmtp,@EnableImap,@EnablePop,@EnableWeb,@EnableDelivery)";
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    // Each Enable value is the negation of the matching older Disable setting. For
                    // example, if GetDisableFlag returns true for DisableImap, EnableImap is
                    // stored as false.
                    cmd.Parameters.AddWithValue("@EnableSmtp", !GetDisableFlag("DisableSmtp", conn));
                    cmd.Parameters.AddWithValue("@EnableSecondarySmtp", !GetDisableFlag("DisableSecondarySmtp", conn));
                    cmd.Parameters.AddWithValue("@EnableImap", !GetDisableFlag("DisableImap", conn));
                    cmd.Parameters.AddWithValue("@EnablePop", !GetDisableFlag("DisablePop", conn));
                    cmd.Parameters.AddWithValue("@EnableWeb", !GetDisableFlag("DisableWeb", conn));
                    cmd.Parameters.AddWithValue("@EnableDelivery", !GetDisableFlag("DisableDelivery", conn));
                    cmd.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Производит корректировку таблицы DKIM
        /// </summary>
        private static void AdjustDKIMSql(SqlConnection conn)
        {
            // The three DKIM steps run in this order, and only when no DKIM table exists yet.
            if (!SQLTableExists(conn, "DKIM"))
            {
                AdjustDKIMTableName(conn);
                AdjustDKIMTable(conn);
                AdjustDKIMSelector(conn);
            }
        }

        /// <summary>
        /// Each wrapper fills only the conn member of its struct, leaving the other members at
        /// their defaults, and passes the struct by ref. GetDisableFlag returns that routine's
        /// result unchanged.
        /// </summary>
        private static void AddGreetingSql(string protocol, string greeting, SqlConnection conn) { GreetingParmsS parms = new GreetingParmsS { conn = conn }; AddGreeting(protocol, greeting, ref parms); }
        private static bool GetDisableFlag(string fieldName, SqlConnection conn) { DisplayNameParmsS parms = new DisplayNameParmsS { conn = conn }; return DisplayNameAdded(fieldName, ref parms); }
        private static void AdjustDKIMTableName(SqlConnection conn) { DkimStructParmsS parms = new DkimStructParmsS { conn = conn }; Add20Beta1DkimStructs(ref parms); }
        private static void AdjustDKIMTable(SqlConnection conn) { DkimStructParmsS parms = new DkimStructParmsS { conn = conn }; AddDkimFromDomains(ref parms); }
        private static void AdjustDKIMSelector(SqlConnection conn) { DkimStructParmsS parms = new DkimStructParmsS { conn = conn }; AddDkimFromMailbags(ref parms); }
        #endregion
    }
}
