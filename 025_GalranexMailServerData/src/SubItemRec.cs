/*
 * Value struct pairing an IPAddress with a cidrLength, both set together through its constructor.
 */
using System.Net;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Db;
using System.Data.Common;

namespace Galranex.MailServer.Data
{
    internal struct SubItemRec
    {
        public IPAddress ipAddress;
        public int cidrLength;
        public SubItemRec(IPAddress ipAddress, int cidrLength)
        {
            this.ipAddress = ipAddress;
            this.cidrLength = cidrLength;
        }
    }
}
