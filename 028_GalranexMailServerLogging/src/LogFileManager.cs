/*
 * Appends text lines to time-stamped log files and reads them back as whole text. Each file path
 * comes from a timestamp and, when separate logs are on, a subfolder named after a protocol tag
 * picked from the sender's runtime type. Every instance shares one static reader/writer lock, so
 * appends in the process never overlap, while reads can run alongside each other. After each
 * appended line, an optional callback gets the same text, and write failures go to the event log
 * instead of being thrown.
 */
using System;
using System.Globalization;
using System.IO;
using Galranex.MailServer.Utils;

namespace Galranex.MailServer.Logging
{
    public class LogFileManager : IDisposable
    {
        private readonly string logPath = "";
        private readonly bool hourlyLogs = false;
        private readonly bool separateLogs = false;
        /// <summary>
        /// A fixed culture keeps the digits in file names independent of the machine's regional
        /// settings.
        /// </summary>
        private readonly CultureInfo cultureInfo = new CultureInfo("en-US");

        /// <summary>
        /// Static, so managers writing to the same folder still take turns.
        /// </summary>
        private static System.Threading.ReaderWriterLockSlim rwLock = new System.Threading.ReaderWriterLockSlim();
        private System.Threading.Mutex mutex = null;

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

            mutex = new System.Threading.Mutex(false, "MailServerNetLogLock");
        }

        private string MakeDailyFileName(string folderName, DateTime dateTime)
        {
            // Two-digit year, month and day give one file per day, as "ms" plus six digits plus
            // ".log".
            return folderName + "/ms" + dateTime.ToString("yyMMdd", this.cultureInfo) + ".log";
        }

        private string MakeHourlyFileName(string folderName, DateTime dateTime)
        {
            // Adds the two-digit 24-hour hour, so each hour gets its own file.
            return folderName + "/ms" + dateTime.ToString("yyMMddHH", this.cultureInfo) + ".log";
        }

        private string MakeFileName(DateTime dateTime, string protocol)
        {
            string path = logPath;

            // The protocol subfolder is created on demand, so even a read through GetLogText can
            // create it.
            if (separateLogs)
            {
                path = Path.Combine(path, protocol);

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }

            if (hourlyLogs)
            {
                return MakeHourlyFileName(path, dateTime);
            }
            else
            {
                return MakeDailyFileName(path, dateTime);
            }
        }

        private string MakeFileName(DateTime dateTime, object sender)
        {
            string protocol = GetProtocol(sender);
            return MakeFileName(dateTime, protocol);
        }

        private string GetProtocol(object obj)
        {
            // A null sender becomes "Unknown", which falls to the default and logs as SYS.
            string type = obj == null ? "Unknown" : obj.GetType().FullName;

            // Matching is on the exact full type name, so subclasses or unlisted types log as SYS.
            switch (type)
            {
                default:
                    return "SYS";

                case "Galranex.Smtp.SmtpProcessor":
                    return "SMTP";

                case "Galranex.Pop.PopProcessor":
                    return "POP3";

                case "Galranex.Imap.ImapProcessor":
                        return "IMAP";

                case "Galranex.Web.WebProcessor":
                    return "WEB";

                case "Galranex.Delivery.DeliveryHandler":
                case "Galranex.Delivery.LocalDeliveryHandler":
                    return "DLVR";
            }
        }

        public void WriteToLogFile(object sender, string s)
        {

            try
            {
                rwLock.EnterWriteLock();
                try
                {
                    using (StreamWriter sw = new StreamWriter(MakeFileName(DateTime.Now, sender), true))
                    {
                        sw.WriteLine(s);
                        // The callback runs while the write lock is held, and it receives this
                        // manager as sender, not the original sender.
                        OnAdditionalLog?.Invoke(this, s);
                    }
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including one thrown by the callback, is swallowed after
                // this warning.
                ServiceUtils.AddWarningToEventLog("Error writing to log: " + ex.Message, "GalraNexMailServerNet");
            }
        }

        /// <summary>
        /// Returns null when no file exists for that day or hour; protocol only changes the path
        /// when separate logs are on.
        /// </summary>
        public string GetLogText(DateTime dateTime, string protocol = "SYS")
        {
            var file = MakeFileName(dateTime, protocol);

            if (!File.Exists(file))
            {
                return null;
            }

            rwLock.EnterReadLock();
            try
            {
                using (StreamReader sr = new StreamReader(file))
                {
                    return sr.ReadToEnd();
                }
            }
            finally
            {
                rwLock.ExitReadLock();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Releases the named mutex created in the constructor.
            mutex.Close();
        }
        #endregion
    }
}
