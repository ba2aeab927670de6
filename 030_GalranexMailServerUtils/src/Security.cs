using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Galranex.Internet;

namespace Galranex.MailServer.Utils
{
    public static class Security
    {
        // Licence checks. No licence format or key is known to this build, so no licence string is valid:
        // every licence counts as unlicensed and expired, and names no program or support date.
        public static DateTime GetExpires(string license)
        {
            return DateTime.MinValue;
        }

        public static DateTime GetSupportExpires(string license)
        {
            return DateTime.MinValue;
        }

        public static bool IsLicensed(string license)
        {
            return GetExpires(license).Date == DateTime.MaxValue.Date;
        }

        public static bool LicenseIsSigned(string license)
        {
            return false;
        }

        public static bool LicenseSignatureOK(string license)
        {
            return false;
        }

        // No licence is read here, so no licence names a program (-2)
        public static int GetPgmId(string license)
        {
            return -2;
        }

        // Support is fine where the licence names no support date, or its date is not before this build
        public static bool SupportOK(string license)
        {
            DateTime supportExpires = GetSupportExpires(license);
            return supportExpires == DateTime.MinValue || supportExpires >= GetVersionBuildDate();
        }

        public static DateTime GetVersionBuildDate()
        {
            return File.GetLastWriteTime(typeof(Security).Assembly.Location).Date;
        }

        public static string GetMachineModifier()
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
                return BitConverter.ToString(hash, 0, 8).Replace("-", "");
            }
        }

        // Password policy of the server options (PwdMinLength, PwdRequiredChars: one of these characters must be present)
        public static void VerifyPassword(string password, int minLength, string requiredChars)
        {
            if (password == null) password = "";
            if (password.Length < minLength)
                throw new Exception(string.Format("Password must be at least {0} characters long", minLength));
            if (!string.IsNullOrEmpty(requiredChars) && password.IndexOfAny(requiredChars.ToCharArray()) < 0)
                throw new Exception("Password must contain at least one of these characters: " + requiredChars);
        }

        public static string Encrypt(string s)
        {
            return EncDec.Encrypt(s);
        }

        public static string Decrypt(string s)
        {
            return EncDec.Decrypt(s);
        }

        // Certificate with the given serial number from the machine's, then the user's personal store
        public static X509Certificate2 GetCertificate(string serialNumber)
        {
            string serial = serialNumber.Replace(" ", "");
            foreach (StoreLocation location in new[] { StoreLocation.LocalMachine, StoreLocation.CurrentUser })
            {
                X509Store store = new X509Store(StoreName.My, location);
                try
                {
                    store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                    X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindBySerialNumber, serial, false);
                    if (found.Count > 0)
                        return found[0];
                }
                catch (CryptographicException)
                {
                }
                finally
                {
                    store.Close();
                }
            }
            return null;
        }
    }
}
