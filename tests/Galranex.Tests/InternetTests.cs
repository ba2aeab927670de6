/*
 * Exercises the internet library end to end, checking parsing, serialising and network exchanges.
 * MIME messages are built, written with ToString and read back twice, so the first parse and a
 * second parse of its output are both checked. An address list with mixed separators is parsed. An
 * MX query is answered by a loopback UDP socket that sends a reply built by hand. An SMTP client
 * sends to a loopback TCP listener that plays the server side from a script. Each socket binds
 * port 0 so the system picks a free port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Galranex.Internet;
using Xunit;

namespace Galranex.Tests
{
    public class InternetTests
    {
        [Fact]
        public void MultipartMessageWithAttachmentParsesAndSerialisesBack()
        {
            // Three hundred bytes cover every value 0 to 255 and then wrap, since the byte cast
            // keeps the low eight bits (256 becomes 0), so the base64 part must carry all byte
            // values unchanged.
            byte[] payload = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            var msg = new MimeMessage { Subject = "Report" };
            msg.From.Email = "sender@example.test";
            msg.To.Add(new EmailAddress("Rcpt One", "one@example.test"));
            msg.Content.ContentType = "multipart/mixed";
            // The "=" in the text must be escaped by quoted-printable encoding. The trailing line
            // end is why the later comparison trims.
            msg.Content.SubItems.Add(new MimeItem { ContentType = "text/plain", CharSet = "UTF-8", ItemEncoding = MimeEncoding.QuotedPrintable, Text = "Hello = world\r\n" });
            msg.Content.SubItems.Add(new MimeItem { ContentType = "application/gzip", FileName = "r.gz", ItemEncoding = MimeEncoding.BinaryBase64, ContentStream = new MemoryStream(payload) });
            msg.Headers.Add("Message-ID", "<1@example.test>");

            var parsed = new MimeMessage();
            parsed.Read(new StringReader(msg.ToString()));
            // Reading the output of the first parse checks that what Read builds serialises back
            // to an equal message, not only the hand-built one.
            var again = new MimeMessage();
            again.Read(new StringReader(parsed.ToString()));

            foreach (var m in new[] { parsed, again })
            {
                Assert.Equal("sender@example.test", m.From.Email);
                Assert.Equal("Rcpt One", m.To[0].Name);
                Assert.Equal("Report", m.Subject);
                // The lower-case name checks that header fields are found regardless of case.
                Assert.Equal("<1@example.test>", m.Headers.GetFieldValue("message-id"));
                Assert.Equal(2, m.Content.SubItems.Count);
                Assert.Equal("Hello = world", m.GetTextPlainPart().Trim());
                MimeItem att = m.Content.SubItems[1];
                Assert.Equal("r.gz", att.FileName);
                // The cast requires Read to give the decoded attachment as a MemoryStream.
                Assert.Equal(payload, ((MemoryStream)att.ContentStream).ToArray());
            }
        }

        [Fact]
        public void QuotedPrintableBinaryItemWritesTwice()
        {
            var msg = new MimeMessage();
            msg.Content.ContentType = "application/octet-stream";
            msg.Content.ItemEncoding = MimeEncoding.QuotedPrintable;
            msg.Content.ContentStream = new MemoryStream(Encoding.GetEncoding("iso-8859-1").GetBytes("Caf\u00e9\r\n"));
            // Two calls must give equal text, so writing the message must leave its content stream
            // able to produce the same bytes again.
            Assert.Equal(msg.ToString(), msg.ToString());
        }

        [Fact]
        public void LongAccentedQuotedPrintableLineParsesBack()
        {
            // "Café crème " is 11 characters, so 20 copies trimmed give one 219-character line.
            // That is far beyond the 76-character quoted-printable line limit, and the accented
            // letters become escapes that the written soft line breaks must not split.
            string text = string.Concat(Enumerable.Repeat("Caf\u00e9 cr\u00e8me ", 20)).Trim();
            var msg = new MimeMessage();
            msg.Content.ContentType = "text/plain";
            msg.Content.CharSet = "ISO-8859-1";
            msg.Content.ItemEncoding = MimeEncoding.QuotedPrintable;
            msg.Content.Text = text;
            var parsed = new MimeMessage();
            parsed.Read(new StringReader(msg.ToString()));
            Assert.Equal(text, parsed.Content.Text.Trim());
        }

        [Fact]
        public void AddressListParses()
        {
            var list = new EmailAddresses();
            // The comma inside the quotes belongs to the name, while both the comma and the
            // semicolon outside quotes separate entries; jane has no display name.
            list.Parse("\"Doe, John\" <john@example.test>, jane@example.test; Bob <bob@example.test>");
            Assert.Equal(new[] { "john@example.test", "jane@example.test", "bob@example.test" }, list.Select(a => a.Email));
            Assert.Equal("Doe, John", list[0].Name);
            Assert.Equal("Bob", list[2].Name);
        }

        [Fact]
        public void MXLookupReturnsRecordsByPreference()
        {
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // The socket answers exactly one query; a second query would get no reply.
                Task.Run(() =>
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] q = server.Receive(ref from);
                    // The reply starts as a copy of the query, so the ID and question section
                    // match what the resolver sent; answers are appended after them.
                    var r = new List<byte>(q);
                    r[2] = 0x81; r[3] = 0x80; r[7] = 3; // response, recursion available, 3 answers
                    // The answers go out of order (30, 10, 20), so the later 10, 20, 30 shows that
                    // MXResolveSmart sorts by preference.
                    foreach (var mx in new[] { (30, "mx3"), (10, "mx1"), (20, "mx2") })
                    {
                        byte[] label = Encoding.ASCII.GetBytes(mx.Item2);
                        // The record data length is 2 + 1 + label length + 2, e.g. 8 for "mx1":
                        // two preference bytes, the label length byte, the label and the closing
                        // two bytes. Preference goes into the low byte only, so it must stay below
                        // 256.
                        r.AddRange(new byte[] { 0xC0, 12, 0, 15, 0, 1, 0, 0, 1, 0, 0, (byte)(2 + 1 + label.Length + 2), 0, (byte)mx.Item1, (byte)label.Length });
                        r.AddRange(label);
                        // These two bytes end each exchange name by pointing back into the
                        // question, which is why the names come back as "mx1.example.test".
                        r.AddRange(new byte[] { 0xC0, 12 });
                    }
                    server.Send(r.ToArray(), r.Count, from);
                });
                int port = ((IPEndPoint)server.Client.LocalEndPoint).Port;
                List<MXRecord> list = new Resolver("127.0.0.1:" + port).MXResolveSmart("example.test", 3000);
                Assert.Equal(new[] { "mx1.example.test", "mx2.example.test", "mx3.example.test" }, list.Select(m => m.Exchanger));
                Assert.Equal(new[] { 10, 20, 30 }, list.Select(m => m.Preference));
            }
        }

        [Fact]
        public async Task SmtpClientDeliversToLocalListener()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var received = new StringBuilder();
            // The scripted server replies 250 OK to any command it does not match and refuses any
            // RCPT for a nobody@ address with 550. After DATA it reads up to the lone "." and
            // strips one leading dot from each stuffed line.
            Task server = Task.Run(() =>
            {
                using (TcpClient c = listener.AcceptTcpClient())
                using (var reader = new StreamReader(c.GetStream()))
                using (var writer = new StreamWriter(c.GetStream()) { NewLine = "\r\n", AutoFlush = true })
                {
                    writer.WriteLine("220 test ESMTP");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.StartsWith("EHLO")) { writer.WriteLine("250-test"); writer.WriteLine("250 PIPELINING"); }
                        else if (line.StartsWith("RCPT TO:<nobody@")) writer.WriteLine("550 No such user");
                        else if (line == "DATA")
                        {
                            writer.WriteLine("354 Go ahead");
                            while ((line = reader.ReadLine()) != ".") received.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                            writer.WriteLine("250 Queued");
                        }
                        else if (line == "QUIT") { writer.WriteLine("221 Bye"); break; }
                        else writer.WriteLine("250 OK");
                    }
                }
            });
            var smtp = new SmtpClient { Host = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, LocalHost = "client.test" };
            var recipients = new DsnRecipientList { new DsnRecipient("user@example.test"), new DsnRecipient("nobody@example.test") };
            var rejected = new DsnRecipientList();
            string data = "Subject: Hi\r\n\r\n.leading dot\r\nbody\r\n";
            smtp.Login(5000);
            // The 550 must land in rejected while the message is still delivered for the accepted
            // recipient.
            smtp.Send("sender@example.test", recipients, data, ref rejected, "", "");
            smtp.Logout();
            // WhenAny yields the server task only if it ends within 5 seconds, i.e. after it has
            // answered QUIT. A hung exchange fails the assertion instead of blocking the test.
            Assert.Same(server, await Task.WhenAny(server, Task.Delay(5000)));
            listener.Stop();
            // The builder is compared only after the server task has ended, so nothing is still
            // appending to it.
            Assert.Equal(data, received.ToString());
            Assert.Equal("nobody@example.test", Assert.Single(rejected).Address);
        }
    }
}
