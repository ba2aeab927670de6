/*
 * Shares process-wide state through static fields: domain and IP filter lists, which stay null
 * until assigned, an X509 certificate and a secure-only flag; also declares a log callback type
 * and verification outcomes.
 */
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using System.Collections.Concurrent;

namespace Galranex.MailServer.Data
{
    public delegate void AddToGeoIpLogDelegate(string str);

    public static class GlobalObjects
    {
        public static BannedSmtpDomains bannedSmtpDomains;
        public static IpFilters allowedOnlyHosts;
        public static IpFilters trustedFilters;
        public static IpFilters bannedFilters;

        public static System.Security.Cryptography.X509Certificates.X509Certificate2 cert = null;
        public static bool secureOnly = false;
    }

    public enum VerificationResult
    {
        Valid,
        Invalid,
        Failed,
        NotFound,
        /// <summary>
        /// ErrorChecking takes Failed's value 2, so the two compare equal and cannot be told apart.
        /// </summary>
        NotVerified = -1,
        ErrorChecking = Failed
    };
}
