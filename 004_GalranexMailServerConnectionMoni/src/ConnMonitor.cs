/*
 * Runs a background thread that owns a periodic timer; every ConnMonFreq minutes the callback
 * sweeps the shared lists in Connections, closing and removing entries older than that interval.
 * The same sweep cancels stale delivery handlers and resets their queue records, resets queue
 * items still flagged as processing, and drops expired web sessions. Callers set ServerOptions,
 * ConnString and the server properties before Start, because logging and every sweep read them.
 * Stop sets a shutdown flag and runs one last sweep on the calling thread, which removes every
 * listed connection while CheckNow is true. It then releases the worker thread so the timer is
 * disposed.
 */
using Galranex.AbstractServices;
using Galranex.Delivery;
using Galranex.Imap;
using Galranex.MailServer.Interfaces;
using Galranex.Pop;
using Galranex.Smtp;
using Galranex.Web;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Galranex.MailServer.ConnectionMonitor
{
    /// <summary>
    /// Receives each fully formatted log line, prefix and timestamp included.
    /// </summary>
    public delegate void AddToLogDelegate(string msg);

    public static class ConnMonitor
    {
        /// <summary>
        /// Passed to DeliveryQueue calls to reach the queue's store; it is needed by every delivery
        /// and outbox sweep.
        /// </summary>
        public static string ConnString { get; set; } = null;
        public static IServerOptions ServerOptions { get; set; } = null;
        public static SmtpServer SmtpServer { get; set; } = null;
        public static SmtpServer SecondarySmtpServer { get; set; } = null;
        public static SmtpServer SecureSmtpServer { get; set; } = null;
        public static PopServer PopServer { get; set; } = null;
        public static PopServer SecurePopServer { get; set; } = null;
        public static ImapServer ImapServer { get; set; } = null;
        public static ImapServer SecureImapServer { get; set; } = null;
        public static WebServer WebServer { get; set; } = null;
        public static WebServer SecureWebServer { get; set; } = null;
        public static DeliveryServer DeliveryServer { get; set; } = null;

        #region delegates

        /// <summary>
        /// Optional sink; when it is null, log lines are built and discarded.
        /// </summary>
        public static AddToLogDelegate OnAddToLog { get; set; }

        #endregion delegates

        /// <summary>
        /// Set only by Stop and cleared by Start; while true, every sweep removes all connections
        /// regardless of age or IMAP idle state.
        /// </summary>
        private static bool shuttingDown = false;

        public static bool Running { get; set; } = false;
        /// <summary>
        /// When Start sets this to false, the first timer tick skips the sweep and sets it back to
        /// true, so the first sweep is delayed by one more interval.
        /// </summary>
        public static bool CheckNow = true;

        /// <summary>
        /// Created and disposed on the worker thread in ThreadProc.
        /// </summary>
        private static Timer timer = null;
        private static Thread thread = null;
        private static AutoResetEvent doneEvent = null;

        /// <summary>
        /// Reads ServerOptions.LogDateTimeFormat, so ServerOptions must be assigned before any
        /// call, including the one in Start.
        /// </summary>
        private static void AddToLog(string msg)
        {
            string line = $"[SYST XXXXXX {DateTime.Now.ToString(ServerOptions.LogDateTimeFormat)}] {msg}";
            if (OnAddToLog != null) OnAddToLog(line);
        }

        #region clean up connections

        /// <summary>
        /// Errors from closing an already broken socket are swallowed so one bad connection cannot
        /// stop the sweep.
        /// </summary>
        private static void ForceCloseSocket(AbstractProcessor processor)
        {
            try { processor.ASocket.Close(); }
            catch { }
        }

        /// <summary>
        /// Marks connections in two groups: every connection while shutting down, and any whose
        /// start time is more than ConnMonFreq minutes old. It then closes each marked socket and
        /// removes it with SafeRemove. A null list is skipped.
        /// </summary>
        private static void CleanUpConnections(ConnList connList, string protocol)
        {
            if (connList != null)
            {
                // The protocol label decides IMAP handling, compared without case, so only a label
                // spelled "IMAP" enables the idle check.
                bool isImap = string.Compare(protocol, "imap", true) == 0;

                List<AbstractProcessor> removeConns = new List<AbstractProcessor>();
                AddToLog($"Checking {protocol} connections.  Currently active {connList.Count}");
                if (connList.Count > 0)
                {
                    foreach (AbstractProcessor conn in connList)
                    {
                        // During shutdown every connection is marked here. An old connection can
                        // also be marked below, so the same connection may appear twice.
                        if (shuttingDown)
                        {
                            removeConns.Add(conn);
                        }
                        // With ConnMonFreq 5, a connection started 7 minutes ago is outdated
                        // because start plus 5 minutes is already past; one started 3 minutes ago
                        // is kept.
                        if (
                            conn.StartDateTime.AddMinutes(ServerOptions.ConnMonFreq) < DateTime.Now
                           )
                        {
                            // Old IMAP connections in IDLE are left open; only non-idle ones are
                            // marked. The cast assumes every entry in the IMAP list is an
                            // ImapProcessor.
                            if (isImap)
                            {
                                if (!(conn as ImapProcessor).Idling)
                                {
                                    removeConns.Add(conn);
                                }
                            }
                            else
                            {
                                removeConns.Add(conn);
                            }
                        }
                    }
                    // Outside shutdown, the IMAP log text reports non-idle connections; in other
                    // cases it reports outdated connections.
                    if (removeConns.Count > 0)
                    {
                        if (isImap && !shuttingDown)
                        {
                            AddToLog($"Found {removeConns.Count} non-idle IMAP connections.");
                        }
                        else
                        {
                            AddToLog($"Found {removeConns.Count} outdated {protocol} connections");
                        }
                        // Removal runs after the foreach finishes, so the list is not altered
                        // while it is being enumerated.
                        for (int i = 0; i < removeConns.Count; i++)
                        {
                            AbstractProcessor c = removeConns[i];
                            ForceCloseSocket(c);
                            connList.SafeRemove(c);
                        }
                        if (isImap && !shuttingDown)
                        {
                            AddToLog($"Number of non-idle IMAP connections after removing outdated connections: {connList.Count}");
                        }
                        else
                        {
                            AddToLog($"Number of {protocol} connections after removing outdated connections: {connList.Count}");
                        }
                    }
                    else
                    {
                        AddToLog($"No outdated {protocol} connections found");
                    }
                }
            }
        }

        /// <summary>
        /// Checks the count before taking CLock, then scans and removes under the lock so delivery
        /// threads cannot change Connections meanwhile. Each handler older than ConnMonFreq minutes
        /// is cancelled, its queue record is reset by RecNo, and it is removed from the list.
        /// </summary>
        private static void CleanUpDeliveryQueue(DeliveryServer server)
        {
            if (server != null)
            {
                List<DeliveryHandler> removeHandlers = new List<DeliveryHandler>();
                AddToLog($"Checking delivery connections.  Currently active {server.Connections.Count}");
                if (server.Connections.Count > 0)
                {
                    lock (server.CLock)
                    {
                        foreach (DeliveryHandler dh in server.Connections)
                        {
                            if (dh.StartDateTime.AddMinutes(ServerOptions.ConnMonFreq) < DateTime.Now)
                                removeHandlers.Add(dh);
                        }
                        if (removeHandlers.Count > 0)
                        {
                            AddToLog($"Found {removeHandlers.Count} outdated delivery connections");
                            for (int i = 0; i < removeHandlers.Count; i++)
                            {
                                DeliveryHandler dh = removeHandlers[i];
                                dh.Cancel();
                                // Resets the record this handler was working on so the item can be
                                // picked up again by a later delivery.
                                DeliveryQueue.ResetStuckDeliveryItem(ConnString, dh.RecNo);
                                if (server.Connections.Contains(dh))
                                    server.Connections.Remove(dh);
                                dh = null;
                            }
                            AddToLog($"Number of delivery connections after removing outdated connections: {server.Connections.Count}");
                        }
                        else
                            AddToLog("No outdated delivery connections found");
                    }
                }
            }
        }

        /// <summary>
        /// Logs whatever count ClanUpProcessingItems returns for the queue reached through
        /// ConnString.
        /// </summary>
        private static void CleanUpOutbox()
        {
            int affected = DeliveryQueue.ClanUpProcessingItems(ConnString);
            AddToLog($"Reset \"Processing\" flag for {affected} items");
        }

        #endregion clean up connections

        #region delete expired sessions

        /// <summary>
        /// Returns how many sessions expired before now and were removed, or 0 when no server is
        /// given.
        /// </summary>
        private static int DeleteExpiredSessions(WebServer webServer)
        {
            if (webServer == null)
                return 0;

            // Expired sessions are collected first and removed in a second loop, so AllValues is
            // not altered while it is being enumerated.
            List<Session> deathRow = new List<Session>();
            foreach (Session session in webServer.Sessions.AllValues)
            {
                if (session.Expires < DateTime.Now)
                {
                    deathRow.Add(session);
                }
            }
            foreach (Session session in deathRow)
            {
                webServer.Sessions.Remove(session.SessionId);
            }

            return deathRow.Count;
        }

        /// <summary>
        /// Runs when at least one web server exists; DeleteExpiredSessions returns 0 for the
        /// missing one. An exception is logged instead of thrown, so the sweep does not fail.
        /// </summary>
        private static void DeleteExpiredWebSessions()
        {
            if (
                WebServer != null ||
                SecureWebServer != null
               )
            {
                AddToLog("Deleting expired web sessions");
                try
                {
                    int delWebCount = DeleteExpiredSessions(WebServer);
                    int delSecWebCount = DeleteExpiredSessions(SecureWebServer);
                    AddToLog($"Deleted expired {delWebCount} Web and {delSecWebCount} Secure Web sessions.");
                }
                catch (Exception exc)
                {
                    AddToLog("Error deleting expired sessions: " + exc.Message);
                }
            }
        }

        #endregion delete expired sessions

        /// <summary>
        /// Sweeps in a fixed order: connection lists, delivery handlers, outbox, then web sessions.
        /// An exception in an earlier step skips the later steps.
        /// </summary>
        public static void CleanUp()
        {
            CleanUpConnections(Connections.Smtp, "SMTP");
            CleanUpConnections(Connections.SecSmtp, "Secondary SMTP");
            CleanUpConnections(Connections.Pop, "POP3");
            CleanUpConnections(Connections.Imap, "IMAP");
            CleanUpConnections(Connections.Web, "Web");
            CleanUpDeliveryQueue(DeliveryServer);
            CleanUpOutbox();
            DeleteExpiredWebSessions();
        }

        /// <summary>
        /// Runs on a timer thread-pool thread, and from Stop on the caller's thread; exceptions are
        /// logged so the timer keeps firing.
        /// </summary>
        private static void TimerProc(object state)
        {
            try
            {
                // A false CheckNow consumes exactly one tick without sweeping.
                if (CheckNow)
                {
                    CleanUp();
                }
                else
                {
                    CheckNow = true;
                }
            }
            catch (Exception exc)
            {
                AddToLog("ERROR in Connection monitor: " + exc.Message);
            }
        }

        /// <summary>
        /// The timer is created on this thread and fires on thread-pool threads; this thread only
        /// waits for a signal and then disposes the timer.
        /// </summary>
        private static void ThreadProc(object state)
        {
            AutoResetEvent rs = (AutoResetEvent)state;
            // Due time and period are both the interval, so the first sweep runs one full interval
            // after Start; with ConnMonFreq 5 both are 300000 ms.
            int timeout = 60000 * ServerOptions.ConnMonFreq; // minutes converted to ms
            int interval = 60000 * ServerOptions.ConnMonFreq; // minutes converted to ms
            timer = new Timer(new TimerCallback(TimerProc), rs, timeout, interval);
            try
            {
                // Waits indefinitely; Stop's Set or Interrupt ends the wait, and the finally block
                // disposes the timer either way.
                rs.WaitOne(-1, false);
            }
            catch (ThreadInterruptedException)
            {
            }
            finally
            {
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// True only when all ten server properties are null.
        /// </summary>
        public static bool IsClear()
        {
            return (SmtpServer == null &&
                SecondarySmtpServer == null &&
                SecureSmtpServer == null &&
                ImapServer == null &&
                SecureImapServer == null &&
                PopServer == null &&
                SecurePopServer == null &&
                WebServer == null &&
                SecureWebServer == null &&
                DeliveryServer == null);
        }

        /// <summary>
        /// ServerOptions must already be set, because the thread reads ConnMonFreq and AddToLog
        /// reads the date format.
        /// </summary>
        public static void Start(bool checkNow = true)
        {
            CheckNow = checkNow;
            shuttingDown = false;
            doneEvent = new AutoResetEvent(false);
            thread = new Thread(ThreadProc);
            thread.Start(doneEvent);
            AddToLog($"Connection monitor started.  Interval is {ServerOptions.ConnMonFreq} minutes.");
            Running = true;
        }

        /// <summary>
        /// Must follow Start, since doneEvent and thread are created there.
        /// </summary>
        public static void Stop()
        {
            shuttingDown = true;
            // Runs the final sweep synchronously with shuttingDown set, so every listed connection
            // is closed before the timer is released.
            TimerProc(null);
            // Set releases the wait, and Interrupt also ends it if the thread is still blocked;
            // the thread then disposes the timer in its finally block.
            doneEvent.Set();
            thread.Interrupt();
            thread = null;
            AddToLog("Connection monitor stopped.");
            Running = false;
        }
    }
}
