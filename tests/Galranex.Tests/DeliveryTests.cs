using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Galranex.AbstractServices;
using Galranex.Delivery;
using Galranex.Internet;
using Galranex.MailServer.Data;
using Galranex.MailServer.Settings;
using Xunit;

namespace Galranex.Tests
{
    /// <summary>
    /// A DNS server on 127.0.0.1 that answers every MX query with one exchanger, 127.0.0.1.
    /// </summary>
    public sealed class TestMxServer : IDisposable
    {
        /// <summary>
        /// Bound to port 0 so the system picks a free port; Port reads that port back for the
        /// server's DnsServers setting.
        /// </summary>
        private readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        public int Port => ((IPEndPoint)udp.Client.LocalEndPoint).Port;

        public TestMxServer()
        {
            // Serves queries on a background task until Dispose closes the socket; Receive then
            // throws, and the empty catch ends the loop.
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        byte[] q = udp.Receive(ref from);
                        // The reply starts as a copy of the query, so its ID and question section
                        // match what the resolver sent.
                        var r = new List<byte>(q);
                        r[2] = 0x81; r[3] = 0x80; r[6] = 0; r[7] = 1; // response, one answer
                        var name = new List<byte>();
                        // Encodes the exchanger name as DNS labels: each part is preceded by its
                        // length and a zero byte ends the name, so "127" becomes 3 followed by
                        // '1', '2', '7'.
                        foreach (string label in "127.0.0.1".Split('.'))
                        {
                            name.Add((byte)label.Length);
                            name.AddRange(Encoding.ASCII.GetBytes(label));
                        }
                        name.Add(0);
                        // Appends one answer record whose data length field is two plus the byte
                        // count of the encoded name, then the name itself; the same answer is
                        // returned whatever name was asked for.
                        r.AddRange(new byte[] { 0xC0, 12, 0, 15, 0, 1, 0, 0, 0, 60, 0, (byte)(2 + name.Count), 0, 10 });
                        r.AddRange(name);
                        udp.Send(r.ToArray(), r.Count, from);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        public void Dispose()
        {
            udp.Close();
        }
    }

    /// <summary>
    /// An SMTP server on 127.0.0.1:25 that keeps the messages it receives, or refuses them after DATA with 554.
    /// </summary>
    public sealed class TestSmtpListener : IDisposable
    {
        /// <summary>
        /// Delivery in these tests reaches this listener on the standard SMTP port, so the port is
        /// fixed; ReuseAddress below lets the next test bind it again straight after this one
        /// stops.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 25);

        /// <summary>
        /// Messages are added from connection tasks that can run in parallel, so each addition is
        /// made under a lock on the list.
        /// </summary>
        public List<string> Messages { get; } = new List<string>();

        public TestSmtpListener(bool refuse)
        {
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            // Accepts connections until Dispose stops the listener, which makes AcceptTcpClient
            // throw and ends the loop; each client is served on its own task.
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        Task.Run(() => Serve(client, refuse));
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Implements a minimal SMTP dialogue: a greeting, then 250 for EHLO, HELO and every other
        /// command except DATA and QUIT, so MAIL FROM and RCPT TO are always accepted.
        /// </summary>
        private void Serve(TcpClient client, bool refuse)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream()))
            using (var writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 remote.test ESMTP");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("EHLO") || line.StartsWith("HELO"))
                        writer.WriteLine("250 remote.test");
                    else if (line == "DATA")
                    {
                        writer.WriteLine("354 Go ahead");
                        // the data as sent, up to CRLF.CRLF; only CRLF ends a line
                        var sb = new StringBuilder("\r\n");
                        int c;
                        // Reads character by character rather than with ReadLine, so a bare LF
                        // stays in the data and the later assertions can detect it.
                        while ((sb.Length < 5 || sb.ToString(sb.Length - 5, 5) != "\r\n.\r\n") && (c = reader.Read()) >= 0)
                            sb.Append((char)c);
                        // Cutting three characters drops the ".\r\n" but keeps the last line's
                        // CRLF; doubled leading dots are then undone and the seed removed, so
                        // "\r\nHi\r\n..x\r\n.\r\n" ends as "Hi\r\n.x\r\n".
                        sb.Length -= 3;
                        sb.Replace("\r\n.", "\r\n").Remove(0, 2);
                        // When refusing, the 554 is sent only after the whole message has been
                        // read, so the sender gets a permanent failure for the data and not for a
                        // recipient.
                        if (refuse)
                            writer.WriteLine("554 Message rejected");
                        else
                        {
                            lock (Messages)
                                Messages.Add(sb.ToString());
                            writer.WriteLine("250 Queued");
                        }
                    }
                    else if (line == "QUIT")
                    {
                        writer.WriteLine("221 Bye");
                        break;
                    }
                    else
                        writer.WriteLine("250 OK");
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    [Collection("StaticObjects")]
    public class DeliveryTests
    {
        /// <summary>
        /// Builds a test server whose resolver asks only the given DNS port. DNS caching and the MX
        /// service are off, so every attempt reaches TestMxServer, remote delivery is allowed and
        /// connections use no STARTTLS. It also adds the local.test domain and the sender account
        /// that bounces are delivered to.
        /// </summary>
        private static TestServer CreateServer(int dnsPort)
        {
            TestServer server = TestDb.CreateServer();
            // DeliveryServer is given this expiry in most tests; a date 30 days ahead lets
            // delivery run.
            StaticObjects.Expires = DateTime.Now.AddDays(30);
            SqlServerOptions o = server.Options;
            o.AllowRemoteDelivery = true;
            o.DnsServers = "127.0.0.1:" + dnsPort;
            o.CacheDnsData = false;
            o.UseMXService = false;
            o.DeliveryQueuePeriod = 1;
            o.MaxDeliveryThreads = 4;
            o.DeliveryIsSuspended = false;
            o.KeepOutboxItems = false;
            o.UseStartTlsForDelivery = false;
            o.SecureOnlyDelivery = false;
            o.EnableOutIPv6 = false;
            o.BouncesFrom = "postmaster@local.test";
            o.LocalHost = "mail.local.test";
            DomainsAndGroups.InsertDomain(server.ConnectionString, "local.test", "_Default");
            TestDb.CreateUser(server, "sender", "secret");
            return server;
        }

        private static int Queue(TestServer server, string subject, string eol = "\r\n", string notify = "")
        {
            string data = ("From: sender@local.test\nTo: friend@remote.test\nSubject: " + subject + "\n\nHello there\n.leading dot line\n").Replace("\n", eol);
            var recipients = new DsnRecipientList() { new DsnRecipient("friend@remote.test") { Notify = notify } };
            return DeliveryQueue.Append(server.ConnectionString, server.Settings.ProgramPath, "sender@local.test", "", "remote.test", recipients, data,
                subject, 3, "127.0.0.1", "sender", false, "", false, "", "", "");
        }

        /// <summary>
        /// Polls every 200 ms until the condition holds or the time runs out, then checks once more
        /// so that a change during the last sleep still counts.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition())
                    return true;
                Thread.Sleep(200);
            }
            return condition();
        }

        [Fact]
        public void QueuedMessageReachesTheExchangerOfItsDomain()
        {
            using (var dns = new TestMxServer())
            using (var smtp = new TestSmtpListener(false))
            {
                TestServer server = CreateServer(dns.Port);
                var delivery = new DeliveryServer(server.Settings, server.Options, new TpOptions(), null, null, StaticObjects.Expires);
                // Queued with bare LF line endings, to show that delivery still sends only CRLF.
                Assert.True(Queue(server, "Queued for remote", "\n") > 0);
                Assert.Equal(1, DeliveryQueue.CountOutboxItems(server.ConnectionString));
                // Before delivery starts, the item exists both as a database row and as a file in
                // the outbox folder; with KeepOutboxItems off, both must be gone afterwards.
                Assert.Single(Directory.GetFiles(server.Settings.OutboxPath));
                delivery.Start();
                try
                {
                    Assert.True(WaitFor(() => smtp.Messages.Count == 1 && DeliveryQueue.CountOutboxItems(server.ConnectionString) == 0));
                    Assert.Contains("Subject: Queued for remote", smtp.Messages[0]);
                    // The listener undoes dot-stuffing, so ".leading dot line" arrives intact only
                    // if the sender doubled the dot; without stuffing it would come out as
                    // "leading dot line".
                    Assert.Contains("Hello there\r\n.leading dot line\r\n", smtp.Messages[0]);
                    // After every CRLF is removed, no LF may remain, which proves that no bare LF
                    // reached the exchanger.
                    Assert.Equal(-1, smtp.Messages[0].Replace("\r\n", "").IndexOf('\n'));
                    Assert.Empty(Directory.GetFiles(server.Settings.OutboxPath));
                }
                finally
                {
                    delivery.Stop();
                }
            }
        }

        [Fact]
        public void RefusedMessageBouncesToTheSender()
        {
            using (var dns = new TestMxServer())
            using (var smtp = new TestSmtpListener(true))
            {
                TestServer server = CreateServer(dns.Port);
                var delivery = new DeliveryServer(server.Settings, server.Options, new TpOptions(), null, null, StaticObjects.Expires);
                Queue(server, "Will be refused");
                string inbox = server.Settings.UsersPath + "_Default/sender/INBOX/";
                delivery.Start();
                try
                {
                    Assert.True(WaitFor(() => DeliveryQueue.CountOutboxItems(server.ConnectionString) == 0 &&
                        Mailboxes.GetMessageCount(server.ConnectionString, inbox) == 1));
                    var items = new List<ImapItem>();
                    Mailboxes.FillImapItems(server.ConnectionString, inbox, ref items);
                    string bounce = Encoding.UTF8.GetString(Mailboxes.GetMessageBytes(server.ConnectionString, inbox, items[0].RecNo));
                    // The bounce is expected to be a delivery status report from the BouncesFrom
                    // address that quotes the 554 reply and the original subject, with CRLF line
                    // endings throughout.
                    Assert.Contains("postmaster@local.test", bounce);
                    Assert.Contains("delivery-status", bounce);
                    Assert.Contains("554", bounce);
                    Assert.Contains("Subject: Will be refused", bounce);
                    Assert.Equal(-1, bounce.Replace("\r\n", "").IndexOf('\n'));
                }
                finally
                {
                    delivery.Stop();
                }
            }
        }

        [Fact]
        public void DeliveryStopsAfterTheExpiryDate()
        {
            using (var dns = new TestMxServer())
            {
                TestServer server = CreateServer(dns.Port);
                // Passes yesterday as the expiry date instead of StaticObjects.Expires.
                var delivery = new DeliveryServer(server.Settings, server.Options, new TpOptions(), null, null, DateTime.Now.AddDays(-1));
                Queue(server, "Not after expiry");
                delivery.Start();
                try
                {
                    // After a fixed pause, the item must still be queued and the server must have
                    // opened no connections.
                    Thread.Sleep(2500);
                    Assert.Equal(1, DeliveryQueue.CountOutboxItems(server.ConnectionString));
                    Assert.Empty(delivery.Connections);
                }
                finally
                {
                    delivery.Stop();
                }
            }
        }

        [Fact]
        public void DelayWarningNotWantedKeepsTheMessageQueued()
        {
            using (var dns = new TestMxServer())
            {
                TestServer server = CreateServer(dns.Port);
                // No SMTP listener runs in this test, so every attempt fails. The warning
                // threshold is 1, but the recipient asks only for FAILURE notices, so no delay
                // warning is wanted for it.
                server.Options.DeliveryWarningsAfter = 1;
                var delivery = new DeliveryServer(server.Settings, server.Options, new TpOptions(), null, null, StaticObjects.Expires);
                int recNo = Queue(server, "No exchanger listening", "\r\n", "FAILURE");
                delivery.Start();
                try
                {
                    RelayItem item = null;
                    // The lambda stores the latest lookup in item. Waiting stops once the item is
                    // gone or has at least one attempt, and the next assertions require that it
                    // was not the item's removal.
                    Assert.True(WaitFor(() => (item = DeliveryQueue.GetRelayItemByRecNo(server.ConnectionString, recNo)) == null || item.Attempts > 0));
                    Assert.NotNull(item);
                    Assert.Equal(1, DeliveryQueue.CountOutboxItems(server.ConnectionString));
                }
                finally
                {
                    delivery.Stop();
                }
            }
        }

        [Fact]
        public void LocalBounceGoesToTheSenderWithANullSender()
        {
            TestServer server = CreateServer(0);
            // Delivers directly to an unknown local recipient, with no queue and no network; no
            // TestMxServer is started here.
            var item = new DomainDeliveryItem("local.test");
            item.Recipients.Add(new DsnRecipient("nobody@local.test"));
            new LocalDeliveryHandler(1, server.Settings, server.Options, null, null).DeliverLocally(item, "friend@remote.test", "",
                "From: friend@remote.test\r\nTo: nobody@local.test\r\nSubject: Unknown user\r\n\r\nHello\r\n", "Unknown user", "127.0.0.1", "", false, "", "", "");
            // The unknown recipient produces exactly one queued bounce. It has an empty
            // FromAddress (the null sender) and is addressed to the original sender, whose address
            // in ToAddresses is followed by '|'.
            DeliveryQueueItem bounce = Assert.Single(DeliveryQueue.GetDeliveryQueueItems(server.ConnectionString));
            Assert.True(bounce.IsBounce);
            Assert.Equal("", bounce.FromAddress);
            Assert.StartsWith("friend@remote.test|", bounce.ToAddresses);
        }

        [Fact]
        public void ListsThatIncludeEachOtherDeliverOnce()
        {
            TestServer server = CreateServer(0);
            TestDb.CreateUser(server, "alice", "secret");
            // team contains staff and staff contains team, so expanding either list leads back to
            // the other; alice must still receive exactly one copy.
            DistribLists.InsertDistribList(server.ConnectionString, new DistribListRecord { ListName = "team", Members = "alice@local.test\r\nstaff@local.test" });
            DistribLists.InsertDistribList(server.ConnectionString, new DistribListRecord { ListName = "staff", Members = "team@local.test" });
            var item = new DomainDeliveryItem("local.test");
            item.Recipients.Add(new DsnRecipient("team@local.test"));
            new LocalDeliveryHandler(1, server.Settings, server.Options, null, null).DeliverLocally(item, "friend@remote.test", "",
                "From: friend@remote.test\r\nTo: team@local.test\r\nSubject: Lists\r\n\r\nHello\r\n", "Lists", "127.0.0.1", "", false, "", "", "");
            Assert.Equal(1, Mailboxes.GetMessageCount(server.ConnectionString, server.Settings.UsersPath + "_Default/alice/INBOX/"));
        }
    }
}
