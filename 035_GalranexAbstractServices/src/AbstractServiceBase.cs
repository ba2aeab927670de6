/*
 * Gives Windows services a way to send log lines to a local listener, over either a named pipe or
 * a UDP datagram to the loopback address, chosen on each call by the UsePipes setting. Both paths
 * shorten long messages, prefix a timestamp and send UTF-8 bytes, each under its own lock. Derived
 * services must assign serverOptions before UDP sends can reach their port. No send failure
 * reaches the caller.
 */
using Galranex.MailServer.Settings;
using Galranex.MailServer.Logging;
using Galranex.MailServer.Interfaces;
using System;
using System.IO;
using System.IO.Pipes;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.ServiceProcess;

namespace Galranex.AbstractServices
{
    public class AbstractServiceBase : ServiceBase
    {
        protected readonly IServerSettings serverSettings = new XmlServerSettings(true);
		protected readonly object udpLock = new object();
		/// <summary>
		/// Each transport has its own lock, so a pipe send and a UDP send can run at once while
		/// sends on one transport run one at a time.
		/// </summary>
		protected readonly object pipeLock = new object();
		protected SqlServerOptions serverOptions = null;
		protected LogFileManager logFileManager = null;

        protected void SendToLog(string msg)
        {
            // The setting is read on every call, so a change applies from the next message.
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
                    using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                    {
                        IPAddress iPAddress = IPAddress.Parse("127.0.0.1");
                        string message = "";

                        // A 600-character message becomes 497 characters plus "...", which is 500
                        // in all; one of exactly 512 passes unchanged. The limit counts UTF-16
                        // characters, not bytes.
                        if (msg.Length > 512)
                        {
                            message = msg.Substring(0, 497) + "...";
                        }
                        else
                        {
                            message = msg;
                        }

                        // The 12-digit timestamp is joined to the text with no separator.
                        message = DateTime.Now.ToString("yyMMddHHmmss", new System.Globalization.CultureInfo("en-us")) + message;
                        byte[] bytes = Encoding.UTF8.GetBytes(message);
                        // If serverOptions is still null, the exception is caught below and the
                        // message is dropped.
                        IPEndPoint remoteEp = new IPEndPoint(iPAddress, serverOptions.UdpLink);
                        s.SendTo(bytes, remoteEp);

                        // The debug copy is written only after the datagram is sent, and includes
                        // the timestamp.
                        WriteToDebugLog(message);
                    }
                }
            }
            catch
            {
            }
        }

        private void PipeLog(string msg)
        {
            lock (pipeLock)
            {
                try
                {
                    string pipeName = "GalraNexMailServer";
                    string pipePath = $@"\\.\pipe\{pipeName}";
                    
                    // Returning here when no pipe exists skips the 200 ms connect wait.
                    if (!File.Exists(pipePath))
                    {
                        return;
                    }

                    using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(pipeName))
                    {
                        // A timeout or a refused connection goes to the catch, and the message is
                        // lost.
                        pipeClient.Connect(200);
                        string message = "";
                        if (msg.Length > 512)
                        {
                            message = msg.Substring(0, 497) + "...";
                        }
                        else
                        {
                            message = msg;
                        }

                        message = DateTime.Now.ToString("yyMMddHHmmss", new System.Globalization.CultureInfo("en-us")) + message;
                        byte[] bytes = Encoding.UTF8.GetBytes(message);
                        pipeClient.Write(bytes, 0, bytes.Length);
                        pipeClient.Flush();
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("PipeLog - " + ex.Message);
                }
            }
        }

        protected void WriteToDebugLog(string str)
        {
            if (serverSettings.DebugMode)
            {
                // The file is opened in append mode for each line. Its exceptions are swallowed
                // when called from UdpLog but reach any other caller.
                using (StreamWriter sw = new StreamWriter("c:\\msdebug.txt", true))
                {
                    sw.WriteLine(DateTime.Now + " - " + str);
                }
            }
        }
    }
}
