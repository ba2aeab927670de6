/*
 * Reports live connection counts to a subscriber. A worker thread starts a timer that first fires
 * after 3 seconds and then every 15 seconds. Each tick reads the counts of the SMTP, secondary
 * SMTP, POP3, IMAP and Web lists in Connections and passes them to OnUpdateStatus. The server
 * properties are read only by IsClear. Start creates the event and thread that Stop later signals
 * and joins, so Stop must follow Start.
 */
using Galranex.AbstractServices;
using Galranex.Imap;
using Galranex.MailServer.Interfaces;
using Galranex.Pop;
using Galranex.Smtp;
using Galranex.Web;
using System.Threading;

namespace Galranex.MailServer.ConnectionMonitor
{
    /// <summary>
    /// Arguments arrive in this order: SMTP, secondary SMTP, POP3, IMAP, Web.
    /// </summary>
    public delegate void UpdateStatusDelegate(int smtp, int secondarySmtp, int pop, int imap, int web);

    public static class StatusMonitor
    {
        #region public properties

        public static IServerSettings ServerSettings { get; set; }

        public static IServerOptions ServerOptions { get; set; }

        public static SmtpServer SmtpServer { get; set; }

        public static SmtpServer SecondarySmtpServer { get; set; }

        public static SmtpServer SecureSmtpServer { get; set; }

        public static PopServer PopServer { get; set; }

        public static PopServer SecurePopServer { get; set; }

        public static ImapServer ImapServer { get; set; }

        public static ImapServer SecureImapServer { get; set; }

        public static WebServer WebServer { get; set; }

        public static WebServer SecureWebServer { get; set; }

        public static bool Running { get; set; } = false;


        #endregion public properties

        #region delegates

        public static UpdateStatusDelegate OnUpdateStatus { get; set; }

        #endregion delegates

        #region public methods

        /// <summary>
        /// Set while a report is running; a tick that arrives in the meantime returns without
        /// reporting.
        /// </summary>
        private static bool busy = false;

        /// <summary>
        /// Does nothing without a subscriber. The finally block clears busy even if the counts or
        /// the handler throw, so later ticks still report.
        /// </summary>
        public static void UpdateStatus()
        {
            if (OnUpdateStatus != null)
            {
                if (!busy)
                {
                    busy = true;
                    try
                    {
                        int numSmtp = Connections.Smtp.Count;
                        int numSecSmtp = Connections.SecSmtp.Count;
                        int numPop = Connections.Pop.Count;
                        int numImap = Connections.Imap.Count;
                        int numWeb = Connections.Web.Count;
                        OnUpdateStatus(numSmtp, numSecSmtp, numPop, numImap, numWeb);
                    }
                    finally
                    {
                        busy = false;
                    }
                }
            }
        }

        private static void TimerProc(object state)
        {
            UpdateStatus();
        }


        private static Timer timer = null;
        private static Thread thread = null;
        private static AutoResetEvent doneEvent = null;

        /// <summary>
        /// Blocks until Stop sets the event, then disposes the timer before the thread exits.
        /// </summary>
        private static void ThreadProc(object state)
        {
            AutoResetEvent rs = (AutoResetEvent)state;
            int timeout = 3000; // 3  seconds
            int interval = 15000; // 15 seconds
            timer = new Timer(new TimerCallback(TimerProc), rs, timeout, interval);
            try
            {
                rs.WaitOne(-1, false);
            }
            finally
            {
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// True only when all nine server properties are null.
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
                SecureWebServer == null);
        }

        public static void Start()
        {
            doneEvent = new AutoResetEvent(false);
            thread = new Thread(ThreadProc);
            thread.Start(doneEvent);
            Running = true;
        }

        /// <summary>
        /// Join waits until the worker thread has disposed the timer, so no later tick is scheduled
        /// once Stop returns.
        /// </summary>
        public static void Stop()
        {
            doneEvent.Set();
            thread.Join();
            thread = null;
            Running = false;
        }
        #endregion public methods
    }
}
