/*
 * Holds one autoresponder configuration, which IRemoteAccess returns from GetAutoresponderSettings
 * and accepts in UpdateAutoresponderSettings. A new instance starts disabled, with a preset
 * subject and body, Encoding 0, Charset us-ascii and Hours 24.
 */
namespace Galranex.MailServer.RemotingInterface {
    using System;

    [Serializable]
    public class AutoresponderSettings {
        private int recNo;
        public int RecNo {
            get { return recNo; }
            set { recNo = value; }
        }
        public bool Enabled {
            get { return enabled; }
            set { enabled = value; }
        }
        public string Subject {
            get { return subject; }
            set { subject = value; }
        }
        public string Body {
            // The stored text is kept as it was set, and each read adds CRLF only when it is
            // missing. "Hi" reads as "Hi\r\n", while "Hi\r\n" comes back unchanged. EndsWith is
            // called on the stored value, so it must not be null.
            get {
                if (!body.EndsWith("\r\n"))
                    return body + "\r\n";
                else
                    return body;
            }
            set {
                body = value;
            }
        }
        public int Encoding {
            get { return encoding; }
            set { encoding = value; }
        }
        public string Charset {
            get { return charset; }
            set { charset = value; }
        }
        public int Hours {
            get { return hours;}
            set { hours = value; }
        }

        #region implementation
        private bool enabled = false;
        private string subject = "Automated Response";
        private string body = "Your messsage has arrived. We will reply as soon as we can";
        private int encoding = 0;
        private string charset = "us-ascii";
        private int hours = 24;
        #endregion
    }
}
