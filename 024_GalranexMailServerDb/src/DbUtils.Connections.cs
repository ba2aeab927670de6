/*
 * Keeps the mail server's database up to date and gives the rest of the code one way to reach it.
 * The SQL Server catch-up routines check INFORMATION_SCHEMA or col_length first and only add or
 * widen a table or column when it is missing or too short. A second run therefore changes nothing.
 * The factories pick SQL Server or SQLite from the static DbType string, each reading it on its
 * own, so DbType must be fixed before the first call. The DKIM routines come in SQLite and SQL
 * Server twins that create a DKIM table and copy key settings from Domains and Mailbags into it.
 * The small structs each carry one connection and choose the overload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Net.NetworkInformation;
using Microsoft.Data.Sqlite;
using System.Data.SqlClient;
using SQLitePCL;

namespace Galranex.MailServer.Db
{
	public partial class DbUtils
	{
		/// <summary>
		/// Only the exact, case-sensitive value "sql" selects SQL Server; any other value selects
		/// SQLite. If this changes between CreateConnection and CreateCommand, the cast in
		/// CreateCommand throws InvalidCastException.
		/// </summary>
		public static string DbType="sql";

		/// <summary>
		/// The angle-bracket tokens stay literal in these templates; nothing in this part of the
		/// class fills them in.
		/// </summary>
		private const string DefaultSmtpGreeting = "<host> GalraNex Mail Server SMTP Module <version> at <utc>";
		private const string DefaultImapGreeting = "GalraNex Mail Server IMAP Module <version> at <utc>";
		private const string DefaultPop3Greeting = "GalraNex Mail Server POP3 Module <version> at <utc>";
		private const string DefaultUserAgent = "GalraNex Mail Server <version>";

		/// <summary>
		/// Adds GreylistingSettings.Exceptions only when INFORMATION_SCHEMA reports no such column,
		/// then sets every existing row to an empty string instead of NULL. GreylistingSettings
		/// must already exist, so AddGreyListingSettings has to run first, or the ALTER fails.
		/// </summary>
		private static void HandleGreylistingExceptions(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='GreylistingSettings' AND COLUMN_NAME='Exceptions'",conn);
			int excCnt = Convert.ToInt32(cmd.ExecuteScalar());
			if(excCnt==0)
			{
				cmd.CommandText = "ALTER TABLE GreylistingSettings ADD Exceptions text";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE GreylistingSettings SET Exceptions=''";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds Users.NoGlobalFiltering as a bit only when it is missing, and sets all existing
		/// users to 0.
		/// </summary>
		private static void HandleNoGlobalFiltering(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='NoGlobalFiltering'",conn);
			int excCnt = Convert.ToInt32(cmd.ExecuteScalar());
			if(excCnt==0)
			{
				cmd.CommandText = "ALTER TABLE Users ADD NoGlobalFiltering bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE Users SET NoGlobalFiltering=0";
				cmd.ExecuteNonQuery();
			}	
		}

		/// <summary>
		/// Only Users is checked, but DefaultUser is altered in the same branch. If DefaultUser
		/// already has NoGreylisting while Users lacks it, the second ALTER throws after Users has
		/// already been changed.
		/// </summary>
		private static void HandleUserGreylisting(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='NoGreylisting'",conn);
			int excCnt = Convert.ToInt32(cmd.ExecuteScalar());
			if(excCnt==0)
			{
				cmd.CommandText = "ALTER TABLE Users ADD NoGreylisting bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE Users SET NoGreylisting=0";
				cmd.ExecuteNonQuery();

				cmd.CommandText = "ALTER TABLE DefaultUser ADD NoGreylisting bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE DefaultUser SET NoGreylisting=0";
				cmd.ExecuteNonQuery();
			}	
		}

		/// <summary>
		/// Creates the settings table with one 'Default' profile row: disabled, InitialDelay 10,
		/// WaitPeriod 240, Lifetime 36. The Exceptions column is not part of this CREATE;
		/// HandleGreylistingExceptions adds it later.
		/// </summary>
		private static void AddGreyListingSettings(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='GreylistingSettings'",conn);
			int cnt = Convert.ToInt32(cmd.ExecuteScalar());
			if(cnt==0)
			{
				cmd.CommandText = "CREATE TABLE [dbo].GreylistingSettings( RecNo int IDENTITY(1,1) NOT NULL, ProfileName nchar(32), Enabled bit, InitialDelay int, WaitPeriod int, Lifetime int)";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "INSERT INTO GreylistingSettings (ProfileName,Enabled,InitialDelay,WaitPeriod,Lifetime) VALUES('Default',0,10,240,36)";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Creates the empty Greylisting table when it is absent; no seed rows are inserted.
		/// </summary>
		private static void AddGreylistingDatabase(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Greylisting'",conn);
			int cnt = Convert.ToInt32(cmd.ExecuteScalar());
			if(cnt==0)
			{
				cmd.CommandText = "CREATE TABLE [dbo].Greylisting( RecNo int IDENTITY(1,1) NOT NULL, Triplet char(512), InitialAttempt datetime, Expires datetime, Passed int, Failed int)";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// col_length returns bytes, not characters, and each check compares that byte count with
		/// 128. For example, nchar(32) reports 64, which is below 128, so the column is widened to
		/// nchar(128) (256 bytes). nchar(64) reports 128 and is left alone. CatchAllAccount is
		/// char, where bytes equal characters.
		/// </summary>
		private static void CatchUpWithDomainGroupLen(SqlConnection conn)
		{
			//Check Domains.DomainGroup
			int len=GetDomainGroupDomainsLen(conn);
			if(len<128)
			{
				SqlCommand cmd = new SqlCommand();
				cmd.CommandText = "ALTER TABLE Domains ALTER COLUMN DomainGroup nchar(128)";
				cmd.Connection = conn;
				cmd.ExecuteNonQuery();
			}

			//Check DomainGroups.DomainGroup
			len=GetDomainGroupDomainGroupsLen(conn);
			if(len<128)
			{
				SqlCommand cmd = new SqlCommand();
				cmd.CommandText = "ALTER TABLE DomainGroups ALTER COLUMN DomainGroup nchar(128)";
				cmd.Connection = conn;
				cmd.ExecuteNonQuery();
			}

			//Check DomainGroups.CatchAllAccount
			len=GetCatchAllAccountDomainGroupsLen(conn);
			if(len<128)
			{
				SqlCommand cmd = new SqlCommand();
				cmd.CommandText = "ALTER TABLE DomainGroups ALTER COLUMN CatchAllAccount char(128)";
				cmd.Connection = conn;
				cmd.ExecuteNonQuery();
			}

			//Check Users.DomainGroup
			len=GetUserDomainGroupLen(conn);
			if(len<128)
			{
				SqlCommand cmd = new SqlCommand();
				cmd.CommandText = "ALTER TABLE Users ALTER COLUMN DomainGroup nchar(128)";
				cmd.Connection = conn;
				cmd.ExecuteNonQuery();
			}

			//Check DistribLists.DomainGroup
			len=GetDistribListsLen(conn);
			if(len<128)
			{
				SqlCommand cmd = new SqlCommand();
				cmd.CommandText = "ALTER TABLE DistribLists ALTER COLUMN DomainGroup nchar(128)";
				cmd.Connection = conn;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// col_length yields NULL when the table or column does not exist. ExecuteScalar then
		/// returns DBNull.Value, which Convert.ToInt32 rejects with InvalidCastException, so the
		/// column must exist before this is called. The getters below follow the same pattern.
		/// </summary>
		private static int GetDistribListsLen(SqlConnection conn)
		{
			string cmdText = "SELECT col_length('DistribLists','DomainGroup')";
			SqlCommand cmdReader = new SqlCommand(cmdText,conn);
			
			object ret = cmdReader.ExecuteScalar();
			int len=Convert.ToInt32(ret);
			return len;
		}

		private static int GetUserDomainGroupLen(SqlConnection conn)
		{
			string cmdText = "SELECT col_length('Users','DomainGroup')";
			SqlCommand cmdReader = new SqlCommand(cmdText,conn);
			
			object ret = cmdReader.ExecuteScalar();
			int len=Convert.ToInt32(ret);
			return len;
		}

		private static int GetDomainGroupDomainsLen(SqlConnection conn)
		{
			string cmdText = "SELECT col_length('Domains','DomainGroup')";
			SqlCommand cmdReader = new SqlCommand(cmdText,conn);
			
			object ret = cmdReader.ExecuteScalar();
			int len=Convert.ToInt32(ret);
			return len;
		}

		private static int GetDomainGroupDomainGroupsLen(SqlConnection conn)
		{
			string cmdText = "SELECT col_length('DomainGroups','DomainGroup')";
			SqlCommand cmdReader = new SqlCommand(cmdText,conn);
			
			object ret = cmdReader.ExecuteScalar();
			int len=Convert.ToInt32(ret);
			return len;
		}

		private static int GetCatchAllAccountDomainGroupsLen(SqlConnection conn)
		{
			string cmdText = "SELECT col_length('DomainGroups','CatchAllAccount')";
			SqlCommand cmdReader = new SqlCommand(cmdText,conn);
			
			object ret = cmdReader.ExecuteScalar();
			int len=Convert.ToInt32(ret);
			return len;
		}


		/// <summary>
		/// Same byte-length lookup, for Users.RealName.
		/// </summary>
		private static int GetRealNameLen(SqlConnection conn)
		{
			string cmdText = "SELECT col_length('Users','RealName')";
			SqlCommand cmdReader = new SqlCommand(cmdText,conn);
			
			object ret = cmdReader.ExecuteScalar();
			int len=Convert.ToInt32(ret);
			return len;
		}

		private static int GetAddrLen(SqlConnection conn)
		{
			string cmdText = "SELECT col_length('AddressValidationCache','Address')";
			SqlCommand cmdReader = new SqlCommand(cmdText,conn);
			
			object ret = cmdReader.ExecuteScalar();
			int len=Convert.ToInt32(ret);
			return len;
		}

		private static int GetFromAddrLen(SqlConnection conn)
		{
			string cmdText = "SELECT col_length('DeliveryQueue','FromAddress')";
			SqlCommand cmdReader = new SqlCommand(cmdText,conn);
			
			object ret = cmdReader.ExecuteScalar();
			int len=Convert.ToInt32(ret);
			return len;
		}

		/// <summary>
		/// Gives every user a fresh GUID key, overwriting any key already stored, on every call.
		/// The reader keeps this connection busy, so each update goes through InsertPUK on a
		/// separate connection built from the same connection string.
		/// </summary>
		private static void UpdateWebProviderUserKeys(SqlConnection conn)
		{
			string cmdText = "SELECT RecNo FROM Users";
			SqlCommand cmdReader = new SqlCommand(cmdText,conn);
			SqlDataReader reader = cmdReader.ExecuteReader();
			try
			{
				while(reader.Read())
				{
					int recNo=Convert.ToInt32(reader["RecNo"]);
					InsertPUK(conn.ConnectionString,recNo);
				}
			}
			finally
			{
				reader.Close();
			}
		}

		/// <summary>
		/// Opens and closes its own connection per user, so N users mean N open/close cycles. The
		/// connection is closed in finally even when the update throws.
		/// </summary>
		private static void InsertPUK(string connString,int recNo)
		{
			SqlConnection conn = new SqlConnection(connString);
			conn.Open();
			try
			{
				string cmdString = "UPDATE Users SET ProviderUserKey=@PUK WHERE RecNo=@RecNo";
				SqlCommand cmd = new SqlCommand(cmdString,conn);
				cmd.Parameters.AddWithValue("@PUK",Guid.NewGuid());
				cmd.Parameters.AddWithValue("@RecNo",recNo);
				cmd.ExecuteNonQuery();
			}
			finally
			{
				conn.Close();
			}
		}



		/// <summary>
		/// Reports whether the SMS_Router table exists, using INFORMATION_SCHEMA on SQL Server and
		/// sqlite_master on SQLite. The connection is closed in finally on both success and
		/// failure.
		/// </summary>
		public static bool IsSmsVersion(string connString)
		{
			IDbConnection conn = CreateConnection(connString);
			conn.Open();

			try
			{
				string cmdText;
				if(DbType.Equals("sql"))
					cmdText="SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='SMS_Router'";
				else
					cmdText = "SELECT Count(*) FROM sqlite_master WHERE name='SMS_Router'";
					
				IDbCommand cmd = CreateCommand(cmdText,conn);
				int cnt = Convert.ToInt32(cmd.ExecuteScalar());
				return cnt>0;
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Batteries.Init runs before every SQLite connection is built, so the native SQLite
		/// provider is registered before first use.
		/// </summary>
		public static DbConnection CreateConnection(string connString)
		{
			if(DbType.Equals("sql"))
				return new SqlConnection(connString);
			else
			{
				Batteries.Init();
				return new SqliteConnection(connString);
			}
		}
		/// <summary>
		/// The cast assumes conn was made by CreateConnection under the same DbType; a mismatched
		/// connection type throws InvalidCastException.
		/// </summary>
		public static IDbCommand CreateCommand(string cmdString, IDbConnection conn)
		{
			if(DbType.Equals("sql"))
				return new SqlCommand(cmdString,(SqlConnection)conn);
			else
				return new SqliteCommand(cmdString,(SqliteConnection)conn);
		}

		/// <summary>
		/// A null value becomes DBNull.Value, because a parameter whose Value is null is treated as
		/// unsupplied rather than as SQL NULL.
		/// </summary>
		public static void AddParameter(IDbCommand cmd, string parameterName, object value)
		{
			if(DbType.Equals("sql"))
				cmd.Parameters.Add(new SqlParameter(parameterName,value ?? DBNull.Value));
			else
				cmd.Parameters.Add(new SqliteParameter(parameterName,value ?? DBNull.Value));
		}

		/// <summary>
		/// Provider-neutral, since the command creates its own parameter type. Unlike AddParameter,
		/// a null value is passed through unchanged.
		/// </summary>
		public static void AddParameterWithValue(DbCommand cmd,string parameterName,System.Data.DbType dbType, object value)
		{
			DbParameter parm = cmd.CreateParameter();
			
			parm.ParameterName = parameterName;
			parm.DbType = dbType;
			parm.Value = value;
			cmd.Parameters.Add(parm);
		}


		/// <summary>
		/// Returns true only when exactly one MailServerData entry is found in
		/// master.dbo.sysdatabases, so the login behind connString must be able to read master.
		/// </summary>
		public static bool MailServerDataIsAttached(string connString)
		{
			SqlConnection conn = new SqlConnection(connString);
			conn.Open();
			try
			{
				string cmdText = "SELECT COUNT(*) FROM master.dbo.sysdatabases WHERE NAME = 'MailServerData'";
				SqlCommand cmd = new SqlCommand(cmdText,conn);
				int? cnt = Convert.ToInt32(cmd.ExecuteScalar());
				if(cnt==1)
					return true;
				else return false;
			}
			finally
			{
				conn.Close();
			}
		}

		public static void CreateSqlDatabase(string connString, string scriptFileName)
		{
			SqlConnection conn = new SqlConnection(connString);
			conn.Open();
			try
			{
				string[] lines = SqlScriptLines(scriptFileName);
				foreach(string sql in lines)
				{
					if(!sql.StartsWith("/*"))
					{
						using(SqlCommand cmd = conn.CreateCommand())
						{
							cmd.CommandText = sql;
							cmd.ExecuteNonQuery();
						}
					}
				}
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Splitting is literal and case-sensitive on CRLF followed by GO. A file with LF-only line
		/// endings comes back as a single batch, and empty pieces are dropped.
		/// </summary>
		internal static string[] SqlScriptLines(string fileName)
		{
			string sql = File.ReadAllText(fileName);
			string[] lines=sql.Split(new string[] { "\r\nGO" }, StringSplitOptions.RemoveEmptyEntries);
			return lines;
		}
		
		/// <summary>
		/// The defaults apply only to fields left unset; the readers below set all six from
		/// database rows.
		/// </summary>
		internal class DomainKeysRec
		{
			public string RsaSha { get; set; } = "rsa-sha1";
			public string DomainName { get; set; } = "";
			public bool Enabled { get; set; } = false;
			public string PrivateKey { get; set; } = "";
			public string Canonicalization { get; set; } = "simple/simple";
			public string Selector { get; set; } = "";
		}

		/// <summary>
		/// Reads one flag from the Default profile in ServerSettings. fieldName is bracket-quoted
		/// with "]" doubled so it stays a single identifier. If no row matches, ExecuteScalar
		/// returns null, which Convert.ToBoolean turns into false; a NULL cell (DBNull) throws
		/// instead.
		/// </summary>
		private static bool AddDisplayName(string fieldName, ref DisplayNameParms parms)
		{
			string sql = "SELECT [" + fieldName.Replace("]", "]]") + "] FROM ServerSettings WHERE ProfileName='Default'";
			using (SqliteCommand cmd = new SqliteCommand(sql, parms.conn))
			{
				return Convert.ToBoolean(cmd.ExecuteScalar());
			}
		}

		/// <summary>
		/// Inserts one greeting row per call, with no check for an existing row for the same
		/// protocol.
		/// </summary>
		private static void AddGreeting(string protocol,string greeting, ref GreetingParms parms)
		{
			string sql = "INSERT INTO Greetings (Protocol,GreetingText) VALUES (@Protocol,@GreetingText)";
			using (SqliteCommand cmd = new SqliteCommand(sql, parms.conn))
			{
				cmd.Parameters.AddWithValue("@Protocol", protocol);
				cmd.Parameters.AddWithValue("@GreetingText", greeting);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Plain CREATE TABLE, so a second call fails once DKIM exists. It must run before any DKIM
		/// row insert.
		/// </summary>
		private static void Add20Beta1DkimStructs(ref DkimStructParms parms)
		{
			string sql = "CREATE TABLE DKIM (RecNo INTEGER PRIMARY KEY AUTOINCREMENT,DomainName CHAR(128), PrivateKey CHAR(2048), Enabled BIT, Canonicalization CHAR(16),Selector CHAR(128), RsaSha CHAR(32));";
			using (SqliteCommand cmd = new SqliteCommand(sql, parms.conn))
			{
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Writes one DomainKeysRec as a DKIM row, with parameters mapping its fields one to one.
		/// </summary>
		private static void Add20Beta1DkimInitRowFromDomainKeys(DomainKeysRec dkRec, ref DkimStructParms parms)
		{
			string sql = "INSERT INTO DKIM (DomainName,PrivateKey,Enabled,Canonicalization,Selector,RsaSha) VALUES (@DomainName,@PrivateKey,@Enabled,@Canonicalization,@Selector,@RsaSha)";
			using (SqliteCommand cmd = new SqliteCommand(sql, parms.conn))
			{
				cmd.Parameters.AddWithValue("@DomainName", dkRec.DomainName);
				cmd.Parameters.AddWithValue("@PrivateKey", dkRec.PrivateKey);
				cmd.Parameters.AddWithValue("@Enabled", dkRec.Enabled);
				cmd.Parameters.AddWithValue("@Canonicalization", dkRec.Canonicalization);
				cmd.Parameters.AddWithValue("@Selector", dkRec.Selector);
				cmd.Parameters.AddWithValue("@RsaSha", dkRec.RsaSha);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Copies every domain, enabled or not. Rows are buffered in a list and inserted only after
		/// the reader is closed, so no insert runs on the connection while the reader is open.
		/// Canonicalization is the only field not trimmed, and a NULL UseDomainKeys makes
		/// Convert.ToBoolean throw.
		/// </summary>
		private static void AddDkimFromDomains(ref DkimStructParms parms)
		{
			List<DomainKeysRec> recs = new List<DomainKeysRec>();

			string cmdStr = "SELECT DomainName,PrivateKey,UseDomainKeys,Canonicalization,Selector,RsaSha FROM Domains";
			using(SqliteCommand cmd = new SqliteCommand(cmdStr,parms.conn))
			{
				SqliteDataReader reader = cmd.ExecuteReader();
				try
				{
					while (reader.Read())
					{
						DomainKeysRec rec = new DomainKeysRec()
						{
							DomainName = reader["DomainName"].ToString().Trim(),
							PrivateKey = reader["PrivateKey"].ToString().Trim(),
							Enabled = Convert.ToBoolean(reader["UseDomainKeys"]),
							Canonicalization = reader["Canonicalization"].ToString(),
							Selector = reader["Selector"].ToString().Trim(),
							RsaSha = reader["RsaSha"].ToString().Trim()
						};
						recs.Add(rec);
					}
				}
				finally
				{
					reader.Close();
				}
			}
			foreach(DomainKeysRec r in recs)
				Add20Beta1DkimInitRowFromDomainKeys(r,ref parms);
		}

		/// <summary>
		/// Same copy for Mailbags, except that rows whose UseDomainKeys is false are dropped.
		/// </summary>
		private static void AddDkimFromMailbags(ref DkimStructParms parms)
		{
			List<DomainKeysRec> recs = new List<DomainKeysRec>();

			string cmdStr = "SELECT DomainName,PrivateKey,UseDomainKeys,Canonicalization,Selector,RsaSha FROM Mailbags";
			using(SqliteCommand cmd = new SqliteCommand(cmdStr,parms.conn))
			{
				SqliteDataReader reader = cmd.ExecuteReader();
				try
				{
					while (reader.Read())
					{
						DomainKeysRec rec = new DomainKeysRec()
						{
							DomainName = reader["DomainName"].ToString().Trim(),
							PrivateKey = reader["PrivateKey"].ToString().Trim(),
							Enabled = Convert.ToBoolean(reader["UseDomainKeys"]),
							Canonicalization = reader["Canonicalization"].ToString(),
							Selector = reader["Selector"].ToString().Trim(),
							RsaSha = reader["RsaSha"].ToString().Trim()
						};
						if(rec.Enabled)
							recs.Add(rec);
					}
				}
				finally
				{
					reader.Close();
				}
			}
			foreach(DomainKeysRec r in recs)
				Add20Beta1DkimInitRowFromDomainKeys(r,ref parms);
		}

		/// <summary>
		/// SQL Server twin of AddDisplayName, with the same quoting and the same results for a
		/// missing row or a NULL cell.
		/// </summary>
		private static bool DisplayNameAdded(string fieldName, ref DisplayNameParmsS parms)
		{
			string sql = "SELECT [" + fieldName.Replace("]", "]]") + "] FROM ServerSettings WHERE ProfileName='Default'";
			using (SqlCommand cmd = new SqlCommand(sql, parms.conn))
			{
				return Convert.ToBoolean(cmd.ExecuteScalar());
			}
		}

		/// <summary>
		/// SQL Server twin of the SQLite greeting insert.
		/// </summary>
		private static void AddGreeting(string protocol, string greeting, ref GreetingParmsS parms)
		{
			string sql = "INSERT INTO Greetings (Protocol,GreetingText) VALUES (@Protocol,@GreetingText)";
			using (SqlCommand cmd = new SqlCommand(sql, parms.conn))
			{
				cmd.Parameters.AddWithValue("@Protocol", protocol);
				cmd.Parameters.AddWithValue("@GreetingText", greeting);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// SQL Server form of the DKIM table: [dbo] schema and an IDENTITY key in place of
		/// AUTOINCREMENT. It also fails if the table already exists.
		/// </summary>
		private static void Add20Beta1DkimStructs(ref DkimStructParmsS parms)
		{
			string sql = "CREATE TABLE [dbo].DKIM (RecNo int IDENTITY (1,1) NOT NULL,DomainName CHAR(128), PrivateKey CHAR(2048), Enabled BIT, Canonicalization CHAR(16),Selector CHAR(128), RsaSha CHAR(32));";
			using (SqlCommand cmd = new SqlCommand(sql, parms.conn))
			{
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// SQL Server twin of the SQLite row insert, taking the same DomainKeysRec fields.
		/// </summary>
		private static void Add20Beta1DkimInitRowFromDomainKeys(DomainKeysRec dkRec, ref DkimStructParmsS parms)
		{
			string sql = "INSERT INTO DKIM (DomainName,PrivateKey,Enabled,Canonicalization,Selector,RsaSha) VALUES (@DomainName,@PrivateKey,@Enabled,@Canonicalization,@Selector,@RsaSha)";
			using (SqlCommand cmd = new SqlCommand(sql, parms.conn))
			{
				cmd.Parameters.AddWithValue("@DomainName", dkRec.DomainName);
				cmd.Parameters.AddWithValue("@PrivateKey", dkRec.PrivateKey);
				cmd.Parameters.AddWithValue("@Enabled", dkRec.Enabled);
				cmd.Parameters.AddWithValue("@Canonicalization", dkRec.Canonicalization);
				cmd.Parameters.AddWithValue("@Selector", dkRec.Selector);
				cmd.Parameters.AddWithValue("@RsaSha", dkRec.RsaSha);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// SQL Server twin: copies all domains, buffering rows until the reader is closed because
		/// SqlClient cannot run another command on a connection with an open reader.
		/// </summary>
		private static void AddDkimFromDomains(ref DkimStructParmsS parms)
		{
			List<DomainKeysRec> recs = new List<DomainKeysRec>();

			string cmdStr = "SELECT DomainName,PrivateKey,UseDomainKeys,Canonicalization,Selector,RsaSha FROM Domains";
			using (SqlCommand cmd = new SqlCommand(cmdStr, parms.conn))
			{
				SqlDataReader reader = cmd.ExecuteReader();
				try
				{
					while (reader.Read())
					{
						DomainKeysRec rec = new DomainKeysRec()
						{
							DomainName = reader["DomainName"].ToString().Trim(),
							PrivateKey = reader["PrivateKey"].ToString().Trim(),
							Enabled = Convert.ToBoolean(reader["UseDomainKeys"]),
							Canonicalization = reader["Canonicalization"].ToString(),
							Selector = reader["Selector"].ToString().Trim(),
							RsaSha = reader["RsaSha"].ToString().Trim()
						};
						recs.Add(rec);
					}
				}
				finally
				{
					reader.Close();
				}
			}
			foreach (DomainKeysRec r in recs)
				Add20Beta1DkimInitRowFromDomainKeys(r, ref parms);
		}

		/// <summary>
		/// SQL Server twin: copies only Mailbags rows whose UseDomainKeys is true.
		/// </summary>
		private static void AddDkimFromMailbags(ref DkimStructParmsS parms)
		{
			List<DomainKeysRec> recs = new List<DomainKeysRec>();

			string cmdStr = "SELECT DomainName,PrivateKey,UseDomainKeys,Canonicalization,Selector,RsaSha FROM Mailbags";
			using (SqlCommand cmd = new SqlCommand(cmdStr, parms.conn))
			{
				SqlDataReader reader = cmd.ExecuteReader();
				try
				{
					while (reader.Read())
					{
						DomainKeysRec rec = new DomainKeysRec()
						{
							DomainName = reader["DomainName"].ToString().Trim(),
							PrivateKey = reader["PrivateKey"].ToString().Trim(),
							Enabled = Convert.ToBoolean(reader["UseDomainKeys"]),
							Canonicalization = reader["Canonicalization"].ToString(),
							Selector = reader["Selector"].ToString().Trim(),
							RsaSha = reader["RsaSha"].ToString().Trim()
						};
						if (rec.Enabled)
							recs.Add(rec);
					}
				}
				finally
				{
					reader.Close();
				}
			}
			foreach (DomainKeysRec r in recs)
				Add20Beta1DkimInitRowFromDomainKeys(r, ref parms);
		}
	}

	/// <summary>
	/// Each struct carries one SQLite connection, and its type alone picks the SQLite overload of
	/// the helper it is passed to by ref.
	/// </summary>
	internal struct DisplayNameParms
	{
		public SqliteConnection conn;
	}
	internal struct GreetingParms
	{
		public SqliteConnection conn;
	}

	internal struct DkimStructParms
	{
		public SqliteConnection conn;
	}

	/// <summary>
	/// The S-suffixed structs carry a SqlConnection and pick the SQL Server overloads in the same
	/// way.
	/// </summary>
	internal struct DisplayNameParmsS
	{
		public SqlConnection conn;
	}
	internal struct GreetingParmsS
	{
		public SqlConnection conn;
	}

	internal struct DkimStructParmsS
	{
		public SqlConnection conn;
	}

	/// <summary>
	/// Progress callback that receives the current step and the total count.
	/// </summary>
	public delegate void ShowProgressCallback(int current, int total);
}
