/*
 * Runs the SMTP session's checks and delivery for one transaction, in two stages. After the
 * envelope, GoThroughPreDataFilters clears the SPF state and runs GeoIP, sender verification,
 * reverse PTR, DNSBL and SPF checks. After DATA, PostProcessAndDeliver runs text filters,
 * attachment filters and ClamAV, then DKIM/DMARC and SpamAssassin for unauthenticated sessions,
 * then plugins, archiving and Deliver. The two stages share spfResult, spfRejectPending, isSpam,
 * spamDescriptions and the Authentication-Results strings, so the pre-DATA stage must run first
 * for each transaction. Per-scope switches are resolved by ScopeEnabled from the first recipient's
 * user, domain group or mailbag settings.
 */
using Galranex.AbstractServices;
using Galranex.Delivery;
using Galranex.Internet;
using Galranex.MailServer.Archiver;
using Galranex.MailServer.ClamAntiVirus;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.DKIM;
using Galranex.MailServer.DMARC;
using Galranex.MailServer.Spf;
using Galranex.MailServer.SmtpPlugins;
using Galranex.Plugins;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using StringUtils = Galranex.MailServer.Utils.StringUtils;

namespace Galranex.Smtp {
	public partial class SmtpProcessor : AbstractProcessor {

		/// <summary>
		/// SPF outcome of the current transaction. GoThroughPreDataFilters resets it, CheckSpf sets
		/// it, and after DATA it is read by ApplyDkimAndDmarc, the DMARC report and the envelope
		/// log line.
		/// </summary>
		SpfResult spfResult = SpfResult.None;
		/// <summary>
		/// Set when SPF would reject but DMARC is on. ApplyDkimAndDmarc then applies the rejection
		/// only when no DMARC record is found for the From domain.
		/// </summary>
		bool spfRejectPending = false;

		static FilterResultRecord MakeResult(FilterResult result, string message) {
			return new FilterResultRecord { Result = result, Message = message };
		}

		static readonly char[] listSeparators = new char[] { ',', ';', ' ', '\t', '\r', '\n' };

		/// <summary>
		/// A null list is treated as empty, and empty entries are removed, so "a,,b" gives two
		/// items.
		/// </summary>
		static string[] SplitList(string list) {
			return (list ?? "").Split(listSeparators, StringSplitOptions.RemoveEmptyEntries);
		}

		#region Plugins and session helpers

		/// <summary>
		/// Adds every non-null plugin handler to the session's events. A failure while loading is
		/// logged, not thrown, so the session carries on with the handlers added before the error.
		/// </summary>
		void LoadPluginEventHandlers() {
			try {
				foreach (ISmtpPlugin plugin in SmtpPluginsManager.GetPlugins(ServerSettings.ProgramPath + "/Plugins.xml", isTrustedConnection, ForceWriteToLog)) {
					if (plugin.AfterConnect != null) afterConnect += plugin.AfterConnect;
					if (plugin.AfterMailFrom != null) afterMailFrom += plugin.AfterMailFrom;
					if (plugin.AfterRcptTo != null) afterRcptTo += plugin.AfterRcptTo;
					if (plugin.PostProcess != null) postProcess += plugin.PostProcess;
				}
			}
			catch (Exception e) {
				ForceWriteToLog("Error loading SMTP plugins: " + e.Message);
			}
		}

		// Hosts (HELO names or IP addresses, * wildcards) to which STARTTLS is not offered
		bool NoStartTls(string helo) {
			// An entry is matched against both the HELO name and the peer IP, and the first match
			// decides.
			foreach (string entry in SplitList(ServerOptions.NoStartTls)) {
				if (WildcardMatch(helo, entry) || WildcardMatch(Peer, entry)) {
					ForceWriteToLog("STARTTLS is not offered to " + helo);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Turns a glob into an anchored, case-insensitive regex. Escape changes '*' to "\*" and
		/// '?' to "\?", and only those are replaced, so other regex characters stay literal. For
		/// example, "*.example.org" becomes "^.*\.example\.org$". A null or empty value never
		/// matches.
		/// </summary>
		static bool WildcardMatch(string value, string pattern) {
			if (string.IsNullOrEmpty(value)) return false;
			string regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
			return System.Text.RegularExpressions.Regex.IsMatch(value, regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		}

		// Pipelined commands (read ahead into inPipe by MAIL/RCPT/RSET) are served before the socket
		public override string ReceiveLine() {
			// Lines read ahead during pipelining come first and are logged here. When the buffer
			// runs out it is dropped, and reading falls back to the socket.
			if (inPipe != null) {
				string line = inPipe.ReadLine();
				if (line != null) {
					WriteToLog(line);
					return line;
				}
				inPipe = null;
			}
			return base.ReceiveLine();
		}

		/// <summary>
		/// Sends all buffered replies in one write and leaves pipelining mode. Any read-ahead lines
		/// still unread are discarded.
		/// </summary>
		void FlushPipe() {
			if (outPipe.Length > 0) {
				Writer.Write(outPipe.ToString());
				Writer.Flush();
				outPipe.Clear();
			}
			inPipe = null;
			pipelining = false;
		}

		/// <summary>
		/// Returns the mailbag domain for an alias. Null from the lookup becomes "", which callers
		/// use to mean "not a mailbag domain".
		/// </summary>
		string GetMailbagDomain(string domain) {
			return Mailbags.GetDomainByAlias(ServerSettings.ConnectionString, domain) ?? "";
		}

		void LDWriteToLog(object sender, string msg) {
			OnLogCommands?.Invoke(this, msg);
		}

		// Envelope of the transaction that passed the pre-DATA checks, logged before the data is taken
		void ProcessCoreCasys() {
			// The recipient kind is "local", "remote" or "local, remote", depending on the two
			// flags. The SPF part is added only when CheckSpf has filled spfString.
			ForceWriteToLog(String.Format("Envelope accepted: from <{0}> to {1} recipient(s) ({2}{3}), user \"{4}\"{5}",
				mailFrom, rcptTo.Count, containsLocals ? "local" : "", containsExternals ? (containsLocals ? ", remote" : "remote") : "",
				authUser, spfString != "" ? ", SPF " + SpfHandler.ResultString(spfResult) : ""));
		}

		// Each file in ~Filters holds a sequence of recipients (one a line) that is refused
		bool PassedAllensFilters(DsnRecipientList recipients) {
			// A filter file matches only when its trimmed, non-blank lines equal the recipient
			// addresses in the same order and count, ignoring case. For example, lines "a@x" and
			// "b@y" match recipients [a@x, b@y] but not [b@y, a@x] or [a@x].
			List<string> addresses = recipients.GetAddresses().ToList();
			foreach (string file in Directory.GetFiles(Path.Combine(ServerSettings.ProgramPath, "~Filters"))) {
				List<string> seq = File.ReadAllLines(file).Select(s => s.Trim()).Where(s => s != "").ToList();
				if (seq.Count > 0 && seq.Count == addresses.Count &&
					seq.Zip(addresses, (a, b) => String.Compare(a, b, true) == 0).All(x => x)) {
					ForceWriteToLog("Sequence of recipients matches filter " + Path.GetFileName(file));
					return false;
				}
			}
			return true;
		}

		#endregion

		#region Message helpers

		string MakeReceivedHeader(string helo, bool esmtp, List<string> recipients) {
			// The protocol name gets "S" for a secure connection and "A" when authUser has a user
			// record. For example, authenticated ESMTP over TLS gives "ESMTPSA".
			string with = (esmtp ? "ESMTP" : "SMTP") + (IsSecure ? "S" : "") + (authUser != "" && userRecord != null ? "A" : "");
			string date = MimeUtils.DateTimeToRfc822DateTime(DateTime.Now);
			// The minimal form leaves out the HELO name, peer address, version and id.
			if (ServerOptions.MinimalReceivedHeader)
				return $"Received: by {localHost} with {with}; {date}";
			// The "for" clause is written only when there is exactly one recipient.
			string forPart = recipients.Count == 1 ? $" for <{recipients[0]}>" : "";
			return $"Received: from {helo} ([{Peer}]) by {localHost} with {with} (GalraNex Mail Server v.{GetVersionNumber()}) id {Id}{forPart}; {date}";
		}

		/// <summary>
		/// Line ends are made LF only, and one trailing empty element from a final newline is
		/// dropped. Headers run up to the first blank line, and the body starts after it. For
		/// example, "A: 1\r\n\r\nbody\r\n" gives headers ["A: 1"] and body ["body"]. With no blank
		/// line, every line is a header.
		/// </summary>
		void SplitMessage(string data, ref List<string> headers, ref List<string> bodyList) {
			string[] lines = data.Replace("\r\n", "\n").Split('\n');
			int count = lines.Length;
			if (count > 0 && lines[count - 1] == "") count--;
			int i = 0;
			for (; i < count && lines[i] != ""; i++) headers.Add(lines[i]);
			for (i++; i < count; i++) bodyList.Add(lines[i]);
		}

		/// <summary>
		/// Only the first Subject header is used. Its folded continuation lines are joined with
		/// single spaces, and the text is returned as written in the header. Returns "" when there
		/// is no Subject header.
		/// </summary>
		string GetSubject(string data) {
			List<string> headers = new List<string>();
			List<string> body = new List<string>();
			SplitMessage(data, ref headers, ref body);
			for (int i = 0; i < headers.Count; i++) {
				if (headers[i].ToLower().StartsWith("subject:")) {
					// The 8 characters skipped are "subject:".
					StringBuilder sb = new StringBuilder(headers[i].Substring(8).Trim());
					while (++i < headers.Count && (headers[i].StartsWith(" ") || headers[i].StartsWith("\t")))
						sb.Append(" " + headers[i].Trim());
					return sb.ToString();
				}
			}
			return "";
		}

		/// <summary>
		/// Keeps the CRLF that ends the last header line. For example, "A: 1\r\n\r\nbody" gives "A:
		/// 1\r\n". Without a blank line, the whole text is returned.
		/// </summary>
		string GetHeadersAsString(StringBuilder data) {
			string s = data.ToString();
			int i = s.IndexOf("\r\n\r\n");
			return i > -1 ? s.Substring(0, i + 2) : s;
		}

		#endregion

		#region ESMTP parameters

		/// <summary>
		/// The loop starts at 1 to skip argument 0, the path. The name is matched
		/// case-insensitively, and the first occurrence wins. Returns null when the parameter is
		/// absent and "" for "NAME=".
		/// </summary>
		static string GetEsmtpParameter(ServerCommand cmd, string name) {
			for (int i = 1; i < cmd.Arguments.Count; i++) {
				string arg = cmd.Arguments[i];
				if (arg.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
					return arg.Substring(name.Length + 1);
			}
			return null;
		}

		/// <summary>
		/// Returns -1 when there is no SIZE parameter. A non-numeric or negative value is a syntax
		/// error.
		/// </summary>
		long GetSizeParameter(ServerCommand cmd) {
			string s = GetEsmtpParameter(cmd, "SIZE");
			if (s == null) return -1;
			long size;
			if (!long.TryParse(s, out size) || size < 0) throw new SyntaxErrorException("Invalid SIZE parameter");
			return size;
		}

		/// <summary>
		/// Defaults to FULL when absent, and is returned in upper case.
		/// </summary>
		string GetRetParameter(ServerCommand cmd) {
			string s = GetEsmtpParameter(cmd, "RET");
			if (s == null) return "FULL";
			s = s.ToUpper();
			if (s != "FULL" && s != "HDRS") throw new SyntaxErrorException("Invalid RET parameter");
			return s;
		}

		string GetEnvIdParameter(ServerCommand cmd) {
			return GetEsmtpParameter(cmd, "ENVID") ?? "";
		}

		/// <summary>
		/// Takes a comma list of NEVER, SUCCESS, FAILURE and DELAY, and NEVER must stand alone. For
		/// example, "success,delay" gives "SUCCESS,DELAY", and "NEVER,FAILURE" is refused. An empty
		/// value splits into one empty item and is refused too.
		/// </summary>
		string GetNotifyParameter(ServerCommand cmd) {
			string s = GetEsmtpParameter(cmd, "NOTIFY");
			if (s == null) return "";
			string[] values = s.ToUpper().Split(',');
			foreach (string v in values) {
				if (v != "NEVER" && v != "SUCCESS" && v != "FAILURE" && v != "DELAY")
					throw new SyntaxErrorException("Invalid NOTIFY parameter");
			}
			if (values.Length > 1 && values.Contains("NEVER")) throw new SyntaxErrorException("NOTIFY=NEVER cannot be combined");
			return s.ToUpper();
		}

		string GetOrcptParameter(ServerCommand cmd) {
			string s = GetEsmtpParameter(cmd, "ORCPT");
			if (s == null) return "";
			// Needs the form "type;address" with a non-empty type. For example, "rfc822;a@x"
			// passes, but ";a@x" or a value with no ';' is refused.
			if (s.IndexOf(';') < 1) throw new SyntaxErrorException("Invalid ORCPT parameter");
			return s;
		}

		// RFC 4616: [authzid] NUL authcid NUL passwd
		void GetAuthPlainUserNamePassword(string data, out string userName, out string password) {
			// Both outputs are left empty for empty data, invalid base64, or a part count other
			// than two or three.
			userName = "";
			password = "";
			if (String.IsNullOrEmpty(data)) return;
			string[] parts;
			try {
				parts = Encoding.UTF8.GetString(Convert.FromBase64String(data.Trim())).Split('\0');
			}
			catch (FormatException) {
				return;
			}
			if (parts.Length == 3) {
				// With three parts the authcid is used, and the authzid stands in when the authcid
				// is empty. For example, "\0user\0pw" splits into ["", "user", "pw"] and gives
				// user "user".
				userName = parts[1] != "" ? parts[1] : parts[0];
				password = parts[2];
			}
			else if (parts.Length == 2) {
				userName = parts[0];
				password = parts[1];
			}
		}

		#endregion

		#region Policy checks

		// 0 - inherited, 1 - enabled, 2 - disabled
		static bool Inherit(int setting, bool inherited) {
			// Setting 1 is always on and 2 always off. Any other value takes the inherited value.
			return setting == 1 || (setting != 2 && inherited);
		}

		// Setting of the first recipient: user, then domain group, then mailbag, then the global value
		bool ScopeEnabled(Func<UserRecord, int> user, Func<DomainGroupRecord, int> group, Func<MailbagRecord, int> mailbag, bool global) {
			// Only the first recipient is used, and with no recipients the global value is
			// returned. A domain-group domain resolves global, then group, then user. For example,
			// with global on, group 2 and user 0 the result is off, and with user 1 it is on. A
			// mailbag domain resolves global, then mailbag. Any other domain gets the global
			// value.
			string address = rcptTo.GetAddresses().FirstOrDefault();
			if (address == null) return global;
			string domain = StringUtils.PickDomain(address);
			string dg = DomainsAndGroups.GetDomainGroupByDomainName(ServerSettings.ConnectionString, domain);
			if (!String.IsNullOrEmpty(dg)) {
				DomainGroupRecord dgr = DomainsAndGroups.GetDomainGroupRecord(ServerSettings.ConnectionString, dg);
				bool inherited = dgr == null ? global : Inherit(group(dgr), global);
				string login = Users.GetPrincipalUserName(ServerSettings.ConnectionString, StringUtils.PickUserName(address), dg, false);
				UserRecord ur = String.IsNullOrEmpty(login) ? null : Users.GetUserRecord(ServerSettings.ConnectionString, login, dg);
				return ur == null ? inherited : Inherit(user(ur), inherited);
			}
			string mb = GetMailbagDomain(domain);
			if (mb != "") {
				MailbagRecord mr = Mailbags.GetMailbagRecord(ServerSettings.ConnectionString, mb);
				return mr == null ? global : Inherit(mailbag(mr), global);
			}
			return global;
		}

		bool UseGreylisting(string login, string domainGroup) {
			UserRecord ur = Users.GetUserRecord(ServerSettings.ConnectionString, login, domainGroup);
			// A user's NoGreylisting flag overrides every other level. A missing group record
			// counts as setting 0, which means inherit.
			if (ur != null && ur.NoGreylisting) return false;
			DomainGroupRecord dgr = DomainsAndGroups.GetDomainGroupRecord(ServerSettings.ConnectionString, domainGroup);
			bool inherited = Inherit(dgr == null ? 0 : dgr.Greylisting, greylistingSettings != null && greylistingSettings.Enabled);
			return ur == null ? inherited : Inherit(ur.Greylisting, inherited);
		}

		bool UseGreylistingForMailbag(string mailbagDomain) {
			MailbagRecord mr = Mailbags.GetMailbagRecord(ServerSettings.ConnectionString, mailbagDomain);
			return Inherit(mr == null ? 0 : mr.Greylisting, greylistingSettings != null && greylistingSettings.Enabled);
		}

		bool UseGeoIp() {
			return ScopeEnabled(u => u.GeoIp, d => d.GeoIp, m => m.GeoIp, false);
		}

		bool UseAddressVerification() {
			return ScopeEnabled(u => u.AddressVerification, d => d.AddressVerification, m => m.AddressVerification,
				addrVerificationRec != null && addrVerificationRec.Enable);
		}

		static bool AddressInList(string address, IEnumerable<string> list) {
			string domain = StringUtils.PickDomain(address);
			foreach (string entry in list) {
				string e = entry.Trim();
				if (String.Compare(e, address, true) == 0 || WildcardMatch(address, e)) return true;
				if (domain != "" && (String.Compare(e.TrimStart('@'), domain, true) == 0)) return true;
			}
			return false;
		}

		// A user with a white list (and no auto white listing, which holds the others back) takes mail only from it
		bool WhiteListOk(string fromAddress, string login, string domainGroup) {
			UserRecord ur = Users.GetUserRecord(ServerSettings.ConnectionString, login, domainGroup);
			// The check passes when the user is unknown, has auto white listing, or has an empty
			// white list.
			if (ur == null || ur.AutoWhiteListing || String.IsNullOrWhiteSpace(ur.WhiteList)) return true;
			return AddressInList(fromAddress, SplitList(ur.WhiteList));
		}

		bool MailbagRecipientOK(string address, string mailbagDomain) {
			MailbagRecord mr = Mailbags.GetMailbagRecord(ServerSettings.ConnectionString, mailbagDomain);
			// An unknown mailbag refuses every address, and an empty ValidRecipients list takes
			// any address. Entries without '@' are compared with the local part, and entries with
			// '@' go through AddressInList.
			if (mr == null) return false;
			string[] valid = SplitList(mr.ValidRecipients);
			if (valid.Length == 0) return true;
			string user = StringUtils.PickUserName(address);
			return valid.Any(v => String.Compare(v, user, true) == 0) || AddressInList(address, valid.Where(v => v.Contains("@")));
		}

		bool IsTrustedSender(string address) {
			// Trusted senders are consulted only when the option is on and the address is
			// non-empty.
			if (!ServerOptions.TrustedSendersEnabled || String.IsNullOrEmpty(address)) return false;
			if (AddressInList(address, SplitList(ServerOptions.TrustedSenders))) {
				ForceWriteToLog($"Trusted sender \"{address}\"");
				return true;
			}
			return false;
		}

		bool IsBroadcastAccount(string address) {
			string account = ServerOptions.BroadcastAccount;
			// Compared with the whole address, ignoring case, after trimming the configured
			// account.
			return !String.IsNullOrEmpty(account) && String.Compare(account.Trim(), address, true) == 0;
		}

		bool IsDgBroadcastAccount(string login, string domainGroup) {
			string account = DomainsAndGroups.GetBroadcastUserName(ServerSettings.ConnectionString, domainGroup);
			// Compared with the login name, not the address.
			return !String.IsNullOrEmpty(account) && String.Compare(account, login, true) == 0;
		}

		// Domains (one a line in exceptiondomains.txt of the program folder) that take mail without relay rights
		bool InExceptionDomains(string domain) {
			// ProgramPath is concatenated directly, so it must end with a separator. Each line is
			// trimmed and compared ignoring case.
			string fileName = ServerSettings.ProgramPath + "exceptiondomains.txt";
			if (!File.Exists(fileName)) return false;
			return File.ReadAllLines(fileName).Any(line => String.Compare(line.Trim(), domain, true) == 0);
		}

		void AddAllUsers(DsnRecipientList recipients) {
			foreach (string domainGroup in DomainsAndGroups.GetDomainGroups(ServerSettings.ConnectionString))
				AddAllUsersForDomainGroup(recipients, domainGroup);
		}

		/// <summary>
		/// Every principal user is addressed at the group's first domain, and addresses already
		/// listed are skipped, ignoring case. Groups without domains add nobody.
		/// </summary>
		void AddAllUsersForDomainGroup(DsnRecipientList recipients, string domainGroup) {
			List<string> domains = DomainsAndGroups.GetDomainsByDomainGroup(ServerSettings.ConnectionString, domainGroup);
			if (domains == null || domains.Count == 0) return;
			foreach (string userName in Users.GetPrincipalUsers(ServerSettings.ConnectionString, domainGroup)) {
				string address = userName + "@" + domains[0];
				if (!recipients.GetAddresses().Any(a => String.Compare(a, address, true) == 0))
					recipients.Add(new DsnRecipient(address));
			}
		}

		#endregion

		#region Pre-DATA filters

		FilterResultRecord GoThroughPreDataFilters() {
			// The SPF state is reset for each transaction, so the post-DATA stage never sees a
			// previous envelope's result.
			spfResult = SpfResult.None;
			spfRejectPending = false;
			try {
				return PreDataFilters();
			}
			catch (Exception e) {
				ForceWriteToLog("Error checking the sender: " + e.Message);
				// Any unexpected error becomes a 451 temporary failure, so the client may retry.
				return MakeResult(FilterResult.SoftRejected, "451 Error checking the sender: " + e.Message);
			}
		}

		FilterResultRecord PreDataFilters() {
			// Authenticated or trusted sessions skip every pre-DATA check.
			if (authUser != "") {
				ForceWriteToLog("Authenticated or trusted session. Filters are skipped.");
				return MakeResult(FilterResult.Accepted, "");
			}
			try {
				// GeoIP and sender verification report a refusal by throwing, and the exception
				// text becomes the 550 reply.
				VerifyWithGeoIP();
			}
			catch (Exception e) {
				return MakeResult(FilterResult.Rejected, "550 " + e.Message);
			}
			try {
				VerifyWithSenderServer(mailFrom, addrVerificationRec);
			}
			catch (Exception e) {
				return MakeResult(FilterResult.Rejected, "550 " + e.Message);
			}
			// Checks run in this order: reverse PTR, DNSBL, SPF, and the first refusal ends the
			// run. DNSBL defaults to on, so only a scope setting of 2 turns it off.
			if (ScopeEnabled(u => u.ReversePtr, d => d.ReversePtr, m => m.ReversePtr, ServerOptions.RequireReversePtr)) {
				string error = CheckReversePtr();
				if (error != "") {
					StatsManager.IncrementReversePtr(ServerSettings.ConnectionString);
					return MakeResult(FilterResult.Rejected, "550 " + error);
				}
			}
			if (ScopeEnabled(u => u.Dnsbl, d => d.Dnsbl, m => m.Dnsbl, true)) {
				// Every enabled list is queried in turn, and the first listing rejects with that
				// list's answer.
				foreach (DnsblItem item in new DnsblItemList(ServerSettings.ConnectionString)) {
					if (!item.Enabled) continue;
					string answer = "";
					if (item.IsMatch(Peer, ServerOptions.CurrentDnsServer, ref answer)) {
						ForceWriteToLog($"{Peer} is listed at {item.LookupDomain}");
						StatsManager.IncrementDnsbl(ServerSettings.ConnectionString);
						return MakeResult(FilterResult.Rejected, "550 " + answer);
					}
				}
			}
			if (ScopeEnabled(u => u.Spf, d => d.Spf, m => m.Spf, ServerOptions.EnableSpf)) {
				FilterResultRecord r = CheckSpf();
				if (r.Result != FilterResult.Accepted) return r;
			}
			return MakeResult(FilterResult.Accepted, "");
		}

		string CheckReversePtr() {
			// The check is skipped for trusted connections and for peers or HELO names matching a
			// PtrExceptions pattern.
			if (isTrustedConnection || SplitList(ServerOptions.PtrExceptions).Any(e => WildcardMatch(Peer, e) || WildcardMatch(heloParameter, e)))
				return "";
			ForceWriteToLog("Checking reverse PTR record of " + Peer);
			string hostName;
			try {
				// A failed lookup, or a host name that is just the IP again, counts as no PTR
				// record.
				hostName = Dns.GetHostEntry(IPAddress.Parse(Peer)).HostName;
			}
			catch {
				hostName = "";
			}
			if (hostName == "" || hostName == Peer) return $"No reverse PTR record for {Peer}";
			if (ServerOptions.RequireReversePtrMatching) {
				bool matches = false;
				try {
					// Matching needs the forward lookup of the PTR name to include the peer IP,
					// and a lookup error counts as no match.
					matches = Dns.GetHostAddresses(hostName).Any(a => a.ToString() == Peer);
				}
				catch { }
				if (!matches) return $"Reverse PTR record {hostName} does not match {Peer}";
			}
			ForceWriteToLog("Reverse PTR record: " + hostName);
			return "";
		}

		FilterResultRecord CheckSpf() {
			string domain = mailFrom == "" ? heloParameter : StringUtils.PickDomain(mailFrom);
			string sender = mailFrom == "" ? "postmaster@" + heloParameter : mailFrom;
			// DnsTimeout is in seconds, and the handler gets milliseconds.
			SpfHandler spf = new SpfHandler(ServerOptions.CurrentDnsServer, ServerOptions.UseMXService, 1000 * ServerOptions.DnsTimeout, 0);
			spf.OnAddToLog = new Galranex.MailServer.Spf.AddToLogDelegate(WriteToLog);
			spfResult = spf.check_host(Peer, domain, sender);
			if (spf.LastError != "") ForceWriteToLog("SPF: " + spf.LastError);
			string result = SpfHandler.ResultString(spfResult);
			ForceWriteToLog($"SPF result for {domain}: {result}");
			// spfString feeds the envelope log line, and the "<ip>" placeholder in the explanation
			// is replaced by the peer address.
			spfString = $"{result} ({spf.GetResultString(spfResult).Replace("<ip>", Peer)}) client-ip={Peer}; envelope-from=\"{mailFrom}\"; helo={heloParameter};";
			spfResultForAuthResultHeader = $"spf={result} smtp.mailfrom={domain};";
			// Only Fail, SoftFail and Neutral can reject, each behind its own option. Every other
			// result is accepted.
			bool reject = (spfResult == SpfResult.Fail && ServerOptions.SpfFail) ||
				(spfResult == SpfResult.SoftFail && ServerOptions.SpfSoftFail) ||
				(spfResult == SpfResult.Neutral && ServerOptions.SpfInconclusive);
			if (!reject) return MakeResult(FilterResult.Accepted, "");
			// Counted as an SPF hit even when the message is only marked or the refusal is
			// deferred.
			StatsManager.IncrementSpf(ServerSettings.ConnectionString);
			// Marking instead of refusing takes precedence over the DMARC deferral below.
			if (ServerOptions.SpfDoNotReject) {
				ForceWriteToLog("SPF check failed. Message will be marked, not rejected.");
				spamDescriptions.Add($"SPF result is {result}");
				isSpam = true;
				return MakeResult(FilterResult.Accepted, "");
			}
			if (new DMARCSettings(ServerSettings.ConnectionString).UseDMARC) {
				// DMARC policy of the From domain decides after DATA, if that domain has a DMARC record
				spfRejectPending = true;
				return MakeResult(FilterResult.Accepted, "");
			}
			return MakeResult(FilterResult.Rejected, $"550 SPF check failed ({result}) for {domain}");
		}

		#endregion

		#region DATA pipeline

		/// <summary>
		/// Each filter line is trimmed and searched as a plain substring, in the headers only
		/// unless bodies are scanned. The first hit is logged and ends the search.
		/// </summary>
		bool TextFiltersMatch(string data, string filters, bool caseSensitive, bool scanBodies) {
			string text = scanBodies ? data : GetHeadersAsString(new StringBuilder(data));
			StringComparison cmp = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			foreach (string line in (filters ?? "").Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
				string f = line.Trim();
				if (f != "" && text.IndexOf(f, cmp) > -1) {
					ForceWriteToLog($"Text filter \"{f}\" matches");
					return true;
				}
			}
			return false;
		}

		FilterResultRecord ApplyTextFilters(string data) {
			// The global filters run first, with the blank-subject test applied only when they are
			// in scope. Then each local recipient's own filters run, and the first refusal wins.
			string subject = GetSubject(data);
			if (ScopeEnabled(u => u.GlobalTextFilters, d => d.GlobalTextFilters, m => m.GlobalTextFilters, !textFilters.Disabled)) {
				if (textFilters.NoBlankSubjects && subject.Trim() == "") {
					StatsManager.IncrementTextFilters(ServerSettings.ConnectionString);
					return MakeResult(FilterResult.Rejected, "550 Messages with blank subject lines are not accepted");
				}
				if (TextFiltersMatch(data, textFilters.Data, textFilters.CaseSensitive, textFilters.ScanMessageBodies)) {
					StatsManager.IncrementTextFilters(ServerSettings.ConnectionString);
					return MakeResult(FilterResult.Rejected, "550 Message has been rejected by text filters");
				}
			}
			foreach (UserRecord ur in LocalRecipientRecords()) {
				if (!ur.TextFiltersDisabled && TextFiltersMatch(data, ur.TextFilters, ur.TextFiltersCaseSensitive, ur.TextFiltersScanBodies)) {
					StatsManager.IncrementTextFilters(ServerSettings.ConnectionString);
					return MakeResult(FilterResult.Rejected, $"550 Message has been rejected by text filters of {ur.UserName}");
				}
			}
			return MakeResult(FilterResult.Accepted, "");
		}

		/// <summary>
		/// Yields records lazily, over a snapshot of the addresses. Non-local domains and unknown
		/// users are skipped.
		/// </summary>
		IEnumerable<UserRecord> LocalRecipientRecords() {
			foreach (string address in rcptTo.GetAddresses().ToList()) {
				string dg = DomainsAndGroups.GetDomainGroupByDomainName(ServerSettings.ConnectionString, StringUtils.PickDomain(address));
				if (String.IsNullOrEmpty(dg)) continue;
				string login = Users.GetPrincipalUserName(ServerSettings.ConnectionString, StringUtils.PickUserName(address), dg, false);
				UserRecord ur = String.IsNullOrEmpty(login) ? null : Users.GetUserRecord(ServerSettings.ConnectionString, login, dg);
				if (ur != null) yield return ur;
			}
		}

		static bool HasExtension(string fileName, string[] extensions) {
			// Only the last extension counts, so "a.tar.gz" gives "gz". List entries "*.exe",
			// ".exe" and "exe" all compare equal to "exe". A name with no extension never matches.
			string ext = Path.GetExtension(fileName ?? "").TrimStart('.');
			return ext != "" && extensions.Any(e => String.Compare(e.Trim().TrimStart('*').TrimStart('.'), ext, true) == 0);
		}

		// Removes (replaces by a text part) or finds attachments with the listed extensions; returns the number found
		int FilterAttachments(MimeItem item, string[] extensions, bool remove, string removedText) {
			int found = 0;
			if (item.SubItems == null) return 0;
			for (int i = 0; i < item.SubItems.Count; i++) {
				MimeItem sub = item.SubItems[i];
				if (sub.IsMultipart) {
					found += FilterAttachments(sub, extensions, remove, removedText);
				}
				else if (HasExtension(sub.FileName, extensions)) {
					found++;
					ForceWriteToLog("Filtered attachment " + sub.FileName);
					if (remove) {
						MimeItem replacement = new MimeItem();
						replacement.ContentType = "text/plain";
						replacement.Text = removedText.Replace("{0}", sub.FileName);
						item.SubItems[i] = replacement;
					}
				}
			}
			return found;
		}

		FilterResultRecord ApplyAttFilters(ref string data) {
			// The global list is used when it is in scope for the first recipient, and every local
			// recipient's own list is added. The remove-or-refuse choice always comes from the
			// global setting, where Action 1 removes and any other value refuses.
			bool global = ScopeEnabled(u => u.GlobalAttachmentFilters, d => d.GlobalAttachmentFilters, m => m.GlobalAttachmentFilters, !attFilters.Disabled);
			List<string> extensions = global ? SplitList(attFilters.Data).ToList() : new List<string>();
			foreach (UserRecord ur in LocalRecipientRecords())
				if (!ur.AttFiltersDisabled) extensions.AddRange(SplitList(ur.AttFilters));
			if (extensions.Count == 0) return MakeResult(FilterResult.Accepted, "");
			MimeItem root = new MimeItem();
			root.Read(new StringReader(data));
			bool remove = attFilters.Action == 1;
			if (FilterAttachments(root, extensions.ToArray(), remove, attFilters.AttRemovedText ?? "") == 0)
				return MakeResult(FilterResult.Accepted, "");
			StatsManager.IncrementAttFilters(ServerSettings.ConnectionString);
			if (!remove) return MakeResult(FilterResult.Rejected, "550 Message contains attachments that are not accepted");
			// After removal, the message is rewritten from the MIME tree and the caller's data is
			// replaced through ref.
			StringWriter sw = new StringWriter();
			root.Write(sw);
			data = sw.ToString();
			return MakeResult(FilterResult.Accepted, "");
		}

		FilterResultRecord ApplyClamAV(string data) {
			if (!ScopeEnabled(u => u.ClamAntivirus, d => d.ClamAntivirus, m => m.ClamAntivirus, ServerOptions.ClamAVEnabled))
				return MakeResult(FilterResult.Accepted, "");
			// ClamAVLimit is in KB and compared with the character count. For example, a limit of
			// 500 skips messages longer than 512000 characters. A limit of 0 scans everything.
			if (ServerOptions.ClamAVLimit > 0 && data.Length > ServerOptions.ClamAVLimit * 1024) {
				ForceWriteToLog($"Message is larger than {ServerOptions.ClamAVLimit}k. Virus scan skipped.");
				return MakeResult(FilterResult.Accepted, "");
			}
			ForceWriteToLog("Scanning message with ClamAV");
			if (ClamAV.ContainsVirus(data, ServerOptions.ClamAVPath)) {
				ForceWriteToLog("Virus found");
				StatsManager.IncrementAntiVirus(ServerSettings.ConnectionString);
				return MakeResult(FilterResult.Rejected, "550 Message contains a virus");
			}
			return MakeResult(FilterResult.Accepted, "");
		}

		/// <summary>
		/// Strict mode "s" needs an exact match, and any other mode also accepts a subdomain in
		/// either direction, ignoring case. For example, "mail.example.org" against "example.org"
		/// aligns in relaxed mode but not in strict mode.
		/// </summary>
		static bool Aligned(string domain, string fromDomain, string mode) {
			if (String.IsNullOrEmpty(domain)) return false;
			domain = domain.ToLower();
			fromDomain = fromDomain.ToLower();
			if (domain == fromDomain) return true;
			return mode != "s" && (domain.EndsWith("." + fromDomain) || fromDomain.EndsWith("." + domain));
		}

		FilterResultRecord ApplyDkimAndDmarc(string data, string fromAddress) {
			DKIMResult dkimResult = DKIMResult.None;
			string dkimDomain = "";
			string dkimSelector = "";
			if (ServerOptions.CheckDomainKeys) {
				string result = DKIMUtils.VerifySignature(data, ServerOptions.CurrentDnsServer, ServerOptions.UseMXService,
					1000 * ServerOptions.DnsTimeout, out dkimDomain, out dkimSelector, new AddToDKIMLogDelegate(WriteToLog));
				// Any other verifier result leaves dkimResult at None, but the raw text still goes
				// into the header string.
				switch (result) {
					case "pass": dkimResult = DKIMResult.Pass; break;
					case "fail": dkimResult = DKIMResult.Fail; break;
					case "permerror": dkimResult = DKIMResult.PermError; break;
					case "neutral": dkimResult = DKIMResult.Neutral; break;
				}
				dkimResultForAuthResultHeader = dkimDomain == "" ? "dkim=" + result : $"dkim={result} header.d={dkimDomain} header.s={dkimSelector}";
				ForceWriteToLog("DKIM result: " + result);
			}
			string fromDomain = StringUtils.PickDomain(fromAddress ?? "");
			DMARCSettings dmarcSettings = new DMARCSettings(ServerSettings.ConnectionString);
			DMARCRecord dmarcRecord = null;
			// DMARC passes when SPF passed with an aligned domain or DKIM passed with an aligned
			// domain. A failure applies the policy only when it is not "none" and the message
			// falls in the record's sampling percentage.
			if (dmarcSettings.UseDMARC && fromDomain != "") {
				string error = "";
				DMARCProcessor processor = new DMARCProcessor(ServerOptions.CurrentDnsServer, ServerOptions.UseMXService, 1000 * ServerOptions.DnsTimeout);
				dmarcRecord = processor.GetDMARCRecord(fromDomain, ref error);
				if (dmarcRecord == null) {
					ForceWriteToLog($"DMARC: {fromDomain}: {error}");
				}
				else {
					// The SPF domain is chosen the same way as in CheckSpf.
					string spfDomain = mailFrom == "" ? heloParameter : StringUtils.PickDomain(mailFrom);
					bool spfOk = spfResult == SpfResult.Pass && Aligned(spfDomain, fromDomain, dmarcRecord.ASPF);
					bool dkimOk = dkimResult == DKIMResult.Pass && Aligned(dkimDomain, fromDomain, dmarcRecord.ADKIM);
					DMARCResult dmarcResult = spfOk || dkimOk ? DMARCResult.Pass : DMARCResult.Fail;
					string policy = dmarcRecord.Policy.ToLower();
					string disposition = "none";
					if (dmarcResult == DMARCResult.Fail && policy != "none" && processor.FallsInPercents(dmarcRecord.Percentage))
						disposition = policy;
					dmarcResultForAuthResultHeader = $"dmarc={dmarcResult.ToString().ToLower()} (p={policy} dis={disposition}) header.from={fromDomain}";
					ForceWriteToLog($"DMARC result for {fromDomain}: {dmarcResult}, disposition {disposition}");
					if (dmarcSettings.SendDMARCAggregateReports && dmarcRecord.AggregateRecipients.Count > 0) {
						// Reports name only the distinct local recipient domains, in lower case.
						List<string> toDomains = rcptTo.GetAddresses().Select(a => StringUtils.PickDomain(a).ToLower())
							.Where(d => DomainIsLocal(d)).Distinct().ToList();
						try {
							DMARCReporter.AppendToReport(ServerSettings.DMARCPath, dmarcRecord, toDomains, fromDomain, Peer, disposition,
								dkimSelector, dkimResult.ToString().ToLower(), SpfHandler.ResultString(spfResult), dmarcSettings.SendDMARCFailureReports);
						}
						catch (Exception e) {
							ForceWriteToLog("Error adding to DMARC report: " + e.Message);
						}
					}
					// A found record decides here, so a pending SPF refusal is dropped. Reject
					// gives a 550, and quarantine marks the message as spam.
					if (disposition == "reject")
						return MakeResult(FilterResult.Rejected, $"550 5.7.1 Message rejected by DMARC policy of {fromDomain}");
					if (disposition == "quarantine") {
						isSpam = true;
						spamDescriptions.Add("DMARC policy quarantine");
					}
					return MakeResult(FilterResult.Accepted, "");
				}
			}
			// Reached when DMARC is off, the From domain is empty or has no record. A deferred SPF
			// refusal takes effect now.
			if (spfRejectPending)
				return MakeResult(FilterResult.Rejected, $"550 SPF check failed ({SpfHandler.ResultString(spfResult)})");
			return MakeResult(FilterResult.Accepted, "");
		}

		FilterResultRecord ApplySpamAssassin(ref string data) {
			SpamAssassin sa = new SpamAssassin(ServerSettings.ConnectionString);
			if (!sa.Enabled) return MakeResult(FilterResult.Accepted, "");
			// The first local recipient's SARejectAction, when 0 or more, overrides the global
			// action.
			int action = sa.RejectSpamAction;
			UserRecord ur = LocalRecipientRecords().FirstOrDefault();
			if (ur != null && ur.SARejectAction > -1) action = ur.SARejectAction;
			string processed = data;
			string score = "";
			bool spam;
			try {
				spam = sa.IsSpam(ref processed, ref score);
			}
			catch (Exception e) {
				ForceWriteToLog("SpamAssassin error: " + e.Message);
				// A SpamAssassin failure lets the message through unscanned.
				return MakeResult(FilterResult.Accepted, "");
			}
			ForceWriteToLog($"SpamAssassin score {score}, spam: {spam}");
			// The processed text replaces the message when DeliverProcessed is set or the action
			// is 3.
			if (sa.DeliverProcessed || action == 3) data = processed;
			if (!spam) return MakeResult(FilterResult.Accepted, "");
			StatsManager.IncrementSpamAssassin(ServerSettings.ConnectionString);
			// Action 0 rewrites the subject, 1 marks the message as spam, and 2 refuses it. Other
			// values add nothing beyond the processed text.
			switch (action) {
				case 0: data = sa.SubstituteSubject(data, score); break;
				case 1: isSpam = true; break;
				case 2: return MakeResult(FilterResult.Rejected, $"550 Message has been identified as spam (score {score})");
			}
			return MakeResult(FilterResult.Accepted, "");
		}

		FilterResultRecord PostProcessAndDeliver(string returnPath, string fromAddress) {
			try {
				return FilterAndDeliver(returnPath, fromAddress);
			}
			catch (Exception e) {
				ForceWriteToLog("Error processing message: " + e.Message);
				// Any error in filtering or delivery becomes a 451 temporary failure.
				return MakeResult(FilterResult.SoftRejected, "451 Error processing message: " + e.Message);
			}
		}

		FilterResultRecord FilterAndDeliver(string returnPath, string fromAddress) {
			// Each filter sees the data left by the previous one, and the first result that is not
			// Accepted is returned.
			string data = msgData.ToString();
			FilterResultRecord r = ApplyTextFilters(data);
			if (r.Result != FilterResult.Accepted) return r;
			r = ApplyAttFilters(ref data);
			if (r.Result != FilterResult.Accepted) return r;
			r = ApplyClamAV(data);
			if (r.Result != FilterResult.Accepted) return r;
			if (authUser == "") {
				r = ApplyDkimAndDmarc(data, fromAddress);
				if (r.Result != FilterResult.Accepted) return r;
				r = ApplySpamAssassin(ref data);
				if (r.Result != FilterResult.Accepted) return r;
				// Authentication-Results is added only for unauthenticated sessions, with the
				// DMARC part only when a DMARC record was evaluated.
				data = $"Authentication-Results: {localHost}; {spfResultForAuthResultHeader} {dkimResultForAuthResultHeader}" +
					(dmarcResultForAuthResultHeader != "" ? "; " + dmarcResultForAuthResultHeader : "") + "\r\n" + data;
			}
			if (postProcess != null) {
				ForceWriteToLog("Calling PostProcess (Plugins)");
				string from = mailFrom;
				List<string> recipients = rcptTo.GetAddresses().ToList();
				StringBuilder sb = new StringBuilder(data);
				PostProcessResult ppResult = PostProcessResult.Accept;
				string reply = "";
				// A plugin may change the sender, recipients and message text through the refs.
				postProcess(this, Peer, ref from, ref recipients, ref sb, ref ppResult, ref reply);
				if (ppResult == PostProcessResult.Reject)
					return MakeResult(FilterResult.Rejected, reply != "" ? reply : "550 Message has been rejected by a SMTP plugin");
				// Ignore drops the message but still reports acceptance to the client.
				if (ppResult == PostProcessResult.Ignore) {
					ForceWriteToLog("Message has been dropped by a SMTP plugin");
					return MakeResult(FilterResult.Accepted, "");
				}
				mailFrom = from;
				data = sb.ToString();
				// Rebuilt recipients are created from the address alone, and only when the plugin
				// changed the list.
				if (!recipients.SequenceEqual(rcptTo.GetAddresses())) {
					rcptTo.Clear();
					foreach (string a in recipients) rcptTo.Add(new DsnRecipient(a));
				}
			}
			ArchiverSettings archiverSettings = new ArchiverSettings(ServerSettings.ConnectionString);
			// Archiving happens before delivery, with the final text and recipients.
			if (archiverSettings.WriteToFiles || archiverSettings.UseLocalAccount || archiverSettings.UseRemoteServer)
				new Archiver(archiverSettings, ForceWriteToLog).ArchiveMessage(Peer, mailFrom, rcptTo.GetAddresses().ToList(), new StringBuilder(data));
			Deliver(data, returnPath, fromAddress);
			StatsManager.IncrementTotalIn(ServerSettings.ConnectionString);
			return MakeResult(FilterResult.Accepted, "");
		}

		// Local domains go to the mailboxes, the others (and mailbags) to the delivery queue
		void Deliver(string data, string returnPath, string fromAddress) {
			// Recipients are grouped by lower-cased domain. Local domains go to
			// LocalDeliveryHandler unless noDirectLocalDelivery is set, and the rest are queued.
			string subject = GetSubject(data);
			Dictionary<string, DomainDeliveryItem> items = new Dictionary<string, DomainDeliveryItem>();
			foreach (DsnRecipient recipient in rcptTo) {
				string domain = StringUtils.PickDomain(recipient.Address).ToLower();
				if (!items.ContainsKey(domain)) items[domain] = new DomainDeliveryItem(domain);
				items[domain].Recipients.Add(recipient);
			}
			string signedData = null;
			foreach (DomainDeliveryItem item in items.Values) {
				if (DomainIsLocal(item.Domain) && !noDirectLocalDelivery) {
					LocalDeliveryHandler ldh = new LocalDeliveryHandler(Id, ServerSettings, ServerOptions, ImapServer, SecureImapServer);
					ldh.OnLogCommands += LDWriteToLog;
					ldh.DeliverLocally(item, mailFrom, returnPath, data, subject, Peer, authUser, isSpam, LocalPeer, retParameter, envIdParameter);
					continue;
				}
				// The DKIM signing is done at most once and reused for every queued domain.
				if (signedData == null) signedData = SignIfLocalSender(data, fromAddress);
				int id = DeliveryQueue.Append(ServerSettings.ConnectionString, ServerSettings.ProgramPath, mailFrom, returnPath, item.Domain,
					item.Recipients, signedData, subject, 3, Peer, authUser, false, GetMailbagDomain(item.Domain), isSpam, LocalPeer, retParameter, envIdParameter);
				// A queue failure throws, and PostProcessAndDeliver turns it into a 451.
				if (id == -1) throw new Exception("Unknown error when appending to delivery queue");
				ForceWriteToLog($"Appended to delivery queue (From: {mailFrom}, To: {item.Recipients.Count} recipient(s) at domain {item.Domain}, with id {id}).");
			}
		}

		string SignIfLocalSender(string data, string fromAddress) {
			string domain = StringUtils.PickDomain(fromAddress ?? "");
			// Signs only for authenticated sessions whose From domain is local and has an enabled
			// DomainKeys record.
			if (authUser == "" || domain == "" || !DomainIsLocal(domain)) return data;
			DomainKeysRec rec = DomainsAndGroups.GetDomainKeysRec(ServerSettings.ConnectionString, domain);
			if (rec == null || !rec.Enabled) return data;
			try {
				return DKIMUtils.InsertDKIMSignature(data, domain, rec, ServerOptions, new AddToDKIMLogDelegate(WriteToLog));
			}
			catch (Exception e) {
				ForceWriteToLog("Error appending DKIM signature: " + e.Message);
				// A signing error falls back to sending the message unsigned.
				return data;
			}
		}

		#endregion
	}
}
