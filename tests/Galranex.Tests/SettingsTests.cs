/*
 * Writes XmlServerSettings to a file in a folder that does not exist yet, then reads it with a new
 * instance and compares every field. The collection definition turns off parallel runs for each
 * class marked with the "XmlServerSettings" collection, because they all change the same static
 * file name.
 */
using System;
using System.IO;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using Xunit;

namespace Galranex.Tests
{
    // Tests that redirect XmlServerSettings.SettingsFileName (a static) share this collection so they never run in parallel.
    [CollectionDefinition("XmlServerSettings", DisableParallelization = true)]
    public class XmlServerSettingsCollection { }

    [Collection("XmlServerSettings")]
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsAreReadBackByAFreshInstance()
        {
            // A folder that does not exist yet: the first save has to create it.
            string root = Path.Combine(Path.GetTempPath(), "galranex-settings-" + Guid.NewGuid().ToString("N"));
            // dir lies two levels below root, so the save must create nested folders. Only root is
            // deleted at the end.
            string dir = Path.Combine(root, "GalraNex", "MailServer.Net");
            // Kept so that the finally block restores the file name even when an assert fails.
            string oldFileName = XmlServerSettings.SettingsFileName;
            XmlServerSettings.SettingsFileName = Path.Combine(dir, "Settings.xml");
            try
            {
                // Created with UTC kind; the read-back value is converted to UTC before the
                // comparison.
                var checkDate = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
                var settings = new XmlServerSettings(false);
                settings.ConnectionString = "Data Source=" + Path.Combine(dir, "MailServerData.db");
                settings.DbType = "sqlite";
                settings.UsersPath = Path.Combine(dir, "_users") + "/";
                settings.OutboxPath = Path.Combine(dir, "_outbox") + "/";
                settings.SmsPattern = "sms-*";
                settings.Backlog = 25;
                settings.UseLinger = true;
                settings.NoBOM = false;
                settings.EightBitMime = false;
                settings.DummyDelivery = 2;
                // Started is a string, so it is written and compared as text without parsing.
                settings.Started = "11/12/2026 01:02:03";
                settings.CheckForNewVersionDateTime = checkDate;
                settings.Save();

                Assert.True(File.Exists(XmlServerSettings.SettingsFileName));

                // A second instance reads the file again, so no value can come from the writer's
                // memory.
                IServerSettings read = new XmlServerSettings(false);
                Assert.Equal("Data Source=" + Path.Combine(dir, "MailServerData.db"), read.ConnectionString);
                Assert.Equal("sqlite", read.DbType);
                Assert.Equal(Path.Combine(dir, "_users") + "/", read.UsersPath);
                Assert.Equal(Path.Combine(dir, "_outbox") + "/", read.OutboxPath);
                Assert.Equal("sms-*", read.SmsPattern);
                Assert.Equal(25, read.Backlog);
                Assert.True(read.UseLinger);
                Assert.False(read.NoBOM);
                Assert.False(read.EightBitMime);
                Assert.Equal(2, read.DummyDelivery);
                Assert.Equal("11/12/2026 01:02:03", read.Started);
                // ToUniversalTime makes the check hold whether the value is read back as local or
                // UTC time.
                Assert.Equal(checkDate, read.CheckForNewVersionDateTime.ToUniversalTime());
            }
            finally
            {
                XmlServerSettings.SettingsFileName = oldFileName;
                // Deleting root removes the settings file and the folders that the save created.
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }
    }
}
