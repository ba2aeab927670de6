/*
 * Checks whether a client IP address may send mail for a domain by fetching the domain's SPF TXT
 * record and walking its terms. check_host stores the IP, domain and sender in fields, joins the
 * TXT strings that carry the SPF version tag, and hands the text to ProcessTxtRecord.
 * ProcessTxtRecord splits the text into mechanisms and modifiers and tests the mechanisms in order
 * until one matches. include and redirect evaluate another domain in a fresh handler that carries
 * a depth counter, and nesting stops when the counter reaches 10. Domain specs pass through
 * MacroExpand, and failures raised below surface as exceptions that check_host turns into a result
 * code plus LastError.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using Galranex.Internet;
using System.Net.Sockets;

namespace Galranex.MailServer.Spf
{
    /// <summary>
    /// Receives each progress message the handler logs; in this class only GetTxtRecords emits one.
    /// </summary>
    public delegate void AddToLogDelegate(string msg);

    public class SpfHandler
    {
        #region Private data fields

        /// <summary>
        /// Nesting depth carried down a chain of include and redirect handlers: each such term
        /// increments it and hands the new value to the child handler, and reaching 10 stops
        /// further nesting.
        /// </summary>
        private int loopBackCount = 0;

        /// <summary>
        /// Server used for TXT and MX lookups; the a, ptr and exists checks and MX exchanger
        /// resolution go through System.Net.Dns instead and do not use it.
        /// </summary>
        private readonly string dnsServer = "8.8.8.8";
        /// <summary>
        /// Per-evaluation state written by check_host and read by the mechanism checks and by macro
        /// expansion instead of being passed as parameters.
        /// </summary>
        private string ipAddress = "";
        private string domain = "";
        private string sender = "";
        private readonly bool useMXService = false;
        private readonly int dnsTimeout = 2000;

        #endregion

        #region Public Properties

        /// <summary>
        /// Optional log sink; when it is null, messages are dropped.
        /// </summary>
        public AddToLogDelegate OnAddToLog { get; set; } = null;
        /// <summary>
        /// Set on errors inside check_host and, after a Fail, to the exp= explanation text
        /// (possibly empty); nothing resets it, so it can still hold a value from an earlier call.
        /// </summary>
        public string LastError { get; private set; } = "";
        public string LastExceptionStack { get; private set; } = "";

        #endregion

        #region Private methods

        private void AddToLog(string msg)
        {
            OnAddToLog?.Invoke(msg);
        }

        /// <summary>
        /// Maps a result to its lower-case keyword, e.g. SoftFail gives "softfail"; values outside
        /// the enum give "unknown".
        /// </summary>
        public static string ResultString(SpfResult spfResult)
        {
            switch (spfResult)
            {
                case SpfResult.Neutral: return "neutral";
                case SpfResult.Pass: return "pass";
                case SpfResult.Fail: return "fail";
                case SpfResult.SoftFail: return "softfail";
                case SpfResult.None: return "none";
                case SpfResult.TempError: return "temperror";
                case SpfResult.PermError: return "permerror";
                default: return "unknown";
            }
        }

        /// <summary>
        /// Fetches TXT records through TXTResolver with this handler's server, MX setting and
        /// timeout; a null list becomes an ApplicationException carrying the resolver's message,
        /// which check_host catches.
        /// </summary>
        private List<TXTRecord> GetTxtRecords(string domain)
        {
            AddToLog("Retrieving TXT records for " + domain + " using DNS server " + dnsServer);
            bool error = false;
            string errorMsg = "";
            List<TXTRecord> txtList = TXTResolver.GetTXTRecords(dnsServer, domain, useMXService, dnsTimeout, ref error, ref errorMsg);
            if (txtList == null)
            {
                throw new ApplicationException("Error retrieving SPF record: " + errorMsg);
            }
            return txtList;
        }

        /// <summary>
        /// Returns the joined SPF text without its version tag, or an empty string when no record
        /// carries the tag; lookup failures propagate as exceptions because nothing here catches
        /// them.
        /// </summary>
        public string GetSpfRecord(string domain)
        {
            List<TXTRecord> txtList = GetTxtRecords(domain);
            return PickSpfRecord(txtList);
        }

        /// <summary>
        /// The check method retrieves, parses and processes the SPF record.
        /// </summary>
        /// <param name="ipAddress">e.g. 192.168.0.10</param>
        /// <param name="domain">e.g. google.com</param>
        /// <param name="sender">e.g. someone@example.com</param>
        /// <returns>SpfResult code</returns>
        public SpfResult check_host(string ipAddress, string domain, string sender)
        {
            // The fields are set first because the checks and macros read them; domain and sender
            // must not be null, since Length and IndexOf run outside the try block.
            this.ipAddress = ipAddress;
            this.domain = domain;

            // Names over 63 characters end evaluation with None before any lookup.
            if (domain.Length > 63)
            {
                LastError = string.Format("Domain name is longer than 63 characters. Will be not evaulated");
                return SpfResult.None;
            }

            this.sender = sender;
            int at = sender.IndexOf('@');
            if (at == -1)
                this.sender = "postmaster@" + this.sender;

            try
            {
                List<TXTRecord> txtList = GetTxtRecords(domain);
                string record = PickSpfRecord(txtList);
                // PickSpfRecord returns empty when no TXT string begins with the version tag, and
                // that is reported as None.
                if (record == "")
                {
                    LastError = string.Format("Domain {0} does not have a SPF record", domain);
                    return SpfResult.None;
                }
                // A record ending in the domain plus a trailing dot loses that suffix and the one
                // character before it, e.g. "a mx example.com." for example.com becomes "a mx".
                if (record.ToLower().EndsWith(domain.ToLower() + "."))
                    record = record.Substring(0, record.Length - domain.Length - 2);

                return ProcessTxtRecord(record);
            }
            catch (Exception exp)
            {
                // Any exception from the lookup or from evaluating the record lands here, and its
                // message text decides the code returned.
                LastError = exp.Message;
                LastExceptionStack = exp.StackTrace;

                // A message mentioning a nonexistent domain maps to None, with LastError rewritten
                // to name the domain.
                if (LastError.Contains("does not exist"))
                {
                    LastError = string.Format("Domain name {0} does not exist", domain);
                    return SpfResult.None;
                }

                // A message mentioning ip6 also maps to None.
                if (LastError.Contains("ip6"))
                {
                    return SpfResult.None;
                }

                // Everything else is PermError, for example an unknown mechanism, a non-numeric
                // prefix length or a macro with no closing brace.
                return SpfResult.PermError;
            }
        }

        /// <summary>
        /// Process the SPF record
        /// </summary>
        /// <param name="txtRecord"></param>
        /// <returns></returns>
        private SpfResult ProcessTxtRecord(string txtRecord)
        {
            List<string> mechanisms = new List<string>();
            List<string> modifiers = new List<string>();

            SplitTxtRecord(txtRecord, ref mechanisms, ref modifiers);

            bool match = false;
            int mechanismCount = 0;

            SpfResult result = SpfResult.None;

            // Each ProcessMechanism call resets result to Neutral first, so a non-matching term
            // cannot carry its result into the next one.
            while (mechanismCount < mechanisms.Count && !match)
            {
                ProcessMechanism(mechanisms[mechanismCount], ref result, ref match);
                mechanismCount++;
            }

            // An unmatched record takes the redirect outcome even when an include returned
            // something else, because that value is overwritten here.
            if (!match)
            {
                result = ProcessRedirect(modifiers);
            }

            // Only a Fail triggers the exp lookup; its text, which is empty if the modifier is
            // missing or cannot be resolved, replaces LastError.
            if (result == SpfResult.Fail)
            {
                LastError = GetExplanation(modifiers);
            }

            return result;
        }

        /// <summary>
        /// Takes the first modifier whose name starts with exp, macro-expands the part after '=',
        /// and returns the first TXT string found at that name. A missing modifier, a missing '=',
        /// an empty expansion, no records or any exception all give an empty string.
        /// </summary>
        private string GetExplanation(List<string> modifiers)
        {
            string explanation = "";

            //stage 1 - find exp 
            for (int ii = 0; ii < modifiers.Count; ii++)
			{
                if (modifiers[ii].ToLower().StartsWith("exp"))
                {
                    explanation = modifiers[ii];
                    break;
                }
			}

            if (explanation == "")
                return "";

            int pos = explanation.IndexOf("=");
            if (pos == -1)
                return "";

            //stage 2 - resolve domain-spec
            string domainSpec = MacroExpand(explanation.Substring(pos + 1));

            if (domainSpec == "")
                return "";

            try
            {
                // Looks up the text with a Resolver on the handler's server rather than
                // TXTResolver, and the text it returns is not macro-expanded.
                Resolver resolver = new Resolver(dnsServer);
                List<TXTRecord> records = resolver.TXTResolve(domainSpec);
                if (records != null && records.Count > 0)
                    return records[0].Record;

                return "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Finds the first modifier starting with redirect, expands its target, and evaluates that
        /// domain in a fresh handler with the same IP and sender; the child's result becomes this
        /// record's result. Without a usable redirect, or if anything throws, including the depth
        /// limit, the result is Neutral.
        /// </summary>
        private SpfResult ProcessRedirect(List<string> modifiers)
        {
            string redirectSpec = "";
            int modifierCount = 0;
            while (modifierCount < modifiers.Count && redirectSpec == "")
            {
                if (modifiers[modifierCount].ToLower().StartsWith("redirect"))
                    redirectSpec = modifiers[modifierCount];
                modifierCount++;
            }
            if (redirectSpec == "")
                return SpfResult.Neutral;

            int pos = redirectSpec.IndexOf("=");
            if (pos == -1)
                return SpfResult.Neutral;

            string domain = MacroExpand(redirectSpec.Substring(pos + 1));
            if (domain == "")
                return SpfResult.Neutral;

            try
            {
                // The counter rises before the limit test, so a handler created with 9 throws on
                // its first redirect; the catch below turns that into Neutral.
                loopBackCount++;

                if (loopBackCount == 10)
                    throw new Exception("Loopback error when processing \"REDIRECT\"");

                // The child starts from the incremented count, so the depth keeps growing along
                // the chain.
                SpfHandler spfHandler = new SpfHandler(dnsServer, useMXService, dnsTimeout, loopBackCount);
                return spfHandler.check_host(ipAddress, domain, sender);
            }
            catch
            {
                return SpfResult.Neutral;
            }
        }

        private void ProcessMechanism(string instruction, ref SpfResult result, ref bool match)
        {
            //default
            result = SpfResult.Neutral;

            //find prefix
            char prefix;
            string mechanism;
            // A missing qualifier means '+'. The term is lower-cased here, so any macros inside it
            // reach ProcessMacro with lower-case letters.
            if (instruction.StartsWith("+") ||
                instruction.StartsWith("-") ||
                instruction.StartsWith("?") ||
                instruction.StartsWith("~"))
            {
                prefix = instruction[0];
                mechanism = instruction.Substring(1).ToLower();
            }
            else
            {
                prefix = '+';
                mechanism = instruction.ToLower();
            }

            int cidrLength = -1;
            int pos = mechanism.IndexOf('/');

            //find CIDR length if any
            if (pos > -1)
            {
                // Everything after the first '/' must be an integer; otherwise Convert.ToInt32
                // throws and the whole evaluation becomes PermError.
                cidrLength = Convert.ToInt32(mechanism.Substring(pos + 1));
                mechanism = mechanism.Substring(0, pos);
            }

            //find domain spec
            string targetName = "";
            // Only the first ':' separates the name from its domain spec, so for "ip6:2001:db8::"
            // the target keeps every later colon.
            pos = mechanism.IndexOf(':');
            if (pos > -1)
            {
                targetName = MacroExpand(mechanism.Substring(pos + 1));
            }

            // include evaluates the target domain in a fresh handler. Only a child Pass or
            // PermError counts as a match, and a Pass is then mapped through this term's
            // qualifier, so "-include:x" with a passing child gives Fail.
            if (mechanism.Length >= 7 && mechanism.Substring(0, 7) == "include")
            {
                loopBackCount++;
                // Reaching 10 stops the nesting with PermError, and setting match ends the loop in
                // ProcessTxtRecord.
                if (loopBackCount == 10)
                {
                    result = SpfResult.PermError;
                    match = true;
                }
                else
                {
                    SpfHandler spfHandler = new SpfHandler(dnsServer, useMXService, dnsTimeout, loopBackCount);
                    result = spfHandler.check_host(ipAddress, targetName, sender);
                    if (result == SpfResult.Pass || result == SpfResult.PermError)
                        match = true;
                    if (result == SpfResult.Pass)
                        result = MakeResult(prefix);
                }
            }
            else
            {
                // Because "all" is compared exactly before the StartsWith tests, it is never
                // handled as an a term.
                if (mechanism == "all")
                {
                    match = true;
                }
                else if (mechanism.StartsWith("ptr"))
                {
                    match = CheckPtr(targetName);
                }
                else if (mechanism.StartsWith("mx"))
                {
                    match = CheckMx(targetName, cidrLength);
                }
                else if (mechanism.StartsWith("a"))
                {
                    match = CheckA(targetName, cidrLength);
                }
                else if (mechanism.StartsWith("ip4"))
                {
                    match = CheckIp4(targetName, cidrLength);
                }
                else if (mechanism.StartsWith("ip6"))
                {
                    match = CheckIp6(targetName, cidrLength);
                }
                else if (mechanism.StartsWith("exists"))
                {
                    match = CheckExists(targetName);
                }
                else
                {
                    throw new Exception("Unknown mechanism");
                }

                //update result on successful match
                if (match)
                {
                    // Only a matched term maps its qualifier to a result; an unmatched term keeps
                    // the Neutral set at the start.
                    result = MakeResult(prefix);
                }
            }
        }

        /// <summary>
        /// Maps a qualifier to a result: '+' gives Pass, '-' Fail, '?' Neutral and '~' SoftFail;
        /// any other character gives None, though ProcessMechanism only passes these four.
        /// </summary>
        private SpfResult MakeResult(char prefix)
        {
            switch (prefix)
            {
                case '-': return SpfResult.Fail;
                case '+': return SpfResult.Pass;
                case '?': return SpfResult.Neutral;
                case '~': return SpfResult.SoftFail;
            }
            return SpfResult.None;
        }

        /// <summary>
        /// Matches when the system resolver returns an entry for the target, which is the current
        /// domain when the target is empty; any lookup exception counts as no match.
        /// </summary>
        private bool CheckExists(string targetName)
        {
            if (targetName == "")
            {
                targetName = domain;
            }

            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(targetName);
                return hostEntry != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True only for a parseable IPv6 client address; an unparseable address gives false, so
        /// CheckIp4 treats it as IPv4.
        /// </summary>
        private bool IsIpV6()
        {
            IPAddress ipAddr;
            if (IPAddress.TryParse(ipAddress, out ipAddr))
            {
                return ipAddr.AddressFamily == AddressFamily.InterNetworkV6;
            }

            return false;
        }

        /// <summary>
        /// Compares the client with "target/length", defaulting to /128 for a single address, and
        /// never matches an IPv4 client.
        /// </summary>
        private bool CheckIp6(string targetName, int cidrLength)
        {
            if (IsIpV6() == false)
                return false;

            if (cidrLength == -1)
                cidrLength = 128;

            string cidr = targetName + "/" + cidrLength.ToString();

            return (CIDRProcessor.InRangeIPv6(cidr, ipAddress));
        }

        private bool CheckIp4(string targetName, int cidrLength)
        {
            if (IsIpV6() == true)
                return false;

            if (cidrLength == -1)
                cidrLength = 32;

            string cidr = targetName + "/" + cidrLength.ToString();

            return (CIDRProcessor.InRange(cidr, ipAddress));
        }

        private bool CheckA(string targetName, int cidrLength)
        {
            //exception for broken lan records
            if (string.Compare(targetName, "lan", true) == 0)
            {
                if (targetName.StartsWith("192.168"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // An a term without a target checks the current domain.
            if (targetName == "")
            {
                targetName = domain;
            }

            IPAddress[] addresses;
            // A SocketException during resolution means no match; other exceptions propagate to
            // check_host.
            try
            {
                addresses = Dns.GetHostAddresses(targetName);
            }
            catch (SocketException)
            {
                return false;
            }

            foreach (IPAddress address in addresses)
            {
                int justCidr = cidrLength;
                if (justCidr == -1)
                {
                    justCidr = address.AddressFamily == AddressFamily.InterNetworkV6 ? 128 : 32;
                }

                string cidr = address.ToString() + "/" + justCidr.ToString();

                if (address.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    if (CIDRProcessor.InRangeIPv6(cidr, ipAddress))
                    {
                        return true;
                    }
                }
                else
                {
                    if (CIDRProcessor.InRange(cidr, ipAddress))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Looks up MX hosts for the target through Resolver.MXResolveSmart, resolves each
        /// exchanger through System.Net.Dns, and matches when the client falls in the range around
        /// any of them; a null MX list means no match.
        /// </summary>
        private bool CheckMx(string targetName, int cidrLength)
        {
            if (targetName == "")
            {
                targetName = domain;
            }

            if (cidrLength == -1)
            {
                cidrLength = 32;
            }

            Resolver resolver = new Resolver(dnsServer);

            List<MXRecord> mxRecords = resolver.MXResolveSmart(targetName, dnsTimeout);
            if (mxRecords != null)
            {
                // With no MX records, the target name itself is treated as the only exchanger.
                if (mxRecords.Count == 0)
                {
                    mxRecords.Add(new MXRecord(10, targetName, 1234));
                }

                for (int ii = 0; ii < mxRecords.Count; ii++)
                {
                    MXRecord record = mxRecords[ii];

                    IPAddress[] addresses;
                    try
                    {
                        addresses = Dns.GetHostAddresses(record.Exchanger);
                    }
                    catch (SocketException)
                    {
                        // An exchanger that fails to resolve is skipped rather than ending the
                        // check.
                        continue;
                    }
                    foreach (IPAddress address in addresses)
                    {
                        string cidr = address.ToString() + "/" + cidrLength.ToString();

                        // Address families must match the client's. IPv6 exchangers are always
                        // tested as /128 whatever length was given, while IPv4 ones use the given
                        // length, or 32 by default.
                        if (address.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            if (IsIpV6() && CIDRProcessor.InRangeIPv6(address.ToString() + "/128", ipAddress))
                            {
                                return true;
                            }
                        }
                        else if (!IsIpV6() && CIDRProcessor.InRange(cidr, ipAddress))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reverse-resolves the client IP and matches when the host name equals the target or ends
        /// with '.' plus the target, ignoring case. Example: target example.com matches
        /// mail.example.com but not badexample.com, where the character before the suffix is 'd'.
        /// </summary>
        private bool CheckPtr(string targetName)
        {
            if (targetName == "")
            {
                targetName = domain;
            }

            IPHostEntry hostEntry;
            try
            {
                hostEntry = Dns.GetHostEntry(ipAddress);
            }
            catch (SocketException)
            {
                return false;
            }

            string fullyQualifiedDomainName = hostEntry.HostName;
            string hostName = fullyQualifiedDomainName;

            // Drops leading characters until the name is no longer than the target, leaving the
            // suffix of that length; a shorter name stays whole and then fails the comparison.
            for (; fullyQualifiedDomainName.Length > targetName.Length; fullyQualifiedDomainName = fullyQualifiedDomainName.Substring(1)) ;

            return (string.Compare(fullyQualifiedDomainName, targetName, true) == 0) &&
                (hostName.Length == targetName.Length || hostName[hostName.Length - targetName.Length - 1] == '.');
        }

        private string MacroExpand(string domainSpec)
        {
            string ret = domainSpec;
            ret = ret.Replace("%%", "%");
            ret = ret.Replace("%_", " ");
            ret = ret.Replace("%-", "%20");

            bool finished = false;
            string expanded = "";

            do
            {
                int pos = ret.IndexOf("%{");
                if (pos > -1)
                {
                    expanded += ret.Substring(0, pos);
                    ret = ret.Substring(pos);

                    pos = ret.IndexOf("}");
                    if (pos == -1)
                        throw new Exception("Unbalanced brackets");

                    string macro = ret.Substring(0, pos + 1);
                    ret = ret.Substring(pos + 1);

                    expanded += ProcessMacro(macro);
                }
                else
                    finished = true;
            }
            while (!finished);
            // Text after the last macro is appended once the loop ends.
            expanded += ret;

            return expanded;
        }

        private string ProcessMacro(string macro)
        {
            string ret = "";

            // Strips the leading "%{" and the trailing "}", so "%{ir}" gives "ir".
            string details = macro.Substring(2, macro.Length - 3);

            if (details.Length > 0)
            {
                string replacement = "";
                switch (details[0])
                {
                    case 's': //sender-email-address
                        replacement = sender;
                        break;

                    case 'S': //sender-email-address-escaped
                        replacement = UrlEscape(sender);
                        break;

                    case 'l': //local-part-of-sender-email-address
                        replacement = PickLocalPart(sender);
                        break;

                    case 'L'://local-part-of-sender-email-address-escaped
                        replacement = UrlEscape(PickLocalPart(sender));
                        break;

                    case 'o': // domian-part-of-sender-email-address
                        replacement = PickDomain(sender);
                        break;

                    case 'O'://domian-part-of-sender-email-address-escape
                        replacement = UrlEscape(PickDomain(sender));
                        break;

                    case 'd': //current-domian
                        replacement = domain;
                        break;

                    case 'D': //escaped-current-domian
                        replacement = UrlEscape(domain);
                        break;

                    case 'c':
                    case 'i': //ip-address
                        replacement = ipAddress;
                        break;

                    case 'C':
                    case 'I': //escaped-ip-address
                        replacement = UrlEscape(ipAddress);
                        break;

                    case 'V':
                    case 'v':
                        replacement = "in-addr";
                        break;

                    case 'R':
                    case 'T':
                    case 'r':
                    case 't':
                        replacement = "unknown";
                        break;

                    case 'H':
                    case 'P':
                    case 'h':
                    case 'p':
                        replacement = "deprecated";
                        break;

                    default:
                        replacement = "unknown";
                        break;
                }

                // pos is 1-based into details and starts past the letter, so details[pos - 1] is
                // the character being examined.
                int pos = 2;

                int integer = 0;
                char splitter = '.';
                bool reverse = false;

                while (pos <= details.Length)
                {
                    string digits = "";
                    while (pos <= details.Length && char.IsDigit(details[pos - 1]))
                    {
                        digits += details[pos - 1];
                        pos++;
                    }

                    if (digits != "")
                    {
                        // After a digit run pos already points past it; stepping back cancels the
                        // pos++ below, so the next character is not skipped.
                        pos--;
                        integer = Convert.ToInt32(digits);
                    }
                    else if (details[pos - 1] == 'r')
                    {
                        reverse = true;
                    }
                    else if (InSpecialChars(details[pos - 1]))
                    {
                        // Only the last delimiter character seen is kept.
                        splitter = details[pos - 1];
                    }

                    pos++;
                }

                if (splitter != '.')
                    replacement = replacement.Replace(splitter, '.');

                if (reverse)
                    replacement = Reverse(replacement);

                // A count of 0, or no count at all, keeps every label.
                if (integer > 0)
                    replacement = Truncate(replacement, integer);

                ret = replacement;
            }

            return ret;
        }

        /// <summary>
        /// Keeps the rightmost digit dot-separated labels, capped at the label count, e.g.
        /// ("a.b.c", 2) gives "b.c" and ("a.b", 5) gives "a.b".
        /// </summary>
        private string Truncate(string str, int digit)
        {
            string[] fields = str.Split(new char[] { '.' });
            string ret = "";
            if (digit > fields.Length)
                digit = fields.Length;
            for (int ii = fields.Length - digit; ii < fields.Length; ii++)
            {
                ret += fields[ii];
                if (ii != fields.Length - 1)
                    ret += ".";
            }
            return ret;
        }

        /// <summary>
        /// Reverses the order of dot-separated labels, e.g. "a.b.c" becomes "c.b.a"; a string
        /// without dots comes back unchanged.
        /// </summary>
        private string Reverse(string str)
        {
            string[] fields = str.Split(new char[] { '.' });
            string ret = "";
            for (int ii = fields.Length - 1; ii >= 0; ii--)
            {
                ret += fields[ii];
                if (ii != 0)
                    ret += ".";
            }
            return ret;
        }

        /// <summary>
        /// Delimiter characters accepted after a macro letter.
        /// </summary>
        private bool InSpecialChars(char ch)
        {
            return ((ch == '.' || ch == '-' || ch == '+' || ch == ',' || ch == '/' || ch == '_' || ch == '='));
        }

        /// <summary>
        /// Returns the text after the first '@', or empty when there is none.
        /// </summary>
        private string PickDomain(string address)
        {
            int pos = address.IndexOf('@');
            if (pos > -1)
                return address.Substring(pos + 1);
            else
                return "";
        }

        private string PickLocalPart(string address)
        {
            string ret = "";
            int pos = address.IndexOf('@');

            if (pos > -1)
                ret = address.Substring(0, pos);
            else
                ret = address;

            if (ret == "")
                return "postmaster";
            else return ret;
        }

        private string UrlEscape(string str)
        {
            return str;
        }

        /// <summary>
        /// Splits on single spaces, ignores empty tokens, and files each token containing '=' as a
        /// modifier and the rest as mechanisms, keeping their order. Example: "mx
        /// redirect=_spf.example.org -all" gives mechanisms mx and -all and one modifier.
        /// </summary>
        private void SplitTxtRecord(string txtRecord, ref List<string> mechanisms, ref List<string> modifiers)
        {
            mechanisms.Clear();
            modifiers.Clear();

            string[] fields = txtRecord.Split(new char[] { ' ' });

            foreach (string field in fields)
            {
                if (field.Trim() != "")
                {
                    if (field.IndexOf('=') > -1)
                        modifiers.Add(field.Trim());
                    else
                        mechanisms.Add(field.Trim());
                }
            }
        }

        /// <summary>
        /// Turns lone LF into CRLF while leaving existing CRLF intact, by parking each CRLF under a
        /// placeholder during the second replacement; text that already contains the placeholder
        /// also ends up as CRLF.
        /// </summary>
        public static string NormalizeText(string str)
        {
            string ret = str.Replace("\r\n", "**88**");
            ret = ret.Replace("\n", "\r\n");
            return ret.Replace("**88**", "\r\n");
        }

        /// <summary>
        /// Joins every TXT string that starts with "v=spf1 " in any case, dropping the
        /// six-character tag but keeping the space after it so joined records stay separated. It
        /// then turns line breaks into spaces and trims. Example: "v=spf1 a -all" yields "a -all".
        /// A null list or no matching string gives an empty string.
        /// </summary>
        private string PickSpfRecord(List<TXTRecord> txtList)
        {
            if (txtList != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (TXTRecord record in txtList)
                {
                    string str = record.Record;
                    if (str.ToLower().StartsWith("v=spf1 "))
                        sb.Append(str.Substring(6));
                }
                sb.Replace("\r\n", " ");
                sb.Replace('\r', ' ');
                sb.Replace('\n', ' ');
                return NormalizeText(sb.ToString()).Trim();
            }
            else return "";
        }

        #endregion

        /// <summary>
        /// Describes a result in words; the "&lt;ip&gt;" placeholder is returned as literal text.
        /// </summary>
        public string GetResultString(SpfResult spfResult)
        {
            switch (spfResult)
            {
                case SpfResult.Neutral: return "(?) Published data is explicitly inconclusive";
                case SpfResult.Pass: return "(+) The IP address <ip> is in the permitted set";
                case SpfResult.Fail: return "(-) The IP address <ip> is in the not permitted set";
                case SpfResult.SoftFail: return "(~) The IP address <ip> may be in the not permitted set";
                case SpfResult.None: return "No published data";
                case SpfResult.TempError: return "Transient error during DNS lookup or other processing";
                case SpfResult.PermError: return "Unrecoverable error during processing, such as an error in the record format";
                default: return "Unknown SPF result";
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="dnsServer"></param>
        public SpfHandler(string dnsServer, bool useMXService, int dnsTimeOut, int loopBackCount)
        {
            // Sets the lookup settings used by this handler and by every child it creates, plus
            // the starting depth, which include and redirect set to their incremented count.
            this.dnsServer = dnsServer;
            this.useMXService = useMXService;
            this.dnsTimeout = dnsTimeOut;
            this.loopBackCount = loopBackCount;
        }

        /// <summary>
        /// Keeps the field defaults for DNS server, MX setting and timeout, and sets only the
        /// starting depth.
        /// </summary>
        public SpfHandler(int loopBackCount)
        {
            this.loopBackCount = loopBackCount;
        }
    }
}
