/*
 * Brings an existing SQLite mail-server database up to the current schema by opening one
 * connection and running a fixed sequence of upgrade steps on it. Named helper methods handle some
 * tables. The rest is inline: each step checks whether a column, table or index is already there,
 * and only if it is missing adds it and gives existing rows a starting value. Because every inline
 * step is guarded by such a check, running the method again on an upgraded database skips those
 * steps. Steps share the connection and run in order, and some later steps read columns that
 * earlier ones add, so the sequence matters.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;

using Microsoft.Data.Sqlite;

namespace Galranex.MailServer.Db
{
    public partial class DbUtils
    {
        /// <summary>
        /// Opens its own connection from connString and closes it when done, whether the steps
        /// succeed or throw; an exception from any step reaches the caller after the close. No
        /// transaction wraps the steps, so a failure partway leaves the earlier steps applied. The
        /// guards then let a later call resume from the first step that is still missing.
        /// </summary>
        public static void CatchUpSQLite(string connString)
        {
            SqliteConnection cn = new SqliteConnection(connString);
            // Opened before the try, so if Open itself throws, the finally is not entered and
            // there is nothing to close.
            cn.Open();
            try
            {
                // The helper upgrades run first, in this fixed order and all on the same open
                // connection, before any of the inline column and table checks below.
                AddDKIMToMailbagsSQLite(cn);
                AddNewWebInterfaceFoldersSQLite(cn);
                AdjustPageSizeSQLite(cn);
                AddCalendarIdSQLite(cn);
                AddNoReplySQLite(cn);
                AddSpamAssassinRejectActionSQLite(cn);
                CreateWebAdminsTableSQLite(cn);
                CreateGreetingsTableSQLite(cn);
                AddMinReceivedFieldsSQLite(cn);
                UpdateSmartServerTable(cn);
                CreateAbuseIPDBTablesSQLite(cn);
                AdjustAbuseBlacklistDatabaseSQLite(cn);
                CreateDMARCSettingsTablesSQLite(cn);

                // Only the presence of CertSerialNumber decides this step. When it is missing,
                // CertData is added as well, so the two columns are handled as one unit. A table
                // that already holds CertSerialNumber gets no CertData from here.
                if (!SQLiteTableContainsColumn(cn, "DomainGroups", "CertSerialNumber"))
                {
                    SQLiteAddColumnToTable(cn, "DomainGroups", "[CertSerialNumber] NCHAR(255)");
                    SQLiteAddColumnToTable(cn, "DomainGroups", "[CertData] VARCHAR");
                    // With no WHERE clause, the UPDATE gives every existing row empty strings in
                    // both new columns. On an empty table it changes nothing, and rows inserted
                    // later get no value from this step.
                    string sql = "UPDATE DomainGroups SET CertSerialNumber='',CertData=''";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }

                // The same pattern repeats through the rest of the method: check the column, add
                // it, then run one UPDATE that sets a starting value on all current rows. Here the
                // new flag starts at 0.
                if (!SQLiteTableContainsColumn(cn, "GreylistingSettings", "VariableIP"))
                {
                    SQLiteAddColumnToTable(cn, "GreylistingSettings", "[VariableIP] bit");
                    string sql = "UPDATE GreylistingSettings SET VariableIP=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // The secure-only SMTP and delivery flags, and NoEventLog below, each have their
                // own check and all start at 0.
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "SecureOnlySmtp"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[SecureOnlySmtp] bit");
                    string sql = "UPDATE ServerSettings SET SecureOnlySmtp=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "SecureOnlyDelivery"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[SecureOnlyDelivery] bit");
                    string sql = "UPDATE ServerSettings SET SecureOnlyDelivery=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "NoEventLog"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[NoEventLog] bit");
                    string sql = "UPDATE ServerSettings SET NoEventLog=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // Existing users get an empty MD5Secret rather than having no value in the new
                // column.
                if (!SQLiteTableContainsColumn(cn, "Users", "MD5Secret"))
                {
                    SQLiteAddColumnToTable(cn, "Users", "[MD5Secret] nchar(64)");
                    string sql = "UPDATE Users SET MD5Secret=''";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }

                // Each existing user's spam folder is set to 'Spam'. DefaultUser gets the same
                // value near the end of the method, so both tables start alike. Here the command
                // sits in a using block and is disposed when the block ends.
                if (!SQLiteTableContainsColumn(cn, "Users", "SpamFolder"))
                {
                    SQLiteAddColumnToTable(cn, "Users", "[SpamFolder] nchar(32)");
                    string sql = "UPDATE Users Set SpamFolder='Spam'";
                    using (SqliteCommand cm = new SqliteCommand(sql, cn))
                    {
                        cm.ExecuteNonQuery();
                    }
                }

                // The APOP and CRAM-MD5 flags below are each guarded by their own column and all
                // start at 0.
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "EnableAPOP"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[EnableAPOP] bit");
                    string sql = "UPDATE ServerSettings SET EnableAPOP=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "EnableSmtpCramMD5"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[EnableSmtpCramMD5] bit");
                    string sql = "UPDATE ServerSettings SET EnableSmtpCramMD5=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "EnableImapCramMD5"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[EnableImapCramMD5] bit");
                    string sql = "UPDATE ServerSettings SET EnableImapCramMD5=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "EnableMD5"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[EnableMD5] bit");
                    string sql = "UPDATE ServerSettings SET EnableMD5=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // Runs before IPBinding is created and before the Users login columns are checked.
                CreateLoginTokenTable(cn);
                if (!SQLiteTableExists(cn, "IPBinding"))
                {
                    // RecNo is an autoincrement key, so the five seed rows inserted next get
                    // increasing numbers in insert order.
                    string sql = "CREATE TABLE IPBinding (\r\nRecNo INTEGER PRIMARY KEY AUTOINCREMENT,\r\nProtocol NCHAR(10),\r\nIPAddress NCHAR(64)\r\n);";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();

                    // Read only when the table has just been created. A null result is bound as an
                    // empty string, so the seed rows always receive a non-null address.
                    string ip_home = GetIpHome(cn);
                    // One command text carries five INSERT statements that share the single
                    // @IPAddress parameter. They seed one row per protocol (SMTP, SECSMTP, POP,
                    // IMAP, WEB), all with the same address. For example, if GetIpHome returns
                    // null, all five rows get an empty IPAddress.
                    sql = "INSERT INTO IPBinding (Protocol,IPAddress) VALUES ('SMTP',@IPAddress); INSERT INTO IPBinding (Protocol,IPAddress) VALUES ('SECSMTP',@IPAddress); INSERT INTO IPBinding (Protocol,IPAddress) VALUES ('POP',@IPAddress); INSERT INTO IPBinding (Protocol,IPAddress) VALUES ('IMAP',@IPAddress); INSERT INTO IPBinding (Protocol,IPAddress) VALUES ('WEB',@IPAddress)";
                    // The command that created the table is reused by replacing its text. It had
                    // no parameters, so adding @IPAddress next does not clash with an earlier one.
                    cm.CommandText = sql;
                    cm.Parameters.AddWithValue("@IPAddress", ip_home ?? string.Empty);
                    cm.ExecuteNonQuery();
                }
                // LoginToken has to be added before LoginExpires, because the LoginExpires step
                // selects rows by their LoginToken.
                if (!SQLiteTableContainsColumn(cn, "Users", "LoginToken"))
                {
                    SQLiteAddColumnToTable(cn, "Users", "[LoginToken] nchar(40)");
                    string sql = "UPDATE Users SET LoginToken=''";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "Users", "LoginExpires"))
                {
                    SQLiteAddColumnToTable(cn, "Users", "[LoginExpires] DATETIME");
                    // Only rows with a non-empty token receive an expiry. If LoginToken was added
                    // during this same call, every token was just set to '' and no row matches. If
                    // tokens already existed, each row that has one gets the current time plus 15
                    // days; a run at 10:00 on day 1, for example, stores 10:00 on day 16. Rows
                    // with an empty token get no value.
                    string sql = "UPDATE Users SET LoginExpires=@LoginExpires WHERE LoginToken<>''";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    // DateTime.Now is local time, so the stored expiry is local rather than UTC.
                    cm.Parameters.AddWithValue("@LoginExpires", DateTime.Now.AddDays(15.0));

                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "Users", "LoginName"))
                {
                    SQLiteAddColumnToTable(cn, "Users", "[LoginName] nchar(120)");
                    string sql = "UPDATE Users SET LoginName=''";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // The Stats counters WebSessions, AbuseIPDB and AbuseSubmissions each have their
                // own check and start at 0 on existing rows.
                if (!SQLiteTableContainsColumn(cn, "Stats", "WebSessions"))
                {
                    SQLiteAddColumnToTable(cn, "Stats", "[WebSessions] int");
                    string sql = "UPDATE Stats SET WebSessions=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "Stats", "AbuseIPDB"))
                {
                    SQLiteAddColumnToTable(cn, "Stats", "[AbuseIPDB] int");
                    string sql = "UPDATE Stats SET AbuseIPDB=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "Stats", "AbuseSubmissions"))
                {
                    SQLiteAddColumnToTable(cn, "Stats", "[AbuseSubmissions] int");
                    string sql = "UPDATE Stats SET AbuseSubmissions=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableExists(cn, "GeoIpCache"))
                {
                    // One command text creates both the table and a unique index on IPAddress. The
                    // index rejects a second row with the same address, so the cache holds at most
                    // one entry per address. SQLite index names share a single namespace across
                    // the whole schema, so IX_IPAddress must not already be used on another table.
                    string sql = "CREATE TABLE GeoIpCache (\r\nRecNo INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,\r\nIPAddress nchar(20),\r\nCC nchar(5),\r\nExpires DATETIME\r\n);CREATE UNIQUE INDEX IX_IPAddress ON GeoIpCache(IPAddress);";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "UdpLink"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[UdpLink] int");
                    // Existing settings rows are filled with 15500.
                    string sql = "UPDATE ServerSettings SET UdpLink=15500";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }

                // NoStartTls is a text column and starts as an empty string on existing settings
                // rows.
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "NoStartTls"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[NoStartTls] text");
                    string sql = "UPDATE ServerSettings SET NoStartTls=''";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "WebSessionLength"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[WebSessionLength] int");
                    string sql = "UPDATE ServerSettings SET WebSessionLength=30";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // Only SecureWebPort is checked, but three columns are added. If SecureWebPort
                // already exists, this step neither checks nor adds EnableSecureWeb and
                // UseSeparateLogs.
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "SecureWebPort"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[SecureWebPort] int");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[EnableSecureWeb] bit");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[UseSeparateLogs] bit");

                    // 443 is the usual HTTPS port. Secure web and separate logs both start at 0.
                    string sql = "UPDATE ServerSettings SET SecureWebPort=443,EnableSecureWeb=0,UseSeparateLogs=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "WebPort"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[WebPort] int");
                    // 80 is the usual HTTP port.
                    string sql = "UPDATE ServerSettings SET WebPort=80";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "DisableWeb"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[DisableWeb] bit");
                    // Unlike most flags in this method, DisableWeb starts at 1.
                    string sql = "UPDATE ServerSettings SET DisableWeb=1";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "LogWeb"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[LogWeb] bit");
                    string sql = "UPDATE ServerSettings SET LogWeb=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "Users", "ForwardMailFrom"))
                {
                    SQLiteAddColumnToTable(cn, "Users", "[ForwardMailFrom] bit");
                    string sql = "UPDATE Users SET ForwardMailFrom=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                //FIX DELIVERY QUEUE
                FixDeliveryQueueSQLite(cn);
                // The geolocation key starts empty, and GeolocationSecure and ShowFailedPasswords
                // below start at 0.
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "GeolocationAPIKey"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[GeolocationAPIKey] nchar(128)");
                    string sql = "UPDATE ServerSettings SET GeolocationAPIKey=''";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "GeolocationSecure"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[GeolocationSecure] bit");
                    string sql = "UPDATE ServerSettings SET GeolocationSecure=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "ShowFailedPasswords"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[ShowFailedPasswords] bit");
                    string sql = "UPDATE ServerSettings SET ShowFailedPasswords=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // Every existing domain row gets the text 'rsa-sha256' in the new column.
                if (!SQLiteTableContainsColumn(cn, "Domains", "RsaSha"))
                {
                    SQLiteAddColumnToTable(cn, "Domains", "[RsaSha] nchar(24)");
                    string sql = "UPDATE Domains SET RsaSha='rsa-sha256'";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // Runs after the RsaSha step, so by this point Domains has that column, whether it
                // was already there or was just added.
                AdjustDKIMSQLite(cn);
                if (!SQLiteTableContainsColumn(cn, "SpamAssassin", "MaxSize"))
                {
                    SQLiteAddColumnToTable(cn, "SpamAssassin", "[MaxSize] int");
                    // Existing SpamAssassin rows start with MaxSize 500, and DeliverProcessed
                    // below starts at 0.
                    string sql = "UPDATE SpamAssassin SET MaxSize=500";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "SpamAssassin", "DeliverProcessed"))
                {
                    SQLiteAddColumnToTable(cn, "SpamAssassin", "[DeliverProcessed] bit");
                    string sql = "UPDATE SpamAssassin SET DeliverProcessed=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "UseSoundex"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[UseSoundex] bit");
                    string sql = "UPDATE ServerSettings SET UseSoundex=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // The SXFromAddr and SXSubject columns on MailboxData each have their own check
                // and start as empty strings for every stored row.
                if (!SQLiteTableContainsColumn(cn, "MailboxData", "SXFromAddr"))
                {
                    SQLiteAddColumnToTable(cn, "MailboxData", "[SXFromAddr] nchar(64)");
                    string sql = "UPDATE MailboxData SET SXFromAddr=''";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "MailboxData", "SXSubject"))
                {
                    SQLiteAddColumnToTable(cn, "MailboxData", "[SXSubject] nchar(64)");
                    string sql = "UPDATE MailboxData SET SXSubject=''";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "MailboxData", "Data"))
                {
                    SQLiteAddColumnToTable(cn, "MailboxData", "[Data] blob");
                    // Every existing MailboxData row has its new Data column set to an empty
                    // string.
                    string sql = "UPDATE MailboxData SET Data=''";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // The check is by index name on MailboxData. When the index is missing, one named
                // IX_UIDL is built over the Uidl column.
                if (!SQLiteTableContainsIndex(cn, "MailboxData", "IX_UIDL"))
                {
                    SQLiteAddIndexToTable(cn, "MailboxData", "IX_UIDL", "Uidl");
                }
                // UseMXService starts at 1 on existing settings rows.
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "UseMXService"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[UseMXService] bit");
                    string sql = "UPDATE ServerSettings SET UseMXService=1";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableExists(cn, "Certificates"))
                {
                    // The table is created with no rows. RecNo autoincrements for each certificate
                    // added later.
                    string sql = "CREATE TABLE Certificates (\r\nRecNo INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,\r\nIsClient [bit],\r\nSerialNumber [nchar(255)],\r\nCertData [VARCHAR]\r\n);";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // ImapLoginDisabled alone gates four columns, which all start at 0. If
                // ImapLoginDisabled exists, the other three are not checked here.
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "ImapLoginDisabled"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[ImapLoginDisabled] bit");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[SmtpNoRelayOnPrimary] bit");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[OnlySecureSmtp] bit");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[OnlySecurePop3] bit");
                    string sql = "UPDATE ServerSettings SET ImapLoginDisabled=0,SmtpNoRelayOnPrimary=0,OnlySecureSmtp=0,OnlySecurePop3=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // Six TLS flags, inbound and outbound for three versions, are gated by OutTls1
                // alone and all start at 1.
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "OutTls1"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[OutTls1] bit");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[OutTls11] bit");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[OutTls12] bit");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[InTls1] bit");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[InTls11] bit");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[InTls12] bit");
                    string sql = "UPDATE ServerSettings SET OutTls1=1,OutTls11=1,OutTls12=1,InTls1=1,InTls11=1,InTls12=1";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // The TLS 1.3 pair has its own gate, so a database that already had the six flags
                // above still gets these two, also set to 1.
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "InTls13"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[InTls13] bit");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[OutTls13] bit");
                    string sql = "UPDATE ServerSettings SET InTls13=1,OutTls13=1";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }

                // ImapIdleTimeout starts at 30 on existing settings rows.
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "ImapIdleTimeout"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[ImapIdleTimeout] int");
                    string sql = "UPDATE ServerSettings SET ImapIdleTimeout=30";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // Unlike the grouped blocks, each of these six columns has its own check, so any
                // one that is missing is added whether or not the others exist.
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "EnableSecureSmtp"))
                {
                    //EnableSecureSmtp,SecureSmtpPort,EnableSecurePop3,SecurePop3Port,EnableSecureImap,SecureImapPort
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[EnableSecureSmtp] bit");
                    string sql = "UPDATE ServerSettings SET EnableSecureSmtp=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "SecureSmtpPort"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[SecureSmtpPort] int");
                    // 465, 995 and 993 are the usual ports for SMTP, POP3 and IMAP over TLS. The
                    // matching Enable flags start at 0.
                    string sql = "UPDATE ServerSettings SET SecureSmtpPort=465";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "EnableSecurePop3"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[EnableSecurePop3] bit");
                    string sql = "UPDATE ServerSettings SET EnableSecurePop3=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "SecurePop3Port"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[SecurePop3Port] int");
                    string sql = "UPDATE ServerSettings SET SecurePop3Port=995";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "EnableSecureImap"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[EnableSecureImap] bit");
                    string sql = "UPDATE ServerSettings SET EnableSecureImap=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "SecureImapPort"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[SecureImapPort] int");
                    string sql = "UPDATE ServerSettings SET SecureImapPort=993";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // DisableSmtpStartTls alone gates six columns. The four STARTTLS-disable flags
                // start at 1, and the certificate file name and password start empty.
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "DisableSmtpStartTls"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[DisableSmtpStartTls] bit");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[DisableSecSmtpStartTls] bit");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[DisablePopStartTls] bit");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[DisableImapStartTls] bit");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[CertFileName] nchar(255)");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[CertFilePassword] nchar(255)");
                    string sql = "UPDATE ServerSettings SET DisableSmtpStartTls=1,DisableSecSmtpStartTls=1,DisablePopStartTls=1,DisableImapStartTls=1,CertFileName='',CertFilePassword=''";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // This check is on ServerSettings, not on the DomainGroups column of the same name
                // that is handled earlier. It adds two columns, set to an empty serial number and
                // 0.
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "CertSerialNumber"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[CertSerialNumber] nchar(255)");
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[UseStartTlsForDelivery] bit");
                    string sql = "UPDATE ServerSettings SET CertSerialNumber='',UseStartTlsForDelivery=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }
                // OptimizedDelivery starts at 0, AllowPinging below starts at 1, and
                // DeliveryIsSuspended starts at 0.
                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "OptimizedDelivery"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[OptimizedDelivery] bit");
                    string sql = "UPDATE ServerSettings SET OptimizedDelivery=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "AllowPinging"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[AllowPinging] bit;");
                    string sql = "UPDATE ServerSettings SET AllowPinging=1";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }

                if (!SQLiteTableContainsColumn(cn, "ServerSettings", "DeliveryIsSuspended"))
                {
                    SQLiteAddColumnToTable(cn, "ServerSettings", "[DeliveryIsSuspended] bit;");
                    string sql = "UPDATE ServerSettings SET DeliveryIsSuspended=0";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }

                // Messages already in the delivery queue get an empty Subject.
                if (!SQLiteTableContainsColumn(cn, "DeliveryQueue", "Subject"))
                {
                    SQLiteAddColumnToTable(cn, "DeliveryQueue", "[Subject] nchar(255);");
                    string sql = "UPDATE DeliveryQueue SET Subject=''";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }

                // Every queued item present now gets Priority 3. Items queued later get no value
                // from this step.
                if (!SQLiteTableContainsColumn(cn, "DeliveryQueue", "Priority"))
                {
                    SQLiteAddColumnToTable(cn, "DeliveryQueue", "[Priority] int;");
                    string sql = "UPDATE DeliveryQueue SET Priority=3";
                    SqliteCommand cm = new SqliteCommand(sql, cn);
                    cm.ExecuteNonQuery();
                }

                // DefaultUser gets the same 'Spam' folder name that existing users were given
                // above.
                if (!SQLiteTableContainsColumn(cn, "DefaultUser", "SpamFolder"))
                {
                    SQLiteAddColumnToTable(cn, "DefaultUser", "[SpamFolder] nchar(32)");
                    string sql = "UPDATE DefaultUser Set SpamFolder='Spam'";
                    using (SqliteCommand cm = new SqliteCommand(sql, cn))
                    {
                        cm.ExecuteNonQuery();
                    }
                }

                // These adjusters run last, after every column and table above is in place, and
                // use the same connection. The finally then closes it.
                AdjustSQLiteData(cn);
                AdjustSpamAssassinHost(cn);
                AdjustSQLiteArchiver(cn);
                UpdateNewSettingsTableSQLite(cn);
                AdjustGeoIpFieldsSQLite(cn);
            }
            finally { cn.Close(); }
        }
    }
}
