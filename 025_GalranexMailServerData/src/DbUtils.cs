/*
 * Brings an existing mail-server database up to the current schema in place, and supplies small
 * helpers that pick SqlClient or SQLite objects from a global setting. CatchUpSQLite and CatchUp
 * each open one connection and run a long fixed sequence of probe-then-change steps. Each step
 * asks the catalog whether a table, column, index or key exists, or how wide a column is, and
 * changes the schema only when the answer calls for it, usually filling existing rows with a
 * default. Each routine closes its connection in a finally block even when a step throws. Because
 * the probes guard the changes, a rerun on a current database only reads, apart from a few
 * unconditional fix-up updates; order matters wherever a later step alters, widens or rewrites
 * what an earlier step created. ClearDataFields empties SQLite MailboxData blobs and compacts the
 * file, and the last four public methods branch on GlobalObjects.DbType, treating exactly "sql" as
 * SQL Server and anything else as SQLite.
 */
using System;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.RemotingInterface;
using System.Data.SQLite;

namespace Galranex.MailServer.Data
{
    /// <summary>
    /// Database utilities.
    /// </summary>
	public class DbUtils
	{
        #region Catch Up SQLite

        /// <summary>
        /// Answers whether a real table of the given name exists by counting matching rows in
        /// sqlite_master; views, indexes and triggers with the same name are excluded by the
        /// type='table' filter, so only an actual table makes this true.
        /// </summary>
        private static bool SQLiteTableExists(SQLiteConnection conn, string tableName)
        {
            string cmdString = "SELECT Count(*) FROM sqlite_master WHERE type='table' AND name=@TableName";
            SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
            cmd.Parameters.AddWithValue("@TableName", tableName);
            object o = cmd.ExecuteScalar();
            // Count(*) always produces exactly one row, so the scalar is never null here; SQLite
            // hands the count back as a 64-bit integer, which Convert narrows to int before the
            // comparison with zero.
            int cnt = Convert.ToInt32(o);
            return cnt > 0;
        }

        /// <summary>
        /// Answers whether a table has a column of the given name, comparing names without regard
        /// to case; CatchUpSQLite calls it before every ALTER TABLE so that each added column is
        /// added only once.
        /// </summary>
        public static bool SQLiteTableContainsColumn(SQLiteConnection conn, string tableName, string columnName)
        {
            string cmdString = string.Format("PRAGMA table_info('{0}')", tableName);
            SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
            bool gotIt = false;
            SQLiteDataReader reader = cmd.ExecuteReader();
            try
            {
                // The loop ends at the first matching column, so on a wide table it does not scan
                // the rest of the rows once the answer is known.
                while (!gotIt && reader.Read())
                {
                    string col = reader["name"].ToString().Trim();
                    // The third argument true makes the comparison ignore case, so asking for
                    // "data" matches a column declared as [Data]; the Trim on the line above
                    // removes any padding around the stored name before comparing.
                    gotIt = (string.Compare(col, columnName, true) == 0);
                }
                return gotIt;
            }
            finally
            {
                // Closing the reader in finally releases the prepared statement even when Read
                // throws, before the caller issues its next command on the same open connection.
                reader.Close();
            }  
        }

        public static bool SQLiteTableContainsIndex(SQLiteConnection conn, string tableName, string indexName)
        {
            string cmdString = string.Format("PRAGMA index_list('{0}')", tableName);
            SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
            bool gotIt = false;
            SQLiteDataReader reader = cmd.ExecuteReader();
            try
            {
                while (!gotIt && reader.Read())
                {
                    string col = reader["name"].ToString().Trim();
                    // Names are matched case-insensitively, so an index created as ix_uidl counts
                    // as IX_UIDL and will not be created a second time by CatchUpSQLite.
                    gotIt = (string.Compare(col, indexName, true) == 0);
                }
                return gotIt;
            }
            finally
            {
                reader.Close();
            }  
        }

        public static void SQLiteAddIndexToTable(SQLiteConnection conn, string tableName, string indexName, string columnName)
        {
            // For the single call in this file the text becomes "CREATE INDEX IX_UIDL ON
            // MailboxData(Uidl);". There is no IF NOT EXISTS clause, so a second create with the
            // same index name fails, which is why the caller probes with SQLiteTableContainsIndex
            // first.
            string cmdString = string.Format("CREATE INDEX {0} ON {1}({2});", indexName, tableName, columnName);
            SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
            cmd.ExecuteNonQuery();
        }

        public static void SQLiteAddColumnToTable(SQLiteConnection conn, string tableName, string columnDefinition)
        {
            // columnDefinition carries both the column name and its type, so "[UseMXService] bit"
            // produces "ALTER TABLE ServerSettings ADD COLUMN [UseMXService] bit". Existing rows
            // get NULL in the new column, which is why each caller follows the add with an UPDATE
            // that writes a default.
            string cmdString = string.Format("ALTER TABLE {0} ADD COLUMN {1}", tableName, columnDefinition);
            SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Repairs a NULL EnableSecureSmtp value left in ServerSettings; it runs after
        /// CatchUpSQLite has made sure the column exists, so the SELECT cannot fail on a missing
        /// column.
        /// </summary>
        private static void AdjustSQLiteData(SQLiteConnection conn)
        {
            string cmdString;
            SQLiteCommand cmd;
            object o;

            cmdString = "SELECT EnableSecureSmtp FROM ServerSettings";
            cmd = new SQLiteCommand(cmdString, conn);
            // ExecuteScalar returns only the first row's value: null when the table has no rows at
            // all, and DBNull when the column holds NULL in that row.
            o = cmd.ExecuteScalar();
            // Either case leads to setting 0 on every row; with no rows the UPDATE simply changes
            // nothing, so an empty ServerSettings table passes through without error.
            if (o == null || o == DBNull.Value)
            {
                // The same command object is reused by swapping its text, which keeps it bound to
                // the open connection handed in by the caller.
                cmd.CommandText = "UPDATE ServerSettings SET EnableSecureSmtp=0";
                cmd.ExecuteNonQuery();
            }
        }

        private static void AdjustSpamAssassinHost(SQLiteConnection conn)
        {
            string cmdString = "SELECT Server FROM SpamAssassin WHERE RecNo=1";
            SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
            // A missing row gives null and a NULL column gives DBNull, whose ToString is the empty
            // string, so neither case matches the comparison below and nothing is updated.
            object o = cmd.ExecuteScalar();
            // Trim and ToUpper make the test tolerant of padding and case, so a stored " LocalHost
            // " is also rewritten, while a value such as "localhost.local" is not.
            if (o != null && o.ToString().Trim().ToUpper() == "LOCALHOST")
            {
                cmd.CommandText = "UPDATE SpamAssassin SET Server='127.0.0.1' WHERE RecNo=1";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Upgrades an SQLite database in place, one guarded step per schema addition, then applies
        /// the two data fixes; callers pass a connection string and the method opens and closes the
        /// connection itself.
        /// </summary>
        public static void CatchUpSQLite(string connString)
        {
            SQLiteConnection conn = new SQLiteConnection(connString);
            // All helpers below receive this one open connection, so every probe and change in
            // this run happens on the same session.
            conn.Open();
            try
            {
                // If MailboxData has no Data column, it is added as a blob and every existing row
                // is given the empty value, which is the same value ClearDataFields writes when it
                // clears the field.
                if (!SQLiteTableContainsColumn(conn, "MailboxData", "Data"))
                {
                    SQLiteAddColumnToTable(conn, "MailboxData", "[Data] blob");
                    string cmdString = "UPDATE MailboxData SET Data=''";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                // Indexes MailboxData.Uidl under the name IX_UIDL; the probe prevents the CREATE
                // INDEX from failing on a second run when the index already exists.
                if (!SQLiteTableContainsIndex(conn, "MailboxData", "IX_UIDL"))
                {
                    SQLiteAddIndexToTable(conn, "MailboxData", "IX_UIDL", "Uidl");
                }

                if (!SQLiteTableContainsColumn(conn, "ServerSettings", "UseMXService"))
                {
                    // Existing rows get UseMXService=1, so upgraded databases start with this
                    // setting turned on rather than left NULL.
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[UseMXService] bit");
                    string cmdString = "UPDATE ServerSettings SET UseMXService=1";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                // The Certificates table is created only when sqlite_master has no table by that
                // name; there is no default row, unlike several of the SQL Server tables created
                // in CatchUp.
                if (!SQLiteTableExists(conn, "Certificates"))
                {
                    // SQLite keeps declared type names such as [bit] and [nchar(255)] as written
                    // and derives a column affinity from them, so these bracketed types are
                    // accepted; INTEGER PRIMARY KEY AUTOINCREMENT makes RecNo the row id, and ids
                    // are never reused.
                    string cmdString = @"CREATE TABLE Certificates (
RecNo INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
IsClient [bit],
SerialNumber [nchar(255)],
CertData [VARCHAR]
);";

                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                // Only ImapLoginDisabled is probed, but four columns are added together; once the
                // first exists the whole group is taken as present, so any column appended to this
                // group later will not reach databases that already have ImapLoginDisabled.
                if (!SQLiteTableContainsColumn(conn, "ServerSettings", "ImapLoginDisabled"))
                {
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[ImapLoginDisabled] bit");
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[SmtpNoRelayOnPrimary] bit");
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[OnlySecureSmtp] bit");
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[OnlySecurePop3] bit");
                    // One UPDATE sets all four new flags to 0 on every row, so none of them stays
                    // NULL after the upgrade.
                    string cmdString = "UPDATE ServerSettings SET ImapLoginDisabled=0,SmtpNoRelayOnPrimary=0,OnlySecureSmtp=0,OnlySecurePop3=0";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                // Six TLS flags are added as one group guarded by OutTls1 alone, and all six are
                // then set to 1 on every row of ServerSettings.
                if (!SQLiteTableContainsColumn(conn, "ServerSettings", "OutTls1"))
                {
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[OutTls1] bit");
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[OutTls11] bit");
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[OutTls12] bit");
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[InTls1] bit");
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[InTls11] bit");
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[InTls12] bit");
                    string cmdString = "UPDATE ServerSettings SET OutTls1=1,OutTls11=1,OutTls12=1,InTls1=1,InTls11=1,InTls12=1";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(conn, "ServerSettings", "ImapIdleTimeout"))
                {
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[ImapIdleTimeout] int");
                    // Existing rows get an IMAP idle timeout value of 30; the column is a plain
                    // int, so that number is stored exactly as written.
                    string cmdString = "UPDATE ServerSettings SET ImapIdleTimeout=30";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                // If this column was just added, the later AdjustSQLiteData step finds 0 already
                // written; that step only matters for databases where the column existed but held
                // NULL.
                if (!SQLiteTableContainsColumn(conn, "ServerSettings", "EnableSecureSmtp"))
                {
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[EnableSecureSmtp] bit");
                    string cmdString = "UPDATE ServerSettings SET EnableSecureSmtp=0";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(conn, "ServerSettings", "SecureSmtpPort"))
                {
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[SecureSmtpPort] int");
                    // The secure SMTP port defaults to 465; the flag added in the step above stays
                    // 0, so the port is only stored here and not switched on.
                    string cmdString = "UPDATE ServerSettings SET SecureSmtpPort=465";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(conn, "ServerSettings", "EnableSecurePop3"))
                {
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[EnableSecurePop3] bit");
                    string cmdString = "UPDATE ServerSettings SET EnableSecurePop3=0";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(conn, "ServerSettings", "SecurePop3Port"))
                {
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[SecurePop3Port] int");
                    // Same pattern as the SMTP pair above: the port default 995 is written here
                    // while EnableSecurePop3 was set to 0 in the previous step.
                    string cmdString = "UPDATE ServerSettings SET SecurePop3Port=995";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(conn, "ServerSettings", "EnableSecureImap"))
                {
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[EnableSecureImap] bit");
                    string cmdString = "UPDATE ServerSettings SET EnableSecureImap=0";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(conn, "ServerSettings", "SecureImapPort"))
                {
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[SecureImapPort] int");
                    // Same pattern again for IMAP: the port default 993 is written here while
                    // EnableSecureImap was set to 0 in the previous step.
                    string cmdString = "UPDATE ServerSettings SET SecureImapPort=993";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                // Six columns hang on the DisableSmtpStartTls probe; the STARTTLS switches are all
                // set to 1, meaning disabled by name, and the two certificate file fields are set
                // to empty strings.
                if (!SQLiteTableContainsColumn(conn, "ServerSettings", "DisableSmtpStartTls"))
                {
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[DisableSmtpStartTls] bit");
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[DisableSecSmtpStartTls] bit");
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[DisablePopStartTls] bit");
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[DisableImapStartTls] bit");
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[CertFileName] nchar(255)");
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[CertFilePassword] nchar(255)");
                    string cmdString = "UPDATE ServerSettings SET DisableSmtpStartTls=1,DisableSecSmtpStartTls=1,DisablePopStartTls=1,DisableImapStartTls=1,CertFileName='',CertFilePassword=''";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                // A second, separate certificate group guarded by CertSerialNumber, so a database
                // that already has the previous group can still receive these two columns on its
                // own.
                if (!SQLiteTableContainsColumn(conn, "ServerSettings", "CertSerialNumber"))
                {
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[CertSerialNumber] nchar(255)");
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[UseStartTlsForDelivery] bit");
                    string cmdString = "UPDATE ServerSettings SET CertSerialNumber='',UseStartTlsForDelivery=0";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(conn, "ServerSettings", "OptimizedDelivery"))
                {
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[OptimizedDelivery] bit");
                    string cmdString = "UPDATE ServerSettings SET OptimizedDelivery=0";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(conn, "ServerSettings", "AllowPinging"))
                {
                    // The definition ends in a semicolon, producing "ALTER TABLE ServerSettings
                    // ADD COLUMN [AllowPinging] bit;", which SQLite accepts as a single terminated
                    // statement.
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[AllowPinging] bit;");
                    string cmdString = "UPDATE ServerSettings SET AllowPinging=1";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(conn, "ServerSettings", "DeliveryIsSuspended"))
                {
                    // Existing rows get DeliveryIsSuspended=0, so an upgraded database starts with
                    // delivery not suspended.
                    SQLiteAddColumnToTable(conn, "ServerSettings", "[DeliveryIsSuspended] bit;");
                    string cmdString = "UPDATE ServerSettings SET DeliveryIsSuspended=0";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(conn, "DeliveryQueue", "Subject"))
                {
                    // This step changes DeliveryQueue rather than ServerSettings; queued rows get
                    // an empty Subject so the column holds no NULL after the upgrade.
                    SQLiteAddColumnToTable(conn, "DeliveryQueue", "[Subject] nchar(255);");
                    string cmdString = "UPDATE DeliveryQueue SET Subject=''";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(conn, "DeliveryQueue", "Priority"))
                {
                    SQLiteAddColumnToTable(conn, "DeliveryQueue", "[Priority] int;");
                    // Every queued row gets Priority 3 after the column is added, giving all
                    // existing queue entries one and the same priority value.
                    string cmdString = "UPDATE DeliveryQueue SET Priority=3";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                }

                // These two fix-ups run on every call, after all column additions, since
                // AdjustSQLiteData reads EnableSecureSmtp, which must exist by this point.
                AdjustSQLiteData(conn);
                AdjustSpamAssassinHost(conn);
            }
            finally
            {
                // Closing in finally releases the database file even when an ALTER or UPDATE above
                // throws, leaving any earlier, already completed steps in place.
                conn.Close();
            }
        }

        /// <summary>
        /// Counts MailboxData rows whose Data is neither empty nor NULL, since a NULL compared with
        /// &lt;&gt; '' is not true and so is never counted.
        /// </summary>
        private static int CountDataFields(SQLiteConnection conn)
        {
            string cmdString = "SELECT Count(RecNo) FROM MailboxData WHERE Data<>''";
            SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
            object o = cmd.ExecuteScalar();
            // Count always yields one row, so in practice the -1 branch is not reached; the caller
            // treats -1 the same as 0 because it only acts on counts above zero.
            if (o == null || o == DBNull.Value) return -1;
            return Convert.ToInt32(o);
        }

        /// <summary>
        /// VACUUM rebuilds the whole database file, so the space freed by emptying the blobs is
        /// actually returned instead of being kept as free pages inside the file.
        /// </summary>
        private static void VacuumDatabase(SQLiteConnection conn)
        {
            SQLiteCommand cmd = new SQLiteCommand("VACUUM;", conn);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// This method clears the Data field of the MailboxData table.
        /// It must never be called when the mail server is running since
        /// this table holds data which may be temporarily be in use.
        /// </summary>
        /// <param name="connString"></param>
        public static void ClearDataFields(string connString)
        {
            // Opens its own connection from the string it is given and closes it in finally, so
            // callers do not manage connection lifetime.
            SQLiteConnection conn = new SQLiteConnection(connString);
            conn.Open();
            try
            {
                int cnt = CountDataFields(conn);
                // With a count of 0 or -1 nothing is written and no VACUUM runs, so calling this
                // on an already cleared database costs a single SELECT; with, say, 12 filled rows,
                // all rows are set to empty and the file is then compacted.
                if (cnt > 0)
                {
                    string cmdString = "UPDATE MailboxData SET Data=''";
                    SQLiteCommand cmd = new SQLiteCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                    VacuumDatabase(conn);
                }
            }
            finally
            {
                conn.Close();
            }
        }

        #endregion

        #region Catch Up Sql Server

        /// <summary>
        /// SQL Server copy of AdjustSpamAssassinHost. Server is char(255), so a stored 'localhost'
        /// comes back padded with 246 trailing spaces, and the Trim is what lets the comparison
        /// match.
        /// </summary>
        private static void AdjustSpamAssassinHostSql(SqlConnection conn)
        {
            string cmdString = "SELECT Server FROM SpamAssassin WHERE RecNo=1";
            SqlCommand cmd = new SqlCommand(cmdString, conn);
            object o = cmd.ExecuteScalar();
            // A missing RecNo 1 row gives null and skips the update; a NULL Server gives DBNull,
            // whose text is empty and therefore also fails the test.
            if (o != null && o.ToString().Trim().ToUpper() == "LOCALHOST")
            {
                cmd.CommandText = "UPDATE SpamAssassin SET Server='127.0.0.1' WHERE RecNo=1";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Answers whether INFORMATION_SCHEMA lists the column for the table; both names are bound
        /// as parameters, and a table with the same name in another schema would also count.
        /// </summary>
        private static bool ColumnExists(SqlConnection conn, string tableName, string columnName)
        {
            string commandString = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName AND COLUMN_NAME = @ColumnName";
            SqlCommand cmd = new SqlCommand(commandString, conn);
            cmd.Parameters.AddWithValue("@TableName", tableName);
            cmd.Parameters.AddWithValue("@ColumnName", columnName);
            // Count(*) always returns one row, so the scalar converts to an int without a null
            // check.
            int a = Convert.ToInt32(cmd.ExecuteScalar());
            return a != 0;
        }

		/// <summary>
		/// This method will check and automatically upgrade the database.
		/// </summary>
		public static void CatchUp(string connString)
		{
			// The connection is opened here and closed in the finally block at the end; every
			// helper below reuses this same open connection.
			SqlConnection conn=new SqlConnection(connString);
			conn.Open();

			try
			{
				// One command object serves all of the inline steps below; each step replaces
				// CommandText before executing, and helpers that need parameters build their own
				// commands instead.
				SqlCommand cmd=new SqlCommand();
				cmd.Connection=conn;
				
				// The Certificates table check runs first; nothing else in this method depends on
				// that table.
				AddCertTable(conn);

				if (!ColumnExists(conn, "ServerSettings", "UseMXService"))
				{
					// SQL Server adds the new column as NULL for every existing row when no
					// default is given, so the UPDATE that follows writes the value the rest of
					// the program expects; rows inserted later still get NULL unless the insert
					// names this column.
					cmd.CommandText="ALTER TABLE ServerSettings ADD UseMXService bit";
					cmd.ExecuteNonQuery();
					cmd.CommandText="UPDATE ServerSettings SET UseMXService=1";
					cmd.ExecuteNonQuery();
				}

				// Four columns are added under a probe of ImapLoginDisabled alone; once that
				// column exists, the whole group counts as done on every later run.
				if (!ColumnExists(conn, "ServerSettings", "ImapLoginDisabled"))
				{
					cmd.CommandText="ALTER TABLE ServerSettings ADD ImapLoginDisabled bit";
					cmd.ExecuteNonQuery();
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD SmtpNoRelayOnPrimary bit";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD OnlySecureSmtp bit";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD OnlySecurePop3 bit";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE ServerSettings SET ImapLoginDisabled=0,SmtpNoRelayOnPrimary=0,OnlySecureSmtp=0,OnlySecurePop3=0";
                    cmd.ExecuteNonQuery();
				}

                // Six TLS flags hang on the OutTls1 probe and are all set to 1 together by the
                // UPDATE at the end of the block.
                if (!ColumnExists(conn, "ServerSettings", "OutTls1"))
                {
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD OutTls1 bit";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD OutTls11 bit";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD OutTls12 bit";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD InTls1 bit";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD InTls11 bit";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD InTls12 bit";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE ServerSettings SET OutTls1=1,OutTls11=1,OutTls12=1,InTls1=1,InTls11=1,InTls12=1";
                    cmd.ExecuteNonQuery();
                }

                // Same schema additions and default values as the matching steps in CatchUpSQLite,
                // here written in T-SQL and checked through ColumnExists.
                if (!ColumnExists(conn, "ServerSettings", "ImapIdleTimeout"))
                {
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD ImapIdleTimeout int";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE ServerSettings SET ImapIdleTimeout=30";
                    cmd.ExecuteNonQuery();
                }

                if (!ColumnExists(conn, "ServerSettings", "EnableSecureSmtp"))
                {
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD EnableSecureSmtp bit";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE ServerSettings SET EnableSecureSmtp=0";
                    cmd.ExecuteNonQuery();
                }

                if (!ColumnExists(conn, "ServerSettings", "SecureSmtpPort"))
                {
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD SecureSmtpPort int";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE ServerSettings SET SecureSmtpPort=465";
                    cmd.ExecuteNonQuery();
                }

                if (!ColumnExists(conn, "ServerSettings", "EnableSecurePop3"))
                {
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD EnableSecurePop3 bit";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE ServerSettings SET EnableSecurePop3=0";
                    cmd.ExecuteNonQuery();
                }

                if (!ColumnExists(conn, "ServerSettings", "SecurePop3Port"))
                {
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD SecurePop3Port int";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE ServerSettings SET SecurePop3Port=995";
                    cmd.ExecuteNonQuery();
                }

                if (!ColumnExists(conn, "ServerSettings", "EnableSecureImap"))
                {
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD EnableSecureImap bit";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE ServerSettings SET EnableSecureImap=0";
                    cmd.ExecuteNonQuery();
                }

                if (!ColumnExists(conn, "ServerSettings", "SecureImapPort"))
                {
                    cmd.CommandText = "ALTER TABLE ServerSettings ADD SecureImapPort int";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE ServerSettings SET SecureImapPort=993";
                    cmd.ExecuteNonQuery();
                }

				//See if AutoResponderEnabled column exists in Users table
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='AutoresponderEnabled'";
				// The count is 0 or 1 for this exact table and column pair, so any non-zero value
				// means the autoresponder columns are already there.
				int i=Convert.ToInt32(cmd.ExecuteScalar());

				if (i==0)
				{
					//Table doesn't have AutoresponderEnabled column
					
					cmd.CommandText="ALTER TABLE Users ADD AutoresponderEnabled bit";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD AutoresponderSubject nchar(128)";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD AutoresponderBody ntext";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD AutoresponderEncoding int";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD AutoresponderCharset char(32)";
					cmd.ExecuteNonQuery();
					// Every user row gets the autoresponder turned off, a fixed subject and body,
					// encoding 0 and the charset us-ascii in one statement.
					cmd.CommandText="UPDATE Users SET AutoresponderEnabled=0, AutoresponderSubject='Automated Response', AutoresponderBody='Your message has arrived.  We will reply as soon as we can', AutoresponderEncoding=0, AutoresponderCharset='us-ascii'";
					cmd.ExecuteNonQuery();

				}

				//See if SmartServer table exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='SmartServer'";
				// Counts tables named SmartServer in INFORMATION_SCHEMA.TABLES; a zero count leads
				// to creating the table with a single default profile row.
				int j=Convert.ToInt32(cmd.ExecuteScalar());
				if (j==0)
				{
					//SmartServer table doesn't exist
					cmd.CommandText="CREATE TABLE SmartServer( RecNo int IDENTITY(1,1) NOT NULL, ProfileName nchar(32), Host char(128), Port int, UserName char(64), Password char(64), AlwaysSmartServer bit, HoverSmartServer bit, SmartServerDomains text);";
                    cmd.ExecuteNonQuery();
					// The inserted row is the only one in the new table, with ProfileName
					// 'Default', empty host and credentials, port 25, and both switches off.
					cmd.CommandText="INSERT INTO SmartServer (ProfileName,Host,Port,UserName,Password,AlwaysSmartServer,HoverSmartServer,SmartServerDomains) VALUES ('Default','',25,'','',0,0,'')";
					cmd.ExecuteNonQuery();
				}

				//See if the TextFilters table exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='TextFilters'";
				// The TextFilters table gets the same create-then-seed treatment; its seeded
				// Default row starts with Disabled=1 and IncomingOnly=1.
				int k=Convert.ToInt32(cmd.ExecuteScalar());
				if (k==0)
				{
					//TextFilters table doesn't exist
					cmd.CommandText="CREATE TABLE TextFilters( RecNo int IDENTITY(1,1) NOT NULL, ProfileName nchar(32), Disabled bit, CaseSensitive bit, ScanMessageBodies bit, IncomingOnly bit, NoBlankSubjects bit, Data text);";
					cmd.ExecuteNonQuery();
					cmd.CommandText="INSERT INTO TextFilters (ProfileName,Disabled,CaseSensitive,ScanMessageBodies,IncomingOnly,NoBlankSubjects,Data) VALUES ('Default',1,0,0,1,0,'')";
					cmd.ExecuteNonQuery();
				}

				//See if the AttFilters table exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AttFilters'";
				int l=Convert.ToInt32(cmd.ExecuteScalar());
				if (l==0)
				{
					//AttFilters table doesn't exist
					cmd.CommandText="CREATE TABLE AttFilters( RecNo int IDENTITY(1,1) NOT NULL, ProfileName nchar(32), Disabled bit, Action int, AttRemovedText nchar(512), IncomingOnly bit, Data text);";
					cmd.ExecuteNonQuery();
					// AttRemovedText is stored with a literal {0} placeholder kept in the text; no
					// formatting is applied to it here.
					cmd.CommandText="INSERT INTO AttFilters (ProfileName,Disabled,Action,AttRemovedText,IncomingOnly,Data) VALUES ('Default',1,0,'Attachment {0} has been removed by GalraNex Mail Server',0,'')";
					cmd.ExecuteNonQuery();
				}

				//See if the WhiteList field exists in the users table
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='WhiteList'";
				// WhiteList is added as a text column and every user gets the empty string instead
				// of NULL.
				int m=Convert.ToInt32(cmd.ExecuteScalar());
				if (m==0)
				{
					//WhiteList field doesn't exist
					cmd.CommandText="ALTER TABLE Users ADD WhiteList text;";
					cmd.ExecuteNonQuery();
					cmd.CommandText="UPDATE Users SET WhiteList=''";
					cmd.ExecuteNonQuery();
				}

				//See if the XEnvelope field exists in the ServerSettings table
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='XEnvelope'";
				int n=Convert.ToInt32(cmd.ExecuteScalar());
				if (n==0)
				{
					//XEnvelope field doesn't exist
					cmd.CommandText="ALTER TABLE ServerSettings ADD XEnvelope bit;";
					cmd.ExecuteNonQuery();
					cmd.CommandText="UPDATE ServerSettings SET XEnvelope=0";
					cmd.ExecuteNonQuery();
				}

				//See if the HidePasswords field exists in the ServerSettings table
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='HidePasswords'";
				// This o is a local int count, separate from the object o used inside the SQLite
				// helpers; every existing ServerSettings row gets HidePasswords=1.
				int o=Convert.ToInt32(cmd.ExecuteScalar());
				if (o==0)
				{
					//HidePasswords field doesn't exist
					cmd.CommandText="ALTER TABLE ServerSettings ADD HidePasswords bit;";
					cmd.ExecuteNonQuery();
					cmd.CommandText="UPDATE ServerSettings SET HidePasswords=1";
					cmd.ExecuteNonQuery();
				}

				//See if the Subject and FromAddr fields exist in the
				//MailboxData table
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='MailboxData' AND COLUMN_NAME='Subject'";
				// The guard checks Subject only; FromAddr is added alongside it, and neither
				// column receives an UPDATE, so existing MailboxData rows keep NULL in both.
				int p=Convert.ToInt32(cmd.ExecuteScalar());
				if (p==0)
				{
					//Fields don't exist
					cmd.CommandText="ALTER TABLE MailboxData ADD Subject nchar(256)";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE MailboxData ADD FromAddr nchar(64)";
					cmd.ExecuteNonQuery();
				}

				//See if the ProviderUserKey and LastActivityDate fields exist
				//in the user's table
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='ProviderUserKey'";
				// Four user columns are added together under the ProviderUserKey probe, then dated
				// and keyed in two further steps inside the same block.
				int q=Convert.ToInt32(cmd.ExecuteScalar());
				if (q==0)
				{
					//Fields don't exist
					cmd.CommandText="ALTER TABLE Users ADD ProviderUserKey char(36)";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD LastActivityDate datetime";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD LastPasswordChangedDate datetime";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD CreationDate datetime";
					cmd.ExecuteNonQuery();
					// One parameter supplies the same moment to all three date columns, so every
					// existing user gets identical activity, password-change and creation dates
					// equal to the local clock of the machine running the upgrade.
					string commandString="UPDATE Users SET LastActivityDate=@DateTimeNow, LastPasswordChangedDate=@DateTimeNow, CreationDate=@DateTimeNow";
					SqlCommand cmd2=new SqlCommand(commandString,conn);
					cmd2.Parameters.AddWithValue("@DateTimeNow",DateTime.Now);
					cmd2.ExecuteNonQuery();
					// Runs only in this branch, right after ProviderUserKey is created, so each
					// existing user receives a key exactly once.
					UpdateWebProviderUserKeys(conn);
				}

				//See if the AlternateEmail field exists in Users table
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='AlternateEmail'";
				// The guard probes AlternateEmail, while five columns are added; RealName is left
				// out of the UPDATE and keeps NULL.
				int r=Convert.ToInt32(cmd.ExecuteScalar());
				if (r==0) 
				{
					// RealName starts as char(128) here, and later in this same run GetRealNameLen
					// reports 128 and the column is widened to nchar(255).
					cmd.CommandText="ALTER TABLE Users ADD RealName char(128)";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD AlternateEmail char(128)";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD PageSize int";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD DefaultCharset char(64)";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD DefaultEncoding int";
					cmd.ExecuteNonQuery();
					string commandString="UPDATE Users SET AlternateEmail='', PageSize=25, DefaultCharset='us-ascii', DefaultEncoding=0";
					SqlCommand cmd2=new SqlCommand(commandString,conn);
					cmd2.ExecuteNonQuery();
				}
			
				//See if the UseIFrame field exists in Users table
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='UseIFrame'";
				// Each of the next three single-flag steps creates its own command for the UPDATE,
				// though the shared command would work equally well for it.
				int s=Convert.ToInt32(cmd.ExecuteScalar());
				if (s==0) 
				{
					cmd.CommandText="ALTER TABLE Users ADD UseIFrame bit";
					cmd.ExecuteNonQuery();
					string commandString="UPDATE Users SET UseIFrame=0";
					SqlCommand cmd2=new SqlCommand(commandString,conn);
					cmd2.ExecuteNonQuery();
				}

				//See if the UseTrashFolder field exists in Users table
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='UseTrashFolder'";
				int t=Convert.ToInt32(cmd.ExecuteScalar());
				if (t==0) 
				{
					cmd.CommandText="ALTER TABLE Users ADD UseTrashFolder bit";
					cmd.ExecuteNonQuery();
					string commandString="UPDATE Users SET UseTrashFolder=1";
					SqlCommand cmd2=new SqlCommand(commandString,conn);
					cmd2.ExecuteNonQuery();
				}
				
				//See if the DisplayMsgCount field exists in Users table
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='DisplayMsgCount'";
				int u=Convert.ToInt32(cmd.ExecuteScalar());
				if (u==0) 
				{
					cmd.CommandText="ALTER TABLE Users ADD DisplayMsgCount bit";
					cmd.ExecuteNonQuery();
					string commandString="UPDATE Users SET DisplayMsgCount=0";
					SqlCommand cmd2=new SqlCommand(commandString,conn);
					cmd2.ExecuteNonQuery();
				}

				//See if the IpHome and BindIp fields exist in ServerSettings table
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='IpHome'";
				int v=Convert.ToInt32(cmd.ExecuteScalar());
				if (v==0) 
				{
					cmd.CommandText="ALTER TABLE ServerSettings ADD IpHome char(64)";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE ServerSettings ADD BindIp char(64)";
					cmd.ExecuteNonQuery();
					// The IP fields are filled with descriptive text values rather than addresses:
					// 'All Available' and 'Any Available'.
					string commandString="UPDATE ServerSettings SET IpHome='All Available',BindIp='Any Available'";
					SqlCommand cmd2=new SqlCommand(commandString,conn);
					cmd2.ExecuteNonQuery();
				}

				//See if the CatchAllAccount fields exist in DomainGroups table
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DomainGroups' AND COLUMN_NAME='CatchAllAccount'";
				int w=Convert.ToInt32(cmd.ExecuteScalar());
				if (w==0) 
				{
					// CatchAllAccount starts as char(32); CatchUpWithDomainGroupLen, which runs
					// later in this method, sees 32 bytes and widens it to char(128) in the same
					// run.
					cmd.CommandText="ALTER TABLE DomainGroups ADD CatchAllAccount char(32)";
					cmd.ExecuteNonQuery();
					string commandString="UPDATE DomainGroups SET CatchAllAccount=''";
					SqlCommand cmd2=new SqlCommand(commandString,conn);
					cmd2.ExecuteNonQuery();
				}

				//See if the DefaultUser table exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='DefaultUser'";
				// DefaultUser is created with one seeded row whose columns mirror many of the
				// per-user settings added to Users above.
				int x=Convert.ToInt32(cmd.ExecuteScalar());
				if (x==0)
				{
					//DefaultUser table doesn't exist
					cmd.CommandText="CREATE TABLE DefaultUser( RecNo int IDENTITY(1,1) NOT NULL, ProfileName nchar(32), MailboxSize int, NoPop3 bit, NoWeb bit, NoImap bit, NoRss bit, AutoresponderEnabled bit, AutoresponderSubject nchar(128), AutoresponderBody ntext, AutoresponderEncoding int, AutoresponderCharset char(32), PageSize int, DefaultCharset char(32), DefaultEncoding int, UseIFrame bit, UseTrashFolder bit, DisplayMsgCount bit);";
					cmd.ExecuteNonQuery();
					// The values listed line up one to one with the seventeen columns named in the
					// INSERT, starting with 'Default', MailboxSize 0 and NoRss 1.
					cmd.CommandText="INSERT INTO DefaultUser (ProfileName,MailboxSize,NoPop3,NoWeb,NoImap,NoRss,AutoresponderEnabled,AutoresponderSubject,AutoresponderBody,AutoresponderEncoding,AutoresponderCharset,PageSize,DefaultCharset,DefaultEncoding,UseIFrame,UseTrashFolder,DisplayMsgCount) VALUES ('Default',0,0,0,0,1,0,'Automated Response','Your message has arrived.  We will reply as soon as we can.',0,'us-ascii',25,'us-ascii',0,0,1,0)";
					cmd.ExecuteNonQuery();
				}

				//See if the DefaultMailbag table exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='DefaultMailbag'";
				int y=Convert.ToInt32(cmd.ExecuteScalar());
				if (y==0)
				{
					//DefaultMailbag table doesn't exist
					cmd.CommandText="CREATE TABLE DefaultMailbag( RecNo int IDENTITY(1,1) NOT NULL, ProfileName nchar(32), RelayPort int, Suspended bit, NumberOfAttempts int, IntervalBetweenAttempts int);";
					cmd.ExecuteNonQuery();
					// The seeded mailbag profile uses relay port 25, delivery not suspended, 50
					// attempts and 60 between attempts, in the order the INSERT names the columns.
					cmd.CommandText="INSERT INTO DefaultMailbag (ProfileName,RelayPort,Suspended,NumberOfAttempts,IntervalBetweenAttempts) VALUES ('Default',25,0,50,60)";
					cmd.ExecuteNonQuery();
				}

				//See if the Contacts table exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Contacts'";
				// Contacts is created empty; unlike the profile tables above, it gets no seeded
				// row.
				int z=Convert.ToInt32(cmd.ExecuteScalar());
				if (z==0)
				{
					//Contacts table doesn't exist
					cmd.CommandText="CREATE TABLE Contacts( RecNo int IDENTITY(1,1) NOT NULL, UserNo int, Name nchar(256), Shortcut nchar(32), Email char(256));";
					cmd.ExecuteNonQuery();
				}

				//Modify DeliveryQueue.FromAddress to be able to hold 255 characters
				int iFromAddrLen=GetFromAddrLen(conn);
				if (iFromAddrLen < 255)
				{
					cmd.CommandText="ALTER TABLE DeliveryQueue ALTER COLUMN FromAddress char(255)";
					cmd.ExecuteNonQuery();
				}

				//Modify AddressValidationCache.Address to be able to hold 255 characters
				int iAddrLen=GetAddrLen(conn);
				if (iAddrLen < 255)
				{
					cmd.CommandText="ALTER TABLE AddressValidationCache ALTER COLUMN Address char(255)";
					cmd.ExecuteNonQuery();
				}

				//See if the ServerSettings.SmtpPopTimeout column exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SmtpPopTimeout'";
				int aa=Convert.ToInt32(cmd.ExecuteScalar());
				if (aa==0)
				{
					cmd.CommandText="ALTER TABLE ServerSettings ADD SmtpPopTimeout int";
					cmd.ExecuteNonQuery();
					// SmtpPopTimeout is written as 90 for every ServerSettings row once the column
					// has been added.
					string commandString="UPDATE ServerSettings SET SmtpPopTimeout=90";
					SqlCommand cmd2=new SqlCommand(commandString,conn);
					cmd2.ExecuteNonQuery();
				}
			
				//Modify Users.RealName to be able to hold 255 characters
				int iRNameLen=GetRealNameLen(conn);
				// Only an exact 128 triggers the change: the char(128) column added above reports
				// 128, and after the switch to nchar(255) it reports 510 bytes, so the ALTER never
				// repeats.
				if (iRNameLen==128)
				{
					cmd.CommandText="ALTER TABLE Users ALTER COLUMN RealName nchar(255)";
					cmd.ExecuteNonQuery();
				}

				//See if the AttFilters and TextFilters fields exist
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='TextFiltersDisabled'";
				// Six filtering columns are added under the TextFiltersDisabled probe; both filter
				// kinds start disabled, with empty filter lists.
				int bb=Convert.ToInt32(cmd.ExecuteScalar());
				if (bb==0)
				{
					cmd.CommandText="ALTER TABLE Users ADD TextFiltersDisabled bit";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD TextFilters ntext";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD TextFiltersCaseSensitive bit";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD TextFiltersScanBodies bit";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD AttFiltersDisabled bit";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD AttFilters text";
					cmd.ExecuteNonQuery();
					string commandString="UPDATE Users SET TextFiltersDisabled=1,TextFilters='',TextFiltersCaseSensitive=0,TextFiltersScanBodies=0,AttFiltersDisabled=1,AttFilters=''";
					SqlCommand cmd2=new SqlCommand(commandString,conn);
					cmd2.ExecuteNonQuery();
				}

				//See if the DistribList table exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='DistribLists'";
				// DistribLists is created empty, with no default row; later steps add MembersOnly
				// to it and widen its DomainGroup column.
				int cc=Convert.ToInt32(cmd.ExecuteScalar());
				if (cc==0)
				{
					cmd.CommandText="CREATE TABLE DistribLists( RecNo int IDENTITY(1,1) NOT NULL, ListName char(64), DomainGroup nchar(32), TrustedOnly bit, Members ntext);";
					cmd.ExecuteNonQuery();
				}

				//See if the DnsCache table exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='DnsCache'";
				int dd=Convert.ToInt32(cmd.ExecuteScalar());
				if (dd==0)
				{
					cmd.CommandText="CREATE TABLE DnsCache( RecNo int IDENTITY(1,1) NOT NULL, DomainName char(128), RecordType int, RecordValue char(4096), Expires datetime);";
					cmd.ExecuteScalar();
				}

				//See if the ServerSettings.CacheDnsData exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='CacheDnsData'";
				// Every ServerSettings row gets CacheDnsData=1, so upgraded servers start with DNS
				// caching turned on.
				int ee=Convert.ToInt32(cmd.ExecuteScalar());
				if (ee==0)
				{
					cmd.CommandText="ALTER TABLE ServerSettings ADD CacheDnsData bit;";
					cmd.ExecuteNonQuery();
					cmd.CommandText="UPDATE ServerSettings SET CacheDnsData=1";
					cmd.ExecuteNonQuery();
				}

				//Modify DomainGroups.DomainGroup to be able to hold 128 characters
				CatchUpWithDomainGroupLen(conn);
				
				//See if the Users.UseJunkFolder exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='UseJunkFolder'";
				// Both junk folder columns are added under one probe and filled together, leaving
				// JunkFolderName as the empty string.
				int ff=Convert.ToInt32(cmd.ExecuteScalar());
				if (ff==0)
				{
					cmd.CommandText="ALTER TABLE Users ADD UseJunkFolder bit;";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users Add JunkFolderName nchar(255);";
					cmd.ExecuteNonQuery();
					cmd.CommandText="UPDATE Users SET UseJunkFolder=0,JunkFolderName=''";
					cmd.ExecuteNonQuery();
				}

				//See if the Users.AutoResponderHours exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='AutoResponderHours'";
				// Users and DefaultUser are probed separately for AutoResponderHours, so either
				// table can gain the column on its own.
				int gg=Convert.ToInt32(cmd.ExecuteScalar());
				if (gg==0)
				{
					cmd.CommandText="ALTER TABLE Users ADD AutoResponderHours int;";
					cmd.ExecuteNonQuery();
					cmd.CommandText="UPDATE Users SET AutoResponderHours=24";
					cmd.ExecuteNonQuery();
				}

				//See if the DefaultUser.AutoResponderHours exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DefaultUser' AND COLUMN_NAME='AutoResponderHours'";
				// gg is reused for the DefaultUser probe; a DefaultUser table created earlier in
				// this same run lacks this column, so this step adds it and sets 24.
				gg=Convert.ToInt32(cmd.ExecuteScalar());
				if (gg==0)
				{
					cmd.CommandText="ALTER TABLE DefaultUser ADD AutoResponderHours int;";
					cmd.ExecuteNonQuery();
					cmd.CommandText="UPDATE DefaultUser SET AutoResponderHours=24";
					cmd.ExecuteNonQuery();
				}

				//See if the AutoresponderCache table exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AutoresponderCache'";
				// AutoresponderCache is created empty when INFORMATION_SCHEMA lists no table by
				// that name.
				int hh=Convert.ToInt32(cmd.ExecuteScalar());
				if (hh==0)
				{
					cmd.CommandText="CREATE TABLE AutoresponderCache( RecNo int IDENTITY(1,1) NOT NULL, UserRecNo int, Email char(128), Expires datetime);";
					cmd.ExecuteScalar();
				}

				//See if the ServerSettings.IncludeFromCountryHeader exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='IncludeFromCountryHeader'";
				int ii=Convert.ToInt32(cmd.ExecuteScalar());
				if (ii==0)
				{
					cmd.CommandText="ALTER TABLE ServerSettings ADD IncludeFromCountryHeader bit";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE ServerSettings ADD CountryList text";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE ServerSettings ADD ExcludeCountries int";
					cmd.ExecuteNonQuery();
					// The country header defaults to off, with an empty list and
					// ExcludeCountries=1.
					cmd.CommandText="UPDATE ServerSettings SET IncludeFromCountryHeader=0, CountryList='', ExcludeCountries=1";
					cmd.ExecuteNonQuery();
				}

				//See if the Users.ServerAdmin exists
				cmd.CommandText="SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='ServerAdmin'";
				int jj=Convert.ToInt32(cmd.ExecuteScalar());
				if (jj==0)
				{
					cmd.CommandText="ALTER TABLE Users ADD ServerAdmin bit";
					cmd.ExecuteNonQuery();
					cmd.CommandText="ALTER TABLE Users ADD GroupAdmin bit";
					cmd.ExecuteNonQuery();
					// Both admin flags start at 0, so no existing user gains server or group admin
					// rights through this upgrade.
					cmd.CommandText="UPDATE Users SET ServerAdmin=0,GroupAdmin=0";
					cmd.ExecuteNonQuery();
				}

				//See if the GreylistingSettings table exists
				AddGreyListingSettings(conn);

				//See if the Greylisting table exists
				AddGreylistingDatabase(conn);

				//See if the Users.NoGreylisting column exists
				HandleUserGreylisting(conn);

				//See if the GreylistingSettings.Exceptions column exists
				HandleGreylistingExceptions(conn);

				//Handle the Users.NoGlobalFiltering column
				HandleNoGlobalFiltering(conn);

				//See if the DomainGroups.BroadcastAccount exists
				AddBroadcastAccounts(conn);

				//See if the ServerSettings.MaxAllowedMessageSize exists
				AddMaxAllowedMessageSize(conn);

				//See if the DomainGroups.Quota column exists
				AddDomainGroupQuotes(conn);

				//See if the ServerSettings.StrictSmtp column exists
				AddStrictSmtp(conn);

				//See if the ServerSettings.DefaultCharset column exists
				AddDefaultCharSet(conn);

				//See if the LocalHost and BindIp columns exist in DomainGroups
				AddDomainBindInfo(conn);

				//See if the ServerSettings.ImapSearchList column exists
				AddImapSearchList(conn);

				//See if the RelayService table exists
				CreateRelayServiceTable(conn);

				//See if the ServerSettings.RequireReversePtrMatching exists
				AddRequireReversePtrMatching(conn);

				//See if the DeliveryQueue.IsSpam column exists
				AddIsSpam(conn);

				//See if the ServerSettings.LogDateTimeFormat exists
				AddLogDateTimeFormat(conn);

				//See if the Domains.PrivateKey exists
				AddPrivateKey(conn);

				//See if the ServerSettings.CheckDomainKeys exists
				AddCheckDomainKeys(conn);

				//See if the ServerSettings.SpfDoNotReject exists
				AddSpfDoNotReject(conn);

				//See if the DeliveryQueue.BoundIPAddress exists
				AddBoundIpAddress(conn);

				//See if the ServerSettings.SmtpGreeting exists
				AddSmtpGreeting(conn);

				//See if the DomainGroups.SmtpGreeting exists
				AddIndSmtpGreeting(conn);

				//See if the ServerSettings.CleanUpDatabases exists
				AddCleanUpDatabases(conn);

				//See if the ServerSettings.OutgoingIp exists
				AddOutgoindIp(conn);

				//See if the ServerSettings.XAuthenticatedUser exists
				AddXAuthenticatedUser(conn);

				//See if the Usage field exists in Users
				AddUsage(conn);
				
				//See if the DeliveryIntervalIncrement field exists in ServerSettings
				AddDeliveryIntervalIncrement(conn);

				//See if the DeliveryIntervalIncrement field exists in Mailbags
				AddDeliveryIntervalIncrementToMailbags(conn);

				//See if the DomainGroups.EnableParanoid field exists
				AddEnableParanoid(conn);

				//Adjust DomainGroups.EnableParanoid values.
				AdjustDgRecords(conn);

				//See if the ServerSettings.EnableParanoid field exists
				AddGlobalParanoid(conn);

				//See if the Stats table exists
				AddStatsTable(conn);

				//See if the EnableUserStatistics field exists in ServerSettings
				AddUserStatistics(conn);

				//See if the UserStats table exists
				AddUserStatisticsTable(conn);

				//See if the DeliveryWarningsAfter field exists in ServerSettings
				AddDeliveryWarningsAfter(conn);

				//See if the SimpleReceive field exists in ServerSettings
				AddSimpleReceive(conn);

				//See if the Remoting fields exist in ServerSettings
				AddRemoting(conn);

				//See if the RemotingTokens table exists
				AddRemotingTokens(conn);

				//See if the Users.InboxFolderName field exists
				AddInboxFolderName(conn);

				//See if the Users.SameAsLogin field exists
				AddSameAsLogin(conn);

				//See if the Users.NoSmtp field exists
				AddNoSmtp(conn);

				//See if the ServerSettings.RemotingPassword exists
				AddRemotingPassword(conn);

				//See if the Users and DefaultUser.DefaultContentType exists
				AddDefaultContentType(conn);

				//See if the "Automaded Response" should be changed to "Automated Response"
				FixAutomatedResponse(conn);

				//See if the ServerSettings.BounceOriginalSize exists
				AddBounceOriginalSize(conn);

				//See if the ServerSettings.XXXLimit fields exist
				AddSmtpLimit(conn);
				// The four limit steps each probe their own column independently, and every one of
				// them writes the default 0.
				AddSecSmtpLimit(conn);
				// Adds ImapLimit, set to 0, only when ServerSettings does not yet have it.
				AddImapLimit(conn);
				// Adds PopLimit, set to 0, only when ServerSettings does not yet have it.
				AddPopLimit(conn);

				//See if the ServerSettings.PwdXXX fields exist
				AddPwdStrength(conn);

				//See if the ServerSettings.DeliveryQueuePeriod exists
				AddDeliveryQueuePeriod(conn);

				//See if the Uidl field length in the MailboxData table is 32
				UpdateUidlLength(conn);

				//See if I need to update the PK on the various tables
				SetPrimaryKeys(conn);

				//See if ServerSettings.HashPasswords exists
				AddHashPasswords(conn);

				//See if the Users.MaxRcptTo exists
				AddMaxRcptTo(conn);

				//See if ServerSettings.MaxRcptTo exists
				AddGlobalMaxRcptTo(conn);

				//See if ServerSettings.WebTokenExpiry exists
				AddWebTokenExpiry(conn);

				//See if the Mailbags.MainServer exists
				AddMainServer(conn);

				//See if the ServerSettings.NumberOfLogLines exists
				AddNumberOfLogLines(conn);

				//See if the ServerSettings.HourlyLogs exists
				AddHourlyLogs(conn);

				//See if the ServerSettings.CheckRouting exists
				AddCheckRouting(conn);

				//See if the ServerSettings.BroadcastAccount exists
				AddBroadcastAccount(conn);

				//See if the Antivirus fields exist
				AddAVFields(conn);

				//See if the EnableBannedAddresses exists
				AddEnableBannedAddresses(conn);

				//See if the CheckDomainNames exists
				AddCheckDomainNames(conn);

				//See if the Users.AutoWhiteListing exists
				AddAutoWhiteListing(conn);

				//See if the DSN stuff exists in DeliveryQueue
				AddDsnStuff(conn);

				//See if ServerSettings.ConnMonFreq exists
				AddConnMonFreq(conn);

				//See if DistribLists.MembersOnly exists
				AddMembersOnly(conn);

				//See if Users.LastUsageCalculation exists
				AddLastUsageCalculation(conn);

				//See if the Esmtp fields exist
				AddEsmtp(conn);

				//See if ServerSettings.MaxOutboxMessages exists
				AddMaxOutboxMessages(conn);

				//See if ServerSettings.SharedFolderPrefix exists
				AddSharedFolderPrefix(conn);

				//See if ServerSettings.ImapSeparator exists
				AddIMAPSeparator(conn);

				//See if ServerSettings.UseArchiver exists
				AddUseArchiver(conn);

				//See if ServerSettings.PtrExceptions exists
				AddPtrExceptions(conn);

				//See if ServerSettings.BufferedImap exists
				AddBufferedImap(conn);

				//See if Stats.Day was renamed
				RenameDayInStats(conn);

				//See if Stats.BannedHosts and Stats.AntiVirus exist
				AddAntivirusAndBannedHostsStats(conn);

				//See if DomainGroups.GlobalTextFilters exists
				AddIndividualAntiSpam(conn);
				// Users were handled by the previous call; this one gives DomainGroups the same
				// nine int columns, and a later step does the same for Mailbags.
				AddDomainGroupAntiSpam(conn);

				//See if ServerSettings.TrustedSenders exists
				AddTrustedSenders(conn);

				//See if ServerSettings.TrustedSendersEnabled exists
				AddTrustedSendersEnabled(conn);

				//See if Mailbags.GlobalTextFilters exists
				AddMailbagAntiSpam(conn);

				//See if Mailbags.Active exists
				AddMailbagActive(conn);

				//See if Mailbgas.CheckMainExchanger exists
				AddCheckMainExchanger(conn);

				//See if DeliveryQueue.ReturnPath exists
				AddReturnPath(conn);

				//See if DeliveryQueue.ProcessingStarted exists
				AddProcessingStarted(conn);

				//See if ServerSettings.BounceOnlyToLocals exists
				AddBounceOnlyToLocals(conn);

				//See if ServerSettings.CheckReceivedHeaders exists
				AddCheckReceivedHeaders(conn);

				//See if ServerSettings.SmtpReceiveMethod exists
				AddSmtpReceiveMethod(conn);

				//See if ServerSettings.DisableWeb ServerSettings.LogWeb and WebPort exist
				AddWebStuff(conn);

				//See if ServerSettings.EnableAllowedOnlyAddresses exists
				AddEnableAllowedOnlyAddresses(conn);

				//See if ServerSettings.SpamAssassinEnabled and Server exist
				AddSpamAssassinStuff(conn);

				//See if Stats.SpamAssassin exists
				AddSpamAssassinToStats(conn);

				//See if the ServerSettings.DisableSmtpStartTsl exists
				AddCertificatesStuff(conn);

				//See if the ServerSettings.OptimizedDelivery exists
				AddOptimizedDelivery(conn);

				//See if ServerSettings.AllowPinging exists
				AddAllowPinging(conn);

				//See if ServerSettings.DeliveryIsSuspended exists
				AddDeliveryIsSuspended(conn);

				//See if DeliveryQueue.Subject exists
				AddSubjectToDeliveryQueue(conn);

				//See if DeliveryQueue.Priority exist
				AddPriorityToDeliveryQueue(conn);

				//See if the DeliveryQueue.Subject length is adequate
				UpdateDeliveryQueueSubjectLength(conn);

                AdjustSpamAssassinHostSql(conn);
			}
			finally
			{
				// The finally block closes the connection even when a step throws; steps completed
				// before the failure stay applied, and a rerun skips them through their probes.
				conn.Close();
			}
		}

        /// <summary>
        /// Must run after AddSubjectToDeliveryQueue, which guarantees that the column exists. A
        /// Subject added there as nchar(255) reports 510 bytes and is left alone; an older
        /// char(128) column reports 128 and is changed to char(255).
        /// </summary>
        private static void UpdateDeliveryQueueSubjectLength(SqlConnection conn)
        {
            int len = GetDeliveryQueueSubjectLength(conn);
            if (len < 255)
            {
                SqlCommand cmd2 = new SqlCommand();
                cmd2.CommandText = "ALTER TABLE DeliveryQueue ALTER COLUMN Subject char(255)";
                cmd2.Connection = conn;
                cmd2.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// col_length returns the size in bytes, or NULL when the table or column is missing, and
        /// converting that DBNull throws InvalidCastException, so the column must exist when this
        /// is called.
        /// </summary>
        private static int GetDeliveryQueueSubjectLength(SqlConnection conn)
        {
            string commandString = "SELECT col_length('DeliveryQueue','Subject')";
            SqlCommand cmd = new SqlCommand(commandString, conn);
            object res = cmd.ExecuteScalar();
            int iLen = Convert.ToInt32(res);
            return iLen;
        }

        /// <summary>
        /// Adds DeliveryQueue.Priority and sets 3 on every queued row, matching the SQLite step of
        /// the same name.
        /// </summary>
        private static void AddPriorityToDeliveryQueue(SqlConnection conn)
        {
            SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DeliveryQueue' AND COLUMN_NAME='Priority'", conn);
            int a = Convert.ToInt32(cmd.ExecuteScalar());
            if (a == 0)
            {
                StringBuilder b = new StringBuilder();
                // The StringBuilder holds a single statement here; the trailing line break added
                // by AppendLine does not affect execution.
                b.AppendLine("ALTER TABLE DeliveryQueue ADD Priority int;");
                cmd.CommandText = b.ToString();
                cmd.ExecuteNonQuery();
                string commandString = "UPDATE DeliveryQueue SET Priority=3";
                cmd.CommandText = commandString;
                cmd.ExecuteNonQuery();
            }
        }

        private static void AddSubjectToDeliveryQueue(SqlConnection conn)
        {
            // The probe uses the shared command, which is then reused for both the ALTER and the
            // UPDATE.
            SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DeliveryQueue' AND COLUMN_NAME='Subject'", conn);
            int a = Convert.ToInt32(cmd.ExecuteScalar());
            if (a == 0)
            {
                StringBuilder b = new StringBuilder();
                b.AppendLine("ALTER TABLE DeliveryQueue ADD Subject nchar(255);");
                cmd.CommandText = b.ToString();
                cmd.ExecuteNonQuery();
                // Queued rows get an empty Subject, so the length check that runs next sees a
                // column that already exists.
                string commandString = "UPDATE DeliveryQueue SET Subject=''";
                cmd.CommandText = commandString;
                cmd.ExecuteNonQuery();
            }
        }

        private static void AddDeliveryIsSuspended(SqlConnection conn)
        {
            // Adds ServerSettings.DeliveryIsSuspended with 0 for every row, the same default the
            // SQLite path writes.
            SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='DeliveryIsSuspended'", conn);
            int a = Convert.ToInt32(cmd.ExecuteScalar());
            if (a == 0)
            {
                StringBuilder b = new StringBuilder();
                b.AppendLine("ALTER TABLE ServerSettings ADD DeliveryIsSuspended bit;");
                cmd.CommandText = b.ToString();
                cmd.ExecuteNonQuery();
                string commandString = "UPDATE ServerSettings SET DeliveryIsSuspended=0";
                cmd.CommandText = commandString;
                cmd.ExecuteNonQuery();
            }
        }

        private static void AddAllowPinging(SqlConnection conn)
        {
            // Adds ServerSettings.AllowPinging with 1 for every row, so upgraded servers start
            // with pinging allowed.
            SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='AllowPinging'", conn);
            int a = Convert.ToInt32(cmd.ExecuteScalar());
            if (a == 0)
            {
                StringBuilder b = new StringBuilder();
                b.AppendLine("ALTER TABLE ServerSettings ADD AllowPinging bit;");
                cmd.CommandText = b.ToString();
                cmd.ExecuteNonQuery();
                string commandString = "UPDATE ServerSettings SET AllowPinging=1";
                cmd.CommandText = commandString;
                cmd.ExecuteNonQuery();
            }
        }

        private static void AddOptimizedDelivery(SqlConnection conn)
        {
            // Adds ServerSettings.OptimizedDelivery with 0 for every row, leaving optimized
            // delivery off after the upgrade.
            SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='OptimizedDelivery'", conn);
            int a = Convert.ToInt32(cmd.ExecuteScalar());
            if (a == 0)
            {
                StringBuilder b = new StringBuilder();
                b.AppendLine("ALTER TABLE ServerSettings ADD OptimizedDelivery bit;");
                cmd.CommandText = b.ToString();
                cmd.ExecuteNonQuery();
                string commandString = "UPDATE ServerSettings SET OptimizedDelivery=0";
                cmd.CommandText = commandString;
                cmd.ExecuteNonQuery();
            }
        }

        private static void AddCertificatesStuff(SqlConnection conn)
        {
            // Only DisableSmtpStartTls is probed, but eight columns are added; once that one
            // exists, all eight count as present on every later run.
            SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='DisableSmtpStartTls'", conn);
            int a = Convert.ToInt32(cmd.ExecuteScalar());
            if (a == 0)
            {
                StringBuilder b = new StringBuilder();
                b.AppendLine("ALTER TABLE ServerSettings ADD DisableSmtpStartTls bit;");
                b.AppendLine("ALTER TABLE ServerSettings ADD DisableSecSmtpStartTls bit;");
                b.AppendLine("ALTER TABLE ServerSettings ADD DisablePopStartTls bit;");
                b.AppendLine("ALTER TABLE ServerSettings ADD DisableImapStartTls bit;");
                b.AppendLine("ALTER TABLE ServerSettings ADD CertFileName nchar(255);");
                b.AppendLine("ALTER TABLE ServerSettings ADD CertFilePassword nchar(255);");
                b.AppendLine("ALTER TABLE ServerSettings ADD CertSerialNumber nchar(255);");
                b.AppendLine("ALTER TABLE ServerSettings ADD UseStartTlsForDelivery bit;");
                // All eight ALTER statements go to the server as one batch, one per line, in a
                // single round trip, instead of as separate commands.
                cmd.CommandText = b.ToString();
                cmd.ExecuteNonQuery();
                // The defaults mirror the two SQLite certificate groups: the STARTTLS switches are
                // 1, the text fields empty, and UseStartTlsForDelivery is 0.
                string commandString = "UPDATE ServerSettings SET DisableSmtpStartTls=1,DisableSecSmtpStartTls=1,DisablePopStartTls=1,DisableImapStartTls=1,CertFileName='',CertFilePassword='',CertSerialNumber='',UseStartTlsForDelivery=0";
                cmd.CommandText = commandString;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Stats must already exist here; AddStatsTable runs earlier in CatchUp and creates it when
        /// it is missing.
        /// </summary>
        private static void AddSpamAssassinToStats(SqlConnection conn)
        {
            SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Stats' AND COLUMN_NAME='SpamAssassin'", conn);
            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
            {
                cmd.CommandText = "ALTER TABLE Stats ADD SpamAssassin int";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "UPDATE Stats SET SpamAssassin=0";
                cmd.ExecuteNonQuery();
            }
        }

		private static void AddSpamAssassinStuff(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='SpamAssassin'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText = "CREATE TABLE SpamAssassin( RecNo int IDENTITY(1,1) NOT NULL, ProfileName nchar(32), Enabled bit, Server char(255), Port int, RejectSpamAction int);";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "INSERT INTO SpamAssassin (ProfileName,Enabled,Server,Port,RejectSpamAction) VALUES ('Default',0,'localhost',783,0)";
				cmd.ExecuteNonQuery();
			}
		}

        private static void AddEnableAllowedOnlyAddresses(SqlConnection conn)
        {
            // Adds ServerSettings.EnableAllowedOnlyAddresses with 0 for every row.
            SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='EnableAllowedOnlyAddresses'", conn);
            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
            {
                cmd.CommandText = "ALTER TABLE ServerSettings ADD EnableAllowedOnlyAddresses bit";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "UPDATE ServerSettings SET EnableAllowedOnlyAddresses=0";
                cmd.ExecuteNonQuery();
            }
        }

        private static void AddWebStuff(SqlConnection conn)
        {
            // The guard is DisableWeb; LogWeb and WebPort are added with it and set to 0 and 80,
            // while DisableWeb itself is set to 1.
            SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='DisableWeb'", conn);
            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
            {
                cmd.CommandText = "ALTER TABLE ServerSettings ADD DisableWeb bit";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "ALTER TABLE ServerSettings ADD LogWeb bit";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "ALTER TABLE ServerSettings ADD WebPort int";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "UPDATE ServerSettings SET DisableWeb=1,LogWeb=0,WebPort=80";
                cmd.ExecuteNonQuery();
            }
        }

        private static void AddSmtpReceiveMethod(SqlConnection conn)
        {
            // Adds ServerSettings.SmtpReceiveMethod, storing the integer 0 in every row.
            SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SmtpReceiveMethod'", conn);
            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
            {
                cmd.CommandText = "ALTER TABLE ServerSettings ADD SmtpReceiveMethod int";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "UPDATE ServerSettings SET SmtpReceiveMethod=0";
                cmd.ExecuteNonQuery();
            }
        }

        private static void AddCheckReceivedHeaders(SqlConnection conn)
        {
            // Adds ServerSettings.CheckReceivedHeaders with 0 for every row.
            SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='CheckReceivedHeaders'", conn);
            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
            {
                cmd.CommandText = "ALTER TABLE ServerSettings ADD CheckReceivedHeaders bit";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "UPDATE ServerSettings SET CheckReceivedHeaders=0";
                cmd.ExecuteNonQuery();
            }
        }

		private static void AddBounceOnlyToLocals(SqlConnection conn)
		{
			// The probed and added column is BounceOnlyToLocalUsers, a longer name than the
			// method's, and every row gets 0.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='BounceOnlyToLocalUsers'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD BounceOnlyToLocalUsers bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET BounceOnlyToLocalUsers=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddProcessingStarted(SqlConnection conn)
		{
			// ProcessingStarted gets no UPDATE, so existing queue rows keep NULL in it.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DeliveryQueue' AND COLUMN_NAME='ProcessingStarted'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE DeliveryQueue ADD ProcessingStarted datetime";
				cmd.ExecuteNonQuery();
			}
		}

        private static void AddReturnPath(SqlConnection conn)
        {
            // ReturnPath is added as char(255) and filled with the empty string for every queued
            // message.
            SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DeliveryQueue' AND COLUMN_NAME='ReturnPath'", conn);
            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
            {
                cmd.CommandText = "ALTER TABLE DeliveryQueue ADD ReturnPath char(255)";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "UPDATE DeliveryQueue SET ReturnPath=''";
                cmd.ExecuteNonQuery();
            }
        }

		private static void AddCheckMainExchanger(SqlConnection conn)
		{
			// Mailbags must exist for this probe to find the table; every mailbag gets
			// CheckMainExchanger=0.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Mailbags' AND COLUMN_NAME='CheckMainExchanger'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE Mailbags ADD CheckMainExchanger bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE Mailbags SET CheckMainExchanger=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddMailbagActive(SqlConnection conn)
		{
			// Every existing mailbag is marked Active=1, so upgrading does not switch any mailbag
			// off.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Mailbags' AND COLUMN_NAME='Active'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE Mailbags ADD Active bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE Mailbags SET Active=1";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddMailbagAntiSpam(SqlConnection conn)
		{
			// Nine int columns are guarded by GlobalTextFilters alone and all set to 0 by the
			// final UPDATE of this block.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Mailbags' AND COLUMN_NAME='GlobalTextFilters'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE Mailbags ADD GlobalTextFilters int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Mailbags ADD GlobalAttachmentFilters int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Mailbags ADD ClamAntivirus int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Mailbags ADD SPF int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Mailbags ADD Greylisting int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Mailbags ADD ReversePtr int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Mailbags ADD Dnsbl int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Mailbags ADD AddressVerification int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Mailbags ADD GeoIp int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE Mailbags SET GlobalTextFilters=0,GlobalAttachmentFilters=0,ClamAntivirus=0,SPF=0,Greylisting=0,ReversePtr=0,Dnsbl=0,AddressVerification=0,GeoIp=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddTrustedSendersEnabled(SqlConnection conn)
		{
			// Adds ServerSettings.TrustedSendersEnabled with 0 for every row; the list column
			// itself is handled by AddTrustedSenders.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='TrustedSendersEnabled'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD TrustedSendersEnabled bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET TrustedSendersEnabled=0";
				cmd.ExecuteNonQuery();
			}
		}
		
		private static void AddTrustedSenders(SqlConnection conn)
		{
			// TrustedSenders is a fixed char(1024) column, and the empty string is stored in it
			// for every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='TrustedSenders'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD TrustedSenders char(1024)";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET TrustedSenders=''";
				cmd.ExecuteNonQuery();
			}
		}
		
		private static void AddDomainGroupAntiSpam(SqlConnection conn)
		{
			// Same nine columns as AddMailbagAntiSpam and AddIndividualAntiSpam, here applied to
			// DomainGroups and guarded by GlobalTextFilters.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DomainGroups' AND COLUMN_NAME='GlobalTextFilters'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE DomainGroups ADD GlobalTextFilters int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE DomainGroups ADD GlobalAttachmentFilters int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE DomainGroups ADD ClamAntivirus int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE DomainGroups ADD SPF int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE DomainGroups ADD Greylisting int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE DomainGroups ADD ReversePtr int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE DomainGroups ADD Dnsbl int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE DomainGroups ADD AddressVerification int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE DomainGroups ADD GeoIp int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE DomainGroups SET GlobalTextFilters=0,GlobalAttachmentFilters=0,ClamAntivirus=0,SPF=0,Greylisting=0,ReversePtr=0,Dnsbl=0,AddressVerification=0,GeoIp=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddIndividualAntiSpam(SqlConnection conn)
		{
			// Per-user copy of the nine anti-spam columns, all set to 0 for every existing user.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='GlobalTextFilters'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE Users ADD GlobalTextFilters int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Users ADD GlobalAttachmentFilters int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Users ADD ClamAntivirus int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Users ADD SPF int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Users ADD Greylisting int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Users ADD ReversePtr int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Users ADD Dnsbl int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Users ADD AddressVerification int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Users ADD GeoIp int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE Users SET GlobalTextFilters=0,GlobalAttachmentFilters=0,ClamAntivirus=0,SPF=0,Greylisting=0,ReversePtr=0,Dnsbl=0,AddressVerification=0,GeoIp=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddAntivirusAndBannedHostsStats(SqlConnection conn)
		{
			// Five Stats columns hang on the AntiVirus probe; the UPDATE writes 0 to four of them.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Stats' AND COLUMN_NAME='AntiVirus'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE Stats ADD AntiVirus int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Stats ADD BannedHosts int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Stats ADD OtherErrors int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Stats ADD TotalBounced int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Stats ADD TotalLocalDelivery int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE Stats SET AntiVirus=0,BannedHosts=0,OtherErrors=0,TotalBounced=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Renames Stats.Day to StartDateTime when Day still exists; a Stats table just created by
		/// AddStatsTable with a Day column is renamed in the same run, and after that the probe
		/// finds no Day column and skips.
		/// </summary>
		private static void RenameDayInStats(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Stats' AND COLUMN_NAME='Day'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) != 0)
			{
				// sp_rename takes the table-qualified old name, the bare new name and the object
				// kind, here 'COLUMN'.
				cmd.CommandText = "EXEC SP_RENAME 'Stats.Day', 'StartDateTime', 'COLUMN'";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddBufferedImap(SqlConnection conn)
		{
			// Adds ServerSettings.BufferedImap with 0 for every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='BufferedImap'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD BufferedImap bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET BufferedImap=0";
				cmd.ExecuteNonQuery();
			}
		}
		
		private static void AddPtrExceptions(SqlConnection conn)
		{
			// PtrExceptions is char(1024) and starts as the empty string in every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='PtrExceptions'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD PtrExceptions char(1024)";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET PtrExceptions=''";
				cmd.ExecuteNonQuery();
			}
		}
		
		private static void AddUseArchiver(SqlConnection conn)
		{
			// Adds ServerSettings.UseArchiver with 0 for every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='UseArchiver'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD UseArchiver bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET UseArchiver=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddIMAPSeparator(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='ImapSeparator'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				// A single-character column; every row gets '.' as the separator value.
				cmd.CommandText = "ALTER TABLE ServerSettings ADD ImapSeparator char(1)";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET ImapSeparator='.'";
				cmd.ExecuteNonQuery();
			}
		}
		
		private static void AddSharedFolderPrefix(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SharedFolderPrefix'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				// SharedFolderPrefix holds up to 16 Unicode characters and starts as 'Shared'.
				cmd.CommandText = "ALTER TABLE ServerSettings ADD SharedFolderPrefix nchar(16)";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET SharedFolderPrefix='Shared'";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddMaxOutboxMessages(SqlConnection conn)
		{
			// Adds ServerSettings.MaxOutboxMessages, storing 0 in every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='MaxOutboxMessages'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD MaxOutboxMessages int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET MaxOutboxMessages=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddEsmtp(SqlConnection conn)
		{
			// The guard is UseSize; seven ESMTP flags are added, and all are set to 1 except
			// UseVrfy and UsePipelining, which are set to 0.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='UseSize'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD UseSize bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE ServerSettings ADD UseDsn bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE ServerSettings ADD UseAuth bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE ServerSettings ADD UseChunking bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE ServerSettings ADD UseVrfy bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE ServerSettings ADD UseEtrn bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE ServerSettings ADD UsePipelining bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET UseSize=1,UseDsn=1,UseAuth=1,UseChunking=1,UseVrfy=0,UseEtrn=1,UsePipelining=0";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The probe runs before any parameter is added to the command, so the parameter below
		/// applies only to the UPDATE.
		/// </summary>
		private static void AddLastUsageCalculation(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='LastUsageCalculation'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE Users ADD LastUsageCalculation datetime";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE Users SET LastUsageCalculation=@LastUsageCalculation";
				// Every user gets a time ten days before the upgrade's local clock, taken once, so
				// all rows share the same value.
				cmd.Parameters.AddWithValue("@LastUsageCalculation", DateTime.Now.AddDays(-10));
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddMembersOnly(SqlConnection conn)
		{
			// DistribLists exists by now because CatchUp creates it earlier; every list gets
			// MembersOnly=0.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DistribLists' AND COLUMN_NAME='MembersOnly'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE DistribLists ADD MembersOnly bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE DistribLists SET MembersOnly=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddConnMonFreq(SqlConnection conn)
		{
			// Adds ServerSettings.ConnMonFreq and stores 30 in every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='ConnMonFreq'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD ConnMonFreq int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET ConnMonFreq=30";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddDsnStuff(SqlConnection conn)
		{
			// The probe checks Ret only; EnvId comes with it, and both start as empty strings in
			// every queued row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DeliveryQueue' AND COLUMN_NAME='Ret'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE DeliveryQueue ADD Ret char(30)";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE DeliveryQueue ADD EnvId char(100)";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE DeliveryQueue SET Ret='', EnvId=''";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddAutoWhiteListing(SqlConnection conn)
		{
			// AutoWhiteListing starts at 0 and AutoWhiteListWaitTime at 2 for every user.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='AutoWhiteListing'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE Users Add AutoWhiteListing bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Users ADD AutoWhiteListWaitTime int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE Users SET AutoWhiteListing=0, AutoWhiteListWaitTime=2";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddCheckDomainNames(SqlConnection conn)
		{
			// Adds ServerSettings.CheckDomainNames with 1 for every row, so the check starts
			// switched on.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='CheckDomainNames'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD CheckDomainNames bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET CheckDomainNames=1";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddEnableBannedAddresses(SqlConnection conn)
		{
			// Adds ServerSettings.EnableBannedAddresses with 0 for every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='EnableBannedAddresses'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD EnableBannedAddresses bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET EnableBannedAddresses=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddAVFields(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='ClamAVEnabled'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD ClamAVEnabled bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE ServerSettings ADD ClamAVLimit int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE ServerSettings ADD ClamAVPath nchar(255)";
				cmd.ExecuteNonQuery();
				// The C# literal "c:\\clamav-devel" reaches SQL with a single backslash, so the
				// stored path is c:\clamav-devel; the limit is set to 15 and the feature is left
				// off.
				cmd.CommandText = "UPDATE ServerSettings SET ClamAVEnabled=0,ClamAVLimit=15,ClamAVPath='c:\\clamav-devel'";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddBroadcastAccount(SqlConnection conn)
		{
			// Server-wide broadcast account, distinct from the per-group
			// DomainGroups.BroadcastAccount added by AddBroadcastAccounts.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='BroadcastAccount'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD BroadcastAccount char(128)";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET BroadcastAccount=''";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddCheckRouting(SqlConnection conn)
		{
			// Adds ServerSettings.CheckRouting with 0 for every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='CheckRouting'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD CheckRouting bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET CheckRouting=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddHourlyLogs(SqlConnection conn)
		{
			// Adds ServerSettings.HourlyLogs with 0 for every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='HourlyLogs'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD HourlyLogs bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET HourlyLogs=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddNumberOfLogLines(SqlConnection conn)
		{
			// Adds ServerSettings.NumberOfLogLines, storing 0 in every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='NumberOfLogLines'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD NumberOfLogLines int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET NumberOfLogLines=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddMainServer(SqlConnection conn)
		{
			// MainServer is added as char(128) and starts empty for every mailbag.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Mailbags' AND COLUMN_NAME='MainServer'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE Mailbags ADD MainServer char(128)";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE Mailbags SET MainServer=''";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddWebTokenExpiry(SqlConnection conn)
		{
			// Adds ServerSettings.WebTokenExpiry and stores 30 in every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='WebTokenExpiry'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD WebTokenExpiry int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET WebTokenExpiry=30";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddGlobalMaxRcptTo(SqlConnection conn)
		{
			// Probes MaxRcptTo on ServerSettings; AddMaxRcptTo probes a column of the same name on
			// Users, and the two are independent of each other.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='MaxRcptTo'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD MaxRcptTo int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET MaxRcptTo=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddMaxRcptTo(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='MaxRcptTo'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE Users ADD MaxRcptTo int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Users ADD ActualRcptTo int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE Users ADD RcptToDate datetime";
				cmd.ExecuteNonQuery();
				// GETDATE() takes the database server's clock, unlike the DateTime.Now parameters
				// used elsewhere in this file, which take the clock of the machine running the
				// upgrade.
				cmd.CommandText = "UPDATE Users SET MaxRcptTo=0,ActualRcptTo=0,RcptToDate=GETDATE()";
				cmd.ExecuteNonQuery();

				// DefaultUser gains MaxRcptTo only inside this branch, so its presence hangs on
				// the Users probe above; the table already exists because CatchUp creates it
				// earlier.
				cmd.CommandText = "ALTER TABLE DefaultUser ADD MaxRcptTo int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE DefaultUser SET MaxRcptTo=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddHashPasswords(SqlConnection conn)
		{
			// Only a flag is added and set to 1 here; no stored password value is read or changed
			// by this step.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='HashPasswords'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD HashPasswords bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET HashPasswords=1";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Gives each listed table a clustered primary key on RecNo; it runs after every table in
		/// the list has been created by the steps above.
		/// </summary>
		private static void SetPrimaryKeys(SqlConnection conn)
		{
			// Only AddressValidationCache is tested first: if it already has a key, the whole list
			// is skipped, so the set is treated as done as a unit.
			if (TableHasPrimaryKey("AddressValidationCache", conn)) return;
			AddPrimaryKey("AddressValidationCache", "RecNo", conn);
			AddPrimaryKey("AddressValidationSettings", "RecNo", conn);
			AddPrimaryKey("AttFilters", "RecNo", conn);
			AddPrimaryKey("AutoLockout", "RecNo", conn);
			AddPrimaryKey("AutoresponderCache", "RecNo", conn);
			AddPrimaryKey("Contacts", "RecNo", conn);
			AddPrimaryKey("DefaultMailbag", "RecNo", conn);
			AddPrimaryKey("DefaultUser", "RecNo", conn);
			AddPrimaryKey("DeliveryQueue", "RecNo", conn);
			AddPrimaryKey("DistribLists", "RecNo", conn);
			AddPrimaryKey("Dnsbl", "RecNo", conn);
			AddPrimaryKey("DnsCache", "RecNo", conn);
			AddPrimaryKey("DomainGroups", "RecNo", conn);
			AddPrimaryKey("Domains", "RecNo", conn);
			AddPrimaryKey("Greylisting", "RecNo", conn);
			AddPrimaryKey("GreylistingSettings", "RecNo", conn);
			AddPrimaryKey("IpFilters", "RecNo", conn);
			AddPrimaryKey("LockedOut", "RecNo", conn);
			AddPrimaryKey("Mailbags", "RecNo", conn);
			AddPrimaryKey("MailboxData", "RecNo", conn);
			AddPrimaryKey("MailboxInfo", "RecNo", conn);
			AddPrimaryKey("PopBeforeSmtp", "RecNo", conn);
			AddPrimaryKey("RelayService", "RecNo", conn);
			AddPrimaryKey("RemotingTokens", "RecNo", conn);
			AddPrimaryKey("ServerSettings", "RecNo", conn);
			AddPrimaryKey("SmartServer", "RecNo", conn);
			AddPrimaryKey("Stats", "RecNo", conn);
			AddPrimaryKey("TextFilters", "RecNo", conn);
			AddPrimaryKey("UserStats", "RecNo", conn);
			AddPrimaryKey("Users", "RecNo", conn);
		}

		/// <summary>
		/// Adds a primary key on the given column unless TableHasPrimaryKey already reports one, so
		/// each call is safe to repeat on its own.
		/// </summary>
		private static void AddPrimaryKey(string tableName, string columnName, SqlConnection conn)
		{
			if (!TableHasPrimaryKey(tableName, conn))
			{
				// For Users this builds "ALTER TABLE Users ADD CONSTRAINT PK_Users PRIMARY KEY
				// CLUSTERED (RecNo)"; the RecNo columns created in this file are NOT NULL, which a
				// primary key requires, and the ALTER fails if RecNo holds duplicates.
				string commandString = string.Format("ALTER TABLE {0} ADD CONSTRAINT PK_{0} PRIMARY KEY CLUSTERED ({1})", tableName, columnName);
				SqlCommand cmd = new SqlCommand(commandString, conn);
				cmd.ExecuteNonQuery();
			}
		}

		private static bool TableHasPrimaryKey(string tableName, SqlConnection conn)
		{
			// KEY_COLUMN_USAGE lists columns of every key constraint, so any key on the table, not
			// only a primary key, makes the count non-zero.
			string commandString = "SELECT Count(*) FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE TABLE_NAME=@TableName";
			SqlCommand cmd = new SqlCommand(commandString, conn);
			cmd.Parameters.AddWithValue("@TableName", tableName);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			return a > 0;
		}

		/// <summary>
		/// Uidl is char(32) after this step: col_length reports bytes, so a char(20) column gives
		/// 20 and is widened, while 32 or more is left alone.
		/// </summary>
		private static void UpdateUidlLength(SqlConnection conn)
		{
			int len = GetUidlLen(conn);
			if (len < 32)
			{
				SqlCommand cmd2 = new SqlCommand();
				cmd2.CommandText = "ALTER TABLE MailboxData ALTER COLUMN Uidl char(32)";
				cmd2.Connection = conn;
				cmd2.ExecuteNonQuery();
			}
		}

		private static int GetUidlLen(SqlConnection conn)
		{
			// Same col_length query as the other length helpers; MailboxData.Uidl must exist,
			// because a NULL result cannot be converted to an int.
			string commandString="SELECT col_length('MailboxData','Uidl')";
			SqlCommand cmd=new SqlCommand(commandString,conn);
			object res=cmd.ExecuteScalar();
			int iLen=Convert.ToInt32(res);
			return iLen;
		}

		private static void AddDeliveryQueuePeriod(SqlConnection conn)
		{
			// Adds ServerSettings.DeliveryQueuePeriod and stores 3 in every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='DeliveryQueuePeriod'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD DeliveryQueuePeriod int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET DeliveryQueuePeriod=3";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddPwdStrength(SqlConnection conn)
		{
			// Both password-strength columns hang on the PwdMinLength probe; the minimum length
			// starts at 0 and the required characters as the empty string.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='PwdMinLength'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD PwdMinLength int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET PwdMinLength=0";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE ServerSettings ADD PwdRequiredChars nchar(32)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET PwdRequiredChars=''";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddPopLimit(SqlConnection conn)
		{
			// Adds ServerSettings.PopLimit with the default 0.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='PopLimit'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD PopLimit int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET PopLimit=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddImapLimit(SqlConnection conn)
		{
			// Adds ServerSettings.ImapLimit with the default 0.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='ImapLimit'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD ImapLimit int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET ImapLimit=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddSecSmtpLimit(SqlConnection conn)
		{
			// Adds ServerSettings.SecSmtpLimit with the default 0.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SecSmtpLimit'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD SecSmtpLimit int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET SecSmtpLimit=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddSmtpLimit(SqlConnection conn)
		{
			// Adds ServerSettings.SmtpLimit with the default 0.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SmtpLimit'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD SmtpLimit int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET SmtpLimit=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddBounceOriginalSize(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='BounceOriginalSize'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				// BounceOriginalSize is an int column rather than a bit, and every row starts at
				// 1.
				cmd.CommandText="ALTER TABLE ServerSettings ADD BounceOriginalSize int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET BounceOriginalSize=1";
				cmd.ExecuteNonQuery();
			}
		}

		private static void FixAutomatedResponse(SqlConnection conn)
		{
			// Runs on every call with no probe; with no matching row it changes nothing. Under SQL
			// Server's equality rules trailing spaces are ignored, so the padded nchar values
			// still match.
			string commandString="UPDATE DefaultUser SET AutoresponderSubject='Automated Response' WHERE AutoresponderSubject='Automaded Response'";
			SqlCommand cmd=new SqlCommand(commandString,conn);
			cmd.ExecuteNonQuery();
		}

		private static void AddDefaultContentType(SqlConnection conn)
		{
			// Probes Users only, but adds DefaultContentType to DefaultUser as well, then sets 0
			// in both tables.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='DefaultContentType'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE Users ADD DefaultContentType int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE DefaultUser ADD DefaultContentType int";
				cmd.ExecuteNonQuery();

				cmd.CommandText="UPDATE Users SET DefaultContentType=0";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DefaultUser SET DefaultContentType=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddRemotingPassword(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='RemotingPassword'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				// RemotingPassword is nchar(32) and starts as the empty string in every row.
				cmd.CommandText="ALTER TABLE ServerSettings ADD RemotingPassword nchar(32)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET RemotingPassword=''";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddNoSmtp(SqlConnection conn)
		{
			// As with DefaultContentType, the probe checks Users, while both Users and DefaultUser
			// gain NoSmtp=0.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='NoSmtp'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE Users ADD NoSmtp bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE DefaultUser ADD NoSmtp bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE Users SET NoSmtp=0";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DefaultUser SET NoSmtp=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddSameAsLogin(SqlConnection conn)
		{
			// SameAsLogin is added to both user tables under the Users probe and set to 0 in each.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='SameAsLogin'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE Users ADD SameAsLogin bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE DefaultUser ADD SameAsLogin bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE Users SET SameAsLogin=0";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DefaultUser SET SameAsLogin=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddInboxFolderName(SqlConnection conn)
		{
			// Both user tables get InboxFolderName, filled with 'Inbox' in every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='InboxFolderName'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE Users ADD InboxFolderName nchar(64)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE DefaultUser ADD InboxFolderName nchar(64)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE Users SET InboxFolderName='Inbox'";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DefaultUser SET InboxFolderName='Inbox'";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddRemotingTokens(SqlConnection conn)
		{
			// RemotingTokens is created empty; SetPrimaryKeys later adds its RecNo key.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='RemotingTokens'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="CREATE TABLE RemotingTokens( RecNo int IDENTITY(1,1) NOT NULL, Address char(255), Token char(48), Expires datetime);";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddRemoting(SqlConnection conn)
		{
			// Four remoting columns hang on the RemotingPort probe: the port 6060, remoting
			// disabled, logging off and the URL segment 'RemoteAccess'.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='RemotingPort'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD RemotingPort int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET RemotingPort=6060";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE ServerSettings ADD DisableRemoting bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET DisableRemoting=1";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE ServerSettings ADD LogRemoting bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET LogRemoting=0";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE ServerSettings ADD RemotingUrl char(32)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET RemotingUrl='RemoteAccess'";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddSimpleReceive(SqlConnection conn)
		{
			// Adds ServerSettings.SimpleReceive with 0 for every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SimpleReceive'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD SimpleReceive bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET SimpleReceive=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddDeliveryWarningsAfter(SqlConnection conn)
		{
			// Adds ServerSettings.DeliveryWarningsAfter, storing 0 in every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='DeliveryWarningsAfter'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD DeliveryWarningsAfter int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET DeliveryWarningsAfter=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddUserStatisticsTable(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='UserStats'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				// UserStats keeps its Day column; RenameDayInStats renames only the Day column of
				// Stats.
				cmd.CommandText="CREATE TABLE UserStats( RecNo int IDENTITY(1,1) NOT NULL, UserRecNo int, Day datetime NOT NULL, TotalIn int, TotalOut int, TotalInBytes int, TotalOutBytes int);";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddUserStatistics(SqlConnection conn)
		{
			// Adds ServerSettings.EnableUserStatistics with 0 for every row; the table itself is
			// created by AddUserStatisticsTable.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='EnableUserStatistics'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD EnableUserStatistics bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET EnableUserStatistics=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddCertTable(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Certificates'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				// SQL Server version of the SQLite Certificates table, with an IDENTITY RecNo and
				// CertData as text; no primary key is declared here or added by SetPrimaryKeys.
				cmd.CommandText="CREATE TABLE Certificates (RecNo int IDENTITY(1,1) NOT NULL,IsClient bit,SerialNumber nchar(255),CertData text);";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddStatsTable(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Stats'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				// Stats is created with a Day column; RenameDayInStats, which runs later in the
				// same CatchUp, renames it to StartDateTime.
				cmd.CommandText="CREATE TABLE Stats( RecNo int IDENTITY(1,1) NOT NULL, Day datetime NOT NULL, TotalSmtp int, TotalSecSmtp int, TotalPop3 int, TotalImap int, TotalIn int, TotalOut int, ConnectionErrors int, SyntaxErrors int, InvalidRecipients int, AuthErrors int, PopBeforeSmtp int, TrustedHosts int, TextFilters int, AttFilters int, Spf int, Greylisted int, GreylistedAndReturned int, ReversePtr int, Dnsbl int, AddressVerification int, AutoLockout int, GeoIp int);";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Runs on every call and fills NULLs left in DomainGroups; it needs EnableParanoid and
		/// SmtpGreeting to exist, which AddEnableParanoid and AddIndSmtpGreeting guarantee, since
		/// both run earlier in CatchUp.
		/// </summary>
		private static void AdjustDgRecords(SqlConnection conn)
		{
			SqlCommand cmd=new SqlCommand();
			string commandString="UPDATE DomainGroups SET EnableParanoid=0 WHERE EnableParanoid IS NULL";
			cmd.CommandText=commandString;
			cmd.Connection=conn;
			cmd.ExecuteNonQuery();

			// Rows inserted without a SmtpGreeting value get the empty string; rows that already
			// hold a value are not touched.
			commandString="UPDATE DomainGroups SET SmtpGreeting='' WHERE SmtpGreeting IS NULL";
			cmd.CommandText=commandString;
			cmd.ExecuteNonQuery();
		}

		private static void AddGlobalParanoid(SqlConnection conn)
		{
			// EnableParanoid and UseParanoidAccounts hang on the EnableParanoid probe of
			// ServerSettings and are both set to 0.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='EnableParanoid'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD EnableParanoid bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET EnableParanoid=0";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE ServerSettings ADD UseParanoidAccounts bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET UseParanoidAccounts=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddEnableParanoid(SqlConnection conn)
		{
			// Adds DomainGroups.EnableParanoid and sets 0; AdjustDgRecords repeats that fill for
			// NULLs on every run.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DomainGroups' AND COLUMN_NAME='EnableParanoid'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE DomainGroups ADD EnableParanoid bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DomainGroups SET EnableParanoid=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddDeliveryIntervalIncrementToMailbags(SqlConnection conn)
		{
			// The probe checks Mailbags only, while DefaultMailbag gains the column too; every row
			// in both tables gets 2.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Mailbags' AND COLUMN_NAME='DeliveryIntervalIncrement'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE Mailbags ADD DeliveryIntervalIncrement int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE Mailbags SET DeliveryIntervalIncrement=2";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE DefaultMailbag ADD DeliveryIntervalIncrement int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DefaultMailbag SET DeliveryIntervalIncrement=2";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddDeliveryIntervalIncrement(SqlConnection conn)
		{
			// Adds ServerSettings.DeliveryIntervalIncrement with 2 for every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='DeliveryIntervalIncrement'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD DeliveryIntervalIncrement int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET DeliveryIntervalIncrement=2";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddUsage(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='Usage'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				// Usage is a bigint, and every user starts at -1 rather than 0.
				cmd.CommandText="ALTER TABLE Users ADD Usage bigint";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE Users SET Usage=-1";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddXAuthenticatedUser(SqlConnection conn)
		{
			// Adds ServerSettings.XAuthenticatedUser with 0 for every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='XAuthenticatedUser'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD XAuthenticatedUser bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET XAuthenticatedUser=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddOutgoindIp(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='OutgoingIp'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD OutgoingIp char(64)";
				cmd.ExecuteNonQuery();
				// As with BindIp above, the stored value is the text 'Any Available', not an
				// address.
				cmd.CommandText="UPDATE ServerSettings SET OutgoingIp='Any Available'";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddCleanUpDatabases(SqlConnection conn)
		{
			// Adds ServerSettings.CleanUpDatabases with 1 for every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='CleanUpDatabases'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD CleanUpDatabases bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET CleanUpDatabases=1";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddIndSmtpGreeting(SqlConnection conn)
		{
			// Per-group greeting column, filled with the empty string; AdjustDgRecords later fills
			// any NULLs in it as well.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DomainGroups' AND COLUMN_NAME='SmtpGreeting'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE DomainGroups ADD SmtpGreeting char(2048)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DomainGroups SET SmtpGreeting=''";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddSmtpGreeting(SqlConnection conn)
		{
			// Server-wide greeting, char(2048), starting as the empty string.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SmtpGreeting'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD SmtpGreeting char(2048)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET SmtpGreeting=''";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddBoundIpAddress(SqlConnection conn)
		{
			// BoundIPAddress is added as char(64) and starts empty for every queued message.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DeliveryQueue' AND COLUMN_NAME='BoundIPAddress'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE DeliveryQueue ADD BoundIPAddress char(64)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DeliveryQueue SET BoundIPAddress=''";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddSpfDoNotReject(SqlConnection conn)
		{
			// Adds ServerSettings.SpfDoNotReject with 0 for every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SpfDoNotReject'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD SpfDoNotReject bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET SpfDoNotReject=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddCheckDomainKeys(SqlConnection conn)
		{
			// Adds ServerSettings.CheckDomainKeys with 0 for every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='CheckDomainKeys'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD CheckDomainKeys bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET CheckDomainKeys=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddPrivateKey(SqlConnection conn)
		{
			// Four Domains columns hang on the PrivateKey probe: key and selector start empty,
			// signing is off, and Canonicalization is 'nofws'.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Domains' AND COLUMN_NAME='PrivateKey'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE Domains ADD PrivateKey char(2048)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE Domains ADD UseDomainKeys bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE Domains ADD Canonicalization char(16)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE Domains ADD Selector char(128)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE Domains SET PrivateKey='', UseDomainKeys=0, Canonicalization='nofws', Selector=''";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddLogDateTimeFormat(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='LogDateTimeFormat'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD LogDateTimeFormat char(128)";
				cmd.ExecuteNonQuery();
				// The default is a .NET custom date-time format string with two-digit day, month
				// and year followed by 24-hour time.
				cmd.CommandText="UPDATE ServerSettings SET LogDateTimeFormat='dd-MM-yy HH:mm:ss'";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddIsSpam(SqlConnection conn)
		{
			// Adds DeliveryQueue.IsSpam and marks every queued message with 0.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DeliveryQueue' AND COLUMN_NAME='IsSpam'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE DeliveryQueue ADD IsSpam bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DeliveryQueue SET IsSpam=0";
				cmd.ExecuteNonQuery();
			}
		}
		
		private static void AddRequireReversePtrMatching(SqlConnection conn)
		{
			// Adds ServerSettings.RequireReversePtrMatching with 0 for every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='RequireReversePtrMatching'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD RequireReversePtrMatching bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET RequireReversePtrMatching=0";
				cmd.ExecuteNonQuery();
			}
		}
		
		private static void CreateRelayServiceTable(SqlConnection conn)
		{
			// RelayService is created with one seeded 'Default' row whose URL, key and switch
			// values are fixed literals in the INSERT.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='RelayService'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="CREATE TABLE RelayService( RecNo int IDENTITY(1,1) NOT NULL, ProfileName nchar(32), ServiceUrl char(255), AKey char(64), AlwaysRelayService bit, HoverRelayService bit, RelayServiceDomains text);";
				cmd.ExecuteNonQuery();
				cmd.CommandText="INSERT INTO RelayService (ProfileName,ServiceUrl,AKey,AlwaysRelayService,HoverRelayService,RelayServiceDomains) VALUES ('Default','http://services.galranex.com/RelayService/Service.asmx','TEST',0,0,'')";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddImapSearchList(SqlConnection conn)
		{
			// Adds ServerSettings.ImapSearchList with 1 for every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='ImapSearchList'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD ImapSearchList bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET ImapSearchList=1";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddDomainBindInfo(SqlConnection conn)
		{
			// Three DomainGroups columns hang on the LocalHost probe, and each one is filled with
			// the empty string right after it is added.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DomainGroups' AND COLUMN_NAME='LocalHost'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE DomainGroups ADD LocalHost char(128)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DomainGroups SET LocalHost=''";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE DomainGroups ADD BindIp char(64)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DomainGroups SET BindIp=''";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE DomainGroups ADD BouncesFrom char(128)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DomainGroups SET BouncesFrom=''";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddDefaultCharSet(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' and COLUMN_NAME='DefaultCharSet'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD DefaultCharSet nchar(32)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET DefaultCharSet=@DefaultCharSet";
				// The stored charset is the BodyName of Encoding.Default on the machine running
				// the upgrade, so the value written depends on that host.
				cmd.Parameters.AddWithValue("@DefaultCharSet", Encoding.Default.BodyName);
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddStrictSmtp(SqlConnection conn)
		{
			// Adds ServerSettings.StrictSmtp with 1 for every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='StrictSmtp'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD StrictSmtp bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET StrictSmtp=1";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddDomainGroupQuotes(SqlConnection conn)
		{
			// Three limits hang on the Quota probe: Quota starts at 0, while MaxUsers and
			// MaxDistribLists start at 32767.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DomainGroups' AND COLUMN_NAME='Quota'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE DomainGroups ADD Quota int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DomainGroups SET Quota=0";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE DomainGroups ADD MaxUsers int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DomainGroups SET MaxUsers=32767";
				cmd.ExecuteNonQuery();
				cmd.CommandText="ALTER TABLE DomainGroups ADD MaxDistribLists int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DomainGroups SET MaxDistribLists=32767";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddMaxAllowedMessageSize(SqlConnection conn)
		{
			// Adds ServerSettings.MaxAllowedMessageSize and stores 10 in every row.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' and COLUMN_NAME='MaxAllowedMessageSize'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE ServerSettings ADD MaxAllowedMessageSize int";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE ServerSettings SET MaxAllowedMessageSize=10";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddBroadcastAccounts(SqlConnection conn)
		{
			// Per-group broadcast account, char(128), empty for every domain group.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DomainGroups' AND COLUMN_NAME='BroadcastAccount'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE DomainGroups ADD BroadcastAccount char(128)";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DomainGroups SET BroadcastAccount=''";
				cmd.ExecuteNonQuery();
			}
		}

		private static void HandleGreylistingExceptions(SqlConnection conn)
		{
			// GreylistingSettings must exist; AddGreyListingSettings runs just before this step in
			// CatchUp and creates it.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='GreylistingSettings' AND COLUMN_NAME='Exceptions'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE GreylistingSettings ADD Exceptions text";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE GreylistingSettings SET Exceptions=''";
				cmd.ExecuteNonQuery();
			}
		}

		private static void HandleNoGlobalFiltering(SqlConnection conn)
		{
			// Adds Users.NoGlobalFiltering with 0 for every user.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='NoGlobalFiltering'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE Users ADD NoGlobalFiltering bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE Users SET NoGlobalFiltering=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void HandleUserGreylisting(SqlConnection conn)
		{
			// Probes Users only; DefaultUser also gains NoGreylisting=0, and it exists because
			// CatchUp creates it before this call.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='NoGreylisting'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="ALTER TABLE Users ADD NoGreylisting bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE Users SET NoGreylisting=0";
				cmd.ExecuteNonQuery();

				cmd.CommandText="ALTER TABLE DefaultUser ADD NoGreylisting bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText="UPDATE DefaultUser SET NoGreylisting=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddGreyListingSettings(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='GreylistingSettings'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				cmd.CommandText="CREATE TABLE GreylistingSettings( RecNo int IDENTITY(1,1) NOT NULL, ProfileName nchar(32), Enabled bit, InitialDelay int, WaitPeriod int, Lifetime int)";
				cmd.ExecuteNonQuery();
				// The seeded profile starts disabled, with the values 10, 240 and 36 for
				// InitialDelay, WaitPeriod and Lifetime.
				cmd.CommandText="INSERT INTO GreylistingSettings (ProfileName,Enabled,InitialDelay,WaitPeriod,Lifetime) VALUES('Default',0,10,240,36)";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AddGreylistingDatabase(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Greylisting'", conn);
			int a = Convert.ToInt32(cmd.ExecuteScalar());
			if (a == 0)
			{
				// Greylisting is created empty; it holds one row per Triplet with attempt and
				// expiry times and pass and fail counts.
				cmd.CommandText="CREATE TABLE Greylisting( RecNo int IDENTITY(1,1) NOT NULL, Triplet char(512), InitialAttempt datetime, Expires datetime, Passed int, Failed int)";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Widens five domain-group related columns. Each check compares col_length bytes with 128:
		/// a char(32) column reports 32 and is widened, while an nchar(128) reports 256 and a
		/// char(128) reports 128, so no ALTER repeats on later runs.
		/// </summary>
		private static void CatchUpWithDomainGroupLen(SqlConnection conn)
		{
			//Modify Domains.DomainGroup field to be able to hold 128 characters
			int iDomainsLen=GetDomainGroupDomainsLen(conn);
			// Domains.DomainGroup becomes nchar(128) when it reports fewer than 128 bytes.
			if (iDomainsLen < 128)
			{
				SqlCommand cmd2=new SqlCommand();
				cmd2.CommandText="ALTER TABLE Domains ALTER COLUMN DomainGroup nchar(128)";
				cmd2.Connection=conn;
				cmd2.ExecuteNonQuery();
			}

			//Modify DomainGroups.DomainGroup field to be able to hold 128 characters
			iDomainsLen=GetDomainGroupDomainGroupsLen(conn);
			// iDomainsLen is reused for each of the following checks, which reads a fresh length
			// before every decision.
			if (iDomainsLen < 128)
			{
				SqlCommand cmd2=new SqlCommand();
				cmd2.CommandText="ALTER TABLE DomainGroups ALTER COLUMN DomainGroup nchar(128)";
				cmd2.Connection=conn;
				cmd2.ExecuteNonQuery();
			}

			//Modify CatchAllAccout field in DomainGroups to be able to hold
			//128 characters
			iDomainsLen=GetCatchAllAccountDomainGroupsLen(conn);
			// CatchAllAccount is widened to char(128); that matters on this same run when the
			// column was just added as char(32).
			if (iDomainsLen < 128)
			{
				SqlCommand cmd2=new SqlCommand();
				cmd2.CommandText="ALTER TABLE DomainGroups ALTER COLUMN CatchAllAccount char(128)";
				cmd2.Connection=conn;
				cmd2.ExecuteNonQuery();
			}

			//Modify Users.DomainGroup field to be able to hold 128 characters
			iDomainsLen=GetUserDomainGroupLen(conn);
			// Users.DomainGroup follows the same byte-length rule and is changed to nchar(128)
			// when shorter.
			if (iDomainsLen < 128)
			{
				SqlCommand cmd2=new SqlCommand();
				cmd2.CommandText="ALTER TABLE Users ALTER COLUMN DomainGroup nchar(128)";
				cmd2.Connection=conn;
				cmd2.ExecuteNonQuery();
			}

			//Modify DistribLists.DomainGroup field to be able to hold 128 characters
			iDomainsLen=GetDistribListsLen(conn);
			// DistribLists exists here because CatchUp creates it before calling this method.
			if (iDomainsLen < 128)
			{
				SqlCommand cmd2=new SqlCommand();
				cmd2.CommandText="ALTER TABLE DistribLists ALTER COLUMN DomainGroup nchar(128)";
				cmd2.Connection=conn;
				cmd2.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Each length helper below runs the same col_length query on a fixed table and column; the
		/// column must exist, because a NULL length cannot be converted to an int.
		/// </summary>
		private static int GetDistribListsLen(SqlConnection conn)
		{
			string commandString="SELECT col_length('DistribLists','DomainGroup')";
			SqlCommand cmd=new SqlCommand(commandString,conn);
			object res=cmd.ExecuteScalar();
			int iLen=Convert.ToInt32(res);
			return iLen;
		}

		/// <summary>
		/// Returns the byte length of Users.DomainGroup through the same col_length query.
		/// </summary>
		private static int GetUserDomainGroupLen(SqlConnection conn)
		{
			string commandString="SELECT col_length('Users','DomainGroup')";
			SqlCommand cmd=new SqlCommand(commandString,conn);
			object res=cmd.ExecuteScalar();
			int iLen=Convert.ToInt32(res);
			return iLen;
		}

		/// <summary>
		/// Returns the byte length of Domains.DomainGroup through the same col_length query.
		/// </summary>
		private static int GetDomainGroupDomainsLen(SqlConnection conn)
		{
			string commandString="SELECT col_length('Domains','DomainGroup')";
			SqlCommand cmd=new SqlCommand(commandString,conn);
			object res=cmd.ExecuteScalar();
			int iLen=Convert.ToInt32(res);
			return iLen;
		}

		/// <summary>
		/// Returns the byte length of DomainGroups.DomainGroup through the same col_length query.
		/// </summary>
		private static int GetDomainGroupDomainGroupsLen(SqlConnection conn)
		{
			string commandString="SELECT col_length('DomainGroups','DomainGroup')";
			SqlCommand cmd=new SqlCommand(commandString,conn);
			object res=cmd.ExecuteScalar();
			int iLen=Convert.ToInt32(res);
			return iLen;
		}

		/// <summary>
		/// Returns the byte length of DomainGroups.CatchAllAccount; it reads 32 right after the
		/// column is first added in CatchUp.
		/// </summary>
		private static int GetCatchAllAccountDomainGroupsLen(SqlConnection conn)
		{
			string commandString="SELECT col_length('DomainGroups','CatchAllAccount')";
			SqlCommand cmd=new SqlCommand(commandString,conn);
			object res=cmd.ExecuteScalar();
			int iLen=Convert.ToInt32(res);
			return iLen;
		}

		/// <summary>
		/// Returns the byte length of Users.RealName; CatchUp acts only when it equals exactly 128.
		/// </summary>
		private static int GetRealNameLen(SqlConnection conn)
		{
			string commandString="SELECT col_length('Users','RealName')";
			SqlCommand cmd=new SqlCommand(commandString,conn);
			object res=cmd.ExecuteScalar();
			int iLen=Convert.ToInt32(res);
			return iLen;
		}

		/// <summary>
		/// Returns the byte length of AddressValidationCache.Address for the less-than-255 check in
		/// CatchUp.
		/// </summary>
		private static int GetAddrLen(SqlConnection conn)
		{
			string commandString="SELECT col_length('AddressValidationCache','Address')";
			SqlCommand cmd=new SqlCommand(commandString,conn);
			object res=cmd.ExecuteScalar();
			int iLen=Convert.ToInt32(res);
			return iLen;
		}

		/// <summary>
		/// Returns the byte length of DeliveryQueue.FromAddress for the less-than-255 check in
		/// CatchUp.
		/// </summary>
		private static int GetFromAddrLen(SqlConnection conn)
		{
			string commandString="SELECT col_length('DeliveryQueue','FromAddress')";
			SqlCommand cmd=new SqlCommand(commandString,conn);
			object res=cmd.ExecuteScalar();
			int iLen=Convert.ToInt32(res);
			return iLen;
		}

		/// <summary>
		/// Gives every user row its own ProviderUserKey by streaming the RecNo values and updating
		/// each row through InsertPUK.
		/// </summary>
		private static void UpdateWebProviderUserKeys(SqlConnection conn)
		{
			string commandString = "SELECT RecNo FROM Users";
			SqlCommand cmd = new SqlCommand(commandString, conn);
			SqlDataReader reader = cmd.ExecuteReader();
			try
			{
				while (reader.Read())
				{
					int recNo = Convert.ToInt32(reader["RecNo"]);
					// While this reader is open, SqlClient cannot run another command on conn, so
					// InsertPUK opens a separate connection from the connection string for each
					// user.
					InsertPUK(conn.ConnectionString, recNo);
				}
			}
			finally
			{
				reader.Close();
			}
		}

		/// <summary>
		/// Opens, uses and closes its own connection for one row, so one call per user means one
		/// connection per user.
		/// </summary>
		private static void InsertPUK(string connString, int recNo)
		{
			SqlConnection conn = new SqlConnection(connString);
			conn.Open();
			try
			{
				string commandString = "UPDATE Users SET ProviderUserKey=@PUK WHERE RecNo=@RecNo";
				SqlCommand cmd = new SqlCommand(commandString, conn);
				// Guid.NewGuid gives each user a distinct random key; its 36-character text form
				// fits the char(36) column.
				cmd.Parameters.AddWithValue("@PUK", Guid.NewGuid());
				cmd.Parameters.AddWithValue("@RecNo", recNo);
				cmd.ExecuteNonQuery();
			}
			finally
			{
				conn.Close();
			}
		}
        #endregion

        /// <summary>
        /// Reports whether a table or object named SMS_Router exists. On SQL Server only tables are
        /// counted; on SQLite the query matches any sqlite_master entry of that name, whatever its
        /// type.
        /// </summary>
        public static bool IsSmsVersion(string connString)
        {
            IDbConnection conn = DbUtils.CreateConnection(connString);
            conn.Open();
            try
            {
                string commandString;
                // Equals is case-sensitive, so only the exact value "sql" selects SQL Server, and
                // every other value, including "SQL", takes the SQLite query.
                if (GlobalObjects.DbType.Equals("sql"))
                    commandString = "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='SMS_Router'";
                else
                    commandString = "SELECT Count(*) FROM sqlite_master WHERE name='SMS_Router'";

                // The command comes from CreateCommand, which applies the same DbType test, so the
                // command matches the connection opened above.
                IDbCommand cmd = DbUtils.CreateCommand(commandString, conn);
                // Count always returns one row, so the scalar converts without a null check, and
                // any count above zero means the object exists.
                int i = Convert.ToInt32(cmd.ExecuteScalar());
                return i > 0;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Returns an unopened connection of the type picked by GlobalObjects.DbType; callers open
        /// it and are responsible for closing it.
        /// </summary>
        public static IDbConnection CreateConnection(string connString)
        {
            if (GlobalObjects.DbType.Equals("sql"))
                return new SqlConnection(connString);
            else
                return new SQLiteConnection(connString);
        }

        /// <summary>
        /// The cast requires conn to be of the type CreateConnection would return for the current
        /// DbType; a mismatched connection throws InvalidCastException.
        /// </summary>
        public static IDbCommand CreateCommand(string cmdString, IDbConnection conn)
        {
            if (GlobalObjects.DbType.Equals("sql"))
                return new SqlCommand(cmdString, (SqlConnection)conn);
            else
                return new SQLiteCommand(cmdString, (SQLiteConnection)conn);
        }

        /// <summary>
        /// Adds a provider-specific parameter to any IDbCommand; the name is passed unchanged, so
        /// callers must use the same spelling and prefix as the SQL text of the command.
        /// </summary>
        public static void AddParameter(IDbCommand cmd, string parameterName, object value)
        {
            if (GlobalObjects.DbType.Equals("sql"))
                cmd.Parameters.Add(new SqlParameter(parameterName, value));
            else
                cmd.Parameters.Add(new SQLiteParameter(parameterName, value));
        }
	}
}
