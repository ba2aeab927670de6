/*
 * Probes mail exchangers over SMTP to learn whether a recipient address would be accepted, without
 * sending a message. CheckAddress resolves the domain's MX hosts, or falls back to the domain
 * itself, and connects to each host from the configured outgoing address. On each host it runs the
 * greeting, EHLO or HELO, MAIL FROM:<> and RCPT TO, and it stops at the first decisive reply. Each
 * command and reply is passed to OnLogCommands, tagged with the id and a timestamp. A licence
 * constant and a Message-ID syntax check sit alongside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Galranex.AbstractServices;
using Galranex.Internet;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;
using StringUtils = Galranex.MailServer.Utils.StringUtils;

namespace Galranex.Smtp {
	/// <summary>
	/// Verifies an address with the mail exchangers of its domain (MAIL FROM:&lt;&gt; / RCPT TO dialogue, no message sent).
	/// </summary>
	public class AddressCheckerProcessor {
		public LogCommandsDelegate OnLogCommands { get; set; } = null;

		private readonly IServerOptions serverOptions;
		private readonly IServerSettings serverSettings;
		private readonly int id;
		private readonly IPAddress outgoing;

		public AddressCheckerProcessor(IServerOptions serverOptions, IServerSettings serverSettings, int id, IPAddress outgoing) {
			this.serverOptions = serverOptions;
			this.serverSettings = serverSettings;
			this.id = id;
			// A null outgoing address becomes IPAddress.Any, which leaves the choice of local
			// interface to the system.
			this.outgoing = outgoing ?? IPAddress.Any;
		}

		private void WriteToLog(string msg) {
			// id is zero-padded to six digits, e.g. 42 becomes "000042"; with no OnLogCommands
			// handler nothing is logged.
			OnLogCommands?.Invoke(this, String.Format("[AVRF {0:d6} {1}] {2}", id, DateTime.Now.ToString(serverOptions.LogDateTimeFormat), msg));
		}

		private List<string> GetExchangers(string domain) {
			List<string> hosts = new List<string>();
			try {
				// DnsTimeout is in seconds and is multiplied into milliseconds; hosts keep the
				// order MXResolveSmart returns, with the trailing dot removed ("mx.example."
				// becomes "mx.example").
				foreach (MXRecord mx in new Resolver(serverOptions.CurrentDnsServer).MXResolveSmart(domain, 1000 * serverOptions.DnsTimeout))
					hosts.Add(mx.Exchanger.TrimEnd('.'));
			}
			catch (Exception e) {
				WriteToLog("Error resolving MX records of " + domain + ": " + e.Message);
			}
			// After a failed lookup or when there is no MX host, the domain itself is tried, so
			// the list returned is never empty.
			if (hosts.Count == 0) hosts.Add(domain);
			return hosts;
		}

		public string GetMainExchanger(string domain) {
			List<string> hosts = GetExchangers(domain);
			return hosts.Count > 0 ? hosts[0] : "";
		}

		private TcpClient Connect(string hostAndPort, int timeoutSec) {
			string host = hostAndPort;
			int port = 25;
			// A port is split off only when the string has exactly one colon after its first
			// character: "mx.example:2525" gives port 2525, while an IPv6 literal with several
			// colons stays whole on port 25; a non-numeric port throws.
			int i = hostAndPort.LastIndexOf(':');
			if (i > 0 && hostAndPort.IndexOf(':') == i) {
				host = hostAndPort.Substring(0, i);
				port = Convert.ToInt32(hostAndPort.Substring(i + 1));
			}
			// Binding to outgoing with port 0 fixes the source address and lets the system pick
			// the source port.
			TcpClient client = new TcpClient(new IPEndPoint(outgoing, 0));
			bool connected;
			// Wait returns false on timeout; a failed connect throws instead, and the client is
			// closed before the exception is rethrown.
			try { connected = client.ConnectAsync(host, port).Wait(timeoutSec * 1000); }
			catch { client.Close(); throw; }
			if (!connected) {
				client.Close();
				throw new Exception($"Timeout connecting to {host}:{port}");
			}
			// The same limit then applies to every read and write, so a silent server ends in an
			// exception rather than a hang.
			client.ReceiveTimeout = timeoutSec * 1000;
			client.SendTimeout = timeoutSec * 1000;
			return client;
		}

		/// <summary>
		/// Reads one SMTP reply that may span several lines. Lines such as "250-SIZE" continue it,
		/// the first line without a dash in the fourth position (e.g. "250 OK") is returned, and
		/// end of stream throws.
		/// </summary>
		private static string ReadReply(StreamReader reader) {
			string line;
			do {
				line = reader.ReadLine();
				if (line == null) throw new Exception("Connection closed by remote host");
			} while (line.Length > 3 && line[3] == '-');
			return line;
		}

		private string Command(StreamReader reader, StreamWriter writer, string cmd) {
			WriteToLog(">> " + cmd);
			writer.Write(cmd + "\r\n");
			writer.Flush();
			string reply = ReadReply(reader);
			WriteToLog("<< " + reply);
			return reply;
		}

		/// <summary>
		/// True only when the host's greeting starts with 220; any connection or read failure is
		/// logged and reported as false.
		/// </summary>
		public bool ServerResponds(string host, int timeoutSec) {
			try {
				using (TcpClient client = Connect(host, timeoutSec)) {
					StreamReader reader = new StreamReader(client.GetStream());
					string greeting = ReadReply(reader);
					WriteToLog("<< " + greeting);
					return greeting.StartsWith("220");
				}
			}
			catch (Exception e) {
				WriteToLog($"Server {host} does not respond: {e.Message}");
				return false;
			}
		}

		public VerificationResult CheckAddress(string address, int timeoutSec) {
			string domain = StringUtils.PickDomain(address);
			bool errors = false;
			foreach (string host in GetExchangers(domain)) {
				try {
					WriteToLog("Connecting to " + host);
					using (TcpClient client = Connect(host, timeoutSec)) {
						NetworkStream stream = client.GetStream();
						StreamReader reader = new StreamReader(stream);
						StreamWriter writer = new StreamWriter(stream);
						string reply = ReadReply(reader);
						if (!reply.StartsWith("220")) throw new Exception("Bad greeting: " + reply);
						// EHLO is tried first; HELO is sent only when EHLO gets no 250, because &&
						// stops after a success.
						if (!Command(reader, writer, "EHLO " + serverOptions.LocalHost).StartsWith("250") &&
							!Command(reader, writer, "HELO " + serverOptions.LocalHost).StartsWith("250"))
							throw new Exception("HELO rejected");
						if (!Command(reader, writer, "MAIL FROM:<>").StartsWith("250"))
							throw new Exception("Null sender rejected");
						// The RCPT reply is kept; QUIT is sent after it and its failure is
						// ignored, since the verdict is already known.
						reply = Command(reader, writer, $"RCPT TO:<{address}>");
						try { Command(reader, writer, "QUIT"); } catch { }
						// 25x replies (250, 251, 252) count as valid and any 5xx as invalid; any
						// other reply, such as 4xx, moves on to the next exchanger.
						if (reply.StartsWith("25")) return VerificationResult.Valid;
						if (reply.StartsWith("5")) return VerificationResult.Invalid;
						errors = true;
					}
				}
				catch (Exception e) {
					WriteToLog($"Error checking with {host}: {e.Message}");
					errors = true;
				}
			}
			// ErrorChecking when any exchanger failed or gave an undecided reply, NotVerified
			// otherwise.
			return errors ? VerificationResult.ErrorChecking : VerificationResult.NotVerified;
		}
	}

	public static class PgmIdEnum {
		// StaticObjects.PgmId of the mailbag-only licence (GetPgmId == 2): no local mailboxes, no relaying
		public const int MailServerPlus = 2;
	}

	public static class BadMessageIdHandler {
		// A Message-ID must be "<local@domain>" without spaces or control characters (RFC 5322 msg-id)
		public static bool BadMessageId(string msgId) {
			if (String.IsNullOrWhiteSpace(msgId)) return true;
			string id = msgId.Trim();
			if (!id.StartsWith("<") || !id.EndsWith(">")) return true;
			// Strips the outer angle brackets: "<a@b>" becomes "a@b".
			id = id.Substring(1, id.Length - 2);
			int at = id.IndexOf('@');
			// Exactly one @ with at least one character on each side: "@b", "a@" and "a@b@c" all
			// fail.
			if (at < 1 || at == id.Length - 1 || id.IndexOf('@', at + 1) > -1) return true;
			foreach (char c in id)
				if (c <= ' ' || c > '~' || c == '<' || c == '>') return true;
			return false;
		}
	}
}
