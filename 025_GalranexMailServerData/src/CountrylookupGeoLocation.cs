/*
 * Asks the configured web API for the two-letter country of an IP address and returns it
 * upper-cased. Each call builds one HTTP GET, reads the whole body as UTF-8 and parses it as a
 * JSON object. An error answer from the server becomes an exception carrying the API's own
 * "message" field when it has one.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace Galranex.MailServer.Data
{
	// Client of the IP geolocation web API (ipgeolocation.io "ipgeo" form: ?apiKey=..&ip=..&fields=country_code2,
	// answer {"ip":"..","country_code2":"CC"}). The address is the appSettings value "GeolocationApiUrl"
	// (host and path, without scheme); secure chooses https over http.
	public class CountrylookupGeoLocation
	{
		private const string DefaultApiUrl = "api.ipgeolocation.io/ipgeo";

		private readonly string apiKey;
		private readonly bool secure;

		public CountrylookupGeoLocation(string apiKey, bool secure)
		{
			this.apiKey = apiKey;
			this.secure = secure;
		}

		private static string ApiUrl
		{
			get
			{
				string url = ConfigurationManager.AppSettings["GeolocationApiUrl"];
				// An empty or missing setting falls back to DefaultApiUrl. A set value is only
				// trimmed, so it must not contain a scheme.
				return string.IsNullOrEmpty(url) ? DefaultApiUrl : url.Trim();
			}
		}

		// Two-letter country code of the address (upper case)
		public string LookupCountryCode(string ipAddress)
		{
			// Both key and address are percent-escaped, so the colons of an IPv6 address reach the
			// API intact.
			string url = string.Format("{0}://{1}?apiKey={2}&ip={3}&fields=country_code2", secure ? "https" : "http", ApiUrl,
				Uri.EscapeDataString(apiKey), Uri.EscapeDataString(ipAddress));
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			// The timeout is 10000 ms, i.e. ten seconds. A timeout throws a WebException without a
			// response, which the filter below lets through unchanged.
			request.Timeout = 10000;
			string body;
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
					body = reader.ReadToEnd();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
					body = reader.ReadToEnd();
				throw new Exception("Geolocation lookup failed: " + MessageOf(body, ex.Message));
			}
			Dictionary<string, object> answer = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(body);
			object cc;
			if (answer == null || !answer.TryGetValue("country_code2", out cc) || string.IsNullOrEmpty(Convert.ToString(cc)))
				throw new Exception("Geolocation lookup failed: " + MessageOf(body, "no country code in the answer"));
			// For example, an answer field of "de " comes back as "DE".
			return Convert.ToString(cc).Trim().ToUpper();
		}

		private static string MessageOf(string body, string fallback)
		{
			// JavaScriptSerializer reports text that is not valid JSON with an ArgumentException;
			// the fallback message is then used.
			try
			{
				Dictionary<string, object> answer = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(body);
				object message;
				if (answer != null && answer.TryGetValue("message", out message))
					return Convert.ToString(message);
			}
			catch (ArgumentException)
			{
			}
			return fallback;
		}
	}
}
