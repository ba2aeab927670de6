/*
 * Turns an event's fields into JSON and posts it to a webhook URL, waiting for the reply. ToJson
 * fixes the key names and time format; AsyncSendToWebhook wraps it in a POST and reduces the
 * response to a status-and-body string.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Web.Script.Serialization;

namespace Galranex.MailServer.Webhooks
{
    /// <summary>
    /// An event posted to a webhook as JSON.
    /// </summary>
    public class WebhookRequest
    {
        public int Id { get; set; } = -1;
        public string Event { get; set; } = "";
        public string Status { get; set; } = "";
        public string Info { get; set; } = "";
        public string Peer { get; set; } = "";
        public string User { get; set; } = "";
        public string MailFrom { get; set; } = "";
        public string RcptTo { get; set; } = "";
        public string Headers { get; set; } = "";
        public string Data { get; set; } = "";
        /// <summary>
        /// Set at construction in local time; ToJson writes it with no offset.
        /// </summary>
        public DateTime Time { get; set; } = DateTime.Now;

        public string ToJson()
        {
            var values = new Dictionary<string, object>
            {
                { "id", Id }, { "event", Event }, { "status", Status }, { "info", Info }, { "peer", Peer }, { "user", User },
                { "mailFrom", MailFrom }, { "rcptTo", RcptTo }, { "headers", Headers }, { "data", Data },
                { "time", Time.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) }
            };
            // MaxJsonLength is raised so a large Data does not make Serialize throw at the
            // serializer's default limit.
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(values);
        }

        /// <summary>Posts the event to url, waiting at most timeout milliseconds; returns the reply's status and body.</summary>
        public string AsyncSendToWebhook(string url, int timeout)
        {
            using (var client = new HttpClient())
            {
                // A zero or negative timeout falls back to one second.
                client.Timeout = TimeSpan.FromMilliseconds(timeout > 0 ? timeout : 1000);
                var content = new StringContent(ToJson(), Encoding.UTF8, "application/json");
                // GetResult blocks the calling thread; a timeout surfaces as
                // TaskCanceledException, while a non-success status does not throw and is returned
                // like any other.
                HttpResponseMessage response = client.PostAsync(url, content).GetAwaiter().GetResult();
                string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                // Example: 404 with body "not found" gives "404 not found"; an empty body gives
                // just "404".
                return string.Format("{0} {1}", (int)response.StatusCode, body).Trim();
            }
        }
    }
}
