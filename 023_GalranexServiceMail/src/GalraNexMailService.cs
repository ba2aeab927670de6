/*
 * Runs the mail server as a ServiceBase service. OnStart loads database options, prunes caches,
 * loads shared IP filters and the certificate, then starts each enabled IMAP, SMTP, POP and
 * delivery server plus the monitors; OnStop detaches and stops them, with the IMAP servers last.
 * Every component reports through LogCommands, which sends each line to the log file, to a screen
 * channel (a named pipe or a loopback UDP socket, chosen by UsePipes) and to any loaded log
 * plugins. The serverOptions field must be loaded before LogCommands or MakeSystemMessage runs.
 * Start and stop are also registered with a remote validation service and can be posted to
 * webhooks.
 */
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Logging;
using Galranex.Smtp;
using System;

using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;

using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.ServiceProcess;
using Galranex.Plugins;
using Galranex.MailServer.Data;
using System.Text;
using Galranex.Pop;
using Galranex.Imap;
using Galranex.Delivery;
using Galranex.MailServer.Db;
using System.Threading;
using Galranex.MailServer.Utils;
using Galranex.MailServer.DMARC;
using Galranex.MailServer.ConnectionMonitor;
using Galranex.MailServer.Webhooks;
using Galranex.MailServer.AbuseIPDB;


namespace Galranex.Service.Mail
{
	/// <summary>
	/// This class represents an instance of System.ServiceProcess and is
	/// the actual mail server service.
	/// </summary>
	internal class GalraNexMailService : ServiceBase
	{
		/// <summary>
		/// Built when the field is initialised, so it is ready before the constructor body runs.
		/// The constructor, OnStart, OnStop and the logging helpers all read settings through this
		/// one instance.
		/// </summary>
		protected readonly IServerSettings serverSettings = new XmlServerSettings(true);
		/// <summary>
		/// Serialises UdpLog so that concurrent log calls from several servers each create, use and
		/// close their own socket in turn.
		/// </summary>
		protected readonly object udpLock = new Object();
		/// <summary>
		/// Serialises PipeLog so that only one client connects to and writes into the pipe at a
		/// time.
		/// </summary>
		protected readonly object pipeLock = new Object();
		/// <summary>
		/// Stays null until OnStart awaits SqlServerOptions.CreateAsync. LogCommands and
		/// MakeSystemMessage dereference it, so a call made before then throws. LogCommands catches
		/// that and traces it, but MakeSystemMessage does not catch it.
		/// </summary>
		protected SqlServerOptions serverOptions = null;
		protected LogFileManager logFileManager = null;
		/// <summary>
		/// Each server field stays null unless its Enable option (and, for secure variants, the
		/// certificate) allowed it to start. OnStop tests for null before stopping.
		/// </summary>
		SmtpServer smtpServer = null;
		SmtpServer secondarySmtpServer = null;
		SmtpServer secureSmtpServer = null;
		PopServer popServer = null;
		PopServer securePopServer = null;
		ImapServer imapServer = null;
		ImapServer secureImapServer = null;
		DeliveryServer deliveryServer = null;
		DMARCReporter dmarcReporter = null;
		Galranex.Digesting.DigestingMonitor digestingMonitor = null;
		/// <summary>
		/// Multicast delegate built from log plugins by GetOnLogDelegate. It is null until at least
		/// one plugin exposes an OnLog handler, and LogCommands checks for that.
		/// </summary>
		OnLogDelegate onLog = null;
		/// <summary>
		/// Set only after the remoting server starts, so OnStop stops it only if this instance
		/// started it.
		/// </summary>
		bool remotingStarted = false;

		/// <summary>
		/// Screen-log channel used for everything that is not written only to file. UsePipes picks
		/// the named pipe; otherwise a UDP datagram goes to the loopback address.
		/// </summary>
		protected void SendToLog(string msg)
		{
			if (serverSettings.UsePipes)
			{
				PipeLog(msg);
			}
			else
			{
				UdpLog(msg);
			}
		}

		void UdpLog(string msg)
		{
			try
			{
				lock (udpLock)
				{
					// A new socket is created for every message and closed in the finally block.
					// No socket outlives the lock.
					var udp = new System.Net.Sockets.Socket(
					  System.Net.Sockets.AddressFamily.InterNetwork,
					  System.Net.Sockets.SocketType.Dgram,
						System.Net.Sockets.ProtocolType.Udp);


					try
					{
						System.Net.IPAddress ip = System.Net.IPAddress.Parse("127.0.0.1");
						string m = "";
						// Long messages are cut so the payload stays bounded. For a 600-character
						// message: 497 characters plus "..." gives 500, and the 12-character
						// timestamp added next brings it to 512. A message of exactly 512
						// characters is not cut, so it goes out as 524.
						if (msg.Length > 512)
						{
							m = msg.Substring(0, 497) + "...";
						}
						else
						{
							m = msg;
						}

						// The yyMMddHHmmss prefix is always 12 digits and has no separator. A
						// receiver can split the time from the text at a fixed offset. The en-us
						// culture keeps the digits culture-neutral.
						m = DateTime.Now.ToString("yyMMddHHmmss", new System.Globalization.CultureInfo("en-us")) + m;

						byte[] buffer = System.Text.Encoding.UTF8.GetBytes(m);

						System.Net.IPEndPoint ipep = new System.Net.IPEndPoint(
							ip, serverOptions.UdpLink);
						udp.SendTo(buffer, ipep);
						// Only the UDP path copies screen lines to the debug file. PipeLog does
						// not. This call is inside the outer try, so a debug-file error is
						// swallowed too.
						WriteToDebugLog(m);
					}
					finally
					{
						udp.Close();
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Sends a message to the GalraNexMailServer named pipe and applies the same 512-character
		/// cut and 12-digit timestamp as UdpLog.
		/// </summary>
		void PipeLog(string msg)
		{
			lock (pipeLock)
			{
				try
				{
					string pipeName = "GalraNexMailServer";
					// Checks both the Windows pipe path and the CoreFxPipe_ file that .NET uses
					// for named pipes on Unix under the temp directory. If neither exists, no
					// listener is running and the message is dropped without waiting on a connect
					// timeout.
					if (!System.IO.File.Exists(@"\\.\pipe\" + pipeName) && !System.IO.File.Exists(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName)))
					{
						return;
					}

					using (var pipeClientStream = new System.IO.Pipes.NamedPipeClientStream(pipeName))
					{
						try
						{
							// Waits at most 200 ms for the listener. A timeout throws, and the
							// catch below turns it into a Debug line, so logging never blocks a
							// server for long.
							pipeClientStream.Connect(200);
							string m = "";
							if (msg.Length > 512)
							{
								m = msg.Substring(0, 497) + "...";
							}
							else
							{
								m = msg;
							}

							m = DateTime.Now.ToString("yyMMddHHmmss", new System.Globalization.CultureInfo("en-us")) + m;

							byte[] buffer = System.Text.Encoding.UTF8.GetBytes(m);

							pipeClientStream.Write(buffer, 0, buffer.Length);
							pipeClientStream.Flush();
						}
						finally
						{
							pipeClientStream.Close();
						}
					}
				}
				catch (Exception e)
				{
					Debug.WriteLine("PipeLog - " + e.Message);
				}
			}
		}

		/// <summary>
		/// Appends a time-stamped line to a fixed file only in DebugMode. It does not catch its own
		/// I/O errors, so callers see any failure.
		/// </summary>
		protected void WriteToDebugLog(string str)
		{
			if (serverSettings.DebugMode)
			{
				using (var sw = new StreamWriter("c:/msdebug.txt", true))
				{
					sw.WriteLine(DateTime.Now.ToString() + " - " + str);
				}
			}
		}



		/// <summary>
		/// Adapter that lets ConnMonitor and DMARC log callbacks, which carry only the text, reach
		/// LogCommands with this service as sender.
		/// </summary>
		void ConnMonLogCommands(string msg) 
		{ 
			LogCommands(this, msg); 
		}


		/// <summary>
		/// Central log sink given to every server's OnLogCommands event. Lines starting with
		/// DlvStatus go only to the screen channel. All other lines go to the file, the screen and
		/// the plugins according to serverOptions, and connection-count lines also trigger a status
		/// refresh.
		/// </summary>
		void LogCommands(object sender, string msg)
		{
			try
			{
				if (msg.StartsWith("DlvStatus"))
				{
					SendToLog(msg);
				}
				else
				{
					#region USE PIPE
					// These three outputs are independent. Turning off file logging does not stop
					// the screen or plugin copies.
					if (serverOptions.LogToFile)
					{
						logFileManager.WriteToLogFile(sender, msg);
					}

					if (serverOptions.LogOnScreen)
					{
						SendToLog(msg);
					}

					if (onLog != null)
					{
						onLog(sender, msg);
					}


					// Refreshes the StatusMonitor counts whenever a server reports its current
					// number of connections, so the status line sent by DoUpdateStatus stays
					// current.
					if(IsConnectionMessage(msg))
                    {
						StatusMonitor.UpdateStatus();
					}

					#endregion
				}
			}
			catch (Exception e)
			{
				// Any failure in a log target, such as a disk or plugin error, is traced and
				// swallowed so that logging never breaks the calling server.
				Trace.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// Matches the phrase without regard to case because the text is lower-cased first. For
		/// example, "Number Of Current connections: 4" returns true.
		/// </summary>
		bool IsConnectionMessage(string msg)
        {
			string lc = msg.ToLower();
			
			if (lc.Contains("number of current"))
				return true;
			return false;

		}

		/// <summary>
		/// Reads the program id from the license. Id 2 means only the primary SMTP server and
		/// delivery start. Any error while parsing the license gives false, so every enabled server
		/// is allowed to start.
		/// </summary>
		bool GetIsMailbagOnly()
		{
			try
			{
				string license = serverSettings.License;
				int pgmId = Galranex.MailServer.Utils.Security.GetPgmId(license);

				return (pgmId == 2);
			}
			catch
			{
				return false;
			}

		}

		/// <summary>
		/// Builds the SYST prefix, the same shape as MakeDigestMessage, so service messages can be
		/// told apart in a shared log. It needs serverOptions for the date format.
		/// </summary>
		string MakeSystemMessage(string msg)
		{ 
			return string.Format("[SYST XXXXXX {0}] {1}", DateTime.Now.ToString(serverOptions.LogDateTimeFormat), msg); 
		} 
		

		/// <summary>
		/// Loads the server certificate from the database. OnStart calls it only when
		/// GlobalObjects.cert is still null.
		/// </summary>
		System.Security.Cryptography.X509Certificates.X509Certificate2 GetCertificate()
		{
			return Galranex.MailServer.Data.Certificates.GetServerCertificate(serverSettings.ConnectionString);
		}

		/// <summary>
		/// Posts one event to every webhook in WebhookList that is enabled and has a non-empty URL.
		/// The request uses id -1.
		/// </summary>
		void PostWebhook(string webhookEvent, string status, string info, WebhookOptions webhookOptions)
		{
			var request = new WebhookRequest();
			request.Event = webhookEvent;
			request.Id = -1;
			request.Status = status;
			request.Info = info;

			WebhookList Webhooks = new WebhookList();

			foreach(WebhookRecord currentWebhook in Webhooks)
            {
				if (currentWebhook.Enabled && currentWebhook.Url != "")
				{
					try
					{
						// A failure on one webhook is caught per record, so the remaining webhooks
						// are still tried. The returned value is written into the log line only
						// when webhookOptions.Log is set.
						var res = request.AsyncSendToWebhook(currentWebhook.Url, webhookOptions.Timeout);
						if (webhookOptions.Log)
                        {
							LogCommands
								(
								this,
								MakeSystemMessage
									(
									string.Format("Webhook request {0} has been posted to {1}. Server reply: {2}", 
										request.Event, 
										currentWebhook.Url,
										res
									)
									)
								);
						}
                    }
					catch (Exception ex)
					{

						LogCommands
							(
							this,
							MakeSystemMessage
								(
								string.Format("Error posting to webhook request {0} to {1}: {2}",
									request.Event,
									currentWebhook.Url,
									ex.Message
								)
								)
							);
					}
				}
            }

		}
		
		/// <summary>
		/// Runs only when the CleanUpDatabases option is set. It does not catch exceptions, so a
		/// database error here fails OnStart before any server starts.
		/// </summary>
		void CleanUpDatabases()
		{
			if (serverOptions.CleanUpDatabases)
			{
				LogCommands(this, MakeSystemMessage("Resetting outbox"));
				Galranex.Delivery.DeliveryQueue.ResetOutbox(serverSettings.ConnectionString);


				LogCommands(this, MakeSystemMessage("Resetting POP/IMAP Before SMTP database"));
				Galranex.MailServer.Data.PopBeforeSmtp.Reset(serverSettings.ConnectionString);

				LogCommands(this, MakeSystemMessage("Resetting lockout manager databases"));
				Galranex.MailServer.Data.AutoLockout.Reset(serverSettings.ConnectionString);


				LogCommands(this, MakeSystemMessage("Removing expired records from the lockout manager database"));
				int recordsDeleted = Galranex.MailServer.Data.AutoLockout.CleanUpLockedOut(serverSettings.ConnectionString);
				// For these cleanups, a result of -1 or less is reported as a truncated table of
				// over 5000 records. A count of 0 or more is reported as rows removed.
				if (recordsDeleted > -1)
				{
					LogCommands(this, MakeSystemMessage(string.Format("Removed {0} expired records", recordsDeleted)));
				}
				else
				{
					LogCommands(this, MakeSystemMessage("Table was truncated.  Over 5000 records"));
				}


				LogCommands(this, MakeSystemMessage("Removing expired records from the address verification cache"));
				recordsDeleted = Galranex.MailServer.Data.AddrVerificationCache.CleanUp(serverSettings.ConnectionString);
				if (recordsDeleted > -1)
				{
					LogCommands(this, MakeSystemMessage(string.Format("Removed {0} expired records", recordsDeleted)));
				}
				else
				{
					LogCommands(this, MakeSystemMessage("Table was truncated.  Over 5000 records"));
				}

				
				LogCommands(this, MakeSystemMessage("Removing expired records from DNS Cache"));
				recordsDeleted = Galranex.MailServer.Data.DnsCache.ResetDnsCache(serverSettings.ConnectionString);
				if (recordsDeleted > -1)
				{
					LogCommands(this, MakeSystemMessage(string.Format("Removed {0} expired records", recordsDeleted)));
				}
				else
				{
					LogCommands(this, MakeSystemMessage("Table was truncated.  Over 5000 records"));
				}
				
				LogCommands(this, MakeSystemMessage("Removing expired records from autoresponder cache"));
				recordsDeleted = Galranex.MailServer.Data.AutoresponderCache.Reset(serverSettings.ConnectionString);
				if (recordsDeleted > -1)
				{
					LogCommands(this, MakeSystemMessage(string.Format("Removed {0} expired records", recordsDeleted)));
				}
				else
				{
					LogCommands(this, MakeSystemMessage("Table was truncated.  Over 5000 records"));
				}

				LogCommands(this, MakeSystemMessage("Removing expired records from greylisting database"));
				recordsDeleted = Galranex.MailServer.Data.Greylisting.ResetGreylistingResults(serverSettings.ConnectionString);
				if (recordsDeleted > -1)
				{
					LogCommands(this, MakeSystemMessage(string.Format("Removed {0} expired records", recordsDeleted)));
				}
				else
				{
					LogCommands(this, MakeSystemMessage("Table was truncated.  Over 5000 records"));
				}

				LogCommands(this, MakeSystemMessage("Removing blank entries from IP filters"));
				// The IpFilters, AbuseIPDB and shared-folder counts are logged as returned,
				// without the -1 check used for the other tables.
				recordsDeleted = Galranex.MailServer.Data.IpFilters.CleanUp(serverSettings.ConnectionString);
				LogCommands(this, MakeSystemMessage(string.Format("Removed {0} blank entries", recordsDeleted)));

				LogCommands(this, MakeSystemMessage("Removing expired records from GeoIpCache"));
				recordsDeleted = Galranex.MailServer.Data.GeoIP.CleanUp(serverSettings.ConnectionString);
				if (recordsDeleted > -1)
				{
					LogCommands(this, MakeSystemMessage(string.Format("Removed {0} expired records", recordsDeleted)));
				}
				else
				{
					LogCommands(this, MakeSystemMessage("Table was truncated.  Over 5000 records"));
				}

				LogCommands(this, MakeSystemMessage("Removing expired records from AbuseIPDB cache")); 
				AbuseIPDBDatabases abuseIPDBDatabases = new AbuseIPDBDatabases(serverSettings.ConnectionString);
				recordsDeleted = abuseIPDBDatabases.CleanUpAbuseCheckResultsCache(7);
				LogCommands(this, MakeSystemMessage(string.Format("Removed {0} expired records", recordsDeleted)));

				AbuseIPDBSettings abuseIPDBSettings = new AbuseIPDBSettings(serverSettings.ConnectionString);


				// When the blacklist feature is off, its stored entries are cleared at every
				// start.
				if (!abuseIPDBSettings.UseBlacklist)
				{
					LogCommands(this, MakeSystemMessage("Clearing Blacklist database"));
					abuseIPDBDatabases.CleanBlacklistDatabase();
					LogCommands(this, MakeSystemMessage("Blacklist database has been cleared"));

				}

				// Works on the shared-folder path from settings rather than the connection string.
				recordsDeleted = Galranex.MailServer.Data.SharedFolderRights.CleanUpSharedFolderRights(serverSettings.SharedPath);
				LogCommands(this, MakeSystemMessage(String.Format("Removed {0} non-existing user from shared folders", recordsDeleted)));
			}


		}
		/// <summary>
		/// Because this is async void, ServiceBase receives control back at the first await that
		/// does not complete at once, and the rest of startup continues afterwards. An exception is
		/// logged to the debug file, posted as a server.start failure if enabled, and then
		/// rethrown.
		/// </summary>
		protected override async void OnStart(string[] args)
		{
			WebhookOptions webhookOptions = new WebhookOptions();


			try
			{
				// Sets the database engine type in the static DbUtils before any data access
				// below. RegisterStartup later reports the same value.
				DbUtils.DbType = serverSettings.DbType;

				bool isMailbagOnly = GetIsMailbagOnly();



				// Must finish before any LogCommands or MakeSystemMessage call, and before
				// LogFileManager is built, because all of them read these options.
				serverOptions =  await SqlServerOptions.CreateAsync(serverSettings.ConnectionString);

				logFileManager = new LogFileManager(serverSettings.LogPath, 
					serverOptions.HourlyLogs,
					serverOptions.UseSeparateLogs);

				// ConnMonitor and StatusMonitor are static, so the options and settings are handed
				// to them before any server registers with them.
				Galranex.MailServer.ConnectionMonitor.ConnMonitor.ServerOptions = serverOptions;
				Galranex.MailServer.ConnectionMonitor.ConnMonitor.ConnString = serverSettings.ConnectionString;
				
				StatusMonitor.ServerOptions = serverOptions;
				StatusMonitor.ServerSettings = serverSettings;

				

				base.OnStart(args);

				//To clean some databases
				CleanUpDatabases();

				// Must run before the delivery server is created, because that server is given
				// StaticObjects.Expires.
				SetStaticObjects(serverSettings.License);

				// These three filter lists are shared process-wide through GlobalObjects. OnStop
				// disposes them and sets them to null.
				Galranex.MailServer.Data.GlobalObjects.allowedOnlyHosts = new Galranex.MailServer.Data.IpFilters(serverSettings.ConnectionString, "allowedonly");
				Galranex.MailServer.Data.GlobalObjects.trustedFilters = new Galranex.MailServer.Data.IpFilters(serverSettings.ConnectionString, "trusted");
				Galranex.MailServer.Data.GlobalObjects.bannedFilters = new Galranex.MailServer.Data.IpFilters(serverSettings.ConnectionString, "banned");
				// The certificate is loaded only once per process. If loading fails, cert stays
				// null, and each secure server below logs that it cannot start instead of failing.
				if (Galranex.MailServer.Data.GlobalObjects.cert == null)
				{
					try
					{
						Galranex.MailServer.Data.GlobalObjects.cert = GetCertificate();
					}
					catch (Exception ex)
					{
						LogCommands(this, MakeSystemMessage("Error loading the certificate: " + ex.Message));
						Galranex.MailServer.Data.GlobalObjects.cert = null;
					}
				}

				// IMAP starts before SMTP, POP and delivery because those servers are given the
				// imapServer reference. When IMAP is disabled or the mode is mailbag-only, they
				// receive null.
				if (!isMailbagOnly && serverOptions.EnableImap)
				{
					imapServer = new Galranex.Imap.ImapServer(
							serverSettings, serverOptions, false);

					imapServer.Port = serverOptions.ImapPort;
					imapServer.OnLogCommands += new Galranex.AbstractServices.LogCommandsDelegate(LogCommands);
					// The secure IMAP server below binds to the same IMAP address list and differs
					// only by its port and its true flag.
					imapServer.Start(IPBinding.GetIPBinding(serverSettings.ConnectionString, "IMAP").ToArray());

					Galranex.MailServer.ConnectionMonitor.ConnMonitor.ImapServer = imapServer;
					Galranex.MailServer.ConnectionMonitor.StatusMonitor.ImapServer = imapServer;
				}

				if (!isMailbagOnly && serverOptions.EnableSecureImap)
				{
					if (Galranex.MailServer.Data.GlobalObjects.cert == null)
					{
						LogCommands(this, MakeSystemMessage("Cannot start secure IMAP service. Certificate not found"));
					}
					else
					{
						secureImapServer = new Galranex.Imap.ImapServer(serverSettings, serverOptions, true);

						secureImapServer.Port = serverOptions.SecureImapPort;
						secureImapServer.OnLogCommands += new Galranex.AbstractServices.LogCommandsDelegate(LogCommands);
						secureImapServer.Start(IPBinding.GetIPBinding(serverSettings.ConnectionString, "IMAP").ToArray());

						Galranex.MailServer.ConnectionMonitor.ConnMonitor.SecureImapServer = secureImapServer;
						Galranex.MailServer.ConnectionMonitor.StatusMonitor.SecureImapServer = secureImapServer;
					}
				}


				// One accept-only list, read from the program folder, is shared by all three SMTP
				// servers.
				IpListFile ipListFile = new IpListFile(serverSettings.ProgramPath + "/smtp_accept_only_from.txt");
				

				// Read banned smtp domains
				if (File.Exists(serverSettings.ProgramPath + "/BannedSmtpDomains.xml"))
                    Galranex.MailServer.Data.GlobalObjects.bannedSmtpDomains = Galranex.MailServer.Data.BannedSmtpDomains.Load(serverSettings.ProgramPath + "/BannedSmtpDomains.xml");


                // The primary SMTP server and the delivery server share this TpOptions instance.
                // The secondary and secure SMTP servers each get their own.
                ITpOptions tpOptions = new Galranex.MailServer.Settings.TpOptions();
				
				if (serverOptions.EnableSmtp)
				{
					// The primary SMTP server is the only listener not gated by the mailbag-only
					// check. Its Port is not set here, unlike the secondary and secure ones.
					smtpServer = new SmtpServer(serverSettings, serverOptions, tpOptions, false, imapServer, null, ipListFile, false);
					smtpServer.OnLogCommands += new Galranex.AbstractServices.LogCommandsDelegate(LogCommands);
					smtpServer.Start(IPBinding.GetIPBinding(serverSettings.ConnectionString, "SMTP").ToArray());

					Galranex.MailServer.ConnectionMonitor.ConnMonitor.SmtpServer = smtpServer;
					Galranex.MailServer.ConnectionMonitor.StatusMonitor.SmtpServer = smtpServer;
				}

				if (!isMailbagOnly && serverOptions.EnableSecondarySmtp)
				{
					secondarySmtpServer = new Galranex.Smtp.SmtpServer(
							serverSettings, serverOptions, new Galranex.MailServer.Settings.TpOptions(), true, imapServer, null, ipListFile, false);

					secondarySmtpServer.Port = serverOptions.SecondarySmtpPort;
					secondarySmtpServer.OnLogCommands += new Galranex.AbstractServices.LogCommandsDelegate(LogCommands);
					
					secondarySmtpServer.Start(IPBinding.GetIPBinding(serverSettings.ConnectionString, "SECSMTP").ToArray());

					Galranex.MailServer.ConnectionMonitor.ConnMonitor.SecondarySmtpServer = secondarySmtpServer;
					Galranex.MailServer.ConnectionMonitor.StatusMonitor.SecondarySmtpServer = secondarySmtpServer;

				}

				// Secure SMTP also requires EnableSecondarySmtp. It shares the SECSMTP binding
				// with the secondary server and also receives secureImapServer.
				if (!isMailbagOnly && serverOptions.EnableSecureSmtp && serverOptions.EnableSecondarySmtp)
				{
					if (Galranex.MailServer.Data.GlobalObjects.cert == null)
					{
						LogCommands(this, MakeSystemMessage("Cannot start secure SMTP service. Certificate not found"));
					}
					else
					{
						secureSmtpServer =
							new Galranex.Smtp.SmtpServer(serverSettings, serverOptions, new Galranex.MailServer.Settings.TpOptions(), true, imapServer, secureImapServer, ipListFile, true);

						secureSmtpServer.Port = serverOptions.SecureSmtpPort;
						secureSmtpServer.OnLogCommands += new Galranex.AbstractServices.LogCommandsDelegate(LogCommands);
						secureSmtpServer.Start(IPBinding.GetIPBinding(serverSettings.ConnectionString, "SECSMTP").ToArray());

						Galranex.MailServer.ConnectionMonitor.ConnMonitor.SecureSmtpServer = secureSmtpServer;
						Galranex.MailServer.ConnectionMonitor.StatusMonitor.SecureSmtpServer = secureSmtpServer;
					}
				}

				if (!isMailbagOnly && serverOptions.EnablePop)
				{
					popServer = new Galranex.Pop.PopServer(serverSettings, serverOptions, imapServer, null, false);
					popServer.OnLogCommands += new Galranex.AbstractServices.LogCommandsDelegate(LogCommands);
					popServer.Start(IPBinding.GetIPBinding(serverSettings.ConnectionString, "POP").ToArray());

					Galranex.MailServer.ConnectionMonitor.ConnMonitor.PopServer = popServer;
					Galranex.MailServer.ConnectionMonitor.StatusMonitor.PopServer = popServer;
				}

				if (!isMailbagOnly && serverOptions.EnableSecurePop)
				{
					if (Galranex.MailServer.Data.GlobalObjects.cert == null)
					{
						LogCommands(this, MakeSystemMessage("Cannot start secure POP service. Certificate not found"));
					}
					else
					{
						// Secure POP receives both IMAP instances, while plain POP receives only
						// imapServer.
						securePopServer = new Galranex.Pop.PopServer(serverSettings, serverOptions, imapServer, secureImapServer, true);
						securePopServer.Port = serverOptions.SecurePop3Port;
						securePopServer.OnLogCommands += new Galranex.AbstractServices.LogCommandsDelegate(LogCommands);
						securePopServer.Start(IPBinding.GetIPBinding(serverSettings.ConnectionString, "POP").ToArray());


						Galranex.MailServer.ConnectionMonitor.ConnMonitor.SecurePopServer = securePopServer;
						Galranex.MailServer.ConnectionMonitor.StatusMonitor.SecurePopServer = securePopServer;
					}
				}

				if (serverOptions.EnableDelivery)
				{
					// Delivery starts regardless of mailbag-only mode. It gets the license expiry
					// that SetStaticObjects stored.
					deliveryServer = new Galranex.Delivery.DeliveryServer(serverSettings, serverOptions, tpOptions, imapServer, null, Galranex.AbstractServices.StaticObjects.Expires);
					deliveryServer.OnLogCommands += new Galranex.Delivery.LogDeliveryDelegate(LogCommands);
					deliveryServer.Start();

					Galranex.MailServer.ConnectionMonitor.ConnMonitor.DeliveryServer = deliveryServer;
				}

				// remotingStarted records success, so that OnStop calls RemotingServer.Stop only
				// after a real start.
				if (!serverOptions.DisableRemoting)
				{
					Galranex.MailServer.RemotingServices.RemotingServer.Start(serverOptions.RemotingPort);
					remotingStarted = true;
					LogCommands(this, MakeSystemMessage("Remoting server started on port " + serverOptions.RemotingPort));
				}

				#region ConnMon
				// ConnectionManager
				Galranex.MailServer.ConnectionMonitor.ConnMonitor.OnAddToLog += new Galranex.MailServer.ConnectionMonitor.AddToLogDelegate(ConnMonLogCommands);


				// ConnMonitor and StatusMonitor are static and may already be running, so each is
				// started only if it is not.
				if (!Galranex.MailServer.ConnectionMonitor.ConnMonitor.Running)
				{
					Galranex.MailServer.ConnectionMonitor.ConnMonitor.Start(true);
				}

				
				// Status changes are sent out as Status lines through DoUpdateStatus.
				StatusMonitor.OnUpdateStatus += new Galranex.MailServer.ConnectionMonitor.UpdateStatusDelegate(DoUpdateStatus);

				if (!StatusMonitor.Running)
				{
					StatusMonitor.Start();
				}


				// The reporter is always created, so OnStop can read its Running flag. The timer
				// starts only when DMARC and aggregate reports are both enabled.
				DMARCSettings dmarcSettings = await DMARCSettings.CreateAsync(serverSettings.ConnectionString);
				dmarcReporter = new DMARCReporter(serverOptions, dmarcSettings, new Galranex.MailServer.DMARC.AddToLogDelegate(ConnMonLogCommands));
				if (dmarcSettings.UseDMARC && dmarcSettings.SendDMARCAggregateReports)
				{
					dmarcReporter.StartTimer();
				}
				// Digest messages get the DGST prefix through MakeDigestMessage before they reach
				// LogCommands.
				digestingMonitor = new Galranex.Digesting.DigestingMonitor(serverSettings) { OnAddToLog = msg => LogCommands(this, MakeDigestMessage(msg)) };
				digestingMonitor.Start();


				#endregion
				// Records the start time as dd/MM/yyyy HH:mm:ss text in settings. OnStop
				// overwrites it with a far-future value.
				serverSettings.Started = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", new System.Globalization.CultureInfo("en-us"));

				// Plugins are loaded only after every server has started. Lines logged earlier
				// during startup never reach plugin handlers.
				GetOnLogDelegate();

				if (webhookOptions.ServerStart)
				{
					PostWebhook("server.start", "success", "Server successfully started", webhookOptions);
				}


			}
			catch (Exception ex)
			{
				// The debug file is the only record here, because LogCommands may not be usable if
				// serverOptions failed to load.
				WriteToDebugLog("Message: " + ex.Message);
				WriteToDebugLog("Source: " + ex.Source);
				WriteToDebugLog("StackTrace:");
				WriteToDebugLog(ex.StackTrace);

				if (webhookOptions.ServerStart)
				{
					PostWebhook("server.start", "fail", "Error starting the server: " + ex.Message, webhookOptions);
				}

				throw;

			}
			// Runs only after the try block succeeds, because the catch rethrows. secureOnly is
			// set when either marker file exists in the program folder.
			GlobalObjects.secureOnly = File.Exists(Path.Combine(serverSettings.ProgramPath, "SecureOnly.txt")) || File.Exists(Path.Combine(serverSettings.ProgramPath, "SecireOnly.txt"));
			// Outside the try, so an error while reading license dates here is not reported to the
			// webhooks.
			RegisterStartup();
		}

		private string GetVersion()
		{
			Assembly a = Assembly.Load("Galranex.Service.Mail");
			System.Version v = a.GetName().Version;

			return v.ToString();
		}

		/// <summary>
		/// Treats a license as full only if its expiry date is DateTime.MaxValue's date. An empty
		/// license gives MinValue, and any real expiry date (such as a trial) returns false.
		/// </summary>
		private bool IsLicensed(string license)
		{
			DateTime expires = DateTime.MinValue;

			if (license != "")
			{
				expires = Galranex.MailServer.Utils.Security.GetExpires(license);
			}

			return (expires.Date == DateTime.MaxValue.Date);
		}

		/// <summary>
		/// Reports the start to the remote validation service without waiting. For a full license
		/// it sends the support expiry; otherwise it sends the license expiry. The result is logged
		/// later by RegisterStartupCompleted.
		/// </summary>
		private void RegisterStartup()
		{
			com.galranex.www.Validation v = new com.galranex.www.Validation();
			DateTime expires = DateTime.MinValue;

			if (IsLicensed(serverSettings.License))
			{
				expires = Galranex.MailServer.Utils.Security.GetSupportExpires(serverSettings.License);
			}
			else
			{
				expires = Galranex.MailServer.Utils.Security.GetExpires(serverSettings.License);
			}


			v.RegisterStartupWithDbEngineCompleted += new com.galranex.www.RegisterStartupWithDbEngineCompletedEventHandler(RegisterStartupCompleted);
			v.RegisterStartupWithDbEngineAsync(
				0, serverSettings.License, GetVersion(), IsLicensed(serverSettings.License), expires, DbUtils.DbType);
		}

		/// <summary>
		/// Runs when the asynchronous registration completes. Errors are only logged and do not
		/// affect the running servers.
		/// </summary>
		private void RegisterStartupCompleted(object sender, com.galranex.www.RegisterStartupWithDbEngineCompletedEventArgs args)
		{
			if (args.Error != null)
			{
				LogCommands(this, MakeSystemMessage("Error registering startup (please ignore): " + args.Error.Message));
			}
			else
			{
				LogCommands(this, MakeSystemMessage("Startup has been registered"));
			}
		}


		/// <summary>
		/// A blocking call made at the start of OnStop. Only the reply "OK" is logged. Any other
		/// reply is silent, and exceptions are logged and ignored so that shutdown continues.
		/// </summary>
		private void RegisterStop()
		{
			try
			{
				com.galranex.www.Validation v = new com.galranex.www.Validation();
				DateTime expires = DateTime.MinValue;
				bool isLicensed = IsLicensed(serverSettings.License);

				if (isLicensed)
				{
					expires = Galranex.MailServer.Utils.Security.GetSupportExpires(serverSettings.License);
				}
				else
				{
					expires = Galranex.MailServer.Utils.Security.GetExpires(serverSettings.License);
				}


				string result = v.RegisterStopWithDbEngine(0, serverSettings.License, GetVersion(), isLicensed, expires, DbUtils.DbType);
				if (result == "OK")
				{
					LogCommands(this, MakeSystemMessage("Server stop has been registered"));
				}

			}
			catch (Exception ex)
			{
				LogCommands(this, MakeSystemMessage("Error registering server stop (please ignore): " + ex.Message));
			}
		}

		/// <summary>
		/// Same shape as MakeSystemMessage, with the DGST tag, for lines from the digesting
		/// monitor.
		/// </summary>
		string MakeDigestMessage(string msg)
		{ 
			return String.Format("[DGST XXXXXX {0}] {1}", DateTime.Now.ToString(serverOptions.LogDateTimeFormat), msg); 
		} 
		/// <summary>
		/// Stores the license expiry, the signature check and the program id in static fields read
		/// by other components. An empty license gives MinValue for the expiry.
		/// </summary>
		void SetStaticObjects(string license) 
		{
			Galranex.AbstractServices.StaticObjects.Expires = GetExpires(license);
			Galranex.AbstractServices.StaticObjects.LicenseIsSigned = Galranex.MailServer.Utils.Security.LicenseIsSigned(license);
			Galranex.AbstractServices.StaticObjects.PgmId = Galranex.MailServer.Utils.Security.GetPgmId(license);
		
			
		}

		/// <summary>
		/// Reads LogPlugins.xml and adds the OnLog handler of each enabled plugin to onLog. Type
		/// lookup throws if the type is missing, and the cast requires ILogPlugin.
		/// </summary>
		void GetOnLogDelegate()
		{
			try
			{

				Galranex.Plugins.PluginList plugins = new Galranex.Plugins.PluginList();

				plugins.Load(serverSettings.ProgramPath + "/LogPlugins.xml");
				foreach (Galranex.Plugins.PluginItem plugin in plugins)
				{
					if (!plugin.Disabled)
					{
						LogCommands(this, "Loading log plugin " + plugin.ToString());

						string assemblyName = plugin.AssemblyName;

						Assembly a = Assembly.Load(plugin.AssemblyName);

						if (a == null) throw new Exception("Error loading assembly");

						LogCommands(this, String.Format("Plugin {0} loaded...", assemblyName));

						Type logType = a.GetType(plugin.TypeName, true);
						ILogPlugin lp = (ILogPlugin)Activator.CreateInstance(logType);

						if (lp.OnLog != null)
						{
							// The handler is added before the next message is logged, so the
							// "Found OnLog" line already reaches this plugin.
							onLog += lp.OnLog;
							LogCommands(this, String.Format("Found OnLog event handler in {0}", assemblyName));
						}
					}
					else
					LogCommands(this, "Plugin " + plugin.ToString() + "  is disabled.");

				}
			}
			catch (Exception ex)
			{
				// One failing plugin ends the loop, so later plugins are not loaded. Handlers
				// already added stay in onLog.
				LogCommands(this, "Error loading OnLog plugins: " + ex.Message);
			}

		}

		/// <summary>
		/// Returns DateTime.MinValue for an empty license instead of parsing it.
		/// </summary>
		private DateTime GetExpires(string license)
		{
			if (license != "")
			{
				return Galranex.MailServer.Utils.Security.GetExpires(license);
			}
			else
			{
				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Formats the five connection counts for the screen channel. For example, 3, 0, 1, 2 and 0
		/// give "Status:3,0,1,2,0". This line is not written to the log file.
		/// </summary>
		private void DoUpdateStatus(int smtp, int secondarySmtp, int pop, int imap, int web)
		{
			string s = String.Format("Status:{0},{1},{2},{3},{4}", smtp, secondarySmtp, pop, imap, web);
			SendToLog(s);
		}

		/// <summary>
		/// Registers the stop, detaches servers from the static monitors, and stops each monitor
		/// only if it has nothing else registered. It then stops remoting, delivery, POP, SMTP and
		/// finally IMAP, because the other servers were given the IMAP references. On error it
		/// posts a server.stop failure and rethrows.
		/// </summary>
		protected override void OnStop()
		{
			WriteToDebugLog("Stopping");
			RegisterStop();
			WriteToDebugLog("Stopping - 1");
			WebhookOptions webhookOptions = new WebhookOptions();
			try
			{
				base.OnStop();

				// The servers are cleared from StatusMonitor first so that it stops counting them.
				// It is stopped only when IsClear reports nothing left registered.
				StatusMonitor.SmtpServer = null;
				StatusMonitor.SecondarySmtpServer = null;
				StatusMonitor.SecureSmtpServer = null;
				StatusMonitor.ImapServer = null;
				StatusMonitor.SecureImapServer = null;
				StatusMonitor.PopServer = null;
				StatusMonitor.SecurePopServer = null;

				if (dmarcReporter.Running)
                {
					dmarcReporter.StopTimer();
                }
				dmarcReporter = null;
				// The digesting monitor may be null if startup failed before it was created, hence
				// the null-conditional call.
				digestingMonitor?.Stop();

				if(StatusMonitor.Running && StatusMonitor.IsClear())
				{
					StatusMonitor.Stop();
				}


				Galranex.MailServer.ConnectionMonitor.ConnMonitor.SmtpServer = null;
				Galranex.MailServer.ConnectionMonitor.ConnMonitor.SecondarySmtpServer = null;
				Galranex.MailServer.ConnectionMonitor.ConnMonitor.SecureSmtpServer = null;
				Galranex.MailServer.ConnectionMonitor.ConnMonitor.ImapServer = null;
				Galranex.MailServer.ConnectionMonitor.ConnMonitor.SecureImapServer = null;
				Galranex.MailServer.ConnectionMonitor.ConnMonitor.PopServer = null;
				Galranex.MailServer.ConnectionMonitor.ConnMonitor.SecurePopServer = null;
				Galranex.MailServer.ConnectionMonitor.ConnMonitor.DeliveryServer = null;



				// ConnMonitor is static and may serve other users, so it is stopped only when
				// IsClear reports no remaining registrations.
				if (Galranex.MailServer.ConnectionMonitor.ConnMonitor.Running && 
					Galranex.MailServer.ConnectionMonitor.ConnMonitor.IsClear())
				{
					Galranex.MailServer.ConnectionMonitor.ConnMonitor.Stop();
				}



				if (remotingStarted)
				{
					Galranex.MailServer.RemotingServices.RemotingServer.Stop();
					remotingStarted = false;
				}

				if (deliveryServer != null)
				{
					deliveryServer.Stop();
					deliveryServer = null;
				}

				if (securePopServer != null)
				{
					securePopServer.Stop();
					securePopServer = null;
				}

				if (popServer != null)
				{
					popServer.Stop();
					popServer = null;
				}

				if (secureSmtpServer != null)
				{
					secureSmtpServer.Stop();
					secureSmtpServer = null;
				}

				if (secondarySmtpServer != null)
				{
					secondarySmtpServer.Stop();
					secondarySmtpServer = null;
				}

				if (smtpServer != null)
				{
					smtpServer.Stop();
					smtpServer = null;
				}

				// nullify banned smtp domains
				Galranex.MailServer.Data.GlobalObjects.bannedSmtpDomains = null;

				// The IMAP servers are stopped last because POP, SMTP and delivery were built with
				// these references.
				if (secureImapServer != null)
				{
					secureImapServer.Stop();
					secureImapServer = null;
				}

				if (imapServer != null)
				{
					imapServer.Stop();
					imapServer = null;
				}


				// The success webhook is posted before the shared filters are disposed. A failure
				// in the disposal below is reported as a stop failure.
				if (webhookOptions.ServerStop)
				{
					PostWebhook("server.stop", "success", "Server successfully stopped", webhookOptions);
				}

				// Writes DateTime.MaxValue as "31/12/9999 23:59:59" into Started as the marker for
				// a stopped server.
				serverSettings.Started = DateTime.MaxValue.ToString("dd/MM/yyyy HH:mm:ss", new System.Globalization.CultureInfo("en-US"));


				// Releases the shared filter lists created in OnStart and clears the globals, so
				// the next OnStart builds new ones.
				Galranex.MailServer.Data.GlobalObjects.bannedFilters.Dispose();
				Galranex.MailServer.Data.GlobalObjects.bannedFilters = null;
				Galranex.MailServer.Data.GlobalObjects.trustedFilters.Dispose();
				Galranex.MailServer.Data.GlobalObjects.trustedFilters = null;
				Galranex.MailServer.Data.GlobalObjects.allowedOnlyHosts.Dispose();
				Galranex.MailServer.Data.GlobalObjects.allowedOnlyHosts = null;

				logFileManager = null;
			}
			catch (Exception ex)
			{
				if (webhookOptions.ServerStop)
				{
					PostWebhook("server.stop", "fail", "Error stopping the server: " + ex.Message, webhookOptions);
				}

				throw;
			}
			
		}

		/// <summary>
		/// Pause and continue only call the base methods. CanPauseAndContinue lets the service
		/// control manager send them, but every server keeps running.
		/// </summary>
		protected override void OnPause()
		{
			base.OnPause();
		}

		protected override void OnContinue()
		{
			base.OnContinue();
		}

		/// <summary>
		/// Returns the AssemblyFileVersion of the running assembly, or an empty string when the
		/// attribute is missing.
		/// </summary>
		private string AssemblyFileVersion
		{
			get
			{
				object[] attribs = Assembly.GetExecutingAssembly().GetCustomAttributes(
					typeof(AssemblyFileVersionAttribute), false);
				if (attribs.Length == 0) return "";
				else return ((AssemblyFileVersionAttribute)attribs[0]).Version;
			}
		}
	
		protected override void OnShutdown()
		{
			base.OnShutdown();
		}

		/// <summary>
		/// Sets the service name and capabilities that the service control manager sees. AutoLog
		/// makes ServiceBase write start and stop entries to the event log under the given source.
		/// </summary>
		public GalraNexMailService()
		{
			this.ServiceName = "GalraNexMailServerNet";
			this.CanHandlePowerEvent = false;
			this.CanPauseAndContinue = true;
			this.CanShutdown = true;
			this.CanStop = true;
			this.EventLog.Source = "GalraNexMailServerNet";
			this.EventLog.Log = "";
			this.AutoLog = true;

			// Saves the current file version in settings each time the service object is created.
			serverSettings.LastVersionUsed = this.AssemblyFileVersion;



		}
	}
}
