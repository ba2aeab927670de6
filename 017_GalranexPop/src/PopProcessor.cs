/*
 * Runs one POP3 client session from connect to close. RunService starts it and RunPopService does
 * the work. The session first passes a chain of admission checks, then sends a greeting and reads
 * commands in a loop until QUIT, a lockout or an exception ends it; the finally block always
 * closes the socket. Login by AUTH PLAIN, APOP or USER/PASS fills the popItems snapshot of the
 * inbox. STAT, LIST, UIDL, TOP, RETR, DELE and RSET all work on that list by 1-based message
 * number. Messages marked by DELE are removed from storage only when QUIT calls PurgeMessages.
 */
using Galranex.AbstractServices;
using Galranex.Delivery;
using Galranex.Imap;
using Galranex.Internet;
using Galranex.MailServer.AbuseIPDB;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.ModulesInterfaces;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Extensions;
using Galranex.MailServer.Webhooks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime;
using System.Text;
using System.Threading;

namespace Galranex.Pop
{
  /// <summary>
  /// Serves a single connection: each instance owns one socket, its login state and its popItems
  /// list, and registers itself in Connections.Pop while running.
  /// </summary>
  public class PopProcessor : AbstractProcessor
  {
    /// <summary>
    /// Passed on to LocalDeliveryHandler when a confirmed whitelist message is delivered; set only
    /// by the constructor.
    /// </summary>
    private readonly ImapServer ImapServer = null;
    private readonly ImapServer SecureImapServer = null;
    private readonly bool useUTF = !File.Exists("c:\\temp\\noutf.txt");
    /// <summary>
    /// Snapshot of the inbox taken at login. It stays null until a login succeeds, and after that
    /// DELE and RSET change only the Deleted flags on its items, never its length, so message
    /// numbers stay stable for the whole session.
    /// </summary>
    List<PopItem> popItems;
    /// <summary>
    /// Masks the argument of a PASS line before it is logged when HidePasswords is on, so "PASS
    /// secret" becomes "PASS XXXXXXXX". The test is case-insensitive, and other lines pass through
    /// unchanged.
    /// </summary>
    private string RemovePassword(string msg)
    {
      return ServerOptions.HidePasswords && msg.ToUpper().StartsWith("PASS ") ? msg.Substring(0, 5) + "XXXXXXXX" : msg;
    }
    /// <summary>
    /// Writes a line only when POP logging is enabled, prefixed with the protocol tag, the
    /// connection Id padded to six digits (Id 42 gives 000042) and a timestamp. PASS arguments are
    /// masked before the line is written.
    /// </summary>
    public override void WriteToLog(string msg)
    {
      if (ServerOptions.LogPop)
      {
        string logLine = string.Format("[{0} {1:d6} {2}] {3}", logStr, Id, DateTime.Now.ToString(ServerOptions.LogDateTimeFormat), RemovePassword(msg));
        base.WriteToLog(logLine);
      }
    }
    /// <summary>
    /// Same line layout as WriteToLog, but it ignores the LogPop switch and does not mask
    /// passwords, so it is used for connection events and errors that must always be recorded.
    /// </summary>
    public override void ForceWriteToLog(string msg)
    {
      string logLine = string.Format("[{0} {1:d6} {2}] {3}", logStr, Id, DateTime.Now.ToString(ServerOptions.LogDateTimeFormat), msg);
      base.WriteToLog(logLine);
    }
    /// <summary>
    /// Entry point for the connection: base setup runs first, then the POP3 session. RunPopService
    /// catches its own exceptions, so this outer catch records only failures that escape it, such
    /// as errors from base.RunService, and counts them as connection errors.
    /// </summary>
    public override void RunService()
    {
      try
      {
        base.RunService();
        RunPopService();
      }
      catch (Exception ex)
      {
        ForceWriteToLog("ERROR*: " + ex.GetExtendedExceptionMessage());
        StatsManager.IncrementConnectionErrors(ServerSettings.ConnectionString);
      }
    }
    /// <summary>
    /// Returns false, so isWhitelistingConnection in RunPopService is false and the USER, PASS and
    /// RETR handlers take their normal mailbox branches.
    /// </summary>
    private bool IsWhitelistingConnection()
    {
      return false;
    }
    private string GenerateAPOPBanner()
    {
      return string.Format("<{0}.{1}@{2}>", Id, DateTime.Now.Ticks, ServerOptions.LocalHost);
    }
    /// <summary>
    /// Keeps the session state in locals. userId is -1 until login and is the sole test for
    /// "authenticated"; userName is set by USER before PASS; domainGroup starts from the bind
    /// address and may be replaced by the authentication calls that take it by ref.
    /// </summary>
    public void RunPopService()
    {
      // webhooksActive is read once at connect time and decides every later webhook post in this
      // session.
      WebhookList webhookList = new WebhookList();
      string banner = "";
      this.webhooksActive = webhookList.WebhooksActive();
      if (this.webhooksActive && this.webhookOptions.Pop3Connect)
        this.PostWebhookEvent(this.Id, this.Peer, "pop3.connect", "success", "", "Received POP3 connection");
      bool isWhitelistingConnection = IsWhitelistingConnection();
      if (isWhitelistingConnection)
        ForceWriteToLog("Recieved WhiteListing management connection");
      else
        ForceWriteToLog(string.Format("Received POP3 connection on {0} ({1}) from {2} ({3})", LocalPeer, LocalPort, Peer, RemotePort));
      // The connection is added before the limit check, so the count compared against PopLimit
      // already includes this session.
      Connections.Pop.SafeAdd(this);
      ForceWriteToLog(string.Format("Number of current POP3 connections: {0}", Connections.Pop.Count));
      // ProcessorId is what CONNLIST prints for this session; it is rewritten after login to add
      // the user and domain group.
      ProcessorId = string.Format("POP3: {0},{1}", StartDateTime, Peer);
      StatsManager.IncrementTotalPop3(ServerSettings.ConnectionString);
      string sender = "";
      string recipient = "";
      string uidl = "";
      // -1 means not logged in; every failed or refused login resets it to -1.
      int userId = -1;
      string userName = "";
      string domainGroup = "";
      try
      {
        // Each admission check below sends an -ERR line and then throws, so the catch logs the
        // reason and the finally block closes the socket and removes the connection from the list.
        if (ServerOptions.PopLimit > 0)
        {
          lock (Connections.Pop.LockObject)
          {
            // Strict greater-than after self-registration: with PopLimit 10, the tenth concurrent
            // session is accepted and the eleventh sees Count 11 and is refused.
            if (Connections.Pop.Count > ServerOptions.PopLimit)
            {
              SendLine("-ERR Server busy, please try later");
              ForceWriteToLog(string.Format("POP server busy: allowed {0}, current {1}", ServerOptions.PopLimit, Connections.Pop.Count));
              throw new Exception("Too many POP3 connections");
            }
          }
        }
        // A license whose expiry lies more than 35 days ahead must be signed, otherwise the
        // connection is refused. The expiry date itself is checked next.
        if (StaticObjects.Expires > DateTime.Today.AddDays(35.0) && !StaticObjects.LicenseIsSigned)
        {
          SendLine("-ERR License of this mail server uses old validation method");
          throw new Exception("License of this mail server uses old validation method");
        }
        if (DateTime.Now > StaticObjects.Expires)
        {
          SendLine("-ERR  Your license of mail server has expired...");
          throw new Exception("License of mail server has expired");
        }
        if (!Security.SupportOK(ServerSettings.License))
        {
          SendLine("-ERR This server was built after your support expiry date...");
          throw new Exception("Support has expired.  Please extend your support, or revert to earlier version...");
        }
        // Banned-address filters are matched against the remote IP only when the feature is
        // enabled.
        if (ServerOptions.EnableBannedAddresses && GlobalObjects.bannedFilters.IsMatch(Peer))
        {
          SendLine("-ERR Sorry, your IP address has been banned by server administrator");
          ForceWriteToLog("Connection from banned IP address. Disconnecting");
          StatsManager.IncrementBannedHosts(ServerSettings.ConnectionString);
          throw new Exception("Connection from banned IP address");
        }
        // The AbuseIPDB lookup is skipped for trusted connections. Lookup progress is routed to
        // ForceWriteToLog through the OnAddToLog event, and totalReports receives the score that
        // goes into the exception message.
        if (this.AbuseSettings.Enabled)
        {
          if (!this.isTrustedConnection)
          {
            AbuseIPDBDatabases abuseIpdbDatabases = new AbuseIPDBDatabases(this.ServerSettings.ConnectionString);
            abuseIpdbDatabases.OnAddToLog += new AbuseIPDBDatabases.AddToLogDelegate(this.ForceWriteToLog);
            int totalReports = -1;
            if (abuseIpdbDatabases.InAbuseIPDB(this.Peer, out totalReports))
            {
              this.SendLine("-ERR Sorry, your IP address is blacklisted by AbuseIPDB.com. Rejecting.");
              StatsManager.IncrementAbuseIPDB(this.ServerSettings.ConnectionString);
              throw new Exception(string.Format("Connection from AbuseIPDB blocked IP address. Confidence score: {0}", totalReports));
            }
          }
          else
            this.ForceWriteToLog("Skipping AbuseIPDB. Trusted connection.");
        }
        // Refuses addresses that the lockout manager has already blocked. Later failed logins in
        // this session are registered through RegisterWithLockout.
        if (this.LockedOut())
        {
          this.SendLine("-ERR Sorry, your IP address has been locked out...");
          throw new Exception("Connection from locked IP address.");
        }
        string warning = "";
        // GeoIP matching runs only when enabled for POP3. It fills countryCode by ref, which the
        // rejection message then uses.
        if (this.ServerOptions.GeoIpPop3 && GeoIP.MatchAtConnection(this.ServerOptions, this.ServerSettings.ConnectionString, this.Peer, new AddToGeoIpLogDelegate(this.WriteToLog), ref warning, ref this.countryCode))
        {
          this.SendLine("-ERR Sorry, this server does not allow connections from " + this.countryCode);
          throw new Exception("Connection from banned country " + this.countryCode);
        }
        // When the local bind address maps to a domain group, that group becomes the default for
        // authentication; otherwise domainGroup stays empty.
        DomainGroupRecord domainGroupByBindAddress = DomainsAndGroups.GetDomainGroupByBindAddress(this.ServerSettings.ConnectionString, this.LocalPeer);
        if (domainGroupByBindAddress != null)
          domainGroup = domainGroupByBindAddress.Name;
        string greeting = ServerGreetings.GetGreeting(this.ServerSettings.ConnectionString, "POP3", this.GetLocalHost());
        // With APOP on, the timestamp is appended to the greeting and also kept in banner for the
        // later digest check.
        if (this.ServerOptions.EnableAPOP)
        {
          banner = this.GenerateAPOPBanner();
          greeting = greeting + " " + banner;
        }
        this.SendLine("+OK " + greeting);
        // The command loop runs until quit is set by QUIT or by a lockout. Any exception,
        // including a dropped connection, leaves it through the outer catch.
        bool quit = false;
        do
        {
          // A null line means the peer closed the connection, which is turned into an exception so
          // the normal cleanup runs.
          string line = this.ReceiveLine();
          if (line == null)
            throw new Exception("Connection was unexpectedly interrupted by remote host");
          // Rewrites the two-word "AUTH PLAIN" into the single token "auth_plain" so ServerCommand
          // parses it as one command. Substring(10) keeps everything after those ten characters,
          // so "AUTH PLAIN abc" becomes "auth_plain abc".
          if (line.ToLower().StartsWith("auth plain"))
            line = "auth_plain" + line.Substring(10);
          ++this.commandsReceived;
          // ServerCommand splits the line into a command word and its arguments; command matching
          // below is case-insensitive.
          ServerCommand serverCommand = new ServerCommand(line);
          switch (serverCommand.Command.ToLower(this.cultureInfo))
          {
            case "capa":
              this.SendLine("+OK Capability list follows");
              this.SendLine("USER");
              this.SendLine("SASL PLAIN");
              this.SendLine("TOP");
              this.SendLine("UIDL");
              // STLS is advertised only when a certificate is loaded, STARTTLS is not disabled for
              // POP and the connection is not already encrypted. The same conditions govern the
              // stls case.
              if (GlobalObjects.cert != null && !this.ServerOptions.DisablePopStartTls && !this.IsSecure)
                this.SendLine("STLS");
              this.SendLine(".");
              continue;
            case "stls":
              if (GlobalObjects.cert != null && !this.ServerOptions.DisablePopStartTls)
              {
                if (this.IsSecure)
                  this.SendLine("-ERR Not supported in secure mode");
                else
                {
                  this.SendLine("+OK Begin TLS negotiation now");
                  // The log tag changes to SPOP before the handshake, so every later log line for
                  // this session shows it as encrypted.
                  this.logStr = "SPOP";
                  this.SwitchToSSL();
                }
              }
              else
                this.SendLine("-ERR Not supported");
              continue;
            case "auth_plain":
              // In secure-only mode, logins over plain text are refused until STLS has run. The
              // rule applies only while STLS can actually be offered, that is with a certificate
              // present and STARTTLS enabled. The same guard is repeated for APOP and USER.
              if ((GlobalObjects.secureOnly || this.ServerOptions.OnlySecurePop3) && GlobalObjects.cert != null && !this.ServerOptions.DisablePopStartTls && !this.IsSecure)
              {
                this.SendLine("-ERR Must issue STLS command first");
                continue;
              }
              else
              {
                // A second login in the same session is rejected rather than switching mailboxes.
                if (userId > -1)
                {
                  this.SendLine("-ERR Already authenticated");
                  continue;
                }
                else
                {
                  string credentials = null;
                  // With no argument the client is sent an empty "+ " continuation and the
                  // credentials arrive on the next line. With one argument they are taken inline,
                  // and with more, credentials stays null and is treated as invalid parameters.
                  if (serverCommand.Arguments.Count == 0)
                  {
                    this.SendLine("+ ");
                    credentials = this.ReceiveLine();
                  }
                  else if (serverCommand.Arguments.Count == 1)
                    credentials = serverCommand.Arguments[0];
                  if (credentials != null)
                  {
                    // Invalid base64 makes Convert.FromBase64String throw a FormatException, which
                    // leaves the loop through the outer catch and ends the session.
                    byte[] bytes = Convert.FromBase64String(credentials);
                    // The decoded text is split on NUL characters after leading and trailing NULs
                    // are trimmed. A typical "\0bob\0pw" becomes "bob\0pw" and splits into two
                    // parts. "bob\0bob\0pw" gives three parts whose first two match.
                    string[] strArray = Encoding.ASCII.GetString(bytes).Trim(new char[1]).Split(new char[1]);
                    userName = "";
                    string user = "";
                    // Only these two shapes yield credentials. In both, the local named user holds
                    // the last part, which is passed as the password. Any other shape leaves the
                    // name and password empty, so authentication is attempted with empty strings.
                    if (strArray.Length == 3 && strArray[0] == strArray[1])
                    {
                      userName = strArray[0];
                      user = strArray[2];
                    }
                    else if (strArray.Length == 2)
                    {
                      userName = strArray[0];
                      user = strArray[1];
                    }
                    // On success Authenticate sets userId and may replace domainGroup through the
                    // ref parameters.
                    if (Users.Authenticate(this.ServerSettings.ConnectionString, userName, user, ref userId, ref domainGroup))
                    {
                      // The login name is narrowed with PickUserName and then replaced by the
                      // principal user name when one exists, so the inbox path below is built from
                      // the account's own name rather than an alias.
                      userName = userName.PickUserName();
                      string principalUserName = Users.GetPrincipalUserName(this.ServerSettings.ConnectionString, userName, domainGroup, true);
                      if (principalUserName != "")
                        userName = principalUserName;
                      // Disabled accounts and accounts without POP3 access are refused after a
                      // correct password. userId goes back to -1, so the session stays
                      // unauthenticated.
                      if (this.UserDisabled(userId))
                      {
                        userName = "";
                        userId = -1;
                        this.SendLine("-ERR Account is disabled");
                      }
                      else if (this.NoPopAccess(userId))
                      {
                        userName = "";
                        userId = -1;
                        this.SendLine("-ERR Account does not have POP3 access");
                      }
                      else
                      {
                        this.SendLine("+OK Mailbox ready");
                        userName = userName.PickUserName();
                        string principalUserName2 = Users.GetPrincipalUserName(this.ServerSettings.ConnectionString, userName, domainGroup, true);
                        if (principalUserName2 != "")
                          userName = principalUserName2;
                        // The inbox snapshot is loaded only after the +OK is sent. The snapshot,
                        // the reset of recent flags, the login info update and the POP-before-SMTP
                        // validation all depend on the resolved userName and domainGroup.
                        string userInboxName = this.MakeUserInboxName(userName, domainGroup);
                        // Every later message command indexes this list by 1-based number.
                        this.popItems = Mailboxes.FillPopItems(this.ServerSettings.ConnectionString, userInboxName);
                        Mailboxes.ResetRecent(this.ServerSettings.ConnectionString, userInboxName);
                        Users.UpdateLoginInfo(this.ServerSettings.ConnectionString, userId, "POP3", this.Peer);
                        // Records the peer address as having logged in, which the SMTP side can
                        // use as POP-before-SMTP validation.
                        if (this.ServerOptions.EnablePopBeforeSmtp)
                          PopBeforeSmtp.UpdateValidation(this.ServerSettings.ConnectionString, this.Peer);
                        // Clears the user's whitelist queue when auto-whitelisting is installed.
                        if (InterfaceConstructors.AutoWhitelistingInstalled())
                          Users.WipeWhitelistQueue(this.ServerSettings, userName, domainGroup);
                        this.ForceWriteToLog(string.Format("User {0} has been logged in.  Mailbox contains {1} messages", userName, this.popItems.Count));
                        this.ProcessorId = string.Format("POP3: {0},{1},{2},{3}", this.StartDateTime, this.Peer, userName, domainGroup);
                      }
                    }
                    else
                    {
                      userName = "";
                      userId = -1;
                      domainGroup = "";
                      // RegisterWithLockout returns true once this failure pushes the address into
                      // lockout. In that case the session ends by exception instead of sending
                      // "-ERR LOGIN failed".
                      if (this.RegisterWithLockout("Invalid POP3 credentials"))
                      {
                        // The plain-text failed password is logged only through WriteToLog, and
                        // only when ShowFailedPasswords is set.
                        if (this.ServerOptions.ShowFailedPasswords)
                          WriteToLog("Invalid password used: " + user);
                        ReportWithAbuseIPDB("18", "Too many invalid login attempts");
                        throw new Exception("You have been locked out...");
                      }
                      else
                      {
                        SendLine("-ERR LOGIN failed");
                        if (this.ServerOptions.ShowFailedPasswords)
                          WriteToLog("Invalid password used: " + user);
                        StatsManager.IncrementAuthErrors(ServerSettings.ConnectionString);
                        if (!ServerOptions.NoEventLog)
                          ServiceUtils.AddWarningToEventLog("Attempt of unathorized login. Protocol: POP3, IP address: " + Peer, "GalraNexMailServerNet");
                        continue;
                      }
                    }
                  }
                  else if (this.RegisterWithLockout("Invalid POP3 credentials"))
                  {
                    // A missing credentials line also counts toward lockout. On lockout quit ends
                    // the loop normally instead of throwing.
                    this.SendLine("-ERR You have been locked out...");
                    ReportWithAbuseIPDB("18", "Too many invalid login attempts");
                    quit = true;
                  }
                  else
                    this.SendLine("-ERR Invalid parameters");
                  continue;
                }
              }
            case "apop":
              // APOP follows the same secure-only guard, the same duplicate-login check and the
              // same post-login steps as AUTH PLAIN, but it needs APOP to be enabled and takes
              // exactly two arguments: the user name and the digest.
              if ((GlobalObjects.secureOnly || this.ServerOptions.OnlySecurePop3) && GlobalObjects.cert != null && !this.ServerOptions.DisablePopStartTls && !this.IsSecure)
              {
                this.SendLine("-ERR Must issue STLS command first");
                continue;
              }
              else
              {
                if (userId > -1)
                {
                  this.SendLine("-ERR Already authenticated");
                  continue;
                }
                else if (!this.ServerOptions.EnableAPOP)
                {
                  this.SendLine("-ERR APOP is not enabled");
                  continue;
                }
                else
                {
                  // Any other argument count counts as a failed attempt toward lockout.
                  if (serverCommand.Arguments.Count == 2)
                  {
                    userName = serverCommand.Arguments[0];
                    string r1Digest = serverCommand.Arguments[1];
                    // The digest is checked against the banner sent in this session's greeting;
                    // banner is empty when APOP was off at connect time.
                    if (Users.AuthenticateWithMD5(ServerSettings.ConnectionString, userName, r1Digest, banner, ref userId, ref domainGroup))
                    {
                      userName = userName.PickUserName();
                      string principalUserName = Users.GetPrincipalUserName(ServerSettings.ConnectionString, userName, domainGroup, true);
                      if (principalUserName != "")
                        userName = principalUserName;
                      if (UserDisabled(userId))
                      {
                        userName = "";
                        userId = -1;
                        SendLine("-ERR Account is disabled");
                      }
                      else if (NoPopAccess(userId))
                      {
                        userName = "";
                        userId = -1;
                        SendLine("-ERR Account does not have POP3 access");
                      }
                      else
                      {
                        this.SendLine("+OK Mailbox ready");
                        userName = userName.PickUserName();
                        string principalUserName2 = Users.GetPrincipalUserName(this.ServerSettings.ConnectionString, userName, domainGroup, true);
                        if (principalUserName2 != "")
                          userName = principalUserName2;
                        string inboxName = this.MakeUserInboxName(userName, domainGroup);
                        this.popItems = Mailboxes.FillPopItems(this.ServerSettings.ConnectionString, inboxName);
                        Mailboxes.ResetRecent(this.ServerSettings.ConnectionString, inboxName);
                        Users.UpdateLoginInfo(this.ServerSettings.ConnectionString, userId, "POP3", this.Peer);
                        if (this.ServerOptions.EnablePopBeforeSmtp)
                          PopBeforeSmtp.UpdateValidation(this.ServerSettings.ConnectionString, this.Peer);
                        if (InterfaceConstructors.AutoWhitelistingInstalled())
                          Users.WipeWhitelistQueue(this.ServerSettings, userName, domainGroup);
                        this.ForceWriteToLog(string.Format("User {0} has been logged in.  Mailbox contains {1} messages", userName, this.popItems.Count));
                        this.ProcessorId = string.Format("POP3: {0},{1},{2},{3}", this.StartDateTime, this.Peer, userName, domainGroup);
                      }
                    }
                    else
                    {
                      userName = "";
                      userId = -1;
                      domainGroup = "";
                      // After a lockout the session ends by exception. Unlike the AUTH PLAIN
                      // branch, no failed password is logged here because APOP carries only a
                      // digest.
                      if (this.RegisterWithLockout("Invalid POP3 credentials"))
                      {
                        ReportWithAbuseIPDB("18", "Too many invalid login attempts");
                        throw new Exception("You have been locked out...");
                      }
                      else
                      {
                        this.SendLine("-ERR LOGIN failed");
                        StatsManager.IncrementAuthErrors(this.ServerSettings.ConnectionString);
                        if (!this.ServerOptions.NoEventLog)
                          ServiceUtils.AddWarningToEventLog("Attempt of unathorized login. Protocol: POP3, IP address: " + this.Peer, "GalraNexMailServerNet");
                        continue;
                      }
                    }
                  }
                  else if (this.RegisterWithLockout("Invalid POP3 credentials"))
                  {
                    ReportWithAbuseIPDB("18", "Too many invalid login attempts");
                    this.SendLine("-ERR You have been locked out...");
                    quit = true;
                  }
                  else
                    this.SendLine("-ERR Invalid parameters");
                  continue;
                }
              }
            case "user":
              if ((GlobalObjects.secureOnly || this.ServerOptions.OnlySecurePop3) && GlobalObjects.cert != null && !this.ServerOptions.DisablePopStartTls && !this.IsSecure)
              {
                this.SendLine("-ERR Must issue STLS command first");
                continue;
              }
              else
              {
                // On a whitelisting connection a single USER argument is read as
                // "sender,recipient,uidl". Fewer than three comma-separated parts throws
                // IndexOutOfRangeException and ends the session. The three values are kept for a
                // later RETR.
                if (serverCommand.Arguments.Count == 1 & isWhitelistingConnection)
                {
                  string[] strArray = serverCommand.Arguments[0].Split(',');
                  sender = strArray[0];
                  recipient = strArray[1];
                  uidl = strArray[2];
                  this.SendLine(string.Format("+OK Send password. AWL Installed {0} Licensed {1}", InterfaceConstructors.AutoWhitelistingInstalled().ToString(), this.GetAWLLicensed()));
                  continue;
                }
                else
                {
                  // In normal mode USER only stores the name. Nothing is checked until PASS, and a
                  // bare USER with no argument counts toward lockout.
                  if (userId > -1)
                    this.SendLine("-ERR Already authenticated");
                  else if (serverCommand.Arguments.Count == 0)
                  {
                    if (this.RegisterWithLockout("Invalid POP3 credentials"))
                    {
                      this.ReportWithAbuseIPDB("18", "Too many invalid login attempts");
                      this.SendLine("-ERR You have been locked out...");
                      quit = true;
                    }
                    else
                      this.SendLine("-ERR Invalid parameters");
                  }
                  else
                  {
                    // Only the first argument is kept as the name, and a later USER before PASS
                    // overwrites it.
                    userName = serverCommand.Arguments[0];
                    this.SendLine("+OK Send password...");
                  }
                  continue;
                }
              }
            case "pass":
              // On a whitelisting connection PASS is accepted without any check and userId is not
              // changed.
              if (serverCommand.Arguments.Count == 1 & isWhitelistingConnection)
              {
                this.SendLine("+OK Authenticated (AutoWhiteListing)");
                continue;
              }
              else
              {
                if (userId > -1)
                  this.SendLine("-ERR Already authenticated");
                else if (serverCommand.Arguments.Count == 0)
                {
                  if (this.RegisterWithLockout("Invalid POP3 credentials"))
                  {
                    this.ReportWithAbuseIPDB("18", "Too many invalid login attempts");
                    this.SendLine("-ERR You have been locked out...");
                    quit = true;
                  }
                  else
                    this.SendLine("-ERR Invalid parameters");
                }
                else if (userName == "")
                {
                  // PASS before any USER counts toward lockout, just like a bare PASS.
                  if (this.RegisterWithLockout("Invalid POP3 credentials"))
                  {
                    this.ReportWithAbuseIPDB("18", "Too many invalid login attempts");
                    this.SendLine("-ERR You have been locked out...");
                    quit = true;
                  }
                  else
                    this.SendLine("-ERR Send User Name first");
                }
                else
                {
                  // Only the first whitespace-separated argument is used, so a password that
                  // contains spaces is truncated here.
                  string password = serverCommand.Arguments[0];
                  // Unlike the other two login paths, this one refuses a disabled or POP-less
                  // account before the user name is resolved, and it is the only path that posts
                  // pop3.login webhooks.
                  if (Users.Authenticate(this.ServerSettings.ConnectionString, userName, password, ref userId, ref domainGroup))
                  {
                    if (this.UserDisabled(userId))
                    {
                      userName = "";
                      userId = -1;
                      this.SendLine("-ERR Account is disabled");
                    }
                    else if (this.NoPopAccess(userId))
                    {
                      userName = "";
                      userId = -1;
                      this.SendLine("-ERR Account does not have POP3 access");
                    }
                    else
                    {
                      this.SendLine("+OK Mailbox ready");
                      userName = userName.PickUserName();
                      string principalUserName = Users.GetPrincipalUserName(this.ServerSettings.ConnectionString, userName, domainGroup, true);
                      if (principalUserName != "")
                        userName = principalUserName;
                      string inboxName = this.MakeUserInboxName(userName, domainGroup);
                      this.popItems = Mailboxes.FillPopItems(this.ServerSettings.ConnectionString, inboxName);
                      Mailboxes.ResetRecent(this.ServerSettings.ConnectionString, inboxName);
                      Users.UpdateLoginInfo(this.ServerSettings.ConnectionString, userId, "POP3", this.Peer);
                      if (this.ServerOptions.EnablePopBeforeSmtp)
                        PopBeforeSmtp.UpdateValidation(this.ServerSettings.ConnectionString, this.Peer);
                      if (InterfaceConstructors.AutoWhitelistingInstalled())
                        Users.WipeWhitelistQueue(this.ServerSettings, userName, domainGroup);
                      this.ForceWriteToLog(string.Format("User {0} has been logged in.  Mailbox contains {1} messages", userName, this.popItems.Count));
                      this.ProcessorId = string.Format("POP3: {0},{1},{2},{3}", this.StartDateTime, this.Peer, userName, domainGroup);
                      if (this.webhooksActive && this.webhookOptions.Pop3Login)
                        this.PostWebhookEvent(this.Id, this.Peer, "pop3.login", "success", userName, "User " + userName + " logged in");
                    }
                  }
                  else
                  {
                    // Auth errors are counted on every failed PASS, before the lockout decision.
                    // On lockout quit is set rather than throwing, so the loop exits normally.
                    StatsManager.IncrementAuthErrors(this.ServerSettings.ConnectionString);
                    userName = "";
                    userId = -1;
                    if (this.RegisterWithLockout("Invalid POP3 credentials"))
                    {
                      this.SendLine("-ERR You have been locked out...");
                      if (this.ServerOptions.ShowFailedPasswords)
                        WriteToLog("Invalid password used: " + password);
                      ReportWithAbuseIPDB("18", "Too many invalid login attempts");
                      quit = true;
                    }
                    else
                    {
                      this.SendLine("-ERR Invalid credentials");
                      if (this.ServerOptions.ShowFailedPasswords)
                        WriteToLog("Invalid password used: " + password);
                    }
                    // The event log warning and the failure webhook are sent whether or not this
                    // failure caused a lockout.
                    if (!this.ServerOptions.NoEventLog)
                      ServiceUtils.AddWarningToEventLog("Attempt of unathorized login. Protocol: POP3, IP address: " + this.Peer, "GalraNexMailServerNet");
                    if (this.webhooksActive && this.webhookOptions.Pop3Login)
                      this.PostWebhookEvent(this.Id, this.Peer, "pop3.login", "fail", "", "Login failed");
                  }
                }
                continue;
              }
            case "stat":
              if (userId < 0)
                this.SendLine("-ERR Not yet authenticated");
              else
              {
                // STAT sums the sizes of all snapshot items, including ones already marked by
                // DELE. Sizes 100 and 250 give "+OK 2 350".
                int totalSize = 0;
                if (this.popItems != null)
                {
                  foreach (PopItem popItem in this.popItems)
                    totalSize += popItem.Size;
                  // popItems can be null here only if a login path set userId without loading the
                  // list; otherwise "+OK 0 0" is never reached after a login.
                  this.SendLine(string.Format("+OK {0} {1}", this.popItems.Count, totalSize));
                }
                else
                  this.SendLine("+OK 0 0");
              }
              continue;
            case "list":
              if (userId < 0)
              {
                this.SendLine("-ERR Not yet authenticated");
                continue;
              }
              else
              {
                // With no argument LIST returns a multi-line listing of "number size" with 1-based
                // numbers. An empty mailbox sends just "+OK" followed by the "." terminator.
                if (serverCommand.Arguments.Count == 0)
                {
                  this.SendLine("+OK");
                  if (this.popItems.Count > 0)
                  {
                    // Builds all entries in one string and sends it unlogged, so large mailboxes
                    // do not flood the log. Trim drops the trailing line break AppendLine left
                    // after the last entry.
                    StringBuilder messages = new StringBuilder();
                    for (int index = 0; index < this.popItems.Count; ++index)
                      messages.AppendLine(string.Format("{0} {1}", index + 1, this.popItems[index].Size));
                    this.SendLineNoLogging(messages.ToString().Trim());
                  }
                  this.SendLine(".");
                  continue;
                }
                else
                {
                  try
                  {
                    // A non-numeric argument throws inside Convert.ToInt32 and is answered with
                    // "-ERR Invalid parameters"; 0 or a number above the count gives out of range.
                    int messageNumber = Convert.ToInt32(serverCommand.Arguments[0]);
                    if (messageNumber > 0 && messageNumber <= this.popItems.Count)
                      this.SendLine(string.Format("+OK {0} {1}", messageNumber, this.popItems[messageNumber - 1].Size));
                    else
                      this.SendLine("-ERR Parameter out of range");
                  }
                  catch
                  {
                    this.SendLine("-ERR Invalid parameters");
                  }
                  continue;
                }
              }
            case "uidl":
              if (userId < 0)
              {
                this.SendLine("-ERR Not yet authenticated");
                continue;
              }
              else
              {
                if (serverCommand.Arguments.Count == 0)
                {
                  // UIDL mirrors LIST but prints each item's UIDL instead of its size, using the
                  // same numbering and empty-mailbox handling.
                  this.SendLine("+OK");
                  if (this.popItems.Count > 0)
                  {
                    StringBuilder messages = new StringBuilder();
                    for (int index = 0; index < this.popItems.Count; ++index)
                      messages.AppendLine(string.Format("{0} {1}", index + 1, this.popItems[index].UIDL));
                    this.SendLineNoLogging(messages.ToString().Trim());
                  }
                  this.SendLine(".");
                  continue;
                }
                else
                {
                  try
                  {
                    int messageNumber = Convert.ToInt32(serverCommand.Arguments[0]);
                    if (messageNumber > 0 && messageNumber <= this.popItems.Count)
                      this.SendLine(string.Format("+OK {0} {1}", messageNumber, this.popItems[messageNumber - 1].UIDL));
                    else
                      this.SendLine("-ERR Parameter out of range");
                  }
                  catch
                  {
                    this.SendLine("-ERR Invalid parameters");
                  }
                  continue;
                }
              }
            case "top":
              if (userId < 0)
              {
                this.SendLine("-ERR Not yet authenticated");
                continue;
              }
              else if (serverCommand.Arguments.Count == 2)
              {
                try
                {
                  // TOP needs both a message number and a line count. The number is range-checked
                  // first, and parse failures in either argument are answered with "-ERR Invalid
                  // parameters".
                  int recNo = Convert.ToInt32(serverCommand.Arguments[0]);
                  if (recNo >= 1 && recNo <= this.popItems.Count)
                  {
                    int linesCount = Convert.ToInt32(serverCommand.Arguments[1]);
                    this.SendLine("+OK");
                    // The item's Uid, not its position, identifies the message in storage. The "."
                    // terminator is sent after SendTopNLines returns.
                    this.SendTopNLines(userName, domainGroup, this.popItems[recNo - 1].Uid, linesCount);
                    this.SendLine(".");
                  }
                  else
                    this.SendLine(string.Format("-ERR Message no {0} does not exist", recNo));
                }
                catch
                {
                  this.SendLine("-ERR Invalid parameters");
                }
                continue;
              }
              else
              {
                this.SendLine("-ERR Invalid parameters");
                continue;
              }
            case "rset":
              if (userId < 0)
              {
                this.SendLine("-ERR Not yet authenticated");
                continue;
              }
              else
              {
                // RSET clears every deletion mark and reports the full count and total size, since
                // items are never removed from the list before QUIT.
                int totalSize = 0;
                foreach (PopItem popItem in this.popItems)
                {
                  if (popItem.Deleted)
                    popItem.Deleted = false;
                  totalSize += popItem.Size;
                }
                this.SendLine(string.Format("+OK Mailbox has {0} messages ({1} octets)", this.popItems.Count, totalSize));
                continue;
              }
            case "retr":
              // On a whitelisting connection RETR serves control requests instead of mail and
              // needs exactly one argument. "1" returns the recipient's real name, "2" and "3"
              // return the success and error HTML templates, and any other value confirms the
              // queued message stored by USER.
              if (isWhitelistingConnection)
              {
                if (serverCommand.Arguments.Count != 1)
                {
                  this.SendLine("-ERR Invalid argument");
                  continue;
                }
                else
                {
                  string argument = serverCommand.Arguments[0];
                  if (!(argument == "1"))
                  {
                    if (!(argument == "2"))
                    {
                      if (!(argument == "3"))
                      {
                        // Uses the sender, recipient and uidl captured by the earlier USER
                        // command; if none was sent they are still empty strings.
                        this.ProcessConfirmation(sender, recipient, uidl);
                        continue;
                      }
                      else
                      {
                        // Templates are read from the program directory and sent whole as one
                        // line, followed by the "." terminator.
                        string fileName = this.ServerSettings.ProgramPath + "ConfirmationError.htm";
                        if (File.Exists(fileName))
                        {
                          this.SendLine("+OK Confirmation Error template follows...");
                          string msgData = this.GetMsgData(fileName);
                          this.SendLine(msgData);
                          this.SendLine(".");
                        }
                        else
                          this.SendLine("-ERR Confirmation Error template not found");
                        continue;
                      }
                    }
                    else
                    {
                      string fileName = this.ServerSettings.ProgramPath + "ConfirmationSuccess.htm";
                      if (File.Exists(fileName))
                      {
                        this.SendLine("+OK Confirmation Success template follows...");
                        string msgData = this.GetMsgData(fileName);
                        this.SendLine(msgData);
                        this.SendLine(".");
                      }
                      else
                        this.SendLine("-ERR Confirmation Success template not found...");
                      continue;
                    }
                  }
                  else
                  {
                    // "+OK" is sent before the lookup, so an unknown recipient gets an -ERR line
                    // right after the +OK instead of a listing.
                    this.SendLine("+OK Real name follows");
                    UserRecord userRecordByAddress2 = Users.GetUserRecordByAddress(this.ServerSettings.ConnectionString, recipient);
                    if (userRecordByAddress2 != null)
                    {
                      if (userRecordByAddress2.RealName != "")
                        this.SendLine(userRecordByAddress2.RealName);
                      else
                        this.SendLine(recipient);
                      this.SendLine(".");
                      continue;
                    }
                    else
                    {
                      this.SendLine(string.Format("-ERR User \"{0}\" not found", recipient));
                      continue;
                    }
                  }
                }
              }
              else
              {
                if (userId < 0)
                {
                  this.SendLine("-ERR Not yet authenticated");
                  continue;
                }
                else if (serverCommand.Arguments.Count == 1)
                {
                  try
                  {
                    // An out-of-range number is answered with -ERR. Any exception from reading the
                    // message, including the missing-file exception from GetMailBytes, is reported
                    // with its message and the session continues.
                    int recNo = Convert.ToInt32(serverCommand.Arguments[0]);
                    if (recNo >= 1 && recNo <= this.popItems.Count)
                      this.SendMessageBody(userName, domainGroup, this.popItems[recNo - 1]);
                    else
                      this.SendLine(string.Format("-ERR Message no {0} does not exist", recNo));
                  }
                  catch (Exception ex)
                  {
                    this.SendLine(string.Format("-ERR Invalid parameters ({0})", ex.Message));
                  }
                  continue;
                }
                else
                {
                  this.SendLine("-ERR Invalid parameters");
                  continue;
                }
              }
            case "noop":
              this.SendLine("+OK");
              continue;
            case "dele":
              if (userId < 0)
                this.SendLine("-ERR Not yet authenticated");
              else
              {
                // DELE only marks the item; the stored message is deleted when QUIT runs
                // PurgeMessages. A session that ends any other way deletes nothing.
                if (serverCommand.Arguments.Count == 1)
                {
                  try
                  {
                    int recNo = Convert.ToInt32(serverCommand.Arguments[0]);
                    if (recNo >= 1 && recNo <= this.popItems.Count)
                    {
                      // Marking an already marked message succeeds again and changes nothing.
                      this.popItems[recNo - 1].Deleted = true;
                      this.SendLine(string.Format("+OK Message no {0} marked", recNo));
                    }
                    else
                      this.SendLine(string.Format("-ERR Message no {0} does not exist", recNo));
                  }
                  catch
                  {
                    this.SendLine("-ERR Invalid parameters");
                  }
                }
                else
                  this.SendLine("-ERR Invalid parameters");
              }
              continue;
            case "quit":
              // The goodbye is sent synchronously before the purge, so the reply goes out even if
              // the purge is slow. PurgeMessages tolerates a null list, so QUIT before login is
              // harmless.
              this.SendLineSync("+OK Goodbye");
              PurgeMessages(this.popItems, userName, domainGroup);
              if (this.webhooksActive && this.webhookOptions.Pop3Logout)
                this.PostWebhookEvent(this.Id, this.Peer, "pop3.logout", "success", userName, string.Format("User {0} logged out", userName));
              // A short pause before the loop exits and the finally block closes the socket.
              Thread.Sleep(200);
              quit = true;
              continue;
            case "connlist":
              if (this.isTrustedConnection)
              {
                this.SendLine("+OK");
                // Lists the ProcessorId of every registered POP3 session, including this one. Only
                // trusted connections may run it.
                foreach (PopProcessor popProcessor in (List<AbstractProcessor>) Connections.Pop)
                  this.SendLine(popProcessor.ProcessorId);
                this.SendLine(".");
              }
              else
                this.SendLine("-ERR This command will work only for connections from trusted IP addresses");
              continue;
            default:
              this.SendLine("-ERR Unknown command");
              continue;
          }
        }
        while (!quit);
      }
      catch (Exception ex)
      {
        // Every session-ending condition lands here, from admission refusals to dropped
        // connections. The log line includes the inner exception message when there is one.
        Exception exception = ex;
        if (exception.InnerException != null)
          this.WriteToLog("Error: " + exception.Message + " - " + exception.InnerException.Message);
        else
          this.WriteToLog("Error: " + exception.Message);
        // The error webhook is posted when any POP3 webhook option is enabled.
        if (this.webhooksActive && (this.webhookOptions.Pop3Connect || this.webhookOptions.Pop3Disconnect || this.webhookOptions.Pop3Login || this.webhookOptions.Pop3Logout))
          this.PostWebhookEvent(this.Id, this.Peer, "pop3.error", "fail", userName, "Error: " + exception.Message);
      }
      finally
      {
        try
        {
          // A close failure is logged and ignored, so the cleanup steps below still run.
          this.ASocket.Close();
        }
        catch (Exception ex)
        {
          this.ForceWriteToLog("Error closing the socket: " + ex.GetExtendedExceptionMessage());
        }
        this.ForceWriteToLog(string.Format("POP3 Connection {0:d6} on {1} ({2}) with {3} ({4}) ended", this.Id, this.LocalPeer, this.LocalPort, this.Peer, this.RemotePort));
        // A connection that sent no commands at all counts toward lockout when pinging is not
        // allowed and lockout is enabled. Admission refusals also leave commandsReceived at zero.
        if (!this.ServerOptions.AllowPinging && this.commandsReceived == 0 && this.ServerOptions.EnableLockout)
        {
          this.WriteToLog("Connected, then disconnected without issuing any commands. Registering with Lockout manager.");
          if (this.RegisterWithLockout("Too many \"empty\" POP3 connections"))
            this.WriteToLog("IP address has been locked out");
        }
        // Removes this session so it no longer counts toward PopLimit or appears in CONNLIST.
        if (Connections.Pop.Contains((AbstractProcessor) this))
          Connections.Pop.SafeRemove((AbstractProcessor) this);
        this.ForceWriteToLog(string.Format("Number of current POP3 connections: {0}", Connections.Pop.Count));
        if (this.webhooksActive && this.webhookOptions.Pop3Disconnect)
          this.PostWebhookEvent(this.Id, this.Peer, "pop3.disconnect", "success", "", "POP3 connection closed");
      }
    }
    /// <summary>
    /// Feeds the "Licensed" field of the whitelisting USER reply; it is "No" when the module is
    /// absent or unlicensed.
    /// </summary>
    private string GetAWLLicensed()
    {
      if (!InterfaceConstructors.AutoWhitelistingInstalled())
        return "No";
      return InterfaceConstructors.GetAutoWhitelisting().IsLicensed() ? "Yes" : "No";
    }
    /// <summary>
    /// Completes an auto-whitelisting confirmation. The recipient is looked up and the held message
    /// is read from their whitelist queue by uidl. It is delivered to the recipient as coming from
    /// sender, deleted from the queue, and sender is added to the recipient's whitelist. The reply
    /// is a short multi-line status.
    /// </summary>
    private void ProcessConfirmation(string sender, string recipient, string uidl)
    {
      UserRecord userRecordByAddress = Users.GetUserRecordByAddress(this.ServerSettings.ConnectionString, recipient);
      if (userRecordByAddress != null)
      {
        string memberQueueName = this.MakeUserWhitelistQueueName(userRecordByAddress.UserName, userRecordByAddress.DomainGroup);
        // A missing queue file is treated as an already processed confirmation, so repeating a
        // confirmation is answered with +OK and an "Error" status rather than -ERR.
        if (File.Exists(memberQueueName + "\\" + uidl + ".eml"))
        {
          string msgData = this.GetMsgData(memberQueueName + "\\" + uidl + ".eml");
          // The delivery item targets only the recipient's domain and one recipient, and sender is
          // used for both sender arguments.
          DomainDeliveryItem domainDeliveryItem = new DomainDeliveryItem(recipient.PickDomain());
          domainDeliveryItem.Recipients.Add(new DsnRecipient(recipient));
          new LocalDeliveryHandler(this.Id, this.ServerSettings, this.ServerOptions, this.ImapServer, this.SecureImapServer).DeliverLocally(domainDeliveryItem, sender, sender, msgData, "AutoWhiteListing", this.Peer, "autoWhitelisting", false, this.LocalPeer, "", "");
          // Removes the queued copy after local delivery, which is why a second confirmation finds
          // no file.
          Mailboxes.DeleteMessage(this.ServerSettings.ConnectionString, memberQueueName, uidl);
          if (!userRecordByAddress.WhiteList.ToLower().Contains(sender.ToLower()))
          {
            userRecordByAddress.Password = "";
            userRecordByAddress.ConfirmPassword = "";
            // Password and ConfirmPassword are blanked on the record handed to UpdateUser.
            userRecordByAddress.WhiteList = userRecordByAddress.WhiteList == "" ? sender : userRecordByAddress.WhiteList + "," + sender;
            Users.UpdateUser(this.ServerSettings.ConnectionString, userRecordByAddress, this.ServerOptions);
          }
          this.SendLine("+OK Message follows");
          this.SendLine("Success");
          this.SendLine("Message has been successfully delivered to inbox");
          this.SendLine(".");
        }
        else
        {
          this.SendLine("+OK Message has been already processed");
          this.SendLine("Error");
          this.SendLine("Possibly, the message has been already processed.");
          this.SendLine(".");
        }
      }
      else
        this.SendLine(string.Format("-ERR User \"{0}\" not found", recipient));
    }
    /// <summary>
    /// Reads the whole file as text with the StreamReader default, which is UTF-8 with
    /// byte-order-mark detection.
    /// </summary>
    private string GetMsgData(string fileName)
    {
      string end;
      using (StreamReader streamReader = new StreamReader(fileName))
        end = streamReader.ReadToEnd();
      return end;
    }
    /// <summary>
    /// Looks up the user record fresh by id on each call, so UserDisabled and NoPopAccess make
    /// separate lookups.
    /// </summary>
    private bool NoPopAccess(int userId)
    {
      return Users.GetUserRecord(this.ServerSettings.ConnectionString, userId).NoPop3;
    }
    private bool UserDisabled(int userId)
    {
      return Users.GetUserRecord(this.ServerSettings.ConnectionString, userId).Disabled;
    }
    /// <summary>
    /// Runs only from QUIT. It collects the RecNo and UIDL of each marked item in matching order
    /// and deletes them in a single call. With no list, an empty list or nothing marked it does
    /// nothing and logs nothing.
    /// </summary>
    private void PurgeMessages(List<PopItem> popItems, string userName, string domainGroup)
    {
      if (popItems == null || popItems.Count == 0)
        return;
      // The inbox path is rebuilt from the names resolved at login; before login userName is
      // empty, but the early return above has already left by then.
      string userInboxName = this.MakeUserInboxName(userName, domainGroup);
      List<int> intList = new List<int>();
      List<string> stringList = new List<string>();
      foreach (PopItem current in popItems)
      {
        if (current.Deleted)
        {
          intList.Add(current.RecNo);
          stringList.Add(current.UIDL);
        }
      }
      // Skips the storage call when nothing was marked.
      if (intList.Count <= 0)
        return;
      Mailboxes.DeleteMessages(this.ServerSettings.ConnectionString, userInboxName, intList.ToArray(), stringList.ToArray());
      this.WriteToLog(string.Format("Purged {0} messages", intList.Count));
    }
    /// <summary>
    /// Sends the message's header lines, the blank separator line and then up to linesCount body
    /// lines, each dot-stuffed. For a message with 5 header lines, a blank line and 10 body lines,
    /// linesCount 3 sends 6 lines followed by 3 body lines.
    /// </summary>
    private void SendTopNLines(string userName, string domainGroup, int recNo, int linesCount)
    {
      string userInboxName = this.MakeUserInboxName(userName, domainGroup);
      string Text = Mailboxes.GetMessageBody(this.ServerSettings.ConnectionString, userInboxName, recNo);
      using (StringReader stringReader = new StringReader(Text))
      {
        string line;
        // This loop stops after sending the first empty line, which is the header/body separator,
        // or at the end of the text when there is no separator.
        do
        {
          line = stringReader.ReadLine();
          if (line != null)
            this.SendLine(DotStuffLine(line));
        }
        while (!string.IsNullOrEmpty(line));
        // A zero or negative linesCount sends no body lines, and Peek stops the loop early when
        // the body is shorter than requested.
        for (int index = 0; index < linesCount && stringReader.Peek() != -1; ++index)
          this.SendLine(DotStuffLine(stringReader.ReadLine()));
      }
    }
    /// <summary>
    /// Doubles a leading dot so that a body line starting with "." is not read as the terminator:
    /// ".x" is sent as "..x".
    /// </summary>
    private static string DotStuffLine(string line)
    {
      return line.StartsWith(".") ? "." + line : line;
    }
    /// <summary>
    /// Builds the inbox directory from UsersPath, domain group and user name, so UsersPath
    /// "D:\Users", group "main" and user "bob" give "D:\Users/main/bob/INBOX/" before NormalizePath
    /// adjusts the separators.
    /// </summary>
    private string MakeUserInboxName(string userName, string domainGroup)
    {
      return (this.ServerSettings.UsersPath + "/" + domainGroup + "/" + userName + "/INBOX/").NormalizePath(false);
    }
    private string MakeUserWhitelistQueueName(string userName, string domainGroup)
    {
      return (this.ServerSettings.UsersPath + "/" + domainGroup + "/" + userName + "/WhitelistQueue/").NormalizePath(false);
    }
    /// <summary>
    /// Sends the raw message as a single block between "+OK" and ".". Bytes go straight to the
    /// stream rather than through SendLine, so the content is not re-encoded or logged.
    /// </summary>
    private void SendMessageBody(string userName, string domainGroup, PopItem popItem)
    {
      byte[] mailBytes = this.GetMailBytes(userName, domainGroup, popItem);
      // Code page 28591 is ISO-8859-1, which maps every byte to one character and back, so the
      // text round trip below leaves all bytes unchanged while the dots are stuffed.
      Encoding byteEncoding = Encoding.GetEncoding(28591);
      string text = byteEncoding.GetString(mailBytes);
      // Dot-stuffs every line that starts with "." after a CRLF; "\r\n.sig" becomes "\r\n..sig".
      string stuffed = text.Replace("\r\n.", "\r\n..");
      // The first line has no preceding CRLF, so it is stuffed separately.
      if (stuffed.StartsWith("."))
        stuffed = "." + stuffed;
      // Ensures the content ends in CRLF so the "." that follows sits on a line of its own.
      if (!stuffed.EndsWith("\r\n"))
        stuffed += "\r\n";
      byte[] bytes = byteEncoding.GetBytes(stuffed);
      this.SendLine("+OK");
      WriteToLog(string.Format("Sending {0} bytes...", bytes.Length));
      this.Stream.Write(bytes, 0, bytes.Length);
      this.SendLine(".");
    }
    /// <summary>
    /// Reads the stored message by the item's Uid. Storage signals a missing file by returning the
    /// bytes of the text "NOTFOUND". In that case the orphaned index entry is removed by RecNo and
    /// an exception is thrown, which the RETR handler reports to the client.
    /// </summary>
    private byte[] GetMailBytes(string userName, string domainGroup, PopItem popItem)
    {
      string userInboxName = this.MakeUserInboxName(userName, domainGroup);
      byte[] messageBytes = Mailboxes.GetMessageBytes(this.ServerSettings.ConnectionString, userInboxName, popItem.Uid);
      if (Encoding.UTF8.GetString(messageBytes) == "NOTFOUND")
      {
        Mailboxes.DeleteOrphanedFetchItem(this.ServerSettings.ConnectionString, popItem.RecNo);
        throw new Exception("The message file was not found");
      }
      return messageBytes;
    }
    /// <summary>
    /// Copies settings into the base class before the connection runs. The timeout comes from the
    /// shared SMTP/POP option, and the TLS version flags come from the inbound options. IsSecure
    /// decides whether logs start tagged POP3 or SPOP.
    /// </summary>
    public PopProcessor(IServerSettings serverSettings, IServerOptions serverOptions, AbstractServer server, ImapServer imapServer, ImapServer secureImapServer, bool isSecure)
    {
      this.ServerSettings = serverSettings;
      this.ServerOptions = serverOptions;
      this.Timeout = serverOptions.SmtpPopTimeout;
      this.Server = server;
      this.ImapServer = imapServer;
      this.SecureImapServer = secureImapServer;
      IsSecure = isSecure;
      this.Tls1 = serverOptions.InTls1;
      this.Tls11 = serverOptions.InTls11;
      this.Tls12 = serverOptions.InTls12;
      this.Tls13 = serverOptions.InTls13;
      // AbuseIPDB settings are loaded per connection from the database named by the connection
      // string, and RunPopService reads them during admission.
      this.AbuseSettings = new AbuseIPDBSettings(this.ServerSettings.ConnectionString);
      if (!this.IsSecure)
      {
        logStr = "POP3";
      }
      else
      {
        logStr = "SPOP";
      }
    }
  }
}
