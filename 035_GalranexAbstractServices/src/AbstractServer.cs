/*
 * Opens one TCP listener per requested IP address on a shared port and hands every listener that
 * started to a connections processor, supplied by the subclass, which runs on its own thread. A
 * failure at one address is logged and the loop moves on, and the service counts as started only
 * if at least one listener bound. Stop closes the listeners and interrupts that thread, but only
 * after a successful Start. Every log line goes through AddToLog, which stamps it with the
 * options' date format and forwards it to OnLogCommands.
 */
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Galranex.AbstractServices
{
    public abstract class AbstractServer : IServer
    {
        private Thread serverThread;
        private IConnectionsProcessor connectionsProcessor;
        /// <summary>
        /// Set only once the processing thread has been launched; Stop checks it before touching
        /// the listeners or the thread.
        /// </summary>
        private bool startedOk;
        /// <summary>
        /// Holds only listeners whose Start call succeeded, and this same list object is handed to
        /// the processor.
        /// </summary>
        private List<TcpListener> Listeners { get; set; } = new List<TcpListener>();
        protected IServerSettings serverSettings = null;
        protected IServerOptions serverOptions = null;

        public string ProtocolName { get; set; }
        public int Port { get; set; }


        public abstract IConnectionsProcessor GetConnectionsProcessor();

        public LogCommandsDelegate OnLogCommands { get; set; }

        public void AddToLog(string msg)
        {
            string logMsg = $"[SYST XXXXXX {DateTime.Now.ToString(serverOptions.LogDateTimeFormat)}] {msg}";

            // With no subscriber the message is dropped.
            OnLogCommands?.Invoke(this, logMsg);
        }

        public AbstractServer(string protocolName, int port, IServerSettings serverSettings, IServerOptions serverOptions)
        {
            ProtocolName = protocolName;
            Port = port;
            this.serverSettings = serverSettings;
            this.serverOptions = serverOptions;
        }


        public virtual void Start(IPAddress ipAddress)
        {
            IPAddress[] ipAddresses = new IPAddress[] { ipAddress };
            Start(ipAddresses);
        }

        public virtual void Start(IPAddress[] ipAddresses)
        {
            // Obtained before any listener exists, so it is requested even if no address binds.
            connectionsProcessor = GetConnectionsProcessor();

            try
            {
                foreach (IPAddress ipAddress in ipAddresses)
                {
                    TcpListener listener = new TcpListener(ipAddress, Port);
                    try
                    {
                        AddToLog($"Starting the {ProtocolName} service at IP address {ipAddress}, port {Port}");
                        if (serverSettings.UseLinger)
                        {
                            // Linger enabled with a zero timeout makes closing the socket reset
                            // the connection and discard unsent data instead of closing
                            // gracefully.
                            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 0));
                            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontLinger, false);
                        }
                        listener.Start(serverSettings.Backlog);
                        Listeners.Add(listener);
                    }
                    catch (Exception ex)
                    {
                        AddToLog($"Error starting the {ProtocolName} service at {ipAddress}:{Port}: {ex.Message}");
                    }
                }

                if (Listeners.Count > 0)
                {
                    // These are set before the thread starts because ProcessConnections reads them
                    // on the new thread.
                    connectionsProcessor.Listeners = Listeners;
                    connectionsProcessor.ProtocolName = ProtocolName;
                    connectionsProcessor.OnLogCommands = OnLogCommands;
                    serverThread = new Thread(new ThreadStart(connectionsProcessor.ProcessConnections));
                    serverThread.Start();
                    startedOk = true;
                    AddToLog(ProtocolName + " service started");
                }
                else
                {
                    AddToLog("Cound not start " + ProtocolName + " service. No listeners.");
                }
            }
            catch (Exception ex)
            {
                startedOk = false;
                AddToLog("Error starting " + ProtocolName + " service: " + ex.Message);
            }
        }

        public virtual void Stop()
        {
            if (startedOk)
            {
                AddToLog("Stopping the " + ProtocolName + " service...");
                foreach (TcpListener listener in Listeners)
                {
                    // Stopping the listeners first makes blocking accepts on them fail. Interrupt
                    // then raises ThreadInterruptedException in the processing thread if it is in,
                    // or next enters, a wait, sleep or join.
                    listener.Stop();
                }
                serverThread.Interrupt();

                AddToLog(ProtocolName + " service stopped");
            }
            else
            {
                AddToLog(ProtocolName + " service had not been started");
            }
        }
    }
}
