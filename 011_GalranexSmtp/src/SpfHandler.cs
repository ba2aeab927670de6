/*
 * Evaluates a Sender Policy Framework policy. Given a client IP, a domain and a sender, check_host
 * fetches the domain's TXT records and joins the ones beginning with "v=spf1 " into one record. It
 * splits that record into mechanisms and modifiers and tests the mechanisms in order until one
 * matches, with the mechanism's prefix giving the result. With no match a redirect modifier is
 * followed, and a Fail result gets its explanation text from an exp modifier. Include and redirect
 * run a fresh SpfHandler that inherits the nesting counter, and macros in targets are expanded
 * from the sender, domain and IP stored by check_host. Most errors surface as exceptions that
 * check_host maps to None or PermError, with LastError describing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Galranex.MailServer.DKIM;
using Galranex.Internet;
using Galranex.MailServer.SettingsInterfaces;

namespace Galranex.Smtp
{
    /// <summary>
    /// Possible outcomes of an evaluation; ResultString gives each its lowercase name and
    /// GetResultString a longer description.
    /// </summary>
    public enum SpfResult
    {
        Neutral,
        Pass,
        Fail,
        SoftFail,
        None,
        TempError,
        PermError
    }

    /// <summary>
    /// Receives each progress message; SpfHandler calls it only through OnAddToLog, which may stay
    /// null to disable logging.
    /// </summary>
    public delegate void AddToLogDelegate(string msg);

    /// <summary>
    /// One instance evaluates one check at a time: check_host overwrites the ip, domain and sender
    /// fields that macros and mechanism checks read, which is why nested include and redirect
    /// evaluations build a new handler instead of reusing this one.
    /// </summary>
    public class SpfHandler
    {
        /// <summary>
        /// Number of include and redirect steps taken so far along this chain; it is passed to each
        /// nested handler, and reaching 10 stops further nesting.
        /// </summary>
        private int          loopBackCount = 0;
        private string       dnsServer     = "";
        private string       ipAddress     = "";
        private string       domain        = "";
        private string       sender        = "";
        private bool         useMXService  = false;
        /// <summary>
        /// Timeout in milliseconds; the constructor overwrites it.
        /// </summary>
        private int          dnsTimeout    = 2000;
        /// <summary>
        /// Stays null when the handler was built without options, so nested handlers also fall back
        /// to the defaults.
        /// </summary>
        private IServerOptions serverOptions;

        public          AddToLogDelegate    OnAddToLog  { get; set; } = null;
        /// <summary>
        /// Set by check_host to the reason for a None or PermError result, or to the exp
        /// explanation text (possibly empty) after a Fail; it is not cleared between calls.
        /// </summary>
        public          string         LastError      { get; private set; } = "";        
        /// <summary>
        /// Stack trace of the last exception caught in check_host.
        /// </summary>
        public          string          LastExceptionStack  { get; private set; } = "";

        private void AddToLog(string msg)
        {
            OnAddToLog?.Invoke( msg);
        }
        /// <summary>
        /// Returns the lowercase result keyword, e.g. SoftFail gives "softfail"; values outside the
        /// enum give "unknown".
        /// </summary>
        public static string ResultString(SpfResult spfResult)
        {
            switch(spfResult)
            {
                case SpfResult.Neutral:
                    return "neutral";
                case SpfResult.Pass:
                    return "pass";
                case SpfResult.Fail:
                    return "fail";
                case SpfResult.SoftFail:
                    return "softfail";
                case SpfResult.None:
                    return "none";
                case SpfResult.TempError:
                    return "temperror";
                case SpfResult.PermError:
                    return "permerror";
                default:
                    return "unknown";
            }
        }
        /// <summary>
        /// Looks up TXT records through the configured server, with the mx-service flag and
        /// millisecond timeout. A null list becomes an exception carrying the resolver's error
        /// text; check_host catches it and turns a "does not exist" message into None.
        /// </summary>
        private List<TXTRecord> GetTxtRecords(string domain)
        {
            AddToLog(string.Format("Retrieving TXT records for {0} using DNS server {1}", domain, dnsServer));
            bool isError = false;
            string error = "";
            List<TXTRecord> txtList = TXTResolver.GetTXTRecords(dnsServer, domain, useMXService, dnsTimeout, ref isError, ref error);
            if (txtList == null)
            {
                throw new Exception("Error retrieving SPF record: " + error);
            }
            return txtList;
        }

        public SpfHandler(IServerOptions serverOptions, int loopBackCount)
        {
            if (serverOptions == null)
            {
                this.dnsServer = "8.8.8.8";
                this.useMXService = true;
                this.dnsTimeout = 2000;
                this.loopBackCount = loopBackCount;
            }
            else
            {
                this.dnsServer = serverOptions.CurrentDnsServer;
                this.useMXService = serverOptions.UseMXService;
                this.dnsTimeout = 1000 * serverOptions.DnsTimeout;
                this.loopBackCount = loopBackCount;
                this.serverOptions = serverOptions;
            }
        }

        /// <summary>
        /// Returns the combined SPF text without its "v=spf1" prefix, or an empty string if none is
        /// published; unlike check_host it lets lookup exceptions reach the caller.
        /// </summary>
        public string GetSpfRecord( string domain)
        {
            List<TXTRecord> txtList = GetTxtRecords(domain);
            return PickSpfRecord(txtList);            
        }

        public SpfResult check_host(string ipAddress, string domain, string sender)
        {
            this.ipAddress = ipAddress;            
            this.domain = domain;
            if( domain.Length > 63)
            {
                this.LastError = string.Format("Domain name is longer than 63 characters. Will be not evaulated", domain);                
                return SpfResult.None;
            }
            this.sender = sender;
            int pos = sender.IndexOf('@');
            if(pos == -1)
            {
                this.sender = "postmaster@" + this.sender;
            }

            try
            {                
                List<TXTRecord> txtList = GetTxtRecords(domain);                
                string txtRecord = PickSpfRecord(txtList);
                if (txtRecord == "")
                {                                     
                    LastError = string.Format("Domain {0} does not have a SPF record", domain); 
                    return SpfResult.None;
                }
                // When the joined record ends with the domain and a trailing dot, the domain, the
                // dot and one more character before the domain are cut off; e.g. for domain
                // "a.com" the record "-all a.com." becomes "-all".
                if (txtRecord.ToLower().EndsWith(domain.ToLower() + "."))
                    txtRecord = txtRecord.Substring(0, txtRecord.Length - domain.Length - 2);
                return ProcessTxtRecord(txtRecord);                
            }
            catch(Exception ex)
            {
                // Exceptions raised anywhere below end here, including unknown mechanisms,
                // unbalanced macro braces, a non-numeric CIDR length and failed TXT lookups.
                // Messages mentioning "does not exist" or "ip6" (as raised by CheckIp6) give None;
                // every other one gives PermError.
                LastError = ex.Message;
                LastExceptionStack = ex.StackTrace;
           

                if ( LastError.Contains("does not exist"))
                {
                    LastError = string.Format("Domain name {0} does not exist", domain);
                    return SpfResult.None;
                }
                if ( LastError.Contains("ip6"))
                {                   
                    return SpfResult.None;
                }
                else
                    return SpfResult.PermError;
            }                 
        }
        /// <summary>
        /// Tests mechanisms left to right and stops at the first match, whose prefix gives the
        /// result; an include whose nested result is PermError also stops the loop. With no match
        /// the redirect modifier decides, and a Fail is explained via GetExplanation into
        /// LastError.
        /// </summary>
        private SpfResult ProcessTxtRecord(string txtRecord)
        {
            List<string> mechanisms = new List<string>();
            List<string> modifiers = new List<string>();
            SplitTxtRecord(txtRecord, ref mechanisms, ref modifiers);
            
            bool match = false;
            int i = 0;
            SpfResult result = SpfResult.None;
            while (i < mechanisms.Count && !match)
            {
                ProcessMechanism(mechanisms[i], ref result, ref match);
                i++;
            }
            if ( !match)
                result = ProcessRedirect(modifiers);

            if ( result == SpfResult.Fail)
                this.LastError = GetExplanation(modifiers);
            return result;
        }

        /// <summary>
        /// Uses the first modifier starting with "exp", macro-expands its value into a domain name
        /// and returns that name's first TXT record. A missing modifier, missing '=', empty name or
        /// lookup error yields an empty string and leaves the Fail result as it is.
        /// </summary>
        private string GetExplanation(List<string> modifiers)
        {
            string expLine = "";
            for(int i=0; i < modifiers.Count; i++)
            {
                if (modifiers[i].ToLower().StartsWith("exp"))
                {
                    expLine = modifiers[i];
                    break;
                }
            }
            if (expLine == "") return "";

            int pos = expLine.IndexOf("=");
            if (pos == -1) return "";
            string domain = MacroExpand(expLine.Substring(pos + 1));
            if (domain == "") return "";

            try
            {                
                Resolver resolver = new Resolver(this.dnsServer);
                List<TXTRecord> txtRecords = resolver.TXTResolve(domain);                
                if( txtRecords != null && txtRecords.Count > 0)
                {
                    return txtRecords[0].Record;
                }
                else return "";
            }
            catch
            {
                return "";
            }         
        }

        /// <summary>
        /// Only reached when no mechanism matched. The first "redirect" modifier's value is
        /// expanded and evaluated by a new handler with the same IP and sender; no redirect, an
        /// empty target, the tenth nesting step or any exception gives Neutral.
        /// </summary>
        private SpfResult ProcessRedirect(List<string> modifiers) 
        {
            string redirect = "";
            int i = 0;
            while( i < modifiers.Count && redirect == "")
            {
                if (modifiers[i].ToLower().StartsWith("redirect")) redirect = modifiers[i];
                i++;
            }
            if (redirect == "") return SpfResult.Neutral;
            int pos = redirect.IndexOf("=");
            if (pos == -1) return SpfResult.Neutral;
            string domain = MacroExpand(redirect.Substring(pos + 1));
            if (domain == "") return SpfResult.Neutral;
            try
            {
                // The counter increments before the check, so a handler created with 9 stops here
                // on its first redirect.
                loopBackCount++;                                
                if (loopBackCount == 10)
                    throw new Exception("Loopback error when processing \"REDIRECT\"");
                SpfHandler sh = new SpfHandler(this.serverOptions, loopBackCount);
                return sh.check_host(this.ipAddress, domain, this.sender);
            }
            catch
            {
                return SpfResult.Neutral;
            }
        }
        private void ProcessMechanism(string instruction, ref SpfResult result, ref bool match)
        {
            result = SpfResult.Neutral;
            char prefix;
            string mechanism;

            if (instruction.StartsWith("+") || instruction.StartsWith("-") || instruction.StartsWith("?") || instruction.StartsWith("~"))
            {
                prefix = instruction[0];
                mechanism = instruction.Substring(1).ToLower();
            }
            else
            {
                prefix = '+';
                mechanism = instruction.ToLower();
            }
            // A term without a suffix uses a full 32-bit prefix. The '/' is searched in the whole
            // term, so the length is split off before the ':' target is taken.
            int cidrLenth = 32;
            int pos = mechanism.IndexOf('/');
            if (pos > -1)
            {
                cidrLenth = Convert.ToInt32(mechanism.Substring(pos + 1));
                mechanism = mechanism.Substring(0, pos);
            }
            string targetName = "";
            // Mechanisms are already lowercased here, so the uppercase macro letters handled in
            // ProcessMacro are only reached through redirect and exp values.
            pos = mechanism.IndexOf(':');
            if (pos > -1)
                targetName = MacroExpand(mechanism.Substring(pos + 1));
            // An include matches when the nested evaluation passes, which gives this term's
            // qualifier, or when it is PermError, which is kept as is. Other nested results leave
            // match false, so the loop continues with the next term.
            if (mechanism.Length >= 7 && mechanism.Substring(0, 7) == "include")
            {
                loopBackCount++;                                
                if (loopBackCount == 10)
                {
                    result = SpfResult.PermError;
                    match = true;
                    return;
                }
                SpfHandler sh = new SpfHandler(this.serverOptions, loopBackCount);                
                result = sh.check_host(this.ipAddress, targetName, this.sender);
                if (result == SpfResult.Pass || result == SpfResult.PermError) match = true;
                if (result == SpfResult.Pass) result = MakeResult(prefix);
                return;
            }

            // "all" is compared whole before the prefix tests, because the "a" branch would
            // otherwise catch it. A term not matching any name throws, which check_host turns into
            // PermError.
            if (mechanism == "all")
                match = true;                       
            else if (mechanism.StartsWith("ptr"))
                match = CheckPtr(targetName);
            else if (mechanism.StartsWith("mx"))
                match = CheckMx(targetName, cidrLenth);
            else if (mechanism.StartsWith("a"))
                match = CheckA(targetName, cidrLenth);
            else if (mechanism.StartsWith("ip4"))
                match = CheckIp4(targetName, cidrLenth);
            else if (mechanism.StartsWith("ip6"))
                match = CheckIp6(targetName, cidrLenth);
            else if (mechanism.StartsWith("exists"))
                match = CheckExists(targetName);
            else
                throw new Exception("Unknown mechanism");            
            if (match)
                result = MakeResult(prefix);                       
        }

        /// <summary>
        /// Maps a qualifier to its result; the parser only passes the four qualifier characters, so
        /// the None fallback is not reached from ProcessMechanism.
        /// </summary>
        private SpfResult MakeResult(char prefix)
        {
            switch (prefix)
            {
                case '-':
                    return SpfResult.Fail;

                case '+':
                    return SpfResult.Pass;

                case '?':
                    return SpfResult.Neutral;

                case '~':
                    return SpfResult.SoftFail;
            }
            return SpfResult.None;
        }       

        /// <summary>
        /// Matches when the expanded name resolves through the system resolver (Dns.GetHostEntry),
        /// not the configured DNS server. An empty target falls back to the checked domain, and any
        /// lookup exception counts as no match.
        /// </summary>
        private bool CheckExists(string targetName)
        {
           if(targetName == "") targetName = domain;
            try
            {
                IPHostEntry ik = Dns.GetHostEntry(targetName);
                if( ik == null)                
                    return false;
                return true;                
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Always throws; the "ip6" text in the message makes check_host return None instead of
        /// PermError.
        /// </summary>
        private bool CheckIp6(string targetName, int cidrLength)
        {
            throw new Exception("ip6 mechanism is not supported");
        }

        private bool CheckIp4(string targetName, int cidrLength)
        {         
            string cidr = targetName + "/" + cidrLength.ToString();
           return CIDRProcessor.InRange( cidr, ipAddress);
        }

        /// <summary>
        /// The name "lan" bypasses DNS and matches any client address whose text begins with
        /// "192.168". Otherwise each address of the target, or of the checked domain, is tested
        /// with the same prefix length. Only socket errors count as no match; other exceptions
        /// reach check_host.
        /// </summary>
        private bool CheckA(string targetName, int cidrLength)
        {
            if( string.Compare( targetName,"lan", true) == 0)
            {
                if (ipAddress.StartsWith("192.168")) return true;
                else return false;
            }
            if (targetName == "") targetName = domain;
            IPHostEntry ik;
            try
            {
                ik = Dns.GetHostEntry(targetName);
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
            foreach (IPAddress address in ik.AddressList)
            {
                string cidr = address.ToString() + "/" + cidrLength.ToString();
                if (CIDRProcessor.InRange(cidr, ipAddress))
                    return true;
            }
            return false;          
        }       

        /// <summary>
        /// Resolves MX hosts through the configured DNS server, then each exchanger's addresses
        /// through the system resolver. A domain with no MX records is treated as its own
        /// exchanger. IPv4 addresses use the mechanism's prefix length, IPv6 ones a full 128 bits.
        /// A null MX list means no match, and an exchanger that fails to resolve is skipped.
        /// </summary>
        private bool CheckMx(string targetName, int cidrLength)
        {                        
            if (targetName == "") targetName = domain;
            Resolver resolver = new Resolver(dnsServer);
            List<MXRecord> mxList = resolver.MXResolveSmart(targetName, dnsTimeout);
            if( mxList != null)
            {                
                if (mxList.Count == 0)
                    mxList.Add(new MXRecord(10, targetName, 1234));
                for(int i=0; i < mxList.Count; i++)
                {
                    MXRecord mx = mxList[i];
                    IPHostEntry entry;
                    try
                    {
                        entry = Dns.GetHostEntry(mx.Exchanger);
                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                        continue;
                    }
                    foreach (IPAddress address in entry.AddressList)
                    {
                        string cidr = address.ToString() + "/" + (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? 128 : cidrLength).ToString();
                        if (CIDRProcessor.InRange(cidr, ipAddress))
                            return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Reverse-resolves the client address, then accepts the host name if it equals the target
        /// or ends with "." plus the target, ignoring case. e.g. "mail.example.com" against
        /// "example.com": the character before the last 11 is '.', so the name is cut to
        /// "example.com" and matches; "badexample.com" is not cut and fails.
        /// </summary>
        private bool CheckPtr(string targetName)
        {
            if (targetName == "") targetName = domain;
            IPHostEntry hostName;
            try
            {
                hostName = Dns.GetHostEntry(ipAddress);
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
            string hostname = hostName.HostName;
            if (hostname.Length > targetName.Length && hostname[hostname.Length - targetName.Length - 1] == '.')
                hostname = hostname.Substring(hostname.Length - targetName.Length);

            return (string.Compare(hostname, targetName, true) == 0);
        }

        /// <summary>
        /// Expands SPF macros in a target. The escapes %%, %_ and %- are rewritten first. Each
        /// "%{...}" block is then replaced by ProcessMacro, and the text between blocks is copied.
        /// A "%{" without a later "}" throws, which ends the evaluation as PermError.
        /// </summary>
        private string MacroExpand(string domainSpec)
        {
            string expandedSpec =      domainSpec;
            expandedSpec = expandedSpec.Replace("%%", "%");
            expandedSpec = expandedSpec.Replace("%_", " ");
            expandedSpec = expandedSpec.Replace("%-", "%20");
            bool finished = false;
            string result = "";
            do
            {
                int pos = expandedSpec.IndexOf("%{");
                if (pos > -1)
                {
                    result += expandedSpec.Substring(0, pos);
                    expandedSpec = expandedSpec.Substring(pos);
                    pos = expandedSpec.IndexOf("}");
                    if (pos == -1) throw new Exception("Unbalanced brackets");                    
                    string macro = expandedSpec.Substring(0, pos + 1);
                    expandedSpec = expandedSpec.Substring(pos + 1);
                    result += ProcessMacro(macro);
                }
                else
                    finished = true;
            } while (!finished);
            result += expandedSpec;
            return result;
        }

        /// <summary>
        /// macro is the whole "%{...}" block. The first letter picks the value: s sender, l local
        /// part, o sender domain, d checked domain, i and c client IP, v the constant "in-addr";
        /// uppercase forms go through UrlEscape. Letters after it are transformers, read left to
        /// right.
        /// </summary>
        private string ProcessMacro(string macro)
        {
            string result = "";
            string macroChars = macro.Substring(2, macro.Length - 3);
            if (macroChars.Length > 0)
            {
                string str = "";
                switch (macroChars[0])
                {
                    case 's':                       
                        str = this.sender;
                        break;

                    case 'S':                        
                        str = UrlEscape(this.sender);
                        break;

                    case 'l':                      
                        str = PickLocalPart(this.sender);
                        break;

                    case 'L':                        
                        str = UrlEscape(PickLocalPart(this.sender));
                        break;

                    case 'o':                        
                        str = PickDomain(this.sender);
                        break;

                    case 'O':                        
                        str = UrlEscape(PickDomain(this.sender));
                        break;

                    case 'd':                        
                        str = this.domain;
                        break;

                    case 'D':                       
                        str = UrlEscape(this.domain);
                        break;

                    case 'c':
                    case 'i':                      
                        str = ipAddress;
                        break;

                    case 'C':
                    case 'I':                        
                        str = UrlEscape(ipAddress);
                        break;

                    case 'V':
                    case 'v':                      
                        str = "in-addr";
                        break;

                    case 'R':
                    case 'T':
                    case 'r':
                    case 't':                        
                        str = "unknown";
                        break;

                    case 'H':
                    case 'P':
                    case 'h':
                    case 'p':                       
                        str = "deprecated";
                        break;
                    default:                        
                        str = "unknown";
                        break;
                }                
                // pos is one-based into macroChars, so starting at 2 skips the macro letter.
                // Digits set how many rightmost labels to keep, 'r' requests reversal, and any
                // delimiter character replaces '.' as the splitting character; a later delimiter
                // wins.
                int pos = 2;
                int trunkNumber = 0;
                char splittingChar = '.';
                bool reverse = false;
                while (pos <= macroChars.Length)
                {
                    string digits = "";
                    while (pos <= macroChars.Length && char.IsDigit(macroChars[pos - 1]))
                    {
                        digits += macroChars[pos - 1].ToString();
                        pos++;
                    }
                    if (digits != "")
                    {
                        // Steps back onto the last digit so the shared pos++ below lands on the
                        // next character.
                        pos--;
                        trunkNumber = Convert.ToInt32(digits);
                    }
                    else if (macroChars[pos - 1] == 'r')
                    {
                        reverse = true;
                    }
                    else if( InSpecialChars(macroChars[pos - 1]))
                    {
                        splittingChar = macroChars[pos - 1];
                    }                    
                    pos++;
                }
                if (splittingChar != '.')
                    str = str.Replace(splittingChar, '.');
                if (reverse)
                    str = Reverse(str);
                if (trunkNumber > 0)
                    str = Truncate(str, trunkNumber);
                result = str;
            }
            return result;
        }
        /// <summary>
        /// Keeps the rightmost digit dot-separated labels, e.g. "mail.example.com" with 2 gives
        /// "example.com"; a count above the label count keeps all of them.
        /// </summary>
        private string Truncate(string str, int digit)
        {
            string[] tokens = str.Split(new char[] { '.' });
            string result = ""; 
            if (digit > tokens.Length) digit = tokens.Length;
            for (int i = tokens.Length - digit; i < tokens.Length ; i++)
            {
                result += tokens[i];
                if (i != tokens.Length - 1)
                    result += ".";
            }
            return result;
        }
        private string Reverse(string str)
        {
            string[] tokens = str.Split(new char[] { '.' });
            string result = "";
            for (int i = tokens.Length - 1; i >= 0; i--)
            {
                result += tokens[i];
                if (i != 0)
                    result += ".";
            }
            return result;
        }
        private bool InSpecialChars(char ch)
        {
            return ch == '.' || ch == '-' || ch == '+' || ch == ',' || ch == '/' || ch == '_' || ch == '=';
        }
        /// <summary>
        /// Returns the part after the first '@', or an empty string when there is none.
        /// </summary>
        private string PickDomain(string address)
        {
            int pos = address.IndexOf('@');
            if (pos > -1) return address.Substring(pos + 1);
            return "";
        }

        private string PickLocalPart(string address)
        {
            //localpart: If the <sender>'s localpart is missing (e.g., <>,
            //postmaster@mail.example.com as sender) substitute both a local-part and separator to "postmaster".
            string localPart = "";
            int pos = address.IndexOf('@');
            if (pos > -1)
                localPart = address.Substring(0, pos);
            else
                localPart = address;
            if (localPart == "") return "postmaster";
            return localPart;
        }

        /// <summary>
        /// Returns its input unchanged, so uppercase macro letters expand to the same text as
        /// lowercase ones.
        /// </summary>
        private string UrlEscape(string str)
        {
            return str;
        }

        /// <summary>
        /// Splits on single spaces and skips the empty tokens left by repeated spaces. Any token
        /// containing '=' is a modifier (redirect, exp) and the rest are mechanisms, both kept in
        /// record order.
        /// </summary>
        private void SplitTxtRecord(string txtRecord, ref List<string> mechanisms, ref List<string> modifiers)
        {
            mechanisms.Clear();
            modifiers.Clear();
            string[] tokens = txtRecord.Split(new char[] { ' ' });
            foreach (string token in tokens)
            {
                if (token.Trim() != "")
                {
                    if (token.IndexOf('=') > -1)
                        modifiers.Add(token.Trim());
                    else
                        mechanisms.Add(token.Trim());
                }
            }
        }
        /// <summary>
        /// Joins every TXT record starting with "v=spf1 " (case-insensitive), keeping each from the
        /// space after the version, e.g. "v=spf1 mx -all" adds " mx -all". Line breaks become
        /// spaces and the result is trimmed; a null list or no SPF record gives an empty string,
        /// which check_host reports as None.
        /// </summary>
        private string PickSpfRecord(List<TXTRecord> txtList)
        {
            if (txtList != null)
            {
                StringBuilder txtRecord = new StringBuilder();
                foreach (TXTRecord txt in txtList)
                {
                    string record = txt.Record;
                    if (record.ToLower().StartsWith("v=spf1 "))
                        txtRecord.Append(record.Substring(6));
                }
                txtRecord.Replace("\r\n", " ");
                txtRecord.Replace('\r', ' ');
                txtRecord.Replace('\n', ' ');
                return txtRecord.ToString().Trim();
            }
            else return "";
        }        

        /// <summary>
        /// Human-readable description of a result; "&lt;ip&gt;" is left as literal text for the
        /// caller.
        /// </summary>
        public string GetResultString(SpfResult spfResult)
        {
            switch(spfResult)
            {
                case SpfResult.Neutral:
                    return "(?) Published data is explicitly inconclusive";
                    
                case SpfResult.Pass:
                    return "(+) The IP address <ip> is in the permitted set";
                    
                case SpfResult.Fail:
                    return "(-) The IP address <ip> is in the not permitted set";
                    
                case SpfResult.SoftFail:
                    return "(~) The IP address <ip> may be in the not permitted set";
                    
                case SpfResult.None:
                    return "No published data";
                    
                case SpfResult.TempError:
                    return "Transient error during DNS lookup or other processing";
                    
                case SpfResult.PermError:
                    return "Unrecoverable error during processing, such as an error in the record format";                    
                default:
                    return "Unknown SPF result";
            }
        }
    }
}
