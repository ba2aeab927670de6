/*
 * Runs the work of the console tools and of ServerMaintenance on fresh test installs, using
 * reflection to reach their private static fields and methods. ToolType finds a tool's type in a
 * loadable assembly or in a built .exe above the test output. Call invokes a static method and
 * rethrows the tool's own exception. Each test makes its own install with TestDb.CreateServer,
 * sets the tool's serverSettings field, runs the work, then checks files and rows with Count.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Galranex.MailServer.Data;
using Galranex.MailServer.Maintenance;
using Galranex.MailServer.Settings;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Galranex.Tests
{
    // The console tools (019, 027, 029, 034) and the maintenance (032) on a test install. The tools' Main checks the
    // services through ServiceController, which Mono does not implement on Linux; these tests run the work behind it.
    public class ToolsTests
    {
        /// <summary>
        /// Covers public and non-public, static and instance members, so a single lookup finds
        /// fields such as serverSettings whatever their access is.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        // A tool's type: from a referenced tool assembly, else from the tool's build output next to the tests
        static Type ToolType(string folder, string assembly, string typeName)
        {
            // With an assembly-qualified name, Type.GetType returns null instead of throwing when
            // the type is not found.
            Type type = Type.GetType(typeName + ", " + assembly);
            if (type != null) return type;
            // Walks from the output folder up through each parent. The first <folder>/bin that
            // holds <assembly>.exe at any depth is used. GetType with true throws if that exe
            // lacks the type.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string bin = Path.Combine(dir.FullName, folder, "bin");
                if (Directory.Exists(bin))
                    foreach (string file in Directory.GetFiles(bin, assembly + ".exe", SearchOption.AllDirectories))
                        return Assembly.LoadFrom(file).GetType(typeName, true);
            }
            // Reached only when no folder on the way up has a matching exe.
            throw new FileNotFoundException(assembly + ".exe has not been built");
        }

        static object Call(Type type, string method, params object[] args)
        {
            // Passing null as the target only works for static methods. The unwrap makes the test
            // see the tool's own exception, not the reflection wrapper.
            try { return type.GetMethod(method, Any).Invoke(null, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// COUNT from SQLite comes back as a 64-bit integer, so the tests compare with long
        /// literals.
        /// </summary>
        static long Count(TestServer server, string sql)
        {
            using (var conn = new SqliteConnection(server.ConnectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    return Convert.ToInt64(cmd.ExecuteScalar());
                }
            }
        }

        static string Inbox(TestServer server, string user)
        {
            // Users made by TestDb.CreateUser without a group are in _Default, so this path
            // matches them.
            return server.Settings.UsersPath + "_Default/" + user + "/INBOX/";
        }

        // A message as the server keeps it: the .eml file in the folder and its MailboxData row
        static void PutMessage(TestServer server, string folder, string uidl, DateTime received)
        {
            // The uidl also serves as the subject and the file name, which ties each file to its
            // row.
            string data = "From: sender@example.com\r\nTo: rcpt@example.com\r\nSubject: " + uidl + "\r\n\r\nHello\r\n";
            File.WriteAllText(folder + uidl + ".eml", data);
            // Both the .eml file and the MailboxData row are written, so a tool sees the message
            // from either side.
            Mailboxes.PutToMailboxDb(server.ConnectionString, folder, uidl, received, data);
        }

        [Fact]
        public void WipeOldMessagesRemovesOnlyOldMessages()
        {
            TestServer server = TestDb.CreateServer();
            TestDb.CreateUser(server, "john", "secret1");
            TestDb.CreateUser(server, "mary", "secret2");
            // With days set to 30, old1 (60 days) and old2 (40 days) are past the cutoff and new1
            // (1 day) is not, across two users.
            PutMessage(server, Inbox(server, "john"), "old1", DateTime.Now.AddDays(-60));
            PutMessage(server, Inbox(server, "john"), "new1", DateTime.Now.AddDays(-1));
            PutMessage(server, Inbox(server, "mary"), "old2", DateTime.Now.AddDays(-40));

            Type program = ToolType("029_WipeOldMessages", "WipeOldMessages", "WipeOldMessages.Program");
            // The static fields are set directly, so the work runs without Main and its service
            // checks.
            program.GetField("serverSettings", Any).SetValue(null, server.Settings);
            program.GetField("days", Any).SetValue(null, 30);
            Call(program, "DoJob");

            Assert.True(File.Exists(Inbox(server, "john") + "new1.eml"));
            Assert.False(File.Exists(Inbox(server, "john") + "old1.eml"));
            Assert.False(File.Exists(Inbox(server, "mary") + "old2.eml"));
            // Of the three rows, only new1's must remain.
            Assert.Equal(1L, Count(server, "SELECT COUNT(*) FROM MailboxData"));
        }

        [Fact]
        public void DataBackupAndRestoreCopyDatabaseAndMailFolders()
        {
            TestServer server = TestDb.CreateServer();
            TestDb.CreateUser(server, "john", "secret1");
            PutMessage(server, Inbox(server, "john"), "msg1", DateTime.Now);
            string backup = TestDb.NewFolder();

            Type backupProgram = ToolType("034_DataBackup", "DataBackup", "DataBackup.Program");
            // backup ends with '/' because NewFolder adds it, so backup + "MailServerData.s3db"
            // forms the file path.
            Call(backupProgram, "BackupDatabase", server.Settings, backup);
            Call(backupProgram, "CopyUsersFolder", server.Settings, backup);
            Assert.True(File.Exists(backup + "MailServerData.s3db"));
            Assert.True(File.Exists(backup + "_users/_Default/john/INBOX/msg1.eml"));

            // Lose the user and the message, then restore
            File.Delete(Inbox(server, "john") + "msg1.eml");
            using (var conn = new SqliteConnection(server.ConnectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // Rows are deleted and the tables kept, so the restore has to bring back john
                    // and the message row.
                    cmd.CommandText = "DELETE FROM Users; DELETE FROM MailboxData";
                    cmd.ExecuteNonQuery();
                }
            }
            // Closes pooled connections, so none keeps the database file open while the restore
            // works on it.
            SqliteConnection.ClearAllPools();

            Type restoreProgram = ToolType("019_DataRestore", "DataRestore", "DataRestore.Program");
            Call(restoreProgram, "RestoreDatabase", server.Settings, backup);
            Call(restoreProgram, "CopyUsersFolder", server.Settings, backup);
            Assert.True(File.Exists(Inbox(server, "john") + "msg1.eml"));
            Assert.Equal(1L, Count(server, "SELECT COUNT(*) FROM Users WHERE UserName='john'"));
            Assert.Equal(1L, Count(server, "SELECT COUNT(*) FROM MailboxData"));
        }

        [Fact]
        public void ConsoleBackupWritesZipOfDataAndMailFolders()
        {
            TestServer server = TestDb.CreateServer();
            TestDb.CreateUser(server, "john", "secret1");
            PutMessage(server, Inbox(server, "john"), "msg1", DateTime.Now);
            // Only the four folder paths come from the install; every other value is whatever the
            // constructor gives.
            var settings = new XmlServerSettings(false)
            {
                UsersPath = server.Settings.UsersPath, WebPath = server.Settings.WebPath,
                SharedPath = server.Settings.SharedPath, ArchivePath = server.Settings.ArchivePath
            };
            Type handler = ToolType("027_ConsoleBackup", "ConsoleBackup", "ConsoleBackup.BackupHandler");
            handler.GetField("serverSettings", Any).SetValue(null, settings);

            string zipFile = (string)Call(handler, "MakeFileName", TestDb.NewFolder());
            // The name must end in MSBackup- followed by six number groups and .zip.
            Assert.Matches(@"MSBackup-\d{4}-\d\d-\d\d-\d\d-\d\d-\d\d\.zip$", zipFile);
            Call(handler, "DoBackup", zipFile);

            using (ZipArchive zip = ZipFile.OpenRead(zipFile))
            {
                var names = zip.Entries.Select(e => e.FullName).ToList();
                Assert.Contains("_users/_Default/john/INBOX/msg1.eml", names);
                // the data folder's files: Settings.xml and MailServerData.db of the install, when there is one
                if (Directory.Exists(XmlServerSettings.AppDataDir))
                    foreach (string file in Directory.GetFiles(XmlServerSettings.AppDataDir))
                        Assert.Contains(Path.GetFileName(file), names);
            }
        }

        [Fact]
        public void RebuildUserRestoresMailboxInfo()
        {
            TestServer server = TestDb.CreateServer();
            TestDb.CreateUser(server, "john", "secret1");
            PutMessage(server, Inbox(server, "john"), "msg1", DateTime.Now);
            PutMessage(server, Inbox(server, "john"), "msg2", DateTime.Now);
            using (var conn = new SqliteConnection(server.ConnectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // MailboxInfo and MailboxData are cleared while the .eml files stay, so
                    // RebuildUser has to rebuild from the files.
                    cmd.CommandText = "DELETE FROM MailboxInfo; DELETE FROM MailboxData";
                    cmd.ExecuteNonQuery();
                }
            }

            var maint = new ServerMaintenance();
            // Here serverSettings is an instance field, so it is set on maint and not on the type.
            typeof(ServerMaintenance).GetField("serverSettings", Any).SetValue(maint, server.Settings);
            maint.RebuildUser("john", "_Default");

            string mailboxId = Mailboxes.MakeMailboxId(Inbox(server, "john"));
            // One MailboxInfo row for INBOX and two MailboxData rows, for msg1 and msg2.
            Assert.Equal(1L, Count(server, "SELECT COUNT(*) FROM MailboxInfo WHERE MailboxID='" + mailboxId + "'"));
            Assert.Equal(2L, Count(server, "SELECT COUNT(*) FROM MailboxData WHERE MailboxID='" + mailboxId + "'"));
        }

        [Fact]
        public void RebuildServerKeepsContactsAndDistribLists()
        {
            TestServer server = TestDb.CreateServer();
            UserRecord john = TestDb.CreateUser(server, "john", "secret1");
            Contacts.AddContactRecord(server.ConnectionString, new ContactRecord { UserRecNo = john.RecNo, Name = "Mary", Shortcut = "m", Email = "mary@example.com" });
            DistribLists.InsertDistribList(server.ConnectionString, new DistribListRecord { ListName = "team", DomainGroup = "_Default", Members = "john@example.com" });

            var maint = new ServerMaintenance();
            typeof(ServerMaintenance).GetField("serverSettings", Any).SetValue(maint, server.Settings);
            // TempStorage is found by name in the maintenance assembly, and its static
            // serverSettings is set as well as maint's.
            typeof(ServerMaintenance).Assembly.GetType("Galranex.MailServer.Maintenance.TempStorage").GetField("serverSettings", Any).SetValue(null, server.Settings);
            maint.RebuildServer();

            // After the rebuild, john, his contact and the list must each be present once.
            Assert.Equal(1L, Count(server, "SELECT COUNT(*) FROM Users WHERE UserName='john'"));
            Assert.Equal(1L, Count(server, "SELECT COUNT(*) FROM Contacts WHERE Email='mary@example.com'"));
            Assert.Equal(1L, Count(server, "SELECT COUNT(*) FROM DistribLists WHERE ListName='team'"));
        }
    }
}
