/*
 * Implements the mailbox and message commands of an IMAP session. Client mailbox names are
 * normalized, mapped to folders under the user's root or the shared path, and checked against
 * shared-folder rights before Mailboxes calls act on disk and database. SELECT and EXAMINE fill
 * imapItems and set selectedFolder, CurrentPhysicalFolder and readOnly. Message commands resolve
 * sequence sets against that list: index plus one is the sequence number and RecNo is the UID.
 * Deselect clears this shared state, and message commands flush pending notifications before their
 * tagged OK.
 */
using Galranex.Internet;
using Galranex.MailServer.Data;
using Galranex.MailServer.Db;
using Galranex.MailServer.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Galranex.Imap
{
    /// <summary>
    /// Mailbox commands of the IMAP session. Mailbox names map to folders under the user's root (UsersPath/domain group/user/),
    /// the hierarchy separator being ImapSeparator; names under SharedFolderPrefix map to SharedPath with SharedFolderRights.
    /// </summary>
    public partial class ImapProcessor
    {
        /// <summary>
        /// Sent in the FLAGS response of SELECT and, for read-write sessions, as PERMANENTFLAGS;
        /// \Recent is not among them because STORE cannot set it.
        /// </summary>
        private const string SystemFlags = "\\Answered \\Flagged \\Deleted \\Seen \\Draft";
        /// <summary>
        /// Kept in the user's root, one mailbox name per line; own mailboxes count as subscribed
        /// unless listed here, so a new folder is subscribed without any write.
        /// </summary>
        private const string UnsubscribedFileName = "ImapUnsubscribed.txt";

        #region Mailbox names
        /// <summary>
        /// Every client-visible name uses this character between levels; GetPhysicalFolder replaces
        /// it with '/' when a name becomes a path.
        /// </summary>
        private char Separator => ServerOptions.ImapSeparator;

        /// <summary>
        /// A null option reads as "", which turns the shared namespace off: IsSharedName then
        /// returns false and GetAllMailboxNames lists no shares.
        /// </summary>
        private string SharedPrefix => (ServerOptions.SharedFolderPrefix ?? "").Trim();

        /// <summary>
        /// Callers append relative folder paths or UnsubscribedFileName directly to the returned
        /// string.
        /// </summary>
        private string GetUserRoot()
        {
            return StringUtils.NormalizePath(ServerSettings.UsersPath + "/" + domainGroup + "/" + userName + "/");
        }

        private string NormalizeName(string name)
        {
            // Trailing separators and surrounding whitespace are dropped, so "Work/" and "Work"
            // name the same mailbox.
            name = name.Trim().TrimEnd(Separator);
            // INBOX is case-insensitive, so its first five characters are rewritten to upper case
            // while the rest keeps its case: with separator '/', "inbox/Drafts" becomes
            // "INBOX/Drafts", and "Inboxes" is untouched because the prefix must be followed by
            // the separator.
            if (string.Compare(name, "INBOX", true) == 0 || name.StartsWith("INBOX" + Separator, StringComparison.OrdinalIgnoreCase))
                name = "INBOX" + name.Substring(5);
            return name;
        }

        private bool IsSharedName(string name)
        {
            // Matches the prefix alone or the prefix followed by the separator, ignoring case;
            // with prefix "Shared", "Shared/Team" is shared but "SharedX" is an own mailbox. An
            // empty prefix makes every name an own one.
            return SharedPrefix != "" && (string.Compare(name, SharedPrefix, true) == 0 || name.StartsWith(SharedPrefix + Separator, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Maps a client name to a folder path ending in "/": own names land under GetUserRoot,
        /// shared names under SharedPath with the prefix removed. Mailbox commands call this before
        /// touching disk or database, and it throws for names it rejects rather than returning a
        /// reply.
        /// </summary>
        private string GetPhysicalFolder(string name)
        {
            name = NormalizeName(name);
            string root = GetUserRoot();
            string relative = name;
            if (IsSharedName(name))
            {
                root = StringUtils.NormalizePath(ServerSettings.SharedPath + "/");
                // Skips the prefix and the separator after it: prefix "Shared", name
                // "Shared/Team/Sales" gives "Team/Sales"; the prefix alone gives "", which the
                // check below rejects, so the shared root has no folder of its own.
                relative = name.Length > SharedPrefix.Length ? name.Substring(SharedPrefix.Length + 1) : "";
            }
            // Separators become '/', so nested mailboxes are nested directories: with '.' as
            // separator, "Work.Old" becomes "Work/Old/" under the root.
            string path = StringUtils.NormalizePath(root + relative.Replace(Separator, '/') + "/");
            // Both an empty relative name and a path whose full form leaves the root are rejected;
            // GetFullPath collapses ".." segments, so a name such as "../other" resolves outside
            // the root and throws.
            if (relative == "" || !Path.GetFullPath(path).StartsWith(Path.GetFullPath(root), StringComparison.OrdinalIgnoreCase))
                throw new Exception("Invalid mailbox name");
            return path;
        }

        /// <summary>
        /// Returns the first token of the split arguments and throws on an empty argument list, so
        /// a SELECT with no name fails before any lookup.
        /// </summary>
        private string FirstArgument(string arguments)
        {
            List<string> parts = StringUtils.SplitString(arguments);
            if (parts.Count == 0)
                throw new Exception("Invalid arguments");
            return parts[0];
        }

        /// <summary>
        /// Backslashes are escaped before quotes; the reverse order would double the backslashes
        /// just added for quotes. Example: a"b\c becomes "a\"b\\c" including the outer quotes.
        /// </summary>
        private static string QuoteName(string name)
        {
            return "\"" + name.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Loads the rights file of the shared folder, addressed by its path without the trailing
        /// '/', and returns the record for the session's userId.
        /// </summary>
        private RightsRecord GetSharedRights(string physicalFolder)
        {
            var rights = new SharedFolderRights(physicalFolder.TrimEnd('/'));
            rights.Load();
            return rights.GetRightsRecord(userId);
        }

        /// <summary>True for a folder of the user, or a shared folder for which the user has the right.</summary>
        private bool HasRight(string name, string physicalFolder, Func<RightsRecord, bool> right)
        {
            // Own mailboxes pass without a check; for shared ones the rights record is loaded and
            // the given predicate, such as r => r.DeleteRight, decides.
            return !IsSharedName(NormalizeName(name)) || right(GetSharedRights(physicalFolder));
        }

        /// <summary>
        /// Builds the full name list that LIST and LSUB filter: INBOX first even when no folder
        /// exists yet, then the user's folders depth-first in case-insensitive order, then the
        /// shared prefix and each share the user is given.
        /// </summary>
        private List<string> GetAllMailboxNames()
        {
            var names = new List<string>() { "INBOX" };
            string root = GetUserRoot();
            if (Directory.Exists(root))
                AddFolderNames(root, "", names);
            string sharedPath = ServerSettings.SharedPath;
            if (SharedPrefix != "" && !string.IsNullOrEmpty(sharedPath) && Directory.Exists(sharedPath))
            {
                // Share paths may use either slash; after trimming, both become the separator, so
                // Team\Sales with separator '.' and prefix "Shared" lists as "Shared.Team.Sales".
                List<string> shares = Mailboxes.GetSharedFoldersForUser(sharedPath, userId);
                // The prefix is listed only when there is at least one share, giving clients a
                // parent that DoList marks \Noselect.
                if (shares.Count > 0)
                    names.Add(SharedPrefix);
                foreach (string share in shares)
                    names.Add(SharedPrefix + Separator + share.Trim('/', '\\').Replace('/', Separator).Replace('\\', Separator));
            }
            return names;
        }

        /// <summary>
        /// Recurses through subdirectories, building each name from prefix plus folder name. A
        /// top-level directory named inbox in any case is not added again, as INBOX is already
        /// listed, but its children are: a folder inbox/Archive yields "INBOX/Archive" with
        /// separator '/'.
        /// </summary>
        private void AddFolderNames(string folder, string prefix, List<string> names)
        {
            string[] folders = Directory.GetDirectories(folder);
            Array.Sort(folders, StringComparer.OrdinalIgnoreCase);
            foreach (string sub in folders)
            {
                string name = prefix + Path.GetFileName(sub);
                if (prefix == "" && string.Compare(name, "INBOX", true) == 0)
                    name = "INBOX";
                else
                    names.Add(name);
                AddFolderNames(sub, name + Separator, names);
            }
        }

        /// <summary>
        /// Read from disk on every call, so SUBSCRIBE and UNSUBSCRIBE take effect at once; a
        /// missing file means an empty list.
        /// </summary>
        private List<string> GetUnsubscribed()
        {
            string fileName = GetUserRoot() + UnsubscribedFileName;
            return File.Exists(fileName) ? new List<string>(File.ReadAllLines(fileName)) : new List<string>();
        }

        /// <summary>
        /// The bare shared prefix is tested first and never counts as subscribed; this order also
        /// keeps GetPhysicalFolder, which throws for the prefix, from being reached. Shared folders
        /// use the user's Subscribed flag in the rights file, own ones their absence from the
        /// unsubscribed list.
        /// </summary>
        private bool IsSubscribed(string name)
        {
            if (IsSharedName(name))
                return string.Compare(name, SharedPrefix, true) != 0 && GetSharedRights(GetPhysicalFolder(name)).Subscribed;
            return !GetUnsubscribed().Exists(n => string.Compare(n, name, true) == 0);
        }
        #endregion

        #region Mailbox commands
        /// <summary>
        /// Returns the session to the no-mailbox state; SELECT, EXAMINE and deleting the selected
        /// mailbox call it.
        /// </summary>
        private void Deselect()
        {
            selectedFolder = "";
            CurrentPhysicalFolder = "";
            readOnly = false;
            imapItems.Clear();
            // pendingNotifications is cleared under writeLock, the lock WriteFetchResponse also
            // takes, so notifications queued for the old mailbox are dropped rather than reported
            // after the switch.
            lock (writeLock)
                pendingNotifications.Clear();
        }

        private void DoSelect(string tag, string command, string arguments)
        {
            // Deselect runs first, so a SELECT that is denied or fails leaves no mailbox selected.
            Deselect();
            string name = NormalizeName(FirstArgument(arguments));
            string folder = GetPhysicalFolder(name);
            bool shared = IsSharedName(name);
            // Rights are loaded only for shared names; rights stays null otherwise and is read
            // only behind the shared checks.
            RightsRecord rights = shared ? GetSharedRights(folder) : null;
            if (shared && !rights.ReadRight)
            {
                SendLine(tag + " NO Access denied");
                return;
            }
            // A missing INBOX folder is created on demand, since INBOX is always listed; any other
            // missing folder is refused.
            if (!Directory.Exists(folder))
            {
                if (name != "INBOX")
                {
                    SendLine(tag + " NO Mailbox does not exist");
                    return;
                }
                Directory.CreateDirectory(folder);
            }
            Mailboxes.GetNextImapUid(ServerSettings.ConnectionString, folder);
            int uidValidity = 0, exists = 0, recent = 0, unseen = 0, uidNext = 0, totalUnseen = 0;
            Mailboxes.GetImapMailboxInfo(ServerSettings.ConnectionString, folder, ref uidValidity, ref exists, ref recent, ref unseen, ref uidNext, ref totalUnseen);
            Mailboxes.FillImapItems(ServerSettings.ConnectionString, folder, ref imapItems);
            // EXAMINE is always read-only; a shared folder without write right is read-only even
            // for SELECT.
            readOnly = command == "EXAMINE" || (shared && !rights.WriteRight);
            SendLine("* FLAGS (" + SystemFlags + ")");
            SendLine(readOnly ? "* OK [PERMANENTFLAGS ()] No permanent flags permitted" : "* OK [PERMANENTFLAGS (" + SystemFlags + ")] Limited");
            // EXISTS is the count of loaded items, so it matches the sequence numbers later
            // commands resolve against imapItems.
            SendLine(string.Format("* {0} EXISTS", imapItems.Count));
            SendLine(string.Format("* {0} RECENT", recent));
            // UNSEEN carries the 1-based sequence number of the first unseen item: if indexes 0 to
            // 2 are seen and index 3 is not, the line says UNSEEN 4.
            int firstUnseen = imapItems.FindIndex(i => !i.Seen);
            if (firstUnseen > -1)
                SendLine(string.Format("* OK [UNSEEN {0}] Message {0} is first unseen", firstUnseen + 1));
            SendLine(string.Format("* OK [UIDVALIDITY {0}] UIDs valid", uidValidity));
            SendLine(string.Format("* OK [UIDNEXT {0}] Predicted next UID", uidNext));
            // Recent flags are reset in the database only for read-write sessions, after RECENT
            // was reported and after imapItems was filled, so this session still holds them as
            // recent.
            if (!readOnly)
                Mailboxes.ResetRecent(ServerSettings.ConnectionString, folder);
            // Selection state is stored only after every check passed, so message commands see a
            // CurrentPhysicalFolder only for a successfully selected mailbox.
            selectedFolder = name;
            itemsChanged = false;
            CurrentPhysicalFolder = folder;
            SendLine(string.Format("{0} OK [{1}] {2} completed", tag, readOnly ? "READ-ONLY" : "READ-WRITE", command));
        }

        private void DoCreate(string tag, string arguments)
        {
            string name = NormalizeName(FirstArgument(arguments));
            // INBOX always exists and the shared prefix has no folder, so neither can be created.
            if (name == "INBOX" || string.Compare(name, SharedPrefix, true) == 0)
            {
                SendLine(tag + " NO Cannot create this mailbox");
                return;
            }
            // Resolved before the rights checks, so an invalid name throws instead of getting a
            // NO.
            string folder = GetPhysicalFolder(name);
            if (IsSharedName(name))
            {
                int p = name.LastIndexOf(Separator);
                // The parent must lie below the prefix and be writable: with prefix "Shared" and
                // separator '/', "Shared/New" gives p = 6, equal to the prefix length, and is
                // refused, so no new top-level share can be made; "Shared/Team/New" needs write
                // right on "Shared/Team".
                if (p <= SharedPrefix.Length || !GetSharedRights(GetPhysicalFolder(name.Substring(0, p))).WriteRight)
                {
                    SendLine(tag + " NO Access denied");
                    return;
                }
            }
            if (Directory.Exists(folder))
            {
                SendLine(tag + " NO Mailbox already exists");
                return;
            }
            // The directory is created before the database record for the mailbox.
            Directory.CreateDirectory(folder);
            Mailboxes.CreateMailbox(ServerSettings.ConnectionString, folder);
            SendLine(tag + " OK CREATE completed");
        }

        private void DoDelete(string tag, string arguments)
        {
            string name = NormalizeName(FirstArgument(arguments));
            // INBOX can never be deleted.
            if (name == "INBOX")
            {
                SendLine(tag + " NO Cannot delete INBOX");
                return;
            }
            string folder = GetPhysicalFolder(name);
            if (!Directory.Exists(folder))
            {
                SendLine(tag + " NO Mailbox does not exist");
                return;
            }
            // Existence is checked before rights, so a missing shared folder reports that it does
            // not exist rather than access denied.
            if (!HasRight(name, folder, r => r.DeleteRight))
            {
                SendLine(tag + " NO Access denied");
                return;
            }
            // If the mailbox is the selected one, compared by the folder name
            // StringUtils.PickJustFolderName picks from each path and ignoring case, the session
            // is deselected before the mailbox is dropped.
            if (string.Compare(StringUtils.PickJustFolderName(folder), StringUtils.PickJustFolderName(CurrentPhysicalFolder), true) == 0)
                Deselect();
            Mailboxes.DropMailbox(ServerSettings.ConnectionString, folder);
            SendLine(tag + " OK DELETE completed");
        }

        private void DoRename(string tag, string arguments)
        {
            string oldName = "", newName = "";
            // The parser fills both names; they are unquoted and normalized before any check.
            ImapUtils.ParseRenameCommand(arguments, ref oldName, ref newName);
            oldName = NormalizeName(StringUtils.Unquote(oldName));
            newName = NormalizeName(StringUtils.Unquote(newName));
            // INBOX is refused both as source and as target.
            if (oldName == "INBOX" || newName == "INBOX")
            {
                SendLine(tag + " NO Cannot rename INBOX");
                return;
            }
            // Both names are resolved before the existence checks, so either one being invalid
            // throws.
            string oldFolder = GetPhysicalFolder(oldName);
            string newFolder = GetPhysicalFolder(newName);
            if (!Directory.Exists(oldFolder))
            {
                SendLine(tag + " NO Mailbox does not exist");
                return;
            }
            if (Directory.Exists(newFolder))
            {
                SendLine(tag + " NO Mailbox already exists");
                return;
            }
            int newParent = newName.LastIndexOf(Separator);
            // Three rules: delete right on the source (own mailboxes always pass), source and
            // target on the same side, own or shared, and for a shared target a writable parent
            // below the prefix as in DoCreate. Renaming own "Work" to "Shared/Work" is refused by
            // the second rule.
            if (!HasRight(oldName, oldFolder, r => r.DeleteRight) || IsSharedName(newName) != IsSharedName(oldName)
                || (IsSharedName(newName) && (newParent <= SharedPrefix.Length || !GetSharedRights(GetPhysicalFolder(newName.Substring(0, newParent))).WriteRight)))
            {
                SendLine(tag + " NO Access denied");
                return;
            }
            // The target's parent directory is created first, so "A" can become "X/Y/A" when X/Y
            // does not exist; TrimEnd makes GetDirectoryName return the parent rather than the
            // folder itself.
            Directory.CreateDirectory(Path.GetDirectoryName(newFolder.TrimEnd('/')));
            Mailboxes.RenameMailbox(ServerSettings.ConnectionString, oldFolder, newFolder);
            SendLine(tag + " OK RENAME completed");
        }

        private void DoSubscribe(string tag, string command, string arguments)
        {
            string name = NormalizeName(FirstArgument(arguments));
            // Any other command, i.e. UNSUBSCRIBE, clears the subscription.
            bool subscribe = command == "SUBSCRIBE";
            // Shared subscriptions are stored per user in the folder's rights file and need list
            // right; the bare prefix throws in GetPhysicalFolder.
            if (IsSharedName(name))
            {
                string folder = GetPhysicalFolder(name);
                var rights = new SharedFolderRights(folder.TrimEnd('/'));
                rights.Load();
                RightsRecord record = rights.GetRightsRecord(userId);
                if (!record.ListRight)
                {
                    SendLine(tag + " NO Access denied");
                    return;
                }
                record.Subscribed = subscribe;
                rights.UpdateRights(record);
                rights.Save();
            }
            else
            {
                // Entries for the name are removed ignoring case before UNSUBSCRIBE adds one, so
                // afterwards the name appears at most once; SUBSCRIBE only removes. Own names are
                // not checked for existence.
                List<string> unsubscribed = GetUnsubscribed();
                unsubscribed.RemoveAll(n => string.Compare(n, name, true) == 0);
                if (!subscribe)
                    unsubscribed.Add(name);
                // File.WriteAllLines replaces the whole file and throws if the user's root
                // directory does not exist.
                File.WriteAllLines(GetUserRoot() + UnsubscribedFileName, unsubscribed.ToArray());
            }
            SendLine(tag + " OK " + command + " completed");
        }

        private void DoList(string tag, string command, string arguments)
        {
            // Exactly two arguments are expected: the reference name and the mailbox pattern.
            List<string> parts = StringUtils.SplitString(arguments);
            if (parts.Count != 2)
            {
                SendLine(tag + " BAD Invalid arguments");
                return;
            }
            string separator = QuoteName(Separator.ToString());
            // An empty pattern asks only for the hierarchy separator: LIST answers with a
            // \Noselect entry named "" and LSUB sends no untagged line.
            if (parts[1] == "")
            {
                if (command == "LIST")
                    SendLine(string.Format("* LIST (\\Noselect) {0} \"\"", separator));
                SendLine(tag + " OK " + command + " completed");
                return;
            }
            string pattern = "^" + Regex.Escape(parts[0] + parts[1]).Replace("\\*", ".*").Replace("%", "[^" + Regex.Escape(Separator.ToString()) + "]*") + "$";
            // Matching ignores case for every name, not only INBOX.
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);
            List<string> names = GetAllMailboxNames();
            foreach (string name in names)
            {
                if (!regex.IsMatch(name))
                    continue;
                // LSUB lists the same names, filtered by IsSubscribed.
                if (command == "LSUB" && !IsSubscribed(name))
                    continue;
                // Children are looked for in the whole name list, not only among matches, so "%"
                // still marks Work as \HasChildren when Work/Old exists.
                bool hasChildren = names.Exists(n => n.StartsWith(name + Separator, StringComparison.OrdinalIgnoreCase));
                string attributes = hasChildren ? "\\HasChildren" : "\\HasNoChildren";
                // The bare shared prefix has no folder of its own, so it is listed as not
                // selectable.
                if (IsSharedName(name) && string.Compare(name, SharedPrefix, true) == 0)
                    attributes = "\\Noselect " + attributes;
                SendLine(string.Format("* {0} ({1}) {2} {3}", command, attributes, separator, QuoteName(name)));
            }
            SendLine(tag + " OK " + command + " completed");
        }

        private void DoStatus(string tag, string arguments)
        {
            string mailboxName = "";
            var items = new List<string>();
            // The parser yields the mailbox name and the requested item names.
            ImapUtils.ParseStatusCommandArgument(arguments, ref mailboxName, ref items);
            string name = NormalizeName(mailboxName);
            string folder = GetPhysicalFolder(name);
            // A missing folder and missing read right both get the same NO text.
            if (!Directory.Exists(folder) || !HasRight(name, folder, r => r.ReadRight))
            {
                SendLine(tag + " NO Mailbox does not exist");
                return;
            }
            Mailboxes.GetNextImapUid(ServerSettings.ConnectionString, folder);
            int uidValidity = 0, exists = 0, recent = 0, unseen = 0, uidNext = 0, totalUnseen = 0;
            Mailboxes.GetImapMailboxInfo(ServerSettings.ConnectionString, folder, ref uidValidity, ref exists, ref recent, ref unseen, ref uidNext, ref totalUnseen);
            var values = new List<string>();
            foreach (string item in items)
            {
                // Items are answered in request order; MESSAGES uses the database count and UNSEEN
                // the total unseen count, not the first-unseen position SELECT reports. An unknown
                // item throws and no STATUS line is sent.
                switch (item.ToUpper(cultureInfo))
                {
                    case "MESSAGES": values.Add("MESSAGES " + exists); break;
                    case "RECENT": values.Add("RECENT " + recent); break;
                    case "UIDNEXT": values.Add("UIDNEXT " + uidNext); break;
                    case "UIDVALIDITY": values.Add("UIDVALIDITY " + uidValidity); break;
                    case "UNSEEN": values.Add("UNSEEN " + totalUnseen); break;
                    default: throw new Exception("Unknown status data item " + item);
                }
            }
            SendLine(string.Format("* STATUS {0} ({1})", QuoteName(name), string.Join(" ", values)));
            // Pending notifications are flushed before the tagged OK, but only when a mailbox is
            // selected.
            FlushSelected();
            SendLine(tag + " OK STATUS completed");
        }

        private void DoAppend(string tag, string arguments)
        {
            string mailboxName = "";
            var flags = new List<string>();
            DateTime internalDate = DateTime.Now;
            // -1 marks that the parser found no literal size; any size of zero or more passes.
            int literalSize = -1;
            ImapUtils.ParseAppendCommandArgument(arguments, ref mailboxName, ref flags, ref internalDate, ref literalSize);
            if (literalSize < 0)
            {
                SendLine(tag + " BAD Message literal expected");
                return;
            }
            string name = NormalizeName(mailboxName);
            string folder = GetPhysicalFolder(name);
            if (!Directory.Exists(folder))
            {
                // TRYCREATE tells the client it may CREATE the mailbox and retry.
                SendLine(tag + " NO [TRYCREATE] Mailbox does not exist");
                return;
            }
            if (!HasRight(name, folder, r => r.WriteRight))
            {
                SendLine(tag + " NO Access denied");
                return;
            }
            // Stores the session's literalData with a generated id and the parsed internal date;
            // \seen is applied at insert time and the other flags below. Flags are compared as
            // lowercase strings.
            int uid = Mailboxes.PutToMailbox(ServerSettings.ConnectionString, folder, StringUtils.GenerateUid(), internalDate, literalData, flags.Contains("\\seen"));
            using (IDbConnection conn = DbRecords.Open(ServerSettings.ConnectionString))
            {
                // The new UID is wrapped in a list because SetAnyFlag takes a UID list; each flag
                // is one call over the shared connection.
                var uids = new List<int>() { uid };
                if (flags.Contains("\\answered")) Mailboxes.SetAnyFlag(conn, "Answered", folder, uids, true);
                if (flags.Contains("\\flagged")) Mailboxes.SetAnyFlag(conn, "Flagged", folder, uids, true);
                if (flags.Contains("\\deleted")) Mailboxes.SetAnyFlag(conn, "Deleted", folder, uids, true);
                if (flags.Contains("\\draft")) Mailboxes.SetAnyFlag(conn, "Draft", folder, uids, true);
            }
            // The folder's UID validity and the new UID form the APPENDUID response code.
            int uidValidity = Mailboxes.GetUidlValidity(ServerSettings.ConnectionString, folder);
            // NotifySessions is called with the target folder before this session flushes its own
            // pending notifications.
            NotifySessions(folder);
            FlushSelected();
            SendLine(string.Format("{0} OK [APPENDUID {1} {2}] APPEND completed", tag, uidValidity, uid));
        }

        /// <summary>
        /// Lets commands that can run with no mailbox selected, such as STATUS and APPEND, skip
        /// FlushNotifications in that case.
        /// </summary>
        private void FlushSelected()
        {
            if (selectedFolder != "")
                FlushNotifications();
        }
        #endregion

        #region Message commands
        /// <summary>
        /// Indexes (into imapItems) of the messages a sequence set names, by message sequence numbers or UIDs.
        /// </summary>
        private List<int> ResolveSequence(string sequence, bool isUid)
        {
            // For UIDs the last item's RecNo serves as the largest number and as "*"; for sequence
            // numbers it is the item count. An empty mailbox gives 0.
            long max = isUid ? (imapItems.Count > 0 ? imapItems[imapItems.Count - 1].RecNo : 0) : imapItems.Count;
            // Example: items with UIDs 3, 7 and 9 and the UID set "5:*" normalize to "5:9", and
            // only indexes 1 and 2 (UIDs 7 and 9) are returned; numbers with no matching item are
            // skipped.
            var numbers = new HashSet<long>(SequenceParser.GetNumbersFromSequence(NormalizeSequence(sequence, max), max));
            var result = new List<int>();
            // Indexes come back ascending and without duplicates, whatever order or overlap the
            // set had.
            for (int i = 0; i < imapItems.Count; i++)
            {
                if (numbers.Contains(isUid ? imapItems[i].RecNo : i + 1))
                    result.Add(i);
            }
            return result;
        }

        /// <summary>Replaces "*" with the largest number and orders each range low:high.</summary>
        private static string NormalizeSequence(string sequence, long max)
        {
            var parts = new List<string>();
            // Each comma part is one number or a range; "*" on either end becomes max and reversed
            // ranges are swapped. With max 12, "*:5" becomes "5:12", "4:4" becomes "4" and "*"
            // becomes "12". Non-numeric parts throw from Convert.ToInt64.
            foreach (string part in sequence.Split(','))
            {
                string[] ends = part.Trim().Split(':');
                long a = ends[0].Trim() == "*" ? max : Convert.ToInt64(ends[0].Trim());
                long b = ends.Length > 1 ? (ends[1].Trim() == "*" ? max : Convert.ToInt64(ends[1].Trim())) : a;
                parts.Add(a == b ? a.ToString() : Math.Min(a, b) + ":" + Math.Max(a, b));
            }
            return string.Join(",", parts);
        }

        private static string GetFlagsString(ImapItem item)
        {
            // Flags come in a fixed order; \Recent is taken from the item although STORE never
            // changes it.
            var flags = new List<string>();
            if (item.Answered) flags.Add("\\Answered");
            if (item.Flagged) flags.Add("\\Flagged");
            if (item.Deleted) flags.Add("\\Deleted");
            if (item.Seen) flags.Add("\\Seen");
            if (item.Draft) flags.Add("\\Draft");
            if (item.Recent) flags.Add("\\Recent");
            return string.Join(" ", flags);
        }

        private void DoFetch(string tag, bool isUid, string arguments)
        {
            string sequence = "", messageDataNames = "";
            // Splits the arguments into the sequence set and the data item names, which
            // FillMessageDataItems turns into a list, given isUid.
            ImapUtils.SplitFetchCommandArguments(arguments, ref sequence, ref messageDataNames);
            List<string> dataItems = ImapUtils.FillMessageDataItems(messageDataNames, isUid);
            // Messages are fetched in ascending sequence order, each as its own untagged FETCH
            // response.
            foreach (int index in ResolveSequence(sequence, isUid))
                FetchMessage(index, dataItems);
            FlushNotifications();
            SendLine(tag + " OK FETCH completed");
        }

        private void FetchMessage(int index, List<string> dataItems)
        {
            ImapItem item = imapItems[index];
            string text = null;
            MimeMessage message = null;
            bool setSeen = false;
            // BODY[...] without PEEK, RFC822 and RFC822.TEXT mark the message seen; RFC822.HEADER
            // and BODY.PEEK[...] do not.
            foreach (string name in dataItems)
                setSeen |= name.StartsWith("BODY[") || name == "RFC822" || name == "RFC822.TEXT";
            // Only in read-write sessions and only for unseen items: database and in-memory item
            // are updated, and FLAGS is added to a copy of the list so the change is reported
            // without altering the list the next messages use.
            if (setSeen && !readOnly && !item.Seen)
            {
                using (IDbConnection conn = DbRecords.Open(ServerSettings.ConnectionString))
                    Mailboxes.SetAnyFlag(conn, "Seen", CurrentPhysicalFolder, new List<int>() { item.RecNo }, true);
                item.Seen = true;
                if (!dataItems.Contains("FLAGS"))
                    dataItems = new List<string>(dataItems) { "FLAGS" };
            }
            var parts = new List<object>();
            foreach (string name in dataItems)
            {
                switch (name)
                {
                    // Items answerable from imapItems alone continue the loop here, so fetching
                    // only UID, FLAGS, INTERNALDATE or RFC822.SIZE never reads the message.
                    case "UID": parts.Add("UID " + item.RecNo); continue;
                    case "FLAGS": parts.Add("FLAGS (" + GetFlagsString(item) + ")"); continue;
                    case "INTERNALDATE": parts.Add("INTERNALDATE \"" + MimeUtils.DateTimeToImapDateTime(item.Received) + "\""); continue;
                    case "RFC822.SIZE": parts.Add("RFC822.SIZE " + item.Size); continue;
                }
                // The message is read and parsed once, at the first item that needs content, and
                // reused for the remaining items.
                if (text == null)
                {
                    byte[] bytes = Mailboxes.GetMessageBytes(ServerSettings.ConnectionString, CurrentPhysicalFolder, item.RecNo);
                    text = Encoding.UTF8.GetString(bytes);
                    // This exact text is treated as a missing message file and ends the fetch with
                    // an exception.
                    if (text == "NOTFOUND")
                        throw new Exception("The message file was not found");
                    message = new MimeMessage();
                    message.Read(new StringReader(text));
                }
                switch (name)
                {
                    case "ENVELOPE":
                        parts.Add("ENVELOPE (" + ImapUtils.MakeEnvelope(message, item.Received, ServerOptions.DefaultCharSet) + ")");
                        break;
                    case "BODYSTRUCTURE":
                        parts.Add("BODYSTRUCTURE (" + ImapUtils.MakeImapBodyStructure(message.Content, true) + ")");
                        break;
                    case "BODY":
                        parts.Add("BODY (" + ImapUtils.MakeImapBodyStructure(message.Content, false) + ")");
                        break;
                    case "RFC822":
                        // The name ends with a space and the bytes follow as a separate part,
                        // which WriteFetchResponse sends as a literal.
                        parts.Add("RFC822 ");
                        parts.Add(Encoding.UTF8.GetBytes(text));
                        break;
                    case "RFC822.HEADER":
                        parts.Add("RFC822.HEADER ");
                        parts.Add(Encoding.UTF8.GetBytes(GetSection(text, "HEADER", null)));
                        break;
                    case "RFC822.TEXT":
                        parts.Add("RFC822.TEXT ");
                        parts.Add(Encoding.UTF8.GetBytes(GetSection(text, "TEXT", null)));
                        break;
                    default:
                        // Anything not matched above must be a BODY[ or BODY.PEEK[ section,
                        // otherwise the fetch throws.
                        if (!name.StartsWith("BODY[") && !name.StartsWith("BODY.PEEK["))
                            throw new Exception("Unknown message data item " + name);
                        string sectionCmd = "";
                        var partNumbers = new List<int>();
                        var parameters = new List<string>();
                        int partialStart = -1, partialLength = -1;
                        ImapUtils.ParseBodyCommand(name, ref sectionCmd, ref partNumbers, ref parameters, ref partialStart, ref partialLength);
                        // The section name is upper-cased before GetBodySection and GetSection
                        // compare it.
                        byte[] data = Encoding.UTF8.GetBytes(GetBodySection(text, message, sectionCmd.ToUpper(cultureInfo), partNumbers, parameters));
                        // Responses always use BODY[, even for PEEK requests.
                        string responseName = name.Replace("BODY.PEEK[", "BODY[");
                        // A partial range is clamped to the section: for a 100-byte section and
                        // <90.20>, start is 90 and length 10; a start past the end gives an empty
                        // literal. The response name keeps only the origin, e.g. BODY[]<90>.
                        if (partialStart > -1)
                        {
                            int start = Math.Min(partialStart, data.Length);
                            int length = partialLength > -1 ? Math.Min(partialLength, data.Length - start) : data.Length - start;
                            byte[] partial = new byte[length];
                            Array.Copy(data, start, partial, 0, length);
                            data = partial;
                            responseName = responseName.Substring(0, responseName.LastIndexOf('<')) + "<" + partialStart + ">";
                        }
                        parts.Add(responseName + " ");
                        parts.Add(data);
                        break;
                }
            }
            // The message sequence number is the item index plus one.
            WriteFetchResponse(index + 1, parts);
        }

        /// <summary>Writes "* n FETCH (...)": strings as they are, byte arrays as literals.</summary>
        private void WriteFetchResponse(int msn, List<object> parts)
        {
            // The whole response is written under writeLock, so no other output can land between a
            // literal's size line and its bytes.
            lock (writeLock)
            {
                var log = new StringBuilder();
                var line = new StringBuilder("* " + msn + " FETCH (");
                for (int i = 0; i < parts.Count; i++)
                {
                    var s = parts[i] as string;
                    if (s != null)
                    {
                        // Strings are separated by a space unless the previous string already ends
                        // with one, which marks a name awaiting its literal. Example: "UID 5",
                        // "RFC822 " and 120 bytes give "* 3 FETCH (UID 5 RFC822 {120}", the bytes,
                        // then ")".
                        if (i > 0 && !(parts[i - 1] is string && ((string)parts[i - 1]).EndsWith(" ")))
                            line.Append(' ');
                        line.Append(s);
                        continue;
                    }
                    var bytes = (byte[])parts[i];
                    // The text so far is flushed through Writer before the raw bytes go to Stream,
                    // so the {n} line precedes its data; n counts bytes, not characters.
                    line.Append("{" + bytes.Length + "}\r\n");
                    Writer.Write(line.ToString());
                    Writer.Flush();
                    Stream.Write(bytes, 0, bytes.Length);
                    // The log shows the byte count in place of the literal's content.
                    log.Append(line.ToString().TrimEnd()).Append(" <" + bytes.Length + " bytes> ");
                    line.Clear();
                }
                line.Append(")\r\n");
                Writer.Write(line.ToString());
                Writer.Flush();
                log.Append(line.ToString().TrimEnd());
                WriteToLog(log.ToString());
            }
        }

        private string GetBodySection(string text, MimeMessage message, string sectionCmd, List<int> partNumbers, List<string> parameters)
        {
            // No part numbers means a section of the whole message, e.g. BODY[HEADER].
            if (partNumbers.Count == 0)
                return GetSection(text, sectionCmd, parameters);
            MimeItem part = message.Content;
            // Walks the part path: in a multipart, n picks the nth sub item; a single-part body
            // accepts only 1. Any other number returns an empty section. For BODY[2.1] the second
            // sub item is taken and, if it is multipart, its first.
            foreach (int n in partNumbers)
            {
                if (part.IsMultipart)
                {
                    if (n < 1 || n > part.SubItems.Count)
                        return "";
                    part = part.SubItems[n - 1];
                }
                else if (n != 1)
                    return "";
            }
            string partText = text;
            // A nested part is serialized again to get its own header and body; a path that stayed
            // at the top, such as BODY[1] of a single-part message, uses the message text, where
            // an empty section means the body only.
            if (part != message.Content)
            {
                var writer = new StringWriter();
                part.Write(writer);
                partText = writer.ToString();
            }
            else if (sectionCmd == "")
                return GetSection(text, "TEXT", null);
            // For a part, an empty section means its body and MIME means its header block.
            return GetSection(partText, sectionCmd == "" ? "TEXT" : sectionCmd == "MIME" ? "HEADER" : sectionCmd, parameters);
        }

        private static string GetSection(string text, string sectionCmd, List<string> parameters)
        {
            // Splits at the first blank line, and the header keeps that blank line. Without one
            // the whole text counts as header, closed with a blank line, and the body is empty. An
            // empty section returns the text unchanged.
            int i = text.IndexOf("\r\n\r\n");
            string header = i > -1 ? text.Substring(0, i + 4) : text.TrimEnd('\r', '\n') + "\r\n\r\n";
            string body = i > -1 ? text.Substring(i + 4) : "";
            switch (sectionCmd)
            {
                case "": return text;
                case "HEADER": return header;
                case "TEXT": return body;
                case "HEADER.FIELDS": return FilterHeaders(header, parameters, true);
                case "HEADER.FIELDS.NOT": return FilterHeaders(header, parameters, false);
                default: throw new Exception("Unknown section " + sectionCmd);
            }
        }

        private static string FilterHeaders(string header, List<string> names, bool include)
        {
            var sb = new StringBuilder();
            bool current = false;
            // Folded continuation lines, starting with space or tab, follow the decision made for
            // their field.
            foreach (string line in header.Split(new string[] { "\r\n" }, StringSplitOptions.None))
            {
                if (line == "")
                    continue;
                if (line[0] != ' ' && line[0] != '\t')
                {
                    int p = line.IndexOf(':');
                    string fieldName = p > 0 ? line.Substring(0, p).Trim() : line;
                    // include true keeps only the listed fields (HEADER.FIELDS), false drops them
                    // (HEADER.FIELDS.NOT); names compare ignoring case, and a line without a colon
                    // is taken whole as its name. Example: names [Subject] and lines "Subject: a",
                    // " b", "From: x" keep only the two Subject lines.
                    current = names.Exists(n => string.Compare(n, fieldName, true) == 0) == include;
                }
                if (current)
                    sb.Append(line).Append("\r\n");
            }
            // The result always ends with a blank line, even when no field is kept.
            return sb.Append("\r\n").ToString();
        }

        private void DoStore(string tag, bool isUid, string arguments)
        {
            string sequence = "", cmd = "";
            var flags = new List<string>();
            ImapUtils.ParseFlagsCommandArgument(arguments, ref sequence, ref cmd, ref flags);
            // Arguments are parsed before the read-only check, so malformed ones still throw.
            if (readOnly)
            {
                SendLine(tag + " NO Mailbox is read-only");
                return;
            }
            cmd = cmd.ToUpper(cultureInfo);
            // Maps each settable flag to its database column; \Recent is not settable.
            var columns = new Dictionary<string, string>() { { "\\seen", "Seen" }, { "\\answered", "Answered" }, { "\\flagged", "Flagged" }, { "\\deleted", "Deleted" }, { "\\draft", "Draft" } };
            var states = new Dictionary<string, FlagState>();
            // +FLAGS turns listed flags on, -FLAGS turns them off, and FLAGS turns listed ones on
            // and all others off. Example: "-FLAGS (\seen)" gives Seen Off and NoChange for the
            // rest. Flags are matched in lower case.
            foreach (string flag in columns.Keys)
            {
                bool listed = flags.Contains(flag);
                if (cmd.StartsWith("+"))
                    states[flag] = listed ? FlagState.On : FlagState.NoChange;
                else if (cmd.StartsWith("-"))
                    states[flag] = listed ? FlagState.Off : FlagState.NoChange;
                else
                    states[flag] = listed ? FlagState.On : FlagState.Off;
            }
            // In a shared mailbox, setting \Deleted also needs the delete right; the other flags
            // rely on the write right that read-only selection already enforces.
            if (IsSharedName(selectedFolder) && states["\\deleted"] == FlagState.On && !GetSharedRights(CurrentPhysicalFolder).DeleteRight)
            {
                SendLine(tag + " NO Access denied");
                return;
            }
            List<int> indexes = ResolveSequence(sequence, isUid);
            var uids = new List<int>();
            foreach (int index in indexes)
                uids.Add(imapItems[index].RecNo);
            // Each changed flag is one SetAnyFlag call covering all selected UIDs.
            using (IDbConnection conn = DbRecords.Open(ServerSettings.ConnectionString))
            {
                foreach (KeyValuePair<string, FlagState> state in states)
                {
                    if (state.Value != FlagState.NoChange)
                        Mailboxes.SetAnyFlag(conn, columns[state.Key], CurrentPhysicalFolder, uids, state.Value == FlagState.On);
                }
            }
            // In-memory items are updated the same way, so later FETCH FLAGS responses match the
            // database.
            foreach (int index in indexes)
            {
                ImapItem item = imapItems[index];
                if (states["\\seen"] != FlagState.NoChange) item.Seen = states["\\seen"] == FlagState.On;
                if (states["\\answered"] != FlagState.NoChange) item.Answered = states["\\answered"] == FlagState.On;
                if (states["\\flagged"] != FlagState.NoChange) item.Flagged = states["\\flagged"] == FlagState.On;
                if (states["\\deleted"] != FlagState.NoChange) item.Deleted = states["\\deleted"] == FlagState.On;
                if (states["\\draft"] != FlagState.NoChange) item.Draft = states["\\draft"] == FlagState.On;
                // Unless the command ends in .SILENT, each message's new flags are sent back, with
                // its UID for UID STORE.
                if (!cmd.EndsWith(".SILENT"))
                    SendLine(string.Format("* {0} FETCH (FLAGS ({1}){2})", index + 1, GetFlagsString(item), isUid ? " UID " + item.RecNo : ""));
            }
            FlushNotifications();
            SendLine(tag + " OK STORE completed");
        }

        private void DoCopy(string tag, bool isUid, string arguments)
        {
            string sequence = "", destName = "";
            ImapUtils.ParseCopyCommand(arguments, ref sequence, ref destName);
            // The destination is unquoted and normalized; it must exist and be writable.
            destName = NormalizeName(StringUtils.Unquote(destName));
            string destFolder = GetPhysicalFolder(destName);
            if (!Directory.Exists(destFolder))
            {
                SendLine(tag + " NO [TRYCREATE] Mailbox does not exist");
                return;
            }
            if (!HasRight(destName, destFolder, r => r.WriteRight))
            {
                SendLine(tag + " NO Access denied");
                return;
            }
            var sourceUids = new List<string>();
            var destUids = new List<string>();
            int uidValidity = 0;
            // Each message is copied from the selected folder; only copies returning 0 or more are
            // recorded for COPYUID, and uidValidity holds whatever the last CopyMessage call set.
            foreach (int index in ResolveSequence(sequence, isUid))
            {
                int newUid = 0;
                if (Mailboxes.CopyMessage(ServerSettings.ConnectionString, imapItems[index].RecNo, CurrentPhysicalFolder, destFolder, ref uidValidity, ref newUid) > -1)
                {
                    sourceUids.Add(imapItems[index].RecNo.ToString());
                    destUids.Add(newUid.ToString());
                }
            }
            NotifySessions(destFolder);
            FlushNotifications();
            // COPYUID pairs source and new UIDs in the same order, e.g. "[COPYUID v 4,6 20,21]";
            // when nothing was copied a plain OK is sent.
            if (sourceUids.Count > 0)
                SendLine(string.Format("{0} OK [COPYUID {1} {2} {3}] COPY completed", tag, uidValidity, string.Join(",", sourceUids), string.Join(",", destUids)));
            else
                SendLine(tag + " OK COPY completed");
        }

        private void DoExpunge(string tag, bool isUid, string arguments)
        {
            // null means every message marked \Deleted; UID EXPUNGE narrows this to its UID set.
            string sequence = null;
            if (isUid)
                ImapUtils.ParseExpungeCommandArgument(arguments, ref sequence);
            if (readOnly)
            {
                SendLine(tag + " NO Mailbox is read-only");
                return;
            }
            // Own mailboxes pass; a shared one needs the delete right.
            if (!HasRight(selectedFolder, CurrentPhysicalFolder, r => r.DeleteRight))
            {
                SendLine(tag + " NO Access denied");
                return;
            }
            Expunge(sequence, false);
            FlushNotifications();
            SendLine(tag + " OK EXPUNGE completed");
        }

        /// <summary>
        /// Removes the messages marked \Deleted (of the UID set, when given) and, unless silent, reports each as "* n EXPUNGE".
        /// </summary>
        private void Expunge(string uidSequence, bool silent)
        {
            var uidls = new List<string>();
            var uids = new List<int>();
            // uidls and uids come back as parallel lists and must stay aligned by index.
            using (IDbConnection conn = DbRecords.Open(ServerSettings.ConnectionString))
                Mailboxes.GetDeletedMessages(conn, CurrentPhysicalFolder, uidls, uids);
            if (uidSequence != null)
            {
                var wanted = new HashSet<int>();
                foreach (int index in ResolveSequence(uidSequence, true))
                    wanted.Add(imapItems[index].RecNo);
                // Both lists lose the same index, walking backwards so RemoveAt does not shift
                // entries not yet visited.
                for (int i = uids.Count - 1; i >= 0; i--)
                {
                    if (!wanted.Contains(uids[i]))
                    {
                        uids.RemoveAt(i);
                        uidls.RemoveAt(i);
                    }
                }
            }
            // Deletion goes in batches of at most 50: 120 messages give batches of 50, 50 and 20.
            for (int i = 0; i < uids.Count; i += 50)
            {
                int n = Math.Min(50, uids.Count - i);
                Mailboxes.DeleteMessages(ServerSettings.ConnectionString, CurrentPhysicalFolder, uids.GetRange(i, n), uidls.GetRange(i, n));
            }
            if (!silent)
            {
                var removed = new HashSet<int>(uids);
                // EXPUNGE lines go from the highest sequence number down, so each number is still
                // valid when the client applies it; removing 2 and 5 in ascending order would need
                // the second reported as 4. Only messages present in imapItems are reported.
                for (int i = imapItems.Count - 1; i >= 0; i--)
                {
                    if (removed.Contains(imapItems[i].RecNo))
                        SendLine(string.Format("* {0} EXPUNGE", i + 1));
                }
            }
            // imapItems is reloaded afterwards, so sequence numbers close up for the following
            // commands.
            Mailboxes.FillImapItems(ServerSettings.ConnectionString, CurrentPhysicalFolder, ref imapItems);
        }

        private string FormatSqlDate(DateTime date)
        {
            // The quoted literal uses the invariant culture; the "sql" database type gets an ISO
            // form with 'T', others a space between date and time.
            return "'" + date.ToString(DbUtils.DbType.Equals("sql") ? "yyyy-MM-ddTHH:mm:ss" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        private void DoSearch(string tag, bool isUid, string arguments)
        {
            // Keys are matched against lowercase keywords; each is a keyword, optionally followed
            // by a space and its value.
            List<string> keys = ImapUtils.ParseSearchCommandArgument(arguments, imapItems.Count);
            var conditions = new List<string>();
            var textFilters = new List<KeyValuePair<string, bool>>();
            var bodyOnly = new List<bool>();
            // NOT applies to the next key only and is reset once used.
            bool negate = false;
            long maxUid = imapItems.Count > 0 ? imapItems[imapItems.Count - 1].RecNo : 0;
            foreach (string key in keys)
            {
                int p = key.IndexOf(' ');
                string keyword = p > 0 ? key.Substring(0, p) : key;
                string value = p > 0 ? StringUtils.Unquote(key.Substring(p + 1).Trim()) : "";
                // Single quotes are doubled for the SQL literals built below.
                string like = value.Replace("'", "''");
                string condition;
                switch (keyword)
                {
                    case "charset":
                    case "savedatesupported":
                        continue;
                    case "not":
                        negate = true;
                        continue;
                    case "body":
                    case "text":
                        // BODY and TEXT are not turned into SQL; they are recorded with the
                        // pending NOT and checked against message text after the query. BODY looks
                        // only at the text after the header.
                        textFilters.Add(new KeyValuePair<string, bool>(value, negate));
                        bodyOnly.Add(keyword == "body");
                        negate = false;
                        continue;
                    case "all": condition = "1=1"; break;
                    case "answered": condition = "Answered=1"; break;
                    case "deleted": condition = "Deleted=1"; break;
                    case "draft": condition = "Draft=1"; break;
                    case "flagged": condition = "Flagged=1"; break;
                    case "seen": condition = "Seen=1"; break;
                    case "recent": condition = "Recent=1"; break;
                    case "old": condition = "Recent=0"; break;
                    case "unanswered": condition = "Answered=0"; break;
                    case "undeleted": condition = "Deleted=0"; break;
                    case "undraft": condition = "Draft=0"; break;
                    case "unflagged": condition = "Flagged=0"; break;
                    case "unseen": condition = "Seen=0"; break;
                    // Custom keywords are treated as never set, so KEYWORD matches nothing and
                    // UNKEYWORD everything.
                    case "keyword": condition = "1=0"; break;
                    case "unkeyword": condition = "1=1"; break;
                    case "from": condition = "FromAddr LIKE '%" + like + "%'"; break;
                    case "subject": condition = "Subject LIKE '%" + like + "%'"; break;
                    case "to":
                    case "cc":
                    case "bcc":
                        // TO, CC and BCC search the raw headers for the field name followed later
                        // by the value, as in to:%value%.
                        condition = "Headers LIKE '%" + keyword + ":%" + like + "%'";
                        break;
                    case "header":
                        {
                            // The rest of the key is split into field name and value; both are
                            // quote-doubled, and a missing value matches any field of that name.
                            List<string> header = StringUtils.SplitString(key.Substring(p + 1));
                            condition = "Headers LIKE '%" + header[0].Replace("'", "''") + ":%" + (header.Count > 1 ? header[1].Replace("'", "''") : "") + "%'";
                            break;
                        }
                    // The value's soundex is searched for within the SX columns.
                    case "sxfrom": condition = "SXFromAddr LIKE '%" + StringUtils.GetSoundexForSentence(value) + "%'"; break;
                    case "sxsubject": condition = "SXSubject LIKE '%" + StringUtils.GetSoundexForSentence(value) + "%'"; break;
                    // Sizes must be integers; Convert.ToInt32 throws otherwise.
                    case "larger": condition = "Size>" + Convert.ToInt32(value); break;
                    case "smaller": condition = "Size<" + Convert.ToInt32(value); break;
                    // Every date key compares the Received column, whether sent or saved dates are
                    // asked for.
                    case "before":
                    case "sentbefore":
                    case "savedbefore":
                        condition = "Received<" + FormatSqlDate(MimeUtils.ImapSearchDateToDateTime(value));
                        break;
                    case "on":
                    case "senton":
                    case "savedon":
                        {
                            DateTime date = MimeUtils.ImapSearchDateToDateTime(value);
                            // ON spans the whole day: Received at or after midnight and before the
                            // next midnight.
                            condition = "(Received>=" + FormatSqlDate(date) + " AND Received<" + FormatSqlDate(date.AddDays(1)) + ")";
                            break;
                        }
                    case "since":
                    case "sentsince":
                    case "savedsince":
                        condition = "Received>=" + FormatSqlDate(MimeUtils.ImapSearchDateToDateTime(value));
                        break;
                    case "uid":
                        // An empty mailbox matches nothing; otherwise "*" becomes the largest UID
                        // before the set becomes SQL.
                        condition = maxUid == 0 ? "1=0" : "(" + SequenceParser.SequenceToSql(NormalizeSequence(value, maxUid), maxUid, null) + ")";
                        break;
                    case "sequence":
                        // Sequence sets use the item count as max, and imapItems is passed along
                        // to the SQL conversion.
                        condition = imapItems.Count == 0 ? "1=0" : "(" + SequenceParser.SequenceToSql(NormalizeSequence(value, imapItems.Count), imapItems.Count, imapItems) + ")";
                        break;
                    default:
                        throw new Exception("Search key " + keyword + " is not supported");
                }
                // All conditions are ANDed; NOT wraps only the condition it stood in front of.
                conditions.Add(negate ? "NOT (" + condition + ")" : condition);
                negate = false;
            }
            List<int> found;
            using (IDbConnection conn = DbRecords.Open(ServerSettings.ConnectionString))
                found = Mailboxes.GetSearchResults(conn, conditions.Count > 0 ? string.Join(" AND ", conditions) : "1=1", CurrentPhysicalFolder);
            if (textFilters.Count > 0)
            {
                // Each candidate's text is loaded and must pass every filter: a message is dropped
                // when a filter's found state equals its NOT flag, so TEXT "x" drops messages
                // without x and NOT TEXT "x" drops those with it. Matching ignores case.
                found = found.FindAll(uid =>
                {
                    string text = Encoding.UTF8.GetString(Mailboxes.GetMessageBytes(ServerSettings.ConnectionString, CurrentPhysicalFolder, uid));
                    for (int i = 0; i < textFilters.Count; i++)
                    {
                        string searched = bodyOnly[i] ? GetSection(text, "TEXT", null) : text;
                        if ((searched.IndexOf(textFilters[i].Key, StringComparison.OrdinalIgnoreCase) > -1) == textFilters[i].Value)
                            return false;
                    }
                    return true;
                });
            }
            // UIDs are sorted, then mapped to sequence numbers through imapItems; UIDs with no
            // loaded item are left out.
            found.Sort();
            var results = new List<string>();
            foreach (int uid in found)
            {
                int index = imapItems.FindIndex(i => i.RecNo == uid);
                if (index > -1)
                    results.Add(isUid ? uid.ToString() : (index + 1).ToString());
            }
            // An empty result still sends a bare "* SEARCH" line.
            SendLine("* SEARCH" + (results.Count > 0 ? " " + string.Join(" ", results) : ""));
            FlushNotifications();
            SendLine(tag + " OK SEARCH completed");
        }
        #endregion
    }
}
