/*
 * Holds the SMTP session's helper checks: session-prefixed logging, lookups that decide whether a
 * domain, address, distribution list, mailbag or user is served locally, sender verification by
 * DNS and by asking the sender's exchangers, country filtering by geolocation, mailbox and
 * domain-group quota tests, and greeting output. Most lookups start from
 * DomainsAndGroups.GetDomainGroupByDomainName, where an empty string means the domain is not
 * local. The verification and country checks reject by throwing an Exception whose message gives
 * the reason, usually after bumping a statistics counter. Trusted connections bypass the sender
 * and country checks.
 */
using Galranex.AbstractServices;
using Galranex.Imap;
using Galranex.MailServer.AbuseIPDB;
using Galranex.MailServer.Archiver;
using Galranex.MailServer.ClamAntiVirus;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.DKIM;
using Galranex.MailServer.DMARC;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.ModulesInterfaces;
using Galranex.MailServer.Spf;
using Galranex.MailServer.SmtpPlugins;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Webhooks;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using static Galranex.MailServer.Data.StatsManager;
using static Galranex.MailServer.SmtpPlugins.SmtpPluginsManager;

namespace Galranex.Smtp {
	public partial class SmtpProcessor : AbstractProcessor {

		/// <summary>
		/// Lines look like "[logStr 000042 time] msg": Id is zero-padded to six digits, so Id 42
		/// becomes 000042. Nothing is written unless LogSmtp is on.
		/// </summary>
		public override void WriteToLog(string msg) {
			if (ServerOptions.LogSmtp) {
				string WriteToLogString = String.Format(
				"[{0} {1:d6} {2}] {3}", logStr, Id, DateTime.Now.ToString(ServerOptions.LogDateTimeFormat), msg);
				base.WriteToLog(WriteToLogString);
			}
		}

		/// <summary>
		/// Calls base.WriteToLog directly rather than the override above, so the LogSmtp switch is
		/// bypassed and the line is always written.
		/// </summary>
		public override void ForceWriteToLog(string msg) {
			string WriteToLogString = String.Format(
			"[{0} {1:d6} {2}] {3}", logStr, Id, DateTime.Now.ToString(ServerOptions.LogDateTimeFormat), msg);
			base.WriteToLog(WriteToLogString);
		}

		bool DomainIsLocal(string domainName) {
			return DomainsAndGroups.GetDomainGroupByDomainName(ServerSettings.ConnectionString, domainName) != "";
		}

		bool AddressIsLocal(string address) {
			string domainName = StringUtils.PickDomain(address);
			return DomainIsLocal(domainName);
		}

		/// <summary>
		/// A non-local domain returns false before any distribution-list query is made.
		/// </summary>
		bool IsDistributionList(string address) {
			string domainName = StringUtils.PickDomain(address);
			string domainGroup = DomainsAndGroups.GetDomainGroupByDomainName(ServerSettings.ConnectionString, domainName);
			if (domainGroup == "") {
				return false;
			}
			return DistribLists.IsDistribList(ServerSettings.ConnectionString, address, domainGroup);
		}

		/// <summary>
		/// A record number of -1 is treated as not found.
		/// </summary>
		bool IsDistributionList(string userName, string domainGroup) {
			int cnt = DistribLists.GetDistribListRecNo(ServerSettings.ConnectionString, userName, domainGroup);
			return cnt != -1;
		}

		bool IsMailbag(string address) {
			string domainName = StringUtils.PickDomain(address);
			return IsMailbagDomain(domainName);
		}

		/// <summary>
		/// Resolves the name as a mailbag alias; a null or empty result means it is not a mailbag
		/// domain.
		/// </summary>
		bool IsMailbagDomain(string domainName) {
			string realDomainName = Mailbags.GetDomainByAlias(ServerSettings.ConnectionString, domainName);
			return !String.IsNullOrEmpty(realDomainName);
		}

		/// <summary>
		/// Unlike IsMailbagDomain, this requires a mailbag record keyed by the name itself rather
		/// than resolving an alias.
		/// </summary>
		bool IsMainMailbagDomain(string domainName) {
			MailbagRecord mailbagRec = Mailbags.GetMailbagRecord(ServerSettings.ConnectionString, domainName);
			return mailbagRec != null;
		}

		bool UserExists(string address) {
			string name = StringUtils.PickUserName(address);
			string domainName = StringUtils.PickDomain(address);
			string domainGroup = DomainsAndGroups.GetDomainGroupByDomainName(ServerSettings.ConnectionString, domainName);
			if (domainGroup == "") {
				return false;
			}
			string principalUserName = Users.GetPrincipalUserName(ServerSettings.ConnectionString, name, domainGroup, false);
			return !String.IsNullOrEmpty(principalUserName);
		}

		/// <summary>
		/// The trailing "@" test runs before the Enable check, so such an address is rejected even
		/// when verification is switched off. An empty domain passes without a DNS lookup.
		/// </summary>
		void VerifySenderDomain(string address, AddrVerificationRec addrVerificationRec) {
			if (address.EndsWith("@")) {
				throw new Exception("Email address has an invalid format");
			}
			if (!addrVerificationRec.Enable) {
				return;
			}
			if (isTrustedConnection) {
				ForceWriteToLog("Skipping domain name verification - trusted connection");
				return;
			}
			string domain = StringUtils.PickDomain(address);
			ForceWriteToLog("Verifying domain " + domain);
			if (domain != "") {
				if (DomainsAndGroups.GetDomainGroupByDomainName(ServerSettings.ConnectionString, domain) != "") {
					ForceWriteToLog("Domain is local. Skipping domain name verification.");
					return;
				}
				// Only this DNS failure bumps the address-verification counter; the format error
				// above does not.
				if (!Internet.Resolver.DomainExists(domain, ServerOptions.CurrentDnsServer)) {
					StatsManager.IncrementAddressVerification(ServerSettings.ConnectionString);
					throw new Exception($"Domain name of sender {domain} seems to be invalid");
				}
			}
		}

		/// <summary>
		/// Checks run in order: enabled, UseAddressVerification, trusted connection, blank sender,
		/// '=' in the address, local address, then remote verification. Each early return accepts
		/// the sender.
		/// </summary>
		void VerifyWithSenderServer(string mailFrom, AddrVerificationRec addrVerificationRec) {

			if (!addrVerificationRec.Enable) {
				return;
			}
			if (!UseAddressVerification())
				return;
			if (isTrustedConnection) {
				ForceWriteToLog("Skipping validation - trusted connection");
				return;
			}
			if (mailFrom == "") {
				if (addrVerificationRec.BlankIsOk) {
					return;
				}
				else {
					StatsManager.IncrementAddressVerification(ServerSettings.ConnectionString);
					throw new Exception("Blank addresses are not accepted");
				}
			}
			if (mailFrom.Contains("=")) {
				ForceWriteToLog("Skipping validation - contains an '=' symbol.");
				return;
			}
			// Local senders are checked against the database instead of over SMTP, and must be a
			// distribution list or an existing user.
			if (AddressIsLocal(mailFrom)) {
				if (IsDistributionList(mailFrom) || UserExists(mailFrom)) {
					ForceWriteToLog("Address verification of local address succeeded");
					return;
				}
				StatsManager.IncrementAddressVerification(ServerSettings.ConnectionString);
				throw new Exception($"Local address \"{mailFrom}\" is invalid");
			}
			// Every failure inside this block, including the invalid-result exception below and
			// any error from the checker, increments the counter once and is rethrown unchanged.
			try {
				ForceWriteToLog($"Verifying address {mailFrom} with exchangers");
				VerificationResult result = VerificationResult.NotVerified;
				// NotVerified from the cache means there is no usable entry, so the live check
				// below still runs.
				if (addrVerificationRec.CacheResults) {
					result = AddrVerificationCache.GetVerificationResult(ServerSettings.ConnectionString, mailFrom);
					if (result != VerificationResult.NotVerified)
						ForceWriteToLog("Found in cache. Result is " + result.ToString());
				}
				if (result == VerificationResult.NotVerified) {
					// With "Same as Incoming" (case-insensitive), the local endpoint address is
					// used, and a parse failure leaves IPAddress.Any. Otherwise a parsable
					// OutgoingIp is used, and anything else also falls back to Any.
					System.Net.IPAddress outgoingIpAddress = System.Net.IPAddress.Any;
					if (String.Compare(ServerOptions.OutgoingIp, "Same as Incoming", true) == 0) {
						try {
							outgoingIpAddress = System.Net.IPAddress.Parse(LocalPeer);
						}
						catch { }
					}
					else if (ValidIpAddress(ServerOptions.OutgoingIp)) {
						outgoingIpAddress = System.Net.IPAddress.Parse(ServerOptions.OutgoingIp);
					}
					AddressCheckerProcessor checker = new AddressCheckerProcessor(ServerOptions, ServerSettings, Id, outgoingIpAddress);
					if (ServerOptions.LogSmtp)
						checker.OnLogCommands += OnLogCommands;
					result = checker.CheckAddress(mailFrom, 20);
					// The expiry is CacheExpiry days from now; a value of 7 keeps the result for a
					// week.
					if (addrVerificationRec.CacheResults)
						AddrVerificationCache.UpdateRecord(ServerSettings.ConnectionString, mailFrom, result, DateTime.Now.AddDays(addrVerificationRec.CacheExpiry));
				}
				// && binds tighter than ||, so Invalid always rejects, while ErrorChecking rejects
				// only when OnErrorValid is false. Any other result is accepted.
				if (result == VerificationResult.Invalid || result == VerificationResult.ErrorChecking && !addrVerificationRec.OnErrorValid)
					throw new Exception($"Address of sender \"{mailFrom}\" appears to be invalid");
				ForceWriteToLog("Address is valid");
			}
			catch {
				StatsManager.IncrementAddressVerification(ServerSettings.ConnectionString);
				throw;
			}
		}

		/// <summary>
		/// Parse throws on malformed or null input, and that exception is caught and turned into
		/// false.
		/// </summary>
		bool ValidIpAddress(string ipAddress) {
			try {
				System.Net.IPAddress outgoingIpAddress = System.Net.IPAddress.Parse(ipAddress);
				return true;
			}
			catch {
				return false;
			}
		}

		/// <summary>
		/// countryCode is assigned before the error check, so it keeps whatever the lookup returned
		/// even on error. A lookup error only logs and lets the connection through.
		/// </summary>
		void VerifyWithGeoIP() {
			if (UseGeoIp()) {
				ForceWriteToLog("Performing country lookup for peer " + Peer);
				if (isTrustedConnection) {
					ForceWriteToLog("Trusted connection. Country lookup will be not performed");
					return;
				}
				if (ServerOptions.GeolocationAPIKey == "") {
					ForceWriteToLog("API key is not specified. Country lookup will be not performed.");
					return;
				}
				string errorDescription = "";
				countryCode = GeoIP.GetCountryCode(
					ServerSettings.ConnectionString,
					ServerOptions.GeolocationAPIKey,
					ServerOptions.GeolocationSecure,
					Peer,
					WriteToLog,
					ref errorDescription);
				if (errorDescription != "") {
					ForceWriteToLog("Geolocation lookup error: " + errorDescription);
					return;
				}
				ForceWriteToLog("Country code: " + countryCode);
				bool isCountryInList = GeoIP.Match(ServerOptions.CountryList, countryCode);
				// ExcludeCountries 0 treats CountryList as a block list and 1 as an allow list;
				// any other value applies no country filter.
				if (ServerOptions.ExcludeCountries == 0) { //Country list is black list
					if (isCountryInList) {
						ForceWriteToLog($"Mail from {countryCode} will be rejected");
						Galranex.MailServer.Data.StatsManager.IncrementGeoIp(ServerSettings.ConnectionString);
						throw new Exception($"This server does not accept connections from {countryCode}");
					}
				}
				else if (ServerOptions.ExcludeCountries == 1) { //Country list is white list
					if (!isCountryInList) {
						ForceWriteToLog($"Mail from {countryCode} will be rejected");
						Galranex.MailServer.Data.StatsManager.IncrementGeoIp(ServerSettings.ConnectionString);
						throw new Exception($"This server does not accept connections from {countryCode}");
					}
				}
			}
		}

		/// <summary>
		/// The quota is in megabytes and 0 means unlimited. usage &gt;&gt; 20 divides by 1,048,576
		/// with truncation: with quota 100, 104,857,599 bytes gives 99 (not exceeded) and
		/// 104,857,600 gives 100 (exceeded).
		/// </summary>
		bool QuotaExceeded(string userName, string domainGroup) {
			int quota = Galranex.MailServer.Data.Users.GetQuota(ServerSettings.ConnectionString, userName, domainGroup);
			if (quota == 0)
				return false;
			long usage = Galranex.MailServer.Data.Users.GetUsageForUser(ServerSettings.ConnectionString, userName, domainGroup);
			ForceWriteToLog($"Mailbox usage is {usage} bytes ({usage >> 20} mb)");
			return usage >> 20 >= quota;
		}

		/// <summary>
		/// Sums the usage of the group's principal users, skipping negative values, and compares it
		/// in whole megabytes like QuotaExceeded. A quota of zero or less means no limit.
		/// </summary>
		bool DomainQuotaExceeded(string domainGroup) {
			int quota = Galranex.MailServer.Data.DomainsAndGroups.GetQuotaForDomainGroup(ServerSettings.ConnectionString, domainGroup);
			if (quota > 0) {
				List<string> userList = Users.GetPrincipalUsers(ServerSettings.ConnectionString, domainGroup);
				long usage = 0;
				foreach (string userName in userList) {
					long userUsage = Users.GetUsageForUser(ServerSettings.ConnectionString, userName, domainGroup);
					if (userUsage > -1)
						usage += userUsage;
				}
				ForceWriteToLog($"Usage for domain group \"{domainGroup}\" is {usage >> 20} mb");
				return usage >> 20 >= quota;
			}
			return false;

		}

		/// <summary>
		/// A null or empty sender, or one starting with "mailer-daemon" (case-insensitive), is
		/// reported as a special case.
		/// </summary>
		bool IsGreylistingSpecialCase(string fromAddress) {
			if (String.IsNullOrEmpty(fromAddress))
				return true;
			if (fromAddress.ToLower().StartsWith("mailer-daemon"))
				return true;
			return false;
		}

		/// <summary>
		/// Every line except the last uses "220-" and the last uses "220 ", following SMTP
		/// multi-line replies: "Hi\r\nNo spam" sends "220-Hi" then "220 No spam". Only CRLF splits
		/// lines.
		/// </summary>
		void SendGreeting(string greeting) {
			string[] strOut = greeting.Split(new string[] { "\r\n" }, StringSplitOptions.None);
			for (int i = 0; i < strOut.Length; i++) {
				if (i < strOut.Length - 1) {
					SendLine("220-" + strOut[i]);
				}
				else {
					SendLine("220 " + strOut[i]);
				}
			}
		}

		bool MainServerOK(string mailbagDomain) {
			// Only the "Same as Incoming" setting changes the source address here; any other
			// OutgoingIp value leaves IPAddress.Any.
			System.Net.IPAddress outgoingIpAddress = System.Net.IPAddress.Any;
			if (String.Compare(ServerOptions.OutgoingIp, "Same as Incoming", true) == 0) {
				try {
					outgoingIpAddress = System.Net.IPAddress.Parse(LocalPeer);
				}
				catch { }
			}
			AddressCheckerProcessor checker = new AddressCheckerProcessor(ServerOptions, ServerSettings, Id, outgoingIpAddress);
			if (ServerOptions.LogSmtp)
				checker.OnLogCommands += OnLogCommands;
			MailbagRecord mailbagRec = Mailbags.GetMailbagRecord(ServerSettings.ConnectionString, mailbagDomain);
			// The configured MainServer takes priority. The exchanger lookup runs only when none
			// is set and CheckMainExchanger is on, and with no host the result is false.
			string hostname = "";
			if (mailbagRec.MainServer != "")
				hostname = mailbagRec.MainServer;
			if (hostname == "" && mailbagRec.CheckMainExchanger) {
				hostname = checker.GetMainExchanger(mailbagDomain);
			}
			if (hostname == "")
				return false;
			WriteToLog("Checking server " + hostname);
			return checker.ServerResponds(hostname, 10);
		}

		bool CannotBeRouted() {
			return false;
		}

		string GetVersionNumber() {
			Assembly assembly = Assembly.GetExecutingAssembly();
			AssemblyName assemblyName = assembly.GetName();
			return assemblyName.Version.ToString();
		}
	}
}
