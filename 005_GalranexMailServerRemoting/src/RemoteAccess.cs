/*
 * Exposes a mail server's user operations to remote clients through .NET Remoting: login, folders,
 * message paging and flags, account settings, contacts and list records. Most public methods run
 * the same sequence. They resolve the given address to its principal address and check the session
 * token against that principal. They then fetch the user's name, domain group and record number,
 * map the client's folder name to a path with MakeMailboxFolderName, and test the RightsRecord
 * from GetRightsRecord. Finally they call the static data classes with the connection string from
 * serverSettings. Authenticate must come first, because it registers the token that later calls
 * present.
 */
using Galranex.MailServer.Settings;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

using Galranex.MailServer.Interfaces;
using Galranex.MailServer.RemotingInterface;
using System.Data;
using Galranex.MailServer.Data;
using Galranex.MailServer.Db;
namespace Galranex.MailServer.Remoting
{
    /// <summary>
    /// Inherits MarshalByRefObject, so remote callers hold a proxy. Every call runs in the server
    /// process against this instance and its settings object.
    /// </summary>
    public class RemoteAccess : MarshalByRefObject, IRemoteAccess
    {
        /// <summary>
        /// Every member reads its connection string, users path, shared path and remoting options
        /// from this one object. It is created once per RemoteAccess instance, so replacing it
        /// changes the database and directory tree that all calls work on.
        /// </summary>
        private IServerSettings serverSettings = new XmlServerSettings(true);

        /// <summary>
        /// Whitelist of MailboxData columns that GetWebItems accepts as a sort key; they are the
        /// same columns its SELECT returns. Only a caller-supplied name that matches one of these
        /// entries, ignoring case, is concatenated into the ORDER BY clause. Adding a column here
        /// therefore puts that name straight into generated SQL.
        /// </summary>
        private static readonly string[] SortableColumns = { "RecNo", "FromAddr", "Subject", "Received", "Size",
            "Flagged", "Seen", "Answered", "Deleted", "Recent", "Draft", "Uid", "Headers" };

        /// <summary>
        /// Returns true unconditionally, with no token check and no database access. A successful
        /// call only shows that the remote object is reachable and answering.
        /// </summary>
        public bool StatusOk()
        {
            return true;
        }
        /// <summary>
        /// Checks the credentials with Users.Authenticate. On success the address is replaced by
        /// its principal address before a fresh GUID token is stored, so a login through an alias
        /// yields a token tied to the principal. On failure the result is an empty string rather
        /// than an exception, so callers must test for "" themselves.
        /// </summary>
        public string Authenticate(string address, string password)
        {
            if (Galranex.MailServer.Data.Users.Authenticate(serverSettings.ConnectionString, address, password))
            {
                // Every token-checked method resolves the principal address the same way before
                // calling TokenIsValid. That shared step is what lets a token issued here match on
                // later calls made with an alias.
                address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString, address);
                // Guid.ToString() gives the 36-character hyphenated form, groups of 8-4-4-4-12
                // hexadecimal digits. This exact string is what clients send back as the token.
                string token = Guid.NewGuid().ToString();
                RegisterToken(address, token);
                return token;
            }
            else
                return "";
        }
        public string GetMailServerVersion()
        {
            Assembly assembly = Assembly.Load("Galranex.Service.Mail");

            if (assembly == null)
                return "????";
            else
                return assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Stores the token against the address in the database; Authenticate passes the principal
        /// address here, never the alias.
        /// </summary>
        private void RegisterToken(string address, string token)
        {
            Galranex.MailServer.Data.RemotingTokensHandler.RegisterToken(address, token, serverSettings.ConnectionString);
        }
        /// <summary>
        /// Asks the data layer whether this token was registered for this address. Callers pass the
        /// principal address, the same form Authenticate registered. Skipping that resolution would
        /// make a token obtained through an alias fail the check.
        /// </summary>
        private bool TokenIsValid(string address, string token)
        {
            return Galranex.MailServer.Data.RemotingTokensHandler.TokenIsValid(address, token, serverSettings.ConnectionString);
        }
        /// <summary>
        /// Variant for callers that need only the name and domain group. It runs the same
        /// data-layer lookup and throws away the record number held in a local.
        /// </summary>
        private void GetUserNameAndDomainGroup(string address, ref string userName, ref string domainGroup)
        {
            // dummy is discarded
            int dummy = -1;
            Galranex.MailServer.Data.Users.GetUserNameDomainGroupAndRecNo(serverSettings.ConnectionString, address, ref userName, ref domainGroup, ref dummy);
        }
        /// <summary>
        /// Fills all three values for the address. The record number is what GetRightsRecord, the
        /// shared-folder list and the contact methods use to identify the user. Callers start the
        /// values at "" and -1, and those values remain if the lookup does not assign them.
        /// </summary>
        private void GetUserNameDomainGroupAndRecNo(string address, ref string userName, ref string domainGroup, ref int recNo)
        {
            Galranex.MailServer.Data.Users.GetUserNameDomainGroupAndRecNo(serverSettings.ConnectionString, address, ref userName, ref domainGroup, ref recNo);
        }
        /// <summary>
        /// Returns only the total message count of a folder and requires ListRight. CountMessages
        /// returns both total and unseen from the same data call.
        /// </summary>
        public int CountMessagesInFolder(string address, string token, string mailboxName)
        {
            // Resolved before TokenIsValid because tokens are registered under the principal
            // address; the resolved address also drives the user lookup below.
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString, address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string folderName = MakeMailboxFolderName(userName, domainGroup, mailboxName);
            // The rights decision is made on the full path, so a name that resolved to the shared
            // tree is checked against that folder's shared rights.
            RightsRecord rightsRecord = GetRightsRecord(recNo, folderName);
            if (!rightsRecord.ListRight)
                throw new Exception("You do not have right to access this folder");

            int total = -1;
            int unread = -1;
            // Fills both counts by ref, starting from -1; only total is returned from this method.
            Galranex.MailServer.Data.Mailboxes.GetCountAndUnread(serverSettings.ConnectionString, folderName, ref total, ref unread);
            return total;
        }
        public bool IsAlias(string address, string token)
        {
            string principalAddress = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(
                serverSettings.ConnectionString, address);
            if (!TokenIsValid(principalAddress, token))
                throw new Exception("Invalid validation token");

            // string.Compare with ignoreCase true returns 0 for addresses that differ only in
            // letter case, so such pairs count as the same.
            return string.Compare(address, principalAddress, true) != 0;

        }
        /// <summary>
        /// Decides folder permissions for a user record number. A folder whose full path contains
        /// the configured shared-folder prefix is treated as shared, and its SharedFolderRights are
        /// loaded on every call, then queried for this user. Any other path is treated as the
        /// user's own folder and gets list, read, write and delete rights.
        /// </summary>
        private RightsRecord GetRightsRecord(int userRecNo, string folderName)
        {

            IServerOptions options = new SqlServerOptions(serverSettings.ConnectionString);
            // Contains, not StartsWith: the prefix appearing anywhere in the path, including
            // inside a user-folder path, sends the folder down the shared branch.
            if (folderName.Contains(options.SharedFolderPrefix)) // this is a shared folder
            {
                SharedFolderRights sharedFolderRights = new SharedFolderRights(folderName);
                sharedFolderRights.Load();
                return sharedFolderRights.GetRightsRecord(userRecNo);
            }
            else
            {
                // Non-shared paths get a new record keyed by the user's record number, with all
                // four rights set to true.
                RightsRecord rightsRecord = new RightsRecord(userRecNo);
                rightsRecord.ListRight = true;
                rightsRecord.ReadRight = true;
                rightsRecord.WriteRight = true;
                rightsRecord.DeleteRight = true;
                return rightsRecord;
            }
        }
        /// <summary>
        /// Linear, case-insensitive scan over SortableColumns that returns true on the first match.
        /// Anything else, including an empty string, returns false.
        /// </summary>
        private static bool IsSortableColumn(string column)
        {
            foreach (string sortable in SortableColumns)
            {
                if (string.Compare(sortable, column, true) == 0)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Returns one page of a folder's message rows as a DataSet holding a single table named
        /// MailboxData. After the token, lookup and ListRight steps, it builds the SELECT and adds
        /// an ORDER BY. It then pages the result in a way chosen by DbUtils.DbType and resets the
        /// folder's recent flags. The connection opened here is closed in the finally block whether
        /// the query succeeds or throws.
        /// </summary>
        public DataSet GetWebItems(string address, string token, string userFolder, string sortExpression,
        string sortDirection, int maximumRows, int startRowIndex)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);
            
            string folderName = MakeMailboxFolderName(userName, domainGroup, userFolder);
            RightsRecord rightsRecord = GetRightsRecord(recNo, folderName);
            if (!rightsRecord.ListRight)
                throw new Exception("You do not have right to access this folder");

            // The connection is opened before the try block, so a failure to open propagates
            // without reaching the finally block's Close.
            IDbConnection conn=DbUtils.CreateConnection(serverSettings.ConnectionString);
            conn.Open();
            try
            {
                // MailboxData rows are selected by mailbox id rather than folder path, so the path
                // is converted first. The id is bound as the @MailboxID parameter in both branches
                // below.
                string mailboxId = Galranex.MailServer.Data.Mailboxes.MakeMailboxId(folderName);
                StringBuilder sql = new StringBuilder("SELECT RecNo,FromAddr,Subject,Received,Size,Flagged,Seen,Answered,Deleted,Recent,Draft,Uid,Headers FROM MailboxData WHERE MailboxID=@MailboxID");
               
                // The caller's sort name is used only after it matches the whitelist; any other
                // value, including null or empty, falls back to newest first. Direction is
                // descending when the lowered text begins with "desc", for example "DESC" or
                // "Descending". It is ascending otherwise, for example "asc", null, or " desc"
                // with a leading space.
                if (!String.IsNullOrEmpty(sortExpression) && IsSortableColumn(sortExpression))
                {
                   sql.Append(" ORDER BY " + sortExpression);
                   if (!String.IsNullOrEmpty(sortDirection) &&
                       sortDirection.ToLower().StartsWith("desc"))
                       sql.Append(" DESC");
                   
                }
                else
                {
                   // Default order when no acceptable sort column was given: the most recently
                   // received messages come first.
                   sql.Append(" ORDER BY Received DESC");

                }
                IDbCommand cmd = DbUtils.CreateCommand(sql.ToString(), conn);
                // Timeout is in seconds, so 300 means five minutes. It is set on cmd, the command
                // that executes in the non-"sql" branch.
                cmd.CommandTimeout = 300;

                DataSet dataSet = new DataSet("WebItemsDataSet");

                DataTable table = new DataTable("MailboxData");

                // For SQL Server the adapter does the paging: Fill(startRecord, maxRecords, table)
                // skips startRowIndex rows and adds at most maximumRows. Example: startRowIndex 20
                // with maximumRows 10 loads rows 21 to 30 of the ordered result. The connection is
                // cast to SqlConnection, so this branch works only when CreateConnection returned
                // one.
                if(DbUtils.DbType.Equals("sql"))
                {
                    System.Data.SqlClient.SqlDataAdapter adapter=
                        new System.Data.SqlClient.SqlDataAdapter(sql.ToString(),
                                                                 (System.Data.SqlClient.SqlConnection)conn);
                    adapter.SelectCommand.Parameters.AddWithValue("@MailboxID", mailboxId);
                    adapter.Fill(startRowIndex, maximumRows, table);
                }
                else
                {
                    // Other databases page in SQL instead. With startRowIndex 20 and maximumRows
                    // 10 the command text ends with " LIMIT 10 OFFSET 20". Both values are ints,
                    // so the formatted text can only be digits and an optional minus sign.
                    cmd.CommandText = sql.ToString() + String.Format(" LIMIT {0} OFFSET {1}", maximumRows, startRowIndex);
                    DbUtils.AddParameter(cmd, "@MailboxID", mailboxId);
                    using (IDataReader reader = cmd.ExecuteReader())
                        table.Load(reader);
                }
                // The table is added after loading in either branch, so a successful call returns
                // exactly one table, even when the page has no rows.
                dataSet.Tables.Add(table);

                // Runs after the rows are read, so the Recent column in the returned page still
                // shows the state from before this reset.
                Galranex.MailServer.Data.Mailboxes.ResetRecent(serverSettings.ConnectionString, folderName);
                return dataSet;
            }
            finally
            {
               // Closing in finally releases the connection on success and on any exception from
               // the query, the fill or ResetRecent.
               conn.Close();
            }
        }
        /// <summary>
        /// Returns the folder's uids in the requested order; the sort name and direction are handed
        /// unchanged to Mailboxes.GetSortedUidList. The folder is resolved the same way as in
        /// GetWebItems, so a name with no matching user directory is looked up under the shared
        /// path.
        /// </summary>
        public List<int> GetSortedUidList(string address, string token, string userFolder, string sortExpression,
        string sortDirection)
        {

            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);
            string folderName = MakeMailboxFolderName(userName, domainGroup, userFolder);
            return Galranex.MailServer.Data.Mailboxes.GetSortedUidList(serverSettings.ConnectionString, folderName, sortExpression, sortDirection);
        }

        /// <summary>
        /// Builds the user's directory as the group directory followed by userName and a backslash,
        /// then passes it through NormalizePath. Example: UsersPath "D:\Mail\Users", domain group
        /// "grp1" and user "bob" give the normalized form of "D:\Mail\Users\grp1\bob\".
        /// </summary>
        private string MakeUserFolderName(string userName, string domainGroup)
        {
            return Galranex.MailServer.Utils.StringUtils.NormalizePath(MakeGroupFolderName(domainGroup) + userName + @"\");
        }
        /// <summary>
        /// Group directory under UsersPath. MakeUserFolderName, and through it every user-folder
        /// path, starts from this value.
        /// </summary>
        private string MakeGroupFolderName(string domainGroup)
        {
            return Galranex.MailServer.Utils.StringUtils.NormalizePath(serverSettings.UsersPath + @"\" + domainGroup + @"\");
        }
        /// <summary>
        /// Returns true when any segment of the name, split on both backslash and slash and
        /// trimmed, is two or more characters made only of dots. Examples: "Inbox\..\x", "a/ .. /b"
        /// and "..." return true; "Inbox", "." and "a..b" return false. Null returns false.
        /// </summary>
        private static bool HasParentSegment(string name)
        {
            if (name == null)
                return false;
            foreach (string segment in name.Split('\\', '/'))
            {
                string s = segment.Trim();
                if (s.Length >= 2 && s.TrimEnd('.').Length == 0)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Maps a client folder name to a full path. The name is first checked by HasParentSegment,
        /// then looked up under the user's own directory. Only when that directory does not exist
        /// on disk is the name taken as relative to SharedPath. Example: "Inbox" gives the
        /// normalized user path plus "Inbox\" when it exists; otherwise it gives SharedPath +
        /// "Inbox", with no separator added and no normalization.
        /// </summary>
        private string MakeMailboxFolderName(string userName, string domainGroup, string mailboxName)
        {
            if (HasParentSegment(mailboxName))
                throw new Exception("Invalid folder name");
            // Check to see if it's user's mailbox:
            string folder = Galranex.MailServer.Utils.StringUtils.NormalizePath(MakeUserFolderName(userName, domainGroup) + @"\" + mailboxName + @"\");
            // Existence on disk, not the database, decides between a personal and a shared folder.
            // A user directory that is missing makes the same name resolve into the shared tree
            // instead.
            if (!Directory.Exists(folder))
            {
                // if it isn't it's a shared folder
                folder = serverSettings.SharedPath + mailboxName;
            }
            return folder;
        }

        /// <summary>
        /// Records a login's time, protocol and IP address for the principal user. The dateTime
        /// value is stored as the caller supplies it.
        /// </summary>
        public void UpdateLastLogin(string address, string token, DateTime dateTime, string protocol, string ipAddress)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";

            GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
            Galranex.MailServer.Data.Users.UpdateLoginInfo(serverSettings.ConnectionString, userName, domainGroup, 
                dateTime, protocol, ipAddress);

        }
        /// <summary>
        /// Lists the names of the immediate subdirectories of the user's directory. The directory
        /// is created first if it is missing, so a new account gets an empty list instead of an
        /// exception from GetDirectories. Each full path is reduced to its last segment with
        /// Path.GetFileName; nested and shared folders are not part of the result.
        /// </summary>
        public List<string> GetFolders(string address, string token)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName="";
            string domainGroup="";
            GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
            string folder = MakeUserFolderName(userName, domainGroup);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // Directory.GetDirectories without a search option returns only the top level, in the
            // order the file system reports.
            string[] dirs = Directory.GetDirectories(folder);
            List<string> list = new List<string>();
            foreach (string dir in dirs)
            {
                list.Add(Path.GetFileName(dir));
            }
            return list;
        }
        public List<string> GetSharedFolders(string address, string token)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);
            

            // Shared folders visible to the user come from Mailboxes.GetSharedFoldersForUser,
            // given the shared path and the user's record number; no folder name is resolved here.
            return Galranex.MailServer.Data.Mailboxes.GetSharedFoldersForUser(serverSettings.SharedPath, recNo);
            
        }

        /// <summary>
        /// Resolves the folder like the other folder methods, requires DeleteRight, then calls
        /// DropMailbox with the full path. Own folders always carry DeleteRight from
        /// GetRightsRecord unless their path contains the shared prefix.
        /// </summary>
        public void DeleteFolder(string address, string token, string folderName)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);
            // The parameter is overwritten with the full path, so the rights check and DropMailbox
            // both see the resolved location, not the client's name.
            folderName = MakeMailboxFolderName(userName, domainGroup, folderName);
            RightsRecord rightsRecord = GetRightsRecord(recNo, folderName);
            if (!rightsRecord.DeleteRight)
                throw new Exception("You do not have rights to perform this action");
            Galranex.MailServer.Data.Mailboxes.DropMailbox(serverSettings.ConnectionString, folderName);
        }
        private void WriteToDebug(string str)
        {
        }
        /// <summary>
        /// Builds the new mailbox path directly under the user's directory instead of using
        /// MakeMailboxFolderName. That method would map a name with no existing directory to the
        /// shared path. HasParentSegment is applied to the name before the path is built, and no
        /// RightsRecord is consulted.
        /// </summary>
        public void CreateFolder(string address, string token, string folderName)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
          
            string userName = "";
            string domainGroup = "";
            GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
            WriteToDebug(folderName);
            if (HasParentSegment(folderName))
                throw new Exception("Invalid folder name");
            // The result has the same shape MakeMailboxFolderName produces for a personal folder,
            // so later calls with this name resolve to the mailbox created here once its directory
            // exists.
            string mailboxPath = Galranex.MailServer.Utils.StringUtils.NormalizePath(MakeUserFolderName(userName, domainGroup) + @"\" + folderName + @"\");
            Galranex.MailServer.Data.Mailboxes.CreateMailbox(serverSettings.ConnectionString, mailboxPath);
        }
        /// <summary>
        /// Returns the last login details, using DateTime.MinValue as the marker for a user who has
        /// never logged in. In that case IP address and protocol are "????", and When stays
        /// MinValue so clients can test it.
        /// </summary>
        public LastLoginInfo GetLastLoginInfo(string address, string token)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            string userName = "";
            string domainGroup = "";
            GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
            LastLoginInfo info = new LastLoginInfo();
            
            // The record is looked up by user name and domain group, the pair from
            // GetUserNameAndDomainGroup, rather than by record number.
            UserRecord userRecord = Galranex.MailServer.Data.Users.GetUserRecord(serverSettings.ConnectionString, userName, domainGroup);
            if (userRecord.LastLoginDateTime == DateTime.MinValue)
            {
                info.IpAddress = "????";
                info.Protocol = "????";
                info.When = DateTime.MinValue;
            }
            else
            {
                info.IpAddress = userRecord.LastLoginIPAddress;
                info.Protocol = userRecord.LastLoginProtocol;
                info.When = userRecord.LastLoginDateTime;
            }
            return info;
        }
        /// <summary>
        /// Reads the group-admin flag from the principal user's record after the token check.
        /// </summary>
        public bool GroupAdmin(string address, string token)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
            UserRecord userRecord = Galranex.MailServer.Data.Users.GetUserRecord(serverSettings.ConnectionString, userName, domainGroup);
            return userRecord.GroupAdmin;
        }
        /// <summary>
        /// Same path as GroupAdmin, but it returns the server-wide admin flag.
        /// </summary>
        public bool ServerAdmin(string address, string token)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
            UserRecord userRecord = Galranex.MailServer.Data.Users.GetUserRecord(serverSettings.ConnectionString, userName, domainGroup);
            return userRecord.ServerAdmin;
        }
        /// <summary>
        /// Combined form of CountMessagesInFolder: one GetCountAndUnread call fills both numbers,
        /// which are returned in a FolderInfo. Both start at -1, so a -1 in the result means that
        /// value was not assigned by the data call.
        /// </summary>
        public FolderInfo CountMessages(string address, string token, string folderName)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);
            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.ListRight)
                throw new Exception("You do not have right to access this folder");
            int total = -1;
            int unseen = -1;
            Galranex.MailServer.Data.Mailboxes.GetCountAndUnread(serverSettings.ConnectionString, fullFolderName, ref total, ref unseen);
            FolderInfo info = new FolderInfo();
            info.TotalMessages = total;
            info.UnseenMessages = unseen;
            return info;

        }

        /// <summary>
        /// Copies the stored user record into a remoting UserSettings object. UserName is set to
        /// the principal address used for the token, not to the stored user name. All date and
        /// last-login fields are copied too.
        /// </summary>
        public UserSettings GetUserSettings(string address, string token)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";

            GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
            UserRecord userRecord = Galranex.MailServer.Data.Users.GetUserRecord(serverSettings.ConnectionString, userName, domainGroup);
            UserSettings userSettings = new UserSettings();
            userSettings.RecNo = userRecord.RecNo;
            userSettings.UserName = address;
            // password and confirm password intentionally left blank
            // intentional! don't remove these lines
            userSettings.Password = "";
            userSettings.ConfirmPassword = "";

            userSettings.RealName = userRecord.RealName;
            userSettings.NoGreylisting = userRecord.NoGreylisting;
            userSettings.NoGlobalFiltering = userRecord.NoGlobalFiltering;
            userSettings.SameAsLogin = userRecord.SameAsLogin;
            userSettings.ReturnAddress = userRecord.ReturnAddress;
            userSettings.ForwardAddress = userRecord.ForwardAddress;
            userSettings.KeepCopies = userRecord.KeepCopies;
            userSettings.WhiteList = userRecord.WhiteList;
            userSettings.AlternateEmail = userRecord.AlternateEmail;
            userSettings.PageSize = userRecord.PageSize;
            userSettings.DefaultContentType = userRecord.DefaultContentType;
            userSettings.DefaultCharset = userRecord.DefaultCharset;
            userSettings.DefaultEncoding = userRecord.DefaultEncoding;
            userSettings.UseIFrame = userRecord.UseIFrame;
            userSettings.UseTrashFolder = userRecord.UseTrashFolder;
            userSettings.InboxFolderName = userRecord.InboxFolderName;
            userSettings.LastLoginDateTime = userRecord.LastLoginDateTime;
            userSettings.LastLoginProtocol = userRecord.LastLoginProtocol;
            userSettings.LastLoginIPAddress = userRecord.LastLoginIPAddress;
            userSettings.LastActivityDate = userRecord.LastActivityDate;
            userSettings.LastPasswordChangedDate = userRecord.LastPasswordChangedDate;
            userSettings.CreationDate = userRecord.CreationDate;
            return userSettings;
        }
        /// <summary>
        /// Reads the current record, overwrites the editable fields and all date and last-login
        /// fields with the client's values, then saves with UpdateUser. Because the record is read
        /// fresh, fields not assigned here keep their stored values.
        /// </summary>
        public void UpdateUserSettings(string address, string token, UserSettings userSettings)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
            UserRecord userRecord = Galranex.MailServer.Data.Users.GetUserRecord(serverSettings.ConnectionString, userName, domainGroup);
            // The password fields are copied exactly as sent, so the blank values GetUserSettings
            // hands out reach UpdateUser unchanged when the client does not fill them.
            userRecord.Password = userSettings.Password;
            userRecord.ConfirmPassword = userSettings.ConfirmPassword;

            userRecord.RealName = userSettings.RealName;
            userRecord.NoGreylisting = userSettings.NoGreylisting;
            userRecord.NoGlobalFiltering = userSettings.NoGlobalFiltering;
            userRecord.SameAsLogin = userSettings.SameAsLogin;
            userRecord.ReturnAddress = userSettings.ReturnAddress;
            userRecord.ForwardAddress = userSettings.ForwardAddress;
            userRecord.KeepCopies = userSettings.KeepCopies;
            userRecord.WhiteList = userSettings.WhiteList;
            userRecord.AlternateEmail = userSettings.AlternateEmail;
            userRecord.PageSize = userSettings.PageSize;
            userRecord.DefaultContentType = userSettings.DefaultContentType;
            userRecord.DefaultCharset = userSettings.DefaultCharset;
            userRecord.DefaultEncoding = userSettings.DefaultEncoding;
            userRecord.UseIFrame = userSettings.UseIFrame;
            userRecord.UseTrashFolder = userSettings.UseTrashFolder;
            userRecord.InboxFolderName = userSettings.InboxFolderName;
            // Last-login and date fields come back from the client too, so the values sent here
            // replace the stored ones on save.
            userRecord.LastLoginDateTime = userSettings.LastLoginDateTime;
            userRecord.LastLoginProtocol = userSettings.LastLoginProtocol;
            userRecord.LastLoginIPAddress = userSettings.LastLoginIPAddress;
            userRecord.LastActivityDate = userSettings.LastActivityDate;
            userRecord.LastPasswordChangedDate = userSettings.LastPasswordChangedDate;
            userRecord.CreationDate = userSettings.CreationDate;
            Galranex.MailServer.Data.Users.UpdateUser(serverSettings.ConnectionString, userRecord,
                new SqlServerOptions(serverSettings.ConnectionString));
        }
        /// <summary>
        /// Projects the autoresponder columns of the user record, plus its record number, into an
        /// AutoresponderSettings object.
        /// </summary>
        public AutoresponderSettings GetAutoresponderSettings(string address, string token)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";

            GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
            UserRecord userRecord = Galranex.MailServer.Data.Users.GetUserRecord(serverSettings.ConnectionString, userName, domainGroup);
            AutoresponderSettings autoresponderSettings = new AutoresponderSettings();
            autoresponderSettings.RecNo = userRecord.RecNo;
            autoresponderSettings.Enabled = userRecord.AutoresponderEnabled;
            autoresponderSettings.Subject = userRecord.AutoresponderSubject;
            autoresponderSettings.Body = userRecord.AutoresponderBody;
            autoresponderSettings.Encoding = userRecord.AutoresponderEncoding;
            autoresponderSettings.Charset = userRecord.AutoresponderCharset;
            autoresponderSettings.Hours = userRecord.AutoResponderHours;
            return autoresponderSettings;
        }

        /// <summary>
        /// Writes only the autoresponder fields into a freshly read record before saving, so
        /// settings edited elsewhere are not touched.
        /// </summary>
        public void UpdateAutoresponderSettings(string address, string token,
        AutoresponderSettings autoresponderSettings)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";

            GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
            UserRecord userRecord = Galranex.MailServer.Data.Users.GetUserRecord(serverSettings.ConnectionString, userName, domainGroup);
            userRecord.AutoresponderEnabled = autoresponderSettings.Enabled;
            userRecord.AutoresponderSubject = autoresponderSettings.Subject;
            userRecord.AutoresponderBody = autoresponderSettings.Body;
            userRecord.AutoresponderEncoding = autoresponderSettings.Encoding;
            userRecord.AutoresponderCharset = autoresponderSettings.Charset;
            userRecord.AutoResponderHours = autoresponderSettings.Hours;
            // blank out the password.
            userRecord.Password = "";
            userRecord.ConfirmPassword = "";
            Galranex.MailServer.Data.Users.UpdateUser(serverSettings.ConnectionString, userRecord,
                new SqlServerOptions(serverSettings.ConnectionString));
        }
        /// <summary>
        /// Projects the text-filter, attachment-filter and junk-folder fields of the user record
        /// into FilterSettings, with the record number for reference.
        /// </summary>
        public FilterSettings GetFilterSettings(string address, string token)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";

            GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
            UserRecord userRecord = Galranex.MailServer.Data.Users.GetUserRecord(serverSettings.ConnectionString, userName, domainGroup);
            FilterSettings filterSettings = new FilterSettings();
            filterSettings.RecNo = userRecord.RecNo;
            filterSettings.TextFiltersDisabled = userRecord.TextFiltersDisabled;
            filterSettings.TextFilters = userRecord.TextFilters;
            filterSettings.TextFiltersCaseSensitive = userRecord.TextFiltersCaseSensitive;
            filterSettings.TextFiltersScanBodies = userRecord.TextFiltersScanBodies;
            filterSettings.AttFiltersDisabled = userRecord.AttFiltersDisabled;
            filterSettings.AttFilters = userRecord.AttFilters;
            filterSettings.UseJunkFolder = userRecord.UseJunkFolder;
            filterSettings.JunkFolderName = userRecord.JunkFolderName;
            return filterSettings;
        }
        /// <summary>
        /// Counterpart of GetFilterSettings, with the same read, modify and save order as
        /// UpdateAutoresponderSettings.
        /// </summary>
        public void UpdateFilterSettings(string address, string token, FilterSettings filterSettings)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";

            GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
            UserRecord userRecord = Galranex.MailServer.Data.Users.GetUserRecord(serverSettings.ConnectionString, userName, domainGroup);
            userRecord.TextFiltersDisabled = filterSettings.TextFiltersDisabled;
            userRecord.TextFilters = filterSettings.TextFilters;
            userRecord.TextFiltersCaseSensitive = filterSettings.TextFiltersCaseSensitive;
            userRecord.TextFiltersScanBodies = filterSettings.TextFiltersScanBodies;
            userRecord.AttFiltersDisabled = filterSettings.AttFiltersDisabled;
            userRecord.AttFilters = filterSettings.AttFilters;
            userRecord.UseJunkFolder = filterSettings.UseJunkFolder;
            userRecord.JunkFolderName = filterSettings.JunkFolderName;
            // blank out the password
            userRecord.Password = "";
            userRecord.ConfirmPassword = "";
            Galranex.MailServer.Data.Users.UpdateUser(serverSettings.ConnectionString, userRecord,
                new SqlServerOptions(serverSettings.ConnectionString));
        }

        /// <summary>
        /// Returns the message body for a uid after requiring ReadRight on the resolved folder.
        /// </summary>
        public string GetMessageBody(string address, string token, string folderName, int uid)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);
            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.ReadRight)
                throw new Exception("You do not have rights to access this item");
            return Galranex.MailServer.Data.Mailboxes.GetMessageBody(serverSettings.ConnectionString, fullFolderName, uid);
        }
        /// <summary>
        /// Same checks as GetMessageBody, but returns the header text for the uid.
        /// </summary>
        public string GetMessageHeaders(string address, string token, string folderName, int uid)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);
            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);
            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.ReadRight)
                throw new Exception("You do not have rights to access this item");
            return Galranex.MailServer.Data.Mailboxes.GetMessageHeaders(serverSettings.ConnectionString, fullFolderName, uid);
        }
        /// <summary>
        /// Same ReadRight check as the body and header readers; returns the date stored for the
        /// message via RetrieveMessageDateTime.
        /// </summary>
        public DateTime GetMessageDateTime(string address, string token, string folderName, int uid)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);
            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.ReadRight)
                throw new Exception("You do not have rights to access this item");

            return Galranex.MailServer.Data.Mailboxes.RetrieveMessageDateTime(serverSettings.ConnectionString, fullFolderName, uid);
        }
        /// <summary>
        /// Unlike the other flag setters, this one identifies the message by its database record
        /// number alone, so its folder is found from the stored mailbox id. An id that begins with
        /// the user folder's id plus "_" counts as one of the user's own folders. Otherwise every
        /// directory under SharedPath is searched recursively and converted to a mailbox id, and
        /// the first exact match is taken.
        /// </summary>
        public void ToggleFlaggedFlag(string address, string token, int dbRecNo)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            // the message must be in one of the user's folders, or in a shared folder that the user may write to
            string mailboxId = Galranex.MailServer.Data.Mailboxes.GetMailboxId(serverSettings.ConnectionString, dbRecNo);
            string userFolder = MakeUserFolderName(userName, domainGroup);
            // In the own-folder case the user directory itself is passed to the rights check.
            // Array.Find returns null when no shared directory matches, and the null test below
            // turns that into a refusal.
            string folderName = mailboxId.StartsWith(Galranex.MailServer.Data.Mailboxes.MakeMailboxId(userFolder) + "_") ? userFolder
                : Array.Find(Directory.GetDirectories(serverSettings.SharedPath, "*", SearchOption.AllDirectories), dir => Galranex.MailServer.Data.Mailboxes.MakeMailboxId(dir) == mailboxId);
            if (folderName == null || !GetRightsRecord(recNo, folderName).WriteRight)
                throw new Exception("You do not have rights to perform this action");
            Galranex.MailServer.Data.Mailboxes.ToggleFlaggedFlag(serverSettings.ConnectionString, dbRecNo);
        }
        /// <summary>
        /// Single-uid form: requires WriteRight on the resolved folder, then sets or clears the
        /// seen flag according to onOff.
        /// </summary>
        public void SetSeenFlag(string address, string token, string folderName, int uid, bool onOff)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);
            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.WriteRight)
                throw new Exception("You do not have rights to perform this action");
            Galranex.MailServer.Data.Mailboxes.SetSeenFlag(serverSettings.ConnectionString, fullFolderName, uid, onOff);
        }
        /// <summary>
        /// Array form of SetSeenFlag. One rights check covers all uids, which are passed to the
        /// data layer together.
        /// </summary>
        public void SetSeenFlag(string address, string token, string folderName, int[] uids, bool onOff)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);

            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.WriteRight)
                throw new Exception("You do not have rights to perform this action");

            Galranex.MailServer.Data.Mailboxes.SetSeenFlag(serverSettings.ConnectionString, fullFolderName, uids, onOff);
        }
        /// <summary>
        /// Sets or clears the recent flag under WriteRight. GetWebItems also resets recent flags
        /// for a whole folder through ResetRecent.
        /// </summary>
        public void SetRecentFlag(string address, string token, string folderName, int uid, bool onOff)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);

            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.WriteRight)
                throw new Exception("You do not have rights to perform this action");

            Galranex.MailServer.Data.Mailboxes.SetRecentFlag(serverSettings.ConnectionString, fullFolderName, uid, onOff);
        }
        /// <summary>
        /// Draft-flag counterpart, with the same WriteRight requirement.
        /// </summary>
        public void SetDraftFlag(string address, string token, string folderName, int uid, bool onOff)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);
            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.WriteRight)
                throw new Exception("You do not have rights to perform this action");

            Galranex.MailServer.Data.Mailboxes.SetDraftFlag(serverSettings.ConnectionString, fullFolderName, uid, onOff);
        }
        /// <summary>
        /// Marking a message deleted needs only WriteRight, like the other flags, while
        /// PurgeAllMarked and the wipe methods require DeleteRight.
        /// </summary>
        public void SetDeletedFlag(string address, string token, string folderName, int uid, bool onOff)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);

            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.WriteRight)
                throw new Exception("You do not have rights to perform this action");

            Galranex.MailServer.Data.Mailboxes.SetDeletedFlag(serverSettings.ConnectionString, fullFolderName, uid, onOff);
        }
        /// <summary>
        /// Array form of SetDeletedFlag. The wipe methods call the same data-layer overload
        /// directly after their own DeleteRight check.
        /// </summary>
        public void SetDeletedFlag(string address, string token, string folderName, int[] uids, bool onOff)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);

            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.WriteRight)
                throw new Exception("You do not have rights to perform this action");

            Galranex.MailServer.Data.Mailboxes.SetDeletedFlag(serverSettings.ConnectionString, fullFolderName, uids, onOff);
        }
        /// <summary>
        /// Sets the flagged state for one uid in a named folder, whereas ToggleFlaggedFlag flips it
        /// by database record number.
        /// </summary>
        public void SetFlaggedFlag(string address, string token, string folderName, int uid, bool onOff)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);

            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.WriteRight)
                throw new Exception("You do not have rights to perform this action");

            Galranex.MailServer.Data.Mailboxes.SetFlaggedFlag(serverSettings.ConnectionString, fullFolderName, uid, onOff);
        }
        /// <summary>
        /// Array form of SetFlaggedFlag under one WriteRight check.
        /// </summary>
        public void SetFlaggedFlag(string address, string token, string folderName, int[] uids, bool onOff)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);

            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.WriteRight)
                throw new Exception("You do not have rights to perform this action");

            Galranex.MailServer.Data.Mailboxes.SetFlaggedFlag(serverSettings.ConnectionString, fullFolderName, uids, onOff);
        }
        /// <summary>
        /// Answered flag for one uid under WriteRight; no array form of this setter exists.
        /// </summary>
        public void SetAnsweredFlag(string address, string token, string folderName, int uid, bool onOff)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);

            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.WriteRight)
                throw new Exception("You do not have rights to perform this action");

            Galranex.MailServer.Data.Mailboxes.SetAnsweredFlag(serverSettings.ConnectionString, fullFolderName, uid, onOff);
        }

        /// <summary>
        /// Reads all six flags of one message into the caller's ref variables. It needs only
        /// ListRight, the level used for counting and paging, not ReadRight. Over remoting, ref
        /// parameters are sent back to the client when the call returns.
        /// </summary>
        public void RetrieveFlags(string address, string token, string folderName, int uid, ref bool seen,
            ref bool answered, ref bool flagged, ref bool deleted, ref bool draft, ref bool recent)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);

            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.ListRight)
                throw new Exception("You do not have rights to access this folder");

            Galranex.MailServer.Data.Mailboxes.RetrieveFlags(serverSettings.ConnectionString, fullFolderName, uid,
                ref seen, ref answered, ref flagged, ref deleted, ref draft, ref recent);
        }

        /// <summary>
        /// Both names go through MakeMailboxFolderName, so either can resolve to a shared folder.
        /// WriteRight is checked on the destination before the copy.
        /// </summary>
        public void CopyMessage(string address, string token, string sourceFolderName,
            string destFoldereName, int uid)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string sourceFullFolderName = MakeMailboxFolderName(userName, domainGroup, sourceFolderName);
            string destFullFolderName = MakeMailboxFolderName(userName, domainGroup, destFoldereName);

            RightsRecord rightsRecord = GetRightsRecord(recNo, destFullFolderName);
            if (!rightsRecord.WriteRight)
                throw new Exception("You do not have rights to perform this action");

            // totalMessages and maxMessages receive values from CopyMessage by ref; they are not
            // returned to the client.
            int totalMessages = 0;
            int maxMessages = 0;
            Galranex.MailServer.Data.Mailboxes.CopyMessage(serverSettings.ConnectionString, uid, sourceFullFolderName,
                destFullFolderName, ref totalMessages, ref maxMessages);
        }

        /// <summary>
        /// Stores raw message data as a new message in the resolved folder after a WriteRight
        /// check. The file name comes from StringUtils.GenerateUid and the received time is the
        /// server's local DateTime.Now. The int returned is whatever PutToMailbox returns.
        /// </summary>
        public int AddMessage(string address, string token, string folderName, string data)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);

            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.WriteRight)
                throw new Exception("You do not have rights to perform this action");

            string fileName = Galranex.MailServer.Utils.StringUtils.GenerateUid();
            return Galranex.MailServer.Data.Mailboxes.PutToMailbox(serverSettings.ConnectionString, fullFolderName, fileName, DateTime.Now, data, false);
        }

        /// <summary>
        /// Requires DeleteRight on the resolved folder, then calls PurgeAllMarked for it.
        /// </summary>
        public void PurgeAllMarked(string address, string token, string folderName, bool updateUsage)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);

            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.DeleteRight)
                throw new Exception("You do not have rights to perform this action");

            Galranex.MailServer.Data.Mailboxes.PurgeAllMarked(serverSettings.ConnectionString, fullFolderName);
        }

        /// <summary>
        /// Empties a folder in two data steps. Every uid from GetAllUids gets its deleted flag set,
        /// then PurgeAllMarked runs on the folder, so the flags are in place before the purge. An
        /// empty folder gives an empty array for the first step.
        /// </summary>
        public void WipeMessagesFromFolder(string address, string token, string folderName, bool updateUsage)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);

            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.DeleteRight)
                throw new Exception("You do not have rights to perform this action");

            // The uid list is read once, so a message added after this read is not part of the
            // marking step.
            List<int> uids = Galranex.MailServer.Data.Mailboxes.GetAllUids(serverSettings.ConnectionString, fullFolderName);
            Galranex.MailServer.Data.Mailboxes.SetDeletedFlag(serverSettings.ConnectionString, fullFolderName, uids.ToArray(), true);
            Galranex.MailServer.Data.Mailboxes.PurgeAllMarked(serverSettings.ConnectionString, fullFolderName);
        }

        /// <summary>
        /// Same two steps as the other overload, limited to the uids GetOldMessages returns for
        /// beforeDateTime.
        /// </summary>
        public void WipeMessagesFromFolder(string address, string token, string folderName, bool updateUsage,
            DateTime beforeDateTime)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            string fullFolderName = MakeMailboxFolderName(userName, domainGroup, folderName);

            RightsRecord rightsRecord = GetRightsRecord(recNo, fullFolderName);
            if (!rightsRecord.DeleteRight)
                throw new Exception("You do not have rights to perform this action");

           List<int> uids = Galranex.MailServer.Data.Mailboxes.GetOldMessages(serverSettings.ConnectionString, fullFolderName,
                beforeDateTime);
            Galranex.MailServer.Data.Mailboxes.SetDeletedFlag(serverSettings.ConnectionString, fullFolderName, uids.ToArray(), true);
            Galranex.MailServer.Data.Mailboxes.PurgeAllMarked(serverSettings.ConnectionString, fullFolderName);
        }

        /// <summary>
        /// Every path through this method ends in an exception. It throws "What is paranoid?" when
        /// serverSettings.Paranoid is off and "Paranoid is not enabled" otherwise. The address is
        /// resolved first, so an error from that lookup surfaces before either.
        /// </summary>
        public void SubmitToParanoid(string address, string token, string account, string recipient, 
            string folderName, int uid)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!serverSettings.Paranoid)
                throw new Exception("What is paranoid?");
            SqlServerOptions options = new SqlServerOptions(serverSettings.ConnectionString);

            throw new Exception("Paranoid is not enabled");
        }

        /// <summary>
        /// Ends in one of the same two exceptions as SubmitToParanoid, chosen by
        /// serverSettings.Paranoid; its other arguments do not change the outcome.
        /// </summary>
        public void SubmitToParanoidList(string address, string token, string account, bool whiteList, string theAddress)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!serverSettings.Paranoid)
                throw new Exception("What is paranoid?");
            SqlServerOptions options = new SqlServerOptions(serverSettings.ConnectionString);

            throw new Exception("Paranoid is not enabled");
        }

        /// <summary>
        /// Converts each contact record owned by the user's record number into a remoting
        /// ContactRec, keeping RecNo, Name, Shortcut and Email. A user with no contacts gets an
        /// empty list.
        /// </summary>
        public List<ContactRec> GetContactRecs(string address, string token)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);
            List<ContactRec> list = new List<ContactRec>();
            List<Galranex.MailServer.Data.ContactRecord> contactRecords = Galranex.MailServer.Data.Contacts.GetContactsForUser(serverSettings.ConnectionString, recNo);
            foreach (Galranex.MailServer.Data.ContactRecord contactRecord in contactRecords)
            {
                ContactRec contactRec = new ContactRec();
                contactRec.RecNo = contactRecord.RecNo;
                contactRec.Name = contactRecord.Name;
                contactRec.Shortcut = contactRecord.Shortcut;
                contactRec.Email = contactRecord.Email;
                list.Add(contactRec);
            }
            return list;

        }
        /// <summary>
        /// The contact is fetched by its own record number and returned only if its UserRecNo
        /// equals the caller's. A missing record and another user's record raise the same
        /// exception, so the two cases look alike to callers.
        /// </summary>
        public ContactRec GetContactRec(string address, string token, int recNo)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            string userName = "";
            string domainGroup = "";
            int userRecNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref userRecNo);

            Galranex.MailServer.Data.ContactRecord contactRecord = Galranex.MailServer.Data.Contacts.GetContactRecord(
                serverSettings.ConnectionString, recNo);
            // The null test comes first, so UserRecNo is read only on a record that exists.
            if (contactRecord == null || contactRecord.UserRecNo != userRecNo)
                throw new Exception("You do not have rights to access this item");
            ContactRec contactRec = new ContactRec();
            contactRec.RecNo = contactRecord.RecNo;
            contactRec.Name = contactRecord.Name;
            contactRec.Shortcut = contactRecord.Shortcut;
            contactRec.Email = contactRecord.Email;
            return contactRec;
        }

        /// <summary>
        /// Ownership is checked on the stored record before anything is written.
        /// </summary>
        public void UpdateContactRec(string address, string token, ContactRec contactRec)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);

            Galranex.MailServer.Data.ContactRecord existingRecord = Galranex.MailServer.Data.Contacts.GetContactRecord(
                serverSettings.ConnectionString, contactRec.RecNo);
            if (existingRecord == null || existingRecord.UserRecNo != recNo)
                throw new Exception("You do not have rights to perform this action");

            Galranex.MailServer.Data.ContactRecord contactRecord = new Galranex.MailServer.Data.ContactRecord();
            contactRecord.RecNo = contactRec.RecNo;
            // UserRecNo comes from the caller's own lookup, not from the client object, so the
            // owner recorded by the update is always the caller.
            contactRecord.UserRecNo = recNo;
            contactRecord.Name=contactRec.Name;
            contactRecord.Shortcut=contactRec.Shortcut;
            contactRecord.Email=contactRec.Email;
            Galranex.MailServer.Data.Contacts.UpdateContactRecord(serverSettings.ConnectionString,
                contactRecord);
        }
        /// <summary>
        /// Same ownership test as GetContactRec, applied before deleting by record number.
        /// </summary>
        public void DeleteContactRec(string address, string token, int recNo)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            string userName = "";
            string domainGroup = "";
            int userRecNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref userRecNo);
            Galranex.MailServer.Data.ContactRecord existingRecord = Galranex.MailServer.Data.Contacts.GetContactRecord(
                serverSettings.ConnectionString, recNo);
            if (existingRecord == null || existingRecord.UserRecNo != userRecNo)
                throw new Exception("You do not have rights to perform this action");

            Galranex.MailServer.Data.Contacts.DeleteContactRecord(serverSettings.ConnectionString,
                recNo);
        }
        /// <summary>
        /// New contacts are always owned by the caller's record number. RecNo from the client is
        /// not copied, so it keeps the ContactRecord default on the way to AddContactRecord.
        /// </summary>
        public void AddContactRec(string address, string token, ContactRec contactRec)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);


            Galranex.MailServer.Data.ContactRecord contactRecord = new Galranex.MailServer.Data.ContactRecord();
            contactRecord.UserRecNo = recNo;
            contactRecord.Name = contactRec.Name;
            contactRecord.Shortcut = contactRec.Shortcut;
            contactRecord.Email = contactRec.Email;
            Galranex.MailServer.Data.Contacts.AddContactRecord(serverSettings.ConnectionString,
                contactRecord);
        }
        /// <summary>
        /// Adds a contact for each principal user in the caller's domain group whose user name is
        /// not already a shortcut in the caller's contacts. Running it again adds only users that
        /// have no such shortcut yet. Name is the user's real name, Shortcut the user name, and
        /// Email the return address.
        /// </summary>
        public void ImportContacts(string address, string token)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            string userName = "";
            string domainGroup = "";
            int recNo = -1;
            GetUserNameDomainGroupAndRecNo(address, ref userName, ref domainGroup, ref recNo);
            // Each entry of this list is passed to GetUserRecord as a user name together with the
            // caller's domain group; entries that give a null record are skipped.
            List<string> userNames = Galranex.MailServer.Data.Users.GetPrincipalUsers(serverSettings.ConnectionString, domainGroup);
            foreach (string userAddress in userNames)
            {
                    
                Galranex.MailServer.Data.UserRecord userRecord=Galranex.MailServer.Data.Users.GetUserRecord(serverSettings.ConnectionString, userAddress, domainGroup);
                if (userRecord != null)
                {
                    string returnAddress = userRecord.ReturnAddress;
                    // Only an exactly empty return address falls back to the user name; a
                    // whitespace-only value is kept as is.
                    if (returnAddress == "")
                        returnAddress = userRecord.UserName;

                    // ShortcutExists is checked for the caller's record number and the other
                    // user's name. A contact the caller already has with that shortcut, however it
                    // was added, blocks the import of that user.
                    if (!Galranex.MailServer.Data.Contacts.ShortcutExists(serverSettings.ConnectionString, recNo,
                        userRecord.UserName))
                    {
                        Galranex.MailServer.Data.ContactRecord contact = new Galranex.MailServer.Data.ContactRecord();
                        contact.UserRecNo = recNo;
                        contact.Name = userRecord.RealName;
                        contact.Shortcut = userRecord.UserName;
                        contact.Email = returnAddress;
                        Galranex.MailServer.Data.Contacts.AddContactRecord(serverSettings.ConnectionString,
                             contact);
                    }
                }
            }
        }

        public List<ParanoidListRecord> GetParanoidListRecords(string address, string token, string u, string d,
            int whiteList)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            // Comparing against the principal address means a caller signed in through an alias
            // must name the principal account here.
            if (string.Compare(u + "@" + d, address, true) != 0)
                throw new Exception("You do not have rights to access this item");

            return Galranex.MailServer.Data.ParanoidLists.GetAllRecords(MakeParanoidConnectionString(), u, d, whiteList);
        }

        public void DeleteParanoidListRecord(string address, string token, ParanoidListRecord paranoidListRecord)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            // IsAccountRecord must confirm the record number belongs to the account built from the
            // user name and domain picked from the principal address. The whole client object is
            // then passed to DeleteRecord.
            if (!Galranex.MailServer.Data.ParanoidLists.IsAccountRecord(MakeParanoidConnectionString(), paranoidListRecord.RecNo,
                Galranex.MailServer.Utils.StringUtils.PickUserName(address), Galranex.MailServer.Utils.StringUtils.PickDomain(address)))
                throw new Exception("You do not have rights to perform this action");
            Galranex.MailServer.Data.ParanoidLists.DeleteRecord(MakeParanoidConnectionString(), paranoidListRecord);
        }

        /// <summary>
        /// Same IsAccountRecord test as the delete, keyed on the client-supplied RecNo; the
        /// record's other fields are then written as sent.
        /// </summary>
        public void UpdateParanoidListRecord(string address, string token, ParanoidListRecord paranoidListRecord)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");

            if (!Galranex.MailServer.Data.ParanoidLists.IsAccountRecord(MakeParanoidConnectionString(), paranoidListRecord.RecNo,
                Galranex.MailServer.Utils.StringUtils.PickUserName(address), Galranex.MailServer.Utils.StringUtils.PickDomain(address)))
                throw new Exception("You do not have rights to perform this action");
            Galranex.MailServer.Data.ParanoidLists.UpdateRecord(MakeParanoidConnectionString(), paranoidListRecord);
        }

        /// <summary>
        /// Token-checked existence test for the account u@d in the list database.
        /// </summary>
        public bool ParanoidAccountExists(string address, string token, string u, string d)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            if (!TokenIsValid(address, token))
                throw new Exception("Invalid validation token");
            return Galranex.MailServer.Data.ParanoidLists.AccountExists(MakeParanoidConnectionString(), u, d);
        }

        /// <summary>
        /// Uses the configured list connection string when it is non-empty. Otherwise it copies the
        /// main connection string and switches its InitialCatalog to "paranoid", keeping the other
        /// settings. Each list method calls this afresh, sometimes twice in one request.
        /// </summary>
        private string MakeParanoidConnectionString()
        {
            if (serverSettings.ParanoidConnectionString != "")
                return serverSettings.ParanoidConnectionString;
            else
            {
                System.Data.SqlClient.SqlConnectionStringBuilder builder=
                    new System.Data.SqlClient.SqlConnectionStringBuilder(serverSettings.ConnectionString);
                // Only the database name changes, so the list database is expected on the same
                // server and with the same credentials as the main one.
                builder.InitialCatalog = "paranoid";
                return builder.ToString();
            }
        }

        /// <summary>
        /// Needs no token. Paranoid and ShowImportContacts are copied from the server settings, and
        /// ParanoidEnabled is always false.
        /// </summary>
        public GeneralSettings GetGeneralSettings()
        {
            SqlServerOptions options = new SqlServerOptions(serverSettings.ConnectionString);
            GeneralSettings generalSettings = new GeneralSettings();
            generalSettings.Paranoid = serverSettings.Paranoid;
            generalSettings.ParanoidEnabled = false;
            generalSettings.ShowImportContacts = serverSettings.ShowImportContacts;
            return generalSettings;
        }

        /// <summary>
        /// Authorized by the server-wide remoting password instead of a session token. The user's
        /// record is fetched by record number, and its alternate email is returned trimmed, or ""
        /// when no record is found.
        /// </summary>
        public string GetAlternateEmail(string address, string remotingPassword)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            SqlServerOptions options = new SqlServerOptions(serverSettings.ConnectionString);
            // A blank stored remoting password refuses every request, so this path stays closed
            // until a password is configured on the server.
            if (options.RemotingPassword == "")
                throw new Exception("Remoting password on the server is blank.  Can not retrieve information");

            // string.Compare without ignoreCase is case-sensitive, so "Secret" and "secret" do not
            // match.
            if (string.Compare(remotingPassword, options.RemotingPassword) != 0)
                throw new Exception("Invalid remoting password");
            string userName = "";
            string domainGroup = "";
            int userRecNo = -1;
            Galranex.MailServer.Data.Users.GetUserNameDomainGroupAndRecNo(serverSettings.ConnectionString, address,
                ref userName, ref domainGroup, ref userRecNo);
            // Fetched by record number, so it finds the principal user's record even when the
            // request named an alias.
            Galranex.MailServer.Data.UserRecord userRecord=Galranex.MailServer.Data.Users.GetUserRecord(serverSettings.ConnectionString, userRecNo);
            if (userRecord == null) // should never happen
                return "";

            return userRecord.AlternateEmail.Trim();
        }
        /// <summary>
        /// Uses the same remoting-password gate as GetAlternateEmail and adds a rule that the new
        /// password is not "".
        /// </summary>
        public void SetNewPassword(string address, string remotingPassword, string newPassword)
        {
            address = Galranex.MailServer.Data.Users.GetPrincipalUserAddress(serverSettings.ConnectionString,
                address);
            SqlServerOptions options = new SqlServerOptions(serverSettings.ConnectionString);
            if (options.RemotingPassword == "")
                throw new Exception("Remoting password on the server is blank.  Can not retrieve information");
            if (string.Compare(remotingPassword, options.RemotingPassword) != 0)
                throw new Exception("Invalid remoting password");
            if (newPassword == "")
                throw new Exception("New password cannot be blank");
            string userName = "";
            string domainGroup = "";
            int userRecNo = -1;
            Galranex.MailServer.Data.Users.GetUserNameDomainGroupAndRecNo(serverSettings.ConnectionString, address,
                ref userName, ref domainGroup, ref userRecNo);
            Galranex.MailServer.Data.UserRecord userRecord = Galranex.MailServer.Data.Users.GetUserRecord(serverSettings.ConnectionString, userRecNo);
            // The same value goes into Password and ConfirmPassword, so the pair always agrees
            // when UpdateUser receives the record.
            userRecord.Password = newPassword;
            userRecord.ConfirmPassword = newPassword;
            Galranex.MailServer.Data.Users.UpdateUser(serverSettings.ConnectionString, userRecord,
                new SqlServerOptions(serverSettings.ConnectionString));
        }
        /// <summary>
        /// Lets a client find out whether GetAlternateEmail and SetNewPassword can succeed at all.
        /// It returns true when the stored remoting password is non-empty, and needs no token.
        /// </summary>
        public bool RemotingPasswordExists()
        {
            SqlServerOptions options = new SqlServerOptions(serverSettings.ConnectionString);
            return options.RemotingPassword != "";
        }

    }
}
