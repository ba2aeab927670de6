/*
 * Holds the mail server's configuration as flat properties and moves it between this object, the
 * "Default" profile rows of the ServerSettings and ServiceOptions database tables, and an XML
 * file. Loading through FillDataAsync, or the blocking FillData used by the string constructor and
 * Create, reads one ServerSettings row and then the ServiceOptions row on the same open
 * connection, adjusting a few values as it goes. Saving through UpdateAsync or Update writes the
 * same columns back with two UPDATE statements, or serialises the whole object to XmlFileName when
 * the connection string is "dummy". RotateDns cycles the comma-separated DNS list and stores only
 * that column. Several properties map to columns with other names, so the SQL text, parameter
 * names and reader keys must be changed together.
 */
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Galranex.MailServer.Db;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;
using Galranex.Internet;

namespace Galranex.MailServer.Settings
{
    /// <summary>
    /// The property initialisers are only the values of a fresh instance: FillDataAsync overwrites
    /// every property it reads once a row is found, and when no row matches they stay as they are.
    /// </summary>
    public class SqlServerOptions : IServerOptions
    {
        #region Properties

        /// <summary>
        /// The log flags and ports in this group have no initialiser, so a fresh instance has false
        /// and 0 until a row is loaded or the XML file is deserialised.
        /// </summary>
        public bool LogSmtp { get; set; }
        public int SmtpPort { get; set; }
        public bool LogSecondarySmtp { get; set; }
        public int SecondarySmtpPort { get; set; }
        public bool LogPop { get; set; }
        public int PopPort { get; set; }
        public bool LogImap { get; set; }
        public int ImapPort { get; set; }

        public bool ImapSearchList { get; set; }

        public bool LogWeb { get; set; }
        public int WebPort { get; set; }

        public bool LogDelivery { get; set; }
        public bool AllowRemoteDelivery { get; set; }
        /// <summary>
        /// The delivery counts and intervals are stored and loaded as plain integers; this class
        /// does no range check, so a zero or negative value from the table passes through
        /// unchanged.
        /// </summary>
        public int DeliveryAttempts { get; set; }
        public int BounceDeliveryAttempts { get; set; }
        public int DeliveryInterval { get; set; }
        public int DeliveryIntervalIncrement { get; set; }
        public int DeliveryWarningsAfter { get; set; }
        public int MaxDeliveryThreads { get; set; }
        /// <summary>
        /// Comma-separated DNS server list kept in the DnsServer column; its first entry is the one
        /// CurrentDnsServer reports and RotateDns moves to the back.
        /// </summary>
        public string DnsServers { get; set; }
        /// <summary>
        /// Get-only, so XmlSerializer skips it and it is never stored; it is always computed from
        /// DnsServers.
        /// </summary>
        public string CurrentDnsServer
        {
            get
            {
                // A null or empty list gives "" rather than failing in Split.
                if (string.IsNullOrEmpty(DnsServers)) return "";
                string[] dnsServers = DnsServers.Split(',');
                // Only the first entry is trimmed and returned: "ns1 , ns2" gives "ns1", and a
                // list with no comma returns the whole trimmed string.
                return dnsServers[0].Trim();
            }
        }

        public string LocalHost { get; set; }
        public string BouncesFrom { get; set; }

        /// <summary>
        /// Loading replaces this with the trimmed column text, so a stored greeting never keeps
        /// leading or trailing spaces.
        /// </summary>
        public string SmtpGreeting { get; set; } = "";
        public int SmtpLoginTimeout { get; set; }
        public int SmtpPopTimeout { get; set; }
        public int DnsTimeout { get; set; }
        public bool LogToFile { get; set; }
        public string LogDateTimeFormat { get; set; }

        public bool LogOnScreen { get; set; }
        public bool CleanUpDatabases { get; set; }

        public bool KeepOutboxItems { get; set; }

        public bool FastReceive { get; set; }

        public bool EnableSmtpAuthentication { get; set; }
        public bool AuthUsePop3Credentials { get; set; }
        /// <summary>
        /// Unlike most text columns, the user name is loaded without Trim, so any surrounding
        /// spaces in the column are kept.
        /// </summary>
        public string AuthUserName { get; set; }
        /// <summary>
        /// Held here in readable form: UpdateAsync passes it through EncDec.Encrypt before writing
        /// and FillDataAsync through EncDec.Decrypt after reading, so those two calls must stay
        /// paired for the value to survive a round trip.
        /// </summary>
        public string AuthPassword { get; set; }

        public bool EnablePopBeforeSmtp { get; set; }
        public int PbsValidityInterval { get; set; }

        public bool EnableAllowedOnlyAddresses { get; set; }
        public bool EnableTrustedAddresses { get; set; }
        public bool EnableBannedAddresses { get; set; }

        public bool EnableSpf { get; set; }
        public int SpfOption { get; set; }
        public bool SpfFail { get; set; }
        public bool SpfSoftFail { get; set; }
        public bool SpfInconclusive { get; set; }
        public bool SpfDoNotReject { get; set; }
        public bool CheckDomainKeys { get; set; }
        public bool RequireReversePtr { get; set; }
        public bool RequireReversePtrMatching { get; set; }

        public bool EnableLockout { get; set; }
        public int LockoutErrorsCount { get; set; }
        public int LockoutGracePeriod { get; set; }
        public int LockoutPeriod { get; set; }
        /// <summary>
        /// A blank value is replaced by "Any Available" when saving, and on load any value for
        /// which NetUtils.IpAddressBelongsToUs returns false is replaced by the same text.
        /// </summary>
        public string OutgoingIp { get; set; } = "";
        /// <summary>
        /// Stored in the BindIp column. Both save and load force "Any Available" whenever
        /// EnableOutIPv6 is false, so a specific address survives only while that flag is set.
        /// </summary>
        public string OutgoingIpV6 { get; set; } = "Any Available";
        public bool CacheDnsData { get; set; } = false;
        public bool XEnvelope { get; set; }
        public bool XAuthenticatedUser { get; set; }
        public bool HidePasswords { get; set; }
        public bool IncludeFromCountryHeader { get; set; } = false;
        /// <summary>
        /// Backing field that keeps the list exactly as assigned; the public getter and the saved
        /// column both see it with spaces removed.
        /// </summary>
        private string countryList = "";

        /// <summary>
        /// Reading strips every space: "US, DE ,FR" is returned as "US,DE,FR". XmlSerializer goes
        /// through this getter, so the XML file also holds the space-free form.
        /// </summary>
        public string CountryList
        {
            // Replace throws if a null was assigned through the setter, because the setter stores
            // the value unchecked.
            get => countryList.Replace(" ", "");
            set => countryList = value;
        }

        /// <summary>
        /// Both load and save turn the value 2 into 0, so 2 never reaches this property from the
        /// table and is never written back; other values such as 1 pass through.
        /// </summary>
        public int ExcludeCountries { get; set; } = 0;
        public bool StrictSmtp { get; set; } = true;

        /// <summary>
        /// Raw stored value. UpdateAsync writes this field, not the property, so a stored 0 stays 0
        /// in the table.
        /// </summary>
        private int maxAllowedMessageSize = 10;

        /// <summary>
        /// A raw value of 0 is reported as 150, while any other value, negative ones included, is
        /// returned as is: raw 0 gives 150 and raw 25 gives 25. The XML file is written through
        /// this getter, so a raw 0 is saved there as 150.
        /// </summary>
        public int MaxAllowedMessageSize
        {
            get => maxAllowedMessageSize == 0 ? 150 : maxAllowedMessageSize;
            set => maxAllowedMessageSize = value;
        }

        /// <summary>
        /// Both load and save overwrite this with "iso-8859-1", so the column's stored text is read
        /// but never used and any value assigned before UpdateAsync is replaced.
        /// </summary>
        public string DefaultCharSet { get; set; } = "iso-8859-1";
        /// <summary>
        /// Stored in the EnableParanoid column; besides its own value it decides whether
        /// OutgoingIpV6 keeps a specific address on load and save.
        /// </summary>
        public bool EnableOutIPv6 { get; set; } = false;
        public bool UseParanoidAccounts { get; set; } = false;
        public bool EnableUserStatistics { get; set; } = false;
        public bool SimpleReceive { get; set; } = true;
        public bool DisableRemoting { get; set; } = true;
        public bool LogRemoting { get; set; } = false;
        public int RemotingPort { get; set; } = 6060;
        public string RemotingUrl { get; set; } = "RemoteAccess";
        /// <summary>
        /// Encrypted with EncDec on save and decrypted on load, like AuthPassword.
        /// </summary>
        public string RemotingPassword { get; set; } = "";
        public int BounceOriginalSize { get; set; } = 1;
        public int SmtpLimit { get; set; } = 0;
        public int SecSmtpLimit { get; set; } = 0;
        public int ImapLimit { get; set; } = 0;
        public int PopLimit { get; set; } = 0;
        public int PwdMinLength { get; set; } = 0;
        public string PwdRequiredChars { get; set; } = "";
        public int DeliveryQueuePeriod { get; set; } = 3;
        public bool HashPasswords { get; set; } = true;
        public int MaxRcptTo { get; set; } = 0;
        public int WebTokenExpiry { get; set; } = 30;
        public int NumberOfLogLines { get; set; } = 0;
        public bool HourlyLogs { get; set; } = false;
        public bool CheckRouting { get; set; } = false;
        public string BroadcastAccount { get; set; } = "";
        public bool ClamAVEnabled { get; set; } = false;
        public int ClamAVLimit { get; set; } = 0;
        public string ClamAVPath { get; set; } = "";
        public bool CheckDomainNames { get; set; } = true;
        public int ConnMonFreq { get; set; } = 30;
        public bool UseSize { get; set; } = true;
        public bool UseDsn { get; set; } = true;
        public bool UseAuth { get; set; } = true;
        public bool UseChunking { get; set; } = false;
        public bool UseVrfy { get; set; } = false;
        public bool UseEtrn { get; set; } = true;
        /// <summary>
        /// Loading reads the column and then sets this to false, and saving always writes false, so
        /// the table keeps false whatever is assigned here.
        /// </summary>
        public bool UsePipelining { get; set; } = false;
        public int MaxOutboxMessages { get; set; } = 0;
        public string SharedFolderPrefix { get; set; } = "Shared";
        /// <summary>
        /// Loaded with Convert.ToChar; a stored value that is not exactly one character, or a
        /// database null, falls back to '.'.
        /// </summary>
        public char ImapSeparator { get; set; } = '.';
        public string PtrExceptions { get; set; } = "";
        public bool BufferedImap { get; set; } = false;
        public bool TrustedSendersEnabled { get; set; } = false;
        public string TrustedSenders { get; set; } = "";
        public bool CheckReceivedHeaders { get; set; } = false;
        public int SmtpReceiveMethod { get; set; } = 0;
        public bool DisableSmtpStartTls { get; set; } = true;
        public bool DisableSecSmtpStartTls { get; set; } = true;
        public bool DisablePopStartTls { get; set; } = true;
        public bool DisableImapStartTls { get; set; } = true;
        public string CertFileName { get; set; } = "";
        /// <summary>
        /// Encrypted with EncDec on save and decrypted on load, like the other password properties.
        /// </summary>
        public string CertFilePassword { get; set; } = "";
        public string CertSerialNumber { get; set; } = "";
        public bool UseStartTlsForDelivery { get; set; } = false;
        public bool OptimizedDelivery { get; set; } = false;
        public bool AllowPinging { get; set; } = true;
        public bool DeliveryIsSuspended { get; set; } = false;
        public int SecureSmtpPort { get; set; } = 465;
        public int SecurePop3Port { get; set; } = 995;
        public int SecureImapPort { get; set; } = 993;
        public int ImapIdleTimeout { get; set; } = 30;
        public bool InTls1 { get; set; } = true;
        public bool InTls11 { get; set; } = true;
        public bool InTls12 { get; set; } = true;
        public bool InTls13 { get; set; } = true;
        public bool OutTls1 { get; set; } = true;
        public bool OutTls11 { get; set; } = true;
        public bool OutTls12 { get; set; } = true;
        public bool OutTls13 { get; set; } = true;
        public bool ImapLoginDisabled { get; set; } = false;
        public bool SmtpNoRelayOnPrimary { get; set; } = false;
        public bool OnlySecureSmtp { get; set; } = false;
        public bool OnlySecurePop3 { get; set; } = false;
        public bool UseMXService { get; set; } = true;
        public bool UseSoundex { get; set; } = false;
        public string GeolocationAPIKey { get; set; } = "";
        public bool GeolocationSecure { get; set; } = false;
        public bool ShowFailedPasswords { get; set; } = false;
        public int SecureWebPort { get; set; } = 443;
        public bool UseSeparateLogs { get; set; } = true;
        public int WebSessionLength { get; set; } = 30;
        /// <summary>
        /// Loaded without Trim, unlike most text settings, so spaces in the column are kept.
        /// </summary>
        public string NoStartTls { get; set; } = "";
        public int UdpLink { get; set; } = 15500;
        public bool EnableAPOP { get; set; } = false;
        public bool EnableSmtpCramMD5 { get; set; } = false;
        public bool EnableImapCramMD5 { get; set; } = false;
        public bool NoEventLog { get; set; } = false;
        public bool IncludeXFromIPHeader { get; set; } = true;
        public bool MinimalReceivedHeader { get; set; } = false;
        public bool SecureOnlySmtp { get; set; } = false;
        public bool SecureOnlyDelivery { get; set; } = false;

        public bool EnableSmtp { get; set; } = false;
        public bool EnableSecondarySmtp { get; set; } = false;
        /// <summary>
        /// The four EnableSecure flags sit among the ServiceOptions properties but are stored in
        /// ServerSettings, and EnableSecurePop maps to the EnableSecurePop3 column.
        /// </summary>
        public bool EnableSecureSmtp { get; set; } = false;
        public bool EnableImap { get; set; } = false;
        public bool EnableSecureImap { get; set; } = false;
        public bool EnablePop { get; set; } = false;
        public bool EnableSecurePop { get; set; } = false;
        public bool EnableWeb { get; set; } = false;
        public bool EnableSecureWeb { get; set; } = false;
        public bool EnableDelivery { get; set; } = false;
        public bool GeoIpSmtp { get; set; } = true;
        public bool GeoIpSecSmtp { get; set; } = true;
        public bool GeoIpImap { get; set; } = true;
        public bool GeoIpPop3 { get; set; } = true;
        public bool GeoIpWeb { get; set; } = true;
        public bool UseDMARC { get; set; } = true;
        /// <summary>
        /// These REST settings and UseSwagger appear in neither the SELECT nor the UPDATE
        /// statements, so only the XML file carries them; loading from the database leaves them at
        /// their initial values.
        /// </summary>
        public string RESTUserName { get; set; } = "admin";
        public string RESTPassword { get; set; } = "YOUR_REST_PASSWORD_HASH";
        public string RESTUrl { get; set; } = "http://0.0.0.0:6060";
        public string RESTSecureUrl { get; set; } = "https://0.0.0.0:6061";
        public string RESTKey { get; set; } = "YOUR_REST_KEY";
        public bool UseSwagger { get; set; } = false;

        #endregion

        /// <summary>
        /// Computed once when the type is first used, by appending the fixed file name to the
        /// normalised application data directory; SaveDataToXml() and LoadFromXml both use it.
        /// </summary>
        public static string
            XmlFileName = StringUtils.NormalizePath(XmlServerSettings.AppDataDir, false) + "ServerOptions.xml";

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances when
        /// deserialising; this one loads nothing, leaving every property at its initialiser or
        /// default.
        /// </summary>
        public SqlServerOptions()
        {
        }

        /// <summary>
        /// Loads from the database at once by blocking on FillDataAsync, so construction fails with
        /// whatever the query throws.
        /// </summary>
        public SqlServerOptions(string connString)
        {
            FillData(connString);
        }

        /// <summary>
        /// Non-blocking counterpart of Create: builds an empty instance and awaits the database
        /// load before handing it out, so callers never see a half-filled object.
        /// </summary>
        public static async Task<SqlServerOptions> CreateAsync(string connString)
        {
            var options = new SqlServerOptions();
            await options.FillDataAsync(connString);
            return options;
        }


        /// <summary>
        /// Same result as the connection-string constructor, blocking the calling thread until
        /// FillDataAsync completes.
        /// </summary>
        public static SqlServerOptions Create(string connString)
        {
            var options = new SqlServerOptions();
            options.FillData(connString);
            return options;
        }


        /// <summary>
        /// Prints every name in sqlite_master, the SQLite catalogue, so it only works against an
        /// SQLite connection; indexes, views and triggers are listed along with tables.
        /// </summary>
        public static void ListTables(string connString)
        {
            // The connection is opened before the try, so a failing Open leaves nothing for the
            // finally block to close.
            IDbConnection conn = DbUtils.CreateConnection(connString);
            conn.Open();
            try
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT name FROM sqlite_master";
                    // The reader is closed in its own finally so that it is released even when
                    // reading or printing throws, before the outer finally closes the connection.
                    IDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read()) Console.WriteLine(reader["name"].ToString().Trim());
                    }
                    finally
                    {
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
        /// Moves the first DNS server to the end and stores the new order, so that CurrentDnsServer
        /// reports the next one; it expects DnsServers to be non-null.
        /// </summary>
        public void RotateDns(string connString)
        {
            // With a single server or an empty list there is nothing to rotate, so neither the
            // property nor the table changes.
            if (!DnsServers.Contains(",")) return;
            string[] dnsServerList = DnsServers.Split(',');
            // Shifts every entry one place left and puts the old first entry last: "a,b,c" becomes
            // "b,c,a". Entries are not trimmed, so "a, b" becomes " b,a" and CurrentDnsServer then
            // trims the leading space.
            int j = dnsServerList.Length;
            string tmp = dnsServerList[0];
            for (int i = 0; i < j - 1; i++) dnsServerList[i] = dnsServerList[i + 1];
            dnsServerList[j - 1] = tmp;
            // The property is updated before the table, so the in-memory order has already changed
            // if the database write below fails.
            DnsServers = string.Join(",", dnsServerList);
            UpdateDnsServerList(connString, dnsServerList);
        }

        /// <summary>
        /// Writes only the DnsServer column of the Default profile, leaving every other setting in
        /// the row untouched.
        /// </summary>
        private void UpdateDnsServerList(string connString, string[] dnsServerList)
        {
            IDbConnection conn = DbUtils.CreateConnection(connString);
            conn.Open();
            try
            {
                string sql = "UPDATE ServerSettings SET DnsServer=@DnsServer WHERE ProfileName=@ProfileName";

                IDbCommand cmd = DbUtils.CreateCommand(sql, conn);
                DbUtils.AddParameter(cmd, "@DnsServer", string.Join(",", dnsServerList));
                // Every statement in this class targets the "Default" profile; if no such row
                // exists the UPDATE matches nothing and reports no error.
                DbUtils.AddParameter(cmd, "@ProfileName", "Default");
                cmd.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Blocking wrapper that waits on UpdateAsync; failures surface wrapped in an
        /// AggregateException from Wait.
        /// </summary>
        public void Update(string connString)
        {
            UpdateAsync(connString).Wait();
        }

        /// <summary>
        /// Writes the ServiceOptions flags on the connection UpdateAsync has already opened; it
        /// does not open or close the connection itself.
        /// </summary>
        private async Task UpdateNewOptionsAsync(System.Data.Common.DbConnection conn)
        {
            var cmdString =
                "UPDATE ServiceOptions SET EnableSmtp=@EnableSmtp,EnableSecondarySmtp=@EnableSecondarySmtp,EnableImap=@EnableImap,EnablePop=@EnablePop,EnableWeb=@EnableWeb,EnableDelivery=@EnableDelivery,GeoIpSmtp=@GeoIpSmtp,GeoIpSecSmtp=@GeoIpSecSmtp,GeoIpImap=@GeoIpImap,GeoIpPop3=@GeoIpPop3,GeoIpWeb=@GeoIpWeb WHERE ProfileName=@ProfileName";
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = cmdString;
                DbUtils.AddParameter(cmd, "@EnableSmtp", EnableSmtp);
                DbUtils.AddParameter(cmd, "@EnableSecondarySmtp", EnableSecondarySmtp);
                DbUtils.AddParameter(cmd, "@EnableImap", EnableImap);
                DbUtils.AddParameter(cmd, "@EnablePop", EnablePop);
                DbUtils.AddParameter(cmd, "@EnableWeb", EnableWeb);
                DbUtils.AddParameter(cmd, "@EnableDelivery", EnableDelivery);
                DbUtils.AddParameter(cmd, "@GeoIpSmtp", GeoIpSmtp);
                DbUtils.AddParameter(cmd, "@GeoIpSecSmtp", GeoIpSecSmtp);
                DbUtils.AddParameter(cmd, "@GeoIpImap", GeoIpImap);
                DbUtils.AddParameter(cmd, "@GeoIpPop3", GeoIpPop3);
                DbUtils.AddParameter(cmd, "@GeoIpWeb", GeoIpWeb);
                // The statement's result is ignored, so a missing Default row in ServiceOptions
                // goes unnoticed.
                DbUtils.AddParameter(cmd, "@ProfileName", "Default");
                await cmd.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Saves all settings either to XML or to the two tables. The two UPDATEs run as separate
        /// statements on one connection with no transaction, so if the second fails the
        /// ServerSettings changes are already stored.
        /// </summary>
        public async Task UpdateAsync(string connString)
        {
            // The comparison ignores case, so "dummy", "Dummy" and "DUMMY" all select the XML file
            // and no database is touched.
            if (string.Compare(connString, "dummy", true) == 0)
            {
                // Xml configuration
                SaveDataToXml();
                return;
            }

            // Opened before the try, so the finally below only closes a connection that did open.
            var conn = DbUtils.CreateConnection(connString);
            await conn.OpenAsync();
            try
            {
                // Several properties go to differently named columns here: EnableSecurePop to
                // EnableSecurePop3, OutgoingIpV6 to BindIp and EnableOutIPv6 to EnableParanoid.
                // Each column must also have a matching parameter added below.
                var cmdString =
                    "UPDATE ServerSettings SET LogSmtp=@LogSmtp,EnableSecureSmtp=@EnableSecureSmtp,EnableSecureImap=@EnableSecureImap,EnableSecurePop3=@EnableSecurePop,EnableSecureWeb=@EnableSecureWeb,SmtpPort=@SmtpPort,LogSecondarySmtp=@LogSecondarySmtp,SecondarySmtpPort=@SecondarySmtpPort,LogPop=@LogPop,PopPort=@PopPort,LogImap=@LogImap,ImapPort=@ImapPort,LogDelivery=@LogDelivery,AllowRemoteDelivery=@AllowRemoteDelivery,DeliveryAttempts=@DeliveryAttempts,BounceDeliveryAttempts=@BounceDeliveryAttempts,DeliveryInterval=@DeliveryInterval,DeliveryIntervalIncrement=@DeliveryIntervalIncrement,DeliveryWarningsAfter=@DeliveryWarningsAfter,MaxDeliveryThreads=@MaxDeliveryThreads,DnsServer=@DnsServer,LocalHost=@LocalHost,BouncesFrom=@BouncesFrom,SmtpGreeting=@SmtpGreeting,SmtpLoginTimeout=@SmtpLoginTimeout,SmtpPopTimeout=@SmtpPopTimeout,DnsTimeout=@DnsTimeout,LogToFile=@LogToFile,LogDateTimeFormat=@LogDateTimeFormat,LogOnScreen=@LogOnScreen,CleanUpDatabases=@CleanUpDatabases,KeepOutboxItems=@KeepOutboxItems,FastReceive=@FastReceive,EnableSmtpAuthentication=@EnableSmtpAuthentication,AuthUsePop3Credentials=@AuthUsePop3Credentials,AuthUserName=@AuthUserName,AuthPassword=@AuthPassword,EnablePopBeforeSmtp=@EnablePopBeforeSmtp,PBSValidityInterval=@PBSValidityInterval,EnableAllowedOnlyAddresses=@EnableAllowedOnlyAddresses,EnableTrustedAddresses=@EnableTrustedAddresses,EnableBannedAddresses=@EnableBannedAddresses,EnableSpf=@EnableSpf,SpfOption=@SpfOption,SpfFail=@SpfFail,SpfSoftFail=@SpfSoftFail,SpfInconclusive=@SpfInconclusive,SpfDoNotReject=@SpfDoNotReject,RequireReversePtr=@RequireReversePtr,RequireReversePtrMatching=@RequireReversePtrMatching,EnableLockout=@EnableLockout,LockoutErrorsCount=@LockoutErrorsCount,LockoutGracePeriod=@LockoutGracePeriod,LockoutPeriod=@LockoutPeriod,XEnvelope=@XEnvelope,XAuthenticatedUser=@XAuthenticatedUser,HidePasswords=@HidePasswords,OutgoingIp=@OutgoingIp,BindIp=@OutgoingIpV6,CacheDnsData=@CacheDnsData,IncludeFromCountryHeader=@IncludeFromCountryHeader,CountryList=@CountryList,ExcludeCountries=@ExcludeCountries,MaxAllowedMessageSize=@MaxAllowedMessageSize,StrictSmtp=@StrictSmtp,DefaultCharSet=@DefaultCharSet,ImapSearchList=@ImapSearchList,CheckDomainKeys=@CheckDomainKeys,EnableParanoid=@EnableOutIPv6,UseParanoidAccounts=@UseParanoidAccounts,EnableUserStatistics=@EnableUserStatistics,SimpleReceive=@SimpleReceive,DisableRemoting=@DisableRemoting,LogRemoting=@LogRemoting,RemotingPort=@RemotingPort,RemotingUrl=@RemotingUrl,RemotingPassword=@RemotingPassword,BounceOriginalSize=@BounceOriginalSize,SmtpLimit=@SmtpLimit,SecSmtpLimit=@SecSmtpLimit,ImapLimit=@ImapLimit,PopLimit=@PopLimit,PwdMinLength=@PwdMinLength,PwdRequiredChars=@PwdRequiredChars,DeliveryQueuePeriod=@DeliveryQueuePeriod,HashPasswords=@HashPasswords,MaxRcptTo=@MaxRcptTo,WebTokenExpiry=@WebTokenExpiry,NumberOfLogLines=@NumberOfLogLines,HourlyLogs=@HourlyLogs,CheckRouting=@CheckRouting,BroadcastAccount=@BroadcastAccount,ClamAVEnabled=@ClamAVEnabled,ClamAVLimit=@ClamAVLimit,ClamAVPath=@ClamAVPath,CheckDomainNames=@CheckDomainNames,ConnMonFreq=@ConnMonFreq,UseSize=@UseSize,UseDsn=@UseDsn,UseAuth=@UseAuth,UseChunking=@UseChunking,UseVrfy=@UseVrfy,UseEtrn=@UseEtrn,UsePipelining=@UsePipelining,MaxOutboxMessages=@MaxOutboxMessages,SharedFolderPrefix=@SharedFolderPrefix,ImapSeparator=@ImapSeparator,PtrExceptions=@PtrExceptions,BufferedImap=@BufferedImap,TrustedSendersEnabled=@TrustedSendersEnabled,TrustedSenders=@TrustedSenders,BounceOnlyToLocalUsers=@BounceOnlyToLocalUsers,CheckReceivedHeaders=@CheckReceivedHeaders,SmtpReceiveMethod=@SmtpReceiveMethod,DisableSmtpStartTls=@DisableSmtpStartTls,DisableSecSmtpStartTls=@DisableSecSmtpStartTls,DisablePopStartTls=@DisablePopStartTls,DisableImapStartTls=@DisableImapStartTls,CertFileName=@CertFileName,CertFilePassword=@CertFilePassword,CertSerialNumber=@CertSerialNumber,UseStartTlsForDelivery=@UseStartTlsForDelivery,OptimizedDelivery=@OptimizedDelivery,AllowPinging=@AllowPinging,DeliveryIsSuspended=@DeliveryIsSuspended,SecureSmtpPort=@SecureSmtpPort,SecurePop3Port=@SecurePop3Port,SecureImapPort=@SecureImapPort,ImapIdleTimeout=@ImapIdleTimeout,InTls1=@InTls1,InTls11=@InTls11,InTls12=@InTls12,InTls13=@InTls13,OutTls1=@OutTls1,OutTls11=@OutTls11,OutTls12=@OutTls12,OutTls13=@OutTls13,ImapLoginDisabled=@ImapLoginDisabled,SmtpNoRelayOnPrimary=@SmtpNoRelayOnPrimary,OnlySecureSmtp=@OnlySecureSmtp,OnlySecurePop3=@OnlySecurePop3,UseMXService=@UseMXService,UseSoundex=@UseSoundex,GeolocationAPIKey=@GeolocationAPIKey,GeolocationSecure=@GeolocationSecure,ShowFailedPasswords=@ShowFailedPasswords,SecureWebPort=@SecureWebPort, UseSeparateLogs=@UseSeparateLogs,WebPort=@WebPort,LogWeb=@LogWeb,WebSessionLength=@WebSessionLength,NoStartTls=@NoStartTls,UdpLink=@UdpLink,EnableAPOP=@EnableAPOP,EnableSmtpCramMD5=@EnableSmtpCramMD5,EnableImapCramMD5=@EnableImapCramMD5,NoEventLog=@NoEventLog,IncludeXFromIPHeader=@IncludeXFromIPheader,MinimalReceivedHeader=@MinimalReceivedHeader,SecureOnlySmtp=@SecureOnlySmtp,SecureOnlyDelivery=@SecureOnlyDelivery WHERE ProfileName=@ProfileName";
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = cmdString;
                    DbUtils.AddParameter(cmd, "@LogSmtp", LogSmtp);
                    DbUtils.AddParameter(cmd, "@EnableSecureSmtp", EnableSecureSmtp);
                    DbUtils.AddParameter(cmd, "@EnableSecureImap", EnableSecureImap);
                    DbUtils.AddParameter(cmd, "@EnableSecurePop", EnableSecurePop);
                    DbUtils.AddParameter(cmd, "@EnableSecureWeb", EnableSecureWeb);
                    DbUtils.AddParameter(cmd, "@SmtpPort", SmtpPort);
                    DbUtils.AddParameter(cmd, "@LogSecondarySmtp", LogSecondarySmtp);
                    DbUtils.AddParameter(cmd, "@SecondarySmtpPort", SecondarySmtpPort);
                    DbUtils.AddParameter(cmd, "@LogPop", LogPop);
                    DbUtils.AddParameter(cmd, "@PopPort", PopPort);
                    DbUtils.AddParameter(cmd, "@LogImap", LogImap);
                    DbUtils.AddParameter(cmd, "@ImapPort", ImapPort);
                    DbUtils.AddParameter(cmd, "@LogDelivery", LogDelivery);
                    DbUtils.AddParameter(cmd, "@AllowRemoteDelivery", AllowRemoteDelivery);
                    DbUtils.AddParameter(cmd, "@DeliveryAttempts", DeliveryAttempts);
                    DbUtils.AddParameter(cmd, "@BounceDeliveryAttempts", BounceDeliveryAttempts);
                    DbUtils.AddParameter(cmd, "@DeliveryInterval", DeliveryInterval);
                    DbUtils.AddParameter(cmd, "@DeliveryIntervalIncrement", DeliveryIntervalIncrement);
                    DbUtils.AddParameter(cmd, "@DeliveryWarningsAfter", DeliveryWarningsAfter);
                    DbUtils.AddParameter(cmd, "@MaxDeliveryThreads", MaxDeliveryThreads);
                    // The whole comma-separated list is stored in the single DnsServer column, in
                    // its current rotated order.
                    DbUtils.AddParameter(cmd, "@DnsServer", DnsServers);
                    DbUtils.AddParameter(cmd, "@LocalHost", LocalHost);
                    DbUtils.AddParameter(cmd, "@BouncesFrom", BouncesFrom);
                    DbUtils.AddParameter(cmd, "@SmtpGreeting", SmtpGreeting);
                    DbUtils.AddParameter(cmd, "@SmtpLoginTimeout", SmtpLoginTimeout);
                    DbUtils.AddParameter(cmd, "@SmtpPopTimeout", SmtpPopTimeout);
                    DbUtils.AddParameter(cmd, "@DnsTimeout", DnsTimeout);
                    DbUtils.AddParameter(cmd, "@LogToFile", LogToFile);
                    DbUtils.AddParameter(cmd, "@LogDateTimeFormat", LogDateTimeFormat);
                    DbUtils.AddParameter(cmd, "@LogOnScreen", LogOnScreen);
                    DbUtils.AddParameter(cmd, "@CleanUpDatabases", CleanUpDatabases);
                    DbUtils.AddParameter(cmd, "@KeepOutboxItems", KeepOutboxItems);
                    DbUtils.AddParameter(cmd, "@FastReceive", FastReceive);
                    DbUtils.AddParameter(cmd, "@EnableSmtpAuthentication", EnableSmtpAuthentication);
                    DbUtils.AddParameter(cmd, "@AuthUsePop3Credentials", AuthUsePop3Credentials);
                    DbUtils.AddParameter(cmd, "@AuthUserName", AuthUserName);
                    // The readable password is encrypted just for the parameter; the property
                    // itself keeps the readable value.
                    DbUtils.AddParameter(cmd, "@AuthPassword", EncDec.Encrypt(AuthPassword));
                    DbUtils.AddParameter(cmd, "@EnablePopBeforeSmtp", EnablePopBeforeSmtp);
                    DbUtils.AddParameter(cmd, "@PBSValidityInterval", PbsValidityInterval);
                    DbUtils.AddParameter(cmd, "@EnableAllowedOnlyAddresses", EnableAllowedOnlyAddresses);
                    DbUtils.AddParameter(cmd, "@EnableTrustedAddresses", EnableTrustedAddresses);
                    DbUtils.AddParameter(cmd, "@EnableBannedAddresses", EnableBannedAddresses);
                    DbUtils.AddParameter(cmd, "@EnableSpf", EnableSpf);
                    DbUtils.AddParameter(cmd, "@SpfFail", SpfFail);
                    DbUtils.AddParameter(cmd, "@SpfOption", SpfOption);
                    DbUtils.AddParameter(cmd, "@SpfSoftFail", SpfSoftFail);
                    DbUtils.AddParameter(cmd, "@SpfInconclusive", SpfInconclusive);
                    DbUtils.AddParameter(cmd, "@SpfDoNotReject", SpfDoNotReject);
                    DbUtils.AddParameter(cmd, "@RequireReversePtr", RequireReversePtr);
                    DbUtils.AddParameter(cmd, "@RequireReversePtrMatching", RequireReversePtrMatching);
                    DbUtils.AddParameter(cmd, "@EnableLockout", EnableLockout);
                    DbUtils.AddParameter(cmd, "@LockoutErrorsCount", LockoutErrorsCount);
                    DbUtils.AddParameter(cmd, "@LockoutGracePeriod", LockoutGracePeriod);
                    DbUtils.AddParameter(cmd, "@LockoutPeriod", LockoutPeriod);
                    DbUtils.AddParameter(cmd, "@XEnvelope", XEnvelope);
                    DbUtils.AddParameter(cmd, "@XAuthenticatedUser", XAuthenticatedUser);
                    DbUtils.AddParameter(cmd, "@HidePasswords", HidePasswords);
                    // Besides filling the parameter, this rewrites the property, so after saving a
                    // blank OutgoingIp reads "Any Available". Trim throws if the property was set
                    // to null.
                    if (string.IsNullOrEmpty(OutgoingIp.Trim())) OutgoingIp = "Any Available";
                    DbUtils.AddParameter(cmd, "@OutgoingIp", OutgoingIp);
                    // A blank IPv6 address, or any address while EnableOutIPv6 is false, is
                    // replaced with "Any Available" both here in the property and in the stored
                    // column.
                    if (string.IsNullOrEmpty(OutgoingIpV6.Trim()) || !EnableOutIPv6) OutgoingIpV6 = "Any Available";
                    DbUtils.AddParameter(cmd, "@OutgoingIpV6", OutgoingIpV6);
                    DbUtils.AddParameter(cmd, "@CacheDnsData", CacheDnsData);
                    DbUtils.AddParameter(cmd, "@IncludeFromCountryHeader", IncludeFromCountryHeader);
                    // Writes the backing field with spaces removed, the same text the CountryList
                    // getter returns.
                    DbUtils.AddParameter(cmd, "@CountryList", countryList.Replace(" ", ""));
                    // Keeps the value 2 out of the table by turning it into 0, matching the
                    // mapping applied on load; the property changes too.
                    if (ExcludeCountries == 2) ExcludeCountries = 0;
                    DbUtils.AddParameter(cmd, "@ExcludeCountries", ExcludeCountries);
                    // The raw field is written so that 0 is stored as 0; using the property would
                    // turn it into 150.
                    DbUtils.AddParameter(cmd, "@MaxAllowedMessageSize", maxAllowedMessageSize);
                    DbUtils.AddParameter(cmd, "@StrictSmtp", StrictSmtp);
                    // Forces the property as well as the stored value, so any other character set
                    // assigned earlier is lost.
                    DefaultCharSet = "iso-8859-1";
                    DbUtils.AddParameter(cmd, "@DefaultCharSet", DefaultCharSet);
                    DbUtils.AddParameter(cmd, "@ImapSearchList", ImapSearchList);
                    DbUtils.AddParameter(cmd, "@CheckDomainKeys", CheckDomainKeys);
                    // The EnableParanoid column receives this flag under the @EnableOutIPv6
                    // parameter name.
                    DbUtils.AddParameter(cmd, "@EnableOutIPv6", EnableOutIPv6);
                    DbUtils.AddParameter(cmd, "@UseParanoidAccounts", UseParanoidAccounts);
                    DbUtils.AddParameter(cmd, "@EnableUserStatistics", EnableUserStatistics);
                    DbUtils.AddParameter(cmd, "@SimpleReceive", SimpleReceive);
                    DbUtils.AddParameter(cmd, "@DisableRemoting", DisableRemoting);
                    DbUtils.AddParameter(cmd, "@LogRemoting", LogRemoting);
                    DbUtils.AddParameter(cmd, "@RemotingPort", RemotingPort);
                    DbUtils.AddParameter(cmd, "@RemotingUrl", RemotingUrl);
                    DbUtils.AddParameter(cmd, "@RemotingPassword", EncDec.Encrypt(RemotingPassword));
                    DbUtils.AddParameter(cmd, "@BounceOriginalSize", BounceOriginalSize);
                    DbUtils.AddParameter(cmd, "@SmtpLimit", SmtpLimit);
                    DbUtils.AddParameter(cmd, "@SecSmtpLimit", SecSmtpLimit);
                    DbUtils.AddParameter(cmd, "@ImapLimit", ImapLimit);
                    DbUtils.AddParameter(cmd, "@PopLimit", PopLimit);
                    DbUtils.AddParameter(cmd, "@PwdMinLength", PwdMinLength);
                    DbUtils.AddParameter(cmd, "@PwdRequiredChars", PwdRequiredChars);
                    DbUtils.AddParameter(cmd, "@DeliveryQueuePeriod", DeliveryQueuePeriod);
                    DbUtils.AddParameter(cmd, "@HashPasswords", HashPasswords);
                    DbUtils.AddParameter(cmd, "@MaxRcptTo", MaxRcptTo);
                    DbUtils.AddParameter(cmd, "@WebTokenExpiry", WebTokenExpiry);
                    DbUtils.AddParameter(cmd, "@NumberOfLogLines", NumberOfLogLines);
                    DbUtils.AddParameter(cmd, "@HourlyLogs", HourlyLogs);
                    DbUtils.AddParameter(cmd, "@CheckRouting", CheckRouting);
                    DbUtils.AddParameter(cmd, "@BroadcastAccount", BroadcastAccount);
                    DbUtils.AddParameter(cmd, "@ClamAVEnabled", ClamAVEnabled);
                    DbUtils.AddParameter(cmd, "@ClamAVLimit", ClamAVLimit);
                    DbUtils.AddParameter(cmd, "@ClamAVPath", ClamAVPath);
                    DbUtils.AddParameter(cmd, "@CheckDomainNames", CheckDomainNames);
                    DbUtils.AddParameter(cmd, "@ConnMonFreq", ConnMonFreq);
                    DbUtils.AddParameter(cmd, "@UseSize", UseSize);
                    DbUtils.AddParameter(cmd, "@UseDsn", UseDsn);
                    DbUtils.AddParameter(cmd, "@UseAuth", UseAuth);
                    DbUtils.AddParameter(cmd, "@UseChunking", UseChunking);
                    DbUtils.AddParameter(cmd, "@UseVrfy", UseVrfy);
                    DbUtils.AddParameter(cmd, "@UseEtrn", UseEtrn);
                    // A literal false is written, so the UsePipelining property never reaches the
                    // table.
                    DbUtils.AddParameter(cmd, "@UsePipelining", false);
                    DbUtils.AddParameter(cmd, "@MaxOutboxMessages", MaxOutboxMessages);
                    DbUtils.AddParameter(cmd, "@SharedFolderPrefix", SharedFolderPrefix);
                    // A char parameter; FillDataAsync reads it back with Convert.ToChar and falls
                    // back to '.' if that fails.
                    DbUtils.AddParameter(cmd, "@ImapSeparator", ImapSeparator);
                    DbUtils.AddParameter(cmd, "@PtrExceptions", PtrExceptions);
                    DbUtils.AddParameter(cmd, "@BufferedImap", BufferedImap);
                    DbUtils.AddParameter(cmd, "@TrustedSendersEnabled", TrustedSendersEnabled);
                    DbUtils.AddParameter(cmd, "@TrustedSenders", TrustedSenders);
                    // The BounceOnlyToLocalUsers column has no property here and is always set to
                    // false; loading selects it but never reads it.
                    DbUtils.AddParameter(cmd, "@BounceOnlyToLocalUsers", false);
                    DbUtils.AddParameter(cmd, "@CheckReceivedHeaders", CheckReceivedHeaders);
                    DbUtils.AddParameter(cmd, "@SmtpReceiveMethod", SmtpReceiveMethod);
                    DbUtils.AddParameter(cmd, "@DisableSmtpStartTls", DisableSmtpStartTls);
                    DbUtils.AddParameter(cmd, "@DisableSecSmtpStartTls", DisableSecSmtpStartTls);
                    DbUtils.AddParameter(cmd, "@DisablePopStartTls", DisablePopStartTls);
                    DbUtils.AddParameter(cmd, "@DisableImapStartTls", DisableImapStartTls);
                    DbUtils.AddParameter(cmd, "@CertFileName", CertFileName);
                    DbUtils.AddParameter(cmd, "@CertFilePassword", EncDec.Encrypt(CertFilePassword));
                    DbUtils.AddParameter(cmd, "@CertSerialNumber", CertSerialNumber);
                    DbUtils.AddParameter(cmd, "@UseStartTlsForDelivery", UseStartTlsForDelivery);
                    DbUtils.AddParameter(cmd, "@OptimizedDelivery", OptimizedDelivery);
                    DbUtils.AddParameter(cmd, "@AllowPinging", AllowPinging);
                    DbUtils.AddParameter(cmd, "@DeliveryIsSuspended", DeliveryIsSuspended);
                    DbUtils.AddParameter(cmd, "@SecureSmtpPort", SecureSmtpPort);
                    DbUtils.AddParameter(cmd, "@SecurePop3Port", SecurePop3Port);
                    DbUtils.AddParameter(cmd, "@SecureImapPort", SecureImapPort);
                    DbUtils.AddParameter(cmd, "@ImapIdleTimeout", ImapIdleTimeout);
                    DbUtils.AddParameter(cmd, "@InTls1", InTls1);
                    DbUtils.AddParameter(cmd, "@InTls11", InTls11);
                    DbUtils.AddParameter(cmd, "@InTls12", InTls12);
                    DbUtils.AddParameter(cmd, "@InTls13", InTls13);
                    DbUtils.AddParameter(cmd, "@OutTls1", OutTls1);
                    DbUtils.AddParameter(cmd, "@OutTls11", OutTls11);
                    DbUtils.AddParameter(cmd, "@OutTls12", OutTls12);
                    DbUtils.AddParameter(cmd, "@OutTls13", OutTls13);
                    DbUtils.AddParameter(cmd, "@ImapLoginDisabled", ImapLoginDisabled);
                    DbUtils.AddParameter(cmd, "@SmtpNoRelayOnPrimary", SmtpNoRelayOnPrimary);
                    DbUtils.AddParameter(cmd, "@OnlySecureSmtp", OnlySecureSmtp);
                    DbUtils.AddParameter(cmd, "@OnlySecurePop3", OnlySecurePop3);
                    DbUtils.AddParameter(cmd, "@UseMXService", UseMXService);
                    DbUtils.AddParameter(cmd, "@UseSoundex", UseSoundex);
                    DbUtils.AddParameter(cmd, "@GeolocationAPIKey", GeolocationAPIKey);
                    DbUtils.AddParameter(cmd, "@GeolocationSecure", GeolocationSecure);
                    DbUtils.AddParameter(cmd, "@ShowFailedPasswords", ShowFailedPasswords);
                    DbUtils.AddParameter(cmd, "@SecureWebPort", SecureWebPort);
                    DbUtils.AddParameter(cmd, "@UseSeparateLogs", UseSeparateLogs);
                    DbUtils.AddParameter(cmd, "@WebPort", WebPort);
                    DbUtils.AddParameter(cmd, "@LogWeb", LogWeb);
                    DbUtils.AddParameter(cmd, "@WebSessionLength", WebSessionLength);
                    DbUtils.AddParameter(cmd, "@NoStartTls", NoStartTls);
                    DbUtils.AddParameter(cmd, "@UdpLink", UdpLink);
                    DbUtils.AddParameter(cmd, "@EnableAPOP", EnableAPOP);
                    DbUtils.AddParameter(cmd, "@EnableSmtpCramMD5", EnableSmtpCramMD5);
                    DbUtils.AddParameter(cmd, "@EnableImapCramMD5", EnableImapCramMD5);
                    DbUtils.AddParameter(cmd, "@NoEventLog", NoEventLog);
                    DbUtils.AddParameter(cmd, "@IncludeXFromIPheader", IncludeXFromIPHeader);
                    DbUtils.AddParameter(cmd, "@MinimalReceivedHeader", MinimalReceivedHeader);
                    DbUtils.AddParameter(cmd, "@SecureOnlySmtp", SecureOnlySmtp);
                    DbUtils.AddParameter(cmd, "@SecureOnlyDelivery", SecureOnlyDelivery);
                    if (!UseStartTlsForDelivery) SecureOnlyDelivery = false;
                    DbUtils.AddParameter(cmd, "@ProfileName", "Default");
                    // The affected row count is ignored, so a missing Default profile row is not
                    // reported.
                    await cmd.ExecuteNonQueryAsync();
                }

                // Runs only after the ServerSettings update completes, on the same connection, so
                // any exception there skips this second table.
                await UpdateNewOptionsAsync(conn);
            }
            finally
            {
                // Closes the connection even when either UPDATE throws; the exception still
                // propagates to the caller.
                conn.Close();
            }
        }

        /// <summary>
        /// Blocking wrapper over FillDataAsync, used by the connection-string constructor and
        /// Create; unlike UpdateAsync it has no "dummy" branch for XML.
        /// </summary>
        public void FillData(string connString)
        {
            FillDataAsync(connString).Wait();
        }

        /// <summary>
        /// Writes to the fixed XmlFileName; UpdateAsync calls this for the "dummy" connection
        /// string.
        /// </summary>
        public void SaveDataToXml()
        {
            SaveDataToXml(XmlFileName);
        }

        /// <summary>
        /// The StreamWriter creates or overwrites the file, so an existing settings file is
        /// replaced entirely.
        /// </summary>
        public void SaveDataToXml(string fileName)
        {
            using (var sw = new StreamWriter(fileName))
            {
                using (var writer = new XmlTextWriter(sw))
                {
                    // Indented four spaces per level; the formatting has no effect on how the file
                    // is read back.
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 4;
                    // XmlSerializer writes public read/write properties, so get-only
                    // CurrentDnsServer and the private fields are left out, while CountryList and
                    // MaxAllowedMessageSize are saved through their adjusting getters.
                    XmlSerializer xml = new XmlSerializer(typeof(SqlServerOptions));
                    xml.Serialize(writer, this);
                }
            }
        }

        /// <summary>
        /// Loads the ServiceOptions flags on the connection FillDataAsync opened, after its
        /// ServerSettings reader has been closed, so only one reader is open on the connection at a
        /// time.
        /// </summary>
        private async Task GetNewOptionsAsync(System.Data.Common.DbConnection conn)
        {
            var cmdString =
                "SELECT EnableSmtp,EnableSecondarySmtp,EnableImap,EnablePop,EnableWeb,EnableDelivery,GeoIpSmtp,GeoIpSecSmtp,GeoIpImap,GeoIpPop3,GeoIpWeb FROM ServiceOptions WHERE ProfileName=@ProfileName";
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = cmdString;
                DbUtils.AddParameter(cmd, "@ProfileName", "Default");
                var reader = await cmd.ExecuteReaderAsync();
                try
                {
                    // Only the first matching row is read; with no row these properties keep their
                    // current values.
                    if (await reader.ReadAsync())
                    {
                        // Convert.ToBoolean throws on a database null, so every flag column here
                        // must hold a value.
                        EnableSmtp = Convert.ToBoolean(reader["EnableSmtp"]);
                        EnableSecondarySmtp = Convert.ToBoolean(reader["EnableSecondarySmtp"]);
                        EnableImap = Convert.ToBoolean(reader["EnableImap"]);
                        EnablePop = Convert.ToBoolean(reader["EnablePop"]);
                        EnableWeb = Convert.ToBoolean(reader["EnableWeb"]);
                        EnableDelivery = Convert.ToBoolean(reader["EnableDelivery"]);
                        GeoIpSmtp = Convert.ToBoolean(reader["GeoIpSmtp"]);
                        GeoIpSecSmtp = Convert.ToBoolean(reader["GeoIpSecSmtp"]);
                        GeoIpImap = Convert.ToBoolean(reader["GeoIpImap"]);
                        GeoIpPop3 = Convert.ToBoolean(reader["GeoIpPop3"]);
                        GeoIpWeb = Convert.ToBoolean(reader["GeoIpWeb"]);
                    }
                }
                finally
                {
                    // Closed in finally so the connection can be used or closed by the caller even
                    // when a conversion throws.
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Loads every ServerSettings column for the Default profile and then the ServiceOptions
        /// flags. If no row matches, nothing is assigned and the OutgoingIp checks are skipped, so
        /// the properties keep their previous values.
        /// </summary>
        public async Task FillDataAsync(string connString)
        {
            var conn = DbUtils.CreateConnection(connString);
            await conn.OpenAsync();
            try
            {
                // The column list must match the reader keys below; renamed columns include
                // EnableSecurePop3, BindIP and EnableParanoid, and BounceOnlyToLocalUsers is
                // selected but not read.
                var cmdString =
                    "SELECT LogSmtp,EnableSecureSmtp,EnableSecureImap,EnableSecurePop3,EnableSecureWeb,SmtpPort,LogSecondarySmtp,SecondarySmtpPort,LogPop,PopPort,LogImap,ImapPort,LogDelivery,AllowRemoteDelivery,DeliveryAttempts,BounceDeliveryAttempts,DeliveryInterval,DeliveryIntervalIncrement,DeliveryWarningsAfter,MaxDeliveryThreads,DnsServer,LocalHost,BouncesFrom,SmtpGreeting,SmtpLoginTimeout,SmtpPopTimeout,DnsTimeout,LogToFile,LogDateTimeFormat,LogOnScreen,CleanUpDatabases,KeepOutboxItems,FastReceive,EnableSmtpAuthentication,AuthUsePop3Credentials,AuthUserName,AuthPassword,EnablePopBeforeSmtp,PBSValidityInterval,EnableAllowedOnlyAddresses,EnableTrustedAddresses,EnableBannedAddresses,EnableSpf,SpfOption,SpfFail,SpfSoftFail,SpfInconclusive,SpfDoNotReject,RequireReversePtr,RequireReversePtrMatching,EnableLockout,LockoutErrorsCount,LockoutGracePeriod,LockoutPeriod,XEnvelope,XAuthenticatedUser,HidePasswords,OutgoingIp,BindIP,CacheDnsData,IncludeFromCountryHeader,CountryList,ExcludeCountries,MaxAllowedMessageSize,StrictSmtp,DefaultCharSet,ImapSearchList,CheckDomainKeys,EnableParanoid,UseParanoidAccounts,EnableUserStatistics,SimpleReceive,DisableRemoting,LogRemoting,RemotingPort,RemotingUrl,RemotingPassword,BounceOriginalSize,SmtpLimit,SecSmtpLimit,ImapLimit,PopLimit,PwdMinLength,PwdRequiredChars,DeliveryQueuePeriod,HashPasswords,MaxRcptTo,WebTokenExpiry,NumberOfLogLines,HourlyLogs,CheckRouting,BroadcastAccount,ClamAVEnabled,ClamAVLimit,ClamAVPath,CheckDomainNames,ConnMonFreq,UseSize,UseDsn,UseAuth,UseChunking,UseVrfy,UseEtrn,UsePipelining,MaxOutboxMessages,SharedFolderPrefix,ImapSeparator,PtrExceptions,BufferedImap,TrustedSendersEnabled,TrustedSenders,BounceOnlyToLocalUsers,CheckReceivedHeaders,SmtpReceiveMethod,DisableSmtpStartTls,DisableSecSmtpStartTls,DisablePopStartTls,DisableImapStartTls,CertFileName,CertFilePassword,CertSerialNumber,UseStartTlsForDelivery,OptimizedDelivery,AllowPinging,DeliveryIsSuspended,SecureSmtpPort,SecurePop3Port,SecureImapPort,ImapIdleTimeout,InTls1,InTls11,InTls12,InTls13,OutTls1,OutTls11,OutTls12,OutTls13,ImapLoginDisabled,SmtpNoRelayOnPrimary,OnlySecureSmtp,OnlySecurePop3,UseMXService,UseSoundex,GeolocationAPIKey,GeolocationSecure,ShowFailedPasswords,SecureWebPort,UseSeparateLogs,WebPort,LogWeb,WebSessionLength,NoStartTls,UdpLink,EnableAPOP,EnableSmtpCramMD5,EnableImapCramMD5,NoEventLog,IncludeXFromIPHeader,MinimalReceivedHeader,SecureOnlySmtp,SecureOnlyDelivery FROM ServerSettings WHERE ProfileName=@ProfileName";
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = cmdString;
                    DbUtils.AddParameter(cmd, "@ProfileName", "Default");
                    // The reader is read inside try and closed in finally before
                    // GetNewOptionsAsync opens another reader on the same connection.
                    var reader = await cmd.ExecuteReaderAsync();
                    try
                    {
                        // Only one row is read; a second row for the same profile would be
                        // ignored.
                        if (await reader.ReadAsync())
                        {
                            // Numeric and flag columns go through Convert.ToInt32 or
                            // Convert.ToBoolean, which throw on a database null, while
                            // Convert.ToString turns a null text column into "" instead of
                            // failing.
                            LogSmtp = Convert.ToBoolean(reader["LogSmtp"]);
                            EnableSecureSmtp = Convert.ToBoolean(reader["EnableSecureSmtp"]);
                            EnableSecureImap = Convert.ToBoolean(reader["EnableSecureImap"]);
                            EnableSecurePop = Convert.ToBoolean(reader["EnableSecurePop3"]);
                            EnableSecureWeb = Convert.ToBoolean(reader["EnableSecureWeb"]);
                            SmtpPort = Convert.ToInt32(reader["SmtpPort"]);
                            LogSecondarySmtp = Convert.ToBoolean(reader["LogSecondarySmtp"]);
                            SecondarySmtpPort = Convert.ToInt32(reader["SecondarySmtpPort"]);
                            LogPop = Convert.ToBoolean(reader["LogPop"]);
                            PopPort = Convert.ToInt32(reader["PopPort"]);
                            LogImap = Convert.ToBoolean(reader["LogImap"]);
                            ImapPort = Convert.ToInt32(reader["ImapPort"]);
                            LogDelivery = Convert.ToBoolean(reader["LogDelivery"]);
                            AllowRemoteDelivery = Convert.ToBoolean(reader["AllowRemoteDelivery"]);
                            DeliveryAttempts = Convert.ToInt32(reader["DeliveryAttempts"]);
                            BounceDeliveryAttempts = Convert.ToInt32(reader["BounceDeliveryAttempts"]);
                            DeliveryInterval = Convert.ToInt32(reader["DeliveryInterval"]);
                            DeliveryIntervalIncrement = Convert.ToInt32(reader["DeliveryIntervalIncrement"]);
                            DeliveryWarningsAfter = Convert.ToInt32(reader["DeliveryWarningsAfter"]);
                            MaxDeliveryThreads = Convert.ToInt32(reader["MaxDeliveryThreads"]);
                            // Only the ends of the whole list are trimmed; spaces around inner
                            // commas stay, and CurrentDnsServer trims the first entry itself.
                            DnsServers = Convert.ToString(reader["DnsServer"]).Trim();
                            LocalHost = Convert.ToString(reader["LocalHost"]).Trim();

                            BouncesFrom = Convert.ToString(reader["BouncesFrom"]).Trim();
                            SmtpGreeting = Convert.ToString(reader["SmtpGreeting"]).Trim();
                            SmtpLoginTimeout = Convert.ToInt32(reader["SmtpLoginTimeout"]);
                            SmtpPopTimeout = Convert.ToInt32(reader["SmtpPopTimeout"]);
                            DnsTimeout = Convert.ToInt32(reader["DnsTimeout"]);
                            LogToFile = Convert.ToBoolean(reader["LogToFile"]);
                            LogDateTimeFormat = Convert.ToString(reader["LogDateTimeFormat"]).Trim();
                            LogOnScreen = Convert.ToBoolean(reader["LogOnScreen"]);
                            CleanUpDatabases = Convert.ToBoolean(reader["CleanUpDatabases"]);
                            KeepOutboxItems = Convert.ToBoolean(reader["KeepOutboxItems"]);
                            FastReceive = Convert.ToBoolean(reader["FastReceive"]);

                            EnableSmtpAuthentication = Convert.ToBoolean(reader["EnableSmtpAuthentication"]);
                            AuthUsePop3Credentials = Convert.ToBoolean(reader["AuthUsePop3Credentials"]);
                            AuthUserName = Convert.ToString(reader["AuthUserName"]);
                            // The stored text is trimmed before EncDec.Decrypt, so padding added
                            // by a fixed-width column does not reach the decryption.
                            AuthPassword = EncDec.Decrypt(Convert.ToString(reader["AuthPassword"]).Trim());

                            EnablePopBeforeSmtp = Convert.ToBoolean(reader["EnablePopBeforeSmtp"]);
                            PbsValidityInterval = Convert.ToInt32(reader["PBSValidityInterval"]);

                            EnableAllowedOnlyAddresses = Convert.ToBoolean(reader["EnableAllowedOnlyAddresses"]);
                            EnableTrustedAddresses = Convert.ToBoolean(reader["EnableTrustedAddresses"]);
                            EnableBannedAddresses = Convert.ToBoolean(reader["EnableBannedAddresses"]);

                            EnableSpf = Convert.ToBoolean(reader["EnableSpf"]);
                            SpfOption = Convert.ToInt32(reader["SpfOption"]);
                            SpfFail = Convert.ToBoolean(reader["SpfFail"]);
                            SpfSoftFail = Convert.ToBoolean(reader["SpfSoftFail"]);
                            SpfInconclusive = Convert.ToBoolean(reader["SpfInconclusive"]);
                            SpfDoNotReject = Convert.ToBoolean(reader["SpfDoNotReject"]);
                            RequireReversePtr = Convert.ToBoolean(reader["RequireReversePtr"]);
                            RequireReversePtrMatching = Convert.ToBoolean(reader["RequireReversePtrMatching"]);

                            EnableLockout = Convert.ToBoolean(reader["EnableLockout"]);
                            LockoutErrorsCount = Convert.ToInt32(reader["LockoutErrorsCount"]);
                            LockoutGracePeriod = Convert.ToInt32(reader["LockoutGracePeriod"]);
                            LockoutPeriod = Convert.ToInt32(reader["LockoutPeriod"]);

                            XEnvelope = Convert.ToBoolean(reader["XEnvelope"]);
                            XAuthenticatedUser = Convert.ToBoolean(reader["XAuthenticatedUser"]);
                            HidePasswords = Convert.ToBoolean(reader["HidePasswords"]);
                            OutgoingIp = Convert.ToString(reader["OutgoingIp"]).Trim();
                            // The IPv6 address is read from the BindIp column; its key differs in
                            // case from the BindIP name in the SELECT list.
                            OutgoingIpV6 = Convert.ToString(reader["BindIp"]).Trim();
                            CacheDnsData = Convert.ToBoolean(reader["CacheDnsData"]);
                            IncludeFromCountryHeader = Convert.ToBoolean(reader["IncludeFromCountryHeader"]);
                            // Written to the backing field directly; spaces inside the list are
                            // kept here and removed only by the CountryList getter and when
                            // saving.
                            countryList = Convert.ToString(reader["CountryList"]).Trim();
                            ExcludeCountries = Convert.ToInt32(reader["ExcludeCountries"]);
                            // Turns a stored 2 into 0 in the same way as saving, so 2 never
                            // reaches the rest of the program through this property.
                            if (ExcludeCountries == 2) ExcludeCountries = 0;

                            // Stored raw, so a 0 in the table makes MaxAllowedMessageSize report
                            // 150.
                            maxAllowedMessageSize = Convert.ToInt32(reader["MaxAllowedMessageSize"]);
                            StrictSmtp = Convert.ToBoolean(reader["StrictSmtp"]);
                            // The DefaultCharSet column is not read; the property is always set to
                            // "iso-8859-1".
                            DefaultCharSet = "iso-8859-1";

                            ImapSearchList = Convert.ToBoolean(reader["ImapSearchList"]);
                            CheckDomainKeys = Convert.ToBoolean(reader["CheckDomainKeys"]);

                            // The EnableParanoid column feeds EnableOutIPv6, which the IPv6 check
                            // at the end of this block uses.
                            EnableOutIPv6 = Convert.ToBoolean(reader["EnableParanoid"]);
                            UseParanoidAccounts = Convert.ToBoolean(reader["UseParanoidAccounts"]);
                            EnableUserStatistics = Convert.ToBoolean(reader["EnableUserStatistics"]);
                            SimpleReceive = Convert.ToBoolean(reader["SimpleReceive"]);
                            DisableRemoting = Convert.ToBoolean(reader["DisableRemoting"]);
                            LogRemoting = Convert.ToBoolean(reader["LogRemoting"]);
                            RemotingPort = Convert.ToInt32(reader["RemotingPort"]);
                            RemotingUrl = Convert.ToString(reader["RemotingUrl"]).Trim();
                            RemotingPassword = EncDec.Decrypt(Convert.ToString(reader["RemotingPassword"]).Trim());
                            BounceOriginalSize = Convert.ToInt32(reader["BounceOriginalSize"]);
                            SmtpLimit = Convert.ToInt32(reader["SmtpLimit"]);
                            SecSmtpLimit = Convert.ToInt32(reader["SecSmtpLimit"]);
                            ImapLimit = Convert.ToInt32(reader["ImapLimit"]);
                            PopLimit = Convert.ToInt32(reader["PopLimit"]);
                            PwdMinLength = Convert.ToInt32(reader["PwdMinLength"]);
                            PwdRequiredChars = Convert.ToString(reader["PwdRequiredChars"]).Trim();
                            DeliveryQueuePeriod = Convert.ToInt32(reader["DeliveryQueuePeriod"]);
                            HashPasswords = Convert.ToBoolean(reader["HashPasswords"]);
                            MaxRcptTo = Convert.ToInt32(reader["MaxRcptTo"]);
                            WebTokenExpiry = Convert.ToInt32(reader["WebTokenExpiry"]);
                            NumberOfLogLines = Convert.ToInt32(reader["NumberOfLogLines"]);
                            HourlyLogs = Convert.ToBoolean(reader["HourlyLogs"]);
                            CheckRouting = Convert.ToBoolean(reader["CheckRouting"]);
                            BroadcastAccount = Convert.ToString(reader["BroadcastAccount"]).Trim();

                            ClamAVEnabled = Convert.ToBoolean(reader["ClamAVEnabled"]);
                            ClamAVLimit = Convert.ToInt32(reader["ClamAVLimit"]);
                            ClamAVPath = Convert.ToString(reader["ClamAVPath"]).Trim();
                            CheckDomainNames = Convert.ToBoolean(reader["CheckDomainNames"]);

                            ConnMonFreq = Convert.ToInt32(reader["ConnMonFreq"]);

                            UseSize = Convert.ToBoolean(reader["UseSize"]);
                            UseDsn = Convert.ToBoolean(reader["UseDsn"]);
                            UseAuth = Convert.ToBoolean(reader["UseAuth"]);
                            UseChunking = Convert.ToBoolean(reader["UseChunking"]);
                            UseVrfy = Convert.ToBoolean(reader["UseVrfy"]);
                            UseEtrn = Convert.ToBoolean(reader["UseEtrn"]);
                            // The column is still read and converted, so a null there still
                            // throws, but its value is then replaced with false.
                            UsePipelining = Convert.ToBoolean(reader["UsePipelining"]);
                            UsePipelining = false;
                            MaxOutboxMessages = Convert.ToInt32(reader["MaxOutboxMessages"]);
                            SharedFolderPrefix = Convert.ToString(reader["SharedFolderPrefix"]).Trim();
                            // Fetched as an object so that the conversion below can be guarded on
                            // its own.
                            var tmp = reader["ImapSeparator"];
                            try
                            {
                                // Convert.ToChar accepts a one-character string or a numeric code;
                                // a longer or empty string, or a database null, throws and is
                                // caught below.
                                ImapSeparator = Convert.ToChar(tmp);
                            }
                            catch
                            {
                                // Any failed conversion gives '.', the same value as the
                                // property's initialiser.
                                ImapSeparator = '.';
                            }

                            PtrExceptions = Convert.ToString(reader["PtrExceptions"]).Trim();

                            BufferedImap = Convert.ToBoolean(reader["BufferedImap"]);
                            TrustedSendersEnabled = Convert.ToBoolean(reader["TrustedSendersEnabled"]);
                            TrustedSenders = Convert.ToString(reader["TrustedSenders"]).Trim();

                            CheckReceivedHeaders = Convert.ToBoolean(reader["CheckReceivedHeaders"]);

                            SmtpReceiveMethod = Convert.ToInt32(reader["SmtpReceiveMethod"]);

                            DisableSmtpStartTls = Convert.ToBoolean(reader["DisableSmtpStartTls"]);
                            DisableSecSmtpStartTls = Convert.ToBoolean(reader["DisableSecSmtpStartTls"]);
                            DisablePopStartTls = Convert.ToBoolean(reader["DisablePopStartTls"]);
                            DisableImapStartTls = Convert.ToBoolean(reader["DisableImapStartTls"]);
                            CertFileName = Convert.ToString(reader["CertFileName"]).Trim();
                            CertFilePassword = EncDec.Decrypt(Convert.ToString(reader["CertFilePassword"]).Trim());
                            CertSerialNumber = Convert.ToString(reader["CertSerialNumber"]).Trim();
                            UseStartTlsForDelivery = Convert.ToBoolean(reader["UseStartTlsForDelivery"]);
                            OptimizedDelivery = Convert.ToBoolean(reader["OptimizedDelivery"]);
                            AllowPinging = Convert.ToBoolean(reader["AllowPinging"]);
                            DeliveryIsSuspended = Convert.ToBoolean(reader["DeliveryIsSuspended"]);

                            SecureSmtpPort = Convert.ToInt32(reader["SecureSmtpPort"]);
                            SecurePop3Port = Convert.ToInt32(reader["SecurePop3Port"]);
                            SecureImapPort = Convert.ToInt32(reader["SecureImapPort"]);
                            ImapIdleTimeout = Convert.ToInt32(reader["ImapIdleTimeout"]);

                            InTls1 = Convert.ToBoolean(reader["InTls1"]);
                            InTls11 = Convert.ToBoolean(reader["InTls11"]);
                            InTls12 = Convert.ToBoolean(reader["InTls12"]);
                            InTls13 = Convert.ToBoolean(reader["InTls13"]);
                            OutTls1 = Convert.ToBoolean(reader["OutTls1"]);
                            OutTls11 = Convert.ToBoolean(reader["OutTls11"]);
                            OutTls12 = Convert.ToBoolean(reader["OutTls12"]);
                            OutTls13 = Convert.ToBoolean(reader["OutTls13"]);

                            ImapLoginDisabled = Convert.ToBoolean(reader["ImapLoginDisabled"]);

                            SmtpNoRelayOnPrimary = Convert.ToBoolean(reader["SmtpNoRelayOnPrimary"]);
                            OnlySecureSmtp = Convert.ToBoolean(reader["OnlySecureSmtp"]);
                            OnlySecurePop3 = Convert.ToBoolean(reader["OnlySecurePop3"]);
                            UseMXService = Convert.ToBoolean(reader["UseMXService"]);
                            UseSoundex = Convert.ToBoolean(reader["UseSoundex"]);
                            GeolocationAPIKey = Convert.ToString(reader["GeolocationAPIKey"]).Trim();
                            GeolocationSecure = Convert.ToBoolean(reader["GeolocationSecure"]);
                            ShowFailedPasswords = Convert.ToBoolean(reader["ShowFailedPasswords"]);
                            SecureWebPort = Convert.ToInt32(reader["SecureWebPort"]);
                            UseSeparateLogs = Convert.ToBoolean(reader["UseSeparateLogs"]);
                            WebPort = Convert.ToInt32(reader["WebPort"]);
                            WebSessionLength = Convert.ToInt32(reader["WebSessionLength"]);
                            // Stored without Trim, unlike the other text columns loaded here.
                            NoStartTls = Convert.ToString(reader["NoStartTls"]);
                            UdpLink = Convert.ToInt32(reader["UdpLink"]);
                            EnableAPOP = Convert.ToBoolean(reader["EnableAPOP"]);
                            EnableSmtpCramMD5 = Convert.ToBoolean(reader["EnableSmtpCramMD5"]);
                            EnableImapCramMD5 = Convert.ToBoolean(reader["EnableImapCramMD5"]);
                            NoEventLog = Convert.ToBoolean(reader["NoEventLog"]);
                            IncludeXFromIPHeader = Convert.ToBoolean(reader["IncludeXFromIPHeader"]);
                            MinimalReceivedHeader = Convert.ToBoolean(reader["MinimalReceivedHeader"]);
                            SecureOnlySmtp = Convert.ToBoolean(reader["SecureOnlySmtp"]);
                            SecureOnlyDelivery = Convert.ToBoolean(reader["SecureOnlyDelivery"]);
                            // LogWeb is read here, after WebPort and WebSessionLength, rather than
                            // in the order of the SELECT list; the key lookup by name makes the
                            // order irrelevant.
                            LogWeb = Convert.ToBoolean(reader["LogWeb"]);

                            // Runs after both address columns have been read. Any address for
                            // which NetUtils.IpAddressBelongsToUs returns false, including an
                            // empty one, is replaced by "Any Available".
                            if (!NetUtils.IpAddressBelongsToUs(OutgoingIp)) OutgoingIp = "Any Available";
                            // The IPv6 address is replaced both when the check fails and when
                            // EnableOutIPv6 is false, matching the rule UpdateAsync applies when
                            // saving.
                            if (!NetUtils.IpAddressBelongsToUs(OutgoingIpV6) || !EnableOutIPv6)
                                OutgoingIpV6 = "Any Available";
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }

                // Called only after the first reader is closed, because it opens its own reader on
                // this connection.
                await GetNewOptionsAsync(conn);
            }
            finally
            {
                // Closes the connection whatever happened above, so no open connection is left
                // behind by a failed conversion or query.
                conn.Close();
            }
        }

        /// <summary>
        /// Rebuilds a settings object from XmlFileName through the parameterless constructor and
        /// the public setters; properties missing from the file keep their initialisers.
        /// </summary>
        private static SqlServerOptions LoadFromXml()
        {
            var xml = new XmlSerializer(typeof(SqlServerOptions));
            using (var sr = new StreamReader(XmlFileName))
            {
                // The cast holds because the serializer is built for SqlServerOptions; a missing
                // file makes the StreamReader throw before deserialisation starts.
                return (SqlServerOptions)xml.Deserialize(sr);
            }
        }
    }
}
