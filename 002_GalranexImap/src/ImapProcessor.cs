/*
 * Runs one IMAP connection from greeting to close. RunImapService admits or refuses the peer
 * (connection limit, licence, banned address, AbuseIPDB, lockout, GeoIP) and then loops:
 * ReceiveCommand fetches a line and ProcessCommand handles it, until a handler returns true or a
 * null line raises an exception. A successful login calls StartReceiver, which changes how
 * ReceiveCommand reads. Other sessions' threads reach this one through NotifySessions and
 * NotifyChange. Shared state (pendingNotifications, Idling and itemsChanged) is guarded by
 * writeLock and drained by DoIdle and FlushNotifications. The finally block cancels the receiver,
 * closes the socket and removes the session from Connections.Imap.
 */
using Galranex.AbstractServices;
using Galranex.MailServer.AbuseIPDB;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Webhooks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Galranex.Imap
{
    /// <summary>
    /// One IMAP4rev1 session. Before authentication commands are read line by line; afterwards a CommandReceiver reads them
    /// (with APPEND literals) on a thread of its own and signals each one, so that an IDLE session can be told of new mail.
    /// </summary>
    public partial class ImapProcessor : AbstractProcessor
    {
        /// <summary>
        /// Makes NotifyChange (run on other sessions' threads) atomic with DoIdle's drain-and-set
        /// and FlushNotifications' drain. Each notification is therefore either written while
        /// idling or sits in the queue until the next drain.
        /// </summary>
        private readonly object writeLock = new object();
        /// <summary>
        /// Untagged lines held while the client is not idling. They are sent and cleared only by
        /// DoIdle on entry and by FlushNotifications (NOOP, CHECK).
        /// </summary>
        private readonly List<string> pendingNotifications = new List<string>();
        /// <summary>
        /// Auto-reset event set by the CommandReceiver once per received command. ReceiveCommand
        /// waits on it after authentication.
        /// </summary>
        private readonly AutoResetEvent commandEvent = new AutoResetEvent(false);
        /// <summary>
        /// Stays null until LoggedIn calls StartReceiver. ReceiveCommand picks its reading path by
        /// whether this is null, and the finally block cancels it.
        /// </summary>
        private CommandReceiver receiver = null;
        /// <summary>
        /// Literal text delivered with the current command by the receiver. It is reset at the
        /// start of every ReceiveCommand, so a command never sees an earlier command's literal.
        /// </summary>
        private string literalData = "";
        /// <summary>
        /// A value of -1 means not authenticated. ProcessCommand refuses non-login commands while
        /// it is below zero, and DoLogin, DoAuthenticate and DoStartTls refuse once it is above -1.
        /// </summary>
        private int userId = -1;
        private string userName = "";
        private string domainGroup = "";
        /// <summary>
        /// An empty string means no mailbox is selected. In that state CHECK, CLOSE, EXPUNGE,
        /// SEARCH, FETCH, STORE and COPY are refused, and ReloadItemsIfChanged does nothing.
        /// </summary>
        private string selectedFolder = "";
        private bool readOnly = false;
        /// <summary>
        /// Set by NotifyChange and cleared by ReloadItemsIfChanged when it refills imapItems.
        /// </summary>
        private bool itemsChanged = false;
        private List<ImapItem> imapItems = new List<ImapItem>();

        /// <summary>Physical folder of the selected mailbox ("" when none is selected).</summary>
        public string CurrentPhysicalFolder { get; set; } = "";

        /// <summary>True while the client waits in IDLE.</summary>
        public bool Idling { get; private set; } = false;

        /// <summary>
        /// Copies the settings and TLS options onto the base processor and uses SmtpPopTimeout as
        /// the socket timeout. logStr tags log lines "SIMA" for an implicitly secure connection,
        /// and DoStartTls switches it to "SIMA" later.
        /// </summary>
        public ImapProcessor(IServerSettings serverSettings, IServerOptions serverOptions, AbstractServer server, bool isSecure)
        {
            ServerSettings = serverSettings;
            ServerOptions = serverOptions;
            Timeout = serverOptions.SmtpPopTimeout;
            Server = server;
            IsSecure = isSecure;
            Tls1 = serverOptions.InTls1;
            Tls11 = serverOptions.InTls11;
            Tls12 = serverOptions.InTls12;
            Tls13 = serverOptions.InTls13;
            AbuseSettings = new AbuseIPDBSettings(ServerSettings.ConnectionString);
            logStr = isSecure ? "SIMA" : "IMAP";
        }

        /// <summary>
        /// Tells the session of a change of its selected mailbox ("* n EXISTS"): sent at once while idling, else before the next reply.
        /// </summary>
        public void NotifyChange(string untaggedResponse)
        {
            // Can run on another session's thread via NotifySessions. Holding writeLock means the
            // Idling check and the send-or-queue choice cannot interleave with DoIdle entering or
            // leaving IDLE.
            lock (writeLock)
            {
                // Set in both branches, so the next FlushNotifications or the end of IDLE reloads
                // imapItems.
                itemsChanged = true;
                if (Idling)
                    SendLine(untaggedResponse);
                else
                    pendingNotifications.Add(untaggedResponse);
            }
        }

        #region Logging
        /// <summary>
        /// With HidePasswords on, it masks a line whose second word is LOGIN and that has at least
        /// four words. For example, "a1 LOGIN bob secret" becomes "a1 LOGIN bob XXXXXXXX", and any
        /// words after the fourth are dropped. Every other line is returned unchanged.
        /// </summary>
        private string RemovePassword(string msg)
        {
            if (ServerOptions.HidePasswords)
            {
                List<string> parts = StringUtils.SplitString(msg);
                if (parts.Count >= 4 && string.Compare(parts[1], "LOGIN", true) == 0)
                    return parts[0] + " " + parts[1] + " " + parts[2] + " XXXXXXXX";
            }
            return msg;
        }

        /// <summary>
        /// Writes only when LogImap is on, with the prefix "[IMAP 000042 &lt;time&gt;] " (the Id
        /// zero-padded to six digits by d6). Unlike ForceWriteToLog, it passes the text through
        /// RemovePassword.
        /// </summary>
        public override void WriteToLog(string msg)
        {
            if (ServerOptions.LogImap)
                base.WriteToLog(string.Format("[{0} {1:d6} {2}] {3}", logStr, Id, DateTime.Now.ToString(ServerOptions.LogDateTimeFormat), RemovePassword(msg)));
        }

        public override void ForceWriteToLog(string msg)
        {
            base.WriteToLog(string.Format("[{0} {1:d6} {2}] {3}", logStr, Id, DateTime.Now.ToString(ServerOptions.LogDateTimeFormat), msg));
        }
        #endregion

        /// <summary>
        /// Any exception that escapes session setup or RunImapService is logged unconditionally and
        /// counted as a connection error.
        /// </summary>
        public override void RunService()
        {
            try
            {
                base.RunService();
                RunImapService();
            }
            catch (Exception ex)
            {
                ForceWriteToLog("ERROR*: " + StringUtils.GetExtendedExceptionMessage(ex));
                StatsManager.IncrementConnectionErrors(ServerSettings.ConnectionString);
            }
        }

        public void RunImapService()
        {
            // Read once per connection, so it gates every webhook post made by this session.
            webhooksActive = new WebhookList().WebhooksActive();
            if (webhooksActive && webhookOptions.ImapConnect)
                PostWebhookEvent(Id, Peer, "imap.connect", "success", "", "Received IMAP connection");
            ForceWriteToLog(string.Format("Received IMAP connection on {0} ({1}) from {2} ({3})", LocalPeer, LocalPort, Peer, RemotePort));
            // The session is added before the limit check, so the count includes it. With
            // ImapLimit 10, the eleventh concurrent connection sees Count 11 > 10 and is refused;
            // the finally block removes it again.
            Connections.Imap.SafeAdd(this);
            ForceWriteToLog(string.Format("Number of current IMAP connections: {0}", Connections.Imap.Count));
            ProcessorId = string.Format("IMAP: {0},{1}", StartDateTime, Peer);
            StatsManager.IncrementTotalImap(ServerSettings.ConnectionString);
            try
            {
                // A limit of 0 or less disables the check. The lock is the same one NotifySessions
                // holds while iterating the list.
                if (ServerOptions.ImapLimit > 0)
                {
                    lock (Connections.Imap.LockObject)
                    {
                        // Each refusal from here on follows one pattern: an untagged BYE, then a
                        // throw. The catch logs the reason and the finally block closes the socket
                        // and unregisters the session.
                        if (Connections.Imap.Count > ServerOptions.ImapLimit)
                        {
                            SendLine("* BYE Server busy, please try later");
                            ForceWriteToLog(string.Format("IMAP server busy: allowed {0}, current {1}", ServerOptions.ImapLimit, Connections.Imap.Count));
                            throw new Exception("Too many IMAP connections");
                        }
                    }
                }
                if (StaticObjects.Expires > DateTime.Today.AddDays(35.0) && !StaticObjects.LicenseIsSigned)
                {
                    SendLine("* BYE License of this mail server uses old validation method");
                    throw new Exception("License of this mail server uses old validation method");
                }
                if (DateTime.Now > StaticObjects.Expires)
                {
                    SendLine("* BYE Your license of mail server has expired...");
                    throw new Exception("License of mail server has expired");
                }
                if (!Security.SupportOK(ServerSettings.License))
                {
                    SendLine("* BYE This server was built after your support expiry date...");
                    throw new Exception("Support has expired.  Please extend your support, or revert to earlier version...");
                }
                if (ServerOptions.EnableBannedAddresses && GlobalObjects.bannedFilters.IsMatch(Peer))
                {
                    SendLine("* BYE Sorry, your IP address has been banned by server administrator");
                    ForceWriteToLog("Connection from banned IP address. Disconnecting");
                    StatsManager.IncrementBannedHosts(ServerSettings.ConnectionString);
                    throw new Exception("Connection from banned IP address");
                }
                if (AbuseSettings.Enabled)
                {
                    // Trusted connections skip the AbuseIPDB lookup. For others, the out value
                    // from InAbuseIPDB is put into the exception message that ends up in the log.
                    if (!isTrustedConnection)
                    {
                        var abuseIpdbDatabases = new AbuseIPDBDatabases(ServerSettings.ConnectionString);
                        abuseIpdbDatabases.OnAddToLog += new AbuseIPDBDatabases.AddToLogDelegate(ForceWriteToLog);
                        int totalReports = -1;
                        if (abuseIpdbDatabases.InAbuseIPDB(Peer, out totalReports))
                        {
                            SendLine("* BYE Sorry, your IP address is blacklisted by AbuseIPDB.com. Rejecting.");
                            StatsManager.IncrementAbuseIPDB(ServerSettings.ConnectionString);
                            throw new Exception(string.Format("Connection from AbuseIPDB blocked IP address. Confidence score: {0}", totalReports));
                        }
                    }
                    else
                        ForceWriteToLog("Skipping AbuseIPDB. Trusted connection.");
                }
                if (LockedOut())
                {
                    SendLine("* BYE Sorry, your IP address has been locked out...");
                    throw new Exception("Connection from locked IP address.");
                }
                string warning = "";
                // Only consulted when GeoIpImap is on. A true result means the peer's country is
                // refused, and countryCode is filled by ref for the BYE text.
                if (ServerOptions.GeoIpImap && GeoIP.MatchAtConnection(ServerOptions, ServerSettings.ConnectionString, Peer, new AddToGeoIpLogDelegate(WriteToLog), ref warning, ref countryCode))
                {
                    SendLine("* BYE Sorry, this server does not allow connections from " + countryCode);
                    throw new Exception("Connection from banned country " + countryCode);
                }
                SendLine("* OK " + ServerGreetings.GetGreeting(ServerSettings.ConnectionString, "IMAP", GetLocalHost()));
                // The loop runs until ProcessCommand returns true (LOGOUT, lockout after bad
                // credentials, or a connection lost during IDLE). A null line from ReceiveCommand
                // (closed stream, autologout, receiver read error) is turned into an exception
                // instead.
                bool finished = false;
                while (!finished)
                {
                    string line = ReceiveCommand();
                    if (line == null)
                        throw new Exception("Connection was unexpectedly interrupted by remote host");
                    // Counted so the finally block can tell a connection that never sent a
                    // command.
                    ++commandsReceived;
                    finished = ProcessCommand(line);
                }
            }
            catch (Exception ex)
            {
                // The error webhook fires if any of the four IMAP webhook options is on. userName
                // is still "" when the failure happens before login.
                if (ex.InnerException != null)
                    WriteToLog("Error: " + ex.Message + " - " + ex.InnerException.Message);
                else
                    WriteToLog("Error: " + ex.Message);
                if (webhooksActive && (webhookOptions.ImapConnect || webhookOptions.ImapDisconnect || webhookOptions.ImapLogin || webhookOptions.ImapLogout))
                    PostWebhookEvent(Id, Peer, "imap.error", "fail", userName, "Error: " + ex.Message);
            }
            finally
            {
                // Cleared first because NotifySessions can still find this processor in
                // Connections.Imap until it is removed. An empty CurrentPhysicalFolder makes it
                // skip this session.
                Idling = false;
                CurrentPhysicalFolder = "";
                if (receiver != null)
                    receiver.Cancel();
                try
                {
                    ASocket.Close();
                }
                catch (Exception ex)
                {
                    ForceWriteToLog("Error closing the socket: " + StringUtils.GetExtendedExceptionMessage(ex));
                }
                ForceWriteToLog(string.Format("IMAP Connection {0:d6} on {1} ({2}) with {3} ({4}) ended", Id, LocalPeer, LocalPort, Peer, RemotePort));
                // A connection that sent no command counts toward lockout only when pinging is
                // disallowed and lockout is enabled.
                if (!ServerOptions.AllowPinging && commandsReceived == 0 && ServerOptions.EnableLockout)
                {
                    WriteToLog("Connected, then disconnected without issuing any commands. Registering with Lockout manager.");
                    if (RegisterWithLockout("Too many \"empty\" IMAP connections"))
                        WriteToLog("IP address has been locked out");
                }
                if (Connections.Imap.Contains(this))
                    Connections.Imap.SafeRemove(this);
                ForceWriteToLog(string.Format("Number of current IMAP connections: {0}", Connections.Imap.Count));
                if (webhooksActive && webhookOptions.ImapDisconnect)
                    PostWebhookEvent(Id, Peer, "imap.disconnect", "success", "", "IMAP connection closed");
            }
        }

        #region Receiving commands
        /// <summary>
        /// The next command line; null when the connection has ended. Before authentication: read here, literals included
        /// (put back into the line as quoted strings); after it: taken from the CommandReceiver (literal in literalData).
        /// </summary>
        private string ReceiveCommand()
        {
            // ReceiveCommand has two paths: before login it reads and splices literals here; after
            // login it waits for the receiver thread.
            literalData = "";
            if (receiver == null)
            {
                string line = ReceiveLine();
                // Handles a line ending in "{n}" or "{n+}". For "a1 LOGIN {3}", i is the brace,
                // the text between the braces is "3", and count is 3. The server sends a
                // continuation, reads 3 characters such as "bob", then reads the rest of the line
                // such as " {6}". That rest again ends in "}", so the loop repeats for the next
                // literal.
                while (line != null && line.EndsWith("}"))
                {
                    int i = line.LastIndexOf('{');
                    // Gives -1 when there is no "{" or the text is not a number; the loop then
                    // stops and the line is returned as it is.
                    int count = i < 0 ? -1 : StringUtils.ToIntDef(line.Substring(i + 1, line.Length - i - 2).TrimEnd('+'), -1);
                    if (count < 0)
                        break;
                    SendLine("+ Ready for literal data");
                    var literal = new StringBuilder();
                    // Reads in chunks of at most 16384 characters. A zero count allocates an empty
                    // buffer and skips the read loop.
                    var buffer = new char[Math.Min(count, 16384)];
                    while (literal.Length < count)
                    {
                        int n = Reader.Read(buffer, 0, Math.Min(buffer.Length, count - literal.Length));
                        // A read of zero means the stream ended mid-literal, so the connection is
                        // treated as closed.
                        if (n <= 0)
                            return null;
                        literal.Append(buffer, 0, n);
                    }
                    string rest = ReceiveLine();
                    if (rest == null)
                        return null;
                    // The literal is put back as a quoted string so that ImapCommand and
                    // SplitString parse it like any other argument.
                    line = line.Substring(0, i) + StringUtils.Quote(literal.ToString()) + rest;
                }
                return line;
            }
            // The wait is ImapIdleTimeout minutes, never less than one. For example, 30 gives
            // 1,800,000 ms, and 0 or a negative value gives 60,000 ms.
            int timeout = Math.Max(ServerOptions.ImapIdleTimeout, 1) * 60000;
            if (!commandEvent.WaitOne(timeout))
            {
                SendLine("* BYE Autologout; idle for too long");
                return null;
            }
            string command = receiver.ReceivedCommand;
            // The receiver reports a read failure as null or as text starting with this marker.
            // Both end the session through the null return.
            if (command == null || command.StartsWith("ERROR: Unable to read network string"))
                return null;
            literalData = receiver.LiteralData;
            // Commands read by the receiver are logged here, passing through WriteToLog's password
            // masking.
            WriteToLog(command);
            return command;
        }

        /// <summary>
        /// The receiver shares this session's Reader and Writer. Its thread is a background thread,
        /// so it does not keep the process alive, and it is cancelled in RunImapService's finally
        /// block.
        /// </summary>
        private void StartReceiver()
        {
            receiver = new CommandReceiver(Reader, Writer, commandEvent);
            new Thread(receiver.WaitForString) { IsBackground = true }.Start();
        }
        #endregion

        #region Command dispatching
        /// <summary>
        /// Processes one command line; returns true when the session ends.
        /// </summary>
        private bool ProcessCommand(string line)
        {
            // Returns true only when the session must end. The command word is upper-cased, so
            // "login" and "LOGIN" match the same case, and a missing command becomes "" and gets
            // BAD.
            var cmd = new ImapCommand(line);
            string tag = cmd.Tag;
            string command = (cmd.Command ?? "").ToUpper(cultureInfo);
            string arguments = cmd.Arguments ?? "";
            try
            {
                switch (command)
                {
                    case "":
                        SendLine(tag + " BAD Missing command");
                        break;
                    case "CAPABILITY":
                        SendLine("* CAPABILITY " + GetCapabilities());
                        SendLine(tag + " OK CAPABILITY completed");
                        break;
                    case "NOOP":
                        FlushNotifications();
                        SendLine(tag + " OK NOOP completed");
                        break;
                    // The BYE and the tagged OK are both sent before true is returned and the
                    // finally block closes the socket. The logout webhook is posted only for an
                    // authenticated user.
                    case "LOGOUT":
                        SendLine("* BYE IMAP4rev1 server logging out");
                        SendLineSync(tag + " OK LOGOUT completed");
                        if (webhooksActive && webhookOptions.ImapLogout && userId > -1)
                            PostWebhookEvent(Id, Peer, "imap.logout", "success", userName, string.Format("User {0} logged out", userName));
                        return true;
                    case "STARTTLS":
                        DoStartTls(tag);
                        break;
                    case "LOGIN":
                        return DoLogin(tag, arguments);
                    // These labels carry the mechanism after an underscore. Substring(13) drops
                    // the 13 characters of "AUTHENTICATE_", so "AUTHENTICATE_CRAM-MD5" yields
                    // "CRAM-MD5".
                    case "AUTHENTICATE_PLAIN":
                    case "AUTHENTICATE_LOGIN":
                    case "AUTHENTICATE_CRAM-MD5":
                        return DoAuthenticate(tag, command.Substring(13), arguments);
                    default:
                        if (command.StartsWith("AUTHENTICATE"))
                        {
                            SendLine(tag + " NO Unsupported authentication mechanism");
                            break;
                        }
                        // Every command not handled above needs a logged-in user.
                        if (userId < 0)
                        {
                            SendLine(tag + " BAD Command unknown or not allowed in this state");
                            break;
                        }
                        return ProcessAuthenticatedCommand(tag, command, arguments);
                }
            }
            catch (Exception ex)
            {
                // Any exception from a handler (for example, a FormatException from bad Base64 in
                // AUTHENTICATE) becomes a tagged BAD carrying its message, and the session
                // continues.
                SendLine(tag + " BAD " + ex.Message);
            }
            return false;
        }

        private bool ProcessAuthenticatedCommand(string tag, string command, string arguments)
        {
            bool isUid = false;
            // For "UID FETCH 1:* (FLAGS)", the arguments "FETCH 1:* (FLAGS)" are split at the
            // first space: command becomes FETCH, and "1:* (FLAGS)" is trimmed and passed through
            // StringUtils.Unbracket. Only the five listed commands may follow UID.
            if (command == "UID")
            {
                isUid = true;
                int p = arguments.IndexOf(' ');
                command = (p > 0 ? arguments.Substring(0, p) : arguments).ToUpper(cultureInfo);
                arguments = p > 0 ? StringUtils.Unbracket(arguments.Substring(p + 1).Trim()) : "";
                if (command != "FETCH" && command != "STORE" && command != "COPY" && command != "SEARCH" && command != "EXPUNGE")
                {
                    SendLine(tag + " BAD Unknown UID command");
                    return false;
                }
            }
            switch (command)
            {
                // These commands work with or without a selected mailbox. SELECT and EXAMINE share
                // DoSelect, which receives the command word.
                case "SELECT":
                case "EXAMINE":
                    DoSelect(tag, command, arguments);
                    return false;
                case "CREATE":
                    DoCreate(tag, arguments);
                    break;
                case "DELETE":
                    DoDelete(tag, arguments);
                    break;
                case "RENAME":
                    DoRename(tag, arguments);
                    break;
                case "SUBSCRIBE":
                case "UNSUBSCRIBE":
                    DoSubscribe(tag, command, arguments);
                    break;
                case "LIST":
                case "LSUB":
                    DoList(tag, command, arguments);
                    break;
                case "STATUS":
                    DoStatus(tag, arguments);
                    break;
                case "APPEND":
                    DoAppend(tag, arguments);
                    break;
                // Returns true when the connection ends while idling, which ends the session.
                case "IDLE":
                    return DoIdle(tag);
                default:
                    // The commands from here on need a selected mailbox.
                    if (selectedFolder == "")
                    {
                        SendLine(tag + " BAD Command unknown or not allowed in this state");
                        return false;
                    }
                    switch (command)
                    {
                        case "CHECK":
                            FlushNotifications();
                            SendLine(tag + " OK CHECK completed");
                            return false;
                        case "CLOSE":
                            // CLOSE expunges only when the mailbox is not read-only, and it always
                            // deselects.
                            if (!readOnly)
                                Expunge(null, true);
                            Deselect();
                            SendLine(tag + " OK CLOSE completed");
                            return false;
                        case "EXPUNGE":
                            DoExpunge(tag, isUid, arguments);
                            break;
                        case "SEARCH":
                            DoSearch(tag, isUid, arguments);
                            break;
                        case "FETCH":
                            DoFetch(tag, isUid, arguments);
                            break;
                        case "STORE":
                            DoStore(tag, isUid, arguments);
                            break;
                        case "COPY":
                            DoCopy(tag, isUid, arguments);
                            break;
                        default:
                            SendLine(tag + " BAD Command unknown or not allowed in this state");
                            return false;
                    }
                    break;
            }
            return false;
        }

        private string GetCapabilities()
        {
            // IMAP4rev1, IDLE, UIDPLUS, AUTH=PLAIN and AUTH=LOGIN are always listed. On a plain
            // connection with a certificate and ImapLoginDisabled set, the result is "IMAP4rev1
            // IDLE UIDPLUS STARTTLS LOGINDISABLED AUTH=PLAIN AUTH=LOGIN".
            var sb = new StringBuilder("IMAP4rev1 IDLE UIDPLUS");
            if (StartTlsAvailable())
                sb.Append(" STARTTLS");
            if (LoginDisabled())
                sb.Append(" LOGINDISABLED");
            sb.Append(" AUTH=PLAIN AUTH=LOGIN");
            if (ServerOptions.EnableImapCramMD5)
                sb.Append(" AUTH=CRAM-MD5");
            return sb.ToString();
        }

        private bool StartTlsAvailable()
        {
            // Needs a server certificate, STARTTLS not disabled, and a connection that was not
            // secure from the start.
            return GlobalObjects.cert != null && !ServerOptions.DisableImapStartTls && !IsSecure;
        }

        private bool LoginDisabled()
        {
            // False whenever StartTlsAvailable is false, so ImapLoginDisabled and secureOnly block
            // login only while STARTTLS could still be used.
            return (ServerOptions.ImapLoginDisabled || GlobalObjects.secureOnly) && StartTlsAvailable();
        }

        private void DoStartTls(string tag)
        {
            // Refused once authenticated. The tagged OK is sent before SwitchToSSL because the
            // client starts its TLS handshake only after reading it.
            if (!StartTlsAvailable() || userId > -1)
            {
                SendLine(tag + (IsSecure ? " BAD Not supported in secure mode" : " BAD STARTTLS is not available"));
                return;
            }
            SendLine(tag + " OK Begin TLS negotiation now");
            logStr = "SIMA";
            SwitchToSSL();
        }
        #endregion

        #region Authentication
        private bool DoLogin(string tag, string arguments)
        {
            if (userId > -1)
            {
                SendLine(tag + " BAD Already authenticated");
                return false;
            }
            if (LoginDisabled())
            {
                SendLine(tag + " NO LOGIN is disabled. Must issue STARTTLS command first");
                return false;
            }
            // Exactly a user name and a password are expected. Any other count is a failed attempt
            // toward lockout, and being locked out ends the session by returning true.
            List<string> parts = StringUtils.SplitString(arguments);
            if (parts.Count != 2)
            {
                if (RegisterWithLockout("Invalid IMAP credentials"))
                {
                    ReportWithAbuseIPDB("18", "Too many invalid login attempts");
                    SendLine(tag + " NO You have been locked out...");
                    return true;
                }
                SendLine(tag + " BAD Invalid parameters");
                return false;
            }
            return Login(tag, parts[0], parts[1], "LOGIN");
        }

        private bool DoAuthenticate(string tag, string mechanism, string arguments)
        {
            if (userId > -1)
            {
                SendLine(tag + " BAD Already authenticated");
                return false;
            }
            if (LoginDisabled())
            {
                SendLine(tag + " NO Must issue STARTTLS command first");
                return false;
            }
            switch (mechanism)
            {
                case "PLAIN":
                    {
                        // The initial response is optional; when absent, an empty continuation
                        // asks for it. A "*" or a closed stream falls through to "Authentication
                        // cancelled".
                        string response = arguments.Trim();
                        if (response == "")
                        {
                            SendLine("+ ");
                            response = ReceiveLine();
                        }
                        if (response == null || response == "*")
                            break;
                        // The decoded text is split at NUL characters. For example,
                        // "\0bob\0secret" gives three parts: an empty authorization identity, then
                        // "bob" and "secret", which are used as user and password.
                        string[] parts = Encoding.UTF8.GetString(Convert.FromBase64String(response)).Split('\0');
                        if (parts.Length != 3)
                        {
                            SendLine(tag + " BAD Invalid parameters");
                            return false;
                        }
                        return Login(tag, parts[1], parts[2], "AUTHENTICATE");
                    }
                case "LOGIN":
                    {
                        // The prompts are the Base64 of the plain strings shown, and each reply is
                        // Base64-decoded as UTF-8 before Login.
                        SendLine("+ " + Convert.ToBase64String(Encoding.ASCII.GetBytes("Username:")));
                        string user = ReceiveLine();
                        if (user == null || user == "*")
                            break;
                        SendLine("+ " + Convert.ToBase64String(Encoding.ASCII.GetBytes("Password:")));
                        string password = ReceiveLine();
                        if (password == null || password == "*")
                            break;
                        return Login(tag, Encoding.UTF8.GetString(Convert.FromBase64String(user)), Encoding.UTF8.GetString(Convert.FromBase64String(password)), "AUTHENTICATE");
                    }
                case "CRAM-MD5":
                    {
                        if (!ServerOptions.EnableImapCramMD5)
                        {
                            SendLine(tag + " NO CRAM-MD5 is not enabled");
                            return false;
                        }
                        // The challenge "<Id.Ticks@host>" is unique per attempt, and the same
                        // string is passed to AuthenticateWithHMAC to check the client's digest.
                        string timestamp = string.Format("<{0}.{1}@{2}>", Id, DateTime.Now.Ticks, GetLocalHost());
                        SendLine("+ " + Convert.ToBase64String(Encoding.ASCII.GetBytes(timestamp)));
                        string response = ReceiveLine();
                        if (response == null || response == "*")
                            break;
                        // The decoded response must be "user digest", which splits on a space into
                        // exactly two parts.
                        string[] parts = Encoding.ASCII.GetString(Convert.FromBase64String(response)).Split(' ');
                        if (parts.Length != 2)
                        {
                            SendLine(tag + " BAD Invalid parameters");
                            return false;
                        }
                        int id;
                        string group = "";
                        if (Users.AuthenticateWithHMAC(ServerSettings.ConnectionString, parts[0], parts[1], timestamp, out id, ref group))
                        {
                            userId = id;
                            domainGroup = group;
                            return LoggedIn(tag, parts[0], "AUTHENTICATE");
                        }
                        // No password is involved in CRAM-MD5, so an empty string is logged when
                        // failed passwords are shown.
                        return LoginFailed(tag, "");
                    }
            }
            // Reached by every break above: a "*" cancel or a null line. The session stays
            // unauthenticated and continues.
            SendLine(tag + " BAD Authentication cancelled");
            return false;
        }

        private bool Login(string tag, string user, string password, string commandName)
        {
            // On success, Users.Authenticate fills userId and domainGroup by ref; on failure,
            // LoginFailed resets them.
            if (Users.Authenticate(ServerSettings.ConnectionString, user, password, ref userId, ref domainGroup))
                return LoggedIn(tag, user, commandName);
            return LoginFailed(tag, password);
        }

        private bool LoggedIn(string tag, string user, string commandName)
        {
            // The user name is replaced by the principal name when one exists, so logs,
            // ProcessorId and webhooks use the principal name.
            userName = StringUtils.PickUserName(user);
            string principalUserName = Users.GetPrincipalUserName(ServerSettings.ConnectionString, userName, domainGroup, true);
            if (principalUserName != "")
                userName = principalUserName;
            UserRecord userRecord = Users.GetUserRecord(ServerSettings.ConnectionString, userId);
            // A disabled account or one without IMAP access undoes the authentication state. The
            // session stays open and unauthenticated.
            if (userRecord.Disabled || userRecord.NoImap)
            {
                SendLine(tag + (userRecord.Disabled ? " NO Account is disabled" : " NO Account does not have IMAP access"));
                userName = "";
                userId = -1;
                domainGroup = "";
                return false;
            }
            // Makes sure INBOX exists under the user's root; Directory.CreateDirectory does
            // nothing if it is already there.
            Directory.CreateDirectory(GetUserRoot() + "INBOX/");
            Users.UpdateLoginInfo(ServerSettings.ConnectionString, userId, "IMAP", Peer);
            if (ServerOptions.EnablePopBeforeSmtp)
                PopBeforeSmtp.UpdateValidation(ServerSettings.ConnectionString, Peer);
            SendLine(tag + " OK " + commandName + " completed");
            ForceWriteToLog(string.Format("User {0} has been logged in", userName));
            ProcessorId = string.Format("IMAP: {0},{1},{2},{3}", StartDateTime, Peer, userName, domainGroup);
            if (webhooksActive && webhookOptions.ImapLogin)
                PostWebhookEvent(Id, Peer, "imap.login", "success", userName, "User " + userName + " logged in");
            // Started last, after the tagged OK, so from the next command on ReceiveCommand takes
            // the receiver path.
            StartReceiver();
            return false;
        }

        /// <summary>
        /// Clears any partly set state, counts the error, and either ends the session when the
        /// address becomes locked out (returning true) or replies NO and continues.
        /// </summary>
        private bool LoginFailed(string tag, string password)
        {
            userName = "";
            userId = -1;
            domainGroup = "";
            StatsManager.IncrementAuthErrors(ServerSettings.ConnectionString);
            if (ServerOptions.ShowFailedPasswords)
                WriteToLog("Invalid password used: " + password);
            if (RegisterWithLockout("Invalid IMAP credentials"))
            {
                SendLine(tag + " NO You have been locked out...");
                ReportWithAbuseIPDB("18", "Too many invalid login attempts");
                return true;
            }
            SendLine(tag + " NO LOGIN failed");
            if (!ServerOptions.NoEventLog)
                ServiceUtils.AddWarningToEventLog("Attempt of unathorized login. Protocol: IMAP, IP address: " + Peer, "GalraNexMailServerNet");
            return false;
        }
        #endregion

        #region IDLE and notifications
        private bool DoIdle(string tag)
        {
            // The continuation, the drain and the Idling flag are set under writeLock. A
            // NotifyChange that runs meanwhile has either queued its line before the drain or sees
            // Idling true afterwards and sends directly.
            lock (writeLock)
            {
                SendLine("+ idling");
                foreach (string notification in pendingNotifications)
                    SendLine(notification);
                pendingNotifications.Clear();
                Idling = true;
            }
            string line;
            try
            {
                // Waits on the receiver path, so the IDLE is also bounded by ImapIdleTimeout and
                // ends with an autologout BYE.
                line = ReceiveCommand();
            }
            finally
            {
                // Cleared under the lock so that any later notification is queued instead of
                // written.
                lock (writeLock)
                    Idling = false;
            }
            if (line == null)
                return true;
            ReloadItemsIfChanged();
            // Whatever line ends the IDLE is consumed here. A line other than DONE is answered BAD
            // and is not run as a command.
            if (string.Compare(line.Trim(), "DONE", true) == 0)
                SendLine(tag + " OK IDLE terminated");
            else
                SendLine(tag + " BAD Expected DONE");
            return false;
        }

        private void FlushNotifications()
        {
            // Sends queued EXISTS lines before the caller's tagged reply, then refreshes the
            // message list if anything changed.
            lock (writeLock)
            {
                foreach (string notification in pendingNotifications)
                    SendLine(notification);
                pendingNotifications.Clear();
            }
            ReloadItemsIfChanged();
        }

        private void ReloadItemsIfChanged()
        {
            // The flag is cleared just before the reload. With no mailbox selected it stays set
            // until a later call.
            if (itemsChanged && selectedFolder != "")
            {
                itemsChanged = false;
                Mailboxes.FillImapItems(ServerSettings.ConnectionString, CurrentPhysicalFolder, ref imapItems);
            }
        }

        /// <summary>Tells the sessions that have this folder selected (this one too) how many messages it holds now.</summary>
        private void NotifySessions(string physicalFolder)
        {
            // Holds Connections.Imap.LockObject and takes each matching session's writeLock inside
            // it, through NotifyChange. For example, with two sessions on INBOX, an append makes
            // both, this one included, receive "* 5 EXISTS" when INBOX now holds five messages.
            // Folder names are compared case-insensitively.
            lock (Connections.Imap.LockObject)
            {
                foreach (AbstractProcessor processor in Connections.Imap)
                {
                    var imapProcessor = processor as ImapProcessor;
                    if (imapProcessor != null && imapProcessor.CurrentPhysicalFolder != "" &&
                        string.Compare(imapProcessor.CurrentPhysicalFolder, physicalFolder, true) == 0)
                    {
                        // The count is read from storage once per matching session, so each gets
                        // the value current at its turn.
                        int count = Mailboxes.GetMessageCount(ServerSettings.ConnectionString, physicalFolder);
                        imapProcessor.NotifyChange(string.Format("* {0} EXISTS", count));
                    }
                }
            }
        }
        #endregion
    }
}
