/*
 * Carries a user's account settings as one object, fetched with IRemoteAccess.GetUserSettings and
 * written back with UpdateUserSettings. Every property is a plain pass-through to its field with
 * no checks. For example, nothing here compares Password with ConfirmPassword. Fields without
 * initializers start as null, false or zero, and the others carry the defaults set below.
 */
namespace Galranex.MailServer.RemotingInterface {
    [System.Serializable]
    public class UserSettings {
        /// <summary>
        /// recNo starts at zero, unlike ContactRec, whose record number starts at -1.
        /// </summary>
        private int recNo;
        /// <summary>
        /// userName, password, confirmPassword and realName start null, not empty. The same is true
        /// of returnAddress, forwardAddress and inboxFolderName.
        /// </summary>
        private string userName;
        private string password;
        private string confirmPassword;
        private string realName;
        private bool noGreylisting;
        private bool noGlobalFiltering;
        private bool sameAsLogin;
        private string returnAddress;
        private string forwardAddress;
        private bool keepCopies;
        /// <summary>
        /// whiteList and alternateEmail start as empty strings, so on a fresh instance they read as
        /// empty rather than null.
        /// </summary>
        private string whiteList = "";
        private string alternateEmail = "";
        /// <summary>
        /// PageSize starts at 25.
        /// </summary>
        private int pageSize = 25;
        /// <summary>
        /// Content type and encoding default to 0 and the charset to us-ascii, which match the
        /// Encoding and Charset defaults in AutoresponderSettings.
        /// </summary>
        private int defaultContentType = 0;
        private string defaultCharset = "us-ascii";
        private int defaultEncoding = 0;
        private bool useIFrame = false;
        private bool useTrashFolder = false;
        private string inboxFolderName;
        /// <summary>
        /// The last login date starts at DateTime.MinValue, and the protocol and IP address start
        /// as the placeholder "???". A fresh object shows these values until real login data is
        /// assigned.
        /// </summary>
        private System.DateTime lastLoginDate = System.DateTime.MinValue;
        private string lastLoginProtocol = "???";
        private string lastLoginIPAddress = "???";
        /// <summary>
        /// These three dates take DateTime.Now, in local time, when each instance is constructed.
        /// Two objects built at different moments therefore differ even when no other value was
        /// set.
        /// </summary>
        private System.DateTime lastActivityDate = System.DateTime.Now;
        private System.DateTime lastPasswordChangedDate = System.DateTime.Now;
        private System.DateTime creationDate = System.DateTime.Now;
        #region r/w properties

        public int RecNo
        {
            get { return recNo; }
            set { recNo = value; }
        }
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set { confirmPassword = value; }
        }
        public string RealName
        {
            get { return realName; }
            set { realName = value; }
        }
        public bool NoGreylisting
        {
            get { return noGreylisting; }
            set { noGreylisting = value; }
        }
        public bool NoGlobalFiltering
        {
            get { return noGlobalFiltering; }
            set { noGlobalFiltering = value; }
        }
        public bool SameAsLogin
        {
            get { return sameAsLogin; }
            set { sameAsLogin = value; }
        }
        public string ReturnAddress
        {
            get { return returnAddress; }
            set { returnAddress = value; }
        }
        public string ForwardAddress
        {
            get { return forwardAddress; }
            set { forwardAddress = value; }
        }
        public bool KeepCopies
        {
            get { return keepCopies; }
            set { keepCopies = value; }
        }
        public string WhiteList
        {
            get { return whiteList; }
            set { whiteList = value; }
        }
        public string AlternateEmail
        {
            get { return alternateEmail; }
            set { alternateEmail = value; }
        }
        public int PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }
        public int DefaultContentType
        {
            get { return defaultContentType; }
            set { defaultContentType = value; }
        }
        public string DefaultCharset
        {
            get { return defaultCharset; }
            set { defaultCharset = value; }
        }
        public int DefaultEncoding
        {
            get { return defaultEncoding; }
            set { defaultEncoding = value; }
        }
        public bool UseIFrame
        {
            get { return useIFrame; }
            set { useIFrame = value; }
        }
        public bool UseTrashFolder
        {
            get { return useTrashFolder; }
            set { useTrashFolder = value; }
        }
        public string InboxFolderName
        {
            get { return inboxFolderName; }
            set { inboxFolderName = value; }
        }
        /// <summary>
        /// Named LastLoginDateTime but backed by the lastLoginDate field.
        /// </summary>
        public System.DateTime LastLoginDateTime
        {
            get { return lastLoginDate; }
            set { lastLoginDate = value; }
        }
        public string LastLoginProtocol
        {
            get { return lastLoginProtocol; }
            set { lastLoginProtocol = value; }
        }
        public string LastLoginIPAddress
        {
            get { return lastLoginIPAddress; }
            set { lastLoginIPAddress = value; }
        }
        public System.DateTime LastActivityDate
        {
            get { return lastActivityDate; }
            set { lastActivityDate = value; }
        }
        public System.DateTime LastPasswordChangedDate
        {
            get { return lastPasswordChangedDate; }
            set { lastPasswordChangedDate = value; }
        }
        public System.DateTime CreationDate
        {
            get { return creationDate; }
            set { creationDate = value; }
        }
        #endregion
    }
}
