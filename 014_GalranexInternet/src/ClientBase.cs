/*
 * Holds one TCP connection for a line-oriented text protocol and the read-ahead state that goes
 * with it. Connect tries each address of Host in turn until one answers. StartTls can later wrap
 * the same stream in an SslStream. WriteLine, WriteRaw and ReadLine always work on whichever
 * stream is current. ReadLine reads ahead into an 8 KB buffer, so each switch of stream (connect,
 * TLS) resets the buffer; otherwise bytes read from the old stream would be parsed as if they came
 * from the new one. Subclasses call Connect, then optionally StartTls, then their dialogue, and
 * Close at the end or on error.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Galranex.Internet
{
    /// <summary>
    /// A line-based TCP client connection (optionally TLS) with logging of the dialogue, base of the protocol clients.
    /// </summary>
    public class ClientBase
    {
        /// <summary>
        /// Carries one piece of dialogue text, unchanged, to the AddToLog handlers.
        /// </summary>
        public class LogEventArgs : EventArgs
        {
            public string data { get; set; }

            public LogEventArgs(string data)
            {
                this.data = data;
            }
        }

        public delegate void LogEventHandler(object sender, LogEventArgs e);

        public event LogEventHandler AddToLog;

        /// <summary>
        /// Either a literal IP address or a DNS name; Connect checks which before resolving.
        /// </summary>
        public string Host { get; set; } = "";

        public int Port { get; set; }

        /// <summary>
        /// Local address the connection is made from.
        /// </summary>
        public IPAddress BindAddress { get; set; } = IPAddress.Any;

        /// <summary>
        /// Read and write timeout in seconds.
        /// </summary>
        public int Timeout { get; set; } = 30;

        /// <summary>
        /// Encodes outgoing text and decodes incoming lines; ReadLine splits at byte 10 before
        /// decoding, which keeps UTF-8 characters whole because byte 10 never occurs inside a
        /// multibyte UTF-8 sequence.
        /// </summary>
        public Encoding DefaultEncoding { get; set; } = Encoding.UTF8;

        public X509CertificateCollection ClientCertificates { get; } = new X509CertificateCollection();

        public bool Tls1 { get; set; } = true;

        public bool Tls11 { get; set; } = true;

        public bool Tls12 { get; set; } = true;

        public bool Tls13 { get; set; } = true;

        /// <summary>
        /// True while the connection is encrypted.
        /// </summary>
        public bool TlsActive { get; protected set; }

        /// <summary>
        /// The plain network stream after Connect, replaced by the SslStream after StartTls; both
        /// fields are null after Close.
        /// </summary>
        protected TcpClient client;
        protected Stream stream;
        /// <summary>
        /// Read-ahead buffer: bufferPos is the next unread byte and bufferLen the count of valid
        /// bytes, so the buffer is empty when bufferPos &gt;= bufferLen.
        /// </summary>
        private byte[] buffer = new byte[8192];
        private int bufferPos, bufferLen;

        /// <summary>
        /// False after Close, because Close nulls both fields.
        /// </summary>
        public bool Connected => client != null && client.Client != null && client.Connected;

        protected void Log(string data)
        {
            AddToLog?.Invoke(this, new LogEventArgs(data));
        }

        /// <summary>
        /// Connects to Host:Port from BindAddress, waiting at most timeOut milliseconds.
        /// </summary>
        protected void Connect(int timeOut)
        {
            // Drops any earlier connection and its TLS state, so one object can be reconnected.
            Close();
            IPAddress[] addresses;
            IPAddress parsed;
            // A literal address skips the DNS lookup.
            if (IPAddress.TryParse(Host, out parsed)) addresses = new[] { parsed };
            else addresses = Dns.GetHostAddresses(Host);
            Exception last = null;
            foreach (IPAddress address in addresses)
            {
                // A specific bind address can only be used by a socket of its own family, so for
                // example an IPv4 bind address skips every IPv6 result.
                if (BindAddress != null && !IPAddress.Any.Equals(BindAddress) && !IPAddress.IPv6Any.Equals(BindAddress)
                    && BindAddress.AddressFamily != address.AddressFamily) continue;
                var c = new TcpClient(address.AddressFamily);
                try
                {
                    // Port 0 lets the system pick the local port.
                    if (BindAddress != null && BindAddress.AddressFamily == address.AddressFamily)
                        c.Client.Bind(new IPEndPoint(BindAddress, 0));
                    Log(String.Format("Connecting to {0} ({1}), port {2}", Host, address, Port));
                    var task = c.ConnectAsync(address, Port);
                    // A timeOut of 0 or less falls back to Timeout seconds, e.g. 0 with Timeout 30
                    // waits 30000 ms; a refused connection makes Wait throw an AggregateException,
                    // caught below.
                    if (!task.Wait(timeOut > 0 ? timeOut : Timeout * 1000))
                        throw new ServerException("Timeout connecting to " + Host);
                    // Timeouts for each later read and write, in milliseconds.
                    c.ReceiveTimeout = c.SendTimeout = Timeout * 1000;
                    client = c;
                    stream = c.GetStream();
                    bufferPos = bufferLen = 0;
                    TlsActive = false;
                    return;
                }
                catch (Exception ex)
                {
                    c.Close();
                    // Unwraps the AggregateException from Wait so the reported message is the
                    // socket error itself.
                    last = ex is AggregateException && ex.InnerException != null ? ex.InnerException : ex;
                }
            }
            // A timeout on the last address is rethrown as is; other failures are wrapped, and "no
            // address" means nothing was tried (no DNS results, or all skipped by family).
            if (last is ServerException) throw last;
            throw new ServerException("Cannot connect to " + Host + ": " + (last != null ? last.Message : "no address"));
        }

        /// <summary>
        /// With all four flags false the result is SslProtocols.None, which lets the operating
        /// system choose the protocol versions.
        /// </summary>
        protected SslProtocols GetProtocols()
        {
            SslProtocols p = SslProtocols.None;
#pragma warning disable CS0618
            if (Tls1) p |= SslProtocols.Tls;
            if (Tls11) p |= SslProtocols.Tls11;
#pragma warning restore CS0618
            if (Tls12) p |= SslProtocols.Tls12;
            if (Tls13) p |= SslProtocols.Tls13;
            return p;
        }

        /// <summary>
        /// Starts TLS on the open connection.
        /// </summary>
        protected void StartTls()
        {
            var ssl = new SslStream(stream, false, (s, cert, chain, errors) =>
            {
                if (errors != SslPolicyErrors.None) Log("Certificate of " + Host + ": " + errors);
                return true;
            });
            // Synchronous handshake; Host is sent as the target name and ClientCertificates are
            // offered if the server asks for one.
            ssl.AuthenticateAsClient(Host, ClientCertificates, GetProtocols(), false);
            stream = ssl;
            // Bytes already buffered came from the unencrypted stream and must not be read as TLS
            // data.
            bufferPos = bufferLen = 0;
            TlsActive = true;
            Log("TLS started (" + ssl.SslProtocol + ")");
        }

        protected void WriteLine(string line, bool log = true)
        {
            if (log) Log(">> " + line);
            // Adds the CRLF line ending expected by the protocol.
            byte[] data = DefaultEncoding.GetBytes(line + "\r\n");
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        /// <summary>
        /// Neither logs nor adds a line ending; the caller supplies its own CRLFs.
        /// </summary>
        protected void WriteRaw(string data)
        {
            byte[] bytes = DefaultEncoding.GetBytes(data);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>
        /// Reads one line (without its CRLF); null when the server closed the connection.
        /// </summary>
        protected string ReadLine()
        {
            // Collects bytes up to LF and drops every CR, e.g. "250 OK\r\n" gives "250 OK";
            // decoding the whole line at once keeps a character split over two buffer refills
            // intact.
            var ms = new MemoryStream();
            while (true)
            {
                if (bufferPos >= bufferLen)
                {
                    // Blocks until data arrives, the receive timeout expires (an exception), or
                    // the peer closes (0).
                    bufferLen = stream.Read(buffer, 0, buffer.Length);
                    bufferPos = 0;
                    if (bufferLen <= 0)
                    {
                        bufferLen = 0;
                        // At end of stream a partial last line is still returned; null only when
                        // nothing was read.
                        return ms.Length > 0 ? DefaultEncoding.GetString(ms.ToArray()) : null;
                    }
                }
                byte b = buffer[bufferPos++];
                if (b == '\n') break;
                if (b != '\r') ms.WriteByte(b);
            }
            return DefaultEncoding.GetString(ms.ToArray());
        }

        /// <summary>
        /// Closes the connection at once (also aborts an operation in progress on another thread).
        /// </summary>
        public void Close()
        {
            // Errors while closing are ignored so the fields below are always cleared.
            try
            {
                stream?.Close();
                client?.Close();
            }
            catch
            {
            }
            stream = null;
            client = null;
            TlsActive = false;
        }
    }
}
