/*
 * Runs one SMTP session, from accepted connection to closed socket, for either the primary or the
 * secondary listener as chosen by Secondary. The connection is first entered in the shared
 * Connections list and then screened against IP allow lists, connection limits, licence state,
 * bans, AbuseIPDB, lockout, GeoIP and an AfterConnect plugin before any greeting is sent. A
 * command loop then reads one line at a time and dispatches on the command, building the envelope
 * in mailFrom and rcptTo, tracking authorization in authUser and stopping once lockRequested is
 * set. An exception that escapes the loop is logged and reported by the outer catch, and the
 * finally block closes the socket, unregisters the connection and may report an empty connection
 * to the lockout manager.
 */
using Galranex.AbstractServices;
using Galranex.MailServer.AbuseIPDB;
using Galranex.MailServer.Archiver;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.DKIM;
using Galranex.MailServer.DMARC;
using Galranex.MailServer.Spf;
using Galranex.MailServer.Webhooks;
using Galranex.Internet;
using Galranex.Delivery;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using Galranex.Plugins;
using Galranex.MailServer.ClamAntiVirus;
using Galranex.MailServer.Utils;

namespace Galranex.Smtp
{
	  public partial class SmtpProcessor : AbstractProcessor
  {
    #region proc ProcessSmtp

    /// <summary>
    /// Returns only after the session has ended and the socket has been closed. Session state such
    /// as authUser, mailFrom, rcptTo, greylist and the containsLocals and containsExternals flags
    /// lives in instance fields rather than locals, so it carries over from one command to the
    /// next.
    /// </summary>
    protected void ProcessSmtp()
		{

            // webhooksActive is read once per session and gates every later webhook post. The
            // connect event is posted before any screening runs, so peers that are rejected below
            // are still reported as connected.
            WebhookList webhooks = new WebhookList();
            webhooksActive = webhooks.WebhooksActive();
            if (webhooksActive && webhookOptions.SmtpConnect) { 
                PostWebhookEvent(Id, Peer, "smtp.connect", "success", "", "Received SMTP connection");
            }
			// str is a scratch buffer shared by the AUTH LOGIN exchange and the pipelining reads
			// further down.
			String str="";
			// ProcessorId names the session in connlist output. After a successful mailbox login
			// it is rebuilt with the user name and domain group added.
			if (Secondary)
			{
				ForceWriteToLog(String.Format("Received Secondary SMTP connection on {0} ({1}) from {2} ({3})",LocalPeer,LocalPort,Peer,RemotePort));
				ProcessorId = String.Format("SECSMTP: {0},{1}",StartDateTime, Peer);
				  StatsManager.IncrementTotalSecSmtp(ServerSettings.ConnectionString);
			}
			else
			{
				ForceWriteToLog(String.Format("Received SMTP connection on {0} ({1}) from {2} ({3})",LocalPeer,LocalPort,Peer,RemotePort));
				ProcessorId = String.Format("SMTP: {0},{1}",StartDateTime,Peer);
				  StatsManager.IncrementTotalSmtp(ServerSettings.ConnectionString);
			}

			//Add to the corresponding lists...
			if (Secondary)
			{
				// The connection is added to its list before the limit check below runs. The count
				// compared there therefore already includes this session.
				Connections.SecSmtp.SafeAdd(this);
				ForceWriteToLog(String.Format("Number of current secondary SMTP connections: {0}",Connections.SecSmtp.Count));
			}
			else
			{
				Connections.Smtp.SafeAdd(this);
				ForceWriteToLog(String.Format("Number of current SMTP connections: {0}",Connections.Smtp.Count));
			}

			// Every rejection in the screening below sends its reply first and then throws. The
			// outer catch logs the reason, and the finally block still closes the socket and
			// removes the connection from its list.
			try
			{

				// When an IP list file is loaded and has entries, it acts as an allow list. A peer
				// that matches none of its entries is refused with 501.
				if (IpListFile!=null && IpListFile.HasData)
					if (!IpListFile.IsMatch(Peer))
					{
						SendLine("501 This server does not accept connections from your IP address");
						throw new Exception("IP address not allowed");
					}

				// Applies the same allow-list rule through the global allowedOnlyHosts filter, but
				// only while EnableAllowedOnlyAddresses is set.
				if (ServerOptions.EnableAllowedOnlyAddresses)
					if (!GlobalObjects.allowedOnlyHosts.IsMatch(Peer))
					{
						SendLine("501 This server accepts mail only from limited number of IP addresses");
						throw new Exception("Not in a list of allowed IP addresses");
					}

				//Check for # of processes
				if (Secondary && ServerOptions.SecSmtpLimit>0)
					lock(Connections.SecSmtp.LockObject)
					{
						// A limit of zero turns this check off. Because this session is already
						// counted, the test is strictly greater than: with a limit of 10, the
						// eleventh concurrent session sees Count 11 and gets 421. Count is read
						// and logged while the list's lock object is held.
						if (Connections.SecSmtp.Count > ServerOptions.SecSmtpLimit)
						{
							SendLine("421 Server too busy.  Please try later");
							ForceWriteToLog(String.Format("Secondary SMTP server busy: allowed {0}, current {1}",
								ServerOptions.SecSmtpLimit, Connections.SecSmtp.Count));
							throw new Exception("Too many SMTP connections");
						}
					}
				else if (ServerOptions.SmtpLimit>0)
					lock(Connections.Smtp.LockObject)
					{
						if (Connections.Smtp.Count > ServerOptions.SmtpLimit)
						{
							SendLine("421 Server too busy.  Please try later");
							ForceWriteToLog(String.Format("SMTP server busy: allowed {0}, current {1}",
								ServerOptions.SmtpLimit, Connections.Smtp.Count));
							throw new Exception("Too many SMTP connections");
						}
					}

				//Check For Expiry...
				if (StaticObjects.Expires>DateTime.Today.AddDays(35) && !StaticObjects.LicenseIsSigned)
				{
					// Reached when the licence expiry lies more than 35 days after today and the
					// licence is not signed. For example, an unsigned licence expiring 60 days
					// from now is refused here.
					SendLine("501 License of this mail server uses old validation method");
					throw new Exception("License of this mail server uses old validation method");
				}

				// Any licence whose expiry has already passed refuses the connection, whether or
				// not it is signed.
				if (DateTime.Now>StaticObjects.Expires)
				{
					SendLine("501 Your license of mail server has expired...");
					throw new Exception("License of mail server has expired");
				}
				// Only secondary sessions also require Security.SupportOK to accept the stored
				// licence.
				if (Secondary && !Security.SupportOK(ServerSettings.License))
				{
					SendLine("501 This server was built after your support expiry date...");
					throw new Exception("Support has expired.  Please extend your support, or revert to earlier version...");
				}

				// A banned peer is logged and counted in the statistics before the exception ends
				// the session.
				if (ServerOptions.EnableBannedAddresses)
					//Check for banned addresses
					if (GlobalObjects.bannedFilters.IsMatch(Peer))
					{	//If banned, send display error...
						SendLine("501 Sorry, your IP address has been banned by server administrator");
						ForceWriteToLog("Connection from banned IP address. Disconnecting");
						  StatsManager.IncrementBannedHosts(ServerSettings.ConnectionString);
						throw new Exception("Connection from banned IP address");
					}


				// Check with AbuseIPDB
				if (AbuseSettings.Enabled)
				{
					// The AbuseIPDB lookup is skipped for trusted connections. For other peers,
					// the database object logs through ForceWriteToLog, and abuseConfidenceScore
					// receives the score as an out value of the lookup.
					if (!isTrustedConnection)
					{
						AbuseIPDBDatabases db = new AbuseIPDBDatabases(ServerSettings.ConnectionString);
						db.OnAddToLog += new AbuseIPDBDatabases.AddToLogDelegate(ForceWriteToLog);
						if (db.InAbuseIPDB(Peer, out abuseConfidenceScore))
						{
							SendLine("501 Sorry, your IP address is blacklisted by AbuseIPDB.com. Rejecting.");
							StatsManager.IncrementAbuseIPDB(ServerSettings.ConnectionString);
							throw new Exception("Connection from AbuseIPDB blocked IP address");
						}
					}
					else
					{
						ForceWriteToLog("Skipping AbuseIPDB. Trusted connection.");
					}
				}

				// LockedOut checks the lockout state for this peer. Peers already rejected by the
				// checks above never reach this point, so they are not counted here.
				if (LockedOut())
				{	//Politely tell this IP address has been locked out...
					SendLine("501 Sorry, your IP address has been locked out...");
					throw new Exception("Connection from locked IP address");
				}

				// countryCode is cleared for each session and filled by GeoIP.MatchAtConnection,
				// which returns true when the peer's country is not allowed. The primary and
				// secondary listeners each have their own enable flag.
				string ct = "";
				countryCode = "";
				if ((Secondary ? ServerOptions.GeoIpSecSmtp : ServerOptions.GeoIpSmtp))
					if (GeoIP.MatchAtConnection(ServerOptions, ServerSettings.ConnectionString, Peer,
						new AddToGeoIpLogDelegate(WriteToLog), ref ct, ref countryCode))
					{
						SendLine("501 Sorry, this server does not allow connections from " + countryCode );
						StatsManager.IncrementGeoIp(ServerSettings.ConnectionString);
						throw new Exception("Connection from banned country " + countryCode);
					}

				// isPlus marks the MailServerPlus build. In RCPT TO it skips the local
				// domain-group branch and blocks remote relaying, which leaves only mailbag and
				// exception-domain recipients.
				bool isPlus = (StaticObjects.PgmId == PgmIdEnum.MailServerPlus);
				Boolean allowRemoteDelivery = ServerOptions.AllowRemoteDelivery;

				// SmtpNoRelayOnPrimary turns relaying off for the primary listener only. The
				// secondary listener keeps the global AllowRemoteDelivery value.
				if (!Secondary && ServerOptions.SmtpNoRelayOnPrimary) allowRemoteDelivery = false;

				// The domain group bound to the local address supplies the host name and greeting
				// below and seeds the domain group used by AUTH LOGIN. It is null when no group is
				// bound to LocalPeer, and every later use checks for that.
				domainGroupRecord = Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroupByBindAddress(ServerSettings.ConnectionString, LocalPeer);

				// Address-verification and greylisting settings are read once per session. They
				// are then reused for every MAIL FROM and RCPT TO, including the numbers shown in
				// the 451 greylisting reply.
				addrVerificationRec = MailServer.Data.AddrVerificationRec.GetRecord(ServerSettings.ConnectionString);
				greylistingSettings = MailServer.Data.Greylisting.GetSettings(ServerSettings.ConnectionString);

				// allensFilters only records whether a ~Filters folder exists under the program
				// path. When it does, DATA passes the recipient list through PassedAllensFilters
				// before accepting the message.
				allensFilters = Directory.Exists(Path.Combine(ServerSettings.ProgramPath, "~Filters"));

				// Plugin handlers must be loaded before afterConnect, afterMailFrom and
				// afterRcptTo are tested for null, both here and in the command loop.
				LoadPluginEventHandlers();

				// A plugin can drop the connection. If it supplies its own reply text, that text
				// is sent unchanged. Otherwise the peer is registered with the lockout manager and
				// told either that it is locked out or that the connection was rejected.
				if (afterConnect != null)
				{
					bool dropConnection = false;
					string comment = "";
					ForceWriteToLog("Calling AfterConnect (Plugins)");
					afterConnect(this, Peer, ref dropConnection, ref comment);
					if (dropConnection)
					{
						if (comment != "")
						{
							SendLine(comment); //Allow plugin to specify its own text if required...
						}
						else
						{
							// RegisterWithLockout takes whether the session is authorized
							// (authUser not empty) and a reason. A true result is answered as a
							// lockout, here and at every later call; a false result gets the
							// ordinary error reply.
							if (RegisterWithLockout((authUser != ""), "Possible spam (SMTP)"))
							{
								SendLine("501 Sorry, you have been locked out...");
								ReportWithAbuseIPDB("11","Possible spam email content");
							}
							else
							{
								SendLine("501 Sorry, your connection has been rejected");
							}
							StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
						}
						throw new Exception("Connection rejected by plugin");
					}
				}


				//Prepare greeting...


				localHost = GetLocalHost();
				// A non-empty LocalHost in the bound domain group overrides the default from
				// GetLocalHost. The chosen name then fills the greeting.
				if (domainGroupRecord != null)
				{
					if (!(String.IsNullOrEmpty(domainGroupRecord.LocalHost)))
					{
						localHost = domainGroupRecord.LocalHost;
					}
				}
				// A non-empty per-group greeting template takes priority. Otherwise the stored
				// SMTP greeting is used, filled with the same host name.
				string tmpGreeting;
				if (domainGroupRecord != null)
				{
					if (!(String.IsNullOrEmpty(domainGroupRecord.SmtpGreeting)))
					{
						tmpGreeting = ServerGreetings.FillSMTPGreeting(domainGroupRecord.SmtpGreeting, localHost);
					}
                    else
                    {
    					tmpGreeting = ServerGreetings.GetGreeting(ServerSettings.ConnectionString,"SMTP", localHost);
                    }
				}
                else
                {
					tmpGreeting = ServerGreetings.GetGreeting(ServerSettings.ConnectionString,"SMTP", localHost);
				}

				// commandsReceived counts the lines handled by the loop. The finally block reads
				// it to detect connections that sent no command at all.
				commandsReceived = 0;
				SendGreeting(tmpGreeting);

				// lockRequested ends the loop once the current command has finished.
				// tryTooManyTimes is set after an oversized message, so that the next unknown
				// command also ends the session.
				bool lockRequested = false;
				bool tryTooManyTimes = false;

				// authUser is the single marker of an authorized session. Empty means
				// unauthorized; any other value relaxes the relay, greylisting and lockout
				// handling below. Trusted hosts receive a fixed marker value.
				if (isTrustedConnection)
				{
					authUser = "TrustedIPOrHost";
					ForceWriteToLog("Trusted IP or host");
					  StatsManager.IncrementTrustedHosts(ServerSettings.ConnectionString);
				}

				// A peer that recently authenticated through POP counts as authorized when
				// POP-before-SMTP is enabled and that validation falls inside PbsValidityInterval.
				if (ServerOptions.EnablePopBeforeSmtp)
					if (PopBeforeSmtp.IsValidated(ServerSettings.ConnectionString, Peer, ServerOptions.PbsValidityInterval))
					{
						authUser = "PopBeforeSmtp";
						ForceWriteToLog("Pop before SMTP");
						  StatsManager.IncrementAuthErrors(ServerSettings.ConnectionString);
					}

				// When neither SMTP AUTH nor POP-before-SMTP is enabled, a trusted peer's marker
				// becomes Anonymous. The value is still non-empty, so the session stays
				// authorized.
				if (!(ServerOptions.EnableSmtpAuthentication || ServerOptions.EnablePopBeforeSmtp) && isTrustedConnection)
					authUser = "Anonymous";

				// Each pass reads one line and handles one command.
				do
				{
					// A null line means the peer closed the connection. The exception this raises
					// ends the session through the outer catch.
					String cmdStr = ReceiveLine();
					if (cmdStr==null) throw new Exception("Connection was unexpectedly interrupted by remote host");

					// ServerCommand splits the line into Command and Arguments. Every branch below
					// reads only those two parts.
					ServerCommand cmdObj=new ServerCommand(cmdStr);

					commandsReceived++;
					// Commands are compared lower-cased using cultureInfo. The case labels expect
					// multi-word commands as single tokens, such as auth_login, mail_from: and
					// rcpt_to:.
					switch(cmdObj.Command.ToLower(cultureInfo))
					{
						// HELO sends a greeting and records the first argument as heloParameter.
						// It does not turn on any ESMTP feature.
						case "helo":
							SendLine(String.Format("250 Welcome {0}, nice to meet you...",Peer));
							if (cmdObj.Arguments.Count>0)
							{
								heloParameter=cmdObj.Arguments[0];
							}
							break;
						// The EHLO reply is multi-line. Every extension line uses the 250-
						// continuation prefix and the final 250 HELP line closes the reply, so any
						// new extension must be sent before that line.
						case "ehlo":
							SendLine(String.Format("250-Welcome {0}, nice to meet you...",Peer));
							if (cmdObj.Arguments.Count>0)
							{
								heloParameter=cmdObj.Arguments[0];
							}
							// Both the AUTH= and the AUTH spellings are sent, so a client that
							// expects either form sees the same mechanisms. CRAM-MD5 is added to
							// both lines only when it is enabled.
							if (ServerOptions.UseAuth && ServerOptions.EnableSmtpAuthentication)
							{
								string strAuth1="250-AUTH=PLAIN LOGIN";
								string strAuth2="250-AUTH PLAIN LOGIN";
								if (ServerOptions.EnableSmtpCramMD5)
								{
									strAuth1+=" CRAM-MD5";
									strAuth2+=" CRAM-MD5";
								}
								SendLine(strAuth1);
								SendLine(strAuth2);
							}
							// SIZE is advertised in bytes. MaxAllowedMessageSize is in megabytes,
							// and shifting left by 20 multiplies by 1048576, so a limit of 10 is
							// announced as 10485760.
							if (ServerOptions.UseSize)
							{
								SendLine(String.Format("250-SIZE {0}",ServerOptions.MaxAllowedMessageSize<<20));
							}
							if (ServerSettings.EightBitMime)
							{
								SendLine("250-8BITMIME");
							}
							if (ServerOptions.UseDsn)
							{
								SendLine("250-DSN");
							}
							if (ServerOptions.UseEtrn)
							{
								SendLine("250-ETRN");
							}
							// STARTTLS is offered only on a plain connection with a certificate
							// loaded and the listener's disable flag off. On the primary listener,
							// NoStartTls can also suppress it based on the HELO name.
							if (Secondary)
							{
								if (!IsSecure && GlobalObjects.cert != null && !ServerOptions.DisableSecSmtpStartTls)
									SendLine("250-STARTTLS");
							}
							else
							{
								if (!IsSecure && GlobalObjects.cert != null && !ServerOptions.DisableSmtpStartTls && !NoStartTls(heloParameter))
									//Check for plugin allowing us to not offer starttls...
									SendLine("250-STARTTLS");
							}
							if (ServerOptions.UsePipelining)
								SendLine("250-PIPELINING");
							if (ServerOptions.UseVrfy)
								SendLine("250-VRFY");
							SendLine("250 HELP");
							// esmtp turns on pipelining detection and the parsing of the RET,
							// ENVID, NOTIFY and ORCPT parameters in MAIL FROM and RCPT TO.
							esmtp=true;
							if (cmdObj.Arguments.Count>0)
							{
								heloParameter=cmdObj.Arguments[0];
							}
							break;

						// authenticating stays true while credentials are being exchanged. An
						// exception raised meanwhile, such as a FormatException from
						// Convert.FromBase64String on invalid Base64, reaches the outer catch,
						// which then registers a failed login with the lockout manager.
						case "auth_login":
							authenticating=true;
							if (!ServerOptions.UseAuth)
							{
								SendLine("502 AUTH command is disabled");
								authenticating=false;
								break;
							}
							//Only secure connections allowed check...
							if (Secondary && (GlobalObjects.secureOnly || ServerOptions.OnlySecureSmtp) && (GlobalObjects.cert != null && !ServerOptions.DisableSecSmtpStartTls) && !IsSecure)
							{
								SendLine("502 only secure connecions allowed");
								authenticating = false;
								break;
							}
							// Both this check and the secondary one above refuse AUTH on a plain
							// connection in secure-only mode, but only when STARTTLS could
							// actually be used, meaning a certificate is loaded and STARTTLS is
							// not disabled for this listener. Otherwise AUTH is allowed without
							// TLS.
							if (!Secondary && (GlobalObjects.secureOnly || ServerOptions.OnlySecureSmtp) && (GlobalObjects.cert != null && !ServerOptions.DisableSmtpStartTls) && !IsSecure)
							{
								SendLine("502 only secure connecions allowed");
								authenticating = false;
								break;
							}
							// AUTH LOGIN exchanges Base64-encoded ASCII values. The user name may
							// come as the command argument or after a 334 Username: prompt, while
							// the password always follows a 334 Password: prompt.
							string strUserName="";
							if (cmdObj.Arguments.Count>0)
							{
								str=cmdObj.Arguments[0];
								if (!String.IsNullOrEmpty(str))
									strUserName=Encoding.ASCII.GetString(Convert.FromBase64String(str));
							}
							else
							{
								// An empty or missing reply leaves the user name empty rather than
								// failing, and the password is still requested.
								SendLine("334 "+Convert.ToBase64String(Encoding.ASCII.GetBytes("Username:")));
								str=ReceiveLine();
								if (!String.IsNullOrEmpty(str))
									strUserName=Encoding.ASCII.GetString(Convert.FromBase64String(str));
							}
							SendLine("334 "+Convert.ToBase64String(Encoding.ASCII.GetBytes("Password:")));
							string strPass="";
							str=ReceiveLine();
							if (!String.IsNullOrEmpty(str))
								strPass=Encoding.ASCII.GetString(Convert.FromBase64String(str));

							// domainGroup starts as the bind-address group and is passed by
							// reference into Users.Authenticate, which may replace it with the
							// group that matched.
							string domainGroup="";
							if (domainGroupRecord != null)
								domainGroup = domainGroupRecord.Name;

							// With AuthUsePop3Credentials, the mailbox database is tried first and
							// remoting tokens second. Without it, the credentials are compared
							// against a single configured user name and password.
							if (ServerOptions.AuthUsePop3Credentials)
							{
								if (Users.Authenticate(ServerSettings.ConnectionString, strUserName, strPass, ref userId, ref domainGroup))
								{
									// A disabled account, or one without SMTP access, is refused
									// even with correct credentials. No lockout is registered in
									// either case.
									if (UserDisabled(userId))
									{
										SendLine("550 User account is disabled");
										authenticating=false;
										break;
									}
									if (NoSmtpAccess(userId))
									{
										SendLine("550 You are not allowed to send mail out using this server");
										authenticating=false;
										break;
									}
									SendLine("235 Authentication successful");
									authUser=strUserName;
									ForceWriteToLog("User "+authUser+" has been authenticated");
									// userRecord is loaded from the principal account of the
									// authenticated user. The per-user RCPT TO limit and the
									// group-admin check for closed distribution lists read it
									// later.
									int primaryRecNo = Users.GetPrincipalUserRecNo(ServerSettings.ConnectionString, userId);
									userRecord = Users.GetUserRecord(ServerSettings.ConnectionString, primaryRecNo);
									if (Secondary) ProcessorId = String.Format("SECSMTP: {0},{1},{2},{3}",
										StartDateTime, Peer, userRecord.UserName, userRecord.DomainGroup);
									else ProcessorId = String.Format("SMTP: {0},{1},{2},{3}",
											StartDateTime, Peer, userRecord.UserName, userRecord.DomainGroup);
									if (webhooksActive && webhookOptions.SmtpLogin)
									{
										PostWebhookEvent(Id, Peer, "smtp.login", "success", authUser, "User " + authUser + " authenticated");
									}
								}
								else if (RemotingTokensHandler.TokenIsValid(strUserName, strPass, ServerSettings.ConnectionString))
								{
									// A valid remoting token also authenticates. The stored user
									// name replaces the one the client sent before authUser is
									// set, and the disabled and SMTP-access checks are not applied
									// on this path.
									Users.GetUserNameDomainGroupAndRecNo(ServerSettings.ConnectionString, strUserName, ref strUserName, ref domainGroup, ref userId);
									SendLine("235 Authentication successful");
									authenticating = false;

									authUser = strUserName;
									if (webhooksActive && webhookOptions.SmtpLogin)
									{
										PostWebhookEvent(Id, Peer, "smtp.login", "success", authUser, "User " + authUser + " authenticated");
									}
									ForceWriteToLog("User " + authUser + " has been authenticated (Used remoting authentication token)");
									int primaryRecNo = Users.GetPrincipalUserRecNo(ServerSettings.ConnectionString, userId);
									userRecord = Users.GetUserRecord(ServerSettings.ConnectionString, primaryRecNo);

								}
								else
								{
									// On failure, the lockout manager chooses between 501 with an
									// AbuseIPDB report, which also ends the session, and a plain
									// 535 that lets the client retry. Passwords are logged only
									// when ShowFailedPasswords is on.
									if (RegisterWithLockout(authUser != "", "Invalid SMTP credentials"))
									{
										SendLine("501 You have been locked out...");
										if (ServerOptions.ShowFailedPasswords)
										{
											WriteToLog("Invalid password used: " + strPass);
										}
										ReportWithAbuseIPDB("18","Too many invalid login attempts");
										lockRequested = true;
									}
									else
									{
										SendLine("535 Authentication failed");
										if (ServerOptions.ShowFailedPasswords)
										{
											WriteToLog("Invalid password used: " + strPass);
										}
									}
									authenticating=false;
									StatsManager.IncrementAuthErrors(ServerSettings.ConnectionString);
									if (webhooksActive && webhookOptions.SmtpLogin)
									{
										PostWebhookEvent(Id, Peer, "smtp.login", "fail", "", "Authenticated failed");
									}
									if (!ServerOptions.NoEventLog)
										ServiceUtils.AddWarningToEventLog("Failed authentication attempt. Protocol: SMTP/SECSMTP, IP address: " + Peer,
											"GalraNexMailServerNet");
								}
							}
							else
							{
								// General credentials compare the user name case-insensitively and
								// the password case-sensitively, each against the trimmed
								// configured value. Success sets the marker General and loads no
								// userRecord.
								if (String.Compare(strUserName,ServerOptions.AuthUserName.Trim(),true)==0 &&
									String.Compare(strPass,ServerOptions.AuthPassword.Trim(),false)==0)
								{
									SendLine("235 Authentication successful");
									authUser="General";
									if (webhooksActive && webhookOptions.SmtpLogin)
									{
										PostWebhookEvent(Id, Peer, "smtp.login", "success", authUser, "General authentication successful");
									}

									ForceWriteToLog("General authentication was successful");
									authenticating=false;
								}
								else
								{
									if (RegisterWithLockout(authUser != "", "Invalid SMTP credentials"))
									{
										SendLine("501 You have been locked out...");
										if (ServerOptions.ShowFailedPasswords)
										{
											WriteToLog("Invalid password used: " + strPass);
										}
										ReportWithAbuseIPDB("18","Too many invalid login attempts");
										lockRequested = true;
									}
									else
									{
										SendLine("535 Authentication failed");
										if (ServerOptions.ShowFailedPasswords)
										{
											WriteToLog("Invalid password used: " + strPass);
										}
									}
									if (webhooksActive && webhookOptions.SmtpLogin)
									{
										PostWebhookEvent(Id, Peer, "smtp.login", "fail", "", "User " + authUser + "Authentication failed");
									}
									StatsManager.IncrementAuthErrors(ServerSettings.ConnectionString);
									authenticating=false;
								}
							}
							// authenticating is cleared on every path that reaches this break.
							authenticating=false;
							break;
						// AUTH PLAIN follows the same checks as AUTH LOGIN but takes one Base64
						// payload, from the argument or from the line after a 334 prompt.
						case "auth_plain":
							authenticating=true;
							if (!ServerOptions.UseAuth)
							{
								SendLine("502 AUTH command is disabled");
								authenticating=false;
								break;
							}
							//Only secure connections allowed check...
							if (Secondary && (GlobalObjects.secureOnly || ServerOptions.OnlySecureSmtp) && (GlobalObjects.cert != null && !ServerOptions.DisableSecSmtpStartTls) && !IsSecure)
							{
								SendLine("502 only secure connecions allowed");
								authenticating = false;
								break;
							}
							if (!Secondary && (GlobalObjects.secureOnly || ServerOptions.OnlySecureSmtp) && (GlobalObjects.cert != null && !ServerOptions.DisableSmtpStartTls) && !IsSecure)
							{
								SendLine("502 only secure connecions allowed");
								authenticating = false;
								break;
							}
							// A missing line after the prompt leaves strData null, and that null
							// is passed on to the parser unchanged.
							string strData="";
							if (cmdObj.Arguments.Count==0)
							{
								SendLine("334 Go on...");
								strData=ReceiveLine();
							}
							else
								strData=cmdObj.Arguments[0];

							// strUserName, strPass and domainGroup are the variables declared in
							// the AUTH LOGIN section. C# switch sections share one scope, so they
							// are reused here and assigned before use.
							GetAuthPlainUserNamePassword(strData,out strUserName,out strPass);

							if (domainGroupRecord != null)
								domainGroup = domainGroupRecord.Name;

							if (ServerOptions.AuthUsePop3Credentials)
							{
								// Unlike AUTH LOGIN, the domain group is cleared before the
								// mailbox lookup. The bind-address group set just above therefore
								// does not reach Users.Authenticate.
								domainGroup="";
								if (Users.Authenticate(ServerSettings.ConnectionString, strUserName, strPass, ref userId, ref domainGroup))
								{
									if (UserDisabled(userId))
									{
										SendLine("550 User account is disabled");
										authenticating=false;
										break;
									}
									if (NoSmtpAccess(userId))
									{
										SendLine("550 You are not allowed to send mail out using this server");
										authenticating=false;
										break;
									}
									SendLine("235 Authentication successful");
									authUser=strUserName;
									ForceWriteToLog("User "+authUser+" has been authenticated");
									if (webhooksActive && webhookOptions.SmtpLogin)
									{
										PostWebhookEvent(Id, Peer, "smtp.login", "success", authUser, "User " + authUser + " authenticated");
									}
									int primaryRecNo = Users.GetPrincipalUserRecNo(ServerSettings.ConnectionString, userId);
									userRecord = Users.GetUserRecord(ServerSettings.ConnectionString, primaryRecNo);
									if (Secondary) ProcessorId = String.Format("SECSMTP: {0},{1},{2},{3}",
										StartDateTime, Peer, userRecord.UserName, userRecord.DomainGroup);
									else ProcessorId = String.Format("SMTP: {0},{1},{2},{3}",
											StartDateTime, Peer, userRecord.UserName, userRecord.DomainGroup);
								}
								else if (RemotingTokensHandler.TokenIsValid(strUserName, strPass, ServerSettings.ConnectionString))
								{
									Users.GetUserNameDomainGroupAndRecNo(ServerSettings.ConnectionString, strUserName, ref strUserName, ref domainGroup, ref userId);
									SendLine("235 Authentication successful");
									authUser = strUserName;
									if (webhooksActive && webhookOptions.SmtpLogin)
									{
										PostWebhookEvent(Id, Peer, "smtp.login", "success", authUser, "User " + authUser + " authenticated using remoting authentication token");
									}
									ForceWriteToLog("User " + authUser + " has been authenticated (Used remoting authentication token)");
									int primaryRecNo = Users.GetPrincipalUserRecNo(ServerSettings.ConnectionString, userId);
									userRecord = Users.GetUserRecord(ServerSettings.ConnectionString, primaryRecNo);

								}
								else
								{
									if (RegisterWithLockout(authUser != "", "Invalid SMTP credentials"))
									{
										SendLine("501 You have been locked out...");
										if (ServerOptions.ShowFailedPasswords)
										{
											WriteToLog("Invalid password used: " + strPass);
										}
										ReportWithAbuseIPDB("18","Too many invalid login attempts");
										lockRequested = true;
									}
									else
									{
										SendLine("535 Authentication failed");
										if (ServerOptions.ShowFailedPasswords)
										{
											WriteToLog("Invalid password used: " + strPass);
										}
									}
									authenticating=false;
									if (webhooksActive && webhookOptions.SmtpLogin)
									{
										PostWebhookEvent(Id, Peer, "smtp.login", "fail", "", "Authentication failed");
									}
									StatsManager.IncrementAuthErrors(ServerSettings.ConnectionString);
									if (!ServerOptions.NoEventLog)
										ServiceUtils.AddWarningToEventLog("Failed authentication attempt. Protocol: SMTP/SECSMTP, IP address: " + Peer,
											"GalraNexMailServerNet");
								}
							}
							else
							{
								if (String.Compare(strUserName,ServerOptions.AuthUserName.Trim(),true)==0 &&
									String.Compare(strPass,ServerOptions.AuthPassword.Trim(),false)==0)
								{
									SendLine("235 Authentication successful");
									authUser="General";
									authenticating=false;
									if (webhooksActive && webhookOptions.SmtpLogin)
									{
										PostWebhookEvent(Id, Peer, "smtp.login", "success", authUser, "General authentication successful");
									}
									ForceWriteToLog("General authentication was successful");
								}
								else
								{
									if (RegisterWithLockout(authUser != "", "Invalid SMTP credentials"))
									{
										SendLine("501 You have been locked out...");
										if (ServerOptions.ShowFailedPasswords)
										{
											WriteToLog("Invalid password used: " + strPass);
										}
										ReportWithAbuseIPDB("18","Too many invalid login attempts");
										lockRequested = true;
									}
									else
									{
										SendLine("535 Authentication failed");
										if (ServerOptions.ShowFailedPasswords)
										{
											WriteToLog("Invalid password used: " + strPass);
										}
									}
									authenticating=false;
									if (webhooksActive && webhookOptions.SmtpLogin)
									{
										PostWebhookEvent(Id, Peer, "smtp.login", "fail", "", "Authentication failed");
									}
									StatsManager.IncrementAuthErrors(ServerSettings.ConnectionString);
								}
							}
							authenticating=false;
							break;
						// CRAM-MD5 has no mailbox-or-general split: it always authenticates
						// against the user database through an HMAC check.
						case "auth_cram-md5":
							authenticating = true;
							if (!ServerOptions.UseAuth)
							{
								SendLine("502 AUTH command is disabled");
								authenticating = false;
								break;
							}
							//Only secure connections allowed check...
							if (Secondary && (GlobalObjects.secureOnly || ServerOptions.OnlySecureSmtp) && (GlobalObjects.cert != null && !ServerOptions.DisableSecSmtpStartTls) && !IsSecure)
							{
								SendLine("502 only secure connecions allowed");
								authenticating = false;
								break;
							}
							if (!Secondary && (GlobalObjects.secureOnly || ServerOptions.OnlySecureSmtp) && (GlobalObjects.cert != null && !ServerOptions.DisableSmtpStartTls) && !IsSecure)
							{
								SendLine("502 only secure connecions allowed");
								authenticating = false;
								break;
							}
							
							//Check if CRAM-MD5 is enabled first!
							if (!ServerOptions.EnableSmtpCramMD5)
							{
								// CRAM-MD5 also needs its own EnableSmtpCramMD5 flag on top of
								// UseAuth, so a client that ignores the EHLO list is still refused
								// here.
								SendLine("502 CRAM-MD5 authentication is disabled");
								authenticating=false;
								break;
							}
							
							// The challenge has the form <Id.Ticks@LocalHost>, so it differs
							// between sessions and between attempts. It is sent Base64-encoded,
							// and the same plain text is handed to AuthenticateWithHMAC to check
							// the client's digest.
							string strTimestamp=String.Format("<{0}.{1}@{2}>",Id,DateTime.Now.Ticks,ServerOptions.LocalHost);
							byte[] b=Encoding.UTF8.GetBytes(strTimestamp);
							SendLine("334 "+Convert.ToBase64String(b));
							// The reply is decoded as UTF-8. Invalid Base64 raises an exception
							// that ends the session with authenticating still set.
							string strQuery=ReceiveLine();
							string strBuf=Encoding.UTF8.GetString(Convert.FromBase64String(strQuery));
							string[] strFields=strBuf.Split(' ');
							// The decoded reply must split on spaces into exactly a user name and
							// a digest. Any other number of fields gets 502 and the client may try
							// again.
							if (strFields.Length!=2)
							{
								SendLine("502 Error in arguments");
								break;
							}
							strUserName=strFields[0];
							
							string strChalleng=strFields[1];
							domainGroup = "";
							// AuthenticateWithHMAC returns userId as an out value and may fill
							// domainGroup, which starts empty here.
							if (Users.AuthenticateWithHMAC(ServerSettings.ConnectionString, strUserName, strChalleng, strTimestamp, out userId, ref domainGroup))
							{
								if (UserDisabled(userId))
								{
									SendLine("550 User account is disabled");
									authenticating=false;
									break;
								}
								if (NoSmtpAccess(userId))
								{
									SendLine("550 You are not allowed to send mail out using this server");
									authenticating=false;
									break;
								}
								SendLine("235 Authentication successful");
								authUser=strUserName;
								ForceWriteToLog("User "+authUser+" has been authenticated");
								if (webhooksActive && webhookOptions.SmtpLogin)
								{
									PostWebhookEvent(Id, Peer, "smtp.login", "success", authUser, "User " + authUser + " authenticated");
								}
								int primaryRecNo = Users.GetPrincipalUserRecNo(ServerSettings.ConnectionString, userId);
								userRecord = Users.GetUserRecord(ServerSettings.ConnectionString, primaryRecNo);
								if (Secondary) ProcessorId = String.Format("SECSMTP: {0},{1},{2},{3}",
									StartDateTime, Peer, userRecord.UserName, userRecord.DomainGroup);
								else ProcessorId = String.Format("SMTP: {0},{1},{2},{3}",
										StartDateTime, Peer, userRecord.UserName, userRecord.DomainGroup);
							}
							else
							{
								if (RegisterWithLockout(authUser != "", "Invalid SMTP credentials"))
								{
									SendLine("501 You have been locked out...");
									ReportWithAbuseIPDB("18","Too many invalid login attempts");
									lockRequested = true;
								}
								else
								{
									SendLine("535 Authentication failed");
								}
								authenticating=false;
								if (webhooksActive && webhookOptions.SmtpLogin)
								{
									PostWebhookEvent(Id, Peer, "smtp.login", "fail", "", "Authentication failed");
								}
								StatsManager.IncrementAuthErrors(ServerSettings.ConnectionString);
								if (!ServerOptions.NoEventLog)
									ServiceUtils.AddWarningToEventLog("Failed authentication attempt. Protocol: SMTP/SECSMTP, IP address: " + Peer,
										"GalraNexMailServerNet");
							}
							authenticating=false;
							break;
						case "mail_from:":
							// Pipelining is detected on the first MAIL FROM, RCPT TO or RSET that
							// arrives after EHLO with more input already pending. Every waiting
							// line is read into inPipe, and pipelining is set so this happens at
							// most once per session.
							if (!pipelining && esmtp && ServerOptions.UsePipelining && Pending)
							{
								pipelining=true;
								StringBuilder tmpStr=new StringBuilder();
								do
								{
									str=Reader.ReadLine();
									tmpStr.AppendLine(str);
								} while(Pending);
								inPipe=new StringReader(tmpStr.ToString());
								ForceWriteToLog("Using PIPELINING");
							}

							//Only secure connections allowed check!
							if (Secondary && !IsSecure && ServerOptions.OnlySecureSmtp)
							{
								// On the secondary listener, OnlySecureSmtp requires STARTTLS
								// before a sender is accepted. The session continues after this
								// reply.
								SendLine("530 Must issue STARTTLS command first");
								StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
								break;
							}
							//Check for SMTP authentication only if secondary (new for version 4)
							if (Secondary && authUser=="" && ServerOptions.EnableSmtpAuthentication)
							{
								// Only the secondary listener requires authorization before MAIL
								// FROM when SMTP authentication is enabled. Unlike the TLS check
								// above, this refusal also ends the session.
								SendLine("530 Must authenticate first");
								StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
								lockRequested = true;
								break;
							}
							// Inside this try, a SyntaxErrorException counts as a protocol error
							// for the lockout manager. Any other exception is answered with 550
							// and its message, and the session continues.
							if (cmdObj.Arguments.Count>0)
							{
								//Retrieve as much info as we need...
								try
								{
									mailFrom = PickAddress(cmdObj.Arguments[0]);

									// A trusted sender address authorizes the session just as a
									// login does. That affects greylisting and relay checks for
									// every recipient that follows.
									if (IsTrustedSender(mailFrom))
									{
										authUser = "TrustedSender";
										if (webhooksActive && webhookOptions.SmtpLogin)
										{
											PostWebhookEvent(Id, Peer, "smtp.login", "success", authUser, "Trusted sender.  Authenticated.");
										}
									}


									// The sender domain is verified with the settings read at
									// connection time.
									VerifySenderDomain(mailFrom, addrVerificationRec);

									// A negative size result is not checked. With a 10 MB limit
									// the cap is 10 << 20 = 10485760 bytes, so SIZE=20000000 is
									// answered with 502 and ends the session.
									long sz = GetSizeParameter(cmdObj);
									if (ServerOptions.UseSize)
										if (ServerOptions.MaxAllowedMessageSize>0)
											if (sz > -1)
												if (sz > ((ServerOptions.MaxAllowedMessageSize) << 20))
												{
													SendLine("502 This server does not accept messages of specified size");
													StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
													lockRequested = true;
												}	
									
									// RET and ENVID are read only in ESMTP sessions and stored for
									// the session. RSET restores them to FULL and empty.
									if (esmtp)
									{
										retParameter = GetRetParameter(cmdObj);
										envIdParameter = GetEnvIdParameter(cmdObj);
									}

									bool senderOK=true;
									// An AfterMailFrom plugin can reject the sender. mailFrom is
									// then cleared and no 250 reply is sent for it; a
									// plugin-supplied comment replaces the default reply text.
									if (afterMailFrom != null)
									{
										string comment="";
										bool terminateAfterMailFrom = false;
										ForceWriteToLog("Calling AfterMailFrom (Plugins)");
										afterMailFrom(this, Peer, mailFrom, ref terminateAfterMailFrom, ref comment);
										if (terminateAfterMailFrom)
										{
											if (comment!="") SendLine(comment); //Allow plugin to specify its own text if required...
											else
											{
												if (RegisterWithLockout((authUser != ""), "SMTP plugin"))
												{
													SendLine("501 You have been locked out...");
													lockRequested = true;
												}
												else
												{
													SendLine("550 Sender was rejected by a SMTP plugin");
												}
												StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
											}
											mailFrom="";
											senderOK=false;
										}
									}

									// A successful sender reply echoes the address exactly as
									// PickAddress extracted it.
									if (senderOK) SendLine(String.Format("250 Sender \"{0}\" OK...",mailFrom));
								}
								catch (SyntaxErrorException e1)
								{
									if (RegisterWithLockout((authUser != ""), "Too many SMTP protocol errors"))
									{
										SendLine("501 You have been locked out...");
										ReportWithAbuseIPDB("11","Too many SMTP protocol errors");
										lockRequested = true;
									}
									else
									{
										SendLine("501 Syntax Error: "+e1.Message);
									}
									StatsManager.IncrementSyntaxErrors(ServerSettings.ConnectionString);
								}
								catch (Exception e1)
								{
									SendLine("550 "+e1.Message);
									StatsManager.IncrementConnectionErrors(ServerSettings.ConnectionString);
								}
							}
							else SendLine("501 Invalid argument");
							break;
						case "rcpt_to:":
							//Is a pipelining available?  if yes, update the input stream...
							if (!pipelining && esmtp && ServerOptions.UsePipelining && Pending)
							{
								// Uses the same one-time pipelining drain as MAIL FROM, so
								// whichever command first sees pending input performs it.
								pipelining=true;
								StringBuilder tmpRcptStr=new StringBuilder();
								do
								{
									str=Reader.ReadLine();
									tmpRcptStr.AppendLine(str);
								} while(Pending);
								inPipe=new StringReader(tmpRcptStr.ToString());
								ForceWriteToLog("Using PIPELINING");
							}

							//Check if mailFrom=null
							if (mailFrom=="null")
							{
								// The literal text null, which RSET stores, marks that no sender
								// has been given. RCPT TO is refused in that state and the session
								// continues.
								SendLine("502 Bad sequence of commands");
								StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
								break;
							}

							//Check the number of RCPT TO commands by user...
							if (userRecord != null)
								if (userRecord.MaxRcptTo != 0)
									if (Users.RcptToCountExceeded(ServerSettings.ConnectionString, userRecord))
									{
										// Reached only for an authenticated mailbox user whose
										// MaxRcptTo is non-zero and whose count
										// Users.RcptToCountExceeded reports as used up. The reply
										// code 450 is temporary, but the session is still ended.
										SendLine("450 Allowed RCPT TO commands exceeded. Please try after midnight");
										ForceWriteToLog("RCPT TO commands for user exceeded");
										StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
										lockRequested = true;
										break;
									}

							//Check the number of RCPT TO commands per session...
							if (ServerOptions.MaxRcptTo > 0)
								if (rcptTo.Count >= ServerOptions.MaxRcptTo)
								{
                                    // This per-session cap is off when MaxRcptTo is 0. With a cap
                                    // of 50, the fifty-first RCPT TO sees rcptTo.Count 50, matches
                                    // the >= test and ends the session. Recipients added by
                                    // broadcast expansion count toward the cap too.
                                    SendLine("550 Maximum number of RCPT TO commands during the single session has been exceeded.  Disconnecting...");
									ForceWriteToLog("RCPT TO commands for a session exceeded");
									StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
									lockRequested = true;
									break;
								}

							// Inside this try, a SyntaxErrorException is a protocol violation for
							// the lockout manager, while any other exception gets 550 with its
							// message and the session continues.
							if (cmdObj.Arguments.Count>0)
							{

								try
								{

									// Once greylist has been set by an earlier recipient, no
									// further recipient is examined; the else branch at the end
									// answers 451 instead.
									if (!(greylist))
									{
										//No greylisting here...

										string recipient = PickAddress(cmdObj.Arguments[0]);

										// Banned recipient domains are refused before any lookup,
										// and the refusal ends the session.
										if (GlobalObjects.bannedSmtpDomains != null)
											if (GlobalObjects.bannedSmtpDomains.Matches(recipient))
											{
												SendLine("550 This server does not allow delivery to " + Galranex.MailServer.Utils.StringUtils.PickDomain(recipient));
												StatsManager.IncrementInvalidRecipients(ServerSettings.ConnectionString);
												ForceWriteToLog("Banned SMTP address");
												lockRequested = true;
												break;
											}

										string recipientUser = "";
										string recipientDomain = "";

										string notify = "";
										string orcpt = "";
										// NOTIFY and ORCPT are read only in ESMTP sessions and
										// only when the command has more than the address
										// argument. They are stored with each accepted recipient
										// for delivery status notices.
										if (esmtp && cmdObj.Arguments.Count > 1)
										{
											notify = GetNotifyParameter(cmdObj);
											orcpt = GetOrcptParameter(cmdObj);
										}

										Galranex.MailServer.Utils.StringUtils.SplitAddress(recipient, ref recipientUser, ref recipientDomain);

										// login starts as the local part of the address and may be
										// replaced below by the principal account name.
										string login=recipientUser;


										// An empty domain group means the recipient domain is not
										// hosted here. The mailbag lookup decides the next branch
										// in that case.
										domainGroup = Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroupByDomainName(ServerSettings.ConnectionString, recipientDomain);


										string RecipientMailbag = GetMailbagDomain(recipientDomain);

										// Recipients are classified in this order: hosted domain
										// group (skipped in the Plus build), mailbag domain, and
										// otherwise remote or exception domain.
										if (!isPlus && domainGroup != "")
										{
											// A broadcast account expands to all users and must be
											// the only recipient. If any recipient was accepted
											// before it, it is refused with 550.
											if (IsBroadcastAccount(recipient))
											{
												if (rcptTo.Count != 0)
												{
													SendLine("550 Cannot deliver to " + recipient);
													StatsManager.IncrementInvalidRecipients(ServerSettings.ConnectionString);
													ForceWriteToLog("Broadcast account must be used all by itself");
												}
												else
												{
													SendLine("250 Recipient OK");
													ForceWriteToLog("Broadcast account - adding all users");
													AddAllUsers(rcptTo);
													containsLocals = true;
													ForceWriteToLog(String.Format("{0} total recipients", rcptTo.Count));
												}

												break;
											}


											// GetPrincipalUserName maps the local part to the
											// principal account, treating it as a distribution
											// list when IsDistributionList says so. A different
											// result is only logged.
											login = Users.GetPrincipalUserName(ServerSettings.ConnectionString,
												login, domainGroup, IsDistributionList(login, domainGroup));

											if (!String.IsNullOrEmpty(login) && String.Compare(recipientUser, login, true) != 0)
											{
												WriteToLog("Mail will go to an account " + login);
											}

											// If the principal name is a mailbox, the mailbox
											// checks below apply. Otherwise the name is tried as a
											// distribution list and finally treated as an unknown
											// user.
											if (Users.GetUserRecord(ServerSettings.ConnectionString, login, domainGroup) != null)
											{
												bool execute = true;

												// Greylisting applies only to an unauthorized
												// session's first recipient. It also requires
												// UseGreylisting to be on for that mailbox and the
												// sender to be absent from the greylisting
												// exceptions.
												if ((authUser == "") && (rcptTo.Count == 0))
												{
													if (UseGreylisting(login, domainGroup))
													{
														if (Greylisting.InExceptions(ServerSettings.ConnectionString, mailFrom))
														{
															ForceWriteToLog(String.Format("Greylisting exception \"{0}\"", mailFrom));
															glException = true;
														}
														else
														{
															GreylistingResult grResult = Greylisting.GetResult(ServerSettings.ConnectionString,
																Peer, mailFrom, recipient);
															// A first-time peer, sender and recipient
															// combination sets greylist, which makes every later
															// RCPT TO and DATA in this session answer 451.
															// IsGreylistingSpecialCase only decides whether this
															// recipient is refused with 451 immediately.
															if (grResult == GreylistingResult.FirstTimeAccepted)
															{
																greylist = true;
																if (!IsGreylistingSpecialCase(mailFrom))
																{
																	SendLine(String.Format("451 Please try again after between {0} and {1} minutes.", greylistingSettings.InitialDelay, greylistingSettings.WaitPeriod));
																	ForceWriteToLog("Greylisting...");
																	StatsManager.IncrementGreylisted(ServerSettings.ConnectionString);
																	execute = false;
																}
															}
															else if (grResult == GreylistingResult.TooManyViolations)
															{
																// TooManyViolations rejects permanently. Any other
																// result means the sender retried after the delay,
																// and the recipient is processed normally.
																SendLine("550 Graylisting delay has not been met for more than 20 times. Mail will be rejected...");
																ForceWriteToLog("Too many greylisting violations");
																StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
																execute = false;
															}
															else
															{
																StatsManager.IncrementGreylistedAndReturned(ServerSettings.ConnectionString);
																ForceWriteToLog("Returned greylisted connection");
															}
														}
													}
												}

												// execute carries the greylisting outcome into the
												// plugin and mailbox checks. Once it is false, no
												// further reply is sent for this recipient.
												if (execute)
													if (afterRcptTo != null)
													{
														bool termSmtp = false;
														string comment = "";
														ForceWriteToLog("Calling AfterRcptTo (Plugins)");
														afterRcptTo(this, Peer, recipient, true, ref termSmtp, ref comment);
														if (termSmtp)
														{
															if (comment != "") SendLine(comment); //Allow plugin to specify its own text if required...
															else
															{
																if (RegisterWithLockout((authUser != ""), "Rejected by SMTP plugin"))
																{
																	SendLine("501 You have been locked out...");
																	lockRequested = true;
																}
																else SendLine("550 Recipient has been rejected by a SMTP plugin");
																StatsManager.IncrementInvalidRecipients(ServerSettings.ConnectionString);
															}
															execute = false;
														}
													}

												if (execute)
												{

													// A domain-group broadcast account expands to all
													// principal users of that group. Like the global
													// broadcast account, it must be the only recipient
													// of the message.
													if (IsDgBroadcastAccount(login, domainGroup))
													{
														if (rcptTo.Count != 0)
														{
															SendLine("550 Cannot deliver to " + recipient);
															ForceWriteToLog("Domain group broadcast account must be used all by itself");
															StatsManager.IncrementInvalidRecipients(ServerSettings.ConnectionString);
														}
														else
														{
															SendLine("250 Recipient OK");
															ForceWriteToLog("Domain group broadcast account - adding all principal users for domain group " + domainGroup);
															AddAllUsersForDomainGroup(rcptTo, domainGroup);
															containsLocals = true;
															ForceWriteToLog(String.Format("{0} total recipients", rcptTo.Count));
														}

														break;
													}

													UserRecord uRecord = Users.GetUserRecord(ServerSettings.ConnectionString, login, domainGroup);

													// The checks run in a fixed order and the first
													// failing one picks the 550 reply: mailbox quota,
													// domain-group quota, the user's sender white list,
													// a disabled account, and finally a no-reply
													// account.
													if (QuotaExceeded(login, domainGroup))
													{
														SendLine("550 Mailbox of user \"" + recipient + "\" is full...");
													}
													else if (DomainQuotaExceeded(domainGroup))
													{
														SendLine("550 Domain group is full");
													}
													else if (!WhiteListOk(mailFrom, login, domainGroup))
													{
														SendLine("550 User \"" + recipient + "\" does not accept mail from \"" + mailFrom + "\"");
													}
													else if (uRecord.Disabled)
													{
														SendLine("550 User account is disabled");
													}
													else if (uRecord.NoReply)
													{
														SendLine("550 This is a no-reply account and does not accept mail.");
													}
													else
													{
														SendLine("250 Local recipient \"" + recipient + "\" OK...");
														DsnRecipient r = new DsnRecipient()
														{
															Address = recipient,
															Notify = notify,
															Orcpt = orcpt
														};

														rcptTo.Add(r);
														containsLocals = true;
														// The junk-folder preference is taken only from the
														// first accepted local recipient.
														if (rcptTo.Count == 1)
                                                        {
															useJunkFolder = Users.GetUseJunkFolder(ServerSettings.ConnectionString, login, domainGroup);
														}
													}
												}
											}
											else
											{
												// A hosted name that is not a mailbox may still be a
												// distribution list. Anything else is an unknown
												// user and counts toward lockout.
												DistribListRecord r = DistribLists.GetDistribListRecord(ServerSettings.ConnectionString, recipientUser, domainGroup);
												if (r != null)
												{
													//Check for closed lists
													if (r.TrustedOnly)
													{
														// Closed lists require an authenticated mailbox user
														// who is group administrator of the list's own
														// domain group. The group names are compared without
														// regard to case.
														if (userRecord == null)
														{
															if (RegisterWithLockout((authUser != ""), ""))
															{
																SendLine("501 you have been locked out...");
																lockRequested = true;
															}
															else
															{
																SendLine("550 This list requires authenticated user with domain group administrator rights");
																WriteToLog("List requires domain group administrator.  There is no authorized user...");
																StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
															}
															break;
														}
														if (!userRecord.GroupAdmin || String.Compare(userRecord.DomainGroup, domainGroup, true) != 0)
														{
															if (RegisterWithLockout((authUser != ""), ""))
															{
																SendLine("501 you have been locked out...");
																lockRequested = true;
															}
															else
															{
																SendLine("550 You cannot send to \"" + recipient + "\"");
																WriteToLog("Unauthoried user is attempting to send mail to closed distribution list");
																StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
															}
															break;
														}
													}
													//Checkmembers only lists
													if (r.MembersOnly)
														if (!r.HasMember(mailFrom))
														{
															// Members-only lists accept mail only when mailFrom
															// is one of the list's members. This refusal does
															// not register with the lockout manager.
															SendLine("550 This is a members only distribution list");
															WriteToLog("Unauthorized attempt to send mail to a members-only distribution list");
															break;
														}

													if (afterRcptTo != null)
													{
														bool termSmtp = false;
														string comment = "";
														afterRcptTo(this, Peer, recipient, true, ref termSmtp, ref comment);
														if (termSmtp)
														{
															if (comment != "") SendLine(comment); //Allow plugin to specify its own text if required...
															else
															{
																if (RegisterWithLockout((authUser != ""), "Recipient rejected by SMTP plugin"))
																{
																	SendLine("501 You have been locked out...");
																	lockRequested = true;
																}
																else SendLine("550 Recipient has been rejected by a SMTP plugin");
																StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
															}
															break;
														}
													}


													//Use allowRemoteDelivery option for distribution
													//lists that contain remote users...
													if (!allowRemoteDelivery && DistribLists.CountExternals(ServerSettings.ConnectionString, r.Members) > 0)
													{
														// While relaying is off, a list with any external
														// member is refused as a whole, so none of its
														// members receives the message.
														SendLine(String.Format("550 Distribution list {0} contains remote users. Cannot send, because relay is not allowed", recipient));
													}
													else
													{
														DsnRecipient r2 = new DsnRecipient()
														{
															Address = recipient,
															Notify = notify,
															Orcpt = orcpt
														};

														rcptTo.Add(r2);
														SendLine(String.Format("250 Distribution list {0} OK", recipient));

														// containsLocals and containsExternals are set from
														// this list's members. More than 10 local members,
														// for example 11, also sets noDirectLocalDelivery.
														int locals = DistribLists.CountLocals(ServerSettings.ConnectionString, r.Members);
														containsLocals = (locals > 0);
														int externals = DistribLists.CountExternals(ServerSettings.ConnectionString, r.Members);
														containsExternals = (externals > 0);

														if (locals > 10)
														{
															noDirectLocalDelivery = true;
															ForceWriteToLog("Distribution list contains more than 10 local users.  No local delivery will be performed");
														}
													}
												}
												else
												{
													if (RegisterWithLockout((authUser != ""), ""))
													{
														SendLine("501 You have been locked out...");
														lockRequested = true;
													}
													else SendLine(String.Format("550 User unknown \"{0}\"", recipient));
													StatsManager.IncrementInvalidRecipients(ServerSettings.ConnectionString);
												}
											}
										}
										else if (RecipientMailbag != "")
										{
											bool execute = true;
											// Mailbag domains use the same first-recipient
											// greylisting rule as mailboxes, switched by the
											// mailbag's own setting.
											if (authUser == "" && rcptTo.Count == 0)
											{
												if (UseGreylistingForMailbag(RecipientMailbag))
												{
													if (Greylisting.InExceptions(ServerSettings.ConnectionString, mailFrom))
													{
														ForceWriteToLog(String.Format("Greylisting exception \"{0}\"", mailFrom));
													}
													else
													{
														GreylistingResult grResult = Greylisting.GetResult(ServerSettings.ConnectionString,
															Peer, mailFrom, recipient);
														if (grResult == GreylistingResult.FirstTimeAccepted)
														{
															greylist = true;
															if (!IsGreylistingSpecialCase(mailFrom))
															{
																StatsManager.IncrementGreylisted(ServerSettings.ConnectionString);
																SendLine(String.Format("451 Please try again after between {0} and {1} minutes.", greylistingSettings.InitialDelay, greylistingSettings.WaitPeriod));
																ForceWriteToLog("Greylisting...");
																execute = false;
															}
														}
														else if (grResult == GreylistingResult.TooManyViolations)
														{
															SendLine("550 Graylisting delay has not been met for over times. Mail will be rejected...");
															ForceWriteToLog("Too many greylisting violations");
															StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
															execute = false;
														}
														else
														{
															StatsManager.IncrementGreylistedAndReturned(ServerSettings.ConnectionString);
															WriteToLog("Returned greylisted connection");
														}
													}

												}
											}

											//Only go through the following logic if this IS a primary and have authenticated
											if (execute && authUser == "" && MainServerOK(RecipientMailbag))
											{
												// An unauthorized session is turned away with a
												// temporary 450 while MainServerOK reports the
												// mailbag's main server as available. Authorized
												// sessions skip this test.
												SendLine(String.Format("450 Mail for {0} is accepted only when main MX is down", RecipientMailbag));
												break;
											}

											if (execute)
												if (afterRcptTo != null)
												{
													bool termSmtp = false;
													string comment = "";
													afterRcptTo(this, Peer, recipient, true, ref termSmtp, ref comment);
													if (termSmtp)
													{
														if (comment != "") SendLine(comment); //Allow plugin to specify its own text if required...
														else
														{
															if (RegisterWithLockout((authUser != ""), "Rejected by SMTP plugin"))
															{
																SendLine("501 You have been locked out...");
																lockRequested = true;
															}
															else SendLine("550 Recipient has been rejected by a SMTP plugin");
															StatsManager.IncrementInvalidRecipients(ServerSettings.ConnectionString);
														}
														execute = false;
													}
												}

											if (execute)
											{
												// MailbagRecipientOK validates the address against
												// the mailbag. A failure counts toward lockout in
												// the same way as an unknown local user.
												if (MailbagRecipientOK(recipient, RecipientMailbag))
												{
													SendLine(String.Format("250 Mailbag recipient \"{0}\" OK...", recipient));
													DsnRecipient r = new DsnRecipient()
													{
														Address = recipient,
														Notify = notify,
														Orcpt = orcpt
													};
													rcptTo.Add(r);
													containsLocals = true;
												}
												else
												{
													if (RegisterWithLockout((authUser != ""), "Too many attempts to send mail to non-existing users (SMTP)"))
													{
														SendLine("501 You have been locked out...");
														ReportWithAbuseIPDB("11","Attempts to send mail to non-existing user");
														lockRequested = true;
													}
													else
													{
														SendLine("550 Mailbag recipient " + recipient + " is invalid");
													}
													StatsManager.IncrementInvalidRecipients(ServerSettings.ConnectionString);
												}
											}

										}
										else
										{
											//Check the number of messages in outbox
											if (ServerOptions.MaxOutboxMessages > 0)
											{

												// The recipients left at this point belong neither
												// to a hosted domain nor to a mailbag. An outbox at
												// or above MaxOutboxMessages, for example 500 queued
												// with a limit of 500, gets 421 without ending the
												// session.
												int outboxItems = DeliveryQueue.CountOutboxItems(ServerSettings.ConnectionString);
												ForceWriteToLog(String.Format("Outbox items: allowed {0}, factual {1}",
													ServerOptions.MaxOutboxMessages, outboxItems));
												if (outboxItems >= ServerOptions.MaxOutboxMessages)
												{
													ForceWriteToLog("Will be rejected with 421 reply.");
													SendLine("421 Outbox is olverloaded.  Please try later.");
													break;
												}

											}


											//Check to see if delivery is for one of the exception domains
											if (InExceptionDomains(Galranex.MailServer.Utils.StringUtils.PickDomain(recipient)))
											{
												// Exception domains are accepted before any relay or
												// authorization test, and they do not set
												// containsExternals.
												SendLine("250 Exception domain recipient \"" + recipient + "\" OK...");
												DsnRecipient r = new DsnRecipient()
												{
													Address = recipient,
													Notify = notify,
													Orcpt = orcpt
												};

												rcptTo.Add(r);
											}
											else if (!isPlus && allowRemoteDelivery)
											{
												//We don't relay for un-authenticated users...
												if (authUser == "" && ServerOptions.EnableSmtpAuthentication)
												{
													// Relaying requires an authorized session when SMTP
													// authentication is enabled. With authentication
													// disabled, any peer may relay while
													// allowRemoteDelivery is on.
													if (RegisterWithLockout((authUser != ""), "Attempts to send mail outside without authentication (SMTP)"))
													{
														SendLine("501 You have been locked out...");
														ReportWithAbuseIPDB("11","Not autheorized to send mail to remote users");
														lockRequested = true;
													}
													else SendLine("551 User not local. Authentication required for relay");
													StatsManager.IncrementAuthErrors(ServerSettings.ConnectionString);
												}
												else
												{
													bool execute = true;

													if (afterRcptTo != null)
													{
														bool termSmtp = false;
														string comment = "";
														afterRcptTo(this, Peer, recipient, false, ref termSmtp, ref comment);
														if (termSmtp)
														{
															if (comment != "") SendLine(comment); //Allow plugin to specify its own text if required...
															else
															{
																if (RegisterWithLockout((authUser != ""), "Recipient rejected by SMTP plugin"))
																{
																	SendLine("501 You have been locked out...");
																	lockRequested = true;
																}
																else SendLine("550 Recipient has been rejected by a SMTP plugin");
																StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
															}
															execute = false;
														}
													}


													if (execute)
													{
														// With CheckRouting on, CannotBeRouted can refuse
														// the recipient. An accepted remote recipient sets
														// containsExternals.
														if (ServerOptions.CheckRouting && CannotBeRouted())
														{
															SendLine(String.Format("550 Unable to route to \"{0}\"", recipient));
														}
														else
														{
															containsExternals = true;
															SendLine(String.Format("250 Recipient \"{0}\" OK...", recipient));
															DsnRecipient r = new DsnRecipient()
															{
																Address = recipient,
																Notify = notify,
																Orcpt = orcpt
															};
															rcptTo.Add(r);
														}
													}
												}
											}
											else
											{
												// Relaying is refused when allowRemoteDelivery is
												// off, on the primary listener when
												// SmtpNoRelayOnPrimary is set, and always in the
												// Plus build.
												if (RegisterWithLockout((authUser != ""), "Attempt to relay mail, which is not allowed (SMTP)"))
												{
													SendLine("501 You have been locked out...");
													lockRequested = true;
												}
												else SendLine(String.Format("551 User not local. We don't relay", recipient));
												StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
											}
										}
									}
									else
									{
										// Once greylist is set, any further recipient in the
										// session gets 451 and the session ends.
										SendLine("451 PLEASE try again later");
										lockRequested = true;
										ForceWriteToLog("Greylisting in effect...");
									}
								}
								catch (SyntaxErrorException e1)
								{
									// Protocol errors here feed the lockout manager the same way
									// as in MAIL FROM.
									if (RegisterWithLockout((authUser != ""), "Too many SMTP protocol violations"))
									{
										SendLine("501 You have been locked out...");
										ReportWithAbuseIPDB("11","Too many SMTP protocol violations");
										lockRequested = true;
									}
									else
									{
										SendLine("501 Syntax Error: " + e1.Message);
									}
									StatsManager.IncrementSyntaxErrors(ServerSettings.ConnectionString);
								}
								catch (Exception e1)
								{
									// Other exceptions are answered with 550 and their message,
									// and the session continues.
									SendLine("550 " + e1.Message);
									StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
								}
							}
							else
							{
								SendLine("501 Invalid argument");
								StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
							}
							break;
						case "rset":
							//Is a pipelining available?  if yes, update the input stream...
							if (!pipelining && esmtp && ServerOptions.UsePipelining && Pending)
							{
								pipelining=true;
								StringBuilder tmpRsetStr=new StringBuilder();
								while(Pending)
								{
									tmpRsetStr.AppendLine(Reader.ReadLine());
								}
								inPipe=new StringReader(tmpRsetStr.ToString());
							}

							// RSET restores the envelope and every per-message result to its
							// starting value, including the authentication-results header texts
							// and the spam descriptions.
							mailFrom="null";
							rcptTo.Clear();
							msgData.Remove(0,msgData.Length);
							containsLocals = false;
							containsExternals = false;
							spfResultForAuthResultHeader = "spf=none (no checking performed);";
							dkimResultForAuthResultHeader = "dkim=none (no checking performed)";
							dmarcResultForAuthResultHeader = "";
							noDirectLocalDelivery = false;
							isSpam=false;
							glException = false;
							spfString = "";
							spamDescriptions.Clear();
							retParameter = "FULL";
							envIdParameter = "";
							SendLine("250 Reset state");
							greylist = false;
							break;
						case "data":
							// DATA needs a sender and at least one recipient. The checks then run
							// in order: the ~Filters recipient check, greylisting, secure-only
							// delivery and pre-data filters. Most refusals discard the rest of the
							// pipelined input.
							if (mailFrom=="null" || rcptTo.Count==0)
							{
								//Check for locking out the user...
								if (RegisterWithLockout((authUser != ""), "Incomplete SMTP envelope information"))
								{
									SendLine("501 You have been locked out.");
									lockRequested = true;
								} else SendLine("502 Incomplete envelope information.");
								//Remove remainder of the pipe...
								FlushPipe();
								StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
								break;
							}

							// Only runs when the ~Filters folder was found at connection time. A
							// failing recipient sequence ends the session.
							if (allensFilters)
                            {
								if (!PassedAllensFilters(rcptTo))
                                {
									SendLine("501 Sequence of recipients has been rejected");
									lockRequested = true;
									//Remove remainder of the pipe...
									FlushPipe();
									break;
								}
                            }

							// A greylisted session never reaches the 354 prompt, even if a special
							// case let a recipient through earlier.
							if (greylist)
							{
								SendLine("451 PLEASE try again later.");
								lockRequested = true;
								//Remove remainder of the pipe...
								FlushPipe();
								StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
								ForceWriteToLog("Greylisting in effect");
								break;
							}

							//Secure-only delivery...
							if (!IsSecure && ServerOptions.SecureOnlySmtp)
							{
								// SecureOnlySmtp refuses DATA on a plain connection and ends the
								// session, even though every earlier command was accepted.
								SendLine("501 This server accepts DATA command only when connection is secure");
								lockRequested = true;
								//Remove remainder of the pipe...
								FlushPipe();
								break;
							}
							//Check PreDataFilters...
							FilterResultRecord fResultR = GoThroughPreDataFilters();
							// Pre-data filters can soft-reject, which leaves the session open, or
							// reject, which also ends it. The same split applies to the
							// post-delivery result below.
							if (fResultR.Result == FilterResult.SoftRejected)
							{
								SendLine(fResultR.Message);
								StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
								break;
							}
							if (fResultR.Result == FilterResult.Rejected)
							{
								SendLine(fResultR.Message);
								lockRequested = true;
								StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
								break;
							}
							
							// ProcessCoreCasys runs before the 354 prompt, so it completes before
							// any message data is read.
							ProcessCoreCasys();

							//Before sending message, delete remainder of the input...
							FlushPipe();
							// Pipelined input is discarded both before and after the 354 prompt,
							// so the message body is read only from what the client sends after
							// it.
							SendLine("354 Enter mail, end with \".\" on a line by itself");
							//Before receiving message, delete remainder of the input
							FlushPipe();

							// ReceiveDotString reads up to the dot line, with the size limit given
							// in megabytes. Its result replaces any earlier content of msgData.
							msgData.Clear();
							msgData.Append(ReceiveDotString(ServerOptions.MaxAllowedMessageSize));
							WriteToLog(String.Format("Received {0} bytes",msgData.Length));

							//Check for overflow
							if (msgData.Length==10) //Length of "_overflow_"
								if (String.Compare(msgData.ToString(),"_overflow_",true)==0)
								{
									// A result equal to the ten-character text _overflow_ is
									// treated as an oversized message. The length test of 10 lets
									// other messages skip the string comparison. tryTooManyTimes
									// makes the next unknown command end the session.
									SendLine(String.Format("550 This server does not accept messages larger than {0} MB",ServerOptions.MaxAllowedMessageSize));
									tryTooManyTimes = true;
									StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
									break;
								}
							// Bodies shorter than 20 characters that reduce to QUIT after trimming
							// and removing dots are rejected, for example the word QUIT followed
							// by the dot line.
							if (msgData.Length<20)
							{
								//Following is a good test to catch off-by one errors.
								//Check if the string is "QUIT".  Reject the message because mail message
								//should never be only "QUIT"
								string strTest=msgData.ToString().Trim().Replace(".","");
								if (String.Compare(strTest,"QUIT",true)==0)
								{
									SendLine("550 Message contains single word \"QUIT\". Rejecting.");
									StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
									break;
								}

							}
							// StrictSmtp additionally refuses an empty body; without it, an empty
							// message goes on to delivery.
							if (ServerOptions.StrictSmtp)
								if (msgData.Length==0)
								{
									SendLine("550 Blank messages are not accepted");
									StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
									break;
								}


							// rcptToList is rebuilt from the envelope's plain addresses for this
							// message only. PreProcess and the webhook both read it.
							rcptToList.Clear();
							rcptToList.AddRange(rcptTo.GetAddresses());

							// The webhook record captures sender, recipients, headers and, when
							// IncludeBody is set, the body as received, before PreProcess replaces
							// msgData. It is posted only when relay webhooks are on.
							WebhookRequest webhookRecord = new WebhookRequest();
							webhookRecord.Event = "smtp.relay";
							webhookRecord.Id = Id;
							webhookRecord.MailFrom = mailFrom;
							webhookRecord.RcptTo = String.Join(",", rcptToList);
							webhookRecord.Headers = GetHeadersAsString(msgData);
							if (webhookOptions.IncludeBody)
							{
								webhookRecord.Data = msgData.ToString();
							}
							else
							{
								webhookRecord.Data = "";
							}


							string msgId = "";
							string preProcessInfo = "";
							string preProcessDetails = "";
							// PreProcess returns the message to deliver and fills msgId and the
							// pre-processing info and details, which PostProcessAndDeliver then
							// takes.
							msgData = PreProcess(rcptToList, ref msgId, ref preProcessInfo, ref preProcessDetails);
							fResultR = PostProcessAndDeliver(preProcessInfo, preProcessDetails);

							if (fResultR.Result == FilterResult.SoftRejected)
							{
								SendLine(fResultR.Message);
								webhookRecord.Status = "fail";
								// Substring(4) drops the three-digit reply code and the following
								// space, so 550 Message rejected becomes Message rejected. The
								// filter message must therefore be at least four characters long.
								webhookRecord.Info = fResultR.Message.Substring(4).Trim();
                                if (webhooksActive && webhookOptions.SmtpRelay)
                                {
									PostWebhook(webhookRecord);
								}
								break;
							}
							if (fResultR.Result == FilterResult.Rejected)
							{
								SendLine(fResultR.Message);
								webhookRecord.Status = "fail";
							    webhookRecord.Info = fResultR.Message.Substring(4).Trim();
								if (webhooksActive && webhookOptions.SmtpRelay)
								{
									PostWebhook(webhookRecord);
								}
								lockRequested = true;
								break;
							}

							// A success webhook is posted only after delivery did not reject the
							// message; the envelope is cleared after that post.
							webhookRecord.Status = "success";
							webhookRecord.Info = "Message has been relayed";
							if (webhooksActive && webhookOptions.SmtpRelay)
							{
								PostWebhook(webhookRecord);
							}

							// After delivery the envelope and per-message results are reset, so
							// another MAIL FROM can start a new message in the same session.
							mailFrom="";
							rcptTo.Clear();
							isSpam=false;
							glException = false;
							spfString = "";
							containsLocals = false;
							containsExternals = false;
							spfResultForAuthResultHeader = "spf=none (no checking performed);";
							dkimResultForAuthResultHeader = "dkim=none (no checking performed)";
							dmarcResultForAuthResultHeader = "";

							// msgLength is taken before msgData is emptied, so the 250 reply
							// reports the size that was delivered together with msgId.
							int msgLength=msgData.Length;
							msgData.Remove(0,msgLength);
						
							spamDescriptions.Clear();
							
							SendLine(String.Format("250 Message accepted for delivery ({0} bytes, ID={1})",msgLength,msgId));
							break;
						case "noop":
							FlushPipe();
							SendLine("250 OK");
							break;
						// ETRN requires exactly one argument naming a mailbag domain. A wrong
						// argument count registers with the lockout manager, but its result does
						// not end the session.
						case "etrn":
							if (!ServerOptions.UseEtrn)
							{
								SendLine("502 ETRN command is disabled");
								break;
							}
							if (!(cmdObj.Arguments.Count==1))
							{
								SendLine("501 Error in arguments");
								RegisterWithLockout((authUser != ""), "");
							}
							else
							{
								string domainToken=cmdObj.Arguments[0];
						
								//Get mailbag domain from the database...
								string strDomain = GetMailbagDomain(domainToken);
								// GetMailbagDomain returns an empty string when the argument is
								// not a mailbag, which gets 458.
								if (strDomain!="")
								{
									MailbagRecord record=Mailbags.GetMailbagRecord(ServerSettings.ConnectionString,strDomain);
									if (record.Suspended)
									{
										//Set the value in delivery log to suspend = no...
										int cnt=DeliveryQueue.ChangeSuspendedAsync(ServerSettings.ConnectionString,strDomain,false).Result;
										// .Result blocks this session until ChangeSuspendedAsync
										// completes. The count it returns, the number of messages
										// taken out of suspension, is reported in the 253 reply.
										SendLine(String.Format("253 Pending {0} messages for the node {1} started",cnt,strDomain));
									}
									else
									{
										SendLine("250 Queue for the node "+strDomain+" already active");
									}
								}
								else
								{
									SendLine("458 Unable to queue messages for node "+domainToken+". (not a mailbag)");
								}

							}
							break;
      		case "starttls":
							// STARTTLS is accepted only on a plain connection with a certificate
							// loaded. Each listener has its own disable flag, and SwitchToSSL runs
							// only after the 220 reply has been sent.
							if (!IsSecure && GlobalObjects.cert != null)
							{
								if (Secondary)
									if (!ServerOptions.DisableSecSmtpStartTls)
									{
										SendLine("220 Go ahead");
										logStr="SSMT";
										SwitchToSSL();
									}
									else
									{
										SendLine("550 Command is disabled");
									}
								else
								{
									if (!ServerOptions.DisableSmtpStartTls)
									{
										SendLine("220 Go ahead");
										logStr="SMTP";
										SwitchToSSL();
									}
									else
									{
										SendLine("550 Command is disabled");
									}
								}
							}
							else
							{
								SendLine("501 Sorry, there appears to be a problem with starting TLS");
							}
							break;
						// VRFY answers with the real name and address of the matching user, and
						// with 550 when there is no match. A wrong argument count registers with
						// the lockout manager but continues the session.
						case "vrfy":
							if (!ServerOptions.UseVrfy)
							{
								SendLine("502 VRFY command is disabled");
								break;
							}
							if (!(cmdObj.Arguments.Count==1))
							{
								SendLine("501 Error in arguments");
								RegisterWithLockout((authUser != ""), "");
							}
							else
							{
								string strArg=cmdObj.Arguments[0];
							
								// The argument is looked up as a full address; the reply is built
								// from the user's stored real name and address.
								UserRecord rec = Users.GetUserRecordByAddress(ServerSettings.ConnectionString, strArg);
								
								if (rec != null)
								{
									string FullName = rec.RealName;
									string Address = Users.GetUserAddress(ServerSettings.ConnectionString,rec);
									EmailAddress tmp=new EmailAddress(FullName,Address);
									SendLine("250 "+tmp.ToString());

								
								}
								else
								{
									SendLine("550 No match found");
								}
							}
							break;
						// Pending pipelined input is discarded first, so the HELP lines are not
						// mixed with replies to commands that were already queued.
						case "help":
							FlushPipe();
							SendLine(String.Format("214-This is GalraNex Mail Server SMTP Module v.{0} ({1})",GetVersionNumber(),Security.GetVersionBuildDate().ToString("MMM dd yyyy",cultureInfo)));
							SendLine("214-Following commands are supported:");
							SendLine("214-HELO   EHLO   MAIL   RCPT");
							SendLine("214-DATA   RSET   NOOP   AUTH-LOGIN");
							SendLine("214-AUTH-PLAIN    ETRN   STARTTLS");
							SendLine("214-QUIT");
							SendLine("214-To report bugs, send mail to support@mailserver.example");
							SendLine("214 End of HELP");
							break;
						// The peer receives 221 before any cleanup, and the session then ends
						// through lockRequested rather than an exception.
						case "quit":
							//This "Sync" method makes everything wait until the last byte
							//has been transmitted, giving less load on the processor here
							SendLineSync("221 Goodbye");
							// The logout webhook carries the current authUser, which stays empty
							// for an unauthorized session.
							FlushPipe();
							if (webhooksActive && webhookOptions.SmtpLogout)
							{
								PostWebhookEvent(Id, Peer, "smtp.logout", "success", authUser, "User " + authUser + " logged out");
							}
							// Pauses 200 milliseconds before the loop ends and the finally block
							// closes the socket.
							Thread.Sleep(200);
							lockRequested = true;
							break;
						// connlist lists the ProcessorId of each session on the same listener. It
						// is available only to trusted connections.
						case "connlist":
							if (isTrustedConnection)
							{
								if (Secondary)
								{
									foreach(SmtpProcessor conn in Connections.SecSmtp)
									{
										SendLine("220- " + conn.ProcessorId);
									}
								}
								else
								{
									foreach(SmtpProcessor conn in Connections.Smtp)
									{
										SendLine("220- " + conn.ProcessorId);
									}
								}
								SendLine("220 End of ConnList");
							}
							else
							{
								SendLine("501  This command will work only for connections from trusted IP addresses");
							}
							break;

						default:
							// Unknown commands count toward lockout. After an oversized message
							// (tryTooManyTimes), even a non-lockout unknown command ends the
							// session.
							if (RegisterWithLockout((authUser != ""), ""))
							{
								SendLine("501 You have been locked out...");
								lockRequested = true;
							}
							else
							{
								SendLine("502 Unknown command");
								StatsManager.IncrementOtherErrors(ServerSettings.ConnectionString);
								if (tryTooManyTimes) lockRequested = true;
							}
							break;

					}

				} while(!lockRequested);

			}
			catch (Exception e1)
			{

				// Logs the inner exception's message as well, when there is one.
				if (e1.InnerException != null)
				{
					WriteToLog("Error: " + e1.Message + " - " + e1.InnerException.Message);
				}
				else
				{
					WriteToLog("Error: " + e1.Message);
				}
				// The error webhook is posted when any of the connect, disconnect, login or logout
				// webhook options is on.
				if (webhooksActive && (
					webhookOptions.SmtpConnect ||
					webhookOptions.SmtpDisconnect ||
					webhookOptions.SmtpLogin ||
					webhookOptions.SmtpLogout
				))
				{
					PostWebhookEvent(Id, Peer, "smtp.error", "fail", authUser, "Error: " + e1.Message);
				}

				// authenticating is still true only when an exception interrupted an AUTH
				// exchange. That counts as a failed login for the lockout manager, and a lockout
				// is also reported to AbuseIPDB.
				if (authenticating)
				{
					if (RegisterWithLockout((authUser != ""), "Invalid SMTP credentials"))
					{
						WriteToLog("Requested authentication but disconnected without providing credentials");
						ReportWithAbuseIPDB("18","Too many invalid login attempts");
					}
				}
			}
			finally
			{
				// Closing the socket has its own try, so a failure there is logged and the
				// connection is still removed from its list.
				try
				{
					ASocket.Close();
				}
				catch (Exception e)
				{
					ForceWriteToLog("Error closing the socket: " +
						Galranex.MailServer.Utils.StringUtils.GetExtendedExceptionMessage(e));
				}

				// Contains is checked before SafeRemove, and the remaining count is logged after
				// the removal.
				if (Secondary)
				{
					ForceWriteToLog(String.Format("Secondary SMTP connection {0:d6} on {1} ({2}) with {3} ({4}) ended",
						Id,LocalPeer,LocalPort,Peer,RemotePort));
					if (Connections.SecSmtp.Contains(this)) Connections.SecSmtp.SafeRemove(this);
					ForceWriteToLog(String.Format("Number of current secondary SMTP connections: {0}",Connections.SecSmtp.Count));
				}
				else
				{
					ForceWriteToLog(String.Format("SMTP connection {0:d6} on {1} ({2}) with {3} ({4}) ended",Id,LocalPeer,LocalPort,Peer,RemotePort));
					if (Connections.Smtp.Contains(this)) Connections.Smtp.SafeRemove(this);
					ForceWriteToLog(String.Format("Number of current SMTP connections: {0}",Connections.Smtp.Count));
				}

				// Check if we have commands received.  If not, there is a possible 
				// program that is attempting to scan a port.  Register the process
				// with our lockout manager...

				if (!ServerOptions.AllowPinging && commandsReceived==0 && ServerOptions.EnableLockout)
	            {
					// A session that ended without a single command is registered with the lockout
					// manager, but only when AllowPinging is off and lockout is enabled. A
					// resulting lockout is reported to AbuseIPDB.
					WriteToLog("Connected, then disconneted without issuing any commands. Registering with Lockout manager.");
					if (RegisterWithLockout((authUser != ""), "Too many \"empty\" SMTP connections"))
					{
						WriteToLog("IP address has been locked out");
						ReportWithAbuseIPDB("4", "Kept connecting and disconnecting without issuing any commands");
					}
				}
	            // The disconnect event is posted last, after the connection has been removed from
	            // its list, and also for sessions that ended through an exception.
	            if (webhooksActive && webhookOptions.SmtpDisconnect)
	            {
					PostWebhookEvent(Id, Peer, "smtp.disconnect", "success", "", "SMTP connection closed");
				}
			}
		}
    #endregion

  }


}
