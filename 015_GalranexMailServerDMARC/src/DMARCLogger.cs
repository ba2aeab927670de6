/*
 * Appends timestamped lines to a daily DMARC log file, and only when the DMARC settings have
 * logging turned on. Each call builds new server and DMARC settings objects and creates the logs
 * folder under the DMARC path if it is missing. It then opens the file, appends one line and
 * closes it, so calls keep no state between them.
 */
using System;
using Galranex.MailServer.Settings;
using System.IO;
using System.Globalization;
using Galranex.Internet;
using Galranex.Delivery;
using Galranex.MailServer.Data;
using Galranex.MailServer.DKIM;
using System.IO.Compression;
using Galranex.MailServer.Db;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Interfaces;

namespace Galranex.MailServer.DMARC
{
    public static class DMARCLogger
    {
        /// <summary>
        /// There is one file per calendar day. The local date, formatted yyMMdd with a fixed en-US
        /// culture, is put into dmarc_&lt;yyMMdd&gt;.log, so every call on the same day appends to
        /// the same file.
        /// </summary>
        private static string MakeFileName(string folderName)
        {
            return folderName + @"\dmarc_" +
                DateTime.Today.ToString("yyMMdd", new CultureInfo("en-US")) + ".log";
        }

        public static void AddToLog(string str)
        {
            XmlServerSettings settings = new XmlServerSettings(true);
            DMARCSettings dmarcSettings = new DMARCSettings(settings.ConnectionString);
            SqlServerOptions _sqlServerOptions = SqlServerOptions.Create(settings.ConnectionString);

            if (dmarcSettings.LogDMARC)
            {
                string logFolder = settings.DMARCPath + "logs\\";
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }
                string fileName = MakeFileName(logFolder);
                using (StreamWriter writer = new StreamWriter(fileName, true))
                {
                    writer.WriteLine(DateTime.Now.ToString(_sqlServerOptions.LogDateTimeFormat) + " - " + str);
                }
            }
        }
    }
}
