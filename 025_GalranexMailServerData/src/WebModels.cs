/*
 * Defines plain data shapes exchanged with the web and REST layer, and converts two of them to and
 * from the server's own records. WebUserRecord copies user fields to and from UserRecord, and
 * fills a fresh UserRecord from AssignDefaultsAsync before copying. WebOptions maps field by field
 * to and from Settings.SqlServerOptions, turning each Disable*StartTls flag into an
 * Enable*StartTls one. The remaining classes only carry settings whose defaults come from property
 * initializers, which a caller or deserializer sees whenever a field is not assigned.
 */
using Galranex.MailServer.Data.Records;
using Galranex.Internet;
using System;
using System.Collections.Generic;
using Galranex.MailServer.Data;

using Galranex.MailServer.DKIM;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Threading.Tasks;

namespace Galranex.MailServer.Data
{
    /// <summary>
    /// Names a group of domains; Domains starts as an empty list, so callers can add to it without
    /// a null check.
    /// </summary>
    public class WebDomainGroup
    {
        public string Name { get; set; }
        public int RecNo { get; set; } = -1;
        public List<string> Domains { get; set; } = new List<string>();

        public WebDomainGroup()
        {
        }
    }

    /// <summary>
    /// Web-facing view of a user that carries the same seven fields in both directions;
    /// ConfirmPassword is not among them.
    /// </summary>
    public class WebUserRecord
    {
        /// <summary>
        /// Copies field for field with no transformation, so Password goes across exactly as
        /// stored; a null userRecord throws on the first property read.
        /// </summary>
        public static WebUserRecord FromUserRecord(UserRecord userRecord)
        {
            return new WebUserRecord
            {
                RecNo = userRecord.RecNo,
                DomainGroup = userRecord.DomainGroup,
                UserName = userRecord.UserName,
                Password = userRecord.Password,
                Disabled = userRecord.Disabled,
                ForwardAddress = userRecord.ForwardAddress,
                KeepCopies = userRecord.KeepCopies
            };
        }

        /// <summary>
        /// Builds a new UserRecord rather than updating an existing one; within this method
        /// connString is passed only to AssignDefaultsAsync, and callers must await the result.
        /// </summary>
        public static async Task<UserRecord> FromWebUserRecordAsync(WebUserRecord webUserRecord, string connString)
        {
            UserRecord userRecord = new UserRecord();

            // Defaults go in first so the copies below overwrite them; any UserRecord field the
            // web model lacks keeps whatever AssignDefaultsAsync set.
            await userRecord.AssignDefaultsAsync(connString);

            userRecord.RecNo = webUserRecord.RecNo;
            userRecord.DomainGroup = webUserRecord.DomainGroup;
            userRecord.UserName = webUserRecord.UserName;
            userRecord.Password = webUserRecord.Password;
            // ConfirmPassword is filled from the same Password, so the two always match on a
            // record built here; the web model has no separate confirmation field.
            userRecord.ConfirmPassword = webUserRecord.Password;
            userRecord.Disabled = webUserRecord.Disabled;
            userRecord.ForwardAddress = webUserRecord.ForwardAddress;
            userRecord.KeepCopies = webUserRecord.KeepCopies;

            return userRecord;
        }

        public int RecNo { get; set; } = -1;
        /// <summary>
        /// A newly constructed object holds these values, for example when a deserializer leaves a
        /// field out: DomainGroup becomes "_Default" and the strings become empty rather than null.
        /// </summary>
        public string DomainGroup { get; set; } = "_Default";
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";
        public bool Disabled { get; set; } = false;
        public string ForwardAddress { get; set; } = "";
        public bool KeepCopies { get; set; } = false;
    }

    /// <summary>
    /// Settings form for the web layer; most names mirror SqlServerOptions, but UseDKIM pairs with
    /// CheckDomainKeys, UseSpf with EnableSpf, and each Enable*StartTls is the negation of a
    /// Disable*StartTls.
    /// </summary>
    public class WebOptions
    {
        /// <summary>
        /// Static factory that reads each mapped setting from sqlOptions into a new WebOptions. For
        /// example, DisableImapStartTls true gives EnableImapStartTls false.
        /// </summary>
        public static WebOptions ToWebOptions(Settings.SqlServerOptions sqlOptions)
        {
            WebOptions webOptions = new WebOptions
            {
                SmtpPort = sqlOptions.SmtpPort,
                SmtpEnabled = sqlOptions.EnableSmtp,
                LogSmtp = sqlOptions.LogSmtp,
                EnableSmtpStartTls = !sqlOptions.DisableSmtpStartTls,

                SecondarySmtpPort = sqlOptions.SecondarySmtpPort,
                SecondarySmtpEnabled = sqlOptions.EnableSecondarySmtp,
                LogSecondarySmtp = sqlOptions.LogSecondarySmtp,
                EnableSecondarySmtpStartTls = !sqlOptions.DisableSecSmtpStartTls,

                ImapPort = sqlOptions.ImapPort,
                ImapEnabled = sqlOptions.EnableImap,
                LogImap = sqlOptions.LogImap,
                EnableImapStartTls = !sqlOptions.DisableImapStartTls,

                PopPort = sqlOptions.PopPort,
                PopEnabled = sqlOptions.EnablePop,
                LogPop = sqlOptions.LogPop,
                EnablePopStartTls = !sqlOptions.DisablePopStartTls,

                WebEnabled = sqlOptions.EnableWeb,
                WebPort = sqlOptions.WebPort,
                LogWeb = sqlOptions.LogWeb,
                SecureWebEnabled = sqlOptions.EnableSecureWeb,
                SecureWebPort = sqlOptions.SecureWebPort,

                DeliveryEnabled = sqlOptions.EnableDelivery,
                AllowRemoteDelivery = sqlOptions.AllowRemoteDelivery,
                Localhost = sqlOptions.LocalHost,
                DnsServers = sqlOptions.DnsServers,
                UseStartTlsForDelivery = sqlOptions.UseStartTlsForDelivery,

                EnableSmtpAuthentication = sqlOptions.EnableSmtpAuthentication,
                UseDKIM = sqlOptions.CheckDomainKeys,
                UseSpf = sqlOptions.EnableSpf,
                BouncesFrom = sqlOptions.BouncesFrom,

                EnableLockout = sqlOptions.EnableLockout,
                EnableBannedAddresses = sqlOptions.EnableBannedAddresses,
                EnableTrustedAddresses = sqlOptions.EnableTrustedAddresses,

                EnableOutIPv6 = sqlOptions.EnableOutIPv6,
                OutgoingIpV6 = sqlOptions.OutgoingIpV6,

                UseSwagger = sqlOptions.UseSwagger,
                RESTUserName = sqlOptions.RESTUserName,
                RESTPassword = sqlOptions.RESTPassword,
                RESTUrl = sqlOptions.RESTUrl,
                RESTSecureUrl = sqlOptions.RESTSecureUrl,
                RESTKey = sqlOptions.RESTKey
            };
            return webOptions;
        }

        /// <summary>
        /// Unlike ToWebOptions this is an instance method, yet it reads only the webOptions
        /// argument and never the instance it is called on, and it returns a fresh
        /// SqlServerOptions.
        /// </summary>
        public Settings.SqlServerOptions FromWebOptions(WebOptions webOptions)
        {
            // Starts from the object Create returns; any SqlServerOptions member not assigned
            // below keeps the value Create gave it.
            Settings.SqlServerOptions sqlOptions = Settings.SqlServerOptions.Create("dummy");

            sqlOptions.SmtpPort = webOptions.SmtpPort;
            sqlOptions.EnableSmtp = webOptions.SmtpEnabled;
            sqlOptions.LogSmtp = webOptions.LogSmtp;
            // Negating again undoes the inversion made in ToWebOptions, so a round trip keeps the
            // flag: Disable true gives Enable false, which gives Disable true again.
            sqlOptions.DisableSmtpStartTls = !webOptions.EnableSmtpStartTls;

            sqlOptions.SecondarySmtpPort = webOptions.SecondarySmtpPort;
            sqlOptions.EnableSecondarySmtp = webOptions.SecondarySmtpEnabled;
            sqlOptions.LogSecondarySmtp = webOptions.LogSecondarySmtp;
            sqlOptions.DisableSecSmtpStartTls = !webOptions.EnableSecondarySmtpStartTls;

            sqlOptions.ImapPort = webOptions.ImapPort;
            sqlOptions.EnableImap = webOptions.ImapEnabled;
            sqlOptions.LogImap = webOptions.LogImap;
            sqlOptions.DisableImapStartTls = !webOptions.EnableImapStartTls;

            sqlOptions.PopPort = webOptions.PopPort;
            sqlOptions.EnablePop = webOptions.PopEnabled;
            sqlOptions.LogPop = webOptions.LogPop;
            sqlOptions.DisablePopStartTls = !webOptions.EnablePopStartTls;

            sqlOptions.EnableWeb = webOptions.WebEnabled;
            sqlOptions.WebPort = webOptions.WebPort;
            sqlOptions.LogWeb = webOptions.LogWeb;
            sqlOptions.EnableSecureWeb = webOptions.SecureWebEnabled;
            sqlOptions.SecureWebPort = webOptions.SecureWebPort;

            sqlOptions.EnableDelivery = webOptions.DeliveryEnabled;
            sqlOptions.AllowRemoteDelivery = webOptions.AllowRemoteDelivery;
            sqlOptions.LocalHost = webOptions.Localhost;
            sqlOptions.DnsServers = webOptions.DnsServers;
            sqlOptions.UseStartTlsForDelivery = webOptions.UseStartTlsForDelivery;

            sqlOptions.EnableSmtpAuthentication = webOptions.EnableSmtpAuthentication;
            sqlOptions.CheckDomainKeys = webOptions.UseDKIM;
            sqlOptions.EnableSpf = webOptions.UseSpf;
            sqlOptions.BouncesFrom = webOptions.BouncesFrom;

            sqlOptions.EnableLockout = webOptions.EnableLockout;
            sqlOptions.EnableBannedAddresses = webOptions.EnableBannedAddresses;
            sqlOptions.EnableTrustedAddresses = webOptions.EnableTrustedAddresses;

            sqlOptions.EnableOutIPv6 = webOptions.EnableOutIPv6;
            sqlOptions.OutgoingIpV6 = webOptions.OutgoingIpV6;

            sqlOptions.RESTUserName = webOptions.RESTUserName;
            sqlOptions.RESTPassword = webOptions.RESTPassword;
            sqlOptions.RESTUrl = webOptions.RESTUrl;
            sqlOptions.RESTSecureUrl = webOptions.RESTSecureUrl;
            sqlOptions.UseSwagger = webOptions.UseSwagger;
            sqlOptions.RESTKey = webOptions.RESTKey;
            return sqlOptions;
        }

        /// <summary>
        /// These defaults are what a WebOptions holds before it is filled; ToWebOptions overwrites
        /// every property it maps, so they matter only when the object is built directly or
        /// deserialized.
        /// </summary>
        public int SmtpPort { get; set; } = 25;
        public bool SmtpEnabled { get; set; } = true;
        public bool LogSmtp { get; set; } = true;
        public bool EnableSmtpStartTls { get; set; } = true;

        public int SecondarySmtpPort { get; set; } = 587;
        public bool SecondarySmtpEnabled { get; set; } = true;
        public bool LogSecondarySmtp { get; set; } = true;
        public bool EnableSecondarySmtpStartTls { get; set; } = true;


        public int ImapPort { get; set; } = 143;
        public bool ImapEnabled { get; set; } = true;
        public bool LogImap { get; set; } = false;
        public bool EnableImapStartTls { get; set; } = true;

        public int PopPort { get; set; } = 110;
        public bool PopEnabled { get; set; } = true;
        public bool LogPop { get; set; } = false;
        public bool EnablePopStartTls { get; set; } = true;

        public bool WebEnabled { get; set; } = false;
        public int WebPort { get; set; } = 80;
        public bool LogWeb { get; set; } = false;
        public bool SecureWebEnabled { get; set; } = false;
        public int SecureWebPort { get; set; } = 443;

        public bool DeliveryEnabled { get; set; } = true;
        public bool AllowRemoteDelivery { get; set; } = false;
        public string Localhost { get; set; } = "localhost";
        /// <summary>
        /// DnsServers and Localhost are single strings, and both conversions copy them unchanged.
        /// </summary>
        public string DnsServers { get; set; } = "8.8.8.8";
        public bool UseStartTlsForDelivery { get; set; } = false;

        public bool EnableSmtpAuthentication { get; set; } = true;
        public string BouncesFrom { get; set; } = "mailer-daemon@yourdomain.com";

        public bool EnableLockout { get; set; } = false;
        public bool EnableBannedAddresses { get; set; } = false;
        public bool EnableTrustedAddresses { get; set; } = false;

        public bool UseDMARC { get; set; } = true;
        public bool UseSpf { get; set; } = true;
        public bool UseDKIM { get; set; } = true;

        public bool EnableOutIPv6 { get; set; } = false;
        /// <summary>
        /// The default is a descriptive string, not an address literal, and both conversions copy
        /// it as-is.
        /// </summary>
        public string OutgoingIpV6 { get; set; } = "Any Available";

        public bool UseSwagger { get; set; } = false;
        public string RESTUserName { get; set; } = "admin";
        public string RESTPassword { get; set; } = "";
        public string RESTUrl { get; set; } = "http://0.0.0.0:6060";
        public string RESTSecureUrl { get; set; } = "https://0.0.0.0:6061";
        /// <summary>
        /// ToWebOptions copies RESTUserName, RESTPassword and RESTKey from the stored options into
        /// the object it returns, so any WebOptions it produces carries those values.
        /// </summary>
        public string RESTKey { get; set; } = "YOUR_REST_KEY";
    }

    /// <summary>
    /// Holds a certificate and its private key as strings, both empty by default; nothing in this
    /// class parses or checks them.
    /// </summary>
    public class WebCertificate
    {
        public string PublicCertificate { get; set; } = "";
        public string PrivateKey { get; set; } = "";
    }

    /// <summary>
    /// Settings for a SpamAssassin connection; unlike the other models, its property names start
    /// with a lower-case letter, and a serializer that keeps member names emits them that way.
    /// </summary>
    public class WebSpamAssassin
    {
        public bool enabled { get; set; } = false;
        public string server { get; set; } = "localhost";
        public int port { get; set; } = 873;
        public int rejectSpamAction { get; set; } = 0;
        public bool deliverProcessed { get; set; } = true;
        public int maxSize { get; set; } = 1000;
    }

    /// <summary>
    /// Defaults leave the feature off with an empty APIKey and a ConfidenceMinimum of 90.
    /// </summary>
    public class WebAbuseIPDBSettings
    {
        public bool Enabled { get; set; } = false;
        public string APIKey { get; set; } = "";
        public bool ReportLockout { get; set; } = false;
        /// <summary>
        /// DateTime.MinValue sorts before every other DateTime, so any check that compares the
        /// current time with LastBLDownloaded or SuspendedUntil treats the default as long past.
        /// </summary>
        public DateTime LastBLDownloaded { get; set; } = DateTime.MinValue;
        public int ConfidenceMinimum { get; set; } = 90;
        public bool UseBlacklist { get; set; } = true;
        public int DownloadInterval { get; set; } = 6;
        public DateTime SuspendedUntil { get; set; } = DateTime.MinValue;
    }
}
