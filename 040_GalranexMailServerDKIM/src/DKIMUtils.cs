/*
 * Adds and checks DKIM-Signature headers. Both directions split the message with Split, which
 * first rewrites line endings to CRLF, then canonicalize the body for bh= and the headers named in
 * h= plus the DKIM-Signature header with an empty b=, and RSA-sign or verify that text with SHA-1
 * or SHA-256. Signing keys come from a DomainKeysRec, verifying keys from a DNS TXT record; DER
 * keys are unpacked by DerReader, Unsigned and Pad into RSAParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Galranex.Internet;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;

namespace Galranex.MailServer.DKIM
{
    public delegate void AddToDKIMLogDelegate(string msg);

    /// <summary>
    /// DKIM (RFC 6376) signing with the domain's key (DomainKeysRec) and verification of DKIM-Signature headers.
    /// </summary>
    public static class DKIMUtils
    {
        /// <summary>
        /// Candidate h= headers in this order; signing keeps only those present and signs the
        /// bottom instance of each.
        /// </summary>
        private static readonly string[] SignedHeaders = { "from", "sender", "reply-to", "subject", "date", "message-id", "to", "cc",
            "mime-version", "content-type", "content-transfer-encoding", "in-reply-to", "references" };

        #region Message parts and canonicalization

        private class Header
        {
            public string Name;
            public string Raw;   // the whole header with its folding, without the final CRLF
        }

        private static void Split(string msgData, out List<Header> headers, out string body)
        {
            // Both CRLF and bare LF become CRLF, while a lone CR stays; the signer returns this
            // same text, so the bytes hashed are the bytes sent.
            string data = msgData.Replace("\r\n", "\n").Replace("\n", "\r\n");
            // A leading blank line means no headers (end 0, body after 2 characters); otherwise
            // the first CRLF CRLF ends them, and without one everything is headers and the body is
            // empty. Example: "A: 1\r\n\r\nHi" gives end 4, head "A: 1" and body "Hi".
            int end = data.StartsWith("\r\n") ? 0 : data.IndexOf("\r\n\r\n");
            string head = end < 0 ? data : data.Substring(0, end);
            body = end < 0 ? "" : data.Substring(end + (end == 0 ? 2 : 4));
            headers = new List<Header>();
            foreach (string line in head.Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                if (line == "") continue;
                // Continuation lines keep their CRLF so simple canonicalization sees the original
                // folding; one arriving before any header starts its own header.
                if ((line[0] == ' ' || line[0] == '\t') && headers.Count > 0)
                    headers[headers.Count - 1].Raw += "\r\n" + line;
                else
                {
                    int colon = line.IndexOf(':');
                    // The name is the text before the first colon, trimmed, or the whole line when
                    // there is no colon.
                    headers.Add(new Header { Name = colon > 0 ? line.Substring(0, colon).Trim() : line, Raw = line });
                }
            }
        }

        private static string CanonHeader(string raw, bool relaxed)
        {
            if (!relaxed) return raw + "\r\n";
            int colon = raw.IndexOf(':');
            string name = raw.Substring(0, colon).Trim().ToLowerInvariant();
            // Relaxed lowercases the name, unfolds, collapses space and tab runs and trims the
            // value, so "Subject:  Hello\r\n\tWorld " becomes "subject:Hello World". The raw text
            // must contain a colon, or Substring throws.
            string value = Regex.Replace(raw.Substring(colon + 1).Replace("\r\n", ""), "[ \t]+", " ").Trim();
            return name + ":" + value + "\r\n";
        }

        private static string CanonBody(string body, bool relaxed)
        {
            if (relaxed)
            {
                string[] lines = body.Split(new[] { "\r\n" }, StringSplitOptions.None);
                // Relaxed collapses each line's whitespace runs and drops trailing spaces; both
                // modes then strip all trailing CRLFs and add one back, so "a  b \r\n\r\n" becomes
                // "a b\r\n". An empty body gives CRLF under simple and nothing under relaxed.
                body = string.Join("\r\n", lines.Select(l => Regex.Replace(l, "[ \t]+", " ").TrimEnd(' ')));
            }
            while (body.EndsWith("\r\n")) body = body.Substring(0, body.Length - 2);
            if (body == "") return relaxed ? "" : "\r\n";
            return body + "\r\n";
        }

        private static void ParseCanonicalization(string c, out bool relaxedHeader, out bool relaxedBody)
        {
            // Null c= gives simple/simple, and a value with no slash sets only the header side, so
            // "relaxed" means relaxed headers and a simple body; "nofws" counts as relaxed for
            // headers.
            string[] parts = (c ?? "").ToLowerInvariant().Split('/');
            relaxedHeader = parts[0].Trim() == "relaxed" || parts[0].Trim() == "nofws";
            relaxedBody = parts.Length > 1 ? parts[1].Trim() == "relaxed" : false;
        }

        private static HashAlgorithm GetHash(string algorithm)
        {
            // Names ending in sha1 pick SHA-1 and all others, unknown or null included, pick
            // SHA-256; HashName must give the same choice, since its string goes to SignData and
            // VerifyData.
            return (algorithm ?? "").ToLowerInvariant().EndsWith("sha1") ? (HashAlgorithm)SHA1.Create() : SHA256.Create();
        }

        private static string HashName(string algorithm)
        {
            return (algorithm ?? "").ToLowerInvariant().EndsWith("sha1") ? "SHA1" : "SHA256";
        }

        // Headers named in h=, each taken from the bottom up (RFC 6376 5.4.2)
        private static string CanonSignedHeaders(List<Header> headers, IEnumerable<string> names, bool relaxed)
        {
            StringBuilder sb = new StringBuilder();
            // Counts the instances taken per name, so a name repeated in h= takes the next one up:
            // h=received:received over three Received headers signs the bottom one, then the
            // middle one. A name with none left adds nothing.
            Dictionary<string, int> used = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in names)
            {
                int skip = used.ContainsKey(name) ? used[name] : 0;
                Header h = headers.Where(x => string.Compare(x.Name, name, true) == 0).Reverse().Skip(skip).FirstOrDefault();
                used[name] = skip + 1;
                if (h != null) sb.Append(CanonHeader(h.Raw, relaxed));
            }
            return sb.ToString();
        }

        private static Dictionary<string, string> ParseTags(string value)
        {
            Dictionary<string, string> tags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in value.Split(';'))
            {
                int eq = part.IndexOf('=');
                // Keys are trimmed and case-insensitive, and all whitespace in a value is removed
                // so folded b= and bh= rejoin; a repeated tag keeps its last value.
                if (eq > 0) tags[part.Substring(0, eq).Trim()] = Regex.Replace(part.Substring(eq + 1), @"\s+", "");
            }
            return tags;
        }

        #endregion

        #region Keys (DER: PKCS#1, PKCS#8, SubjectPublicKeyInfo; or XML)

        private class DerReader
        {
            private readonly byte[] data;
            private int pos;
            public DerReader(byte[] data) { this.data = data; }
            public bool More => pos < data.Length;

            public byte[] Read(out byte tag)
            {
                tag = data[pos++];
                int len = data[pos++];
                // Long-form length: the low seven bits count the big-endian length bytes that
                // follow, so 0x82 0x01 0x0A gives length 266. Data that ends early makes indexing
                // or Array.Copy throw.
                if ((len & 0x80) != 0)
                {
                    int n = len & 0x7f;
                    len = 0;
                    for (int i = 0; i < n; i++) len = (len << 8) | data[pos++];
                }
                byte[] value = new byte[len];
                Array.Copy(data, pos, value, 0, len);
                pos += len;
                return value;
            }

            public byte[] Read(byte expected)
            {
                byte tag;
                byte[] value = Read(out tag);
                if (tag != expected) throw new CryptographicException("Unexpected key format");
                return value;
            }
        }

        private static byte[] Unsigned(byte[] v)
        {
            // Drops the zero bytes DER puts before integers with the top bit set but keeps the
            // last byte, so {0x00} stays {0x00}.
            int i = 0;
            while (i < v.Length - 1 && v[i] == 0) i++;
            return v.Skip(i).ToArray();
        }

        private static byte[] Pad(byte[] v, int length)
        {
            v = Unsigned(v);
            // RSAParameters needs D as long as the modulus and the CRT values half as long, so
            // short integers are left-padded with zeros.
            if (v.Length >= length) return v;
            byte[] r = new byte[length];
            Array.Copy(v, 0, r, length - v.Length, v.Length);
            return r;
        }

        private static byte[] DecodeBase64Key(string key)
        {
            // Strips PEM armor lines and all whitespace, so bare base64 from a DNS p= tag decodes
            // too; bad base64 throws FormatException.
            string b64 = Regex.Replace(key, "-----[^-]+-----", "");
            return Convert.FromBase64String(Regex.Replace(b64, @"\s+", ""));
        }

        public static RSAParameters ReadPrivateKey(string key)
        {
            // XML key text must include the private parts, or ExportParameters(true) throws.
            if (key.TrimStart().StartsWith("<"))
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(key);
                    return rsa.ExportParameters(true);
                }
            }
            DerReader outer = new DerReader(new DerReader(DecodeBase64Key(key)).Read(0x30));
            outer.Read(0x02);
            byte tag;
            byte[] next = outer.Read(out tag);
            DerReader seq = outer;
            // Both layouts start with SEQUENCE and a skipped INTEGER version; an inner SEQUENCE
            // next is the PKCS#8 AlgorithmIdentifier, otherwise the element just read is the
            // PKCS#1 modulus.
            if (tag == 0x30)
            {
                // PKCS#8: AlgorithmIdentifier, then the PKCS#1 key in an OCTET STRING
                seq = new DerReader(new DerReader(outer.Read(0x04)).Read(0x30));
                seq.Read(0x02);
                next = seq.Read(0x02);
            }
            byte[] modulus = Unsigned(next);
            byte[] exponent = Unsigned(seq.Read(0x02));
            // Rounds up: a 256-byte modulus gives 128, a 129-byte one 65.
            int half = (modulus.Length + 1) / 2;
            return new RSAParameters
            {
                Modulus = modulus,
                Exponent = exponent,
                D = Pad(seq.Read(0x02), modulus.Length),
                P = Pad(seq.Read(0x02), half),
                Q = Pad(seq.Read(0x02), half),
                DP = Pad(seq.Read(0x02), half),
                DQ = Pad(seq.Read(0x02), half),
                InverseQ = Pad(seq.Read(0x02), half)
            };
        }

        private static RSAParameters ReadPublicKey(string p)
        {
            DerReader reader = new DerReader(new DerReader(DecodeBase64Key(p)).Read(0x30));
            byte tag;
            byte[] first = reader.Read(out tag);
            if (tag == 0x30)
            {
                // SubjectPublicKeyInfo: AlgorithmIdentifier, BIT STRING holding RSAPublicKey
                byte[] bits = reader.Read(0x03);
                // A BIT STRING's first byte counts its unused bits and is not part of the key.
                reader = new DerReader(new DerReader(bits.Skip(1).ToArray()).Read(0x30));
                first = reader.Read(0x02);
            }
            return new RSAParameters { Modulus = Unsigned(first), Exponent = Unsigned(reader.Read(0x02)) };
        }

        #endregion

        /// <summary>
        /// Returns the message with a DKIM-Signature header made with the private key, selector, canonicalization
        /// and algorithm of the domain's DKIM record.
        /// </summary>
        public static string InsertDKIMSignature(string msgData, string domain, DomainKeysRec domainKeysRec, IServerOptions serverOptions,
            AddToDKIMLogDelegate addToLog)
        {
            bool relaxedHeader, relaxedBody;
            ParseCanonicalization(domainKeysRec.Canonicalization, out relaxedHeader, out relaxedBody);
            // An RsaSha value ending in sha1 gives rsa-sha1; anything else gives rsa-sha256.
            string algorithm = (domainKeysRec.RsaSha ?? "").ToLowerInvariant().EndsWith("sha1") ? "rsa-sha1" : "rsa-sha256";
            List<Header> headers;
            string body;
            Split(msgData, out headers, out body);
            // Each present header is listed once, lowercase, in SignedHeaders order, so with two
            // To headers only the bottom one is signed.
            List<string> names = SignedHeaders.Where(n => headers.Any(h => string.Compare(h.Name, n, true) == 0)).ToList();
            string bodyHash;
            using (HashAlgorithm hash = GetHash(algorithm))
                bodyHash = Convert.ToBase64String(hash.ComputeHash(Encoding.UTF8.GetBytes(CanonBody(body, relaxedBody))));
            long time = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            // The value ends in an empty b=, exactly what a verifier reduces the signature back to
            // before checking.
            string value = string.Format("v=1; a={0}; c={1}/{2}; d={3}; s={4}; t={5};\r\n\th={6};\r\n\tbh={7};\r\n\tb=",
                algorithm, relaxedHeader ? "relaxed" : "simple", relaxedBody ? "relaxed" : "simple", domain,
                domainKeysRec.Selector, time, string.Join(":", names), bodyHash);
            // The signature header is canonicalized with its empty b= and without a final CRLF,
            // after the chosen headers in h= order.
            string toSign = CanonSignedHeaders(headers, names, relaxedHeader) + CanonHeader("DKIM-Signature: " + value, relaxedHeader).TrimEnd('\r', '\n');
            byte[] signature;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(ReadPrivateKey(domainKeysRec.PrivateKey));
                // A malformed private key throws here, out of this method.
                signature = rsa.SignData(Encoding.UTF8.GetBytes(toSign), HashName(algorithm));
            }
            addToLog?.Invoke(string.Format("DKIM signature added (d={0}, s={1}, a={2})", domain, domainKeysRec.Selector, algorithm));
            string b = Convert.ToBase64String(signature);
            StringBuilder folded = new StringBuilder();
            // Example: a 2048-bit key gives 256 bytes, 344 base64 characters, folded into pieces
            // of 72, 72, 72, 72 and 56.
            for (int i = 0; i < b.Length; i += 72)
                folded.Append((i > 0 ? "\r\n\t " : "") + b.Substring(i, Math.Min(72, b.Length - i)));
            // The header goes on top of the CRLF-normalized message that Split hashed.
            return "DKIM-Signature: " + value + folded + "\r\n" + msgData.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        /// <summary>
        /// Verifies the first DKIM-Signature of the message with the key published at selector._domainkey.domain.
        /// Returns "none", "pass", "fail", "neutral" (key could not be had) or "permerror".
        /// </summary>
        public static string VerifySignature(string msgData, string dnsServer, bool useMXService, int timeout,
            out string domain, out string selector, AddToDKIMLogDelegate addToLog)
        {
            // Set first so every return, "none" included, leaves both defined.
            domain = "";
            selector = "";
            List<Header> headers;
            string body;
            Split(msgData, out headers, out body);
            Header sigHeader = headers.FirstOrDefault(h => string.Compare(h.Name, "DKIM-Signature", true) == 0);
            if (sigHeader == null) return "none";
            try
            {
                Dictionary<string, string> tags = ParseTags(sigHeader.Raw.Substring(sigHeader.Raw.IndexOf(':') + 1));
                if (!tags.ContainsKey("d") || !tags.ContainsKey("s") || !tags.ContainsKey("h") || !tags.ContainsKey("b") || !tags.ContainsKey("bh"))
                    return "permerror";
                domain = tags["d"];
                selector = tags["s"];
                string algorithm = tags.ContainsKey("a") ? tags["a"] : "rsa-sha256";
                bool relaxedHeader, relaxedBody;
                ParseCanonicalization(tags.ContainsKey("c") ? tags["c"] : "simple/simple", out relaxedHeader, out relaxedBody);

                string canonBody = CanonBody(body, relaxedBody);
                int l;
                // l= limits hashing to the first l characters of canonical text; a larger value is
                // ignored, and a negative one makes Substring throw, giving "permerror" via the
                // catch.
                if (tags.ContainsKey("l") && int.TryParse(tags["l"], out l) && l < canonBody.Length) canonBody = canonBody.Substring(0, l);
                using (HashAlgorithm hash = GetHash(algorithm))
                {
                    // Checked before any DNS lookup, as exact text against bh= with its whitespace
                    // removed.
                    if (Convert.ToBase64String(hash.ComputeHash(Encoding.UTF8.GetBytes(canonBody))) != tags["bh"])
                    {
                        addToLog?.Invoke("DKIM: body hash does not match");
                        return "fail";
                    }
                }

                bool error = false;
                string errorStr = "";
                // The error flag separates a failed lookup ("permerror") from one that found
                // nothing ("neutral").
                List<TXTRecord> records = TXTResolver.GetTXTRecords(dnsServer, selector + "._domainkey." + domain, useMXService, timeout, ref error, ref errorStr);
                if (records == null || records.Count == 0)
                {
                    addToLog?.Invoke("DKIM: no key for " + selector + "._domainkey." + domain + " " + errorStr);
                    return error ? "permerror" : "neutral";
                }
                // Several TXT strings are joined before parsing, so a key split across them reads
                // as one.
                Dictionary<string, string> key = ParseTags(string.Concat(records.Select(r => r.Record)));
                if (!key.ContainsKey("p") || key["p"] == "") return "permerror";

                // Empties b= but keeps "b="; since = must follow b, with only whitespace between,
                // bh= never matches.
                string unsignedSig = Regex.Replace(sigHeader.Raw, @"(\bb\s*=)[^;]*", "$1");
                // Rebuilds the signer's text: h= headers bottom-up, then the emptied signature
                // header without its final CRLF.
                string signed = CanonSignedHeaders(headers, tags["h"].Split(':').Select(x => x.Trim()), relaxedHeader)
                    + CanonHeader(unsignedSig, relaxedHeader).TrimEnd('\r', '\n');
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(ReadPublicKey(key["p"]));
                    bool ok = rsa.VerifyData(Encoding.UTF8.GetBytes(signed), HashName(algorithm), Convert.FromBase64String(tags["b"]));
                    return ok ? "pass" : "fail";
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as bad base64 or an unexpected key layout, is logged and
                // reported as "permerror".
                addToLog?.Invoke("DKIM: " + ex.Message);
                return "permerror";
            }
        }
    }
}
