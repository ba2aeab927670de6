/*
 * Samples six active-connection counters from the main form once a second and keeps the last 120
 * readings of each as a rolling history for graphing. Start creates a worker thread that owns a
 * timer. Each tick parses the form's label text, shifts the values into the arrays and passes all
 * six arrays to OnUpdateServicesGraph, while OnUpdateStats is raised on a slower countdown. Stop
 * sets the shared event so the worker disposes the timer, then joins it. Stop relies on the event
 * and thread that Start creates.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
    public class GraphProcessor
    {
        public delegate void UpdateServicesGraphDelegate(int[] smtpConnections, int[] secSmtpConnections, int[] pop3Connections, int[] imapConnections, int[] webConnections, int[] deliveryConnections);
        public delegate void UpdateStatsDelegate();

        /// <summary>
        /// Length of each history array; at one tick per second it holds two minutes of readings.
        /// </summary>
        public const int Total = 120;

        private MailServerMainForm form = null;

        /// <summary>
        /// Histories are newest-first, with index 0 the latest sample, and the same array instances
        /// go to the graph callback on every tick.
        /// </summary>
        private readonly int[] smtpConnections = new int[Total];
        private readonly int[] secSmtpConnections = new int[Total];
        private readonly int[] pop3Connections = new int[Total];
        private readonly int[] imapConnections = new int[Total];
        private readonly int[] webConnections = new int[Total];
        private readonly int[] deliveryConnections = new int[Total];

        public UpdateServicesGraphDelegate OnUpdateServicesGraph { get; set; } = null;
        public UpdateStatsDelegate OnUpdateStats { get; set; } = null;

        /// <summary>
        /// Counts the ticks left before the next OnUpdateStats call. Starting at 5 gives the first
        /// call on the fifth tick, and later calls come every 15 ticks.
        /// </summary>
        private int statsCounter = 5;

        private System.Threading.Timer timer = null;
        private System.Threading.Thread thread = null;
        private System.Threading.AutoResetEvent doneEvent = null;

        public GraphProcessor(MailServerMainForm form)
        {
            this.form = form;
            this.InitializeArrays();
        }

        private void InitializeArrays()
        {
            for (int i = 0; i < Total; i++)
            {
                this.smtpConnections[i] = 0;
                this.secSmtpConnections[i] = 0;
                this.pop3Connections[i] = 0;
                this.imapConnections[i] = 0;
                this.webConnections[i] = 0;
                this.deliveryConnections[i] = 0;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once per tick. The countdown only moves while a stats
        /// handler is attached. Any exception, including one from a handler, is caught, so it ends
        /// only that tick.
        /// </summary>
        private void TimerProc(object state)
        {
            try
            {
                if (this.OnUpdateStats != null)
                {
                    this.statsCounter--;
                    if (this.statsCounter <= 0)
                    {
                        this.OnUpdateStats();
                        this.statsCounter = 15;
                    }
                }

                if (this.OnUpdateServicesGraph != null)
                {
                    this.PushValue(this.smtpConnections, this.GetInteger(this.form.smtpActiveConnectionsLabel.Text));
                    this.PushValue(this.secSmtpConnections, this.GetInteger(this.form.secSmtpActiveConnectionsLabel.Text));
                    this.PushValue(this.pop3Connections, this.GetInteger(this.form.pop3ActiveConnectionsLabel.Text));
                    this.PushValue(this.imapConnections, this.GetInteger(this.form.imapActiveConnectionsLabel.Text));
                    this.PushValue(this.webConnections, this.GetInteger(this.form.webActiveConnectionsLabel.Text));
                    this.PushValue(this.deliveryConnections, this.GetInteger(this.form.deliveryActiveConnectionsLabel.Text));

                    this.OnUpdateServicesGraph(this.smtpConnections, this.secSmtpConnections, this.pop3Connections, this.imapConnections, this.webConnections, this.deliveryConnections);
                }
            }
            catch
            { }
        }

        private void PushValue(int[] connections, int value)
        {
            // Each element shifts one slot toward the end, dropping the oldest at index 119 (Total
            // - 1). For example, [3,2,1,...] with value 4 becomes [4,3,2,...].
            for (int i = 119; i > 0; i--)
                connections[i] = connections[i - 1];

            connections[0] = value;
        }

        /// <summary>
        /// Null, empty, "?" and any text Convert.ToInt32 rejects, such as "abc" or a number beyond
        /// int range, all count as 0.
        /// </summary>
        private int GetInteger(string str)
        {
            if (string.IsNullOrEmpty(str) || str == "?")
                return 0;

            try
            {
                return Convert.ToInt32(str);
            }
            catch
            { }

            return 0;
        }

        private void ThreadProc(object state)
        {
            System.Threading.AutoResetEvent ev = (System.Threading.AutoResetEvent)state;

            int startDelay = 1000;
            int timeInterval = 1000;

            // The timer first fires after one second and then every second.
            this.timer = new System.Threading.Timer(new System.Threading.TimerCallback(this.TimerProc), ev, startDelay, timeInterval);

            try
            {
                // The thread blocks here until Stop sets the event, and then disposes the timer on
                // its way out.
                ev.WaitOne(-1, false);
            }
            finally
            {
                this.timer.Dispose();
                this.timer = null;
            }

        }

        public void Start()
        {
            this.doneEvent = new System.Threading.AutoResetEvent(false);
            this.thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.ThreadProc));
            this.thread.Start(this.doneEvent);
        }

        public void Stop()
        {
            // Setting the event wakes the worker so it disposes the timer, and Join waits for that
            // to finish.
            this.doneEvent.Set();
            this.thread.Join();
            this.thread = null;
        }

    }
}
