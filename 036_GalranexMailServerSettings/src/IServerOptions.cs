namespace Galranex.MailServer.Settings
{
    public interface IServerOptions
    {
        bool DisableSmtp { get; set; }
        bool LogSmtp { get; set; }
        int SmtpPort { get; set; }
        bool DisableSecondarySmtp { get; set; }
        bool LogSecondarySmtp { get; set; }
        int SecondarySmtpPort { get; set; }
        bool DisablePop { get; set; }
        bool LogPop { get; set; }
        int PopPort { get; set; }
        bool DisableImap { get; set; }
        bool LogImap { get; set; }
        int ImapPort { get; set; }
        bool ImapSearchList { get; set; }
        bool DisableDelivery { get; set; }
        bool LogDelivery { get; set; }
        bool AllowRemoteDelivery { get; set; }
        int DeliveryAttempts { get; set; }
        int BounceDeliveryAttempts { get; set; }
        int DeliveryInterval { get; set; }
        int DeliveryIntervalIncrement { get; set; }
        int DeliveryWarningsAfter { get; set; }
        int MaxDeliveryThreads { get; set; }
        bool StrictSmtp { get; set; }
        string DnsServers { get; set; }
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
        string IpHome { get; set; }
        string OutgoingIp { get; set; }
        bool CacheDnsData { get; set; }
        bool IncludeFromCountryHeader { get; set; }
        string CountryList { get; set; }
        int ExcludeCountries { get; set; }
        int MaxAllowedMessageSize { get; set; }
        string DefaultCharSet { get; set; }
        bool CheckDomainKeys { get; set; }
        bool EnableParanoid { get; set; }
        bool UseParanoidAccounts { get; set; }
        bool EnableUserStatistics { get; set; }
        bool SimpleReceive { get; set; }
        bool DisableRemoting { get; set; }
        bool LogRemoting { get; set; }
        int RemotingPort { get; set; }
        string RemotingUrl { get; set; }
        string RemotingPassword { get; set; }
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
        void RotateDns(string connString);
        void FillData(string connString);
    }
}
