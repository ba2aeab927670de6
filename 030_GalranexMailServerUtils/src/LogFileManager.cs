/*
 * Appends log lines to files named by date, optionally split into per-protocol folders chosen from
 * the sender's type, and reads them back. A named system mutex, shared by every instance and by
 * any process opening the same name, serializes all writes and reads. Write failures are reported
 * to the event log instead of being thrown, while read failures reach the caller.
 */
using System;
using System.IO;
using Galranex.Smtp;
using Galranex.Pop;
using Galranex.Imap;
using Galranex.Web;
using Galranex.Delivery;
using System.Threading;
using System.Globalization;

namespace Galranex.MailServer.Utils
{
    public delegate void AdditionalLogDelegate(object sender, string msg);

    public class LogFileManager : IDisposable
    {
        private readonly string logPath = "";
        private readonly bool hourlyLogs = false;
        private readonly bool separateLogs = false;
        private readonly CultureInfo cultureInfo = new CultureInfo("en-US");
        /// <summary>
        /// Opened by the constructor and closed by Dispose, so no writes or reads should follow
        /// Dispose.
        /// </summary>
        private Mutex mutex = null;

        /// <summary>
        /// Called after each successful write, while the mutex is still held, with this manager as
        /// sender.
        /// </summary>
        public AdditionalLogDelegate OnAdditionalLog { get; set; } = null;

        public LogFileManager(string logPath, bool hourlyLogs, bool separateLogs)
        {
            this.logPath = logPath;
            this.hourlyLogs = hourlyLogs;
            this.separateLogs = separateLogs;
            if (!Directory.Exists(this.logPath))
            {
                Directory.CreateDirectory(this.logPath);
            }
            mutex = new Mutex(false, "MailServerNetLogLock");
        }

        private string MakeDailyFileName(string folderName, DateTime dateTime)
        {
            return folderName + @"\ms" + dateTime.ToString("yyMMdd", cultureInfo) + ".log";
        }

        private string MakeHourlyFileName(string folderName, DateTime dateTime)
        {
            return folderName + @"\ms" +
                dateTime.ToString("yyMMddHH", cultureInfo) + ".log";
        }

        private string MakeFileName(DateTime dateTime, string protocol)
        {
            string folderName = logPath;
            if (separateLogs)
            {
                // The protocol is appended directly, so it forms a subfolder only when logPath
                // ends with a separator.
                folderName += protocol;
                if (!Directory.Exists(folderName))
                {
                    Directory.CreateDirectory(folderName);
                }
            }
            if (hourlyLogs)
            {
                // The yyMMddHH name adds two hour digits to the six-digit daily name, giving one
                // file per hour.
                return MakeHourlyFileName(folderName, dateTime);
            }
            return MakeDailyFileName(folderName, dateTime);
        }

        private string MakeFileName(DateTime dateTime, object sender)
        {
            string protocol = GetProtocol(sender);
            return MakeFileName(dateTime, protocol);
        }

        /// <summary>
        /// Checks run in order, and any unmatched or null sender falls back to "SYS".
        /// </summary>
        private string GetProtocol(object obj)
        {
            if (obj is SmtpProcessor)
            {
                return "SMTP";
            }
            else if (obj is PopProcessor)
            {
                return "POP3";
            }
            else if (obj is ImapProcessor)
            {
                return "IMAP";
            }
            else if (obj is WebProcessor)
            {
                return "WEB";
            }
            else if (obj is DeliveryHandler ||
                obj is LocalDeliveryHandler)
            {
                return "DLVR";
            }
            return "SYS";
        }

        public void WriteToLogFile(object sender, string s)
        {
            try
            {
                // Waiting inside the outer try means a failed wait is also sent to the event log.
                mutex.WaitOne();
                try
                {
                    // Append mode creates the file if needed, and the writer is closed before the
                    // mutex is released.
                    using (StreamWriter writer = new StreamWriter(MakeFileName(DateTime.Now, sender), true))
                    {
                        writer.WriteLine(s);
                        OnAdditionalLog?.Invoke(this, s);
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed here, so callers never learn that a write was lost.
                ServiceUtils.AddWarningToEventLog("Error writing to log: " + ex.Message,
                    "GalraNexMailServerNet");
            }
        }

        public string GetLogText(DateTime dateTime, string protocol = "SYS")
        {
            // The protocol must match a name from GetProtocol to find separated logs.
            string fileName = MakeFileName(dateTime, protocol);
            if (!File.Exists(fileName))
            {
                // A missing file gives null, and this check runs before the lock is taken.
                return null;
            }
            mutex.WaitOne();
            try
            {
                using (StreamReader reader = new StreamReader(fileName))
                {
                    return reader.ReadToEnd();
                }
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public void Dispose()
        {
            mutex.Close();
        }
    }
}
