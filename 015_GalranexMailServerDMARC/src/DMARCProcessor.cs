/*
 * Reads DMARC TXT records from DNS and decides whether an outside address may receive reports for
 * a domain. Every lookup goes through GetDMARCString, which uses the DNS server, MX-service flag
 * and timeout set by the constructor and turns any exception or empty answer into null.
 * GetDMARCRecord parses that text, while AuthorizedBy only looks for the version tag.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using Galranex.Internet;
using Galranex.MailServer.Utils;


namespace Galranex.MailServer.DMARC
{
    public class DMARCProcessor
    {
        private readonly string dnsServer;
        private readonly bool useMXService;
        private readonly int timeout;

        /// <summary>
        /// Only the first TXT record is used. The resolver's error flag and error text are never
        /// read, so a failed query and a name with no records both give null.
        /// </summary>
        private string GetDMARCString(string domainName)
        {
            try
            {
                bool error = false;
                string errorString = "";
                List<TXTRecord> recordList = TXTResolver.GetTXTRecords(dnsServer, domainName, useMXService, timeout, ref error, ref errorString);
                
                if (recordList == null)
                {
                    return null;
                }
                if (recordList.Count == 0)
                {
                    return null;
                }
                return recordList[0].Record;
            }
            catch
            {
                return null;
            }
        }

        public DMARCRecord GetDMARCRecord(string domain, ref string error)
        {
            error = "";
            string dmarcRecord = "_dmarc." + domain;
            string txtRecord = GetDMARCString(dmarcRecord);
            if (txtRecord == null)
            {
                error = "DMARC record not found";
                return null;
            }
            return DMARCRecord.Parse(txtRecord, ref error);
        }
        
        public DMARCProcessor(string dnsServer, bool useMXService, int timeout)
        {
            this.dnsServer = dnsServer;
            this.useMXService = useMXService;
            this.timeout = timeout;
        }
        
        
        private readonly Random rnd = new Random();
        /// <summary>
        /// rnd.Next(100) yields 0 to 99, so perc=30 passes for 30 of the 100 values. A value of 0
        /// or below never passes, and 100 or more always does.
        /// </summary>
        public bool FallsInPercents(int perc)
        {
            if (perc == 100)
            {
                return true;
            }
            int r = rnd.Next(100);
            return r < perc;
        }
        
        private bool AuthorizedBy(string lookupDomain)
        {
            string txtRecord = GetDMARCString(lookupDomain);
            if (txtRecord == null)
            {
                return false;
            }
            try
            {
                return txtRecord.ToUpper().Contains("V=DMARC1");
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// An address in the same domain, compared case-insensitively, is always allowed. Otherwise
        /// the external domain must publish v=DMARC1 at original._report._dmarc.external or at the
        /// wildcard form. For example, example.org reporting to other.net checks
        /// example.org._report._dmarc.other.net.
        /// </summary>
        public bool AuthorizedForReporting(string originalDomain, string externalEmail)
        {
            string externalDomain = StringUtils.PickDomain(externalEmail);
            if (string.Compare(externalDomain, originalDomain, true) == 0)
            {
                return true;
            }
            return (AuthorizedBy(originalDomain + "._report._dmarc." + externalDomain)
                || AuthorizedBy("*._report._dmarc." + externalDomain));
        }

    }
}
