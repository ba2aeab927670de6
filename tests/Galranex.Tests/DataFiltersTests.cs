/*
 * Checks the data layer against a new test database for each test. IpFilters matching is tested
 * with a CIDR range and a single host, kept apart by list name. A domain group record is written,
 * updated and read back. IpListFile is checked for exact matching of IPv6 and IPv4 hosts read from
 * a text file.
 */
using System;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Xunit;

namespace Galranex.Tests
{
    public class DataFiltersTests
    {
        [Fact]
        public void IpFilterWithCidrRangeMatchesAddressesInsideOnly()
        {
            string connString = TestDb.Create();
            IpFilters.Insert(connString, "192.168.10.0/24", "banned");
            IpFilters.Insert(connString, "10.1.2.3", "banned");
            // This entry goes in the "trusted" list; the asserts below show it is not visible
            // through the "banned" filter.
            IpFilters.Insert(connString, "172.16.0.1", "trusted");

            using (IpFilters banned = new IpFilters(connString, "banned"))
            {
                Assert.True(banned.IsMatch("192.168.10.77"));
                Assert.True(banned.IsMatch("192.168.10.0"));
                Assert.True(banned.IsMatch("10.1.2.3"));
                Assert.False(banned.IsMatch("192.168.11.1"));
                // An entry without a prefix length matches only that exact address, not its
                // neighbour.
                Assert.False(banned.IsMatch("10.1.2.4"));
                Assert.False(banned.IsMatch("172.16.0.1"));
            }
        }

        [Fact]
        public void DomainGroupIsWrittenAndReadBack()
        {
            string connString = TestDb.Create();
            string usersRoot = TestDb.NewFolder();
            // The asserts below pin the argument order: name, catch-all account, broadcast
            // account, quota 100, max users 20, max distribution lists 5, local host, bind IP and
            // bounces-from address.
            DomainsAndGroups.InsertDomainGroup(connString, usersRoot, "Example Group", "catchall", "everyone", 100, 20, 5,
                "mail.example.test", "Any Available", "postmaster@example.test");

            DomainGroupRecord rec = DomainsAndGroups.GetDomainGroupRecord(connString, "Example Group");
            Assert.NotNull(rec);
            // RecNo is assigned on insert, and the later read-back uses it through the other
            // GetDomainGroupRecord overload.
            Assert.True(rec.RecNo > 0);
            Assert.Equal("Example Group", rec.Name);
            Assert.Equal("catchall", rec.CatchAllAccount);
            Assert.Equal("everyone", rec.BroadcastAccount);
            Assert.Equal(100, rec.Quota);
            Assert.Equal(20, rec.MaxUsers);
            Assert.Equal(5, rec.MaxDistribLists);
            Assert.Equal("mail.example.test", rec.LocalHost);
            Assert.Equal("Any Available", rec.BindIp);
            Assert.Equal("postmaster@example.test", rec.BouncesFrom);

            rec.SmtpGreeting = "Hello from the group";
            rec.BindIp = "127.0.0.1";
            rec.Spf = 1;
            rec.GeoIp = 2;
            rec.CertSerialNumber = "0A1B2C";
            DomainsAndGroups.UpdateDomainGroupRecord(connString, rec);

            // Reads by number, not by name, so both lookups are exercised in one test.
            DomainGroupRecord back = DomainsAndGroups.GetDomainGroupRecord(connString, rec.RecNo);
            Assert.Equal("Example Group", back.Name);
            Assert.Equal("Hello from the group", back.SmtpGreeting);
            Assert.Equal("127.0.0.1", back.BindIp);
            Assert.Equal(1, back.Spf);
            Assert.Equal(2, back.GeoIp);
            Assert.Equal("0A1B2C", back.CertSerialNumber);
            // Quota was not changed, so this shows the update leaves untouched fields as they
            // were.
            Assert.Equal(100, back.Quota);
        }

        [Fact]
        public void IpListFileMatchesIPv6HostOnly()
        {
            string fileName = TestDb.NewFolder() + "smtp_accept_only_from.txt";
            // Entries are one per line, separated by "\n".
            System.IO.File.WriteAllText(fileName, "2001:db8::1\n10.0.0.1\n");
            var list = new IpListFile(fileName);
            Assert.True(list.IsMatch("2001:db8::1"));
            // A neighbouring IPv6 address does not match, so an entry without a prefix length
            // matches only that exact host.
            Assert.False(list.IsMatch("2001:db8::2"));
            Assert.True(list.IsMatch("10.0.0.1"));
            Assert.False(list.IsMatch("10.0.0.2"));
        }
    }
}
