/*
 * Builds the export zip in one pass over the domain groups and their users. Domain and user lines
 * collect in two StringBuilders, while each non-alias user's mail files go into the archive as
 * they are met. The two CSV entries are written last, after all mail entries, just before the
 * archive closes. The progress callback may be null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;

namespace MailServerUi
{
    /// <summary>
    /// Exports the domain groups, their domains and users (with their stored passwords and settings) and the users'
    /// message folders into a zip file for AGMS: domains.csv, users.csv and mail/group/user/... .
    /// The progress callback gets the number of users exported so far.
    /// </summary>
    public class ExportManager
    {
        private readonly IServerSettings serverSettings;

        public ExportManager(IServerSettings serverSettings)
        {
            this.serverSettings = serverSettings;
        }

        public void ExportUsersToAgms(string zipFile, Action<int> progress)
        {
            string conn = serverSettings.ConnectionString;
            var domains = new StringBuilder("DomainGroup,Domain\r\n");
            var users = new StringBuilder("DomainGroup,UserName,AliasOf,RealName,Password,Disabled,MailboxSize,ForwardAddress,KeepCopies\r\n");
            // ZipFile.Open in Create mode fails when the file already exists, so any old export is
            // removed first.
            if (File.Exists(zipFile)) File.Delete(zipFile);
            using (ZipArchive zip = ZipFile.Open(zipFile, ZipArchiveMode.Create))
            {
                int count = 0;
                foreach (string group in DomainsAndGroups.GetDomainGroups(conn))
                {
                    foreach (string domain in DomainsAndGroups.GetDomainsByDomainGroup(conn, group))
                        domains.Append(Csv(group, domain));
                    foreach (string userName in Users.GetUserNamesForDomainGroup(conn, group))
                    {
                        UserRecord user = Users.GetUserRecord(conn, userName, group);
                        users.Append(Csv(group, user.UserName, user.AliasOf, user.RealName, user.Password, user.Disabled.ToString(),
                            user.MailboxSize.ToString(), user.ForwardAddress, user.KeepCopies.ToString()));
                        string folder = Path.Combine(serverSettings.UsersPath, group, userName);
                        // Only users with no AliasOf get their mail copied; aliases get just their
                        // CSV line.
                        if (string.IsNullOrEmpty(user.AliasOf) && Directory.Exists(folder))
                        {
                            // Each entry name is the file's path relative to the user's folder,
                            // with forward slashes; for example, folder ...\Sales\ann and file
                            // ...\Sales\ann\Inbox\1.msg give mail/Sales/ann/Inbox/1.msg.
                            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                                zip.CreateEntryFromFile(file, "mail/" + group + "/" + userName + "/" +
                                    file.Substring(folder.Length).TrimStart('/', '\\').Replace('\\', '/'));
                        }
                        // Counts every user, aliases included, once that user's files are in the
                        // archive.
                        progress?.Invoke(++count);
                    }
                }
                AddText(zip, "domains.csv", domains.ToString());
                AddText(zip, "users.csv", users.ToString());
            }
        }

        private static void AddText(ZipArchive zip, string name, string text)
        {
            // UTF8Encoding(false) writes the text without a byte order mark, and disposing the
            // writer closes the entry stream.
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                writer.Write(text);
        }

        /// <summary>
        /// Builds one CSV line ending in CRLF. A null becomes empty, and a value holding a comma,
        /// quote, CR or LF is quoted with its inner quotes doubled, so a,b becomes "a,b" and say
        /// "hi" becomes "say ""hi""".
        /// </summary>
        private static string Csv(params string[] values)
        {
            var parts = new List<string>();
            foreach (string value in values)
            {
                string v = value ?? "";
                parts.Add(v.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + v.Replace("\"", "\"\"") + "\"" : v);
            }
            return string.Join(",", parts) + "\r\n";
        }
    }
}
