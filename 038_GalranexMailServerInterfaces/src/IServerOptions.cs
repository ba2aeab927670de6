/*
 * Declares the contract for the mail server's runtime options: logging switches, listener ports
 * and enable flags for SMTP, POP3, IMAP and web, delivery retry counts and intervals, TLS version
 * toggles, spam and sender checks, and the credentials used by remoting and REST. All but one
 * member are read-write properties, so any code holding the interface can change an option.
 * CurrentDnsServer is the only read-only one. RotateDns and FillData each take a connection string
 * and return nothing, and the interface sets no order in which they must be called.
 */
namespace Galranex.MailServer.Interfaces
{
    /// <summary>
    /// An implementing class must supply every property and both methods, so adding a member here
    /// forces a change in each implementer.
    /// </summary>
    public interface IServerOptions
    {
        bool LogSmtp { get; set; }
        /// <summary>
        /// Ports are plain int values, so the interface puts no range on them; a number outside the
        /// TCP port range is not rejected at this level.
        /// </summary>
        int SmtpPort { get; set; }
        bool LogSecondarySmtp { get; set; }
        int SecondarySmtpPort { get; set; }
        bool LogPop { get; set; }
        int PopPort { get; set; }
        bool LogImap { get; set; }
        int ImapPort { get; set; }
        bool ImapSearchList { get; set; }
        bool LogDelivery { get; set; }
        bool AllowRemoteDelivery { get; set; }
        /// <summary>
        /// Attempt counts, intervals and thresholds are bare ints with no unit in the type, so the
        /// unit is fixed only by the code that reads them.
        /// </summary>
        int DeliveryAttempts { get; set; }
        int BounceDeliveryAttempts { get; set; }
        int DeliveryInterval { get; set; }
        int DeliveryIntervalIncrement { get; set; }
        int DeliveryWarningsAfter { get; set; }
        int MaxDeliveryThreads { get; set; }
        bool StrictSmtp { get; set; }
        /// <summary>
        /// DnsServers is held as a single string rather than a list, so more than one server has to
        /// be packed into that one value.
        /// </summary>
        string DnsServers { get; set; }
        /// <summary>
        /// Has only a getter, so code that sees the object only as IServerOptions can read this
        /// value but never assign it directly.
        /// </summary>
        string CurrentDnsServer { get; }
        string LocalHost { get; set; }
        string BouncesFrom { get; set; }
        string SmtpGreeting { get; set; }
        int SmtpLoginTimeout { get; set; }
        int SmtpPopTimeout { get; set; }
        int DnsTimeout { get; set; }
        bool LogToFile { get; set; }
        string LogDateTimeFormat { get; set; }
        bool LogOnScreen { get; set; }
        bool CleanUpDatabases { get; set; }
        bool KeepOutboxItems { get; set; }
        bool FastReceive { get; set; }
        bool EnableSmtpAuthentication { get; set; }
        bool AuthUsePop3Credentials { get; set; }
        string AuthUserName { get; set; }
        string AuthPassword { get; set; }
        bool EnablePopBeforeSmtp { get; set; }
        int PbsValidityInterval { get; set; }
        bool EnableTrustedAddresses { get; set; }
        bool EnableSpf { get; set; }
        /// <summary>
        /// SpfOption is an int that sits beside the separate SPF bool flags; the interface does not
        /// tie the number to those flags.
        /// </summary>
        int SpfOption { get; set; }
        bool SpfFail { get; set; }
        bool SpfSoftFail { get; set; }
        bool SpfInconclusive { get; set; }
        bool SpfDoNotReject { get; set; }
        bool RequireReversePtr { get; set; }
        bool RequireReversePtrMatching { get; set; }
        bool EnableLockout { get; set; }
        int LockoutErrorsCount { get; set; }
        int LockoutGracePeriod { get; set; }
        int LockoutPeriod { get; set; }
        bool XEnvelope { get; set; }
        bool XAuthenticatedUser { get; set; }
        bool HidePasswords { get; set; }
        string OutgoingIp { get; set; }
        bool CacheDnsData { get; set; }
        bool IncludeFromCountryHeader { get; set; }
        string CountryList { get; set; }
        int ExcludeCountries { get; set; }
        int MaxAllowedMessageSize { get; set; }
        string DefaultCharSet { get; set; }
        bool CheckDomainKeys { get; set; }
        bool UseParanoidAccounts { get; set; }
        bool EnableUserStatistics { get; set; }
        bool SimpleReceive { get; set; }
        bool DisableRemoting { get; set; }
        bool LogRemoting { get; set; }
        int RemotingPort { get; set; }
        string RemotingUrl { get; set; }
        string RemotingPassword { get; set; }
        /// <summary>
        /// The four limits that follow, one per listener, are independent ints; setting one does
        /// not change the others.
        /// </summary>
        int BounceOriginalSize { get; set; }
        int SmtpLimit { get; set; }
        int SecSmtpLimit { get; set; }
        int ImapLimit { get; set; }
        int PopLimit { get; set; }
        /// <summary>
        /// Minimum length for password
        /// </summary>
        int PwdMinLength { get; set; }
        /// <summary>
        /// chars for password
        /// </summary>
        string PwdRequiredChars { get; set; }

        int DeliveryQueuePeriod { get; set; }
        bool HashPasswords { get; set; }
        /// <summary>
        /// Max Recipients per message      
        /// </summary>
        int MaxRcptTo { get; set; }
        int WebTokenExpiry { get; set; }
        int NumberOfLogLines { get; set; }
        bool LogWeb { get; set; }
        int WebPort { get; set; }
        bool EnableAllowedOnlyAddresses { get; set; }
        bool EnableBannedAddresses { get; set; }
        string OutgoingIpV6 { get; set; }
        bool EnableOutIPv6 { get; set; }
        bool HourlyLogs { get; set; }
        bool CheckRouting { get; set; }
        string BroadcastAccount { get; set; }
        bool ClamAVEnabled { get; set; }
        int ConnMonFreq { get; set; }
        bool UseSize { get; set; }
        bool UseDsn { get; set; }
        bool UseAuth { get; set; }
        bool UseVrfy { get; set; }
        bool UseEtrn { get; set; }
        bool UsePipelining { get; set; }
        int MaxOutboxMessages { get; set; }
        string SharedFolderPrefix { get; set; }
        /// <summary>
        /// Declared as char, so the separator is always exactly one character, unlike the string
        /// SharedFolderPrefix above it.
        /// </summary>
        char ImapSeparator { get; set; }
        string PtrExceptions { get; set; }
        bool BufferedImap { get; set; }
        bool TrustedSendersEnabled { get; set; }
        string TrustedSenders { get; set; }
        bool CheckReceivedHeaders { get; set; }
        int SmtpReceiveMethod { get; set; }
        bool DisableSmtpStartTls { get; set; }
        bool DisableSecSmtpStartTls { get; set; }
        bool DisablePopStartTls { get; set; }
        bool DisableImapStartTls { get; set; }
        string CertSerialNumber { get; set; }
        bool UseStartTlsForDelivery { get; set; }
        bool OptimizedDelivery { get; set; }
        bool AllowPinging { get; set; }
        bool DeliveryIsSuspended { get; set; }
        int SecureSmtpPort { get; set; }
        int SecurePop3Port { get; set; }
        int SecureImapPort { get; set; }
        /// <summary>
        /// There are eight independent TLS version flags in two groups of four, In and Out, and the
        /// interface links none of them to another.
        /// </summary>
        bool InTls1 { get; set; }
        bool InTls11 { get; set; }
        bool InTls12 { get; set; }
        bool InTls13 { get; set; }
        bool OutTls1 { get; set; }
        bool OutTls11 { get; set; }
        bool OutTls12 { get; set; }
        bool OutTls13 { get; set; }
        /// <summary>
        /// Setting a protocol flag here does not change that protocol's port or its StartTLS
        /// switch; each is a separate property.
        /// </summary>
        bool ImapLoginDisabled { get; set; }
        bool SmtpNoRelayOnPrimary { get; set; }
        bool OnlySecureSmtp { get; set; }
        bool OnlySecurePop3 { get; set; }
        bool UseMXService { get; set; }
        bool UseSoundex { get; set; }
        string GeolocationAPIKey { get; set; }
        bool GeolocationSecure { get; set; }
        bool ShowFailedPasswords { get; set; }
        int SecureWebPort { get; set; }
        bool UseSeparateLogs { get; set; }
        int WebSessionLength { get; set; }
        int UdpLink { get; set; }
        bool EnableAPOP { get; set; }
        bool EnableSmtpCramMD5 { get; set; }
        bool NoEventLog { get; set; }
        bool IncludeXFromIPHeader { get; set; }
        bool SecureOnlySmtp { get; set; }
        bool SecureOnlyDelivery { get; set; }
        /// <summary>
        /// The Enable flags are kept apart from the port numbers, so a listener's port can be set
        /// while the listener itself stays switched off.
        /// </summary>
        bool EnableSmtp { get; set; }
        bool EnableSecondarySmtp { get; set; }
        bool EnableSecureSmtp { get; set; }
        bool EnableImap { get; set; }
        bool EnableSecureImap { get; set; }
        bool EnablePop { get; set; }
        bool EnableSecurePop { get; set; }
        bool EnableWeb { get; set; }
        bool EnableSecureWeb { get; set; }
        bool EnableDelivery { get; set; }
        bool GeoIpSmtp { get; set; }
        bool GeoIpSecSmtp { get; set; }
        bool GeoIpPop3 { get; set; }
        bool UseDMARC { get; set; }
        string RESTUserName { get; set; }
        string RESTPassword { get; set; }
        string RESTUrl { get; set; }
        string RESTSecureUrl { get; set; }
        string RESTKey { get; set; }
        bool UseSwagger { get; set; }
        /// <summary>
        /// ClamAVLimit and ClamAVPath are separate from the ClamAVEnabled flag above, so they can
        /// hold values while the feature is off.
        /// </summary>
        int ClamAVLimit { get; set; }
        string ClamAVPath { get; set; }
        bool CheckDomainNames { get; set; }
        bool UseChunking { get; set; }
        string CertFileName { get; set; }
        string CertFilePassword { get; set; }
        int ImapIdleTimeout { get; set; }
        string NoStartTls { get; set; }
        bool EnableImapCramMD5 { get; set; }
        bool MinimalReceivedHeader { get; set; }
        bool GeoIpImap { get; set; }
        bool GeoIpWeb { get; set; }
        /// <summary>
        /// Returns nothing, so any effect of this call can be seen only through the object's own
        /// state, such as CurrentDnsServer.
        /// </summary>
        void RotateDns(string connString);
        /// <summary>
        /// Like RotateDns, it takes the connection string as an argument instead of reading it from
        /// a property of this interface.
        /// </summary>
        void FillData(string connString);
    }
}
