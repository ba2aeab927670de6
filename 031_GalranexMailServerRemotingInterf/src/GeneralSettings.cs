/*
 * Holds three server-wide flags returned by IRemoteAccess.GetGeneralSettings. Unlike most calls on
 * that interface, GetGeneralSettings takes no address or session token. Paranoid, ParanoidEnabled
 * and ShowImportContacts all start false.
 */
namespace Galranex.MailServer.RemotingInterface {
    [System.Serializable]
    public class GeneralSettings {
        public bool Paranoid {
            get { return paranoid; }
            set { paranoid = value; }
        }
        public bool ParanoidEnabled {
            get { return paranoidEnabled; }
            set { paranoidEnabled = value; }
        }
        public bool ShowImportContacts {
            get { return showImportContacts; }
            set { showImportContacts = value; }
        }
        #region implementation
        private bool paranoid = false;
        private bool paranoidEnabled = false;
        private bool showImportContacts = false;
        #endregion
    }
}
