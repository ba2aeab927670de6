/*
 * Holds one message row of a mailbox listing. EmailLogic.GetEmailItems fills every property from a
 * MailboxData row, trimming the strings and decoding From and Subject, then adds the item to the
 * session's list.
 */
using System;
using System.Web;

namespace Galranex.Web
{
    public class EmailItem
    {
        public int RecNo { get; set; }
        public int Uid { get; set; }
        public string Uidl { get; set; }
        public string From { get; set; }
        public string Subject { get; set; }
        public bool Read { get; set; }
        public bool Flagged { get; set; }
        public bool Deleted { get; set; }
        public bool Answered { get; set; }
        public int Size { get; set; }
        public DateTime Date { get; set; }
        public string Headers { get; set; }
    }
}
