/*
 * Reports the IP address, protocol and time of an account's last login, as returned by
 * IRemoteAccess.GetLastLoginInfo. Until they are set, both strings are null and When is
 * default(DateTime), which equals DateTime.MinValue.
 */
namespace Galranex.MailServer.RemotingInterface {
    [System.Serializable]
    public class LastLoginInfo {
        private string ipAddress;
        private string protocol;
        private System.DateTime when;

        public string IpAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }
        public string Protocol
        {
            get { return protocol; }
            set { protocol = value; }
        }
        public System.DateTime When
        {
            get { return when; }
            set { when = value; }
        }
    }
}
