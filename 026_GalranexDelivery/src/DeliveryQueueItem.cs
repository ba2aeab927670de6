/*
 * Describes one queued outgoing message and fills that description from a MIME file on disk.
 * LoadFromFile parses the message for sender, recipients, subject and authenticated user, assigns
 * a fresh unique ".out" path under the outbox, and uses the first recipient's domain to look up
 * mailbag data and the Suspended flag. CopyFrom then copies the source file to that assigned path,
 * so it relies on FileName being set first.
 */
using System;
using System.IO;
using Galranex.MailServer.Utils;
using Galranex.Internet;

namespace Galranex.Delivery
{
    public class DeliveryQueueItem
    {
        #region Properties
        public DateTime Created { get; set; } = DateTime.Now;
        public DateTime NextAttemptTime { get; set; } = DateTime.Now;
        public string FromAddress { get; set; } = "";
        public string ReturnPath { get; set; } = "";
        public string ToAddresses { get; set; } = "";
        public string Subject { get; set; } = "";
        public int Priority { get; set; } = 3;
        public string FileName { get; set; } = "";
        public bool Processed { get; set; } = false;
        public bool IsBounce { get; set; } = false;
        public string Domain { get; set; } = "";
        // In what Domain was the Mail sent to originally
        public int Attempts { get; set; } = 0;
        public string IpAddress { get; set; } = "";
        public string AuthUser { get; set; } = "";
        public string MailbagDomain { get; set; } = "";
        public bool Suspended { get; set; } = false;
        public string History { get; set; } = "";
        
        public bool IsSpam { get; set; } = false;
        public string BoundIpAddress { get; set; } = "";

        #endregion

        #region Init
        public void LoadFromFile(string fileName, string outboxPath, string connString)
        {
            MimeMessage msg = new MimeMessage();
            msg.Content.ReadOnlyHeaders = true;
            StreamReader sr = new StreamReader(fileName);
            try
            {
                msg.Read(sr);
                FromAddress = msg.From.Email;
                DsnRecipientList rcpts = new DsnRecipientList();
                foreach (EmailAddress addr in msg.To)
                    rcpts.Add(new DsnRecipient(addr.Email));
                ToAddresses = rcpts.ToString();
                // outboxPath is joined by plain concatenation, so it needs a trailing separator:
                // "C:\out\" gives "C:\out\<uid>.out".
                FileName = outboxPath + StringUtils.GenerateUid() + ".out";
                // Only the first recipient decides Domain; with no recipients Domain stays "" and
                // the lookups below are skipped.
                if (rcpts.Count > 0)
                    Domain = StringUtils.PickDomain(rcpts[0].Address);
                if (Domain != "")
                {
                    MailbagDomain = Galranex.MailServer.Data.Mailbags.GetDomainByAlias(connString, Domain);
                    if (MailbagDomain != "")
                    {
                        // The record is fetched by the recipient Domain, while MailbagDomain only
                        // decides whether to look at all.
                        Galranex.MailServer.Data.Records.MailbagRecord mb = Galranex.MailServer.Data.Mailbags.GetMailbagRecord(connString, Domain);
                        if (mb != null)
                            Suspended = mb.Suspended;
                    }
                }
                AuthUser = msg.Headers.GetFieldValue("X-Authenticated-User");
                // A missing or empty header falls back to the literal "auth".
                if (AuthUser == "")
                    AuthUser = "auth";
                Subject = msg.Subject;
            }
            finally
            {
                // Runs even if parsing throws, leaving properties set so far with their new
                // values.
                sr.Close();
            }
        }

        public void CopyFrom(string fileName)
        {
            // Copies only when nothing exists at FileName yet, so an earlier copy is never
            // replaced.
            if (!File.Exists(FileName))
                File.Copy(fileName, FileName, false);
        }
        #endregion

        public DeliveryQueueItem()
        {
        }
    }
}
