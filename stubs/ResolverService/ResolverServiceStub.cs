// Stand-in for the vendor's resolver web service (ResolverService.asmx, contract Galranex.ResolverService.ResolverServiceSoap)
// that Galranex.Internet.TXTResolver calls when UseMXService is on. The real service can't be had; this one answers
// GetTXTRecords (SOAP 1.1) by real DNS TXT lookups to the DNS server it is given (or the first nameserver of /etc/resolv.conf).
// Usage: mono ResolverServiceStub.exe [prefix (default http://localhost:8094/)] [dns-server[:port]]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Xml;

namespace Galranex.Stubs.ResolverService
{
    public static class ResolverServiceStub
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/", SvcNs = "http://galranex.com/";

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8094/";
            string dns = args.Length > 1 ? args[1] : SystemDnsServer();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Resolver service stand-in on " + prefix + ", DNS server " + dns);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try { Handle(ctx, dns); }
                catch (Exception ex) { Console.WriteLine("Error: " + ex.Message); }
                finally { ctx.Response.Close(); }
            }
        }

        static string SystemDnsServer()
        {
            foreach (string line in File.ReadAllLines("/etc/resolv.conf"))
            {
                string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length > 1 && p[0] == "nameserver") return p[1];
            }
            throw new Exception("No DNS server given and none in /etc/resolv.conf");
        }

        static void Handle(HttpListenerContext ctx, string dns)
        {
            string body;
            using (var sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = sr.ReadToEnd();
            string reply;
            try
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(body);
                var ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("s", SoapNs);
                ns.AddNamespace("g", SvcNs);
                XmlNode call = doc.SelectSingleNode("/s:Envelope/s:Body/*", ns);
                if (call == null || call.LocalName != "GetTXTRecords" || call.NamespaceURI != SvcNs)
                    throw new Exception("Operation " + (call != null ? call.LocalName : "?") + " is not provided");
                string domain = (call.SelectSingleNode("g:domainName", ns)?.InnerText ?? "").Trim();
                Console.WriteLine("GetTXTRecords " + domain);
                var sb = new StringBuilder();
                foreach (string txt in QueryTxt(domain, dns)) sb.Append("<string>" + SecurityElement.Escape(txt) + "</string>");
                reply = "<GetTXTRecordsResponse xmlns=\"" + SvcNs + "\"><GetTXTRecordsResult>" + sb + "</GetTXTRecordsResult></GetTXTRecordsResponse>";
            }
            catch (Exception ex)
            {
                ctx.Response.StatusCode = 500;
                reply = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(ex.Message) + "</faultstring></soap:Fault>";
            }
            byte[] data = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body>" + reply + "</soap:Body></soap:Envelope>");
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.OutputStream.Write(data, 0, data.Length);
        }

        // One TXT query over UDP; each record's strings joined. NXDOMAIN gives "Domain ... does not exist".
        static List<string> QueryTxt(string domain, string dns)
        {
            var q = new MemoryStream();
            ushort id = (ushort)new Random().Next(65536);
            q.Write(new byte[] { (byte)(id >> 8), (byte)id, 1, 0, 0, 1, 0, 0, 0, 0, 0, 0 }, 0, 12);
            foreach (string label in domain.TrimEnd('.').Split('.'))
            {
                byte[] b = Encoding.ASCII.GetBytes(label);
                q.WriteByte((byte)b.Length);
                q.Write(b, 0, b.Length);
            }
            q.Write(new byte[] { 0, 0, 16, 0, 1 }, 0, 5);
            string host = dns;
            int port = 53, c = dns.LastIndexOf(':');
            if (c > 0 && dns.IndexOf(':') == c) { host = dns.Substring(0, c); port = int.Parse(dns.Substring(c + 1)); }
            byte[] r;
            using (var udp = new UdpClient(host, port))
            {
                udp.Client.ReceiveTimeout = 5000;
                udp.Send(q.ToArray(), (int)q.Length);
                var from = new IPEndPoint(IPAddress.Any, 0);
                r = udp.Receive(ref from);
            }
            int rcode = r[3] & 0x0F;
            if (rcode == 3) throw new Exception("Domain " + domain + " does not exist");
            if (rcode != 0) throw new Exception("DNS error " + rcode + " for " + domain);
            int pos = 12;
            for (int i = (r[4] << 8) | r[5]; i > 0; i--) { SkipName(r, ref pos); pos += 4; }
            var result = new List<string>();
            for (int i = (r[6] << 8) | r[7]; i > 0; i--)
            {
                SkipName(r, ref pos);
                int type = (r[pos] << 8) | r[pos + 1], len = (r[pos + 8] << 8) | r[pos + 9];
                pos += 10;
                if (type == 16)
                {
                    var sb = new StringBuilder();
                    for (int p = pos; p < pos + len; p += r[p] + 1) sb.Append(Encoding.UTF8.GetString(r, p + 1, r[p]));
                    result.Add(sb.ToString());
                }
                pos += len;
            }
            return result;
        }

        static void SkipName(byte[] r, ref int pos)
        {
            while (r[pos] != 0)
            {
                if ((r[pos] & 0xC0) == 0xC0) { pos += 2; return; }
                pos += r[pos] + 1;
            }
            pos++;
        }
    }
}
