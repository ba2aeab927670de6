/*
 * Holds one stored message's data for IMAP use: its RecNo and Uidl, the received time, header text
 * and size, plus the six standard IMAP system flags as booleans. Instances are built once through
 * the constructor, which sets every property from its matching parameter, and all properties stay
 * settable afterwards.
 */
using System;

namespace Galranex.MailServer.Data
{
    public class ImapItem
    {
        public int RecNo { get; set; }
        public string Uidl { get; set; }
        public DateTime Received { get; set; }
        public string Headers { get; set; }
        public int Size { get; set; }
        public bool Answered { get; set; }
        public bool Flagged { get; set; }
        public bool Deleted { get; set; }
        public bool Draft { get; set; }
        public bool Recent { get; set; }
        public bool Seen { get; set; }

        public ImapItem(int recNo, string uidl, DateTime received, string headers, 
            int size, bool answered, bool flagged, bool deleted, bool draft, bool recent, bool seen)
        {
            this.RecNo = recNo;
            this.Uidl = uidl;
            this.Received = received;
            this.Headers = headers;
            this.Size = size;
            this.Answered = answered;
            this.Flagged = flagged;
            this.Deleted = deleted;
            this.Draft = draft;
            this.Recent = recent;
            this.Seen = seen;
        }
    }
}
