using System;
using Microsoft.Data.Sqlite;
using Galranex.Internet;
namespace Galranex.MailServer.Db
{
	public partial class DbUtils
	{
		/// <summary>
		/// Counts sqlite_master rows of type 'table' with the given name and returns true for any
		/// count above zero. The name is bound as a parameter, and SQLite compares it byte for
		/// byte, so "logintokens" does not find a table created as "LoginTokens". A null name binds
		/// DBNull, name=NULL matches no row, and the result is false.
		/// </summary>
		private static bool SQLiteTableExists(SqliteConnection conn, string tableName)
		{
		 
			string sql = "SELECT Count(*) FROM sqlite_master WHERE type='table' AND name=@name";
			using (SqliteCommand cmd = new SqliteCommand(sql, conn))
			{
				cmd.Parameters.AddWithValue("@name", (object)tableName ?? DBNull.Value);
				object  res = cmd.ExecuteScalar();
				int count = Convert.ToInt32(res);
				return (count>0);
			}
		}

		/// <summary>
		/// This function checks if the specified
		/// table contains the specified column
		/// </summary>
		public static bool SQLiteTableContainsColumn(SqliteConnection conn, string tableName, string columnName)
		{
			string sql = string.Format("PRAGMA table_info('{0}')",(tableName ?? "").Replace("'", "''"));
			using (SqliteCommand cmd = new SqliteCommand(sql, conn))
			{
				bool found = false;
				// The reader is closed in the finally block, both after an early return and when
				// Read throws.
				SqliteDataReader  dr = cmd.ExecuteReader();
				try
				{
					while ((!found) && dr.Read())
					{
						string currentColName = dr["name"].ToString().Trim();
						found = (string.Compare(currentColName,columnName, true) == 0);
					}
					return found;
				}
				finally
				{
					dr.Close();
				}
			}
		}

		/// <summary>
		/// The table name is written into the SQL unquoted, so it must be a plain identifier. There
		/// is no IF EXISTS, so dropping a table that is absent throws.
		/// </summary>
		private static void DropSQLiteTable(SqliteConnection conn, string tableName)
		{
			string sql = string.Format("DROP TABLE {0}",tableName);
			using (SqliteCommand cmd = new SqliteCommand(sql, conn))
			{
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns true only when Archiver has a ProfileName column whose declared type, trimmed,
		/// equals "nchar(32)" ignoring case. A missing table or column returns false. The type is
		/// the text written in CREATE TABLE, so "NCHAR (32)", with a space, also returns false.
		/// </summary>
		private static bool ArchiverProfileNameTypeOK(SqliteConnection conn)
		{	
			string sql = "PRAGMA table_info('Archiver')";
			SqliteCommand cmd = new SqliteCommand(sql, conn);
			SqliteDataReader  dr = cmd.ExecuteReader();
			try
			{
				while (dr.Read())
				{
					string colName = dr["name"].ToString().Trim();
					if (string.Compare(colName,"ProfileName",true) == 0)
					{
						string colType = dr["type"].ToString().Trim();
						return (string.Compare(colType,"nchar(32)",true) == 0);
					}
				}
				return false;
			}
			finally
			{
				dr.Close();
			}
		}

		public static bool SQLiteTableContainsIndex(SqliteConnection conn, string tableName, string indexName)
		{
			// The table name is quoted the same way as for table_info, and an unknown table yields
			// no rows, so the result is false. index_list also lists SQLite's automatic indexes
			// for PRIMARY KEY and UNIQUE constraints, so those names can match as well.
			string sql = string.Format("PRAGMA index_list('{0}')",(tableName ?? "").Replace("'", "''"));
			SqliteCommand cmd = new SqliteCommand(sql, conn);
			bool found = false;
			SqliteDataReader  dr = cmd.ExecuteReader();
			try
			{
				while ((!found) && dr.Read())
				{
					string currentIndexName = dr["name"].ToString().Trim();
					found = (string.Compare(currentIndexName,indexName,true) == 0);
				}
				return found;
			}
			finally
			{
				dr.Close();
			}
		
		}

		public static void SQLiteAddIndexToTable(SqliteConnection conn, string tableName, string indexName,
			string columnName)
		{
			// All three names are written in unquoted. CREATE INDEX throws if the index name
			// already exists; SQLiteTableContainsIndex can check that first.
			string sql = string.Format("CREATE INDEX {0} ON {1}({2});",indexName,tableName,columnName);
			SqliteCommand cmd = new SqliteCommand(sql, conn);
			cmd.ExecuteNonQuery();
		}

		public static void SQLiteAddColumnToTable(SqliteConnection conn, string tableName, string columnDefinition)
		{
			// columnDefinition is the whole clause, name plus type, for example "[UseBlacklist]
			// bit"; SQLite accepts the square-bracket quoting. Existing rows get NULL in the new
			// column.
			string sql = String.Format("ALTER TABLE {0} ADD COLUMN {1}",tableName,columnDefinition);
			SqliteCommand cmd = new SqliteCommand(sql, conn);
			cmd.ExecuteNonQuery();
		}

		private static void AdjustSQLiteData(SqliteConnection conn)
		{
			string sql = "SELECT EnableSecureSmtp FROM ServerSettings";
			SqliteCommand cmd = new SqliteCommand(sql, conn);
			// ExecuteScalar reads the first column of the first row. It returns null when
			// ServerSettings has no rows and DBNull when the value is NULL. Either case runs the
			// UPDATE, which sets every row to 0 and changes nothing on an empty table.
			object val = cmd.ExecuteScalar();
			if ((val == null) || (val is DBNull))
			{
				cmd.CommandText = "UPDATE ServerSettings SET EnableSecureSmtp=0";
				cmd.ExecuteNonQuery();
			}
		}

		private static void AdjustSpamAssassinHost(SqliteConnection conn)
		{
			string sql = "SELECT Server FROM SpamAssassin WHERE RecNo=1";
			SqliteCommand cmd = new SqliteCommand(sql, conn);
			object val = cmd.ExecuteScalar();
			// Only row RecNo=1 is checked. The value is trimmed and upper-cased, so " localhost "
			// is replaced by 127.0.0.1. A NULL value turns into an empty string and is left alone.
			if ((val != null) && (val.ToString().Trim().ToUpper() == "LOCALHOST"))
			{
				cmd.CommandText = "UPDATE SpamAssassin SET Server='127.0.0.1' WHERE RecNo=1";
				cmd.ExecuteNonQuery();
			}
		}

		private static System.Collections.Generic.List<string> GetDeliveryQueueFileNamesSQLite(SqliteConnection conn)
		{
			System.Collections.Generic.List<string> res = new System.Collections.Generic.List<string>();
			string sql = "SELECT FileName FROM DeliveryQueue";
			SqliteCommand cmd = new SqliteCommand(sql, conn);
			SqliteDataReader  dr = cmd.ExecuteReader();
			try
			{
				while (dr.Read())
				{
					string fileName = dr["FileName"].ToString().Trim();
					res.Add(fileName);
				}
				return res;
			}
			finally
			{
				dr.Close();
			}
		}

		/// <summary>
		/// Rewrites every row whose FileName equals fileName exactly, keeping only the part after
		/// the last directory separator, for example "/var/queue/abc.eml" becomes "abc.eml".
		/// Path.GetFileName recognises only the separators of the platform it runs on.
		/// </summary>
		private static void UpdateDeliveryQueueFileNameSQLite(SqliteConnection conn, string fileName)
		{
			string sql = "UPDATE DeliveryQueue SET FileName=@NewFileName WHERE FileName=@FileName";
			SqliteCommand cmd = new SqliteCommand(sql, conn);
			cmd.Parameters.AddWithValue("@NewFileName", System.IO.Path.GetFileName(fileName));
			cmd.Parameters.AddWithValue("@FileName", fileName);
			cmd.ExecuteNonQuery();
		}

		private static void FixDeliveryQueueSQLite(SqliteConnection conn)
		{
			// The first row alone decides whether the table is rewritten. If that name has no
			// directory part, no row is touched. An empty queue does nothing.
			System.Collections.Generic.List<string> fileNames = GetDeliveryQueueFileNamesSQLite(conn);
			if (fileNames.Count >0)
			{
				if (fileNames[0] != System.IO.Path.GetFileName(fileNames[0]))
				{
					foreach (string fileName in fileNames)
					{
						UpdateDeliveryQueueFileNameSQLite(conn,fileName);
					}
				}
			}
		}

		/// <summary>
		/// Returns the trimmed IpHome value, or "0" when the value is null or DBNull, when it
		/// equals "All Available" ignoring case, or when the query throws, for example because the
		/// table or column is missing.
		/// </summary>
		private static string GetIpHome(SqliteConnection conn)
		{
			try
			{
				SqliteCommand cmd =  new SqliteCommand();
				cmd.Connection = conn;
				cmd.CommandText = "SELECT IpHome FROM ServerSettings";
				object res = cmd.ExecuteScalar();
				if ((res != null) && !(res is DBNull))
				{
					string ipHome = Convert.ToString(res).Trim();
					if (string.Compare(ipHome,"All Available",true) != 0)
					{
						return ipHome;
					}
					return "0";
				}
				return "0";
			}
			catch
			{
				return "0";
			}
		}

		private static void CreateLoginTokenTable(SqliteConnection conn)
		{
			if (!SQLiteTableExists(conn,"LoginTokens")) 
			{
				// The command text holds two statements, CREATE TABLE and CREATE INDEX, and
				// Microsoft.Data.Sqlite runs both in one ExecuteNonQuery. The index is therefore
				// only ever built together with a new table.
				string sql = "CREATE TABLE LoginTokens (\r\nRecNo INTEGER PRIMARY KEY AUTOINCREMENT,\r\nToken NCHAR (40), LoginName NCHAR(128), Expires DATETIME, UserRecno INTEGER\r\n);\r\nCREATE INDEX IX_TOKEN ON LoginTokens (\r\nToken);";
				SqliteCommand cmd = new SqliteCommand(sql, conn);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Each of the three tables is created only if it is missing, and the settings table is
		/// seeded with one row. The three column checks that follow run whether or not the table
		/// was just created, because its CREATE statement lacks those columns. On a fresh database
		/// the single row ends up with Enabled=0, ConfidenceMinimum=90, UseBlacklist=1,
		/// DownloadInterval=8 and SuspendedUntil=DateTime.MinValue.
		/// </summary>
		private static void CreateAbuseIPDBTablesSQLite(SqliteConnection conn)
		{
			if (!SQLiteTableExists(conn,"AbuseBlacklist"))
			{
				// Create the abuse black list
				string sql = @"CREATE TABLE AbuseBlacklist (RecNo INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, IPAddress CHAR(64), AbuseConfidenceScore INTEGER, LastReportedAt DATETIME)";
				using (SqliteCommand cmd = new SqliteCommand(sql, conn))
				{
					cmd.ExecuteNonQuery();
					cmd.CommandText = "CREATE INDEX IDX_IPAddress ON AbuseBlacklist (IPAddress);";
					cmd.ExecuteNonQuery();
				}
			}
			if (!SQLiteTableExists(conn,"AbuseCheckResultsCache"))
			{
				// Create the abuse check results cache
				string sql = @"CREATE TABLE AbuseCheckResultsCache (IPAddress CHAR(64) PRIMARY KEY, AbuseConfidenceScore INTEGER, TotalReports INTEGER,NumDistinctUsers INTEGER, LastReportedAt DATETIME, CachedAt DATETIME);";
				using (SqliteCommand cmd = new SqliteCommand(sql, conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
			if (!SQLiteTableExists(conn,"AbuseIPDBSettings"))
			{
				// Create the AbuseIPDB settings table
				string sql = @"CREATE TABLE AbuseIPDBSettings (Enabled BOOLEAN, APIKey VARCHAR(128), ReportLockout BOOLEAN, LastBLDownloaded  DATETIME, ConfidenceMinimum INTEGER, BLLocked BOOLEAN);";
				using(SqliteCommand cmd = new SqliteCommand(sql, conn))
				{
					cmd.ExecuteNonQuery();
					cmd.CommandText = "INSERT INTO AbuseIPDBSettings (Enabled,APIKey,ReportLockout,LastBLDownloaded,ConfidenceMinimum,BLLocked) VALUES(0,'',0,@LastBLDownloaded,90,0)";
					cmd.Parameters.AddWithValue("@LastBLDownloaded", DateTime.MinValue);
					cmd.ExecuteNonQuery();
				}
			}
			if (!SQLiteTableContainsColumn(conn, "AbuseIPDBSettings", "UseBlacklist"))
			{
				SQLiteAddColumnToTable(conn, "AbuseIPDBSettings", "[UseBlacklist] bit");	
				string sql = @"UPDATE AbuseIPDBSettings SET UseBlacklist=1";
				using(SqliteCommand cmd = new SqliteCommand(sql, conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
			if (!SQLiteTableContainsColumn(conn, "AbuseIPDBSettings", "DownloadInterval"))
			{
				SQLiteAddColumnToTable(conn, "AbuseIPDBSettings", "[DownloadInterval] int");	
				string sql = @"UPDATE AbuseIPDBSettings SET DownloadInterval=8";
				using(SqliteCommand cmd = new SqliteCommand(sql, conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
			if (!SQLiteTableContainsColumn(conn, "AbuseIPDBSettings", "SuspendedUntil"))
			{
				SQLiteAddColumnToTable(conn, "AbuseIPDBSettings", "[SuspendedUntil] DATETIME");
				string sql = @"UPDATE AbuseIPDBSettings SET SuspendedUntil=@SuspendedUntil";
				using(SqliteCommand cmd = new SqliteCommand(sql, conn))
				{
					cmd.Parameters.AddWithValue("@SuspendedUntil", DateTime.MinValue);
					cmd.ExecuteNonQuery();
				}
			}
		}

		private static void CreateDMARCSettingsTablesSQLite(SqliteConnection conn)
		{
			if (!SQLiteTableExists(conn, "DMARCSettings"))
			{
				string sql = @"CREATE TABLE DMARCSettings (RecNo INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ProfileName nchar(32), UseDMARC bit, LogDMARC bit, SendDMARCAggregateReports bit, SendDMARCFailureReports bit, SendDMARCReportsTo nchar(255))";
				using (SqliteCommand cmd = new SqliteCommand(sql, conn))
				{
					cmd.ExecuteNonQuery();
				}
				sql = @"INSERT INTO DMARCSettings (ProfileName,UseDMARC,LogDMARC,SendDMARCAggregateReports,SendDMARCFailureReports,SendDMARCReportsTo) VALUES ('Default',0,0,0,0,'')";
				using (SqliteCommand cmd = new SqliteCommand(sql, conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
		}

		private static void AdjustGeoIpFieldsSQLite(SqliteConnection conn)
		{
			// Only GeoIpSmtp is probed, and all five columns are added together. If GeoIpSmtp
			// exists and the others do not, nothing is added. The method throws if ServiceOptions
			// does not exist yet.
			if (!SQLiteTableContainsColumn(conn, "ServiceOptions", "GeoIpSmtp"))
			{
				SQLiteAddColumnToTable(conn, "ServiceOptions", "[GeoIpSmtp] bit");	
				SQLiteAddColumnToTable(conn, "ServiceOptions", "[GeoIpSecSmtp] bit");	
				SQLiteAddColumnToTable(conn, "ServiceOptions", "[GeoIpImap] bit");	
				SQLiteAddColumnToTable(conn, "ServiceOptions", "[GeoIpPop3] bit");	
				SQLiteAddColumnToTable(conn, "ServiceOptions", "[GeoIpWeb] bit");	
				using (SqliteCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = "UPDATE ServiceOptions SET GeoIpSmtp=1,GeoIpSecSmtp=1,GeoIpImap=1,GeoIpPop3=1,GeoIpWeb=1";
					cmd.ExecuteNonQuery();
				}
			}
		}

		private static void UpdateNewSettingsTableSQLite(SqliteConnection conn)
		{
			// Creates ServiceOptions with one 'Default' row. Each Enable flag is the inverse of
			// GetInt for the matching Disable name: if GetInt("DisableImap") returns 1, EnableImap
			// is stored as false. An existing table is left untouched.
			bool ServiceOptionsExists = SQLiteTableExists(conn, "ServiceOptions");
			if (!ServiceOptionsExists)
			{
				// Create and populate the new ServiceOptions table
				string sql = @"CREATE TABLE ServiceOptions (RecNo INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, ProfileName NCHAR(32), EnableSmtp BIT, EnableSecondarySmtp BIT, EnableImap BIT, EnablePop BIT, EnableWeb BIT, EnableDelivery BIT);";
				using (SqliteCommand cmd = new SqliteCommand(sql, conn))
				{
					cmd.ExecuteNonQuery();
				}
				sql = "INSERT INTO ServiceOptions (ProfileName,EnableSmtp,EnableSecondarySmtp,EnableImap,EnablePop,EnableWeb,EnableDelivery) VALUES ('Default',@EnableSmtp,@EnableSecondarySmtp,@EnableImap,@EnablePop,@EnableWeb,@EnableDelivery)";
				using (SqliteCommand cmd = new SqliteCommand(sql, conn))
				{
					cmd.Parameters.AddWithValue("@EnableSmtp", GetInt("DisableSmtp") == 0);
					cmd.Parameters.AddWithValue("@EnableSecondarySmtp", GetInt("DisableSecondarySmtp") == 0);
					cmd.Parameters.AddWithValue("@EnableImap", GetInt("DisableImap") == 0);
					cmd.Parameters.AddWithValue("@EnablePop", GetInt("DisablePop") == 0);
					cmd.Parameters.AddWithValue("@EnableWeb", GetInt("DisableWeb") == 0);
					cmd.Parameters.AddWithValue("@EnableDelivery", GetInt("DisableDelivery") == 0);
					cmd.ExecuteNonQuery();
				}
			}
			// Gives AddDisplayName a DisplayNameParms holding this connection and maps its boolean
			// result to 1 or 0.
			int GetInt(string fieldName) { DisplayNameParms parms = new DisplayNameParms { conn = conn }; return AddDisplayName(fieldName, ref parms) ? 1 : 0; }
		}
		/// <summary>
		/// Not guarded: it throws if SmartServer1 already exists or SmartServer is missing. It
		/// builds SmartServer1 with a ProfileName column and copies one row into it. It then drops
		/// SmartServer, renames the copy to SmartServer, and names the profile 'Default' if it has
		/// no name.
		/// </summary>
		private static void UpdateSmartServerTable(SqliteConnection conn)
		{
			// Modify the table structure to have a profile name
			string sql = @"CREATE TABLE SmartServer1 (RecNo INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,ProfileName[NCHAR](32),Host[CHAR](128),Port[INT],UserName[CHAR](255),Password[CHAR](255),AlwaysSmartServer[BIT],HoverSmartServer[BIT],SmartServerDomains[TEXT]);";
			using (SqliteCommand cmd = new SqliteCommand(sql, conn))
			{
				cmd.ExecuteNonQuery();
			}
			// The WHERE clause is added only when the old table already has ProfileName. Otherwise
			// the first row returned is copied, and any further rows are lost when the old table
			// is dropped.
			sql = "SELECT Host,Port,UserName,Password,AlwaysSmartServer,HoverSmartServer,SmartServerDomains FROM SmartServer" + (SQLiteTableContainsColumn(conn, "SmartServer", "ProfileName") ? " WHERE ProfileName='Default'" : "");
			string host = "";
			string userName = "";
			string password = "";
			string smartServerDomains = "";
			// These defaults are inserted when the old table has no row, so the rebuilt table
			// still ends up with exactly one row, for example port 25 with an empty host.
			int port = 25;
			bool alwaysSmartServer = false;
			bool HoverSmartServer = false;
			using (SqliteCommand cmd = new SqliteCommand(sql, conn))
			{
				SqliteDataReader  dr = cmd.ExecuteReader();
				try
				{
					if (dr.Read()) 
					{
						host = Convert.ToString(dr["Host"]).Trim();
						port = Convert.ToInt32(dr["Port"]);
						userName = Convert.ToString(dr["UserName"]).Trim();
						// The stored password is decrypted and encrypted again with EncDec before
						// the insert.
						password = EncDec.Decrypt(Convert.ToString(dr["Password"]).Trim());
						alwaysSmartServer = Convert.ToBoolean(dr["AlwaysSmartServer"]);
						HoverSmartServer = Convert.ToBoolean(dr["HoverSmartServer"]);
						smartServerDomains = Convert.ToString(dr["SmartServerDomains"]).Trim();
					}
				}
				finally
				{
					dr.Close();
				}
			}
			// Add the data to the new table
			sql = "INSERT INTO SmartServer1 (Host,Port,UserName,Password,AlwaysSmartServer,HoverSmartServer,SmartServerDomains) VALUES (@Host,@Port,@UserName,@Password,@AlwaysSmartServer,@HoverSmartServer,@SmartServerDomains)";
			// ProfileName is left out of the insert, so it stays NULL until the check below sets
			// it.
			using (SqliteCommand cmd1 = new SqliteCommand(sql, conn))
			{
				cmd1.Parameters.AddWithValue("@Host", host);
				cmd1.Parameters.AddWithValue("@Port", port);
				cmd1.Parameters.AddWithValue("@UserName", userName);
				cmd1.Parameters.AddWithValue("@Password", EncDec.Encrypt(password));
				cmd1.Parameters.AddWithValue("@AlwaysSmartServer", alwaysSmartServer);
				cmd1.Parameters.AddWithValue("@HoverSmartServer", HoverSmartServer);
				cmd1.Parameters.AddWithValue("@SmartServerDomains", smartServerDomains);
				cmd1.ExecuteNonQuery();
			}
			sql = "DROP TABLE SmartServer";
			using(SqliteCommand cmd1 = new SqliteCommand(sql, conn))
			{
				cmd1.ExecuteNonQuery();
			}
			sql = "ALTER TABLE SmartServer1 RENAME TO SmartServer";
			using(SqliteCommand cmd1 = new SqliteCommand(sql, conn))
			{
				cmd1.ExecuteNonQuery();
			}
			// Add a default profile name
			sql = "SELECT ProfileName FROM SmartServer";
			using(SqliteCommand cmd1 = new SqliteCommand(sql, conn))
			{
				object val = cmd1.ExecuteScalar();
				// Only the first row's ProfileName is tested, but the UPDATE names every row
				// 'Default'.
				if ((val == null) || val == DBNull.Value)
				{
					cmd1.CommandText = "UPDATE SmartServer SET ProfileName='Default'";
					cmd1.ExecuteNonQuery();
				}
			}
		}

		private static void CreateGreetingsTableSQLite(SqliteConnection conn)
		{
			// A new Greetings table gets one row each for SMTP, IMAP, POP3 and WEB from the
			// Default* values. An existing table is left as it is.
			if (!SQLiteTableExists(conn,"Greetings"))
			{
				string sql = "CREATE TABLE Greetings (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, Protocol VARCHAR(8), GreetingText VARCHAR(512) );";
				using (SqliteCommand cmd = new SqliteCommand(sql, conn))
				{
					cmd.ExecuteNonQuery();
				}
				AddGreetingSQLite("SMTP", DefaultSmtpGreeting);
				AddGreetingSQLite("IMAP", DefaultImapGreeting);
				AddGreetingSQLite("POP3", DefaultPop3Greeting);
				AddGreetingSQLite("WEB", DefaultUserAgent);
			}
			// Hands AddGreeting a GreetingParms holding this connection, along with the protocol
			// and greeting text.
			void AddGreetingSQLite(string protocol, string greeting) { GreetingParms parms = new GreetingParms { conn = conn }; AddGreeting(protocol, greeting, ref parms); }
		}

		private static void AddMinReceivedFieldsSQLite(SqliteConnection conn)
		{
			// The two columns are checked and added separately. After the upgrade, existing rows
			// have IncludeXFromIPHeader=1 and MinimalReceivedHeader=0.
			if (!SQLiteTableContainsColumn(conn, "ServerSettings", "IncludeXFromIPHeader"))
			{
				SQLiteAddColumnToTable(conn, "ServerSettings", "[IncludeXFromIPHeader] BIT");
				string sql = "UPDATE ServerSettings SET IncludeXFromIPHeader=1";
				using (SqliteCommand cmd = new SqliteCommand(sql, conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
			if (!SQLiteTableContainsColumn(conn, "ServerSettings", "MinimalReceivedHeader"))
			{
				SQLiteAddColumnToTable(conn, "ServerSettings", "[MinimalReceivedHeader] BIT");
				string sql = "UPDATE ServerSettings SET MinimalReceivedHeader=0";
				using (SqliteCommand cmd = new SqliteCommand(sql, conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
		}

		private static void CreateWebAdminsTableSQLite(SqliteConnection conn)
		{
			// The table is created empty; no admin row is inserted here.
			bool WebAdminsExists = SQLiteTableExists(conn, "WebAdmins");
			if (!WebAdminsExists)
			{
				string sql = "CREATE TABLE WebAdmins (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, Login VARCHAR(32), Password VARCHAR(48), CanAdminister INTEGER);";
				using (SqliteCommand cmd = new SqliteCommand(sql, conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
		}

		private static void AddSpamAssassinRejectActionSQLite(SqliteConnection conn)
		{
			// Each column is added on its own, and existing users get -1 in it.
			if (!SQLiteTableContainsColumn(conn, "Users", "SARejectAction"))
			{
				SQLiteAddColumnToTable(conn,"Users","[SARejectAction] INT");
				string sql = "UPDATE Users SET SARejectAction=-1";
				using(SqliteCommand cmd = new SqliteCommand(sql,conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
			if (!SQLiteTableContainsColumn(conn, "Users", "SARejectedAction"))
			{
				SQLiteAddColumnToTable(conn,"Users","[SARejectedAction] INT");
				string sql = "UPDATE Users SET SARejectedAction=-1";
				using(SqliteCommand cmd = new SqliteCommand(sql,conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Runs over IDbConnection through CreateCommand and AddParameter, not through the SQLite
		/// types. All RecNo values are read and the reader is closed before any UPDATE runs, so no
		/// update executes while the reader on the same connection is still open.
		/// </summary>
		private static void AssignCalendarIds(System.Data.IDbConnection conn)
		{
			System.Collections.Generic.List<int> recNos =  new System.Collections.Generic.List<int>();
			string sql = "SELECT RecNo FROM Users";
			using (System.Data.IDbCommand cmd1 = CreateCommand(sql,conn))
			{
				System.Data.IDataReader dr =cmd1.ExecuteReader();
				try
				{
					while (dr.Read())
					{
						recNos.Add(Convert.ToInt32(dr["RecNo"]));
					}
				}
				finally
				{
					dr.Close();
				}
			}
			foreach(int recNo in recNos)
			{
				// Each user gets a fresh GUID in "N" format: 32 hex digits with no hyphens, which
				// fits in VARCHAR(40).
				string calendarId = System.Guid.NewGuid().ToString("N");
				sql = "UPDATE Users SET CalendarId=@CalendarId WHERE RecNo=@RecNo";
				using (System.Data.IDbCommand cmd2 = CreateCommand(sql,conn))
				{
					AddParameter(cmd2,"@CalendarId",calendarId);
					AddParameter(cmd2,"@RecNo",recNo);
					cmd2.ExecuteNonQuery();
				}
			}
		}

		private static void AddCalendarIdSQLite(SqliteConnection conn)
		{
			// IDs are assigned only in the run that adds the column. Later runs neither fill nor
			// replace them.
			if (!SQLiteTableContainsColumn(conn, "Users", "CalendarId"))
			{
				SQLiteAddColumnToTable(conn,"Users","[CalendarId] VARCHAR(40)");
				AssignCalendarIds(conn);
			}
		}

		private static void AddNoReplySQLite(SqliteConnection conn)
		{
			// Existing users get NoReply=0.
			if (!SQLiteTableContainsColumn(conn, "Users", "NoReply"))
			{
				SQLiteAddColumnToTable(conn,"Users","[NoReply] bit");
				string sql = "UPDATE Users SET NoReply=0";
				using(SqliteCommand cmd = new SqliteCommand(sql,conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
		}

		private static void AddNewWebInterfaceFoldersSQLite(SqliteConnection conn)
		{
			// Users gets DeletedItemsFolder and ArchiveFolder; DefaultUser gets those two plus
			// SentItemsFolder. Each column is checked separately and filled with its folder name
			// in every existing row.
			if (!SQLiteTableContainsColumn(conn, "Users", "DeletedItemsFolder"))
			{
				SQLiteAddColumnToTable(conn,"Users","[DeletedItemsFolder] VARCHAR(32)");
				string sql = "UPDATE Users SET DeletedItemsFolder='Deleted Items'";
				using (SqliteCommand cmd = new SqliteCommand(sql,conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
			if (!SQLiteTableContainsColumn(conn, "Users", "ArchiveFolder"))
			{
				SQLiteAddColumnToTable(conn,"Users","[ArchiveFolder] VARCHAR(32)");
				string sql = "UPDATE Users SET ArchiveFolder='Archives'";
				using (SqliteCommand cmd = new SqliteCommand(sql,conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
			if (!SQLiteTableContainsColumn(conn, "DefaultUser", "SentItemsFolder"))
			{
				SQLiteAddColumnToTable(conn, "DefaultUser","[SentItemsFolder] VARCHAR(32)");
				string sql = "UPDATE DefaultUser SET SentItemsFolder='Sent Items'";
				using (SqliteCommand cmd = new SqliteCommand(sql,conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
			if (!SQLiteTableContainsColumn(conn, "DefaultUser", "DeletedItemsFolder"))
			{
				SQLiteAddColumnToTable(conn, "DefaultUser","[DeletedItemsFolder] VARCHAR(32)");
				string sql = "UPDATE DefaultUser SET DeletedItemsFolder='Deleted Items'";
				using (SqliteCommand cmd = new SqliteCommand(sql,conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
			if (!SQLiteTableContainsColumn(conn, "DefaultUser", "ArchiveFolder"))
			{
				SQLiteAddColumnToTable(conn, "DefaultUser","[ArchiveFolder] VARCHAR(32)");
				string sql = "UPDATE DefaultUser SET ArchiveFolder='Archives'";
				using (SqliteCommand cmd = new SqliteCommand(sql,conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
		}

		private static void AdjustPageSizeSQLite(SqliteConnection conn)
		{
			// Runs without a guard and touches only rows with PageSize 0, setting them to 100 in
			// both Users and DefaultUser. Running it again changes nothing.
			string sql = "UPDATE Users SET PageSize=100 WHERE PageSize=0";
			using (SqliteCommand cmd = new SqliteCommand(sql,conn))
			{
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE DefaultUser SET PageSize=100 WHERE PageSize=0";
				cmd.ExecuteNonQuery();
			}
		}
	}
}
