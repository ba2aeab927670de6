using System;
using System.IO;
using Galranex.MailServer.Data;
using Galranex.MailServer.Db;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using Microsoft.Data.Sqlite;

namespace Galranex.Tests
{
    /// <summary>
    /// Fresh SQLite databases for tests, built from the schema SQL that the build turns into the template
    /// (023_GalranexServiceMail/db/MailServerData.sql).
    /// </summary>
    public static class TestDb
    {
        /// <summary>Path of the schema SQL, found by walking up from the test output folder.</summary>
        public static string SchemaFile
        {
            get
            {
                // Walks up from the test output folder to the file system root, so the schema is
                // found whatever folder depth the build puts the tests at.
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    string file = Path.Combine(dir.FullName, "023_GalranexServiceMail", "db", "MailServerData.sql");
                    if (File.Exists(file)) return file;
                }
                // Reached only when no folder up to the root holds the schema file.
                throw new FileNotFoundException("023_GalranexServiceMail/db/MailServerData.sql not found above " + AppContext.BaseDirectory);
            }
        }

        /// <summary>A new empty folder under the temp folder, ending with '/' as the settings' folders do.</summary>
        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits without dashes, so every call gets its own
            // folder. The trailing '/' lets callers append file names by plain concatenation.
            string folder = Path.Combine(Path.GetTempPath(), "galranex-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Writes the database file fileName from the schema SQL.</summary>
        public static void CreateDatabase(string fileName)
        {
            // With Pooling=False, disposing the connection closes the file instead of leaving it
            // open in a pool.
            using (var conn = new SqliteConnection("Data Source=" + fileName + ";Pooling=False"))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // The whole schema runs as one command, and Microsoft.Data.Sqlite executes
                    // each statement of the text in turn.
                    cmd.CommandText = File.ReadAllText(SchemaFile);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Writes the template MailServerData.s3db into folder (as the build does into _dbtmp) and returns its path.</summary>
        public static string CreateTemplate(string folder)
        {
            Directory.CreateDirectory(folder);
            string fileName = Path.Combine(folder, "MailServerData.s3db");
            CreateDatabase(fileName);
            return fileName;
        }

        /// <summary>
        /// Creates a fresh database MailServerData.db in a new temp folder and returns its connection string as
        /// XmlServerSettings.SQLiteConnString builds it ("Data Source=" + folder + "MailServerData.db").
        /// Sets DbUtils.DbType to "sqlite" so that DbUtils.CreateConnection opens SQLite connections.
        /// </summary>
        public static string Create()
        {
            string fileName = NewFolder() + "MailServerData.db";
            CreateDatabase(fileName);
            // DbType is static, so this holds for every later test in the process, not just this
            // database.
            DbUtils.DbType = "sqlite";
            return "Data Source=" + fileName;
        }

        /// <summary>
        /// A fresh install in a new temp folder: the database, the data folders (_users/, _logs/, _outbox/, _shared/,
        /// _archives/, _web/, _DMARC/), in-memory settings over them and the options read from the database.
        /// </summary>
        public static TestServer CreateServer()
        {
            string folder = NewFolder();
            // The folder ends with '/', so concatenation gives a path inside it.
            CreateDatabase(folder + "MailServerData.db");
            DbUtils.DbType = "sqlite";
            var settings = new TestSettings
            {
                ConnectionString = "Data Source=" + folder + "MailServerData.db",
                ProgramPath = folder, UsersPath = folder + "_users/", LogPath = folder + "_logs/", OutboxPath = folder + "_outbox/",
                SharedPath = folder + "_shared/", ArchivePath = folder + "_archives/", WebPath = folder + "_web/", DMARCPath = folder + "_DMARC/"
            };
            // Both connection strings name the same file, so code reading either one reaches the
            // test database.
            settings.SQLiteConnString = settings.ConnectionString;
            // Each path ends with '/', which the code under test appends file names to.
            // CreateDirectory accepts the trailing separator.
            foreach (string dir in new[] { settings.UsersPath, settings.LogPath, settings.OutboxPath, settings.SharedPath, settings.ArchivePath, settings.WebPath, settings.DMARCPath })
                Directory.CreateDirectory(dir);
            // The options are read only after the database file exists, from its fresh rows.
            return new TestServer { Folder = folder, ConnectionString = settings.ConnectionString, Settings = settings, Options = SqlServerOptions.Create(settings.ConnectionString) };
        }

        /// <summary>Adds a user (and its INBOX folder and mailbox) as the admin program does, through Users.InsertUser.</summary>
        public static UserRecord CreateUser(TestServer server, string userName, string password, string domainGroup = "_Default")
        {
            var user = new UserRecord { UserName = userName, Password = password, DomainGroup = domainGroup };
            // Returns the same record object that was passed to InsertUser.
            Users.InsertUser(server.ConnectionString, server.Settings.UsersPath, user, server.Options);
            return user;
        }
    }

    /// <summary>A test install made by TestDb.CreateServer.</summary>
    public class TestServer
    {
        public string Folder { get; set; }
        public string ConnectionString { get; set; }
        public IServerSettings Settings { get; set; }
        public SqlServerOptions Options { get; set; }
    }

    /// <summary>Server settings kept in memory (XmlServerSettings always reads and writes the machine's Settings.xml).</summary>
    public class TestSettings : IServerSettings
    {
        public string ConnectionString { get; set; } = "";
        public string UsersPath { get; set; } = "";
        public string ProgramPath { get; set; } = "";
        public string LogPath { get; set; } = "";
        public string License { get; set; } = "";
        public string SqlInstance { get; set; } = "";
        public string LastVersionUsed { get; set; } = "";
        public DateTime CheckForNewVersionDateTime { get; set; } = DateTime.MinValue;
        public bool Paranoid { get; set; }
        public string ParanoidConnectionString { get; set; } = "";
        public bool ShowImportContacts { get; set; }
        public bool DebugMode { get; set; }
        public bool EightBitMime { get; set; } = true;
        public string Started { get; set; } = DateTime.MaxValue.ToString();
        public string SqlConnString { get; set; } = "";
        public string SQLiteConnString { get; set; } = "";
        public string OutboxPath { get; set; } = "";
        public string SharedPath { get; set; } = "";
        public string ArchivePath { get; set; } = "";
        public string WebPath { get; set; } = "";
        public string DMARCPath { get; set; } = "";
        public string SmsPattern { get; set; } = "";
        public string SmsMailbox { get; set; } = "";
        public string DbType { get; set; } = "sqlite";
        public bool UseFileSystem { get; set; } = true;
        public string AccountEmail { get; set; } = "";
        public bool UseLinger { get; set; }
        public bool Async { get; set; } = true;
        public bool ConnLog { get; set; }
        public int Backlog { get; set; } = 10;
        public int DummyDelivery { get; set; }
        public bool EnableOldSecurityFeatures { get; set; }
        public bool UsePipes { get; set; }
        public bool NoBOM { get; set; } = true;
        /// <summary>
        /// The fixed-width format, largest unit first, makes text order match time order.
        /// </summary>
        public string SqlDateTimeFormat { get; set; } = "yyyy-MM-dd HH:mm:ss";

        // Nothing to read or write: the settings live in this object only
        public void Load() { }
        /// <summary>
        /// These do nothing, so settings changed by the code under test stay in this object only.
        /// </summary>
        public void Save() { }
        public void Wipe() { }
    }
}

