/*
 * Reads one HTTP request from the processor's stream and exposes its parts as properties.
 * ReceiveData drives a fixed sequence: the request line, then header lines up to a blank line,
 * then the body (sized by Content-Length or sent in chunks), then the cookie and session lookups.
 * Body reading depends on Method and the parsed headers, so those steps must run first. Clear
 * restores the initial defaults so the same instance can take another request.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Galranex.Web
{
    public class WebRequest
    {
        public string Method { get; set; } = "GET";
        public string Cookie { get; set; } = "";
        public string Request { get; set; } = "";
        public string Resource { get; set; } = "";
        public string QueryString { get; set; }
        public string SessionId { get; set; } = "";
        public Headers Headers { get; set; } = new();
        public FormData FormData { get; set; } = null;
        public NameValueCollection PostData { get; set; } = new();
        public NameValueCollection QueryData { get; set; } = new();
        /// <summary>
        /// True only when a Connection header exists and its value equals keep-alive, ignoring
        /// case: "Keep-Alive" gives true, while "close" or a missing header gives false.
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                if (Headers["Connection"] == null) return false;
                else return String.Compare(Headers["Connection"].HeaderValue, "keep-alive", true) == 0;
            }
        }

        /// <summary>
        /// Body bytes as read from the stream; stays null for GET, or when neither a Content-Length
        /// nor a chunked Transfer-Encoding header is sent.
        /// </summary>
        public byte[] RawPostData { get; set; } = null;

        private readonly WebProcessor processor;
        private readonly Sessions sessions;

        public WebRequest(WebProcessor processor, Sessions sessions)
        {
            this.sessions = sessions;
            this.processor = processor;
        }

        /// <summary>
        /// Splits the request line on spaces, dropping empty entries, and requires at least three
        /// tokens. Example: "get /a?x=1&amp;y=%20 HTTP/1.1" gives Method GET, Resource /a,
        /// QueryString x=1&amp;y=%20, and QueryData x="1", y=" ".
        /// </summary>
        private void ParseRequest()
        {
            char[] delimiter = { ' ' };
            string[] firstLine = Request.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
            if (firstLine.Length < 3)
                throw new Exception(string.Format("Cannot parse request: {0}.", Request));

            Method = firstLine[0].ToUpper();
            Resource = firstLine[1];

            var index = Resource.IndexOf('?');

            // Uses index > 0 rather than >= 0, so a target that starts with '?' is kept whole as
            // the Resource and no query is parsed.
            if (index > 0)
            {
                QueryString = Resource.Substring(index + 1);
                Resource = Resource.Substring(0, index);

                var queryData = QueryString.Split('&');
                if (queryData.Length > 0)
                {
                    foreach (var data in queryData)
                    {
                        var temp = data.Split('=');
                        // Pairs with no '=' or more than one (such as "a=b=c") are skipped. Only
                        // the value is URL-decoded, and a repeated key keeps its last value.
                        if (temp.Length == 2)
                        {
                            QueryData[temp[0]] = WebUtility.UrlDecode(temp[1]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads lines until an empty or null line ends the header block. Each line splits at its
        /// first colon, so "Host: a:80" gives name Host and data "a:80". A line with no colon, or
        /// one starting with a colon, throws. A repeated header name replaces the earlier entry.
        /// </summary>
        private void ReceiveHeaders()
        {
            while (true)
            {
                string headerLine = processor.AsyncReadLineFromStream();
                if (headerLine != null && headerLine != "")
                {
                    HeaderItem item = new();
                    int index = headerLine.IndexOf(':');
                    if (index > 0)
                    {
                        item.Name = headerLine.Substring(0, index).Trim();
                        item.Data = headerLine.Substring(index + 1).Trim();
                        Headers[item.Name.Trim()] = item;
                    }
                    else
                        throw new Exception(string.Format("Cannot parse header: {0}.", headerLine));
                }
                else
                    break;
            }
        }

        /// <summary>
        /// Returns -1 both when the header is absent and when its value fails to convert, because
        /// the catch swallows the error; the caller then falls through to the chunked check.
        /// </summary>
        private int GetContentLength()
        {
            try
            {
                HeaderItem item = Headers["Content-Length"];
                if (item != null)
                    return Convert.ToInt32(item.HeaderValue);
                else
                    return -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// For non-GET methods, a usable Content-Length takes precedence over chunked encoding.
        /// Reading stops early if the stream returns no bytes, so the result can be shorter than
        /// the declared length.
        /// </summary>
        private byte[] ReceivePostData()
        {
            if (Method != "GET")
            {
                int length = GetContentLength();
                if (length > -1)
                {
                    var buffer = new MemoryStream();
                    // Content-Length 0 gives an empty block and skips the loop, so an empty array
                    // is returned rather than null.
                    var block = new byte[Math.Min(length, 65536)];
                    while (buffer.Length < length)
                    {
                        var received = processor.Stream.Read(block, 0, (int)Math.Min(block.Length, length - buffer.Length));
                        if (received <= 0)
                            break;
                        buffer.Write(block, 0, received);
                    }
                    return buffer.ToArray();
                }
                else if (Headers["Transfer-Encoding"] != null
                    && Headers["Transfer-Encoding"].HeaderValue.ToLower() == "chunked")
                {
                    List<byte> buffer = new List<byte>();
                    // Starting at 1 enters the loop. Each size line is parsed as hex, so "1a"
                    // reads 26 bytes, and a size of 0 ends the loop.
                    int currentLength = 1;
                    while (currentLength > 0)
                    {
                        string asciiLength = processor.AsyncReadLineFromStream();
                        currentLength = Convert.ToInt32(asciiLength, 16);
                        if (currentLength > 0)
                        {
                            byte[] currentBlock = new byte[Math.Min(currentLength, 65536)];
                            int blockRead = 0;
                            while (blockRead < currentLength)
                            {
                                int received = processor.Stream.Read(currentBlock, 0, Math.Min(currentBlock.Length, currentLength - blockRead));
                                if (received <= 0)
                                    break;
                                blockRead += received;
                                buffer.AddRange(new ArraySegment<byte>(currentBlock, 0, received));
                            }
                        }
                        // Consumes the line that follows each chunk's data; after the zero-size
                        // chunk, it consumes one more line.
                        processor.AsyncReadLineFromStream();
                    }
                    return buffer.ToArray();
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Stores the raw body first. Content-Type then decides the parsing: urlencoded bodies fill
        /// PostData, multipart bodies build FormData, and other types keep only RawPostData.
        /// </summary>
        private void ParsePostData()
        {
            if (Method != "GET")
            {
                RawPostData = ReceivePostData();
                if (RawPostData == null)
                    return;

                HeaderItem contentTypeHeader = Headers["Content-Type"];
                if (contentTypeHeader == null)
                    return;

                if (string.Compare(contentTypeHeader.HeaderValue, "application/x-www-form-urlencoded", true) == 0)
                {
                    // The body is decoded as UTF-8. Unlike query parsing, both key and value are
                    // URL-decoded, and each pair must contain exactly one '='.
                    var strPostData = Encoding.UTF8.GetString(RawPostData);
                    var postData = strPostData.Split('&');
                    foreach (var data in postData)
                    {
                        var tmp = data.Split('=');
                        if (tmp.Length == 2)
                            PostData[WebUtility.UrlDecode(tmp[0])] = WebUtility.UrlDecode(tmp[1]);
                    }
                }
                else if (string.Compare(contentTypeHeader.HeaderValue, "multipart/form-data", true) == 0)
                {
                    FormData = new FormData(RawPostData, contentTypeHeader.Attributes["boundary"]);
                }
            }
        }
        /// <summary>
        /// Copies the Argo-Sessionid attribute of the Cookie header into Cookie; without a Cookie
        /// header, Cookie keeps its current value.
        /// </summary>
        private void GetCookie()
        {
            HeaderItem headerCookie = Headers["Cookie"];
            if (headerCookie != null)
            {
                Cookie = headerCookie.Attributes["Argo-Sessionid"];
            }
        }

        /// <summary>
        /// Sets SessionId from the Cookie header's ArGo-Sessionid attribute and renews that session
        /// when the id is non-empty.
        /// </summary>
        private void UpdateSession()
        {
            HeaderItem headerCookie = Headers["Cookie"];
            if (headerCookie != null)
            {
                SessionId = headerCookie.Attributes["ArGo-Sessionid"];
                if (SessionId != "")
                {
                    sessions.Renew(SessionId);
                }
            }
        }

        /// <summary>
        /// FormData and PostData are emptied before being dropped or replaced, so anything still
        /// holding the old objects sees them empty.
        /// </summary>
        public void Clear()
        {
            Method = "GET";
            Cookie = "";
            Request = "";
            Resource = "";
            if (FormData != null)
            {
                FormData.Clear();
                FormData = null;
            }
            SessionId = "";
            Headers.Clear();
            QueryString = null;
            QueryData.Clear();
            RawPostData = null;
            if (PostData != null)
            {
                PostData.Clear();
                PostData = new();
            }
        }

        public void ReceiveData()
        {
            // An empty or null first line leaves every field untouched and reads nothing further
            // from the stream.
            Request = processor.AsyncReadLineFromStream();

            if (!String.IsNullOrEmpty(Request))
            {
                ParseRequest();
                ReceiveHeaders();
                ParsePostData();
                GetCookie();
                UpdateSession();
            }
        }
    }
}
