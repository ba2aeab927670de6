/*
 * Rewrites an incoming message's header block before it is stored or relayed, and sets up the SMTP
 * processor for each connection. PreProcess splits msgData into header and body lines and rejects
 * looping mail by counting Received headers. It then adds or replaces trace, identification and
 * diagnostic headers through the small list helpers below, which match names by lowercase prefix.
 * Most added headers go just above the first DomainKey-Signature line, or are appended when there
 * is none. SmtpServer creates an SmtpConnectionsProcessor, which builds a new SmtpProcessor with
 * the same configuration for each connection, and RunService then runs the session and logs any
 * failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Threading;
using Galranex.AbstractServices;
using Galranex.Imap;
using Galranex.Internet;
using Galranex.MailServer.ClamAntiVirus;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.DKIM;
using Galranex.MailServer.DMARC;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Webhooks;
using Galranex.Plugins;
using IpListFile = Galranex.MailServer.Data.IpListFile;
using ProcessUtils = Galranex.MailServer.Utils.ProcessUtils;
using SpfRecord = Galranex.MailServer.Spf.SpfRecord;
using StringUtils = Galranex.MailServer.Utils.StringUtils;

namespace Galranex.Smtp {
    public enum DMARCResult { None, Pass, Fail };
    public enum DKIMResult { None, Pass, Fail, PermError, Neutral };

    public enum FilterResult {
        Rejected,
        SoftRejected,
        Accepted
    }

    /// <summary>
    /// Pairs a filter verdict with the text that goes with it.
    /// </summary>
    public struct FilterResultRecord {
        public FilterResult Result;
        public string Message;
    }

    public partial class SmtpProcessor : AbstractProcessor {
        /// <summary>
        /// Counts lines starting with "received:" in any case; folded continuation lines never
        /// match because they begin with whitespace.
        /// </summary>
        private int CountReceivedHeaders(List<string> headers) {
            int r = 0;
            foreach (string h in headers) {
                if (h.ToLower().StartsWith("received:")) r++;
            }
            return r;
        }

        /// <summary>
        /// Builds the final message text from msgData. Headers are edited as a list and empty
        /// header entries are dropped, then one blank line and the body lines follow, each ended by
        /// CRLF. msgId, returnPath and fromAddress are set as side outputs, mailFrom may be
        /// replaced, and more than 100 Received headers throws.
        /// </summary>
        private StringBuilder PreProcess(List<string> rcptTo, ref string msgId, ref string returnPath, ref string fromAddress) {
            int MaxReceives = 100;
            List<string> headers = new List<string>();
            List<string> bodyList = new List<string>();
            SplitMessage(msgData.ToString(), ref headers, ref bodyList);
            // The count runs before this server's own Received header is added, so exactly 100
            // existing headers still pass and 101 fail.
            if (CountReceivedHeaders(headers) > MaxReceives) throw new Exception($"Too many \"RECEIVED\" headers (Over {MaxReceives}). Loop suspected...");
            // Inserted at position 0 so the newest hop is on top.
            headers.Insert(0, MakeReceivedHeader(heloParameter, esmtp, rcptTo));
            if (!AnyItemBeginsWith(headers, "date:")) headers.Add("Date: " + MimeUtils.DateTimeToRfc822DateTime(DateTime.Now));
            if (!AnyItemBeginsWith(headers, "message-id:")) {
                msgId = StringUtils.GenerateMessageId(localHost);
                headers.Add("Message-ID: " + msgId);
            } else {
                msgId = GetHeaderValue(headers, "message-id:");
                // A Message-ID rejected by BadMessageIdHandler is swapped for a generated one at
                // the same position through AddOrReplaceHeader.
                if (BadMessageIdHandler.BadMessageId(msgId)) {
                    msgId = StringUtils.GenerateMessageId(localHost);
                    AddOrReplaceHeader(headers, "message-id", msgId);
                }
            }
            // Insert position for the headers below: the first DomainKey-Signature line, or -1 to
            // append. Each insert at the same index pushes earlier inserts down, so they end up in
            // reverse order. For example, X-Envelope-From, then To a, then To b inserted at index
            // 3 give b, a, From.
            int l = GetDomainKeysIndex(headers);
            if (spfString != "" && !AnyItemBeginsWith(headers, "received-spf:")) AddToHeaders(headers, l, "Received-SPF: " + spfString);
            // Envelope headers are written only for unauthenticated sessions; authenticated
            // sessions get X-Authenticated-User instead when that option is on.
            if (ServerOptions.XEnvelope && authUser == "") {
                int index = l;
                AddToHeaders(headers, index, "X-Envelope-From: " + mailFrom);
                foreach (string recipient in rcptTo) {
                    AddToHeaders(headers, index, "X-Envelope-To: " + recipient);
                }
            }
            if (ServerOptions.XAuthenticatedUser && authUser != "") {
                int index = l;
                AddToHeaders(headers, index, "X-Authenticated-User: " + authUser);
            }
            if (ServerOptions.IncludeXFromIPHeader && !AnyItemBeginsWith(headers, "x-fromip:")) {
                AddToHeaders(headers, l, "X-FromIP: " + Peer);
            }
            if (ServerOptions.IncludeFromCountryHeader && !AnyItemBeginsWith(headers, "x-fromcountry")) {
                // An empty or "--" code means no country is known yet, so it is looked up by peer
                // address. On a lookup error the header is left out and only the error is logged.
                if (countryCode == "" || countryCode == "--") {
                    string errStr = "";
                    countryCode = GeoIP.GetCountryCode(ServerSettings.ConnectionString, ServerOptions.GeolocationAPIKey,
                        ServerOptions.GeolocationSecure, Peer, WriteToLog, ref errStr);
                    if (errStr == "") AddToHeaders(headers, l, "X-FromCountry: " + countryCode);
                    else ForceWriteToLog("Error getting country code: " + errStr);
                } else {
                    AddToHeaders(headers, l, "X-FromCountry: " + countryCode);
                }
            }
            if (AbuseSettings.Enabled) {
                // Appended at the end rather than at the DomainKey position; the value stays -1 if
                // no abuse check stored a score.
                headers.Add($"X-AbuseIPDB-ConfidenceScore: {abuseConfidenceScore}");
            }
            foreach (string s in spamDescriptions) {
                AddToHeaders(headers, l, "X-Spam-Description:  " + s);
            }
            if (IsSecure) {
                AddToHeaders(headers, l, "X-UsingSSL: Yes");
            }
            // Parsed after all additions, so the From header of the rewritten block is used.
            fromAddress = GetFromAddress(headers);
            // When the logos-data.rec marker file exists in the program folder, a non-empty From
            // address replaces both the Return-Path header and the envelope sender.
            if (IsLogosData()) {
                ForceWriteToLog("**Logos data file found");
                ForceWriteToLog("**From address: " + fromAddress);
                if (fromAddress != "") {
                    ForceWriteToLog("**Adding or replacing header Return-Path");
                    AddOrReplaceHeader(headers, "Return-Path", fromAddress);
                }

                if (fromAddress != "") {
                    ForceWriteToLog("Replacing MAIL FROM by " + fromAddress);
                    mailFrom = fromAddress;
                } else {
                    ForceWriteToLog("Cannot pick up FROM address...");
                }
            }

            // Read after the logos branch, so a replaced Return-Path is the value returned.
            returnPath = GetHeaderValue(headers, "return-path:");
            // Priority rules process //
            if (TpOptions != null && TpOptions.Use) {
                string pheader = TpOptions.PriorityHeader;
                bool hasPriorityHeader = pheader != "" && AnyItemBeginsWith(headers, pheader.ToLower() + ":");
                if (!hasPriorityHeader) {
                    int priority = -2;
                    // -2 means no rule applied. Any other value adds the header as name:value with
                    // no space, and a non-empty new subject replaces Subject.
                    TPPriorities.GetPriorityAndNewSubject(GetSubject(msgData.ToString()), this.ServerSettings.ProgramPath, out priority, out string newSubject);
                    if (priority != -2) {
                        headers.Add($"{pheader}:{priority}");
                        if (!string.IsNullOrEmpty(newSubject)) AddOrReplaceHeader(headers, "Subject", newSubject);
                        ForceWriteToLog("Appending priority header according to rule to " + priority);
                    }
                }
            }

            // Blank header entries are skipped so that no early empty line ends the header block.
            StringBuilder hs = new StringBuilder();
            foreach (string s1 in headers) {
                if (s1 != "") hs.Append(s1).Append("\r\n");
            }

            hs.Append("\r\n");
            foreach (string s1 in bodyList) {
                hs.Append(s1).Append("\r\n");
            }

            return hs;
        }

        /// <summary>
        /// Rebuilds the header lines into one block and parses it with MimeMessage to get the bare
        /// email of the From header; the body plays no part.
        /// </summary>
        private string GetFromAddress(List<string> headers) {
            StringBuilder sb = new StringBuilder();
            foreach (string s in headers) {
                sb.AppendLine(s);
            }

            MimeMessage msg = new MimeMessage();
            msg.Content.ReadOnlyHeaders = true;
            msg.Read(new StringReader(sb.ToString()));
            return msg.From.Email;
        }

        /// <summary>
        /// Only the file's presence matters; its contents are not read.
        /// </summary>
        private bool IsLogosData() {
            string fp = this.ServerSettings.ProgramPath + "logos-data.rec";
            return File.Exists(fp);
        }

        /// <summary>
        /// -1 means append; any other value inserts before that position.
        /// </summary>
        private void AddToHeaders(List<string> headers, int index, string header) {
            if (index == -1) headers.Add(header);
            else headers.Insert(index, header);
        }

        /// <summary>
        /// Replaces the first header whose name starts with itemName in any case, keeping its
        /// position; if none exists, the new header is appended.
        /// </summary>
        private void AddOrReplaceHeader(List<string> headers, string itemName, string itemValue) {
            int index = GetHeaderIndex(headers, itemName);
            if (index > -1) {
                ForceWriteToLog("**Removing old header " + itemName);
                ForceWriteToLog("**Old header is " + headers[index]);
                RemoveHeader(headers, index);
            } else ForceWriteToLog("**Original header " + itemName + "not found");

            ForceWriteToLog("**Adding header " + itemName + " - " + itemValue);
            // After removal, index points at the line that followed the old header, so the new
            // header takes its place.
            AddToHeaders(headers, index, itemName + ": " + itemValue);
        }

        private int GetDomainKeysIndex(List<string> headers) {
            for (int i = 0; i < headers.Count; i++) {
                string header = headers[i];
                if (header.ToLower().StartsWith("domainkey-signature")) return i;
            }

            return -1;
        }

        /// <summary>
        /// itemName must be lowercase, because only the header is lowercased before the prefix
        /// test.
        /// </summary>
        private bool AnyItemBeginsWith(List<string> headers, string itemName) {
            foreach (string s in headers) {
                if (s.ToLower().StartsWith(itemName)) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the trimmed text after the prefix on the first matching line. For example,
        /// "message-id:" on "Message-ID: &lt;x@y&gt;" gives "&lt;x@y&gt;". Folded continuation
        /// lines are not included, itemName must be lowercase, and no match gives an empty string.
        /// </summary>
        private string GetHeaderValue(List<string> headers, string itemName) {
            foreach (string s in headers) {
                if (s.ToLower().StartsWith(itemName)) {
                    string result = s.Substring(itemName.Length);
                    return result.Trim();
                }
            }

            return "";
        }

        /// <summary>
        /// Lowercases both sides, so mixed-case names such as "Return-Path" match.
        /// </summary>
        private int GetHeaderIndex(List<string> headers, string itemName) {
            for (int i = 0; i < headers.Count; i++) {
                if (headers[i].ToLower().StartsWith(itemName.ToLower())) return i;
            }

            return -1;
        }

        /// <summary>
        /// Removes the header line and every following line that starts with a space or tab, since
        /// those are folded parts of the same header.
        /// </summary>
        private void RemoveHeader(List<string> headers, int index) {
            headers.RemoveAt(index);
            while (index < headers.Count &&
                   (headers[index].StartsWith(" ") || headers[index].StartsWith("\t"))) headers.RemoveAt(index);
        }

        /// <summary>
        /// Each call reads the user record from the database again.
        /// </summary>
        private bool UserDisabled(int userId) {
            UserRecord ur = Users.GetUserRecord(ServerSettings.ConnectionString, userId);
            return ur.Disabled;
        }

        private bool NoSmtpAccess(int userId) {
            UserRecord ur = Users.GetUserRecord(ServerSettings.ConnectionString, userId);
            return ur.NoSmtp;
        }

        private string PickAddress(string argument) {
            string s = argument;
            int i = s.IndexOf('<');
            if (i > -1) {
                s = s.Substring(i);
                int j = s.IndexOf('>');
                if (j == -1) throw new SyntaxErrorException("Unbalanced angle brackets");
                s = s.Substring(1, j - 1);
                return s.Trim();
            } else return s.Trim();
        }

        private AfterConnectDelegate afterConnect = null;
        private AfterMailFromDelegate afterMailFrom = null;
        private AfterRcptToDelegate afterRcptTo = null;
        private PostProcessDelegate postProcess = null;
        private readonly TextFilters textFilters = new TextFilters();
        private readonly AttFilters attFilters = new AttFilters();
        private readonly ImapServer ImapServer = null;
        private readonly ImapServer SecureImapServer = null;
        private readonly ITpOptions TpOptions = null;
        private readonly IpListFile IpListFile = null;
        private readonly bool Secondary = false;
        /// <summary>
        /// -1 until an abuse check stores a score; written into the X-AbuseIPDB-ConfidenceScore
        /// header.
        /// </summary>
        private int abuseConfidenceScore = -1;
        private string authUser = "";
        private int userId = -1;
        private string mailFrom = "null";
        private bool greylist = false;
        private readonly DsnRecipientList rcptTo = new DsnRecipientList();
        private List<string> rcptToList = new List<string>();
        private StringBuilder msgData = new StringBuilder();
        private bool containsLocals = false;
        private bool containsExternals = false;
        private bool noDirectLocalDelivery = false;
        private bool isSpam = false;
        private bool useJunkFolder = false;
        private string envIdParameter = "";
        private string retParameter = "FULL";
        /// <summary>
        /// Text used in the authentication results when no SPF or DKIM check has run.
        /// </summary>
        private string spfResultForAuthResultHeader = "spf=none (no checking performed);";
        private string dkimResultForAuthResultHeader = "dkim=none (no checking performed)";
        private string dmarcResultForAuthResultHeader = "";
        private bool glException = false;
        UserRecord userRecord = null;
        readonly List<string> spamDescriptions = new List<string>();
        private string heloParameter = "";
        private bool esmtp = false;
        private string spfString = "";
        private bool pipelining = false;
        readonly StringBuilder outPipe = new StringBuilder();
        StringReader inPipe = null;
        bool allensFilters = false;
        bool authenticating = false;
        string localHost = "";
        DomainGroupRecord domainGroupRecord = null;
        AddrVerificationRec addrVerificationRec = null;
        GreylistingSettings greylistingSettings = null;

        /// <summary>
        /// Copies configuration and the TLS version flags from the options, then loads the text and
        /// attachment filters synchronously, blocking until both finish. The log tag is SSM2 or
        /// SMT2 for a secondary server and SSMT or SMTP for a primary one, chosen by whether the
        /// connection is secure.
        /// </summary>
        public SmtpProcessor(IServerSettings serverSettings, IServerOptions serverOptions, ITpOptions tpOptions,
            bool secondary, AbstractServer server, ImapServer imapServer, ImapServer secureImapServer, IpListFile ipListFile, bool isSecure) {
            this.ServerSettings = serverSettings;
            this.ServerOptions = serverOptions;
            this.Secondary = secondary;
            this.Timeout = serverOptions.SmtpPopTimeout;
            this.SmtpReceiveMethod = serverOptions.SmtpReceiveMethod;
            this.Server = server;
            this.ImapServer = imapServer;
            this.SecureImapServer = secureImapServer;
            this.TpOptions = tpOptions;
            this.IpListFile = ipListFile;
            this.IsSecure = isSecure;
            Tls1 = serverOptions.InTls1;
            Tls11 = serverOptions.InTls11;
            Tls12 = serverOptions.InTls12;
            Tls13 = serverOptions.InTls13;
            this.AbuseSettings = new Galranex.MailServer.AbuseIPDB.AbuseIPDBSettings(ServerSettings.ConnectionString);
            textFilters.LoadAsync(serverSettings.ConnectionString).Wait();
            attFilters.LoadAsync(serverSettings.ConnectionString).Wait();
            if (Secondary) {
                if(IsSecure)
                {
                    logStr = "SSM2";
                }
                else
                {
                    logStr = "SMT2";
                }
                
            } else
            {
                if (IsSecure)
                {
                    logStr = "SSMT";
                }
                else
                {
                    logStr = "SMTP";
                }
            
            }
                
        }

        /// <summary>
        /// Runs the base setup and then the SMTP session; any exception is logged with extended
        /// details and counted as a connection error instead of propagating.
        /// </summary>
        public override void RunService() {
            try {
                base.RunService();
                ProcessSmtp();
            }
            catch (Exception e) {
                ForceWriteToLog("Error*: " + StringUtils.GetExtendedExceptionMessage(e));
                StatsManager.IncrementConnectionErrors(ServerSettings.ConnectionString);
            }
        }
    }

    /// <summary>
    /// Keeps the server-wide settings and gives each new connection a new SmtpProcessor.
    /// </summary>
    class SmtpConnectionsProcessor : AbstractConnectionsProcessor {
        private ImapServer imapServer;
        private ImapServer secureImapServer;
        private ITpOptions tpOptions;
        private IpListFile ipListFile;
        private bool secondary;
        private bool isSecure;

        public override IProtocolProcessor GetProtocolProcessor() {
            return new SmtpProcessor(serverSettings, serverOptions, tpOptions, secondary, Server, imapServer, secureImapServer, ipListFile, isSecure);
        }

        public SmtpConnectionsProcessor(IServerSettings serverSettings, IServerOptions serverOptions, ITpOptions tpOptions,
            AbstractServer server, bool secondary, ImapServer imapServer, ImapServer secureImapServer, IpListFile ipListFile, bool isSecure) : base(serverSettings, serverOptions) {
            this.Server = server;
            this.secondary = secondary;
            this.imapServer = imapServer;
            this.secureImapServer = secureImapServer;
            this.ipListFile = ipListFile;
            this.isSecure = isSecure;
            this.tpOptions = tpOptions;
        }
    }

    /// <summary>
    /// Smtp server.
    /// </summary>
    public class SmtpServer : AbstractServer {
        private ImapServer imapServer;
        private ImapServer secureImapServer;
        private IpListFile ipListFile;
        private ITpOptions tpOptions;
        private bool secondary;
        private bool isSecure;

        /// <see cref="AbstractServer.GetConnectionsProcessor"/>
        public override IConnectionsProcessor GetConnectionsProcessor() {
            return new SmtpConnectionsProcessor(serverSettings, serverOptions, tpOptions, this, secondary, imapServer, secureImapServer, ipListFile, isSecure);
        }

        /// <summary>
        /// The port 25 passed to the base is replaced by the configured SmtpPort. The protocol name
        /// becomes SecSmtp for a secondary server even when secure, ssmt for a secure primary, and
        /// otherwise stays as the base set it.
        /// </summary>
        public SmtpServer(IServerSettings serverSettings, IServerOptions serverOptions, ITpOptions tpOptions,
          bool secondary, ImapServer imapServer, ImapServer secureImapServer, IpListFile ipListFile, bool isSecure) :
          base("smtp", 25, serverSettings, serverOptions) {
            this.imapServer = imapServer;
            this.secureImapServer = secureImapServer;
            this.secondary = secondary;
            this.ipListFile = ipListFile;
            this.Port = serverOptions.SmtpPort;
            this.tpOptions = tpOptions;
            this.isSecure = isSecure;
            if (secondary) this.ProtocolName = "SecSmtp";
            else if (this.isSecure) this.ProtocolName = "ssmt";
        }
    }
}
