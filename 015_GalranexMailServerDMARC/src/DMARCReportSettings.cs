/*
 * Holds the identity a report is sent under: a domain, an organisation name, a reply address and a
 * random identifier. While the name or address is still the empty string, its getter derives a
 * value from the domain, so setting only Domain is enough to get all three.
 */
using System;
using System.Data.OleDb;
using System.Net.Sockets;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;
using Galranex.MailServer.DKIM;
using Microsoft.Win32;

namespace Galranex.MailServer.DMARC
{
    public class DMARCReportSettings : IDMARCReportSettings
    {
        private string domain = "";
        private string orgName = "";
        private string email = "";

        /// <summary>
        /// Each instance gets a fresh GUID in "N" format, which is 32 hex digits with no hyphens or
        /// braces.
        /// </summary>
        public string Uid { get; set; } = Guid.NewGuid().ToString("N");

        public string Domain
        {
            get { return domain; }
            set { domain = value; }
        }
        public string OrgName
        {
            get
            {
                // The fallback applies only to the empty string, not to null. For example, with
                // Domain "example.org" and no OrgName set, this returns "example.org". With Domain
                // also empty, it returns "".
                if (orgName == "" && domain != "")
                {
                    return domain;
                }
                return orgName;
            }
            set { orgName = value; }
        }
        public string Email
        {
            get
            {
                if (email == "" && domain != "")
                {
                    return "dmarc-reports@" + domain;
                }
                return email;
            }
            set { email = value; }
        }

        public DMARCReportSettings()
        {
        }
    }
}
