/*
 * Resolves MX and TXT records, and checks whether a domain exists, by building DNS query packets
 * and sending them to one configured server. Query builds each request with MakeQuery and sends it
 * through Exchange, which finds the server with GetServerEndPoint, waits for a UDP reply with the
 * matching ID, and repeats the request over ExchangeTcp when the reply is truncated. Query then
 * checks the response code, skips the question section and parses answers with ReadShort and
 * ReadName, restarting with the target name when it finds only a CNAME. Each ResourceRecord keeps
 * the whole reply and its data offset, so MXResolve and TXTResolve can decode the record data
 * afterwards. The only shared state is the static ID counter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Galranex.Internet
{
    /// <summary>
    /// DNS client: asks the DNS server it is given (host or host:port) over UDP, and over TCP when the answer is truncated.
    /// Errors are DnsExceptions; a name that the server reports missing gives a message containing "does not exist".
    /// </summary>
    public class Resolver
    {
        /// <summary>
        /// TYPE codes as they appear in questions and answers; Query compares each answer's type
        /// against the requested one and against TypeCName.
        /// </summary>
        private const short TypeA = 1, TypeCName = 5, TypeMX = 15, TypeTXT = 16;
        /// <summary>
        /// Milliseconds; used by the lookups without a timeout argument, by DomainExists, and by
        /// Exchange whenever the caller passes zero or a negative timeout.
        /// </summary>
        private const int DefaultTimeout = 5000;
        /// <summary>
        /// Shared by all instances and seeded from the tick count; MakeQuery increments it
        /// atomically and keeps its low 16 bits as the query ID.
        /// </summary>
        private static int nextId = Environment.TickCount;

        private readonly string dnsServer;

        public Resolver(string dnsServer)
        {
            // A null server becomes empty so later Trim calls work; an empty server makes lookups
            // throw "DNS server is not specified" from Exchange, not from here.
            this.dnsServer = dnsServer ?? "";
        }

        public List<MXRecord> MXResolve(string domain)
        {
            // One attempt: the first timeout or socket error ends the lookup with a DnsException.
            return MXResolve(domain, DefaultTimeout, 1);
        }

        /// <summary>
        /// MX records of the domain by preference, asking up to three times on timeouts and following CNAMEs.
        /// </summary>
        public List<MXRecord> MXResolveSmart(string domain, int timeOut)
        {
            // Exchange may send the UDP query up to three times before giving up.
            return MXResolve(domain, timeOut, 3);
        }

        public List<TXTRecord> TXTResolve(string domain)
        {
            return TXTResolve(domain, DefaultTimeout);
        }

        public List<TXTRecord> TXTResolve(string domain, int timeOut)
        {
            return TXTResolve(domain, timeOut, 1);
        }

        public List<TXTRecord> TXTResolveSmart(string domain, int timeOut)
        {
            // Up to three UDP attempts, as in MXResolveSmart.
            return TXTResolve(domain, timeOut, 3);
        }

        /// <summary>
        /// False only when the DNS server says the domain does not exist.
        /// </summary>
        public static bool DomainExists(string domain, string dnsServer)
        {
            // With no server to ask, nothing can disprove the domain, so it counts as existing.
            if (string.IsNullOrEmpty(dnsServer)) return true;
            try
            {
                var resolver = new Resolver(dnsServer);
                // Any MX record settles it; otherwise an A query runs, because only a name-error
                // reply to either query makes the result false. Each query gets two attempts.
                if (resolver.Query(domain, TypeMX, DefaultTimeout, 2).Count > 0) return true;
                resolver.Query(domain, TypeA, DefaultTimeout, 2);
                // An empty A answer still counts as existing.
                return true;
            }
            catch (DnsException ex)
            {
                // Only Query's rcode 3 message contains "does not exist"; timeouts, server
                // failures, malformed replies and an unresolvable server all leave the domain
                // counted as existing.
                return !ex.Message.Contains("does not exist");
            }
        }

        private List<MXRecord> MXResolve(string domain, int timeOut, int attempts)
        {
            var result = new List<MXRecord>();
            foreach (var rr in Query(domain, TypeMX, timeOut, attempts))
            {
                // rr.Offset points at the record data: a 16-bit preference, then the exchange host
                // name, which may hold compression pointers into the whole reply.
                int pos = rr.Offset;
                // ReadShort is signed; the mask gives 0..65535, so bytes FF FF become 65535 rather
                // than -1.
                int preference = ReadShort(rr.Packet, ref pos) & 0xFFFF;
                result.Add(new MXRecord(preference, ReadName(rr.Packet, ref pos), rr.Answer.TTL));
            }
            // The resulting order is whatever MXComparer defines.
            result.Sort(new MXComparer());
            return result;
        }

        private List<TXTRecord> TXTResolve(string domain, int timeOut, int attempts)
        {
            var result = new List<TXTRecord>();
            foreach (var rr in Query(domain, TypeTXT, timeOut, attempts))
            {
                var sb = new StringBuilder();
                // end marks the end of this record's data; RDLen is masked so that it is read as
                // an unsigned value.
                int pos = rr.Offset, end = rr.Offset + (rr.Answer.RDLen & 0xFFFF);
                while (pos < end)
                {
                    // TXT data is a run of character-strings, each a length byte followed by that
                    // many bytes; all of them are joined with no separator.
                    int len = rr.Packet[pos++];
                    // Math.Min stops a length byte that claims more than is left from reading past
                    // this record's data; pos still advances by the full length, so the loop ends.
                    sb.Append(Encoding.UTF8.GetString(rr.Packet, pos, Math.Min(len, end - pos)));
                    pos += len;
                }
                result.Add(new TXTRecord(sb.ToString(), rr.Answer.TTL));
            }
            return result;
        }

        /// <summary>
        /// Links a parsed answer header to the raw reply and the offset of its data, so the
        /// type-specific decoders can read that data, including compressed names, after Query
        /// returns.
        /// </summary>
        private class ResourceRecord
        {
            public AnswerRec Answer;
            public byte[] Packet;
            public int Offset;
        }

        // Returns the answers of the given type for the name, following CNAME records.
        private List<ResourceRecord> Query(string domain, short qType, int timeOut, int attempts)
        {
            // Surrounding whitespace and a trailing root dot are dropped before the name is
            // encoded.
            string name = domain.Trim().TrimEnd('.');
            // At most 8 round trips: each pass that finds only a CNAME restarts with its target,
            // and running out of passes throws below.
            for (int hops = 0; hops < 8; hops++)
            {
                byte[] reply = Exchange(MakeQuery(name, qType), timeOut, attempts);
                var header = ReadHeader(reply);
                // The low 4 bits of the flags word are the response code; 0 means success, and
                // every other code becomes a DnsException.
                int rcode = header.Spec & 0x0F;
                if (rcode == 3) throw new DnsException("Domain " + name + " does not exist");
                if (rcode == 2) throw new DnsException("DNS server failure resolving " + name);
                if (rcode != 0) throw new DnsException("DNS server refused to resolve " + name + " (code " + rcode + ")");

                // Answers start after the 12-byte header and the question section; each question
                // is skipped as a name plus 4 bytes of type and class.
                int pos = 12;
                for (int i = 0; i < header.QDCount; i++)
                {
                    ReadName(reply, ref pos);
                    pos += 4;
                }
                var result = new List<ResourceRecord>();
                string cname = null;
                // The mask stops a count above 32767 from being read as a negative number.
                for (int i = 0; i < (header.AnCount & 0xFFFF); i++)
                {
                    var answer = new AnswerRec { Name = ReadName(reply, ref pos) };
                    answer.QType = ReadShort(reply, ref pos);
                    answer.QClass = ReadShort(reply, ref pos);
                    // The 32-bit TTL is read as two halves; the low half is masked so that its
                    // sign bit stays out of the high half. Bytes 00 00 0E 10 give 3600.
                    answer.TTL = (ReadShort(reply, ref pos) << 16) | (ReadShort(reply, ref pos) & 0xFFFF);
                    answer.RDLen = ReadShort(reply, ref pos);
                    // Only the offset is kept here; MXResolve or TXTResolve decodes the data
                    // later.
                    if (answer.QType == qType) result.Add(new ResourceRecord { Answer = answer, Packet = reply, Offset = pos });
                    else if (answer.QType == TypeCName)
                    {
                        // A copy of pos is used so that reading the target leaves pos alone; the
                        // step below skips every record by its RDLen. When a reply holds several
                        // CNAMEs, the last one wins.
                        int p = pos;
                        cname = ReadName(reply, ref p);
                    }
                    pos += answer.RDLen & 0xFFFF;
                }
                // Records of the requested type take priority over a CNAME in the same reply; a
                // reply with neither returns an empty list rather than an error.
                if (result.Count > 0 || cname == null) return result;
                name = cname;
            }
            throw new DnsException("Too many CNAME records for " + domain);
        }

        private static byte[] MakeQuery(string name, short qType)
        {
            var header = new QueryHeader
            {
                ID = (short)Interlocked.Increment(ref nextId),
                Spec = 0x0100, // recursion desired
                QDCount = 1
            };
            var quest = new QuestRec { Domain = name, QType = qType, QClass = 1 };
            var ms = new MemoryStream();
            // The header goes out as six big-endian 16-bit words: ID, flags, then the four section
            // counts.
            foreach (short s in new[] { header.ID, header.Spec, header.QDCount, header.AnCount, header.NsCount, header.ArCount })
                WriteShort(ms, s);
            // Each label is written as a length byte followed by its ASCII bytes; empty labels are
            // dropped, so "a..b" encodes like "a.b".
            foreach (string label in quest.Domain.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                byte[] b = Encoding.ASCII.GetBytes(label);
                // A length byte above 63 would set the high bits that ReadName treats as a
                // compression pointer.
                if (b.Length > 63) throw new DnsException("Invalid domain name " + name);
                ms.WriteByte((byte)b.Length);
                ms.Write(b, 0, b.Length);
            }
            // The zero-length root label ends the name.
            ms.WriteByte(0);
            WriteShort(ms, quest.QType);
            // Class 1 is the Internet class.
            WriteShort(ms, quest.QClass);
            return ms.ToArray();
        }

        private static QueryHeader ReadHeader(byte[] packet)
        {
            int pos = 0;
            return new QueryHeader
            {
                ID = ReadShort(packet, ref pos),
                Spec = ReadShort(packet, ref pos),
                QDCount = ReadShort(packet, ref pos),
                AnCount = ReadShort(packet, ref pos),
                NsCount = ReadShort(packet, ref pos),
                ArCount = ReadShort(packet, ref pos)
            };
        }

        private IPEndPoint GetServerEndPoint()
        {
            if (dnsServer.Trim() == "") throw new DnsException("DNS server is not specified");
            string host = dnsServer.Trim();
            int port = 53;
            IPAddress address;
            // A bare IPv4 or IPv6 address is used on port 53; only text that is not an address is
            // checked for a ":port" suffix.
            if (!IPAddress.TryParse(host, out address))
            {
                // The last colon splits off the port, so "[::1]:5353" gives host "::1" once the
                // brackets are trimmed, and port 5353. When the text after the colon is not a
                // number, the whole string stays the host.
                int p = host.LastIndexOf(':');
                if (p > 0 && int.TryParse(host.Substring(p + 1), out port))
                    host = host.Substring(0, p).Trim('[', ']');
                else port = 53;
                if (!IPAddress.TryParse(host, out address))
                {
                    try
                    {
                        // Host names go through the system resolver, and the first address it
                        // returns is used.
                        address = Dns.GetHostAddresses(host)[0];
                    }
                    catch (SocketException)
                    {
                        throw new DnsException("Cannot resolve DNS server " + dnsServer);
                    }
                }
            }
            return new IPEndPoint(address, port);
        }

        // Sends the query over UDP (again on timeouts) and over TCP when the reply is truncated.
        private byte[] Exchange(byte[] query, int timeOut, int attempts)
        {
            IPEndPoint server = GetServerEndPoint();
            if (timeOut <= 0) timeOut = DefaultTimeout;
            // The loop ends only by returning or throwing; attempts of 1 or less allow a single
            // try.
            for (int attempt = 1; ; attempt++)
            {
                // Each attempt gets a new socket of the server's address family, and finally
                // closes it.
                var state = new UdpState { Client = new UdpClient(server.AddressFamily), EndPoint = server };
                try
                {
                    state.Client.Send(query, query.Length, server);
                    byte[] reply = null;
                    var done = new ManualResetEvent(false);
                    // One deadline covers every receive in this attempt, so datagrams with the
                    // wrong ID do not lengthen the wait.
                    var deadline = DateTime.Now.AddMilliseconds(timeOut);
                    while (reply == null)
                    {
                        done.Reset();
                        // Each pass starts one receive, then waits on the event for whatever time
                        // is left.
                        IAsyncResult ar = state.Client.BeginReceive(r => done.Set(), state);
                        int left = (int)(deadline - DateTime.Now).TotalMilliseconds;
                        // On timeout the loop exits with no reply, and control reaches the attempt
                        // check after finally.
                        if (left <= 0 || !done.WaitOne(left)) break;
                        IPEndPoint from = state.EndPoint;
                        byte[] data = state.Client.EndReceive(ar, ref from);
                        // Datagrams shorter than a header, or whose first two bytes differ from
                        // the query's ID, are dropped and receiving goes on.
                        if (data.Length >= 12 && data[0] == query[0] && data[1] == query[1]) reply = data;
                    }
                    if (reply != null)
                    {
                        // Bit 0x02 of the third byte is the truncation flag; the same query is
                        // then sent over TCP with the same timeout, and its reply is returned as
                        // it stands.
                        if ((reply[2] & 0x02) != 0) return ExchangeTcp(query, server, timeOut);
                        return reply;
                    }
                }
                catch (SocketException ex)
                {
                    // Socket errors are retried until the attempt count is reached; continue skips
                    // the timeout check below, but finally still closes the socket.
                    if (attempt >= attempts) throw new DnsException("Error querying DNS server " + dnsServer + ": " + ex.Message);
                    continue;
                }
                finally
                {
                    state.Client.Close();
                }
                // Reached only when an attempt timed out without a matching reply.
                if (attempt >= attempts) throw new DnsException("DNS server " + dnsServer + " did not answer in time");
            }
        }

        private static byte[] ExchangeTcp(byte[] query, IPEndPoint server, int timeOut)
        {
            using (var client = new TcpClient(server.AddressFamily))
            {
                client.ReceiveTimeout = client.SendTimeout = timeOut;
                // The connect is bounded by the same timeout, and the send and receive timeouts
                // cover the later writes and reads.
                if (!client.ConnectAsync(server.Address, server.Port).Wait(timeOut))
                    throw new DnsException("DNS server " + server + " did not answer in time");
                var stream = client.GetStream();
                // Over TCP, each message is preceded by its length as two big-endian bytes; a
                // 29-byte query goes out as 00 1D followed by the query.
                var buf = new byte[query.Length + 2];
                buf[0] = (byte)(query.Length >> 8);
                buf[1] = (byte)query.Length;
                Array.Copy(query, 0, buf, 2, query.Length);
                stream.Write(buf, 0, buf.Length);
                byte[] len = ReadFully(stream, 2);
                // The reply's own 2-byte length is read first, then exactly that many bytes; no ID
                // check is made on this path.
                return ReadFully(stream, (len[0] << 8) | len[1]);
            }
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked for, so it loops until count bytes have
        /// arrived; a read of zero means the server closed the connection.
        /// </summary>
        private static byte[] ReadFully(Stream stream, int count)
        {
            var buf = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buf, read, count - read);
                if (n <= 0) throw new DnsException("DNS server closed the connection");
                read += n;
            }
            return buf;
        }

        private static void WriteShort(Stream s, short value)
        {
            // Big-endian: high byte first, as DNS requires.
            s.WriteByte((byte)(value >> 8));
            s.WriteByte((byte)value);
        }

        private static short ReadShort(byte[] packet, ref int pos)
        {
            // Every field read goes through this check, so a truncated reply raises DnsException
            // rather than an index error.
            if (pos + 2 > packet.Length) throw new DnsException("Malformed DNS reply");
            short value = (short)((packet[pos] << 8) | packet[pos + 1]);
            pos += 2;
            return value;
        }

        // Reads a (possibly compressed) domain name.
        private static string ReadName(byte[] packet, ref int pos)
        {
            var labels = new List<string>();
            // p follows the name, jumping through pointers; pos moves only to the point just after
            // where the name sits in the record itself.
            int p = pos, jumps = 0;
            bool jumped = false;
            while (true)
            {
                if (p >= packet.Length) throw new DnsException("Malformed DNS reply");
                int len = packet[p];
                // When the top two bits are set, the byte starts a pointer: its low 6 bits and the
                // next byte give the offset where the name continues. C0 0C points to offset 12,
                // the first question name.
                if ((len & 0xC0) == 0xC0)
                {
                    // More than 32 jumps means a pointer loop, so the reply is rejected.
                    if (++jumps > 32 || p + 1 >= packet.Length) throw new DnsException("Malformed DNS reply");
                    // The name ends in place at its first pointer, so pos lands two bytes past it;
                    // later jumps leave pos unchanged.
                    if (!jumped) pos = p + 2;
                    jumped = true;
                    p = ((len & 0x3F) << 8) | packet[p + 1];
                    continue;
                }
                p++;
                if (len == 0) break;
                if (p + len > packet.Length) throw new DnsException("Malformed DNS reply");
                labels.Add(Encoding.ASCII.GetString(packet, p, len));
                p += len;
            }
            // With no pointer, pos ends just after the terminating zero byte.
            if (!jumped) pos = p;
            // The root name, with no labels, comes back as an empty string.
            return string.Join(".", labels);
        }
    }
}
