/*
 * Pairs a record number with its text for the IRemoteAccess paranoid list calls, which read,
 * update and delete such records.
 */
namespace Galranex.MailServer.RemotingInterface {
    [System.Serializable]
    public class ParanoidListRecord {
        private int recNo;
        private string listText;

        public int RecNo
        {
            get { return recNo; }
            set { recNo = value; }
        }
        public string ListText
        {
            get { return listText; }
            set { listText = value; }
        }
    }
}
