namespace Galranex.MailServer.RemotingInterface {
    using System.Collections.Generic;
    /// <summary>
    /// Most members identify the account by address and take the session token as token. Data
    /// crosses as the Serializable classes in this namespace, DataSet, List and primitives.
    /// </summary>
    public interface IRemoteAccess {
        #region remote server maintenance utility functions
        /// <summary>
        /// Has no address or token, so no session is passed to it.
        /// </summary>
        bool StatusOk();
        #endregion
        #region authentication and housekeeping function
        /// <summary>
        /// Returns server version
        /// </summary>
        string GetMailServerVersion();
        /// <param name="address">Website address (mail or full address)</param>
        /// <param name="password">Website password</param>
        string Authenticate(string address, string password);
        /// <summary>
        /// Determines whether the address is a mail alias
        /// </summary>
        /// <param name="address">Website address</param>
        /// <param name="token">Session token</param>
        bool IsAlias(string address, string token);
        /// <summary>
        /// Returns the count of messages in the named mailbox
        /// </summary>
        /// <param name="address">Website address (mail or full address)</param>
        /// <param name="token">Session token</param>
        /// <param name="mailboxName">Mailbox name</param>
        int CountMessagesInFolder(string address, string token, string mailboxName);
        #endregion
        #region functions fetching data for grids
        /// <summary>
        /// Returns requested page from specified user folder
        /// </summary>
        /// <param name="address">Website address (mail or full address)</param>
        /// <param name="token">Session token</param>
        /// <param name="userFolder">Mailbox name</param>
        /// <param name="sortExpression">Sort expression</param>
        /// <param name="sortDirection">ASC or DESC</param>
        /// <param name="maximumRows">Maximum rows to return</param>
        /// <param name="startRowIndex">Where to start returning rows</param>
        System.Data.DataSet GetWebItems(string address, string token, string userFolder, string sortExpression,
            string sortDirection, int maximumRows, int startRowIndex);
        /// <summary>
        /// Returns sorted uid list from specified user folder
        /// </summary>
        /// <param name="address">Website address (mail or full address)</param>
        /// <param name="token">Session token</param>
        /// <param name="userFolder">Mailbox name</param>
        /// <param name="sortExpression">Sort expression</param>
        /// <param name="sortDirection">ASC or DESC</param>
        List<int> GetSortedUidList(string address, string token, string userFolder, string sortExpression,
            string sortDirection);
        /// <summary>
        /// Updates the last login info
        /// </summary>
        /// <param name="address">Website address (mail or full address)</param>
        /// <param name="token">Session token</param>
        /// <param name="dateTime">Current account login time</param>
        /// <param name="protocol">Current account protocol</param>
        /// <param name="ipAddress">Current account IP address</param>
        void UpdateLastLogin(string address, string token, System.DateTime dateTime, string protocol,
            string ipAddress);
        #endregion
        #region functions for inbox folder administration

        #region folder support
        List<string> GetFolders(string address, string token);
        List<string> GetSharedFolders(string address, string token);
        void DeleteFolder(string address, string token, string folderName);
        void CreateFolder(string address, string token, string folderName);
        /// <summary>
        /// Returns the same three values that UpdateLastLogin accepts.
        /// </summary>
        LastLoginInfo GetLastLoginInfo(string address, string token);
        /// <summary>
        /// Unlike CountMessagesInFolder, this returns the unseen count as well as the total.
        /// </summary>
        FolderInfo CountMessages(string address, string token, string folderName);
        #endregion

        #region settings support
        UserSettings GetUserSettings(string address, string token);
        bool GroupAdmin(string address, string token);
        bool ServerAdmin(string address, string token);
        void UpdateUserSettings(string address, string token, UserSettings userSettings);
        AutoresponderSettings GetAutoresponderSettings(string address, string token);
        void UpdateAutoresponderSettings(string address, string token, AutoresponderSettings autoresponderSettings);
        FilterSettings GetFilterSettings(string address, string token);
        void UpdateFilterSettings(string address, string token, FilterSettings filterSettings);
        #endregion

        #region individual message support
        string GetMessageBody(string address, string token, string folderName, int uid);
        string GetMessageHeaders(string address, string token, string folderName, int uid);
        System.DateTime GetMessageDateTime(string address, string token, string folderName, int uid);
        /// <summary>
        /// Unlike the other flag calls, this addresses the message by database record number with
        /// no folder name, and it toggles the flag instead of taking an on/off value.
        /// </summary>
        void ToggleFlaggedFlag(string address, string token, int dbRecNo);
        /// <summary>
        /// Only the seen, deleted and flagged setters have an array overload. Recent, draft and
        /// answered take a single uid.
        /// </summary>
        void SetSeenFlag(string address, string token, string folderName, int uid, bool onOff);
        void SetSeenFlag(string address, string token, string folderName, int[] uids, bool onOff);
        void SetRecentFlag(string address, string token, string folderName, int uid, bool onOff);
        void SetDraftFlag(string address, string token, string folderName, int uid, bool onOff);
        void SetDeletedFlag(string address, string token, string folderName, int uid, bool onOff);
        void SetDeletedFlag(string address, string token, string folderName, int[] uids, bool onOff);
        void SetFlaggedFlag(string address, string token, string folderName, int uid, bool onOff);
        void SetFlaggedFlag(string address, string token, string folderName, int[] uids, bool onOff);
        void SetAnsweredFlag(string address, string token, string folderName, int uid, bool onOff);
        /// <summary>
        /// All six flags come back through ref parameters, so C# requires callers to assign each
        /// variable before the call.
        /// </summary>
        void RetrieveFlags(string address, string token, string folderName, int uid, ref bool seen, ref bool answered, ref bool flagged, ref bool deleted, ref bool draft, ref bool recent);

        void CopyMessage(string address, string token, string sourceFolderName, string destFolderName, int uid);
        int AddMessage(string address, string token, string folderName, string data);
        void PurgeAllMarked(string address, string token, string folderName, bool updateUsage);
        void WipeMessagesFromFolder(string address, string token, string folderName, bool updateUsage);
        /// <summary>
        /// Takes the same arguments as the overload above, plus beforeDateTime.
        /// </summary>
        void WipeMessagesFromFolder(string address, string token, string folderName, bool updateUsage, System.DateTime beforeDateTime);
        #endregion

        #endregion

        #region contacts
        List<ContactRec> GetContactRecs(string address, string token);
        ContactRec GetContactRec(string address, string token, int recNo);
        void UpdateContactRec(string address, string token, ContactRec contactRec);
        void DeleteContactRec(string address, string token, int recNo);
        /// <summary>
        /// Returns void, so the call gives back no record number for the added contact.
        /// </summary>
        void AddContactRec(string address, string token, ContactRec contactRec);
        void ImportContacts(string address, string token);
        #endregion

        #region paranoid greylisting
        /// <summary>
        /// whiteList is an int here but a bool in SubmitToParanoidList. The same u and d pair is
        /// passed to ParanoidAccountExists.
        /// </summary>
        List<ParanoidListRecord> GetParanoidListRecords(string address, string token, string u, string d,
            int whiteList);
        void DeleteParanoidListRecord(string address, string token, ParanoidListRecord paranoidListRecord);
        void UpdateParanoidListRecord(string address, string token, ParanoidListRecord paranoidListRecord);
        bool ParanoidAccountExists(string address, string token, string u, string d);
        void SubmitToParanoid(string address, string token, string account, string recipient,
            string folderName, int uid);
        void SubmitToParanoidList(string address, string token, string account,
            bool whiteList, string theAddress);
        #endregion
        #region online password support
        /// <summary>
        /// These four calls take no session token. The two that take an address use
        /// remotingPassword instead.
        /// </summary>
        GeneralSettings GetGeneralSettings();
        string GetAlternateEmail(string address, string remotingPassword);
        void SetNewPassword(string address, string remotingPassword, string newPassword);
        bool RemotingPasswordExists();
        #endregion
    }
} //namespace
