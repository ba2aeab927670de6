using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Galranex.Delivery;
using Galranex.MailServer.Data;
using Galranex.Internet;
using Galranex.MailServer.Utils;
using Galranex.MailServer.DKIM;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Interfaces;

namespace Galranex.MailServer.DMARC
{
    public class DMARCReporter
    {
        
        private readonly IServerOptions serverOptions;
        private readonly DMARCSettings dmarcSettings;
        private readonly string reportsPath;
        private readonly string sentReportsPath;
        
        public AddToLogDelegate OnAddToLog { get; set; } = null;
        public bool Running { get; set; } = false;

        private int id = 0;

        public BackgroundWorker Worker { get; set; } = null;

        /// <summary>
        /// Adds the server log timestamp and passes the line to the delegate the caller supplied;
        /// with no delegate the line is dropped. This is separate from DMARCLogger, which writes
        /// the DMARC log file.
        /// </summary>
        private void AddToLog(string msg)
        {
            string s = string.Format("[SYST XXXXXX {0}] (DMARC Report) {1}",
                DateTime.Now.ToString(serverOptions.LogDateTimeFormat), msg);
            OnAddToLog?.Invoke(s);
        }

        /// <summary>
        /// The settings field is already set here, because field initializers run before the
        /// constructor body. Its DMARC path gets the Reports and SentReports subfolders, created
        /// when missing. dmarcSettings provides the test address and copy addresses used later by
        /// GenerateAndSendReport.
        /// </summary>
        public DMARCReporter(
            IServerOptions serverOptions, 
            DMARCSettings dmarcSettings, 
            AddToLogDelegate addToLogDelegate)
        {
            this.serverOptions = serverOptions;
            OnAddToLog += addToLogDelegate;
            string dmarcPath = settings.DMARCPath;

            if (!Directory.Exists(dmarcPath))
            {
                Directory.CreateDirectory(dmarcPath);
            }
            reportsPath = dmarcPath + "/Reports/";
            if (!Directory.Exists(reportsPath))
            {
                Directory.CreateDirectory(reportsPath);
            }
            sentReportsPath = dmarcPath + "/SentReports/";
            if (!Directory.Exists(sentReportsPath))
            {
                Directory.CreateDirectory(sentReportsPath);
            }
            
            this.dmarcSettings = dmarcSettings;
        }

        /// <summary>
        /// Builds a new DMARCProcessor on every call from the current server options. DnsTimeout is
        /// multiplied by 1000, so a setting of 5 is passed as 5000.
        /// </summary>
        private DMARCRecord GetDMARCRecord(string fromDomain, ref string error)
        {
            DMARCProcessor processor = new DMARCProcessor(serverOptions.CurrentDnsServer, 
                serverOptions.UseMXService, 1000 * serverOptions.DnsTimeout);
            return processor.GetDMARCRecord(fromDomain, ref error);
        }

        /// <summary>
        /// Converts to Unix-epoch seconds by subtracting the epoch's ticks. DateTime.Kind is not
        /// considered, so the result is UTC-based only for UTC input, such as the dates
        /// GetCurrentDateRange passes.
        /// </summary>
        private static int GetReportSeconds(DateTime dateTime)
        {
            TimeSpan ts = new TimeSpan(dateTime.Ticks - new DateTime(1970, 1, 1).Ticks);
            return (int)ts.TotalSeconds;
        }

        /// <summary>
        /// Covers the current UTC day from midnight to 23:59:59, so End is always Begin + 86399.
        /// Both numbers go into the report file name, so all of one UTC day's messages for a domain
        /// pair land in the same file.
        /// </summary>
        private static DateRange GetCurrentDateRange()
        {
            var today = DateTime.UtcNow.Date;
            var todayEnd = today.AddDays(1).AddSeconds(-1);
            return new DateRange
            {
                Begin = GetReportSeconds(today),
                End = GetReportSeconds(todayEnd)
            };
        }

        /// <summary>
        /// Uses the fo tag to decide whether a failure report was requested. fo=1 triggers when
        /// either DKIM or SPF did not pass, d when DKIM did not pass, and s when SPF did not pass.
        /// Any other value, including the default 0, triggers only when both did not pass. Results
        /// are compared to "pass" case-insensitively, and each outcome writes one DMARC log line.
        /// </summary>
        public static void SendFailureReport(DMARCRecord dmarcRecord, string toDomain, string fromDomain, string sourceIp, string disposition,
            string dkimSelector, string dkimResult, string spfResult)
        {
            bool send;
            switch (dmarcRecord.FailureReporting.ToLower())
            {
                case "1":
                    send = (string.Compare(dkimResult, "pass", true) != 0)
                        || (string.Compare(spfResult, "pass", true) != 0);
                    break;
                case "d":
                    send = string.Compare(dkimResult, "pass", true) != 0;
                    break;
                case "s":
                    send = string.Compare(spfResult, "pass", true) != 0;
                    break;
                default:
                    send = (string.Compare(dkimResult, "pass", true) != 0)
                        && (string.Compare(spfResult, "pass", true) != 0);
                    break;
            }
            if (send)
            {
                DMARCLogger.AddToLog("Failure reports are not implemented");
            }
            else
            {
                DMARCLogger.AddToLog("Failure report will be not sent, because was not requested by fo parameter. fo=" + dmarcRecord.FailureReporting);
            }
        }

        /// <summary>
        /// dmarcPath is the DMARC root; /Reports/ is appended here. A new settings list is built on
        /// every call, which rereads the settings file and the database domain list. For each
        /// receiving domain, a record is appended to that day's file, with both domains lowercased.
        /// A new file starts with metadata (org name, contact e-mail, a fresh report id, the UTC
        /// day range) and the sender's published policy. An error for one domain is logged and the
        /// other domains still run.
        /// </summary>
        public static void AppendToReport(string dmarcPath, DMARCRecord dmarcRecord, List<string> toDomains, string fromDomain, string sourceIp, string disposition,
            string dkimSelector, string dkimResult, string spfResult, bool sendFailure)
        {
            if (!Directory.Exists(dmarcPath))
            {
                Directory.CreateDirectory(dmarcPath);
            }
            dmarcPath += "/Reports/";
            if (!Directory.Exists(dmarcPath))
            {
                Directory.CreateDirectory(dmarcPath);
            }

            DMARCReportSettingsList settingsList = new DMARCReportSettingsList();
            DateRange dateRange = GetCurrentDateRange();
            foreach (string toDomain in toDomains)
            {
                DMARCReportSettings reportSettings = settingsList.GetReportSettings(toDomain);
                if (reportSettings != null)
                {
                    string reportFile = Path.Combine(dmarcPath,
                        string.Format("{0}!{1}!{2}!{3}.xml", toDomain.ToLower(), fromDomain.ToLower(), dateRange.Begin, dateRange.End));
                    try
                    {
                        DMARCLogger.AddToLog("Appending to " + Path.GetFileName(reportFile) + " ToDomain=" + toDomain + " FromDomain=" + fromDomain 
                            + " sourceIp=" + sourceIp  + " disposition=" + disposition + " dkimSelector=" + dkimSelector 
                            + " dkimResult=" + dkimResult + " spfResult=" + spfResult);

                        if (File.Exists(reportFile))
                        {
                            Feedback feedback = new Feedback();
                            feedback.Load(reportFile);
                            feedback.AddRecord(fromDomain, toDomain, sourceIp, disposition, dkimResult, dkimSelector, spfResult);
                            feedback.Save(reportFile);
                        }
                        else
                        {
                            Feedback feedback = new Feedback
                            {
                                ReportMetadata = new ReportMetadata
                                {
                                    OrgName = reportSettings.OrgName,
                                    Email = reportSettings.Email,
                                    ReportId = StringUtils.GenerateUid((int)DateTime.Now.Ticks, true),
                                    DateRange = new DateRange
                                    {
                                        Begin = dateRange.Begin,
                                        End = dateRange.End
                                    }
                                }
                            };
                            feedback.PolicyPublished = dmarcRecord.ToPolicyPublished(fromDomain);
                            feedback.AddRecord(fromDomain, toDomain, sourceIp, disposition, dkimResult, dkimSelector, spfResult);
                            feedback.Save(reportFile);
                            // The failure-report check runs only when a file is created, that is,
                            // for the first message of a domain pair in a given UTC day.
                            if (sendFailure)
                            {
                                SendFailureReport(dmarcRecord, toDomain, fromDomain, sourceIp, disposition, dkimSelector, dkimResult, spfResult);
                            }
                        }
                    }
                    catch (Exception function)
                    {
                        DMARCLogger.AddToLog("Error adding the record to report " + Path.GetFileName(reportFile) + ": " + function.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a gzip copy into SentReports named &lt;original name&gt;.gz, replacing any copy
        /// left by an earlier run. The XML itself stays in Reports.
        /// </summary>
        private string CreateGzipFile(string fileName)
        {
            FileInfo fileToCompress = new FileInfo(fileName);
            string outFile = Path.Combine(sentReportsPath, Path.GetFileName(fileToCompress.FullName) + ".gz");
            if (File.Exists(outFile))
            {
                File.Delete(outFile);
            }
            using (FileStream originalFileStream = fileToCompress.OpenRead())
            {
                using (FileStream compressedFileStream = File.Create(outFile))
                {
                    using (GZipStream compressionStream = new GZipStream(compressedFileStream, CompressionMode.Compress))
                    {
                        originalFileStream.CopyTo(compressionStream);
                    }
                }
            }
            return outFile;
        }

        private void ForceWriteToLog(string msg)
        {
            OnAddToLog?.Invoke(msg);
        }

        private void WriteToLog(string msg)
        {
            OnAddToLog?.Invoke(msg);
        }

        private void LDWriteToLog(object sender, string msg)
        {
            OnAddToLog?.Invoke(msg);
        }

        /// <summary>
        /// Sends to the first To address only. If no domain group is found for the recipient
        /// domain, delivery is treated as remote. Remote delivery must then be allowed, the message
        /// is DKIM-signed with the From domain's key when that key is enabled, and it is appended
        /// to the delivery queue, throwing if the result is -1. Otherwise a LocalDeliveryHandler
        /// delivers it. The sender address and return path are empty, and the source and receiver
        /// IP are the loopback address.
        /// </summary>
        private void RelayEmail(MimeMessage message)
        {
            string toDomain = StringUtils.PickDomain(message.To[0].Email);
            DomainDeliveryItem di = new DomainDeliveryItem(toDomain);
            di.Recipients.Add(new DsnRecipient(message.To[0].Email));
            string returnPath = "";
            string senderAddress = "";
            string senderDomain = "";
            int remarks = 3;
            string deliveredBy = message.From.Email;
            string contentStr = message.ToString();
            string sip = "127.0.0.1";
            string receiverIp = sip;
            if (DomainsAndGroups.GetDomainGroupByDomainName(settings.ConnectionString, toDomain) == "")
            {
                if (!serverOptions.AllowRemoteDelivery)
                {
                    throw new Exception("This server does not allow mail delivery to remote servers.");
                }
                string fromDomain = StringUtils.PickDomain(message.From.Email);
                DomainKeysRec dkr = DomainsAndGroups.GetDomainKeysRec(settings.ConnectionString, fromDomain);
                if ((dkr != null) && dkr.Enabled)
                {

                    contentStr = DKIMUtils.InsertDKIMSignature(contentStr, fromDomain, dkr, serverOptions, WriteToLog);
                }
                int queueId = DeliveryQueue.Append(settings.ConnectionString, settings.ProgramPath,
                    deliveredBy, senderAddress, di.Domain, di.Recipients, contentStr, message.Subject,
                    remarks, sip, deliveredBy, false, Mailbags.GetDomainByAlias(settings.ConnectionString, di.Domain),
                        false, receiverIp, returnPath, senderDomain);

                if (queueId == -1)
                {
                    throw new Exception("(DMARC Report) Unknown error when appending to delivery queue");
                }

                if (di.Recipients.Count == 1)
                {
                    ForceWriteToLog(string.Format("Appended to delivery queue (From: {0}, To: {1} with id {2}).",
                        deliveredBy, di.Recipients[0].Address, queueId));
                }
                else
                {
                    ForceWriteToLog(string.Format("Appended to delivery queue (From: {0}, To: {1} recipients at domain {2}, with id {3}).",
                        deliveredBy, di.Recipients.Count, di.Domain, queueId));

                }
            }
            else
            {
                LocalDeliveryHandler ldh = new LocalDeliveryHandler(id, settings, serverOptions, null, null);
                ldh.OnLogCommands += LDWriteToLog;
                ldh.DeliverLocally(di, deliveredBy, senderAddress, contentStr,
                    message.Subject, sip, deliveredBy, false, receiverIp, returnPath, senderDomain);
                // id goes up after each local delivery, so each new handler is given a different
                // number.
                id++;
            }
        }

        private void SendMail(MimeMessage message, string reportId)
        {
            RelayEmail(message);
            DMARCLogger.AddToLog("Report " + reportId + " has been sent.");
        }

        /// <summary>
        /// The argument order flips here. The recipient comes first in this wrapper, but
        /// DMARCProcessor.AuthorizedForReporting takes the report domain first and the address
        /// second.
        /// </summary>
        private bool AuthorizedForReporting(string recipient, string domain)
        {
            DMARCProcessor processor = new DMARCProcessor(serverOptions.CurrentDnsServer, 
                serverOptions.UseMXService, 1000 * serverOptions.DnsTimeout);
            return processor.AuthorizedForReporting(domain, recipient);
        }

        /// <summary>
        /// Returns how many messages were sent for one report file. Non-blank addresses from
        /// SendDMARCReportsTo are always added as copies, and they skip the DNS authorization check
        /// (case-insensitive match). In testing mode the rua list is cleared first, so only those
        /// copies get mail, and an empty setting throws. The file name must split on '!' into four
        /// parts: sa[0] is used as the submitter and sa[1] as the report domain. Unless testing,
        /// the XML is deleted afterwards, even when nobody was sent a copy.
        /// </summary>
        private int GenerateAndSendReport(string fileName, List<string> recipients, bool testing)
        {
            int c = 0;
            if (testing)
            {
                recipients.Clear();
                if (dmarcSettings.SendDMARCReportsTo == "")
                {
                    throw new Exception("Test email is not specified");
                }
            }
            var reportCopies = new List<string>();
            foreach (string s in dmarcSettings.SendDMARCReportsTo.Split(new char[] { ',' }))
            {
                if (s.Trim() != "")
                {
                    reportCopies.Add(s.Trim());
                }
            }
            recipients.AddRange(reportCopies);
            if (recipients.Count > 0)
            {
                Feedback feedback = new Feedback();
                feedback.Load(fileName);
                string[] sa = Path.GetFileNameWithoutExtension(fileName).Split(new char[] { '!' });
                if (sa.Length != 4)
                {
                    throw new Exception("Invalid report file name: " + Path.GetFileName(fileName));
                }
                string reportId = feedback.ReportMetadata.ReportId;
                // The gzip file is made once and attached to every recipient's message, each of
                // which reads it into its own MemoryStream.
                string gzipFileName = CreateGzipFile(fileName);

                DMARCLogger.AddToLog("Created GZIP file " + gzipFileName);

                foreach (string toEmail in recipients)
                {
                    if (reportCopies.Exists(a => string.Compare(a, toEmail, true) == 0) || AuthorizedForReporting(toEmail, sa[1]))
                    {                        
                        MimeMessage message = new MimeMessage
                        {
                            Subject = "Report Domain: " + sa[1] + " Submitter: " + sa[0] + " ReportID: <" + reportId + ">"
                        };
                        message.From.Email = feedback.ReportMetadata.Email;
                        message.To.Add(new EmailAddress(toEmail));
                        message.Content.ContentType = "multipart/mixed";
                        MimeItem m = new MimeItem
                        {
                            ContentType = "text/plain",
                            CharSet = "UTF-8",
                            ItemEncoding = MimeEncoding.Base64,
                            Text = "This is a DMARC aggregate report.\r\n"
                        };
                        message.Content.SubItems.Add(m);

                        MemoryStream ms = new MemoryStream();
                        using (FileStream fs = new FileStream(gzipFileName, FileMode.Open))
                        {
                            fs.CopyTo(ms);
                            ms.Position = 0;
                        }


                        MimeItem att = new MimeItem
                        {
                            ContentType = "application/gzip",
                            FileName = Path.GetFileName(gzipFileName),
                            ItemEncoding = MimeEncoding.BinaryBase64,
                            ContentStream = ms
                        };
                        message.Content.SubItems.Add(att);
                        // The report id doubles as the Message-ID, so every copy of one report
                        // carries the same Message-ID.
                        message.Headers.Add("Message-ID", "<" + reportId + ">");
                        message.Headers.Add("Date", MimeUtils.DateTimeToRfc822DateTime(DateTime.Now));
                        SendMail(message, reportId);
                        c++;
                    }
                    else
                    {
                        DMARCLogger.AddToLog("" + toEmail + " does not seem to be authorizing reporting for " + sa[1]);

                    }
                }

            }
            else
            {
                DMARCLogger.AddToLog("No aggregate recipients are requested");
            }
            if (!testing)
            {
                File.Delete(fileName);
                DMARCLogger.AddToLog("Deleted original file " + fileName);
            }
            else
            {
                DMARCLogger.AddToLog("Testing.  Original files was not deleted");
            }
            return c;
        }

        /// <summary>
        /// Receives the full path, so the folder path must contain no '!' for the four-part split
        /// to hold. sa[1] is the second field, which AppendToReport fills with the sending domain.
        /// An empty string is returned when there are not exactly four fields.
        /// </summary>
        private string PickToDomain (string fileName)
        {
            string[] sa = fileName.Split(new char[] { '!' });
            return (sa.Length != 4) ? "" : sa[1];
        }

        /// <summary>
        /// Walks every file in Reports and reports i*100/files.Length to an attached worker, so
        /// file 3 of 10 reports 30. A file whose name cannot be split, or whose domain yields no
        /// parsable DMARC record, is deleted without sending. Otherwise that record's rua list is
        /// handed to GenerateAndSendReport. An exception there ends the loop for the remaining
        /// files.
        /// </summary>
        public int SendReports(bool testing = false)
        {
            string path = settings.DMARCPath + "/Reports/";
            string[] files = Directory.GetFiles(path);
            int count = 0;
            for (int i = 0; i < files.Length; i++)
            {
                string s = files[i];
                if (Worker != null)
                {
                    if (Worker.WorkerReportsProgress)
                    {
                        Worker.ReportProgress((i * 100) / (files.Length));
                    }
                }
                string toDomain = PickToDomain(s);
                if (toDomain == "")
                {
                    DMARCLogger.AddToLog("Cannot get TO domain from the file name " + s + ". File will be deleted.");
                    File.Delete(s);
                    continue;
                }
                string error = "";
                DMARCRecord record = GetDMARCRecord(toDomain, ref error);
                if (record == null)
                {
                    DMARCLogger.AddToLog("Cannot retrieve DMARC record for domain " + toDomain + ". " + error);
                    DMARCLogger.AddToLog("Deleting file " + s);
                    File.Delete(s);
                    continue;
                }
                DMARCLogger.AddToLog(string.Format("DMARC record for domain {0} is {1}", toDomain, record));
                count += GenerateAndSendReport(s, record.AggregateRecipients, testing);
            }
            return count;
        }

        /// <summary>
        /// True from 00:00 UTC until just before 00:02. With ticks a minute apart, the window
        /// normally gets one or two ticks.
        /// </summary>
        private bool TimeIsRight()
        {
            var dt = DateTime.UtcNow;
            var begin = dt.Date;
            var end = dt.Date.AddMinutes(2);
            return dt >= begin && dt < end;
        }

        /// <summary>
        /// interval is in minutes; ThreadProc multiplies it by 60000 for the timer's due time and
        /// period.
        /// </summary>
        private readonly int interval = 1;
        private Timer timer = null;
        private Thread thread = null;
        private AutoResetEvent doneEvent = null;
        /// <summary>
        /// processing stops a tick from starting SendReports while an earlier tick's run is still
        /// going.
        /// </summary>
        private bool processing = false;

        private readonly XmlServerSettings settings = new XmlServerSettings(true);

        private void TimerProc(object state)
        {
            if (TimeIsRight())
            {
                if (!processing)
                {
                    processing = true;
                    try
                    {
                        SendReports(false);
                    }
                    catch (Exception e)
                    {
                        AddToLog("Error sending reports: " + e.Message);
                    }
                    finally
                    {
                        processing = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the thread StartTimer creates. It starts the timer, blocks until StopTimer sets
        /// doneEvent, and then disposes the timer in finally.
        /// </summary>
        private void ThreadProc(object state)
        {
            AutoResetEvent autoEvent = (AutoResetEvent)state;

            var dueTime = 60000 * interval;
            var interv = 60000 * interval;

            timer = new Timer(TimerProc, autoEvent, dueTime, interv);
            try
            {
                autoEvent.WaitOne(-1, false);
            }
            finally
            {
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Must run before StopTimer, which uses the doneEvent and thread created here.
        /// </summary>
        public void StartTimer()
        {
            doneEvent = new AutoResetEvent(false);
            thread = new Thread(ThreadProc);
            thread.Start(doneEvent);
            AddToLog("DMARC reporting timer started.");
            Running = true;

        }

        /// <summary>
        /// First runs one TimerProc on the calling thread, which sends only inside the midnight
        /// window. It then signals the worker thread and waits until that thread has disposed the
        /// timer.
        /// </summary>
        public void StopTimer()
        {
            TimerProc(null);
            doneEvent.Set();
            thread.Join();
            thread = null;
            AddToLog("DMARC reporting timer stopped.");
            Running = false;

        }

    }
}
