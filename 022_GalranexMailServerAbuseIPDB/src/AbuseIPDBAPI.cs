/*
 * Static wrappers around the AbuseIPDB HTTP API. Each call builds a query URL under a configurable
 * base address, sends the API key in a Key header and asks for JSON. GetWebReply or
 * GetWebReplyAsync reads the reply body as text. That text is re-encoded to UTF-8 bytes in a
 * memory stream and parsed with DataContractJsonSerializer into the response type. Error replies
 * that carry a body are parsed the same way instead of throwing, so callers must inspect the
 * Errors list of the result.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace Galranex.MailServer.AbuseIPDB
{
    public static class AbuseIPDBAPI
    {
        /// <summary>
        /// Base address read once, when the class is first used, from the AbuseIPDBApiUrl app
        /// setting, with a built-in default; endpoint paths are appended directly, so the value
        /// must end with a slash.
        /// </summary>
        private static readonly string rootUrl = System.Configuration.ConfigurationManager.AppSettings["AbuseIPDBApiUrl"] ?? "https://api.abuseipdb.com/api/v2/";

        #region Helper functions

        /// <summary>
        /// Escapes only colons, so an IPv6 address such as ::1 becomes %3A%3A1 in the query string;
        /// every other character is passed through unchanged.
        /// </summary>
        private static string EncodeIpAddress(string ipAddress)
        {
            return ipAddress.Replace(":", "%3A"); ;
        }

        /// <summary>
        /// Returns the reply body as text. A WebException that still carries a response, as an HTTP
        /// error status does, is treated as a normal reply so its JSON error body reaches the
        /// caller. One without a response, such as a failed connection, is rethrown.
        /// </summary>
        private static string GetWebReply(HttpWebRequest webRequest)
        {
            Stream responseStream;

            try
            {
                WebResponse response = webRequest.GetResponse();
                responseStream = response.GetResponseStream();
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    responseStream = ex.Response.GetResponseStream();
                }
                else
                {
                    throw ex;
                }
            }

            using (StreamReader reader = new StreamReader(responseStream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Same as GetWebReply but awaits the request; the body itself is read synchronously once
        /// the response has arrived.
        /// </summary>
        private async static Task<string> GetWebReplyAsync(HttpWebRequest webRequest)
        {
            Stream responseStream;

            try
            {
                WebResponse response = await webRequest.GetResponseAsync();
                responseStream = response.GetResponseStream();
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    responseStream = ex.Response.GetResponseStream();
                }
                else
                {
                    throw ex;
                }
            }

            using (StreamReader reader = new StreamReader(responseStream))
            {
                return reader.ReadToEnd();
            }
        }

        #endregion Helper functions


        #region Check IP

        /// <summary>
        /// Queries the check endpoint for one address. For ::1 with maxAgeInDays 90 and verbose
        /// set, the path becomes check?ipAddress=%3A%3A1&amp;maxAgeInDays=90&amp;verbose, appended
        /// to the base address.
        /// </summary>
        public static CheckResponse GetCheckResponse(string apiKey, string ipAddress, int maxAgeInDays, bool verbose = false)
        {
            string url = string.Format("check?ipAddress={0}&maxAgeInDays={1}", EncodeIpAddress(ipAddress), maxAgeInDays);
            if (verbose)
            {
                url += "&verbose";
            }

            url = rootUrl + url;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Accept = "application/json";
            request.Headers.Add("Key", apiKey);

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(CheckResponse));
            // The reply text is turned back into UTF-8 bytes because the serializer reads from a
            // stream; the finally block closes that stream even if parsing throws.
            Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(GetWebReply(request)));

            try
            {
                return (CheckResponse)ser.ReadObject(stream);

            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// Asynchronous form of GetCheckResponse with the same URL and headers; a network error
        /// without a response body surfaces as a faulted task.
        /// </summary>
        public async static Task<CheckResponse> GetCheckResponseAsync(string apiKey, string ipAddress, int maxAgeInDays, bool verbose = false)
        {
            string url = string.Format("check?ipAddress={0}&maxAgeInDays={1}", EncodeIpAddress(ipAddress), maxAgeInDays);
            if (verbose)
            {
                url += "&verbose";
            }

            url = rootUrl + url;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Accept = "application/json";
            request.Headers.Add("Key", apiKey);

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(CheckResponse));
            Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(await GetWebReplyAsync(request)));

            try
            {
                return (CheckResponse)ser.ReadObject(stream);

            }
            finally
            {
                stream.Close();
            }
        }

        #endregion Check IP


        #region Blacklist

        /// <summary>
        /// Fetches the blacklist endpoint with the given confidenceMinimum. Any exception, from the
        /// request or from parsing, is swallowed and returned as null, which DoBlacklistUpdate
        /// treats as a failed download. An HTTP error with a body still parses into a response
        /// whose Errors list is filled.
        /// </summary>
        public static BlackListResponse GetBlackListResponse(string apiKey, int confidenceMinimum)
        {
            try
            {
                string url = string.Format("blacklist?confidenceMinimum={0}", confidenceMinimum);
                url = rootUrl + url;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Accept = "application/json";
                request.Headers.Add("Key", apiKey);

                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(BlackListResponse));
                Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(GetWebReply(request)));

                try
                {
                    return (BlackListResponse)ser.ReadObject(stream);

                }
                finally
                {
                    stream.Close();
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Parses a blacklist saved earlier as a JSON file instead of calling the API; a missing
        /// file or unreadable JSON throws to the caller.
        /// </summary>
        public static BlackListResponse GetBlackListResponse(string fileName)
        {
            Stream stream = new FileStream(fileName, FileMode.Open);

            try
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(BlackListResponse));
                return (BlackListResponse)ser.ReadObject(stream);

            }
            finally
            {
                stream.Close();
            }

        }

        /// <summary>
        /// Unlike the synchronous overload, this one does not catch: request and parse errors
        /// propagate through the returned task.
        /// </summary>
        public async static Task<BlackListResponse> GetBlackListResponseAsync(string apiKey, int confidenceMinimum)
        {
            string url = string.Format("blacklist?confidenceMinimum={0}", confidenceMinimum);
            url = rootUrl + url;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Accept = "application/json";
            request.Headers.Add("Key", apiKey);

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(BlackListResponse));
            Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(await GetWebReplyAsync(request)));

            try
            {
                return (BlackListResponse)ser.ReadObject(stream);

            }
            finally
            {
                stream.Close();
            }

        }


        #endregion Blacklist


        #region Report IP

        /// <summary>
        /// Reports an address with a POST whose parameters all travel in the query string, with no
        /// request body. categories is inserted as given, so it must already be in query-string
        /// form. The comment is URL-encoded and left out when it equals the empty string.
        /// </summary>
        public static ReportResponse ReportAddress(string apiKey, string ipAddress, string categories, string comment = "")
        {
            string url = string.Format("report?ip={0}&categories={1}", EncodeIpAddress(ipAddress), categories);

            if (comment != "")
            {
                url += "&comment=" + WebUtility.UrlEncode(comment);
            }

            url = rootUrl + url;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Accept = "application/json";
            request.Headers.Add("Key", apiKey);

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ReportResponse));
            Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(GetWebReply(request)));

            try
            {
                return (ReportResponse)ser.ReadObject(stream);

            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// Asynchronous form of ReportAddress that builds the same POST URL.
        /// </summary>
        public async static Task<ReportResponse> ReportAddressAsync(string apiKey, string ipAddress, string categories, string comment = "")
        {
            string url = string.Format("report?ip={0}&categories={1}", EncodeIpAddress(ipAddress), categories);

            if (comment != "")
            {
                url += "&comment=" + WebUtility.UrlEncode(comment);
            }

            url = rootUrl + url;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Accept = "application/json";
            request.Headers.Add("Key", apiKey);

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(ReportResponse));
            Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(await GetWebReplyAsync(request)));

            try
            {
                return (ReportResponse)ser.ReadObject(stream);

            }
            finally
            {
                stream.Close();
            }
        }

        #endregion Report IP


    }
}
