/*
 * Returns a folder's total and unseen message counts together as the result of
 * IRemoteAccess.CountMessages. Both counts start at zero.
 */
namespace Galranex.MailServer.RemotingInterface {
    [System.Serializable]
    public class FolderInfo {
        private int totalMessages;
        private int unseenMessages;

        public int TotalMessages
        {
            get { return totalMessages; }
            set { totalMessages = value; }
        }
        public int UnseenMessages
        {
            get { return unseenMessages; }
            set { unseenMessages = value; }
        }
    }
}
