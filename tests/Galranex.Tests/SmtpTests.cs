/*
 * Runs real SMTP sessions over loopback sockets against an SmtpServer built on a fresh test
 * install. CreateInstall sets the licence fields of StaticObjects and builds an install with the
 * local domain local.test and the user alice. StartSmtp starts the server on a free port and
 * collects its command log, and the small Client class talks to it line by line. After each
 * session the tests look at what the server left behind: stored message text, outbox rows or log
 * lines. A local DNS stub that serves one TXT record drives the SPF tests, and each test stops its
 * servers in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Galranex.AbstractServices;
using Galranex.Delivery;
using Galranex.MailServer.Archiver;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Spf;
using Galranex.Smtp;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Galranex.Tests
{
    /// <summary>SMTP sessions over a socket against a SmtpServer on a fresh test install.</summary>
    [Collection("StaticObjects")]
    public class SmtpTests
    {
        /// <summary>
        /// Binds to port 0 so the operating system picks an unused loopback port, then releases it
        /// for the server to take.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>A test install with the local domain local.test and the user alice; the licence gate is opened by StaticObjects.</summary>
        private static TestServer CreateInstall()
        {
            // The licence gate reads these static fields: an expiry 30 days ahead and a signed
            // licence.
            StaticObjects.Expires = DateTime.Today.AddDays(30);
            StaticObjects.LicenseIsSigned = true;
            StaticObjects.PgmId = 0;
            TestServer server = TestDb.CreateServer();
            DomainsAndGroups.InsertDomainGroup(server.ConnectionString, server.Settings.UsersPath, "_Default", "", "", 0, 0, 0,
                "mx.local.test", "Any Available", "postmaster@local.test");
            DomainsAndGroups.InsertDomain(server.ConnectionString, "local.test", "_Default");
            TestDb.CreateUser(server, "alice", "S3cret!pw");
            var o = server.Options;
            o.LocalHost = "mx.local.test";
            // Switches off lockout, the address lists, POP-before-SMTP, GeoIP, reverse PTR and
            // SPF, so a test only meets the check it turns on itself; SMTP authentication stays on
            // for the relay and AUTH tests.
            o.LogSmtp = true;
            o.EnableLockout = false;
            o.EnableBannedAddresses = false;
            o.EnableAllowedOnlyAddresses = false;
            o.EnableTrustedAddresses = false;
            o.EnablePopBeforeSmtp = false;
            o.GeoIpSmtp = false;
            o.AllowRemoteDelivery = true;
            o.SmtpNoRelayOnPrimary = false;
            o.EnableSmtpAuthentication = true;
            o.UseAuth = true;
            o.AuthUsePop3Credentials = true;
            o.OnlySecureSmtp = false;
            o.SecureOnlySmtp = false;
            o.MaxAllowedMessageSize = 10;
            o.MaxOutboxMessages = 0;
            o.SmtpPopTimeout = 30;
            o.RequireReversePtr = false;
            o.EnableSpf = false;
            o.DnsTimeout = 3;
            return server;
        }

        private static SmtpServer StartSmtp(TestServer install, List<string> log, ITpOptions tpOptions = null, params IPAddress[] addresses)
        {
            // Port is set before Start, which listens on the given addresses, or on loopback alone
            // when none are given.
            var smtp = new SmtpServer(install.Settings, install.Options, tpOptions, false, null, null, null, false) { Port = FreePort() };
            // OnLogCommands is raised on the server's threads, so each add takes the lock on the
            // list that Joined also takes.
            smtp.OnLogCommands += (sender, msg) => { lock (log) log.Add(msg); };
            smtp.Start(addresses.Length > 0 ? addresses : new[] { IPAddress.Loopback });
            return smtp;
        }

        /// <summary>The log lines so far, read under the lock that the server's thread adds them under.</summary>
        private static string Joined(List<string> log)
        {
            lock (log) return string.Join("\n", log);
        }

        /// <summary>A minimal SMTP client: each command waits for its (possibly multi-line) reply.</summary>
        private class Client : IDisposable
        {
            private readonly TcpClient tcp;
            private StreamReader reader;
            private StreamWriter writer;
            public string Greeting { get; }

            /// <summary>
            /// The constructor reads the server greeting, so Greeting is set before any command
            /// goes out. The 30-second receive timeout keeps a silent server from hanging the test.
            /// </summary>
            public Client(int port, IPAddress address = null)
            {
                tcp = new TcpClient();
                tcp.Connect(address ?? IPAddress.Loopback, port);
                tcp.ReceiveTimeout = 30000;
                reader = new StreamReader(tcp.GetStream(), Encoding.ASCII);
                writer = new StreamWriter(tcp.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                Greeting = Reply();
            }

            /// <summary>
            /// Reads lines until one without "-" in the fourth place. For "250-mx.local.test",
            /// "250-AUTH PLAIN" and "250 OK" it returns "250 OK". A closed connection throws
            /// instead of returning null.
            /// </summary>
            public string Reply()
            {
                string line;
                do
                {
                    line = reader.ReadLine();
                    if (line == null) throw new IOException("Connection closed");
                } while (line.Length > 3 && line[3] == '-');
                return line;
            }

            public string Send(string command)
            {
                writer.WriteLine(command);
                return Reply();
            }

            /// <summary>The client side of the TLS handshake after "220" to STARTTLS; the commands then go through it.</summary>
            public void StartTls()
            {
                // After the server's 220 the same socket carries the handshake. The new reader and
                // writer wrap the SslStream, so every later Send is encrypted.
                var ssl = new SslStream(tcp.GetStream(), false, (sender, cert, chain, errors) => true);
                ssl.AuthenticateAsClient("localhost");
                reader = new StreamReader(ssl, Encoding.ASCII);
                writer = new StreamWriter(ssl, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            }

            /// <summary>
            /// Writes the message line by line with CRLF and doubles a leading dot, so ".x" goes
            /// out as "..x" and no body line can end the data early. A message ending in CRLF
            /// yields a last empty element, sent as an empty line before Send(".") ends the data
            /// and returns the reply.
            /// </summary>
            public string SendData(string message)
            {
                foreach (string line in message.Replace("\r\n", "\n").Split('\n'))
                    writer.WriteLine(line.StartsWith(".") ? "." + line : line);
                return Send(".");
            }

            public void Dispose()
            {
                // Errors from QUIT are ignored, so Dispose also works on a connection the server
                // has already closed.
                try { Send("QUIT"); } catch { }
                tcp.Close();
            }
        }

        private static string Message(string from, string to, string subject)
        {
            // The Subject is the text that FindStored and FindStoredNow search for; the Date uses
            // the "R" format.
            return $"From: <{from}>\r\nTo: <{to}>\r\nSubject: {subject}\r\nDate: {DateTime.Now:R}\r\n\r\nHello from the SMTP tests.\r\n";
        }

        /// <summary>The stored message with the subject in the user's mailbox (file system or database), or null.</summary>
        private static string FindStored(TestServer install, string subject)
        {
            // Polls up to 50 times with 100 ms pauses, about five seconds, since delivery may
            // complete after the 250 reply.
            for (int i = 0; i < 50; i++)
            {
                foreach (string file in Directory.GetFiles(install.Folder, "*", SearchOption.AllDirectories))
                {
                    // Skips database files and the _logs folder, whose text is not a stored
                    // message; the database is searched separately below.
                    if (file.EndsWith(".db") || file.EndsWith(".s3db") || file.Contains("_logs")) continue;
                    string text = File.ReadAllText(file);
                    if (text.Contains("Subject: " + subject)) return text;
                }
                // Pooling=False gives each poll a connection that is really closed afterwards. The
                // Headers column is returned for a message kept in the database.
                using (var conn = new SqliteConnection(install.ConnectionString + ";Pooling=False"))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT Headers FROM MailBoxData WHERE Subject LIKE @s";
                        cmd.Parameters.AddWithValue("@s", "%" + subject + "%");
                        object headers = cmd.ExecuteScalar();
                        if (headers != null && headers != DBNull.Value) return headers.ToString();
                    }
                }
                Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void SessionDeliversToLocalMailboxWithReceivedHeader()
        {
            TestServer install = CreateInstall();
            var log = new List<string>();
            // The rule is written to the program folder before the server starts. It matches only
            // "List test", so the first message must carry no X-Priority header.
            TPPriorities.DumpTPPriorities(new TPPriorityRules { new TPPriorityRule { SubjectContains = "List test", AssignPriority = 1, NewSubject = "List test (urgent)" } },
                install.Settings.ProgramPath);
            SmtpServer smtp = StartSmtp(install, log, new TpOptions { Use = true, PriorityHeader = "X-Priority" });
            try
            {
                using (var c = new Client(smtp.Port))
                {
                    Assert.StartsWith("220", c.Greeting);
                    Assert.StartsWith("250", c.Send("EHLO client.test"));
                    Assert.StartsWith("250", c.Send("MAIL FROM:<sender@remote.test>"));
                    Assert.StartsWith("250", c.Send("RCPT TO:<alice@local.test>"));
                    Assert.StartsWith("354", c.Send("DATA"));
                    Assert.StartsWith("250", c.SendData(Message("sender@remote.test", "alice@local.test", "Local delivery test")));
                }
                string stored = FindStored(install, "Local delivery test");
                Assert.True(stored != null, "message not in the mailbox; log:\n" + Joined(log));
                Assert.Contains("Received: from client.test ([127.0.0.1]) by mx.local.test", stored);
                // Removing every CRLF and then finding no '\n' proves that each line break in the
                // stored text is CRLF, including the lines the server added.
                Assert.Equal(-1, stored.Replace("\r\n", "").IndexOf('\n'));
                Assert.DoesNotContain("X-Priority", stored);

                // A distribution list is expanded to its members, an unknown user is refused; the attachment filter removes an .exe;
                // the priority rule for the subject adds its priority header and its new subject
                TestDb.CreateUser(install, "bob", "S3cret!pw");
                // team expands to alice and bob. The attachment filter with Data "exe" is the one
                // the assertions below see replacing tool.exe with a notice.
                DistribLists.InsertDistribList(install.ConnectionString, new DistribListRecord { ListName = "team", Members = "alice@local.test\r\nbob@local.test" });
                new AttFilters { Disabled = false, Action = 1, Data = "exe" }.UpdateAsync(install.ConnectionString).Wait();
                string attached = "From: <sender@remote.test>\r\nTo: <team@local.test>\r\nSubject: List test\r\nMIME-Version: 1.0\r\n" +
                    "Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n--b1\r\nContent-Type: text/plain\r\n\r\nSee the tool.\r\n" +
                    "--b1\r\nContent-Type: application/octet-stream; name=\"tool.exe\"\r\nContent-Transfer-Encoding: base64\r\n" +
                    "Content-Disposition: attachment; filename=\"tool.exe\"\r\n\r\nTVqQAAMAAAAEAAAA\r\n--b1--\r\n";
                using (var c = new Client(smtp.Port))
                {
                    Assert.StartsWith("250", c.Send("EHLO client.test"));
                    Assert.StartsWith("250", c.Send("MAIL FROM:<sender@remote.test>"));
                    // The unknown recipient is refused with 550, but the session goes on and the
                    // list address is still accepted.
                    Assert.StartsWith("550 User unknown", c.Send("RCPT TO:<nobody@local.test>"));
                    Assert.StartsWith("250", c.Send("RCPT TO:<team@local.test>"));
                    Assert.StartsWith("354", c.Send("DATA"));
                    Assert.StartsWith("250", c.SendData(attached));
                }
                // Each member gets their own copy in the file-system INBOX, found with its own
                // polling loop. Each copy must hold the new subject, the priority header and the
                // notice in place of the .exe.
                foreach (string user in new[] { "alice", "bob" })
                {
                    string inbox = install.Settings.UsersPath + "_Default/" + user + "/INBOX/";
                    string listed = null;
                    for (int i = 0; i < 50 && listed == null; i++)
                    {
                        Thread.Sleep(100);
                        listed = Directory.GetFiles(inbox).Select(File.ReadAllText).FirstOrDefault(t => t.Contains("Subject: List test"));
                    }
                    Assert.True(listed != null, user + " has no copy of the list message");
                    Assert.Contains("X-Priority: 1\r\n", listed);
                    Assert.Contains("Subject: List test (urgent)\r\n", listed);
                    Assert.Contains("Attachment tool.exe has been removed by GalraNex Mail Server", listed);
                    Assert.Equal(-1, listed.Replace("\r\n", "").IndexOf('\n'));
                }
            }
            finally
            {
                smtp.Stop();
            }
        }

        [Fact]
        public void RelayWithoutAuthIsRefused()
        {
            TestServer install = CreateInstall();
            var log = new List<string>();
            ((TestSettings)install.Settings).Async = false; // accepting in turn, on each of its addresses
            IPAddress second = IPAddress.Parse("127.0.0.2");
            SmtpServer smtp = StartSmtp(install, log, null, IPAddress.Loopback, second);
            try
            {
                using (var c = new Client(smtp.Port, second))
                {
                    Assert.StartsWith("250", c.Send("EHLO client.test"));
                    Assert.StartsWith("250", c.Send("MAIL FROM:<sender@remote.test>"));
                    // elsewhere.test is not local and the session has no AUTH, so the recipient is
                    // refused with 551. With no recipient accepted, DATA gets 502 and the outbox
                    // stays empty.
                    Assert.StartsWith("551", c.Send("RCPT TO:<bob@elsewhere.test>"));
                    Assert.StartsWith("502", c.Send("DATA"));
                }
                Assert.Equal(0, DeliveryQueue.CountOutboxItems(install.ConnectionString));
            }
            finally
            {
                smtp.Stop();
            }
        }

        [Fact]
        public void AuthPlainAcceptsUserPasswordAndQueuesRemoteRecipient()
        {
            TestServer install = CreateInstall();
            var log = new List<string>();
            SmtpServer smtp = StartSmtp(install, log);
            try
            {
                using (var c = new Client(smtp.Port))
                {
                    Assert.StartsWith("250", c.Send("EHLO client.test"));
                    // AUTH PLAIN carries the base64 of an empty authorization name, NUL, user
                    // name, NUL and password, here "\0alice\0S3cret!pw". The wrong password gets
                    // 535, and the same session can still try again.
                    string bad = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0alice\0wrong"));
                    Assert.StartsWith("535", c.Send("AUTH PLAIN " + bad));
                    string good = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0alice\0S3cret!pw"));
                    Assert.StartsWith("235", c.Send("AUTH PLAIN " + good));
                    Assert.StartsWith("250", c.Send("MAIL FROM:<alice@local.test>"));
                    // After AUTH the remote recipient is accepted. The message is queued for
                    // delivery instead of stored locally, so exactly one outbox row is expected.
                    Assert.StartsWith("250", c.Send("RCPT TO:<bob@elsewhere.test>"));
                    Assert.StartsWith("354", c.Send("DATA"));
                    Assert.StartsWith("250", c.SendData(Message("alice@local.test", "bob@elsewhere.test", "Queued test")));
                }
                Assert.True(DeliveryQueue.CountOutboxItems(install.ConnectionString) == 1, Joined(log));
            }
            finally
            {
                smtp.Stop();
            }
        }

        [Fact]
        public void ArchivedCopyGoesToTheRemoteServerWithItsLogin()
        {
            TestServer install = CreateInstall();
            TestServer remote = CreateInstall(); // the archive server: relaying to archive@elsewhere.test needs alice's login
            string oldFileName = XmlServerSettings.SettingsFileName;
            XmlServerSettings.SettingsFileName = install.Folder + "Settings.xml"; // the Archiver reads LocalHost through Settings.xml
            var settings = new XmlServerSettings(false) { ConnectionString = install.ConnectionString, DbType = "sqlite" };
            settings.Save();
            var log = new List<string>();
            SmtpServer smtp = StartSmtp(install, log);
            // The second server gets its own log list, which the test never reads.
            SmtpServer remoteSmtp = StartSmtp(remote, new List<string>());
            try
            {
                var archiver = new ArchiverSettings(install.ConnectionString)
                {
                    UseRemoteServer = true, ServerAddress = "127.0.0.1", ServerPort = remoteSmtp.Port,
                    UserName = "alice", Password = "S3cret!pw", MailFrom = "archive@local.test", RcptTo = "archive@elsewhere.test"
                };
                archiver.SaveAsync().Wait();
                using (var c = new Client(smtp.Port))
                {
                    Assert.StartsWith("250", c.Send("EHLO client.test"));
                    Assert.StartsWith("250", c.Send("MAIL FROM:<sender@remote.test>"));
                    Assert.StartsWith("250", c.Send("RCPT TO:<alice@local.test>"));
                    Assert.StartsWith("354", c.Send("DATA"));
                    Assert.StartsWith("250", c.SendData(Message("sender@remote.test", "alice@local.test", "Archived test")));
                }
                // Success is seen only through the first server's log line and the second server's
                // outbox count.
                Assert.True(Joined(log).Contains("Remote archiving was successful."), Joined(log));
                Assert.Equal(1, DeliveryQueue.CountOutboxItems(remote.ConnectionString));
            }
            finally
            {
                smtp.Stop();
                remoteSmtp.Stop();
                // The static settings file name is put back even when an assertion fails.
                XmlServerSettings.SettingsFileName = oldFileName;
            }
        }

        [Fact]
        public void StartTlsWithServerCertificateFromPfxFile()
        {
            TestServer install = CreateInstall();
            // The certificate file and its password go into the options. CatchUpServerCertificate
            // and GetServerCertificate then load it into the static GlobalObjects.cert that the
            // session uses for STARTTLS.
            install.Options.CertFileName = PopTests.MakeCertificateFile();
            install.Options.CertFilePassword = "test";
            install.Options.DisableSmtpStartTls = false;
            // The previous static certificate is kept and restored in finally, so other tests see
            // it unchanged.
            X509Certificate2 saved = GlobalObjects.cert;
            var log = new List<string>();
            SmtpServer smtp = null;
            try
            {
                // As the admin program moves the .pfx into the Certificates table and the service's start reads it back
                Certificates.CatchUpServerCertificate(install.ConnectionString, install.Options);
                GlobalObjects.cert = Certificates.GetServerCertificate(install.ConnectionString);
                smtp = StartSmtp(install, log);
                using (var c = new Client(smtp.Port))
                {
                    Assert.StartsWith("250", c.Send("EHLO client.test"));
                    // 220 means the server is ready for the handshake. The EHLO after it is sent
                    // inside TLS, and the log line "TLS negotiated" confirms the server side.
                    Assert.StartsWith("220", c.Send("STARTTLS"));
                    c.StartTls();
                    Assert.StartsWith("250", c.Send("EHLO client.test"));
                    Assert.StartsWith("250", c.Send("MAIL FROM:<sender@remote.test>"));
                }
                Assert.Contains("TLS negotiated", Joined(log));
            }
            finally
            {
                smtp?.Stop();
                GlobalObjects.cert = saved;
            }
        }

        /// <summary>A DNS server on 127.0.0.1 that answers every TXT query with one record and other queries with no answer.</summary>
        private sealed class TxtDnsServer : IDisposable
        {
            private readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            public string Address => "127.0.0.1:" + ((IPEndPoint)udp.Client.LocalEndPoint).Port;

            public TxtDnsServer(string txt)
            {
                // A background loop answers each query until Dispose closes the socket, which ends
                // Receive with one of the two caught exceptions.
                Task.Run(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            byte[] q = udp.Receive(ref from);
                            // A DNS message starts with a 12-byte header, and the question name
                            // follows as length-prefixed labels ending in a zero byte, so end
                            // jumps label by label to that zero. The two bytes after it are the
                            // query type, 16 for TXT.
                            int end = 12;
                            while (q[end] != 0) end += q[end] + 1;
                            int qtype = (q[end + 1] << 8) | q[end + 2];
                            // The reply copies the header and question through the class field
                            // (end + 5 bytes), marks the header as a reply, counts one answer for
                            // a TXT query and none otherwise, and zeroes the other record counts.
                            var r = new List<byte>(q.Take(end + 5));
                            r[2] = 0x81; r[3] = 0x80; r[6] = 0; r[7] = (byte)(qtype == 16 ? 1 : 0);
                            r[8] = r[9] = r[10] = r[11] = 0;
                            if (qtype == 16)
                            {
                                byte[] text = Encoding.ASCII.GetBytes(txt);
                                // The answer points back to the question name at offset 12, has
                                // type TXT, class IN and a 60-second TTL, and holds the text as
                                // one string preceded by its length byte.
                                r.AddRange(new byte[] { 0xC0, 12, 0, 16, 0, 1, 0, 0, 0, 60, 0, (byte)(text.Length + 1), (byte)text.Length });
                                r.AddRange(text);
                            }
                            udp.Send(r.ToArray(), r.Count, from);
                        }
                    }
                    catch (ObjectDisposedException) { }
                    catch (SocketException) { }
                });
            }

            public void Dispose() { udp.Close(); }
        }

        [Fact]
        public void SpfFailureIsHandledAsTheSpfSettingsSay()
        {
            TestServer install = CreateInstall();
            var log = new List<string>();
            using (var dns = new TxtDnsServer("v=spf1 ip4:192.0.2.1 -all"))
            {
                install.Options.DnsServers = dns.Address;
                install.Options.EnableSpf = true;
                install.Options.SpfFail = true;
                install.Options.SpfDoNotReject = false;
                SmtpServer smtp = StartSmtp(install, log);
                try
                {
                    // Reject on "Fail (-)": the DATA command is refused
                    using (var c = new Client(smtp.Port))
                    {
                        Assert.StartsWith("250", c.Send("EHLO client.test"));
                        Assert.StartsWith("250", c.Send("MAIL FROM:<forger@spf.test>"));
                        Assert.StartsWith("250", c.Send("RCPT TO:<alice@local.test>"));
                        string reply = c.Send("DATA");
                        Assert.True(reply.StartsWith("550") && reply.Contains("SPF"), reply + "\n" + Joined(log));
                    }
                    // Only files are searched, once and without waiting, since a refused message
                    // is never written.
                    Assert.Null(FindStoredNow(install, "SPF rejected test"));

                    // "Do not reject": the message is taken, marked with its SPF result
                    install.Options.SpfDoNotReject = true;
                    using (var c = new Client(smtp.Port))
                    {
                        Assert.StartsWith("250", c.Send("EHLO client.test"));
                        Assert.StartsWith("250", c.Send("MAIL FROM:<forger@spf.test>"));
                        Assert.StartsWith("250", c.Send("RCPT TO:<alice@local.test>"));
                        Assert.StartsWith("354", c.Send("DATA"));
                        Assert.StartsWith("250", c.SendData(Message("forger@spf.test", "alice@local.test", "SPF marked test")));
                    }
                    string stored = FindStored(install, "SPF marked test");
                    Assert.True(stored != null, Joined(log));
                    // The accepted message carries its SPF result both in a Received-SPF header
                    // and in X-Spam-Description.
                    Assert.Contains("Received-SPF: fail", stored);
                    Assert.Contains("X-Spam-Description:  SPF result is fail", stored);
                }
                finally
                {
                    smtp.Stop();
                }
            }
        }

        [Fact]
        public void SpfIncludeQualifierMacrosAndPtrFollowTheRfc()
        {
            // %{d} is the domain checked: the include of "127.0.0.1" passes for 127.0.0.1, so "-include" gives fail
            using (var dns = new TxtDnsServer("v=spf1 ip4:%{d} -include:127.0.0.1 ?all"))
                Assert.Equal(SpfResult.Fail, new SpfHandler(dns.Address, false, 3000, 0).check_host("127.0.0.1", "spf.test", "forger@spf.test"));
            // 127.0.0.1 is "localhost", which ends with "host" but is not in the domain host
            using (var dns = new TxtDnsServer("v=spf1 ptr:host -all"))
                Assert.Equal(SpfResult.Fail, new SpfHandler(dns.Address, false, 3000, 0).check_host("127.0.0.1", "spf.test", "forger@spf.test"));
        }

        /// <summary>
        /// A single pass over the install's files, skipping databases and logs, with no waiting and
        /// no database lookup.
        /// </summary>
        private static string FindStoredNow(TestServer install, string subject)
        {
            return Directory.GetFiles(install.Folder, "*", SearchOption.AllDirectories)
                .Where(f => !f.EndsWith(".db") && !f.Contains("_logs"))
                .Select(File.ReadAllText).FirstOrDefault(t => t.Contains("Subject: " + subject));
        }
    }
}
