/*
 * Value struct bundling a CIDR string, its uint ip value and a cidrLength, all set together by the
 * constructor.
 */
namespace Galranex.MailServer.Data
{
    internal struct CIDRRec
    {
        public string cidrStr;
        public uint ip;
        public int cidrLength;
        public CIDRRec(string cidrStr, uint ip, int cidrLength)
        {
            this.cidrStr = cidrStr;
            this.ip = ip;
            this.cidrLength = cidrLength;
        }
    }
}
