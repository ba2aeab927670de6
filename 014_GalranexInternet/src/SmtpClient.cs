/*
 * Runs one SMTP client session over ClientBase's connection. Login connects, reads the greeting,
 * sends EHLO (or HELO), optionally upgrades with STARTTLS and authenticates. Send then issues MAIL
 * FROM and RCPT TO, collects the recipients refused one by one and sends the message with DATA.
 * Logout sends QUIT and closes. The last EHLO reply fills the extensions list and maxSize, which
 * decide which parameters Send adds and whether it pipelines. Every reply is read whole and judged
 * by the three-digit code of its last line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace Galranex.Internet
{
    /// <summary>
    /// ESMTP client: EHLO/HELO, STARTTLS, AUTH (PLAIN, LOGIN), SIZE, PIPELINING, DSN, MAIL FROM, RCPT TO, DATA, QUIT.
    /// Negative replies throw ServerException with the reply text ("550 ..."); recipients refused one by one are
    /// returned in the rejected list (temporary refusals with the address prefixed by "$$%%$$").
    /// </summary>
    public class SmtpClient : ClientBase
    {
        /// <summary>
        /// A refusal code starting with 4 puts this prefix before the address, e.g. 450 for a@x
        /// gives "$$%%$$a@x", so one list holds both kinds of refusal.
        /// </summary>
        public const string TempRejectPrefix = "$$%%$$";

        /// <summary>
        /// Upper-cased extension lines from the last EHLO, without the code; maxSize 0 means no
        /// SIZE limit is known.
        /// </summary>
        private readonly List<string> extensions = new List<string>();
        private long maxSize;

        public SmtpClient()
        {
            Port = 25;
        }

        /// <summary>
        /// The name given in EHLO/HELO.
        /// </summary>
        public string LocalHost { get; set; } = "";

        public AuthInfo Auth { get; set; }

        public bool HonorStartTls { get; set; }

        public bool HonorSize { get; set; } = true;

        public bool HonorPipelining { get; set; } = true;

        public bool HonorDsn { get; set; } = true;

        /// <summary>
        /// True when STARTTLS was started on the last login (even if the handshake failed).
        /// </summary>
        public bool TlsUsed { get; private set; }

        /// <summary>
        /// When set and the connection is still open, Login resets the session (RSET) instead of connecting again.
        /// </summary>
        public bool loginWithoutConnection;

        public void Login()
        {
            Login(Timeout * 1000);
        }

        public void Login(int timeOut)
        {
            Login(timeOut, false);
        }

        /// <summary>
        /// Logs in over a connection that is encrypted from the start (SMTPS).
        /// </summary>
        public void LoginWithTls()
        {
            Login(Timeout * 1000, true);
        }

        private void Login(int timeOut, bool implicitTls)
        {
            // Reuses the open session: the flag is cleared so the next Login connects anew, and
            // RSET drops any unfinished transaction while the extensions from the earlier EHLO
            // stay.
            if (loginWithoutConnection && Connected)
            {
                loginWithoutConnection = false;
                Command("RSET", 250);
                return;
            }
            TlsUsed = false;
            Connect(timeOut);
            try
            {
                if (implicitTls)
                {
                    TlsUsed = true;
                    StartTls();
                }
                ReadReply(220);
                Hello();
                if (HonorStartTls && !TlsActive && HasExtension("STARTTLS"))
                {
                    Command("STARTTLS", 220);
                    TlsUsed = true;
                    StartTls();
                    // Capabilities may differ after the upgrade, so Hello clears and re-reads
                    // them.
                    Hello();
                }
                // Authentication runs only when a user name is set.
                if (Auth != null && Auth.UserName != "")
                    Authenticate();
            }
            catch
            {
                // Any failure closes the connection before rethrowing, so no half-open session is
                // left.
                Close();
                throw;
            }
        }

        private void Hello()
        {
            // An empty LocalHost falls back to this machine's host name.
            string name = LocalHost != "" ? LocalHost : System.Net.Dns.GetHostName();
            extensions.Clear();
            maxSize = 0;
            WriteLine("EHLO " + name);
            List<string> reply = ReadReplyLines();
            if (Code(reply) == "250")
            {
                for (int i = 1; i < reply.Count; i++)
                    extensions.Add(reply[i].Length > 4 ? reply[i].Substring(4).Trim().ToUpperInvariant() : "");
                foreach (string e in extensions)
                {
                    // A bare "SIZE" or an unparsable number leaves maxSize at 0.
                    if (e.StartsWith("SIZE ")) long.TryParse(e.Substring(5).Trim(), out maxSize);
                }
            }
            else
                Command("HELO " + name, 250);
        }

        /// <summary>
        /// Matches the keyword alone or followed by a space or '=', so "AUTH" matches "AUTH=LOGIN"
        /// but "SIZE" does not match "SIZEX".
        /// </summary>
        private bool HasExtension(string name)
        {
            foreach (string e in extensions)
            {
                if (e == name || e.StartsWith(name + " ") || e.StartsWith(name + "=")) return true;
            }
            return false;
        }

        private void Authenticate()
        {
            // Joins the mechanisms of all AUTH lines, padded with spaces so Contains matches whole
            // names, e.g. "AUTH LOGIN PLAIN" gives " LOGIN PLAIN ".
            string mechanisms = " " + string.Join(" ", extensions.FindAll(e => e.StartsWith("AUTH ") || e.StartsWith("AUTH="))
                .ConvertAll(e => e.Substring(5))) + " ";
            // LOGIN is used only when it is offered and PLAIN is not.
            if (mechanisms.Contains(" PLAIN ") || !mechanisms.Contains(" LOGIN "))
            {
                // PLAIN token: empty authorization identity, NUL, user name, NUL, password, all in
                // Base64.
                string token = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + Auth.UserName + "\0" + Auth.Password));
                Log(">> AUTH PLAIN ********");
                // Logging is turned off here; the masked line was logged just above.
                WriteLine("AUTH PLAIN " + token, false);
                CheckReply(ReadReplyLines(), 235);
            }
            else
            {
                // The server answers 334 to each prompt; user name and password each go as one
                // Base64 line.
                Command("AUTH LOGIN", 334);
                Log(">> ********");
                WriteLine(Convert.ToBase64String(Encoding.UTF8.GetBytes(Auth.UserName)), false);
                CheckReply(ReadReplyLines(), 334);
                Log(">> ********");
                WriteLine(Convert.ToBase64String(Encoding.UTF8.GetBytes(Auth.Password)), false);
                CheckReply(ReadReplyLines(), 235);
            }
        }

        /// <summary>
        /// Sends a message to one or more recipients (separated by commas or semicolons); any refusal throws.
        /// </summary>
        public void Send(string from, string rcptTo, string data)
        {
            var recipients = new DsnRecipientList();
            // Splits on commas and semicolons and drops blank entries.
            foreach (string s in rcptTo.Split(',', ';'))
            {
                if (s.Trim() != "") recipients.Add(new DsnRecipient(s.Trim()));
            }
            var rejected = new DsnRecipientList();
            Send(from, recipients, data, ref rejected, "", "");
            if (rejected.Count > 0)
                throw new ServerException("550 Recipient(s) refused: " + rejected.GetCommaSeparatedAddresses());
        }

        public void Send(string from, DsnRecipientList recipients, string data, ref DsnRecipientList rejected, string ret, string envId)
        {
            // Holds only this call's refusals.
            if (rejected == null) rejected = new DsnRecipientList();
            rejected.Clear();
            // Counted on the data as given, before line endings become CRLF and leading dots are
            // doubled.
            int size = DefaultEncoding.GetByteCount(data);
            bool useDsn = HonorDsn && HasExtension("DSN");
            // Checked before any command is sent, e.g. a 1200-byte message against a SIZE limit of
            // 1000 throws at once.
            if (HonorSize && maxSize > 0 && size > maxSize)
                throw new FatalSmtpException(String.Format("Message size {0} exceeds the limit of {1} bytes set by {2}", size, maxSize, Host));

            var mailFrom = new StringBuilder("MAIL FROM:<" + from + ">");
            if (HonorSize && HasExtension("SIZE")) mailFrom.Append(" SIZE=" + size);
            if (useDsn && !string.IsNullOrEmpty(ret)) mailFrom.Append(" RET=" + ret);
            if (useDsn && !string.IsNullOrEmpty(envId)) mailFrom.Append(" ENVID=" + envId);
            var commands = new List<string> { mailFrom.ToString() };
            foreach (DsnRecipient r in recipients)
            {
                var rcpt = new StringBuilder("RCPT TO:<" + r.Address + ">");
                if (useDsn && r.Notify != "") rcpt.Append(" NOTIFY=" + r.Notify);
                if (useDsn && r.Orcpt != "") rcpt.Append(" ORCPT=" + r.Orcpt);
                commands.Add(rcpt.ToString());
            }

            var replies = new List<List<string>>();
            // Pipelined: all commands go in one write, then exactly one reply per command is read,
            // in the same order.
            if (HonorPipelining && HasExtension("PIPELINING"))
            {
                foreach (string c in commands) Log(">> " + c);
                WriteRaw(string.Join("\r\n", commands) + "\r\n");
                for (int i = 0; i < commands.Count; i++) replies.Add(ReadReplyLines());
            }
            else
            {
                for (int i = 0; i < commands.Count; i++)
                {
                    WriteLine(commands[i]);
                    replies.Add(ReadReplyLines());
                    // A refused MAIL FROM stops here, so replies holds one entry and CheckReply
                    // below throws before any recipient reply is indexed.
                    if (i == 0 && Code(replies[0]) != "250") break;
                }
            }
            CheckReply(replies[0], 250);

            int accepted = 0;
            for (int i = 0; i < recipients.Count; i++)
            {
                // replies[i + 1] belongs to recipients[i], because replies[0] is the MAIL FROM
                // reply.
                string code = Code(replies[i + 1]);
                if (code.StartsWith("2")) accepted++;
                else
                {
                    DsnRecipient r = recipients[i];
                    string prefix = code.StartsWith("4") ? TempRejectPrefix : "";
                    rejected.Add(new DsnRecipient(prefix + r.Address) { Orcpt = r.Orcpt, Notify = r.Notify });
                }
            }
            // With no recipient accepted, RSET ends the transaction without DATA; the caller
            // learns the outcome from rejected.
            if (accepted == 0)
            {
                Command("RSET", 250);
                return;
            }

            Command("DATA", 354);
            var sb = new StringBuilder(data.Length + 256);
            // Normalizes line endings; the empty element after a final newline is dropped, so
            // "a\n.b\n" yields the lines "a" and ".b", sent as "a\r\n..b\r\n.\r\n".
            string[] lines = data.Replace("\r\n", "\n").Split('\n');
            int count = lines.Length;
            if (count > 0 && lines[count - 1] == "") count--;
            for (int i = 0; i < count; i++)
            {
                // A leading dot is doubled so the server does not take the line for the
                // end-of-data marker.
                if (lines[i].StartsWith(".")) sb.Append('.');
                sb.Append(lines[i]).Append("\r\n");
            }
            sb.Append(".\r\n");
            Log(String.Format(">> ({0} bytes of message data)", size));
            WriteRaw(sb.ToString());
            CheckReply(ReadReplyLines(), 250);
        }

        public Task<DsnRecipientList> SendAsync(string from, DsnRecipientList recipients, string data, string ret, string envId)
        {
            // Runs Send on a pool thread and returns its rejected list.
            return Task.Run(() =>
            {
                var rejected = new DsnRecipientList();
                Send(from, recipients, data, ref rejected, ret, envId);
                return rejected;
            });
        }

        public void Logout()
        {
            // The QUIT reply is read but not checked; errors are only logged, and the connection
            // is closed in every case.
            try
            {
                if (Connected)
                {
                    WriteLine("QUIT");
                    ReadReplyLines();
                }
            }
            catch (Exception ex)
            {
                Log("Error at QUIT: " + ex.Message);
            }
            finally
            {
                Close();
            }
        }

        public Task LogoutAsync()
        {
            return Task.Run(() => Logout());
        }

        /// <summary>
        /// Breaks off the session by closing the connection.
        /// </summary>
        public void Cancel()
        {
            // Closing from another thread makes a read blocked in Login or Send fail with an
            // exception there.
            Log("Cancelled");
            Close();
        }

        private void Command(string command, int expected)
        {
            WriteLine(command);
            CheckReply(ReadReplyLines(), expected);
        }

        private void ReadReply(int expected)
        {
            CheckReply(ReadReplyLines(), expected);
        }

        private static string Code(List<string> reply)
        {
            // The last line carries the final code, e.g. "250-a" then "250 b" gives "250"; a line
            // shorter than three characters is returned whole.
            string last = reply[reply.Count - 1];
            return last.Length >= 3 ? last.Substring(0, 3) : last;
        }

        private static void CheckReply(List<string> reply, int expected)
        {
            string code = Code(reply);
            if (code != expected.ToString())
                throw new ServerException(code + " " + string.Join(" ", reply.ConvertAll(l => l.Length > 4 ? l.Substring(4).Trim() : "")).Trim());
        }

        // Reads a reply with all its lines.
        private List<string> ReadReplyLines()
        {
            var lines = new List<string>();
            string line;
            do
            {
                line = ReadLine();
                // The stream ended before the reply was complete.
                if (line == null) throw new ServerException("Connection closed by " + Host);
                Log("<< " + line);
                lines.Add(line);
            } while (line.Length > 3 && line[3] == '-');
            return lines;
        }
    }
}
