/*
 * Brings an SQL Server schema up to date in place. Each Add or Create method asks
 * INFORMATION_SCHEMA whether a table or column exists and, only when the count is 0, creates it
 * and fills existing rows with a starting value, so repeating a method already applied changes
 * nothing. Every method reuses one SqlCommand on the caller's open connection and swaps
 * CommandText between steps. Methods that add several columns test only the first, so those
 * columns are treated as one unit. AdjustDgRecords needs DomainGroups.EnableParanoid and
 * SmtpGreeting to exist already, and AddIPBindingTable reads ServerSettings.IpHome through
 * GetIpHomeSql.
 */
using System;

namespace Galranex.MailServer.Db
{
	public partial class DbUtils
	{
		/// <summary>
		/// Creates RemotingTokens when INFORMATION_SCHEMA.TABLES has no row with that name. The
		/// filter does not name a schema, so a table called RemotingTokens in any schema counts as
		/// present and the CREATE is skipped.
		/// </summary>
		private static void AddRemotingTokens (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='RemotingTokens'",conn );
            // Count(*) comes back boxed from ExecuteScalar; Convert.ToInt32 unboxes it, and 0 is
            // the only value that triggers creation.
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="CREATE TABLE [dbo].RemotingTokens( RecNo int IDENTITY(1,1) NOT NULL, Address char(255), Token char(48), Expires datetime);";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds four remoting columns to ServerSettings but tests only RemotingPort. Once that
		/// column exists the whole block is skipped, so the other three are assumed to exist along
		/// with it.
		/// </summary>
		private static void AddRemoting (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='RemotingPort'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD RemotingPort int";
				sc.ExecuteNonQuery();
				// A column added by ALTER is NULL in existing rows. This UPDATE has no WHERE, so
				// it sets the port in every ServerSettings row.
				sc.CommandText="UPDATE ServerSettings SET RemotingPort=6060";
				sc.ExecuteNonQuery();

				sc.CommandText="ALTER TABLE ServerSettings ADD DisableRemoting bit";
				sc.ExecuteNonQuery();
				// Remoting starts switched off: DisableRemoting is 1 for every existing row.
				sc.CommandText="UPDATE ServerSettings SET DisableRemoting=1";
				sc.ExecuteNonQuery();

				sc.CommandText="ALTER TABLE ServerSettings ADD LogRemoting bit";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET LogRemoting=0";
				sc.ExecuteNonQuery();

				// char(32) is fixed width, so the stored 'RemoteAccess' reads back padded with
				// trailing spaces to 32 characters.
				sc.CommandText="ALTER TABLE ServerSettings ADD RemotingUrl char(32)";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET RemotingUrl='RemoteAccess'";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds the SimpleReceive flag to ServerSettings and sets it to 0 in all existing rows. The
		/// UPDATE runs only when the column was just created, so values set later are never
		/// overwritten.
		/// </summary>
		private static void AddSimpleReceive (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SimpleReceive'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD SimpleReceive bit";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET SimpleReceive=0";
				sc.ExecuteNonQuery();

			}
		}
		/// <summary>
		/// Adds DeliveryWarningsAfter as an int and starts it at 0 for every existing
		/// ServerSettings row.
		/// </summary>
		private static void AddDeliveryWarningsAfter (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='DeliveryWarningsAfter'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD DeliveryWarningsAfter int";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET DeliveryWarningsAfter=0";
				sc.ExecuteNonQuery();

			}
		}


		/// <summary>
		/// Creates UserStats with an identity RecNo counting from 1 in steps of 1. Day is the only
		/// NOT NULL data column; UserRecNo and the four totals are plain nullable ints.
		/// </summary>
		private static void AddUserStatisticsTable (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='UserStats'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="CREATE TABLE [dbo].UserStats( RecNo int IDENTITY(1,1) NOT NULL, UserRecNo int, Day datetime NOT NULL, TotalIn int, TotalOut int, TotalInBytes int, TotalOutBytes int);";
				sc.ExecuteNonQuery();
			}
		}


		/// <summary>
		/// Adds EnableUserStatistics to ServerSettings, off (0) in existing rows. Creating the
		/// UserStats table is a separate method.
		/// </summary>
		private static void AddUserStatistics (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='EnableUserStatistics'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD EnableUserStatistics bit";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET EnableUserStatistics=0";
				sc.ExecuteNonQuery();

			}
		}


		/// <summary>
		/// Creates Certificates with an IsClient flag, an nchar(255) serial number and the
		/// certificate body in a text column.
		/// </summary>
		private static void AddCertTable (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Certificates'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="CREATE TABLE [dbo].Certificates (RecNo int IDENTITY(1,1) NOT NULL,IsClient bit,SerialNumber nchar(255),CertData text);";
				sc.ExecuteNonQuery();
			}
		}


		private static string GetIpHomeSql (System.Data.SqlClient.SqlConnection conn)
		{
			try
			{
				System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT IpHome FROM ServerSettings",conn );
                var v=sc.ExecuteScalar();
				if (v!=null && v!=DBNull.Value)
				{
					// Trim removes the padding a fixed-width char column adds. Without it, the
					// case-insensitive comparison against "All Available" would never match a
					// padded value.
					string s = System.Convert.ToString(v).Trim();
					if (string.Compare(s,"All Available",true)==0)
						return "0";
					return s;
				}
				return "0";
			}
			catch
			{
				// Any exception, such as a missing IpHome column or table, is swallowed and
				// returns "0". Callers therefore always get a non-null string.
				return "0";
			}
		}

		private static void AddLoginTokensTable (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='LoginTokens'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				// Creates the table and the non-unique IX_TOKEN index on Token in one batch with
				// one ExecuteNonQuery. The index is built only when the table is new.
				sc.CommandText="CREATE TABLE [dbo].LoginTokens (\r\nRecNo int IDENTITY (1,1) NOT NULL,\r\nToken NCHAR (40), LoginName NCHAR(128), Expires DATETIME, UserRecno INTEGER\r\n);\r\nCREATE INDEX IX_TOKEN ON LoginTokens (\r\nToken);";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Creates IPBinding and seeds one row for each of SMTP, SECSMTP, POP, IMAP and WEB. All
		/// five rows get the address GetIpHomeSql returns, so a fresh table starts with every
		/// protocol bound to the old single IpHome value.
		/// </summary>
		private static void AddIPBindingTable (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='IPBinding'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				string s="CREATE TABLE [dbo].IPBinding (\r\nRecNo int IDENTITY (1,1) NOT NULL,\r\nProtocol nchar(10),\r\nIPAddress nchar(64)\r\n);";
				sc.CommandText=s;
				sc.ExecuteNonQuery();
				// Runs only after the CREATE has succeeded. It issues its own command on the same
				// connection, and its catch-all means a missing IpHome still yields "0" rather
				// than stopping the seeding.
				string ip = GetIpHomeSql(conn);
				s="INSERT INTO IPBinding (Protocol,IPAddress) VALUES ('SMTP',@ip); INSERT INTO IPBinding (Protocol,IPAddress) VALUES ('SECSMTP',@ip); INSERT INTO IPBinding (Protocol,IPAddress) VALUES ('POP',@ip); INSERT INTO IPBinding (Protocol,IPAddress) VALUES ('IMAP',@ip); INSERT INTO IPBinding (Protocol,IPAddress) VALUES ('WEB',@ip)";
				sc.CommandText=s;
				// One @ip parameter serves all five INSERT statements in the batch. The command
				// had no parameters before this point, so the name does not clash.
				sc.Parameters.AddWithValue("@ip",ip);
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The unique index on IPAddress makes a second insert for the same address fail. Each
		/// address can therefore have at most one cached country code and expiry.
		/// </summary>
		private static void AddGeoIpCacheTable (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='GeoIpCache'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="CREATE TABLE [dbo].GeoIpCache (RecNo int IDENTITY (1,1) NOT NULL,IPAddress nchar(20),CC nchar(5),Expires datetime); CREATE UNIQUE INDEX IX_IPAddress ON GeoIpCache(IPAddress);";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Creates Stats with one NOT NULL Day column and a nullable int counter per column. The
		/// table's only key is the identity RecNo.
		/// </summary>
		private static void AddStatsTable (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Stats'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="CREATE TABLE [dbo].Stats( RecNo int IDENTITY(1,1) NOT NULL, Day datetime NOT NULL, TotalSmtp int, TotalSecSmtp int, TotalPop3 int, TotalImap int, TotalIn int, TotalOut int, ConnectionErrors int, SyntaxErrors int, InvalidRecipients int, AuthErrors int, PopBeforeSmtp int, TrustedHosts int, TextFilters int, AttFilters int, Spf int, Greylisted int, GreylistedAndReturned int, ReversePtr int, Dnsbl int, AddressVerification int, AutoLockout int, GeoIp int);";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Runs unconditionally with no existence check. It changes only rows whose EnableParanoid
		/// or SmtpGreeting is NULL, to 0 and '' respectively, so repeating it is harmless. Both
		/// columns must already exist on DomainGroups, otherwise the UPDATE raises an SqlException.
		/// </summary>
		private static void AdjustDgRecords (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "UPDATE DomainGroups SET EnableParanoid=0 WHERE EnableParanoid IS NULL",conn );
			sc.ExecuteNonQuery();
			sc.CommandText="UPDATE DomainGroups SET SmtpGreeting='' WHERE SmtpGreeting IS NULL";
			sc.ExecuteNonQuery();
		}
		/// <summary>
		/// Adds EnableParanoid and UseParanoidAccounts to ServerSettings, both 0, keyed on
		/// EnableParanoid alone. The check filters by TABLE_NAME, so the DomainGroups column with
		/// the same name does not count.
		/// </summary>
		private static void AddGlobalParanoid (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='EnableParanoid'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD EnableParanoid bit";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET EnableParanoid=0";
				sc.ExecuteNonQuery();
				sc.CommandText="ALTER TABLE ServerSettings ADD UseParanoidAccounts bit";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET UseParanoidAccounts=0";
				sc.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// DomainGroups gets its own EnableParanoid, starting at 0 for each existing group. It is
		/// tested separately from the ServerSettings column with the same name.
		/// </summary>
		private static void AddEnableParanoid (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DomainGroups' AND COLUMN_NAME='EnableParanoid'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE DomainGroups ADD EnableParanoid bit";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE DomainGroups SET EnableParanoid=0";
				sc.ExecuteNonQuery();
			}
		}


		/// <summary>
		/// Adds DeliveryIntervalIncrement to both Mailbags and DefaultMailbag, set to 2, but checks
		/// only Mailbags. DefaultMailbag must therefore lack the column whenever Mailbags does;
		/// otherwise the second ALTER raises an error.
		/// </summary>
		private static void AddDeliveryIntervalIncrementToMailbags (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Mailbags' AND COLUMN_NAME='DeliveryIntervalIncrement'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE Mailbags ADD DeliveryIntervalIncrement int";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE Mailbags SET DeliveryIntervalIncrement=2";
				sc.ExecuteNonQuery();
				sc.CommandText="ALTER TABLE DefaultMailbag ADD DeliveryIntervalIncrement int";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE DefaultMailbag SET DeliveryIntervalIncrement=2";
				sc.ExecuteNonQuery();
			}
		}


		/// <summary>
		/// Adds a ServerSettings DeliveryIntervalIncrement with the same starting value of 2 as the
		/// mailbag columns. It is checked on its own, independent of those.
		/// </summary>
		private static void AddDeliveryIntervalIncrement (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='DeliveryIntervalIncrement'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD DeliveryIntervalIncrement int";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET DeliveryIntervalIncrement=2";
				sc.ExecuteNonQuery();
			}
		}


		/// <summary>
		/// Adds Usage as bigint to Users and stores -1 in every existing user row. Later code sees
		/// -1 rather than NULL for accounts that existed before the column.
		/// </summary>
		private static void AddUsage (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='Usage'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE Users ADD Usage bigint";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE Users SET Usage=-1";
				sc.ExecuteNonQuery();
			}
		}


		/// <summary>
		/// Adds the XAuthenticatedUser flag to ServerSettings, off (0) in existing rows.
		/// </summary>
		private static void AddXAuthenticatedUser (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='XAuthenticatedUser'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD XAuthenticatedUser bit";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET XAuthenticatedUser=0";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Stores the text 'Any Available' in the new char(64) OutgoingIp column, read back padded
		/// to 64 characters. GetIpHomeSql tests for the different literal "All Available", which
		/// applies only to IpHome.
		/// </summary>
		private static void AddOutgoindIp (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='OutgoingIp'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD OutgoingIp char(64)";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET OutgoingIp='Any Available'";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// CleanUpDatabases starts switched on (1) for existing ServerSettings rows, unlike most
		/// flags in this class, which start at 0.
		/// </summary>
		private static void AddCleanUpDatabases (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='CleanUpDatabases'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD CleanUpDatabases bit";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET CleanUpDatabases=1";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds a per-group SmtpGreeting as char(2048). The empty string stored here reads back as
		/// 2048 spaces, so readers must trim before checking for emptiness. AdjustDgRecords later
		/// fills any NULLs with ''.
		/// </summary>
		private static void AddIndSmtpGreeting (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DomainGroups' AND COLUMN_NAME='SmtpGreeting'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE DomainGroups ADD SmtpGreeting char(2048)";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE DomainGroups SET SmtpGreeting=''";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds the same char(2048) SmtpGreeting to ServerSettings, empty for existing rows. It is
		/// checked independently of the DomainGroups column.
		/// </summary>
		private static void AddSmtpGreeting (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SmtpGreeting'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD SmtpGreeting char(2048)";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET SmtpGreeting=''";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Gives queued messages a BoundIPAddress column, set to '' for every row already in
		/// DeliveryQueue.
		/// </summary>
		private static void AddBoundIpAddress (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DeliveryQueue' AND COLUMN_NAME='BoundIPAddress'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE DeliveryQueue ADD BoundIPAddress char(64)";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE DeliveryQueue SET BoundIPAddress=''";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds SpfDoNotReject to ServerSettings, off (0) in existing rows.
		/// </summary>
		private static void AddSpfDoNotReject (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SpfDoNotReject'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD SpfDoNotReject bit";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET SpfDoNotReject=0";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds the CheckDomainKeys flag to ServerSettings, starting at 0.
		/// </summary>
		private static void AddCheckDomainKeys (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='CheckDomainKeys'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD CheckDomainKeys bit";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET CheckDomainKeys=0";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds four Domains columns, keyed only on PrivateKey. All ALTERs run before the single
		/// UPDATE, because that UPDATE names every new column and would fail if any were still
		/// missing. Existing domains end up with UseDomainKeys 0, Canonicalization 'simple/simple'
		/// and empty key and selector.
		/// </summary>
		private static void AddPrivateKey (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Domains' AND COLUMN_NAME='PrivateKey'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE Domains ADD PrivateKey char(2048)";
				sc.ExecuteNonQuery();
				sc.CommandText="ALTER TABLE Domains ADD UseDomainKeys bit";
				sc.ExecuteNonQuery();
				sc.CommandText="ALTER TABLE Domains ADD Canonicalization char(16)";
				sc.ExecuteNonQuery();
				sc.CommandText="ALTER TABLE Domains ADD Selector char(128)";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE Domains SET PrivateKey='', UseDomainKeys=0, Canonicalization='simple/simple', Selector=''";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds LogDateTimeFormat as char(128). It is seeded with a custom date-time pattern:
		/// two-digit day, month and year separated by dashes, then 24-hour time with seconds.
		/// </summary>
		private static void AddLogDateTimeFormat (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='LogDateTimeFormat'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD LogDateTimeFormat char(128)";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET LogDateTimeFormat='dd-MM-yy HH:mm:ss'";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds IsSpam to DeliveryQueue and marks every message already queued as not spam (0).
		/// </summary>
		private static void AddIsSpam (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DeliveryQueue' AND COLUMN_NAME='IsSpam'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE DeliveryQueue ADD IsSpam bit";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE DeliveryQueue SET IsSpam=0";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds RequireReversePtrMatching to ServerSettings, starting at 0.
		/// </summary>
		private static void AddRequireReversePtrMatching (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='RequireReversePtrMatching'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD RequireReversePtrMatching bit";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET RequireReversePtrMatching=0";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Creates RelayService and inserts exactly one row, the 'Default' profile, with both
		/// service flags 0 and an empty RelayServiceDomains. The INSERT runs only when the table is
		/// new, so a repeated run never adds a second default profile.
		/// </summary>
		private static void CreateRelayServiceTable (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='RelayService'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="CREATE TABLE [dbo].RelayService( RecNo int IDENTITY(1,1) NOT NULL, ProfileName nchar(32), ServiceUrl char(255), AKey char(64), AlwaysRelayService bit, HoverRelayService bit, RelayServiceDomains text);";
				sc.ExecuteNonQuery();
				sc.CommandText="INSERT INTO RelayService (ProfileName,ServiceUrl,AKey,AlwaysRelayService,HoverRelayService,RelayServiceDomains) VALUES ('Default','http://services.relayhost.example/RelayService/Service.asmx','TEST',0,0,'')";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds ImapSearchList to ServerSettings, switched on (1) for existing rows.
		/// </summary>
		private static void AddImapSearchList (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='ImapSearchList'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD ImapSearchList bit";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET ImapSearchList=1";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds LocalHost, BindIp and BouncesFrom to DomainGroups, each set to '' right after its
		/// ALTER. The presence check tests only LocalHost.
		/// </summary>
		private static void AddDomainBindInfo (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DomainGroups' AND COLUMN_NAME='LocalHost'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE DomainGroups ADD LocalHost char(128)";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE DomainGroups SET LocalHost=''";
				sc.ExecuteNonQuery();
				sc.CommandText="ALTER TABLE DomainGroups ADD BindIp char(64)";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE DomainGroups SET BindIp=''";
				sc.ExecuteNonQuery();
				sc.CommandText="ALTER TABLE DomainGroups ADD BouncesFrom char(128)";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE DomainGroups SET BouncesFrom=''";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds DefaultCharSet as nchar(32) and seeds it from a parameter rather than a literal.
		/// </summary>
		private static void AddDefaultCharSet (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' and COLUMN_NAME='DefaultCharSet'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD DefaultCharSet nchar(32)";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET DefaultCharSet=@charSet";
				// Encoding.Default.BodyName is taken from the machine running the upgrade, so the
				// stored name depends on that host. On .NET Core and later, Encoding.Default is
				// UTF-8, giving "utf-8".
				sc.Parameters.AddWithValue("@charSet",System.Text.Encoding.Default.BodyName);
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// StrictSmtp starts switched on (1) for existing ServerSettings rows.
		/// </summary>
		private static void AddStrictSmtp (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='StrictSmtp'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD StrictSmtp bit";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET StrictSmtp=1";
				sc.ExecuteNonQuery();
			}
		}


		/// <summary>
		/// Adds Quota, MaxUsers and MaxDistribLists to DomainGroups, all keyed on Quota. Quota
		/// starts at 0, and both maximums start at 32767 for every existing group.
		/// </summary>
		private static void AddDomainGroupQuotes (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DomainGroups' AND COLUMN_NAME='Quota'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE DomainGroups ADD Quota int";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE DomainGroups SET Quota=0";
				sc.ExecuteNonQuery();
				sc.CommandText="ALTER TABLE DomainGroups ADD MaxUsers int";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE DomainGroups SET MaxUsers=32767";
				sc.ExecuteNonQuery();
				sc.CommandText="ALTER TABLE DomainGroups ADD MaxDistribLists int";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE DomainGroups SET MaxDistribLists=32767";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds MaxAllowedMessageSize as an int and stores 10 in every existing ServerSettings row.
		/// The unit is set by whatever code reads the column.
		/// </summary>
		private static void AddMaxAllowedMessageSize (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' and COLUMN_NAME='MaxAllowedMessageSize'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE ServerSettings ADD MaxAllowedMessageSize int";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE ServerSettings SET MaxAllowedMessageSize=10";
				sc.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Adds BroadcastAccount as char(128) to DomainGroups, empty for existing groups. Like the
		/// other char columns, it reads back space-padded.
		/// </summary>
		private static void AddBroadcastAccounts (System.Data.SqlClient.SqlConnection conn)
		{
			System.Data.SqlClient.SqlCommand sc = new System.Data.SqlClient.SqlCommand ( "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DomainGroups' AND COLUMN_NAME='BroadcastAccount'",conn );
            int r=System.Convert.ToInt32(sc.ExecuteScalar());
            if(r==0)
			{
				sc.CommandText="ALTER TABLE DomainGroups ADD BroadcastAccount char(128)";
				sc.ExecuteNonQuery();
				sc.CommandText="UPDATE DomainGroups SET BroadcastAccount=''";
				sc.ExecuteNonQuery();
			}
		}
	}
}
