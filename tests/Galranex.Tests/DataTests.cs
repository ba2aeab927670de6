/*
 * xUnit tests that each build a fresh database with TestDb.Create and, where data classes are
 * called, set DbUtils.DbType to "sqlite" first. They exercise the Users, DomainsAndGroups,
 * Mailboxes, Mailbags and Greylisting calls end to end, asserting through the same calls or
 * through direct SQL counts. The tests cover user insertion, lookup, authentication, password
 * updates and aliases; group renames and user moves that must leave similarly named mailboxes
 * alone; a mailbag round trip; and greylisting with no settings row.
 */
using System;
using System.IO;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.Db;
using Galranex.MailServer.Settings;
using Xunit;

namespace Galranex.Tests
{
    public class DataTests
    {
        /// <summary>
        /// A fresh mailbox root per test, named after a new test folder plus "_users", so tests do
        /// not share user directories.
        /// </summary>
        private static string NewUsersRoot()
        {
            string root = TestDb.NewFolder() + "_users";
            Directory.CreateDirectory(root);
            return root;
        }

        [Fact]
        public void UserIsInsertedFoundAndCheckedByPassword()
        {
            string connString = TestDb.Create();
            DbUtils.DbType = "sqlite";
            string usersRoot = NewUsersRoot();
            // With hashing on, the raw stored password must differ from the plain one, as checked
            // below.
            var options = new SqlServerOptions { HashPasswords = true };

            var user = new UserRecord { UserName = "alice", RealName = "Alice Example", DomainGroup = "_Default", Password = "S3cret!pw", MailboxSize = 50 };
            Users.InsertUser(connString, usersRoot, user, options);

            // Looked up as "ALICE", so the test expects user names to match regardless of case.
            int recNo = Users.GetUserRecNo(connString, "ALICE", "_Default");
            Assert.NotEqual(-1, recNo);
            UserRecord found = Users.GetUserRecord(connString, recNo);
            Assert.Equal("alice", found.UserName);
            Assert.Equal("Alice Example", found.RealName);
            Assert.Equal(50, found.MailboxSize);
            Assert.NotEqual("S3cret!pw", Users.GetRawPasswordForUser(connString, recNo));
            // InsertUser is expected to create the INBOX folder under root/group/user.
            Assert.True(Directory.Exists(Path.Combine(usersRoot, "_Default", "alice", "INBOX")));

            Assert.True(Users.Authenticate(connString, "alice", "S3cret!pw"));
            Assert.False(Users.Authenticate(connString, "alice", "wrong"));
            Assert.True(Users.Authenticate(connString, "alice", "_Default", "S3cret!pw"));
            int userId = -1;
            string domainGroup = "";
            // This overload also fills userId with the user's RecNo and domainGroup with its
            // group.
            Assert.True(Users.Authenticate(connString, "alice", "S3cret!pw", ref userId, ref domainGroup));
            Assert.Equal(recNo, userId);
            Assert.Equal("_Default", domainGroup);

            // A record written back unchanged keeps the password; a new one replaces it
            found.RealName = "Alice E.";
            // Writing the record back with its unchanged password field must not change the stored
            // password.
            Users.UpdateUser(connString, found, options);
            Assert.True(Users.Authenticate(connString, "alice", "S3cret!pw"));
            found.Password = "N3w!pass";
            Users.UpdateUser(connString, found, options);
            Assert.False(Users.Authenticate(connString, "alice", "S3cret!pw"));
            Assert.True(Users.Authenticate(connString, "alice", "N3w!pass"));
            Assert.Equal("Alice E.", Users.GetUserRecord(connString, "alice", "_Default").RealName);

            var alias = new UserRecord { UserName = "al", DomainGroup = "_Default", AliasOf = "alice" };
            Users.InsertUser(connString, usersRoot, alias, options);
            // The alias resolves to its principal, GetPrincipalUsers lists only alice and not the
            // alias, and an unknown name gives "".
            Assert.Equal("alice", Users.GetPrincipalUserName(connString, "al", "_Default", false));
            Assert.Single(Users.GetPrincipalUsers(connString, "_Default"));
            Assert.Equal("", Users.GetPrincipalUserName(connString, "nobody", "_Default", false));
        }

        [Fact]
        public void RenamedGroupAndMovedUserLeaveTheOtherMailboxesAlone()
        {
            string connString = TestDb.Create();
            DbUtils.DbType = "sqlite";
            string usersRoot = NewUsersRoot();
            var options = new SqlServerOptions();
            foreach (string group in new[] { "acme", "acme_eu", "beta" })
                DomainsAndGroups.InsertDomainGroup(connString, usersRoot, group, "", "", 0, 100, 100, "", "", "");
            foreach (string[] user in new[] { new[] { "bob", "acme" }, new[] { "bob", "acme_eu" }, new[] { "ann", "beta" }, new[] { "ann_x", "beta" } })
            {
                Users.InsertUser(connString, usersRoot, new UserRecord { UserName = user[0], Password = "S3cret!pw", DomainGroup = user[1] }, options);
                // Each user gets one message in its INBOX with a unique uidl, so each mailbox ID
                // below should count exactly one row.
                Mailboxes.PutToMailbox(connString, usersRoot + "/" + user[1] + "/" + user[0] + "/INBOX/", "uidl-" + user[0] + "-" + user[1], DateTime.Now, "Subject: Hello\r\n\r\nHello\r\n");
            }

            // "acme_eu" and "ann_x" begin with the key of the renamed group and of the moved user, and an underscore
            DomainsAndGroups.RenameDomainGroupAsync(connString, usersRoot, "acme", "acme2").Wait();
            Users.MoveUserToDomainGroup(connString, usersRoot, "ann", "beta", "acme2");
            // After the rename and the move, bob and ann belong to acme2, while acme_eu's bob and
            // beta's ann_x must keep their own mailbox IDs.
            foreach (string mailboxId in new[] { "_acme2_bob_inbox", "_acme_eu_bob_inbox", "_acme2_ann_inbox", "_beta_ann_x_inbox" })
                Assert.Equal(1L, Convert.ToInt64(SchemaTests.Scalar(connString, "SELECT COUNT(*) FROM MailboxData WHERE MailboxID='" + mailboxId + "'")));
        }

        [Fact]
        public void MailbagIsWrittenAndReadBack()
        {
            string connString = TestDb.Create();
            DbUtils.DbType = "sqlite";

            var mailbag = new MailbagRecord();
            // NumberOfAttempts is not set here; the test expects 50 after the round trip.
            mailbag.AssignDefaults(Mailbags.GetDefaultMailbagRecord(connString));
            mailbag.DomainName = "example.org";
            mailbag.Aliases = "example.net\r\nexample.com";
            mailbag.ValidRecipients = "info@example.org";
            mailbag.RelayServer = "mx.example.org";
            mailbag.RelayPort = 2525;
            mailbag.Suspended = true;
            Mailbags.InsertMailbag(connString, mailbag);

            MailbagRecord read = Mailbags.GetMailbagRecord(connString, "example.org");
            Assert.NotNull(read);
            Assert.Equal("mx.example.org", read.RelayServer);
            Assert.Equal(2525, read.RelayPort);
            Assert.True(read.Suspended);
            Assert.Equal(50, read.NumberOfAttempts);
            // Alias lookup is expected to ignore case and to return "" for a domain that is no
            // alias.
            Assert.Equal("example.org", Mailbags.GetDomainByAlias(connString, "EXAMPLE.COM"));
            Assert.Equal("", Mailbags.GetDomainByAlias(connString, "other.org"));
            Assert.Equal(1, Mailbags.TotalMailbags(connString));

            read.RelayPort = 25;
            Mailbags.UpdateMailbag(connString, read);
            // The updated record is read back through its alias example.net.
            Assert.Equal(25, Mailbags.GetMailbagRecord(connString, "example.net").RelayPort);
            Mailbags.DeleteMailbag(connString, "example.org");
            Assert.Null(Mailbags.GetMailbagRecord(connString, "example.org"));
        }

        [Fact]
        public void GreylistingWithoutSettingsRowLetsMailThrough()
        {
            string connString = TestDb.Create();
            // Opens the SQLite database directly to remove the settings row, bypassing the data
            // classes.
            using (var conn = new Microsoft.Data.Sqlite.SqliteConnection(connString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM GreylistingSettings";
                    cmd.ExecuteNonQuery();
                }
            }
            // With no settings row, both calls must still return, and greylisting must let the
            // mail through.
            Assert.False(Greylisting.InExceptions(connString, "sender@remote.test"));
            Assert.Equal(GreylistingResult.LetThrough, Greylisting.GetResult(connString, "10.0.0.1", "sender@remote.test", "user@local.test"));
        }
    }
}
