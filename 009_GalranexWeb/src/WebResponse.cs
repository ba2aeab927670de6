/*
 * Builds and writes an HTTP/1.1 response to a processor's writer stream. The constructor seeds
 * Date, User-Agent and Connection headers, and callers set Data and add headers. SendResponse then
 * appends Content-Type and Content-Length and writes the status line, headers, blank line and
 * body.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using Galranex.AbstractServices;

namespace Galranex.Web
{
    public class WebResponse
    {
        public byte[] Data { get; set; }
        public NameValueCollection Headers { get; set; } = new();

        private readonly AbstractProcessor processor;

        public WebResponse(AbstractProcessor processor, bool keepAlive, string userAgent)
        {
            this.processor = processor;

            // The en-US culture keeps day and month names in English, as HTTP dates require.
            Headers.Add("Date", DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss", new CultureInfo("en-US")) + " GMT");
            Headers.Add("User-Agent", userAgent);
            if (keepAlive)
                Headers.Add("Connection", "Keep-Alive");
            else
                Headers.Add("Connection", "Close");
        }

        public void SendResponse(int statusCode, string message, string contentType = "text/html")
        {
            string mimeType = contentType;
            if (contentType.ToLower().Contains("text"))
                mimeType += "; charset=utf8";

            Headers.Add("Content-Type", mimeType);
            // Data must be set before this call; its byte count becomes Content-Length.
            Headers.Add("Content-Length", Data.Length.ToString());
            List<string> scadaMessage = new();
            scadaMessage.Add(String.Format("HTTP/1.1 {0} {1}", statusCode, message));
            foreach (string key in Headers.Keys)
            {
                // NameValueCollection joins repeated Set-Cookie values with commas, so they are
                // split back into one line each. A '|' is turned into ',' to allow commas inside a
                // cookie: "a=1,b=x|y" sends "a=1" and "b=x,y".
                if (key.ToLower() == "set-cookie")
                {
                    var arr = Headers[key].Split(',');
                    foreach (var item in arr)
                        scadaMessage.Add(key + ": " + item.Replace('|', ','));
                }
                else
                    scadaMessage.Add(key + ": " + Headers[key]);
            }

            scadaMessage.Add("");
            foreach (string item in scadaMessage)
            {
                byte[] data = Encoding.UTF8.GetBytes(item + "\r\n");
                processor.Writer.BaseStream.Write(data, 0, data.Length);
            }
            processor.Writer.BaseStream.Write(Data, 0, Data.Length);
            processor.Writer.BaseStream.Flush();
        }
    }
}
