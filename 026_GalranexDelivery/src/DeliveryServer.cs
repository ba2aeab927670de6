/*
 * Polls a delivery queue on a background thread and starts one handler thread for each due item,
 * up to the configured thread limit. Start launches the polling loop. The loop runs a pass at once
 * and then one after each period, until Stop signals the event. Stop waits up to ten seconds for
 * the loop, then cancels every handler still listed. The loop, each handler thread (which removes
 * itself when done) and Stop share the Connections list under CLock. Once the expiry date has
 * passed, or while delivery is suspended, a pass starts nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Galranex.Imap;
using Galranex.MailServer.Interfaces;

namespace Galranex.Delivery
{
    /// <summary>
    /// Delivers the outbox: polls the DeliveryQueue every DeliveryQueuePeriod seconds on its own thread and runs a
    /// DeliveryHandler on a thread of its own for each item that is due, up to MaxDeliveryThreads at a time.
    /// </summary>
    public class DeliveryServer
    {
        private readonly IServerSettings serverSettings;
        private readonly IServerOptions serverOptions;
        private readonly ITpOptions tpOptions;
        private readonly ImapServer imapServer;
        private readonly ImapServer secureImapServer;
        private readonly DateTime expires;
        /// <summary>
        /// Stop sets this event; the loop's WaitOne both spaces the passes and ends the loop once
        /// it is set.
        /// </summary>
        private readonly AutoResetEvent stopEvent = new AutoResetEvent(false);
        private Thread thread = null;
        /// <summary>
        /// Handler ids are raised with Interlocked.Increment, so the first handler gets 1, the next
        /// 2, and so on.
        /// </summary>
        private int nextId = 0;
        /// <summary>
        /// Keeps the expiry message to a single log line however many passes follow.
        /// </summary>
        private bool expiredLogged = false;

        public event LogDeliveryDelegate OnLogCommands;

        /// <summary>Delivery handlers at work; lock CLock when using it.</summary>
        public List<DeliveryHandler> Connections { get; } = new List<DeliveryHandler>();

        public object CLock { get; } = new object();

        public DeliveryServer(IServerSettings serverSettings, IServerOptions serverOptions, ITpOptions tpOptions,
            ImapServer imapServer, ImapServer secureImapServer, DateTime expires)
        {
            this.serverSettings = serverSettings;
            this.serverOptions = serverOptions;
            this.tpOptions = tpOptions;
            this.imapServer = imapServer;
            this.secureImapServer = secureImapServer;
            this.expires = expires;
            DeliveryQueue.SetOutboxPath(serverSettings.ConnectionString, serverSettings.OutboxPath);
        }

        private void AddToLog(string msg)
        {
            OnLogCommands?.Invoke(this, $"[SYST XXXXXX {DateTime.Now.ToString(serverOptions.LogDateTimeFormat)}] {msg}");
        }

        public void Start()
        {
            // Clears a Set left by an earlier Stop; without this, a restarted loop would end after
            // its first pass.
            stopEvent.Reset();
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
            AddToLog($"Delivery service started. Delivery threads: {serverOptions.MaxDeliveryThreads}, queue checked every {serverOptions.DeliveryQueuePeriod} s");
        }

        public void Stop()
        {
            AddToLog("Stopping the delivery service...");
            stopEvent.Set();
            if (thread != null)
            {
                // Waits at most 10 s for the loop; a pass still running after that is not waited
                // for any longer.
                thread.Join(10000);
                thread = null;
            }
            // Handlers are only asked to cancel here; each one leaves Connections from its own
            // thread in RunHandler.
            lock (CLock)
            {
                foreach (DeliveryHandler handler in Connections)
                    handler.Cancel();
            }
            AddToLog("Delivery service stopped");
        }

        private void Run()
        {
            // Period in milliseconds, never under one second: a setting of 0 or less gives 1000,
            // and 30 gives 30000.
            int period = Math.Max(1, serverOptions.DeliveryQueuePeriod) * 1000;
            do
            {
                try
                {
                    ProcessQueue();
                }
                catch (Exception ex)
                {
                    // The error is logged and the loop goes on, so one failing pass does not end
                    // delivery.
                    AddToLog("Error processing the delivery queue: " + ex.Message);
                }
            }
            while (!stopEvent.WaitOne(period));
        }

        private void ProcessQueue()
        {
            if (DateTime.Now > expires)
            {
                if (!expiredLogged)
                    AddToLog("License of this mail server has expired. Mail will be not delivered.");
                expiredLogged = true;
                return;
            }
            if (serverOptions.DeliveryIsSuspended)
                return;

            int free;
            var busy = new HashSet<int>();
            lock (CLock)
            {
                // Free slots, for example MaxDeliveryThreads 5 with 3 handlers running gives 2.
                free = serverOptions.MaxDeliveryThreads - Connections.Count;
                // Record numbers already being delivered, so a pass does not start them a second
                // time.
                foreach (DeliveryHandler handler in Connections)
                    busy.Add(handler.RecNo);
            }
            if (free <= 0)
                return;

            // Asks for free + busy.Count items, so items already in progress can be skipped and
            // still leave enough new ones; with 2 free and 3 busy it asks for 5.
            foreach (int recNo in DeliveryQueue.GetDueRecNos(serverSettings.ConnectionString, free + busy.Count))
            {
                if (free <= 0)
                    break;
                if (busy.Contains(recNo))
                    continue;
                var handler = new DeliveryHandler(Interlocked.Increment(ref nextId), recNo, OnLogCommands, serverSettings, serverOptions, tpOptions,
                    imapServer, secureImapServer);
                // The handler is listed before its thread starts, so the next pass counts it even
                // if the thread has not begun yet.
                lock (CLock)
                    Connections.Add(handler);
                free--;
                new Thread(() => RunHandler(handler)) { IsBackground = true }.Start();
            }
        }

        private void RunHandler(DeliveryHandler handler)
        {
            try
            {
                // The Async setting picks the path; Wait blocks this handler thread until the
                // asynchronous delivery ends.
                if (serverSettings.Async)
                    handler.DeliverAsync().Wait();
                else
                    handler.Deliver();
            }
            catch (Exception ex)
            {
                AddToLog($"Error delivering item {handler.RecNo}: {ex.Message}");
            }
            finally
            {
                // In finally, so the slot is freed whether delivery succeeded or threw.
                lock (CLock)
                    Connections.Remove(handler);
            }
        }
    }
}
