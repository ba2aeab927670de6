/*
 * Brings an existing SQL Server mail database up to the current schema in place. Each method
 * checks INFORMATION_SCHEMA, col_length or a stored value on the open SqlConnection it is given.
 * Only when the table or column is missing, or a column is too narrow, does it run ALTER TABLE or
 * CREATE TABLE, then an UPDATE or INSERT that fills starting values for rows that already exist.
 * Each ALTER runs as its own command before the UPDATE that uses the new column, because SQL
 * Server compiles a whole batch first and would reject a column that the same batch adds.
 * AddUseArchiver has to run before AdjustArchiver, because AdjustArchiver reads
 * ServerSettings.UseArchiver.
 */
using System;
using System.Text;
using System.Data.SqlClient;

namespace Galranex.MailServer.Db
{
	public partial class DbUtils
	{
//-------------------------------------------------------------------------------------
		private static bool GetArchiverActiveSQL(SqlConnection conn)
		{
			// Reads the archiver flag from the Default profile row only; rows for other profiles
			// are ignored.
			SqlCommand cmd = new SqlCommand("SELECT UseArchiver FROM ServerSettings WHERE ProfileName='Default'", conn);
			object result = cmd.ExecuteScalar();
			// ExecuteScalar gives null when no Default row exists and DBNull when the bit is NULL,
			// and both count as inactive. If the UseArchiver column itself does not exist, the
			// SELECT fails with a SqlException instead.
			if (result == null || result == DBNull.Value)
				return false;
			// A bit column comes back from SqlClient as a bool, so this conversion returns the
			// stored value unchanged.
			return System.Convert.ToBoolean(result);
		}
//-------------------------------------------------------------------------------------
		private static void AdjustArchiver(SqlConnection conn)
		{
			// Counts tables named Archiver in any schema. A count of 0 means the table must be
			// created; any other count leaves everything as it is.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Archiver'",conn);
			var RecCount = System.Convert.ToInt32(cmd.ExecuteScalar());
			if ( RecCount == 0 )
				{
				// RecNo is an identity column, so the INSERT below leaves it out and SQL Server
				// assigns 1 to the first row.
				cmd.CommandText = "CREATE TABLE [dbo].Archiver ( RecNo int IDENTITY(1,1) NOT NULL, ProfileName nchar(32), WriteToFiles bit, UseLocalAccount bit, LocalAccount nchar(128), UseRemoteServer bit, ServerAddress nchar(128), ServerPort [int], SecurityType [int], UserName nchar(128), Password nchar(128), MailFrom nchar(128), RcptTo nchar(128));";
				cmd.ExecuteNonQuery();
				// Seeds one Default row with remote delivery off, empty addresses and credentials,
				// port 25 and SecurityType 0. The quoted '0' for UseRemoteServer is converted by
				// SQL Server to bit 0.
				cmd.CommandText = "INSERT INTO Archiver (ProfileName,WriteToFiles,UseLocalAccount,LocalAccount,UseRemoteServer,ServerAddress,ServerPort,SecurityType,UserName,Password,MailFrom,RcptTo) VALUES('Default',@WriteToFiles,0,'','0','',25,0,'','','','')";
				// WriteToFiles takes over the existing UseArchiver setting, so a database with the
				// archiver switched on gets a row with file writing switched on. This call runs
				// its own query on the same connection while the parameter is being built, before
				// the INSERT executes.
				cmd.Parameters.AddWithValue("@WriteToFiles",GetArchiverActiveSQL(conn));
				cmd.ExecuteNonQuery();
				}
		}
//-------------------------------------------------------------------------------------
		private static void UpdateFieldWidth(SqlConnection conn, string tableName, string fieldName, int newWidth)
		{
			// col_length reports bytes, not characters, and each nchar character takes 2 bytes, so
			// the comparison doubles newWidth. Example: nchar(32) reports 64, and with newWidth
			// 128 the check is 64 < 256, so the column is widened to nchar(128). An existing
			// nchar(128) reports 256 and is left alone. A result of -1 means the table or column
			// was not found, and nothing is done.
			int oldWidth = GetFieldWidth(conn, tableName, fieldName);
			if (oldWidth != -1 && oldWidth < newWidth * 2)
			{
				SqlCommand cmd = new SqlCommand();
				// Table and column names cannot be SQL parameters, so they are formatted into the
				// statement text as given. Callers must pass valid identifiers. The column is
				// always converted to nchar, whatever its current type.
				cmd.CommandText = string.Format("ALTER TABLE {0} ALTER COLUMN {1} nchar({2})", tableName, fieldName, newWidth);
				cmd.Connection = conn;
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static int GetFieldWidth(SqlConnection conn, string tableName, string fieldName)
		{
			// col_length returns NULL when the table or column does not exist. This method turns
			// that into -1.
			string stmt = "SELECT col_length(@TableName,@FieldName)";
			SqlCommand cmd = new SqlCommand(stmt, conn);
			// A null name is sent as DBNull. col_length then returns NULL, and the method returns
			// -1.
			cmd.Parameters.AddWithValue("@TableName", (object)tableName ?? DBNull.Value);
			cmd.Parameters.AddWithValue("@FieldName", (object)fieldName ?? DBNull.Value);
			object result = cmd.ExecuteScalar();
			if (result != null && result != DBNull.Value)
				return Convert.ToInt32(result);
			return -1;
		}
//-------------------------------------------------------------------------------------
		private static void UpdateDeliveryQueueSubjectLength(SqlConnection conn)
		{
			// Here the limit is 255 bytes, not characters. A Subject column created as nchar(255)
			// by AddSubjectToDeliveryQueue reports 510 and is never converted. Only a column
			// narrower than 255 bytes becomes char(255).
			if (GetDeliveryQueueSubjectLength(conn) < 255)
			{
				SqlCommand cmd = new SqlCommand();
				cmd.CommandText = "ALTER TABLE DeliveryQueue ALTER COLUMN Subject char(255)";
				cmd.Connection = conn;
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static int GetDeliveryQueueSubjectLength(SqlConnection conn)
		{
			// Table and column are fixed, so no parameters are needed.
			string stmt = "SELECT col_length('DeliveryQueue','Subject')";
			SqlCommand cmd = new SqlCommand(stmt, conn);
			object result = cmd.ExecuteScalar();
			// When the Subject column is missing, col_length gives NULL and Convert.ToInt32 on
			// DBNull throws, so this must run only after the column exists.
			int currentValue = Convert.ToInt32(result);
			return currentValue;
		}
//-------------------------------------------------------------------------------------
		private static void AddPriorityToDeliveryQueue(SqlConnection conn)
		{
			// Column names are matched in any schema. A count of 0 triggers the ALTER followed by
			// the backfill.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DeliveryQueue' AND COLUMN_NAME='Priority'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				StringBuilder builder = new StringBuilder();
				// AppendLine adds a trailing newline, which T-SQL treats as whitespace.
				builder.AppendLine("ALTER TABLE DeliveryQueue ADD Priority int;");
				cmd.CommandText = builder.ToString();
				cmd.ExecuteNonQuery();

				// Rows already queued get Priority 3. The column has no DEFAULT, so rows inserted
				// later stay NULL unless the inserting code sets a value.
				string stmt = "UPDATE DeliveryQueue SET Priority=3";
				cmd.CommandText = stmt;
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddSubjectToDeliveryQueue(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DeliveryQueue' AND COLUMN_NAME='Subject'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				StringBuilder builder = new StringBuilder();
				// nchar(255) takes 510 bytes, which puts it above the 255-byte threshold used by
				// UpdateDeliveryQueueSubjectLength.
				builder.AppendLine("ALTER TABLE DeliveryQueue ADD Subject nchar(255);");
				cmd.CommandText = builder.ToString();
				cmd.ExecuteNonQuery();

				// nchar pads '' with spaces to the full 255 characters, so readers may need to
				// trim.
				string stmt = "UPDATE DeliveryQueue SET Subject=''";
				cmd.CommandText = stmt;
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddDeliveryIsSuspended(SqlConnection conn)
		{
			// Adds the flag to every ServerSettings row, not only the Default profile.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='DeliveryIsSuspended'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				StringBuilder builder = new StringBuilder();
				builder.AppendLine("ALTER TABLE ServerSettings ADD DeliveryIsSuspended bit;");
				cmd.CommandText = builder.ToString();
				cmd.ExecuteNonQuery();

				// Existing profiles start with delivery not suspended.
				string stmt = "UPDATE ServerSettings SET DeliveryIsSuspended=0";
				cmd.CommandText = stmt;
				cmd.ExecuteNonQuery();
			}
		}

//-------------------------------------------------------------------------------------
		private static void AddAllowPinging(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='AllowPinging'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				StringBuilder builder = new StringBuilder();
				builder.AppendLine("ALTER TABLE ServerSettings ADD AllowPinging bit;");
				cmd.CommandText = builder.ToString();
				cmd.ExecuteNonQuery();

				// Unlike most flags here, AllowPinging starts as 1, so existing profiles have it
				// switched on.
				string stmt = "UPDATE ServerSettings SET AllowPinging=1";
				cmd.CommandText = stmt;
				cmd.ExecuteNonQuery();
			}
		}

//-------------------------------------------------------------------------------------
		private static void AddOptimizedDelivery(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='OptimizedDelivery'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				StringBuilder builder = new StringBuilder();
				builder.AppendLine("ALTER TABLE ServerSettings ADD OptimizedDelivery bit;");
				cmd.CommandText = builder.ToString();
				cmd.ExecuteNonQuery();

				// OptimizedDelivery starts off for every existing profile.
				string stmt = "UPDATE ServerSettings SET OptimizedDelivery=0";
				cmd.CommandText = stmt;
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddCertificatesStuff(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='DisableSmtpStartTls'", conn);
			StringBuilder builder = new StringBuilder();
			// Builds a single UPDATE that assigns starting values only to the columns added in
			// this call. Each assignment except the last one ends with a comma.
			string stmt = "UPDATE ServerSettings SET ";
			// ColumnExists is checked separately for each column, so a partly upgraded table gets
			// only the columns it lacks.
			if (!ColumnExists(conn, "ServerSettings", "DisableSmtpStartTls"))
			{
				builder.AppendLine("ALTER TABLE ServerSettings ADD DisableSmtpStartTls bit;");
				stmt += "DisableSmtpStartTls=1,";
			}
			if (!ColumnExists(conn, "ServerSettings", "DisableSecSmtpStartTls"))
			{
				builder.AppendLine("ALTER TABLE ServerSettings ADD DisableSecSmtpStartTls bit;");
				stmt += "DisableSecSmtpStartTls=1,";
			}
			if (!ColumnExists(conn, "ServerSettings", "DisablePopStartTls"))
			{
				builder.AppendLine("ALTER TABLE ServerSettings ADD DisablePopStartTls bit;");
				stmt += "DisablePopStartTls=1,";
			}
			if (!ColumnExists(conn, "ServerSettings", "DisableImapStartTls"))
			{
				builder.AppendLine("ALTER TABLE ServerSettings ADD DisableImapStartTls bit;");
				stmt += "DisableImapStartTls=1,";
			}
			if (!ColumnExists(conn, "ServerSettings", "CertFileName"))
			{
				builder.AppendLine("ALTER TABLE ServerSettings ADD CertFileName nchar(255);");
				// The certificate file name, password and serial number start as empty nchar(255)
				// values.
				stmt += "CertFileName='',";
			}
			if (!ColumnExists(conn, "ServerSettings", "CertFilePassword"))
			{
				builder.AppendLine("ALTER TABLE ServerSettings ADD CertFilePassword nchar(255);");
				stmt += "CertFilePassword='',";
			}
			if (!ColumnExists(conn, "ServerSettings", "CertSerialNumber"))
			{
				builder.AppendLine("ALTER TABLE ServerSettings ADD CertSerialNumber nchar(255);");
				stmt += "CertSerialNumber='',";
			}
			if (!ColumnExists(conn, "ServerSettings", "UseStartTlsForDelivery"))
			{
				builder.AppendLine("ALTER TABLE ServerSettings ADD UseStartTlsForDelivery bit;");
				// This is the final assignment, so it has no trailing comma. When it is added, the
				// trimming below finds nothing to remove.
				stmt += "UseStartTlsForDelivery=0";
			}
			// Builder is non-empty only when at least one column was added. Every added column
			// also added an assignment, so the UPDATE cannot be the bare "UPDATE ServerSettings
			// SET ".
			if (builder.Length > 0)
			{
				// All missing ALTER statements run together in one batch separated by newlines.
				// The UPDATE goes in a later batch so it can see the new columns.
				cmd.CommandText = builder.ToString();
				cmd.ExecuteNonQuery();

				// Example: if only CertFileName and CertSerialNumber were missing, stmt is "UPDATE
				// ServerSettings SET CertFileName='',CertSerialNumber=''," and the final comma is
				// cut off here.
				if (stmt.EndsWith(","))
				{
					stmt = stmt.Substring(0, stmt.Length - 1);
				}
				cmd.CommandText = stmt;
				cmd.ExecuteNonQuery();
			}

			// The second group of secure-protocol columns is added without any UPDATE, so existing
			// rows hold NULL in them until settings are saved.
			StringBuilder builder2 = new StringBuilder();
			if (!ColumnExists(conn, "ServerSettings", "DisableSecureSmtp"))
			{
				builder2.AppendLine("ALTER TABLE ServerSettings ADD DisableSecureSmtp bit; ");
			}
			if (!ColumnExists(conn, "ServerSettings", "LogSecureSmtp"))
			{
				builder2.AppendLine("ALTER TABLE ServerSettings ADD LogSecureSmtp bit; ");
			}
			if (!ColumnExists(conn, "ServerSettings", "DisableSecurePop"))
			{
				builder2.AppendLine("ALTER TABLE ServerSettings ADD DisableSecurePop bit; ");
			}
			if (!ColumnExists(conn, "ServerSettings", "LogSecurePop"))
			{
				builder2.AppendLine("ALTER TABLE ServerSettings ADD LogSecurePop bit; ");
			}
			if (!ColumnExists(conn, "ServerSettings", "SecurePopPort"))
			{
				builder2.AppendLine("ALTER TABLE ServerSettings ADD SecurePopPort int; ");
			}
			if (!ColumnExists(conn, "ServerSettings", "DisableSecureImap"))
			{
				builder2.AppendLine("ALTER TABLE ServerSettings ADD DisableSecureImap bit; ");
			}
			if (!ColumnExists(conn, "ServerSettings", "LogSecureImap"))
			{
				builder2.AppendLine("ALTER TABLE ServerSettings ADD LogSecureImap bit; ");
			}
			// Trim removes the newlines that AppendLine adds. An empty result means every column
			// already existed, and no command is sent.
			if (builder2.ToString().Trim() != "")
			{
				cmd.CommandText = builder2.ToString().Trim();
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddSpamAssassinToStats(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Stats' AND COLUMN_NAME='SpamAssassin'", conn);
			// Existing statistics rows get 0 rather than NULL in the new counter.
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE Stats ADD SpamAssassin int";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE Stats SET SpamAssassin=0";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddSpamAssassinStuff(SqlConnection conn)
		{
			// Counts tables named SpamAssassin. The CREATE and seed INSERT happen only when the
			// count is 0.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='SpamAssassin'",conn);
			var RecCount = System.Convert.ToInt32(cmd.ExecuteScalar());
			if ( RecCount == 0 )
				{
				cmd.CommandText = "CREATE TABLE [dbo].SpamAssassin( RecNo int IDENTITY(1,1) NOT NULL, ProfileName nchar(32), Enabled bit, Server char(255), Port int, RejectSpamAction int);";
				cmd.ExecuteNonQuery();
				// Seeds one Default row that is disabled, pointing at localhost port 783 with
				// RejectSpamAction 0.
				cmd.CommandText = "INSERT INTO SpamAssassin (ProfileName,Enabled,Server,Port,RejectSpamAction) VALUES ('Default',0,'localhost',783,0)";
				cmd.ExecuteNonQuery();
				}
		}
//-------------------------------------------------------------------------------------
		private static void AddEnableAllowedOnlyAddresses(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='EnableAllowedOnlyAddresses'", conn);
			// Existing profiles start with the allowed-only address restriction off.
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD EnableAllowedOnlyAddresses bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET EnableAllowedOnlyAddresses=0";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddWebStuff(SqlConnection conn)
		{
			// Only DisableWeb is checked, so the three web columns are treated as a unit. If
			// DisableWeb exists, LogWeb and WebPort are neither added nor reset here.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='DisableWeb'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD DisableWeb bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE ServerSettings ADD LogWeb bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "ALTER TABLE ServerSettings ADD WebPort int";
				cmd.ExecuteNonQuery();
				// Existing profiles start with the web service disabled, web logging off and port
				// 80.
				cmd.CommandText = "UPDATE ServerSettings SET DisableWeb=1,LogWeb=0,WebPort=80";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddSmtpReceiveMethod(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SmtpReceiveMethod'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD SmtpReceiveMethod int";
				cmd.ExecuteNonQuery();
				// Existing profiles get receive method 0.
				cmd.CommandText = "UPDATE ServerSettings SET SmtpReceiveMethod=0";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddCheckReceivedHeaders(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='CheckReceivedHeaders'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD CheckReceivedHeaders bit";
				cmd.ExecuteNonQuery();
				// Received-header checking starts off for existing profiles.
				cmd.CommandText = "UPDATE ServerSettings SET CheckReceivedHeaders=0";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddBounceOnlyToLocals(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='BounceOnlyToLocalUsers'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD BounceOnlyToLocalUsers bit";
				cmd.ExecuteNonQuery();
				// BounceOnlyToLocalUsers starts at 0 for every existing profile.
				cmd.CommandText = "UPDATE ServerSettings SET BounceOnlyToLocalUsers=0";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddProcessingStarted(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DeliveryQueue' AND COLUMN_NAME='ProcessingStarted'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				// No backfill follows, so queued rows keep NULL until the processing code sets a
				// time.
				cmd.CommandText = "ALTER TABLE DeliveryQueue ADD ProcessingStarted datetime";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddReturnPath(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DeliveryQueue' AND COLUMN_NAME='ReturnPath'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				// ReturnPath is char, not nchar, so its 255 bytes hold 255 characters. The ''
				// stored below is padded with spaces to that width.
				cmd.CommandText = "ALTER TABLE DeliveryQueue ADD ReturnPath char(255)";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE DeliveryQueue SET ReturnPath=''";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddCheckMainExchanger(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Mailbags' AND COLUMN_NAME='CheckMainExchanger'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				// Existing mailbags start with CheckMainExchanger off.
				cmd.CommandText = "ALTER TABLE Mailbags ADD CheckMainExchanger bit";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE Mailbags SET CheckMainExchanger=0";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddMailbagActive(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Mailbags' AND COLUMN_NAME='Active'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE Mailbags ADD Active bit";
				cmd.ExecuteNonQuery();
				// Existing mailbags are set to active so that the upgrade does not switch them
				// off.
				cmd.CommandText = "UPDATE Mailbags SET Active=1";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddMailbagAntiSpam(SqlConnection conn)
		{
			// The guard tests only GlobalTextFilters, and the nine filter columns below are added
			// only when it is missing. The same pattern is used for DomainGroups and Users.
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
				// One UPDATE zeroes all nine filter settings for every existing mailbag.
				cmd.CommandText = "UPDATE Mailbags SET GlobalTextFilters=0,GlobalAttachmentFilters=0,ClamAntivirus=0,SPF=0,Greylisting=0,ReversePtr=0,Dnsbl=0,AddressVerification=0,GeoIp=0";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddTrustedSendersEnabled(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='TrustedSendersEnabled'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD TrustedSendersEnabled bit";
				cmd.ExecuteNonQuery();
				// Trusted senders start disabled for existing profiles.
				cmd.CommandText = "UPDATE ServerSettings SET TrustedSendersEnabled=0";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddTrustedSenders(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='TrustedSenders'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				// Holds the trusted-sender list as a single char(1024) value per profile, starting
				// as empty.
				cmd.CommandText = "ALTER TABLE ServerSettings ADD TrustedSenders char(1024)";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET TrustedSenders=''";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddDomainGroupAntiSpam(SqlConnection conn)
		{
			// Uses the same nine-column filter set as Mailbags, here for DomainGroups.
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
//-------------------------------------------------------------------------------------
		private static void AddIndividualAntiSpam(SqlConnection conn)
		{
			// Uses the same nine-column filter set again, here for each row in Users.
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
//-------------------------------------------------------------------------------------
		private static void AddAntivirusAndBannedHostsStats(SqlConnection conn)
		{
			// The AntiVirus column alone decides whether all five statistics columns are added.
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
				// Four of the five new counters are set to 0. TotalLocalDelivery is not in this
				// UPDATE, so existing rows keep NULL in it.
				cmd.CommandText = "UPDATE Stats SET AntiVirus=0,BannedHosts=0,OtherErrors=0,TotalBounced=0";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void RenameDayInStats(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Stats' AND COLUMN_NAME='Day'", conn);
			// The test is inverted compared with the add methods: the rename runs only while the
			// old Day column still exists. After the rename the count is 0, so a repeat call does
			// nothing.
			if (Convert.ToInt32(cmd.ExecuteScalar()) != 0)
			{
				// sp_rename with the COLUMN type renames Stats.Day to StartDateTime in place and
				// keeps its data.
				cmd.CommandText = "EXEC SP_RENAME 'Stats.Day', 'StartDateTime', 'COLUMN'";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddBufferedImap(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='BufferedImap'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD BufferedImap bit";
				cmd.ExecuteNonQuery();
				// Buffered IMAP starts off for every existing profile.
				cmd.CommandText = "UPDATE ServerSettings SET BufferedImap=0";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddPtrExceptions(SqlConnection conn)
		{
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='PtrExceptions'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				// PtrExceptions is a char(1024) list per profile, starting as empty.
				cmd.CommandText = "ALTER TABLE ServerSettings ADD PtrExceptions char(1024)";
				cmd.ExecuteNonQuery();
				cmd.CommandText = "UPDATE ServerSettings SET PtrExceptions=''";
				cmd.ExecuteNonQuery();
			}
		}
//-------------------------------------------------------------------------------------
		private static void AddUseArchiver(SqlConnection conn)
		{
			// This column must exist before AdjustArchiver runs, because GetArchiverActiveSQL
			// selects it and the SELECT fails without it.
			SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='UseArchiver'", conn);
			if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
			{
				cmd.CommandText = "ALTER TABLE ServerSettings ADD UseArchiver bit";
				cmd.ExecuteNonQuery();
				// Existing profiles start with the archiver off, so a new Archiver row created
				// afterwards gets WriteToFiles 0.
				cmd.CommandText = "UPDATE ServerSettings SET UseArchiver=0";
				cmd.ExecuteNonQuery();
			}
		}
	}
}
