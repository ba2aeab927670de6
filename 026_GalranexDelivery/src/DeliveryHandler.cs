/*
 * Delivers one queued outbound message, identified by its queue record number, and settles what
 * happens to it in the queue. Deliver or DeliverAsync loads the item, flags it as processing, and
 * routes it to one of three places: local mailboxes when its domain belongs to a local domain
 * group, a mailbag relay, or remote hosts reached through a smart server or the domain's MX
 * exchangers. SendMailUsingServer and its async twin drive one shared SmtpClient and report
 * whether the item is settled. Failures end in TryLater, which reschedules the item or, once its
 * attempts run out, bounces it through BounceMessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Galranex.AbstractServices;
using Galranex.Internet;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.Db;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;
using System.Threading;

namespace Galranex.Delivery
{
    /// <summary>
    /// Handles a single queue record (RecNo) for one delivery attempt. Its state (history, Success,
    /// the SmtpClient) lasts only for that attempt. Create one instance per attempt and call
    /// Deliver or DeliverAsync once. Cancel forwards to the SMTP client to stop its session.
    /// </summary>
    public class DeliveryHandler
    {
        /// <summary>
        /// Serves only as the six-digit tag in log lines and as the id passed to each
        /// LocalDeliveryHandler this class creates.
        /// </summary>
        private readonly int id = 0;
        private readonly LogDeliveryDelegate onLogCommands;
        public int RecNo { get; } = -1;
        private readonly IServerSettings serverSettings = null;
        private readonly IServerOptions serverOptions = null;
        private readonly ITpOptions tpOptions = null;
        private readonly Galranex.Imap.ImapServer imapServer = null;
        private readonly Galranex.Imap.ImapServer secureImapServer = null;
        /// <summary>
        /// Collects every line logged during this attempt. TryLater stores it with the queue item's
        /// history, and BounceMessage quotes it in the report sent back to the sender.
        /// </summary>
        private readonly StringBuilder history = new StringBuilder();
        public DateTime StartDateTime { get; } = DateTime.Now;
        /// <summary>
        /// Set true as soon as a server has accepted the message, or imitation mode has finished.
        /// This happens before rejected recipients are examined, so it stays true even when some
        /// recipients are bounced afterwards.
        /// </summary>
        public bool Success { get; private set; } = false;
        /// <summary>
        /// Loaded once in the constructor from the database. Its Always/Hover settings are read by
        /// GetUseRelayService.
        /// </summary>
        private readonly RelayService relayService = new RelayService();
        private readonly BounceMessages bounceMessages = null;
        /// <summary>
        /// One client is reused for every exchanger tried during this attempt. SendMailUsingServer
        /// reassigns host, port, TLS switches and bind address on each call, so settings from an
        /// earlier exchanger are overwritten.
        /// </summary>
        private readonly SmtpClient smtp = new SmtpClient();
        private readonly SmartServer smartServer;
        /// <summary>
        /// True when x-smartserver.txt exists in the program folder. It enables per-message smart
        /// server profiles and makes the smart server settings reload on every check instead of
        /// once.
        /// </summary>
        private readonly bool advancedSmartServers = false;

        private void AddToLog(string msg)
        {
            // Prefixes each message with the handler id padded to six digits and the current time
            // in the configured format. For example, id 42 yields "[DLVR 000042 <time>] msg".
            var item = $"[DLVR {id,6:d6} {DateTime.Now.ToString(serverOptions.LogDateTimeFormat)}] {msg}";
            if (history != null)
                history.AppendLine(item);
            // The line always goes into history, but it reaches the external logger only when a
            // delegate was supplied and delivery logging is enabled in the options.
            if (onLogCommands != null && serverOptions.LogDelivery)
            {
                onLogCommands(this, item);
            }
        }

        /// <summary>
        /// All collaborators are injected. Bounce templates, smart server settings and relay
        /// settings are loaded here, so constructing a handler already touches the disk and the
        /// database.
        /// </summary>
        public DeliveryHandler(int id,
                               int recNo,
                               LogDeliveryDelegate onLogCommands,
                               IServerSettings serverSettings,
                               IServerOptions serverOptions,
                               ITpOptions tpOptions,
                               Galranex.Imap.ImapServer imapServer,
                               Galranex.Imap.ImapServer secureImapServer)
        {
            this.id = id;
            RecNo = recNo;
            this.onLogCommands = onLogCommands;
            this.serverSettings = serverSettings;
            this.serverOptions = serverOptions;
            this.tpOptions = tpOptions;
            this.imapServer = imapServer;
            this.secureImapServer = secureImapServer;
            // Bounce templates are loaded once per handler and reused by every bounce, warning and
            // success notice built during the attempt.
            bounceMessages = new BounceMessages(serverSettings);
            bounceMessages.Load();
            advancedSmartServers = File.Exists(serverSettings.ProgramPath + "x-smartserver.txt");
            // Blocks on the asynchronous factory with .Result, so the constructor does not return
            // until the smart server object exists.
            smartServer = SmartServer.CreateSmartServerAsync(serverSettings.ConnectionString).Result;
            // In normal mode the settings load once here. In advanced mode GetUseSmartServer
            // reloads them on each call instead, so this load is skipped.
            if (!advancedSmartServers) smartServer.LoadAsync().Wait(); else AddToLog("+++Found x-smartserver.txt");
            relayService.Load(serverSettings.ConnectionString);
        }

        public void Deliver()
        {
            // A null result means the record is no longer in the queue, and the method then
            // returns without doing anything.
            RelayItem item = DeliveryQueue.GetRelayItemByRecNo(serverSettings.ConnectionString, RecNo);
            if (item != null)
            {
                // The processing flag is set before delivery, and the finally block clears it even
                // when DeliverItem throws. This way the record is released no matter how the
                // attempt ends.
                DeliveryQueue.SetProcessingFlag(serverSettings.ConnectionString, RecNo);
                try
                {
                    DeliverItem(item);
                }
                finally
                {
                    // Mark the item as non processed
                    DeliveryQueue.ResetProcessingFlag(serverSettings.ConnectionString, RecNo);
                }
            }
        }

        public async Task DeliverAsync()
        {
            // Same flow as Deliver, but awaits the asynchronous delivery chain.
            var item = DeliveryQueue.GetRelayItemByRecNo(serverSettings.ConnectionString, RecNo);
            if (item != null)
            {
                DeliveryQueue.SetProcessingFlag(serverSettings.ConnectionString, RecNo);
                try
                {
                    await DeliverItemAsync(item);
                }
                finally
                {
                    // Mark the item as non processed
                    DeliveryQueue.ResetProcessingFlag(serverSettings.ConnectionString, RecNo);
                }
            }
        }

        #region Main procedures

        /// <summary>
        /// Chooses the delivery route. Mailbag-only mode first, then local domain groups, then the
        /// mailbag domain, then global delivery. Any exception escaping a route is logged and
        /// turned into a TryLater retry.
        /// </summary>
        private async Task DeliverItemAsync(RelayItem item)
        {
            try
            {
                // A program id of 2 switches the server into mailbag-only mode, where only items
                // carrying a mailbag domain are delivered.
                bool isMailbagOnly = StaticObjects.PgmId == 2;

                if (isMailbagOnly)
                {
                    if (item.MailbagDomain != "")
                    {
                        await DeliverMailbagAsync(item);
                    }
                    else
                    {
                        // In mailbag-only mode an item without a mailbag domain is removed from
                        // the queue outright. No bounce is generated.
                        DeliveryQueue.WipeDeliveryItem(serverSettings.ConnectionString, RecNo);
                        AddToLog("This server will deliver only to mailbags");
                    }
                }
                else
                {
                    // A non-empty domain group means the delivery domain is hosted on this server,
                    // so the message is stored locally rather than sent over SMTP.
                    string domainGroup = DomainsAndGroups.GetDomainGroupByDomainName(serverSettings.ConnectionString, item.DeliveryDomain);
                    if (domainGroup != "")
                    {
                        var localDeliveryHandler = new LocalDeliveryHandler(id, serverSettings, serverOptions, imapServer, secureImapServer);
                        // Forwards the local handler's log lines into this handler's history so
                        // they appear in retries and bounces.
                        localDeliveryHandler.OnLogCommands += AddToLogLocal;
                        localDeliveryHandler.DeliverLocally(item, domainGroup, item.IsSpam, item.BoundIpAddress, item.Ret, item.EnvId);
                        // After local delivery the item is finished. With KeepOutboxItems set it
                        // is only marked processed; otherwise it is deleted from the queue.
                        if (serverOptions.KeepOutboxItems)
                            DeliveryQueue.SetProcessedFlag(serverSettings.ConnectionString, RecNo);
                        else
                            DeliveryQueue.WipeDeliveryItem(serverSettings.ConnectionString, RecNo);
                    }
                    else if (item.MailbagDomain != "")
                    {
                        await DeliverMailbagAsync(item);
                    }
                    else
                    {
                        // Neither local nor mailbag: DeliverGloballyAsync chooses between
                        // imitation, smart server, MX exchangers and a relay-denied bounce.
                        await DeliverGloballyAsync(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from any route, including database lookups. The item is
                // rescheduled rather than lost.
                AddToLog("Error processing delivery item: " + ex.Message);
                TryLater();
            }
        }

        /// <summary>
        /// Adapts the local handler's (sender, msg) event signature to AddToLog.
        /// </summary>
        private void AddToLogLocal(object sender, string msg) => AddToLog(msg);

        /// <summary>
        /// Synchronous twin of DeliverItemAsync with the same route order and the same
        /// retry-on-exception rule.
        /// </summary>
        private void DeliverItem(RelayItem item)
        {
            try
            {
                bool isMailbagOnly = StaticObjects.PgmId == 2;

                if (isMailbagOnly)
                {
                    if (item.MailbagDomain != "")
                        DeliverMailbag(item);
                    else
                    {
                        DeliveryQueue.WipeDeliveryItem(serverSettings.ConnectionString, RecNo);
                        AddToLog("This server will deliver only to mailbags");
                    }
                }
                else
                {
                    string domainGroup = DomainsAndGroups.GetDomainGroupByDomainName(serverSettings.ConnectionString, item.DeliveryDomain);
                    if (domainGroup != "")
                    {
                        LocalDeliveryHandler localDeliveryHandler = new LocalDeliveryHandler(id, serverSettings, serverOptions, imapServer, secureImapServer);
                        localDeliveryHandler.OnLogCommands += AddToLogLocal;
                        localDeliveryHandler.DeliverLocally(item, domainGroup, item.IsSpam, item.BoundIpAddress, item.Ret, item.EnvId);
                        if (serverOptions.KeepOutboxItems)
                            DeliveryQueue.SetProcessedFlag(serverSettings.ConnectionString, RecNo);
                        else
                            DeliveryQueue.WipeDeliveryItem(serverSettings.ConnectionString, RecNo);
                    }
                    else if (item.MailbagDomain != "")
                    {
                        DeliverMailbag(item);
                    }
                    else
                    {
                        DeliverGlobally(item);
                    }
                }
            }
            catch (Exception ex)
            {
                AddToLog("Error processing delivery item: " + ex.Message);
                TryLater();
            }
        }

        #region Mailbag

        /// <summary>
        /// Relays the item to the server named in the mailbag record for the mailbag domain,
        /// authenticating only if MailbagAuth.xml has an entry for that domain.
        /// </summary>
        private void DeliverMailbag(RelayItem item)
        {
            AddToLog("Delivering item " + RecNo + " to mailbag " + item.MailbagDomain);
            MailbagRecord rec = Mailbags.GetMailbagRecord(serverSettings.ConnectionString, item.MailbagDomain);
            AuthInfo authInfo = null;
            // A null result means no credentials are configured, and the session then proceeds
            // without SMTP AUTH.
            MailbagAuthRec mrec = GetMailbagAuthRec(item.MailbagDomain);
            if (mrec != null)
            {
                authInfo = new AuthInfo(mrec.UserName, mrec.Password);
                AddToLog("While delivering mail to mailbag " + item.MailbagDomain + ", will authenticate as " + mrec.UserName);
            }
            // Passes lastExchanger = true because there is only this one server. A failure
            // therefore bounces or reschedules the item instead of returning false for a next
            // exchanger.
            SendMailUsingServer(item.DeliveryDomain, rec.RelayServer, rec.RelayPort, item.FromAddress, item.Recipients, item.Data, item.BoundIpAddress, true, authInfo, item.Ret, item.EnvId);
        }

        /// <summary>
        /// Asynchronous twin of DeliverMailbag.
        /// </summary>
        private async Task DeliverMailbagAsync(RelayItem item)
        {
            AddToLog("Delivering item " + RecNo + " to mailbag " + item.MailbagDomain);
            MailbagRecord rec = Mailbags.GetMailbagRecord(serverSettings.ConnectionString, item.MailbagDomain);
            AuthInfo authInfo = null;
            MailbagAuthRec mrec = GetMailbagAuthRec(item.MailbagDomain);
            if (mrec != null)
            {
                authInfo = new AuthInfo(mrec.UserName, mrec.Password);
                AddToLog("While delivering mail to mailbag " + item.MailbagDomain + ", will authenticate as " + mrec.UserName);
            }
            await SendMailUsingServerAsync(item.DeliveryDomain, rec.RelayServer, rec.RelayPort, item.FromAddress,
                item.Recipients, item.Data, item.BoundIpAddress, true, authInfo, item.Ret, item.EnvId);
        }

        /// <summary>
        /// Reads MailbagAuth.xml from the program folder on every call. A missing file returns
        /// null, as does a domain with no matching record (if GetMailbagAuthRec returns null for
        /// it).
        /// </summary>
        private MailbagAuthRec GetMailbagAuthRec(string mailbagDomain)
        {
            var path = serverSettings.ProgramPath + "MailbagAuth.xml";
            if (File.Exists(path))
            {
                var records = new MailbagAuthRecs();
                records.Load(path);
                return records.GetMailbagAuthRec(mailbagDomain);
            }
            return null;
        }

        #endregion

        #region Smart Server

        /// <summary>
        /// Returns true when every domain must go through the smart server, or when "Hover" mode is
        /// on and the domain appears in the configured list. In advanced mode the settings are
        /// reloaded first so edits take effect per message.
        /// </summary>
        private bool GetUseSmartServer(string domain)
        {
            if (advancedSmartServers) smartServer.LoadAsync().Wait();
            if (smartServer.AlwaysSmartServer)
                return true;
            if (smartServer.HoverSmartServer)
            {
                // The domain list is split on CRLF with empty lines dropped. Each entry and the
                // domain are trimmed and compared case-insensitively. For example, a list
                // "a.com\r\n B.com " matches the domain "b.com".
                var arDomains = smartServer.SmartServerDomains.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string dom in arDomains)
                {
                    if (string.Compare(dom.Trim(), domain.Trim(), true) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region Relay Service

        /// <summary>
        /// Same rule as GetUseSmartServer, applied to the relay service settings: Always wins,
        /// otherwise the domain must appear in the CRLF-separated list, compared trimmed and
        /// case-insensitively.
        /// </summary>
        private bool GetUseRelayService(string domain)
        {
            if (relayService.AlwaysRelayService)
                return true;
            if (relayService.HoverRelayService)
            {
                var domains = relayService.RelayServiceDomains.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string dom in domains)
                {
                    if (string.Compare(dom.Trim(), domain.Trim(), true) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region Delivery Methods

        /// <summary>
        /// Sends through the default smart server chosen by GetSmartServer, as the single and
        /// therefore last server for this item.
        /// </summary>
        private void DeliverUsingSmartServer(RelayItem item)
        {
            var rec = GetSmartServer();
            AddToLog(string.Format("Delivering using smart server {0}:{1}", rec.Host, rec.Port));
            AuthInfo authInfo = null;
            // An empty user name means the smart server is used without authentication.
            if (rec.UserName != "")
            {
                authInfo = new AuthInfo(rec.UserName, rec.Password);
            }
            SendMailUsingServer(item.DeliveryDomain, rec.Host, rec.Port, item.FromAddress, item.Recipients, item.Data, item.BoundIpAddress, true, authInfo, item.Ret, item.EnvId);
        }

        /// <summary>
        /// Asynchronous twin of DeliverUsingSmartServer.
        /// </summary>
        private async Task DeliverUsingSmartServerAsync(RelayItem item)
        {
            var rec = GetSmartServer();
            AddToLog(string.Format("Delivering using smart server {0}:{1}", rec.Host, rec.Port));
            AuthInfo authInfo = null;
            if (rec.UserName != "")
            {
                authInfo = new AuthInfo(rec.UserName, rec.Password);
            }
            await SendMailUsingServerAsync(item.DeliveryDomain, rec.Host, rec.Port, item.FromAddress, item.Recipients,
                item.Data, item.BoundIpAddress, true, authInfo, item.Ret, item.EnvId);
        }

        /// <summary>
        /// Overload used when the host, port and credentials were already resolved, as
        /// DeliverUsingSpecialSmartServer does from a named profile.
        /// </summary>
        private void DeliverUsingSmartServer(RelayItem item, string host, int port, string userName, string password)
        {
            AddToLog(string.Format("Delivering using smart server {0}:{1}", host, port));
            AuthInfo authInfo = null;
            if (userName != "")
            {
                authInfo = new AuthInfo(userName, password);
            }
            SendMailUsingServer(item.DeliveryDomain, host, port, item.FromAddress, item.Recipients, item.Data, item.BoundIpAddress, true, authInfo, item.Ret, item.EnvId);
        }

        /// <summary>
        /// Asynchronous twin of the explicit-parameters overload.
        /// </summary>
        private async Task DeliverUsingSmartServerAsync(RelayItem item, string host, int port, string userName, string password)
        {
            AddToLog(string.Format("Delivering using smart server {0}:{1}", host, port));
            AuthInfo authInfo = null;
            if (userName != "")
            {
                authInfo = new AuthInfo(userName, password);
            }
            await SendMailUsingServerAsync(item.DeliveryDomain, host, port, item.FromAddress, item.Recipients,
                item.Data, item.BoundIpAddress, true, authInfo, item.Ret, item.EnvId);
        }

        /// <summary>
        /// Prefers SmartServerRecordList.xml in the program folder, picking one entry at random.
        /// Without that file it reloads the single configured smart server and wraps its settings
        /// in a record.
        /// </summary>
        private SmartServerRecord GetSmartServer()
        {
            var file = serverSettings.ProgramPath + "SmartServerRecordList.xml";
            if (File.Exists(file))
            {
                var list = new SmartServerRecordList();
                list.Load(file);
                return list.GetRandomSmartServerRecord();
            }
            else
            {
                // Reloads the settings so the returned host and credentials reflect the current
                // database values rather than those read at construction.
                smartServer.LoadAsync().Wait();
                return new SmartServerRecord(smartServer.Host, smartServer.Port, smartServer.UserName,
                    smartServer.Password, 1);
            }
        }
        #endregion

        #region Exchangers

        /// <summary>
        /// Queries the configured DNS server for MX records of the domain. When DNS caching is
        /// enabled, the result is written to the cache so later items for the same domain can skip
        /// the lookup.
        /// </summary>
        private List<Galranex.Internet.MXRecord> GetMXRecordsFromDns(string domainName)
        {
            Resolver resolver = new Resolver(serverOptions.CurrentDnsServer);
            List<Galranex.Internet.MXRecord> result = resolver.MXResolveSmart(domainName, 2000);
            if (serverOptions.CacheDnsData)
            {
                AddToLog("Adding records to cache");
                DnsCache.AddMXRecordsToCache(serverSettings.ConnectionString, domainName, result);
            }
            return result;
        }

        /// <summary>
        /// Returns the MX list, or null with errorStr set. permError separates permanent failures,
        /// which the caller bounces, from temporary ones, which it retries. An IP literal skips
        /// DNS, and cached data is used before any query.
        /// </summary>
        private List<Galranex.Internet.MXRecord> GetMXRecords(string domainName, ref bool permError, ref string errorStr)
        {
            permError = false;
            errorStr = "";
            AddToLog("Resolving MX records for domain " + domainName + ". Current DNS server: " + serverOptions.CurrentDnsServer);
            try
            {
                // A literal IP address as the delivery domain is treated as its own exchanger. A
                // one-element list is returned without touching DNS or the cache.
                if (IsIPAddress(domainName))
                {
                    AddToLog("Returning IP address string " + domainName + ".");
                    List<Galranex.Internet.MXRecord> l = new List<Galranex.Internet.MXRecord>();
                    l.Add(new Galranex.Internet.MXRecord(10, domainName, 32000));
                    return l;
                }

                // see if cached
                if (serverOptions.CacheDnsData)
                {
                    // A null result from the cache means a miss, and the lookup continues to DNS.
                    List<Galranex.Internet.MXRecord> l = DnsCache.GetMXRecordsFromCache(serverSettings.ConnectionString, domainName);
                    if (l != null)
                    {
                        AddToLog("Returning cached data for domain " + domainName + ".");
                        return l;
                    }
                }

                // Without a DNS server nothing can be resolved, so the failure is marked permanent
                // rather than retried.
                if (serverOptions.CurrentDnsServer == "")
                {
                    errorStr = "DNS server is not specified, and DNS service usage is disabled. Cannot proceed.";
                    permError = true;
                    return null;
                }

                try
                {
                    return GetMXRecordsFromDns(domainName);
                }
                catch (Exception ex1)
                {
                    // A resolver message containing "does not exist", matched case-insensitively,
                    // is taken as a permanent failure. Any other resolver exception leaves
                    // permError false so the caller retries later.
                    if (ex1.Message.ToLower().Contains("does not exist"))
                    {
                        errorStr = ex1.Message;
                        permError = true;
                        return null;
                    }
                    errorStr = ex1.Message;
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Failures outside the DNS query itself, such as a cache lookup error, are
                // reported as permanent.
                permError = true;
                errorStr = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Resolves the exchangers for the delivery domain and tries them in list order until one
        /// settles the item. A permanent DNS failure bounces the item; a temporary one rotates DNS
        /// servers and schedules a retry.
        /// </summary>
        private void DeliverUsingExchangers(RelayItem item)
        {
            bool permError = false;
            string errorStr = "";
            List<Galranex.Internet.MXRecord> ar = GetMXRecords(item.DeliveryDomain, ref permError, ref errorStr);  // MX Records
            if (ar != null)
            {
                if (ar.Count == 0)
                {
                    AddToLog(String.Format("Domain {0} does not appear to have MX records.  Domain name itself will be assumed as a MX record", item.DeliveryDomain));
                    // With an empty MX list, the domain name itself is tried as the only
                    // exchanger.
                    ar.Add(new Galranex.Internet.MXRecord(10, item.DeliveryDomain, 1234));
                }
                else
                    AddToLog(String.Format("Retrieved {0} MX records for domain {1}", ar.Count, item.DeliveryDomain));

                bool finished = false;
                int i = 0;
                // Walks the list until SendMailUsingServer returns true. For example, with three
                // records where the first host does not resolve (false) and the second accepts
                // (true), the third is never tried. The last index is flagged so its failure
                // bounces or retries instead of returning false.
                while (!finished && i < ar.Count)
                {
                    var exchanger = ar[i];
                    // Remote exchangers are always contacted on port 25 and without
                    // authentication.
                    finished = SendMailUsingServer(item.DeliveryDomain, exchanger.Exchanger, 25, item.FromAddress, item.Recipients, item.Data, item.BoundIpAddress, i == ar.Count - 1, null, item.Ret, item.EnvId);
                    if (!finished)
                        i += 1;
                }
            }
            else if (permError)
            {
                // Permanent DNS failure: the DNS error template is filled in for all recipients
                // and bounced, with the resolver's message included as detail.
                string boundIpAddress = item.BoundIpAddress;
                string msg = bounceMessages.FindBodyByTheme(BounceMessageTheme.DnsError);
                AddToLog("Permanent DNS error " + errorStr + ". Will bounce back.");
                msg = PreProcessBounce(msg, null, "", "Permanent DNS error: " + errorStr, false);
                BounceMessage(false, false, msg, true, boundIpAddress, "5.0.0", "DNS error", item.Recipients);
            }
            else
            {
                AddToLog("Error retrieving MX records. Will try later.");
                // Rotation happens only when more than one DNS server is configured as a
                // comma-separated list, so the next attempt may query a different server.
                if (serverOptions.DnsServers.Contains(","))
                {
                    AddToLog("Rotating DNS");
                    serverOptions.RotateDns(serverSettings.ConnectionString);
                }
                TryLater();
            }
        }

        /// <summary>
        /// Asynchronous twin of DeliverUsingExchangers with identical list handling, ordering and
        /// error branches.
        /// </summary>
        private async Task DeliverUsingExchangersAsync(RelayItem item)
        {
            bool permError = false;
            string errorStr = "";
            List<Galranex.Internet.MXRecord> mxList = GetMXRecords(item.DeliveryDomain, ref permError, ref errorStr);
            if (mxList != null)
            {
                if (mxList.Count == 0)
                {
                    AddToLog(String.Format("Domain {0} does not appear to have MX records.  Domain name itself will be assumed as a MX record",
                        item.DeliveryDomain));
                    mxList.Add(new Galranex.Internet.MXRecord(10, item.DeliveryDomain, 1234));
                }
                else
                    AddToLog($"Retrieved {mxList.Count} MX records for domain {item.DeliveryDomain}");

                bool finished = false;
                int i = 0;
                while (!finished && i < mxList.Count)
                {
                    var mxRecord = mxList[i];
                    finished = await SendMailUsingServerAsync(item.DeliveryDomain, mxRecord.Exchanger, 25, item.FromAddress, item.Recipients, item.Data,
                        item.BoundIpAddress, i == mxList.Count - 1, null, item.Ret, item.EnvId);
                    if (!finished)
                        i++;
                }
            }
            else if (permError)
            {
                string boundIpAddress = item.BoundIpAddress;
                string msg = bounceMessages.FindBodyByTheme(BounceMessageTheme.DnsError);
                AddToLog("Permanent DNS error " + errorStr + ". Will bounce back.");
                msg = PreProcessBounce(msg, null, "", "Permanent DNS error: " + errorStr, false);
                BounceMessage(false, false, msg, true, boundIpAddress, "5.0.0", "DNS error", item.Recipients);
            }
            else
            {
                AddToLog("Error retrieving MX records. Will try later.");
                if (serverOptions.DnsServers.Contains(","))
                {
                    AddToLog("Rotating DNS");
                    serverOptions.RotateDns(serverSettings.ConnectionString);
                }
                TryLater();
            }
        }

        #region Testing

        /// <summary>
        /// Imitation mode for testing is switched on by the presence of dummydelivery.txt in the
        /// program folder.
        /// </summary>
        private bool OldDummyDelivery()
        {
            return File.Exists(Path.Combine(serverSettings.ProgramPath, "dummydelivery.txt"));
        }

        /// <summary>
        /// Appends the record number to a fixed log file, one line per imitated delivery.
        /// </summary>
        private void AddDummyDelivery(int recNo)
        {
            using (StreamWriter s = new StreamWriter("c:\\temp\\_DummyDelivery.txt", true))
            {
                s.WriteLine(recNo.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Decision order for remote delivery. First imitation mode, then whether remote delivery
        /// is allowed, then a per-message special smart server, then the general smart server rule,
        /// and finally the MX exchangers. When remote delivery is not allowed, the item is bounced
        /// as relay-denied.
        /// </summary>
        private void DeliverGlobally(RelayItem item)
        {
            if (OldDummyDelivery())
            {
                // just imitation!!
                int sleepTime = GetSleepTime();
                AddToLog($"Imitating delivery. RecNo={RecNo}, Holding for {sleepTime} ms...");
                // Blocks the calling thread for 1 to 8 seconds (see GetSleepTime) to mimic the
                // time a real delivery takes.
                System.Threading.Thread.Sleep(sleepTime);
                AddToLog("Delivery imitation ended. RecNo=" + RecNo);
                AddDummyDelivery(RecNo);
                if (tpOptions.Use)
                {
                    ProcessThinkPuddle(item);
                }
                // Imitated deliveries are finished like real ones: marked processed or deleted
                // according to KeepOutboxItems.
                if (serverOptions.KeepOutboxItems)
                    DeliveryQueue.SetProcessedFlag(serverSettings.ConnectionString, RecNo);
                else
                    DeliveryQueue.WipeDeliveryItem(serverSettings.ConnectionString, RecNo);
                AddToLog("Delivery item has been deleted. RecNo=" + RecNo);
            }
            else if (serverOptions.AllowRemoteDelivery || XMediaActive())
            {
                // Remote delivery is permitted when the option allows it or when XMedia.x exists
                // in the program folder.
                AddToLog("Delivering item " + RecNo);
                string specSmartServer = "";
                // Only in advanced mode is the message's first header line checked for a named
                // smart server profile.
                if (advancedSmartServers)
                {
                    AddToLog("+++Get special server profile name");
                    specSmartServer = GetSpecSmartServerProfileName(item);
                    AddToLog("+++Special server profile name: " + specSmartServer);
                }
                if (!string.IsNullOrEmpty(specSmartServer))
                {
                    DeliverUsingSpecialSmartServer(item, specSmartServer);
                }
                else
                {
                    // Without a special profile, the smart server is used when GetUseSmartServer
                    // says so; otherwise the domain's MX exchangers are used.
                    if (GetUseSmartServer(item.DeliveryDomain))
                    {
                        DeliverUsingSmartServer(item);
                    }
                    else
                    {
                        DeliverUsingExchangers(item);
                    }
                }
            }
            else
            {
                // Remote delivery is not permitted. All recipients are listed in the relay-denied
                // template and bounced with status 5.0.0.
                string msg = bounceMessages.FindBodyByTheme(BounceMessageTheme.RelayPortFROM);
                string toAdd = item.Recipients.GetCommaSeparatedAddresses();
                msg = PreProcessBounce(msg, toAdd, "", "", false);
                BounceMessage(false, false, msg, true, item.BoundIpAddress, "5.0.0", "Relay not allowed", item.Recipients);
            }
        }

        /// <summary>
        /// Asynchronous twin of DeliverGlobally. The imitation branch still uses Thread.Sleep, so
        /// it blocks a thread for the whole pause.
        /// </summary>
        private async Task DeliverGloballyAsync(RelayItem item)
        {
            if (OldDummyDelivery())
            {
                // just imitation!!
                int sleepTime = GetSleepTime();
                AddToLog($"Imitating delivery. RecNo={RecNo}, Holding for {sleepTime} ms...");
                System.Threading.Thread.Sleep(sleepTime);
                AddToLog("Delivery imitation ended. RecNo=" + RecNo);
                AddDummyDelivery(RecNo);

                if (tpOptions.Use)
                {
                    ProcessThinkPuddle(item);
                }
                if (serverOptions.KeepOutboxItems)
                    DeliveryQueue.SetProcessedFlag(serverSettings.ConnectionString, RecNo);
                else
                    DeliveryQueue.WipeDeliveryItem(serverSettings.ConnectionString, RecNo);
                AddToLog("Delivery item has been deleted. RecNo=" + RecNo);
            }
            else if (serverOptions.AllowRemoteDelivery || XMediaActive())
            {
                AddToLog("Delivering item " + RecNo);
                string specSmartServer = "";
                if (advancedSmartServers)
                {
                    AddToLog("+++Get special server profile name");
                    specSmartServer = GetSpecSmartServerProfileName(item);
                    AddToLog("+++Special server profile name: " + specSmartServer);
                }
                if (!string.IsNullOrEmpty(specSmartServer))
                {
                    await DeliverUsingSpecialSmartServerAsync(item, specSmartServer);
                }
                else
                {
                    if (GetUseSmartServer(item.DeliveryDomain))
                    {
                        await DeliverUsingSmartServerAsync(item);
                    }
                    else
                    {
                        await DeliverUsingExchangersAsync(item);
                    }
                }
            }
            else
            {
                var bounceMsgBody = bounceMessages.FindBodyByTheme(BounceMessageTheme.RelayPortFROM);
                var toAddress = item.Recipients.GetCommaSeparatedAddresses();
                bounceMsgBody = PreProcessBounce(bounceMsgBody, toAddress, "", "", false);
                BounceMessage(false, false, bounceMsgBody, true, item.BoundIpAddress, "5.0.0", "Relay not allowed", item.Recipients);
            }
        }

        /// <summary>
        /// Looks only at the first header line of the message. When it starts with "x-smartserver:"
        /// in any letter case, the trimmed text after those 14 characters is the profile name;
        /// otherwise an empty string is returned.
        /// </summary>
        private string GetSpecSmartServerProfileName(RelayItem item)
        {
            string headers = StringUtils.GetHeaders(item.Data);
            using (TextReader tr = new StringReader(headers))
            {
                string line = tr.ReadLine();
                // For example, a first line "X-SmartServer: eu1" yields "eu1", while the same
                // header in any later line is not found.
                if (line.ToLower().StartsWith("x-smartserver:")) return line.Substring(14).Trim();
            }
            return "";
        }

        /// <summary>
        /// Looks up host, port and credentials for the named profile in the SmartServer table. If
        /// no row matches, it falls back to the default smart server, then delivers through the
        /// explicit-parameters overload.
        /// </summary>
        private void DeliverUsingSpecialSmartServer(RelayItem item, string specSmartServer)
        {
            AddToLog("+++Retrieving info about \"special\" smart server with ProfileName " + specSmartServer);
            string host = "";
            string userName = "";
            string password = "";
            int port = 25;
            using (IDbConnection conn = DbUtils.CreateConnection(serverSettings.ConnectionString))
            {
                conn.Open();
                // The profile name comes from the message header and is passed as a query
                // parameter, not spliced into the SQL text.
                string cmd = @"SELECT Host,Port,UserName,Password FROM SmartServer WHERE ProfileName=@ProfileName";
                IDbCommand c = DbUtils.CreateCommand(cmd, conn);
                DbUtils.AddParameter(c, "@ProfileName", specSmartServer);
                IDataReader dr = c.ExecuteReader();
                try
                {
                    if (dr.Read())
                    {
                        host = dr["Host"].ToString().Trim();
                        port = Convert.ToInt32(dr["Port"]);
                        userName = dr["UserName"].ToString().Trim();
                        password = dr["Password"].ToString().Trim();
                        // A stored password starting with "_clear_" has those seven characters
                        // removed and the rest trimmed. Any other value is used as read.
                        if (password.StartsWith("_clear_")) password = password.Substring(7).Trim();
                        AddToLog(string.Format("+++Found profile Host={0}, Port={1}, UserName={2}", host, port, userName));
                    }
                    else
                    {
                        // An unknown profile name does not fail the delivery. The default smart
                        // server from GetSmartServer is used instead.
                        AddToLog("+++Profile was not found.  Will use default smart server");
                        var rec = GetSmartServer();
                        host = rec.Host;
                        port = rec.Port;
                        userName = rec.UserName;
                        password = rec.Password;
                    }
                }
                finally
                {
                    // The reader is closed in finally so the connection can be disposed cleanly
                    // even if reading a column throws.
                    dr.Close();
                }
            }
            AddToLog(string.Format("+++Using server {0}:{1}", host, port));
            DeliverUsingSmartServer(item, host, port, userName, password);
        }

        /// <summary>
        /// Asynchronous twin of DeliverUsingSpecialSmartServer. The database lookup itself runs
        /// synchronously.
        /// </summary>
        private async Task DeliverUsingSpecialSmartServerAsync(RelayItem item, string specSmartServer)
        {
            AddToLog("+++Retrieving info about \"special\" smart server with ProfileName " + specSmartServer);
            string host = "";
            string userName = "";
            string password = "";
            int port = 25;
            using (IDbConnection conn = DbUtils.CreateConnection(serverSettings.ConnectionString))
            {
                conn.Open();
                string cmd = @"SELECT Host,Port,UserName,Password FROM SmartServer WHERE ProfileName=@ProfileName";
                IDbCommand c = DbUtils.CreateCommand(cmd, conn);
                DbUtils.AddParameter(c, "@ProfileName", specSmartServer);
                IDataReader dr = c.ExecuteReader();
                try
                {
                    if (dr.Read())
                    {
                        host = dr["Host"].ToString().Trim();
                        port = Convert.ToInt32(dr["Port"]);
                        userName = dr["UserName"].ToString().Trim();
                        password = dr["Password"].ToString().Trim();
                        if (password.StartsWith("_clear_")) password = password.Substring(7).Trim();
                        AddToLog(string.Format("+++Found profile Host={0}, Port={1}, UserName={2}", host, port, userName));
                    }
                    else
                    {
                        AddToLog("+++Profile was not found.  Will use default smart server");
                        var smartServerRecord = GetSmartServer();
                        host = smartServerRecord.Host;
                        port = smartServerRecord.Port;
                        userName = smartServerRecord.UserName;
                        password = smartServerRecord.Password;
                    }
                }
                finally
                {
                    dr.Close();
                }
            }
            AddToLog(string.Format("+++Using server {0}:{1}", host, port));
            await DeliverUsingSmartServerAsync(item, host, port, userName, password);
        }

        #endregion

        #endregion

        /// <summary>
        /// Checks only whether XMedia.x exists in the program folder. DeliverGlobally treats its
        /// presence as permission for remote delivery.
        /// </summary>
        private bool XMediaActive()
        {
            return File.Exists(Path.Combine(serverSettings.ProgramPath, "XMedia.x"));
        }

        /// <summary>
        /// Returns a pause between 1000 and 7999 ms. Next(7000) gives 0–6999, which is then offset
        /// by 1000; for example, a draw of 2500 yields 3500.
        /// </summary>
        private int GetSleepTime()
        {
            Random rnd = new Random();
            int sleepTime = rnd.Next(7000);
            return 1000 + sleepTime;
        }

        /// <summary>
        /// Receives the SMTP client's protocol log events and copies their text into this handler's
        /// log and history.
        /// </summary>
        private void LogEvent(object sender, Galranex.Internet.ClientBase.LogEventArgs e)
        {
            AddToLog(e.data);
        }

        /// <summary>
        /// Returns the IPv4 wildcard address. GenerateReportPart uses it as the reporting address
        /// when the item records no bound address.
        /// </summary>
        private IPAddress GetBindAddress()
        {
            return IPAddress.Any;
        }

        /// <summary>
        /// Parses the given address, returning the wildcard of the requested family for the literal
        /// "Any Available" or for text that does not parse. For example, ("bad", true) gives
        /// IPv6Any.
        /// </summary>
        private IPAddress GetIpAddress(string ipAddress, bool ipv6)
        {
            IPAddress result = null;

            if (ipv6)
                result = IPAddress.IPv6Any;
            else
                result = IPAddress.Any;

            try
            {
                if (ipAddress == "Any Available")
                    return result;

                return IPAddress.Parse(ipAddress);
            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// True when the text parses as an IPv4 or IPv6 address. It is used to decide whether a
        /// configured outgoing address is worth applying.
        /// </summary>
        private bool ValidIpAddress(string ipAddress)
        {
            return IPAddress.TryParse(ipAddress, out _);
        }

        /// <summary>
        /// Fills the recipient list and sender into a success-notification template. Unlike
        /// PreProcessBounce, it needs no queue lookup.
        /// </summary>
        private string PreProcessSuccessBounce(string template, string toAddress, string fromAddress)
        {
            StringBuilder tmpTemplate = new StringBuilder(template);
            tmpTemplate.Replace("##recipients##", toAddress);
            tmpTemplate.Replace("##sender##", fromAddress);
            return tmpTemplate.ToString();
        }

        /// <summary>
        /// Fills a bounce template from the queue item's current data. Recipients default to the
        /// item's full list, one per line, when toAddress is null. Warnings also receive the
        /// remaining-attempts figure.
        /// </summary>
        private string PreProcessBounce(string template, string toAddress, string host, string moreInfo, bool isWarning)
        {
            RelayItem item = DeliveryQueue.GetRelayItemByRecNo(serverSettings.ConnectionString, RecNo);
            StringBuilder tmpTemplate = new StringBuilder(template);
            if (toAddress == null)
                toAddress = item.Recipients.GetCommaSeparatedAddresses().Replace(",", "\r\n");
            tmpTemplate.Replace("##recipients##", toAddress);
            tmpTemplate.Replace("##sender##", item.FromAddress);
            tmpTemplate.Replace("##host##", host);
            tmpTemplate.Replace("##moreinfo##", moreInfo);
            if (isWarning)
            {
                tmpTemplate.Replace("##attempts##", item.Attempts.ToString());
                // The remaining count is derived from the options alone. For example, 10 attempts
                // with warnings after 3 yields 7, whatever the item's current attempt number.
                var remaining = serverOptions.DeliveryAttempts - serverOptions.DeliveryWarningsAfter;
                tmpTemplate.Replace("##rem_attempts##", remaining.ToString());
            }
            else
                tmpTemplate.Replace("##attempts##", item.Attempts.ToString());
            return tmpTemplate.ToString();
        }

        /// <summary>
        /// Stops the shared SMTP client, which is the same client used by every exchanger tried
        /// during this attempt.
        /// </summary>
        public void Cancel()
        {
            smtp.Cancel();
        }

        /// <summary>
        /// Sends the item through one server and reports whether the item is settled: true when it
        /// was sent, bounced or rescheduled, false when the caller should try the next exchanger.
        /// False is returned only when lastExchanger is false.
        /// </summary>
        private bool SendMailUsingServer(string domain, string exchanger, int port, string fromAddress, DsnRecipientList recipients, string data,
                                         string boundIpAddress, bool lastExchanger, AuthInfo authInfo, string ret, string envId)
        {
            AddToLog($"Delivering mail to {recipients.Count} recipient(s) at domain {domain} using exchanger {exchanger} {port}");
            try
            {
                // HostExists both checks resolvability and reports whether the host has an IPv6
                // address. That flag decides the local bind address family below.
                if (HostExists(exchanger, out bool IPv6))
                {
                    var rejected = new DsnRecipientList();
                    smtp.Host = exchanger;
                    smtp.Port = port;
                    smtp.LocalHost = serverOptions.LocalHost;
                    smtp.HonorSize = serverOptions.UseSize;
                    smtp.HonorDsn = serverOptions.UseDsn;
                    smtp.HonorPipelining = serverOptions.UsePipelining;
                    smtp.HonorStartTls = serverOptions.UseStartTlsForDelivery;
                    // Every configured client certificate is attached. One stored by serial number
                    // is looked up by that number; otherwise its base64 data is decoded into a
                    // certificate.
                    var certRecs = Certificates.GetClientCertificates(serverSettings.ConnectionString);
                    foreach (CertRec cr in certRecs)
                    {
                        X509Certificate2 cert;
                        if (cr.SerialNumber != "")
                            cert = Security.GetCertificate(cr.SerialNumber);
                        else
                            cert = new X509Certificate2(Convert.FromBase64String(cr.CertData));
                        smtp.ClientCertificates.Add(cert);
                    }
                    smtp.Tls1 = serverOptions.OutTls1;
                    smtp.Tls11 = serverOptions.OutTls11;
                    smtp.Tls12 = serverOptions.OutTls12;
                    smtp.Tls13 = serverOptions.OutTls13;
                    // IPv6 is used only when the exchanger offers it and outgoing IPv6 is enabled
                    // in the options. Otherwise the connection binds as IPv4.
                    if (serverOptions.EnableOutIPv6 == false)
                    {
                        IPv6 = false;
                    }
                    IPAddress ipAddr = IPv6 ? IPAddress.IPv6Any : IPAddress.Any;
                    if (IPv6)
                    {
                        if (ValidIpAddress(serverOptions.OutgoingIpV6))
                        {
                            ipAddr = GetIpAddress(serverOptions.OutgoingIpV6, true);
                        }
                        // A configured outgoing address is used only if it belongs to this
                        // machine. Otherwise the wildcard of the same family is bound so the
                        // connection can still be made.
                        if (!NetUtils.IpAddressBelongsToUs(ipAddr.ToString()))
                        {
                            ipAddr = IPAddress.IPv6Any;
                        }
                        smtp.BindAddress = ipAddr;
                        AddToLog("Using IPv6");
                    }
                    else
                    {
                        if (ValidIpAddress(serverOptions.OutgoingIp))
                        {
                            ipAddr = GetIpAddress(serverOptions.OutgoingIp, false);
                        }
                        if (!NetUtils.IpAddressBelongsToUs(ipAddr.ToString()))
                        {
                            ipAddr = IPAddress.Any;
                        }
                        smtp.BindAddress = ipAddr;
                        AddToLog("Using IPv4");
                    }
                    // DummyDelivery 1 skips the network entirely and just pauses. DummyDelivery 2
                    // logs in and out but skips Send. Both modes then continue as a successful
                    // delivery.
                    if (serverSettings.DummyDelivery == 1)
                    {
                        int sleepTime = GetSleepTime();

                        AddToLog(string.Format("Imitating delivery.  Holding for {0} ms...", sleepTime));
                        System.Threading.Thread.Sleep(sleepTime);

                        AddToLog("Delivery imitation has ended.");
                    }
                    else
                    {
                        // Routes the client's protocol log into this handler's history so SMTP
                        // dialogue appears in retries and bounces.
                        smtp.AddToLog += new SmtpClient.LogEventHandler(LogEvent);
                        if (authInfo != null)
                        {
                            smtp.Auth = authInfo;
                        }
                        smtp.Timeout = serverOptions.SmtpPopTimeout;
                        smtp.DefaultEncoding = Encoding.GetEncoding(serverOptions.DefaultCharSet);

                        try
                        {
                            // The login timeout option is given in seconds and converted to
                            // milliseconds here. For example, 60 becomes 60000.
                            smtp.Login(serverOptions.SmtpLoginTimeout * 1000);
                            try
                            {
                                if (serverSettings.DummyDelivery == 2)
                                {
                                    AddToLog("Will be not doing actual \"Send\"");
                                }
                                else
                                {
                                    // With secure-only delivery, a session that did not end up
                                    // under TLS is refused before any mail is sent. The
                                    // ServerException raised here is caught below and bounced as
                                    // permanent.
                                    if (serverOptions.SecureOnlyDelivery && !smtp.TlsActive)
                                        throw new ServerException("The exchanger " + smtp.Host + " does not support secure connections");
                                    smtp.Send(fromAddress, recipients, data, ref rejected, ret, envId);
                                }
                            }
                            finally
                            {
                                // Logout runs in finally so the session is closed whether Send
                                // succeeded or threw.
                                smtp.Logout();
                            }
                        }
                        catch (Exception ex)
                        {
                            // If STARTTLS was used and the session failed, and secure-only
                            // delivery is off, the client waits 5 seconds and retries the whole
                            // login and send in plain text. In every other case the exception is
                            // rethrown to the handlers below.
                            if (!serverOptions.SecureOnlyDelivery && serverOptions.UseStartTlsForDelivery && smtp.TlsUsed)
                            {
                                AddToLog($"There was a problem using secure connection: {ex.Message}.  Will attempt non-secure in 5 seconds.");
                                System.Threading.Thread.Sleep(5000);
                                // STARTTLS is disabled only for this retry. The next call to this
                                // method sets HonorStartTls again from the options.
                                smtp.HonorStartTls = false;
                                smtp.loginWithoutConnection = false;
                                smtp.Login(serverOptions.SmtpLoginTimeout * 1000);
                                try
                                {
                                    smtp.Send(fromAddress, recipients, data, ref rejected, ret, envId);
                                }
                                finally
                                {
                                    smtp.Logout();
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                    // Counts the message as sent, even if some recipients turn out to have been
                    // rejected.
                    StatsManager.IncrementTotalOut(serverSettings.ConnectionString);
                    AddToLog("Mail has been successfully sent");
                    Success = true;
                    // Recipients whose address carries the six-character temporary-rejection
                    // marker are split off and requeued as a new item. Only the remaining ones are
                    // treated as permanently rejected.
                    if (rejected != null && rejected.Count > 0 && ContainsTempRejected(rejected))
                    {
                        DsnRecipientList tempRejected = new DsnRecipientList();
                        DsnRecipientList realRejected = new DsnRecipientList();
                        foreach (DsnRecipient r in rejected)
                        {
                            if (r.Address.StartsWith("$$%%$$"))
                            {
                                // Removes the six-character marker so the requeued recipient has
                                // its real address again.
                                r.Address = r.Address.Substring(6);
                                tempRejected.Add(r);
                            }
                            else
                                realRejected.Add(r);
                        }
                        AddToLog("Some recipients were temporarily rejected.  Will retry the same exchanger later");
                        // The requeued copy is a separate queue record. The current record is
                        // finished by one of the branches below.
                        CloneAndRetry(tempRejected);
                        rejected = realRejected;
                    }
                    // Permanently rejected recipients are bounced only when this is the last
                    // exchanger. On an earlier exchanger the final branch below finishes the item
                    // instead, and no bounce is sent for them.
                    if (lastExchanger && rejected != null && rejected.Count > 0)
                    {
                        AddToLog("but...  not all recipients were valid.  Will generate a bounce messages...");
                        string msg = bounceMessages.FindBodyByTheme(Galranex.MailServer.Data.BounceMessageTheme.RecipientDoesNotExist);
                        StringBuilder s = new StringBuilder();
                        foreach (DsnRecipient r in rejected)
                            s.AppendLine("   " + r.Address);
                        string moreInfo = "Accounts do not appear to exist on the destination server";
                        msg = PreProcessBounce(msg, s.ToString(), exchanger, moreInfo, false);
                        BounceMessage(false, false, msg, true, boundIpAddress, "5.0.0", "User does not exist", rejected);
                    }
                    else if ((rejected == null || rejected.Count == 0) && recipients.Count > 0 && recipients[0].Notify.ToUpper().Contains("SUCCESS"))
                    {
                        // Reached when nothing was rejected and the first recipient's NOTIFY
                        // includes SUCCESS. BounceMessage then keeps only the recipients that
                        // asked for success reports.
                        AddToLog("Sending success notification");
                        string msg = bounceMessages.FindBodyByTheme(BounceMessageTheme.SuccessNotification);
                        StringBuilder s = new StringBuilder();
                        foreach (DsnRecipient r in recipients)
                            s.AppendLine("   " + r.Address);
                        msg = PreProcessSuccessBounce(msg, s.ToString(), fromAddress);
                        BounceMessage(false, true, msg, false, boundIpAddress, "2.0.0", "Mail relayed", recipients);
                    }
                    else
                    {
                        // Plain success without notifications: the item is marked processed or
                        // deleted according to KeepOutboxItems.
                        if (serverOptions.KeepOutboxItems)
                            DeliveryQueue.SetProcessedFlag(serverSettings.ConnectionString, RecNo);
                        else
                            DeliveryQueue.WipeDeliveryItem(serverSettings.ConnectionString, RecNo);
                    }
                    // True tells the exchanger loop to stop, whether the message was sent, bounced
                    // or requeued.
                    return true;
                }
                else
                {
                    // The host does not resolve. Only on the last exchanger does this become a
                    // permanent bounce; otherwise the loop moves on.
                    AddToLog("Host " + exchanger + " does not appear to exist...");
                    if (lastExchanger)
                    {
                        string msg = bounceMessages.FindBodyByTheme(BounceMessageTheme.ConnectionFailed);
                        AddToLog(string.Format("Fatal error - host {0} does not exist.  Will bounce...", exchanger));
                        string moreInfo = string.Format("Fatal DNS error: exchanger {0} does not exist", exchanger);
                        msg = PreProcessBounce(msg, null, exchanger, moreInfo, false);
                        BounceMessage(false, false, msg, true, boundIpAddress, "5.0.0", "Host does not exist", recipients);
                        return true;
                    }
                    AddToLog("Will try next exchanger");
                    return false;
                }
            }
            catch (ServerException ex)
            {
                string msg = ex.Message;
                // The reply's first character decides the outcome. '5', or a secure-only refusal,
                // is permanent and bounced; '4' reschedules the item even if other exchangers
                // remain; anything else moves to the next exchanger, or retries later when this
                // was the last one.
                if (msg[0] == '5' || msg.Contains("does not support secure"))
                {
                    string message = bounceMessages.FindBodyByTheme(BounceMessageTheme.ConnectionFailed);
                    AddToLog(string.Format("Fatal error {0}", msg));
                    string moreInfo = string.Format("Fatal SMTP error when talking to {0}: {1}", exchanger, msg);
                    message = PreProcessBounce(message, null, exchanger, moreInfo, false);
                    BounceMessage(false, false, message, true, boundIpAddress, "5.0.0", msg, recipients);
                    return true;
                }
                else if (msg[0] == '4')
                {
                    // A temporary reply settles the item for this attempt via TryLater. The same
                    // exchanger list is tried again on the next attempt.
                    AddToLog(string.Format("Temporary error: {0}.  Will try the same exchanger later.", msg));
                    TryLater();
                    return true;
                }
                else
                {
                    AddToLog(string.Format("Temporary error: {0}.", msg));
                    if (lastExchanger)
                    {
                        TryLater();
                        return true;
                    }
                    AddToLog("Will try next exchanger");
                    return false;
                }
            }
            catch (FatalSmtpException ex)
            {
                // A fatal SMTP failure is bounced at once, without trying any remaining
                // exchangers.
                string msg = ex.Message;
                string message = bounceMessages.FindBodyByTheme(BounceMessageTheme.ConnectionFailed);
                AddToLog(string.Format("Fatal error {0}", msg));
                string moreInfo = string.Format("Fatal SMTP error when talking to {0}: {1}", exchanger, msg);
                message = PreProcessBounce(message, null, exchanger, moreInfo, false);
                BounceMessage(false, false, message, true, boundIpAddress, "5.0.0", msg, recipients);
                return true;
            }
            catch (Exception ex)
            {
                // Any other error, such as a connection failure, includes the inner exception's
                // message in the log. On the last exchanger the item is rescheduled; otherwise the
                // next exchanger is tried.
                string msg = ex.Message;
                if (ex.InnerException != null)
                {
                    msg = msg + ". Inner exception: " + ex.InnerException.Message;
                }
                AddToLog(string.Format("ERROR: {0}. {1}", msg, ex.GetType()));
                if (lastExchanger)
                {
                    TryLater();
                    return true;
                }
                AddToLog("Will try next exchanger");
                return false;
            }
        }

        /// <summary>
        /// Asynchronous twin of SendMailUsingServer with the same return contract and error
        /// classification. Imitation uses Task.Delay, and SendAsync returns the rejected list
        /// instead of filling it by reference.
        /// </summary>
        private async Task<bool> SendMailUsingServerAsync(string domain, string exchanger, int port, string fromAddress, DsnRecipientList recipients, string data,
    string boundIpAddress, bool lastExchanger, AuthInfo authInfo, string ret, string envId)
        {
            AddToLog($"Delivering mail to {recipients.Count} recipient(s) at domain {domain} using exchanger {exchanger}, port {port}");
            try
            {
                if (HostExists(exchanger, out bool IPv6))
                {
                    var rejected = new DsnRecipientList();
                    smtp.Host = exchanger;
                    smtp.Port = port;
                    smtp.LocalHost = serverOptions.LocalHost;
                    smtp.HonorSize = serverOptions.UseSize;
                    smtp.HonorDsn = serverOptions.UseDsn;
                    smtp.HonorPipelining = serverOptions.UsePipelining;
                    smtp.HonorStartTls = serverOptions.UseStartTlsForDelivery;
                    var certRecs = Certificates.GetClientCertificates(serverSettings.ConnectionString);
                    foreach (CertRec cr in certRecs)
                    {
                        X509Certificate2 cert;
                        if (cr.SerialNumber != "")
                            cert = Security.GetCertificate(cr.SerialNumber);
                        else
                            cert = new X509Certificate2(Convert.FromBase64String(cr.CertData));
                        smtp.ClientCertificates.Add(cert);
                    }
                    smtp.Tls1 = serverOptions.OutTls1;
                    smtp.Tls11 = serverOptions.OutTls11;
                    smtp.Tls12 = serverOptions.OutTls12;
                    smtp.Tls13 = serverOptions.OutTls13;
                    if (serverOptions.EnableOutIPv6 == false)
                    {
                        IPv6 = false;
                    }
                    IPAddress ipAddr = IPv6 ? IPAddress.IPv6Any : IPAddress.Any;
                    if (IPv6)
                    {
                        if (ValidIpAddress(serverOptions.OutgoingIpV6))
                        {
                            ipAddr = GetIpAddress(serverOptions.OutgoingIpV6, true);
                        }
                        if (!NetUtils.IpAddressBelongsToUs(ipAddr.ToString()))
                        {
                            ipAddr = IPAddress.IPv6Any;
                        }
                        smtp.BindAddress = ipAddr;
                        AddToLog("Using IPv6");
                    }
                    else
                    {
                        if (ValidIpAddress(serverOptions.OutgoingIp))
                        {
                            ipAddr = GetIpAddress(serverOptions.OutgoingIp, false);
                        }
                        if (!NetUtils.IpAddressBelongsToUs(ipAddr.ToString()))
                        {
                            ipAddr = IPAddress.Any;
                        }
                        smtp.BindAddress = ipAddr;
                        AddToLog("Using IPv4");
                    }
                    if (serverSettings.DummyDelivery == 1)
                    {
                        int sleepTime = GetSleepTime();
                        AddToLog($"Imitating delivery.  Holding for {sleepTime} ms...");
                        await Task.Delay(sleepTime);
                        AddToLog("Delivery imitation has ended.");
                    }
                    else
                    {
                        smtp.AddToLog += new SmtpClient.LogEventHandler(LogEvent);
                        if (authInfo != null)
                            smtp.Auth = authInfo;
                        smtp.Timeout = serverOptions.SmtpPopTimeout;
                        smtp.DefaultEncoding = Encoding.GetEncoding(serverOptions.DefaultCharSet);

                        try
                        {
                            smtp.Login(serverOptions.SmtpLoginTimeout * 1000);
                            try
                            {
                                if (serverSettings.DummyDelivery == 2)
                                {
                                    AddToLog("Will be not doing actual \"Send\"");
                                }
                                else
                                {
                                    if (serverOptions.SecureOnlyDelivery && !smtp.TlsActive)
                                        throw new ServerException($"The exchanger {smtp.Host} does not support secure connections");
                                    // The rejected list from SendAsync replaces the empty list
                                    // created above, and the temporary-rejection split below reads
                                    // it.
                                    rejected = await smtp.SendAsync(fromAddress, recipients, data, ret, envId);
                                }
                            }
                            finally
                            {
                                await smtp.LogoutAsync();
                            }
                        }
                        catch (Exception ex)
                        {
                            if (!serverOptions.SecureOnlyDelivery && serverOptions.UseStartTlsForDelivery && smtp.TlsUsed)
                            {
                                AddToLog($"There was a problem using secure connection: {ex.Message}.  Will attempt non-secure in 5 seconds.");
                                // The 5-second pause before the plain-text retry blocks the thread
                                // here as well.
                                Thread.Sleep(5000);
                                smtp.HonorStartTls = false;
                                smtp.loginWithoutConnection = false;
                                smtp.Login(serverOptions.SmtpLoginTimeout * 1000);
                                try
                                {
                                    rejected = await smtp.SendAsync(fromAddress, recipients, data, ret, envId);
                                }
                                finally
                                {
                                    await smtp.LogoutAsync();
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                    StatsManager.IncrementTotalOut(serverSettings.ConnectionString);
                    AddToLog("Mail has been successfully sent");
                    Success = true;
                    if (rejected != null && rejected.Count > 0 && ContainsTempRejected(rejected))
                    {
                        var tempRejected = new DsnRecipientList();
                        var realRejected = new DsnRecipientList();
                        foreach (var r in rejected)
                        {
                            if (r.Address.StartsWith("$$%%$$"))
                            {
                                r.Address = r.Address.Substring(6);
                                tempRejected.Add(r);
                            }
                            else
                            {
                                realRejected.Add(r);
                            }
                        }
                        AddToLog("Some recipients were temporarily rejected.  Will retry the same exchanger later");
                        CloneAndRetry(tempRejected);
                        rejected = realRejected;
                    }
                    if (lastExchanger && rejected != null && rejected.Count > 0)
                    {
                        AddToLog("but...  not all recipients were valid.  Will generate a bounce messages...");
                        var msg = bounceMessages.FindBodyByTheme(BounceMessageTheme.RecipientDoesNotExist);
                        var sb = new StringBuilder();
                        foreach (DsnRecipient r in rejected)
                            sb.AppendLine("   " + r.Address);
                        var moreInfo = "Accounts do not appear to exist on the destination server";
                        msg = PreProcessBounce(msg, sb.ToString(), exchanger, moreInfo, false);
                        BounceMessage(false, false, msg, true, boundIpAddress, "5.0.0", "User does not exist", rejected);
                    }
                    else if ((rejected == null || rejected.Count == 0) && recipients.Count > 0 &&
                        recipients[0].Notify.ToUpper().Contains("SUCCESS"))
                    {
                        AddToLog("Sending success notification");
                        var msg = bounceMessages.FindBodyByTheme(BounceMessageTheme.SuccessNotification);
                        var sb = new StringBuilder();
                        foreach (DsnRecipient r in recipients)
                            sb.AppendLine("   " + r.Address);
                        msg = PreProcessSuccessBounce(msg, sb.ToString(), fromAddress);
                        BounceMessage(false, true, msg, false, boundIpAddress, "2.0.0", "Mail relayed", recipients);
                    }
                    else
                    {
                        // Processed or removed (if "keep" option is disabled) Message itself
                        if (serverOptions.KeepOutboxItems)
                            DeliveryQueue.SetProcessedFlag(serverSettings.ConnectionString, RecNo);
                        else
                            DeliveryQueue.WipeDeliveryItem(serverSettings.ConnectionString, RecNo);

                    }

                    return true;
                }
                else
                {
                    AddToLog("Host " + exchanger + " does not appear to exist...");
                    if (lastExchanger)
                    {
                        string msg = bounceMessages.FindBodyByTheme(BounceMessageTheme.ConnectionFailed);
                        AddToLog($"Fatal error - host {exchanger} does not exist.  Will bounce...");
                        string moreInfo = $"Fatal DNS error: exchanger {exchanger} does not exist";
                        msg = PreProcessBounce(msg, null, exchanger, moreInfo, false);
                        BounceMessage(false, false, msg, true, boundIpAddress, "5.0.0", "Host does not exist", recipients);
                        return true;
                    }
                    AddToLog("Will try next exchanger");
                    return false;
                }
            }
            catch (ServerException ex)
            {
                string msg = ex.Message;
                if (msg[0] == '5' || msg.Contains("does not support secure"))
                {
                    string message = bounceMessages.FindBodyByTheme(BounceMessageTheme.ConnectionFailed);
                    AddToLog($"Fatal error {msg}");
                    string moreInfo = $"Fatal SMTP error when talking to {exchanger}: {msg}";
                    message = PreProcessBounce(message, null, exchanger, moreInfo, false);
                    BounceMessage(false, false, message, true, boundIpAddress, "5.0.0", msg, recipients);
                    return true;
                }
                else if (msg[0] == '4')
                {
                    AddToLog($"Temporary error: {msg}.  Will try the same exchanger later.");
                    TryLater();
                    return true;
                }
                else
                {
                    AddToLog($"Temporary error: {msg}.");
                    if (lastExchanger)
                    {
                        TryLater();
                        return true;
                    }
                    AddToLog("Will try next exchanger");
                    return false;
                }
            }
            catch (FatalSmtpException ex)
            {
                string msg = ex.Message;
                string message = bounceMessages.FindBodyByTheme(BounceMessageTheme.ConnectionFailed);
                AddToLog($"Fatal error {msg}");
                string moreInfo = $"Fatal SMTP error when talking to {exchanger}: {msg}";
                message = PreProcessBounce(message, null, exchanger, moreInfo, false);
                BounceMessage(false, false, message, true, boundIpAddress, "5.0.0", msg, recipients);
                return true;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                if (ex.InnerException != null)
                {
                    msg = msg + ". Inner exception: " + ex.InnerException.Message;
                }
                AddToLog($"ERROR: {msg}. {ex.GetType()}");
                if (lastExchanger)
                {
                    TryLater();
                    return true;
                }
                AddToLog("Will try next exchanger");
                return false;
            }
        }

        /// <summary>
        /// True when any recipient address starts with the six-character temporary-rejection marker
        /// that SendMailUsingServer strips before requeuing.
        /// </summary>
        private bool ContainsTempRejected(DsnRecipientList rejected)
        {
            foreach (DsnRecipient r in rejected)
            {
                if (r.Address.StartsWith("$$%%$$"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when the exchanger is an IP literal or resolves in DNS, and IPv6 is set when the
        /// literal or any resolved address is IPv6. A SocketException from the lookup means the
        /// host does not exist; other exceptions reach the caller's handlers.
        /// </summary>
        private bool HostExists(string exchanger, out bool IPv6)
        {
            IPv6 = false;
            try
            {
                if (IPAddress.TryParse(exchanger, out IPAddress parsed))
                {
                    IPv6 = parsed.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6;
                    return true;
                }

                // For example, a host resolving to one IPv4 and one IPv6 address reports IPv6 =
                // true.
                IPAddress[] ips = Dns.GetHostAddresses(exchanger);
                foreach (IPAddress ip in ips)
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        IPv6 = true;
                        break;
                    }
                }
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }


        /// <summary>
        /// True when the text parses as an IP address. A parse failure is caught and reported as
        /// false.
        /// </summary>
        private bool IsIPAddress(string domain)
        {
            try
            {
                IPAddress.Parse(domain);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Requeues the message for the temporarily rejected recipients only. It re-reads the
        /// current queue item, replaces its recipient list, and appends the result as a new record
        /// with its own id. The current record is left to the caller to finish.
        /// </summary>
        private void CloneAndRetry(DsnRecipientList recipients)
        {
            RelayItem item = DeliveryQueue.GetRelayItemByRecNo(serverSettings.ConnectionString, RecNo);
            AddToLog("Replacing list of recipients with temporary rejected list");
            item.Recipients.Clear();
            foreach (DsnRecipient r in recipients)
                item.Recipients.Add(r);
            var tempId = DeliveryQueue.Append(serverSettings.ConnectionString, serverSettings.ProgramPath, item);
            AddToLog("Appended with delivery ID " + tempId);
        }

        /// <summary>
        /// Reschedules the current record, or bounces it once its attempts are used up. The limits
        /// come from the general options, the bounce-specific attempt count, or the mailbag record,
        /// in that order of precedence.
        /// </summary>
        private void TryLater()
        {
            int interval = serverOptions.DeliveryInterval;
            int increment = serverOptions.DeliveryIntervalIncrement;
            int attempts = serverOptions.DeliveryAttempts;

            RelayItem item = DeliveryQueue.GetRelayItemByRecNo(serverSettings.ConnectionString, RecNo);
            // A bounce item keeps the general interval and increment but uses its own attempt
            // limit.
            if (item.IsBounce)
            {
                attempts = serverOptions.BounceDeliveryAttempts;
            }
            else if (item.MailbagDomain != "")
            {
                // Mailbag items use the mailbag's own attempt count, interval and increment
                // instead of the server options.
                var mailbag = Mailbags.GetMailbagRecord(serverSettings.ConnectionString, item.MailbagDomain);
                attempts = mailbag.NumberOfAttempts;
                interval = mailbag.IntervalBetweenAttempts;
                increment = mailbag.DeliveryIntervalIncrement;
            }
            // While the item's attempt count is below the limit, it is retried. Once the count
            // reaches the limit, it is bounced.
            if (item.Attempts < attempts)
            {
                // A delayed-delivery warning is sent once, on the attempt just before the
                // configured warning threshold. For example, with a threshold of 3 it goes out
                // when the item has made 2 attempts.
                if (item.Attempts == serverOptions.DeliveryWarningsAfter - 1)
                {
                    AddToLog("Attempting to send a warning message");
                    string msg = bounceMessages.FindBodyByTheme(BounceMessageTheme.DelayedDelivery);
                    msg = PreProcessBounce(msg, null, "", "", true);
                    BounceMessage(true, false, msg, true, item.BoundIpAddress, "4.0.0", "Temporary error", item.Recipients);
                }
                ProcessDeliveryDispatcher(item);
                // The wait grows linearly with attempts. For example, interval 30, increment 15
                // and 2 prior attempts give 30 + 2 × 15 = 60 minutes.
                int Minutes = interval + item.Attempts * increment;
                AddToLog($"Will retry after {Minutes} minutes...");
                // The stored history grows by this attempt's log lines plus an end marker, so
                // later bounces can quote every attempt.
                string hist = DeliveryQueue.GetRelayItemHistory(serverSettings.ConnectionString, RecNo);
                StringBuilder s = new StringBuilder(hist);
                s.AppendLine(history.ToString());
                s.AppendLine("===== End of Attempt");
                DeliveryQueue.TryLater(serverSettings.ConnectionString, RecNo, Minutes, s.ToString());
                AddToLog("Reappended to the queue...");
            }
            else
            {
                // Out of attempts: a delivery-failed bounce covering all recipients is sent. The
                // status code here is 4.0.0, not 5.0.0.
                AddToLog("Number of allowed attempts exceeded.  Will bounce");
                string msg = bounceMessages.FindBodyByTheme(BounceMessageTheme.DeliveryFailed);
                msg = PreProcessBounce(msg, null, "", "", false);
                BounceMessage(false, false, msg, true, item.BoundIpAddress, "4.0.0", "Number of delivery attempts exceeded", item.Recipients);
            }
        }

        private void ProcessDeliveryDispatcher(RelayItem item)
        {
        }

        /// <summary>
        /// Drops recipients whose NOTIFY contains NEVER, compared case-insensitively. Those senders
        /// asked for no delivery reports about them.
        /// </summary>
        private DsnRecipientList DoNotRequireNever(DsnRecipientList recipients)
        {
            DsnRecipientList result = new DsnRecipientList();
            foreach (DsnRecipient r in recipients)
            {
                if (!r.Notify.ToUpper().Contains("NEVER"))
                    result.Add(r);
            }
            return result;
        }

        /// <summary>
        /// Keeps recipients that requested DELAY reports or gave no NOTIFY value at all.
        /// </summary>
        private DsnRecipientList RequireWarning(DsnRecipientList recipients)
        {
            DsnRecipientList ret = new DsnRecipientList();
            foreach (DsnRecipient r in recipients)
                if (r.Notify == "" || r.Notify.ToUpper().Contains("DELAY"))
                    ret.Add(r);
            return ret;
        }

        /// <summary>
        /// Keeps only recipients whose NOTIFY explicitly contains SUCCESS, compared
        /// case-insensitively. An empty value does not qualify.
        /// </summary>
        private DsnRecipientList RequireSuccess(DsnRecipientList recipients)
        {
            DsnRecipientList ret = new DsnRecipientList();
            foreach (DsnRecipient r in recipients)
                if (r.Notify.ToUpper().Contains("SUCCESS"))
                    ret.Add(r);
            return ret;
        }

        /// <summary>
        /// Builds and dispatches a failure bounce, delay warning or success report to the original
        /// sender. It also decides whether the current record is finished: warnings leave it queued
        /// for further attempts, while failures and successes finish it in most branches. Errors
        /// are logged and not rethrown.
        /// </summary>
        private void BounceMessage(bool isWarning, bool isSuccess, string msg, bool includeHistory, string boundIpAddress, string smtpCode, string statusString, DsnRecipientList rejectedRecipients)
        {
            // Only final failures go to the external record. Warnings and success notices do not.
            if (isWarning == false && isSuccess == false)   // not warning and not success
                ProcessThinkPuddle(RecNo);
            try
            {
                // Recipients that asked for no reports are removed first. If none remain, no
                // message is produced, and the item is finished unless this is only a warning.
                rejectedRecipients = DoNotRequireNever(rejectedRecipients);
                if (rejectedRecipients.Count == 0)
                {
                    AddToLog("Bounce will be not generated, because sender requested NOT to send bounces if delivery to specified");
                    AddToLog("recipient(s) fails (Includes cases, when original message itself was a bounce...)");
                    if (isWarning)
                        return;
                    if (serverOptions.KeepOutboxItems)
                        DeliveryQueue.SetProcessedFlag(serverSettings.ConnectionString, RecNo);
                    else
                        DeliveryQueue.WipeDeliveryItem(serverSettings.ConnectionString, RecNo);
                    return;
                }
                // Warnings go only to recipients that asked for DELAY or gave no preference.
                // Returning here leaves the item queued because TryLater is still rescheduling it.
                if (isWarning)
                {
                    rejectedRecipients = RequireWarning(rejectedRecipients);
                    if (rejectedRecipients.Count == 0)
                    {
                        AddToLog("Warning message will be not generated, because sender requested do not send warnings about specified recipients");
                        return;
                    }
                }
                if (isSuccess)
                {
                    // Success reports go only to recipients that asked for SUCCESS. Without any,
                    // the delivered item is finished without a report.
                    rejectedRecipients = RequireSuccess(rejectedRecipients);
                    if (rejectedRecipients.Count == 0)
                    {
                        AddToLog("Success message will be not generated, because sender did not request success notifications for specified recipients");
                        if (serverOptions.KeepOutboxItems)
                            DeliveryQueue.SetProcessedFlag(serverSettings.ConnectionString, RecNo);
                        else
                            DeliveryQueue.WipeDeliveryItem(serverSettings.ConnectionString, RecNo);
                        return;
                    }
                }
                RelayItem item = DeliveryQueue.GetRelayItemByRecNo(serverSettings.ConnectionString, RecNo);
                // A failed bounce item is never bounced again; it is dropped, and so is a message
                // whose sender is blank. Both cases avoid sending a report nobody can receive.
                if (item.IsBounce == false)
                {
                    if (item.FromAddress.Trim() == "")
                    {
                        AddToLog("Can not send a bounce, or a warning: address of sender is blank.  Will be dropped...");
                        if (isWarning)
                            return;
                        if (serverOptions.KeepOutboxItems)
                            DeliveryQueue.SetProcessedFlag(serverSettings.ConnectionString, RecNo);
                        else
                            DeliveryQueue.WipeDeliveryItem(serverSettings.ConnectionString, RecNo);
                    }
                    else
                    {
                        // The bounce sender defaults to the server-wide address but is replaced by
                        // the domain group's own address when the bound IP belongs to a group that
                        // defines one.
                        string bounceAddress = serverOptions.BouncesFrom;
                        DomainGroupRecord grRec = DomainsAndGroups.GetDomainGroupByBindAddress(serverSettings.ConnectionString, boundIpAddress);
                        if (grRec != null && grRec.BouncesFrom != "")
                            bounceAddress = grRec.BouncesFrom;
                        if (bounceAddress != "")
                        {
                            if (isWarning)
                            {
                                AddToLog($"Sending a warning to sender using bounce address {bounceAddress}...");
                            }
                            else if (isSuccess)
                            {
                                AddToLog($"Sending a success report to sender using bounce address {bounceAddress}...");
                            }
                            else
                            {
                                AddToLog($"Bouncing to sender using bounce address {bounceAddress}...");
                            }
                            // The report is a multipart/report of type delivery-status with three
                            // parts: readable text, a machine-readable status block, and the
                            // original message.
                            var mm = new MimeMessage();

                            var sb = new StringBuilder();
                            sb.Append(msg);
                            sb.AppendLine();
                            if (isWarning)
                            {
                                mm.Subject = bounceMessages.WarningSubject;
                            }
                            else if (isSuccess)
                            {
                                mm.Subject = bounceMessages.SuccessSubject;
                            }
                            else
                            {
                                mm.Subject = bounceMessages.Subject;
                            }
                            if (includeHistory)
                            {
                                sb.AppendLine(bounceMessages.HistoryFollows);
                                string hist = DeliveryQueue.GetRelayItemHistory(serverSettings.ConnectionString, RecNo);
                                sb.AppendLine(hist);
                                sb.AppendLine(history.ToString());
                            }
                            mm.From.Email = bounceAddress;
                            mm.To.Add(new EmailAddress(item.FromAddress));
                            mm.Content.ContentType = "multipart/report";
                            mm.Content.Headers.SetParameterValue("Content-Type", "report-type", "delivery-status");
                            // The stored encoding number is shifted by one before being cast to
                            // the MIME encoding enum.
                            var mi = new MimeItem()
                            {
                                ContentType = "text/plain",
                                CharSet = bounceMessages.CharSet,
                                ItemEncoding = (MimeEncoding)bounceMessages.Encoding + 1,
                                Text = sb.ToString()
                            };
                            mm.Content.SubItems.Add(mi);
                            // The status part is built by GenerateReportPart, using only the
                            // filtered recipients.
                            mi = new MimeItem()
                            {
                                ContentType = "message/delivery-status",
                                Text = GenerateReportPart(isWarning, isSuccess, boundIpAddress, smtpCode, statusString, rejectedRecipients, item.EnvId)
                            };
                            mm.Content.SubItems.Add(mi);
                            mi = new MimeItem()
                            {
                                ContentType = "message/rfc822"
                            };
                            // The original is attached in full only when it is smaller than the
                            // configured size in MiB. For example, a setting of 2 allows up to 2 ×
                            // 1024 × 1024 = 2,097,152 characters; anything larger is cut down to
                            // its headers.
                            if (item.Data.Length < serverOptions.BounceOriginalSize * 1024 * 1024)
                            {
                                mi.Text = item.Data + "\r\n";
                            }
                            else
                            {
                                mi.Text = StringUtils.GetHeaders(item.Data) + "\r\n";
                            }
                            mm.Content.SubItems.Add(mi);

                            // Set Message-Id header on bounce
                            mm.Headers.Add("Message-Id", StringUtils.GenerateMessageId());
                            // A fresh Date header is added alongside the Message-Id, so the report
                            // is a complete standalone message.
                            mm.Headers.Add("Date", MimeUtils.DateTimeToRfc822DateTime(DateTime.Now));

                            // Where the report goes depends on whether the sender's domain is
                            // hosted here: if so it is stored directly in the local mailbox,
                            // otherwise it is appended to the outbound queue.
                            var domGroup = DomainsAndGroups.GetDomainGroupByDomainName(serverSettings.ConnectionString,
                                StringUtils.PickDomain(item.FromAddress));
                            if (domGroup != "")
                            {
                                AddToLog("Bouncing to local user " + item.FromAddress);
                                var dl = new DeliveryList(new string[] { item.FromAddress });
                                // If the sender address does not yield exactly one local delivery
                                // entry, the method returns without storing the report and without
                                // finishing the current record.
                                if (dl.Count != 1)
                                {
                                    AddToLog("Error creating local bounced delivery item...");
                                    return;
                                }
                                var domainDevItem = dl.Items[0];
                                var localDeliveryHandler = new LocalDeliveryHandler(id, serverSettings,
                                    serverOptions, imapServer, secureImapServer);
                                localDeliveryHandler.OnLogCommands += AddToLogLocal;
                                localDeliveryHandler.DeliverLocally(domainDevItem, bounceAddress, "", mm.ToString()
                                                                    , mm.Subject, "bounce_ip",
                                                                    "bounce", false, "bounce_ip",
                                                                    item.Ret, item.EnvId);
                            }
                            else
                            {
                                // Need to be sent as bounce.
                                AddToLog("Bouncing to remote user " + item.FromAddress);
                                // The queued report's only recipient has NOTIFY set to NEVER, so
                                // if the report itself later fails, DoNotRequireNever removes that
                                // recipient and no further bounce is produced.
                                var dsnRecipients = new DsnRecipientList();
                                var dsnRecipient = new DsnRecipient()
                                {
                                    Address = item.FromAddress,
                                    Orcpt = "rfc822;" + item.FromAddress,
                                    Notify = "NEVER"
                                };
                                dsnRecipients.Add(dsnRecipient);
                                DeliveryQueue.Append(serverSettings.ConnectionString, serverSettings.ProgramPath, bounceAddress, "",
                                    StringUtils.PickDomain(item.FromAddress), dsnRecipients, mm.ToString(), mm.Subject, 3, "bounce_ip",
                                    "", true, GetMailbagDomain(StringUtils.PickDomain(item.FromAddress)), false,
                                    boundIpAddress, "", item.EnvId);
                                AddToLog("Bounce message has been appended to delivery queue");
                            }

                            // After a failure or success report the original record is finished.
                            // After a warning it stays queued for its next attempt.
                            if (!isWarning)
                            {
                                if (serverOptions.KeepOutboxItems)
                                    DeliveryQueue.SetProcessedFlag(serverSettings.ConnectionString, RecNo);
                                else
                                    DeliveryQueue.WipeDeliveryItem(serverSettings.ConnectionString, RecNo);
                            }
                            // The bounce counter is incremented for warnings and success reports
                            // as well, whenever a report was dispatched.
                            StatsManager.IncrementTotalBounced(serverSettings.ConnectionString);
                        }
                        else
                        {
                            AddToLog("Cannot retrieve bounce address.  Will be dropped...");
                            if (isWarning)
                                return;
                            if (serverOptions.KeepOutboxItems)
                                DeliveryQueue.SetProcessedFlag(serverSettings.ConnectionString, RecNo);
                            else
                                DeliveryQueue.WipeDeliveryItem(serverSettings.ConnectionString, RecNo);
                        }
                    }
                }
                else
                {
                    // Bounces of bounces are dropped. Warnings return early so the record stays
                    // queued.
                    AddToLog("This is a bounced message.  Will be dropped...");
                    if (isWarning)
                        return;
                    if (serverOptions.KeepOutboxItems)
                        DeliveryQueue.SetProcessedFlag(serverSettings.ConnectionString, RecNo);
                    else
                        DeliveryQueue.WipeDeliveryItem(serverSettings.ConnectionString, RecNo);
                }
            }
            catch (Exception ex)
            {
                AddToLog("Error generating a bounced message: " + ex.Message);
            }
        }

        /// <summary>
        /// Records the item through ThinkPuddleXml when tpOptions.Use is set. Errors are logged and
        /// swallowed so they never affect delivery.
        /// </summary>
        private void ProcessThinkPuddle(RelayItem item)
        {
            if (tpOptions.Use)
            {
                try
                {
                    AddToLog("Adding to ThinkPuddle");
                    ThinkPuddleXml.AddToXml(item, serverSettings.ProgramPath);
                }
                catch (Exception ex)
                {
                    AddToLog("Error processing ThinkPuddle log: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Overload that first re-reads the queue record by number, with the same enable check and
        /// error swallowing.
        /// </summary>
        private void ProcessThinkPuddle(int recNo)
        {
            if (tpOptions.Use)
            {
                try
                {
                    var item = DeliveryQueue.GetRelayItemByRecNo(serverSettings.ConnectionString, recNo);
                    ProcessThinkPuddle(item);
                }
                catch (Exception ex)
                {
                    AddToLog("Error processing ThinkPuddle log: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds the message/delivery-status body: one per-message block naming the reporting host
        /// and envelope id, then one block per recipient with its action, status, diagnostic text
        /// and the current time.
        /// </summary>
        private string GenerateReportPart(bool isWarning, bool isSuccess, string boundIpAddress, string smtpCode, string statusString, DsnRecipientList dsnRecipients, string envId)
        {
            // With no recorded bound address, the IPv4 wildcard is used, which leads to the
            // default local host name below.
            if (boundIpAddress == "") boundIpAddress = GetBindAddress().ToString();
            string local = serverOptions.LocalHost;
            // When outgoing IP mirrors the incoming one, the reporting host becomes the LocalHost
            // of the domain group bound to that address. If the address does not parse,
            // GetIpAddress returns IPAddress.Any and the lookup is skipped.
            if (string.Compare(serverOptions.OutgoingIp, "Same as Incoming", true) == 0)
            {
                var ip = GetIpAddress(boundIpAddress, false);
                if (ip != IPAddress.Any)
                {
                    DomainGroupRecord rec = DomainsAndGroups.GetDomainGroupByBindAddress(serverSettings.ConnectionString, ip.ToString());
                    if ((rec != null) && (!string.IsNullOrEmpty(rec.LocalHost)))
                    {
                        // Use host for the domain this IP is bound to
                        local = rec.LocalHost;
                    }
                }
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Reporting-MTA: dns; " + local);
            // The envelope id line appears only when the original message carried one.
            if (envId != "") sb.AppendLine("Original-Envelope-ID: " + envId);
            sb.AppendLine();
            foreach (DsnRecipient r in dsnRecipients)
            {
                sb.AppendLine("Original-Recipient: " + r.Orcpt);
                sb.AppendLine("Final-Recipient: rfc822;" + r.Address);
                // The action line follows the report kind: delayed for warnings, relayed for
                // success reports, and failed otherwise.
                if (isWarning)
                    sb.AppendLine("Action: delayed");
                else if (isSuccess)
                    sb.AppendLine("Action: relayed");
                else
                    sb.AppendLine("Action: failed");
                sb.AppendLine("Status: " + smtpCode);
                sb.AppendLine("Diagnostic-Code: smtp; " + statusString);
                sb.AppendLine("Last-Attempt-Date: " + MimeUtils.DateTimeToRfc822DateTime(DateTime.Now));
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Maps the domain through the mailbag alias table. The result becomes the mailbag domain
        /// of a queued bounce, so replies to mailbag users are routed through their relay.
        /// </summary>
        private string GetMailbagDomain(string domainName)
        {
            return Mailbags.GetDomainByAlias(serverSettings.ConnectionString, domainName);
        }
    }
}
