/*
 * Brings an existing SQL Server mail-server database up to the current schema in place. One
 * connection is opened and passed to a long, fixed sequence of helper methods in the rest of the
 * partial class, interleaved with inline steps. Each inline step looks in INFORMATION_SCHEMA,
 * either through ColumnExists or a direct Count(*) query, and only when a column or table is
 * missing does it add it and fill default values for existing rows. Later steps rely on columns
 * and tables that earlier steps create, so the order of calls matters. There is no transaction:
 * statements commit as they run, and the connection is closed in a finally block whether the run
 * finishes or throws.
 */
using System;
using System.Data.SqlClient;

namespace Galranex.MailServer.Db
{
	public partial class DbUtils
	{
		#region SQLSERVER stuff
		/// <summary>
		/// Upgrades the schema of the database named by connString, which must already hold the
		/// base tables that the ALTER statements name, such as Users, ServerSettings, MailboxData,
		/// Stats and DomainGroups. Nothing is returned. Any SQL error goes to the caller after the
		/// connection is closed. Because every inline step is guarded by an existence or width
		/// check, calling this again on an upgraded database skips those steps.
		/// </summary>
		public static void CatchUp(string connString)
		{
		    SqlConnection conn = new SqlConnection(connString);
		    // Open sits before the try, so if it throws, the exception goes straight to the caller
		    // and the finally block is never entered.
		    conn.Open();
		    try
		    {
				// These helpers run first, one after another, on the same open connection and
				// before any of the inline column checks below. An exception in any one of them
				// stops the whole run.
				AddDKIMToMailbagsSQL(conn);
				AddNewWebInterfaceFoldersSQL(conn);
				AddCalendarIdSQL(conn);
				AddNoReplySQL(conn);
				AddSpamAssassinRejectActionSQL(conn);
				CreateWebAdminsTableSql(conn);
				CreateGreetingsTableSQL(conn);
				AddMinReceivedFieldsSQL(conn);
				UpdateSmartServerTableSql(conn);
				CreateAbuseIPDBTablesSQL(conn);
				AdjustAbuseBlacklistDatabaseSQL(conn);
				CreateDMARCSettingsTableSql(conn);
				FixDomainGroupCertificates(conn);
				FixDeliveryQueueSQL(conn);

				// A single command object serves most inline steps. Each step overwrites
				// CommandText before executing, so a step never sees the SQL of the step before
				// it.
				SqlCommand cmd = new SqlCommand {Connection = conn};
				AddCertTable(conn);
				AddGeoIpCacheTable(conn);
				AddIPBindingTable(conn);
				AddLoginTokensTable(conn);

				// The usual pattern: ALTER adds a nullable column, which leaves NULL in every
				// existing row, and the UPDATE then writes a default. The two statements run as
				// separate batches, because SQL Server compiles a batch as a whole and rejects a
				// reference to a column that an ALTER in the same batch has only just added.
				if(!ColumnExists(conn, "GreylistingSettings", "VariableIP"))
				{
				    cmd.CommandText = @"ALTER TABLE GreylistingSettings ADD VariableIP bit";
				    cmd.ExecuteNonQuery();

				    // The UPDATE has no WHERE clause, so every row gets the default. The guard
				    // tests only whether the column exists, so once the ALTER has run, a later
				    // call skips this UPDATE as well.
				    cmd.CommandText = @"UPDATE GreylistingSettings SET VariableIP=0";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "SecureOnlySmtp"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD SecureOnlySmtp bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET SecureOnlySmtp=0";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "SecureOnlyDelivery"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD SecureOnlyDelivery bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET SecureOnlyDelivery=0";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "NoEventLog"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD NoEventLog bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET NoEventLog=0";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "Users", "MD5Secret"))
				{
				    // nchar is fixed-length, so the empty string written below is stored padded
				    // with spaces to 64 characters rather than as NULL.
				    cmd.CommandText = @"ALTER TABLE Users ADD MD5Secret nchar(64)";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE Users SET MD5Secret=''";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "EnableAPOP"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD EnableAPOP bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET EnableAPOP=0";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "EnableSMTPCramMD5"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD EnableSmtpCramMD5 bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET EnableSmtpCramMD5=0";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "EnableImapCramMD5"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD EnableImapCramMD5 bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET EnableImapCramMD5=0";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "EnableMD5"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD EnableMD5 bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET EnableMD5=0";
				    cmd.ExecuteNonQuery();
				}

				// The token column is filled with '' here, before the LoginExpires step that
				// follows reads it.
				if(!ColumnExists(conn, "Users", "LoginToken"))
				{
				    cmd.CommandText = @"ALTER TABLE Users ADD LoginToken nchar(40)";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE Users SET LoginToken=''";
				    cmd.ExecuteNonQuery();
				}

                if (!ColumnExists(conn, "Users", "LoginExpires"))
                {
                    // Added without a default. Only the rows selected below get a value, and every
                    // other row keeps NULL.
                    cmd.CommandText = @"ALTER TABLE Users ADD LoginExpires datetime";
                    cmd.ExecuteNonQuery();

                    // SQL Server ignores trailing spaces when it compares strings, so an nchar(40)
                    // token padded with spaces equals '' and those rows are skipped. For example,
                    // when LoginToken was created by the step just above, every token is still
                    // blank, no row matches, and all expiries stay NULL.
                    var sql = "UPDATE Users SET LoginExpires=@LoginExpires WHERE LoginToken<>''";
                    var cmdExpiry = new SqlCommand(sql, conn);
                    // The expiry is the local clock of the machine running this code plus 15 days.
                    // A run at noon on day D stamps noon on D+15 into every row that already holds
                    // a token. AddWithValue infers the parameter type from the DateTime value.
                    cmdExpiry.Parameters.AddWithValue("@LoginExpires", DateTime.Now.AddDays(15));
                    cmdExpiry.ExecuteNonQuery();
                }

                if (!ColumnExists(conn, "Users", "LoginName"))
                {
                    cmd.CommandText = @"ALTER TABLE Users ADD LoginName nchar(120)";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = @"UPDATE Users SET LoginName=''";
                    cmd.ExecuteNonQuery();
                }

                // The three Stats counters are added one at a time and each starts at 0 for every
                // existing Stats row.
                if (!ColumnExists(conn, "Stats", "WebSessions"))
                {
                    cmd.CommandText = @"ALTER TABLE Stats ADD WebSessions int";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = @"UPDATE Stats SET WebSessions=0";
                    cmd.ExecuteNonQuery();
                }

                if (!ColumnExists(conn, "Stats", "AbuseIPDB"))
                {
                    cmd.CommandText = @"ALTER TABLE Stats ADD AbuseIPDB int";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = @"UPDATE Stats SET AbuseIPDB=0";
                    cmd.ExecuteNonQuery();
                }

                if (!ColumnExists(conn, "Stats", "AbuseSubmissions"))
                {
                    cmd.CommandText = @"ALTER TABLE Stats ADD AbuseSubmissions int";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = @"UPDATE Stats SET AbuseSubmissions=0";
                    cmd.ExecuteNonQuery();
                }

                if (!ColumnExists(conn, "ServerSettings", "UdpLink"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD UdpLink int";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET UdpLink=15500";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "NoStartTls"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD NoStartTls text";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET NoStartTls=''";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "WebSessionLength"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD WebSessionLength int";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET WebSessionLength=30";
				    cmd.ExecuteNonQuery();
				}
				
				// SecureWebPort stands guard for a group of three columns. If it exists,
				// EnableSecureWeb and UseSeparateLogs are not checked or added. If it is missing,
				// all three are added and then filled by one UPDATE.
				if(!ColumnExists(conn, "ServerSettings", "SecureWebPort"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD SecureWebPort int";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD EnableSecureWeb bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD UseSeparateLogs bit";
				    cmd.ExecuteNonQuery();

				    // 443 is the standard HTTPS port. Both new flags start off.
				    cmd.CommandText = @"UPDATE ServerSettings SET SecureWebPort=443,EnableSecureWeb=0,UseSeparateLogs=0";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "WebPort"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD WebPort int";
				    cmd.ExecuteNonQuery();

				    // 80 is the standard HTTP port, the plain counterpart of the SecureWebPort
				    // default above.
				    cmd.CommandText = @"UPDATE ServerSettings SET WebPort=80";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "DisableWeb"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD DisableWeb bit";
				    cmd.ExecuteNonQuery();

				    // Unlike most flags in this method, this one starts at 1, so an upgraded
				    // database has DisableWeb set.
				    cmd.CommandText = @"UPDATE ServerSettings SET DisableWeb=1";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "LogWeb"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD LogWeb bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET LogWeb=0";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "Users", "ForwardMailFrom"))
				{
				    cmd.CommandText = @"ALTER TABLE Users ADD ForwardMailFrom bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE Users SET ForwardMailFrom=0";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "GeolocationAPIKey"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD GeolocationAPIKey nchar(128)";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET GeolocationAPIKey=''";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "GeolocationSecure"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD GeolocationSecure bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET GeolocationSecure=0";
				    cmd.ExecuteNonQuery();
				}

                if (!ColumnExists(conn, "ServerSettings", "ShowFailedPasswords"))
                {
                    cmd.CommandText = @"ALTER TABLE ServerSettings ADD ShowFailedPasswords bit";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = @"UPDATE ServerSettings SET ShowFailedPasswords=0";
                    cmd.ExecuteNonQuery();
                }

                if (!ColumnExists(conn, "Domains", "RsaSha"))
				{
				    cmd.CommandText = @"ALTER TABLE Domains ADD RsaSha nchar(24)";
				    cmd.ExecuteNonQuery();

				    // The value is the DKIM signing algorithm tag rsa-sha256, padded with spaces
				    // to the nchar(24) width.
				    cmd.CommandText = @"UPDATE Domains SET RsaSha='rsa-sha256'";
				    cmd.ExecuteNonQuery();
				}

				// The MaxSize and DeliverProcessed steps below alter the SpamAssassin table, so
				// that table has to exist by the time they run.
				AdjustDKIMSql(conn);
				AddSpamAssassinStuff(conn);
				AddSpamAssassinToStats(conn);

				if(!ColumnExists(conn, "SpamAssassin", "MaxSize"))
				{
				    cmd.CommandText = @"ALTER TABLE SpamAssassin ADD MaxSize int";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE SpamAssassin SET MaxSize=500";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "SpamAssassin", "DeliverProcessed"))
				{
				    cmd.CommandText = @"ALTER TABLE SpamAssassin ADD DeliverProcessed bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE SpamAssassin SET DeliverProcessed=0";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "UseSoundex"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD UseSoundex bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET UseSoundex=0";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "MailboxData", "SXFromAddr"))
				{
				    // Both SX columns start at nchar(64). UpdateFieldWidth near the end of the
				    // method widens them to 256, so on a first upgrade they are created narrow and
				    // widened within the same run.
				    cmd.CommandText = @"ALTER TABLE MailboxData ADD SXFromAddr nchar(64)";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE MailboxData SET SXFromAddr=''";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "MailboxData", "SXSubject"))
				{
				    cmd.CommandText = @"ALTER TABLE MailboxData ADD [SXSubject] nchar(64)";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE MailboxData SET SXSubject=''";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "MailboxData", "Data"))
				{
				    // Image is a binary large-object type. The UPDATE stores an empty value in
				    // every existing row instead of leaving NULL.
				    cmd.CommandText = @"ALTER TABLE MailboxData ADD [Data] Image";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE MailboxData SET Data=''";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "UseMXService"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD UseMXService bit";
				    cmd.ExecuteNonQuery();

				    // Starts at 1, so existing installations get UseMXService set.
				    cmd.CommandText = @"UPDATE ServerSettings SET UseMXService=1";
				    cmd.ExecuteNonQuery();
				}

				// ImapLoginDisabled guards four columns that are added together and all set to 0
				// in one UPDATE. OnlySecureSmtp here is a separate column from the SecureOnlySmtp
				// added earlier.
				if(!ColumnExists(conn, "ServerSettings", "ImapLoginDisabled"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD ImapLoginDisabled bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD SmtpNoRelayOnPrimary bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD OnlySecureSmtp bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD OnlySecurePop3 bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET ImapLoginDisabled=0,SmtpNoRelayOnPrimary=0,OnlySecureSmtp=0,OnlySecurePop3=0";
				    cmd.ExecuteNonQuery();
				}

				// OutTls1 guards six in/out TLS flags, all set to 1. The TLS 1.3 pair is handled
				// by its own guard just below, so a database that already has the first six still
				// receives the 1.3 columns.
				if(!ColumnExists(conn, "ServerSettings", "OutTls1"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD OutTls1 bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD OutTls11 bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD OutTls12 bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD InTls1 bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD InTls11 bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD InTls12 bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET OutTls1=1,OutTls11=1,OutTls12=1,InTls1=1,InTls11=1,InTls12=1";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "InTls13"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD InTls13 bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD OutTls13 bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET InTls13=1,OutTls13=1";
				    cmd.ExecuteNonQuery();
				}
				
				if(!ColumnExists(conn, "ServerSettings", "ImapIdleTimeout"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD ImapIdleTimeout int";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET ImapIdleTimeout=30";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "EnableSecureSmtp"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD EnableSecureSmtp bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET EnableSecureSmtp=0";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "SecureSmtpPort"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD SecureSmtpPort int";
				    cmd.ExecuteNonQuery();

				    // 465, 995 and 993 in this step and the two below are the standard
				    // implicit-TLS ports for SMTP, POP3 and IMAP. Each port column has its own
				    // guard, separate from its Enable flag.
				    cmd.CommandText = @"UPDATE ServerSettings SET SecureSmtpPort=465";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "EnableSecurePop3"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD EnableSecurePop3 bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET EnableSecurePop3=0";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "SecurePop3Port"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD SecurePop3Port int";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET SecurePop3Port=995";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "EnableSecureImap"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD EnableSecureImap bit";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET EnableSecureImap=0";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "ServerSettings", "SecureImapPort"))
				{
				    cmd.CommandText = @"ALTER TABLE ServerSettings ADD SecureImapPort int";
				    cmd.ExecuteNonQuery();

				    cmd.CommandText = @"UPDATE ServerSettings SET SecureImapPort=993";
				    cmd.ExecuteNonQuery();
				}

				// From here on the existence test is inlined as a Count(*) over INFORMATION_SCHEMA
				// rather than a ColumnExists call. A count of 0 means missing. Count(*) always
				// returns one row, so Convert.ToInt32 gets a number and never null.
				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='AutoresponderEnabled'";
				int nCol = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCol == 0)
				{
					// The five autoresponder columns are added only when AutoresponderEnabled is
					// missing. They are created together and then filled by one UPDATE.
					cmd.CommandText = @"ALTER TABLE Users ADD AutoresponderEnabled bit";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD AutoresponderSubject nchar(128)";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD AutoresponderBody ntext";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD AutoresponderEncoding int";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD AutoresponderCharset char(32)";
					cmd.ExecuteNonQuery();
					// Every existing user gets the autoresponder switched off, with a stock
					// subject and body, encoding 0 and charset us-ascii.
					cmd.CommandText = @"UPDATE Users SET AutoresponderEnabled=0, AutoresponderSubject='Automated Response', AutoresponderBody='Your message has arrived.  We will reply as soon as we can', AutoresponderEncoding=0, AutoresponderCharset='us-ascii'";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='SmartServer'";
				nCol = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCol == 0)
				{
					// A new table starts with one row named Default. Because RecNo is
					// IDENTITY(1,1), that first row gets RecNo 1 in a freshly created table.
					cmd.CommandText = @"CREATE TABLE [dbo].SmartServer(" +
						" RecNo int IDENTITY(1,1) NOT NULL, " +
						" ProfileName nchar(32), " +
						" Host char(128), " +
						" Port int, " +
						" UserName char(64), " +
						" Password char(64), " +
						" AlwaysSmartServer bit, " +
						" HoverSmartServer bit, " +
						" SmartServerDomains text);";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"INSERT INTO SmartServer (ProfileName,Host,Port,UserName,Password,AlwaysSmartServer,HoverSmartServer,SmartServerDomains) VALUES ('Default','',25,'','',0,0,'')";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='TextFilters'";
				nCol = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCol == 0)
				{
					cmd.CommandText = @"CREATE TABLE [dbo].TextFilters(" +
						" RecNo int IDENTITY(1,1) NOT NULL, " +
						" ProfileName nchar(32), " +
						" Disabled bit, " +
						" CaseSensitive bit, " +
						" ScanMessageBodies bit, " +
						" IncomingOnly bit, " +
						" NoBlankSubjects bit, " +
						" Data text);";
					cmd.ExecuteNonQuery();
					// The Default text filter profile is stored disabled (Disabled=1) and set to
					// incoming only.
					cmd.CommandText = @"INSERT INTO TextFilters (ProfileName,Disabled,CaseSensitive,ScanMessageBodies,IncomingOnly,NoBlankSubjects,Data) VALUES ('Default',1,0,0,1,0,'')";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AttFilters'";
				nCol = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCol == 0)
				{
					cmd.CommandText = @"CREATE TABLE [dbo].AttFilters(" +
						" RecNo int IDENTITY(1,1) NOT NULL, " +
						" ProfileName nchar(32), " +
						" Disabled bit, " +
						" Action int, " +
						" AttRemovedText nchar(512), " +
						" IncomingOnly bit, " +
						" Data text);";
					cmd.ExecuteNonQuery();
					// The stored AttRemovedText keeps the literal {0} placeholder as part of the
					// text.
					cmd.CommandText = @"INSERT INTO AttFilters (ProfileName,Disabled,Action,AttRemovedText,IncomingOnly,Data) VALUES ('Default',1,0,'Attachment {0} has been removed by GalraNex Mail Server',0,'')";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='WhiteList'";
				nCol = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCol == 0)
				{
					cmd.CommandText = @"ALTER TABLE Users ADD WhiteList text;";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"UPDATE Users SET WhiteList=''";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='XEnvelope'";
				nCol = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCol == 0)
				{
					cmd.CommandText = @"ALTER TABLE ServerSettings ADD XEnvelope bit;";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"UPDATE ServerSettings SET XEnvelope=0";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='HidePasswords'";
				int nHidePasswords = Convert.ToInt32(cmd.ExecuteScalar());
				if (nHidePasswords == 0)
				{
					cmd.CommandText = @"ALTER TABLE ServerSettings ADD HidePasswords bit;";
					cmd.ExecuteNonQuery();
					// Starts at 1, so HidePasswords is on for an upgraded database.
					cmd.CommandText = @"UPDATE ServerSettings SET HidePasswords=1";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='MailboxData' AND COLUMN_NAME='Subject'";
				int nMailboxSubject = Convert.ToInt32(cmd.ExecuteScalar());
				if (nMailboxSubject == 0)
				{
					// Subject and FromAddr get no UPDATE, so existing MailboxData rows keep NULL
					// in both.
					cmd.CommandText = @"ALTER TABLE MailboxData ADD Subject nchar(256)";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE MailboxData ADD FromAddr nchar(64)";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='ProviderUserKey'";
				int nProviderUserKey = Convert.ToInt32(cmd.ExecuteScalar());
				if (nProviderUserKey == 0)
				{
					cmd.CommandText = @"ALTER TABLE Users ADD ProviderUserKey char(36)";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD LastActivityDate datetime";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD LastPasswordChangedDate datetime";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD CreationDate datetime";
					cmd.ExecuteNonQuery();
					// One parameter supplies the same timestamp to all three date columns, so
					// every existing user gets identical creation, activity and password-change
					// times.
					string sSql = "UPDATE Users SET LastActivityDate=@DateTimeNow, LastPasswordChangedDate=@DateTimeNow, CreationDate=@DateTimeNow";
					SqlCommand cmdNow = new SqlCommand(sSql, conn);
					cmdNow.Parameters.Add(new SqlParameter("@DateTimeNow", DateTime.Now));
					cmdNow.ExecuteNonQuery();
					// Runs only in the branch that has just created ProviderUserKey, so it is
					// called on the one upgrade that adds the column and never on later runs.
					UpdateWebProviderUserKeys(conn);
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='AlternateEmail'";
				int nAlternateEmail = Convert.ToInt32(cmd.ExecuteScalar());
				if (nAlternateEmail == 0)
				{
					// RealName is not listed in the UPDATE below, so existing users keep NULL
					// there. Its char(128) width is what the RealName widening step further down
					// looks for.
					cmd.CommandText = @"ALTER TABLE Users ADD RealName char(128)";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD AlternateEmail char(128)";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD PageSize int";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD DefaultCharset char(64)";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD DefaultEncoding int";
					cmd.ExecuteNonQuery();
					// A fresh command with no parameters. It behaves the same as reusing cmd,
					// because the statement is complete SQL text.
					string sSql = "UPDATE Users SET AlternateEmail='', PageSize=25, DefaultCharset='us-ascii', DefaultEncoding=0";
					SqlCommand cmdNow = new SqlCommand(sSql, conn);
					cmdNow.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='UseIFrame'";
				int nUseIframe = Convert.ToInt32(cmd.ExecuteScalar());
				if (nUseIframe == 0)
				{
					cmd.CommandText = @"ALTER TABLE Users ADD UseIFrame bit";
					cmd.ExecuteNonQuery();
					string sSql = "UPDATE Users SET UseIFrame=0";
					SqlCommand cmdNow = new SqlCommand(sSql, conn);
					cmdNow.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='UseTrashFolder'";
				int nUseTrashFolder = Convert.ToInt32(cmd.ExecuteScalar());
				if (nUseTrashFolder == 0)
				{
					cmd.CommandText = @"ALTER TABLE Users ADD UseTrashFolder bit";
					cmd.ExecuteNonQuery();
					string sSql = "UPDATE Users SET UseTrashFolder=1";
					SqlCommand cmdNow = new SqlCommand(sSql, conn);
					cmdNow.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='DisplayMsgCount'";
				int nDisplayMsgCount = Convert.ToInt32(cmd.ExecuteScalar());
				if (nDisplayMsgCount == 0)
				{
					cmd.CommandText = @"ALTER TABLE Users ADD DisplayMsgCount bit";
					cmd.ExecuteNonQuery();
					string sSql = "UPDATE Users SET DisplayMsgCount=0";
					SqlCommand cmdNow = new SqlCommand(sSql, conn);
					cmdNow.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='IpHome'";
				int nIpHome = Convert.ToInt32(cmd.ExecuteScalar());
				if (nIpHome == 0)
				{
					cmd.CommandText = @"ALTER TABLE ServerSettings ADD IpHome char(64)";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE ServerSettings ADD BindIp char(64)";
					cmd.ExecuteNonQuery();
					// The defaults are the literal strings All Available and Any Available, stored
					// as text in char(64) columns.
					string sSql = "UPDATE ServerSettings SET IpHome='All Available',BindIp='Any Available'";
					SqlCommand cmdNow = new SqlCommand(sSql, conn);
					cmdNow.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DomainGroups' AND COLUMN_NAME='CatchAllAccount'";
				int nCaaAccount = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCaaAccount == 0)
				{
					cmd.CommandText = @"ALTER TABLE DomainGroups ADD CatchAllAccount char(32)";
					cmd.ExecuteNonQuery();
					string sSql = "UPDATE DomainGroups SET CatchAllAccount=''";
					SqlCommand cmdNow = new SqlCommand(sSql, conn);
					cmdNow.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='DefaultUser'";
				int nDefUser = Convert.ToInt32(cmd.ExecuteScalar());
				if (nDefUser == 0)
				{
					// Mirrors a set of per-user columns for the default profile. Its
					// AutoResponderHours and SpamFolder columns are added by later steps in this
					// method, which alter this table and so need it to exist first.
					cmd.CommandText = @"CREATE TABLE [dbo].DefaultUser(" +
						" RecNo int IDENTITY(1,1) NOT NULL, " +
						" ProfileName nchar(32), " +
						" MailboxSize int," +
						" NoPop3 bit," +
						" NoWeb bit," +
						" NoImap bit," +
						" NoRss bit," +
						" AutoresponderEnabled bit," +
						" AutoresponderSubject nchar(128)," +
						" AutoresponderBody ntext," +
						" AutoresponderEncoding int," +
						" AutoresponderCharset char(32)," +
						" PageSize int," +
						" DefaultCharset char(32)," +
						" DefaultEncoding int," +
						" UseIFrame bit," +
						" UseTrashFolder bit," +
						" DisplayMsgCount bit);";
					cmd.ExecuteNonQuery();
					// Values map in order onto the 17 listed columns: MailboxSize 0, NoPop3 0,
					// NoWeb 0, NoImap 0, NoRss 1, autoresponder off with the stock text, encoding
					// 0 and us-ascii, PageSize 25, DefaultCharset us-ascii, DefaultEncoding 0,
					// UseIFrame 0, UseTrashFolder 1, DisplayMsgCount 0.
					cmd.CommandText = @"INSERT INTO DefaultUser (" +
						"ProfileName,MailboxSize,NoPop3,NoWeb,NoImap,NoRss," +
						"AutoresponderEnabled,AutoresponderSubject,AutoresponderBody,AutoresponderEncoding,AutoresponderCharset," +
						"PageSize,DefaultCharset,DefaultEncoding,UseIFrame,UseTrashFolder,DisplayMsgCount) VALUES " +
						"('Default',0,0,0,0,1,0,'Automated Response','Your message has arrived.  We will reply as soon as we can.',0,'us-ascii',25,'us-ascii',0,0,1,0)";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='DefaultMailbag'";
				int nDefMailbag = Convert.ToInt32(cmd.ExecuteScalar());
				if (nDefMailbag == 0)
				{
					cmd.CommandText = @"CREATE TABLE [dbo].DefaultMailbag(" +
						" RecNo int IDENTITY(1,1) NOT NULL, " +
						" ProfileName nchar(32), " +
						" RelayPort int," +
						" Suspended bit," +
						" NumberOfAttempts int," +
						" IntervalBetweenAttempts int);";
					cmd.ExecuteNonQuery();
					// The Default mailbag row is created with RelayPort 25, not suspended, 50
					// attempts and an interval value of 60.
					cmd.CommandText = @"INSERT INTO DefaultMailbag (ProfileName,RelayPort,Suspended,NumberOfAttempts,IntervalBetweenAttempts) VALUES ('Default',25,0,50,60)";
					cmd.ExecuteNonQuery();
				}

				// By this point both Users.PageSize and the DefaultUser table with its PageSize
				// column have been put in place by the steps above.
				AdjustPageSizeSQL(conn);

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='Contacts'";
				int nContacts = Convert.ToInt32(cmd.ExecuteScalar());
				if (nContacts == 0)
				{
					cmd.CommandText = @"CREATE TABLE [dbo].Contacts(" +
						" RecNo int IDENTITY(1,1) NOT NULL, " +
						" UserNo int," +
						" Name nchar(256), " +
						" Shortcut nchar(32)," +
						" Email char(256));";
					cmd.ExecuteNonQuery();
				}

				// The widening is one-way and repeats nothing. For example, a width of 128 is
				// altered to char(255); on the next run the helper reports 255, which is not below
				// 255, so the step is skipped.
				int nFromAddrLen = GetFromAddrLen(conn);
				if (nFromAddrLen < 255)
				{
					cmd.CommandText = @"ALTER TABLE DeliveryQueue ALTER COLUMN FromAddress char(255)";
					cmd.ExecuteNonQuery();
				}

				// Same rule for AddressValidationCache.Address: any width below 255 is raised to
				// char(255), and 255 or more is left alone.
				int nAddrLen = GetAddrLen(conn);
				if (nAddrLen < 255)
				{
					cmd.CommandText = @"ALTER TABLE AddressValidationCache ALTER COLUMN Address char(255)";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='SmtpPopTimeout'";
				int nTimeout = Convert.ToInt32(cmd.ExecuteScalar());
				if (nTimeout == 0)
				{
					cmd.CommandText = @"ALTER TABLE ServerSettings ADD SmtpPopTimeout int";
					cmd.ExecuteNonQuery();
					string sSql = "UPDATE ServerSettings SET SmtpPopTimeout=90";
					SqlCommand cmdNow = new SqlCommand(sSql, conn);
					cmdNow.ExecuteNonQuery();
				}

				// Only an exact width of 128, the char(128) that the AlternateEmail step creates,
				// triggers the change to nchar(255). Any other reported width leaves the column as
				// it is.
				int nRealNameLen = GetRealNameLen(conn);
				if (nRealNameLen == 128)
				{
					cmd.CommandText = @"ALTER TABLE Users ALTER COLUMN RealName nchar(255)";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='TextFiltersDisabled'";
				nCol = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCol == 0)
				{
					cmd.CommandText = @"ALTER TABLE Users ADD TextFiltersDisabled bit";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD TextFilters ntext";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD TextFiltersCaseSensitive bit";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD TextFiltersScanBodies bit";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD AttFiltersDisabled bit";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD AttFilters text";
					cmd.ExecuteNonQuery();
					// All user-level text and attachment filters start disabled and empty,
					// case-insensitive, and without body scanning.
					string sSql = "UPDATE Users SET TextFiltersDisabled=1,TextFilters='',TextFiltersCaseSensitive=0,TextFiltersScanBodies=0,AttFiltersDisabled=1,AttFilters=''";
					SqlCommand cmdNow = new SqlCommand(sSql, conn);
					cmdNow.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='DistribLists'";
				nCol = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCol == 0)
				{
					cmd.CommandText = @"CREATE TABLE [dbo].DistribLists(" +
						" RecNo int IDENTITY(1,1) NOT NULL, " +
						" ListName char(64)," +
						" DomainGroup nchar(32), " +
						" TrustedOnly bit," +
						" Members ntext);";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='DnsCache'";
				nCol = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCol == 0)
				{
					cmd.CommandText = @"CREATE TABLE [dbo].DnsCache(" +
						" RecNo int IDENTITY(1,1) NOT NULL, " +
						" DomainName char(128)," +
						" RecordType int, " +
						" RecordValue char(4096)," +
						" Expires datetime);";
					// ExecuteScalar still runs the CREATE TABLE. A DDL statement returns no result
					// set, so the value it returns is ignored.
					cmd.ExecuteScalar();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='CacheDnsData'";
				int nCacheDnsData = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCacheDnsData == 0)
				{
					cmd.CommandText = @"ALTER TABLE ServerSettings ADD CacheDnsData bit;";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"UPDATE ServerSettings SET CacheDnsData=1";
					cmd.ExecuteNonQuery();
				}

				CatchUpWithDomainGroupLen(conn);

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='UseJunkFolder'";
				nCol = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCol == 0)
				{
					cmd.CommandText = @"ALTER TABLE Users ADD UseJunkFolder bit;";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users Add JunkFolderName nchar(255);";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"UPDATE Users SET UseJunkFolder=0,JunkFolderName=''";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='AutoResponderHours'";
				nCol = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCol == 0)
				{
					cmd.CommandText = @"ALTER TABLE Users ADD AutoResponderHours int;";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"UPDATE Users SET AutoResponderHours=24";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='DefaultUser' AND COLUMN_NAME='AutoResponderHours'";
				nCol = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCol == 0)
				{
					// This ALTER needs the DefaultUser table, which the DefaultMailbag-adjacent
					// step above creates when it is missing. Existing default profiles get 24, the
					// same value as users.
					cmd.CommandText = @"ALTER TABLE DefaultUser ADD AutoResponderHours int;";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"UPDATE DefaultUser SET AutoResponderHours=24";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AutoresponderCache'";
				nCol = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCol == 0)
				{
					cmd.CommandText = @"CREATE TABLE [dbo].AutoresponderCache(" +
						" RecNo int IDENTITY(1,1) NOT NULL, " +
						" UserRecNo int," +
						" Email char(128), " +
						" Expires datetime);";
					cmd.ExecuteScalar();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='ServerSettings' AND COLUMN_NAME='IncludeFromCountryHeader'";
				nCol = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCol == 0)
				{
					cmd.CommandText = @"ALTER TABLE ServerSettings ADD IncludeFromCountryHeader bit";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE ServerSettings ADD CountryList text";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE ServerSettings ADD ExcludeCountries int";
					cmd.ExecuteNonQuery();
					// Country headers start off with an empty list, and ExcludeCountries is set to
					// 1.
					cmd.CommandText = @"UPDATE ServerSettings SET IncludeFromCountryHeader=0, CountryList='', ExcludeCountries=1";
					cmd.ExecuteNonQuery();
				}

				cmd.CommandText = "SELECT Count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Users' AND COLUMN_NAME='ServerAdmin'";
				nCol = Convert.ToInt32(cmd.ExecuteScalar());
				if (nCol == 0)
				{
					cmd.CommandText = @"ALTER TABLE Users ADD ServerAdmin bit";
					cmd.ExecuteNonQuery();
					cmd.CommandText = @"ALTER TABLE Users ADD GroupAdmin bit";
					cmd.ExecuteNonQuery();
					// No existing user is made an admin. ServerAdmin and GroupAdmin both start at
					// 0 for every row.
					cmd.CommandText = @"UPDATE Users SET ServerAdmin=0,GroupAdmin=0";
					cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "Users", "SpamFolder"))
				{
				    cmd.CommandText = @"ALTER TABLE Users ADD SpamFolder nchar(32)";
				    cmd.ExecuteNonQuery();
				    // Existing users and, just below, the default profile both get the folder name
				    // Spam, padded to nchar(32).
				    cmd.CommandText = @"UPDATE Users Set SpamFolder='Spam'";
				    cmd.ExecuteNonQuery();
				}

				if(!ColumnExists(conn, "DefaultUser", "SpamFolder"))
				{
				    cmd.CommandText = @"ALTER TABLE DefaultUser ADD SpamFolder nchar(32)";
				    cmd.ExecuteNonQuery();
				    cmd.CommandText = @"UPDATE DefaultUser Set SpamFolder='Spam'";
				    cmd.ExecuteNonQuery();
				}

				// The remaining upgrades are helpers that run in this fixed order on the same
				// connection. The first exception ends the run and leaves the helpers after it
				// unrun until the next call.
				AddGreyListingSettings(conn);
				AddGreylistingDatabase(conn);
				HandleUserGreylisting(conn);
				HandleGreylistingExceptions(conn);
				HandleNoGlobalFiltering(conn);
				AddBroadcastAccounts(conn);
				AddMaxAllowedMessageSize(conn);
				AddDomainGroupQuotes(conn);
				AddStrictSmtp(conn);
				AddDefaultCharSet(conn);
				AddDomainBindInfo(conn);
				AddImapSearchList(conn);
				CreateRelayServiceTable(conn);
				AddRequireReversePtrMatching(conn);
				AddIsSpam(conn);
				AddLogDateTimeFormat(conn);
				AddPrivateKey(conn);
				AddCheckDomainKeys(conn);
				AddSpfDoNotReject(conn);
				AddBoundIpAddress(conn);
				AddSmtpGreeting(conn);
				AddIndSmtpGreeting(conn);
				AddCleanUpDatabases(conn);
				AddOutgoindIp(conn);
				AddXAuthenticatedUser(conn);
				AddUsage(conn);
				AddDeliveryIntervalIncrement(conn);
				AddDeliveryIntervalIncrementToMailbags(conn);
				AddEnableParanoid(conn);
				AdjustDgRecords(conn);
				AddGlobalParanoid(conn);
				AddStatsTable(conn);
				AddUserStatistics(conn);
				AddUserStatisticsTable(conn);
				AddDeliveryWarningsAfter(conn);
				AddSimpleReceive(conn);
				AddRemoting(conn);
				AddRemotingTokens(conn);
				AddInboxFolderName(conn);
				AddSameAsLogin(conn);
				AddNoSmtp(conn);
				AddRemotingPassword(conn);
				AddDefaultContentType(conn);
				FixAutomatedResponse(conn);
				AddBounceOriginalSize(conn);
				AddSmtpLimit(conn);
				AddSecSmtpLimit(conn);
				AddImapLimit(conn);
				AddPopLimit(conn);
				AddPwdStrength(conn);
				AddDeliveryQueuePeriod(conn);
				UpdateUidlLength(conn);
				SetPrimaryKeys(conn);
				AddHashPasswords(conn);
				AddMaxRcptTo(conn);
				AddGlobalMaxRcptTo(conn);
				AddWebTokenExpiry(conn);
				AddMainServer(conn);
				AddNumberOfLogLines(conn);
				AddHourlyLogs(conn);
				AddCheckRouting(conn);
				AddBroadcastAccount(conn);
				AddAVFields(conn);
				AddEnableBannedAddresses(conn);
				AddCheckDomainNames(conn);
				AddAutoWhiteListing(conn);
				AddDsnStuff(conn);
				AddConnMonFreq(conn);
				AddMembersOnly(conn);
				AddLastUsageCalculation(conn);
				AddEsmtp(conn);
				AddMaxOutboxMessages(conn);
				AddSharedFolderPrefix(conn);
				AddIMAPSeparator(conn);
				AddUseArchiver(conn);
				AddPtrExceptions(conn);
				AddBufferedImap(conn);
				RenameDayInStats(conn);
				AddAntivirusAndBannedHostsStats(conn);
				AddIndividualAntiSpam(conn);
				AddDomainGroupAntiSpam(conn);
				AddTrustedSenders(conn);
				AddTrustedSendersEnabled(conn);
				AddMailbagAntiSpam(conn);
				AddMailbagActive(conn);
				AddCheckMainExchanger(conn);
				AddReturnPath(conn);
				AddProcessingStarted(conn);
				AddBounceOnlyToLocals(conn);
				AddCheckReceivedHeaders(conn);
				AddSmtpReceiveMethod(conn);
				AddWebStuff(conn);
				AddEnableAllowedOnlyAddresses(conn);
				AddCertificatesStuff(conn);
				AddOptimizedDelivery(conn);
				AddAllowPinging(conn);
				AddDeliveryIsSuspended(conn);
				AddSubjectToDeliveryQueue(conn);
				AddPriorityToDeliveryQueue(conn);
				UpdateDeliveryQueueSubjectLength(conn);
				AdjustSpamAssassinHostSql(conn);
				// Raises the two SX columns from the nchar(64) they were created with to 256,
				// after all the MailboxData steps above have run.
				UpdateFieldWidth(conn,"MailboxData","SXFromAddr",256);
				UpdateFieldWidth(conn,"MailboxData","SXSubject",256);
				AdjustArchiver(conn);
				UpdateNewSettingsTableSQL(conn);
				AdjustGeoIpFieldsSQL(conn);
		    }
		    finally
		    {
			// Runs on success and on any exception alike. Without a transaction, each statement
			// committed on its own as it ran, so closing here undoes nothing. A failed run leaves
			// the schema partly upgraded, and the existence checks let a later call resume the
			// inline steps.
			conn.Close();
		    }
		}
		#endregion
	}
}
