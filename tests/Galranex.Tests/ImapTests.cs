/*
 * Runs an ImapServer on a free loopback port and talks to it through TestImapClient. That client
 * sends tagged commands, collects replies up to the tagged one and reads each literal into the
 * line it belongs to. Mail arrives through LocalDeliveryHandler, which is given the running
 * ImapServer, so an idling session learns of new mail. The tests cover a full session (fetch,
 * store, create, copy, status, expunge), IDLE notification, an APPEND literal holding multi-byte
 * UTF-8 text, and refused logins, and each one stops the server in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Galranex.AbstractServices;
using Galranex.Delivery;
using Galranex.Imap;
using Galranex.Internet;
using Galranex.MailServer.Data;
using Xunit;

namespace Galranex.Tests
{
    /// <summary>An IMAP client over a socket: sends tagged commands and reads replies (literals included).</summary>
    public sealed class TestImapClient : IDisposable
    {
        private readonly TcpClient client;
        private readonly StreamReader reader;
        private readonly StreamWriter writer;

        public string Greeting { get; }

        public TestImapClient(int port)
        {
            client = new TcpClient("127.0.0.1", port);
            // A 20-second receive timeout makes a missing reply fail the test instead of hanging
            // it.
            client.ReceiveTimeout = 20000;
            // UTF8Encoding(false) means no byte order mark is written or expected.
            reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
            writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
            Greeting = ReadLine();
        }

        /// <summary>One reply line; a literal {n} at its end is read into the line.</summary>
        public string ReadLine()
        {
            string line = reader.ReadLine();
            // A line ending in "{n}" announces a literal, which is read as n characters. For
            // example, "* 1 FETCH (BODY[] {5}" reads 5 characters and then the rest of the line,
            // such as ")", into one joined string. The loop repeats if the joined line ends in
            // another literal.
            while (line != null && line.EndsWith("}") && line.LastIndexOf('{') > -1)
            {
                int i = line.LastIndexOf('{');
                var buffer = new char[int.Parse(line.Substring(i + 1, line.Length - i - 2))];
                int read = 0;
                // Read may return fewer characters than asked for, so it is called again until the
                // buffer is full.
                while (read < buffer.Length)
                    read += reader.Read(buffer, read, buffer.Length - read);
                line = line + "\r\n" + new string(buffer) + reader.ReadLine();
            }
            return line;
        }

        public void SendLine(string line)
        {
            writer.WriteLine(line);
        }

        /// <summary>Sends "tag command" and returns the replies up to the tagged one (the last in the list).</summary>
        public List<string> Command(string tag, string command)
        {
            SendLine(tag + " " + command);
            var lines = new List<string>();
            string line;
            do
            {
                line = ReadLine();
                // A null line means the server closed the connection before sending the tagged
                // reply.
                Assert.NotNull(line);
                lines.Add(line);
            }
            while (!line.StartsWith(tag + " "));
            return lines;
        }

        /// <summary>
        /// Writes raw bytes to the stream, bypassing the writer; AutoFlush means nothing is left
        /// buffered in the writer that could go out of order.
        /// </summary>
        public void SendBytes(byte[] bytes)
        {
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            client.Close();
        }
    }

    [Collection("StaticObjects")]
    public class ImapTests
    {
        /// <summary>
        /// Builds a test server with address bans, lockout, the IMAP GeoIP check and event logging
        /// turned off, adds a local.test account named user, and starts ImapServer on loopback. The
        /// free port comes from a TcpListener on port 0 that is stopped before ImapServer binds
        /// that port.
        /// </summary>
        private static TestServer CreateServer(out ImapServer imap)
        {
            TestServer server = TestDb.CreateServer();
            StaticObjects.Expires = DateTime.Now.AddDays(30);
            server.Options.EnableBannedAddresses = false;
            server.Options.EnableLockout = false;
            server.Options.GeoIpImap = false;
            server.Options.NoEventLog = true;
            server.Options.ImapIdleTimeout = 30;
            DomainsAndGroups.InsertDomain(server.ConnectionString, "local.test", "_Default");
            TestDb.CreateUser(server, "user", "secret");
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            imap = new ImapServer(server.Settings, server.Options, false);
            imap.Port = port;
            imap.Start(new[] { IPAddress.Loopback });
            return server;
        }

        private static void DeliverLocally(TestServer server, ImapServer imap, string subject)
        {
            var item = new DomainDeliveryItem("local.test");
            item.Recipients.Add(new DsnRecipient("user@local.test"));
            string data = "From: sender@remote.test\r\nTo: user@local.test\r\nSubject: " + subject + "\r\n\r\nThe body of " + subject + "\r\n";
            // Passing imap lets the handler tell the running server about new mail, which the IDLE
            // test depends on.
            new LocalDeliveryHandler(1, server.Settings, server.Options, imap, null)
                .DeliverLocally(item, "sender@remote.test", "", data, subject, "127.0.0.1", "", false, "", "", "");
        }

        private static string Last(List<string> lines)
        {
            return lines[lines.Count - 1];
        }

        [Fact]
        public void SessionFetchesStoresCopiesAndExpunges()
        {
            TestServer server = CreateServer(out ImapServer imap);
            // With a limit of one session, the test waits up to 10 seconds for the shared
            // Connections.Imap count to reach zero, so that sessions left by earlier tests do not
            // take the only slot.
            server.Options.ImapLimit = 1;
            SpinWait.SpinUntil(() => Connections.Imap.Count == 0, 10000);
            try
            {
                DeliverLocally(server, imap, "First message");
                using (var client = new TestImapClient(imap.Port))
                {
                    Assert.StartsWith("* OK", client.Greeting);
                    Assert.StartsWith("a1 OK", Last(client.Command("a1", "LOGIN user secret")));
                    List<string> select = client.Command("a2", "SELECT INBOX");
                    Assert.Contains("* 1 EXISTS", select);
                    Assert.StartsWith("a2 OK [READ-WRITE]", Last(select));

                    List<string> fetch = client.Command("a3", "FETCH 1:* (FLAGS BODY[])");
                    Assert.StartsWith("a3 OK", Last(fetch));
                    // ReadLine joins the BODY[] literal into the first reply line, so both the
                    // header and the body text are found in fetch[0].
                    Assert.StartsWith("* 1 FETCH (", fetch[0]);
                    Assert.Contains("Subject: First message", fetch[0]);
                    Assert.Contains("The body of First message", fetch[0]);

                    List<string> store = client.Command("a4", "STORE 1 +FLAGS (\\Seen)");
                    Assert.StartsWith("a4 OK", Last(store));
                    // The untagged FETCH reply echoes the new flags.
                    Assert.Contains("\\Seen", store[0]);

                    Assert.StartsWith("a5 OK", Last(client.Command("a5", "CREATE Archive")));
                    Assert.StartsWith("a6 OK", Last(client.Command("a6", "COPY 1 Archive")));
                    List<string> status = client.Command("a7", "STATUS Archive (MESSAGES)");
                    Assert.Contains("* STATUS \"Archive\" (MESSAGES 1)", status);

                    // With .SILENT no FETCH reply is expected, so only the tagged OK is checked;
                    // EXPUNGE then removes message 1 and reports it.
                    Assert.StartsWith("a8 OK", Last(client.Command("a8", "STORE 1 +FLAGS.SILENT (\\Deleted)")));
                    List<string> expunge = client.Command("a9", "EXPUNGE");
                    Assert.Contains("* 1 EXPUNGE", expunge);
                    Assert.StartsWith("a9 OK", Last(expunge));

                    List<string> logout = client.Command("a10", "LOGOUT");
                    Assert.StartsWith("* BYE", logout[0]);
                    Assert.StartsWith("a10 OK", Last(logout));
                }
                // After logout, INBOX must be empty and the copy must remain in Archive.
                string root = server.Settings.UsersPath + "_Default/user/";
                Assert.Equal(0, Mailboxes.GetMessageCount(server.ConnectionString, root + "INBOX/"));
                Assert.Equal(1, Mailboxes.GetMessageCount(server.ConnectionString, root + "Archive/"));
            }
            finally
            {
                imap.Stop();
            }
        }

        [Fact]
        public void IdlingSessionIsToldOfNewMail()
        {
            TestServer server = CreateServer(out ImapServer imap);
            try
            {
                using (var client = new TestImapClient(imap.Port))
                {
                    Assert.StartsWith("b1 OK", Last(client.Command("b1", "LOGIN user secret")));
                    Assert.Contains("* 0 EXISTS", client.Command("b2", "SELECT INBOX"));
                    client.SendLine("b3 IDLE");
                    // The "+" continuation means the session is now idling; the delivery below
                    // must produce an untagged EXISTS without any further command.
                    Assert.StartsWith("+", client.ReadLine());
                    DeliverLocally(server, imap, "While idling");
                    Assert.Equal("* 1 EXISTS", client.ReadLine());
                    client.SendLine("DONE");
                    // DONE ends IDLE, and the tagged reply to the IDLE command follows.
                    Assert.StartsWith("b3 OK", client.ReadLine());
                    Assert.StartsWith("b4 OK", Last(client.Command("b4", "LOGOUT")));
                }
            }
            finally
            {
                imap.Stop();
            }
        }

        [Fact]
        public void AppendedLiteralKeepsItsUtf8Text()
        {
            TestServer server = CreateServer(out ImapServer imap);
            try
            {
                string body = new string('\u00e9', 10000);
                // The header "Subject: xy\r\n\r\n" is 15 bytes, so character 8184 of the body
                // starts at 15 + 2 * 8184 = 16383, and its second byte is at 16384; the whole
                // literal is 15 + 20000 + 2 = 20017 bytes.
                byte[] message = Encoding.UTF8.GetBytes("Subject: xy\r\n\r\n" + body + "\r\n"); // two-byte chars from an odd offset: one spans the 16384-byte read
                using (var client = new TestImapClient(imap.Port))
                {
                    Assert.StartsWith("d1 OK", Last(client.Command("d1", "LOGIN user secret")));
                    // The literal length is the byte count, not the character count, which is why
                    // the message is sent as encoded bytes.
                    client.SendLine("d2 APPEND INBOX {" + message.Length + "}");
                    Assert.StartsWith("+", client.ReadLine());
                    client.SendBytes(message);
                    // The empty line ends the APPEND command after the literal.
                    client.SendLine("");
                    Assert.StartsWith("d2 OK", client.ReadLine());
                }
                string inbox = server.Settings.UsersPath + "_Default/user/INBOX/";
                var items = new List<ImapItem>();
                Mailboxes.FillImapItems(server.ConnectionString, inbox, ref items);
                // Decoding the stored message as UTF-8 must give back the body unchanged, so no
                // character was split or replaced.
                Assert.Contains(body, Encoding.UTF8.GetString(Mailboxes.GetMessageBytes(server.ConnectionString, inbox, items[0].RecNo)));
            }
            finally
            {
                imap.Stop();
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            TestServer server = CreateServer(out ImapServer imap);
            try
            {
                using (var client = new TestImapClient(imap.Port))
                {
                    // The failed LOGIN leaves the session unauthenticated, so SELECT is answered
                    // with BAD, while LOGOUT is still accepted.
                    Assert.StartsWith("c1 NO", Last(client.Command("c1", "LOGIN user wrong")));
                    Assert.StartsWith("c2 BAD", Last(client.Command("c2", "SELECT INBOX")));
                    Assert.StartsWith("c3 OK", Last(client.Command("c3", "LOGOUT")));
                }
            }
            finally
            {
                imap.Stop();
            }
        }
    }
}
