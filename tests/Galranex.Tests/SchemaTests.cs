/*
 * Tests the SQLite schema: installing the database from a template, the catch-up step that brings
 * a database to the current layout, and the round trip of server options through the
 * ServerSettings table. Scalar is the shared helper, also used by RemotingTests, that opens a
 * fresh connection for each query and returns the first column of the first row.
 */
using System;
using System.IO;
using Galranex.MailServer.Data;
using Galranex.MailServer.Db;
using Galranex.MailServer.Settings;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Galranex.Tests
{
    public class SchemaTests
    {
        /// <summary>
        /// Opens and disposes its own connection on each call, so a test can read rows right after
        /// other code has written them. ExecuteScalar returns null when the query gives no rows.
        /// </summary>
        internal static object Scalar(string connString, string sql)
        {
            using (var conn = new SqliteConnection(connString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    return cmd.ExecuteScalar();
                }
            }
        }

        [Fact]
        public void TemplateInstallsAndCatchesUp()
        {
            // As the installer does: the template in <INSTALLDIR>/_dbtmp/, the database in the data folder
            string dataDir = TestDb.NewFolder();
            string templates = dataDir + "_dbtmp/";
            TestDb.CreateTemplate(templates);
            bool created = false;
            // CreateSQLiteDatabase builds MailServerData.db in dataDir from the template folder
            // and reports through the ref flag that it made the file.
            Mailboxes.CreateSQLiteDatabase(dataDir, templates, ref created);
            Assert.True(created);
            Assert.True(File.Exists(dataDir + "MailServerData.db"));

            string connString = "Data Source=" + dataDir + "MailServerData.db";
            DbUtils.CatchUpSQLite(connString);
            DbUtils.CatchUpSQLite(connString); // runs again at every start of the admin program

            // Each count is taken after two catch-up runs. One Default profile row, one
            // ServiceOptions row, 4 greetings and 5 IP bindings show the second run added no
            // duplicates.
            Assert.Equal(1L, Convert.ToInt64(Scalar(connString, "SELECT COUNT(*) FROM ServerSettings WHERE ProfileName='Default'")));
            Assert.Equal(1L, Convert.ToInt64(Scalar(connString, "SELECT COUNT(*) FROM SmartServer WHERE ProfileName='Default'")));
            Assert.Equal(1L, Convert.ToInt64(Scalar(connString, "SELECT COUNT(*) FROM ServiceOptions")));
            Assert.Equal(4L, Convert.ToInt64(Scalar(connString, "SELECT COUNT(*) FROM Greetings")));
            Assert.Equal(5L, Convert.ToInt64(Scalar(connString, "SELECT COUNT(*) FROM IPBinding")));
        }

        [Fact]
        public void ServerOptionsSelectsRunOnFreshDatabase()
        {
            // SqlServerOptions reads every ServerSettings column and the ServiceOptions row
            string connString = TestDb.Create();
            SqlServerOptions options = SqlServerOptions.Create(connString);

            Assert.Equal(25, options.SmtpPort);
            Assert.Equal(110, options.PopPort);
            Assert.Equal(143, options.ImapPort);
            Assert.Equal(587, options.SecondarySmtpPort);
            Assert.Equal(465, options.SecureSmtpPort);
            Assert.Equal(15500, options.UdpLink);
            Assert.Equal(6060, options.RemotingPort);
            Assert.Equal("iso-8859-1", options.DefaultCharSet);
            Assert.Equal('.', options.ImapSeparator);
            Assert.True(options.EnableSmtp);
            Assert.False(options.EnableSecondarySmtp);
            Assert.True(options.EnableDelivery);
            Assert.True(options.GeoIpWeb);

            // Update writes the changed fields back, and a new Create reads them, so the values
            // are proven to pass through the table rather than stay in the old object.
            options.SmtpPort = 2525;
            options.EnableWeb = true;
            options.Update(connString);
            options = SqlServerOptions.Create(connString);
            Assert.Equal(2525, options.SmtpPort);
            Assert.True(options.EnableWeb);
        }

        [Fact]
        public void CatchUpKeepsSmartServerAndDkimKeysOfOlderTables()
        {
            // The fresh database is turned back into the older layout: a SmartServer table without
            // ProfileName, and no DKIM table, with the keys kept in Mailbags.
            string connString = TestDb.Create();
            using (var conn = new SqliteConnection(connString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // The password is stored in the form EncDec.Encrypt gives, as an older row
                    // would hold it.
                    cmd.CommandText = "DROP TABLE SmartServer; CREATE TABLE SmartServer (Host CHAR(128), Port INT, UserName CHAR(255), Password CHAR(255), " +
                        "AlwaysSmartServer BIT, HoverSmartServer BIT, SmartServerDomains TEXT); " +
                        "INSERT INTO SmartServer VALUES ('smart.example.test', 587, 'relay', '" + Galranex.Internet.EncDec.Encrypt("pw") + "', 1, 0, ''); " +
                        // DKIM keys were kept in Mailbags before the DKIM table
                        "DROP TABLE DKIM; INSERT INTO Mailbags (DomainName, UseDomainKeys, PrivateKey, Canonicalization, Selector, RsaSha) VALUES ('bag.test', 1, 'KEY', 'relaxed/simple', 'sel1', 'rsa-sha1')";
                    cmd.ExecuteNonQuery();
                }
            }
            // Catch-up must move the single SmartServer row to the Default profile and rebuild the
            // DKIM keys from Mailbags, where UseDomainKeys 1 comes back as Enabled.
            DbUtils.CatchUpSQLite(connString);

            Assert.Equal("smart.example.test", Convert.ToString(Scalar(connString, "SELECT Host FROM SmartServer WHERE ProfileName='Default'")));
            Assert.Equal(587L, Convert.ToInt64(Scalar(connString, "SELECT Port FROM SmartServer WHERE ProfileName='Default'")));
            // .Result blocks until the async read has finished, so the assertions see the loaded
            // record.
            DomainKeysRec keys = DomainsAndGroups.GetDomainKeysRecAsync(connString, "bag.test").Result;
            Assert.True(keys.Enabled);
            Assert.Equal(new[] { "KEY", "relaxed/simple", "sel1", "rsa-sha1" }, new[] { keys.PrivateKey, keys.Canonicalization, keys.Selector, keys.RsaSha });
        }
    }
}
