/*
 * Carries one address-book contact through the IRemoteAccess contact calls, such as
 * GetContactRecs, AddContactRec and UpdateContactRec. A new record has RecNo -1 and empty strings
 * rather than nulls.
 */
namespace Galranex.MailServer.RemotingInterface {
    [System.Serializable]
    public class ContactRec {
        #region r/w properties
        public int RecNo {
            get { return recNo; }
            set { recNo = value; }
        }
        public string Name {
            get { return name; }
            set { name = value; }
        }
        public string Shortcut {
            get { return shortcut; }
            set { shortcut = value; }
        }
        public string Email {
            get { return email; }
            set { email = value; }
        }
        #endregion
        #region implementation
        private int recNo = -1;
        private string name = "";
        private string shortcut = "";
        private string email = "";
        #endregion
        #region override functions
        /// <summary>
        /// With the default values this yields "Shortcut= Name= Email=", and the fields always
        /// appear in that order.
        /// </summary>
        public override string ToString() {
            return string.Format("Shortcut={0} Name={1} Email={2}", shortcut, name, email);
        }
        #endregion
    }
}
