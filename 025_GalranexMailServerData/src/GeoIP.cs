/*
 * Resolves a connecting peer's IP address to a country code and decides whether that code matches
 * the server's configured country list. GetCountryCode first normalizes the address text and
 * short-circuits local or unparseable addresses to "--". Otherwise it checks the GeoIpCache table,
 * and only on a miss or an expired entry does it call the CountrylookupGeoLocation service,
 * writing the answer back with a 30-day expiry. CleanUp is the separate maintenance entry point
 * for that table. MatchAtConnection combines the lookup with Match and the server's
 * include/exclude setting.
 */
using Galranex.MailServer.Db;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;
using System;
using System.Collections.Generic;
using System.Data;

namespace Galranex.MailServer.Data
{
    public class GeoIP
    {
        /// <summary>
        /// Any text that IPAddress.Parse rejects ends in the catch and counts as local, so
        /// malformed peers also get the "--" code instead of being sent to the lookup service.
        /// </summary>
        private static bool IsLocalIp(string peer)
        {
            try
            {
                System.Net.IPAddress ip = System.Net.IPAddress.Parse(peer);
                return Galranex.Internet.CIDRProcessor.IsLocalAddress(ip);
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Rewrites a parseable address in IPAddress.ToString's canonical form, so differently
        /// written forms of one address share a single GeoIpCache key; unparseable text is returned
        /// unchanged.
        /// </summary>
        private static string StripZeroes(string peer) {
            if (System.Net.IPAddress.TryParse(peer, out var ipAdd)) {
                return ipAdd.ToString();
            }

            return peer;
        }

        // IP to Country
        public static string GetCountryCode(string connString, string apiKey, bool useSecure,
            string peer, AddToGeoIpLogDelegate addToLog, ref string error)
        {
            // Every failure, including a missing API key, a database error or a lookup error, is
            // caught below: the message goes to error and "--" is returned, so callers always get
            // a code string.
            try
            {
                // strip off any IPV6 weirdness so it matches whats stored in cache
                peer = StripZeroes(peer);

                // Local addresses return before error is reset, so a caller's previous error text
                // survives in that case.
                if (IsLocalIp(peer) == true)
                {
                    return "--"; //special code for local IP addresses
                }

                if (apiKey == "")
                {
                    throw new Exception("Cannot use IP to Geolocation - no API key.");
                }

                error = "";

                using (IDbConnection conn = DbUtils.CreateConnection(connString))
                {
                    conn.Open();
                    // Set by GetCCFromCache only when a row exists but has expired, which picks
                    // UPDATE rather than INSERT below so the same IPAddress does not get a second
                    // row.
                    bool foundAndExpired = false;
                    string countryCode = GetCCFromCache(conn, peer, ref foundAndExpired);
                    // An empty string from the cache means either no row or an expired row; both
                    // fall through to a live lookup.
                    if (countryCode != "")
                    {
                        if (addToLog != null) addToLog("GeoIp - found in cache " + countryCode);
                        return countryCode;
                    }

                    // Use CountryLookup
                    CountrylookupGeoLocation cl = new CountrylookupGeoLocation(apiKey, useSecure);
                    countryCode = cl.LookupCountryCode(peer);
                    if (addToLog != null) addToLog("GeoIp - resolved " + countryCode);

                    // A fresh result is stored with Expires set to local time plus 30 days,
                    // whether the row is updated or newly inserted.
                    if (foundAndExpired == true)
                    {
                        UpdateCCInCache(conn, peer, countryCode);
                    }
                    else
                    {
                        AddCCToCache(conn, peer, countryCode);
                    }
                    return countryCode;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return "--";
            }
        }



        private static void AddCCToCache(IDbConnection conn, string peer, string cc)
        {
            string cmdString = "INSERT INTO GeoIpCache (IPAddress,CC,Expires) VALUES (@IPAddress,@CC,@Expires)";
            IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
            DbUtils.AddParameter(cmd, "@IPAddress", peer);
            DbUtils.AddParameter(cmd, "@CC", cc);
            DbUtils.AddParameter(cmd, "@Expires", DateTime.Now.AddDays(30));
            cmd.ExecuteNonQuery();
        }

        private static void UpdateCCInCache(IDbConnection conn, string peer, string cc)
        {
            string cmdString = "UPDATE GeoIpCache SET CC=@CC,Expires=@Expires WHERE IPAddress=@IPAddress";
            IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
            DbUtils.AddParameter(cmd, "@IPAddress", peer);
            DbUtils.AddParameter(cmd, "@CC", cc);
            DbUtils.AddParameter(cmd, "@Expires", DateTime.Now.AddDays(30));
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads at most the first matching row. A row whose Expires is still in the future returns
        /// its trimmed CC. An expired row returns "" with foundAndExpired set, and a missing row
        /// returns "" with it left false. The reader is closed in the finally so the shared
        /// connection can run the insert or update that follows.
        /// </summary>
        private static string GetCCFromCache(IDbConnection conn, string peer, ref bool foundAndExpired)
        {
            foundAndExpired = false;
            string cmdString = "SELECT CC,Expires FROM GeoIpCache WHERE IPAddress=@IPAddress";
            IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
            DbUtils.AddParameter(cmd, "@IPAddress", peer);
            IDataReader reader = cmd.ExecuteReader();
            try
            {
                if (reader.Read())
                {
                    string cc = Convert.ToString(reader["CC"]).Trim();
                    DateTime expires = Convert.ToDateTime(reader["Expires"]);
                    if (expires >= DateTime.Now)
                    {
                        return cc;
                    }
                    foundAndExpired = true;
                    return "";
                }
                else return "";

            }
            finally
            {
                reader.Close();
            }

        }

        private static int GetCount(IDbConnection conn)
        {
            string cmdString = "SELECT Count(RecNo) FROM GeoIpCache";
            IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Removes rows whose Expires is earlier than the current local time and returns how many
        /// were deleted.
        /// </summary>
        private static int DeleteExpired(IDbConnection conn)
        {
            string cmdString = "DELETE FROM GeoIpCache WHERE Expires<@Now";
            IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
            DbUtils.AddParameter(cmd, "@Now", DateTime.Now);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// SQL Server connections get TRUNCATE TABLE; any other provider gets an unconditional
        /// DELETE, with the same end result of an empty table.
        /// </summary>
        private static void TruncateTable(IDbConnection conn)
        {
            string cmdString;
            if (conn is System.Data.SqlClient.SqlConnection)
                cmdString = "TRUNCATE TABLE GeoIpCache";
            else
                cmdString = "DELETE FROM GeoIpCache";

            IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Once the cache holds more than 5000 rows it is emptied entirely and -1 is returned;
        /// otherwise only expired rows go and the deleted count is returned. For example, 5001 rows
        /// gives -1, while 4000 rows with 12 expired gives 12.
        /// </summary>
        public static int CleanUp(string connString)
        {
            using (IDbConnection conn = DbUtils.CreateConnection(connString))
            {
                conn.Open();
                if (GetCount(conn) > 5000)
                {
                    TruncateTable(conn);
                    return -1;
                }
                else
                {
                    return DeleteExpired(conn);
                }
            }
        }

        /// <summary>
        /// An empty list never matches. Both sides are lowercased, so "US,DE" matches "us" or "De".
        /// </summary>
        public static bool Match(string countryList, string countryCode)
        {
            if (countryList == "") return false;

            List<string> countries = StringUtils.SplitCommaString(countryList.ToLower());

            return countries.Contains(countryCode.ToLower());
        }

        /// <summary>
        /// countryCode is always set: "--" when no lookup runs, otherwise whatever GetCountryCode
        /// returned, which includes "--" for local peers or errors. The lookup runs only when both
        /// the API key and the country list are non-empty. ExcludeCountries 0 returns true when the
        /// code is in the list, 1 returns true when it is not, and any other value returns false.
        /// </summary>
        public static bool MatchAtConnection(IServerOptions serverOptions, string connString,
            string peer, AddToGeoIpLogDelegate addToLog, ref string error, ref string countryCode)
        {
            countryCode = "--";

            if ((serverOptions.GeolocationAPIKey != "") && (serverOptions.CountryList != ""))
            {
                countryCode = GeoIP.GetCountryCode(connString, serverOptions.GeolocationAPIKey, serverOptions.GeolocationSecure,
                    peer, addToLog, ref error);

                bool matched = Match(serverOptions.CountryList, countryCode);
                if (serverOptions.ExcludeCountries == 0)
                {
                    return matched;
                }
                else if (serverOptions.ExcludeCountries == 1)
                {
                    return !matched;
                }
                else //configuration error
                    return false;
            }
            else return false;
        }

    }

}
