/*
 * Imports an exported mail server setup from a folder into the server's database and user
 * directories. DoConversion loads Settings.xml from the import folder and checks its
 * ServerSettings root and version attribute. It then passes the UserAccounts section to
 * ProcessUserAccounts and the Mailbags section to ProcessMailbags, in that order. For each domain,
 * the account pass creates or reuses a domain group and adds domain aliases, users, user aliases,
 * mailbox folders with messages read from .eml files, address book contacts and distribution
 * lists. Records that already exist are skipped rather than changed, and every step reports to the
 * log delegate. Many text fields in the export are Base64-encoded UTF-8.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Text;
using Galranex.Internet;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
    public class ImportManager
    {
        /// <summary>
        /// Created once per instance. Every database call below uses its ConnectionString, and
        /// every mailbox path is built from its UsersPath.
        /// </summary>
        IServerSettings serverSettings = new XmlServerSettings(true);
        /// <summary>
        /// Folder that holds Settings.xml, the .eml message files and the distribution list files;
        /// each file name found in the export is combined with it.
        /// </summary>
        string importFolderName = "";
        UpdateLogDelegate updateLog = null;

        /// <summary>
        /// The field starts as null, so += leaves the passed delegate as its only subscriber;
        /// passing null keeps logging off, because AddToLog checks for null.
        /// </summary>
        public ImportManager(string folderName, UpdateLogDelegate updateLog)
        {
            importFolderName = folderName;
            this.updateLog += updateLog;
        }

        /// <summary>
        /// Sends each message with this manager as the sender, and does nothing when no delegate
        /// was given.
        /// </summary>
        void AddToLog(string str)
        {
            if (updateLog != null)
                updateLog(this, str);
        }

        /// <summary>
        /// A domain counts as existing when the lookup returns a non-empty group name; a null or
        /// empty result means it was not found.
        /// </summary>
        bool DomainAlreadyExists(string domainName)
        {
            string domainGroup = DomainsAndGroups.GetDomainGroupByDomainName(serverSettings.ConnectionString, domainName);
            return (!string.IsNullOrEmpty(domainGroup));
        }

        /// <summary>
        /// Any record number of 0 or more counts as an existing user, and -1 means not found.
        /// </summary>
        bool UserExists(string userName, string domainGroup)
        {
            int userRecNo = Users.GetUserRecNo(serverSettings.ConnectionString, userName, domainGroup);
            return (userRecNo > -1);
        }

        bool DomainGroupExists(string domainGroup)
        {
            return DomainsAndGroups.DomainGroupExists(serverSettings.ConnectionString, domainGroup);
        }

        /// <summary>
        /// Builds UsersPath, the group name and a trailing backslash; for example, group "Group of
        /// example.com" gives UsersPath + "\Group of example.com\".
        /// </summary>
        string MakeDomainGroupFolderName(string domainGroup)
        {
            return serverSettings.UsersPath + "\\" + domainGroup + "\\";
        }

        /// <summary>
        /// Decodes Base64 into bytes and reads them as UTF-8; text that isn't valid Base64 throws
        /// FormatException to the caller.
        /// </summary>
        string Base64Decode(string str)
        {
            byte[] binary = Convert.FromBase64String(str);
            return Encoding.UTF8.GetString(binary);
        }

        /// <summary>
        /// Each child of the UserAccounts node is one domain. Everything imported for that domain
        /// is placed in the domain group chosen for it at the start of the loop.
        /// </summary>
        void ProcessUserAccounts(XmlNode userAccountsRootNode)
        {
            // Read once from the database and passed to every InsertUser call in this pass.
            IServerOptions options = Galranex.MailServer.Settings.SqlServerOptions.Create(serverSettings.ConnectionString);

            // With no UserAccounts section nothing is imported here, but DoConversion still runs
            // the mailbag pass.
            if (userAccountsRootNode == null)
                return;

            // Both are declared outside the loops. folderName is set for each domain and then
            // reused by the alias, user, folder and distribution list steps of that domain.
            // userName is set for each user.
            string folderName = "";
            string userName = "";

            XmlNodeList messageDomainsNodes = userAccountsRootNode.ChildNodes;
            foreach (XmlNode domainNode in messageDomainsNodes)
            {
                // A domain node without DomainName is skipped entirely, including its aliases,
                // users and lists.
                XmlNode node = domainNode.SelectSingleNode("DomainName");
                if (node != null)
                {
                    string domainName = node.InnerText;

                    AddToLog("Processing domain " + domainName);
                    // Three cases choose folderName. A new domain gets a new group named after it,
                    // the special name "_nodomain" maps to "_Default", and a known domain keeps
                    // the group it already belongs to.
                    if (!DomainAlreadyExists(domainName))
                    {
                        folderName = "";
                        // The comparison ignores case, so "_NoDomain" also maps to "_Default", and
                        // no domain record is inserted for it.
                        if (string.Compare(domainName, "_nodomain", true) != 0)
                        {
                            // For example, domain example.com gets the group "Group of
                            // example.com".
                            folderName = "Group of " + domainName;
                            // If that group already exists, no domain record is inserted, but
                            // folderName still names the group, so the domain's users and aliases
                            // go into it.
                            if (!DomainGroupExists(folderName))
                            {
                                DomainsAndGroups.InsertDomainGroup(serverSettings.ConnectionString, serverSettings.UsersPath,
                                    folderName, "", "", 0, 32767, 32767, "", "", "");

                                AddToLog("Domain group " + folderName + " created");
                                // The domain record is inserted only after its group has been
                                // created.
                                DomainsAndGroups.InsertDomain(serverSettings.ConnectionString, domainName, folderName);
                                AddToLog("Domain " + domainName + " added");
                            }
                            else
                                AddToLog("Domain group " + folderName + " already exists.  Skipping...");
                        }
                        else
                        {
                            AddToLog("_Default domain group");
                            folderName = "_Default";
                        }
                    }
                    else
                    {
                        AddToLog(string.Format("Domain name {0} already exists...", domainName));
                        // A known domain's current group is used, so its imported users join the
                        // group the domain already lives in.
                        folderName = DomainsAndGroups.GetDomainGroupByDomainName(serverSettings.ConnectionString, domainName);
                    }

                    // Each alias is another domain name attached to the same group. A name that
                    // already exists anywhere is skipped.
                    XmlNode aliasesNode = domainNode.SelectSingleNode("Aliases");
                    XmlNodeList aliases = aliasesNode.ChildNodes;
                    foreach (XmlNode alias in aliases)
                    {
                        string aliasDomainName = alias.InnerText;
                        AddToLog("Processing alias " + aliasDomainName);
                        if (!DomainAlreadyExists(aliasDomainName))
                        {
                            DomainsAndGroups.InsertDomain(serverSettings.ConnectionString, aliasDomainName, folderName);
                            AddToLog(string.Format("Alias {0} has been added to the group {1}",
                                aliasDomainName, folderName));
                        }
                        else
                            AddToLog("Domain " + aliasDomainName + " already exists");
                    }

                    XmlNode usersNode = domainNode.SelectSingleNode("Users");
                    XmlNodeList users = usersNode.ChildNodes;
                    // Each user node needs a UserName element. Without one, its aliases, folders,
                    // messages and contacts are skipped as well.
                    foreach (XmlNode user in users)
                    {
                        XmlNode messageNode = null;
                        messageNode = user.SelectSingleNode("UserName");
                        if (messageNode != null)
                        {
                            userName = messageNode.InnerText;
                            // Existence is checked within the chosen group. An existing user is
                            // left unchanged, but its aliases, folders, messages and contacts are
                            // still imported below.
                            if (!UserExists(userName, folderName))
                            {
                                UserRecord ur = new UserRecord();
                                ur.UserName = userName;
                                AddToLog("Adding user " + ur.UserName);

                                // Password, RealName and the autoresponder subject are
                                // Base64-decoded, while ForwardAddress and ReturnAddress are taken
                                // as plain text. A missing element leaves that UserRecord field at
                                // its default.
                                messageNode = user.SelectSingleNode("Password");
                                if (messageNode != null)
                                    ur.Password = Base64Decode(messageNode.InnerText);

                                ur.DomainGroup = folderName;

                                messageNode = user.SelectSingleNode("RealName");
                                if (messageNode != null)
                                    ur.RealName = Base64Decode(messageNode.InnerText);

                                messageNode = user.SelectSingleNode("ForwardAddress");
                                if (messageNode != null)
                                    ur.ForwardAddress = messageNode.InnerText;

                                messageNode = user.SelectSingleNode("KeepCopies");
                                // Convert.ToBoolean accepts "True" or "False" in any case and
                                // throws FormatException for other text; Convert.ToInt32 on
                                // MailboxSize likewise throws on non-numeric text.
                                if (messageNode != null)
                                    ur.KeepCopies = Convert.ToBoolean(messageNode.InnerText);

                                messageNode = user.SelectSingleNode("MailboxSize");
                                if (messageNode != null)
                                    ur.MailboxSize = Convert.ToInt32(messageNode.InnerText);

                                messageNode = user.SelectSingleNode("ReturnAddress");
                                if (messageNode != null)
                                    ur.ReturnAddress = messageNode.InnerText;

                                messageNode = user.SelectSingleNode("AutoresponderEnabled");
                                if (messageNode != null)
                                    ur.AutoresponderEnabled = Convert.ToBoolean(messageNode.InnerText);

                                messageNode = user.SelectSingleNode("AutoresponderSubject");
                                if (messageNode != null)
                                    ur.AutoresponderSubject = Base64Decode(messageNode.InnerText);

                                // The body is stored as Base64 lines separated by CRLF. Each
                                // non-blank line is decoded and appended with no separator, and
                                // each blank line adds a line break. For example,
                                // "SGk=\r\n\r\nQnll" becomes "Hi", a new line, then "Bye".
                                messageNode = user.SelectSingleNode("AutoresponderData");
                                if (messageNode != null)
                                {
                                    string body = messageNode.InnerText;
                                    string[] tokens = body.Split(new string[] { "\r\n"}, StringSplitOptions.None);
                                    StringBuilder autoresponderBody = new StringBuilder();
                                    foreach (string token in tokens)
                                    {
                                        if (token.Trim() == "")
                                            autoresponderBody.AppendLine("");
                                        else
                                            autoresponderBody.Append(Base64Decode(token));
                                    }
                                    ur.AutoresponderBody = autoresponderBody.ToString();
                                }

                                // The user is inserted only after every field is filled, with the
                                // options read at the start of the pass.
                                Users.InsertUser(serverSettings.ConnectionString, serverSettings.UsersPath, ur, options);

                                AddToLog(string.Format("Created user {0} at domain group {1}", ur.UserName, ur.DomainGroup));
                            }
                            else
                                AddToLog(string.Format("User {0} at group {1} already exists...", userName, folderName));

                            //process aliases
                            messageNode = user.SelectSingleNode("Aliases");
                            // Each alias becomes its own user record in the same group, with
                            // AliasOf set to the current user name. A name already used by a user
                            // or alias in that group is skipped.
                            XmlNodeList aliasUsers = messageNode.ChildNodes;
                            foreach (XmlNode aliasUser in aliasUsers)
                            {
                                string aliasName = aliasUser.InnerText;
                                AddToLog(string.Format("Adding alias {0} to user {1} at group {2}", aliasName, userName, folderName));
                                if (!UserExists(aliasName, folderName))
                                {
                                    UserRecord ur = new UserRecord();
                                    ur.UserName = aliasName;
                                    ur.DomainGroup = folderName;
                                    ur.AliasOf = userName;
                                    Users.InsertUser(serverSettings.ConnectionString, serverSettings.UsersPath, ur, options);
                                    AddToLog(string.Format("Alias {0} added", aliasName));
                                }
                                else
                                    AddToLog(string.Format("Name {0} already exists as an user, or alias. Skipping...",
                                        aliasName));
                            }

                            // process folders
                            XmlNode foldersNode = user.SelectSingleNode("Folders");
                            if (foldersNode != null)
                            {
                                foreach (XmlNode folder in foldersNode.ChildNodes)
                                {
                                    string currentFolderName = Base64Decode(folder.SelectSingleNode("Name").InnerText);
                                    string fullFolderName = StringUtils.NormalizePath(serverSettings.UsersPath + "\\" + folderName + "\\" + userName + "\\" +
                                        currentFolderName + "\\");
                                    // A directory and its mailbox record are created only when the
                                    // directory is missing; an existing directory gets no new
                                    // mailbox record, and its messages are still imported.
                                    if (!Directory.Exists(fullFolderName))
                                    {
                                        AddToLog(string.Format("Creating Folder {0} for user {1} at {2}", currentFolderName, userName,
                                            folderName));
                                        Directory.CreateDirectory(fullFolderName);
                                        Mailboxes.CreateMailbox(serverSettings.ConnectionString, fullFolderName);
                                    }
                                    else
                                        AddToLog(string.Format("Folder {0} for user {1} at {2} already exists", currentFolderName,
                                            userName, folderName));

                                    XmlNode messagesNode = folder.SelectSingleNode("Messages");
                                    if (messagesNode != null)
                                    {
                                        // Each message node is imported in document order. All
                                        // four flags default to false when their element is
                                        // missing.
                                        for (int i = 0; i < messagesNode.ChildNodes.Count; i++)
                                        {
                                            AddToLog(string.Format("Adding message {0} of {1}", i + 1, messagesNode.ChildNodes.Count));
                                            XmlNode message = messagesNode.ChildNodes[i];

                                            bool seen = false;
                                            messageNode = message.SelectSingleNode("Seen");
                                            if (messageNode != null)
                                                seen = Convert.ToBoolean(messageNode.InnerText);

                                            bool answered = false;
                                            messageNode = message.SelectSingleNode("Answered");
                                            if (messageNode != null)
                                                answered = Convert.ToBoolean(messageNode.InnerText);

                                            bool flagged = false;
                                            messageNode = message.SelectSingleNode("Flagged");
                                            if (messageNode != null)
                                                flagged = Convert.ToBoolean(messageNode.InnerText);

                                            bool deleted = false;
                                            messageNode = message.SelectSingleNode("Deleted");
                                            if (messageNode != null)
                                                deleted = Convert.ToBoolean(messageNode.InnerText);

                                            // Without a DateTime node the message gets the current
                                            // time. With one, each missing part falls back to the
                                            // same part of the current time, so a node holding
                                            // only Hour keeps today's date.
                                            DateTime dateTime = DateTime.Now;
                                            XmlNode dateTimeNode = message.SelectSingleNode("DateTime");
                                            if (dateTimeNode != null)
                                            {
                                                int year = dateTime.Year;
                                                messageNode = dateTimeNode.SelectSingleNode("Year");
                                                if (messageNode != null)
                                                    year = Convert.ToInt32(messageNode.InnerText);

                                                int month = dateTime.Month;
                                                messageNode = dateTimeNode.SelectSingleNode("Month");
                                                if (messageNode != null)
                                                    month = Convert.ToInt32(messageNode.InnerText);

                                                int day = dateTime.Day;
                                                messageNode = dateTimeNode.SelectSingleNode("Day");
                                                if (messageNode != null)
                                                    day = Convert.ToInt32(messageNode.InnerText);

                                                int hour = dateTime.Hour;
                                                messageNode = dateTimeNode.SelectSingleNode("Hour");
                                                if (messageNode != null)
                                                    hour = Convert.ToInt32(messageNode.InnerText);

                                                int minute = dateTime.Minute;
                                                messageNode = dateTimeNode.SelectSingleNode("Minute");
                                                if (messageNode != null)
                                                    minute = Convert.ToInt32(messageNode.InnerText);

                                                int second = dateTime.Second;
                                                messageNode = dateTimeNode.SelectSingleNode("Second");
                                                if (messageNode != null)
                                                    second = Convert.ToInt32(messageNode.InnerText);

                                                // The DateTime constructor throws
                                                // ArgumentOutOfRangeException for an impossible
                                                // combination such as month 13. This call sits
                                                // outside the try below, so that exception leaves
                                                // the method.
                                                dateTime = new DateTime(year, month, day, hour, minute, second);
                                            }

                                            // load the message
                                            string fileName = "";
                                            // The Uidl names both the source file in the import
                                            // folder and the target file in the mailbox folder. A
                                            // message without one gets a generated uid as its file
                                            // name.
                                            messageNode = message.SelectSingleNode("Uidl");
                                            if (messageNode != null)
                                                fileName = messageNode.InnerText;
                                            else
                                                fileName = StringUtils.GenerateUid();

                                            string fullName = Path.Combine(importFolderName, fileName + ".eml");
                                            // The existence check looks in the mailbox folder, not
                                            // the import folder, so running the import again skips
                                            // messages that were already placed.
                                            if (!File.Exists(fullFolderName + fileName + ".eml"))
                                            {
                                                // A failure to read the file or to store the message
                                                // is logged, and the loop moves on to the next
                                                // message.
                                                try
                                                {
                                                    string messageContent = "";
                                                    using (SimpleReader file = new SimpleReader(fullName))
                                                        messageContent = file.ReadToEnd();

                                                    // PutToMailbox returns the id that the four flag
                                                    // calls use, so the flags are set only after the
                                                    // message is stored.
                                                    int uniqueID = Mailboxes.PutToMailbox(serverSettings.ConnectionString, fullFolderName, fileName, dateTime, messageContent, false);

                                                    Mailboxes.SetSeenFlag(serverSettings.ConnectionString, fullFolderName, uniqueID, seen);
                                                    Mailboxes.SetAnsweredFlag(serverSettings.ConnectionString, fullFolderName, uniqueID, answered);
                                                    Mailboxes.SetFlaggedFlag(serverSettings.ConnectionString, fullFolderName, uniqueID, flagged);
                                                    Mailboxes.SetDeletedFlag(serverSettings.ConnectionString, fullFolderName, uniqueID, deleted);
                                                }
                                                catch (Exception ex)
                                                {
                                                    AddToLog("Error reading the message: " + ex.Message);
                                                }
                                            }
                                            else
                                                AddToLog("The message already exists. Skipping...");
                                        }
                                    }
                                }
                            }

                            // process contacts
                            XmlNode contactsNode = user.SelectSingleNode("Addressbook");
                            // The record number is looked up again because the user may have
                            // existed before or just been inserted. If the lookup fails, the
                            // contacts are skipped after only the "Importing contacts" line is
                            // logged.
                            if (contactsNode != null)
                            {
                                AddToLog("Importing contacts");
                                int userRecNo = Users.GetUserRecNo(serverSettings.ConnectionString, userName, folderName);
                                if (userRecNo > -1)
                                {
                                    AddToLog("Using userRecNo " + userRecNo.ToString());
                                    foreach (XmlNode contact in contactsNode.ChildNodes)
                                    {
                                        ContactRecord cr = new ContactRecord();
                                        cr.UserRecNo = userRecNo;

                                        messageNode = null;
                                        messageNode = contact.SelectSingleNode("Shortcut");
                                        if (messageNode != null)
                                            cr.Shortcut = Base64Decode(messageNode.InnerText);

                                        messageNode = contact.SelectSingleNode("Name");
                                        if (messageNode != null)
                                            cr.Name = Base64Decode(messageNode.InnerText);

                                        messageNode = contact.SelectSingleNode("Email");
                                        if (messageNode != null)
                                            cr.Email = messageNode.InnerText;

                                        // Each contact is inserted on its own, so a failed insert
                                        // is logged and the remaining contacts still go in.
                                        try
                                        {
                                            AddToLog("Adding the entry " + cr.ToString());
                                            Contacts.AddContactRecord(serverSettings.ConnectionString, cr);
                                        }
                                        catch (Exception ex)
                                        {
                                            AddToLog("Error adding the contact entry " + ex.Message);
                                        }
                                    }
                                }
                            }
                        }
                        else
                            AddToLog("User name not found.  Skipping");
                    }

                    // process distribution lists
                    XmlNode distribListsNode = domainNode.SelectSingleNode("DistribLists");
                    // Distribution lists are handled per domain after all its users, in the same
                    // group. Name and FileName must both be present and the file must exist in the
                    // import folder; otherwise an error is logged for that list.
                    if (distribListsNode != null)
                    {
                        foreach (XmlNode distribList in distribListsNode.ChildNodes)
                        {
                            string distribListMembers = "";
                            string distribListName = "";
                            XmlNode messageNode = null;
                            messageNode = distribList.SelectSingleNode("Name");
                            if (messageNode != null)
                                distribListName = messageNode.InnerText;

                            messageNode = distribList.SelectSingleNode("FileName");
                            if (messageNode != null)
                            {
                                distribListMembers = Path.Combine(importFolderName, messageNode.InnerText);
                            }

                            if (distribListMembers != "" && distribListName != "" && File.Exists(distribListMembers))
                            {
                                AddToLog(string.Format("Adding distribution list {0} to domain group {1}",
                                    distribListName, folderName));

                                string fileContent = "";
                                using (SimpleReader file = new SimpleReader(distribListMembers))
                                    fileContent = file.ReadToEnd();

                                int distribListRecNo = DistribLists.GetDistribListRecNo(serverSettings.ConnectionString,
                                    distribListName, folderName);

                                // A record number of -1 means no list by that name exists in this
                                // group. The members are stored as the raw file content.
                                if (distribListRecNo == -1)
                                {
                                    DistribListRecord dr = new DistribListRecord();
                                    dr.ListName = distribListName;
                                    dr.DomainGroup = folderName;
                                    dr.Members = fileContent;

                                    DistribLists.InsertDistribList(serverSettings.ConnectionString, dr);

                                    AddToLog(string.Format("Added distribution list {0} to the domain group {1}",
                                        distribListName, folderName));
                                }
                                else
                                    AddToLog(string.Format("Distribution list {0} at domain group {1} already exists. Skipping...",
                                        distribListName, folderName));
                            }
                            else
                                AddToLog("Error adding distribution list " + distribListName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each child of the Mailbags node is one mailbag. A missing DomainName leaves the name
        /// empty, and the existence check and insert still run with it.
        /// </summary>
        void ProcessMailbags(XmlNode mailbagsRootNode)
        {
            if (mailbagsRootNode == null)
                return;

            XmlNodeList mailbags = mailbagsRootNode.ChildNodes;
            foreach (XmlNode mailbag in mailbags)
            {
                XmlNode node = null;

                string mailbagDomainName = "";
                node = mailbag.SelectSingleNode("DomainName");
                if (node != null)
                    mailbagDomainName = node.InnerText;

                AddToLog("Adding mailbag " + mailbagDomainName);

                // The mailbag is inserted only when looking up its domain name as an alias returns
                // an empty string. Otherwise it is logged as existing and left unchanged.
                if (Mailbags.GetDomainByAlias(serverSettings.ConnectionString, mailbagDomainName) == "")
                {
                    MailbagRecord mr = new MailbagRecord();
                    mr.DomainName = mailbagDomainName;

                    node = mailbag.SelectSingleNode("Aliases");
                    if (node != null)
                    {
                        // Aliases are joined with a CRLF after each one; for example, a and b give
                        // "a\r\nb\r\n". If Aliases starts as null, C# concatenation treats the
                        // null as an empty string.
                        foreach (XmlNode aliasesNode in node.ChildNodes)
                            mr.Aliases = mr.Aliases + aliasesNode.InnerText + "\r\n";
                    }

                    node = mailbag.SelectSingleNode("Server");
                    if (node != null)
                        mr.RelayServer = node.InnerText;

                    node = mailbag.SelectSingleNode("Port");
                    // Port, Attempts and Interval go through Convert.ToInt32, and Suspended
                    // through Convert.ToBoolean, so malformed text throws and stops the mailbag
                    // pass.
                    if (node != null)
                        mr.RelayPort = Convert.ToInt32(node.InnerText);

                    node = mailbag.SelectSingleNode("Suspended");
                    if (node != null)
                        mr.Suspended = Convert.ToBoolean(node.InnerText);

                    node = mailbag.SelectSingleNode("Attempts");
                    if (node != null)
                        mr.NumberOfAttempts = Convert.ToInt32(node.InnerText);

                    node = mailbag.SelectSingleNode("Interval");
                    if (node != null)
                        mr.IntervalBetweenAttempts = Convert.ToInt32(node.InnerText);

                    node = mailbag.SelectSingleNode("UserNames");
                    if (node != null)
                    {
                        // Valid recipients use the same CRLF-after-each format as the aliases.
                        foreach (XmlNode userName in node.ChildNodes)
                            mr.ValidRecipients = mr.ValidRecipients + userName.InnerText + "\r\n";
                    }

                    Mailbags.InsertMailbag(serverSettings.ConnectionString, mr);
                    AddToLog(string.Format("Mailbag {0} has been added", mailbagDomainName));
                }
                else
                    AddToLog("Mailbag " + mailbagDomainName + " already exists.  Skipping...");
            }
        }

        /// <summary>
        /// Public entry point that runs the whole import. Exceptions from loading, validation or
        /// either pass reach the caller, and the final log line is written only on success.
        /// </summary>
        public void DoConversion()
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the loader does not fetch external resources that the document
            // refers to.
            doc.XmlResolver = null;
            doc.Load(Path.Combine(importFolderName, "Settings.xml"));

            // The root must be ServerSettings and must carry an integer version attribute. A
            // missing node or attribute throws, and text that isn't an integer throws
            // FormatException.
            XmlNode rootNode = doc.SelectSingleNode("ServerSettings");
            if (rootNode == null)
                throw new Exception("ServerSettings node not found");

            XmlAttribute verNode = rootNode.Attributes["version"];
            if (verNode == null)
                throw new Exception("Cannot get the version number");

            int version = Convert.ToInt32(verNode.InnerText);

            // Only version 1 is rejected; every other number is accepted and imported the same
            // way.
            if (version == 1)
                throw new Exception("Export is prepared with Pro v1.8.9.0 PR 2 or earlier. Please use higher version");

            // User accounts are imported before mailbags. A missing section reaches the matching
            // method as null and is skipped there.
            ProcessUserAccounts(rootNode.SelectSingleNode("UserAccounts"));
            ProcessMailbags(rootNode.SelectSingleNode("Mailbags"));

            AddToLog("Import has ended...");
        }

    }
}
