/*
 * Serves one client connection of a mail protocol processor. Assigning ASocket records the peer
 * and local end points and decides whether the peer is trusted. It then builds the Stream, Reader
 * and Writer, and for an implicit-TLS service it does the TLS handshake at once. Derived
 * processors exchange CRLF-ended UTF-8 lines through SendLine and ReceiveLine, read message bodies
 * with ReceiveDotString, and can move to TLS later through SwitchToSSL, which replaces the
 * streams. Synchronous reads go through ReadWithTimeout, which closes the socket when Timeout
 * seconds pass without data. Lockout, AbuseIPDB and webhook helpers work from the peer address and
 * the settings set on the instance.
 */
using Galranex.MailServer.AbuseIPDB;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Webhooks;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Galranex.AbstractServices
{
    /// <summary>
    /// Base of the protocol processors (SMTP, POP3, IMAP, Web): one instance serves one connection.
    /// </summary>
    public abstract class AbstractProcessor : IProtocolProcessor
    {
        private Socket aSocket;
        private WebhookOptions webhookOpts;
        /// <summary>
        /// Shared by every instance: UTF-8 without a byte order mark, so the Writer never sends a
        /// BOM ahead of the first line.
        /// </summary>
        private static readonly Encoding lineEncoding = new UTF8Encoding(false);

        /// <summary>
        /// Set by the ASocket setter when the implicit TLS handshake fails; the setter does not
        /// rethrow, so this flag and the closed socket are the only signs of the failure.
        /// </summary>
        public bool sslError = false;
        /// <summary>
        /// True only when ServerOptions enables trusted addresses and GlobalObjects.trustedFilters
        /// matches Peer; a trusted peer is never locked out, never registered with the lockout
        /// manager and never reported to AbuseIPDB.
        /// </summary>
        public bool isTrustedConnection = false;
        public string countryCode = "";
        public int commandsReceived = 0;
        public bool webhooksActive = false;
        public CultureInfo cultureInfo = new CultureInfo("en-US");

        public int Id { get; set; }
        public AbstractServer Server { get; set; }
        public IServerSettings ServerSettings { get; set; }
        public IServerOptions ServerOptions { get; set; }
        public LogCommandsDelegate OnLogCommands { get; set; }
        public AsyncAutoResetEvent CancelEvent { get; set; } = new AsyncAutoResetEvent();

        /// <summary>Receive timeout in seconds (0: none)</summary>
        public int Timeout { get; set; } = 90;
        public int SmtpReceiveMethod { get; set; }
        public bool IsSecure { get; set; }
        public bool Tls1 { get; set; }
        public bool Tls11 { get; set; }
        /// <summary>
        /// Only TLS 1.2 is on by default; GetProtocols turns these four flags into the protocol set
        /// offered in the handshake.
        /// </summary>
        public bool Tls12 { get; set; } = true;
        public bool Tls13 { get; set; }
        public AbuseIPDBSettings AbuseSettings { get; set; }

        /// <summary>
        /// Filled from the socket's remote end point; the trust, lockout and AbuseIPDB helpers key
        /// on this textual address.
        /// </summary>
        public string Peer { get; set; } = "";
        public int RemotePort { get; set; }
        public string LocalPeer { get; set; } = "";
        public int LocalPort { get; set; }
        public DateTime StartDateTime { get; set; } = DateTime.Now;
        public string ProcessorId { get; set; } = "";
        public string logStr { get; set; } = "";

        /// <summary>
        /// Stream is the current transport, the NetworkStream or the SslStream after TLS; Reader
        /// and Writer wrap it and are rebuilt by SetStream whenever it changes.
        /// </summary>
        public Stream Stream { get; set; }
        public NetworkStream networkStream { get; set; }
        public SslStream sslStream { get; set; }
        public ProcessorReader Reader { get; set; }
        public StreamWriter Writer { get; set; }

        public WebhookOptions webhookOptions
        {
            // Created with default values on the first read, so the property never returns null.
            get { return webhookOpts ?? (webhookOpts = new WebhookOptions()); }
            set { webhookOpts = value; }
        }

        /// <summary>
        /// The connection's socket. Setting it fills in the end points and the streams; for a secure (implicit TLS) service
        /// it also makes the TLS handshake and sets sslError when that fails.
        /// </summary>
        public Socket ASocket
        {
            get { return aSocket; }
            set
            {
                aSocket = value;
                // A null socket only clears the field; end points and streams keep their previous
                // values.
                if (value == null) return;
                StartDateTime = DateTime.Now;
                var remote = (IPEndPoint)value.RemoteEndPoint;
                var local = (IPEndPoint)value.LocalEndPoint;
                Peer = remote.Address.ToString();
                RemotePort = remote.Port;
                LocalPeer = local.Address.ToString();
                LocalPort = local.Port;
                // ServerOptions has to be set before the socket, otherwise the connection is never
                // treated as trusted.
                isTrustedConnection = ServerOptions != null && ServerOptions.EnableTrustedAddresses &&
                    GlobalObjects.trustedFilters != null && GlobalObjects.trustedFilters.IsMatch(Peer);
                // ownsSocket is true, so disposing the NetworkStream also closes the socket.
                networkStream = new NetworkStream(value, true);
                SetStream(networkStream);
                // IsSecure has to be set before the socket for implicit TLS, because the handshake
                // runs here before the setter returns.
                if (IsSecure)
                {
                    try
                    {
                        SwitchToSSL();
                    }
                    catch (Exception ex)
                    {
                        sslError = true;
                        ForceWriteToLog("TLS negotiation with " + Peer + " failed: " + ex.Message);
                        try { value.Close(); } catch { }
                    }
                }
            }
        }

        private void SetStream(Stream stream)
        {
            Stream = stream;
            // The Reader fetches bytes through ReadWithTimeout, so each chunk it waits for is
            // bounded by Timeout; replacing it drops anything the previous Reader had buffered.
            Reader = new ProcessorReader(stream, lineEncoding, ReadWithTimeout);
            Writer = new StreamWriter(stream, lineEncoding) { AutoFlush = true, NewLine = "\r\n" };
        }

        /// <summary>True when received data is waiting (buffered or on the socket): pipelined commands.</summary>
        public bool Pending
        {
            get
            {
                // Decoded characters not yet returned by the Reader count first, because they are
                // no longer visible in Socket.Available.
                if (Reader != null && Reader.HasBufferedData) return true;
                // Any error reading Available, such as on a closed socket, is reported as no
                // pending data.
                try { return aSocket != null && aSocket.Available > 0; }
                catch { return false; }
            }
        }

        #region Logging
        public virtual void WriteToLog(string msg)
        {
            // Both logging methods pass the message to OnLogCommands when a handler is set; being
            // virtual, a derived processor can route them differently.
            OnLogCommands?.Invoke(this, msg);
        }

        public virtual void ForceWriteToLog(string msg)
        {
            OnLogCommands?.Invoke(this, msg);
        }
        #endregion

        public virtual void RunService()
        {
            StartDateTime = DateTime.Now;
            // Only this thread's culture changes, to en-US unless cultureInfo was replaced, so
            // formatting does not depend on the machine's settings.
            Thread.CurrentThread.CurrentCulture = cultureInfo;
        }

        #region Sending and receiving
        public void SendLine(string str)
        {
            // The Writer flushes after each write (AutoFlush), so the line is sent before it is
            // logged.
            Writer.Write(str + "\r\n");
            WriteToLog(str);
        }

        public void SendLineNoLogging(string str)
        {
            Writer.Write(str + "\r\n");
        }

        public void SendLineSync(string str)
        {
            // Flushes the writer and the underlying stream explicitly as well before logging.
            Writer.Write(str + "\r\n");
            Writer.Flush();
            Stream.Flush();
            WriteToLog(str);
        }

        /// <summary>One line from the client, without its end of line; null when the connection was closed.</summary>
        public virtual string ReceiveLine()
        {
            // Null only when the stream ends with nothing read; a final line without CRLF is still
            // returned.
            string line = Reader.ReadLine();
            if (line != null)
                WriteToLog(line);
            return line;
        }

        /// <summary>
        /// Message data up to the line ".", dot-unstuffed, lines ended with CRLF. Returns "_overflow_" when it is bigger than maxMb megabytes.
        /// </summary>
        public string ReceiveDotString(int maxMb)
        {
            // maxMb 0 gives maxSize 0, which turns off both the size check and the reader's line
            // cap; 25 gives 26,214,400. The check counts decoded characters, not bytes.
            long maxSize = (long)maxMb * 1024 * 1024;
            var sb = new StringBuilder();
            bool overflow = false;
            // Caps a single line at maxSize+1 characters, so a huge line without LF cannot grow
            // memory far past the limit before the check below sees it.
            Reader.MaxLineLength = maxSize;
            while (true)
            {
                string line = Reader.ReadLine();
                if (line == null)
                    throw new Exception("Connection was unexpectedly interrupted by remote host");
                if (line == ".")
                    break;
                // After an overflow the remaining lines are read and discarded up to the dot, so
                // the next command is read in step.
                if (overflow)
                    continue;
                // One leading dot is removed, so ..x becomes .x; the terminator test runs first,
                // so a lone dot always ends the data.
                if (line.StartsWith("."))
                    line = line.Substring(1);
                sb.Append(line).Append("\r\n");
                // Example: maxSize 100 and 98 characters kept; a 5-character line plus CRLF makes
                // 105 > 100, so the buffer is cleared and the result becomes _overflow_.
                if (maxSize > 0 && sb.Length > maxSize)
                {
                    overflow = true;
                    sb.Clear();
                }
            }
            Reader.MaxLineLength = 0;
            return overflow ? "_overflow_" : sb.ToString();
        }

        /// <summary>A line read byte by byte straight from Stream (nothing read ahead), without its end of line; null at the end.</summary>
        public string AsyncReadLineFromStream()
        {
            // Reads one byte per call so nothing after the LF is consumed; characters already
            // buffered in Reader are not seen here.
            var bytes = new MemoryStream();
            var one = new byte[1];
            while (true)
            {
                int n = ReadWithTimeout(one, 0, 1);
                if (n <= 0)
                {
                    if (bytes.Length == 0) return null;
                    break;
                }
                if (one[0] == (byte)'\n') break;
                bytes.WriteByte(one[0]);
            }
            // The bytes are decoded together so a multibyte UTF-8 character split across reads
            // stays whole; only one trailing CR is removed.
            string line = lineEncoding.GetString(bytes.ToArray());
            return line.EndsWith("\r") ? line.Substring(0, line.Length - 1) : line;
        }

        /// <summary>Reads from Stream, waiting at most Timeout seconds for data.</summary>
        internal int ReadWithTimeout(byte[] buffer, int offset, int count)
        {
            // The event is disposed when this method leaves, possibly before a late callback runs
            // after a timeout; the callback therefore ignores ObjectDisposedException on Set.
            using (var done = new ManualResetEvent(false))
            {
                var state = new DataReceiveStateObject(Stream, done);
                Stream.BeginRead(buffer, offset, count, ar =>
                {
                    var st = (DataReceiveStateObject)ar.AsyncState;
                    try { st.BytesRead = st.stream.EndRead(ar); }
                    catch (Exception ex) { st.ex = ex; }
                    try { st.doneEvent.Set(); } catch (ObjectDisposedException) { }
                }, state);
                // Timeout is in seconds: 90 waits 90,000 ms, while 0 or less waits without limit
                // (-1).
                if (!done.WaitOne(Timeout > 0 ? Timeout * 1000 : -1))
                {
                    // Closing the socket ends the pending read; the caller then gets a
                    // TimeoutException.
                    try { aSocket.Close(); } catch { }
                    throw new TimeoutException(string.Format("No data received in {0} seconds", Timeout));
                }
                // An error caught on the callback thread is rethrown on the caller's thread as
                // IOException with the original as inner exception.
                if (state.ex != null)
                    throw new IOException(state.ex.Message, state.ex);
                // 0 means the remote side closed the connection.
                return state.BytesRead;
            }
        }

        private SslProtocols GetProtocols()
        {
            // Each enabled flag adds its protocol; with all four off, SslProtocols.None goes to
            // the handshake.
            SslProtocols protocols = SslProtocols.None;
            if (Tls1) protocols |= SslProtocols.Tls;
            if (Tls11) protocols |= SslProtocols.Tls11;
            if (Tls12) protocols |= SslProtocols.Tls12;
            if (Tls13) protocols |= (SslProtocols)12288;
            return protocols;
        }

        /// <summary>Makes the server side of a TLS handshake on the connection with the server certificate; the streams then go through it.</summary>
        public void SwitchToSSL()
        {
            // The server certificate has to be loaded into GlobalObjects.cert before any TLS
            // connection.
            if (GlobalObjects.cert == null)
                throw new Exception("Server certificate not found");
            // Wraps networkStream rather than Stream; leaveInnerStreamOpen false means disposing
            // the SslStream also disposes the NetworkStream and its socket.
            var ssl = new SslStream(networkStream, false);
            using (var done = new ManualResetEvent(false))
            {
                var state = new SslStateObject(ssl, done);
                // No client certificate is requested and revocation is not checked; the
                // asynchronous form lets the wait below apply Timeout.
                ssl.BeginAuthenticateAsServer(GlobalObjects.cert, false, GetProtocols(), false, ar =>
                {
                    var st = (SslStateObject)ar.AsyncState;
                    try { st.stream.EndAuthenticateAsServer(ar); }
                    catch (Exception ex) { st.ex = ex; }
                    try { st.doneEvent.Set(); } catch (ObjectDisposedException) { }
                }, state);
                // On timeout this only throws; the ASocket setter closes the socket when it
                // catches the exception.
                if (!done.WaitOne(Timeout > 0 ? Timeout * 1000 : -1))
                    throw new TimeoutException("TLS negotiation timed out");
                if (state.ex != null)
                    throw new Exception(state.ex.Message, state.ex);
            }
            // Streams switch only after a successful handshake; from here every read and write
            // goes through TLS and the Reader starts empty.
            sslStream = ssl;
            IsSecure = true;
            SetStream(ssl);
            WriteToLog(string.Format("TLS negotiated: {0}, {1}", ssl.SslProtocol, ssl.CipherAlgorithm));
        }
        #endregion

        #region Helpers
        public string GetLocalHost()
        {
            // A configured LocalHost wins; otherwise the machine's own host name is used.
            if (ServerOptions != null && !string.IsNullOrEmpty(ServerOptions.LocalHost))
                return ServerOptions.LocalHost;
            return Dns.GetHostName();
        }

        /// <summary>True when the peer's address is locked out.</summary>
        public bool LockedOut()
        {
            // Trusted peers are never locked out; for others AutoLockout decides from the database
            // at ServerSettings.ConnectionString.
            if (isTrustedConnection) return false;
            return AutoLockout.IsLockedOut(ServerSettings.ConnectionString, Peer);
        }

        public bool RegisterWithLockout(string reason)
        {
            return RegisterWithLockout(false, reason);
        }

        /// <summary>Registers an error of the peer with the lockout manager; true when the address is locked out by it.</summary>
        public bool RegisterWithLockout(bool authenticated, string reason)
        {
            // Returns false without recording anything when lockout is off, the session is
            // authenticated or the peer is trusted; ServerOptions must not be null.
            if (!ServerOptions.EnableLockout || authenticated || isTrustedConnection)
                return false;
            // The error count, grace period and lockout period come from ServerOptions; the result
            // tells whether this error locked the address.
            bool locked = AutoLockout.RegisterError(ServerSettings.ConnectionString, Peer, reason,
                ServerOptions.LockoutErrorsCount, ServerOptions.LockoutGracePeriod, ServerOptions.LockoutPeriod);
            if (locked)
            {
                ForceWriteToLog(string.Format("IP address {0} has been locked out ({1})", Peer, reason));
                // Counted in the statistics only when this call caused the lockout.
                StatsManager.IncrementAutoLockout(ServerSettings.ConnectionString);
            }
            return locked;
        }

        /// <summary>Reports the peer to AbuseIPDB when reporting of lockouts is on.</summary>
        public void ReportWithAbuseIPDB(string categories, string comment)
        {
            // Reports only when settings exist, are enabled and have lockout reporting on, and
            // never for a trusted peer.
            if (AbuseSettings == null || !AbuseSettings.Enabled || !AbuseSettings.ReportLockout || isTrustedConnection)
                return;
            var abuse = new AbuseIPDBDatabases(ServerSettings.ConnectionString);
            // Routes the AbuseIPDB component's log messages into this connection's log.
            abuse.OnAddToLog += new AbuseIPDBDatabases.AddToLogDelegate(ForceWriteToLog);
            abuse.ReportAddress(Peer, categories, comment);
        }

        /// <summary>
        /// Fills a WebhookRequest field by field and hands it to PostWebhook, which returns before
        /// any webhook has been called.
        /// </summary>
        public void PostWebhookEvent(int id, string peer, string webhookEvent, string status, string user, string info)
        {
            var request = new WebhookRequest();
            request.Id = id;
            request.Peer = peer;
            request.Event = webhookEvent;
            request.Status = status;
            request.User = user;
            request.Info = info;
            PostWebhook(request);
        }

        /// <summary>Posts the request to every enabled webhook, in the background.</summary>
        public void PostWebhook(WebhookRequest request)
        {
            // Read once, so every post of this call uses the same timeout and logging setting.
            WebhookOptions options = webhookOptions;
            foreach (WebhookRecord webhook in new WebhookList())
            {
                if (!webhook.Enabled || webhook.Url == "") continue;
                // Copied into a local so each background task keeps its own URL.
                string url = webhook.Url;
                // The caller does not wait; success shows only in the log when options.Log is on,
                // while failures are logged in any case.
                Task.Run(() =>
                {
                    try
                    {
                        string reply = request.AsyncSendToWebhook(url, options.Timeout);
                        if (options.Log)
                            ForceWriteToLog(string.Format("Webhook request {0} has been posted to {1}. Server reply: {2}", request.Event, url, reply));
                    }
                    catch (Exception ex)
                    {
                        ForceWriteToLog(string.Format("Error posting to webhook request {0} to {1}: {2}", request.Event, url, ex.Message));
                    }
                });
            }
        }
        #endregion
    }

    /// <summary>
    /// Line reader of a connection: reads only when asked (so that Pending can see what is buffered), with the processor's receive timeout.
    /// </summary>
    public class ProcessorReader : StreamReader
    {
        private readonly Stream stream;
        private readonly Decoder decoder;
        /// <summary>
        /// The byte source for synchronous reads; SetStream passes ReadWithTimeout, so those reads
        /// obey the receive timeout.
        /// </summary>
        private readonly Func<byte[], int, int, int> readBytes;
        private readonly byte[] bytes = new byte[8192];
        /// <summary>
        /// Decoded characters: pos is the next one to return and len the count decoded, so pos &lt;
        /// len means data is buffered. Decode grows the array when a chunk needs more room.
        /// </summary>
        private char[] chars = new char[8192 + 16];
        private int pos = 0, len = 0;

        /// <summary>Longest line kept (0: no limit); characters beyond it are read and dropped.</summary>
        public long MaxLineLength { get; set; }

        private void AppendChars(StringBuilder sb, int start, int count)
        {
            // Lets a line reach MaxLineLength+1 characters, one over the limit, so the caller can
            // tell it was too long: limit 10, 8 kept and 5 new gives count 3 and 11 characters.
            if (MaxLineLength > 0 && sb.Length + (long)count > MaxLineLength + 1)
                count = (int)Math.Max(0, MaxLineLength + 1 - sb.Length);
            sb.Append(chars, start, count);
        }

        /// <summary>
        /// The overridden read methods decode with their own Decoder, which keeps an unfinished
        /// multibyte sequence from one chunk to the next.
        /// </summary>
        public ProcessorReader(Stream stream, Encoding encoding, Func<byte[], int, int, int> readBytes) : base(stream, encoding, false)
        {
            this.stream = stream;
            this.decoder = encoding.GetDecoder();
            this.readBytes = readBytes;
        }

        public bool HasBufferedData { get { return pos < len; } }

        private bool Decode(int n)
        {
            if (n <= 0) return false;
            // The decoder can hold back the tail of a multibyte sequence, so a chunk may decode to
            // fewer characters, even none.
            int needed = decoder.GetCharCount(bytes, 0, n);
            if (chars.Length < needed) chars = new char[needed];
            len = decoder.GetChars(bytes, 0, n, chars, 0);
            pos = 0;
            return true;
        }

        private bool Fill()
        {
            // Loops while nothing is buffered because a chunk can decode to zero characters; false
            // only when a read returns 0 or less.
            while (pos >= len)
                if (!Decode(readBytes(bytes, 0, bytes.Length))) return false;
            return true;
        }

        private async Task<bool> FillAsync()
        {
            // Reads the stream directly with ReadAsync instead of the readBytes delegate, so the
            // processor's Timeout does not apply here.
            while (pos >= len)
                if (!Decode(await stream.ReadAsync(bytes, 0, bytes.Length).ConfigureAwait(false))) return false;
            return true;
        }

        public override int Read(char[] buffer, int index, int count)
        {
            if (!Fill()) return 0;
            // Returns at most the characters already decoded and does not wait for more once some
            // are buffered.
            int n = Math.Min(count, len - pos);
            Array.Copy(chars, pos, buffer, index, n);
            pos += n;
            return n;
        }

        private string TakeLine(StringBuilder sb)
        {
            // Scans only the buffered characters; a line split across chunks builds up in sb over
            // several calls.
            for (int i = pos; i < len; i++)
            {
                if (chars[i] == '\n')
                {
                    AppendChars(sb, pos, i - pos);
                    pos = i + 1;
                    // The CR is removed from sb, not from the chunk, so a CR that ended the
                    // previous chunk is still stripped.
                    if (sb.Length > 0 && sb[sb.Length - 1] == '\r') sb.Length--;
                    return sb.ToString();
                }
            }
            AppendChars(sb, pos, len - pos);
            pos = len;
            return null;
        }

        public override string ReadLine()
        {
            var sb = new StringBuilder();
            while (true)
            {
                // At end of stream a last line without LF is returned; null only when nothing at
                // all was read.
                if (!Fill()) return sb.Length > 0 ? sb.ToString() : null;
                string line = TakeLine(sb);
                if (line != null) return line;
            }
        }

        public override async Task<string> ReadLineAsync()
        {
            var sb = new StringBuilder();
            while (true)
            {
                if (!await FillAsync().ConfigureAwait(false)) return sb.Length > 0 ? sb.ToString() : null;
                string line = TakeLine(sb);
                if (line != null) return line;
            }
        }
    }
}
