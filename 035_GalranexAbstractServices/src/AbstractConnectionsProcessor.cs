/*
 * Accepts incoming TCP connections on a list of listeners and gives each one to a new protocol
 * processor that runs on its own thread. ProcessConnections reads the server settings and picks
 * one of two loops. The synchronous loop waits with Socket.Select. The asynchronous loop keeps one
 * pending accept task per listener. Both loops write the local and remote endpoints to a
 * connection log file when connection logging is on, give started processors increasing ids, and
 * stop when an accept fails and the checked listener is no longer bound. Listeners must be set
 * before ProcessConnections is called.
 */
using Galranex.MailServer.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using static Galranex.MailServer.Utils.StringUtils;

namespace Galranex.AbstractServices
{
    public abstract class AbstractConnectionsProcessor : IConnectionsProcessor
    {
        private readonly string connLogFileName;
        public AbstractServer Server { get; set; } = null;
        protected IServerSettings serverSettings;
        protected IServerOptions serverOptions;

        public abstract IProtocolProcessor GetProtocolProcessor();

        public AbstractConnectionsProcessor(IServerSettings serverSettings, IServerOptions serverOptions)
        {
            this.serverSettings = serverSettings;
            this.serverOptions = serverOptions;
            // Both the sync and async logging helpers append to this file under the common
            // application data folder.
            connLogFileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/GalraNex/MailServer.Net/ConnLog.txt";
        }

        public List<TcpListener> Listeners { get; set; }

        public LogCommandsDelegate OnLogCommands
        {
            get; set;
        }
        public string ProtocolName
        {
            get; set;
        }
        public Type ProtocolProcessor
        {
            get; set;
        }

        public void AddToLog(string msg)
        {
            if (OnLogCommands != null)
                OnLogCommands(this, msg);
        }

        public void ProcessConnections()
        {
            // The async loop is waited on synchronously, so both branches block the caller until
            // their loop ends.
            if (serverSettings.Async)
            {
                ProcessConnectionsAsync().Wait();
            }
            else
            {
                ProcessConnectionsNormal();
            }
        }


        public void ProcessConnectionsNormal()
        {
            try
            {
                int id = 0;

                while (true)
                {
                    Socket s;
                    try
                    {
                        // The list is rebuilt on every pass because Socket.Select removes the
                        // sockets that are not ready.
                        List<Socket> ready = Listeners.ConvertAll(listener => listener.Server);
                        // With a timeout of -1, Select waits with no limit. On return, ready holds
                        // only listeners with a pending connection. Only ready[0] is accepted
                        // here, and the others are picked up on later passes.
                        Socket.Select(ready, null, null, -1);
                        s = ready[0].Accept();
                    }
                    catch
                    {
                        s = null;
                        // A failed select or accept ends the loop only if the first listener is
                        // unbound. Otherwise the loop simply tries again.
                        if (!Listeners[0].Server.IsBound)
                            break; // Stop has closed the listeners
                    }

                    if (s != null)
                    {
                        var processor = GetProtocolProcessor();
                        string peer = ((IPEndPoint)s.RemoteEndPoint).Address.ToString();
                        int port = ((IPEndPoint)s.RemoteEndPoint).Port;
                        string localPeer = ((IPEndPoint)s.LocalEndPoint).Address.ToString();
                        int localPort = ((IPEndPoint)s.LocalEndPoint).Port;
                        AddToConnectionLog(localPeer, localPort, peer, port);
                        processor.OnLogCommands = OnLogCommands;
                        processor.ASocket = s;
                        // The flag is read after the socket is assigned. If it is set, no thread
                        // is started and the id is not used up.
                        if (!(processor as AbstractProcessor).sslError)
                        {
                            processor.Id = id;
                            var tProc = new Thread(processor.RunService);
                            tProc.Start();
                            // Ids count only started processors. If three connections start and
                            // the second has an SSL error, the ids are 0, 1 and 2 with no gap.
                            id++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception outside the inner catch ends the accept loop for good after being
                // logged.
                AddToConnectionLog("Error in ProcessConnectionNormal: " + GetExtendedExceptionMessage(ex));
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The file is opened for append on each call. Write errors are swallowed, so logging can
        /// never stop connection handling.
        /// </summary>
        private async Task AddToConnectionLogAsync(string str)
        {
            if (serverSettings.ConnLog)
            {
                try
                {
                    using (StreamWriter connLog = new StreamWriter(connLogFileName, true))
                    {
                        // The ASYNC and SYNC suffixes show which path wrote the entry.
                        await connLog.WriteLineAsync(string.Format("{0} - {1} (ASYNC)", DateTime.Now, str));
                    }
                }
                catch { }
            }
        }

        private async Task AddToConnectionLogAsync(string localPeer, int localPort, string peer, int port)
        {
            await AddToConnectionLogAsync(string.Format("Loc={0}:{1} Rem={2}:{3}", localPeer, localPort, peer, port));
        }

        private void AddToConnectionLog(string str)
        {
            if (serverSettings.ConnLog)
            {
                try
                {
                    using (StreamWriter connLog = new StreamWriter(connLogFileName, true))
                    {
                        connLog.WriteLine(string.Format("{0} - {1} (SYNC)", DateTime.Now, str));
                    }
                }
                catch { }
            }
        }

        private void AddToConnectionLog(string localPeer, int localPort, string peer, int port)
        {
            AddToConnectionLog(string.Format("Loc={0}:{1} Rem={2}:{3}", localPeer, localPort, peer, port));
        }

        public async Task ProcessConnectionsAsync()
        {
            try
            {
                // tasks[i] always belongs to Listeners[i]. The refresh at the bottom of the loop
                // relies on this to keep the same order.
                var tasks = new List<Task<Socket>>();
                foreach (var listener in Listeners)
                {
                    tasks.Add(AcceptConnectionAsync(listener));
                }
                int id = 0;

                while (true)
                {
                    Task[] waiting = tasks.ToArray();
                    // WaitAny blocks the thread until one accept finishes. The await that follows
                    // then returns its socket at once.
                    int i = Task.WaitAny(waiting);
                    Socket s = await tasks[i];
                    if (s != null)
                    {
                        string peer = ((IPEndPoint)s.RemoteEndPoint).Address.ToString();
                        int port = ((IPEndPoint)s.RemoteEndPoint).Port;
                        string localPeer = ((IPEndPoint)s.LocalEndPoint).Address.ToString();
                        int localPort = ((IPEndPoint)s.LocalEndPoint).Port;
                        await AddToConnectionLogAsync(localPeer, localPort, peer, port);
                        try
                        {
                            var processor = GetProtocolProcessor();
                            processor.OnLogCommands = OnLogCommands;
                            processor.ASocket = s;

                            if (!(processor as AbstractProcessor).sslError)
                            {
                                processor.Id = id;
                                Thread processorThread = new Thread(processor.RunService);
                                processorThread.Start();
                                id++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while setting up one connection is logged, and the loop
                            // goes on accepting others.
                            AddToConnectionLog("Error in ProcessConnectionAsync while creating processor: " + GetExtendedExceptionMessage(ex));
                        }
                    }
                    else if (!Listeners[i].Server.IsBound)
                        break; // Stop has closed the listeners
                    // The finished task is replaced at the same index with a new accept on the
                    // same listener. If listener 1 accepts, only tasks[1] is renewed, and tasks[0]
                    // stays pending.
                    tasks.RemoveAt(i);
                    tasks.Insert(i, AcceptConnectionAsync(Listeners[i]));
                }
            }
            catch (Exception ex)
            {
                await AddToConnectionLogAsync("Error in ProcessConnectionAsync: " + GetExtendedExceptionMessage(ex));
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Errors are turned into a null result instead of an exception. The caller then checks
        /// whether the listener is still bound before it decides to stop.
        /// </summary>
        private async Task<Socket> AcceptConnectionAsync(TcpListener listener)
        {
            Socket s = null;
            try
            {
                // Blocks until a connection is received. 
                s = await listener.AcceptSocketAsync();
                return s;
            }
            catch (Exception ex)
            {
                // The async log helper is used here, so the entry carries the ASYNC suffix.
                await AddToConnectionLogAsync("Error in AcceptConnectionAsync: " + GetExtendedExceptionMessage(ex));
                if (s != null)
                {
                    try
                    {
                        s.Close();
                    }
                    catch { }
                }
                // A null result tells ProcessConnectionsAsync that this accept failed rather than
                // produced a connection.
                return null;
            }
        }
    }
}
