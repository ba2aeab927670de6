/*
 * Runs POP3 sessions over loopback sockets against a PopServer on a fresh test install. A small
 * line-based Client sends commands and reads single-line and multi-line replies, optionally over
 * TLS with a self-signed certificate made by openssl. The licence expiry StaticObjects.Expires is
 * static, so the class sits in a collection that runs one test at a time. Each test sets the
 * expiry as it needs and restores it, after stopping the server, in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Galranex.AbstractServices;
using Galranex.MailServer.Data;
using Galranex.MailServer.Utils;
using Galranex.Pop;
using Xunit;

namespace Galranex.Tests
{
    /// <summary>Tests that set the licence gate (Galranex.AbstractServices.StaticObjects) run one at a time.</summary>
    [CollectionDefinition("StaticObjects", DisableParallelization = true)]
    public class StaticObjectsCollection { }

    /// <summary>POP3 sessions over a socket against a running PopServer.</summary>
    [Collection("StaticObjects")]
    public class PopTests
    {
        /// <summary>
        /// Binding port 0 lets the system choose a free port, which is released at once for the
        /// server to take.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Every server started here has lockout off and command logging on, with each logged
        /// command appended under a lock to the list the caller gives.
        /// </summary>
        private static PopServer StartServer(TestServer s, List<string> log)
        {
            s.Options.PopPort = FreePort();
            s.Options.EnableLockout = false;
            s.Options.LogPop = true;
            var server = new PopServer(s.Settings, s.Options, null, null, false);
            server.OnLogCommands += (sender, msg) => { lock (log) log.Add(msg); };
            server.Start(IPAddress.Loopback);
            return server;
        }

        private class Client : IDisposable
        {
            private readonly TcpClient tcp;
            private readonly StreamReader reader;
            private readonly StreamWriter writer;

            public Client(int port, bool tls = false)
            {
                tcp = new TcpClient();
                tcp.Connect(IPAddress.Loopback, port);
                // After 20 seconds without data, ReadLine throws instead of leaving a stalled test
                // hanging.
                tcp.ReceiveTimeout = 20000;
                Stream stream = tcp.GetStream();
                if (tls)
                {
                    // Every server certificate is accepted, so the self-signed test certificate
                    // passes the handshake.
                    var ssl = new SslStream(stream, false, (sender, cert, chain, errors) => true);
                    ssl.AuthenticateAsClient("localhost");
                    stream = ssl;
                }
                reader = new StreamReader(stream, Encoding.UTF8);
                // A UTF8Encoding without a byte order mark keeps the mark out of the first command
                // sent.
                writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\r\n" };
            }

            public string Line() { return reader.ReadLine(); }

            public string Command(string cmd)
            {
                writer.WriteLine(cmd);
                return Line();
            }

            /// <summary>The lines of a multi-line answer up to ".".</summary>
            public List<string> Lines()
            {
                var lines = new List<string>();
                // Reading stops at the "." terminator or when the server closes the connection, so
                // a dropped session gives the lines read so far.
                for (string l = Line(); l != null && l != "."; l = Line())
                    lines.Add(l);
                return lines;
            }

            public void Dispose() { tcp.Close(); }
        }

        [Fact]
        public void ListsRetrievesAndDeletesOnQuit()
        {
            TestServer s = TestDb.CreateServer();
            TestDb.CreateUser(s, "john", "secret");
            string inbox = StringUtils.NormalizePath(s.Settings.UsersPath + "/_Default/john/INBOX/", false);
            // The ".sig" line must reach the client dot-stuffed as "..sig" in both RETR and TOP
            // replies.
            string message = "From: mary@example.test\r\nTo: john@example.test\r\nSubject: POP3 test\r\n\r\nHello John\r\n.sig\r\n";
            Mailboxes.PutToMailbox(s.ConnectionString, inbox, "uidl-pop-1", DateTime.Now, message);

            DateTime expires = StaticObjects.Expires;
            StaticObjects.Expires = DateTime.Now.AddDays(30);
            var log = new List<string>();
            // Connections.Pop is shared across servers; the test waits up to 10 seconds for it to
            // empty before starting a server with PopLimit 1.
            s.Options.PopLimit = 1;
            SpinWait.SpinUntil(() => Connections.Pop.Count == 0, 10000);
            PopServer server = StartServer(s, log);
            try
            {
                using (var c = new Client(s.Options.PopPort))
                {
                    Assert.StartsWith("+OK", c.Line());
                    Assert.StartsWith("+OK", c.Command("USER john"));
                    Assert.StartsWith("+OK", c.Command("PASS secret"));
                    Assert.StartsWith("+OK 1 ", c.Command("STAT"));
                    Assert.StartsWith("+OK", c.Command("LIST"));
                    List<string> list = c.Lines();
                    Assert.Single(list);
                    Assert.StartsWith("1 ", list[0]);
                    // UIDL reports the id passed to PutToMailbox.
                    Assert.Equal("+OK 1 uidl-pop-1", c.Command("UIDL 1"));
                    Assert.StartsWith("+OK", c.Command("RETR 1"));
                    List<string> body = c.Lines();
                    Assert.Contains("Subject: POP3 test", body);
                    Assert.Contains("Hello John", body);
                    Assert.Contains("..sig", body);
                    // TOP with 2 returns the headers plus two body lines; the second body line is
                    // ".sig", so its stuffed form must be there.
                    Assert.StartsWith("+OK", c.Command("TOP 1 2"));
                    Assert.Contains("..sig", c.Lines());
                    Assert.StartsWith("+OK", c.Command("DELE 1"));
                    Assert.Equal("+OK Goodbye", c.Command("QUIT"));
                    // A null read shows the server closed the connection after QUIT.
                    Assert.Null(c.Line());
                }
                // The mailbox is empty only once QUIT has applied the DELE.
                Assert.Empty(Mailboxes.FillPopItems(s.ConnectionString, inbox));
            }
            finally
            {
                server.Stop();
                StaticObjects.Expires = expires;
            }
        }

        /// <summary>A self-signed server certificate made with the openssl tool.</summary>
        private static X509Certificate2 MakeCertificate()
        {
            return new X509Certificate2(MakeCertificateFile(), "test", X509KeyStorageFlags.Exportable);
        }

        /// <summary>The .pfx file (password "test") of a self-signed certificate made with the openssl tool.</summary>
        internal static string MakeCertificateFile()
        {
            string folder = TestDb.NewFolder();
            // Mono's Pfx export pads a private exponent shorter than the modulus, and Mono's TLS then finds no private key
            // in what the catch-up stored (see README, "On Mono"): such a key is made again
            do foreach (string args in new[] {
                "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=localhost",
                "pkcs12 -export -inkey key.pem -in cert.pem -out cert.pfx -passout pass:test -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1" })
            {
                // Running in the temporary folder keeps key.pem, cert.pem and cert.pfx there.
                // Standard error is read to the end before waiting, so a full pipe cannot stall
                // openssl.
                var psi = new System.Diagnostics.ProcessStartInfo("openssl", args) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true };
                using (var p = System.Diagnostics.Process.Start(psi))
                {
                    p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    Assert.Equal(0, p.ExitCode);
                }
            }
            while (((System.Security.Cryptography.RSA)new X509Certificate2(folder + "cert.pfx", "test", X509KeyStorageFlags.Exportable).PrivateKey).ExportParameters(true).D[0] == 0);
            return folder + "cert.pfx";
        }

        [Fact]
        public void SecurePop3SessionOverTls()
        {
            TestServer s = TestDb.CreateServer();
            TestDb.CreateUser(s, "john", "secret");
            X509Certificate2 cert = GlobalObjects.cert;
            DateTime expires = StaticObjects.Expires;
            GlobalObjects.cert = MakeCertificate();
            StaticObjects.Expires = DateTime.Now.AddDays(30);
            s.Options.PopPort = FreePort();
            s.Options.EnableLockout = false;
            // With true as last argument and GlobalObjects.cert set above, the server accepts the
            // TLS client.
            var server = new PopServer(s.Settings, s.Options, null, null, true);
            server.Start(IPAddress.Loopback);
            try
            {
                using (var c = new Client(s.Options.PopPort, true))
                {
                    Assert.StartsWith("+OK", c.Line());
                    Assert.StartsWith("+OK", c.Command("USER john"));
                    Assert.StartsWith("+OK", c.Command("PASS secret"));
                    // The new user has an empty mailbox: 0 messages, 0 octets.
                    Assert.Equal("+OK 0 0", c.Command("STAT"));
                    Assert.Equal("+OK Goodbye", c.Command("QUIT"));
                }
            }
            finally
            {
                server.Stop();
                GlobalObjects.cert = cert;
                StaticObjects.Expires = expires;
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            TestServer s = TestDb.CreateServer();
            TestDb.CreateUser(s, "john", "secret");
            DateTime expires = StaticObjects.Expires;
            StaticObjects.Expires = DateTime.Now.AddDays(30);
            PopServer server = StartServer(s, new List<string>());
            try
            {
                using (var c = new Client(s.Options.PopPort))
                {
                    Assert.StartsWith("+OK", c.Line());
                    Assert.StartsWith("+OK", c.Command("USER john"));
                    Assert.StartsWith("-ERR", c.Command("PASS wrong"));
                    // A failed PASS leaves the session unauthenticated, so mailbox commands are
                    // refused.
                    Assert.StartsWith("-ERR Not yet authenticated", c.Command("STAT"));
                }
            }
            finally
            {
                server.Stop();
                StaticObjects.Expires = expires;
            }
        }

        [Fact]
        public void WithoutLicenceTheSessionIsRefused()
        {
            TestServer s = TestDb.CreateServer();
            DateTime expires = StaticObjects.Expires;
            // An expiry of DateTime.MinValue counts as expired: the greeting is "-ERR" and the
            // server closes the connection.
            StaticObjects.Expires = DateTime.MinValue;
            PopServer server = StartServer(s, new List<string>());
            try
            {
                using (var c = new Client(s.Options.PopPort))
                {
                    string line = c.Line();
                    Assert.StartsWith("-ERR", line);
                    Assert.Contains("Your license of mail server has expired...", line);
                    Assert.Null(c.Line());
                }
            }
            finally
            {
                server.Stop();
                StaticObjects.Expires = expires;
            }
        }
    }
}
