/*
 * Runs as a Windows service that hosts the mail server's plain and secure web servers and routes
 * their log output. OnStart sets the database type, loads options through the connection string,
 * creates the log file manager, wires the static ConnMonitor and StatusMonitor, loads the
 * certificate once into GlobalObjects.cert, then starts whichever web servers the options enable.
 * Server log events pass through LogCommands to the log file and/or an on-screen channel, which is
 * a named pipe or a UDP datagram to loopback depending on UsePipes. OnStop reverses this by
 * detaching the servers from the monitors, stopping the monitors when they report clear, and then
 * stopping the servers.
 */
using System;
using System.ServiceProcess;
using System.Net;
using System.Net.Sockets;
using Galranex.Web;
using Galranex.Imap;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Data;
using System.Diagnostics;
using System.Text;
using System.IO;
using Galranex.AbstractServices;
using Galranex.MailServer.Logging;
using Galranex.MailServer.ConnectionMonitor;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO.Pipes;

using System.Data;
using Galranex.MailServer.Db;

namespace Galranex.Service.Web
{
	public class GalraNexWebService : ServiceBase
	{
		/// <summary>
		/// Read from XML settings; UsePipes picks the log channel, DebugMode gates the debug file,
		/// and ConnectionString feeds options, certificate and bindings.
		/// </summary>
		protected readonly IServerSettings serverSettings = new XmlServerSettings(true);
		/// <summary>
		/// Each lock serializes one channel, so concurrent server threads send whole messages one
		/// after another.
		/// </summary>
		protected readonly object udpLock = new object();
		protected readonly object pipeLock = new object();
		/// <summary>
		/// Stays null until OnStart assigns it; UdpLog, LogCommands and MakeSystemMessage
		/// dereference it, so logging before OnStart throws inside those methods.
		/// </summary>
		protected SqlServerOptions serverOptions = null;
		protected LogFileManager logFileManager = null;
		WebServer webServer = null;
		WebServer secureWebServer = null;
		/// <summary>
		/// The channel is chosen again on every call, so a settings change takes effect on the next
		/// message.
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

		private void UdpLog(string msg)
		{
			try
			{
				lock (udpLock)
				{
					// A new socket is opened for every message and closed in the finally block
					// even when sending throws.
					Socket udpClient = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
					try
					{
						IPAddress remoteLink = IPAddress.Parse("127.0.0.1");
						string msg2 = "";
						// Long messages are cut so the datagram stays at 512 characters: a
						// 600-character message keeps 497 characters plus "..." (500), and the
						// 12-digit timestamp added below brings it to 512.
						if (msg.Length > 512)
							msg2 = msg.Substring(0, 512 - 15) + "...";
						else
							msg2 = msg;
						// Fixed-width 12-digit stamp (yyMMddHHmmss, en-us culture) with no
						// separator before the text.
						msg2 = DateTime.Now.ToString("yyMMddHHmmss", new CultureInfo("en-us")) + msg2;
						byte[] buf = Encoding.UTF8.GetBytes(msg2);
						// Fire-and-forget datagram to loopback on the configured port; no reply is
						// read, so a missing listener is not detected.
						IPEndPoint iep = new IPEndPoint(remoteLink, serverOptions.UdpLink);
						udpClient.SendTo(buf, iep);
						// Only the UDP path mirrors messages to the debug file; PipeLog does not.
						WriteToDebugLog(msg2);
					}
					finally
					{
						udpClient.Close();

					}
				}
			}

			catch
			{
				// Any failure, including a null serverOptions or a debug-file write error, drops
				// the message.
				;//exceptions are silently ignored
			}
		}

		private void PipeLog(string msg)
		{
		    const string pipeName = "GalraNexMailServer";
		    const string pipeServer = "\\\\.\\pipe\\" + pipeName;
			lock (pipeLock)
			{
			
			    if(!File.Exists(pipeServer))
                    return; //would create a huge number of exceptions, if log is up performance may be impacted as well

				try
				{
                    using (NamedPipeClientStream npc = new NamedPipeClientStream(pipeName))
                    {
                        try
                        {
                            // Waits up to 200 ms for the pipe server; a timeout throws and ends in
                            // the Debug output below.
                            npc.Connect(200);
                        
                            string msg2;
                            // Same truncation and timestamp rule as UdpLog, giving at most 512
                            // characters.
                            if (msg.Length > 512)
                                msg2 = msg.Substring(0, 512 - 15) + "...";
                            else
                                msg2 = msg;
                            msg2 = DateTime.Now.ToString("yyMMddHHmmss", new CultureInfo("en-us")) + msg2;
                            byte[] buf = Encoding.UTF8.GetBytes(msg2);
                            npc.Write(buf, 0, buf.Length);
                            npc.Flush();
                        }
                        finally
                        {
                            npc.Close();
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
	    /// The file write is not guarded, so an IO exception here propagates to the caller.
	    /// </summary>
	    protected void WriteToDebugLog(string str)
		{
			if (serverSettings.DebugMode)
			{
				using (StreamWriter dstr = new StreamWriter("c:/msdebug.txt", true))
				{
					dstr.WriteLine(DateTime.Now.ToString() + " - " + str);
				}
			}
		}

		/// <summary>
		/// Adapts ConnMonitor.OnAddToLog, which supplies only the message, to LogCommands with this
		/// service as sender.
		/// </summary>
		private void ConnMonLogCommands(string msg)
		{
			LogCommands(this, msg);
		}

		/// <summary>
		/// Matches the OnLogCommands handler shape; file and screen output are independent
		/// switches, and connection-count messages also trigger a status refresh. Errors go to
		/// Trace rather than back to the server thread.
		/// </summary>
		private void LogCommands(object sender, string msg)
		{
			try
			{
				if (serverOptions.LogToFile)
					logFileManager.WriteToLogFile(sender, msg);
				if (serverOptions.LogOnScreen)
					SendToLog(msg);
				if (IsConnectionMessage(msg))
					StatusMonitor.UpdateStatus();
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Produces a line such as "Status:2,0,1,3,4" (smtp, secondary smtp, pop, imap, web) and
		/// sends it over the on-screen channel.
		/// </summary>
		private void DoUpdateStatus(int smtp, int secondarySmtp, int pop, int imap, int web)
		{
			string msg = String.Format("Status:{0},{1},{2},{3},{4}", smtp, secondarySmtp, pop, imap, web);
			SendToLog(msg);
		}

		private bool IsConnectionMessage(string msg)
		{
			// Case-insensitive substring test.
			return msg.ToLower().Contains("number of current");
		}

		private string MakeSystemMessage(string msg)
		{
			// Formats service-level entries as "[SYST XXXXXX <time>] message", using the
			// configured date format.
			return String.Format("[SYST XXXXXX {0}] {1}", DateTime.Now.ToString(serverOptions.LogDateTimeFormat), msg);
		}

		private X509Certificate2 GetCertificate()
		{
			return Certificates.GetServerCertificate(serverSettings.ConnectionString);
		}

		public GalraNexWebService()
		{
			InitializeComponent();
		}

		protected override void OnStart(string[] args)
		{
            try
            {
                // Set first, before any of the calls below that take the connection string.
                DbUtils.DbType = serverSettings.DbType;
                serverOptions = SqlServerOptions.Create(serverSettings.ConnectionString);

                logFileManager = new LogFileManager(serverSettings.LogPath, serverOptions.HourlyLogs, serverOptions.UseSeparateLogs);
                // The monitors are static and shared, so they receive options and connection
                // string before either is started.
                ConnMonitor.ServerOptions = serverOptions;
                ConnMonitor.ConnString = serverSettings.ConnectionString;

                StatusMonitor.ServerOptions = serverOptions;
                StatusMonitor.ServerSettings = serverSettings;
			

                base.OnStart(args);

                // The certificate is loaded only if no earlier start has cached it; a load failure
                // is logged and leaves it null, which blocks only the secure server.
                if (GlobalObjects.cert == null)
                {
                    try
                    {
                        GlobalObjects.cert = GetCertificate();
                    }
                    catch (Exception ex)
                    {
                        LogCommands(this, MakeSystemMessage("Error loading the certificate: " + ex.Message));
                        GlobalObjects.cert = null;
                    }
                }
			

                if (serverOptions.EnableWeb)
                {
                    webServer = new WebServer(serverSettings, serverOptions, null, null, false);
                    webServer.OnLogCommands += LogCommands;
                    webServer.Port = serverOptions.WebPort;
                    // Binds to the addresses IPBinding returns for "WEB" on WebPort.
                    webServer.Start(IPBinding.GetIPBinding(serverSettings.ConnectionString, "WEB").ToArray());
                    ConnMonitor.WebServer = webServer;
                    StatusMonitor.WebServer = webServer;
                }
                if (serverOptions.EnableSecureWeb)
                {
                    if (GlobalObjects.cert == null)
                    {
                        LogCommands(this, MakeSystemMessage("Cannot start secure Web service. Certificate not found"));
                    }
                    else
                    {
                        secureWebServer = new WebServer(serverSettings, serverOptions, null, null, true);
                        secureWebServer.OnLogCommands += LogCommands;
                        secureWebServer.Port = serverOptions.SecureWebPort;
                        // Uses the same "WEB" address list as the plain server, on SecureWebPort.
                        secureWebServer.Start(IPBinding.GetIPBinding(serverSettings.ConnectionString, "WEB").ToArray());
                        ConnMonitor.SecureWebServer = secureWebServer;
                        StatusMonitor.SecureWebServer = secureWebServer;
                    }
                }

                // Handlers are attached before starting; the Running checks leave an
                // already-running monitor as it is.
                ConnMonitor.OnAddToLog += ConnMonLogCommands;
                if (!ConnMonitor.Running)
                    ConnMonitor.Start(true);

                StatusMonitor.OnUpdateStatus += DoUpdateStatus;
                if (!StatusMonitor.Running)
                    StatusMonitor.Start();
            }
            catch (Exception x)
            {
                // Details reach the debug file only in DebugMode; the rethrow makes the service
                // start fail.
                WriteToDebugLog("Message: " + x.Message);
                WriteToDebugLog("Source: " + x.Source);
                WriteToDebugLog("StackTrace:");
                WriteToDebugLog(x.StackTrace);
                throw;
            }
        }

		/// <summary>
		/// Monitors lose their server references first, so they stop reading from servers that are
		/// about to stop.
		/// </summary>
		protected override void OnStop()
		{
			base.OnStop();

			StatusMonitor.WebServer = null;
			StatusMonitor.SecureWebServer = null;
			// Each monitor is stopped only when it is running and IsClear returns true.
			if (StatusMonitor.Running && StatusMonitor.IsClear())
				StatusMonitor.Stop();

			ConnMonitor.WebServer = null;
			ConnMonitor.SecureWebServer = null;
			if (ConnMonitor.Running && ConnMonitor.IsClear())
				ConnMonitor.Stop();

			if (secureWebServer != null)
			{
				secureWebServer.Stop();
				secureWebServer = null;
			}
			if (webServer != null)
			{
				webServer.Stop();
				webServer = null;
			}

			logFileManager = null;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.ServiceName = WebServiceInstaller.defaultServiceName;
		}

		private System.ComponentModel.IContainer components = null;

		#endregion
	}
}
