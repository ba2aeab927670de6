/*
 * Runs the remoting interfaces end to end against one shared server. RemotingFixture fills a test
 * database with two domain groups, their users and one INBOX message, points Settings.xml at the
 * test folder, creates a separate paranoid-list database, stores a free remoting port in
 * ServerSettings and starts RemotingServer on the port read back. Dispose stops the server and
 * restores the settings file name. Each test gets a proxy with Activator.GetObject for the
 * RemoteAccess or RAdminAccess URI, authenticates, and passes the address and token on every later
 * call. The tests check that wrong credentials and bad tokens are refused, and that a token
 * reaches only the caller's own data or, for a group administrator, only its own group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Galranex.MailServer.Data;
using Galranex.MailServer.RAdminInterface;
using Galranex.MailServer.RemotingInterface;
using Galranex.MailServer.RemotingServices;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Utils;
using Xunit;

namespace Galranex.Tests
{
    /// <summary>
    /// One server for the remoting tests: domain group Acme (acme.test), user john with one message in INBOX and server admin boss,
    /// domain group Beta (beta.test) with its domain administrator ann,
    /// Settings.xml redirected to it (RemoteAccess and RAdminAccess read XmlServerSettings) and remoting started as GalraNexMailService
    /// starts it. Started once: the well-known service types stay registered for the life of the process.
    /// </summary>
    public class RemotingFixture : IDisposable
    {
        /// <summary>
        /// The settings file name is static and is read here, before the constructor points it at
        /// the test folder, so Dispose can put back whatever name was in effect.
        /// </summary>
        private readonly string oldFileName = XmlServerSettings.SettingsFileName;
        public TestServer Server { get; }
        public int Port { get; }

        public RemotingFixture()
        {
            // Data goes straight into the database before remoting starts: Acme with john and the
            // server administrator boss, and Beta with its group administrator ann.
            TestServer s = Server = TestDb.CreateServer();
            DomainsAndGroups.InsertDomainGroup(s.ConnectionString, s.Settings.UsersPath, "Acme", "", "", 0, 100, 100, "mail.acme.test", "", "");
            DomainsAndGroups.InsertDomain(s.ConnectionString, "acme.test", "Acme");
            TestDb.CreateUser(s, "john", "Secret#123", "Acme");
            var boss = new UserRecord { UserName = "boss", Password = "Boss#1234", DomainGroup = "Acme", ServerAdmin = true, GroupAdmin = true };
            Users.InsertUser(s.ConnectionString, s.Settings.UsersPath, boss, s.Options);
            DomainsAndGroups.InsertDomainGroup(s.ConnectionString, s.Settings.UsersPath, "Beta", "", "", 0, 100, 100, "mail.beta.test", "", "");
            DomainsAndGroups.InsertDomain(s.ConnectionString, "beta.test", "Beta");
            var ann = new UserRecord { UserName = "ann", Password = "Ann#12345", DomainGroup = "Beta", GroupAdmin = true };
            Users.InsertUser(s.ConnectionString, s.Settings.UsersPath, ann, s.Options);
            // This is john's INBOX folder path under UsersPath. PutToMailbox stores the one
            // message that the count tests expect, and its uidl is used later to look up its
            // RecNo.
            string inbox = StringUtils.NormalizePath(s.Settings.UsersPath + "/Acme/john/INBOX/", false);
            Mailboxes.PutToMailbox(s.ConnectionString, inbox, "uidl-remoting-1", DateTime.Now,
                "From: mary@example.test\r\nTo: john@acme.test\r\nSubject: Remoting\r\n\r\nHello John\r\n");

            // From here on every XmlServerSettings in the process reads and writes Settings.xml in
            // the test folder, until Dispose restores the old name.
            XmlServerSettings.SettingsFileName = s.Folder + "Settings.xml";
            var settings = new XmlServerSettings(false);
            settings.ConnectionString = s.ConnectionString;
            settings.DbType = "sqlite";
            settings.ProgramPath = s.Folder;
            settings.UsersPath = s.Settings.UsersPath;
            settings.LogPath = s.Settings.LogPath;
            settings.SharedPath = s.Settings.SharedPath;
            // The paranoid lists live in their own SQLite file. The table is created here by hand
            // with one white-list row (WhiteList 1) for ann in beta.test, which the tests read as
            // ann and try to reach as john.
            settings.ParanoidConnectionString = "Data Source=" + s.Folder + "Paranoid.db";
            settings.Save();
            using (var paranoid = new Microsoft.Data.Sqlite.SqliteConnection(settings.ParanoidConnectionString))
            {
                paranoid.Open();
                using (var cmd = paranoid.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE ParanoidLists (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, UserName nchar(128), Domain nchar(128), WhiteList int, ListText nchar(255)); " +
                        "INSERT INTO ParanoidLists (UserName, Domain, WhiteList, ListText) VALUES ('ann', 'beta.test', 1, 'friend@example.test')";
                    cmd.ExecuteNonQuery();
                }
            }

            // Remoting enabled in the ServerSettings table, then read back and started as GalraNexMailService.OnStart does
            s.Options.DisableRemoting = false;
            // The port is written to the ServerSettings table and read back through
            // SqlServerOptions.Create, so Port is the stored value, the one a service start would
            // read.
            s.Options.RemotingPort = FreePort();
            s.Options.Update(s.ConnectionString);
            SqlServerOptions options = SqlServerOptions.Create(s.ConnectionString);
            Port = options.RemotingPort;
            Assert.False(options.DisableRemoting);
            if (!options.DisableRemoting)
                RemotingServer.Start(options.RemotingPort);
        }

        /// <summary>
        /// Port 0 lets the operating system pick an unused loopback port. The listener is stopped
        /// straight away, so the port number is handed on for the remoting server to bind.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Stops the remoting server first, then puts back the settings file name saved at
        /// construction.
        /// </summary>
        public void Dispose()
        {
            RemotingServer.Stop();
            XmlServerSettings.SettingsFileName = oldFileName;
        }
    }

    /// <summary>RemoteAccess and RAdminAccess over the TCP channel that RemotingServer opens.</summary>
    [Collection("XmlServerSettings")]
    public class RemotingTests : IClassFixture<RemotingFixture>
    {
        /// <summary>
        /// Each test builds its own proxy from this port. The class fixture, and so the data and
        /// the running server, is shared by all four tests.
        /// </summary>
        private readonly int port;
        private readonly string connectionString;

        public RemotingTests(RemotingFixture fixture)
        {
            port = fixture.Port;
            connectionString = fixture.Server.ConnectionString;
        }

        [Fact]
        public void UserAuthenticatesListsFoldersAndCountsInbox()
        {
            // The proxy stands for the well-known object at this URI, and each call on it goes
            // over the TCP channel to RemotingServer.
            var remote = (IRemoteAccess)Activator.GetObject(typeof(IRemoteAccess), "tcp://localhost:" + port + "/RemoteAccess");
            Assert.True(remote.StatusOk());
            // A wrong password gives an empty string rather than an exception; a non-empty token
            // comes only for the right password.
            Assert.Equal("", remote.Authenticate("john@acme.test", "wrong"));

            string token = remote.Authenticate("john@acme.test", "Secret#123");
            Assert.False(string.IsNullOrEmpty(token));
            List<string> folders = remote.GetFolders("john@acme.test", token);
            Assert.Contains("INBOX", folders);
            // The fixture put exactly one message in INBOX and no test marks it seen, so both the
            // total and the unseen count are 1.
            Assert.Equal(1, remote.CountMessagesInFolder("john@acme.test", token, "INBOX"));
            FolderInfo info = remote.CountMessages("john@acme.test", token, "INBOX");
            Assert.Equal(1, info.TotalMessages);
            Assert.Equal(1, info.UnseenMessages);
            // Assert.Throws matches the exact type, so the server must report a bad token as a
            // plain Exception and not as a subclass.
            Assert.Throws<Exception>(() => remote.GetFolders("john@acme.test", "not-a-token"));
        }

        [Fact]
        public void UserReachesNoContactMessageOrListOfAnotherUser()
        {
            var remote = (IRemoteAccess)Activator.GetObject(typeof(IRemoteAccess), "tcp://localhost:" + port + "/RemoteAccess");
            // ann creates her own contact first, so the record number used below surely belongs to
            // her and not to john.
            string annToken = remote.Authenticate("ann@beta.test", "Ann#12345");
            remote.AddContactRec("ann@beta.test", annToken, new ContactRec { Name = "Bob", Shortcut = "bob", Email = "bob@example.test" });
            // Single needs exactly one contact for ann; the class's tests share the fixture, and
            // only this test adds a contact.
            int recNo = remote.GetContactRecs("ann@beta.test", annToken).Single().RecNo;
            Assert.Equal("Bob", remote.GetContactRec("ann@beta.test", annToken, recNo).Name);

            string token = remote.Authenticate("john@acme.test", "Secret#123");
            // The same record number asked for with john's token throws instead of handing out
            // ann's contact.
            Assert.Throws<Exception>(() => remote.GetContactRec("john@acme.test", token, recNo));

            // john's message is flagged by john only; ann's white list is read and changed by ann only
            int dbRecNo = Convert.ToInt32(SchemaTests.Scalar(connectionString, "SELECT RecNo FROM MailboxData WHERE Uidl='uidl-remoting-1'"));
            // ann's attempt to flag john's message throws, and the next line proves the Flagged
            // column of that row stayed 0.
            Assert.Throws<Exception>(() => remote.ToggleFlaggedFlag("ann@beta.test", annToken, dbRecNo));
            Assert.Equal(0L, Convert.ToInt64(SchemaTests.Scalar(connectionString, "SELECT Flagged FROM MailboxData WHERE RecNo=" + dbRecNo)));
            remote.ToggleFlaggedFlag("john@acme.test", token, dbRecNo);
            Assert.Equal(1L, Convert.ToInt64(SchemaTests.Scalar(connectionString, "SELECT Flagged FROM MailboxData WHERE RecNo=" + dbRecNo)));
            // A second toggle by john sets Flagged back to 0, so the shared message is as the
            // fixture left it for the other tests.
            remote.ToggleFlaggedFlag("john@acme.test", token, dbRecNo);

            // The arguments name ann, beta.test and list 1, the white list, so ann gets the single
            // row the fixture inserted.
            ParanoidListRecord entry = remote.GetParanoidListRecords("ann@beta.test", annToken, "ann", "beta.test", 1).Single();
            Assert.Throws<Exception>(() => remote.GetParanoidListRecords("john@acme.test", token, "ann", "beta.test", 1));
            Assert.Throws<Exception>(() => remote.DeleteParanoidListRecord("john@acme.test", token, entry));
            // Changing the local copy does not touch the database; only UpdateParanoidListRecord
            // would, and john's call is refused, so a fresh read still has the fixture's text.
            entry.ListText = "changed@example.test";
            Assert.Throws<Exception>(() => remote.UpdateParanoidListRecord("john@acme.test", token, entry));
            Assert.Equal("friend@example.test", remote.GetParanoidListRecords("ann@beta.test", annToken, "ann", "beta.test", 1).Single().ListText);
        }

        [Fact]
        public void SuperAdminListsUsersOfDomainGroup()
        {
            var admin = (IRAdmin)Activator.GetObject(typeof(IRAdmin), "tcp://localhost:" + port + "/RAdminAccess");
            // ServerWideAuthenticate gives a token only to a user marked ServerAdmin. A valid
            // ordinary user and a wrong password both get an empty string.
            Assert.Equal("", admin.ServerWideAuthenticate("john@acme.test", "Secret#123")); // not a server admin
            Assert.Equal("", admin.ServerWideAuthenticate("boss@acme.test", "wrong"));

            string token = admin.ServerWideAuthenticate("boss@acme.test", "Boss#1234");
            Assert.False(string.IsNullOrEmpty(token));
            // With the server admin's token the call lists the users of a named group. Acme holds
            // exactly boss and john, sorted here because their order is not asserted.
            List<UserRec> users = admin.SAGetUserRecListForDomainGroup("boss@acme.test", token, "Acme");
            Assert.Equal(new[] { "boss", "john" }, users.Select(u => u.UserName).OrderBy(n => n).ToArray());
            Assert.True(users.Single(u => u.UserName == "boss").ServerAdmin);
            Assert.Contains("Acme", admin.SAGetDomainGroups("boss@acme.test", token).Select(g => g.Name));
        }

        [Fact]
        public void DomainAdminReachesNoUserOfAnotherGroup()
        {
            var admin = (IRAdmin)Activator.GetObject(typeof(IRAdmin), "tcp://localhost:" + port + "/RAdminAccess");
            // Authenticate, not ServerWideAuthenticate, accepts ann as the group administrator of
            // Beta.
            string token = admin.Authenticate("ann@beta.test", "Ann#12345");
            Assert.False(string.IsNullOrEmpty(token));
            int bossRecNo = Users.GetUserRecord(connectionString, "boss", "Acme").RecNo;
            // A record of another group reads as null instead of failing, while deleting it
            // throws; the direct database read afterwards shows boss still exists.
            Assert.Null(admin.GetUserRec("ann@beta.test", token, bossRecNo));
            Assert.Throws<Exception>(() => admin.DeleteUserRec("ann@beta.test", token, bossRecNo));
            Assert.NotNull(Users.GetUserRecord(connectionString, "boss", "Acme"));
        }
    }
}
